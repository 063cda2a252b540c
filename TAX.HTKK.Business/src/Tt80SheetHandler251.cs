/*
 * Handles one sheet of a form built on a FarPoint spreadsheet. It fills one cell from the period
 * info, copies AO_48 into G_48 when a column G cell in rows 37 to 45 changes, and checks the dates
 * in K_22 and R_130. isValidDuLieuTK runs Validate_0, which marks bad cells pink using messages
 * read from other cells of the same sheet, then colours the first tab by the highest status. Each
 * method catches and logs its own exceptions through HTKKFile.Log, and only isValidDuLieuTK throws
 * them again.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FarPoint.Win.Spread;
using System.Collections.Generic;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public class Tt80SheetHandler251
	{
		
		
		public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				//Tu dong theo so lan nop
				int[] cellId = GeneralFunctions.ArrayCellId("AO_8"); 
				// ArrayCellId gives the column at index 0 and the row at index 1, so the pair is
				// swapped to match Cells[row, column]; the cell is overwritten with
				// PeriodInfo.LanXuatBan each time this runs.
				sView.Cells[cellId[1], cellId[0]].Value = PeriodInfo.LanXuatBan;
			}
			catch (Exception err)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
			}
		}
		
		
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				SheetView sView = winFpSpread.Sheets[0];
				//Kiem tra cac module va cot co trong form
				int colF = HTKKFile.ColumnLettersToIndex("G");
				int[] cellIdG48 = GeneralFunctions.ArrayCellId("G_48");
				int[] cellIdAo48 = GeneralFunctions.ArrayCellId("AO_48");
				int fromRow = 37;
				int toRow = 45;
				// Both row bounds are inclusive, so rows 37 to 45 as the caller numbers them
				// qualify; edits in any other cell leave G_48 untouched.
				if (iCol == colF && iRow <= toRow && iRow >= fromRow)
				{
					sView.Cells[cellIdG48[1], cellIdG48[0]].Value = sView.Cells[cellIdAo48[1], cellIdAo48[0]].Value;
				}
			}
			catch (Exception err)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
			}
		}
		
		
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				//Thực hiện validate dữ liệu
				Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
				// Validate_0 catches and logs its own exceptions, so this point is reached with
				// true whatever cells failed; the outcome of the checks shows in the cell and tab
				// colours, not in this value.
				return true;
			}
			catch (Exception err)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
				throw err;
			}
		}
		
		
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				SheetView view = winFpSpread.Sheets[0];
				//Thông tin thẻ Sheet T/m
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
				int iStatus = 0;
				// When key 0 is absent, TryGetValue leaves iStatus at 0. A stored 1 survives
				// unless a check below raises it to 2, and that stored 1 is the only way the tab
				// turns yellow.
				levelWarning.TryGetValue(0, out iStatus);
				//LAY CAC CAU DINH NGHIA THE CUA SHEET
				int[] e130 = GeneralFunctions.ArrayCellId("R_130");
				int[] k22 = GeneralFunctions.ArrayCellId("K_22");
				
				string messE22 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_22"));
				string messE19 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_19"));
				string messE45 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_45"));
				
				HTKKFile.RemoveValidate(view, k22[1], k22[0], false);
				string K22Text = view.Cells[k22[1], k22[0]].Text.Trim();
				// K_22 is optional, so blank text skips both date checks; R_130 below is required
				// and blank text there fails with the E_22 message.
				if (!string.IsNullOrEmpty(K22Text))
				{
					DateTime dK22 = DateTime.MinValue;
					if (!HTKKFormater.IsDateTime(K22Text, "dd/MM/yyyy", out dK22))
					{
						HTKKFile.SetNodeBackGroundPink(view, k22[1], k22[0], messE45, 0);
						iStatus = 2;
					}
					else if (DateTime.Compare(dK22, DateTime.Now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(view, k22[1], k22[0], messE19, 0);
						iStatus = 2;
					}
				}
				
				
				HTKKFile.RemoveValidate(view, e130[1], e130[0], false);
				string E130Text = view.Cells[e130[1], e130[0]].Text.Trim();
				
				
				if (string.IsNullOrEmpty(E130Text))
				{
					HTKKFile.SetNodeBackGroundPink(view, e130[1], e130[0], messE22, 0);
					iStatus = 2;
				}
				else
				{
					DateTime dE130 = DateTime.MinValue;
					if (!HTKKFormater.IsDateTime(E130Text, "dd/MM/yyyy", out dE130))
					{
						HTKKFile.SetNodeBackGroundPink(view, e130[1], e130[0], messE45, 0);
						iStatus = 2;
					}
					else if (DateTime.Compare(dE130, DateTime.Now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(view, e130[1], e130[0], messE19, 0);
						iStatus = 2;
					}
				}
				
				// Any failed check sets status 2, which outranks whatever level came in and gives
				// pink; 1 gives yellow; 0 or any other value gives white.
				if (iStatus == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
				else if (iStatus == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
				else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
			}
			catch (Exception err)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
			}
		}
	}
}
