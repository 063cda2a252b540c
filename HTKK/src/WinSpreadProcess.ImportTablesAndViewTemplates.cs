/*
 * Builds and resets the tables of a declaration form on a FarPoint Spread sheet from its
 * HTKKCMCSheetInfo model, and reads import data that is then placed into those tables. Row and
 * column numbers in the model are 1-based while Spread cells are 0-based, which is why nearly
 * every cell access subtracts one. Import rows are grouped by a code/name key:
 * GetValueColMaTenByGroup reads the key from an import row, SetValueToHeader or SetValueToHeader2
 * writes it into a table header, and GetTableInGroup or GetTableInGroup2 later finds the table
 * whose header holds it. The fpSpViewDisplay methods then insert grouped tables, format cells, add
 * data rows and fill static values.
 */
using FarPoint.Win.Spread;
using System;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SqlServer.Server;
using TAX.HTKK.Business;
using TAX.HTKK.ComputeHash;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// Xử lý Spread
    /// </summary>
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Returns the sheet to a single table at tableIndex0. It walks the tables from the end
        /// back to tableIndex0 and deletes each one on the sheet, then trims tableIndex0 down to
        /// one data row and resets that row and the table's static header cells to their defaults.
        /// Any exception is logged and swallowed, so the sheet may be left partly reset.
        /// </summary>
        public static void Deletetables(SheetView ToKhaisView, HTKKCMCSheetInfo sInfo, int tableIndex0, int sheetIndex)
        {
            try
            {
                int totalTableToKhai = sInfo.Tables.Count;
                // Going backwards means deleting a later table does not shift the template rows of
                // the earlier tables still to be visited.
                for (int tableIndex = totalTableToKhai - 1; tableIndex >= tableIndex0; tableIndex--)
                {
                    // The bound is read from sInfo.Tables.Count on every pass, not from
                    // totalTableToKhai, so it follows the list's current size.
                    if (tableIndex < sInfo.Tables.Count - 1 && sInfo.Tables[tableIndex] != null)
                    {
                        // TableTemplateRowStart is 1-based, so iRowEnd - 1 is the table's first
                        // sheet row as a 0-based index.
                        var iRowEnd = sInfo.Tables[tableIndex].Location.TableTemplateRowStart;
                        GeneralFunctions.DeleteTableF8(ToKhaisView, sInfo, tableIndex, iRowEnd - 1, 0, false);
                    }
                }

                //Clear datarow excutepte before and except header table defalut
                if (sInfo.Tables[tableIndex0].RowsValues.Count > 1)
                {
                    // Only the first data row is kept. For example, with 4 rows of values, 3 rows
                    // are removed starting just below the 0-based row DataLocationTemplateRowStart
                    // - 1.
                    var iDataRowStart = sInfo.Tables[tableIndex0].Location.DataLocationTemplateRowStart;
                    // The row count to remove comes from tableIndex0 itself.
                    GeneralFunctions.RemoveDataRows(ToKhaisView, tableIndex0, iDataRowStart - 1, sInfo.Tables[tableIndex0].RowsValues.Count - 1, sInfo);
                }

                //Update for headers:1 dong trong neu khong DA, Kich Ban B, 2 dong trong neu ko co DA ky bao cao 01-2014
                if (sInfo.Tables[tableIndex0].RowsValues.Count > 0)
                {
                    // The remaining data row is blanked by writing each cell's DefaultValue at its
                    // template column, so it looks like an empty template row again.
                    var iRowEnd = sInfo.Tables[tableIndex0].Location.DataLocationTemplateRowStart;
                    foreach (HTKKCMCTableCellInfo cellInfo in sInfo.Tables[tableIndex0].RowsInfo.Cells)
                    {
                        ToKhaisView.Cells[iRowEnd - 1, cellInfo.CellTemplate.ColIndex - 1].Value = cellInfo.DefaultValue;
                    }
                }

                //Delete value of Static Header
                if (sInfo.Tables[tableIndex0].Header != null && sInfo.Tables[tableIndex0].Header.StaticCells != null)
                {
                    // The static header cells hold the group code and name written during import;
                    // restoring their defaults removes the last group key from the sheet.
                    foreach (HTKKCMCCellInfo staticCell in sInfo.Tables[tableIndex0].Header.StaticCells)
                    {
                        ToKhaisView.Cells[staticCell.CellTemplate.RowIndex - 1, staticCell.CellTemplate.ColIndex - 1].Value = staticCell.DefaultValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the caller gets no signal that the reset stopped
                // partway.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Writes a group key into the sheet row just above the table's data. For example, if data
        /// starts at 1-based row 10, headerRow is 9 and the write goes to 0-based row 8. A column
        /// number of 0 or less skips that value, so only the code or only the name can be set.
        /// GetTableInGroup reads the key back from these same cells.
        /// </summary>
        public static void SetValueToHeader(SheetView ToKhaisView, HTKKCMCSheetInfo sInfo, int tableIndex, string BangKeValueColMa, string BangKeValueColTen,                                           
                                       int ToKhaiRow,int toKhaiColMa, int toKhaiColTen)
        {
            var headerRow = sInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1;
            if (toKhaiColMa > 0) ToKhaisView.Cells[headerRow - 1, toKhaiColMa - 1].Value = BangKeValueColMa;
            if (toKhaiColTen > 0) ToKhaisView.Cells[headerRow - 1, toKhaiColTen - 1].Value = BangKeValueColTen;            
        }
        /// <summary>
        /// Model-only version of SetValueToHeader: it stores the key in the table's static header
        /// cells and does not touch the sheet, and GetTableInGroup2 reads it from there. Matching
        /// is done on CellBangKe.ColIndex. The name is assigned before the code, so if both column
        /// numbers are equal that cell ends up holding the code.
        /// </summary>
        public static void SetValueToHeader2(ref HTKKCMCSheetInfo sInfo, int tableIndex, string BangKeValueColMa, string BangKeValueColTen, int toKhaiColMa, int toKhaiColTen)
        {            
            var headerRow = sInfo.Tables[tableIndex].Location.DataLocationTemplateRowStart - 1;            
            sInfo.Tables[tableIndex].Header.StaticCells.FirstOrDefault(p => p.CellBangKe.ColIndex == toKhaiColTen).Value = BangKeValueColTen;
            sInfo.Tables[tableIndex].Header.StaticCells.FirstOrDefault(p => p.CellBangKe.ColIndex == toKhaiColMa).Value = BangKeValueColMa;     
        }
        /// <summary>
        /// Counts the tables that have a header with static cells. A lone such table counts as 0
        /// when haveRow is false. For example, tables with headers {yes, no} give 1, which becomes
        /// 0 unless haveRow is true, while {yes, yes} always gives 2.
        /// </summary>
        public static int GetCountTables(HTKKCMCSheetInfo sInfo, bool haveRow)
        {
            int iCount = 0;
            foreach (HTKKCMCTableInfo tb in sInfo.Tables)
            {
                if (tb.Header != null && tb.Header.StaticCells != null) iCount++;
            }
            return (iCount == 1) && !haveRow ? 0 : iCount;
        }
        
        /// <summary>
        /// Lấy giá trị
        /// </summary>
        /// <param name="BangKesView"></param>
        /// <param name="rowInfo"></param>        
        /// <param name="BangKeRow"></param>
        /// <param name="BangKeCol"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string GetValueAndFormat(SheetView BangKesView, HTKKCMCRowInfo rowInfo,int BangKeRow, int BangKeCol, ref string status)
        {
            // Reads one cell of an import row as a string, chosen by the column's Controltype.
            // Type "14" gives a date formatted as dd/MM/yyyy, type "16" gives numeric text, and
            // any other type gives the trimmed display text. For type "16" the status parameter is
            // set to the cell's column letters plus its 1-based row when a decimal appears in a
            // column whose DefaultValue has no decimal point or comma. Otherwise status is left as
            // the caller passed it.
            string retValue = "";
            if (rowInfo.Cells[BangKeCol].Controltype == "14")
            {
                string value = "";                
                {
                    //dd/MM/yyyy
                    string rtnValue = BangKesView.Cells[BangKeRow, rowInfo.Cells[BangKeCol].CellBangKe.ColIndex - 1].Text;
                    // Blank or null-like text gives an empty result, so a missing date stays empty
                    // and is not turned into a number.
                    if (!string.IsNullOrEmpty(rtnValue) && !HTKKFormater.isNullString(rtnValue.Trim()))
                    {
                        // Text that already contains "/" is taken as an entered date and returned
                        // as typed. It is not parsed or reformatted.
                        if (rtnValue.IndexOf("/") > -1) value = rtnValue.Trim();
                        else
                        {
                            // Otherwise the underlying value is treated as an OLE Automation date
                            // serial, the number a spreadsheet stores for a date. Only positive
                            // serials are converted, so zero or negative values give an empty
                            // string.
                            if (ConvertHelpers.ConvertToDouble(BangKesView.Cells[BangKeRow, rowInfo.Cells[BangKeCol].CellBangKe.ColIndex - 1].Value) > 0)
                            {
                                value = DateTime.FromOADate((Convert.ToDouble(BangKesView.Cells[BangKeRow, rowInfo.Cells[BangKeCol].CellBangKe.ColIndex - 1].Value, CultureInfo.InvariantCulture))).ToString("dd/MM/yyyy");
                            }                            
                        }
                    }
                    else value = "";                    
                }
                retValue = value;                
            }
            else
            {
                // A ColIndex of 0 means the column is not mapped to the import sheet, and an empty
                // string is returned. The date branch above does not make this check.
                if (rowInfo.Cells[BangKeCol].CellBangKe.ColIndex == 0) return retValue;
                string value = BangKesView.Cells[BangKeRow, rowInfo.Cells[BangKeCol].CellBangKe.ColIndex - 1].Text;
                if (rowInfo.Cells[BangKeCol].Controltype == "16")
                {
                    var objValues = BangKesView.Cells[BangKeRow, rowInfo.Cells[BangKeCol].CellBangKe.ColIndex - 1].Value;
                    // A missing value is read as "0", so empty numeric cells come back as zero
                    // instead of an empty string.
                    var strVal = objValues == null || objValues == (object)"" ? "0" : objValues.ToString();
                    // A trailing ".0" is cut so that whole numbers read back as integers, for
                    // example "1500.0" becomes "1500". Everything from the last ".0" onward is
                    // dropped when only zeros follow it.
                    if (strVal.LastIndexOf(".0") > -1 && strVal.Substring(strVal.LastIndexOf(".0") + 1).TrimEnd('0') == "")
                    {
                        // A value with non-zero digits after the ".0" is kept as it is. For
                        // example, in "1500.05" the text after the point is "05", which is not all
                        // zeros, so no cut is made.
                        strVal = strVal.Substring(0, strVal.LastIndexOf(".0"));
                    }
                    retValue = strVal;
                    // This flags a fraction in a column meant for whole numbers. For example, a
                    // value "12.5" under a DefaultValue of "0" sets status to that cell's address,
                    // and the value is still returned.
                    if ((strVal.ToString().IndexOf(".") > -1 || strVal.ToString().IndexOf(",") > -1) &&
                                                rowInfo.Cells[BangKeCol].DefaultValue.IndexOf(".") == -1 &&
                                                rowInfo.Cells[BangKeCol].DefaultValue.IndexOf(",") == -1)
                    {
                        // BangKeRow is 0-based, so 1 is added to give the row number the user
                        // sees.
                        status = HTKKFile.ColumnIndexToLetters(rowInfo.Cells[BangKeCol].CellBangKe.ColIndex - 1) + (BangKeRow + 1).ToString();
                    }
                }
                else retValue = value.Trim();
            }
           return retValue;
        }

        /// <summary>
        /// Lấy giá trị cột mã và cột tên từ bảng kê
        /// </summary>
        /// <param name="BKsView"></param>
        /// <param name="xmlRootNode"></param>
        /// <param name="BKiRow"></param>
        /// <param name="BangKeValueColMa"></param>
        /// <param name="BangKeValueColTen"></param>
        /// <param name="toKhaiColMa"></param>
        /// <param name="toKhaiColTen"></param>
        /// <param name="status"></param>
        public static void GetValueColMaTenByGroup(SheetView BKsView, XmlNode xmlRootNode, int BKiRow, ref string BangKeValueColMa, ref string BangKeValueColTen, ref int toKhaiColMa, ref int toKhaiColTen, ref string status)
        {
            // The code and name are only assigned when the matching attribute exists. Otherwise
            // the ref arguments keep the values the caller passed in, so callers should clear them
            // between rows.
            XmlNode xmlColMaNode = null;
            XmlNode xmlColTenNode = null;
            string BKMaGroupByCol = "";
            string BKTenGroupByCol = "";

            // The first header cell with a BKMaGroupByCol attribute decides which import-sheet
            // column holds the group code. Its value is column letters, for example "C".
            XmlNodeList xmlColMaNodeLst = xmlRootNode.SelectNodes("Section/Header/Cell");
            if (xmlColMaNodeLst != null)
            {
                // A cell without that attribute gives null from the indexer, so the FirstOrDefault
                // test skips it instead of throwing.
                xmlColMaNode = xmlColMaNodeLst.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["BKMaGroupByCol"] != null);
                BKMaGroupByCol = xmlColMaNode != null ? xmlColMaNode.Attributes["BKMaGroupByCol"].Value : "";
            }
            XmlNodeList xmlColTenNodeLst = xmlRootNode.SelectNodes("Section/Header/Cell");
            if (xmlColTenNodeLst != null)
            {
                xmlColTenNode = xmlColTenNodeLst.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["BKTenGroupByCol"] != null);
                BKTenGroupByCol = xmlColTenNode != null ? xmlColTenNode.Attributes["BKTenGroupByCol"].Value : "";
            }
            
            
            // The column letters are turned into a 1-based number, so - 1 gives the 0-based Spread
            // column to read in row BKiRow.
            if (!string.IsNullOrEmpty(BKMaGroupByCol))
            {
                var BangKeColMa = BKsView.Cells[BKiRow, HTKKFile.ColumnLettersToIndex(BKMaGroupByCol) - 1].Value;
                BangKeValueColMa = BangKeColMa != null ? BangKeColMa.ToString().Trim() : "";
            }
            if (!string.IsNullOrEmpty(BKTenGroupByCol))
            {
                var BangKeColTen = BKsView.Cells[BKiRow, HTKKFile.ColumnLettersToIndex(BKTenGroupByCol) - 1].Value;
                BangKeValueColTen = BangKeColTen != null ? BangKeColTen.ToString().Trim() : "";
            }

            // The target form column comes from the part of CellID before the first "_". For
            // example, "D_12" gives the column number for "D", which callers later use in a
            // 1-based way.
            if (xmlColMaNode != null)
            {
                string[] MaSplit = xmlColMaNode.Attributes["CellID"].Value.Trim().Split('_');
                toKhaiColMa = HTKKFile.ColumnLettersToIndex(MaSplit[0]);
            }
            if (xmlColTenNode != null)
            {
                string[] MaSplit = xmlColTenNode.Attributes["CellID"].Value.Trim().Split('_');
                toKhaiColTen = HTKKFile.ColumnLettersToIndex(MaSplit[0]);
            }

            // The import row is reported as badly formatted only when the template defines a group
            // column and the row has neither a code nor a name.
            if (xmlColMaNode != null || xmlColTenNode != null)
            {
                if (BangKeValueColMa == "" && BangKeValueColTen == "") status = "Bảng kê không đúng định dạng";
            }
        }

        /// <summary>
        /// Lấy Bảng kê theo giá trị cột mã và cột tên của group
        /// </summary>
        /// <param name="ToKhaisView"></param>
        /// <param name="sInfo"></param>
        /// <param name="BangKeValueColMa"></param>
        /// <param name="BangKeValueColTen"></param>
        /// <param name="ToKhaiRow"></param>
        /// <param name="toKhaiColMa"></param>
        /// <param name="toKhaiColTen"></param>
        /// <returns></returns>
        public static int GetTableInGroup(SheetView ToKhaisView, HTKKCMCSheetInfo sInfo,                                           
                                           string BangKeValueColMa, string BangKeValueColTen,
                                           int ToKhaiRow,int toKhaiColMa, int toKhaiColTen)
        {         
            // Returns the first table whose header row on the sheet shows the same code or name,
            // and -1 if none does. Within each table the code is checked before the name, so a
            // code match in an earlier table wins over a name match in a later one. A non-empty
            // value needs its matching column number to be at least 1, or the cell index becomes
            // negative.
            List<HTKKCMCTableInfo> tables = sInfo.Tables; 
            for (int tableIndex = 0; tableIndex < tables.Count; tableIndex++)
            {
                // This is the same row that SetValueToHeader writes, one above the first data row,
                // so the two methods must stay in step.
                var headerRow = tables[tableIndex].Location.DataLocationTemplateRowStart - 1;                
                if (!string.IsNullOrEmpty(BangKeValueColMa))
                {
                    // The sheet value is trimmed before comparing, but the key passed in is
                    // compared as given, so callers must pass an already trimmed key.
                    var valueColMa = ToKhaisView.Cells[headerRow - 1, toKhaiColMa - 1].Value;
                    if (valueColMa != null && BangKeValueColMa == valueColMa.ToString().Trim())
                    {
                        return tableIndex;
                    }
                }
                if (!string.IsNullOrEmpty(BangKeValueColTen))
                {
                    var valueColTen = ToKhaisView.Cells[headerRow - 1, toKhaiColTen - 1].Value;
                    if (valueColTen != null && BangKeValueColTen == valueColTen.ToString().Trim())
                    {
                        return tableIndex;
                    }
                }
            }
			// -1 tells callers that no table has this key yet, so the row belongs to a new group.
			return -1;
        }
        /// <summary>
        /// Does the same search as GetTableInGroup, but against values stored by SetValueToHeader2
        /// in each table's static header cells instead of the sheet. Header cells are matched on
        /// CellBangKe.ColIndex, so the column numbers passed in must use that numbering.
        /// </summary>
        public static int GetTableInGroup2(HTKKCMCSheetInfo sInfo, string BangKeValueColMa, string BangKeValueColTen, int toKhaiColMa, int toKhaiColTen)
        {
            List<HTKKCMCTableInfo> tables = sInfo.Tables;
            for (int tableIndex = 0; tableIndex < tables.Count; tableIndex++)
            {
                HTKKCMCTableInfo tbInfo = tables[tableIndex];
                int headerRow = tbInfo.Location.DataLocationTemplateRowStart - 1;
                if (!string.IsNullOrEmpty(BangKeValueColMa))
                {
                    var valueColMa = tbInfo.Header.StaticCells.FirstOrDefault(p => p.CellBangKe.ColIndex == toKhaiColMa).Value;
                    if (valueColMa != null && BangKeValueColMa == valueColMa.ToString().Trim())
                    {
                        return tableIndex;
                    }
                }
                if (!string.IsNullOrEmpty(BangKeValueColTen))
                {
                    var valueColTen = tbInfo.Header.StaticCells.FirstOrDefault(p => p.CellBangKe.ColIndex == toKhaiColTen).Value;
                    if (valueColTen != null && BangKeValueColTen == valueColTen.ToString().Trim())
                    {
                        return tableIndex;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Checks whether any top-level Section node has TaiBangKe="1". The node check does not
        /// depend on i, so the result is 0 when the model has at least one table and such a section
        /// exists, and -1 otherwise, including when the model has no tables.
        /// </summary>
        public static int GetInfoTableCoTaiBangKe(XmlNode xmlRootNode, HTKKCMCSheetInfo sInfo)
        {
            int tableIndex = -1;
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                // Once a match is found at i = 0, the outer loop stops on its next pass.
                if (tableIndex >= 0) break;
                XmlNodeList xmlSections = xmlRootNode.SelectNodes("Section");
                if (xmlSections.Count > 0)
                {
                    for (int ii = 0; ii < xmlSections.Count; ii++)
                    {
                        XmlNode xmlSection = xmlSections[ii];
                        // The attribute value is trimmed, so " 1 " also counts as a match, while
                        // any other value or a missing attribute does not.
                        if (xmlSection.Attributes["TaiBangKe"] != null && xmlSection.Attributes["TaiBangKe"].Value.Trim() == "1")
                        {
                            tableIndex = i; break;
                        }
                    }
                }

            }
            return tableIndex;
        }
       
        /// <summary>
        /// Lấy dữ liệu từ file Bảng Kê Excel tạm
        /// </summary>
        /// <param name="sViewImport"></param>
        /// <param name="rowInfo"></param>
        /// <param name="DataLocationTemplateRowStart"></param>
        /// <returns></returns>
        public static List<HTKKCMCRowValue> GetDataFromExcelTmp(SheetView sViewImport, HTKKCMCRowInfo rowInfo, int DataLocationTemplateRowStart)
        {
            // Reads data rows downward from the template's data start row until column B shows the
            // text "aa". That marker row must be present, because there is no other stop
            // condition. On any exception the error is logged and null is returned instead of a
            // partial list, so callers must check for null.
            List<HTKKCMCRowValue> RowsValues;            
            try
            {
                RowsValues = new List<HTKKCMCRowValue>();
                string STTValue = "";
                var indexRow = DataLocationTemplateRowStart - 1;
                // The marker row itself is not added to the list, and if it is the first row read
                // the result is an empty list.
                while (STTValue != "aa")
                {
                    // Column index 1 is the second column (B). It is used only to find the end
                    // marker, and its text is not kept.
                    STTValue = sViewImport.Cells[indexRow, 1].Text;
                    if (STTValue != "aa")
                    {
                        HTKKCMCRowValue RowValue = new HTKKCMCRowValue();
                        for (int i = 0; i < rowInfo.Cells.Count; i++)
                        {
                            // Cells without a template column are skipped instead of stored as
                            // blanks. A RowValue entry's position therefore matches rowInfo.Cells
                            // only when every cell is mapped.
                            if (rowInfo.Cells[i].CellTemplate != null && rowInfo.Cells[i].CellTemplate.ColIndex >= 1)
                            {
                                // The value is converted by control type, for example dates or
                                // numbers, so the stored strings follow the same per-type rules as
                                // the form.
                                string value = ConvertHelpers.GetValueImportExcel(sViewImport, indexRow, rowInfo.Cells[i].CellTemplate.ColIndex - 1, rowInfo.Cells[i].Controltype);
                                RowValue.RowValue.Add(value);
                            }
                        }
                       
                        RowsValues.Add(RowValue);
                    }
                    indexRow++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            return RowsValues;
        }

        #region Load templates on view
        /// <summary>
        /// load templates on spreadsheet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public static void fpSpViewDisplayTemplate(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Fills the template onto the sheet in a fixed order. It first shows or hides the
            // adjustment column, then inserts copies of tables that share a name with a table
            // whose TableID is "1", then formats each table's header, data row and footer and adds
            // data rows, and finally fills the sheet-level static cells. Exceptions are logged and
            // swallowed.
            try
            {
                //Update for MA DIEU CHINH
                if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B"))
                {
                    //Update WorkBook of SheetView
                    if(sInfo.CoDieuChinhSoLieu >= 0)
                    {
                        // CoDieuChinhSoLieu is a 1-based column number. The column is shown only
                        // for declaration type "B" and hidden for every other type.
                        sView.Columns[sInfo.CoDieuChinhSoLieu - 1].Visible = true;
                    }
                }
                else
                {
                    //Update WorkBook of SheetView
                    if (sInfo.CoDieuChinhSoLieu >= 0)
                    {
                        sView.Columns[sInfo.CoDieuChinhSoLieu - 1].Visible = false;
                    }
                }

                // When TaiDuLieuRatLon is "1", both the table copies and the extra data rows are
                // skipped, and only formatting and static values are applied.
                if (sInfo.TaiDuLieuRatLon != "1")
                {
                    //Update For Table 1: TỔNG HỢP
                    for (int i = 0; i < sInfo.Tables.Count; i++)
                    {
                        if (sInfo.Tables[i] == null) continue;
                        if (sInfo.Tables[i].TableID == "1")
                        {
                            // One copy of table i is inserted for each other table with the same
                            // TableName. For example, two matching tables cause two insertions.
                            // This runs before the formatting loop below, so that loop uses the
                            // table Locations as they stand after the insertions.
                            for (int ii = 0; ii < sInfo.Tables.Count; ii++)
                                if (sInfo.Tables[i].TableID != sInfo.Tables[ii].TableID && sInfo.Tables[i].TableName == sInfo.Tables[ii].TableName) InsertTableInSpread(sView, i, sInfo);
                        }
                    }
                }                

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i] == null) continue;
                    // Header static cells are formatted and filled before the data rows are
                    // inserted, so their template positions are the ones written.
                    for (int ii = 0; ii < sInfo.Tables[i].Header.StaticCells.Count; ii++)
                    {
                        fpSpFormatCellTemplate(sView, sInfo.Tables[i].Header.StaticCells[ii]);
                    }
                    // The table's sequence-number cell is written directly from the model using
                    // its 1-based position.
                    if (sInfo.Tables[i].CellTableSTT != null) sView.Cells[sInfo.Tables[i].CellTableSTT.RowIndex - 1, sInfo.Tables[i].CellTableSTT.ColIndex - 1].Value = sInfo.Tables[i].CellTableSTT.Value;
                    if (sInfo.Tables[i].RowsInfo.Cells.Count >= 0)
                    {
                        for (int ii = 0; ii < sInfo.Tables[i].RowsInfo.Cells.Count; ii++)
                        {
                            fpSpFormatTableCell(sView, sInfo.Tables[i].Location.DataLocationTemplateRowStart, sInfo.Tables[i].RowsInfo.Cells[ii]);
                        }

                        //Hide Table Empty
                        if (sInfo.Tables[i].RowsValues.Count > 0)
                        {
                            // When the first row of values has RowDisplay "0", the template data
                            // row is hidden so that an empty table does not show a blank line.
                            if (sInfo.Tables[i].RowsValues[0].RowDisplay == "0")
                            {
                                sView.Rows[sInfo.Tables[i].Location.DataLocationTemplateRowStart - 1].Visible = false;
                            }
                        }
                    }

                    if (sInfo.TaiDuLieuLon == "1")
                    {
                        // For large data the garbage collector is run before and after the load to
                        // free memory between tables. The rows are then filled by
                        // ProcessingLargeDataOnSpread instead of being inserted one table at a
                        // time.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        ProcessingLargeDataOnSpread(sView, sInfo.SheetIndex, sInfo.Tables[i]);
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    else
                    {
                        // The template row holds the first value row, so Count - 1 rows are
                        // inserted after it. For example, 5 value rows need 4 inserted rows.
                        if (sInfo.TaiDuLieuRatLon != "1")
                        {
                            //Add rows for dataMark
                            if (sInfo.Tables[i].RowsValues.Count > 1) InsertTableRowsSpreadForm(sView, sInfo.Tables[i].Location.DataLocationTemplateRowStart, -1, sInfo.Tables[i].Location.DataLocationTemplateRowStart, -1, sInfo.Tables[i].RowsValues.Count - 1, -1, sInfo, false);                           
                        }

                    }
                    // Footer cells are formatted after the data rows are inserted, once every data
                    // row is on the sheet.
                    for (int ii = 0; ii < sInfo.Tables[i].Footer.StaticCells.Count; ii++)
                    {
                        fpSpFormatCellTemplate(sView, sInfo.Tables[i].Footer.StaticCells[ii]);
                    }
                }

                //static value
                for (int i = 0; i < sInfo.StaticCells.Count; i++)
                {
                    // Sheet-level static cells go last, once all table rows are in place.
                    fpSpFormatCellTemplate(sView, sInfo.StaticCells[i]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Follows the same order as fpSpViewDisplayTemplate, with these differences. Table copies
        /// are inserted inside the per-table loop, just before that table is formatted. The
        /// TaiDuLieuRatLon flag is not checked. The large-data flag is read from
        /// WinSettings.ToKhaiInfo.SheetInfos[sInfo.SheetIndex] instead of sInfo. No garbage
        /// collection is run around ProcessingLargeDataOnSpread.
        /// </summary>
        public static void fpSpViewDisplayTemplateNew(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            #region
            try
            {
                //Update for MA DIEU CHINH
                if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B"))
                {
                    //Update WorkBook of SheetView
                    if (sInfo.CoDieuChinhSoLieu >= 0)
                    {
                        sView.Columns[sInfo.CoDieuChinhSoLieu - 1].Visible = true;
                    }
                }
                else
                {
                    //Update WorkBook of SheetView
                    if (sInfo.CoDieuChinhSoLieu >= 0)
                    {
                        sView.Columns[sInfo.CoDieuChinhSoLieu - 1].Visible = false;
                    }
                }

                List<HTKKCMCTableInfo> lstBangKeTongHop;
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i] == null) continue;
               
                    if (sInfo.Tables[i] == null) continue;
                    if (sInfo.Tables[i].TableID == "1")
                    {
                        // The list is used only for its count: InsertTableInSpread is called once
                        // per matching table, and always for table i.
                        lstBangKeTongHop = sInfo.Tables.Where(x => x.TableID != sInfo.Tables[i].TableID && x.TableName == sInfo.Tables[i].TableName).ToList();
                        if (lstBangKeTongHop.Count > 0)
                        {
                            foreach (var item in lstBangKeTongHop)
                            {
                                InsertTableInSpread(sView, i, sInfo);
                            }
                        }
                      
                    }
                    for (int ii = 0; ii < sInfo.Tables[i].Header.StaticCells.Count; ii++)
                    {
                        fpSpFormatCellTemplate(sView, sInfo.Tables[i].Header.StaticCells[ii]);
                    }
                    if (sInfo.Tables[i].CellTableSTT != null) sView.Cells[sInfo.Tables[i].CellTableSTT.RowIndex - 1, sInfo.Tables[i].CellTableSTT.ColIndex - 1].Value = sInfo.Tables[i].CellTableSTT.Value;
                    if (sInfo.Tables[i].RowsInfo.Cells.Count >= 0)
                    {
                        for (int ii = 0; ii < sInfo.Tables[i].RowsInfo.Cells.Count; ii++)
                        {
                            fpSpFormatTableCell(sView, sInfo.Tables[i].Location.DataLocationTemplateRowStart, sInfo.Tables[i].RowsInfo.Cells[ii]);
                        }

                        //Hide Table Empty
                        if (sInfo.Tables[i].RowsValues.Count > 0)
                        {
                            if (sInfo.Tables[i].RowsValues[0].RowDisplay == "0")
                            {
                                sView.Rows[sInfo.Tables[i].Location.DataLocationTemplateRowStart - 1].Visible = false;
                            }
                        }
                    }

                    // Uses the global sheet settings for the large-data flag, so sInfo.SheetIndex
                    // must be a valid index into SheetInfos.
                    if (WinSettings.ToKhaiInfo.SheetInfos[sInfo.SheetIndex].TaiDuLieuLon == "1")
                    {

                        ProcessingLargeDataOnSpread(sView,sInfo.SheetIndex, sInfo.Tables[i]);
                        
                    }
                    else {
                        //Add rows for dataMark
                        if (sInfo.Tables[i].RowsValues.Count > 1) InsertTableRowsSpreadForm(sView, sInfo.Tables[i].Location.DataLocationTemplateRowStart, -1, sInfo.Tables[i].Location.DataLocationTemplateRowStart, -1, sInfo.Tables[i].RowsValues.Count - 1, -1, sInfo, false);
                    }
                    
                   
                    for (int ii = 0; ii < sInfo.Tables[i].Footer.StaticCells.Count; ii++)
                    {
                        fpSpFormatCellTemplate(sView, sInfo.Tables[i].Footer.StaticCells[ii]);
                    }
                }

                //static value
                for (int i = 0; i < sInfo.StaticCells.Count; i++)
                {
                    fpSpFormatCellTemplate(sView, sInfo.StaticCells[i]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            #endregion
        }
        /// <summary>
        /// load Report on spreadsheet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public static void fpSpViewDisplayReport(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Lays the model out on the report view: it inserts copies of tables that share a name
            // with a table whose TableID is "1", then adds data rows and writes each table's
            // report sequence number. It uses the report row positions and report cells instead of
            // the template ones. Unlike the template loaders it rethrows after logging, so callers
            // see the failure.
            try
            {
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // Tables are not checked for null here as they are in the template loaders, so
                    // every entry in sInfo.Tables must be non-null.
                    if (sInfo.Tables[i].TableID == "1")
                    {
                        for (int ii = 0; ii < sInfo.Tables.Count; ii++)
                            if (sInfo.Tables[i].TableID != sInfo.Tables[ii].TableID && sInfo.Tables[i].TableName == sInfo.Tables[ii].TableName) InsertTableInSpreadReport(sView, i, sInfo);
                    }
                }

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // The first value row sits in the report template row, so Count - 1 rows are
                    // inserted after it, measured from DataLocationReportRowStart.
                    if (sInfo.Tables[i].RowsValues.Count > 1) InsertTableRowsSpreadForm(sView, sInfo.Tables[i].Location.DataLocationReportRowStart, -1, sInfo.Tables[i].Location.DataLocationReportRowStart, -1, sInfo.Tables[i].RowsValues.Count - 1, -1, sInfo, false);                    
                    if (sInfo.Tables[i].CellTableReportSTT != null)
                    {
                        sView.Cells[sInfo.Tables[i].CellTableReportSTT.RowIndex - 1, sInfo.Tables[i].CellTableReportSTT.ColIndex - 1].Value = sInfo.Tables[i].CellTableReportSTT.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is rethrown, so a failed report load stops the caller instead of
                // leaving a half-built view unnoticed.
                throw ex;
            }
        }
        #endregion
    }
}
