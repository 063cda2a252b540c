/*
 * Validates sheet 20 of a spreadsheet declaration. Failing cells are turned pink with a message,
 * passing cells have their marks removed, and the sheet's tab is coloured by the worst severity
 * found. Values come mostly from the HTKKCMCSheetInfo model, meaning its table rows and its static
 * cells looked up by path or position, and in a few places straight from spreadsheet cells. A
 * single severity value starts from the levelWarning entry for the sheet and is raised to 2 by any
 * failed rule. The shown code only reads levelWarning and never writes to it. Any exception is
 * logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
	public partial class Tndn03ViewNckt245
	{
		/// <summary>
		/// Checks section 1 rows, the tick group under table 0, and tables 1 to 11 (the last only
		/// when the ct1 static cell is not true), then sets the tab colour for sheet index 20.
		/// </summary>
		private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			// An exception anywhere below stops the remaining checks: marks already applied stay
			// on the sheet and the tab colour at the end is not updated.
			try
			{
				//==========================================================================================
				// PL 3-1
				//==========================================================================================
				int plCount = 20;
				// check isExit
				if (winFpSpread.Sheets[plCount] == null || !winFpSpread.Sheets[plCount].Visible) return;

				int levelg = 0;
				// When the dictionary has no entry for index 20, TryGetValue leaves levelg at 0.
				// Rules below only ever assign 2, except the call to CheckTongCot6MucIVP1P3_ND132,
				// so a prior level of 1 still gives a yellow tab if nothing here fails.
				levelWarning.TryGetValue(plCount, out levelg);

				SheetView sheetG = winFpSpread.Sheets[plCount];
				// The spreadsheet sheet and the model sheet are taken at the same index, so rows
				// and cells in one are assumed to line up with the other.
				HTKKCMCSheetInfo synevelSheetg = ToKhaiInfo.SheetInfos[plCount];

				int sheetg1RowCount = synevelSheetg.Tables[0].RowsValues.Count;
				// Running row counts, each adding the next table's count minus one. Example:
				// tables of 3, 2 and 4 rows give 3, then 3 + 2 - 1 = 4, then 4 + 4 - 1 = 7.
				int sheetg2RowCount = synevelSheetg.Tables[0].RowsValues.Count + synevelSheetg.Tables[1].RowsValues.Count - 1;
				int sheetg3RowCount = sheetg2RowCount + synevelSheetg.Tables[2].RowsValues.Count - 1;
				int sheetg4RowCount = sheetg3RowCount + synevelSheetg.Tables[3].RowsValues.Count - 1;
				int sheetg5RowCount = sheetg4RowCount + synevelSheetg.Tables[4].RowsValues.Count - 1;
				int sheetg6RowCount = sheetg5RowCount + synevelSheetg.Tables[5].RowsValues.Count - 1;
				int sheetg7RowCount = sheetg6RowCount + synevelSheetg.Tables[6].RowsValues.Count - 1;
				int sheetg8RowCount = sheetg7RowCount + synevelSheetg.Tables[7].RowsValues.Count - 1;
				int sheetg9RowCount = sheetg8RowCount + synevelSheetg.Tables[8].RowsValues.Count - 1;
				int sheetg10RowCount = sheetg9RowCount + synevelSheetg.Tables[9].RowsValues.Count - 1;
				int sheetg11RowCount = sheetg10RowCount + synevelSheetg.Tables[10].RowsValues.Count - 1;
				int sheetg12RowCount = sheetg11RowCount + synevelSheetg.Tables[11].RowsValues.Count - 1;

				if (sheetG.Visible)
				{
					// Muc 1
					HTKKCMCTableInfo t1g = synevelSheetg.Tables[0];
					// The template start row minus 1 gives the sheet row index of table row 0, so
					// table row i sits at minRow1g + i. Column letters get the same -1 throughout.
					int minRow1g = t1g.Location.DataLocationTemplateRowStart - 1;
					for (int i = 0; i < t1g.RowsValues.Count; i++)
					{
						// Row values used here: 0 is shown in D, 1 in I, 2 in O, 3 to 13 in U to
						// AE, and 14 is required whenever value 1 is filled.
						string[] row1 = t1g.RowsValues[i].RowValue.ToArray();
						if (string.IsNullOrEmpty(row1[0]))
						{
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("D") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							levelg = 2;
						}
						else sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("D") - 1);
						// O is checked for presence before I, so when value 2 is filled the
						// tax-code check further down may overwrite the clear done here.
						if (string.IsNullOrEmpty(row1[2]))
						{
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("O") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							levelg = 2;
						}
						else sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("O") - 1);
						if (string.IsNullOrEmpty(row1[1]))
						{
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("I") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							levelg = 2;
						}
						else
						{
							if (string.IsNullOrEmpty(row1[14])) { sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("I") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_122"))); levelg = 2; }
							else sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("I") - 1);

							// Exact string match. Only rows whose value 1 equals this text get
							// value 2 passed through CheckMaSoThue; other rows keep just the
							// presence check on O.
							if (row1[1] == "Việt Nam")
							{
								if (!string.IsNullOrEmpty(row1[2]))
								{
									if (!ValidateBase.CheckMaSoThue(row1[2]))
									{
										sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("O") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_30")));
										levelg = 2;
									}
									else sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("O") - 1);
								}
							}
						}


						// At least one of the eleven values 3 to 13 must convert to true. If none
						// does, all eleven matching columns U to AE are marked together; if any
						// does, all eleven are cleared.
						if (!(ConvertHelpers.ConvertToBool(row1[3])
							|| ConvertHelpers.ConvertToBool(row1[4])
							|| ConvertHelpers.ConvertToBool(row1[5])
							|| ConvertHelpers.ConvertToBool(row1[6])
							|| ConvertHelpers.ConvertToBool(row1[7])
							|| ConvertHelpers.ConvertToBool(row1[8])
							|| ConvertHelpers.ConvertToBool(row1[9])
							|| ConvertHelpers.ConvertToBool(row1[10])
							|| ConvertHelpers.ConvertToBool(row1[11])
							|| ConvertHelpers.ConvertToBool(row1[12])
							|| ConvertHelpers.ConvertToBool(row1[13])))
						{
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("U") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("V") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("W") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("X") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("Y") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("Z") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("AA") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("AB") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("AC") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("AD") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(minRow1g + i, HTKKFile.ColumnLettersToIndex("AE") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							levelg = 2;
						}
						else
						{
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("U") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("V") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("W") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("X") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("Y") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("Z") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("AA") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("AB") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("AC") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("AD") - 1);
							sheetG.RemoveValidate(minRow1g + i, HTKKFile.ColumnLettersToIndex("AE") - 1);
						}
					}
					// Read from the spreadsheet, not the model. The row is offset by table 0's row
					// count because the tick cells below it move down as that table grows.
					// Example: 2 rows means row 44 is checked, then rows 45 to 47.
					if (ConvertHelpers.ConvertToBool(sheetG.Cells[42 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
					{
						// When the first tick in column N is set, at least one of the three below
						// it must also be set; otherwise all three are marked. When it is not set,
						// all three are cleared.
						if (ConvertHelpers.ConvertToBool(sheetG.Cells[43 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value)
							|| ConvertHelpers.ConvertToBool(sheetG.Cells[44 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value)
							|| ConvertHelpers.ConvertToBool(sheetG.Cells[45 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
						{
							sheetG.RemoveValidate(43 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
							sheetG.RemoveValidate(44 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
							sheetG.RemoveValidate(45 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
						}
						else
						{
							sheetG.SetNodeBackGroundPink(43 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(44 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							sheetG.SetNodeBackGroundPink(45 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29")));
							levelg = 2;
						}
					}
					else
					{
						sheetG.RemoveValidate(43 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
						sheetG.RemoveValidate(44 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
						sheetG.RemoveValidate(45 + t1g.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
					}


					//Thông tin về giao dịch liên kết
					HTKKCMCCellInfo chkIVg1 = ToKhaiInfo.SheetInfos[plCount].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
					HTKKCMCCellInfo chkIVg2a = ToKhaiInfo.SheetInfos[plCount].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
					HTKKCMCCellInfo chkIVg2c = ToKhaiInfo.SheetInfos[plCount].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));
					// Tables 1 to 11 and the section IV static cells are checked only when ct1 is
					// not true. When it is true, none of their marks are set or cleared here, so
					// marks from an earlier run remain.
					if (!ConvertHelpers.ConvertToBool(chkIVg1.Value))
					{
						// Table indexes 1 to 8 share the same per-row rules.
						for (int iSheet = 1; iSheet < 9; iSheet++)
						{
							int rowtg = synevelSheetg.Tables[iSheet].Location.DataLocationTemplateRowStart - 1;
							while (rowtg < synevelSheetg.Tables[iSheet].Location.DataLocationTemplateRowStart - 1 + synevelSheetg.Tables[iSheet].RowsValues.Count)
							{
								// rowtg minus (start - 1) gives the 0-based row position in the
								// table. Example: start 50 means sheet row 49 reads RowsValues[0].
								string[] rowii8 = synevelSheetg.Tables[iSheet].RowsValues[rowtg - synevelSheetg.Tables[iSheet].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
								bool checkii8 = GeneralFunctions.HaveToValidateRow(synevelSheetg.Tables[iSheet].RowsInfo, rowii8);
								// A row that HaveToValidateRow rejects has M, Y, N, AB and AG to AJ
								// cleared.
								if (!checkii8)
								{
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("M") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("Y") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("N") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AB") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AG") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AH") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AI") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AJ") - 1);
								}
								else
								{
									//11
									if (ConvertHelpers.ConvertToDouble(rowii8[3]) < 0) { sheetG.SetNodeBackGroundPink(rowtg, HTKKFile.ColumnLettersToIndex("M") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_117"))); levelg = 2; }
									else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("M") - 1);

									//18
									if (ConvertHelpers.ConvertToDouble(rowii8[7]) > 0) { sheetG.SetNodeBackGroundPink(rowtg, HTKKFile.ColumnLettersToIndex("Y") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_118"))); levelg = 2; }
									else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("Y") - 1);

									// 5
									if (ConvertHelpers.ConvertToDouble(rowii8[1]) > 0 && ConvertHelpers.IsNullOrEmpty(rowii8[4], ""))
									{
										// N is marked only when value 1 is positive, value 4 is
										// empty, and neither ct2a nor ct2c is true. A missing or
										// unconvertible tick counts as false.
										if (!ConvertHelpers.ToBoolOrDefault(chkIVg2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(chkIVg2c.Value, false)) { sheetG.SetNodeBackGroundPink(rowtg, HTKKFile.ColumnLettersToIndex("N") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88"))); levelg = 2; }
										else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("N") - 1);
									}
									else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("N") - 1);

									// 6
									if (ConvertHelpers.ConvertToDouble(rowii8[5]) > 0 && ConvertHelpers.IsNullOrEmpty(rowii8[8], ""))
									{
										// Same rule as for N, applied to AB with value 5 as the
										// amount and value 8 as the field that must not be empty.
										if (!ConvertHelpers.ToBoolOrDefault(chkIVg2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(chkIVg2c.Value, false)) { sheetG.SetNodeBackGroundPink(rowtg, HTKKFile.ColumnLettersToIndex("AB") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88"))); levelg = 2; }
										else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AB") - 1);
									}
									else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("AB") - 1);
								}
								// The loop runs exactly RowsValues.Count times per table, since
								// rowtg starts at the first data row.
								rowtg++;
							}
						}
						// These three flags are read by position in StaticCells, not by path, so
						// they depend on the order of that list. They control the IV_1 totals
						// check, the co/khong group, and forced checking of table 9.
						bool ck41t = ConvertHelpers.ToBoolOrDefault(synevelSheetg.StaticCells[3].Value, false);
						bool ck42t = ConvertHelpers.ToBoolOrDefault(synevelSheetg.StaticCells[4].Value, false);
						bool ck43t = ConvertHelpers.ToBoolOrDefault(synevelSheetg.StaticCells[5].Value, false);
						HTKKCMCCellInfo ck41 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
						HTKKCMCCellInfo ck43 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));

						HTKKCMCCellInfo ck44 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
						HTKKCMCCellInfo ck45 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
						HTKKCMCCellInfo ck46 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
						HTKKCMCCellInfo ck47 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
						HTKKCMCCellInfo ck48 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
						HTKKCMCCellInfo ck49 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

						// The Dong_2 cell is always cleared first. The totals check called below
						// may mark it again.
						sheetG.RemoveValidate(ck43.CellTemplate.RowIndex - 1, ck43.CellTemplate.ColIndex - 1, true);

						if (ck41t)
						{
							// The return value replaces levelg outright, so whatever level that
							// method returns is the one the tab colour uses.
							levelg = CheckTongCot6MucIVP1P3_ND132(levelg, sheetG, synevelSheetg);
						}
						else
						{
							// With the first flag off, every IV_1 and IV_3 ct06 cell looked up
							// above is cleared, so stale marks from an earlier run disappear.
							sheetG.RemoveValidate(ck41.CellTemplate.RowIndex - 1, ck41.CellTemplate.ColIndex - 1, true);

							sheetG.RemoveValidate(ck44.CellTemplate.RowIndex - 1, ck44.CellTemplate.ColIndex - 1, true);
							sheetG.RemoveValidate(ck45.CellTemplate.RowIndex - 1, ck45.CellTemplate.ColIndex - 1, true);
							sheetG.RemoveValidate(ck46.CellTemplate.RowIndex - 1, ck46.CellTemplate.ColIndex - 1, true);
							sheetG.RemoveValidate(ck47.CellTemplate.RowIndex - 1, ck47.CellTemplate.ColIndex - 1, true);
							sheetG.RemoveValidate(ck48.CellTemplate.RowIndex - 1, ck48.CellTemplate.ColIndex - 1, true);
							sheetG.RemoveValidate(ck49.CellTemplate.RowIndex - 1, ck49.CellTemplate.ColIndex - 1, true);
						}

						if (ck42t)
						{
							HTKKCMCCellInfo ck52 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"));
							HTKKCMCCellInfo ck53 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"));
							HTKKCMCCellInfo ck54 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"));
							HTKKCMCCellInfo ck55 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"));
							HTKKCMCCellInfo ck56 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"));
							HTKKCMCCellInfo ck57 = synevelSheetg.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"));
							// The six co/khong cells must not all be unticked. If all six are
							// false, every one is marked with E_88. One tick clears all six. When
							// the second flag is off, these cells are left as they are.
							if (!ConvertHelpers.ToBoolOrDefault(ck52.Value, false) && !ConvertHelpers.ToBoolOrDefault(ck53.Value, false)
								&& !ConvertHelpers.ToBoolOrDefault(ck54.Value, false) && !ConvertHelpers.ToBoolOrDefault(ck55.Value, false)
								&& !ConvertHelpers.ToBoolOrDefault(ck56.Value, false) && !ConvertHelpers.ToBoolOrDefault(ck57.Value, false))
							{
								sheetG.SetNodeBackGroundPink(ck52.CellTemplate.RowIndex - 1, ck52.CellTemplate.ColIndex - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
								sheetG.SetNodeBackGroundPink(ck53.CellTemplate.RowIndex - 1, ck53.CellTemplate.ColIndex - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
								sheetG.SetNodeBackGroundPink(ck54.CellTemplate.RowIndex - 1, ck54.CellTemplate.ColIndex - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
								sheetG.SetNodeBackGroundPink(ck55.CellTemplate.RowIndex - 1, ck55.CellTemplate.ColIndex - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
								sheetG.SetNodeBackGroundPink(ck56.CellTemplate.RowIndex - 1, ck56.CellTemplate.ColIndex - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
								sheetG.SetNodeBackGroundPink(ck57.CellTemplate.RowIndex - 1, ck57.CellTemplate.ColIndex - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
								levelg = 2;
							}
							else
							{
								sheetG.RemoveValidate(ck52.CellTemplate.RowIndex - 1, ck52.CellTemplate.ColIndex - 1, true);
								sheetG.RemoveValidate(ck53.CellTemplate.RowIndex - 1, ck53.CellTemplate.ColIndex - 1, true);
								sheetG.RemoveValidate(ck54.CellTemplate.RowIndex - 1, ck54.CellTemplate.ColIndex - 1, true);
								sheetG.RemoveValidate(ck55.CellTemplate.RowIndex - 1, ck55.CellTemplate.ColIndex - 1, true);
								sheetG.RemoveValidate(ck56.CellTemplate.RowIndex - 1, ck56.CellTemplate.ColIndex - 1, true);
								sheetG.RemoveValidate(ck57.CellTemplate.RowIndex - 1, ck57.CellTemplate.ColIndex - 1, true);
							}
						}
						// Table indexes 9 to 11 only require column D. Column V is cleared for
						// rejected rows but never marked here.
						for (int iSheet = 9; iSheet < 12; iSheet++)
						{
							int rowtg = synevelSheetg.Tables[iSheet].Location.DataLocationTemplateRowStart - 1;
							while (rowtg < synevelSheetg.Tables[iSheet].Location.DataLocationTemplateRowStart - 1 + synevelSheetg.Tables[iSheet].RowsValues.Count)
							{
								string[] rowii8 = synevelSheetg.Tables[iSheet].RowsValues[rowtg - synevelSheetg.Tables[iSheet].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
								bool checkii8 = GeneralFunctions.HaveToValidateRow(synevelSheetg.Tables[iSheet].RowsInfo, rowii8);
								// A row is checked when HaveToValidateRow accepts it. Rows of
								// table 9 are always checked when the third flag is true.
								if (!checkii8 && !(ck43t && iSheet == 9))
								{
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("D") - 1);
									sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("V") - 1);
								}
								else
								{
									// D is read from the spreadsheet cell's Text, not from the
									// model. A locked cell is never marked, even when empty.
									if (string.IsNullOrEmpty(sheetG.Cells[rowtg, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !sheetG.Cells[rowtg, HTKKFile.ColumnLettersToIndex("D") - 1].Locked) { sheetG.SetNodeBackGroundPink(rowtg, HTKKFile.ColumnLettersToIndex("D") - 1, sheetG.GetMessage(GeneralFunctions.ArrayCellId("E_29"))); levelg = 2; }
									else sheetG.RemoveValidate(rowtg, HTKKFile.ColumnLettersToIndex("D") - 1);
								}
								rowtg++;
							}
						}

					}
					// Severity 2 gives a pink tab, 1 yellow, and anything else white.
					if (levelg == 2) winFpSpread.TabStrip[plCount].BackColor = System.Drawing.Color.Pink;
					else if (levelg == 1) winFpSpread.TabStrip[plCount].BackColor = System.Drawing.Color.Yellow;
					else winFpSpread.TabStrip[plCount].BackColor = System.Drawing.Color.White;
				}
			}
			catch (Exception ex)
			{
				// The failure is logged under this method's name and not rethrown, so the caller
				// continues as if the check had finished.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
