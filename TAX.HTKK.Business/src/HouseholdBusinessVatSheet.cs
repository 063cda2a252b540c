#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using CatalogItem = HTKKDanhmuc.CatalogItem;
using CatalogConfigEntry = HTKKDanhmuc.CatalogConfigEntry;
using PathDm = HTKKDanhmuc.PathDm;
using dmconfig = HTKKDanhmuc.dmconfig;
using danhmuc = HTKKDanhmuc.danhmuc;

#endregion

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Per-form logic for the household-business VAT and personal income tax declaration. Sheet 0
    /// is the main declaration, sheets 1 to 5 are its appendices, and any appendix whose SheetInfos
    /// entry is null is treated as absent. Catalogue dictionaries are cached in fields: each loader
    /// returns the cached copy once it is filled and ignores any later path arguments.
    /// </summary>
    public class HouseholdBusinessVatSheet
    {
        /// <summary>
        /// ArrayCellId yields zero-based {column, row}, so cells are read as Cells[id[1], id[0]],
        /// and the lock helpers get id[1] + 1 as a one-based row.
        /// </summary>
        private int[] cellHeader_Check_1 = GeneralFunctions.ArrayCellId("B_26"); // 26
        /// <summary>
        /// The trailing numbers restate each cell's one-based row. lockUnLockHeaderCheck passes
        /// ranges built from these, so a range from check 1 to check 4 also covers the rows of
        /// checks 2 and 3.
        /// </summary>
        private int[] cellHeader_Check_2 = GeneralFunctions.ArrayCellId("B_28"); // 28
        private int[] cellHeader_Check_3 = GeneralFunctions.ArrayCellId("B_30"); // 30
        private int[] cellHeader_Check_4 = GeneralFunctions.ArrayCellId("B_33"); // 33
        private int[] cellHeader_Check_5 = GeneralFunctions.ArrayCellId("B_35"); // 35
        /// <summary>
        /// One-based index of column AJ, the per-row reduction tick box. ButtonClick_0 compares it
        /// with idxCol + 1, daySangPLGiamThue reads it row by row, and CopyTableToTable5 receives
        /// it as the column to filter on.
        /// </summary>
        private int colGiamThue_To_khai = HTKKFile.ColumnLettersToIndex("AJ");
        /// <summary>
        /// Zero-based {column, row} of the cell that AutoBindData_0 fills with the raw period type.
        /// </summary>
        private int[] cellKieuKy = GeneralFunctions.ArrayCellId("BM_58");
        /// <summary>
        /// One-based column indexes. Every Cells access subtracts 1 from them, and handlers compare
        /// them directly with the one-based iCol.
        /// </summary>
        private int colC = HTKKFile.ColumnLettersToIndex("C");
        private int colBM = HTKKFile.ColumnLettersToIndex("BM");
        private int colBN = HTKKFile.ColumnLettersToIndex("BN");
        private int colBX = HTKKFile.ColumnLettersToIndex("BX");

        /// <summary>
        /// The array-valued dictionaries are keyed by the name shown in the combo, or by the
        /// composite key from the new-format loaders. The matching *Tmp dictionaries map an id or
        /// key to that display name.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Keys are counters "1", "2", ... in document order. GetDMDonVi and GetDMTTDBDonVi both
        /// fill it, and both use its Count as their cache test.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Its Count is the cache test for GetDMKhoangSan, GetDMKhoangSanNew and GetDMKSBVMT alike.
        /// A non-empty map from any of them stops the other two from loading.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        /// <summary>
        /// Environmental-tax rows keyed by name. Unlike the other catalogues, each row keeps the
        /// code at index 0, and table 6 reads indexes 0, 2 and 3.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        /// <summary>
        /// Keys are display names with the rate appended. The table 4 lookup in CellChange_0
        /// matches the trimmed cell text against these keys.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        /// <summary>
        /// Filled only by GetDMKSBVMTNew, keyed by the display name with a code suffix for shared
        /// names. Table 7 reads it when the period carries IS_DM_MOI = "1".
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Price-adjusted mineral items whose id has been replaced by the composite key. getDonGia
        /// searches it by that key, and GetItemDm_GetDMKhoangSan returns it.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Environmental mineral items from GetDMKSBVMTNew. Their ids are the same composite keys
        /// stored in dicDMKSBVMTTmp.
        /// </summary>
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();

        /// <summary>
        /// Set by both new-format loaders, even when they return early from cache.
        /// </summary>
        private bool _isDmMoi = false;

        // don gia tinh
        List<string> pathDonGiaTinh = new List<string>();

        /// <summary>
        /// Both stay empty until PreBindData runs. The old-format branches of the two new loaders
        /// compare them with "2019" and "Y" to skip items, so before binding no item is skipped.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        /// <summary>
        /// Passed to GetHanNopToKhai in TongHopBangD, and stays null until PreBindData stores the
        /// header.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        // ma tieu muc
        private string maTieuMucGTGT = "1701";
        private string maTieuMucTNCN = "1003";

        /// <summary>
        /// Running totals for summary table D, keyed by "month~~~year~~~commune~~~sub-item code".
        /// It is cleared at the start of every TongHopBangD.
        /// </summary>
        private Dictionary<string, double> dicKeysTableD = new Dictionary<string, double>();

        #region "Override"

        /// <summary>
        /// Caches the period and header so the catalogue loaders and the table D deadline lookup
        /// can use them later without parameters.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception, such as a null PeriodInfo, is logged. Fields not yet assigned when it
            // happens keep their earlier values.
            try
            {
                // Stored exactly as given. Later comparisons are exact string tests against values
                // such as "2019" and "Y".
                this.namKK = PeriodInfo.Nam;
                this.kieuKyKK = PeriodInfo.KieuKy;
                this._HeaderInfo = HeaderInfo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Order matters here. The period type is written first, then header checkboxes and table
        /// columns are locked for that type, and only then are the sub-item codes rewritten.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The main sheet's layout and its grid are taken as a pair, and every helper below
                // receives both.
                var sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];

                // The period type code, for example "M", "Q", "D" or "Y", is written as is.
                sView.Cells[cellKieuKy[1], cellKieuKy[0]].Value = PeriodInfo.KieuKy;

                // For types other than "M", "D" and "Q", this call changes nothing, and the header
                // boxes keep whatever lock state they had.
                lockUnLockHeaderCheck(sView, sInfo, PeriodInfo);
                // Declaration type "B" locks every header checkbox from the first to the fifth,
                // whatever the period type unlocked just before.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_5[1] + 1, true, false);
                }
                // Besides switching which tables accept input, the non-"D" branch clears and locks
                // AJ on every table 1/2 row whose CE is not positive.
                lockUnLockA_TK(sView, sInfo, PeriodInfo);

                // Every row of tables 1-3 gets its sub-item code and name rewritten, so values
                // typed there earlier are replaced on each bind.
                ThayDoiTieuMucA(sView, sInfo, TTinChung, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Years other than 2024, 2025 and 2026 leave the title empty. Within 2025, month 1-6 or
        /// quarter 1-2 selects the first 2025 title and later periods select the other. The
        /// non-empty test keeps an unset month or quarter, which converts to 0, from counting as
        /// early.
        /// </summary>
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // B_2 gives {column, row} on whichever sheet the caller passes in, not necessarily
                // the main sheet.
                int[] celllGiamThue = GeneralFunctions.ArrayCellId("B_2");
                // Starting empty means an unmatched year writes an empty title, which clears any
                // earlier one.
                string title = "";
                if (PeriodInfo.Nam.Equals("2024"))
                {
                    title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(PeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(PeriodInfo.Quy))))
                {
                    title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6 && !string.IsNullOrEmpty(PeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) > 2 && !string.IsNullOrEmpty(PeriodInfo.Quy)))
                    || PeriodInfo.Nam.Equals("2026"))
                {
                    title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                }
                // Written on every call, so the cell always reflects the latest period.
                sView.Cells[celllGiamThue[1], celllGiamThue[0]].Text = title;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        

        /// <summary>
        /// Single handler for edits on the main sheet. iRow and iCol are one-based, so every cell
        /// access subtracts 1. An exception at any step is logged and skips all later steps for
        /// that edit.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {


                // Sheet 0's layout and grid. Every block below works on the edited row of this
                // pair.
                var sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];
                // Column U mirrors column L on every edit of L.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                    sView.Cells[(int)iRow - 1, (HTKKFile.ColumnLettersToIndex("U")) - 1].Value = sView.Cells[(int)iRow - 1, (HTKKFile.ColumnLettersToIndex("L")) - 1].Value;

                // Any edit from column L rightwards refreshes the sheet totals.
                if (iCol >= HTKKFile.ColumnLettersToIndex("L")) tinhSumCt16_17_18_tk(sView, sInfo);
                
                #region "Bảng E, G"

                // Column C is where tables 4 to 7 take the chosen catalogue name. Each of the four
                // blocks below re-detects the table and acts only on its own table name.
                if (iCol == colC)
                {
                    // iRow is one-based here and goes to DetectIndexOfTable unchanged. Only a
                    // non-negative result counts as a table hit.
                    int index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_4")
                    {
                        // Cell text that is not a catalogue name, such as a cleared cell, fills
                        // nothing here, and the remaining recalculation for this edit still runs.
                        string[] value;
                        dicDMThueDB.TryGetValue(winFpSpread.Sheets[0].Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out value);
                        // Only catalogue rows with more than three fields fill the code, unit,
                        // rate and sub-item columns. value[4] is read as the rate, so shorter rows
                        // are left untouched.
                        if (value != null && value.Length > 3)
                        {
                            // Field 1 (the item code) goes to BM, field 3 (the unit) to L, and
                            // field 4 (the rate) to X as a number.
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBM - 1].Value = value[1];
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = value[3];
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = ConvertHelpers.ConvertToDouble(value[4]);
                            // The sub-item code is looked up from the item code under the group
                            // "TTDB". Its name is then resolved for the current period and written
                            // to BX.
                            string maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(value[1], "TTDB");
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBN - 1].Value = maTieuMuc;
                            string tenTieuMuc = GeneralFunctions.GetTenTieuMucTuMa(maTieuMuc, TTinChung, PeriodInfo);
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBX - 1].Value = tenTieuMuc;
                            TinhCotSttTTDB(winFpSpread.Sheets[0], sInfo.Tables[index], (int)iRow);
                        }
                    }
                }

                if (iCol == colC)
                {
                    int index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_5")
                    {
                        // Raw display text, not trimmed, while each catalogue field 2 is trimmed
                        // before comparison.
                        string id_t5_e = winFpSpread.Sheets[0].Cells[(int)iRow - 1, colC - 1].Text;
                        // A linear scan is used because dicDMKhoangSan is keyed by composite key
                        // or name. The selected name is compared with field 2 of each entry
                        // instead.
                        foreach (KeyValuePair<string, string[]> row in dicDMKhoangSan)
                        {
                            string[] value = row.Value;
                            // There is no break after a match. If two entries share a trimmed
                            // name, each one writes the row in turn, and the last one's values
                            // remain.
                            if (value[2].Trim().Equals(id_t5_e))
                            {
                                if (value.Length > 3)
                                {
                                    if (value.Length > 2)
                                    {
                                        // A rate of 0, or one that does not parse, marks the
                                        // selection pink with message E_15 and colours the first
                                        // tab. Otherwise the earlier mark is removed.
                                        if (ConvertHelpers.ConvertToInt(value[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[0], (int)iRow - 1, colC - 1, HTKKFile.GetMessage(winFpSpread.Sheets[0], GeneralFunctions.ArrayCellId("E_15")), 0);
                                            winFpSpread.TabStrip[0].BackColor = Color.Pink;
                                        }
                                        else
                                            HTKKFile.RemoveValidate(winFpSpread.Sheets[0], (int)iRow - 1, colC - 1);
                                        // AL and BM both receive field 1, the code. AN gets field
                                        // 3 and AX the rate as a number.
                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = value[1];
                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = value[3];
                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value = ConvertHelpers.ConvertToDouble(value[4]);

                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBM - 1].Value = value[1];

                                        // Only new-format entries carry a sub-item code at index
                                        // 7. Older, shorter entries leave BP empty.
                                        string maTieuMuc = (value.Length >= 8 ? value[7] : "");
                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = maTieuMuc;

                                        // Unit price comes from the price-adjusted catalogue built
                                        // by GetDMKhoangSanNew. It is 0 when no item matches or
                                        // its price is not positive.
                                        double dongia = getDonGia(row.Key);

                                        // Written as a number, so 0 shows when the composite key
                                        // has no priced item.
                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Value = dongia;
                                        string tenTieuMuc = GeneralFunctions.GetTenTieuMucTuMa(maTieuMuc, TTinChung, PeriodInfo);
                                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBX - 1].Value = tenTieuMuc;
                                    }
                                }
                            }
                        }
                    }
                }

                if (iCol == colC)
                {
                    int index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_6")
                    {
                        string[] value;
                        // Environmental-tax entries store the code at index 0 and the name at
                        // index 1, unlike the other catalogues.
                        if (dicDMThueBVMT.TryGetValue(winFpSpread.Sheets[0].Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out value) && value.Length > 1)
                        {
                            // Code from index 0 goes to AL and BM. Field 2 goes to AN, and field 3
                            // is written as text to AT.
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = value[0];
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = value[2];
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Text = value[3];

                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBM - 1].Value = value[0];

                            // The sub-item code is looked up under the group "BVMT" this time,
                            // with the same name lookup as tables 4 and 7.
                            string maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(value[0], "BVMT");
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = maTieuMuc;

                            string tenTieuMuc = GeneralFunctions.GetTenTieuMucTuMa(maTieuMuc, TTinChung, PeriodInfo);
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBX - 1].Value = tenTieuMuc;
                        }
                    }
                }

                if (iCol == colC)
                {
                    int index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_7")
                    {
                        bool isDmHangSan = false;
                        // Table 7 looks up the new combined catalogue only when the period
                        // variables carry IS_DM_MOI = "1". Otherwise it uses the mineral
                        // catalogue.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            // The stored object is converted with ToString. Any value other than
                            // exactly "1" keeps the mineral catalogue.
                            string isDmHSanTmp = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (isDmHSanTmp == "1") isDmHangSan = true;
                        }

                        // The placeholder array is overwritten by TryGetValue, which sets it to
                        // null on a miss. The null test below catches that.
                        var value = new string[3];
                        if (isDmHangSan)
                        {
                            dicDMKSBVMT.TryGetValue(winFpSpread.Sheets[0].Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out value);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(winFpSpread.Sheets[0].Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out value);
                        }

                        // Both dictionaries hold rows with the code at index 1 and the unit at
                        // index 3, so either source fills the row the same way.
                        if (value != null && value.Length > 2)
                        {
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = value[1];
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = value[3];

                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBM - 1].Value = value[1];

                            // The table 7 sub-item code is looked up under the group "PBVMT".
                            string maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(value[1], "PBVMT");
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = maTieuMuc;

                            string tenTieuMuc = GeneralFunctions.GetTenTieuMucTuMa(maTieuMuc, TTinChung, PeriodInfo);
                            winFpSpread.Sheets[0].Cells[(int)iRow - 1, colBX - 1].Value = tenTieuMuc;
                        }
                    }
                }

                #endregion

                // Detected again so the following steps run for edits in any column of any table,
                // not just column C.
                int idxTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                if (idxTable >= 0)
                {
                    // Runs for every table edit. SetCacDongCon acts only on tables 1-4 and on the
                    // header rows that feed table 3, and ignores the rest.
                    SetCacDongCon(sView, sInfo, (int)iRow, (int)iCol, idxTable, TTinChung.mst);

                    // Table 1/2 edits re-sync the reduction appendix and the main-sheet totals. An
                    // edit of the AJ checkbox itself is handled by ButtonClick_0
                    // instead.
                    if ((sInfo.Tables[idxTable].TableName == "table_1" || sInfo.Tables[idxTable].TableName == "table_2")
                        && iCol != HTKKFile.ColumnLettersToIndex("AJ"))
                    {
                        // A column G edit skips the CE rule for AJ but still re-syncs the appendix
                        // and CF below.
                        if (iCol != HTKKFile.ColumnLettersToIndex("G"))
                        {
                            double ct11 = Convert.ToDouble(sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("CE") - 1].Value);
                            // A row with CE <= 0 cannot claim a reduction. Its AJ checkbox is
                            // cleared and locked, and it is unlocked again once CE becomes
                            // positive.
                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = ct11 <= 0 ? false : sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value;
                            // Example: CE = 0 clears the tick and locks AJ. CE = 5,000 keeps the
                            // current tick and unlocks the box.
                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = ct11 <= 0;
                            // Without the reduction appendix (sheet 4), the checkbox is always
                            // forced off and locked.
                            if (ToKhaiInfo.SheetInfos[4] == null)
                            {
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = false;
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                            }
                        }
                        // The appendix is rebuilt from the AJ ticks just set, and only then are
                        // sheet 5 amounts gathered into CF.
                        daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                        capNhatToKhai(winFpSpread, ToKhaiInfo);
                    }
                }
                // Runs on every edit, even outside tables, because header edits can change the
                // codes the reductions are matched on.
                tinhCt12_tk(winFpSpread, ToKhaiInfo);
                // Runs a second time so the totals pick up the Q values tinhCt12_tk has just
                // rewritten.
                if (iCol >= HTKKFile.ColumnLettersToIndex("L")) tinhSumCt16_17_18_tk(sView, sInfo);
                // update components vao node tren sView tu node tren sInfo
                if (idxTable >= 0) GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, sInfo.Tables[idxTable].RowsInfo, sInfo.Tables[idxTable]);
                // Column G edits and any table edit rebuild the income tax totals and summary
                // table D, then renumber the last table, which is table D.
                if (iCol == HTKKFile.ColumnLettersToIndex("G") || idxTable >= 0)
                {
                    // The income tax step copies AE into BT, and table D then sums BT under each
                    // BW key, so the order matters.
                    TinhTongSoThuePhaiNopTNCN_MucA_I_II(sView, sInfo);
                    TongHopBangD(sView, sInfo, TTinChung, PeriodInfo);
                    // Renumbers Tables[Count - 1], the same table that TongHopBangD has just
                    // filled.
                    GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only Q on the main sheet is recomputed. The main-sheet total cells keep their
                // values until the next main-sheet edit from column L onwards.
                tinhCt12_tk(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 5 edits only matter when column K of the edited row is filled. Then the CF column
        /// on the main sheet is recalculated.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
          HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Sheet 5's grid is read directly. capNhatToKhai fetches sheet 5's layout itself
                // and copes with it being null.
                var sView = winFpSpread.Sheets[5];
                // ToStringOrDefault turns a null cell into an empty string, so a blank K leaves CF
                // untouched.
                string nddLyDoGiaHan = ConvertHelpers.ToStringOrDefault(sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value, "");
                if(nddLyDoGiaHan != "")
                {
                    capNhatToKhai(winFpSpread, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Pl_2_1_2
        /// <summary>
        /// Copies ticked table 1/2 rows into the first table of the reduction appendix, then writes
        /// each row's matched appendix value back into CD. Returns without effect when the appendix
        /// is absent.
        /// </summary>
        public void daySangPLGiamThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                var sView_01 = winFpSpread.Sheets[0];
                var sView_pl = winFpSpread.Sheets[4];
                var sInfo_01 = ToKhaiInfo.SheetInfos[0];
                var sInfo_pl = ToKhaiInfo.SheetInfos[4];
                // Checked after the grid lookups, so Sheets[4] is fetched even when the layout
                // says the appendix is absent.
                if (sInfo_pl == null) return;
                #region Ghi gia trị
                // Source columns on the main sheet, as one-based indexes.
                int cotMa_01 = HTKKFile.ColumnLettersToIndex("BK");
                int cotTen_01 = HTKKFile.ColumnLettersToIndex("BN");
                int cotMaNhomNganhNghe_01 = HTKKFile.ColumnLettersToIndex("CB");
                int cotMaNganhNghe_01 = HTKKFile.ColumnLettersToIndex("CC");
                int cotMaHH_01 = HTKKFile.ColumnLettersToIndex("C");
                int cotMaMuc_01 = HTKKFile.ColumnLettersToIndex("BM");
                int cotGiamThue_01 = HTKKFile.ColumnLettersToIndex("AE");

                // Named after the appendix, but these four also act as main-sheet source columns,
                // because they are used as keys in the map below.
                int cot_Ma_pl = HTKKFile.ColumnLettersToIndex("CA");
                int cot_MaNhomNganhNghe_pl = HTKKFile.ColumnLettersToIndex("BR");
                int cot_MaNganhNghe_pl = HTKKFile.ColumnLettersToIndex("BY");
                int cot_GiamThue_pl = HTKKFile.ColumnLettersToIndex("CE");

                int cotTinhChat_pl = HTKKFile.ColumnLettersToIndex("D");
                int cotMaHH_pl = HTKKFile.ColumnLettersToIndex("C");
                int cotTenHH_pl = HTKKFile.ColumnLettersToIndex("E");
                int cotSoLuong_pl = HTKKFile.ColumnLettersToIndex("I");

                int cotDonVi_pl = HTKKFile.ColumnLettersToIndex("F");
                int cotMaMuc_pl = HTKKFile.ColumnLettersToIndex("K");
                int cot_GiaTinhThue_pl = HTKKFile.ColumnLettersToIndex("G");
                int cot_ThueSuat_pl = HTKKFile.ColumnLettersToIndex("N");

                int cot_ThanhTien_pl = HTKKFile.ColumnLettersToIndex("L");
                int cot_TienThueGTGT_pl = HTKKFile.ColumnLettersToIndex("M"); ;
                #region "Bảng Map-T.1 đến T.7"

                HTKKCMCTableInfo tbInfo_01 = sInfo_pl.Tables[0];

                // Keys are main-sheet columns and values are appendix columns. CopyTableToTable5
                // copies only rows whose AJ column holds "true".
                Dictionary<int, int> dicMapCot_plDm = new Dictionary<int, int>();
                // Mapping of main-sheet columns to appendix columns: BK to D, BN to C, CB to E, CC
                // to I, C to F and BM to K.
                dicMapCot_plDm.Add(cotMa_01, cotTinhChat_pl);
                dicMapCot_plDm.Add(cotTen_01, cotMaHH_pl);
                dicMapCot_plDm.Add(cotMaNhomNganhNghe_01, cotTenHH_pl);
                dicMapCot_plDm.Add(cotMaNganhNghe_01, cotSoLuong_pl);
                dicMapCot_plDm.Add(cotMaHH_01, cotDonVi_pl);
                dicMapCot_plDm.Add(cotMaMuc_01, cotMaMuc_pl);
                // Main-sheet CE goes to appendix G, CA to N, BR to L and BY to M.
                dicMapCot_plDm.Add(cot_GiamThue_pl, cot_GiaTinhThue_pl);
                dicMapCot_plDm.Add(cot_Ma_pl, cot_ThueSuat_pl);
                dicMapCot_plDm.Add(cot_MaNhomNganhNghe_pl, cot_ThanhTien_pl);
                dicMapCot_plDm.Add(cot_MaNganhNghe_pl, cot_TienThueGTGT_pl);

                Dictionary<string, int> dicResultIndex_plDm = new Dictionary<string, int>();
                // Target is table 0 of the appendix, and the source is the main sheet's whole
                // table list. Rows are copied only when the filter column AJ holds "true".
                GeneralFunctions.CopyTableToTable5(sView_01, sView_pl, sInfo_pl, sInfo_01.Tables.ToList(), 0,
                    dicMapCot_plDm, true, ref dicResultIndex_plDm, false, colGiamThue_To_khai, "true");
                #endregion
                // Second pass: for each table 1/2 row, the value found in the appendix is written
                // back into CD.
                foreach (HTKKCMCTableInfo tbInfo in sInfo_01.Tables)
                {
                    if (tbInfo.TableName == "table_1" || tbInfo.TableName == "table_2")
                    {
                        // Main-sheet rows are addressed one-based from the table's first data row.
                        int iRowStart = tbInfo.Location.DataLocationTemplateRowStart;
                        HTKKCMCTableInfo tbInfo_pl = sInfo_pl.Tables[0];
                        int iRow_01 = iRowStart;
                        int iRow_pl = 0;
                        string typeTable = tbInfo.TableName == "table_1" ? "01" : "02";
                        foreach (HTKKCMCRowValue rValue in tbInfo.RowsValues)
                        {
                            // The main-sheet row pointer advances once per row value, so it
                            // assumes table rows are contiguous from DataLocationTemplateRowStart.
                            if (!ConvertHelpers.ToBoolOrDefault(sView_01.Cells[iRow_01 - 1, colGiamThue_To_khai - 1].Value, false))
                            {
                                // bo check tu to khai thi gan ko
                                sView_01.Cells[iRow_01 - 1, HTKKFile.ColumnLettersToIndex("CD") - 1].Value = 0;
                            }
                            else
                            {
                                // The appendix pointer restarts at the first data row of the
                                // appendix table for every ticked main-sheet row.
                                iRow_pl = tbInfo_pl.Location.DataLocationTemplateRowStart;
                                // Only the first appendix row matching on name, business-line code
                                // and item code supplies the value. Rows with no match keep their
                                // previous CD.
                                foreach (HTKKCMCRowValue _rValue in tbInfo_pl.RowsValues)
                                {
                                    // Main BN is compared with appendix C, CC with I, and BM with
                                    // K. These are the same column pairs the copy used, so a
                                    // freshly copied row matches its own source.
                                    if (ConvertHelpers.ToStringOrDefault(sView_01.Cells[iRow_01 - 1, (cotTen_01 - 1)].Value, "") == ConvertHelpers.ToStringOrDefault(sView_pl.Cells[iRow_pl - 1, (cotMaHH_pl - 1)].Value, "") &&
                                        ConvertHelpers.ToStringOrDefault(sView_01.Cells[iRow_01 - 1, (cotMaNganhNghe_01 - 1)].Value, "") == ConvertHelpers.ToStringOrDefault(sView_pl.Cells[iRow_pl - 1, (cotSoLuong_pl - 1)].Value, "") &&
                                        ConvertHelpers.ToStringOrDefault(sView_01.Cells[iRow_01 - 1, (cotMaMuc_01 - 1)].Value, "") == ConvertHelpers.ToStringOrDefault(sView_pl.Cells[iRow_pl - 1, (cotMaMuc_pl - 1)].Value, ""))
                                    {
                                        sView_01.Cells[iRow_01 - 1, HTKKFile.ColumnLettersToIndex("CD") - 1].Value = sView_pl.Cells[iRow_pl - 1, cot_GiaTinhThue_pl].Value;
                                        // Stops at the first match, so a later duplicate appendix
                                        // row is never used.
                                        break;
                                    }
                                    iRow_pl++;
                                }
                            }
                            // Advances whether or not the row was ticked, keeping the pointer in
                            // step with RowsValues.
                            iRow_01++;
                        }

                    }
                }
                           
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region capNhatToKhai

        /// <summary>
        /// Sums column H of sheet 5 into CF for each table 1/2 row, matching on tax-office name
        /// (BN) and location code (BM). When neither the first nor the second header box is ticked,
        /// every row gets 0. Table 2 is skipped entirely in replacement mode.
        /// </summary>
        private void capNhatToKhai(FpSpread winFpSpread, HTKKCMCToKhaiInfo toKhaiInfo)
        {
            var sView_01 = winFpSpread.Sheets[0];
            var sInfo_01 = toKhaiInfo.SheetInfos[0];
            var sView_pl = winFpSpread.Sheets[5];
            var sInfo_pl = toKhaiInfo.SheetInfos[5];

            // B_26 (the first box) and B_28 (the second box) on the main sheet. A null cell value
            // reads as false.
            bool isTruSoChinh_01 = ConvertHelpers.ToBoolOrDefault(sView_01.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value, false);
            bool isKHaiThayTK_01 = ConvertHelpers.ToBoolOrDefault(sView_01.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value, false);

            // Each table block is a separate entry in Tables. Repeated table_1 or table_2 blocks
            // are processed one after another.
            foreach (var table_01 in sInfo_01.Tables)
            {
                if (table_01.TableName != "table_1" && table_01.TableName != "table_2")
                {
                    continue;
                }
                if (isKHaiThayTK_01 && table_01.TableName == "table_2")
                {
                    continue;
                }
                int iRow_01 = table_01.Location.DataLocationTemplateRowStart;
                var _t01TypeCol = table_01.TableName == "table_1" ? "01" : "02";
                // The block's own head-office cell, found by path in its header. If it is missing,
                // the flag is false.
                var truSoChinhCell_01 = table_01.Header.StaticCells.Find(x => x.Path == "truSoChinh");
                // Read from the table header, not per row. Every row of this table block shares
                // one head-office flag.
                bool isTruSoChinhRow_01 = truSoChinhCell_01 != null ? ConvertHelpers.ToBoolOrDefault(sView_01.Cells[truSoChinhCell_01.CellTemplate.RowIndex - 1, truSoChinhCell_01.CellTemplate.ColIndex - 1].Value, false) : false;
                
                string ma_cqt_pl = "", ma_diaDiemKD_pl = "", ten_diaDiemKD_pl = "", mst_diaDiemKD_pl = "";
                // Accumulator for one row. It is reset at the start of every row and always ends
                // up in CF.
                double ctMax205_row_01 = 0;
                foreach (var dong_01 in table_01.RowsValues)
                {
                    ctMax205_row_01 = 0;
                    // Neither head office nor replacement is ticked, so there is nothing to
                    // aggregate. The row is zeroed.
                    if (!isTruSoChinh_01 && !isKHaiThayTK_01)
                    {
                        // First-box-off and second-box-off case: CF is set to 0 on every row,
                        // whatever sheet 5 holds.
                        sView_01.Cells[iRow_01 - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value = ctMax205_row_01;
                        iRow_01++;
                        continue;
                    }
                    else if (isKHaiThayTK_01 && !isTruSoChinhRow_01)
                    {
                        // In replacement mode, blocks whose own head-office box is unticked are
                        // zeroed the same way.
                        sView_01.Cells[iRow_01 - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value = ctMax205_row_01;
                        iRow_01++;
                        continue;
                    }
                    // SetCacDongCon copies the header's ma_diaDiemKD value into BN for tables 1
                    // and 2, so every row of a block carries the same BN.
                    ma_cqt_pl = ConvertHelpers.ToStringOrDefault(sView_01.Cells[iRow_01 - 1, (HTKKFile.ColumnLettersToIndex("BN")) - 1].Value, "");
                    ma_diaDiemKD_pl = ConvertHelpers.ToStringOrDefault(sView_01.Cells[iRow_01 - 1, (HTKKFile.ColumnLettersToIndex("BM")) - 1].Value, "");
                    // Rows missing either key are skipped and keep their previous CF value, rather
                    // than being reset to 0.
                    if(ma_cqt_pl == "" || ma_diaDiemKD_pl == "")
                    {
                        iRow_01++;
                        continue;
                    }
                    // With no sheet 5 layout the loop is skipped, and the row's CF becomes 0.
                    if (sInfo_pl != null)
                    foreach (var table_pl in sInfo_pl.Tables)
                    {
                        // Sheet 5 rows are addressed one-based from each of its tables' first data
                        // rows.
                        int iRow_pl = table_pl.Location.DataLocationTemplateRowStart;
                        foreach (var dong_pl in table_pl.RowsValues)
                        {
                            // The replacement-detail table only contributes to the head-office
                            // block.
                            if (table_pl.TableName == "CTiethoKD_keKhaiThay" && !isTruSoChinhRow_01)
                            {
                                // Leaving this table early does not stop the other sheet 5 tables
                                // from being scanned.
                                break;
                            }
                            // So sanh den cap xa            
                            ten_diaDiemKD_pl = ConvertHelpers.ToStringOrDefault(sView_pl.Cells[iRow_pl - 1, (HTKKFile.ColumnLettersToIndex("D")) - 1].Value, "");
                            // Sheet 5 column K is compared with the row's BM value.
                            mst_diaDiemKD_pl = ConvertHelpers.ToStringOrDefault(sView_pl.Cells[iRow_pl - 1, (HTKKFile.ColumnLettersToIndex("K")) - 1].Value, "");

                            // For the replacement-detail table, and in replacement mode generally,
                            // the name test is forced to pass, so only the location code decides
                            // the match.
                            if(table_pl.TableName == "CTiethoKD_keKhaiThay" && isTruSoChinhRow_01) ten_diaDiemKD_pl = ma_cqt_pl;
                            if (isKHaiThayTK_01) ten_diaDiemKD_pl = ma_cqt_pl;

                            // Exact string comparisons with no trimming, so a stray space prevents
                            // a match.
                            if (ten_diaDiemKD_pl == ma_cqt_pl && ma_diaDiemKD_pl == mst_diaDiemKD_pl)
                            {
                                // Blank H adds 0. Non-numeric text throws, and the exception
                                // leaves the method because there is no catch here.
                                ctMax205_row_01 += Convert.ToDouble(sView_pl.Cells[iRow_pl - 1, HTKKFile.ColumnLettersToIndex("H") - 1].Value);
                                // When the head office is ticked, self-declared detail contributes
                                // only its first matching row. Other tables add up every match.
                                if (isTruSoChinh_01 && table_pl.TableName == "CTiethoKD_tuKeKhai") break;
                            }
                            iRow_pl++;
                        }
                    }
                    // Example: two matching sheet-5 rows with H = 1,500,000 and 500,000 give CF =
                    // 2,000,000.
                    sView_01.Cells[iRow_01 - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value = ctMax205_row_01;
                    iRow_01++;
                }
            }
        }

        #endregion

        #region Button

        /// <summary>
        /// idxRow and idxCol are zero-based here. They are compared with one-based column indexes
        /// after adding 1, and idxRow + 1 is used when looking up the table.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                var sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];
                // colGiamThue_To_khai is one-based AJ and idxCol is zero-based, hence the + 1.
                if (idxCol + 1 == colGiamThue_To_khai)
                {
                    if (idxCol != HTKKFile.ColumnLettersToIndex("G"))
                    {
                        // Same CE rule as in CellChange_0, but idxRow is already zero-based and is
                        // used without - 1.
                        double ct11 = Convert.ToDouble(sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("CE") - 1].Value);
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = ct11 <= 0 ? false : sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value;
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = ct11 <= 0;

                    }
                    // Table detection expects a one-based row, hence idxRow + 1.
                    int index = GeneralFunctions.DetectIndexOfTable(sInfo, idxRow + 1);
                    // Only clicks on AJ inside table 1 or 2 rebuild the reduction appendix.
                    if (index >= 0 && (sInfo.Tables[index].TableName == "table_1" || sInfo.Tables[index].TableName == "table_2")) daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                }
                // Runs on every click, not only clicks on the reduction column.
                capNhatToKhai(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Each button handler opens its template only when the click lands on its button cell
        /// (zero-based row 11, column 1 here).
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Zero-based cell coordinates of the button on sheet 1.
                if (idxRow == 11 && idxCol == 1)
                {
                    // The return is reached only after the workbook has been opened, so any other
                    // click falls through and does nothing.
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_HKD.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Same button cell as on sheet 1, with sheet 2's template.
                if (idxRow == 11 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_2_CNKD_HTK.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The NQ142 button sits at zero-based row 0, column 3.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Sheet 3's button sits in a different cell from the sheets 1 and 2 buttons.
                if (idxRow == 0 && idxCol == 3)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_NQ142_CNKD_HKD_TT18.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region "Validate"

        /// <summary>
        /// validate form to khai truoc khi xac thuc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning">
        /// 0:default
        /// 1:bao vang giong lan ke khai truoc
        /// 2:bao do
        /// </param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            // Returns true whenever no exception escapes. Problems are reported only through pink
            // or yellow cells and tab colours, not through the return value.
            try
            {
                // Validators run in sheet order, and each colours only its own tab. Sheets 1 and 2
                // return early when absent, so their tabs keep their old colour.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Reached only when a validator lets an exception escape. Each validator catches
                // its own, so this mostly covers failures outside them.
                return false;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                var sInfo = ToKhaiInfo.SheetInfos[0];
                // Local level for this sheet. It starts from the shared seed but is never written
                // back to levelWarning.
                int iwarningColor = 0;
                // levelWarning[0] seeds the colour level. A missing key leaves it at 0 (white),
                // and each failed check raises it to 2 (pink).
                levelWarning.TryGetValue(0, out iwarningColor);
                // Messages are read from the sheet's own message cells, so their text comes from
                // the template rather than from code.
                string msg_vali_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                string msg_vali_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msg_vali_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

                // Each table with a matching name is validated, including repeated blocks of table
                // 1 or 2.
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // Period type "D" validates only table 3, and the other types only tables 1
                    // and 2. This mirrors the column locking in lockUnLockA_TK.
                    if (PeriodInfo.KieuKy == "D" && sInfo.Tables[i].TableName == "table_3")
                    {
                        validateTableMucA(sView, sInfo.Tables[i], ref iwarningColor);
                    }
                    if (PeriodInfo.KieuKy != "D" && (sInfo.Tables[i].TableName == "table_1" || sInfo.Tables[i].TableName == "table_2"))
                    {
                        validateTableMucA(sView, sInfo.Tables[i], ref iwarningColor);
                    }
                }

                // Second pass, for table 4 blocks only, checking the item code and duplicate
                // names.
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i].TableName == "table_4")
                    {
                        HTKKCMCTableInfo table = sInfo.Tables[i];
                        int firstColloca = HTKKFile.ColumnLettersToIndex("C");
                        int colL = HTKKFile.ColumnLettersToIndex("L");
                        int colU = HTKKFile.ColumnLettersToIndex("U");
                        // When header box 4 is ticked, every table 4 row needs an item code in BM.
                        // Its C cell is marked otherwise.
                        bool isChecked_4 = Convert.ToBoolean(sView.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);
                        // Rows are addressed one-based from the first data row, and cell access
                        // subtracts 1.
                        int firstLocaStart = table.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < table.RowsValues.Count; j++)
                        {
                            // The old mark on C is removed first, so a row that now has a code
                            // turns back to normal.
                            HTKKFile.RemoveValidate(sView, firstLocaStart + j - 1, firstColloca - 1);
                            // Text of BM, so a cell holding only spaces counts as filled.
                            string maHH = sView.Cells[firstLocaStart + j - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Text;
                            if (isChecked_4 && string.IsNullOrEmpty(maHH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, firstLocaStart + j - 1, firstColloca - 1, msg_vali_3, 0);
                                iwarningColor = 2;
                            }
                        }

                        // A positive return is taken as the row of a duplicated value in column C.
                        int idupindex = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table, firstColloca, msg_vali_1);
                        // A return of 0 or less is taken as no duplicate and leaves the level
                        // unchanged.
                        if (idupindex > 0)
                        {
                            iwarningColor = 2;
                        }
                    }
                }
                // Runs after the table checks on the whole sheet and may raise the level by
                // reference. The tab colour is chosen only after it.
                GeneralFunctions.CheckMaDiaDiemKd(sView, sInfo, "ma_diadiemkd", ref iwarningColor);
                // Colour follows the final level: 2 pink, 1 yellow, anything else white.
                if (iwarningColor == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iwarningColor == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Marks duplicate C values and any row where U is less than L. Since U mirrors L on edit,
        /// this flags only rows changed afterwards, for example by import.
        /// </summary>
        public void validateTableMucA(SheetView sView, HTKKCMCTableInfo table, ref int iwarningColor)
        {
            string msg_vali_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
            string msg_vali_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
            string msg_vali_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

            int cotDanhSach = HTKKFile.ColumnLettersToIndex("C");
            int cotDienTichTT_04 = HTKKFile.ColumnLettersToIndex("L");
            int cotVoucher = HTKKFile.ColumnLettersToIndex("U");
            int iRowStart = table.Location.DataLocationTemplateRowStart;
            // Runs once per table before the row loop, with the E_12 message.
            int idupindex = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table, cotDanhSach, msg_vali_1);
            if (idupindex > 0)
            {
                iwarningColor = 2;
            }
            // Earlier marks on U are cleared per row before re-checking, so fixed rows turn white
            // again.
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                // U marks are removed row by row, so marks from an earlier run disappear on rows
                // that now pass.
                HTKKFile.RemoveValidate(sView, iRowStart + i - 1, HTKKFile.ColumnLettersToIndex("U") - 1);
                // Blank cells convert to 0, so an empty U is flagged whenever L is positive.
                double dienTichTT = Convert.ToDouble(sView.Cells[iRowStart + i - 1, cotDienTichTT_04 - 1].Value);
                double dienTichCT = Convert.ToDouble(sView.Cells[iRowStart + i - 1, cotVoucher - 1].Value);
                // Example: L = 100 with U = 80 marks U. U = 100 or 120 passes.
                if (dienTichCT < dienTichTT)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotVoucher - 1, msg_vali_2, 0);
                    iwarningColor = 2;
                }
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var sView = winFpSpread.Sheets[1];
                var sInfo = ToKhaiInfo.SheetInfos[1];
                int iwarningColor = 0;
                // The seed is read before the null check, so an absent appendix returns without
                // changing its tab colour.
                levelWarning.TryGetValue(0, out iwarningColor);
                if (sInfo == null) return;
                string msg_vali_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msg_vali_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                // Marks are placed on column Y, while the values checked come from BB.
                int firstColloca = HTKKFile.ColumnLettersToIndex("Y");
                int colIndexDienTich = HTKKFile.ColumnLettersToIndex("BB");

                var table = sInfo.Tables[0];
                var iRowStart = table.Location.DataLocationTemplateRowStart;

                // One BB text per data row, in row order.
                List<string> dientich = new List<string>();
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    var dientichtmp = sView.Cells[iRowStart + i - 1, colIndexDienTich - 1].Text;
                    dientich.Add(dientichtmp);
                }
                if (dientich.Count == 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, firstColloca - 1, msg_vali_2, 0);
                        iwarningColor = 2;
                    }
                }

                // At least one row must have "00" in BB. Otherwise every row's Y cell is marked
                // with E_23.
                int colIndex1 = dientich.FindIndex(x => x == "00");
                // Example: rows with BB "01" and "00" pass. Rows with "01" and "02" both get Y
                // marked.
                if (colIndex1 < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, firstColloca - 1, msg_vali_3, 0);
                        iwarningColor = 2;
                    }
                }

                // Same colour rule as the main sheet, applied to tab 1.
                if (iwarningColor == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (iwarningColor == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears all column C marks first. If two or more tables are reported by HaveToValidateRow
        /// as not needing validation, every row of every table is marked with E_24.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var sView = winFpSpread.Sheets[2];
                var sInfo = ToKhaiInfo.SheetInfos[2];
                int iwarningColor = 0;
                levelWarning.TryGetValue(0, out iwarningColor);
                if (sInfo == null) return;
                string msg_vali_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                int firstColloca = HTKKFile.ColumnLettersToIndex("C");

                // First pass removes the C marks on every table, so a sheet that now passes ends
                // up unmarked.
                foreach (var tbInfo in sInfo.Tables)
                {
                    HTKKCMCTableInfo table = tbInfo;
                    int firstLocaStart = table.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        HTKKFile.RemoveValidate(sView, firstLocaStart + j - 1, firstColloca - 1);
                    }
                }
                // Counts tables whose first row HaveToValidateRow reports as not needing
                // validation.
                int numberOfChoosover = 0;
                foreach (var tbInfo in sInfo.Tables)
                {
                    HTKKCMCTableInfo table = tbInfo;
                    // Only the first row of each table is inspected, and an empty table would
                    // throw here.
                    bool isChecked = GeneralFunctions.HaveToValidateRow(table.RowsInfo, table.RowsValues[0].RowValue.ToArray());

                    if (!isChecked)
                    {
                        numberOfChoosover += 1;
                    }
                }
                // Example: three tables with one such report give a count of 1 and no marks. Two
                // reports give 2, and every row of every table is marked.
                if (numberOfChoosover >= 2)
                {
                    foreach (var tbInfoss in sInfo.Tables)
                    {
                        HTKKCMCTableInfo table = tbInfoss;
                        int firstLocaStart = table.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < table.RowsValues.Count; j++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, firstLocaStart + j - 1, firstColloca - 1, msg_vali_1, 0);
                            iwarningColor = 2;
                        }
                    }
                }
                // Same colour rule, applied to tab 2.
                if (iwarningColor == 2)
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (iwarningColor == 1)
                    winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region KeyPress
        /// <summary>
        /// keypress
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="idxSheet"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="e"></param>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only key presses on the main sheet do anything.
                if (idxSheet == 0)
                {
                    var sView = winFpSpread.Sheets[0];
                    var sInfo = ToKhaiInfo.SheetInfos[0];
                    // Toggles the head-office column in every other repeated block of the first
                    // table, then does the same for the table 4 block whose TableID is "1".
                    removeTruSoChinhTuBangSau(sView, 0, sInfo, "truSoChinh");
                    // A negative index means no such block exists, and only the first-table step
                    // above has run.
                    int idxTableD = sInfo.Tables.FindIndex(x => x.TableName == "table_4" && x.TableID == "1");
                    if (idxTableD >= 0)
                    {
                        removeTruSoChinhTuBangSau(sView, idxTableD, sInfo, "truSoChinh");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region "Functions"
        // ***** lock cac cot dang tick chon *****
        public void lockUnLockHeaderCheck(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // "M" enables boxes 2-4, locks 1 and 5. "D" locks 1-4 and enables 5. "Q" enables 1-4
            // and locks 5. Other period types change nothing.
            if (PeriodInfo.KieuKy == "M")
            {
                // Example for "M": rows 28 to 33 are unlocked, and rows 26 and 35 are locked
                // separately.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_2[1] + 1, cellHeader_Check_4[1] + 1, false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_1[1] + 1, true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                // For "D", rows 26 to 33 are locked and row 35 alone is opened.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, false, false);
            }
            if (PeriodInfo.KieuKy == "Q")
            {
                // For "Q", rows 26 to 33 are opened and row 35 is locked.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, true, true);
            }
        }

        /// <summary>
        /// "D" periods lock the table 1/2 entry columns and open the header name and address rows
        /// and table 3. Other periods do the reverse and re-apply the CE &gt; 0 rule for AJ on
        /// every row. Both header cells must exist, or Find returns null and the call throws.
        /// </summary>
        public void lockUnLockA_TK(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Both cells are looked up by their full path in the sheet's static cells. They mark
            // the first and last rows of the header range locked or opened below.
            var nganhNgheCell = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            var soLaoDongCell = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/diaChi");
            HTKKCMCTableInfo table;
            List<int> cols;
            int firstLoca;
            // Holds the CE value of the row being checked.
            double dientichtongthe = 0;
            if (PeriodInfo.KieuKy == "D")
            {
                foreach (var tbInfo in sInfo.Tables)
                {
                    table = tbInfo;
                    // Columns are computed per table, because table 1 adds Z.
                    cols = getColsLockMucA(table);
                    if (table.TableName == "table_1" || table.TableName == "table_2")
                        GeneralFunctions.LockUnLockColsInTable(sView, table, cols, true, true);
                }
                // CellTemplate rows are already one-based, so they go in without the + 1 used for
                // the header box rows.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, nganhNgheCell.CellTemplate.RowIndex, soLaoDongCell.CellTemplate.RowIndex, false, false);
                foreach (var tbInfo in sInfo.Tables)
                {
                    table = tbInfo;
                    cols = getColsLockMucA(table);
                    if (table.TableName == "table_3") GeneralFunctions.LockUnLockColsInTable(sView, table, cols, false, false);
                }
            }
            else
            {
                foreach (var tbInfo in sInfo.Tables)
                {
                    table = tbInfo;
                    cols = getColsLockMucA(table);
                    if (table.TableName == "table_1" || table.TableName == "table_2")
                    {
                        GeneralFunctions.LockUnLockColsInTable(sView, table, cols, false, false);
                        // Rows advance one-based from the first data row, one step per row value.
                        firstLoca = table.Location.DataLocationTemplateRowStart;
                        dientichtongthe = 0;
                        foreach (var vla in table.RowsValues)
                        {
                            // Blank CE reads as 0, so empty rows are unticked and locked.
                            dientichtongthe = Convert.ToDouble(sView.Cells[firstLoca - 1, HTKKFile.ColumnLettersToIndex("CE") - 1].Value);
                            sView.Cells[firstLoca - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = dientichtongthe <= 0 ? false : sView.Cells[firstLoca - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value;
                            sView.Cells[firstLoca - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = dientichtongthe <= 0;
                            firstLoca += 1;
                        }
                    }
                }
                // The reverse of the "D" branch: the header name and address range is locked.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, nganhNgheCell.CellTemplate.RowIndex, soLaoDongCell.CellTemplate.RowIndex, true, true);
                foreach (var tbInfo in sInfo.Tables)
                {
                    table = tbInfo;
                    cols = getColsLockMucA(table);
                    if (table.TableName == "table_3") GeneralFunctions.LockUnLockColsInTable(sView, table, cols, true, true);
                }
            }
        }

        /// <summary>
        /// Columns C, L and U are the entry columns. Table 1 also locks Z.
        /// </summary>
        public List<int> getColsLockMucA(HTKKCMCTableInfo table)
        {
            // Returned in this order: C, L, U, and then Z for table 1 only.
            List<int> cols = new List<int>();
            cols.Add(HTKKFile.ColumnLettersToIndex("C"));
            cols.Add(HTKKFile.ColumnLettersToIndex("L"));
            cols.Add(HTKKFile.ColumnLettersToIndex("U"));
            if (table.TableName == "table_1")
                cols.Add(HTKKFile.ColumnLettersToIndex("Z"));

            return cols;
        }


        /// <summary>
        /// Applies to tables that repeat the name of the table at tableIndex, each repeat being
        /// another business location. Only their head-office cell is toggled.
        /// </summary>
        public void removeTruSoChinhTuBangSau(SheetView sView, int tableIndex, HTKKCMCSheetInfo sInfo, string pathTruSoChinh)
        {
            // Matching is by name, so every other block with the same name is affected, but not
            // the block at tableIndex.
            string tableName = sInfo.Tables[tableIndex].TableName;
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                if (i != tableIndex && tableName == sInfo.Tables[i].TableName)
                {
                    var cell = sInfo.Tables[i].Header.StaticCells.Find(x => x.Path == pathTruSoChinh);
                    if (cell != null)
                    {
                        // Receives the one-based template row and column of that block's
                        // head-office cell.
                        GeneralFunctions.LockUnLockCol(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds up columns L, Q, U, Z and AE over all rows of tables 1-3 into the five total cells.
        /// The Q and AE totals are also copied into the two amount-payable cells. A missing static
        /// cell makes Find return null and the write throw.
        /// </summary>
        public void tinhSumCt16_17_18_tk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // The five accumulators feed the tongCT11 to tongCT15 paths, from L, Q, U, Z and AE in
            // that order.
            double tongCT11 = 0, tongCT12 = 0, tongCT13 = 0, tongCT14 = 0, tongCT15 = 0;
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                if (sInfo.Tables[i].TableName == "table_1"
                    || sInfo.Tables[i].TableName == "table_2"
                    || sInfo.Tables[i].TableName == "table_3")
                {
                    int colGiamThue = HTKKFile.ColumnLettersToIndex("C");
                    int colThanhTien = HTKKFile.ColumnLettersToIndex("L");
                    int colSoLuong = HTKKFile.ColumnLettersToIndex("Q");
                    int colThueGTGT = HTKKFile.ColumnLettersToIndex("U");
                    int colThueSD = HTKKFile.ColumnLettersToIndex("Z");
                    int colThueTTDB = HTKKFile.ColumnLettersToIndex("AE");
                    // Each table's rows are read one-based from its first data row, and repeated
                    // blocks are included.
                    int rowIndex = sInfo.Tables[i].Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < sInfo.Tables[i].RowsValues.Count; j++)
                    {
                        HTKKFile.RemoveValidate(sView, rowIndex + j - 1,
                            HTKKFile.ColumnLettersToIndex("U"));

                        // Blank cells add 0. A non-numeric value throws, and the caller's catch
                        // ends the rest of the edit handling.
                        double thanhTien = Convert.ToDouble(sView.Cells[rowIndex + j - 1, colThanhTien - 1].Value);
                        double soLuong = Convert.ToDouble(sView.Cells[rowIndex + j - 1, colSoLuong - 1].Value);
                        double thueGTGT = Convert.ToDouble(sView.Cells[rowIndex + j - 1, colThueGTGT - 1].Value);
                        double thueSuDung = Convert.ToDouble(sView.Cells[rowIndex + j - 1, colThueSD - 1].Value);
                        double thueTTDB = Convert.ToDouble(sView.Cells[rowIndex + j - 1, colThueTTDB - 1].Value);

                        tongCT11 = tongCT11 + thanhTien;
                        tongCT12 = tongCT12 + soLuong;
                        tongCT13 = tongCT13 + thueGTGT;
                        tongCT14 = tongCT14 + thueSuDung;
                        tongCT15 = tongCT15 + thueTTDB;
                    }
                }
            }
            // Each target cell is found by its full path among the sheet's static cells.
            var ct211 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT11");
            var ct212 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT12");
            var ct213 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT13");
            var ct214 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT14");
            var ct215 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT15");
            var ct216 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT18/soThueGTGT_ct12");
            var ct217 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT18/soThueTNCN_ct15");

            sView.Cells[ct211.CellTemplate.RowIndex - 1, ct211.CellTemplate.ColIndex - 1].Value = tongCT11;
            sView.Cells[ct212.CellTemplate.RowIndex - 1, ct212.CellTemplate.ColIndex - 1].Value = tongCT12;
            sView.Cells[ct213.CellTemplate.RowIndex - 1, ct213.CellTemplate.ColIndex - 1].Value = tongCT13;
            sView.Cells[ct214.CellTemplate.RowIndex - 1, ct214.CellTemplate.ColIndex - 1].Value = tongCT14;
            sView.Cells[ct215.CellTemplate.RowIndex - 1, ct215.CellTemplate.ColIndex - 1].Value = tongCT15;
            // Example: Q totals 3,000,000 and AE totals 450,000. tongCT12 and soThueGTGT_ct12 both
            // get 3,000,000, and tongCT15 and soThueTNCN_ct15 both get 450,000.
            sView.Cells[ct216.CellTemplate.RowIndex - 1, ct216.CellTemplate.ColIndex - 1].Value = tongCT12;
            sView.Cells[ct217.CellTemplate.RowIndex - 1, ct217.CellTemplate.ColIndex - 1].Value = tongCT15;


        }

        // Bang danh muc TTDB
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string path11 = pathFile;
                // Once filled, the cache is returned and pathFile is ignored. A missing file
                // returns null and leaves the cache empty, so the next call retries.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                var _dicDMThueDB = new Dictionary<string, string[]>();
                var _dicDMThueDBTmp = new Dictionary<string, string>();
                var doc = new XmlDocument();
                // With no resolver, the XML loader does not fetch external DTDs or entities while
                // reading the file.
                doc.XmlResolver = null;
                if (!File.Exists(path11)) return null;
                doc.Load(path11);
                // Each Cell element's Value attribute holds one row, with fields separated by
                // "###".
                XmlNodeList list = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in list)
                {
                    // A Cell without a Value attribute throws here, and the whole load returns
                    // null with the cache unchanged.
                    string value11 = xmlNode.Attributes["Value"].Value;
                    var cellRow11 = Regex.Split(value11, "###");
                    // Only rows with at least five fields are used, since field 4 is read.
                    if (cellRow11.Length > 4)
                    {
                        string id = cellRow11[1];
                        // The display name includes the rate. For example, name "Beer" and field 4
                        // "65" give "Beer (65%)". Duplicate ids or names keep the first
                        // occurrence.
                        string name = cellRow11[2].Trim() + " (" + cellRow11[4].Trim() + "%)";
                        if (!_dicDMThueDBTmp.ContainsKey(id)) _dicDMThueDBTmp.Add(id, name);
                        if (!_dicDMThueDB.ContainsKey(name)) _dicDMThueDB.Add(name, cellRow11);
                    }
                }
                // Both caches are replaced together, and only after the whole file has been read.
                dicDMThueDB = _dicDMThueDB;
                dicDMThueDBTmp = _dicDMThueDBTmp;
                return _dicDMThueDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Merges several catalogue sources, in list order, into the same two dictionaries. First
        /// occurrence wins on duplicate ids or names.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                CatalogItem dm1;
                Dictionary<string, string[]> _dicDMThueDB = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMThueDBTmp = new Dictionary<string, string>();

                HTKKSerializer.Serializer _Serializer = new HTKKSerializer.Serializer();
                // An empty or null source list returns null before anything is cached, so the next
                // call tries again.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                string filePathConfig = "", configText = "";
                dmconfig dmConfig = null;
                danhmuc dm = null;
                List<CatalogItem> items = null;
                CatalogConfigEntry cell = null;
                int i;
                CatalogItem vvdm = null;
                // Sources are processed in list order, and the first one to claim an id or name
                // keeps it.
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        // pathSaveDataFile is preferred. When it is missing, pathSaveInt is read,
                        // and ReadAllText throws if that is missing too.
                        filePathConfig = pathDm.pathSaveDataFile;
                        if (!File.Exists(filePathConfig))
                            filePathConfig = pathDm.pathSaveInt;
                        configText = File.ReadAllText(filePathConfig);
                        // Config and data come from separate files. The data file is always
                        // pathDataDm.
                        dmConfig = _Serializer.Deserialize<dmconfig>(configText);


                        configText = File.ReadAllText(pathDm.pathDataDm);
                        dm = _Serializer.Deserialize<danhmuc>(configText);

                        // A source with no items or no config entries adds nothing, and the loop
                        // moves on to the next source.
                        if (dm != null && dm.items.Count > 0 && dmConfig != null && dmConfig.dmcfs.Count > 0)
                        {
                            items = dm.items;
                            cell = null;
                            // The first config entry whose type equals the catalogue's type is
                            // used, and the rest are ignored.
                            foreach (CatalogConfigEntry item in dmConfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dm.type))
                                {
                                    cell = item;
                                    break;
                                }
                            }
                            // A catalogue whose config has no matching type, or no cells, aborts
                            // the whole load with null, discarding sources already merged.
                            if (cell == null || cell.cells == null || cell.cells.Count == 0)
                                return null;
                            for (i = 0; i < items.Count; i++)
                            {
                                vvdm = items[i];
                                dm1 = vvdm;
                                // With no active list in the config, only items flagged check =
                                // true are taken. Otherwise an item must also appear in the active
                                // list as "~id~".
                                if (HTKKFormater.isNullString(cell.active))
                                {
                                    // Convert.ToBoolean accepts "true" or "false" in any case and
                                    // throws on any other text, which makes the whole load return
                                    // null.
                                    if (!HTKKFormater.isNullString(vvdm.check) && Convert.ToBoolean(vvdm.check))
                                    {
                                        // Same seven-field layout as the old XML rows: id, code,
                                        // name, unit, rate, "0", "1". Readers can therefore index
                                        // both formats alike.
                                        string[] cellRow11 = new string[7] { vvdm.id, vvdm.ma, vvdm.ten, vvdm.dvt, vvdm.thuesuat, "0", "1" };

                                        // The short-name dictionary is keyed by the item code
                                        // (field 1), not by the id.
                                        string id = cellRow11[1];
                                        string name = cellRow11[2];
                                        if (!string.IsNullOrEmpty(vvdm.thuesuat))
                                        {
                                            // Example: name "Beer" with rate "65" gives "Beer (65
                                            // %)". The space before % differs from the older
                                            // loader's "Beer (65%)".
                                            name = name + " (" + vvdm.thuesuat + " %)";
                                        }

                                        // Parent catalogue entries are added before the child, so
                                        // they are listed ahead of it.
                                        GeneralFunctions.GetParentDanhMuc(ref _dicDMThueDBTmp, ref _dicDMThueDB, vvdm.macha, dm.items);

                                        if (!_dicDMThueDBTmp.ContainsKey(id)) _dicDMThueDBTmp.Add(id, name);
                                        if (!_dicDMThueDB.ContainsKey(name)) _dicDMThueDB.Add(name, cellRow11);
                                    }

                                }
                                else
                                {
                                    // Ids are wrapped in tildes before searching, so "~12~" does
                                    // not match inside "~112~".
                                    if (cell.active.IndexOf("~" + vvdm.id + "~") > -1)
                                    {
                                        // Here check must be exactly lowercase "true", which is
                                        // stricter than the Convert.ToBoolean test used without an
                                        // active list.
                                        if ("true".Equals(vvdm.check))
                                        {
                                            string[] cellRow11 = new string[7] { vvdm.id, vvdm.ma, vvdm.ten, vvdm.dvt, vvdm.thuesuat, "0", "1" };

                                            string id = cellRow11[1];
                                            string name = cellRow11[2];
                                            if (!string.IsNullOrEmpty(vvdm.thuesuat))
                                            {
                                                name = name + " (" + vvdm.thuesuat + " %)";
                                            }

                                            GeneralFunctions.GetParentDanhMuc(ref _dicDMThueDBTmp, ref _dicDMThueDB, vvdm.macha, dm.items);

                                            if (!_dicDMThueDBTmp.ContainsKey(id)) _dicDMThueDBTmp.Add(id, name);
                                            if (!_dicDMThueDB.ContainsKey(name)) _dicDMThueDB.Add(name, cellRow11);
                                        }

                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // Old-format sources use their own pair of paths, with the same fallback
                        // order.
                        filePathConfig = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(filePathConfig))
                            filePathConfig = pathDm.pathSaveIntOld;
                        var doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(filePathConfig);
                        XmlNodeList list = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in list)
                        {
                            string value11 = xmlNode.Attributes["Value"].Value;
                            var cellRow11 = Regex.Split(value11, "###");
                            // Rows with fewer than three fields are skipped, and field 4 is read
                            // only from rows that pass.
                            if (cellRow11.Length > 2)
                            {
                                // In old-format rows, the last "###" field is the active flag.
                                // Only rows ending in "1" are loaded.
                                if (cellRow11[cellRow11.Length - 1] == "1")
                                {
                                    string id = cellRow11[1];
                                    string name = cellRow11[2].Trim();
                                    string thueSuat = cellRow11[4].Trim();
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        name = name + " (" + thueSuat + " %)";
                                    }
                                    if (!_dicDMThueDBTmp.ContainsKey(id)) _dicDMThueDBTmp.Add(id, name);
                                    if (!_dicDMThueDB.ContainsKey(name)) _dicDMThueDB.Add(name, cellRow11);
                                }
                            }
                        }
                    }
                }
                // The caches are replaced only when every source has loaded without an exception.
                dicDMThueDB = _dicDMThueDB;
                dicDMThueDBTmp = _dicDMThueDBTmp;
                return _dicDMThueDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //// Bang don vi
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {


                string path11 = pathFile;
                // Returns the cached map whichever file is named, including one filled by
                // GetDMTTDBDonVi.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                var _dicDMDonVi = new Dictionary<string, string>();
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path11);
                // Each Item element's lowercase "value" attribute becomes one entry.
                XmlNodeList list = doc.GetElementsByTagName("Item");
                int iCount = 0;
                foreach (XmlNode xmlNode in list)
                {
                    string value11 = xmlNode.Attributes["value"].Value;
                    iCount++;
                    // Keys are counters, so repeated unit names are all kept. The first entry gets
                    // key "1".
                    _dicDMDonVi.Add(iCount.ToString(), value11);
                }
                dicDMDonVi = _dicDMDonVi;
                return _dicDMDonVi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                string path11 = pathFile;
                // Shares the dicDMDonVi cache with GetDMDonVi. Whichever loader runs first serves
                // both, whatever file the other names.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                var _dicDMDonVi = new Dictionary<string, string>();
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path11);
                XmlNodeList list = doc.GetElementsByTagName("Item");
                int iCount = 0;
                foreach (XmlNode xmlNode in list)
                {
                    string value11 = xmlNode.Attributes["value"].Value;
                    iCount++;
                    _dicDMDonVi.Add(iCount.ToString(), value11);
                }
                dicDMDonVi = _dicDMDonVi;
                return _dicDMDonVi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //// Bang danh muc Khoang San   
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                string path11 = pathFile;
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                var _dicDMKhoangSan = new Dictionary<string, string[]>();
                var _dicDMKhoangSanTmp = new Dictionary<string, string>();
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path11);
                // Cell elements with a capitalised Value attribute, fields separated by "###".
                XmlNodeList list = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in list)
                {
                    string value11 = xmlNode.Attributes["Value"].Value;
                    // Rows with fewer than three fields throw on index 2, and the load returns
                    // null.
                    var cellRow11 = Regex.Split(value11, "###");
                    string id = cellRow11[1];
                    string name = cellRow11[2];
                    // Add throws on a repeated id or name. The catch then returns null and the
                    // earlier cache stays unchanged.
                    _dicDMKhoangSanTmp.Add(id, name);
                    // The whole split row is stored, and CellChange_0 reads it by field index.
                    _dicDMKhoangSan.Add(name, cellRow11);
                }
                dicDMKhoangSan = _dicDMKhoangSan;
                dicDMKhoangSanTmp = _dicDMKhoangSanTmp;
                return _dicDMKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Builds the mineral catalogue from all sources, applies tax-office prices, and resolves
        /// duplicate names. It fills dicDMKhoangSan, keyed by composite key, and _dmKSData, which
        /// getDonGia reads.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            string test = "###0103###020101###020302###020303###0301###0302###0303###0304###0401###0402###0403###0404###0405###0702###07030101###07030102###07030201###07030202###090201###090202###090204###090205###";
            try
            {
                // Set before the cache test, so callers see the flag even when this call loads
                // nothing new.
                this._isDmMoi = true;
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                // Reset only when a load is attempted, so a cached return keeps the existing list.
                this._dmKSData = new List<CatalogItem>();
                List<CatalogItem> data = new List<CatalogItem>();

                Dictionary<string, string[]> _dicDMKhoangSan = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMKhoangSanTmp = new Dictionary<string, string>();

                HTKKSerializer.Serializer _Serializer = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                // Sources are merged in list order into one item list before prices and names are
                // processed.
                foreach (PathDm item in pathDms)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.dmNew)
                    {
                        if (item.pathDonGiaTinh != null && item.pathDonGiaTinh.Count > 0)
                        {
                            // Price-table paths are collected across calls without duplicates,
                            // before the path check that may skip this source.
                            foreach (string vv in item.pathDonGiaTinh)
                            {
                                string pathTmp = pathDonGiaTinh.Find(o => o.Equals(vv));
                                if (HTKKFormater.isNullString(pathTmp)) pathDonGiaTinh.Add(vv);
                            }
                        }

                        // A source without data or config paths is skipped, but its price-table
                        // paths have already been collected above.
                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }
                        string filePathConfig = item.pathSaveDataFile;
                        if (!File.Exists(filePathConfig))
                            filePathConfig = item.pathSaveInt;
                        string configText = File.ReadAllText(filePathConfig);
                        dmconfig dmConfig = _Serializer.Deserialize<dmconfig>(configText);


                        configText = File.ReadAllText(item.pathDataDm);
                        danhmuc dm = _Serializer.Deserialize<danhmuc>(configText);

                        if (dm != null && dm.items.Count > 0 && dmConfig != null && dmConfig.dmcfs.Count > 0)
                        {
                            List<CatalogItem> items = dm.items;
                            CatalogConfigEntry cell = null;
                            foreach (CatalogConfigEntry _item in dmConfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(_item.type) && _item.type.Equals(dm.type))
                                {
                                    cell = _item;
                                    break;
                                }
                            }
                            // A catalogue with no matching config type aborts the whole load with
                            // null, discarding sources already gathered.
                            if (cell == null || cell.cells == null || cell.cells.Count == 0)
                                return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                var vvdm = items[i];
                                // Unlike the excise and environmental loaders, no check flag is
                                // tested: with no active list, every item is taken.
                                if (HTKKFormater.isNullString(cell.active))
                                {
                                    data.Add(vvdm);
                                }
                                else
                                {
                                    if (cell.active.IndexOf("~" + vvdm.id + "~") > -1)
                                    {
                                        data.Add(vvdm);
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        string filePathConfig = item.pathSaveDataFileOld;
                        if (!File.Exists(filePathConfig))
                            filePathConfig = item.pathSaveIntOld;
                        var doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(filePathConfig);
                        XmlNodeList list = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in list)
                        {
                            string value11 = xmlNode.Attributes["Value"].Value;
                            var cellRow11 = Regex.Split(value11, "###");
                            // Only the last field decides whether a row is loaded. Fields 0 to 4
                            // are then read, so a short active row throws.
                            if (cellRow11[cellRow11.Length - 1] == "1")
                            {
                                var itemOld = new CatalogItem();
                                itemOld.id = cellRow11[0];
                                itemOld.ma = cellRow11[1];
                                itemOld.ten = cellRow11[2];
                                itemOld.dvt = cellRow11[3];
                                itemOld.thuesuat = cellRow11[4];
                                // Old-format items are never loaded for 2019 annual periods.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                data.Add(itemOld);
                            }
                        }
                    }
                }


                // thay gia tinh neu dm cua co va cong ty tinh thue bang nhau
                if (data != null && data.Count > 0)
                {
                    // The price tables collected in pathDonGiaTinh are read for this period. Items
                    // are matched to them by code (ma), and their tax-office prices are taken from
                    // cqtgia.
                    List<CatalogItem> dataTTT = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    // The loop runs over data while inserts and removals go to this deep copy, so
                    // iteration is not disturbed.
                    List<CatalogItem> dataTmp = HTKKSerializer.Serializer.DeepCopy(data);
                    foreach (CatalogItem file in data)
                    {
                        // Every price row with the same code becomes a separate variant of the
                        // item.
                        var find = dataTTT.FindAll(obj => obj.ma.Equals(file.ma));
                        if (find != null && find.Count > 0)
                        {
                            CatalogItem itemOld = dataTmp.Find(obj => obj.id == file.id);
                            // The position is taken before this item's changes, so the variants
                            // land where the original item sat.
                            int index = dataTmp.FindIndex(obj => obj.id == file.id);
                            if (itemOld != null)
                            {
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    // For monthly periods the original is removed before the
                                    // inserts. Otherwise it is removed after them, so both paths
                                    // end with the same list.
                                    dataTmp.Remove(itemOld);
                                }
                            }


                            bool firstCol = false;
                            for (int i = 0; i < find.Count; i++)
                            {
                                CatalogItem itemTmp = HTKKSerializer.Serializer.DeepCopy(file);
                                // Example: item id 7 with two price rows of 100 and 150 becomes
                                // two copies carrying cqtgia 100 and 150 at its old position, and
                                // the original is dropped.
                                itemTmp.cqtgia = find[i].cqtgia;
                                itemTmp.isCqt = true;
                                dataTmp.Insert(index + i, itemTmp);
                            }
                            dataTmp.Remove(itemOld);
                        }
                    }
                    // The adjusted list replaces data, and dataTmp is reused to collect the
                    // entries chosen by name.
                    data = HTKKSerializer.Serializer.DeepCopy(dataTmp);
                    dataTmp = new List<CatalogItem>();

                    foreach (CatalogItem file in data)
                    {
                        CatalogItem itemTmp1 = HTKKSerializer.Serializer.DeepCopy(file);
                        // Entries sharing a display name are narrowed by getTaiNguyenForCombobox.
                        // When that yields nothing, only the first entry of the group is kept,
                        // unadjusted.
                        List<CatalogItem> findList = data.FindAll(obj => obj.ten.Equals(itemTmp1.ten));
                        if (findList != null && findList.Count > 1)
                        {
                            // Returns the chosen entry for this name group, or null when none
                            // applies.
                            itemTmp1 = GeneralFunctions.getTaiNguyenForCombobox(itemTmp1, findList);
                            if (itemTmp1 == null)
                            {
                                // Only the group's first entry by id is added in that case, so the
                                // other members add nothing.
                                if (file.id == findList[0].id)
                                {
                                    dataTmp.Add(HTKKSerializer.Serializer.DeepCopy(file));
                                }
                            }
                        }
                        if (itemTmp1 != null)
                        {

                            // Only a numeric level adds the spaces. A missing or non-numeric level
                            // leaves the name as it is.
                            if (!HTKKFormater.isNullString(itemTmp1.level) && HTKKFormater.IsNumber(itemTmp1.level))
                            {
                                // A numeric level prefixes the name with spaces (from addSpace) so
                                // the combo shows the hierarchy.
                                itemTmp1.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(itemTmp1.level, 0)) + itemTmp1.ten;
                            }
                            dataTmp.Add(itemTmp1);
                        }

                    }

                    for (int i = 0; i < dataTmp.Count; i++)
                    {
                        CatalogItem itemTmp1 = HTKKSerializer.Serializer.DeepCopy(dataTmp[i]);
                        // The composite key joins id, code, rate, minimum price and tax-office
                        // price with "_". For example, id "5", code "A", rate "10", no minimum and
                        // price "200" give "5_A_10__200". Separate price variants of one item
                        // therefore get separate keys.
                        string[] cellRow11 = new string[9] { itemTmp1.id, "_", itemTmp1.ma, "_", itemTmp1.thuesuat, "_", itemTmp1.giatoithieu, "_", itemTmp1.cqtgia };
                        string firstKey = String.Concat(cellRow11);
                        // Row layout: key, code, name, unit, rate, "0", "1", sub-item code,
                        // minimum price, maximum price. CellChange_0 reads index 7 as the sub-item
                        // code.
                        cellRow11 = new string[10] { firstKey, itemTmp1.ma, itemTmp1.ten, itemTmp1.dvt, itemTmp1.thuesuat, "0", "1", itemTmp1.matieumuc, itemTmp1.giatoithieu, itemTmp1.giatoida };
                        // Writing the key into id lets getDonGia find this item by the same key
                        // used in the dictionaries.
                        itemTmp1.id = firstKey;
                        // Repeated keys keep the first entry.
                        if (_dicDMKhoangSan.ContainsKey(firstKey))
                            continue;
                        string name = cellRow11[2];
                        // The short map is keyed by composite key here too, whereas the old loader
                        // keys it by item code.
                        _dicDMKhoangSanTmp.Add(firstKey, name);

                        _dicDMKhoangSan.Add(firstKey, cellRow11);
                        // Items reach _dmKSData in the same order as the dictionaries, and
                        // repeated keys are skipped.
                        _dmKSData.Add(itemTmp1);
                    }
                }


                dicDMKhoangSan = _dicDMKhoangSan;
                dicDMKhoangSanTmp = _dicDMKhoangSanTmp;
                return _dicDMKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the list built by the last GetDMKhoangSanNew load. It is empty until then.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        ////Bang khoang san bao ve moi truong       

        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                string path11 = pathFile;
                // Shares the mineral caches with GetDMKhoangSan, so whichever runs first fills
                // both and the other returns those entries.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                var _dicDMKhoangSan = new Dictionary<string, string[]>();
                var _dicDMKhoangSanTmp = new Dictionary<string, string>();
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path11);
                XmlNodeList list = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in list)
                {
                    string value11 = xmlNode.Attributes["Value"].Value;
                    // Same row format and failure rules as GetDMKhoangSan: repeated ids or names
                    // make Add throw and return null.
                    var cellRow11 = Regex.Split(value11, "###");
                    string id = cellRow11[1];
                    string name = cellRow11[2];
                    _dicDMKhoangSanTmp.Add(id, name);
                    _dicDMKhoangSan.Add(name, cellRow11);
                }
                dicDMKhoangSan = _dicDMKhoangSan;
                dicDMKhoangSanTmp = _dicDMKhoangSanTmp;
                return _dicDMKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        /// <summary>
        /// Same source merging as the mineral loader, without price adjustment. Results go to
        /// dicDMKSBVMT, keyed by display name and read by table 7.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                // Sets the shared flag just as the mineral loader does, before its own cache test.
                this._isDmMoi = true;
                // Uses its own short map as the cache test, separate from the mineral caches.
                if (dicDMKSBVMTTmp.Count > 0) return dicDMKSBVMTTmp;
                this._dmBVMTData = new List<CatalogItem>();
                CatalogItem dm1;
                List<CatalogItem> data = new List<CatalogItem>();

                Dictionary<string, string[]> _dicDMKSBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMKhoangSanTmp = new Dictionary<string, string>();

                HTKKSerializer.Serializer _Serializer = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (PathDm item in pathDms)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.dmNew)
                    {
                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }
                        string filePathConfig = item.pathSaveDataFile;
                        if (!File.Exists(filePathConfig))
                            filePathConfig = item.pathSaveInt;
                        string configText = File.ReadAllText(filePathConfig);
                        dmconfig dmConfig = _Serializer.Deserialize<dmconfig>(configText);


                        configText = File.ReadAllText(item.pathDataDm);
                        danhmuc dm = _Serializer.Deserialize<danhmuc>(configText);

                        if (dm != null && dm.items.Count > 0 && dmConfig != null && dmConfig.dmcfs.Count > 0)
                        {
                            List<CatalogItem> items = dm.items;
                            CatalogConfigEntry cell = null;
                            foreach (CatalogConfigEntry idm in dmConfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(idm.type) && idm.type.Equals(dm.type))
                                {
                                    cell = idm;
                                    break;
                                }
                            }
                            if (cell == null || cell.cells == null || cell.cells.Count == 0)
                                return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                var vvdm = items[i];
                                dm1 = vvdm;
                                if (HTKKFormater.isNullString(cell.active))
                                {
                                    // With no active list, only items whose check text converts to
                                    // true are taken.
                                    if (!HTKKFormater.isNullString(vvdm.check) && Convert.ToBoolean(vvdm.check))
                                    {
                                        data.Add(vvdm);
                                    }
                                }
                                else
                                {
                                    // With an active list, membership is enough and the check flag
                                    // is not read.
                                    if (cell.active.IndexOf("~" + vvdm.id + "~") > -1)
                                    {
                                        data.Add(vvdm);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string filePathConfig = item.pathSaveDataFileOld;
                        if (!File.Exists(filePathConfig))
                            filePathConfig = item.pathSaveIntOld;
                        var doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(filePathConfig);
                        XmlNodeList list = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xmlNode in list)
                        {
                            string value11 = xmlNode.Attributes["Value"].Value;
                            var cellRow11 = Regex.Split(value11, "###");
                            if (cellRow11[cellRow11.Length - 1] == "1")
                            {
                                var itemOld = new CatalogItem();
                                itemOld.id = cellRow11[0];
                                itemOld.ma = cellRow11[1];
                                itemOld.ten = cellRow11[2];
                                itemOld.dvt = cellRow11[3];
                                itemOld.thuesuat = cellRow11[4];
                                // Same 2019 annual exclusion as the mineral loader. It depends on
                                // the year and period type stored by PreBindData.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                data.Add(itemOld);
                            }
                        }
                    }
                }
                if (data != null && data.Count > 0)
                {
                    foreach (CatalogItem item in data)
                    {
                        // item1 is the source item and is changed in place below. item2 only
                        // carries the display name.
                        var item1 = item;
                        CatalogItem item2 = new CatalogItem();
                        item2.ten = item1.ten;
                        // Items sharing a name get their code appended, for example "Sand( 0301
                        // )", so the combo and the name-keyed dictionary can tell them apart.
                        List<CatalogItem> sameNameItems = data.FindAll(obj => obj.ten.Equals(item2.ten));
                        if (sameNameItems != null && sameNameItems.Count > 1)
                        {
                            item2.ten = item2.ten + "( " + item1.ma + " )";
                        }


                        // Same composite key as the mineral loader. No price variants are made, so
                        // cqtgia is whatever the source item carries.
                        string[] cellRow11 = new string[9] { item1.id, "_", item1.ma, "_", item1.thuesuat, "_", item1.giatoithieu, "_", item1.cqtgia };
                        string firstKey = String.Concat(cellRow11);
                        cellRow11 = new string[10] { firstKey, item1.ma, item2.ten, item1.dvt, item1.thuesuat, "0", "1", item1.matieumuc, item1.giatoithieu, item1.giatoida };
                        // The composite key is written back into the item, so _dmBVMTData ids
                        // match the keys in dicDMKSBVMTTmp.
                        item1.id = firstKey;
                        // A repeated composite key is skipped entirely and adds nothing to the
                        // list.
                        if (_dicDMKhoangSanTmp.ContainsKey(firstKey))
                            continue;
                        string name = cellRow11[2];
                        _dicDMKhoangSanTmp.Add(firstKey, name);
                        // Two keys can still share a suffixed name (same name and same code). The
                        // first one keeps the name-keyed slot, while both stay in the short map
                        // and the list.
                        if (!_dicDMKSBVMT.ContainsKey(name))
                        {
                            _dicDMKSBVMT.Add(name, cellRow11);
                        }

                        _dmBVMTData.Add(item1);
                    }
                }
                dicDMKSBVMT = _dicDMKSBVMT;
                dicDMKSBVMTTmp = _dicDMKhoangSanTmp;
                return _dicDMKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        ////Bang khoang san bao ve moi truong
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string fileName = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                string maxFileName = "";

                List<string> listTmp = new List<string>();
                // The configured interface folder is scanned for file names containing
                // "Catalogue_DM_thue_BVMT_". The text after that prefix, minus ".xml", is kept as
                // a date suffix.
                var configurationPath = HTKKConfig.INTERFACE_INI;
                var di = new DirectoryInfo(configurationPath);
                if (di.Exists)
                {
                    var tmp = di.GetFiles();

                    if (tmp.Length > 0)
                    {
                        foreach (var item in tmp)
                        {
                            if (item.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                listTmp.Add(item.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }

                DateTime firstDate;
                // Starting floor for the newest-file search. Any file dated after it can replace
                // it.
                DateTime iDate = new DateTime(1900, 1, 1);
                int iiiYear = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                // Unset month text converts to 0.
                int iiiMonth = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                // The cache check comes after the directory scan, so the scan runs on every call.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;
                string _pathFile = "";
                // Monthly and "D" periods use the last day of their month as the cut-off.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // An unset month converts to 0, and the DateTime constructor then throws. The
                    // catch logs it and returns null.
                    firstDate = new DateTime(iiiYear, iiiMonth, 1);
                    // Ngày cuối cùng của tháng đó = ngày đầu tháng sau - ngày đầu tháng.
                    firstDate = firstDate.AddMonths(1);
                    // Example: month 2 of 2024 gives 1 March minus one day, which is 29 February
                    // 2024.
                    firstDate = firstDate.AddDays(-1);

                    for (int i = 0; i < listTmp.Count; i++)
                    {
                        // The first two characters are the month and the rest is the year. A
                        // suffix that does not fit this gives 0, and the DateTime constructor
                        // throws.
                        DateTime iiDate = new DateTime(ConvertHelpers.ConvertToInt(listTmp[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listTmp[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(firstDate, iiDate) < 0) { continue; }
                        if (DateTime.Compare(iiDate, iDate) < 0) { continue; }
                        // Keeps the newest file dated on or before the cut-off. Example: files
                        // 012024 and 072024 with a cut-off of 31 March 2024 select 012024.
                        iDate = iiDate;
                        maxFileName = listTmp[i];
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // Annual periods cut off at 31 December of the declared year.
                    firstDate = new DateTime(iiiYear, 12, 1);
                    // Ngày cuối cùng của tháng đó = ngày đầu tháng sau - ngày đầu tháng.
                    firstDate = firstDate.AddMonths(1);
                    firstDate = firstDate.AddDays(-1);

                    // The 2020 annual period always uses the "012020" file.
                    if (PeriodInfo.Nam == "2020")
                    {
                        maxFileName = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < listTmp.Count; i++)
                        {
                            DateTime iiDate = new DateTime(ConvertHelpers.ConvertToInt(listTmp[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listTmp[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(firstDate, iiDate) < 0) { continue; }
                            if (DateTime.Compare(iiDate, iDate) < 0) { continue; }
                            iDate = iiDate;
                            maxFileName = listTmp[i];
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Unset quarter text converts to 0 before it is passed on.
                    int quyen = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // For quarters, the last day of the quarter is used as the cut-off date.
                    firstDate = GeneralFunctions.GetNgayDauQuy(quyen, iiiYear, 1, 1);
                    // Ngày cuối cùng của tháng đó = ngày đầu tháng sau - ngày đầu tháng.
                    firstDate = firstDate.AddMonths(3);
                    // Three months after the first day of the quarter, minus one day.
                    firstDate = firstDate.AddDays(-1);
                    for (int i = 0; i < listTmp.Count; i++)
                    {
                        DateTime iiDate = new DateTime(ConvertHelpers.ConvertToInt(listTmp[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listTmp[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(firstDate, iiDate) < 0) { continue; }
                        if (DateTime.Compare(iiDate, iDate) < 0) { continue; }
                        iDate = iiDate;
                        maxFileName = listTmp[i];
                    }
                }
                // With no qualifying file, maxFileName stays unset, the path names no existing
                // catalogue, and the method returns null below.
                _pathFile = pathFile + "\\Catalogue_DM_thue_BVMT_" + maxFileName + ".xml";
                var _dicDMThueBVMT = new Dictionary<string, string[]>();
                var _dicDMThueBVMTTmp = new Dictionary<string, string>();
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                // A missing file returns null with the cache still empty, so the next call tries
                // again.
                if (!File.Exists(_pathFile)) return null;
                doc.Load(_pathFile);
                // Here the elements are Item, with a capitalised Value attribute.
                XmlNodeList list = doc.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in list)
                {
                    // Item values split as code###name###..., with the rate at index 3 used by
                    // table 6.
                    string value11 = xmlNode.Attributes["Value"].Value;
                    var cellRow11 = Regex.Split(value11, "###");
                    string id = cellRow11[0];
                    string name = cellRow11[1];
                    // Add throws on a repeated code or name, and the whole load then returns null.
                    _dicDMThueBVMTTmp.Add(id, name);
                    _dicDMThueBVMT.Add(cellRow11[1], cellRow11);
                }
                dicDMThueBVMT = _dicDMThueBVMT;
                dicDMThueBVMTTmp = _dicDMThueBVMTTmp;
                return _dicDMThueBVMTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }
        /// <summary>
        /// ma is a composite key. Items match when their id equals it, and the first match wins.
        /// Only a positive tax-office price is returned, otherwise 0.
        /// </summary>
        public double getDonGia(string ma)
        {
            double dongia = 0;
            try
            {
                // Until GetDMKhoangSanNew has filled _dmKSData, every price is 0.
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    var item = _dmKSData.Find(x => x.id == ma);
                    if (item != null)
                    {
                        // Example: cqtgia "250000" gives 250000. A value of "0" or a negative
                        // price leaves 0.
                        if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                        {
                            dongia = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(item.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return dongia;

        }

        /// <summary>
        /// Re-applies the header values to child rows for the active cell. ActiveCell indexes are
        /// zero-based, hence the + 1.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            int iRow = winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1;
            int iCol = winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1;
            var sInfo = ToKhaiInfo.SheetInfos[0];
            // The table index may be negative. SetCacDongCon still checks whether the row is one
            // of the header rows that feed table 3.
            int idxTable = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);
            SetCacDongCon(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], iRow, iCol, idxTable, TTinChung.mst);
            // Always returns true, even when nothing was updated.
            return true;
        }

        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The sheet 3 grid is passed in. The layout is fetched inside from SheetInfos[3].
            TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Rows with an empty or "0" rate in J get the original rate from F. Rows with a real rate
        /// are left as entered.
        /// </summary>
        public void TinhLaiThueSuatPL01_3(SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                var sInfoPL = ToKhaiInfo.SheetInfos[3];
                // Appendix 3 may be absent, and then nothing changes.
                if (sInfoPL == null) return;
                int colThueSuatGoc = HTKKFile.ColumnLettersToIndex("F");
                int colThueSuat = HTKKFile.ColumnLettersToIndex("J");
                // Only the first table of appendix 3 is adjusted.
                HTKKCMCTableInfo table = sInfoPL.Tables[0];
                int iRowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string thueSuat = sViewPL.Cells[iRowStart + i - 1, colThueSuat - 1].Text.Trim();
                    // Example: J "" or "0" with F "10" sets J to "10". J "0.0" is kept, because
                    // only the exact text "0" counts.
                    if (string.IsNullOrEmpty(thueSuat) || thueSuat == "0")
                    {
                        string thueSuatGoc = sViewPL.Cells[iRowStart + i - 1, colThueSuatGoc - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(thueSuatGoc))
                        {
                            sViewPL.Cells[iRowStart + i - 1, colThueSuat - 1].Text = thueSuatGoc;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // After an import, appendix 3 rates are filled the same way as on a formula
                // update.
                TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Runs for every period. The 2026-only step below follows it.
                GeneralFunctions.FillDataMstCu(xmlNode);
                // Item codes in the environmental-tax detail are rewritten only for 2026 periods.
                if (PeriodInfo.Nam == "2026")
                {
                    // Path relative to the exported node, pointing at the item code field of each
                    // environmental-tax detail line.
                    string pathMaHH = "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTaiNguyen/ThueBVMT/CTietThueBVMT/ct2_ma";
                    GeneralFunctions.ReplaceMaHH(xmlNode, pathMaHH);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        /// <summary>
        /// Copies header fields of the edited block (head-office flag, location code, commune name
        /// and code, location name, the taxpayer's tax code) into hidden columns of every row. Each
        /// header cell must exist, or the read throws.
        /// </summary>
        public void SetCacDongCon(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, int tableIndex, string mst)
        {
            HTKKCMCCellInfo truSoChinhCell = null;
            HTKKCMCCellInfo maDiaDiemCell = null;
            HTKKCMCCellInfo tenXaCell = null;
            HTKKCMCCellInfo maXaCell = null;
            HTKKCMCCellInfo tenDiaDiemCell = null;
            HTKKCMCCellInfo mstDiaDiemCell = null;
            HTKKCMCTableInfo table;
            object truSoChinh, maDiaDiem, tenXa, maXa;
            // Header fields are copied only for blocks of table 1 or 2.
            if (tableIndex >= 0 && (sInfo.Tables[tableIndex].TableName == "table_1" || sInfo.Tables[tableIndex].TableName == "table_2"))
            {
                table = sInfo.Tables[tableIndex];
                truSoChinhCell = table.Header.StaticCells.Find(x => x.Path == "truSoChinh");
                maDiaDiemCell = table.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                tenXaCell = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                maXaCell = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");
                // Header values are read as raw cell values: truSoChinh goes to BS, ma_diaDiemKD
                // to BN, the commune name to BO and the commune code to BP.
                truSoChinh = sView.Cells[truSoChinhCell.CellTemplate.RowIndex - 1, truSoChinhCell.CellTemplate.ColIndex - 1].Value;
                maDiaDiem = sView.Cells[maDiaDiemCell.CellTemplate.RowIndex - 1, maDiaDiemCell.CellTemplate.ColIndex - 1].Value;
                tenXa = sView.Cells[tenXaCell.CellTemplate.RowIndex - 1, tenXaCell.CellTemplate.ColIndex - 1].Value;
                maXa = sView.Cells[maXaCell.CellTemplate.RowIndex - 1, maXaCell.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, truSoChinh, HTKKFile.ColumnLettersToIndex("BS"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiem, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXa, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maXa, HTKKFile.ColumnLettersToIndex("BP"));
                tenDiaDiemCell = table.Header.StaticCells.Find(x => x.Path == "ten_diaDiemKD");
                // The location name goes to BK.
                object tenDiaDiem = sView.Cells[tenDiaDiemCell.CellTemplate.RowIndex - 1, tenDiaDiemCell.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenDiaDiem, HTKKFile.ColumnLettersToIndex("BK"));
                mstDiaDiemCell = table.Header.StaticCells.Find(x => x.Path == "mst_diaDiemKD");
                object mstDiaDiem = sView.Cells[mstDiaDiemCell.CellTemplate.RowIndex - 1, mstDiaDiemCell.CellTemplate.ColIndex - 1].Value;
                // CA receives the mst argument itself. Callers in this class pass TTinChung.mst.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, mst, HTKKFile.ColumnLettersToIndex("CA"));
            }
            // Sheet-level header cells used to fill table 3. Their rows are compared with iRow
            // below.
            maDiaDiemCell = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ma_diaDiemKD");
            tenXaCell = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ten_xaPhuong");
            maXaCell = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ma_xaPhuong");
            // && binds tighter than ||. Table 3 is therefore also refreshed when the edited row is
            // the header's location-code or commune-name row, whatever table was detected.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_3" || iRow == maDiaDiemCell.CellTemplate.RowIndex || iRow == tenXaCell.CellTemplate.RowIndex)
            {
                // Table 3 is found by name, so an edit on those header rows refreshes it from any
                // table.
                table = sInfo.Tables.Find(x => x.TableName == "table_3");
                maDiaDiem = sView.Cells[maDiaDiemCell.CellTemplate.RowIndex - 1, maDiaDiemCell.CellTemplate.ColIndex - 1].Value;
                tenXa = sView.Cells[tenXaCell.CellTemplate.RowIndex - 1, tenXaCell.CellTemplate.ColIndex - 1].Value;
                maXa = sView.Cells[maXaCell.CellTemplate.RowIndex - 1, maXaCell.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiem, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXa, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maXa, HTKKFile.ColumnLettersToIndex("BP"));
            }
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_4")
            {
                table = sInfo.Tables[tableIndex];
                maDiaDiemCell = table.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                tenXaCell = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                maXaCell = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");
                // Each table 4 block reads its own header cells, not the sheet-level ones.
                maDiaDiem = sView.Cells[maDiaDiemCell.CellTemplate.RowIndex - 1, maDiaDiemCell.CellTemplate.ColIndex - 1].Value;
                tenXa = sView.Cells[tenXaCell.CellTemplate.RowIndex - 1, tenXaCell.CellTemplate.ColIndex - 1].Value;
                maXa = sView.Cells[maXaCell.CellTemplate.RowIndex - 1, maXaCell.CellTemplate.ColIndex - 1].Value;
                // Table 4 keeps these values one column further right (BO-BQ) than tables 1-3.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiem, HTKKFile.ColumnLettersToIndex("BO"));
                // The commune name goes to BP and the commune code to BQ.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXa, HTKKFile.ColumnLettersToIndex("BP"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maXa, HTKKFile.ColumnLettersToIndex("BQ"));
            }
        }      
        /// <summary>
        /// Collects distinct keys from BV of every table except table 8 and the last table, then
        /// from BW of tables 1-3. A key counts only if it splits on "~~~" into exactly four
        /// non-empty parts (month, year, commune, sub-item code).
        /// </summary>
        public List<string> GetAllKeyForTableD(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            List<string> keys = new List<string>();
            // Count - 1 skips the last table, the one TongHopBangD rebuilds, so its own keys are
            // never read back.
            for (int i = 0; i < sInfo.Tables.Count - 1; i++)
            {
                var table = sInfo.Tables[i];
                if (table.TableName == "table_8") continue;
                int iRowStart = table.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < table.RowsValues.Count; j++)
                {
                    var key = sView.Cells[iRowStart + j - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Text;
                    // keys.Contains drops repeats and keeps the order in which keys were first
                    // seen.
                    if (!string.IsNullOrEmpty(key) && !keys.Contains(key))
                    {
                        // check key
                        List<string> itemssss = GeneralFunctions.SplitString2(key, "~~~");
                        // Keys that fail this check never reach the summary, even when their rows
                        // hold amounts.
                        if (itemssss.Count == 4 && !string.IsNullOrEmpty(itemssss[0]) && !string.IsNullOrEmpty(itemssss[1])
                            && !string.IsNullOrEmpty(itemssss[2]) && !string.IsNullOrEmpty(itemssss[3]))

                            keys.Add(key);
                    }
                }
            }

            // BW keys from tables 1-3 are added after every BV key, and those already present are
            // skipped.
            for (int i = 0; i < sInfo.Tables.Count - 1; i++)
            {
                var table = sInfo.Tables[i];
                if (table.TableName == "table_1" || table.TableName == "table_2" || table.TableName == "table_3")
                {
                    int iRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        var key = sView.Cells[iRowStart + j - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Text;
                        if (!string.IsNullOrEmpty(key) && !keys.Contains(key))
                        {
                            // check key
                            List<string> itemssss = GeneralFunctions.SplitString2(key, "~~~");
                            if (itemssss.Count == 4 && !string.IsNullOrEmpty(itemssss[0]) && !string.IsNullOrEmpty(itemssss[1])
                                && !string.IsNullOrEmpty(itemssss[2]) && !string.IsNullOrEmpty(itemssss[3]))

                                keys.Add(key);
                        }
                    }
                }
            }
            return keys;
        }

        /// <summary>
        /// Adds the colSum value of every row whose colKey text equals keyCompare into
        /// dicKeysTableD, creating the entry on the first match. Example: two rows keyed K with
        /// values 100 and 50 give dicKeysTableD[K] = 150.
        /// </summary>
        public void createKeysTableD(SheetView sView, HTKKCMCTableInfo table, string keyCompare, int colKey, int colSum)
        {
            int iRowStart = table.Location.DataLocationTemplateRowStart;

            for (int j = 0; j < table.RowsValues.Count; j++)
            {
                string key = sView.Cells[iRowStart + j - 1, colKey - 1].Text;
                // Rows whose key differs by case or spacing are not summed.
                if (keyCompare.Equals(key))
                {
                    // A blank cell adds 0 but still creates the entry, so a key can appear in the
                    // summary with a sum of 0.
                    double sumValue = Convert.ToDouble(sView.Cells[iRowStart + j - 1, colSum - 1].Value);
                    if (!dicKeysTableD.ContainsKey(key))
                        dicKeysTableD.Add(keyCompare, sumValue);
                    else
                        dicKeysTableD[keyCompare] += sumValue;
                }
            }

        }

        /// <summary>
        /// Rebuilds table D, the last table, from scratch. Tables 1-3 add Q under their BV key and
        /// BT under their BW key, table 4 adds AD, and other tables add BB. The result table then
        /// gets one row per distinct key.
        /// </summary>
        public void TongHopBangD(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo)
        {
            dicKeysTableD.Clear();
            // Keys are collected first, and each table is then scanned once per key.
            List<string> allTableKeys = GetAllKeyForTableD(sView, sInfo);

            int pp = 0;
            // Count - 1 again excludes the result table, and table_8 adds nothing.
            for (int i = 0; i < sInfo.Tables.Count - 1; i++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[i];
                if (table.TableName == "table_8") continue;
                //Xác định loại cột sẽ lấy dữ liệu
                int colKey = -1, colSum = -1;
                if (table.TableName == "table_1" || table.TableName == "table_2" || table.TableName == "table_3")
                {
                    colKey = HTKKFile.ColumnLettersToIndex("BV");
                    colSum = HTKKFile.ColumnLettersToIndex("Q");
                }

                else if (table.TableName == "table_4")
                {
                    colKey = HTKKFile.ColumnLettersToIndex("BV");
                    colSum = HTKKFile.ColumnLettersToIndex("AD");
                }
                else
                {
                    colKey = HTKKFile.ColumnLettersToIndex("BV");
                    colSum = HTKKFile.ColumnLettersToIndex("BB");
                }
                // Every key is compared with every row of the table, so the work grows with keys
                // times rows.
                foreach (var item in allTableKeys)
                {
                    string findKey = item;
                    createKeysTableD(sView, table, findKey, colKey, colSum);
                }
            }
            pp = 0;
            for (int i = 0; i < sInfo.Tables.Count - 1; i++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[i];
                int colKey = -1, colSum = -1;
                if (!(table.TableName == "table_1" || table.TableName == "table_2" || table.TableName == "table_3")) continue;
                {
                    // Second pass for tables 1-3: BT values are added under their BW key, which
                    // can be a different key from the row's BV.
                    colKey = HTKKFile.ColumnLettersToIndex("BW");
                    colSum = HTKKFile.ColumnLettersToIndex("BT");
                }
                foreach (var item in allTableKeys)
                {
                    string findKey = item;
                    createKeysTableD(sView, table, findKey, colKey, colSum);
                }
            }

            // Index of the last table, which receives the summary.
            int numberOfAllRowAlllTable = sInfo.Tables.Count - 1;

            HTKKCMCTableInfo tableLayKetQua = sInfo.Tables[numberOfAllRowAlllTable];
            int iRowStartTableLayKetQua = tableLayKetQua.Location.DataLocationTemplateRowStart;
            // All rows but the first are removed and the first is reset. One row is then inserted
            // per further key, so the row count equals the key count.
            if (tableLayKetQua.RowsValues.Count > 1)
                GeneralFunctions.RemoveDataRows(sView, numberOfAllRowAlllTable, iRowStartTableLayKetQua, tableLayKetQua.RowsValues.Count - 1, sInfo);

            // The remaining first row is reset to the table defaults before it is refilled.
            GeneralFunctions.setDefaultAllTable(sView, tableLayKetQua);

            pp = 0;
            foreach (KeyValuePair<string, double> pair in dicKeysTableD)
            {
                // Example: three keys keep the reset first row and insert two more, at the start
                // row and then the row after it.
                if (pp > 0)
                    GeneralFunctions.InsertTableRow(sView, iRowStartTableLayKetQua + pp - 1, -1, iRowStartTableLayKetQua + pp - 1, -1, -1, sInfo, numberOfAllRowAlllTable);
                pp++;
            }
            // The first day of the declaration period, used to resolve sub-item names.
            DateTime firstDateCalendar = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
            int ii = 0;
            // Rows follow the dictionary's insertion order, that is, the order keys were first
            // seen in the tables.
            foreach (KeyValuePair<string, double> pair in dicKeysTableD)
            {
                List<string> itemssss = GeneralFunctions.SplitString2(pair.Key, "~~~");
                string thang = itemssss[0];
                string nam = itemssss[1];
                string ma_xa_CQT = itemssss[2];
                string maTieuMuc = itemssss[3];
                double sum = pair.Value;
                // Parts of the key: month, year, commune code and sub-item code, in that order.
                string tenTieuMuc = GeneralFunctions.GetTenTmByMaTm(maTieuMuc, firstDateCalendar);
                // These catalogue paths are relative to the current working directory.
                string ma_xa_PhuongXa = GeneralFunctions.GetValueInDm(@"..\InterfaceIni\Catalogue_CQT_Dia_Ban.xml", "Value", ma_xa_CQT + "###", "Value");
                string ma_huyen_PhuongXa = "", ten_xa_PhuongXa = "";
                if (!string.IsNullOrEmpty(ma_xa_PhuongXa))
                {
                    var list = GeneralFunctions.SplitString2(ma_xa_PhuongXa, "###");
                    // Commune lookup results are used only when they split into exactly three
                    // parts. Otherwise the district and commune columns show just " - ".
                    if (list.Count == 3)
                    {
                        ma_huyen_PhuongXa = list[1];
                        ten_xa_PhuongXa = list[2];
                    }
                }
                // The tax office code and name are looked up separately in the same catalogue,
                // using the commune code.
                string maChiCucThue = GeneralFunctions.GetValueInDm(@"..\InterfaceIni\Catalogue_CQThu_Dia_Ban.xml", "MaXa", ma_xa_CQT, "MaCQThu");
                string tenChiCucThue = GeneralFunctions.GetValueInDm(@"..\InterfaceIni\Catalogue_CQThu_Dia_Ban.xml", "MaXa", ma_xa_CQT, "TenCQThu");


                // The deadline does not depend on the key, so every summary row gets the same
                // date.
                DateTime hanNopToKhai = GeneralFunctions.GetHanNopToKhai(PeriodInfo, _HeaderInfo);
                string ma_QuanHuyen = GeneralFunctions.GetValueInDm(@"..\InterfaceIni\Catalogue_DBHC_Dia_Ban.xml", "MaXa", ma_xa_CQT, "MaDBHC");

                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Value = thang;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Value = tenTieuMuc;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("I") - 1].Value = sum;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = maTieuMuc;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Value = ma_xa_CQT;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Value = pair.Key;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = ma_huyen_PhuongXa + " - " + ten_xa_PhuongXa;
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("BN") - 1].Value = ma_huyen_PhuongXa;

                // Shown as "code - name". An empty lookup leaves just " - ".
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = maChiCucThue + " - " + tenChiCucThue;
                // ma chi cuc thue
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Value = maChiCucThue;

                // Written as text in day/month/year form.
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = hanNopToKhai.ToString("dd/MM/yyyy");
                // ma quan huyen
                sView.Cells[iRowStartTableLayKetQua + ii - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = ma_QuanHuyen;
                ii++;
            }
        }

        public void TinhCotSttTTDB(SheetView sView, HTKKCMCTableInfo table, int iRow)
        {
            int iColXX = HTKKFile.ColumnLettersToIndex("BL");
            int iCol = HTKKFile.ColumnLettersToIndex("I");
            string testStr = sView.Cells[iRow - 1, iColXX - 1].Text;
            string[] split = testStr.Split(new Char[] { '.' });
            if (split.Length == 2)
            {
                // Convert.ToInt32 throws when the part after the dot is not a whole number.
                sView.Cells[iRow - 1, iCol - 1].Value = "[19" + GeneralFunctions.GetSttVietnameseLetter(Convert.ToInt32(split[1])) + "]";
            }
        }

        /// <summary>
        /// Copies AE into BT and BL into B for every table 1/2 row, and sums BT of rows whose BS
        /// box is unticked, per table. When box B_28 is ticked, each table's sum is added to the BT
        /// of its first row, but only if that row itself is ticked.
        /// </summary>
        public void TinhTongSoThuePhaiNopTNCN_MucA_I_II(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // The same cell as cellHeader_Check_2. Convert.ToBoolean reads a null value as false.
            var celllCheck = GeneralFunctions.ArrayCellId("B_28");
            bool checkTruSoChinh = Convert.ToBoolean(sView.Cells[celllCheck[1], celllCheck[0]].Value);
            double tong_CT11_TNCN = 0, tong_CT11_GTTT = 0;

            int iCol_CheckGiamThue_To_khai = HTKKFile.ColumnLettersToIndex("BS");
            int iCol_XacNhanGiamThue_PL = HTKKFile.ColumnLettersToIndex("AE");
            int iCol_Tong_XacNhanGiamThue_PL = HTKKFile.ColumnLettersToIndex("BT");
            int iCol_ThanhTien = HTKKFile.ColumnLettersToIndex("BL");           
            int cotHangHoa = HTKKFile.ColumnLettersToIndex("B");
            foreach (var tbInfo in sInfo.Tables)
            {
                var table = tbInfo;
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    int iRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        // BS holds the block's head-office flag, copied by SetCacDongCon, so every
                        // row of a block shares it.
                        bool _check = Convert.ToBoolean(sView.Cells[iRowStart + j - 1, iCol_CheckGiamThue_To_khai - 1].Value);
                        // BT is reset to AE on every call, so the addition below starts from the
                        // row's own AE instead of building up over repeated runs.
                        sView.Cells[iRowStart + j - 1, iCol_Tong_XacNhanGiamThue_PL - 1].Value = sView.Cells[iRowStart + j - 1, iCol_XacNhanGiamThue_PL - 1].Value;
                        sView.Cells[iRowStart + j - 1, cotHangHoa - 1].Value = sView.Cells[iRowStart + j - 1, iCol_ThanhTien - 1].Value;
                        if (!_check)
                        {
                            // Table 1 sums form the VAT total and table 2 sums the income tax
                            // total.
                            double value = Convert.ToDouble(sView.Cells[iRowStart + j - 1, iCol_Tong_XacNhanGiamThue_PL - 1].Value);
                            // Repeated blocks of the same table add into one shared sum.
                            if (table.TableName == "table_1")
                                tong_CT11_GTTT += value;
                            else
                                tong_CT11_TNCN += value;
                        }
                    }
                }
            }
            // nếu bo check trụ sở chính thì không set lại tổng
            if (!checkTruSoChinh) return;
            foreach (var tbInfo in sInfo.Tables)
            {
                var table = tbInfo;
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    int iRowStart = table.Location.DataLocationTemplateRowStart;
                    // Example: block A of table 1 is ticked with AE 100 on its first row, and
                    // blocks B and C are unticked with AE 40 and 60. The sum is 100, so A's
                    // first-row BT becomes 200.
                    bool _check = Convert.ToBoolean(sView.Cells[iRowStart - 1, iCol_CheckGiamThue_To_khai - 1].Value);
                    if (_check)
                    {
                        if (table.TableName == "table_1")
                            sView.Cells[iRowStart - 1, iCol_Tong_XacNhanGiamThue_PL - 1].Value = Convert.ToDouble(sView.Cells[iRowStart - 1, iCol_Tong_XacNhanGiamThue_PL - 1].Value) + tong_CT11_GTTT;
                        else
                            sView.Cells[iRowStart - 1, iCol_Tong_XacNhanGiamThue_PL - 1].Value = Convert.ToDouble(sView.Cells[iRowStart - 1, iCol_Tong_XacNhanGiamThue_PL - 1].Value) + tong_CT11_TNCN;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the fixed VAT (1701) and income tax (1003) sub-item codes and names into every
        /// row of tables 1 and 2, and blanks them in table 3. "D" periods do the reverse. Each path
        /// must exist in RowsInfo, or the write throws.
        /// </summary>
        public void ThayDoiTieuMucA(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            foreach (var tbInfo in sInfo.Tables)
            {
                HTKKCMCTableCellInfo MaObj, TenObj, MaObj_CPLoi, TenObj_CPLoi;
                if (tbInfo.TableName == "table_1" || tbInfo.TableName == "table_2")
                {
                    // Cells are found by path in the row layout, and only their column is used.
                    MaObj = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct12_maTieuMuc");
                    TenObj = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct12_tenTieuMuc");
                    MaObj_CPLoi = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct15_maTieuMuc");
                    TenObj_CPLoi = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct15_tenTieuMuc");
                    int iRowStart = tbInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                    {
                        // Names are resolved with the header and period, while the codes
                        // themselves are fixed.
                        sView.Cells[iRowStart + i - 1, MaObj.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy == "D" ? "" : maTieuMucGTGT);
                        sView.Cells[iRowStart + i - 1, TenObj.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucGTGT, TTinChung, PeriodInfo));
                        sView.Cells[iRowStart + i - 1, MaObj_CPLoi.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy == "D" ? "" : maTieuMucTNCN);
                        sView.Cells[iRowStart + i - 1, TenObj_CPLoi.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucTNCN, TTinChung, PeriodInfo));
                    }
                }
                if (tbInfo.TableName == "table_3")
                {
                    MaObj = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct12_maTieuMuc");
                    TenObj = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct12_tenTieuMuc");
                    MaObj_CPLoi = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct15_maTieuMuc");
                    TenObj_CPLoi = tbInfo.RowsInfo.Cells.Find(x => x.Path == "ct15_tenTieuMuc");
                    int iRowStart = tbInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                    {
                        // The reverse of tables 1 and 2: codes are written only for "D".
                        sView.Cells[iRowStart + i - 1, MaObj.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy != "D" ? "" : maTieuMucGTGT);
                        sView.Cells[iRowStart + i - 1, TenObj.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucGTGT, TTinChung, PeriodInfo));
                        sView.Cells[iRowStart + i - 1, MaObj_CPLoi.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy != "D" ? "" : maTieuMucTNCN);
                        sView.Cells[iRowStart + i - 1, TenObj_CPLoi.CellTemplate.ColIndex - 1].Value = (PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucTNCN, TTinChung, PeriodInfo));
                    }
                }
            }
        }

        /// <summary>
        /// Sums H over rows of the appendix's second table whose AC equals the table type ("I",
        /// "II", "III") and whose AA equals the item code. Returns 0 when the appendix is absent.
        /// </summary>
        public double TimGiamThue_Pl_01_3(SheetView sView_01_3, HTKKCMCSheetInfo sInfo_01_3, string maMuc_TK, string maNhomNganhNghe_TK)
        {
            if (sInfo_01_3 == null) return 0;
            // Only the second table of appendix 3 is searched.
            var tableInfo = sInfo_01_3.Tables[1];

            int colIndex_MaNhomNganhNghe_PL = HTKKFile.ColumnLettersToIndex("AA");
            int colIndex_MaMuc_PL = HTKKFile.ColumnLettersToIndex("AC");
            int colFindIndex_GiamThue_PL = HTKKFile.ColumnLettersToIndex("H");

            double giamThue_01_3 = 0;

            int firstStartLoca = tableInfo.Location.DataLocationTemplateRowStart;
            for (int j = 0; j < tableInfo.RowsValues.Count; j++)
            {
                var cellName = sView_01_3.Cells[firstStartLoca + j - 1, colIndex_MaMuc_PL - 1].Text;
                // Exact text comparisons. Example: rows with AC "I", AA "X" and H values of 50,000
                // and 30,000 give 80,000 for a table 1 row whose BM is "X".
                if (cellName != maMuc_TK) continue;

                var maMuc = sView_01_3.Cells[firstStartLoca + j - 1, colIndex_MaNhomNganhNghe_PL - 1].Text;
                if (maMuc != maNhomNganhNghe_TK) continue;

                // Blank H adds 0, and non-numeric text throws to the caller.
                double cellValue = Convert.ToDouble(sView_01_3.Cells[firstStartLoca + j - 1, colFindIndex_GiamThue_PL - 1].Value);
                giamThue_01_3 += cellValue;
            }
            return giamThue_01_3;
        }

        /// <summary>
        /// Q = BZ minus the matching appendix reduction. For example, BZ 1,000,000 with 200,000
        /// claimed in the appendix gives Q = 800,000.
        /// </summary>
        public void tinhCt12_tk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var sInfo_01 = ToKhaiInfo.SheetInfos[0];
            var sView_01 = winFpSpread.Sheets[0];
            int cotSoTienGiamThue_01 = HTKKFile.ColumnLettersToIndex("Q");
            int cotGiamThue_01 = HTKKFile.ColumnLettersToIndex("BZ"); 
            int cotMaMuc_01 = HTKKFile.ColumnLettersToIndex("BM");

            // SheetInfos[3] may be null. TimGiamThue_Pl_01_3 then returns 0, and Q simply equals
            // BZ.
            var sInfo_01_3 = ToKhaiInfo.SheetInfos[3];
            var sView_01_3 = winFpSpread.Sheets[3];

            foreach (var tbInfo_01 in sInfo_01.Tables)
            {
                //1. Tìm chỉ tiêu cần tính
                string tableName = tbInfo_01.TableName;
                // Returns rather than skipping, so only tables placed before the first table
                // outside 1-3 are processed.
                if (tableName != "table_1" && tableName != "table_2" && tableName != "table_3") return;
                // Maps the table name to the type label stored in appendix column AC.
                string tableType = tableName == "table_1" ? "I" : (tableName == "table_2" ? "II" : (tableName == "table_3" ? "III" : ""));
                if (string.IsNullOrEmpty(tableType)) continue;
                if (tbInfo_01.TableName == tableName)
                {
                    int firstLocationStart = tbInfo_01.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tbInfo_01.RowsValues.Count; j++)
                    {
                        var maMuc_TK = sView_01.Cells[firstLocationStart + j - 1, cotMaMuc_01 - 1].Text;
                        // Blank BZ reads as 0, so a row with only an appendix reduction gets a
                        // negative Q.
                        double value_01 = Convert.ToDouble(sView_01.Cells[firstLocationStart + j - 1, cotGiamThue_01 - 1].Value);

                        double giamThue_01_3 = TimGiamThue_Pl_01_3(sView_01_3, sInfo_01_3, tableType, maMuc_TK);

                        // Written on every row of every table processed, even when no reduction
                        // matches.
                        sView_01.Cells[firstLocationStart + j - 1, cotSoTienGiamThue_01 - 1].Value = value_01 - giamThue_01_3;
                    }
                }
            }
        }
    }
}
