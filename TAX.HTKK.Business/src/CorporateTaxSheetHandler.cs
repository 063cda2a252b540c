/*
 * Sets up, reacts to edits on, and validates sheet 0 of a corporate declaration shown in a
 * FarPoint spread. AutoBindData_0 fills default values from the period and shared-info objects.
 * CellChange_0 and ButtonClick_0 then keep formulas and the two filer checkboxes consistent as the
 * user edits. isValidDuLieuTK runs Validate_0, which marks bad cells pink and colours tab 0. It
 * then merges the per-sheet levels the caller passes in and reports failure if tab 0 or 1 ends up
 * pink. Every method logs a caught exception under its own name and rethrows it, except where
 * noted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows;
using System.Drawing;

namespace TAX.HTKK.Business {
	/// <summary>
	/// Every cell id below is a "column_row" string turned into an int array by
	/// GeneralFunctions.ArrayCellId; the code always indexes cells as [id[1], id[0]], so element 0
	/// is the column and element 1 the row.
	/// </summary>
	public class CorporateTaxSheetHandler {

		/// <summary>
		/// The three checkboxes in row 30; AutoBindData_0 ticks exactly one of them for a
		/// recognised TieuMucHachToanVal.
		/// </summary>
		private string cellId_ct01Val = "O_30";
		/// <summary>
		/// Each property getter parses the id string again on every access; nothing is cached.
		/// </summary>
		private int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
		private string cellId_ct02Val = "P_30";
		private int[] CellId_ct02Val { get { return GeneralFunctions.ArrayCellId(cellId_ct02Val); } }
		private string cellId_ct03Val = "Q_30";
		private int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }
		/// <summary>
		/// The self-filing and agent-filing checkboxes: ButtonClick_0 keeps them exclusive, and
		/// Validate_0 requires exactly one to be ticked when an agent tax code exists.
		/// </summary>
		private string cellId_ct16_donvi = "P_65";
		private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
		private string cellId_ct16_daily = "AC_65";
		private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }

		/// <summary>
		/// Unlike the getter-based ids, these two are parsed once when the handler is constructed.
		/// </summary>
		private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
		private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");

		private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
		/// <summary>
		/// N_92 is the currency cell whose edit triggers the formula rewiring in CellChange_0, and
		/// which is locked for LoaiToKhai "B".
		/// </summary>
		private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("N_92"); } }
		/// <summary>
		/// "###"-separated list of cells that changFormatCell reformats for the current currency
		/// code; it covers AV_99 and AV_100 as well as the five formula cells below.
		/// </summary>
		private string cellFormat = "AV_99###AV_100###AV_101###AV_103###AV_105###AV_107###AV_108###AV_109###AV_110";

		/// <summary>
		/// BH_92 is the cell from which the currency code is read; the code compares it against
		/// "VND".
		/// </summary>
		private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BH_92"); } }

		#region control valiable
		/// <summary>
		/// Five result cells whose formulas CellChange_0 points at column BH, or at column BI when
		/// the currency is VND; Validate_0 checks the same five rows.
		/// </summary>
		private int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId("AV_101"); } }
		private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId("AV_103"); } }
		private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId("AV_107"); } }
		private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId("AV_108"); } }
		private int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId("AV_110"); } }

		/// <summary>
		/// Message cells; Validate_0 reads its texts from E19, E25, E31 and E32 through
		/// HTKKFile.GetMessage.
		/// </summary>
		private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
		private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
		private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
		private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
		private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
		private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
		private int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId("E_31"); } }
		private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
		private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
		#endregion


		#region AutoBindData
		/// <summary>
		/// Fills defaults into sheet 0 when the declaration is bound: row-30 checkboxes and the X31
		/// text, filer checkboxes, the settlement name and code, currency formatting and locking.
		/// It finishes by saving the cell types.
		/// </summary>
		public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
			try {
				SheetView sheetView1 = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo infoSheet0 = ToKhaiInfo.SheetInfos[0];

				// Case "1" ticks O30, "2" ticks Q30 and "3" ticks P30 (not P30 for "2"), each also
				// writing its own code into X31.
				switch (PeriodInfo.TieuMucHachToanVal) {
					case ("1"):
						sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
						sheetView1.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
						sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
						sheetView1.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
						break;
					case ("2"):
						sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
						sheetView1.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
						sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
						sheetView1.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
						break;
					case ("3"):
						sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
						sheetView1.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
						sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
						sheetView1.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
						break;
					// Any other value leaves the row-30 checkboxes and X31 as they are.
					default: break;
				}

				//1. Nếu chưa có thông tin của Đại lý thuế => Checkbox Thuê khoán và Tự kê khấu trừ/ liên kết sẽ Khóa đi
				//2. Nếu có thông tin của Đại lý thuế => Mặc định Checkbox Thuê khoán sẽ được chọn

				if (string.IsNullOrEmpty(TTinChung.mstDLyThue)) {
					// Without an agent tax code the two filer boxes are set
					// through ChangeValueCell with the same arguments.
					GeneralFunctions.ChangeValueCell(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
					GeneralFunctions.ChangeValueCell(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
				}
				else {
					// Ticks the agent box only for a fresh declaration, so a value loaded from a
					// data file is not overwritten.
					if (!infoSheet0.IsReadDataFile)
						sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
				}

				 //Fill ten va ma cua to Ho quyet toan vao To khai
				if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan)) {
					sheetView1.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
					sheetView1.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
				}



				// The format is chosen from the currency code currently in BH_92, so cells match
				// the loaded currency before the user edits anything.
				string loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
				GeneralFunctions.changFormatCell(sheetView1, this.cellFormat, loaiTien);
				if (PeriodInfo.LoaiToKhai == "B")
				{
					sheetView1.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
				}

				// Runs last, after every cell edit above.
				GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		#endregion

		#region Cell change
		/// <summary>
		/// Reacts to an edit on sheet 0. The currency cell is matched against id + 1, so iRow and
		/// iCol are one-based here. Other edits are matched when iRow falls in a listed literal row
		/// range and iCol is one of the formula columns.
		/// </summary>
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
		   long iRow, long iCol) {
			try {
				int SheetIndex = winFpSpread.ActiveSheetIndex;

				HTKKCMCSheetInfo infoSheet0 = ToKhaiInfo.SheetInfos[0];

				if (SheetIndex == 0) {
					#region  Sheet 1
					SheetView sheetView1 = winFpSpread.Sheets[0];

					// Default targets are column BH; each is switched to column BI only when the
					// currency code is "VND".
					string cellF_28 = "BH101";
					string cellF_30 = "BH103";
					string cellF_33 = "BH107";
					string cellF_34 = "BH108";
					string cellF_36 = "BH110";

					string loaiTien;

					// Editing the currency cell reformats the listed cells and rewires all five
					// formulas at once.
					if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol) {
						loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
						GeneralFunctions.changFormatCell(sheetView1, this.cellFormat, loaiTien);
						if (loaiTien == "VND") {
							cellF_28 = "BI101";
							cellF_30 = "BI103";
							cellF_33 = "BI107";
							cellF_34 = "BI108";
							cellF_36 = "BI110";
						}
						sheetView1.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = cellF_28;
						sheetView1.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = cellF_30;
						sheetView1.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = cellF_33;
						sheetView1.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cellF_34;
						sheetView1.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cellF_36;
					}

					// An edit in the ct28 column at row 99 or 100 rewires only that one formula.
					// The blocks below do the same for their own row ranges and columns.
					if ((iRow == 99 | iRow == 100) && (CellId_ct28[0] + 1 == iCol)) {
						loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
						if (loaiTien == "VND") {
							cellF_28 = "BI101";
						}
						sheetView1.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = cellF_28;
					}

					if ((iRow >= 99 & iRow <= 102) && (CellId_ct30[0] + 1 == iCol)) {
						loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
						if (loaiTien == "VND") {
							cellF_30 = "BI103";
						}
						sheetView1.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = cellF_30;
					}

					if ((iRow >= 105 & iRow <= 106) && (CellId_ct33[0] + 1 == iCol)) {
						loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
						if (loaiTien == "VND") {
							cellF_33 = "BI107";
						}
						sheetView1.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = cellF_33;
					}

					if ((iRow >= 99 & iRow <= 107) && (CellId_ct34[0] + 1 == iCol)) {
						loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
						if (loaiTien == "VND") {
							cellF_34 = "BI108";
						}
						sheetView1.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cellF_34;
					}

					if ((iRow >= 99 & iRow <= 109) && (CellId_ct36[0] + 1 == iCol)) {
						loaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
						if (loaiTien == "VND") {
							cellF_36 = "BI110";
						}
						sheetView1.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cellF_36;
					}

					#endregion

				}

				// Called whichever sheet is active, even when no branch above ran.
				GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		#endregion

		#region ButtonClick
		/// <summary>
		/// Receives zero-based row and column, unlike CellChange_0.
		/// </summary>
		public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) {
			try {

				int SheetIndex = winFpSpread.ActiveSheetIndex;

				if (SheetIndex == 0) {
					SheetView sheetView1 = winFpSpread.Sheets[0];
					// idxRow and idxCol are compared directly with the ids, without the + 1 that
					// CellChange_0 uses. Ticking one filer box clears the other; unticking changes
					// nothing.
					if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0]) {
						bool ct16_daily = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
						// Nếu được chọn trường đại lý thuế
						if (ct16_daily) sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
					}
					else if ((idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])) {
						bool ct16_donvi = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
						// Nếu được chọn trường Doanh nghiệp tự kê khai
						if (ct16_donvi) sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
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
		/// Returns false when tab 0 or tab 1 is pink after Validate_0 and the caller's levels are
		/// applied; TabStrip[1] is read, so the spread needs at least two tabs.
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning) {
			try {

				Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
				// Tô nền tab theo Icellwarning
				foreach (KeyValuePair<int, int> kv in levelWarning) {
					// Keys are tab indexes. A level of 2 turns the tab pink. A level of 1 turns it
					// yellow only if the tab is white. Any other level, including 0, sets the tab
					// to white, even if Validate_0 just painted tab 0 pink.
					int sheetIndex = kv.Key;
					int levelWarningVal = kv.Value;
					// Pink marks level 2. Yellow replaces only a white tab, so a pink tab at level
					// 1 stays pink.
					if (levelWarningVal == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink)
						winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
					else if (levelWarningVal == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
						winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
					else if (levelWarningVal != 1 && levelWarningVal != 2) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
				}

				if ((winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink))
					return false;
				if ((winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink))
					return false;

				return true;
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		/// <summary>
		/// Checks the filer checkboxes and the five AV amounts against their reference cells, marks
		/// failing cells pink with a message, and sets tab 0 to pink when any check failed or to
		/// white otherwise.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo) {
			try {
				SheetView sheetView0 = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo infoSheet0 = ToKhaiInfo.SheetInfos[0];

				int warningLevel = 0;

				// Message texts are read from the sheet's own E cells, not from constants.
				string MESSAGE_HTRIEN_NNOP = HTKKFile.GetMessage(sheetView0, CellId_E19);
				string MESSAGE_HTRIEN_PTHU = HTKKFile.GetMessage(sheetView0, CellId_E25);
				string MESSAGE_HTRIEN_IN_WARNING_NGUYEN_TE = HTKKFile.GetMessage(sheetView0, CellId_E31);
				string MESSAGE_HTRIEN_IN_ERROR_NGUYEN_TE = HTKKFile.GetMessage(sheetView0, CellId_E32);

				#region Kiem tra link 13
				bool ckhoan_ct16 = Convert.ToBoolean(sheetView0.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
				bool ckhoan_ct16_daily = Convert.ToBoolean(sheetView0.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
				// con check='DV1/DL2' -> phải tích chọn 1 trong 2 check box, hệ thống báo 'có ít nhất 1'
				if (!HTKKFormater.isNullString(TTinChung.mstDLyThue)) {
					// With an agent tax code present: both boxes ticked shows the E25 message,
					// neither ticked shows the E19 message, and exactly one ticked clears the
					// marks.
					if (ckhoan_ct16 && ckhoan_ct16_daily) {
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct16_daily[1], CellId_ct16_daily[0],
							MESSAGE_HTRIEN_PTHU, 0);
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct16_donvi[1], CellId_ct16_donvi[0],
							MESSAGE_HTRIEN_PTHU, 0);
						warningLevel = 2;
					}
					else if (!ckhoan_ct16 && !ckhoan_ct16_daily) {
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct16_daily[1], CellId_ct16_daily[0],
							MESSAGE_HTRIEN_NNOP, 0);
						HTKKFile.SetNodeBackGroundPink(sheetView0, CellId_ct16_donvi[1], CellId_ct16_donvi[0],
							MESSAGE_HTRIEN_NNOP, 0);
						warningLevel = 2;
					}
					else {
						HTKKFile.RemoveValidate(sheetView0, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
						HTKKFile.RemoveValidate(sheetView0, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
					}
				}
				else {
					// Without an agent tax code the pair is never flagged and old marks are
					// removed.
					HTKKFile.RemoveValidate(sheetView0, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
					HTKKFile.RemoveValidate(sheetView0, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);

				}
				#endregion

				#region Kiem tra link 35

				// Checks rows 101, 103, 107, 108 and 110 of column AV against the same row in BI
				// (for VND) or BH (for other currencies).
				string loaiTien = sheetView0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
				int[] arraycellId = new int[] { 101, 103, 107, 108, 110 };
				for (int i = 0; i < arraycellId.Length; i++) {
					// The reference column is BI for VND and BH otherwise, the same pairing
					// CellChange_0 uses when setting formulas.
					int[] cellVND = GeneralFunctions.ArrayCellId("AV_" + arraycellId[i]);
					int[] cellNgoaiTe = GeneralFunctions.ArrayCellId("BI_" + arraycellId[i]);
					if (loaiTien != "VND") {
						cellNgoaiTe = GeneralFunctions.ArrayCellId("BH_" + arraycellId[i]);
					}
					double cellF = ConvertHelpers.ConvertToDouble(sheetView0.Cells[cellNgoaiTe[1], cellNgoaiTe[0]].Value);
					double cellG = ConvertHelpers.ConvertToDouble(sheetView0.Cells[cellVND[1], cellVND[0]].Value);
					double I = 0;
					// Clears the AV cell's old background first, so a value corrected since the
					// last run loses its pink mark.
					HTKKFile.RemoveValidateBackGround(sheetView0, cellVND[1], cellVND[0]);

					if (loaiTien != "VND") {
						// Tolerance is 0.1% of the reference, capped at 5 for foreign currency and
						// at 100000 for VND. For example, a reference of 2000 gives a tolerance of
						// 2, so 1998 to 2002 passes, while a reference of 10000 gives a tolerance
						// of 5. A VND reference of 500,000,000 gives 500,000, capped to 100000.
						I = Math.Abs(cellF) * 0.001 < 5 ? Math.Abs(cellF) * 0.001 : 5;
					}
					else {
						I = Math.Abs(cellF) * 0.001 < 100000 ? Math.Abs(cellF) * 0.001 : 100000;
					}

					// Absolute values are compared, so an amount with the opposite sign to its
					// reference but the same size passes.
					if (Math.Abs(cellG) > Math.Abs(cellF) + I || Math.Abs(cellG) < Math.Abs(cellF) - I) {
						if (loaiTien != "VND") {
							HTKKFile.SetNodeBackGroundPink(sheetView0, cellVND[1], cellVND[0],
								MESSAGE_HTRIEN_IN_WARNING_NGUYEN_TE, 0);
						}
						else {
							HTKKFile.SetNodeBackGroundPink(sheetView0, cellVND[1], cellVND[0],
								MESSAGE_HTRIEN_IN_ERROR_NGUYEN_TE, 0);
						}
						warningLevel = 2;
					}
				}
				#endregion


				// Sets the colour of tab 0 only; isValidDuLieuTK may change it afterwards.
				if (warningLevel == 2)
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
				else if (warningLevel == 1)
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
				else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
			}
			catch (Exception ex) {
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		#endregion
	}
}
