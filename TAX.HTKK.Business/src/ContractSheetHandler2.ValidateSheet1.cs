/*
 * Checks the data rows of the spreadsheet's second sheet against its template table and marks bad
 * cells pink, using message texts read from column E of the last sheet. First it clears earlier
 * marks from every template cell of every data row. Then it checks the first data row, and walks
 * the rows grouped by LayCacHangCungHopDong, applying required-field, tax-code, checkbox, date and
 * period checks, many only when column E equals MA_HOP_DONG. Any failed check, including helper
 * checks that return false, sets the error level to 2, which then colors the sheet's tab.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// Nothing is returned and levelWarning is only read, so the outcome shows only as pink
        /// cells and the tab color of sheet index 1.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
			int maxError = 0;
			// Starts from the level stored under key 0, or 0 if there is none. This method only
			// ever raises it to 2, so a yellow tab can only come from an incoming value of 1.
			levelWarning.TryGetValue(0, out maxError);
			SheetView sheetView = winFpSpread.Sheets[1];
			HTKKCMCSheetInfo tkkcmcsheetInfo = ToKhaiInfo.SheetInfos[1];
			// With no sheet info at index 1 there is no template to check against, so the tab
			// color is left as it was.
			if (tkkcmcsheetInfo == null)
				return;
			// Every index here is used minus one when addressing Cells, so the helper's result is
			// treated as one-based. For example, if it returns 4 for D, the cell read is
			// zero-based column 3.
			int col1Index = HTKKFile.ColumnLettersToIndex("D");
			int col2Index = HTKKFile.ColumnLettersToIndex("B");
			int colE = HTKKFile.ColumnLettersToIndex("E");
			int col3Index = HTKKFile.ColumnLettersToIndex("F");
			int col4Index = HTKKFile.ColumnLettersToIndex("G");
			int colJ = HTKKFile.ColumnLettersToIndex("J");
			int colK = HTKKFile.ColumnLettersToIndex("K");
			int colL = HTKKFile.ColumnLettersToIndex("L");
			int colM = HTKKFile.ColumnLettersToIndex("M");
			int colN = HTKKFile.ColumnLettersToIndex("N");
			int colO = HTKKFile.ColumnLettersToIndex("O");
			int colP = HTKKFile.ColumnLettersToIndex("P");
			int colS = HTKKFile.ColumnLettersToIndex("S");
			int colT = HTKKFile.ColumnLettersToIndex("T");
			int colU = HTKKFile.ColumnLettersToIndex("U");
			int colV = HTKKFile.ColumnLettersToIndex("V");
			int colW = HTKKFile.ColumnLettersToIndex("W");
			int col5Index = HTKKFile.ColumnLettersToIndex("AA");
			int colAB = HTKKFile.ColumnLettersToIndex("AB");
			int colAC = HTKKFile.ColumnLettersToIndex("AC");
			int colAD = HTKKFile.ColumnLettersToIndex("AD");
			int colAE = HTKKFile.ColumnLettersToIndex("AE");
			int colAI = HTKKFile.ColumnLettersToIndex("AI");
			int colAJ = HTKKFile.ColumnLettersToIndex("AJ");
			int colAK = HTKKFile.ColumnLettersToIndex("AK");
			int colAL = HTKKFile.ColumnLettersToIndex("AL");
			int colAM = HTKKFile.ColumnLettersToIndex("AM");
			int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
			int colAR = HTKKFile.ColumnLettersToIndex("AR");
			int colAS = HTKKFile.ColumnLettersToIndex("AS");
			int colAU = HTKKFile.ColumnLettersToIndex("AU");
			int colAT = HTKKFile.ColumnLettersToIndex("AT");
			int colAV = HTKKFile.ColumnLettersToIndex("AV");
			int colAF = HTKKFile.ColumnLettersToIndex("AF");
			int colAH = HTKKFile.ColumnLettersToIndex("AH");
			int colAG = HTKKFile.ColumnLettersToIndex("AG");
			int colBB = HTKKFile.ColumnLettersToIndex("BB");
			string tbKyTTKNTuNgay = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
			try
			{
				// Message texts come from fixed rows of column E on the last sheet. A layout
				// change there shifts every message shown.
				string msg32 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg37 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg38 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg17 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg41 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg42 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg43 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg44 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg19 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg20 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg29 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg45 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg46 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg47 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg49 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg52 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string msg53 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

				// Template rows are one-based too, so row rowStart + index maps to Cells index
				// rowStart + index - 1.
				int rowStart = tkkcmcsheetInfo.Tables[0].Location.DataLocationTemplateRowStart;

				// Each group is a list of one-based row numbers sharing a key built from column B.
				// Group.Value[0] below assumes no list is empty.
				Dictionary<string, List<int>> Groups = LayCacHangCungHopDong(sheetView, tkkcmcsheetInfo, col2Index);
				// Marks are cleared before any check runs. Without this pass, pink marks from an
				// earlier run would stay on cells that are now valid.
				for (int index = 0; index < tkkcmcsheetInfo.Tables[0].RowsValues.Count; index++)
				{
					//Function Remove Nếu cell locked
					foreach (HTKKCMCTableCellInfo rc_cell in tkkcmcsheetInfo.Tables[0].RowsInfo.Cells)
					{
						// Locked cells only lose their background mark, while editable cells go
						// through RemoveValidate.
						if (sheetView.Cells[rowStart + index - 1, rc_cell.CellTemplate.ColIndex - 1].Locked)
						{
							HTKKFile.RemoveValidateBackGround(sheetView, rowStart + index - 1, rc_cell.CellTemplate.ColIndex - 1);
						}
						else
						{
							HTKKFile.RemoveValidate(sheetView, rowStart + index - 1, rc_cell.CellTemplate.ColIndex - 1, false);
						}
					}
				}

				// The first data row must always have column F filled, whatever its other values.
				string value2 = sheetView.Cells[rowStart - 1, col3Index - 1].Text.Trim();
				if (string.IsNullOrEmpty(value2))
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, rowStart - 1, col3Index - 1, msg32);
					maxError = 2;
				}

				foreach (KeyValuePair<string, List<int>> Group in Groups)
				{
					// The group's first row is the anchor for the date check and for the D_D
					// period mark below.
					int rowHeaderFirst = Group.Value[0];
					foreach (int row in Group.Value)
					{
						string MaxValue = sheetView.Cells[row - 1, colAF - 1].Text.Trim();
						string MaHopDong = sheetView.Cells[row - 1, colE - 1].Text.Trim();
						string Value3 = sheetView.Cells[row - 1, col3Index - 1].Text.Trim();
						// Rows whose AF text is exactly "1" skip the column F requirement. Any
						// other AF value, including an empty one, requires F.
						if (MaxValue != "1" && string.IsNullOrEmpty(Value3))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, col3Index - 1, msg32);
							maxError = 2;
						}
						string Value4 = sheetView.Cells[row - 1, col4Index - 1].Text.Trim();
						// G, J, K/L, M, N, O, T, V, W, AU and AV are checked only when column E
						// equals MA_HOP_DONG. AB and AC are checked on every row.
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value4))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, col4Index - 1, msg43);
							maxError = 2;
						}
						string Value8 = sheetView.Cells[row - 1, colJ - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && !string.IsNullOrEmpty(Value8))
						{
							// J is optional, but when filled it must pass CheckMaSoThue.
							if (!ValidateBase.CheckMaSoThue(Value8))
							{
								//Bắt Lỗi CheckMaSoThue
								HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colJ - 1, msg17);
								maxError = 2;
							}
						}
						// A null cell value converts to false. A text value that is not a boolean
						// throws, and that ends the whole run in the catch.
						bool Value10 = Convert.ToBoolean(sheetView.Cells[row - 1, colK - 1].Value);
						bool Value11 = Convert.ToBoolean(sheetView.Cells[row - 1, colL - 1].Value);
						// Exactly one of K and L must be ticked. Neither ticked gives msg44, and
						// both ticked gives msg29. Both cells are marked in either case.
						if (MaHopDong == MA_HOP_DONG && Value10 == false && Value11 == false)
						{
							//Bắt Lỗi Chỉ Tich Một Cái
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colK - 1, msg44);
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colL - 1, msg44);
							maxError = 2;
						}
						else if (MaHopDong == MA_HOP_DONG && Value10 != false && Value11)
						{
							//Bắt Lỗi Chỉ Tich Một Cái
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colK - 1, msg29);
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colL - 1, msg29);
							maxError = 2;
						}
						string Value13 = sheetView.Cells[row - 1, colM - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value13))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colM - 1, msg32);
							maxError = 2;
						}
						string Value15 = sheetView.Cells[row - 1, colN - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value15))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colN - 1, msg43);
							maxError = 2;
						}
						string Value19 = sheetView.Cells[row - 1, colO - 1].Text.Trim();
						// O, T, V and W are required only when K is ticked.
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value19) && Value10 != false)
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colO - 1, msg42);
							maxError = 2;
						}
						string Value20 = sheetView.Cells[row - 1, colT - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value20) && Value10 != false)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colT - 1, msg41);
							maxError = 2;
						}
						string Value21 = sheetView.Cells[row - 1, colV - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value21) && Value10 != false)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colV - 1, msg41);
							maxError = 2;
						}
						// An empty W converts to 0.0, so a blank W and a typed zero fail the same
						// way.
						double Value22 = Convert.ToDouble(sheetView.Cells[row - 1, colW - 1].Value);
						if (MaHopDong == MA_HOP_DONG && Value10 != false && Value22 == 0.0)
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colW - 1, msg42);
							maxError = 2;
						}
						// AA is parsed from its text. An empty or non-numeric value counts as 0.
						int Value23;
						int.TryParse(sheetView.Cells[row - 1, col5Index - 1].Text.Trim(), out Value23);
						string Value24 = sheetView.Cells[row - 1, colAB - 1].Text.Trim();
						// Unlike most fields, AB and AC are required even when column E does not
						// match MA_HOP_DONG.
						if (string.IsNullOrEmpty(Value24))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colAB - 1, msg32);
							maxError = 2;
						}
						string Valu25 = sheetView.Cells[row - 1, colAC - 1].Text.Trim();
						if (string.IsNullOrEmpty(Valu25))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colAC - 1, msg32);
							maxError = 2;
						}
						// Receives the group's first row so the row's AB/AC dates can be compared
						// against it. Any false result raises the level.
						if (!CheckDenNgayNhoHonTuNgay(sheetView, rowHeaderFirst, row, colAB, colAC, msg49, msg52, msg53, false, colAF))
							maxError = 2;
						// This runs for every row, with the row's AB, AC, AF and AD columns and
						// messages msg20 and msg19.
						bool check = CheckCungHDCacKyPhaiLienTiep(sheetView, tkkcmcsheetInfo, row, colE, col2Index, colAB, colAC, colAF, colAD, msg20, msg19);
						if (!check)
							maxError = 2;

						double Value28 = Convert.ToDouble(sheetView.Cells[row - 1, colAE - 1].Value);
						// AE depends on the kind of row. A matching row needs a non-zero AE only
						// when AA parses above 0. For example, AA "3" with AE 0 gives msg46. A
						// non-matching row needs a non-zero AE always, which gives msg45.
						if (MaHopDong == MA_HOP_DONG && Value23 > 0 && Value28 == 0.0)
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colAE - 1, msg46);
							maxError = 2;
						}
						else if (MaHopDong != MA_HOP_DONG && Value28 == 0.0)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colAE - 1, msg45);
							maxError = 2;
						}
						// AT is read here, but no check in this method depends on it.
						string Value29 = sheetView.Cells[row - 1, colAU - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value29))
						{
							//Bắt Lỗi Bắt Buộc Nhập
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colAU - 1, msg32);
							maxError = 2;
						}
						string Value30 = sheetView.Cells[row - 1, colAT - 1].Text.Trim();
						string Value31 = sheetView.Cells[row - 1, colAV - 1].Text.Trim();
						if (MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(Value31))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, row - 1, colAV - 1, msg32);
							maxError = 2;
						}
						// A filled AV is passed on to CheckSaiCauTrungMaHD together with
						// TTinChung.
						if (MaHopDong == MA_HOP_DONG && !string.IsNullOrEmpty(Value31))
						{
							if (!CheckSaiCauTrungMaHD(sheetView, TTinChung, colAV, row))
								maxError = 2;
						}
					}
					//B10 Không được chọn 2 hợp đồng trùng kỳ
					if (PeriodInfo.KieuKy == "D_D" && Groups.Count > 1)
					{
						// This runs once per group. Under period kind D_D with more than one
						// group, the first row of every group gets msg47.
						HTKKFile.SetNodeBackGroundPink(sheetView, rowHeaderFirst - 1, col3Index - 1, msg47);
						maxError = 2;
					}
				}
				//B10 Không được chọn 2 hợp đồng trùng kỳ
				if (!CheckChonHopDongTrungKy(sheetView, tkkcmcsheetInfo, col2Index, colE, col3Index, msg39, false))
				{
					maxError = 2;
				}

				// The checks from here on run once over the whole table, not per group. They use
				// columns B, E and F.
				if (!CheckChonHopDongDauTien(sheetView, tkkcmcsheetInfo, col2Index, colE, col3Index, msg40, false))
				{
					maxError = 2;
				}

				// Unlike the other messages, this one, from row 51, is read only at this point.
				string Value33 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

				if (!Check2HopDongKhongDuocLienTiep(sheetView, tkkcmcsheetInfo, col2Index, colE, col3Index, Value33, false))
					maxError = 2;

				//CASE TAB STIP
				if (maxError == 2)
					sheetView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
				else if (maxError == 1)
					sheetView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
				else
					sheetView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
			}
			catch (Exception exception)
			{
				// Any exception stops all further checks and skips the tab coloring. Cells already
				// marked stay pink, and the exception is only logged.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
			}
        }
    }
}
