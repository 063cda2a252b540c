/*
 * Holds the sheet logic of two forms. ShareTransferSheet fills I_9 from PeriodInfo.MaHSDuAnDT and
 * stops the L_5 and T_5 tick boxes from both being ticked on click; its validation flags them
 * unless exactly one is ticked. Its Validate_1 walks the rows of the second sheet's first table,
 * passing column F text to ValidateBase.CheckMaSoThue5So or CheckMaSoThue and flagging column J
 * values found in more than one row. LateInterestSheet reacts to edits on its first sheet: it
 * counts the days between the L_53 and R_53 dates into F_53, sets F_55 to a formula over U51 and
 * F53, and locks or clears input cells when U_39 or U_51 is negative. Its validation requires both
 * dates once F_53 or F_55 is positive, and requires R_53 not to fall before L_53. Each validator
 * reports errors through pink cell marks and a pink, yellow or white tab colour.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Globalization;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
#region QT_CPH_02_TT57_NCKT27
public class ShareTransferSheet
{
	/// <summary>
	/// As in the other sheets, element 1 of each id is the row and element 0 is the column.
	/// </summary>
	int[] cellMst = GeneralFunctions.ArrayCellId("I_9");
	int[] cellDoanhNghiep = GeneralFunctions.ArrayCellId("L_5");
	int[] cellDonViCongLap = GeneralFunctions.ArrayCellId("T_5");
	HTKKCMCToKhaiInfo _ToKhaiInfo = null;
	/// <summary>
	/// Binding dữ liệu vào Tờ khai
	/// </summary>
	/// <param name="sView">Thông tin Sheet</param>
	public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
	{
		try
		{
			_ToKhaiInfo = ToKhaiInfo;
			sView.Cells[this.cellMst[1], this.cellMst[0]].Value = PeriodInfo.MaHSDuAnDT;
		}
		catch (Exception ex)
		{
			// The error is logged and not passed to the caller.
			HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		}
	}
	
	/// <summary>
	/// Thay đổi giá trị cells
	/// </summary>
	public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
	{
	}
	
	/// <summary>
	/// Kiểm tra dữ liệu hợp lệ
	/// </summary>
	/// <param name="winFpSpread">FpSpread</param>
	/// <param name="ToKhaiInfo">Thông tin tờ khai</param>
	/// <param name="levelWarning">Số báo lỗi của tờ khai</param>
	public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
	{
		try
		{
			int hasError = 0;
			// Starts from the level stored under key 0, or 0 if the key is missing; the check
			// below can only raise it to 2.
			levelWarning.TryGetValue(0, out hasError);
			FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
			bool doanhNghiep = Convert.ToBoolean(sheet.Cells[cellDoanhNghiep[1], cellDoanhNghiep[0]].Value);
			bool donViCongLap = Convert.ToBoolean(sheet.Cells[cellDonViCongLap[1], cellDonViCongLap[0]].Value);
			
			// The text of row 16, column E of the last sheet becomes the message on each pink
			// mark.
			string index = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
			
			// Old marks on both boxes are cleared before rechecking.
			HTKKFile.RemoveValidate(sheet, cellDoanhNghiep[1], cellDoanhNghiep[0], false);
			HTKKFile.RemoveValidate(sheet, cellDonViCongLap[1], cellDonViCongLap[0], false);
			
			// True unless exactly one box is ticked. With both ticked, !(true) && true is false,
			// and negating it gives true. With neither ticked, true && false is false, which
			// negates to true. With one ticked, true && true negates to false, so no error.
			if (!(!(doanhNghiep && donViCongLap) && (doanhNghiep || donViCongLap)))
			{
				HTKKFile.SetNodeBackGroundPink(sheet, cellDoanhNghiep[1], cellDoanhNghiep[0], index, 0);
				HTKKFile.SetNodeBackGroundPink(sheet, cellDonViCongLap[1], cellDonViCongLap[0], index, 0);
				hasError = 2;
			}
			
			if (hasError == 2)
				sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
			else if (hasError == 1)
				sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
			else
				sheet.FpSpread.TabStrip[0].BackColor = Color.White;
			// The method returns true whenever it returns; errors show only as marks and tab
			// colour.
			return true;
		}
		catch (Exception ex)
		{
			HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			throw ex;
		}
	}

	/// <summary>
	/// Hàm Validate dữ liệu tờ khai
	/// </summary>
	/// <param name="winFpSpread">WinFpSpread</param>
	/// <param name="levelWarning">dictionary</param>
	public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
	{
		// Sheet info 1 pairs with spreadsheet sheet 1; a null entry ends the check without
		// changing the tab colour.
		HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
		if (sheetInfo == null) return;
		int colText = HTKKFile.ColumnLettersToIndex("F");
		int colMain = HTKKFile.ColumnLettersToIndex("J");
		SheetView sheet = winFpSpread.Sheets[1];

		// The existing note is about key 1; the method can only raise this level to 2.
		int hasError = 0;
		// This reads the stored level for sheet 1. The tab colour at the end is set on
		// TabStrip[1].
		levelWarning.TryGetValue(1, out hasError);
		// The messages for the two kinds of error are read from cells E_13 and E_28 of the sheet
		// being checked.
		string messageValidMST = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_13"));
		string messageValidDuplicateMST = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_28"));

		HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
		// The row start is used as one-based, so table row i is sheet row rowStart + i - 1.
		// colText and colMain are reduced by one in the same way to give zero-based columns.
		int rowStart = table.Location.DataLocationTemplateRowStart;
		for (int i = 0; i < table.RowsValues.Count; i++)
		{
		    // This row's old column F mark is cleared before the row is rechecked.
		    HTKKFile.RemoveValidate(sheet, rowStart + i - 1, colText - 1, false);
		    string mst = sheet.Cells[rowStart + i - 1, colText - 1].Text.Trim();
		    if (!string.IsNullOrEmpty(mst))
		    {
		        // A five-character code goes to CheckMaSoThue5So and any other length to
		        // CheckMaSoThue; an empty or blank cell is skipped.
		        if (mst.Length == 5)
		        {
		            if (!ValidateBase.CheckMaSoThue5So(mst))
		            {
		                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i - 1, colText - 1, messageValidMST, 0);
		                hasError = 2;
		            }
		        }
		        else
		        {
		            if (!ValidateBase.CheckMaSoThue(mst))
		            {
		                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i - 1, colText - 1, messageValidMST, 0);
		                hasError = 2;
		            }
		        }
		    }
		    string tin = sheet.Cells[rowStart + i - 1, colMain - 1].Text.Trim();
		    if (!string.IsNullOrEmpty(tin))
		    {
		        // A count above one is treated as a repeated value. The loop runs this check for
		        // every row, so each row holding the repeated text is tested and marked in the
		        // same way.
		        List<int> idx = GeneralFunctions.GetRowIndexInSViewByCompare(sheet, table, colMain, tin);
		        if (idx.Count > 1)
		        {
		            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i - 1, colMain - 1, messageValidDuplicateMST, 0);
		            hasError = 2;
		        }
		    }
		}
		// The second tab is coloured to match sheet 1, which is the sheet checked here.
		if (hasError == 2)
		    sheet.FpSpread.TabStrip[1].BackColor = Color.Pink;
		else if (hasError == 1)
		    sheet.FpSpread.TabStrip[1].BackColor = Color.Yellow;
		else
		    sheet.FpSpread.TabStrip[1].BackColor = Color.White;
	}
	
	/// <summary>
	/// Sự kiện button click trên spread
	/// </summary>
	public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
	{
		try
		{
			// Only clicks on the first sheet are handled.
			if (winFpSpread.ActiveSheetIndex == 0)
			{
				FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[0];
				// Ticking either box sets the other to false, while unticking changes nothing.
				// Both boxes can therefore be left empty, a case isValidDuLieuTK then flags.
				if (idxRow == cellDoanhNghiep[1] && idxCol == cellDoanhNghiep[0])
				{
					bool checkDoanhNghiep = Convert.ToBoolean(activeSheet.Cells[cellDoanhNghiep[1], cellDoanhNghiep[0]].Value);
					if (checkDoanhNghiep) activeSheet.Cells[cellDonViCongLap[1], cellDonViCongLap[0]].Value = false;
				}
				else if (idxRow == cellDonViCongLap[1] && idxCol == cellDonViCongLap[0])
				{
					bool checkDonViCongLap = Convert.ToBoolean(activeSheet.Cells[cellDonViCongLap[1], cellDonViCongLap[0]].Value);
					if (checkDonViCongLap) activeSheet.Cells[cellDoanhNghiep[1], cellDoanhNghiep[0]].Value = false;
				}
			}
		}
		catch (Exception ex)
		{
			HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			throw ex;
		}
	}
}
#endregion QT_CPH_02_TT57_NCKT27

#region QT_LNCL_01_NCKT22
public class LateInterestSheet
{
	/// <summary>
	/// Binding dữ liệu vào Tờ khai
	/// </summary>
	/// <param name="winFpSpread">WinFpSpread</param>
	public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
	{
		try
		{
		}
		catch (Exception ex)
		{
			HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		}
	}
	
	/// <summary>
	/// Thay đổi giá trị cells
	/// </summary>
	public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
	{
		try
		{
			FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
			// The cell ids are built on each call rather than kept in fields.
			int[] tngd = GeneralFunctions.ArrayCellId("U_39");
			int[] laiPs = GeneralFunctions.ArrayCellId("U_40");
			int[] lndtt = GeneralFunctions.ArrayCellId("U_41");
			int[] cpt = GeneralFunctions.ArrayCellId("U_42");
			int[] cddb = GeneralFunctions.ArrayCellId("U_43");
			int[] cpvt = GeneralFunctions.ArrayCellId("U_44");
			int[] cpkhau = GeneralFunctions.ArrayCellId("U_45");
			int[] cpkt = GeneralFunctions.ArrayCellId("U_46");
			int[] cplbo = GeneralFunctions.ArrayCellId("U_47");
			int[] cpkhac = GeneralFunctions.ArrayCellId("U_48");
			int[] ncpkdc = GeneralFunctions.ArrayCellId("U_49");
			int[] tnct = GeneralFunctions.ArrayCellId("U_50");
			int[] tnndn = GeneralFunctions.ArrayCellId("U_51");
			int[] songayVPHC = GeneralFunctions.ArrayCellId("F_53");
			int[] ngayQDVPHC = GeneralFunctions.ArrayCellId("L_53");
			int[] ngayTluc = GeneralFunctions.ArrayCellId("R_53");
			int[] soTienVPHC = GeneralFunctions.ArrayCellId("F_55");

			// The event's coordinates are compared after subtracting one, so they are one greater
			// than the zero-based ids used to read and write cells. This branch runs when L_53 or
			// R_53 is edited.
			if (((iRow - 1) == ngayQDVPHC[1] && (iCol - 1) == ngayQDVPHC[0]) || ((iRow - 1) == ngayTluc[1] && (iCol - 1) == ngayTluc[0]))
			{
				string qDat = ConvertHelpers.ConvertCellValueToText(sheet, ngayQDVPHC[1], ngayQDVPHC[0]);
				string tluc = ConvertHelpers.ConvertCellValueToText(sheet, ngayTluc[1], ngayTluc[0]);
				// Both dates are required; if either is empty, the day count becomes 0.
				if (!string.IsNullOrEmpty(qDat) && !string.IsNullOrEmpty(tluc))
				{
					DateTime qdatDate = DateTime.ParseExact(qDat, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime tlucDate = DateTime.ParseExact(tluc, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					// The count includes both ends: dates nine days apart give 9 + 1 = 10. An R_53
					// five days before L_53 gives -5 + 1 = -4, which is clamped to 0. In the
					// ParseExact pattern, '/' stands for the current culture's date separator, and
					// text that does not match throws.
					double songay = (tlucDate - qdatDate).TotalDays + 1;
					if (songay < 0) songay = 0;
					sheet.Cells[songayVPHC[1], songayVPHC[0]].Value = songay;

					//Tong so tien phat hanh chinh
					sheet.Cells[soTienVPHC[1], soTienVPHC[0]].Formula = "U51*F53*0.0003";
				}
				else
				{
					// Any formula already in F_55 stays; with F53 at 0, the product U51*F53*0.0003
					// is 0.
					sheet.Cells[songayVPHC[1], songayVPHC[0]].Value = 0;
				}
			}

			// The same formula is also set when U_39 or U_48 is edited. Example: U51 = 1,000,000
			// and F53 = 10 give 1,000,000 × 10 × 0.0003 = 3,000.
			if (((iRow - 1) == tngd[1] && (iCol - 1) == tngd[0]) ||
				((iRow - 1) == cpkhac[1] && (iCol - 1) == cpkhac[0]))
			{
				//Tong so tien phat hanh chinh
				sheet.Cells[soTienVPHC[1], soTienVPHC[0]].Formula = "U51*F53*0.0003";
			}

			if ((iRow - 1) == tngd[1] && (iCol - 1) == tngd[0])
			{
				// A negative U_39 zeroes and locks U_41 to U_46 and U_48, leaving U_40 and U_47
				// untouched. A value of zero or more unlocks the same seven cells.
				if (ConvertHelpers.ConvertToDouble(sheet.Cells[tngd[1], tngd[0]].Value) < 0)
				{
					sheet.Cells[lndtt[1], lndtt[0]].Value = 0;
					sheet.Cells[cpt[1], cpt[0]].Value = 0;
					sheet.Cells[cddb[1], cddb[0]].Value = 0;
					sheet.Cells[cpvt[1], cpvt[0]].Value = 0;
					sheet.Cells[cpkhau[1], cpkhau[0]].Value = 0;
					sheet.Cells[cpkt[1], cpkt[0]].Value = 0;
					sheet.Cells[cpkhac[1], cpkhac[0]].Value = 0;
					sheet.Cells[lndtt[1], lndtt[0]].Locked = true;
					sheet.Cells[cpt[1], cpt[0]].Locked = true;
					sheet.Cells[cddb[1], cddb[0]].Locked = true;
					sheet.Cells[cpvt[1], cpvt[0]].Locked = true;
					sheet.Cells[cpkhau[1], cpkhau[0]].Locked = true;
					sheet.Cells[cpkt[1], cpkt[0]].Locked = true;
					sheet.Cells[cpkhac[1], cpkhac[0]].Locked = true;
				}
				else
				{
					sheet.Cells[lndtt[1], lndtt[0]].Locked = false;
					sheet.Cells[cpt[1], cpt[0]].Locked = false;
					sheet.Cells[cddb[1], cddb[0]].Locked = false;
					sheet.Cells[cpvt[1], cpvt[0]].Locked = false;
					sheet.Cells[cpkhau[1], cpkhau[0]].Locked = false;
					sheet.Cells[cpkt[1], cpkt[0]].Locked = false;
					sheet.Cells[cpkhac[1], cpkhac[0]].Locked = false;
				}
			}
			// This check runs on every cell change, not just on edits to U_51. A negative U_51
			// clears and locks F_53, L_53, R_53 and F_55, overriding any day count written above;
			// otherwise those cells are unlocked.
			if (ConvertHelpers.ConvertToDouble(sheet.Cells[tnndn[1], tnndn[0]].Value) < 0)
			{
				sheet.Cells[songayVPHC[1], songayVPHC[0]].Value = 0;
				sheet.Cells[ngayQDVPHC[1], ngayQDVPHC[0]].Value = "";
				sheet.Cells[ngayTluc[1], ngayTluc[0]].Value = "";
				sheet.Cells[soTienVPHC[1], soTienVPHC[0]].Value = 0;
				sheet.Cells[songayVPHC[1], songayVPHC[0]].Locked = true;
				sheet.Cells[ngayQDVPHC[1], ngayQDVPHC[0]].Locked = true;
				sheet.Cells[ngayTluc[1], ngayTluc[0]].Locked = true;
				sheet.Cells[soTienVPHC[1], soTienVPHC[0]].Locked = true;
			}
			else
			{
				sheet.Cells[songayVPHC[1], songayVPHC[0]].Locked = false;
				sheet.Cells[ngayQDVPHC[1], ngayQDVPHC[0]].Locked = false;
				sheet.Cells[ngayTluc[1], ngayTluc[0]].Locked = false;
				sheet.Cells[soTienVPHC[1], soTienVPHC[0]].Locked = false;
			}
		}
		catch (Exception ex)
		{
			// The exception is logged and passed on to the caller.
			HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			throw ex;
		}
	}

	/// <summary>
	/// Kiểm tra dữ liệu hợp lệ
	/// </summary>
	/// <param name="winFpSpread">FpSpread</param>
	/// <param name="ToKhaiInfo">Thông tin tờ khai</param>
	/// <param name="levelWarning">Số báo lỗi của tờ khai</param>
	public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
	{
		// The work is delegated to Validate_0, and the result is always true.
		Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
		return true;
	}
	
	/// <summary>
	/// Hàm Validate dữ liệu tờ khai
	/// </summary>
	/// <param name="winFpSpread">WinFpSpread</param>
	public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
	{
		// When the dictionary is not empty, the level stored under key 0 is the starting point.
		int hasError = 0;
		if (levelWarning.Count > 0)
			hasError = levelWarning[0];
		
		try
		{
			FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
			
			// R_53 is the cell that CellChange_0 treats as the later of the two dates.
			int[] ngayQDinhVPHC = GeneralFunctions.ArrayCellId("R_53");
			string ngayQDinhVPHC_s = GeneralFunctions.GetValue(sheet, "R_53");
			// The 1900 default is never compared, because the date order check below runs only
			// when both texts are present.
			DateTime ngayQDinhVPHC_d = new DateTime(1900, 1, 1);
			if (!string.IsNullOrEmpty(ngayQDinhVPHC_s))
			{
				// Slashes are removed and the remaining eight digits are parsed as ddMMyyyy. Text
				// that fails to parse throws, and the catch below logs it without setting the tab
				// colour.
				ngayQDinhVPHC_d = DateTime.ParseExact(ngayQDinhVPHC_s.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture);
			}

			int[] ngayQDVPHC = GeneralFunctions.ArrayCellId("L_53");
			string ngayQDVPHC_s = GeneralFunctions.GetValue(sheet, "L_53");
			DateTime ngayQDVPHC_d = new DateTime(1900, 1, 1);
			if (!string.IsNullOrEmpty(ngayQDVPHC_s))
			{
				ngayQDVPHC_d = DateTime.ParseExact(ngayQDVPHC_s.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture);
			}
			
			int[] vPHC = GeneralFunctions.ArrayCellId("F_55");
			string vPHC_s = GeneralFunctions.GetValue(sheet, "F_55");
			
			int[] songayVPHC = GeneralFunctions.ArrayCellId("F_53");
			string songayVPHC_s = GeneralFunctions.GetValue(sheet, "F_53");
			
			// Old marks on both date cells are cleared before rechecking.
			HTKKFile.RemoveValidate(sheet, ngayQDVPHC[1], ngayQDVPHC[0], false);
			HTKKFile.RemoveValidate(sheet, ngayQDinhVPHC[1], ngayQDinhVPHC[0], false);

			// A positive F_55 amount or F_53 day count requires both dates, and each missing date
			// is marked with the E_23 message.
			if (ConvertHelpers.ConvertToDouble(vPHC_s) > 0 || ConvertHelpers.ConvertToDouble(songayVPHC_s) > 0)
			{
				if (string.IsNullOrEmpty(ngayQDVPHC_s))
				{
					HTKKFile.SetNodeBackGroundPink(sheet, ngayQDVPHC[1], ngayQDVPHC[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
					hasError = 2;
				}
				if (string.IsNullOrEmpty(ngayQDinhVPHC_s))
				{
					HTKKFile.SetNodeBackGroundPink(sheet, ngayQDinhVPHC[1], ngayQDinhVPHC[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
					hasError = 2;
				}
			}
			if (!string.IsNullOrEmpty(ngayQDinhVPHC_s) && !string.IsNullOrEmpty(ngayQDVPHC_s))
			{
				// Both date cells get the E_15 message when R_53 is earlier than L_53. Equal dates
				// pass, matching a day count of 1 in CellChange_0.
				if (ngayQDinhVPHC_d < ngayQDVPHC_d)
				{
					HTKKFile.SetNodeBackGroundPink(sheet, ngayQDinhVPHC[1], ngayQDinhVPHC[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
					HTKKFile.SetNodeBackGroundPink(sheet, ngayQDVPHC[1], ngayQDVPHC[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
					hasError = 2;
				}
			}
			if (hasError == 2)
				sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
			else if (hasError == 1)
				sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
			else
				sheet.FpSpread.TabStrip[0].BackColor = Color.White;
		}
		catch (Exception ex)
		{
			// Errors are logged and not rethrown, unlike in CellChange_0.
			HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
		}
	}
}
#endregion QT_LNCL_01_NCKT22
}
