/*
 * Checks the first sheet of a declaration form held in a FarPoint spreadsheet, marks failing cells
 * pink with a message, and colours the first tab by the worst level reached. Validate_0 starts
 * from a warning level passed in by the caller. It then runs, in a fixed order: a check on F_40
 * for D_D periods; a rule that I_186, E_188 and E_190 are filled together; a
 * ValidateBase.CheckMaSoThue check on E_188; and a not-in-the-future check on eight date cells.
 * The date cells are found by template path through the nested CellPathMap, whose predicates are
 * passed to StaticCells.Find. Any exception ends the checks early; it is logged and the tab colour
 * is left unchanged.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public partial class ContractCatalog
	{
		/// <summary>
		/// Cell positions come from GeneralFunctions.ArrayCellId, whose element 1 is used as the
		/// row and element 0 as the column. levelWarning is only read, never written, so the
		/// outcome shows only as cell marks and the tab colour.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			int warningLevel = 0;
			// Starts from the level stored under key 0. If the key is absent, TryGetValue leaves
			// warningLevel at 0. Each failed check below raises it to 2 and nothing lowers it, so the tab
			// keeps pink or yellow carried in from the caller.
			levelWarning.TryGetValue(0, out warningLevel);
			SheetView sheetView = winFpSpread.Sheets[0];
			int[] arrayI186 = GeneralFunctions.ArrayCellId("I_186");
			int[] arrayE188 = GeneralFunctions.ArrayCellId("E_188");
			int[] arrayE190 = GeneralFunctions.ArrayCellId("E_190");
			// Each path selects one date cell from the sheet template; a path must equal a
			// StaticCells entry's Path exactly, or the lookup for that date fails.
			ContractCatalog.CellPathMap cellPathMap = new ContractCatalog.CellPathMap();
			cellPathMap.pathCt12a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12a_ngaySinh";
			cellPathMap.pathCt12c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12c_1_ngayCap";
			cellPathMap.pathCt12d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12d_1_ngayCap";
			cellPathMap.pathCt12dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12dd_1_ngayCap";
			cellPathMap.pathCt12e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12e_1_ngayCap";
			cellPathMap.pathCt12f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12f_1_ngayCap";
			cellPathMap.pathCt12i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12i/ct12i_ngayCap";
			cellPathMap.pathCt22_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT22/ngay";
			int[] arrayF40 = GeneralFunctions.ArrayCellId("F_40");
			try
			{
				// The three message texts are read from column E of the last sheet at fixed
				// zero-based rows; ColumnLettersToIndex is treated as one-based, hence the minus
				// one.
				string missingAgentMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string invalidTaxCodeMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				string futureDateMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
				bool isKhaiTheoPLuatDanSu = Convert.ToBoolean(sheetView.Cells[this.khaiTheoPLuatDanSu[1], this.khaiTheoPLuatDanSu[0]].Value);
				bool isKhaiTheoPLuatDanThue = Convert.ToBoolean(sheetView.Cells[this.khaiTheoPLuatDanThue[1], this.khaiTheoPLuatDanThue[0]].Value);
				// A false result only raises the level to 2; no cell is marked here.
				bool isLoaiNopThueChosen = this.CheckChonLoaiNopThue(winFpSpread, this._ToKhaiInfo, this._PeriodInfo);
				if (!isLoaiNopThueChosen)
				{
					warningLevel = 2;
				}
				// The old mark on F_40 is cleared first, so a cell that is now valid or empty
				// loses its previous pink state even when the D_D branch does not run.
				HTKKFile.RemoveValidate(sheetView, arrayF40[1], arrayF40[0], false);
				if (PeriodInfo.KieuKy == "D_D")
				{
					string maHopDong = sheetView.Cells[arrayF40[1], arrayF40[0]].Text.Trim();
					// CheckSaiCauTrungMaHD receives one-based column then row, so one is added to
					// each zero-based index.
					if (!string.IsNullOrEmpty(maHopDong) && !this.CheckSaiCauTrungMaHD(sheetView, TTinChung, arrayF40[0] + 1, arrayF40[1] + 1))
					{
						warningLevel = 2;
					}
				}
				// Values are read before the marks are cleared, and every one of the three marks
				// is cleared, so each call starts this group from a clean state.
				string valueI186 = sheetView.Cells[arrayI186[1], arrayI186[0]].Text.Trim();
				string valueE188 = sheetView.Cells[arrayE188[1], arrayE188[0]].Text.Trim();
				string valueE190 = sheetView.Cells[arrayE190[1], arrayE190[0]].Text.Trim();
				HTKKFile.RemoveValidate(sheetView, arrayI186[1], arrayI186[0], false);
				HTKKFile.RemoveValidate(sheetView, arrayE188[1], arrayE188[0], false);
				HTKKFile.RemoveValidate(sheetView, arrayE190[1], arrayE190[0], false);
				// The group rule applies only when at least one of the three has text. For
				// example, with only I_186 filled, E_188 and E_190 are marked if unlocked; with
				// all three empty, nothing is marked. Locked cells are never marked.
				if (!string.IsNullOrEmpty(valueI186) || !string.IsNullOrEmpty(valueE188) || !string.IsNullOrEmpty(valueE190))
				{
					if (string.IsNullOrEmpty(valueI186) && !sheetView.Cells[arrayI186[1], arrayI186[0]].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, arrayI186[1], arrayI186[0], missingAgentMessage, 0);
						warningLevel = 2;
					}
					if (string.IsNullOrEmpty(valueE188) && !sheetView.Cells[arrayE188[1], arrayE188[0]].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, arrayE188[1], arrayE188[0], missingAgentMessage, 0);
						warningLevel = 2;
					}
					if (string.IsNullOrEmpty(valueE190) && !sheetView.Cells[arrayE190[1], arrayE190[0]].Locked)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, arrayE190[1], arrayE190[0], missingAgentMessage, 0);
						warningLevel = 2;
					}
				}
				// This applies only to a non-empty E_188, while the check above applies only to an
				// empty one, so at most one message lands on that cell.
				if (!string.IsNullOrEmpty(valueE188) && !ValidateBase.CheckMaSoThue(valueE188) && !sheetView.Cells[arrayE188[1], arrayE188[0]].Locked)
				{
					HTKKFile.SetNodeBackGroundPink(sheetView, arrayE188[1], arrayE188[0], invalidTaxCodeMessage, 0);
					warningLevel = 2;
				}
				// If no static cell has this path and Find yields null, the next line throws; the
				// catch logs it, and the remaining date checks and the tab colour are skipped.
				HTKKCMCCellInfo cellCt12a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12a);
				// Template row and column indexes are one-based, so each is reduced by one to
				// address the sheet.
				string dateCt12a = sheetView.Cells[cellCt12a.CellTemplate.RowIndex - 1, cellCt12a.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12a))
				{
					// The text must match dd/MM/yyyy exactly, where '/' stands for the current
					// culture's date separator; any other form throws FormatException and ends
					// validation through the catch. For example, 15/03/2099 parses, compares later
					// than now, and is marked pink.
					DateTime t = DateTime.ParseExact(dateCt12a, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					// The parsed date has no time and an unspecified kind, and it is compared with
					// local now. A date of today is never later than now, so it always passes.
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12a.CellTemplate.RowIndex - 1, cellCt12a.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						// A passing date clears its mark. An empty date cell is neither marked nor
						// cleared, so a mark left by an earlier call stays until the cell gets a
						// valid date.
						HTKKFile.RemoveValidate(sheetView, cellCt12a.CellTemplate.RowIndex - 1, cellCt12a.CellTemplate.ColIndex - 1, false);
					}
				}
				// The same lookup, parse and compare steps repeat for each remaining date cell,
				// each with its own path predicate and the same future-date message.
				HTKKCMCCellInfo cellCt12c1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12c1);
				string dateCt12c1 = sheetView.Cells[cellCt12c1.CellTemplate.RowIndex - 1, cellCt12c1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12c1))
				{
					DateTime t = DateTime.ParseExact(dateCt12c1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12c1.CellTemplate.RowIndex - 1, cellCt12c1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt12c1.CellTemplate.RowIndex - 1, cellCt12c1.CellTemplate.ColIndex - 1, false);
					}
				}
				HTKKCMCCellInfo cellCt12d1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12d1);
				string dateCt12d1 = sheetView.Cells[cellCt12d1.CellTemplate.RowIndex - 1, cellCt12d1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12d1))
				{
					DateTime t = DateTime.ParseExact(dateCt12d1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12d1.CellTemplate.RowIndex - 1, cellCt12d1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt12d1.CellTemplate.RowIndex - 1, cellCt12d1.CellTemplate.ColIndex - 1, false);
					}
				}
				HTKKCMCCellInfo cellCt12dd1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12dd1);
				string dateCt12dd1 = sheetView.Cells[cellCt12dd1.CellTemplate.RowIndex - 1, cellCt12dd1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12dd1))
				{
					DateTime t = DateTime.ParseExact(dateCt12dd1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12dd1.CellTemplate.RowIndex - 1, cellCt12dd1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt12dd1.CellTemplate.RowIndex - 1, cellCt12dd1.CellTemplate.ColIndex - 1, false);
					}
				}
				HTKKCMCCellInfo cellCt12e1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12e1);
				string dateCt12e1 = sheetView.Cells[cellCt12e1.CellTemplate.RowIndex - 1, cellCt12e1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12e1))
				{
					DateTime t = DateTime.ParseExact(dateCt12e1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12e1.CellTemplate.RowIndex - 1, cellCt12e1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt12e1.CellTemplate.RowIndex - 1, cellCt12e1.CellTemplate.ColIndex - 1, false);
					}
				}
				HTKKCMCCellInfo cellCt12f1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12f1);
				string dateCt12f1 = sheetView.Cells[cellCt12f1.CellTemplate.RowIndex - 1, cellCt12f1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12f1))
				{
					DateTime t = DateTime.ParseExact(dateCt12f1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12f1.CellTemplate.RowIndex - 1, cellCt12f1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt12f1.CellTemplate.RowIndex - 1, cellCt12f1.CellTemplate.ColIndex - 1, false);
					}
				}
				HTKKCMCCellInfo cellCt12i1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt12i1);
				string dateCt12i1 = sheetView.Cells[cellCt12i1.CellTemplate.RowIndex - 1, cellCt12i1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt12i1))
				{
					DateTime t = DateTime.ParseExact(dateCt12i1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt12i1.CellTemplate.RowIndex - 1, cellCt12i1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt12i1.CellTemplate.RowIndex - 1, cellCt12i1.CellTemplate.ColIndex - 1, false);
					}
				}
				// This last date check uses the same steps; an exception here still skips the tab
				// colouring below.
				HTKKCMCCellInfo cellCt22_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cellPathMap.MatchesCt22_1);
				string dateCt22_1 = sheetView.Cells[cellCt22_1.CellTemplate.RowIndex - 1, cellCt22_1.CellTemplate.ColIndex - 1].Text.Trim();
				if (!string.IsNullOrEmpty(dateCt22_1))
				{
					DateTime t = DateTime.ParseExact(dateCt22_1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
					DateTime now = DateTime.Now;
					if (DateTime.Compare(t, now) > 0)
					{
						HTKKFile.SetNodeBackGroundPink(sheetView, cellCt22_1.CellTemplate.RowIndex - 1, cellCt22_1.CellTemplate.ColIndex - 1, futureDateMessage, 0);
						warningLevel = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(sheetView, cellCt22_1.CellTemplate.RowIndex - 1, cellCt22_1.CellTemplate.ColIndex - 1, false);
					}
				}
				// The tab colour depends only on warningLevel, so it also reflects any level carried in
				// through levelWarning.
				if (warningLevel == 2)
				{
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
				}
				else if (warningLevel == 1)
				{
					// The checks above only ever set 2, so yellow appears only when a level of 1
					// came in through levelWarning.
					sheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
				}
				else
				{
					// Any other value, such as 0 or a carried-in 3, leaves the tab white.
					sheetView.FpSpread.TabStrip[0].BackColor = Color.White;
				}
			}
			catch (Exception e)
			{
				// The exception is not rethrown, so the caller cannot tell the checks stopped
				// partway; cells checked before the failure keep their new marks.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// Holds one template path per checked date cell, and one predicate per path for use with
		/// Find.
		/// </summary>
		private sealed class CellPathMap
		{
			public string pathCt12a;

			public string pathCt12c1;

			public string pathCt12d1;

			public string pathCt12dd1;

			public string pathCt12e1;

			public string pathCt12f1;

			public string pathCt12i1;

			public string pathCt22_1;

			/// <summary>
			/// Uses string equality, which is ordinal and case-sensitive; a path differing only in
			/// letter case or by a trailing slash does not match.
			/// </summary>
			public bool MatchesCt12a(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12a;
			}

			public bool MatchesCt12c1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12c1;
			}

			public bool MatchesCt12d1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12d1;
			}

			public bool MatchesCt12dd1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12dd1;
			}

			public bool MatchesCt12e1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12e1;
			}

			public bool MatchesCt12f1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12f1;
			}

			public bool MatchesCt12i1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt12i1;
			}

			public bool MatchesCt22_1(HTKKCMCCellInfo x)
			{
				return x.Path == pathCt22_1;
			}
		}
	}
}
