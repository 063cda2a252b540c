/*
 * Keeps summary formulas in step after cell edits on three worksheets of a FarPoint spread that
 * holds a tax declaration, using the declaration's sheet and table layout to find the rows. Each
 * handler takes 1-based rows and columns and subtracts one only when addressing cells, so the
 * formula strings it builds use the row and column numbers the user sees. CellChange_11 links a
 * total cell on sheet 0 to sheet 11, CellChange_12 rebuilds the nested sum formulas on sheet 12
 * for the edited column, and CellChange_13 copies a value from sheet 0 into sheet 13 and writes
 * percentage formulas that read it. Each handler catches any exception, logs it under its own
 * method name and returns, so writes made before a failure stay in place.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Xử lý sự kiện thay đổi giá trị trên Ma trận chỉ tiêu 245
        /// </summary>
        /// <param name="winFpSpread">Đối tượng được spread cần xử lý</param>
        /// <param name="ToKhaiInfo">Dữ liệu tờ khai</param>
        /// <param name="TTinChung">Dữ liệu thông tin chung</param>
        /// <param name="PeriodInfo">Dữ liệu kỳ tính thuế</param>
        public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The active cell's column index is 0-based, so one is added before converting it
                // to letters. The handler acts only on edits in column O, the 15th column.
                if ((HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)) == "O")
                {
                    HTKKCMCSheetInfo currSheet = ToKhaiInfo.SheetInfos[11];
                    HTKKCMCTableInfo currTable = currSheet.Tables[0];
                    // The row is made 1-based so it can be compared with the table's template
                    // start row.
                    long currentRow = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;

                    //Kiem tra thay doi tren cac dong
                    //1. Cac dong chi tiet
                    if (currentRow >= currTable.Location.DataLocationTemplateRowStart && currentRow <= currTable.Location.DataLocationTemplateRowStart + currTable.RowsValues.Count - 1)
                    {
                        // Sets cell O54 of sheet 0 (0-based row 53) to a cross-sheet formula that
                        // reads O18 on sheet 11. The sheet name is wrapped in single quotes so a
                        // name containing spaces still parses. The link is set again each time a
                        // detail row in column O changes.
                        winFpSpread.Sheets[0].Cells[53,HTKKFile.ColumnLettersToIndex("O")-1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";
                    }        
                }
            }
            catch (Exception ex)
            {
                // A failure, such as sheet 11 or its first table being absent, is logged and not
                // rethrown to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xử lý sự kiện thay đổi giá trị trên PL 03-3A/TNDN
        /// </summary>
        /// <param name="winFpSpread">Đối tượng được spread cần xử lý</param>
        /// <param name="ToKhaiInfo">Dữ liệu tờ khai</param>
        /// <param name="TTinChung">Dữ liệu thông tin chung</param>
        /// <param name="PeriodInfo">Dữ liệu kỳ tính thuế</param>
        /// <param name="iRow">Dòng dự liệu</param>
        /// <param name="iCol">Cột dữ liệu</param>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // These are narrowed to int because the sheet and cell indexers take int. The long
                // parameters are still used in the comparisons below.
                int iRowTmp = (int)iRow;
                int iColTmp = (int)iCol;
                SheetView currSheet = winFpSpread.Sheets[12];
                HTKKCMCSheetInfo pl03_3Asheet = ToKhaiInfo.SheetInfos[12];

                // Summary rows sit just above each table's data rows and are found by fixed
                // offsets from the tables' start rows; all are 1-based. For example, if table 1
                // starts at row 20, row 16 holds the overall total, row 17 TRDProductionC and row
                // 18 table 1's total TRDLaborLC.
                int AAOHCreditBalanceQC = pl03_3Asheet.Tables[1].Location.DataLocationTemplateRowStart - 4;
                int TRDProductionC = pl03_3Asheet.Tables[1].Location.DataLocationTemplateRowStart - 3;
                int TRDLaborLC = pl03_3Asheet.Tables[1].Location.DataLocationTemplateRowStart - 2;
                // TRDLaborLC and TRDLaborGT are the totals of tables 1 and 2, and their sum goes
                // in TRDProductionC.
                int TRDLaborGT = pl03_3Asheet.Tables[2].Location.DataLocationTemplateRowStart - 2;
                // TRDProductionKC is the second subtotal. It adds TRDUsageServiceDirect,
                // TRDUsageServiceOT, TRDReceivedServiceDomestic, TRDReceivedIndependence and
                // TRDInterest.
                int TRDProductionKC = pl03_3Asheet.Tables[3].Location.DataLocationTemplateRowStart - 3;
                int TRDUsageServiceDirect = pl03_3Asheet.Tables[3].Location.DataLocationTemplateRowStart - 2;
                int TRDUsageServiceOT = pl03_3Asheet.Tables[4].Location.DataLocationTemplateRowStart - 2;
                int TRDReceivedServiceDomestic = pl03_3Asheet.Tables[5].Location.DataLocationTemplateRowStart - 2;
                // TRDReceivedIndependence is itself the sum of ADRSAfter20112013 and
                // ADRSAfter20112013_2C, the totals of tables 6 and 7, so the sums nest three
                // levels deep.
                int TRDReceivedIndependence = pl03_3Asheet.Tables[6].Location.DataLocationTemplateRowStart - 3;
                int ADRSAfter20112013 = pl03_3Asheet.Tables[6].Location.DataLocationTemplateRowStart - 2;
                int ADRSAfter20112013_2C = pl03_3Asheet.Tables[7].Location.DataLocationTemplateRowStart - 2;
                int TRDInterest = pl03_3Asheet.Tables[8].Location.DataLocationTemplateRowStart - 2;

                // Only these four columns (H, J, R and V) get summary formulas; edits in other
                // columns rewrite nothing. The indexes are 1-based, like iCol.
                int colAAOHNPLQTBQ = HTKKFile.ColumnLettersToIndex("H");
                int colAAOHNPLMSDTCTKC = HTKKFile.ColumnLettersToIndex("J");
                int colTRDTSCDHHDTTN = HTKKFile.ColumnLettersToIndex("R");
                int colAAOHNPLSDMT = HTKKFile.ColumnLettersToIndex("V");

                // A negative index means the edited row is in no table. That branch acts only when
                // the row is one of the summary rows listed below.
                int idxTable = pl03_3Asheet.GetTableIndex(iRowTmp, iColTmp);
                if (iCol == colAAOHNPLQTBQ
                    || iCol == colAAOHNPLMSDTCTKC
                    || iCol == colTRDTSCDHHDTTN
                    || iCol == colAAOHNPLSDMT)
                {
                    if (idxTable < 0)
                    {
                        // When a subtotal row is edited directly, the formulas above it are
                        // written again so its parents still sum it.
                        if (iRow == TRDProductionC || iRow == TRDProductionKC)
                        {
                            // With column H, TRDProductionC at 17 and TRDProductionKC at 30, this
                            // writes the formula "H17+H30" into H16.
                            currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;
                        }
                        if (iRow == TRDLaborLC || iRow == TRDLaborGT)
                        {
                            // Editing a labor row restores both levels above it: the overall total
                            // and TRDProductionC.
                            currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;
                            currSheet.Cells[TRDProductionC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDLaborLC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDLaborGT;
                        }
                        if (iRow == TRDUsageServiceDirect
                            || iRow == TRDUsageServiceOT
                            || iRow == TRDReceivedServiceDomestic
                            || iRow == TRDReceivedIndependence
                            || iRow == TRDInterest
                            )
                        {
                            // A row under TRDProductionKC restores the overall total and the
                            // five-term TRDProductionKC sum.
                            currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;

                            currSheet.Cells[TRDProductionKC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDUsageServiceDirect + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDUsageServiceOT + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDReceivedServiceDomestic + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDReceivedIndependence + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDInterest;
                        }
                        // These two rows sit three levels down, so the overall total,
                        // TRDProductionKC and TRDReceivedIndependence are all written again.
                        if (iRow == ADRSAfter20112013
                            || iRow == ADRSAfter20112013_2C)
                        {
                            currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;

                            currSheet.Cells[TRDProductionKC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDUsageServiceDirect + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDUsageServiceOT + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDReceivedServiceDomestic + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDReceivedIndependence + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDInterest;

                            currSheet.Cells[TRDReceivedIndependence - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + ADRSAfter20112013 + "+"
                                + HTKKFile.ColumnIndexToLetters(iColTmp) + ADRSAfter20112013_2C;
                        }
                    }
                    else
                    {
                        int tableRowStart = pl03_3Asheet.Tables[idxTable].Location.DataLocationTemplateRowStart;
                        // tableRowEnd is start + Count - 1, the last data row, so the SUM range
                        // and the inTable check both cover only the data rows.
                        // For example, with start 20 and 3 rows, the range is rows 20 to 22.
                        int tableRowEnd = pl03_3Asheet.Tables[idxTable].Location.DataLocationTemplateRowStart + pl03_3Asheet.Tables[idxTable].RowsValues.Count - 1;
                        // When the edited row is past the data rows, only the parent formulas are
                        // written and the table's total row keeps its current formula.
                        bool inTable = iRowTmp >= tableRowStart && iRowTmp <= tableRowEnd;
                        // With column H and rows 20 to 22 this builds "SUM(H20:H22)", which goes
                        // into the table's own total row.
                        string sumFormula = "SUM("
                                    + HTKKFile.ColumnIndexToLetters(iColTmp) + tableRowStart
                                    + ":" + HTKKFile.ColumnIndexToLetters(iColTmp) + tableRowEnd
                                    + ")";

                        // Each case writes from the top of the chain down to the table's total
                        // row. Index values that are not listed, including 0, match no case and
                        // write nothing.
                        switch (idxTable)
                        {
                            // Table 1 totals into TRDLaborLC, under TRDProductionC.
                            case 1:
                                currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;
                                currSheet.Cells[TRDProductionC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDLaborLC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDLaborGT;
                                if (inTable)
                                {
                                    currSheet.Cells[TRDLaborLC - 1, iColTmp - 1].Formula = sumFormula;
                                }
                                break;
                            // Table 2 totals into TRDLaborGT and shares its two parent formulas
                            // with table 1.
                            case 2:
                                currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;
                                currSheet.Cells[TRDProductionC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDLaborLC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDLaborGT;
                                if (inTable)
                                {
                                    currSheet.Cells[TRDLaborGT - 1, iColTmp - 1].Formula = sumFormula;
                                }
                                break;
                            // Tables 3 to 8 all sit under TRDProductionKC, so they share the top
                            // two writes and differ only in which total row receives the SUM.
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                                currSheet.Cells[AAOHCreditBalanceQC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionC + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDProductionKC;
                                currSheet.Cells[TRDProductionKC - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + TRDUsageServiceDirect + "+"
                                    + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDUsageServiceOT + "+"
                                    + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDReceivedServiceDomestic + "+"
                                    + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDReceivedIndependence + "+"
                                    + HTKKFile.ColumnIndexToLetters(iColTmp) + TRDInterest;

                                if (inTable)
                                {
                                    int sumRow;
                                    // The outer case admits only indexes 3 to 8, so the default
                                    // branch here is reached only by table 8.
                                    switch (idxTable)
                                    {
                                        case 3: sumRow = TRDUsageServiceDirect; break;
                                        case 4: sumRow = TRDUsageServiceOT; break;
                                        case 5: sumRow = TRDReceivedServiceDomestic; break;
                                        case 6: sumRow = ADRSAfter20112013; break;
                                        case 7: sumRow = ADRSAfter20112013_2C; break;
                                        default: sumRow = TRDInterest; break;
                                    }
                                    currSheet.Cells[sumRow - 1, iColTmp - 1].Formula = sumFormula;
                                }

                                // Tables 6 and 7 also restore TRDReceivedIndependence, the middle
                                // subtotal that adds their two totals.
                                if (idxTable == 6 || idxTable == 7)
                                {
                                    currSheet.Cells[TRDReceivedIndependence - 1, iColTmp - 1].Formula = HTKKFile.ColumnIndexToLetters(iColTmp) + ADRSAfter20112013 + "+" + HTKKFile.ColumnIndexToLetters(iColTmp) + ADRSAfter20112013_2C;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xử lý sự kiện thay đổi giá trị trên PL 03-3B/TNDN
        /// </summary>
        /// <param name="winFpSpread">Đối tượng được spread cần xử lý</param>
        /// <param name="ToKhaiInfo">Dữ liệu tờ khai</param>
        /// <param name="TTinChung">Dữ liệu thông tin chung</param>
        /// <param name="PeriodInfo">Dữ liệu kỳ tính thuế</param>
        /// <param name="iRow">Dòng dự liệu</param>
        /// <param name="iCol">Cột dữ liệu</param>
        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Row 68 and column O are 1-based here. Cells[67, 14] below is the 0-based address
                // of that same cell, O68, on sheet 0, since O is the 15th column.
                if ((iRow == 68) && (iCol == HTKKFile.ColumnLettersToIndex("O")))
                {
                    // The cell value is converted to a double. An empty cell gives 0, and any
                    // numeric type is accepted.
                    double value = Convert.ToDouble(winFpSpread.Sheets[0].Cells[67, 14].Value);
                    // The value goes into K29 of sheet 13 (0-based row 28). This is the fixed cell
                    // that every column-U formula written below reads, so each U result is
                    // recalculated from it.
                    winFpSpread.Sheets[13].Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value = value;
                }

                //Cập nhật công thức trên cột U - PL 03-3B
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                {
                    // For an edit in column L on row 40, this writes "ROUND($K$29*L40/100,0)" into
                    // U40. L is used as a percentage of K29 and rounded to a whole number; for
                    // example, K29 of 1,000,000 and L40 of 12.5 give 125,000. $K$29 is absolute so
                    // that the reference stays fixed.
                    winFpSpread.Sheets[13].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "ROUND($K$29*L" + iRow + "/100,0)";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
