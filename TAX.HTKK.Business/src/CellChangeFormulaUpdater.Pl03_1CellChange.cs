/*
 * Keeps the total formulas of one spreadsheet sheet in step after a user edits a cell on it. The
 * method first looks up, by path, the template positions of the Dong_II rows and their nested
 * child rows (II_1, the 1.x rows, II_2, the 2.x rows and the 2.4.x rows). It then works out which
 * group the edited row belongs to and rewrites the formula of each ancestor total in the edited
 * column. Next it checks tables 1 to 8 of the sheet; when the edit falls inside one of their data
 * ranges, it rewrites the ancestors tied to that table as well as the table's own SUM row. Last,
 * an edit within the eleven rows above the ct06 cell copies the value from column AN of the ct06
 * row into that cell.
 */
using FarPoint.Win.Spread;
using System;
using System.Linq;

namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        /// <summary>
        /// iRow and iCol are compared directly with CellTemplate.RowIndex and ColIndex, and are
        /// reduced by one before indexing sv.Cells. So they use the same one-based numbering as the
        /// templates, while the FarPoint Cells indexer is zero-based. For example, an edit reported
        /// at column 33 writes into sv.Cells[..., 32]. Only the sheet at idxPL03_01GDLK_ND132 is
        /// changed, and ToKhaiInfo supplies its cell templates and table layout.
        /// </summary>
        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // A missing path below makes its lookup return null and later throw a
            // NullReferenceException. That exception, or an out-of-range table index, lands in the
            // catch. Formulas written before the failure stay in place and the remaining steps are
            // skipped.
            try
            {

                // The FarPoint sheet and the template sheet info come from the same index, so
                // positions read from the templates apply to the matching spread sheet.
                SheetView sv = winFpSpread.Sheets[idxPL03_01GDLK_ND132];
                // StaticCells holds the fixed template cells, each found below by its full path
                // string. The paths must match the template text exactly, because Equals is case-
                // and character-exact.
                Utilities.Entity.HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132];
                // Dong_II is the top total. Each of its a, b, c and d cells is rewritten as the
                // sum of the Dong_II_1 and Dong_II_2 cells in the same column. Find returns null
                // for a missing path, and that only surfaces when the cell's CellTemplate is read
                // further down.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));

                // Dong_II_1 is the first part of Dong_II and is itself totalled from the 1.1 and
                // 1.2 rows.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a1 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b1 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c1 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d1 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));

                // The 1.1 row is a leaf under Dong_II_1. Its column positions are used both in the
                // row branch below and in the column test for tables 1 and 2.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a11 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b11 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c11 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d11 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));

                // The 1.2 row is the second leaf under Dong_II_1. An edit on either 1.1 or 1.2
                // rewrites both Dong_II_1 and Dong_II.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a12 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b12 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c12 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d12 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));

                // Dong_II_2 is the second part of Dong_II and is totalled from the five rows 2.1
                // to 2.5.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a2 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b2 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c2 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d2 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));

                // The 2.1 cells serve as the column test for the 2.x row branch and for tables 3,
                // 4, 5 and 8.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a21 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b21 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c21 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d21 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));

                // The 2.2 and 2.3 rows only appear as terms in the Dong_II_2 sum and as row
                // matches in the 2.x branch.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a22 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b22 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c22 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d22 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));

                Utilities.Entity.HTKKCMCCellInfo cell12ct12a23 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b23 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c23 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d23 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));

                // The 2.4 row is both a child of Dong_II_2 and the parent of 2.4.1 and 2.4.2, so
                // it gets its own formula when either of those changes.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a24 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b24 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c24 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d24 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));

                // 2.4.1 and 2.4.2 are the deepest leaves. An edit there rewrites three levels:
                // 2.4, Dong_II_2 and Dong_II.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));

                // The 2.4.2 cells serve as the column test for the 2.4.x branch and for tables 6
                // and 7.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));

                // The 2.5 row is the last of the five terms summed into Dong_II_2.
                Utilities.Entity.HTKKCMCCellInfo cell12ct12a25 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12b25 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12c25 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
                Utilities.Entity.HTKKCMCCellInfo cell12ct12d25 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));

                // Each row group is recognised only by the row of its ct12a cell, so any column on
                // that row enters the branch, and the inner checks decide whether anything is
                // written. The branches form an else-if chain, so only the first group whose row
                // matches is handled.
                if (iRow == cell12ct12a1.CellTemplate.RowIndex || iRow == cell12ct12a2.CellTemplate.RowIndex)
                {
                    // Each inner check compares iCol with one of the a, b, c or d column
                    // positions. An edit in any other column of these rows writes nothing here.
                    // The target column is iCol itself, so a total is always written into the same
                    // column that was edited.
                    if (iCol == cell12ct12a1.CellTemplate.ColIndex)
                    {
                        // The formula names columns AG, AH, AI and AJ directly instead of using
                        // ColIndex, so the a, b, c and d cells have to sit in those columns for
                        // the sums to reach them. For example, with Dong_II_1 at row 20 and
                        // Dong_II_2 at row 25, Dong_II's cell gets "AG20+AG25".
                        sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12b1.CellTemplate.ColIndex)
                    {
                        // The b column uses letter AH, the same pattern as the a column shifted by
                        // one letter. c and d follow with AI and AJ.
                        sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12c1.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12d1.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == cell12ct12a11.CellTemplate.RowIndex || iRow == cell12ct12a12.CellTemplate.RowIndex)
                {
                    // An edit in 1.1 or 1.2 changes Dong_II_1, which feeds Dong_II, so both levels
                    // are rewritten, the outer one first.
                    if (iCol == cell12ct12a11.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                        // Dong_II_1 becomes the sum of 1.1 and 1.2 in the edited column. For
                        // example, with those rows at 21 and 22 it gets "AG21+AG22".
                        sv.Cells[cell12ct12a1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a11.CellTemplate.RowIndex, cell12ct12a12.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12b11.CellTemplate.ColIndex)
                    {
                        // Dong_II's row is read from the b cell here, and Dong_II_1's row from the
                        // b cell of that row, so the target column stays the edited one.
                        sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12b1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b11.CellTemplate.RowIndex, cell12ct12b12.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12c11.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12c1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c11.CellTemplate.RowIndex, cell12ct12c12.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12d11.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12d1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d11.CellTemplate.RowIndex, cell12ct12d12.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == cell12ct12a21.CellTemplate.RowIndex || iRow == cell12ct12a22.CellTemplate.RowIndex || iRow == cell12ct12a23.CellTemplate.RowIndex || iRow == cell12ct12a24.CellTemplate.RowIndex || iRow == cell12ct12a25.CellTemplate.RowIndex)
                {
                    // For rows 2.1 to 2.5 the Dong_II_2 total is rebuilt from all five children,
                    // not just the edited one. The resulting formula is therefore the same
                    // whichever of the five rows changed.
                    if (iCol == cell12ct12a21.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                        // For example, with 2.1 to 2.5 on rows 26, 27, 28, 29 and 32, the result
                        // is "AG26+AG27+AG28+AG29+AG32". Rows 30 and 31 are skipped because they
                        // belong to 2.4's own children.
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12b21.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                        // The target row is read from the a cell of Dong_II_2 while the column
                        // comes from iCol, so the formula lands in the edited column of that row.
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12c21.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12d21.CellTemplate.ColIndex)
                    {
                        // Dong_II's d cell is rewritten in the same way as in the first branch, so
                        // the top total always covers both of its parts.
                        sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == cell12ct12a241.CellTemplate.RowIndex || iRow == cell12ct12a242.CellTemplate.RowIndex)
                {
                    // In this branch the column test uses the 2.4.2 cells' ColIndex for an edit on
                    // either leaf row.
                    if (iCol == cell12ct12a242.CellTemplate.ColIndex)
                    {
                        // Three writes follow in outer-to-inner order: Dong_II, Dong_II_2, and
                        // then 2.4.
                        sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                        // 2.4 becomes the sum of its two leaves. For example, with 2.4.1 at row 30
                        // and 2.4.2 at row 31 it gets "AG30+AG31".
                        sv.Cells[cell12ct12a24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a241.CellTemplate.RowIndex, cell12ct12a242.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12b242.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                        // The 2.4 formula for column b uses AH with the rows of the b cells of
                        // 2.4.1 and 2.4.2.
                        sv.Cells[cell12ct12b24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b241.CellTemplate.RowIndex, cell12ct12b242.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12c242.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12c24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c241.CellTemplate.RowIndex, cell12ct12c242.CellTemplate.RowIndex);
                    }
                    if (iCol == cell12ct12d242.CellTemplate.ColIndex)
                    {
                        sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                        sv.Cells[cell12ct12d24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d241.CellTemplate.RowIndex, cell12ct12d242.CellTemplate.RowIndex);
                    }
                }
                //Xử lý tính tổng


                for (int i = 1; i < 9; i++)
                {
                    // The loop visits Tables 1 to 8; index 0 is never visited, and the list needs
                    // at least nine entries. The range check includes both ends. For example, with
                    // start 50 and 3 rows, edits in rows 50 to 53 match. The loop runs after the
                    // else-if chain and independently of it, and it does not stop at a match, so
                    // one edit can trigger both parts and several tables if their ranges overlap.
                    if (iRow >= sheet.Tables[i].Location.DataLocationTemplateRowStart && iRow <= sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count)
                    {
                        //Bảng 1, 2
                        if (i == 1 || i == 2)
                        {
                            // Tables 1 and 2 sit under Dong_II_1. The column test uses the 1.1
                            // cells, and the same two ancestor formulas as in the 1.1/1.2 row
                            // branch are written before the table's own total.
                            if (iCol == cell12ct12a11.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a11.CellTemplate.RowIndex, cell12ct12a12.CellTemplate.RowIndex);
                                // The table total goes into zero-based row
                                // DataLocationTemplateRowStart - 3, which is one-based row start -
                                // 2. It sums one-based rows start - 1 through start + Count. For
                                // example, with start 50 and 3 rows, it writes SUM(AG49:AG53) into
                                // sheet row 48. The range is rebuilt on each call from the current
                                // RowsValues.Count.
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12b11.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12b1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b11.CellTemplate.RowIndex, cell12ct12b12.CellTemplate.RowIndex);
                                // Same total for column AH. The target row depends only on the
                                // table, so every column's total for one table sits on the same
                                // row.
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12c11.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12c1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c11.CellTemplate.RowIndex, cell12ct12c12.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12d11.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12d1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d11.CellTemplate.RowIndex, cell12ct12d12.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                        }
                        ////Bảng 3, 4, 5, 8
                        else if (i == 3 || i == 4 || i == 5 || i == 8)
                        {
                            // Tables 3, 4, 5 and 8 sit under Dong_II_2. The column test uses the
                            // 2.1 cells, and Dong_II and Dong_II_2 are rewritten before the table
                            // total.
                            if (iCol == cell12ct12a21.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                // The table's SUM row is computed exactly as for tables 1 and 2,
                                // using this table's own start and row count.
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12b21.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12c21.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12d21.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                        }
                        ////Bảng 6, 7
                        else if (i == 6 || i == 7)
                        {
                            // Tables 6 and 7 sit under 2.4, so three ancestor levels plus the
                            // table total are rewritten. The column test uses the 2.4.2 cells.
                            if (iCol == cell12ct12a242.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a1.CellTemplate.RowIndex, cell12ct12a2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                // 2.4 is rebuilt from its two leaves before the table total is
                                // written, matching the 2.4.x row branch.
                                sv.Cells[cell12ct12a24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell12ct12a241.CellTemplate.RowIndex, cell12ct12a242.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12b242.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b1.CellTemplate.RowIndex, cell12ct12b2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12b24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell12ct12b241.CellTemplate.RowIndex, cell12ct12b242.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12c242.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c1.CellTemplate.RowIndex, cell12ct12c2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12c24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell12ct12c241.CellTemplate.RowIndex, cell12ct12c242.CellTemplate.RowIndex);
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                            if (iCol == cell12ct12d242.CellTemplate.ColIndex)
                            {
                                sv.Cells[cell12ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d1.CellTemplate.RowIndex, cell12ct12d2.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12a2.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell12ct12a21.CellTemplate.RowIndex, cell12ct12a22.CellTemplate.RowIndex, cell12ct12a23.CellTemplate.RowIndex, cell12ct12a24.CellTemplate.RowIndex, cell12ct12a25.CellTemplate.RowIndex);
                                sv.Cells[cell12ct12d24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell12ct12d241.CellTemplate.RowIndex, cell12ct12d242.CellTemplate.RowIndex);
                                // This is the last write in the loop: the d-column total for a
                                // table under 2.4.
                                sv.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", (sheet.Tables[i].Location.DataLocationTemplateRowStart - 1), (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count));
                            }
                        }
                    }
                }
                ////Kiểm tra điều kiện

                string pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06";
                // FirstOrDefault returns null if no static cell has this path. The next line would
                // then throw, and the catch logs it.
                Utilities.Entity.HTKKCMCCellInfo cells = sheet.StaticCells.FirstOrDefault(cell => cell.Path.Equals(pathCt6));

                // The window is the eleven rows directly above ct06. For example, with ct06 at row
                // 120, edits in rows 109 to 119 trigger the copy, but an edit on row 120 itself
                // does not.
                if (iRow < cells.CellTemplate.RowIndex && iRow >= (cells.CellTemplate.RowIndex - 11))
                {
                    // This copies the current value, not a formula, from column AN of ct06's row
                    // into ct06. The ColumnLettersToIndex result is reduced by one like the other
                    // one-based positions. ct06 is only refreshed when an edit inside the window
                    // runs this line again.
                    sv.Cells[cells.CellTemplate.RowIndex - 1, cells.CellTemplate.ColIndex - 1].Value = sv.Cells[cells.CellTemplate.RowIndex - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AN") - 1].Value;
                }

            }
            catch (Exception ex)
            {
                // Failures are logged under the current method's name and are not rethrown. The
                // caller gets no signal, and the sheet keeps whatever formulas were already
                // written.
                Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
