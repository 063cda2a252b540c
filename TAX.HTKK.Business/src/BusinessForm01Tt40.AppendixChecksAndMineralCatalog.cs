/*
 * Checks two sheets of a spreadsheet-based declaration and builds a cached mineral catalog for it.
 * Validate_1 and Validate_2 read error-code texts from column E of the last sheet, mark failing
 * cells pink with those codes and colour the sheet's tab pink, yellow or white from the result.
 * GetDMKhoangSan, GetDMKSBVMT and GetDMKhoangSanNew all fill the shared fields dicDMKhoangSan and
 * dicDMKhoangSanTmp and return the latter. Once that dictionary has entries, each of them returns
 * it unchanged, so the first loader to succeed decides the catalog. GetItemDm_GetDMKhoangSan
 * exposes the item list that GetDMKhoangSanNew builds.
 */
using System;
using System.Collections.Generic;
using HTKKDanhmuc;
using System.Linq;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;


namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        /// <summary>
        /// Validates the table on sheet 1 against the layout in ToKhaiInfo.SheetInfos[1]; TTinChung
        /// and PeriodInfo are not read here. Every failing check adds a 1 to listTongKetDM, and any
        /// 1 raises the warning level to 2 before the tab is coloured.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validate du lieu to khai
            int indexWarning = 0;
            // TryGetValue leaves indexWarning at 0 when key 1 is missing; a level of 1 from the
            // caller turns the tab yellow unless an error below raises it.
            levelWarning.TryGetValue(1, out indexWarning);
            // Every column number from ColumnLettersToIndex and every template row start is
            // reduced by 1 before indexing cells, because the cell indexer is zero-based; the
            // error-code rows here are already zero-based indices.
            string errCodeKiemTraMasothue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeNoEqualTokhaiChinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeDataNotNull = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodedoubleData = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeDoubleMasothue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeComboboxKhongHopLe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[74, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeComboboxKhongTonTai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[73, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            //  1 Nhóm 13   
            List<int> listTongKetDM = new List<int>();
            /******************** Khoi tao  ***************************/
            SheetView sheet_Nhom13 = winFpSpread.Sheets[1];
            try
            {

                HTKKCMCSheetInfo sheetInfo_nhom13 = ToKhaiInfo.SheetInfos[1];  //nhom 13 o sheet
                // A missing sheet description returns before the tab is coloured, so the tab keeps
                // whatever colour it had.
                if (sheetInfo_nhom13 == null) { return; }
                int colmaSoThue13 = HTKKFile.ColumnLettersToIndex("D");
                int colTenKhoanSan13 = HTKKFile.ColumnLettersToIndex("K");
                int colMaSoThueHopDong13 = HTKKFile.ColumnLettersToIndex("G");
                int colSanLuongKhaiThac13 = HTKKFile.ColumnLettersToIndex("N");
                int colIdKhoanSan13 = HTKKFile.ColumnLettersToIndex("W");
                /******* Xoa validate *******************************/
                HTKKCMCTableInfo table_Ngnm = sheetInfo_nhom13.Tables[0];
                HTKKCMCDataLocation location_Ngnm = table_Ngnm.Location;
                int vitriBatDauTableNgang = location_Ngnm.DataLocationTemplateRowStart;

                // Clearing the four checked columns on every row first means each run starts from
                // unmarked cells; the checks below only mark failures and never clear them.
                for (int index = 0; index < table_Ngnm.RowsValues.Count; index++)
                {
                    HTKKFile.RemoveValidate(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colmaSoThue13 - 1, false);// ma so thue
                    HTKKFile.RemoveValidate(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colMaSoThueHopDong13 - 1, false);// ma so thue hop dong
                    HTKKFile.RemoveValidate(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colTenKhoanSan13 - 1, false);// ten khoan san
                    HTKKFile.RemoveValidate(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colSanLuongKhaiThac13 - 1, false);// san luong khai thac
                }
                /*******************************************************************/
                List<string> dsKeyGetDuplicate = new List<string>();

                for (int index = 0; index < table_Ngnm.RowsValues.Count; index++)
                {
                    string maSoThue13 = sheet_Nhom13.Cells[vitriBatDauTableNgang + index - 1, colmaSoThue13 - 1].Text;
                    string maSoThueHopDong13 = sheet_Nhom13.Cells[vitriBatDauTableNgang + index - 1, colMaSoThueHopDong13 - 1].Text;
                    // maTinh13 is read from column K, the same column that the duplicate key, the
                    // empty check and the combobox check use.
                    string maTinh13 = sheet_Nhom13.Cells[vitriBatDauTableNgang + index - 1, colTenKhoanSan13 - 1].Text;
                    double dSanLuongKhaiThac = Convert.ToDouble(sheet_Nhom13.Cells[vitriBatDauTableNgang + index - 1, colSanLuongKhaiThac13 - 1].Value);
                    string key = "";
                    /******  Check trùng mã số thuế */
                    // build chuỗi 
                    key = GeneralFunctions.FormatKey(maSoThueHopDong13, maTinh13);
                    if (dsKeyGetDuplicate.Contains(key) == false)
                        dsKeyGetDuplicate.Add(key);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colMaSoThueHopDong13 - 1, errCodeDoubleMasothue, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colTenKhoanSan13 - 1, errCodeDoubleMasothue, 0);
                        listTongKetDM.Add(1);
                    }
                    // The checks are independent, so one cell can be marked more than once and one
                    // row can add several 1s; only the presence of a 1 matters at the end.
                    if (HTKKFormater.isNullString(maSoThue13) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colmaSoThue13 - 1, errCodeDataNotNull, 0);
                        listTongKetDM.Add(1);
                    }
                    // check mã số thuế hợp đồng
                    if (HTKKFormater.isNullString(maSoThueHopDong13) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colMaSoThueHopDong13 - 1, errCodeDataNotNull, 0);
                        listTongKetDM.Add(1);
                    }
                    else if (ValidateBase.CheckMaSoThue(maSoThueHopDong13) == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colMaSoThueHopDong13 - 1, errCodeKiemTraMasothue, 0);
                        listTongKetDM.Add(1);
                    }
                    // A quantity of exactly zero is reported with the not-null code; negative
                    // quantities pass this check.
                    if (dSanLuongKhaiThac == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colSanLuongKhaiThac13 - 1, errCodeDataNotNull, 0);
                        listTongKetDM.Add(1);
                    }
                    // check ten khoang san
                    if (HTKKFormater.isNullString(maTinh13) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet_Nhom13, vitriBatDauTableNgang + index - 1, colTenKhoanSan13 - 1, errCodeDataNotNull, 0);
                        listTongKetDM.Add(1);
                    }
                }
                // The combobox check is given column K for the displayed text and column W for its
                // id, side by side. Any nonzero error count returned by ValidateCombobox flags the
                // sheet once.
                List<int> listColCombobox = new List<int>();
                listColCombobox.Add(colTenKhoanSan13);
                List<int> listColId = new List<int>();
                listColId.Add(colIdKhoanSan13);
                int soLoiCombobox = GeneralFunctions.ValidateCombobox(sheet_Nhom13, table_Ngnm, listColCombobox, listColId, errCodeComboboxKhongTonTai, errCodeComboboxKhongHopLe, "");
                if (soLoiCombobox > 0)
                    listTongKetDM.Add(1);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers never see it.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

            // Scanning for a 1 turns any recorded error into level 2; with no errors the level
            // stays at the value taken from levelWarning.
            for (int i = 0; i < listTongKetDM.Count; i++)
            {
                if (listTongKetDM[i] == 1)
                {
                    indexWarning = 2;
                    break;
                }
            }
            //Call ham check 1 lan cho sheet
            if (indexWarning == 2)
                sheet_Nhom13.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
            else if (indexWarning == 1)
                sheet_Nhom13.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
            else
                sheet_Nhom13.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
        }

        //sheet 1m
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validate du lieu to khai
            int indexWarning = 0;
            // Validate_2 checks every table on sheet 2 against ToKhaiInfo.SheetInfos[2]; like
            // Validate_1 it starts from levelWarning[1] and reads its codes from column E of the
            // last sheet.
            levelWarning.TryGetValue(1, out indexWarning);

            string csoKyKeKhaiTapTrung = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeNoEqualTokhaiChinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errorDataNotNull = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string errCodeDataTiengOrder = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // errCodDatahoTroChi is the code put on negative values in columns R and T.
            string errCodDatahoTroChi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            List<int> listTongKet = new List<int>();
            /******************** Khoi tao  ***************************/
            SheetView sheet_Nhom1M = winFpSpread.Sheets[2];
            // Unlike Validate_1, the tab colouring sits inside this try, so an exception or the
            // early return leaves the tab colour unchanged.
            try
            {
                HTKKCMCSheetInfo sheetInfo_Nhom1M = ToKhaiInfo.SheetInfos[2];  //nhom 1l,1m,2m,3m o sheet
                if (sheetInfo_Nhom1M == null) { return; }
                int col_MaKhoangSan1M = HTKKFile.ColumnLettersToIndex("C");
                int col_ten_khoangsan = HTKKFile.ColumnLettersToIndex("G");
                int col_dvt = HTKKFile.ColumnLettersToIndex("H");
                int col_thue_suat_1M_2M = HTKKFile.ColumnLettersToIndex("I");
                int col_dg_MucThueTT = HTKKFile.ColumnLettersToIndex("L");
                int col_MTMTT_CQThueGia = HTKKFile.ColumnLettersToIndex("N");
                int col_GiaTriO = HTKKFile.ColumnLettersToIndex("O");
                int col_GiaTriQ = HTKKFile.ColumnLettersToIndex("Q");
                int col_ChiPhiR = HTKKFile.ColumnLettersToIndex("R");
                int col_HoTroChiPhiVanChuyen = HTKKFile.ColumnLettersToIndex("T");
                // Every table on the sheet is checked with the same columns, each starting at its
                // own template row.
                for (int i = 0; i < sheetInfo_Nhom1M.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table_nhom1M = sheetInfo_Nhom1M.Tables[i];  //nhom 1l,1m,2m,3m o sheet
                    HTKKCMCDataLocation table_location1M = table_nhom1M.Location;  //nhom 1l,1m,2m,3m o sheet
                    int vitriBatDauTable = table_location1M.DataLocationTemplateRowStart;  //nhom 1l,1m,2m,3m o sheet
                    List<HTKKCMCRowValue> rows1M = table_nhom1M.RowsValues; //nhom 1l,1m,2m,3m o sheet
                    Dictionary<string, string> _OnUpFile = new Dictionary<string, string>();
                    for (int index = 0; index < rows1M.Count; index++)
                    {
                        // Code and name are trimmed, so a cell holding only spaces counts as
                        // empty.
                        string maDanhMuc = sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_MaKhoangSan1M - 1].Text.Trim();
                        string tenKhoangSan = sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_ten_khoangsan - 1].Text.Trim();
                        double dvt = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_dvt - 1].Value);
                        double thueSuat = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_thue_suat_1M_2M - 1].Value);
                        double dongiaMTMTT = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_dg_MucThueTT - 1].Value);
                        double mttt_cqthue = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_MTMTT_CQThueGia - 1].Value);
                        double giaTriO = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_GiaTriO - 1].Value);
                        double giaTriQ = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_GiaTriQ - 1].Value);
                        double chiPhiR = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_ChiPhiR - 1].Value);
                        double doValueCTieu28 = Convert.ToDouble(sheet_Nhom1M.Cells[vitriBatDauTable + index - 1, col_HoTroChiPhiVanChuyen - 1].Value);
                        /******* Validate *********/
                        string key = "";

                        // Each check either marks its cell pink and records 1, or clears that
                        // cell's mark and records 0, so no separate clearing pass is needed; the
                        // recorded 0s never change the result.
                        if (HTKKFormater.isNullString(maDanhMuc) == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet_Nhom1M, vitriBatDauTable + index - 1, col_MaKhoangSan1M - 1, errorDataNotNull, 0);
                            listTongKet.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet_Nhom1M, vitriBatDauTable + index - 1, col_MaKhoangSan1M - 1, false);
                            listTongKet.Add(0);
                        }
                        if (HTKKFormater.isNullString(tenKhoangSan) == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet_Nhom1M, vitriBatDauTable + index - 1, col_ten_khoangsan - 1, errorDataNotNull, 0);
                            listTongKet.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet_Nhom1M, vitriBatDauTable + index - 1, col_ten_khoangsan - 1, false);
                            listTongKet.Add(0);
                        }
                        // Columns R and T may be zero; only negative values fail. For example, -1
                        // is marked and 0 is cleared.
                        if (chiPhiR < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet_Nhom1M, vitriBatDauTable + index - 1, col_ChiPhiR - 1, errCodDatahoTroChi, 0);
                            listTongKet.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet_Nhom1M, vitriBatDauTable + index - 1, col_ChiPhiR - 1, false);
                            listTongKet.Add(0);
                        }
                        if (doValueCTieu28 < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet_Nhom1M, vitriBatDauTable + index - 1, col_HoTroChiPhiVanChuyen - 1, errCodDatahoTroChi, 0);
                            listTongKet.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet_Nhom1M, vitriBatDauTable + index - 1, col_HoTroChiPhiVanChuyen - 1, false);
                            listTongKet.Add(0);
                        }
                    }
                }
                // Any 1 raises the level to 2. Otherwise the incoming level decides the colour: 1
                // gives yellow, and any other value gives white.
                for (int i = 0; i < listTongKet.Count; i++)
                {
                    if (listTongKet[i] == 1)
                    {
                        indexWarning = 2;
                        break;
                    }
                }
                //Call ham check 1 lan cho sheet
                if (indexWarning == 2)
                    sheet_Nhom1M.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (indexWarning == 1)
                    sheet_Nhom1M.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sheet_Nhom1M.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Loads the mineral catalog from an XML file whose Cell elements carry '###'-separated
        /// Value attributes. dicDMKhoangSanTmp maps segment 1 to segment 2, the name.
        /// dicDMKhoangSan maps that name to all segments.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // A non-empty cached dictionary is returned as is, so pathFile is ignored after
                // the first successful load by any of the three loaders.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, the document does not fetch external resources
                // such as DTDs while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList lists = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in lists)
                {
                    // Each Cell needs a Value attribute with at least three segments, or indexing
                    // throws. For example, a Value of 'x###K01###Than' gives the entry K01 to Than
                    // in one dictionary and Than to all three segments in the other.
                    string value = node.Attributes["Value"].Value;
                    string[] items = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string id = items[1];
                    string ten = items[2];
                    // Dictionary.Add throws on a repeated id or name. The catch then returns null,
                    // and both caches keep their earlier contents because they are assigned only
                    // after the loop.
                    dicTmp.Add(id, ten);
                    dic.Add(ten, items);
                }

                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Builds the catalog from a list of path sets. Each set is either a new-format serialized
        /// catalog with its config, or an old-format XML file. Entries are then expanded by
        /// province price records, one entry is kept per name, and each is keyed by a composite id.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            string idDataTable = "###0103###020101###020302###020303###0301###0302###0303###0304###0401###0402###0403###0404###0405###0702###07030101###07030102###07030201###07030202###090201###090202###090204###090205###";
            try
            {
                // _isDmMoi is set before the cache check, so it becomes true even when cached data
                // is returned.
                _isDmMoi = true;
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                // _dmKSData is reset before the path checks. A null or empty pathDms therefore
                // returns null with the item list already emptied, while a cache hit above leaves
                // the earlier list in place.
                _dmKSData = new List<CatalogItem>();
                List<CatalogItem> items = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm p in pathDms)
                {
                    // Null entries in the list are skipped.
                    if (p == null) continue;
                    if (p.dmNew)
                    {
                        if (p.pathDonGiaTinh != null && p.pathDonGiaTinh.Count > 0)
                        {
                            // Province price file paths are collected across all entries into the
                            // pathDonGiaTinh field, each added when not already there; they are
                            // used after the loop.
                            foreach (string s in p.pathDonGiaTinh)
                            {
                                string dgT = pathDonGiaTinh.Find(t => t == s);
                                if (HTKKFormater.isNullString(dgT))
                                    pathDonGiaTinh.Add(s);
                            }
                        }
                        // An entry without a catalog data path or an initial config path
                        // contributes only its price paths.
                        if (HTKKFormater.isNullString(p.pathDataDm) || HTKKFormater.isNullString(p.pathSaveInt))
                        {
                            continue;
                        }
                        //Kiem tra voi file save ra
                        string pathDFile = p.pathSaveDataFile;
                        // The saved config file is preferred; when it does not exist, the initial
                        // config at pathSaveInt is read instead.
                        if (!File.Exists(pathDFile))
                            pathDFile = p.pathSaveInt;
                        string text = File.ReadAllText(pathDFile);
                        HTKKDanhmuc.dmconfig dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(text);
                        text = File.ReadAllText(p.pathDataDm);
                        HTKKDanhmuc.danhmuc danhmuc = serializer.Deserialize<HTKKDanhmuc.danhmuc>(text);

                        // A missing or empty catalog or config skips this entry without error.
                        if (danhmuc != null && danhmuc.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<CatalogItem> iList = danhmuc.items;
                            CatalogConfigEntry dmCheck = null;
                            // The first config entry whose type equals the catalog's type governs
                            // the filtering.
                            foreach (CatalogConfigEntry dm in dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dm.type) && dm.type.Equals(danhmuc.type))
                                {
                                    dmCheck = dm;
                                    break;
                                }
                            }
                            // A missing matching config, or one without cells, aborts the whole
                            // load with null and leaves the caches as they were.
                            if (dmCheck == null || dmCheck.cells == null || dmCheck.cells.Count == 0)
                                return null;

                            for (int i = 0; i < iList.Count; i++)
                            {
                                CatalogItem iT = iList[i];
                                // An empty active string keeps every item. Otherwise active is a
                                // tilde-delimited id list. For example, '~3~7~' keeps items with
                                // id 3 and id 7 but not id 37.
                                if (HTKKFormater.isNullString(dmCheck.active))
                                {
                                    items.Add(iT);
                                }
                                else
                                {
                                    if (dmCheck.active.IndexOf("~" + iT.id + "~") > -1)
                                    {
                                        items.Add(iT);
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        //Kiem tra voi file save ra
                        string pathDFileOld = p.pathSaveDataFileOld;
                        // Old-format entries read the saved XML file, falling back to
                        // pathSaveIntOld when it does not exist.
                        if (!File.Exists(pathDFileOld))
                            pathDFileOld = p.pathSaveIntOld;
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.XmlResolver = null;
                        xDoc.Load(pathDFileOld);
                        XmlNodeList lists = xDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in lists)
                        {
                            string value = node.Attributes["Value"].Value;
                            // Segments 0 to 4 become id, ma, ten, dvt and thuesuat; only rows
                            // whose last segment is '1' are taken.
                            string[] dm = System.Text.RegularExpressions.Regex.Split(value, "###");
                            if (dm[dm.Length - 1] == "1")
                            {
                                CatalogItem iT = new CatalogItem();
                                iT.id = dm[0];
                                iT.ma = dm[1];
                                iT.ten = dm[2];
                                iT.dvt = dm[3];
                                iT.thuesuat = dm[4];
                                // taxYear and periodType are fields of the class. When they are
                                // '2019' and 'Y', every old-format row is skipped, so that entry
                                // adds no items.
                                if (taxYear.Equals("2019") && periodType.Equals("Y"))
                                {
                                    continue;
                                }
                                items.Add(iT);
                            }

                        }

                    }
                }
                // With no items gathered, the caches are still replaced below with empty
                // dictionaries. A later call then loads again, because the cached count is 0.
                if (items != null && items.Count > 0)
                {
                    // Price records for the collected province files and the period are matched to
                    // each item: a record's mst must equal the item's ids, and its maks must equal
                    // the item's ma.
                    List<CatalogItem> dmTaiNguyen = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    List<CatalogItem> dsKhoangSanUpTmp = HTKKSerializer.Serializer.DeepCopy(items);
                    //Tim dam muc khoang san da up theo bang gia tinh
                    foreach (CatalogItem iT in items)
                    {
                        List<CatalogItem> iTs = dmTaiNguyen.FindAll(t => t.mst.Equals(iT.ids) && t.maks.Equals(iT.ma));
                        if (iTs != null && iTs.Count > 0)
                        {
                            // Each matched item is replaced in the working copy by one deep copy
                            // per price record. Each copy carries that record's cqtgia and isCqt =
                            // true and is inserted from the item's old position onward.
                            CatalogItem kSUp = dsKhoangSanUpTmp.Find(t => t.ma.Equals(iT.ma) && t.ids.Equals(iT.ids));
                            int index = dsKhoangSanUpTmp.FindIndex(t => t.ma.Equals(iT.ma) && t.ids.Equals(iT.ids));
                            if (kSUp != null)
                            {
                                //Remove khoan san cu
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    dsKhoangSanUpTmp.Remove(kSUp);
                                }
                            }
                            bool isBreak = false;
                            for (int d = 0; d < iTs.Count; d++)
                            {
                                CatalogItem dm_Insert = HTKKSerializer.Serializer.DeepCopy(iT);
                                dm_Insert.cqtgia = iTs[d].cqtgia;
                                dm_Insert.isCqt = true;
                                dsKhoangSanUpTmp.Insert(index + d, dm_Insert);
                            }
                            dsKhoangSanUpTmp.Remove(kSUp);
                        }
                    }
                    // The expanded list becomes items, and the working list is emptied and reused
                    // to collect one entry per name.
                    items = HTKKSerializer.Serializer.DeepCopy(dsKhoangSanUpTmp);
                    dsKhoangSanUpTmp = new List<CatalogItem>();
                    //Tìm kiếm trùng tên, get cái nào có level cao nhất xuống
                    foreach (CatalogItem iT in items)
                    {
                        CatalogItem iTCheck = HTKKSerializer.Serializer.DeepCopy(iT);
                        // Items sharing a name are resolved by
                        // GeneralFunctions.getTaiNguyenForCombobox. When it returns null, only
                        // entries whose id equals the first match's id are kept, without level
                        // prefix. When it returns an item, that item is added once for each entry
                        // sharing the name, and the duplicate-id check further down drops the
                        // repeats.
                        List<CatalogItem> iTs = items.FindAll(t => t.ten.Equals(iTCheck.ten));
                        if (iTs != null && iTs.Count > 1)
                        {
                            iTCheck = GeneralFunctions.getTaiNguyenForCombobox(iTCheck, iTs);
                            if (iTCheck == null)
                            {
                                if (iT.id == iTs[0].id)
                                {
                                    dsKhoangSanUpTmp.Add(HTKKSerializer.Serializer.DeepCopy(iT));
                                }
                            }
                        }
                        if (iTCheck != null)
                        {
                            //Kieusap xep lai
                            if (!HTKKFormater.isNullString(iTCheck.level) && HTKKFormater.IsNumber(iTCheck.level))
                            {
                                // A numeric level prefixes the name with the text
                                // HTKKFile.addSpace returns for that level; a missing or
                                // non-numeric level leaves the name as is.
                                iTCheck.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(iTCheck.level, 0)) + iTCheck.ten;
                            }
                            dsKhoangSanUpTmp.Add(iTCheck);
                        }
                    }
                    for (int i = 0; i < dsKhoangSanUpTmp.Count; i++)
                    {
                        CatalogItem iT = HTKKSerializer.Serializer.DeepCopy(dsKhoangSanUpTmp[i]);
                        // The composite id joins id, ma, thuesuat, giatoithieu and cqtgia with
                        // underscores. For example, 5, K01, 10, empty and 200 give
                        // '5_K01_10__200'. This keeps price variants of one mineral apart, and a
                        // repeated id is skipped so each variant appears once.
                        string id = iT.id + "_" + iT.ma + "_" + iT.thuesuat + "_" + iT.giatoithieu + "_" + iT.cqtgia;
                        // Each value array holds id, ma, ten, dvt, thuesuat, the fixed '0' and
                        // '1', matieumuc, giatoithieu and giatoida, in that order. Both caches are
                        // keyed by the composite id here, whereas GetDMKhoangSan keys
                        // dicDMKhoangSan by name.
                        string[] items_ = new string[] { id, iT.ma, iT.ten, iT.dvt, iT.thuesuat, "0", "1", iT.matieumuc, iT.giatoithieu, iT.giatoida };
                        iT.id = id;
                        if (dic.ContainsKey(id))
                            continue;
                        string t = items_[2];
                        dicTmp.Add(id, t);
                        dic.Add(id, items_);
                        // _dmKSData receives the copy whose id is the composite id, in the same
                        // order as the dictionary entries.
                        _dmKSData.Add(iT);
                    }
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the item list last built by GetDMKhoangSanNew, with composite ids; the other
        /// loaders do not touch it.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Returns true when the whole declaration period lies inside the item's validity window,
        /// cqthltu to cqthlden, with both ends inclusive. A missing bound or an unparsable date
        /// gives false.
        /// </summary>
        private bool kyKeKhaiTrongHL(CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool kq = false;
            try
            {
                DateTime dt;
                DateTime[] kyKeKhai = new DateTime[2];
                DateTime[] hieuLucFrAndTo = new DateTime[2];

                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    // All dates are parsed with the dd/MM/yyyy pattern and the current culture.
                    hieuLucFrAndTo[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    hieuLucFrAndTo[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                string nam = PeriodInfo.Nam;

                // The period start comes from TuNgay. If TuNgay is empty, it is the first day of
                // TuThang, given as MM/yyyy. If both are empty, it is 1 January of Nam.
                string tungay = PeriodInfo.TuNgay;
                if (!HTKKFormater.isNullString(tungay))
                {
                    dt = DateTime.ParseExact(tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    tungay = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(tungay))
                    {
                        dt = DateTime.ParseExact("01/" + tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        dt = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
                kyKeKhai[0] = dt;

                string denngay = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(denngay))
                {
                    dt = DateTime.ParseExact(denngay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    // Without DenNgay, the period end is the last day of DenThang. For example,
                    // '02/2024' parses to 01/02/2024, moves one month to 01/03/2024 and steps back
                    // one day to 29/02/2024.
                    denngay = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(denngay))
                    {
                        dt = DateTime.ParseExact("01/" + denngay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime dGG = new DateTime(dt.Year, dt.Month, 1);
                        dGG = dGG.AddMonths(1);
                        dt = dGG.AddDays(-1);
                    }
                    else
                    {
                        // With no month given, the same month-end step turns 01/12 of Nam into
                        // 31/12.
                        dt = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime dGG = new DateTime(dt.Year, dt.Month, 1);
                        dGG = dGG.AddMonths(1);
                        dt = dGG.AddDays(-1);
                    }
                }
                kyKeKhai[1] = dt;

                // Partial overlap fails. For example, a period from 01/01 to 31/12 checked against
                // a window starting 01/07 returns false.
                if (kyKeKhai[0] >= hieuLucFrAndTo[0] && kyKeKhai[1] <= hieuLucFrAndTo[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
            // kq stays false, so reaching this return means the period is not fully inside the
            // window.
            return kq;
        }
        /// <summary>
        /// Uses the same parsing and caching as GetDMKhoangSan and shares its cache fields, so
        /// whichever loader first fills the cache decides what both return afterwards.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList lists = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in lists)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] items = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string id = items[1];
                    string ten = items[2];
                    dicTmp.Add(id, ten);
                    dic.Add(ten, items);
                }

                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
    }
}
