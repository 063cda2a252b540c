/*
 * Rebuilds spreadsheet formulas after a cell edit on two sheets of a FarPoint Spread form.
 * CellChange_12 works on sheet 12, whose totals form a tree of rows placed relative to the start
 * rows of eight data tables. There, a root row adds two group rows, each group adds its subtotal
 * rows, and each leaf subtotal is a SUM over one table's data rows. When an edit lands on a
 * summary row or inside a table in one of four columns, it rewrites the formulas on the path from
 * that point up to the root, for the edited column only. CellChange_13 copies one value from sheet
 * 0 into sheet 13, and gives each edited column L row a percentage formula against that value.
 * Both methods find row positions again on each call, and log and swallow any exception.
 */
using System;
using System.Reflection;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.Linq;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Row and column arrive as 1-based numbers: the formulas below use them directly as A1
        /// references, while each Cells index subtracts one. Nothing is returned; the result is the
        /// set of formula strings left on sheet 12 for the edited column. Positions come from
        /// ToKhaiInfo.SheetInfos[12] but are written to winFpSpread.Sheets[12], so both must
        /// describe the same sheet.
        /// </summary>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Any exception is logged under this method's name and swallowed, and formulas
            // assigned before the failure stay in place.
            try
            {
                // The long arguments are narrowed to int for indexing and for building formula
                // text.
                int rows = (int)iRow,
                    cols = (int)iCol;
                SheetView sheetView = winFpSpread.Sheets[12];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[12];
                // Summary row numbers are offsets above table start rows, worked out on each call
                // so they follow the layout the model reports. With Tables[1] starting at row 30,
                // _3_22, _3_23 and _3_24 are rows 26, 27 and 28. The tree they form is _3_22 =
                // _3_23 + _3_26; _3_23 = _3_24 + _3_25; _3_26 = _3_27 + _3_28 + _3_29 + _3_30 +
                // _3_33; _3_30 = _3_31 + _3_32.
                int _3_22 = sheet.Tables[1].Location.DataLocationTemplateRowStart - 4;
                int _3_23 = sheet.Tables[1].Location.DataLocationTemplateRowStart - 3;
                int _3_24 = sheet.Tables[1].Location.DataLocationTemplateRowStart - 2;
                // Each remaining leaf sits two rows above its own table, and tables 3 and 6 also
                // carry a group row three rows above. The leaves _3_24, _3_25, _3_27, _3_28,
                // _3_29, _3_31, _3_32 and _3_33 hold the SUMs of tables 1 to 8 in that order, so
                // Tables entries 1 through 8 are all read.
                int _3_25 = sheet.Tables[2].Location.DataLocationTemplateRowStart - 2;
                int _3_26 = sheet.Tables[3].Location.DataLocationTemplateRowStart - 3;
                int _3_27 = sheet.Tables[3].Location.DataLocationTemplateRowStart - 2;
                int _3_28 = sheet.Tables[4].Location.DataLocationTemplateRowStart - 2;
                int _3_29 = sheet.Tables[5].Location.DataLocationTemplateRowStart - 2;
                int _3_30 = sheet.Tables[6].Location.DataLocationTemplateRowStart - 3;
                int _3_31 = sheet.Tables[6].Location.DataLocationTemplateRowStart - 2;
                int _3_32 = sheet.Tables[7].Location.DataLocationTemplateRowStart - 2;
                int _3_33 = sheet.Tables[8].Location.DataLocationTemplateRowStart - 2;

                // Computed once per call. The checks below compare against iCol, while the
                // formulas use cols, which holds the same value.
                int COL_H = HTKKFile.ColumnLettersToIndex("H"),
                    COL_J = HTKKFile.ColumnLettersToIndex("J"),
                    COL_R = HTKKFile.ColumnLettersToIndex("R"),
                    COL_V = HTKKFile.ColumnLettersToIndex("V");
                // A negative result means the edited cell is not inside any table, and the code
                // then looks only at the summary rows.
                int tableindex = sheet.GetTableIndex(rows, cols);

                // Edits in any other column change nothing. Every formula is built from cols, so
                // only the edited column is rewritten: an edit in column J with _3_22 = 26, _3_23
                // = 27 and _3_26 = 50 writes J27+J50 into J26.
                if (iCol == COL_H || iCol == COL_J || iCol == COL_R || iCol == COL_V)
                {
                    if (tableindex < 0)
                    {
                        // A value typed on a group row replaces that row's formula; the root is
                        // rewritten so it keeps adding both groups.
                        if (iRow == _3_23 || iRow == _3_26)
                            sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                        // Editing a leaf of the first group rewrites that group and the root above
                        // it, while the leaf keeps what was typed.
                        if (iRow == _3_24 || iRow == _3_25)
                        {
                            sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                            sheetView.Cells[_3_23 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_24 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_25;
                        }
                        // Leaves of the second group, and sub-group row _3_30 itself, rewrite the
                        // second group and the root.
                        if (iRow == _3_27 || iRow == _3_28 || iRow == _3_29 || iRow == _3_30 || iRow == _3_33)
                        {
                            sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                            sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                        }
                        // Leaves under _3_30 rewrite all three levels above them: _3_30, the
                        // second group and the root.
                        if (iRow == _3_31 || iRow == _3_32)
                        {
                            sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                            sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                            sheetView.Cells[_3_30 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_31 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_32;
                        }
                    }
                    else
                    {
                        // Each case rewrites the root, the group that holds the table and, when
                        // the row check passes, that table's leaf SUM. Each case restates all of
                        // its formulas itself instead of relying on earlier calls. An index above
                        // 8 matches no case, and nothing is written.
                        switch (tableindex)
                        {
                            // Tables 1 and 2 feed group _3_23; tables 3 to 8 feed group _3_26.
                            case 1:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_23 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_24 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_25;
                                // Only an edit inside this table's data rows rebuilds its
                                // subtotal. The range runs from DataLocationTemplateRowStart to
                                // start + RowsValues.Count - 1, so with a start of 40 and 3 rows
                                // the formula is SUM(x40:x42). Both bounds come from the current
                                // row count, so the formula follows rows added or removed.
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_24 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            case 2:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_23 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_24 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_25;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_25 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            case 3:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_27 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            case 4:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_28 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            case 5:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_29 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            // Table 6 sits one level deeper, so after its leaf _3_31 the sub-group
                            // _3_30 is rewritten as well. That line runs whether or not the row
                            // check passed.
                            case 6:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_31 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                sheetView.Cells[_3_30 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_31 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_32;
                                break;
                            // Table 7 is the second leaf of the same sub-group as table 6, so
                            // _3_30 is rewritten here too.
                            case 7:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_32 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                sheetView.Cells[_3_30 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_31 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_32;
                                break;
                            // Table 8 feeds the second group directly through leaf _3_33.
                            case 8:
                                sheetView.Cells[_3_22 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_23 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_26;
                                sheetView.Cells[_3_26 - 1, cols - 1].Formula = HTKKFile.ColumnIndexToLetters(cols) + _3_27 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_28 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_29 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_30 + "+" + HTKKFile.ColumnIndexToLetters(cols) + _3_33;
                                if (rows >= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart && rows <= sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count)
                                    sheetView.Cells[_3_33 - 1, cols - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(cols) + sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(cols) + (sheet.Tables[tableindex].Location.DataLocationTemplateRowStart + sheet.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }

        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Failures are logged and swallowed, so a bad value in the source cell leaves sheet 13
            // unchanged.
            try
            {
                // Only row 68 of column O refreshes the base value. The check uses only the row
                // and column, while the value is always read from sheet 0.
                if(iRow == 68 && iCol== HTKKFile.ColumnLettersToIndex("O"))
                {
                    // Sheet 0, column 14 (zero-based) is column O, so this reads the cell just
                    // edited on the first sheet. An empty cell gives 0, and any numeric type is
                    // accepted.
                    double count = Convert.ToDouble(winFpSpread.Sheets[0].Cells[(int)iRow - 1, 14].Value);
                    // Zero-based row 68 - 40 = 28 is sheet row 29 in column K, so the copied value
                    // lands in K29, the absolute reference used by the column L formula below.
                    // Setting Value replaces whatever that cell held.
                    winFpSpread.Sheets[13].Cells[(int)iRow - 40, HTKKFile.ColumnLettersToIndex("K") - 1].Value = count;
                }
                // Each edit in column L writes a live formula into column U on the same row of
                // sheet 13, taking L as a percent of K29 rounded to whole units. With K29 =
                // 1,000,000 and L5 = 20, U5 becomes ROUND(1000000*20/100,0) = 200000. Because the
                // formula is live, a later change to K29 updates every row written this way. The
                // edited row is used as given, with no range check.
                if (iCol == HTKKFile.ColumnLettersToIndex("L") )
                    winFpSpread.Sheets[13].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "ROUND($K$29*L"+(int)iRow + "/100,0)";
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }
    }
}
