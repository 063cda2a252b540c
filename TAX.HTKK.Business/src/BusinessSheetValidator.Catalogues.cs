/*
 * Builds lookup catalogues from XML files and from serialized catalogue files, and caches each
 * result in fields of BusinessSheetValidator so that later calls return the stored copy. Each
 * loader checks its cache first and returns it when it holds any entry. Otherwise it parses the
 * source and fills a code-to-text dictionary plus a companion dictionary that holds the full field
 * array per entry, then returns the code-to-text one. Any exception is logged and the caller gets
 * null. Two static helpers keep a Spread sheet's table and static-cell positions consistent after
 * rows are removed, and rewrite a table's sequence-number column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;

using FarPoint.Win.Spread;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Forms;
using System.Reflection;
using HTKKSerializer;

namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        #region GET DATAS FROM FILE XML
        /// <summary>
        /// Lay Danh muc khoang san
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception is logged and turned into a null result. An unparsable file, a missing
            // field or a duplicate dictionary key all take this path, and the caches are then left
            // as they were.
            try
            {
                // The new-catalogue flag is set before the cache check, so even a call answered
                // from the cache marks the validator as using the new catalogue format.
                _isDmMoi = true;
                // Cache hit: the dictionary from an earlier successful call is returned as is.
                // Because the test is Count > 0, an empty result is rebuilt on every call.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                List<HTKKDanhmuc.CatalogItem> tmpDmKS = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dicKhoangSan = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKhoangSanTmp = new Dictionary<string, string>();
                //gan 30/07/2013 tu file dm 283 vao dm cu df CT03, CT04
                HTKKSerializer.Serializer sz = new HTKKSerializer.Serializer();
                // When the list of catalogue paths is null or empty, the method returns null
                // without touching _dmKSData's new empty list beyond creating it.
                if (pathDms == null || pathDms.Count == 0) { return null; }

                foreach (HTKKDanhmuc.PathDm dm in pathDms)
                {
                    // Null entries in the path list are skipped rather than failing the whole
                    // load.
                    if (dm == null) continue;
                    if (dm.dmNew)
                    {
                        //Lay thong so don gia tinh
                        //trường hợp nếu có dstai ngyên mapping đơn giá thì lưu lại để tý lọc
                        if (dm.pathDonGiaTinh != null && dm.pathDonGiaTinh.Count > 0)
                        {
                            // Each new-format entry can contribute price-file paths. They are
                            // added to the shared pathDonGiaTinh field only once, and that field
                            // is read later by getDmTaiNguyenForTinh.
                            foreach (string pathdgt in dm.pathDonGiaTinh)
                            {
                                // Find returns null when no equal path is stored yet, and
                                // isNullString treats that as "not present", so the path is
                                // appended only on its first occurrence.
                                string tmp = pathDonGiaTinh.Find(p => p.Equals(pathdgt));
                                if (HTKKFormater.isNullString(tmp))//chua ton tai
                                    pathDonGiaTinh.Add(pathdgt);
                            }
                        }
                        // An entry needs both a data path and the fallback config path, otherwise
                        // it is skipped; the price paths above were still collected.
                        if (HTKKFormater.isNullString(dm.pathDataDm) || HTKKFormater.isNullString(dm.pathSaveInt)) continue;
                        string path = dm.pathSaveDataFile;

                        // The saved config file takes precedence, and the install-time config is
                        // read only when the saved one does not exist.
                        if (!File.Exists(path)) path = dm.pathSaveInt;

                        string strdt = File.ReadAllText(path);
                        HTKKDanhmuc.dmconfig dmcfg = sz.Deserialize<HTKKDanhmuc.dmconfig>(strdt);

                        strdt = File.ReadAllText(dm.pathDataDm);
                        // The config and the data catalogue are deserialized separately; the
                        // config says which data items are active.
                        HTKKDanhmuc.danhmuc dmKS = sz.Deserialize<HTKKDanhmuc.danhmuc>(strdt);

                        // Both files must deserialize and contain at least one item or config
                        // entry. Otherwise nothing from this path is added, and the loop moves on.
                        if (dmKS != null && dmKS.items.Count > 0 && dmcfg != null && dmcfg.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> rows = dmKS.items;

                            HTKKDanhmuc.CatalogConfigEntry df_type = null;

                            // The first config entry whose type equals the data catalogue's type
                            // is used; later matching entries are ignored.
                            foreach (HTKKDanhmuc.CatalogConfigEntry dmelm in dmcfg.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmelm.type) && dmelm.type.Equals(dmKS.type))
                                {
                                    df_type = dmelm;
                                    break;
                                }
                            }
                            // Having no matching config entry, or one without cells, aborts the
                            // whole method with null. Items already gathered from earlier paths
                            // are dropped, and the caches stay unfilled.
                            if (df_type == null || df_type.cells == null || df_type.cells.Count == 0) return null;
                            for (int j = 0; j < rows.Count; j++)
                            {
                                HTKKDanhmuc.CatalogItem itm = rows[j];
                                // An empty active string means every item of the catalogue is
                                // taken.
                                if (HTKKFormater.isNullString(df_type.active))
                                {
                                    tmpDmKS.Add(itm);
                                }
                                else
                                {
                                    // Otherwise active is a "~"-delimited id list. For example
                                    // "~3~7~" admits items with id 3 and 7 but not 37, because the
                                    // search includes both delimiters.
                                    if (df_type.active.IndexOf("~" + itm.id + "~") > -1)
                                    {
                                        tmpDmKS.Add(itm);
                                    }
                                }
                            }
                        }

                        // New-format entries stop here, so the old-format reading below applies
                        // only to entries whose dmNew is false.
                        continue;
                    }

                    //get ra cho trường hợp cũ
                    string pathold = dm.pathSaveDataFileOld;
                    // Old-format catalogues likewise prefer the saved file and fall back to the
                    // install-time copy when it is missing.
                    if (!File.Exists(pathold)) pathold = dm.pathSaveIntOld;

                    XmlDocument xmlt = new XmlDocument();
                    // The resolver is cleared so that loading the XML does not fetch external
                    // resources such as DTDs.
                    xmlt.XmlResolver = null;
                    xmlt.Load(pathold);
                    XmlNodeList nodes = xmlt.GetElementsByTagName("Cell");
                    foreach (XmlNode node in nodes)
                    {
                        // Each Cell's Value attribute holds "###"-separated fields. The last field
                        // is "1" for an active row, and the first five are read as id, ma, ten,
                        // dvt and thuesuat; a row with fewer fields throws and ends the load with
                        // null.
                        string value = node.Attributes["Value"].Value;
                        string[] enntinties = System.Text.RegularExpressions.Regex.Split(value, "###");
                        if (enntinties[enntinties.Length - 1] == "1")
                        {
                            HTKKDanhmuc.CatalogItem it = new HTKKDanhmuc.CatalogItem();
                            it.id = enntinties[0];
                            it.ma = enntinties[1];
                            it.ten = enntinties[2];
                            it.dvt = enntinties[3];
                            it.thuesuat = enntinties[4];
                            // For yearly periods of fiscal year 2019, old-format rows are dropped
                            // entirely, so only new-format items reach the result.
                            if (fiscalYear.Equals("2019") && periodType.Equals("Y"))
                            {
                                continue;
                            }
                            tmpDmKS.Add(it);
                        }
                    }

                }

                //ket thuc gan


                if (tmpDmKS != null && tmpDmKS.Count > 0)
                {
                    // Second phase: every gathered item whose ma matches a provincial entry's
                    // ma_dm283 is expanded into one copy per matching entry. Each copy carries
                    // that entry's cqtgia and has isCqt set.
                    List<HTKKDanhmuc.CatalogItem> allTaiNguyen = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    // Edits go into a deep copy so that tmpDmKS can be enumerated unchanged while
                    // newItems grows and shrinks.
                    List<HTKKDanhmuc.CatalogItem> newItems = Serializer.DeepCopy(tmpDmKS);
                    foreach (HTKKDanhmuc.CatalogItem it in tmpDmKS)
                    {
                        List<HTKKDanhmuc.CatalogItem> tninTmps = allTaiNguyen.FindAll(p => p.ma_dm283.Equals(it.ma));
                        if (tninTmps != null && tninTmps.Count > 0)
                        {
                            HTKKDanhmuc.CatalogItem itmp = newItems.Find(p => p.ma.Equals(it.ma));
                            // The position is taken before any removal, so the copies are inserted
                            // where the original item sits.
                            int index = newItems.FindIndex(p => p.ma.Equals(it.ma));

                            if (itmp != null)
                            {
                                //nếu là tháng thì chỉ cần lấy tài nguyên cqt giá quý
                                //nếu là quý thì toàn quyền lưa chọn cqt giá và sở giá
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    newItems.Remove(itmp);
                                }
                            }

                            for (int i = 0; i < tninTmps.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem newitm = Serializer.DeepCopy(it);
                                newitm.cqtgia = tninTmps[i].cqtgia;
                                newitm.isCqt = true;
                                //gan tri ly truoc la
                                newItems.Insert(index + i, newitm);
                            }

                            if (PeriodInfo.KieuKy == "M") newItems.Remove(itmp);
                        }
                    }

                    // Third phase: items that share a display name are reduced through
                    // getTaiNguyenForCombobox, and hierarchy levels are shown as leading spaces.
                    tmpDmKS = Serializer.DeepCopy(newItems);
                    newItems = new List<HTKKDanhmuc.CatalogItem>();

                    foreach (HTKKDanhmuc.CatalogItem dmks in tmpDmKS)
                    {
                        HTKKDanhmuc.CatalogItem dmksTmp = Serializer.DeepCopy(dmks);
                        // The name match runs over the whole expanded list, so the group size
                        // counts the original and all of its cqtgia copies.
                        List<HTKKDanhmuc.CatalogItem> tninDM = tmpDmKS.FindAll(p => p.ten.Equals(dmksTmp.ten));


                        if (tninDM != null && tninDM.Count > 1)
                        {
                            // For a name shared by several items, the helper returns the item to
                            // show or null. When it returns null, only the first item of the group
                            // (matched by id) is kept unchanged, so the name still appears once.
                            dmksTmp = GeneralFunctions.getTaiNguyenForCombobox(dmksTmp, tninDM);
                            if (dmksTmp == null && dmks.id == tninDM[0].id)
                            {
                                newItems.Add(Serializer.DeepCopy(dmks));
                            }
                        }
                        if (dmksTmp != null)
                        {
                            if (!HTKKFormater.isNullString(dmksTmp.level) && HTKKFormater.IsNumber(dmksTmp.level))
                            {
                                // A numeric level becomes an indent. For example, level "2"
                                // prefixes ten with addSpace(2), and a non-numeric or empty level
                                // leaves ten as it is.
                                dmksTmp.ten = HTKKFile.addSpace(dmksTmp.level.ConvertToInt()) + dmksTmp.ten;
                            }

                            newItems.Add(dmksTmp);
                        }
                    }

                    //pas id va gan cho array
                    for (int i = 0; i < newItems.Count; i++)
                    {
                        HTKKDanhmuc.CatalogItem actlist = Serializer.DeepCopy(newItems[i]);

                        string[] arrTmp = new string[] { actlist.id, "_", actlist.ma, "_", actlist.thuesuat, "_", actlist.giatoithieu, "_", actlist.cqtgia };
                        // The key joins id, ma, thuesuat, giatoithieu and cqtgia with underscores.
                        // For example id "5", ma "K1", thuesuat "10", empty giatoithieu and cqtgia
                        // "100" give "5_K1_10__100", so copies that differ only in cqtgia stay
                        // distinct.
                        string tenMD = (string.Join("", arrTmp));

                        // The full row is key, ma, ten, dvt and thuesuat followed by the fixed
                        // fields "0" and "1", and it is stored under the key in the companion
                        // dictionary.
                        arrTmp = new string[] { tenMD, actlist.ma, actlist.ten, actlist.dvt, actlist.thuesuat, "0", "1" };
                        actlist.id = tenMD;
                        if (dicKhoangSan.ContainsKey(tenMD))
                        {
                            // A repeated key keeps the first item; the later one is dropped from
                            // all three collections.
                            continue;
                        }

                        string tennctn = arrTmp[2];

                        dicKhoangSanTmp.Add(tenMD, tennctn);
                        dicKhoangSan.Add(tenMD, arrTmp);

                        // The stored item is a copy whose id has been replaced by the composite
                        // key, so callers of GetItemDm_GetDMKhoangSan can look it up in the
                        // dictionaries.
                        _dmKSData.Add(actlist);
                    }
                }

                // The caches are assigned only on the success path, which is why a failed or
                // aborted call leaves them empty and the next call retries.
                dicDMKhoangSan = dicKhoangSan;
                dicDMKhoangSanTmp = dicKhoangSanTmp;
                return dicKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            // Returns the item list built by the last non-cached GetDMKhoangSanNew run. It is null
            // before any such call and stays empty when that run found no items.
            return _dmKSData;
        }

        /// <summary>
        /// Returns true only when the whole declaration period lies inside the item's cqthltu to
        /// cqthlden range (both given as dd/MM/yyyy). A missing bound or any parse error yields
        /// false.
        /// </summary>
        private bool kyKeKhaiTrongHL(HTKKDanhmuc.CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool kq = false;
            try
            {
                DateTime tmp;
                DateTime[] arrTmp = new DateTime[2];
                DateTime[] arrCqt = new DateTime[2];
                //lay cqt
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    // Both ends of the item's range are required; without either one the item is
                    // treated as not valid for the period.
                    arrCqt[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    arrCqt[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                //lấy ki tu pass
                string nam = PeriodInfo.Nam;

                // The period start is taken from TuNgay first, then from the first day of TuThang
                // (MM/yyyy), then from 1 January of Nam.
                string kit = PeriodInfo.TuNgay;
                if (!HTKKFormater.isNullString(kit))
                {
                    tmp = DateTime.ParseExact(kit, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    kit = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(kit))
                    {
                        tmp = DateTime.ParseExact("01/" + kit, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        tmp = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                }
                arrTmp[0] = tmp;

                // The period end is taken from DenNgay first, then from the last day of DenThang,
                // then from 31 December of Nam.
                kit = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(kit))
                {
                    tmp = DateTime.ParseExact(kit, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    kit = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(kit))
                    {
                        tmp = DateTime.ParseExact("01/" + kit, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DateTime ngaydau = new DateTime(tmp.Year, tmp.Month, 1);
                        ngaydau = ngaydau.AddMonths(1);
                        // The last day is found by moving to the next month's first day and
                        // stepping back one day. For example DenThang "02/2024" gives 01/02/2024,
                        // then 01/03/2024, then 29/02/2024.
                        tmp = ngaydau.AddDays(-1);
                    }
                    else
                    {
                        tmp = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DateTime ngaydau = new DateTime(tmp.Year, tmp.Month, 1);
                        ngaydau = ngaydau.AddMonths(1);
                        tmp = ngaydau.AddDays(-1);
                    }
                }
                arrTmp[1] = tmp;

                // Both bounds are inclusive, so a period that starts or ends exactly on a limit of
                // the item's range still counts as inside it.
                if (arrTmp[0] >= arrCqt[0] && arrTmp[1] <= arrCqt[1]) return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return kq;
        }
        /// <summary>
        /// Lay Danh muc khoang san bao ve moi truong
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                // This loader checks and fills the same dicDMKhoangSanTmp and dicDMKhoangSan
                // fields as GetDMKhoangSanNew. Whichever of the two fills them first is what both
                // return afterwards.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dicKSBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKSBVMTTmp = new Dictionary<string, string>();
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(pathFile);
                XmlNodeList nodes = xml.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    // Every Cell is taken; there is no active flag here. Field 1 maps to field 2
                    // in the returned dictionary, and field 2 maps to the whole field array in the
                    // companion one.
                    string value = node.Attributes["Value"].Value;
                    string[] enntinties = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string Value = enntinties[1];
                    string Text = enntinties[2];
                    // Add throws on a repeated code or text, which sends the whole load to the
                    // catch block and returns null.
                    dicKSBVMTTmp.Add(Value, Text);
                    dicKSBVMT.Add(Text, enntinties);
                }

                dicDMKhoangSan = dicKSBVMT;
                dicDMKhoangSanTmp = dicKSBVMTTmp;
                return dicKSBVMTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lay Danh muc khoang san bao ve moi truong
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            // Same flow as GetDMKhoangSanNew without the price-file expansion and level indent.
            // Its results go to dicDMKSBVMTTmp, envMineralRateTable and _dmBVMTData.
            try
            {
                _isDmMoi = true;
                // The new-catalogue flag is set before the cache check, so a cached answer also
                // marks the new format as in use.
                if (dicDMKSBVMTTmp.Count > 0) return dicDMKSBVMTTmp;
                _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();

                List<HTKKDanhmuc.CatalogItem> tmpDmKS = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dicKhoangSan = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKhoangSanTmp = new Dictionary<string, string>();

                //gan 30/07/2013 tu file dm 283 vao dm cu de CT01
                HTKKSerializer.Serializer sz = new HTKKSerializer.Serializer();

                if (pathDms == null || pathDms.Count == 0) { return null; }

                foreach (HTKKDanhmuc.PathDm dm in pathDms)
                {
                    if (dm == null) continue;
                    if (dm.dmNew)
                    {
                        if (HTKKFormater.isNullString(dm.pathDataDm) || HTKKFormater.isNullString(dm.pathSaveInt)) continue;
                        string path = dm.pathSaveDataFile;

                        if (!File.Exists(path)) path = dm.pathSaveInt;

                        string strdt = File.ReadAllText(path);
                        HTKKDanhmuc.dmconfig dmcfg = sz.Deserialize<HTKKDanhmuc.dmconfig>(strdt);

                        strdt = File.ReadAllText(dm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmKS = sz.Deserialize<HTKKDanhmuc.danhmuc>(strdt);

                        if (dmKS != null && dmKS.items.Count > 0 && dmcfg != null && dmcfg.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> rows = dmKS.items;

                            HTKKDanhmuc.CatalogConfigEntry df_type = null;

                            foreach (HTKKDanhmuc.CatalogConfigEntry dmelm in dmcfg.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmelm.type) && dmelm.type.Equals(dmKS.type))
                                {
                                    df_type = dmelm;
                                    break;
                                }
                            }
                            // A matching config entry is required, as in GetDMKhoangSanNew;
                            // without one the method returns null and discards items from earlier
                            // paths.
                            if (df_type == null || df_type.cells == null || df_type.cells.Count == 0) return null;
                            for (int j = 0; j < rows.Count; j++)
                            {
                                HTKKDanhmuc.CatalogItem itm = rows[j];

                                // With no active list, an item is taken only when its check field
                                // parses as true. Convert.ToBoolean accepts "True" or "False" in
                                // any case, and any other text throws, ending the load with null.
                                if (HTKKFormater.isNullString(df_type.active))
                                {
                                    if (!HTKKFormater.isNullString(itm.check) && Convert.ToBoolean(itm.check))
                                    {
                                        tmpDmKS.Add(itm);
                                    }
                                }
                                else
                                {
                                    // With an active list, the check field is ignored and
                                    // membership in the "~id~" list decides.
                                    if (df_type.active.IndexOf("~" + itm.id + "~") > -1)
                                    {
                                        tmpDmKS.Add(itm);
                                    }
                                }
                            }
                        }

                        continue;
                    }

                    //get ra cho trường hợp cũ
                    string pathold = dm.pathSaveDataFileOld;
                    if (!File.Exists(pathold)) pathold = dm.pathSaveIntOld;

                    XmlDocument xmlt = new XmlDocument();
                    xmlt.XmlResolver = null;
                    xmlt.Load(pathold);
                    XmlNodeList nodes = xmlt.GetElementsByTagName("Cell");
                    foreach (XmlNode node in nodes)
                    {
                        string value = node.Attributes["Value"].Value;
                        string[] enntinties = System.Text.RegularExpressions.Regex.Split(value, "###");
                        if (enntinties[enntinties.Length - 1] == "1")
                        {
                            HTKKDanhmuc.CatalogItem it = new HTKKDanhmuc.CatalogItem();
                            it.id = enntinties[0];
                            it.ma = enntinties[1];
                            it.ten = enntinties[2];
                            it.dvt = enntinties[3];
                            it.thuesuat = enntinties[4];
                            // Old-format rows are skipped for yearly periods of fiscal year 2019,
                            // as in GetDMKhoangSanNew.
                            if (fiscalYear.Equals("2019") && periodType.Equals("Y"))
                            {
                                continue;
                            }
                            tmpDmKS.Add(it);
                        }
                    }

                }

                //ket thuc gan


                if (tmpDmKS != null && tmpDmKS.Count > 0)
                {
                    HTKKDanhmuc.CatalogItem itemx;
                    foreach (HTKKDanhmuc.CatalogItem itx in tmpDmKS)
                    {
                        // itemx is the list's own object rather than a copy, so the id assignment
                        // below changes the item in place, and it is that same object that goes
                        // into _dmBVMTData.
                        itemx = itx;
                        string ten = itemx.ten;
                        List<HTKKDanhmuc.CatalogItem> tninDM = tmpDmKS.FindAll(p => p.ten.Equals(ten));
                        if (tninDM != null && tninDM.Count > 1)
                        {
                            // Names shared by several items get their code appended so they can be
                            // told apart. For example ten "X" with ma "C1" becomes "X( C1 )".
                            ten = ten + "( " + itemx.ma + " )";
                        }

                        string[] arrTmp = new string[] { itemx.id, "_", itemx.ma, "_", itemx.thuesuat, "_", itemx.giatoithieu, "_", itemx.cqtgia };
                        // The key is built as in GetDMKhoangSanNew:
                        // id_ma_thuesuat_giatoithieu_cqtgia.
                        string tenMD = (string.Join("", arrTmp));

                        arrTmp = new string[] { tenMD, itemx.ma, ten, itemx.dvt, itemx.thuesuat, "0", "1" };
                        itemx.id = tenMD;

                        if (dicKhoangSanTmp.ContainsKey(tenMD))
                        {
                            continue;
                        }

                        string tennctn = arrTmp[2];

                        dicKhoangSanTmp.Add(tenMD, tennctn);
                        // The companion dictionary is keyed by display name, and the first row for
                        // a name wins. The check is needed because the key test above does not
                        // prevent equal names.
                        if (!dicKhoangSan.ContainsKey(tennctn))
                        {
                            dicKhoangSan.Add(tennctn, arrTmp);
                        }

                        // The item is added only when its key is new, so _dmBVMTData has one entry
                        // per key of the returned dictionary, in the same order.
                        _dmBVMTData.Add(itemx);
                    }
                }

                envMineralRateTable = dicKhoangSan;
                dicDMKSBVMTTmp = dicKhoangSanTmp;

                return dicKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            // Returns the items built by the last non-cached GetDMKSBVMTNew run; it is null before
            // any such call.
            return _dmBVMTData;
        }

        /// <summary>
        /// Lay Danh muc don vi tinh
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // Cached after the first non-empty load; a file with no Item elements is re-read
                // on every call.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;

                Dictionary<string, string> dicDonVi = new Dictionary<string, string>();
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(pathFile);
                // Units are read from Item elements with a lowercase "value" attribute, unlike the
                // "Value" attribute that the other loaders read.
                XmlNodeList nodes = xml.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["value"].Value;
                    i += 1;
                    // Keys are 1-based positions in document order. For example, the third Item is
                    // stored under "3".
                    dicDonVi.Add(i.ToString(), value);
                }

                dicDMDonVi = dicDonVi;
                return dicDonVi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion

        #region DATA PROCESS IN SPREAD

        /// <summary>
        /// Removes rowCount rows starting at zero-based frRow, then shifts the recorded layout so
        /// that table and static-cell positions still match the sheet.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            // A zero count returns before touching the sheet or the layout info.
            if (rowCount == 0) return;
            sView.Rows.Remove(frRow, rowCount);
            foreach (HTKKCMCTableInfo item in sInfo.Tables)
            {
                // Table start rows are compared as one-based. For example frRow 9 with rowCount 3
                // moves a table starting at row 15 to row 12, and a table starting at row 10 stays
                // where it is.
                if (item.Location.DataLocationTemplateRowStart > frRow + 1)
                {
                    item.Increment(rowCount * (-1));
                }
            }
            // Static cells are shifted by the same negative amount, relative to the first removed
            // row.
            sInfo.IncrementStaticCell(frRow, rowCount * (-1));

        }

        /// <summary>
        /// Writes sequence numbers 1..n into the table's STT column, one per RowsValues entry,
        /// starting at the table's first data row. Start row and column are one-based, hence the
        /// -1.
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int r = 0; r < tableInfo.RowsValues.Count; ++r)
                {
                    // With a parent STT cell the numbers are nested. For example a parent value
                    // "II" gives "II.1", "II.2", and without one they are plain "1", "2".
                    if(tableInfo.CellTableSTT != null)
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (r + 1).ToString();
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, tableInfo.iColumnSTT - 1].Text = (r + 1).ToString();
                }
            }
            catch (Exception err)
            {
                // Errors are only logged, so a failure midway leaves the rows before it already
                // renumbered.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, err);
            }

        }
        #endregion

        #region thue bao ve moi truong

        /// <summary>
        /// Lay Danh muc thue bao ve moi truong theo ky ke khai
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Picks the newest dated catalogue file that takes effect no later than the last
                // day of the declaration period, then loads it.
                string bvmtnam = "";

                List<string> listOption = new List<string>();
                // The available dates are read from file names in the HTKKConfig.INTERFACE_INI
                // folder, while the file itself is later loaded from pathFile.
                string strDir = HTKKConfig.INTERFACE_INI;
                DirectoryInfo dir = new DirectoryInfo(strDir);
                if (dir.Exists)
                {
                    FileInfo[] files = dir.GetFiles();
                    if (files.Length > 0)
                    {
                        foreach (FileInfo f in files)
                        {
                            if (f.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // The part left after stripping prefix and extension is MMyyyy.
                                // For example "Catalogue_DM_thue_BVMT_012020.xml" gives "012020".
                                listOption.Add(f.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }


                DateTime ngaycuoiky;
                DateTime dtMax = new DateTime(1900, 1, 1);
                // Missing or non-numeric year and month become 0, and a 0 month makes the DateTime
                // constructor below throw, so the method returns null.
                int pnam = HTKKFormater.ConvertObjectToInt(PeriodInfo.Nam, 0);
                int pthang = HTKKFormater.ConvertObjectToInt(PeriodInfo.Thang, 0);

                // The cache check comes after the folder scan, so the folder is listed even when
                // the cached dictionary is returned.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;
                string filepath = "";

                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // Monthly and daily periods both use the last day of month Thang as the
                    // cut-off.
                    ngaycuoiky = new DateTime(pnam, pthang, 1);
                    ngaycuoiky = ngaycuoiky.AddMonths(1);
                    ngaycuoiky = ngaycuoiky.AddDays(-1);

                    for (int i = 0; i < listOption.Count; i++)
                    {
                        // Substring(2) is the year and Substring(0, 2) the month. For example
                        // "072021" becomes 1 July 2021.
                        DateTime dtThoiDiem = new DateTime(HTKKFormater.ConvertObjectToInt(listOption[i].Substring(2), 0), HTKKFormater.ConvertObjectToInt(listOption[i].Substring(0, 2), 0), 1);

                        if (DateTime.Compare(ngaycuoiky, dtThoiDiem) >= 0)
                        {
                            // The >= test means that, among files with the same date, the one
                            // listed last is chosen.
                            if (DateTime.Compare(dtThoiDiem, dtMax) >= 0)
                            {
                                dtMax = dtThoiDiem;
                                bvmtnam = listOption[i];
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // Yearly periods use 31 December of Nam as the cut-off. For example Nam 2021
                    // with files "012020" and "072021" gives 072021, and with "012022" only, none
                    // matches.
                    ngaycuoiky = new DateTime(pnam, 12, 1);
                    ngaycuoiky = ngaycuoiky.AddMonths(1);
                    ngaycuoiky = ngaycuoiky.AddDays(-1);
                    // For 2020 yearly periods the 012020 catalogue is fixed, whatever files the
                    // folder holds.
                    if (PeriodInfo.Nam == "2020")
                    {
                        bvmtnam = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < listOption.Count; i++)
                        {
                            DateTime dtThoiDiem = new DateTime(HTKKFormater.ConvertObjectToInt(listOption[i].Substring(2), 0), HTKKFormater.ConvertObjectToInt(listOption[i].Substring(0, 2), 0), 1);

                            if (DateTime.Compare(ngaycuoiky, dtThoiDiem) >= 0)
                            {
                                if (DateTime.Compare(dtThoiDiem, dtMax) >= 0)
                                {
                                    dtMax = dtThoiDiem;
                                    bvmtnam = listOption[i];
                                }
                            }
                        }
                    }
                }

                else if (PeriodInfo.KieuKy == "Q")
                {
                    int quy = HTKKFormater.ConvertObjectToInt(PeriodInfo.Quy, 0);
                    // The day used is three months after the first day of the quarter, minus one day,
                    // so the last month of the quarter ends the range.
                    ngaycuoiky = GeneralFunctions.GetNgayDauQuy(quy, pnam, 1, 1);
                    ngaycuoiky = ngaycuoiky.AddMonths(3);
                    ngaycuoiky = ngaycuoiky.AddDays(-1);

                    for (int i = 0; i < listOption.Count; i++)
                    {
                        DateTime dtThoiDiem = new DateTime(HTKKFormater.ConvertObjectToInt(listOption[i].Substring(2), 0), HTKKFormater.ConvertObjectToInt(listOption[i].Substring(0, 2), 0), 1);

                        if (DateTime.Compare(ngaycuoiky, dtThoiDiem) >= 0)
                        {
                            if (DateTime.Compare(dtThoiDiem, dtMax) >= 0)
                            {
                                dtMax = dtThoiDiem;
                                bvmtnam = listOption[i];
                            }
                        }
                    }
                }

                // Any other period type, or no file on or before the cut-off, leaves bvmtnam
                // empty. The path then has no date part, and the method returns null unless such a
                // file exists.
                filepath = pathFile + "\\Catalogue_DM_thue_BVMT_" + bvmtnam + ".xml";

                Dictionary<string, string[]> dicThueBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> dicThueBVMTTmp = new Dictionary<string, string>();
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                if (!File.Exists(filepath)) return null;
                xml.Load(filepath);//Xml file
                XmlNodeList nodes = xml.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    // Each Item's Value holds "###"-separated fields: field 0 maps to field 1, and
                    // field 1 maps to the full array in envTaxRateTable. A repeated code or text
                    // throws and yields null.
                    string value = node.Attributes["Value"].Value;
                    string[] enntinties = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string Value = enntinties[0];
                    string Text = enntinties[1];
                    dicThueBVMTTmp.Add(Value, Text);
                    dicThueBVMT.Add(enntinties[1], enntinties);
                }

                envTaxRateTable = dicThueBVMT;
                dicDMThueBVMTTmp = dicThueBVMTTmp;
                return dicThueBVMTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region nganh nghe kinh doanh

        /// <summary>
        /// Lay Danh muc nganh nghe kinh doanh
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                // pathFile is the catalogue file itself here, whereas the other loaders append a
                // file name to a folder.
                string filepath = pathFile;
                if (dicDMNganhNgheKDTmp.Count > 0) return dicDMNganhNgheKDTmp;
                Dictionary<string, string[]> dicNNKD = new Dictionary<string, string[]>();
                Dictionary<string, string> dicNNKDTmp = new Dictionary<string, string>();
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                // A missing file returns null and leaves the cache empty, so the next call checks
                // again.
                if (!File.Exists(filepath)) return null;
                xml.Load(filepath);//Xml file
                XmlNodeList nodes = xml.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] enntinties = System.Text.RegularExpressions.Regex.Split(value, "###");
                    // Only rows whose third field is "1" are kept. Rows with fewer than three
                    // fields are skipped instead of throwing.
                    if (enntinties.Length > 2 && enntinties[2] == "1")
                    {
                        string Value = enntinties[0];
                        string Text = enntinties[1];
                        dicNNKDTmp.Add(Value, Text);
                        // The companion dictionary is keyed by the text in field 1, so two codes
                        // with the same text make Add throw, and the whole load returns null.
                        dicNNKD.Add(enntinties[1], enntinties);
                    }
                }

                dicDMNganhNgheKD = dicNNKD;
                dicDMNganhNgheKDTmp = dicNNKDTmp;
                return dicNNKDTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region nhom nganh nghe kinh doanh

        /// <summary>
        /// Lay Danh muc Nhom nganh nghe kinh doanh
        /// </summary>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                // The group catalogue is read from DM_NHOMNGANHNGHE.xml inside the given folder.
                string filepath = pathFile + "\\DM_NHOMNGANHNGHE.xml";
                if (dicDMNhomNganhNgheKDTmp.Count > 0) return dicDMNhomNganhNgheKDTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                if (!File.Exists(filepath)) return null;
                xml.Load(filepath);//Xml file
                XmlNodeList nodes = xml.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] enntinties = System.Text.RegularExpressions.Regex.Split(value, "###");
                    // Items need at least a code and a text. Shorter values are skipped, and every
                    // longer one is kept, since there is no active flag.
                    if (enntinties.Length > 1)
                    {
                        string Value = enntinties[0];
                        string Text = enntinties[1];
                        dicTmp.Add(Value, Text);
                        // Keyed by text like the other companion dictionaries, so a repeated text
                        // or code throws and the method returns null.
                        dic.Add(enntinties[1], enntinties);
                    }
                }

                dicDMNhomNganhNgheKD = dic;
                dicDMNhomNganhNgheKDTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion
    }
}
