/*
 * Loads the KhoangSan and KSBVMT catalogues from old XML Cell files or serialized catalogue files
 * into cached dictionaries, and uses them to drive the first sheet of a FarPoint Spread
 * declaration. The Get* loaders must run before CellChange_0, FinishImportXML and Validate_0,
 * because those handlers read dicDMKhoangSan and dicDMKSBVMT, which only the loaders fill. Each
 * loader returns its stored map once that map is non-empty, so a later call with other paths gets
 * the first result. AutoBindData_0 prepares header fields and rows; CellChange_0 and
 * FinishImportXML fill code columns from the name in column C; Validate_0 marks duplicate rows and
 * out-of-range prices and colours the tab. Exceptions are logged through HTKKFile.Log: loaders
 * then return null, CellChange_0 and Validate_0 rethrow, and FinishImportXML swallows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Media;
using System.Text.RegularExpressions;
using System.Xml;
using HTKKDanhmuc;
using HTKKSerializer;
using System.IO;
using System.Linq.Expressions;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps the loaded catalogues in instance fields, so the spreadsheet handlers of one instance
    /// see whatever its loaders last stored; a new instance starts with empty maps and must load
    /// again.
    /// </summary>
    public class EnvProtectionFeeSheet
    {
        /// <summary>
        /// Full records as split string arrays. GetDMKhoangSan and GetDMKSBVMT key it by the third
        /// part of each record, GetDMKhoangSanNew by the composite id; CellChange_0 and
        /// FinishImportXML look it up by the text of column C when IS_DM_MOI is not "1".
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]> { };
        /// <summary>
        /// Two-column view returned to callers; its count is also the load-once flag checked by
        /// GetDMKhoangSan, GetDMKhoangSanNew and GetDMKSBVMT.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string> { };
        /// <summary>
        /// Unit list from GetDMDonVi, keyed by 1-based position; its count is that method's
        /// load-once flag.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string> { };
        /// <summary>
        /// KSBVMT records keyed by display name, filled only by GetDMKSBVMTNew; CellChange_0,
        /// FinishImportXML and Validate_0 read it.
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]> { };
        /// <summary>
        /// Composite id to display name view returned by GetDMKSBVMTNew; its count is that method's
        /// load-once flag.
        /// </summary>
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string> { };



        #region dm moi

        /// <summary>
        /// Catalogue items kept by GetDMKhoangSanNew after repeated composite ids are dropped,
        /// handed out by GetItemDm_GetDMKhoangSan.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem> { };
        /// <summary>
        /// Same list for GetDMKSBVMTNew, handed out by GetItemDm_GetDMKSBVMT.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmBVMTData = new List<HTKKDanhmuc.CatalogItem> { };
        /// <summary>
        /// Set to true by both New loaders, even when they return a cached map or null.
        /// </summary>
        private bool _isDmMoi = false;
        /// <summary>
        /// Together with kieuKyKK, decides whether GetDMKSBVMTNew drops old-format records: only
        /// the pair "2019" and "Y" drops them.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        #endregion

        #region "dm khoang san tu ke khai"
        /// <summary>
        /// Reads the Value attribute of every Cell element, splits it on "###" and keeps records
        /// whose last part is "1". Returns part 1 mapped to part 2 and stores the full record in
        /// dicDMKhoangSan keyed by part 2; for example "x###A1###Name A###1" adds "A1" to "Name A".
        /// A record with fewer than three parts, a Cell without Value or a repeated key throws, so
        /// the method logs, returns null and leaves both fields as they were.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Load once: a non-empty map, whether built here, by GetDMKhoangSanNew or by
                // GetDMKSBVMT, is returned as it is and pathFile is not read.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dt = new Dictionary<string, string[]> { };
                Dictionary<string, string> dt1 = new Dictionary<string, string> { };

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);

                XmlNodeList nodes = doc.GetElementsByTagName("Cell");

                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] values = Regex.Split(value, "###");

                    string cellValue = values[1];
                    string cellValueKey = values[2];

                    // Any other last part, such as "0", leaves the record out of both maps.
                    if (values[values.Length - 1] == "1")
                    {
                        dt1.Add(cellValue, cellValueKey);
                        dt.Add(cellValueKey, values);
                    }
                }

                // The fields are replaced only after the whole file has been parsed, so a failing
                // file keeps the earlier maps in place.
                dicDMKhoangSan = dt;
                dicDMKhoangSanTmp = dt1;

                return dt1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Merges several sources, each either a serialized catalogue (dmNew) or an old XML Cell
        /// file, into one item list, then builds display names and composite ids from it. Returns
        /// composite id to display name, stores composite id to record in dicDMKhoangSan and the
        /// kept items in _dmKSData. A null or empty list, or a serialized source whose type has no
        /// config entry with cells, returns null without touching the fields.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms)
        {
            try
            {
                // Set before the cache check, so the flag is raised even when the cached map comes
                // back.
                _isDmMoi = true;
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                HTKKDanhmuc.CatalogItem itemDm;
                List<HTKKDanhmuc.CatalogItem> lstData = new List<HTKKDanhmuc.CatalogItem> { };
                Dictionary<string, string[]> dt = new Dictionary<string, string[]> { };
                Dictionary<string, string> dt1 = new Dictionary<string, string> { };

                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (PathDm pItem in pathDms)
                {
                    if (pItem == null)
                        continue;

                    if (pItem.dmNew)
                    {
                        // A new-format source without a data path or a fallback config path is
                        // skipped rather than treated as an error.
                        if (HTKKFormater.isNullString(pItem.pathDataDm) || HTKKFormater.isNullString(pItem.pathSaveInt))
                        {
                            continue;
                        }

                        // The saved config file takes precedence; pathSaveInt is read only when
                        // that file does not exist.
                        string pathDMConfig = pItem.pathSaveDataFile;
                        if (!File.Exists(pathDMConfig))
                            pathDMConfig = pItem.pathSaveInt;

                        string strConfigData = File.ReadAllText(pathDMConfig);
                        dmconfig dmconfigs = serializer.Deserialize<dmconfig>(strConfigData);

                        strConfigData = File.ReadAllText(pItem.pathDataDm);
                        danhmuc dminhmucs = serializer.Deserialize<danhmuc>(strConfigData);
                        // An empty catalogue or config adds nothing from this source but does not
                        // stop the loop; a null items or dmcfs list throws and ends in the catch.
                        if (dminhmucs != null && dminhmucs.items.Count > 0 && dmconfigs != null && dmconfigs.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> list = dminhmucs.items;
                            CatalogConfigEntry dmcff = null;
                            // The first config entry whose type equals the catalogue's type is
                            // used.
                            foreach (CatalogConfigEntry dcf in dmconfigs.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dcf.type) && dcf.type.Equals(dminhmucs.type))
                                {
                                    dmcff = dcf;
                                    break;
                                }
                            }

                            // This returns null for the whole call and discards items already
                            // gathered from earlier sources.
                            if (dmcff == null || dmcff.cells == null || dmcff.cells.Count == 0)
                                return null;

                            for (int i = 0; i < list.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem itemx = list[i];
                                itemDm = list[i];
                                // With no active list the item's own check flag decides; check
                                // text that is not a boolean string makes Convert.ToBoolean throw.
                                if (HTKKFormater.isNullString(dmcff.active))
                                {
                                    if (!HTKKFormater.isNullString(itemx.check) && Convert.ToBoolean(itemx.check))
                                    {
                                        lstData.Add(itemx);
                                    }
                                }
                                else
                                {
                                    // The tildes make the id match whole: active "~3~12~" keeps
                                    // ids 3 and 12 but not 1 or 2.
                                    if (dmcff.active.IndexOf("~" + itemx.id + "~") > -1)
                                    {
                                        lstData.Add(itemx);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format source: every Cell record is taken, without the trailing "1"
                        // filter of GetDMKhoangSan, and needs at least five parts.
                        string pathDMConfig = pItem.pathSaveDataFileOld;
                        if (!File.Exists(pathDMConfig))
                            pathDMConfig = pItem.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathDMConfig);

                        XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodes)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] values = Regex.Split(value, "###");
                            itemDm = new HTKKDanhmuc.CatalogItem();
                            itemDm.id = values[0];
                            itemDm.ma = values[1];
                            itemDm.ten = values[2];
                            itemDm.dvt = values[3];
                            itemDm.thuesuat = values[4];
                            lstData.Add(itemDm);
                        }
                    }
                }

                //khắc phục tình trạng trùng tên tạm thời. thay đổi do dm hàng hóa mới bổ sung thuế suất nên trùng
                if (lstData != null && lstData.Count > 0)
                {
                    // Names shared by two or more items get their code appended, so two items
                    // named "A" with codes K1 and K2 become "A( K1 )" and "A( K2 )". The composite
                    // id joins id, code, rate, minimum price and cqtgia with underscores: 7, K1,
                    // 5, 100 and 1 give "7_K1_5_100_1", and a null part adds nothing.
                    foreach (HTKKDanhmuc.CatalogItem itemSL in lstData)
                    {
                        itemDm = itemSL;
                        var ten = itemDm.ten;
                        // An item with a null name makes Equals throw, which ends the whole call
                        // in the catch.
                        List<HTKKDanhmuc.CatalogItem> resultList = lstData.FindAll(obj => obj.ten.Equals(ten));
                        if (resultList != null && resultList.Count > 1)
                        {
                            ten = ten + "( " + itemDm.ma + " )";
                        }
                        string[] strDatas = new string[9] { itemDm.id, "_", itemDm.ma, "_", itemDm.thuesuat, "_", itemDm.giatoithieu, "_", itemDm.cqtgia };
                        string id = string.Concat(strDatas);
                        // The record layout is key, code, display name, unit, rate, then fixed "0"
                        // and "1". CellChange_0 reads the code from index 1.
                        string[] values = new string[7] { id, itemDm.ma, ten, itemDm.dvt, itemDm.thuesuat, "0", "1" };
                        // The item's own id is overwritten with the composite id, so items handed
                        // out by GetItemDm_GetDMKhoangSan carry the composite key.
                        itemSL.id = id;
                        // A repeated composite id keeps the first item; the later one is left out
                        // of both maps and of _dmKSData, although its id was already rewritten.
                        if (dt.ContainsKey(id))
                        {
                            continue;
                        }
                        string cellValueKey = values[2];

                        dt1.Add(id, cellValueKey);
                        dt.Add(id, values);
                        _dmKSData.Add(itemSL);
                    }
                }

                // As in GetDMKhoangSan, the fields change only after every source has been read.
                dicDMKhoangSan = dt;
                dicDMKhoangSanTmp = dt1;
                return dt1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Empty until GetDMKhoangSanNew has built it.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan() { return _dmKSData; }

        /// <summary>
        /// Reads the lowercase value attribute of each Item element and keys it by its 1-based
        /// position as text, so three items give keys "1", "2" and "3". Cached like the other
        /// loaders; an Item without that attribute makes it log and return null.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dt = new Dictionary<string, string> { };

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);

                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                int i = 0;

                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["value"].Value;
                    i++;
                    dt.Add(i.ToString(), value);
                }

                dicDMDonVi = dt;

                return dt;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region "dm ksbvmt tu ke khai"
        /// <summary>
        /// Parses like GetDMKhoangSan but without the trailing "1" filter. It checks and fills the
        /// KhoangSan fields, not the KSBVMT ones, so whichever of the two runs first decides the
        /// map both return, and dicDMKSBVMT keeps its earlier contents.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dt = new Dictionary<string, string[]> { };
                Dictionary<string, string> dt1 = new Dictionary<string, string> { };

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);

                XmlNodeList nodes = doc.GetElementsByTagName("Cell");

                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] values = Regex.Split(value, "###");

                    string cellValue = values[1];
                    string cellValueKey = values[2];

                    dt1.Add(cellValue, cellValueKey);
                    dt.Add(cellValueKey, values);
                }

                dicDMKhoangSan = dt;
                dicDMKhoangSanTmp = dt1;

                return dt1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// BVMT counterpart of GetDMKhoangSanNew. Its records also carry the sub-item code and the
        /// minimum and maximum prices used by Validate_0.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                // Same caching as GetDMKhoangSanNew, but on dicDMKSBVMTTmp, which GetDMKSBVMT does
                // not fill.
                _isDmMoi = true;
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;

                _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
                HTKKDanhmuc.CatalogItem itemDm;
                List<HTKKDanhmuc.CatalogItem> lstData = new List<HTKKDanhmuc.CatalogItem> { };
                Dictionary<string, string[]> dt = new Dictionary<string, string[]> { };
                Dictionary<string, string> dt1 = new Dictionary<string, string> { };

                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (PathDm pItem in pathDms)
                {
                    if (pItem == null)
                        continue;
                    if (pItem.dmNew) {
                        if (HTKKFormater.isNullString(pItem.pathDataDm) || HTKKFormater.isNullString(pItem.pathSaveInt)) {
                            continue;
                        }

                        string pathDMConfig = pItem.pathSaveDataFile;
                        if (!File.Exists(pathDMConfig))
                            pathDMConfig = pItem.pathSaveInt;

                        string strConfigData = File.ReadAllText(pathDMConfig);
                        dmconfig dmconfigs = serializer.Deserialize<dmconfig>(strConfigData);

                        strConfigData = File.ReadAllText(pItem.pathDataDm);
                        danhmuc dminhmucs = serializer.Deserialize<danhmuc>(strConfigData);
                        if (dminhmucs != null && dminhmucs.items.Count > 0 && dmconfigs != null && dmconfigs.dmcfs.Count > 0) {
                            List<HTKKDanhmuc.CatalogItem> list = dminhmucs.items;
                            CatalogConfigEntry dmcff = null;
                            foreach (CatalogConfigEntry dcf in dmconfigs.dmcfs) {
                                if (!HTKKFormater.isNullString(dcf.type) && dcf.type.Equals(dminhmucs.type)) {
                                    dmcff = dcf;
                                    break;
                                }
                            }

                            if (dmcff == null || dmcff.cells == null || dmcff.cells.Count == 0)
                                return null;

                            for (int i = 0; i < list.Count; i++) {
                                HTKKDanhmuc.CatalogItem itemx = list[i];
                                itemDm = list[i];
                                if (HTKKFormater.isNullString(dmcff.active)) {
                                    if (!HTKKFormater.isNullString(itemx.check) && Convert.ToBoolean(itemx.check)) {
                                        lstData.Add(itemx);
                                    }
                                }
                                else {
                                    if (dmcff.active.IndexOf("~" + itemx.id + "~") > -1) {
                                        lstData.Add(itemx);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathDMConfig = pItem.pathSaveDataFileOld;
                        if (!File.Exists(pathDMConfig))
                            pathDMConfig = pItem.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathDMConfig);

                        XmlNodeList nodes = doc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in nodes)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] values = Regex.Split(value, "###");

                            // Unlike GetDMKhoangSanNew, old-format records here must end in "1".
                            if (values[values.Length - 1] == "1")
                            {
                                itemDm = new HTKKDanhmuc.CatalogItem();
                                itemDm.id = values[0];
                                itemDm.ma = values[1];
                                itemDm.ten = values[2];
                                itemDm.dvt = values[3];
                                itemDm.thuesuat = values[4];
                                // The item is built and then dropped, so for namKK "2019" with
                                // kieuKyKK "Y" old-format sources contribute nothing.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                lstData.Add(itemDm);
                            }
                        }
                    }
                }
                //khắc phục tình trạng trùng tên tạm thời. thay đổi do dm hàng hóa mới bổ sung thuế suất nên trùng
                if (lstData != null && lstData.Count > 0)
                {
                    foreach (HTKKDanhmuc.CatalogItem itemSL in lstData)
                    {
                        itemDm = itemSL;
                        var ten = itemDm.ten;
                        List<HTKKDanhmuc.CatalogItem> resultList = lstData.FindAll(obj => obj.ten.Equals(ten));
                        if (resultList != null && resultList.Count > 1)
                        {
                            ten = ten + "( " + itemDm.ma + " )";
                        }
                        string[] strDatas = new string[9] { itemDm.id, "_", itemDm.ma, "_", itemDm.thuesuat, "_", itemDm.giatoithieu, "_", itemDm.cqtgia };
                        string id = string.Concat(strDatas);
                        // Indexes 8 and 9 hold the minimum and maximum price. Validate_0 reads
                        // them only when the record has more than nine entries.
                        string[] values = new string[10] { id, itemDm.ma, ten, itemDm.dvt, itemDm.thuesuat, "0", "1" , itemDm.matieumuc, itemDm.giatoithieu, itemDm.giatoida };
                        itemSL.id = id;
                        // Repeats are checked on dt1 here because dt is keyed by display name, not
                        // by id.
                        if (dt1.ContainsKey(id))
                        {
                            continue;
                        }
                        string cellValueKey = values[2];

                        // dt1 is keyed by the composite id, but dt is keyed by the display name,
                        // which is what CellChange_0 looks up from the cell text.
                        dt1.Add(id, cellValueKey);
                        //khắc phục tạm thời bị trung mảng id ksbvmt. 
                        if (!dt.ContainsKey(cellValueKey))
                        {
                            dt.Add(cellValueKey, values);
                        }
                        _dmBVMTData.Add(itemSL);
                    }
                }
                // The fields change only after every source has been read.
                dicDMKSBVMT = dt;
                dicDMKSBVMTTmp = dt1;
                return dt1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Empty until GetDMKSBVMTNew has built it.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT() { return _dmBVMTData; }
        #endregion
        #region "Set Auto data"

        /// <summary>
        /// ArrayCellId results are indexed as [1] row and [0] column. The three name and code pairs
        /// go to ThayDoiTinhTheoCQT2Cap and CheckTinhTheoCQT in the same order.
        /// </summary>
        int[] cell09c = GeneralFunctions.ArrayCellId("G_46");
        int[] cell09cMa = GeneralFunctions.ArrayCellId("AV_46");
        int[] cell09b = GeneralFunctions.ArrayCellId("G_48");
        int[] cell09bMa = GeneralFunctions.ArrayCellId("AV_48");
        int[] cell09a = GeneralFunctions.ArrayCellId("G_50");
        int[] cell09aMa = GeneralFunctions.ArrayCellId("AV_50");
        /// <summary>
        /// The handlers subtract one from these column numbers before indexing Cells, and
        /// CellChange_0 compares col2 with iCol directly, so both use the same base.
        /// </summary>
        int colMucPhi200 = HTKKFile.ColumnLettersToIndex("AH");
        int col2 = HTKKFile.ColumnLettersToIndex("C");
        int col4 = HTKKFile.ColumnLettersToIndex("L");
        int col2Ma = HTKKFile.ColumnLettersToIndex("AV");
        int colTieuMuc = HTKKFile.ColumnLettersToIndex("AW");

        /// <summary>
        /// Receive TenQuyetToan and MaQuyetToan in AutoBindData_0.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("I_15");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("H_15");

        int colMucGiaToiThieu = HTKKFile.ColumnLettersToIndex("AT"); 
        int colMucGiaToiDa = HTKKFile.ColumnLettersToIndex("AU")   ;
        /// <summary>
        /// Prepares the sheet: resets the second table when the managing authority changed,
        /// switches the authority-dependent cells, then writes settlement and fiscal-year fields.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            int[] cellNgayBDau = GeneralFunctions.ArrayCellId("AS_8");//Từ ngày
            int[] cellNgayKT = GeneralFunctions.ArrayCellId("AT_8");//Đến ngày

            // The stored header for this tax code is compared with TTinChung below and supplies
            // the two authority codes for the display switch.
            HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

            // Rows are reset only when the caller passes a non-empty authority code that differs
            // from the stored one; an empty code leaves them as they are.
            if ((!string.IsNullOrEmpty(TTinChung.maCQTQuanLy)) && (headerInfo.maCQTQuanLy != TTinChung.maCQTQuanLy))
            {
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[1];
                int colDataRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                // All but the first data row are removed, then each remaining cell gets its
                // template default and goes to LockUnLockCol; Cells gets the 1-based template
                // indexes minus one, LockUnLockCol gets them unchanged.
                if (tableInfo.RowsValues.Count > 1)
                    GeneralFunctions.RemoveDataRows(sView, 1, colDataRowStart - 1, tableInfo.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);

                for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                {
                    foreach (HTKKCMCTableCellInfo cellInfo in tableInfo.RowsInfo.Cells)
                    {
                        sView.Cells[colDataRowStart + j - 1, cellInfo.CellTemplate.ColIndex - 1].Value = cellInfo.DefaultValue;
                        GeneralFunctions.LockUnLockCol(sView, colDataRowStart + j, cellInfo.CellTemplate.ColIndex, true, false);
                    }
                }
            }
            //Thay đổi hiển thị tính theo CQT hay tự kê khai
            GeneralFunctions.ThayDoiTinhTheoCQT2Cap(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop, sView
                        , PeriodInfo
                        , cell09c, cell09cMa
                        , cell09b, cell09bMa
                        , cell09a, cell09aMa
                        , null, null, null, true);

            // Settlement fields are written only when a settlement code exists; otherwise those
            // cells keep their contents.
            if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
            {
                sView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                sView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
            }

            // The end date is derived from the start date by GetNgayTaiChinhDen, and both are
            // written as Text.
            if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
            {
                sView.Cells[cellNgayBDau[1], cellNgayBDau[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                sView.Cells[cellNgayKT[1], cellNgayKT[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
            }

        }
        #endregion

        #region cell change
        /// <summary>
        /// Acts only on edits in column C: the trimmed cell text is looked up in one of the two
        /// record maps, the record's part 1 goes to column AV and the code GetMaTieuMucByMaHH
        /// derives from it with "PBVMT" goes to AW. iRow and iCol are 1-based, as the minus one on
        /// Cells shows; errors are logged and rethrown.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                if (iCol == col2)
                {
                    string[] dataDm;

                    bool isDMMoi = false;
                    // IS_DM_MOI equal to "1" selects dicDMKSBVMT; a missing key or any other value
                    // selects dicDMKhoangSan.
                    if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                    {
                        string strCheckDMMoi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                        if(strCheckDMMoi == "1")
                            isDMMoi = true;
                    }

                    if (isDMMoi)
                    {
                        // A cell text that is not a catalogue key, including an empty cell, leaves
                        // the row unchanged.
                        dicDMKSBVMT.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dataDm);
                    }
                    else
                    {
                        dicDMKhoangSan.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dataDm);
                    }
                    

                    // The length check guards the read of part 1; an unmatched text leaves dataDm
                    // null, and AV and AW untouched.
                    if (dataDm != null && dataDm.Length > 2)
                    {
                        sView.Cells[(int)iRow - 1, col2Ma - 1].Value = dataDm[1];
                        string tieumuc = GeneralFunctions.GetMaTieuMucByMaHH(dataDm[1], "PBVMT");
                        sView.Cells[(int)iRow - 1, colTieuMuc - 1].Value = tieumuc;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Validate dữ liệu tờ khai
        /// <summary>
        /// Returns true whenever Validate_0 does not throw. Errors are shown through cell
        /// colours and the tab colour, not through this result.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Recomputes marks on columns C, V and Y for every row of every table on the first sheet,
        /// then sets tab 0's colour from the worst result. Rows sharing the same C text and V and Y
        /// values are marked pink as errors; a Y value outside the KSBVMT price range of the row's
        /// code is marked yellow as a warning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // V and Y are the two numeric columns checked with C; this local col2 hides the
                // field of the same letter.
                int col2 = HTKKFile.ColumnLettersToIndex("C");
                int col22 = HTKKFile.ColumnLettersToIndex("V");
                int col23 = HTKKFile.ColumnLettersToIndex("Y");
                // Column AV is the code column that CellChange_0 fills, so this compares catalogue
                // codes.
                int colTieuMucIndex = HTKKFile.ColumnLettersToIndex("AV");


                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];

                // 0 means no marks, 1 warnings only, 2 errors; once 2 it is never lowered back to
                // 1.
                int hasError = 0;

                // Message texts are read from cells of the sheet itself and attached to the marked
                // cells.
                string strValidateKhoangSan = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string strValidateDp201 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string strValidateGT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));

                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                //Thay đổi hiển thị tính theo CQT hay tự kê khai
                if (GeneralFunctions.CheckTinhTheoCQT(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop, sView
                        , PeriodInfo
                        , cell09c, cell09cMa
                        , cell09b, cell09bMa
                        , cell09a, cell09aMa
                        , null, null, null, true, false))
                    hasError = 2;

                foreach (HTKKCMCTableInfo tableInfo in sheetInfo0.Tables)
                {
                    int colDataRowStart = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Earlier marks are cleared first so that a row corrected since the last
                        // run loses its colour.
                        HTKKFile.RemoveValidate(sView, colDataRowStart + i - 1, col2 - 1, false);
                        HTKKFile.RemoveValidate(sView, colDataRowStart + i - 1, col22 - 1, false);
                        HTKKFile.RemoveValidate(sView, colDataRowStart + i - 1, col23 - 1, false);
                        //Check khai 2 dòng giống nhau
                        string value2 = sView.Cells[colDataRowStart + i - 1, col2 - 1].Text.Trim();
                        double value22 = Convert.ToDouble(sView.Cells[colDataRowStart + i - 1, col22 - 1].Value);
                        double value23 = Convert.ToDouble(sView.Cells[colDataRowStart + i - 1, col23 - 1].Value);

                        List<int> arrCol = new List<int>();
                        arrCol.Add(col2);
                        arrCol.Add(col22);
                        arrCol.Add(col23);

                        List<string> arrValue = new List<string>();
                        arrValue.Add(value2);
                        arrValue.Add(value22.ToString());
                        arrValue.Add(value23.ToString());

                        // Rows are compared on the C text and the formatted numbers: two rows
                        // holding "A", 10 and 2.5 return two indexes, and each of them gets its
                        // own pink marks when its turn comes.
                        List<int> rowIndexs = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tableInfo, arrCol, arrValue);
                        if (rowIndexs.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colDataRowStart + i - 1, col2 - 1, strValidateDp201, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, colDataRowStart + i - 1, col22 - 1, strValidateDp201, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, colDataRowStart + i - 1, col23 - 1, strValidateDp201, 0);
                            hasError = 2;
                        }

                        //Khắc phục tạm thời mất mã ksbvmt
                        string maLoaiKhoangSan = sView.Cells[colDataRowStart + i - 1, colTieuMucIndex - 1].Text.Trim();

                        // A row without a code in AV skips the price check.
                        if (!string.IsNullOrEmpty(maLoaiKhoangSan))
                        {
                            // Only the first record with this code is checked, and only records
                            // with more than nine parts, which GetDMKSBVMTNew builds, carry the
                            // limits.
                            var item = dicDMKSBVMT.Values.FirstOrDefault(x => x[1] == maLoaiKhoangSan);

                            if (item != null && item.Count() > 9)
                            {
                                // Both limits must be positive and the range is inclusive: with
                                // minimum 100 and maximum 500, Y values of 100 and 500 pass while
                                // 50 or 600 are marked yellow.
                                if ( ConvertHelpers.ConvertToDouble(item[8]) > 0 && ConvertHelpers.ConvertToDouble(item[9]) > 0
                                     && (Convert.ToDouble(value23) > ConvertHelpers.ConvertToDouble(item[9])
                                        || Convert.ToDouble(value23) < ConvertHelpers.ConvertToDouble(item[8])))
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sView, colDataRowStart + i - 1, col23 - 1, strValidateGT);
                                    if (hasError != 2)
                                        hasError = 1;
                                }
                            }
                        }
                    }
                }

                // Only tab 0 shows the result; with no marks it is reset to white.
                if (hasError == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (hasError == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
        #region Finish

        /// <summary>
        /// After import, fills the sub-item code of every row from its mineral, since imported rows
        /// do not go through CellChange_0.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                // Only column AW is filled here; column AV is left as imported, unlike in
                // CellChange_0.
                int col = HTKKFile.ColumnLettersToIndex("AW");
                int col2 = HTKKFile.ColumnLettersToIndex("C");

                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                string[] dataDm;
                bool isDMMoi = false;
                for (int i = 0; i < sheetInfo0.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo0.Tables[i];

                    // The minus one is applied here, so row j of a table is Cells row
                    // colDataRowStart + j.
                    int colDataRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        // The IS_DM_MOI check repeats for each row, but once isDMMoi is true it
                        // stays true for every later row and table.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string strCheckDMMoi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (strCheckDMMoi == "1")
                                isDMMoi = true;
                        }
                        if (isDMMoi)
                        {
                            // A blank or unknown name leaves that row's sub-item code as it is;
                            // the rows after it are still filled.
                            dicDMKSBVMT.TryGetValue(sView.Cells[colDataRowStart + j, col2 - 1].Text.Trim(), out dataDm);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(sView.Cells[colDataRowStart + j, col2 - 1].Text.Trim(), out dataDm);
                        }

                        if (dataDm != null && dataDm.Length > 2)
                        {
                            string tieumuc = GeneralFunctions.GetMaTieuMucByMaHH(dataDm[1], "PBVMT");
                            sView.Cells[colDataRowStart + j, col - 1].Value = tieumuc;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so rows after a failure stay unfilled and the caller is
                // not told.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
