/*
 * Validates three sheets of a spreadsheet form, marks offending cells pink with a message, and
 * colors each sheet's tab by the worst level found. Each check starts from the level already
 * stored for its sheet in levelWarning and raises it to 2 on any error. The tab then turns pink
 * for 2, yellow for 1 and white otherwise; the dictionary is only read, never written. The first
 * check walks every table on its sheet, the second walks the rows of the first table on a visible
 * sheet, and the third only colors its tab. Column letters become indexes that every cell access
 * lowers by one, and any exception is logged by method name, which skips the tab coloring.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public partial class CellRuleSet
	{
		/// <summary>
		/// Checks every table on its sheet in two parts. First come the header checks: the MST
		/// cell, the Nam cell and the AI total. Then each data row is checked for a required E,
		/// required and non-repeating T/R/V/AA combinations, and a repeated "01" in column AU. The
		/// outcome shows only as cell marks and the tab color.
		/// </summary>
		private void checkPL3_8b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				#region "Cấu hình"

				int level = 0;
				// TryGetValue leaves level at 0 when the sheet has no entry, so a sheet never
				// flagged elsewhere starts out white.
				levelWarning.TryGetValue(idxPL03_8b, out level);

				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8b];
				// Returning here also skips the tab coloring at the end, so the tab keeps whatever
				// color it had.
				if (sheetInfo == null) return;

				SheetView sheetView = winFpSpread.Sheets[idxPL03_8b];

				int CONST_8b_MST = 1;
				int CONST_8b_NAM = 2;

				#endregion "Cấu hình"

				#region "Check msg"
				// These five texts come from fixed zero-based rows of column E on the last sheet
				// of the workbook, so moving rows on that sheet changes which message appears.
				string strMst_E = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string strLoaiIcTyLe = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string strMsg_Cd = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[79, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string strCbd = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string strMsgLoi_E = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[175, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				// The remaining messages are looked up by cell id on the current sheet rather than
				// by fixed position.
				string strMsgMst_E = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_68"));
				string strMsg_T = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30"));
				string strMst_E_vb = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70"));
				string strNoGiaTriNhan_E = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66"));
				string strTongChuyenDi_E = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_71"));
				string strTongNha_E = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_72"));
				string strMotBenPhaiCoGiaTriNhan = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_73"));
				string strMsgKhongHopLe = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_207"));

				int[] CONST_CELLID_8b_MST = GeneralFunctions.ArrayCellId("AU_7");
				int[] CONST_CELLID_8b_NAM = GeneralFunctions.ArrayCellId("AU_8");

				int CONST_COLIDX_E = HTKKFile.ColumnLettersToIndex("E");
				int CONST_COLIDX_F = HTKKFile.ColumnLettersToIndex("F");
				int CONST_COLIDX_P = HTKKFile.ColumnLettersToIndex("P");
				int CONST_COLIDX_T = HTKKFile.ColumnLettersToIndex("T");
				int CONST_COLIDX_BE = HTKKFile.ColumnLettersToIndex("BE");
				int CONST_COLIDX_R = HTKKFile.ColumnLettersToIndex("R");
				int CONST_COLIDX_AV = HTKKFile.ColumnLettersToIndex("AV");
				int CONST_COLIDX_V = HTKKFile.ColumnLettersToIndex("V");
				int CONST_COLIDX_AX = HTKKFile.ColumnLettersToIndex("AX");
				int CONST_COLIDX_AA = HTKKFile.ColumnLettersToIndex("AA");
				int CONST_COLIDX_AY = HTKKFile.ColumnLettersToIndex("AY");
				int CONST_COLIDX_AF = HTKKFile.ColumnLettersToIndex("AF");
				int CONST_COLIDX_AI = HTKKFile.ColumnLettersToIndex("AI");
				int CONST_COLIDX_AM = HTKKFile.ColumnLettersToIndex("AM");
				int CONST_COLIDX_AU = HTKKFile.ColumnLettersToIndex("AU");
				#endregion

				if (sheetInfo != null)
				{
					for (int i = 0; i < sheetInfo.Tables.Count; i++)
					{
						HTKKCMCTableInfo table_PL02_2_3 = sheetInfo.Tables[i];

						// The template row start is treated as one-based; subtracting one gives
						// the zero-based first data row, and table row j then sits at
						// rowIdxTableGet + j.
						int rowIdxTableGet = table_PL02_2_3.Location.DataLocationTemplateRowStart - 1;
						string[] strMsg = new string[table_PL02_2_3.RowsInfo.Cells.Count];

						// Static header cells 0, 1 and 2 give the one-based positions of the row
						// whose F and AI cells are checked, the MST cell and the Nam cell. A
						// header with fewer than three static cells throws and ends the check
						// through the catch.
						int cellTemplateIdxRowIndex_Stt = table_PL02_2_3.Header.StaticCells[0].CellTemplate.RowIndex;

						int cellTemplateIdxStaticRowIndex_Mst = table_PL02_2_3.Header.StaticCells[CONST_8b_MST].CellTemplate.RowIndex;
						int cellTemplateIdxStaticColIndex_Mst = table_PL02_2_3.Header.StaticCells[CONST_8b_MST].CellTemplate.ColIndex;

						int cellTemplateIdxStaticRowIndex_Nam = table_PL02_2_3.Header.StaticCells[CONST_8b_NAM].CellTemplate.RowIndex;
						int cellTemplateIdxStaticColIndex_Nam = table_PL02_2_3.Header.StaticCells[CONST_8b_NAM].CellTemplate.ColIndex;

						// Validation is cleared on the three header cells that the checks just
						// below may mark pink.
						HTKKFile.RemoveValidate(sheetView, cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_AI - 1, false);
						HTKKFile.RemoveValidate(sheetView, cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_F - 1, false);
						HTKKFile.RemoveValidate(sheetView, cellTemplateIdxStaticRowIndex_Nam - 1, cellTemplateIdxStaticColIndex_Nam - 1, false);

						string value_Mst = Convert.ToString(sheetView.Cells[cellTemplateIdxStaticRowIndex_Mst - 1, cellTemplateIdxStaticColIndex_Mst - 1].Text);
						string value_Nam = Convert.ToString(sheetView.Cells[cellTemplateIdxStaticRowIndex_Nam - 1, cellTemplateIdxStaticColIndex_Nam - 1].Text);

						// The year cell must hold four digits; a blank value is
						// allowed and not marked.
						if (!string.IsNullOrEmpty(value_Nam) && !HTKKFormater.IsYear(value_Nam))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, cellTemplateIdxStaticRowIndex_Nam - 1, cellTemplateIdxStaticColIndex_Nam - 1, strMsg_Cd, 0);
							level = 2;
						}

						double cbd = Convert.ToDouble(sheetView.Cells[cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_AI - 1].Value);
						// Compared after rounding to 6 decimals, so ratios that truly total 100
						// (33.33 + 33.33 + 33.34) pass despite double leftovers, while 99.999 fails.
						if (Math.Round(cbd, 6) != 100)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_AI - 1, strTongChuyenDi_E, 0);
							level = 2;
						}

						// Given all of the sheet's tables and column F, the result is used as a
						// match list for the MST value, where more than one entry counts as a
						// repeat.
						List<int> lst = GeneralFunctions.GetRowIndexInSViewByCompareHeader(sheetView, sheetInfo.Tables, CONST_COLIDX_F, value_Mst);
						// The else-if chain puts at most one message on cell F: blank MST first,
						// then a repeated MST, then fewer than two data rows. For example, a blank
						// MST on a one-row table shows only the blank message.
						if (string.IsNullOrEmpty(value_Mst))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_F - 1, strMst_E, 0);
							level = 2;
						}
						else if (lst.Count > 1)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_F - 1, strMsgKhongHopLe, 0);
							level = 2;
						}
						else if (table_PL02_2_3.RowsValues.Count < 2)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, cellTemplateIdxRowIndex_Stt - 1, CONST_COLIDX_F - 1, strTongNha_E, 0);
							level = 2;
						}

						// RowsValues.Count sets how many sheet rows are read, starting at the
						// first data row.
						for (int j = 0; j < table_PL02_2_3.RowsValues.Count; j++)
						{
							// Xóa validate data bắt buộc nhập
							HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_E - 1, false);
							HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_T - 1, false);
							HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_R - 1, false);
							HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_V - 1, false);
							HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_AA - 1, false);
							HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_E - 1, false);

							// Column AU holds the type code compared with "01" further down.
							string value_cot_Mst = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_AU - 1].Text);

							string value_cot_E = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_E - 1].Text);
							string value_cot_F = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_F - 1].Text);
							string value_cot_P = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_P - 1].Text);

							string value_cot_T = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_T - 1].Text);
							string value_cot_BE = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_BE - 1].Text);
							string value_cot_R = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_R - 1].Text);

							string value_cot_V = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_V - 1].Text);
							string value_cot_AA = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_AA - 1].Text);

							// ConvertHelpers.ConvertToDouble is used here, and only a nonzero
							// result counts as content, so a row holding 0 in both AF and AI can
							// still be empty.
							double value_cot_AF = ConvertHelpers.ConvertToDouble(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_AF - 1].Value);
							double value_cot_AI = ConvertHelpers.ConvertToDouble(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_AI - 1].Value);

							// A row counts as filled when any of E, F, P, T, R or V has text, or
							// when AF or AI is nonzero; AA and AU do not count.
							bool isEmptyRow = true;
							if (!string.IsNullOrEmpty(value_cot_E) ||
								!string.IsNullOrEmpty(value_cot_F) ||
								!string.IsNullOrEmpty(value_cot_P) ||
								!string.IsNullOrEmpty(value_cot_T) ||
								!string.IsNullOrEmpty(value_cot_R) ||
								!string.IsNullOrEmpty(value_cot_V) ||
								value_cot_AF != 0 || value_cot_AI != 0)
								isEmptyRow = false;

							// Only a filled row must have E, so a fully blank row gets no mark
							// here.
							if (!isEmptyRow)
							{
								if (string.IsNullOrEmpty(value_cot_E))
								{
									HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_E - 1, strMst_E, 0);
									level = 2;
								}
							}

							// The column list and the value list below are paired by position, so
							// both must keep the same order T, R, V, AA.
							List<int> compareIndex = new List<int>();
							compareIndex.Add(CONST_COLIDX_T);
							compareIndex.Add(CONST_COLIDX_R);
							compareIndex.Add(CONST_COLIDX_V);
							compareIndex.Add(CONST_COLIDX_AA);

							List<string> compareValue = new List<string>();
							compareValue.Add(value_cot_T);
							compareValue.Add(value_cot_R);
							compareValue.Add(value_cot_V);
							compareValue.Add(value_cot_AA);

							// This row's T, R, V and AA values form one key. When more than one
							// row matches it, all four cells of this row are marked, so every row
							// sharing the key gets marked as the loop reaches it. Example: rows 1
							// and 3 both hold T=a, R=b, V=c and AA=d, so both rows end up with
							// four pink cells.
							List<int> rowGrsindex = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, table_PL02_2_3, compareIndex, compareValue);
							if (rowGrsindex.Count > 1)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_T - 1, strMsgLoi_E, 0);
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_R - 1, strMsgLoi_E, 0);
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_V - 1, strMsgLoi_E, 0);
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_AA - 1, strMsgLoi_E, 0);
								level = 2;
							}

							// These four required-field checks run for every row, empty or not,
							// and skip locked cells, so a cell locked on the form is never
							// required.
							if (string.IsNullOrEmpty(value_cot_T) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_T - 1].Locked)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_T - 1, strMst_E, 0);
								level = 2;
							}

							if (string.IsNullOrEmpty(value_cot_R) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_R - 1].Locked)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_R - 1, strMst_E, 0);
								level = 2;
							}

							if (string.IsNullOrEmpty(value_cot_V) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_V - 1].Locked)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_V - 1, strMst_E, 0);
								level = 2;
							}

							if (string.IsNullOrEmpty(value_cot_AA) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_AA - 1].Locked)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_AA - 1, strMst_E, 0);
								level = 2;
							}

							// When "01" appears more than once, column E of each row holding "01"
							// gets the message and the level is raised.
							List<int> lstLoai01 = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, table_PL02_2_3, CONST_COLIDX_AU, "01");
							if (value_cot_Mst == "01" && lstLoai01.Count > 1)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_E - 1, strMotBenPhaiCoGiaTriNhan, 0);
								level = 2;
							}
						}
					} //end for(int i = 0; i < sheetInfo.Tables.Count; i++)
				} //end if (sheetInfo != null)


				// A level of 2 comes from any error found in this pass; otherwise the tab shows
				// whatever level levelWarning held for this sheet.
				if (level == 2) winFpSpread.TabStrip[idxPL03_8b].BackColor = System.Drawing.Color.Pink;
				else if (level == 1) winFpSpread.TabStrip[idxPL03_8b].BackColor = System.Drawing.Color.Yellow;
				else winFpSpread.TabStrip[idxPL03_8b].BackColor = System.Drawing.Color.White;
			}
			catch (Exception ex)
			{
				// Any exception lands here, including a bad sheet index or an unparsable total. It
				// is logged under this method's name, and the remaining checks and the tab
				// coloring are skipped.
				HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
			}
		} //end private void checkPL3_8b(FpSpread winFpSpread

		/// <summary>
		/// Checks each data row of the first table, and only when the sheet is visible. It covers
		/// required fields, the form of J by the type code in column AP, and an authority check
		/// through CheckTinhTheoCQTDangBangKhac_TSC. It also flags repeated M values and repeated
		/// five-column keys.
		/// </summary>
		private void checkPL3_8c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				#region "Cấu hình"
				int level = 0;
				levelWarning.TryGetValue(idxPL03_8c, out level);

				SheetView sheetView = winFpSpread.Sheets[idxPL03_8c];

				// A hidden sheet is skipped entirely, including its tab coloring.
				if (sheetView.Visible)
				{

					string strError = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
					string strMsgKhongHopLe = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_68"));
					string strKiemTra = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_196"));
					string strKiemTra2 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_197"));

					// A null sheetInfo or an empty Tables list throws here and ends in the catch.
					HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8c];
					HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
					int rowIdxTableGet = tableInfo.Location.DataLocationTemplateRowStart - 1;

					// These hold the current row's texts and are overwritten at the top of each
					// iteration; value_P is read from column AP.
					string value_E = "";
					string value_P = "";
					string value_J = "";
					string value_Q = "";
					string value_M = "";
					string value_R = "";
					string value_T = "";

					int CONST_COLIDX_C = HTKKFile.ColumnLettersToIndex("C");
					int CONST_COLIDX_AP = HTKKFile.ColumnLettersToIndex("AP");
					int CONST_COLIDX_E = HTKKFile.ColumnLettersToIndex("E");
					int CONST_COLIDX_J = HTKKFile.ColumnLettersToIndex("J");
					int CONST_COLIDX_Q = HTKKFile.ColumnLettersToIndex("Q");
					int CONST_COLIDX_M = HTKKFile.ColumnLettersToIndex("M");
					int CONST_COLIDX_R = HTKKFile.ColumnLettersToIndex("R");
					int CONST_COLIDX_T = HTKKFile.ColumnLettersToIndex("T");
					int CONST_COLIDX_AS = HTKKFile.ColumnLettersToIndex("AS");
					int CONST_COLIDX_AI = HTKKFile.ColumnLettersToIndex("AI");
					#endregion

					for (int j = 0; j < tableInfo.RowsValues.Count; j++)
					{
						#region "Check dòng trống"

						string value_C = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_C - 1].Text);

						value_P = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_AP - 1].Text);
						value_E = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_E - 1].Text);
						value_J = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_J - 1].Text);
						value_Q = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_Q - 1].Text);
						value_M = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_M - 1].Text);
						value_R = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_R - 1].Text);
						value_T = Convert.ToString(sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_T - 1].Text);
						
						//Xóa validate để không bị bắt nhập liệu MST và Mã số thuế nhận
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_C - 1, false);
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_E - 1, false);
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_J - 1, false);
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_Q - 1, false);
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_M - 1, false);
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_R - 1, false);
						HTKKFile.RemoveValidate(sheetView, rowIdxTableGet + j, CONST_COLIDX_T - 1, false);

						// C and AP must both be filled; if either is blank, C gets the E_26
						// message, the same text as strError.
						if (string.IsNullOrEmpty(value_C) || string.IsNullOrEmpty(value_P))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_C - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")), 0);
							level = 2;
						}

						if (string.IsNullOrEmpty(value_M) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_M - 1].Locked)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_M - 1, strError, 0);
							level = 2;
						}

						if (string.IsNullOrEmpty(value_Q) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_Q - 1].Locked)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_Q - 1, strError, 0);
							level = 2;
						}

						// R is required even when its cell is locked, unlike M, Q and T.
						if (string.IsNullOrEmpty(value_R))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_R - 1, strError, 0);
							level = 2;
						}

						if (string.IsNullOrEmpty(value_T) && !sheetView.Cells[rowIdxTableGet + j, CONST_COLIDX_T - 1].Locked)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_T - 1, strError, 0);
							level = 2;
						}


						// Only type codes "01", "02" and "03" in AP run the authority check and
						// the repeated-M check; any other code, or a blank AP, skips both.
						if (value_P == "01" || value_P == "02" || value_P == "03")
						{
							// The helper takes one-based columns and a one-based row, hence
							// rowIdxTableGet + j + 1, with -1 for three further column arguments.
							// Here a true result only raises the level.
							if(GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, sheetView, CONST_COLIDX_M, CONST_COLIDX_AI, CONST_COLIDX_Q, CONST_COLIDX_AS, -1, -1, -1, rowIdxTableGet + j + 1))
								level = 2;

							// grsindex_MST is used as the list of table rows whose M matches this
							// row's M; two or more entries mark this row's M.
							List<int> grsindex_MST = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, tableInfo, CONST_COLIDX_M, value_M);
							if (grsindex_MST.Count > 1)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_M - 1, strMsgKhongHopLe, 0);
								level = 2;
							}
						}

						#endregion

						#region "LoaiKeKhai"
						// For type "01", J must have 13 or 14 characters before CheckMaSoThue
						// runs. A blank J gives E_53, a 10-character value gives E_74, and a
						// 14-character value that fails the check gives E_80.
						if (value_P == "01")
						{
							if (string.IsNullOrEmpty(value_J))
							{
								HTKKFile.SetNodeBackGroundPink(
									sheetView,
									rowIdxTableGet + j,
									CONST_COLIDX_J - 1,
									HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_53")),
									0);
								level = 2;
							}
							else
							{
								if (value_J.Length == 13 || value_J.Length == 14)
								{
									if (!ValidateBase.CheckMaSoThue(value_J))
									{
										HTKKFile.SetNodeBackGroundPink(
											sheetView,
											rowIdxTableGet + j,
											CONST_COLIDX_J - 1,
											HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_80")),
											0);
										level = 2;
									}
								}
								else
								{
									HTKKFile.SetNodeBackGroundPink(
										sheetView,
										rowIdxTableGet + j,
										CONST_COLIDX_J - 1,
										HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_74")),
										0);
									level = 2;
								}
							}
						}
						else if (value_P == "02")
						{
							// For type "02", J must be exactly 5 characters: a blank J or any
							// other length gives E_66, and a 5-character value that fails
							// CheckMaSoThue5So gives E_81. Type "03" and other codes get no J
							// check.
							if (string.IsNullOrEmpty(value_J))
							{
								HTKKFile.SetNodeBackGroundPink(
									sheetView,
									rowIdxTableGet + j,
									CONST_COLIDX_J - 1,
									HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")),
									0);
								level = 2;
							}
							else
							{
								// The two length tests exclude each other, so a non-blank J gets
								// at most one of E_66 or E_81.
								if (value_J.Length != 5)
								{
									HTKKFile.SetNodeBackGroundPink(
										sheetView,
										rowIdxTableGet + j,
										CONST_COLIDX_J - 1,
										HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")),
										0);
									level = 2;
								}

								if (value_J.Length == 5)
								{
									if (!ValidateBase.CheckMaSoThue5So(value_J))
									{
										HTKKFile.SetNodeBackGroundPink(
											sheetView,
											rowIdxTableGet + j,
											CONST_COLIDX_J - 1,
											HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_81")),
											0);
										level = 2;
									}
								}
							}
						}
						#endregion

						#region "LoaiIcTyLe"
						// AP, Q, M, R and T together form the key, paired by position with the
						// values. Because AP is part of the key, a type "01" row can only match
						// other type "01" rows, and more than one match marks C with E_196.
						if (value_P == "01")
						{
							List<int> columns = new List<int>();
							columns.Add(CONST_COLIDX_AP);
							columns.Add(CONST_COLIDX_Q);
							columns.Add(CONST_COLIDX_M);
							columns.Add(CONST_COLIDX_R);
							columns.Add(CONST_COLIDX_T);

							List<string> values = new List<string>();
							values.Add(value_P);
							values.Add(value_Q);
							values.Add(value_M);
							values.Add(value_R);
							values.Add(value_T);

							List<int> lst1 = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, tableInfo, columns, values);
							if (lst1.Count > 1)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_C - 1, strKiemTra, 0);
								level = 2;
							}
						}

						// Type "02" rows use the same five-column key but are marked with E_197
						// instead.
						if (value_P == "02")
						{
							List<int> columns = new List<int>();
							columns.Add(CONST_COLIDX_AP);
							columns.Add(CONST_COLIDX_Q);
							columns.Add(CONST_COLIDX_M);
							columns.Add(CONST_COLIDX_R);
							columns.Add(CONST_COLIDX_T);

							List<string> values = new List<string>();
							values.Add(value_P);
							values.Add(value_Q);
							values.Add(value_M);
							values.Add(value_R);
							values.Add(value_T);

							List<int> lst1 = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, tableInfo, columns, values);
							if (lst1.Count > 1)
							{
								HTKKFile.SetNodeBackGroundPink(sheetView, rowIdxTableGet + j, CONST_COLIDX_C - 1, strKiemTra2, 0);
								level = 2;
							}
						}
						#endregion
					}

					// Coloring sits inside the visibility check, so a hidden sheet's tab keeps its
					// previous color.
					if (level == 2) winFpSpread.TabStrip[idxPL03_8c].BackColor = System.Drawing.Color.Pink;
					else if (level == 1) winFpSpread.TabStrip[idxPL03_8c].BackColor = System.Drawing.Color.Yellow;
					else winFpSpread.TabStrip[idxPL03_8c].BackColor = System.Drawing.Color.White;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
			}
		} //end private void checkPL3_8c(FpSpread winFpSpread

		/// <summary>
		/// Runs no cell checks. On a visible sheet it only turns the level stored in levelWarning
		/// for idxPL03_9 into a tab color, which is white when there is no entry.
		/// </summary>
		private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				#region "Cấu hình"
				int level = 0;
				levelWarning.TryGetValue(idxPL03_9, out level);

				SheetView sheetView = winFpSpread.Sheets[idxPL03_9];
				#endregion

				if (sheetView.Visible)
				{
					if (level == 2) winFpSpread.TabStrip[idxPL03_9].BackColor = System.Drawing.Color.Pink;
					else if (level == 1) winFpSpread.TabStrip[idxPL03_9].BackColor = System.Drawing.Color.Yellow;
					else winFpSpread.TabStrip[idxPL03_9].BackColor = System.Drawing.Color.White;
				}
			}
			catch (Exception ex)
			{
				// Logged the same way as the other checks; for example, an out-of-range sheet
				// index ends here and the tab color is not set.
				HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
			}
		} //end private void checkPL3_9(FpSpread winFpSpread
	} //end public partial class CellRuleSet
} //end namespace TAX.HTKK.Business
