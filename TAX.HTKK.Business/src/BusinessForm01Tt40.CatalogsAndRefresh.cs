/*
 * Loads tax catalogues from serialized files and XML, caches each result in instance fields, and
 * recalculates the main sheet when an appendix sheet changes. Each catalogue loader returns an
 * id-to-display-name map for pickers and also stores a richer map keyed by display name that holds
 * the raw fields. Once a cached id map is non-empty, later calls return it without reading files
 * again. The new-format loaders take a list of PathDm entries and merge serialized catalogues with
 * old Cell-based XML ones. Refresh_ and ClearData_ methods set an appendix-present flag cell on
 * sheet 0 and call shared recalculation helpers. The loaders catch exceptions, log them and return
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using HTKKDanhmuc;
using HTKKSerializer;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        #region Init Data

        /// <summary>
        /// Lay danh muc ke khai san phau dac biet ben cnkd01
        /// </summary>
        /// <param name="pathDms"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            // Builds the environmental tax item catalogue from several sources and caches it. The
            // returned map goes from a composite id to a display name. As side results it fills
            // mineralEnvTaxCategories (display name to field array) and _dmBVMTData (the items
            // that were accepted). Any exception, such as a malformed file or a check flag that
            // Convert.ToBoolean cannot parse, is logged and yields null without caching.
            try
            {
                // _isDmMoi is set before the cache check, so it is true after any call, even one
                // answered from the cache.
                _isDmMoi = true;
                // Only a non-empty cache short-circuits; an empty result from an earlier call is
                // rebuilt on every call.
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;
                // _dmBVMTData is reset before the input is validated. A call with no paths
                // therefore leaves it empty even though it returns null.
                _dmBVMTData = new List<CatalogItem>();

                List<CatalogItem> items = new List<CatalogItem>();
                Dictionary<string, string[]> dicDMThueTBVMT = new Dictionary<string, string[]>();
                //dic dm thue cho phep thue 
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                Serializer s = new Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                // Sources are processed in list order. Items from all sources are collected into
                // one list, and a single pass below resolves duplicates across sources.
                foreach (var pathDm in pathDms)
                {
                    #region
                    if (pathDm == null)
                    {
                        continue;
                    }
                    // dmNew selects the serialized format, which is a structure config plus a data
                    // file; otherwise the old Cell-based XML is read.
                    if (pathDm.dmNew)
                    {
                        // Both the data path and the fallback structure path must be set;
                        // otherwise this source is skipped instead of failing.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) ||
                            HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        #region Danh muc moi

                        //Doc cau tao danh muc
                        string pathDmSaveDataFile = pathDm.pathSaveDataFile;
                        // The saved structure file is preferred; when it does not exist, the
                        // initial structure file pathSaveInt is used.
                        if (!File.Exists(pathDmSaveDataFile))
                            pathDmSaveDataFile = pathDm.pathSaveInt;

                        string saveDataFile = File.ReadAllText(pathDmSaveDataFile);
                        dmconfig cautruc = s.Deserialize<dmconfig>(saveDataFile);

                        //Doc danh muc
                        saveDataFile = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc data = s.Deserialize<danhmuc>(saveDataFile);

                        // A source with no items or no structure entries adds nothing, but the
                        // loop continues with the next source.
                        if (data != null && data.items.Count > 0 && cautruc != null && cautruc.dmcfs.Count > 0)
                        {
                            //loc theo dieu kien
                            List<CatalogItem> itemForFindChild = data.items;
                            CatalogConfigEntry dmcf = null;
                            // The first structure entry whose type equals the data's type is used;
                            // any later match is ignored.
                            foreach (var dmcfItem in cautruc.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcfItem.type) && dmcfItem.type.Equals(data.type))
                                {
                                    dmcf = dmcfItem;
                                    break;
                                }
                            }
                            // A missing or cell-less matching entry returns null from the whole
                            // method. This discards the items gathered from earlier sources and
                            // leaves the cache empty.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;
                            for (int i = 0; i < itemForFindChild.Count; i++)
                            {
                                #region
                                CatalogItem detail = itemForFindChild[i];
                                // With no active list, an item is kept when its check flag parses
                                // as true. Convert.ToBoolean accepts "true" in any letter case and
                                // throws on other non-boolean text, which ends the whole call with
                                // null.
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(detail.check) && Convert.ToBoolean(detail.check))
                                    {
                                        items.Add(detail);
                                    }
                                }
                                else
                                {
                                    // With an active list, membership is tested with the id
                                    // wrapped in tildes, e.g. id 7 matches "~3~7~9~" but not
                                    // "~17~". The check flag is not consulted in this branch.
                                    if (dmcf.active.IndexOf("~" + detail.id + "~") > -1)
                                    {
                                        {
                                            items.Add(detail);
                                        }
                                    }
                                }

                                #endregion
                            }

                        }

                        #endregion
                    }
                    else
                    {
                        #region Danh muc da
                        // In the old format the saved data file is preferred, falling back to
                        // pathSaveIntOld. XmlDocument.Load throws if neither file exists, which
                        // ends the call with null.
                        string pathDmSaveDataFile = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathDmSaveDataFile))
                            pathDmSaveDataFile = pathDm.pathSaveIntOld;

                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathDmSaveDataFile);
                        XmlNodeList xmlNodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in xmlNodeList)
                        {
                            // Each Cell's Value holds fields separated by "###". A Cell without a
                            // Value attribute throws and ends the call.
                            string content = xmlNode.Attributes["Value"].Value;
                            string[] code = Regex.Split(content, "###");
                            // Only rows whose last field is "1" are taken. Five fields are then
                            // read, so an active row with fewer fields throws an
                            // IndexOutOfRangeException that the catch turns into null.
                            if (code[code.Length - 1] == "1")
                            {
                                CatalogItem itm = new CatalogItem();
                                itm.id = code[0];
                                itm.ma = code[1];
                                itm.ten = code[2];
                                itm.dvt = code[3];
                                itm.thuesuat = code[4];
                                // Đối với tờ khai năm 2019 sẽ không giữ lại danh mục cũ
                                if (taxYear.Equals("2019")
                                    && periodType.Equals("Y"))
                                {
                                    // The check comes after the item is built, so a yearly 2019
                                    // form drops every old-format item while new-format sources
                                    // still contribute.
                                    continue;
                                }
                                items.Add(itm);
                            }
                        }
                        #endregion
                    }
                    #endregion
                }

                if (items != null && items.Count > 0)
                {
                    string[] content;
                    string id, ten;

                    #region
                    //Tim kiem dac biet tao moi danh muc theo dich vu
                    foreach (var item in items)
                    {
                        // A fresh filter per item holds that item's original name, and FindAll
                        // compares every item against it. A name shared by two or more items gets
                        // the code appended, e.g. two items named "Than" with codes 01 and 02
                        // become "Than( 01 )" and "Than( 02 )". A null name on any item makes the
                        // comparison throw.
                        ItemNameFilter obj = new ItemNameFilter();
                        obj.ten = item.ten;

                        List<CatalogItem> temp = items.FindAll(obj.HasSameNameAlt);
                        if (temp != null && temp.Count > 1)
                        {
                            obj.ten = obj.ten + "( " + item.ma + " )";
                        }
                        // The composite id joins id, code, rate, minimum price and cqtgia with
                        // underscores. string.Concat treats null parts as empty, e.g. 5, A1, 10,
                        // null, X gives "5_A1_10__X".
                        content = new string[] { item.id, "_", item.ma, "_", item.thuesuat, "_", item.giatoithieu, "_", item.cqtgia, };
                        id = string.Concat(content);
                        // Field array layout: id, code, display name, unit, rate, "0", "1",
                        // matieumuc, minimum price, maximum price.
                        content = new string[] { id, item.ma, obj.ten, item.dvt, item.thuesuat, "0", "1", item.matieumuc, item.giatoithieu, item.giatoida };
                        // The item's id is overwritten with the composite id before the duplicate
                        // check, so a skipped item also carries the new id.
                        item.id = id;
                        // An item whose composite id already exists is skipped entirely. It goes
                        // into neither the name map nor _dmBVMTData.
                        if (dicTmp.ContainsKey(id))
                        {
                            continue;
                        }
                        ten = content[2];
                        dicTmp.Add(id, ten);

                        // This map is keyed by display name and the first item wins. Two items
                        // with the same name and the same code but different composite ids both
                        // reach dicTmp and _dmBVMTData, but only the first reaches this map.
                        if (!dicDMThueTBVMT.ContainsKey(ten))
                        {
                            dicDMThueTBVMT.Add(ten, content);
                        }
                        this._dmBVMTData.Add(item);

                    }
                    #endregion

                }

                // Both caches are replaced together, so mineralEnvTaxCategories and dicDMKSBVMTTmp
                // describe the same rebuild.
                mineralEnvTaxCategories = dicDMThueTBVMT;
                dicDMKSBVMTTmp = dicTmp;

                return dicTmp;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the list field itself, not a copy. It holds the items accepted by the latest
        /// rebuild in GetDMKSBVMTNew, and changes made by a caller are seen by later readers.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return this._dmBVMTData;
        }
        /// <summary>
        /// Lay danh muc don vi tinh
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns>ma don vi tinh</returns>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            // Reads each Item element's value attribute into a map keyed by its one-based position
            // as text, e.g. the third Item gets key "3", so keys never collide. The result is
            // cached in dicDMDonVi; any error is logged and returns null.
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList xmlNodeList = doc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // The attribute name here is lowercase "value", unlike the "Value" read by the
                    // other loaders. XML attribute names are case-sensitive, and a missing
                    // attribute throws.
                    string content = xmlNode.Attributes["value"].Value;
                    i++;
                    dicTmp.Add(i.ToString(), content);
                }
                dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            // Reads the same Item/value layout as GetDMDonVi and shares the dicDMDonVi cache. Once
            // either method has filled the cache, both return that map without reading their own
            // file.
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList xmlNodeList = doc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string content = xmlNode.Attributes["value"].Value;
                    i++;
                    dicTmp.Add(i.ToString(), content);
                }
                dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Lay danh muc thue BVMT theo ky ke khai
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile,HTKKPeriodInfo PeriodInfo)
        {
            // Picks the dated environmental tax catalogue that applies to the declaration period,
            // then loads it. Dated files are found by name in the HTKKConfig.INTERFACE_INI folder,
            // but the chosen file is loaded from pathFile. Returns id to name and stores name to
            // field array in envTaxCategories.
            try
            {
                #region Khởi Tạo
                string dateTmp = "";
                List<string> lstDate = new List<string>();
                string folder = HTKKConfig.INTERFACE_INI;//thu muc giao dien
                DirectoryInfo di = new DirectoryInfo(folder);
                if (di.Exists)
                {
                    FileInfo[] files = di.GetFiles();
                    if (files.Length > 0)
                    {
                        //file danh muc mau dc dat trong thu muc giao dien
                        foreach (var file in files)
                        {
                            // Any file whose name contains the prefix contributes the rest of its
                            // name, minus ".xml", as a date suffix. The first two characters are
                            // read as the month and the rest as the year, e.g.
                            // "Catalogue_DM_thue_BVMT_072021.xml" gives "072021", which is July
                            // 2021.
                            if (file.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                lstDate.Add(file.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }

                DateTime checkDateTmp;
                // chooseDate starts at 1 January 1900, so any later suffix date replaces it on the
                // first match.
                DateTime chooseDate = new DateTime(1900, 1, 1);
                int year = HTKKConvert.ObjectToInt(PeriodInfo.Nam);
                int month = HTKKConvert.ObjectToInt(PeriodInfo.Thang);
                #endregion
                // The cache check runs after the folder scan, so the folder is read even when the
                // cached map is returned. The cache ignores PeriodInfo, so a later call for a
                // different period gets the map built for the first period.
                if (dicDMThueBVMTTmp.Count > 0)//dic dm BVMT temp 
                    return dicDMThueBVMTTmp;
                 

                // Any KieuKy other than M, D, Y or Q skips every branch below, and dateTmp keeps
                // its initial value.
                string UrlCatalogueThuebDBMT = "";
                #region Case get file danh muc theo ky ke khai
                //case ky ke khai
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    #region Hinh thuc ke khai Ngay , Thang
                    //chuyen ky ke khai sang datetime de compare
                    DateTime kyKeKhaiDate = new DateTime(year, month, 1);
                    // Monthly and daily periods compare against the last day of the month, e.g.
                    // year 2021 month 9 gives 2021-09-30. A month outside 1..12 makes the DateTime
                    // constructor throw, and the call returns null.
                    kyKeKhaiDate = kyKeKhaiDate.AddMonths(1);
                    kyKeKhaiDate = kyKeKhaiDate.AddDays(-1);

                   
                    //danh muc thay doi nho nhat can lay
                    for (int i = 0; i < lstDate.Count; i++)
                    {
                        // Among suffixes on or before the period end the latest wins, e.g. with
                        // 012020 and 072021 and a September 2021 period, July 2021 is chosen.
                        // Because the comparison uses >=, an equal date replaces the earlier pick.
                        // A suffix shorter than two characters throws.
                        checkDateTmp = new DateTime(HTKKConvert.ObjectToInt(lstDate[i].Substring(2)), HTKKConvert.ObjectToInt(lstDate[i].Substring(0, 2)), 1);

                        if (DateTime.Compare(kyKeKhaiDate, checkDateTmp) >= 0)
                        {
                            if (DateTime.Compare(checkDateTmp, chooseDate) >= 0)
                            {
                                chooseDate = checkDateTmp;
                                //url of danh muc can chon
                                dateTmp = lstDate[i];
                            }
                        }

                    }

                    #endregion
                }
                else if (PeriodInfo.KieuKy == "Y")//NAM
                {
                    #region Hinh thuc ke khai Ngay , Thang
                    //chuyen ky ke khai sang datetime de compare
                    DateTime kyKeKhaiDate = new DateTime(year, 12, 1);
                    // Yearly periods compare against 31 December of the year, e.g. 2021 gives
                    // 2021-12-31.
                    kyKeKhaiDate = kyKeKhaiDate.AddMonths(1);
                    kyKeKhaiDate = kyKeKhaiDate.AddDays(-1);

                    // Only the exact text "2020" takes this path; it uses the suffix "012020"
                    // without consulting the folder scan.
                    if (PeriodInfo.Nam == "2020")
                    {
                        dateTmp = "012020";
                    }
                    else
                    {
                        //danh muc thay doi nho nhat can lay
                        for (int i = 0; i < lstDate.Count; i++)
                        {
                            checkDateTmp = new DateTime(HTKKConvert.ObjectToInt(lstDate[i].Substring(2)), HTKKConvert.ObjectToInt(lstDate[i].Substring(0, 2)), 1);

                            if (DateTime.Compare(kyKeKhaiDate, checkDateTmp) >= 0)
                            {
                                if (DateTime.Compare(checkDateTmp, chooseDate) >= 0)
                                {
                                    chooseDate = checkDateTmp;
                                    //url of danh muc can chon
                                    dateTmp = lstDate[i];
                                }
                            }

                        }
                    }

                    #endregion
                }
                else if (PeriodInfo.KieuKy == "Q")//Quy
                {
                    #region Hinh thuc ke khai Ngay , Thang

                    // Quy must be numeric. The comparison date is three months after the date from
                    // GetNgayDauQuy, minus one day.
                    int quy = HTKKConvert.ObjectToInt(PeriodInfo.Quy);
                    //chuyen ky ke khai sang datetime de compare
                    DateTime kyKeKhaiDate = GeneralFunctions.GetNgayDauQuy(quy, year, 1, 1);
                    kyKeKhaiDate = kyKeKhaiDate.AddMonths(3);
                    kyKeKhaiDate = kyKeKhaiDate.AddDays(-1);

                    //danh muc thay doi nho nhat can lay
                    for (int i = 0; i < lstDate.Count; i++)
                    {
                        checkDateTmp = new DateTime(HTKKConvert.ObjectToInt(lstDate[i].Substring(2)), HTKKConvert.ObjectToInt(lstDate[i].Substring(0, 2)), 1);

                        if (DateTime.Compare(kyKeKhaiDate, checkDateTmp) >= 0)
                        {
                            if (DateTime.Compare(checkDateTmp, chooseDate) >= 0)
                            {
                                chooseDate = checkDateTmp;
                                //url of danh muc can chon
                                dateTmp = lstDate[i];
                            }
                        }

                    }

                    #endregion
                }

                UrlCatalogueThuebDBMT = pathFile + "\\Catalogue_DM_thue_BVMT_" + dateTmp + ".xml";
                #endregion
                 

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicThueBVMTTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                // A missing file returns null without caching, so the next call searches again.
                if (!File.Exists(UrlCatalogueThuebDBMT))
                    return null;
                doc.Load(UrlCatalogueThuebDBMT);
                XmlNodeList xmlNodeList = doc.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string content = xmlNode.Attributes["Value"].Value;
                    // A Value with no "###" yields a single field, so reading code[1] throws and
                    // the call returns null.
                    string[] code = Regex.Split(content, "###");
                    string id = code[0];
                    string ten = code[1];



                    // Field 0 is the id key and field 1 the name. A repeated id or name makes
                    // Dictionary.Add throw, and the whole load returns null.
                    dicThueBVMTTmp.Add(id, ten);
                    dicTmp.Add(code[1], code);
                }
                // envTaxCategories and dicDMThueBVMTTmp are replaced together, and only after the
                // whole file has parsed.
                envTaxCategories = dicTmp;
                dicDMThueBVMTTmp = dicThueBVMTTmp;

                return dicThueBVMTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc nganh nghe kinh doanh
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            // Loads the business-line catalogue from the Cell elements of the file given by
            // pathFile. It returns id to name and keeps name to fields in dicDMNganhNgheKD. A
            // repeated id or name among the kept cells makes Dictionary.Add throw, so the call
            // logs and returns null.
            try
            {
                string UrlCatalogueMNNghe = pathFile;
                if (dicDMNganhNgheKDTmp.Count > 0)
                    return dicDMNganhNgheKDTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKSDBTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                if (!File.Exists(UrlCatalogueMNNghe))
                    return null;
                doc.Load(UrlCatalogueMNNghe);
                XmlNodeList xmlNodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string content = xmlNode.Attributes["Value"].Value;
                    string[] code = Regex.Split(content, "###");

                    // A cell needs at least three fields and a third field of "1", e.g.
                    // "12###Retail###1" is taken and "12###Retail###0" is not.
                    if (code.Length > 2 && code[2] == "1")
                    {
                        string id = code[0];
                        string ten = code[1];
                        dicKSDBTmp.Add(id, ten);
                        dicTmp.Add(code[1], code);
                    }
                }
                dicDMNganhNgheKD = dicTmp;
                dicDMNganhNgheKDTmp = dicKSDBTmp;

                return dicKSDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc nhom nganh nghe kinh doanh
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                // pathFile is a folder here; the fixed file name DM_NHOMNGANHNGHE.xml is appended
                // to it.
                string UrlCatalogueMNNghe = pathFile + "\\DM_NHOMNGANHNGHE.xml";
                if (dicDMNhomNganhNgheKDTmp.Count > 0)
                    return dicDMNhomNganhNgheKDTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKSDBTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                if (!File.Exists(UrlCatalogueMNNghe))
                    return null;
                doc.Load(UrlCatalogueMNNghe);
                XmlNodeList xmlNodeList = doc.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string content = xmlNode.Attributes["Value"].Value;
                    string[] code = Regex.Split(content, "###");
                    // Item elements with at least two fields are kept, giving id to name and name
                    // to fields. A repeated id or name throws and the call returns null.
                    if (code.Length > 1)
                    {
                        string id = code[0];
                        string ten = code[1];
                        dicKSDBTmp.Add(id, ten);
                        dicTmp.Add(code[1], code);
                    }
                }
                dicDMNhomNganhNgheKD = dicTmp;
                dicDMNhomNganhNgheKDTmp = dicKSDBTmp;

                return dicKSDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc Thue tieu thu dac biet theo ky ke khai
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            // Reads special consumption tax rows from the Cell elements of the file at pathFile. A
            // row needs at least five fields; the second field is the id, and the display name is
            // the third field with the fifth shown as a percent. Repeated ids or names are
            // skipped, keeping the first.
            try
            {
                string UrlCatalogueThuebDB = pathFile;
                // This method shares dicDMThueDBTmp with GetDMThueTieuThuDBNew, so whichever fills
                // it first decides what the other returns.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKSDBTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                if (!File.Exists(UrlCatalogueThuebDB))
                    return null;
                doc.Load(UrlCatalogueThuebDB);
                XmlNodeList xmlNodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string content = xmlNode.Attributes["Value"].Value;
                    string[] code = Regex.Split(content, "###");
                    if (code.Length > 4)
                    {
                        string id = code[1];
                        // Both parts are trimmed, e.g. "9###A01### Bia ###lit###65" gives id "A01"
                        // and name "Bia (65%)". There is no space before the percent sign, unlike
                        // the " %)" suffix built by GetDMThueTieuThuDBNew.
                        string ten = code[2].Trim() + " (" + code[4].Trim() + "%)";
                        if (!dicKSDBTmp.ContainsKey(id))
                            dicKSDBTmp.Add(id, ten);
                        if (!dicTmp.ContainsKey(ten))
                            dicTmp.Add(ten, code);
                    }
                }
                dicDMThueDB = dicTmp;
                dicDMThueDBTmp = dicKSDBTmp;

                return dicKSDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc Thue tieu thu dac biet theo ky ke khai
        /// </summary>
        /// <param name="pathDms"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            // Merges special consumption tax items from serialized and old-format sources into a
            // map from item code to display name, with name to field array kept in dicDMThueDB.
            // Every add is guarded, so earlier sources win on a repeated code or name.
            try
            {

                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicKSDBTmp = new Dictionary<string, string>();
                string[] code;
                string id, ten, thuesuat;
                string content;
                Serializer s = new Serializer();

                // Null or empty input returns null before any state is touched.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    #region
                    if (pathDm == null)
                    {
                        continue;
                    }
                    if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) ||
                            HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        #region Danh muc moi

                        //Doc cau tao danh muc
                        string pathDmSaveDataFile = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathDmSaveDataFile))
                            pathDmSaveDataFile = pathDm.pathSaveInt;

                        string saveDataFile = File.ReadAllText(pathDmSaveDataFile);
                        dmconfig cautruc = s.Deserialize<dmconfig>(saveDataFile);

                        //Doc danh muc
                        saveDataFile = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc data = s.Deserialize<danhmuc>(saveDataFile);

                        if (data != null && data.items.Count > 0 && cautruc != null && cautruc.dmcfs.Count > 0)
                        {
                            //loc theo dieu kien
                            List<CatalogItem> itemForFindChild = data.items;
                            CatalogConfigEntry dmcf = null;
                            foreach (var dmcfItem in cautruc.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcfItem.type) && dmcfItem.type.Equals(data.type))
                                {
                                    dmcf = dmcfItem;
                                    break;
                                }
                            }
                            // As in GetDMKSBVMTNew, a missing or cell-less matching entry returns
                            // null from the whole method and discards what earlier sources added.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;
                            for (int i = 0; i < itemForFindChild.Count; i++)
                            {
                                #region
                                CatalogItem detail = itemForFindChild[i];
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    // Convert.ToBoolean accepts "true" and "false" in any letter
                                    // case and throws on other text, which ends the call with
                                    // null.
                                    if (!HTKKFormater.isNullString(detail.check) && Convert.ToBoolean(detail.check))
                                    {
                                        // Field array: id, code, name, unit, rate, "0", "1". The
                                        // code becomes the key, and a non-empty rate is appended
                                        // to the name, e.g. name "Bia" with rate "65" gives "Bia
                                        // (65 %)".
                                        code = new string[] { detail.id, detail.ma, detail.ten, detail.dvt, detail.thuesuat, "0", "1" };
                                        id = code[1];
                                        ten = code[2];
                                        if (!string.IsNullOrEmpty(detail.thuesuat))
                                        {
                                            ten += " (" + detail.thuesuat + " %)";
                                        }
                                        // GetParentDanhMuc receives both maps by reference, with
                                        // the item's parent code and the full item list, before
                                        // the item's own entries are added. If an entry already
                                        // sits under the same key, the guarded adds below keep it
                                        // and drop the item's.
                                        GeneralFunctions.GetParentDanhMuc(ref dicKSDBTmp, ref dicTmp, detail.macha, data.items);
                                        if (!dicKSDBTmp.ContainsKey(id))
                                            dicKSDBTmp.Add(id, ten);
                                        if (!dicTmp.ContainsKey(ten))
                                            dicTmp.Add(ten, code);
                                    }
                                }
                                else
                                {
                                    // Uses the same tilde-wrapped id match as GetDMKSBVMTNew.
                                    if (dmcf.active.IndexOf("~" + detail.id + "~") > -1)
                                    {
                                        // In this branch the flag must be exactly lowercase
                                        // "true"; a null flag skips the item.
                                        if ("true".Equals(detail.check))
                                        {
                                            code = new string[] { detail.id, detail.ma, detail.ten, detail.dvt, detail.thuesuat, "0", "1" };
                                            id = code[1];
                                            ten = code[2];
                                            if (!string.IsNullOrEmpty(detail.thuesuat))
                                            {
                                                ten += " (" + detail.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicKSDBTmp, ref dicTmp, detail.macha, data.items);
                                            if (!dicKSDBTmp.ContainsKey(id))
                                                dicKSDBTmp.Add(id, ten);
                                            if (!dicTmp.ContainsKey(ten))
                                                dicTmp.Add(ten, code);
                                        }
                                    }
                                }

                                #endregion
                            }

                        }

                        #endregion
                    }
                    else
                    {
                        #region Danh muc da
                        string pathDmSaveDataFile = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathDmSaveDataFile))
                            pathDmSaveDataFile = pathDm.pathSaveIntOld;

                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathDmSaveDataFile);
                        XmlNodeList xmlNodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in xmlNodeList)
                        {
                            content = xmlNode.Attributes["Value"].Value;
                            code = Regex.Split(content, "###");
                            // An old row needs at least three fields and a last field of "1". The
                            // fifth field, when present, is the rate, e.g. "1###B02###Ruou###1"
                            // gives id "B02" and name "Ruou" with no rate.
                            if (code.Length > 2)
                            {
                                if (code[code.Length - 1] == "1")
                                {
                                    id = code[1];
                                    ten = code[2].Trim();
                                    thuesuat = code.Length > 4 ? code[4].Trim() : "";
                                    if (!string.IsNullOrEmpty(thuesuat))
                                    {
                                        ten += " (" + thuesuat + " %)";
                                    }
                                    if (!dicKSDBTmp.ContainsKey(id))
                                        dicKSDBTmp.Add(id, ten);
                                    if (!dicTmp.ContainsKey(ten))
                                        dicTmp.Add(ten, code);
                                }
                            }
                        }

                        #endregion
                    }
                    #endregion
                }

                // The caches are replaced even when nothing was found. An empty map does not
                // satisfy the cache check, so the next call reloads.
                dicDMThueDB = dicTmp;
                dicDMThueDBTmp = dicKSDBTmp;

                return dicKSDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }



        #region RefreshData
        /// <summary>
        /// Refresh du lieu ben phu luc 01-1 34
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="actionType">type 1 changeValue - 2 changeCurentValue</param>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            // Recomputes after appendix 01-1 changes, in a fixed order: CheckPhuLuc, then
            // ClearDataCt28DenCt31, then CheckChonPhuLucVaHinhThucKhongThoaMan on sheet 0 with
            // _PeriodInfo. Exceptions from any step are logged, and the steps after the failing
            // one are skipped.
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[1];

                #region Cot A B C D E H M N O - Ben to khai - dong - 34a - 35a - 36a
                CheckPhuLuc(winFpSpread, ToKhaiInfo);

                #endregion

                #region Cot 28 29 30 31 - Ben to khai - dong - 34a - 35a - 36a

                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
                #endregion

                #region check chon phu luc va lim thue
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh du lieu ben phu luc 01-2 35
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="actionType">type 1 changeValue - 2 changeCurentValue</param>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            // For appendix 01-2 only CheckChonPhuLucVaHinhThucKhongThoaMan is rerun on sheet 0;
            // errors are logged, not rethrown.
            try
            {
                #region check chon phu luc va lim thue
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh du lieu ben phu luc 01-3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="actionType">type 1 changeValue - 2 changeCurentValue</param>
        public void Refresh_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                #region
                // cellPhuLuc01_3 holds the column at index 0 and the row at index 1, because Cells
                // takes the row first. The cell gets 1 when sheet info 3 exists and 0 otherwise,
                // and this is written before TinhBenToKhaiCot28Den31_b_d recalculates.
                var textBox = winFpSpread.Sheets[0].Cells[cellPhuLuc01_3[1], cellPhuLuc01_3[0]];
                textBox.Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                #endregion

                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh du lieu ben phu luc 01-4
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="actionType">type 1 changeValue - 2 changeCurentValue</param>
        public void Refresh_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                #region
                // Same flag-then-recalculate pattern as Refresh_3, using sheet info 4 and
                // cellPhuLuc01_4.
                var textBox = winFpSpread.Sheets[0].Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]];
                textBox.Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                #endregion


                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh du lieu ben phu luc 01-5
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="actionType">type 1 changeValue - 2 changeCurentValue</param>
        public void Refresh_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                #region
                // Same pattern, using sheet info 5 and cellPhuLuc01_5.
                var textBox = winFpSpread.Sheets[0].Cells[cellPhuLuc01_5[1], cellPhuLuc01_5[0]];
                textBox.Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
                #endregion

                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///  Du lieu ben phu luc 01-1 34
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Runs the first two steps of Refresh_1, CheckPhuLuc then ClearDataCt28DenCt31,
            // without the final CheckChonPhuLucVaHinhThucKhongThoaMan.
            try
            {
                #region Xoa du lieu tu cot 28 den 31 - Ben to khai - dong - 34a - 35a - 36a
                CheckPhuLuc(winFpSpread, ToKhaiInfo);

                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Du  lieu ben phu luc 01-2 35
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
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
        /// Du lieu ben phu luc 01-3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                #region
                // The flag is recomputed from SheetInfos[3] rather than set to 0, so while sheet
                // info 3 still exists the flag stays at 1; this body matches Refresh_3.
                var textBox = winFpSpread.Sheets[0].Cells[cellPhuLuc01_3[1], cellPhuLuc01_3[0]];
                textBox.Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                #endregion


                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Du lieu ben phu luc 01-4
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                #region
                // Same as ClearData_3, using sheet info 4 and cellPhuLuc01_4.
                var textBox = winFpSpread.Sheets[0].Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]];
                textBox.Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                #endregion


                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Sheet Common Treatments
        /// <summary>
        /// Removing rows through this method keeps sInfo's table and static-cell positions in step
        /// with the sheet. A rowCount of 0 returns before the sheet or the layout is touched.
        /// </summary>
        public static void RemoveDataRows(FarPoint.Win.Spread.SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            if (rowCount == 0) return;
            sView.Rows.Remove(frRow, rowCount);

            // frRow is zero-based while table start rows are one-based, so a table starting after
            // row frRow+1 moves up by rowCount. For example, removing 3 rows at frRow 10 moves a
            // table starting at row 20 to row 17 and leaves one starting at row 11 in place.
            foreach (var tableInfo in sInfo.Tables)
            {
                if (tableInfo.Location.DataLocationTemplateRowStart > frRow + 1)
                {
                    tableInfo.Increment(rowCount * -1);
                }
            }
            // Static cells are shifted by the same negative amount, with frRow given as the
            // starting row.
            sInfo.IncrementStaticCell(frRow, rowCount * -1);
        }
        /// <summary>
        /// Rewrites the STT numbering column for every row in tableInfo.RowsValues, starting at the
        /// one-based template start row and the one-based iColumnSTT. With a CellTableSTT value
        /// such as "2" the rows read "2.1", "2.2" and so on; otherwise "1", "2" and so on. Errors
        /// are logged, not rethrown.
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (tableInfo.CellTableSTT != null)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1);
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Carries one name so that its method can serve as the List.FindAll predicate in
        /// GetDMKSBVMTNew. string.Equals is ordinal and case-sensitive here, so "Than" and "than"
        /// count as different names.
        /// </summary>
        private sealed class ItemNameFilter
        {
            public string ten;

            public bool HasSameNameAlt(CatalogItem obj)
            {
                return obj.ten.Equals(ten);
            }
        }

        /// <summary>
        /// Private converter used for period fields and date suffixes; it delegates to
        /// ConvertHelpers.ConvertToInt with 0 as the second argument.
        /// </summary>
        private static class HTKKConvert
        {
            public static int ObjectToInt(object obj)
            {
                return ConvertHelpers.ConvertToInt(obj, 0);
            }
        }
    }
}
