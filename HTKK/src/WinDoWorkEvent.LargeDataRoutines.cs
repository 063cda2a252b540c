/*
 * Moves very-large sheet data between the sheet model and XML files. Export streams a template
 * through an XmlReader/XmlWriter and replaces table sections with generated rows. Static values
 * are then set by path, and ghepPhuLucVaoToKhai splices the appendix in at the <PLuc> line. Save
 * writes ordinary sheets via WinDoWorkSheetSave. For large sheets, it copies the template with
 * updated static cells to the data file and then rewrites its RowData. Import loads a file with
 * namespaces stripped and fills the shared sheet list. UpadatePage and SheetTabChange dispatch to
 * per-sheet handlers by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Core;
using System.Data;
using System.Windows.Forms;
using System.IO;
using TAX.HTKK.ComputeHash;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        //export du lieu rat lon tu sheetinfo ra xml
        public static string  exportPhuLucDuLieuRatLon(string outputXmlPath, HTKKCMCSheetInfo sInfo)
        {
            // Errors are collected as text, so an empty return means success. This includes the
            // early returns when the sheet is null, has no tables, or yields no template sections.
            string errorList = "";
            try
            {
                
                if (sInfo == null || sInfo.Tables.Count == 0) return errorList;
                
                string dataFile = sInfo.DataFile;
                // The template name is the data file name plus '_xml_' plus the XML version
                // without dots. For example, DataFile 'PL01' with version '2.1.0' gives
                // 'PL01_xml_210.xml', which is looked up under the interface template folder.
                string fileInput = dataFile + "_xml_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                string templateXmlPath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + fileInput;

                // The result is used as a map from section name to a string array. Element 0 is
                // the enclosing root element name and element 2 is the row element name.
                var templateSections = TAX.HTKK.Business.GeneralFunctions.getTableFromSInfo(sInfo);
                if(templateSections.Count == 0)  return errorList;
                string sectionRoot="";
                // Only the first entry's root name is read. The end tag of that element therefore
                // ends the whole export, whichever section it belongs to.
                foreach (var pair in templateSections)
                {
                    sectionRoot = pair.Value[0];
                    break;
                }
                
                using (XmlReader reader = XmlReader.Create(templateXmlPath))
                using (XmlWriter writer = XmlWriter.Create(outputXmlPath, new XmlWriterSettings() { Indent = true }))
                {
                    // This is a single forward pass. Template nodes are echoed to the writer,
                    // except that table sections are replaced by generated rows and their template
                    // content is not copied.
                    while (reader.Read())
                    {
                        // Root Section
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == sectionRoot)
                        {
                            // The root element is opened without its attributes. The continue
                            // keeps the generic branch below from writing it a second time.
                            writer.WriteStartElement(reader.Name);
                            continue;
                        }
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == sectionRoot)
                        {
                            writer.WriteEndElement();
                            // Reading stops once the root section closes, so anything after it in
                            // the template is not written. Disposing the writer closes any
                            // ancestors still open.
                            break;
                        }
                        // Any element whose name is a key of the section map is treated as a table
                        // section, wherever it appears.
                        if (reader.NodeType == XmlNodeType.Element && templateSections.Keys.Any(k=>k==reader.Name))
                        {
                            string sectionName = reader.Name;
                            String[] temp = templateSections[sectionName];
                            string rootName = temp[0];
                            string rowName = temp[2];

                            // If the sheet has no table with this name, the section element is
                            // written with no rows.
                            HTKKCMCTableInfo tableInfo = sInfo.Tables.Find(c => c.TableName == sectionName);
                            writer.WriteStartElement(sectionName);
                            if (tableInfo != null)
                            {
                                // Column tags are read from this section's rows in the template
                                // file. This loads the template again as a separate XmlDocument
                                // for each section found.
                                List<string> listTagName = getTagsFromXml(templateXmlPath, rootName, sectionName, rowName);
                                foreach (HTKKCMCRowValue value in tableInfo.RowsValues)
                                {
                                    writer.WriteStartElement(rowName);                                            
                                    foreach (var tag in listTagName)
                                    {                                                
                                        // Each tag is matched to a cell by Path, and that cell's
                                        // position is the index into the row's value array. Tags
                                        // with no matching cell are left out of the output row.
                                        int idx = tableInfo.RowsInfo.Cells.FindIndex(p => p.Path == tag);
                                        if (idx < 0) continue;
                                        HTKKCMCTableCellInfo cell = tableInfo.RowsInfo.Cells[idx];
                                        // The default below and the check box conversion are
                                        // written back into the row values held by the sheet, not
                                        // only into the output. An empty control type '16' value
                                        // becomes '0'.
                                        if (cell.Controltype == "16" && string.IsNullOrEmpty(value.RowValue[idx])) value.RowValue[idx] = "0";
                                        // Check box values '1' or 'x' (any case) become 'true'.
                                        // Any other value, including an existing 'true', becomes
                                        // 'false'.
                                        if (cell.Controltype == "2")
                                        {
                                            //check box
                                            value.RowValue[idx] = (value.RowValue[idx] == "1" || value.RowValue[idx].ToLower() == "x") ? "true" : "false";
                                        }
                                        writer.WriteElementString(tag, value.RowValue[idx]);
                                    }                                            
                                    writer.WriteEndElement();
                                }
                            }
                            writer.WriteEndElement();
                            // Skip moves the reader past the section's end tag, so the template's
                            // sample rows inside it are not copied.
                            reader.Skip();
                        }

                        else // root element or leaf(children) element
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Elements outside table sections are copied by name together with
                                // all their attributes.
                                writer.WriteStartElement(reader.Name);

                                if (reader.HasAttributes)
                                {
                                    while (reader.MoveToNextAttribute())
                                    {
                                        writer.WriteAttributeString(reader.Name, reader.Value);
                                    }
                                    // MoveToElement brings the reader back from the last attribute
                                    // to the element, so IsEmptyElement below is read for the
                                    // element itself.
                                    reader.MoveToElement();
                                }

                                // If the element is empty, write end element immediately
                                // This ensures <Tag/> or <Tag></Tag> is always rendered
                                if (reader.IsEmptyElement)
                                    writer.WriteEndElement();
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                // Only text nodes are copied. Whitespace, comments and other node
                                // kinds from the template are dropped, and the writer's Indent
                                // setting lays out the output.
                                writer.WriteString(reader.Value);
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                writer.WriteEndElement();
                            }
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                // The failure is logged and its message returned. Whatever the writer had already
                // produced stays in the output file.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                errorList += ex.Message;
            }
            return errorList;
        }
        // lay cac tag tu template
        public static List<string> getTagsFromXml(string templateXmlPath, string root, string key, string childen)
        {
            // Returns the child node names of every matching row node under the section, in
            // document order. With several template rows, the names repeat once per row.
            List<string> tagNames = new List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(templateXmlPath);

                // Test root first
                XmlNode rootNode = doc.SelectSingleNode("//" + root);
                // Test main section
                XmlNode mainSection = rootNode.SelectSingleNode(key);
                // A missing section gives an empty list. A missing root leaves rootNode null, and
                // the exception that follows is caught below, which also gives an empty list.
                if (mainSection != null)
                {
                    // Lay ra cac node dong 
                    foreach (XmlNode rowNode in mainSection.SelectNodes(childen))
                    {

                        foreach (XmlNode childTag in rowNode.ChildNodes)
                        {
                            // ChildNodes holds every child node kind, so a comment inside a row
                            // adds the name '#comment' to the list.
                            tagNames.Add(childTag.Name);
                        }
                    }
                }

                return tagNames;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                return new List<string>();
            }
        }

        // tien hanh export  sheet fixed
        public static string setStaticXml(string outputXmlPath,HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // Loads the exported file and sets the inner text of each node found by a static
                // cell's Path, an XPath evaluated from the document. The file is then saved over
                // itself.
                string error = "";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(outputXmlPath);
                foreach (var cell in sInfo.StaticCells)
                {
                    XmlNode findNode = doc.SelectSingleNode(cell.Path);
                    if (findNode != null)
                    {
                        // This lookup returns the first static cell with the same Path. That is
                        // the current cell unless two static cells share a path.
                        HTKKCMCCellInfo fixedCell = sInfo.StaticCells.Find(c => c.Path == cell.Path);
                        if (fixedCell != null)
                        {
                            // An empty value of control type '16' is stored back on the cell as
                            // '0' before it is written.
                            if (fixedCell.Controltype == "16" && string.IsNullOrEmpty(fixedCell.Value)) fixedCell.Value = "0";
                            // Check box values '1', 'x' or 'true' become 'True' and anything else
                            // becomes 'False'. These capitalised forms differ from the lowercase
                            // 'true'/'false' written for table rows.
                            if (cell.Controltype == "2")
                            {
                                //check box
                               fixedCell.Value  = (fixedCell.Value == "1" || fixedCell.Value == "x"||fixedCell.Value=="true") ? "True" : "False";
                            }
                            findNode.InnerText = fixedCell.Value;
                        }
                    }
                }
                if (File.Exists(outputXmlPath))
                {
                    // Resetting the file attributes to Normal clears read-only, so Save below can
                    // overwrite the file.
                    System.IO.File.SetAttributes(outputXmlPath, System.IO.FileAttributes.Normal);
                }
                doc.Save(outputXmlPath);
                // An empty string means every static cell was processed without an exception.
                return error;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return ex.Message;
            }
        }
       

        //ghep Phu luc 01 vao To khai
        public static string ghepPhuLucVaoToKhai(string pathXmlToKhai, string pathXmlPhuLuc, string pathOutput)
        {
            try
            {
                // Merges as text, line by line. Each declaration line whose trimmed text starts
                // with '<PLuc>' is replaced by a bare '<PLuc>' and the appendix lines. Anything
                // else on that line is dropped, so the closing tag has to come on a later
                // declaration line.
                using (StreamReader readerToKhai = new StreamReader(pathXmlToKhai))
                using (StreamWriter writer = new StreamWriter(pathOutput))
                {
                    string line;
                    while ((line = readerToKhai.ReadLine()) != null)
                    {
                        if (line.Trim().StartsWith("<PLuc>"))
                        {
                            // Thêm thẻ gốc
                            writer.WriteLine("<PLuc>");
                            // The appendix file is opened again for every matching line. Two
                            // '<PLuc>' lines would insert it twice.
                            using (StreamReader readerPhuLuc = new StreamReader(pathXmlPhuLuc))
                            {
                                string phuLucLine;
                                while ((phuLucLine = readerPhuLuc.ReadLine()) != null)
                                {

                                    // Only lines starting with '<?xml' are skipped. Content
                                    // sharing a line with the XML declaration would be lost.
                                    if (!phuLucLine.Trim().StartsWith("<?xml"))
                                    {
                                        writer.WriteLine(phuLucLine);
                                    }
                                }
                            }

                        }
                        else
                        {
                            writer.WriteLine(line);
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return ex.Message;
            }
        }

        // remove name space save
        static void RemoveAllNamespaces(XmlNode node)
        {
            // Removes only the attribute literally named 'xmlns' from each element, recursing
            // depth first. Prefixed declarations stay, and each element's NamespaceURI is
            // unchanged.
            if (node is XmlElement element)
            {
                element.RemoveAttribute("xmlns");
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                RemoveAllNamespaces(child);
            }
        }

        /// <summary>
        /// Returns one string holding the XML of every child of the document element that follows
        /// the first child named childNodeOfRoot. Children before it and the named child itself are
        /// excluded.
        /// </summary>
        public static string getStatic(string xmlFilePath, string rootNodeName,string childNodeOfRoot)
        {
            // Load gốc
            XmlDocument oriDoc = new XmlDocument();
            oriDoc.XmlResolver = null;
            oriDoc.Load(xmlFilePath);


            XmlDocument resultDoc = new XmlDocument();
            XmlElement newRoot = resultDoc.CreateElement(rootNodeName);
            // The new root only collects the imported nodes. Its start and end tags are cut from
            // the text at the end.
            resultDoc.AppendChild(newRoot);

            // Lấy toàn bộ con của root
            XmlNode root = oriDoc.DocumentElement;           
            // Copy các node nằm sau childNodeOfRoot
            bool copy = false;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (copy)
                {
                    XmlNode imported = resultDoc.ImportNode(node, true);
                    newRoot.AppendChild(imported);
                }

                // The flag is set after the copy check, so the matching node is excluded and
                // copying begins with its next sibling.
                if (node.Name == childNodeOfRoot)
                {
                    copy = true;
                }
            }

            // Output
            string finalInnerData = resultDoc.InnerXml;
            finalInnerData = finalInnerData.Replace("<"+ rootNodeName+ ">", "");
            finalInnerData = finalInnerData.Replace("</" + rootNodeName + ">", "");
            // Every space and tab in the whole string is removed, not just indentation. For
            // example, a text value 'b c' becomes 'bc'.
            finalInnerData = finalInnerData.Replace(" ", "");
            finalInnerData = finalInnerData.Replace("\t", "");
            
            return finalInnerData;
        }

        /// <summary>
        /// Writes non-empty static cell values into the file at each cell's Path and saves over the
        /// file. Only cells with a non-empty Path and a CellTemplate are used.
        /// </summary>
        public static void exportFooterOfTable(string xmlFilePath, HTKKCMCSheetInfo sInfo)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(xmlFilePath);
            string urlNamace = xmldoc.DocumentElement.NamespaceURI;            
            // Khai báo namespace
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmldoc.NameTable);
            // The root namespace is registered as prefix 'ns' because XPath does not match
            // elements in a default namespace by bare name.
            namespaceManager.AddNamespace("ns", urlNamace);
            for (int i = 0; i < sInfo.StaticCells.Count; i++)
            {
                if (sInfo.StaticCells[i].Path != null)
                {
                    if (sInfo.StaticCells[i].Path.Length > 0)
                    {
                        if (sInfo.StaticCells[i].CellTemplate != null)
                        {
                            string node = sInfo.StaticCells[i].Path;
                            var Nodes = node.Split(new char[] { '/' });
                            // The path segments go to ListToString with '/ns:' as the separator.
                            // The result is searched anywhere in the document after a leading
                            // '//ns:'.
                            var nameNode = TAX.HTKK.Business.GeneralFunctions.ListToString(Nodes.ToList(), "/ns:");
                            XmlNode rowNode_1 = xmldoc.SelectSingleNode("//ns:" + nameNode, namespaceManager);
                            if (rowNode_1 != null)
                            {
                                string value = sInfo.StaticCells[i].Value;
                                // An empty or null value leaves the node's existing text
                                // unchanged.
                                if (!string.IsNullOrEmpty(value)) rowNode_1.InnerText = value;
                            }
                        }
                    }
                }
            }
            xmldoc.Save(xmlFilePath);
        }
     
        /// <summary>
        /// Adds the XML Schema instance and declaration namespace attributes to the HSoThueDTu
        /// root, handles the tax agent block, and runs the common-information, header and recursive
        /// export steps. The document passed in is changed in place and returned.
        /// </summary>
        public static XmlDocument exportToKhaiVaThongTinChung(XmlDocument xmlExportContent)
        {
            XmlNode xmlHSoThueDTu = xmlExportContent.SelectSingleNode("HSoThueDTu");
            XmlAttribute att = xmlExportContent.CreateAttribute("xmlns:xsi");
            att.Value = "http://www.w3.org/2001/XMLSchema-instance";
            // The namespaces are added as plain attributes to elements that already exist. This
            // leaves the elements' own namespace URIs empty, so bare-name XPath lookups on this
            // document keep matching.
            xmlHSoThueDTu.Attributes.SetNamedItem(att);
            att = xmlExportContent.CreateAttribute("xmlns");
            att.Value = "http://kekhaithue.gdt.gov.vn/TKhaiThue";
            xmlHSoThueDTu.Attributes.SetNamedItem(att);
            // This applies only when the header has no agent tax code. Empty mstDLyThue and
            // ngayKyHDDLyThue get xsi:nil='true', and then the DLyThue element is removed from its
            // parent.
            if (HTKKFormater.isNullString(WinSettings.HTKKHeaderInfo.mstDLyThue))
            {
                // ParentNode is read from the lookup without a null check, so the document must
                // contain this DLyThue path.
                var xmlDaiLyThue = xmlExportContent.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue").ParentNode;
                var nodedaiLyThue = xmlDaiLyThue.SelectSingleNode("DLyThue");
                if (nodedaiLyThue != null) //TSUAT to khai nhap thong tin dai ly thue
                {
                    var mstDLyThue = nodedaiLyThue.SelectSingleNode("mstDLyThue");
                    var ancientAttr = mstDLyThue.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                    ancientAttr.Value = "true";
                    if (mstDLyThue.InnerText == "")
                    {
                        mstDLyThue.Attributes.SetNamedItem(ancientAttr);
                    }
                    mstDLyThue = nodedaiLyThue.SelectSingleNode("ngayKyHDDLyThue");
                    ancientAttr = mstDLyThue.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                    ancientAttr.Value = "true";
                    if (mstDLyThue.InnerText == "")
                    {
                        mstDLyThue.Attributes.SetNamedItem(ancientAttr);
                    }
                }
                // Removal happens after the nil marking, so the removed element still carries the
                // new attributes.
                if(nodedaiLyThue!=null)  xmlDaiLyThue.RemoveChild(nodedaiLyThue);
            }

            var root = xmlExportContent.DocumentElement;
         
            xmlExportTTinChung(xmlExportContent);
    
            // The common-information, header and recursive steps all work on xmlExportContent
            // itself, starting from depth 0.
            ExportHeaderXML(xmlExportContent, 0);

            // Process the current node
            ExportXML(root, 0);

            return xmlExportContent;
        }



        //save xml to file temp nho hon 100MB
        public static string WinDoWorkSave_Large1(FpSpread winFpSpread, List<HTKKCMCSheetInfo> sheetInfos)
        {
            // Sheets are matched by index. sheetInfos[i] chooses the path, while ordinary saves
            // use winFpSpread.Sheets[i] and WinSettings.ToKhaiInfo.SheetInfos[i], so these lists
            // must line up.
            String errorList = "";
            try
            {

                
                for (int i = 0; i < sheetInfos.Count; i++)
                {               
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[i];
                    if (sheetInfo != null)
                    {
                        // Only TaiDuLieuRatLon equal to '1' takes the XML path. Any other value,
                        // including null, saves through the spreadsheet.
                        if (sheetInfo.TaiDuLieuRatLon != "1")
                        {
                            WinDoWorkSheetSave(winFpSpread.Sheets[i], WinSettings.ToKhaiInfo.SheetInfos[i]);
                        }
                        else //cac sheet chi chua du lieu load vao xml
                        {
                            // The data folder is DATAFILES followed by the taxpayer code from the
                            // header. GetFileNameBySheet builds the file name from the period,
                            // data file and version.
                            string dataFIlePath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\";
                            string dataFile = GetFileNameBySheet(WinSettings.TTPeriodInfo,sheetInfo.DataFile, dataFIlePath, WinSettings.ToKhaiInfo.VersionXML);
                            // The old data file is deleted first, so the file always starts from
                            // the template copy written by saveStaticCell.
                            if (File.Exists(dataFile)) File.Delete(dataFile);
                            // This template name has no '_xml_' part. For example, 'PL01' with
                            // version '2.1.0' gives 'PL01_210.xml', not the export template's
                            // 'PL01_xml_210.xml'.
                            string fileInput = sheetInfo.DataFile + "_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                            string templateDataPath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + fileInput;
                            //copy du lieu tab to khai to vung du lieu trong file phu luc(nhu dang o mo hinh cu)
                            saveStaticCell(sheetInfo, templateDataPath, dataFile);


                            // The file saveStaticCell just wrote is reloaded, so the table rows
                            // are added on top of its updated static cells.
                            XDocument templateDoc = XDocument.Load(dataFile);
                            var templateSections = templateDoc.Descendants("Section").ToList();
                            foreach (var table in sheetInfo.Tables)
                            {
                                // The first section that contains a Table element anywhere below
                                // it is used for each table of the sheet.
                                var targetSection = templateSections.Where(t => t.Descendants("Table").Any()).FirstOrDefault();
                                if (targetSection == null)
                                {
                                    // The message says the section to insert into was not found.
                                    // Returning here leaves the data file as saveStaticCell wrote
                                    // it.
                                    errorList += "Không tìm thấy Section cần chèn!";
                                    return errorList;
                                }

                                // Update Location
                                XElement location = targetSection.Element("Location");
                                // Location is read without a null check. Each of its four
                                // row-start children is updated only when it exists.
                                var tplStart = location.Element("TableTemplateRowStart");
                                if (tplStart != null) tplStart.Value = table.Location.TableTemplateRowStart.ToString();

                                var reportStart = location.Element("TableReportRowStart");
                                if (reportStart != null) reportStart.Value = table.Location.TableReportRowStart.ToString();

                                var dataStart = location.Element("DataLocationTemplateRowStart");
                                if (dataStart != null) dataStart.Value = table.Location.DataLocationTemplateRowStart.ToString();

                                var dataTaiBangKeStart = location.Element("DataLocationTaiBangKeRowStart");
                                if (dataTaiBangKeStart != null) dataTaiBangKeStart.Value = table.Location.DataLocationTaiBangKeRowStart.ToString();
                                // Add RowData
                                targetSection.Elements("RowData").Remove();
                                // The old RowData elements were just removed, so after the loop
                                // the section holds exactly the table's current rows.
                                try
                                {
                                    HTKKCMCRowInfo rowInfo = table.RowsInfo;
                                    List<HTKKCMCRowValue> rowValues = table.RowsValues;

                                    foreach (HTKKCMCRowValue dataRow in rowValues)
                                    {
                                        try
                                        {
                                            string content = "";
                                            // Values are joined with '###'. For example, cells
                                            // 'a', '' and '5' give 'a######5' once the trailing
                                            // separator is cut. A row with fewer values than cells
                                            // throws, and that row is logged and skipped while the
                                            // others continue.
                                            for (int j = 0; j < rowInfo.Cells.Count; j++)
                                            {
                                                content += dataRow.RowValue[j] + "###";
                                            }
                                            // Content is empty only when the row info has no
                                            // cells, and then no RowData is added.
                                            if (content.Length > 0)
                                            {
                                                content = content.Substring(0, content.Length - ("###").Length);
                                                // Every saved row gets RowDisplay='1', whatever its
                                                // display state was.
                                                var rowData = new XElement("RowData",
                                                                new XAttribute("RowDisplay", "1"),
                                                                content);
                                                targetSection.Add(rowData);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                            errorList += ex.Message;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    errorList += ex.Message;
                                }
                            }

                            // Save
                            templateDoc.Save(dataFile);
                        }

                    }
                }
                // Messages from failed rows or tables are concatenated without separators. An
                // empty string means no failure.
                return errorList;
            }
            catch(Exception e)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                errorList += e.Message;
                return errorList;
            }
        }

        /// <summary>
        /// Copies the template to outputXmlPath, first updating Cell elements in sections with
        /// Dynamic='0' that match a static cell by StaticCSS. The updates cover the CellID and
        /// CellID2 row numbers and the Value attribute.
        /// </summary>
        public static void saveStaticCell(HTKKCMCSheetInfo sInfo, string filePath, string outputXmlPath)
        {
            XDocument templateDoc = XDocument.Load(filePath);

            var sectionDynamic = templateDoc.Descendants("Section")
                .Where(section => (string)section.Attribute("Dynamic") == "0")
                .SelectMany(section => section.Descendants("Cell"))
                .ToList();

            foreach (var cell in sInfo.StaticCells)
            {
                // The first template cell with an equal StaticCSS is used. Static cells with no
                // match are skipped.
                var targetCell = sectionDynamic.FirstOrDefault(cellTpl => (string)cellTpl.Attribute("StaticCSS") == cell.StaticCss);
                if (targetCell == null) continue;
                if (targetCell.Attribute("CellID") != null && cell.CellTemplate != null)
                {
                    ReplaceRowAttrStatic(targetCell, "CellID", cell.CellTemplate.RowIndex);
                }
                if (targetCell.Attribute("CellID2") != null && cell.CellReport != null)
                {
                    ReplaceRowAttrStatic(targetCell, "CellID2", cell.CellReport.RowIndex);
                }
                if (targetCell.Attribute("Value") != null)
                {
                    // A null value is written as an empty string because SetAttributeValue with
                    // null would remove the attribute.
                    targetCell.SetAttributeValue("Value", cell.Value ?? string.Empty);
                }
            }

            templateDoc.Save(outputXmlPath);
        }
        /// <summary>
        /// Keeps the part before the first underscore and appends the new row. For example, with
        /// row 30, 'C_12' becomes 'C_30' and 'A_B_3' becomes 'A_30', while 'X' without an
        /// underscore becomes 'X_30'.
        /// </summary>
        public static XElement ReplaceRowAttrStatic(XElement targetCell, string attr,int row)
        {
            if (targetCell.Attribute(attr) != null)
            {
                string cellId = (string)targetCell.Attribute(attr);
                string[] parts = cellId.Split('_');
                string newDisplayId = parts[0] + "_" + row;
                targetCell.SetAttributeValue(attr, newDisplayId);
            }

            return targetCell;
        }

        /// <summary>
        /// Reads Menu.xml from the working directory and returns "1" when any sheet under the menu
        /// with this ID has the given attribute set to "1"; otherwise it returns an empty string.
        /// </summary>
        public static string checkTaiDuLieuLon(string id,string getNameAttr)
        {
            string path = "Menu.xml";
            XDocument doc = XDocument.Load(path);

            // Only the first Menu element with a matching ID is searched. Descendants finds Sheet
            // elements nested at any depth below it.
            var sheetContainer = doc.Descendants("Menu")
                                  .FirstOrDefault(m => m.Attribute("ID")?.Value == id);

            if (sheetContainer != null)
            {
                var sheets = sheetContainer.Descendants("Sheet").ToList();
                for (int i = 0; i < sheets.Count; i++)
                {
                    string checkValue = (string)sheets[i].Attribute(getNameAttr);
                    // The result can only be '1' or an empty string. The first sheet with the
                    // attribute equal to '1' decides it.
                    if (!string.IsNullOrEmpty(checkValue) && checkValue == "1")
                        return checkValue;
                }
                
            }
            return "";
        }

        /// <summary>
        /// Calls the handler named 'UpadatePage_' plus the sheet index, e.g. 'UpadatePage_3' for
        /// index 3, when GetMethod finds one. Arguments are chosen by parameter name.
        /// </summary>
        public static void UpadatePage(FpSpread winFpSpread, int sheetIndex, int page)
        {
            try
            {
                MethodInfo mi = GetMethod("UpadatePage_" + sheetIndex.ToString());
                if (mi == null) return;
                ParameterInfo[] param = mi.GetParameters();
                object[] p = new Object[param.Length];
                for (int i = 0; i < param.Length; i++)
                {
                    // Parameters whose names are not listed stay null in the argument array.
                    switch (param[i].Name)
                    {
                        case "winFpSpread":
                            p[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            p[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            p[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            p[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "HeaderInfo":
                            p[i] = WinSettings.HTKKHeaderInfo;
                            break;
                        case "DicSheet":
                            p[i] = WinSettings.DicSheet;
                            break;
                        case "sView":
                            p[i] = winFpSpread.Sheets[sheetIndex];
                            break;
                        case "page":
                            p[i] = page;
                            break;
                    }
                }
                // The handler is invoked on WinSettings.InstanceClass. Any exception, including
                // one wrapped by reflection from the handler, is logged and not rethrown.
                mi.Invoke(WinSettings.InstanceClass, p);
            }
            catch(Exception e)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Dispatches the same way as UpadatePage, but to 'SheetTabChange_' handlers. A parameter
        /// named sheetIndex receives the index instead of a page number.
        /// </summary>
        public static void SheetTabChange(FpSpread winFpSpread, int sheetIndex)
        {
            try
            {
                MethodInfo mi = GetMethod("SheetTabChange_" + sheetIndex.ToString());
                if (mi == null) return;
                ParameterInfo[] param = mi.GetParameters();
                object[] p = new Object[param.Length];
                for (int i = 0; i < param.Length; i++)
                {
                    switch (param[i].Name)
                    {
                        case "winFpSpread":
                            p[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            p[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            p[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            p[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "HeaderInfo":
                            p[i] = WinSettings.HTKKHeaderInfo;
                            break;
                        case "DicSheet":
                            p[i] = WinSettings.DicSheet;
                            break;
                        case "sView":
                            p[i] = winFpSpread.Sheets[sheetIndex];
                            break;
                        case "sheetIndex":
                            p[i] = sheetIndex;
                            break;
                    }
                }
                mi.Invoke(WinSettings.InstanceClass, p);
            }
            catch (Exception e)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// Inserts newNode right after the last child of parent that matches the relative XPath
        /// nodeName, or appends it when nothing matches. A null parent or node does nothing.
        /// </summary>
        private static void InsertAfterLastNodeByXPath(XmlNode parent, XmlNode newNode, string nodeName)
        {
            if (parent == null || newNode == null) return;

            // Tim node cuoi cung khop     
            XmlNode lastNode = parent.SelectSingleNode(nodeName + "[last()]");

            if (lastNode != null)
            {
                // chen sau node do
                if (lastNode.NextSibling != null)
                {
                    // Inserting before the next sibling places the node right after the match.
                    // When the match is the last child, AppendChild gives the same position.
                    parent.InsertBefore(newNode, lastNode.NextSibling);
                }
                else
                {
                    parent.AppendChild(newNode);
                }
            }
            else
            {
                // khong tim thay node nao the chen o cuoi
                parent.AppendChild(newNode);
            }

        }

        // load không lưu 
        public static List<HTKKCMCSheetInfo> WinDoWorkImportXmlToSheetInfos(string xmlFilePath)
        {
            // Every failure, including the argument checks below, is logged and becomes a null
            // result instead of an exception.
            try
            {
                // Validation input
                if (string.IsNullOrEmpty(xmlFilePath) || xmlFilePath.Trim().Length == 0)
                    throw new ArgumentException("Duong dan file XML khong duoc de trong.", nameof(xmlFilePath));

                if (!File.Exists(xmlFilePath))
                    throw new FileNotFoundException("Khong tim thay file XML.", xmlFilePath);

                if (WinSettings.ToKhaiInfo == null || WinSettings.ToKhaiInfo.SheetInfos == null)
                    throw new InvalidOperationException("SheetInfos chua duoc khoi tao.");

                // Namespaces are stripped first, so the lookups that follow can use unprefixed
                // element names.
                XmlDocument xmlContent = LoadXmlWithoutNamespaces(xmlFilePath);
                XmlNode rootNode = xmlContent.DocumentElement;

                if (rootNode == null)
                    throw new XmlException("File XML khong co node goc.");

                // Process the current node
                StartImportXML(rootNode, 0);

                // Find all sheets in file xml
                List<HTKKCMCSheetInfo> sheets = WinSettings.ToKhaiInfo.SheetInfos;

                // The returned list is the shared WinSettings list, filled in place. Sheets with
                // no matching node in the file keep their previous state.
                foreach (var sheetInfo in sheets)
                {
                    if (sheetInfo == null) continue;

                    XmlNode staticNode = GetImportSheetNode(rootNode, sheetInfo);

                    if (staticNode == null)
                    {
                        continue;
                    }

                    // A sheet is marked as read and as holding data only after its node and its
                    // selected and parent cells are processed.
                    ProcessXMLNode(sheetInfo, staticNode, false);
                    ProcessSelectedCell(sheetInfo);
                    ProcessParentCell(sheetInfo);
                    sheetInfo.IsReadDataFile = true;
                    sheetInfo.CoDuLieu = true;
                }

                return sheets;
            }
            catch (Exception ex)
            {
                // Log exception với phương thức hiện tại

                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads with DTDs prohibited and no resolver, rebuilds the root through
        /// RemoveXmlNamespaces, and reparses the result into an XmlDocument.
        /// </summary>
        private static XmlDocument LoadXmlWithoutNamespaces(string xmlFilePath)
        {
            XDocument inputDoc;
            using (var reader = new XmlTextReader(xmlFilePath) { ProhibitDtd = true, XmlResolver = null })
            {
                // Whitespace is kept at this load. The LoadXml below uses XmlDocument's default,
                // which drops whitespace-only nodes.
                inputDoc = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
            }

            // The root check comes before namespace removal, which needs a root element to work
            // on.
            if (inputDoc.Root == null) throw new XmlException("File XML khong co node goc.");

            // Remove all namespaces from the XML
            XElement cleanRoot = RemoveXmlNamespaces(inputDoc.Root);

            // Convert XElement trở lại XmlDocument
            XmlDocument xmlContent = new XmlDocument();
            xmlContent.XmlResolver = null; // Additional security against XXE
            // Serializing without formatting and reparsing turns the LINQ to XML tree into the
            // XmlDocument form the import code works with.
            xmlContent.LoadXml(cleanRoot.ToString(SaveOptions.DisableFormatting));
            return xmlContent;
        }
    }

}
