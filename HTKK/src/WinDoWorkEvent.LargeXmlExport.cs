/*
 * Exports declaration sheets to XML, with a streaming path for sheets whose TaiDuLieuRatLon flag
 * is "1", where table rows go straight to an XmlWriter instead of a whole XmlDocument.
 * WinDoWorkExportXML_Large walks the sheets in index order. Ordinary sheets are built as documents
 * and appended under the PLuc node of the saved output file, and sheet 0 adds the common header.
 * Flagged sheets are streamed by a recursive template walk: writeLargeToKhaiNode copies template
 * nodes until a node's path matches a configured TablePath, then writeLargeTable clones the table
 * template per row, fills it with setLargeRowValue and writes it out with tracked default
 * namespaces. Helpers also work out saved or supplementary file names and read table column names
 * from a template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

using Ionic.Zip;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {

        /// <summary>
        /// Returns "_NN" plus the current TieuMucHachToanVal when a business-line catalogue entry
        /// exists, else "". As a side effect it overwrites NganhNgheKinhDoanh with the third "###"
        /// field of that entry. Example: a lookup result "a###b###c" splits into three parts, so
        /// NganhNgheKinhDoanh becomes "c" and the suffix is returned.
        /// </summary>
        public static string neuCoNganhNgheKD()
        {
            // Both period values must be set, because the catalogue key below is built from the
            // tieu muc value.
            if (string.IsNullOrEmpty(WinSettings.TTPeriodInfo.NganhNgheKinhDoanh) || string.IsNullOrEmpty(WinSettings.TTPeriodInfo.TieuMucHachToanVal))
                return "";

            string strMenuGroup = "";
            string strMenuCode = "";
            string strMenuName = "";

            // Only strMenuName is used afterwards; it is filled through the ref parameter and
            // forms the first half of the lookup key.
            WinFnProcess.GetInfoInMenu(WinSettings.MenuID, 0, ref strMenuGroup, ref strMenuCode, ref strMenuName);

            // The key has the form menuName###tieuMuc, matching the separator used to split the
            // result.
            string strValueNganhNghe = TAX.HTKK.Business.GeneralFunctions.GetCatalogueDMNNKDItem(strMenuName + "###" + WinSettings.TTPeriodInfo.TieuMucHachToanVal);
            if (!string.IsNullOrEmpty(strValueNganhNghe))
            {
                string strNewTieuMuc = WinSettings.TTPeriodInfo.TieuMucHachToanVal;
                string[] strValues = strValueNganhNghe.Split(new string[] { "###" }, StringSplitOptions.None);
                // Fewer than three fields means no business line can be read, so nothing is
                // changed and "" is returned.
                if (strValues.Length > 2)
                {
                    WinSettings.TTPeriodInfo.NganhNgheKinhDoanh = strValues[2];
                    return ("_NN" + strNewTieuMuc);
                }
            }

            return "";
        }


        /// <summary>
        /// Builds the path of the XML file to load for a supplementary ("B") or "T" declaration
        /// from the last backslash segment of sDataFile. A saved-file load points at the current
        /// round's prefixed file; a fresh load points at the previous round's file. sFolder is
        /// concatenated directly, so it must already end with a separator. An empty sDataFile gives
        /// "".
        /// </summary>
        public static string GetFileNameLoadKhbsNew(HTKKPeriodInfo periodInfor, string sDataFile, string sFolder, bool isLoadSavedFile)
        {
            if (string.IsNullOrEmpty(sDataFile))
                return "";

            // Only the text after the last backslash is kept; a path with no backslash is used
            // whole as the file name.
            string[] lstDataFile = sDataFile.Split('\\');
            string filename = lstDataFile[lstDataFile.Length - 1];
            string xmlFilePath = sFolder + filename;

            // XML saved file
            if (isLoadSavedFile && sDataFile.IndexOf("bs" + periodInfor.SoLan) >= 0) return xmlFilePath;
            // For a saved-file load, a name that already contains "bs" or "tt" followed by the
            // round number is taken as already prefixed and is returned unchanged.
            if (isLoadSavedFile && sDataFile.IndexOf("tt" + periodInfor.SoLan) >= 0) return xmlFilePath;

            try
            {
                // LoaiToKhai must not be null here, since Equals is called on it; any exception is
                // logged and rethrown by the catch below.
                if (periodInfor.LoaiToKhai.Equals("B"))
                {
                    if (isLoadSavedFile)
                    {
                        // An empty SoLan is treated as round 1, so saved files become "bs1_" plus
                        // the name.
                        if (string.IsNullOrEmpty(periodInfor.SoLan))
                            xmlFilePath = sFolder + "bs1_" + filename;
                        else
                            xmlFilePath = sFolder + "bs" + periodInfor.SoLan + "_" + filename;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(periodInfor.SoLan))
                            return xmlFilePath;

                        // From round 2 on, unless MenuID is found inside "N7~", the previous
                        // round's file is loaded. Example: SoLan "3" and file "x.xml" gives
                        // "bs2_x.xml". Round 1 or a matching menu falls through to the else
                        // branch.
                        if (periodInfor.SoLan != "1" && "N7~".IndexOf(WinSettings.MenuID) < 0)
                        {
                            // int.Parse throws on a non-numeric SoLan; the catch logs the error
                            // and rethrows it to the caller.
                            filename = "bs" + (int.Parse(periodInfor.SoLan) - 1) + "_" + filename;
                            xmlFilePath = sFolder + filename;
                        }
                        else
                        {
                            // Round 1 loads the unprefixed base file, so any "bs1_" prefix is
                            // removed.
                            filename = filename.Replace("bs1_", "");
                            xmlFilePath = sFolder + filename;
                        }
                    }
                }

                if (periodInfor.LoaiToKhai.Equals("T"))
                {
                    if (isLoadSavedFile)
                    {
                        if (string.IsNullOrEmpty(periodInfor.SoLan))
                            xmlFilePath = sFolder + "tt1_" + filename;
                        else
                            xmlFilePath = sFolder + "tt" + periodInfor.SoLan + "_" + filename;
                    }
                    else
                    {
                        // For menus whose menuID occurs in "U8~", the result is returned at once
                        // and the empty-SoLan early return below is skipped. An empty SoLan
                        // therefore falls into the else branch and only strips "tt1_".
                        if ("U8~".Contains(periodInfor.menuID))
                        {
                            if (!string.IsNullOrEmpty(periodInfor.SoLan) && periodInfor.SoLan != "1" && "N7~".IndexOf(WinSettings.MenuID) < 0)
                            {
                                filename = "tt" + (int.Parse(periodInfor.SoLan) - 1) + "_" + filename;
                                xmlFilePath = sFolder + filename;
                            }
                            else
                            {
                                filename = filename.Replace("tt1_", "");
                                xmlFilePath = sFolder + filename;
                            }
                            return xmlFilePath;
                        }

                        // Outside that menu group, an empty SoLan keeps the plain folder-plus-name
                        // path.
                        if (string.IsNullOrEmpty(periodInfor.SoLan))
                            return xmlFilePath;

                        // Same previous-round rule as the "B" branch, using the "tt" prefix; SoLan
                        // "2" turns "x.xml" into "tt1_x.xml".
                        if (!string.IsNullOrEmpty(periodInfor.SoLan) && periodInfor.SoLan != "1" && "N7~".IndexOf(WinSettings.MenuID) < 0)
                        {
                            filename = "tt" + (int.Parse(periodInfor.SoLan) - 1) + "_" + filename;
                            xmlFilePath = sFolder + filename;
                        }
                        else
                        {
                            filename = filename.Replace("tt1_", "");
                            xmlFilePath = sFolder + filename;
                        }
                    }
                }

                return xmlFilePath;
            }
            catch (Exception ex)
            {
                // Logs with the method name, then passes the exception on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region ExportXML

        /// <summary>
        /// Reads a template and returns the element names found three levels below the root. The
        /// root name is written to rootNode. childNodeOfRoot and childNodeOfRoot2 are filled only
        /// if empty on entry. Example:
        /// &lt;A&gt;&lt;B&gt;&lt;C&gt;&lt;x/&gt;&lt;y/&gt;&lt;/C&gt;&lt;/B&gt;&lt;/A&gt; gives
        /// rootNode "A", childNodeOfRoot "B", childNodeOfRoot2 "C" and the list [x, y]. Duplicate
        /// names are added as often as they occur.
        /// </summary>
        public static List<string> getAllPathOfTable(string templateXmlPath, ref string rootNode, ref string childNodeOfRoot, ref string childNodeOfRoot2)
        {
            List<string> lstXmpPath = new List<string>();

            // The content is trimmed so a leading blank or newline does not hide an existing
            // declaration from the StartsWith test.
            string strContent = File.ReadAllText(templateXmlPath, Encoding.UTF8).Trim();

            if (!strContent.StartsWith("<?xml"))//Read file not have declare xml
            {
                strContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + strContent;
            }
            XmlDocument templateXml = new XmlDocument();
            // With no resolver, DTDs and external entities named in the template are not fetched
            // while loading.
            templateXml.XmlResolver = null;
            templateXml.LoadXml(strContent);
            XmlElement root = templateXml.DocumentElement;
            if (root == null)
                return lstXmpPath;

            rootNode = root.Name;

            // Every element child of the root contributes columns, so several tables under the
            // root are merged into one list.
            foreach (XmlNode item in root.ChildNodes)
            {
                // This takes the first child node of any type, so a leading comment would set its
                // name here instead of an element's.
                if (string.IsNullOrEmpty(childNodeOfRoot))
                    childNodeOfRoot = item.Name;

                if (item.NodeType == XmlNodeType.Element)
                {
                    foreach (XmlNode subItem in item.ChildNodes)
                    {
                        // As above, this is the first grandchild node under the first element
                        // child that has any children, whatever its type.
                        if (string.IsNullOrEmpty(childNodeOfRoot2))
                            childNodeOfRoot2 = subItem.Name;

                        if (subItem.NodeType == XmlNodeType.Element)
                        {
                            foreach (XmlNode child in subItem.ChildNodes)
                            {
                                if (child.NodeType == XmlNodeType.Element)
                                {
                                    lstXmpPath.Add(child.Name);
                                }
                            }

                            // Only the first element grandchild of each root child is read; later
                            // sibling rows are ignored.
                            break;
                        }
                    }
                }
            }

            return lstXmpPath;
        }



        /// <summary>
        /// Exports all sheets to outputXmlPath and returns the accumulated error text, where ""
        /// means no step reported an error. Sheet i of the spread must correspond to sheetInfos[i].
        /// Exceptions are logged and their message is returned instead of being thrown.
        /// </summary>
        public static string WinDoWorkExportXML_Large(FpSpread winFpSpread, List<HTKKCMCSheetInfo> sheetInfos, string outputXmlPath)
        {
            string strReturn = "";

            try
            {
                // The output file is rebuilt from scratch; later steps reload and resave it.
                if (File.Exists(outputXmlPath))
                    File.Delete(outputXmlPath);

                //1.1. Write sheet tờ khai and table data
                XmlDocument strXmlTotalValue = new XmlDocument();
                // Order matters: sheet 0 must create the output file before later sheets reload it
                // and append into it.
                for (int i = 0; i < sheetInfos.Count; i++)
                {
                    HTKKCMCSheetInfo sInfo = sheetInfos[i];
                    if (sInfo != null && sInfo.TaiDuLieuRatLon != "1")
                    {
                        // For an ordinary sheet the in-memory XML is built from the spread sheet
                        // with the same index.
                        strXmlTotalValue = WinDoWorkGetExportSheetXML(winFpSpread.Sheets[i], sInfo);

                        if (i > 0)
                        {
                            XmlDocument xmlValue = new XmlDocument();
                            // The result of earlier sheets is read back from disk, so this needs
                            // the file saved for sheet 0 or a previous index.
                            xmlValue.Load(outputXmlPath);
                            XmlNamespaceManager tmpNameSpace = new XmlNamespaceManager(xmlValue.NameTable);
                            tmpNameSpace.AddNamespace("ns", "http://kekhaithue.gdt.gov.vn/TKhaiThue");
                            // The output must contain a PLuc element in the namespace bound to
                            // "ns"; if none exists, the AppendChild below fails and the exception
                            // message is returned.
                            XmlNode value = xmlValue.SelectSingleNode("//ns:PLuc", tmpNameSpace);
                            //Remove unused namespace
                            XmlNode currentXml = strXmlTotalValue.DocumentElement;
                            XmlNode tmpXmlNode = CleanAndAssignNamespace(xmlValue, currentXml, "http://kekhaithue.gdt.gov.vn/TKhaiThue");
                            XmlNode xmlImport = xmlValue.ImportNode(tmpXmlNode, true);
                            // The sheet root, cleaned of its namespace declarations and imported
                            // into the loaded document, is added as one more appendix under PLuc.
                            value.AppendChild(xmlImport);

                            // Export Thong Tin Chung trong Export phụ lục kèm bảng kê
                            if (WinSettings.ToKhaiInfo.KieuKHBS == "3" && WinSettings.TTPeriodInfo.LoaiToKhai == "B" && i >= (sheetInfos.Count - 2))
                            {
                                // Common-info writing runs only for KieuKHBS "3" on a "B"
                                // declaration, and only while processing one of the last two
                                // sheets.
                                xmlExportTTinChungKHBS(xmlValue);
                            }

                            xmlValue.Save(outputXmlPath);
                        }
                    }


                    //2. Write static control
                    if (i == 0)
                    {
                        // A flagged first sheet is streamed straight to the output file by
                        // exportToKhaiDuLieuRatLon. The continue skips both the header step and
                        // the merge block below for index 0.
                        if (sInfo != null && sInfo.TaiDuLieuRatLon == "1")
                        {
                            strReturn += exportToKhaiDuLieuRatLon(outputXmlPath, sInfo);
                            continue;
                        }

                        // The header and common info are added to the first sheet's document
                        // before its first save.
                        strXmlTotalValue = exportToKhaiVaThongTinChung(strXmlTotalValue);

                        strXmlTotalValue.Save(outputXmlPath);

                        // For menu "P2" the first DLyThue element is removed, and the document is
                        // saved again over the first save.
                        if (WinSettings.MenuID == "P2")
                        {
                            //Delete DLyThue node
                            XmlNode xmlNode = strXmlTotalValue.SelectSingleNode("//DLyThue");
                            if (xmlNode != null)
                            {
                                XmlNode parenNode = xmlNode.ParentNode;
                                parenNode.RemoveChild(xmlNode);
                            }
                        }

                        strXmlTotalValue.Save(outputXmlPath);
                    }

                    //Ghép xml theo định dạng mới
                    if (sheetInfos[i] != null && sheetInfos[i].TaiDuLieuRatLon == "1")
                    {
                        // Flagged sheets after index 0 use two fixed temporary files in the
                        // taxpayer's data folder, one for the appendix alone and one for the
                        // merged result.
                        string stPluc = "tmpExport_Pluc.xml";
                        string folderNameToSave = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                        string fullPathPluc = folderNameToSave + "\\" + stPluc;

                        string stFull = "tmpExport_Full.xml";
                        string folderNameToSaveFull = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                        string fullPathFull = folderNameToSaveFull + "\\" + stFull;

                        // Each helper returns "" on success, so their messages are concatenated
                        // into the method's result.
                        strReturn += exportPhuLucDuLieuRatLonDynamic(fullPathPluc, sheetInfos[i]);
                        strReturn += setStaticXml(fullPathPluc, sheetInfos[i]);

                        // The declaration already on disk and the appendix are merged into the
                        // "full" file.
                        strReturn += ghepPhuLucVaoToKhai(outputXmlPath, fullPathPluc, fullPathFull);

                        File.Delete(fullPathPluc);
                        File.Delete(outputXmlPath);
                        // The merged file then replaces the output, so the next sheet sees it as
                        // the current declaration.
                        File.Move(fullPathFull, outputXmlPath);//ghi de truoc phu luc ...
                    }
                }



                return strReturn;
            }
            catch (Exception ex)
            {
                // The message is returned to the caller; any files written before the failure stay
                // on disk.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strReturn += ex.Message;
                return strReturn;
            }

        }

        /// <summary>
        /// Streams a flagged declaration sheet to outputXmlPath. Static cells and the common header
        /// are set in an in-memory copy of the template, and table rows are written only through
        /// the XmlWriter. Returns "" on success, or a message when the sheet info, the template or
        /// a table path is missing, or when an exception occurs.
        /// </summary>
        public static string exportToKhaiDuLieuRatLon(string outputXmlPath, HTKKCMCSheetInfo sInfo)
        {

            try
            {
                if (sInfo == null)
                    return "Không có thông tin sheet tờ khai.";

                // The template name is InterfaceTemplateXml + DataFile + "_xml_" + VersionXML with
                // dots removed + ".xml"; version "2.1.0", for example, contributes "210".
                string interfaceTemplateXmlFull = string.Format("{0}{1}_xml_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, sInfo.DataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                if (!File.Exists(interfaceTemplateXmlFull))
                    return "Không tìm thấy template XML: " + interfaceTemplateXmlFull;

                //Load XML file
                XmlDocument xmlValue = new XmlDocument();
                xmlValue.XmlResolver = null;
                // Whitespace is kept so the template's text nodes are copied as they are by the
                // writer's WriteTo calls.
                xmlValue.PreserveWhitespace = true;
                xmlValue.Load(interfaceTemplateXmlFull);

                // Static values are written into the template before the header step, so both
                // appear in the streamed output.
                setStaticXmlForLargeTemplate(xmlValue, sInfo.StaticCells);

                soLanTT = WinSettings.TTinChung.soLan;
                xmlValue = exportToKhaiVaThongTinChung(xmlValue);

                //Bind all tables on sheet to 1 route. One item in array is one route.
                Dictionary<string, List<HTKKCMCTableInfo>> tablesByPath = new Dictionary<string, List<HTKKCMCTableInfo>>(StringComparer.Ordinal);
                if (sInfo.Tables != null)
                {
                    foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                    {
                        if (tableInfo == null || string.IsNullOrEmpty(tableInfo.TablePath))
                            continue;

                        // Keys are normalized the same way writeLargeToKhaiNode normalizes the
                        // paths it builds, so lookups match. Several tables with the same path
                        // share one list and are written in order.
                        string normalizedTablePath = normalizeXmlPath(tableInfo.TablePath);
                        if (!tablesByPath.ContainsKey(normalizedTablePath))
                            tablesByPath.Add(normalizedTablePath, new List<HTKKCMCTableInfo>());

                        tablesByPath[normalizedTablePath].Add(tableInfo);
                    }
                }

                // Every path is checked before the writer is created, so a missing path returns a
                // message without creating the output file. An unrooted path is evaluated from the
                // document node, so its first segment must be the root name.
                foreach (string tablePath in tablesByPath.Keys)
                {
                    if (xmlValue.SelectSingleNode(tablePath) == null)
                        return "Không tìm thấy TablePath '" + tablePath + "' trong template XML.";
                }

                XmlWriterSettings settings = new XmlWriterSettings();
                // UTF8Encoding(false) writes no byte-order mark.
                settings.Encoding = new UTF8Encoding(false);
                settings.Indent = true;
                // CloseOutput makes disposal of the writer close the file it opened.
                settings.CloseOutput = true;

                using (XmlWriter xw = XmlWriter.Create(outputXmlPath, settings))
                {
                    xw.WriteStartDocument();
                    // The walk starts at the root with an empty parent path and no inherited
                    // default namespace.
                    writeLargeToKhaiNode(xmlValue.DocumentElement, xw, "", tablesByPath, "");
                    xw.WriteEndDocument();
                }

                return "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Writes each static cell's value into the node its Path selects. Cells with no path, or
        /// whose path matches no node, are skipped silently.
        /// </summary>
        private static void setStaticXmlForLargeTemplate(XmlDocument doc, List<HTKKCMCCellInfo> staticCells)
        {
            if (doc == null || staticCells == null)
                return;

            foreach (HTKKCMCCellInfo cell in staticCells)
            {
                if (cell == null || string.IsNullOrEmpty(cell.Path))
                    continue;

                XmlNode node = doc.SelectSingleNode(cell.Path);
                if (node == null)
                    continue;

                // A null value counts as empty, and values are trimmed before the type rules
                // apply.
                string value = cell.Value == null ? "" : cell.Value.Trim();

                // Type "16" turns an empty value into "0", so such a node never gets xsi:nil.
                if (cell.Controltype == "16" && value.Length == 0)
                {
                    value = "0";
                }
                else if (cell.Controltype == "2")
                {
                    // Type "2" maps "1", "x" or "true" (any case for the last two) to "1" and any
                    // other value, including empty, to "0".
                    value = (value == "1" || value.ToLower() == "x" || value.ToLower() == "true") ? "1" : "0";
                }
                else if (cell.Controltype == "26" && value.Length == 13)
                {
                    // Type "26" with exactly 13 characters is split after the tenth;
                    // "ABCDEFGHIJKLM" becomes "ABCDEFGHIJ-KLM". Other lengths are kept as they
                    // are.
                    value = value.Substring(0, 10) + "-" + value.Substring(10, 3);
                }

                node.InnerText = value;

                // The empty test uses the normalized value, so types "16" and "2" are never
                // treated as empty here.
                setNilAttributeByControlType(node, cell.Controltype, value.Length == 0);
            }
        }

        /// <summary>
        /// Keeps xsi:nil in step with the value. An empty value of type 14, 26, 33, 94 or 96 gets
        /// xsi:nil="true", added if missing. In every other case an existing xsi:nil is removed.
        /// </summary>
        private static void setNilAttributeByControlType(XmlNode node, string controlType, bool isEmpty)
        {
            if (node == null || node.Attributes == null)
                return;

            // The lookup uses the local name and the XML Schema instance namespace URI, so it
            // finds the attribute whatever prefix the template gave it.
            XmlAttribute attrNil = node.Attributes["nil", "http://www.w3.org/2001/XMLSchema-instance"];
            bool isSignZeroFillTarget = (controlType == "14" || controlType == "26" || controlType == "33" || controlType == "96" || controlType == "94");

            if (isEmpty && isSignZeroFillTarget)
            {
                if (attrNil == null)
                {
                    attrNil = node.OwnerDocument.CreateAttribute("xsi", "nil", "http://www.w3.org/2001/XMLSchema-instance");
                    node.Attributes.SetNamedItem(attrNil);
                }

                attrNil.Value = "true";
            }
            else if (attrNil != null)
            {
                // A non-empty value, or a type outside the list, must not keep a nil marker left
                // over from the template.
                node.Attributes.Remove(attrNil);
            }
        }

        /// <summary>
        /// Recursive copy of the template to the writer. Each element's path is built from its
        /// qualified names, so configured table paths must use the same prefixes as the template.
        /// Reaching a path that is a key of tablesByPath hands the whole subtree to writeLargeTable
        /// instead of copying it.
        /// </summary>
        private static void writeLargeToKhaiNode(XmlNode node, XmlWriter writer, string parentPath, Dictionary<string, List<HTKKCMCTableInfo>> tablesByPath, string inheritedDefaultNamespace)
        {
            if (node == null)
                return;

            // Text, whitespace and comment nodes are copied unchanged.
            if (node.NodeType != XmlNodeType.Element)
            {
                node.WriteTo(writer);
                return;
            }

            string currentPath = normalizeXmlPath(parentPath + "/" + node.Name);
            List<HTKKCMCTableInfo> tables;
            // The matched template subtree is never written itself; only its filled clones are.
            if (tablesByPath.TryGetValue(currentPath, out tables))
            {
                writeLargeTable(node, writer, tables, inheritedDefaultNamespace);
                return;
            }

            // The default namespace is tracked by hand because the xmlns attributes are dropped in
            // writeLargeStartElement.
            string defaultNamespace = getEffectiveDefaultNamespace(node, inheritedDefaultNamespace);
            writeLargeStartElement(node, writer, defaultNamespace);
            foreach (XmlNode child in node.ChildNodes)
                writeLargeToKhaiNode(child, writer, currentPath, tablesByPath, defaultNamespace);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the filled copies of one table template for every table configured at its path.
        /// tableId runs from 1 across all tables sharing this path, so their container IDs do not
        /// repeat.
        /// </summary>
        private static void writeLargeTable(XmlNode tableTemplate, XmlWriter writer, List<HTKKCMCTableInfo> tables, string inheritedDefaultNamespace)
        {
            if (tables == null || tables.Count == 0)
                return;

            // Example: two tables at one path with no RowPath and 2 and 3 rows give containers
            // ID_1 to ID_5.
            int tableId = 1;
            foreach (HTKKCMCTableInfo table in tables)
            {
                if (table == null || table.RowsInfo == null)
                    continue;

                // With no RowPath the whole container is the row, so it is cloned and written once
                // per row.
                if (string.IsNullOrEmpty(table.RowsInfo.RowPath))
                {
                    foreach (HTKKCMCRowValue row in table.RowsValues)
                    {
                        // A fresh deep clone per row keeps the template unchanged, so each row
                        // starts from the template's own values.
                        XmlNode containerClone = tableTemplate.CloneNode(true);
                        setLargeRowValue(containerClone, table, row);
                        setLargeTableId(containerClone, tableId.ToString());
                        tableId++;
                        writeXmlNodeWithDefaultNamespace(containerClone, writer, inheritedDefaultNamespace);
                    }
                    continue;
                }

                // With a RowPath there is one container per table, and only the row node inside it
                // is repeated.
                XmlNode singleContainerClone = tableTemplate.CloneNode(true);
                setLargeTableId(singleContainerClone, tableId.ToString());
                tableId++;
                // RowPath is evaluated relative to the container clone, so the row node found
                // belongs to that clone.
                XmlNode rowTemplate = singleContainerClone.SelectSingleNode(table.RowsInfo.RowPath);
                if (rowTemplate == null)
                    throw new InvalidOperationException("Không tìm thấy RowPath '" + table.RowsInfo.RowPath + "' trong TablePath '" + table.TablePath + "'.");

                // A missing row node throws before anything of this table is written; the
                // exception reaches the exporting method's catch.
                writeLargeTableContainer(singleContainerClone, rowTemplate, writer, table, inheritedDefaultNamespace);
            }
        }

        /// <summary>
        /// Copies a container clone to the writer. When the walk reaches the row template node, it
        /// writes one filled clone per row in its place. The reference test works only because
        /// rowTemplate was selected from this same clone.
        /// </summary>
        private static void writeLargeTableContainer(XmlNode node, XmlNode rowTemplate, XmlWriter writer, HTKKCMCTableInfo table, string inheritedDefaultNamespace)
        {
            if (ReferenceEquals(node, rowTemplate))
            {
                foreach (HTKKCMCRowValue row in table.RowsValues)
                {
                    // Clone template riêng cho từng dòng để giá trị dòng trước không bị giữ lại.
                    XmlNode itemClone = rowTemplate.CloneNode(true);
                    // Values go into the clone, never into rowTemplate, so all rows start from the
                    // same template values.
                    setLargeRowValue(itemClone, table, row);
                    writeXmlNodeWithDefaultNamespace(itemClone, writer, inheritedDefaultNamespace);
                }
                return;
            }

            // Siblings of the row template, such as text and fixed elements, are copied once per
            // container.
            if (node.NodeType != XmlNodeType.Element)
            {
                node.WriteTo(writer);
                return;
            }

            string defaultNamespace = getEffectiveDefaultNamespace(node, inheritedDefaultNamespace);
            writeLargeStartElement(node, writer, defaultNamespace);
            foreach (XmlNode child in node.ChildNodes)
                writeLargeTableContainer(child, rowTemplate, writer, table, defaultNamespace);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a node tree element by element instead of calling WriteTo, so unprefixed elements
        /// use the default namespace tracked from xmlns attributes and the writer emits the
        /// namespace declarations.
        /// </summary>
        private static void writeXmlNodeWithDefaultNamespace(XmlNode node, XmlWriter writer, string inheritedDefaultNamespace)
        {
            if (node == null)
                return;

            if (node.NodeType != XmlNodeType.Element)
            {
                node.WriteTo(writer);
                return;
            }

            // A clone's own xmlns attribute overrides the default namespace inherited from the
            // template position.
            string defaultNamespace = getEffectiveDefaultNamespace(node, inheritedDefaultNamespace);
            writeLargeStartElement(node, writer, defaultNamespace);
            foreach (XmlNode child in node.ChildNodes)
                writeXmlNodeWithDefaultNamespace(child, writer, defaultNamespace);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the xmlns attribute value of the node if it has one, else the inherited value,
        /// with null treated as "". An xmlns="" on a node therefore resets the default to no
        /// namespace.
        /// </summary>
        private static string getEffectiveDefaultNamespace(XmlNode node, string inheritedDefaultNamespace)
        {
            if (node != null && node.Attributes != null && node.Attributes["xmlns"] != null)
                return node.Attributes["xmlns"].Value;

            return inheritedDefaultNamespace == null ? "" : inheritedDefaultNamespace;
        }

        /// <summary>
        /// Opens an element and copies its attributes. Unprefixed elements use the given default
        /// namespace, and prefixed ones keep their own namespace URI.
        /// </summary>
        private static void writeLargeStartElement(XmlNode node, XmlWriter writer, string defaultNamespace)
        {
            // When the namespace given differs from the one in scope, the writer adds the xmlns
            // declaration itself, so one written from the attribute would be redundant.
            if (string.IsNullOrEmpty(node.Prefix))
                writer.WriteStartElement("", node.LocalName, defaultNamespace);
            else
                writer.WriteStartElement(node.Prefix, node.LocalName, node.NamespaceURI);

            if (node.Attributes == null)
                return;

            foreach (XmlAttribute attr in node.Attributes)
            {
                // Only the default declaration is skipped; prefixed declarations such as xmlns:xsi
                // are still copied as ordinary attributes.
                if (attr.Name == "xmlns")
                    continue;
                attr.WriteTo(writer);
            }
        }

        /// <summary>
        /// Fills one row clone. Cell i takes row.RowValue[i]; a missing index or null entry counts
        /// as "". Each cell path is relative to the row node, and a cell whose node is not found is
        /// skipped.
        /// </summary>
        private static void setLargeRowValue(XmlNode rowNode, HTKKCMCTableInfo table, HTKKCMCRowValue row)
        {
            if (rowNode == null || table == null || table.RowsInfo == null || row == null)
                return;

            // Cells and values are paired only by position, so the order of the Cells list must
            // match the order of the row's values.
            for (int i = 0; i < table.RowsInfo.Cells.Count; i++)
            {
                HTKKCMCTableCellInfo cellInfo = table.RowsInfo.Cells[i];
                if (cellInfo == null || string.IsNullOrEmpty(cellInfo.Path))
                    continue;

                XmlNode node = rowNode.SelectSingleNode(cellInfo.Path);
                if (node == null)
                    continue;

                // Values are trimmed before the same type rules as static cells are applied.
                string value = (i < row.RowValue.Count && row.RowValue[i] != null) ? row.RowValue[i].Trim() : "";
                if (cellInfo.Controltype == "16" && value.Length == 0)
                    value = "0";
                else if (cellInfo.Controltype == "2")
                    value = (value == "1" || value.ToLower() == "x" || value.ToLower() == "true") ? "1" : "0";
                else if (cellInfo.Controltype == "26" && value.Length == 13)
                    value = value.Substring(0, 10) + "-" + value.Substring(10, 3);

                // RemoveValueSpecial runs after the type rules, on the already normalized value.
                value = RemoveValueSpecial(cellInfo, value);

                // A "nillable" attribute in the template is read as a marker and always removed
                // from the output, whatever its value.
                XmlAttribute nillableAttr = node.Attributes == null ? null : node.Attributes["nillable"];
                bool wasNillable = nillableAttr != null && ConvertHelpers.ConvertToBool(nillableAttr.Value);
                if (nillableAttr != null)
                    node.Attributes.Remove(nillableAttr);

                node.InnerText = value;

                setNilAttributeByControlType(node, cellInfo.Controltype, value.Length == 0);
                // An empty value whose template was marked nillable gets xsi:nil="true", unless
                // the type rule above already added it.
                if (value.Length == 0 && wasNillable && node.Attributes["nil", "http://www.w3.org/2001/XMLSchema-instance"] == null)
                {
                    XmlAttribute attrNil = node.OwnerDocument.CreateAttribute("xsi", "nil", "http://www.w3.org/2001/XMLSchema-instance");
                    attrNil.Value = "true";
                    node.Attributes.SetNamedItem(attrNil);
                }
            }
        }

        /// <summary>
        /// Prepares a cloned container. It removes the minOccurs marker and rewrites an existing
        /// "id" or "ID" attribute to "ID_" plus the counter. An attribute that is absent is not
        /// added, and when both are present both are set.
        /// </summary>
        private static void setLargeTableId(XmlNode node, string tableId)
        {
            if (node == null || node.Attributes == null || string.IsNullOrEmpty(tableId))
                return;

            if (node.Attributes["minOccurs"] != null)
                node.Attributes.Remove(node.Attributes["minOccurs"]);
            if (node.Attributes["id"] != null)
                node.Attributes["id"].Value = "ID_" + tableId;
            if (node.Attributes["ID"] != null)
                node.Attributes["ID"].Value = "ID_" + tableId;
        }

        /// <summary>
        /// Turns a path into the key form used for table lookups: backslashes become slashes, the
        /// path is trimmed, then all leading and trailing slashes are stripped. Example: " \A\B\ "
        /// becomes "A/B". Doubled slashes inside the path are kept.
        /// </summary>
        private static string normalizeXmlPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";

            string normalized = path.Replace("\\", "/").Trim();
            while (normalized.StartsWith("/"))
                normalized = normalized.Substring(1);
            while (normalized.EndsWith("/"))
                normalized = normalized.Substring(0, normalized.Length - 1);
            return normalized;
        }

        /// <summary>
        /// Streams a flagged appendix sheet to outputXmlPath, usually a temporary file. Unlike
        /// exportToKhaiDuLieuRatLon, it sets no static cells or header, and it matches table paths
        /// leniently through resolveLargeTemplatePath. Returns "" on success or a message.
        /// </summary>
        public static string exportPhuLucDuLieuRatLonDynamic(string outputXmlPath, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A sheet with no tables returns "" without creating the output file.
                if (sInfo == null || sInfo.Tables == null || sInfo.Tables.Count == 0)
                    return "";

                // The template file name is built by the same rule as in exportToKhaiDuLieuRatLon.
                string codeVerFull = sInfo.DataFile + "_xml_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                string interfaceXmlFull = WinSettings.ToKhaiInfo.InterfaceTemplateXml + codeVerFull;
                if (!File.Exists(interfaceXmlFull))
                    return "Không tìm thấy template XML: " + interfaceXmlFull;

                XmlDocument templateXml = new XmlDocument();
                templateXml.XmlResolver = null;
                templateXml.PreserveWhitespace = true;
                templateXml.Load(interfaceXmlFull);

                // Ánh xạ mỗi TablePath tới tập HTKKCMCTableInfo tương ứng.
                Dictionary<string, List<HTKKCMCTableInfo>> tablesByPath = new Dictionary<string, List<HTKKCMCTableInfo>>(StringComparer.Ordinal);
                foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                {
                    if (tableInfo == null || string.IsNullOrEmpty(tableInfo.TablePath))
                        continue;

                    // The resolved path is built from the template's real element names, so it
                    // equals the paths writeLargeToKhaiNode builds during the walk.
                    string resolvedPath = resolveLargeTemplatePath(templateXml, tableInfo.TablePath);
                    if (string.IsNullOrEmpty(resolvedPath))
                        return "Không tìm thấy TablePath '" + tableInfo.TablePath + "' trong template XML.";

                    if (!tablesByPath.ContainsKey(resolvedPath))
                        tablesByPath.Add(resolvedPath, new List<HTKKCMCTableInfo>());

                    tablesByPath[resolvedPath].Add(tableInfo);
                }

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(false);
                settings.Indent = true;
                settings.CloseOutput = true;

                // As in exportToKhaiDuLieuRatLon, the writer uses UTF-8 with no byte-order mark
                // and closes the file when disposed.
                using (XmlWriter xw = XmlWriter.Create(outputXmlPath, settings))
                {
                    xw.WriteStartDocument();
                    writeLargeToKhaiNode(templateXml.DocumentElement, xw, "", tablesByPath, "");
                    xw.WriteEndDocument();
                }

                return "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return ex.Message;
            }
        }

        // Đối chiếu TablePath với template, chấp nhận tên tương đương; trả về đường dẫn thực trong template.
        private static string resolveLargeTemplatePath(XmlDocument template, string configuredPath)
        {
            // Returns "" when no match is possible; the caller treats "" as a missing path.
            if (template == null || template.DocumentElement == null)
                return "";

            string normalized = normalizeXmlPath(configuredPath);
            // Empty segments are dropped, so doubled slashes are ignored here.
            string[] segments = normalized.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0)
                return "";

            // segments[0] phải trùng (hoặc tương đương) tên root.
            if (!string.Equals(template.DocumentElement.Name, segments[0], StringComparison.Ordinal)
                && !isEquivalentXmlName(template.DocumentElement.Name, segments[0]))
            {
                return "";
            }

            // The path is rebuilt from the actual node names, not from the configured spelling.
            XmlNode current = template.DocumentElement;
            string currentPath = current.Name;
            // Each step looks only among element children of the node matched so far.
            for (int i = 1; i < segments.Length; i++)
            {
                XmlNode next = null;
                // Hỗ trợ dấu gạch dưới/gạch ngang - vd "CMCTABLE" khớp "SYNEVEL_TABLE", và ngược lại.
                XmlNode fallback = null;
                int fallbackCount = 0;
                foreach (XmlNode child in current.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element)
                        continue;

                    // An exact name match wins at once, even if equivalent names appeared earlier
                    // among the siblings.
                    if (string.Equals(child.Name, segments[i], StringComparison.Ordinal))
                    {
                        next = child;
                        break;
                    }

                    // Equivalent matches are counted, so they can be used only when unambiguous.
                    if (isEquivalentXmlName(child.Name, segments[i]))
                    {
                        fallback = child;
                        fallbackCount++;
                    }
                }

                // Example: template <R><MY_TABLE/></R> and configured "R/my-table". No exact
                // match, one equivalent ("MYTABLE" against "mytable", ignoring case), so the
                // result is "R/MY_TABLE". Two equivalent siblings would give "".
                current = next != null ? next : (fallbackCount == 1 ? fallback : null);
                if (current == null)
                    return "";

                currentPath = currentPath + "/" + current.Name;
            }

            // The result has no leading slash, the same form normalizeXmlPath produces.
            return currentPath;
        }

        /// <summary>
        /// Names are compared ignoring '-', '_' and case. For example, "SYNEVEL-Table", "synevel_table" and
        /// "CMCTABLE" are all equivalent.
        /// </summary>
        private static bool isEquivalentXmlName(string left, string right)
        {
            // Two nulls compare equal through this first check.
            if (string.Equals(left, right, StringComparison.Ordinal))
                return true;
            // Only one side can be null here, which counts as not equivalent.
            if (left == null || right == null)
                return false;
            return string.Equals(left.Replace("-", "_").Replace("_", ""), right.Replace("-", "_").Replace("_", ""), StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
