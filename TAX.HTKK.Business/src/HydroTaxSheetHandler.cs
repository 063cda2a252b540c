/*
 * Drives one tax declaration form laid out on FarPoint Spread sheets: a main sheet at index 0 and
 * an appendix sheet at index 1, whose rows are grouped into tables described by the
 * HTKKCMCToKhaiInfo metadata. Binding fills the resource type, budget code and tax rate on the
 * main sheet. The rate comes from a catalogue file picked by the declaration period and by the 1
 * October 2019 cut-off tested in isGetDmMoi. Cell-change handlers recompute rate-times-amount
 * cells, table subtotals and grand totals, and refresh the tax-office and province columns, while
 * the validation pair marks bad cells pink and colours each sheet tab. Import and export helpers
 * reset chosen XML tables to template defaults and recompute derived columns after a load, and all
 * metadata row and column positions are 1-based and reduced by one before the spread is indexed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no state of its own: every method reads and writes only the spread, metadata and
    /// period objects it is given.
    /// </summary>
    public class HydroTaxSheetHandler
    {
        /// <summary>
        /// Sets defaults on the main sheet only while the resource-type cell H24 is empty, so a
        /// value the user chose is never replaced. The rate cell E25 gets the catalogue rate for
        /// natural water used in hydropower in both branches. Only the budget code in AA24 differs:
        /// V5 for new-catalogue periods or year 2019, and 0702 otherwise.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<string, int> DicSheet)
        {
            try
            {
                // ArrayCellId returns a [column, row] pair of zero-based indexes, so every Cells
                // access below passes element 1 as the row and element 0 as the column.
                int[] cellCST = GeneralFunctions.ArrayCellId("E_25");
                int[] cellLTN = GeneralFunctions.ArrayCellId("H_24");
                int[] cellMLNS = GeneralFunctions.ArrayCellId("AA_24");
                // ConvertToString is used instead of Value.ToString() so that an empty cell can be
                // tested for emptiness here rather than throwing.
                string loai_tai_nguyen = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToString(sView.Cells[cellLTN[1], cellLTN[0]].Value);
                if (string.IsNullOrEmpty(loai_tai_nguyen))
                {
                    // The month only has to fall inside the period: the given month for M, the
                    // first month of the quarter for Q (quarter 3 gives 3*3-2 = 7) and December
                    // for Y. Any other KieuKy leaves 0, and new DateTime then throws, which the
                    // catch logs without setting anything.
                    int thang = 0;
                    if (PeriodInfo.KieuKy == "M")
                    {
                        thang = int.Parse(PeriodInfo.Thang);
                    }
                    else if (PeriodInfo.KieuKy == "Q")
                    {
                        thang = int.Parse(PeriodInfo.Quy) * 3 - 2;
                    }
                    else if (PeriodInfo.KieuKy == "Y")
                    {
                        thang = 12;
                    }

                    int nam = int.Parse(PeriodInfo.Nam);
                    DateTime dtPeriod = new DateTime(nam, thang, 01);

                    // Year 2019 counts as new even when isGetDmMoi says no. For example, a monthly
                    // period of June 2019 fails the cut-off test but still gets V5 because nam is
                    // 2019.
                    if (isGetDmMoi(dtPeriod, PeriodInfo) || nam == 2019)
                    {
                        sView.Cells[cellLTN[1], cellLTN[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[cellMLNS[1], cellMLNS[0]].Value = "V5";
                        sView.Cells[cellCST[1], cellCST[0]].Value = GetThueSuatByLoaiTN(PeriodInfo,"Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                    else
                    {
                        sView.Cells[cellLTN[1], cellLTN[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[cellMLNS[1], cellMLNS[0]].Value = "0702";
                        sView.Cells[cellCST[1], cellCST[0]].Value = GetThueSuatByLoaiTN(PeriodInfo,"Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so any cells already written before the
                // failure stay as they are.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refreshes derived columns on every data row of every appendix table. Rows are passed
        /// 1-based, as the template start row plus an offset, because the helpers subtract one
        /// themselves.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[t];
                    int r = tInfo.Location.DataLocationTemplateRowStart;
                    for (int k = 0; k < tInfo.RowsValues.Count; k++)
                    {
                        // Tax-office data is refreshed before province data for each row, and both
                        // helpers start from the code in column AH of that row.
                        LayThemThongTinCQTChiCuc(sView, r + k);
                        LayThemThongTinTinhHuyen_PL(sView, r + k);
                        // Each call pairs a visible column with a helper column for this row of
                        // table t: C with AR, and H with AS. CellChange_1 and FinishImportXML use
                        // the same pairs, so any change must be made in all three places.
                        GeneralFunctions.SetLaiDongCon(sView, sInfo, t, r + k, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                        GeneralFunctions.SetLaiDongCon(sView, sInfo, t, r + k, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Looks at the active cell rather than at iRow and iCol. When it is H24 on the main sheet,
        /// the rate in E25 is replaced by the catalogue rate for the newly chosen resource type.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellCST = GeneralFunctions.ArrayCellId("E_25");
                int[] cellLTN = GeneralFunctions.ArrayCellId("H_24");
                int loc_x = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int loc_y = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (loc_x == cellLTN[0] & loc_y == cellLTN[1])
                {
                    // Value.ToString() throws when H24 has been cleared; the catch then logs the
                    // error and E25 keeps its previous rate.
                    string loai_tai_nguyen = winFpSpread.Sheets[0].Cells[cellLTN[1], cellLTN[0]].Value.ToString();
                    winFpSpread.Sheets[0].Cells[cellCST[1], cellCST[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, loai_tai_nguyen);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol arrive 1-based and are turned into a zero-based [column, row] pair that
        /// matches ArrayCellId. Unlike most handlers here, errors are logged and then rethrown to
        /// the caller.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellChangeID = { (int)iCol - 1, (int)iRow - 1 };
                int[] cell1 = GeneralFunctions.ArrayCellId("H_24");
                int[] cellS6ai = GeneralFunctions.ArrayCellId("I_"+ iRow);
                int[] cellS6ci = GeneralFunctions.ArrayCellId("K_" + iRow);
                List<int[]> cells = new List<int[]> { cell1 , cellS6ai, cellS6ci };
                XuLyCellChange(winFpSpread.Sheets[0], cellChangeID, cells[0], cells[1], cells[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /**
        * Function hỗ trợ bắt sự kiện khi val thay đổi trên sheet PL 
        * @since 12/2019
        * @param winFpSpread FpSpread
        * @param ToKhaiInfo HTKKCMCToKhaiInfo
        * @param TTinChung HTKKCMCTTinChungInfo
        * @param PeriodInfo HTKKPeriodInfo
        * @param iRow Chỉ số Row (index)
        * @param iCol Chỉ số Col (index)
        */
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Each branch compares the 1-based iCol with ColumnLettersToIndex results and works on
            // the active sheet's tables, but the refresh blocks further down always target sheet
            // index 1. Failures are logged and swallowed, so a partly finished update can remain
            // on the sheet.
            try
            {
                // Xử lý SUM (Tổng cộng)
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double total_col_1 = 0d;
                    bool iRowIsEqualVal = false;
                    int index_of_table = -1;
                    // Every table's header amount, the sixth header static cell, goes into the
                    // grand total, including tables this edit did not touch. Dots are stripped
                    // first, so 1.250.000 becomes 1250000.
                    for (int tBIndex = 0; tBIndex < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; tBIndex++)
                    {
                        HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tBIndex];
                        // The edit counts only if it is on the row of some table's header amount
                        // cell. If several tables shared that row, the last one matched is kept.
                        if (iRow == tInfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            index_of_table = tBIndex;
                            iRowIsEqualVal = true;
                        }
                        total_col_1 += ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    if (iRowIsEqualVal)
                    {
                        // Find returns null when no static cell has this path, and the next line
                        // would then throw into the catch before any row is updated.
                        HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cInfo.CellTemplate.RowIndex - 1, cInfo.CellTemplate.ColIndex - 1].Value = total_col_1;
                        HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index_of_table];
                        // The rows to refresh end at start + row count of this table. For example,
                        // a start of 12 with 3 rows gives an exclusive end of 15.
                        int range_wait_update_row = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index_of_table].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index_of_table].RowsValues.Count;
                        // Every data row of the edited table gets U = header amount × R / 100. For
                        // example, an amount of 1.000.000 and a rate of 2.5 give 1000000 × 0.025 =
                        // 25000.
                        for (int ii = tInfo.Location.DataLocationTemplateRowStart; ii < range_wait_update_row; ii++)
                        {
                            // Rows here are 1-based, so ii - 1 addresses the spread. The rate
                            // comes from the cell's Text with commas turned into dots before
                            // conversion.
                            double CST = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ii - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double AmtOfTable = ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ii - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = AmtOfTable * (CST / 100f);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // An edit in column R recomputes, for every table, the sum of R over its data
                    // rows. Only the table whose rows contain iRow also gets the edited row's U
                    // value and the written sum.
                    for (int tBIndex = 0; tBIndex < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; tBIndex++)
                    {
                        double total = 0d;
                        int index_of_table = -1;
                        HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tBIndex];
                        // End row is exclusive: start plus the table's row count.
                        int range_wait_update_row = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tBIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tBIndex].RowsValues.Count;
                        for (int ii = tInfo.Location.DataLocationTemplateRowStart; ii < range_wait_update_row; ii++)
                        {
                            double CST = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ii - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double AmtOfTable = ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));

                            total += CST;
                            // iRow is 1-based like ii, so this matches the edited row when it lies
                            // in the current table.
                            if (iRow == (ii))
                            {
                                index_of_table = tBIndex;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = AmtOfTable * (CST / 100f);
                            }
                        }
                        // The sum goes into column R on the row of the fifth header static cell of
                        // the table that holds the edited row. Other tables keep index_of_table at
                        // -1 and are not written.
                        if (index_of_table > -1) winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[index_of_table].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = total;
                    }
                }

                // An edit in column P or AJ on any row refreshes the tax-office and province
                // columns of that row on sheet index 1, whichever sheet is active.
                int ColCQT = HTKKFile.ColumnLettersToIndex("P");
                int ColTinh = HTKKFile.ColumnLettersToIndex("AJ");
                if (iCol == ColCQT || iCol == ColTinh)
                {
                    LayThemThongTinCQTChiCuc(winFpSpread.Sheets[1], (int)iRow);
                    LayThemThongTinTinhHuyen_PL(winFpSpread.Sheets[1], (int)iRow);
                }

                // An edit in R, U or AC refreshes the AC and AD grand totals and then the
                // per-group sums of AC. These run after the branches above, so any values those
                // branches wrote are already on the sheet.
                if (iCol == HTKKFile.ColumnLettersToIndex("R") || iCol == HTKKFile.ColumnLettersToIndex("U") || iCol == HTKKFile.ColumnLettersToIndex("AC"))
                {
                    TinhTongCot6a6b(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
                    GeneralFunctions.CalculateSumByGroup(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables, HTKKFile.ColumnLettersToIndex("AC"), true);
                }

                HTKKCMCSheetInfo sInfoHE = ToKhaiInfo.SheetInfos[1];
                SheetView sViewHE = winFpSpread.Sheets[1];
                // An edit in C, H or P recomputes the helper columns AR and AS for the table that
                // holds iRow. The row argument is -1 here, where the other callers give one row.
                if (iCol == HTKKFile.ColumnLettersToIndex("C") || iCol == HTKKFile.ColumnLettersToIndex("H") || iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    int table_index = GeneralFunctions.DetectIndexOfTable(sInfoHE, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(sViewHE, sInfoHE, table_index, -1, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                    GeneralFunctions.SetLaiDongCon(sViewHE, sInfoHE, table_index, -1, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the same totals as CellChange_1 without an edited cell. First it builds the
        /// grand total of all header amounts on the active sheet, then the AC and AD totals and the
        /// AC group sums on sheet index 1.
        /// </summary>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double total = 0d;
                for (int tBIndex = 0; tBIndex < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; tBIndex++)
                {
                    HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tBIndex];
                    // Dots are removed as thousand separators before conversion, as in
                    // CellChange_1.
                    total += ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // A missing tongCong static cell makes Find return null, so the next line throws
                // and the later totals are skipped.
                HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cInfo.CellTemplate.RowIndex - 1, cInfo.CellTemplate.ColIndex - 1].Value = total;

                TinhTongCot6a6b(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
                GeneralFunctions.CalculateSumByGroup(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables, HTKKFile.ColumnLettersToIndex("AC"), true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the same rounded tax formula into column O of the changed row when the changed
        /// cell matches any of the three cells given. A change anywhere else does nothing. All cell
        /// arrays are zero-based [column, row] pairs.
        /// </summary>
        private void XuLyCellChange(SheetView sView, int[] cellChangeID, int[] ct22, int[] ct25, int[] ct26)
        {
            try
            {
                // The formula uses the 1-based row number and the fixed rate cell E25. A change on
                // zero-based row 29 gives ROUND(I30*K30*$E$25/100,0); a change to H24 writes
                // ROUND(I24*K24*$E$25/100,0) into O24.
                string cellFormula = "ROUND(I" + (cellChangeID[1] + 1).ToString() + "*K" + (cellChangeID[1] + 1).ToString() + "*$E$25/100,0)";
                // ColumnLettersToIndex is 1-based, so one is subtracted to get the spread column.
                int colID = HTKKFile.ColumnLettersToIndex("O") - 1;
                if (ct22[0] == cellChangeID[0] && ct22[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], colID].Formula = cellFormula;
                }
                else if (ct25[0] == cellChangeID[0] && ct25[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], colID].Formula = cellFormula;
                }
                else if (ct26[0] == cellChangeID[0] && ct26[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], colID].Formula = cellFormula;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and rethrown, and CellChange_0 logs them again before
                // rethrowing.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the rate text for a resource type from the period's catalogue file. It returns
        /// an empty string when nothing matches or any step fails, such as a missing file, bad XML
        /// or a bad period.
        /// </summary>
        public string GetThueSuatByLoaiTN(HTKKPeriodInfo PeriodInfo, string loaiTN)
        {
            try
            {
                // The same M/Q/Y month rule as AutoBindData_0 builds the date that selects the
                // catalogue file. Other period kinds leave 0, the date throws, and the result is
                // empty.
                int thang = 0;
                if (PeriodInfo.KieuKy == "M")
                {
                    thang = int.Parse(PeriodInfo.Thang);
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    thang = int.Parse(PeriodInfo.Quy) * 3 - 2;
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    thang = 12;
                }

                int nam = int.Parse(PeriodInfo.Nam);
                DateTime dtPeriod = new DateTime(nam, thang, 01);
                string xmlFileName = "";
                // Only yearly periods of 2008, 2010, 2014 or 2016 swap a fixed fragment of the
                // returned file name for another. If the fragment is absent, Replace leaves the
                // name unchanged; every other period uses the name as returned.
                if (PeriodInfo.KieuKy == "Y")
                {
                    string localnam = PeriodInfo.Nam;
                    if (localnam.Equals("2008"))
                    {
                        xmlFileName = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                    }
                    else if (localnam.Equals("2010"))
                    {
                        xmlFileName = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                    }
                    else if (localnam.Equals("2014"))
                    {
                        xmlFileName = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                    }
                    else if (localnam.Equals("2016"))
                    {
                        xmlFileName = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                    }
                    else
                    {
                        xmlFileName = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                    }

                }
                else
                {
                    xmlFileName = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                }

                // Periods past the cut-off, or in 2019, read a serialized danhmuc list. Older
                // periods read a file of Cell elements, so the two branches parse differently.
                if (isGetDmMoi(dtPeriod, PeriodInfo) || nam == 2019)
                {
                    HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();

                    // The whole file is read and deserialized. A null result or an empty item list
                    // falls through to the empty-string return.
                    string myString = System.IO.File.ReadAllText(xmlFileName);

                    HTKKDanhmuc.danhmuc danhMuc = ser.Deserialize<HTKKDanhmuc.danhmuc>(myString);

                    if (danhMuc != null)
                    {
                        if (danhMuc.items.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> arrItem = danhMuc.items;
                            for (int i = 0; i < arrItem.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem item = arrItem[i];
                                // Only ma (index 1) and thuesuat (index 4) of this array are used.
                                // The first item whose ma is V5 supplies the rate, so in this
                                // branch loaiTN does not affect the result.
                                String[] values = { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };

                                string ma = values[1];
                                string thuesuat = values[4];
                                if (ma.Equals("V5"))
                                {
                                    return thuesuat;
                                }
                            }
                        }
                    }
                }
                else
                {
                    XmlDocument docXML = new XmlDocument();
                    // With XmlResolver set to null, no external DTDs or entities are fetched while
                    // the file loads.
                    docXML.XmlResolver = null;
                    docXML.Load(xmlFileName);
                    XmlNodeList nodeList = docXML.GetElementsByTagName("Cell");

                    // Check row with equal value
                    foreach (XmlNode node in nodeList)
                    {
                        string nodeVal = node.Attributes["Value"].Value;
                        // Each Value attribute holds fields separated by ###. Field 2 is compared
                        // with loaiTN and field 4 is returned, so a###b###X###d###5 yields 5 for
                        // type X.
                        string[] rowVal = Regex.Split(nodeVal, "###");
                        string ThueSuat = rowVal[4];
                        string LoaiTaiNguyen = rowVal[2];
                        // The first matching Cell wins. A Cell without a Value attribute, or with
                        // fewer than five fields, throws, and the catch returns an empty string.
                        if (LoaiTaiNguyen.Equals(loaiTN)) return ThueSuat;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }

        /**
        * Function hỗ trợ cho phép ký, kiểm tra tờ khai VALID mới xuất XML
        * @since 12/2019
        * @param  winFpSpread FpSpread
        * @param ToKhaiInfo HTKKCMCToKhaiInfo
        * @param TTinChung HTKKCMCTTinChungInfo
        * @param PeriodInfo HTKKPeriodInfo
        * @param HeaderInfo HTKKHeaderInfo
        * @param levelWarning Dictionary
        * @return bool
        */
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            // Runs the main-sheet check and then the appendix check. Both only recolour cells and
            // tabs, and the result is true in every case, so errors show only as sheet colours.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL3_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from the level stored under key 0 of levelWarning, or 0 when the key is
                // absent, and raises it to 2 on any error. Level 2 paints tab 0 pink, 1 paints it
                // yellow and anything else white; 1 can only come from levelWarning.
                int indexColorToKhaiChinh = 0;
                levelWarning.TryGetValue(0, out indexColorToKhaiChinh);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                // Checks each entry in RowsValues of the main sheet's first table, starting at the
                // template start row made zero-based.
                int iFirstRow = tInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tInfo.RowsInfo;

                int colQ, colR, colS, colT, colV, colX, colY, colZ, colAA;
                // The variable names do not follow the letters: colQ is column C, colR is F, colS
                // is I, colT is K, colV is O, colX is R, colY is V, colZ is W and colAA is X.
                colQ = HTKKFormater.GetColunmIndexByColumName("C");
                colR = HTKKFormater.GetColunmIndexByColumName("F");
                colS = HTKKFormater.GetColunmIndexByColumName("I");
                colT = HTKKFormater.GetColunmIndexByColumName("K");
                colV = HTKKFormater.GetColunmIndexByColumName("O");
                colX = HTKKFormater.GetColunmIndexByColumName("R");
                colY = HTKKFormater.GetColunmIndexByColumName("V");
                colZ = HTKKFormater.GetColunmIndexByColumName("W");
                colAA = HTKKFormater.GetColunmIndexByColumName("X");
                string[] cellHeaderVal = new string[9];
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    cellHeaderVal[0] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colQ].Value);//so to khai
                    cellHeaderVal[1] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colR].Value);//mst cqt
                    cellHeaderVal[2] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colS].Value);
                    cellHeaderVal[3] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colT].Value);
                    cellHeaderVal[4] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colV].Value);
                    cellHeaderVal[5] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colX].Value);
                    cellHeaderVal[6] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colY].Value);
                    cellHeaderVal[7] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colZ].Value);
                    cellHeaderVal[8] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, colAA].Value);

                    // HaveToValidateRow decides from the nine values read whether the row needs
                    // checking. A row that does not is cleared of marks in all nine columns and
                    // skipped.
                    bool ValidateRowHeader = GeneralFunctions.HaveToValidateRow(rowInfo, cellHeaderVal);
                    if (!ValidateRowHeader)
                    {
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colQ, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colR, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colS, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colT, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colV, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colX, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colY, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colZ, false);
                        HTKKFile.RemoveValidate(sView, iFirstRow + i, colAA, false);
                        continue;
                    }

                    // Each row has three rules: column C must not be empty (message E_15), R must
                    // not exceed O (E_17), and a non-empty F must pass CheckMaSoThue (E_16). A
                    // cell that passes has its mark removed, so running the check again clears
                    // errors that were corrected.
                    if (string.IsNullOrEmpty(cellHeaderVal[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, colQ, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        indexColorToKhaiChinh = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, iFirstRow + i, colQ, false);
                    // Both sides are converted to numbers, so 120 in R against 100 in O is marked
                    // while equal values pass.
                    if (ConvertHelpers.ConvertToDouble(cellHeaderVal[5]) > ConvertHelpers.ConvertToDouble(cellHeaderVal[4]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, colX, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                        indexColorToKhaiChinh = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, iFirstRow + i, colX, false);
                    if (!ValidateBase.CheckMaSoThue(cellHeaderVal[1]) && !string.IsNullOrEmpty(cellHeaderVal[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, colR, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                        indexColorToKhaiChinh = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, iFirstRow + i, colR, false);
                }
                // Once any row sets 2 it stays 2 for the rest of the loop, so one bad row colours
                // the whole tab.
                if (indexColorToKhaiChinh == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (indexColorToKhaiChinh == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        private void checkPL3_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                // Checks the appendix sheet, starting from the level under key 1 of levelWarning,
                // and colours tab 1 the same way as the main check.
                int indexColorToKhaiChinh = 0;
                levelWarning.TryGetValue(1, out indexColorToKhaiChinh);
                // When sheet 1 is hidden the method returns at once, and neither its cells nor its
                // tab colour are touched.
                if (!sView.FpSpread.Sheets[1].Visible) return;
                HTKKCMCSheetInfo sInfoHE = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCTableInfo> lstBangGiaTriTuyetDoi = sInfoHE.Tables;
                if (sInfoHE != null)
                {
                    if (lstBangGiaTriTuyetDoi.Count > 0)
                    {
                        HTKKCMCStaticOfTable headerInfo = lstBangGiaTriTuyetDoi[0].Header;
                        string[] cellHeaderVal = new string[headerInfo.StaticCells.Count];
                        // Slots 0, 3, 6 and 7 of the header array, and 0, 6 and 7 of the row
                        // array, are seeded from table 0's template defaults and reused for every
                        // table. The other slots are read from the sheet per table.
                        string C3 = lstBangGiaTriTuyetDoi[0].Header.StaticCells[0].DefaultValue;
                        string C6 = lstBangGiaTriTuyetDoi[0].Header.StaticCells[3].DefaultValue;
                        string C9 = lstBangGiaTriTuyetDoi[0].Header.StaticCells[6].DefaultValue;
                        string D9 = lstBangGiaTriTuyetDoi[0].Header.StaticCells[7].DefaultValue;
                        cellHeaderVal[0] = C3;
                        cellHeaderVal[3] = C6;
                        cellHeaderVal[6] = C9;
                        cellHeaderVal[7] = D9;

                        // Row slot 6 is later overwritten from the sheet, so its template default
                        // only lasts until the first data row is read.
                        string[] cellRowsVal = new string[lstBangGiaTriTuyetDoi[0].RowsInfo.Cells.Count];
                        string B12 = lstBangGiaTriTuyetDoi[0].RowsInfo.Cells[0].DefaultValue;
                        string G12 = lstBangGiaTriTuyetDoi[0].RowsInfo.Cells[6].DefaultValue;
                        string H12 = lstBangGiaTriTuyetDoi[0].RowsInfo.Cells[7].DefaultValue;
                        cellRowsVal[0] = B12;
                        cellRowsVal[6] = G12;
                        cellRowsVal[7] = H12;

                        HTKKCMCStaticOfTable BangHeader = new HTKKCMCStaticOfTable();
                        HTKKCMCRowInfo rowInfo = new HTKKCMCRowInfo();
                        int iFirstRow = 0;
                        for (int lTB = 0; lTB < lstBangGiaTriTuyetDoi.Count; lTB++)
                        {
                            BangHeader = lstBangGiaTriTuyetDoi[lTB].Header;
                            rowInfo = lstBangGiaTriTuyetDoi[lTB].RowsInfo;
                            iFirstRow = lstBangGiaTriTuyetDoi[lTB].Location.DataLocationTemplateRowStart - 1;
                            // Header slots 1, 2, 4 and 5 come from each table's own header cells,
                            // at their 1-based template positions minus one.
                            cellHeaderVal[1] = ConvertHelpers.ConvertToString(sView.Cells[BangHeader.StaticCells[1].CellTemplate.RowIndex - 1, BangHeader.StaticCells[1].CellTemplate.ColIndex - 1].Value);//C4; MST của DN
                            cellHeaderVal[2] = ConvertHelpers.ConvertToString(sView.Cells[BangHeader.StaticCells[2].CellTemplate.RowIndex - 1, BangHeader.StaticCells[2].CellTemplate.ColIndex - 1].Value);//C5; MST của người nộp thay
                            cellHeaderVal[4] = ConvertHelpers.ConvertToString(sView.Cells[BangHeader.StaticCells[4].CellTemplate.RowIndex - 1, BangHeader.StaticCells[4].CellTemplate.ColIndex - 1].Value);//C7
                            cellHeaderVal[5] = ConvertHelpers.ConvertToString(sView.Cells[BangHeader.StaticCells[5].CellTemplate.RowIndex - 1, BangHeader.StaticCells[5].CellTemplate.ColIndex - 1].Value);//C8
                            // ValidateRow is true when the header values show that the table must
                            // be checked. Below, it decides whether a row that needs no check of
                            // its own is still checked.
                            bool ValidateRow = GeneralFunctions.HaveToValidateHeaderRow(headerInfo, cellHeaderVal);
                            // Kiem tra cac hang trong bang
                            bool haveToValidateRow_RowValues = false;
                            // Sum of the share column (row cell 4) over the rows that reach the
                            // checks. It resets for every table.
                            decimal C11Values = 0;
                            for (int i = 0; i < lstBangGiaTriTuyetDoi[lTB].RowsValues.Count; i++)
                            {
                                cellRowsVal[1] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Value);//C12; MST
                                cellRowsVal[2] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1].Value);//C13; MST của người nộp thay
                                cellRowsVal[3] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1].Value);//C14; Ten Nha May tinh thuy
                                cellRowsVal[4] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1].Value);//C15
                                cellRowsVal[5] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1].Value);//C16
                                cellRowsVal[6] = ConvertHelpers.ConvertToString(sView.Cells[iFirstRow + i, rowInfo.Cells[6].CellTemplate.ColIndex - 1].Value);//C17

                                // Despite its name, the flag holds the row's Visible value, so
                                // only visible rows can set haveToValidateRow_RowValues.
                                bool whetherRowIsHidden = sView.Cells[iFirstRow + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                                // A row is checked when HaveToValidateRow says so and it is
                                // visible. Otherwise its marks are cleared first.
                                if (GeneralFunctions.HaveToValidateRow(rowInfo, cellRowsVal) && whetherRowIsHidden)
                                {
                                    haveToValidateRow_RowValues = true;
                                }
                                else
                                {
                                    // When the header must be checked, a cleared row still falls
                                    // through and gets the row checks and counts toward the share
                                    // sum. When it need not, the row is skipped.
                                    if (ValidateRow)
                                    {
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidateBackGround(sView, iFirstRow + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[6].CellTemplate.ColIndex - 1, false);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidateBackGround(sView, iFirstRow + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[6].CellTemplate.ColIndex - 1, false);
                                        continue;
                                    }
                                }
                                // Each row has three rules: a non-empty cell 2 must be a valid tax
                                // code (E_13), cell 3 must not be empty (E_15), and cell 5 must
                                // not be zero (E_15).
                                if (!String.IsNullOrEmpty(cellRowsVal[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(cellRowsVal[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                        indexColorToKhaiChinh = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                }

                                if (string.IsNullOrEmpty(cellRowsVal[3]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                    indexColorToKhaiChinh = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                }
                                // Rows skipped by the continue above add nothing to this sum. A
                                // non-numeric share converts through ConvertToDouble before it is
                                // added.
                                C11Values += (decimal)ConvertHelpers.ConvertToDouble(cellRowsVal[4]);
                                // An empty cell 5 converts to 0 and is therefore marked as well.
                                if (ConvertHelpers.ConvertToDouble(cellRowsVal[5]) == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                    indexColorToKhaiChinh = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidateBackGround(sView, iFirstRow + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                }
                            }
                            // If no row needed checking and the header did not either, the header
                            // marks are cleared and the next table is handled. Otherwise the share
                            // total and the header cells are checked.
                            if (!haveToValidateRow_RowValues && !ValidateRow)
                            {
                                HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[1].CellTemplate.RowIndex - 1, BangHeader.StaticCells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[2].CellTemplate.RowIndex - 1, BangHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[5].CellTemplate.RowIndex - 1, BangHeader.StaticCells[5].CellTemplate.ColIndex - 1, false);
                                continue;
                            }
                            else
                            {
                                // The shares of a table must total exactly 100, for example 60 +
                                // 40. Otherwise every row's share cell is marked. The comparison
                                // is exact on the decimal sum.
                                if (C11Values != 100)
                                {
                                    for (int i = 0; i < lstBangGiaTriTuyetDoi[lTB].RowsValues.Count; i++)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iFirstRow + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                                        indexColorToKhaiChinh = 2;
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < lstBangGiaTriTuyetDoi[lTB].RowsValues.Count; i++)
                                    {
                                        HTKKFile.RemoveValidate(sView, iFirstRow + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                    }
                                }

                                // The header has three rules: cell 1 must not be empty (E_15), a
                                // non-empty cell 2 must be a valid tax code (E_13), and cell 5
                                // must not be zero (E_13).
                                if (string.IsNullOrEmpty(cellHeaderVal[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, BangHeader.StaticCells[1].CellTemplate.RowIndex - 1, BangHeader.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                    indexColorToKhaiChinh = 2;
                                }
                                else HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[1].CellTemplate.RowIndex - 1, BangHeader.StaticCells[1].CellTemplate.ColIndex - 1, false);

                                if (!string.IsNullOrEmpty(cellHeaderVal[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(cellHeaderVal[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, BangHeader.StaticCells[2].CellTemplate.RowIndex - 1, BangHeader.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                        indexColorToKhaiChinh = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[2].CellTemplate.RowIndex - 1, BangHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[2].CellTemplate.RowIndex - 1, BangHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                                if (ConvertHelpers.ConvertToDouble(cellHeaderVal[5]) == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, BangHeader.StaticCells[5].CellTemplate.RowIndex - 1, BangHeader.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    indexColorToKhaiChinh = 2;
                                }
                                else HTKKFile.RemoveValidate(sView, BangHeader.StaticCells[5].CellTemplate.RowIndex - 1, BangHeader.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            }
                        }
                    }
                }
                // Only 2 is ever set in this method; 1 can come only from the starting value in
                // levelWarning.
                if (indexColorToKhaiChinh == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (indexColorToKhaiChinh == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the same two note lines for every period; PeriodInfo is not read.
        /// </summary>
        public string[] GetBudgetChapterNotes(HTKKPeriodInfo PeriodInfo)
        {
            return new string[] { "Hỗ trợ hạch toán MLNSNN:", "Hạch toán tổng cột [31] vào mục 1550, tiểu mục 1552" };
        }

        /// <summary>
        /// The try block is empty, so the result is always an empty string and no period is
        /// rejected here.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string errorMessage = string.Empty;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                errorMessage = string.Empty;
            }
            return errorMessage;
        }

        /**
        * Function hỗ trợ cho việc xử lý import XML
        * @since 12/2019
        * @param ToKhaiInfo HTKKCMCToKhaiInfo
        * @param xmlSheet XmlNode
        * @return throw Error (e)
        */
        public void ResetXmlDefaultsTable4(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            // Works on sheet index 1 at table index 4. With fewer than five tables, Tables[4]
            // throws, and the catch logs and rethrows it.
            try
            {
                HTKKCMCSheetInfo sInfoHE = ToKhaiInfo.SheetInfos[1];
                if (sInfoHE == null) return;

                HTKKCMCTableInfo tBangDetail = sInfoHE.Tables[4];
                if (tBangDetail == null) return;

                // The display flags are set to "0" on both the row template and the first row
                // value before the XML is rewritten. RowsValues must hold at least one row, or
                // this throws.
                tBangDetail.RowsInfo.RowDefaultDisplay = "0";
                tBangDetail.RowsValues[0].RowDisplay = "0";
                // The first segment of TablePath is cut off so the path is relative to xmlSheet,
                // e.g. Sheet/Table/Row becomes Table/Row. A path with no slash is used whole,
                // because IndexOf returns -1 and Remove(0, 0) removes nothing.
                XmlNodeList Dtl_Node = xmlSheet.SelectNodes(tBangDetail.TablePath.Remove(0, tBangDetail.TablePath.IndexOf('/') + 1));
                for (int rowIndex = 0; rowIndex < Dtl_Node.Count; rowIndex++)
                {
                    for (int s5 = 0; s5 < tBangDetail.RowsInfo.Cells.Count; s5++)
                    {
                        // In every matching XML row, each template cell found by its path is reset
                        // to the cell's default value. Cells missing from the row are skipped.
                        XmlNode node = Dtl_Node[rowIndex].SelectSingleNode(tBangDetail.RowsInfo.Cells[s5].Path);
                        if (node != null)
                            node.InnerText = tBangDetail.RowsInfo.Cells[s5].DefaultValue;
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }

        /// <summary>
        /// Does the same reset as ResetXmlDefaultsTable4, but for sheet index 2 and its tables at
        /// indexes 1 and 4. A null table 1 does not stop the reset of table 4, while an index out
        /// of range throws and is logged and rethrown.
        /// </summary>
        public void ResetXmlDefaultsTables2And5(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                HTKKCMCSheetInfo sInfoHE = ToKhaiInfo.SheetInfos[2];
                if (sInfoHE == null) return;

                HTKKCMCTableInfo BangHeader = sInfoHE.Tables[1];
                if (BangHeader != null)
                {
                    BangHeader.RowsInfo.RowDefaultDisplay = "0";
                    BangHeader.RowsValues[0].RowDisplay = "0";
                    XmlNodeList Dtl_NodeHead = xmlSheet.SelectNodes(BangHeader.TablePath.Remove(0, BangHeader.TablePath.IndexOf('/') + 1));
                    for (int rowIndex = 0; rowIndex < Dtl_NodeHead.Count; rowIndex++)
                    {
                        for (int s5 = 0; s5 < BangHeader.RowsInfo.Cells.Count; s5++)
                        {
                            XmlNode nodeHead = Dtl_NodeHead[rowIndex].SelectSingleNode(BangHeader.RowsInfo.Cells[s5].Path);
                            if (nodeHead != null)
                                nodeHead.InnerText = BangHeader.RowsInfo.Cells[s5].DefaultValue;
                        }
                    }
                }

                // Table 4 is reset with the same path trimming and default copy as table 1 above.
                HTKKCMCTableInfo BangDetail = sInfoHE.Tables[4];

                if (BangDetail != null)
                {
                    BangDetail.RowsInfo.RowDefaultDisplay = "0";
                    BangDetail.RowsValues[0].RowDisplay = "0";
                    XmlNodeList Dtl_NodeDetail = xmlSheet.SelectNodes(BangDetail.TablePath.Remove(0, BangDetail.TablePath.IndexOf('/') + 1));
                    for (int rowIndex = 0; rowIndex < Dtl_NodeDetail.Count; rowIndex++)
                    {
                        for (int s5 = 0; s5 < BangDetail.RowsInfo.Cells.Count; s5++)
                        {
                            XmlNode nodeDetail = Dtl_NodeDetail[rowIndex].SelectSingleNode(BangDetail.RowsInfo.Cells[s5].Path);
                            if (nodeDetail != null)
                                nodeDetail.InnerText = BangDetail.RowsInfo.Cells[s5].DefaultValue;
                        }
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }

        /// <summary>
        /// Copies PeriodInfo.TieuMucHachToanVal into the first tieuMucHachToan element anywhere in
        /// xmlNode's document. Nothing changes when the element is missing or the value is empty.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode tieuMucHachToanNode = xmlNode.SelectSingleNode("//tieuMucHachToan");

                if (tieuMucHachToanNode != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    tieuMucHachToanNode.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }


        /**
        * Function hỗ trợ cho việc xử import Xml xong sẽ chạy vào hàm này
        * @since 12/2019
        * @param winFpSpread FpSpread
        * @param ToKhaiInfo HTKKCMCToKhaiInfo
        * @return void
        */
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // After an import, recomputes the derived columns of every row of every appendix table
            // and copies each row back into the table metadata. Finally it recalculates the group
            // sums for columns AC and AD.
            try
            {
                SheetView sViewHE = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int S5so = 1;
                if (sInfo != null)
                {
                    for (int tableIndex = 0; tableIndex < sInfo.Tables.Count; tableIndex++)
                    {
                        HTKKCMCTableInfo tInfo = sInfo.Tables[tableIndex];
                        // Template start rows are 1-based, matching what the row helpers expect.
                        int iRowS5 = tInfo.Location.DataLocationTemplateRowStart;
                        for (int ii = 0; ii < tInfo.RowsValues.Count; ii++)
                        {
                            LayThemThongTinCQTChiCuc(sViewHE, iRowS5 + ii);
                            LayThemThongTinTinhHuyen_PL(sViewHE, iRowS5 + ii);
                            GeneralFunctions.SetLaiDongCon(sViewHE, sInfo, tableIndex, iRowS5 + ii, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                            GeneralFunctions.SetLaiDongCon(sViewHE, sInfo, tableIndex, iRowS5 + ii, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);

                            // The copy back into the metadata comes after the lookups and
                            // helper-column updates, so the stored row holds their results.
                            GeneralFunctions.UpdateFromSViewToSInfo(sViewHE, iRowS5 + ii, -1, tInfo.RowsInfo, tInfo);
                        }
                    }
                    // S5so is the appendix sheet index, 1, used for both the spread and the
                    // metadata. AC and AD group sums are refreshed after all rows are in place.
                    GeneralFunctions.CalculateSumByGroup(winFpSpread.Sheets[S5so], ToKhaiInfo.SheetInfos[S5so].Tables, HTKKFile.ColumnLettersToIndex("AC"), true);
                    GeneralFunctions.CalculateSumByGroup(winFpSpread.Sheets[S5so], ToKhaiInfo.SheetInfos[S5so].Tables, HTKKFile.ColumnLettersToIndex("AD"), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /** PRIVATE FUNCTION **/ 
        private bool isGetDmMoi(DateTime dtPeriod, HTKKPeriodInfo PeriodInfo)
        {
            // Decides whether a period falls on or after the 1 October 2019 cut-off, which selects
            // the newer catalogue and budget code. The period end comes from DenThang as MM/yyyy,
            // else from DenNgay as dd/MM/yyyy, else from 1 January of Nam. A string in any other
            // shape makes ParseExact throw to the caller.
            bool result = false;
            DateTime dtMoc = DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            string ngayHetKyTemp = PeriodInfo.DenThang;
            if (HTKKFormater.isNullString(ngayHetKyTemp))
            {
                ngayHetKyTemp = PeriodInfo.DenNgay;
            }
            else
            {
                // DenThang only holds month and year, so day 01 is prefixed: 12/2019 becomes
                // 01/12/2019.
                ngayHetKyTemp = "01/" + ngayHetKyTemp;
            }
            if (HTKKFormater.isNullString(ngayHetKyTemp))
            {
                ngayHetKyTemp = "01/01/" + PeriodInfo.Nam;
            }
            // For M and Q the end date stays on the first of its month. A quarter ending in
            // 09/2019 gives 01/09/2019 and fails, while one ending in 12/2019 passes.
            DateTime ngayHetKy = DateTime.ParseExact(ngayHetKyTemp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            //KyHachToan
            if (PeriodInfo.KieuKy == "Y")
            {
                // For yearly periods the end moves to the last day of its month, so 01/12/2019
                // becomes 31/12/2019 and passes with year 2019. With only Nam set, 01/01/2019
                // becomes 31/01/2019 and fails; callers separately accept nam == 2019.
                DateTime dtTemp = new DateTime(ngayHetKy.Year, ngayHetKy.Month, 1);
                dtTemp = dtTemp.AddMonths(1);
                ngayHetKy = dtTemp.AddDays(-1);
                if (dtPeriod.Year >= dtMoc.Year && ngayHetKy >= dtMoc)
                    return true;
            }
            else if (PeriodInfo.KieuKy == "M")// Thang
            {
                // A month qualifies only if it starts on or after the cut-off, and the period end
                // is on or after the cut-off.
                if (dtPeriod >= dtMoc && ngayHetKy >= dtMoc)
                    return true;
            }
            else if (PeriodInfo.KieuKy == "Q") // Quy
            {
                // A quarter qualifies when it ends on or after the cut-off date.
                if (ngayHetKy >= dtMoc)
                    return true;
            }
            else // Phat sinh
            {
                // Any other KieuKy is judged by the start date alone, against the same cut-off.
                if (dtPeriod >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                    return true;
            }
            return result;
        }

        /**
         * @title: LayThemThongTinTinhHuyen_PL
         * @since: 31/01/2019
         **/
        public void LayThemThongTinTinhHuyen_PL(SheetView sView, int iRow)
        {
            // Passes the code in AH of a 1-based row, with dots removed, and the text in AK to
            // ThayDoiTinhTheoCQTDangBang2, together with columns AN, AO, AP and AQ. Nothing
            // happens when AH is empty or "0". Errors are logged and swallowed.
            try
            {
                int ct_AH = HTKKFile.ColumnLettersToIndex("AH");
                int ct_AK = HTKKFile.ColumnLettersToIndex("AK");
                int ct_AN = HTKKFile.ColumnLettersToIndex("AN");
                int ct_AO = HTKKFile.ColumnLettersToIndex("AO");
                int ct_AP = HTKKFile.ColumnLettersToIndex("AP");
                int ct_AQ = HTKKFile.ColumnLettersToIndex("AQ");

                // Text, not Value, is read, so the code arrives as displayed, with any separator
                // dots; those are removed before use, e.g. 1.234 becomes 1234.
                string MST_HUYEN = sView.Cells[iRow - 1, ct_AH - 1].Text;
                string M_CQT = sView.Cells[iRow - 1, ct_AK - 1].Text;

                if (!string.IsNullOrEmpty(MST_HUYEN) && MST_HUYEN != "0")
                {
                    MST_HUYEN = MST_HUYEN.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(MST_HUYEN, M_CQT, sView, ct_AN, ct_AO, ct_AP, ct_AQ, iRow, true);
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        public void LayThemThongTinCQTChiCuc(SheetView sView, int iRow)
        {
            try
            {
                // The variable names do not match their columns: ct_P is AH, ct_S is AK and ct_AK
                // is AJ.
                int ct_P = HTKKFile.ColumnLettersToIndex("AH");
                int ct_S = HTKKFile.ColumnLettersToIndex("AK");
                int ct_AK = HTKKFile.ColumnLettersToIndex("AJ");

                // The AH code of the 1-based row, without dots, is passed with columns AJ and AK
                // to GetCQTChiCucTuCQTCuc. An empty or "0" code skips the call.
                string MST_HUYEN = sView.Cells[iRow - 1, ct_P - 1].Text;
                if (!string.IsNullOrEmpty(MST_HUYEN) && MST_HUYEN != "0")
                {
                    MST_HUYEN = MST_HUYEN.Replace(".", "");
                    GeneralFunctions.GetCQTChiCucTuCQTCuc(MST_HUYEN, sView, ct_AK, ct_S, iRow);
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /**
        * Function xử lý tính tổng ở cột 6a và 6b sheet PL.03-1/TĐ-TT
        * @since 12/2019
        * @param  sView SheetView
        * @param sInfo HTKKCMCSheetInfo
        * @return void
        */
        public void TinhTongCot6a6b(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Adds up columns AC and AD over every data row of every table on the given sheet. The
            // sums go to the static cells with paths tongCong_SoKK and tongCong_ChenhLech. There
            // is no try block, so a non-numeric cell or a missing static cell throws to the
            // caller; both callers here catch and log it.
            double total_R = 0, total_U = 0;
            int colR_CalSum = HTKKFile.ColumnLettersToIndex("AC");
            int colU_CalSum = HTKKFile.ColumnLettersToIndex("AD");
            foreach (HTKKCMCTableInfo tInfo in sInfo.Tables)
            {
                int range_row_from = tInfo.Location.DataLocationTemplateRowStart;
                for (int ii = 0; ii < tInfo.RowsValues.Count; ii++)
                {
                    total_R += Convert.ToDouble(sView.Cells[range_row_from + ii - 1, colR_CalSum - 1].Value);
                    total_U += Convert.ToDouble(sView.Cells[range_row_from + ii - 1, colU_CalSum - 1].Value);
                }
            }
            string pathTongCt6a = "PL_03_1_TD_TAIN/tongCong_SoKK";
            string pathTongCt6b = "PL_03_1_TD_TAIN/tongCong_ChenhLech";
            // FirstOrDefault gives null when a path is missing, and the write below would then
            // throw.
            HTKKCMCCellInfo tongCt6a = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathTongCt6a);
            HTKKCMCCellInfo tongCt6b = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathTongCt6b);
            sView.Cells[tongCt6a.CellTemplate.RowIndex - 1, tongCt6a.CellTemplate.ColIndex - 1].Value = total_R;
            sView.Cells[tongCt6b.CellTemplate.RowIndex - 1, tongCt6b.CellTemplate.ColIndex - 1].Value = total_U;
        }

    }
}
