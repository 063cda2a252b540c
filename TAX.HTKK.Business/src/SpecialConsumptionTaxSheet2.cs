/*
 * Runs sheet 0 of a FarPoint spreadsheet that holds a table of goods rows for a special
 * consumption tax form. Goods and service catalogs are loaded from XML or serialized catalog files
 * into dictionaries kept on the instance. When a goods cell changes, the code, unit, rate and
 * budget sub-item columns of that row are filled from the matching catalog entry. Validation marks
 * bad cells pink and colours the sheet tab. A goods loader must fill dicDMThueDB before
 * UpdateComboboxOnChange or FinishImportXML run, or every lookup misses. ColumnLettersToIndex
 * results, iRow, iCol and DataLocationTemplateRowStart are treated as 1-based and reduced by 1
 * before indexing Cells.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Text.RegularExpressions;
using FarPoint.Win.Spread.Model;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using HTKKDanhmuc;
using HTKKSerializer;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The catalog caches below live as long as the instance and are replaced only while empty, so
    /// a catalog that has loaded stays in use until a new instance is created.
    /// </summary>
    public class SpecialConsumptionTaxSheet2
    {
        /// <summary>
        /// Zero-based column positions for direct Cells access. If ColumnLettersToIndex("G")
        /// returns 7, idxCol_G is 6.
        /// </summary>
        private int idxCol_F { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_N { get { return HTKKFile.ColumnLettersToIndex("N") - 1; } }
        private int idxCol_O { get { return HTKKFile.ColumnLettersToIndex("O") - 1; } }
        /// <summary>
        /// Installs the goods comboboxes on sheet 0 through UpdateDanhMucXang. Failures are logged
        /// and then passed on to the caller.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                UpdateDanhMucXang(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrowing with "throw ex" starts the exception's stack trace again at this
                // method, so the logged exception is the one that still shows where the error
                // began.
                throw ex;
            }
        }

        /// <summary>
        /// Has an empty body, so calling it leaves the sheet unchanged.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            
        }
        /// <summary>
        /// Handles a committed change at the 1-based (iRow, iCol). It first updates the goods
        /// columns, then copies three column pairs in that row, and for column G it also rechecks
        /// the chosen entry.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                // This runs first so that the G-dependent columns are filled or cleared before the
                // copies and the dash check below read the row. It does nothing for columns other
                // than G or for rows above the table.
                UpdateComboboxOnChange(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                int col2 = HTKKFile.ColumnLettersToIndex("G");

                int cs1 = HTKKFile.ColumnLettersToIndex("AB");
                int cs2 = HTKKFile.ColumnLettersToIndex("AH");
                int cs3 = HTKKFile.ColumnLettersToIndex("AN");
                int cs4 = HTKKFile.ColumnLettersToIndex("AP");
                int cs5 = HTKKFile.ColumnLettersToIndex("AU");
                int cs6 = HTKKFile.ColumnLettersToIndex("BE");
                int cs7 = HTKKFile.ColumnLettersToIndex("BF");
                int cs8 = HTKKFile.ColumnLettersToIndex("BG");
                int cs9 = HTKKFile.ColumnLettersToIndex("AK");

                // These copies run for every changed cell, whatever the column and even outside
                // the table: BE goes to AK, BF to AP and BG to AU, in the same row.
                winFpSpread.Sheets[0].Cells[(int)iRow - 1, cs9 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, cs6 - 1].Value;
                winFpSpread.Sheets[0].Cells[(int)iRow - 1, cs4 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, cs7 - 1].Value;
                winFpSpread.Sheets[0].Cells[(int)iRow - 1, cs5 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, cs8 - 1].Value;
                int result = 0;
                // Only a change in column G rechecks the goods text. Changes in other columns
                // leave the tab colour as it was.
                if (iCol == col2)
                {
                    string Message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                    string node_value = sView.Cells[(int)iRow - 1, col2 - 1].Text.Trim();
                    // Text that begins with three dashes is treated as an invalid choice and gets
                    // the E_34 message.
                    if (node_value.StartsWith("-----") || node_value.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col2 - 1, Message, 0);
                        result = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col2 - 1, false);
                    // The tab colour here depends on this one cell alone, so it can replace a
                    // colour that Validate_0 set from other rows.
                    if (result == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validate_0 logs and rethrows its own exceptions, so a failure there is logged a second
        /// time here before it reaches the caller.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // isValid is never set to false, so this always returns true, and the outcome
                // shows only as pink cells and the tab colour set by Validate_0.
                bool isValid = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the header tax code and then each goods row. Problems are marked by painting
        /// cells pink with a message, and result then sets the tab colour. Any exception is logged
        /// and rethrown.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region khai báo

                int[] cell11cMa = GeneralFunctions.ArrayCellId("M_45");
                // XPath-style key used to find the header cell ct10 among the sheet's static
                // cells.
                string pathCt10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10";


                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                int result = 0;
                string Message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string Message5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string Message6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string Message7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string Message9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string Message24 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));

                #endregion
                #region Valid CT11
                // Find returns null when no static cell has this path. The next line then throws,
                // and that exception ends the validation through the catch.
                HTKKCMCCellInfo cellInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10));
                string node_value = sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Text.Trim();
                // A 5-character value is checked by CheckMaSoThue5So and any other non-empty
                // length by CheckMaSoThue. For example, "12345" takes the second branch and
                // "0101234567" takes the first.
                if (!string.IsNullOrEmpty(node_value) && node_value.Length != 5 && !ValidateBase.CheckMaSoThue(node_value))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, Message, 0);
                    result = 2;
                }
                else if (!string.IsNullOrEmpty(node_value) && node_value.Length == 5 && !ValidateBase.CheckMaSoThue5So(node_value))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, Message, 0);
                    result = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, false);
                HTKKCMCTableInfo tbInfo = shInfo.Tables[0];
                // Zero-based sheet row of the first data row. Row i of the table sits at startRow
                // + i.
                int startRow = tbInfo.Location.DataLocationTemplateRowStart - 1;
                // Indexes 3 and 5 are written, so the row template needs at least six cells. With
                // fewer, the assignments throw.
                string[] values = new string[tbInfo.RowsInfo.Cells.Count];
                // The number of rows comes from the model's RowsValues, but the values checked are
                // read from the sheet cells.
                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    values[3] = ConvertHelpers.ConvertToString(sView.Cells[startRow + i, idxCol_G].Value);
                    values[5] = ConvertHelpers.ConvertToString(sView.Cells[startRow + i, idxCol_N].Value);
                    double o = Convert.ToDouble(sView.Cells[startRow + i, idxCol_O].Value);
                    // Clearing G first lets the checks below decide this row's mark from scratch.
                    // A row that passes all of them ends up unmarked.
                    HTKKFile.RemoveValidate(sView, startRow + i, idxCol_G, false);
                    if (string.IsNullOrEmpty(values[3]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, idxCol_G, Message24, 0);
                        result = 2;
                    }
                    // The duplicate key joins the goods text (G) and the unit (N). For example,
                    // "Item A (65 %)" with "litre" gives "Item A (65 %)litre".
                    string GoodsKey = values[3] + values[5];
                    // The model rows are compared by fields 3 and 5. The current row normally
                    // matches itself, so a count above 1 means another row has the same goods and
                    // unit.
                    if (tbInfo.RowsValues.Count(row => row.RowValue[3] + row.RowValue[5] == GoodsKey) > 1)
                    {
                        XMLMessage xml = new XMLMessage("../Project/Message.xml");
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, idxCol_G, xml.GetMessage("0261"), 0);
                        result = 2;
                    }
                    //valid ma hh
                    string Message14 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                    string node_value14 = sView.Cells[startRow + i, idxCol_G].Text.Trim();
                    // The same dash-prefix test as in CellChange_0, applied here to every row.
                    if (node_value14.StartsWith("-----") || node_value14.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, idxCol_G, Message14, 0);
                        result = 2;
                    }
                }
                #endregion

                // Pink when any check failed. Nothing in this method sets result to 1.
                if (result == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (result == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the goods catalog from an XML file. It returns code mapped to display text, and
        /// it also stores display text mapped to all the record's fields, which the cell handlers
        /// use. Errors are logged and give null.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string xmlPath = pathFile;
                // The cached map is returned whatever pathFile is, once it holds at least one
                // entry. An empty result is not treated as cached, so the file is read again on
                // the next call.
                if (this.dicDMThueDBTmp.Count > 0)
                    return this.dicDMThueDBTmp;

                Dictionary<string, string[]> dm_ChiTiet = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // A missing file gives null and caches nothing.
                if (!File.Exists(xmlPath))
                    return null;
                xmlDoc.Load(xmlPath);
                XmlNodeList cells_node = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode cell_node in cells_node)
                {
                    string str_cell = cell_node.Attributes["Value"].Value;
                    // Each Value attribute holds "###"-separated fields. For example,
                    // "7###1010###Item A###litre###65###0###1" splits into seven parts: the code
                    // at 1, the name at 2, the unit at 3 and the rate at 4.
                    string[] arr_cell = Regex.Split(str_cell, "###");
                    if(arr_cell.Length > 2)
                    {
                        // Only goods codes (starting with "1") whose last field is "1" are kept.
                        if (arr_cell[1].StartsWith("1") && arr_cell[arr_cell.Length - 1] == "1")
                        {
                            string key1 = arr_cell[1];
                            string key2 = arr_cell[2].Trim();
                            // A record with only three or four parts throws here, and the catch
                            // then returns null for the whole catalog.
                            string thueSuat = arr_cell[4].Trim();
                            if (!string.IsNullOrEmpty(thueSuat))
                            {
                                // The rate is added to the display text, so the example above is
                                // shown as "Item A (65 %)". This is the text that the G cell later
                                // holds and that the cell handlers look up.
                                key2 = key2 + " (" + thueSuat + " %)";
                            }
                            // When a code or display text repeats, the first record wins.
                            if (!dm.ContainsKey(key1))
                                dm.Add(key1, key2);
                            if (!dm_ChiTiet.ContainsKey(key2))
                                dm_ChiTiet.Add(key2, arr_cell);
                        }
                    }
                }
                // dicDMThueDB feeds UpdateComboboxOnChange and FinishImportXML. dicDMThueDBTmp is
                // both the returned map and the cache flag.
                this.dicDMThueDB = dm_ChiTiet;
                this.dicDMThueDBTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the sheet handlers, failures here are not rethrown. Callers get null.
                return null;
            }
        }
        /// <summary>
        /// Merges the goods catalogs from several sources. Each PathDm is read either as a
        /// serialized catalog with its config (dmNew) or as an XML file in the same "###" format.
        /// When entries repeat across sources, the earlier source wins.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (this.dicDMThueDBTmp.Count > 0)
                    return this.dicDMThueDBTmp;

                Dictionary<string, string[]> dm_ChiTiet = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                Serializer s = new Serializer();
                // The cache check above comes first, so a filled cache is returned even when
                // pathDms is null or empty.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew)
                    {
                        // A new-format entry without both a catalog path and a fallback config
                        // path is skipped.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                            continue;
                        #region new

                        // The saved config file is preferred. When it does not exist, the default
                        // config at pathSaveInt is read instead.
                        string file = pathDm.pathSaveDataFile;
                        if (!File.Exists(file))
                            file = pathDm.pathSaveInt;
                        string txtCf = File.ReadAllText(file);
                        dmconfig dmcf = s.Deserialize<dmconfig>(txtCf);
                        txtCf = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm_ = s.Deserialize<danhmuc>(txtCf);
                        // A catalog with no items, or a config with no entries, adds nothing from
                        // this source.
                        if (dm_ != null && dm_.items.Count > 0 && dmcf != null && dmcf.dmcfs.Count > 0)
                        {
                            List<CatalogItem> dms = dm_.items;
                            CatalogConfigEntry df = null;
                            // The first config entry whose type equals the catalog's type is used.
                            foreach (CatalogConfigEntry d in dmcf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(d.type) && d.type.Equals(dm_.type))
                                {
                                    df = d;
                                    break;
                                }
                            }
                            // When no config entry fits, the whole call returns null. Entries
                            // gathered from earlier sources are dropped and nothing is cached.
                            if (df == null || df.cells == null || df.cells.Count == 0)
                                return null;
                            for (int i = 0; i < dms.Count; i++)
                            {
                                CatalogItem it = dms[i];
                                // With no active list, an item is kept when its check text parses
                                // as true and its code starts with "1". Convert.ToBoolean accepts
                                // only "True"/"False" in any case and throws on other text, which
                                // makes the call return null.
                                if (HTKKFormater.isNullString(df.active))
                                {
                                    if (!HTKKFormater.isNullString(it.check) && Convert.ToBoolean(it.check))
                                    {
                                        if (it.ma.StartsWith("1"))
                                        {
                                            // The array copies the field positions of the XML
                                            // records (id, code, name, unit, rate, then a trailing
                                            // "1"), so both formats are read the same way later.
                                            string[] arr_cell = new string[] { it.id, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                                            string key1 = arr_cell[1];
                                            string key2 = arr_cell[2];
                                            if (!string.IsNullOrEmpty(it.thuesuat))
                                            {
                                                key2 = key2 + " (" + it.thuesuat + " %)";
                                            }
                                            if (!dm.ContainsKey(key1))
                                                dm.Add(key1, key2);
                                            if (!dm_ChiTiet.ContainsKey(key2))
                                                dm_ChiTiet.Add(key2, arr_cell);
                                        }
                                    }
                                }
                                else
                                {
                                    // An item is kept only if its id appears between tildes in the
                                    // active list. With active "~5~12~", id "12" matches, but id
                                    // "1" does not, because "~1~" is not found.
                                    if (df.active.IndexOf("~" + it.id + "~") > -1)
                                    {
                                        // In this branch check must be exactly the lowercase text
                                        // "true".
                                        if (it.ma.StartsWith("1") && "true".Equals(it.check))
                                        {
                                            string[] arr_cell = new string[] { it.id, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                                            string key1 = arr_cell[1];
                                            string key2 = arr_cell[2];
                                            if (!string.IsNullOrEmpty(it.thuesuat))
                                            {
                                                key2 = key2 + " (" + it.thuesuat + " %)";
                                            }
                                            // Both dictionaries are passed by reference, together
                                            // with macha and the full item list, before the item
                                            // itself is added. In the goods version this is done
                                            // only when an active list is set.
                                            GeneralFunctions.GetParentDanhMuc(ref dm, ref dm_ChiTiet, it.macha, dm_.items);
                                            if (!dm.ContainsKey(key1))
                                                dm.Add(key1, key2);
                                            if (!dm_ChiTiet.ContainsKey(key2))
                                                dm_ChiTiet.Add(key2, arr_cell);
                                        }
                                    }
                                }                                    
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // The old saved file is preferred, with pathSaveIntOld as the fallback.
                        // The fallback is loaded without checking that it exists, so a missing
                        // file throws and the call returns null.
                        string file = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(file))
                            file = pathDm.pathSaveIntOld;
                        #region old
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(file);
                        XmlNodeList cells_node = xmlDoc.GetElementsByTagName("Cell");

                        foreach (XmlNode cell_node in cells_node)
                        {
                            string str_cell = cell_node.Attributes["Value"].Value;
                            string[] arr_cell = Regex.Split(str_cell, "###");
                            if (arr_cell.Length > 2)
                            {
                                if (arr_cell[1].StartsWith("1") && arr_cell[arr_cell.Length - 1] == "1")
                                {
                                    string key1 = arr_cell[1];
                                    string key2 = arr_cell[2].Trim();
                                    string thueSuat = arr_cell[4].Trim();
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        key2 = key2 + " (" + thueSuat + " %)";
                                    }
                                    if (!dm.ContainsKey(key1))
                                        dm.Add(key1, key2);
                                    if (!dm_ChiTiet.ContainsKey(key2))
                                        dm_ChiTiet.Add(key2, arr_cell);
                                }
                            }
                        }
                        #endregion
                    }
                }
                // The merged maps replace the cached ones only after every source has been read.
                this.dicDMThueDB = dm_ChiTiet;
                this.dicDMThueDBTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Works like GetDMThueTieuThuDB, but keeps service codes starting with "2" and shows the
        /// plain name with no rate suffix. It has its own cache.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string xmlPath = pathFile;
                if (this.dicDichVuThueDBTmp.Count > 0)
                    return this.dicDichVuThueDBTmp;

                Dictionary<string, string[]> dm_ChiTiet = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                if (!File.Exists(xmlPath))
                    return null;
                xmlDoc.Load(xmlPath);
                XmlNodeList cells_node = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode cell_node in cells_node)
                {
                    string str_cell = cell_node.Attributes["Value"].Value;
                    string[] arr_cell = Regex.Split(str_cell, "###");
                    if (arr_cell.Length > 2)
                    {
                        // Service records must start with "2" and end with a "1" field. Fields 3
                        // and 4 are not read, so a three-part record is accepted.
                        if (arr_cell[1].StartsWith("2") && arr_cell[arr_cell.Length - 1] == "1")
                        {
                            string key1 = arr_cell[1];
                            string key2 = arr_cell[2].Trim();
                            if (!dm.ContainsKey(key1))
                                dm.Add(key1, key2);
                            if (!dm_ChiTiet.ContainsKey(key2))
                                dm_ChiTiet.Add(key2, arr_cell);
                        }
                    }
                }
                this.dicDichVuThueDB = dm_ChiTiet;
                this.dicDichVuThueDBTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Works like GetDMThueTieuThuDBNew for service codes starting with "2", with plain names
        /// and a separate cache.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (this.dicDichVuThueDBTmp.Count > 0)
                    return this.dicDichVuThueDBTmp;

                Dictionary<string, string[]> dm_ChiTiet = new Dictionary<string, string[]>();
                Dictionary<string, string> dm = new Dictionary<string, string>();
                Serializer s = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                            continue;
                        #region new

                        string file = pathDm.pathSaveDataFile;
                        if (!File.Exists(file))
                            file = pathDm.pathSaveInt;
                        string txtCf = File.ReadAllText(file);
                        dmconfig dmcf = s.Deserialize<dmconfig>(txtCf);
                        txtCf = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm_ = s.Deserialize<danhmuc>(txtCf);
                        if (dm_ != null && dm_.items.Count > 0 && dmcf != null && dmcf.dmcfs.Count > 0)
                        {
                            List<CatalogItem> dms = dm_.items;
                            CatalogConfigEntry df = null;
                            foreach (CatalogConfigEntry d in dmcf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(d.type) && d.type.Equals(dm_.type))
                                {
                                    df = d;
                                    break;
                                }
                            }
                            if (df == null || df.cells == null || df.cells.Count == 0)
                                return null;
                            for (int i = 0; i < dms.Count; i++)
                            {
                                CatalogItem it = dms[i];
                                if (HTKKFormater.isNullString(df.active))
                                {
                                    if (!HTKKFormater.isNullString(it.check) && Convert.ToBoolean(it.check))
                                    {
                                        if (it.ma.StartsWith("2"))
                                        {
                                            string[] arr_cell = new string[] { it.id, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                                            string key1 = arr_cell[1];
                                            string key2 = arr_cell[2];
                                            // Unlike the goods version, GetParentDanhMuc is called
                                            // here whether or not an active list is set.
                                            GeneralFunctions.GetParentDanhMuc(ref dm, ref dm_ChiTiet, it.macha, dm_.items);
                                            if (!dm.ContainsKey(key1))
                                                dm.Add(key1, key2);
                                            if (!dm_ChiTiet.ContainsKey(key2))
                                                dm_ChiTiet.Add(key2, arr_cell);
                                        }
                                    }
                                }
                                else
                                {
                                    if (df.active.IndexOf("~" + it.id + "~") > -1)
                                    {
                                        if (it.ma.StartsWith("2") && "true".Equals(it.check))
                                        {
                                            string[] arr_cell = new string[] { it.id, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                                            string key1 = arr_cell[1];
                                            string key2 = arr_cell[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dm, ref dm_ChiTiet, it.macha, dm_.items);
                                            if (!dm.ContainsKey(key1))
                                                dm.Add(key1, key2);
                                            if (!dm_ChiTiet.ContainsKey(key2))
                                                dm_ChiTiet.Add(key2, arr_cell);
                                        }
                                    }
                                }                                 
                                
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        string file = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(file))
                            file = pathDm.pathSaveIntOld;
                        #region old
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(file);
                        XmlNodeList cells_node = xmlDoc.GetElementsByTagName("Cell");

                        foreach (XmlNode cell_node in cells_node)
                        {
                            string str_cell = cell_node.Attributes["Value"].Value;
                            string[] arr_cell = Regex.Split(str_cell, "###");
                            if (arr_cell.Length > 2)
                            {
                                if (arr_cell[1].StartsWith("2") && arr_cell[arr_cell.Length - 1] == "1")
                                {
                                    string key1 = arr_cell[1];
                                    string key2 = arr_cell[2].Trim();
                                    if (!dm.ContainsKey(key1))
                                        dm.Add(key1, key2);
                                    if (!dm_ChiTiet.ContainsKey(key2))
                                        dm_ChiTiet.Add(key2, arr_cell);
                                }
                            }
                        }
                        #endregion
                    }
                }
                this.dicDichVuThueDB = dm_ChiTiet;
                this.dicDichVuThueDBTmp = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads a list of units from the "value" attributes of the Item elements. Keys are numbers
        /// assigned in document order, starting at "1". It is cached once non-empty.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (this.dicDMDonVi.Count > 0)
                    return this.dicDMDonVi;
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                // There is no existence check, so a missing or malformed file ends in the catch
                // and returns null.
                xmlDoc.Load(pathFile);

                XmlNodeList item_cf = xmlDoc.GetElementsByTagName("Item");

                int i = 0;
                foreach (XmlNode tieumuc in item_cf)
                {
                    // An Item without a "value" attribute throws here, and the whole list becomes
                    // null.
                    string value = tieumuc.Attributes["value"].Value;
                    i = i + 1;
                    dm.Add(i.ToString(), value);
                }
                this.dicDMDonVi = dm;
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// After an XML import, fills the budget sub-item column BD of each goods row from the
        /// catalog code that matches the row's G text. It depends on dicDMThueDB having been loaded
        /// first, and errors are only logged.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // 1-based index of BD, so the cell write below subtracts 1.
                int col11cMa = HTKKFile.ColumnLettersToIndex("BD");
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tbInfo = shInfo.Tables[0];
                int startRow = tbInfo.Location.DataLocationTemplateRowStart - 1;

                string[] values = new string[tbInfo.RowsInfo.Cells.Count];
                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    
                    // them cot tieu muc
                    string ma11 = sView.Cells[startRow + i, (idxCol_G)].Text;
                    // A goods text that is not in dicDMThueDB is skipped, and the remaining rows
                    // still get their budget sub-item.
                    string[] val_11;
                    if (ma11 == null || !this.dicDMThueDB.TryGetValue(ma11, out val_11))
                        continue;
                    // The sub-item is derived from the catalog code (field 1), not from the
                    // display text, with "TTDB" as the second argument.
                    string MaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(val_11[1], "TTDB");
                    sView.Cells[startRow + i, col11cMa - 1].Value = MaTieuMuc;

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so an import still completes when this
                // step fails part way.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// The try block is empty, so this method does nothing.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the G combobox of every row in every table so that it offers only the entries
        /// GetDanhMucXang keeps. When none are found, the existing comboboxes are left untouched.
        /// </summary>
        public void UpdateDanhMucXang(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            List<HTKKCMCTableInfo> tbInfos = ToKhaiInfo.SheetInfos[0].Tables;
            #region Ngan
            Dictionary<string, string> dicNgan = GetDanhMucXang(sView, ToKhaiInfo);
            if (dicNgan.Count > 0)
            {
                foreach (HTKKCMCTableInfo tbInfo in tbInfos)
                {
                    // Unlike the direct Cells accesses elsewhere, the row and col2 are passed here
                    // without subtracting 1.
                    int startRow = tbInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                    {
                        GeneralFunctions.InsertCombobox(sView, startRow + i, col2, dicNgan, false);
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Collects combobox entries from column G of every row in every table. It keeps only the
        /// keys 10501 to 10506, and the first value seen for each key wins. For example, rows
        /// offering {10501, 10601} and {10501, 10502} give {10501, 10502}.
        /// </summary>
        public Dictionary<string, string> GetDanhMucXang(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            List<HTKKCMCTableInfo> tbInfos = ToKhaiInfo.SheetInfos[0].Tables;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (HTKKCMCTableInfo tbInfo in tbInfos)
            {
                int startRow = tbInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    Dictionary<string, string> dicNgan = GeneralFunctions.GetDMFromCombobox(sView, startRow + i, col2);
                    if (dicNgan.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> kvp in dicNgan)
                        {
                            if(kvp.Key == "10501" || kvp.Key == "10502" || kvp.Key == "10503" || kvp.Key == "10504" || kvp.Key == "10505" || kvp.Key == "10506")
                            {
                                if (!dic.ContainsKey(kvp.Key))
                                {
                                    dic.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                    }
                }
            }
            return dic;
        }
        /// <summary>
        /// Fills a row's dependent columns when its G cell changes, using dicDMThueDB. It acts only
        /// on column G and on rows at or below the table's first data row. Errors are only logged,
        /// so CellChange_0 carries on.
        /// </summary>
        public void UpdateComboboxOnChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int col2 = HTKKFile.ColumnLettersToIndex("G");

                if (iCol != col2)
                    return;

                int col3 = HTKKFile.ColumnLettersToIndex("AZ");
                int col4 = HTKKFile.ColumnLettersToIndex("N");
                int col6 = HTKKFile.ColumnLettersToIndex("AN");
                int col11c = HTKKFile.ColumnLettersToIndex("BD");

                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbInfo = shInfo.Tables[0];
                int startRow = tbInfo.Location.DataLocationTemplateRowStart;
                // startRow here is 1-based, like iRow, so the first data row itself passes this
                // check.
                if (iRow < startRow)
                    return;

                string value = sView.Cells[(int)iRow - 1, col2 - 1].Text.Trim();
                // An empty choice clears the code (AZ) and the unit (N), locks N and sets the rate
                // (AN) to 0. BD keeps its previous value.
                if (HTKKFormater.isNullString(value))
                {
                    sView.Cells[(int)iRow - 1, col3 - 1].ResetValue();
                    sView.Cells[(int)iRow - 1, col4 - 1].ResetValue();
                    sView.Cells[(int)iRow - 1, col4 - 1].Locked = true;
                    sView.Cells[(int)iRow - 1, col6 - 1].Value = 0;
                }
                else
                {
                    // Text that is not a known display text is cleared along with all dependent
                    // cells, including BD, and N keeps its current lock state.
                    if (!this.dicDMThueDB.ContainsKey(value))
                    {
                        sView.Cells[(int)iRow - 1, col2 - 1].Text = "";
                        sView.Cells[(int)iRow - 1, col3 - 1].Text = "";
                        sView.Cells[(int)iRow - 1, col4 - 1].Value = "";
                        sView.Cells[(int)iRow - 1, col6 - 1].Value = 0;
                        sView.Cells[(int)iRow - 1, col11c - 1].Value = "";
                        return;
                    }
                    // For example, the display text "Item A (65 %)" with fields [7, 1010, Item A,
                    // litre, 65, 0, 1] sets AZ to "1010", unlocks N and sets it to "litre", and
                    // sets AN to 65.0.
                    string[] val_11 = this.dicDMThueDB[value];
                    sView.Cells[(int)iRow - 1, col3 - 1].Text = val_11[1];
                    sView.Cells[(int)iRow - 1, col4 - 1].Locked = false;
                    sView.Cells[(int)iRow - 1, col4 - 1].Value = val_11[3];
                    sView.Cells[(int)iRow - 1, col6 - 1].Value = ConvertHelpers.ConvertToDouble(val_11[4]);

                    // them cot tieu muc
                    string MaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(val_11[1], "TTDB");
                    // The sub-item is worked out the same way as in FinishImportXML, so imported
                    // rows and edited rows end up the same.
                    sView.Cells[(int)iRow - 1, col11c - 1].Value = MaTieuMuc;


                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Goods display text mapped to the record fields (id, code, name, unit, rate, …). Filled
        /// by the goods loaders and read by the cell handlers.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Goods code mapped to display text. Returned by the goods loaders, and its non-empty
        /// state makes them skip reloading.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Service display text mapped to the record fields. Filled by the service loaders.
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Service code mapped to name. Also acts as the service loaders' cache flag.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Numbered unit list cached by GetDMTTDBDonVi.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        private int[] cell11c = GeneralFunctions.ArrayCellId("M_30");
        private int[] cell11cMa = GeneralFunctions.ArrayCellId("BA_30");
        private int[] cell11b = GeneralFunctions.ArrayCellId("Z_30");
        private int[] cell11bMa = GeneralFunctions.ArrayCellId("BB_30");
        private int[] cell11a = GeneralFunctions.ArrayCellId("AK_30");
        private int[] cell11aMa = GeneralFunctions.ArrayCellId("BC_30");
        /// <summary>
        /// 1-based index of column G, passed unchanged to the combobox helpers in UpdateDanhMucXang
        /// and GetDanhMucXang.
        /// </summary>
        private int col2 = HTKKFile.ColumnLettersToIndex("G");
    }
}
