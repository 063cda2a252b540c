/*
 * Moves rows from the active sheet of a source FpSpread grid into the tables of a form described
 * by HTKKCMCSheetInfo. GetDataFromExcelLarge reads the grid once and moves on to the next table
 * whenever one of the first two mapped cells matches a marker text chosen by WinSettings.MenuID
 * and the sheet index; it returns the rows keyed by table index. The two GroupF7 methods group
 * rows by a code and/or name found through the XML mapping, and insert a new table when no table
 * holds that group yet. GetDataFromExcelFileGroupF7 writes straight into the target grid, while
 * the LargeData variant fills the sheet model and returns rows by table. DeleteTables1 cuts the
 * target grid back to one table with one row. GetDataFromExcelFileGroupF7 calls it first unless
 * themDuLieu is true, and cell problems come back through the ref status string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Linq;
using System.Xml.Serialization;
using System.Globalization;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
using System.Reflection;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Reads rows from the active sheet of BangKeWinFpSpread and returns them grouped by table
        /// index. It does not touch the target grid. Each cell's column comes from
        /// CellBangKe.ColIndex, which is 1-based. Addresses of numeric cells that could not be read
        /// are joined into status.
        /// </summary>
        public static Dictionary<int, List<HTKKCMCRowValue>> GetDataFromExcelLarge(FarPoint.Win.Spread.FpSpread BangKeWinFpSpread, HTKKCMCSheetInfo sInfo, List<HTKKCMCTableInfo> tables, bool themDuLieu, ref string status)
        {
            // Marker texts for the current MenuID and sheet. When one of them is the trimmed text
            // of one of the first two mapped cells of a text-type column, that row is not stored
            // as data. It ends the current table, and the rows after it belong to the next table.
            // An empty list means every row goes to table 0.
            List<string> listRow = new List<string>();
            if (WinSettings.MenuID == "N7" && sInfo.SheetIndex == 1)
            {
                listRow.Add("II. Thông tin chung nhà cung cấp nước ngoài");
            }
            if (WinSettings.MenuID == "N7" && sInfo.SheetIndex == 3)
            {
                listRow.Add("II. Thông tin tài khoản nhà cung cấp nước ngoài");
            }
            if (WinSettings.MenuID == "Q8" && sInfo.SheetIndex == 2)
            {
                listRow.Add("II. MÁY MÓC, THIẾT BỊ");
            }
            if (WinSettings.MenuID == "L8" && sInfo.SheetIndex == 1)
            {
                listRow.Add("Tổng cộng");
                listRow.Add("I");
                listRow.Add("II");
                listRow.Add("III");
                listRow.Add("IV");
                listRow.Add("V");
            }
            if (WinSettings.MenuID == "Y6" && sInfo.SheetIndex == 1)
            {
                listRow.Add("B. CÁ NHÂN CÓ THU NHẬP TỪ ĐẦU TƯ VỐN");
                listRow.Add("C. CÁ NHÂN KHÔNG CƯ TRÚ CÓ DOANH THU TỪ KINH DOANH");
                listRow.Add("D. CÁ NHÂN CÓ THU NHẬP TỪ CÁC KHOẢN THU KHÁC");

                listRow.Add("II");
                listRow.Add("III");
                listRow.Add("IV");
                listRow.Add("V");
                listRow.Add("VI");
            }
            if (WinSettings.MenuID == "99" && sInfo.SheetIndex == 3)
            {
                listRow.Add("aa");
                listRow.Add("bb");
                listRow.Add("cc");
            }
            // For these four MenuIDs the marker applies on every sheet, not only on one
            // SheetIndex. The skip-count chain below also checks these MenuIDs without checking
            // indexTable.
            if (WinSettings.MenuID == "G8") listRow.Add("Tổng cộng");
            if (WinSettings.MenuID == "R4") listRow.Add("Tổng cộng");
            if (WinSettings.MenuID == "X8") listRow.Add("Tổng cộng");
            if (WinSettings.MenuID == "U7") listRow.Add("Tổng cộng");
            if (WinSettings.MenuID == "P6")
            {
                listRow.Add("Tiểu mục 1003 - Thuế thu nhập từ hoạt động sản xuất, kinh doanh của cá nhân");

            }
            if (WinSettings.MenuID == "X7")
            {
                listRow.Add("Tiểu mục 1099 - Thuế thu nhập doanh nghiệp khác");
                listRow.Add("II. BẢNG\u00A0KÊ CHI TIẾT SỐ TIỀN NỘP THUẾ KHẤU TRỪ CỦA HỘ, CÁ NHÂN KINH DOANH");
                listRow.Add("Tiểu mục 1003 - Thuế thu nhập từ hoạt động sản xuất, kinh doanh của cá nhân");

            }
            if (WinSettings.MenuID == "P2")
            {
                listRow.Add("Thông tin hộ, cá nhân nước ngoài");
            }
            if (WinSettings.MenuID == "W1" && sInfo.SheetIndex == 1)
            {
                listRow.Add("Trường hợp cá nhân thuộc diện điều chuyển (tổ chức có đánh dấu vào chỉ tiêu [04] trên Tờ khai 05/QTT-TNCN)");
                listRow.Add("Trường hợp cá nhân có khoản thu nhập được miễn thuế hoặc có số thuế được miễn theo quy định của pháp luật thuế thu nhập cá nhân");
            }
            Dictionary<int, List<HTKKCMCRowValue>> dicTableRows = new Dictionary<int, List<HTKKCMCRowValue>>(); // int key là index của table ở tờ khai
            // Key 0 is added up front, so the result always has table 0, even when no row passes.
            // Later tables get a key only when their first row is stored.
            dicTableRows.Add(0, new List<HTKKCMCRowValue>());

            try
            {
                int indexTable = 0;
                // DataLocationTaiBangKeRowStart is taken as a 1-based row number, and a negative
                // value counts as 0. Only table 0's start is used, because the later tables are
                // reached by marker rows and not by their own start rows.
                int rowStart = sInfo.Tables[indexTable].Location.DataLocationTaiBangKeRowStart >= 0 ? sInfo.Tables[indexTable].Location.DataLocationTaiBangKeRowStart : 0;
                // i is 0-based, so starting at rowStart - 1 begins on the configured row. The loop
                // stops at NonEmptyRowCount - 1 of the active sheet. The marker branch below may
                // also move i forward.
                for (int i = rowStart - 1; i <= BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex].NonEmptyRowCount - 1; i++)
                {
                    try
                    {
                        HTKKCMCRowValue rowValue;
                        HTKKCMCRowInfo rowInfo;
                        bool nextTable;
                        // The loop repeats only when a marker row was met. rowValue starts over
                        // and rowInfo switches to the next table's layout, so row i (already moved
                        // past the marker) is read again as the new table's first row. Any values
                        // taken from the marker row before the break are dropped.
                        do
                        {
                            nextTable = false;
                            rowValue = new HTKKCMCRowValue();
                            rowInfo = tables[indexTable].RowsInfo; //rowInfo phụ thuộc vào indexTable, keo tha chuyển STT bảng nào của excel tuong ung table của tokhai
                            for (int j = 0; j < rowInfo.Cells.Count; j++)
                            {
                                try
                                {
                                    if (rowInfo.Cells[j].CellBangKe != null)
                                    {
                                        if (rowInfo.Cells[j].CellBangKe.ColIndex > 0)
                                        {
                                            // Template columns are 1-based, so 1 is subtracted to
                                            // get the grid column. A ColIndex of 0 or less goes to
                                            // the else branch further down, which stores a blank,
                                            // or "0" for type 16.
                                            FarPoint.Win.Spread.Cell cell = BangKeWinFpSpread.ActiveSheet.Cells[i, rowInfo.Cells[j].CellBangKe.ColIndex - 1];
                                            // For type 14, text that already contains "/" is kept
                                            // as typed. Any other positive cell value is taken as
                                            // an OLE Automation date serial and formatted as
                                            // dd/MM/yyyy. In both cases the slashes are then
                                            // removed, so the stored form is digits only, for
                                            // example eight digits for day, month and four-digit
                                            // year.
                                            if (rowInfo.Cells[j].Controltype == "14") // dd/mm/yyyy
                                            {
                                                string date = "";
                                                if (!HTKKFormater.isNullString(cell.Text.Trim()))
                                                {
                                                    if (cell.Text.IndexOf("/") > -1) date = cell.Text.Trim();
                                                    else
                                                    {
                                                        if (ConvertHelpers.ConvertToDouble(cell.Value) > 0.0)
                                                        {
                                                            date = DateTime.FromOADate(Convert.ToDouble(cell.Value, CultureInfo.InvariantCulture)).ToString("dd/MM/yyyy");
                                                        }
                                                    }
                                                }
                                                rowValue.RowValue.Add(date.Replace("/", ""));
                                            }
                                            else if (rowInfo.Cells[j].Controltype == "16")
                                            {
                                                // For type 16, a null value becomes "0". A value
                                                // that is not numeric also becomes "0", and its
                                                // address is added to status. The continue there
                                                // skips only the rest of this cell's handling, not
                                                // the row.
                                                if (cell.Value != null)
                                                {
                                                    if (!GeneralFunctions.IsNumeric(cell.Value.ToString()))
                                                    {
                                                        // The address is the column letters from
                                                        // ColumnIndexToLetters for the 1-based template
                                                        // column, plus the 1-based row number, plus a comma.
                                                        // A bad cell in grid row i = 4 adds row number 5.
                                                        // The trailing comma is removed at the end of the
                                                        // method.
                                                        status = status + HTKKFile.ColumnIndexToLetters(rowInfo.Cells[j].CellBangKe.ColIndex) + (i + 1) + ",";
                                                        rowValue.RowValue.Add("0"); //set 0 vao
                                                        continue;
                                                    }
                                                    rowValue.RowValue.Add(cell.Value.ToString());
                                                }
                                                else rowValue.RowValue.Add("0");
                                            }
                                            else if (rowInfo.Cells[j].Controltype == "2")
                                            {
                                                // Type 2 is stored as a flag. "x" in either case, or
                                                // "1", gives "1". Everything else, including an
                                                // empty cell, gives "0".
                                                rowValue.RowValue.Add((!string.IsNullOrEmpty(cell.Text.Trim()) && (cell.Text.Trim().ToLower() == "x" || cell.Text.Trim() == "1")) ? "1" : "0");
                                            }
                                            else
                                            {
                                                // The j < 2 check limits marker matching to the
                                                // first two mapped cells. A marker text that appears
                                                // in a later column is kept as ordinary data.
                                                if (listRow.IndexOf(cell.Text.Trim()) >= 0 && j < 2)
                                                {
                                                    // indexTable is not checked against tables.Count.
                                                    // The next pass of the do loop indexes
                                                    // tables[indexTable] directly.
                                                    indexTable++;

                                                    // These extra steps skip the header rows that follow
                                                    // a marker, in addition to the marker row itself.
                                                    // With the default i + 1, a marker at i = 10 makes
                                                    // row 11 the first data row of the next table. With
                                                    // i += 2, row 12 is the first data row.
                                                    if (indexTable == 1 && WinSettings.MenuID == "L8" && sInfo.SheetIndex == 1)
                                                        i += 6;
                                                    else if (WinSettings.MenuID == "G8")
                                                        i += 2;
                                                    else if (WinSettings.MenuID == "R4")
                                                        i += 2;
                                                    else if (WinSettings.MenuID == "X8")
                                                        i += 2;
                                                    else if (WinSettings.MenuID == "U7")
                                                        i += 2;
                                                    else if (indexTable == 2 && WinSettings.MenuID == "X7" && sInfo.SheetIndex == 0)
                                                        i += 5;
                                                    else if (WinSettings.MenuID == "Y6" && sInfo.SheetIndex == 1)
                                                    {
                                                        // For Y6 sheet 1, the first two markers skip three
                                                        // rows, the third skips four, and any later one
                                                        // skips one.
                                                        if (indexTable == 1 || indexTable == 2)
                                                            i += 3;
                                                        else if (indexTable == 3)
                                                            i += 4;
                                                        else
                                                            i += 1;
                                                    }
                                                    else if (WinSettings.MenuID == "W1" && sInfo.SheetIndex == 1)
                                                    {
                                                        // For W1 sheet 1, the first two markers skip four
                                                        // rows and any later one skips one.
                                                        if (indexTable == 1 || indexTable == 2)
                                                            i += 4;
                                                        else
                                                            i += 1;
                                                    }
                                                    else
                                                        i = i + 1;
                                                    // The break leaves the cell loop for this row.
                                                    // Because nextTable is true, the do loop reads the
                                                    // row at the new i against the next table's cells.
                                                    nextTable = true;
                                                    break;
                                                }
                                                rowValue.RowValue.Add(cell.Text.Trim());
                                            }
                                        }
                                        else rowValue.RowValue.Add(rowInfo.Cells[j].Controltype == "16" ? "0" : "");
                                    }
                                    else rowValue.RowValue.Add(rowInfo.Cells[j].Controltype == "16" ? "0" : "");
                                }
                                catch (Exception ex)
                                {
                                    // A failing cell is logged and gets a blank, or "0" for
                                    // numeric cells, so the values after it keep their places.
                                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    if (rowValue.RowValue.Count <= j) rowValue.RowValue.Add(rowInfo.Cells[j].Controltype == "16" ? "0" : "");
                                }
                            }
                        } while (nextTable);

                        // A row is stored only when GeneralFunctions.HaveToValidateRow accepts its
                        // values. Other rows are dropped, but they still take up their place in
                        // the grid walk.
                        if (GeneralFunctions.HaveToValidateRow(rowInfo, rowValue.RowValue.ToArray()))
                        {
                            // Rows are added in grid order under the table index that was current
                            // when the row was read.
                            if (dicTableRows.ContainsKey(indexTable))
                                dicTableRows[indexTable].Add(rowValue);
                            else
                            {
                                dicTableRows.Add(indexTable, new List<HTKKCMCRowValue>());
                                dicTableRows[indexTable].Add(rowValue);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error on one row is logged and that row is left out. The loop goes on
                        // with the next grid row.
                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // Removes the last character, which is the trailing comma added after each bad
            // address. An empty status stays empty.
            status = status.Length < 1 ? "" : status.Substring(0, status.Length - 1);
            return dicTableRows;
        }

        /// <summary>
        /// Imports grouped rows straight into the target grid ToKhaiWinFpSpread. For each source
        /// row, a code and/or name identifies a group table. The matching table is found, or a new
        /// table is inserted; its header is set, a data row is added when needed, and the mapped
        /// values are written into that row. The method returns true when any value was written,
        /// and also when the import was stopped because of a format error reported in status.
        /// </summary>
        public static bool GetDataFromExcelFileGroupF7(FarPoint.Win.Spread.FpSpread ToKhaiWinFpSpread, FarPoint.Win.Spread.FpSpread BangKeWinFpSpread, HTKKCMCSheetInfo ToKhaisInfo, XmlNode xmlRootNode, int DataLocationTaiBangKeRowStart, int rowStartNext, bool themDuLieu, ref string status)
        {

            int beginActiveSheetIndex = ToKhaiWinFpSpread.ActiveSheetIndex;
            rowStartNext = DataLocationTaiBangKeRowStart;
            int indexTable = 0;
            int headerRow = 0;
            bool isHaveData = false;
            try
            {

                // The table that takes the source rows comes from the XML mapping. A negative
                // index means there is nothing to import, and the method returns false.
                indexTable = GetInfoTableCoTaiBangKe(xmlRootNode, ToKhaisInfo);
                if (indexTable >= 0)
                {
                    // When not appending, the grid is first cut back to one table with one row, so
                    // groups are rebuilt from scratch.
                    if (!themDuLieu)
                    {
                        DeleteTables1(ToKhaiWinFpSpread, ToKhaisInfo, indexTable);
                    }
                    HTKKCMCRowInfo rowInfo = ToKhaisInfo.Tables[indexTable].RowsInfo;
                    int rowStart = DataLocationTaiBangKeRowStart;

                    // headerRow holds a 1-based grid row and is moved as groups are matched or
                    // inserted. GetTableInGroup uses it as its starting point.
                    headerRow = ToKhaisInfo.Tables[indexTable].Location.DataLocationTemplateRowStart;

                    for (int i = rowStart - 1; i <= BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex].NonEmptyRowCount - 1; i++)
                    {
                        try
                        {
                            string type = "";
                            string value = "";
                            int indxColMa = -1;
                            int indxColTen = -1;
                            // Gives the group's code (type) and name (value) for source row i, and
                            // the 1-based target columns that hold them in a table header. It can
                            // also set status.
                            GetValueColMaTenByGroup(BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex], xmlRootNode, i, ref type, ref value, ref indxColMa, ref indxColTen, ref status);

                            // A row with neither code nor name is skipped. If status was set while
                            // reading it, the grid is cleared again and the method returns true at
                            // once, leaving status for the caller.
                            if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(value))
                            {
                                if (!string.IsNullOrEmpty(status))
                                {
                                    DeleteTables1(ToKhaiWinFpSpread, ToKhaisInfo, indexTable);
                                    BangKeWinFpSpread.ResumeLayout();
                                    ToKhaiWinFpSpread.ResumeLayout();
                                    return true;
                                }
                                continue;
                            }


                            if ((!string.IsNullOrEmpty(type) || !string.IsNullOrEmpty(value)) && (indxColMa >= 0 || indxColTen >= 0))
                            {
                                // Looks for an existing table whose header already holds this code
                                // or name. A negative result means the group is new.
                                int tableInGroup = GetTableInGroup(ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex], ToKhaisInfo, type, value, headerRow, indxColMa, indxColTen);

                                if (tableInGroup < 0)
                                {
                                    bool themtablieu = false;
                                    // The header row index is 1-based, so 1 is subtracted when
                                    // reading the grid. The check tells whether the first table's
                                    // header is already filled.
                                    int headerRowIndex = ToKhaisInfo.Tables[indexTable].Header.StaticCells[0].CellTemplate.RowIndex;
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        object val = ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex].Cells[headerRowIndex - 1, indxColTen - 1].Value;
                                        themtablieu = val != null && !string.IsNullOrEmpty(val.ToString());
                                    }
                                    // When both code and name are present, this result replaces
                                    // the one from the name column. So the code column decides.
                                    if (!string.IsNullOrEmpty(type))
                                    {
                                        object val = ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex].Cells[headerRowIndex - 1, indxColMa - 1].Value;
                                        themtablieu = val != null && !string.IsNullOrEmpty(val.ToString());
                                    }
                                    // GetCountTables gives the table count used to place the new
                                    // table. The table is inserted after index count - 1, and then
                                    // tableInGroup refers to the new table.
                                    tableInGroup = GetCountTables(ToKhaisInfo, themtablieu);
                                    if (tableInGroup > 0)
                                    {
                                        // After inserting, the template is reindexed and formulas
                                        // are refreshed. Then an F7 key press is sent at the
                                        // 1-based active cell, as if the user had pressed the key.
                                        InsertTable(ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex], tableInGroup - 1, ToKhaisInfo);
                                        fpSpReindexingSheetTemplate(ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex], ToKhaisInfo);
                                        WinDoWorkEvent.UpdateFormula(ToKhaiWinFpSpread, ToKhaiWinFpSpread.ActiveSheetIndex);
                                        WinDoWorkEvent.KeyPress(ToKhaiWinFpSpread, ToKhaiWinFpSpread.ActiveSheetIndex, ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex].ActiveRow.Index + 1, ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex].ActiveColumn.Index + 1, null, Keys.F7);
                                        headerRow = ToKhaisInfo.Tables[tableInGroup].Location.DataLocationTemplateRowStart;
                                    }
                                }

                                // Writes the code and/or name into the chosen table's header. This
                                // runs both for a new table and for an existing one.
                                SetValueToHeader(ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex], ToKhaisInfo, tableInGroup, type, value, headerRow, indxColMa, indxColTen);

                                headerRow = ToKhaisInfo.Tables[tableInGroup].Location.DataLocationTemplateRowStart; //chuyển đến dòng tiếp theo để bắt đầu

                                // Reads the table's first data row back from the grid. Its first
                                // cell takes the template default instead of the grid value. These
                                // values are only used to decide below whether the row already
                                // holds data.
                                List<string> rowValue = new List<string>();
                                int index = 0;
                                foreach (HTKKCMCTableCellInfo cInfo in ToKhaisInfo.Tables[tableInGroup].RowsInfo.Cells)
                                {
                                    try
                                    {
                                        if (index == 0) rowValue.Add(cInfo.DefaultValue == null ? "" : cInfo.DefaultValue.ToString().Trim());
                                        else
                                        {
                                            object val = ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex].Cells[headerRow - 1, cInfo.CellTemplate.ColIndex - 1].Value;
                                            rowValue.Add(val == null ? "" : val.ToString().Trim());
                                        }

                                        index++;
                                    }
                                    catch (Exception ex)
                                    {
                                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    }
                                }

                                // The check uses the mapped table's rowInfo, not the group table's
                                // own layout.
                                bool isHaveToValidateRow = GeneralFunctions.HaveToValidateRow(rowInfo, rowValue.ToArray());

                                if (isHaveToValidateRow)
                                {
                                    //chèn
                                    headerRow = headerRow + ToKhaisInfo.Tables[tableInGroup].RowsValues.Count;

                                    // When the first row already has data, a new row is inserted
                                    // after the table's current rows. For a table starting at row
                                    // 12 with 3 rows, headerRow becomes 15, and both the insert
                                    // and the writes below use 0-based row 14. Otherwise the empty
                                    // first row is filled in place.
                                    TAX.HTKK.Business.GeneralFunctions.InsertTableRow(ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex], headerRow - 1, -1, headerRow - 1, -1, -1, ToKhaisInfo, tableInGroup);
                                }
                                string s = "";
                                for (int j = 0; j < rowInfo.Cells.Count; j++)
                                {
                                    try
                                    {
                                        if (rowInfo.Cells[j].CellBangKe != null)
                                        {

                                            // Reads and formats the source cell for column j. If
                                            // status comes back non-empty, the cell loop stops and
                                            // the message is built from status.
                                            string va = GetValueAndFormat(BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex], rowInfo, i, j, ref status);
                                            if (!string.IsNullOrEmpty(status))
                                            {
                                                s = s + "Bảng kê không đúng định dạng tại vị trí " + status + "\r\n";
                                                break;
                                            }
                                            // Writes into the target grid at the template's
                                            // 1-based column. Any written cell sets isHaveData.
                                            ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex].Cells[headerRow - 1, rowInfo.Cells[j].CellTemplate.ColIndex - 1].Value = va;
                                            isHaveData = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    }

                                }
                                // On a format error the grid is cleared again, status is replaced
                                // by the built message, and the row loop ends. Rows written before
                                // the error are removed by that clearing.
                                if (!string.IsNullOrEmpty(s))
                                {
                                    status = s;
                                    DeleteTables1(ToKhaiWinFpSpread, ToKhaisInfo, indexTable);
                                    BangKeWinFpSpread.ResumeLayout();
                                    ToKhaiWinFpSpread.ResumeLayout();
                                    isHaveData = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                        }

                    }

                    // Reindexes once more after all rows, so the template's row positions match
                    // the inserted tables and rows.
                    GeneralFunctions.fpSpReindexingSheetTemplate(ToKhaiWinFpSpread.Sheets[ToKhaiWinFpSpread.ActiveSheetIndex], ToKhaisInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
           

            return isHaveData;
        }

        /// <summary>
        /// Builds grouped rows in memory instead of writing them to the grid. The group tables are
        /// found or created in the ToKhaisInfo model, which is passed by ref and updated. New
        /// tables are inserted on the sheet at sheetIndex. The result maps table index to the rows
        /// to add, in source order. Unlike GetDataFromExcelFileGroupF7, format problems do not stop
        /// the import.
        /// </summary>
        public static Dictionary<int, List<HTKKCMCRowValue>> GetDataFromExcelFileGroupF7LargeData(FarPoint.Win.Spread.FpSpread ToKhaiWinFpSpread, FarPoint.Win.Spread.FpSpread BangKeWinFpSpread, ref HTKKCMCSheetInfo ToKhaisInfo, XmlNode xmlRootNode, int DataLocationTaiBangKeRowStart, int rowStartNext, bool themDuLieu, ref string status, int sheetIndex)
        {
            // Layout is suspended while reading. It is resumed only at the end of the branch that
            // runs when the mapping gives a table.
            BangKeWinFpSpread.SuspendLayout();
            rowStartNext = DataLocationTaiBangKeRowStart;
            int indexTable = 0;
            Dictionary<int, List<HTKKCMCRowValue>> dicTableRows = new Dictionary<int, List<HTKKCMCRowValue>>(); // int key là index của table ở tờ khai
            try
            {

                // The mapped table's RowsInfo defines the source columns for every row. The group
                // table chosen below only sets where the values go.
                indexTable = GetInfoTableCoTaiBangKe(xmlRootNode, ToKhaisInfo);
                if (indexTable >= 0)
                {


                    HTKKCMCRowInfo rowInfo = ToKhaisInfo.Tables[indexTable].RowsInfo;
                    int rowStart = DataLocationTaiBangKeRowStart;

                    for (int i = rowStart - 1; i <= BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex].NonEmptyRowCount - 1; i++)
                    {
                        try
                        {
                            string type = "";
                            string value = "";
                            int toKhaiColMa = -1;
                            int toKhaiColTen = -1;

                            // Gives the group's code, name and 1-based header columns for source
                            // row i. Rows with neither code nor name are skipped, even if status
                            // was set.
                            GetValueColMaTenByGroup(BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex], xmlRootNode, i, ref type, ref value, ref toKhaiColMa, ref toKhaiColTen, ref status);
                            if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(value))
                            { continue; }


                            if ((!string.IsNullOrEmpty(type) || !string.IsNullOrEmpty(value)) && (toKhaiColMa >= 0 || toKhaiColTen >= 0))
                            {
                                // Matches the group against the table headers in the model only. A
                                // negative result means no table holds this group yet.
                                indexTable = GetTableInGroup2(ToKhaisInfo, type, value, toKhaiColMa, toKhaiColTen);

                                // A row with default values is built from the matched table, or
                                // from table 0 when there is no match. If that table has no rows
                                // yet, this same object also becomes its first row.
                                HTKKCMCRowValue rowValue = GeneralFunctions.GetRowValueDefault(ToKhaisInfo.Tables[indexTable < 0 ? 0 : indexTable].RowsInfo);
                                if (ToKhaisInfo.Tables[indexTable < 0 ? 0 : indexTable].RowsValues.Count == 0) ToKhaisInfo.Tables[indexTable < 0 ? 0 : indexTable].RowsValues.Add(rowValue);

                                if (indexTable < 0)
                                {


                                    // For a new group, table 0's header cells in the model decide
                                    // whether the first table is already in use. As in the grid
                                    // version, the code column's result replaces the name column's
                                    // result when both are present.
                                    HTKKCMCTableInfo tableInfo = ToKhaisInfo.Tables[0];
                                    bool themtablieu = false;
                                    int headerRow = tableInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        object val = tableInfo.Header.StaticCells.FirstOrDefault(p => p.CellTemplate.ColIndex == toKhaiColTen).Value;
                                        themtablieu = val != null && !string.IsNullOrEmpty(val.ToString());
                                    }
                                    if (!string.IsNullOrEmpty(type))
                                    {
                                        object val = tableInfo.Header.StaticCells.FirstOrDefault(p => p.CellTemplate.ColIndex == toKhaiColMa).Value;
                                        themtablieu = val != null && !string.IsNullOrEmpty(val.ToString());

                                    }
                                    // A count above 0 inserts a new table on the sheet after index
                                    // count - 1, and indexTable then refers to it. A count of 0
                                    // leaves indexTable at 0, so the row goes to table 0.
                                    indexTable = GetCountTables(ToKhaisInfo, themtablieu);
                                    if (indexTable > 0)
                                    {


                                        TAX.HTKK.Business.GeneralFunctions.InsertTableF7(ToKhaiWinFpSpread.Sheets[sheetIndex], ToKhaisInfo, indexTable - 1);
                                    }
                                }

                                // Sets the group's code and/or name in the model header of the
                                // chosen table.
                                SetValueToHeader2(ref ToKhaisInfo, indexTable, type, value, toKhaiColMa, toKhaiColTen);
                                // tableValue is the same object as rowValue. So when the table had
                                // no rows, the values written below also appear in that table's
                                // RowsValues.
                                HTKKCMCRowValue tableValue = rowValue;
                                for (int j = 0; j < rowInfo.Cells.Count; j++)
                                {
                                    try
                                    {
                                        if (rowInfo.Cells[j].CellBangKe != null)
                                        {
                                            string val = GetValueAndFormat(BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex], rowInfo, i, j, ref status);

                                            // The slot is the first cell that matches this cell's
                                            // control type, mapping type, category and template
                                            // column. Two cells alike in all four fields write
                                            // into the same slot, and the later one wins.
                                            int index = rowInfo.Cells.FindIndex(p => p.Controltype == rowInfo.Cells[j].Controltype && p.MappingType == rowInfo.Cells[j].MappingType && p.MapCategory == rowInfo.Cells[j].MapCategory && p.CellTemplate.ColIndex == rowInfo.Cells[j].CellTemplate.ColIndex);
                                            if (index < 0)
                                            {
                                                continue;
                                            }
                                            tableValue.RowValue[index] = val;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    }
                                }

                                // Rows are added in source order under the chosen table index. A
                                // new key is created on the first row of each table.
                                if (!dicTableRows.ContainsKey(indexTable))
                                {
                                    List<HTKKCMCRowValue> rows = new List<HTKKCMCRowValue>();
                                    rows.Add(tableValue);
                                    dicTableRows.Add(indexTable, rows);
                                }
                                else
                                {
                                    dicTableRows[indexTable].Add(tableValue);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                        }
                    }

                    // This resume matches the SuspendLayout at the start. It does not run when the
                    // mapping gives no table.
                    BangKeWinFpSpread.ResumeLayout();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // The returned rows are not written to the grid here. ToKhaisInfo already holds any
            // new tables and header values.
            return dicTableRows;
        }

        /// <summary>
        /// Cuts the target grid back to a single table with a single row. It does this by
        /// simulating the grid's table and row commands and by keeping the sheet template in step.
        /// Tables are removed from the last down to index 1, so the indexes still to be handled
        /// stay valid. Then every extra row of table tableIndex0 is removed, and its remaining row
        /// is reset to the template defaults.
        /// </summary>
        public static void DeleteTables1(FarPoint.Win.Spread.FpSpread ToKhaiWinFpSpread, HTKKCMCSheetInfo ToKhaisInfo, int tableIndex0)
        {
            // Xóa tất cả Table trừ table 0 trước

            for (int tableIndex = ToKhaisInfo.Tables.Count - 1; tableIndex >= 1; tableIndex--)
            {
                // The row is read before RemoveTable, while the table's location is still known.
                // It is later used as the active cell for the F8 key press.
                int rowIndex = ToKhaisInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1;
                int colIndex = 0;
                RemoveTable(ToKhaiWinFpSpread.ActiveSheet, tableIndex, ToKhaisInfo);
                fpSpReindexingSheetTemplate(ToKhaiWinFpSpread.ActiveSheet, ToKhaisInfo);
                WinDoWorkEvent.UpdateFormula(ToKhaiWinFpSpread, ToKhaiWinFpSpread.ActiveSheetIndex);
                ToKhaiWinFpSpread.ActiveSheet.SetActiveCell(rowIndex, colIndex);
                // After each removal the template is reindexed and formulas are refreshed. Then an
                // F8 key press is sent at the 1-based active cell.
                WinDoWorkEvent.KeyPress(ToKhaiWinFpSpread, ToKhaiWinFpSpread.ActiveSheetIndex, ToKhaiWinFpSpread.ActiveSheet.ActiveRow.Index + 1, ToKhaiWinFpSpread.ActiveSheet.ActiveColumn.Index + 1, null, Keys.F8);
            }

            // When the table has only one row, nothing more is done and that row keeps its values.
            if (ToKhaisInfo.Tables[tableIndex0].RowsValues.Count > 1)
            {
                int rowIndex = ToKhaisInfo.Tables[tableIndex0].Location.DataLocationTemplateRowStart - 1;
                int colIndex = 0;
                ToKhaiWinFpSpread.ActiveSheet.SetActiveCell(rowIndex, colIndex);
                int row = ToKhaisInfo.Tables[tableIndex0].Location.DataLocationTemplateRowStart - 1;
                // The active cell on the table's first data row is set from
                // GeneralFunctions.GetValue, which is read at the active row index + 2 and column
                // index + 1.
                ToKhaiWinFpSpread.ActiveSheet.Cells[ToKhaiWinFpSpread.ActiveSheet.ActiveRow.Index, ToKhaiWinFpSpread.ActiveSheet.ActiveColumn.Index].Value = GeneralFunctions.GetValue(ToKhaiWinFpSpread.ActiveSheet, ToKhaiWinFpSpread.ActiveSheet.ActiveRow.Index + 2, ToKhaiWinFpSpread.ActiveSheet.ActiveColumn.Index + 1);

                int countRowValue = ToKhaisInfo.Tables[tableIndex0].RowsValues.Count;
                // Rows are removed from the last index down to 1, so RemoveAt(x) always drops the
                // current last entry. Index 0 is kept.
                for (int x = countRowValue - 1; x >= 1; x--)
                {
                    rowIndex = ToKhaisInfo.Tables[tableIndex0].Location.DataLocationTemplateRowStart + x - 1;
                    ToKhaiWinFpSpread.ActiveSheet.SetActiveCell(rowIndex, colIndex);

                    // The model row is removed first, then the grid row, and then the table
                    // template is reindexed. An F6 key press follows, with formulas refreshed
                    // before it.
                    ToKhaisInfo.Tables[tableIndex0].RowsValues.RemoveAt(x);
                    RemoveDataRows(ToKhaiWinFpSpread.ActiveSheet, row, 1, ToKhaisInfo);
                    fpSpReindexingTableTemplate(ToKhaiWinFpSpread.ActiveSheet, ToKhaisInfo.Tables[tableIndex0]);

                    WinDoWorkEvent.UpdateFormula(ToKhaiWinFpSpread, ToKhaiWinFpSpread.ActiveSheetIndex);
                    WinDoWorkEvent.KeyPress(ToKhaiWinFpSpread, ToKhaiWinFpSpread.ActiveSheetIndex, ToKhaiWinFpSpread.ActiveSheet.ActiveRow.Index + 1, ToKhaiWinFpSpread.ActiveSheet.ActiveColumn.Index + 1, null, Keys.F6);
                }



                rowIndex = ToKhaisInfo.Tables[tableIndex0].Location.DataLocationTemplateRowStart - 1;
                ToKhaiWinFpSpread.ActiveSheet.SetActiveCell(rowIndex, colIndex);
                // Resets each template cell of the remaining first row to its DefaultValue.
                // fpSpBindDataCell is given the 1-based row and the template's 1-based column.
                for (var cc = 0; cc < ToKhaisInfo.Tables[tableIndex0].RowsInfo.Cells.Count; cc++)
                {
                    fpSpBindDataCell(ToKhaiWinFpSpread.ActiveSheet, ToKhaiWinFpSpread.ActiveSheet.ActiveRow.Index + 1, ToKhaisInfo.Tables[tableIndex0].RowsInfo.Cells[cc].CellTemplate.ColIndex, ToKhaisInfo.Tables[tableIndex0].RowsInfo.Cells[cc].Controltype, ToKhaisInfo.Tables[tableIndex0].RowsInfo.Cells[cc].DefaultValue);

                }
            }


        }

    }
}
