using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// One sheet of a declaration, as its template or saved data file describes it
    /// (GetDetailSheetInfo): the static cells and the tables, with the sheet's settings from the
    /// menu's Sheet element. Positions are 1-based sheet rows and columns.
    /// </summary>
    public partial class HTKKCMCSheetInfo
    {
        public HTKKCMCSheetInfo()
        {
            StaticCells = new List<HTKKCMCCellInfo>();
            Tables = new List<HTKKCMCTableInfo>();
            dicVar = new Dictionary<string, object>();
            // No column shows the adjustment amounts.
            CoDieuChinhSoLieu = -1;
        }

        public List<HTKKCMCCellInfo> StaticCells { get; set; }
        public List<HTKKCMCTableInfo> Tables { get; set; }
        public int SheetIndex { get; set; }
        public string SheetID { get; set; }
        public string SheetName { get; set; }
        public string OldSheetName { get; set; }
        public string DataFile { get; set; }
        public string Active { get; set; }
        public string XMLnode { get; set; }
        public string RowTTDLT { get; set; }
        public string TaiDuLieuLon { get; set; }
        public string TaiDuLieuRatLon { get; set; }
        /// <summary>The 1-based column of the adjustment amounts on a supplementary declaration, -1 for none.</summary>
        public int CoDieuChinhSoLieu { get; set; }
        /// <summary>True once the sheet holds the values of a saved or imported declaration.</summary>
        public bool IsReadDataFile { get; set; }
        public bool CoDuLieu { get; set; }
        public bool isValidData { get; set; }
        public bool IsEmptySheet { get; set; }
        public Dictionary<string, object> dicVar { get; set; }

        /// <summary>
        /// Moves by delta rows the static cells lying below fromRow (1-based), as when rows are
        /// inserted (delta &gt; 0) or removed (delta &lt; 0) under it.
        /// </summary>
        public void IncrementStaticCell(long fromRow, int delta)
        {
            foreach (HTKKCMCCellInfo cell in StaticCells)
                cell.IncrementRow(fromRow, delta);
        }

        /// <summary>
        /// The index in Tables of the table whose data rows hold sheet row row (1-based), or -1.
        /// </summary>
        public int GetTableIndex(int row, int col)
        {
            return Tables.FindIndex(t => t != null && row >= t.Location.DataLocationTemplateRowStart && row < t.Location.DataLocationTemplateRowStart + t.RowsValues.Count);
        }

        /// <summary>
        /// The column of a table row at sheet row row and column col (1-based), or null.
        /// </summary>
        public HTKKCMCTableCellInfo GetTableCellInfo(int row, int col)
        {
            int tableIndex = GetTableIndex(row, col);
            if (tableIndex < 0)
                return null;
            return Tables[tableIndex].RowsInfo.Cells.Find(c => c.CellTemplate.ColIndex == col);
        }

        public HTKKCMCTableInfo GetTable(string id, string tableName)
        {
            return Tables.Find(t => t.TableID == id && t.TableName == tableName);
        }
    }
}
