using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Management;
using System.ServiceProcess;

namespace TAX.HTKK.Utilities.Implement
{
    /// <summary>
    /// Derives from HTKKBase&lt;HTKKTraCuuInfo&gt;, whose ToDataTable GetDataTable relies on. The
    /// class declares no fields of its own: results are built in locals, and the state that
    /// outlives a call lives in the dictionary passed to GetListDataSelect, whose entries that
    /// method changes, and in the static HTKKWinDictionaryDiaDanh tables and the files the helpers
    /// read.
    /// </summary>
    public class HTKKTraCuuImpl : HTKKBase<HTKKTraCuuInfo>
    {
        /// <summary>
        /// Reads one Map element into a new entry. Each of the ten attributes read here, and the
        /// five read from every Validity child, falls back to "" when missing, so the fields it
        /// fills are never null. Example: a Map with ID "01", LoaiTK "M" and a single Validity
        /// whose DataFile is "F1;F2" yields an entry with ID "01", LoaiTK "M" and one window whose
        /// DataFile is "F1".
        /// </summary>
        public HTKKTraCuuInfo GetInfo(XmlNode xmlNode)
        {
            // A null node, or a node kind that has no attribute collection, throws inside this
            // try; the catch then logs it and returns null, the same result a form with an empty
            // data file gets.
            try
            {
                // The object built here becomes the dictionary value. GetListDataSelect later
                // writes to it and hands its Validity list and dicVar to every record it builds
                // from this entry, so this one instance is shared well beyond this method.
                HTKKTraCuuInfo item = new HTKKTraCuuInfo();
                // Attribute lookups by name are case-sensitive, so an attribute spelled "id" or
                // "Id" leaves ID empty. GetListDataSelect calls Substring(0, 2) on the ID for
                // every file it examines, so an entry needs an ID of at least two characters to be
                // usable there.
                item.ID = xmlNode.Attributes["ID"] == null ? "" : xmlNode.Attributes["ID"].Value;
                item.FinanceYear = xmlNode.Attributes["FinanceYear"] == null ? "" : xmlNode.Attributes["FinanceYear"].Value;
                // Year is read here but not carried into the output: GetListDataSelect builds each
                // record's Year from the period it parses out of the file name.
                item.Year = xmlNode.Attributes["Year"] == null ? "" : xmlNode.Attributes["Year"].Value;
                item.Month = xmlNode.Attributes["Month"] == null ? "" : xmlNode.Attributes["Month"].Value;
                item.ThreeMonth = xmlNode.Attributes["ThreeMonth"] == null ? "" : xmlNode.Attributes["ThreeMonth"].Value;
                item.Day = xmlNode.Attributes["Day"] == null ? "" : xmlNode.Attributes["Day"].Value;
                // Caption is the base text of every record caption; GetListDataSelect appends the
                // parsed qualifiers after it.
                item.Caption = xmlNode.Attributes["Caption"] == null ? "" : xmlNode.Attributes["Caption"].Value;
                // On a map entry LoaiTK is the period kind that GetListDataSelect compares with
                // the kind it derives from each file name; its parser handles M, Q, Y, K, D, D_Y
                // and D_D. The records it produces reuse the LoaiTK property for a different
                // value, the C, B or T letter for original, supplement or replacement.
                item.LoaiTK = xmlNode.Attributes["LoaiTK"] == null ? "" : xmlNode.Attributes["LoaiTK"].Value;
                // A Prefix set here is used by GetListDataSelect to strip and filter file-name
                // segments; for D1, Z5 and R5 forms it is overwritten from each file name as that
                // file is processed.
                item.Prefix = xmlNode.Attributes["Prefix"] == null ? "" : xmlNode.Attributes["Prefix"].Value;
                // TkThangQuy, like Month, ThreeMonth, Day and FinanceYear, is only copied into
                // each output record; the parsing code never reads it.
                item.TkThangQuy = xmlNode.Attributes["TkThangQuy"] == null ? "" : xmlNode.Attributes["TkThangQuy"].Value;
                // Validity children are kept in document order, and GetListDataSelect matches them
                // in that order.
                XmlNodeList lstValidity = xmlNode.SelectNodes("Validity");

                // SelectNodes with a bare element name finds direct children only. A Map with no
                // Validity children gives an entry with an empty Validity list, which
                // GetListDataSelect skips, so such a form never lists any file.
                foreach (XmlNode xnValidity in lstValidity)
                {
                    HTKKTraCuuValidity itemValidity = new HTKKTraCuuValidity();
                    // StartDate and EndDate are kept as text; GetListDataSelect copies them into
                    // each record without comparing them to the period parsed from the file name.
                    itemValidity.StartDate = xnValidity.Attributes["StartDate"] == null ? "" : xnValidity.Attributes["StartDate"].Value;
                    itemValidity.EndDate = xnValidity.Attributes["EndDate"] == null ? "" : xnValidity.Attributes["EndDate"].Value;
                    // ThueKhauTru and ThuePhaiNop pass through unchanged to every record built
                    // from this window.
                    itemValidity.ThueKhauTru = xnValidity.Attributes["ThueKhauTru"] == null ? "" : xnValidity.Attributes["ThueKhauTru"].Value;
                    itemValidity.ThuePhaiNop = xnValidity.Attributes["ThuePhaiNop"] == null ? "" : xnValidity.Attributes["ThuePhaiNop"].Value;
                    // When both separators occur, the comma test runs first: "A;B,C" has its comma
                    // at index 3, is split on it, and keeps "A;B".
                    string strDataFile = xnValidity.Attributes["DataFile"] == null ? "" : xnValidity.Attributes["DataFile"].Value;
                    // Only the first entry of a comma- or semicolon-separated DataFile list is
                    // kept. "A,B" gives "A". A separator at position 0 is not treated as a list.
                    if (strDataFile.IndexOf(",") > 0)
                        itemValidity.DataFile = strDataFile.Split(new char[] { ',' })[0];
                    else if (strDataFile.IndexOf(";") > 0)
                        itemValidity.DataFile = strDataFile.Split(new char[] { ';' })[0];
                    else
                        itemValidity.DataFile = strDataFile;
                    // One Validity with an empty DataFile discards the whole form: GetInfo returns
                    // null, so the form is left out of the map.
                    if (HTKKFormater.isNullString(itemValidity.DataFile))
                    {
                        return null;
                    }
                    // Windows are appended in document order; GetListDataSelect visits them in
                    // that order, and a file already claimed through an earlier window is not
                    // listed again under a later one.
                    item.Validity.Add(itemValidity);
                }
                // Reached only when every Validity child, if there were any, had a data file name.
                return item;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, which GetDictDataByMapFileXml treats the
                // same as a form without a data file.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Folds a flat node list into a map from top-level ID to caption, appending each child's
        /// ID to its parent's caption. Example: A (ID "101_6", ParentID "101", Caption "Cap"), then
        /// B (ID "7", PopID "p", ParentID "101_6") and C (ID "8", PopID "p", ParentID "101_6") give
        /// one entry, "101_6" with caption "Cap$7$8". The children's own Caption values are not
        /// stored.
        /// </summary>
        public Dictionary<string, string> GetDicSacThue(XmlNodeList xnList)
        {
            string strCheckNullItem = "";
            try
            {
                Dictionary<string, string> dicXmlReturn = new Dictionary<string, string>();
                // A null list throws on Count and the catch returns null; an empty list skips the
                // loop and returns an empty map.
                if (xnList.Count > 0)
                {
                    // These locals are overwritten for every node, so each node is judged only by
                    // its own attributes and never by values left from the previous one.
                    string ID = "", PopID = "", ParentID = "", Caption = "";
                    string strCap;
                    foreach (XmlNode xn in xnList)
                    {
                        ID = xn.Attributes["ID"] == null ? "" : xn.Attributes["ID"].Value;
                        PopID = xn.Attributes["PopID"] == null ? "" : xn.Attributes["PopID"].Value;
                        ParentID = xn.Attributes["ParentID"] == null ? "" : xn.Attributes["ParentID"].Value;
                        Caption = xn.Attributes["Caption"] == null ? "" : xn.Attributes["Caption"].Value;
                        // strCap starts as this node's own caption; in the child branch below it
                        // is replaced by the parent's stored caption before the child's ID is
                        // appended.
                        strCap = Caption;
                        // strCheckNullItem is set but not used by anything shown.
                        if (ID == "101_6") strCheckNullItem = ID;
                        // Entries without PopID are top-level items, kept only when their ParentID
                        // has no "_". Entries with PopID are children, and their ID is added to
                        // the parent caption as "$<ID>".
                        if (HTKKFormater.isNullString(PopID))
                        {
                            // Dictionary.Add throws on a duplicate ID. The catch then returns null
                            // for the whole list.
                            if (!HTKKFormater.isNullString(ParentID) && ParentID.IndexOf("_") == -1 && !HTKKFormater.isNullString(ID))
                                dicXmlReturn.Add(ID, strCap);
                        }
                        else
                        {
                            // A child needs all three: a PopID, a ParentID containing "_" and a
                            // non-empty ID. A node with PopID whose ParentID lacks "_" is dropped,
                            // as is a node without PopID whose ParentID contains "_".
                            if (!HTKKFormater.isNullString(ParentID) && ParentID.IndexOf("_") > -1 && !HTKKFormater.isNullString(ID))
                            {
                                if (dicXmlReturn.Count > 0)
                                {
                                    // The parent is found by a linear scan over the entries added
                                    // so far, comparing each key with ParentID by ordinal string
                                    // equality, so every child costs one pass over the map.
                                    foreach (KeyValuePair<string, string> kv in dicXmlReturn)
                                    {
                                        string strKey = kv.Key;
                                        strCap = kv.Value;
                                        // The parent must come earlier in the node list. A child
                                        // whose parent comes later is dropped.
                                        if (strKey.Equals(ParentID))
                                        {
                                            // The text appended is a literal "$" followed by the
                                            // child's ID; repeated children keep extending the
                                            // same caption, in the order the children appear in
                                            // the list.
                                            strCap += "$" + ID;
                                            // Removing the key and adding it again moves the entry
                                            // to the end of the enumeration order. The loop breaks
                                            // right after, so the collection is not changed while
                                            // it is being enumerated.
                                            dicXmlReturn.Remove(strKey);
                                            dicXmlReturn.Add(strKey, strCap);
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
                // The map holds only top-level nodes; child nodes appear only as "$<ID>" suffixes
                // inside their parent's caption.
                return dicXmlReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns an empty map when the file is missing, and null on a parse error or a duplicate
        /// ID.
        /// </summary>
        public Dictionary<string, HTKKTraCuuInfo> GetDictDataByMapFileXml(string pathFile)
        {
            try
            {
                // The map is keyed by ID alone, so two Map elements must differ in ID even when
                // they name different data files.
                Dictionary<string, HTKKTraCuuInfo> dicXmlReturn = new Dictionary<string, HTKKTraCuuInfo>();
                // File.Exists returns false for a null or empty path as well as for a missing
                // file, so all three give an empty map rather than null.
                if (System.IO.File.Exists(pathFile))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // HTKKFile.LoadFile supplies the file text and LoadXml parses it in memory; an
                    // XML syntax error throws, and the catch below turns it into null after
                    // logging.
                    xmlDoc.LoadXml(HTKKFile.LoadFile(pathFile));
                    // The XPath is absolute: only Map elements that are direct children of a root
                    // element named Root are read, and element names are case-sensitive.
                    XmlNodeList lstMap = xmlDoc.SelectNodes("/Root/Map");
                    foreach (XmlNode xnMap in lstMap)
                    {
                        // Entries for which GetInfo returns null are simply absent, so a caller
                        // cannot tell a skipped form from one that was never in the file.
                        HTKKTraCuuInfo tk = GetInfo(xnMap);
                        if (tk != null)
                        {
                            // A duplicate ID in /Root/Map makes Add throw, so the whole map is
                            // dropped and null is returned.
                            dicXmlReturn.Add(tk.ID, tk);
                        }
                    }
                }
                // An existing file with no /Root/Map nodes also gives an empty map.
                return dicXmlReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Wraps ToDataTable from HTKKBase so that a conversion error is logged and null is
        /// returned instead of an exception; callers need to check for null.
        /// </summary>
        public DataTable GetDataTable(List<HTKKTraCuuInfo> listDataReturn)
        {
            try
            {
                DataTable dtReturn = ToDataTable(listDataReturn);
                return dtReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// For every saved data file in tabSelect whose name contains a map entry's DataFile, this
        /// parses the rest of the name into period, edition and qualifiers, and builds one record
        /// with a caption.
        /// </summary>
        public List<HTKKTraCuuInfo> GetListDataSelect(DataTable tabSelect, Dictionary<string, HTKKTraCuuInfo> dictData)
        {
            // tabSelect needs a FileName column for the LIKE filter and a PathFile column for the
            // XML reads. Exceptions raised outside the per-file try further down, including those
            // from RevertNameNopTheoTinhCQT and from the early Substring calls on the name, end
            // the whole call after being logged.
            try
            {
                // listReturn receives one record per listed file; dsChecked receives each file
                // name once its period has parsed, across every entry and window of this call.
                List<HTKKTraCuuInfo> listReturn = new List<HTKKTraCuuInfo>();
                List<string> dsChecked = new List<string>();
                // The entries are changed in place while files are parsed: Prefix, LoaiTK for
                // refund forms, TieuMucHachToan, unit, place and office fields. A second call on
                // the same dictionary therefore starts from the values the first call left behind.
                foreach (KeyValuePair<string, HTKKTraCuuInfo> kv in dictData)
                {
                    HTKKTraCuuInfo info = new HTKKTraCuuInfo();
                    // info is the dictionary's own object, not a copy. The per-file assignments
                    // below change the cached map entry.
                    info = kv.Value;
                    // Every ID in the map needs at least two characters: the currency-form test
                    // below calls info.ID.Substring(0, 2) outside the per-file try, so a
                    // one-character ID throws and ends the whole call.
                    List<HTKKTraCuuValidity> lstValidity = info.Validity;
                    if (lstValidity.Count > 0)
                    {
                        // y picks the window; its StartDate, EndDate, DataFile, ThueKhauTru and
                        // ThuePhaiNop go into every record built from a file matched through it.
                        for (int y = 0; y < lstValidity.Count; y++)
                        {
                            // GetInfo has already cut a "," or ";" list down to its first name, so
                            // only that first name is searched for here.
                            string strDataFile = lstValidity[y].DataFile;
                            // A LIKE substring match with quotes doubled. A DataFile that is a
                            // substring of another form's name also matches that form's files, and
                            // dsChecked keeps only the first match.
                            DataRow[] dr = tabSelect.Select("FileName LIKE '%" + (strDataFile ?? "").Replace("'", "''") + "%'");
                            foreach (DataRow ds in dr)
                            {
                                // The first map entry that parses a file claims it. Dictionary
                                // enumeration order therefore decides which entry wins a shared
                                // file.
                                if (!dsChecked.Contains(ds["FileName"].ToString()))
                                {
                                    // All name parsing below works on this bare file name;
                                    // PathFile is used only to open the declaration XML for extra
                                    // fields.
                                    string strFileName = ds["FileName"].ToString();

                                    // Version XML
                                    string version = HTKKFormater.GetVersionXML(ds["FileName"].ToString());

                                    // validate is the matched form name. It is removed as
                                    // "<validate>_" wherever it occurs in the name and becomes the
                                    // record's TenToKhai. The version from GetVersionXML is
                                    // removed as "_<version>.xml", so that text must match the end
                                    // of the name exactly for the strip to work.
                                    string validate = strDataFile;

                                    string id = string.Empty;
                                    // Tu becomes the record's KyTinhThueShow, the displayed
                                    // period, and Den its KyKeKhai; each period branch below fills
                                    // them in its own format.
                                    string Tu = string.Empty;
                                    string Den = string.Empty;
                                    // tuNgay and denNgay are the start and end date texts of the
                                    // period; several branches leave them empty.
                                    string tuNgay = string.Empty;
                                    string denNgay = string.Empty;
                                    string TuThang = string.Empty;
                                    string DenThang = string.Empty;
                                    string year = string.Empty;
                                    // Thang, Quy and Ngay hold the month, quarter and day as text
                                    // taken from the name and are copied unchanged into the
                                    // record.
                                    string Thang = string.Empty;
                                    string Quy = string.Empty;
                                    string Ngay = string.Empty;
                                    string NgayLapKHBS = string.Empty;
                                    // strLan is the number from a "bs<n>_" or "tt<n>_" prefix and
                                    // becomes the record's Lan; some edition paths below overwrite
                                    // it.
                                    string strLan = string.Empty;
                                    string strLanXuatBan = string.Empty;
                                    // strLoaiTK is the C, B or T letter that goes into the
                                    // record's LoaiTK; it is separate from info.LoaiTK, the period
                                    // kind used for matching.
                                    string strLoaiTK = string.Empty;
                                    string strLoaiTKShow = string.Empty;
                                    string strMoTa = string.Empty;
                                    // isXDQT starts empty and receives the bare province or
                                    // tax-office name from RevertNameNopTheoTinhCQT; a label is
                                    // put in front of it just before the record is built.
                                    string isXDQT = "";
                                    // Caption parts are joined in a fixed order: entry caption,
                                    // product text, currency unit, business line, province or
                                    // office, project, edition and description. Example: entry
                                    // caption "Form" and the supplement description " - Bổ sung
                                    // lần thứ 2" give "Form - Bổ sung lần thứ 2".
                                    string caption = "";
                                    string isXD = string.Empty;
                                    string strNganhNghe = string.Empty;
                                    string donViTinh = string.Empty;
                                    string donViTinhTen = string.Empty;
                                    string strTextToDateTime = string.Empty;
                                    bool isAppendString = false;
                                    string strDauKhi = string.Empty;
                                    // datetimepicker only holds the 14-character quarter text once
                                    // its "Q" letters have been removed.
                                    string datetimepicker = string.Empty;
                                    string[] details;

                                    // Xử lý tờ khai bổ sung, thay thế
                                    if (strFileName.IndexOf("bs") == 0)
                                    {
                                        // A name such as "bs2_<form>_..." gives strLan "2". With
                                        // no underscore, begin is -1 and Substring throws outside
                                        // the per-file try, which logs the error and ends the
                                        // whole call.
                                        int begin = strFileName.IndexOf("_");
                                        strLan = strFileName.Substring(0, begin);
                                        strLan = strLan.Replace("bs", "");
                                        strLoaiTK = "B";
                                        strLoaiTKShow = "B";
                                        // For these form IDs a "bs" file is captioned as a
                                        // replacement rather than as a numbered supplement.
                                        if (info.ID == "G4" || info.ID == "N5" || info.ID == "H5" || info.ID == "O7" || info.ID == "P5" || info.ID == "U6") strMoTa = " - Thay thế";
                                        else
                                            strMoTa = " - Bổ sung lần thứ " + strLan;
                                    }
                                    else if (strFileName.IndexOf("tt") == 0)
                                    {
                                        // Same layout as the "bs" case: "tt3_..." gives strLan
                                        // "3", and a name with no underscore throws and ends the
                                        // call.
                                        int begin = strFileName.IndexOf("_");
                                        strLan = strFileName.Substring(0, begin);
                                        strLan = strLan.Replace("tt", "");
                                        strLoaiTK = "T";
                                        strLoaiTKShow = "T";
                                        // This description has no leading " - " separator, unlike
                                        // the supplement wording, so it follows the preceding
                                        // caption text directly.
                                        strMoTa = "Thay thế lần thứ " + strLan;
                                    }
                                    else
                                    {
                                        // A name that starts with neither "bs" nor "tt" counts as
                                        // an original declaration, and strLan stays empty for it.
                                        strLoaiTK = "C";
                                        strLoaiTKShow = "C";
                                    }

                                    // tempDataFile is the working copy that is cut down step by
                                    // step to the bare period text, such as "012016" or "Q32020",
                                    // which both the kind derivation and the period parser read.
                                    string tempDataFile = "";

                                    // These form-ID prefixes carry a currency unit in the file
                                    // name, right after the form name, e.g. "USD_" or "VND_". Only
                                    // the first two characters of info.ID are tested, so "K21"
                                    // matches through "K2".
                                    if ("~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~".IndexOf("~" + info.ID.Substring(0, 2) + "~") > -1)
                                    {
                                        // Strip the form name and the trailing "_<version>.xml" so
                                        // only the variable middle of the file name is left. For
                                        // form "X", version "2.0" and file "X_USD_012016_2.0.xml",
                                        // this leaves "USD_012016".
                                        tempDataFile = strFileName.Replace(validate + "_", "").Replace("_" + version + ".xml", "");
                                        if (strLoaiTK.Equals("B"))
                                        {
                                            // For a supplementary file the "bs<n>_" prefix must
                                            // also go, or Substring(0, 3) below would read "bs1"
                                            // instead of the currency code.
                                            tempDataFile = tempDataFile.Replace("bs" + strLan + "_", "");
                                        }

                                        // This throws if fewer than three characters remain. The
                                        // inner catch only guards the date-parsing block further
                                        // down, so such an exception reaches the outer catch,
                                        // which logs it and rethrows it to the caller.
                                        string strlogic = tempDataFile.Substring(0, 3);
                                        // Only an exact "USD" or "VND" start counts. With any
                                        // other three characters the unit is not read,
                                        // isAppendString stays false, and tempDataFile keeps what
                                        // was built above.
                                        if (strlogic == "USD" || strlogic == "VND")
                                        {
                                            // The unit code and name are read from the declaration
                                            // XML at PathFile, not from the file name; the name
                                            // only decides whether to look.
                                            donViTinh = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_DonVi']");
                                            donViTinhTen = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_DonVi']");

                                            // For W4 the XML keeps the unit under ma_DonViTinh and
                                            // ten_DonViTinh, so those replace the ma_DonVi and
                                            // ten_DonVi values just read.
                                            if (info.ID.Substring(0, 2) == "W4")
                                            {
                                                donViTinh = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                    "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_DonViTinh']");
                                                donViTinhTen = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                    "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_DonViTinh']");
                                            }

                                            // These go onto the shared map entry, so a later file
                                            // of the same entry that has no currency segment still
                                            // carries this unit into its record unless a later
                                            // path sets it again.
                                            info.DonViTinhMa = donViTinh;
                                            info.DonViTinhTen = donViTinhTen;
                                            // Fall back to the code in the file name only when the
                                            // declaration XML has no unit code. The XML value wins
                                            // whenever it is present.
                                            if (String.IsNullOrEmpty(info.DonViTinhMa))
                                            {
                                                if (strlogic == "USD")
                                                {
                                                    info.DonViTinhMa = "USD";
                                                    info.DonViTinhTen = "Đô la Mỹ";
                                                }

                                                if (strlogic == "VND")
                                                {
                                                    info.DonViTinhMa = "VND";
                                                    info.DonViTinhTen = "Đồng Việt Nam";
                                                }

                                                // The locals are synced with the fallback so that
                                                // the caption part built later shows the same unit
                                                // name as the record.
                                                donViTinh = info.DonViTinhMa;
                                                donViTinhTen = info.DonViTinhTen;
                                            }
                                            // Substring(4) drops the three-letter code and its
                                            // underscore: "USD_012016" becomes "012016".
                                            tempDataFile = tempDataFile.Substring(4);
                                            // isAppendString makes sure the unit text is added to
                                            // the caption only for files that actually had a
                                            // currency segment.
                                            isAppendString = true;
                                        }

                                    }
                                    else
                                    {
                                        // Forms without a currency segment drop "_VND" and "_NT"
                                        // anywhere in the name, so the remaining text is only the
                                        // period and qualifiers.
                                        tempDataFile = strFileName.Replace(validate + "_", "").Replace("_" + version + ".xml", "").Replace("_VND", "").Replace("_NT", "");
                                    }

                                    // This must run before the branch and prefix stripping. It
                                    // removes the "TINH<code>_" or "CQTQL<code>_" segment from
                                    // tempDataFile and fills isXDQT with the province or
                                    // tax-office name.
                                    info = RevertNameNopTheoTinhCQT(info, strFileName, ref tempDataFile, ref isXDQT);

                                    // Bỏ qua chi nhánh
                                    if (tempDataFile.Contains("CN"))
                                    {
                                        // Every underscore segment is visited; s.Replace drops all
                                        // "CN" pairs inside it, so "CN12" gives "12" and "CN1CN2"
                                        // gives "12".
                                        foreach (string s in tempDataFile.Split('_'))
                                        {
                                            if (s.Contains("CN"))
                                            {
                                                // If several segments contain "CN", the last one
                                                // wins, and only that one is stripped at line 318.
                                                string ts = s.Replace("CN", "");
                                                // This is written to the shared entry; a later file
                                                // of the same entry without a CN segment keeps this
                                                // value unless one of the form-specific steps below
                                                // sets TieuMucHachToan again.
                                                info.TieuMucHachToan = ts;
                                            }
                                        }
                                        // The removal needs the trailing underscore. A "CN"
                                        // segment at the very end of tempDataFile stays in place
                                        // and breaks the later length checks.
                                        tempDataFile = tempDataFile.Replace("CN" + info.TieuMucHachToan + "_", "");
                                    }


                                    // For these forms the segment just before the last one is the
                                    // prefix. "TT_012016" gives no prefix because there is only
                                    // one split point, while "A_TT_012016" gives "TT".
                                    if (info.ID.Substring(0, 2) == "D1" || info.ID.Substring(0, 2) == "Z5")
                                    {
                                        // Example: "A_B_012016" splits into three parts and the
                                        // Prefix becomes "B". A text with no underscore leaves the
                                        // Prefix as it was, either from the map or from an earlier
                                        // file of this entry.
                                        string[] tmph = tempDataFile.Split('_');
                                        if (tmph != null && tmph.Length > 1)
                                            info.Prefix = tmph[tmph.Length - 2];
                                    }
                                    if (info.ID.Substring(0, 2) == "R5")
                                    {
                                        // R5 follows the same second-to-last rule as D1 and Z5.
                                        string[] tmph = tempDataFile.Split('_');
                                        if (tmph != null && tmph.Length > 1)
                                            info.Prefix = tmph[tmph.Length - 2];
                                    }

                                    // The prefix is removed from tempDataFile only for the listed
                                    // form prefixes. The list at line 517 for temp7 differs: it
                                    // adds 99 and H6 and lacks P6, P1, X7 and Y9.
                                    if (!info.Prefix.Equals(""))
                                    {
                                        if (info.ID.Substring(0, 2) == "71" ||
                                            info.ID.Substring(0, 2) == "D4" ||
                                            info.ID.Substring(0, 2) == "01" ||
                                            info.ID.Substring(0, 2) == "D1" ||
                                            info.ID.Substring(0, 2) == "02" ||
                                            info.ID.Substring(0, 2) == "A4" ||
                                            info.ID.Substring(0, 2) == "D2" ||
                                            info.ID.Substring(0, 2) == "E8" ||
                                            info.ID.Substring(0, 2) == "I5" ||
                                            info.ID.Substring(0, 2) == "P6" ||
                                            info.ID.Substring(0, 2) == "P1" ||
                                            info.ID.Substring(0, 2) == "R5" ||
                                            info.ID.Substring(0, 2) == "X7" ||
                                            info.ID.Substring(0, 2) == "Y9" ||
                                            info.ID.Substring(0, 2) == "Z3" ||
                                            info.ID.Substring(0, 2) == "Z5")
                                            tempDataFile = tempDataFile.Replace(info.Prefix + "_", ""); // Bỏ phần TT hoặc NĐ đi
                                    }

                                    string numberInvoiceNumber = "";
                                    // The same XML fields are read again further down into
                                    // MaHSDuAnDT. This early read exists only so the number can be
                                    // cut out of the file name while handling MADADT.
                                    if (info.ID.Substring(0, 2) == "02" ||
                                        info.ID.Substring(0, 2) == "A4" || info.ID.Substring(0, 2) == "99")
                                        numberInvoiceNumber = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maHoSoKhaiDuAnDauTu']");
                                    else if (info.ID.Substring(0, 2) == "D2")
                                        numberInvoiceNumber = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct01a']");
                                    else if (info.ID.Substring(0, 2) == "P6" ||
                                        info.ID.Substring(0, 2) == "P1" ||
                                        info.ID.Substring(0, 2) == "X7" ||
                                        info.ID.Substring(0, 2) == "Y9")
                                        numberInvoiceNumber = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/soChungTu']");
                                    else if ("~O1~O2~O3~O4~O5~".IndexOf("~" + info.ID + "~") > -1)
                                        numberInvoiceNumber = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maSoThue']");

                                    // Xử lý tên file Mã đầu tư
                                    if (info.Prefix.Equals("MADADT"))
                                    {
                                        if (info.ID.Substring(0, 2) == "A4" || info.ID.Substring(0, 2) == "99")
                                        {
                                            string[] sb = tempDataFile.Split('_');
                                            // With exactly three segments, the first one is the
                                            // project code and is dropped: "MA_L1_012016" becomes
                                            // "L1_012016". Any other count leaves the text as it
                                            // is.
                                            if (sb.Length == 3)
                                            {
                                                tempDataFile = sb[1] + "_" + sb[2];
                                            }
                                        }
                                        else if (info.ID.Substring(0, 2) == "P6" || info.ID.Substring(0, 2) == "P1" ||
                                                 info.ID.Substring(0, 2) == "X7" || info.ID.Substring(0, 2) == "Y9")
                                        {
                                            // An empty XML value leaves tempDataFile as it is.
                                            // Example: the number "123" turns "X_123_012016" into
                                            // "X_012016".
                                            if (!numberInvoiceNumber.Equals(""))
                                            {
                                                // For P6, P1, X7 and Y9 the document number sits
                                                // between two underscores. Replacing "_num_" with
                                                // "_" keeps the segments around it separated.
                                                tempDataFile = tempDataFile.Replace("_" + numberInvoiceNumber + "_", "_");
                                            }
                                        }
                                        else
                                        {
                                            string[] sb = tempDataFile.Split('_');
                                            // With two or three segments, the first segment and
                                            // its underscore are removed. Replace removes every
                                            // occurrence of that text, not only the leading one.
                                            if (sb.Length == 2 || sb.Length == 3)
                                            {
                                                // Example: "MA_012016" has two segments and becomes
                                                // "012016"; a text with four or more segments is
                                                // left as it is for the later steps.
                                                tempDataFile = tempDataFile.Replace(sb[0] + "_", "");
                                            }
                                            // Xử lý mã số thuế = đơn vị ủy quyền.
                                            if (!numberInvoiceNumber.Equals(""))
                                            {
                                                // The tax code embedded in the name, read from the
                                                // XML above, is removed together with its trailing
                                                // underscore.
                                                tempDataFile = tempDataFile.Replace(numberInvoiceNumber + "_", "");
                                            }
                                        }
                                    }

                                    // strlogic1 is the period kind derived from the name. The file
                                    // is parsed only when it equals info.LoaiTK, and it is stored
                                    // as the record's KieuKy after some period paths have changed
                                    // it.
                                    string strlogic1 = "";

                                    // The "bs<n>_" marker is stripped again here because the
                                    // non-currency branch at line 302 did not remove it.
                                    if (strLoaiTK.Equals("B"))
                                        tempDataFile = tempDataFile.Replace("bs" + strLan + "_", "");

                                    // The prefix, MADADT, NN, U1 and similar steps below read
                                    // temp7 by fixed segment positions, while tempDataFile is what
                                    // the period parser finally reads; several of those steps copy
                                    // one temp7 segment into tempDataFile.
                                    string temp7 = "";
                                    // temp7 is a second view of the name. It keeps the
                                    // "_<version>.xml" tail and every qualifier segment, and the
                                    // per-form blocks below split it by "_" with fixed indexes.
                                    temp7 = strFileName.Replace(validate + "_", "").Replace("bs" + strLan + "_", "");
                                    // Xử lý tờ khai có đơn vị tính
                                    if ("~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~".IndexOf("~" + info.ID.Substring(0, 2) + "~") > -1)
                                    {
                                        // This throws when temp7 is shorter than three characters.
                                        // The outer catch logs the exception and rethrows it to
                                        // the caller.
                                        if (temp7.Substring(0, 3) == "USD" || temp7.Substring(0, 3) == "VND")
                                        {
                                            // Example: "USD_012016_<ver>.xml" becomes
                                            // "012016_<ver>.xml"; the version tail stays on temp7.
                                            temp7 = temp7.Substring(4);
                                        }
                                    }

                                    // A replacement file ("tt<n>_") rebuilds temp7 from the full
                                    // name. This discards the currency stripping done just above.
                                    if (strLoaiTK.Equals("T"))
                                    {
                                        // strLan here comes from the "tt<n>" prefix, so "tt2_" is
                                        // what is removed from both views of the name.
                                        tempDataFile = tempDataFile.Replace("tt" + strLan + "_", "");
                                        temp7 = strFileName.Replace(validate + "_", "").Replace("tt" + strLan + "_", "");
                                    }

                                    // Only forms whose menu entry has NopTheoTinhCQT take out the
                                    // province or tax-office segment from temp7. tempDataFile was
                                    // already cleaned by RevertNameNopTheoTinhCQT.
                                    if (!string.IsNullOrEmpty(info.NopTheoTinhCQT))
                                    {
                                        // strCheck rebuilds the "TINH<code>" or "CQTQL<code>"
                                        // segment from the codes RevertNameNopTheoTinhCQT copied
                                        // out of the file name, so it matches the text still
                                        // present in temp7.
                                        string strCheck = "";
                                        if (strFileName.Contains("TINH"))
                                        {
                                            if (!string.IsNullOrEmpty(info.maTinh))
                                                strCheck = "TINH" + info.maTinh;
                                        }
                                        // When the name contains both markers, the CQTQL segment
                                        // overrides the TINH one, because it is checked second.
                                        if (strFileName.Contains("CQTQL"))
                                        {
                                            if (!string.IsNullOrEmpty(info.maCQTQuanLy))
                                                strCheck = "CQTQL" + info.maCQTQuanLy;
                                        }
                                        // An empty strCheck, which occurs when the needed code on
                                        // info is empty, leaves temp7 unchanged.
                                        if (!string.IsNullOrEmpty(strCheck))
                                            temp7 = temp7.Replace(strCheck + "_", "");
                                    }

                                    // For T6 and U2 the branch segment is removed from temp7 as
                                    // well, using the code the CN step stored on the entry.
                                    if (info.ID.Substring(0, 2) == "T6" || info.ID.Substring(0, 2) == "U2")
                                    {
                                        temp7 = temp7.Replace("CN" + info.TieuMucHachToan + "_", "");
                                    }

                                    if (info.ID.Substring(0, 2) == "Y5")
                                    {
                                        temp7 = temp7.Replace("CN" + info.TieuMucHachToan + "_", "");
                                        // The Y5 layout after stripping is
                                        // "<ddMMyyyy>_<period>_...". yc[0] is the contract date
                                        // and yc[1] becomes the period text. For yc[0] =
                                        // "15032020" the date reads "15/03/2020".
                                        string[] yc = temp7.Split('_');
                                        // Example: "15032020_01032020_<ver>.xml" gives
                                        // tempDataFile "01032020" for the daily parser, and the
                                        // description gains " - Ngày hợp đồng 15/03/2020".
                                        tempDataFile = yc[1];
                                        // The ddMMyyyy text is used as given: there is no length
                                        // check, so a short first segment throws.
                                        tuNgay = yc[0].Substring(0, 2) + "/" + yc[0].Substring(2, 2) + "/" + yc[0].Substring(4);
                                        // TieuMucHachToan "1" picks the first party wording. Every
                                        // other value, including an empty one, picks the second.
                                        strMoTa += (" - " + (info.TieuMucHachToan == "1" ? "Bên nhận chuyển nhượng vốn" : "Bên doanh nghiệp có vốn được chuyển nhượng"));
                                        strMoTa += (" - Ngày hợp đồng " + yc[0].Substring(0, 2) + "/" + yc[0].Substring(2, 2) + "/" + yc[0].Substring(4));
                                    }

                                    if (info.ID.Substring(0, 2) == "U1")
                                    {
                                        string[] yc = temp7.Split('_');
                                        // The U1 layout is "NN<code>_L<n>_<period>_...".
                                        // Convert.ToInt32 throws on a non-numeric "L" segment, and
                                        // fewer than three segments throws on yc[2].
                                        info.TieuMucHachToan = yc[0].Replace("NN", "");
                                        info.ToChucCNDNVonChuyenNhuong = Convert.ToInt32(yc[1].Replace("L", ""));
                                        // The two leading segments are removed from temp7 so the
                                        // period is first, which the first-segment digit check at
                                        // line 556 requires.
                                        temp7 = temp7.Replace(yc[0] + "_" + yc[1] + "_", "");
                                        // Example: "NN1_L2_012016_<ver>.xml" gives TieuMucHachToan
                                        // "1", ToChucCNDNVonChuyenNhuong 2 and tempDataFile
                                        // "012016".
                                        tempDataFile = yc[2];
                                        // TieuMucHachToan "1" decides first; otherwise L1 gives
                                        // the real-estate auction wording and any other L number
                                        // gives the other-assets wording.
                                        strMoTa +=
                                            (" - " +
                                             (info.TieuMucHachToan == "1"
                                                  ? "Hoạt động chuyển nhượng bất động sản"
                                                  : info.ToChucCNDNVonChuyenNhuong == 1
                                                        ? "Bán đấu giá - Bất động sản"
                                                        : "Bán đấu giá - Tài sản khác"));
                                    }
                                    if (info.ID.Substring(0, 2) == "Y3")
                                    {
                                        // Y3 uses the same "NN<code>_L<n>_<period>" layout as U1.
                                        // Here TieuMucHachToan "2" selects the other-assets
                                        // wording before ToChucCNDNVonChuyenNhuong is looked at.
                                        string[] yc = temp7.Split('_');
                                        info.TieuMucHachToan = yc[0].Replace("NN", "");
                                        info.ToChucCNDNVonChuyenNhuong = Convert.ToInt32(yc[1].Replace("L", ""));
                                        temp7 = temp7.Replace(yc[0] + "_" + yc[1] + "_", "");
                                        tempDataFile = yc[2];
                                        // TieuMucHachToan "2" decides first; otherwise L1 and any
                                        // other L number choose between the two real-estate
                                        // wordings.
                                        strMoTa +=
                                            (" - " +
                                             (info.TieuMucHachToan == "2"
                                                  ? "Tài sản khác"
                                                  : info.ToChucCNDNVonChuyenNhuong == 1
                                                        ? "Bất động sản - Tổ chức áp dụng phương pháp tỷ lệ trên doanh thu theo quy định của pháp luật về thuế TNDN có hoạt động chuyển nhượng bất động sản"
                                                        : "Bất động sản - Cơ quan, tổ chức bán hoặc bán đấu giá bất động sản, tài sản khác là tài sản bảo đảm thi hành án, xử lý nợ"));
                                    }

                                    // String.Contains on a "~"-separated list also matches across
                                    // separators. A prefix like "7~" cannot occur, but any two
                                    // characters that appear next to each other in the list, such
                                    // as "N7", match.
                                    if (validate.Contains("NN") && "N7~M1~M2~C6~C7~T5~H4~O1~O2~O3~O4~O5~O6~Q4~P7~U1~U8~X5~E9~R9~Y3~Y4~Z1~W1~W4~S5~Z3~S9~S1~S6~W3~".Contains(info.ID.Substring(0, 2)))
                                    {
                                        // The business-line catalogue is consulted only when the
                                        // form name itself is found in it. Otherwise the "NN"
                                        // segment is left in the name.
                                        string nganhnghe = GetCatalogueDMNNKDItem(validate);
                                        if (!string.IsNullOrEmpty(nganhnghe))
                                        {
                                            string[] yc = temp7.Split('_');
                                            // Example: temp7 "NN05_012016_<ver>.xml" gives
                                            // TieuMucHachToan "05", tempDataFile "012016" and
                                            // temp7 "012016_<ver>.xml".
                                            info.TieuMucHachToan = yc[0].Replace("NN", "");
                                            temp7 = temp7.Replace(yc[0] + "_", "");
                                            tempDataFile = yc[1];
                                            // Catalogue values are "###"-separated. The lookup key
                                            // is "<form>###<code>", and the third field (index 2)
                                            // is the display name added to the caption.
                                            string nn = GetCatalogueDMNNKDItem(validate + "###" + info.TieuMucHachToan);
                                            // The search is by substring, so the code "05" can
                                            // also hit a catalogue value for a longer code such as
                                            // "051" when that value comes earlier in the file.
                                            if (!string.IsNullOrEmpty(nn))
                                            {
                                                string[] nns = nn.Split(new string[] { "###" }, StringSplitOptions.None);
                                                if (nns.Length > 2)
                                                {
                                                    info.NganhNgheKD = nns[2];
                                                    // This is appended to strMoTa with no " - "
                                                    // separator, unlike the Z3 path at line 977.
                                                    strMoTa += nns[2];
                                                }
                                            }
                                        }
                                    }

                                    if (!info.Prefix.Equals(""))
                                    {
                                        if (info.ID.Substring(0, 2) == "71" ||
                                            info.ID.Substring(0, 2) == "D4" ||
                                            info.ID.Substring(0, 2) == "01" ||
                                            info.ID.Substring(0, 2) == "D1" ||
                                            info.ID.Substring(0, 2) == "R5" ||
                                            info.ID.Substring(0, 2) == "02" ||
                                            info.ID.Substring(0, 2) == "A4" || info.ID.Substring(0, 2) == "99" ||
                                            info.ID.Substring(0, 2) == "H6" ||
                                            info.ID.Substring(0, 2) == "D2" ||
                                            info.ID.Substring(0, 2) == "E8" ||
                                            info.ID.Substring(0, 2) == "I5" ||
                                            info.ID.Substring(0, 2) == "Z5")
                                            temp7 = temp7.Replace(info.Prefix + "_", ""); // Bỏ phần TT hoặc NĐ đi
                                    }

                                    if (info.Prefix.Equals("MADADT"))
                                    {
                                        if (info.ID.Substring(0, 2) == "A4" || info.ID.Substring(0, 2) == "99" || info.ID.Substring(0, 2) == "H6")
                                        {
                                            string[] sb1 = temp7.Split('_');
                                            if (sb1.Length == 4)
                                            {
                                                // For A4, 99 and H6 with four segments, the leading
                                                // project code is dropped and three segments are
                                                // kept: "MA_L1_012016_2.0.xml" becomes
                                                // "L1_012016_2.0.xml".
                                                temp7 = sb1[1] + "_" + sb1[2] + "_" + sb1[3];
                                            }
                                        }
                                        else
                                        {
                                            string[] sb1 = temp7.Split('_');
                                            if (sb1.Length == 2 || sb1.Length == 3)
                                            {
                                                // This builds temp7 from tempDataFile, not from
                                                // temp7, so the version tail and any other
                                                // temp7-only segments are dropped here.
                                                temp7 = tempDataFile.Replace(sb1[0] + "_", "");
                                            }
                                        }
                                    }

                                    // Forms 99, H6, N7 and Z3 are exempt from the leading-digit
                                    // filter below. Their period text starts with a letter code or
                                    // with the digits it needs.
                                    if ((info.ID.Substring(0, 2) == "99" || info.ID.Substring(0, 2) == "H6" || info.ID == "N7" || info.ID == "Z3")) { }
                                    else
                                    {
                                        // Bỏ chuỗi kỳ đầu tiên _2016Q4_ hay _201604_
                                        if (!temp7.StartsWith("DT") && !temp7.StartsWith("L") &&
                                            !temp7.StartsWith("KTN") && !temp7.StartsWith("CD") &&
                                            !temp7.StartsWith("KDDT") && !temp7.StartsWith("KDCD") &&
                                            !temp7.StartsWith("KDKTN") &&
                                            !temp7.StartsWith("Q") && !temp7.StartsWith("K") &&
                                            (temp7.Length > 2 && ConvertHelpers.ConvertToInt(temp7.Substring(0, 2)) == 0))
                                            continue;
                                    }

                                    // IndexOf on a ";"-list matches substrings of the whole list,
                                    // so an ID such as "6" or "0" also matches. A hit means a form
                                    // without a period: the year becomes the current year at line
                                    // 996.
                                    if ("66;67;09;10;60;61;G2;".IndexOf(info.ID) > -1)
                                    {
                                        // These fixed forms have no period part in the name:
                                        // tempDataFile is cleared, the kind is fixed at "Y", and
                                        // the whole per-form block below is skipped. Only an entry
                                        // whose LoaiTK is "Y" lists the file, and it is listed
                                        // under the current year.
                                        tempDataFile = "";
                                        strlogic1 = "Y";
                                    }
                                    else
                                    {
                                        // IDs longer than two characters are reduced to their
                                        // two-character prefix. For IDs of one or two characters
                                        // the whole ID is used, so "9" would not match "~98~".
                                        if ("~98~92~08~40~42~44~M8~M9~K2~K3~J9~J8~J7~E2~E3~E4~E5~E6~E7~E9~D7~D8~D9~R9~R6~S1~S2~S3~S4~S5~S6~W3~S9~".IndexOf("~" + ((info.ID != null && info.ID.Length > 2) ? info.ID.Substring(0, 2) : info.ID) + "~") > -1)
                                        {
                                            // Lấy tên dầu khí
                                            string[] sTenDauKhi = tempDataFile.Split('_');
                                            // Split on a string always yields at least one
                                            // element, so sTenDauKhi[0] exists; it is the leading
                                            // segment of the remaining period text.
                                            if (sTenDauKhi != null && sTenDauKhi.Length > 0)
                                            {
                                                // Tài nguyên
                                                if (sTenDauKhi[0].Equals("DT"))
                                                {
                                                    // The product codes map to TieuMucHachToan "1" to
                                                    // "6" in the order DT, KTN, CD, KDDT, KDKTN, KDCD;
                                                    // the caption text is set only for entries that have
                                                    // no Prefix.
                                                    info.TieuMucHachToan = "1";
                                                    if (info.Prefix.Equals("")) strDauKhi = " - Dầu thô ";
                                                }
                                                else if (sTenDauKhi[0].Equals("KTN"))
                                                {
                                                    info.TieuMucHachToan = "2";
                                                    if (info.Prefix.Equals("")) strDauKhi = " - Khí thiên nhiên ";
                                                }
                                                else if (sTenDauKhi[0].Equals("CD"))
                                                {
                                                    info.TieuMucHachToan = "3";
                                                    if (info.Prefix.Equals("")) strDauKhi = " - Condensate ";
                                                }
                                                else if (sTenDauKhi[0].Equals("KDDT"))
                                                {
                                                    info.TieuMucHachToan = "4";
                                                    if (info.Prefix.Equals("")) strDauKhi = " - Kết dư dầu ";
                                                }
                                                else if (sTenDauKhi[0].Equals("KDKTN"))
                                                {
                                                    info.TieuMucHachToan = "5";
                                                    if (info.Prefix.Equals("")) strDauKhi = " - Kết dư khí ";
                                                }
                                                else if (sTenDauKhi[0].Equals("KDCD"))
                                                {
                                                    info.TieuMucHachToan = "6";
                                                    if (info.Prefix.Equals("")) strDauKhi = " - Kết dư Condensate ";
                                                }
                                            }

                                            // These are the same six product codes, each with its
                                            // underscore, used for stripping when no Prefix is
                                            // configured.
                                            string[] DK = new string[] { "DT_", "KTN_", "CD_", "KDDT_", "KDKTN_", "KDCD_" };
                                            string[] stringDauKhi = tempDataFile.Split('_');
                                            // With a prefix configured, only files whose first
                                            // segment equals that prefix are kept, so each map
                                            // entry claims only its own product files.
                                            if (!info.Prefix.Equals(stringDauKhi[0]) && !info.Prefix.Equals("")) continue;

                                            if (!info.Prefix.Equals(""))
                                            {
                                                // Chuyển nhượng dầu khí
                                                if (info.ID.Substring(0, 2) == "R6")
                                                {
                                                    string[] yc = temp7.Split('_');
                                                    // The R6 layout in temp7 is
                                                    // "<prefix>_LHD<n>_<period>". n = 1 gives the first
                                                    // contract wording and any other number gives the
                                                    // second. A non-numeric n throws.
                                                    info.ToChucCNDNVonChuyenNhuong = Convert.ToInt32(yc[1].Replace("LHD", ""));
                                                    temp7 = temp7.Replace(yc[0] + "_" + yc[1] + "_", "");
                                                    // Example: temp7 "DT_LHD1_012016_<ver>.xml" gives
                                                    // ToChucCNDNVonChuyenNhuong 1, the PSC wording and
                                                    // tempDataFile "012016".
                                                    tempDataFile = yc[2];

                                                    strDauKhi +=
                                                        (" - " +
                                                         (info.ToChucCNDNVonChuyenNhuong == 1
                                                              ? "Hợp đồng dầu khí (PSC)"
                                                              : "Hiệp đinh liên chính phủ (MISAREN)"));

                                                }
                                                else
                                                    tempDataFile = tempDataFile.Replace(info.Prefix + "_", ""); // Bỏ phần TT, KDDT hoặc KDKTN hoặc KDCD đi

                                            }
                                            else
                                            {
                                                // Without a prefix, every product code and its
                                                // underscore is removed. Replace works anywhere in
                                                // the text, not only at the start.
                                                for (int k = 0; k < DK.Length; k++)
                                                {
                                                    // Example: "CD_012016" becomes "012016". The codes
                                                    // are tried in array order, each one applied over
                                                    // the whole text.
                                                    tempDataFile = tempDataFile.Replace(DK[k], "");
                                                }
                                            }
                                        }

                                        if (info.ID.Substring(0, 2).Equals("D1") || info.ID.Substring(0, 2) == "Z5")
                                        {
                                            // The commune cells depend on the form: each prefix
                                            // below reads its own path, and a form not listed
                                            // keeps the maXa and tenXa already on the shared
                                            // entry.
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/DiaChiHDSXKDKhacTinhNDTSC/ct11a_phuongXa_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/DiaChiHDSXKDKhacTinhNDTSC/ct11a_phuongXa_ten']");
                                        }
                                        if (info.ID.Substring(0, 2).Equals("D4") || info.ID.Substring(0, 2) == "Z3")
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11a_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11a_ten']");
                                        }
                                        // Q9 reads short top-level cell paths and also fills
                                        // maTinh and tenTinh, replacing whatever the province step
                                        // put on the entry.
                                        if (info.ID.Substring(0, 2).Equals("Q9"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='maxapl2']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='tenxapl2']");
                                            info.maTinh = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='matinhpl2']");
                                            info.tenTinh = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='tentinhpl2']");
                                        }
                                        if (info.ID.Substring(0, 2).Equals("D5") || info.ID.Substring(0, 2).Equals("Z4"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct09a_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct09a_ten']");
                                        }
                                        // H2 and H4 read the same CT09 commune cells.
                                        if (info.ID.Substring(0, 2).Equals("H2"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT09/ct09a_phuongXa_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT09/ct09a_phuongXa_ten']");
                                        }
                                        if (info.ID.Substring(0, 2).Equals("H4"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT09/ct09a_phuongXa_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT09/ct09a_phuongXa_ten']");
                                        }
                                        if (info.ID.Substring(0, 2).Equals("G9"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/DiaChiHDSXKD/ct11b_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/DiaChiHDSXKD/ct11b_ten']");
                                        }
                                        if (info.ID.Substring(0, 2).Equals("T8") || info.ID.Substring(0, 2).Equals("R5"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/DiaChiHDSXKDKhacTinhNDTSC/ct11a_phuongXa_ma']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/DiaChiHDSXKDKhacTinhNDTSC/ct11a_phuongXa_ten']");
                                        }
                                        if (info.ID.Substring(0, 2).Equals("99"))
                                        {
                                            info.maXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                               "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maXa']");
                                            info.tenXa = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/tenXa']");
                                            // For 99 the refund type is stored too: its name in
                                            // NganhNgheKD and its code in TieuMucHachToan.
                                            info.NganhNgheKD = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/tenLoaiHoan']");
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                 "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maLoaiHoan']");
                                        }

                                        // IDs are compared exactly here, so "791" and "K11" are
                                        // listed on their own rather than found through a prefix.
                                        if (info.ID == "03" || info.ID == "79" || info.ID == "791" || info.ID == "K8" || info.ID == "K1" || info.ID == "K11")
                                        {
                                            // The XML value replaces any code taken from a CN
                                            // segment or a product code, and NganhNgheKD is
                                            // cleared.
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                    "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tieuMucHachToan']");
                                            info.NganhNgheKD = "";
                                        }

                                        if (info.ID.Substring(0, 2) == "T8" || info.ID.Substring(0, 2) == "R5")
                                        {
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                  "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_NganhNghe']");
                                            info.NganhNgheKD = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_NganhNghe']");
                                        }
                                        if (info.ID.Substring(0, 2) == "01" || info.ID.Substring(0, 2) == "I5")
                                        {
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                  "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_NganhNghe']");
                                            info.NganhNgheKD = "";
                                        }

                                        if (info.ID.Substring(0, 2) == "E8")
                                        {
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                  "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/apDung_ma']");
                                            info.NganhNgheKD = "";
                                        }

                                        if (info.ID.Substring(0, 2) == "D1" || info.ID.Substring(0, 2) == "Z5")
                                        {
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_NganhNghe']");
                                            // For D1 and Z5 the business-line name goes only into
                                            // the caption, through strNganhNghe, and NganhNgheKD
                                            // is cleared.
                                            strNganhNghe = " - " + HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_NganhNghe']");
                                            info.NganhNgheKD = "";
                                        }
                                        // R5 also matches the T8/R5 block above. This block runs
                                        // later and overwrites TieuMucHachToan, and it adds the
                                        // name to NganhNgheKD.
                                        if (info.ID.Substring(0, 2) == "R5")
                                        {
                                            info.TieuMucHachToan = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_NganhNghe']");
                                            strNganhNghe = " - " + HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_NganhNghe']");
                                            info.NganhNgheKD = strNganhNghe;
                                        }

                                        // These reads fill MaHSDuAnDT, which decides the project
                                        // or document part of the caption; a form not listed keeps
                                        // whatever value the entry already holds.
                                        if (info.ID.Substring(0, 2) == "02")
                                            info.MaHSDuAnDT = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maHoSoKhaiDuAnDauTu']");
                                        if (info.ID.Substring(0, 2) == "D2")
                                            info.MaHSDuAnDT = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct01a']");
                                        if (info.ID.Substring(0, 2) == "P6" ||
                                            info.ID.Substring(0, 2) == "P1" ||
                                            info.ID.Substring(0, 2) == "X7" ||
                                            info.ID.Substring(0, 2) == "Y9")
                                            info.MaHSDuAnDT = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/soChungTu']");
                                        if (info.ID.Substring(0, 2) == "A4" || info.ID.Substring(0, 2) == "99")
                                            info.MaHSDuAnDT = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maHoSoKhaiDuAnDauTu']");
                                        if ("~O1~O2~O3~O4~O5~".IndexOf("~" + info.ID + "~") > -1)
                                            info.MaHSDuAnDT = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                   "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maSoThue']");
                                        // For 71 the hoatDongThuHo flag decides ThuHo, which is
                                        // written to the shared entry and copied into the record.
                                        if (info.ID.Substring(0, 2) == "71")
                                        {
                                            string strValue = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/hoatDongThuHo']");
                                            // Any text other than "true" (any case), including an
                                            // empty value, clears ThuHo.
                                            if (strValue.ToUpper().Equals("TRUE"))
                                            {
                                                info.ThuHo = "TH";
                                            }
                                            else
                                            {
                                                info.ThuHo = "";
                                            }
                                        }

                                        // D4 reads the same kind of flag from khaiRiengThuHo in
                                        // the header.
                                        if (info.ID.Substring(0, 2) == "D4")
                                        {
                                            string strValue = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/khaiRiengThuHo']");
                                            if (strValue.ToUpper().Equals("TRUE"))
                                            {
                                                info.ThuHo = "TH";
                                            }
                                            else
                                            {
                                                info.ThuHo = "";
                                            }
                                        }
                                        if (info.ID == "47" || info.ID == "K7")
                                        {
                                            // Forms 47 and K7 accept only files that contain
                                            // "_CTDC", and 471 and K71 accept only files that
                                            // contain "_LNDC". The same data file can therefore
                                            // serve both entries without double-listing.
                                            if (strFileName.IndexOf("_CTDC") == -1) continue;
                                            // dicVar is shared by reference with the map entry.
                                            // The last file processed sets the "A2_CTDC" flag that
                                            // every record from this entry then sees.
                                            HTKKFile.AddOrUpdateDicStr(info.dicVar, "A2_CTDC", "True");
                                            // Example: "012016_CTDC" becomes "012016".
                                            tempDataFile = tempDataFile.Replace("_CTDC", "").Replace("_LNDC", "");
                                        }
                                        // 471 and K71 mirror 47 and K7: they take only names
                                        // containing "_LNDC".
                                        if (info.ID == "471" || info.ID == "K71")
                                        {
                                            if (strFileName.IndexOf("_LNDC") == -1) continue;
                                            // The flag is set to "False" here, overwriting any
                                            // "True" the CTDC branch stored in the same shared
                                            // dictionary.
                                            HTKKFile.AddOrUpdateDicStr(info.dicVar, "A2_CTDC", "False");
                                            tempDataFile = tempDataFile.Replace("_CTDC", "").Replace("_LNDC", "");
                                        }

                                        if (info.ID == "L9" ||
                                            info.ID == "I1" ||
                                            info.ID == "I2")
                                        {
                                            string[] s = temp7.Split('_');
                                            // With exactly three segments, the first one is
                                            // "L<n>": "L2_012016_2.0.xml" gives edition "2" and
                                            // temp7 becomes "012016_2.0.xml".
                                            if (s.Length == 3)
                                            {
                                                temp7 = s[1] + "_" + s[2];
                                                // tempDataFile loses the same "L<n>_" segment,
                                                // leaving the middle segment as its period text.
                                                tempDataFile = tempDataFile.Replace(s[0] + "_", "");
                                                strLanXuatBan = s[0].Replace("L", "");
                                                caption = (" - lần " + strLanXuatBan);
                                                info.LanXuatBan = s[0].Replace("L", "");
                                            }
                                        }

                                        if (info.ID.Substring(0, 2) == "M4" || info.ID.Substring(0, 2) == "G3")
                                        {
                                            string[] s = temp7.Split('_');
                                            if (s.Length == 3)
                                            {
                                                temp7 = s[1] + "_" + s[2];
                                                tempDataFile = tempDataFile.Replace(s[0] + "_", "");
                                                strLanXuatBan = s[0].Replace("L", "");
                                                caption = (" - lần " + strLanXuatBan);
                                                info.LanXuatBan = s[0].Replace("L", "");
                                                // M4 and G3 also copy the edition into the entry's
                                                // Lan property.
                                                info.Lan = info.LanXuatBan;
                                            }
                                        }

                                        // String.Contains on "U8~" also matches "8~" and "~"-free
                                        // parts, such as a two-character ID "U8" or "8~". Only
                                        // "U8" captions say "File số".
                                        if ("U8~".Contains(info.ID.Substring(0, 2)))
                                        {
                                            string[] s = temp7.Split('_');
                                            if (s.Length == 3)
                                            {
                                                temp7 = s[1] + "_" + s[2];
                                                tempDataFile = tempDataFile.Replace(s[0] + "_", "");
                                                strLanXuatBan = s[0].Replace("L", "");
                                                caption = ((info.ID.Substring(0, 2) == "U8" ? " - File số " : " - lần ") + strLanXuatBan);
                                                info.LanXuatBan = s[0].Replace("L", "");
                                            }
                                        }


                                        if (info.ID.Substring(0, 2) == "99" || info.ID.Substring(0, 2) == "H6")
                                        {
                                            // Tax-refund period kinds are coded by the leading
                                            // pair: TT=1 (month/month), QQ=2 (quarter/quarter),
                                            // TQ=3, QT=4. The pair decides LoaiTK, so the file
                                            // matches only a map entry of the same kind.
                                            if (tempDataFile.IndexOf("TT") == 0)
                                            {
                                                // Replace removes every "TT" in the text, not only
                                                // the leading pair.
                                                tempDataFile = tempDataFile.Replace("TT", "");
                                                // KieuKyHoanThue stays on the shared entry, goes
                                                // into the record, and tells the period parser how
                                                // to word the 13-character ranges.
                                                info.KieuKyHoanThue = "1";
                                                // Writing info.LoaiTK changes the map entry itself,
                                                // so for these four codes the kind check below
                                                // always passes. A refund name with none of them
                                                // leaves strlogic1 empty and is listed only if the
                                                // entry's LoaiTK is empty too.
                                                info.LoaiTK = "M";
                                                strlogic1 = "M";
                                            }

                                            if (tempDataFile.IndexOf("QQ") == 0)
                                            {
                                                tempDataFile = tempDataFile.Replace("QQ", "");
                                                info.KieuKyHoanThue = "2";
                                                info.LoaiTK = "Q";
                                                strlogic1 = "Q";
                                            }

                                            if (tempDataFile.IndexOf("TQ") == 0)
                                            {
                                                tempDataFile = tempDataFile.Replace("TQ", "");
                                                info.KieuKyHoanThue = "3";
                                                info.LoaiTK = "Q";
                                                strlogic1 = "Q";
                                            }

                                            if (tempDataFile.IndexOf("QT") == 0)
                                            {
                                                tempDataFile = tempDataFile.Replace("QT", "");
                                                info.KieuKyHoanThue = "4";
                                                info.LoaiTK = "M";
                                                strlogic1 = "M";
                                            }
                                        }

                                        if (info.ID.Substring(0, 2) == "R9" || info.ID.Substring(0, 2) == "S1" || info.ID.Substring(0, 2) == "S6" || info.ID.Substring(0, 2) == "W3")
                                        {
                                            // For these forms the period text is "L<n>_<period>".
                                            // Without an underscore LanXuatBan keeps its previous
                                            // value, and the caption still shows it.
                                            string[] s = tempDataFile.Split('_');
                                            if (s.Length >= 2)
                                            {
                                                tempDataFile = s[1];
                                                info.LanXuatBan = s[0].Replace("L", "");
                                            }
                                            caption = " - lần " + info.LanXuatBan;
                                        }

                                        // Refund forms 99 and H6 skip kind derivation here,
                                        // because their kind was set from the TT, QQ, TQ or QT
                                        // code above.
                                        if (info.ID.Substring(0, 2) == "99" || info.ID.Substring(0, 2) == "H6")
                                        {

                                        }
                                        else
                                        {
                                            if (info.ID.Substring(0, 2) == "Z3")
                                            {
                                                // Z3 qualifiers are removed in a fixed order: "TH_",
                                                // then "HD<code>_", then "BDS_" or "TSK_", then the
                                                // prefix. This leaves only the period for
                                                // GetKieuKyByLengh.
                                                if (strFileName.Contains("_TH"))
                                                {
                                                    // ThuHo follows "_TH" anywhere in the full name,
                                                    // while only the text "TH_" is removed from
                                                    // tempDataFile.
                                                    info.ThuHo = "TH";
                                                    tempDataFile = tempDataFile.Replace("TH_", "");
                                                }
                                                else
                                                    info.ThuHo = "";

                                                if (strFileName.Contains("_HD"))
                                                {
                                                    string[] yc = tempDataFile.Split('_');
                                                    foreach (string item in yc)
                                                    {
                                                        string res = item;
                                                        if (res.StartsWith("HD"))
                                                        {
                                                            // Only the first segment starting with "HD" is used:
                                                            // "HD12" gives TieuMucHachToan "12" and is removed
                                                            // together with its underscore.
                                                            info.TieuMucHachToan = res.Replace("HD", "");
                                                            tempDataFile = tempDataFile.Replace(res + "_", "");
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                    info.TieuMucHachToan = "";

                                                if (tempDataFile.Contains("BDS_"))
                                                {
                                                    // 1 marks the BDS code and 2 the TSK code; the
                                                    // description picks its wording from this number
                                                    // just below.
                                                    info.ToChucCNDNVonChuyenNhuong = 1;
                                                    tempDataFile = tempDataFile.Replace("BDS_", "");
                                                }
                                                else if (tempDataFile.Contains("TSK_"))
                                                {
                                                    info.ToChucCNDNVonChuyenNhuong = 2;
                                                    tempDataFile = tempDataFile.Replace("TSK_", "");
                                                }

                                                // Example with Prefix "P": "TH_HD12_BDS_P_012016"
                                                // ends as "012016" once TH_, HD12_, BDS_ and P_ are
                                                // gone.
                                                if (!info.Prefix.Equals(""))
                                                {
                                                    tempDataFile = tempDataFile.Replace(info.Prefix + "_", "");
                                                }

                                                if (info.ToChucCNDNVonChuyenNhuong == 1)
                                                {
                                                    strMoTa += " - Bất động sản";
                                                }
                                                else if (info.ToChucCNDNVonChuyenNhuong == 2)
                                                {
                                                    strMoTa += " - Tài sản khác";
                                                }

                                                // Mã ngành nghề KD
                                                if (!string.IsNullOrEmpty(info.TieuMucHachToan))
                                                {
                                                    // The business-line lookup runs only when an HD code
                                                    // was found.
                                                    string nn = GetCatalogueDMNNKDItem(validate + "###" + info.TieuMucHachToan);
                                                    if (!string.IsNullOrEmpty(nn))
                                                    {
                                                        string[] nns = nn.Split(new string[] { "###" }, StringSplitOptions.None);
                                                        if (nns.Length > 2)
                                                        {
                                                            info.NganhNgheKD = nns[2];
                                                            strMoTa += " - Hoạt động: " + nns[2];
                                                        }
                                                    }
                                                }
                                            }

                                            // The period kind is worked out from the shape of the
                                            // remaining text. It must equal the map entry's LoaiTK
                                            // at line 988, or the file is left for another entry.
                                            strlogic1 = HTKKFormater.GetKieuKyByLengh(tempDataFile, info.ID);
                                            // P7 is forced to "D" whatever GetKieuKyByLengh
                                            // returned. When its text is not one of the 8, 11 or
                                            // 17-character daily layouts, its date is read from
                                            // the XML during parsing.
                                            if (info.ID == "P7") strlogic1 = "D";
                                        }
                                    }

                                    // Files of the wrong period kind are not added to dsChecked,
                                    // so a later map entry can still claim them.
                                    if (info.LoaiTK == strlogic1)
                                    {
                                        // Any parsing error from here on skips only this file,
                                        // with a log entry, and the loop goes on to the next one.
                                        try
                                        {
                                            // A fresh list for each file, handed to the record as
                                            // ListDateNumber.
                                            List<int> lstDateNumber = new List<int>();
                                            //Year
                                            if ("66;67;09;10;60;61;G2;".IndexOf(info.ID) > -1)
                                            {
                                                // The year is the current system year when the call
                                                // runs, and no date numbers are added, so these
                                                // records carry an empty ListDateNumber.
                                                year = System.DateTime.Now.ToString("yyyy");
                                            }
                                            else if (info.LoaiTK.Equals("M"))
                                            {
                                                // Monthly text "MMyyyy": "022020" gives Thang "02",
                                                // year "2020", tuNgay "01/02/2020" and denNgay
                                                // "29/02/2020", because DaysInMonth accounts for
                                                // leap years.
                                                if (tempDataFile.Length == 6)
                                                {
                                                    // toDateMMYYYY formats the month for display, and Tu
                                                    // and Den both hold that text.
                                                    Tu = HTKKFormater.toDateMMYYYY(tempDataFile, false);
                                                    Den = Tu;
                                                    // Each period adds its begin and end date numbers to
                                                    // ListDateNumber, which carries the period bounds
                                                    // into the record. Monthly and yearly single periods
                                                    // add only the begin number.
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tempDataFile));
                                                    Thang = tempDataFile.Substring(0, 2);
                                                    year = tempDataFile.Substring(2, 4);
                                                    tuNgay = "01/" + Thang + "/" + year;
                                                    // DaysInMonth throws for a month outside 1 to 12 or
                                                    // a year outside 1 to 9999; the inner catch logs the
                                                    // file name and skips that file.
                                                    denNgay = System.DateTime.DaysInMonth(
                                                        ConvertHelpers.ConvertToInt(year),
                                                        ConvertHelpers.ConvertToInt(Thang)) + "/" + Thang + "/" + year;
                                                }
                                                else if (tempDataFile.Length == 13)
                                                {
                                                    if (tempDataFile.IndexOf("_") > -1)
                                                    {
                                                        details = tempDataFile.Split('_');

                                                        // Hoàn thuế GTGT
                                                        if (info.ID == "99" || info.ID == "H6")
                                                        {
                                                            if (info.KieuKyHoanThue == "1")
                                                            {
                                                                // Kind 1 is month to month, so both parts are
                                                                // "MMyyyy" and both are worded as months.
                                                                Tu = "Tháng " + HTKKFormater.toDateMMYYYY(details[0], false) + " - Tháng " + HTKKFormater.toDateMMYYYY(details[1], false);
                                                            }
                                                            else
                                                            {
                                                                // For refund kinds other than 1, the first part has
                                                                // the quarter shape "Q<n><yyyy>", so index 1 is the
                                                                // quarter and indexes 2-5 are the year.
                                                                Tu = "Quý " + details[0].Substring(1, 1) + "/" + details[0].Substring(2, 4) + " - Tháng " + HTKKFormater.toDateMMYYYY(details[1], false);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Other monthly ranges show the two months joined by
                                                            // " - ".
                                                            Tu = HTKKFormater.toDateMMYYYY(details[0], false) + " - " + HTKKFormater.toDateMMYYYY(details[1], false);
                                                        }

                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[0]));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(details[1]));
                                                        // Substring(2, 4) finds the year in either a
                                                        // "MMyyyy" or a "Q<n><yyyy>" first part, since both
                                                        // put it at index 2.
                                                        year = details[0].Substring(2, 4);
                                                        TuThang = HTKKFormater.toDateMMYYYY(details[0], false);
                                                        // TuThang and DenThang hold the two months formatted
                                                        // for display; which one becomes Den depends on the
                                                        // form below.
                                                        DenThang = HTKKFormater.toDateMMYYYY(details[1], false);

                                                        // Refund forms are listed under the end of the range
                                                        // and all others under its start.
                                                        if (info.ID.Substring(0, 2) == "99" || info.ID.Substring(0, 2) == "H6")
                                                            Den = DenThang;
                                                        else
                                                            Den = TuThang;
                                                    }
                                                }
                                                else
                                                    continue;
                                            }
                                            else if (info.LoaiTK.Equals("D"))
                                            {
                                                // Daily text "ddMMyyyy": "15032020" gives Ngay "15",
                                                // Thang "03" and year "2020".
                                                if (tempDataFile.Length == 8)
                                                {
                                                    Tu = HTKKFormater.toDateDDMMYYYY(tempDataFile, false);
                                                    Den = Tu;
                                                    // Y5 keeps the contract date taken from the file
                                                    // name at line 457 as tuNgay.
                                                    if (info.ID.Substring(0, 2) != "Y5")
                                                    {
                                                        tuNgay = Tu;
                                                    }
                                                    denNgay = Tu;
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tempDataFile));
                                                    Ngay = tempDataFile.Substring(0, 2);
                                                    Thang = tempDataFile.Substring(2, 2);
                                                    year = tempDataFile.Substring(4, 4);
                                                }
                                                else if (tempDataFile.Length == 17)
                                                {
                                                    if (tempDataFile.IndexOf("_") > 0)
                                                    {
                                                        // For 631 and L11 the first part is the year and the
                                                        // third part the date of the new establishment. The
                                                        // record's kind becomes "Y" although the entry is
                                                        // daily.
                                                        if (info.ID == "631" || info.ID == "L11")
                                                        {
                                                            details = tempDataFile.Split('_');
                                                            Tu = details[0];
                                                            Den = Tu;
                                                            // Ngay receives the third part as formatted by
                                                            // FormatStringToDate, and both date numbers are
                                                            // taken from that one date.
                                                            Ngay = HTKKFormater.FormatStringToDate(details[2]);
                                                            lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[2]));
                                                            lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(details[2]));
                                                            year = details[0];
                                                            caption = " - Cơ sở mới ";
                                                            strlogic1 = "Y";
                                                            if (info.ID == "L11")
                                                            {
                                                                caption = " - Ngày phát sinh: " + Ngay;
                                                                // L11 also stores the flag and the date in the
                                                                // shared dicVar, so every record of this entry sees
                                                                // the values of the last such file parsed.
                                                                HTKKFile.AddOrUpdateDicStr(info.dicVar, "CoSoMoiThanhLap", "true");
                                                                HTKKFile.AddOrUpdateDicStr(info.dicVar, "NgayThanhLap", Ngay);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            details = tempDataFile.Split('_');
                                                            // The year is taken only when the first date has at
                                                            // least eight digits. Otherwise Tu, Den and year
                                                            // stay empty.
                                                            if (details[0].Replace("/", "").Length >= 8)
                                                            {
                                                                year = details[0].Replace("/", "").Substring(4, 4);
                                                                Tu = year;
                                                                Den = Tu;
                                                            }
                                                            // tuNgay and denNgay are formatted from the two
                                                            // parts even when the year test above fails.
                                                            tuNgay = HTKKFormater.toDateDDMMYYYY(details[0], false);
                                                            denNgay = HTKKFormater.toDateDDMMYYYY(details[1], false);
                                                            lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[0]));
                                                            lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(details[1]));
                                                            // As on the 631 path, this daily range is stored
                                                            // with kind "Y".
                                                            strlogic1 = "Y";
                                                        }
                                                    }
                                                }
                                                else if (tempDataFile.Length == 11)
                                                {
                                                    if (tempDataFile.IndexOf("_") > 0)
                                                    {
                                                        // The 11-character layout is "L<n>_ddMMyyyy":
                                                        // "L2_15032020" gives edition "2", and Tu, tuNgay
                                                        // and denNgay "15/03/2020".
                                                        details = tempDataFile.Split('_');
                                                        if (details[1].Replace("/", "").Length >= 8)
                                                        {
                                                            Tu = details[1].Substring(0, 2) + "/" + details[1].Substring(2, 2) + "/" + details[1].Substring(4, 4);
                                                            Den = Tu;
                                                            Ngay = details[1].Substring(0, 2);
                                                            Thang = details[1].Substring(2, 2);
                                                            year = details[1].Substring(4, 4);
                                                            tuNgay = Tu;
                                                            denNgay = Tu;
                                                        }

                                                        if (details[0].Length > 1)
                                                        {
                                                            // Replace drops every "L", so "L12" gives edition
                                                            // "12"; a bare "L" fails the length test and sets no
                                                            // edition.
                                                            strLanXuatBan = details[0].Replace("L", "");
                                                            caption = (" - lần " + strLanXuatBan);
                                                            info.LanXuatBan = strLanXuatBan;
                                                            if (info.ID.Substring(0, 2) == "P1" ||
                                                                info.ID.Substring(0, 2) == "P6" ||
                                                                info.ID.Substring(0, 2) == "X7" ||
                                                                info.ID.Substring(0, 2).Equals("Y9"))
                                                            {
                                                                // For P1, P6, X7 and Y9 the edition also becomes the
                                                                // record's Lan, replacing any number taken from a
                                                                // "bs" prefix.
                                                                strLan = strLanXuatBan;
                                                            }
                                                        }

                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[1]));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(details[1]));
                                                    }
                                                }
                                                else if (info.ID == "P7")
                                                {
                                                    // lấy ngày lập tờ khai từ XML
                                                    tempDataFile = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                        "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayLapTKhai']");
                                                    // P7 reaches this branch for any other length: the
                                                    // date comes from ngayLapTKhai in the XML, and its
                                                    // slashes are removed so it reads as ddMMyyyy. A
                                                    // value shorter than eight characters throws, and
                                                    // the inner catch skips the file.
                                                    tempDataFile = tempDataFile.Replace("/", "");

                                                    // Tu, Den, tuNgay and denNgay all hold the same
                                                    // formatted date.
                                                    Tu = HTKKFormater.toDateDDMMYYYY(tempDataFile, false);
                                                    Den = Tu;
                                                    tuNgay = Tu;
                                                    denNgay = Tu;
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tempDataFile));
                                                    Ngay = tempDataFile.Substring(0, 2);
                                                    Thang = tempDataFile.Substring(2, 2);
                                                    year = tempDataFile.Substring(4, 4);
                                                }
                                                else
                                                    continue;
                                            }
                                            else if (info.LoaiTK.Equals("Y"))
                                            {
                                                // Yearly text "yyyy". Only form 46 also gets the
                                                // calendar-year bounds 01/01 to 31/12.
                                                if (tempDataFile.Length == 4)
                                                {
                                                    // Example: "2020" gives Tu, Den and year "2020", and
                                                    // adds one date number.
                                                    Tu = tempDataFile;
                                                    Den = Tu;
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tempDataFile));
                                                    year = tempDataFile;
                                                    if (info.ID == "46")
                                                    {
                                                        tuNgay = "01/01/" + year;
                                                        denNgay = "31/12/" + year;
                                                    }
                                                }
                                                else if (tempDataFile.Length == 18)
                                                {
                                                    if (tempDataFile.IndexOf("_") > 0)
                                                    {
                                                        details = tempDataFile.Split('_');
                                                        // The 18-character layout is "yyyy_MMyyyy_MMyyyy":
                                                        // "2020_012020_122020" gives Den and year "2020",
                                                        // TuThang "01/2020" and DenThang "12/2020".
                                                        Tu = HTKKFormater.toDateMMYYYY(details[1], false) + " - " + HTKKFormater.toDateMMYYYY(details[2], false);
                                                        Den = details[0];
                                                        TuThang = details[1].Substring(0, 2) + "/" + details[1].Substring(2, 4);
                                                        DenThang = details[2].Substring(0, 2) + "/" + details[2].Substring(2, 4);
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[1]));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(details[2]));
                                                        year = details[0];
                                                    }
                                                    else
                                                        continue;
                                                }
                                                else if (tempDataFile.Length == 7)
                                                {
                                                    Tu = tempDataFile;
                                                    // The 7-character yearly layout is "L<n>_yyyy":
                                                    // "L2_2020" gives Tu, Den and year "2020" and strLan
                                                    // "2", which is read from index 1 of the first part.
                                                    // A text whose first underscore is missing or sits
                                                    // at index 0 is skipped.
                                                    if (tempDataFile.IndexOf("_") < 1)
                                                        continue;
                                                    Tu = tempDataFile.Split('_')[1];
                                                    Den = Tu;
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tempDataFile.Split('_')[1]));
                                                    year = tempDataFile.Split('_')[1];
                                                    if (tempDataFile.Split('_')[0].Length > 1)
                                                    {
                                                        strLan = tempDataFile.Split('_')[0].Substring(1, 1);
                                                        caption = (" - lần " + strLan);
                                                    }
                                                }
                                                else if (tempDataFile.Length == 9)
                                                {
                                                    // A 9-character yearly text is "yyyy_yyyy". The
                                                    // second year is used as the period year.
                                                    Tu = tempDataFile;
                                                    // Example: "2018_2020" gives Tu "Từ năm 2018 đến năm
                                                    // 2020", year "2020", TuThang "2018" and DenThang
                                                    // "2020".
                                                    Tu = "Từ năm " + tempDataFile.Split('_')[0] + " đến năm " + tempDataFile.Split('_')[1];
                                                    Den = Tu;
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tempDataFile.Split('_')[1]));
                                                    year = tempDataFile.Split('_')[1];
                                                    TuThang = tempDataFile.Split('_')[0];
                                                    DenThang = tempDataFile.Split('_')[1];
                                                }
                                                else
                                                    continue;
                                            }
                                            else if (info.LoaiTK.Equals("Q"))
                                            {
                                                // Quarterly text "Q<n><yyyy>": "Q32020" gives Quy
                                                // "3" and year "2020". Form 18 takes its bounds from
                                                // the XML; the others compute 01/07/2020 to
                                                // 30/09/2020.
                                                if (tempDataFile.Length == 6)
                                                {
                                                    year = tempDataFile.Substring(2, 4);
                                                    Quy = tempDataFile.Substring(1, 1);
                                                    Tu = "Quý " + Quy + "/" + year;
                                                    // Den drops the "Quý " word, so "Q32020" gives Tu
                                                    // "Quý 3/2020" and Den "3/2020".
                                                    Den = Quy + "/" + year;
                                                    if (info.ID == "18")
                                                    {
                                                        tuNgay = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayDauKyBC']");
                                                        denNgay = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayCuoiKyBC']");
                                                        // Form 18 passes the XML date texts straight to the
                                                        // date-number conversions.
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tuNgay));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(denNgay));
                                                    }
                                                    else
                                                    {
                                                        // Quarter bounds are computed with NgayDauKyTinhThue
                                                        // and NgayCuoiKyTinhThue, then formatted as
                                                        // dd/MM/yyyy before conversion to date numbers.
                                                        HTKKPeriodInfo periInfo = new HTKKPeriodInfo();
                                                        // Forms other than 18 get their quarter bounds from
                                                        // NgayDauKyTinhThue and NgayCuoiKyTinhThue, so a
                                                        // quarter digit outside 1 to 4 throws and the file
                                                        // is skipped.
                                                        periInfo.Nam = year;
                                                        periInfo.KieuKy = "Q";
                                                        periInfo.Quy = Quy;
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(NgayDauKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(NgayCuoiKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                    }
                                                }
                                                else if (tempDataFile.Length == 7)
                                                {
                                                    // The 7-character quarter text has two leading
                                                    // characters: a text ending in "32020" gives Quy
                                                    // "3", year "2020", and tuNgay and denNgay for 1
                                                    // July and 30 September 2020.
                                                    year = tempDataFile.Substring(3, 4);
                                                    Quy = tempDataFile.Substring(2, 1);
                                                    Tu = "Quý " + tempDataFile.Substring(2, 1) + "/" + year;
                                                    Den = tempDataFile.Substring(2, 1) + "/" + year;
                                                    HTKKPeriodInfo periInfo = new HTKKPeriodInfo();
                                                    periInfo.Nam = year;
                                                    periInfo.KieuKy = "Q";
                                                    periInfo.Quy = Quy;
                                                    tuNgay = NgayDauKyTinhThue(periInfo).ToString("dd/MM/yyyy");
                                                    denNgay = NgayCuoiKyTinhThue(periInfo).ToString("dd/MM/yyyy");
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(NgayDauKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(NgayCuoiKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                }
                                                else if (tempDataFile.Length == 14)
                                                {
                                                    if (tempDataFile.IndexOf("_") > -1)
                                                    {
                                                        // The 14-character range has the "Q" letters removed
                                                        // before splitting, so the indexes below read the
                                                        // parts without them.
                                                        datetimepicker = tempDataFile.Replace("Q", "");
                                                        details = datetimepicker.Split('_');
                                                        Quy = details[0].Substring(1, 1);
                                                        year = details[0].Substring(2, 4);
                                                        TuThang = details[0].Substring(1, 1) + "/" + details[0].Substring(2, 4);
                                                        DenThang = details[1].Substring(1, 1) + "/" + details[1].Substring(2, 4);
                                                        Tu = "Quý " + TuThang + " - " + DenThang;
                                                        Den = TuThang;
                                                        // The range runs from the first day of the first
                                                        // quarter to the last day of the second, through
                                                        // ConvertHelpers.GetNgayDauQuy and GetNgayCuoiQuy.
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(ConvertHelpers.GetNgayDauQuy(
                                                            ConvertHelpers.ConvertToInt(details[0].Substring(1, 1)),
                                                            ConvertHelpers.ConvertToInt(details[0].Substring(2, 4)), 1, 1).ToString("dd/MM/yyyy")));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(ConvertHelpers.GetNgayCuoiQuy(
                                                            ConvertHelpers.ConvertToInt(details[1].Substring(1, 1)),
                                                            ConvertHelpers.ConvertToInt(details[1].Substring(2, 4)), 1, 1).ToString("dd/MM/yyyy")));
                                                    }
                                                }
                                                else if (tempDataFile.Length == 13)
                                                {
                                                    if (tempDataFile.IndexOf("_") > -1)
                                                    {
                                                        // Example for a form other than 99 and H6:
                                                        // "Q12020_Q42020" gives Quy "1", year "2020", Tu
                                                        // "Quý 1/2020 - 4/2020" and Den "1/2020".
                                                        datetimepicker = tempDataFile;
                                                        details = datetimepicker.Split('_');
                                                        Quy = details[0].Substring(1, 1);
                                                        year = details[0].Substring(2, 4);
                                                        TuThang = details[0].Substring(1, 1) + "/" + details[0].Substring(2, 4);
                                                        DenThang = details[1].Substring(1, 1) + "/" + details[1].Substring(2, 4);

                                                        if (info.ID == "99" || info.ID == "H6")
                                                        {
                                                            TuThang = details[0].Substring(1, 1) + "/" + details[0].Substring(2, 4);
                                                            DenThang = details[1].Substring(1, 1) + "/" + details[1].Substring(2, 4);
                                                            if (info.KieuKyHoanThue == "2")
                                                            {
                                                                // Kind 2 is quarter to quarter, so both parts are
                                                                // worded as quarters.
                                                                Tu = "Quý " + TuThang + " - Quý " + DenThang;
                                                            }
                                                            else // Thang - Quy
                                                            {
                                                                // A month-to-quarter refund reads the first part as
                                                                // "MMyyyy", so indexes 0-1 are the month.
                                                                TuThang = details[0].Substring(0, 2) + "/" + details[0].Substring(2, 4);
                                                                // The second part is still read as a quarter, with
                                                                // its digit at index 1.
                                                                DenThang = details[1].Substring(1, 1) + "/" + details[1].Substring(2, 4);
                                                                Tu = "Tháng " + TuThang + " - Quý " + DenThang;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Tu = "Quý " + TuThang + " - " + DenThang;
                                                        }

                                                        if (info.ID.Substring(0, 2) == "99" || info.ID.Substring(0, 2) == "H6")
                                                        {
                                                            Den = DenThang;
                                                        }
                                                        else
                                                        {
                                                            Den = TuThang;
                                                        }

                                                        // The date numbers read the first part as a quarter,
                                                        // except on the month-to-quarter refund path, where it
                                                        // is read as a month.
                                                        lstDateNumber.Add(((info.ID == "99" || info.ID == "H6") && info.KieuKyHoanThue != "2")
                                                            ? HTKKFormater.FormatStringToDateNumberBegin(details[0])
                                                            : HTKKFormater.FormatStringToDateNumberBegin(ConvertHelpers.GetNgayDauQuy(
                                                                     ConvertHelpers.ConvertToInt(details[0].Substring(1, 1)),
                                                                     ConvertHelpers.ConvertToInt(details[0].Substring(2, 4)), 1, 1).ToString("dd/MM/yyyy")));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(ConvertHelpers.GetNgayCuoiQuy(
                                                            ConvertHelpers.ConvertToInt(details[1].Substring(1, 1)),
                                                            ConvertHelpers.ConvertToInt(details[1].Substring(2, 4)), 1, 1).ToString("dd/MM/yyyy")));
                                                    }
                                                }
                                                else if (tempDataFile.Length == 21)
                                                {
                                                    // A 21-character text without an underscore is
                                                    // skipped and left for another entry.
                                                    if (tempDataFile.IndexOf("_") < 0)
                                                        continue;
                                                    else
                                                    {
                                                        details = tempDataFile.Split('_');
                                                        // The first part is read as in the 7-character case:
                                                        // quarter at index 2, year at indexes 3 to 6. The
                                                        // second and third parts become TuThang and DenThang
                                                        // through FormatStringToDate, while the date numbers
                                                        // come from the quarter bounds.
                                                        year = details[0].Substring(3, 4);
                                                        Quy = details[0].Substring(2, 1);
                                                        Tu = "Quý " + details[0].Substring(2, 1) + "/" + year;
                                                        Den = details[0].Substring(2, 1) + "/" + year;
                                                        TuThang = HTKKFormater.FormatStringToDate(details[1]);
                                                        DenThang = HTKKFormater.FormatStringToDate(details[2]);
                                                        HTKKPeriodInfo periInfo = new HTKKPeriodInfo();
                                                        periInfo.Nam = year;
                                                        periInfo.KieuKy = "Q";
                                                        periInfo.Quy = Quy;
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(NgayDauKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(NgayCuoiKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                    }
                                                }
                                                else if (tempDataFile.Length == 25)
                                                {
                                                    if (tempDataFile.IndexOf("_") < 0)
                                                        continue;
                                                    else
                                                    {
                                                        details = tempDataFile.Split('_');
                                                        year = details[0].Substring(3, 4);
                                                        Quy = details[0].Substring(2, 1);
                                                        Tu = "Quý " + details[0].Substring(2, 1) + "/" + year;
                                                        Den = details[0].Substring(2, 1) + "/" + year;
                                                        // Here the two extra parts go into tuNgay and
                                                        // denNgay instead of TuThang and DenThang.
                                                        tuNgay = HTKKFormater.FormatStringToDate(details[1]);
                                                        denNgay = HTKKFormater.FormatStringToDate(details[2]);
                                                        HTKKPeriodInfo periInfo = new HTKKPeriodInfo();
                                                        periInfo.Nam = year;
                                                        periInfo.KieuKy = "Q";
                                                        periInfo.Quy = Quy;
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(NgayDauKyTinhThue(periInfo).ToString("dd/MM/yyyy")));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(NgayCuoiKyTinhThue(periInfo).ToString("dd/MM/yyyy")));

                                                        if (info.ID == "A1")
                                                        {
                                                            info.DoanhNghiepHoatDongLienTuc = "LT";

                                                            string BaoCaoXemXetKBTruTon = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                            "/Sections/Section/Cells/Cell[@Path='null_4']");
                                                            // A1 is marked "KL" when the XML cell is empty and
                                                            // "LT" otherwise.
                                                            if (HTKKFormater.isNullString(BaoCaoXemXetKBTruTon))
                                                                info.DoanhNghiepHoatDongLienTuc = "KL";
                                                        }
                                                        // IndexOf > 0 checks the full path, so a "VND"
                                                        // anywhere in a folder name also selects the VND
                                                        // unit.
                                                        if (ds["PathFile"].ToString().IndexOf("VND") > 0)
                                                        {
                                                            info.DonViTinhTen = "Việt Nam Đồng";
                                                            info.DonViTinhMa = "VND";
                                                        }
                                                        else
                                                        {
                                                            // Any PathFile without "VND" after its first
                                                            // character is marked as foreign currency, "NT".
                                                            info.DonViTinhTen = "Ngoại tệ";
                                                            info.DonViTinhMa = "NT";
                                                        }
                                                    }
                                                }
                                                else
                                                    continue;
                                            }
                                            else if (info.LoaiTK.Equals("K"))
                                            {
                                                // Periodic "K" text follows the same "<2
                                                // chars><n><yyyy>" layout as the 7-character
                                                // quarter. When tuNgay is missing in the XML, both
                                                // bounds are read from the second pair of fields.
                                                year = tempDataFile.Substring(3, 4);
                                                // This path has no length check: a text shorter than
                                                // seven characters throws in these Substring calls,
                                                // and the inner catch logs and skips the file.
                                                Quy = tempDataFile.Substring(2, 1);
                                                Tu = "Kỳ " + Quy + "/" + year;
                                                Den = Quy + "/" + year;
                                                tuNgay = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                        "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tuNgay']");
                                                denNgay = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                        "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/denNgay']");
                                                // The fallback also replaces denNgay, even when the
                                                // XML had a value for it.
                                                if (ConvertHelpers.IsNullOrEmpty(tuNgay))
                                                {
                                                    tuNgay = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayDauKyBaoCao']");
                                                    denNgay = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                            "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayCuoiKyBaoCao']");
                                                }

                                                lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(tuNgay));
                                                lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(denNgay));
                                            }
                                            else if (info.LoaiTK.Equals("D_Y"))
                                            {
                                                // Forms 78 and 58 take the "yyyy_ddMMyyyy_ddMMyyyy"
                                                // layout whatever its length. Both date numbers use
                                                // the Begin conversion.
                                                if (info.ID == "78" || info.ID == "58")
                                                {
                                                    // For 78 and 58 the length is not checked, so a text
                                                    // with fewer than three parts, or with short date
                                                    // parts, throws and the inner catch skips the file.
                                                    details = tempDataFile.Split('_');
                                                    Tu = details[0];
                                                    Den = Tu;
                                                    year = details[0];
                                                    HTKKPeriodInfo periInfo = new HTKKPeriodInfo();
                                                    periInfo.Nam = year;
                                                    periInfo.KieuKy = "Y";
                                                    // The record stores kind "Y", not "D_Y".
                                                    strlogic1 = "Y";
                                                    periInfo.TuNgay = details[1].Substring(0, 2) + "/" + details[1].Substring(2, 2) + "/" + details[1].Substring(4, 4);
                                                    periInfo.DenNgay = details[2].Substring(0, 2) + "/" + details[2].Substring(2, 2) + "/" + details[2].Substring(4, 4);
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[1]));
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[2]));
                                                    tuNgay = periInfo.TuNgay;
                                                    denNgay = periInfo.DenNgay;

                                                    info.DoanhNghiepHoatDongLienTuc = "LT";
                                                    string BaoCaoXemXetKBTruTon = HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                            "/Sections/Section/Cells/Cell[@Path='null_6']");
                                                    // For these forms only the exact value "1" marks
                                                    // "KL", unlike A1, which tests for an empty cell.
                                                    if (BaoCaoXemXetKBTruTon.Equals("1"))
                                                        info.DoanhNghiepHoatDongLienTuc = "KL";

                                                    if (ds["PathFile"].ToString().IndexOf("VND") > 0)
                                                    {
                                                        info.DonViTinhTen = "Việt Nam Đồng";
                                                        info.DonViTinhMa = "VND";
                                                    }
                                                    else
                                                    {
                                                        info.DonViTinhTen = "Ngoại tệ";
                                                        info.DonViTinhMa = "NT";
                                                    }

                                                }
                                                else if (tempDataFile.Length == 22)
                                                {
                                                    // Example: "2020_01012020_31122020" gives Tu, Den
                                                    // and year "2020", tuNgay "01/01/2020" and denNgay
                                                    // "31/12/2020".
                                                    details = tempDataFile.Split('_');
                                                    Tu = details[0];
                                                    Den = Tu;
                                                    year = details[0];
                                                    HTKKPeriodInfo periInfo = new HTKKPeriodInfo();
                                                    periInfo.Nam = year;
                                                    periInfo.KieuKy = "Y";
                                                    strlogic1 = "Y";
                                                    periInfo.TuNgay = details[1].Substring(0, 2) + "/" + details[1].Substring(2, 2) + "/" + details[1].Substring(4, 4);
                                                    periInfo.DenNgay = details[2].Substring(0, 2) + "/" + details[2].Substring(2, 2) + "/" + details[2].Substring(4, 4);
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[1]));
                                                    lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[2]));
                                                    tuNgay = periInfo.TuNgay;
                                                    denNgay = periInfo.DenNgay;
                                                }
                                                else
                                                    continue;
                                            }
                                            else if (info.LoaiTK.Equals("D_D"))
                                            {
                                                // D_D accepts only the 17-character
                                                // "ddMMyyyy_ddMMyyyy" text; any other length is
                                                // skipped.
                                                if (tempDataFile.Length == 17)
                                                {
                                                    if (tempDataFile.IndexOf("_") > 0)
                                                    {
                                                        details = tempDataFile.Split('_');
                                                        // Example: "01012020_31122020" gives Tu "01/01/2020
                                                        // - 31/12/2020", Den "01/01/2020" and year "2020".
                                                        tuNgay = details[0].Substring(0, 2) + "/" + details[0].Substring(2, 2) + "/" + details[0].Substring(4, 4);
                                                        denNgay = details[1].Substring(0, 2) + "/" + details[1].Substring(2, 2) + "/" + details[1].Substring(4, 4);
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberBegin(details[0]));
                                                        lstDateNumber.Add(HTKKFormater.FormatStringToDateNumberEnd(details[1]));
                                                        Tu = tuNgay + " - " + denNgay;
                                                        Den = tuNgay;
                                                        if (details[0].Replace("/", "").Length >= 8)
                                                        {
                                                            year = details[0].Replace("/", "").Substring(4, 4);
                                                        }
                                                    }
                                                }
                                                else
                                                    continue;
                                            }
                                            // A file is marked as used only after its period
                                            // parsed. dsChecked stops a second map entry or a
                                            // second DataFile pattern from listing it again.
                                            dsChecked.Add(ds["FileName"].ToString());

                                            // MaHSDuAnDT is compared with "", so isXD stays empty
                                            // for an entry that never received a project or
                                            // document number.
                                            if (info.MaHSDuAnDT.Equals(""))
                                                isXD = "";
                                            else
                                            {
                                                // The form decides the wording. D2 and the default
                                                // case get a project code and name, P6, P1, X7 and
                                                // Y9 a state-budget document number, and O1 to O5 a
                                                // tax code and unit name, each with a second XML
                                                // read where a name is needed.
                                                if (info.ID.Substring(0, 2) == "D2")
                                                    isXD = " - Mã DAĐT: " + info.MaHSDuAnDT + " - Tên DAĐT: " + HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                    "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct06']") + " ";
                                                else if (info.ID.Substring(0, 2) == "P6" ||
                                                    info.ID.Substring(0, 2) == "P1" ||
                                                    info.ID.Substring(0, 2) == "X7" ||
                                                    info.ID.Substring(0, 2) == "Y9")
                                                    isXD = " - Số chứng từ nộp NSNN: " + info.MaHSDuAnDT + " ";
                                                else if ("~O1~O2~O3~O4~O5~".IndexOf("~" + info.ID + "~") > -1)
                                                    isXD = " - Mã số thuế: " + info.MaHSDuAnDT + " - Tên đơn vị: " + HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ten_DN_DVi']") + " ";
                                                else
                                                    isXD = " - Mã DAĐT: " + info.MaHSDuAnDT + " - Tên DAĐT: " + HTKKFile.GetValueByAttributes(ds["PathFile"].ToString(),
                                                   "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDuAnDauTu/tenDuAn']") + " ";
                                            }

                                            // Phân cấp địa bàn
                                            if (!isXDQT.Equals(""))
                                            {
                                                // isXDQT arrives holding the bare name from
                                                // RevertNameNopTheoTinhCQT; here it gets a province
                                                // or tax-office label chosen by the marker in the
                                                // file name.
                                                if (strFileName.Contains("TINH"))
                                                    isXDQT = " - Tên tỉnh: " + isXDQT;
                                                else if (strFileName.Contains("CQTQL"))
                                                    isXDQT = " - Tên CQT: " + isXDQT;
                                            }

                                            if ("~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~".IndexOf("~" + info.ID.Substring(0, 2) + "~") > -1 && isAppendString)
                                            {
                                                // donViTinhTen is either the name read from the XML
                                                // or the USD or VND fallback set in the currency
                                                // branch.
                                                strTextToDateTime = " - Loại đơn vị tiền: " + donViTinhTen;
                                            }
                                            if (info.ID.Substring(0, 2) == "U8" && strFileName.IndexOf("tt") == 0)
                                            {
                                                // For U8 replacement files the description is cut to
                                                // its first eight characters, and Lan is cleared.
                                                // This throws if strMoTa is shorter than eight
                                                // characters; the inner catch logs it and skips the
                                                // file.
                                                strMoTa = strMoTa.Substring(0, 8);
                                                // Example: "Thay thế lần thứ 2" is cut to "Thay
                                                // thế", and the record's Lan is empty.
                                                strLan = "";
                                            }

                                            // A new record is built for each file because info is
                                            // the shared map entry. Fields set on info above carry
                                            // over to later files of the same entry unless they
                                            // are reset.
                                            HTKKTraCuuInfo xmlInfo = new HTKKTraCuuInfo
                                            {
                                                // Thông tin từ tờ khai
                                                ID = info.ID,
                                                FinanceYear = info.FinanceYear,
                                                Year = year,
                                                Month = info.Month,
                                                ThreeMonth = info.ThreeMonth,
                                                Day = info.Day,
                                                Caption = info.Caption + strDauKhi + strTextToDateTime + strNganhNghe + isXDQT + isXD + caption + strMoTa,
                                                LoaiTK = strLoaiTK,
                                                LoaiTKShow = strLoaiTKShow,
                                                TkThangQuy = info.TkThangQuy,
                                                StartDate = lstValidity[y].StartDate,
                                                EndDate = lstValidity[y].EndDate,
                                                DataFile = lstValidity[y].DataFile,
                                                ThueKhauTru = lstValidity[y].ThueKhauTru,
                                                ThuePhaiNop = lstValidity[y].ThuePhaiNop,

                                                // Thông tin từ database
                                                FileName = ds["FileName"].ToString(),
                                                KieuKy = strlogic1,
                                                KyTinhThueShow = Tu,
                                                KyKeKhai = Den,
                                                VersionAPP = id,
                                                VersionXML = version,
                                                TenToKhai = validate,
                                                Lan = strLan,
                                                TuNgay = tuNgay,
                                                DenNgay = denNgay,
                                                TuThang = TuThang,
                                                DenThang = DenThang,
                                                Thang = Thang,
                                                Quy = Quy,
                                                Ngay = Ngay,
                                                NgayLapKHBS = NgayLapKHBS,
                                                ListDateNumber = lstDateNumber,
                                                DoanhNghiepHoatDongLienTuc = info.DoanhNghiepHoatDongLienTuc,
                                                DonViTinhMa = info.DonViTinhMa,
                                                DonViTinhTen = info.DonViTinhTen,
                                                TieuMucHachToan = info.TieuMucHachToan,
                                                NganhNgheKD = info.NganhNgheKD,
                                                ThuHo = info.ThuHo,

                                                MaHSDuAnDT = info.MaHSDuAnDT,
                                                LanXuatBan = info.LanXuatBan,
                                                Validity = info.Validity,
                                                dicVar = info.dicVar,
                                                tenCQTCapCuc = info.tenCQTCapCuc,
                                                maCQTCapCuc = info.maCQTCapCuc,
                                                maCQTQuanLy = info.maCQTQuanLy,
                                                tenCQTQuanLy = info.tenCQTQuanLy,
                                                maTinh = info.maTinh,
                                                tenTinh = info.tenTinh,
                                                maHuyen = info.maHuyen,
                                                tenHuyen = info.tenHuyen,
                                                maXa = info.maXa,
                                                tenXa = info.tenXa,
                                                NopTheoTinhCQT = info.NopTheoTinhCQT,
                                                KieuKyHoanThue = info.KieuKyHoanThue,
                                                ToChucCNDNVonChuyenNhuong = info.ToChucCNDNVonChuyenNhuong
                                            };

                                            // Result order follows the dictionary, then the
                                            // Validity list, then the DataTable row order.
                                            listReturn.Add(xmlInfo);
                                        }
                                        catch
                                        {
                                            // The inner catch hides the real exception and logs
                                            // only the file name, so the original error details
                                            // are lost for these files.
                                            Exception exc = new Exception("Loi boc tach ten dataFile: " + strFileName);
                                            // On this path the file is not added to dsChecked, so
                                            // a later entry or window may still list it.
                                            HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Files that match no entry, or that every matching entry skipped, are simply
                // absent from the list.
                return listReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Unlike the other getters, errors here are rethrown after logging.
                throw;
            }
        }

        #region "Common"

        /// <summary>
        /// Returns the first catalogue Item Value that contains textSearch (ordinal, substring), or
        /// null when the text is empty, the file is missing, nothing matches or an error occurs.
        /// The catalogue is read again from disk on every call.
        /// </summary>
        public static string GetCatalogueDMNNKDItem(string textSearch)
        {
            try
            {
                if (string.IsNullOrEmpty(textSearch))
                    return null;

                // This path is relative to the working directory, not to the executable.
                if (!System.IO.File.Exists("..\\InterfaceIni\\Catalogue_DM_NNKD.xml"))
                    return null;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load("..\\InterfaceIni\\Catalogue_DM_NNKD.xml");
                // GetElementsByTagName finds Item elements at any depth in document order, so the
                // first match in the file wins.
                XmlNodeList itemList = xmldoc.GetElementsByTagName("Item");
                foreach (XmlNode xnv in itemList)
                {
                    // An Item without a Value attribute is passed over.
                    XmlAttribute vl = xnv.Attributes["Value"];
                    // Example: "<form>###05" matches a value "<form>###05###<name>", whose third
                    // "###" field GetListDataSelect then shows.
                    if (vl != null && vl.Value.IndexOf(textSearch, StringComparison.Ordinal) >= 0)
                        return vl.Value;

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            // Reached when nothing matched or after an error was logged.
            return null;
        }

        #endregion

        #region "SpectacleFormCBT"


        /// <summary>
        /// Fills the province, managing-office and department-office fields when the file name
        /// carries a "TINH" or "CQTQL" segment, and removes that segment from kyKeKhai. It changes
        /// and returns the same info object.
        /// </summary>
        public static HTKKTraCuuInfo RevertNameNopTheoTinhCQT(HTKKTraCuuInfo info, string fullDataFileName, ref string kyKeKhai, ref string cqtCapTion)
        {
            try
            {
                // info, kyKeKhai and cqtCapTion come back unchanged when the name has neither
                // marker, Menu.xml is missing, no Menu element has the ID, or that element lacks
                // NopTheoTinhCQT.
                if (fullDataFileName.Contains("TINH") || fullDataFileName.Contains("CQTQL"))
                {
                    // Menu.xml is looked up relative to the working directory. When it is missing,
                    // nothing is changed.
                    string path = "Menu.xml";
                    if (System.IO.File.Exists(path))
                    {
                        string idToKhai = "";
                        XmlDocument MyXmlDocument = new XmlDocument();
                        // Menu.xml is read and parsed again on every call.
                        MyXmlDocument.LoadXml(HTKKFile.LoadFile(path));
                        XmlNodeList lstMenu = MyXmlDocument.SelectNodes("/Root/Menu");
                        // Menu IDs are matched on the two-character prefix of longer form IDs.
                        if ((info.ID != null && info.ID.Length > 2))
                        {
                            // Example: ID "K21" is looked up as "K2", while "K2" is used whole.
                            idToKhai = info.ID.Substring(0, 2);
                        }
                        else
                        {
                            idToKhai = info.ID;
                        }
                        // A Menu node without an ID attribute throws a NullReferenceException
                        // here, and the catch logs it and rethrows.
                        XmlNode mnu = lstMenu.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["ID"].Value == idToKhai);
                        if (mnu != null)
                        {
                            if (mnu.Attributes["NopTheoTinhCQT"] != null)
                            {
                                // The value is trimmed. "3" switches the office name lookups below
                                // to the _cqtDiaBan list, and any non-empty value makes
                                // GetListDataSelect strip the segment from temp7 as well.
                                info.NopTheoTinhCQT = mnu.Attributes["NopTheoTinhCQT"].Value.Trim();

                                if (fullDataFileName.Contains("TINH"))
                                {
                                    // Segments are split on "_" only: a segment "TINH101" gives
                                    // maTinh "101".
                                    var val = fullDataFileName.Split('_');
                                    foreach (string item in val)
                                    {

                                        if (item.Contains("TINH"))
                                        {
                                            info.maTinh = item.Replace("TINH", "");
                                            // The province dictionary is searched by value. When
                                            // nothing matches, the default pair gives a null Key,
                                            // so the name and caption stay null.
                                            var tinh = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == info.maTinh);
                                            info.tenTinh = tinh.Key;
                                            cqtCapTion = tinh.Key;
                                            // Bỏ tên tỉnh ra khỏi tên file dataFile
                                            string temp = "TINH" + info.maTinh;
                                            kyKeKhai = kyKeKhai.Replace(temp + "_", "");

                                            // Xử lý cqt Cấp Cục
                                            string maCQTCapCuc = info.maTinh + "00";
                                            // This is a search by value, unlike the
                                            // CoQuanThueQuanLy check below, which searches by key.
                                            if (HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsValue(maCQTCapCuc))
                                            {
                                                // NopTheoTinhCQT "3" reads names from the _cqtDiaBan
                                                // list. Other values read them from the office
                                                // dictionaries.
                                                if (info.NopTheoTinhCQT == "3")
                                                {
                                                    // Example: maTinh "101" gives office code "10100",
                                                    // used both for the department-level office here and
                                                    // for the managing office below.
                                                    CQTDiaBan cqtCC = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x => x.MaCQT == maCQTCapCuc);
                                                    if (cqtCC != null)
                                                    {
                                                        info.maCQTCapCuc = maCQTCapCuc;
                                                        info.tenCQTCapCuc = cqtCC.TenCQT;
                                                    }
                                                }
                                                else
                                                {
                                                    // CoQuanThueCapCuc is used as name-to-code: the code
                                                    // is the value and the office name the key.
                                                    var kvCC = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(x => x.Value == maCQTCapCuc);
                                                    if (!string.IsNullOrEmpty(kvCC.Value))
                                                    {
                                                        info.maCQTCapCuc = maCQTCapCuc;
                                                        info.tenCQTCapCuc = kvCC.Key;
                                                    }
                                                }
                                            }

                                            // CQT Quản lý
                                            string maCQTQuanLy = info.maTinh + "00";
                                            // CoQuanThueQuanLy is used the other way round,
                                            // code-to-name, so the indexer below returns the
                                            // office name.
                                            if (HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy.ContainsKey(maCQTQuanLy))
                                            {
                                                if (info.NopTheoTinhCQT == "3")
                                                {
                                                    CQTDiaBan cqtCC = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x => x.MaCQT == maCQTQuanLy);
                                                    if (cqtCC != null)
                                                    {
                                                        info.maCQTQuanLy = maCQTQuanLy;
                                                        info.tenCQTQuanLy = cqtCC.TenCQT;
                                                    }
                                                }
                                                else
                                                {
                                                    info.maCQTQuanLy = maCQTQuanLy;
                                                    info.tenCQTQuanLy = HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy[maCQTQuanLy];
                                                }
                                            }

                                            // Only the first "TINH" segment is used.
                                            break;
                                        }
                                    }
                                }

                                if (fullDataFileName.Contains("CQTQL"))
                                {

                                    var val = fullDataFileName.Split('_');
                                    foreach (string item in val)
                                    {
                                        if (item.Contains("CQTQL"))
                                        {
                                            // A CQTQL segment clears the province fields first.
                                            // When a name has both markers, the values set here
                                            // replace those from the TINH branch, including
                                            // cqtCapTion.
                                            info.maTinh = "";
                                            info.tenTinh = "";
                                            // Set Ma tinh, ten tinh
                                            // Xác định được mã tỉnh, xử lý lấy tỉnh (CQTQL4600)
                                            info.maCQTQuanLy = item.Replace("CQTQL", "");
                                            // The first three characters of the office code are
                                            // taken as the old province code and mapped to the new
                                            // one. An office code shorter than three characters
                                            // throws.
                                            info.maTinh = HTKKWinDictionaryDiaDanh.GetMaTinhMoiByMaTinhCu(
                                                info.maCQTQuanLy.Substring(0, 3));
                                            // tenTinh is found by value in dicTinhTPMoi, a
                                            // different table from the dicTinhTP used in the TINH
                                            // branch.
                                            info.tenTinh = HTKKWinDictionaryDiaDanh.dicTinhTPMoi.FirstOrDefault(x =>
                                                x.Value == info.maTinh).Key;

                                            // CQT quản lý
                                            if (info.NopTheoTinhCQT == "3")
                                            {
                                                CQTDiaBan cqtCC = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x =>
                                                    x.MaCQT == info.maCQTQuanLy);
                                                // With no match, tenCQTQuanLy keeps whatever value
                                                // the entry already held.
                                                if (cqtCC != null)
                                                {
                                                    info.tenCQTQuanLy = cqtCC.TenCQT;
                                                }
                                            }
                                            else
                                            {
                                                var kvCC = HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy.FirstOrDefault(x => x.Key == info.maCQTQuanLy);
                                                info.tenCQTQuanLy = kvCC.Value;
                                            }

                                            // CQT cấp cục
                                            string maCQTCapCuc = info.maCQTQuanLy.Substring(0, info.maCQTQuanLy.Length - 2) + "00";
                                            if (info.NopTheoTinhCQT == "3")
                                            {
                                                CQTDiaBan cqtCC = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x => x.MaCQT == maCQTCapCuc);
                                                if (cqtCC != null)
                                                {
                                                    info.maCQTCapCuc = maCQTCapCuc;
                                                    info.tenCQTCapCuc = cqtCC.TenCQT;
                                                }
                                            }
                                            else
                                            {
                                                var kvCC = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(x => x.Value == maCQTCapCuc);
                                                if (!string.IsNullOrEmpty(kvCC.Value))
                                                {
                                                    info.maCQTCapCuc = maCQTCapCuc;
                                                    info.tenCQTCapCuc = kvCC.Key;
                                                }
                                            }


                                            // The CQTQL caption is the office name, so it may be
                                            // null when the lookup failed.
                                            cqtCapTion = info.tenCQTQuanLy;

                                            // Bỏ mã CQT quản lý ra khỏi tên file dataFile
                                            string strCQTQL = "CQTQL" + info.maCQTQuanLy;
                                            // Segment removal needs the trailing "_", as in the
                                            // TINH branch.
                                            kyKeKhai = kyKeKhai.Replace(strCQTQL + "_", "");
                                            // Only the first CQTQL segment is used.
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                // The same object that was passed in is returned; every change was made to it in
                // place.
                return info;
            }
            catch (Exception ex)
            {
                // GetListDataSelect calls this outside its per-file try, so the rethrown exception
                // is logged a second time there and ends that call too.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // "throw ex" resets the stack trace to this method. The error has already been
                // logged with its original trace.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first day of a month or quarter from the text fields Nam, Thang and Quy;
        /// each field used must parse with Int32.Parse, or the call logs and rethrows.
        /// </summary>
        public static DateTime NgayDauKyTinhThue(HTKKPeriodInfo periodInfo)
        {
            try
            {
                // Any KieuKy other than "M" or "Q" falls through the switch and returns
                // default(DateTime), 01/01/0001. Callers on the quarter paths always set KieuKy to
                // "Q".
                DateTime ngayDauKy = new DateTime();
                switch (periodInfo.KieuKy)
                {
                    case "M":
                        // The "M" case reads periodInfo.Thang. No caller here fills Thang, because
                        // every HTKKPeriodInfo built in this file is "Q" or "Y".
                        ngayDauKy = new DateTime(Int32.Parse(periodInfo.Nam), Int32.Parse(periodInfo.Thang), 1);
                        break;
                    case "Q":
                        // Quarter to first month: quarter 3 gives 3 * (3 - 1) + 1 = 7, so the
                        // period starts on 1 July. Quy must parse as an integer, or Int32.Parse
                        // throws and the exception is logged and rethrown.
                        int thang = 3 * (Int32.Parse(periodInfo.Quy) - 1) + 1;
                        // Quy must be 1 to 4: "5" gives month 13 and "0" gives month -2, and the
                        // DateTime constructor throws for both.
                        ngayDauKy = new DateTime(Int32.Parse(periodInfo.Nam), thang, 1);
                        break;
                }
                return ngayDauKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the last day of the month or quarter, with the same parsing rules as
        /// NgayDauKyTinhThue.
        /// </summary>
        public static DateTime NgayCuoiKyTinhThue(HTKKPeriodInfo periodInfo)
        {
            try
            {
                // Any KieuKy other than "M" or "Q" returns default(DateTime), 01/01/0001, with no
                // exception.
                DateTime ngayCuoi = new DateTime();
                switch (periodInfo.KieuKy)
                {
                    case "M":
                        // Example: Nam "2020" with Thang "2" gives 29 February 2020, since
                        // DaysInMonth counts the leap day.
                        ngayCuoi = new DateTime(Int32.Parse(periodInfo.Nam), Int32.Parse(periodInfo.Thang),
                            DateTime.DaysInMonth(Int32.Parse(periodInfo.Nam), Int32.Parse(periodInfo.Thang)));
                        break;
                    case "Q":
                        // Quarter to last month: quarter 3 gives 3 * 3 = 9, and DaysInMonth(year,
                        // 9) = 30, so the period ends on 30 September. Quarter 1 of a leap year
                        // ends on 31 March, since only February changes length.
                        int thang = 3 * Int32.Parse(periodInfo.Quy);
                        // Quy "0" gives month 0 and "5" gives month 15, and DaysInMonth throws for
                        // both. In GetListDataSelect these calls run inside the per-file try, so a
                        // bad quarter skips only that file.
                        ngayCuoi = new DateTime(Int32.Parse(periodInfo.Nam), thang,
                            DateTime.DaysInMonth(Int32.Parse(periodInfo.Nam), thang));
                        break;
                }
                return ngayCuoi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
