/*
 * Rebuilds the sum formulas in section III, row II of sheet 16 after one cell changes, so that
 * each parent row totals its child rows. The caller passes the changed cell's 1-based row and
 * column. The method finds the static cells of the row tree by their path strings and picks the
 * level that holds the edited row. It then writes A1-style formulas into that row's ancestors, in
 * the edited column only. A loop then checks whether the row falls inside one of tables 1 to 8,
 * and if so it also rewrites that table's SUM formula and the ancestor chain the table belongs to.
 * Any exception is logged and swallowed.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Reflection;

using FarPoint.Win.Spread;
using Newtonsoft.Json;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
	public partial class CorporateTaxForm03Binder
	{
		/// <summary>
		/// Writes formulas only and computes no values; the spread works out the results. iRow and
		/// iCol use the same 1-based numbering as CellTemplate.RowIndex and ColIndex, because the
		/// code compares them directly and subtracts 1 only when it indexes sheetView.Cells. A
		/// column that matches none of the four value columns of the matched level gets no
		/// static-row update. It still reaches the table loop, where the same column checks apply.
		/// </summary>
		public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			// Everything is inside one try. A path that Find cannot resolve leaves a null, and the
			// first dereference of it throws. An index past the end of Sheets, SheetInfos or
			// Tables also throws. In each case the catch logs the error and the method returns
			// quietly, and any formulas already written before the failure stay in place.
			try
			{
				// The spread sheet and its description are both taken at index 16, so the two
				// collections must list the sheets in the same order.
				SheetView sheetView = winFpSpread.Sheets[16];
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
				// Each lookup scans StaticCells for an exact path match and keeps the first hit,
				// or null if there is none. The suffixes ct12a to ct12d are the four value columns
				// of one row. The formulas below show the tree: II = II_1 + II_2, II_1 = 1.1 +
				// 1.2, II_2 = 2.1 + 2.2 + 2.3 + 2.4 + 2.5, and 2.4 = 2.4.1 + 2.4.2.
				HTKKCMCCellInfo cellII_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12a"));
				HTKKCMCCellInfo cellII_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12b"));
				HTKKCMCCellInfo cellII_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12c"));
				HTKKCMCCellInfo cellII_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12d"));
				// Cells of row II_1, which holds the total of rows 1.1 and 1.2 and is itself one
				// of the two addends of row II.
				HTKKCMCCellInfo cellII1_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
				HTKKCMCCellInfo cellII1_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12b"));
				HTKKCMCCellInfo cellII1_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12c"));
				HTKKCMCCellInfo cellII1_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12d"));
				// Leaf rows under II_1. An edit here changes two levels: II_1 and then II.
				HTKKCMCCellInfo cellII11_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12a"));
				HTKKCMCCellInfo cellII11_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12b"));
				HTKKCMCCellInfo cellII11_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12c"));
				HTKKCMCCellInfo cellII11_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12d"));
				HTKKCMCCellInfo cellII12_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12a"));
				HTKKCMCCellInfo cellII12_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12b"));
				HTKKCMCCellInfo cellII12_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12c"));
				HTKKCMCCellInfo cellII12_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12d"));
				// Cells of row II_2, whose formula adds all five rows 2.1 to 2.5.
				HTKKCMCCellInfo cellII2_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
				HTKKCMCCellInfo cellII2_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12b"));
				HTKKCMCCellInfo cellII2_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12c"));
				HTKKCMCCellInfo cellII2_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12d"));
				// Children of II_2. Apart from 2.4, these rows have no sub-rows that the formulas
				// reference.
				HTKKCMCCellInfo cellII21_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12a"));
				HTKKCMCCellInfo cellII21_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12b"));
				HTKKCMCCellInfo cellII21_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12c"));
				HTKKCMCCellInfo cellII21_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12d"));
				HTKKCMCCellInfo cellII22_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12a"));
				HTKKCMCCellInfo cellII22_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12b"));
				HTKKCMCCellInfo cellII22_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12c"));
				HTKKCMCCellInfo cellII22_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12d"));
				HTKKCMCCellInfo cellII23_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12a"));
				HTKKCMCCellInfo cellII23_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12b"));
				HTKKCMCCellInfo cellII23_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12c"));
				HTKKCMCCellInfo cellII23_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12d"));
				// Row 2.4 is both a child of II_2 and the total of 2.4.1 and 2.4.2, so an edit
				// below it reaches three levels.
				HTKKCMCCellInfo cellII24_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12a"));
				HTKKCMCCellInfo cellII24_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12b"));
				HTKKCMCCellInfo cellII24_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12c"));
				HTKKCMCCellInfo cellII24_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12d"));
				// Deepest leaf rows in the tree. An edit here rewrites the formulas of 2.4, II_2
				// and II.
				HTKKCMCCellInfo cellII241_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
				HTKKCMCCellInfo cellII241_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
				HTKKCMCCellInfo cellII241_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
				HTKKCMCCellInfo cellII241_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
				HTKKCMCCellInfo cellII242_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
				HTKKCMCCellInfo cellII242_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
				HTKKCMCCellInfo cellII242_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
				HTKKCMCCellInfo cellII242_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
				HTKKCMCCellInfo cellII25_A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12a"));
				HTKKCMCCellInfo cellII25_B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12b"));
				HTKKCMCCellInfo cellII25_C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12c"));
				HTKKCMCCellInfo cellII25_D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12d"));
				// Only the _A cell's RowIndex is tested, so this relies on the a to d cells of
				// each row sharing one row. The else-if chain checks the levels from the top down
				// and stops at the first match. An edit on row II_1 or II_2 only needs the formula
				// of row II, their single parent.
				if (iRow == cellII1_A.CellTemplate.RowIndex || iRow == cellII2_A.CellTemplate.RowIndex)
				{
					// The formula text names each column by letter: AF for a, AG for b, AH for c
					// and AI for d. It does not derive the letter from ColIndex, so the template
					// columns and these letters must stay in agreement.
					if (iCol == cellII1_A.CellTemplate.ColIndex)
					{
						// The Cells indexer is 0-based while the formula rows are 1-based, which
						// is why 1 is subtracted. Example: II at row 40, II_1 at 41, II_2 at 44,
						// iCol 32 gives Cells[39, 31].Formula = "AF41+AF44".
						sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
					}
					// The same rewrite for column b. The target column comes from iCol, which
					// equals the b cell's ColIndex at this point.
					if (iCol == cellII1_B.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
					}
					if (iCol == cellII1_C.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
					}
					if (iCol == cellII1_D.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
					}
				}
				else if (iRow == cellII11_A.CellTemplate.RowIndex || iRow == cellII12_A.CellTemplate.RowIndex)
				{
					// An edit on row 1.1 or 1.2 rewrites both ancestors, II and II_1, in the
					// edited column. The two writes target different cells and do not depend on
					// each other.
					if (iCol == cellII11_A.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
						// Row II_1 becomes the sum of 1.1 and 1.2. Example: 1.1 at row 42 and 1.2
						// at row 43 give "AF42+AF43" in the II_1 cell.
						sheetView.Cells[cellII1_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII11_A.CellTemplate.RowIndex}+AF{cellII12_A.CellTemplate.RowIndex}";
					}
					if (iCol == cellII11_B.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
						sheetView.Cells[cellII1_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII11_B.CellTemplate.RowIndex}+AG{cellII12_B.CellTemplate.RowIndex}";
					}
					if (iCol == cellII11_C.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
						sheetView.Cells[cellII1_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII11_C.CellTemplate.RowIndex}+AH{cellII12_C.CellTemplate.RowIndex}";
					}
					if (iCol == cellII11_D.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
						sheetView.Cells[cellII1_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII11_D.CellTemplate.RowIndex}+AI{cellII12_D.CellTemplate.RowIndex}";
					}
				}
				else if (iRow == cellII21_A.CellTemplate.RowIndex || iRow == cellII22_A.CellTemplate.RowIndex || iRow == cellII23_A.CellTemplate.RowIndex || iRow == cellII24_A.CellTemplate.RowIndex || iRow == cellII25_A.CellTemplate.RowIndex)
				{
					// An edit on any of rows 2.1 to 2.5 rewrites II and II_2. The column test uses
					// the 2.1 cells, which relies on all five rows sharing the same four columns.
					if (iCol == cellII21_A.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
						// All five children are listed. Row 2.4 is itself a formula, so II_2
						// includes 2.4.1 and 2.4.2 through it.
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII21_A.CellTemplate.RowIndex}+AF{cellII22_A.CellTemplate.RowIndex}+AF{cellII23_A.CellTemplate.RowIndex}+AF{cellII24_A.CellTemplate.RowIndex}+AF{cellII25_A.CellTemplate.RowIndex}";
					}
					if (iCol == cellII21_B.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
						// Row numbers here come from the _A cells while the letter AG selects
						// column b. This is correct as long as each b cell sits on the same row as
						// its a cell.
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII21_A.CellTemplate.RowIndex}+AG{cellII22_A.CellTemplate.RowIndex}+AG{cellII23_A.CellTemplate.RowIndex}+AG{cellII24_A.CellTemplate.RowIndex}+AG{cellII25_A.CellTemplate.RowIndex}";
					}
					if (iCol == cellII21_C.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII21_A.CellTemplate.RowIndex}+AH{cellII22_A.CellTemplate.RowIndex}+AH{cellII23_A.CellTemplate.RowIndex}+AH{cellII24_A.CellTemplate.RowIndex}+AH{cellII25_A.CellTemplate.RowIndex}";
					}
					if (iCol == cellII21_D.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII21_A.CellTemplate.RowIndex}+AI{cellII22_A.CellTemplate.RowIndex}+AI{cellII23_A.CellTemplate.RowIndex}+AI{cellII24_A.CellTemplate.RowIndex}+AI{cellII25_A.CellTemplate.RowIndex}";
					}
				}
				else if (iRow == cellII241_A.CellTemplate.RowIndex || iRow == cellII242_A.CellTemplate.RowIndex)
				{
					// An edit on 2.4.1 or 2.4.2 rewrites three levels: II, II_2 and 2.4. The
					// column test uses the 2.4.2 cells, so it relies on both leaf rows having the
					// same columns.
					if (iCol == cellII242_A.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII21_A.CellTemplate.RowIndex}+AF{cellII22_A.CellTemplate.RowIndex}+AF{cellII23_A.CellTemplate.RowIndex}+AF{cellII24_A.CellTemplate.RowIndex}+AF{cellII25_A.CellTemplate.RowIndex}";
						// Example: 2.4 at row 47, 2.4.1 at 48 and 2.4.2 at 49 give Cells[46, iCol
						// - 1].Formula = "AF48+AF49".
						sheetView.Cells[cellII24_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII241_A.CellTemplate.RowIndex}+AF{cellII242_A.CellTemplate.RowIndex}";
					}
					if (iCol == cellII242_B.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII21_A.CellTemplate.RowIndex}+AG{cellII22_A.CellTemplate.RowIndex}+AG{cellII23_A.CellTemplate.RowIndex}+AG{cellII24_A.CellTemplate.RowIndex}+AG{cellII25_A.CellTemplate.RowIndex}";
						sheetView.Cells[cellII24_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII241_B.CellTemplate.RowIndex}+AG{cellII242_B.CellTemplate.RowIndex}";
					}
					if (iCol == cellII242_C.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII21_A.CellTemplate.RowIndex}+AH{cellII22_A.CellTemplate.RowIndex}+AH{cellII23_A.CellTemplate.RowIndex}+AH{cellII24_A.CellTemplate.RowIndex}+AH{cellII25_A.CellTemplate.RowIndex}";
						sheetView.Cells[cellII24_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII241_C.CellTemplate.RowIndex}+AH{cellII242_C.CellTemplate.RowIndex}";
					}
					if (iCol == cellII242_D.CellTemplate.ColIndex)
					{
						sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
						sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII21_A.CellTemplate.RowIndex}+AI{cellII22_A.CellTemplate.RowIndex}+AI{cellII23_A.CellTemplate.RowIndex}+AI{cellII24_A.CellTemplate.RowIndex}+AI{cellII25_A.CellTemplate.RowIndex}";
						sheetView.Cells[cellII24_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII241_D.CellTemplate.RowIndex}+AI{cellII242_D.CellTemplate.RowIndex}";
					}
				}
				// The loop visits Tables[1] through Tables[8] and never Tables[0]. It runs whether
				// or not a static branch above matched, and it never breaks. Every table whose
				// range contains iRow is therefore handled in turn.
				for (int i = 1; i < 9; i++)
				{
					// The accepted range is inclusive at both ends, from
					// DataLocationTemplateRowStart to DataLocationTemplateRowStart +
					// RowsValues.Count. Example: start 60 and count 4 accept rows 60 to 64 and
					// skip rows 59 and 65.
					if (iRow < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart || iRow > sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count)
					{
						continue;
					}
					// The cases group the tables by the ancestor chain they rewrite. Tables 1 and
					// 2 use the II_1 chain, tables 3, 4, 5 and 8 use the II_2 chain, and tables 6
					// and 7 use the II_2.4 chain. Each case then adds the table's own SUM. Any
					// other index would do nothing here, but the loop bounds never produce one.
					switch (i)
					{
					case 1:
					case 2:
						// This case tests the column against the 1.1 cells, so a table in this
						// group only gets updates in columns shared with row 1.1.
						if (iCol == cellII11_A.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
							sheetView.Cells[cellII1_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII11_A.CellTemplate.RowIndex}+AF{cellII12_A.CellTemplate.RowIndex}";
							// The table's total cell is at 0-based row start - 3, which is A1 row
							// start - 2. It sums from A1 row start - 1 through start + count.
							// Example: start 60, count 4 gives Cells[57, iCol - 1].Formula =
							// "SUM(AF59:AF64)". The range is rebuilt from the current
							// RowsValues.Count on every call.
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AF{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AF{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII11_B.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
							sheetView.Cells[cellII1_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII11_B.CellTemplate.RowIndex}+AG{cellII12_B.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AG{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AG{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII11_C.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
							sheetView.Cells[cellII1_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII11_C.CellTemplate.RowIndex}+AH{cellII12_C.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AH{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AH{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII11_D.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
							sheetView.Cells[cellII1_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII11_D.CellTemplate.RowIndex}+AI{cellII12_D.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AI{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AI{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						// Without this break, control would not fall through to the next group,
						// because C# requires a break in each non-empty case.
						break;
					case 3:
					case 4:
					case 5:
					case 8:
						// This case repeats the II_2 branch above for edits inside tables 3, 4, 5
						// and 8, then writes the table SUM.
						if (iCol == cellII21_A.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
							// This matches the static II_2 formula, so an edit inside a table and
							// an edit on a child row leave the same text in the II_2 cell.
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII21_A.CellTemplate.RowIndex}+AF{cellII22_A.CellTemplate.RowIndex}+AF{cellII23_A.CellTemplate.RowIndex}+AF{cellII24_A.CellTemplate.RowIndex}+AF{cellII25_A.CellTemplate.RowIndex}";
							// The same row arithmetic as in tables 1 and 2. It uses this table's
							// own start and count, so each table gets its own SUM cell and range.
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AF{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AF{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII21_B.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
							// Row numbers are taken from the _A cells, with the letter AG
							// selecting column b, as in the static branch.
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII21_A.CellTemplate.RowIndex}+AG{cellII22_A.CellTemplate.RowIndex}+AG{cellII23_A.CellTemplate.RowIndex}+AG{cellII24_A.CellTemplate.RowIndex}+AG{cellII25_A.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AG{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AG{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII21_C.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII21_A.CellTemplate.RowIndex}+AH{cellII22_A.CellTemplate.RowIndex}+AH{cellII23_A.CellTemplate.RowIndex}+AH{cellII24_A.CellTemplate.RowIndex}+AH{cellII25_A.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AH{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AH{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII21_D.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII21_A.CellTemplate.RowIndex}+AI{cellII22_A.CellTemplate.RowIndex}+AI{cellII23_A.CellTemplate.RowIndex}+AI{cellII24_A.CellTemplate.RowIndex}+AI{cellII25_A.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AI{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AI{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						break;
					case 6:
					case 7:
						// For tables 6 and 7 the column test uses the 2.4.2 cells. Each match
						// writes four formulas: II, II_2, 2.4 and the table SUM.
						if (iCol == cellII242_A.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII1_A.CellTemplate.RowIndex}+AF{cellII2_A.CellTemplate.RowIndex}";
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII21_A.CellTemplate.RowIndex}+AF{cellII22_A.CellTemplate.RowIndex}+AF{cellII23_A.CellTemplate.RowIndex}+AF{cellII24_A.CellTemplate.RowIndex}+AF{cellII25_A.CellTemplate.RowIndex}";
							// Row 2.4 becomes the sum of 2.4.1 and 2.4.2 again. II_2 then picks up
							// the change through its AF reference to the 2.4 row.
							sheetView.Cells[cellII24_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AF{cellII241_A.CellTemplate.RowIndex}+AF{cellII242_A.CellTemplate.RowIndex}";
							// Example: start 80, count 2 gives Cells[77, iCol - 1].Formula =
							// "SUM(AF79:AF82)", and the loop accepts edits on rows 80 to 82.
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AF{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AF{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII242_B.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII1_B.CellTemplate.RowIndex}+AG{cellII2_B.CellTemplate.RowIndex}";
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII21_A.CellTemplate.RowIndex}+AG{cellII22_A.CellTemplate.RowIndex}+AG{cellII23_A.CellTemplate.RowIndex}+AG{cellII24_A.CellTemplate.RowIndex}+AG{cellII25_A.CellTemplate.RowIndex}";
							sheetView.Cells[cellII24_B.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AG{cellII241_B.CellTemplate.RowIndex}+AG{cellII242_B.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AG{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AG{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII242_C.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII1_C.CellTemplate.RowIndex}+AH{cellII2_C.CellTemplate.RowIndex}";
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII21_A.CellTemplate.RowIndex}+AH{cellII22_A.CellTemplate.RowIndex}+AH{cellII23_A.CellTemplate.RowIndex}+AH{cellII24_A.CellTemplate.RowIndex}+AH{cellII25_A.CellTemplate.RowIndex}";
							// The row comes from the 2.4 c cell and the letter AH selects column
							// c. Unlike the II_2 line above it, this line uses the cell's own row.
							sheetView.Cells[cellII24_C.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AH{cellII241_C.CellTemplate.RowIndex}+AH{cellII242_C.CellTemplate.RowIndex}";
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AH{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AH{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						if (iCol == cellII242_D.CellTemplate.ColIndex)
						{
							sheetView.Cells[cellII_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII1_D.CellTemplate.RowIndex}+AI{cellII2_D.CellTemplate.RowIndex}";
							sheetView.Cells[cellII2_A.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII21_A.CellTemplate.RowIndex}+AI{cellII22_A.CellTemplate.RowIndex}+AI{cellII23_A.CellTemplate.RowIndex}+AI{cellII24_A.CellTemplate.RowIndex}+AI{cellII25_A.CellTemplate.RowIndex}";
							sheetView.Cells[cellII24_D.CellTemplate.RowIndex - 1, (int)(iCol - 1)].Formula = $"AI{cellII241_D.CellTemplate.RowIndex}+AI{cellII242_D.CellTemplate.RowIndex}";
							// This is the last write for column d. Only this table's SUM is
							// rewritten here; other tables whose range also holds iRow get theirs
							// on later loop passes.
							sheetView.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)(iCol - 1)].Formula = $"SUM(AI{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1}:AI{sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count})";
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// The log entry carries the method name, read through reflection, together with
				// the exception. The exception is not rethrown, so the caller gets no sign that
				// the formulas may be only partly updated.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
	}
}
