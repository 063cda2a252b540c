/*
 * Holds the lookup dictionaries, period and declaration state and fixed cell ids used by the
 * handlers for the third sheet (index 2) of the spread. After an Excel import, FinishImportExcel
 * renumbers the rows and replays cell-change logic on every row from the bottom up. It then groups
 * rows by the part of the contract code before the dot, fills blank amounts and restores each
 * group's payment checkbox, and finally pushes revenue totals into sheet 0. ButtonClick_2 uses the
 * same grouping when the payment-form column is clicked, and two small methods copy one cell to
 * another within sheet 0.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
	public partial class ContractSheetHandler
	{
		#region "Private Members"

		/// <summary>
		/// Each lookup comes as a pair: a dictionary of string arrays and a "Tmp" dictionary of
		/// plain strings with the same prefix.
		/// </summary>
		private Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
		private Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();

		private Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
		private Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();

		private Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
		private Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();
		private Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();
		private Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
		private Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();
		private Dictionary<string, string> dicHDXoa = new Dictionary<string, string>();

		private Dictionary<string, string[]> dicDMPhuongXaTheoCQT = new Dictionary<string, string[]>();
		private Dictionary<string, string> dicDMPhuongXaTheoCQTTmp = new Dictionary<string, string>();

		private Dictionary<string, string[]> dicDMQuocTich = new Dictionary<string, string[]>();
		private Dictionary<string, string> dicQuocTichTmp = new Dictionary<string, string>();
		private HTKKPeriodInfo _PeriodInfo = null;
		private HTKKHeaderInfo _HeaderInfo = null;
		private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
		private HTKKCMCTTinChungInfo _TTinChung = null;

		/// <summary>
		/// Starts at -1, outside the zero-based row range.
		/// </summary>
		private long _iRowClick = -1;

		/// <summary>
		/// MA_HOP_DONG and MA_HOP_DONG_KHAI_LAN_DAU share the value "01", so the two cannot be told
		/// apart by value alone.
		/// </summary>
		private string MA_HOP_DONG = "01";
		private string MA_KY_THANH_TOAN = "02";
		private string MA_KY_THANH_TOAN_CUOI_CUNG = "03";
		private string MA_TRA_TIEN_CHO_CA_HD = "04";
		private string MA_HOP_DONG_KHAI_LAN_DAU = "01";
		/// <summary>
		/// Set to true by FinishImportExcel before it replays cell changes on the imported rows.
		/// </summary>
		private bool _nhapTuExcel = false;
		//01-3 phu thuoc
		private int[] khaiTheoPLuatDanSu = GeneralFunctions.ArrayCellId("Q_10");
		private int[] khaiTheoPLuatDanThue = GeneralFunctions.ArrayCellId("Q_12");
		private int[] cellCoPhuLuc_01_3 = GeneralFunctions.ArrayCellId("AG_42");

		private string _valueMstOld = "";
		private XMLMessage _xmlMessage = new XMLMessage(@"../Project/Message.xml");

		#endregion

		#region "Public Methods"
		/// <summary>
		/// Thực hiện lưu xuống sau khi excel mới đụoc nhập
		/// </summary>
		/// <param name="winFpSpread"></param>
		/// <param name="ToKhaiInfo"></param>
		/// <param name="TTinChung"></param>
		/// <param name="PeriodInfo"></param>
		public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				// Does nothing unless the third sheet is the active one.
				if (winFpSpread.ActiveSheetIndex == 2)
				{
					_nhapTuExcel = true;

					HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

					SheetView sheet = winFpSpread.Sheets[2];

					HTKKCMCTableInfo tbInfo = sheetInfo.Tables[0];
					// Numbers from ColumnLettersToIndex and rows of the form rowStart + i are
					// reduced by one before indexing Cells, so both are treated as one-based.
					// CellChange_2 receives them unreduced.
					long rowStart = tbInfo.Location.DataLocationTemplateRowStart;
					long rowCount = tbInfo.RowsValues.Count;


					int colMa = HTKKFile.ColumnLettersToIndex("B");
					int colTenCBTH_colMaHD = HTKKFile.ColumnLettersToIndex("F"); //Tên cá nhân cùng ký kết hợp đồng
					int colTenHopDong = HTKKFile.ColumnLettersToIndex("E");
					int colSTT = HTKKFile.ColumnLettersToIndex("D");
					int col29 = HTKKFile.ColumnLettersToIndex("AU");
					int col23 = HTKKFile.ColumnLettersToIndex("AI");
					int col24 = HTKKFile.ColumnLettersToIndex("AJ");
					int col24b = HTKKFile.ColumnLettersToIndex("AK");
					int colMaT23 = HTKKFile.ColumnLettersToIndex("AE");
					int col25 = HTKKFile.ColumnLettersToIndex("AL");
					int colHTTT = HTKKFile.ColumnLettersToIndex("AP");
					int col21 = HTKKFile.ColumnLettersToIndex("AB"); //MaLV
					int col22 = HTKKFile.ColumnLettersToIndex("AC");
					int col27 = HTKKFile.ColumnLettersToIndex("AM");
					int col30 = HTKKFile.ColumnLettersToIndex("AQ");

					string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
					string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
					// Find returns null when sheet 0 has no static cell with that path, and that
					// null is passed on to the total methods.
					HTKKCMCCellInfo cellCt23ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt23ToKhai));
					HTKKCMCCellInfo cellCt24ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt24ToKhai));

					// Rows are renumbered before grouping, so the groups read the updated
					// numbering.
					TinhLaiSTT(sheet, sheetInfo, colMa, colTenHopDong);

					Dictionary<string, List<int>> dic = LayCacHangCungHopDong(sheet, sheetInfo, colMa);
					Dictionary<string, bool> dicTT = new Dictionary<string, bool>();
					// Walks the rows from the bottom up. dicTT keeps only the first value added
					// for each code without a dot, so it holds the checkbox of the lowest such
					// row. For example, if code "12" sits on rows 0 and 3, the value from row 3 is
					// kept.
					for (int i = (int)rowCount - 1; i >= 0; i--)
					{
						String maHD = sheet.Cells[(int)rowStart + i - 1, colMa - 1].Text.Trim();
						if (maHD.IndexOf(".") < 0 && !dicTT.ContainsKey(maHD))
							dicTT.Add(maHD, Convert.ToBoolean(sheet.Cells[(int)rowStart + i - 1, colHTTT - 1].Value));

						// Each row is replayed twice, once for column F and then for column AU.
						CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, (int)rowStart + i, colTenCBTH_colMaHD);

						CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, (int)rowStart + i, col29);
					}

					//Kiem tra neu con hop dong doc lap sinh ra tu hop dong goc
					dic = LayCacHangCungHopDong(sheet, sheetInfo, colMa);

					// The groups are built again after the replay, so they reflect any rows the
					// replay has changed.
					if (dic.Count > 0)
					{
						foreach (KeyValuePair<string, List<int>> kvp in dic)
						{
							if (dic.ContainsKey(kvp.Key))
							{
								// The first row of each group holds the group's data. A "0" in
								// column AL of that row makes blank AI, AJ and AK cells in every
								// row of the group 0, and the AE change is then replayed for each
								// of those rows.
								int rowKeepData = dic[kvp.Key][0];
								string flag = sheet.Cells[rowKeepData - 1, col25 - 1].Text.Trim();
								if (flag == "0")
								{
									foreach (int iRow in dic[kvp.Key])
									{										
										if (sheet.Cells[iRow - 1, col23 - 1].Text.Trim() == "")
											sheet.Cells[iRow - 1, col23 - 1].Value = 0;
										if (sheet.Cells[iRow - 1, col24 - 1].Text.Trim() == "")
											sheet.Cells[iRow - 1, col24 - 1].Value = 0;
										if (sheet.Cells[iRow - 1, col24b - 1].Text.Trim() == "")
											sheet.Cells[iRow - 1, col24b - 1].Value = 0;
										CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, colMaT23);
									}
								}
								String maHD = sheet.Cells[rowKeepData - 1, colMa - 1].Text.Trim();
								// A parent row whose checkbox is now false gets back the value
								// captured before the replay. The HTTT change is replayed on it
								// either way.
								if (maHD.IndexOf(".") < 0 && dicTT.ContainsKey(maHD) && !Convert.ToBoolean(sheet.Cells[rowKeepData - 1, colHTTT - 1].Value))
								{
									sheet.Cells[rowKeepData - 1, colHTTT - 1].Value = dicTT[maHD];
								}
								CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, rowKeepData, colHTTT);
							}
						}
					}

					//Cap nhat doanh thu
					TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheet, PeriodInfo, cellCt23ToKhai, dic, col23, col27, col21, col22, colTenHopDong);

					// Both totals use the regrouped rows and write into sheet 0 through the cells
					// found by path.
					TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheet, PeriodInfo, cellCt24ToKhai, dic, col23, col30, col21, col22, colTenHopDong);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so the import finishes without telling the
				// caller.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Xử lý sự kiện click vào 1 nút trên sheet 01
		/// </summary>
		/// <param name="winFpSpread"></param>
		/// <param name="idxRow"></param>
		/// <param name="idxCol"></param>
		public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol, Dictionary<string, int> DicSheet)
		{
			try
			{
				int sheetSelect = winFpSpread.ActiveSheetIndex;

				// The list is shown for row 7, column 1 whatever the active sheet is, and
				// processing then goes on.
				if(idxRow == 7 && idxCol == 1)
				{
					//Hien thi bang ke
					GeneralFunctions.ShowBangKe("BangKe_01_2_TTS_TT40.xls");
				}

				// Always works on sheet index 2, whichever sheet was clicked.
				SheetView sheet = winFpSpread.Sheets[2];
				HTKKCMCSheetInfo sheetTTHD = ToKhaiInfo.SheetInfos[2];

				int colCt23 = HTKKFile.ColumnLettersToIndex("AI");
				int colTenHD = HTKKFile.ColumnLettersToIndex("E");
				int colMa = HTKKFile.ColumnLettersToIndex("B");
				int colLoaiCaNhan = HTKKFile.ColumnLettersToIndex("J");

				int col29 = HTKKFile.ColumnLettersToIndex("AB");
				int col28 = HTKKFile.ColumnLettersToIndex("AC");
				int col24 = HTKKFile.ColumnLettersToIndex("AM");
				int col26 = HTKKFile.ColumnLettersToIndex("AO");
				int colHTTT = HTKKFile.ColumnLettersToIndex("AP");
				int colMaLV = HTKKFile.ColumnLettersToIndex("AQ");

				#region "Xử lý để xác định nám hợp lệ"
				string nam = "";

                if (string.IsNullOrEmpty(nam))
                    nam = sheet.Cells[(int)idxRow, colTenHD - 1].Text.Trim();

				// The group key is the code before the first dot. For example, "12.3" gives "12".
				string maHD = sheet.Cells[(int)idxRow, colMa - 1].Text.Trim();
				string[] aRow = maHD.Split('.');
				string keyflag = aRow[0];
				Dictionary<string, List<int>> dic = LayCacHangCungHopDong(sheet, sheetTTHD, colMa);
				// Clicks on rows whose code has no group end here.
				if (!dic.ContainsKey(keyflag)) return;
				int flagRow = dic[keyflag][0];
				// idxRow is zero-based, so flagRow - 1 matches the group's first row. Only a click
				// in the HTTT column of that row runs the group-wide tax check.
				if (flagRow - 1 == (int)idxRow && idxCol == colHTTT - 1)
					CaNhanPhaiNopThueNeuTichHD(sheet, dic[keyflag], colTenHD, colMa, colHTTT, col26, colCt23, col29, col28);

				// Each HTTT click re-checks the clicked row; idxRow + 1 converts the row to the
				// one-based form the helpers expect.
				if (idxCol == colHTTT - 1)
					CheckDongConCaNhanPhaiNopThue(sheet, colMa, (int)idxRow + 1, colHTTT, colCt23, col29, col28, col26);
				Dictionary<String, List<int>> dicDoc = new Dictionary<string, List<int>>();
				HTKKCMCTableInfo tbInfoTTHD = sheetTTHD.Tables[0];
				// Contracts with the same tax id and year are collected, and revenue is recomputed
				// only when at least one is found.
				if (idxCol == colHTTT - 1)
					dicDoc = TimHopDongCungMSTCungNam(sheet, tbInfoTTHD, (int)idxRow + 1, colMa, colLoaiCaNhan, dic);

				if (dicDoc.Count > 0 && idxCol == colHTTT - 1)
					DoanhThuTinhTheTrongKy(sheet, dicDoc, colTenHD, colMa, colHTTT, colMaLV, col24, col29, col28);

				if (idxCol == colHTTT - 1)
					CheckChiTieu23BoTichDongHD(sheet, dic[keyflag], colHTTT);
				// The row height is adjusted for every click that gets past the early return.
				GeneralFunctions.SetRowHeight(sheet, (int)idxRow + 1);
				#endregion
			}
			catch (Exception ex)
			{
				// Unlike the import, a click error is rethrown to the caller after it is logged.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw (ex);
			}
		}

		public void TinhChiTieu25_TK(FpSpread winFpSpread)
		{
			try
			{
				// The value at AG_212 is copied into U_212, both on sheet 0. Errors are only
				// logged.
				int[] cellCt25_sheet0 = GeneralFunctions.ArrayCellId("U_212");
				int[] cellCt22_sheet02 = GeneralFunctions.ArrayCellId("AG_212");

				SheetView sheet = winFpSpread.Sheets[0];

				sheet.Cells[cellCt25_sheet0[1], cellCt25_sheet0[0]].Value = sheet.Cells[cellCt22_sheet02[1], cellCt22_sheet02[0]].Value;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		public void TinhChiTieu26_TK(FpSpread winFpSpread)
		{
			try
			{
				// Same copy as TinhChiTieu25_TK, from AG_213 into U_213 on sheet 0.
				int[] cellCt26_sheet0 = GeneralFunctions.ArrayCellId("U_213");
				int[] cellCt24_sheet02 = GeneralFunctions.ArrayCellId("AG_213");

				SheetView sheet = winFpSpread.Sheets[0];

				sheet.Cells[cellCt26_sheet0[1], cellCt26_sheet0[0]].Value = sheet.Cells[cellCt24_sheet02[1], cellCt24_sheet02[0]].Value;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		#endregion
	}
}
