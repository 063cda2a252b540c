/*
 * Loads one sheet of a tax form from a static XML template and overlays saved values streamed from
 * the taxpayer's data file. It also reads sheet attributes from Menu.xml and rewrites stored data
 * files in place when their layout must change. GetDataFromDatafileLarge builds the sheet from the
 * template and calls addInfoMenuToSheetInfo, which calls getMenuChildenAttrById for each
 * attribute. It then overlays table rows and static cells from the data file, falling back to the
 * previous supplementary file when the current one is absent. The rewrite methods scan the
 * taxpayer's folder under HTKKConfig.DATAFILES, filter files by name, keep a first copy in a BK
 * subfolder and overwrite the original as indented UTF-8. Everything here reads shared WinSettings
 * state (menu ID, taxpayer code, period and form version), which must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HTKK;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Linq;

namespace HTKK
{
    public partial class WinFnProcess
    {
        /// <summary>
        /// Returns the sheet at sheetIndex of the current menu, or null if any step throws; the
        /// exception is logged. With getOnlyTemplate true, only the template plus the menu
        /// attributes is returned. With it false, tables and static cells are filled from the data
        /// file when one can be found.
        /// </summary>
        public static TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo GetDataFromDatafileLarge(int sheetIndex, bool getOnlyTemplate)
        {
            try
            {
                // Taxpayer folder with a trailing backslash; GetFileNameBySheet combines it with
                // the period, data file name and version to form the dynamic path.
                string fullVesionPath = TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\";
                string dataFileName = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "DataFile");
                // Template path: the DataFile attribute plus the XML version with its dots
                // removed, so version "2.1.0" gives "<DataFile>_210.xml" under the Xml template
                // folder.
                string pathStatic = TAX.HTKK.Utilities.Core.HTKKConfig.INTERFACE_TEMPLATES + "\\Xml\\" + dataFileName + "_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                string pathDynamic = WinDoWorkEvent.GetFileNameBySheet(WinSettings.TTPeriodInfo, dataFileName, fullVesionPath, WinSettings.ToKhaiInfo.VersionXML);


                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = new TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo();
                // The template is loaded first because its Tables list decides which sections of
                // the data file are accepted.
                sInfo.GetDetailSheetInfo(pathStatic);
                sInfo = addInfoMenuToSheetInfo(sInfo, sheetIndex);
                #region Bổ sung lấy kỳ trước//09-01-2015 
                // For a supplementary declaration ("B") with no file of its own, the path is
                // pointed at the previous supplement. "bs3_" becomes "bs2_", and "bs1_" is removed
                // so the original declaration's file is used. With no "bs…_" segment, or no number
                // in it, only the template is returned.
                if (WinSettings.TTPeriodInfo.LoaiToKhai == "B" && !System.IO.File.Exists(pathDynamic) && !getOnlyTemplate)
                {
                    var regex = System.Text.RegularExpressions.Regex.Match(pathDynamic, "bs[^_]*_");
                    if (!regex.Success)
                    {
                        return sInfo;
                    }
                    string so_lan_bo_sung = TAX.HTKK.Business.GeneralFunctions.GetNumberInString(regex.Value);
                    if (string.IsNullOrEmpty(so_lan_bo_sung)) return sInfo;
                    if (so_lan_bo_sung == "1") pathDynamic = pathDynamic.Replace("bs" + so_lan_bo_sung + "_", "");
                    else pathDynamic = pathDynamic.Replace("bs" + so_lan_bo_sung + "_", "bs" + (Convert.ToInt32(so_lan_bo_sung) - 1) + "_");
                }
                // Same fallback for type "T" using the "tt…_" segment. It runs even when
                // getOnlyTemplate is true, but the rewritten path is only read under the check
                // below.
                if (WinSettings.TTPeriodInfo.LoaiToKhai == "T") //09-01-2015 
                {
                    if (!System.IO.File.Exists(pathDynamic))
                    {
                        var regex = System.Text.RegularExpressions.Regex.Match(pathDynamic, "tt[^_]*_");
                        if (!regex.Success)
                        {
                            return sInfo;
                        }
                        string so_lan_tt = TAX.HTKK.Business.GeneralFunctions.GetNumberInString(regex.Value);
                        if (string.IsNullOrEmpty(so_lan_tt)) return sInfo;
                        if (so_lan_tt == "1") pathDynamic = pathDynamic.Replace("tt" + so_lan_tt + "_", "");
                        else pathDynamic = pathDynamic.Replace("tt" + so_lan_tt + "_", "tt" + (Convert.ToInt32(so_lan_tt) - 1) + "_");

                    }
                }
                #endregion
                // The rewritten path is tried only once; if that file is also absent, the template
                // is returned unchanged.
                if (System.IO.File.Exists(pathDynamic) && !getOnlyTemplate)
                {
                    // With no template tables, nothing is overlaid and the template's static cells
                    // are kept. Otherwise they are cleared so that only cells from the data file
                    // remain.
                    if (sInfo.Tables.Count == 0) return sInfo;
                    sInfo.StaticCells.Clear();
                    // A forward-only XmlReader keeps large files out of memory. The flags below
                    // track which Section the reader is inside.
                    XmlReader xmlReader = XmlReader.Create(pathDynamic);
                    bool isStatic = false;

                    bool isDynamicSection = false;
                    bool isDynamicInTable = false;
                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo currentTable = null;
                    while (xmlReader.Read())
                    {
                        // At each Section start, a TablePath matching a template table makes it
                        // the current table and clears its rows, so the file's rows replace the
                        // template's. An unmatched TablePath sets currentTable to null and skips
                        // the rest of this iteration, including the Dynamic check further down.
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Section")
                        {
                            isDynamicSection = true;
                            isDynamicInTable = false;
                            string tablePath = xmlReader.GetAttribute("TablePath");
                            if (!string.IsNullOrEmpty(tablePath))
                            {
                                currentTable = sInfo.Tables.Find(x => x.TablePath == tablePath);
                                if (currentTable == null)
                                {
                                    continue;
                                }
                                currentTable.RowsValues.Clear();
                            }

                            // Rows and locations are only taken while the open section's TablePath
                            // equals the current table's path.
                            if (currentTable != null && tablePath == currentTable.TablePath)
                            {
                                isDynamicInTable = true;
                            }

                        }
                        // Each location value is read with ReadElementContentAsString, which moves
                        // the reader past the element. A non-numeric value makes Convert.ToInt32
                        // throw, so the whole method returns null.
                        if (isDynamicSection && isDynamicInTable && xmlReader.NodeType == XmlNodeType.Element && currentTable != null)
                        {
                            if (xmlReader.Name == "TableTemplateRowStart") currentTable.Location.TableTemplateRowStart = Convert.ToInt32(xmlReader.ReadElementContentAsString());
                            if (xmlReader.Name == "TableReportRowStart") currentTable.Location.TableReportRowStart = Convert.ToInt32(xmlReader.ReadElementContentAsString());
                            if (xmlReader.Name == "DataLocationTemplateRowStart") currentTable.Location.DataLocationTemplateRowStart = Convert.ToInt32(xmlReader.ReadElementContentAsString());
                            if (xmlReader.Name == "DataLocationReportRowStart") currentTable.Location.DataLocationReportRowStart = Convert.ToInt32(xmlReader.ReadElementContentAsString());
                            if (xmlReader.Name == "DataLocationTaiBangKeRowStart") currentTable.Location.DataLocationTaiBangKeRowStart = Convert.ToInt32(xmlReader.ReadElementContentAsString());
                        }
                        // A RowData element becomes one row. Its inner XML is split on "###" with
                        // empty parts kept, so "a###b###" gives three columns: "a", "b" and "".
                        if (isDynamicSection && isDynamicInTable && xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "RowData" && currentTable != null)
                        {
                            try
                            {
                                TAX.HTKK.Utilities.Entity.HTKKCMCRowValue RowData = new TAX.HTKK.Utilities.Entity.HTKKCMCRowValue();
                                string _temp = xmlReader.ReadInnerXml();
                                var values = _temp.Split(new string[] { "###" }, StringSplitOptions.None);
                                RowData.RowValue = values.ToList();
                                currentTable.RowsValues.Add(RowData);
                            }
                            catch (Exception ex) { TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); var values = xmlReader.ReadInnerXml(); }
                        }

                        // The flags are reset at a Section end only when a table is current.
                        if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == "Section")
                        {
                            if (currentTable != null)
                            {
                                isDynamicSection = false;
                                isDynamicInTable = false;
                            }
                        }
                        // isStatic is set only at a Section start, from Dynamic="0". It stays in
                        // force for every Cell read until the next Section element.
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Section")
                        {
                            string _dynamic = xmlReader.GetAttribute("Dynamic");
                            isStatic = _dynamic == "0";
                        }
                        // ReadNode consumes the whole Cell element; GetStaticCellInfo turns it
                        // into a static cell entry.
                        if (isStatic && xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Cell")
                        {
                            XmlDocument doc = new XmlDocument();
                            XmlNode node = doc.ReadNode(xmlReader);
                            if (node != null)
                            {
                                sInfo.StaticCells.Add(sInfo.GetStaticCellInfo(node));
                            }
                        }
                    }
                    // Closes the data file on the normal path.
                    xmlReader.Close();

                }
                return sInfo;
            }
            catch (Exception ex)
            {
                // Callers receive null on failure and must check for it before using the sheet.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Copies six attributes of the sheet at sheetIndex in the current menu onto sInfo and
        /// returns the same instance. Each lookup reloads Menu.xml, so one call loads the file six
        /// times.
        /// </summary>
        public static TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo addInfoMenuToSheetInfo(TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo, int sheetIndex)
        {
            sInfo.SheetName = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "SheetName");
            sInfo.TaiDuLieuRatLon = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "TaiDuLieuRatLon");
            sInfo.DataFile = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "DataFile");
            sInfo.Active = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "Active");
            sInfo.XMLnode = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "XMLnode");
            sInfo.RowTTDLT = getMenuChildenAttrById(WinSettings.MenuID, sheetIndex, "RowTTDLT");
            return sInfo;
        }

        /// <summary>
        /// Returns the named attribute of the first Menu element whose ID equals id. Returns ""
        /// when no menu matches and null when the menu lacks that attribute. Menu.xml is loaded
        /// from the working directory on every call.
        /// </summary>
        public static string getMenuHeaderAttrById(string id, string getNameAttr)
        {
            string config_path = "Menu.xml";
            XDocument srcTree = XDocument.Load(config_path);

            XElement newTree = srcTree.Descendants("Menu")
                .FirstOrDefault(d => d.Attribute("ID").Value == id);
            if (newTree != null)
            {
                string valueAttr = (string)newTree.Attribute(getNameAttr);
                return valueAttr;
            }
            return "";
        }

        /// <summary>
        /// sheetIndex is a zero-based position among all Sheet descendants of the matching menu, in
        /// document order. An index at or past the count returns "", and so does an unknown menu
        /// ID.
        /// </summary>
        public static string getMenuChildenAttrById(string id, int sheetIndex, string getNameAttr)
        {
            string config_path = "Menu.xml";
            XDocument srcTree = XDocument.Load(config_path);

            XElement newTree = srcTree.Descendants("Menu")
                .FirstOrDefault(d => d.Attribute("ID").Value == id);

            if (newTree != null)
            {
                List<XElement> childElementArr = newTree.Descendants("Sheet").ToList();
                if (sheetIndex < childElementArr.Count)
                {
                    string valueAttr = (string)childElementArr[sheetIndex].Attribute(getNameAttr);
                    return valueAttr;
                }

            }
            return "";
        }

        /// <summary>
        /// For each current-version 03_TNDN_TT80 file that is not a KHBS file, moves the ctC7 total
        /// into ctC7_thuNhap and deletes the ctC7, ten_loaiMien and ma_loaiMien cells. It writes
        /// the exemption name, the ctC2 number and the exemption code into the exemption table's
        /// first row.
        /// </summary>
        public static void FixStaticToDynamic03TNDN_Tk(int versionApp, string versionXmlNew)
        {
            System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
            foreach (System.IO.FileInfo file in folder.GetFiles("*03_TNDN_TT80*.xml"))
            {
                // The name must end with the new version, e.g. versionXmlNew "210" needs
                // "…210.xml". Files containing "KHBS" are left alone.
                if (!file.Name.EndsWith(versionXmlNew + ".xml") || file.Name.Contains("KHBS")) continue;
                XmlDocument doc = new XmlDocument();
                // With XmlResolver null, no external resources are fetched while the file is
                // parsed.
                doc.XmlResolver = null;
                doc.Load(file.FullName);
                bool _flag = false;

                #region Thay doi CSTHU du phong
                // GetValueByAttributes reads from the file on disk, so these values are unaffected
                // by the node removals made to doc below.
                string TongCSThu = TAX.HTKK.Utilities.Core.HTKKFile.GetValueByAttributes(file.FullName, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7']");
                // An empty ctC7 skips this file, and the remaining files are still processed in
                // this call.
                if (string.IsNullOrEmpty(TongCSThu)) continue;

                var cell_sections = doc.SelectNodes("/Sections/Section");
                string TABLEPATH_MIENGIAM = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/dsThMienThue/thMienThue";
                // These values are captured before their cells are removed, because they are
                // rewritten into the exemption table row afterwards.
                string TenMienGiam = TAX.HTKK.Utilities.Core.HTKKFile.GetValueByAttributes(file.FullName, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_loaiMien']");
                string MaMienGiam = TAX.HTKK.Utilities.Core.HTKKFile.GetValueByAttributes(file.FullName, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_loaiMien']");
                string SoMienGiam = TAX.HTKK.Utilities.Core.HTKKFile.GetValueByAttributes(file.FullName, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC2']");
                ////Xoa cum config
                var cell_TenMienGiams = doc.SelectNodes("/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_loaiMien']");
                if (cell_TenMienGiams != null && cell_TenMienGiams.Count > 0)
                {
                    foreach (XmlNode note in cell_TenMienGiams)
                    {
                        note.ParentNode.RemoveChild(note);
                        _flag = true;
                    }
                }

                var cell_MaMienGiams = doc.SelectNodes("/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_loaiMien']");
                if (cell_MaMienGiams != null && cell_MaMienGiams.Count > 0)
                {
                    foreach (XmlNode note in cell_MaMienGiams)
                    {
                        note.ParentNode.RemoveChild(note);
                        _flag = true;
                    }
                }
                //CTieuTKhaiChinh
                var cells = doc.SelectNodes("Sections/Section/Cells/Cell");
                var cCell_ctX = cells.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7_thuNhap");
                // Without a ctC7_thuNhap cell the file is skipped and never saved, so the removals
                // already made to doc are discarded.
                if (cCell_ctX == null) continue;
                //update new
                cCell_ctX.Attributes["Value"].Value = TongCSThu;
                //Xoa cum config
                var cell_ctC7s = doc.SelectNodes("/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7']");
                if (cell_ctC7s != null && cell_ctC7s.Count > 0)
                {
                    foreach (XmlNode note in cell_ctC7s)
                    {
                        note.ParentNode.RemoveChild(note);
                        _flag = true;
                    }
                }
                //Xu ly moi
                foreach (XmlNode cell_section in cell_sections)
                {
                    // Only the first RowData child of the exemption table is overwritten, in the
                    // order name, number, code, e.g. "A###5###X".
                    if (cell_section.Attributes["TablePath"] != null && cell_section.Attributes["TablePath"].Value == TABLEPATH_MIENGIAM)
                    {
                        foreach (XmlNode cRow in cell_section.ChildNodes)
                            if (cRow.Name.Contains("RowData"))
                            {
                                cRow.InnerText = TenMienGiam + "###" + SoMienGiam + "###" + MaMienGiam;
                                _flag = true;
                                break;
                            }
                    }
                }
                #endregion

                // Saving happens only if a cell was removed or a row rewritten. The backup is
                // copied before doc is written, so it holds the file as it was before this change.
                if (_flag)
                {
                    string fullpathBK = file.DirectoryName + "/BK/du_lieu_" + file.Name;
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullpathBK));//dự phong, vì đây có thể là lần đầu tiên hệ cải dữ liệu đến version 7.3
                    if (!System.IO.File.Exists(fullpathBK))
                    {
                        System.IO.File.Copy(file.FullName, fullpathBK, true);
                    }
                    // Overwrites the original file as indented UTF-8.
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, System.Text.Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        doc.Save(writer);
                    }
                }
            }
        }
        /// <summary>
        /// In every matching data file, sets the attribute named by Attributes to valueNew on the
        /// first Cell whose Path equals path. A positive versionApp skips files already at that
        /// version or newer.
        /// </summary>
        public static void ReplaceDataFileStaticCommon(string dataFileName, string versionXml, int versionApp, string path, string Attributes, string valueNew)
        {
            string Path = string.Empty;
            string fileName = string.Empty;
            string newFileName = string.Empty;
            string fullpathBackup = string.Empty;
            string fullpathNewSave = string.Empty;
            try
            {
                System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                string pathBackup = TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                // The BK folder is created up front because the backup copy below needs it.
                if (!System.IO.Directory.Exists(pathBackup)) System.IO.Directory.CreateDirectory(pathBackup);
                // Candidates must contain dataFileName and end with versionXml plus ".xml".
                foreach (System.IO.FileInfo file in folder.GetFiles("*" + dataFileName + "*.xml"))
                {
                    if (!file.Name.EndsWith(versionXml + ".xml")) continue;
                    fileName = file.Name;
                    fullpathBackup = file.DirectoryName + "\\BK\\" + fileName;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(TAX.HTKK.Utilities.Core.HTKKFile.LoadFile(file.FullName));
                    var section = doc.SelectSingleNode("/Sections");
                    if (section != null && versionApp > 0)
                    {
                        string versionFile = section.Attributes["Version"].Value.Replace(".", "");
                        // The Sections Version with dots removed is compared as a number. "7.3"
                        // gives 73, which is skipped for versionApp 73 but processed for 74.
                        if (!string.IsNullOrEmpty(versionFile) && Convert.ToInt32(versionFile) >= versionApp) continue;
                    }
                    var cells = doc.SelectNodes("/Sections/Section");
                    if (cells == null || cells.Count == 0) continue;
                    var cells2 = doc.SelectNodes("Sections/Section/Cells/Cell");
                    // Only the first cell with the given Path is changed, even if several share
                    // it.
                    var R = cells2.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value == path);
                    if (R == null) continue;
                    //update new
                    R.Attributes[Attributes].Value = valueNew;
                    // A backup is made only if none exists, so the oldest copy of the file is
                    // kept.
                    if (!System.IO.File.Exists(fullpathBackup))
                    {
                        System.IO.File.Copy(file.FullName, fullpathBackup, true);
                    }
                    newFileName = TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileName;
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, System.Text.Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        doc.Save(writer);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole scan. It is logged twice, and files after the
                // failing one are left unchanged.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                TAX.HTKK.Utilities.Core.HTKKFile.LogRun(System.Reflection.MethodBase.GetCurrentMethod().Name, "Loi replace datafile: " + Path);
            }
        }
        /// <summary>
        /// In every matching data file, replaces column indexCol of every RowData row in each
        /// Section whose TablePath equals tablePath. Unlike the static variant, no version check is
        /// made.
        /// </summary>
        public static void ReplaceDataFileDinamicCommon(string dataFileName, string versionXml, int versionApp, string tablePath, int indexCol, string valueNew)
        {
            string Path = string.Empty;
            string fileName = string.Empty;
            string newFileName = string.Empty;
            string fullpathBackup = string.Empty;
            string fullpathNewSave = string.Empty;
            try
            {
                System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);

                string pathBackup = TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                if (!System.IO.Directory.Exists(pathBackup)) System.IO.Directory.CreateDirectory(pathBackup);
                foreach (System.IO.FileInfo file in folder.GetFiles("*" + dataFileName + "*.xml"))
                {
                    if (!file.Name.EndsWith(versionXml + ".xml")) continue;
                    fileName = file.Name;
                    fullpathBackup = file.DirectoryName + "\\BK\\" + fileName;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(TAX.HTKK.Utilities.Core.HTKKFile.LoadFile(file.FullName));
                    var cells = doc.SelectNodes("/Sections/Section");
                    if (cells == null || cells.Count == 0) continue;
                    //update new
                    bool flagSave = false;
                    foreach (XmlNode c in cells)
                    {
                        if (c.Attributes["TablePath"] != null && c.Attributes["TablePath"].Value == tablePath)
                            foreach (XmlNode cRow in c.ChildNodes)
                                if (cRow.Name.IndexOf("RowData") >= 0)
                                {
                                    // Rowdata is a List<string>, so indexCol is zero-based. A row
                                    // with fewer columns throws, and the catch below then ends the
                                    // scan.
                                    List<string> Rowdata = TAX.HTKK.Business.GeneralFunctions.SplitString2(cRow.InnerText, "###");
                                    Rowdata[indexCol] = valueNew;
                                    cRow.InnerText = TAX.HTKK.Business.GeneralFunctions.ListToString(Rowdata, "###");
                                    flagSave = true;
                                }
                    }
                    // A file is backed up and saved only when at least one row was changed.
                    if (flagSave)
                    {
                        if (!System.IO.File.Exists(fullpathBackup))
                        {
                            System.IO.File.Copy(file.FullName, fullpathBackup, true);
                        }
                        newFileName = TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileName;
                        using (XmlTextWriter writer = new XmlTextWriter(file.FullName, System.Text.Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            doc.Save(writer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the exception; files not yet reached in the loop stay
                // unchanged.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                TAX.HTKK.Utilities.Core.HTKKFile.LogRun(System.Reflection.MethodBase.GetCurrentMethod().Name, "Loi replace datafile: " + Path);
            }
        }

        /// <summary>
        /// Converts stored investment-project data to a new row layout, but only while the app
        /// version with dots removed is at most 580. For example, "5.8.0" gives 580 and runs, while
        /// "5.8.1" gives 581 and returns at once.
        /// </summary>
        public static void convertDuLieuDuAnDauTu(string fileName, string VersionApp)
        {
            /**
             * ADD version 5.8 26/04/2016
             * */
            try
            {
                if (Convert.ToInt32(VersionApp.Replace(".", "")) > 580) return;
                System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                foreach (System.IO.FileInfo file in folder.GetFiles("*" + fileName + "*.xml"))
                {
                    // Each matching file is copied to BK before it is checked, even if it will not
                    // be converted. The BK folder is not created here and must already exist.
                    string fullpathBK = file.DirectoryName + "\\BK\\" + file.Name;
                    if (!System.IO.File.Exists(fullpathBK))
                    {
                        System.IO.File.Copy(file.FullName, fullpathBK, true);
                    }
                    // The current template for fileName supplies the replacement RowInfo block.
                    string newFileName = TAX.HTKK.Utilities.Core.HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + fileName + ".xml";
                    XDocument doc = XDocument.Load(file.FullName);
                    XDocument newDoc = XDocument.Load(newFileName);

                    // Conversion applies only when a RowInfo cell has Controltype "6". A file
                    // without one is skipped, and the remaining files are still checked.
                    bool isExistsCellC6dduan = doc.Descendants("RowInfo").Elements("Cell").Any(cell => (string)cell.Attribute("Controltype") == "6");
                    if (!isExistsCellC6dduan)
                    {
                        continue;
                    }
                    var RowInfo = doc.Descendants("RowInfo").FirstOrDefault();
                    var newRowInfo = newDoc.Descendants("RowInfo").FirstOrDefault();
                    if (RowInfo != null && newRowInfo != null)
                    {
                        // new XElement makes a deep copy, so the template document is left
                        // untouched. The data file's first RowInfo is swapped for the template's.
                        RowInfo.ReplaceWith(new XElement(newRowInfo));
                    }
                    else
                    {
                        // If either file has no RowInfo, the method returns and files not yet
                        // reached are not checked.
                        return;
                    }
                    //replate row data
                    var rowDatas = doc.Descendants("RowData");
                    foreach (var rowData in rowDatas)
                    {
                        var fields = TAX.HTKK.Business.GeneralFunctions.SplitString2(rowData.Value, "###");
                        // Removes the columns at indexes 7 and 8, then inserts two empty columns
                        // at indexes 13 and 14. Sixteen fields f0..f15 become f0..f6, f9..f14, "",
                        // "", f15. A row needs at least 15 fields, or the list operations throw
                        // and the scan stops.
                        fields.RemoveAt(7); fields.RemoveAt(7);
                        fields.Insert(13, "");fields.Insert(14, "");
                        rowData.Value = TAX.HTKK.Business.GeneralFunctions.ListToString(fields, "###");
                    }

                    //save new content
                    string pathnew = TAX.HTKK.Utilities.Core.HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileName + ".xml";
                    // Overwrites the original data file with the converted content as indented
                    // UTF-8.
                    using (XmlTextWriter writer = new XmlTextWriter(file.FullName, System.Text.Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        doc.Save(writer);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and files not yet reached in the loop stay unconverted.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
