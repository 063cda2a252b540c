/*
 * Imports a tax declaration XML file into the in-memory sheet model behind the spread. The XML is
 * loaded and some namespace markup is stripped. The identifiers, form code and period are then
 * checked against the WinSettings state, and a mismatch rejects the file with a message dialog and
 * a false result. Otherwise the main sheet is filled from the root. The appendix sheets are
 * cleared and rebuilt by matching each child of HSoKhaiThue/PLuc to the root element name of a
 * template file. The other methods use reflection to find per-declaration hook methods on
 * WinSettings.InstanceClass, filling each parameter by name from the same WinSettings state.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        #region "Nhap XML, TechDB, So lieu ke toan sang TK"

        /// <summary>
        /// Returns true only after every check passes and all matched sheets are filled. It returns
        /// false when a check rejects the file or when any exception is thrown inside the try. It
        /// reads WinSettings throughout and changes ToKhaiInfo.SheetInfos and DicSheet, so
        /// WinSettings must already describe the declaration being edited.
        /// </summary>
        public static bool WinDoWorkImportFormXml(FpSpread winFpSpread, string fileName)
        {
            try
            {
                // A null or empty file name yields an empty string, which LoadXml below rejects by
                // throwing, so the method logs and returns false.
                string xmlString = (string.IsNullOrEmpty(fileName) ? "" : HTKKFile.LoadFile(fileName));
                // Removing the default namespace declaration leaves the elements in no namespace.
                // This lets the unprefixed XPath strings used below match them without an
                // XmlNamespaceManager.
                if (xmlString.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"") != -1)
                    xmlString = xmlString.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                if (xmlString.IndexOf("xmlns=\"http://kekhaithue.gdt.gov.vn/TKhaiThue\"") != -1)
                    xmlString = xmlString.Replace("xmlns=\"http://kekhaithue.gdt.gov.vn/TKhaiThue\"", "");
                // xsi:nil attributes are removed because the xsi prefix declaration was just
                // stripped, and an undeclared prefix would make LoadXml throw.
                if (xmlString.IndexOf("xsi:nil=\"true\"") != -1)
                    xmlString = xmlString.Replace("xsi:nil=\"true\"", "");

                // Only menu M4 strips these two further declarations, and its root is TKhai rather
                // than HSoThueDTu.
                if (WinSettings.MenuID == "M4")
                {
                    if (xmlString.IndexOf("xmlns:n2=\"http://www.altova.com/samplexml/other-namespace\"") != -1)
                        xmlString = xmlString.Replace("xmlns:n2=\"http://www.altova.com/samplexml/other-namespace\"", "");
                    if (xmlString.IndexOf("xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"") != -1)
                        xmlString = xmlString.Replace("xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"", "");
                }

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the parser does not fetch DTDs or external entities referenced
                // by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlString);

                // For menus 78 and U9, the hoatDongLienTuc flag is mapped to "LT" when true and to
                // "KL" otherwise. The result must equal the period's DoanhNghiepHoatDongLienTuc
                // value.
                if (WinSettings.MenuID == "78" || "U9".Equals(WinSettings.MenuID))
                {
                    bool hoatDongLienTuc = ConvertHelpers.ConvertToBool(xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText.Trim());
                    string donViTinhHoatDongLienTuc = "";
                    if (hoatDongLienTuc)
                        donViTinhHoatDongLienTuc = "LT";
                    else
                        donViTinhHoatDongLienTuc = "KL";
                    if (!WinSettings.TTPeriodInfo.DoanhNghiepHoatDongLienTuc.Equals(donViTinhHoatDongLienTuc))
                    {
                        // Every rejection path resumes the spread's layout before showing the
                        // modal message and returning false.
                        winFpSpread.ResumeLayout();
                        frmMessage f = new frmMessage("0278", "3", "3", "Thông báo");
                        f.ShowDialog();
                        return false;
                    }
                }

                // The mst node is looked up at the common path first. B2, O9, M6 and O8 fall back
                // to a path without NNT, and M4 falls back to its own TKhai layout. If the node is
                // still missing, the InnerText access throws and the catch returns false.
                XmlNode nodeMST = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst");
                if (nodeMST == null && (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9" || WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8") )
                {
                    nodeMST = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/mst");
                }
                if (nodeMST == null && WinSettings.MenuID == "M4")
                {
                    nodeMST = xmlDoc.SelectSingleNode("TKhai/DLTKhai/TTChung/MST");
                }
                // Hyphens are removed before the exact comparison, so an XML value of "12-34"
                // matches a stored mst of "1234".
                if (nodeMST.InnerText.Trim().Replace("-", "") != WinSettings.TTinChung.mst)
                {
                    winFpSpread.ResumeLayout();
                    frmMessage f = new frmMessage("0437", "3", "3", "Thông báo");
                    f.ShowDialog();
                    return false;
                }

                // The form code uses the same fallback paths by menu as the mst lookup above.
                XmlNode nodeMa = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maTKhai");
                if (nodeMa == null && (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9" || WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8"))
                    nodeMa = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/maTKhai");
                if (nodeMa == null && WinSettings.MenuID == "M4")
                    nodeMa = xmlDoc.SelectSingleNode("TKhai/DLTKhai/TTChung/MSo");
                
                // Menu 68 with quarterly KieuKy "Q" must carry the fixed code "102", and M4 must
                // carry "03/DL-HĐĐT". Every other menu must match TTinChung.maTKhai.
                if (WinSettings.MenuID == "68" && WinSettings.TTPeriodInfo.KieuKy == "Q")
                {
                    if (nodeMa.InnerText.Trim() != "102")
                    {
                        winFpSpread.ResumeLayout();
                        frmMessage f = new frmMessage("0350", "3", "3", "Thông báo");
                        f.ShowDialog();
                        return false;
                    }
                }                
                else if (WinSettings.MenuID == "M4")
                {
                    if (nodeMa.InnerText.Trim() != "03/DL-HĐĐT")
                    {
                        winFpSpread.ResumeLayout();
                        frmMessage f = new frmMessage("0539", "3", "3", "Thông báo");
                        f.ShowDialog();
                        return false;
                    }
                }
                else if (nodeMa.InnerText.Trim() != WinSettings.TTinChung.maTKhai)
                {
                    winFpSpread.ResumeLayout();
                    frmMessage f = new frmMessage("0350", "3", "3", "Thông báo");
                    f.ShowDialog();
                    return false;
                }

                // Các tờ khai trong danh sách dưới đây không lấy thông tin kỳ tờ khai.
                if ("66;67;09;10;60;61;G2;".IndexOf(WinSettings.MenuID) == -1)
                {
                    // B2, O9, M4, M6 and O8 read their identifiers from alternate paths above, and
                    // they skip the period comparison entirely.
                    if (WinSettings.MenuID != "B2" && WinSettings.MenuID != "O9" && WinSettings.MenuID != "M4" 
                        && WinSettings.MenuID != "M6" && WinSettings.MenuID != "O8")
                    {
                        // All seven KyKKhaiThue and loaiTKhai nodes must exist for the remaining
                        // menus. A missing one throws and ends the import with false.
                        string xkieuKy = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText.Trim();
                        string xkyKKhai = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText.Trim();
                        string xkyKKhaiTuNgay = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuNgay").InnerText.Trim();
                        string xkyKKhaiDenNgay = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenNgay").InnerText.Trim();
                        string xkyKKhaiTuThang = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuThang").InnerText.Trim();
                        string xkyKKhaiDenThang = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenThang").InnerText.Trim();
                        string xloaiTKhai = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/loaiTKhai").InnerText.Trim();

                        // For these menus an XML loaiTKhai of "B" is treated as "T" before it is
                        // compared with the period's LoaiToKhai. "U8~".Contains is a substring
                        // test, so menu U8 matches.
                        if ((WinSettings.MenuID == "G4" || WinSettings.MenuID == "N5" || WinSettings.MenuID == "H5" || WinSettings.MenuID == "O7" || WinSettings.MenuID == "P5" || WinSettings.MenuID == "U6" || "U8~".Contains(WinSettings.MenuID)) && xloaiTKhai == "B")
                        {
                            xloaiTKhai = "T";
                        }
                        // Kỳ trước xuất ra XML là D_D -> Xử lý riêng để so sánh
                        if (WinSettings.MenuID == "G7" && xkieuKy == "D")
                        {
                            // Setting the value to "D_D" sends G7 daily files into the empty skip
                            // branch below.
                            xkieuKy = "D_D";
                        }

                        // For G3, the XML kinds "DK" and "LD" become "M" and "D"; other values are
                        // kept.
                        if (WinSettings.MenuID == "G3")
                        {
                            if (xkieuKy == "DK")
                                xkieuKy = "M";
                            if (xkieuKy == "LD")
                                xkieuKy = "D";
                        }

                        // N2 and N6 turn "M" into "D". They then copy the stored kyKKhai over the
                        // XML value, so the kyKKhai check at the end always passes for them.
                        if (WinSettings.MenuID == "N2" || WinSettings.MenuID == "N6")
                        {
                            if (xkieuKy == "M")
                                xkieuKy = "D";
                            
                            xkyKKhai = WinSettings.TTinChung.kyKKhai;
                        }

                        // The rejection branch that follows fires in two cases. The first is a
                        // menu outside 29, 10, G3, 35 and Q4 whose kieuKy or any from/to day or
                        // month differs. Here a stored kieuKy of "D_D" is compared as "Y", so XML
                        // "Y" against stored "D_D" counts as equal. The second is a menu not found
                        // by substring search in the long list, and not 95, whose loaiTKhai
                        // differs from the period's LoaiToKhai.
                        if (WinSettings.MenuID == "66" || WinSettings.MenuID == "67" || WinSettings.MenuID == "09" || WinSettings.MenuID == "10" || WinSettings.MenuID == "60" || WinSettings.MenuID == "61" || WinSettings.MenuID == "G2" || (WinSettings.MenuID == "G7" && xkieuKy == "D_D"))
                        {
                            //Không lấy thông tin kỳ tờ khai.
                        }
                        else if ((WinSettings.MenuID != "29" && WinSettings.MenuID != "10" && WinSettings.MenuID != "G3" &&
                            WinSettings.MenuID != "35" && WinSettings.MenuID != "Q4" &&
                            (xkieuKy != ((WinSettings.TTinChung.kieuKy.Equals("D_D")) ? "Y" : WinSettings.TTinChung.kieuKy) || xkyKKhaiTuNgay != WinSettings.TTinChung.kyKKhaiTuNgay || xkyKKhaiDenNgay != WinSettings.TTinChung.kyKKhaiDenNgay || xkyKKhaiTuThang != WinSettings.TTinChung.kyKKhaiTuThang || xkyKKhaiDenThang != WinSettings.TTinChung.kyKKhaiDenThang))
                            || (("78;A1;A3;53;19,22;64;65;66;67;68;18;27;91;07;13;09;10;14;60;61;62;17;G2;U9;X2;X1;".IndexOf(WinSettings.MenuID) == -1 && xloaiTKhai != WinSettings.TTPeriodInfo.LoaiToKhai)
                            && !WinSettings.MenuID.Equals("95")))
                        {
                            winFpSpread.ResumeLayout();
                            frmMessage f = new frmMessage("0437", "3", "3", "Thông báo");
                            f.ShowDialog();
                            return false;
                        }

                        else if (WinSettings.MenuID == "30" && WinSettings.TTinChung.kieuKy == "Q")
                        {
                        }
                        else if (WinSettings.MenuID == "A4")
                        {
                        }
                        else if (WinSettings.MenuID == "99" || WinSettings.MenuID == "H6")
                        {
                        }
                        else
                        {
                            // Menus not exempted above must also match kyKKhai exactly. The exempt
                            // ones are 30 when quarterly, A4, 99 and H6, which skip this check.
                            if (xkyKKhai != WinSettings.TTinChung.kyKKhai
                                    )
                            {
                                winFpSpread.ResumeLayout();
                                frmMessage f = new frmMessage("0437", "3", "3", "Thông báo");
                                f.ShowDialog();
                                return false;
                            }
                        }
                    }
                }

                // The StartImportXML_0 hook, if one exists, sees the root element before any sheet
                // is filled from it.
                XmlNode node = xmlDoc.DocumentElement;
                StartImportXML(node, 0);

                if (WinSettings.MenuID == "M4")
                {
                    // Sheet 0 is always the main declaration. It is filled from TKhai for M4 and
                    // from HSoThueDTu otherwise, with the KHBS flag off.
                    ProcessXMLNode(WinSettings.ToKhaiInfo.SheetInfos[0], xmlDoc.SelectSingleNode("TKhai"), false);
                }
                else
                {
                    ProcessXMLNode(WinSettings.ToKhaiInfo.SheetInfos[0], xmlDoc.SelectSingleNode("HSoThueDTu"), false);
                }
                // Selected cells are processed before parent cells for every sheet that gets
                // filled, here and in the appendix loop.
                ProcessSelectedCell(WinSettings.ToKhaiInfo.SheetInfos[0]);
                ProcessParentCell(WinSettings.ToKhaiInfo.SheetInfos[0]);
                WinSettings.ToKhaiInfo.SheetInfos[0].IsReadDataFile = true;

                // Appendix data lives under HSoKhaiThue/PLuc. When PLuc is absent or empty,
                // xmlNodePluc stays null and no appendix sheet is rebuilt.
                XmlNode xmlNodeRoot = xmlDoc.SelectSingleNode("HSoThueDTu/HSoKhaiThue/PLuc");
                XmlNodeList xmlNodePluc = null;
                // i starts at 1 so the clearing loop leaves sheet 0 intact. It is then reused as
                // the PLuc child index.
                int i = 1;
                if (xmlNodeRoot != null && xmlNodeRoot.HasChildNodes)
                    xmlNodePluc = xmlNodeRoot.ChildNodes;

                // Every appendix slot is reset to null and its name is removed from DicSheet, even
                // when the file has no PLuc. This keeps DicSheet.Add below from meeting a name
                // left over from an earlier load.
                for (; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                        if (WinSettings.DicSheet.ContainsKey(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName))
                            WinSettings.DicSheet.Remove(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName);
                    WinSettings.ToKhaiInfo.SheetInfos[i] = null;
                }

                if (xmlNodePluc != null && xmlNodePluc.Count > 0)
                {
                    XmlNodeList lstSheet = null;
                    XmlDocument xmldocument = new XmlDocument();
                    // The current menu node is reparsed into its own document so that its Sheet
                    // elements can be listed. lstSheet is indexed by each sheet's stt, which must
                    // also be its position in SheetInfos.
                    xmldocument.LoadXml(WinSettings.xmlMenuNode.OuterXml);
                    lstSheet = xmldocument.GetElementsByTagName("Sheet");

                    // lstResult holds the menu's sheets. The j loop starts at 1, which skips the
                    // entry for the main sheet.
                    List<HTKKSheetInMenu> lstResult = getAllSheetInMenu(lstSheet);

                    if (xmlNodePluc.Count > 0)
                    {
                        // Each PLuc child is tested against every menu sheet in turn. The j loop
                        // does not stop at a match, so every sheet whose template root name equals
                        // the child's name receives that node.
                        for (i = 0; i < xmlNodePluc.Count; i++)
                        {
                            XmlNode childNode = xmlNodePluc[i];
                            string childNodeName = childNode.Name;
                            for (int j = 1; j < lstResult.Count; j++)
                            {
                                string xmlFileName = "";
                                string pluccode = "";
                                // flagKHBS is passed to ProcessXMLNode. It is true only when
                                // KieuKHBS is "2" and the supplementary ("B") branch below sets
                                // it.
                                bool flagKHBS = false;

                                if (WinSettings.TTPeriodInfo.LoaiToKhai == "B")
                                {
                                    // Substring search over this list is the membership test. For
                                    // these menus, j above 1 uses the previous sheet's template,
                                    // and j equal to 1 uses the KHBS template from
                                    // GetFileNameKHBSTheoThongTu.
                                    if ("30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID))
                                    {
                                        // For example, InterfaceTemplateXml "T/", dataFile "PL1"
                                        // and VersionXML "2.0.1" give "T/PL1_xml_201.xml".
                                        if (j > 1)
                                            xmlFileName = string.Format("{0}{1}_xml_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, lstResult[j - 1].dataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                                        else
                                            xmlFileName = GetFileNameKHBSTheoThongTu(WinSettings.ToKhaiInfo.InterfaceTemplateXml);
                                        flagKHBS = WinSettings.ToKhaiInfo.KieuKHBS == "2";
                                    }
                                    else if (WinSettings.MenuID == "N7")
                                    {
                                        // N7 skips its last menu sheet and builds the template
                                        // name from the current sheet.
                                        if (j == lstResult.Count - 1)
                                            continue;
                                        xmlFileName = string.Format("{0}{1}_xml_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, lstResult[j].dataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                                    }
                                    else
                                    {
                                        // Where KieuKHBS is "3", every sheet is processed. Any
                                        // other non-empty value processes only the last sheet, and
                                        // an empty value processes all sheets using the KHBS
                                        // template.
                                        if (WinSettings.ToKhaiInfo.KieuKHBS == "3")
                                        {
                                            //Phải lấy dữ liệu cho KHBS 01/KHBS thì mới nhập dữ liệu cho Bảng 01-1/KHBS dc
                                        }
                                        else if (WinSettings.ToKhaiInfo.KieuKHBS != "")
                                            if (j != lstResult.Count - 1)
                                                continue;

                                        if (WinSettings.ToKhaiInfo.KieuKHBS == "3")
                                        {
                                            // With KieuKHBS "3", the sheets named "01-1/KHBS" and
                                            // "01-KHBS" get fixed template names, chosen by
                                            // further menu lists. All other sheets use their
                                            // dataFile template.
                                            if (lstResult[j].sheetName == "01-1/KHBS")
                                            {
                                                if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                                                    xmlFileName = string.Format("{0}{1}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_1_TT80_DVT_xml");
                                                else
                                                    xmlFileName = string.Format("{0}{1}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_1_TT80_xml");
                                            }
                                            else
                                            {
                                                if (lstResult[j].sheetName == "01-KHBS")
                                                {
                                                    if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                                                        xmlFileName = string.Format("{0}{1}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_TT80_DVT_xml");
                                                    else if ("D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,R5,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                                                        xmlFileName = string.Format("{0}{1}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_DIA_BAN_xml");
                                                    else
                                                        xmlFileName = string.Format("{0}{1}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, "KHBS_01_TT80_xml");
                                                }
                                                else
                                                {
                                                    xmlFileName = string.Format("{0}{1}_xml_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, lstResult[j].dataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without KieuKHBS "3", every sheet reaching this line
                                            // uses the same template from
                                            // GetFileNameKHBSTheoThongTu.
                                            xmlFileName = GetFileNameKHBSTheoThongTu(WinSettings.ToKhaiInfo.InterfaceTemplateXml);
                                        }
                                        flagKHBS = WinSettings.ToKhaiInfo.KieuKHBS == "2";
                                    }
                                }
                                // This block can overwrite the file name set in the "B" branch
                                // above, because menu IDs 30 and 31 appear in both lists. With
                                // KieuKHBS "3", the last two menu sheets are skipped, otherwise
                                // only the last one when it is the KHBS sheet. The rest use the
                                // dataFile template.
                                if (WinSettings.TTPeriodInfo.LoaiToKhai == "C" || "31;30;39;33;28;M2".IndexOf(WinSettings.MenuID) > -1
                                    || (WinSettings.TTPeriodInfo.LoaiToKhai == "T" && WinSettings.MenuID == "N7"))
                                {
                                    // With KieuKHBS "3", the last two menu sheets are never
                                    // matched here.
                                    if (WinSettings.ToKhaiInfo.KieuKHBS == "3")
                                    {
                                        if (j == lstResult.Count - 1 || j == lstResult.Count - 2)
                                            continue;
                                    }
                                    else
                                    {
                                        if (j == lstResult.Count - 1 && lstResult[j].sheetName.Contains("KHBS"))
                                            continue;
                                    }                                    
                                    // The file name uses the same dataFile and version pattern as
                                    // in the example above, with the version dots removed.
                                    xmlFileName = string.Format("{0}{1}_xml_{2}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml, lstResult[j].dataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                                }

                                // A template is loaded for every pair of PLuc child and sheet that
                                // was not skipped. A missing or invalid file throws, and the whole
                                // import returns false.
                                XmlDocument xmldocumentphuluc = new XmlDocument();
                                xmldocumentphuluc.Load(xmlFileName);

                                // The appendix element name to match is read from the template.
                                // These branches take its first top-level node.
                                if (WinSettings.TTPeriodInfo.LoaiToKhai == "C" || "31;30;39;33;28;M2".IndexOf(WinSettings.MenuID) > -1 
                                    || (WinSettings.TTPeriodInfo.LoaiToKhai == "T" && WinSettings.MenuID == "N7"))
                                    pluccode = xmldocumentphuluc.ChildNodes[0].Name;
                                else if (WinSettings.TTPeriodInfo.LoaiToKhai == "B" && WinSettings.MenuID == "N7")
                                {
                                    pluccode = xmldocumentphuluc.ChildNodes[0].Name;
                                }
                                else
                                {
                                    if ("30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID) && j > 1)
                                    {
                                        pluccode = xmldocumentphuluc.ChildNodes[0].Name;
                                    }
                                    else
                                    {
                                        if (WinSettings.ToKhaiInfo.KieuKHBS == "3")
                                        {
                                            pluccode = xmldocumentphuluc.ChildNodes[0].Name;
                                        }
                                        else
                                        {
                                            // Only the remaining supplementary case reads the
                                            // template's second top-level node.
                                            pluccode = xmldocumentphuluc.ChildNodes[1].Name;
                                        }
                                    }
                                }

                                // Element names are compared exactly, including any prefix.
                                if (childNodeName == pluccode)
                                {
                                    HTKKCMCSheetInfo sheetPhuLuc;
                                    // Here the TTinChung loaiTKhai decides the branch, while the
                                    // template choice above used the period's LoaiToKhai.
                                    if ("30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID) && WinSettings.TTinChung.loaiTKhai == "B")
                                    {
                                        // The index shift mirrors the template choice. A match at
                                        // j above 1 fills sheet j-1, and a match at j equal to 1
                                        // fills the last menu sheet.
                                        if (j > 1)
                                        {
                                            sheetPhuLuc = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, lstSheet, lstResult[j - 1].stt, true, WinSettings.TTPeriodInfo);
                                            WinSettings.ToKhaiInfo.SheetInfos[lstResult[j - 1].stt] = sheetPhuLuc;
                                            // The sheet name comes from the menu's SheetName
                                            // attribute at the same stt and is registered with the
                                            // value 2.
                                            WinSettings.DicSheet.Add(lstSheet[lstResult[j - 1].stt].Attributes["SheetName"].Value, 2);
                                            WinSettings.ToKhaiInfo.SheetInfos[lstResult[j - 1].stt].IsReadDataFile = true;
                                            ProcessXMLNode(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j - 1].stt], xmlNodePluc[i], flagKHBS);
                                            ProcessSelectedCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j - 1].stt]);
                                            ProcessParentCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j - 1].stt]);
                                        }
                                        else
                                        {
                                            sheetPhuLuc = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, lstSheet, lstResult[lstResult.Count - 1].stt, true, WinSettings.TTPeriodInfo);
                                            WinSettings.ToKhaiInfo.SheetInfos[lstResult[lstResult.Count - 1].stt] = sheetPhuLuc;
                                            WinSettings.DicSheet.Add(lstSheet[lstResult[lstResult.Count - 1].stt].Attributes["SheetName"].Value, 2);
                                            WinSettings.ToKhaiInfo.SheetInfos[lstResult[lstResult.Count - 1].stt].IsReadDataFile = true;
                                            ProcessXMLNode(WinSettings.ToKhaiInfo.SheetInfos[lstResult[lstResult.Count - 1].stt], xmlNodePluc[i], flagKHBS);
                                            ProcessSelectedCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[lstResult.Count - 1].stt]);
                                            ProcessParentCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[lstResult.Count - 1].stt]);
                                        }
                                    }
                                    else if (WinSettings.ToKhaiInfo.KieuKHBS == "3" && WinSettings.TTinChung.loaiTKhai == "B")
                                    {
                                        // KHBS type "3" and the general case both fill the sheet
                                        // at lstResult[j].stt. Each builds its info with
                                        // GetHTKKSheetInfo, stores it at that index, registers its
                                        // name, marks it read and imports the node.
                                        sheetPhuLuc = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, lstSheet, lstResult[j].stt, true, WinSettings.TTPeriodInfo);
                                        WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt] = sheetPhuLuc;
                                        WinSettings.DicSheet.Add(lstSheet[lstResult[j].stt].Attributes["SheetName"].Value, 2);
                                        WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt].IsReadDataFile = true;
                                        ProcessXMLNode(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt], xmlNodePluc[i], flagKHBS);
                                        ProcessSelectedCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt]);
                                        ProcessParentCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt]);
                                    }
                                    else
                                    {
                                        sheetPhuLuc = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, lstSheet, lstResult[j].stt, true, WinSettings.TTPeriodInfo);
                                        WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt] = sheetPhuLuc;
                                        WinSettings.DicSheet.Add(lstSheet[lstResult[j].stt].Attributes["SheetName"].Value, 2);
                                        WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt].IsReadDataFile = true;
                                        ProcessXMLNode(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt], xmlNodePluc[i], flagKHBS);
                                        ProcessSelectedCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt]);
                                        ProcessParentCell(WinSettings.ToKhaiInfo.SheetInfos[lstResult[j].stt]);
                                    }
                                    
                                    
                                }
                            }
                        }
                    }
                }
                // Reaching this point means every check passed. PLuc children that matched no
                // template are ignored.
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged under this method's name and reported only as a false
                // result.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
        }

        /// <summary>
        /// The first method from GetMethods whose name contains "FinishImportXML" is invoked on
        /// WinSettings.InstanceClass, and only that one. If no name matches, nothing is invoked.
        /// There is no try block, so an exception from the invoked method reaches the caller.
        /// </summary>
        public static void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            MethodInfo[] methods = GetMethods();
            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name.IndexOf("FinishImportXML") != -1)
                {
                    ParameterInfo[] parameters = methods[i].GetParameters();
                    object[] parametersArray = new object[parameters.Length];

                    for (int j = 0; j < parameters.Length; j++)
                    {
                        // Arguments are matched by parameter name, and any name not listed here
                        // receives null.
                        switch (parameters[j].Name)
                        {
                            case "winFpSpread":
                                parametersArray[j] = winFpSpread;
                                break;
                            case "ToKhaiInfo":
                                // The ToKhaiInfo argument passed in is not used here;
                                // WinSettings.ToKhaiInfo is supplied instead.
                                parametersArray[j] = WinSettings.ToKhaiInfo;
                                break;
                            case "TTinChung":
                                parametersArray[j] = WinSettings.TTinChung;
                                break;
                            case "PeriodInfo":
                                parametersArray[j] = WinSettings.TTPeriodInfo;
                                break;
                            case "HeaderInfo":
                                parametersArray[j] = WinSettings.HTKKHeaderInfo;
                                break;
                        }
                    }
                    methods[i].Invoke(WinSettings.InstanceClass, parametersArray);
                    // The return stops the search, so later methods with a matching name are never
                    // called.
                    return;
                }
            }
        }

        /// <summary>
        /// Calls the hook named "StartImportXML_" followed by index, such as StartImportXML_0 for
        /// index 0. If GetMethod finds nothing, it does nothing.
        /// </summary>
        public static void StartImportXML(XmlNode xmlNode, int index)
        {
            try
            {
                MethodInfo method = GetMethod("StartImportXML_" + index);
                if (method == null)
                    return;
                ParameterInfo[] parameters = method.GetParameters();
                // Parameters named ToKhaiInfo, TTinChung, PeriodInfo and xmlNode are filled from
                // WinSettings or the given node, and any other name gets null.
                object[] parametersArray = new object[parameters.Length];
                for (int j = 0; j < parameters.Length; j++)
                {
                    switch (parameters[j].Name)
                    {
                        case "ToKhaiInfo":
                            parametersArray[j] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            parametersArray[j] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            parametersArray[j] = WinSettings.TTPeriodInfo;
                            break;
                        case "xmlNode":
                            parametersArray[j] = xmlNode;
                            break;
                    }
                }
                method.Invoke(WinSettings.InstanceClass, parametersArray);
            }
            catch (Exception e)
            {
                // A failure in the hook is logged and swallowed, so the XML import continues after
                // it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Follows the same dispatch as FinishImportXML, but finds the first method whose name
        /// contains "FinishImportExcel". Its ToKhaiInfo argument is likewise replaced by
        /// WinSettings.ToKhaiInfo.
        /// </summary>
        public static void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            MethodInfo[] methods = GetMethods();
            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name.IndexOf("FinishImportExcel") != -1)
                {
                    ParameterInfo[] parameters = methods[i].GetParameters();
                    object[] parametersArray = new object[parameters.Length];

                    for (int j = 0; j < parameters.Length; j++)
                    {
                        switch (parameters[j].Name)
                        {
                            case "winFpSpread":
                                parametersArray[j] = winFpSpread;
                                break;
                            case "ToKhaiInfo":
                                parametersArray[j] = WinSettings.ToKhaiInfo;
                                break;
                            case "TTinChung":
                                parametersArray[j] = WinSettings.TTinChung;
                                break;
                            case "PeriodInfo":
                                parametersArray[j] = WinSettings.TTPeriodInfo;
                                break;
                            case "HeaderInfo":
                                parametersArray[j] = WinSettings.HTKKHeaderInfo;
                                break;
                        }
                    }
                    // Exceptions from the invoked hook are not caught here.
                    methods[i].Invoke(WinSettings.InstanceClass, parametersArray);
                    return;
                }
            }
        }

        #endregion
    }
}
