/*
 * Sets which rows of sheet 16 are visible, which of its cells accept input and which carry
 * formulas, all driven by flag cells read back from that same sheet. Row positions are not fixed.
 * The method first turns the row counts of the sheet's data tables into running offsets and places
 * each fixed block of rows relative to one of them. Each table's own data rows are found from its
 * template start row. The blocks run in a fixed order, and later blocks overwrite the N-column
 * values and lock states that earlier ones chose, so reordering them changes the result. Any
 * exception is logged and swallowed, leaving the sheet in whatever state it had reached.
 */
using System;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{

	public partial class CorporateIncomeTax03Form
	{

		/// <summary>
		/// Reads its layout from ToKhaiInfo.SheetInfos[16] and edits winFpSpread.Sheets[16], so
		/// both must describe the same sheet with table indexes up to 11. Cells takes zero-based
		/// row and column indexes, while the formula text built below uses one-based A1 row
		/// numbers. A reference built from a zero-based index n therefore names the row one above
		/// it, and one built from n + 1 names row n itself.
		/// </summary>
		public void AutoBindData_16(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				// The flag cells tested below live on this same view, so the layout follows
				// whatever values the user or earlier binding has left in them.
				SheetView oSheetView = winFpSpread.Sheets[16];

				HTKKCMCSheetInfo sheet16Info = ToKhaiInfo.SheetInfos[16];
				// rowChiTieu1 is the row count of table 0, and each later anchor adds the next
				// table's count minus one, so a table with a single row leaves the anchor
				// unchanged. For counts 3, 2 and 4 in tables 0 to 2, the anchors are 3, 3 + 2 - 1
				// = 4 and 4 + 4 - 1 = 7. Only rowChiTieu1, rowChiTieu9, rowChiTieu10 and
				// rowChiTieu11 place rows directly; the others just carry the sum forward.
				int rowChiTieu1 = sheet16Info.Tables[0].RowsValues.Count;
				int rowChiTieu2 = rowChiTieu1 + sheet16Info.Tables[1].RowsValues.Count - 1;
				int rowChiTieu3 = rowChiTieu2 + sheet16Info.Tables[2].RowsValues.Count - 1;
				int rowChiTieu4 = rowChiTieu3 + sheet16Info.Tables[3].RowsValues.Count - 1;
				int rowChiTieu5 = rowChiTieu4 + sheet16Info.Tables[4].RowsValues.Count - 1;
				int rowChiTieu6 = rowChiTieu5 + sheet16Info.Tables[5].RowsValues.Count - 1;
				int rowChiTieu7 = rowChiTieu6 + sheet16Info.Tables[6].RowsValues.Count - 1;
				int rowChiTieu8 = rowChiTieu7 + sheet16Info.Tables[7].RowsValues.Count - 1;
				int rowChiTieu9 = rowChiTieu8 + sheet16Info.Tables[8].RowsValues.Count - 1;
				int rowChiTieu10 = rowChiTieu9 + sheet16Info.Tables[9].RowsValues.Count - 1;
				int rowChiTieu11 = rowChiTieu10 + sheet16Info.Tables[10].RowsValues.Count - 1;
				// The flag in row 38 + rowChiTieu1 decides whether marked rows are hidden or
				// shown. Its column is the first element ArrayCellId returns for "N_40", and
				// ConvertHelpers.ConvertToBool turns the cell's raw Value into the switch.
				if (ConvertHelpers.ConvertToBool(oSheetView.Cells[38 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
				{
					// Scans from row 51 + rowChiTieu1 up to the last non-empty row and hides only
					// rows whose column AR text is exactly "x". Rows without the marker, and rows
					// at or past NonEmptyRowCount, keep their visibility.
					for (int i = 51 + rowChiTieu1; i < oSheetView.NonEmptyRowCount; i++)
					{
						// Every column lookup subtracts one from ColumnLettersToIndex before
						// indexing Cells, which is zero-based.
						if (oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
						{
							oSheetView.Rows[i].Visible = false;
						}
					}
				}
				else
				{
					// The same scan with the opposite effect, so clearing the flag brings the
					// marked rows back. Both branches must share the start row and the marker, or
					// rows hidden by one could not be restored by the other.
					for (int i = 51 + rowChiTieu1; i < oSheetView.NonEmptyRowCount; i++)
					{
						if (oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
						{
							oSheetView.Rows[i].Visible = true;
						}
					}
				}
				// Outer switch for the rest of the layout. It is true when either the flag in row
				// 40 + rowChiTieu1 or the one in row 42 + rowChiTieu1 is set, both in the column
				// from "N_42". Inside, each of the two flags gets its own blocks, and the else
				// branch sets the layout used when neither is set.
				if ((ConvertHelpers.ConvertToBool(oSheetView.Cells[40 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ? true : false) || (ConvertHelpers.ConvertToBool(oSheetView.Cells[42 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ? true : false))
				{
					// j covers tables 1 to 8. Tables 9 to 11 get their own loops below, and table
					// 0 is not touched by this method.
					for (int j = 1; j < 9; j++)
					{
						// Each table's data rows start one before DataLocationTemplateRowStart and
						// span RowsValues.Count rows, so an empty table runs no iterations. A
						// template start of 12 with 3 rows visits indexes 11, 12 and 13.
						for (int i = sheet16Info.Tables[j].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[j].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[j].RowsValues.Count; i++)
						{
							// With a flag set, the computed columns M, Y and AE lose the formulas
							// the else branch installs and become plain cells. H, R and AF to AI
							// stay editable, while J, N, V, AB and AJ are locked. Neither branch
							// changes the Locked state of M, Y or AE.
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
						}
					}
					///bang HDDT
					if (ConvertHelpers.ConvertToBool(oSheetView.Cells[40 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						// Under the row-40 flag this lays out the 17 rows from rowChiTieu9 + 106
						// to rowChiTieu9 + 122. Offsets 109 and 111 hold differences, 119 to 122
						// hold totals and a rate, and 114 to 118 keep V as input. The remaining
						// offsets (106 to 108, 110, 112, 113) have M, N and R locked and V open.
						// The same cases recur under the row-42 flag and in the else branch, and
						// only those remaining rows differ between them, so the offsets in all
						// three copies must stay in step.
						for (int i = rowChiTieu9 + 106; i < rowChiTieu9 + 123; i++)
						{
							if(i == rowChiTieu9 + 109)
							{
								// With rowChiTieu9 = 0, i = 109 gives "M107-M109", and the same
								// pattern goes into N, R and V. As one-based references these name
								// the rows three above and one above the cell. The cell is locked
								// so the result cannot be typed over.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i-2).ToString()).Replace("@@@",i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i-2).ToString()).Replace("@@@",i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i-2).ToString()).Replace("@@@",i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i-2).ToString()).Replace("@@@",i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if(i == rowChiTieu9 + 111) {
								// At offset 111 the pattern uses i - 1 instead of i - 2. With
								// rowChiTieu9 = 0 the text is "M110-M111", naming the two rows
								// directly above the cell (zero-based 109 and 110).
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if(i >= rowChiTieu9 + 114 & i < rowChiTieu9 + 119)
							{
								// For offsets 114 to 118 only V is editable, and its formula is
								// cleared so the cell holds a plain value. The single & evaluates
								// both comparisons but gives the same result as && here.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
							else if(i == rowChiTieu9 + 119)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								// Only V gets a formula in this row; M, N and R are just locked.
								// With rowChiTieu9 = 0 the text is "V112-V113-V114+V115-V117".
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i-6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i-4).ToString()).Replace("[5]", (i-2).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if(i == rowChiTieu9 + 120)
							{
								// Row 120 subtracts three consecutive rows in each of M, N, R and
								// V. With rowChiTieu9 = 0 the text is "M112-M113-M114", the same
								// three rows that open the row-119 total.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i-6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i-8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i-8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if(i == rowChiTieu9 + 121)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								// Sums the three rows named by i - 1, i - 2 and i - 3, which for
								// rowChiTieu9 = 0 gives "V120+V119+V118".
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if(i == rowChiTieu9 + 122)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								// Divides the V named by i - 4 by the V named by i, multiplies by
								// 100 and rounds to three places. It yields 0 instead of a
								// division error when the divisor is zero. With rowChiTieu9 = 0
								// the text is "IF(V122<>0,ROUND(V118/V122*100,3),0)", and a
								// numerator of 25 over 200 gives 12.5.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", i.ToString()).Replace("[2]", (i-4).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

							}
							else
							{
								// Under a flag, these remaining rows freeze M, N and R and leave V
								// as plain input. In the else branch the same rows instead get V =
								// M + N + R.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
						}
						// Table 9's data rows, found like the other tables, get D, M, N, R and V
						// locked under the row-40 flag.
						for (int i = sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[9].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked= true;
						}
					}

					// The row-42 block runs after the row-40 block, so when both flags are set its
					// settings win wherever they overlap. The 17-row layout is rewritten
					// identically, and table 9 ends with V unlocked while D stays locked from the
					// row-40 loop.
					if (ConvertHelpers.ConvertToBool(oSheetView.Cells[42 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						// Repeats the row-40 layout case for case, so changing one offset means
						// changing this copy, the row-40 copy and the else branch together.
						for (int i = rowChiTieu9 + 106; i < rowChiTieu9 + 123; i++)
						{
							if (i == rowChiTieu9 + 109)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if (i == rowChiTieu9 + 111)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if (i >= rowChiTieu9 + 114 & i < rowChiTieu9 + 119)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
							else if (i == rowChiTieu9 + 119)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i-2).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if (i == rowChiTieu9 + 120)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if (i == rowChiTieu9 + 121)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
							else if (i == rowChiTieu9 + 122)
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", i.ToString()).Replace("[2]", (i - 4).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

							}
							else
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
						}
						// Unlike the row-40 version, table 9 keeps V editable here and leaves D in
						// whatever state it already had.
						for (int i = sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[9].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
						}
					}

					// Under the row-40 flag this rewrites offsets 166 to 199 of rowChiTieu11, 34
					// rows in all.
					if (ConvertHelpers.ConvertToBool(oSheetView.Cells[40 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						for (int i = rowChiTieu11 + 166; i < rowChiTieu11 + 200; i++)
						{
							// The empty branch is the skip list. Offsets 166, 176, 186, 191 and
							// 194 to 199 are left untouched, and the same list is repeated in the
							// two blocks below, so an offset added here must be added there too.
							if(i == rowChiTieu11 + 166 || i == rowChiTieu11 + 176 || i==rowChiTieu11 +186 || i==rowChiTieu11 + 191 || i==rowChiTieu11 + 194 || i == rowChiTieu11 + 195 || i == rowChiTieu11 + 196 || i == rowChiTieu11 + 197 || i == rowChiTieu11 + 198 || i == rowChiTieu11 + 199)
							{
							}
							else {
								// Every other row has M, N and R locked and V turned into plain
								// input. This includes offsets 179, 182, 187 and 188, which the
								// other layout treats separately.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
						}
						// Table 11's data rows are locked in D, M, N and R; V is not touched.
						for (int i = sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[11].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
					}
					// Inside the outer condition this runs only when the row-40 flag is clear, so
					// the row-42 flag is the one set. It applies the same rowChiTieu11 layout as
					// the else branch.
					if (!ConvertHelpers.ConvertToBool(oSheetView.Cells[40 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						for (int i = rowChiTieu11 + 166; i < rowChiTieu11 + 200; i++)
						{
							if (i == rowChiTieu11 + 166 || i == rowChiTieu11 + 176 || i == rowChiTieu11 + 186 || i == rowChiTieu11 + 191 || i == rowChiTieu11 + 194 || i == rowChiTieu11 + 195 || i == rowChiTieu11 + 196 || i == rowChiTieu11 + 197 || i == rowChiTieu11 + 198 || i == rowChiTieu11 + 199)
							{
							}
							else if (i == rowChiTieu11 + 179 || i == rowChiTieu11 + 182 || i == rowChiTieu11 + 187 || i == rowChiTieu11 + 188)
							{
								// Offsets 179, 182, 187 and 188 keep V as plain input with M, N
								// and R locked, which is the treatment the row-40 layout gives to
								// every non-skipped row.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							}
							else
							{
								// The remaining rows take M, N and R as input and compute V from
								// them. Formulas are cleared before unlocking so the input cells
								// hold plain values.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
								// With i = 170 the text is "M171+N171+R171", a one-based reference
								// to the row being written. V is therefore that row's sum, and it
								// is locked.
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###",(i+1).ToString());
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
							}
						}
						// Table 11's D, M and N become editable and R is locked; V is left as it
						// was.
						for (int i = sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[11].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						}
					}
				}
				else
				{
					// With no flag set, tables 1 to 8 are reopened for input and their computed
					// columns get formulas again, undoing what the flag branch cleared.
					for (int j = 1; j < 9; j++)
					{
						// This loop starts at DataLocationTemplateRowStart with the same - 1 used by
						// the loops at 57 and 154. The formulas below use i + 1 to name the row
						// being written.
						for (int i = sheet16Info.Tables[j].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[j].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[j].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
							// With i = 20, M becomes "J21-H21" and Y becomes "V21-R21".
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = String.Format("J{0}-H{0}", (i + 1).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = String.Format("V{0}-R{0}",(i + 1).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
							// AE adds the sizes of the two differences regardless of sign: M = -5
							// and Y = 3 give AE = 8.
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = String.Format("ABS(M{0})+ABS(Y{0})", (i + 1).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
						}
					}

					// Uses the same 17-row layout as under the flags, except for the remaining
					// rows, which here accept M, N and R and total them in V.
					for (int i = rowChiTieu9 + 106; i < rowChiTieu9 + 123; i++)
					{
						if (i == rowChiTieu9 + 109)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
						else if (i == rowChiTieu9 + 111)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
						else if (i >= rowChiTieu9 + 114 & i < rowChiTieu9 + 119)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
						}
						else if (i == rowChiTieu9 + 119)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
						else if (i == rowChiTieu9 +120)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
						else if (i == rowChiTieu9 + 121)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
						else if (i == rowChiTieu9 + 122)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", i.ToString()).Replace("[2]", (i - 4).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

						}
						else
						{ 
							// For offsets 106 to 108, 110, 112 and 113, M, N and R are cleared and
							// opened. With rowChiTieu9 = 0 and i = 106, V becomes
							// "M107+N107+R107", the sum of the same row, and is locked.
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
					}

					// Table 9 lets D, M and N be typed and locks R and V. V is locked here,
					// whereas the row-42 flag leaves it editable.
					for (int i = sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[9].RowsValues.Count; i++)
					{
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
					}
					// The rowChiTieu11 layout matches the one used under the row-42 flag alone,
					// with the same skip list and the same four V-input rows.
					for (int i = rowChiTieu11 + 166; i < rowChiTieu11 + 200; i++)
					{
						if (i == rowChiTieu11 + 166 || i == rowChiTieu11 + 176 || i == rowChiTieu11 + 186 || i == rowChiTieu11 + 191 || i == rowChiTieu11 + 194 || i == rowChiTieu11 + 195 || i == rowChiTieu11 + 196 || i == rowChiTieu11 + 197 || i == rowChiTieu11 + 198 || i == rowChiTieu11 + 199)
						{
						}
						else if (i == rowChiTieu11 + 179 || i == rowChiTieu11 + 182 || i == rowChiTieu11 + 187 || i == rowChiTieu11 + 188)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
						}
						else
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
						}
					}
					// Table 11 opens D, M and N. R keeps whatever lock state it already had, since
					// only the flag branches set it.
					for (int i = sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[11].RowsValues.Count; i++)
					{
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
					}
				}

				//KHAU TRU GTGT 101
				if (ConvertHelpers.ConvertToBool(oSheetView.Cells[100 + rowChiTieu9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
				{
					// When the flag in row 100 + rowChiTieu9 (column from "X_102") is set, N in
					// offsets 106 to 113 is set to 0 and locked. This runs after the layouts
					// above, so it overrides the N lock state they chose.
					for (int i = rowChiTieu9 + 106; i < rowChiTieu9 + 114; i++)
					{
						// Offsets 109 and 111 are skipped because their N cells hold the
						// difference formulas set above.
						if (i == rowChiTieu9 + 109 || i == rowChiTieu9 + 111)
						{
							continue;
						}
						else
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					// Table 9's N is also set to 0 and locked, so both the fixed rows and the
					// table read 0 in N.
					for (int i = sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[9].RowsValues.Count; i++)
					{
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value= 0;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
				}
				else
				{
					// Without that flag, N is still zeroed when either the row-40 flag or the flag
					// in row 42 + rowChiTieu1 is set. The second test takes its column from the
					// first element for "N_44".
					if ((ConvertHelpers.ConvertToBool(oSheetView.Cells[40 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ? true : false) || (ConvertHelpers.ConvertToBool(oSheetView.Cells[42 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_44")[0]].Value) ? true : false))
					{
						for (int i = rowChiTieu9 + 106; i < rowChiTieu9 + 114; i++)
						{
							if (i == rowChiTieu9 + 109 || i == rowChiTieu9 + 111)
							{
							}
							else
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
						}
						for (int i = sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[9].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{						
						// With neither flag set, N in the same rows loses any formula and is
						// unlocked, while rows 109 and 111 again keep their difference formulas.
						for (int i = rowChiTieu9 + 106; i < rowChiTieu9 + 114; i++)
						{
							if (i == rowChiTieu9 + 109 || i == rowChiTieu9 + 111)
							{
							}
							else
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
						}
						// Table 9's N is only unlocked here; its formula is not cleared, unlike
						// the fixed rows above.
						for (int i = sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[9].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
					}

				}
				//BANG CHI BT HHDV


				if (ConvertHelpers.ConvertToBool(oSheetView.Cells[130 + rowChiTieu10, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
				{
					// The flag in row 130 + rowChiTieu10 (column from "X_132") sets N to 0 and
					// locks it in offsets 136 to 150 of rowChiTieu10, skipping 138, 141 and 147.
					// Unlike the other two N sections, nothing here depends on the row-40 or
					// row-42 flags.
					for (int i = rowChiTieu10 + 136; i < rowChiTieu10 + 151; i++)
					{
						if (i == rowChiTieu10 + 138 || i == rowChiTieu10 + 141 || i == rowChiTieu10+ 147)
						{
							continue;
						}
						else
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					// Table 10's data rows follow the same rule as the fixed rows, so the two
					// change together.
					for (int i = sheet16Info.Tables[10].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[10].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[10].RowsValues.Count; i++)
					{
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
				}
				else
				{					
					// Clearing the flag clears the N formulas and unlocks the same rows and table
					// 10; no value is written back.
					for (int i = rowChiTieu10 + 136; i < rowChiTieu10 + 151; i++)
					{
						if (i == rowChiTieu10 + 138 || i == rowChiTieu10 + 141 || i == rowChiTieu10 + 147)
						{
							continue;
						}
						else
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
					}
					for (int i = sheet16Info.Tables[10].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[10].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[10].RowsValues.Count; i++)
					{
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
					}
				}
				//BANG CHI BT DV
				if (ConvertHelpers.ConvertToBool(oSheetView.Cells[160 + rowChiTieu11, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
				{
					// The flag in row 160 + rowChiTieu11 (column from "X_162") sets N to 0 and
					// locks it in offsets 167 to 193 of rowChiTieu11. The skipped offsets include
					// 179, 182, 187 and 188, so those rows keep the N lock state the earlier
					// layout gave them.
					for (int i = rowChiTieu11 + 167; i < rowChiTieu11 + 194; i++)
					{
						if (i == rowChiTieu11 + 176 || i == rowChiTieu11 + 179 || i == rowChiTieu11 + 182 || i == rowChiTieu11 + 186 || i == rowChiTieu11 + 187 || i == rowChiTieu11 + 188 || i == rowChiTieu11 + 191)
						{
							continue;
						}
						else
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					// Table 11's N is set to 0 and locked along with the fixed rows.
					for (int i = sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[11].RowsValues.Count; i++)
					{
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
						oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
					}
				}
				else
				{
					// Without that flag, only the row-40 flag (not the row-42 one) still forces
					// the zeros. This matches the earlier layout, which locked M, N and R in these
					// rows under that flag.
					if (ConvertHelpers.ConvertToBool(oSheetView.Cells[40 + rowChiTieu1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
					{
						for (int i = rowChiTieu11 + 167; i < rowChiTieu11 + 194; i++)
						{
							if (i == rowChiTieu11 + 176 || i == rowChiTieu11 + 179 || i == rowChiTieu11 + 182 || i == rowChiTieu11 + 186 || i == rowChiTieu11 + 187 || i == rowChiTieu11 + 188 || i == rowChiTieu11 + 191)
							{
							}
							else
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
							}
						}
						for (int i = sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[11].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
						}
					}
					else
					{						
						// Otherwise N is cleared and unlocked in the same rows and in table 11.
						// This agrees with the earlier layout, which opened N there under the
						// row-42 flag or with no flag.
						for (int i = rowChiTieu11 + 167; i < rowChiTieu11 + 194; i++)
						{
							if (i == rowChiTieu11 + 176 || i == rowChiTieu11 + 179 || i == rowChiTieu11 + 182 || i == rowChiTieu11 + 186 || i == rowChiTieu11 + 187 || i == rowChiTieu11 + 188 || i == rowChiTieu11 + 191)
							{
							}
							else
							{
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
								oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
							}
						}
						for (int i = sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1; i < (sheet16Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheet16Info.Tables[11].RowsValues.Count; i++)
						{
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula ="";
							oSheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
						}
					}

				}
			}

			catch (Exception ex)
			{
				// Any exception inside the try is logged under this method's name and not
				// rethrown. The caller gets no signal, and cells changed before the failure keep
				// their new state.
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
