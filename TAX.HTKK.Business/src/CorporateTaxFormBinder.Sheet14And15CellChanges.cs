/*
 * Recalculates dependent cells on the corporate tax form after a user edit, reading group layouts
 * from the active sheet's metadata in ToKhaiInfo and writing values straight into the FarPoint
 * spread. On the active sheet, an edit in column U rebuilds the grand total of every group's
 * header tax and the per-row amounts of the edited group. An edit in column R recomputes the
 * edited row's amount and that group's rate total. ClearData_14 repeats only the grand total, and
 * CellChange_15 relinks a formula on the first sheet to an appendix cell. Template row and column
 * positions are 1-based and lowered by one before each spread access, and all three methods log
 * and swallow their exceptions.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        #region Tndn_03_NCKK
        /// <summary>
        /// PL_02_1_TD_TNDN (Phụ lục phân bổ số thue TNDN nộp NSĐP)
        /// Thay đổi số thuế TNDN phải nọp: PL_02_1_TD_TNDN_BangPbTNDN_ChiTietBangPbTnDN_soThueTNDNPNop
        /// </summary>
        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iCol is on the same 1-based scale as ColumnLettersToIndex, which every spread
                // access below lowers by one.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double soThueTndnPhaiNop = 0;
                    // Set only when the edited row is the header tax row (static cell 5) of some
                    // table; other edits in column U change nothing.
                    bool isGroupZero = false;
                    int index = -1;
                    // Every table is summed, not just the edited one, so the grand total reflects
                    // all groups.
                    for (int index1 = 0; index1 < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; index1++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index1];
                        //Tim table thay doi PS_02_1_TD_TNDN/bangPBoTNDN/chiTietBangPBoTNDN
                        if (iRow == table.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            index = index1;
                            isGroupZero = true;
                        }
                        //Lay tong so TNDN phai nop
                        soThueTndnPhaiNop += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    // Header values use "." as a thousands separator, which is stripped before
                    // conversion, so "1.000.000" becomes 1000000.
                    if (isGroupZero)
                    {
                        //Set tong so thue TNDN phai nop, chi tieu: PL_02_1_TD_TNDN_BangPbTNDN_ChiTietBangPbTnDN_soThueTNDNPNop
                        HTKKCMCCellInfo pl02STdTNDnSoThueTndnPNopCell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                        // Assumes the sheet holds a static cell with this path; if it does not,
                        // the null result throws and the catch below only logs it.
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[pl02STdTNDnSoThueTndnPNopCell.CellTemplate.RowIndex - 1, pl02STdTNDnSoThueTndnPNopCell.CellTemplate.ColIndex - 1].Value = soThueTndnPhaiNop;

                        //Cap nhat cac hang trong
                        HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index];
                        // The group's rows run from its data start up to one row before the next
                        // table's data start; the last group ends after RowsValues.Count rows. The
                        // R-column branch below uses the same range.
                        int lastRowIndex = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > index ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index].RowsValues.Count;
                        // index1 is a 1-based template row, so cells are read and written at
                        // index1 - 1.
                        for (int index1 = table2.Location.DataLocationTemplateRowStart; index1 < lastRowIndex; index1++)
                        {
                            // The rate in column R is a percentage typed with a decimal comma, so
                            // "25,5" is read as 25.5.
                            var ty_le = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[index1 - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var so_thue = ConvertHelpers.ConvertToDouble(table2.Header.StaticCells[5].Value.Replace(".", ""));
                            // Each row gets its share of the group's header tax: with a header of
                            // 1.000.000 and a rate of 25,5, column U becomes 1000000 * 0.255 =
                            // 255000.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[index1 - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = so_thue * (ty_le / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // The edited row is not located first; every group is scanned, and only the
                    // one containing iRow gets written.
                    for (int index = 0; index < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; index++)
                    {
                        // Reset for each group so the rate total and the match flag never carry
                        // over from the previous group.
                        double tongTyLe = 0;
                        double soThue = 0;
                        int index1 = -1;
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index];
                        int lastRowIndex = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > index ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index].RowsValues.Count;
                        // Uses the same row range as the column U branch, so both branches cover
                        // identical rows.
                        for (int index2 = table.Location.DataLocationTemplateRowStart; index2 < lastRowIndex; index2++)
                        {
                            var ty_le = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[index2 - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var so_thue = ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                            // The rate total counts every row in the group, not only the edited
                            // one.
                            tongTyLe += ty_le; //Tinh tong ty le trong 1 group

                            // iRow is compared to the 1-based template row directly, so it must be
                            // on that scale too.
                            if (iRow == index2)
                            {
                                index1 = index;
                                // Only the edited row's amount is refreshed here; the group's
                                // other rows keep their values.
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = so_thue * (ty_le / 100);
                            }
                        }
                        //Cap nhat lai thong tin tong ty le phan bo
                        if (index1 > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index1].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = tongTyLe;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the method name and not rethrown, so cells already
                // written keep their new values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Recomputes the grand total from the header cells; it leaves the per-row amounts and rate
        /// totals untouched.
        /// </summary>
        public void ClearData_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Headers that are empty or zero add nothing, so an all-empty sheet writes a total
                // of 0.
                double soThueTndnPhaiNop = 0;
                for (int index1 = 0; index1 < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; index1++)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index1];
                    //Lay tong so TNDN phai nop
                    soThueTndnPhaiNop += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                }


                //Set tong so thue TNDN phai nop, chi tieu: PL_02_1_TD_TNDN_BangPbTNDN_ChiTietBangPbTnDN_soThueTNDNPNop
                HTKKCMCCellInfo pl02STdTNDnSoThueTndnPNopCell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"));
                // Same path lookup as CellChange_14, so the same static cell must exist on the
                // active sheet.
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[pl02STdTNDnSoThueTndnPNopCell.CellTemplate.RowIndex - 1, pl02STdTNDnSoThueTndnPNopCell.CellTemplate.ColIndex - 1].Value = soThueTndnPhaiNop;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Thay đổi cột O: đặt lại công thức ô O54 của tờ khai tham chiếu tới ô O18 của phụ lục
        /// </summary>
        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Any edit in column O of the sheet this handler serves rewrites the link; the row
                // and the value are not checked.
                if (iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // Row 53 is zero-based, so this is row 54 of sheet 0; the old formula is
                    // cleared before the new one is set.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    // The sheet name is wrapped in single quotes so a name with spaces still
                    // parses as a reference to O18 on sheet index 15.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[15].SheetName + "'!O18";
                }
                
            }
            catch (Exception ex)
            {
                // As in the other handlers, an exception such as a missing sheet 15 is only
                // logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
