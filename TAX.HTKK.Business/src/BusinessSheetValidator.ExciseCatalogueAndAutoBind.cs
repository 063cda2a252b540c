/*
 * Builds a catalogue of codes, names and percentage rates and adjusts which cells of a declaration
 * spreadsheet are editable, what they hold and whether they keep formulas. The two catalogue
 * loaders read either XML cell lists or JSON catalogue and config files. They fill a
 * code-to-display-name dictionary and a display-name-to-fields dictionary and store both in the
 * shared fields dicDMThueDBTmp and dicDMThueDB. Once dicDMThueDBTmp holds entries, later calls to
 * either loader return it without reading any file. The other three methods use the
 * HTKKCMCToKhaiInfo layout to find rows and static cells by path and write directly to the
 * FarPoint sheets. Every method logs and swallows its exceptions, so a failure leaves any cells
 * already changed in their new state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HTKKSerializer;
using HTKKDanhmuc;

namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        /// <summary>
        /// Loads the catalogue from one XML file whose Cell elements carry a Value attribute of
        /// fields joined by "###". It returns the cached dictionary when one exists and null when
        /// the file is missing or anything throws. Otherwise it returns a new code-to-display-name
        /// dictionary, which also replaces both cache fields.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string filePath = pathFile;
                // The cache is only trusted when it has entries; an empty result from an earlier
                // load leaves Count at 0, so the file is read again on the next call.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> dmvp = new Dictionary<string, string[]>();
                Dictionary<string, string> dmvdb = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // Setting XmlResolver to null stops the XML loader from resolving external DTDs or
                // entities referenced by the file.
                xmlDoc.XmlResolver = null;
                if (!File.Exists(filePath))
                    return null;
                xmlDoc.Load(filePath);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodes)
                {
                    // A Cell element without a Value attribute throws here, and the whole load
                    // then returns null.
                    string value = node.Attributes["Value"].Value;
                    string[] arrValue = Regex.Split(value, "###");
                    // Only entries with at least five fields are used. For a value
                    // "a###b###c###d###e" the key is "b" and the display name is "c (e%)"; the
                    // name and rate are trimmed, but the key is not.
                    if (arrValue.Length > 4)
                    {
                        string mvp = arrValue[1];
                        string tvp = arrValue[2].Trim() + " (" + arrValue[4].Trim() + "%)";
                        // When a code or a display name repeats, the first entry read wins and
                        // later ones are dropped silently; the name-keyed map stores the whole
                        // split array.
                        if ((!dmvdb.ContainsKey(mvp)))
                            dmvdb.Add(mvp, tvp);
                        if ((!dmvp.ContainsKey(tvp)))
                            dmvp.Add(tvp, arrValue);
                    }
                }

                // Both caches are replaced together so the name-keyed field map stays in step with
                // the code map returned to the caller.
                dicDMThueDB = dmvp;
                dicDMThueDBTmp = dmvdb;

                return dmvdb;
            }
            catch (Exception exception)
            {
                // Any failure, including an unreadable or malformed file, is logged under this
                // method's name and reported to the caller as null, leaving both caches unchanged.
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Builds the same two dictionaries as GetDMThueTieuThuDB, but from a list of sources. Each
        /// source is either a JSON catalogue with a JSON config (dmNew) or an older XML cell list.
        /// Entries from all sources go into one pair of dictionaries, the first occurrence of a
        /// code or name wins, and the caches are written only after every source has been read.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                CatalogItem resultItem;
                Dictionary<string, string[]> dmvp = new Dictionary<string, string[]>();
                Dictionary<string, string> dmvdb = new Dictionary<string, string>();

                var ser = new Serializer();

                // A null or empty source list returns null without touching the caches.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }

                    if (pathDm.dmNew)
                    {
                        // A new-format source is skipped when HTKKFormater.isNullString reports
                        // either its catalogue path or its fallback config path as empty.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        // The config comes from pathSaveDataFile when that file exists, otherwise
                        // from pathSaveInt; the catalogue itself always comes from pathDataDm.
                        string filePath = pathDm.pathSaveDataFile;

                        if (!File.Exists(filePath))
                            filePath = pathDm.pathSaveInt;

                        // If the chosen config file does not exist either, File.ReadAllText throws
                        // and the whole method returns null.
                        var jsonString = File.ReadAllText(filePath);

                        dmconfig dmcf = ser.Deserialize<dmconfig>(jsonString);

                        jsonString = File.ReadAllText(pathDm.pathDataDm);

                        danhmuc dmvt = ser.Deserialize<danhmuc>(jsonString);

                        // A source whose catalogue has no items, or whose config has no entries,
                        // adds nothing, and the loop moves on to the next source.
                        if (dmvt != null && dmvt.items.Count > 0 && dmcf != null && dmcf.dmcfs.Count > 0)
                        {
                            List<CatalogItem> items = dmvt.items;

                            CatalogConfigEntry dmcfTmp = null;
                            // Uses the first config entry whose type equals the catalogue's type.
                            foreach (CatalogConfigEntry s in dmcf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(s.type) && s.type.Equals(dmvt.type))
                                {
                                    dmcfTmp = s;
                                    break;
                                }
                            }

                            // A missing match, or a match without cells, ends the whole method
                            // with null. Entries gathered from earlier sources are discarded and
                            // neither cache is updated.
                            if (dmcfTmp == null || dmcfTmp.cells == null || dmcfTmp.cells.Count == 0)
                                return null;

                            for (int k = 0; k < items.Count; k++)
                            {
                                CatalogItem dmItem = items[k];

                                resultItem = dmItem;

                                string[] arrValue;

                                // With no active list, an item qualifies when its check parses as
                                // true through Convert.ToBoolean and its code starts with "1".
                                // Because of Convert.ToBoolean, "True" also counts, and a
                                // non-boolean string throws so the method returns null.
                                if (HTKKFormater.isNullString(dmcfTmp.active))
                                {
                                    if (!HTKKFormater.isNullString(dmItem.check) && Convert.ToBoolean(dmItem.check))
                                    {
                                        if (dmItem.ma.StartsWith("1"))
                                        {
                                            string maItem, tenItem;
                                            // Each selected item is stored as seven fields: id,
                                            // code, name, unit, rate, then the constants "0" and
                                            // "1". The name gets " (rate %)" only when a rate
                                            // exists, so name "X" with rate "10" becomes "X (10
                                            // %)", with a space before the percent sign, unlike
                                            // GetDMThueTieuThuDB.
                                            arrValue = new string[] { dmItem.id, dmItem.ma, dmItem.ten, dmItem.dvt, dmItem.thuesuat, "0", "1" };
                                            maItem = arrValue[1];
                                            tenItem = arrValue[2];
                                            if (!string.IsNullOrEmpty(dmItem.thuesuat))
                                            {
                                                tenItem = tenItem + " (" + dmItem.thuesuat + " %)";
                                            }
                                            // GeneralFunctions.GetParentDanhMuc receives both
                                            // dictionaries by reference, with the item's parent
                                            // code and the whole item list. It runs before the
                                            // item is added, so anything it inserts under the same
                                            // key takes precedence.
                                            GeneralFunctions.GetParentDanhMuc(ref dmvdb, ref dmvp, dmItem.macha, dmvt.items);
                                            if ((!dmvdb.ContainsKey(maItem)))
                                                dmvdb.Add(maItem, tenItem);
                                            if ((!dmvp.ContainsKey(tenItem)))
                                                dmvp.Add(tenItem, arrValue);
                                        }
                                    }
                                }
                                else
                                {
                                    // With an active list, the item's id must appear wrapped in
                                    // tildes (id "12" needs "~12~" somewhere in the list). Its
                                    // code must start with "1", and check must be exactly the
                                    // lowercase string "true".
                                    if (dmcfTmp.active.IndexOf("~" + dmItem.id + "~") > -1)
                                    {
                                        if (dmItem.ma.StartsWith("1") && "true".Equals(dmItem.check))
                                        {
                                            string maItem, tenItem;
                                            arrValue = new string[] { dmItem.id, dmItem.ma, dmItem.ten, dmItem.dvt, dmItem.thuesuat, "0", "1" };
                                            maItem = arrValue[1];
                                            tenItem = arrValue[2];
                                            if (!string.IsNullOrEmpty(dmItem.thuesuat))
                                            {
                                                tenItem = tenItem + " (" + dmItem.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dmvdb, ref dmvp, dmItem.macha, dmvt.items);
                                            if ((!dmvdb.ContainsKey(maItem)))
                                                dmvdb.Add(maItem, tenItem);
                                            if ((!dmvp.ContainsKey(tenItem)))
                                                dmvp.Add(tenItem, arrValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format sources read an XML cell list from pathSaveDataFileOld,
                        // falling back to pathSaveIntOld when the first file does not exist.
                        string filePath = pathDm.pathSaveDataFileOld;

                        if (!File.Exists(filePath))
                            filePath = pathDm.pathSaveIntOld;

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(filePath);
                        XmlNodeList nodes = xmlDoc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in nodes)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arrValue = Regex.Split(value, "###");
                            if (arrValue.Length > 2)
                            {
                                // An old-format entry is kept only when its code field starts with
                                // "1" and its last field is "1". For
                                // "a###101###Name###u###5###0###1" the key is "101" and the
                                // display name is "Name (5 %)"; with an empty fifth field the name
                                // stays "Name".
                                if (arrValue[1].StartsWith("1") && arrValue[arrValue.Length - 1] == "1")
                                {
                                    string mvp = arrValue[1];
                                    string tvp = arrValue[2].Trim();
                                    string ma = arrValue[4].Trim();
                                    if (!string.IsNullOrEmpty(ma))
                                    {
                                        tvp = tvp + " (" + ma + " %)";
                                    }

                                    if ((!dmvdb.ContainsKey(mvp)))
                                        dmvdb.Add(mvp, tvp);
                                    if ((!dmvp.ContainsKey(tvp)))
                                        dmvp.Add(tvp, arrValue);
                                }
                            }


                        }
                    }
                }

                // Caches are written only after every source succeeds. An empty result is cached,
                // but because its Count is 0 it does not stop the next call from reloading.
                dicDMThueDB = dmvp;
                dicDMThueDBTmp = dmvdb;

                return dmvdb;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return null;
            }
        }

        /// <summary>
        /// Decides which numeric cells in the detail table (the first table of the second sheet
        /// layout) can be edited. Letter-based column indexes and template row starts are both
        /// reduced by 1 when addressing sView.Cells.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int idxColG = HTKKFile.ColumnLettersToIndex("G");
                int idxColU = HTKKFile.ColumnLettersToIndex("U");

                int idxColN = HTKKFile.ColumnLettersToIndex("N");
                int idxColO = HTKKFile.ColumnLettersToIndex("O");

                int idxColH = HTKKFile.ColumnLettersToIndex("H");
                int idxColK = HTKKFile.ColumnLettersToIndex("K");
                int idxColM = HTKKFile.ColumnLettersToIndex("M");
                int idxColNN = HTKKFile.ColumnLettersToIndex("N");
                int idxColOO = HTKKFile.ColumnLettersToIndex("O");
                int idxColP = HTKKFile.ColumnLettersToIndex("P");
                int idxColR = HTKKFile.ColumnLettersToIndex("R");
                int idxColT = HTKKFile.ColumnLettersToIndex("T");
                int idxColUU = HTKKFile.ColumnLettersToIndex("U");
                int idxColV = HTKKFile.ColumnLettersToIndex("V");
                // Only yearly periods compare each row's column H amount, scaled by the number of
                // months declared, against 100,000,000.
                if (PeriodInfo.KieuKy == "Y")
                {
                    // Months are counted inclusively from kyKKhaiTuThang to kyKKhaiDenThang, both
                    // in "MM/yyyy" form. From 01/2023 to 12/2023 this gives 0*12 + 11 + 1 = 12;
                    // from 07/2023 to 06/2024 it gives 12 - 1 + 1 = 12.
                    double deltaMonth = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12 + (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month) + 1;

                    var tableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
                    for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                    {
                        var textH = GeneralFunctions.GetValueCustom(sView, tableInfo.Location.DataLocationTemplateRowStart + row, idxColH,
                            "NumberCellType");
                        // Below the threshold, columns K, M, N and O are set to 0 and locked;
                        // otherwise they are unlocked and keep their values. With 12 months, H =
                        // 8,000,000 gives 96,000,000 and locks the row, while H = 9,000,000 gives
                        // 108,000,000 and unlocks it.
                        if (ConvertHelpers.ConvertToDouble(textH) * deltaMonth < 100000000)
                        {
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColK - 1].Value = 0;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColK - 1].Locked = true;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColM - 1].Value = 0;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColM - 1].Locked = true;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColNN - 1].Value = 0;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColNN - 1].Locked = true;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColOO - 1].Value = 0;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColOO - 1].Locked = true;
                        }
                        else
                        {
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColK - 1].Locked = false;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColM - 1].Locked = false;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColNN - 1].Locked = false;
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + row - 1, idxColOO - 1].Locked = false;
                        }
                    }
                }

                string nam = PeriodInfo.Nam;
                string thang = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string ky = PeriodInfo.KieuKy;
                // This second pass runs after the first and for every period type. For yearly
                // periods after 2018 it therefore locks column M again, even on rows the threshold
                // check just unlocked.
                int rowCount = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count;
                for (int row = 0; row < rowCount; row++)
                {
                    int rRow = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart + row - 1;
                    // For Y, Q, M and D periods, column M is set to the string "0" and locked, and
                    // column P is set to "0" but left editable. This applies to any year after
                    // 2018, plus the fourth quarter of 2018 for Q and month 8 of 2018 onward for M
                    // or D. Earlier periods and other period types leave both columns untouched.
                    if (ky.Equals("Y"))
                    {
                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                        {
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
                        }
                    }
                    else if (ky.Equals("Q"))
                    {
                        if ((ConvertHelpers.ConvertToInt(nam, 0) > 2018) || (ConvertHelpers.ConvertToInt(nam, 0) == 2018
                                && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                        {
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
                        }
                    }
                    else if (ky.Equals("M") || ky.Equals("D"))
                    {
                        if ((ConvertHelpers.ConvertToInt(nam, 0) > 2018) || (ConvertHelpers.ConvertToInt(nam, 0) == 2018
                                && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                        {
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[rRow, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Cells already zeroed, locked or unlocked before a failure keep their new state.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Makes the summary input cells on the first sheet editable and locks two total cells.
        /// SheetInfos[2] must be non-null for anything to happen, yet every cell touched is on
        /// sheet 0 and is located through SheetInfos[0].
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                var sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo != null)
                {
                    SheetView activeSheetView = winFpSpread.Sheets[0];

                    var sheetInfox = ToKhaiInfo.SheetInfos[0];

                    // The col30b to col33d fields hold a position as [column, row], so index 1 is
                    // passed as the row and index 0 as the column.
                    activeSheetView.Cells[col30b[1], col30b[0]].Locked = false;
                    activeSheetView.Cells[col31b[1], col31b[0]].Locked = false;
                    activeSheetView.Cells[col32b[1], col32b[0]].Locked = false;
                    activeSheetView.Cells[col33b[1], col33b[0]].Locked = false;
                    activeSheetView.Cells[col30d[1], col30d[0]].Locked = false;
                    activeSheetView.Cells[col31d[1], col31d[0]].Locked = false;
                    activeSheetView.Cells[col32d[1], col32d[0]].Locked = false;
                    activeSheetView.Cells[col33d[1], col33d[0]].Locked = false;

                    // The first and last tables of the layout are skipped; in every other table,
                    // column idxCol_W is unlocked on each data row.
                    for (int i = 1; i < sheetInfox.Tables.Count - 1; i++)
                    {
                        HTKKCMCTableInfo tb = sheetInfox.Tables[i];
                        int idxStart = tb.Location.DataLocationTemplateRowStart - 1;
                        for (int j = 0; j < tb.RowsValues.Count; j++)
                        {
                            activeSheetView.Cells[idxStart + j, idxCol_W].Locked = false;
                        }
                    }

                    //        Neu ve bao ve moi truong thi check o nao duoc nhap du lieu
                    var x = sheetInfox.StaticCells.Find(s => s.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong"));
                    // If either path is not found, Find returns null and the lock below throws.
                    // The exception is logged, and the unlocks already made stay in place.
                    var y = sheetInfox.StaticCells.Find(s => s.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong"));
                    activeSheetView.Cells[y.CellTemplate.RowIndex - 1, y.CellTemplate.ColIndex - 1].Locked = true;
                    activeSheetView.Cells[x.CellTemplate.RowIndex - 1, x.CellTemplate.ColIndex - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reset các giá trị tham chiếu khi nhấn F5
        /// </summary>
        /// <param name="actionType">1 là F4, 2 là F5</param>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                // The cells are reached through sView.FpSpread.Sheets[0], the first sheet of the
                // spread that owns sheet 1, not through sView itself. Only actionType 2 changes
                // anything; 1 and any other value leave the sheets as they are.
                SheetView sView = winFpSpread.Sheets[1];
                if (actionType == 2)
                {
                    string parent2 = "PLuc_01_1_BK_CNKD/ct19";
                    string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                    string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                    string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                    string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                    string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                    string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                    string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                    string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";

                    string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";

                    // Nine static cells of the first sheet are looked up by XML path: ct30 to ct33
                    // in both revenue groups, plus ct35. A path missing from StaticCells yields
                    // null, and the first access to it throws, which is logged and ends the reset.
                    HTKKCMCCellInfo cellInfo30a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path30a));
                    HTKKCMCCellInfo cellInfo30c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path30c));

                    HTKKCMCCellInfo cellInfo31a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path31a));
                    HTKKCMCCellInfo cellInfo31c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path31c));

                    HTKKCMCCellInfo cellInfo32a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path32a));
                    HTKKCMCCellInfo cellInfo32c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path32c));

                    HTKKCMCCellInfo cellInfo33a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path33a));
                    HTKKCMCCellInfo cellInfo33c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(path33c));

                    HTKKCMCCellInfo cellInfoTK35 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(s => s.Path.Equals(pathTK35));

                    // Formulas are emptied before any value is written, so each of these cells
                    // ends up holding a plain 0 rather than a recalculated result.
                    sView.FpSpread.Sheets[0].Cells[cellInfo30a.CellTemplate.RowIndex - 1, cellInfo30a.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo30c.CellTemplate.RowIndex - 1, cellInfo30c.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo31a.CellTemplate.RowIndex - 1, cellInfo31a.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo31c.CellTemplate.RowIndex - 1, cellInfo31c.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo32a.CellTemplate.RowIndex - 1, cellInfo32a.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo32c.CellTemplate.RowIndex - 1, cellInfo32c.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo33a.CellTemplate.RowIndex - 1, cellInfo33a.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfo33c.CellTemplate.RowIndex - 1, cellInfo33c.CellTemplate.ColIndex - 1].Formula = "";
                    sView.FpSpread.Sheets[0].Cells[cellInfoTK35.CellTemplate.RowIndex - 1, cellInfoTK35.CellTemplate.ColIndex - 1].Formula = "";

                    sView.FpSpread.Sheets[0].Cells[cellInfo30a.CellTemplate.RowIndex - 1, cellInfo30a.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo30c.CellTemplate.RowIndex - 1, cellInfo30c.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo31a.CellTemplate.RowIndex - 1, cellInfo31a.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo31c.CellTemplate.RowIndex - 1, cellInfo31c.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo32a.CellTemplate.RowIndex - 1, cellInfo32a.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo32c.CellTemplate.RowIndex - 1, cellInfo32c.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo33a.CellTemplate.RowIndex - 1, cellInfo33a.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfo33c.CellTemplate.RowIndex - 1, cellInfo33c.CellTemplate.ColIndex - 1].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[cellInfoTK35.CellTemplate.RowIndex - 1, cellInfoTK35.CellTemplate.ColIndex - 1].Value = 0;

                    // The b and d cells from ct30 to ct34 are zeroed by their stored position
                    // only, and their formulas are not cleared. ct34 is included here, although
                    // AutoBindData_2 does not unlock it.
                    sView.FpSpread.Sheets[0].Cells[col30b[1], col30b[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col30d[1], col30d[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col31b[1], col31b[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col31d[1], col31d[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col32b[1], col32b[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col32d[1], col32d[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col33b[1], col33b[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col33d[1], col33d[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col34b[1], col34b[0]].Value = 0;
                    sView.FpSpread.Sheets[0].Cells[col34d[1], col34d[0]].Value = 0;

                }
                else if (actionType == 1)
                {

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
