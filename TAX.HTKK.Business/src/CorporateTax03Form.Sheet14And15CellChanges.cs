/*
 * Keeps derived cells of two appendix sheets in step with user edits in the FarPoint spread.
 * CellChange_14 acts on the edited column. A header amount edit in U re-sums all branch headers
 * into the tax-payable cell and spreads the amount over that branch's rows by their R percentages.
 * An R percentage edit recomputes that row's U and the branch's R sum. Edits in P, C or H run
 * extra lookups and child-row resets on sheet 14. ClearData_14 repeats only the header re-sum, and
 * CellChange_15 relinks one cell on sheet 0 to sheet 15.
 */
using FarPoint.Win.Spread;
using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Xử lý các sự kiện trong tờ khai
    /// </summary>
    public partial class CorporateTax03Form
    {
        #region 5. Các hàm event xử lý chỉ tiêu nhập

        /// <summary>
        /// Sự kiện xử lý thay đổi giá trị ô Excel trong tờ khai PL_02_1_TD_TNDN
        /// </summary>
        /// <param name="winFpSpread">Đối tượng winForm cua FpSpread</param>
        /// <param name="ToKhaiInfo">Đối tượng tờ khai đang được xử lý</param>
        /// <param name="TTinChung">Đối tượng thông tin chung đang được xử lý</param>
        /// <param name="PeriodInfo">Đối tượng kỳ kê khai tờ khai đang được xử lý</param>
        /// <param name="iRow">Vị trí đòng</param>
        /// <param name="iCol">Vị tí cột</param>
        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Every exception is caught below and logged, so a failed recalculation never reaches
            // the spread's event caller.
            try
            {
                // iCol, iRow and the template row and column indices are compared as 1-based,
                // while Cells is 0-based, which is why every Cells access subtracts 1.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double dTotal = 0;
                    bool flag = false;
                    // Stays -1 unless the edited row is a header row, and it is read only when
                    // flag is set.
                    int chiNhanhSomeIndex = -1;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        // The sixth header static cell holds the branch's amount, so a match means
                        // the user edited a header amount rather than a detail row.
                        if (iRow == table.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            chiNhanhSomeIndex = i;
                            flag = true;
                        }
                        // Every table's header is summed, not only the matched one, and dots are
                        // stripped as thousands separators, so "1.500.000" becomes 1500000.
                        dTotal += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    if (flag)
                    {
                        // Find returns null when no static cell has this path.
                        HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(c => c.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value = dTotal;
                        var table1 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhSomeIndex];
                        // endRow is exclusive, so with a start of 20 and three rows the loop
                        // visits template rows 20, 21 and 22.
                        var endRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhSomeIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhSomeIndex].RowsValues.Count;
                        for (int i = table1.Location.DataLocationTemplateRowStart; i < endRow; i++)
                        {
                            // The comma is replaced by a dot so a percentage typed as "12,5" is
                            // read as 12.5.
                            var dOut = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var total = ConvertHelpers.ConvertToDouble(table1.Header.StaticCells[5].Value.Replace(".", ""));
                            // With a header amount of 1500000 and 12.5 in R, U becomes 1500000 ×
                            // 0.125 = 187500.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = total * (dOut / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Every table is scanned, but cells are written only for the table that
                    // contains the edited row.
                    for (int chiNhanhIndex = 0; chiNhanhIndex < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; chiNhanhIndex++)
                    {
                        // Both values reset per table, so the R sum and the match marker never
                        // carry over between branches.
                        var total = 0.0;
                        var chiNhanhSomeIndex = -1;
                        //loop Rows
                        var table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhIndex];
                        var endRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhIndex].Location.DataLocationTemplateRowStart +
                                     ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhIndex].RowsValues.Count;
                        for (int i = table.Location.DataLocationTemplateRowStart; i < endRow; i++)
                        {
                            var dOut = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var dTotal = ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                            total = total + dOut;
                            // Only the edited row's U is rewritten, and the branch's other rows
                            // keep their current values.
                            if (iRow == i)
                            {
                                chiNhanhSomeIndex = chiNhanhIndex;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = dTotal * (dOut / 100);
                            }
                        }
                        // The branch header's fifth static cell row in column R receives the sum
                        // of all its R percentages, for example 40 and 60 give 100.
                        if (chiNhanhSomeIndex > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[chiNhanhSomeIndex].Header.StaticCells[4].CellTemplate.RowIndex - 1,
                                    HTKKFile.ColumnLettersToIndex("R") - 1].Value =
                                total;
                    }
                }

                // This check is separate from the U/R chain above, and it uses the fixed sheet 14
                // rather than the active sheet.
                if (iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    LayThemThongTinCQTChiCuc_PL03_9(winFpSpread.Sheets[14], (int)iRow);

                    LayThemThongTinTinhHuyen_PL03_9(winFpSpread.Sheets[14], (int)iRow);
                }

                HTKKCMCSheetInfo objSheetInfo = ToKhaiInfo.SheetInfos[14];
                SheetView spreadSheet = winFpSpread.Sheets[14];

                // A P edit therefore runs both the lookups above and this reset.
                if (iCol == HTKKFile.ColumnLettersToIndex("C") || iCol == HTKKFile.ColumnLettersToIndex("H") || iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    // The table is chosen from the edited row, then SetLaiDongCon runs twice with
                    // -1 as its row argument, pairing C with AR and H with AS.
                    var tableIndex = GeneralFunctions.DetectIndexOfTable(objSheetInfo, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(spreadSheet, objSheetInfo, tableIndex, -1, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"));
                    GeneralFunctions.SetLaiDongCon(spreadSheet, objSheetInfo, tableIndex, -1, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"));
                }
            }
            catch (Exception ex)
            {
                // The error is logged under the method name and not rethrown, so any cells already
                // written before the failure keep their new values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm cập nhật lại công thức
        /// </summary>
        /// <param name="winFpSpread">Đối tượng winForm cua FpSpread</param>
        /// <param name="ToKhaiInfo">Đối tượng tờ khia đang được xử lý</param>
        public void ClearData_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Runs the same header summation as the U branch of CellChange_14 but without
                // recomputing the detail rows' U values.
                double dTotal = 0;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                    dTotal += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // The total goes to the same soThueTNDNPNop cell that CellChange_14 updates.
                HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(c => c.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value = dTotal;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện xử lý thay đổi giá trị ô Excel trong tờ khai PL_03_9_TD_TNDN
        /// </summary>
        /// <param name="winFpSpread">Đối tượng winForm cua FpSpread</param>
        /// <param name="ToKhaiInfo">Đối tượng tờ khai đang được xử lý</param>
        /// <param name="TTinChung">Đối tượng thông tin chung đang được xử lý</param>
        /// <param name="PeriodInfo">Đối tượng kỳ kê khai tờ khai đang được xử lý</param>
        /// <param name="iRow">Vị trí đòng</param>
        /// <param name="iCol">Vị tí cột</param>
        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only an O-column edit on this sheet changes anything, and every other column is
                // ignored.
                if (iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // The old formula is reset first, and the cell at 0-based row 53 of sheet 0 is
                    // then given a fresh one.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    // The sheet name is wrapped in single quotes so a name with spaces still
                    // parses, and the reference always points at cell O18 of sheet 15.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "\'" + winFpSpread.Sheets[15].SheetName + "\'!O18";
                }
            }
            catch (Exception ex)
            {
                // As in the other handlers, the error is only logged.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
