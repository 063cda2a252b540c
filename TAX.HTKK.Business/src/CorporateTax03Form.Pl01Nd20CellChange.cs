/*
 * Keeps the total formulas on sheet 16 of the corporate tax form in step with the layout whenever
 * a cell on that sheet changes. The one method looks up the sheet's fixed rows by their template
 * paths. It compares the changed row and column with those rows and with the row ranges of dynamic
 * tables 1 to 8, then writes A1-style addition or SUM formulas into each total that sits above the
 * changed cell. The totals form a tree: the top row adds two group rows, the first group adds two
 * rows, the second adds five, and one of those five adds two more. Template row and column numbers
 * are treated as 1-based: each write subtracts one for the 0-based FarPoint cell collection, while
 * the formula text uses the numbers unchanged.
 */
using System;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        #region UpdateSubtotalFormulasOnCellChange
        /// <summary>
        /// Rebuilds formulas from the current CellTemplate positions on every call, so the written
        /// references always match the template at that moment. iRow and iCol are compared directly
        /// with RowIndex and ColIndex, so callers must pass them on the same 1-based footing.
        /// Nothing is returned; the only effect is the Formula values written on sheet 16.
        /// </summary>
        public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The try wraps every lookup and write. A path with no matching static cell, fewer
            // than nine tables, or a missing sheet 16 ends here in the log. Formulas already
            // written earlier in the same call are left in place.
            try
            {
                // Index 16 is used for both the FarPoint sheet and the form's sheet metadata, so
                // the two collections must list their sheets in the same order.
                SheetView FpSheet = winFpSpread.Sheets[16];
                // Sheet_16 supplies StaticCells, the fixed rows located by path, and Tables, each
                // with a template start row and a RowsValues list whose count sets how far the
                // table's rows reach in the checks below.
                HTKKCMCSheetInfo Sheet_16 = ToKhaiInfo.SheetInfos[16];
                #region My variables

                // List.Find returns the first static cell whose Path matches exactly, or null; a
                // null only fails later, when its CellTemplate is read. The dong_I_* cells are the
                // top totals, one per column ct12a to ct12d, and each receives the sum of the
                // matching dong_II_* and dong_II_2_* cells.
                HTKKCMCCellInfo dong_I_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12a"));
                HTKKCMCCellInfo dong_I_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12b"));
                HTKKCMCCellInfo dong_I_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12c"));
                HTKKCMCCellInfo dong_I_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12d"));

                // The dong_II_* cells make up the first group total, rebuilt as the sum of the
                // st1_1 and st1_2 rows in the same column.
                HTKKCMCCellInfo dong_II_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                HTKKCMCCellInfo dong_II_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12b"));
                HTKKCMCCellInfo dong_II_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12c"));
                HTKKCMCCellInfo dong_II_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12d"));
                
                // The st1_1 cells are the first addend of dong_II. Their ColIndex values also
                // decide which column formulas are written when the change falls inside tables 1
                // or 2.
                HTKKCMCCellInfo st1_1_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12a"));
                HTKKCMCCellInfo st1_1_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12b"));
                HTKKCMCCellInfo st1_1_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12c"));
                HTKKCMCCellInfo st1_1_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12d"));
                
                // The st1_2 cells are the second and last addend of dong_II.
                HTKKCMCCellInfo st1_2_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12a"));
                HTKKCMCCellInfo st1_2_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12b"));
                HTKKCMCCellInfo st1_2_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12c"));
                HTKKCMCCellInfo st1_2_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12d"));

                // The dong_II_2_* cells make up the second group total, rebuilt as the sum of the
                // five rows st2_1 to st2_5.
                HTKKCMCCellInfo dong_II_2_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                HTKKCMCCellInfo dong_II_2_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12b"));
                HTKKCMCCellInfo dong_II_2_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12c"));
                HTKKCMCCellInfo dong_II_2_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12d"));

                // The st2_1 cells are the first addend of dong_II_2. Their ColIndex values pick
                // the column for changes inside tables 3, 4, 5 and 8.
                HTKKCMCCellInfo st2_1_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12a"));
                HTKKCMCCellInfo st2_1_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12b"));
                HTKKCMCCellInfo st2_1_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12c"));
                HTKKCMCCellInfo st2_1_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12d"));
                
                // The st2_2 and st2_3 cells only serve as addends in the five-term dong_II_2
                // formula.
                HTKKCMCCellInfo st2_2_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12a"));
                HTKKCMCCellInfo st2_2_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12b"));
                HTKKCMCCellInfo st2_2_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12c"));
                HTKKCMCCellInfo st2_2_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12d"));
               
                HTKKCMCCellInfo st2_3_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12a"));
                HTKKCMCCellInfo st2_3_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12b"));
                HTKKCMCCellInfo st2_3_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12c"));
                HTKKCMCCellInfo st2_3_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12d"));
               
                // The st2_4 cells sit at two levels: they are the fourth addend of dong_II_2 and
                // are themselves the sum of st2_4_1 and st2_4_2.
                HTKKCMCCellInfo st2_4_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12a"));
                HTKKCMCCellInfo st2_4_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12b"));
                HTKKCMCCellInfo st2_4_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12c"));
                HTKKCMCCellInfo st2_4_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12d"));

                // The st2_4_1 cells are the first addend of st2_4. Their row is one of the two
                // that trigger the three-level rebuild below.
                HTKKCMCCellInfo st2_4_1_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
                HTKKCMCCellInfo st2_4_1_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
                HTKKCMCCellInfo st2_4_1_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
                HTKKCMCCellInfo st2_4_1_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));

                // The st2_4_2 cells are the second addend of st2_4. Their ColIndex values pick the
                // column both for that rebuild and for changes inside tables 6 and 7.
                HTKKCMCCellInfo st2_4_2_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
                HTKKCMCCellInfo st2_4_2_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
                HTKKCMCCellInfo st2_4_2_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
                HTKKCMCCellInfo st2_4_2_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
                
                // The st2_5 cells are the fifth and last addend of dong_II_2.
                HTKKCMCCellInfo st2_5_ct12a = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12a"));
                HTKKCMCCellInfo st2_5_ct12b = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12b"));
                HTKKCMCCellInfo st2_5_ct12c = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12c"));
                HTKKCMCCellInfo st2_5_ct12d = Sheet_16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12d"));
                #endregion

                // A change on either group-total row only affects the top total, so only dong_I is
                // rewritten. The row test reads only the ct12a cells, so the ct12b to ct12d cells
                // of each row are expected on that same row. A column outside the four ct12
                // columns writes nothing in this branch.
                if (iRow == dong_II_ct12a.CellTemplate.RowIndex || iRow == dong_II_2_ct12a.CellTemplate.RowIndex)
                {
                    // Example: with dong_II_ct12a on row 20 and dong_II_2_ct12a on row 25, a
                    // change in the ct12a column writes AF20+AF25 into the dong_I_ct12a row of
                    // that column.
                    if (iCol == dong_II_ct12a.CellTemplate.ColIndex)
                    {
                        // Cells takes 0-based indexes, so RowIndex - 1 and iCol - 1 address the
                        // 1-based template position, while the string keeps the 1-based row
                        // numbers as A1 references. The target column comes from iCol, but the
                        // letter AF is fixed text.
                        FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);
                    }
                    // Same rebuild for column ct12b, using the fixed letter AG.
                    if (iCol == dong_II_ct12b.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);
                    }
                    // Same rebuild for column ct12c, using the fixed letter AH.
                    if (iCol == dong_II_ct12c.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);
                    }
                    // Same rebuild for column ct12d, using the fixed letter AI.
                    if (iCol == dong_II_ct12d.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == st1_1_ct12a.CellTemplate.RowIndex || iRow == st1_2_ct12a.CellTemplate.RowIndex)
                {
                    // A change on st1_1 or st1_2 affects two levels, so both dong_I and dong_II
                    // are rewritten in that column. Both writes are plain formula strings that do
                    // not read each other, so their order does not change the result.
                    if (iCol == st1_1_ct12a.CellTemplate.ColIndex)
                    {
                        // The top total is rewritten exactly as in the group-row branch above.
                        FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);

                        // dong_II gets the sum of the two first-group rows. Example: with st1_1 on
                        // row 22 and st1_2 on row 23, the cell at 0-based row dong_II row - 1
                        // receives AF22+AF23.
                        FpSheet.Cells[dong_II_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}", st1_1_ct12a.CellTemplate.RowIndex, st1_2_ct12a.CellTemplate.RowIndex);
                    }
                    // Column ct12b repeats both writes with the letter AG.
                    if (iCol == st1_1_ct12b.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}", st1_1_ct12b.CellTemplate.RowIndex, st1_2_ct12b.CellTemplate.RowIndex);
                    }
                    // Column ct12c repeats both writes with the letter AH.
                    if (iCol == st1_1_ct12c.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AH{0}+AH{1}", st1_1_ct12c.CellTemplate.RowIndex, st1_2_ct12c.CellTemplate.RowIndex);
                    }
                    // Column ct12d repeats both writes with the letter AI.
                    if (iCol == st1_1_ct12d.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}", st1_1_ct12d.CellTemplate.RowIndex, st1_2_ct12d.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == st2_1_ct12a.CellTemplate.RowIndex || iRow == st2_2_ct12a.CellTemplate.RowIndex || iRow == st2_3_ct12a.CellTemplate.RowIndex
                    || iRow == st2_4_ct12a.CellTemplate.RowIndex || iRow == st2_5_ct12a.CellTemplate.RowIndex)
                {
                    // A change on any of the five second-group rows, including the st2_4 row
                    // itself, rewrites dong_I and dong_II_2 in that column. The column is tested
                    // against the st2_1 cells.
                    if (iCol == st2_1_ct12a.CellTemplate.ColIndex)
                    {
                        // The top total is again the sum of the two group rows.
                        FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);

                        // Five-term sum. Example: with st2_1 to st2_5 on rows 30, 31, 32, 33 and
                        // 36, the formula is AF30+AF31+AF32+AF33+AF36. The gap before 36 leaves
                        // room for the st2_4_1 and st2_4_2 rows that st2_4 already totals.
                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                            string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);
                    }
                    // Column ct12b uses the letter AG. The cell is still located through
                    // dong_II_2_ct12a's row, with iCol choosing the column.
                    if (iCol == st2_1_ct12b.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);

                        // The target row and every addend row come from the ct12a cells, for this
                        // column as for the others; only the column and the letter change.
                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                            string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);
                    }
                    // Column ct12c follows the same pattern with the letter AH.
                    if (iCol == st2_1_ct12c.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                            string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex, 
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);
                    }
                    // Column ct12d follows the same pattern with the letter AI.
                    if (iCol == st2_1_ct12d.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                            string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == st2_4_1_ct12a.CellTemplate.RowIndex || iRow == st2_4_2_ct12a.CellTemplate.RowIndex)
                {
                    // A change on st2_4_1 or st2_4_2 sits three levels deep, so dong_I, dong_II_2
                    // and st2_4 are all rewritten. The column is matched against the st2_4_2 cells
                    // for both rows.
                    if (iCol == st2_4_2_ct12a.CellTemplate.ColIndex)
                    {
                        // The top total is rebuilt as in every branch.
                        FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);

                        // The second group total is rebuilt with the same five addends as in the
                        // previous branch.
                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                        // st2_4 gets the sum of its two children. Example: rows 34 and 35 give
                        // AF34+AF35 in the st2_4 row.
                        FpSheet.Cells[st2_4_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AF{0}+AF{1}", st2_4_1_ct12a.CellTemplate.RowIndex, st2_4_2_ct12a.CellTemplate.RowIndex);
                    }
                    // Column ct12b repeats the three writes with the letter AG. Unlike the two
                    // writes above it, the st2_4 write reads row numbers from the ct12b cells.
                    if (iCol == st2_4_2_ct12b.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                        FpSheet.Cells[st2_4_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AG{0}+AG{1}", st2_4_1_ct12b.CellTemplate.RowIndex, st2_4_2_ct12b.CellTemplate.RowIndex);
                    }
                    // Column ct12c repeats the three writes with the letter AH.
                    if (iCol == st2_4_2_ct12c.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                        FpSheet.Cells[st2_4_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                           string.Format("AH{0}+AH{1}", st2_4_1_ct12c.CellTemplate.RowIndex, st2_4_2_ct12c.CellTemplate.RowIndex);
                    }
                    // Column ct12d repeats the three writes with the letter AI.
                    if (iCol == st2_4_2_ct12d.CellTemplate.ColIndex)
                    {
                        FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);

                        FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                            st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                        FpSheet.Cells[st2_4_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                            string.Format("AI{0}+AI{1}", st2_4_1_ct12d.CellTemplate.RowIndex, st2_4_2_ct12d.CellTemplate.RowIndex);
                    }
                }

                // This loop runs after the fixed-row branches, whether or not one of them matched.
                // It checks Tables 1 through 8 and skips Tables[0]. Tables must hold at least nine
                // entries, or the index throws and the call ends in the log. The loop has no
                // break, so every table whose range holds iRow is processed.
                for (int i = 1; i < 9; i++)
                {
                    // The range is inclusive at both ends, from the template start to start +
                    // RowsValues.Count. Example: start 50 with 3 rows matches rows 50 to 53; with
                    // 0 rows, only row 50 matches.
                    if (iRow >= Sheet_16.Tables[i].Location.DataLocationTemplateRowStart && iRow <= Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count)
                    {
                        // Tables 1 and 2 feed the first group. A change inside them rebuilds the
                        // top total, dong_II, and the table's own SUM row, with the column tested
                        // against st1_1.
                        if (i == 1 || i == 2)
                        {
                            // Only the four ct12 columns lead to writes; a change in any other
                            // column of the table leaves formulas as they are.
                            if (iCol == st1_1_ct12a.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);

                                // dong_II is rewritten as in the st1 branch, so a table edit keeps
                                // the chain up to the top consistent.
                                FpSheet.Cells[dong_II_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AF{0}+AF{1}", st1_1_ct12a.CellTemplate.RowIndex, st1_2_ct12a.CellTemplate.RowIndex);

                                // Cells[start - 3] is 1-based row start - 2, and the SUM runs from
                                // row start - 1 to start + Count. Example: start 50 with 3 rows
                                // puts SUM(AF49:AF53) in row 48. The range end follows
                                // RowsValues.Count, so the total stretches with the table at call
                                // time.
                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AF{0}:AF{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }

                            // Column ct12b gives the same three writes, the table SUM using AG.
                            if (iCol == st1_1_ct12b.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                   string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AG{0}+AG{1}", st1_1_ct12b.CellTemplate.RowIndex, st1_2_ct12b.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AG{0}:AG{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }

                            // Column ct12c gives the same three writes, the table SUM using AH.
                            if (iCol == st1_1_ct12c.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                   string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AH{0}+AH{1}", st1_1_ct12c.CellTemplate.RowIndex, st1_2_ct12c.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AH{0}:AH{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }

                            // Column ct12d gives the same three writes, the table SUM using AI.
                            if (iCol == st1_1_ct12d.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                   string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AI{0}+AI{1}", st1_1_ct12d.CellTemplate.RowIndex, st1_2_ct12d.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AI{0}:AI{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }
                        }
                        else if (i == 3 || i == 4 || i == 5 || i == 8)
                        {
                            // Tables 3, 4, 5 and 8 feed the second group directly. A change inside
                            // them rewrites dong_I, dong_II_2 and the table's SUM row, with the
                            // column tested against st2_1.
                            if (iCol == st2_1_ct12a.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                     string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);

                                // The five-term total again takes its row numbers from the ct12a
                                // cells, whichever column is written.
                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                // Same SUM row rule as for tables 1 and 2: formula in 1-based row
                                // start - 2, summing from row start - 1 to start + Count.
                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AF{0}:AF{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }

                            // Column ct12b repeats the three writes with the letter AG.
                            if (iCol == st2_1_ct12b.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AG{0}:AG{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }

                            // Column ct12c repeats the three writes with the letter AH.
                            if (iCol == st2_1_ct12c.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AH{0}:AH{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }

                            // Column ct12d repeats the three writes with the letter AI.
                            if (iCol == st2_1_ct12d.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AI{0}:AI{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }
                        }
                        else if (i == 6 || i == 7)
                        {
                            // Tables 6 and 7 sit under st2_4. A change inside them rewrites four
                            // formulas: dong_I, dong_II_2, st2_4 and the table's SUM row. The
                            // column is tested against st2_4_2.
                            if (iCol == st2_4_2_ct12a.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AF{0}+AF{1}", dong_II_ct12a.CellTemplate.RowIndex, dong_II_2_ct12a.CellTemplate.RowIndex);

                                // The second group total uses the same five addends as everywhere
                                // else.
                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AF{0}+AF{1}+AF{2}+AF{3}+AF{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                // st2_4 is rewritten from its two children here as well, so an
                                // edit deep in table 6 or 7 reaches every level up to dong_I.
                                FpSheet.Cells[st2_4_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AF{0}+AF{1}", st2_4_1_ct12a.CellTemplate.RowIndex, st2_4_2_ct12a.CellTemplate.RowIndex);

                                // The table's SUM row is placed and sized by the same start and
                                // count arithmetic as the other tables.
                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AF{0}:AF{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }
                            
                            // Column ct12b repeats the four writes with the letter AG.
                            if (iCol == st2_4_2_ct12b.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AG{0}+AG{1}", dong_II_ct12b.CellTemplate.RowIndex, dong_II_2_ct12b.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                                    string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                FpSheet.Cells[st2_4_ct12b.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                                    string.Format("AG{0}+AG{1}", st2_4_1_ct12b.CellTemplate.RowIndex, st2_4_2_ct12b.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AG{0}:AG{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }
                            
                            // Column ct12c repeats the four writes with the letter AH.
                            if (iCol == st2_4_2_ct12c.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AH{0}+AH{1}", dong_II_ct12c.CellTemplate.RowIndex, dong_II_2_ct12c.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                                    string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);

                                FpSheet.Cells[st2_4_ct12c.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AH{0}+AH{1}", st2_4_1_ct12c.CellTemplate.RowIndex, st2_4_2_ct12c.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AH{0}:AH{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }
                            
                            // Column ct12d repeats the four writes with the letter AI.
                            if (iCol == st2_4_2_ct12d.CellTemplate.ColIndex)
                            {
                                FpSheet.Cells[dong_I_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AI{0}+AI{1}", dong_II_ct12d.CellTemplate.RowIndex, dong_II_2_ct12d.CellTemplate.RowIndex);

                                FpSheet.Cells[dong_II_2_ct12a.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = 
                                    string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", st2_1_ct12a.CellTemplate.RowIndex, st2_2_ct12a.CellTemplate.RowIndex, st2_3_ct12a.CellTemplate.RowIndex,
                                    st2_4_ct12a.CellTemplate.RowIndex, st2_5_ct12a.CellTemplate.RowIndex);
                             
                                // st2_4 in column ct12d reads its addend rows from the ct12d
                                // cells.
                                FpSheet.Cells[st2_4_ct12d.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula =
                                    string.Format("AI{0}+AI{1}", st2_4_1_ct12d.CellTemplate.RowIndex, st2_4_2_ct12d.CellTemplate.RowIndex);

                                FpSheet.Cells[Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula =
                                    string.Format("SUM(AI{0}:AI{1})", Sheet_16.Tables[i].Location.DataLocationTemplateRowStart - 1, Sheet_16.Tables[i].Location.DataLocationTemplateRowStart + Sheet_16.Tables[i].RowsValues.Count);
                            }
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                // The exception is logged under the running method's name, found by reflection,
                // and not rethrown. The caller therefore sees a normal return, even though some
                // formulas may be unchanged or only partly rebuilt.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
