/*
 * Builds lookup dictionaries for several catalogues from XML or serialized catalogue files and
 * stores each result in fields of the partial class, so a later call with a non-empty cache
 * returns it without reading files again. The mineral loaders merge new-format items, filtered by
 * an active-id list in a matching config entry, with old-format "###"-delimited Cell attributes,
 * and give each item a composite id built from id, ma, thuesuat, giatoithieu and cqtgia.
 * GetDMKhoangSanNew also turns items with per-province price entries into several priced copies
 * and handles duplicate names before building its dictionaries. The rate loader picks the file
 * whose month/year suffix is the latest one not after the period's end. Two static helpers update
 * sheet bookkeeping after rows are removed and renumber a table's ordinal column. Every loader
 * catches exceptions, logs them under the method name and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Core;
using HTKKSerializer;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Globalization;
using Newtonsoft.Json;
using HTKKDanhmuc;

namespace TAX.HTKK.Business
{
    public partial class CatalogueLoader
    {
        /// <summary>
        /// Returns composite id → display name, and also fills dicDMKhoangSan (composite id →
        /// 7-field array) and _dmKSData (items with composite ids) for the other members of this
        /// class to read.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                IsNewCatalog = true;
                string[] mangds;
                List<HTKKDanhmuc.CatalogItem> ds = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> danhMucKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                Serializer s = new Serializer();
                // IsNewCatalog is set before this cache check, so a cached call still marks the
                // catalogue as new format. _dmKSData is not reset on a cache hit, so
                // GetItemDm_GetDMKhoangSan keeps returning the list built by the load that filled
                // the cache.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                // By this point _dmKSData has already been replaced by an empty list, so a null or
                // empty path list also leaves that list empty.
                if (pathDms == null || pathDms.Count == 0) { return null; }
                foreach (HTKKDanhmuc.PathDm PathDm in pathDms)
                {
                    if (PathDm == null) continue;
                    if (PathDm.dmNew)
                    {
                        if(PathDm.pathDonGiaTinh != null && PathDm.pathDonGiaTinh.Count > 0)
                        {
                            foreach (var item in PathDm.pathDonGiaTinh)
                            {
                                // pathDonGiaTinh is a field that persists across calls. Each path
                                // is added only if it is not already in the list, so repeated
                                // loads don't pile up copies.
                                var func = pathDonGiaTinh.Find(p => p.Equals(item));
                                if (HTKKFormater.isNullString(func))
                                    pathDonGiaTinh.Add(item);
                            }
                        }
                        
                        // Province price paths are collected before this check, so an entry
                        // skipped here for lacking data or config paths still adds its price
                        // paths.
                        if (HTKKFormater.isNullString(PathDm.pathDataDm) || HTKKFormater.isNullString(PathDm.pathSaveInt))
                        {
                            continue;
                        }
                        // The saved config file is preferred; pathSaveInt is the fallback when the
                        // saved file does not exist on disk.
                        string pathFileSave = PathDm.pathSaveDataFile;
                        if (!File.Exists(pathFileSave)) pathFileSave = PathDm.pathSaveInt;
                        string readStr = File.ReadAllText(pathFileSave);
                        HTKKDanhmuc.dmconfig dmcfg = s.Deserialize<HTKKDanhmuc.dmconfig>(readStr);
                        readStr = File.ReadAllText(PathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmdata = s.Deserialize<HTKKDanhmuc.danhmuc>(readStr);
                        // An entry adds items only when both files deserialize and both hold at
                        // least one item and one config entry.
                        if (dmdata != null && dmdata.items.Count > 0 && dmcfg != null && dmcfg.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lstItem = dmdata.items;
                            CatalogConfigEntry dmcfsheet = null;
                            // The first config entry whose type equals the data file's type
                            // decides which items are active.
                            foreach (var item in dmcfg.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dmdata.type))
                                {
                                    dmcfsheet = item; break;
                                }
                            }
                            // This returns null from the whole method, discarding items gathered
                            // from earlier entries and leaving the caches as they were.
                            if (dmcfsheet == null || dmcfsheet.cells == null || dmcfsheet.cells.Count == 0) return null;
                            for (int i = 0; i < lstItem.Count; i++)
                            {
                                CatalogItem item = lstItem[i];
                                // An empty active list admits every item. Otherwise active is a
                                // tilde-delimited id list: with "~A1~B2~", id B2 matches "~B2~"
                                // but id B does not, since "~B~" is absent.
                                if (HTKKFormater.isNullString(dmcfsheet.active))
                                {
                                    ds.Add(item);
                                }
                                else
                                {
                                    if (dmcfsheet.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        ds.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old format: every Cell's Value attribute is split on "###". Only rows
                        // whose last field is "1" are used, and fields 0–4 become id, ma, ten, dvt
                        // and thuesuat.
                        string pathFileSave = PathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathFileSave)) pathFileSave = PathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathFileSave);
                        XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodes)
                        {
                            string typeOld = node.Attributes["Value"].Value;
                            mangds = Regex.Split(typeOld, "###");
                            if (mangds[mangds.Length - 1] == "1")
                            {
                                HTKKDanhmuc.CatalogItem item = new HTKKDanhmuc.CatalogItem();
                                item.id = mangds[0];
                                item.ma = mangds[1];
                                item.ten = mangds[2];
                                item.dvt = mangds[3];
                                item.thuesuat = mangds[4];
                                // This test does not depend on the row, so when TaxYear is "2019"
                                // and DeclarationPeriodType is "Y", old-format files contribute no
                                // items at all.
                                if (TaxYear.Equals("2019") && DeclarationPeriodType.Equals("Y"))
                                {
                                    continue;
                                }

                                ds.Add(item);
                            }
                        }
                    }
                }

                if (ds != null && ds.Count > 0)
                {
                    // lstSV is a deep copy, so the copies can be inserted and the original removed
                    // while ds itself is still being iterated.
                    List<HTKKDanhmuc.CatalogItem> lstTai = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    List<HTKKDanhmuc.CatalogItem> lstSV = Serializer.DeepCopy(ds);
                    {
                        foreach (CatalogItem item in ds)
                        {
                            // Each province entry with the same id (case-insensitive) becomes its
                            // own copy of the item, carrying that entry's cqtgia and marked with
                            // isCqt.
                            var lstTemp = lstTai.FindAll(p => p.id.Equals(item.id, StringComparison.OrdinalIgnoreCase)
                            );
                            if (lstTemp != null && lstTemp.Count > 0)
                            {
                                var itemRemove = lstSV.Find(p => p.id.Equals(item.id, StringComparison.OrdinalIgnoreCase));
                                // The position is taken before any removal, so the copies land
                                // where the original stood. Trace for [A,B,C] where B has two
                                // entries: non-monthly gives [A,B1,B2,B,C]; monthly removes B
                                // first and gives [A,B1,B2,C].
                                int index = lstSV.FindIndex(p => p.id.Equals(item.id, StringComparison.OrdinalIgnoreCase));
                                if (itemRemove != null)
                                {
                                    // For monthly periods the original is removed before the
                                    // copies are inserted, so the copies take its position.
                                    // Otherwise they go in ahead of it and it stays.
                                    if (PeriodInfo.KieuKy == "M")
                                    {
                                        lstSV.Remove(itemRemove);
                                    }
                                }
                                for (int i = 0; i < lstTemp.Count; i++)
                                {
                                    var fnItem = Serializer.DeepCopy(item);
                                    fnItem.cqtgia = lstTemp[i].cqtgia;
                                    fnItem.isCqt = true;
                                    lstSV.Insert(index + i, fnItem);
                                }
                                if (PeriodInfo.KieuKy == "M")
                                    lstSV.Remove(itemRemove);
                            }
                        }
                    }
                    // From here on, ds is the expanded list, including the priced copies.
                    ds = Serializer.DeepCopy(lstSV);
                    List<HTKKDanhmuc.CatalogItem> lstOld = new List<HTKKDanhmuc.CatalogItem>();
                    // Name disambiguation: each item is compared by name (case-insensitive) with
                    // every item in the expanded list. Unique names pass through as a copy, and
                    // shared names are resolved by getTaiNguyenForCombobox.
                    foreach (HTKKDanhmuc.CatalogItem v in ds)
                    {
                        var tensearch = Serializer.DeepCopy(v);
                        var findDuplicate = ds.FindAll(delegate (HTKKDanhmuc.CatalogItem iTem)
                        {
                            return iTem.ten.Equals(tensearch.ten, StringComparison.OrdinalIgnoreCase);
                        });
                        if (findDuplicate != null && findDuplicate.Count > 1)
                        {
                            // When the helper returns null for a shared name, only items whose id
                            // equals the first group member's id are kept. Because priced copies
                            // share their original's id, all of those copies pass this test.
                            tensearch = GeneralFunctions.getTaiNguyenForCombobox(tensearch, findDuplicate);
                            if (tensearch == null)
                            {
                                if (v.id == findDuplicate[0].id)
                                {
                                    lstOld.Add(Serializer.DeepCopy(v));
                                }
                            }
                        }
                        if (tensearch != null)
                        {
                            // A numeric level prefixes the name with whatever HTKKFile.addSpace
                            // returns for that level. Items kept through the null branch above
                            // skip this prefixing.
                            if (!HTKKFormater.isNullString(tensearch.level) && HTKKFormater.IsNumber(tensearch.level))
                            {
                                tensearch.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(tensearch.level, 0)) + tensearch.ten;
                            }
                            lstOld.Add(tensearch);
                        }
                    }


                    for (int i = 0; i < lstOld.Count; i++)
                    {
                        // Working on a copy leaves lstOld untouched while the copy's id is
                        // rewritten and the copy is stored in _dmKSData.
                        HTKKDanhmuc.CatalogItem item = Serializer.DeepCopy(lstOld[i]);

                        string[] tmp = new string[] {
                            item.id,"_",
                            item.ma,"_",
                            item.thuesuat,"_",
                            item.giatoithieu,"_",
                            item.cqtgia
                        };
                        // string.Concat treats null elements as empty, so id "K01", ma "M1",
                        // thuesuat "10", giatoithieu null and cqtgia "500" give "K01_M1_10__500".
                        string itemId = string.Concat(tmp);
                        // Field layout: [0] composite id, [1] ma, [2] display name, [3] dvt, [4]
                        // thuesuat, [5] "0", [6] "1".
                        string[] mang = new string[]{
                            itemId,
                            item.ma,
                            item.ten,
                            item.dvt,
                            item.thuesuat,
                            "0",
                            "1"}; //bao gồm 7 phần tử
                        item.id = itemId;
                        // The first item with a given composite id wins, and later ones are
                        // dropped, so dicTmp.Add cannot throw. Priced copies survive because
                        // cqtgia is part of the key.
                        if (danhMucKS.ContainsKey(itemId))
                        {
                            //Trùng mã
                        }
                        else
                        {
                            string key = mang[2];
                            dicTmp.Add(itemId, key);
                            danhMucKS.Add(itemId, mang);
                            _dmKSData.Add(item);
                        }
                    }
                }
                // The caches are only replaced on this success path. Any exception above returns
                // null and leaves the earlier caches in place.
                dicDMKhoangSan = danhMucKS;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the items stored by the most recent GetDMKhoangSanNew run that got past its
        /// cache check, with their ids already rewritten to composite form.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }

        /// <summary>
        /// Returns true only when the whole declaration period lies within the item's
        /// cqthltu..cqthlden range, inclusive at both ends. A missing bound, or a date that fails
        /// to parse and is caught below, gives false.
        /// </summary>
        private bool kyKeKhaiTrongHL(HTKKDanhmuc.CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool isOut = false;
            try
            {
                DateTime dt;
                DateTime[] dss = new DateTime[2];
                DateTime[] dsst = new DateTime[2];
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    dsst[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    dsst[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                //kiểm tra kỳ kê khai có trong hiệu lực
                string nam = PeriodInfo.Nam;
                string content;
                // Period start: TuNgay if present; otherwise day 1 of TuThang, which must be in
                // MM/yyyy form to parse after "01/" is prepended; otherwise 1 January of Nam.
                content = PeriodInfo.TuNgay;
                if (!HTKKFormater.isNullString(content))
                {
                    dt = DateTime.ParseExact(content, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    content = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(content))
                    {
                        dt = DateTime.ParseExact("01/" + content, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        dt = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                }
                dss[0] = dt;
                // Period end: DenNgay if present; otherwise the last day of the DenThang month,
                // found by taking day 1, adding a month and stepping back a day (February of a
                // leap year gives the 29th); otherwise 31 December of Nam.
                content = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(content))
                {
                    dt = DateTime.ParseExact(content, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    content = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(content))
                    {
                        DateTime tempDate;
                        dt = DateTime.ParseExact("01/" + content, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        tempDate = new DateTime(dt.Year, dt.Month, 1);
                        tempDate = tempDate.AddMonths(+1);
                        dt = tempDate.AddDays(-1);
                    }
                    else
                    {
                        DateTime tempDate;
                        dt = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        tempDate = new DateTime(dt.Year, dt.Month, 1);
                        tempDate = tempDate.AddMonths(+1);
                        dt = tempDate.AddDays(-1);
                    }
                }
                dss[1] = dt;

                // The period must start on or after the validity start and end on or before the
                // validity end. A period that only overlaps the range fails this test.
                if (dss[0] >= dsst[0] && dss[1] <= dsst[1])
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            // Reaching here means the period was not fully inside the range; isOut is still false.
            return isOut;
        }
        /// <summary>
        /// Shares dicDMKhoangSan and dicDMKhoangSanTmp with GetDMKhoangSanNew, so whichever method
        /// fills that cache first answers later calls to both. dicTmp is keyed by field 1 and
        /// danhMucKS by field 2.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {

            try
            {
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                Dictionary<string, string[]> danhMucKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);

                XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    string type = node.Attributes["Value"].Value;
                    string[] mang = Regex.Split(type, "###");
                    string itemId = mang[1];
                    string key = mang[2];
                    // A repeated key makes Dictionary.Add throw. The catch then returns null
                    // without updating the caches. A row with fewer than three fields fails the
                    // same way.
                    dicTmp.Add(itemId, key);
                    danhMucKS.Add(key, mang);
                }
                dicDMKhoangSan = danhMucKS;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Like GetDMKhoangSanNew, but it has its own caches, does not expand province prices, and
        /// marks duplicate names differently. Its cache check comes before EnvTaxCatalogData is
        /// reset, so the item list survives cached calls.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                IsNewCatalog = true;
                if (EnvMineralCatalogTemp.Count > 0) return EnvMineralCatalogTemp;
                string[] mangds;
                List<HTKKDanhmuc.CatalogItem> ds = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> danhMucKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                Serializer s = new Serializer();
                EnvTaxCatalogData = new List<HTKKDanhmuc.CatalogItem>();
                if (pathDms == null || pathDms.Count == 0) { return null; }
                foreach (HTKKDanhmuc.PathDm PathDm in pathDms)
                {
                    if (PathDm == null) continue;
                    if (PathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(PathDm.pathDataDm) || HTKKFormater.isNullString(PathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string pathFileSave = PathDm.pathSaveDataFile;
                        if (!File.Exists(pathFileSave)) pathFileSave = PathDm.pathSaveInt;
                        string readStr = File.ReadAllText(pathFileSave);
                        HTKKDanhmuc.dmconfig dmcfg = s.Deserialize<HTKKDanhmuc.dmconfig>(readStr);
                        readStr = File.ReadAllText(PathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmdata = s.Deserialize<HTKKDanhmuc.danhmuc>(readStr);
                        if (dmdata != null && dmdata.items.Count > 0 && dmcfg != null && dmcfg.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lstItem = dmdata.items;
                            CatalogConfigEntry dmcfsheet = null;
                            foreach (var item in dmcfg.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dmdata.type))
                                {
                                    dmcfsheet = item; break;
                                }
                            }
                            // A data file with no matching config entry, or an entry without
                            // cells, ends the whole load with null and discards items already
                            // gathered.
                            if (dmcfsheet == null || dmcfsheet.cells == null || dmcfsheet.cells.Count == 0) return null;

                            for (int i = 0; i < lstItem.Count; i++)
                            {
                                CatalogItem item = lstItem[i];
                                // With no active list, only items whose check text converts to
                                // true are kept. Text that Convert.ToBoolean cannot parse throws,
                                // and the method then returns null.
                                if (HTKKFormater.isNullString(dmcfsheet.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        ds.Add(item);
                                    }
                                }
                                else
                                {
                                    if (dmcfsheet.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        ds.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathFileSave = PathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathFileSave)) pathFileSave = PathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathFileSave);
                        XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodes)
                        {
                            string typeOld = node.Attributes["Value"].Value;
                            mangds = Regex.Split(typeOld, "###");
                            // Same old-format parsing as in GetDMKhoangSanNew, including skipping
                            // every row when TaxYear is "2019" and DeclarationPeriodType is "Y".
                            if (mangds[mangds.Length - 1] == "1")
                            {
                                HTKKDanhmuc.CatalogItem item = new HTKKDanhmuc.CatalogItem();
                                item.id = mangds[0];
                                item.ma = mangds[1];
                                item.ten = mangds[2];
                                item.dvt = mangds[3];
                                item.thuesuat = mangds[4];
                                if (TaxYear.Equals("2019") && DeclarationPeriodType.Equals("Y"))
                                {
                                    continue;
                                }
                                ds.Add(item);
                            }
                        }
                    }
                }
                if (ds != null && ds.Count > 0)
                {
                    foreach (var item in ds)
                    {
                        var tmp = item;
                        // A separate object holds the display name, so the item's own ten is not
                        // changed. Duplicate checks always compare against the unsuffixed names.
                        var tensearch = new HTKKDanhmuc.CatalogItem();
                        tensearch.ten = tmp.ten;
                        var findDuplicate = ds.FindAll(delegate (HTKKDanhmuc.CatalogItem iTem)
                        {
                            return iTem.ten.Equals(tensearch.ten, StringComparison.OrdinalIgnoreCase);
                        });
                        if (findDuplicate != null && findDuplicate.Count > 1)
                        {
                            // A shared name gets its ma appended in this exact format: ten "X"
                            // with ma "M1" becomes "X( M1 )".
                            tensearch.ten = tensearch.ten + "( " + tmp.ma + " )";
                        }



                        string[] tmp1 = new string[] {
                            item.id,"_",
                            item.ma,"_",
                            item.thuesuat,"_",
                            item.giatoithieu,"_",
                            item.cqtgia
                        };
                        string itemId = string.Concat(tmp1);
                        string[] mang = new string[]{
                            itemId,
                            item.ma,
                            tensearch.ten,
                            item.dvt,
                            item.thuesuat,
                            "0",
                            "1"}; //bao gồm 7 phần tử
                        // The id is rewritten in place on the object from ds, so EnvTaxCatalogData
                        // holds these same objects with their composite ids.
                        item.id = itemId;
                        if (dicTmp.ContainsKey(itemId))
                        {
                            //Trùng mã
                        }
                        else
                        {
                            string key = mang[2];
                            dicTmp.Add(itemId, key);
                            // danhMucKS is keyed by display name. If two items still share a name
                            // after suffixing, both composite ids stay in dicTmp, but only the
                            // first item's array is kept.
                            if (!danhMucKS.ContainsKey(key))
                            {
                                danhMucKS.Add(key, mang);
                            }
                            EnvTaxCatalogData.Add(item);
                        }
                    }
                }
                EnvMineralCatalog = danhMucKS;
                EnvMineralCatalogTemp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the items from the most recent GetDMKSBVMTNew load, which is not cleared when
        /// that method answers from its cache.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return EnvTaxCatalogData;
        }
        /// <summary>
        /// Keys are 1-based positions ("1", "2", …) in the document order of the Item elements. The
        /// attribute read is lowercase "value", unlike the other loaders.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (UnitNames.Count > 0) return UnitNames;
                Dictionary<string, string> danhMucDV = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);

                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode node in nodes)
                {
                    string type = node.Attributes["value"].Value;
                    i++;
                    danhMucDV.Add(i.ToString(), type);
                }
                UnitNames = danhMucDV;
                return danhMucDV;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Removes rowCount sheet rows starting at the 0-based row frRow and shifts the stored row
        /// positions that lay below them. A rowCount of zero returns before anything is touched.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            if (rowCount == 0)
                return;
            sView.Rows.Remove(frRow, rowCount);
            foreach (HTKKCMCTableInfo ifo2 in sInfo.Tables)
            {
                // Template start rows are 1-based, so frRow + 1 is the first removed row. For
                // example, removing 2 rows at frRow 9 leaves a table starting at 10 alone and
                // passes -2 to a table starting at 15.
                if (ifo2.Location.DataLocationTemplateRowStart > (frRow + 1))
                {
                    ifo2.Increment(rowCount * -1);
                }
            }
            sInfo.IncrementStaticCell(frRow, rowCount * -1);
        }

        /// <summary>
        /// Writes the ordinal numbers 1..n down the table's ordinal column, one per entry in
        /// RowsValues. The 1-based template start row and the 1-based column are converted to
        /// 0-based cell indexes.
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // With a parent ordinal cell, rows read "<parent>.<n>", for example "2.1" and
                    // "2.2"; without one, they read "1", "2" and so on. An exception is logged and
                    // swallowed, so rows already numbered keep their new text.
                    if (tableInfo.CellTableSTT != null)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Picks the rate file whose name suffix is MMyyyy for the latest month not after the
        /// period's last day, then returns id → name from its Item rows. The available suffixes
        /// come from HTKKConfig.INTERFACE_INI, but the file itself is loaded from pathFile.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string fileNameTemp = "";
                List<string> dsName = new List<string>();
                string locationInterface = HTKKConfig.INTERFACE_INI;//Đường dẫn tới thư mục gói tài nguyên.
                
                DirectoryInfo directoryInfo = new DirectoryInfo(locationInterface);
                if (directoryInfo.Exists)
                {
                    FileInfo[] files = directoryInfo.GetFiles();
                    if (files.Length > 0)
                    {
                        foreach (FileInfo fileInfo in files)
                        {
                            if (fileInfo.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // Removing the prefix and ".xml" leaves the suffix. Its first two
                                // characters are read as the month and the rest as the year.
                                dsName.Add(fileInfo.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }


                DateTime setDate, getDate;
                // nullDate starts at 1 January 1900 and moves to each accepted date, so the loop
                // keeps the latest suffix not after setDate. If two files have the same date, the
                // later one in the list wins.
                DateTime nullDate = new DateTime(1900, 1, 1);
                
                int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int month = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
               
                // The cache is checked only after the directory scan, so cached calls still list
                // the interface folder.
                if (EnvTaxRatesTemp.Count > 0) return EnvTaxRatesTemp;
                string databaseFileName = "";
                
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    
                    // Monthly and daily periods end on the last day of their month: day 1, plus a
                    // month, minus a day.
                    setDate = new DateTime(year, month, 1);

                    setDate = setDate.AddMonths(+1);

                    setDate = setDate.AddDays(-1);


                    for (int i = 0; i < dsName.Count; i++)
                    {
                        // Example: with suffixes "01" and "07" of the same year and a month-5
                        // period of that year, "07" is skipped as later than setDate and "01" is
                        // chosen. A suffix shorter than two characters throws, and the method
                        // returns null.
                        getDate = new DateTime(ConvertHelpers.ConvertToInt(dsName[i].Substring(2), 0), ConvertHelpers.ConvertToInt(dsName[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(setDate, getDate) < 0)
                        {
                            continue;
                        }
                        if (DateTime.Compare(getDate, nullDate) < 0)
                        {
                            continue;
                        }
                        nullDate = getDate;
                        fileNameTemp = dsName[i];
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    setDate = new DateTime(year, 12, 1);

                    setDate = setDate.AddMonths(+1);

                    setDate = setDate.AddDays(-1);
                    // When Nam is "2020", the suffix is fixed to "012020" without looking at the
                    // scanned names.
                    if (PeriodInfo.Nam == "2020")
                    {
                        fileNameTemp = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < dsName.Count; i++)
                        {
                            getDate = new DateTime(ConvertHelpers.ConvertToInt(dsName[i].Substring(2), 0), ConvertHelpers.ConvertToInt(dsName[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(setDate, getDate) < 0)
                            {
                                continue;
                            }
                            if (DateTime.Compare(getDate, nullDate) < 0)
                            {
                                continue;
                            }
                            nullDate = getDate;
                            fileNameTemp = dsName[i];
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int month1 = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // The date from GetNgayDauQuy is moved three months ahead and back one day to
                    // give the comparison date for quarterly periods.
                    setDate = GeneralFunctions.GetNgayDauQuy(month1, year, 1, 1);

                    setDate = setDate.AddMonths(+3);

                    setDate = setDate.AddDays(-1);
                    for (int i = 0; i < dsName.Count; i++)
                    {
                        getDate = new DateTime(ConvertHelpers.ConvertToInt(dsName[i].Substring(2), 0), ConvertHelpers.ConvertToInt(dsName[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(setDate, getDate) < 0)
                        {
                            continue;
                        }
                        if (DateTime.Compare(getDate, nullDate) < 0)
                        {
                            continue;
                        }
                        nullDate = getDate;
                        fileNameTemp = dsName[i];
                    }
                }
                databaseFileName = pathFile + "\\Catalogue_DM_thue_BVMT_" + fileNameTemp + ".xml";
               
                Dictionary<string, string[]> danhMucKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // If the chosen file does not exist, the method returns null and leaves the caches
                // unchanged.
                if (!File.Exists(databaseFileName)) return null;
                doc.Load(databaseFileName);

                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    // Field 0 is the id and field 1 the name. A repeated id or name makes Add
                    // throw, and the method then returns null.
                    string type = node.Attributes["Value"].Value;
                    string[] mang = Regex.Split(type, "###");
                    string itemId = mang[0];
                    string key = mang[1];
                    dicTmp.Add(itemId, key);
                    danhMucKS.Add(mang[1], mang);
                }
                EnvTaxRates = danhMucKS;
                EnvTaxRatesTemp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// pathFile here is the full file path, whereas GetDMNhomNganhNgheKD appends a fixed file
        /// name to a folder. Only Cell rows with at least three fields and field 2 equal to "1" are
        /// loaded.
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                if (dicDMNganhNgheKDTmp.Count > 0) return dicDMNganhNgheKDTmp;
                Dictionary<string, string[]> danhMucKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                string path = pathFile;
                if (!File.Exists(path)) return null;
                doc.Load(path);

                XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    string type = node.Attributes["Value"].Value;
                    string[] mang = Regex.Split(type, "###");
                    if (mang.Length <= 2) continue;
                    if (mang[2] == "1")
                    {
                        string itemId = mang[0];
                        string key = mang[1];
                        dicTmp.Add(itemId, key);
                        danhMucKS.Add(mang[1], mang);
                    }
                }
                dicDMNganhNgheKD = danhMucKS;
                dicDMNganhNgheKDTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                // The path is built before the cache check. Item rows with fewer than two fields
                // are skipped instead of throwing.
                string path = pathFile + "\\DM_NHOMNGANHNGHE.xml"; ;
                if (dicDMNhomNganhNgheKDTmp.Count > 0) return dicDMNhomNganhNgheKDTmp;
                Dictionary<string, string[]> danhMucKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();

                if (!File.Exists(path)) return null;
                doc.Load(path);

                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    string type = node.Attributes["Value"].Value;
                    string[] mang = Regex.Split(type, "###");
                    if (mang.Length > 1)
                    {
                        string itemId = mang[0];
                        string key = mang[1];
                        dicTmp.Add(itemId, key);
                        danhMucKS.Add(mang[1], mang);
                    }
                }
                dicDMNhomNganhNgheKD = danhMucKS;
                dicDMNhomNganhNgheKDTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
    }
}
