namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class CostAllocationForm
    {
        /// <summary>
        /// Returns a code-to-name map of the Item elements, and as a side effect fills dicDMMucDich
        /// with a name-to-all-fields map. The file is read only while dicDMMucDichTmp is empty;
        /// after one successful load, every call returns the cached map whatever pathFile is.
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                if (dicDMMucDichTmp.Count > 0)
                {
                    return dicDMMucDichTmp;
                }
                // pathFile is taken as a folder, and the file name is appended after a backslash.
                string filename = pathFile + @"\Catalogue_DM_Muc_dich_SD.xml";
                Dictionary<string, string[]> dicDMMDSD = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument document = new XmlDocument();
                if (!File.Exists(filename))
                {
                    // A missing file yields null rather than an empty map and leaves both caches
                    // untouched, so a later call reads the disk again.
                    return null;
                }
                document.Load(filename);
                XmlNodeList elementsByTagName = document.GetElementsByTagName("Item");
                foreach (XmlNode node in elementsByTagName)
                {
                    string value = node.Attributes["Value"].Value;
                    // Value holds fields separated by "###". For example, "A###Name###X" gives key
                    // "A" and name "Name", and the whole three-element array goes into the
                    // name-keyed map.
                    string[] parts = Regex.Split(value, "###");
                    string key = parts[0];
                    string name = parts[1];
                    // A Value without "###" makes parts[1] throw here, and a repeated code or name
                    // makes Add throw. Either way the catch returns null and neither cache is
                    // assigned.
                    dic.Add(key, name);
                    dicDMMDSD.Add(parts[1], parts);
                }
                // Both caches are set only after every item has parsed, so a load that fails
                // partway never becomes cached.
                this.dicDMMucDich = dicDMMDSD;
                dicDMMucDichTmp = dic;
                return dic;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Works like GetDMMucDich on Catalogue_DM_Hop_dong.xml, caching into dicDMHopDongTmp and
        /// dicDMHopDong.
        /// </summary>
        public Dictionary<string, string> GetDMHopDong(string pathFile)
        {
            try
            {
                string filename = pathFile + @"\Catalogue_DM_Hop_dong.xml";
                if (dicDMHopDongTmp.Count > 0)
                {
                    return dicDMHopDongTmp;
                }
                Dictionary<string, string[]> dicDMHD = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument document = new XmlDocument();
                if (!File.Exists(filename))
                {
                    return null;
                }
                document.Load(filename);
                XmlNodeList elementsByTagName = document.GetElementsByTagName("Item");
                foreach (XmlNode node in elementsByTagName)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] parts = Regex.Split(value, "###");
                    // An Item with no "###" is skipped instead of failing the load. A duplicate
                    // code or name still throws, and the method then returns null.
                    if (parts.Length > 1)
                    {
                        string key = parts[0];
                        string name = parts[1];
                        dic.Add(key, name);
                        dicDMHD.Add(parts[1], parts);
                    }
                }
                this.dicDMHopDong = dicDMHD;
                dicDMHopDongTmp = dic;
                return dic;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Works like GetDMHopDong on Catalogue_DM_trang_thai_HD.xml, caching into
        /// dicDMTTHopDongTmp and dicDMTTHopDong, and it also skips items without "###".
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                string filename = pathFile + @"\Catalogue_DM_trang_thai_HD.xml";
                if (dicDMTTHopDongTmp.Count > 0)
                {
                    return dicDMTTHopDongTmp;
                }
                Dictionary<string, string[]> dicDMTTHD = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument document = new XmlDocument();
                if (!File.Exists(filename))
                {
                    return null;
                }
                document.Load(filename);
                XmlNodeList elementsByTagName = document.GetElementsByTagName("Item");
                foreach (XmlNode node in elementsByTagName)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] parts = Regex.Split(value, "###");
                    if (parts.Length > 1)
                    {
                        string key = parts[0];
                        string name = parts[1];
                        dic.Add(key, name);
                        dicDMTTHD.Add(parts[1], parts);
                    }
                }
                this.dicDMTTHopDong = dicDMTTHD;
                dicDMTTHopDongTmp = dic;
                return dic;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Splits a dd/MM/yyyy range into one period per calendar year, keyed 0 for the first year
        /// upward, while building from the last year backwards. For 15/03/2014–20/06/2016 it gives
        /// 2 = [01/01/2016, 20/06/2016], 1 = [01/01/2015, 31/12/2015] and 0 = [15/03/2014,
        /// 31/12/2014]. Only the third '/' field of each date is read, and a date with fewer fields
        /// throws, is logged and yields null.
        /// </summary>
        private Dictionary<int, string[]> splitKy(string tuNgay, string denNgay)
        {
            try
            {
                Dictionary<int, string[]> dic = new Dictionary<int, string[]>();
                string[] fromParts = tuNgay.Split(new char[] { '/' });
                string[] toParts = denNgay.Split(new char[] { '/' });
                int year = ConvertHelpers.ConvertToInt(toParts[2], 0);
                // index starts at the number of year boundaries crossed and counts down with year,
                // so it reaches 0 exactly when year reaches the start year.
                int index = year - ConvertHelpers.ConvertToInt(fromParts[2], 0);
                string[] period = new string[2];
                while (index > 0)
                {
                    period = new string[2];
                    // This holds only on the first pass, which covers the end year from 01/01 to
                    // denNgay.
                    if (year == ConvertHelpers.ConvertToInt(toParts[2], 0))
                    {
                        period[0] = "01/01/" + year.ToString();
                        period[1] = denNgay;
                        dic.Add(index, period);
                        index--;
                        year--;
                        continue;
                    }
                    period[0] = "01/01/" + year.ToString();
                    period[1] = "31/12/" + year.ToString();
                    dic.Add(index, period);
                    index--;
                    year--;
                }
                // After the loop, year is the start year and index is 0. If the start year is
                // later than the end year, the loop never runs and this single period [tuNgay,
                // denNgay] gets a negative key.
                period = new string[2];
                period[0] = tuNgay;
                period[1] = (year == ConvertHelpers.ConvertToInt(toParts[2], 0)) ? denNgay : ("31/12/" + year.ToString());
                // A same-year range such as 01/02/2016–30/04/2016 yields one entry, 0 =
                // [01/02/2016, 30/04/2016]. The end date is kept in that case.
                dic.Add(index, period);
                return dic;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Produces the same periods and keys as splitKy, but walks forward from the start year.
        /// 15/03/2014–20/06/2016 again gives 0 = [15/03/2014, 31/12/2014], 1 = [01/01/2015,
        /// 31/12/2015] and 2 = [01/01/2016, 20/06/2016]. A malformed date is logged and yields
        /// null.
        /// </summary>
        private Dictionary<int, string[]> splitKy1(string tuNgay, string denNgay)
        {
            try
            {
                Dictionary<int, string[]> dic = new Dictionary<int, string[]>();
                string[] fromParts = tuNgay.Split(new char[] { '/' });
                string[] toParts = denNgay.Split(new char[] { '/' });
                int index = 0;
                int year = ConvertHelpers.ConvertToInt(fromParts[2], 0);
                string[] period = new string[2];
                // The loop runs once for each year before the end year, and the end year is
                // finished after it.
                while ((ConvertHelpers.ConvertToInt(toParts[2], 0) - year) > 0)
                {
                    period = new string[2];
                    // Only the first period starts at tuNgay instead of 01/01.
                    if (index == 0)
                    {
                        period[0] = tuNgay;
                        period[1] = "31/12/" + year.ToString();
                        dic.Add(index, period);
                        index++;
                        year++;
                        continue;
                    }
                    period[0] = "01/01/" + year.ToString();
                    period[1] = "31/12/" + year.ToString();
                    dic.Add(index, period);
                    index++;
                    year++;
                }
                // If the start year is later than the end year, the loop does not run and the
                // result is the single entry 0 = [tuNgay, denNgay].
                period = new string[2];
                period[0] = (year == ConvertHelpers.ConvertToInt(fromParts[2], 0)) ? tuNgay : ("01/01/" + year.ToString());
                period[1] = denNgay;
                // A same-year range yields 0 = [tuNgay, denNgay], so here the start date is
                // kept.
                dic.Add(index, period);
                return dic;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Inserts one sheet row at the 0-based index frRow, shaped like the row above, and shifts
        /// the bookkeeping in sInfo to match. The method adds a default row to table iCurTable at
        /// the matching position. DataLocationTemplateRowStart is 1-based, as elsewhere in this
        /// class.
        /// </summary>
        public static void InsertTableRow(SheetView sView, int frRow, int frCol, int toRow, int toCol, int colCount, HTKKCMCSheetInfo sInfo, int iCurTable)
        {
            sView.Rows.Add(frRow, 1);
            // Copies one row of colCount columns from row frRow-1 at frCol to toRow/toCol. Because
            // dataOnly is false, formatting and formulas come along as well as values.
            sView.CopyRange(frRow - 1, frCol, toRow, toCol, 1, colCount, false);
            sInfo.IncrementStaticCell(frRow, 1);
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                // A table whose 1-based start is greater than frRow begins at or below the
                // inserted row, so it moves down by one.
                if (table.Location.DataLocationTemplateRowStart > frRow)
                {
                    table.Increment(1);
                }
            }
            // This converts the 0-based sheet row to a 0-based row inside the table. For example,
            // with frRow 20 and start 18 the new row is table row 3.
            sInfo.Tables[iCurTable].addNewDefaultRow(frRow - sInfo.Tables[iCurTable].Location.DataLocationTemplateRowStart + 1);
        }

        /// <summary>
        /// Deletes rowCount sheet rows starting at the 0-based index frRow, then shifts table
        /// locations and static cells up by rowCount.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A zero or negative count changes nothing.
                if (rowCount <= 0)
                {
                    return;
                }
                // Any exception from this point on is swallowed without logging, so the caller
                // gets no signal.
                sView.Rows.Remove(frRow, rowCount);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    // Only tables whose 1-based start is greater than frRow+1, that is strictly
                    // below the first removed row, are moved up.
                    if (table.Location.DataLocationTemplateRowStart > (frRow + 1))
                    {
                        table.Increment(rowCount * -1);
                    }
                }
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reacts to two checkbox cells in column B of sheet 0, at 0-based rows 46 and 44, and
        /// ignores every other cell. ColumnLettersToIndex is treated as 1-based, hence the -1
        /// applied to each result.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                if ((idxRow == 46) && (idxCol == (HTKKFile.ColumnLettersToIndex("B") - 1)))
                {
                    bool isChecked = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[(int)idxRow, (int)idxCol].Value);
                    // Moves the selection one column to the left of the clicked checkbox.
                    winFpSpread.Sheets[0].SetActiveCell((int)idxRow, (int)idxCol - 1);
                    string cellId = "U_54";
                    // Ids such as "U_54" hold the column letters and the 1-based row, and they
                    // become the 0-based cell [53, index of U - 1].
                    string[] cellParts = cellId.Split(new char[] { '_' });
                    // The checkbox chooses whether U54 and U55 mirror column AE (unchecked) or
                    // column AF (checked).
                    if (!isChecked)
                    {
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "AE54";
                    }
                    else
                    {
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "AF54";
                    }
                    cellId = "U_55";
                    cellParts = cellId.Split(new char[] { '_' });
                    if (!isChecked)
                    {
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "AE55";
                    }
                    else
                    {
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "AF55";
                    }
                    cellId = "U_56";
                    cellParts = cellId.Split(new char[] { '_' });
                    // U56 and U57 get the same formula, both derived from U55.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "ROUND(U55*0.05,0)";
                    cellId = "U_57";
                    cellParts = cellId.Split(new char[] { '_' });
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "ROUND(U55*0.05,0)";
                    cellId = "U_59";
                    cellParts = cellId.Split(new char[] { '_' });
                    // As a worked example, U55 = 1,000,000 and U58 = 400,000 give U57 = 50,000 and
                    // U59 = ROUND(50,000 × 0.4 × 0.5) = 10,000. The IF guards against division by
                    // a zero U55.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)";
                    cellId = "U_62";
                    cellParts = cellId.Split(new char[] { '_' });
                    // U62 is U57 - U59 + U61 floored at 0. In the example above with U61 = 0 it is
                    // 40,000.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellParts[1], 0) - 1, HTKKFile.ColumnLettersToIndex(cellParts[0]) - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                }
                if ((idxRow == 44) && (idxCol == (HTKKFile.ColumnLettersToIndex("B") - 1)))
                {
                    // The result is used with element 1 as the row index and element 0 as the
                    // column index.
                    int[] targetCell = GeneralFunctions.ArrayCellId("E_49");
                    // The stored E49 formula template is applied only when the box is checked and
                    // sheet 1 is visible, with "###" replaced by sheet 1's name. If "E_49" is
                    // missing from dicFormulaTK, Replace on the null template throws and the catch
                    // logs it.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[(int)idxRow, (int)idxCol].Value) && winFpSpread.Sheets[1].Visible)
                    {
                        string formula = "";
                        this.dicFormulaTK.TryGetValue("E_49", out formula);
                        winFpSpread.Sheets[0].Cells[targetCell[1], targetCell[0]].Formula = formula.Replace("###", winFpSpread.Sheets[1].SheetName);
                    }
                    else
                    {
                        // Clearing the formula alone would leave the last computed value in place,
                        // so the value is also blanked.
                        winFpSpread.Sheets[0].Cells[targetCell[1], targetCell[0]].Formula = "";
                        winFpSpread.Sheets[0].Cells[targetCell[1], targetCell[0]].Value = "";
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int checkCol = HTKKFile.ColumnLettersToIndex("G");
                int numberCol = HTKKFile.ColumnLettersToIndex("B");
                int codeCol = HTKKFile.ColumnLettersToIndex("AL");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colI = HTKKFile.ColumnLettersToIndex("I");
                string lastNumber = "";
                if ((idxCol == (colJ - 1)) || (idxCol == (colI - 1)))
                {
                    object valueClicked = sheet.Cells[(int)idxRow, (int)idxCol].Value;
                    if (ConvertHelpers.ConvertToBool(valueClicked))
                    {
                        if (idxCol == (colJ - 1))
                        {
                            sheet.Cells[(int)idxRow, colI - 1].Value = false;
                        }
                        if (idxCol == (colI - 1))
                        {
                            sheet.Cells[(int)idxRow, colJ - 1].Value = false;
                        }
                    }
                    sheet.SetActiveCell((int)idxRow, (int)idxCol);
                }
                // lastNumber is declared outside the table loop. If a table's first row has an
                // empty G, numbering in that table continues from the previous table.
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[i];
                    HTKKCMCDataLocation location = table.Location;
                    int startRow = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = table.RowsValues;
                    // On the first call for a form not loaded from a data file, each table's first
                    // row is seeded with "0.0".
                    if (!sheetInfo.IsReadDataFile && this.isFirtLoad)
                    {
                        sheet.Cells[startRow - 1, numberCol - 1].Text = "0.0";
                    }
                    for (int rowIdx = 0; rowIdx < rowsValues.Count; rowIdx++)
                    {
                        object checkValue = sheet.Cells[(startRow + rowIdx) - 1, checkCol - 1].Value;
                        // Rows with an empty G get no number change and leave lastNumber as it is.
                        if (checkValue == null || HTKKFormater.isNullString(checkValue.ToString()))
                        {
                            continue;
                        }
                        // A table's first row starts the sequence, with "1" when ticked and "0.0"
                        // when not.
                        if (rowIdx == 0)
                        {
                            if (ConvertHelpers.ConvertToBool(checkValue))
                            {
                                sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = "1";
                            }
                            else
                            {
                                sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = "0.0";
                            }
                            if (!HTKKFormater.isNullString(sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text))
                            {
                                lastNumber = sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text;
                            }
                        }
                        else
                        {
                            string code = sheet.Cells[(startRow + rowIdx) - 1, codeCol - 1].Text;
                            if (ConvertHelpers.ConvertToBool(checkValue))
                            {
                                // A ticked row starts a new top-level number, the integer part of
                                // lastNumber plus 1, so "1.2" is followed by "2".
                                if (lastNumber.IndexOf(".") > 0)
                                {
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = (ConvertHelpers.ConvertToInt(lastNumber.Split(new char[] { '.' })[0], 0) + 1).ToString();
                                }
                                else
                                {
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = (ConvertHelpers.ConvertToInt(lastNumber, 0) + 1).ToString();
                                }
                            }
                            else
                            {
                                // An unticked row whose column AL code contains "_" gets a blank
                                // number, and lastNumber is not advanced.
                                if (code.Trim().IndexOf("_") > -1)
                                {
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = "";
                                    continue;
                                }
                                // Other unticked rows become sub-items. G flags true, false,
                                // false, true, false give "1", "1.1", "1.2", "2", "2.1", and an
                                // unticked first row gives "0.0" then "0.1".
                                if (lastNumber.IndexOf(".") > 0)
                                {
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = lastNumber.Split(new char[] { '.' })[0] + "." + (ConvertHelpers.ConvertToInt(lastNumber.Split(new char[] { '.' })[1], 0) + 1).ToString();
                                }
                                else
                                {
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text = ConvertHelpers.ConvertToInt(lastNumber, 0).ToString() + ".1";
                                }
                            }
                            if (!HTKKFormater.isNullString(sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text))
                            {
                                lastNumber = sheet.Cells[(startRow + rowIdx) - 1, numberCol - 1].Text;
                            }
                        }
                    }
                }
                // Clearing this flag limits the "0.0" seeding to the first call that completes the
                // loop.
                this.isFirtLoad = false;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Clears column AE on table 0 of sheet 1 for every dotted code in the groups named by
        /// dicHDXoa, then renumbers column B. It returns true on success and rethrows after logging
        /// on failure.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                // dicHDXoa is emptied before GetRowDelete runs, so the loop below sees only what
                // that call leaves in it.
                this.dicHDXoa = new Dictionary<string, string>();
                this.GetRowDelete(winFpSpread, ToKhaiInfo);
                foreach (KeyValuePair<string, string> pair in this.dicHDXoa)
                {
                    string[] keyParts = new string[] { "0", "0" };
                    // Keys that contain neither "." nor "_" are skipped.
                    if ((pair.Key.IndexOf(".") <= -1) && (pair.Key.IndexOf("_") <= -1))
                    {
                        continue;
                    }
                    if (pair.Key.IndexOf(".") > -1)
                    {
                        keyParts = pair.Key.Split(new char[] { '.' });
                    }
                    // When a key contains both separators, the "_" split wins because it runs
                    // last.
                    if (pair.Key.IndexOf("_") > -1)
                    {
                        keyParts = pair.Key.Split(new char[] { '_' });
                    }
                    int rowIdx = 0;
                    while (rowIdx < table.RowsValues.Count)
                    {
                        // The row passed is 1-based, start + rowIdx, which is why the cell writes
                        // below subtract 1.
                        string valueCustom = GeneralFunctions.GetValueCustom(sheet, table.Location.DataLocationTemplateRowStart + rowIdx, colAL, "0");
                        // The group number before "." or "_" must equal the key's, so key part
                        // "1" does not match codes starting "12.". Only codes with "." qualify.
                        if ((!HTKKFormater.isNullString(valueCustom) && valueCustom.Split('.', '_')[0] == keyParts[0]) && (valueCustom.IndexOf(".") > -1))
                        {
                            // For key "3.2" or "3_2", every row coded "3.x" in AE loses its
                            // formula and is set to 0. A row coded "3_1" is left alone because it
                            // has no ".".
                            sheet.Cells[(table.Location.DataLocationTemplateRowStart + rowIdx) - 1, colAE - 1].Formula = "";
                            sheet.Cells[(table.Location.DataLocationTemplateRowStart + rowIdx) - 1, colAE - 1].Value = 0;
                        }
                        rowIdx++;
                    }
                }
                this.dicHDXoa = new Dictionary<string, string>();
                // Reruns the column B renumbering with a fixed cell (1, 1) after the AE changes.
                this.ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1L, 1L);
                return true;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                // Unlike the other handlers, this one passes the exception on to the caller after
                // logging it.
                throw exception;
            }
        }
    }
}
