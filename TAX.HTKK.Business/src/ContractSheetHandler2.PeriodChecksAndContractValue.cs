/*
 * Splits rental contract periods on a FarPoint sheet into one row per calendar year, checks period
 * dates, groups rows by contract, and computes each row's month count and value. A cell in
 * colTemVatNam holding "1" marks a row made by the year split, and the methods here find a split
 * period's parent and siblings by walking that marker up and down. TuDongTachNeuVatNam first calls
 * XoaHangVatNamNeuTuSinh to drop old split rows and then inserts new ones, so running it again
 * does not stack pieces. TinhTongGiaTriHD adds a row to the totals kept on the contract header
 * row. Row and column arguments are 1-based and reduced by one before cell access, except the row
 * in CheckCungHDCacKyPhaiLienTiep.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public partial class ContractSheetHandler2
	{
		/// <summary>
		/// Cuts tuNgay..denNgay into periods of soThangOnDinh months, keyed by start date, with
		/// each period's year pieces placed after it. The 1-based row numbers of those pieces go
		/// into hangVatNam. A parse error or duplicate key is logged, and the dictionary built so
		/// far is returned.
		/// </summary>
		public Dictionary<DateTime, DateTime> TuDongTachKy(int soThangOnDinh, string tuNgay, string denNgay, int row, ref List<int> hangVatNam)
		{
			Dictionary<DateTime, DateTime> dicOutput = new Dictionary<DateTime, DateTime>();
			try
			{
				DateTime ngayBatDau = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime ngayKetThuc = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				// The period count is the day span divided by 30.4375 (365.25 / 12) and by the
				// period length, rounded to one decimal. For example, 01/01/2020–31/12/2020 with 3
				// months gives 365 / 30.4375 / 3 ≈ 3.997, which rounds to 4.0, so the loop runs
				// for ky 0..3. A fractional count such as 3.3 also gives four passes.
				double soKy = Convert.ToDouble(Math.Round(ngayKetThuc.Subtract(ngayBatDau).Days / 30.4375 / soThangOnDinh, 1));
				int soHangKyThanhToan = 1;
				// These placeholders are never read, because ky 0 sets both dates before use.
				DateTime kyBatDau = DateTime.Now;
				DateTime kyKetThuc = DateTime.Now;
				for (int ky = 0; ky < soKy; ky++)
				{
					kyBatDau = (ky == 0) ? ngayBatDau : kyKetThuc.AddDays(1);
					if (ky == 0)
					{
						// The first period ends the day before the N-month anniversary and is
						// clamped to the contract end; for example, 15/03/2020 with 3 months ends
						// on 14/06/2020.
						kyKetThuc = ngayBatDau.AddMonths(soThangOnDinh).AddDays(-1);
						if (DateTime.Compare(kyKetThuc, ngayKetThuc) > 0) kyKetThuc = ngayKetThuc;
					}

					else
					{
						// AddMonths keeps the start day or clamps it to the month end. When the
						// day is kept, one day is removed, so 15/06 + 3 months = 15/09 becomes
						// 14/09, and 01/07 gives 30/09. A clamped date such as 31/08 + 3 months =
						// 30/11 is kept as it is. A period reaching past the contract end is cut
						// to ngayKetThuc.
						kyKetThuc = kyBatDau.AddMonths(soThangOnDinh);
						if (DateTime.Compare(ngayKetThuc, kyKetThuc) > 0)
						{
							if (kyBatDau.Day == 1 && kyKetThuc.Day - kyBatDau.Day == 0)
								kyKetThuc = kyKetThuc.AddDays(-1);

							else if (kyBatDau.Day == 1 && kyKetThuc.Day - kyBatDau.Day > 0)
								kyKetThuc = kyKetThuc.AddDays(1);

							if (kyBatDau.Day != 1 && kyKetThuc.Day - kyBatDau.Day == 0)
								kyKetThuc = kyKetThuc.AddDays(-1);

							else if (kyBatDau.Day != 1 && kyKetThuc.Day - kyBatDau.Day > 0)
								kyKetThuc = kyKetThuc.AddDays(1);
						}
						else
							kyKetThuc = ngayKetThuc;
					}
					// Dictionary.Add throws on a start date already present, and the catch below
					// ends the split there.
					dicOutput.Add(kyBatDau, kyKetThuc);

					// This returns nothing when the period stays within one year.
					Dictionary<DateTime, DateTime> key = TachKyNhoHonNeuVatNam(kyBatDau, kyKetThuc);

					if (key.Count > 0)
						foreach (KeyValuePair<DateTime, DateTime> add in key)
						{
							// The first piece starts on kyBatDau, which is already a key from the
							// line above, so 1 ms is added to keep the keys distinct. The row
							// number counts periods plus the pieces so far, because
							// soHangKyThanhToan starts at 1; for example, with row 10 and ky 0 the
							// pieces get rows 12, 13 and so on.
							dicOutput.Add(add.Key.AddMilliseconds(1), add.Value);
							hangVatNam.Add((row + ky + soHangKyThanhToan) + 1);
							soHangKyThanhToan++;
						}

					// On the last pass, any days left before the contract end become one more
					// period, which is split by year in the same way. This match can only happen
					// when soKy is a whole number.
					if (ky == soKy - 1)
					{
						if (DateTime.Compare(kyKetThuc, ngayKetThuc) < 0)
						{
							dicOutput.Add(kyKetThuc.AddDays(1), ngayKetThuc);

							Dictionary<DateTime, DateTime> dicKy2 = TachKyNhoHonNeuVatNam(kyKetThuc.AddDays(1), ngayKetThuc);
							if (dicKy2.Count > 0)
								foreach (KeyValuePair<DateTime, DateTime> kq2 in dicKy2)
								{
									dicOutput.Add(kq2.Key.AddMilliseconds(1), kq2.Value);
									hangVatNam.Add((row + ky + soHangKyThanhToan) + 2);
									soHangKyThanhToan++;
								}
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			return dicOutput;
		}

		/// <summary>
		/// Splits a range at year boundaries and returns nothing when both dates share a year. The
		/// first piece runs from kyBatDau to lastDayOfYear of its year, each middle year is
		/// 01/01–31/12, and the last piece runs from firstDayOfYear to kyKeTiep. For example,
		/// 15/10/2020–14/04/2022 gives three pieces, with 2021 whole. An end year before the start
		/// year leaves the loop empty.
		/// </summary>
		public Dictionary<DateTime, DateTime> TachKyNhoHonNeuVatNam(DateTime kyBatDau, DateTime kyKeTiep)
		{
			Dictionary<DateTime, DateTime> dicOutput = new Dictionary<DateTime, DateTime>();

			int namBatDau = Convert.ToInt32(kyBatDau.ToString("yyyy"));
			int namKeTiep = Convert.ToInt32(kyKeTiep.ToString("yyyy"));

			if (namBatDau != namKeTiep)
			{
				for (int i = namBatDau; i <= namKeTiep; i++)
				{
					if (i == namBatDau)
					{
						DateTime endDay = this.lastDayOfYear(namBatDau);
						dicOutput.Add(kyBatDau, endDay);
					}
					else if (i == namKeTiep)
					{
						DateTime firstDay = firstDayOfYear(namKeTiep);
						dicOutput.Add(firstDay, kyKeTiep);
					}
					else
					{
						DateTime firstDay = new DateTime(i, 1, 1);
						DateTime endDay = new DateTime(i, 12, 31);
						dicOutput.Add(firstDay, endDay);
					}
				}
			}
			return dicOutput;
		}

		/// <summary>
		/// Splits one period row that spans years into inserted rows below it, one per year. Each
		/// inserted row gets its piece's dates, the monthly price, the payment-period code, and the
		/// auto-row flag. The method returns how many rows it inserted, which is 0 on any early
		/// exit or logged exception.
		/// </summary>
		public int TuDongTachNeuVatNam(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int colKyThanhToanOnDinh, int rowHD)
		{
			Dictionary<DateTime, DateTime> dicOutput = new Dictionary<DateTime, DateTime>();
			int hangChen = 0;
			try
			{
				string maHD = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();

				// Blank rows and contract header rows (MA_HOP_DONG) are not split.
				if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG)
					return hangChen;

				string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();

				if (string.IsNullOrEmpty(tuNgay))
					return hangChen;

				string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();

				if (string.IsNullOrEmpty(denNgay))
					return hangChen;

				// Dots are stripped before parsing, so "1.500.000" becomes 1500000. Text that is
				// not numeric throws and ends the method through the catch.
				int giaChoThueMotThang = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));

				if (giaChoThueMotThang <= 0)
					return hangChen;

				// The method continues only when splitDay's third element differs between the two
				// dates.
				if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && this.splitDay(tuNgay)[2] == this.splitDay(denNgay)[2])
					return hangChen;

				DateTime ngayBatDau = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime ngayKetThuc = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				if (DateTime.Compare(ngayBatDau, ngayKetThuc) > 0)
					return hangChen;

				// Removes split rows made earlier for this period, so the insert below replaces
				// them.
				XoaHangVatNamNeuTuSinh(sView, sheet, colMaHopDongKy, colTemVatNam, rowHD, row, colSTT);

				List<int> hangVatNam = new List<int>();
				// Inserted rows go at 0-based indices row, row+1 and so on, which are 1-based
				// row+1, row+2 and so on; hangVatNam records those 1-based numbers.
				Dictionary<DateTime, DateTime> kyToiThieu = TachKyNhoHonNeuVatNam(ngayBatDau, ngayKetThuc);
				if (kyToiThieu.Count > 0)
				{
					int soHang = 0;
					foreach (KeyValuePair<DateTime, DateTime> add in kyToiThieu)
					{
						dicOutput.Add(add.Key, add.Value);
						hangVatNam.Add((row + soHang) + 1);
						soHang++;
					}
				}

				foreach (KeyValuePair<DateTime, DateTime> key in dicOutput)
				{
					// Each pass inserts at the next 0-based index after the previous insert, so
					// the pieces keep their date order directly below the source row.
					GeneralFunctions.InsertTableRow(sView, row + hangChen, -1, row + hangChen, -1, -1, sheet, 0);
					sView.Cells[row + hangChen, colTuNgay - 1].Text = key.Key.ToString("dd/MM/yyyy");
					sView.Cells[row + hangChen, colDenNgay - 1].Text = key.Value.ToString("dd/MM/yyyy");
					sView.Cells[row + hangChen, colGiaChoThue1Thang - 1].Value = giaChoThueMotThang;
					if (hangChen < dicOutput.Count)
					{
						// The name shown for the row comes from dicDMHopDongTmp, looked up by the
						// payment-period code.
						sView.Cells[row + hangChen, colTenHopDongKy - 1].Text = this.dicDMHopDongTmp[this.MA_KY_THANH_TOAN];
						sView.Cells[row + hangChen, colMaHopDongKy - 1].Text = this.MA_KY_THANH_TOAN;
					}
					sView.Cells[row + hangChen, colTemDongTuSinh - 1].Text = "1";
					hangChen++;
				}

				int k = 0;
				// Marks every inserted row as a split row, then passes the last one's 1-based
				// number to ResetDongThanhToanCuoiCung.
				foreach (int extraIndex in hangVatNam)
				{
					sView.Cells[extraIndex - 1, colTemVatNam - 1].Text = "1";
					k++;
					if (k >= hangVatNam.Count)
						ResetDongThanhToanCuoiCung(sView, extraIndex, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			return hangChen;
		}

		/// <summary>
		/// Deletes the run of split rows directly after startRow, scanning at most 99 rows. The
		/// scan stops at the first row that is blank, is a contract header, lacks the "1" marker,
		/// or has an STT prefix before the dot that differs from the header's STT. For example,
		/// header "3" followed by "3.1" and "3.2" (both marked) and then "4" removes 2 rows.
		/// </summary>
		public void XoaHangVatNamNeuTuSinh(SheetView sView, HTKKCMCSheetInfo sheet, int colMaHD, int colTemVatNam, int rowHD, int startRow, int colSTT)
		{
			try
			{
				string parentSTT = sView.Cells[rowHD - 1, colSTT - 1].Text.Trim();
				int lastIndx = 0;

				for (int i = 1; i < 100; i++)
				{
					string extraSTT = sView.Cells[startRow + i - 1, colSTT - 1].Text.Trim();
					string maHD = sView.Cells[startRow + i - 1, colMaHD - 1].Text.Trim();
					// An empty cell converts to 0 here, which counts as unmarked and ends the run.
					int temVN = Convert.ToInt32(sView.Cells[startRow + i - 1, colTemVatNam - 1].Value);

					if (string.IsNullOrEmpty(maHD) || (maHD == MA_HOP_DONG))
						break;

					if (temVN != 1)
						break;

					if (extraSTT.IndexOf(".") >= 0)
						extraSTT = extraSTT.Substring(0, extraSTT.IndexOf("."));

					if (string.IsNullOrEmpty(extraSTT) || (extraSTT != parentSTT))
						break;

					lastIndx = i;
				}

				// Nothing is removed when the first row already fails a check.
				if (lastIndx > 0)
					GeneralFunctions.RemoveDataRows(sView, 0, startRow, lastIndx, sheet);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Checks a period row against the row after it, with row as a 0-based index. The row's own
		/// dates must be in order, and the next row must start the day after this one ends, unless
		/// the next row is a year-split row. The next row's dates must also be in order. A failure
		/// colours the cells pink with the given message and returns false. A blank date, a row
		/// from another contract, or a logged parse error returns true.
		/// </summary>
		public bool CheckCungHDCacKyPhaiLienTiep(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHD, int colSTT, int colTuNgay, int colDenNgay, int colTemVatNam, int colNamTinhThue, string errorKyKeTiepLonHonKyBatDau, string errorKyThanhToanPhaiLienTiepNhau)
		{
			try
			{
				string maHD = sView.Cells[row, colMaHD - 1].Text.Trim();

				if (maHD == MA_HOP_DONG)
					return true;

				string parentSTT = sView.Cells[row, colSTT - 1].Text;
				if (parentSTT.IndexOf(".") >= 0)
					parentSTT = parentSTT.Substring(0, parentSTT.IndexOf("."));
				string extraParentSTT = sView.Cells[row + 1, colSTT - 1].Text;
				if (extraParentSTT.IndexOf(".") >= 0)
					extraParentSTT = extraParentSTT.Substring(0, extraParentSTT.IndexOf("."));

				// A next row from a different contract has nothing to compare with, but a next row
				// with an empty STT is still compared.
				if (!string.IsNullOrEmpty(sView.Cells[row + 1, colSTT - 1].Text) && parentSTT != extraParentSTT)
					return true;

				string firstDateOne = sView.Cells[row, colTuNgay - 1].Text.Trim();
				string firstDateTwo = sView.Cells[row, colDenNgay - 1].Text.Trim();
				string lastDateOne = sView.Cells[row + 1, colTuNgay - 1].Text.Trim();
				string lastDateTwo = sView.Cells[row + 1, colDenNgay - 1].Text.Trim();

				string extraData = sView.Cells[row + 1, colTemVatNam - 1].Text.Trim();
				string namTinhThue = sView.Cells[row + 1, colNamTinhThue - 1].Text.Trim();

				if (string.IsNullOrEmpty(firstDateOne) || string.IsNullOrEmpty(firstDateTwo) || string.IsNullOrEmpty(lastDateOne) || string.IsNullOrEmpty(lastDateTwo))
					return true;

				DateTime kyTuNgay = DateTime.ParseExact(firstDateOne, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime kyDenNgay = DateTime.ParseExact(firstDateTwo, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime kySauTuNgay = DateTime.ParseExact(lastDateOne, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime kySauDenNgay = DateTime.ParseExact(lastDateTwo, "dd/MM/yyyy", CultureInfo.CurrentCulture);

				if (DateTime.Compare(kyTuNgay, kyDenNgay) > 0)
				{
					HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
					HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
					return false;
				}
				// A split piece starts inside its parent period rather than the day after it ends,
				// so continuity is checked only against unmarked rows.
				if (extraData != "1")
				{
					if (DateTime.Compare(kyDenNgay.AddDays(1), kySauTuNgay) != 0)
					{
						HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
						HTKKFile.SetNodeBackGroundPink(sView, row + 1, colTuNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
						return false;
					}
				}

				if (DateTime.Compare(kySauTuNgay, kySauDenNgay) > 0)
				{
					HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
					HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
					return false;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			return true;
		}

		/// <summary>
		/// Checks that a period row (rowKy) lies inside its contract row's dates (rowHD) and that
		/// its start is not after its end. The first failing check marks the cell pink and returns
		/// false. Blank dates or a logged parse error give true.
		/// </summary>
		public bool CheckDenNgayNhoHonTuNgay(SheetView sView, int rowHD, int rowKy, int colTuNgay, int colDenNgay, string errorDenNgayPhaiLonHonTuNgay, string errorTuNgayKyLonHonTuNgayHD, string errorDenNgayKyNhoHonDenNgayHD, bool tuDongXoaThongBao, int colTemVatNam)
		{
			try
			{

				string batDauHD = sView.Cells[rowHD - 1, colTuNgay - 1].Text.Trim();
				string ketThucHD = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();

				string tuNgay = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
				string denNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();

				if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || string.IsNullOrEmpty(batDauHD) || string.IsNullOrEmpty(ketThucHD))
					return true;

				//REMOVE Validate
				string extraData = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();

				// Earlier messages are cleared before the new check. On split rows only the
				// background is reset, through RemoveValidateBackGround.
				if (tuDongXoaThongBao)
				{
					if (extraData != "1")
					{
						HTKKFile.RemoveValidate(sView, rowKy - 1, colTuNgay - 1, false);
						HTKKFile.RemoveValidate(sView, rowKy - 1, colDenNgay - 1, false);
					}
					else
					{
						HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colTuNgay - 1);
						HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colDenNgay - 1);
					}
				}

				DateTime batDauHopDong = DateTime.ParseExact(batDauHD, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime ketThucHopDong = DateTime.ParseExact(ketThucHD, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime tuNgayKy = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				DateTime denNgayKy = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
				if (DateTime.Compare(batDauHopDong, tuNgayKy) > 0)
				{
					HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorTuNgayKyLonHonTuNgayHD, 0);
					return false;
				}
				if (DateTime.Compare(denNgayKy, ketThucHopDong) > 0)
				{
					HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayKyNhoHonDenNgayHD, 0);
					return false;
				}
				if (DateTime.Compare(tuNgayKy, denNgayKy) > 0)
				{
					HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorDenNgayPhaiLonHonTuNgay, 0);
					HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayPhaiLonHonTuNgay, 0);
					return false;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			return true;
		}

		/// <summary>
		/// Groups the 1-based row numbers of every table's data rows by the STT text before its
		/// first dot; for example, "2", "2.1" and "2.2" all go under key "2". The scan starts at
		/// DataLocationTemplateRowStart and covers RowsValues.Count rows. Rows with an empty STT
		/// are skipped. A null sheet or view gives an empty dictionary.
		/// </summary>
		public Dictionary<string, List<int>> LayCacHangCungHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT)
		{
			Dictionary<string, List<int>> dicRow = new Dictionary<string, List<int>>();

			if (sheet == null || sView == null)
				return dicRow;

			try
			{
				for (int k = 0; k < sheet.Tables.Count; k++)
				{
					HTKKCMCTableInfo table = sheet.Tables[k];
					HTKKCMCDataLocation location = table.Location;

					int hangBatDau = location.DataLocationTemplateRowStart;

					List<HTKKCMCRowValue> rowsValue = table.RowsValues;
					for (int i = 0; i < rowsValue.Count; i++)
					{
						int row = hangBatDau + i;
						string parentSTT = sView.Cells[row - 1, colSTT - 1].Text.Trim();

						if (string.IsNullOrEmpty(parentSTT))
							continue;

						string[] lstIndex = parentSTT.Split('.');

						if (dicRow.ContainsKey(lstIndex[0]))
							dicRow[lstIndex[0]].Add(row);

						else
						{
							List<int> lstRow = new List<int>();
							lstRow.Add(row);
							dicRow.Add(lstIndex[0], lstRow);
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			return dicRow;
		}

		/// <summary>
		/// Works out one period row's month count and value, writes them to the row, and adds them
		/// to the header's stored total and month count, which serve as the running sums. Each call
		/// therefore adds its row on top of what the header already holds. The row's case code goes
		/// to colTemTronThang, and split rows are rolled up into their parent row.
		/// </summary>
		public double TinhTongGiaTriHD(SheetView sView, int rowHD, int row, int colMaHD, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colTemVatNam, int colTongGiaTriHD, int colTemSoThang, int colTemTronThang, int colSoThang, bool tuDongSoThang)
		{
			double result = 0;
			double resultQuantity = 0;
			try
			{
				result = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
				resultQuantity = Convert.ToDouble(sView.Cells[rowHD - 1, colTemSoThang - 1].Value);

				double output = 0;
				string parentSTT = sView.Cells[row - 1, colMaHD - 1].Text.Trim();

				if (string.IsNullOrEmpty(parentSTT))
					return result;

				double giaThueMotThang = Convert.ToDouble(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Value);
				string extraDataTemp = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
				int extraData = (!string.IsNullOrEmpty(extraDataTemp)) ? (Convert.ToInt32(extraDataTemp)) : 0;

				string ngayThue = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
				string ngayTra = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();

				// Rows with blank dates or a non-positive price leave the totals unchanged.
				if (string.IsNullOrEmpty(ngayThue) || string.IsNullOrEmpty(ngayTra) || giaThueMotThang <= 0 || string.IsNullOrEmpty(parentSTT))
					return result;

				if (parentSTT != this.MA_HOP_DONG)
				{
					DateTime ngayBatDau = DateTime.ParseExact(ngayThue, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime ngayKetThuc = DateTime.ParseExact(ngayTra, "dd/MM/yyyy", CultureInfo.CurrentCulture);

					double quantityMonth = 0;
					string temTronThang = "0";

					int indexBeforeGroup = 0;

					string hoachNgayThanhToanLon = "";
					string hoachNgayThanhToanNho = "";
					int curIndex = row;

					// For a split row, this walks up past the marked rows to the parent period row
					// and reads its dates. hoachLonDau gets the parent's start and hoachNhoCuoi
					// its end.
					if (extraDataTemp == "1")
					{
						while (extraDataTemp == "1")
						{
							curIndex = curIndex - 1;
							extraDataTemp = sView.Cells[curIndex - 1, colTemVatNam - 1].Text.Trim();
						}
						indexBeforeGroup = curIndex;
						if (indexBeforeGroup > 0)
						{
							hoachNgayThanhToanNho = sView.Cells[indexBeforeGroup - 1, colTuNgay - 1].Text.Trim();
							hoachNgayThanhToanLon = sView.Cells[indexBeforeGroup - 1, colDenNgay - 1].Text.Trim();
						}
						extraDataTemp = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
						extraData = (!string.IsNullOrEmpty(extraDataTemp)) ? (Convert.ToInt32(extraDataTemp)) : 0;
					}
					DateTime hoachLonDau = DateTime.MinValue;
					DateTime hoachNhoCuoi = DateTime.MinValue;
					if (!string.IsNullOrEmpty(hoachNgayThanhToanLon) && !string.IsNullOrEmpty(hoachNgayThanhToanNho))
					{
						hoachLonDau = DateTime.ParseExact(hoachNgayThanhToanNho, "dd/MM/yyyy", CultureInfo.CurrentCulture);
						hoachNhoCuoi = DateTime.ParseExact(hoachNgayThanhToanLon, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					}

					// The year-split formulas apply only when the parent period is whole months.
					// That means it starts on day 1 and ends at month end, or its start day is one
					// more than its end day, as in 15/10–14/01. Otherwise output stays 0 with code
					// "0".
					if ((extraData == 1) && !string.IsNullOrEmpty(hoachNgayThanhToanLon) && !string.IsNullOrEmpty(hoachNgayThanhToanNho) && ((((hoachLonDau.Day == 1) && (hoachNhoCuoi.Day == DateTime.DaysInMonth(hoachNhoCuoi.Year, hoachNhoCuoi.Month))) || ((hoachNhoCuoi.Day != DateTime.DaysInMonth(hoachNhoCuoi.Year, hoachNhoCuoi.Month)) && ((hoachLonDau.Day - hoachNhoCuoi.Day) == 1))))) // tính số tháng của năm vắt
					{
						if (ngayBatDau.Day == 1 && ngayKetThuc.Day == DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month)) // case vắt năm vẹn
						{
							// 01/11/2020–31/12/2020 gives 0 × 12 + (12 − 11 + 1) = 2 months.
							quantityMonth = output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month + 1);
							output = output * giaThueMotThang;
							temTronThang = "1";
						}

						else if (ngayBatDau.Day != 1 && ngayKetThuc.Day == DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month)) // case bắt đầu từ giữa tháng cuối tháng nếu kết thúc hợp đồng
						{
							output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month);
							// The first month's fraction is the days left in the parent's start
							// month, divided by the length of one parent billing month. For parent
							// 15/10/2020–14/01/2021 and piece 15/10–31/12/2020, that is 2 + (31 −
							// 15 + 1) / ((31 − 15) + 14 + 1) = 2 + 17/31 ≈ 2.548.
							quantityMonth = output = output + (double)(DateTime.DaysInMonth(hoachLonDau.Year, hoachLonDau.Month) - ngayBatDau.Day + 1) / ((DateTime.DaysInMonth(hoachLonDau.Year, hoachLonDau.Month) - hoachLonDau.Day) + hoachNhoCuoi.Day + 1);
							output = output * giaThueMotThang;
							temTronThang = "3.1";
						}

						else if (ngayBatDau.Day == 1 && ngayKetThuc.Day != DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month)) // cuối năm vắt số tháng
						{
							output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month);
							// Continuing that example, piece 01/01–14/01/2021 gives 0 + 14 / ((31
							// − 15 + 1) + 14) = 14/31 ≈ 0.452, so the two pieces add up to 3
							// months.
							quantityMonth = output = output + ngayKetThuc.Day / (double)((DateTime.DaysInMonth(hoachLonDau.Year, hoachLonDau.Month) - hoachLonDau.Day + 1) + hoachNhoCuoi.Day);
							output = output * giaThueMotThang;
							temTronThang = "3.2";
						}
					}
					else
					{
						// A row that is not split and whose splitDay third elements differ leaves
						// the totals unchanged.
						if (!string.IsNullOrEmpty(ngayThue) && !string.IsNullOrEmpty(ngayTra) && splitDay(ngayThue)[2] != splitDay(ngayTra)[2])
							return result;

						if (ngayBatDau.Day == 1 && ngayKetThuc.Day == DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month)) // case vẹn
						{
							// 01/01–31/03 gives 3 whole months, case "1".
							quantityMonth = output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month + 1);
							output = output * giaThueMotThang;
							temTronThang = "1";
						}

						else if (ngayBatDau.Day != 1 && ngayKetThuc.Day != DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month) && ngayBatDau.Day - ngayKetThuc.Day == 1)
						{
							// 15/01–14/04 ends the day before the anniversary and counts 3 months,
							// case "2".
							quantityMonth = output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month);
							output = output * giaThueMotThang;
							temTronThang = "2";
						}

						else if (ngayBatDau.Day != 1 && ngayKetThuc.Day != DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month) && ngayBatDau.Day - ngayKetThuc.Day > 1)
						{
							output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month);
							// 20/01–10/04 gives 3 − (20 − 10 − 1) / 30 = 2.7, using the end
							// month's length.
							quantityMonth = output = output - (ngayBatDau.Day - ngayKetThuc.Day - 1) / (double)DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month);
							output = output * giaThueMotThang;
							temTronThang = "4";
						}

						else if (ngayBatDau.Day != 1 && ngayKetThuc.Day != DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month) && ngayBatDau.Day - ngayKetThuc.Day < 1)
						{
							output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month);
							// 10/01–20/03 gives 2 + (20 − 10 + 1) / 31 ≈ 2.355.
							quantityMonth = output = output + (ngayKetThuc.Day - ngayBatDau.Day + 1) / (double)DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month);
							output = output * giaThueMotThang;
							temTronThang = "5";
						}

						else if (ngayBatDau.Day != 1 && ngayKetThuc.Day == DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month) && ngayBatDau.Day - ngayKetThuc.Day < 1)
						{
							output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month);
							// 15/01–31/03 gives 2 + (31 − 15 + 1) / 31 ≈ 2.548.
							quantityMonth = output = output + (ngayKetThuc.Day - ngayBatDau.Day + 1) / (double)DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month);
							output = output * giaThueMotThang;
							temTronThang = "6.1";
						}

						else if (ngayBatDau.Day == 1 && ngayKetThuc.Day != DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month) && ngayBatDau.Day - ngayKetThuc.Day < 1)
						{
							// 01/01–15/03 gives 2 + 15/31 ≈ 2.484.
							quantityMonth = output = ((ngayKetThuc.Year - ngayBatDau.Year) * 12) + (ngayKetThuc.Month - ngayBatDau.Month) + (double)(ConvertHelpers.ConvertToDouble1(ngayKetThuc.Day) / ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(ngayKetThuc.Year, ngayKetThuc.Month)));
							output = output * giaThueMotThang;
							temTronThang = "6.2";
						}

						else
						{
							// Only a row that starts after day 1, ends at month end, and has a
							// start day above its end day reaches this branch, and it counts
							// calendar months inclusively.
							quantityMonth = output = (((((ngayKetThuc.Year - ngayBatDau.Year) * 12) + ngayKetThuc.Month) - ngayBatDau.Month) + 1);
							output = output * giaThueMotThang;
							temTronThang = "7";
						}
					}

					// The row keeps its exact month count, but its value is rounded to whole units
					// for display, and the header total is rounded as well.
					result = result + output;
					resultQuantity = resultQuantity + quantityMonth;
					sView.Cells[row - 1, colTemTronThang - 1].Text = temTronThang.ToString();
					sView.Cells[row - 1, colTemSoThang - 1].Text = quantityMonth.ToString();
					sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(output, 0).ToString();

					sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(result, 0).ToString();

					// Adds up the value and month count of the marked run just after the parent
					// row and writes the sums onto the parent row.
					int currentIndex = indexBeforeGroup + 1;
					double quantityMonthVatNam = 0;
					double resultVatNam = 0;
					while (sView.Cells[currentIndex - 1, colTemVatNam - 1].Text.Trim() == "1")
					{
						resultVatNam = resultVatNam + Convert.ToDouble(sView.Cells[currentIndex - 1, colTongGiaTriHD - 1].Value);
						quantityMonthVatNam = quantityMonthVatNam + Convert.ToDouble(sView.Cells[currentIndex - 1, colTemSoThang - 1].Value);
						currentIndex++;
					}

					if (indexBeforeGroup > 0)
					{
						sView.Cells[indexBeforeGroup - 1, colTemSoThang - 1].Text = Convert.ToString(quantityMonthVatNam);
						sView.Cells[indexBeforeGroup - 1, colTongGiaTriHD - 1].Text = Convert.ToString(resultVatNam);
					}

					// The header keeps the exact month count in colTemSoThang and shows it rounded
					// in colSoThang.
					if (tuDongSoThang)
					{
						sView.Cells[rowHD - 1, colTemSoThang - 1].Value = resultQuantity;
						sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(resultQuantity, 0).ToString();
					}

					// For a split row, this adds up the marked rows above and below it. The walk
					// upward stops on the first unmarked row, and the sums are written onto that
					// row.
					if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
					{
						int parentRow = row;
						string findRow = sView.Cells[parentRow - 1, colTemVatNam - 1].Text.Trim();
						double resul = 0;
						double resulQuantity = 0;
						while (findRow == "1")
						{
							resul += Convert.ToDouble(sView.Cells[parentRow - 1, colTongGiaTriHD - 1].Value);
							resulQuantity += Convert.ToDouble(sView.Cells[parentRow - 1, colTemSoThang - 1].Value);
							parentRow--;
							findRow = sView.Cells[parentRow - 1, colTemVatNam - 1].Text.Trim();
						}

						int nextRow = row + 1;
						while (sView.Cells[nextRow - 1, colTemVatNam - 1].Text.Trim() == "1")
						{
							resul += Convert.ToDouble(sView.Cells[nextRow - 1, colTongGiaTriHD - 1].Value);
							resulQuantity += Convert.ToDouble(sView.Cells[nextRow - 1, colTemSoThang - 1].Value);
							nextRow++;
						}

						sView.Cells[parentRow - 1, colTemSoThang - 1].Text = Convert.ToString(resulQuantity);
						sView.Cells[parentRow - 1, colTongGiaTriHD - 1].Text = Convert.ToString(resul);
					}

					GeneralFunctions.LockUnLockCol(sView, row, colTongGiaTriHD, false, false);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			// This is the header's running total including this row, or the header's stored value
			// when the method returned early.
			return result;
		}
	}
}
