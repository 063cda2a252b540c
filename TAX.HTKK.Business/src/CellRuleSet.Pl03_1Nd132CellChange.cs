/*
 * Keeps a tree of subtotal rows in section Muc_III of the PL_GDLK2-01 sheet summing their child
 * rows again after one cell is edited. In that tree, Dong_II = II_1 + II_2, II_1 = 1.1 + 1.2, II_2
 * = 2.1 + 2.2 + 2.3 + 2.4 + 2.5, and 2.4 = 2.4.1 + 2.4.2. CellChange_17 first resolves the
 * template cell of every row in the tree by its path. From the edited row and column it then
 * rewrites the parent formulas on the path from that row up to Dong_II. A second pass does the
 * same for edits inside dynamic tables 1 to 8 and also rebuilds each matching table's sum row.
 * Last, an edit in the eleven rows above the Muc_IV ct06 cell copies column AN of ct06's row into
 * ct06, and any exception is logged and swallowed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// iRow and iCol use the same 1-based scale as CellTemplate.RowIndex and ColIndex. Every
        /// write indexes sheet.Cells with the value minus one, while the A1 formula strings use
        /// RowIndex unchanged. Example: a target row with RowIndex 30 is written at Cells[29, ...],
        /// and a formula naming that row says AG30. Apart from the final ct06 copy, every formula
        /// is written into column iCol − 1, so only the edited column is rebuilt. The other three
        /// of the ct12a–ct12d columns keep their formulas.
        /// </summary>
        public void CellChange_17(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // One try covers the whole method, so a failed lookup or a table index past the end of
            // the list stops the work at that point and falls through to the log in the catch.
            try
            {
                // The same index selects the spread sheet and its layout info, so both lists must
                // be in the same order for the template row indices to match the sheet being
                // written.
                SheetView sheet = winFpSpread.Sheets[idxPL03_01GDLK_ND132];
                // sheetInfo supplies the StaticCells that are searched by path here and the
                // dynamic Tables scanned in the loop further down.
                var sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132];

                // Dong_II row, the top of the tree. Only the RowIndex of ct09, ct10, ct11 and
                // ct11a is read, as the target row of the grand-total formula in each of the four
                // columns. If a lookup comes back null, the first RowIndex read throws into the
                // catch.
                var ct09 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
                var ct10 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
                var ct11 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
                var ct11a = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));

				// Dong_II_1 row, the first child of Dong_II. Its RowIndex is a term of the Dong_II
				// formula and also the target of the 1.1 + 1.2 formula. Its ColIndex values decide
				// which column an edit on this row affects.
				var ct12 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                var ct13 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
                var ct14 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
                var ct15 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));

                // Rows 1.1 and 1.2 are the children of Dong_II_1. The column tests for both rows
                // use only the 1.1 cells ct16–ct19, so the two rows must share those columns.
                var ct16 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
                var ct17 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
                var ct18 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
                var ct19 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));
                
				var ct20 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
				var ct21 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
				var ct22 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
				var ct23 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));

				// Dong_II_2 row, the second term of Dong_II and the target of the five-term sum
				// over rows 2.1 to 2.5.
				var ct24 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
				var ct25 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
				var ct26 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
				var ct27 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));

				// Rows 2.1 to 2.5 form the five terms of the Dong_II_2 formula. For the column
				// test only the 2.1 cells ct28–ct31 are consulted, so all five rows must share
				// those columns.
				var ct28 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
				var ct29 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
				var ct30 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
				var ct31 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));
				
				var ct32 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
				var ct33 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
				var ct34 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
				var ct35 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));
				
				var ct36 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
				var ct37 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
				var ct38 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
				var ct39 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));
				
				// Row 2.4 is both a term of Dong_II_2 and the subtotal of 2.4.1 and 2.4.2. Its
				// target row is read from ct40 for AG and from ct41–ct43 for AH to AJ, so all four
				// must report one row.
				var ct40 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
				var ct41 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
				var ct42 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
				var ct43 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));
				
				// Rows 2.4.1 and 2.4.2. The column tests for edits on either row use the 2.4.2
				// cells ct48–ct51.
				var ct44 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
				var ct45 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
				var ct46 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
				var ct47 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
				
				var ct48 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
				var ct49 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
				var ct50 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
				var ct51 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
				
				// Row 2.5 enters the formulas only through ct52's RowIndex, as the fifth term of
				// the Dong_II_2 sum.
				var ct52 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
				var ct53 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
				var ct54 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
				var ct55 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));
                int i;

                // Edit on Dong_II_1 or Dong_II_2 itself, so only the grand total above them needs
                // rebuilding. The else-if chain lets at most one of the four static branches run
                // per call, and the table loop below runs regardless.
                if (iRow == ct12.CellTemplate.RowIndex || iRow == ct24.CellTemplate.RowIndex)
                {
                    // Each branch compares iCol with the four column positions one by one. An edit
                    // in any other column of the row writes nothing here.
                    if (iCol == ct12.CellTemplate.ColIndex)
                    {
                        // The letters AG, AH, AI and AJ are fixed text, so these formulas stay
                        // correct only while the ct12a–ct12d cells sit in those columns. Example:
                        // with Dong_II on row 29, Dong_II_1 on row 30 and Dong_II_2 on row 34,
                        // Cells[28, iCol − 1] gets AG30+AG34.
                        sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                    }
                    // The AH, AI and AJ cases mirror AG, each pairing one column letter with the
                    // matching cell of the row group being tested.
                    if (iCol == ct13.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                    }
                    if (iCol == ct14.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                    }
                    if (iCol == ct15.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                    }
                }
				else if (iRow == ct16.CellTemplate.RowIndex || iRow == ct20.CellTemplate.RowIndex)
                {
                    // Edit on row 1.1 or 1.2. Two levels are rebuilt: Dong_II, and then Dong_II_1
                    // as the sum of its two children. Example: with 1.1 on row 31, 1.2 on row 32
                    // and Dong_II_1 on row 30, Cells[29, iCol − 1] gets AG31+AG32.
                    if (iCol == ct16.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                        sheet.Cells[ct12.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct16.CellTemplate.RowIndex, ct20.CellTemplate.RowIndex);
                    }
                    // Each write replaces the whole formula text, built only from template row
                    // indices, so repeated edits in the same cell produce identical formulas.
                    if (iCol == ct17.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                        sheet.Cells[ct13.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct17.CellTemplate.RowIndex, ct21.CellTemplate.RowIndex);
                    }
                    if (iCol == ct18.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                        sheet.Cells[ct14.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct18.CellTemplate.RowIndex, ct22.CellTemplate.RowIndex);
                    }
                    if (iCol == ct19.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                        sheet.Cells[ct15.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct19.CellTemplate.RowIndex, ct23.CellTemplate.RowIndex);
                    }
                }
				else if (iRow == ct28.CellTemplate.RowIndex || iRow == ct32.CellTemplate.RowIndex || iRow == ct36.CellTemplate.RowIndex || iRow == ct40.CellTemplate.RowIndex || iRow == ct52.CellTemplate.RowIndex)
                {
                    // Edit on any of rows 2.1 to 2.5, row 2.4 included because it is one of the
                    // five terms. Dong_II is rebuilt first, then Dong_II_2 as the sum of all five
                    // child rows.
                    if (iCol == ct28.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                        // Example: with rows 2.1 to 2.5 on rows 35, 36, 37, 38 and 41, the
                        // Dong_II_2 cell gets AG35+AG36+AG37+AG38+AG41.
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                    }
                    if (iCol == ct29.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                    }
                    if (iCol == ct30.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                    }
                    if (iCol == ct31.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                    }
                }
				else if (iRow == ct44.CellTemplate.RowIndex || iRow == ct48.CellTemplate.RowIndex)
                {
                    // Edit on 2.4.1 or 2.4.2. Three levels are rebuilt, from Dong_II through
                    // Dong_II_2 down to row 2.4 as 2.4.1 + 2.4.2.
                    if (iCol == ct48.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                        // Example: with 2.4.1 on row 39, 2.4.2 on row 40 and 2.4 on row 38,
                        // Cells[37, iCol − 1] gets AG39+AG40.
                        sheet.Cells[ct40.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct44.CellTemplate.RowIndex, ct48.CellTemplate.RowIndex);
                    }
                    if (iCol == ct49.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                        sheet.Cells[ct41.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct45.CellTemplate.RowIndex, ct49.CellTemplate.RowIndex);
                    }
                    if (iCol == ct50.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                        sheet.Cells[ct42.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct46.CellTemplate.RowIndex, ct50.CellTemplate.RowIndex);
                    }
                    if (iCol == ct51.CellTemplate.ColIndex)
                    {
                        sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                        sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                        sheet.Cells[ct43.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct47.CellTemplate.RowIndex, ct51.CellTemplate.RowIndex);
                    }
                }
                // Tables 1 to 8 are scanned, and index 0 is not, so Tables needs at least nine
                // entries or the indexer throws into the catch. The loop has no break, so when
                // ranges overlap, every matching table writes its formulas.
                for (i = 1; i < 9; i++)
                {
                    // A table matches when iRow lies between its template start row and start +
                    // RowsValues.Count, with both ends included. Example: start 50 with 3 rows
                    // accepts iRow 50 to 53. A table with no rows still accepts iRow equal to its
                    // start.
                    if (iRow >= sheetInfo.Tables[i].Location.DataLocationTemplateRowStart && iRow <= sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count)
                    {
                        // Tables 1 and 2 are handled like rows 1.1 and 1.2. They use the same
                        // column tests on ct16–ct19 and the same two parent formulas.
                        if ((i == 1) || (i == 2))
                        {
                            if (iCol == ct16.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                                // After the two parent formulas, the table's own sum row is
                                // rebuilt. It sits at 0-based row start − 3 (A1 row start − 2) and
                                // sums A1 rows start − 1 through start + RowsValues.Count.
                                // Example: start 50 with 3 rows puts SUM(AG49:AG53) into A1 row
                                // 48, one row above the summed range.
                                sheet.Cells[ct12.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct16.CellTemplate.RowIndex, ct20.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            // Second column: the same three writes, with letter AH and the ct10,
                            // ct13, ct17, ct21 and ct25 rows.
                            if (iCol == ct17.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                                sheet.Cells[ct13.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct17.CellTemplate.RowIndex, ct21.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct18.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                                sheet.Cells[ct14.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct18.CellTemplate.RowIndex, ct22.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct19.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                                sheet.Cells[ct15.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct19.CellTemplate.RowIndex, ct23.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                        }
                        else if ((i == 3) || (i == 4) || (i == 5) || (i == 8))
                        {
                            // Tables 3, 4, 5 and 8 are handled like rows 2.1 to 2.5. The column
                            // tests use the 2.1 cells, then Dong_II, Dong_II_2 and the table's sum
                            // row are rewritten. The sum row follows the same start − 3 placement
                            // as for tables 1 and 2.
                            if (iCol == ct28.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct29.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct30.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct31.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                        }
                        else if ((i == 6) || (i == 7))
                        {
                            // Tables 6 and 7 are handled like rows 2.4.1 and 2.4.2. The column
                            // tests use the 2.4.2 cells, then Dong_II, Dong_II_2, row 2.4 and the
                            // table's sum row are rewritten, in that order.
                            if (iCol == ct48.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct09.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12.CellTemplate.RowIndex, ct24.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                sheet.Cells[ct40.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct44.CellTemplate.RowIndex, ct48.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct49.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct10.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct13.CellTemplate.RowIndex, ct25.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                sheet.Cells[ct41.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct45.CellTemplate.RowIndex, ct49.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct50.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct11.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct14.CellTemplate.RowIndex, ct26.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                sheet.Cells[ct42.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct46.CellTemplate.RowIndex, ct50.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                            if (iCol == ct51.CellTemplate.ColIndex)
                            {
                                sheet.Cells[ct11a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct15.CellTemplate.RowIndex, ct27.CellTemplate.RowIndex);
                                sheet.Cells[ct24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct28.CellTemplate.RowIndex, ct32.CellTemplate.RowIndex, ct36.CellTemplate.RowIndex, ct40.CellTemplate.RowIndex, ct52.CellTemplate.RowIndex);
                                sheet.Cells[ct43.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct47.CellTemplate.RowIndex, ct51.CellTemplate.RowIndex);
                                //Cập nhật lại giá trị trước vào hàng cộng lũy kế
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                        }
                    }
                }

                //Cập nhật theo hàng
                var ct6Lookup = new CellPathLookup();
                // The Muc_IV IV_1 Dong_5 ct06 cell is found through the CellPathLookup predicate
                // rather than an inline lambda, with the same exact string match as the Find calls
                // above.
                ct6Lookup.pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06";
                // FirstOrDefault yields null when no cell has this path. The RowIndex read below
                // then throws into the catch, after all the formula work above is done.
                var ct06 = sheetInfo.StaticCells.FirstOrDefault(ct6Lookup.MatchesCt6Path);
                // Only the eleven rows directly above ct06 trigger the copy. Example: ct06 on row
                // 100 reacts to iRow 89 to 99, but not to row 100 itself. The copy moves the
                // current Value of column AN on ct06's row into ct06's column as a plain value,
                // not a formula. ColumnLettersToIndex's result is reduced by one, like the
                // template indices.
                if (iRow < ct06.CellTemplate.RowIndex && iRow >= (ct06.CellTemplate.RowIndex - 11))
                {
                    //Update number to last column
                    sheet.Cells[ct06.CellTemplate.RowIndex - 1, ct06.CellTemplate.ColIndex - 1].Value = sheet.Cells[ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. The caller
                // sees a normal return even when only some of the formulas were written.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Predicate on a static cell's Path, for StaticCells.FirstOrDefault.
        /// </summary>
        private sealed class CellPathLookup
        {
            /// <summary>
            /// Path to match, set before MatchesCt6Path is used. If it is left null, no cell
            /// matches, since string.Equals returns false for a null argument.
            /// </summary>
            public string pathCt6;

            /// <summary>
            /// An instance method, so it can be passed as a method-group predicate that carries
            /// pathCt6 with it.
            /// </summary>
            public bool MatchesCt6Path(HTKKCMCCellInfo cell)
            {
                // string.Equals(string) compares ordinally and case-sensitively. A cell whose Path
                // is null throws here instead of being skipped.
                return cell.Path.Equals(pathCt6);
            }
        }
    }
}
