/*
 * Loads mineral catalogs into dictionaries keyed by mineral name or by composite id, then uses
 * them on the first sheet of a spreadsheet declaration form to fill and check mineral rows. The
 * sources are XML files of "Cell" elements or JSON catalog and config files. The loaders must run
 * before CellChange_0, Validate_0 and FinishImportXML, because those methods only read the
 * dictionaries and find nothing while they are empty. CellChange_0 and FinishImportXML use the
 * IS_DM_MOI period variable to choose between dicDMKSBVMT and dicDMKhoangSan, while Validate_0
 * always reads dicDMKSBVMT. Each loader returns its cached result dictionary once that dictionary
 * is non-empty, so later calls ignore the paths they are given. Validation reports problems by
 * colouring cells and the sheet tab, not through a return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

namespace TAX.HTKK.Business
{
    public class MineralTaxDeclaration
    {
        /// <summary>
        /// Full split catalog arrays. The XML loaders key them by mineral name and
        /// GetDMKhoangSanNew keys them by composite id. The row lookups read this map when
        /// IS_DM_MOI is not "1".
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Id-to-name map returned by GetDMKhoangSan, GetDMKhoangSanNew and GetDMKSBVMT. While it
        /// is non-empty, all three return it without reading any file.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Cache for GetDMDonVi. Keys are 1-based positions as strings, and values are the unit
        /// texts.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Ten-element arrays from GetDMKSBVMTNew, keyed by display name. Validate_0 reads this map
        /// for every row, and the row lookups read it when IS_DM_MOI is "1".
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Composite-id-to-name cache for GetDMKSBVMTNew, which returns it while it is non-empty.
        /// </summary>
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Catalog items kept by GetDMKhoangSanNew, one per distinct composite id, in load order.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Catalog items kept by GetDMKSBVMTNew, one per distinct composite id, in load order.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
        private bool _isDmMoi = false;
        private string namKK = "";
        private string kieuKyKK = "";
        /// <summary>
        /// Cell positions parsed from column_row ids and passed as G/AO pairs to the tax-office
        /// helpers. The pairs sit on rows 45, 47 and 49, and the order c, b, a must match the
        /// helper parameters.
        /// </summary>
        private int[] cell09c = GeneralFunctions.ArrayCellId("G_45");
        private int[] cell09cMa = GeneralFunctions.ArrayCellId("AO_45");

        private int[] cell09b = GeneralFunctions.ArrayCellId("G_47");
        private int[] cell09bMa = GeneralFunctions.ArrayCellId("AO_47");

        private int[] cell09a = GeneralFunctions.ArrayCellId("G_49");
        private int[] cell09aMa = GeneralFunctions.ArrayCellId("AO_49");

        /// <summary>
        /// Rebinds the form when a non-empty tax-office code passed in TTinChung differs from the
        /// one in a freshly read header for the same tax id. In that case table 1 of the first
        /// sheet is cut back to one data row, and every cell in its remaining rows is reset to the
        /// column default and locked. The tax-office helper then runs in every case.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            HTKKCMCTTinChungInfo ttinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            if (!string.IsNullOrEmpty(TTinChung.maCQTQuanLy) && ttinChung.maCQTQuanLy != TTinChung.maCQTQuanLy)
            {
                // Table index 1 is the second table on sheet 0. The method reads SheetInfos[0] and
                // Tables[1] without checking that they exist.
                HTKKCMCTableInfo tb = ToKhaiInfo.SheetInfos[0].Tables[1];
                int rowTb1 = tb.Location.DataLocationTemplateRowStart;
                // Deletes every row but the first. With three data rows, for example, two rows are
                // removed starting just below the template row.
                if (tb.RowsValues.Count > 1)
                    GeneralFunctions.RemoveDataRows(sView, 1, rowTb1 - 1, tb.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                for (int row = 0; row < tb.RowsValues.Count; row++)
                {
                    foreach (var col in tb.RowsInfo.Cells)
                    {
                        // DataLocationTemplateRowStart and ColIndex are 1-based, so one is
                        // subtracted for the 0-based Cells indexer. The lock helper on the next
                        // line is given the 1-based values.
                        sView.Cells[rowTb1 + row - 1, col.CellTemplate.ColIndex - 1].Value = col.DefaultValue;
                        GeneralFunctions.LockUnLockCol(sView, rowTb1 + row, col.CellTemplate.ColIndex, true);
                    }
                }
            }

            // Runs after any reset, using the office codes from the freshly read header rather
            // than the passed-in ones, together with the three G/AO cell pairs.
            GeneralFunctions.ThayDoiTinhTheoCQT2Cap(ttinChung.maCQTCapCuc, ttinChung.maCQTNoiNop, sView, PeriodInfo, cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa, null, null, null, true);
        }

        /// <summary>
        /// Reacts to an edit on the first sheet. iRow and iCol are 1-based, matching
        /// ColumnLettersToIndex. Only edits to column C do anything. Such an edit copies AH into L,
        /// then writes the catalog code into AO and its sub-item code into AP.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int colMaTT32 = HTKKFile.ColumnLettersToIndex("AH");
                int colTenKhoangSan = HTKKFile.ColumnLettersToIndex("C");
                int colTenKhoangSanTT60 = HTKKFile.ColumnLettersToIndex("L");
                int col09 = HTKKFile.ColumnLettersToIndex("AO");
                int col09Ma = HTKKFile.ColumnLettersToIndex("AP");

                if (iCol == colTenKhoangSan)
                {
                    // The value copied is whatever AH already holds. CellChange_0 itself never
                    // writes AH.
                    sheetView.Cells[(int)iRow - 1, colTenKhoangSanTT60 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, colMaTT32 - 1].Value;
                }

                if (iCol == colTenKhoangSan)
                {
                    string[] arrStr;
                    // Starts false on every call and becomes true only when the period variable
                    // IS_DM_MOI exists and its text is exactly "1".
                    bool dmMoi = false;
                    //lay dieu kien 
                    if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                    {
                        string dm = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                        if (dm == "1") dmMoi = true;
                    }
                    if (dmMoi)
                    {
                        // Both catalogs are keyed by the displayed mineral name, so the cell text
                        // must match a catalog name exactly after trimming. A blank or unknown name
                        // leaves columns AO and AP as they are.
                        dicDMKSBVMT.TryGetValue(sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrStr);
                    }
                    else
                    {
                        dicDMKhoangSan.TryGetValue(sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrStr);
                    }
                    // TryGetValue leaves arrStr null on a miss, so AO and AP are written only for
                    // a known name. Index 1 holds the catalog code in both the XML arrays and the
                    // arrays built by the New loaders.
                    if (arrStr != null && arrStr.Length > 2)
                    {
                        sheetView.Cells[(int)iRow - 1, col09 - 1].Value = arrStr[1];
                        // Turns the catalog code into a sub-item code for the "PBVMT" group. That
                        // code goes to AP, and the raw code stays in AO, where Validate_0 reads
                        // it.
                        string moTaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(arrStr[1], "PBVMT");
                        sheetView.Cells[(int)iRow - 1, col09Ma - 1].Value = moTaTieuMuc;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and rethrown to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 finishes without throwing. Validation problems show
        /// only as cell and tab colours, so callers must read those rather than this result.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks every data row of every table on the first sheet. A row that matches another row
        /// on mineral name, rate and opening balance turns pink as a duplicate. A row whose rate
        /// falls outside its catalog range turns yellow. The sheet tab ends up pink if any error
        /// was found, yellow if only warnings were found, and white otherwise.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int colTenKhoangSan = HTKKFile.ColumnLettersToIndex("C");
                int colMucThue = HTKKFile.ColumnLettersToIndex("T");
                int colTonDauKy = HTKKFile.ColumnLettersToIndex("W");
                int colMaTieuMuc = HTKKFile.ColumnLettersToIndex("AO");

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int errorCode = 0;
                // Error texts are read from the sheet's own cells. E_25 is used for duplicates and
                // E_26 for rates out of range, while E_24 is read but not shown by this method.
                string message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string message1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string message2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                HTKKCMCTTinChungInfo ttinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A failed tax-office check marks the whole sheet as an error before the rows are
                // checked. No row check lowers errorCode from 2.
                if (GeneralFunctions.CheckTinhTheoCQT(ttinChung.maCQTCapCuc, ttinChung.maCQTNoiNop, sView, PeriodInfo, cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa, null, null, null, true)) errorCode = 2;

                foreach (HTKKCMCTableInfo table in sheetInfo.Tables)
                {
                    int dataStartRow = table.Location.DataLocationTemplateRowStart;
                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        // Old marks are cleared first, so a row fixed since the last run loses its
                        // colour.
                        HTKKFile.RemoveValidate(sView, dataStartRow + row - 1, colTenKhoangSan - 1);
                        HTKKFile.RemoveValidate(sView, dataStartRow + row - 1, colMucThue - 1);
                        HTKKFile.RemoveValidate(sView, dataStartRow + row - 1, colTonDauKy - 1);
                        string tenKhoangSan = sView.Cells[dataStartRow + row - 1, colTenKhoangSan - 1].Text.Trim();
                        // A null cell converts to 0. Non-numeric content throws, and the catch
                        // logs the exception and rethrows it.
                        double mucThue = Convert.ToDouble(sView.Cells[dataStartRow + row - 1, colMucThue - 1].Value);
                        double tonDauKy = Convert.ToDouble(sView.Cells[dataStartRow + row - 1, colTonDauKy - 1].Value);
                        //Kiem tra trung nhau.
                        List<int> listColCompare = new List<int>();
                        listColCompare.Add(colTenKhoangSan);
                        listColCompare.Add(colMucThue);
                        listColCompare.Add(colTonDauKy);

                        List<string> valueCompares = new List<string>();
                        valueCompares.Add(tenKhoangSan);
                        valueCompares.Add(mucThue.ToString());
                        valueCompares.Add(tonDauKy.ToString());
                        //Check neu bi trùng thi bao loi
                        List<int> listRow = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, listColCompare, valueCompares);
                        if (listRow.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + row - 1, colTenKhoangSan - 1, message1, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + row - 1, colMucThue - 1, message1, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + row - 1, colTonDauKy - 1, message1, 0);
                            errorCode = 2;
                        }
                        //Kiem tra cac thong tin khong hop le.
                        string maLoaiKhoangSan = sView.Cells[dataStartRow + row - 1, colMaTieuMuc - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(maLoaiKhoangSan))
                        {

                            // Searches the BVMT arrays by catalog code at index 1, which is the
                            // value CellChange_0 wrote into AO. When several arrays share that
                            // code, the first one in dictionary order is used.
                            string[] arrLoaiKhoangSan = dicDMKSBVMT.Values.FirstOrDefault(x => x[1] == maLoaiKhoangSan);

                            if (arrLoaiKhoangSan != null && arrLoaiKhoangSan.Count() > 9)
                            {
                                // The check applies only when both bounds are above zero. For
                                // example, with a minimum of 5 and a maximum of 10 at elements 8
                                // and 9, a rate of 12 or 4 is flagged and a rate of 7 is not.
                                if (ConvertHelpers.ConvertToDouble(arrLoaiKhoangSan[8]) > 0 && ConvertHelpers.ConvertToDouble(arrLoaiKhoangSan[9]) > 0 && (Convert.ToDouble(mucThue) > ConvertHelpers.ConvertToDouble(arrLoaiKhoangSan[9]) || Convert.ToDouble(mucThue) < ConvertHelpers.ConvertToDouble(arrLoaiKhoangSan[8])))
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sView, dataStartRow + row - 1, colMucThue - 1, message2);
                                    // A warning never replaces an error already recorded.
                                    if (errorCode != 2)
                                        errorCode = 1;
                                }
                            }
                        }
                    }
                }

                if (errorCode == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (errorCode == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the XML catalog and keeps only entries whose last "###" field is "1". It fills an
        /// id-to-name map, with the id at index 1 and the name at index 2, and a name-to-array map.
        /// For a value such as "a###b###c###1", the id is "b" and the name is "c". Any failure
        /// returns null and leaves the fields unchanged.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dicDMKhoangSanLoad = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanLoadTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // Setting XmlResolver to null stops the parser from fetching external resources
                // named in the file.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    // "#" has no special meaning in a .NET pattern, so this splits on the literal
                    // three-character separator.
                    string[] arr = Regex.Split(value, "###");
                    string id = arr[1];
                    string ten = arr[2];
                    // Entries whose last field is anything other than "1" are skipped.
                    if (arr[arr.Length - 1] == "1")
                    {
                        // A repeated id or name makes Add throw. The catch then returns null, and
                        // both cached maps stay as they were.
                        dicDMKhoangSanLoadTmp.Add(id, ten);
                        dicDMKhoangSanLoad.Add(ten, arr);
                    }
                }
                // The fields are swapped only after every entry has parsed, so a failure part-way
                // never leaves half a catalog in place.
                dicDMKhoangSan = dicDMKhoangSanLoad;
                dicDMKhoangSanTmp = dicDMKhoangSanLoadTmp;
                return dicDMKhoangSanLoadTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the mineral catalog from a list of path sets. Paths with dmNew set read a JSON
        /// catalog plus a JSON config, and the others read the old XML cell list. The items from
        /// all paths are merged into one catalog. If a cache is present, it is returned before any
        /// path is examined.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                //Dinh dang chua co, su dung tam
                _isDmMoi = true;
                // This shares the cache with GetDMKhoangSan and GetDMKSBVMT. If either of those
                // has loaded first, this method returns their result and builds nothing.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                //lay item them vao item DanhMuc
                HTKKDanhmuc.CatalogItem item;
                List<HTKKDanhmuc.CatalogItem> listItem = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dicDMKhoangSanLoad = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanLoadTmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                // A null or empty path list returns null, and the fields keep their earlier
                // contents.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    if (pathDm.dmNew == true)
                    {
                        // Only pathDataDm and pathSaveInt are tested for emptiness.
                        // pathSaveDataFile is used if its file exists, and pathSaveInt is used
                        // otherwise.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) == true || HTKKFormater.isNullString(pathDm.pathSaveInt) == true)
                        {
                            continue;
                        }

                        string pathSave = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathSave)) pathSave = pathDm.pathSaveInt;
                        string json = File.ReadAllText(pathSave);
                        HTKKDanhmuc.dmconfig dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(json);

                        json = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc danhmuc = serializer.Deserialize<HTKKDanhmuc.danhmuc>(json);

                        if (danhmuc != null && danhmuc.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = danhmuc.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcfItem = null;
                            // Takes the first config entry whose type equals the catalog's type.
                            foreach (HTKKDanhmuc.CatalogConfigEntry id in dmconfig.dmcfs)
                            {
                                if (HTKKFormater.isNullString(id.type) == false && id.type.Equals(danhmuc.type))
                                {
                                    dmcfItem = id;
                                    break;
                                }
                            }

                            // A missing matching entry, or one with no cells, ends the whole
                            // method with null. Items collected from earlier paths are dropped,
                            // and the fields stay unchanged.
                            if (dmcfItem == null || dmcfItem.cells == null || dmcfItem.cells.Count == 0) return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem temp = items[i];
                                item = temp;
                                // With no active list, an item is kept when its check text parses
                                // as true. Convert.ToBoolean accepts "true" or "false" in any case
                                // and throws on other non-empty text, which makes the method
                                // return null.
                                if (HTKKFormater.isNullString(dmcfItem.active) == true)
                                {
                                    if (!HTKKFormater.isNullString(temp.check) && Convert.ToBoolean(temp.check))
                                    {
                                        listItem.Add(temp);
                                    }
                                }
                                else
                                {
                                    // The ids are matched with tilde delimiters. For example, an
                                    // active list of "~3~7~" keeps ids 3 and 7 but not 37.
                                    if (dmcfItem.active.IndexOf("~" + temp.id + "~") > -1)
                                    {
                                        listItem.Add(temp);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {


                        string pathSave = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathSave)) pathSave = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(pathSave);
                        XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                        // Unlike GetDMKhoangSan and GetDMKSBVMTNew, this branch keeps every cell,
                        // whatever its last field holds.
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arr = Regex.Split(value, "###");
                            item = new HTKKDanhmuc.CatalogItem();
                            // Fields 0 to 4 map to id, code, name, unit and rate. A value with
                            // fewer than five parts throws, and the method returns null.
                            item.id = arr[0];
                            item.ma = arr[1];
                            item.ten = arr[2];
                            item.dvt = arr[3];
                            item.thuesuat = arr[4];
                            listItem.Add(item);
                        }
                    }
                }

                if (listItem != null && listItem.Count > 0)
                {
                    foreach (HTKKDanhmuc.CatalogItem temp in listItem)
                    {
                        item = temp;
                        string ten = item.ten;
                        // Names that occur more than once get their code appended. For example,
                        // two items named X with codes 01 and 02 become "X( 01 )" and "X( 02 )".
                        // Each name is compared against the whole list, so this step grows with
                        // the square of the item count, and a null name throws.
                        List<HTKKDanhmuc.CatalogItem> tempItem = listItem.FindAll(obj => obj.ten.Equals(ten));
                        if (tempItem != null && tempItem.Count > 1)
                        {
                            ten = ten + "( " + item.ma + " )";
                        }

                        // A null field adds nothing to the concatenation. For example, id 5, code
                        // 01 and rate 10 with no minimum or tax-office price give "5_01_10__".
                        string id = item.id + "_" + item.ma + "_" + item.thuesuat + "_" + item.giatoithieu + "_" + item.cqtgia;
                        // The last two elements are the constants "0" and "1". This keeps the same
                        // length rules as the XML format, and CellChange_0's Length > 2 test
                        // always passes.
                        string[] arr = new string[7] { id, item.ma, ten, item.dvt, item.thuesuat, "0", "1" };
                        // The composite id overwrites the item's own id, so the list returned by
                        // GetItemDm_GetDMKhoangSan carries these keys.
                        item.id = id;
                        // Repeated composite ids are skipped, so the first item with a given key
                        // wins.
                        if (dicDMKhoangSanLoad.ContainsKey(id))
                        {
                        }
                        else
                        {
                            string name = arr[2];
                            dicDMKhoangSanLoadTmp.Add(id, name);
                            // This map is keyed by composite id, whereas the XML loaders key
                            // dicDMKhoangSan by name.
                            dicDMKhoangSanLoad.Add(id, arr);
                            _dmKSData.Add(item);
                        }
                    }
                }
                dicDMKhoangSan = dicDMKhoangSanLoad;
                dicDMKhoangSanTmp = dicDMKhoangSanLoadTmp;
                return dicDMKhoangSanLoadTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc khoang san
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            // Returns the live field list rather than a copy. It stays empty until
            // GetDMKhoangSanNew has built a catalog.
            return _dmKSData;
        }

        /// <summary>
        /// Reads the value attribute, with a lowercase v, of every "Item" element and keys each one
        /// by its 1-based position. For example, three items become keys "1", "2" and "3". An empty
        /// file leaves the cache empty, so the next call reads the file again.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicDMDonViLoad = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                int index = 0;
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["value"].Value;
                    index++;
                    // The keys come from a counter, so Add cannot meet a duplicate here. A missing
                    // value attribute throws, and the method returns null.
                    dicDMDonViLoad.Add(index.ToString(), value);
                }
                dicDMDonVi = dicDMDonViLoad;
                return dicDMDonViLoad;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }


        /// <summary>
        /// Parses the same "###" cell format as GetDMKhoangSan but keeps every entry, whatever its
        /// last field holds. It reads and writes dicDMKhoangSan and dicDMKhoangSanTmp, not the
        /// dicDMKSBVMT fields, so it and GetDMKhoangSan return whichever catalog loaded first.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dicDMKhoangSanLoad = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanLoadTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arr = Regex.Split(value, "###");
                    string id = arr[1];
                    string ten = arr[2];
                    // A repeated id or name throws. The method then returns null and leaves the
                    // fields unchanged.
                    dicDMKhoangSanLoadTmp.Add(id, ten);
                    dicDMKhoangSanLoad.Add(ten, arr);
                }
                dicDMKhoangSan = dicDMKhoangSanLoad;
                dicDMKhoangSanTmp = dicDMKhoangSanLoadTmp;
                return dicDMKhoangSanLoadTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as GetDMKhoangSanNew, with three differences. It has its own
        /// cache. Old-format entries are kept only when their last field is "1". Each result array
        /// carries ten elements, including the sub-item code and the rate bounds used by
        /// Validate_0.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                //Dinh dang chua co, su dung tam
                _isDmMoi = true;
                // This cache is separate from dicDMKhoangSanTmp, so this method still builds its
                // catalog after the other loaders have run.
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;
                _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
                //lay item them vao item DanhMuc
                HTKKDanhmuc.CatalogItem item;
                List<HTKKDanhmuc.CatalogItem> listItem = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dicDMKSBVMTLoad = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKSBVMTLoadTmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    if (pathDm.dmNew == true)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) == true || HTKKFormater.isNullString(pathDm.pathSaveInt) == true)
                        {
                            continue;
                        }

                        string pathSave = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathSave)) pathSave = pathDm.pathSaveInt;
                        string json = File.ReadAllText(pathSave);
                        HTKKDanhmuc.dmconfig dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(json);

                        json = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc danhmuc = serializer.Deserialize<HTKKDanhmuc.danhmuc>(json);

                        if (danhmuc != null && danhmuc.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = danhmuc.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcfItem = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry id in dmconfig.dmcfs)
                            {
                                if (HTKKFormater.isNullString(id.type) == false && id.type.Equals(danhmuc.type))
                                {
                                    dmcfItem = id;
                                    break;
                                }
                            }

                            // As in GetDMKhoangSanNew, this return drops every item gathered so
                            // far and keeps the previous fields.
                            if (dmcfItem == null || dmcfItem.cells == null || dmcfItem.cells.Count == 0) return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem temp = items[i];
                                item = temp;
                                if (HTKKFormater.isNullString(dmcfItem.active) == true)
                                {
                                    if (!HTKKFormater.isNullString(temp.check) && Convert.ToBoolean(temp.check))
                                    {
                                        listItem.Add(temp);
                                    }
                                }
                                else
                                {
                                    if (dmcfItem.active.IndexOf("~" + temp.id + "~") > -1)
                                    {
                                        listItem.Add(temp);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathSave = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathSave)) pathSave = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(pathSave);
                        XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arr = Regex.Split(value, "###");
                            if (arr[arr.Length - 1] == "1")
                            {
                                item = new HTKKDanhmuc.CatalogItem();
                                item.id = arr[0];
                                item.ma = arr[1];
                                item.ten = arr[2];
                                item.dvt = arr[3];
                                item.thuesuat = arr[4];
                                // When namKK is "2019" and kieuKyKK is "Y", every old-format item
                                // is skipped, even though each one has been built first.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                listItem.Add(item);
                            }
                        }
                    }
                }
                if (listItem != null && listItem.Count > 0)
                {
                    foreach (HTKKDanhmuc.CatalogItem temp in listItem)
                    {
                        item = temp;
                        string ten = item.ten;
                        List<HTKKDanhmuc.CatalogItem> tempItem = listItem.FindAll(obj => obj.ten.Equals(ten));
                        if (tempItem != null && tempItem.Count > 1)
                        {
                            ten = ten + "( " + item.ma + " )";
                        }

                        string id = item.id + "_" + item.ma + "_" + item.thuesuat + "_" + item.giatoithieu + "_" + item.cqtgia;
                        // Elements 7 to 9 hold the sub-item code, the minimum rate and the maximum
                        // rate. Validate_0 reads 8 and 9 for its range check, so this order
                        // must not change.
                        string[] arr = new string[10] { id, item.ma, ten, item.dvt, item.thuesuat, "0", "1", item.matieumuc, item.giatoithieu, item.giatoida };
                        item.id = id;
                        // The first item for a composite id is kept. Later items with the same id
                        // are ignored entirely.
                        if (dicDMKSBVMTLoadTmp.ContainsKey(id))
                        {
                        }
                        else
                        {
                            string name = arr[2];
                            dicDMKSBVMTLoadTmp.Add(id, name);
                            // After the suffix step, two items collide here only when they share
                            // both name and code. In that case the first array stays in the name
                            // map, while both ids still reach the id map and _dmBVMTData.
                            if (!dicDMKSBVMTLoad.ContainsKey(name))
                            {
                                dicDMKSBVMTLoad.Add(name, arr);
                            }
                            _dmBVMTData.Add(item);
                        }
                    }
                }
                dicDMKSBVMT = dicDMKSBVMTLoad;
                dicDMKSBVMTTmp = dicDMKSBVMTLoadTmp;
                return dicDMKSBVMTLoadTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            // Returns the live field list, which stays empty until GetDMKSBVMTNew has built a
            // catalog.
            return _dmBVMTData;
        }
        /// <summary>
        /// After an XML import, looks up each data row's mineral name in column C and writes the
        /// matching sub-item code into AP. Unlike CellChange_0, it leaves AO and AL untouched and
        /// only fills the sub-item code.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // This method writes its result to AP, whereas Validate_0 reads the catalog code
                // from AO.
                int colMaTieuMuc = HTKKFile.ColumnLettersToIndex("AP");
                int colTenKhoangSan = HTKKFile.ColumnLettersToIndex("C");
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                string[] arr;
                // Declared outside the loops, so once IS_DM_MOI reads "1" it stays true for the
                // remaining rows.
                bool dmMoi = false;

                for (int tbIndex = 0; tbIndex < sheetInfo.Tables.Count; tbIndex++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[tbIndex];
                    // One is subtracted here, so row indices in this loop are already 0-based.
                    int dataStartRow = table.Location.DataLocationTemplateRowStart - 1;

                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        //lay dieu kien
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string dm = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (dm == "1") dmMoi = true;
                        }
                        if (dmMoi)
                        {
                            // TryGetValue resets arr to null on a miss, so a value found for one
                            // row never carries into the next.
                            dicDMKSBVMT.TryGetValue(sView.Cells[dataStartRow + row, colTenKhoangSan - 1].Text.Trim(), out arr);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(sView.Cells[dataStartRow + row, colTenKhoangSan - 1].Text.Trim(), out arr);
                        }
                        // A blank or unknown mineral name leaves the row's sub-item as imported.
                        if (arr != null && arr.Length > 2)
                        {
                            string moTaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(arr[1], "PBVMT");
                            sView.Cells[dataStartRow + row, colMaTieuMuc - 1].Value = moTaTieuMuc;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so they stop the remaining rows without failing
                // the import.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
