/*
 * Checks the first sheet of a tax form spread before it is accepted, marking cells that fail a
 * rule and colouring that sheet's tab. Validate_0 first reads message texts from the last sheet
 * and looks up header cells by their data path. It then clears the marks on every cell it may
 * check, and after that runs the checks in turn: required fields, paired bounds, an address block,
 * duplicate codes in the detail tables, catalogue lookups and fee ranges. Each failed check marks
 * its cell and raises a shared severity level, where 2 means error and 1 means warning. The last
 * step maps that level to the tab colour.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using HTKKDanhmuc;
using System.Drawing;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
	public partial class BusinessIncomeTaxForm01
	{
		/// <summary>
		/// Works only on sheet 0 of winFpSpread and on ToKhaiInfo.SheetInfos[0], and returns
		/// nothing. Results show up only as marked cells and as the tab colour. level can only rise
		/// during the run: an error sets it to 2, and a warning sets it to 1 only if it is not
		/// already 2. A stored level of 1 or 2 therefore carries through even when no check fails.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			int level = 0;
			// The starting level comes from key 0 of levelWarning. If the key is absent,
			// TryGetValue leaves level at 0.
			levelWarning.TryGetValue(0, out level);
			// ColumnLettersToIndex results are used as one-based here, since every cell access
			// subtracts 1 from them before indexing.
			int colC = HTKKFile.ColumnLettersToIndex("C");
			int colE = HTKKFile.ColumnLettersToIndex("E");
			int colF = HTKKFile.ColumnLettersToIndex("F");
			int colQ = HTKKFile.ColumnLettersToIndex("Q");
			string pathTen = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenNNT";
			string pathMST = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst";
			string pathCt10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10";
			string pathCt11TuGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuGio";
			string pathCt11TuPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuPhut";
			string pathCt11DenGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denGio";
			string pathCt11DenPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denPhut";
			string pathCt12b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12b_soNha";
			string pathCt12c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12c_tenPhuong";
			string pathCt12d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenQuan";
			string pathCt12dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenTinh";
			string pathCt12ddMaTinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maTinh";
			string pathCt12dMaQuan = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maQuan";
			// ArrayCellId returns the cell as [column, row], and these arrays are indexed that way
			// throughout. These cells sit below the first table, so they are read at their row
			// plus rowOffset.
			int[] cellL212 = GeneralFunctions.ArrayCellId("L_212");
			int[] cellL214 = GeneralFunctions.ArrayCellId("L_214");
			int[] cellL216 = GeneralFunctions.ArrayCellId("L_216");
			int[] cellL218 = GeneralFunctions.ArrayCellId("L_218");
			int[] cellT212 = GeneralFunctions.ArrayCellId("T_212");
			int[] cellT214 = GeneralFunctions.ArrayCellId("T_214");
			int[] cellT216 = GeneralFunctions.ArrayCellId("T_216");
			int[] cellT218 = GeneralFunctions.ArrayCellId("T_218");
			int colAB = HTKKFile.ColumnLettersToIndex("AB");
			// Each row in the first table beyond the first pushes the cells below it down by one
			// row. For example, with 3 rows the offset is 2, so a cell with template row 40 is
			// read at row 42. criterion05Cells and ct07_SoDinhDanh get no offset.
			int rowOffset = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
			try
			{
				SheetView sheetView = winFpSpread.Sheets[0];
				// Message texts come from the last sheet, column E, at fixed zero-based row
				// indexes. Each check then shows the text read for its rule.
				string msgEmpty = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgInvalidIdNumber = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[91, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgInvalidCriterion23 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgDuplicateCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgT212BelowL212 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgT214BelowL214 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgT216BelowL216 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgT218BelowL218 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgProvinceMismatch = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[66, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[67, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[75, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgDuplicateCodeAndQ = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msgDashCode = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_78"));
				string msgFeeOutOfRange = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_85"));
				// Find returns null when no static cell has the path. The RemoveValidate calls
				// below then throw, the catch logs the error, and the tab colour is not updated
				// for this run.
				HTKKCMCCellInfo cellCt12b = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12b);
				HTKKCMCCellInfo cellCt12c = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12c);
				HTKKCMCCellInfo cellCt12d = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12d);
				HTKKCMCCellInfo cellCt12dd = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12dd);
				HTKKCMCCellInfo cellCt12ddMaTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12ddMaTinh);
				HTKKCMCCellInfo cellCt12dMaQuan = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12dMaQuan);
				// Every cell this method may mark is passed to RemoveValidate before any check
				// runs. This keeps marks from an earlier run off cells that now pass, so the
				// clearing must stay ahead of the checks.
				HTKKFile.RemoveValidate(sheetView, criterion05Cells[1], criterion05Cells[0]);
				HTKKFile.RemoveValidate(sheetView, criterion09Cells[1] + rowOffset, criterion09Cells[0]);
				HTKKFile.RemoveValidate(sheetView, cellCt12dd.CellTemplate.RowIndex - 1, cellCt12dd.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, cellCt12d.CellTemplate.RowIndex - 1, cellCt12d.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, cellCt12c.CellTemplate.RowIndex - 1, cellCt12c.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, cellCt12b.CellTemplate.RowIndex - 1, cellCt12b.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, SecondaryTypeCell[1] + rowOffset, SecondaryTypeCell[0]);
				HTKKFile.RemoveValidate(sheetView, criterion23Cells[1] + rowOffset, criterion23Cells[0]);
				HTKKFile.RemoveValidate(sheetView, criterion24Cells[1] + rowOffset, criterion24Cells[0]);
				HTKKFile.RemoveValidate(sheetView, cellL212[1] + rowOffset, cellL212[0]);
				HTKKFile.RemoveValidate(sheetView, cellL214[1] + rowOffset, cellL214[0]);
				HTKKFile.RemoveValidate(sheetView, cellL216[1] + rowOffset, cellL216[0]);
				HTKKFile.RemoveValidate(sheetView, cellL218[1] + rowOffset, cellL218[0]);
				HTKKFile.RemoveValidate(sheetView, cellT212[1] + rowOffset, cellT212[0]);
				HTKKFile.RemoveValidate(sheetView, cellT214[1] + rowOffset, cellT214[0]);
				HTKKFile.RemoveValidate(sheetView, cellT216[1] + rowOffset, cellT216[0]);
				HTKKFile.RemoveValidate(sheetView, cellT218[1] + rowOffset, cellT218[0]);
				string criterion05Text = sheetView.Cells[criterion05Cells[1], criterion05Cells[0]].Text.Trim();
				// Locked cells are never flagged as empty. The check applies only to cells the
				// user can edit.
				if (string.IsNullOrEmpty(criterion05Text) && !sheetView.Cells[criterion05Cells[1], criterion05Cells[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, criterion05Cells[1], criterion05Cells[0], msgEmpty);
					level = 2;
				}
				string idNumber = sheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Text.Trim();
				HTKKFile.RemoveValidate(sheetView, ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]);
				if (string.IsNullOrEmpty(idNumber) && !sheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, ct07_SoDinhDanh[1], ct07_SoDinhDanh[0], msgEmpty);
					level = 2;
				}
				else if (!ValidateBase.CheckMaSoThueCCCD(idNumber) && !sheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, ct07_SoDinhDanh[1], ct07_SoDinhDanh[0], msgInvalidIdNumber);
					level = 2;
				}
				int firstTableStartRow = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
				int rowIndex = 0;
				// Column F of every first-table row is cleared in one pass and checked in a
				// second. Each of these rows must have text in F unless the cell is locked.
				while (rowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count)
				{
					HTKKFile.RemoveValidate(sheetView, firstTableStartRow + rowIndex - 1, colF - 1);
					rowIndex++;
				}
				rowIndex = 0;
				while (rowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count)
				{
					if (!sheetView.Cells[firstTableStartRow + rowIndex - 1, colF - 1].Locked && string.IsNullOrEmpty(sheetView.Cells[firstTableStartRow + rowIndex - 1, colF - 1].Text.Trim()))
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, firstTableStartRow + rowIndex - 1, colF - 1, msgEmpty);
						level = 2;
					}
					rowIndex++;
				}
				double criterion09Value = Convert.ToDouble(sheetView.Cells[criterion09Cells[1] + rowOffset, criterion09Cells[0]].Value);
				if (criterion09Value == 0.0 && !sheetView.Cells[criterion09Cells[1] + rowOffset, criterion09Cells[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, criterion09Cells[1] + rowOffset, criterion09Cells[0], msgEmpty);
					level = 2;
				}
				double valueL212 = Convert.ToDouble(sheetView.Cells[cellL212[1] + rowOffset, cellL212[0]].Value);
				double valueL214 = Convert.ToDouble(sheetView.Cells[cellL214[1] + rowOffset, cellL214[0]].Value);
				double valueL216 = Convert.ToDouble(sheetView.Cells[cellL216[1] + rowOffset, cellL216[0]].Value);
				double valueL218 = Convert.ToDouble(sheetView.Cells[cellL218[1] + rowOffset, cellL218[0]].Value);
				double valueT212 = Convert.ToDouble(sheetView.Cells[cellT212[1] + rowOffset, cellT212[0]].Value);
				double valueT214 = Convert.ToDouble(sheetView.Cells[cellT214[1] + rowOffset, cellT214[0]].Value);
				double valueT216 = Convert.ToDouble(sheetView.Cells[cellT216[1] + rowOffset, cellT216[0]].Value);
				double valueT218 = Convert.ToDouble(sheetView.Cells[cellT218[1] + rowOffset, cellT218[0]].Value);
				// Each T cell must be at least its L partner. For example, L_212 = 100 with T_212
				// = 80 marks both cells, while equal values pass.
				if (valueT212 < valueL212)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, cellL212[1] + rowOffset, cellL212[0], msgT212BelowL212);
					HTKKFile.SetNodeBackGroundPink(sheetView, cellT212[1] + rowOffset, cellT212[0], msgT212BelowL212);
					level = 2;
				}
				if (valueT214 < valueL214)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, cellL214[1] + rowOffset, cellL214[0], msgT214BelowL214);
					HTKKFile.SetNodeBackGroundPink(sheetView, cellT214[1] + rowOffset, cellT214[0], msgT214BelowL214);
					level = 2;
				}
				if (valueT216 < valueL216)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, cellL216[1] + rowOffset, cellL216[0], msgT216BelowL216);
					HTKKFile.SetNodeBackGroundPink(sheetView, cellT216[1] + rowOffset, cellT216[0], msgT216BelowL216);
					level = 2;
				}
				if (valueT218 < valueL218)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, cellL218[1] + rowOffset, cellL218[0], msgT218BelowL218);
					HTKKFile.SetNodeBackGroundPink(sheetView, cellT218[1] + rowOffset, cellT218[0], msgT218BelowL218);
					level = 2;
				}
				// The address fields and the three-field group are checked only when at least one
				// of these three cells holds true. Convert.ToBoolean reads a null value as false.
				if (Convert.ToBoolean(sheetView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) || Convert.ToBoolean(sheetView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) || Convert.ToBoolean(sheetView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value))
				{
					string ct12bText = sheetView.Cells[cellCt12b.CellTemplate.RowIndex - 1, cellCt12b.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(ct12bText) && !sheetView.Cells[cellCt12b.CellTemplate.RowIndex - 1, cellCt12b.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12b.CellTemplate.RowIndex - 1, cellCt12b.CellTemplate.ColIndex - 1, msgEmpty);
						level = 2;
					}
					string ct12cText = sheetView.Cells[cellCt12c.CellTemplate.RowIndex - 1, cellCt12c.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(ct12cText) && !sheetView.Cells[cellCt12c.CellTemplate.RowIndex - 1, cellCt12c.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12c.CellTemplate.RowIndex - 1, cellCt12c.CellTemplate.ColIndex - 1, msgEmpty);
						level = 2;
					}
					string ct12dText = sheetView.Cells[cellCt12d.CellTemplate.RowIndex - 1, cellCt12d.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(ct12dText) && !sheetView.Cells[cellCt12d.CellTemplate.RowIndex - 1, cellCt12d.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12d.CellTemplate.RowIndex - 1, cellCt12d.CellTemplate.ColIndex - 1, msgEmpty);
						level = 2;
					}
					string ct12ddText = sheetView.Cells[cellCt12dd.CellTemplate.RowIndex - 1, cellCt12dd.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(ct12ddText) && !sheetView.Cells[cellCt12dd.CellTemplate.RowIndex - 1, cellCt12dd.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12dd.CellTemplate.RowIndex - 1, cellCt12dd.CellTemplate.ColIndex - 1, msgEmpty);
						level = 2;
					}
					// The province comparison runs only for a filled, unlocked ct12d_tenTinh and
					// when maCQTQuanLy equals maCQTCapCuc. The cell's code must be a prefix of
					// PeriodInfo.MaTinh. For example, MaTinh "101" passes with code "10" and fails
					// with code "20". An empty code skips the comparison.
					if (!HTKKFormater.isNullString(ct12ddText) && !sheetView.Cells[cellCt12dd.CellTemplate.RowIndex - 1, cellCt12dd.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy == TTinChung.maCQTCapCuc)
					{
						string provinceCode = sheetView.Cells[cellCt12ddMaTinh.CellTemplate.RowIndex - 1, cellCt12ddMaTinh.CellTemplate.ColIndex - 1].Text.Trim();
						if (!string.IsNullOrEmpty(provinceCode) && !PeriodInfo.MaTinh.StartsWith(provinceCode))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12dd.CellTemplate.RowIndex - 1, cellCt12dd.CellTemplate.ColIndex - 1, msgProvinceMismatch);
							level = 2;
						}
					}
					string secondaryType = sheetView.Cells[SecondaryTypeCell[1] + rowOffset, SecondaryTypeCell[0]].Text.Trim();
					string criterion23Text = sheetView.Cells[criterion23Cells[1] + rowOffset, criterion23Cells[0]].Text.Trim();
					string criterion24Text = sheetView.Cells[criterion24Cells[1] + rowOffset, criterion24Cells[0]].Text.Trim();
					// These three fields are all-or-nothing: if any one is filled, each empty one
					// is marked. For example, filling only criterion23 marks the SecondaryTypeCell
					// and criterion24 cells. This group does not check Locked.
					if (!string.IsNullOrEmpty(secondaryType) || !string.IsNullOrEmpty(criterion23Text) || !string.IsNullOrEmpty(criterion24Text))
					{
						if (string.IsNullOrEmpty(secondaryType))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, SecondaryTypeCell[1] + rowOffset, SecondaryTypeCell[0], msgEmpty);
							level = 2;
						}
						if (string.IsNullOrEmpty(criterion23Text))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, criterion23Cells[1] + rowOffset, criterion23Cells[0], msgEmpty);
							level = 2;
						}
						if (string.IsNullOrEmpty(criterion24Text))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, criterion24Cells[1] + rowOffset, criterion24Cells[0], msgEmpty);
							level = 2;
						}
					}
					// criterion23 is tested with the same rule as the ID number above, whether or
					// not the other two fields of the group are filled.
					if (!string.IsNullOrEmpty(criterion23Text) && !ValidateBase.CheckMaSoThueCCCD(criterion23Text))
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, criterion23Cells[1] + rowOffset, criterion23Cells[0], msgInvalidCriterion23);
						level = 2;
					}
				}
				// Tables[1] and, further down, Tables[2] are indexed directly. A sheet with fewer
				// tables throws here and ends in the catch.
				HTKKCMCTableInfo secondTable = ToKhaiInfo.SheetInfos[0].Tables[1];
				// Columns C and Q are cleared for every table after the first. The duplicate
				// checks below run over those tables.
				for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
				{
					int tableStartRow = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
					rowIndex = 0;
					while (rowIndex < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count)
					{
						HTKKFile.RemoveValidate(sheetView, tableStartRow + rowIndex - 1, colC - 1);
						HTKKFile.RemoveValidate(sheetView, tableStartRow + rowIndex - 1, colQ - 1);
						rowIndex++;
					}
				}
				int secondTableStartRow = secondTable.Location.DataLocationTemplateRowStart;
				// Starts at 1, so the second table's first row is not itself tested. Each later
				// row whose C text is found more than once by GetRowIndexInSViewByCompare gets the
				// duplicate-code message.
				rowIndex = 1;
				string textCode;
				List<int> matchingRows;
				while (rowIndex < secondTable.RowsValues.Count)
				{
					textCode = sheetView.Cells[secondTableStartRow + rowIndex - 1, colC - 1].Text.Trim();
					matchingRows = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, secondTable, colC, textCode);
					if (matchingRows.Count > 1)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, secondTableStartRow + rowIndex - 1, colC - 1, msgDuplicateCode);
						level = 2;
					}
					rowIndex++;
				}
				// From the third table on, a row is a duplicate only when both C and Q match
				// another row. Q is compared as the text of its double value, so a Q of 5 is
				// matched as "5". Both cells of the row are marked.
				for (int i = 2; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
				{
					int tableStartRow = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
					rowIndex = 1;
					while (rowIndex < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count)
					{
						textCode = sheetView.Cells[tableStartRow + rowIndex - 1, colC - 1].Text.Trim();
						double valueQ = Convert.ToDouble(sheetView.Cells[tableStartRow + rowIndex - 1, colQ - 1].Value);
						List<int> compareCols = new List<int>
						{
							colC,
							colQ
						};
						List<string> compareValues = new List<string>
						{
							textCode,
							valueQ.ToString()
						};
						matchingRows = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, ToKhaiInfo.SheetInfos[0].Tables[i], compareCols, compareValues);
						if (matchingRows.Count > 1)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, tableStartRow + rowIndex - 1, colC - 1, msgDuplicateCodeAndQ);
							HTKKFile.SetNodeBackGroundPink(sheetView, tableStartRow + rowIndex - 1, colQ - 1, msgDuplicateCodeAndQ);
							level = 2;
						}
						rowIndex++;
					}
				}
				// This check paints the tab pink straight away. The final colour block below gives
				// the same result, because level is 2.
				if (!CheckChonPhuLucVaHinhThucKhongThoaMan(sheetView, PeriodInfo, ToKhaiInfo))
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
					level = 2;
				}
				// Each row's AB code in the third table is looked up in _dmKSData by makhoangsan.
				// The lookup is skipped when the code is empty or the catalogue is null or empty.
				// A match whose thuesuat is empty or converts to 0 marks column C with the E_36
				// message.
				HTKKCMCTableInfo thirdTable = ToKhaiInfo.SheetInfos[0].Tables[2];
				int thirdTableStartRow = ConvertHelpers.ConvertToInt(thirdTable.Location.DataLocationTemplateRowStart, 0);
				for (int j = 0; j < thirdTable.RowsValues.Count; j++)
				{
					string valColMa = GeneralFunctions.GetValueCustom(sheetView, thirdTableStartRow + j, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
					string valTsst = GeneralFunctions.GetValueCustom(sheetView, thirdTableStartRow + j, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
					if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
					{
						CatalogItem item = _dmKSData.Find((CatalogItem q) => q.makhoangsan == valColMa);
						if (item != null && (HTKKFormater.isNullString(item.thuesuat) || ConvertHelpers.ConvertToInt(item.thuesuat, 0) == 0))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, thirdTableStartRow + j - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_36")), 0);
							level = 2;
						}
					}
					// When Q is not zero and the code has a catalogue entry, Q may fall at most
					// 20% below giatoithieu. For example, giatoithieu 1000 gives a floor of 800,
					// so a Q of 750 marks column Q with the E_34 message and 800 passes.
					if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valTsst, ".") != 0m)
					{
						bool flag = true;
						{
							CatalogItem item2 = _dmKSData.Find((CatalogItem q) => q.makhoangsan == valColMa);
							if (item2 != null)
							{
								if (flag && ConvertHelpers.ToNumber(valTsst, ".") < ConvertHelpers.ToNumber(item2.giatoithieu, ".") - ConvertHelpers.ToNumber(item2.giatoithieu, ".") * 20m / 100m)
								{
									HTKKFile.SetNodeBackGroundPink(sheetView, thirdTableStartRow + j - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_34")), 0);
									level = 2;
								}
							}
						}
					}
				}
				// Every table on the sheet, including the first, is scanned for codes in column C
				// that begin with dashes. Any code starting with "---" is marked.
				foreach (HTKKCMCTableInfo thCoTable in ToKhaiInfo.SheetInfos[0].Tables)
				{
					int tableStartRow = thCoTable.Location.DataLocationTemplateRowStart;
					for (int k = 0; k < thCoTable.RowsValues.Count; k++)
					{
						string code = sheetView.Cells[tableStartRow + k - 1, colC - 1].Text.Trim();
						if (code.StartsWith("-----") || code.StartsWith("---"))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, tableStartRow + k - 1, colC - 1, msgDashCode);
							level = 2;
						}
					}
				}
				// In the last table, a row whose AB code matches the first element of a bvmtLookup
				// entry has Q checked against that entry's items 8 (lower) and 9 (upper). The
				// check applies only when the entry has more than nine items and both bounds are
				// above 0.
				HTKKCMCTableInfo lastTable = ToKhaiInfo.SheetInfos[0].Tables[ToKhaiInfo.SheetInfos[0].Tables.Count - 1];
				int lastTableStartRow = lastTable.Location.DataLocationTemplateRowStart;
				for (int j = 0; j < lastTable.RowsValues.Count; j++)
				{
					string maLoaiKhoangSan = sheetView.Cells[lastTableStartRow + j - 1, colAB - 1].Text.Trim();
					object value = sheetView.Cells[lastTableStartRow + j - 1, colQ - 1].Value;
					if (!string.IsNullOrEmpty(maLoaiKhoangSan))
					{
						string[] feeBounds = bvmtLookup.Values.FirstOrDefault((string[] p) => p.FirstOrDefault() == maLoaiKhoangSan);
						// For example, with bounds 10 and 50, a Q of 60 or of 5 is out of range. A
						// blank Q converts to 0 and also falls below the lower bound.
						if (feeBounds != null && feeBounds.Count() > 9 && ConvertHelpers.ConvertToDouble(feeBounds[8]) > 0.0 && ConvertHelpers.ConvertToDouble(feeBounds[9]) > 0.0 && (Convert.ToDouble(value) > ConvertHelpers.ConvertToDouble(feeBounds[9]) || Convert.ToDouble(value) < ConvertHelpers.ConvertToDouble(feeBounds[8])))
						{
							// This is only a warning: it uses yellow, and it raises level to 1
							// without lowering a 2 already set.
							HTKKFile.SetNodeBackGroundYellow(sheetView, lastTableStartRow + j - 1, colQ - 1, msgFeeOutOfRange);
							if (level != 2)
							{
								level = 1;
							}
						}
					}
				}
				// The tab colour follows the final level: 2 gives pink, 1 gives yellow, and
				// anything else gives white, which also resets a colour left by an earlier run.
				if (level == 2)
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
				}
				else if (level == 1)
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
				}
				else
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.White;
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged under this method's name and the run stops there. The
				// tab keeps its previous colour, and cells already marked in this run stay marked.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
	}
}
