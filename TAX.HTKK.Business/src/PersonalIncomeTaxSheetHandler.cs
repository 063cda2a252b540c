/*
 * Sets up, reacts to button clicks on, validates and exports sheet 0 of a personal income tax
 * declaration in a FarPoint spread. The two filer checkboxes work as in the corporate handler:
 * defaults at bind time, mutual exclusion on click, and an exactly-one rule when an agent tax code
 * exists. Validate_0 also checks the tax code in P31. Unlike elsewhere, it starts from the
 * caller's level for sheet 0 and logs exceptions without rethrowing them. ExportXML_0 rewrites the
 * two checkbox nodes of the exported XML as "true" or "false".
 */
using System;
using System.Collections.Generic;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
using System.Xml;

namespace TAX.HTKK.Business
{
	public class PersonalIncomeTaxSheetHandler {

		/// <summary>
		/// Self-filing and agent-filing checkboxes; ids are "column_row" strings, parsed on every
		/// access, with element 0 the column and element 1 the row.
		/// </summary>
		private string cellId_ct14_donVi = "Q_46";
		private int[] CellId_ct14_donVi { get { return GeneralFunctions.ArrayCellId(cellId_ct14_donVi); } }
		private string cellId_ct14_daiLy = "AB_46";
		private int[] CellId_ct14_daiLy { get { return GeneralFunctions.ArrayCellId(cellId_ct14_daiLy); } }

		/// <summary>
		/// P31 holds a tax code checked by ValidateBase.CheckMaSoThue; E15, E16 and E17 hold the
		/// message texts Validate_0 shows.
		/// </summary>
		private string cellId_ct7 = "P_31"; private int[] CellId_ct7 { get { return GeneralFunctions.ArrayCellId(cellId_ct7); } }
		private string cellId_ct15 = "J_48"; private int[] CellId_ct15 { get { return GeneralFunctions.ArrayCellId(cellId_ct15); } }
		private string cellId_E17 = "E_17"; private int[] CellId_E17 { get { return GeneralFunctions.ArrayCellId(cellId_E17); } }
		private string cellId_E16 = "E_16"; private int[] CellId_E16 { get { return GeneralFunctions.ArrayCellId(cellId_E16); } }
		private string cellId_E15 = "E_15"; private int[] CellId_E15 { get { return GeneralFunctions.ArrayCellId(cellId_E15); } }

		#region control valiable
		private int[] CellId_Ct28 { get { return GeneralFunctions.ArrayCellId("AW_66"); } }
		#endregion

		#region AutoBindData
		/// <summary>
		/// Ticks the agent box by default for a fresh declaration that has an agent tax code.
		/// Without one, both boxes go through ChangeValueCell. It then saves the cell types.
		/// </summary>
		public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
			try {
				SheetView sheetView0 = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo infoSheet0 = ToKhaiInfo.SheetInfos[0];

				//1. Nếu chưa có thông tin của Đại lý thuế => Checkbox Thuê khoán và Tự kê khấu trừ/ liên kết sẽ Khóa đi
				//2. Nếu có thông tin của Đại lý thuế => Mặc định Checkbox Thuê khoán sẽ được chọn

				if (string.IsNullOrEmpty(TTinChung.mstDLyThue)) {

					// Without an agent tax code the two filer boxes are set through
					// ChangeValueCell.
					GeneralFunctions.ChangeValueCell(sheetView0, CellId_ct14_donVi[1], CellId_ct14_donVi[0], true, "", false);
					GeneralFunctions.ChangeValueCell(sheetView0, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], true, "", false);
				}
				else {
					// Skipped when the sheet was loaded from a data file, so a stored choice is
					// kept.
					if (!infoSheet0.IsReadDataFile)
						sheetView0.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = true;
				}

				GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		#endregion

		#region Cell change
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
		   long iRow, long iCol) {
			try {
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		#endregion

		#region ButtonClick
		/// <summary>
		/// Ticking either filer box clears the other and returns at once; unticking leaves the
		/// other box as it is.
		/// </summary>
		public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) {
			try {
				if (winFpSpread.ActiveSheetIndex == 0) {
					SheetView sheetView0 = winFpSpread.Sheets[0];
					if (idxRow == CellId_ct14_daiLy[1] && idxCol == CellId_ct14_daiLy[0]) {
						bool cCt14_daiLy = Convert.ToBoolean(sheetView0.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
						// Nếu được chọn trường đại lý thuế
						if (cCt14_daiLy) sheetView0.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value = false;
						return;
					}
					else if ((idxRow == CellId_ct14_donVi[1] && idxCol == CellId_ct14_donVi[0])) {
						bool cCt14_donVi = Convert.ToBoolean(sheetView0.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
						// Nếu được chọn trường Doanh nghiệp tự kê khai
						if (cCt14_donVi) sheetView0.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = false;
						return;
					}

				}

			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		#endregion

		#region Validate
		/// <summary>
		/// Returns true whenever Validate_0 returns, because Validate_0 logs its exceptions instead
		/// of rethrowing them; the result of the checks shows only as cell and tab colours.
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning) {
			try {

				Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
				return true;
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		/// <summary>
		/// Applies the checkbox rule and the P31 tax-code check, then colours tab 0 from the
		/// highest level reached.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning) {
			try {
				SheetView sheetView0 = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo infoSheet0 = ToKhaiInfo.SheetInfos[0];

				int warningLevel = 0;

				// TryGetValue writes 0 when key 0 is missing. So a level of 1 passed in for sheet
				// 0 makes the tab yellow when no check fails here.
				levelWarning.TryGetValue(0, out warningLevel);
				// Both ticked shows the E16 message, neither ticked shows the E17 message, and an
				// invalid P31 code shows the E15 message.
				string MESSAGE_HTRIEN_NNOP = HTKKFile.GetMessage(sheetView0, CellId_E15);
				string MESSAGE_HTRIEN_PTHU = HTKKFile.GetMessage(sheetView0, CellId_E17);
				string MESSAGE_HTRIEN_IN_ERROR_NGUYEN_TE = HTKKFile.GetMessage(sheetView0, CellId_E16);

				#region Kiem tra link 13
				bool ckhoan_ct14 = Convert.ToBoolean(sheetView0.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
				bool ckhoan_ct14_daiLy = Convert.ToBoolean(sheetView0.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
				// con check='DV1/DL2' -> phải tích chọn 1 trong 2 check box, hệ thống báo 'có ít nhất 1'
				if (!HTKKFormater.isNullString(TTinChung.mstDLyThue)) {
					if (ckhoan_ct14 && ckhoan_ct14_daiLy) {
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0],
							MESSAGE_HTRIEN_IN_ERROR_NGUYEN_TE, 0);
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct14_donVi[1], CellId_ct14_donVi[0],
							MESSAGE_HTRIEN_IN_ERROR_NGUYEN_TE, 0);
						warningLevel = 2;
					}
					else if (!ckhoan_ct14 && !ckhoan_ct14_daiLy) {
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0],
							MESSAGE_HTRIEN_PTHU, 0);
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct14_donVi[1], CellId_ct14_donVi[0],
							MESSAGE_HTRIEN_PTHU, 0);
						warningLevel = 2;
					}
					else {
						HTKKFile.RemoveValidate(sheetView0, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
						HTKKFile.RemoveValidate(sheetView0, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);
					}
				}
				else {
					HTKKFile.RemoveValidate(sheetView0, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
					HTKKFile.RemoveValidate(sheetView0, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);

				}



				#endregion

				#region Kiem tra link 29
				string ct7 = "";
				// The old mark is cleared before the check. An empty P31 is not checked, so it
				// ends with no mark.
				HTKKFile.RemoveValidate(sheetView0, CellId_ct7[1], CellId_ct7[0], false);
				ct7 = sheetView0.Cells[CellId_ct7[1], CellId_ct7[0]].Text;
				if (!String.IsNullOrEmpty(ct7)) {
					if (!ValidateBase.CheckMaSoThue(ct7)) {
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct7[1], CellId_ct7[0], MESSAGE_HTRIEN_NNOP, 0);
						warningLevel = 2;
					}
				}
				#endregion



				if (warningLevel == 2)
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
				else if (warningLevel == 1)
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
				else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
			}
			catch (Exception ex) {
				// Logged only; the exception is not rethrown, unlike the other methods.
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		#endregion


		#region ExportXML

		/// <summary>
		/// Normalises the donViUyQuyen and daiLyThue nodes under CT14 in the export. Empty text, an
		/// exact "0", or "false" in any case with surrounding spaces trimmed becomes "false", and
		/// anything else becomes "true". For example " FALSE " gives "false", while " 0" gives
		/// "true" because the "0" test is not trimmed. A missing node is skipped.
		/// </summary>
		public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
		{
			try
			{
				XmlNode node = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/donViUyQuyen");
				if (node != null)
				{
					// Empty text, "0" or "false" means not ticked; any other text
					// becomes "true".
					if (HTKKFormater.isNullString(node.InnerText) || node.InnerText == "0" || node.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
					{
						node.InnerText = "false";
					}
					else node.InnerText = "true";

				}
				node = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/daiLyThue");
				if (node != null)
				{
					if (HTKKFormater.isNullString(node.InnerText) || node.InnerText == "0" || node.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
					{
						node.InnerText = "false";
					}
					else node.InnerText = "true";

				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		#endregion
	}
}
