/*
 * Fills an XML export template with values read from a FarPoint Spread sheet view.
 * WinDoWorkGetExportSheetXML picks a template file from the sheet info and the global WinSettings,
 * loads it, and writes each static cell's value into the node at that cell's XPath. It then treats
 * each table whose ID is "1" as a root table: ExportDataTableToTableNode fills it, and
 * InsertExportTableNode adds a copy for every other table with the same name, cloned from the
 * still-blank template node. Row filling clones a row node per exported sheet row, inserts the
 * clones before the template row and then removes a template node at a menu-dependent position; it
 * also overwrites WinSettings.ExportingData as a side effect. GetControlTypeFromSView_01_1_KHBS
 * refines the configured control type "16" from the real cell type for some menus and sheets. A
 * failure at the top level yields a null document, while the helpers log and swallow their errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
using FarPoint.Win.Spread.CellType;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Lay thong tin File Xml Export khi tham chieu den cac Sheets
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <returns></returns>
        public static XmlDocument WinDoWorkGetExportSheetXML(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Created outside the try so the catch can set it to null; any failure while building
            // makes the method return null instead of a partial document.
            XmlDocument xmlExportDoc = new XmlDocument();
            try
            {
                // InterfaceTemplateXml is used as a prefix that file names are appended to, so
                // each branch below builds a full template path from it.
                string xmlFilePath = WinSettings.ToKhaiInfo.InterfaceTemplateXml;
                // A sheet named "KHBS" with a non-empty KieuKHBS picks its template by form code
                // (MaFile); the SheetID branches below are only tried when this one does not
                // apply.
                if (sInfo.SheetName.Equals("KHBS") && !WinSettings.ToKhaiInfo.KieuKHBS.Equals(""))
                {
                    xmlFilePath = GetFileNameKHBSTheoThongTu(xmlFilePath);
                }
                else if (sInfo.SheetID.Equals("01-KHBS"))
                { 
                    // Membership is tested with string.Contains on the comma-joined list, so any
                    // two-character MenuID in the list selects the DVT variant of the 01 template.
                    if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID)) xmlFilePath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_TT80_DVT_xml.xml";
                    else
                    {
                        // Menus in this second list use the DIA_BAN template; all remaining menus
                        // fall back to the plain TT80 template.
                        if ("D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,R5,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID)) xmlFilePath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_DIA_BAN_xml.xml";
                        else xmlFilePath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_TT80_xml.xml"; 
                    }
                }
                else if (sInfo.SheetID.Equals("01-1-KHBS"))
                {
                    // The same DVT menu list as above chooses between the two 01-1 templates.
                    if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID)) xmlFilePath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_1_TT80_DVT_xml.xml";
                    else xmlFilePath = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "KHBS_01_1_TT80_xml.xml";
                }
                else
                {
                    // Default template name; for example, DataFile "TK01" with VersionXML "2.0.1"
                    // gives the prefix followed by "TK01_xml_201.xml", since the dots are stripped
                    // from the version.
                    xmlFilePath = string.Format("{0}_xml_{1}.xml", WinSettings.ToKhaiInfo.InterfaceTemplateXml + sInfo.DataFile, WinSettings.ToKhaiInfo.VersionXML.Replace(".", ""));
                }

                // A missing or malformed template throws here and ends in the outer catch, so the
                // caller gets null.
                xmlExportDoc.Load(xmlFilePath);

                // Static cells are skipped when their Path is null or empty or when they have no
                // CellTemplate, because there is then no node to write to or no sheet position to
                // read from.
                for (int scellIdx = 0; scellIdx < sInfo.StaticCells.Count; scellIdx++)
                {
                    if (sInfo.StaticCells[scellIdx].Path != null)
                    {
                        if (sInfo.StaticCells[scellIdx].Path.Length > 0)
                        {
                            if (sInfo.StaticCells[scellIdx].CellTemplate != null)
                            {
                                try
                                {
                                    // The path is evaluated against the whole document; if it
                                    // matches no node, the cell is silently skipped.
                                    XmlNode xmlExportSheetNode = xmlExportDoc.SelectSingleNode(sInfo.StaticCells[scellIdx].Path);

                                    if (xmlExportSheetNode != null)
                                    {
                                        // This writes into the shared StaticCells entry, so the
                                        // "0,00" default persists in sInfo after this call; the X1
                                        // check reads TTPeriodInfo.menuID rather than MenuID.
                                        if (sInfo.StaticCells[scellIdx].Controltype == "16" && (WinSettings.MenuID == "78" || WinSettings.MenuID == "A1" || WinSettings.MenuID == "A3" || "X1".Equals(WinSettings.TTPeriodInfo.menuID))) sInfo.StaticCells[scellIdx].DefaultValue = "0,00";
                                        string controlType = sInfo.StaticCells[scellIdx].Controltype;
                                        string defaultValue = sInfo.StaticCells[scellIdx].DefaultValue;

                                        #region LAY KIEU DU LIEU CU THE CAC CHI TIEU - MA CO THE LONG NHAU CHO CAC LOAI TO KHAI CO KET_CAU KHAC NHAU

                                        // For these menus and the two KHBS sheet names, the cell's
                                        // real Spread type can override the configured control
                                        // type.
                                        if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID) || sInfo.SheetName == "01-KHBS" || sInfo.SheetName == "01-1/KHBS")
                                        {
                                            // Row and column are passed as 1-based indices, since
                                            // the helper subtracts 1 from each; defaultValue may
                                            // be rewritten by reference to match the cell's
                                            // decimal places.
                                            string strControlTypeCuThe = GetControlTypeFromSView_01_1_KHBS(sView, sInfo.StaticCells[scellIdx].CellTemplate.RowIndex, sInfo.StaticCells[scellIdx].CellTemplate.ColIndex, ref defaultValue);
                                           // Only a configured type of "16" is replaced, so cells
                                           // configured with any other type keep their type even
                                           // when the sheet cell differs.
                                           if (!string.IsNullOrEmpty(strControlTypeCuThe) && controlType == "16") controlType = strControlTypeCuThe;
                                        }

                                        #endregion

                                        // The value is read as text for the given control type and
                                        // trimmed before it is formatted further.
                                        string item = TAX.HTKK.Business.GeneralFunctions.GetValueExportXML(sView, controlType, sInfo.StaticCells[scellIdx].CellTemplate.RowIndex, sInfo.StaticCells[scellIdx].CellTemplate.ColIndex, defaultValue, sInfo.SheetName).ToString().Trim();

                                        // A 13-character tax code is split after its tenth
                                        // character, e.g. "0123456789001" becomes
                                        // "0123456789-001"; codes of any other length are left as
                                        // they are.
                                        if (controlType == "26")//MaSoThue
                                        {
                                            if (item.Trim().Length == 13)
                                            {
                                                item = item.Substring(0, 10) + "-" + item.Substring(10, 3);
                                            }
                                        }
                                        // An empty value leaves whatever text the template node
                                        // already holds.
                                        if (!string.IsNullOrEmpty(item))
                                            xmlExportSheetNode.InnerText = item;

                                        if (controlType == "2")
                                        {
                                            // For these menus, a checkbox node reading "1" or
                                            // "true" (any case) becomes "true" and anything else
                                            // becomes "false".
                                            if (WinSettings.MenuID == "63" || WinSettings.MenuID == "L1" || WinSettings.MenuID == "A4" || WinSettings.MenuID == "H6" || WinSettings.MenuID == "W7") xmlExportSheetNode.InnerXml = xmlExportSheetNode.InnerXml == "1" || xmlExportSheetNode.InnerXml.ToLower() == "true" ? "true" : "false";
                                            // For 78 and U9 only an exact "1" becomes "true"; the
                                            // Boolean is lowered to give "true" or "false".
                                            if (WinSettings.MenuID == "78" || "U9".Equals(WinSettings.MenuID)) xmlExportSheetNode.InnerXml = xmlExportSheetNode.InnerXml.Equals("1").ToString().ToLower();
                                        }
                                        // Nodes that are still empty after writing get
                                        // xsi:nil="true" when their control type is 14, 26, 33, 96
                                        // or 94, so they are marked as null instead of being left
                                        // as empty strings.
                                        if (string.IsNullOrEmpty(xmlExportSheetNode.InnerXml))
                                        {
                                            if (controlType == "14" || controlType == "26" || controlType == "33" || controlType == "96" || controlType == "94")
                                            {
                                                XmlNode attr = xmlExportSheetNode.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                                                attr.Value = "true";
                                                xmlExportSheetNode.Attributes.SetNamedItem(attr);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The failing cell path is logged before rethrowing, so the
                                    // outer catch logs the exception as well and returns null.
                                    HTKKFile.Log(sInfo.StaticCells[scellIdx].Path);
                                    throw ex;
                                }
                            }
                        }
                    }
                }

                //Export Table
                if (sInfo.Tables != null && sInfo.Tables.Count > 0)
                {
                    // Only tables with ID "1" start an export; tables with other IDs are reached
                    // through the inner loop below as copies of a root table that has the same
                    // name.
                    for (int tableIdx = 0; tableIdx < sInfo.Tables.Count; tableIdx++)
                    {
                        string strTableID = sInfo.Tables[tableIdx].TableID;
                        string strTableName = sInfo.Tables[tableIdx].TableName;
                        HTKKCMCTableInfo tableCurrExport = sInfo.Tables[tableIdx];

                        if ("1" == strTableID)
                        {
                            // If the table path matches no node, the Clone call below throws and
                            // the whole export returns null.
                            XmlNode xmlExportTableNode = xmlExportDoc.SelectSingleNode(tableCurrExport.TablePath);

                            // The clone is taken before any data is written, so every extra table
                            // inserted below starts from the blank template and not from filled
                            // rows.
                            XmlNode xmlExportTableTemplateNode = xmlExportTableNode.Clone();

                            // The root table acts as both the table and its own root, so its
                            // RowsValues count decides whether rows are exported.
                            ExportDataTableToTableNode(sView, xmlExportTableNode, tableCurrExport, tableCurrExport, sInfo.SheetIndex);

                            // The root table's id attribute, in either case spelling, becomes
                            // "ID_1".
                            if (xmlExportTableNode.Attributes["id"] != null) xmlExportTableNode.Attributes["id"].Value = "ID_" + strTableID;
                            if (xmlExportTableNode.Attributes["ID"] != null) xmlExportTableNode.Attributes["ID"].Value = "ID_" + strTableID;

                            for (int tableIdx_i = 0; tableIdx_i < sInfo.Tables.Count; tableIdx_i++)
                            {
                                // A sibling table shares this table's name but has a different ID;
                                // the non-short-circuit & evaluates both comparisons, with no
                                // other effect here.
                                if (strTableName == sInfo.Tables[tableIdx_i].TableName & strTableID != sInfo.Tables[tableIdx_i].TableID)
                                {
                                    // The table path is queried again instead of reusing
                                    // xmlExportTableNode, so it finds whatever node matches after
                                    // the row insertion and template removal done above.
                                    InsertExportTableNode(sView, xmlExportDoc.SelectSingleNode(tableCurrExport.TablePath), xmlExportTableTemplateNode, sInfo.Tables[tableIdx_i], tableCurrExport, sInfo.SheetIndex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exportToExcel)
            {
                // Logs under the current method's name; the null document tells the caller that
                // the export failed.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exportToExcel);
                xmlExportDoc = null;
            }
            return xmlExportDoc;
        }

        /// <summary>
        /// Appends a KHBS template file name to the given prefix: 01_GTGT has its own template, the
        /// listed form codes share the TT156 template, and any other code gets the QT_TT156
        /// template.
        /// </summary>
        private static string GetFileNameKHBSTheoThongTu(string xmlFilePath)
        {
            switch (WinSettings.ToKhaiInfo.MaFile)
            {
                case "01_GTGT":
                    xmlFilePath += "KHBS_01_GTGT_xml.xml";
                    break;
                case "02_GTGT":
                case "03_GTGT":
                case "04_GTGT":
                case "05_GTGT":
                case "01A_TNDN":
                case "01B_TNDN":
                case "02_TNDN":
                case "01_NTNN":
                case "03_NTNN":
                case "01_TAIN":
                case "01_TTDB":
                case "01_TTDB_TT195":
                case "01_BVMT":
                case "01_TBVMT":
                case "01_TD_GTGT":
                case "01A_TNDN_DK":
                case "01B_TNDN_DK":
                case "01_TAIN_DK":
                case "02_TAIN_DK":
                case "03_TD_TAIN":
                case "01_BCTL_DK":
                case "01_PHLP":
                case "04_TNDN":
                case "01_MBAI":
                case "03_TNDN_DK":
                case "02_TNDN_DK":
                case "01_TNDN_DK":
                case "01_QT_LNCL":
                case "01_CTLNDC":
                case "01_AC":
                    xmlFilePath += "KHBS_TT156_xml.xml";
                    break;
                // Any form code not listed above, including an empty one, falls through to the
                // QT_TT156 template.
                default:
                    xmlFilePath += "KHBS_QT_TT156_xml.xml";
                    break;
            }
            return xmlFilePath;
        }

        /// <summary>
        /// Thong tin File Xml Export Reference den Table
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="xmlTableNode"></param>
        /// <param name="tableInfo"></param>
        /// <param name="rootTableInfo"></param>
        public static void ExportDataTableToTableNode(SheetView sView, XmlNode xmlTableNode, HTKKCMCTableInfo tableInfo, HTKKCMCTableInfo rootTableInfo, int sheetIndex = -1)
        {
            // Writes a table's header and footer cells, then expands its rows: one cloned row node
            // per exported sheet row is built, the clones are inserted before the template row,
            // and a template node is then removed at a menu-specific position.
            try
            {
                // Header and footer are written into the table node first; when RowPath is empty
                // the row template is a clone of this node, so every row copy also carries these
                // values.
                ExportDataStaticTableToXMLNode(sView, xmlTableNode, tableInfo.Header, sheetIndex);
                ExportDataStaticTableToXMLNode(sView, xmlTableNode, tableInfo.Footer, sheetIndex);
                
                // The root table's row count gates the export, while the loop below iterates this
                // table's own RowsValues.
                if (rootTableInfo.RowsValues.Count > 0)
                {
                    XmlNode xmlTableParentNode;
                    XmlNode xmlTableRowNode;
                    List<XmlNode> lstXmlTableRowNode = new List<XmlNode>();
                    // With no RowPath the whole table node is the unit that repeats; otherwise the
                    // node at RowPath inside the table is the row template, and its parent
                    // receives the new rows.
                    if (tableInfo.RowsInfo.RowPath == null || tableInfo.RowsInfo.RowPath.Length <= 0)
                    {
                        xmlTableParentNode = xmlTableNode.ParentNode;
                        xmlTableRowNode = xmlTableNode.Clone();
                    }
                    else
                    {
                        // If RowPath matches nothing, this throws; the catch logs it and the
                        // table's rows are not exported.
                        xmlTableParentNode = xmlTableNode.SelectSingleNode(tableInfo.RowsInfo.RowPath).ParentNode;
                        xmlTableRowNode = xmlTableNode.SelectSingleNode(tableInfo.RowsInfo.RowPath);
                    }
                    // This is the row text when every cell holds its default; rows equal to it are
                    // skipped, except row 0, which is always emitted.
                    string defaultRowData = tableInfo.GetRowDataDefault();
                    bool isBigData = false;
                    StringBuilder sbExporting = new StringBuilder();
                    XmlNode tempRow = xmlTableRowNode.Clone();
                    for (int rowIdx = 0; rowIdx < tableInfo.RowsValues.Count; rowIdx++)
                    {
                            // Example: with three rows where only row 1 equals the default, rows 0
                            // and 2 are emitted and get ids ID_1 and ID_3, because ids follow the
                            // sheet row index and not the count of emitted rows.
                            if (defaultRowData != tableInfo.GetRowData(sView, rowIdx) || rowIdx == 0)
                            {
                                // For menu "33" with more than 200000 rows in the second sheet's
                                // first table, no row nodes are inserted; only the text in
                                // ExportingData is built.
                                if (WinSettings.MenuID == "33" && WinSettings.ToKhaiInfo.SheetInfos.Count > 1 && WinSettings.ToKhaiInfo.SheetInfos[1] != null && WinSettings.ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 200000)
                                {
                                    // Once set, isBigData stays true for the rest of the loop; the
                                    // test reads the first table of the second sheet, whatever
                                    // table is being exported now.
                                    isBigData = true;
                                    tempRow = xmlTableRowNode.Clone();
                                }
                                else
                                {
                                    tempRow = xmlTableRowNode.Clone();
                                }
                                // A minOccurs of "0" marks an optional row that is kept only when
                                // at least one of its cells differs from its default.
                                string minoccur = tempRow.Attributes["minOccurs"] == null ? "" : tempRow.Attributes["minOccurs"].Value;
                                bool isBlankRow = true;
                                for (int tableCellIdx = 0; tableCellIdx < tableInfo.RowsInfo.Cells.Count; tableCellIdx++)
                                {
                                    if (tableInfo.RowsInfo.Cells[tableCellIdx].Path != null)
                                        if (tableInfo.RowsInfo.Cells[tableCellIdx].Path.Length > 0)
                                        {
                                            // Cell paths are relative to the row clone; a path
                                            // that matches nothing leaves that cell untouched.
                                            XmlNode xmlTableCellNode = tempRow.SelectSingleNode(tableInfo.RowsInfo.Cells[tableCellIdx].Path);
                                            if (xmlTableCellNode != null)
                                            {
                                                // The nillable flag is read here, before the
                                                // attribute is removed below, so the empty-value
                                                // branch can still act on it.
                                                string xmlNil = xmlTableCellNode.Attributes["nillable"] == null ? "" : xmlTableCellNode.Attributes["nillable"].Value;
                                                string controlType = tableInfo.RowsInfo.Cells[tableCellIdx].Controltype;
                                                string defaultValue = tableInfo.RowsInfo.Cells[tableCellIdx].DefaultValue;
                                                object vll = sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + rowIdx - 1, tableInfo.RowsInfo.Cells[tableCellIdx].CellTemplate.ColIndex - 1].Value;

                                                #region LAY KIEU DU LIEU CU THE CAC CHI TIEU - MA CO THE LONG NHAU CHO CAC LOAI TO KHAI CO KET_CAU KHAC NHAU

                                                // && binds tighter than ||, so either sheet-name
                                                // test requires the SheetInfos entry at sheetIndex
                                                // to be non-null.
                                                if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID) || WinSettings.ToKhaiInfo.SheetInfos[sheetIndex] != null && WinSettings.ToKhaiInfo.SheetInfos[sheetIndex].SheetName == "01-KHBS" || WinSettings.ToKhaiInfo.SheetInfos[sheetIndex] != null && WinSettings.ToKhaiInfo.SheetInfos[sheetIndex].SheetName == "01-1/KHBS")
                                                {
                                                    // The sheet row is the table's template start row
                                                    // plus rowIdx, passed as a 1-based index like the
                                                    // column.
                                                    string strControlTypeCuThe = GetControlTypeFromSView_01_1_KHBS(sView, tableInfo.Location.DataLocationTemplateRowStart + rowIdx, tableInfo.RowsInfo.Cells[tableCellIdx].CellTemplate.ColIndex, ref defaultValue);
                                                    if (!string.IsNullOrEmpty(strControlTypeCuThe) && controlType == "16") controlType = strControlTypeCuThe;
                                                }

                                                #endregion

                                                // The sheet name passed is that of the entry at
                                                // sheetIndex, so sheetIndex must point at the sheet
                                                // being exported.
                                                string item = TAX.HTKK.Business.GeneralFunctions.GetValueExportXML(sView, controlType, tableInfo.Location.DataLocationTemplateRowStart + rowIdx, tableInfo.RowsInfo.Cells[tableCellIdx].CellTemplate.ColIndex, defaultValue, WinSettings.ToKhaiInfo.SheetInfos[sheetIndex].SheetName).Trim();
                                                
                                                // For some menus, placeholder codes in specific
                                                // address fields are turned into empty strings, so
                                                // they follow the empty-value path below.
                                                item = RemoveValueSpecial(tableInfo.RowsInfo.Cells[tableCellIdx], item);

                                                if (controlType == "26")//MaSoThue
                                                {
                                                    if (item.Trim().Length == 13)
                                                    {
                                                        item = item.Substring(0, 10) + "-" + item.Substring(10, 3);
                                                    }
                                                }

                                                // nillable is a marker in the template and not an
                                                // output attribute, so it is removed whenever it
                                                // converts to true.
                                                if (ConvertHelpers.ConvertToBool(xmlNil))
                                                {
                                                    xmlTableCellNode.Attributes.Remove(xmlTableCellNode.Attributes["nillable"]);
                                                }

                                                if (!string.IsNullOrEmpty(item))
                                                {
                                                    // Any value that differs from the cell's default
                                                    // marks the row as not blank, which keeps optional
                                                    // rows.
                                                    if (!item.Equals(defaultValue)) isBlankRow = false;
                                                    if (defaultValue == "0,00" && !item.Contains("."))
                                                        xmlTableCellNode.InnerText = item;
                                                    else 
                                                        xmlTableCellNode.InnerText = item;
                                                }
                                                else
                                                {
                                                    // An empty value in a nillable cell is written as
                                                    // xsi:nil="true".
                                                    if (ConvertHelpers.ConvertToBool(xmlNil))
                                                    {
                                                        XmlNode attr = xmlTableCellNode.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                                                        attr.Value = "true";
                                                        xmlTableCellNode.Attributes.SetNamedItem(attr);
                                                    }
                                                    // For types other than these five, an empty value
                                                    // clears the node's contents; for these types the
                                                    // template text stays, and the nil check below
                                                    // decides.
                                                    if (controlType != "14" && controlType != "26" && controlType != "33" && controlType != "96" && controlType != "94")
                                                    {
                                                        xmlTableCellNode.InnerXml = item;
                                                    }
                                                }

                                                #region CAC TRUONG HOP DAC BIET DOI VOI KIEU DU LIEU CHECKBOX

                                                switch (controlType)
                                                {
                                                    case "2":
                                                        // For these menus a checkbox cell is reduced to
                                                        // "true" only when it holds exactly "1"; any other
                                                        // content, including empty, becomes "false".
                                                        if (WinSettings.MenuID == "33" || WinSettings.MenuID == "A4" || WinSettings.MenuID == "99" ||
                                                            WinSettings.MenuID == "H6" || WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9" ||
                                                            WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8")
                                                            xmlTableCellNode.InnerXml = xmlTableCellNode.InnerXml == "1" ? "true" : "false";
                                                        break;
                                                    default:
                                                        break;
                                                }

                                                #endregion

                                                // A cell of these types that is still empty gets
                                                // xsi:nil; SetNamedItem replaces an attribute with
                                                // the same name, so a nil already set above is not
                                                // doubled.
                                                if (string.IsNullOrEmpty(xmlTableCellNode.InnerXml.Trim()))
                                                {
                                                    if (controlType == "14" || controlType == "26" || controlType == "33" || controlType == "96" || controlType == "94")
                                                    {
                                                        XmlNode attr = xmlTableCellNode.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                                                        attr.Value = "true";
                                                        xmlTableCellNode.Attributes.SetNamedItem(attr);
                                                    }
                                                }
                                            }
                                        }
                                }

                                // Rows are numbered from the sheet row index, so skipped default
                                // rows leave gaps in the ID_ sequence.
                                if (tempRow.Attributes["id"] != null) tempRow.Attributes["id"].Value = "ID_" + (rowIdx + 1).ToString();
                                if (tempRow.Attributes["ID"] != null) tempRow.Attributes["ID"].Value = "ID_" + (rowIdx + 1).ToString();

                                // Big-data rows are never added to the node list, so they appear
                                // only in the exported text and not in the XML document.
                                if (!isBigData)
                                {
                                    // An optional row is kept only when it holds data; its
                                    // minOccurs attribute is removed so the marker does not reach
                                    // the output.
                                    if (minoccur == "0")
                                    {
                                        if (!isBlankRow)
                                        {
                                            tempRow.Attributes.Remove(tempRow.Attributes["minOccurs"]);
                                            lstXmlTableRowNode.Add(tempRow);
                                        }
                                    }
                                    else
                                    {
                                        lstXmlTableRowNode.Add(tempRow);
                                    }
                                }
                                // Every emitted row is appended to the text, whether or not it is
                                // added to the document, with a line break between adjacent tags.
                                sbExporting.Append(tempRow.OuterXml.Replace("><", ">" + Environment.NewLine + "<") + Environment.NewLine);
                            }
                    }
                    // The global text is replaced on each call, so after several tables are
                    // exported it holds only the rows of the table exported last.
                    WinSettings.ExportingData = sbExporting.ToString();

                    // index ends as the position of the last child whose name matches; if no child
                    // matches it stays 0 and rows are inserted at the front.
                    int index = 0;
                    if (xmlTableParentNode != null)
                    {
                        for (int i = 0; i < xmlTableParentNode.ChildNodes.Count; i++)
                        {
                            if (tableInfo.RowsInfo.RowPath != null && (WinSettings.MenuID == "H2" || WinSettings.MenuID == "T8" || WinSettings.MenuID == "T9" || WinSettings.MenuID == "G9" || WinSettings.MenuID == "D1" || WinSettings.MenuID == "H4" || WinSettings.MenuID == "N8" || WinSettings.MenuID == "Q8" || WinSettings.MenuID == "R5" || WinSettings.MenuID == "R7" || WinSettings.MenuID == "U5" || WinSettings.MenuID.Equals("Z5")))
                            {
                                // For these menus the whole RowPath string is compared with a
                                // child's name, so it matches only when RowPath is a single
                                // element name.
                                if (xmlTableParentNode.ChildNodes[i].Name == tableInfo.RowsInfo.RowPath)
                                {
                                    index = i;
                                }
                            }
                            else
                            {
                                if (xmlTableParentNode.ChildNodes[i].Name == xmlTableNode.Name)
                                {
                                    index = i;
                                }
                            }
                        }
                        int childRemove = 0;
                        // Inserting from the last row backwards, each before the same position,
                        // keeps the rows in sheet order starting at index.
                        for (int i = lstXmlTableRowNode.Count - 1; i >= 0; i--)
                        {
                            childRemove++;
                            // Example: with the template row at position 2 and three rows
                            // inserted, the rows take positions 2 to 4 and the template row moves
                            // to 5, which is index plus childRemove.
                            xmlTableParentNode.InsertBefore(lstXmlTableRowNode[i], xmlTableParentNode.ChildNodes[index]);
                        }

                        if (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9")
                        {
                            // For B2 and O9 the last child of the parent is removed, whatever it
                            // is.
                            xmlTableParentNode.RemoveChild(
                                xmlTableParentNode.ChildNodes[xmlTableParentNode.ChildNodes.Count - 1]);
                        }
                        else if (WinSettings.MenuID == "03" && tableInfo.TableName == "PL_TT03")
                        {
                            // For menu 03's PL_TT03 table, the seventh child from the end is
                            // removed.
                            xmlTableParentNode.RemoveChild(
                                xmlTableParentNode.ChildNodes[xmlTableParentNode.ChildNodes.Count - 7]);
                        }
                        else if ((WinSettings.MenuID == "28" || WinSettings.MenuID == "38" || WinSettings.MenuID == "31" ||
                                  WinSettings.MenuID == "30" || WinSettings.MenuID == "29") && tableInfo.TableName.Contains("PLuc_01_1_PL_CNKD"))
                        {
                            // These menus remove the node at index plus childRemove, which is
                            // where the matched template node sits after insertion.
                            xmlTableParentNode.RemoveChild(
                                xmlTableParentNode.ChildNodes[index + childRemove]);
                        }
                        else if (WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8" || WinSettings.MenuID == "H2" ||
                                 WinSettings.MenuID == "T8" || WinSettings.MenuID == "T9" || WinSettings.MenuID == "I4" ||
                                 WinSettings.MenuID == "I7" || WinSettings.MenuID == "D1" || WinSettings.MenuID == "G9" ||
                                 WinSettings.MenuID == "N8" || WinSettings.MenuID == "B8" || WinSettings.MenuID == "H4" ||
                                 WinSettings.MenuID == "C7" || WinSettings.MenuID == "C8" || WinSettings.MenuID == "E8" ||
                                 WinSettings.MenuID == "I8" ||
                                 "~N2~N3~N7~99~Q4~Q5~R1~Q6~Q2~Q9~Q8~R7~R5~U5~Y7~Z5~S1~S5~S6~S9~W3~".IndexOf("~" + WinSettings.MenuID + "~") >
                                 -1)
                        {
                            // Same removal rule as above, for this longer menu list; the
                            // tilde-delimited list is matched by IndexOf on "~" + MenuID + "~".
                            xmlTableParentNode.RemoveChild(
                                xmlTableParentNode.ChildNodes[index + childRemove]);
                        }
                        else
                        {
                            // The child at position childRemove is the template node's new
                            // position only when index was 0; with no rows inserted this removes
                            // the first child.
                            xmlTableParentNode.RemoveChild(
                                xmlTableParentNode.ChildNodes[childRemove]);
                        }
                    }
                }
            }
            catch (Exception exportToExcel)
            {
                // Errors are logged and swallowed, so the document keeps any changes made before
                // the failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exportToExcel);
            }
        }

        /// <summary>
        /// Returns an empty string for the placeholder values 999, 99999 and 9999999 at specific
        /// address code paths under menus B2/O9 and M6/O8; every other value is returned unchanged.
        /// </summary>
        public static string RemoveValueSpecial(HTKKCMCTableCellInfo cell, string value)
        {
            if (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9")
            {
                // Each check needs both the exact path and the exact placeholder of the matching
                // length, so a different value at that path passes through.
                if (cell.Path == "DChokhau/ct19_ma" && value == "999") return "";
                if (cell.Path == "DChokhau/ct20_ma" && value == "99999") return "";
                if (cell.Path == "DChokhau/ct21_ma" && value == "9999999") return "";
            }
            if (WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8")
            {
                if (cell.Path == "DCThuongTru/ct26_ma" && value == "999") return "";
                if (cell.Path == "DCThuongTru/ct27_ma" && value == "99999") return "";
                if (cell.Path == "DCThuongTru/ct28_ma" && value == "9999999") return "";
                if (cell.Path == "DCHienTai/ct30_ma" && value == "999") return "";
                if (cell.Path == "DCHienTai/ct31_ma" && value == "99999") return "";
                if (cell.Path == "DCHienTai/ct32_ma" && value == "9999999") return "";
                if (cell.Path == "ct18_ma" && value == "999") return "";
                if (cell.Path == "ct19_ma" && value == "99999") return "";
                if (cell.Path == "ct20_ma" && value == "9999999") return "";
            }
            return value;
        }

        /// <summary>
        /// Maps the real Spread cell type at a 1-based row and column to a control type code:
        /// Number or Currency give "16", Text gives "0", Mask gives "14", CheckBox gives "2", and
        /// anything else gives "".
        /// </summary>
        public static string GetControlTypeFromSView_01_1_KHBS(SheetView sView, int row, int col, ref string defaultValue)
        {
            try
            {
                // These instances serve only for their runtime types; matching is by exact type
                // equality, so a cell type derived from one of these classes matches no branch.
                NumberCellType n = new NumberCellType();
                CurrencyCellType c = new CurrencyCellType();
                TextCellType t = new TextCellType();
                CheckBoxCellType cb = new CheckBoxCellType();
                MaskCellType ms = new MaskCellType();

                // A null cell type makes the GetType call throw, and the catch then returns "".
                ICellType cellType = sView.Cells[row - 1, col - 1].CellType;

                object value = sView.Cells[row - 1, col - 1].Value;

                if (cellType.GetType() == n.GetType())
                {
                    int decimalPlaces = ((NumberCellType)cellType).DecimalPlaces;
                    // The default is "0," followed by one zero per decimal place: DecimalPlaces 2
                    // gives "0,00".
                    defaultValue = "0,";
                    for (int i = 0; i < decimalPlaces; i++)
                    {
                        defaultValue += "0";
                    }
                    // With zero decimal places the string is just "0," (length 2), so it becomes
                    // "0".
                    if (defaultValue.Length == 2) defaultValue = "0";
                    return "16";
                }
                else if (cellType.GetType() == c.GetType())
                {
                    // Currency cells build their default the same way as Number cells and report
                    // the same "16" type.
                    int decimalPlaces = ((CurrencyCellType)cellType).DecimalPlaces;
                    defaultValue = "0,";
                    for (int i = 0; i < decimalPlaces; i++)
                    {
                        defaultValue += "0";
                    }
                    if (defaultValue.Length == 2) defaultValue = "0";
                    return "16";
                }
                else if (cellType.GetType() == t.GetType())
                    return "0";
                else if (cellType.GetType() == ms.GetType())
                {
                    return "14";
                }
                else if (cellType.GetType() == cb.GetType())
                    return "2";
                // defaultValue is only rewritten on the Number and Currency paths; all other
                // results leave it unchanged.
                return "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any failure logs the error and returns "", which the callers treat as keeping
                // the configured control type.
                return "";
            }
        }
        /// <summary>
        /// Them moi 1 table trong file Xml Export tu cac bang table trong Sheet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="xmlTableNode"></param>
        /// <param name="xmlTableTemplateNode"></param>
        /// <param name="tableInfo"></param>
        /// <param name="rootTableInfo"></param>
        public static void InsertExportTableNode(SheetView sView, XmlNode xmlTableNode, XmlNode xmlTableTemplateNode, HTKKCMCTableInfo tableInfo, HTKKCMCTableInfo rootTableInfo, int sheetIndex = -1)
        {
            // Adds one more copy of a table: the blank template is cloned, placed at a menu- or
            // path-specific position among xmlTableNode's siblings, then filled and given the id
            // "ID_" plus the table ID.
            try
            {
                XmlNode xmlExportTableNode = xmlTableTemplateNode.Clone();

                // The loop stops right after the removal because the attribute collection it
                // enumerates has changed; an inserted table copy is never optional.
                foreach (XmlAttribute attr in xmlExportTableNode.Attributes)
                {
                    if (attr.Name == "minOccurs")
                    {
                        xmlExportTableNode.Attributes.Remove(attr);
                        break;
                    }
                }
                if (WinSettings.MenuID == "M4")
                {
                    // For M4 the copy is placed before the last two children of an NDTKhai parent;
                    // under any other parent it stays detached but is still filled below.
                    if (xmlTableNode.ParentNode != null && xmlTableNode.ParentNode.Name == "NDTKhai") xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode, xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 2]);
                }
                else
                {
                    if (tableInfo.TablePath == "PL01_1_KHBS/Muc_A/DSachHSo/BKeHSo" &&
                        xmlTableNode.ParentNode.Name == "DSachHSo")
                    {
                        // Copies of the KHBS document list go before the list's last child, so
                        // that child stays at the end.
                        xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                            xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 1]);
                    }
                    else if (
                        tableInfo.TablePath == "PL01_KHBS/Muc_A/Muc_I/Muc_2/DSachPLuc/BKePLuc" &&
                        xmlTableNode.ParentNode.Name == "DSachPLuc")
                    {
                        // The KHBS appendix list follows the same rule: before its last child.
                        xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                            xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 1]);
                    }
                    else if (WinSettings.MenuID == "H2" || WinSettings.MenuID == "H4")
                    {
                        // H2 places plant-name tables before the last two children and H4 before
                        // the last four; other H2/H4 tables are appended.
                        if (tableInfo.TablePath == "PLuc_01_1_TAIN/TenNhaMay" && WinSettings.MenuID == "H2")
                        {
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                                xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 2]);
                        }
                        else if (tableInfo.TablePath == "PLuc_01_1_TAIN/TenNhaMay" && WinSettings.MenuID == "H4")
                        {
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                                xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 4]);
                        }
                        else if (xmlTableNode.ParentNode != null) xmlTableNode.ParentNode.AppendChild(xmlExportTableNode);
                    }
                    else if (WinSettings.MenuID == "G9")
                    {
                        // G9 tables are placed at fixed offsets from the end of the parent's
                        // children (10, 3, 9 or 3); unknown paths are appended.
                        if (tableInfo.TablePath == "PLuc_01_2_TBVMT/DN_DVPT/CTiet_DN_DVPT")
                        {
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                                xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 10]);
                        }
                        else if (tableInfo.TablePath == "PLuc_01_2_TBVMT/TongTheoTinh/CTietTheoTinh")
                        {
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                                xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 3]);
                        }
                        else if (tableInfo.TablePath == "PLuc_01_1_TBVMT/CoSoKhaiThac/CTietCoSoKhaiThac")
                        {
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                                xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 9]);
                        }
                        else if (tableInfo.TablePath == "PLuc_01_1_TBVMT/TongTheoTinh/CTietTheoTinh")
                        {
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode,
                                xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 3]);
                        }
                        else if (xmlTableNode.ParentNode != null) xmlTableNode.ParentNode.AppendChild(xmlExportTableNode);

                    }
                    else if (WinSettings.MenuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                    {
                        if (tableInfo.TablePath == "PLuc_01_2_GTGT/TenNhaMay")
                        {
                            // For D1 and Z5 the plant-name table goes before the last two
                            // children; other tables are appended.
                            xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode, xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 2]);
                        }
                        else if (xmlTableNode.ParentNode != null) xmlTableNode.ParentNode.AppendChild(xmlExportTableNode);

                    }
                    else if (tableInfo.TablePath == "PL_01-1_TBH_TB/Tentochuc" && WinSettings.MenuID == "R7")
                    {
                        // For R7 the organisation table goes before the parent's last child.
                        xmlTableNode.ParentNode.InsertBefore(xmlExportTableNode, xmlTableNode.ParentNode.ChildNodes[xmlTableNode.ParentNode.ChildNodes.Count - 1]);
                    }
                    else if ("~U5~P2~".IndexOf("~" + WinSettings.MenuID + "~") > -1)
                    {
                        // For U5 and P2 the placement is delegated to InsertAfterLastNodeByXPath
                        // with the table node's element name.
                        InsertAfterLastNodeByXPath(xmlTableNode.ParentNode, xmlExportTableNode, xmlTableNode.Name);
                    }
                    else
                    {
                        // By default the copy is appended as the last child of the table's parent.
                        if (xmlTableNode.ParentNode != null) xmlTableNode.ParentNode.AppendChild(xmlExportTableNode);
                    }
                }

                // Filling happens after insertion because, with no RowPath, row expansion works on
                // the node's parent, which must already exist.
                ExportDataTableToTableNode(sView, xmlExportTableNode, tableInfo, rootTableInfo, sheetIndex);
                // The copy's id attribute, in either case spelling, takes the table's own ID.
                if (xmlExportTableNode.Attributes["id"] != null) xmlExportTableNode.Attributes["id"].Value = "ID_" + tableInfo.TableID;
                if (xmlExportTableNode.Attributes["ID"] != null) xmlExportTableNode.Attributes["ID"].Value = "ID_" + tableInfo.TableID;


            }
            catch (Exception exportToExcel)
            {
                // Errors are logged and swallowed, so a failed copy may remain in the document
                // partly filled.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exportToExcel);
            }
        }

        /// <summary>
        /// Them thong tin cac table Static Xml Export tu cac bang table trong Sheet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="xmlExportTableNode"></param>
        /// <param name="staticOfTable"></param>
        public static void ExportDataStaticTableToXMLNode(SheetView sView, XmlNode xmlExportTableNode, HTKKCMCStaticOfTable staticOfTable, int sheetIndex = -1)
        {
            // Writes the header or footer cells of a table into nodes under the given table node,
            // using the same read, tax-code and nil rules as the top-level static cells, but
            // without the checkbox normalization.
            if (xmlExportTableNode == null) return;
            foreach (HTKKCMCCellInfo cellInfoTable in staticOfTable.StaticCells)
            {
                if (cellInfoTable.Path != null)
                    if (cellInfoTable.Path.Length > 0)
                    {
                        // Paths are relative to the table node, so the same header definition
                        // works for each table copy.
                        XmlNode xmlExportTableNodeText = xmlExportTableNode.SelectSingleNode(cellInfoTable.Path);
                        if (xmlExportTableNodeText != null)
                        {
                            string controlType = cellInfoTable.Controltype;
                            string defaultValue = cellInfoTable.DefaultValue;

                            #region LAY KIEU DU LIEU CU THE CAC CHI TIEU - MA CO THE LONG NHAU CHO CAC LOAI TO KHAI CO KET_CAU KHAC NHAU

                            // The type refinement depends on the SheetInfos entry at sheetIndex,
                            // so the default of -1 must be replaced by a real sheet index.
                            if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID) || WinSettings.ToKhaiInfo.SheetInfos[sheetIndex] != null && WinSettings.ToKhaiInfo.SheetInfos[sheetIndex].SheetName == "01-KHBS" || WinSettings.ToKhaiInfo.SheetInfos[sheetIndex] != null && WinSettings.ToKhaiInfo.SheetInfos[sheetIndex].SheetName == "01-1/KHBS")
                            {
                                string strControlTypeCuThe = GetControlTypeFromSView_01_1_KHBS(sView, cellInfoTable.CellTemplate.RowIndex, cellInfoTable.CellTemplate.ColIndex, ref defaultValue);
                                if (!string.IsNullOrEmpty(strControlTypeCuThe) && controlType == "16") controlType = strControlTypeCuThe;
                            }

                            #endregion

                            // The value is read with the sheet name of the entry at sheetIndex and
                            // trimmed.
                            string item = TAX.HTKK.Business.GeneralFunctions.GetValueExportXML(sView, controlType, cellInfoTable.CellTemplate.RowIndex, cellInfoTable.CellTemplate.ColIndex, defaultValue, WinSettings.ToKhaiInfo.SheetInfos[sheetIndex].SheetName).Trim();
                            if (controlType == "26")//MaSoThue
                            {
                                // A 13-character tax code gets a dash after its tenth character,
                                // as for the top-level cells.
                                if (item.Trim().Length == 13)
                                {
                                    item = item.Substring(0, 10) + "-" + item.Substring(10, 3);
                                }
                            }
                            // An empty value keeps the template node's existing text.
                            if (!string.IsNullOrEmpty(item))
                                xmlExportTableNodeText.InnerText = item;

                            // A node that is still empty after trimming is marked xsi:nil="true"
                            // for control types 14, 26, 33, 96 and 94.
                            if (string.IsNullOrEmpty(xmlExportTableNodeText.InnerXml.Trim()))
                            {
                                if (controlType == "14" || controlType == "26" || controlType == "33" || controlType == "96" || controlType == "94")
                                {
                                    XmlNode attr = xmlExportTableNodeText.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                                    attr.Value = "true";
                                    xmlExportTableNodeText.Attributes.SetNamedItem(attr);
                                }
                            }
                        }
                    }
            }
        }
    }
}
