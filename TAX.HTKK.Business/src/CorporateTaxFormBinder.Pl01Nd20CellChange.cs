/*
 * Keeps the roll-up formulas of one multi-level summary section on spreadsheet sheet 16 in step
 * after a cell edit. The method first finds the section's fixed cells by path in the sheet's
 * metadata. From the edited row and column it then rewrites a sum formula in every ancestor of the
 * edited line, up to the grand total of the same column. A second pass checks whether the edit
 * fell inside one of eight repeating-row tables. If so, it also writes a SUM over that table's
 * rows and refreshes the line chain chosen by the table's index. Template row and column indexes
 * are used as-is in formula text and minus one when indexing Cells.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Handles a change at (iRow, iCol) on sheet 16. These use the same numbering as the
        /// template RowIndex and ColIndex, which is one more than the zero-based Spread index, as
        /// the `- 1` on every Cells access shows. Each formula lands in column iCol - 1, the column
        /// of the edited cell, so a total is rebuilt only in the column that was edited.
        /// ToKhaiInfo.SheetInfos[16] must describe the same sheet as winFpSpread.Sheets[16].
        /// </summary>
        public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
			try
			{
				// Sheet 16 in the Spread control and SheetInfos[16] in the metadata are paired by
				// the same index. Every Cells write below goes to this sheet.
				SheetView activeSheet = winFpSpread.Sheets[16];
				// Holds the StaticCells list used for the path lookups and the Tables list scanned
				// by the loop further down.
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
				HTKKCMCCellInfo totalA = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12a"));
				HTKKCMCCellInfo totalB = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12b"));
				HTKKCMCCellInfo totalC = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12c"));
				HTKKCMCCellInfo totalD = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12d"));
				HTKKCMCCellInfo line1A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
				HTKKCMCCellInfo line1B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12b"));
				HTKKCMCCellInfo line1C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12c"));
				HTKKCMCCellInfo line1D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12d"));
				HTKKCMCCellInfo line11A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12a"));
				HTKKCMCCellInfo line11B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12b"));
				HTKKCMCCellInfo line11C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12c"));
				HTKKCMCCellInfo line11D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12d"));
				HTKKCMCCellInfo line12A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12a"));
				HTKKCMCCellInfo line12B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12b"));
				HTKKCMCCellInfo line12C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12c"));
				HTKKCMCCellInfo line12D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12d"));
				HTKKCMCCellInfo line2A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
				HTKKCMCCellInfo line2B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12b"));
				HTKKCMCCellInfo line2C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12c"));
				HTKKCMCCellInfo line2D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12d"));
				HTKKCMCCellInfo line21A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12a"));
				HTKKCMCCellInfo line21B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12b"));
				HTKKCMCCellInfo line21C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12c"));
				HTKKCMCCellInfo line21D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12d"));
				HTKKCMCCellInfo line22A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12a"));
				HTKKCMCCellInfo line22B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12b"));
				HTKKCMCCellInfo line22C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12c"));
				HTKKCMCCellInfo line22D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12d"));
				HTKKCMCCellInfo line23A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12a"));
				HTKKCMCCellInfo line23B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12b"));
				HTKKCMCCellInfo line23C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12c"));
				HTKKCMCCellInfo line23D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12d"));
				HTKKCMCCellInfo line24A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12a"));
				HTKKCMCCellInfo line24B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12b"));
				HTKKCMCCellInfo line24C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12c"));
				HTKKCMCCellInfo line24D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12d"));
				HTKKCMCCellInfo line241A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
				HTKKCMCCellInfo line241B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
				HTKKCMCCellInfo line241C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
				HTKKCMCCellInfo line241D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
				HTKKCMCCellInfo line242A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
				HTKKCMCCellInfo line242B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
				HTKKCMCCellInfo line242C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
				HTKKCMCCellInfo line242D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
				HTKKCMCCellInfo line25A = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12a"));
				HTKKCMCCellInfo line25B = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12b"));
				HTKKCMCCellInfo line25C = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12c"));
				HTKKCMCCellInfo line25D = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12d"));
				if (iRow == line1A.CellTemplate.RowIndex || iRow == line2A.CellTemplate.RowIndex)
				{
					// Each column test picks both the target total (A to D) and the column letter
					// used in the formula text. Only one of the four tests can match a given iCol.
					if (iCol == line1A.CellTemplate.ColIndex)
					{
						// The letter AF is fixed text and does not follow iCol. AF is the 32nd
						// column in A1 notation, so the formula sums the right column only while
						// line1A's ColIndex is 32. The same holds for AG, AH and AI (33 to 35) in
						// the B, C and D branches.
						activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
					}
					if (iCol == line1B.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
					}
					if (iCol == line1C.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
					}
					if (iCol == line1D.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
					}
				}
				else if (iRow == line11A.CellTemplate.RowIndex || iRow == line12A.CellTemplate.RowIndex)
				{
					if (iCol == line11A.CellTemplate.ColIndex)
					{
						// The grand total is rewritten first. The next statement then rewrites its
						// line-1 input in the same column.
						activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
						activeSheet.Cells[line1A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line11A.CellTemplate.RowIndex, line12A.CellTemplate.RowIndex);
					}
					if (iCol == line11B.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
						activeSheet.Cells[line1B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line11B.CellTemplate.RowIndex, line12B.CellTemplate.RowIndex);
					}
					if (iCol == line11C.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
						activeSheet.Cells[line1C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line11C.CellTemplate.RowIndex, line12C.CellTemplate.RowIndex);
					}
					if (iCol == line11D.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
						activeSheet.Cells[line1D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line11D.CellTemplate.RowIndex, line12D.CellTemplate.RowIndex);
					}
				}
				else if (iRow == line21A.CellTemplate.RowIndex || iRow == line22A.CellTemplate.RowIndex || iRow == line23A.CellTemplate.RowIndex || iRow == line24A.CellTemplate.RowIndex || iRow == line25A.CellTemplate.RowIndex)
				{
					if (iCol == line21A.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
					}
					if (iCol == line21B.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
						// The target row comes from line2A for all four columns; only the column
						// (iCol - 1) and the letter change. The row numbers in the text are
						// likewise taken from the A cells.
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
					}
					if (iCol == line21C.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
					}
					if (iCol == line21D.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
					}
				}
				else if (iRow == line241A.CellTemplate.RowIndex || iRow == line242A.CellTemplate.RowIndex)
				{
					if (iCol == line242A.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
						activeSheet.Cells[line24A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line241A.CellTemplate.RowIndex, line242A.CellTemplate.RowIndex);
					}
					if (iCol == line242B.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
						activeSheet.Cells[line24B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line241B.CellTemplate.RowIndex, line242B.CellTemplate.RowIndex);
					}
					if (iCol == line242C.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
						activeSheet.Cells[line24C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line241C.CellTemplate.RowIndex, line242C.CellTemplate.RowIndex);
					}
					if (iCol == line242D.CellTemplate.ColIndex)
					{
						activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
						activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
						activeSheet.Cells[line24D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line241D.CellTemplate.RowIndex, line242D.CellTemplate.RowIndex);
					}
				}
				// Runs after the fixed-line branches, not instead of them, so one edit can trigger
				// both passes. Tables is indexed from 1 to 8, so entry 0 is never visited and
				// Tables needs at least nine entries. An index out of range throws into the catch
				// below.
				int tableIndex = 1;
				// The loop has no break. If iRow falls inside the ranges of several tables, each
				// of them gets its formulas rewritten.
				while (tableIndex <= 8)
				{
					// The test is inclusive at both ends, so it covers Count + 1 rows. For
					// example, with a start of 40 and three entries in RowsValues, rows 40 to 43
					// match.
					if (iRow >= sheetInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart && iRow <= sheetInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + sheetInfo.Tables[tableIndex].RowsValues.Count)
					{
						// rowStart and rowEnd repeat the bounds from the test. They also drive the
						// SUM range and the row where that SUM is placed.
						int rowStart = sheetInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart;
						// With the example above, rowEnd = 40 + 3 = 43.
						int rowEnd = sheetInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart + sheetInfo.Tables[tableIndex].RowsValues.Count;
						if (tableIndex == 1 || tableIndex == 2)
						{
							if (iCol == line11A.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
								activeSheet.Cells[line1A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line11A.CellTemplate.RowIndex, line12A.CellTemplate.RowIndex);
								// With rowStart 40 and rowEnd 43, "SUM(AF39:AF43)" is written to
								// Cells[37, iCol - 1], which is A1 row 38. So the range begins one
								// row above rowStart and the formula sits two rows above it. A
								// table with no entries in RowsValues still gets the two-row sum
								// AF39:AF40.
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AF{0}:AF{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line11B.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
								activeSheet.Cells[line1B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line11B.CellTemplate.RowIndex, line12B.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line11C.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
								activeSheet.Cells[line1C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line11C.CellTemplate.RowIndex, line12C.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line11D.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
								activeSheet.Cells[line1D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line11D.CellTemplate.RowIndex, line12D.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", rowStart - 1, rowEnd);
							}
						}
						else if (tableIndex == 3 || tableIndex == 4 || tableIndex == 5 || tableIndex == 8)
						{
							if (iCol == line21A.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								// Same placement as the line-1 tables: the SUM covers rowStart - 1
								// to rowEnd and is written two A1 rows above rowStart.
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AF{0}:AF{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line21B.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line21C.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line21D.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", rowStart - 1, rowEnd);
							}
						}
						else if (tableIndex == 6 || tableIndex == 7)
						{
							if (iCol == line242A.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line1A.CellTemplate.RowIndex, line2A.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[line24A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AF{0}+AF{1}", line241A.CellTemplate.RowIndex, line242A.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AF{0}:AF{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line242B.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line1B.CellTemplate.RowIndex, line2B.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[line24B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", line241B.CellTemplate.RowIndex, line242B.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line242C.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line1C.CellTemplate.RowIndex, line2C.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[line24C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", line241C.CellTemplate.RowIndex, line242C.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", rowStart - 1, rowEnd);
							}
							if (iCol == line242D.CellTemplate.ColIndex)
							{
								activeSheet.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line1D.CellTemplate.RowIndex, line2D.CellTemplate.RowIndex);
								activeSheet.Cells[line2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", line21A.CellTemplate.RowIndex, line22A.CellTemplate.RowIndex, line23A.CellTemplate.RowIndex, line24A.CellTemplate.RowIndex, line25A.CellTemplate.RowIndex);
								activeSheet.Cells[line24D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", line241D.CellTemplate.RowIndex, line242D.CellTemplate.RowIndex);
								activeSheet.Cells[rowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", rowStart - 1, rowEnd);
							}
						}
					}
					// Moves to the next table whether or not the current one matched.
					tableIndex++;
				}
			}
			catch (Exception ex)
			{
				// Logs the exception under this method's name and does not rethrow. The caller
				// sees no failure, and formulas written before the exception stay on the sheet.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
