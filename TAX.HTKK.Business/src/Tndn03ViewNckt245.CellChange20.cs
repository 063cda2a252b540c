/*
 * Keeps the subtotal formulas of sheet 20 in step after a cell edit, for the rows under the path
 * PL_GDLK2-01/Muc_III/Dong_II and its nested lines. CellChange_20 takes the edited row and column
 * and looks up the static cell of every line in that block by its path. When the edit lands on a
 * child line, it rewrites the formula of each parent up the chain: II from II_1 and II_2, II_1
 * from 1.1 and 1.2, II_2 from 2.1 to 2.5, and 2.4 from 2.4.1 and 2.4.2. It then scans data tables
 * 1 to 8 and, when the edit falls inside one of them, also rewrites that table's SUM total
 * together with the parents that table is tied to. Only the edited column is written, and the
 * spreadsheet formulas do the adding. Any exception is logged and swallowed.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using Newtonsoft.Json.Bson;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// iRow and iCol are compared directly with the template RowIndex and ColIndex values, and
        /// are reduced by one before indexing the sheet. They are therefore on the same 1-based
        /// scale as the A1 references built below. The spread sheet at index 20 and
        /// ToKhaiInfo.SheetInfos[20] must describe the same sheet, because positions read from one
        /// are written into the other. TTinChung and PeriodInfo are not read. If the edit is on
        /// none of the listed rows and columns and outside every table, nothing changes.
        /// </summary>
        public void CellChange_20(FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                             TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Every lookup and write sits inside this try. If something fails part way, for
            // example a path with no matching static cell or a missing table, the formulas already
            // written stay in place and the remaining writes are skipped.
            try
            {
                // The view receives the formulas, and the sheet info at the same index supplies
                // every row and column position used to build them.
                SheetView svSheet = winFpSpread.Sheets[20];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo oSheetCurrent = ToKhaiInfo.SheetInfos[20];

                // Line II in its four value columns ct12a to ct12d. These cells are the final
                // target of every branch below. Their RowIndex is 1-based: it goes as is into A1
                // references and, less one, into the zero-based Cells indexer.
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII1_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII1_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII1_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII1_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII11_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII11_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII11_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII11_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII12_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII12_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII12_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII12_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII2_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII2_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII2_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII2_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII21_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII21_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII21_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII21_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII22_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII22_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII22_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII22_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII23_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII23_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII23_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII23_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII24_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII24_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII24_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII24_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII241_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII241_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII241_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII241_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII242_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII242_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII242_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII242_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));

                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII25_A = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII25_B = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII25_C = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
                TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo dongII25_D = oSheetCurrent.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));


                // An edit on a direct child of II (row II_1 or II_2) needs a fresh formula only in
                // II. Rows are tested through the A cells alone, so each line is taken to keep its
                // four columns on one row. The four branches form an else-if chain, so at most one
                // of them runs per call.
                if (iRow == dongII1_A.CellTemplate.RowIndex || iRow == dongII2_A.CellTemplate.RowIndex)
                {
                    // The column test picks one of the four value columns, and an edit in any
                    // other column of these rows changes nothing. Example: with II on row 29, II_1
                    // on row 30, II_2 on row 33 and the edit in the ct12a column, Cells[28,
                    // iCol-1] receives AG30+AG33.
                    if (iCol == dongII1_A.CellTemplate.ColIndex)
                    {
                        // The letter in the formula is fixed (AG here, then AH, AI and AJ for B to
                        // D), while the target column comes from iCol. The two name the same
                        // column only while the template keeps ct12a to ct12d in columns AG to AJ.
                        svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);
                    }
                    // Column B follows the same pattern, with AH references.
                    if (iCol == dongII1_B.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);
                    }
                    if (iCol == dongII1_C.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);
                    }
                    // Column D follows the same pattern, with AJ references.
                    if (iCol == dongII1_D.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);
                    }
                }
                else if (iRow == dongII11_A.CellTemplate.RowIndex || iRow == dongII12_A.CellTemplate.RowIndex)
                {
                    // An edit in 1.1 or 1.2 changes II_1 and therefore II, so both get their
                    // formulas set in the edited column.
                    if (iCol == dongII11_A.CellTemplate.ColIndex)
                    {
                        // II = II_1 + II_2 is set again even though only II_1's inputs changed, so
                        // the whole chain up to the top holds formulas afterwards.
                        svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);

                        // II_1 = 1.1 + 1.2 in the same column. For example, with 1.1 on row 31 and
                        // 1.2 on row 32, the II_1 cell gets AG31+AG32.
                        svSheet.Cells[dongII1_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII11_A.CellTemplate.RowIndex, dongII12_A.CellTemplate.RowIndex);
                    }
                    // Columns B, C and D repeat the two writes with their own letters, and their
                    // rows come from the matching B, C or D cells.
                    if (iCol == dongII11_B.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);

                        svSheet.Cells[dongII1_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII11_B.CellTemplate.RowIndex, dongII12_B.CellTemplate.RowIndex);
                    }
                    if (iCol == dongII11_C.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);

                        svSheet.Cells[dongII1_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII11_C.CellTemplate.RowIndex, dongII12_C.CellTemplate.RowIndex);

                    }
                    if (iCol == dongII11_D.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);

                        svSheet.Cells[dongII1_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII11_D.CellTemplate.RowIndex, dongII12_D.CellTemplate.RowIndex);

                    }
                }

                // Sum tong Hang
                else if (iRow == dongII21_A.CellTemplate.RowIndex || iRow == dongII22_A.CellTemplate.RowIndex || iRow == dongII23_A.CellTemplate.RowIndex || iRow == dongII24_A.CellTemplate.RowIndex || iRow == dongII25_A.CellTemplate.RowIndex)
                {
                    if (iCol == dongII21_A.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);

                        // The II_2 formula has five terms, in the order 2.1 to 2.5. For example,
                        // rows 35, 36, 37, 38 and 41 give AG35+AG36+AG37+AG38+AG41.
                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                    }
                    // Columns B to D set II from their own cells, as in the branches above.
                    if (iCol == dongII21_B.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);

                        // For columns B to D, the target row and every term row of the II_2
                        // formula are read from the A cells, and only the letter (AH here)
                        // changes. This relies on each line keeping its four columns on one row.
                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                    }
                    if (iCol == dongII21_C.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);

                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                    }
                    // Column D uses AJ for both II and II_2.
                    if (iCol == dongII21_D.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);

                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                    }
                }

                else if (iRow == dongII241_A.CellTemplate.RowIndex || iRow == dongII242_A.CellTemplate.RowIndex)
                {
                    // An edit in 2.4.1 or 2.4.2 rewrites three levels: II, then II_2, then 2.4.
                    // The column is matched against the column indexes of 2.4.2.
                    if (iCol == dongII242_A.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);
                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                        // 2.4 = 2.4.1 + 2.4.2. In this method, 2.4 receives a formula only here
                        // and in the table 6 and 7 case.
                        svSheet.Cells[dongII24_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII241_A.CellTemplate.RowIndex, dongII242_A.CellTemplate.RowIndex);
                    }
                    if (iCol == dongII242_B.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);
                        // As in the 2.1 to 2.5 branch, the II_2 target row and its terms come from
                        // the A cells for this column too.
                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                        svSheet.Cells[dongII24_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII241_B.CellTemplate.RowIndex, dongII242_B.CellTemplate.RowIndex);
                    }
                    if (iCol == dongII242_C.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);
                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                        svSheet.Cells[dongII24_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII241_C.CellTemplate.RowIndex, dongII242_C.CellTemplate.RowIndex);
                    }
                    if (iCol == dongII242_D.CellTemplate.ColIndex)
                    {
                        svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);
                        svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);
                        // The 2.4 write for column D is the only one in this block that uses the D
                        // cells for both its target row and its terms.
                        svSheet.Cells[dongII24_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII241_D.CellTemplate.RowIndex, dongII242_D.CellTemplate.RowIndex);
                    }
                }
                // The static-row checks above and this table scan do not exclude each other. An
                // edit on a static row that also lies inside a table's range gets both sets of
                // writes. Tables 1 to 8 are scanned, index 0 is never looked at, and the loop does
                // not stop at the first match.
                int i = 1;
                for (i = 1; i < 9; i++)
                {
                    // A table matches when the row lies between its start row and start plus its
                    // row count, with both ends included. Example: a start of 50 with 3 rows
                    // matches rows 50 to 53, four rows in all.
                    if (iRow >= oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart && iRow <= oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count)
                    {
                        switch (i)
                        {
                            case 1:
                            case 2:
                                // Tables 1 and 2 recognise the edited value column through the
                                // column indexes of 1.1, then rewrite II, II_1 and their own
                                // total.
                                if (iCol == dongII11_A.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII1_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII11_A.CellTemplate.RowIndex, dongII12_A.CellTemplate.RowIndex);

                                    // The table total goes into zero-based row start − 3, which is
                                    // A1 row start − 2, and sums A1 rows start − 1 to start +
                                    // count. With a start of 50 and 3 rows, this writes
                                    // SUM(AG49:AG53) into sheet row 48.
                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                // Column B makes the same three writes with AH, so the total
                                // becomes SUM(AH…:AH…) over the same row span.
                                if (iCol == dongII11_B.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII1_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII11_B.CellTemplate.RowIndex, dongII12_B.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII11_C.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII1_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII11_C.CellTemplate.RowIndex, dongII12_C.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII11_D.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII1_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII11_D.CellTemplate.RowIndex, dongII12_D.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                // This break ends only the switch. The for loop goes on to test
                                // the next table.
                                break;

                            case 3:
                            case 4:
                            case 5:
                            case 8:
                                // Tables 3, 4, 5 and 8 are matched on the column indexes of 2.1,
                                // and they rewrite II and II_2 before their own total.
                                if (iCol == dongII21_A.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    // The total-row arithmetic is the same as for tables 1 and 2,
                                    // but it is driven by this table's start and row count. Each
                                    // of the four tables sharing this case therefore gets its own
                                    // total row.
                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII21_B.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);

                                    // The II_2 target row and its five term rows again come from
                                    // the A cells, while the letter follows the column.
                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII21_C.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII21_D.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                // After this break, the scan continues with the remaining tables.
                                break;

                            case 6:
                            case 7:
                                // Tables 6 and 7 are matched on the column indexes of 2.4.2. They
                                // set four formulas: II, II_2, 2.4 and the table's own total.
                                if (iCol == dongII242_A.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII1_A.CellTemplate.RowIndex, dongII2_A.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII24_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AG{0}+AG{1}", dongII241_A.CellTemplate.RowIndex, dongII242_A.CellTemplate.RowIndex);

                                    // Start and count are read from the current table, so tables 6
                                    // and 7 each write a total two rows above their own start.
                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII242_B.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII1_B.CellTemplate.RowIndex, dongII2_B.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII24_B.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AH{0}+AH{1}", dongII241_B.CellTemplate.RowIndex, dongII242_B.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII242_C.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII1_C.CellTemplate.RowIndex, dongII2_C.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII24_C.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AI{0}+AI{1}", dongII241_C.CellTemplate.RowIndex, dongII242_C.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                if (iCol == dongII242_D.CellTemplate.ColIndex)
                                {
                                    svSheet.Cells[dongII_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII1_D.CellTemplate.RowIndex, dongII2_D.CellTemplate.RowIndex);

                                    svSheet.Cells[dongII2_A.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", dongII21_A.CellTemplate.RowIndex, dongII22_A.CellTemplate.RowIndex, dongII23_A.CellTemplate.RowIndex, dongII24_A.CellTemplate.RowIndex, dongII25_A.CellTemplate.RowIndex);

                                    // Column D's 2.4 formula is built from the D cells of 2.4,
                                    // 2.4.1 and 2.4.2.
                                    svSheet.Cells[dongII24_D.CellTemplate.RowIndex - 1, (Int32)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", dongII241_D.CellTemplate.RowIndex, dongII242_D.CellTemplate.RowIndex);

                                    svSheet.Cells[oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 3, (Int32)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart - 1, oSheetCurrent.Tables[i].Location.DataLocationTemplateRowStart + oSheetCurrent.Tables[i].RowsValues.Count);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception vException)
            {
                // The exception is logged under this method's name and not rethrown, so the caller
                // sees a normal return. Formulas written before the failure remain on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, vException);
                return;
            }
        }
    }
}
