/*
 * Drives a two-sheet FarPoint form: the first sheet takes a water-type text in H24, a code in AA24
 * and a rate in E25, and the second sheet holds repeated tables of shares and amounts.
 * AutoBindData_0 and CellEditchange_0 fill E25 through GetThueSuatByLoaiTN, and XuLyCellChange
 * writes a column-O formula that reads $E$25, so the rate cell must be filled before that formula
 * is useful. isGetDmMoi, together with a separate check for the year 2019, decides whether the
 * rate comes from a deserialized catalogue or from a "###"-split XML cell list. The CellChange and
 * UpdateFormula handlers recompute column U and the table totals on the active sheet, and
 * isValidDuLieuTK marks faulty cells pink and colours each tab. The Reset and Export methods
 * rewrite nodes of an XML document, either with table defaults or with a period value.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
namespace TAX.HTKK.Business
{
    public class TdTain03AViewNckt205
    {
        /// <summary>
        /// Fills H24, AA24 and E25 only while H24 is empty, so a value already in the sheet is
        /// never overwritten. Both branches write the same H24 text and look up E25 with that same
        /// text. They differ only in the code written to AA24: "V5" when the new catalogue applies
        /// or the year is 2019, and "0702" otherwise. Any exception, including one from parsing the
        /// period fields, is logged and the cells are left as they were.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Each ArrayCellId result is indexed as [column, row], both zero-based, which is
                // why the Cells indexers below pass element 1 first.
                int[] cellSelect = GeneralFunctions.ArrayCellId("E_25");
                int[] cellLoaiNuoc = GeneralFunctions.ArrayCellId("H_24");
                int[] cellMaNThienNhien = GeneralFunctions.ArrayCellId("AA_24");
                string sLoaiNuoc = ConvertHelpers.ConvertToString(sView.Cells[cellLoaiNuoc[1], cellLoaiNuoc[0]].Value);
                
                // Nothing is written when H24 already holds text.
                if (string.IsNullOrEmpty(sLoaiNuoc))
                {
                    // startMonth stays 0 when KieuKy is not "M", "Q" or "Y". The DateTime
                    // constructor below then throws, and the catch block logs the error.
                    int startMonth = 0;
                    if (PeriodInfo.KieuKy == "M")
                    {
                        startMonth = int.Parse(PeriodInfo.Thang);
                    }
                    else if (PeriodInfo.KieuKy == "Q")
                    {
                        // Maps a quarter to its first month. For example, Quy "3" gives 3*3-2 = 7,
                        // so the period starts in July, and Quy "1" gives January.
                        startMonth = int.Parse(PeriodInfo.Quy) * 3 - 2;
                    }
                    else if (PeriodInfo.KieuKy == "Y")
                    {
                        // A yearly period is dated to December of its year.
                        startMonth = 12;
                    }
                    int iYear = int.Parse(PeriodInfo.Nam);
                    DateTime dt = new DateTime(iYear, startMonth, 1);
                    // The year test makes every 2019 period take the "V5" branch, even when
                    // isGetDmMoi returns false for it.
                    if (isGetDmMoi(dt,PeriodInfo)||iYear == 2019)
                    {
                        sView.Cells[cellLoaiNuoc[1], cellLoaiNuoc[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[cellMaNThienNhien[1], cellMaNThienNhien[0]].Value = "V5";
                        sView.Cells[cellSelect[1], cellSelect[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                    else
                    {
                        sView.Cells[cellLoaiNuoc[1], cellLoaiNuoc[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[cellMaNThienNhien[1], cellMaNThienNhien[0]].Value = "0702";
                        sView.Cells[cellSelect[1], cellSelect[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Adds up the sixth header static cell (StaticCells[5]) of every table on the active sheet
        /// and writes the total into the cell whose path is "PL_03_1_TD_TAIN/tongCong". If no
        /// static cell has that path, Find returns null, and the resulting exception is logged.
        /// </summary>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double reQuyet = 0;
                for (int iSheetTable = 0; iSheetTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iSheetTable++)
                {
                    HTKKCMCTableInfo tempTableinfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iSheetTable];
                    // Dots are removed before conversion because they act as digit-group marks in
                    // the header text. For example, "1.500.000" becomes 1500000.
                    reQuyet = reQuyet + ConvertHelpers.ConvertToDouble(tempTableinfo.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // Update sum on sheet 2
                HTKKCMCCellInfo staticCell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                // CellTemplate row and column indexes are one-based, while the sheet's Cells
                // indexer is zero-based, hence the -1 on both.
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[staticCell.CellTemplate.RowIndex - 1, staticCell.CellTemplate.ColIndex - 1].Value = reQuyet;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Uses the sheet's active cell rather than iRow and iCol to detect an edit of H24. It then
        /// writes the rate for the new H24 text into E25 on sheet 0. When no catalogue entry
        /// matches, E25 receives an empty string.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellSelect = GeneralFunctions.ArrayCellId("E_25");
                int[] cellLoaiNuoc = GeneralFunctions.ArrayCellId("H_24");
                int cellEditIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowEditIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                // ArrayCellId gives [column, row], so element 0 is compared with the column index
                // and element 1 with the row index.
                if ((cellEditIndex == cellLoaiNuoc[0]) & (rowEditIndex == cellLoaiNuoc[1]))
                {
                    string loaiNuoc = ConvertHelpers.ConvertToString(winFpSpread.Sheets[0].Cells[cellLoaiNuoc[1], cellLoaiNuoc[0]].Value);
                    winFpSpread.Sheets[0].Cells[cellSelect[1], cellSelect[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, loaiNuoc);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The order matches ArrayCellId's [column, row] layout, so XuLyCellChange can
                // compare the pairs element by element. For example, an edit at iRow 30, iCol 11
                // gives {10, 29}.
                int[] cellChangeID = new int[2] { (int)iCol - 1, (int)iRow - 1 };
                List<int[]> aCell = new List<int[]> { GeneralFunctions.ArrayCellId("H_24"),
                                                      GeneralFunctions.ArrayCellId("I_" + iRow),
                                                      GeneralFunctions.ArrayCellId("K_" + iRow) };
                XuLyCellChange(winFpSpread.Sheets[0], cellChangeID, aCell[0], aCell[1], aCell[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); throw ex;
            }
        }
        /// <summary>
        /// Handles edits on the active sheet's tables, where iRow and iCol are one-based, like
        /// ColumnLettersToIndex and the DataLocationTemplateRowStart values. A U edit on a table's
        /// header row refreshes the grand total and every U amount of that table. An R edit
        /// refreshes the U amount of the edited row and writes the table's R sum into its header.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // This branch acts only when the edited U cell sits on the row of some table's
                // StaticCells[5]. The sum still covers the header values of all tables.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    // Update sum on sheet 2
                    double sum = 0;
                    bool findRow = false;
                    int idxSheet = -1;
                    HTKKCMCTableInfo tempTableinfo;
                    for (int iSheetTable = 0; iSheetTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iSheetTable++)
                    {
                        tempTableinfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iSheetTable];
                        // When several tables share that row, idxSheet keeps the last one matched.
                        if (iRow == tempTableinfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            idxSheet = iSheetTable;
                            findRow = true;
                        }
                        sum += ConvertHelpers.ConvertToDouble(tempTableinfo.Header.StaticCells[5].Value.Replace(".", ""));

                    }
                    if (findRow)
                    {
                        HTKKCMCCellInfo staticCell = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[staticCell.CellTemplate.RowIndex - 1, staticCell.CellTemplate.ColIndex - 1].Value = sum;
                        tempTableinfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[idxSheet];
                        // A table's rows end just before the next table's data start. The last
                        // table instead ends after RowsValues.Count rows. The R-column branch
                        // uses the same bound.
                        int iRowStop = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > idxSheet ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[idxSheet + 1].Location.DataLocationTemplateRowStart - 1 :
                                                ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[idxSheet].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[idxSheet].RowsValues.Count;
                        int iRowStart = tempTableinfo.Location.DataLocationTemplateRowStart;
                        for (int iRowRevert = iRowStart; iRowRevert < iRowStop; iRowRevert++)
                        {
                            // A comma in the R text is turned into a dot before conversion, so
                            // "25,5" is read as 25.5.
                            double sl = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iRowRevert - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double maximum = ConvertHelpers.ConvertToDouble(tempTableinfo.Header.StaticCells[5].Value.Replace(".", ""));
                            // U is R percent of the table's header maximum. For example, a maximum
                            // of "2.000.000" and R "25,5" give 2000000 * 0.255 = 510000.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iRowRevert - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = maximum * (sl / 100);
                        }
                    }


                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Every table is scanned, but only the table that holds the edited row gets
                    // its U cell and R total written.
                    for (int iSheetTable = 0; iSheetTable < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; iSheetTable++)
                    {
                        double tongSL = 0;
                        int idxSheet = -1;
                        HTKKCMCTableInfo tempTableinfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iSheetTable];
                        // This uses the same bound rule as the U branch above.
                        int iRowStop = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > iSheetTable ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iSheetTable + 1].Location.DataLocationTemplateRowStart - 1 :
                                                ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iSheetTable].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iSheetTable].RowsValues.Count;
                        int iRowStart = tempTableinfo.Location.DataLocationTemplateRowStart;
                        for (int iRowRevert = iRowStart; iRowRevert < iRowStop; iRowRevert++)
                        {

                            double sl = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[iRowRevert - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double maximum = ConvertHelpers.ConvertToDouble(tempTableinfo.Header.StaticCells[5].Value.Replace(".", ""));
                            tongSL += sl;
                            // The R sum still covers every row of the table, while only the edited
                            // row's U cell is recomputed.
                            if (iRow == iRowRevert)
                            {
                                idxSheet = iSheetTable;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = maximum * (sl / 100);
                            }
                        }
                        // The table's R total goes into column R on the row of its fifth header
                        // static cell (StaticCells[4]).
                        if (idxSheet > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[idxSheet].Header.StaticCells[4].CellTemplate.RowIndex - 1,
                                                        HTKKFile.ColumnLettersToIndex("R") - 1].Value = tongSL;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// The three pairs are compared with cellChangeID in [column, row] order. On a match, the
        /// changed row's column O gets a rounding formula that multiplies I, K and the E25 rate as
        /// a percentage. All three branches write the same formula into the row of the changed
        /// cell. Exceptions are logged and then rethrown.
        /// </summary>
        private void XuLyCellChange(SheetView sView, int[] cellChangeID, int[] ct22, int[] ct25, int[] ct26)
        {
            try
            {
                // The formula uses the one-based sheet row. For example, cellChangeID row 29 gives
                // "ROUND(I30*K30*$E$25/100,0)" written into O30.
                string equalString = string.Format("ROUND(I{0}*K{0}*$E$25/100,0)", (cellChangeID[1] + 1).ToString());
                int colRevert = HTKKFile.ColumnLettersToIndex("O") - 1;
                if ((ct22[0] == cellChangeID[0]) && (ct22[1] == cellChangeID[1]))
                {
                    sView.Cells[cellChangeID[1], colRevert].Formula = equalString;
                }
                else if ((ct25[0] == cellChangeID[0]) && (ct25[1] == cellChangeID[1]))
                {
                    sView.Cells[cellChangeID[1], colRevert].Formula = equalString;
                }
                else if ((ct26[0] == cellChangeID[0]) && (ct26[1] == cellChangeID[1]))
                {
                    sView.Cells[cellChangeID[1], colRevert].Formula = equalString;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Finds the catalogue file for the period's first month, with a substituted file name for
        /// yearly periods in certain years. It then reads a rate from that file. On the
        /// new-catalogue path, or for the year 2019, it returns the thuesuat of the first item
        /// whose ma is "V5", without using loaiTN. Otherwise it returns field 4 of the first
        /// "###"-split Cell value whose field 2 equals loaiTN exactly. It returns an empty string
        /// when nothing matches, and also after any logged exception.
        /// </summary>
        public string GetThueSuatByLoaiTN(HTKKPeriodInfo PeriodInfo, string loaiTN)
        {
            try
            {
                DateTime dt;
                string filename ="";
                int startMonth = 0;
                if (PeriodInfo.KieuKy == "M")
                {
                    startMonth = int.Parse(PeriodInfo.Thang);
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    startMonth = int.Parse(PeriodInfo.Quy) * 3 - 2;
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    startMonth = 12;
                }
                int iYear = int.Parse(PeriodInfo.Nam);
                dt = new DateTime(iYear, startMonth, 1);
                // For yearly periods in 2008, 2010, 2014 and 2016, one name fragment of the first
                // catalogue file name is swapped for its QTTN counterpart. Replace leaves the name
                // as it is when the fragment is absent.
                if (PeriodInfo.KieuKy == "Y")
                {
                    string iyear = PeriodInfo.Nam;
                    if (iyear.Equals("2008"))
                    {
                        filename = GeneralFunctions.GetCatalogueFileName(dt)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                    }
                    else if (iyear.Equals("2010"))
                    {
                        filename = GeneralFunctions.GetCatalogueFileName(dt)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                    }
                    else if (iyear.Equals("2014"))
                    {
                        filename = GeneralFunctions.GetCatalogueFileName(dt)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                    }
                    else if (iyear.Equals("2016"))
                    {
                        filename = GeneralFunctions.GetCatalogueFileName(dt)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                    }
                    else
                    {
                        filename = GeneralFunctions.GetCatalogueFileName(dt)[0];
                    }
                }
                else
                {
                    filename = GeneralFunctions.GetCatalogueFileName(dt)[0];
                }

                // Both this year test and isGetDmMoi select the deserialized catalogue. Any other
                // period reads the XML Cell list instead.
                if (isGetDmMoi(dt, PeriodInfo)||iYear == 2019)
                {
                    HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();
                    string xmlFromFile = File.ReadAllText(filename);
                    HTKKDanhmuc.danhmuc dmT = ser.Deserialize<HTKKDanhmuc.danhmuc>(xmlFromFile);
                    // A null or empty catalogue falls through to the empty-string return.
                    if ((dmT != null) && (dmT.items.Count > 0))
                    {
                        List<HTKKDanhmuc.CatalogItem> list = dmT.items;
                        for (int i = 0; i < list.Count; i++)
                        {
                            HTKKDanhmuc.CatalogItem item_i = list[i];
                            string[] value = new string[] { item_i.id, item_i.ma, item_i.ten, item_i.dvt, item_i.thuesuat, "0", "1" };
                            string ma = value[1];
                            string thuesuat = value[4];
                            // Items are scanned in list order, so the first "V5" item wins.
                            if (ma.Equals("V5"))
                            {
                                return thuesuat;
                            }
                        }
                    }
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With a null XmlResolver, the document loads without resolving external
                    // resources.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(filename);
                    XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Cell");
                    foreach (XmlNode cellNode in nodeList)
                    {
                        string values = cellNode.Attributes["Value"].Value;
                        // A Cell without a Value attribute, or a value with fewer than five "###"
                        // fields, throws. That exception is handled by the catch block, which
                        // returns an empty string. For example, a value "a###b###X###d###7" gives
                        // ten "X" and id "7".
                        string[] arrayValues = Regex.Split(values, "###");
                        string id = arrayValues[4];
                        string ten = arrayValues[2];
                        if (ten.Equals(loaiTN)) return id;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Runs the main-sheet check and then the appendix check. Each check logs its own
        /// exceptions and colours its own tab, so this method always returns true.
        /// </summary>
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL3_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// Checks each data row of the first table on sheet 0. Rows that HaveToValidateRow rejects
        /// have all nine columns cleared. Other rows are checked for a non-empty C value, an R
        /// value not greater than the O value, and an F tax code that passes CheckMaSoThue when
        /// present. Messages are read from the sheet cells E15, E17 and E16.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int _levelWarning = 0;
                // Starts from the level stored under key 0, or from 0 when the key is absent. The
                // dictionary is read here but not updated.
                levelWarning.TryGetValue(0, out _levelWarning);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                int iColTenNNT = HTKKFormater.GetColunmIndexByColumName("C");
                int iColMST = HTKKFormater.GetColunmIndexByColumName("F");
                int iColCT_21 = HTKKFormater.GetColunmIndexByColumName("I");
                int iColCT_22 = HTKKFormater.GetColunmIndexByColumName("K");
                int iColCT_26 = HTKKFormater.GetColunmIndexByColumName("O");
                int iColCT_25 = HTKKFormater.GetColunmIndexByColumName("R");
                int iColCT_30 = HTKKFormater.GetColunmIndexByColumName("V");
                int iColCT_28 = HTKKFormater.GetColunmIndexByColumName("W");
                int iColCT_27 = HTKKFormater.GetColunmIndexByColumName("X");
                // The nine slots follow the column order C, F, I, K, O, R, V, W, X, which is the
                // array HaveToValidateRow receives.
                string[] orderedVal = new string[9];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    orderedVal[0] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColTenNNT].Value);
                    orderedVal[1] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColMST].Value);
                    orderedVal[2] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_21].Value);
                    orderedVal[3] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_22].Value);
                    orderedVal[4] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_26].Value);
                    orderedVal[5] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_25].Value);
                    orderedVal[6] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_30].Value);
                    orderedVal[7] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_28].Value);
                    orderedVal[8] = ConvertHelpers.ConvertToString(sView.Cells[iStartRow + i, iColCT_27].Value);

                    if (!GeneralFunctions.HaveToValidateRow(rowInfo, orderedVal))
                    {
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColTenNNT);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColMST);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_21);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_22);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_26);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_25);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_30);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_28);
                        HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_27);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(orderedVal[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, iColTenNNT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                            _levelWarning = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iStartRow + i, iColTenNNT);

                        // Compares the numeric value in R (orderedVal[5]) with the one in O
                        // (orderedVal[4]). Only R is marked when R is larger.
                        if (ConvertHelpers.ConvertToDouble(orderedVal[5])> ConvertHelpers.ConvertToDouble(orderedVal[4]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, iColCT_25, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            _levelWarning = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iStartRow + i, iColCT_25);
                        // An empty F cell is accepted, and only a non-empty code that fails
                        // CheckMaSoThue is marked.
                        if (!ValidateBase.CheckMaSoThue(orderedVal[1])&&!string.IsNullOrEmpty(orderedVal[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, iColMST, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                            _levelWarning = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iStartRow + i, iColMST);

                    }
                }
                // Level 2 paints tab 0 pink and level 1 paints it yellow. Any other value,
                // including the initial 0, paints it white.
                if (_levelWarning == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (_levelWarning == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Validates every table on sheet 1, and returns early, leaving the tab colour unchanged,
        /// when that sheet is hidden. A visible row that HaveToValidateRow accepts, or a header
        /// that HaveToValidateHeaderRow accepts, triggers the row checks, the check that the shares
        /// add up to 100 and the header checks. When neither applies, the row and header marks are
        /// cleared.
        /// </summary>
        private void checkPL3_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int _levelWarning = 0;
                // Starts from the level stored under key 1, or 0 when absent. The dictionary is
                // not written back.
                levelWarning.TryGetValue(1, out _levelWarning);
                if (!sView.FpSpread.Sheets[1].Visible)
                    return;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCTableInfo> tableInfo = sheetInfo.Tables;
                if (tableInfo.Count > 0)
                {
                    HTKKCMCStaticOfTable tableheader = tableInfo[0].Header;
                    // Slots 0, 3, 6 and 7 keep the first table's header defaults for every table.
                    // Slots 1, 2, 4 and 5 are reread from the sheet for each table.
                    string[] headerValue = new string[8];
                    string UserName = tableInfo[0].Header.StaticCells[0].DefaultValue;
                    string mathanh = tableInfo[0].Header.StaticCells[3].DefaultValue;
                    string so = tableInfo[0].Header.StaticCells[6].DefaultValue;
                    string ngay = tableInfo[0].Header.StaticCells[7].DefaultValue;
                    headerValue[0] = UserName;
                    headerValue[3] = mathanh;
                    headerValue[6] = so;
                    headerValue[7] = ngay;
                    // Slots 0 and 7 keep the first table's row defaults, while slot 6 starts from
                    // its default and is then overwritten per row from the sheet.
                    string[] rowValues = new string[8];
                    string STT = tableInfo[0].RowsInfo.Cells[0].DefaultValue;
                    string c1line1 = tableInfo[0].RowsInfo.Cells[6].DefaultValue;
                    string c1line2 = tableInfo[0].RowsInfo.Cells[7].DefaultValue;
                    rowValues[0] = STT;
                    rowValues[6] = c1line1;
                    rowValues[7] = c1line2;
                    HTKKCMCStaticOfTable tableheaderHTKK = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo rowInforHTKK = new HTKKCMCRowInfo();
                    int iStartRow = 0;
                    for (int k = 0; k < tableInfo.Count; k++)
                    {
                        tableheaderHTKK = tableInfo[k].Header;
                        rowInforHTKK = tableInfo[k].RowsInfo;
                        iStartRow = tableInfo[k].Location.DataLocationTemplateRowStart - 1;
                        headerValue[1] = ConvertHelpers.ConvertToString(sView.Cells[(tableheaderHTKK.StaticCells[1].CellTemplate.RowIndex - 1), (tableheaderHTKK.StaticCells[1].CellTemplate.ColIndex - 1)].Value);
                        headerValue[2] = ConvertHelpers.ConvertToString(sView.Cells[(tableheaderHTKK.StaticCells[2].CellTemplate.RowIndex - 1), (tableheaderHTKK.StaticCells[2].CellTemplate.ColIndex - 1)].Value);
                        headerValue[4] = ConvertHelpers.ConvertToString(sView.Cells[(tableheaderHTKK.StaticCells[4].CellTemplate.RowIndex - 1), (tableheaderHTKK.StaticCells[4].CellTemplate.ColIndex - 1)].Value);
                        headerValue[5] = ConvertHelpers.ConvertToString(sView.Cells[(tableheaderHTKK.StaticCells[5].CellTemplate.RowIndex - 1), (tableheaderHTKK.StaticCells[5].CellTemplate.ColIndex - 1)].Value);
                        // The test always uses the first table's header description (tableheader),
                        // together with the current table's values.
                        bool bulkHeader = GeneralFunctions.HaveToValidateHeaderRow(tableheader, headerValue);

                        // IgnoreHeader records whether any visible row of this table needed
                        // validation, and suma100 accumulates that table's column-4 shares.
                        bool IgnoreHeader = false;
                        decimal suma100 = 0;
                        for (int i = 0; i < tableInfo[k].RowsValues.Count; i++)
                        {
                            rowValues[1] = ConvertHelpers.ConvertToString(sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[1].CellTemplate.ColIndex - 1)].Value);
                            rowValues[2] = ConvertHelpers.ConvertToString(sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[2].CellTemplate.ColIndex - 1)].Value);
                            rowValues[3] = ConvertHelpers.ConvertToString(sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[3].CellTemplate.ColIndex - 1)].Value);
                            rowValues[4] = ConvertHelpers.ConvertToString(sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[4].CellTemplate.ColIndex - 1)].Value);
                            rowValues[5] = ConvertHelpers.ConvertToString(sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[5].CellTemplate.ColIndex - 1)].Value);
                            rowValues[6] = ConvertHelpers.ConvertToString(sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[6].CellTemplate.ColIndex - 1)].Value);

                            // Hidden rows never set IgnoreHeader.
                            bool check34 = sView.Cells[(iStartRow + i), (rowInforHTKK.Cells[1].CellTemplate.ColIndex - 1)].Row.Visible;
                       
                            if (GeneralFunctions.HaveToValidateRow(rowInforHTKK, rowValues) && check34)
                            {
                                IgnoreHeader = true;
                            }
                            else if (bulkHeader)
                            {
                                // When the header is filled, the row's marks are cleared first,
                                // and then the checks below still run, because this branch does
                                // not continue.
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[1].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[2].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[3].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[4].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidateBackGround(sView, iStartRow + i, rowInforHTKK.Cells[5].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[6].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[1].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[2].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[3].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[4].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidateBackGround(sView, iStartRow + i, rowInforHTKK.Cells[5].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[6].CellTemplate.ColIndex - 1);

                                // Rows that need no check and sit under an empty header are
                                // skipped, so they add nothing to suma100.
                                continue;
                            }
                            // An empty tax code in column 2 is accepted, and only a non-empty
                            // invalid one is marked with the E13 message.
                            if (!string.IsNullOrEmpty(rowValues[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(rowValues[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, rowInforHTKK.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    _levelWarning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[2].CellTemplate.ColIndex - 1);
                                }
                            }
                            else
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[2].CellTemplate.ColIndex - 1);

                            if (string.IsNullOrEmpty(rowValues[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, rowInforHTKK.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                _levelWarning = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[3].CellTemplate.ColIndex - 1);
                            }

                            // Shares are added as decimals so that the later comparison with 100
                            // is exact. For example, 60 and 40 pass, while three shares of 33.3
                            // add up to 99.9 and are flagged.
                            suma100 += (decimal)ConvertHelpers.ConvertToDouble(rowValues[4]);
                            // A zero or empty value in column 5 is marked as missing.
                            if (ConvertHelpers.ConvertToDouble(rowValues[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, rowInforHTKK.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                _levelWarning = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, iStartRow + i, rowInforHTKK.Cells[5].CellTemplate.ColIndex - 1);
                            }

                        }

                        // With no visible row needing a check and an empty header, the header
                        // cells 1, 2 and 5 are cleared instead of checked.
                        if (IgnoreHeader == false && bulkHeader == false)
                        {
                            HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[1].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[1].CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[2].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[2].CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[5].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[5].CellTemplate.ColIndex - 1);
                        }
                        else
                        {

                            // The sum is compared exactly with 100 as a decimal. Every row's share
                            // cell is marked, so all the rows in the table point to the bad total.
                            if (suma100 != 100)
                            {
                                for (int i = 0; i < tableInfo[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + i, rowInforHTKK.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                                    _levelWarning = 2;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < tableInfo[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.RemoveValidate(sView, iStartRow + i, rowInforHTKK.Cells[4].CellTemplate.ColIndex - 1);

                                }
                            }


                            // Header cell 1 is required, header cell 2 must be a valid tax code
                            // when present, and header cell 5 must be non-zero.
                            if (string.IsNullOrEmpty(headerValue[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, tableheaderHTKK.StaticCells[1].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                _levelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[1].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[1].CellTemplate.ColIndex - 1);

                            if (!string.IsNullOrEmpty(headerValue[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(headerValue[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, tableheaderHTKK.StaticCells[2].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    _levelWarning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[2].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[2].CellTemplate.ColIndex - 1);
                                }
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[2].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[2].CellTemplate.ColIndex - 1);

                            if (ConvertHelpers.ConvertToDouble(headerValue[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, tableheaderHTKK.StaticCells[5].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                _levelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableheaderHTKK.StaticCells[5].CellTemplate.RowIndex - 1, tableheaderHTKK.StaticCells[5].CellTemplate.ColIndex - 1);
                        }
                    }
                }

                // Tab 1 is coloured by the same rule as tab 0, using this method's own level.
                if (_levelWarning == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (_levelWarning == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Returns two fixed note strings, and PeriodInfo is not used.
        /// </summary>
        public string[] GetBudgetChapterNotes(HTKKPeriodInfo PeriodInfo)
        {
            string[] strValue = new string[2] { "Hỗ trợ hạch toán MLNSNN:", "Hạch toán tổng cột [31] vào mục 1550, tiểu mục 1552" };
            return strValue;
        }
        /// <summary>
        /// Returns an empty string.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string message = string.Empty;
            try
            {
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
                message = string.Empty;
            }
            return message;
        }
        /// <summary>
        /// On sheet 1, table index 4, sets the row display flags to "0" and writes each row-cell
        /// default into the matching node of every row selected from xmlSheet. A missing table
        /// index throws, and the exception is logged and rethrown.
        /// </summary>
        public void ResetImportTableDefaults(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                HTKKCMCSheetInfo sInfo1 = ToKhaiInfo.SheetInfos[1];
                if (sInfo1 == null)
                    return;
                HTKKCMCTableInfo tInfo = sInfo1.Tables[4];
                if (tInfo == null)
                    return;

                // RowsValues must hold at least one entry, because element 0 is written
                // unconditionally.
                tInfo.RowsInfo.RowDefaultDisplay = "0";
                tInfo.RowsValues[0].RowDisplay = "0";
                // The table path loses its first segment so that it can be selected relative to
                // xmlSheet. For example, "A/B/C" becomes "B/C". A path with no "/" is used
                // unchanged, since IndexOf gives -1 and Remove(0, 0) removes nothing.
                XmlNodeList rowChildList = xmlSheet.SelectNodes(tInfo.TablePath.Remove(0,tInfo.TablePath.IndexOf('/')+1));
                for (int k = 0; k < rowChildList.Count; k++)
                {
                    for (int j = 0; j < tInfo.RowsInfo.Cells.Count; j++)
                    {
                        // Cell paths that match no node are skipped, and the node is left as it
                        // was.
                        XmlNode nc = rowChildList[k].SelectSingleNode(tInfo.RowsInfo.Cells[j].Path);
                        if (nc != null)
                            nc.InnerText = tInfo.RowsInfo.Cells[j].DefaultValue;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Performs the same reset as ResetImportTableDefaults, for sheet 2, table indexes 1 and 4,
        /// in that order. A null entry skips only its own table. A missing index throws, and the
        /// exception is logged and rethrown.
        /// </summary>
        public void ResetImportTablesDefaults(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[2];
                if (sInfo2 == null)
                    return;
                HTKKCMCTableInfo tInfo = sInfo2.Tables[1];
                if (tInfo != null)
                {
                    tInfo.RowsInfo.RowDefaultDisplay = "0";
                    tInfo.RowsValues[0].RowDisplay = "0";
                    XmlNodeList rowChildList = xmlSheet.SelectNodes(tInfo.TablePath.Remove(0, tInfo.TablePath.IndexOf('/') + 1));
                    for (int k = 0; k < rowChildList.Count; k++)
                    {
                        for (int j = 0; j < tInfo.RowsInfo.Cells.Count; j++)
                        {
                            XmlNode nc = rowChildList[k].SelectSingleNode(tInfo.RowsInfo.Cells[j].Path);
                            if (nc != null)
                                nc.InnerText = tInfo.RowsInfo.Cells[j].DefaultValue;
                        }
                    }
                }
                // This block runs even when table 1 was null.
                HTKKCMCTableInfo t4Info = sInfo2.Tables[4];
                if (t4Info != null)
                {
                    t4Info.RowsInfo.RowDefaultDisplay = "0";
                    t4Info.RowsValues[0].RowDisplay = "0";
                    XmlNodeList rowChildList = xmlSheet.SelectNodes(t4Info.TablePath.Remove(0, t4Info.TablePath.IndexOf('/') + 1));
                    for (int k = 0; k < rowChildList.Count; k++)
                    {
                        for (int j = 0; j < t4Info.RowsInfo.Cells.Count; j++)
                        {
                            XmlNode nc = rowChildList[k].SelectSingleNode(t4Info.RowsInfo.Cells[j].Path);
                            if (nc != null)
                                nc.InnerText = t4Info.RowsInfo.Cells[j].DefaultValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copies TieuMucHachToanVal into the first tieuMucHachToan element found anywhere in the
        /// node's document. The node is left untouched when it is missing or when the value is
        /// empty.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The "//" path searches the whole owner document, not only below xmlNode.
                XmlNode tieuMucHachToanNode = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if (tieuMucHachToanNode != null && (!string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal)))
                {
                    tieuMucHachToanNode.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Decides whether a period falls under the catalogue that applies from 1 October 2019. The
        /// period end is taken from DenThang, then DenNgay, then 1 January of Nam, and the test
        /// depends on KieuKy. dtPeriod is the first day of the period's first month, as built by
        /// the callers.
        /// </summary>
        private Boolean isGetDmMoi(DateTime dtPeriod, HTKKPeriodInfo PeriodInfo)
        {
            Boolean value = false;
            DateTime startDateDM = DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // DenThang, when present, is prefixed with "01/" to form a full day/month/year string.
            // For example, "12/2019" becomes "01/12/2019".
            string dateStr = PeriodInfo.DenThang;
            if (HTKKFormater.isNullString(dateStr))
            {
                dateStr = PeriodInfo.DenNgay;
            }
            else
            {
                dateStr = "01/" + dateStr;
            }
            if (HTKKFormater.isNullString(dateStr))
            {
                // When neither end field is set, the period is treated as ending on 1 January of
                // Nam.
                dateStr = "01/01/" + PeriodInfo.Nam;
            }
            DateTime dtConvert = DateTime.ParseExact(dateStr, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            if (PeriodInfo.KieuKy == "Y")
            {
                // A yearly period's end is moved to the last day of its month. For example,
                // 01/12/2019 becomes 1 January 2020 and then 31 December 2019, so a year of 2019
                // or later with that end qualifies.
                DateTime dtFirstMonth = new DateTime(dtConvert.Year, dtConvert.Month, 1);
                dtFirstMonth = dtFirstMonth.AddMonths(1);
                dtConvert = dtFirstMonth.AddDays(-1);
                if (dtPeriod.Year >= startDateDM.Year && dtConvert >= startDateDM)
                    return true;
            }
            else if (PeriodInfo.KieuKy == "M")
            {
                // A monthly period qualifies only when its month starts on or after the cutoff
                // and its end is on or after the cutoff.
                if (dtPeriod >= startDateDM && dtConvert >= startDateDM)
                    return true;
            }
            else if (PeriodInfo.KieuKy == "Q")
            {
                // TuNgay is parsed in the same day/month/year format and must hold a valid date,
                // or ParseExact throws.
                DateTime dtFrom = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // A quarter qualifies when it starts or ends on or after the cutoff, so the
                // quarter containing 1 October 2019 and every later quarter qualify.
                if (dtFrom >= startDateDM || dtConvert >= startDateDM)
                    return true;
            }
            else
            {
                // This branch compares only the period start with 1 October 2019.
                if (dtPeriod >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                    return true;
            }
            return value;
        }
    }
}
