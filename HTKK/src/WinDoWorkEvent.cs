/*
 * Saves spreadsheet sheets back to the declaration's sheet info, and exports the whole declaration
 * to an XML file, optionally checked against an XSD. The export builds an XML document from the
 * first sheet and adds common info, header and sheet data. It appends each further sheet under the
 * appendix node, saves a temporary copy and validates it. On success it stamps a hash and writes
 * the final file. Validation errors are collected in a log file under the taxpayer's data folder.
 * The validator reads that file's existence as the pass/fail signal, so the export deletes it
 * before validating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Xml.XPath;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Security;
using System.Xml.Schema;
using System.Reflection;
using TAX.HTKK.ComputeHash;
using System.Collections;
using Ionic.Zip;


namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        #region ***************** PUBLIC METHOD *****************
        /// <summary>
        /// Sheets are matched by index, so SheetInfos[i] must line up with winFpSpread.Sheets[i].
        /// Only sheets whose name is registered in WinSettings.DicSheet are saved. Any exception
        /// stops the loop, is logged and returns false; sheets saved before the failure keep their
        /// new values.
        /// </summary>
        public static bool WinDoWorkSave(FpSpread winFpSpread)
        {
            try
            {
                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                    {
                        if (WinSettings.DicSheet.ContainsKey(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName))
                            WinDoWorkSheetSave(winFpSpread.Sheets[i], WinSettings.ToKhaiInfo.SheetInfos[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns "" on success, "0279" when XSD validation fails and "0281" when an exception
        /// escapes. Sheet 0 supplies the root document. Every later sheet that has data, or is
        /// forced in, is exported on its own and imported under the appendix node.
        /// </summary>
        public static string WinDoWorkExportXML(FpSpread winFpSpread, string fileName)
        {
            string result = "";
            try
            {
                // Cleared here because the over-200000-row branch near the end splices this
                // string's contents into the saved file.
                WinSettings.ExportingData = "";
                // "U8~".Contains is a substring test, so any MenuID found inside that string
                // matches, such as "U8".
                if (WinSettings.MenuID == "G4" || WinSettings.MenuID == "N5" || WinSettings.MenuID == "H5" || WinSettings.MenuID == "O7" || WinSettings.MenuID == "P5"
                   || WinSettings.MenuID == "U6" || "U8~".Contains(WinSettings.MenuID))
                {
                    // soLanTT is shared class state, filled from row 1 of the first sheet at the
                    // column given by the letter T minus one.
                    soLanTT = winFpSpread.Sheets[0].Cells[1, HTKKFile.ColumnLettersToIndex("T") - 1].Text;
                }
                XmlNode xmlnodeNode;
                // The first sheet yields the template document; every other sheet is later
                // imported into it.
                XmlDocument xmlDocTemplate = WinDoWorkGetExportSheetXML(winFpSpread.Sheets[0], WinSettings.ToKhaiInfo.SheetInfos[0]);
                /* Thêm thuộc tính cho HDDT
                 * */
                XmlAttribute attri;
                // Namespace declarations are added as plain attributes on the root so that they
                // appear in the saved file. M4 uses a TKhai root with four declarations; every
                // other MenuID uses an HSoThueDTu root with two.
                if (WinSettings.MenuID == "M4"){
                     xmlnodeNode = xmlDocTemplate.SelectSingleNode("TKhai");

                     attri = xmlDocTemplate.CreateAttribute("xmlns:xsi");
                    attri.Value = "http://www.w3.org/2001/XMLSchema-instance";
                    xmlnodeNode.Attributes.SetNamedItem(attri);

                    attri = xmlDocTemplate.CreateAttribute("xmlns");
                    attri.Value = "http://kekhaithue.gdt.gov.vn/TKhaiThue";
                    xmlnodeNode.Attributes.SetNamedItem(attri);

                    attri = xmlDocTemplate.CreateAttribute("xmlns:n2");
                    attri.Value = "http://www.altova.com/samplexml/other-namespace";
                    xmlnodeNode.Attributes.SetNamedItem(attri);

                    attri = xmlDocTemplate.CreateAttribute("xmlns:ds");
                    attri.Value = "http://www.w3.org/2000/09/xmldsig#";
                    xmlnodeNode.Attributes.SetNamedItem(attri);
                }
                else
                {
                     xmlnodeNode = xmlDocTemplate.SelectSingleNode("HSoThueDTu");

                     attri = xmlDocTemplate.CreateAttribute("xmlns:xsi");
                    attri.Value = "http://www.w3.org/2001/XMLSchema-instance";
                    xmlnodeNode.Attributes.SetNamedItem(attri);

                    attri = xmlDocTemplate.CreateAttribute("xmlns");
                    attri.Value = "http://kekhaithue.gdt.gov.vn/TKhaiThue";
                    xmlnodeNode.Attributes.SetNamedItem(attri);

                }

                // With no agent tax code and a MenuID other than M4, the agent fields mstDLyThue
                // and ngayKyHDDLyThue get xsi:nil="true" when their text is empty. The whole
                // DLyThue block is then dropped, except for M6, O8, B2 and O9, which keep it.
                if (HTKKFormater.isNullString(WinSettings.HTKKHeaderInfo.mstDLyThue))
                {
                    if(WinSettings.MenuID != "M4"){
                        XmlNode xmlNodDLyThue = xmlDocTemplate.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue").ParentNode;
                    XmlNode dLyThueNode = xmlNodDLyThue.SelectSingleNode("DLyThue");
                    if (dLyThueNode != null)
                    {
                        XmlNode xmlNode = dLyThueNode.SelectSingleNode("mstDLyThue");
                        XmlNode newNode = xmlNode.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                        newNode.Value = "true";
                        if (xmlNode.InnerText == "") xmlNode.Attributes.SetNamedItem(newNode);
                        xmlNode = dLyThueNode.SelectSingleNode("ngayKyHDDLyThue");
                        newNode = xmlNode.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                        newNode.Value = "true";
                        if (xmlNode.InnerText == "") xmlNode.Attributes.SetNamedItem(newNode);
                    }
                    if (dLyThueNode != null && WinSettings.MenuID != "M6" && WinSettings.MenuID != "O8" && WinSettings.MenuID != "B2" && WinSettings.MenuID != "O9")
                        xmlNodDLyThue.RemoveChild(dLyThueNode);
                    }
                }
                // The common info, the header and sheet 0's data all go into the same template
                // before the appendix sheets are added.
                XmlNode node = xmlDocTemplate.DocumentElement;
                switch (WinSettings.MenuID)
                {
                    case "M4":
                        xmlExportTTinChungHDDT(xmlDocTemplate);
                        break;
                    default:
                        xmlExportTTinChung(xmlDocTemplate);
                        break;
                }

                ExportHeaderXML(xmlDocTemplate, 0);

                ExportXML(node, 0);



                XmlNode xmlPL;
                // The appendix parent node sits at a different path under the M4 root than under
                // the HSoThueDTu root.
                if (WinSettings.MenuID == "M4"){
                    xmlPL = xmlDocTemplate.SelectSingleNode("TKhai/DLTKhai/PLuc");
                }
                else{ 
                 xmlPL = xmlDocTemplate.SelectSingleNode("HSoThueDTu/HSoKhaiThue/PLuc");
                }
                // Starts at 1 because sheet 0 already became the root document above.
                int startLoop = 1;
                for (int i = startLoop; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    // By operator precedence this reads as (MenuID "99" and i == 2) or Q6 or Q5.
                    // Those cases are flagged as having data so that the test below always
                    // includes them.
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                        if (WinSettings.MenuID == "99" && i == 2 || WinSettings.MenuID == "Q6" || WinSettings.MenuID == "Q5") WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                    // A sheet is exported if it has data, or if the menu's ParentID is "101_6", or
                    // if the declaration type is "B". A missing ParentID attribute counts as "".
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] != null && (WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu || (WinSettings.xmlMenuNode.Attributes["ParentID"] == null ? "" : WinSettings.xmlMenuNode.Attributes["ParentID"].Value) == "101_6" || WinSettings.TTinChung.loaiTKhai == "B")
                        )
                    {
                        if (WinSettings.DicSheet.ContainsKey(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName))
                        {
                            if (WinSettings.ToKhaiInfo.SheetInfos[i].SheetName != "Header")
                            {
                                XmlDocument xmlDoc = WinDoWorkGetExportSheetXML(winFpSpread.Sheets[i], WinSettings.ToKhaiInfo.SheetInfos[i]);
                                // For supplement type "3" on a "B" declaration, only the last two
                                // sheets get the supplement common info written into their own
                                // document.
                                if (WinSettings.ToKhaiInfo.KieuKHBS == "3" && WinSettings.TTPeriodInfo.LoaiToKhai == "B" && (i == WinSettings.ToKhaiInfo.SheetInfos.Count - 1 || i == WinSettings.ToKhaiInfo.SheetInfos.Count - 2))
                                {
                                    xmlExportTTinChungKHBS(xmlDoc);
                                }
                                HTKKFile.LogRun("ExportXML", "WinDoWorkGetExportSheetXML");
                                XmlNode node1 = xmlDoc.DocumentElement;

                                ExportXML(node1, i);
                                if (WinSettings.MenuID.Equals("N8") && i == 8)
                                {
                                    ExportTableF7XML(winFpSpread, node1, 8);
                                }
                                // For the listed menus on a "B" declaration, the KHBS sheet goes
                                // first under the appendix node; every other sheet is appended in
                                // loop order. The list test is a substring match, like the one
                                // above.
                                if (WinSettings.TTPeriodInfo.LoaiToKhai == "B" && "30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID) && WinSettings.ToKhaiInfo.SheetInfos[i].SheetName == "KHBS")
                                {
                                    xmlPL.InsertBefore(xmlPL.OwnerDocument.ImportNode(node1, true), xmlPL.FirstChild);
                                }
                                else
                                {
                                    XmlNode node2 = xmlDocTemplate.ImportNode(node1, true);
                                    HTKKFile.LogRun("ExportXML", "ImportNode " + i);
                                    xmlPL.AppendChild(node2);
                                    HTKKFile.LogRun("ExportXML", "AppendChild " + i);
                                }
                            }
                        }
                    }
                }
                // An appendix node left with no children is removed from the output.
                if (xmlPL != null)
                {
                    if (!xmlPL.HasChildNodes)
                    {
                        xmlPL.ParentNode.RemoveChild(xmlPL);
                    }
                }
                // The temporary copy lives at DATAFILES\<mst>\tmpExport.xml, next to
                // log_valid.txt.
                string tmpFile = "tmpExport.xml";
                string dataFiles = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                string fileTmp = dataFiles + "\\" + tmpFile;
                string logPath = dataFiles + "\\" + "log_valid.txt";
                // A leftover log from an earlier run would make validation report failure, so it
                // is removed first.
                if (File.Exists(logPath))
                {
                    HTKKFile.DeleteFile(logPath);
                }
                xmlDocTemplate.Save(fileTmp);
                HTKKFile.LogRun("ExportXML", "Save");
                // An empty XsdFileName skips validation and goes straight to hashing and saving.
                if (string.IsNullOrEmpty(WinSettings.ToKhaiInfo.XsdFileName)
                    || (!string.IsNullOrEmpty(WinSettings.ToKhaiInfo.XsdFileName)
                            && ValidateXmlAgainstXsd(fileTmp, WinSettings.ToKhaiInfo.XsdFileName)))
                {
                    HTKKFile.LogRun("ExportXML", "ValidateXmlAgainstXsd");
                    try
                    {
                        // Very large exports of MenuID 33, with more than 200000 rows in the first
                        // table of sheet 1, skip hashing here.
                        if (WinSettings.MenuID == "33" && WinSettings.ToKhaiInfo.SheetInfos.Count > 1 && WinSettings.ToKhaiInfo.SheetInfos[1] != null
                                && WinSettings.ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 200000)
                        {
                        }
                        else
                        {
                            // The hash covers a copy of HSoKhaiThue with TTinDVu removed. TTinDVu
                            // is where the hash is then written, so writing it does not change the
                            // hashed content. A document without this path, such as an M4 export,
                            // is saved unhashed.
                            XmlNode xmlSoThue = xmlDocTemplate.SelectSingleNode("/HSoThueDTu/HSoKhaiThue");
                            if (xmlSoThue != null)
                            {
                                var xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(xmlSoThue.OuterXml);

                                var xmlTTinDVu = xmlDoc.SelectSingleNode("/HSoKhaiThue/TTinChung/TTinDVu");
                                if (xmlTTinDVu != null)
                                {
                                    xmlTTinDVu.ParentNode.RemoveChild(xmlTTinDVu);
                                }

                                var hashString = HashGenerator.GenerateKey(xmlDoc.InnerXml, "<HASH_KEY_PLACEHOLDER>");
                                if (!string.IsNullOrEmpty(hashString))
                                {
                                    // An empty hash leaves ttinNhaCCapDVu unchanged.
                                    xmlDocTemplate.SelectSingleNode("/HSoThueDTu/HSoKhaiThue/TTinChung/TTinDVu/ttinNhaCCapDVu").InnerText = hashString;
                                }
                            }

                            HTKKFile.LogRun("ExportXML", "Process EnCrypt");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A hashing failure is only logged, and the file is still saved below.
                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    }

                    xmlDocTemplate.Save(fileName);

                    // For Q5 and Q6 on a "B" declaration, the already written file is
                    // post-processed using sheet index 1 and the currency-unit path keys.
                    if (WinSettings.TTPeriodInfo.LoaiToKhai == "B" && "Q5,Q6".Contains(WinSettings.MenuID))
                        TAX.HTKK.Business.GeneralFunctions.ExportXmlKHBSSuaDonViTien(fileName, winFpSpread, WinSettings.ToKhaiInfo, 1, "path_ten_don_vi_tien_khbs", "path_ma_don_vi_tien_khbs");
                    HTKKFile.LogRun("ExportXML", "Save Encrypt");
                }
                else
                {

                    /* Export file XML PL01 A ra trong trường hợp > 200k dòng
                    */
                    if (WinSettings.MenuID == "33" && WinSettings.ToKhaiInfo.SheetInfos.Count > 1 && WinSettings.ToKhaiInfo.SheetInfos[1] != null
                                 && WinSettings.ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 200000)
                    {
                        // Everything between the first and the last "<PLuc_05_1_BK_QTT>" opening
                        // tag is replaced by a newline plus WinSettings.ExportingData. Example:
                        // with the tag at offsets 100 and 500 in the file, the content is bytes 0
                        // to 117 (the first tag is 18 characters), then ExportingData, then
                        // everything from byte 518 on. The result is revalidated before being
                        // written to fileName.
                        string fileTmpContent = File.ReadAllText(fileTmp);
                        string fileStart = fileTmpContent.Substring(0, fileTmpContent.IndexOf("<PLuc_05_1_BK_QTT>") + "<PLuc_05_1_BK_QTT>".Length) + Environment.NewLine;
                        string fileEnd = fileTmpContent.Substring(fileTmpContent.LastIndexOf("<PLuc_05_1_BK_QTT>") + "<PLuc_05_1_BK_QTT>".Length);
                        StringBuilder stringFinal = new StringBuilder();
                        stringFinal.Append(fileStart);
                        stringFinal.Append(WinSettings.ExportingData);
                        stringFinal.Append(fileEnd);
                        File.WriteAllText(fileTmp, stringFinal.ToString(), Encoding.UTF8);
                        if (string.IsNullOrEmpty(WinSettings.ToKhaiInfo.XsdFileName)
                            || (!string.IsNullOrEmpty(WinSettings.ToKhaiInfo.XsdFileName)
                                           && ValidateXmlAgainstXsd(fileTmp, WinSettings.ToKhaiInfo.XsdFileName)))
                        {
                            File.WriteAllText(fileName, stringFinal.ToString(), Encoding.UTF8);
                        }
                        else
                        {
                            result = "0279";
                        }
                    }
                    else
                    {
                        result = "0279";
                    }

                }
            }
            catch (Exception ex)
            {
                result = "0281";
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return result;
        }

        /// <summary>
        /// Xu ly doc file
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static IEnumerable<XElement> StreamItem(String uri)
        {
            using (System.IO.Stream stream = File.OpenRead(uri))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                while (reader.Read())
                { if (reader.NodeType == XmlNodeType.Element) yield return XElement.Load(reader.ReadSubtree()); }
            }

        }

        /// <summary>
        /// Returns true only when the schema exists, reading finishes without an exception, and no
        /// validation message produced a log file. ValidationCallBack writes every error and
        /// warning to DATAFILES\&lt;mst&gt;\log_valid.txt. The file's presence after the read is
        /// therefore the failure signal, which is why it is deleted first.
        /// </summary>
        public static bool ValidateXmlAgainstXsd(string xmlPath, String xsdPath)
        {
            string logPath = "log_valid.txt";
            string dataFiles;
            try
            {
                dataFiles = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;

                //DIV's kiem tra du lieu
                if (File.Exists(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + "log_valid.txt"))
                {
                    File.Delete(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + "log_valid.txt");
                }

                if (!File.Exists(xsdPath))
                {
                    // A missing XSD is recorded in the log and counts as a failure.
                    HTKKFile.saveFile(dataFiles, logPath, "Chưa có file XSD");
                    return false;
                }

                XmlReaderSettings settings = new XmlReaderSettings();

                // The schema is registered under the declaration namespace that the export places
                // on the root.
                settings.Schemas.Add("http://kekhaithue.gdt.gov.vn/TKhaiThue", xsdPath);
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                XmlReader reader = XmlReader.Create(xmlPath, settings);
                // The document is read to the end only to trigger validation callbacks; the
                // content itself is not kept.
                while (reader.Read())
                {
                }
                reader.Close();
                dataFiles = dataFiles + "\\" + logPath;
                if (File.Exists(dataFiles))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

                // An exception message, such as one from unreadable XML or a bad schema, is also
                // written to the log, and the run counts as failed.
                dataFiles = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                HTKKFile.saveFile(dataFiles, logPath, ex.Message);
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

        }

        /// <summary>
        /// Warnings and errors both reach the log because ReportValidationWarnings is set. Any
        /// message at all therefore makes ValidateXmlAgainstXsd return false.
        /// </summary>
        private static void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            string logPath = "log_valid.txt";
            string dataFiles = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
            if (args.Severity == XmlSeverityType.Warning)
                HTKKFile.saveFile(dataFiles, logPath, args.Message);
            else
                HTKKFile.saveFile(dataFiles, logPath, args.Message);
        }
        #endregion ***************** PUBLIC METHOD *****************
    }
}
