/*
 * Validates the appendix sheet at index 16 of the spread and marks each problem cell pink with a
 * message, or clears the mark when the cell passes. It checks the first table's rows, a checkbox
 * group placed just below that table, and then, unless the Section II ct1 cell is ticked, the
 * detail tables 1 to 8, the totals, the Section IV yes/no boxes and tables 9 to 11. Row data comes
 * from the RowsValues of each HTKKCMCTableInfo, and a few checks read the live sheet cells
 * instead. A local warning level, seeded from levelWarning, rises to 2 on any error and finally
 * sets the sheet tab colour.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public partial class CorporateTaxFormBinder
	{
		private void checkPL3_1_ND20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				if (winFpSpread.Sheets[16] == null || !winFpSpread.Sheets[16].Visible)
				{
					return;
				}
				int warningLevel = 0;
				// A missing key leaves warningLevel at 0. The dictionary is only read here, so the
				// outcome shows up only in the tab colour at the end.
				levelWarning.TryGetValue(16, out warningLevel);
				SheetView view = winFpSpread.Sheets[16];
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
				if (view.Visible)
				{
					HTKKCMCSheetInfo currentSheet = ToKhaiInfo.SheetInfos[16];
					HTKKCMCTableInfo tableInfo = currentSheet.Tables[0];
					// DataLocationTemplateRowStart is 1-based and spread rows are 0-based. For
					// example, a start of 10 puts RowsValues[0] on sheet row 9 and RowsValues[i]
					// on row 9 + i.
					int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
					for (int i = 0; i < tableInfo.RowsValues.Count; i++)
					{
						// Positions used below: 0 is shown in column D, 1 in column I, 2 in column
						// O, 3 to 12 are the flags behind columns U to AD, and 13 is also reported
						// on column I.
						string[] rowValues = tableInfo.RowsValues[i].RowValue.ToArray();
						// An empty first value flags column D with message E_29 and raises the
						// level to 2. Otherwise any earlier mark on D is cleared.
						if (string.IsNullOrEmpty(rowValues[0]))
						{
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							warningLevel = 2;
						}
						else
						{
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("D") - 1);
						}
						// This only tests whether column O is empty. The tax-code test further
						// down can later mark the same cell again.
						if (string.IsNullOrEmpty(rowValues[2]))
						{
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							warningLevel = 2;
						}
						else
						{
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("O") - 1);
						}
						if (string.IsNullOrEmpty(rowValues[1]))
						{
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							warningLevel = 2;
						}
						else
						{
							if (string.IsNullOrEmpty(rowValues[13]))
							{
								HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_122")), 0);
								warningLevel = 2;
							}
							else
							{
								HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("I") - 1);
							}
							if (rowValues[1] == "Việt Nam" && !string.IsNullOrEmpty(rowValues[2]))
							{
								if (!ValidateBase.CheckMaSoThue(rowValues[2]))
								{
									HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_30")), 0);
									warningLevel = 2;
								}
								else
								{
									HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("O") - 1);
								}
							}
						}
						// The ten flags form a group in which at least one must be true. If all
						// ten convert to false, every cell from U to AD is marked. A single true
						// flag clears all ten.
						if (!ConvertHelpers.ConvertToBool(rowValues[3]) && !ConvertHelpers.ConvertToBool(rowValues[4]) && !ConvertHelpers.ConvertToBool(rowValues[5]) && !ConvertHelpers.ConvertToBool(rowValues[6]) && !ConvertHelpers.ConvertToBool(rowValues[7]) && !ConvertHelpers.ConvertToBool(rowValues[8]) && !ConvertHelpers.ConvertToBool(rowValues[9]) && !ConvertHelpers.ConvertToBool(rowValues[10]) && !ConvertHelpers.ConvertToBool(rowValues[11]) && !ConvertHelpers.ConvertToBool(rowValues[12]))
						{
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							warningLevel = 2;
						}
						else
						{
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("W") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("X") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("Y") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("Z") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AA") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AB") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AC") - 1);
							HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AD") - 1);
						}
					}
					// These rows are found from the first table's row count plus fixed offsets, so
					// they move down as that table grows. For example, with 3 rows the controlling
					// checkbox is sheet row 45 in column N, and rows 46 to 48 are its options.
					if (ConvertHelpers.ConvertToBool(view.Cells[tableInfo.RowsValues.Count + 42, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
					{
						// When the controlling box is ticked, at least one of the three option
						// boxes must be ticked. One ticked option clears all three, and none
						// ticked marks all three with E_29.
						if (ConvertHelpers.ConvertToBool(view.Cells[tableInfo.RowsValues.Count + 43, HTKKFile.ColumnLettersToIndex("N") - 1].Value) || ConvertHelpers.ConvertToBool(view.Cells[tableInfo.RowsValues.Count + 44, HTKKFile.ColumnLettersToIndex("N") - 1].Value) || ConvertHelpers.ConvertToBool(view.Cells[tableInfo.RowsValues.Count + 45, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
						{
							HTKKFile.RemoveValidate(view, tableInfo.RowsValues.Count + 43, HTKKFile.ColumnLettersToIndex("N") - 1);
							HTKKFile.RemoveValidate(view, tableInfo.RowsValues.Count + 44, HTKKFile.ColumnLettersToIndex("N") - 1);
							HTKKFile.RemoveValidate(view, tableInfo.RowsValues.Count + 45, HTKKFile.ColumnLettersToIndex("N") - 1);
						}
						else
						{
							HTKKFile.SetNodeBackGroundPink(view, tableInfo.RowsValues.Count + 43, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, tableInfo.RowsValues.Count + 44, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							HTKKFile.SetNodeBackGroundPink(view, tableInfo.RowsValues.Count + 45, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
							warningLevel = 2;
						}
					}
					else
					{
						// With the controlling box unticked, the options are not required, so any
						// old marks are removed.
						HTKKFile.RemoveValidate(view, tableInfo.RowsValues.Count + 43, HTKKFile.ColumnLettersToIndex("N") - 1);
						HTKKFile.RemoveValidate(view, tableInfo.RowsValues.Count + 44, HTKKFile.ColumnLettersToIndex("N") - 1);
						HTKKFile.RemoveValidate(view, tableInfo.RowsValues.Count + 45, HTKKFile.ColumnLettersToIndex("N") - 1);
					}
					// The cells are found by their XML-style path. If a path has no match, Find
					// returns null, and the .Value access that follows throws into the catch block
					// below.
					HTKKCMCCellInfo noTransactionCell = ToKhaiInfo.SheetInfos[16].StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_II/ct1"));
					HTKKCMCCellInfo exemptCellA = ToKhaiInfo.SheetInfos[16].StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_II/ct2a"));
					HTKKCMCCellInfo exemptCellC = ToKhaiInfo.SheetInfos[16].StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_II/ct2c"));
					// A ticked ct1 skips everything that follows. No cell from Section II onward
					// is checked or cleared in that case.
					if (!ConvertHelpers.ConvertToBool(noTransactionCell.Value))
					{
						// Tables 1 to 8 of the sheet are the detail tables, and each one is walked
						// row by row over its own rows.
						for (int j = 1; j < 9; j++)
						{
							int detailRow = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1;
							while (detailRow < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count)
							{
								// The 0-based sheet row is turned back into a list index. With a
								// start of 30, sheet row 29 reads RowsValues[0] and row 31 reads
								// RowsValues[2].
								string[] detailValues = sheetInfo.Tables[j].RowsValues[detailRow - sheetInfo.Tables[j].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
								// HaveToValidateRow decides, from the table's RowsInfo and the
								// row's values, whether this row is subject to the checks below.
								bool mustValidate = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[j].RowsInfo, detailValues);
								if (!mustValidate)
								{
									// Rows that HaveToValidateRow says need no check have M, Y, N,
									// AB and AF to AI cleared.
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("M") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("Y") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("N") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AB") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AF") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AG") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AH") - 1);
									HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AI") - 1);
								}
								else
								{
									// ConvertToDouble gives 0 for empty or non-numeric text, so
									// such text passes both the "< 0" and "> 0" tests.
									if (ConvertHelpers.ConvertToDouble(detailValues[3]) < 0)
									{
										// A negative value at position 3 marks column M with
										// E_117.
										HTKKFile.SetNodeBackGroundPink(view, detailRow, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_117")), 0);
										warningLevel = 2;
									}
									else
									{
										HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("M") - 1);
									}
									if (ConvertHelpers.ConvertToDouble(detailValues[7]) > 0)
									{
										// A positive value at position 7 marks column Y with
										// E_118, so this column may only hold zero or a negative
										// amount.
										HTKKFile.SetNodeBackGroundPink(view, detailRow, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_118")), 0);
										warningLevel = 2;
									}
									else
									{
										HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("Y") - 1);
									}
									// A positive value at position 1 with nothing at position 4
									// marks column N with E_88. A tick in either Section II box
									// ct2a or ct2c waives this rule.
									if (ConvertHelpers.ConvertToDouble(detailValues[1]) > 0 && ConvertHelpers.IsNullOrEmpty(detailValues[4], ""))
									{
										if (!ConvertHelpers.ToBoolOrDefault(exemptCellA.Value, false) && !ConvertHelpers.ToBoolOrDefault(exemptCellC.Value, false))
										{
											HTKKFile.SetNodeBackGroundPink(view, detailRow, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
											warningLevel = 2;
										}
										else
										{
											HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("N") - 1);
										}
									}
									else
									{
										HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("N") - 1);
									}
									// The same pairing as the column N rule, here between
									// positions 5 and 8, is reported on column AB and waived by
									// the same two boxes.
									if (ConvertHelpers.ConvertToDouble(detailValues[5]) > 0 && ConvertHelpers.IsNullOrEmpty(detailValues[8], ""))
									{
										if (!ConvertHelpers.ToBoolOrDefault(exemptCellA.Value, false) && !ConvertHelpers.ToBoolOrDefault(exemptCellC.Value, false))
										{
											HTKKFile.SetNodeBackGroundPink(view, detailRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
											warningLevel = 2;
										}
										else
										{
											HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AB") - 1);
										}
									}
									else
									{
										HTKKFile.RemoveValidate(view, detailRow, HTKKFile.ColumnLettersToIndex("AB") - 1);
									}
								}
								detailRow++;
							}
						}
						// These three switches are read by position in StaticCells, not by path,
						// so they depend on the order of the static cells for this sheet.
						// Unparseable values count as false.
						bool checkTotals = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[1].Value, false);
						bool checkSectionIV = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[2].Value, false);
						bool validateFirstTable = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[3].Value, false);
						HTKKCMCCellInfo iv1Row2Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_2/ct06"));
						HTKKCMCCellInfo iv1Row1Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
						HTKKCMCCellInfo iv1Row4Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
						HTKKCMCCellInfo iv1Row6Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
						HTKKCMCCellInfo iv1Row7Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
						HTKKCMCCellInfo iv1Row9Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));
						HTKKCMCCellInfo iv3Row1Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
						HTKKCMCCellInfo iv3Row2Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));
						// CellTemplate indices are 1-based, hence the -1. The Dong_2 cell is
						// cleared in both branches before the totals check, so a mark on it only
						// stays if CheckTongCot6MucIIIP1P3 sets one again.
						HTKKFile.RemoveValidate(view, iv1Row2Cell.CellTemplate.RowIndex - 1, iv1Row2Cell.CellTemplate.ColIndex - 1, true);
						if (checkTotals)
						{
							// The helper receives the current level and returns it, possibly
							// raised, so it must be assigned back here.
							warningLevel = CheckTongCot6MucIIIP1P3(warningLevel, view, sheetInfo);
						}
						else
						{
							// With the totals check off, the seven column-ct06 cells it would
							// judge have any old marks removed.
							HTKKFile.RemoveValidate(view, iv1Row1Cell.CellTemplate.RowIndex - 1, iv1Row1Cell.CellTemplate.ColIndex - 1, true);
							HTKKFile.RemoveValidate(view, iv1Row4Cell.CellTemplate.RowIndex - 1, iv1Row4Cell.CellTemplate.ColIndex - 1, true);
							HTKKFile.RemoveValidate(view, iv1Row6Cell.CellTemplate.RowIndex - 1, iv1Row6Cell.CellTemplate.ColIndex - 1, true);
							HTKKFile.RemoveValidate(view, iv1Row7Cell.CellTemplate.RowIndex - 1, iv1Row7Cell.CellTemplate.ColIndex - 1, true);
							HTKKFile.RemoveValidate(view, iv1Row9Cell.CellTemplate.RowIndex - 1, iv1Row9Cell.CellTemplate.ColIndex - 1, true);
							HTKKFile.RemoveValidate(view, iv3Row1Cell.CellTemplate.RowIndex - 1, iv3Row1Cell.CellTemplate.ColIndex - 1, true);
							HTKKFile.RemoveValidate(view, iv3Row2Cell.CellTemplate.RowIndex - 1, iv3Row2Cell.CellTemplate.ColIndex - 1, true);
						}
						if (checkSectionIV)
						{
							HTKKCMCCellInfo iv1YesCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/co"));
							HTKKCMCCellInfo iv1NoCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/khong"));
							HTKKCMCCellInfo iv2YesCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/co"));
							HTKKCMCCellInfo iv2NoCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/khong"));
							HTKKCMCCellInfo iv3YesCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/co"));
							HTKKCMCCellInfo iv3NoCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/khong"));
							// The six Section IV boxes act as one group that needs at least one
							// tick. With none ticked, all six get E_88. Any single tick clears all
							// six.
							if (!ConvertHelpers.ToBoolOrDefault(iv1YesCell.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv1NoCell.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv2YesCell.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv2NoCell.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv3YesCell.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv3NoCell.Value, false))
							{
								HTKKFile.SetNodeBackGroundPink(view, iv1YesCell.CellTemplate.RowIndex - 1, iv1YesCell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
								HTKKFile.SetNodeBackGroundPink(view, iv1NoCell.CellTemplate.RowIndex - 1, iv1NoCell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
								HTKKFile.SetNodeBackGroundPink(view, iv2YesCell.CellTemplate.RowIndex - 1, iv2YesCell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
								HTKKFile.SetNodeBackGroundPink(view, iv2NoCell.CellTemplate.RowIndex - 1, iv2NoCell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
								HTKKFile.SetNodeBackGroundPink(view, iv3YesCell.CellTemplate.RowIndex - 1, iv3YesCell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
								HTKKFile.SetNodeBackGroundPink(view, iv3NoCell.CellTemplate.RowIndex - 1, iv3NoCell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_88")), 0);
								warningLevel = 2;
							}
							else
							{
								HTKKFile.RemoveValidate(view, iv1YesCell.CellTemplate.RowIndex - 1, iv1YesCell.CellTemplate.ColIndex - 1, true);
								HTKKFile.RemoveValidate(view, iv1NoCell.CellTemplate.RowIndex - 1, iv1NoCell.CellTemplate.ColIndex - 1, true);
								HTKKFile.RemoveValidate(view, iv2YesCell.CellTemplate.RowIndex - 1, iv2YesCell.CellTemplate.ColIndex - 1, true);
								HTKKFile.RemoveValidate(view, iv2NoCell.CellTemplate.RowIndex - 1, iv2NoCell.CellTemplate.ColIndex - 1, true);
								HTKKFile.RemoveValidate(view, iv3YesCell.CellTemplate.RowIndex - 1, iv3YesCell.CellTemplate.ColIndex - 1, true);
								HTKKFile.RemoveValidate(view, iv3NoCell.CellTemplate.RowIndex - 1, iv3NoCell.CellTemplate.ColIndex - 1, true);
							}
						}
						// Tables 9 to 11 are walked the same way as the detail tables. The only
						// rule here is that column D must be filled.
						for (int j = 9; j < 12; j++)
						{
							int sectionRow = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1;
							while (sectionRow < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count)
							{
								string[] sectionValues = sheetInfo.Tables[j].RowsValues[sectionRow - sheetInfo.Tables[j].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
								bool mustValidateRow = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[j].RowsInfo, sectionValues);
								// When validateFirstTable is set, every row of table 9 is checked,
								// including rows that HaveToValidateRow would skip.
								if (!mustValidateRow && !(validateFirstTable && j == 9))
								{
									HTKKFile.RemoveValidate(view, sectionRow, HTKKFile.ColumnLettersToIndex("D") - 1);
									// Column V is only ever cleared in this loop and is never
									// marked.
									HTKKFile.RemoveValidate(view, sectionRow, HTKKFile.ColumnLettersToIndex("V") - 1);
								}
								else
								{
									// Unlike the earlier checks, this one reads the displayed text
									// of the live sheet cell rather than RowsValues. A locked cell
									// is never flagged even when it is empty.
									if (string.IsNullOrEmpty(view.Cells[sectionRow, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !view.Cells[sectionRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
									{
										HTKKFile.SetNodeBackGroundPink(view, sectionRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_29")), 0);
										warningLevel = 2;
									}
									else
									{
										HTKKFile.RemoveValidate(view, sectionRow, HTKKFile.ColumnLettersToIndex("D") - 1);
									}
								}
								sectionRow++;
							}
						}
					}
				}
				// Level 2 means at least one error was found, giving a pink tab. Level 1 can only
				// come from the seed or from the totals helper and gives yellow. Anything else
				// gives white.
				if (warningLevel == 2)
				{
					winFpSpread.TabStrip[16].BackColor = Color.Pink;
				}
				else
				{
					if (warningLevel == 1)
					{
						winFpSpread.TabStrip[16].BackColor = Color.Yellow;
					}
					else
					{
						winFpSpread.TabStrip[16].BackColor = Color.White;
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged under this method's name. The tab colour is not updated,
				// and any marks already set before the failure stay on the sheet.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
