/*
 * Event handlers for a FarPoint spread workbook react to an edited cell on sheets 6, 7, 8, 9, 10
 * and 25. They recompute stored totals, rewrite formulas on the same sheet and in column O of
 * sheet 0, and lock or zero cells depending on the values entered. CellChange_6, 7 and 8 find
 * their trigger cells by matching address strings against the static cells of the sheet's first
 * table. They then compare the active cell with those positions in every table and act on the
 * first hit. Template RowIndex and ColIndex are 1-based while spread cell indexes are 0-based,
 * which is why values are shifted by one throughout. Every handler wraps its work in try/catch and
 * logs any exception by method name, so writes made before a failure stay and later steps are
 * skipped.
 */
namespace TAX.HTKK.Business
{
	using FarPoint.Win.Spread;
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using TAX.HTKK.Utilities;
	using TAX.HTKK.Utilities.Core;
	using TAX.HTKK.Utilities.Entity;
	
	
	public partial class CorporateTax03Form
	{
		/// <summary>
		/// Handles edits on sheet 6 in three independent passes, each with its own trigger list; a
		/// pass acts only when the active cell matches one of its triggers. Unlike the other
		/// handlers it is static and takes the position from the active cell instead of row and
		/// column arguments.
		/// </summary>
		public static void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				// Sheet 6 of the spread and entry 6 of SheetInfos must describe the same sheet,
				// since positions from one are applied to the other.
				SheetView winFarPointSheet = winFpSpread.Sheets[6];
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[6];

				// The order matters: indexs[0], from "U50", is the index handed to
				// SumChiTieuCellTable below.
				string[] keyRow_Ps_so = { "U50"
				    , "U49"
				    , "U47"
				    , "Q37"
				};
				List<int> indexs = new System.Collections.Generic.List<int>();
				for (int j = 0; j < keyRow_Ps_so.Length; j++)
				{
					// Builds each template's address from its column letters and its 1-based
					// RowIndex and compares it with the key. The first match wins, and a key with
					// no match adds nothing, so later positions in indexs shift.
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_so[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
						
					}
				}
				
				bool flag = false;
				
				// Static-cell indexes found in Tables[0] are reused for every table, so each table
				// must list its static cells in the same order. The active cell's zero-based
				// position is raised by one to compare with the 1-based template.
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					
					for (int j = 0; j < indexs.Count; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}
					if(flag)
					{
						// The result is stored as a plain value in row index 3, that is U4.
						// ResetFormula runs first to drop any formula, so the number is not
						// recomputed over.
						double tongPhatSinhCoTien = SumChiTieuCellTable(winFarPointSheet, sheetInfo, indexs[0]);
						
						winFarPointSheet.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
						winFarPointSheet.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = tongPhatSinhCoTien;
						
						// Rebuilds O61 on sheet 0 from U4 here and U7 on sheet 7; sheet names are
						// wrapped in single quotes so names with spaces still parse. CellChange_7
						// writes the identical string.
						winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
						break;
					}
				}
				
				
				// The pass below reads indexs[4], from "U56", so all five keys must resolve. If
				// fewer do, the index throws, the catch logs it and the third pass never runs.
				string[] keyRow_Ps_co_1 = { "U52"
				    , "U53"
				    , "U54"
				    , "U55"
				    , "U56"
				};
				indexs.Clear();
				for (int j = 0; j < keyRow_Ps_co_1.Length; j++)
				{
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_co_1[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
					}
				}
				
				flag = false;
				
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					
					for (int j = 0; j < indexs.Count; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}
					if(flag)
					{
						double tongPhatSinhCoTien = SumChiTieuCellTable(winFarPointSheet, sheetInfo, indexs[4]);
						
						// Row index 8 is U9, the cell of this sheet that the O62 formula below
						// reads.
						winFarPointSheet.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
						winFarPointSheet.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = tongPhatSinhCoTien;
						
						// O62 on sheet 0 adds U9 here, U11 on sheet 7, X4 on sheet 8 and K45 plus
						// K46 on sheet 25. CellChange_7, 8 and 25 write this exact string, so the
						// order of calls does not change the result.
						winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
						break;
					}
				}
				
				// The first two keys are inputs and the last is the result cell. The check loop
				// stops one short of the end, so editing the result cell itself does not trigger.
				string[] keyRow_Ps_co_2 = { "U52"
				    , "U53"
				    , "U54"
				};
				indexs.Clear();
				for (int j = 0; j < keyRow_Ps_co_2.Length; j++)
				{
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_co_2[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
					}
				}
				
				flag = false;
				
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					
					for (int j = 0; j < indexs.Count - 1; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}
					if(flag)
					{
						int rowTotal = sheetInfo.Tables[i].Header.StaticCells[indexs[indexs.Count - 1]].CellTemplate.RowIndex;
						int colTotal = HTKKFile.ColumnLettersToIndex("U");
						// Writes ROUND(Ua*Ub/100,0) into the result row, taking the input rows
						// from the templates rather than the key strings; for example, U52 =
						// 1,000,000 and U53 = 20 make the result cell show 200,000.
						winFpSpread.Sheets[6].Cells[rowTotal - 1, colTotal - 1].Formula = "ROUND(U" + sheetInfo.Tables[i].Header.StaticCells[indexs[0]].CellTemplate.RowIndex + "*U" + sheetInfo.Tables[i].Header.StaticCells[indexs[1]].CellTemplate.RowIndex + "/100,0)";
						break;
					}
				}
				
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		
		public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				SheetView winFarPointSheet = winFpSpread.Sheets[7];
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[7];

				// A repeated address matches the same static cell again and only adds a second
				// copy of its index, which the check loop handles like any other.
				string[] keyRow_Ps_so = { "U60"
				    , "U58"
				    , "U59"
				    , "U56"
				    , "Q43"
				    , "U53"
				    , "U54"
				    , "U53"
				    , "U55"
				};
				List<int> indexs = new System.Collections.Generic.List<int>();
				for (int j = 0; j < keyRow_Ps_so.Length; j++)
				{
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_so[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
						
					}
				}
				
				bool flag = false;
				
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					
					for (int j = 0; j < indexs.Count; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}
					if(flag)
					{
						double tongPhatSinhCoTien = SumChiTieuCellTable(winFarPointSheet, sheetInfo, indexs[0]);
						
						// Row index 6 is U7, the sheet-7 term of the O61 formula rebuilt next.
						winFarPointSheet.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
						winFarPointSheet.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = tongPhatSinhCoTien;
						
						winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
						break;
					}
				}
				
				
				string[] keyRow_Ps_co_1 = { "U65"
				    , "U64"
				    , "U63"
				    , "U62"
				    , "U56"
				    , "U53"
				    , "U54"
				    , "U53"
				    , "U55"
				};
				indexs.Clear();
				for (int j = 0; j < keyRow_Ps_co_1.Length; j++)
				{
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_co_1[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
					}
				}
				
				flag = false;
				
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					
					for (int j = 0; j < indexs.Count; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}
					if(flag)
					{
						double tongPhatSinhCoTien = SumChiTieuCellTable(winFarPointSheet, sheetInfo, indexs[0]);
						
						// Row index 10 is U11, the sheet-7 term of the O62 formula rebuilt next.
						winFarPointSheet.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
						winFarPointSheet.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = tongPhatSinhCoTien;
						
						winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
						break;
					}
				}
				
				// dung cho cot du phong chi tieu
				string formula = "ROUND(IF(U{0} = 0, 0, (U{1} / U{0}) *U{2}), 0)";
				
				// Editing any of these three cells rebuilds the formula in the row of static cell
				// 21.
				string[] keyRow_Ps_co_2 = { "U53"
				    , "U54"
				    , "U55"
				};
				indexs.Clear();
				for (int j = 0; j < keyRow_Ps_co_2.Length; j++)
				{
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_co_2[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
					}
				}
				
				flag = false;
				
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					
					for (int j = 0; j < indexs.Count; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}
					if(flag)
					{
						
						// With R as the 1-based row of static cell 21, the formula goes into row R
						// and reads rows R-3, R-2 and R-1. For example, R = 56 puts ROUND(IF(U53 =
						// 0, 0, (U54 / U53) *U55), 0) in U56, and the IF returns 0 instead of
						// dividing by zero.
						winFpSpread.Sheets[7].Cells[sheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
						winFpSpread.Sheets[7].Cells[sheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format(formula,sheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 3,sheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 2,sheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1);
						break;
					}
				}
				
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		
		/// <summary>
		/// Handles edits on sheet 8: when the active cell is X43 in any table, it stores the
		/// SumChiTieuCellTable result in X4, rebuilds O62 on sheet 0 and rewrites per-row formulas
		/// in the first table of sheet 13.
		/// </summary>
		public void CellChange_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				string[] keyRow_Ps_co =  { "X43" };
				List<int> indexs = new System.Collections.Generic.List<int>();
				SheetView winFarPointSheet = winFpSpread.Sheets[8];
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[8];

				for (int j = 0; j < keyRow_Ps_co.Length; j++)
				{
					for (int index = 0; index < sheetInfo.Tables[0].Header.StaticCells.Count; index++)
					{
						if (keyRow_Ps_co[j] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[index].CellTemplate.RowIndex.ToString())
						{
							indexs.Add(index);
							break;
						}
					}
				}

				bool flag = false;
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
				{
					for (int j = 0; j < indexs.Count; j++)
					{
						if (winFarPointSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.ColIndex && winFarPointSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[indexs[j]].CellTemplate.RowIndex)
						{
							flag = true;
							break;
						}
					}

					if(flag)
					{
						double tongPhatSinhCoTien = SumChiTieuCellTable(winFarPointSheet, sheetInfo, indexs[0]);
						
						// Row index 3 in column X is X4, the sheet-8 term of the O62 formula.
						winFarPointSheet.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
						winFarPointSheet.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = tongPhatSinhCoTien;
						
						winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
						
						// Bao cao tinh xuat dieu chuyen cho cac co so
						if (ToKhaiInfo.SheetInfos[13] != null)
						{
							List<HTKKCMCRowValue> tableValue = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues;
							int k = 0;
							// Writes one formula per data row, starting at the table's 1-based
							// DataLocationTemplateRowStart; a start of 20 with three rows writes
							// U20 to U22, the first as ROUND($K$29*L20/100,0). The $K$29 reference
							// is absolute, so every row scales by the same cell, and an empty
							// table writes nothing.
							while (k < tableValue.Count)
							{
								int i_row_k = ToKhaiInfo.SheetInfos[13].Tables[0].Location.DataLocationTemplateRowStart + k;
								winFpSpread.Sheets[13].Cells[i_row_k - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND($K$29*L{0}/100,0)", i_row_k);
								k++;
							}
						}
						
						break;
					}
					
				}
				
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		
		/// <summary>
		/// Reads the active cell of the active sheet rather than sheet 9 directly, so sheet 9 must
		/// be the active sheet when this is called.
		/// </summary>
		public void CellChange_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				var col = winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1;
				var textCol = HTKKFile.ColumnIndexToLetters(col);
				if (textCol == "Z")
				{
					var table = ToKhaiInfo.SheetInfos[9].Tables[0];
					var row = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
					// The row counts only inside the data block: with a 1-based start of 15 and 3
					// rows, rows 15 to 17 qualify. A match points O37 on sheet 0 at Z19 here, and
					// O54 at Z19 plus R18 on sheet 11.
					if (table.Location.DataLocationTemplateRowStart <= row && row <= table.Location.DataLocationTemplateRowStart + table.RowsValues.Count - 1)
					{
						winFpSpread.Sheets[0].Cells[36, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19";
						winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19+'" + winFpSpread.Sheets[11].SheetName + "'!R18";
					}
				}
				
				// Column AR triggers on any row, with no data-range check, and points O65 on sheet
				// 0 at AR19.
				if (textCol == "AR")
				{
					
					winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		
		/// <summary>
		/// Keeps the sheet-25 cells at paths ctB2 and ctB3 mutually exclusive: a positive value in
		/// one zeroes and locks the other, and a zero or negative value unlocks it. iRow and iCol
		/// are compared with the 1-based template positions, so callers must pass 1-based
		/// coordinates.
		/// </summary>
		public void CellChange_25(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				
				string pathCT_B2 = "PL_TT03/ctB2";
				string pathCT_B3 = "PL_TT03/ctB3";
				double phanVinhLoThue = 0;
				double phanVinThue = 0;
				var sheetInfo = ToKhaiInfo.SheetInfos[25];
				var winFarPointSheet = winFpSpread.Sheets[25];
				
				
				// List.Find returns null when no cell has the path; the dereference below then
				// throws and the catch logs it, leaving the sheet unchanged.
				HTKKCMCCellInfo mtr = sheetInfo.StaticCells.Find(item => item.Path == pathCT_B2);
				HTKKCMCCellInfo mts = sheetInfo.StaticCells.Find(item => item.Path == pathCT_B3);
				
				if (iCol == mtr.CellTemplate.ColIndex && iRow == mtr.CellTemplate.RowIndex)
				{
					phanVinhLoThue = ConvertHelpers.ConvertToDouble(winFarPointSheet.Cells[mtr.CellTemplate.RowIndex - 1,mtr.CellTemplate.ColIndex - 1].Value);
					if (phanVinhLoThue > 0)
					{
						winFarPointSheet.Cells[mts.CellTemplate.RowIndex - 1,mts.CellTemplate.ColIndex - 1].Locked = true;
						winFarPointSheet.Cells[mts.CellTemplate.RowIndex - 1,mts.CellTemplate.ColIndex - 1].Value = 0;
					}
					else
					{
						winFarPointSheet.Cells[mts.CellTemplate.RowIndex - 1,mts.CellTemplate.ColIndex - 1].Locked = false;
					}
					
					// O62 reads K45 and K46 from this sheet, so it is rebuilt after either cell of
					// the pair changes.
					winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
				}
				
				if (iCol == mts.CellTemplate.ColIndex && iRow == mts.CellTemplate.RowIndex)
				{
					phanVinThue = ConvertHelpers.ConvertToDouble(winFarPointSheet.Cells[mts.CellTemplate.RowIndex - 1, mts.CellTemplate.ColIndex - 1].Value);
					if (phanVinThue > 0)
					{
						winFarPointSheet.Cells[mtr.CellTemplate.RowIndex - 1, mtr.CellTemplate.ColIndex - 1].Locked = true;
						winFarPointSheet.Cells[mtr.CellTemplate.RowIndex - 1, mtr.CellTemplate.ColIndex - 1].Value = 0;
					}
					else
					{
						winFarPointSheet.Cells[mtr.CellTemplate.RowIndex - 1, mtr.CellTemplate.ColIndex - 1].Locked = false;
					}

					winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
				}

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		
		/// <summary>
		/// On every call, reapplies lock-and-zero rules driven by E_29, E_31 and E_32 on sheet 10.
		/// It then rebuilds sheet-0 formulas and the E_36 formula, depending on the active cell's
		/// address.
		/// </summary>
		public void CellChange_10(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				var value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_29"));
				// A negative E_29 makes cell (29, 4) hold 0 and become locked; zero or positive
				// unlocks it.
				if (value < 0) {
					winFpSpread.Sheets[10].Cells[29, 4].Value = 0;
					winFpSpread.Sheets[10].Cells[29, 4].Locked = true;
				}
				else {
					winFpSpread.Sheets[10].Cells[29, 4].Locked = false;
				}
				
				// The value is converted the same way as E_29, so any cell content gives a
				// number and the steps below still run.
				var value31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_31"));
				if (value31 > 0) {
					// Protect is set on the active sheet, which is sheet 10 only when the edit
					// came from it; FarPoint enforces Locked flags only on a protected sheet.
					winFpSpread.ActiveSheet.Protect = true;
					winFpSpread.Sheets[10].Cells[31, 4].Locked = true;
				}
				else if (value31 <= 0) {
					winFpSpread.ActiveSheet.Protect = true;
					winFpSpread.Sheets[10].Cells[31, 4].Locked = false;
				}
				
				// Cell (32, 4) is zeroed and locked only when E_31 is strictly negative. Cell (31,
				// 4) above, by contrast, locks on any positive value and keeps its contents.
				if (value31 < 0) {
					winFpSpread.ActiveSheet.Protect = true;
					winFpSpread.Sheets[10].Cells[32, 4].Value = 0;
					winFpSpread.Sheets[10].Cells[32, 4].Locked = true;
				}
				else {
					winFpSpread.ActiveSheet.Protect = true;
					winFpSpread.Sheets[10].Cells[32, 4].Locked = false;
				}
				
				var value32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_32"));
				// Cell (33, 4) is zeroed and locked only when E_31 is negative and E_32 positive:
				// -5 and 10 lock it, while -5 and 0 unlock it.
				if (value31 < 0 && value32 > 0) {
					winFpSpread.ActiveSheet.Protect = true;
					winFpSpread.Sheets[10].Cells[33, 4].Value = 0;
					winFpSpread.Sheets[10].Cells[33, 4].Locked = true;
				}
				else {
					winFpSpread.ActiveSheet.Protect = true;
					winFpSpread.Sheets[10].Cells[33, 4].Locked = false;
				}
				
				string[] keyRow_Ps_co = { "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };
				// Builds the 1-based address of the active cell; zero-based row 20, column 4 gives
				// "E21".
				var texCutRow = HTKKFile.ColumnIndexToLetters((winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
				for (long i = 0; i < keyRow_Ps_co.Length; i++) {
					// An edit in E21 to E28 points O46 on sheet 0 at E29 here and sets O45 to
					// O44-O46, so O45 follows the new O46.
					if (texCutRow == keyRow_Ps_co[i]) {
						winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
						winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
						break;
					}
				}
				
				// The result is floored at zero: E34 = 500,000 and E35 = 20 give 100,000, while a
				// negative product gives 0.
				string formula1 = "IF(ROUND(E34*E35/100,0)>=0,ROUND(E34*E35/100,0),0)";
				int[] arrPos36 = GeneralFunctions.ArrayCellId("E_36");
				string[] keyRow_Ps_co1 =  { "E31", "E33", "E34", "E35", "E36"
				    ,"E29", "E30"
				    , "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };
				for (long i = 0; i < keyRow_Ps_co1.Length; i++) {
					// Any listed cell points O69 on sheet 0 at E36. The formula is rewritten in
					// the cell given by arrPos36, with [1] used as the row and [0] as the column.
					// This is skipped when E36 itself was edited, so a typed value survives until
					// another listed cell changes.
					if (texCutRow == keyRow_Ps_co1[i]) {
						winFpSpread.Sheets[0].Cells[68, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E36";
						if (texCutRow != "E36") {
							winFpSpread.Sheets[10].Cells[arrPos36[1], arrPos36[0]].ResetFormula();
							winFpSpread.Sheets[10].Cells[arrPos36[1], arrPos36[0]].Formula = formula1;
						}
						break;
					}
				}
				
				// Only a direct edit of E32 points O52 on sheet 0 at E32 here.
				if (texCutRow == "E32") {
					winFpSpread.Sheets[0].Cells[51, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E32";
				}
			}
			catch (Exception ex) {
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
