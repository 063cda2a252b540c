/*
 * Keeps the subtotal formulas of one sheet in step after a cell changes, by rewriting the addition
 * formula of every row above the changed one on sheet 16 of the spread. The rows form a tree under
 * the top row II. II adds II_1 and II_2, II_1 adds 1.1 and 1.2, II_2 adds 2.1 through 2.5, and 2.4
 * adds 2.4.1 and 2.4.2. Each row has four value columns, a to d, written in formulas as AF to AI.
 * The changed row is first matched against these fixed rows, then separately against eight detail
 * tables, whose own total rows also get a SUM formula.
 */
namespace TAX.HTKK.Business {
    using FarPoint.Win.Spread;
    using System;
    using System.Reflection;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Compares iRow and iCol directly with the template RowIndex and ColIndex values and with
        /// the table start rows, and lowers them by one only when indexing sheet.Cells. Of the info
        /// parameters only ToKhaiInfo is read. The fixed-row checks form a single if/else chain, so
        /// at most one of those branches runs. The table loop after them runs in every case, so one
        /// edit can trigger writes from both parts.
        /// </summary>
        public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Any exception from the body jumps to the catch at the bottom and skips all later
            // steps, but formulas assigned before the throw stay on the sheet.
            try
            {
                // The spread sheet and the sheet info are both taken at index 16 and used as the
                // same sheet. Positions and tables are read from the info, and formulas are
                // written to the spread sheet.
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0x10];
                // Supplies StaticCells for the path lookups and Tables for the loop further down.
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0x10];
                // Each lookup scans StaticCells for an exact ordinal match on the full path. The
                // ct12a to ct12d suffix picks the value column, and the Dong_ segment picks the
                // row in the tree.
                HTKKCMCCellInfo cellIIa = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12a"));
                HTKKCMCCellInfo cellIIb = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12b"));
                HTKKCMCCellInfo cellIIc = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12c"));
                HTKKCMCCellInfo cellIId = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12d"));
                // II_1 and the two rows after it, 1.1 and 1.2, are the first branch of the tree;
                // 1.1 and 1.2 add into II_1.
                HTKKCMCCellInfo cellII1a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                HTKKCMCCellInfo cellII1b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12b"));
                HTKKCMCCellInfo cellII1c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12c"));
                HTKKCMCCellInfo cellII1d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12d"));
                // 1.1 and 1.2 are the leaves under II_1. An edit on them changes two levels of
                // totals.
                HTKKCMCCellInfo cellII11a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12a"));
                HTKKCMCCellInfo cellII11b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12b"));
                HTKKCMCCellInfo cellII11c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12c"));
                HTKKCMCCellInfo cellII11d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12d"));
                HTKKCMCCellInfo cellII12a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12a"));
                HTKKCMCCellInfo cellII12b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12b"));
                HTKKCMCCellInfo cellII12c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12c"));
                HTKKCMCCellInfo cellII12d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12d"));
                // II_2 is the second child of II. Its five children, 2.1 to 2.5, follow.
                HTKKCMCCellInfo cellII2a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                HTKKCMCCellInfo cellII2b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12b"));
                HTKKCMCCellInfo cellII2c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12c"));
                HTKKCMCCellInfo cellII2d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12d"));
                // Rows 2.1 to 2.5 all add directly into II_2. Row 2.4 is also a parent, with its
                // own two children further down.
                HTKKCMCCellInfo cellII21a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12a"));
                HTKKCMCCellInfo cellII21b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12b"));
                HTKKCMCCellInfo cellII21c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12c"));
                HTKKCMCCellInfo cellII21d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12d"));
                HTKKCMCCellInfo cellII22a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12a"));
                HTKKCMCCellInfo cellII22b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12b"));
                HTKKCMCCellInfo cellII22c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12c"));
                HTKKCMCCellInfo cellII22d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12d"));
                HTKKCMCCellInfo cellII23a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12a"));
                HTKKCMCCellInfo cellII23b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12b"));
                HTKKCMCCellInfo cellII23c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12c"));
                HTKKCMCCellInfo cellII23d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12d"));
                HTKKCMCCellInfo cellII24a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12a"));
                HTKKCMCCellInfo cellII24b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12b"));
                HTKKCMCCellInfo cellII24c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12c"));
                HTKKCMCCellInfo cellII24d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12d"));
                // 2.4.1 and 2.4.2 are the deepest rows handled here and add into 2.4, so an edit
                // on them changes three levels of totals.
                HTKKCMCCellInfo cellII241a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
                HTKKCMCCellInfo cellII241b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
                HTKKCMCCellInfo cellII241c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
                HTKKCMCCellInfo cellII241d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
                HTKKCMCCellInfo cellII242a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
                HTKKCMCCellInfo cellII242b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
                HTKKCMCCellInfo cellII242c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
                HTKKCMCCellInfo cellII242d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
                HTKKCMCCellInfo cellII25a = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12a"));
                HTKKCMCCellInfo cellII25b = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12b"));
                HTKKCMCCellInfo cellII25c = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12c"));
                HTKKCMCCellInfo cellII25d = info.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12d"));
                // An edit on II_1 or II_2 itself only needs the top row II refreshed. The row test
                // reads only the a-column cell of each row, so it matches the b to d cells only
                // when they share that RowIndex.
                if ((iRow == cellII1a.CellTemplate.RowIndex) || (iRow == cellII2a.CellTemplate.RowIndex))
                {
                    // The changed column picks which of the four formulas is written. An edit in
                    // any other column of these rows writes nothing.
                    if (iCol == cellII1a.CellTemplate.ColIndex)
                    {
                        // Cells takes zero-based indexes, so both template indexes are lowered by
                        // one. The A1 text counts rows from one, so RowIndex goes into it
                        // unchanged. Example: with II at RowIndex 20 and II_1 and II_2 at 21 and
                        // 24, Cells[19, iCol-1] gets AF21+AF24.
                        sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                    }
                    // The b, c and d blocks repeat the a block with the letters AG, AH and AI. The
                    // letter is fixed text, so the formula reads those columns whatever ColIndex
                    // holds.
                    if (iCol == cellII1b.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII1c.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                    }
                    // The target column is always iCol - 1, the edited column, so II's formula
                    // lands in the same column the user changed.
                    if (iCol == cellII1d.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                    }
                }
                else if ((iRow == cellII11a.CellTemplate.RowIndex) || (iRow == cellII12a.CellTemplate.RowIndex))
                {
                    // An edit on 1.1 or 1.2 changes two levels, so both II_1 and II are rewritten
                    // in the edited column, the parent of the top row first.
                    if (iCol == cellII11a.CellTemplate.ColIndex)
                    {
                        // Rewrites II as II_1 plus II_2 in this column, the same formula as the
                        // branch above.
                        sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                        // II_1 becomes 1.1 plus 1.2. Together with the line before, the whole path
                        // from the edited row up to II now holds formulas.
                        sheet.Cells[cellII1a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII11a.CellTemplate.RowIndex}+AF{cellII12a.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII11b.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                        sheet.Cells[cellII1b.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII11b.CellTemplate.RowIndex}+AG{cellII12b.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII11c.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                        sheet.Cells[cellII1c.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII11c.CellTemplate.RowIndex}+AH{cellII12c.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII11d.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                        sheet.Cells[cellII1d.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII11d.CellTemplate.RowIndex}+AI{cellII12d.CellTemplate.RowIndex}";
                    }
                }
                else if (((iRow == cellII21a.CellTemplate.RowIndex) || (iRow == cellII22a.CellTemplate.RowIndex)) || ((iRow == cellII23a.CellTemplate.RowIndex) || (iRow == cellII24a.CellTemplate.RowIndex)) || (iRow == cellII25a.CellTemplate.RowIndex))
                {
                    // An edit on any of 2.1 to 2.5 rewrites II and then II_2, with II_2 built as
                    // the sum of all five children.
                    if (iCol == cellII21a.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                        // Example: with 2.1 to 2.5 at RowIndex 26, 27, 28, 29 and 32, the text is
                        // AF26+AF27+AF28+AF29+AF32, written at zero-based row II_2.RowIndex - 1.
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII21a.CellTemplate.RowIndex}+AF{cellII22a.CellTemplate.RowIndex}+AF{cellII23a.CellTemplate.RowIndex}+AF{cellII24a.CellTemplate.RowIndex}+AF{cellII25a.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII21b.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                        // In the b to d blocks the target row and every term's row number come
                        // from the a-column cells; only the letter and the target column change.
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII21a.CellTemplate.RowIndex}+AG{cellII22a.CellTemplate.RowIndex}+AG{cellII23a.CellTemplate.RowIndex}+AG{cellII24a.CellTemplate.RowIndex}+AG{cellII25a.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII21c.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII21a.CellTemplate.RowIndex}+AH{cellII22a.CellTemplate.RowIndex}+AH{cellII23a.CellTemplate.RowIndex}+AH{cellII24a.CellTemplate.RowIndex}+AH{cellII25a.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII21d.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII21a.CellTemplate.RowIndex}+AI{cellII22a.CellTemplate.RowIndex}+AI{cellII23a.CellTemplate.RowIndex}+AI{cellII24a.CellTemplate.RowIndex}+AI{cellII25a.CellTemplate.RowIndex}";
                    }
                }
                else if ((iRow == cellII241a.CellTemplate.RowIndex) || (iRow == cellII242a.CellTemplate.RowIndex))
                {
                    // An edit on 2.4.1 or 2.4.2 changes three levels: 2.4, II_2 and II. Here the
                    // column test uses the 2.4.2 cells, while the other branches test the first
                    // child of their group.
                    if (iCol == cellII242a.CellTemplate.ColIndex)
                    {
                        // The top row and II_2 are refreshed first, with the same formulas as in
                        // the 2.1 to 2.5 branch.
                        sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII21a.CellTemplate.RowIndex}+AF{cellII22a.CellTemplate.RowIndex}+AF{cellII23a.CellTemplate.RowIndex}+AF{cellII24a.CellTemplate.RowIndex}+AF{cellII25a.CellTemplate.RowIndex}";
                        // 2.4 becomes the sum of its two children. Because 2.4 is one of the five
                        // terms of II_2, the value passes up through II_2 to II.
                        sheet.Cells[cellII24a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII241a.CellTemplate.RowIndex}+AF{cellII242a.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII242b.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII21a.CellTemplate.RowIndex}+AG{cellII22a.CellTemplate.RowIndex}+AG{cellII23a.CellTemplate.RowIndex}+AG{cellII24a.CellTemplate.RowIndex}+AG{cellII25a.CellTemplate.RowIndex}";
                        sheet.Cells[cellII24b.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII241b.CellTemplate.RowIndex}+AG{cellII242b.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII242c.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII21a.CellTemplate.RowIndex}+AH{cellII22a.CellTemplate.RowIndex}+AH{cellII23a.CellTemplate.RowIndex}+AH{cellII24a.CellTemplate.RowIndex}+AH{cellII25a.CellTemplate.RowIndex}";
                        sheet.Cells[cellII24c.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII241c.CellTemplate.RowIndex}+AH{cellII242c.CellTemplate.RowIndex}";
                    }
                    if (iCol == cellII242d.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                        sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII21a.CellTemplate.RowIndex}+AI{cellII22a.CellTemplate.RowIndex}+AI{cellII23a.CellTemplate.RowIndex}+AI{cellII24a.CellTemplate.RowIndex}+AI{cellII25a.CellTemplate.RowIndex}";
                        sheet.Cells[cellII24d.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII241d.CellTemplate.RowIndex}+AI{cellII242d.CellTemplate.RowIndex}";
                    }
                }
                // Only tables 1 to 8 of the sheet info are checked; Tables[0] is never read. The
                // loop has no break, so every table whose row range contains iRow is handled.
                for (int i = 1; i < 9; i++)
                {
                    // The range runs from the start row to start plus the row count, with both
                    // ends included, so it covers Count + 1 rows. With start 40 and 3 rows, rows
                    // 40 to 43 match. The same start and count later give the SUM range.
                    if ((iRow >= info.Tables[i].Location.DataLocationTemplateRowStart) && (iRow <= (info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count)))
                    {
                        // Tables 1 and 2 roll up through II_1. They trigger the same writes as an
                        // edit on 1.1 or 1.2, plus their own total.
                        if ((i == 1) || (i == 2))
                        {
                            // The column is matched against the 1.1 cells, the same columns the
                            // fixed-row branch for 1.1 and 1.2 uses.
                            if (iCol == cellII11a.CellTemplate.ColIndex)
                            {
                                // II and II_1 are rewritten exactly as in the fixed-row branch for
                                // 1.1 and 1.2, so the total rows stay summed after detail rows are
                                // edited.
                                sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                                sheet.Cells[cellII1a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII11a.CellTemplate.RowIndex}+AF{cellII12a.CellTemplate.RowIndex}";
                                // The total cell sits at zero-based row start - 3, which is A1 row
                                // start - 2, and it sums A1 rows start - 1 through start + Count.
                                // Example: start 40 with 3 rows puts SUM(AF39:AF43) into Cells[37,
                                // iCol-1], shown as row 38.
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AF{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AF{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII11b.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                                sheet.Cells[cellII1b.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII11b.CellTemplate.RowIndex}+AG{cellII12b.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AG{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AG{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII11c.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                                sheet.Cells[cellII1c.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII11c.CellTemplate.RowIndex}+AH{cellII12c.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AH{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AH{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII11d.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                                sheet.Cells[cellII1d.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII11d.CellTemplate.RowIndex}+AI{cellII12d.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AI{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AI{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                        }
                        else if (((i == 3) || (i == 4)) || ((i == 5) || (i == 8)))
                        {
                            // Tables 3, 4, 5 and 8 roll up through II_2. They get the writes of an
                            // edit on 2.1 to 2.5, with columns tested against the 2.1 cells, plus
                            // the table total.
                            if (iCol == cellII21a.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII21a.CellTemplate.RowIndex}+AF{cellII22a.CellTemplate.RowIndex}+AF{cellII23a.CellTemplate.RowIndex}+AF{cellII24a.CellTemplate.RowIndex}+AF{cellII25a.CellTemplate.RowIndex}";
                                // This is the same total formula as for tables 1 and 2. Its
                                // position and range depend only on this table's start row and row
                                // count.
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AF{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AF{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII21b.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII21a.CellTemplate.RowIndex}+AG{cellII22a.CellTemplate.RowIndex}+AG{cellII23a.CellTemplate.RowIndex}+AG{cellII24a.CellTemplate.RowIndex}+AG{cellII25a.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AG{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AG{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII21c.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII21a.CellTemplate.RowIndex}+AH{cellII22a.CellTemplate.RowIndex}+AH{cellII23a.CellTemplate.RowIndex}+AH{cellII24a.CellTemplate.RowIndex}+AH{cellII25a.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AH{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AH{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII21d.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII21a.CellTemplate.RowIndex}+AI{cellII22a.CellTemplate.RowIndex}+AI{cellII23a.CellTemplate.RowIndex}+AI{cellII24a.CellTemplate.RowIndex}+AI{cellII25a.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AI{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AI{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                        }
                        else if ((i == 6) || (i == 7))
                        {
                            // Tables 6 and 7 roll up through 2.4, so II, II_2 and 2.4 are
                            // rewritten, then the table total. As in the fixed-row branch for
                            // 2.4.1 and 2.4.2, the columns are tested against the 2.4.2 cells.
                            if (iCol == cellII242a.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIa.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII1a.CellTemplate.RowIndex}+AF{cellII2a.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII21a.CellTemplate.RowIndex}+AF{cellII22a.CellTemplate.RowIndex}+AF{cellII23a.CellTemplate.RowIndex}+AF{cellII24a.CellTemplate.RowIndex}+AF{cellII25a.CellTemplate.RowIndex}";
                                // 2.4 is rewritten as 2.4.1 plus 2.4.2 before the table total,
                                // completing the same chain as an edit on those rows.
                                sheet.Cells[cellII24a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AF{cellII241a.CellTemplate.RowIndex}+AF{cellII242a.CellTemplate.RowIndex}";
                                // The table total is written last, using the start-based formula
                                // shared by every table group.
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AF{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AF{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII242b.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIb.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII1b.CellTemplate.RowIndex}+AG{cellII2b.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII21a.CellTemplate.RowIndex}+AG{cellII22a.CellTemplate.RowIndex}+AG{cellII23a.CellTemplate.RowIndex}+AG{cellII24a.CellTemplate.RowIndex}+AG{cellII25a.CellTemplate.RowIndex}";
                                sheet.Cells[cellII24b.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AG{cellII241b.CellTemplate.RowIndex}+AG{cellII242b.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AG{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AG{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII242c.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIIc.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII1c.CellTemplate.RowIndex}+AH{cellII2c.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII21a.CellTemplate.RowIndex}+AH{cellII22a.CellTemplate.RowIndex}+AH{cellII23a.CellTemplate.RowIndex}+AH{cellII24a.CellTemplate.RowIndex}+AH{cellII25a.CellTemplate.RowIndex}";
                                sheet.Cells[cellII24c.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AH{cellII241c.CellTemplate.RowIndex}+AH{cellII242c.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AH{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AH{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                            if (iCol == cellII242d.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cellIId.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII1d.CellTemplate.RowIndex}+AI{cellII2d.CellTemplate.RowIndex}";
                                sheet.Cells[cellII2a.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII21a.CellTemplate.RowIndex}+AI{cellII22a.CellTemplate.RowIndex}+AI{cellII23a.CellTemplate.RowIndex}+AI{cellII24a.CellTemplate.RowIndex}+AI{cellII25a.CellTemplate.RowIndex}";
                                sheet.Cells[cellII24d.CellTemplate.RowIndex - 1, ((int) iCol) - 1].Formula = $"AI{cellII241d.CellTemplate.RowIndex}+AI{cellII242d.CellTemplate.RowIndex}";
                                sheet.Cells[info.Tables[i].Location.DataLocationTemplateRowStart - 3, ((int) iCol) - 1].Formula = $"SUM(AI{info.Tables[i].Location.DataLocationTemplateRowStart - 1}:AI{info.Tables[i].Location.DataLocationTemplateRowStart + info.Tables[i].RowsValues.Count})";
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged with this method's name and not rethrown, so the caller
                // gets no signal that the update stopped partway.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
