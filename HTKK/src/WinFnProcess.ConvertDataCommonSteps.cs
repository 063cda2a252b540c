/*
 * Repairs saved declaration data files in place by deriving or overwriting fields in their XML.
 * The row converters share one pass: load the file, take each /Sections/Section with more than one
 * child, and find column positions by matching the trimmed Path of each RowInfo child against a
 * path from the config node. Each RowData text is then split on "###", edited by index, and joined
 * back. GetInfoInMenu and GetAllPathDatafile supply the version suffix and data file name used to
 * find matching files. SetAttributeDataStatic and DeleteCellSameSInfoStatic act on Cell nodes
 * instead of row text. Errors are logged, not thrown, and each file is written only at the end.
 */
#region using
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
#endregion

namespace HTKK
{
    public partial class WinFnProcess
    {
        #region public static void ConvertDataCQTChiCucTuCQTCapCucCungDong(string id, XmlNode itemConfig, int typeConfig, int sheetIndexConfig, FileInfo file)
        /// <summary>
        /// Fills the MaCQTCapChiCucPath column of each row from its MaCQTCapCucPath column. The new
        /// value is the first three characters of that code followed by "00"; for example, "10123"
        /// gives "10200". When this value differs from the stored one, the name column at
        /// TenCQTCapChiCucPath is also set from HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy. A code
        /// shorter than three characters makes Substring throw. The catch logs it and the whole
        /// file is left unsaved, including rows already converted in memory.
        /// </summary>
        public static void ConvertDataCQTChiCucTuCQTCapCucCungDong(string id,
                                                                         XmlNode itemConfig,
                                                                         int typeConfig,
                                                                         int sheetIndexConfig,
                                                                         FileInfo file)
        {
            var tablePathConfig = itemConfig.Attributes["TablePath"] != null ? itemConfig.Attributes["TablePath"].Value.Trim() : "";
            // A missing attribute yields "", which matches only a RowInfo column whose trimmed
            // Path is also empty.
            var maCQTCapCucPath = itemConfig.Attributes["MaCQTCapCucPath"] != null ? itemConfig.Attributes["MaCQTCapCucPath"].Value.Trim() : "";

            //Đường dẫn cột CQTCapChiCuc
            var maCQTCapChiCucPath = itemConfig.Attributes["MaCQTCapChiCucPath"] != null ? itemConfig.Attributes["MaCQTCapChiCucPath"].Value.Trim() : "";
            var tenCQTCapChiCucPath = itemConfig.Attributes["TenCQTCapChiCucPath"] != null ? itemConfig.Attributes["TenCQTCapChiCucPath"].Value.Trim() : "";

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(file.FullName);

                XmlNodeList xNodeListSection = xmldoc.SelectNodes("/Sections/Section");
                if (xNodeListSection == null) return;

                // Only sections with more than one child are processed, since a section needs both
                // a RowInfo and RowData children to be converted.
                var listSection = xNodeListSection.Cast<XmlNode>().Where(x => x.ChildNodes.Count > 1);
                if (listSection == null || listSection.Count() == 0) return;

                bool blnChange = false;
                foreach (var node in listSection)
                {
                    // The filter is lazy, so Count() and the later foreach each enumerate the
                    // section's children again.
                    var listRowData = node.Cast<XmlNode>().Where(x => x.Name == "RowData");
                    if (listRowData == null || listRowData.Count() == 0) continue;

                    var rowInfo = node.Cast<XmlNode>().FirstOrDefault(x => x.Name == "RowInfo");
                    if (rowInfo == null) continue;

                    // The order of RowInfo children sets the field order, so a column's position
                    // here is its index in every split RowData string.
                    var columnscheck = rowInfo.ChildNodes.Cast<XmlNode>().ToList();

                    // FindIndex returns the first matching column, or -1 when no column has that
                    // Path.
                    var indexMaCQTCapCuc = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maCQTCapCucPath);
                    var indexName = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maCQTCapChiCucPath);
                    var indexName1 = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == tenCQTCapChiCucPath);
                    // Without the source column the whole section is skipped. A missing target
                    // column is checked per row below instead.
                    if (indexMaCQTCapCuc < 0) continue;

                    foreach (var RowData in listRowData)
                    {
                        // Indexing assumes each row has at least as many fields as RowInfo has
                        // columns. A shorter row throws, and the catch abandons the whole file.
                        List<string> listItemColumn = GeneralFunctions.SplitString2(RowData.InnerText, "###");
                        var CQTCapCuc = listItemColumn[indexMaCQTCapCuc];
                        // An empty field or "0" means no code, so the row is left untouched and
                        // not rejoined.
                        if (string.IsNullOrEmpty(CQTCapCuc) || CQTCapCuc == "0") continue;

                        var CQTCapChiCuc = CQTCapCuc.Substring(0, 3) + "00";

                        // When the target column is missing, rows are skipped here, after the
                        // source code has already passed the checks above.
                        if (indexName < 0) continue;
                        // The name is rewritten only together with a code change. A row whose code
                        // is already correct keeps its existing name, even if that name is stale.
                        if (listItemColumn[indexName] != CQTCapChiCuc)
                        {
                            listItemColumn[indexName] = CQTCapChiCuc;
                            // A code not in the dictionary clears the name to "" rather than
                            // keeping the old text.
                            var strTenCQTChiCuc = HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy.ContainsKey(CQTCapChiCuc) ? HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy[CQTCapChiCuc] : "";
                            if (indexName1 >= 0) listItemColumn[indexName1] = strTenCQTChiCuc;
                            blnChange = true;
                        }
                        // The row is rejoined even when nothing changed. Only blnChange decides
                        // whether the file is written.
                        RowData.InnerText = GeneralFunctions.ListToString(listItemColumn, "###");
                    }
                }

                // Skipping the save when nothing changed leaves the file's bytes and timestamp
                // unchanged.
                if (blnChange)
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, Encoding.UTF8) { Formatting = Formatting.Indented })
                    {
                        xmldoc.Save(writer);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region public static void ConvertDataTinhHuyenTuCQTCungDong(string id, XmlNode itemConfig, int typeConfig, int sheetIndexConfig, FileInfo file)
        /// <summary>
        /// Derives the province and district fields of each row from its tax office codes. The
        /// province code is the first three characters of the MaCQTCapCucPath value after dots are
        /// removed. The province name comes from a reverse lookup in dicTinhTP. The district code
        /// is the MaCQTCapChiCucPath value with dots removed, kept only if it is a key of
        /// dicQuanHuyen, and its name is that key's value. Each of the four target columns is
        /// written only if it exists and differs.
        /// </summary>
        public static void ConvertDataTinhHuyenTuCQTCungDong(string id,
                                                                         XmlNode itemConfig,
                                                                         int typeConfig,
                                                                         int sheetIndexConfig,
                                                                         FileInfo file)
        {
            var tablePathConfig = itemConfig.Attributes["TablePath"] != null ? itemConfig.Attributes["TablePath"].Value.Trim() : "";
            var maCQTCapCucPath = itemConfig.Attributes["MaCQTCapCucPath"] != null ? itemConfig.Attributes["MaCQTCapCucPath"].Value.Trim() : "";
            var maCQTCapChiCucPath = itemConfig.Attributes["MaCQTCapChiCucPath"] != null ? itemConfig.Attributes["MaCQTCapChiCucPath"].Value.Trim() : "";

            //Đường dẫn cột TenTinhDiaChiThue
            var tenTinhPath = itemConfig.Attributes["TenTinhPath"] != null ? itemConfig.Attributes["TenTinhPath"].Value.Trim() : "";
            
            //Đường dẫn cột MaTinhDiaChiThue
            var maTinhPath = itemConfig.Attributes["MaTinhPath"] != null ? itemConfig.Attributes["MaTinhPath"].Value.Trim() : "";

            //Đường dẫn cột TenHuyenDiaChiThue
            var tenHuyenPath = itemConfig.Attributes["TenHuyenPath"] != null ? itemConfig.Attributes["TenHuyenPath"].Value.Trim() : "";

            //Đường dẫn cột MaHuyenDiaChiThue
            var maHuyenPath = itemConfig.Attributes["MaHuyenPath"] != null ? itemConfig.Attributes["MaHuyenPath"].Value.Trim() : "";
            
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(file.FullName);

                XmlNodeList xNodeListSection = xmldoc.SelectNodes("/Sections/Section");
                if (xNodeListSection == null) return;

                var listSection = xNodeListSection.Cast<XmlNode>().Where(x => x.ChildNodes.Count > 1);
                if (listSection == null || listSection.Count() == 0) return;

                bool blnChange = false;
                foreach (var node in listSection)
                {
                    var listRowData = node.Cast<XmlNode>().Where(x => x.Name == "RowData");
                    if (listRowData == null || listRowData.Count() == 0) continue;

                    var rowInfo = node.Cast<XmlNode>().FirstOrDefault(x => x.Name == "RowInfo");
                    if (rowInfo == null) continue;

                    var columnscheck = rowInfo.ChildNodes.Cast<XmlNode>().ToList();

                    var indexMaCQTCapCuc = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maCQTCapCucPath);
                    var indexMaCQTCapChiCuc = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maCQTCapChiCucPath);
                    var indexTenTinh = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == tenTinhPath);
                    var indexMaTinh = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maTinhPath);
                    var indexTenHuyen = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == tenHuyenPath);
                    var indexMaHuyen = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maHuyenPath);
                    if (indexMaCQTCapCuc < 0) continue;

                    foreach (var RowData in listRowData)
                    {
                        // Reset for every row, so no value carries over from the previous row.
                        string maTinh = null;

                        List<string> listItemColumn = GeneralFunctions.SplitString2(RowData.InnerText, "###");
                        var CQTCapCuc = listItemColumn[indexMaCQTCapCuc];
                        if (string.IsNullOrEmpty(CQTCapCuc) || CQTCapCuc == "0") continue;

                        // Without a MaCQTCapChiCucPath column the district code is "", which later
                        // clears the district code and name fields.
                        var CQTCapChiCuc = indexMaCQTCapChiCuc < 0? "" : listItemColumn[indexMaCQTCapChiCuc];

                        // Dots are removed before slicing. For example, "1.0123" becomes "10123",
                        // so the province code is "101" and not "1.0".
                        CQTCapCuc = CQTCapCuc.Replace(".", "");

                        CQTCapChiCuc = CQTCapChiCuc.Replace(".", "");

                        // Substring(0, 3) throws on a code shorter than three characters after dot
                        // removal, which ends the conversion of the whole file.
                        maTinh = CQTCapCuc.Substring(0, 3) ;

                        string tenTinh = "";
                        string maHuyen = "";
                        string tenHuyen = "";

                        if (!string.IsNullOrEmpty(maTinh))
                        {
                            // The table is keyed by name (value = code). When the code is not
                            // found, FirstOrDefault returns a default pair with a null key, and
                            // tenTinh stays empty.
                            var tinhInfo = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh);
                            if (!string.IsNullOrEmpty(tinhInfo.Key)) tenTinh = tinhInfo.Key;
                        }

                        if (!string.IsNullOrEmpty(CQTCapChiCuc))
                        {
                            // The office code itself serves as the district code, but only when
                            // dicQuanHuyen has it as a key; otherwise both district fields become
                            // "".
                            maHuyen = HTKKWinDictionaryDiaDanh.dicQuanHuyen.ContainsKey(CQTCapChiCuc) ? CQTCapChiCuc : "";

                            if (!string.IsNullOrEmpty(maHuyen)) tenHuyen = HTKKWinDictionaryDiaDanh.dicQuanHuyen[maHuyen];

                        }

                        // When a lookup fails, its empty result still overwrites the column, so a
                        // stale name is cleared rather than kept.
                        if (indexTenTinh >= 0 && listItemColumn[indexTenTinh] != tenTinh)
                        {
                            listItemColumn[indexTenTinh] = tenTinh;
                            blnChange = true;
                        }
                        // The province code is written even when no province name was found for
                        // it.
                        if (indexMaTinh >= 0 && listItemColumn[indexMaTinh] != maTinh)
                        {
                            listItemColumn[indexMaTinh] = maTinh;
                            blnChange = true;
                        }
                        if (indexTenHuyen >= 0 && listItemColumn[indexTenHuyen] != tenHuyen)
                        {
                            listItemColumn[indexTenHuyen] = tenHuyen;
                            blnChange = true;
                        }
                        if (indexMaHuyen >= 0 && listItemColumn[indexMaHuyen] != maHuyen)
                        {
                            listItemColumn[indexMaHuyen] = maHuyen;
                            blnChange = true;
                        }


                        // Rows are rejoined with "###" whether or not a field changed; only
                        // blnChange controls the save.
                        RowData.InnerText = GeneralFunctions.ListToString(listItemColumn, "###");
                    }
                }

                if (blnChange)
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, Encoding.UTF8) { Formatting = Formatting.Indented })
                    {
                        xmldoc.Save(writer);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region public static void ConvertDataLayTieuMucTheoHH(string id, XmlNode itemConfig, int typeConfig, int sheetIndexConfig, FileInfo file)
        /// <summary>
        /// Sets the MaTieuMucPath column of each row to the value
        /// GeneralFunctions.GetMaTieuMucByMaHH returns for the row's MaHangHoaPath value and the
        /// configured LoaiHangHoa. Sections without the goods-code column are skipped, and rows
        /// with an empty goods code are left as they are.
        /// </summary>
        public static void ConvertDataLayTieuMucTheoHH(string id,
                                                                     XmlNode itemConfig,
                                                                     int typeConfig,
                                                                     int sheetIndexConfig,
                                                                     FileInfo file)
        {
            var moPath = itemConfig.Attributes["TablePath"] != null ? itemConfig.Attributes["TablePath"].Value.Trim() : "";
            var maHangHoaPath = itemConfig.Attributes["MaHangHoaPath"] != null ? itemConfig.Attributes["MaHangHoaPath"].Value.Trim() : "";
            var loaiHangHoa = itemConfig.Attributes["LoaiHangHoa"] != null ? itemConfig.Attributes["LoaiHangHoa"].Value.Trim() : "";
            var maTieuMucPath = itemConfig.Attributes["MaTieuMucPath"] != null ? itemConfig.Attributes["MaTieuMucPath"].Value.Trim() : "";

            // Without LoaiHangHoa the method returns before the file is even opened.
            if (string.IsNullOrEmpty(loaiHangHoa)) return;

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(file.FullName);

                XmlNodeList xNodeListSection = xmldoc.SelectNodes("/Sections/Section");
                if (xNodeListSection == null) return;

                var listSection = xNodeListSection.Cast<XmlNode>().Where(x => x.ChildNodes.Count > 1);
                if (listSection == null || listSection.Count() == 0) return;

                bool blnChange = false;
                foreach (var node in listSection)
                {
                    var listRowData = node.Cast<XmlNode>().Where(x => x.Name == "RowData");
                    if (listRowData == null || listRowData.Count() == 0) continue;

                    var rowInfo = node.Cast<XmlNode>().FirstOrDefault(x => x.Name == "RowInfo");
                    if (rowInfo == null) continue;

                    var columnscheck = rowInfo.ChildNodes.Cast<XmlNode>().ToList();

                    var indexMaHH = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maHangHoaPath);
                    var indexMaTieuMuc = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == maTieuMucPath);
                    // A missing target column does not skip the section: the lookup still runs for
                    // every row, but nothing is written.
                    if (indexMaHH < 0) continue;
                    foreach (var RowData in listRowData)
                    {
                        List<string> listItemColumn = GeneralFunctions.SplitString2(RowData.InnerText, "###");
                        var maHangHoa = listItemColumn[indexMaHH];
                        if (string.IsNullOrEmpty(maHangHoa)) continue;
                        var maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(maHangHoa, loaiHangHoa);
                        // The column is overwritten only when its current text differs from the
                        // lookup result.
                        if (indexMaTieuMuc >= 0 && listItemColumn[indexMaTieuMuc] != maTieuMuc)
                        {
                            listItemColumn[indexMaTieuMuc] = maTieuMuc;
                            blnChange = true;
                        }
                        RowData.InnerText = GeneralFunctions.ListToString(listItemColumn, "###");
                    }
                }

                if (blnChange)
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, Encoding.UTF8) { Formatting = Formatting.Indented })
                    {
                        xmldoc.Save(writer);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region public static void ConvertDataSetDataStatic(string id, XmlNode itemConfig, int typeConfig, int sheetIndexConfig, FileInfo file)
        /// <summary>
        /// Writes the configured ValueStatic into the MCTPath column of every row in every
        /// qualifying section. A missing ValueStatic attribute writes "".
        /// </summary>
        public static void ConvertDataSetDataStatic(string id,
                                                                         XmlNode itemConfig,
                                                                         int typeConfig,
                                                                         int sheetIndexConfig,
                                                                         FileInfo file)
        {
            var tableID = itemConfig.Attributes["TablePath"] != null ? itemConfig.Attributes["TablePath"].Value.Trim() : "";

            var path = itemConfig.Attributes["MCTPath"] != null ? itemConfig.Attributes["MCTPath"].Value.Trim() : "";
            var valueStatic = itemConfig.Attributes["ValueStatic"] != null ? itemConfig.Attributes["ValueStatic"].Value.Trim() : "";
            // Without MCTPath the method returns before loading the file. An empty path would
            // otherwise match only columns with a blank Path.
            if (string.IsNullOrEmpty(path)) return;

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(file.FullName);

                XmlNodeList xNodeListSection = xmldoc.SelectNodes("/Sections/Section");
                if (xNodeListSection == null) return;

                var listSection = xNodeListSection.Cast<XmlNode>().Where(x => x.ChildNodes.Count > 1);
                if (listSection == null || listSection.Count() == 0) return;

                bool blnChange = false;
                foreach (var node in listSection)
                {
                    var listRowData = node.Cast<XmlNode>().Where(x => x.Name == "RowData");
                    if (listRowData == null || listRowData.Count() == 0) continue;

                    var rowInfo = node.Cast<XmlNode>().FirstOrDefault(x => x.Name == "RowInfo");
                    if (rowInfo == null) continue;

                    var columnscheck = rowInfo.ChildNodes.Cast<XmlNode>().ToList();

                    // Sections lacking the column are not skipped; their rows are just rejoined
                    // unchanged.
                    var indexColumn = columnscheck.FindIndex(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == path);

                    foreach (var RowData in listRowData)
                    {
                        List<string> listItemColumn = GeneralFunctions.SplitString2(RowData.InnerText, "###");
                        var value = indexColumn >= 0 ? listItemColumn[indexColumn] : null;
                        // Comparing first means a file already holding the value everywhere is not
                        // rewritten.
                        if (indexColumn >= 0 && listItemColumn[indexColumn] != valueStatic)
                        {
                            listItemColumn[indexColumn] = valueStatic;
                            blnChange = true;
                        }

                        RowData.InnerText = GeneralFunctions.ListToString(listItemColumn, "###");
                    }
                }

                if (blnChange)
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, Encoding.UTF8) { Formatting = Formatting.Indented })
                    {
                        xmldoc.Save(writer);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region public static List<FileInfo> GetAllPathDatafile(string dataFileMenu, string versionXML)
        /// <summary>
        /// Collects the data files of the current taxpayer, whose folder is HTKKConfig.DATAFILES
        /// joined with WinSettings.HTKKHeaderInfo.mst. A file is kept when its name contains
        /// dataFileMenu and ends with versionXML plus ".xml". For example, with dataFileMenu "X"
        /// and versionXML "201", "aX_201.xml" is kept and "aX_200.xml" is dropped.
        /// </summary>
        public static List<FileInfo> GetAllPathDatafile(string dataFileMenu, string versionXML)
        {
            List<FileInfo> listFilePart = new List<FileInfo>();
            try
            {
                var mstPath = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst;
                DirectoryInfo dir = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst);
                // GetFiles narrows by the file name part first; the suffix test below then
                // enforces the version.
                foreach (var file in dir.GetFiles("*" + dataFileMenu + "*.xml"))
                {
                    // EndsWith is case-sensitive here, unlike the folder pattern on Windows, so
                    // the version suffix must match in case.
                    if (!file.Name.EndsWith(versionXML + ".xml")) continue;

                    listFilePart.Add(file);
                }
            }
            catch (Exception ex)
            {
                // A missing taxpayer folder or any other error is logged and yields the files
                // gathered so far, often an empty list.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return listFilePart;
        }
        #endregion

        #region public static void GetInfoInMenu(string id, int sheetIndexConfig, ref string versionXML, ref string versionKHBS, ref string dataFileMenu)
        /// <summary>
        /// Reads the version values and data file name for menu entry id from Menu.xml. The ref
        /// arguments keep their incoming values when the file or entry is missing.
        /// </summary>
        public static void GetInfoInMenu(string id,
                                                    int sheetIndexConfig,
                                                    ref string versionXML,
                                                    ref string versionKHBS,
                                                    ref string dataFileMenu)
        {
            // A relative name, so the file is resolved against the current working directory.
            var filename = "Menu.xml";
            try
            {
                if (File.Exists(filename))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(HTKKFile.LoadFile(filename));
                    var xNodeList = xmlDoc.SelectNodes("/Root/Menu");
                    // The first Menu whose ID equals id exactly is used. If none matches, all
                    // three ref values keep what the caller passed.
                    var node = xNodeList.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["ID"] != null && x.Attributes["ID"].Value == id);
                    if (node == null) return;

                    // Dots are removed so the version matches file name suffixes; for example,
                    // "2.0.1" becomes "201". A missing attribute overwrites the caller's value
                    // with "".
                    versionXML = node.Attributes["VersionXML"] != null ? node.Attributes["VersionXML"].Value.Replace(".", "") : "";
                    versionKHBS = node.Attributes["VersionKHBS"] != null ? node.Attributes["VersionKHBS"].Value.Replace(".", "") : "";
                    // Each child of the menu node is searched for a child at position
                    // sheetIndexConfig. A later match overwrites an earlier one, so the last child
                    // with enough children wins.
                    foreach (XmlNode item in node.ChildNodes)
                    {
                        for (int i = 0; i < item.ChildNodes.Count; i++)
                        {
                            if (i == sheetIndexConfig)
                            {
                                // A matching node without a DataFile attribute sets dataFileMenu
                                // to "".
                                dataFileMenu = item.ChildNodes[i].Attributes["DataFile"] != null ? item.ChildNodes[i].Attributes["DataFile"].Value.Trim() : "";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region public static Boolean SetToAllRowData(ref IEnumerable<XmlNode> RowData, int colIndex, string value)
        /// <summary>
        /// Sets field colIndex of every row to value and returns whether any row actually changed.
        /// Rows with too few fields are left as they are but still rejoined. The ref parameter is
        /// only read, never reassigned. On an exception, rows already processed keep their new
        /// text, and the result reflects changes up to that point.
        /// </summary>
        public static Boolean SetToAllRowData(ref IEnumerable<XmlNode> RowData, int colIndex, string value)
        {
            Boolean blnChange = false;
            try
            {
                foreach (var row in RowData)
                {
                    List<string> listItemColumn = GeneralFunctions.SplitString2(row.InnerText, "###");
                    // This length check keeps a short row from throwing, unlike the converters
                    // above.
                    if (listItemColumn.Count > colIndex)
                    {
                        if (listItemColumn[colIndex] != value)
                        {
                            listItemColumn[colIndex] = value;
                            blnChange = true;
                        }
                    }

                    row.InnerText = GeneralFunctions.ListToString(listItemColumn, "###");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return blnChange;
        }
        #endregion

        #region public static void SetAttributeDataStatic(string id, XmlNode itemConfig, int sheetIndexConfig, FileInfo file)
        /// <summary>
        /// Sets the attribute named in Attribute to ValueStatic on every Cell whose trimmed Path
        /// equals MCTPath, adding the attribute when absent. Any match marks the file as changed,
        /// so it is saved even if every value was already equal.
        /// </summary>
        public static void SetAttributeDataStatic(string id, XmlNode itemConfig, int sheetIndexConfig, FileInfo file)
        {
            var path = itemConfig.Attributes["MCTPath"] != null ? itemConfig.Attributes["MCTPath"].Value.Trim() : "";
            var attribute = itemConfig.Attributes["Attribute"] != null ? itemConfig.Attributes["Attribute"].Value.Trim() : "";
            var valueStatic = itemConfig.Attributes["ValueStatic"] != null ? itemConfig.Attributes["ValueStatic"].Value.Trim() : "";

            if (string.IsNullOrEmpty(path)) return;

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(file.FullName);

                // Only Cell nodes under Sections/Section/Cells are searched; row data is not
                // touched.
                XmlNodeList xNodeListSection = xmldoc.SelectNodes("/Sections/Section/Cells/Cell");
                if (xNodeListSection == null || xNodeListSection.Count == 0) return;

                var cells = xNodeListSection.Cast<XmlNode>().Where(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == path);
                // No matching cell means no write, because the method returns here.
                if (cells == null || cells.Count() == 0) return;

                bool blnChange = false;
                foreach (var item in cells)
                {
                    if (item.Attributes[attribute] != null)
                        item.Attributes[attribute].Value = valueStatic;
                    else
                    {
                        // The attribute is created by the cell's own document, because XmlDocument
                        // will not append an attribute that belongs to another document.
                        XmlDocument doc = item.OwnerDocument;
                        XmlAttribute attr = doc.CreateAttribute(attribute);
                        attr.Value = valueStatic;
                        item.Attributes.Append(attr);
                    }

                    blnChange = true;
                }

                if (blnChange)
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, Encoding.UTF8) { Formatting = Formatting.Indented })
                    {
                        xmldoc.Save(writer);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region public static void DeleteCellSameSInfoStatic(FileInfo file)
        /// <summary>
        /// Removes duplicate Cell nodes that share a Path, keeping the first in document order.
        /// Cells with no Path or an empty Path are ignored. The file is saved whenever any
        /// duplicate group was found.
        /// </summary>
        public static void DeleteCellSameSInfoStatic(FileInfo file)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(file.FullName);

                XmlNodeList xNodeListSection = xmldoc.SelectNodes("/Sections/Section/Cells/Cell");
                if (xNodeListSection == null || xNodeListSection.Count == 0) return;

                bool blnChange = false;
                foreach (XmlNode item in xNodeListSection)
                {
                    var path = item.Attributes["Path"] != null ? item.Attributes["Path"].Value : "";
                    if (string.IsNullOrEmpty(path)) continue;

                    // The comparison is exact and untrimmed, so paths that differ only in
                    // surrounding spaces are not treated as duplicates.
                    var list = xNodeListSection.Cast<XmlNode>().Where(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value == path).ToList();
                    if (list != null && list.Count() > 1)
                    {
                        for (int i = 1; i < list.Count; i++)
                        {
                            // A node already detached by an earlier pass over the same Path has no
                            // parent, and this check skips it rather than calling RemoveChild on
                            // null.
                            if (list != null && list[i] != null && list[i].ParentNode != null)
                                list[i].ParentNode.RemoveChild(list[i]);
                        }

                        // Reaching this branch again for a later member of an already-handled
                        // group still sets the flag; it only decides whether the file is saved.
                        blnChange = true;
                    }
                }

                if (blnChange)
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        xmldoc.Save(writer);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
