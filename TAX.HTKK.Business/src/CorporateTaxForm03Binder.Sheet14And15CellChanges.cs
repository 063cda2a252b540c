/*
 * Keeps the corporate tax sheet totals and derived columns in step after a cell edit or a clear on
 * two appendix sheets. For each table on the active sheet, the value in header static cell 5 is an
 * amount, and each data row splits it by the percentage in column R into column U. Each table's
 * rows run from its DataLocationTemplateRowStart up to the row before the next table, or over its
 * RowsValues count for the last table. Edits in columns C, H and P also update sheet 14's related
 * columns. Every method catches and logs its own exceptions, so a failed update leaves the sheet
 * partly recomputed and is not rethrown.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
       

        /// <summary>
        /// Handles an edit at the 1-based row and column iRow/iCol and branches on the column.
        /// Column U changes a header amount, and column R changes a row percentage. The C/H/P
        /// handling after these branches runs for every edit and always targets sheet 14, whatever
        /// the active sheet is.
        /// </summary>
        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // ColumnLettersToIndex returns a 1-based column here, matching iCol, which is why
                // each spread access below subtracts one.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double sumSLgNhanVienTrongNam = 0;
                    bool flat = false;
                    int indexTable = -1;

                    // Visits every table, even after a match, because the grand total needs every
                    // table's header amount.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        var tableInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        // Only an edit on a table's header amount row counts, and indexTable keeps
                        // the last table whose header row matches.
                        if (iRow == tableInfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            indexTable = i;
                            flat = true;
                        }


                        // Dots are stripped as thousands separators, so "1.200.000" adds 1200000
                        // to the total.
                        sumSLgNhanVienTrongNam += ConvertHelpers.ConvertToDouble(tableInfo.Header.StaticCells[5].Value.Replace(".",""));
                    }

                    if (flat)
                    {
                        var cellInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                        // Writes the grand total into the static cell found by its path. If no
                        // cell has that path, cellInfo is null and the exception is caught and
                        // logged.
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value = sumSLgNhanVienTrongNam;
                        var tableInfo1 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexTable];
                        // Gives an exclusive 1-based end row. It stops one row before the next
                        // table's start, or at start plus the row count for the last table. A last
                        // table starting at row 20 with 3 rows covers rows 20 to 22.
                        int rowEnd = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > indexTable
                           ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[(indexTable + 1)].Location.DataLocationTemplateRowStart - 1
                           : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexTable].Location.DataLocationTemplateRowStart +
                             ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexTable].RowsValues.Count;


                        
                        // Redistributes the changed header amount over every row of the matched
                        // table.
                        for (int i = tableInfo1.Location.DataLocationTemplateRowStart; i < rowEnd; i++)
                        {
                            var tyle = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var thue = ConvertHelpers.ConvertToDouble(tableInfo1.Header.StaticCells[5].Value.Replace(".", ""));
                            // Commas in R become dots before conversion. With a header amount of
                            // 1200000 and an R text of "12,5", U becomes 1200000 * 12.5 / 100 =
                            // 150000.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = thue * (tyle / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Each table is scanned separately, so tyleSum and indexTable reset for every
                    // table.
                    for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                    {
                        double tyleSum = 0;
                        int indexTable = -1;
                        var tableInfo1 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];

                        // As in the column U branch, the range stops one row before the next
                        // table's start row.
                        int rowEnd = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > k
                            ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[(k + 1)].Location.DataLocationTemplateRowStart - 1
                            : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].Location.DataLocationTemplateRowStart +
                              ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].RowsValues.Count;



                        for (int i = tableInfo1.Location.DataLocationTemplateRowStart; i < rowEnd; i++)
                        {
                            var tyle = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var thue = ConvertHelpers.ConvertToDouble(tableInfo1.Header.StaticCells[5].Value.Replace(".", ""));
                            tyleSum += tyle;
                            // Only the edited row gets a new U value. The other rows only add
                            // their percentage to the table's sum.
                            if (iRow == i)
                            {
                                indexTable = k;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = thue * (tyle / 100);
                            }
                        }

                        // Writes the table's R total into column R on the row of header static
                        // cell 4. This happens only for the table that holds the edited row, so R
                        // values of 30 and 70 show 100 there.
                        if(indexTable > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexTable].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = tyleSum;
                    }
                }

                int colT03T03Vp = HTKKFile.ColumnLettersToIndex("C");
                int colT03Nh = HTKKFile.ColumnLettersToIndex("H");
                int colT03Pl03_3 = HTKKFile.ColumnLettersToIndex("P");
                // A column P edit first refreshes the looked-up tax office and province/district
                // details on that row of sheet 14. The child-row update below then runs with those
                // values.
                if (iCol == colT03Pl03_3)
                {
                    LayThemThongTinCQTChiCuc_PL03_9(winFpSpread.Sheets[14], (int)iRow);
                    LayThemThongTinTinhHuyen_PL03_9(winFpSpread.Sheets[14], (int)iRow);
                }


                var T03Pl03_9 = ToKhaiInfo.SheetInfos[14];
                // Đồng con table PL03-9
                var sheetT03_Pl03_9 = winFpSpread.Sheets[14];

                // Finds the sheet-14 table holding the edited row, then applies SetLaiDongCon
                // twice: once with column C and AR, and once with column H and AS.
                if (iCol == colT03T03Vp || iCol == colT03Nh || iCol == colT03Pl03_3)
                {
                    int indexTableT03 = GeneralFunctions.DetectIndexOfTable(T03Pl03_9, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(sheetT03_Pl03_9, T03Pl03_9, indexTableT03, -1, colT03T03Vp, HTKKFile.ColumnLettersToIndex("AR"), 0);

                    GeneralFunctions.SetLaiDongCon(sheetT03_Pl03_9, T03Pl03_9, indexTableT03, -1, colT03Nh, HTKKFile.ColumnLettersToIndex("AS"), 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the grand total of every table's header amount on the active sheet. The total
        /// goes into the same path-identified cell that the column U branch fills, so that cell
        /// stays consistent after data is cleared.
        /// </summary>
        public void ClearData_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double sumSLgNhanVanTrongNam = 0;


                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    var tableInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];

                    sumSLgNhanVanTrongNam += ConvertHelpers.ConvertToDouble(tableInfo.Header.StaticCells[5].Value.Replace(".", ""));
                }

              
                var cellInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value = sumSLgNhanVanTrongNam;
              
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// When column O is edited on any sheet, this rebuilds the formula in column O of sheet 0,
        /// spread row index 53. The new formula points at cell O18 of sheet 15.
        /// </summary>
        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    // The sheet name is wrapped in single quotes so that a name with spaces or
                    // punctuation still forms a valid cross-sheet reference. ResetFormula clears
                    // the old formula first.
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
