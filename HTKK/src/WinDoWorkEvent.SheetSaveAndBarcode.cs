/*
 * Saves and restores the data folder as a zip archive, converts checkbox and date values between
 * sheet form and XML form, writes a spreadsheet sheet into an XML data file, builds barcode text
 * from a sheet, and signs a chosen XML file with a certificate. The save and barcode paths pick an
 * XML template from the current declaration settings in WinSettings and walk the same Sections
 * layout. Static sections match template cells to the sheet's static cells by Path. Dynamic
 * sections are handled by table binding or by GetBarcodeFromTable. Most methods log any exception
 * through HTKKFile.Log and return quietly; WinDoWorkSheetSave also passes the error on to its
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Ionic.Zip;
using System.Web;
using System.Windows.Forms;
using System.Management;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Globalization;
using System.Security.Cryptography;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using System.Security.Cryptography.X509Certificates;
using CA;


namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Zips the whole HTKKConfig.DATAFILES tree into pathFile and then shows a message box. If
        /// zipping or saving fails, the error is only logged and no message is shown.
        /// </summary>
        public static void WinDoWorkBackup(string pathFile)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Sends the library's progress messages to the console while the archive is
                    // built.
                    zip.StatusMessageTextWriter = System.Console.Out;
                    zip.AddDirectory(HTKKConfig.DATAFILES);
                    zip.Save(pathFile);
                    frmMessage frm = new frmMessage("0007", "3", "1", "Thông báo");
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Unpacks every entry of the archive at pathFile into HTKKConfig.DATAFILES. A failed read
        /// or extract is only logged, and files already extracted stay in place.
        /// </summary>
        public static void WinDoWorkRestore(string pathFile)
        {
            try
            {
                using (ZipFile zip = Ionic.Zip.ZipFile.Read(pathFile))
                {
                    // Files that already exist are replaced without asking, so restoring
                    // overwrites current data that has the same names.
                    zip.ExtractAll(HTKKConfig.DATAFILES, ExtractExistingFileAction.OverwriteSilently);
                    frmMessage frm = new frmMessage("0008", "3", "1", "Thông báo");
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// For control type "2" it turns the sheet text into a flag: only the exact, case-sensitive
        /// "True" gives "1", and anything else, including "true" or an empty string, gives "0".
        /// Values of every other control type are left as they are.
        /// </summary>
        public static void ChangeValue(ref string value, string controlType)
        {
            try
            {
                if (controlType == "2")
                    if (value == "True") value = "1";
                    else value = "0";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Turns a stored XML value back into sheet form in place. For type "2", "1", "true" in any
        /// case or "x" in any case becomes "True", and everything else becomes "False". For type
        /// "14", a value in yyyy-MM-dd form is rewritten as dd/MM/yyyy.
        /// </summary>
        public static void ReChangeValue(XmlNode xNode, string controlType)
        {
            try
            {
                if (controlType == "2")
                {
                    if (xNode.InnerXml == "1" || xNode.InnerXml.ToUpper() == "TRUE" || xNode.InnerXml.ToUpper() == "X")
                        xNode.InnerXml = "True";
                    else
                        xNode.InnerXml = "False";
                }
                else if (controlType == "14")
                {
                    DateTime dtime;
                    dtime = new DateTime();
                    // The parse must match the exact pattern. A value that is already dd/MM/yyyy
                    // or otherwise malformed fails TryParseExact, and the node keeps its text
                    // unchanged.
                    if (DateTime.TryParseExact(xNode.InnerXml, "yyyy-MM-dd", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtime))
                    {
                        xNode.InnerXml = dtime.ToString("dd/MM/yyyy");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills a copy of the sheet's XML template with the values on the sheet and writes it to
        /// the taxpayer's data folder. The template name and the output name both depend on
        /// WinSettings, so those settings must be set before the call.
        /// </summary>
        public static void WinDoWorkSheetSave(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                string xmlTemplateFileName = "";
                // Menu "100_1" uses an unversioned template named after DataFile alone; the output
                // path below follows the same rule.
                if (WinSettings.ToKhaiInfo.MenuID.Equals("100_1"))
                    xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + sInfo.DataFile + ".xml";
                else
                {
                    // Type "C" declarations and the main sheet use DataFile plus the form version
                    // with its dots removed, so version "2.0.1" gives the suffix "201".
                    if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("C") || sInfo.SheetName.Equals("Tờ khai"))
                        xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + sInfo.DataFile + "_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                    else
                    {
                        // With KieuKHBS "3", the two KHBS sheets use fixed template names with the
                        // KHBS version. The menu lists are tested with a substring search on the
                        // joined list text.
                        if (WinSettings.ToKhaiInfo.KieuKHBS=="3")
                        {
                            if (sInfo.SheetID.Equals("01-KHBS"))
                            {
                                if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                                    xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_TT80_DVT" + "_" + WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", "") + ".xml";
                                else if ("D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,R5,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                                    xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_TT80_DIA_BAN" + "_" + WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", "") + ".xml";
                                else
                                    xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_TT80" + "_" + WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", "") + ".xml";
                            }
                            else if (sInfo.SheetID.Equals("01-1-KHBS"))
                            {
                                if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                                    xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_1_TT80_DVT" + "_" + WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", "") + ".xml";
                                else
                                    xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_1_TT80" + "_" + WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", "") + ".xml";
                            }
                            else
                                xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + sInfo.DataFile + "_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                        }
                        else
                        {
                            // Outside KieuKHBS "3", only the listed menus, on sheets not named
                            // "KHBS", keep the form version. Every other sheet gets the KHBS
                            // version.
                            if ("30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID) && !sInfo.SheetName.Equals("KHBS"))
                            {

                                xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + sInfo.DataFile + "_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                            }
                            else
                            {
                                xmlTemplateFileName = WinSettings.ToKhaiInfo.InterfaceTemplateXml + sInfo.DataFile + "_" + WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", "") + ".xml";
                            }

                        }


                    }
                }
                HTKKCMCXML sXML = new HTKKCMCXML(xmlTemplateFileName);

                // ChildNodes is a live list. Copying it first keeps the loop to the sections
                // present at load, even if the document is changed during the loop.
                XmlNodeList nodeList = sXML.XDocument.SelectSingleNode("/Sections").ChildNodes;

                List<XmlNode> arrSections = new List<XmlNode>();
                for (int i = 0; i < nodeList.Count; i++)
                {
                    arrSections.Add(nodeList[i]);
                }
                for (int i = 0; i < arrSections.Count; i++)
                {
                    // Each section has its own try. A section with a missing attribute or node is
                    // logged and skipped, and the file is still saved with the others.
                    try
                    {
                        XmlNode n = arrSections[i];
                        if (n.Name == "Section")
                        {
                            // A "0" in Dynamic marks a section of fixed cells. Any other value is
                            // treated as a table, and a missing Dynamic attribute sends the
                            // section to the catch.
                            if (n.Attributes["Dynamic"].Value == "0")
                            {
                                XmlNodeList cellsNodeList = n.SelectSingleNode("Cells").ChildNodes;
                                foreach (XmlNode cell in cellsNodeList)
                                {
                                    try
                                    {
                                        if (cell.Attributes["Path"] != null)
                                        {
                                            string path = cell.Attributes["Path"].Value;
                                            // All static cells with a matching Path are visited
                                            // until one yields a non-empty value. An empty value
                                            // lets a later match overwrite the CellID attributes
                                            // written here.
                                            for (int var = 0; var < sInfo.StaticCells.Count; var++)
                                            {
                                                try
                                                {
                                                    if (path == sInfo.StaticCells[var].Path)
                                                    {
                                                        string value = GeneralFunctions.GetValueCustom(sView, sInfo.StaticCells[var].CellTemplate.RowIndex, sInfo.StaticCells[var].CellTemplate.ColIndex, sInfo.StaticCells[var].Controltype);
                                                        // Cell positions are stored as the column letters,
                                                        // an underscore and the row index. CellID and the
                                                        // optional attributes below must already exist in
                                                        // the template, because only their values are set.
                                                        cell.Attributes["CellID"].Value = HTKKFile.ColumnIndexToLetters(sInfo.StaticCells[var].CellTemplate.ColIndex) + "_" + sInfo.StaticCells[var].CellTemplate.RowIndex;
                                                        if (sInfo.StaticCells[var].CellReport != null)
                                                            cell.Attributes["CellID2"].Value = HTKKFile.ColumnIndexToLetters(sInfo.StaticCells[var].CellReport.ColIndex) + "_" + sInfo.StaticCells[var].CellReport.RowIndex;
                                                        if (sInfo.StaticCells[var].ChildCell != null)
                                                            cell.Attributes["ChildCell"].Value = HTKKFile.ColumnIndexToLetters(sInfo.StaticCells[var].ChildCell.ColIndex) + "_" + sInfo.StaticCells[var].ChildCell.RowIndex;
                                                        if (sInfo.StaticCells[var].CellSelectedValue != null)
                                                            cell.Attributes["SelectedValue"].Value = HTKKFile.ColumnIndexToLetters(sInfo.StaticCells[var].CellSelectedValue.ColIndex) + "_" + sInfo.StaticCells[var].CellSelectedValue.RowIndex;
                                                        if (sInfo.StaticCells[var].ParentCell != null)
                                                            cell.Attributes["ParentCell"].Value = HTKKFile.ColumnIndexToLetters(sInfo.StaticCells[var].ParentCell.ColIndex) + "_" + sInfo.StaticCells[var].ParentCell.RowIndex;
                                                        if (!HTKKFormater.isNullString(value))
                                                        {
                                                            cell.Attributes["Value"].Value = value;
                                                            // The first non-empty value ends the search for this
                                                            // template cell.
                                                            break;
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                                }

                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    }

                                }
                            }
                            else
                            {
                                string id = n.Attributes["id"].Value;
                                string tname = n.Attributes["TableName"].Value;
                                // Looks up the table bound to this section by its id and table
                                // name.
                                HTKKCMCTableInfo tableInfo = sInfo.GetTable(id, tname);

                                // Works on a copy, so the row-start change below does not alter
                                // the table object kept in sInfo.
                                HTKKCMCTableInfo MRootTableInfo = tableInfo.Clone();

                                // Tables with a sequence-number cell or with header or footer
                                // cells take their data start row from the template's Location
                                // node. Text that does not convert falls back to 0.
                                if (MRootTableInfo.CellTableSTT != null || MRootTableInfo.Header.StaticCells.Count > 0 || MRootTableInfo.Footer.StaticCells.Count > 0)
                                {
                                    XmlNode xLocationNode = n.SelectSingleNode("Location");
                                    if (xLocationNode != null)
                                    {
                                        XmlNode xNodePart = xLocationNode.SelectSingleNode("DataLocationTemplateRowStart");
                                        if (xNodePart != null)
                                        {
                                            MRootTableInfo.Location.DataLocationTemplateRowStart = ConvertHelpers.ConvertToInt(xNodePart.InnerText.Trim(), 0);
                                        }
                                    }
                                }

                                // Keeps an untouched copy of the section before binding fills n.
                                // Each additional table with the same name is built from this
                                // copy.
                                XmlNode xTempNode = n.Clone();
                                if (tableInfo.CellTableSTT != null || MRootTableInfo.Header.StaticCells.Count > 0 || MRootTableInfo.Footer.StaticCells.Count > 0)
                                {
                                    sXML.BindDataTableToTableNode(sView, n, tableInfo, MRootTableInfo);
                                }
                                else
                                    sXML.BindDataTableToTableNode(sView, n, tableInfo, tableInfo);

                                // Other tables that share this section's TableName but have a
                                // different id are added after it. n is passed by ref so that each
                                // insertion can update it for the next one.
                                for (int var = 0; var < sInfo.Tables.Count; var++)
                                {
                                    if (tname == sInfo.Tables[var].TableName & id != sInfo.Tables[var].TableID)
                                    {
                                        sXML.InsertTableNode(sView, ref n, xTempNode, sInfo.Tables[var], MRootTableInfo);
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
                // Stamps the root element with the declaration version so the saved file records
                // which version wrote it.
                sXML.XDocument.DocumentElement.SetAttribute("Version", WinSettings.ToKhaiInfo.Version);
                string savePathName = "";
                if (WinSettings.ToKhaiInfo.MenuID.Equals("100_1"))
                    savePathName = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + sInfo.DataFile + ".xml";
                else
                {
                    // Type "B" declarations whose menu appears in the tilde-separated list get a
                    // further name adjustment. The name from GetFileNameBySheet is passed through
                    // GetFileNameLoadKhbsNew.
                    if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B") && "N7~M1~M2~C6~C7~T5~H4~O1~O2~O3~O4~O5~O6~Q4~P7~U1~U8~X5~E9~R9~Y3~Y4~Z1~W1~W4~S5~Z3~S9~S1~S6~W3~".IndexOf(WinSettings.MenuID) >= 0)
                    {
                        savePathName = GetFileNameBySheet(WinSettings.TTPeriodInfo, sInfo.DataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", WinSettings.ToKhaiInfo.VersionXML);
                        savePathName = GetFileNameLoadKhbsNew(WinSettings.TTPeriodInfo, savePathName, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", true);
                    }
                    else
                        savePathName = GetFileNameBySheet(WinSettings.TTPeriodInfo, sInfo.DataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", WinSettings.ToKhaiInfo.VersionXML);
                }
                // The file is written as indented UTF-8 and replaces any file at that path.
                using (XmlTextWriter textWriter = new XmlTextWriter(savePathName, System.Text.Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    sXML.XDocument.Save(textWriter);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other methods here, the error is rethrown after logging, so the
                // caller learns that nothing was saved.
                throw ex;
            }
        }

        /// <summary>
        /// Builds the sheet's barcode text. The text is wrapped in a tag made from the sheet ID, so
        /// SheetID "01" gives "&lt;S01&gt;" at the start and "&lt;/S01&gt;" at the end, and each
        /// encoded section adds its own "&lt;S&gt;…&lt;/S&gt;" block inside. On any exception it
        /// returns null rather than an empty string.
        /// </summary>
        public static string WinDoWorkGetBarcodeFromSheet(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                string barcode = "<S" + sInfo.SheetID + ">";
                // Starts from DataFile plus the form version with its dots removed. The KHBS cases
                // below replace it with the same fixed names that WinDoWorkSheetSave uses when
                // KieuKHBS is "3".
                string xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, sInfo.DataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                if (WinSettings.ToKhaiInfo.KieuKHBS=="3")
                {
                    if (sInfo.SheetID=="01-1-KHBS")
                    {
                        if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                            xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_1_TT80_DVT", WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", ""));
                        else 
                            xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml,"KHBS_01_1_TT80", WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", ""));
                    }
                    else if (sInfo.SheetID=="01-KHBS")
                    {
                        if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                            xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_TT80_DVT", WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", ""));
                        else if ("D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,R5,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                            xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_TT80_DIA_BAN", WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", ""));
                        else
                            xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_TT80", WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", ""));
                    }
                }
                else
                {
                    // Outside KieuKHBS "3", the choice depends only on whether DataFile contains
                    // "KHBS", and such files take the KHBS version.
                    if (sInfo.DataFile.IndexOf("KHBS") > -1)
                        xmlTemplateFileName = string.Format("{0}{1}_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, sInfo.DataFile, WinSettings.ToKhaiInfo.VersionKBSXML.Replace(".", ""));
                }

                HTKKCMCXML sXML = new HTKKCMCXML(xmlTemplateFileName);
                XmlNodeList nodeList = sXML.XDocument.SelectSingleNode("/Sections").ChildNodes;
                List<XmlNode> arrSections = new List<XmlNode>();
                for (int i = 0; i < nodeList.Count; i++)
                {
                    arrSections.Add(nodeList[i]);
                }
                // There is no per-section try, so one malformed section sends the whole method to
                // the catch and the result is null.
                for (int i = 0; i < arrSections.Count; i++)
                {
                    XmlNode n = arrSections[i];
                    if (n.Name == "Section")
                    {
                        if (n.Attributes["Dynamic"].Value == "0")
                        {
                            // Only cells marked Encode="1" go into the barcode. A static section
                            // with none adds no "<S>" block at all.
                            XmlNodeList cellsNodeList = n.SelectSingleNode("Cells").SelectNodes("Cell[@Encode='1']");
                            if (cellsNodeList.Count > 0)
                            {
                                barcode += "<S>";
                                foreach (XmlNode cell in cellsNodeList)
                                {
                                    string path = cell.Attributes["Path"] != null ? cell.Attributes["Path"].Value : "";
                                    string temp = "";
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        // The sheet's cells come from the same template, so they
                                        // carry the same Path. A cell with no match adds nothing,
                                        // not even a separator.
                                        HTKKCMCCellInfo ci = sInfo.StaticCells.Find(sc => sc.Path == path);
                                        if (ci != null)
                                            temp = GeneralFunctions.GetValueCustomMV(sView, ci.CellTemplate.RowIndex, ci.CellTemplate.ColIndex, ci.Controltype) + "~";
                                    }
                                    barcode += temp;
                                }
                                // Removes the last separator. The check is on the whole barcode,
                                // so if no cell in this section matched, nothing is removed and
                                // the block stays "<S></S>".
                                if(barcode.Length > 0 && barcode[barcode.Length - 1] == '~')
                                    barcode = barcode.Substring(0, barcode.Length - 1);
                                barcode += "</S>";
                            }
                        }
                        else
                        {
                            string id = n.Attributes["id"].Value;
                            string tname = n.Attributes["TableName"].Value;
                            HTKKCMCTableInfo tableInfo = sInfo.GetTable(id, tname);
                            // A table section always adds an "<S>…</S>" block, even when the table
                            // gives an empty string.
                            barcode += "<S>" + WinDoWorkEvent.GetBarcodeFromTable(sView, n, tableInfo, tableInfo, sInfo) + "</S>";
                        }
                    }
                }
                barcode += "</S" + sInfo.SheetID + ">";
                return barcode;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Joins a table's encoded header, row and footer values with "~", in that order, into one
        /// string. Any exception gives an empty string for the whole table, for example when a row
        /// or footer Path has no matching cell and the lookup returns null.
        /// </summary>
        public static string GetBarcodeFromTable(SheetView sView, XmlNode xmlTableNode, HTKKCMCTableInfo tableInfo, HTKKCMCTableInfo rootTableInfo, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                string str = string.Empty;
                if (xmlTableNode.SelectSingleNode("Header") != null)
                {
                    XmlNodeList headerCellNodeList = xmlTableNode.SelectSingleNode("Header").SelectNodes("Cell[@Encode='1']");

                    if (headerCellNodeList != null)
                    {
                        for (int icellIndex = 0; icellIndex < headerCellNodeList.Count; icellIndex++)
                        {
                            string path = headerCellNodeList[icellIndex].Attributes["Path"] != null ? headerCellNodeList[icellIndex].Attributes["Path"].Value : "";
                            string temp = "";
                            if (!string.IsNullOrEmpty(path))
                            {
                                HTKKCMCCellInfo hci1 = tableInfo.Header.StaticCells.Find(sc => sc.Path == path);
                                if (hci1 != null)
                                {
                                    // Header values come from the stored cell Value, not from the
                                    // sheet. An empty value still adds a bare "~", so its place is
                                    // kept.
                                    string val = hci1.Value;
                                    temp = !string.IsNullOrEmpty(val) ? val + "~" : "~";
                                }
                            }
                            str += temp;
                        }
                    }
                }
                // Row cells are read from the sheet at the data start row plus the row number.
                // With a start row of 10, the third row (irowCount 2) is read from sheet row 12.
                XmlNodeList rowCellNodeList = xmlTableNode.SelectNodes("RowInfo/Cell[@Encode='1']");
                for (int irowCount = 0; irowCount < tableInfo.RowsValues.Count; irowCount++)
                {
                    List<string> rowValues = tableInfo.RowsValues[irowCount].RowValue;
                    // For menu "57", rows whose first value does not convert to true are left out
                    // completely.
                    if (WinSettings.MenuID == "57" && !ConvertHelpers.ConvertToBool(rowValues[0]))
                        continue;
                    for (int icellIndex = 0; icellIndex < rowCellNodeList.Count; icellIndex++)
                    {
                        string path = rowCellNodeList[icellIndex].Attributes["Path"] != null ? rowCellNodeList[icellIndex].Attributes["Path"].Value : "";
                        string temp = "";
                        if (!string.IsNullOrEmpty(path))
                        {
                            HTKKCMCTableCellInfo hci1 = tableInfo.RowsInfo.Cells.Find(sc => sc.Path == path);
                            temp = GeneralFunctions.GetValueCustom(sView, tableInfo.Location.DataLocationTemplateRowStart + irowCount, hci1.CellTemplate.ColIndex, hci1.Controltype) + "~";
                        }
                        str += temp;
                    }
                }
                if (xmlTableNode.SelectSingleNode("Footer") != null)
                {
                    XmlNodeList footerCellNodeList = xmlTableNode.SelectSingleNode("Footer").SelectNodes("Cell[@Encode='1']");
                    if (footerCellNodeList != null)
                    {
                        for (int icellIndex = 0; icellIndex < footerCellNodeList.Count; icellIndex++)
                        {
                            string path = footerCellNodeList[icellIndex].Attributes["Path"] != null ? footerCellNodeList[icellIndex].Attributes["Path"].Value : "";
                            string temp = "";
                            if (!string.IsNullOrEmpty(path))
                            {
                                HTKKCMCCellInfo hci1 = tableInfo.Footer.StaticCells.Find(sc => sc.Path == path);
                                // Footer values are read from the sheet at the footer cell's own
                                // template position.
                                temp = GeneralFunctions.GetValueCustom(sView, hci1.CellTemplate.RowIndex, hci1.CellTemplate.ColIndex, hci1.Controltype) + "~";
                            }
                            str += temp;
                        }
                    }
                }
                // The replacement works on the joined text, so every "True" becomes "x" and every
                // "False" is removed, including any such text inside a cell value.
                if (str.Contains("True") || str.Contains("False"))
                {
                    str = str.Replace("True", "x").Replace("False", "");
                }
                // Every non-empty str ends with "~", so dropping the last character removes that
                // separator. "5~7~" gives "5~7", "x~" gives "x", and a lone "~" gives an empty
                // string.
                return str.Length - 1 > 0 ? str.Substring(0, str.Length - 1) : string.Empty;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Asks for a certificate and checks it, then lets the user pick an XML file. It signs the
        /// file's first HSoKhaiThue element and saves a signed copy under a name the user chooses.
        /// Cancelling the certificate prompt or the file dialog ends the method without signing.
        /// </summary>
        public static void WinDoWorkSignXml()
        {
            try
            {
                X509Certificate2 certSigner;
                // Keeps asking until the certificate's tax code matches the logged-in tax code and
                // the certificate is valid at the current time. A null certificate means the
                // prompt was cancelled, and the method returns.
                while (true)
                {
                    certSigner = CA_NORLELIO.GetCertificate();
                    if (certSigner != null)
                    {
                        // An empty logged-in tax code is treated as a mismatch, so signing cannot
                        // go on without a login.
                        if (string.IsNullOrEmpty(WinSettings.HTKKHeaderInfo.mst) | (WinSettings.HTKKHeaderInfo.mst != CA_NORLELIO.GetMaSoThueOfCA(certSigner)))
                        {
                            MessageBox.Show("Mã số thuế đăng nhập khác với mã số thuế của CA. Hãy kiểm tra lại.", "Thông báo");
                        }
                        else if (!CA.CA_NORLELIO.CheckValidDate(certSigner, DateTime.Now))
                        {
                            MessageBox.Show("CA đã hết hiệu lực. Hãy kiểm tra lại.", "Thông báo");
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                        return;
                }
                OpenFileDialog o = new OpenFileDialog();
                o.Filter = "Xml file (.xml) |*.xml";
                o.Multiselect = false;
                o.Title = "Chọn file cần ký";

                // Each pass handles one chosen file. A file that is wrong or already signed brings
                // the dialog back, and cancelling the dialog ends the loop.
                while (o.ShowDialog() == DialogResult.OK)
                {
                    CA.XmlDsigEnveloping newSigEnv = new CA.XmlDsigEnveloping(true);
                    string inputFileName = o.FileName;
                    // Takes the name after the last backslash and removes ".xml" from it, so
                    // "tokhai.xml" later gives the default save name "tokhai_signed.xml".
                    string sFileName = inputFileName.Substring(inputFileName.LastIndexOf('\\') + 1).Replace(".xml", "");
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, the load does not fetch any external DTDs or entities that
                    // the chosen file refers to.
                    xDoc.XmlResolver = null;
                    xDoc.Load(inputFileName);
                    XmlNodeList listToKhai = xDoc.GetElementsByTagName("HSoKhaiThue");
                    if (listToKhai.Count > 0)
                    {
                        XmlNodeList listCKyDTu = xDoc.GetElementsByTagName("CKyDTu");
                        // A file that already contains a CKyDTu element is treated as signed and
                        // is not signed again.
                        if (listCKyDTu.Count > 0)
                        {
                            MessageBox.Show("File bạn chọn là file đã ký. Hãy chọn lại.", "Thông báo");
                            continue;
                        }
                        XmlDocument docToKhai = new XmlDocument();
                        // The id is added to the element in the loaded document before it is
                        // copied. Both the copy that gets signed and the document that is saved
                        // carry id="_NODE_TO_SIGN".
                        XmlAttribute nameAttr = xDoc.CreateAttribute("id");
                        nameAttr.Value = "_NODE_TO_SIGN";
                        XmlNode toKhai = listToKhai[0];
                        toKhai.Attributes.Append(nameAttr);
                        docToKhai.LoadXml(toKhai.OuterXml);
                        // Signing works on a separate document that holds only the HSoKhaiThue
                        // element. The result comes back as XML text that contains a CKyDTu
                        // element.
                        string doc1Signed = newSigEnv.SignXml(docToKhai, certSigner, "CKyDTu");

                        XmlDocument docToKhai1 = new XmlDocument();
                        docToKhai1.LoadXml(doc1Signed);

                        XmlNode impNode = xDoc.ImportNode(docToKhai1.GetElementsByTagName("CKyDTu")[0], true);
                        // Only the first CKyDTu from the signed result is imported. It is appended
                        // as the last child of the chosen file's root element, so the original
                        // content stays as it was apart from the added id.
                        xDoc.DocumentElement.AppendChild(impNode);

                        SaveFileDialog s = new SaveFileDialog();
                        s.Title = "Lưu file";
                        s.DefaultExt = "xml";
                        s.Filter = "Xml file (.xml) |*.xml";
                        s.FileName = sFileName + "_signed.xml";
                        if (s.ShowDialog() == DialogResult.OK)
                        {
                            xDoc.Save(s.FileName);
                            MessageBox.Show("Ký điện tử thành công.", "Thông báo");
                        }
                        // Once one file has been signed the loop ends, whether or not the user
                        // saved it.
                        break;
                    }
                    // Reached only when the file has no HSoKhaiThue element. The dialog then opens
                    // again.
                    MessageBox.Show("File xml dữ liệu không đúng cấu trúc. Hãy chọn lại.", "Thông báo");
                }

            }
            catch (Exception ex)
            {
                // Errors such as a file that is not well-formed XML end the whole signing flow
                // after logging, without a message to the user.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
