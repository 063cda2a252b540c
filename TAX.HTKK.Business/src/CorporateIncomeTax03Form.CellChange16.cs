using FarPoint.Win.Spread;
using System;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// iRow and iCol are 1-based: they are compared with the templates' RowIndex and ColIndex,
        /// and only iCol - 1 is used as a zero-based Cells column. Every write goes into the edited
        /// column, but the formula letters are fixed (AF, AG, AH and AI for the C, D, E and F
        /// cells). The templates' C, D, E and F cells must therefore sit in spreadsheet columns AF
        /// to AI, or the formulas point at the wrong column. TTinChung and PeriodInfo are not read
        /// here.
        /// </summary>
        public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The whole method sits in one try, so a missing cell, sheet or table stops the
            // rewrite at that point instead of reaching the caller.
            try
            {
                // Zero-based index 16 on the spread must pair with index 16 in
                // ToKhaiInfo.SheetInfos, because positions from the metadata are applied directly
                // to this view.
                SheetView sheetview = winFpSpread.Sheets[16];
                // The metadata sheet supplies both the fixed cells (StaticCells) and the growable
                // detail tables (Tables) that the loop at the end walks.
                HTKKCMCSheetInfo tbSheet = ToKhaiInfo.SheetInfos[16];
                // Each lookup compares the whole path with string.Equals, which is exact and
                // case-sensitive. If Find yields null for a missing path, the first RowIndex
                // access on that variable throws and the catch logs it. RowIndex serves as the A1
                // row number inside formulas and, minus one, as the zero-based Cells row.
                HTKKCMCCellInfo C16 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12a"));
                HTKKCMCCellInfo D16 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12b"));
                HTKKCMCCellInfo E16 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12c"));
                HTKKCMCCellInfo F16 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II/ct12d"));
                HTKKCMCCellInfo C17 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                HTKKCMCCellInfo D17 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12b"));
                HTKKCMCCellInfo E17 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12c"));
                HTKKCMCCellInfo F17 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12d"));
                HTKKCMCCellInfo C18 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12a"));
                HTKKCMCCellInfo D18 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12b"));
                HTKKCMCCellInfo E18 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12c"));
                HTKKCMCCellInfo F18 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.1/ct12d"));
                HTKKCMCCellInfo C19 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12a"));
                HTKKCMCCellInfo D19 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12b"));
                HTKKCMCCellInfo E19 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12c"));
                HTKKCMCCellInfo F19 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1_1.2/ct12d"));
                HTKKCMCCellInfo C20 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                HTKKCMCCellInfo D20 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12b"));
                HTKKCMCCellInfo E20 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12c"));
                HTKKCMCCellInfo F20 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12d"));
                HTKKCMCCellInfo C21 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12a"));
                HTKKCMCCellInfo D21 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12b"));
                HTKKCMCCellInfo E21 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12c"));
                HTKKCMCCellInfo F21 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.1/ct12d"));
                HTKKCMCCellInfo C22 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12a"));
                HTKKCMCCellInfo D22 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12b"));
                HTKKCMCCellInfo E22 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12c"));
                HTKKCMCCellInfo F22 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.2/ct12d"));
                HTKKCMCCellInfo C23 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12a"));
                HTKKCMCCellInfo D23 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12b"));
                HTKKCMCCellInfo E23 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12c"));
                HTKKCMCCellInfo F23 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.3/ct12d"));
                HTKKCMCCellInfo C24 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12a"));
                HTKKCMCCellInfo D24 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12b"));
                HTKKCMCCellInfo E24 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12c"));
                HTKKCMCCellInfo F24 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4/ct12d"));
                HTKKCMCCellInfo C25 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
                HTKKCMCCellInfo D25 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
                HTKKCMCCellInfo E25 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
                HTKKCMCCellInfo F25 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
                HTKKCMCCellInfo C26 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
                HTKKCMCCellInfo D26 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
                HTKKCMCCellInfo E26 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
                HTKKCMCCellInfo F26 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
                HTKKCMCCellInfo C27 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12a"));
                HTKKCMCCellInfo D27 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12b"));
                HTKKCMCCellInfo E27 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12c"));
                HTKKCMCCellInfo F27 = tbSheet.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2_2.5/ct12d"));
                if (iRow == C17.CellTemplate.RowIndex || iRow == C20.CellTemplate.RowIndex)
                {
                    if (iCol == C17.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                    }
                    if (iCol == D17.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                    }
                    if (iCol == E17.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                    }
                    if (iCol == F17.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                    }
                }
                else if (iRow == C18.CellTemplate.RowIndex || iRow == C19.CellTemplate.RowIndex)
                {
                    if (iCol == C18.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                        // With rows 18 and 19, this writes "AF18+AF19" into zero-based row 16,
                        // which is A1 row 17.
                        sheetview.Cells[C17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C18.CellTemplate.RowIndex + "+AF" + C19.CellTemplate.RowIndex;
                    }
                    if (iCol == D18.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                        sheetview.Cells[D17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D18.CellTemplate.RowIndex + "+AG" + D19.CellTemplate.RowIndex;
                    }
                    if (iCol == E18.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                        sheetview.Cells[E17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E18.CellTemplate.RowIndex + "+AH" + E19.CellTemplate.RowIndex;
                    }
                    if (iCol == F18.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                        sheetview.Cells[F17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F18.CellTemplate.RowIndex + "+AI" + F19.CellTemplate.RowIndex;
                    }
                }
                else if (iRow == C21.CellTemplate.RowIndex || iRow == C22.CellTemplate.RowIndex || iRow == C23.CellTemplate.RowIndex || iRow == C24.CellTemplate.RowIndex || iRow == C27.CellTemplate.RowIndex)
                {
                    if (iCol == C21.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C21.CellTemplate.RowIndex + "+AF" + C22.CellTemplate.RowIndex + "+AF" + C23.CellTemplate.RowIndex + "+AF" + C24.CellTemplate.RowIndex + "+AF" + C27.CellTemplate.RowIndex;
                    }
                    if (iCol == D21.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + C21.CellTemplate.RowIndex + "+AG" + C22.CellTemplate.RowIndex + "+AG" + C23.CellTemplate.RowIndex + "+AG" + C24.CellTemplate.RowIndex + "+AG" + C27.CellTemplate.RowIndex;
                    }
                    if (iCol == E21.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + C21.CellTemplate.RowIndex + "+AH" + C22.CellTemplate.RowIndex + "+AH" + C23.CellTemplate.RowIndex + "+AH" + C24.CellTemplate.RowIndex + "+AH" + C27.CellTemplate.RowIndex;
                    }
                    if (iCol == F21.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + C21.CellTemplate.RowIndex + "+AI" + C22.CellTemplate.RowIndex + "+AI" + C23.CellTemplate.RowIndex + "+AI" + C24.CellTemplate.RowIndex + "+AI" + C27.CellTemplate.RowIndex;
                    }
                }
                else if (iRow == C25.CellTemplate.RowIndex || iRow == C26.CellTemplate.RowIndex)
                {
                    if (iCol == C26.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C21.CellTemplate.RowIndex + "+AF" + C22.CellTemplate.RowIndex + "+AF" + C23.CellTemplate.RowIndex + "+AF" + C24.CellTemplate.RowIndex + "+AF" + C27.CellTemplate.RowIndex;
                        // With rows 25 and 26 this writes "AF25+AF26" into zero-based row 23,
                        // which is A1 row 24.
                        sheetview.Cells[C24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C25.CellTemplate.RowIndex + "+AF" + C26.CellTemplate.RowIndex;
                    }
                    if (iCol == D26.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + C21.CellTemplate.RowIndex + "+AG" + C22.CellTemplate.RowIndex + "+AG" + C23.CellTemplate.RowIndex + "+AG" + C24.CellTemplate.RowIndex + "+AG" + C27.CellTemplate.RowIndex;
                        sheetview.Cells[D24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D25.CellTemplate.RowIndex + "+AG" + D26.CellTemplate.RowIndex;
                    }
                    if (iCol == E26.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + C21.CellTemplate.RowIndex + "+AH" + C22.CellTemplate.RowIndex + "+AH" + C23.CellTemplate.RowIndex + "+AH" + C24.CellTemplate.RowIndex + "+AH" + C27.CellTemplate.RowIndex;
                        sheetview.Cells[E24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E25.CellTemplate.RowIndex + "+AH" + E26.CellTemplate.RowIndex;
                    }
                    if (iCol == F26.CellTemplate.ColIndex)
                    {
                        sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                        sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + C21.CellTemplate.RowIndex + "+AI" + C22.CellTemplate.RowIndex + "+AI" + C23.CellTemplate.RowIndex + "+AI" + C24.CellTemplate.RowIndex + "+AI" + C27.CellTemplate.RowIndex;
                        sheetview.Cells[F24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F25.CellTemplate.RowIndex + "+AI" + F26.CellTemplate.RowIndex;
                    }
                }
                // Detail tables at indexes 1 to 8 are checked; index 0 is never looked at. The
                // loop does not stop at the first match, so if two table ranges overlapped, both
                // would be rewritten. This pass runs after the fixed-line branches whatever they
                // did.
                for (int k = 1; k < 9; k++)
                {
                    // The range is inclusive at both ends and spans RowsValues.Count + 1 rows. For
                    // example, with DataLocationTemplateRowStart 40 and 3 rows, any iRow from 40
                    // to 43 matches. The range grows as rows are added to the table.
                    if (iRow >= tbSheet.Tables[k].Location.DataLocationTemplateRowStart && iRow <= tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count)
                    {
                        if (k == 1 || k == 2)
                        {
                            if (iCol == C18.CellTemplate.ColIndex)
                            {
                                sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                                sheetview.Cells[C17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C18.CellTemplate.RowIndex + "+AF" + C19.CellTemplate.RowIndex;
                                // The table's sum cell is at zero-based row start - 3, which is A1
                                // row start - 2. It adds A1 rows start - 1 through start + count.
                                // With start 40 and 3 rows, Cells[37, iCol - 1] gets
                                // "SUM(AF39:AF43)" on A1 row 38. Because the end row comes from
                                // RowsValues.Count, the range follows rows added to or removed
                                // from the table.
                                sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AF" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AF" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                            }
                            if (iCol == D18.CellTemplate.ColIndex)
                            {
                                sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                                sheetview.Cells[D17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D18.CellTemplate.RowIndex + "+AG" + D19.CellTemplate.RowIndex;
                                sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AG" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AG" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                            }
                            if (iCol == E18.CellTemplate.ColIndex)
                            {
                                sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                                sheetview.Cells[E17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E18.CellTemplate.RowIndex + "+AH" + E19.CellTemplate.RowIndex;
                                sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AH" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AH" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                            }
                            if (iCol == F18.CellTemplate.ColIndex)
                            {
                                sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                                sheetview.Cells[F17.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F18.CellTemplate.RowIndex + "+AI" + F19.CellTemplate.RowIndex;
                                sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AI" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AI" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                            }
                            // No switch case handles 1 or 2, so continue only skips the switch;
                            // the loop still goes on to the next table.
                            continue;
                        }
                        switch (k)
                        {
                            case 3:
                            case 4:
                            case 5:
                            case 8:
                                if (iCol == C21.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C21.CellTemplate.RowIndex + "+AF" + C22.CellTemplate.RowIndex + "+AF" + C23.CellTemplate.RowIndex + "+AF" + C24.CellTemplate.RowIndex + "+AF" + C27.CellTemplate.RowIndex;
                                    // The table's SUM row follows the same start - 3 and start - 1
                                    // to start + count rule as for tables 1 and 2.
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AF" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AF" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                if (iCol == D21.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + C21.CellTemplate.RowIndex + "+AG" + C22.CellTemplate.RowIndex + "+AG" + C23.CellTemplate.RowIndex + "+AG" + C24.CellTemplate.RowIndex + "+AG" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AG" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AG" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                if (iCol == E21.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + C21.CellTemplate.RowIndex + "+AH" + C22.CellTemplate.RowIndex + "+AH" + C23.CellTemplate.RowIndex + "+AH" + C24.CellTemplate.RowIndex + "+AH" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AH" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AH" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                if (iCol == F21.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + C21.CellTemplate.RowIndex + "+AI" + C22.CellTemplate.RowIndex + "+AI" + C23.CellTemplate.RowIndex + "+AI" + C24.CellTemplate.RowIndex + "+AI" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AI" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AI" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                break;
                            case 6:
                            case 7:
                                if (iCol == C26.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[C16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C17.CellTemplate.RowIndex + "+AF" + C20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C21.CellTemplate.RowIndex + "+AF" + C22.CellTemplate.RowIndex + "+AF" + C23.CellTemplate.RowIndex + "+AF" + C24.CellTemplate.RowIndex + "+AF" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[C24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AF" + C25.CellTemplate.RowIndex + "+AF" + C26.CellTemplate.RowIndex;
                                    // With start 60 and 5 rows, this puts "SUM(AF59:AF65)" into
                                    // Cells[57, iCol - 1], which is A1 row 58.
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AF" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AF" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                if (iCol == D26.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[D16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D17.CellTemplate.RowIndex + "+AG" + D20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + C21.CellTemplate.RowIndex + "+AG" + C22.CellTemplate.RowIndex + "+AG" + C23.CellTemplate.RowIndex + "+AG" + C24.CellTemplate.RowIndex + "+AG" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[D24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AG" + D25.CellTemplate.RowIndex + "+AG" + D26.CellTemplate.RowIndex;
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AG" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AG" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                if (iCol == E26.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[E16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E17.CellTemplate.RowIndex + "+AH" + E20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + C21.CellTemplate.RowIndex + "+AH" + C22.CellTemplate.RowIndex + "+AH" + C23.CellTemplate.RowIndex + "+AH" + C24.CellTemplate.RowIndex + "+AH" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[E24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AH" + E25.CellTemplate.RowIndex + "+AH" + E26.CellTemplate.RowIndex;
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AH" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AH" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                if (iCol == F26.CellTemplate.ColIndex)
                                {
                                    sheetview.Cells[F16.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F17.CellTemplate.RowIndex + "+AI" + F20.CellTemplate.RowIndex;
                                    sheetview.Cells[C20.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + C21.CellTemplate.RowIndex + "+AI" + C22.CellTemplate.RowIndex + "+AI" + C23.CellTemplate.RowIndex + "+AI" + C24.CellTemplate.RowIndex + "+AI" + C27.CellTemplate.RowIndex;
                                    sheetview.Cells[F24.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = "AI" + F25.CellTemplate.RowIndex + "+AI" + F26.CellTemplate.RowIndex;
                                    sheetview.Cells[tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = "SUM(AI" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart - 1) + ":AI" + (tbSheet.Tables[k].Location.DataLocationTemplateRowStart + tbSheet.Tables[k].RowsValues.Count) + ")";
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The log gets the method name, found through reflection, and the exception. The
                // exception is not rethrown, so the caller sees a normal return even when only
                // part of the formulas was updated.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
