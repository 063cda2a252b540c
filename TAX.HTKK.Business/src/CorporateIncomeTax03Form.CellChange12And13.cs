/*
 * Keeps the sum formulas of a spreadsheet tax form in step after a cell edit. CellChange_12
 * rebuilds the subtotal formulas on sheet 12, which form a tree of summary rows fed by eight
 * detail tables. CellChange_13 copies a base amount into sheet 13 and writes a percentage formula
 * for the edited row. Both take the grid control, the declaration info and the 1-based row and
 * column of the edited cell. They share no state beyond the sheets and the HTKKFile helpers.
 * Exceptions are caught and passed to HTKKFile.Log rather than propagated.
 */
using System;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// Acts only on columns H, J, R and V. The formula tree is R10 = R11 + R16, R11 = R14 +
        /// R15, R16 = R17 + R18 + R19 + R20 + R23 and R20 = R21 + R22. Rows R14, R15, R17, R18,
        /// R19, R21, R22 and R23 are SUMs over tables 1 to 8. Each edit rewrites the formulas on
        /// the path from the affected row up to R10, so the parents point at the current row
        /// numbers.
        /// </summary>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are 1-based spreadsheet coordinates: they go straight into formula
                // text, and every Cells index subtracts 1 from them.
                int intRow = (int)iRow;
                int intCol = (int)iCol;
                // Sheet 12 of the grid and sheet info 12 must describe the same sheet, because
                // every row number below is derived from that sheet info.
                SheetView sheet = winFpSpread.Sheets[12];
                HTKKCMCSheetInfo sheetinfo = ToKhaiInfo.SheetInfos[12];

                // Summary rows are placed a fixed distance above the template start rows of the
                // tables. For example, if table 1 starts at row 30, then R10 = 26, R11 = 27 and
                // R14 = 28. If table 3 starts at row 50, then R16 = 47 and R17 = 48.
                int R10That = sheetinfo.Tables[1].Location.DataLocationTemplateRowStart - 4;
                int R11That = sheetinfo.Tables[1].Location.DataLocationTemplateRowStart - 3;
                int R14That = sheetinfo.Tables[1].Location.DataLocationTemplateRowStart - 2;
                int R15That = sheetinfo.Tables[2].Location.DataLocationTemplateRowStart - 2;
                int R16That = sheetinfo.Tables[3].Location.DataLocationTemplateRowStart - 3;
                int R17That = sheetinfo.Tables[3].Location.DataLocationTemplateRowStart - 2;
                int R18That = sheetinfo.Tables[4].Location.DataLocationTemplateRowStart - 2;
                int R19That = sheetinfo.Tables[5].Location.DataLocationTemplateRowStart - 2;
                int R20That = sheetinfo.Tables[6].Location.DataLocationTemplateRowStart - 3;
                int R21That = sheetinfo.Tables[6].Location.DataLocationTemplateRowStart - 2;
                int R22That = sheetinfo.Tables[7].Location.DataLocationTemplateRowStart - 2;
                int R23That = sheetinfo.Tables[8].Location.DataLocationTemplateRowStart - 2;
                // These results are compared directly with iCol, and in CellChange_13 the same
                // helper is used with a -1 for a Cells index, so they are on the same 1-based
                // scale: H = 8, J = 10, R = 18 and V = 22.
                int C8That = HTKKFile.ColumnLettersToIndex("H");
                int C10That = HTKKFile.ColumnLettersToIndex("J");
                int C18That = HTKKFile.ColumnLettersToIndex("R");
                int C22That = HTKKFile.ColumnLettersToIndex("V");

                // A negative result is handled as a cell outside every table, meaning one of the
                // summary rows. Results 1 to 8 select the table cases below.
                int tableindex = sheetinfo.GetTableIndex(intRow, intCol);

                // An edit in any other column leaves every formula untouched.
                if (iCol == C8That || iCol == C10That || iCol == C18That || iCol == C22That)
                {
                    // Outside a table, the edited row is itself a summary row, so only its
                    // ancestors are rewritten. An edit on R10, or on a row not listed below,
                    // matches no branch.
                    if (tableindex < 0)
                    {
                        // R11 and R16 feed R10 directly, so only R10 needs a new formula. For
                        // example, in column H with R11 = 27 and R16 = 47, "H27+H47" is written at
                        // zero-based row 25, which is sheet row 26.
                        if (iRow == R11That || iRow == R16That)
                        {
                            sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                        }
                        // R14 and R15 feed R11, which in turn feeds R10, so both levels are
                        // rebuilt.
                        if (iRow == R14That || iRow == R15That)
                        {
                            sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                            sheet.Cells[R11That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R14That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R15That;
                        }
                        // These five rows are the direct terms of R16. R21 and R22 reach R16 only
                        // through R20.
                        if (iRow == R17That || iRow == R18That || iRow == R19That || iRow == R20That || iRow == R23That)
                        {
                            sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                            sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                        }
                        // R21 and R22 sit two levels deep (R20, then R16, then R10), so three
                        // formulas are written.
                        if (iRow == R21That || iRow == R22That)
                        {
                            sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                            sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                            sheet.Cells[R20That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R21That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R22That;
                        }
                    }
                    else // table
                    {
                        // Each table case writes its own SUM row plus every ancestor formula above
                        // it. A table index of 0, or one above 8, matches no case and changes
                        // nothing.
                        switch (tableindex)
                        {
                            // Table 1 totals into R14, which feeds R11 and then R10.
                            case 1:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R11That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R14That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R15That; // tổng
                                // The SUM end row is start + Count - 1, so the range covers the
                                // Count data rows. With a start of 30 and 3 stored rows, column H
                                // gets "SUM(H30:H32)". The SUM is rewritten only when the edited
                                // row falls between start and start + Count.
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R14That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            // Table 2 totals into R15, which has the same parents as R14.
                            case 2:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R11That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R14That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R15That; // tổng
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R15That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            // Tables 3, 4, 5 and 8 total into R17, R18, R19 and R23. These all
                            // feed R16 directly, so each of these cases writes R10, R16 and the
                            // table's own SUM.
                            case 3:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R17That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            case 4:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R18That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            case 5:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R19That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                            // Tables 6 and 7 total into R21 and R22, one level below R20, so R20
                            // is also rebuilt as R21 + R22.
                            case 6:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R21That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                // R20 is written whether or not the SUM guard above passed, so the
                                // R21 + R22 link is refreshed even for an edit past the table's
                                // stored rows.
                                sheet.Cells[R20That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R21That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R22That;
                                break;
                            case 7:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R22That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                sheet.Cells[R20That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R21That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R22That;
                                break;
                            case 8:
                                sheet.Cells[R10That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R11That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R16That;
                                sheet.Cells[R16That - 1, intCol - 1].Formula = HTKKFile.ColumnIndexToLetters(intCol) + R17That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R18That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R19That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R20That + "+" + HTKKFile.ColumnIndexToLetters(intCol) + R23That;
                                if (intRow >= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count)
                                    sheet.Cells[R23That - 1, intCol - 1].Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[tableindex].Location.DataLocationTemplateRowStart + sheetinfo.Tables[tableindex].RowsValues.Count - 1) + ")";
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged. Any formulas written before the failure stay in
                // the sheet, so an edit can leave the tree partly updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Mirrors one value from the first sheet into cell K29 of sheet 13. For each edited column
        /// L cell, it also writes a column U formula that takes that percentage of K29.
        /// </summary>
        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The edited coordinates are 1-based, so row 68 and column O match zero-based cell
                // (67, 14) on sheet 0, which is O68.
                if (iRow == 68 && iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // The cell value is converted to a double. An empty cell gives 0, and any
                    // numeric type is accepted.
                    Double testLoiNhuan = Convert.ToDouble(winFpSpread.Sheets[0].Cells[67, 14].Value);
                    // The value is stored in K29 of sheet 13 (zero-based row 28). This is the
                    // absolute cell that every column U formula written below multiplies by.
                    winFpSpread.Sheets[13].Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value = testLoiNhuan;
                }
                // Any row in column L qualifies. There is no range check, so header rows get a
                // formula too.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                {
                    // For example, with K29 = 1,000,000 and 25 in L12, cell U12 gets
                    // "ROUND($K$29*L12/100,0)", which gives 250000. L is read as a percent of K29
                    // and the result is rounded to whole units; $K$29 stays fixed while the row
                    // number follows the edit.
                    winFpSpread.Sheets[13].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = String.Format("ROUND($K$29*L{0}/100,0)", iRow);
                }
            }
            catch (Exception ex)
            {
                // A value in O68 that cannot be converted to a double ends up here and is only
                // logged, and K29 keeps its previous value.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
