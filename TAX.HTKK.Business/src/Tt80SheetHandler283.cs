/*
 * Handles one sheet of a spreadsheet-based form and also prepares its XML export. AutoBindData_0
 * writes the period's LanXuatBan into AO_8, and CellChange_0 copies AO_48 into G_48 after edits in
 * column G between rows 37 and 45. Validate_0 checks the K_22 and R_130 dates, marks failures pink
 * and colours the first tab. Its result reaches callers through isValidDuLieuTK. ExportXML_0
 * adjusts the outgoing XML node. Each method logs its exceptions, and isValidDuLieuTK and
 * ExportXML_0 also throw them on.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FarPoint.Win.Spread;
using System.Collections.Generic;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public class Tt80SheetHandler283
	{
		
		
		public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				//Tu dong theo so lan nop
				int[] cellId = GeneralFunctions.ArrayCellId("AO_8"); 
				// Index 1 of the cell id is the row and index 0 the column; the value is written
				// on every call, replacing any earlier content.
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
				// The row test is inclusive at both ends; a change outside column G or outside 37
				// to 45 does nothing.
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
				// Validate_0 swallows its own exceptions, so the return is true whenever the call
				// comes back; callers must read the sheet and tab colours for the result.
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
				// iStatus starts at the level stored under key 0, or 0 when none is stored; checks
				// here only ever set 2, so yellow appears only for a stored 1.
				levelWarning.TryGetValue(0, out iStatus);
				//LAY CAC CAU DINH NGHIA THE CUA SHEET
				int[] e130 = GeneralFunctions.ArrayCellId("R_130");
				int[] k22 = GeneralFunctions.ArrayCellId("K_22");
				
				string messE22 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_22"));
				string messE19 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_19"));
				string messE45 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_45"));
				
				HTKKFile.RemoveValidate(view, k22[1], k22[0], false);
				string K22Text = view.Cells[k22[1], k22[0]].Text.Trim();
				// An empty K_22 is accepted without checks; a filled one must parse as dd/MM/yyyy
				// and must not lie after the current time.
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
				
				
				// R_130 must be filled: empty text gets the E_22 message, bad format gets E_45,
				// and a future date gets E_19.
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
				
				// Pink for status 2, yellow for 1, white for anything else, including 0.
				if (iStatus == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
				else if (iStatus == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
				else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
			}
			catch (Exception err)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
			}
		}
		
		
		public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
		{
			try
			{
				//Fill lai MST cua CQT 
				GeneralFunctions.FillDataMstCu(xmlNode);
			}
			catch (Exception err)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
				// Unlike the other handlers here, a failure is thrown on after logging, so the
				// caller running the export sees it.
				throw err;
			}
		}
	}
}
