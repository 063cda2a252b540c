/*
 * Keeps the totals on spreadsheet sheets 11, 12 and 13 up to date by rewriting cell formulas or
 * values after a cell edit. The handlers share one convention: row and column numbers are
 * one-based, and each one subtracts 1 before it indexes Cells. CellChange_12 rebuilds a tree of
 * subtotal formulas whose rows sit at fixed offsets above the template start rows of tables 1 to
 * 8. CellChange_13 copies sheet 0's O68 into sheet 13's K29, and the ROUND formulas it writes into
 * column U then read K29. Each handler logs any exception with its own name and swallows it, so
 * formulas written before the failure stay in place.
 */
using FarPoint.Win.Spread;
using System;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Reads the position from the sheet's active cell instead of taking row and column
        /// arguments. When the edit falls inside the data rows of sheet 11's first table in column
        /// O, it links cell O54 on sheet 0 to O18 on sheet 11.
        /// </summary>
        public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Column.Index is zero-based, so the +1 gives the one-based number the letter
                // conversion expects. For example, index 14 becomes 15, which is "O".
                string sColumn = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1);
                if (sColumn == "O")
                {
                    // Only table 0 of sheet 11 takes part in the range check below.
                    HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[11].Tables[0];
                    // This is the one-based row number, matching the one-based template start row
                    // it is compared with.
                    long iRow = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                    // The accepted rows are start through start + count - 1. For example, a start
                    // of 18 with 5 rows accepts rows 18 to 22. With no rows, the upper bound falls
                    // below the start and nothing matches.
                    if (tbInfo.Location.DataLocationTemplateRowStart <= iRow && iRow <= tbInfo.Location.DataLocationTemplateRowStart + tbInfo.RowsValues.Count - 1)
                    {
                        // Zero-based row 53 is row 54 on the sheet. The sheet name is quoted so
                        // that names containing spaces still form a valid cross-sheet reference.
                        // The target is always O18, whatever row was edited.
                        winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";

                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the edit itself stands.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the chain of subtotal formulas on sheet 12 in columns H, J, R and V after an
        /// edit to row iRow and column iCol, both one-based. Every formula it writes uses the
        /// edited column's letter. Only the links above the edited table or subtotal row are
        /// rewritten, together with the grand total.
        /// </summary>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,long iRow,long iCol)
        {
            try
            {
                // The casts to int are needed because the Cells indexers and the helper methods
                // take int.
                int index_row = (int)iRow;
                int index_col = (int) iCol;
                
                var sh = winFpSpread.Sheets[12];
                var sh_info = ToKhaiInfo.SheetInfos[12];
                // Each index_cot_ value below is a one-based row number, not a column. Each
                // subtotal row sits a fixed number of rows above a table's template start. The top
                // row is 4 rows above table 1. For example, if table 1 starts at row 20, the top
                // row is 16, the next is 17 and table 1's own sum is at 18.
                int index_table_tong_Diem = sh_info.Tables[1].Location.DataLocationTemplateRowStart + -4;
                // This row adds table 1's sum row and table 2's sum row. Its formula is written in
                // the branches below.
                int index_cot_tong_nguon_the_thao = sh_info.Tables[1].Location.DataLocationTemplateRowStart + -3;
                // This row holds SUM over table 1's data rows.
                int index_cot_tong_cdq_khac = sh_info.Tables[1].Location.DataLocationTemplateRowStart + -2;
                // This row holds SUM over table 2's data rows.
                int index_cot_tong_nguon_ha_tang = sh_info.Tables[2].Location.DataLocationTemplateRowStart + -2;
                // This is the second branch under the top total. It adds the sum rows of tables 3,
                // 4 and 5, the combined row above table 6, and the sum row of table 8.
                int index_cot_tong_nguon_tap_the = sh_info.Tables[3].Location.DataLocationTemplateRowStart + -3;
                int index_cot_tong_cdq_tap_the_nt = sh_info.Tables[3].Location.DataLocationTemplateRowStart + -2;
                int index_cot_tong_cdq_khac_dh = sh_info.Tables[4].Location.DataLocationTemplateRowStart + -2;
                int index_cot_tong_cdq_gd_dt = sh_info.Tables[5].Location.DataLocationTemplateRowStart + -2;
                // This row combines table 6's sum row and table 7's sum row.
                int index_cot_tong_cdq_tap_the_ct = sh_info.Tables[6].Location.DataLocationTemplateRowStart + -3;
                int index_cot_tong_ha_tang_cdq = sh_info.Tables[6].Location.DataLocationTemplateRowStart + -2;
                int index_cot_tong_ha_tang_khac = sh_info.Tables[7].Location.DataLocationTemplateRowStart + -2;
                // Table 8's sum row feeds straight into the branch row above table 3. It has no
                // intermediate row.
                int index_cot_tong_khac = sh_info.Tables[8].Location.DataLocationTemplateRowStart + -2;

                // These are one-based column numbers, which is why every Cells access below
                // subtracts 1.
                int index_col_tong_nguon_the_thao = HTKKFile.ColumnLettersToIndex("H");
                int index_col_tong_cdq_khac = HTKKFile.ColumnLettersToIndex("J");
                int index_col_tong_ha_tang = HTKKFile.ColumnLettersToIndex("R");
                int index_col_tong_khac = HTKKFile.ColumnLettersToIndex("V");

                // A negative result sends the edit to the branch that matches the edited row
                // against the subtotal rows. Results 1 to 8 select a case in the switch. Any other
                // value writes nothing.
                int index_table = sh_info.GetTableIndex(index_row,index_col);

                // Edits in any other column leave sheet 12's formulas untouched.
                if (iCol == index_col_tong_nguon_the_thao || iCol == index_col_tong_cdq_khac || iCol == index_col_tong_ha_tang || iCol == index_col_tong_khac)
                {
                    // In this branch the edited row is compared with the subtotal rows, so a
                    // formula overwritten there by hand is restored together with its parents.
                    if (index_table < 0)
                    {
                        // An edit on either branch row only needs the top total restored. For
                        // example, with branch rows 17 and 37 in column H, the top row gets
                        // "H17+H37".
                        if (iRow == index_cot_tong_nguon_the_thao || iRow == index_cot_tong_nguon_tap_the)
                        {
                            // The cell at the top row, one-based row index_table_tong_Diem, gets
                            // the sum of the two branch rows.
                            sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;
                        }
                        // An edit on table 1's or table 2's sum row restores the top total and the
                        // first branch row that adds those two sum rows. It does not rewrite the
                        // SUM itself.
                        if (iRow == index_cot_tong_cdq_khac || iRow == index_cot_tong_nguon_ha_tang)
                        {
                            sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;
                            sh.Cells[index_cot_tong_nguon_the_thao - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_ha_tang;
                        }
                        // An edit on a row that feeds the second branch restores that branch and
                        // the top total. index_cot_tong_khac is table 8's sum row.
                        if (iRow == index_cot_tong_cdq_tap_the_nt || iRow == index_cot_tong_cdq_khac_dh || iRow == index_cot_tong_cdq_gd_dt || iRow == index_cot_tong_cdq_tap_the_ct || iRow == index_cot_tong_khac)
                        {
                            sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;
                            // The second branch adds five rows, and each reference repeats the
                            // edited column letter.
                            sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                        }
                        // An edit on table 6's or table 7's sum row also restores the row that
                        // combines them, because that row feeds the second branch.
                        if (iRow == index_cot_tong_ha_tang_cdq || iRow == index_cot_tong_ha_tang_khac)
                        {
                            sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;
                            sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                            // This row adds only the sum rows of tables 6 and 7.
                            sh.Cells[index_cot_tong_cdq_tap_the_ct - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_ha_tang_cdq + "+" +
                                HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_ha_tang_khac;
                        }


                    }
                    else
                    {
                        // Each case rewrites its own table's SUM row (when the range check passes)
                        // and then every formula on the path from that row up to the top total.
                        switch (index_table)
                        {
                            case 1:
                                // The top total is rewritten in every case, so it stays in place
                                // even when an edit has overwritten it.
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                // Tables 1 and 2 both feed the first branch row, so cases 1 and 2
                                // rewrite it.
                                sh.Cells[index_cot_tong_nguon_the_thao - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_ha_tang;
                                // The range check runs from the template start row through start
                                // plus the row count; the SUM span ends at start plus the row
                                // count minus 1. For example, start 20 with 3 rows gives
                                // SUM(H20:H22). Edits in columns outside the four totals never
                                // reach here.
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    // Table 1's SUM goes on the row 2 above table 1's template
                                    // start, covering its current data rows.
                                    sh.Cells[index_cot_tong_cdq_khac - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                break;
                            // This case mirrors case 1, with table 2's SUM placed 2 rows above its
                            // own template start.
                            case 2:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_the_thao - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_ha_tang;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    // Because the row count is read at edit time, the SUM span
                                    // follows rows added to or removed from table 2.
                                    sh.Cells[index_cot_tong_nguon_ha_tang - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                break;
                            // Cases 3 to 8 all feed the second branch, so each one rewrites it
                            // together with the top total.
                            case 3:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    // Table 3's SUM goes on the row 2 above table 3's template
                                    // start. A second row, 3 above that start, is the second
                                    // branch written just before.
                                    sh.Cells[index_cot_tong_cdq_tap_the_nt - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                break;
                            // This case is the same as case 3, but for table 4's data rows and sum
                            // row.
                            case 4:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    sh.Cells[index_cot_tong_cdq_khac_dh - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                break;
                            // This case is the same as case 3, but for table 5's data rows and sum
                            // row.
                            case 5:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    sh.Cells[index_cot_tong_cdq_gd_dt - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                break;
                            // Table 6 has two rows above it. Its own SUM is 2 rows above the
                            // start, and the row 3 above the start combines tables 6 and 7.
                            case 6:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    sh.Cells[index_cot_tong_ha_tang_cdq - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                // This combining row is written after the range check, so it is
                                // restored even when the check fails.
                                sh.Cells[index_cot_tong_cdq_tap_the_ct - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_ha_tang_cdq + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_ha_tang_khac;

                                break;
                            // Table 7's sum row feeds the combining row above table 6, not the
                            // second branch directly. For that reason this case also rewrites that
                            // combining row.
                            case 7:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    sh.Cells[index_cot_tong_ha_tang_khac - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }

                                // This is the same combining formula as in case 6. It adds the sum
                                // rows of tables 6 and 7.
                                sh.Cells[index_cot_tong_cdq_tap_the_ct - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_ha_tang_cdq + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_ha_tang_khac;

                                break;
                            // Table 8's SUM row is one of the five terms of the second branch, so
                            // only that branch and the top total sit above it.
                            case 8:
                                sh.Cells[index_table_tong_Diem - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_the_thao + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_nguon_tap_the;

                                sh.Cells[index_cot_tong_nguon_tap_the - 1, index_col - 1].Formula = HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_nt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_khac_dh + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_gd_dt + "+" +
                                    HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_cdq_tap_the_ct + "+" + HTKKFile.ColumnIndexToLetters(index_col) + index_cot_tong_khac;
                                if (index_row >= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart && index_row <= sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count)
                                {
                                    sh.Cells[index_cot_tong_khac - 1, index_col - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(index_col) + sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(index_col) + (sh_info.Tables[index_table].Location.DataLocationTemplateRowStart + sh_info.Tables[index_table].RowsValues.Count - 1) + ")";
                                }
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception, such as a missing table index in SheetInfos, is logged. Writes
                // already made stay on the sheet.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The fixed cell O68 is checked, and the row and column come from the parameters,
                // not from the active cell.
                if (iRow == 68 && iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // Cells[67, 14] is the same cell in zero-based form. Its value is converted to
                    // a double, so an empty cell gives 0 and any numeric type is accepted.
                    double no_phat_sinh = Convert.ToDouble(winFpSpread.Sheets[0].Cells[67, 14].Value);
                    // Zero-based row 28 is K29 on sheet 13. That is the absolute cell the column U
                    // formulas below multiply by, so this copy flows into them.
                    winFpSpread.Sheets[13].Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value = no_phat_sinh;
                }
               
                // The conditions below are independent, so one edit can trigger more than one of
                // them.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                {
                    // Column U of the edited row gets L's value as a percentage of K29, rounded to
                    // a whole number. For example, with K29 at 1,000,000 and L at 12.5, U becomes
                    // 125000. The formula is written whenever column L changes, on any row.
                    winFpSpread.Sheets[13].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND($K$29*L{0}/100,0)", iRow);
                }
                // The sheet is passed together with the one-based row number.
                if (iCol == HTKKFile.ColumnLettersToIndex("I") || iCol == HTKKFile.ColumnLettersToIndex("K"))
                    LayThemThongTinTinhHuyen_PL03_8(winFpSpread.Sheets[13], (int)iRow);

            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and not rethrown.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
