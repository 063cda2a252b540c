/*
 * Loads a catalogue of entries from XML or JSON files and uses it to drive a FarPoint spreadsheet
 * form. When a catalogue value is chosen or an amount is edited, it fills and locks cells in the
 * row. It marks bad rows by colouring cells and the sheet tab, and it rewrites entry codes in the
 * form's XML on import and export. Both catalogue loaders fill two shared dictionaries: one maps a
 * key to its display text, the other maps a key to its array of fields. GetDMKhoangSanNew also
 * fills a list of catalogue items. The cell handlers, FinishImportXML, Validate_0 and getDonGia
 * all read this shared state, so a loader must run first or they find nothing to match; the XML
 * code conversion also acts only after GetDMKhoangSanNew has run, because it alone sets the flag
 * they check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using HTKKDanhmuc;
using HTKKSerializer;
using System.Globalization;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Only the catalogue fields persist between calls; each handler receives the spread and the
    /// form info as arguments. One instance therefore keeps its loaded catalogue for every later
    /// call.
    /// </summary>
    public class Tain02Nckt205
    {
        /// <summary>
        /// Entries share the keys of dicDMKhoangSanTmp. Each array holds ma at index 1, the display
        /// text at 2, dvt at 3 and thuesuat at 4, and the cell handlers fill a row from these
        /// indexes.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Filled by GetDMDonVi with keys that are the 1-based position of each Item element,
        /// written as a string. Once the dictionary is non-empty, later calls return it as is.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Maps each key to its display text and is what both catalogue loaders return. A non-empty
        /// dictionary makes either loader return it at once without reading any file, so the first
        /// successful load stays for the life of the instance.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Danh sách danh mục khoáng sản khi đọc từ data.int
        /// Chỉ dùng khi mục danh mục trên HTKK là danh mục mới
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Only GetDMKhoangSanNew sets this, and nothing here sets it back to false. While it is
        /// false, convertId2Ma and convertMa2Id do nothing.
        /// </summary>
        private bool _isDmMoi = false;

        #region BUSSINESS
        //hàm tự động khi người dùng mở tờ khai
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Khóa cột số thuế
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2014)
                {
                    // Only the first sheet is handled. For years before 2014 the AH cell of every
                    // table row is locked. A year that does not parse converts to 0, so it also
                    // locks the column.
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    int colSTTIndex = HTKKFile.ColumnLettersToIndex("AH");
                    for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                    {
                        HTKKCMCTableInfo tabInfo = sInfo.Tables[iTable];
                        HTKKCMCDataLocation dataLocationInfo_Cur = tabInfo.Location;
                        // DataLocationTemplateRowStart is a 1-based sheet row and
                        // ColumnLettersToIndex is used as 1-based, while Cells takes 0-based
                        // indexes; that is why both row and column get -1. Row i of a table is at
                        // start + i.
                        int datarownum = dataLocationInfo_Cur.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> lRowsValues = tabInfo.RowsValues;
                        for (int iRow = 0; iRow < lRowsValues.Count; iRow++)
                        {
                            sView.Cells[datarownum + iRow - 1, colSTTIndex - 1].Locked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure under the method name and rethrows it, so the caller still sees
                // it; every method with this catch does the same.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs while a cell in the first sheet is being edited. Only column G is handled: a G
        /// value equal to a catalogue entry's display text fills F, P, AA and V for that row.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , Int64 iRow, Int64 iCol)
        {
            try
            {
                //Lấy sheet hiện tại
                SheetView sView = winFpSpread.Sheets[0];

                int col_mkhoangsan = HTKKFile.ColumnLettersToIndex("F");
                int col_tenKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col_DVT = HTKKFile.ColumnLettersToIndex("P");
                int col_DonGia = HTKKFile.ColumnLettersToIndex("V");
                int col_ThueSuat = HTKKFile.ColumnLettersToIndex("AA");
                int col_MucMienThue = HTKKFile.ColumnLettersToIndex("AD");
                int col_SoThue = HTKKFile.ColumnLettersToIndex("AH");
                // The tab is reset to white and the mark on the G cell is cleared before matching.
                // A value that now matches an entry with a non-zero dmItem[4], or matches nothing,
                // is therefore left without an old pink mark.
                if (iCol == col_tenKhoangSan)
                {
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, col_tenKhoangSan - 1, false);
                    // Entries are tried in dictionary order and the first match wins. An empty
                    // catalogue leaves the row unchanged.
                    foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                    {
                        string[] dmItem = item.Value;
                        if (dmItem.Length > 3)
                        {
                            // Both sides are trimmed before comparing. In the new catalogue the
                            // display text may include bracketed values, so G has to equal that
                            // whole text, not only ten.
                            if (dmItem[2].Trim() == sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                            {
                                // A dmItem[4] that converts to 0, or fails to parse, marks G pink
                                // with E_24 and turns the tab pink. The row is still filled below.
                                if (ConvertHelpers.ConvertToInt(dmItem[4], 0) == 0)//the suat =0
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col_tenKhoangSan - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                }
                                string key = item.Key;
                                // The full catalogue key is written to the code column, as the
                                // import does; the export turns it back into the code.
                                sView.Cells[(int)iRow - 1, col_mkhoangsan - 1].Text = key;
                                sView.Cells[(int)iRow - 1, col_DVT - 1].Text = dmItem[3];
                                sView.Cells[(int)iRow - 1, col_ThueSuat - 1].Text = dmItem[4];
                                double donGia = getDonGia(item.Key);
                                // getDonGia finds the item by this key and returns its cqtgia, or
                                // 0 if it has none. Choosing a G value therefore also sets or
                                // clears V.
                                sView.Cells[(int)iRow - 1, col_DonGia - 1].Value = donGia;
                                // P is unlocked once a match is found; CellClick_0 locks it again
                                // while F is empty.
                                sView.Cells[(int)iRow - 1, col_DVT - 1].Locked = false;
                                break;
                            }
                            else
                            {
                                // Reached for each entry that does not match. AA is left editable
                                // only for the fixed literal compared here and is locked for any
                                // other value. The test does not depend on the entry, so repeats
                                // give the same result. If the very first entry matches, AA keeps
                                // its earlier lock state.
                                if (sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim().Equals("Tài nguyên khác"))
                                {
                                    sView.Cells[(int)iRow - 1, col_ThueSuat - 1].Locked = false;
                                }
                                else
                                {
                                    sView.Cells[(int)iRow - 1, col_ThueSuat - 1].Locked = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Runs after a cell value in the first sheet changes. A change to S, V, AA or AD rewrites
        /// the AH formula for that row. A positive V clears AD, restores AA and re-checks V; a
        /// positive AD zeroes AA and V. The row is then computed by one branch of the formula or
        /// the other.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , Int64 iRow, Int64 iCol)
        {
            try
            {
                //Lấy sheet hiện tại
                SheetView sView = winFpSpread.Sheets[0];

                int col_mkhoangsan = HTKKFile.ColumnLettersToIndex("F");
                int col_tenKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col_DVT = HTKKFile.ColumnLettersToIndex("P");
                int col_DonGia = HTKKFile.ColumnLettersToIndex("V");
                int col_ThueSuat = HTKKFile.ColumnLettersToIndex("AA");
                int col_MucMienThue = HTKKFile.ColumnLettersToIndex("AD");
                int col_TongSanLuong = HTKKFile.ColumnLettersToIndex("S");
                int col_SoThue = HTKKFile.ColumnLettersToIndex("AH");
                // ### is replaced by the 1-based row number, so the formula reads that row's own
                // cells. With V positive and AD 0 it computes S × V × AA / 100, otherwise S × AD.
                // Example: S=1000, V=50000, AA=10, AD=0 gives ROUND(1000*50000*10/100,0) =
                // 5000000; with AD=200 it gives 200000.
                string sFormulaTaxAmount = @"IF(AND(V###>0,AD###=0),ROUND(S###*V###*AA###/100,0),ROUND(S###*AD###,0))";
                // The formula is written again on every change to one of its inputs, so AH always
                // follows them.
                if(iCol == col_TongSanLuong || iCol == col_DonGia || iCol == col_ThueSuat || iCol == col_MucMienThue)
                {
                    sView.Cells[(int)iRow - 1, col_SoThue - 1].Formula = sFormulaTaxAmount.Replace("###", iRow.ToString());
                }
                if (iCol == col_DonGia)
                {
                   // GetValueCustom takes the 1-based row and column, unlike Cells, so no -1 is
                   // applied here.
                   string valDonGia = GeneralFunctions.GetValueCustom(sView, (int)iRow, (int)iCol, "NumberCellType");
                    if (ConvertHelpers.ConvertToDouble(valDonGia) > 0)
                    {
                        // Setting AD to 0 first keeps the formula on its V branch, and
                        // validateTaiNguyen then sees AD as 0 when it checks V.
                        sView.Cells[(int)iRow - 1, col_MucMienThue - 1].Text = "0";
                        // AA is copied back from the first entry whose display text equals G. This
                        // undoes the 0 written when AD was entered. With no match, AA stays as it
                        // is.
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            string[] dmItem = item.Value;
                            if (dmItem.Length > 3)
                            {
                                if (dmItem[2].Trim() == sView.Cells[(int)iRow - 1, col_tenKhoangSan - 1].Text.Trim())
                                {
                                    sView.Cells[(int)iRow - 1, col_ThueSuat - 1].Text = dmItem[4];
                                    break;
                                }

                            }
                        }
                    }
                    //Check dữ liệu tài nguyên
                    validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }
                if (iCol == col_MucMienThue)
                {
                    // A positive AD sets both AA and V to 0, so the formula takes its S × AD
                    // branch. A zero or empty AD changes nothing, so the old AA and V are not
                    // restored here.
                    if (ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, col_MucMienThue - 1].Value) > 0)
                    {
                        sView.Cells[(int)iRow - 1, col_ThueSuat - 1].Text = "0";
                        sView.Cells[(int)iRow - 1, col_DonGia - 1].Text = "0";
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clicking P while F is empty locks P. P can therefore be edited only after a G value has
        /// matched, because that match fills F and unlocks P.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , Int64 iRow, Int64 iCol)
        {
            try
            {
                //Lấy sheet hiện tại
                SheetView sView = winFpSpread.Sheets[0];

                int col_mkhoangsan = HTKKFile.ColumnLettersToIndex("F");
                int col_tenKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col_DVT = HTKKFile.ColumnLettersToIndex("P");
                if (iCol == col_DVT)
                {
                    if (HTKKFormater.isNullString(sView.Cells[(int)iRow - 1, col_mkhoangsan - 1].Text))
                    {
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        //hàm validate tổng hợp
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , HTKKHeaderInfo HeaderInfo
                                                      , Dictionary<int, int> levelWarning)
        {
            // Always returns true. Problems are reported only through cell colours and the tab
            // colour set by Validate_0.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
        
        //dùng để hàm isValidDuLieuTK gọi
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
                                              , HTKKCMCTTinChungInfo TTinChung
                                              , HTKKPeriodInfo PeriodInfo
                                              , Dictionary<int, int> levelWarning)
        {
            // The starting level is the value at key 0 of levelWarning, or 0 when the key is
            // absent; the dictionary is only read, never written. Level 2 turns the tab pink, 1
            // turns it yellow and 0 white. A later warning never lowers a level already at 2.
            int levelWarning_Cur = 0;
            levelWarning.TryGetValue(0, out levelWarning_Cur);
            try
            {
                //Lấy sheet hiện tại
                SheetView sView = winFpSpread.Sheets[0];

                int col_mkhoangsan = HTKKFile.ColumnLettersToIndex("F");
                int col_tenKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col_DVT = HTKKFile.ColumnLettersToIndex("P");
                int col_TongSanLuong = HTKKFile.ColumnLettersToIndex("S");
                int col_Dongia = HTKKFile.ColumnLettersToIndex("V");
                int col_ThueSuat = HTKKFile.ColumnLettersToIndex("AA");
                int col_MucMienThue = HTKKFile.ColumnLettersToIndex("AD");
                int col_SoThue = HTKKFile.ColumnLettersToIndex("AH");
                int col_SoThue_MienGiam = HTKKFile.ColumnLettersToIndex("AK");
                int col_SoThue_ThuoNopNSNN = HTKKFile.ColumnLettersToIndex("AP");

                // Every row of every table on the first sheet is checked, using the same 1-based
                // row numbering as the handlers.
                List<HTKKCMCTableInfo> tableList = ToKhaiInfo.SheetInfos[0].Tables;
                for (int iTable = 0; iTable < tableList.Count; iTable++)
                {
                    int datarownum = tableList[iTable].Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lRowsValues = tableList[iTable].RowsValues;
                    for (int iRow = 0; iRow < lRowsValues.Count; iRow++)
                    {
                        //lấy giá trị các cột trên component
                        string validateMa = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_mkhoangsan, "TextCellType");
                        string soluongSP = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_TongSanLuong, "NumberCellType");
                        string Dongia = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_Dongia, "NumberCellType");
                        string ThueSuat = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_ThueSuat, "NumberCellType");
                        string MucMienThue = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_MucMienThue, "NumberCellType");
                        string SoThue_MienGiam = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_SoThue_MienGiam, "NumberCellType");
                        string SoThue_ThuoNopNSNN = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_SoThue_ThuoNopNSNN, "NumberCellType");
                        string SoThue = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_SoThue, "NumberCellType");
                        // G is read as plain cell text, while F is read through GetValueCustom.
                        // The two can disagree when G holds a value that matched no entry, because
                        // F is written only on a match.
                        string mKhoangSan = sView.Cells[datarownum + iRow - 1, col_tenKhoangSan - 1].Text;
                        //Reset validate
                        HTKKFile.RemoveValidate(sView, datarownum + iRow - 1, col_tenKhoangSan - 1, false);
                        // The F text is looked up by substring: the first item whose id contains
                        // it. If that item's thuesuat is empty or converts to 0, G is marked pink
                        // with E_24. When the item list is empty this check is skipped.
                        if (!HTKKFormater.isNullString(validateMa))
                        {
                            if ((_dmKSData != null) && (_dmKSData.Count > 0))
                            {
                                HTKKDanhmuc.CatalogItem itemDm = _dmKSData.Find(x => x.id.Contains(validateMa));
                                if ((itemDm != null) && (HTKKFormater.isNullString(itemDm.thuesuat) || ConvertHelpers.ConvertToInt(itemDm.thuesuat, 0) == 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, datarownum + iRow - 1, col_tenKhoangSan - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                    levelWarning_Cur = 2;
                                }
                            }
                        }

                        // A row with an empty G but a positive S, V, AA, AD, AK or AP is marked
                        // E_17 on G. An empty row whose values are all zero passes.
                        if (string.IsNullOrEmpty(mKhoangSan) && (ConvertHelpers.ConvertToDouble(soluongSP) > 0 || ConvertHelpers.ConvertToDouble(Dongia) > 0 || ConvertHelpers.ConvertToDouble(ThueSuat) > 0 || ConvertHelpers.ConvertToDouble(MucMienThue) > 0 || ConvertHelpers.ConvertToDouble(SoThue_MienGiam) > 0 || ConvertHelpers.ConvertToDouble(SoThue_ThuoNopNSNN) > 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, datarownum + iRow - 1, col_tenKhoangSan - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                            levelWarning_Cur = 2;
                        }
                        // AK may not exceed AH. Example: AH 5000000 with AK 6000000 gives E_19,
                        // while AK equal to AH passes. The else branch clears the mark, so a
                        // corrected value loses it.
                        if (ConvertHelpers.ConvertToDouble(SoThue_MienGiam) > ConvertHelpers.ConvertToDouble(SoThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, datarownum + iRow - 1, col_SoThue_MienGiam - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                            levelWarning_Cur = 2;
                        }
                        else {
                            HTKKFile.RemoveValidate(sView, datarownum + iRow - 1, col_SoThue_MienGiam - 1, false);
                        }
                        // A row with a non-empty G but S equal to 0 gets only a yellow E_20 on S.
                        if (!string.IsNullOrEmpty(mKhoangSan) && ConvertHelpers.ConvertToDouble(soluongSP) == 0)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, datarownum + iRow - 1, col_TongSanLuong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                            // The level is raised to 1 only from 0, so an earlier level 2 still
                            // turns the tab pink.
                            if (levelWarning_Cur == 0)
                                levelWarning_Cur = 1;
                        }
                        else {
                            HTKKFile.RemoveValidate(sView, datarownum + iRow - 1, col_TongSanLuong - 1, false);
                        }
                        // V's mark is cleared before the price rule, so a mark from an earlier run
                        // does not stay once the rule no longer applies.
                        HTKKFile.RemoveValidate(sView, datarownum + iRow - 1, col_Dongia - 1, false);
                        // The rule runs only when all of these hold: F has a value, the item list
                        // is loaded, the period variables contain IS_DM_MOI, AD is 0 and V is
                        // non-zero. Rows computed through AD are therefore never checked.
                        if (!HTKKFormater.isNullString(validateMa) && (_dmKSData != null) && (_dmKSData.Count > 0)
                            && (PeriodInfo.dicVar != null) && (PeriodInfo.dicVar.Count > 0) && (PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                            //không có giá ban hành lại nhập tay
                            && ConvertHelpers.ToNumber(MucMienThue, ".") == 0 && ConvertHelpers.ToNumber(Dongia, ".") != 0)
                        {
                            bool isValidGia = true;
                            HTKKDanhmuc.CatalogItem itemDm = _dmKSData.Find(x => x.id.Contains(validateMa));
                            //5.	Sử dụng đơn giá do cơ quan thuế ban hành hoặc sử dụng giá theo bảng giá vật tư xây dựng, lắp đặt, thương phụ phẩm và hàng hóa khác của Bộ Xây dựng và đơn giá thiết bị vật tư do Liên Sở xây dựng - Tài chính đã được UBND tỉnh phê duyệt
                            if (itemDm != null)
                            {   
                                // A positive cqtgia takes precedence. V must be at least cqtgia or
                                // the cell gets E_23, and giatoithieu is then not checked.
                                // Example: cqtgia 120000 with V 100000 gives E_23.
                                if (ConvertHelpers.ToNumber(itemDm.cqtgia, ".") > 0)
                                {
                                    isValidGia = false;
                                    if (ConvertHelpers.ToNumber(Dongia, ".") < ConvertHelpers.ToNumber(itemDm.cqtgia, "."))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, datarownum + iRow - 1, col_Dongia - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        levelWarning_Cur = 2;
                                    }
                                }
                                // giatoithieu is used only when there is no positive cqtgia.
                                // Example: giatoithieu 80000 with V 70000 gives E_22, while V
                                // 80000 passes.
                                if (isValidGia)
                                {
                                    if (ConvertHelpers.ToNumber(Dongia, ".") < ConvertHelpers.ToNumber(itemDm.giatoithieu, "."))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, datarownum + iRow - 1, col_Dongia - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                                        levelWarning_Cur = 2;
                                    }
                                }
                            }
                        }
                    }
                }
                // The tab shows the highest level found on any row, starting from the level read
                // from levelWarning.
                if (levelWarning_Cur == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelWarning_Cur == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Hàm tra arr danh mục khoáng sản
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // The cached dictionary is returned whenever it is non-empty, whichever loader
                // filled it, and pathFile is then not read.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTen = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                // Each Cell element holds one entry in its Value attribute, with fields joined by
                // ###. A Cell without a Value attribute throws, and the catch then makes the
                // method return null.
                XmlNodeList xnList = doc.GetElementsByTagName("Cell");
                //Vòng for đọc file lấy danh mục khoáng sản
                foreach (XmlNode xn in xnList)
                {
                    //Đọc giá trị attribute Value, tách theo ###
                    string val = xn.Attributes["Value"].Value;
                    // # has no special meaning in this pattern, so Regex.Split cuts on the literal
                    // three characters. Example: A###B###C###D###E###0###1 gives seven parts, with
                    // key B and display text C.
                    string[] arrValDM = Regex.Split(val, "###");
                    string key = arrValDM[1];
                    string value = arrValDM[2];
                    // Only entries whose last part is 1 are kept. A repeated key makes
                    // Dictionary.Add throw, as does a value with fewer than three parts, and
                    // either way the method returns null.
                    if (arrValDM[arrValDM.Length - 1] == "1")
                    {
                        dicTen.Add(key, value);
                        dicTmp.Add(key, arrValDM);
                    }
                }
                // Both fields are replaced only after the whole file has been read, so a failure
                // midway leaves the previous catalogue in place.
                dicDMKhoangSan = dicTmp;
                dicDMKhoangSanTmp = dicTen;
                return dicTen;
            }
            catch (Exception ex)
            {
                // On any failure this method returns null instead of throwing.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Filled by GetDMKhoangSanNew and passed to GeneralFunctions.getDmTaiNguyenForTinh. Paths
        /// are only ever added, so they build up across calls on the same instance.
        /// </summary>
        List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// Hàm lấy danh mục khoáng sản mới
        /// </summary>
        /// <param name="pathDms">Danh sách đường dẫn danh mục</param>
        /// <param name="PeriodInfo">Thông tin tại tab kỳ</param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            // The flag is set before the cache check, so it is on even when the cached dictionary
            // is returned or the method fails later, and import and export conversion then act. A
            // cached return also keeps the item list from the earlier load.
            try
            {
                //Assign dm mới
                _isDmMoi = true;
                //Return nếu dic tmp có count > 0
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                //Khởi tạo dữ liệu
                _dmKSData = new List<CatalogItem>();
                List<CatalogItem> items = new List<CatalogItem>();
                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTen = new Dictionary<string, string>();

                Serializer sr = new Serializer();

                // With no paths the method returns null. By this point _dmKSData has already been
                // emptied, but the cached dictionaries are untouched.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                //Add list json
                foreach (PathDm pa in pathDms)
                {
                    // Null entries are skipped. Every other entry is read either as JSON when
                    // dmNew is set, or as XML.
                    if (pa == null)
                        continue;
                    if (pa.dmNew)
                    {
                        // Of the listed pathDonGiaTinh paths, each one for which File.Exists is
                        // false is added to the field once; paths that do exist are not added.
                        if (pa.pathDonGiaTinh != null && pa.pathDonGiaTinh.Count > 0)
                        {
                            foreach (string p in pa.pathDonGiaTinh)
                            {
                                if (!File.Exists(p))
                                {
                                    Predicate<string> pd = delegate (string o) { return o.Equals(p); };
                                    string st = pathDonGiaTinh.Find(pd);
                                    if (HTKKFormater.isNullString(st))
                                        pathDonGiaTinh.Add(p);
                                }
                            }
                        }
                        // An entry without pathDataDm or pathSaveInt contributes no items,
                        // although its pathDonGiaTinh paths were already gathered above.
                        if (HTKKFormater.isNullString(pa.pathDataDm) || HTKKFormater.isNullString(pa.pathSaveInt) )
                        {
                            continue;
                        }
                        //chuyển sang dữ liệu int thay gif
                        string path = pa.pathSaveDataFile;
                        // pathSaveDataFile is read when it exists; otherwise pathSaveInt is read.
                        if (!File.Exists(path))
                            path = pa.pathSaveInt;

                        // Two JSON files are read: a config whose dmcfs entries are matched by
                        // type, and the catalogue at pathDataDm. A read or parse failure throws,
                        // and the method returns null.
                        string json = File.ReadAllText(path);
                        dmconfig tnData = sr.Deserialize<dmconfig>(json);
                        //Đọc file json
                        json = File.ReadAllText(pa.pathDataDm);
                        //Tỉnh file gif thành danh mục
                        danhmuc dm = sr.Deserialize<danhmuc>(json);
                        //Chuyển sang item
                        if (dm != null && dm.items.Count > 0 && tnData != null && tnData.dmcfs.Count > 0)
                        {
                            // Both files must deserialize to non-empty lists. Otherwise this entry
                            // adds no items and the loop moves to the next entry.
                            List<CatalogItem> tmpList = dm.items;
                            CatalogConfigEntry dmCf = null;
                            // The first config entry whose type equals the catalogue's type is
                            // used.
                            foreach (CatalogConfigEntry dc in tnData.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dc.type))
                                {
                                    if (dc.type.Equals(dm.type))
                                    {
                                        dmCf = dc;
                                        break;
                                    }
                                }
                            }
                            // If no config entry matches, or the match has no cells, the whole
                            // method returns null. Items gathered from earlier entries are then
                            // discarded and the caches are not set.
                            if (dmCf == null || dmCf.cells == null || dmCf.cells.Count == 0)
                                return null;
                            for (int i = 0; i < tmpList.Count; ++i)
                            {
                                CatalogItem itemI = tmpList[i];
                                // An empty active keeps every item. Otherwise active lists ids,
                                // each wrapped in ~, and an item is kept only if ~id~ occurs in
                                // it. Example: active ~A~B~ keeps ids A and B but drops C.
                                if (HTKKFormater.isNullString(dmCf.active))
                                {
                                    items.Add(itemI);
                                }
                                else
                                {
                                    if (dmCf.active.IndexOf("~" + itemI.id + "~") > -1)
                                    {
                                        items.Add(itemI);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An entry without dmNew reads pathSaveDataFileOld when it exists, or
                        // pathSaveIntOld otherwise. The file is parsed as XML Cell elements split
                        // on ###, as GetDMKhoangSan does.
                        string path = pa.pathSaveDataFileOld;
                        if (!File.Exists(path))
                            path = pa.pathSaveIntOld;

                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        XmlNodeList xnList = doc.GetElementsByTagName("Cell");
                        //Vòng for đọc file lấy danh mục khoáng sản
                        foreach (XmlNode xn in xnList)
                        {
                            //Đọc giá trị attribute Value, tách theo ###
                            string val = xn.Attributes["Value"].Value;
                            string[] arrValDM = Regex.Split(val, "###");
                            if (arrValDM[arrValDM.Length - 1] == "1")
                            {
                                // Parts 0 to 4 become id, ma, ten, dvt and thuesuat, and an entry
                                // with fewer parts throws. The item also goes straight into
                                // _dmKSData, so it appears there a second time later, in keyed
                                // form.
                                CatalogItem node = new CatalogItem();
                                node.id = arrValDM[0];
                                node.ma = arrValDM[1];
                                node.ten = arrValDM[2];
                                node.dvt = arrValDM[3];
                                node.thuesuat = arrValDM[4];
                                items.Add(node);
                                _dmKSData.Add(node);
                            }
                        }
                    }
                }
                
                // The rest runs only if some item was gathered. With none, both caches become
                // empty dictionaries, so a later call reads the files again.
                if (items != null && items.Count > 0)
                {
                    //Duyệt qua danh mục, chọn theo cqthltu
                    List<HTKKDanhmuc.CatalogItem> dmMoi = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    // items_new starts as a deep copy, so it can be reshaped while items is being
                    // iterated.
                    List<CatalogItem> items_new = Serializer.DeepCopy<List<CatalogItem>>(items);
                    foreach (CatalogItem iT in items)
                    {
                        // Collects the dmMoi entries that share this item's ma. The item's hltu
                        // and hlden must be dd/MM/yyyy dates; an item whose dates are not in that
                        // form throws, and the whole method returns null.
                        List<HTKKDanhmuc.CatalogItem> lstDMM = dmMoi.FindAll(obj => obj.ma.Equals(iT.ma));
                        DateTime hlTu, hlDen, cqHlTu, CqHlDen;
                        hlTu = DateTime.ParseExact(iT.hltu, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        hlDen = DateTime.ParseExact(iT.hlden, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        List<HTKKDanhmuc.CatalogItem> dmMTmp = new List<HTKKDanhmuc.CatalogItem>();
                        if (lstDMM != null && lstDMM.Count > 0)
                        {
                            // A dmMoi entry is kept when this item's hlden falls on or before the
                            // entry's cqthlden. cqthltu must still parse, but it is not compared.
                            for (int i = 0; i < lstDMM.Count; i++)
                            {
                                cqHlTu = DateTime.ParseExact(lstDMM[i].cqthltu, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                CqHlDen = DateTime.ParseExact(lstDMM[i].cqthlden, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                                if (hlDen <= CqHlDen)
                                {
                                    dmMTmp.Add(lstDMM[i]);
                                }
                            }
                        }
                        //khi có danh mục mới của tài nguyên khoáng sản thì remove khoáng sản cũ phát sinh bởi 2 khoảng hiệu lục => lstDMM thay đổi
                        if (dmMTmp != null && dmMTmp.Count > 0)
                        {
                            // In items_new the item is replaced by one deep copy per kept entry.
                            // Each copy takes that entry's cqtgia and has isCqt set to true, and
                            // the copies are inserted in order right after the item before the
                            // item itself is removed. Example: an item at index 3 with two kept
                            // entries gets copies at 4 and 5, which shift to 3 and 4 after the
                            // removal.
                            HTKKDanhmuc.CatalogItem iTmp = items_new.Find(obj=>obj.id == iT.id);
                            int iIndex = items_new.FindIndex(obj => obj.id == iT.id);
                            for (int i = 0; i < dmMTmp.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem iNew = Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(iT);
                                iNew.cqtgia = dmMTmp[i].cqtgia;
                                iNew.isCqt = true;
                                items_new.Insert(iIndex + i + 1, iNew);
                               
                            }
                            //remove mã tài nguyên cũ phát sinh trùng khi ik khoảng hiệu lục
                            items_new.Remove(iTmp);
                        }

                    }
                    //Xoá giá tài nguyên cũ
                    items = Serializer.DeepCopy<List<CatalogItem>>(items_new);
                    items_new = new List<CatalogItem>();



                    // Items whose ten is shared with other items are passed, together with their
                    // group, to GeneralFunctions.getTaiNguyenForCombobox, and its result replaces
                    // the item. Items with a unique ten go through unchanged.
                    foreach (CatalogItem it in items)
                    {
                        CatalogItem ix = Serializer.DeepCopy<CatalogItem>(it);
                        string ten = ix.ten;
                        //Case duplicate mã tài nguyên
                        Predicate<CatalogItem> predItem = delegate (HTKKDanhmuc.CatalogItem obj) { return obj.ten.Equals(ten); };
                        List<CatalogItem> items_list = items.FindAll(predItem);
                        if (items_list != null && items_list.Count > 1)
                        {
                            ix = GeneralFunctions.getTaiNguyenForCombobox(ix, items_list);
                            //Add mã và giá cố định tài nguyên
                            if (ix == null && it.id == items_list[0].id)
                            {
                                // When the helper returns null, the item is still kept if it is
                                // the first of its group by id, or if its id contains one of the
                                // fixed strings listed next. Kept items of this kind get no level
                                // prefix. Any other null result drops the item.
                                items_new.Add(Serializer.DeepCopy<CatalogItem>(it));
                            }
                            else if (ix == null && (it.id.Contains("V10202")
                                || it.id.Contains("V10103") 
                                || it.id.Contains("II120201") 
                                || it.id.Contains("X1101")))
                            {
                                items_new.Add(Serializer.DeepCopy<CatalogItem>(it));
                            }
                        }
                        if (ix != null)
                        {
                            //chèn khoảng trắng nhóm tài nguyên
                            if (!HTKKFormater.isNullString(ix.level) && HTKKFormater.IsNumber(ix.level))
                            {
                                // A numeric level puts the text from HTKKFile.addSpace for that
                                // level in front of ten.
                                ix.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(ix.level, 0)) + ix.ten;
                            }
                            items_new.Add(ix);
                        }
                    }
                    items = items_new;
                    //chạy lại lần 2 sau xoá giá trên biểu (01)
                    for (int i = 0; i < items.Count; i++)
                    {
                        CatalogItem it = Serializer.DeepCopy<CatalogItem>(items[i]);

                        // The key joins id, ma, thuesuat, giatoithieu and cqtgia with _, so the
                        // same id with a different cqtgia gives a different key. Example: X, M,
                        // 10, 5000, 6000 gives X_M_10_5000_6000, and a null cqtgia leaves the last
                        // part empty.
                        string[] value = new string[] { it.id + "_" + it.ma + "_" + it.thuesuat + "_" + it.giatoithieu + "_" + it.cqtgia, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                        string key = value[0];
                        string val = value[2];
                        bool isShowGiaTaiNguyen = false;

                        // Bracketed values are added to the display text when more than one path
                        // entry was given, or when the single entry lists pathDonGiaTinh paths.
                        if (pathDms.Count > 1)
                        {
                            isShowGiaTaiNguyen = true;
                        }
                        else if (pathDms.Count == 1)
                        {
                            if (pathDms[0].pathDonGiaTinh != null && pathDms[0].pathDonGiaTinh.Count > 0)
                            {
                                isShowGiaTaiNguyen = true;
                            }
                        }
                        // thuesuat and giatoithieu are each appended in brackets unless they equal
                        // the empty string; cqtgia must also be non-null. Example: ten T with 10,
                        // 5000 and 6000 becomes T (10) (5000) (6000).
                        if (isShowGiaTaiNguyen)
                        {
                            if (!"".Equals(it.thuesuat))
                            {
                                val = val + " (" + it.thuesuat + ")";
                            }
                            if (!"".Equals(it.giatoithieu))
                            {
                                val = val + " (" + it.giatoithieu + ")";
                            }
                            if (!"".Equals(it.cqtgia) && it.cqtgia != null)
                            {
                                val = val + " (" + it.cqtgia + ")";
                            }
                            // While values are being shown, an item whose giatoithieu is above a
                            // non-null cqtgia is left out. Example: giatoithieu 7000 with cqtgia
                            // 6000 drops the item, while 5000 with 6000 keeps it.
                            if (it.cqtgia != null && ConvertHelpers.ConvertToDouble(it.giatoithieu) > ConvertHelpers.ConvertToDouble(it.cqtgia))
                            {
                                continue;
                            }
                        }
                        // The array follows the XML layout: key, ma, display text, dvt, thuesuat,
                        // then fixed 0 and 1. FinishImportXML unlocks AA when index 5 is 1, which
                        // never holds for these arrays.
                        value = new string[] { key, it.ma, val, it.dvt, it.thuesuat, "0", "1" };
                        it.id = key;
                        // A repeated key keeps only its first item. The item's id becomes the key,
                        // which is also what F receives, so getDonGia and Validate_0 can find the
                        // item again by it.
                        if (dicTmp.ContainsKey(key))
                        {
                            continue;
                        }
                        string val11 = value[2];
                        dicTen.Add(key, val11);
                        dicTmp.Add(key, value);
                        _dmKSData.Add(it);
                    }
                }

                // Both caches are replaced together at the end, as in GetDMKhoangSan.
                dicDMKhoangSan = dicTmp;
                dicDMKhoangSanTmp = dicTen;

                return dicTen;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lấy danh sách dữ liệu danh mục
        /// </summary>
        /// <returns></returns>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            // Returns the field's own list rather than a copy. Changes the caller makes show up
            // here, and a later load that assigns a new list is not seen through the old
            // reference.
            return _dmKSData;
        }
        /// <summary>
        /// hàm kiểm tra kỳ kê khai hiện tại có nằm trong khoảng hiệu lực không
        /// </summary>
        /// <param name="itemTinh">Item tính thuế</param>
        /// <param name="PeriodInfo">Thông tin tờ kê khai</param>
        /// <returns></returns>
        private bool kyKeKhaiTrongHL(HTKKDanhmuc.CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            // Returns true only when the whole period, from its start to its end, lies within the
            // item's cqthltu to cqthlden, with both bounds included. A missing bound or any parse
            // failure gives false.
            bool rs = false;
            try
            {
                DateTime dt;
                DateTime[] arrTime = new DateTime[2];
                DateTime[] arrTimeDmg = new DateTime[2];
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    arrTimeDmg[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    arrTimeDmg[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                //Kiểm tra hiệu lực
                string nam = PeriodInfo.Nam;
                // The start is TuNgay as dd/MM/yyyy; failing that, the first day of TuThang, which
                // must be MM/yyyy; failing that, 1 January of Nam.
                string ngay = PeriodInfo.TuNgay;
                if (!HTKKFormater.isNullString(ngay))
                {
                    dt = DateTime.ParseExact(ngay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    ngay = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(ngay))
                    {
                        dt = DateTime.ParseExact("01/" + ngay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        dt = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                }
                arrTime[0] = dt;

                ngay = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(ngay))
                {
                    dt = DateTime.ParseExact(ngay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    ngay = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(ngay))
                    {
                        // A month end is found by taking the first day, adding one month and
                        // subtracting one day. Example: DenThang 02 of a leap year gives the 29th;
                        // with no DenThang, December of Nam gives the 31st.
                        dt = DateTime.ParseExact("01/" + ngay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        dt = new DateTime(dt.Year, dt.Month, 1);
                        dt = dt.AddMonths(1);
                        dt = dt.AddDays(-1);
                    }
                    else
                    {
                        dt = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        dt = new DateTime(dt.Year, dt.Month, 1);
                        dt = dt.AddMonths(1);
                        dt = dt.AddDays(-1);
                    }
                }
                arrTime[1] = dt;
                // Example: a one-month period inside a range that covers the whole year returns
                // true; a period that starts one day before cqthltu returns false.
                if (arrTime[0] >= arrTimeDmg[0] && arrTime[1] <= arrTimeDmg[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
            return rs;
        }
        /// <summary>
        /// Hàm tra arr danh mục đơn vị
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // Cached like the catalogue: a non-empty dictionary is returned without reading
                // pathFile.
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList xnList = doc.GetElementsByTagName("Item");
                //Vòng for đọc file lấy danh mục đơn vị
                int i = 0;
                foreach (XmlNode xn in xnList)
                {
                    string value = xn.Attributes["value"].Value;
                    i++;
                    // Keys follow document order: three Items give keys 1, 2 and 3. An Item
                    // without a value attribute throws, and the method returns null.
                    dicTmp.Add(i.ToString(), value);
                }
                dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        /// <summary>
        /// Hàm remove dòng trên view và remove dữ liệu trong tableInfo
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="frRow"></param>
        /// <param name="rowCount"></param>
        /// <param name="sInfo"></param>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A zero count returns before anything changes, so no table or static cell moves.
                if (rowCount == 0) return;
                // frRow is a 0-based sheet row while table start rows are 1-based, so frRow + 1
                // below is the 1-based number of the first removed row.
                sView.Rows.Remove(frRow, rowCount);
                foreach (HTKKCMCTableInfo item in sInfo.Tables)
                {
                    // Only tables that start after the first removed row move up by rowCount.
                    // Example: removing 2 rows at frRow 9 moves a table starting at row 15 to row
                    // 13, and leaves a table starting at row 10 where it is.
                    if (item.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        item.Increment(rowCount * -1);
                    }
                }
                // Cập nhật vị trí các cell tĩnh
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm reindexing vòng lặp các STT được làm động trên component
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="tableInfo"></param>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (tableInfo.CellTableSTT != null)
                    {
                        // Rows are numbered from 1 in iColumnSTT. When CellTableSTT is set, its
                        // value and a dot come first, so a value II gives II.1, II.2; without it
                        // the numbers are plain.
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm gọi sau khi nhập xml xong
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread
                                                      , HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Applies to every row of the first sheet what CellEditchange_0 and CellChange_0
                // would have set: the key in F, dvt in P, AA from the catalogue or 0, and the lock
                // state of AD, AA and P.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int col_mkhoangsan = HTKKFile.ColumnLettersToIndex("F");
                int col_tenKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col_DVT = HTKKFile.ColumnLettersToIndex("P");
                int col_DonGia = HTKKFile.ColumnLettersToIndex("V");
                int col_ThueSuat = HTKKFile.ColumnLettersToIndex("AA");
                int col_MucMienThue = HTKKFile.ColumnLettersToIndex("AD");
                for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                {
                    HTKKCMCTableInfo tabInfo = sInfo.Tables[iTable];
                    int datarownum = tabInfo.Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lRowsValues = tabInfo.RowsValues;
                    for (int iRow = 0; iRow < lRowsValues.Count; iRow++)
                    {
                        string donGia;
                        // The AD lock is set on every pass of the entry loop, though it depends
                        // only on the row: AD is locked when V is positive and unlocked otherwise.
                        // With an empty catalogue the loop body never runs, so AD's lock is left
                        // alone.
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            donGia = GeneralFunctions.GetValueCustom(sView, datarownum + iRow, col_DonGia, "NumberCellType");
                            if (ConvertHelpers.ConvertToDouble(donGia) > 0)
                            {
                                sView.Cells[datarownum + iRow - 1, col_MucMienThue - 1].Locked = true;
                            }
                            else sView.Cells[datarownum + iRow - 1, col_MucMienThue - 1].Locked = false;

                            string[] dmItem = item.Value;
                            if (dmItem.Length > 3)
                            {
                                // The match works as in CellEditchange_0: on the trimmed display
                                // text in G.
                                if (dmItem[2].Trim() == sView.Cells[datarownum + iRow - 1, col_tenKhoangSan - 1].Text.Trim())
                                {
                                    // After import the full catalogue key is written to the code
                                    // column, as the name-change handler does.
                                    sView.Cells[datarownum + iRow - 1, col_mkhoangsan - 1].Text = item.Key;
                                    sView.Cells[datarownum + iRow - 1, col_DVT - 1].Text = dmItem[3];
                                    // A positive AD sets AA to 0, as CellChange_0 does; otherwise
                                    // AA takes the catalogue thuesuat.
                                    if (ConvertHelpers.ConvertToDouble1(sView.Cells[datarownum + iRow - 1, col_MucMienThue - 1].Text) > 0)
                                        sView.Cells[datarownum + iRow - 1, col_ThueSuat - 1].Text = "0";
                                    else sView.Cells[datarownum + iRow - 1, col_ThueSuat - 1].Text = dmItem[4];
                                    // AA stays editable when index 5 is 1 or when ma at index 1
                                    // equals the fixed string compared here. Every other matched
                                    // row gets AA locked.
                                    if(dmItem[5]=="1" || dmItem[1] == "1101")
                                        sView.Cells[datarownum + iRow - 1, col_ThueSuat - 1].Locked = false;
                                    else
                                        sView.Cells[datarownum + iRow - 1, col_ThueSuat - 1].Locked = true;
                                    sView.Cells[datarownum + iRow - 1, col_DVT - 1].Locked = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm lấy giá tài nguyên
        /// </summary>
        /// <param name="ma"></param>
        /// <returns></returns>
        public double getDonGia(string ma)
        {
            // Returns 0 for an empty key, an empty item list, no matching item, or an item whose
            // cqtgia is not positive.
            double rs = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && (_dmKSData != null) && (_dmKSData.Count > 0))
                {
                    // An exact id match is tried before a substring match, so a key that also
                    // occurs inside a longer id still finds its own item first. Example: key
                    // X_M_10_5000_6000 finds that id and returns 6000.
                    HTKKDanhmuc.CatalogItem itemDm = _dmKSData.Find(x => x.id == ma) ?? _dmKSData.Find(x => x.id.Contains(ma));
                    if (itemDm != null)
                    {
                        if(ConvertHelpers.ToNumber(itemDm.cqtgia,".") > 0)
                        {
                            rs = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(itemDm.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return rs;
        }
        /// <summary>
        /// Hàm chuyển Id sang mã chỉ dùng trong trường hợp dmm
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="path"></param>
        public void convertId2Ma(XmlNode xmlNode, string path)
        {
            // Used on export. Each node selected by path under xmlNode holds a key, which is
            // replaced by the ma of the item whose id equals it exactly; text that matches no id
            // is left as is. Nothing happens before GetDMKhoangSanNew has set the flag, or while
            // the item list is empty.
            try
            {
                //Chỉ dùng trong trường hợp dmm
                if (!_isDmMoi) return;
                if (xmlNode == null)
                    return;
                XmlNodeList nodeDetailList = null;
                nodeDetailList = xmlNode.SelectNodes(path);
                if (nodeDetailList != null && nodeDetailList.Count > 0 && (_dmKSData != null) && (_dmKSData.Count > 0))
                {
                    foreach (XmlNode node in nodeDetailList)
                    {
                        //trường hợp dmm: chuyển id sang mã
                        string idTN = node.InnerText;
                        if (!HTKKFormater.isNullString(idTN))
                        {
                            HTKKDanhmuc.CatalogItem itemDm = _dmKSData.Find(obj => obj.id.Equals(idTN));
                            if (itemDm != null)
                                node.InnerText = itemDm.ma;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Chuyển ma sang Id
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="path"></param>
        /// <param name="PeriodInfo"></param>
        public void convertMa2Id(XmlNode xmlNode, string path, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Works in the opposite direction to convertId2Ma and is used on import: each ma
                // is replaced by an id. It has the same flag and item-list conditions.
                if (!_isDmMoi) return;
                if (xmlNode == null)
                    return;
                XmlNodeList nodeDetailList = null;
                nodeDetailList = xmlNode.SelectNodes(path);
                if (nodeDetailList != null && nodeDetailList.Count > 0 && (_dmKSData != null) && (_dmKSData.Count > 0))
                {
                    foreach (XmlNode node in nodeDetailList)
                    {
                        //add dm trường hợp dmm --> dm mới (chuyển qua dmm id thay vì ma)
                        string maTN = node.InnerText;
                        // values[1] is never filled, so the node gets values[0]. If no entry has
                        // the code, the node keeps it.
                        string[] values = new string[] { "", "" };
                        if (!HTKKFormater.isNullString(maTN))
                        {
                            // lấy ds mã tài nguyên theo mã nếu có nhiều hiệu lực
                            List<HTKKDanhmuc.CatalogItem> itemDm = _dmKSData.FindAll(obj => obj.ma.Equals(maTN));
                            // When several items share the ma, as happens after one item is split
                            // per cqtgia, the first item in _dmKSData order is used.
                            if (itemDm != null && itemDm.Count > 0)
                            {
                                if (!HTKKFormater.isNullString(itemDm[0].id))
                                    values[0] = itemDm[0].id;
                            }
                        }
                        if (!HTKKFormater.isNullString(values[1]))
                            node.InnerText = values[1];
                        else if (!HTKKFormater.isNullString(values[0]))
                            node.InnerText = values[0];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm gọi khi bắt đầu nhập xml
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , XmlNode xmlNode)
        {
            try
            {
                // Conversion runs only when the period variables contain IS_DM_MOI. These import
                // paths include BangChiTietTNguyen, while ExportXML_0 uses paths without it.
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0
                         && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TNKhaiThac/CTietTNKhaiThac/ct1", PeriodInfo);
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TNThuMuaGom/CTietTNThuMuaGom/ct1", PeriodInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , XmlNode xmlNode)
        {
            try
            {
                // Ids are turned back into ma in both detail lists, under the same IS_DM_MOI
                // condition as on import.
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0
                         && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/TNKhaiThac/CTietTNKhaiThac/ct1");
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/TNThuMuaGom/CTietTNThuMuaGom/ct1");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validate đơn giá tài nguyên nhập trên tờ khai
        /// với giá trong danh mục cqt hoặc giá tối thiểu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
                                                      , HTKKCMCTTinChungInfo TTinChung
                                                      , HTKKPeriodInfo PeriodInfo
                                                      , Int64 iRow, Int64 iCol)
        {
            try
            {
                //Lấy sheet hiện tại
                SheetView sView = winFpSpread.Sheets[0];

                int col_mkhoangsan = HTKKFile.ColumnLettersToIndex("F");
                int col_DonGia = HTKKFile.ColumnLettersToIndex("V");
                int col_ThueSuat = HTKKFile.ColumnLettersToIndex("AA");
                int col_MucMienThue = HTKKFile.ColumnLettersToIndex("AD");
                // Only a change to V is checked; for any other column the method does nothing.
                if (iCol == col_DonGia)
                {
                    string validateMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, col_mkhoangsan, "TextCellType");
                    string valDonGia = GeneralFunctions.GetValueCustom(sView, (int)iRow, (int)iCol, "NumberCellType");
                    string valTS = GeneralFunctions.GetValueCustom(sView, (int)iRow, col_ThueSuat, "NumberCellType");
                    string valMucMienThue = GeneralFunctions.GetValueCustom(sView, (int)iRow, col_MucMienThue, "NumberCellType");
                    // V's old mark is cleared first, so a value that now passes loses it; if the
                    // rule does not apply, the cell is left unmarked.
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, col_DonGia - 1, false);
                    // This is the same price rule as Validate_0, applied to a single edited row.
                    // It colours the cell but does not change the tab colour.
                    if (!HTKKFormater.isNullString(validateMa) && (_dmKSData != null) && (_dmKSData.Count > 0)
                            && (PeriodInfo.dicVar != null) && (PeriodInfo.dicVar.Count > 0) && (PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                            //không có giá ban hành lại nhập tay
                            && ConvertHelpers.ToNumber(valMucMienThue, ".") == 0 && ConvertHelpers.ToNumber(valDonGia, ".") != 0)
                    {
                        bool isValidGia = true;
                        HTKKDanhmuc.CatalogItem itemDm = _dmKSData.Find(x => x.id.Contains(validateMa));
                        //5.	Sử dụng đơn giá do cơ quan thuế ban hành hoặc sử dụng giá theo bảng giá vật tư xây dựng, lắp đặt, thương phụ phẩm và hàng hóa khác của Bộ Xây dựng và đơn giá thiết bị vật tư do Liên Sở xây dựng - Tài chính đã được UBND tỉnh phê duyệt
                        if (itemDm != null)
                        {
                            if (ConvertHelpers.ToNumber(itemDm.cqtgia, ".") > 0)
                            {
                                isValidGia = false;
                                if (ConvertHelpers.ToNumber(valDonGia, ".") < ConvertHelpers.ToNumber(itemDm.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col_DonGia - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                }
                            }
                            if (isValidGia)
                            {
                                if (ConvertHelpers.ToNumber(valDonGia, ".") < ConvertHelpers.ToNumber(itemDm.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col_DonGia - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
