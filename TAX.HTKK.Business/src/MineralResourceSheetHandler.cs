/*
 * Backs a mineral-resource declaration sheet. It loads mineral and unit catalogues from XML or
 * JSON files into in-memory dictionaries, then uses them when the sheet is bound, edited, imported
 * and validated. The catalogue loaders fill the dictionary fields that CellChange_0, Validate_0
 * and FinishImportXML read later, so a loader must run before those handlers for any lookup to
 * succeed. When a name is entered in column C, its code goes to column AV and a sub-item code goes
 * to column AW. Validation marks duplicate rows in pink and out-of-range prices in yellow, then
 * colours the sheet tab by the worst finding; each loader returns its cached dictionary while that
 * cache is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using System.Text.RegularExpressions;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using Newtonsoft.Json;
using FarPoint.Win;
using System.Drawing;
using HTKKDanhmuc;
using HTKKSerializer;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds catalogue dictionaries as instance state, so one handler instance must both load the
    /// catalogues and serve the sheet events that read them.
    /// </summary>
    public class MineralResourceSheetHandler
    {
        #region Internal fields
        /// <summary>
        /// Maps a lookup key to the split catalogue record. GetDMKhoangSan and GetDMKSBVMT key it
        /// by the display name (part 2 of the record), while GetDMKhoangSanNew keys it by the
        /// composite key it builds.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps a code or composite key to a display name. GetDMKhoangSan, GetDMKhoangSanNew and
        /// GetDMKSBVMT all test this one field as their cache, so whichever of them fills it first
        /// serves the others.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Unit catalogue keyed by a one-based running counter; filled once by GetDMDonVi.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();

        /// <summary>
        /// Keyed by display name (valueItem[2]), so it matches the text shown in column C. It has
        /// 10 entries per value, where index 7 is the sub-item code and indexes 8 and 9 are the min
        /// and max average price used in validation.
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps each composite key to its display name; used by GetDMKSBVMTNew as its cache and
        /// duplicate-key guard.
        /// </summary>
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Items accepted by GetDMKhoangSanNew, in load order, each with its id replaced by the
        /// composite key.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Items accepted by GetDMKSBVMTNew, in load order, each with its id replaced by the
        /// composite key.
        /// </summary>
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        private bool _isDmMoi = false;
        /// <summary>
        /// Compared, together with kieuKyKK, against fixed literals in GetDMKSBVMTNew to decide
        /// whether items from the older XML catalogue are skipped.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        #endregion
        #region Internal fields
        /// <summary>
        /// These six cells form three name/code pairs: the name cells are in column G and the code
        /// cells in column AV, on rows 46, 48 and 50. They are passed together to
        /// ThayDoiTinhTheoCQT and CheckTinhTheoCQT.
        /// </summary>
        private int[] cell09c = GeneralFunctions.ArrayCellId("G_46");
        private int[] cell09cMa = GeneralFunctions.ArrayCellId("AV_46");
        private int[] cell09b = GeneralFunctions.ArrayCellId("G_48");
        private int[] cell09bMa = GeneralFunctions.ArrayCellId("AV_48");
        private int[] cell09a = GeneralFunctions.ArrayCellId("G_50");
        private int[] cell09aMa = GeneralFunctions.ArrayCellId("AV_50");

        private int colMucPhi200 = HTKKFile.ColumnLettersToIndex("AH");

        /// <summary>
        /// Column letters become indexes that the code treats as one-based: every Cells access
        /// subtracts one, and iCol in CellChange_0 is compared to them directly.
        /// </summary>
        private int col2 = HTKKFile.ColumnLettersToIndex("C");
        private int col4 = HTKKFile.ColumnLettersToIndex("L");

        /// <summary>
        /// Column that receives the catalogue code (record part 1) of the chosen item; Validate_0
        /// reads it back to find price limits.
        /// </summary>
        private int col2Ma = HTKKFile.ColumnLettersToIndex("AV");
        /// <summary>
        /// Column that receives the sub-item code derived from the catalogue code.
        /// </summary>
        private int colTieuMuc = HTKKFile.ColumnLettersToIndex("AW");

        /// <summary>
        /// Each int array from ArrayCellId is read as [column, row] when indexing Cells, since
        /// index 1 is used as the row and index 0 as the column.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("I_15");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("H_15");
        #endregion
        #region AutoBindData
        /// <summary>
        /// Prepares the sheet when it is bound. It fetches the stored header for the taxpayer id.
        /// If the managing tax office passed in is non-empty and differs from the stored one, it
        /// resets the second table of the first sheet. It then lets ThayDoiTinhTheoCQT refresh the
        /// three location cell pairs from the stored office codes. Finally, it copies the
        /// settlement name and code into I_15 and H_15 when a settlement code is set.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            // The second argument is passed as true; the comparison below uses the maCQTQuanLy
            // value returned here.
            HTKKCMCTTinChungInfo cmtTTChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

            // Loại bỏ đi bố cục cũ trong sheet nếu maCQTQuanLy trong TTinChung có thay đổi
            if (!string.IsNullOrEmpty(TTinChung.maCQTQuanLy) && cmtTTChung.maCQTQuanLy != TTinChung.maCQTQuanLy)
            {
                // Tables[1] is the second table; DataLocationTemplateRowStart is one-based, hence
                // the -1 on every Cells access below.
                HTKKCMCTableInfo table0 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int tableStart0 = table0.Location.DataLocationTemplateRowStart;
                // Xóa toàn bộ các row cũ đi trừ 1 row đầu tiên
                if (table0.RowsValues.Count > 1)
                {
                    // Deletes every row after the first. For example, with 4 entered rows,
                    // RemoveDataRows is asked to remove 3 rows starting at the second row.
                    GeneralFunctions.RemoveDataRows(sView, 1, tableStart0 - 1, table0.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                }
                // Đặt lại giá trị mặc định cho từng cell của table0
                for (int rowValueIndex = 0; rowValueIndex < table0.RowsValues.Count; rowValueIndex++)
                {
                    // Writes each template cell's default value back into the row, then calls
                    // LockUnLockCol with one-based row and column to restore the cell's lock
                    // state.
                    foreach (HTKKCMCTableCellInfo cell in table0.RowsInfo.Cells)
                    {
                        sView.Cells[tableStart0 + rowValueIndex - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        GeneralFunctions.LockUnLockCol(sView, tableStart0 + rowValueIndex, cell.CellTemplate.ColIndex, true, false);
                    }
                }
            }
            // Runs after any reset, so the location cells are filled from the stored header even
            // when no reset happened.
            GeneralFunctions.ThayDoiTinhTheoCQT(cmtTTChung.maCQTCapCuc, cmtTTChung.maCQTNoiNop, sView, PeriodInfo, cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa, null, null, null, true);
            // Only a non-empty settlement code triggers the write, so an empty one leaves both
            // cells as they were.
            if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
            {
                sView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                sView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
            }
        }
        #endregion
        #region CellChange
        /// <summary>
        /// Cell thay đổi
        /// </summary>
        /// <param name="winFpSpread">Đối tượng Spread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai XML</param>
        /// <param name="TTinChung">Thông tinh tin chung</param>
        /// <param name="PeriodInfo">Kỳ khai thuế</param>
        /// <param name="iRow">Index row</param>
        /// <param name="iCol">Index column</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Only edits in the name column act; edits in any other column fall through without
            // change.
            try
            {
                SheetView v = winFpSpread.Sheets[0];
                if (iCol == col2)
                {
              
                    // Filled by TryGetValue, which sets it to null when the key is missing, so a
                    // miss never reuses an older record.
                    string[] v1;
                    // IS_DM_MOI equal to the string "1" selects the catalogue built by
                    // GetDMKSBVMTNew; a missing key or any other value selects dicDMKhoangSan.
                    bool isDmMoi = false;
                    if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                    {
                        string is_dm_moi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                        if (is_dm_moi == "1")
                            isDmMoi = true;
                    }
                    // Both dictionaries are looked up by the trimmed cell text, so the text must
                    // match the display-name key exactly, including any "( code )" suffix added
                    // for duplicate names.
                    if (isDmMoi)
                    {
                        // A cell text that is not a catalogue key, including an empty cell,
                        // leaves the code and sub-item cells unchanged.
                        dicDMKSBVMT.TryGetValue(v.Cells[(int)(iRow - 1), (int)(iCol - 1)].Text.Trim(), out v1);
                    }
                    else
                    {
                        dicDMKhoangSan.TryGetValue(v.Cells[(int)(iRow - 1), (int)(iCol - 1)].Text.Trim(), out v1);
                    }
                    // A record with three or more parts is taken as complete; part 1 is the
                    // catalogue code.
                    if (v1 != null && v1.Length > 2)
                    {                       
                        // The code is written to AV first, and the sub-item code is then derived
                        // from that same code and written to AW.
                        v.Cells[(int)(iRow - 1), col2Ma - 1].Value = v1[1];

                        // The literal "PBVMT" is passed unchanged, with the code, to pick the
                        // sub-item code.
                        string maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(v1[1], "PBVMT");
                        v.Cells[(int)(iRow - 1), colTieuMuc - 1].Value = maTieuMuc;
                    }

                }                
            }
            catch (Exception ex)
            {
                // Logs the error with the method name and rethrows, so the sheet event caller
                // still sees the failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Validating

        /// <summary>
        /// Returns true whenever Validate_0 finishes without throwing. Validation findings show
        /// only as cell and tab colours, never in the return value.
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
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every entered row of every table on the first sheet. Errors (pink) are duplicate
        /// rows and location cells that CheckTinhTheoCQT rejects. Warnings (yellow) are prices
        /// outside the catalogue range. ThanhCong holds the worst level found: 0 none, 1 warning, 2
        /// error. An error always overrides a warning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Local column indexes (one-based, like the fields) for name, quantity, price and
                // code.
                int col2 = HTKKFile.ColumnLettersToIndex("C");
                int colSanLuong = HTKKFile.ColumnLettersToIndex("V");
                int colGiabinh = HTKKFile.ColumnLettersToIndex("Y");
                int colMaKSBV = HTKKFile.ColumnLettersToIndex("AV");
                SheetView v1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo info1 = ToKhaiInfo.SheetInfos[0];
                int ThanhCong = 0;
                // The message texts come from cells on the sheet, read via GetMessage with these
                // cell ids.
                string mess2649 = HTKKFile.GetMessage(v1, GeneralFunctions.ArrayCellId("E_24"));
                string mess2650 = HTKKFile.GetMessage(v1, GeneralFunctions.ArrayCellId("E_25"));
                string mess2656 = HTKKFile.GetMessage(v1, GeneralFunctions.ArrayCellId("E_32"));
                HTKKCMCTTinChungInfo cmtTTChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result from the location check counts as an error and sets the level to 2
                // before any row is read.
                if (GeneralFunctions.CheckTinhTheoCQT(cmtTTChung.maCQTCapCuc, cmtTTChung.maCQTNoiNop, v1, PeriodInfo, cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa, null, null, null, true, false))
                    ThanhCong = 2;
                foreach (HTKKCMCTableInfo table1 in info1.Tables)
                {
                    /*
                    * RowsValues.Count: số dòng đã nhập
                    */
                    Int32 dataRowStart15 = table1.Location.DataLocationTemplateRowStart;
                    // RowsValues.Count is the number of entered rows, so one pass covers each of
                    // them.
                    for (int iExcel11 = 0; iExcel11 < table1.RowsValues.Count; iExcel11++)
                    {
                        // Earlier marks on the name, quantity and price cells are cleared first so
                        // that a fixed row loses its highlight. Columns C, V and Y are cleared.
                        HTKKFile.RemoveValidate(v1, dataRowStart15 + iExcel11 - 1, col2 - 1);
                        HTKKFile.RemoveValidate(v1, dataRowStart15 + iExcel11 - 1, colSanLuong - 1);
                        HTKKFile.RemoveValidate(v1, dataRowStart15 + iExcel11 - 1, colGiabinh - 1);
                        // kiểm tra check trùng dòng
                        string outString = v1.Cells[dataRowStart15 + iExcel11 - 1, col2 - 1].Text.Trim();
                        double Num1 = Convert.ToDouble(v1.Cells[dataRowStart15 + iExcel11 - 1, colSanLuong - 1].Value);
                        double Num2 = Convert.ToDouble(v1.Cells[dataRowStart15 + iExcel11 - 1, colGiabinh - 1].Value);
                        // The three columns and their current values form the match criteria: a
                        // row matches only if name, quantity and price all match. The numbers are
                        // passed as their default double-to-text form.
                        List<int> lstCheck = new List<int>();
                        lstCheck.Add(col2);
                        lstCheck.Add(colSanLuong);
                        lstCheck.Add(colGiabinh);
                        List<string> lstOutString = new List<string>();
                        lstOutString.Add(outString);
                        lstOutString.Add(Num1.ToString());
                        lstOutString.Add(Num2.ToString());
                        List<int> listIndex = GeneralFunctions.GetRowIndexInSViewByCompares(v1, table1, lstCheck, lstOutString);
                        // More than one matching row means this row repeats another. Each copy is
                        // checked in its own pass, so all copies get the pink mark.
                        if ((listIndex.Count) > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, dataRowStart15 + iExcel11 - 1, col2 - 1, mess2650);
                            HTKKFile.SetNodeBackGroundPink(v1, dataRowStart15 + iExcel11 - 1, colSanLuong - 1, mess2650);
                            HTKKFile.SetNodeBackGroundPink(v1, dataRowStart15 + iExcel11 - 1, colGiabinh - 1, mess2650);
                            ThanhCong = 2;
                        }

                        // The code written to AV by CellChange_0 links the row back to its
                        // catalogue record.
                        var maLoaiKhoangSan = v1.Cells[dataRowStart15 + iExcel11 - 1, colMaKSBV - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(maLoaiKhoangSan))
                        {
                            // Searches the BVMT catalogue values for the first record whose part 1
                            // equals the code. When several display names share a code, the first
                            // one in enumeration order supplies the limits.
                            var dmValue = dicDMKSBVMT.Values.FirstOrDefault(x => x[1] == maLoaiKhoangSan);
                            // Only a record with at least 10 parts has price limits at parts 8 and
                            // 9; records from GetDMKSBVMTNew have exactly 10.
                            if (dmValue != null && dmValue.Count() > 9)
                            {
                                // Both limits must be positive for the check to apply. For
                                // example, min 100 and max 500 flag 50 or 600, while 0 in either
                                // limit disables the check; a blank or non-numeric limit reads as 0.
                                if (ConvertHelpers.ConvertToDouble(dmValue[8]) > 0 && ConvertHelpers.ConvertToDouble(dmValue[9]) > 0
                                    && (Convert.ToDouble(Num2) > ConvertHelpers.ConvertToDouble(dmValue[9]) ||
                                    Convert.ToDouble(Num2) < ConvertHelpers.ConvertToDouble(dmValue[8])))
                                {
                                    // Price outside the range gets a yellow mark on the price cell
                                    // only.
                                    HTKKFile.SetNodeBackGroundYellow(v1, dataRowStart15 + iExcel11 - 1, colGiabinh - 1, mess2656);
                                    // A warning never lowers an error already found. An error
                                    // found in a later row still raises the level to 2.
                                    if (ThanhCong != 2)
                                        ThanhCong = 1;
                                }
                            }
                        }
                    }
                }
                // The tab colour shows the worst finding across all tables and rows.
                if (ThanhCong == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (ThanhCong == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // Logs with the method name and rethrows to the caller of the validation.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
        #region Function
        /// <summary>
        /// Load danh mục dùng chung
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            // A non-empty shared cache (possibly filled by another loader) is returned without
            // reading the file. An empty result is not cached, so the file is reloaded on the next
            // call.
            try
            {
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                // The new dictionaries are built locally and copied into the fields only after the
                // whole file parses, so a failure leaves the previous fields unchanged.
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument document = new XmlDocument();
                document.Load(pathFile);
                // Each "Cell" element carries one record in its "Value" attribute; a missing
                // attribute throws and the method returns null.
                XmlNodeList nodes = document.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    var value = node.Attributes["Value"].Value;
                    // Splits on the literal "###". For example, "a###b###c###1" gives
                    // ["a","b","c","1"]: b maps to c in dicTmp, and c maps to the whole array in
                    // dic.
                    string[] arrValue = Regex.Split(value, @"###");
                    var idnx = arrValue[1];
                    var idlt_cho = arrValue[2];
                    var ifactive = arrValue[arrValue.Length - 1];
                    // Only records whose last part is "1" are kept; a record with fewer than three
                    // parts throws before this test.
                    if (ifactive == "1")
                    {
                        // Add throws on a repeated key, so a duplicate code or name anywhere in
                        // the file makes the whole load return null.
                        dicTmp.Add(idnx, idlt_cho);
                        dic.Add(idlt_cho, arrValue);
                    }
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Returns null on any failure; the cached fields keep their earlier contents.
                return null;
            }
        }

        /// <summary>
        /// Load danh mục mới
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms)
        {
            try
            {
                // Set before the cache test, so even a cached call sets it.
                _isDmMoi = true;
                // Shares this cache with GetDMKhoangSan and GetDMKSBVMT, so an earlier XML load
                // makes this call return that result.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                _dmKSData = new List<CatalogItem>();
                List<CatalogItem> dataReturn = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                Serializer se = new Serializer();
                // A null or empty path list returns null without touching the fields.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                else
                {
                    // Each entry is read either from a JSON catalogue plus its JSON config (dmNew)
                    // or from an older XML file. Accepted items from all entries are gathered in
                    // dataReturn before any key is built.
                    foreach (var dm in pathDms)
                    {
                        if (dm == null)
                            continue;

                        if (dm.dmNew)
                        {
                            // A JSON entry without a data path or a base config path is skipped.
                            if
                                (HTKKFormater.isNullString(dm.pathDataDm)
                                || HTKKFormater.isNullString(dm.pathSaveInt))
                                continue;
                            // Prefers the saved config file, and falls back to pathSaveInt when it
                            // does not exist.
                            string pathConfig = dm.pathSaveDataFile;
                            if (!File.Exists(pathConfig))
                                pathConfig = dm.pathSaveInt;

                            string jsonConfig = System.IO.File.ReadAllText(pathConfig);
                            dmconfig dmconfig = se.Deserialize<dmconfig>(jsonConfig);
                            string jsonData = System.IO.File.ReadAllText(dm.pathDataDm);
                            danhmuc danhmuc = se.Deserialize<danhmuc>(jsonData);

                            // An empty catalogue or config is skipped without error; a null items
                            // or dmcfs list throws and the whole load returns null.
                            if (danhmuc != null
                                && danhmuc.items.Count > 0
                                && dmconfig != null
                                && dmconfig.dmcfs.Count > 0)
                            {
                                List<CatalogItem> listData = danhmuc.items;
                                CatalogConfigEntry dmcfDm = null;
                                // Picks the first config entry whose type equals the catalogue's
                                // type.
                                foreach (var data in dmconfig.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(data.type)
                                        && data.type.Equals(danhmuc.type))
                                    {
                                        dmcfDm = data;
                                        break;
                                    }
                                }
                                // A catalogue with no matching config, or a config with no cells,
                                // abandons the whole load with null, discarding items already
                                // gathered from earlier entries.
                                if (dmcfDm == null || dmcfDm.cells == null || dmcfDm.cells.Count == 0)
                                    return null;
                                for (int i = 0; i < listData.Count; i++)
                                {
                                    CatalogItem itemRoot = listData[i];
                                    // With no active list, an item is kept only when its check
                                    // text parses as true; text that is not a boolean throws and
                                    // the load returns null.
                                    if (HTKKFormater.isNullString(dmcfDm.active))
                                    {
                                        if (!HTKKFormater.isNullString(itemRoot.check)
                                            && Convert.ToBoolean(itemRoot.check))
                                        {
                                            dataReturn.Add(itemRoot);
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise, the active list is "~"-delimited ids. For
                                        // example, "~5~12~" keeps ids 5 and 12 but not 1 or 2,
                                        // because the tildes stop partial matches.
                                        if (dmcfDm.active.IndexOf("~" + itemRoot.id + "~") > -1)
                                        {
                                            dataReturn.Add(itemRoot);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Prefers the old saved file, and falls back to pathSaveIntOld when it
                            // does not exist.
                            string pathConfig = dm.pathSaveDataFileOld;
                            if (!File.Exists(pathConfig))
                                pathConfig = dm.pathSaveIntOld;

                            XmlDocument document = new XmlDocument();
                            document.Load(pathConfig);
                            XmlNodeList nodes = document.GetElementsByTagName("Cell");
                            // Every Cell record is kept, with no active flag test, and its first
                            // five parts fill id, code, name, unit and rate.
                            foreach (XmlNode node in nodes)
                            {
                                var value = node.Attributes["Value"].Value;
                                string[] arrValue = Regex.Split(value, @"###");
                                CatalogItem itemRoot = new CatalogItem();
                                itemRoot.id = arrValue[0];
                                itemRoot.ma = arrValue[1];
                                itemRoot.ten = arrValue[2];
                                itemRoot.dvt = arrValue[3];
                                itemRoot.thuesuat = arrValue[4];
                                dataReturn.Add(itemRoot);
                            }
                        }
                    }

                }
                if (dataReturn != null && dataReturn.Count > 0)
                {

                    // Turns each gathered item into a dictionary entry in list order, so on a
                    // repeated key the first item wins.
                    foreach (var data in dataReturn)
                    {
                        CatalogItem itemRoot = data;
                        string ten = itemRoot.ten;
                        // A name shared by several items gets its code appended. For example, two
                        // items named "Sand" with codes A1 and B2 become "Sand( A1 )" and "Sand(
                        // B2 )". An item with a null name throws here and the load returns null.
                        var listTen = dataReturn.FindAll(obj => obj.ten.Equals(ten));
                        if (listTen != null && listTen.Count > 1)
                        {
                            ten = ten + "( " + itemRoot.ma + " )";
                        }
                        // Composite key from id, code, rate, minimum price and tax-office price;
                        // null parts become empty text. For example, id 7, code K1, rate 5 and no
                        // prices give "7_K1_5__".
                        var keyItem = itemRoot.id + "_" + itemRoot.ma + "_" + itemRoot.thuesuat + "_" + itemRoot.giatoithieu + "_" + itemRoot.cqtgia;
                        // Seven parts: key, code, display name, unit, rate, and the constants "0"
                        // and "1".
                        string[] valueItem = new string[7];
                        valueItem[0] = keyItem;
                        valueItem[1] = itemRoot.ma;
                        valueItem[2] = ten;
                        valueItem[3] = itemRoot.dvt;
                        valueItem[4] = itemRoot.thuesuat;
                        valueItem[5] = "0";
                        valueItem[6] = "1";
                        // Overwrites the item's own id with the composite key, so items returned
                        // by GetItemDm_GetDMKhoangSan carry the key rather than the source id.
                        itemRoot.id = keyItem;
                        if (dic.ContainsKey(keyItem))
                        {
                            continue;
                        }
                        else
                        {
                            string key = valueItem[2];
                            dicTmp.Add(keyItem, key);
                            dic.Add(keyItem, valueItem);
                            _dmKSData.Add(itemRoot);
                        }
                    }
                }
                // The fields are replaced only after the full build succeeds.
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh sách danh mục khoáng sản mới
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            // Returns the list last built by GetDMKhoangSanNew, or an empty list if it has not
            // built one; a cached call does not rebuild it.
            return _dmKSData;
        }

        /// <summary>
        /// Load danh mục dùng chung
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // Returns the loaded units while any exist; an empty file is re-read on each call.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument document = new XmlDocument();
                document.Load(pathFile);
                // Reads the lowercase "value" attribute of each "Item" element; a missing
                // attribute throws and the method returns null.
                XmlNodeList nodes = document.GetElementsByTagName("Item");
                int totalIndex = 0;
                foreach (XmlNode node in nodes)
                {
                    var value = node.Attributes["value"].Value;
                    totalIndex++;
                    // Keys are a one-based running count, so three items get "1", "2" and "3" in
                    // document order and can never repeat.
                    dic.Add(totalIndex.ToString(), value);
                }
                dicDMDonVi = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Load danh mục dùng chung
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                // Tests and fills the same fields as GetDMKhoangSan, so whichever of the two runs
                // first supplies the cache for the other.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument document = new XmlDocument();
                document.Load(pathFile);
                XmlNodeList nodes = document.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    var value = node.Attributes["Value"].Value;
                    string[] arrValue = Regex.Split(value, @"###");
                    var idnx = arrValue[1];
                    var idlt_cho = arrValue[2];
                    // Unlike GetDMKhoangSan, there is no active flag test here, so every record is
                    // added; a repeated code or name still makes Add throw and returns null.
                    dicTmp.Add(idnx, idlt_cho);
                    dic.Add(idlt_cho, arrValue);
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Load danh mục mới
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                // Uses its own cache, dicDMKSBVMTTmp, separate from the one tested by the other
                // loaders.
                _isDmMoi = true;
                if (dicDMKSBVMTTmp.Count > 0) 
                    return dicDMKSBVMTTmp;
                _dmBVMTData = new List<CatalogItem>();
                List<CatalogItem> dataReturn = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                Serializer se = new Serializer();
                // A null or empty path list returns null and leaves dicDMKSBVMT unchanged.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (var dm in pathDms)
                    {
                        if (dm == null)
                            continue;

                        if (dm.dmNew)
                        {
                            if
                                (HTKKFormater.isNullString(dm.pathDataDm)
                                || HTKKFormater.isNullString(dm.pathSaveInt))
                                continue;
                            string pathConfig = dm.pathSaveDataFile;
                            if (!File.Exists(pathConfig))
                                pathConfig = dm.pathSaveInt;

                            string jsonConfig = System.IO.File.ReadAllText(pathConfig);
                            dmconfig dmconfig = se.Deserialize<dmconfig>(jsonConfig);
                            string jsonData = System.IO.File.ReadAllText(dm.pathDataDm);
                            danhmuc danhmuc = se.Deserialize<danhmuc>(jsonData);

                            if (danhmuc != null
                                && danhmuc.items.Count > 0
                                && dmconfig != null
                                && dmconfig.dmcfs.Count > 0)
                            {
                                List<CatalogItem> listData = danhmuc.items;
                                CatalogConfigEntry dmcfDm = null;
                                foreach (var data in dmconfig.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(data.type)
                                        && data.type.Equals(danhmuc.type))
                                    {
                                        dmcfDm = data;
                                        break;
                                    }
                                }
                                // A matching config entry with cells is required; otherwise the
                                // whole load returns null and the fields keep their earlier
                                // contents.
                                if (dmcfDm == null || dmcfDm.cells == null || dmcfDm.cells.Count == 0)
                                    return null;
                                for (int i = 0; i < listData.Count; i++)
                                {
                                    CatalogItem itemRoot = listData[i];
                                    if (HTKKFormater.isNullString(dmcfDm.active))
                                    {
                                        if (!HTKKFormater.isNullString(itemRoot.check)
                                            && Convert.ToBoolean(itemRoot.check))
                                        {
                                            dataReturn.Add(itemRoot);
                                        }
                                    }
                                    else
                                    {
                                        if (dmcfDm.active.IndexOf("~" + itemRoot.id + "~") > -1)
                                        {
                                            dataReturn.Add(itemRoot);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string pathConfig = dm.pathSaveDataFileOld;
                            if (!File.Exists(pathConfig))
                                pathConfig = dm.pathSaveIntOld;

                            XmlDocument document = new XmlDocument();
                            document.Load(pathConfig);
                            XmlNodeList nodes = document.GetElementsByTagName("Cell");
                            foreach (XmlNode node in nodes)
                            {
                                var value = node.Attributes["Value"].Value;
                                string[] arrValue = Regex.Split(value, @"###");
                                // Unlike GetDMKhoangSanNew, older XML records are kept only when
                                // their last part is "1".
                                if (arrValue[arrValue.Length - 1] == "1")
                                {
                                    CatalogItem itemRoot = new CatalogItem();
                                    itemRoot.id = arrValue[0];
                                    itemRoot.ma = arrValue[1];
                                    itemRoot.ten = arrValue[2];
                                    itemRoot.dvt = arrValue[3];
                                    itemRoot.thuesuat = arrValue[4];
                                    // When both fields equal the literals here, every older XML
                                    // record is skipped, leaving only the JSON catalogues.
                                    if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                    {
                                        continue;
                                    }
                                    dataReturn.Add(itemRoot);
                                }
                            }
                        }
                    }

                }
                if (dataReturn != null && dataReturn.Count > 0)
                {
                    foreach (var data in dataReturn)
                    {
                        CatalogItem itemRoot = data;
                        string ten = itemRoot.ten;
                        // Same duplicate-name rule as GetDMKhoangSanNew: a shared name gets "(
                        // code )" appended.
                        var listTen = dataReturn.FindAll(obj => obj.ten.Equals(ten));
                        if (listTen != null && listTen.Count > 1)
                        {
                            ten = ten + "( " + itemRoot.ma + " )";
                        }
                        var keyItem = itemRoot.id + "_" + itemRoot.ma + "_" + itemRoot.thuesuat + "_" + itemRoot.giatoithieu + "_" + itemRoot.cqtgia;
                        // Ten parts: the seven of GetDMKhoangSanNew, plus the sub-item code,
                        // minimum price and maximum price. Validate_0 reads the price bounds from
                        // parts 8 and 9.
                        string[] valueItem = new string[10];
                        valueItem[0] = keyItem;
                        valueItem[1] = itemRoot.ma;
                        valueItem[2] = ten;
                        valueItem[3] = itemRoot.dvt;
                        valueItem[4] = itemRoot.thuesuat;
                        valueItem[5] = "0";
                        valueItem[6] = "1";
                        valueItem[7] = itemRoot.matieumuc;
                        valueItem[8] = itemRoot.giatoithieu;
                        valueItem[9] = itemRoot.giatoida;
                        itemRoot.id = keyItem;
                        // A repeated composite key is skipped, so its item does not reach
                        // _dmBVMTData either.
                        if (dicTmp.ContainsKey(keyItem))
                        {
                            continue;
                        }
                        else
                        {
                            // Keyed by display name so CellChange_0 and FinishImportXML can look
                            // up the cell text directly.
                            string key = valueItem[2];
                            dicTmp.Add(keyItem, key);
                            // Two items can share a display name while their composite keys
                            // differ, for example two "Sand" items with code K1 and different
                            // rates. Both become "Sand( K1 )", so only the first reaches dic while
                            // both are listed in dicTmp and _dmBVMTData.
                            if (!dic.ContainsKey(key))
                            {
                                dic.Add(key, valueItem);
                            }
                            _dmBVMTData.Add(itemRoot);
                        }
                    }
                }
                // The fields are replaced only after the full build succeeds.
                dicDMKSBVMT = dic;
                dicDMKSBVMTTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh sách danh mục khoáng sản BVMT mới
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            // Returns the list last built by GetDMKSBVMTNew, or an empty list if it has not built
            // one.
            return _dmBVMTData;
        }

        /// <summary>
        /// After an XML import, refills the sub-item code of each entered row from its name, using
        /// the same catalogue choice as CellChange_0. Unlike the other sheet handlers, it logs
        /// errors without rethrowing, so a failed refill does not stop the import.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // This local shadows the field of the same name and points at AW, so the sub-item
                // code is written to AW here and the code column AV is left as imported.
                int col2Ma = HTKKFile.ColumnLettersToIndex("AW");
                int col2 = HTKKFile.ColumnLettersToIndex("C");
                HTKKCMCSheetInfo info1 = ToKhaiInfo.SheetInfos[0];

                SheetView v1 = winFpSpread.Sheets[0];

                string[] v1_Temp;
                // Declared outside the loops: once IS_DM_MOI is "1" for one row, the choice stays
                // on dicDMKSBVMT for the rest.
                bool isDmMoi = false;
                foreach (HTKKCMCTableInfo table1 in info1.Tables)
                {
                    /*
                    * RowsValues.Count: số dòng đã nhập
                    */
                    Int32 dataRowStart15 = table1.Location.DataLocationTemplateRowStart;
                    for (int iExcel11 = 0; iExcel11 < table1.RowsValues.Count; iExcel11++)
                    {
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string is_dm_moi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (is_dm_moi == "1")
                                isDmMoi = true;
                        }
                        if (isDmMoi)
                        {
                            // A row whose name is not in the catalogue keeps its sub-item code,
                            // and the remaining rows are still updated.
                            dicDMKSBVMT.TryGetValue(v1.Cells[dataRowStart15 + iExcel11 - 1, col2 - 1].Text.Trim(), out v1_Temp);
                        }
                        else
                        {
                            // TryGetValue resets v1_Temp to null on a miss, so a row never reuses
                            // the record from the previous row.
                            dicDMKhoangSan.TryGetValue(v1.Cells[dataRowStart15 + iExcel11 - 1, col2 - 1].Text.Trim(), out v1_Temp);
                        }
                        if (v1_Temp != null && v1_Temp.Length > 2)
                        {
                            // Derives the sub-item from the record's code (part 1) in the same way
                            // as CellChange_0.
                            string maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(v1_Temp[1],"PBVMT");
                            v1.Cells[dataRowStart15 + iExcel11 - 1, col2Ma - 1].Value = maTieuMuc;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs only; the import continues and any rows after the failure keep their
                // imported values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
