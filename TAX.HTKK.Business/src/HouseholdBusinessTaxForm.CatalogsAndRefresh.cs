/*
 * Loads a set of catalogs from XML files into dictionaries cached on the form, and handles the
 * per-sheet refresh and clear events of a spreadsheet-based declaration. Each catalog getter first
 * returns its cached short map if that map is non-empty. Otherwise it parses the file or files and
 * stores two maps in paired fields: a short id-to-display map and a fuller map of string arrays
 * keyed by display text or code. It then returns the short map, or logs and returns null if
 * anything throws. The Refresh_n and ClearData_n handlers set appendix flag cells on sheet 0 and
 * call shared recalculation and validation helpers. The static helpers keep table metadata and STT
 * numbering in step with the grid when rows are removed.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using HTKKSerializer;
using HTKKDanhmuc;
namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        #region Hàm xử lý
        /// <summary>
        /// Merges the selected items from every PathDm entry into one list, then builds
        /// composite-id keys and display names. It fills _dmBVMTData, mineralEnvTaxCatalog and the
        /// cache dicDMKSBVMTTmp, and returns the composite-id-to-display-name map.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                //2019_3.6
                isNewCatalog = true;
                // Once filled, the cache is returned and pathDms is ignored. An empty result is
                // stored as an empty map, so the next call loads again.
                if (this.dicDMKSBVMTTmp.Count > 0) return dicDMKSBVMTTmp;
                // Reset before the argument check, so a call with null or empty pathDms leaves
                // _dmBVMTData empty. A call answered from the cache keeps the list from the
                // earlier load.
                this._dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
                List<HTKKDanhmuc.CatalogItem> data = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dicKq = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKqtmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                HTKKDanhmuc.CatalogItem dmitem;
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                string pathCf, xmlDm;
                HTKKDanhmuc.dmconfig dmConfig;
                HTKKDanhmuc.danhmuc dmData;
                List<HTKKDanhmuc.CatalogItem> lisDmItem;
                HTKKDanhmuc.CatalogConfigEntry dmCfChuan;
                foreach (var pdm in pathDms)
                {
                    if (pdm == null)
                        continue;
                    if (pdm.dmNew)
                    {
                        // New-format entries need both the data path and pathSaveInt; entries
                        // missing either are skipped without error.
                        if (HTKKFormater.isNullString(pdm.pathDataDm) || HTKKFormater.isNullString(pdm.pathSaveInt)) continue;
                        // The config comes from pathSaveDataFile when that file exists, otherwise
                        // from pathSaveInt. If neither exists, ReadAllText throws and the whole
                        // method logs and returns null.
                        pathCf = pdm.pathSaveDataFile;
                        if (!File.Exists(pathCf))
                            pathCf = pdm.pathSaveInt;
                        xmlDm = File.ReadAllText(pathCf);
                        dmConfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(xmlDm);
                        xmlDm = File.ReadAllText(pdm.pathDataDm);
                        dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(xmlDm);
                        // Entries whose data or config deserializes to null or has no items or
                        // config rows add nothing. A null items or dmcfs list throws here and ends
                        // in the catch.
                        if (dmData != null && dmData.items.Count > 0
                            && dmConfig != null && dmConfig.dmcfs.Count > 0)
                        {

                            lisDmItem = dmData.items;
                            dmCfChuan = null;
                            // Uses the first config entry whose type equals the data file's type.
                            // Later matches are ignored.
                            foreach (HTKKDanhmuc.CatalogConfigEntry dmf in dmConfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmf.type) && dmf.type.Equals(dmData.type))
                                {
                                    dmCfChuan = dmf;
                                    break;
                                }
                            }
                            // Returning here abandons the whole load, including items gathered
                            // from earlier entries, and leaves both result fields unchanged.
                            if (dmCfChuan == null || dmCfChuan.cells == null || dmCfChuan.cells.Count == 0)
                                return null;
                            for (int k = 0; k < lisDmItem.Count; k++)
                            {
                                HTKKDanhmuc.CatalogItem i = lisDmItem[k];
                                dmitem = i;
                                // With no active list, an item is taken when its check text
                                // converts to true. Convert.ToBoolean accepts only "true" or
                                // "false" (any case), so any other text such as "1" throws and the
                                // method returns null.
                                if (HTKKFormater.isNullString(dmCfChuan.active))
                                {
                                    if (!HTKKFormater.isNullString(i.check) && Convert.ToBoolean(i.check))
                                    {
                                        data.Add(i);
                                    }
                                }
                                else
                                {
                                    // active holds ids wrapped in tildes. For example, "~5~12~"
                                    // selects the items with id 5 and 12, and their check value is
                                    // ignored.
                                    if (dmCfChuan.active.IndexOf("~" + i.id + "~") > -1)
                                    {
                                        data.Add(i);
                                    }
                                }

                            }
                        }

                    }
                    else
                    {
                        // Legacy entries read the old-format file, preferring pathSaveDataFileOld
                        // and falling back to pathSaveIntOld.
                        pathCf = pdm.pathSaveDataFileOld;
                        if (!File.Exists(pathCf))
                            pathCf = pdm.pathSaveIntOld;
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(pathCf);
                        XmlNodeList nodeList = xmlDocument.GetElementsByTagName(@"Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            // Each Cell's Value holds fields joined by "###". A trailing field of
                            // "1" marks the row as selected, and fields 0 to 4 are id, code, name,
                            // unit and rate. A selected row with fewer than five fields throws an
                            // index error.
                            string dr = node.Attributes[@"Value"].Value;
                            string[] val = Regex.Split(dr, @"###");
                            if (val[val.Length - 1] == @"1")
                            {
                                dmitem = new HTKKDanhmuc.CatalogItem();
                                dmitem.id = val[0];
                                dmitem.ma = val[1];
                                dmitem.ten = val[2];
                                dmitem.dvt = val[3];
                                dmitem.thuesuat = val[4];
                                // For a yearly 2019 declaration, selected legacy rows are dropped,
                                // so only new-format entries contribute.
                                if (declarationYear.Equals("2019") && declarationPeriodType.Equals("Y"))
                                {
                                    continue;
                                }
                                else
                                {
                                    data.Add(dmitem);
                                }


                            }
                        }
                    }
                }

                if (data != null && data.Count > 0)
                {
                    // The second pass runs over the merged list so that duplicate names across all
                    // entries can be detected.
                    foreach (HTKKDanhmuc.CatalogItem i in data)
                    {
                        dmitem = i;
                        ItemNameMatcher matcher = new ItemNameMatcher();
                        matcher.ten = dmitem.ten;
                        // FindAll counts every item with the same name, the item itself included.
                        // More than one match means the name repeats. For example, two items named
                        // "Sand" with codes A1 and A2 display as "Sand( A1 )" and "Sand( A2 )".
                        // Only matcher.ten changes; dmitem.ten keeps the plain name.
                        List<HTKKDanhmuc.CatalogItem> x = data.FindAll(new Predicate<HTKKDanhmuc.CatalogItem>(matcher.TenEqualsItem));
                        if (x != null && x.Count > 1)
                        {
                            matcher.ten = matcher.ten + "( " + dmitem.ma + " )";
                        }

                        // The composite key joins id, code, rate, minimum price and cqtgia with
                        // underscores. string.Concat treats null elements as empty, so id 7, code
                        // A1 and rate 5 with the last two null gives "7_A1_5__".
                        string[] arr = new string[9] { dmitem.id, "_", dmitem.ma, "_", dmitem.thuesuat, "_", dmitem.giatoithieu, "_", dmitem.cqtgia };
                        string id = string.Concat(arr);
                        // Row layout: composite key, code, display name, unit, rate, the constants
                        // "0" and "1", matieumuc, minimum price and maximum price.
                        arr = new string[10] { id, dmitem.ma, matcher.ten, dmitem.dvt, dmitem.thuesuat, "0", "1", dmitem.matieumuc, dmitem.giatoithieu, dmitem.giatoida };
                        // Overwrites the id on the item object itself. For new-format entries this
                        // is the deserialized item, so its original id is replaced by the
                        // composite key.
                        dmitem.id = id;

                        // An item whose composite key was already seen is skipped completely,
                        // including from _dmBVMTData.
                        if (dicKqtmp.ContainsKey(id))
                            continue;
                        string tenDayDu = arr[2];
                        dicKqtmp.Add(id, tenDayDu);
                        // The row map is keyed by display name and the first item wins. A later
                        // item with a new key but the same display name still enters dicKqtmp and
                        // _dmBVMTData, but gets no row here.
                        if (!dicKq.ContainsKey(tenDayDu))
                        {
                            dicKq.Add(tenDayDu, arr);
                        }
                        this._dmBVMTData.Add(dmitem);
                    }
                }

                // Both fields are assigned even when nothing was selected. An empty dicKqtmp makes
                // the next call reload.
                this.mineralEnvTaxCatalog = dicKq;
                this.dicDMKSBVMTTmp = dicKqtmp;
                return dicKqtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the list built by the most recent load in GetDMKSBVMTNew, whose items carry
        /// composite ids. A call that returned early leaves the list empty.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return this._dmBVMTData;
        }

        /// <summary>
        /// Maps the 1-based position of each Item element to its value attribute. For example,
        /// three items give keys "1", "2" and "3". An Item without a value attribute throws, and
        /// the method returns null.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // The cache is shared with GetDMTTDBDonVi through dicDMDonVi.
                if (this.dicDMDonVi.Count > 0) return dicDMDonVi;

                Dictionary<string, string> dicKq = new Dictionary<string, string>();
                #region Load Danh mục Đơn vị
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList items = doc.GetElementsByTagName("Item");
                int STT = 0;
                foreach (XmlNode node in items)
                {
                    string value = node.Attributes["value"].Value;
                    STT++;
                    dicKq.Add(STT.ToString(), value);
                }
                this.dicDMDonVi = dicKq;
                #endregion
                return dicKq;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same body and same cache field as GetDMDonVi. Whichever of the two fills dicDMDonVi
        /// first decides what both return, whatever pathFile is passed later.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (this.dicDMDonVi.Count > 0) return dicDMDonVi;

                Dictionary<string, string> dicKq = new Dictionary<string, string>();
                #region Load Danh mục Đơn vị
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList items = doc.GetElementsByTagName("Item");
                int STT = 0;
                foreach (XmlNode node in items)
                {
                    string value = node.Attributes["value"].Value;
                    STT++;
                    dicKq.Add(STT.ToString(), value);
                }
                this.dicDMDonVi = dicKq;
                #endregion
                return dicKq;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Removes rowCount rows starting at 0-based row frRow, then shifts the stored positions of
        /// tables and static cells below them. A count of zero does nothing.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            if (rowCount == 0)
                return;
            sView.Rows.Remove(frRow, rowCount);

            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                // Table start rows are compared as 1-based. With frRow 9, a table starting at row
                // 10 (the first removed row) keeps its position, and tables starting at row 11 or
                // later move up by rowCount.
                if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                {
                    table.Increment(-rowCount);
                }
            }
            // Static cells are shifted by the same amount, relative to frRow.
            sInfo.IncrementStaticCell(frRow, -rowCount);
        }

        /// <summary>
        /// Writes the STT number for each row of a table. iColumnSTT and the template start row are
        /// 1-based, hence the -1 on both indexes. The row count comes from RowsValues, not from the
        /// grid.
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                int columnIndex = tableInfo.iColumnSTT;
                // Update lai STT
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (tableInfo.CellTableSTT != null)
                    {
                        // With a parent STT cell, numbers are prefixed by its value. For example,
                        // a value of 2 gives "2.1", "2.2" and so on.
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, columnIndex - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, columnIndex - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Picks the environmental tax catalog file with the latest MMYYYY suffix that is not after
        /// the last day of the declaration period. It loads that file into environmentTaxCatalog
        /// and the cache dicDMThueBVMTTmp.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string pathf;
                int month;
                string y = "";

                pathf = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                List<string> lstfiles = new List<string>();
                string catalogPath = HTKKConfig.INTERFACE_INI;
                DirectoryInfo dirCatalog = new DirectoryInfo(catalogPath);
                FileInfo[] filesInDir;
                // Candidate suffixes come from the files in HTKKConfig.INTERFACE_INI, while the
                // chosen file is loaded from pathFile.
                if (dirCatalog.Exists)
                {
                    filesInDir = dirCatalog.GetFiles();
                    if (filesInDir.Length > 0)
                    {
                        foreach (FileInfo fileInInfo in filesInDir)
                        {
                            if (fileInInfo.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // Strips the prefix and extension, leaving a suffix such as
                                // "072025". Its first two characters are read as the month and the
                                // rest as the year.
                                lstfiles.Add(fileInInfo.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }

                DateTime HandlerTime;
                // The floor of 1900-01-01 lets any suffix from that date on be chosen.
                DateTime checkDateMax = new DateTime(1900, 1, 1);
                int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang);

                // The cache is checked only after the directory scan, so the scan runs on every
                // call.
                if (this.dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;

                // Monthly and daily periods use the last day of the month as the cut-off. For
                // example, year 2024 and month 2 give 2024-02-29.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    HandlerTime = new DateTime(year, thang, 1);
                    HandlerTime = HandlerTime.AddMonths(1);
                    HandlerTime = HandlerTime.AddDays(-1);

                    for (int i = 0; i < lstfiles.Count; i++)
                    {
                        // A suffix becomes the first day of its month, so "072025" is 2025-07-01.
                        // Because the test is >=, a later file in the listing with the same date
                        // replaces an earlier one.
                        DateTime tmp2 = new DateTime(ConvertHelpers.ConvertToInt(lstfiles[i].Substring(2)), ConvertHelpers.ConvertToInt(lstfiles[i].Substring(0, 2)), 1);

                        if (DateTime.Compare(HandlerTime, tmp2) >= 0)
                        {
                            if (DateTime.Compare(tmp2, checkDateMax) >= 0)
                            {
                                checkDateMax = tmp2;
                                y = lstfiles[i];
                            }
                        }
                    }

                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // Yearly periods use 31 December of the declared year as the cut-off.
                    HandlerTime = new DateTime(year, 12, 1);
                    HandlerTime = HandlerTime.AddMonths(1);
                    HandlerTime = HandlerTime.AddDays(-1);
                    // A yearly 2020 declaration always uses the 012020 file, without checking the
                    // listed files.
                    if (PeriodInfo.Nam == "2020")
                    {
                        y = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < lstfiles.Count; i++)
                        {
                            DateTime tmp2 = new DateTime(ConvertHelpers.ConvertToInt(lstfiles[i].Substring(2)), ConvertHelpers.ConvertToInt(lstfiles[i].Substring(0, 2)), 1);

                            if (DateTime.Compare(HandlerTime, tmp2) >= 0)
                            {
                                if (DateTime.Compare(tmp2, checkDateMax) >= 0)
                                {
                                    checkDateMax = tmp2;
                                    y = lstfiles[i];
                                }
                            }
                        }
                    }


                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarterly periods read the quarter number from Quy.
                    month = ConvertHelpers.ConvertToInt(PeriodInfo.Quy);

                    // For quarters, the cut-off is three months after the date GetNgayDauQuy returns,
                    // minus one day.
                    HandlerTime = GeneralFunctions.GetNgayDauQuy(month, year);
                    HandlerTime = HandlerTime.AddMonths(3);
                    HandlerTime = HandlerTime.AddDays(-1);

                    for (int i = 0; i < lstfiles.Count; i++)
                    {
                        DateTime tmp2 = new DateTime(ConvertHelpers.ConvertToInt(lstfiles[i].Substring(2)), ConvertHelpers.ConvertToInt(lstfiles[i].Substring(0, 2)), 1);

                        if (DateTime.Compare(HandlerTime, tmp2) >= 0)
                        {
                            if (DateTime.Compare(tmp2, checkDateMax) >= 0)
                            {
                                checkDateMax = tmp2;
                                y = lstfiles[i];
                            }
                        }
                    }
                }
                // If no suffix qualifies, y is still empty and the path ends in
                // "Catalogue_DM_thue_BVMT_.xml". When that file is absent, the method returns
                // null.
                pathf = pathFile + @"\Catalogue_DM_thue_BVMT_" + y + ".xml";

                Dictionary<string, string[]> dicKq = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKqtmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                if (!File.Exists(pathf))
                    return null;
                doc.Load(pathf);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodeList)
                {
                    // Field 0 is the id and field 1 the display value, and the row map is keyed by
                    // field 1. Dictionary.Add throws on a repeated id or field 1, so the whole
                    // load returns null and nothing is cached.
                    string dr = node.Attributes["Value"].Value;
                    string[] val = Regex.Split(dr, "###");
                    string id = val[0];
                    string ma = val[1];
                    dicKqtmp.Add(id, ma);
                    dicKq.Add(val[1], val);
                }
                this.environmentTaxCatalog = dicKq;
                this.dicDMThueBVMTTmp = dicKqtmp;
                return dicKqtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads Cell rows whose third field is "1", mapping field 0 to field 1. The full rows go
        /// into dicDMNganhNgheKD, keyed by field 1.
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                // pathFile is the full file path here, unlike GetDMNhomNganhNgheKD, which appends
                // a file name to a folder.
                string pathf = @"" + pathFile;
                if (this.dicDMNganhNgheKDTmp.Count > 0) return dicDMNganhNgheKDTmp;

                Dictionary<string, string[]> dicKq = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKqtmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                if (!File.Exists(pathf))
                    return null;
                doc.Load(pathf);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string dr = node.Attributes["Value"].Value;
                    string[] val = Regex.Split(dr, "###");
                    if (val.Length > 2 && val[2] == "1")
                    {
                        string id = val[0];
                        string ma = val[1];
                        // Add throws on a repeated id or code among selected rows, so the load
                        // returns null and leaves the cache empty.
                        dicKqtmp.Add(id, ma);
                        dicKq.Add(val[1], val);
                    }
                }
                this.dicDMNganhNgheKD = dicKq;
                this.dicDMNganhNgheKDTmp = dicKqtmp;
                return dicKqtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads DM_NHOMNGANHNGHE.xml from the given folder. Every Item with at least two fields is
        /// kept, and there is no selection flag.
        /// </summary>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                string pathf = pathFile + @"\DM_NHOMNGANHNGHE.xml";
                if (this.dicDMNhomNganhNgheKDTmp.Count > 0) return dicDMNhomNganhNgheKDTmp;

                Dictionary<string, string[]> dicKq = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKqtmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                if (!File.Exists(pathf))
                    return null;
                doc.Load(pathf);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodeList)
                {
                    string dr = node.Attributes["Value"].Value;
                    string[] val = Regex.Split(dr, "###");
                    if (val.Length > 1)
                    {
                        string id = val[0];
                        string ma = val[1];
                        // Repeated keys throw, as in the other Add-based loaders.
                        dicKqtmp.Add(id, ma);
                        dicKq.Add(val[1], val);
                    }
                }
                this.dicDMNhomNganhNgheKD = dicKq;
                this.dicDMNhomNganhNgheKDTmp = dicKqtmp;
                return dicKqtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Maps field 1 of each Cell with at least five fields to a label of field 2 plus field 4
        /// as a percentage. For example, name "X" and rate "65" give "X (65%)". Repeats are
        /// tolerated and the first occurrence wins.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string pathf = pathFile;
                // Shares dicDMThueDBTmp with GetDMThueTieuThuDBNew, so whichever runs first fills
                // the cache for both.
                if (this.dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                Dictionary<string, string[]> dicKq = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKqtmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                if (!File.Exists(pathf))
                    return null;
                doc.Load(pathf);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string dr = node.Attributes["Value"].Value;
                    string[] val = Regex.Split(dr, "###");
                    if (val.Length > 4)
                    {
                        string id = val[1];
                        string ma = val[2].Trim() + " (" + val[4].Trim() + "%)";
                        if (!dicKqtmp.ContainsKey(id))
                            dicKqtmp.Add(id, ma);
                        if (!dicKq.ContainsKey(ma))
                            dicKq.Add(ma, val);
                    }
                }
                this.dicDMThueDB = dicKq;
                this.dicDMThueDBTmp = dicKqtmp;
                return dicKqtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the code-to-label map for the same catalog from PathDm entries, in both new and
        /// legacy formats. Labels here carry a space before the percent sign, for example "X (65
        /// %)".
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // Answered from the same cache as GetDMThueTieuThuDB.
                if (this.dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                HTKKDanhmuc.CatalogItem dmitem;
                Dictionary<string, string[]> dicKq = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKqtmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                string pathCf, xmlDm;
                HTKKDanhmuc.dmconfig dmConfig;
                HTKKDanhmuc.danhmuc dmData;
                List<HTKKDanhmuc.CatalogItem> lisDmItem;
                HTKKDanhmuc.CatalogConfigEntry dmCfChuan;
                
                foreach (var pdm in pathDms)
                {
                    if (pdm == null)
                        continue;
                    if (pdm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pdm.pathDataDm) || HTKKFormater.isNullString(pdm.pathSaveInt)) continue;
                        pathCf = pdm.pathSaveDataFile;
                        if (!File.Exists(pathCf))
                            pathCf = pdm.pathSaveInt;
                        xmlDm = File.ReadAllText(pathCf);

                        dmConfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(xmlDm);
                        xmlDm = File.ReadAllText(pdm.pathDataDm);
                        dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(xmlDm);
                        if (dmData != null && dmData.items.Count > 0
                            && dmConfig != null && dmConfig.dmcfs.Count > 0)
                        {

                            lisDmItem = dmData.items;
                            dmCfChuan = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry dmf in dmConfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmf.type) && dmf.type.Equals(dmData.type))
                                {
                                    dmCfChuan = dmf;
                                    break;
                                }
                            }
                            // As in GetDMKSBVMTNew, a missing matching config aborts the whole
                            // load with null.
                            if (dmCfChuan == null || dmCfChuan.cells == null || dmCfChuan.cells.Count == 0)
                                return null;
                            for (int k = 0; k < lisDmItem.Count; k++)
                            {
                                HTKKDanhmuc.CatalogItem i = lisDmItem[k];
                                    dmitem = i;
                                    if (HTKKFormater.isNullString(dmCfChuan.active))
                                    {
                                        if (!HTKKFormater.isNullString(i.check) && Convert.ToBoolean(i.check))
                                        {
                                            // Key is the item code. The row holds id, code, name,
                                            // unit, rate and the constants "0" and "1".
                                            string[] val = new string[7] { i.id, i.ma, i.ten, i.dvt, i.thuesuat,"0","1" };
                                            string id = val[1];
                                            string ten = val[2];
                                            if (!string.IsNullOrEmpty(i.thuesuat))
                                            {
                                                ten = ten + " (" + i.thuesuat + " %)";
                                            }
                                            // Called before the item's own entries are added,
                                            // passing both maps by reference, the item's macha and
                                            // the full item list of this data file.
                                            GeneralFunctions.GetParentDanhMuc(ref dicKqtmp, ref dicKq, i.macha, dmData.items);
                                            // Both maps keep the first entry for a key, so items
                                            // that repeat a code or label are ignored.
                                            if (!dicKqtmp.ContainsKey(id)) dicKqtmp.Add(id, ten);
                                            if (!dicKq.ContainsKey(ten)) dicKq.Add(ten, val);
                                        }
                                    }
                                    else
                                    {
                                        if (dmCfChuan.active.IndexOf("~" + i.id + "~") > -1)
                                        {
                                            // Here check must be exactly lowercase "true". A null
                                            // check skips the item.
                                            if ("true".Equals(i.check))
                                            {
                                                string[] val = new string[7] { i.id, i.ma, i.ten, i.dvt, i.thuesuat, "0", "1" };
                                                string id = val[1];
                                                string ten = val[2];
                                                if (!string.IsNullOrEmpty(i.thuesuat))
                                                {
                                                    ten = ten + " (" + i.thuesuat + " %)";
                                                }
                                                GeneralFunctions.GetParentDanhMuc(ref dicKqtmp, ref dicKq, i.macha, dmData.items);
                                                if (!dicKqtmp.ContainsKey(id)) dicKqtmp.Add(id, ten);
                                                if (!dicKq.ContainsKey(ten)) dicKq.Add(ten, val);
                                            }
                                        }
                                    }
                            }
                        }

                    }
                    else
                    {
                        pathCf = pdm.pathSaveDataFileOld;
                        if (!File.Exists(pathCf))
                            pathCf = pdm.pathSaveIntOld;
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(pathCf);
                        XmlNodeList nodeList = xmlDocument.GetElementsByTagName(@"Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string dr = node.Attributes[@"Value"].Value;
                            string[] val = Regex.Split(dr, "###");
                            // Legacy rows need more than two fields and a trailing "1". Key is
                            // field 1 and label is field 2 plus the rate in field 4. A selected
                            // row of three or four fields throws on field 4, and the load returns
                            // null.
                            if (val.Length > 2)
                            {
                                if (val[val.Length - 1] == @"1")
                                {
                                    string id = val[1];
                                    string ten = val[2].Trim();
                                    string thueSuat = val[4].Trim();
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        ten = ten + " (" + thueSuat + " %)";
                                    }
                                    if (!dicKqtmp.ContainsKey(id))
                                        dicKqtmp.Add(id, ten);
                                    if (!dicKq.ContainsKey(ten))
                                        dicKq.Add(ten, val);
                                }

                            }
                        }
                    }
                }
                // Stored even when empty, in which case the next call reloads.
                this.dicDMThueDB = dicKq;
                this.dicDMThueDBTmp = dicKqtmp;
                return dicKqtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region Hàm Refresh,ClearDataRow
        /// <summary>
        /// Runs the appendix check, then clears the rows named 28 to 31, then validates the
        /// appendix and form choices on sheet 0 against the current period.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                SheetView sheet01 = winFpSpread.Sheets[1];
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], this._PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only reruns the appendix and form validation on sheet 0.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], this._PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                // cellPhuLuc01_3 is stored as column then row, since index 1 is used as the row
                // and index 0 as the column.
                Cell cell = winFpSpread.Sheets[0].Cells[this.cellPhuLuc01_3[1], this.cellPhuLuc01_3[0]];
                // The flag is 1 when the sheet info at index 3 exists and 0 when it is null. The
                // totals on the main sheet are then recalculated from it.
                cell.Value = (ToKhaiInfo.SheetInfos[3] == null) ? 0 : 1;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                // Same as Refresh_3, but for cellPhuLuc01_4 and the sheet info at index 4.
                Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]];
                cell.Value = (ToKhaiInfo.SheetInfos[4] == null) ? 0 : 1;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// /* -------------------------------------- Hàm ClearDataRow theo từng phụ lục -------------------------------------------------*/
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Flags are checked before rows 28–31 are cleared, matching the order used in
                // Refresh_1.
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
        /// Same steps as Refresh_3, so clearing that appendix re-derives its flag and recalculates
        /// the totals.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                Cell cell = winFpSpread.Sheets[0].Cells[this.cellPhuLuc01_3[1], this.cellPhuLuc01_3[0]];
                cell.Value = (ToKhaiInfo.SheetInfos[3] == null) ? 0 : 1;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same steps as Refresh_4.
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                Cell cell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]];
                cell.Value = (ToKhaiInfo.SheetInfos[4] == null) ? 0 : 1;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        /// <summary>
        /// Carries a name into a Predicate for List.FindAll. The comparison is exact and
        /// case-sensitive, and an item whose ten is null throws.
        /// </summary>
        private sealed class ItemNameMatcher
        {
            public string ten;

            public bool TenEqualsItem(HTKKDanhmuc.CatalogItem obj)
            {
                return obj.ten.Equals(ten);
            }
        }
    }
}
