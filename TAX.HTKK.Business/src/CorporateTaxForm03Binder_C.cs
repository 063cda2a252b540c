/*
 * Rebuilds the sum formulas that carry values up a fixed row hierarchy in section III of sheet 20
 * after a single cell edit. The hierarchy is II from II.1 and II.2, II.1 from 1.1 and 1.2, II.2
 * from 2.1 to 2.5, and 2.4 from 2.4.1 and 2.4.2. The method reads row and column positions from
 * the sheet description by XML path and picks a branch by the edited row. It then writes formula
 * strings into the edited column only. Next it scans dynamic tables 1 to 8 and, for a table that
 * holds the edited row, rewrites both the static chain that table feeds and the table's own SUM
 * row. Nothing is stored between calls, and every value comes from the current sheet description
 * and table row counts.
 */
using System;
using System.Linq;
using TAX.HTKK.Utilities;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
         #region ==========MODULE:HandleSheet20CellChange

        /// <summary>
        /// Rewrites the subtotal and total formulas on sheet 20 after the user edits the cell at
        /// (iRow, iCol). iRow and iCol are treated as 1-based: they are compared directly with
        /// CellTemplate.RowIndex and ColIndex, and one is subtracted before indexing
        /// worksheet.Cells. Only the column that was edited is rewritten, so an edit in ct12b never
        /// touches the ct12a, ct12c or ct12d formulas.
        /// </summary>
        public void CellChange_20(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Everything sits in one try block, so an exception of any kind ends the call and is
            // only logged. Formulas written before the failure stay in the sheet, and the caller
            // gets no sign that the rest was skipped.
            try
            {
              // Sheets[20] throws if the control has fewer than 21 sheets, which lands in the
              // catch block below.
              SheetView worksheet;
              // Sheet index 20 in the spread control and SheetInfos[20] must refer to the same
              // appendix sheet. Every row and column number below is interpreted against both of
              // them.
              worksheet = winFpSpread.Sheets[20];
              // The sheet description supplies only positions: StaticCells gives each fixed cell's
              // template row and column, and Tables gives each dynamic table's start row and
              // current row list. It is read and never modified here.
              HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[20];

            // Every static cell is looked up by its exact XML path. If a path is missing, Find
            // returns null, and the first dereference throws. The catch block then logs the error
            // and returns, so any formulas after that point are not rewritten for that edit.
            HTKKCMCCellInfo ct12a0110 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
            // Dong_II is the top row of the chain. Its four cells are only ever written as targets
            // and never read as operands.
            HTKKCMCCellInfo ct12b0110 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
            HTKKCMCCellInfo ct12c0110 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
            HTKKCMCCellInfo ct12d0110 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));
            // II.1 has two roles: it is the target written from 1.1 and 1.2, and it is one of the
            // two operands of the II formula.
            HTKKCMCCellInfo ct12a011101 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
            HTKKCMCCellInfo ct12b011101 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
            HTKKCMCCellInfo ct12c011101 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
            HTKKCMCCellInfo ct12d011101 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));
            // Level 1.1 and 1.2 leaf rows under II.1. Their rows are summed into II.1.
            HTKKCMCCellInfo ct12a01110111 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
            HTKKCMCCellInfo ct12b01110111 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
            HTKKCMCCellInfo ct12c01110111 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
            HTKKCMCCellInfo ct12d01110111 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));
            // Row 1.2 is read only as an operand of II.1. The branch below still matches its row
            // so that an edit there rebuilds the chain.
            HTKKCMCCellInfo ct12a01110112 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
            HTKKCMCCellInfo ct12b01110112 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
            HTKKCMCCellInfo ct12c01110112 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
            HTKKCMCCellInfo ct12d01110112 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));
            // II.2 is written from 2.1 to 2.5 and is the second operand of II, so it sits between
            // two levels, like II.1.
            HTKKCMCCellInfo ct12a011102 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
            HTKKCMCCellInfo ct12b011102 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
            HTKKCMCCellInfo ct12c011102 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
            HTKKCMCCellInfo ct12d011102 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));
            // Level 2.1 to 2.4 rows under II.2.
            HTKKCMCCellInfo ct12a01110221 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
            // Only the ct12a cell of row 2.1 decides the branch and the column checks below. The
            // other three cells of that row are looked up but not referenced afterwards.
            HTKKCMCCellInfo ct12b01110221 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
            HTKKCMCCellInfo ct12c01110221 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
            HTKKCMCCellInfo ct12d01110221 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));
            HTKKCMCCellInfo ct12a01110222 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
            HTKKCMCCellInfo ct12b01110222 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
            HTKKCMCCellInfo ct12c01110222 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
            HTKKCMCCellInfo ct12d01110222 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));
            HTKKCMCCellInfo ct12a01110223 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
            HTKKCMCCellInfo ct12b01110223 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
            HTKKCMCCellInfo ct12c01110223 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
            HTKKCMCCellInfo ct12d01110223 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));
            // Row 2.4 is both an operand of II.2 and the target of the 2.4.1 plus 2.4.2 sum, which
            // is why editing one of its children rewrites three levels.
            HTKKCMCCellInfo ct12a01110224 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
            HTKKCMCCellInfo ct12b01110224 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
            HTKKCMCCellInfo ct12c01110224 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
            HTKKCMCCellInfo ct12d01110224 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));
            // Level 2.4.1 and 2.4.2 rows. Their rows are summed into 2.4.
            HTKKCMCCellInfo ct12a0111022241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
            // The ct12b, ct12c and ct12d cells of 2.4.1 are read only as operands in the 2.4
            // formulas, while the branch test uses the ct12a cell of the row.
            HTKKCMCCellInfo ct12b0111022241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
            HTKKCMCCellInfo ct12c0111022241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
            HTKKCMCCellInfo ct12d0111022241 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
            HTKKCMCCellInfo ct12a0111022242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
            HTKKCMCCellInfo ct12b0111022242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
            HTKKCMCCellInfo ct12c0111022242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
            HTKKCMCCellInfo ct12d0111022242 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
            // Row 2.5 under II.2. It has no children, so it is only ever read as an operand.
            HTKKCMCCellInfo ct12a0111022251 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
            // Row 2.5 is looked up under the same Dong_II_2 prefix as 2.1 to 2.4, and its ct12a
            // row is the fifth operand in every II.2 formula below.
            HTKKCMCCellInfo ct12b0111022251 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
            HTKKCMCCellInfo ct12c0111022251 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
            HTKKCMCCellInfo ct12d0111022251 = sheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));

            // The static branches are mutually exclusive and are chosen by row. The ct12a row of
            // each group stands in for the whole row, on the assumption that ct12a to ct12d of one
            // path share a RowIndex. Each branch rewrites the chain of parent formulas above the
            // edited level. Editing II.1 or II.2 directly only needs II rebuilt.
            if (iRow == ct12a011101.CellTemplate.RowIndex || iRow == ct12a011102.CellTemplate.RowIndex)
            {
                // The column letter in each formula is fixed text, while the target cell's column
                // comes from iCol. The result is only right if ct12a sits in column AG, which is
                // 1-based column 33. For example, with II.1 at row 40, II.2 at row 45 and II at
                // row 39, an edit in AG40 writes "AG40+AG45" into 0-based cell (38, 32), which is
                // spreadsheet cell AG39.
                if (iCol == ct12a011101.CellTemplate.ColIndex)
                    worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                // AH is 1-based column 34, so this formula fits only if ct12b's ColIndex is 34.
                // The same letter-to-column tie holds in every block below.
                if (iCol == ct12b011101.CellTemplate.ColIndex)
                    worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                // AI is 1-based column 35, so the ct12c column must be 35 for the written formula
                // to refer to its own column.
                if (iCol == ct12c011101.CellTemplate.ColIndex)
                    worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                // AJ is 1-based column 36. If iCol matches none of the four ColIndex values, the
                // branch writes nothing.
                if (iCol == ct12d011101.CellTemplate.ColIndex)
                    worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
            }
            else if (iRow == ct12a01110111.CellTemplate.RowIndex || iRow == ct12a01110112.CellTemplate.RowIndex)
            {
                // An edit in 1.1 or 1.2 rewrites two levels: the grand total II, then II.1.
                // Writing II again, even though its text does not depend on the edited row, puts
                // the sum back into that cell, replacing any value it held.
                if (iCol == ct12a01110111.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                    // II.1 becomes 1.1 plus 1.2. With 1.1 at row 41, 1.2 at row 42 and II.1 at row
                    // 40, the cell AG40 receives "AG41+AG42".
                    worksheet.Cells[ct12a011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a01110111.CellTemplate.RowIndex, ct12a01110112.CellTemplate.RowIndex);
                }
                if (iCol == ct12b01110111.CellTemplate.ColIndex)
                {
                    // The ct12b block has the same shape as the ct12a block above, with the row
                    // numbers taken from the ct12b cells and the fixed letter AH.
                    worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                    worksheet.Cells[ct12b011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b01110111.CellTemplate.RowIndex, ct12b01110112.CellTemplate.RowIndex);
                }
                if (iCol == ct12c01110111.CellTemplate.ColIndex)
                {
                    // These are the same two writes for column AI. The II row comes from ct12c0110
                    // and the II.1 row from ct12c011101.
                    worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                    worksheet.Cells[ct12c011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c01110111.CellTemplate.RowIndex, ct12c01110112.CellTemplate.RowIndex);
                }
                if (iCol == ct12d01110111.CellTemplate.ColIndex)
                {
                    // These are the same two writes for column AJ, completing the four-column
                    // pattern of this branch.
                    worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
                    worksheet.Cells[ct12d011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d01110111.CellTemplate.RowIndex, ct12d01110112.CellTemplate.RowIndex);
                }
            }
            else if (iRow == ct12a01110221.CellTemplate.RowIndex || iRow == ct12a01110222.CellTemplate.RowIndex || iRow == ct12a01110223.CellTemplate.RowIndex || iRow == ct12a01110224.CellTemplate.RowIndex || iRow == ct12a0111022251.CellTemplate.RowIndex)
            {
                // An edit in any of 2.1 to 2.5 rewrites II and II.2. Row 2.4's own formula is left
                // alone here, because the edit is at 2.4's level and not below it.
                if (iCol == ct12a01110221.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                    // II.2 sums the direct children 2.1, 2.2, 2.3, 2.4 and 2.5 only. 2.4.1 and
                    // 2.4.2 are left out because row 2.4 already holds their sum, and adding them
                    // here would count them twice.
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                }
                if (iCol == ct12b01110221.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                    // The target row comes from the ct12a cell of II.2 while the column is iCol.
                    // This writes into the ct12b column of the II.2 row, which relies on the
                    // shared RowIndex assumption stated above.
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                }
                if (iCol == ct12c01110221.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                    // The same II.2 sum is written for column AI. Its five operand rows are again
                    // taken from the ct12a cells of 2.1 to 2.5.
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                }
                if (iCol == ct12d01110221.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
                    // This is the AJ version. As in the other columns, the II total is written
                    // first and then II.2, all in the edited column.
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                }
            }
            else if (iRow == ct12a0111022241.CellTemplate.RowIndex || iRow == ct12a0111022242.CellTemplate.RowIndex)
            {
                // An edit in 2.4.1 or 2.4.2 rewrites three levels from the top down: II, then
                // II.2, then 2.4. The column test uses the ct12a cell of 2.4.2, which matches the
                // column of 2.4.1 only under the shared column layout.
                if (iCol == ct12a0111022242.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                    // Row 2.4 becomes 2.4.1 plus 2.4.2. For example, with 2.4.1 at row 60, 2.4.2
                    // at row 61 and 2.4 at row 59, the cell AG59 receives "AG60+AG61".
                    worksheet.Cells[ct12a01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a0111022241.CellTemplate.RowIndex, ct12a0111022242.CellTemplate.RowIndex);
                }
                if (iCol == ct12b0111022242.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                    // The II.2 row again comes from ct12a011102, while the 2.4 target on the next
                    // line uses the ct12b cell's own row.
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                    worksheet.Cells[ct12b01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b0111022241.CellTemplate.RowIndex, ct12b0111022242.CellTemplate.RowIndex);
                }
                if (iCol == ct12c0111022242.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                    // This is the 2.4 sum for column AI, built from the ct12c cells of 2.4.1 and
                    // 2.4.2.
                    worksheet.Cells[ct12c01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c0111022241.CellTemplate.RowIndex, ct12c0111022242.CellTemplate.RowIndex);
                }
                if (iCol == ct12d0111022242.CellTemplate.ColIndex)
                {
                    worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
                    worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                    // This is the last static write, the 2.4 sum for column AJ. The table scan
                    // below runs whether or not any static branch matched.
                    worksheet.Cells[ct12d01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d0111022241.CellTemplate.RowIndex, ct12d0111022242.CellTemplate.RowIndex);
                }
            }

            // Tables 1 to 8 are checked on every call, independent of the static-row branches
            // above. An edit inside a dynamic table therefore refreshes its table total and also
            // the static subtotals that table rolls up into. Tables[0] is never looked at, and the
            // sheet must have at least nine tables.
            for (int i = 1; i < 9; i++)
            {
                // A row counts as inside table i from DataLocationTemplateRowStart up to and
                // including start + RowsValues.Count. The upper bound is inclusive, so the row
                // just after the last data row also matches. For example, start 50 with 3 rows
                // matches iRow 50 through 53.
                if (iRow >= sheet.Tables[i].Location.DataLocationTemplateRowStart && iRow <= (sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count))
                {
                    // Tables 1 and 2 feed section II.1. This rebuilds the same II.1 and II
                    // formulas as the static branch, followed by the table's own SUM row.
                    if (i == 1 || i == 2)
                    {
                        // The column test for tables 1 and 2 reuses the ColIndex of the static 1.1
                        // cell. This assumes the table's value columns line up with the static
                        // ct12a to ct12d columns.
                        if (iCol == ct12a01110111.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12a011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a01110111.CellTemplate.RowIndex, ct12a01110112.CellTemplate.RowIndex);
                            // The table total is written to 0-based row start - 3, which is
                            // spreadsheet row start - 2. It sums spreadsheet rows start - 1
                            // through start + Count. With start 50 and Count 3, the formula lands
                            // in row 48 and reads SUM(AG49:AG53). The range is rebuilt on every
                            // edit, so it follows rows being added to or removed from the table.
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        // This is the AH column for tables 1 and 2: II, then II.1, then the
                        // table's own total.
                        if (iCol == ct12b01110111.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12b011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b01110111.CellTemplate.RowIndex, ct12b01110112.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        // This is the AI column version. Its table total range is computed from
                        // the same start and count as in the AG block.
                        if (iCol == ct12c01110111.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12c011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c01110111.CellTemplate.RowIndex, ct12c01110112.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        // This is the AJ column version. A table row edited in any column other
                        // than these four leaves all formulas untouched.
                        if (iCol == ct12d01110111.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12d011101.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d01110111.CellTemplate.RowIndex, ct12d01110112.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                    }
                    else if (i == 3 || i == 4 || i == 5 || i == 8)
                    {
                        // Tables 3, 4, 5 and 8 roll up into II.2 directly, not through 2.4. Each
                        // column block therefore rewrites II and the full five-operand II.2 sum,
                        // then the table total.
                        if (iCol == ct12a01110221.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            // RowsValues.Count is read at call time. An empty table still yields a
                            // two-row range: with start 120 and Count 0, row 118 gets
                            // SUM(AG119:AG120). A start row below 3 gives a negative row index,
                            // which throws and ends in the catch block.
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        if (iCol == ct12b01110221.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                            // The II.2 target again takes its row from the ct12a cell and its
                            // column from iCol, the same pattern as the static 2.x branch.
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        if (iCol == ct12c01110221.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                            // This is the AI column for tables 3, 4, 5 and 8, following the same
                            // three-write order.
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        if (iCol == ct12d01110221.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
                            // This is the AJ column version. The table total on the next line is
                            // the last formula written for these tables.
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                    }
                    else if (i == 6 || i == 7)
                    {
                        // Tables 6 and 7 feed row 2.4, so each column block writes four formulas:
                        // II, II.2, 2.4 and then the table's own SUM row. The column test uses the
                        // 2.4.2 cell's ColIndex.
                        if (iCol == ct12a0111022242.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12a0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a011101.CellTemplate.RowIndex, ct12a011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            // Row 2.4 is rebuilt as 2.4.1 plus 2.4.2. The table's total does not
                            // appear in this formula, so it reaches 2.4 only if it sits in the
                            // 2.4.1 or 2.4.2 row.
                            worksheet.Cells[ct12a01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", ct12a0111022241.CellTemplate.RowIndex, ct12a0111022242.CellTemplate.RowIndex);
                            // The table total is written last. For example, with start 80 and
                            // Count 4, spreadsheet row 78 gets SUM(AG79:AG84).
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        if (iCol == ct12b0111022242.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12b0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b011101.CellTemplate.RowIndex, ct12b011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            // This is the 2.4 sum for column AH. It is written after II.2, in the
                            // same top-down order as the static 2.4.x branch.
                            worksheet.Cells[ct12b01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", ct12b0111022241.CellTemplate.RowIndex, ct12b0111022242.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        if (iCol == ct12c0111022242.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12c0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c011101.CellTemplate.RowIndex, ct12c011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            // This is the 2.4 sum for column AI, built from the ct12c cells of
                            // 2.4.1 and 2.4.2.
                            worksheet.Cells[ct12c01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", ct12c0111022241.CellTemplate.RowIndex, ct12c0111022242.CellTemplate.RowIndex);
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                        if (iCol == ct12d0111022242.CellTemplate.ColIndex)
                        {
                            worksheet.Cells[ct12d0110.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d011101.CellTemplate.RowIndex, ct12d011102.CellTemplate.RowIndex);
                            worksheet.Cells[ct12a011102.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", ct12a01110221.CellTemplate.RowIndex, ct12a01110222.CellTemplate.RowIndex, ct12a01110223.CellTemplate.RowIndex, ct12a01110224.CellTemplate.RowIndex, ct12a0111022251.CellTemplate.RowIndex);
                            // This is the 2.4 sum for column AJ, built from the ct12d cells.
                            worksheet.Cells[ct12d01110224.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", ct12d0111022241.CellTemplate.RowIndex, ct12d0111022242.CellTemplate.RowIndex);
                            // This is the last write for tables 6 and 7. The loop does not stop
                            // after a match, so each later table whose range also holds iRow gets
                            // its formulas rewritten as well.
                            worksheet.Cells[sheet.Tables[i].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheet.Tables[i].Location.DataLocationTemplateRowStart - 1, sheet.Tables[i].Location.DataLocationTemplateRowStart + sheet.Tables[i].RowsValues.Count);
                        }
                    }
                }
            }
            } catch(Exception ex){ HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion ==========END MODULE:HandleSheet20CellChange
    }
}
