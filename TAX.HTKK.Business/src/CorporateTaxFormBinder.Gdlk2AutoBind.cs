/*
 * Adjusts sheet 20 of a FarPoint spread after its data is bound, hiding or showing marked rows and
 * switching cells between locked, editable and formula-driven according to cells on the same sheet
 * read as booleans. Every fixed row position is a template offset shifted by how many rows the
 * sheet's repeating tables actually hold, so the method first sums those table sizes and then
 * reads the controlling cells. A first block handles the N_40 flag, and a large block sets tables
 * 1 to 9 and 11 and several fixed row ranges from two flags near row 40. Three later blocks then
 * decide the locks in column N only, so their settings override whatever the large block set
 * there. Any exception is logged and swallowed.
 */
using System.IO;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Resources;
using TAX.HTKK.Business;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
		/// <summary>
		/// Changes only row visibility, Locked, Formula and a few cell values, and adds or removes
		/// no rows. Each run derives every setting from the current cell values and table sizes.
		/// </summary>
		public void AutoBindData_20(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
				// Index 20 selects both the spread sheet and its sheet info, so the two
				// collections must list sheets in the same order.
				int sheetIndex = 20;
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // c1 is the full row count of table 0, while each later table adds its count minus
                // one, so a table with one row adds no shift; tbNEnd is the total shift for rows
                // below table N. Example: tables 0 to 2 holding 2, 1 and 4 rows give c1 = 2, c2 =
                // 2 and tb2End = 5, so a template row written as 100 + tb2End lands at row 105.
                // The offsets only fit if the tables sit on the sheet in index order above the
                // rows they shift.
                int c1 = sheetInfo.Tables[0].RowsValues.Count;
                int c2 = c1 + sheetInfo.Tables[1].RowsValues.Count - 1;
                int tb2End = c2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int tb3End = tb2End + sheetInfo.Tables[3].RowsValues.Count - 1;
                int tb4End = tb3End + sheetInfo.Tables[4].RowsValues.Count - 1;
                int tb5End = tb4End + sheetInfo.Tables[5].RowsValues.Count - 1;
                int tb6End = tb5End + sheetInfo.Tables[6].RowsValues.Count - 1;
                int tb7End = tb6End + sheetInfo.Tables[7].RowsValues.Count - 1;
                int tb8End = tb7End + sheetInfo.Tables[8].RowsValues.Count - 1;
                int tb9End = tb8End + sheetInfo.Tables[9].RowsValues.Count - 1;
                int tb10End = tb9End + sheetInfo.Tables[10].RowsValues.Count - 1;
                int tb11End = tb10End + sheetInfo.Tables[11].RowsValues.Count - 1;

                // Row 38 + c1, in the column ArrayCellId gives for N_40, is the flag here. When it
                // is true, every row from 51 + c1 to the last non-empty row whose column AS holds
                // exactly "x" is hidden; otherwise those rows are shown again. Rows without that
                // marker keep their visibility either way. ColumnLettersToIndex's result is
                // reduced by one throughout before it indexes the zero-based Cells.
                if (sheetView.Cells[38 + c1, GeneralFunctions.ArrayCellId("N_40")[0]].Value.ConvertToBool())
                {
					for (int i = 51 + c1; i < sheetView.NonEmptyRowCount; i++)
                    {
						if (sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
						{
							sheetView.Rows[i].Visible = false;
						}
                    };
				} else
                {
					for (int i = 51 + c1; i < sheetView.NonEmptyRowCount; i++)
					{
						if (sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
						{
							sheetView.Rows[i].Visible = true;
						}
					};
				}

				// The large block is chosen by two cells in the N_42 column, at rows 40 + c1 and
				// 42 + c1. If either is true, tables 1 to 8 lose their difference formulas and
				// most columns are locked. If both are false, the else branch below restores the
				// formulas and unlocks the inputs.
				if (sheetView.Cells[40 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool() || sheetView.Cells[42 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
				{
					HTKKCMCCellInfo xch1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
					HTKKCMCCellInfo xch2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

					// Tables 1 to 8 only. Each table's rows start one above
					// DataLocationTemplateRowStart and span its RowsValues count, so an empty
					// table is skipped. Here H, R and AG to AK stay editable, J, N, V and AB are
					// locked, and the formulas in M, Y and AF are cleared.
					for (int j = 1; j < 9; j++)
					{
						for (int i = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count; i++)
						{

							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;

						}
					}
					bool ctB1hd5 = sheetView.Cells[100 + tb8End, HTKKFile.ColumnLettersToIndex("U") - 1].Value.ConvertToBool();

					if (sheetView.Cells[40 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
					{
						// With the 40 + c1 flag set, M, N and R are locked on rows 106 to 122 past
						// tb8End. Column V on rows 106 to 131 loses its formula and becomes
						// editable, so V is typed in rather than computed. Table 9 is then locked
						// in D, M, N, R and V.
						for (int i = 106 + tb8End; i < 123 + tb8End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
						for (int i = 106 + tb8End; i < 132 + tb8End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
						}
						for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
					}
					// This test reads row 42 + c1 in the N_44 column. When true, it locks the same
					// M, N and R range and frees the same V range, but leaves D and V of table 9
					// editable. Because it runs after the previous check, it decides table 9's D
					// and V whenever both are true.
					if (sheetView.Cells[42 + c1, GeneralFunctions.ArrayCellId("N_44")[0]].Value.ConvertToBool())
					{
						for (int i = 106 + tb8End; i < 123 + tb8End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
						for (int i = 106 + tb8End; i < 132 + tb8End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
						}
						for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
						}
					}


					// Rows 220 to 233 past tb10End form a block in which rows 224, 225, 226 and
					// 233 are skipped and keep their settings. With the 40 + c1 flag set, the
					// remaining rows have M, R and N locked. Column V from row 175 to 233 loses
					// its formula and is unlocked, and table 11 is locked in D, M, N and R.
					if (sheetView.Cells[40 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
					{
						for (int i = 220 + tb10End; i < 234 + tb10End; i++)
						{
							if (i == (224 + tb10End) || i == (225 + tb10End) || i == (226 + tb10End) || i == (233 + tb10End)) continue;

							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = 175 + tb10End; i < 234 + tb10End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;

						}
						for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
					}
					// Inside the outer test this runs when the 40 + c1 flag is false. It writes 0
					// into M, N and R on the same rows before unlocking them, so any entry there
					// is replaced each time this branch runs. Eleven listed rows between 175 and
					// 233 get V set to the same row's AN cell and locked. Table 11 gets D, M and N
					// unlocked and R locked.
					if (!sheetView.Cells[40 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
					{
						for (int i = 220 + tb10End; i < 234 + tb10End; i++)
						{
							if (i == (224 + tb10End) || i == (225 + tb10End) || i == (226 + tb10End) || i == (233 + tb10End)) continue;

							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
						}
						for (int i = 175 + tb10End; i < 234 + tb10End; i++)
						{
							if (i == (175 + tb10End) || i == (176 + tb10End) || i == (190 + tb10End) || i == (191 + tb10End) || i == (206 + tb10End) ||
							i == (211 + tb10End) || i == (219 + tb10End) || i == (225 + tb10End) || i == (226 + tb10End) || i == (227 + tb10End) || i == (233 + tb10End))
							{
								// Formula row numbers are one-based while i is zero-based, hence i
								// + 1. With tb10End = 0 and i = 175, the formula becomes AN176,
								// which is the AN cell on the same row.
								sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
								sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
						}
						for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
					}
				}
				else
				{
					// With both flags false, the layout is restored. Row 59 + c1 is made editable
					// in H and R, and the rows of tables 1 to 8 get their inputs unlocked and
					// their computed columns back.
					sheetView.Cells[59 + c1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
					sheetView.Cells[59 + c1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

					HTKKCMCCellInfo xch1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
					HTKKCMCCellInfo xch2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

					for (int j = 1; j < 9; j++)
					{
						for (int i = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
							// Each row gets its own formulas built from i + 1. With i = 60, M
							// becomes J61-H61, Y becomes V61-R61 and AF becomes ABS(M61)+ABS(Y61),
							// so AF depends on M and Y on the same row.
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (i + 1).ToString());
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (i + 1).ToString());
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (i + 1).ToString());
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
						}
					}
					// Rows 106 to 113 past tb8End, except 109 and 111, become input rows in M, N
					// and R. Rows 109 and 111 hold differences set in the next loop and are left
					// alone here.
					for (int i = 106 + tb8End; i < 114 + tb8End; i++)
					{
						if (i == (109 + tb8End) || (i == 111 + tb8End)) continue;

						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
					}
					for (int i = 106 + tb8End; i < 114 + tb8End; i++)
					{
						if (i == (109 + tb8End))
						{
							// With tb8End = 0 and i = 109, the text becomes V107-V109, which are
							// zero-based rows 106 and 108. Row 109 is therefore the first row's V
							// minus the third row's V. For i = 111, the next branch gives
							// V110-V111, rows 109 and 110, so row 111 depends on row 109's result.
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", ((i - 2)).ToString()).Replace("@@@", ((i)).ToString());
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							continue;
						}
						else if (i == (111 + tb8End))
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", ((i - 1)).ToString()).Replace("@@@", ((i)).ToString());
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							continue;
						} else
                        {
							// Every other row from 106 to 113 sums its own inputs; for i = 106 the
							// formula is M107+N107+R107. All V cells in this range end up locked.
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
					}
					// Only rows 121 to 125 and 131 in this range are touched: their V becomes the
					// same row's AN cell and is locked. Rows 126 to 130 keep whatever V held.
					for (int i = 121 + tb8End; i < 133 + tb8End; i++)
					{
						if (i == (121 + tb8End) || i == (122 + tb8End) || i == (123 + tb8End) || i == (124 + tb8End) || i == (125 + tb8End) || i == (131 + tb8End))
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
					}
					// Table 9 rows get D, M and N opened for input and R and V locked.
					for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
					}
					// This is the same reset as in the branch above. M, N and R on rows 220 to
					// 233, except 224 to 226 and 233, are set to 0 and unlocked, so any values
					// there are replaced each time this runs. The V formulas and table 11 locks
					// that follow also match that branch.
					for (int i = 220 + tb10End; i < 234 + tb10End; i++)
					{
						if (i == (224 + tb10End) || i == (225 + tb10End) || i == (226 + tb10End) || i == (233 + tb10End)) continue;

						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
					}
					for (int i = 175 + tb10End; i < 234 + tb10End; i++)
					{
						if (i == (175 + tb10End) || i == (176 + tb10End) || i == (190 + tb10End) || i == (191 + tb10End) || i == (206 + tb10End) ||
							i == (211 + tb10End) || i == (219 + tb10End) || i == (225 + tb10End) || i == (226 + tb10End) || i == (227 + tb10End) || i == (233 + tb10End))
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
					}
					for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
					}

				}
				// The cell at row 100 + tb8End in the X_102 column decides column N alone, after
				// the large block has run. When true, N is locked on rows 106 to 113 except 109
				// and 111, on rows 126 to 131, and in table 9.
				if (sheetView.Cells[100 + tb8End, GeneralFunctions.ArrayCellId("X_102")[0]].Value.ConvertToBool())
				{
					for (int i = 106 + tb8End; i < 114 + tb8End; i++)
					{
						if (i == (109 + tb8End) || i == (111 + tb8End)) continue;
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
					for (int i = 126 + tb8End; i < 132 + tb8End; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
					for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}

					
				} else
                {
					// With X_102 false, N stays locked while either N_42 flag holds. This path
					// leaves rows 126 to 131 untouched, so their N lock is whatever the large
					// block left.
					if (sheetView.Cells[40 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool() || sheetView.Cells[42 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
					{
						for (int i = 106 + tb8End; i < 114 + tb8End; i++)
						{
							if (i == (109 + tb8End) || i == (111 + tb8End)) continue;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{
						// Neither flag nor X_102 is set, so N is reopened on the same rows the
						// X_102 case locks.
						for (int i = 106 + tb8End; i < 114 + tb8End; i++)
						{
							if (i == (109 + tb8End) || i == (111 + tb8End)) continue;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
						for (int i = 126 + tb8End; i < 132 + tb8End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
						for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
					}
                }

				// The X_141 cell at row 139 + tb9End controls N on rows 145 to 159 past tb9End and
				// in table 10, skipping rows 147, 150 and 156. True locks these cells and false
				// unlocks them. No other flag enters here, so these rows follow X_141 alone.
				if (sheetView.Cells[139 + tb9End, GeneralFunctions.ArrayCellId("X_141")[0]].Value.ConvertToBool())
				{
					for (int i = 145 + tb9End; i < 160 + tb9End; i++)
					{
						if (i == (147 + tb9End) || i == (150 + tb9End) || i == (156 + tb9End))
                        {
							continue;

						}
                        else
                        {
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}

				} else
                {
					for (int i = 145 + tb9End; i < 160 + tb9End; i++)
					{
						if (i == (147 + tb9End) || i == (150 + tb9End) || i == (156 + tb9End)) continue;
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
					}
					for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
					}
				}

				// The X_171 cell at row 169 + tb10End controls N on rows 220 to 223, rows 228 to
				// 232 and table 11. Rows 224 to 227 and 233 are not touched. When X_171 is false,
				// the 40 + c1 flag still keeps these cells locked; otherwise they are unlocked.
				if (sheetView.Cells[169 + tb10End, GeneralFunctions.ArrayCellId("X_171")[0]].Value.ConvertToBool())
				{
					for (int i = 220 + tb10End; i < 224 + tb10End; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
					for (int i = 228 + tb10End; i < 233 + tb10End; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
					for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
					{
						sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}

				} else
                {
					if (sheetView.Cells[40 + c1, GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
					{
						for (int i = 220 + tb10End; i < 224 + tb10End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = 228 + tb10End; i < 233 + tb10End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
						for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{
						for (int i = 220 + tb10End; i < 224 + tb10End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
						for (int i = 228 + tb10End; i < 233 + tb10End; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
						for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
						{
							sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
					}
				}


			}
            catch (Exception ex)
            {
                // Any exception is logged under this method's name through HTKKFile.Log and is not
                // rethrown. The caller sees no failure, and changes made before it stay on the
                // sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
