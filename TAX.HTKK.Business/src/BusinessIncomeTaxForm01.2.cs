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
		/// Validates sheet 0 in a fixed order: stale marks are cleared first, then each rule paints
		/// its failing cells. The result level is 0 for clean, 1 for warnings only and 2 for
		/// errors, and it sets the tab colour at the end.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			int num = 0;
			// The starting level comes from key 0 of levelWarning. If the key is absent,
			// TryGetValue leaves num at 0.
			levelWarning.TryGetValue(0, out num);
			int columnIndex = HTKKFile.ColumnLettersToIndex("C");
			int columnIndex2 = HTKKFile.ColumnLettersToIndex("E");
			int columnIndex3 = HTKKFile.ColumnLettersToIndex("F");
			int columnIndex4 = HTKKFile.ColumnLettersToIndex("Q");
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
			int[] array = GeneralFunctions.ArrayCellId("L_212");
			int[] array2 = GeneralFunctions.ArrayCellId("L_214");
			int[] array3 = GeneralFunctions.ArrayCellId("L_216");
			int[] array4 = GeneralFunctions.ArrayCellId("L_218");
			int[] array5 = GeneralFunctions.ArrayCellId("T_212");
			int[] array6 = GeneralFunctions.ArrayCellId("T_214");
			int[] array7 = GeneralFunctions.ArrayCellId("T_216");
			int[] array8 = GeneralFunctions.ArrayCellId("T_218");
			int num2 = HTKKFile.ColumnLettersToIndex("AB");
			// Fixed cells below the first table move down as that table grows. This offset is its
			// row count minus one, so a table with 4 rows shifts those cells by 3.
			int num3 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
			try
			{
				SheetView sheetView = winFpSpread.Sheets[0];
				// Message texts are read from column E of the last sheet. Cells[] takes 0-based
				// indices, hence the "- 1" on the column.
				string message = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[91, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message8 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message11 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[66, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[67, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[75, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message14 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string message15 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_78"));
				string message16 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_85"));
				HTKKCMCCellInfo hTKKCMCCellInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12b);
				HTKKCMCCellInfo hTKKCMCCellInfo2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12c);
				HTKKCMCCellInfo hTKKCMCCellInfo3 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12d);
				HTKKCMCCellInfo hTKKCMCCellInfo4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12dd);
				HTKKCMCCellInfo hTKKCMCCellInfo5 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12ddMaTinh);
				HTKKCMCCellInfo hTKKCMCCellInfo6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo p) => p.Path == pathCt12dMaQuan);
				// Marks from an earlier run are removed before any check. Doing this after
				// painting would erase fresh errors, and skipping it would leave cells pink after
				// they are corrected.
				HTKKFile.RemoveValidate(sheetView, criterion05Cells[1], criterion05Cells[0]);
				HTKKFile.RemoveValidate(sheetView, criterion09Cells[1] + num3, criterion09Cells[0]);
				// Template row and column indices are 1-based and the spread is 0-based, hence the
				// "- 1" on every template position.
				HTKKFile.RemoveValidate(sheetView, hTKKCMCCellInfo4.CellTemplate.RowIndex - 1, hTKKCMCCellInfo4.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, hTKKCMCCellInfo3.CellTemplate.RowIndex - 1, hTKKCMCCellInfo3.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, hTKKCMCCellInfo2.CellTemplate.RowIndex - 1, hTKKCMCCellInfo2.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, hTKKCMCCellInfo.CellTemplate.RowIndex - 1, hTKKCMCCellInfo.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sheetView, SecondaryTypeCell[1] + num3, SecondaryTypeCell[0]);
				HTKKFile.RemoveValidate(sheetView, criterion23Cells[1] + num3, criterion23Cells[0]);
				HTKKFile.RemoveValidate(sheetView, criterion24Cells[1] + num3, criterion24Cells[0]);
				HTKKFile.RemoveValidate(sheetView, array[1] + num3, array[0]);
				HTKKFile.RemoveValidate(sheetView, array2[1] + num3, array2[0]);
				HTKKFile.RemoveValidate(sheetView, array3[1] + num3, array3[0]);
				HTKKFile.RemoveValidate(sheetView, array4[1] + num3, array4[0]);
				HTKKFile.RemoveValidate(sheetView, array5[1] + num3, array5[0]);
				HTKKFile.RemoveValidate(sheetView, array6[1] + num3, array6[0]);
				HTKKFile.RemoveValidate(sheetView, array7[1] + num3, array7[0]);
				HTKKFile.RemoveValidate(sheetView, array8[1] + num3, array8[0]);
				string text = sheetView.Cells[criterion05Cells[1], criterion05Cells[0]].Text.Trim();
				// Locked cells are never flagged, so a required field that is disabled does not
				// block the sheet.
				if (string.IsNullOrEmpty(text) && !sheetView.Cells[criterion05Cells[1], criterion05Cells[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, criterion05Cells[1], criterion05Cells[0], message);
					num = 2;
				}
				string text2 = sheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Text.Trim();
				HTKKFile.RemoveValidate(sheetView, ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]);
				if (string.IsNullOrEmpty(text2) && !sheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, ct07_SoDinhDanh[1], ct07_SoDinhDanh[0], message);
					num = 2;
				}
				else if (!ValidateBase.CheckMaSoThueCCCD(text2) && !sheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, ct07_SoDinhDanh[1], ct07_SoDinhDanh[0], message2);
					num = 2;
				}
				int dataLocationTemplateRowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
				int num4 = 0;
				// All column F marks are cleared in a separate pass first, so every row is reset
				// before any row is re-checked.
				while (num4 < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count)
				{
					HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + num4 - 1, columnIndex3 - 1);
					num4++;
				}
				num4 = 0;
				while (num4 < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count)
				{
					if (!sheetView.Cells[dataLocationTemplateRowStart + num4 - 1, columnIndex3 - 1].Locked && string.IsNullOrEmpty(sheetView.Cells[dataLocationTemplateRowStart + num4 - 1, columnIndex3 - 1].Text.Trim()))
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + num4 - 1, columnIndex3 - 1, message);
						num = 2;
					}
					num4++;
				}
				double num5 = Convert.ToDouble(sheetView.Cells[criterion09Cells[1] + num3, criterion09Cells[0]].Value);
				if (num5 == 0.0 && !sheetView.Cells[criterion09Cells[1] + num3, criterion09Cells[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, criterion09Cells[1] + num3, criterion09Cells[0], message);
					num = 2;
				}
				double num6 = Convert.ToDouble(sheetView.Cells[array[1] + num3, array[0]].Value);
				double num7 = Convert.ToDouble(sheetView.Cells[array2[1] + num3, array2[0]].Value);
				double num8 = Convert.ToDouble(sheetView.Cells[array3[1] + num3, array3[0]].Value);
				double num9 = Convert.ToDouble(sheetView.Cells[array4[1] + num3, array4[0]].Value);
				double num10 = Convert.ToDouble(sheetView.Cells[array5[1] + num3, array5[0]].Value);
				double num11 = Convert.ToDouble(sheetView.Cells[array6[1] + num3, array6[0]].Value);
				double num12 = Convert.ToDouble(sheetView.Cells[array7[1] + num3, array7[0]].Value);
				double num13 = Convert.ToDouble(sheetView.Cells[array8[1] + num3, array8[0]].Value);
				// Each T_ value must not be below its L_ pair. Both cells of the failing pair are
				// painted with the same message.
				if (num10 < num6)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, array[1] + num3, array[0], message7);
					HTKKFile.SetNodeBackGroundPink(sheetView, array5[1] + num3, array5[0], message7);
					num = 2;
				}
				if (num11 < num7)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, array2[1] + num3, array2[0], message8);
					HTKKFile.SetNodeBackGroundPink(sheetView, array6[1] + num3, array6[0], message8);
					num = 2;
				}
				if (num12 < num8)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, array3[1] + num3, array3[0], message9);
					HTKKFile.SetNodeBackGroundPink(sheetView, array7[1] + num3, array7[0], message9);
					num = 2;
				}
				if (num13 < num9)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, array4[1] + num3, array4[0], message10);
					HTKKFile.SetNodeBackGroundPink(sheetView, array8[1] + num3, array8[0], message10);
					num = 2;
				}
				// The address block is required only when at least one of these three option cells
				// is true. With all three false, none of the checks down to the identity check
				// below run.
				if (Convert.ToBoolean(sheetView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) || Convert.ToBoolean(sheetView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) || Convert.ToBoolean(sheetView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value))
				{
					string text4 = sheetView.Cells[hTKKCMCCellInfo.CellTemplate.RowIndex - 1, hTKKCMCCellInfo.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(text4) && !sheetView.Cells[hTKKCMCCellInfo.CellTemplate.RowIndex - 1, hTKKCMCCellInfo.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, hTKKCMCCellInfo.CellTemplate.RowIndex - 1, hTKKCMCCellInfo.CellTemplate.ColIndex - 1, message);
						num = 2;
					}
					string text5 = sheetView.Cells[hTKKCMCCellInfo2.CellTemplate.RowIndex - 1, hTKKCMCCellInfo2.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(text5) && !sheetView.Cells[hTKKCMCCellInfo2.CellTemplate.RowIndex - 1, hTKKCMCCellInfo2.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, hTKKCMCCellInfo2.CellTemplate.RowIndex - 1, hTKKCMCCellInfo2.CellTemplate.ColIndex - 1, message);
						num = 2;
					}
					string text6 = sheetView.Cells[hTKKCMCCellInfo3.CellTemplate.RowIndex - 1, hTKKCMCCellInfo3.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(text6) && !sheetView.Cells[hTKKCMCCellInfo3.CellTemplate.RowIndex - 1, hTKKCMCCellInfo3.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, hTKKCMCCellInfo3.CellTemplate.RowIndex - 1, hTKKCMCCellInfo3.CellTemplate.ColIndex - 1, message);
						num = 2;
					}
					string text7 = sheetView.Cells[hTKKCMCCellInfo4.CellTemplate.RowIndex - 1, hTKKCMCCellInfo4.CellTemplate.ColIndex - 1].Text.Trim();
					if (HTKKFormater.isNullString(text7) && !sheetView.Cells[hTKKCMCCellInfo4.CellTemplate.RowIndex - 1, hTKKCMCCellInfo4.CellTemplate.ColIndex - 1].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, hTKKCMCCellInfo4.CellTemplate.RowIndex - 1, hTKKCMCCellInfo4.CellTemplate.ColIndex - 1, message);
						num = 2;
					}
					// The province prefix check runs only when the managing office code equals the
					// department-level office code. The entered province code must be a prefix of
					// the period's MaTinh, and an empty code skips the check.
					if (!HTKKFormater.isNullString(text7) && !sheetView.Cells[hTKKCMCCellInfo4.CellTemplate.RowIndex - 1, hTKKCMCCellInfo4.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy == TTinChung.maCQTCapCuc)
					{
						string text8 = sheetView.Cells[hTKKCMCCellInfo5.CellTemplate.RowIndex - 1, hTKKCMCCellInfo5.CellTemplate.ColIndex - 1].Text.Trim();
						if (!string.IsNullOrEmpty(text8) && !PeriodInfo.MaTinh.StartsWith(text8))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, hTKKCMCCellInfo4.CellTemplate.RowIndex - 1, hTKKCMCCellInfo4.CellTemplate.ColIndex - 1, message11);
							num = 2;
						}
					}
					string text9 = sheetView.Cells[SecondaryTypeCell[1] + num3, SecondaryTypeCell[0]].Text.Trim();
					string text10 = sheetView.Cells[criterion23Cells[1] + num3, criterion23Cells[0]].Text.Trim();
					string text11 = sheetView.Cells[criterion24Cells[1] + num3, criterion24Cells[0]].Text.Trim();
					// These three fields are all-or-none. If any one is filled, each empty one is
					// flagged; if all are empty, nothing is reported.
					if (!string.IsNullOrEmpty(text9) || !string.IsNullOrEmpty(text10) || !string.IsNullOrEmpty(text11))
					{
						if (string.IsNullOrEmpty(text9))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, SecondaryTypeCell[1] + num3, SecondaryTypeCell[0], message);
							num = 2;
						}
						if (string.IsNullOrEmpty(text10))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, criterion23Cells[1] + num3, criterion23Cells[0], message);
							num = 2;
						}
						if (string.IsNullOrEmpty(text11))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, criterion24Cells[1] + num3, criterion24Cells[0], message);
							num = 2;
						}
					}
					if (!string.IsNullOrEmpty(text10) && !ValidateBase.CheckMaSoThueCCCD(text10))
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, criterion23Cells[1] + num3, criterion23Cells[0], message4);
						num = 2;
					}
				}
				// Tables[1] is used without a count check, so the sheet must have at least two
				// tables when this runs.
				HTKKCMCTableInfo hTKKCMCTableInfo = ToKhaiInfo.SheetInfos[0].Tables[1];
				// Marks in columns C and Q are cleared for every table after the first, before the
				// duplicate and mineral checks repaint them.
				for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
				{
					int dataLocationTemplateRowStart2 = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
					num4 = 0;
					while (num4 < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count)
					{
						HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart2 + num4 - 1, columnIndex - 1);
						HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart2 + num4 - 1, columnIndex4 - 1);
						num4++;
					}
				}
				int dataLocationTemplateRowStart3 = hTKKCMCTableInfo.Location.DataLocationTemplateRowStart;
				// The scan starts at row 1, so the table's first row is never flagged itself. It
				// still counts when later rows are compared against it.
				num4 = 1;
				string textCode;
				List<int> rowIndexInSViewByCompare;
				while (num4 < hTKKCMCTableInfo.RowsValues.Count)
				{
					textCode = sheetView.Cells[dataLocationTemplateRowStart3 + num4 - 1, columnIndex - 1].Text.Trim();
					rowIndexInSViewByCompare = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, hTKKCMCTableInfo, columnIndex, textCode);
					// The lookup returns every row holding this code, including the current one. A
					// count above 1 therefore means the code appears at least twice.
					if (rowIndexInSViewByCompare.Count > 1)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart3 + num4 - 1, columnIndex - 1, message6);
						num = 2;
					}
					num4++;
				}
				// From the third table on, a duplicate is the same code in column C together with
				// the same value in column Q. The same code with a different Q value is allowed.
				for (int i = 2; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
				{
					int dataLocationTemplateRowStart4 = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
					num4 = 1;
					while (num4 < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count)
					{
						textCode = sheetView.Cells[dataLocationTemplateRowStart4 + num4 - 1, columnIndex - 1].Text.Trim();
						double num14 = Convert.ToDouble(sheetView.Cells[dataLocationTemplateRowStart4 + num4 - 1, columnIndex4 - 1].Value);
						List<int> list = new List<int>
						{
							columnIndex,
							columnIndex4
						};
						List<string> list2 = new List<string>
						{
							textCode,
							num14.ToString()
						};
						rowIndexInSViewByCompare = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, ToKhaiInfo.SheetInfos[0].Tables[i], list, list2);
						if (rowIndexInSViewByCompare.Count > 1)
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart4 + num4 - 1, columnIndex - 1, message14);
							HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart4 + num4 - 1, columnIndex4 - 1, message14);
							num = 2;
						}
						num4++;
					}
				}
				// This check paints the tab pink straight away. The final colour block below gives
				// the same result, because num is 2.
				if (!CheckChonPhuLucVaHinhThucKhongThoaMan(sheetView, PeriodInfo, ToKhaiInfo))
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
					num = 2;
				}
				HTKKCMCTableInfo hTKKCMCTableInfo2 = ToKhaiInfo.SheetInfos[0].Tables[2];
				int num15 = ConvertHelpers.ConvertToInt(hTKKCMCTableInfo2.Location.DataLocationTemplateRowStart, 0);
				for (int j = 0; j < hTKKCMCTableInfo2.RowsValues.Count; j++)
				{
					string valColMa = GeneralFunctions.GetValueCustom(sheetView, num15 + j, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
					string valTsst = GeneralFunctions.GetValueCustom(sheetView, num15 + j, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
					// A code found in the mineral catalogue with an empty or zero tax rate is an
					// error on column C. Codes not in the catalogue are not flagged here.
					if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
					{
						CatalogItem item = _dmKSData.Find((CatalogItem q) => q.makhoangsan == valColMa);
						if (item != null && (HTKKFormater.isNullString(item.thuesuat) || ConvertHelpers.ConvertToInt(item.thuesuat, 0) == 0))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, num15 + j - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_36")), 0);
							num = 2;
						}
					}
					// A zero value in Q skips the minimum-price check entirely.
					if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valTsst, ".") != 0m)
					{
						bool flag = true;
						{
							CatalogItem item2 = _dmKSData.Find((CatalogItem q) => q.makhoangsan == valColMa);
							if (item2 != null)
							{
								// The allowed floor is the catalogue minimum price less 20%. For
								// example, with giatoithieu 100000 the floor is 80000, so 79999 is
								// flagged and 80000 passes.
								if (flag && ConvertHelpers.ToNumber(valTsst, ".") < ConvertHelpers.ToNumber(item2.giatoithieu, ".") - ConvertHelpers.ToNumber(item2.giatoithieu, ".") * 20m / 100m)
								{
									HTKKFile.SetNodeBackGroundPink(sheetView, num15 + j - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_34")), 0);
									num = 2;
								}
							}
						}
					}
				}
				// This check covers every table, including Tables[0]. A code in column C that
				// begins with dashes is rejected.
				foreach (HTKKCMCTableInfo thCoTable in ToKhaiInfo.SheetInfos[0].Tables)
				{
					int num16 = thCoTable.Location.DataLocationTemplateRowStart;
					for (int k = 0; k < thCoTable.RowsValues.Count; k++)
					{
						string text12 = sheetView.Cells[num16 + k - 1, columnIndex - 1].Text.Trim();
						if (text12.StartsWith("-----") || text12.StartsWith("---"))
						{
							HTKKFile.SetNodeBackGroundPink(sheetView, num16 + k - 1, columnIndex - 1, message15);
							num = 2;
						}
					}
				}
				// The fee bounds are checked only on the last table. Rows with an empty code in
				// column AB are skipped.
				HTKKCMCTableInfo hTKKCMCTableInfo3 = ToKhaiInfo.SheetInfos[0].Tables[ToKhaiInfo.SheetInfos[0].Tables.Count - 1];
				int num17 = hTKKCMCTableInfo3.Location.DataLocationTemplateRowStart;
				for (int j = 0; j < hTKKCMCTableInfo3.RowsValues.Count; j++)
				{
					string maLoaiKhoangSan = sheetView.Cells[num17 + j - 1, num2 - 1].Text.Trim();
					object value = sheetView.Cells[num17 + j - 1, columnIndex4 - 1].Value;
					if (!string.IsNullOrEmpty(maLoaiKhoangSan))
					{
						// The first lookup entry whose element 0 equals the code supplies the
						// bounds, with element 8 as the minimum and element 9 as the maximum.
						string[] array9 = bvmtLookup.Values.FirstOrDefault((string[] p) => p.FirstOrDefault() == maLoaiKhoangSan);
						// Bounds apply only when the entry has more than 9 elements and both
						// bounds are positive. For example, with min 10 and max 50, a value of 60
						// or 5 is flagged and 50 passes. An empty Q value converts to 0, so it is
						// flagged whenever a bounds pair applies.
						if (array9 != null && array9.Count() > 9 && Convert.ToDouble(array9[8]) > 0.0 && Convert.ToDouble(array9[9]) > 0.0 && (Convert.ToDouble(value) > Convert.ToDouble(array9[9]) || Convert.ToDouble(value) < Convert.ToDouble(array9[8])))
						{
							HTKKFile.SetNodeBackGroundYellow(sheetView, num17 + j - 1, columnIndex4 - 1, message16);
							// A warning never lowers an error: the level is raised to 1 only if it
							// is not already 2.
							if (num != 2)
							{
								num = 1;
							}
						}
					}
				}
				// The tab colour follows the highest level reached: pink for errors, yellow for
				// warnings only, white otherwise.
				if (num == 2)
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
				}
				else if (num == 1)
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
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
	}
}
