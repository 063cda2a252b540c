/*
 * Keeps a tree of sum formulas on sheet 20 of a spreadsheet in step after a cell is edited.
 * Forty-eight static cells, four columns (A to D) for each of twelve lines, are looked up by path.
 * Then CellChange_20 uses the edited row and column to pick which branch of the tree to rewrite:
 * the edited line's parent, each ancestor up to line2, and for rows inside one of tables 1 to 8
 * the table's own SUM cell. Every write goes only into the edited column, and any exception is
 * logged rather than passed to the caller.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public partial class CorporateTax03Form
	{
		/// <summary>
		/// Handles an edit at iRow/iCol on sheet 20. It rewrites the Formula of each sum cell that
		/// depends on the edited cell, so the spreadsheet recalculates the chain. iRow and iCol are
		/// compared against CellTemplate.RowIndex/ColIndex, which the formulas also use as A1 row
		/// numbers, so both are treated as one-based. The sheet indexer takes zero-based positions,
		/// which is why every write subtracts 1. The method returns nothing, and an edit outside
		/// the listed rows and columns changes no formula.
		/// </summary>
		public void CellChange_20(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			// Any failure ends the method early: a path that is not found (Find returns null, so
			// reading CellTemplate throws) or a table index past the end. Formulas written before
			// the throw stay in place, and the exception reaches only the log in the catch.
			try
			{
				// Index 20 is used both for the control's sheet and for ToKhaiInfo.SheetInfos, so
				// the two collections must list this sheet at the same position or the wrong cells
				// get formulas.
				SheetView sheetView = winFpSpread.Sheets[20];
				// toKhaiInfo supplies both the static cell templates found below and the Tables
				// list used by the loop at the end.
				HTKKCMCSheetInfo toKhaiInfo = ToKhaiInfo.SheetInfos[20];
				// Each lookup is a linear Find over StaticCells with an exact, case-sensitive path
				// match. All 48 lookups run on every call, whichever branch is later taken. The
				// suffixes ct12a to ct12d give the four columns, and the formulas pair them with
				// columns AG, AH, AI and AJ.
				HTKKCMCCellInfo line2A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
				HTKKCMCCellInfo line2B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
				HTKKCMCCellInfo line2C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
				HTKKCMCCellInfo line2D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));
				// The line21 cells are the parent of line211 and line212 and are themselves one of
				// the two terms of line2.
				HTKKCMCCellInfo line21A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
				HTKKCMCCellInfo line21B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
				HTKKCMCCellInfo line21C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
				HTKKCMCCellInfo line21D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));
				// line211 and line212 are the leaves under line21; their column indexes also
				// select the column in the table 1 and 2 branch of the loop below.
				HTKKCMCCellInfo line211A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
				HTKKCMCCellInfo line211B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
				HTKKCMCCellInfo line211C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
				HTKKCMCCellInfo line211D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));
				HTKKCMCCellInfo line212A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
				HTKKCMCCellInfo line212B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
				HTKKCMCCellInfo line212C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
				HTKKCMCCellInfo line212D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));
				// The line22 cells sum the five children line221 to line225 in the formulas below.
				HTKKCMCCellInfo line22A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
				HTKKCMCCellInfo line22B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
				HTKKCMCCellInfo line22C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
				HTKKCMCCellInfo line22D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));
				HTKKCMCCellInfo line221A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
				HTKKCMCCellInfo line221B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
				HTKKCMCCellInfo line221C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
				HTKKCMCCellInfo line221D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));
				HTKKCMCCellInfo line222A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
				HTKKCMCCellInfo line222B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
				HTKKCMCCellInfo line222C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
				HTKKCMCCellInfo line222D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));
				HTKKCMCCellInfo line223A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
				HTKKCMCCellInfo line223B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
				HTKKCMCCellInfo line223C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
				HTKKCMCCellInfo line223D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));
				HTKKCMCCellInfo line224A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
				HTKKCMCCellInfo line224B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
				HTKKCMCCellInfo line224C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
				HTKKCMCCellInfo line224D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));
				// line2241 and line2242 are the two children of line224, the only grandchild level
				// under line22.
				HTKKCMCCellInfo line2241A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
				HTKKCMCCellInfo line2241B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
				HTKKCMCCellInfo line2241C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
				HTKKCMCCellInfo line2241D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
				HTKKCMCCellInfo line2242A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
				HTKKCMCCellInfo line2242B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
				HTKKCMCCellInfo line2242C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
				HTKKCMCCellInfo line2242D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
				// line225 is the fifth and last term of every line22 sum.
				HTKKCMCCellInfo line225A = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
				HTKKCMCCellInfo line225B = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
				HTKKCMCCellInfo line225C = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
				HTKKCMCCellInfo line225D = toKhaiInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));
				// Only the A cell's row is tested, so this relies on all four cells of line21 (and
				// of line22) sitting in one row. An edit in either child row rewrites just the top
				// sum line2 = line21 + line22 for the edited column. For example, if line21A is in
				// row 40 and line22A in row 45, an edit in column A of row 45 sets the line2A cell
				// to "AG40+AG45".
				if (iRow == line21A.CellTemplate.RowIndex || iRow == line22A.CellTemplate.RowIndex)
				{
					// Each of the four column tests picks the column letter for the formula. A
					// matches AG, B matches AH, C matches AI and D matches AJ. A column that
					// matches none writes nothing.
					if (iCol == line21A.CellTemplate.ColIndex)
					{
						// The formula goes into the line2 row at the edited column. RowIndex - 1
						// converts the one-based template row to the sheet's zero-based index,
						// while the formula text keeps the one-based number.
						sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
					}
					// Same rewrite for column B, with the row numbers taken from the B cells.
					if (iCol == line21B.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
					}
					// Same rewrite for column C, referencing column AI.
					if (iCol == line21C.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
					}
					// Same rewrite for column D, referencing column AJ.
					if (iCol == line21D.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
					}
				}
				else if (iRow == line211A.CellTemplate.RowIndex || iRow == line212A.CellTemplate.RowIndex)
				{
					// An edit in line211 or line212 changes two levels. line21 becomes line211 +
					// line212, and line2 is rewritten too so the top sum exists in this column.
					if (iCol == line211A.CellTemplate.ColIndex)
					{
						// The top sum is written first and the direct parent second. The order
						// does not matter for the result, because both are formulas that the sheet
						// evaluates together.
						sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
						// For example, with line211A in row 42 and line212A in row 43, the line21
						// cell of the edited column gets "AG42+AG43".
						sheetView.Cells[line21A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line211A.CellTemplate.RowIndex}+AG{line212A.CellTemplate.RowIndex}";
					}
					if (iCol == line211B.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
						sheetView.Cells[line21B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line211B.CellTemplate.RowIndex}+AH{line212B.CellTemplate.RowIndex}";
					}
					if (iCol == line211C.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
						sheetView.Cells[line21C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line211C.CellTemplate.RowIndex}+AI{line212C.CellTemplate.RowIndex}";
					}
					if (iCol == line211D.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
						sheetView.Cells[line21D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line211D.CellTemplate.RowIndex}+AJ{line212D.CellTemplate.RowIndex}";
					}
				}
				else if (iRow == line221A.CellTemplate.RowIndex || iRow == line222A.CellTemplate.RowIndex || iRow == line223A.CellTemplate.RowIndex || iRow == line224A.CellTemplate.RowIndex || iRow == line225A.CellTemplate.RowIndex)
				{
					// An edit in any of the five children line221 to line225 rewrites line2 and
					// the five-term sum in line22. As above, the row test reads only the A cells.
					if (iCol == line221A.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
						// With children in rows 50 to 54, line22 gets "AG50+AG51+AG52+AG53+AG54".
						// Each row number comes from its own template, so the rows need not be
						// next to each other.
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line221A.CellTemplate.RowIndex}+AG{line222A.CellTemplate.RowIndex}+AG{line223A.CellTemplate.RowIndex}+AG{line224A.CellTemplate.RowIndex}+AG{line225A.CellTemplate.RowIndex}";
					}
					if (iCol == line221B.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
						// For columns B to D, the target row and the five referenced rows are read
						// from the A templates. Only the column letter (AH here) and the column
						// test use the B template.
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line221A.CellTemplate.RowIndex}+AH{line222A.CellTemplate.RowIndex}+AH{line223A.CellTemplate.RowIndex}+AH{line224A.CellTemplate.RowIndex}+AH{line225A.CellTemplate.RowIndex}";
					}
					if (iCol == line221C.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line221A.CellTemplate.RowIndex}+AI{line222A.CellTemplate.RowIndex}+AI{line223A.CellTemplate.RowIndex}+AI{line224A.CellTemplate.RowIndex}+AI{line225A.CellTemplate.RowIndex}";
					}
					if (iCol == line221D.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line221A.CellTemplate.RowIndex}+AJ{line222A.CellTemplate.RowIndex}+AJ{line223A.CellTemplate.RowIndex}+AJ{line224A.CellTemplate.RowIndex}+AJ{line225A.CellTemplate.RowIndex}";
					}
				}
				else if (iRow == line2241A.CellTemplate.RowIndex || iRow == line2242A.CellTemplate.RowIndex)
				{
					// This is the deepest branch. An edit in line2241 or line2242 rewrites three
					// levels, from the top down: line2, line22 and line224. The column is matched
					// against line2242's ColIndex.
					if (iCol == line2242A.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line221A.CellTemplate.RowIndex}+AG{line222A.CellTemplate.RowIndex}+AG{line223A.CellTemplate.RowIndex}+AG{line224A.CellTemplate.RowIndex}+AG{line225A.CellTemplate.RowIndex}";
						// line224 becomes the sum of its two children. Because line22 already
						// includes AG of line224's row, the new value flows up through line22 into
						// line2.
						sheetView.Cells[line224A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line2241A.CellTemplate.RowIndex}+AG{line2242A.CellTemplate.RowIndex}";
					}
					// Column B version of the three-level rewrite, taking the line224 target row
					// from the B template.
					if (iCol == line2242B.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line221A.CellTemplate.RowIndex}+AH{line222A.CellTemplate.RowIndex}+AH{line223A.CellTemplate.RowIndex}+AH{line224A.CellTemplate.RowIndex}+AH{line225A.CellTemplate.RowIndex}";
						sheetView.Cells[line224B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line2241B.CellTemplate.RowIndex}+AH{line2242B.CellTemplate.RowIndex}";
					}
					// Column C version, referencing column AI at each level.
					if (iCol == line2242C.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line221A.CellTemplate.RowIndex}+AI{line222A.CellTemplate.RowIndex}+AI{line223A.CellTemplate.RowIndex}+AI{line224A.CellTemplate.RowIndex}+AI{line225A.CellTemplate.RowIndex}";
						sheetView.Cells[line224C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line2241C.CellTemplate.RowIndex}+AI{line2242C.CellTemplate.RowIndex}";
					}
					// Column D version, referencing column AJ at each level.
					if (iCol == line2242D.CellTemplate.ColIndex)
					{
						sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
						sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line221A.CellTemplate.RowIndex}+AJ{line222A.CellTemplate.RowIndex}+AJ{line223A.CellTemplate.RowIndex}+AJ{line224A.CellTemplate.RowIndex}+AJ{line225A.CellTemplate.RowIndex}";
						sheetView.Cells[line224D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line2241D.CellTemplate.RowIndex}+AJ{line2242D.CellTemplate.RowIndex}";
					}
				}
				// This loop runs after the if-chain and separately from it, so one edit can
				// trigger both. It visits Tables[1] to Tables[8] and skips index 0, and it does
				// not stop at the first match. Tables must hold at least nine entries, or the
				// indexer throws and the catch logs it.
				for (int tableIndex = 1; tableIndex < 9; tableIndex++)
				{
					// The row is inside a table when it is between DataLocationTemplateRowStart
					// and start + RowsValues.Count, with both ends included. For example, start 60
					// with three row values covers rows 60 to 63, four row numbers. An empty table
					// still covers its start row.
					if (iRow >= toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart && iRow <= toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count)
					{
						// Tables 1 and 2 feed line21. Their column test uses line211's columns,
						// and they rewrite line2 and line21 as well as the table's own sum.
						if (tableIndex == 1 || tableIndex == 2)
						{
							if (iCol == line211A.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
								sheetView.Cells[line21A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line211A.CellTemplate.RowIndex}+AG{line212A.CellTemplate.RowIndex}";
								// The table's SUM cell is at zero-based row start - 3, which is
								// one-based row start - 2. It sums from one-based row start - 1 to
								// start + Count. For example, start 60 and Count 3 put
								// "SUM(AG59:AG63)" into one-based row 58 of the edited column.
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AG{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AG{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							// Column B counterpart, summing column AH over the same table range.
							if (iCol == line211B.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
								sheetView.Cells[line21B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line211B.CellTemplate.RowIndex}+AH{line212B.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AH{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AH{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							// Column C counterpart, summing column AI.
							if (iCol == line211C.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
								sheetView.Cells[line21C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line211C.CellTemplate.RowIndex}+AI{line212C.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AI{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AI{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							// Column D counterpart, summing column AJ.
							if (iCol == line211D.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
								sheetView.Cells[line21D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line211D.CellTemplate.RowIndex}+AJ{line212D.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AJ{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AJ{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
						}
						else if (tableIndex == 3 || tableIndex == 4 || tableIndex == 5 || tableIndex == 8)
						{
							// Tables 3, 4, 5 and 8 feed line22. The column test uses line221's
							// columns, and each match rewrites line2, the five-term line22 sum and
							// the table sum.
							if (iCol == line221A.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line221A.CellTemplate.RowIndex}+AG{line222A.CellTemplate.RowIndex}+AG{line223A.CellTemplate.RowIndex}+AG{line224A.CellTemplate.RowIndex}+AG{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AG{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AG{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							// Column B. As in the if-chain, the line22 target row and its terms
							// come from the A templates.
							if (iCol == line221B.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line221A.CellTemplate.RowIndex}+AH{line222A.CellTemplate.RowIndex}+AH{line223A.CellTemplate.RowIndex}+AH{line224A.CellTemplate.RowIndex}+AH{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AH{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AH{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							if (iCol == line221C.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line221A.CellTemplate.RowIndex}+AI{line222A.CellTemplate.RowIndex}+AI{line223A.CellTemplate.RowIndex}+AI{line224A.CellTemplate.RowIndex}+AI{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AI{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AI{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							if (iCol == line221D.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line221A.CellTemplate.RowIndex}+AJ{line222A.CellTemplate.RowIndex}+AJ{line223A.CellTemplate.RowIndex}+AJ{line224A.CellTemplate.RowIndex}+AJ{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AJ{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AJ{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
						}
						else if (tableIndex == 6 || tableIndex == 7)
						{
							// Tables 6 and 7 sit under line224, so each match rewrites four
							// formulas: line2, line22, line224 and the table's SUM cell. The
							// column test uses line2242's columns.
							if (iCol == line2242A.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line21A.CellTemplate.RowIndex}+AG{line22A.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line221A.CellTemplate.RowIndex}+AG{line222A.CellTemplate.RowIndex}+AG{line223A.CellTemplate.RowIndex}+AG{line224A.CellTemplate.RowIndex}+AG{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[line224A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AG{line2241A.CellTemplate.RowIndex}+AG{line2242A.CellTemplate.RowIndex}";
								// The table sum is written last, after the three fixed ancestor
								// formulas. The range is recomputed from the current
								// RowsValues.Count, so rows added to the table since the last edit
								// are included.
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AG{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AG{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							if (iCol == line2242B.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line21B.CellTemplate.RowIndex}+AH{line22B.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line221A.CellTemplate.RowIndex}+AH{line222A.CellTemplate.RowIndex}+AH{line223A.CellTemplate.RowIndex}+AH{line224A.CellTemplate.RowIndex}+AH{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[line224B.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AH{line2241B.CellTemplate.RowIndex}+AH{line2242B.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AH{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AH{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							if (iCol == line2242C.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line21C.CellTemplate.RowIndex}+AI{line22C.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line221A.CellTemplate.RowIndex}+AI{line222A.CellTemplate.RowIndex}+AI{line223A.CellTemplate.RowIndex}+AI{line224A.CellTemplate.RowIndex}+AI{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[line224C.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AI{line2241C.CellTemplate.RowIndex}+AI{line2242C.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AI{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AI{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
							if (iCol == line2242D.CellTemplate.ColIndex)
							{
								sheetView.Cells[line2D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line21D.CellTemplate.RowIndex}+AJ{line22D.CellTemplate.RowIndex}";
								sheetView.Cells[line22A.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line221A.CellTemplate.RowIndex}+AJ{line222A.CellTemplate.RowIndex}+AJ{line223A.CellTemplate.RowIndex}+AJ{line224A.CellTemplate.RowIndex}+AJ{line225A.CellTemplate.RowIndex}";
								sheetView.Cells[line224D.CellTemplate.RowIndex - 1, ((int)iCol - 1)].Formula = $"AJ{line2241D.CellTemplate.RowIndex}+AJ{line2242D.CellTemplate.RowIndex}";
								sheetView.Cells[toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 3, ((int)iCol - 1)].Formula = $"SUM(AJ{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1}:AJ{toKhaiInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + toKhaiInfo.Tables[tableIndex].RowsValues.Count})";
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The log entry carries the method name from reflection together with the
				// exception. Nothing is rethrown, so the edit stays in the sheet even when the
				// formulas were not all rewritten.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
