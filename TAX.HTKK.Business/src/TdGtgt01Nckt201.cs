/*
 * Validates and recalculates a two-sheet declaration form. Sheet 0 is the main form. Sheet 1 is an
 * appendix of repeated tables, each with a header row and a block of data rows described by the
 * HTKKCMCToKhaiInfo model. isValidDuLieuTK runs the per-sheet checks, which mark bad cells pink
 * with a message and colour each sheet tab by the worst level found, starting from the level the
 * caller stored in levelWarning under the sheet index. CellChange_1 reacts to one edited cell by
 * recomputing totals, per-row amounts from percentages and looked-up columns. AutoBindData_1 and
 * FinishImportXML run the same lookups over every data row, and FinishImportXML also copies the
 * sheet back into the model. Row and column numbers from the model and from
 * HTKKFile.ColumnLettersToIndex are 1-based, so every access to SheetView.Cells subtracts 1.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state of its own: every method works only on the spread and model objects passed
    /// in.
    /// </summary>
    public class TdGtgt01Nckt201
    {
        /// <summary>
        /// Hàm kiểm tra tờ khai 01/NCKT.TD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, //
            HTKKCMCToKhaiInfo ToKhaiInfo, //
            HTKKCMCTTinChungInfo TTinChung, //
            HTKKPeriodInfo PeriodInfo, //
            HTKKHeaderInfo HeaderInfo//
            , Dictionary<int, int> levelWarning
            )
        {
             // Sheet 0 is checked before sheet 1. The result is true whenever no exception
             // escapes, so callers learn of problems only through pink cells and tab colours.
             try
            {
                //cac ham kiem tra
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                // checkPL1_2TD reads levelWarning under key 1 and colours tab 1 itself. It logs
                // and swallows its own exceptions, so the catch below sees mainly failures from
                // checkTKChinh or from reading the sheets.
                checkPL1_2TD(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then rethrown, so the
                // caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs no cell checks of its own; it only colours tab 0 from the level the caller already
        /// stored in levelWarning under key 0.
        /// </summary>
        public void checkTKChinh(SheetView sView, //
           HTKKCMCToKhaiInfo ToKhaiInfo, //
           HTKKCMCTTinChungInfo TTinChung, //
           HTKKPeriodInfo PeriodInfo, //
            HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning
            )
        {
            try
            {
                int levelCheckSheet = 0;
                // TryGetValue leaves levelCheckSheet at 0 when key 0 is missing, which gives the
                // white tab below.
                levelWarning.TryGetValue(0, out levelCheckSheet);
                // Level codes are 2 for error (pink) and 1 for warning (yellow). Any other value,
                // including 0, resets the tab to white.
                if (levelCheckSheet == 2)//ERROR
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelCheckSheet == 1)//WARNING
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging, so isValidDuLieuTK logs the same exception again under
                // its own name before rethrowing it.
                throw ex;
            }
        }

        /// <summary>
        /// Hàm cell change cho bảng 8
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, //
            HTKKCMCToKhaiInfo ToKhaiInfo, //
            HTKKCMCTTinChungInfo TTinChung, //
            HTKKPeriodInfo PeriodInfo, //
            long iRow, long iCol)
        {
            // Dispatches on the 1-based column of the edited cell. iRow is the 1-based sheet row,
            // as the comparisons with CellTemplate.RowIndex and the iRow - 1 cell accesses show.
            try
            {
                // An edit in column U on a table header row (the row of the header's
                // StaticCells[5]) counts as a change to that table's amount. The grand total is
                // rebuilt from all tables, and the table's data rows are recomputed from their
                // percentages.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double dTongSoPhatSinh = 0;
                    bool OtherTable = false;
                    int iTableIndex = -1;
                    // One pass both finds the table, if any, whose header amount sits on the
                    // edited row and sums every table's header amount. If several tables matched,
                    // the last one wins.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo CurTable = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        if (iRow == CurTable.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            iTableIndex = i;
                            OtherTable = true;
                        }
                        // Dots are stripped as thousand separators before parsing, so "1.250.000"
                        // is read as 1250000.
                        dTongSoPhatSinh += ConvertHelpers.ConvertToDouble(CurTable.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    // An edit in column U on any row that is not a header amount row changes
                    // nothing in this branch.
                    if (OtherTable)
                    {
                        // The grand total goes into the static cell whose path is
                        // PL_01_2_TD_GTGT/tongCong on the active sheet.
                        HTKKCMCCellInfo CellTongSo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[CellTongSo.CellTemplate.RowIndex - 1, CellTongSo.CellTemplate.ColIndex - 1].Value = dTongSoPhatSinh;

                        HTKKCMCTableInfo CurTable1 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTableIndex];
                        // If a later table exists, the data rows end just before that table's data
                        // start; otherwise they end at start + RowsValues.Count, exclusive. For
                        // example, table 0 starting at row 12 with table 1 starting at row 20
                        // gives rows 12 to 18 for table 0.
                        int dataEndRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > iTableIndex ?
                            ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTableIndex + 1].Location.DataLocationTemplateRowStart - 1
                            : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTableIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTableIndex].RowsValues.Count;
                        for (int iSvR = CurTable1.Location.DataLocationTemplateRowStart; iSvR < dataEndRow; iSvR++)
                        {
                            // Column R holds the row's percentage, and its displayed decimal comma
                            // is turned into a point before parsing. With a header amount of
                            // 2.000.000 and R shown as "12,5", column U becomes 2000000 * 0.125 =
                            // 250000.
                            double TyLe = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iSvR - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double thuePhatSinh = ConvertHelpers.ConvertToDouble(CurTable1.Header.StaticCells[5].Value.Replace(".", ""));
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iSvR - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = thuePhatSinh * (TyLe / 100.0);
                        }

                    }
                       

                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // An edit in column R recalculates that row's U amount and the percentage
                    // total of the table that owns the row. Every table is scanned because the
                    // owning table is not known in advance.
                    for (int iTable = 0; iTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iTable++)
                    {
                        double SumR = 0;
                        int iTableIndex = -1;
                        HTKKCMCTableInfo CurTable = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable];
                        // Here the end is always start + RowsValues.Count, so each table's own row
                        // count bounds the scan.
                        int dataEndRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].RowsValues.Count;
                        for (int iSvR = CurTable.Location.DataLocationTemplateRowStart; iSvR < dataEndRow; iSvR++)
                        {

                            double TyLe = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iSvR - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double thuePhatSinh = ConvertHelpers.ConvertToDouble(CurTable.Header.StaticCells[5].Value.Replace(".", ""));
                            // SumR adds every data row of the table, not only the edited one; rows
                            // holding 40, 35 and 25 give 100.
                            SumR += TyLe;
                            // Only the edited row has its U amount rewritten, as header amount * R
                            // / 100.
                            if (iRow == iSvR)
                            {
                                iTableIndex = iTable;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = thuePhatSinh * (TyLe / 100.0);
                            }
                        }
                        // The percentage total is written into column R on the row of header
                        // StaticCells[4], and only for the table that contained the edited row.
                        if (iTableIndex > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTableIndex].Header.StaticCells[4].CellTemplate.RowIndex - 1,//Cot 1.3 Tong Phan tram thue
                                 HTKKFile.ColumnLettersToIndex("R") - 1].Value = SumR;
                    }
                }
                // Everything from here on runs for every edit, regardless of the branches above,
                // and always acts on sheet 1 rather than on the active sheet.
                int indexColP_28 = HTKKFile.ColumnLettersToIndex("P");
                int indexColAJ_28 = HTKKFile.ColumnLettersToIndex("AJ");


                if (iCol == indexColP_28 || iCol == indexColAJ_28)
                {
                    // An edit in P or AJ refreshes the tax-office branch columns and then the
                    // province and district columns of the same row. Both lookups start from the
                    // code in column AH.
                    LayThemThongTinCQTChiCuc(winFpSpread.Sheets[1], (int)iRow);
                    LayThemThongTinTinhHuyen_PL_01_2_TD(winFpSpread.Sheets[1], (int)iRow);
                }

                HTKKCMCSheetInfo SInfo_02 = ToKhaiInfo.SheetInfos[1];
                SheetView sviewTK_02 = winFpSpread.Sheets[1];
                // An edit in C, H or P refreshes the owning table through SetLaiDongCon, which
                // pairs C with AR and H with AS. Here -1 is passed in the row position, where
                // AutoBindData_1 and FinishImportXML pass a concrete row.
                if (iCol == HTKKFile.ColumnLettersToIndex("C") ||
                    iCol == HTKKFile.ColumnLettersToIndex("H") ||
                    iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    // The table index on sheet 1 is derived from the 1-based edited row.
                    int _index = GeneralFunctions.DetectIndexOfTable(SInfo_02, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(sviewTK_02, SInfo_02, _index, -1,
                        HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                    GeneralFunctions.SetLaiDongCon(sviewTK_02, SInfo_02, _index, -1,
                        HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                }
            }
            catch (Exception ex)
            {
                // Unlike isValidDuLieuTK, this does not rethrow, so anything written before the
                // failure stays on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Update lai cong thuc cho cac o nhap.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Rebuilds only the grand total cell from the header amounts of all tables on the
            // active sheet. The per-row U amounts are left as they are; CellChange_1 computes
            // those.
            try
            {
                double dTongSoPhatSinh = 0;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo CurTable = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                    // Dots are removed as thousand separators before parsing, the same way as in
                    // CellChange_1.
                    dTongSoPhatSinh += ConvertHelpers.ConvertToDouble(CurTable.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // This is the same target cell that CellChange_1 writes after an edit in column U.
                HTKKCMCCellInfo CellTongSo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[CellTongSo.CellTemplate.RowIndex - 1, CellTongSo.CellTemplate.ColIndex - 1].Value = dTongSoPhatSinh;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// hàm kiểm tra phụ lục 1.2 thì địa điểm khác
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void checkPL1_2TD(SheetView sView, //
           HTKKCMCToKhaiInfo ToKhaiInfo, //
           HTKKCMCTTinChungInfo TTinChung, //
           HTKKPeriodInfo PeriodInfo, //
            HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning
            )
        {
            try
            {
                // The level starts from what the caller stored for sheet 1 (0 when absent). The
                // checks below only ever set it to 2, so a level passed in as 2 stays 2.
                int levelCheckSheet = 0;
                levelWarning.TryGetValue(1, out levelCheckSheet);

                // A hidden appendix sheet is not validated, and its tab colour is left as it was.
                if (!sView.FpSpread.Sheets[1].Visible) return;
                HTKKCMCSheetInfo SInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCTableInfo> oTableList = SInfo.Tables;
                if (oTableList.Count > 0)
                {
                    // HaveToValidateHeaderRow is always given the first table's header
                    // description, together with each table's own entered values.
                    HTKKCMCStaticOfTable OHeader = oTableList[0].Header;
                    // Slots 0, 3, 6 and 7 keep template defaults for every table, while slots 1,
                    // 2, 4 and 5 are read from each table's header cells inside the loop.
                    string[] headerRow = new string[8];
                    headerRow[0] = oTableList[0].Header.StaticCells[0].DefaultValue;
                    headerRow[3] = oTableList[0].Header.StaticCells[3].DefaultValue;
                    headerRow[6] = oTableList[0].Header.StaticCells[6].DefaultValue;
                    headerRow[7] = oTableList[0].Header.StaticCells[7].DefaultValue;

                    // In the data array, slots 0 and 7 stay template defaults. Slots 1 to 6 are
                    // overwritten from each row, so the default put into slot 6 here is replaced
                    // before it is used.
                    string[] oDataArray = new string[8];
                    oDataArray[0] = oTableList[0].RowsInfo.Cells[0].DefaultValue;
                    oDataArray[6] = oTableList[0].RowsInfo.Cells[6].DefaultValue;
                    oDataArray[7] = oTableList[0].RowsInfo.Cells[7].DefaultValue;
                    HTKKCMCStaticOfTable EachTableHeader = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo EachTableRows = new HTKKCMCRowInfo();

                    int StartDataRow = 0;
                    for (int iTable = 0; iTable < oTableList.Count; iTable++)
                    {
                        EachTableHeader = oTableList[iTable].Header;
                        EachTableRows = oTableList[iTable].RowsInfo;
                        // Converted to a 0-based sheet row, so the row cells below use
                        // StartDataRow + iDataRow without a further -1.
                        StartDataRow = oTableList[iTable].Location.DataLocationTemplateRowStart - 1;

                        headerRow[1] = ConvertHelpers.ConvertToString(sView.Cells[EachTableHeader.StaticCells[1].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        headerRow[2] = ConvertHelpers.ConvertToString(sView.Cells[EachTableHeader.StaticCells[2].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        headerRow[4] = ConvertHelpers.ConvertToString(sView.Cells[EachTableHeader.StaticCells[4].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        headerRow[5] = ConvertHelpers.ConvertToString(sView.Cells[EachTableHeader.StaticCells[5].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[5].CellTemplate.ColIndex - 1].Value);
                        // True when the header row holds entered values. In that case the table is
                        // checked even if none of its data rows was entered.
                        bool HaveToCheckHeader = GeneralFunctions.HaveToValidateHeaderRow(OHeader, headerRow);

                        bool hasData = false;
                        // Percentages are summed as decimal so that the exact comparison with 100
                        // below is not upset by the binary rounding a running double sum would
                        // collect.
                        decimal dSumPhanTram = 0m;
                        for (int iDataRow = 0; iDataRow < oTableList[iTable].RowsValues.Count; iDataRow++)
                        {
                            // Cells 1 to 6 of each row are read at the columns of the table's row
                            // template.
                            oDataArray[1] = ConvertHelpers.ConvertToString(sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[1].CellTemplate.ColIndex - 1].Value);
                            oDataArray[2] = ConvertHelpers.ConvertToString(sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[2].CellTemplate.ColIndex - 1].Value);
                            oDataArray[3] = ConvertHelpers.ConvertToString(sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[3].CellTemplate.ColIndex - 1].Value);
                            oDataArray[4] = ConvertHelpers.ConvertToString(sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[4].CellTemplate.ColIndex - 1].Value);
                            oDataArray[5] = ConvertHelpers.ConvertToString(sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[5].CellTemplate.ColIndex - 1].Value);
                            oDataArray[6] = ConvertHelpers.ConvertToString(sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[6].CellTemplate.ColIndex - 1].Value);
                            // Visibility is read from the row of the column-1 cell, and a hidden
                            // row never counts as data.
                            bool rowVisible = sView.Cells[StartDataRow + iDataRow, EachTableRows.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            // There are three outcomes. A visible entered row is checked. An empty
                            // or hidden row in a table whose header is filled has its marks
                            // cleared, but with no continue it still falls through to the checks
                            // below. Any other row is cleared and skipped.
                            if (GeneralFunctions.HaveToValidateRow(EachTableRows, oDataArray) && rowVisible)
                            {
                                hasData = true;
                            }
                            else if (HaveToCheckHeader)
                            {
                                //xoa trang thai loi di
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, StartDataRow + iDataRow, EachTableRows.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {//neu k phai check dong du lieu, co nghia la no k co nhap gi vao hang do => xoa trang thai
                                //xoa trang thai loi di
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, StartDataRow + iDataRow, EachTableRows.Cells[5].CellTemplate.ColIndex - 1);
                                continue;

                            }
                            //Check 1.3 cot Ma So thue
                            if (!string.IsNullOrEmpty(oDataArray[2]))
                            {
                                // Column 2 is an optional tax code: empty clears the mark,
                                // otherwise CheckMaSoThue must accept it or the cell gets message
                                // E_13.
                                if (!ValidateBase.CheckMaSoThue(oDataArray[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, StartDataRow + iDataRow
                                        , EachTableRows.Cells[2].CellTemplate.ColIndex - 1, //
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"))//
                                        , 0);
                                    levelCheckSheet = 2;//ERROR
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[2].CellTemplate.ColIndex - 1, false);

                            }

                            // Column 3 is required, and leaving it empty gives E_21.
                            if (string.IsNullOrEmpty(oDataArray[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, StartDataRow + iDataRow
                                                      , EachTableRows.Cells[3].CellTemplate.ColIndex - 1, //
                                                      HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"))//
                                                      , 0);
                                levelCheckSheet = 2;//ERROR
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow, EachTableRows.Cells[3].CellTemplate.ColIndex - 1, false);
                            }
                           
                            // The column 4 percentage is added before the remaining checks, so
                            // rows that fail other checks still count towards the 100 total.
                            dSumPhanTram += Convert.ToDecimal(ConvertHelpers.ConvertToDouble(oDataArray[4]));
                            // A zero value in column 5 is flagged with E_21.
                            if (ConvertHelpers.ConvertToDouble(oDataArray[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, StartDataRow + iDataRow
                                                      , EachTableRows.Cells[5].CellTemplate.ColIndex - 1, //
                                                      HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"))//
                                                      , 0);
                                levelCheckSheet = 2;//ERROR
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, StartDataRow + iDataRow, EachTableRows.Cells[5].CellTemplate.ColIndex - 1);
                            }
                        }

                        // A table with no checked data row and an empty header counts as unused.
                        // Its header cells 1, 2 and 5 are cleared, and none of the total or header
                        // checks apply.
                        if (!hasData && !HaveToCheckHeader)// neu bang khong hop le => xoa trang thai
                        {
                            HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[1].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[2].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[5].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            continue;
                        }
                        else
                        {
                            // When the percentages do not total exactly 100, every data row of the
                            // table gets E_29 on column 4, including empty or hidden rows; for
                            // example 40 + 35 + 20 = 95 marks all of them.
                            if (dSumPhanTram != 100)
                            {
                                for (int iDataRow = 0; iDataRow < oTableList[iTable].RowsValues.Count; iDataRow++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, StartDataRow + iDataRow
                                                         , EachTableRows.Cells[4].CellTemplate.ColIndex - 1, //
                                                         HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"))//
                                                         , 0);
                                    levelCheckSheet = 2;//ERROR
                                }
                            }
                            else
                            {
                                for (int iDataRow = 0; iDataRow < oTableList[iTable].RowsValues.Count; iDataRow++)
                                {
                                    HTKKFile.RemoveValidate(sView, StartDataRow + iDataRow
                                                         , EachTableRows.Cells[4].CellTemplate.ColIndex - 1, //
                                                         false);
                                }
                            }

                            // Header cell 1 is required (E_21).
                            if (string.IsNullOrEmpty(headerRow[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, EachTableHeader.StaticCells[1].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[1].CellTemplate.ColIndex - 1, //
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"))//
                                        , 0);
                                levelCheckSheet = 2;//ERROR
                            }
                            else
                                HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[1].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[1].CellTemplate.ColIndex - 1, false);

                            //Check O ma so thue
                            if (!string.IsNullOrEmpty(headerRow[2]))
                            {
                                // Header cell 2 is an optional tax code, checked the same way as
                                // the row tax codes.
                                if (!ValidateBase.CheckMaSoThue(headerRow[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView
                                        , EachTableHeader.StaticCells[2].CellTemplate.RowIndex - 1
                                        , EachTableHeader.StaticCells[2].CellTemplate.ColIndex - 1, //
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"))//
                                        , 0);
                                    levelCheckSheet = 2;//ERROR
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[2].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[2].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }


                            // Header cell 5 is the amount CellChange_1 spreads over the rows, and
                            // it must be non-zero.
                            if (ConvertHelpers.ConvertToDouble(headerRow[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, EachTableHeader.StaticCells[5].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[5].CellTemplate.ColIndex - 1, //
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"))//
                                        , 0);
                                levelCheckSheet = 2;//ERROR
                            }
                            else
                                HTKKFile.RemoveValidate(sView, EachTableHeader.StaticCells[5].CellTemplate.RowIndex - 1, EachTableHeader.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                    }
                }

                //Kiem tra gia tri MA_CQT => [Mã Cơ quan thuế phải tồn tại trong danh mục CQT]
                HTKKCMCTTinChungInfo oHeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                // This tax-office check runs for every table, including tables skipped above as
                // unused. The maCQTCapCuc fetched for TTinChung.mst is searched for in column AH
                // from the table's first data row, and a negative result counts as not found. In
                // that case every data row gets E_30 on column P.
                foreach (HTKKCMCTableInfo oTable in SInfo.Tables)
                {
                    string maCqtCapCuc = oHeaderInfo.maCQTCapCuc;
                    int startRowDataTable = oTable.Location.DataLocationTemplateRowStart;
                    int colMaCqt = HTKKFile.ColumnLettersToIndex("AH");
                    int colTen = HTKKFile.ColumnLettersToIndex("P");
                    string strMssg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));

                    int rowIndexFind = GeneralFunctions.GetRowIndexInSViewByCompare2(sView, startRowDataTable, colMaCqt, maCqtCapCuc);
                    if (rowIndexFind < 0)
                    {
                        for (int iDataRow = 0; iDataRow < oTable.RowsValues.Count; iDataRow++)
                        {
                            // startRowDataTable is 1-based here, hence the -1, unlike StartDataRow
                            // above.
                            HTKKFile.SetNodeBackGroundPink(sView, startRowDataTable + iDataRow - 1
                                               , colTen - 1, //
                                               strMssg//
                                               , 0);
                        }
                        levelCheckSheet = 2;//ERROR
                    }
                }

                // Tab 1 is coloured from the final level: pink if any check above failed or the
                // caller passed 2.
                if (levelCheckSheet == 2)//ERROR
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelCheckSheet == 1)//WARNING
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The exception is swallowed, and because colouring is the last step the tab keeps
                // its previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }
        /// <summary>
        /// hàm thực hiện tính toán cho phần mềm
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Runs the per-row lookups of CellChange_1 over every data row of every table on
                // sheet 1. Rows come from ToKhaiInfo.SheetInfos[1] while cells are read from
                // sView, so both must describe the same sheet.
                HTKKCMCSheetInfo SInfo_02 = ToKhaiInfo.SheetInfos[1];
                for (int _indexTable = 0; _indexTable < SInfo_02.Tables.Count; _indexTable++)
                {
                    HTKKCMCTableInfo table = SInfo_02.Tables[_indexTable];
                    int rowStart_ins = table.Location.DataLocationTemplateRowStart;
                    for (int _indexRow = 0; _indexRow < table.RowsValues.Count; _indexRow++)
                    {
                        // Row numbers passed on are 1-based: the table's data start plus the row
                        // offset.
                        LayThemThongTinCQTChiCuc(sView, rowStart_ins + _indexRow);
                        LayThemThongTinTinhHuyen_PL_01_2_TD(sView, rowStart_ins + _indexRow);
                        // Here a concrete row is passed, where CellChange_1 passes -1.
                        GeneralFunctions.SetLaiDongCon(sView, SInfo_02, _indexTable, rowStart_ins + _indexRow,
                        HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                        GeneralFunctions.SetLaiDongCon(sView, SInfo_02, _indexTable, rowStart_ins + _indexRow,
                        HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Hàm gán lại dữ liệu spread sau khi import
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Fixed to sheet 1, the appendix, whatever sheet is active.
                int index = 1;//sheetindex
                SheetView sView = winFpSpread.Sheets[index];
                HTKKCMCSheetInfo SInfo_02 = ToKhaiInfo.SheetInfos[index];
                // A null sheet info means there is nothing to refresh. Sheets[1] itself is fetched
                // before this test.
                if (SInfo_02 != null)
                {
                    for (int _indexTable = 0; _indexTable < SInfo_02.Tables.Count; _indexTable++)
                    {
                        HTKKCMCTableInfo table = SInfo_02.Tables[_indexTable];
                        int rowStart_ins = table.Location.DataLocationTemplateRowStart;
                        for (int _indexRow = 0; _indexRow < table.RowsValues.Count; _indexRow++)
                        {
                            LayThemThongTinCQTChiCuc(sView, rowStart_ins + _indexRow);
                            LayThemThongTinTinhHuyen_PL_01_2_TD(sView, rowStart_ins + _indexRow);
                            GeneralFunctions.SetLaiDongCon(sView, SInfo_02, _indexTable, rowStart_ins + _indexRow,
                            HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                            GeneralFunctions.SetLaiDongCon(sView, SInfo_02, _indexTable, rowStart_ins + _indexRow,
                            HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                            // Called last for each row, after the lookups and both SetLaiDongCon
                            // calls have written to it.
                            GeneralFunctions.UpdateFromSViewToSInfo(sView, rowStart_ins + _indexRow, -1, table.RowsInfo, table);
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
        /// Hàm lấy thêm thông tin cho phần nội dung thành viên trong liên danh của phụ lục 1-2TD
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="iRow"></param>
        public void LayThemThongTinTinhHuyen_PL_01_2_TD(SheetView sView, int iRow)
        {
            try
            {
                // Reads the codes in AH and AK of row iRow and passes them, with the column
                // indices AN, AO, AP and AQ, to ThayDoiTinhTheoCQTDangBang2.
                int indexColMaTinh = HTKKFile.ColumnLettersToIndex("AH");//AH = 34
                int indexColQuanTinh = HTKKFile.ColumnLettersToIndex("AK");
                int indexColMaTinhCheckSum = HTKKFile.ColumnLettersToIndex("AN");
                int indexColQuanCheckSum = HTKKFile.ColumnLettersToIndex("AO");
                int indexColQuanText = HTKKFile.ColumnLettersToIndex("AP");
                int indexColMaTinhText = HTKKFile.ColumnLettersToIndex("AQ");
                string strMaTinh = sView.Cells[iRow - 1, indexColMaTinh - 1].Text;
                string strMaQuan = sView.Cells[iRow - 1, indexColQuanTinh - 1].Text;
                // Nothing happens when AH is empty or shows "0", so rows without that code are
                // left as they are.
                if (!string.IsNullOrEmpty(strMaTinh) && strMaTinh != "0")
                {
                    // Dots are removed from the displayed AH code before the lookup, the same
                    // stripping used on amounts. The AK code is passed on unchanged.
                    strMaTinh = strMaTinh.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(strMaTinh, strMaQuan,
                        sView, indexColMaTinhCheckSum, indexColQuanCheckSum, indexColQuanText, indexColMaTinhText, iRow, true);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the row loops in AutoBindData_1 and FinishImportXML
                // go on to the next row.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm lấy thêm thông tin của cơ quan thuế chi cục khi nhập vào cột 34
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="iRow"></param>
        public void LayThemThongTinCQTChiCuc(SheetView sView, int iRow)
        {
            try
            {
                // Reads the code in AH of row iRow and lets GetCQTChiCucTuCQTCuc work on columns
                // AJ and AK of the same row.
                int indexColMaCuc = HTKKFile.ColumnLettersToIndex("AH");//AH = 34
                int indexColMaChiCuc = HTKKFile.ColumnLettersToIndex("AK");
                int indexTenChiCuc_ans = HTKKFile.ColumnLettersToIndex("AJ");
                string strMaCuc = sView.Cells[iRow - 1, indexColMaCuc - 1].Text;
                // An empty AH cell or one showing "0" skips the lookup.
                if (!string.IsNullOrEmpty(strMaCuc) && strMaCuc != "0")
                {
                    // Dots are stripped the same way as in LayThemThongTinTinhHuyen_PL_01_2_TD.
                    strMaCuc = strMaCuc.Replace(".", "");
                    GeneralFunctions.GetCQTChiCucTuCQTCuc(strMaCuc, sView, indexTenChiCuc_ans, indexColMaChiCuc, iRow);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so callers that loop over rows carry on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }
    }

}
