using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A form's data template loaded to be filled from the sheet and saved as the sheet's data
    /// file, in the shape HTKKCMCSheetInfo.GetDetailSheetInfo reads. The caller fills the static
    /// cells itself; the table sections are filled here.
    /// </summary>
    public class HTKKCMCXML
    {
        public HTKKCMCXML(string templatePath)
        {
            XDocument = new XmlDocument();
            XDocument.Load(templatePath);
        }

        public XmlDocument XDocument { get; set; }

        /// <summary>
        /// Fills the table section tableNode from the table as the sheet shows it: its id, its
        /// Location, the CellID and Value of its header and footer cells, and one RowData per
        /// row, the row's values joined by "###" (HTKKCMCTableInfo.GetRowData). The rows are
        /// written when rootTableInfo, the table the section is the template of, has rows.
        /// </summary>
        public void BindDataTableToTableNode(SheetView sView, XmlNode tableNode, HTKKCMCTableInfo tableInfo, HTKKCMCTableInfo rootTableInfo)
        {
            try
            {
                if (tableNode.Attributes["id"] != null)
                    tableNode.Attributes["id"].Value = tableInfo.TableID;
                if (tableNode.Attributes["TableSTTLocation"] != null && tableInfo.CellTableSTT != null)
                    tableNode.Attributes["TableSTTLocation"].Value = GetCellID(tableInfo.CellTableSTT);

                XmlNode location = tableNode.SelectSingleNode("Location");
                if (location != null)
                {
                    SetLocation(location, "TableTemplateRowStart", tableInfo.Location.TableTemplateRowStart);
                    SetLocation(location, "TableReportRowStart", tableInfo.Location.TableReportRowStart);
                    SetLocation(location, "DataLocationTemplateRowStart", tableInfo.Location.DataLocationTemplateRowStart);
                    SetLocation(location, "DataLocationReportRowStart", tableInfo.Location.DataLocationReportRowStart);
                    SetLocation(location, "DataLocationTaiBangKeRowStart", tableInfo.Location.DataLocationTaiBangKeRowStart);
                }

                BindStaticCells(sView, tableNode.SelectNodes("Header/Cell"), tableInfo.Header);
                BindStaticCells(sView, tableNode.SelectNodes("Footer/Cell"), tableInfo.Footer);

                List<XmlNode> oldRows = new List<XmlNode>();
                foreach (XmlNode rowData in tableNode.SelectNodes("RowData"))
                    oldRows.Add(rowData);
                foreach (XmlNode rowData in oldRows)
                    tableNode.RemoveChild(rowData);
                if (rootTableInfo.RowsValues.Count > 0)
                {
                    // The rows go after RowInfo, before the footer.
                    XmlNode footer = tableNode.SelectSingleNode("Footer");
                    for (int rowIdx = 0; rowIdx < tableInfo.RowsValues.Count; rowIdx++)
                    {
                        XmlElement rowData = tableNode.OwnerDocument.CreateElement("RowData");
                        rowData.SetAttribute("RowDisplay", tableInfo.RowsValues[rowIdx].RowDisplay);
                        rowData.InnerText = tableInfo.GetRowData(sView, rowIdx);
                        if (footer != null)
                            tableNode.InsertBefore(rowData, footer);
                        else
                            tableNode.AppendChild(rowData);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Adds after tableNode a section for tableInfo, another table of the same name: a copy
        /// of the untouched template section templateTableNode, filled by
        /// BindDataTableToTableNode. tableNode then points at the new section, so the next table
        /// goes after it.
        /// </summary>
        public void InsertTableNode(SheetView sView, ref XmlNode tableNode, XmlNode templateTableNode, HTKKCMCTableInfo tableInfo, HTKKCMCTableInfo rootTableInfo)
        {
            try
            {
                XmlNode newTableNode = templateTableNode.Clone();
                tableNode.ParentNode.InsertAfter(newTableNode, tableNode);
                BindDataTableToTableNode(sView, newTableNode, tableInfo, rootTableInfo);
                tableNode = newTableNode;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The i-th Cell of a header or footer is the table's i-th cell there.
        /// </summary>
        private static void BindStaticCells(SheetView sView, XmlNodeList cellNodes, HTKKCMCStaticOfTable cells)
        {
            for (int i = 0; i < cellNodes.Count && i < cells.StaticCells.Count; i++)
            {
                HTKKCMCCellInfo cell = cells.StaticCells[i];
                XmlElement cellNode = (XmlElement)cellNodes[i];
                cellNode.SetAttribute("CellID", GetCellID(cell.CellTemplate));
                if (cell.ChildCell != null && cellNode.HasAttribute("ChildCell"))
                    cellNode.SetAttribute("ChildCell", GetCellID(cell.ChildCell));
                if (cell.CellSelectedValue != null && cellNode.HasAttribute("SelectedValue"))
                    cellNode.SetAttribute("SelectedValue", GetCellID(cell.CellSelectedValue));
                if (cell.ParentCell != null && cellNode.HasAttribute("ParentCell"))
                    cellNode.SetAttribute("ParentCell", GetCellID(cell.ParentCell));
                cellNode.SetAttribute("Value", ConvertHelpers.ConvertCellValueToTextWithControlType(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, cell.Controltype));
            }
        }

        private static string GetCellID(HTKKCMCCellBasicInfo position)
        {
            return HTKKFile.ColumnIndexToLetters(position.ColIndex) + "_" + position.RowIndex;
        }

        private static void SetLocation(XmlNode location, string name, int row)
        {
            XmlNode node = location.SelectSingleNode(name);
            if (node != null)
                node.InnerText = row.ToString();
        }
    }
}
