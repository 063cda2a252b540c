using System;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        //----Right CAL----
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Everything runs inside one try, so nothing reaches the caller. If a step throws, the
            // later steps are skipped, but any formulas already written stay on the sheet.
            try
            {
                //----Right CAL----
                #region [Right CAL]
                SheetView sheet = winFpSpread.Sheets[idxPL03_01GDLK_ND132];
                // StaticCells holds the fixed-position cells looked up by path below. Tables holds
                // the repeating blocks used in the totals pass.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132];

                // Each line of section III is found as four cells, ct12a to ct12d, by exact path.
                // Find returns null for an absent path, and that null only fails when its
                // CellTemplate is read. This group is Dong_II, the top line, which receives
                // Dong_II_1 plus Dong_II_2.
                HTKKCMCCellInfo cell_12a_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
                HTKKCMCCellInfo cell_12b_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
                HTKKCMCCellInfo cell_12c_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
                HTKKCMCCellInfo cell_12d_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));

                // Dong_II_1 receives 1.1 plus 1.2 and feeds Dong_II.
                HTKKCMCCellInfo cell_12a_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                HTKKCMCCellInfo cell_12b_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
                HTKKCMCCellInfo cell_12c_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
                HTKKCMCCellInfo cell_12d_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));

                HTKKCMCCellInfo cell_12a_1_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
                HTKKCMCCellInfo cell_12b_1_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
                HTKKCMCCellInfo cell_12c_1_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
                HTKKCMCCellInfo cell_12d_1_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));

                HTKKCMCCellInfo cell_12a_1_1_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
                HTKKCMCCellInfo cell_12b_1_1_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
                HTKKCMCCellInfo cell_12c_1_1_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
                HTKKCMCCellInfo cell_12d_1_1_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));

                HTKKCMCCellInfo cell_12a_2_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                HTKKCMCCellInfo cell_12b_2_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
                HTKKCMCCellInfo cell_12c_2_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
                HTKKCMCCellInfo cell_12d_2_1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));

                HTKKCMCCellInfo cell_12a_1_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
                HTKKCMCCellInfo cell_12b_1_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
                HTKKCMCCellInfo cell_12c_1_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
                HTKKCMCCellInfo cell_12d_1_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));

                HTKKCMCCellInfo cell_12a_2_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
                HTKKCMCCellInfo cell_12b_2_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
                HTKKCMCCellInfo cell_12c_2_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
                HTKKCMCCellInfo cell_12d_2_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));

                HTKKCMCCellInfo cell_12a_3_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
                HTKKCMCCellInfo cell_12b_3_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
                HTKKCMCCellInfo cell_12c_3_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
                HTKKCMCCellInfo cell_12d_3_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));

                HTKKCMCCellInfo cell_12a_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
                HTKKCMCCellInfo cell_12b_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
                HTKKCMCCellInfo cell_12c_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
                HTKKCMCCellInfo cell_12d_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));

                HTKKCMCCellInfo cell_12a_1_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
                HTKKCMCCellInfo cell_12b_1_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
                HTKKCMCCellInfo cell_12c_1_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
                HTKKCMCCellInfo cell_12d_1_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));

                HTKKCMCCellInfo cell_12a_2_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
                HTKKCMCCellInfo cell_12b_2_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
                HTKKCMCCellInfo cell_12c_2_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
                HTKKCMCCellInfo cell_12d_2_4_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));

                HTKKCMCCellInfo cell_12a_5_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
                HTKKCMCCellInfo cell_12b_5_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
                HTKKCMCCellInfo cell_12c_5_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
                HTKKCMCCellInfo cell_12d_5_2_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));

                //----Right CAL----
                if ((iRow == cell_12a_1_1.CellTemplate.RowIndex || iRow == cell_12a_2_1_1.CellTemplate.RowIndex))
                {
                    // An edit on Dong_II_1 or Dong_II_2 only changes the top line, so only the
                    // Dong_II formula is written. Each column test pairs a template column with a
                    // fixed letter: ct12a with AG, ct12b with AH, ct12c with AI, ct12d with AJ.
                    // The target column comes from iCol, so the letter and the written column are
                    // the same column only when the template places them so.
                    if (iCol == cell_12a_1_1.CellTemplate.ColIndex)
                    {
                        // Example: Dong_II at row 29, Dong_II_1 at row 30, Dong_II_2 at row 36,
                        // edit in ct12a. Cell [28, iCol-1] gets the formula AG30+AG36.
                        sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12b_1_1.CellTemplate.ColIndex)
                    {
                        // This is the same step for ct12b, using letter AH.
                        sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12c_1_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12d_1_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                    }
                }
                else if ((iRow == cell_12a_1_1_1.CellTemplate.RowIndex || iRow == cell_12a_1_1_2.CellTemplate.RowIndex))
                {
                    // An edit on 1.1 or 1.2 reaches two levels. Dong_II_1 is rewritten as 1.1 plus
                    // 1.2, and Dong_II is rewritten as well, so both parents hold formulas even if
                    // they were cleared or overwritten.
                    if (iCol == cell_12a_1_1_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                        // Example: 1.1 at row 31 and 1.2 at row 32. The Dong_II_1 cell gets
                        // AG31+AG32.
                        sheet.Cells[cell_12a_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1_1.CellTemplate.RowIndex, cell_12a_1_1_2.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12b_1_1_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12b_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1_1.CellTemplate.RowIndex, cell_12b_1_1_2.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12c_1_1_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12c_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1_1.CellTemplate.RowIndex, cell_12c_1_1_2.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12d_1_1_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12d_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1_1.CellTemplate.RowIndex, cell_12d_1_1_2.CellTemplate.RowIndex);
                    }
                }
                else if ((iRow == cell_12a_1_2_1.CellTemplate.RowIndex || iRow == cell_12a_2_2_1.CellTemplate.RowIndex || iRow == cell_12a_3_2_1.CellTemplate.RowIndex || iRow == cell_12a_4_2_1.CellTemplate.RowIndex || iRow == cell_12a_5_2_1.CellTemplate.RowIndex))
                {
                    // An edit on any of 2.1 to 2.5 rewrites Dong_II and Dong_II_2. In the ct12b,
                    // ct12c and ct12d tests, the target row and all five row numbers of the long
                    // formula are read from the ct12a cells; only the letter changes with the
                    // column.
                    if (iCol == cell_12a_1_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12b_1_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12c_1_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12d_1_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                    }
                }
                else if ((iRow == cell_12a_1_4_2_1.CellTemplate.RowIndex || iRow == cell_12a_2_4_2_1.CellTemplate.RowIndex))
                {
                    if (iCol == cell_12a_2_4_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_4_2_1.CellTemplate.RowIndex, cell_12a_2_4_2_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12b_2_4_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12b_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_4_2_1.CellTemplate.RowIndex, cell_12b_2_4_2_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12c_2_4_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12c_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_4_2_1.CellTemplate.RowIndex, cell_12c_2_4_2_1.CellTemplate.RowIndex);
                    }

                    if (iCol == cell_12d_2_4_2_1.CellTemplate.ColIndex)
                    {
                        sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                        sheet.Cells[cell_12d_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_4_2_1.CellTemplate.RowIndex, cell_12d_2_4_2_1.CellTemplate.RowIndex);
                    }
                }
                #endregion

                //----Total     CAL----
                #region [Total     CAL]
                for (int i = 1; i < 9; i++)
                {
                    // Tables 1 to 8 are checked; index 0 is never visited, and a Tables list with
                    // fewer than nine entries throws into the catch. An edit counts as inside
                    // table i when iRow is from DataLocationTemplateRowStart up to that start plus
                    // RowsValues.Count, both ends included. The loop does not stop at a match, so
                    // every table whose range holds iRow is handled in turn.
                    if (iRow >= sheetInfo.Tables[i].Location.DataLocationTemplateRowStart && iRow <= sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count)
                    {
                        if (i == 1 || i == 2)
                        {
                            if (iCol == cell_12a_1_1_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1_1.CellTemplate.RowIndex, cell_12a_1_1_2.CellTemplate.RowIndex);
                                // Example: start 40 with 3 entries in RowsValues. The cell at
                                // zero-based row 37 (A1 row 38) gets SUM(AG39:AG43). The range
                                // opens one row above start and closes at start plus count, so it
                                // spans count plus two rows.
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12b_1_1_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12b_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1_1.CellTemplate.RowIndex, cell_12b_1_1_2.CellTemplate.RowIndex);
                                // This is the same three steps for ct12b and letter AH, with the
                                // SUM range bounds computed the same way.
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12c_1_1_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12c_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1_1.CellTemplate.RowIndex, cell_12c_1_1_2.CellTemplate.RowIndex);
                                // This is the same for ct12c and letter AI.
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12d_1_1_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12d_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1_1.CellTemplate.RowIndex, cell_12d_1_1_2.CellTemplate.RowIndex);
                                // This is the same for ct12d and letter AJ.
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                        }
                        else if (i == 3 || i == 4 || i == 5 || i == 8)
                        {
                            if (iCol == cell_12a_1_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                                // As in the branch above, the five row numbers all come from the
                                // ct12a cells, whatever the edited column.
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12b_1_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12c_1_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12d_1_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                        }
                        else if (i == 6 || i == 7)
                        {
                            if (iCol == cell_12a_2_4_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12a_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_1.CellTemplate.RowIndex, cell_12a_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", cell_12a_1_4_2_1.CellTemplate.RowIndex, cell_12a_2_4_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12b_2_4_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12b_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_1.CellTemplate.RowIndex, cell_12b_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12b_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", cell_12b_1_4_2_1.CellTemplate.RowIndex, cell_12b_2_4_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12c_2_4_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12c_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_1.CellTemplate.RowIndex, cell_12c_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12c_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", cell_12c_1_4_2_1.CellTemplate.RowIndex, cell_12c_2_4_2_1.CellTemplate.RowIndex);
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }

                            if (iCol == cell_12d_2_4_2_1.CellTemplate.ColIndex)
                            {
                                sheet.Cells[cell_12d_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_1.CellTemplate.RowIndex, cell_12d_2_1_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12a_2_1_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", cell_12a_1_2_1.CellTemplate.RowIndex, cell_12a_2_2_1.CellTemplate.RowIndex, cell_12a_3_2_1.CellTemplate.RowIndex, cell_12a_4_2_1.CellTemplate.RowIndex, cell_12a_5_2_1.CellTemplate.RowIndex);
                                sheet.Cells[cell_12d_4_2_1.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", cell_12d_1_4_2_1.CellTemplate.RowIndex, cell_12d_2_4_2_1.CellTemplate.RowIndex);
                                // The SUM header is written last in each branch. Its cell sits two
                                // A1 rows above the table start, using the same offset as tables 1
                                // to 5 and 8.
                                sheet.Cells[sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + sheetInfo.Tables[i].RowsValues.Count);
                            }
                        }
                    }
                }
                #endregion

                //CT _IV_1_5
                CellPathLocator cellPathLocator = new CellPathLocator();
                // The path must be set before FirstOrDefault runs, because MatchesPath reads the
                // field on each call.
                cellPathLocator.pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06";
                // FirstOrDefault returns null when no static cell has this path. The next line
                // then throws, and the catch logs it.
                HTKKCMCCellInfo Cell_Ct6Row = sheetInfo.StaticCells.FirstOrDefault(cellPathLocator.MatchesPath);
                // The window is the eleven rows directly above ct06. Example: ct06 at row 120
                // reacts to iRow 109 through 119, but not to an edit on row 120 itself or below.
                if (iRow < Cell_Ct6Row.CellTemplate.RowIndex && iRow >= Cell_Ct6Row.CellTemplate.RowIndex - 11)
                {
                    // The value is copied from column AN of ct06's own row into ct06's column.
                    // This is a one-time copy of Value, not a formula, so ct06 changes again only
                    // when a later edit falls in the window.
                    sheet.Cells[Cell_Ct6Row.CellTemplate.RowIndex - 1, Cell_Ct6Row.CellTemplate.ColIndex - 1].Value = sheet.Cells[Cell_Ct6Row.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value;
                }
            }
            catch (Exception ex)
            {
                // Only the method name and the exception are logged. The caller gets a normal
                // return, whichever step failed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Predicate on a static cell's Path, for StaticCells.FirstOrDefault.
        /// </summary>
        private sealed class CellPathLocator
        {
            /// <summary>
            /// This is the exact path to match. If it is left null, string equality with null is
            /// false, so no cell matches and FirstOrDefault yields null.
            /// </summary>
            public string pathCt6;

            /// <summary>
            /// The signature fits a Func over HTKKCMCCellInfo returning bool, so FirstOrDefault can
            /// take it as a method group with no lambda.
            /// </summary>
            public bool MatchesPath(HTKKCMCCellInfo cell)
            {
                // This is the same exact Path equality that the Find lambdas above use, with the
                // path held in a field instead of a literal.
                return cell.Path.Equals(pathCt6);
            }
        }
    }
}
