/*
 * Loads tax catalogs from XML and JSON files into dictionaries for the declaration's dropdowns,
 * and keeps the appendix flags and row layout of the declaration sheets in step. Every loader
 * first returns its cached dictionary if that dictionary is non-empty, and logs any exception and
 * returns null. Most loaders store two results in instance fields: a code-to-display-name
 * dictionary, which is also returned, and a display-name-to-fields lookup. The two list-driven
 * loaders read each PathDm either as a JSON config plus a JSON item list, or as a legacy XML file
 * of "###"-separated cells. The Refresh_n and ClearData_n handlers write 0/1 flags on sheet 0 and
 * rerun shared checks and sums, while the static helpers remove rows or renumber a table's
 * sequence column.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml;

using HTKKDanhmuc;
using HTKKSerializer;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    {
        /// <summary>
        /// Builds the display dictionary for the mineral and environment catalog from every PathDm
        /// entry. It first collects the selected items from all entries into one list, then gives
        /// each item a composite key and a display name made unique by code. It fills
        /// mineralEnvironmentNames (key to name), bvmtLookup (name to a ten-field array) and
        /// environmentItems. Returns null if the list is null or empty, if a JSON entry has no
        /// usable config, or on any exception.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                // The flag is set on every call, including calls that return the cached
                // dictionary.
                isNewCatalog = true;
                // The cache test is by count, so an empty result is rebuilt on each call.
                if (mineralEnvironmentNames.Count > 0)
                    return mineralEnvironmentNames;
                // The item list is reset before the input checks, so a call that returns null
                // early leaves environmentItems empty.
                environmentItems = new List<CatalogItem>();
                CatalogItem r;
                List<CatalogItem> _lstDm = new List<CatalogItem>();
                Dictionary<string, string[]> tmpDic = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                Serializer serializer = new Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm p in pathDms)
                {
                    if (p == null)
                        continue;

                    // JSON branch: the config comes from pathSaveDataFile, or from pathSaveInt
                    // when that file is missing, and the items come from pathDataDm.
                    if (p.dmNew)
                    {
                        // Entries without a data path or a fallback config path are skipped rather
                        // than failing the whole call.
                        if (HTKKFormater.isNullString(p.pathDataDm) || HTKKFormater.isNullString(p.pathSaveInt))
                            continue;
                        string filePath = p.pathSaveDataFile;
                        if (!File.Exists(filePath)) filePath = p.pathSaveInt;
                        String jso = File.ReadAllText(filePath);

                        dmconfig dmconfig = serializer.Deserialize<dmconfig>(jso);
                        jso = File.ReadAllText(p.pathDataDm);
                        danhmuc dm2 = serializer.Deserialize<danhmuc>(jso);
                        // Both files must give non-empty content; otherwise this entry adds
                        // nothing and the loop moves on.
                        if (dm2 != null && dm2.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<CatalogItem> itsBVMT = dm2.items;
                            CatalogConfigEntry df = null;
                            // The first config entry whose type equals the catalog's type is used;
                            // later matches are ignored.
                            foreach (CatalogConfigEntry dmc in dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmc.type) && dmc.type.Equals(dm2.type))
                                {
                                    df = dmc;
                                    break;
                                }
                            }

                            // A missing or cell-less config ends the whole call with null,
                            // discarding items already gathered from earlier entries.
                            if (df == null || df.cells == null || df.cells.Count == 0)
                                return null;
                            for (int j = 0; j < itsBVMT.Count; j++)
                            {
                                CatalogItem cItem = itsBVMT[j];
                                r = cItem;
                                // With an empty active list, items are chosen by their own check
                                // flag; otherwise by membership in the active list.
                                if (HTKKFormater.isNullString(df.active))
                                {
                                    // Convert.ToBoolean accepts "true"/"false" in any case; any
                                    // other non-empty text throws, which the outer catch turns
                                    // into a null result.
                                    if (!HTKKFormater.isNullString(cItem.check) && Convert.ToBoolean(cItem.check))
                                    {
                                        _lstDm.Add(cItem);
                                    }
                                }
                                else
                                {
                                    // Membership is tested with tilde delimiters, so an active
                                    // string such as "~3~7~" selects ids 3 and 7 but not 37.
                                    if (df.active.IndexOf("~" + cItem.id + "~") > -1)
                                    {
                                        _lstDm.Add(cItem);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Legacy XML branch: reads pathSaveDataFileOld, or pathSaveIntOld when
                        // that file is missing.
                        String fileName = p.pathSaveDataFileOld;
                        if (!File.Exists(fileName)) fileName = p.pathSaveIntOld;
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(fileName);

                        XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in xmlNodeList)
                        {
                            // Each Cell's Value attribute holds fields separated by "###". Fields
                            // 0 to 4 are id, code, name, unit and rate, so an active row with
                            // fewer than five fields throws and the call returns null.
                            string value = xmlNode.Attributes["Value"].Value;
                            string[] tmpArray = Regex.Split(value, "###");
                            // Only rows whose last field is "1" are taken.
                            if (tmpArray[tmpArray.Length - 1] == "1")
                            {
                                var cItem = new CatalogItem();
                                cItem.id = tmpArray[0];
                                cItem.ma = tmpArray[1];
                                cItem.ten = tmpArray[2];
                                cItem.dvt = tmpArray[3];
                                cItem.thuesuat = tmpArray[4];
                                // For the checked year and period type, every active legacy row is
                                // skipped, so this branch contributes nothing.
                                if (declarationYear.Equals("2019") && declarationPeriodType.Equals("Y"))
                                {
                                    continue;
                                }
                                _lstDm.Add(cItem);
                            }
                        }
                    }
                }

                // Each item gets a key and a display name, and the first item per key wins.
                if (_lstDm != null && _lstDm.Count > 0)
                {
                    CatalogItem iTem;
                    foreach (CatalogItem item in _lstDm)
                    {
                        iTem = item;
                        DuplicateNameFilter nameFilter = new DuplicateNameFilter();
                        nameFilter.Name = iTem.ten;
                        // Finds all items in the combined list with the same name, including the
                        // item itself, so a count above one means the name is shared.
                        var lstSameName = _lstDm.FindAll(nameFilter.MatchesAltItemName);
                        if (lstSameName != null && lstSameName.Count > 1)
                        {
                            // Shared names get the code appended: two items named "A" with codes
                            // X1 and X2 become "A( X1 )" and "A( X2 )".
                            nameFilter.Name = nameFilter.Name + "( " + iTem.ma + " )";
                        }
                        // Key joins id, code, rate, minimum price and the last field with
                        // underscores; for id 5, code K1, rate 10 and two empty fields it is
                        // "5_K1_10__".
                        string key = iTem.id + "_" + iTem.ma + "_" + iTem.thuesuat + "_" + iTem.giatoithieu + "_" + iTem.cqtgia;
                        string[] tmp = new string[] { key, iTem.ma, nameFilter.Name, iTem.dvt, iTem.thuesuat, "0", "1", iTem.matieumuc, iTem.giatoithieu, iTem.giatoida };
                        // The item's id is overwritten with the composite key before the duplicate
                        // test, so duplicates are also rewritten. Items read back through
                        // GetItemDm_GetDMKSBVMT carry this key as their id.
                        iTem.id = key;
                        // Items whose key is already present are not added to the dictionaries or
                        // to environmentItems.
                        if (dm.ContainsKey(key))
                            continue;
                        string value2 = tmp[2];
                        dm.Add(key, value2);
                        // Different keys can share a display name; the lookup keeps the array of
                        // the first of them.
                        if (!tmpDic.ContainsKey(value2))
                        {
                            tmpDic.Add(value2, tmp);
                        }
                        environmentItems.Add(iTem);
                    }
                }

                // The lookup and the cache are assigned only after the whole build succeeds.
                bvmtLookup = tmpDic;
                mineralEnvironmentNames = dm;
                return dm;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or bad JSON, is logged and returns null
                // without replacing the cached fields.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the list built by GetDMKSBVMTNew, in which each id has been replaced by its
        /// composite key; before that method runs, the list is whatever the field holds.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return environmentItems;
        }

        /// <summary>
        /// Reads each Item element's lowercase "value" attribute from the XML file and numbers the
        /// entries from one in document order. It caches the result in unitNames.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (unitNames.Count > 0)
                    return unitNames;
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(pathFile);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                int num = 0;
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string value = xmlNode.Attributes["value"].Value;
                    num++;
                    // Keys are running counters, so three Items give keys "1", "2" and "3"; a
                    // missing value attribute throws and the call returns null.
                    dictionary.Add(num.ToString(), value);
                }
                unitNames = dictionary;
                return dictionary;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same body as GetDMDonVi and the same unitNames cache, so once either method has filled
        /// it, both return that dictionary without reading their own path.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (unitNames.Count > 0)
                    return unitNames;
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(pathFile);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                int num = 0;
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string value = xmlNode.Attributes["value"].Value;
                    num++;
                    dictionary.Add(num.ToString(), value);
                }
                unitNames = dictionary;
                return dictionary;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Removes rowCount rows starting at the zero-based sheet row frRow, then shifts the stored
        /// table and static-cell positions up by the same count so that later lookups point at the
        /// moved rows.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            if (rowCount == 0)
                return;
            // The rows are removed before the metadata is shifted, so both describe the same
            // layout when this method returns.
            sView.Rows.Remove(frRow, rowCount);
            foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
            {
                // Only tables whose template start row is greater than frRow + 1 are shifted. With
                // frRow 10 and rowCount 3, a table starting at 12 moves to 9, while one starting
                // at 11 stays.
                if (tableInfo.Location.DataLocationTemplateRowStart > frRow + 1)
                {
                    tableInfo.Increment(rowCount * -1);
                }
            }
            // Static cells are adjusted by the sheet info itself, given the removal row and a
            // negative count.
            sInfo.IncrementStaticCell(frRow, rowCount * -1);
        }

        /// <summary>
        /// Writes sequence numbers into a table's STT column, one per entry in RowsValues. Rows
        /// start at the template start row, and the one-based row and column values are turned into
        /// zero-based sheet indices.
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int index = 0; index < tableInfo.RowsValues.Count; ++index)
                {
                    if (tableInfo.CellTableSTT != null)
                    {
                        // With a parent STT cell, numbers are prefixed by its value: a value of
                        // "2" gives "2.1", "2.2" and so on; without one, rows get "1", "2", and so
                        // on.
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + index - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (index + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + index - 1, tableInfo.iColumnSTT - 1].Text = (index + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                // A failure stops numbering at that row; rows already written keep their new text.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Picks the newest environmental-protection tax catalog that is in force by the end of the
        /// declaration period, loads Catalogue_DM_thue_BVMT_&lt;code&gt;.xml from pathFile, and
        /// caches a code-to-name dictionary plus a name-to-fields lookup.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string dateDm;
                string iCode = "";
                // Each entry is a month-year code: the first two characters are the month and the
                // rest is the year. The list order does not matter, because every entry is
                // compared.
                dateDm = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                string[] listDates = dateDm.Split('#');
                DateTime toiDaTg, tgi;

                // The search starts from the earliest entry's date, and the >= test lets that
                // entry qualify, so any period from then on finds a code.
                DateTime tgiMax = new DateTime(1900, 1, 1);

                int nm = ConvertHelpers.ConvertToInt(PeriodInfo.Nam);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang);

                // The cache is checked after the period is parsed but does not depend on it, so
                // once filled, calls for other periods get the same dictionary.
                if (environmentTaxNames.Count > 0)
                    return environmentTaxNames;
                string strFile = "";
                // For monthly and daily periods the cutoff is the last day of the period's month:
                // adding one month to the first day and subtracting one day.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    toiDaTg = new DateTime(nm, thang, 1);
                    toiDaTg = toiDaTg.AddMonths(1);
                    toiDaTg = toiDaTg.AddDays(-1);
                    for (int i = 0; i < listDates.Length; i++)
                    {
                        tgi = new DateTime(ConvertHelpers.ConvertToInt(listDates[i].Substring(2)), ConvertHelpers.ConvertToInt(listDates[i].Substring(0, 2)), 1);
                        // An entry qualifies when its first-of-month is on or before the cutoff,
                        // and the latest qualifying entry wins. For month 6, an entry for month 5
                        // of that year qualifies and one for month 7 does not.
                        if (DateTime.Compare(toiDaTg, tgi) >= 0)
                        {
                            if (DateTime.Compare(tgi, tgiMax) >= 0)
                            {
                                tgiMax = tgi;
                                iCode = listDates[i];
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    toiDaTg = new DateTime(nm, 12, 1);
                    toiDaTg = toiDaTg.AddMonths(1);
                    toiDaTg = toiDaTg.AddDays(-1);
                    // This year is given a fixed catalog code instead of the search.
                    if (PeriodInfo.Nam == "2020")
                    {
                        iCode = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < listDates.Length; i++)
                        {
                            tgi = new DateTime(ConvertHelpers.ConvertToInt(listDates[i].Substring(2)), ConvertHelpers.ConvertToInt(listDates[i].Substring(0, 2)), 1);
                            if (DateTime.Compare(toiDaTg, tgi) >= 0)
                            {
                                if (DateTime.Compare(tgi, tgiMax) >= 0)
                                {
                                    tgiMax = tgi;
                                    iCode = listDates[i];
                                }
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int Quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy);
                    // Three months are added to the quarter's first day, so the cutoff is the
                    // last day of the quarter.
                    toiDaTg = GeneralFunctions.GetNgayDauQuy(Quy, nm, 1, 1);
                    toiDaTg = toiDaTg.AddMonths(3);
                    toiDaTg = toiDaTg.AddDays(-1);
                    for (int i = 0; i < listDates.Length; i++)
                    {
                        tgi = new DateTime(ConvertHelpers.ConvertToInt(listDates[i].Substring(2)), ConvertHelpers.ConvertToInt(listDates[i].Substring(0, 2)), 1);
                        if (DateTime.Compare(toiDaTg, tgi) >= 0)
                        {
                            if (DateTime.Compare(tgi, tgiMax) >= 0)
                            {
                                tgiMax = tgi;
                                iCode = listDates[i];
                            }
                        }
                    }
                }
                // A period type other than M, D, Y or Q leaves the code empty, so the path ends in
                // "_" before ".xml".
                strFile = pathFile + "\\Catalogue_DM_thue_BVMT_" + iCode + ".xml";
                Dictionary<string, string[]> tmpDic = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                // A missing file returns null and leaves the cache empty, so the next call
                // retries.
                if (!File.Exists(strFile))
                    return null;
                xmlDocument.Load(strFile);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // Dictionary.Add throws on a repeated code or a repeated name, and a value
                    // with fewer than two fields throws; either makes the whole call return null.
                    string value = xmlNode.Attributes["Value"].Value;
                    string[] tmpArray = Regex.Split(value, "###");
                    string key = tmpArray[0];
                    string value2 = tmpArray[1];
                    dm.Add(key, value2);
                    tmpDic.Add(tmpArray[1], tmpArray);
                }
                // The cached fields are assigned only after all items load.
                envProtectionTaxMap = tmpDic;
                environmentTaxNames = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the business-line catalog from the given file path. Each Cell's "###"-separated
        /// Value is taken only when field 2 is "1", mapping field 0 (code) to field 1 (name), and
        /// the name is also mapped to the full field array.
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                string strFile = pathFile;
                if (dicDMNganhNgheKDTmp.Count > 0)
                    return dicDMNganhNgheKDTmp;
                Dictionary<string, string[]> tmpDic = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                if (!File.Exists(strFile))
                    return null;
                xmlDocument.Load(strFile);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string value = xmlNode.Attributes["Value"].Value;
                    string[] tmpArray = Regex.Split(value, "###");
                    // Rows with fewer than three fields are skipped instead of throwing.
                    if (tmpArray.Length > 2 && tmpArray[2] == "1")
                    {
                        string key = tmpArray[0];
                        string value2 = tmpArray[1];
                        // A duplicate code or name throws and the call returns null, because Add
                        // is used without a key check.
                        dm.Add(key, value2);
                        tmpDic.Add(tmpArray[1], tmpArray);
                    }
                }
                dicDMNganhNgheKD = tmpDic;
                dicDMNganhNgheKDTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the business-line group catalog from DM_NHOMNGANHNGHE.xml inside the given folder.
        /// Every Item with at least two fields is taken, since no active flag is read here.
        /// </summary>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                string strFile = pathFile + "\\DM_NHOMNGANHNGHE.xml";
                if (dicDMNhomNganhNgheKDTmp.Count > 0)
                    return dicDMNhomNganhNgheKDTmp;
                Dictionary<string, string[]> tmpDic = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                if (!File.Exists(strFile))
                    return null;
                xmlDocument.Load(strFile);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string value = xmlNode.Attributes["Value"].Value;
                    string[] tmpArray = Regex.Split(value, "###");
                    // Values with only one field are skipped.
                    if (tmpArray.Length > 1)
                    {
                        string key = tmpArray[0];
                        string value2 = tmpArray[1];
                        dm.Add(key, value2);
                        tmpDic.Add(tmpArray[1], tmpArray);
                    }
                }
                dicDMNhomNganhNgheKD = tmpDic;
                dicDMNhomNganhNgheKDTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the excise tax catalog from the given file path into dicDMThueDBTmp (code to "name
        /// (rate%)") and dicDMThueDB (that display text to all fields). It shares that cache with
        /// GetDMThueTieuThuDBNew.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string strFile = pathFile;
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> tmpDic = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                if (!File.Exists(strFile))
                    return null;
                xmlDocument.Load(strFile);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string value = xmlNode.Attributes["Value"].Value;
                    string[] tmpArray = Regex.Split(value, "###");
                    // A row needs at least five fields, because field 1 is the key, field 2 the
                    // name and field 4 the rate.
                    if (tmpArray.Length > 4)
                    {
                        string key = tmpArray[1];
                        // Name "X" and rate "10" give "X (10%)", without a space before the
                        // percent sign.
                        string value2 = tmpArray[2].Trim() + " (" + tmpArray[4].Trim() + "%)";
                        // Repeated codes or display texts keep the first row instead of throwing.
                        if (!dm.ContainsKey(key))
                            dm.Add(key, value2);
                        if (!tmpDic.ContainsKey(value2))
                            tmpDic.Add(value2, tmpArray);
                    }
                }
                dicDMThueDB = tmpDic;
                dicDMThueDBTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// List-driven excise catalog loader that reads the same JSON and legacy formats as
        /// GetDMKSBVMTNew but keys by code. It fills dicDMThueDBTmp with code to name-plus-rate and
        /// dicDMThueDB with display text to a seven-field array. It shares that cache with
        /// GetDMThueTieuThuDB, so whichever runs first decides what both return.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                CatalogItem r;
                Dictionary<string, string[]> tmpDic = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                Serializer serializer = new Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm p in pathDms)
                {
                    if (p == null)
                        continue;

                    // Config and item files are found the same way as in GetDMKSBVMTNew, with the
                    // same fallback and the same early null for a missing config.
                    if (p.dmNew)
                    {
                        if (HTKKFormater.isNullString(p.pathDataDm) || HTKKFormater.isNullString(p.pathSaveInt))
                            continue;
                        string filePath = p.pathSaveDataFile;
                        if (!File.Exists(filePath)) filePath = p.pathSaveInt;
                        String jso = File.ReadAllText(filePath);

                        dmconfig dmconfig = serializer.Deserialize<dmconfig>(jso);
                        jso = File.ReadAllText(p.pathDataDm);
                        danhmuc dm2 = serializer.Deserialize<danhmuc>(jso);
                        if (dm2 != null && dm2.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<CatalogItem> itsBVMT = dm2.items;
                            CatalogConfigEntry df = null;
                            foreach (CatalogConfigEntry dmc in dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmc.type) && dmc.type.Equals(dm2.type))
                                {
                                    df = dmc;
                                    break;
                                }
                            }

                            // Returning here drops everything gathered from earlier entries.
                            if (df == null || df.cells == null || df.cells.Count == 0)
                                return null;
                            for (int j = 0; j < itsBVMT.Count; j++)
                            {
                                CatalogItem cItem = itsBVMT[j];
                                r = cItem;
                                if (HTKKFormater.isNullString(df.active))
                                {
                                    // Convert.ToBoolean throws on non-boolean text, which makes
                                    // the whole call return null.
                                    if (!HTKKFormater.isNullString(cItem.check) && Convert.ToBoolean(cItem.check))
                                    {
                                        // Array layout: id, code, name, unit, rate, then the
                                        // constants "0" and "1".
                                        string[] tmpArray = new string[7] { cItem.id, cItem.ma, cItem.ten, cItem.dvt, cItem.thuesuat, "0", "1" };
                                        string key = tmpArray[1];
                                        string value2 = tmpArray[2];
                                        if (!String.IsNullOrEmpty(cItem.thuesuat))
                                        {
                                            // With rate "10", name "X" becomes "X (10 %)", with a
                                            // space before the percent sign, unlike
                                            // GetDMThueTieuThuDB.
                                            value2 = value2 + " (" + cItem.thuesuat + " %)";
                                        }
                                        // The parent code and the full item list are passed with
                                        // both dictionaries by reference before the item itself is
                                        // added. Because of the key checks that follow, any entry
                                        // already present under the item's code or display text is
                                        // kept.
                                        GeneralFunctions.GetParentDanhMuc(ref dm, ref tmpDic, cItem.macha, dm2.items);
                                        // The first item per code, and the first per display text,
                                        // wins across all entries.
                                        if (!dm.ContainsKey(key))
                                            dm.Add(key, value2);
                                        if (!tmpDic.ContainsKey(value2))
                                            tmpDic.Add(value2, tmpArray);
                                    }
                                }
                                else
                                {
                                    if (df.active.IndexOf("~" + cItem.id + "~") > -1)
                                    {
                                        // This branch needs the check text to be exactly "true";
                                        // a null check skips the item.
                                        if ("true".Equals(cItem.check))
                                        {
                                            string[] tmpArray = new string[7] { cItem.id, cItem.ma, cItem.ten, cItem.dvt, cItem.thuesuat, "0", "1" };
                                            string key = tmpArray[1];
                                            string value2 = tmpArray[2];
                                            if (!String.IsNullOrEmpty(cItem.thuesuat))
                                            {
                                                value2 = value2 + " (" + cItem.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dm, ref tmpDic, cItem.macha, dm2.items);
                                            if (!dm.ContainsKey(key))
                                                dm.Add(key, value2);
                                            if (!tmpDic.ContainsKey(value2))
                                                tmpDic.Add(value2, tmpArray);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Legacy XML entries: pathSaveDataFileOld, or pathSaveIntOld when that
                        // file is missing, with "###"-separated Cell values where field 1 is the
                        // code and field 2 the name.
                        String fileName = p.pathSaveDataFileOld;
                        if (!File.Exists(fileName)) fileName = p.pathSaveIntOld;
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(fileName);
                        XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in xmlNodeList)
                        {
                            string value = xmlNode.Attributes["Value"].Value;
                            string[] tmpArray = Regex.Split(value, "###");
                            if (tmpArray.Length > 2)
                            {
                                // Legacy rows need at least three fields and a last field of "1";
                                // index 4 is read as the rate when present, otherwise the rate is empty.
                                if (tmpArray[tmpArray.Length - 1] == "1")
                                {
                                    string key = tmpArray[1];
                                    string value2 = tmpArray[2].Trim();
                                    string thuesuat = tmpArray.Length > 4 ? tmpArray[4].Trim() : "";
                                    if (!String.IsNullOrEmpty(thuesuat))
                                    {
                                        value2 = value2 + " (" + thuesuat + " %)";
                                    }
                                    if (!dm.ContainsKey(key))
                                        dm.Add(key, value2);
                                    if (!tmpDic.ContainsKey(value2))
                                        tmpDic.Add(value2, tmpArray);
                                }
                            }
                        }
                    }
                }


                // Both fields are replaced only after all entries load without an exception.
                dicDMThueDB = tmpDic;
                dicDMThueDBTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Refresh handler for sheet 1: runs the appendix check, clears the data for items 28 to
        /// 31, then rechecks the appendix choice against the period on sheet 0, in that order. An
        /// exception in one step skips the later steps and is only logged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                SheetView svTKhai = winFpSpread.Sheets[1];
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh handler for sheet 2: only reruns the appendix-choice check on sheet 0.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Refresh handler for sheet 3: writes 1 to the sheet-0 flag cell when SheetInfos[3] is
        /// present and 0 when it is null, then recalculates the declaration columns 28 to 31 (b,
        /// d).
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                // The position array holds the column at index 0 and the row at index 1.
                FarPoint.Win.Spread.Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_3[1], cellPhuLuc01_3[0]];
                int exist = (ToKhaiInfo.SheetInfos[3] == null ? 0 : 1);
                cell.Value = exist;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same as Refresh_3 for appendix sheet 4, using SheetInfos[4] and the cellPhuLuc01_4
        /// position.
        /// </summary>
        public void Refresh_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                FarPoint.Win.Spread.Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]];
                int exist = (ToKhaiInfo.SheetInfos[4] == null ? 0 : 1);
                cell.Value = exist;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same as Refresh_3 for appendix sheet 5, using SheetInfos[5] and the cellPhuLuc01_5
        /// position.
        /// </summary>
        public void Refresh_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                FarPoint.Win.Spread.Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_5[1], cellPhuLuc01_5[0]];
                int exist = (ToKhaiInfo.SheetInfos[5] == null ? 0 : 1);
                cell.Value = exist;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Clear handler for sheet 1: runs the first two steps of Refresh_1, without the final
        /// appendix-choice check.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same body as Refresh_3: recomputes the sheet-3 flag from SheetInfos[3] and reruns the
        /// columns 28 to 31 calculation.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_3[1], cellPhuLuc01_3[0]];
                int exist = (ToKhaiInfo.SheetInfos[3] == null ? 0 : 1);
                cell.Value = exist;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same body as Refresh_4, for sheet 4.
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]];
                int exist = (ToKhaiInfo.SheetInfos[4] == null ? 0 : 1);
                cell.Value = exist;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same body as Refresh_5, for sheet 5.
        /// </summary>
        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_5[1], cellPhuLuc01_5[0]];
                int exist = (ToKhaiInfo.SheetInfos[5] == null ? 0 : 1);
                cell.Value = exist;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Predicate holder for List.FindAll: Name is set before the search, and MatchesAltItemName
        /// tests each item against it.
        /// </summary>
        private sealed class DuplicateNameFilter
        {
            public string Name;

            /// <summary>
            /// Uses ordinal, case-sensitive string.Equals; an item with a null name throws, which
            /// GetDMKSBVMTNew's catch turns into a null result.
            /// </summary>
            public bool MatchesAltItemName(CatalogItem obj)
            {
                return obj.ten.Equals(Name);
            }
        }
    }
}
