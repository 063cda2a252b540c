/*
 * Loads large declaration data into the sheet models and spread sheets, and reads the XML lookup
 * files these steps use. reloadBc26AcPl310 rebuilds the first table of sheet 2 from the rows of
 * sheet 0. It keeps a six-part value per row key in sheet 0's dicVar, then redraws sheet 2 through
 * ProcessSheet. GetDataFromExcelLarge1 reads an imported spread into table RowsValues and shifts
 * model rows as it goes. ProcessingLargeDataOnSpread takes per-menu column settings from
 * GetMapTaiDuLieuLon before binding a table to a SheetView. The methods share WinSettings.MenuID
 * and WinSettings.ToKhaiInfo, and most catch and log their own exceptions, returning null or a
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using System.Xml.XPath;

using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        public static ProgressForm _form = null;
        /// <summary>
        /// Runs only when MenuID is "68" and sheet 2 is visible. Any exception is logged and ends
        /// the whole reload, including the rows not yet handled.
        /// </summary>
        public static void reloadBc26AcPl310(FpSpread winFpSpread)
        {
            try {
                if (WinSettings.MenuID == "68" && winFpSpread.Sheets[2].Visible) {
                    HTKKCMCSheetInfo sInfoBC26Ac = WinSettings.ToKhaiInfo.SheetInfos[2];
                    // Row count is read as RowsValues.Count - 1 before the Clear below, so the
                    // rendered rows are removed first; clearing first would pass -1.
                    RemoveDataRows(winFpSpread.Sheets[2],
                               sInfoBC26Ac.Tables[0].Location.DataLocationTemplateRowStart,
                                sInfoBC26Ac.Tables[0].RowsValues.Count - 1,
                                sInfoBC26Ac);
                    sInfoBC26Ac.Tables[0].RowsValues.Clear();
                    List<Dictionary<string, string>> listTKCu = new List<Dictionary<string, string>>();
                    List<string> arrVALUE;

                    // Data row i sits at spread row DataLocationTemplateRowStart + i - 1 and
                    // column ColIndex - 1, because both locations are stored 1-based. For example,
                    // start 10 and i = 0 read spread row 9.
                    for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++) {
                        HTKKCMCRowValue rowValue = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues[i];
                        HTKKCMCRowInfo rowInfo = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsInfo;
                        HTKKCMCRowInfo rowInfoBC26 = WinSettings.ToKhaiInfo.SheetInfos[2].Tables[0].RowsInfo;
                        arrVALUE = new List<string>();
                        string HtIn = "";
                        // The key joins the texts of row cells 0 to 3 with "~", giving four parts.
                        HtIn = winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[0].CellTemplate.ColIndex - 1].Text;
                        HtIn = HtIn + "~" + winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Text;
                        HtIn = HtIn + "~" + winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[2].CellTemplate.ColIndex - 1].Text;
                        HtIn = HtIn + "~" + winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[3].CellTemplate.ColIndex - 1].Text;
                        string arrVALUE_Mau01 = "";
                        // Starts as three parts: the texts of cells 21 and 22 and the Value of
                        // cell 23. Convert.ToString turns a null Value into an empty string.
                        arrVALUE_Mau01 = winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[21].CellTemplate.ColIndex - 1].Text;
                        arrVALUE_Mau01 = arrVALUE_Mau01 + "~" + winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[22].CellTemplate.ColIndex - 1].Text;
                        arrVALUE_Mau01 = arrVALUE_Mau01 + "~" + Convert.ToString(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[23].CellTemplate.ColIndex - 1].Value);

                        //Kiểm tra trùng ht,mace,mst trong dic
                        string[] valueDicArr = new string[6];
                        // After this block the string always has six parts: the current three,
                        // then either the stored parts 3 to 5 or the current three again. The old
                        // entry is removed so the Add below does not throw on a duplicate key. If
                        // the stored string has fewer than six parts, the indexing throws and the
                        // outer catch ends the reload.
                        if (WinSettings.ToKhaiInfo.SheetInfos[0].dicVar.ContainsKey(HtIn)) {
                            valueDicArr = WinSettings.ToKhaiInfo.SheetInfos[0].dicVar[HtIn].ToString().Split('~');
                            WinSettings.ToKhaiInfo.SheetInfos[0].dicVar.Remove(HtIn);
                            var arrValueHt01Mau = arrVALUE_Mau01.Split('~');
                            // A "#" in any of the stored first three parts keeps the stored last
                            // three, whatever the current cells hold.
                            if (valueDicArr[0] == "#" || valueDicArr[1] == "#" || valueDicArr[2] == "#") {
                                arrVALUE_Mau01 = arrVALUE_Mau01 + "~" + valueDicArr[3] + "~" + valueDicArr[4] + "~" + valueDicArr[5];
                            } else {
                                // With no "#", the stored tail is kept only when cells 21 and 22
                                // equal the stored parts 0 and 1. For example, current "6~0~X"
                                // against stored "5~0~X~7~1~Y" gives "6~0~X~6~0~X".
                                if (arrValueHt01Mau[0] != valueDicArr[0] || arrValueHt01Mau[1] != valueDicArr[1]) {
                                    arrVALUE_Mau01 = arrVALUE_Mau01 + "~" + arrVALUE_Mau01;
                                } else {
                                    arrVALUE_Mau01 = arrVALUE_Mau01 + "~" + valueDicArr[3] + "~" + valueDicArr[4] + "~" + valueDicArr[5];
                                }
                            }
                        } else {
                            arrVALUE_Mau01 = arrVALUE_Mau01 + "~" + arrVALUE_Mau01;
                        }
                        // The entry is written back even for rows not added to sheet 2 below, so
                        // dicVar holds one value per key of sheet 0.
                        WinSettings.ToKhaiInfo.SheetInfos[0].dicVar.Add(HtIn, arrVALUE_Mau01);
                        // Builds one value per cell of sheet 2's row info. Positions 0, 1, 12 and
                        // 16 copy key cells 0 to 3. Positions 18 and 24 take part 5 of the
                        // six-part string, 19 takes part 3 and 22 takes part 4. Every other
                        // position is empty.
                        for (int j = 0; j < rowInfoBC26.Cells.Count; j++) {
                            switch (j) {
                                case 0:
                                    arrVALUE.Add(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[0].CellTemplate.ColIndex - 1].Text);
                                    break;
                                case 1:
                                    arrVALUE.Add(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Text);
                                    break;
                                case 12:
                                    arrVALUE.Add(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[2].CellTemplate.ColIndex - 1].Text);
                                    break;
                                case 16:
                                    arrVALUE.Add(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[3].CellTemplate.ColIndex - 1].Text);
                                    break;
                                case 18:
                                    arrVALUE.Add(arrVALUE_Mau01.Split('~')[5]);
                                    break;
                                case 19:
                                    arrVALUE.Add(arrVALUE_Mau01.Split('~')[3]);
                                    break;
                                case 22:
                                    arrVALUE.Add(arrVALUE_Mau01.Split('~')[4]);
                                    break;
                                case 24:
                                    arrVALUE.Add(arrVALUE_Mau01.Split('~')[5]);
                                    break;
                                default:
                                    arrVALUE.Add("");
                                    break;
                            }
                        }

                        // A row is listed only when cell 21 or 22 parses (with "." as decimal
                        // separator) to a number above zero. Rows with both at zero or below still
                        // update dicVar.
                        if (ConvertHelpers.ToNumber(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[21].CellTemplate.ColIndex - 1].Value, ".") > 0
                            || ConvertHelpers.ToNumber(winFpSpread.Sheets[0].Cells[WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + i - 1, rowInfo.Cells[22].CellTemplate.ColIndex - 1].Value, ".") > 0)
                            sInfoBC26Ac.Tables[0].RowsValues.Add(new HTKKCMCRowValue() { RowValue = arrVALUE, RowDisplay = "1" });
                    }
                    // If no row qualified, one row of each cell's DefaultValue is added so the
                    // table keeps at least its template row.
                    if (sInfoBC26Ac.Tables[0].RowsValues.Count == 0) {
                        arrVALUE = new List<string>();
                        HTKKCMCRowInfo rowInfoBC26 = WinSettings.ToKhaiInfo.SheetInfos[2].Tables[0].RowsInfo;
                        for (int j = 0; j < rowInfoBC26.Cells.Count; j++) {
                            arrVALUE.Add(rowInfoBC26.Cells[j].DefaultValue);
                        }
                        sInfoBC26Ac.Tables[0].RowsValues.Add(new HTKKCMCRowValue() { RowValue = arrVALUE, RowDisplay = "1" });
                    }
                    

                    // Count - 1 is passed as the number of added rows, the same pair
                    // IncrementStaticCell takes in InsertTableRowsLargeDataNoSView. Static cells
                    // must move before ProcessSheet redraws sheet 2.
                    sInfoBC26Ac.IncrementStaticCell(sInfoBC26Ac.Tables[0].Location.DataLocationTemplateRowStart, sInfoBC26Ac.Tables[0].RowsValues.Count - 1);
                    ProcessSheet(2, winFpSpread, WinSettings.ToKhaiInfo.SheetInfos);
                    // Keeps the template's folder up to and including the last backslash, so
                    // "dir\a.xls" becomes "dir\Bangke_BC26_Mau_3_10.xls". With no backslash
                    // LastIndexOf gives -1, Substring(0, 0) is empty and the bare file name is
                    // used.
                    int lastIndex = WinSettings.ToKhaiInfo.InterfaceTemplateExcel.LastIndexOf('\\');
                    string filPath = WinSettings.ToKhaiInfo.InterfaceTemplateExcel.Substring(0, lastIndex + 1);
                    filPath += "Bangke_BC26_Mau_3_10.xls";
                    // Places the link text "Mẫu tải bảng kê" at row index 2, column B of sheet 2.
                    GeneralFunctions.InsertHyperLink(winFpSpread.Sheets[2], 2, HTKKFile.ColumnLettersToIndex("B"), "Mẫu tải bảng kê", filPath);
                }
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Passes nameFunction to WinDoWorkEvent.getItemsDm with a null second argument. On an
        /// exception it logs and returns null, so callers must handle a null list.
        /// </summary>
        public static List<HTKKDanhmuc.CatalogItem> GetDanhMucItem(string nameFunction, bool all = true)
        {
            List<HTKKDanhmuc.CatalogItem> result = new List<HTKKDanhmuc.CatalogItem>();
            try {
                return WinDoWorkEvent.getItemsDm(nameFunction, null);
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }


        /// <summary>
        /// Returns false only when MenuID is "37" and the value read from "M_65" on sheet 0 is
        /// above 0 and at most 50000. For example, 30000 gives false, while 0 or 60000 give true.
        /// Other menus and any exception also give true.
        /// </summary>
        public static bool CheckNghiaVuNTTNCN(FpSpread winFpSpread)
        {
            try {
                bool result = true;
                if (WinSettings.MenuID == "37") {
                    // Kiểm tra nếu tổng số thu nhập > 50.000 
                    string txtTongThuNhap = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "M_65"));
                    if (ConvertHelpers.ConvertToDouble(txtTongThuNhap) <= 50000 && ConvertHelpers.ConvertToDouble(txtTongThuNhap) > 0) {
                        result = false;
                    }
                }
                return result;
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return true;
            }
        }
        /// <summary>
        /// A null or empty map (no entry for the menu, or a load error) leaves the formula column
        /// list empty and falls back to the default border column.
        /// </summary>
        public static void ProcessingLargeDataOnSpread(SheetView sView, int sheetIndex, HTKKCMCTableInfo table)
        {
            Dictionary<string, string> dicCol = GetMapTaiDuLieuLon(sheetIndex);
            List<int> lstColFormula = new List<int>();
            if (dicCol != null && dicCol.Count > 0 && dicCol.ContainsKey("ColsFormula")) {
                string Cols = dicCol["ColsFormula"];
                if (!string.IsNullOrEmpty(Cols)) {
                    // "ColsFormula" holds comma-separated column letters; each is turned into an
                    // index by ColumnLettersToIndex, in the same order.
                    string[] arrCols = Cols.Split(',');
                    foreach (string col in arrCols) {
                        int iCol = HTKKFile.ColumnLettersToIndex(col);
                        lstColFormula.Add(iCol);
                    }
                }
            }
            int ColBoderRigh = -1;
            if (dicCol != null && dicCol.Count > 0 && dicCol.ContainsKey("ColBoderRight") && !string.IsNullOrEmpty(dicCol["ColBoderRight"]))
                ColBoderRigh = Convert.ToInt32(HTKKFile.ColumnLettersToIndex(dicCol["ColBoderRight"]));
            else
                ColBoderRigh = table.RowsInfo.Cells[table.RowsInfo.Cells.Count - 1].CellTemplate.ColIndex + 1;

            GeneralFunctions.BindDataToSviewFromTable(sView, table, lstColFormula, ColBoderRigh);
        }
        /// <summary>
        /// Loads MapTaiDuLieuLon.xml from the working directory with XmlResolver set to null, so
        /// external resources are not resolved. Returns null when no /Root/Map has an ID equal to
        /// MenuID, or on any exception. A Map without an ID attribute throws a null reference and
        /// is handled that way too. When the Map exists but no child matches sheetIndex, it returns
        /// an empty dictionary, not null.
        /// </summary>
        public static Dictionary<string, string> GetMapTaiDuLieuLon(int sheetIndex)
        {
            try {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load("MapTaiDuLieuLon.xml");
                var nodelist = xmlDocument.DocumentElement.SelectNodes("/Root/Map");
                XmlNode SheetNode = nodelist.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["ID"].Value == WinSettings.MenuID);
                if (SheetNode == null) {
                    return null;
                }

                foreach (XmlNode node in SheetNode.ChildNodes) {
                    // Missing attributes read as empty strings. A matching child without
                    // ColsFormula therefore sets that key to "", which the caller treats as no
                    // formula columns.
                    string shIndex = node.Attributes["SheetIndex"] == null ? "" : node.Attributes["SheetIndex"].Value.Trim();
                    string cols = node.Attributes["ColsFormula"] == null ? "" : node.Attributes["ColsFormula"].Value.Trim();
                    string colBoderRght = node.Attributes["ColBoderRight"] == null ? "" : node.Attributes["ColBoderRight"].Value.Trim();

                    // Each child whose SheetIndex equals sheetIndex sets both keys, so a later
                    // matching child overwrites an earlier one.
                    if (!string.IsNullOrEmpty(shIndex) && sheetIndex.ToString() == shIndex) {
                        if (!dic.ContainsKey("ColsFormula"))
                            dic.Add("ColsFormula", cols);
                        else
                            dic["ColsFormula"] = cols;
                        if (!dic.ContainsKey("ColBoderRight"))
                            dic.Add("ColBoderRight", colBoderRght);
                        else
                            dic["ColBoderRight"] = colBoderRght;
                    }
                }
                return dic;
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Moves only the sheet model, not a SheetView. Static cells from frRow shift by rowCount,
        /// and only tables whose template start row is strictly greater than frRow are incremented.
        /// A table starting exactly at frRow stays put. A zero rowCount returns at once.
        /// </summary>
        public static void InsertTableRowsLargeDataNoSView(int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount, HTKKCMCSheetInfo sSYNEVELInfo)
        {
            if (rowCount == 0) return;
            sSYNEVELInfo.IncrementStaticCell(frRow, rowCount);
            foreach (HTKKCMCTableInfo tbl in sSYNEVELInfo.Tables) {
                if (tbl.Location.DataLocationTemplateRowStart > frRow)
                    tbl.Increment(rowCount);
            }
        }
        public static Dictionary<string, string> GetDMDynamic(string fileName)
        {
            try {
                // The file sits under HTKKConfig.INTERFACE_INI, and a missing file gives null
                // rather than an empty dictionary.
                string file = HTKKConfig.INTERFACE_INI + "\\" + fileName;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(file)) return null;
                doc.Load(file);
                XmlNodeList items = doc.GetElementsByTagName("Item");
                // Maps each Item's Ma to its Ten. A repeated Ma makes Add throw, and an Item
                // without Ma or Ten throws on .Value; either way the whole result is null.
                foreach (XmlNode item in items) {
                    var ma = item.Attributes["Ma"].Value;
                    var ten = item.Attributes["Ten"].Value;
                    dic.Add(ma, ten);
                }
                return dic;
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        public static Dictionary<string, string> GetDMDynamicByParent(string parentCode, string fileName)
        {
            try {
                string file = HTKKConfig.INTERFACE_INI + "\\" + fileName;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // An empty parentCode returns an empty dictionary before the file is checked, so
                // it is empty, not null, even when the file is missing.
                if (string.IsNullOrEmpty(parentCode)) return dic;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(file)) return null;
                doc.Load(file);
                XmlNodeList items = doc.GetElementsByTagName("Item");
                // Every Item must carry MaCha, even those under other parents, or .Value throws
                // and the method returns null. Only items whose MaCha equals parentCode are added.
                foreach (XmlNode item in items) {
                    var manode = item.Attributes["MaCha"].Value;
                    if (manode == parentCode) {
                        var ma = item.Attributes["Ma"].Value;
                        var ten = item.Attributes["Ten"].Value;
                        dic.Add(ma, ten);
                    }
                }
                return dic;
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Reads the active sheet of the imported spread into sInfo's tables and returns the same
        /// sInfo. Non-numeric numeric cells are reported through status as a comma-separated list
        /// of addresses. Errors in one cell, one row or the whole loop are logged and reading goes
        /// on at the next level out.
        /// </summary>
        public static HTKKCMCSheetInfo GetDataFromExcelLarge1(FpSpread BangKeWinFpSpread, HTKKCMCSheetInfo sInfo, ref string status)
        {
            try {
                // Texts in the first mapped column that mark the start of the next table: "II" for
                // MenuID "P2", and also "Thông tin cá nhân nước ngoài" for "X6".
                List<string> listCheckColStt = new List<string>();
                if (WinSettings.MenuID == "P2")
                    listCheckColStt.Add("II");
                if (WinSettings.MenuID == "X6") {
                    listCheckColStt.Add("II");
                    listCheckColStt.Add("Thông tin cá nhân nước ngoài");
                }
                int iRWHT = 0;
                // DataLocationTaiBangKeRowStart is 1-based, hence the loop starts at iRow - 1. A
                // negative setting is treated as 0.
                int iRow = sInfo.Tables[iRWHT].Location.DataLocationTaiBangKeRowStart >= 0 ? sInfo.Tables[iRWHT].Location.DataLocationTaiBangKeRowStart : 0;
                // i is a 0-based sheet row. It may also jump forward inside the loop when a marker
                // row moves reading to the next table.
                for (int i = iRow - 1; i <= BangKeWinFpSpread.Sheets[BangKeWinFpSpread.ActiveSheetIndex].NonEmptyRowCount - 1; i++) {
                    try {
                        #region header
                        HTKKCMCRowValue row = new HTKKCMCRowValue();
                        HTKKCMCTableInfo table;
                        HTKKCMCRowInfo rowInfo;
                        bool reloadHTRow;

                        // Repeats the cell pass when a marker row switches tables. The switch
                        // happens at j == 0, so row.RowValue is still empty when the new row i is
                        // read against the next table's cells.
                        do {
                            reloadHTRow = false;
                            table = sInfo.Tables[iRWHT];
                            rowInfo = table.RowsInfo;
                            for (int j = 0; j < rowInfo.Cells.Count; ++j) {
                                try {
                                    if (rowInfo.Cells[j].CellBangKe != null) {
                                        if (rowInfo.Cells[j].CellBangKe.ColIndex > 0) {
                                            var cell = BangKeWinFpSpread.ActiveSheet.Cells[i, rowInfo.Cells[j].CellBangKe.ColIndex - 1];
                                            // Controltype "14" is a date. Text containing "/" is
                                            // kept as typed; otherwise a numeric Value above zero
                                            // is read as an OLE Automation date and formatted
                                            // dd/MM/yyyy. Slashes are then stripped, so dd/MM/yyyy
                                            // is stored as ddMMyyyy.
                                            if (rowInfo.Cells[j].Controltype == "14") {
                                                string val = "";
                                                if (!HTKKFormater.isNullString(cell.Text.Trim())) {
                                                    if (cell.Text.IndexOf("/") > -1)
                                                        val = cell.Text.Trim();
                                                    else {
                                                        if (ConvertHelpers.ConvertToDouble(cell.Value) > 0) {
                                                            val = DateTime.FromOADate(Convert.ToDouble(cell.Value, System.Globalization.CultureInfo.InvariantCulture)).ToString("dd/MM/yyyy");
                                                        }
                                                    }
                                                }
                                                row.RowValue.Add(GeneralFunctions.RemoveSpecialCharactersUnicode(val.Replace("/", "")));
                                            } else if (rowInfo.Cells[j].Controltype == "16") {
                                                if (cell.Value != null) {

                                                    // A non-numeric value appends the column letters,
                                                    // then i + 1 and a comma, to status. It stores "0",
                                                    // and continue moves on to the next cell. A null
                                                    // value also stores "0".
                                                    if (!GeneralFunctions.IsNumeric(cell.Value.ToString())) {
                                                        status = status + HTKKFile.ColumnIndexToLetters(rowInfo.Cells[j].CellBangKe.ColIndex) + (i + 1) + ",";
                                                        row.RowValue.Add("0");
                                                        continue;
                                                    }
                                                    row.RowValue.Add(GeneralFunctions.RemoveSpecialCharactersUnicode(cell.Value.ToString()));
                                                } else
                                                    row.RowValue.Add("0");
                                            } else if (rowInfo.Cells[j].Controltype == "2") {
                                                // Controltype "2" stores "1" only for the text "x"
                                                // in either case, and "0" otherwise.
                                                if (!string.IsNullOrEmpty(cell.Text.Trim()) && cell.Text.Trim().ToLower() == "x")
                                                    row.RowValue.Add("1");
                                                else
                                                    row.RowValue.Add("0");
                                            } else {
                                                if (j == 0 && listCheckColStt.Count > 0 && listCheckColStt.Contains(cell.Text.Trim())) {
                                                    if (WinSettings.MenuID == "X6" && iRWHT == 0) {
                                                        // For X6 the first switch skips five rows and every
                                                        // later switch skips one, so i lands on the next
                                                        // table's first data row.
                                                        i += 5;
                                                    } else
                                                        ++i;
                                                    ++iRWHT;
                                                    reloadHTRow = true;
                                                    break;
                                                } else {
                                                    row.RowValue.Add(GeneralFunctions.RemoveSpecialCharactersUnicode(cell.Text.Trim()));
                                                }
                                            }
                                        } else {
                                            // Cells with no import column (ColIndex 0 or less, or
                                            // no CellBangKe below) get "0" for type "16" and ""
                                            // otherwise, keeping one value per cell.
                                            row.RowValue.Add(rowInfo.Cells[j].Controltype == "16" ? "0" : "");
                                        }
                                    } else {
                                        row.RowValue.Add(rowInfo.Cells[j].Controltype == "16" ? "0" : "");
                                    }
                                } catch (Exception ex) {
                                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                                    // After a cell error, a default is added only if this cell has
                                    // not already added a value, so value positions stay aligned
                                    // with the cells.
                                    if (row.RowValue.Count == j)
                                        row.RowValue.Add(rowInfo.Cells[j].Controltype == "16" ? "0" : "");
                                }
                            }
                        } while (reloadHTRow);
                        // A kept row's first entry fills the template row. Each later row inserts
                        // one model row at the table's start so later tables and static cells move
                        // down.
                        if (GeneralFunctions.HaveToValidateRow(rowInfo, row.RowValue.ToArray())) {
                            table.RowsValues.Add(row);
                            var nRow = table.Location.DataLocationTemplateRowStart;
                            if (table.RowsValues.Count > 1)
                                GeneralFunctions.InsertTableRowNoSView(nRow, 1, sInfo);
                        }
                        #endregion
                    } catch (Exception ex) {
                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    }
                }
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // Drops the trailing comma left by the last address; an empty status stays empty.
            status = status.Length < 1 ? "" : status.Substring(0, status.Length - 1);
            return sInfo;
        }
    }
}
