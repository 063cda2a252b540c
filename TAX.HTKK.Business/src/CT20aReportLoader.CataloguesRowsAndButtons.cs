/*
 * Loads catalogue XML files into cached lookup dictionaries, splits a dd/MM/yyyy date range into
 * calendar-year pieces, and keeps spreadsheet rows and table metadata in step when rows are
 * inserted or removed. It also reacts to cell clicks on the first two sheets by switching formulas
 * and renumbering rows. The catalogue methods store their results in instance fields and return
 * the cached map on later calls. UpdateFormula_1 clears column AE on rows tied to deleted
 * contracts, using the deletedContracts field as left by GetRowDelete, and then calls
 * ButtonClick_1 to renumber sheet 1. ButtonClick_1 uses the isFirtLoad flag to seed numbering only
 * on its first successful run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {
        #region Tao Combox

        /// <summary>
        /// Builds two maps from each Item's Value attribute split on "###": the field behind the
        /// return value maps the first part to the second, and dicDMMucDich maps the second part to
        /// the whole split array. It returns null if the file is missing or any step throws.
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                // Once the cache holds any entry it is returned as is and pathFile is ignored. An
                // empty catalogue is therefore read again on every call.
                if (dicDMMucDichTmp.Count > 0)
                    return dicDMMucDichTmp;

                string pathMst = pathFile + @"\Catalogue_DM_Muc_dich_SD.xml";
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument xmlMst = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities that
                // the XML refers to.
                xmlMst.XmlResolver = null;

                // A missing file returns null and leaves both caches as they were.
                if (!File.Exists(pathMst))
                    return null;

                xmlMst.Load(pathMst);

                XmlNodeList lsMucDich = xmlMst.GetElementsByTagName("Item");
                foreach (XmlNode nodeMucDich in lsMucDich)
                {
                    string mucdich = nodeMucDich.Attributes["Value"].Value;
                    // "###" contains no regex metacharacters, so this is a literal split: "A###B"
                    // gives ["A","B"]. A value without "###" yields one element, so the next index
                    // read throws and the method returns null.
                    string[] arrMucDich = Regex.Split(mucdich, "###");
                    string arraySplit = arrMucDich[0];
                    string itemValue = arrMucDich[1];
                    // Add throws on a repeated first part, or on a repeated second part in the
                    // line below, so a catalogue with duplicate codes or texts makes the method
                    // return null.
                    dicTmp.Add(arraySplit, itemValue);
                    dic.Add(arrMucDich[1], arrMucDich);
                }
                // Both caches are assigned only after every item has been parsed, so a failure
                // part-way leaves them unchanged.
                dicDMMucDich = dic;
                dicDMMucDichTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same parsing as GetDMMucDich for the contract catalogue, except that items whose value
        /// has no "###" are skipped instead of making the method fail.
        /// </summary>
        public Dictionary<string, string> GetDMHopDong(string pathFile)
        {
            try
            {
                string pathMst = pathFile + @"\Catalogue_DM_Hop_dong.xml";

                // The path is built before this check but is not used when the cache is already
                // filled.
                if (dicDMHopDongTmp.Count > 0)
                    return dicDMHopDongTmp;

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument xmlMst = new XmlDocument();
                xmlMst.XmlResolver = null;

                if (!File.Exists(pathMst))
                    return null;

                xmlMst.Load(pathMst);

                XmlNodeList lsMst = xmlMst.GetElementsByTagName("Item");
                foreach (XmlNode nodeMst in lsMst)
                {
                    string mst = nodeMst.Attributes["Value"].Value;
                    string[] arrMst = Regex.Split(mst, "###");
                    // Skipping values with fewer than two parts avoids the index error that
                    // GetDMMucDich would hit. Duplicate keys still throw and make the method
                    // return null.
                    if (arrMst.Length > 1)
                    {
                        string strMst = arrMst[0];
                        string strTmp = arrMst[1];
                        dicTmp.Add(strMst, strTmp);
                        dic.Add(arrMst[1], arrMst);
                    }
                }
                // The part-to-array map and the first-to-second map are published together, and
                // only after a full parse.
                dicDMHopDong = dic;
                dicDMHopDongTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same parsing as GetDMHopDong for the contract-status catalogue, with the results cached
        /// in dicDMTTHopDong and dicDMTTHopDongTmp.
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                string pathMst = pathFile + @"\Catalogue_DM_trang_thai_HD.xml";

                // A filled cache short-circuits the read, whatever pathFile is passed.
                if (dicDMTTHopDongTmp.Count > 0)
                    return dicDMTTHopDongTmp;

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument xmlMst = new XmlDocument();
                xmlMst.XmlResolver = null;

                if (!File.Exists(pathMst))
                    return null;

                xmlMst.Load(pathMst);

                XmlNodeList lsMst = xmlMst.GetElementsByTagName("Item");
                foreach (XmlNode nodeMst in lsMst)
                {
                    string mst = nodeMst.Attributes["Value"].Value;
                    string[] arrMst = Regex.Split(mst, "###");
                    if (arrMst.Length > 1)
                    {
                        string strMst = arrMst[0];
                        string strTmp = arrMst[1];
                        dicTmp.Add(strMst, strTmp);
                        dic.Add(arrMst[1], arrMst);
                    }
                }
                dicDMTTHopDong = dic;
                dicDMTTHopDongTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion Tao Combox

        #region Private

        /// <summary>
        /// Splits [tuNgay, denNgay] into one [start, end] pair per calendar year, keyed from 0 for
        /// the start year up to the year difference, walking backward from the end year. For
        /// example, 15/03/2020 to 10/05/2022 gives 0:[15/03/2020, 31/12/2020], 1:[01/01/2021,
        /// 31/12/2021], 2:[01/01/2022, 10/05/2022].
        /// </summary>
        private Dictionary<int, string[]> splitKy(string tuNgay, string denNgay)
        {
            try
            {
                Dictionary<int, string[]> arrResult = new Dictionary<int, string[]>();

                string[] from = tuNgay.Split('/');
                string[] to = denNgay.Split('/');

                // Only the third "/" part, the year, is parsed. Day and month are copied as text.
                // Input with fewer than three parts throws, and the method returns null.
                int namDen = ConvertHelpers.ConvertToInt(to[2]);
                int soTabs = namDen - ConvertHelpers.ConvertToInt(from[2]);
                string[] tmp = new string[2];
                // The first pass, with namDen still at the end year, produces the end-year piece
                // that finishes on denNgay. Later passes produce full years, with each key one
                // lower than the last.
                while (soTabs > 0)
                {
                    tmp = new string[2];
                    if (namDen == ConvertHelpers.ConvertToInt(to[2]))
                    {
                        tmp[0] = "01/01/" + namDen;
                        tmp[1] = denNgay;
                        arrResult.Add(soTabs, tmp);
                        soTabs--;
                        namDen--;
                    }
                    else
                    {
                        tmp[0] = "01/01/" + namDen;
                        tmp[1] = "31/12/" + namDen;
                        arrResult.Add(soTabs, tmp);
                        soTabs--;
                        namDen--;
                    }
                }
                tmp = new string[2];
                tmp[0] = tuNgay;
                // After the loop soTabs is 0 and namDen is the start year. In the same-year case
                // the loop never runs, namDen still equals the end year, and the single entry is
                // [tuNgay, denNgay]. If the end year comes before the start year, soTabs is
                // negative and that single entry is stored under the negative key.
                tmp[1] = (namDen == ConvertHelpers.ConvertToInt(to[2])) ? denNgay : ("31/12/" + namDen);
                arrResult.Add(soTabs, tmp);

                return arrResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same split as splitKy, but it walks forward from the start year; in the same-year
        /// case it yields a single entry [tuNgay, denNgay].
        /// </summary>
        private Dictionary<int, string[]> splitKy1(string tuNgay, string denNgay)
        {
            // In the example 15/03/2020 to 10/05/2022 it gives the same three entries as splitKy.
            // If the end year is earlier than the start year, the loop does not run and the only
            // entry is 0:[tuNgay, denNgay].
            try
            {
                Dictionary<int, string[]> arrResult = new Dictionary<int, string[]>();

                string[] from = tuNgay.Split('/');
                string[] to = denNgay.Split('/');

                int tabId, namDen;
                tabId = 0;
                // namDen here holds the year being emitted, starting from the start year and
                // counting up.
                namDen = ConvertHelpers.ConvertToInt(from[2]);

                string[] tmp = new string[2];
                // The loop emits every year before the end year. Only the first piece, where tabId
                // is 0, keeps tuNgay as its start.
                while (ConvertHelpers.ConvertToInt(to[2]) - namDen > 0)
                {
                    tmp = new string[2];
                    if (tabId == 0)
                    {
                        tmp[0] = tuNgay;
                        tmp[1] = "31/12/" + namDen;
                        arrResult.Add(tabId, tmp);
                        tabId = tabId + 1;
                        namDen++;
                    }
                    else
                    {
                        tmp[0] = "01/01/" + namDen;
                        tmp[1] = "31/12/" + namDen;
                        arrResult.Add(tabId, tmp);
                        tabId = tabId + 1;
                        namDen++;
                    }
                }
                tmp = new string[2];
                // The last piece ends on denNgay. It starts on tuNgay only when no full-year piece
                // was emitted, that is, when both dates share a year.
                tmp[0] = (namDen == ConvertHelpers.ConvertToInt(from[2])) ? tuNgay : ("01/01/" + namDen);
                tmp[1] = denNgay;
                arrResult.Add(tabId, tmp);

                return arrResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #region InsertRows

        /// <summary>
        /// Inserts one sheet row at index frRow and fills it from the row above. It then moves
        /// every later table and static cell down by one and registers a default row in table
        /// iCurTable.
        /// </summary>
        public static void InsertTableRow(SheetView sView, int frRow, int frCol, int toRow, int toCol, int colCount, HTKKCMCSheetInfo sInfo, int iCurTable)
        {
            // The row must exist before CopyRange writes to it. The copy takes one row by colCount
            // columns from (frRow-1, frCol) to (toRow, toCol). Passing dataOnly false copies
            // formatting and formulas as well as values.
            sView.Rows.Add(frRow, 1);
            sView.CopyRange(frRow - 1, frCol, toRow, toCol, 1, colCount, false);

            // Static cells and tables that start after frRow are shifted so their stored positions
            // match the sheet again. Tables that start at or before frRow, normally including the
            // current one, keep their start.
            sInfo.IncrementStaticCell(frRow, 1);
            foreach (HTKKCMCTableInfo t in sInfo.Tables)
            {
                if (t.Location.DataLocationTemplateRowStart > frRow)
                    t.Increment(1);
            }

            // The index is frRow minus the table's template start plus 1. For example, a start of
            // 10 and frRow 12 gives addNewDefaultRow(3).
            sInfo.Tables[iCurTable].addNewDefaultRow(frRow - sInfo.Tables[iCurTable].Location.DataLocationTemplateRowStart + 1);
        }

        /// <summary>
        /// Removes rowCount sheet rows starting at frRow and moves later tables and static cells up
        /// by rowCount.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            // Any exception is swallowed with no log, unlike the other methods here.
            try
            {
                // A zero or negative count leaves both the sheet and the metadata untouched.
                if (rowCount > 0)
                {
                    sView.Rows.Remove(frRow, rowCount);

                    foreach (HTKKCMCTableInfo t in sInfo.Tables)
                    {
                        // The comparison uses frRow + 1, whereas InsertTableRow compares against
                        // frRow.
                        if (t.Location.DataLocationTemplateRowStart > frRow + 1)
                        {
                            t.Increment(rowCount * -1);
                        }
                    }
                    sInfo.IncrementStaticCell(frRow, rowCount * -1);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion InsertRows

        #endregion Private

        #region ButtonClick_<Sheet index>

        /// <summary>
        /// Handles clicks on sheet 0. A click on the checkbox at row index 46 rewrites the formulas
        /// for U54 to U62. A click on the checkbox at row index 44 sets or clears the formula in
        /// E49.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long idxRow, long idxCol)
        {
            try
            {
                // ColumnLettersToIndex appears to return a 1-based number, since 1 is subtracted
                // wherever it is compared with or used as a sheet column. So this test matches
                // column B, index 1, on row 47 as shown.
                if (idxRow == 46 && idxCol == HTKKFile.ColumnLettersToIndex("B") - 1)
                {
                    bool isKhaC = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[(int)idxRow, (int)idxCol].Value);
                    // Moving the active cell one column to the left, to index 0, takes focus off
                    // the checkbox after the click.
                    winFpSpread.Sheets[0].SetActiveCell((int)idxRow, (int)idxCol - 1);
                    string strU_54 = "U_54";
                    // "U_54" split on "_" gives column "U" and row 54, so the cell set is row
                    // index 53 in column U.
                    string[] arrU_54 = strU_54.Split('_');
                    // When unticked, U54 and U55 take rounded values from column AE. When ticked,
                    // they take them from column AF.
                    if (!isKhaC)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_54[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_54[0]) - 1].Formula =
                          "ROUND(AE54,0)";
                    else
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_54[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_54[0]) - 1].Formula =
                "ROUND(AF54,0)";

                    string strU_55 = "U_55";
                     string[] arrU_55 = strU_55.Split('_');
                    if (!isKhaC)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_55[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_55[0]) - 1].Formula =
                          "ROUND(AE55,0)";
                    else
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_55[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_55[0]) - 1].Formula =
                "ROUND(AF55,0)";
                    string strU_56 = "U_56";
                     string[] arrU_56 = strU_56.Split('_');
                    // U56 and U57 are both set to 5% of U55, rounded, whatever the checkbox state.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_56[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_56[0]) - 1].Formula =
                        "ROUND(U55*0.05,0)";
                    string strU_57 = "U_57";
                     string[] arrU_57 = strU_57.Split('_');
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_57[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_57[0]) - 1].Formula =
                        "ROUND(U55*0.05,0)";
                    string strU_59 = "U_59";
                     string[] arrU_59 = strU_59.Split('_');
                    // The U55<>0 guard prevents division by zero. For example, U57=100, U58=40 and
                    // U55=200 give ROUND(100*0.2*0.5,0)=10.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_59[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_59[0]) - 1].Formula =
                        "IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)";
                    string strU_62 = "U_62";
                     string[] arrU_62 = strU_62.Split('_');
                    // The result is floored at zero. For example, U57=100, U59=30 and U61=0 give
                    // 70, while U59=150 gives 0.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrU_62[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrU_62[0]) - 1].Formula =
                        "IF(U57-U59+U61>0,U57-U59+U61,0)";
                }
                // A second checkbox, at row index 44 in column B, controls whether E49 takes a
                // formula that refers to sheet 1.
                if (idxRow == 44 && idxCol == HTKKFile.ColumnLettersToIndex("B") - 1)
                {
                    // Element [1] of the returned array is used as the row index and element [0]
                    // as the column index.
                    int[] arrE_49 = GeneralFunctions.ArrayCellId("E_49");
                    int[] arrAJ_22 = GeneralFunctions.ArrayCellId("AJ_22");

                    // The formula is set only when the box is ticked and sheet 1 is visible.
                    // Otherwise E49 is emptied.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[(int)idxRow, (int)idxCol].Value)
                        && winFpSpread.Sheets[1].Visible)
                    {
                        string f = "";
                        // If "E_49" is not in dicFormulaTK, f becomes null, the Replace below
                        // throws, and the exception is logged.
                        dicFormulaTK.TryGetValue("E_49", out f);
                        winFpSpread.Sheets[0].Cells[arrE_49[1], arrE_49[0]].Formula = f.Replace("###", winFpSpread.Sheets[1].SheetName);
                    }
                    else
                    {
                        // Both the formula and the value are cleared, so no stale result stays in
                        // the cell.
                        winFpSpread.Sheets[0].Cells[arrE_49[1], arrE_49[0]].Formula = "";
                        winFpSpread.Sheets[0].Cells[arrE_49[1], arrE_49[0]].Value = "";
                    }
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long idxRow, long idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                // Column G holds the flag that decides whether a row starts a new number or
                // continues as a sub-number. Column B receives the number, and the AL text is
                // checked for "_".
                int colSTT = HTKKFile.ColumnLettersToIndex("G");
                int coltxtDiaChi_R135 = HTKKFile.ColumnLettersToIndex("B");

                int colbtConfirm_KT = HTKKFile.ColumnLettersToIndex("AL");
                int colChoosePreYear = HTKKFile.ColumnLettersToIndex("J");
                int colChooseAdsEnd = HTKKFile.ColumnLettersToIndex("I");
                string preValue = "";

                // The option handling runs only for clicks in column J or I. UpdateFormula_1
                // passes column 1, so its call does only the renumbering.
                if (idxCol == colChoosePreYear - 1 || idxCol == colChooseAdsEnd - 1)
                {
                    var ketctrc = sView.Cells[(int)idxRow, colChoosePreYear - 1].Value;
                    var ketcuoinam = sView.Cells[(int)idxRow, colChooseAdsEnd - 1].Value;
                    // Each check reads the column that was just clicked, so the two options on a
                    // row never stay ticked together.
                    if (ConvertHelpers.ConvertToBool(ketctrc) && idxCol == colChoosePreYear - 1)
                    {
                        sView.Cells[(int)idxRow, colChooseAdsEnd - 1].Value = false;
                    }
                    if (ConvertHelpers.ConvertToBool(ketcuoinam) && idxCol == colChooseAdsEnd - 1)
                    {
                        sView.Cells[(int)idxRow, colChoosePreYear - 1].Value = false;
                    }
                    sView.SetActiveCell((int)idxRow, (int)idxCol);
                }

                // preValue is declared outside this loop, so it carries over between tables. If a
                // table's first row is skipped for an empty G, numbering continues from the
                // previous table's last value.
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    HTKKCMCDataLocation location = table.Location;
                    int startRow = location.DataLocationTemplateRowStart;

                    List<HTKKCMCRowValue> rows = table.RowsValues;

                    // On the first run, when the sheet was not loaded from a data file, the first
                    // row's number is seeded with "0.0".
                    if (!sInfo.IsReadDataFile && isFirtLoad)
                    {
                        sView.Cells[startRow - 1, coltxtDiaChi_R135 - 1].Text = "0.0";
                    }

                    for (int i = 0; i < rows.Count; i++)
                    {
                        object valueVAIC = sView.Cells[startRow + i - 1, colSTT - 1].Value;
                        // Rows with an empty G value are skipped and leave preValue unchanged.
                        if (valueVAIC == null || HTKKFormater.isNullString(valueVAIC.ToString()))
                            continue;

                        // The first row restarts numbering: "1" when G is true, otherwise "0.0",
                        // so following unflagged rows become 0.1, 0.2 and so on.
                        if (i == 0)
                        {
                            if (ConvertHelpers.ConvertToBool(valueVAIC))
                            {
                                sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = "1";
                            }
                            else
                            {
                                sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = "0.0";
                            }
                            if (!HTKKFormater.isNullString(sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text))
                                preValue = sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text;
                        }
                        else
                        {
                            string dd = sView.Cells[startRow + i - 1, colbtConfirm_KT - 1].Text;
                            // This is a direct cast, not ConvertToBool as on the first row. A G
                            // value that is not a boxed bool throws here, and the whole pass ends
                            // in the logged catch.
                            if ((bool)valueVAIC)
                            {
                                // A flagged row takes the next whole number. For example, preValue
                                // "3.2" or "3" both give "4".
                                if (preValue.IndexOf(".") > 0)
                                {
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = (ConvertHelpers.ConvertToInt(preValue.Split('.')[0]) + 1) + "";
                                }
                                else
                                {
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = (ConvertHelpers.ConvertToInt(preValue) + 1) + "";
                                }
                            }
                            else
                            {
                                // An unflagged row whose AL text contains "_" gets an empty number
                                // and does not advance preValue.
                                if (dd.Trim().IndexOf("_") > -1)
                                {
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = "";
                                    continue;
                                }
                                object value = sView.Cells[startRow + i - 2, colSTT - 1].Value;
                                // An unflagged row takes the next sub-number. For example, "3.2"
                                // gives "3.3" and "3" gives "3.1".
                                if (preValue.IndexOf(".") > 0)
                                {
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = preValue.Split('.')[0] + "." + (ConvertHelpers.ConvertToInt(preValue.Split('.')[1]) + 1);
                                }
                                else
                                {
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text = (ConvertHelpers.ConvertToInt(preValue)) + ".1";
                                }
                            }
                            // The number just written becomes the base for the next row.
                            if (!HTKKFormater.isNullString(sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text))
                                preValue = sView.Cells[startRow + i - 1, coltxtDiaChi_R135 - 1].Text;
                        }
                    }
                }
                // Reached only if the pass finished without throwing, so a failed first pass seeds
                // "0.0" again on the next call.
                isFirtLoad = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion ButtonClick_<Sheet index>

        /// <summary>
        /// Handles deleted contracts on sheet 1 by clearing the column AE formula and setting 0 on
        /// matching rows of its first table, then renumbers the sheet. It returns true on success
        /// and rethrows any exception after logging it.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[1].Tables[0];

                int iRowDataStart1 = table1.Location.DataLocationTemplateRowStart;
                int iColJ = HTKKFile.ColumnLettersToIndex("E");
                int iColK = HTKKFile.ColumnLettersToIndex("F");
                int iColL = HTKKFile.ColumnLettersToIndex("G");
                int iColM = HTKKFile.ColumnLettersToIndex("H");
                int iColN = HTKKFile.ColumnLettersToIndex("I");
                int iColO = HTKKFile.ColumnLettersToIndex("J");
                int iColP = HTKKFile.ColumnLettersToIndex("K");
                int iColQ = HTKKFile.ColumnLettersToIndex("N");
                int iColR = HTKKFile.ColumnLettersToIndex("P");
                int iColS = HTKKFile.ColumnLettersToIndex("S");
                int iColT = HTKKFile.ColumnLettersToIndex("T");
                int iColU = HTKKFile.ColumnLettersToIndex("U");
                int iColV = HTKKFile.ColumnLettersToIndex("V");
                int iColW = HTKKFile.ColumnLettersToIndex("W");
                int iColX = HTKKFile.ColumnLettersToIndex("X");
                int iColY = HTKKFile.ColumnLettersToIndex("Y");
                int iColZ = HTKKFile.ColumnLettersToIndex("Z");
                int iColAA = HTKKFile.ColumnLettersToIndex("AA");
                int iColAB = HTKKFile.ColumnLettersToIndex("AB");
                int iColAC = HTKKFile.ColumnLettersToIndex("AC");
                int iColAD = HTKKFile.ColumnLettersToIndex("AD");
                int iColAE = HTKKFile.ColumnLettersToIndex("AE");
                int iColAF = HTKKFile.ColumnLettersToIndex("AF");
                int iColAG = HTKKFile.ColumnLettersToIndex("AG");
                int iColAI = HTKKFile.ColumnLettersToIndex("AI");
                int iColAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int iColDeleteCheck = HTKKFile.ColumnLettersToIndex("AL");

                #region [Xử lí xoá hợp đồng]

                // The map is reset before GetRowDelete runs, and the loop below reads it as
                // GetRowDelete leaves it.
                deletedContracts = new Dictionary<string, string>();
                GetRowDelete(winFpSpread, ToKhaiInfo);
                foreach (KeyValuePair<string, string> item in deletedContracts)
                {
                    string[] key = new string[2] { "0", "0" };
                    // Keys with neither "." nor "_" are skipped. Only their first part, split on
                    // "." or "_", is used for matching. When both separators occur, the "_" split
                    // is the one kept.
                    if (item.Key.IndexOf(".") == -1 && item.Key.IndexOf("_") == -1)
                        continue;
                    if (item.Key.IndexOf(".") > -1)
                        key = item.Key.Split('.');

                    if (item.Key.IndexOf("_") > -1)
                        key = item.Key.Split('_');

                    // Every row of the first table is checked against each key, so the work grows
                    // with keys times rows.
                    for (int j = 0; j < table1.RowsValues.Count; j++)
                    {
                        // GetValueCustom is called with the 1-based start row and column, while
                        // the cell writes below subtract 1 for the 0-based sheet index.
                        string strDeleteCellValue = GeneralFunctions.GetValueCustom(sView,
                            table1.Location.DataLocationTemplateRowStart + j, iColDeleteCheck, "0");
                        if (HTKKFormater.isNullString(strDeleteCellValue))
                            continue;
                        // A row matches when the first part of its AL text equals the first part
                        // of the key. For example, key "3.1" matches AL values such as "3" or
                        // "3.2", but not "30.1". Of those, only values containing "." are then
                        // cleared.
                        if (strDeleteCellValue.Split('.', '_')[0] != key[0])
                            continue;

                        // Only rows whose AL text contains "." are cleared. The formula is removed
                        // first so that the value 0 stays.
                        if (strDeleteCellValue.IndexOf(".") > -1)
                        {
                            sView.Cells[table1.Location.DataLocationTemplateRowStart + j - 1, iColAE - 1].Formula = "";
                            sView.Cells[table1.Location.DataLocationTemplateRowStart + j - 1, iColAE - 1].Value = 0;
                        }
                    }
                }
                // Resetting the map again stops later code from seeing keys that have already been
                // handled.
                deletedContracts = new Dictionary<string, string>();

                ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1, 1);

                #endregion [Xử lí xoá hợp đồng]

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is rethrown after logging, unlike the other methods here, which
                // log and return.
                throw ex;
            }
        }
    }
}
