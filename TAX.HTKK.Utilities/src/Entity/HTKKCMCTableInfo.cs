using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A table of a sheet (a Section with Dynamic="1"): its header cells, the column template of
    /// its rows (RowsInfo), one RowValue per data row, its footer cells, and where it lies on the
    /// sheet (Location). Positions are 1-based sheet rows and columns. TableLength is the number of
    /// header and footer rows, so the table covers TableLength + RowsValues.Count rows from
    /// Location.TableTemplateRowStart. Tables sharing a TableName are copies of the one whose
    /// TableID is "1".
    /// </summary>
    public partial class HTKKCMCTableInfo
    {
        public HTKKCMCTableInfo()
        {
            RowsValues = new List<HTKKCMCRowValue>();
            RowsInfo = new HTKKCMCRowInfo();
            Location = new HTKKCMCDataLocation();
            Header = new HTKKCMCStaticOfTable();
            Footer = new HTKKCMCStaticOfTable();
        }

        /// <summary>
        /// A copy of the table with its own positions and header and footer cells, holding
        /// numberRow default rows instead of the table's rows.
        /// </summary>
        public HTKKCMCTableInfo(HTKKCMCTableInfo tableInfo, int numberRow)
        {
            TableID = tableInfo.TableID;
            TableName = tableInfo.TableName;
            TablePath = tableInfo.TablePath;
            TableLength = tableInfo.TableLength;
            iColumnSTT = tableInfo.iColumnSTT;
            iColumnSTTReport = tableInfo.iColumnSTTReport;
            CellTableSTT = HTKKCMCCellBasicInfo.Copy(tableInfo.CellTableSTT);
            CellTableReportSTT = HTKKCMCCellBasicInfo.Copy(tableInfo.CellTableReportSTT);
            Location = new HTKKCMCDataLocation
            {
                TableTemplateRowStart = tableInfo.Location.TableTemplateRowStart,
                TableReportRowStart = tableInfo.Location.TableReportRowStart,
                DataLocationTemplateRowStart = tableInfo.Location.DataLocationTemplateRowStart,
                DataLocationReportRowStart = tableInfo.Location.DataLocationReportRowStart,
                DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTaiBangKeRowStart
            };
            Header = CopyStatic(tableInfo.Header);
            Footer = CopyStatic(tableInfo.Footer);
            RowsInfo = new HTKKCMCRowInfo
            {
                Cells = new List<HTKKCMCTableCellInfo>(tableInfo.RowsInfo.Cells),
                RowPath = tableInfo.RowsInfo.RowPath,
                RowDefaultDisplay = tableInfo.RowsInfo.RowDefaultDisplay
            };
            RowsValues = new List<HTKKCMCRowValue>();
            for (int i = 0; i < numberRow; i++)
                RowsValues.Add(getDefaultRowValue());
        }

        public string TableID { get; set; }
        public string TableName { get; set; }
        /// <summary>XPath of the table's node in the declaration.</summary>
        public string TablePath { get; set; }
        public int TableLength { get; set; }
        public HTKKCMCDataLocation Location { get; set; }
        public HTKKCMCStaticOfTable Header { get; set; }
        public HTKKCMCStaticOfTable Footer { get; set; }
        public HTKKCMCRowInfo RowsInfo { get; set; }
        public List<HTKKCMCRowValue> RowsValues { get; set; }
        /// <summary>The header cell showing the table's number (Value).</summary>
        public HTKKCMCCellBasicInfo CellTableSTT { get; set; }
        public HTKKCMCCellBasicInfo CellTableReportSTT { get; set; }
        /// <summary>The column where the rows are numbered, on the sheet and on the report.</summary>
        public int iColumnSTT { get; set; }
        public int iColumnSTTReport { get; set; }

        private static HTKKCMCStaticOfTable CopyStatic(HTKKCMCStaticOfTable source)
        {
            HTKKCMCStaticOfTable copy = new HTKKCMCStaticOfTable { Length = source.Length };
            foreach (HTKKCMCCellInfo cell in source.StaticCells)
                copy.StaticCells.Add(cell.Copy());
            return copy;
        }

        /// <summary>
        /// A copy of the table, rows included, that can be changed without changing this one.
        /// </summary>
        public HTKKCMCTableInfo Clone()
        {
            HTKKCMCTableInfo tableInfo = new HTKKCMCTableInfo(this, 0);
            foreach (HTKKCMCRowValue rowValue in RowsValues)
                tableInfo.RowsValues.Add(new HTKKCMCRowValue { RowValue = new List<string>(rowValue.RowValue), RowDisplay = rowValue.RowDisplay });
            return tableInfo;
        }

        /// <summary>
        /// Moves the whole table, but its footer (see IncrementFooter), by delta rows.
        /// </summary>
        public void Increment(int delta)
        {
            Location.TableTemplateRowStart += delta;
            Location.DataLocationTemplateRowStart += delta;
            if (CellTableSTT != null)
                CellTableSTT.RowIndex += delta;
            foreach (HTKKCMCCellInfo cell in Header.StaticCells)
                cell.IncrementRow(0, delta);
        }

        /// <summary>
        /// Moves the footer cells by delta rows.
        /// </summary>
        public void IncrementFooter(int delta)
        {
            IncrementFooter(0, delta);
        }

        /// <summary>
        /// Moves by delta rows the footer cells lying below fromRow (1-based).
        /// </summary>
        public void IncrementFooter(int fromRow, int delta)
        {
            foreach (HTKKCMCCellInfo cell in Footer.StaticCells)
                cell.IncrementRow(fromRow, delta);
        }

        /// <summary>
        /// A row holding each column's default value.
        /// </summary>
        public HTKKCMCRowValue getDefaultRowValue()
        {
            HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
            foreach (HTKKCMCTableCellInfo cell in RowsInfo.Cells)
                rowValue.RowValue.Add(cell.DefaultValue ?? "");
            return rowValue;
        }

        /// <summary>
        /// Inserts a default row at index (0-based) of RowsValues.
        /// </summary>
        public void addNewDefaultRow(int index)
        {
            RowsValues.Insert(index, getDefaultRowValue());
        }

        /// <summary>
        /// The default row as GetRowData gives a row: the values joined by "###".
        /// </summary>
        public string GetRowDataDefault()
        {
            return string.Join("###", getDefaultRowValue().RowValue);
        }

        /// <summary>
        /// True when every column of the row holds its default value.
        /// </summary>
        public bool IsEqualDefaultValue(HTKKCMCRowValue rowValue)
        {
            if (rowValue.RowValue.Count < RowsInfo.Cells.Count)
                return false;
            for (int i = 0; i < RowsInfo.Cells.Count; i++)
            {
                if ((rowValue.RowValue[i] ?? "") != (RowsInfo.Cells[i].DefaultValue ?? ""))
                    return false;
            }
            return true;
        }
    }
}
