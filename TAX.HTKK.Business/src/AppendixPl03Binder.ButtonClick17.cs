/*
 * Responds to a click on one appendix sheet of a FarPoint spread by keeping groups of boolean flag
 * cells consistent and then locking, unlocking, zeroing or re-formulating the rows those flags
 * govern. Every row is a fixed 0-based template row plus a running offset built from the row
 * counts of the sheet's dynamic tables, so the rules hold however many table rows exist. The
 * handler first settles the flags in rows 37 to 45 (after len_gdlk1), then rebuilds the section
 * III and IV cells that depend on them, and finally handles three pairs of mutually exclusive
 * flags and the N column each pair controls. All edits run between SuspendLayout and ResumeLayout,
 * and any exception is logged rather than passed to the caller.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
		/// <summary>
		/// Receives the 0-based row and column of the clicked cell. Each block below compares that
		/// position with its own target cell, so one click can trigger several blocks, and they run
		/// strictly in source order; later blocks read values that earlier blocks have just
		/// written.
		/// </summary>
		public void ButtonClick_17(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			// Anything thrown inside, such as a failed lookup or an out-of-range index, is handled
			// by the catch below, and the finally block resumes layout either way.
			try
			{
				// This one sheet index selects both the visible sheet and its sheet info, so the
				// table locations read from the info describe rows of the same sheet that is
				// edited.
				int PL03_01 = idxPL03_01GDLK_ND132;
				// Layout is suspended so the many cell edits below are laid out once; ResumeLayout
				// in the finally block is its partner.
				winFpSpread.SuspendLayout();
				SheetView objSV_KHBS = winFpSpread.Sheets[PL03_01];
				HTKKCMCSheetInfo PL0301Info = ToKhaiInfo.SheetInfos[PL03_01];
				// len_gdlk1 is the full row count of table 0, and each later offset adds the next
				// table's count minus one. Example: tables 0, 1 and 2 holding 3, 2 and 1 rows give
				// len_gdlk1 = 3, len_gdlk2 = 3 + 2 - 1 = 4 and len_gdlk3 = 4 + 1 - 1 = 4, so a
				// table of one row shifts nothing after it.
				int len_gdlk1 = PL0301Info.Tables[0].RowsValues.Count;
				int len_gdlk2 = len_gdlk1 + PL0301Info.Tables[1].RowsValues.Count - 1;
				int len_gdlk3 = len_gdlk2 + PL0301Info.Tables[2].RowsValues.Count - 1;
				int len_muc3 = len_gdlk3 + PL0301Info.Tables[3].RowsValues.Count - 1;
				int len_gdlk4 = len_muc3 + PL0301Info.Tables[4].RowsValues.Count - 1;
				int len_gdlk5 = len_gdlk4 + PL0301Info.Tables[5].RowsValues.Count - 1;
				// len_gdlk7 is built from table 6, so the suffix of an offset name does not match
				// its table index; go by the index used in each line.
				int len_gdlk7 = len_gdlk5 + PL0301Info.Tables[6].RowsValues.Count - 1;
				int len_gdlk8 = len_gdlk7 + PL0301Info.Tables[7].RowsValues.Count - 1;
				// Rows below are placed only with len_gdlk1, len_gdlk9 (through table 8),
				// len_gdlk10 (through table 9) and len_gdlk11 (through table 10).
				int len_gdlk9 = len_gdlk8 + PL0301Info.Tables[8].RowsValues.Count - 1;
				int len_gdlk10 = len_gdlk9 + PL0301Info.Tables[9].RowsValues.Count - 1;
				int len_gdlk11 = len_gdlk10 + PL0301Info.Tables[10].RowsValues.Count - 1;
				int len_gdlk12 = len_gdlk11 + PL0301Info.Tables[11].RowsValues.Count - 1;

				// A click on N_40 copies its current value into the cell one row above in the same
				// column, so both rows hold the same flag after this block.
				if (idxRow == 38 + len_gdlk1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
				{
					bool isN40 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
					objSV_KHBS.Cells[37 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = isN40;
				}
				// A click on any of rows 40 to 45 in N_44's column recomputes N_41 as the OR of
				// N_42 to N_47, each read from its own row and named column. When all six are
				// false the else branch writes isN47, which is false at that point, so N_41 ends
				// false. Example: only N_45 true gives N_41 = true.
				if ((idxRow == 42 + len_gdlk1 || idxRow == 41 + len_gdlk1 || idxRow == 40 + len_gdlk1 || idxRow == 43 + len_gdlk1 || idxRow == 44 + len_gdlk1 || idxRow == 45 + len_gdlk1)
					&& idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
				{
					bool isN42 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
					bool isN43 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
					bool isN44 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
					bool isN45 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[43 + len_gdlk1, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
					bool isN46 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[44 + len_gdlk1, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
					bool isN47 = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[45 + len_gdlk1, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
					if (isN42 || isN43 || isN44 || isN45 || isN46 || isN47)
						objSV_KHBS.Cells[39 + len_gdlk1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = true;
					else
						objSV_KHBS.Cells[39 + len_gdlk1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = isN47;
				}

				// The row toggle runs before the clearing block below, so at this moment N_40
				// holds its new value but N_41 to N_47 still hold their old ones.
				if (idxRow == 38 + len_gdlk1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
				{
					ToggleSectionIIIIVRows(38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0], objSV_KHBS, len_gdlk1);

				}
				// Setting N_40 clears N_41 to N_47, so N_40 and that group are never true
				// together; clearing N_40 leaves the group unchanged.
				if (idxRow == 38 + len_gdlk1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
				{
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
					{
						objSV_KHBS.Cells[39 + len_gdlk1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
						objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
						objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
						objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
						objSV_KHBS.Cells[43 + len_gdlk1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
						objSV_KHBS.Cells[44 + len_gdlk1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
						objSV_KHBS.Cells[45 + len_gdlk1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
					}
				}

				// Setting N_42 clears N_39, N_40 and N_43 to N_47, then calls the row toggle after
				// N_40 has already been written false. Clearing N_42 changes nothing in this
				// block.
				if (idxRow == 40 + len_gdlk1 && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
				{
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						objSV_KHBS.Cells[37 + len_gdlk1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
						objSV_KHBS.Cells[38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
						objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
						objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
						objSV_KHBS.Cells[43 + len_gdlk1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
						objSV_KHBS.Cells[44 + len_gdlk1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
						objSV_KHBS.Cells[45 + len_gdlk1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
						ToggleSectionIIIIVRows(38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0], objSV_KHBS, len_gdlk1);
					}
				}

				// N_43 follows the same rule as N_42: when set it clears N_39, N_40, N_42 and N_44
				// to N_47 before calling the row toggle.
				if (idxRow == 41 + len_gdlk1 && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
				{
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
					{
						objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
						objSV_KHBS.Cells[37 + len_gdlk1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
						objSV_KHBS.Cells[38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
						objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
						objSV_KHBS.Cells[43 + len_gdlk1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
						objSV_KHBS.Cells[44 + len_gdlk1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
						objSV_KHBS.Cells[45 + len_gdlk1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
						ToggleSectionIIIIVRows(38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0], objSV_KHBS, len_gdlk1);
					}
				}

				// N_44 acts as parent of N_45 to N_47. Setting it clears only N_39, N_40, N_42 and
				// N_43, keeping sub-flags already set. Clearing it clears N_45 to N_47 and
				// recomputes N_41 from N_42 and N_43 alone, which overwrites the value the summary
				// block above computed before the sub-flags were cleared.
				if (idxRow == 42 + len_gdlk1 && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
				{
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
					{
						objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
						objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
						objSV_KHBS.Cells[37 + len_gdlk1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
						objSV_KHBS.Cells[38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
						ToggleSectionIIIIVRows(38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0], objSV_KHBS, len_gdlk1);
					}
					else
					{
						// Order matters: the three sub-flags are cleared first so that N_41 below
						// reflects only the flags still allowed to be set.
						objSV_KHBS.Cells[43 + len_gdlk1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
						objSV_KHBS.Cells[44 + len_gdlk1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
						objSV_KHBS.Cells[45 + len_gdlk1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
						objSV_KHBS.Cells[39 + len_gdlk1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
							|| ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
					}
				}

				// If any of N_45 to N_47 is true after a click on rows 43 to 45, N_44 is forced
				// true and N_39, N_40, N_42 and N_43 are cleared, so a sub-flag never stands
				// without its parent. With all three false nothing is changed and N_44 keeps its
				// value.
				if ((idxRow == 43 + len_gdlk1 || idxRow == 44 + len_gdlk1 || idxRow == 45 + len_gdlk1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
				{
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[43 + len_gdlk1, GeneralFunctions.ArrayCellId("N_45")[0]].Value) ||
						ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[44 + len_gdlk1, GeneralFunctions.ArrayCellId("N_46")[0]].Value) ||
						ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[45 + len_gdlk1, GeneralFunctions.ArrayCellId("N_47")[0]].Value)
						)
					{
						objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
						objSV_KHBS.Cells[41 + len_gdlk1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
						objSV_KHBS.Cells[37 + len_gdlk1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
						objSV_KHBS.Cells[38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
						objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
						ToggleSectionIIIIVRows(38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0], objSV_KHBS, len_gdlk1);
					}
				}

				#region XoaDlieu
				// Runs for any click on rows 38 to 45 in N_44's column, after the flags above are
				// settled. ClearSectionIIIIVData runs first; then the if branch rebuilds the
				// sections when N_42 (row 40) or the row-42 cell in N_42's column is true, and the
				// else branch restores the default editable layout otherwise.
				if (idxRow >= (38 + len_gdlk1) && idxRow <= (45 + len_gdlk1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
				{
					ClearSectionIIIIVData(38 + len_gdlk1, GeneralFunctions.ArrayCellId("N_40")[0], objSV_KHBS, len_gdlk1, ToKhaiInfo);
					//mục 5
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
						|| ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						// The two static cells are found by exact path, and their template
						// RowIndex values go straight into A1-style formulas. Example: RowIndex
						// values 55 and 56 give the AG cell of row 60 after len_gdlk1 the formula
						// "AG55+AG56". Both branches set these four formulas identically.
						HTKKCMCCellInfo StaticCell1 = PL0301Info.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
						HTKKCMCCellInfo StaticCell2 = PL0301Info.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
						// ColumnLettersToIndex minus one is used as the sheet's 0-based column
						// index; every lettered column in this method goes through the same
						// conversion.
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));

						//mụccIII2
						for (int k = 1; k < 9; k++)
						{
							// Walks the data rows of tables 1 to 8: DataLocationTemplateRowStart
							// minus one is the first 0-based sheet row and the loop covers
							// RowsValues.Count rows. This branch locks J, N, V and AB and removes
							// the M, Y and AF formulas while H, R and AG to AK stay open; the else
							// branch reopens those columns and writes the formulas back.
							for (int i = PL0301Info.Tables[k].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[k].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[k].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
							}
						}
						// Only a click on row 40 itself, with N_42 set, rebuilds section III.2
						// here. In rows 106 to 122 after len_gdlk9, except 109 and 111, M, N and R
						// lose their formulas and are locked.
						if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + len_gdlk1)
						{
							for (int i = 106 + len_gdlk9; i < 123 + len_gdlk9; i++)
							{
								if (i == 109 + len_gdlk9 || i == 111 + len_gdlk9)
									continue;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							}

							// V in rows 106 to 131 becomes a plain input: its formula is removed
							// and it is unlocked, which also drops the difference and AN formulas
							// the else branch writes into some of these rows.
							for (int i = 106 + len_gdlk9; i < 132 + len_gdlk9; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
							// Every table 9 data row has D emptied and D, M, N, R and V zeroed or
							// cleared and locked, so nothing can be typed into that table while
							// this state holds.
							for (int i = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[9].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
						}

						// With N_44 set and the click on rows 42 to 45, the same columns are
						// locked in rows 106 to 122, but rows 109 and 111 are included this time.
						if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_44")[0]].Value)
							&& (idxRow == 42 + len_gdlk1 || idxRow == 43 + len_gdlk1 || idxRow == 44 + len_gdlk1 || idxRow == 45 + len_gdlk1))
						{
							for (int i = 106 + len_gdlk9; i < 123 + len_gdlk9; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							}
							for (int i = 106 + len_gdlk9; i < 132 + len_gdlk9; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
							// Unlike the N_42 case, table 9 keeps D and V open and does not reset
							// V or D; only M, N and R are zeroed and locked.
							for (int i = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[9].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
						}

						//mụcIV2
						if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + len_gdlk1))
						{
							// Section IV.2 under N_42, again only for a click on row 40: rows 220
							// to 233 after len_gdlk11, skipping 224, 225, 226 and 233, have M, R
							// and N zeroed and locked.
							for (int i = 220 + len_gdlk11; i < 234 + len_gdlk11; i++)
							{
								if (i == 224 + len_gdlk11 || i == 225 + len_gdlk11 || i == 226 + len_gdlk11 || i == 233 + len_gdlk11)
									continue;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}

							// V in rows 175 to 233 loses its formula and becomes editable,
							// replacing the locked AN references the reset paths put in some of
							// these rows.
							for (int i = 175 + len_gdlk11; i < 234 + len_gdlk11; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
							// Table 11 rows have D emptied and M, N and R zeroed, all locked.
							for (int i = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[11].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							}
						}
						// This test ignores the clicked row. Inside this branch N_42 being false
						// means the branch was entered through the row-42 cell alone, and then
						// section IV.2 is reset to its editable layout: M, N and R zeroed and
						// unlocked in the usual rows.
						if (!ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
						{
							for (int i = 220 + len_gdlk11; i < 234 + len_gdlk11; i++)
							{
								if (i == 224 + len_gdlk11 || i == 225 + len_gdlk11 || i == 226 + len_gdlk11 || i == 233 + len_gdlk11)
									continue;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							}

							for (int i = 175 + len_gdlk11; i < 234 + len_gdlk11; i++)
							{
								// Eleven listed rows between 175 and 233 get a locked V formula
								// pointing at column AN of the same row; i + 1 turns the 0-based
								// index into the A1 row, so i = 175 with a zero offset gives
								// "AN176". Rows not listed keep whatever V already had.
								if (i == 175 + len_gdlk11 || i == 176 + len_gdlk11 || i == 190 + len_gdlk11 || i == 191 + len_gdlk11 || i == 206 + len_gdlk11
									|| i == 211 + len_gdlk11 || i == 219 + len_gdlk11 || i == 225 + len_gdlk11 || i == 226 + len_gdlk11 || i == 227 + len_gdlk11 || i == 233 + len_gdlk11)
								{
									objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
									objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
								}
							}
							// Table 11 reopens D, M and N for input while R is zeroed and stays
							// locked.
							for (int i = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[11].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							}

						}
					}
					else
					{
						// Neither N_42 nor the row-42 cell is set. Row 59 after len_gdlk1 gets H
						// and R unlocked, and every section below is returned to its editable,
						// formula-driven layout.
						objSV_KHBS.Cells[59 + len_gdlk1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
						objSV_KHBS.Cells[59 + len_gdlk1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

						//mục 5
						HTKKCMCCellInfo StaticCell1 = PL0301Info.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
						// Same static-cell sum formulas as in the if branch, so row 60 totals the
						// two static rows whichever branch ran.
						HTKKCMCCellInfo StaticCell2 = PL0301Info.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));
						objSV_KHBS.Cells[60 + len_gdlk1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}",
							ConvertHelpers.ToStringOrDefault(StaticCell1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(StaticCell2.CellTemplate.RowIndex));

						//mục 6
						for (int k = 1; k < 9; k++)
						{
							// Tables 1 to 8 regain editable H, J, N, R, V and AB and their per-row
							// formulas M = J - H, Y = V - R and AF = ABS(M) + ABS(Y). The formula
							// row is i + 1, so 0-based row 20 gets "J21-H21", "V21-R21" and
							// "ABS(M21)+ABS(Y21)".
							for (int i = PL0301Info.Tables[k].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[k].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[k].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (i + 1).ToString());
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (i + 1).ToString());
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (i + 1).ToString());
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
							}
						}


						// Rows 106 to 113 after len_gdlk9, except 109 and 111, reopen M, N and R;
						// this range stops at 113 while the if branch locked up to 122.
						for (int i = 106 + len_gdlk9; i < 114 + len_gdlk9; i++)
						{
							if (i == 109 + len_gdlk9 || i == 111 + len_gdlk9)
								continue;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
						}

						// V in rows 106 to 113 is rebuilt and locked. i is 0-based while formulas
						// use A1 rows, so with a zero offset row 109 gets "V107-V109" and row 111
						// gets "V110-V111". Every other row sums its own inputs, e.g. i = 106
						// gives "M107+N107+R107".
						for (int i = 106 + len_gdlk9; i < 114 + len_gdlk9; i++)
						{
							if (i == 109 + len_gdlk9)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if (i == 111 + len_gdlk9)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
						}

						// Of rows 121 to 132, only 121 to 125 and 131 receive the locked AN
						// reference; the rest of the range is left untouched.
						for (int i = 121 + len_gdlk9; i < 133 + len_gdlk9; i++)
						{
							if (i == 121 + len_gdlk9 || i == 122 + len_gdlk9 || i == 123 + len_gdlk9 || i == 124 + len_gdlk9 || i == 125 + len_gdlk9 || i == 131 + len_gdlk9)
							{

								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
						}
						// Table 9 reopens D, M and N, while R and V are zeroed and locked.
						for (int i = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[9].RowsValues.Count; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}

						//mucIV2
						for (int i = 220 + len_gdlk11; i < 234 + len_gdlk11; i++)
						{
							// Rows 224, 225, 226 and 233 are skipped, as in every other pass over
							// rows 220 to 233 in this method.
							if (i == 224 + len_gdlk11 || i == 225 + len_gdlk11 || i == 226 + len_gdlk11 || i == 233 + len_gdlk11)
								continue;
							// M, N and R are zeroed and unlocked, the same reset as the path where
							// only the row-42 cell is set.
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
						}

						// Same eleven AN-referencing V rows as the reset above, so both reset
						// paths leave section IV.2 with identical formulas.
						for (int i = 175 + len_gdlk11; i < 234 + len_gdlk11; i++)
						{
							if (i == 175 + len_gdlk11 || i == 176 + len_gdlk11 || i == 190 + len_gdlk11 || i == 191 + len_gdlk11 || i == 206 + len_gdlk11
								|| i == 211 + len_gdlk11 || i == 219 + len_gdlk11 || i == 225 + len_gdlk11 || i == 226 + len_gdlk11 || i == 227 + len_gdlk11 || i == 233 + len_gdlk11)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
						}
						// Table 11 here also empties D and zeroes M and N before unlocking them,
						// where the earlier reset only unlocked; R is zeroed and locked in both.
						for (int i = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[11].RowsValues.Count; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
					}
				}

				#endregion 5, 6

				#region Muc 7

				// Three flag pairs: X_102/U_102 on row 100 after len_gdlk9, X_141/U_141 on row 139
				// after len_gdlk10 and X_171/U_171 on row 169 after len_gdlk11. Setting one flag
				// of a pair clears the other; clearing a flag leaves its partner unchanged.
				// ToBoolOrDefault is given false as its default.
				if (idxRow == (100 + len_gdlk9) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
				{
					if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
							objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
					}
					if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
							objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
					}
				}
				if (idxRow == (139 + len_gdlk10) && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
				{
					if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[139 + len_gdlk10, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false))
							objSV_KHBS.Cells[139 + len_gdlk10, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
					}
					if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[139 + len_gdlk10, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false))
							objSV_KHBS.Cells[139 + len_gdlk10, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
					}
				}
				if (idxRow == (169 + len_gdlk11) && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
				{
					if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[169 + len_gdlk11, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false))
							objSV_KHBS.Cells[169 + len_gdlk11, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
					}
					if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[169 + len_gdlk11, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false))
							objSV_KHBS.Cells[169 + len_gdlk11, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
					}
				}
				// The X_102/U_102 exclusion runs again with the same result, so the pair is
				// settled before X_102 decides how column N of section III.2 behaves.
				if (idxRow == (100 + len_gdlk9) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
				{
					if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
							objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
					}
					if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
					{
						if (ConvertHelpers.ToBoolOrDefault(objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
							objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
					}
					//PhanMucIV2
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[100 + len_gdlk9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
					{
						// With X_102 set, N is zeroed and locked in rows 106 to 113 except 109 and
						// 111, in rows 126 to 131 and in every table 9 row.
						for (int i = 106 + len_gdlk9; i < 114 + len_gdlk9; i++)
						{
							if (i == 109 + len_gdlk9 || i == 111 + len_gdlk9)
								continue;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = 126 + len_gdlk9; i < 132 + len_gdlk9; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[9].RowsValues.Count; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{
						// With X_102 clear, N stays zeroed and locked while N_42 or the row-42
						// cell is set, so this pair cannot reopen N against those flags; rows 126
						// to 131 are not touched in that case.
						if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
						ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[42 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
						{
							for (int i = 106 + len_gdlk9; i < 114 + len_gdlk9; i++)
							{
								if (i == 109 + len_gdlk9 || i == 111 + len_gdlk9)
									continue;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
							for (int i = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[9].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
						}
						else
						{
							// No flag holds N closed, so it is unlocked in all three ranges and
							// keeps its current values.
							for (int i = 106 + len_gdlk9; i < 114 + len_gdlk9; i++)
							{
								if (i == 109 + len_gdlk9 || i == 111 + len_gdlk9)
									continue;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
							for (int i = 126 + len_gdlk9; i < 132 + len_gdlk9; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
							for (int i = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[9].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
						}
					}
				}
				// Only the X_141 value is read here, after the exclusion above has settled the
				// pair, and no N_42 test applies to this section.
				if (idxRow == (139 + len_gdlk10) && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
				{
					//PhanMucIV2
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[139 + len_gdlk10, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
					{
						// Rows 145 to 159 after len_gdlk10, skipping 147, 150 and 156, have N
						// zeroed and locked, and table 10 rows the same.
						for (int i = 145 + len_gdlk10; i < 160 + len_gdlk10; i++)
						{
							if (i == 147 + len_gdlk10 || i == 150 + len_gdlk10 || i == 156 + len_gdlk10)
								continue;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[10].RowsValues.Count; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{
						// Clearing X_141 only unlocks N in the same rows and table 10; values
						// entered before, or zeros written while it was set, remain.
						for (int i = 145 + len_gdlk10; i < 160 + len_gdlk10; i++)
						{
							if (i == 147 + len_gdlk10 || i == 150 + len_gdlk10 || i == 156 + len_gdlk10)
								continue;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}

						for (int i = PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[10].RowsValues.Count; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
					}
				}
				// X_171 controls N in section IV.2: rows 220 to 223 and 228 to 232, plus the table
				// 11 rows. Rows 224 to 227 and 233 are not changed.
				if (idxRow == (169 + len_gdlk11) && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
				{
					//PhanMucIV2
					if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[169 + len_gdlk11, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
					{
						// X_171 set: N is zeroed and locked in rows 220 to 223, 228 to 232 and
						// every table 11 row.
						for (int i = 220 + len_gdlk11; i < 224 + len_gdlk11; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = 228 + len_gdlk11; i < 233 + len_gdlk11; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[11].RowsValues.Count; i++)
						{
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{
						// X_171 clear but N_42 set keeps N locked; the fixed rows are zeroed
						// again, while table 11 rows are only locked and keep their N values.
						if (ConvertHelpers.ConvertToBool(objSV_KHBS.Cells[40 + len_gdlk1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
						{
							for (int i = 220 + len_gdlk11; i < 224 + len_gdlk11; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
							for (int i = 228 + len_gdlk11; i < 233 + len_gdlk11; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
							for (int i = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[11].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
						}
						else
						{
							// Neither flag set: N is zeroed and unlocked in all three ranges, so
							// clearing X_171 also wipes whatever N held.
							for (int i = 220 + len_gdlk11; i < 224 + len_gdlk11; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
							for (int i = 228 + len_gdlk11; i < 233 + len_gdlk11; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
							for (int i = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1 + PL0301Info.Tables[11].RowsValues.Count; i++)
							{
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								objSV_KHBS.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
						}
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				// The exception is logged under this method's name and not rethrown, so a failure
				// partway leaves the cells edited before it as they are.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			finally
			{
				// Partners the SuspendLayout near the top and runs even after an exception, so the
				// spread's layout is resumed once the handler leaves.
				winFpSpread.ResumeLayout();
			}
		}
    }
}
