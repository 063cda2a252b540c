/*
 * Keeps computed cells of a tax-form spreadsheet in step with user edits. CellChange_14 works on
 * the active sheet, where each table's header has an amount in StaticCells[5] and each row has a
 * percentage in column R. It writes each row's share of that amount into column U, and it writes
 * the sum of all header amounts into a summary cell found by its path. ClearData_14 recomputes
 * only that summary sum, and CellChange_15 re-points one cell on the first sheet at another sheet
 * by formula. Each method logs any exception and returns normally.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iCol and the template row and column numbers are 1-based, so every Cells index
                // subtracts one. This branch reacts when a table's header amount in column U is
                // edited.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    // [251]
                    double dTax = 0;
                    bool bFound = false;
                    int iFound = -1;
                    // The total adds the header amount of every table on the sheet. It only gets
                    // written if the edited row is one of those header rows.
                    for (int iTable = 0; iTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iTable++)
                    {
                        HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable];
                        if (iRow == tbl.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            iFound = iTable;
                            bFound = true;
                        }
                        // Dots are removed before conversion, so "1.500.000" becomes 1500000.
                        dTax = dTax + ConvertHelpers.ConvertToDouble(tbl.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    if (bFound)
                    {
                        // Cap nhat bang tong bien 251
                        HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell1 => cell1.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                        // If no static cell has this path, cell is null and the exception is
                        // logged by the catch below.
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value = dTax;

                        // Cap nhat bang 251
                        HTKKCMCTableInfo tble = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iFound];
                        // For a table that is not the last one, the rows run up to one row before
                        // the next table's data start. For example, a start of 20 and a next start
                        // of 30 give rows 20 to 28. For the last table, a start of 40 with 5
                        // RowsValues gives rows 40 to 44.
                        int loopEnd = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > iFound) ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iFound + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iFound].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iFound].RowsValues.Count;
                        for (int iRowTable = tble.Location.DataLocationTemplateRowStart; iRowTable < loopEnd; iRowTable++)
                        {
                            // Column R is read as text with commas turned into dots, then parsed
                            // as a percentage.
                            double di = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iRowTable - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double c216 = ConvertHelpers.ConvertToDouble(tble.Header.StaticCells[5].Value.Replace(".", ""));
                            // A header amount of 1000000 with 25 in R gives 250000 in U.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iRowTable - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = c216 * (di / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Editing a percentage scans every table, but U and the R total change only in
                    // the table whose rows hold the edited row.
                    for (int iTable = 0; iTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iTable++)
                    {
                        // columnD and iFound are reset for each table, so one table's sum never
                        // spills into another's.
                        double columnD = 0;
                        int iFound = -1;
                        HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable];
                        int loopEnd = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > iTable) ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].RowsValues.Count;
                        for (int iRowTable = tbl.Location.DataLocationTemplateRowStart; iRowTable < loopEnd; iRowTable++)
                        {
                            double di = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iRowTable - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double c216 = ConvertHelpers.ConvertToDouble(tbl.Header.StaticCells[5].Value.Replace(".", ""));
                            columnD += di;
                            if (iRow == iRowTable)
                            {
                                // Cap nhat bang 216
                                iFound = iTable;
                                // Only the edited row's U is recomputed; the other rows keep their
                                // values.
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = c216 * (di / 100);
                            }
                        }

                        // Cap nhat bang 216
                        if (iFound > -1) winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iFound].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = columnD;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, and any cells written before the failure keep
                // their new values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the summary total from all header amounts on the active sheet, using the same
        /// sum and path lookup as CellChange_14. Row shares in column U are left as they are.
        /// </summary>
        public void ClearData_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // [251]
                double dTax = 0;
                for (int iTable = 0; iTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iTable++)
                {
                    HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable];
                    dTax = dTax + ConvertHelpers.ConvertToDouble(tbl.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // Cap nhat bang tong bien 251
                HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell1 => cell1.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value = dTax;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The check looks only at the column, not at the sheet being edited.
                if (iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // Row index 53 is 0-based, so this is the cell in row 54, column O of the
                    // first sheet.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    // The sheet name is quoted so that names containing spaces still form a valid
                    // reference to O18 of the sheet at index 15.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[15].SheetName + "'!O18";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
