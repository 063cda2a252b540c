/*
 * Checks two appendix sheets of a spreadsheet tax form and loads catalog lists for comboboxes.
 * Validate_1 and Validate_2 read their message texts from fixed cells of the last sheet, then mark
 * bad cells on sheet 1 or sheet 2 in pink with a message, and color that sheet's tab pink, yellow
 * or white. GetDMKhoangSan, GetDMKSBVMT and GetDMKhoangSanNew share two fields. dicDMKhoangSanTmp
 * maps a key to a display name and dicDMKhoangSan maps a key to the full field array. Once
 * dicDMKhoangSanTmp has entries, each loader returns it without reading files, so whichever loader
 * fills it first decides what later calls see. GetDMKhoangSanNew also fills _dmKSData, which
 * GetItemDm_GetDMKhoangSan hands out.
 */
using System;
using System.Collections.Generic;
using HTKKDanhmuc;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Xml.Linq;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        /// <summary>
        /// Checks the first table of sheet 1, one row per entry in RowsValues. It clears old marks,
        /// flags empty required cells, zero amounts, invalid codes in column G and repeated G+K
        /// pairs, and runs a combobox check on column K against column W. Then it sets the color of
        /// tab 1.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // TryGetValue sets Level to 0 when key 1 is absent, so the tab starts from white
            // unless the caller passed a warning level.
            int Level = 0;
            levelWarning.TryGetValue(1, out Level);

            // All message texts come from column E of the last sheet, at zero-based rows.
            // ColumnLettersToIndex returns a number that this code always lowers by one before
            // using it as a cell column.
            string msgInvalidMST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgInvalidTotal = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgInvalidRequired = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgErrorDuplicatedData = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgErrorDuplicatedData1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            string msgErrorCheckMaTinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[74, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgErrorExitsMaTinh   = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[73, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            List<int> lstCheck = new List<int>();

            // Sheet index 1, SheetInfos[1] and TabStrip[1] must all refer to the same sheet.
            SheetView sheets = winFpSpread.Sheets[1];

            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // This return leaves the method before the tab color is updated.
                if (sheetInfo == null) return;

                int IdxCol_D = HTKKFile.ColumnLettersToIndex("D");
                int IdxCol_G = HTKKFile.ColumnLettersToIndex("G"); 
                int IdxCol_N = HTKKFile.ColumnLettersToIndex("N");
                
                int IdxCol_K = HTKKFile.ColumnLettersToIndex("K");
                int IdxCol_W = HTKKFile.ColumnLettersToIndex("W");

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                // rowStart is one-based, so row offset r is at sheet row rowStart + r - 1. For
                // example, rowStart 10 and offset 0 give sheet row 9.
                int rowStart = dataLocation.DataLocationTemplateRowStart;

                int rowIndexInSheet = 0;
                // This first pass clears the marks on D, G, K and N in every row, so that only
                // errors found in this run remain. The check pass below marks cells but never
                // clears them.
                for (rowIndexInSheet = 0; rowIndexInSheet < tableInfo.RowsValues.Count; rowIndexInSheet++)
                {
                    HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, IdxCol_D - 1, false);
                    HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, IdxCol_G - 1, false);
                    HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, IdxCol_K - 1, false);
                    HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, IdxCol_N - 1, false);
                }

                List<string> lstKey = new List<string>();
                for (rowIndexInSheet = 0; rowIndexInSheet < tableInfo.RowsValues.Count; rowIndexInSheet++)
                {
                    string Col_C = sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_D - 1].Text;
                    string Col_F = sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_G - 1].Text;
                    
                    string Col_I = sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_K - 1].Text;
                    double Col_L = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_N - 1].Value);

                    string message = "";

                    // The key combines column G and column K. The first row with a given pair is
                    // accepted, and every later row with the same pair gets both cells marked as
                    // duplicates.
                    string keyCheck = GeneralFunctions.FormatKey(Col_F, Col_I);
                    if (!lstKey.Contains(keyCheck))
                    {
                        lstKey.Add(keyCheck);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_G - 1, msgErrorDuplicatedData1, 0);
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_K - 1, msgErrorDuplicatedData1, 0);
                        lstCheck.Add(1);
                    }

                    if (HTKKFormater.isNullString(Col_C))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_D - 1, msgInvalidRequired, 0);
                        lstCheck.Add(1);
                    }
                    if (HTKKFormater.isNullString(Col_F))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_G - 1, msgInvalidRequired, 0);
                        lstCheck.Add(1);
                    }
                    else if (!ValidateBase.CheckMaSoThue(Col_F))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_G - 1, msgInvalidMST, 0);
                        lstCheck.Add(1);
                    }
                    

                    if (Col_L == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_N - 1, msgInvalidRequired, 0);
                        lstCheck.Add(1);
                    }
                    if (HTKKFormater.isNullString(Col_I))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_K - 1, msgInvalidRequired, 0);
                        lstCheck.Add(1);
                    }
                }

                //Kiểm tra riêng trường lĩnh vực và mã tỉnh
                List<int> lstColCheck = new List<int>();
                // lstColCheck holds the combobox column (K) and colIndexCheck holds column W,
                // which is passed with it. A positive result from ValidateCombobox counts as one
                // error.
                lstColCheck.Add(IdxCol_K);

                List<int> colIndexCheck = new List<int>();
                colIndexCheck.Add(IdxCol_W);

                int chkValCmbResult = GeneralFunctions.ValidateCombobox(sheets, tableInfo, lstColCheck, colIndexCheck, msgErrorExitsMaTinh, msgErrorCheckMaTinh, "");
                if (chkValCmbResult > 0)
                    lstCheck.Add(1);
            }
            catch (Exception ex)
            {
                // When an exception occurs, the errors recorded in lstCheck so far are kept, and
                // the tab color below still reflects them.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            // Any entry equal to 1 raises Level to 2. With no errors, Level keeps the value read
            // from levelWarning, so a value of 1 leaves the tab yellow.
            for (int i = 0; i < lstCheck.Count; i++)
            {
                if (lstCheck[i] == 1)
                {
                    Level = 2;
                    break;
                }
            }

            if (Level == 2)
                sheets.FpSpread.TabStrip[1].BackColor = Color.Pink;
            else if (Level == 1)
                sheets.FpSpread.TabStrip[1].BackColor = Color.Yellow;
            else
                sheets.FpSpread.TabStrip[1].BackColor = Color.White;
        }

        /// <summary>
        /// Checks every table of sheet 2. In each row it requires text in columns C and G and
        /// rejects negative values in columns R and T. Unlike Validate_1, each cell is either
        /// marked or cleared in the same pass.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

            int Level = 0;
            // Like Validate_1, this reads key 1 of levelWarning as the starting level.
            levelWarning.TryGetValue(1, out Level);

            string msgInvalidMST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgInvalidTotal = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgInvalidRequired = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgErrorDuplicatedData = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgErrorCount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            List<int> lstCheck = new List<int>();

            // Sheet 2, SheetInfos[2] and TabStrip[2] are used together.
            SheetView sheets = winFpSpread.Sheets[2];

            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;

                int IdxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int IdxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int IdxCol_H = HTKKFile.ColumnLettersToIndex("H");
                int IdxCol_I = HTKKFile.ColumnLettersToIndex("I");
                int IdxCol_L = HTKKFile.ColumnLettersToIndex("L");
                int IdxCol_N = HTKKFile.ColumnLettersToIndex("N");
                int IdxCol_O = HTKKFile.ColumnLettersToIndex("O");

                int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
                int idxCol_R = HTKKFile.ColumnLettersToIndex("R");
                int idxCol_T = HTKKFile.ColumnLettersToIndex("T"); 

                int stt = 0;
                for (stt = 0; stt < sheetInfo.Tables.Count; stt++)
                {

                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[stt];

                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    // Each table has its own template start row, so row positions are worked out
                    // per table: sheet row = rowStart + offset - 1.
                    int rowStart = dataLocation.DataLocationTemplateRowStart;

                    List<HTKKCMCRowValue> RowsValues = tableInfo.RowsValues;
                    Dictionary<string, string> dicChungTu = new Dictionary<string, string>();
                    int rowIndexInSheet = 0;
                    for (rowIndexInSheet = 0; rowIndexInSheet < RowsValues.Count; rowIndexInSheet++)
                    {
                        // Trim makes a cell of only spaces count as empty.
                        string Col_C = sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_C - 1].Text.Trim();
                        string Col_G = sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_G - 1].Text.Trim() ;
                        double Col_H = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_H - 1].Value);
                        double Col_I = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_I - 1].Value);
                        double Col_L = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_L - 1].Value);
                        double Col_N = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_N - 1].Value);
                        double Col_O = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, IdxCol_O - 1].Value);
                        double Col_Q = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, idxCol_Q - 1].Value);
                        double Col_R = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, idxCol_R - 1].Value);
                        double Col_T = Convert.ToDouble(sheets.Cells[rowStart + rowIndexInSheet - 1, idxCol_T - 1].Value);

                        string key = "";
                        //Kiểm tra tại cột C không được bỏ trống
                        if (HTKKFormater.isNullString(Col_C))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_C - 1, msgInvalidRequired, 0);
                            lstCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, IdxCol_C - 1, false);
                            // Entries of 0 have no effect; only an entry of 1 changes the level
                            // below.
                            lstCheck.Add(0);
                        }
                        //Kiểm tra tại cột G không được bỏ trống
                        if (HTKKFormater.isNullString(Col_G))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, IdxCol_G - 1, msgInvalidRequired, 0);
                            lstCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, IdxCol_G - 1, false);
                            lstCheck.Add(0);
                        }
                       
                        // Zero passes; only a value below zero is marked, with the count message.
                        if (Col_R < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, idxCol_R - 1, msgErrorCount, 0);
                            lstCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, idxCol_R - 1, false);
                            lstCheck.Add(0);
                        }

                        if (Col_T < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheets, rowStart + rowIndexInSheet - 1, idxCol_T - 1, msgErrorCount, 0);
                            lstCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheets, rowStart + rowIndexInSheet - 1, idxCol_T - 1, false);
                            lstCheck.Add(0);
                        }
                    }
                }

                // The level and tab coloring run inside the try block, so an exception leaves the
                // tab color unchanged.
                for (int i = 0; i < lstCheck.Count; i++)
                {
                    if (lstCheck[i] == 1)
                    {
                        Level = 2;
                        break;
                    }
                }

                if (Level == 2)
                    sheets.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (Level == 1)
                    sheets.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sheets.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Loads a catalog from an XML file. Each Cell element's Value attribute is split on "###".
        /// Field 1 maps to field 2 in the returned dictionary, and field 2 maps to the whole array
        /// in dicDMKhoangSan. For example, "a###b###c" gives dicCb["b"] = "c" and dic["c"] = [a, b,
        /// c].
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Any loader that has already filled the cache, including GetDMKSBVMT and
                // GetDMKhoangSanNew, makes this return the cached result and ignore pathFile.
                if (dicDMKhoangSanTmp.Count > 0)
                    return this.dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicCb = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // With a null XmlResolver, the document loads without fetching any external DTDs
                // or entities.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList cells = doc.GetElementsByTagName("Cell");
                foreach (XmlNode cell in cells)
                {
                    string pvValue = cell.Attributes["Value"].Value;
                    string[] pv = Regex.Split(pvValue, "###");
                    string pm_pv = pv[1];
                    string ten = pv[2];
                   // A repeated field-1 or field-2 value makes Add throw. The catch block then
                   // returns null and leaves both fields unchanged.
                   dicCb.Add(pm_pv, ten);
                    dic.Add(ten, pv);
                }
                // The fields are assigned only after every cell has parsed, so a failure part way
                // through never leaves half a catalog cached.
                this.dicDMKhoangSan = dic;
                this.dicDMKhoangSanTmp = dicCb;
                return dicCb;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        /// <summary>
        /// Builds the catalog from several downloaded sources. New-format sources are deserialized
        /// and filtered by their config's active list, and old-format XML sources are parsed
        /// directly. Each item is then expanded into one variant per matching price entry,
        /// same-name items are narrowed for the combobox, and the result is keyed by a composite
        /// id. It fills dicDMKhoangSan, dicDMKhoangSanTmp and _dmKSData.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            //lay cac dong khong lay
            string dmAddins = "###0103###020101###020302###020303###0301###0302###0303###0304"
                + "###0401###0402###0403###0404###0405###0702###07030101###07030102###07030201###07030202"
                + "###090201###090202###090204###090205###";
            try
            {
                // The flag is set before the cache check, so it is true even when cached data is
                // returned.
                this.isNewCatalog = true;
                if (dicDMKhoangSanTmp.Count > 0)
                    return this.dicDMKhoangSanTmp;
                // _dmKSData is reset only when files are actually read. A call that hits the cache
                // keeps the earlier list.
                _dmKSData = new List<CatalogItem>();
                List<CatalogItem> lstData = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicCb = new Dictionary<string, string>();
                HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();
                //Lấy tất cả danh sách file xml đã tải
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm p in pathDms)
                {
                    if (p == null) { continue; }
                    if (p.dmNew)
                    {
                        //Lấy danh mục đơn giá tính thuế
                        if (p.pathDonGiaTinh != null && p.pathDonGiaTinh.Count > 0)
                        {
                            // Price file paths from all sources are gathered into the
                            // pathDonGiaTinh field without duplicates. Because this is a field,
                            // paths from earlier calls stay in it.
                            foreach (string entry in p.pathDonGiaTinh)
                            {
                                string path = pathDonGiaTinh.Find(delegate(string path_dgt) { return entry == path_dgt; });
                                if (HTKKFormater.isNullString(path)) pathDonGiaTinh.Add(entry);
                            }
                        }

                        // A new-format source without a data path or config path is skipped rather
                        // than treated as an error.
                        if (HTKKFormater.isNullString(p.pathDataDm) || HTKKFormater.isNullString(p.pathSaveInt))
                        {
                            continue;
                        }
                        // The saved data file is preferred, with pathSaveInt as the fallback when
                        // it does not exist on disk.
                        string path_file = p.pathSaveDataFile;
                        if (!File.Exists(path_file))
                            path_file = p.pathSaveInt;
                        string data = File.ReadAllText(path_file);
                        var dmConfig = ser.Deserialize<HTKKDanhmuc.dmconfig>(data);
                        data = File.ReadAllText(p.pathDataDm);
                        var dm = ser.Deserialize<HTKKDanhmuc.danhmuc>(data);
                        if (dm != null && dm.items.Count > 0 && dmConfig != null && dmConfig.dmcfs.Count > 0)
                        {
                            List<CatalogItem> lst = dm.items;
                            CatalogConfigEntry dmCb = null;
                            // The first config entry whose type equals the catalog's type is used;
                            // later matches are ignored.
                            foreach (var c in dmConfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(c.type) && c.type.Equals(dm.type))
                                {
                                    dmCb = c;
                                    break;
                                }
                            }

                            // This return ends the whole method, so items already gathered from
                            // other sources are discarded and the cache stays empty.
                            if (dmCb == null || dmCb.cells == null || dmCb.cells.Count == 0)
                                return null;

                            for (int i = 0; i < lst.Count; i++)
                            {
                                CatalogItem item = lst[i];
                                var item1 = item;
                                // An empty active string accepts every item. Otherwise an item is
                                // kept only when "~id~" appears in it. For example, active "~3~7~"
                                // keeps ids 3 and 7 but not 37.
                                if (HTKKFormater.isNullString(dmCb.active))
                                {
                                    lstData.Add(item);
                                }
                                else
                                {
                                    if (dmCb.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        lstData.Add(item);
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // For an old-format source, the saved data file is preferred, with
                        // pathSaveIntOld as the fallback.
                        string path_file = p.pathSaveDataFileOld;
                        if (!File.Exists(path_file))
                            path_file = p.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path_file);
                        XmlNodeList cells = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode cell in cells)
                        {
                            string pvValue = cell.Attributes["Value"].Value;
                            string[] pv = Regex.Split(pvValue, "###");
                            //1: Là cột có giá trị
                            if (pv[pv.Length - 1] == "1")
                            {
                                CatalogItem itemTinh = new CatalogItem();
                                itemTinh.id = pv[0];
                                itemTinh.ma = pv[1];
                                itemTinh.ten = pv[2];
                                itemTinh.dvt = pv[3];
                                itemTinh.thuesuat = pv[4];
                                // When declarationYear is "2019" and declarationPeriodType is "Y",
                                // every old-format row is skipped.
                                if (declarationYear.Equals("2019") && declarationPeriodType.Equals("Y")){
                                    continue;
                                }
                                lstData.Add(itemTinh);
                            }
                        }
                    }
                }

                //Lấy thêm danh sách BVMT
                if (lstData != null && lstData.Count > 0)
                {
                    //Lọc ds theo điều kiện khai
                    List<CatalogItem> lstDmdgt = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);

                    // The expansion edits a deep copy, so lstData stays unchanged while it is
                    // being iterated.
                    List<CatalogItem> lstTmpTaiNg = HTKKSerializer.Serializer.DeepCopy<List<CatalogItem>>(lstData);
                    foreach (CatalogItem item in lstData)
                    {
                        var item1 = item;
                        // These are the price entries whose idchuaNhom equals this item's id. Each
                        // one produces a separate variant of the item.
                        var items = lstDmdgt.FindAll(delegate(CatalogItem itemBVMT)
                        {
                            return itemBVMT.idchuaNhom.Equals(item1.id);
                        });
                        if (items != null && items.Count > 0)
                        {
                            CatalogItem itemCopy = lstTmpTaiNg.Find(delegate(CatalogItem item2) { return item2.id == item1.id; });
                            // The index is taken before any removal, so the variants are inserted
                            // where the original item stood.
                            int index = lstTmpTaiNg.FindIndex(delegate(CatalogItem item2) { return item2.id == item1.id; });
                            if (itemCopy != null)
                            {
                                //Chỉ xóa kê khai tháng
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    // For a monthly period the original item is removed and only
                                    // its variants remain. For other periods the original stays
                                    // after its variants.
                                    lstTmpTaiNg.Remove(itemCopy);
                                }
                            }
                            bool cqtgiam = false;
                            // Each variant is a deep copy of the item with that entry's cqtgia and
                            // isCqt set to true. Inserting at index + i keeps the entries' order.
                            // For example, with the original at 5 and two matches in a monthly
                            // period, the variants end up at 5 and 6.
                            for (int i = 0; i < items.Count; i++)
                            {
                                CatalogItem newItem = HTKKSerializer.Serializer.DeepCopy<CatalogItem>(item1);
                                newItem.cqtgia = items[i].cqtgia;
                                newItem.isCqt = true;
                                lstTmpTaiNg.Insert(index + i, newItem);
                            }
                            if (PeriodInfo.KieuKy == "M")
                                lstTmpTaiNg.Remove(itemCopy);
                        }
                    }

                    // The expanded list becomes the new source, and lstTmpTaiNg is emptied so the
                    // combobox list can be rebuilt from it.
                    lstData = HTKKSerializer.Serializer.DeepCopy<List<CatalogItem>>(lstTmpTaiNg);
                    lstTmpTaiNg = new List<CatalogItem>();
                    foreach (CatalogItem item in lstData)
                    {
                        CatalogItem itemCopy = HTKKSerializer.Serializer.DeepCopy<CatalogItem>(item);
                        // Items are grouped by exact name. A group of two or more is narrowed by
                        // getTaiNguyenForCombobox.
                        var itemcb = lstData.FindAll(delegate(CatalogItem item1) { return item1.ten == itemCopy.ten; });
                        if (itemcb != null && itemcb.Count > 1)
                        {
                            //Lọc tiếp cho combobox
                            itemCopy = GeneralFunctions.getTaiNguyenForCombobox(itemCopy, itemcb);
                            // When narrowing yields nothing, only the first item of the group is
                            // added, unchanged and without its level prefix. The other members add
                            // nothing.
                            if (itemCopy == null && item.id == itemcb[0].id)
                            {
                                lstTmpTaiNg.Add(HTKKSerializer.Serializer.DeepCopy<CatalogItem>(item));
                            }
                        }
                        if (itemCopy != null)
                        {
                            // A numeric level puts the output of HTKKFile.addSpace for that level
                            // in front of the name. A level that is empty or not a number leaves
                            // the name as it is.
                            if (!HTKKFormater.isNullString(itemCopy.level) && HTKKFormater.IsNumber(itemCopy.level))
                            {
                                itemCopy.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(itemCopy.level, 0)) + itemCopy.ten;
                            }
                            lstTmpTaiNg.Add(itemCopy);
                        }
                    }


                    for (int i = 0; i < lstTmpTaiNg.Count;i++ )
                    {
                        CatalogItem item = HTKKSerializer.Serializer.DeepCopy<CatalogItem>(lstTmpTaiNg[i]);
                        // The composite key joins id, ma, thuesuat, giatoithieu and cqtgia with
                        // "_", so variants that differ only in price get different keys. For
                        // example, id 12, ma A, thuesuat 5, an empty giatoithieu and cqtgia 100
                        // give "12_A_5__100".
                        string itemId = item.id + "_" + item.ma + "_" + item.thuesuat+"_"+item.giatoithieu+"_"+item.cqtgia;
                        // The array order is fixed for readers of dicDMKhoangSan: index 2 is the
                        // name, and indexes 5 and 6 hold the constants "0" and "1".
                        string[] pvTmp = new string[]{ itemId, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1", item.matieumuc,item.giatoithieu,item.giatoida };
                        item.id = itemId;
                        // A repeated key is skipped, so the first item with that key is the one
                        // kept.
                        if (dic.ContainsKey(itemId))
                        {
                            continue;
                        }
                        string tenDm = pvTmp[2];
                        dicCb.Add(itemId, tenDm);
                        dic.Add(itemId, pvTmp);
                        // The item's id is replaced by the composite key, so entries in _dmKSData
                        // match the dictionary keys.
                        _dmKSData.Add(item);
                    }

                }
                 // The fields are assigned even when nothing was gathered. The empty dictionary
                 // then does not count as cached, so the next call reads the sources again.
                 this.dicDMKhoangSan = dic;
                this.dicDMKhoangSanTmp = dicCb;
                return dicCb;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        /// <summary>
        /// Returns the list built by the last GetDMKhoangSanNew call that read files. Calls that
        /// returned cached data leave it unchanged.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Returns true only when the whole declaration period lies inside the item's range from
        /// cqthltu to cqthlden, with both ends inclusive. A missing range bound or a parse failure
        /// gives false.
        /// </summary>
        private bool kyKeKhaiTrongHL(CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool b = false;
            try
            {
                DateTime f, t;
                DateTime[] HLs = new DateTime[2];
                DateTime[] PeriodHLs = new DateTime[2];
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    // Both range bounds must be in dd/MM/yyyy format. If either is empty, the
                    // method returns false before the period is read.
                    PeriodHLs[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    PeriodHLs[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                string namKKTmp = PeriodInfo.Nam;
                string tungay = PeriodInfo.TuNgay;

                // The period start comes from TuNgay. If TuNgay is empty, it is the first day of
                // the TuThang month (MM/yyyy). If that is also empty, it is 1 January of Nam.
                if (!HTKKFormater.isNullString(tungay))
                {
                    f = DateTime.ParseExact(tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    tungay = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(tungay))
                    {
                        f = DateTime.ParseExact("01/" + tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        f = DateTime.ParseExact("01/01/" + namKKTmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
                HLs[0] = f;

                // The period end comes from DenNgay. If DenNgay is empty, it is the last day of
                // the DenThang month. If that is also empty, it is 31 December of Nam.
                tungay = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(tungay))
                {
                    t = DateTime.ParseExact(tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    tungay = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(tungay))
                    {
                        t = DateTime.ParseExact("01/" + tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        // The last day of the month is found by going to the first of the next
                        // month and stepping back one day. For February of a leap year this gives
                        // the 29th.
                        DateTime tmp = new DateTime(t.Year, t.Month, 1);
                        tmp = tmp.AddMonths(1);
                        t = tmp.AddDays(-1);
                    }
                    else
                    {
                        t = DateTime.ParseExact("01/12/" + namKKTmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime tmp = new DateTime(t.Year, t.Month, 1);
                        tmp = tmp.AddMonths(1);
                        t = tmp.AddDays(-1);
                    }
                }
                HLs[1] = t;

                if (HLs[0] >= PeriodHLs[0] && HLs[1] <= PeriodHLs[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // b is never changed, so any path that reaches here returns false.
            return b;
        }
        /// <summary>
        /// Uses the same parsing as GetDMKhoangSan and fills the same two fields. Whichever of the
        /// loaders runs first fills the cache that the other returns.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return this.dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicCb = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList cells = doc.GetElementsByTagName("Cell");
                foreach (XmlNode cell in cells)
                {
                    string pvValue = cell.Attributes["Value"].Value;
                    string[] pv = Regex.Split(pvValue, "###");
                    string pm_pv = pv[1];
                    string ten = pv[2];
                    // A repeated field-1 or field-2 value throws. The method then returns null and
                    // leaves the cache unchanged.
                    dicCb.Add(pm_pv, ten);
                    dic.Add(ten, pv);
                }
                this.dicDMKhoangSan = dic;
                this.dicDMKhoangSanTmp = dicCb;
                return dicCb;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }
    }
}
