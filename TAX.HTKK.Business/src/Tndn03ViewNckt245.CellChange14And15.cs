/*
 * Keeps derived cells on a spreadsheet-based declaration form in step with user edits, working on
 * the sheet's tables as described by the ToKhaiInfo model. For an edit in column U or R,
 * CellChange_14 recomputes per-row amounts as a table's header amount times the row's percentage.
 * It also recomputes either the grand total of header amounts or a per-table percentage sum.
 * ClearData_14 recomputes only that grand total. CellChange_15 rebinds one cell on the first sheet
 * to a cell on sheet index 15. Each method catches and logs its exceptions instead of throwing.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {

        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Template column and row indices are 1-based, so they are compared to iCol and
                // iRow directly, but each one is reduced by 1 before indexing the 0-based spread
                // cells.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double soTruTNDNNN = 0;
                    bool isSetTruTNDNDaNop = false;
                    int tableIndex = -1;
                    // One pass both sums every table's header amount and finds the table whose
                    // header amount row is the edited row; if several match, the last one wins.
                    for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                    {
                        HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                        if (iRow == tableInfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            tableIndex = k;
                            isSetTruTNDNDaNop = true;
                        }
                        // Dots are stripped as thousands separators before parsing, so "1.000.000"
                        // becomes 1000000.
                        soTruTNDNNN += ConvertHelpers.ConvertToDouble(tableInfo.Header.StaticCells[5].Value.Replace(".", ""));
                    }

                    // Nothing is written unless the edit was on a table header amount row.
                    if (isSetTruTNDNDaNop)
                    {
                        // The grand total goes to the static cell with this path; Find returns
                        // null when no cell matches, and the resulting exception is only logged.
                        HTKKCMCCellInfo tempValue = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => { return cell.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"); });
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[tempValue.CellTemplate.RowIndex - 1, tempValue.CellTemplate.ColIndex - 1].Value = soTruTNDNNN;


                        HTKKCMCTableInfo tableInfo1 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableIndex];
                        int tableRowStart;
                        // The rows end one before the next table's data start row; for the last
                        // table, the row count of RowsValues is added to its start row.
                        int tableRowEnd = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > tableIndex ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableIndex + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableIndex].RowsValues.Count;
                        tableRowStart = tableInfo1.Location.DataLocationTemplateRowStart;
                        for (tableRowStart = tableInfo1.Location.DataLocationTemplateRowStart; tableRowStart < tableRowEnd; tableRowStart++)
                        {
                            // The percentage text in column R uses a comma as its decimal mark,
                            // which becomes a dot before parsing, e.g. "12,5" gives 12.5.
                            var tyLeTNDNNNCoThoiHanTru = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[tableRowStart - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var soTNDNNNCoThoiHanTru = ConvertHelpers.ConvertToDouble(tableInfo1.Header.StaticCells[5].Value.Replace(".", ""));

                            // Each row's amount is the header amount times percent / 100, e.g.
                            // 1000000 × 12.5 / 100 = 125000.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[tableRowStart - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value =
                                soTNDNNNCoThoiHanTru * (tyLeTNDNNNCoThoiHanTru / 100);
                        }
                                
                    }


                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Unlike the U branch, every table's row range is walked, but only the table
                    // that holds the edited row gets any writes.
                    for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                    {

                        double sum = 0;
                        //GET INFO TABLE INFO
                        HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                        int tableRowStart;
                        // As in the U branch, the range ends one row before the next table's
                        // start row.
                        int tableRowEnd = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > k ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].RowsValues.Count;

                        tableRowStart = tableInfo.Location.DataLocationTemplateRowStart;


                        int tableIndex = -1;
                        for (tableRowStart = tableInfo.Location.DataLocationTemplateRowStart; tableRowStart < tableRowEnd; tableRowStart++)
                        {
                            var tyLeTNDNNNCoThoiHanTru = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[tableRowStart - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            var soTNDNNNCoThoiHanTru = ConvertHelpers.ConvertToDouble(tableInfo.Header.StaticCells[5].Value.Replace(".", ""));


                            // The percentages of every row in the table are summed, whether or not
                            // the edited row is in this table.
                            sum = sum + tyLeTNDNNNCoThoiHanTru;

                            // Only the edited row's U amount is recomputed; the other rows keep
                            // their values.
                            if (iRow == tableRowStart)
                            {
                                tableIndex = k;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value =
                                    soTNDNNNCoThoiHanTru * (tyLeTNDNNNCoThoiHanTru / 100);
                            }
                        }
                        // kiem tra co phan do co dc thay doi hay khong

                        if (tableIndex > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableIndex].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = sum;

                    }

                }

            }
            catch (Exception err)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
        }

        public void ClearData_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try{
                // Repeats the grand-total step of the U branch without finding a table or touching
                // any rows.
                double soTruTNDNNN = 0;
                for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                {
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                    soTruTNDNNN += ConvertHelpers.ConvertToDouble(tableInfo.Header.StaticCells[5].Value.Replace(".", ""));
                }
                HTKKCMCCellInfo tempValue = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => { return cell.Path.Equals("PL_02_1_TD_TNDN/BangPBoThueTNDN/ChiTietBangPBoThueTNDN/soThueTNDNPNop"); });
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[tempValue.CellTemplate.RowIndex - 1, tempValue.CellTemplate.ColIndex - 1].Value = soTruTNDNNN;
            } 
            catch (Exception err)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
        
        }


        /// <summary>
        /// đối với phụ lục NCKT: cập nhập dữ liệu size cho dòng total from file NCKT
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // The formula is cleared first and then replaced, so this fixed cell in column
                    // O of the first sheet always reads O18 from sheet index 15.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    // The sheet name is quoted so that names with spaces still form a valid
                    // reference.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[15].SheetName + "'!O18";
                }
            }
            catch (Exception err)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
        }
    }
}
