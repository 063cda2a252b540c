/*
 * Fills, recalculates and validates a two-sheet resource-tax form held in FarPoint spreadsheet
 * views. Sheet 0 is the main form and sheet 1 holds repeating tables. A period-based test
 * (isGetDmMoi) picks the catalogue format. Newer periods read a serialized item list, and older
 * ones read "Cell" elements whose Value attribute is split on "###". That catalogue supplies the
 * resource name, code and rate for the main sheet. On sheet 1, edit handlers recompute per-row
 * amounts from percentage rates, per-table rate sums and a grand total, and refill tax-office and
 * province/district columns from the code in column AH. Validation marks bad cells and sheet tabs
 * pink; the XML helpers reset table rows to defaults or write a value before export.
 */
using System;
using System.Collections.Generic;
using HTKKDanhmuc;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using FarPoint.Win;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public class TdTain03Nckt202
    {
        /// <summary>
        /// Cell id of the total cell on the main sheet, kept as text and parsed on each use through
        /// CellId_Tong.
        /// </summary>
        private string cellId_Tong = "V_46";

        /// <summary>
        /// Parsed form of cellId_Tong; like every ArrayCellId result in this class, element 0 is
        /// the zero-based column and element 1 the zero-based row, as the Cells[row, col] lookups
        /// show.
        /// </summary>
        int[] CellId_Tong
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Tong);
            }
        }

        #region AutoBindData

        /// <summary>
        /// Runs when the main sheet is bound: if the code cell Z24 is empty it seeds name, code and
        /// rate, otherwise it only refreshes the name shown in H24 from the stored code.
        /// </summary>
        public void AutoBindData_0(SheetView sView
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // F25 receives the rate, H24 holds the resource name and Z24 holds the catalogue
                // code; the bracket order [1], [0] turns each id into Cells[row, col].
                int[] CellId_25 = GeneralFunctions.ArrayCellId("F_25");
                int[] cellIdLoaiTaiNguyen = GeneralFunctions.ArrayCellId("H_24");
                int[] cellIdMaLoaiTaiNguyen = GeneralFunctions.ArrayCellId("Z_24");

                string maLoaiTN = ConvertHelpers.ConvertToString(sView.Cells[cellIdMaLoaiTaiNguyen[1], cellIdMaLoaiTaiNguyen[0]].Value);
                string tenLoaiTN = ConvertHelpers.ConvertToString(sView.Cells[cellIdLoaiTaiNguyen[1], cellIdLoaiTaiNguyen[0]].Value);
                // An empty code means no resource has been chosen yet, so the defaults below are
                // written; any existing code is kept and only its name is looked up again.
                if (string.IsNullOrEmpty(maLoaiTN))
                {
                    DateTime dtPeriod;
                    string kieuKy = "";
                    int thang = 0;
                    // Converts the period into its first month: month kind uses the month as is,
                    // quarter 3 gives 3*3-2 = 7, year uses 12; any other kind leaves 0, and the
                    // DateTime constructor then throws into the catch below.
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
                    dtPeriod = new DateTime(nam, thang, 1);
                    // Both branches write the same name and rate, but the code differs: "V5" for
                    // periods on the new catalogue and "0702" for the old one.
                    if (isGetDmMoi(dtPeriod, PeriodInfo))
                    {
                        sView.Cells[cellIdLoaiTaiNguyen[1], cellIdLoaiTaiNguyen[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[cellIdMaLoaiTaiNguyen[1], cellIdMaLoaiTaiNguyen[0]].Value = "V5";
                        sView.Cells[CellId_25[1], CellId_25[0]].Value = this.GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                    else
                    {
                        sView.Cells[cellIdLoaiTaiNguyen[1], cellIdLoaiTaiNguyen[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[cellIdMaLoaiTaiNguyen[1], cellIdMaLoaiTaiNguyen[0]].Value = "0702";
                        sView.Cells[CellId_25[1], CellId_25[0]].Value = this.GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                }
                else
                {
                    // The name comes from GetDMTaiNguyen, so a code missing from that dictionary
                    // (for example "0702" when the new catalogue applies, where only "V5" is
                    // loaded) writes an empty string into H24.
                    sView.Cells[cellIdLoaiTaiNguyen[1], cellIdLoaiTaiNguyen[0]].Value = this.GetTenTaiNguyenByMaLoaiTN(PeriodInfo, maLoaiTN);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a malformed period leaves the sheet as it was without
                // stopping the binding.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs when sheet 1 is bound: for every data row of every table on that sheet it refills
        /// tax-office and province/district columns, then re-links child rows.
        /// </summary>
        public void AutoBindData_1(SheetView sView
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                for (int k = 0; k < sInfo.Tables.Count; k++)
                {
                    HTKKCMCTableInfo tableInfo = sInfo.Tables[k];
                    // DataLocationTemplateRowStart is 1-based, which is why the helpers below
                    // subtract 1 before touching Cells.
                    int rowIndex = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // This call runs first because it is handed column AK, which
                        // LayThemThongTinTinhHuyen_PL then reads as the sub-office code.
                        LayThemThongTinCQTChiCuc(sView, rowIndex + i);
                        LayThemThongTinTinhHuyen_PL(sView, rowIndex + i);

                        // Two column pairs are re-linked per row, C with AR and H with AS; the
                        // same pairs are used in CellChange_1 and FinishImportXML, so they must be
                        // changed together.
                        GeneralFunctions.SetLaiDongCon(sView, sInfo, k, rowIndex + i, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);

                        GeneralFunctions.SetLaiDongCon(sView, sInfo, k, rowIndex + i, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region UpdateFormula_0
        /// <summary>
        /// Edit-time handler for the main sheet that keeps the rate in F25 in step with the
        /// resource name typed into H24.
        /// </summary>
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow, long iCol)
        {
            try
            {
                int[] CellId_25 = GeneralFunctions.ArrayCellId("F_25");
                int[] CellId_TaiNguyen = GeneralFunctions.ArrayCellId("H_24");
                int colActive = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowActive = winFpSpread.ActiveSheet.ActiveRowIndex;
                // The rate is refreshed only while the active cell is the resource-name cell H24.
                // An empty cell is read as an empty string.
                if (colActive == CellId_TaiNguyen[0] & rowActive == CellId_TaiNguyen[1])
                {
                    string strLoaiTN = ConvertHelpers.ConvertToString(winFpSpread.Sheets[0].Cells[CellId_TaiNguyen[1], CellId_TaiNguyen[0]].Value);
                    // An unknown or empty name yields an empty string from GetThueSuatByLoaiTN, so
                    // F25 is cleared rather than left with a stale rate.
                    winFpSpread.Sheets[0].Cells[CellId_25[1], CellId_25[0]].Value = this.GetThueSuatByLoaiTN(PeriodInfo, strLoaiTN);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }  
        #endregion

        #region UpdateFormula_1
        /// <summary>
        /// Post-edit handler for the main sheet; iRow and iCol arrive 1-based and are converted to
        /// zero-based ids before comparison.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow, long iCol)
        {
            try
            {
                string formula = string.Format("ROUND(I{0}*K{0}*$E$25/100,0)", iRow);
                // Example: an edit in I30 arrives as iCol 9, iRow 30 and becomes {8, 29}, which
                // matches ArrayCellId("I_30").
                int[] cellChangeId = new int[2] { (int)iCol - 1, (int)iRow - 1 };
                List<int[]> cellCheckId = new List<int[]>() { GeneralFunctions.ArrayCellId("H_24"), GeneralFunctions.ArrayCellId("I_" + iRow)
                                                            , GeneralFunctions.ArrayCellId("K_" + iRow)};
                
                XuLyCellChange(winFpSpread.Sheets[0], cellChangeId, cellCheckId[0], cellCheckId[1], cellCheckId[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Post-edit handler for sheet 1 tables: column U edits refresh amounts and the grand
        /// total, column R edits refresh one amount and the table's rate sum, and some columns also
        /// refresh office data and child rows.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow, long iCol)
        {
            try
            {
                // Header static cell 5 of each table is the amount that is split by percentage; an
                // edit on its row starts a full recalculation of that table.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double tongThue = 0;
                    bool isValueChange = false;
                    int currentTableIndex = -1;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        // The loop always runs to the end, because the grand total must include
                        // every table, not just the edited one.
                        if (iRow == table.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            currentTableIndex = i;
                            isValueChange = true;
                        }

                        // The header value comes from the table model, not the grid, and "." is
                        // removed as a thousands separator, so "1.000.000" is read as 1000000.
                        tongThue += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    if (isValueChange)
                    {
                        // The grand total cell is found by its XML path; if no static cell has
                        // that path, cell_sum is null and the exception ends in the catch and is
                        // logged.
                        HTKKCMCCellInfo cell_sum = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"); });
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cell_sum.CellTemplate.RowIndex - 1, cell_sum.CellTemplate.ColIndex - 1].Value = tongThue;

                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[currentTableIndex];
                        // End row of the table: the next table's start row minus 1 when one
                        // follows, otherwise start plus row count; the loop below stops before
                        // this value.
                        int numOfRows = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > currentTableIndex
                                            ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[currentTableIndex + 1].Location.DataLocationTemplateRowStart - 1
                                            : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[currentTableIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[currentTableIndex].RowsValues.Count;

                        for (int i = table.Location.DataLocationTemplateRowStart; i < numOfRows; i++)
                        {
                            // The rate is read as displayed text with "," turned into ".", so
                            // "25,5" converts to 25.5.
                            double tyLe = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double luongTTinh = ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                            // Amount = header amount × rate / 100; with 1000000 and 25.5 this
                            // writes 255000 into column U.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = luongTTinh * (tyLe / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Rate edit: every table is checked, but only the one whose row range holds
                    // iRow is recalculated.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        double tongTyLe = 0;
                        int stableIndex = -1;
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        // count is start row plus row count; the range test includes count itself,
                        // while the inner loop stops before it.
                        int count = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].Location.DataLocationTemplateRowStart +
                           ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].RowsValues.Count;
                        if (iRow >= ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].Location.DataLocationTemplateRowStart && iRow <= count)
                        {
                            for (int j = table.Location.DataLocationTemplateRowStart; j < count; j++)
                            {
                                double tyLe = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[j - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                                double luongTTinh = ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                                // Every row's rate is summed, so the total reflects the whole
                                // table even though only the edited row's amount is rewritten.
                                tongTyLe += tyLe;
                                if (iRow == j)
                                {
                                    stableIndex = i;
                                    winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = luongTTinh * (tyLe / 100);
                                }
                            }

                            // The rate sum goes into column R on the row of header static cell 4;
                            // for rates 40 and 60 it writes 100, the value checkPL3_1 later
                            // requires.
                            if (stableIndex > -1)
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[stableIndex].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = tongTyLe;
                        }
                    }
                }
                #region lấy thông tin CQT,CC PL
                // This part runs after either branch, so an edit in P or AJ refreshes office and
                // province data on sheet 1 whatever else happened above.
                int cot_tinh_thanh = HTKKFile.ColumnLettersToIndex("P");
                int cot_huyen_pl = HTKKFile.ColumnLettersToIndex("AJ");
                if (iCol == cot_tinh_thanh || iCol == cot_huyen_pl)
                {
                    LayThemThongTinCQTChiCuc(winFpSpread.Sheets[1], (int)iRow);
                    LayThemThongTinTinhHuyen_PL(winFpSpread.Sheets[1], (int)iRow);
                }
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sViewPL = winFpSpread.Sheets[1];
                // After an edit in C, H or P, the whole table holding the row is re-linked;
                // passing -1 as the row appears to ask SetLaiDongCon for all rows of that table
                // rather than one.
                if (iCol == HTKKFile.ColumnLettersToIndex("C") || iCol == HTKKFile.ColumnLettersToIndex("H") || iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    int indexOfTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(sViewPL, sInfo, indexOfTable, -1, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);

                    GeneralFunctions.SetLaiDongCon(sViewPL, sInfo, indexOfTable, -1, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                } 
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region UpdateFormula
        
        /// <summary>
        /// Recomputes only the grand total from the header amounts of all tables on the active
        /// sheet, without touching per-row amounts.
        /// </summary>
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double tongThue = 0;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                    tongThue += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // Same lookup by path as in CellChange_1; if the path is missing, the null cell
                // ends in the catch and the total is not written.
                HTKKCMCCellInfo cell_sum = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"); });
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cell_sum.CellTemplate.RowIndex - 1, cell_sum.CellTemplate.ColIndex - 1].Value = tongThue;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the amount formula into column O of the changed row when the changed cell equals
        /// any of the three given ids; ids are zero-based {column, row}.
        /// </summary>
        private void XuLyCellChange(SheetView sView, int[] cellChangeID, int[] ct22, int[] ct25, int[] ct26)
        {
            try
            {
                // The row number is turned back to 1-based for the formula text: changed row index
                // 29 gives "ROUND(I30*K30*$F$25/100,0)", rounded to whole units.
                string formula = string.Format("ROUND(I{0}*K{0}*$F$25/100,0)", (cellChangeID[1] + 1).ToString());
                int colIndex = HTKKFile.ColumnLettersToIndex("O") - 1;
                // All three matches write the same formula, so matching any one of them is enough;
                // other cells leave column O unchanged.
                if (ct22[0] == cellChangeID[0] && ct22[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], colIndex].Formula = formula;
                }
                else if (ct25[0] == cellChangeID[0] && ct25[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], colIndex].Formula = formula; 
                }
                else if (ct26[0] == cellChangeID[0] && ct26[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], colIndex].Formula = formula;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Tự xác định thuế suất
        /// <summary>
        /// Dựa vào Tên Loại Tài Nguyên ==> Đi tìm Thuế Suất
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="loaiTN"></param>
        /// <returns></returns>
        public string GetThueSuatByLoaiTN(HTKKPeriodInfo PeriodInfo, string loaiTN)
        {
            // Works out the period's first month as in AutoBindData_0, picks the catalogue file,
            // then searches it; any failure, such as a missing file, is logged and returns an
            // empty string.
            try
            {
                Dictionary<string, string> DicThueSuat = new Dictionary<string, string>();
                DateTime dtPeriod;
                string kieuKy = "";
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

                dtPeriod = new DateTime(nam, thang, 1);
                string fileCatalogue = "";
                // Yearly periods for four listed years swap one catalogue file name segment for
                // its QTTN form; if the returned path lacks that segment, Replace leaves it
                // unchanged.
                if (PeriodInfo.KieuKy == "Y")
                {
                    var yearsNeedBindWithMaxValue = PeriodInfo.Nam;

                    if (yearsNeedBindWithMaxValue.Equals("2008"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                    }
                    else if (yearsNeedBindWithMaxValue.Equals("2010"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                    }
                    else if (yearsNeedBindWithMaxValue.Equals("2014"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                    }
                    else if (yearsNeedBindWithMaxValue.Equals("2016"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                    }
                    else
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                    }
                }
                else
                {
                    fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                }

                // The new catalogue is a serialized list; the old one is an XML file of Cell
                // elements, so the parsing below splits on this test.
                if (isGetDmMoi(dtPeriod, PeriodInfo))
                {
                    HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();
                    string data = File.ReadAllText(fileCatalogue);
                    HTKKDanhmuc.danhmuc dm2 = ser.Deserialize<HTKKDanhmuc.danhmuc>(data);
                    if (dm2 != null && dm2.items.Count > 0)
                    {
                        List<CatalogItem> items = dm2.items;
                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem item = items[i];
                            // In this branch the name argument is not consulted: the rate of the
                            // first item whose code is "V5" is returned.
                            var inputContent = new String[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                            string Id = inputContent[0];
                            string Ma = inputContent[1];
                            string ThueSuat = inputContent[4];
                            if (Ma.Equals("V5"))
                            {                                
                                return ThueSuat;
                            }                                                   
                        }
                    }
                }
                else
                {
                        XmlDocument doc = new XmlDocument();
                        // With XmlResolver set to null, external references in the catalogue file
                        // are not fetched while loading.
                        doc.XmlResolver = null;
                        doc.Load(fileCatalogue);
                        XmlNodeList xmlNodeList = doc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in xmlNodeList)
                        {
                            // Each Value is split on "###": field 2 is the resource name and field
                            // 4 the rate; a Cell without a Value attribute throws and ends in the
                            // catch.
                            var valueAttribute = node.Attributes["Value"].Value;
                            var inputContent = Regex.Split(valueAttribute, "###");
                            string ThueSuat = inputContent[4];
                            string TenTaiNguyen = inputContent[2];
                            // Names must match exactly, case and spacing included, and the first
                            // match wins.
                            if (TenTaiNguyen.Equals(loaiTN)) return ThueSuat;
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
        #endregion


        #region Tự lấy Mã Số Loại Tài Nguyên

        /// <summary>
        /// Looks the code up in the catalogue dictionary for the period; an unknown code, or a null
        /// dictionary after a catalogue error, ends in an empty string.
        /// </summary>
        public string GetTenTaiNguyenByMaLoaiTN(HTKKPeriodInfo PeriodInfo, string maLoaiTN)
        {
            try
            {
                // If GetDMTaiNguyen failed it returns null, and the foreach below then throws and
                // is caught, so the caller still gets an empty string.
                Dictionary<string, string> DicTenTaiNguyen = GetDMTaiNguyen(PeriodInfo);
                foreach (string key in DicTenTaiNguyen.Keys)
                {
                    if (key.Equals(maLoaiTN))
                    {
                        return DicTenTaiNguyen[key];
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

        #endregion

        #region CheckValidate
        /// <summary>
        /// Runs the main-sheet checks, then the sheet 1 checks only if that sheet exists and is
        /// visible; it returns true whenever no exception escapes, so results show only as cell and
        /// tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread
           , HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung
           , HTKKPeriodInfo PeriodInfo
           , HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {

                // The main check also receives sheet 1 because it reads whether that sheet is
                // visible.
                this.checkTKChinh(winFpSpread.Sheets[0], winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

                if (winFpSpread.Sheets[1] != null && winFpSpread.Sheets[1].Visible)
                    this.checkPL3_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks each data row of the main sheet's first table and colours cells and tab 0; the
        /// warning level starts from levelWarning[0].
        /// </summary>
        private void checkTKChinh(SheetView sView
            , SheetView sViewPL
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int flagTK = 0;
                // TryGetValue leaves 0 when key 0 is missing, so the tab turns white unless a
                // check sets the level to 2.
                levelWarning.TryGetValue(0, out flagTK);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                // The template row start is 1-based, so 1 is subtracted to address Cells directly.
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;

                int colIndexC = HTKKFormater.GetColunmIndexByColumName("C");
                int colIndexF = HTKKFormater.GetColunmIndexByColumName("F");
                int colIndexI = HTKKFormater.GetColunmIndexByColumName("I");
                int colIndexK = HTKKFormater.GetColunmIndexByColumName("K");
                int colIndexV = HTKKFormater.GetColunmIndexByColumName("V");
                string[] inputParams = new string[5];
                List<string> listWhyBgYellow = new List<string>();
                List<string> listWhyBgPink = new List<string>();
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    inputParams[0] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colIndexC].Value);//Tên tài nguyên
                    inputParams[1] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colIndexF].Value);//Mã số Loại Tnguyên
                    inputParams[2] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colIndexI].Value);//Thuế suất
                    inputParams[3] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colIndexK].Value);//Sản lượng
                    inputParams[4] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colIndexV].Value);//Phải nộp

                    // Rows that HaveToValidateRow rejects have any earlier marks removed from all
                    // five columns rather than being checked.
                    bool ruleValRow = GeneralFunctions.HaveToValidateRow(rowInfo, inputParams);

                    if (!ruleValRow)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, colIndexC, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, colIndexF, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, colIndexI, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, colIndexK, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, colIndexV, false);
                    }
                    else
                    {
                        //C: Tên tài nguyên
                        if (string.IsNullOrEmpty(inputParams[0]))
                        {
                            // An empty name (column C) is marked pink with the message text read
                            // from cell E15.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colIndexC, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                            flagTK = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStart + i, colIndexC, false);

                        //F: Mã số Loại Tnguyên
                        if (!ValidateBase.CheckMaSoThue(inputParams[1]) && !string.IsNullOrEmpty(inputParams[1]))
                        {
                            // A code in column F is checked only when present; CheckMaSoThue
                            // failure marks it pink with the text from E13.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colIndexF, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                            flagTK = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStart + i, colIndexF, false);
                    }
                }

                // With sheet 1 hidden, the total cell's mark is cleared and a level of 1 is
                // lowered to 0, while level 2 is kept.
                if (!sViewPL.Visible)
                {
                    HTKKFile.RemoveValidate(sView, CellId_Tong[1], CellId_Tong[0], false);
                    if (flagTK == 1)
                        flagTK = 0;
                }
                // Level 2 colours tab 0 pink, level 1 yellow and anything else white.
                if (flagTK == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (flagTK == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Checks every table on sheet 1: rows, the rate sum per table and the header fields,
        /// colouring cells and tab 1; the level starts from levelWarning[1].
        /// </summary>
        private void checkPL3_1(SheetView sView
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int flagPL = 0;
                levelWarning.TryGetValue(1, out flagPL);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCTableInfo> listTableInfo = sInfo.Tables;
                if (listTableInfo.Count > 0)
                {
                    HTKKCMCStaticOfTable locStatic_0 = listTableInfo[0].Header;
                    // Header positions 0, 3, 6 and 7 always take the first table's template
                    // defaults; only positions 1, 2, 4 and 5 are read from the grid for each
                    // table.
                    string[] inputHeaderParams = new string[8];
                    string _staticDefaultValue_A = listTableInfo[0].Header.StaticCells[0].DefaultValue;
                    string _staticDefaultValue_D = listTableInfo[0].Header.StaticCells[3].DefaultValue;
                    string _staticDefaultValue_G = listTableInfo[0].Header.StaticCells[6].DefaultValue;
                    string _staticDefaultValue_H = listTableInfo[0].Header.StaticCells[7].DefaultValue;
                    inputHeaderParams[0] = _staticDefaultValue_A;
                    inputHeaderParams[3] = _staticDefaultValue_D;
                    inputHeaderParams[6] = _staticDefaultValue_G;
                    inputHeaderParams[7] = _staticDefaultValue_H;

                    // Row positions 0 and 7 take template defaults, and position 6 is set from
                    // defaults here but overwritten from the grid for each row.
                    string[] inputRowsParams = new string[8];
                    string _rowDefaultValue_A = listTableInfo[0].RowsInfo.Cells[0].DefaultValue;
                    string _rowDefaultValue_G = listTableInfo[0].RowsInfo.Cells[6].DefaultValue;
                    string _rowDefaultValue_H = listTableInfo[0].RowsInfo.Cells[7].DefaultValue;
                    inputRowsParams[0] = _rowDefaultValue_A;
                    inputRowsParams[6] = _rowDefaultValue_G;
                    inputRowsParams[7] = _rowDefaultValue_H;

                    HTKKCMCStaticOfTable locStatic = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo RowInfo = new HTKKCMCRowInfo();
                    int rowStart = 0;
                    for (int j = 0; j < listTableInfo.Count; j++)
                    {
                        locStatic = listTableInfo[j].Header;
                        RowInfo = listTableInfo[j].RowsInfo;
                        rowStart = listTableInfo[j].Location.DataLocationTemplateRowStart - 1;

                        // Header static cells 1, 2, 4 and 5 are read from the grid; 5 is the
                        // amount later required to be non-zero.
                        inputHeaderParams[1] = ConvertHelpers.ConvertToString(sView.Cells[locStatic.StaticCells[1].CellTemplate.RowIndex - 1, locStatic.StaticCells[1].CellTemplate.ColIndex - 1].Value);//Tên Công ty
                        inputHeaderParams[2] = ConvertHelpers.ConvertToString(sView.Cells[locStatic.StaticCells[2].CellTemplate.RowIndex - 1, locStatic.StaticCells[2].CellTemplate.ColIndex - 1].Value);//Mã số Công ty
                        inputHeaderParams[4] = ConvertHelpers.ConvertToString(sView.Cells[locStatic.StaticCells[4].CellTemplate.RowIndex - 1, locStatic.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        inputHeaderParams[5] = ConvertHelpers.ConvertToString(sView.Cells[locStatic.StaticCells[5].CellTemplate.RowIndex - 1, locStatic.StaticCells[5].CellTemplate.ColIndex - 1].Value);//Tổng số thuế phải nộp

                        // The first table's header template is used for every table's header
                        // decision.
                        bool validHeader = GeneralFunctions.HaveToValidateHeaderRow(locStatic_0, inputHeaderParams);

                        bool haveRowToValidate = false;
                        decimal sumTyLe = 0;
                        // Rates for the 100 % rule are summed only over rows that reach the checks
                        // below.
                        for (int k = 0; k < listTableInfo[j].RowsValues.Count; k++)
                        {
                            inputRowsParams[1] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, RowInfo.Cells[1].CellTemplate.ColIndex - 1].Value);
                            inputRowsParams[2] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, RowInfo.Cells[2].CellTemplate.ColIndex - 1].Value);
                            inputRowsParams[3] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, RowInfo.Cells[3].CellTemplate.ColIndex - 1].Value);
                            inputRowsParams[4] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, RowInfo.Cells[4].CellTemplate.ColIndex - 1].Value);
                            inputRowsParams[5] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, RowInfo.Cells[5].CellTemplate.ColIndex - 1].Value);
                            inputRowsParams[6] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, RowInfo.Cells[6].CellTemplate.ColIndex - 1].Value);

                            // Hidden rows are never treated as filled, whatever they contain.
                            bool ma = sView.Cells[rowStart + k, RowInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            bool ruleValRow = GeneralFunctions.HaveToValidateRow(RowInfo, inputRowsParams);
                            // When a row is not to be validated its marks are cleared; if the
                            // header is to be validated the row is still checked below, otherwise
                            // it is skipped.
                            if (ruleValRow & ma)
                            {
                                haveRowToValidate = true;
                            }
                            else
                            {
                                if (validHeader)
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidateBackGround(sView, rowStart + k, RowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidateBackGround(sView, rowStart + k, RowInfo.Cells[5].CellTemplate.ColIndex - 1);

                                    continue;
                                }
                            }


                            // The row code is optional: it is checked only when given, and its
                            // mark is cleared when empty.
                            if (!string.IsNullOrEmpty(inputRowsParams[2]))
                            {
                                //Kiểm tra mã số nhà cung cấp
                                if (!ValidateBase.CheckMaSoThue(inputRowsParams[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, RowInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    flagPL = 2;

                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                            }

                            //3/ Loại Tài Nguyên                            
                            if (string.IsNullOrEmpty(inputRowsParams[3]))
                            {
                                // The resource type (row cell 3) is required; when empty it is
                                // marked with the E15 message.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, RowInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                flagPL = 2;

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                            }

                            //tổng tỷ lệ
                            sumTyLe += (decimal)ConvertHelpers.ConvertToDouble(inputRowsParams[4]);

                            //5/ Giá tính thuế
                            if (ConvertHelpers.ConvertToDouble(inputRowsParams[5]) == 0)
                            {
                                // Row cell 4, the rate, has just been added to the sum, converted
                                // to decimal, so 33.3 + 33.3 + 33.4 compares exactly to 100; here
                                // a price (row cell 5) of zero or unparsable text is marked pink.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, RowInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                flagPL = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + k, RowInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                        }//end for RowValues
                        #region MyRegion
                        // With no filled row and no header to validate, the table counts as unused
                        // and its header marks are cleared instead of being checked.
                        if (!haveRowToValidate & !validHeader)
                        {

                                HTKKFile.RemoveValidate(sView, locStatic.StaticCells[1].CellTemplate.RowIndex - 1, locStatic.StaticCells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, locStatic.StaticCells[2].CellTemplate.RowIndex - 1, locStatic.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, locStatic.StaticCells[5].CellTemplate.RowIndex - 1, locStatic.StaticCells[5].CellTemplate.ColIndex - 1, false);

                        }
                        else
                        {
                            // Any sum other than 100 marks the rate cell of every row, including
                            // skipped ones; rates 30 and 60 give 90 and flag them all with the E20
                            // message.
                            if (sumTyLe != 100)
                            {
                                for (int k = 0; k < listTableInfo[j].RowsValues.Count; k++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, RowInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                    flagPL = 2;
                                }
                            }
                            else
                            {
                                for (int k = 0; k < listTableInfo[j].RowsValues.Count; k++)
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + k, RowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                }
                            }

                            //Tên Công ty
                            if (string.IsNullOrEmpty(inputHeaderParams[1]))
                            {
                                // The header company name is required and is marked with the E15
                                // message when empty.
                                HTKKFile.SetNodeBackGroundPink(sView, locStatic.StaticCells[1].CellTemplate.RowIndex - 1, locStatic.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                flagPL = 2;

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, locStatic.StaticCells[1].CellTemplate.RowIndex - 1, locStatic.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            }

                            //2/Mã số Công ty
                            if (!string.IsNullOrEmpty(inputHeaderParams[2]))
                            {
                                // The header code is optional and is checked with CheckMaSoThue
                                // only when present.
                                if (!ValidateBase.CheckMaSoThue(inputHeaderParams[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, locStatic.StaticCells[2].CellTemplate.RowIndex - 1, locStatic.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    flagPL = 2;

                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, locStatic.StaticCells[2].CellTemplate.RowIndex - 1, locStatic.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, locStatic.StaticCells[2].CellTemplate.RowIndex - 1, locStatic.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }                            

                            //5/Tổng số thuế phải nộp
                            if (ConvertHelpers.ConvertToDouble(inputHeaderParams[5]) == 0 )
                            {
                                // A header amount of zero or unparsable text is marked pink with
                                // the E13 message text.
                                HTKKFile.SetNodeBackGroundPink(sView, locStatic.StaticCells[5].CellTemplate.RowIndex - 1, locStatic.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                flagPL = 2;

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, locStatic.StaticCells[5].CellTemplate.RowIndex - 1, locStatic.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            }
                        }
                        #endregion

                    }//end for listTableInfo
                }
                // Tab 1 is coloured by the final level, as tab 0 is in checkTKChinh.
                if (flagPL == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (flagPL == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        #endregion

        #region "Import XML
        /// <summary>
        /// Resets a table to defaults before import: hides the template and first rows, then
        /// overwrites each matching XML row's cells with their defaults.
        /// </summary>
        public void ResetDefaultTableRowsFromXml(HTKKCMCToKhaiInfo ToKhaiInfo
           , XmlNode xmlSheet)
        {
            try
            {
                // The table is taken by position from sheet info 1, so at least five tables must
                // exist there; the null checks do not cover a shorter list.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                if (sInfo == null) return;

                HTKKCMCTableInfo tableInfo = sInfo.Tables[4];
                if (tableInfo == null) return;

                {
                    // Setting both display flags to "0" hides the template row and the first row
                    // of data.
                    tableInfo.RowsInfo.RowDefaultDisplay = "0";
                    tableInfo.RowsValues[0].RowDisplay = "0";

                    // The first segment of the table path is cut off so the query runs relative to
                    // xmlSheet; "A/B/C" becomes "B/C".
                    XmlNodeList sheets = xmlSheet.SelectNodes(tableInfo.TablePath.Remove(0, tableInfo.TablePath.IndexOf('/') + 1));
                    for (int i = 0; i < sheets.Count; i++)
                    {
                        for (int j = 0; j < tableInfo.RowsInfo.Cells.Count; j++)
                        {
                            HTKKCMCCell cell = tableInfo.RowsInfo.Cells[j];
                            // Cells whose path is missing in a row node are left as they are.
                            XmlNode cellNode = sheets[i].SelectSingleNode(cell.Path);
                            if (cellNode != null)
                                cellNode.InnerText = cell.DefaultValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same reset as ResetDefaultTableRowsFromXml, applied to tables 1 and 4 of sheet info 2 in
        /// that order.
        /// </summary>
        public void ResetTwoTablesDefaultsFromXml(HTKKCMCToKhaiInfo ToKhaiInfo
            , XmlNode xmlSheet)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                if (sInfo == null) return;

                HTKKCMCTableInfo tableInfo = sInfo.Tables[1];
                if (tableInfo != null)
                {
                    {
                        tableInfo.RowsInfo.RowDefaultDisplay = "0";
                        tableInfo.RowsValues[0].RowDisplay = "0";

                        XmlNodeList sheets = xmlSheet.SelectNodes(tableInfo.TablePath.Remove(0, tableInfo.TablePath.IndexOf('/') + 1));
                        for (int i = 0; i < sheets.Count; i++)
                        {
                            for (int j = 0; j < tableInfo.RowsInfo.Cells.Count; j++)
                            {
                                HTKKCMCCell cell = tableInfo.RowsInfo.Cells[j];
                                XmlNode cellNode = sheets[i].SelectSingleNode(cell.Path);
                                if (cellNode != null)
                                    cellNode.InnerText = cell.DefaultValue;
                            }
                        }
                    }
                }

                // Table 4 is reset even when table 1 was null; both indexes must exist in the
                // list.
                HTKKCMCTableInfo tableInfo5 = sInfo.Tables[4];
                if (tableInfo5 != null)
                {
                    {
                        tableInfo5.RowsInfo.RowDefaultDisplay = "0";
                        tableInfo5.RowsValues[0].RowDisplay = "0";

                        XmlNodeList sheets = xmlSheet.SelectNodes(tableInfo5.TablePath.Remove(0, tableInfo5.TablePath.IndexOf('/') + 1));
                        for (int i = 0; i < sheets.Count; i++)
                        {
                            for (int j = 0; j < tableInfo5.RowsInfo.Cells.Count; j++)
                            {
                                HTKKCMCCell cell = tableInfo5.RowsInfo.Cells[j];
                                XmlNode cellNode = sheets[i].SelectSingleNode(cell.Path);
                                if (cellNode != null)
                                    cellNode.InnerText = cell.DefaultValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Hàm Private


        /// <summary>
        /// Builds a code-to-name dictionary of resources for the period from the same catalogue
        /// file choice as GetThueSuatByLoaiTN, returning null on any error.
        /// </summary>
        private Dictionary<string, string> GetDMTaiNguyen(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                Dictionary<string, string> DicTaiNguyenThueSuat = new Dictionary<string, string>();
                DateTime dtPeriod;
                string kieuKy = "";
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

                dtPeriod = new DateTime(nam, thang, 1);
                string fileCatalogue = "";
                if (PeriodInfo.KieuKy == "Y")
                {
                    var yearsNeedBindWithMaxValue = PeriodInfo.Nam;

                    if (yearsNeedBindWithMaxValue.Equals("2008"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                    }
                    else if (yearsNeedBindWithMaxValue.Equals("2010"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                    }
                    else if (yearsNeedBindWithMaxValue.Equals("2014"))
                    {
                    fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                    }
                    else if (yearsNeedBindWithMaxValue.Equals("2016"))
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                    }
                    else
                    {
                        fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                    }
                }
                else
                {
                    fileCatalogue = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                }

                // With the new catalogue only "V5" entries are kept, so the dictionary has at most
                // that one key.
                if (isGetDmMoi(dtPeriod, PeriodInfo))
                {
                    HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();
                    string data = System.IO.File.ReadAllText(fileCatalogue);
                    HTKKDanhmuc.danhmuc dm2 = ser.Deserialize<HTKKDanhmuc.danhmuc>(data);
                    if (dm2 != null && dm2.items.Count > 0)
                    {
                        List<CatalogItem> items = dm2.items;
                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem item = items[i];
                            string[] inputContent = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                            string Id = inputContent[0];
                            string LoaiTN = inputContent[1];
                            string TenTaiNguyen = inputContent[2];
                            if (LoaiTN.Equals("V5"))
                            {         
                                // Dictionary.Add throws on a repeated key; a second "V5" item
                                // therefore ends in the catch and a null result.
                                DicTaiNguyenThueSuat.Add(LoaiTN, TenTaiNguyen);
                            }
                        }
                    }
                }
                else
                {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(fileCatalogue);
                        XmlNodeList xmlNodeList = doc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in xmlNodeList)
                        {
                            // Fields are split on "###": 0 is the id, 1 the code, 2 the name, and
                            // the last field must be "1" for the entry to count.
                            var valueAttribute = node.Attributes["Value"].Value;
                            var inputContent = Regex.Split(valueAttribute, "###");
                            string Id = inputContent[0];
                            string LoaiTN = inputContent[1];
                            string TenTaiNguyen = inputContent[2];
                            if (inputContent[inputContent.Length - 1].Equals("1"))
                            {
                                // && binds tighter than ||: kept are ids from 404 up with a code
                                // starting "07", id 469, or ids below 404 with a code starting
                                // "09"; an id that does not parse is read as 0.
                                if (ConvertHelpers.ConvertToInt(Id, 0) >= 404 && LoaiTN.Substring(0, 2).Equals("07")
                                              || ConvertHelpers.ConvertToInt(Id, 0) == 469
                                              || ConvertHelpers.ConvertToInt(Id, 0) < 404 && LoaiTN.Substring(0, 2).Equals("09"))
                                {
                                    // A code shorter than two characters makes Substring throw,
                                    // and a repeated code makes Add throw; either ends in the
                                    // catch and a null result.
                                    DicTaiNguyenThueSuat.Add(LoaiTN, TenTaiNguyen);
                                }
                            }
                        }
                }
                return DicTaiNguyenThueSuat;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Callers get null rather than an empty dictionary on failure and must allow for
                // it.
                return null;
            }
        }

        #endregion

        #region ExportXML

        /// <summary>
        /// Copies the period's accounting sub-item value into the XML before export, leaving the
        /// node untouched when the value is empty.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo
            , XmlNode xmlNode)
        {
            try
            {
                // "//" searches the whole document that contains xmlNode, not just its subtree,
                // and only the first match is updated.
                XmlNode ctieuNode = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if (ctieuNode != null & !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    ctieuNode.InnerText = PeriodInfo.TieuMucHachToanVal;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Kiểm tra lấy Danh mục mới

        /// <summary>
        /// Decides whether the period uses the new catalogue by comparing the period's start and
        /// end against a fixed cutoff, with one rule for each period kind.
        /// </summary>
        private Boolean isGetDmMoi(DateTime dtPeriod, HTKKPeriodInfo PeriodInfo)
        {
            Boolean gcnMoi = false;
            DateTime tuNgayDmMoi = DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // The end comes from DenThang as month/year, with day 01 added; else from DenNgay;
            // else the first day of the period year.
            string denNgay = PeriodInfo.DenThang;
            if (HTKKFormater.isNullString(denNgay))
            {
                denNgay = PeriodInfo.DenNgay;
            }
            else
            {
                denNgay = "01/" + denNgay;
            }
            if (HTKKFormater.isNullString(denNgay))
            {
                denNgay = "01/01/" + PeriodInfo.Nam;
            }

            DateTime denNgayPeriod = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // For yearly periods the end moves to the last day of its month, so an end in month 12
            // becomes day 31 of that month before comparison.
            if (PeriodInfo.KieuKy == "Y")
            {
                DateTime tempDate = new DateTime(denNgayPeriod.Year, denNgayPeriod.Month, 1);
                tempDate = tempDate.AddMonths(1);
                denNgayPeriod = tempDate.AddDays(-1);
                if (dtPeriod.Year >= tuNgayDmMoi.Year && denNgayPeriod >= tuNgayDmMoi)
                    return true;
            }
            else if (PeriodInfo.KieuKy == "M")
            {
                // Monthly periods pass in any year after the cutoff year, or in the cutoff year
                // from the cutoff month on, with the end not before the cutoff.
                if (dtPeriod.Year > tuNgayDmMoi.Year || (dtPeriod.Year >= tuNgayDmMoi.Year && dtPeriod.Month >= tuNgayDmMoi.Month && denNgayPeriod >= tuNgayDmMoi))
                    return true;
            }
            else if (PeriodInfo.KieuKy == "Q")
            {
                // Quarterly periods need TuNgay; they pass when the range contains the cutoff or
                // starts after it, and a bad TuNgay throws to the caller.
                DateTime tuNgayPeriod = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                if (tuNgayPeriod <= tuNgayDmMoi && denNgayPeriod >= tuNgayDmMoi || tuNgayPeriod > tuNgayDmMoi)
                    return true;
            }
            else //lan dau
            {
                // Other period kinds compare only the period start with the cutoff.
                if (dtPeriod >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                    return true;
            }
            return gcnMoi;

        }



        #endregion

        #region FinishImport

        /// <summary>
        /// After an XML import, refills derived columns on sheet 1 row by row and copies each row
        /// back into the table model.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int ToKhai = 1;
                if (sInfo != null)
                {
                    for (int k = 0; k < sInfo.Tables.Count; k++)
                    {
                        HTKKCMCTableInfo tableInfo = sInfo.Tables[k];
                        int rowIndex = tableInfo.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            // Same per-row order as AutoBindData_1: office data, then
                            // province/district, then child-row linking.
                            LayThemThongTinCQTChiCuc(sViewPL, rowIndex + i);
                            LayThemThongTinTinhHuyen_PL(sViewPL, rowIndex + i);

                            GeneralFunctions.SetLaiDongCon(sViewPL, sInfo, k, rowIndex + i, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);

                            GeneralFunctions.SetLaiDongCon(sViewPL, sInfo, k, rowIndex + i, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                            // Copying back comes last, so the model also holds the columns filled
                            // by the calls above.
                            GeneralFunctions.UpdateFromSViewToSInfo(sViewPL, rowIndex + i, -1, tableInfo.RowsInfo, tableInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region events
        /// <summary>
        /// Fills province and district code/name columns AN to AQ of a 1-based row from the
        /// province code in AH and the sub-office code in AK.
        /// </summary>
        public void LayThemThongTinTinhHuyen_PL(SheetView sView, int iRow)
        {
            try
            {
                int cotCodeTinh = HTKKFile.ColumnLettersToIndex("AH");
                int cotCodeChiCuc = HTKKFile.ColumnLettersToIndex("AK");

                int cotCodeTinhPL = HTKKFile.ColumnLettersToIndex("AN");
                int cotNameTinhPL = HTKKFile.ColumnLettersToIndex("AO");
                int cotCodeHuyenPL = HTKKFile.ColumnLettersToIndex("AP");
                int cotNameHuyenPL = HTKKFile.ColumnLettersToIndex("AQ");

                // Both codes are read as displayed text, not as values.
                string codeTinh = sView.Cells[iRow - 1, cotCodeTinh - 1].Text;
                string codeChiCuc = sView.Cells[iRow - 1, cotCodeChiCuc - 1].Text;

                // An empty province code or "0" means nothing is chosen, and the row is left as it
                // is.
                if (!string.IsNullOrEmpty(codeTinh) && codeTinh != "0")
                {
                    // Dots are removed from the displayed code, so "7.01" is passed on as "701".
                    codeTinh = codeTinh.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(codeTinh, codeChiCuc, sView, cotCodeTinhPL, cotNameTinhPL, cotCodeHuyenPL, cotNameHuyenPL, iRow, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills the sub-office columns AJ and AK of a 1-based row from the province code in AH,
        /// skipping rows where that code is empty or "0".
        /// </summary>
        public void LayThemThongTinCQTChiCuc(SheetView sView, int iRow)
        {
            try
            {
                int cotCodeTinh = HTKKFile.ColumnLettersToIndex("AH");
                int cotCodeChiCuc = HTKKFile.ColumnLettersToIndex("AK");
                int cotCodeChiCucPL = HTKKFile.ColumnLettersToIndex("AJ");

                string codeTinh = sView.Cells[iRow - 1, cotCodeTinh - 1].Text;
                if (!string.IsNullOrEmpty(codeTinh) && codeTinh != "0")
                {
                    codeTinh = codeTinh.Replace(".", "");
                    // Dots are removed first, as in LayThemThongTinTinhHuyen_PL, so both helpers
                    // receive the same province code.
                    GeneralFunctions.GetCQTChiCucTuCQTCuc(codeTinh, sView, cotCodeChiCucPL, cotCodeChiCuc, iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
