/*
 * Reads a form's data template or saved data file and fills the partial sheet's StaticCells and
 * Tables. GetDetailSheetInfo walks the Section elements and sends each one either to GetTableInfo
 * or, cell by cell, to GetStaticCellInfo. Both rely on ReadCell, GetCellBasicInfo and
 * GetAttribute, which turn missing attributes into null rather than failing. GetTableInfo then
 * derives the header and footer lengths, the table length, a default row and the numbering columns
 * from what it read, so the Location and RowInfo elements must be read before those derived
 * values.
 */
using System;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    public partial class HTKKCMCSheetInfo
    {
        /// <summary>
        /// Reads a form's data template, or a data file saved from it, into StaticCells and
        /// Tables:
        /// &lt;Sections&gt;&lt;Section Dynamic="0"&gt;&lt;Cells&gt;&lt;Cell Path CellID="E_12" .../&gt;
        /// for the static cells, and &lt;Section Dynamic="1" id TableName TablePath&gt; with
        /// Location, Header, RowInfo, one RowData "v1###v2" per row and Footer for a table. A
        /// table with no RowData gets one default row. Errors are logged; what was read stays.
        /// </summary>
        public void GetDetailSheetInfo(string path)
        {
            // A failure at any point, such as an unreadable file or a non-numeric row in a CellID,
            // stops the reading, but the sections and cells already added stay in the lists.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                foreach (XmlNode section in xmlDoc.SelectNodes("/Sections/Section"))
                {
                    // A missing Dynamic attribute gives null, so such a section is read as static
                    // cells.
                    if (GetAttribute(section, "Dynamic") == "1")
                        Tables.Add(GetTableInfo(section));
                    else
                    {
                        foreach (XmlNode cell in section.SelectNodes("Cells/Cell"))
                            StaticCells.Add(GetStaticCellInfo(cell));
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// A static cell from its &lt;Cell&gt; element.
        /// </summary>
        public HTKKCMCCellInfo GetStaticCellInfo(XmlNode node)
        {
            HTKKCMCCellInfo cell = new HTKKCMCCellInfo();
            ReadCell(cell, node);
            // Each optional link to another cell becomes null when its attribute is absent or
            // empty, because GetCellBasicInfo returns null then.
            cell.CellReport = GetCellBasicInfo(GetAttribute(node, "CellID2"));
            cell.ChildCell = GetCellBasicInfo(GetAttribute(node, "ChildCell"));
            cell.CellSelectedValue = GetCellBasicInfo(GetAttribute(node, "SelectedValue"));
            cell.ParentCell = GetCellBasicInfo(GetAttribute(node, "ParentCell"));
            cell.Value = GetAttribute(node, "Value");
            cell.Encode = GetAttribute(node, "Encode");
            cell.StaticCss = GetAttribute(node, "StaticCSS");
            return cell;
        }

        private HTKKCMCTableInfo GetTableInfo(XmlNode section)
        {
            HTKKCMCTableInfo tableInfo = new HTKKCMCTableInfo();
            tableInfo.TableID = GetAttribute(section, "id");
            tableInfo.TableName = GetAttribute(section, "TableName");
            tableInfo.TablePath = GetAttribute(section, "TablePath");
            // The STT cells show the table's number.
            tableInfo.CellTableSTT = GetCellBasicInfo(GetAttribute(section, "TableSTTLocation"));
            // The STT cell's Value is set to the table id, so a copy with id "2" shows "2" in that
            // cell.
            if (tableInfo.CellTableSTT != null)
                tableInfo.CellTableSTT.Value = tableInfo.TableID;
            tableInfo.CellTableReportSTT = GetCellBasicInfo(GetAttribute(section, "TableReportSTTLocation"));
            if (tableInfo.CellTableReportSTT != null)
                tableInfo.CellTableReportSTT.Value = tableInfo.TableID;

            XmlNode location = section.SelectSingleNode("Location");
            // Without a Location element every start stays at its initial value, and the header
            // length then comes from the header cells' span.
            if (location != null)
            {
                tableInfo.Location.TableTemplateRowStart = GetLocation(location, "TableTemplateRowStart");
                tableInfo.Location.TableReportRowStart = GetLocation(location, "TableReportRowStart");
                tableInfo.Location.DataLocationTemplateRowStart = GetLocation(location, "DataLocationTemplateRowStart");
                tableInfo.Location.DataLocationReportRowStart = GetLocation(location, "DataLocationReportRowStart");
                tableInfo.Location.DataLocationTaiBangKeRowStart = GetLocation(location, "DataLocationTaiBangKeRowStart");
            }

            foreach (XmlNode cell in section.SelectNodes("Header/Cell"))
                tableInfo.Header.StaticCells.Add(GetStaticCellInfo(cell));
            foreach (XmlNode cell in section.SelectNodes("Footer/Cell"))
                tableInfo.Footer.StaticCells.Add(GetStaticCellInfo(cell));
            // The header takes the rows from the table's first row to its first data row.
            if (tableInfo.Location.TableTemplateRowStart > 0 && tableInfo.Location.DataLocationTemplateRowStart > tableInfo.Location.TableTemplateRowStart)
                tableInfo.Header.Length = tableInfo.Location.DataLocationTemplateRowStart - tableInfo.Location.TableTemplateRowStart;
            else
                tableInfo.Header.Length = GetRowSpan(tableInfo.Header);
            tableInfo.Footer.Length = GetRowSpan(tableInfo.Footer);
            // TableLength counts only the header and footer rows; the data rows are counted
            // separately through RowsValues.
            tableInfo.TableLength = tableInfo.Header.Length + tableInfo.Footer.Length;

            XmlNode rowInfo = section.SelectSingleNode("RowInfo");
            if (rowInfo != null)
            {
                tableInfo.RowsInfo.RowPath = GetAttribute(rowInfo, "RowPath");
                tableInfo.RowsInfo.RowDefaultDisplay = GetAttribute(rowInfo, "RowDefaultDisplay");
                foreach (XmlNode cell in rowInfo.SelectNodes("Cell"))
                    tableInfo.RowsInfo.Cells.Add(GetRowCellInfo(cell));
            }
            foreach (XmlNode rowData in section.SelectNodes("RowData"))
            {
                HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
                // StringSplitOptions.None keeps empty values, so "a######b" gives "a", "", "b" and
                // each value keeps its column position.
                rowValue.RowValue.AddRange(rowData.InnerText.Split(new string[] { "###" }, StringSplitOptions.None));
                // GetAttribute returns null only for an absent attribute, so a RowData without
                // RowDisplay keeps the shown default "1", while an empty attribute is copied as it
                // is.
                if (GetAttribute(rowData, "RowDisplay") != null)
                    rowValue.RowDisplay = GetAttribute(rowData, "RowDisplay");
                tableInfo.RowsValues.Add(rowValue);
            }
            // A table with columns but no saved rows still gets one row of defaults, hidden when
            // RowDefaultDisplay is "0"; with no RowInfo cells, no row is added.
            if (tableInfo.RowsValues.Count == 0 && tableInfo.RowsInfo.Cells.Count > 0)
            {
                HTKKCMCRowValue rowValue = tableInfo.getDefaultRowValue();
                if (tableInfo.RowsInfo.RowDefaultDisplay == "0")
                    rowValue.RowDisplay = "0";
                tableInfo.RowsValues.Add(rowValue);
            }

            // Rows are numbered in the column before the first one, or under the table's number.
            if (tableInfo.CellTableSTT != null)
                tableInfo.iColumnSTT = tableInfo.CellTableSTT.ColIndex;
            else if (tableInfo.RowsInfo.Cells.Count > 0)
                tableInfo.iColumnSTT = tableInfo.RowsInfo.Cells[0].CellTemplate.ColIndex - 1;
            // With a first column at C (3) and no STT cell, rows are numbered in column 2.
            if (tableInfo.CellTableReportSTT != null)
                tableInfo.iColumnSTTReport = tableInfo.CellTableReportSTT.ColIndex;
            else if (tableInfo.RowsInfo.Cells.Count > 0)
                tableInfo.iColumnSTTReport = tableInfo.RowsInfo.Cells[0].CellReport.ColIndex - 1;
            return tableInfo;
        }

        /// <summary>
        /// A column of a table row from its &lt;Cell&gt; in RowInfo; the columns tied to it are
        /// named by their letters.
        /// </summary>
        private static HTKKCMCTableCellInfo GetRowCellInfo(XmlNode node)
        {
            HTKKCMCTableCellInfo cell = new HTKKCMCTableCellInfo();
            ReadCell(cell, node);
            // CellReport is never null here, which lets the numbering column for the report read
            // its ColIndex even when CellID2 is missing.
            cell.CellReport = GetCellBasicInfo(GetAttribute(node, "CellID2")) ?? new HTKKCMCCellBasicInfo();
            cell.indexColumnSelectedValue = GetAttribute(node, "indexColumnSelectedValue");
            cell.ChildValue = GetAttribute(node, "ChildValue");
            cell.ParentValue = GetAttribute(node, "ParentValue");
            cell.MapCategory = GetAttribute(node, "MapCategory");
            cell.MappingType = GetAttribute(node, "MappingType");
            return cell;
        }

        private static void ReadCell(HTKKCMCCell cell, XmlNode node)
        {
            // Shared by static cells and row columns, so any attribute added here is read for
            // both.
            cell.Path = GetAttribute(node, "Path");
            string cellId = GetAttribute(node, "CellID");
            cell.CellTemplate = GetCellBasicInfo(cellId);
            // The column letters, by which the columns of a row name one another.
            cell.FieldName = cellId == null ? null : cellId.Split('_')[0];
            cell.CellBangKe = GetCellBasicInfo(GetAttribute(node, "CellBangKe"));
            cell.Controltype = GetAttribute(node, "Controltype");
            cell.DefaultValue = GetAttribute(node, "DefaultValue");
            // The check values are kept as the strings in the template; they are not parsed here.
            cell.Validate.MinValue = GetAttribute(node, "MinValue");
            cell.Validate.MaxValue = GetAttribute(node, "MaxValue");
            cell.Validate.MaxLen = GetAttribute(node, "MaxLen");
            cell.Validate.Bang = GetAttribute(node, "Bang");
            cell.Validate.LonHon = GetAttribute(node, "LonHon");
            cell.Validate.MessageID = GetAttribute(node, "MessageID");
        }

        /// <summary>
        /// The position named by a CellID: "E_12" is column E (5) of row 12, "E" column E alone.
        /// Null for an empty id.
        /// </summary>
        private static HTKKCMCCellBasicInfo GetCellBasicInfo(string cellId)
        {
            // Null or empty ids give null, so callers test for null rather than for a position.
            if (string.IsNullOrEmpty(cellId))
                return null;
            string[] parts = cellId.Split('_');
            HTKKCMCCellBasicInfo position = new HTKKCMCCellBasicInfo();
            // The part before '_' is converted by HTKKFile.ColumnLettersToIndex.
            position.ColIndex = HTKKFile.ColumnLettersToIndex(parts[0]);
            // An id with no row part, like "E", leaves RowIndex as the new instance sets it.
            if (parts.Length > 1)
                position.RowIndex = Convert.ToInt32(parts[1]);
            return position;
        }

        private static string GetAttribute(XmlNode node, string name)
        {
            // Null is kept apart from an empty value so callers can tell a missing attribute from
            // one set to "".
            return node.Attributes[name] == null ? null : node.Attributes[name].Value;
        }

        private static int GetLocation(XmlNode location, string name)
        {
            XmlNode node = location.SelectSingleNode(name);
            int row;
            // Surrounding whitespace is trimmed, and a missing element or non-numeric text yields
            // 0.
            return node != null && int.TryParse(node.InnerText.Trim(), out row) ? row : 0;
        }

        /// <summary>
        /// The number of sheet rows from the first to the last of the cells, 0 without cells.
        /// </summary>
        private static int GetRowSpan(HTKKCMCStaticOfTable cells)
        {
            // The empty case returns before the loop so the int.MaxValue and int.MinValue seeds
            // never reach the subtraction.
            if (cells.StaticCells.Count == 0)
                return 0;
            int first = int.MaxValue, last = int.MinValue;
            foreach (HTKKCMCCellInfo cell in cells.StaticCells)
            {
                first = Math.Min(first, cell.CellTemplate.RowIndex);
                last = Math.Max(last, cell.CellTemplate.RowIndex);
            }
            // Cells on rows 20 and 22 give 22 - 20 + 1 = 3 rows, counting any empty row between
            // them.
            return last - first + 1;
        }
    }
}
