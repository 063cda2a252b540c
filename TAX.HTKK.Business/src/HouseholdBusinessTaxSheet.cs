/*
 * Drives a two-sheet FarPoint Spread declaration form. Sheet 0 is the main form and sheet 1 is a
 * detail list whose totals feed it, and the class holds the catalogue caches that the edit
 * handlers read. The catalogue loaders parse XML files or JSON catalogues into instance
 * dictionaries, mostly in pairs: one maps a code or key to a display name for combo lists, and one
 * maps a display name or key to the full field array. Each loader returns early once its map has
 * entries. The cell-edit handlers look the chosen text up in those arrays and copy codes, units,
 * rates and prices into nearby cells, while CellChange_1 pushes detail totals into fixed
 * main-sheet cells, and Validate_0 and Validate_1 mark cells pink and colour each tab. PreBindData
 * should run before GetDMKhoangSanNew and GetDMKSBVMTNew, and one of those two must run before
 * convertMa2Id and convertId2Ma will rewrite catalogue nodes on import and export.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{

    /// <summary>
    /// Holds per-form state: the catalogue caches, the flattened item lists with composite keys,
    /// the _isDmMoi flag and the period fields. The handlers read only what the loaders stored in
    /// these fields, so one instance must serve both the loaders and the handlers of a form.
    /// </summary>
    public class HouseholdBusinessTaxSheet
    {
        /// <summary>
        /// Field arrays used by the column C handler of CellEditchange_0. GetDMKhoangSan and
        /// GetDMKSBVMT key it by the name in field 2 and store the raw split row, while
        /// GetDMKhoangSanNew keys it by composite key and stores a seven-field array. In both
        /// layouts field 2 is the name, and the handler reads field 4 as the rate.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Unit names keyed "1", "2" and so on by position. Only GetDMDonVi fills it, and its early
        /// return also tests it.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Key or code to display name for the resource catalogue. All three resource loaders use
        /// its Count as their cache flag, so a non-empty map from any one of them stops the others
        /// from loading.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        /// <summary>
        /// Name to raw split row for the catalogue file chosen by GetDMThueBVMT. The bvmt branch of
        /// CellEditchange_0 indexes it with the chosen text.
        /// </summary>
        Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to name from the same file. Its Count is the cache flag of GetDMThueBVMT.
        /// </summary>
        Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Name to raw split row of the active industry rows. It is read when column F of the main
        /// sheet is edited.
        /// </summary>
        Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to name for the same rows, and the cache flag of GetDMNganhNgheKD.
        /// </summary>
        Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();
        /// <summary>
        /// Group name to raw split row. CellEditchange_1 and FinishImportXML copy fields 0, 2 and 3
        /// of the chosen row into U18:U20.
        /// </summary>
        Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to name for groups, and the cache flag of GetDMNhomNganhNgheKD.
        /// </summary>
        Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();
        /// <summary>
        /// Display name with rate to field array, shared by both excise loaders. The ttdb branch of
        /// CellEditchange_0 indexes it with the chosen text.
        /// </summary>
        Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to display name, and the cache flag that both excise loaders test.
        /// </summary>
        Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Display name to seven-field array for the combined catalogue. Only GetDMKSBVMTNew fills
        /// it, and the tain2 branch reads it when IS_DM_MOI is "1".
        /// </summary>
        Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Composite key to display name, and the cache flag of GetDMKSBVMTNew.
        /// </summary>
        Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Resource items whose id has been replaced by the composite key. getDonGia, Validate_0
        /// and validateTaiNguyen find items here by key, and the import and export converters also
        /// use it. It is replaced at the start of each GetDMKhoangSanNew run that gets past the
        /// cache check.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Combined-catalogue items with the same id rewrite. convertMa2Id and convertId2Ma search
        /// this list when their type is not 1.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// GetDMKhoangSanNew and GetDMKSBVMTNew set this to true, and nothing in this class sets it
        /// back to false. While it is false, convertMa2Id and convertId2Ma return at once.
        /// </summary>
        private bool _isDmMoi = false;

        /// <summary>
        /// Year and period kind copied by PreBindData. Until it runs they are empty, and the
        /// new-style loaders then keep every legacy XML item, because their annual 2019 skip
        /// compares against these values.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";

        /// <summary>
        /// Province unit-price file paths that GetDMKhoangSanNew gathers from the pathDonGiaTinh
        /// lists of its entries. Duplicates are skipped and nothing removes entries, so the list
        /// only grows over the life of the instance.
        /// </summary>
        List<string> pathDonGiaTinh = new List<string>();

        /// <summary>
        /// Stores the year and period kind for the catalogue loaders; the other parameters are not
        /// read. If PeriodInfo is null, the exception is only logged and both fields keep their
        /// earlier values.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                namKK = PeriodInfo.Nam;
                kieuKyKK = PeriodInfo.KieuKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

            }
        }

        /// <summary>
        /// Sets up the main sheet once the period is known. It copies PeriodInfo.ToChucKhaiThay
        /// into column AA of row 11 and hides row 13 for periods that are not annual. From the
        /// cutoff period onward it zeroes U105 and U106 and locks U105.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // ColumnLettersToIndex gives a position that the code uses minus one as the
                // zero-based Cells column, so col1 - 1 addresses AA.
                int col1 = HTKKFile.ColumnLettersToIndex("AA");
                int[] ctID_1 = GeneralFunctions.ArrayCellId("D_22");
                int[] ctID_2 = GeneralFunctions.ArrayCellId("D_24");
                int[] ctID_3 = GeneralFunctions.ArrayCellId("D_26");
                int[] ctID_4 = GeneralFunctions.ArrayCellId("D_30");
                int[] ctID_5 = GeneralFunctions.ArrayCellId("D_32");
                int[] ctID_6 = GeneralFunctions.ArrayCellId("D_34");
                int[] ctID_7 = GeneralFunctions.ArrayCellId("J_36");
                int[] ctID_8 = GeneralFunctions.ArrayCellId("F_40");
                int[] ctID_9 = GeneralFunctions.ArrayCellId("F_43");
                int[] ctID_10 = GeneralFunctions.ArrayCellId("T_43");
                int[] ctID_11 = GeneralFunctions.ArrayCellId("J_45");
                int[] ctID_12 = GeneralFunctions.ArrayCellId("H_47");
                int[] ctID_13 = GeneralFunctions.ArrayCellId("J_47");
                int[] ctID_14 = GeneralFunctions.ArrayCellId("N_47");
                int[] ctID_15 = GeneralFunctions.ArrayCellId("P_47");
                int[] ctID_16 = GeneralFunctions.ArrayCellId("E_51");
                int[] ctID_17 = GeneralFunctions.ArrayCellId("E_53");
                int[] ctID_18 = GeneralFunctions.ArrayCellId("E_55");
                int[] ctID_19 = GeneralFunctions.ArrayCellId("E_57");
                int[] ctID_20 = GeneralFunctions.ArrayCellId("J_59");
                int[] ctID_21 = GeneralFunctions.ArrayCellId("W_59");
                // Only the value "1" is written. For any other value the AA cell keeps its
                // contents rather than being cleared.
                if (PeriodInfo.ToChucKhaiThay == "1")
                {
                    sView.Cells[10, (col1 - 1)].Text = PeriodInfo.ToChucKhaiThay;
                }
                else
                {

                }
                // Rows[12] is the thirteenth sheet row, and nothing in this method makes it
                // visible again. A null KieuKy throws here, so the catch logs it and none of the
                // period steps below run.
                if (!PeriodInfo.KieuKy.Equals("Y"))
                {
                    sView.Rows[12].Visible = false;
                }
                var nam = PeriodInfo.Nam;
                var thang = PeriodInfo.Thang;
                var quy = PeriodInfo.Quy;
                var kieuky = PeriodInfo.KieuKy;
                // Each cell name is parsed twice, once for its column and once for its row. The
                // indexes are then used in Cells exactly as ArrayCellId returns them.
                int col_ti_le = GeneralFunctions.ArrayCellId("U_105")[0];
                int row_ti_le = GeneralFunctions.ArrayCellId("U_105")[1];
                int col_ph_ti_le = GeneralFunctions.ArrayCellId("U_106")[0];
                int row_ph_ti_le = GeneralFunctions.ArrayCellId("U_106")[1];
                // Year 2018 with quarter 3 leaves both cells as they are, while year 2018 with
                // month 8 sets them to "0". A year that does not parse reads as 0 and never
                // qualifies. U106 is zeroed but its lock is not changed, and period kinds other
                // than Y, Q, M and D change nothing.
                if (kieuky.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                    {
                        sView.Cells[row_ti_le, col_ti_le].Value = "0";
                        sView.Cells[row_ti_le, col_ti_le].Locked = true;
                        sView.Cells[row_ph_ti_le, col_ph_ti_le].Value = "0";
                    }
                }
                else if (kieuky.Equals("Q"))
                {
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                    {
                        sView.Cells[row_ti_le, col_ti_le].Value = "0";
                        sView.Cells[row_ti_le, col_ti_le].Locked = true;
                        sView.Cells[row_ph_ti_le, col_ph_ti_le].Value = "0";
                    }
                }
                else if (kieuky.Equals("M") || kieuky.Equals("D"))
                {
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                    {
                        sView.Cells[row_ti_le, col_ti_le].Value = "0";
                        sView.Cells[row_ti_le, col_ti_le].Locked = true;
                        sView.Cells[row_ph_ti_le, col_ph_ti_le].Value = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        void SetFormula(SheetView sView)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        void ResetFormula(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit on the main sheet at the 1-based iRow and iCol. The column decides the
        /// action. F turns an industry name into its code in AC, E turns a place name into its code
        /// in AC, C fills the row from the catalogue that AC names and toggles the M lock, and W
        /// drops its formula. Each test is a separate if, but they check different columns, so an
        /// edit runs only the branches for its own column.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Sheets[0] is used for every lookup, so iRow and iCol are treated as main-sheet
                // positions.
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                int col1 = HTKKFile.ColumnLettersToIndex("F");
                int col2 = HTKKFile.ColumnLettersToIndex("E");
                int col3 = HTKKFile.ColumnLettersToIndex("C");
                int col4 = HTKKFile.ColumnLettersToIndex("Q");
                int col5 = HTKKFile.ColumnLettersToIndex("AC");
                int col6 = HTKKFile.ColumnLettersToIndex("AB");
                int col7 = HTKKFile.ColumnLettersToIndex("K");
                int col8 = HTKKFile.ColumnLettersToIndex("M");
                int colR = HTKKFile.ColumnLettersToIndex("U");
                int col9 = HTKKFile.ColumnLettersToIndex("H");
                int col10 = HTKKFile.ColumnLettersToIndex("J");
                int col11 = HTKKFile.ColumnLettersToIndex("W");
                int col12 = HTKKFile.ColumnLettersToIndex("AD");
                // arr is reused by the F, ttdb, bvmt and tain2 branches. In tain2 it is set by
                // TryGetValue, which leaves it null on a miss.
                string[] arr;
                if (iCol == col1)
                {
                    // The industry cell's text must be a key of the name map. An unknown or empty
                    // text throws KeyNotFoundException, which is only logged, so the AC cell keeps
                    // its old value.
                    arr = dicDMNganhNgheKD[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    // GetDMNganhNgheKD stores the whole split row, and its first field is the
                    // code, so AC receives the code of the chosen name. A row with fewer than two
                    // fields leaves AC unchanged.
                    if (arr.Length > 1)
                    {
                        sheet.Cells[(int)iRow - 1, col5 - 1].Text = arr[0];
                    }
                }
                if (iCol == col2)
                {
                    // Column AB holds the kind of place (matinh, mahuyen, maxa). The chosen name
                    // in E is turned back into its code in AC.
                    if (sheet.Cells[(int)iRow - 1, col6 - 1].Text.Trim() == "matinh")
                    {
                        // The edited text is itself the key into dicTinhTP, and the value found is
                        // written to AC. A text that is not a key throws KeyNotFoundException,
                        // which ends the handler through the catch and leaves AC unchanged.
                        string diaPhuong = HTKKWinDictionaryDiaDanh.dicTinhTP[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        sheet.Cells[(int)iRow - 1, col5 - 1].Text = diaPhuong;
                    }

                    if (sheet.Cells[(int)iRow - 1, col6 - 1].Text.Trim() == "mahuyen")
                    {
                        // District and ward maps are looked up by value. If several codes share
                        // the name, the last one in enumeration order wins.
                        foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                        {
                            if (entry.Value == sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                            {
                                sheet.Cells[(int)iRow - 1, col5 - 1].Text = entry.Key;
                            }
                        }
                    }

                    if (sheet.Cells[(int)iRow - 1, col6 - 1].Text.Trim() == "maxa")
                    {
                        // As with districts, the scan matches on the value and writes the key. A
                        // name with no match leaves AC as it was, and an AB holding any other kind
                        // does nothing.
                        foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.dicPhuongXa)
                        {
                            if (entry.Value == sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                            {
                                sheet.Cells[(int)iRow - 1, col5 - 1].Text = entry.Key;
                            }
                        }
                    }
                }
                if (iCol == col3)
                {
                    // Column AC marks the table a row belongs to ("ttdb", "tain1", "bvmt",
                    // "tain2"). The same column C edit fills different columns for each table.
                    if (sheet.Cells[(int)iRow - 1, col5 - 1].Text.Trim() == "ttdb" && !string.IsNullOrEmpty(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        // The text must equal the display form built by whichever excise loader
                        // filled the map. GetDMThueTieuThuDB writes "name (rate%)", and
                        // GetDMThueTieuThuDBNew writes "name (rate %)" with a space. An empty C is
                        // skipped by the test above, and an unmatched text throws and is only
                        // logged.
                        arr = dicDMThueDB[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        // This guard allows length 4, but arr[4] is read next. A four-field array
                        // throws, and after the catch K and M are set while U and AB are not.
                        if (arr.Length > 3)
                        {
                            // In the arrays from both excise loaders, index 1 is the code and
                            // index 4 the rate. K and AB therefore receive the code and U the rate
                            // as a number. M receives index 3, which GetDMThueTieuThuDBNew fills
                            // from the item's dvt field.
                            sheet.Cells[(int)iRow - 1, col7 - 1].Value = arr[1];
                            sheet.Cells[(int)iRow - 1, col8 - 1].Value = arr[3];
                            sheet.Cells[(int)iRow - 1, colR - 1].Value = ConvertHelpers.ConvertToDouble(arr[4]);
                            sheet.Cells[(int)iRow - 1, col6 - 1].Value = arr[1];
                        }
                    }
                }
                if (iCol == col3)
                {
                    if (sheet.Cells[(int)iRow - 1, col5 - 1].Text.Trim() == "tain1")
                    {
                        // The tab colour and the C validation are reset first so that a valid
                        // choice clears an earlier pink mark.
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                        HTKKFile.RemoveValidate(sheet, (int)iRow - 1, col3 - 1);
                        // Only the stored name is trimmed before the comparison. The cell text is
                        // compared exactly as it is.
                        var mainCatego = sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // The scan does not stop at the first match. When several entries share
                        // the name, each is applied in turn, so the last one's values stay in the
                        // row. The pink mark remains if any of them had a zero rate, because it is
                        // cleared only before the loop.
                        foreach (KeyValuePair<string, string[]> entry in dicDMKhoangSan)
                        {
                            string[] arrVal = entry.Value;
                            // dicDMKhoangSan is keyed by name in the legacy loader but by
                            // composite key in the new one. Scanning the values for the name at
                            // index 2 works with both.
                            if (arrVal[2].Trim().Equals(mainCatego))
                            {
                                if (arrVal.Length > 3)
                                {
                                    if (arrVal.Length > 2)
                                    {
                                        // A rate of 0 or a rate that does not parse marks the item
                                        // as not declarable here: the cell is flagged with message
                                        // E_36 and the first tab is turned pink.
                                        if (ConvertHelpers.ConvertToInt(arrVal[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, col3 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")), 0);
                                            winFpSpread.TabStrip[0].BackColor = Color.Pink;
                                        }
                                        // H and AD receive field 1, the code. J receives field 3,
                                        // and U receives the rate from field 4 as a number.
                                        sheet.Cells[(int)iRow - 1, col9 - 1].Value = arrVal[1];
                                        sheet.Cells[(int)iRow - 1, col10 - 1].Value = arrVal[3];
                                        sheet.Cells[(int)iRow - 1, colR - 1].Value = ConvertHelpers.ConvertToDouble(arrVal[4]);
                                        // AB receives field 0. With GetDMKhoangSanNew this is the
                                        // composite key, which Validate_0 and validateTaiNguyen
                                        // later read back from AB to find the item for their rate
                                        // and price checks.
                                        sheet.Cells[(int)iRow - 1, col6 - 1].Value = arrVal[0];
                                        sheet.Cells[(int)iRow - 1, col12 - 1].Value = arrVal[1];
                                        // entry.Key is the composite key from GetDMKhoangSanNew.
                                        // The unit price in Q is that item's province price, or 0
                                        // when it has none.
                                        double value = getDonGia(entry.Key);
                                        sheet.Cells[(int)iRow - 1, col4 - 1].Value = value;
                                    }
                                }
                            }
                        }
                    }
                }
                if (iCol == col3)
                {
                    if (sheet.Cells[(int)iRow - 1, col5 - 1].Text.Trim() == "bvmt" && !string.IsNullOrEmpty(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        // GetDMThueBVMT keys this map by the name in field 1 and stores the raw
                        // split row, so field 0 is the code. An unmatched text throws and is only
                        // logged, and the row keeps its old values.
                        arr = dicDMThueBVMT[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        if (arr.Length > 1)
                        {
                            // H, AB and AD all receive the code from field 0, and J receives field
                            // 2.
                            sheet.Cells[(int)iRow - 1, col9 - 1].Value = arr[0];
                            sheet.Cells[(int)iRow - 1, col10 - 1].Value = arr[2];
                            // Q takes the catalogue price as text from index 3.
                            sheet.Cells[(int)iRow - 1, col4 - 1].Text = arr[3];
                            sheet.Cells[(int)iRow - 1, col6 - 1].Value = arr[0];
                            sheet.Cells[(int)iRow - 1, col12 - 1].Value = arr[0];
                        }
                    }
                }
                if (iCol == col3)
                {
                    if (sheet.Cells[(int)iRow - 1, col5 - 1].Text.Trim() == "tain2" && !string.IsNullOrEmpty(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo tInfo = sInfo.Tables[4];
                        HTKKCMCRowInfo rInfo = tInfo.RowsInfo;
                        HTKKCMCTableCellInfo cInfo = rInfo.Cells.Find(obj => obj.Path.Equals("ct2_ten"));
                        bool isDmMoi = false;
                        // IS_DM_MOI = "1" switches the lookup to the combined catalogue. Any other
                        // value, or a missing key, uses the resource catalogue.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string val_dmMoi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (val_dmMoi == "1") isDmMoi = true;
                        }
                        // dicDMKSBVMT is keyed by display name, with "( ma )" appended where names
                        // repeat, so the chosen text must match that form. dicDMKhoangSan is keyed
                        // by name only when a legacy loader filled it. After GetDMKhoangSanNew its
                        // keys are composite keys, so a name lookup misses and the row is left
                        // unchanged.
                        if (isDmMoi)
                        {
                            dicDMKSBVMT.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr);
                        }

                        // TryGetValue leaves arr null on a miss, and this test covers that case.
                        // H, AB and AD get the code from field 1, and J gets field 3. Unlike
                        // tain1, AB holds the plain code here rather than a composite key, and no
                        // price or rate is filled.
                        if (arr != null && arr.Length > 2)
                        {
                            sheet.Cells[(int)iRow - 1, col9 - 1].Value = arr[1];
                            sheet.Cells[(int)iRow - 1, col10 - 1].Value = arr[3];
                            sheet.Cells[(int)iRow - 1, col6 - 1].Value = arr[1];
                            sheet.Cells[(int)iRow - 1, col12 - 1].Value = arr[1];
                        }
                    }
                }
                // The M lock applies only to rows from the start of table 2 to the end of table
                // 4's data. Rows above or below keep whatever lock state they had.
                if (iCol == col3 && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {

                    // M (deduction) is locked while no item is chosen in C.
                    if (HTKKFormater.isNullString(sheet.Cells[(int)iRow - 1, col3 - 1].Text))
                    {
                        sheet.Cells[(int)iRow - 1, col8 - 1].Locked = true;
                    }
                    else sheet.Cells[(int)iRow - 1, col8 - 1].Locked = false;
                }

                if (iCol == col11)
                {
                    // Editing W replaces its formula with the current value, so later
                    // recalculation cannot overwrite the manual entry.
                    object value = sheet.Cells[(int)iRow - 1, col11 - 1].Value;
                    sheet.Cells[(int)iRow - 1, col11 - 1].Formula = "";
                    sheet.Cells[(int)iRow - 1, col11 - 1].Value = value;

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit on the detail sheet (Sheets[1]) at the 1-based iRow and iCol. A new
        /// group chosen in G18 fills U18:U20 from the group catalogue and recalculates N and O on
        /// every row of the first detail table. On annual forms, an edit in column H decides row by
        /// row whether K, M, N and O are zeroed and locked or opened for entry.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                int col1 = HTKKFile.ColumnLettersToIndex("G");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int col2 = HTKKFile.ColumnLettersToIndex("H");
                int col3 = HTKKFile.ColumnLettersToIndex("K");
                int col4 = HTKKFile.ColumnLettersToIndex("M");
                int colNT = HTKKFile.ColumnLettersToIndex("N");
                int colOT = HTKKFile.ColumnLettersToIndex("O");
                int colPT = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU1 = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");


                // Row 18, column G on the detail sheet selects the industry group. The group's
                // code and both rate percentages are copied to U18:U20.
                if (iCol == col1 && iRow == 18)
                {
                    // An unknown group name throws KeyNotFoundException, which is only logged.
                    // U18:U20 and the row values then keep their old contents.
                    string[] arr = dicDMNhomNganhNgheKD[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    // GetDMNhomNganhNgheKD stores the raw split row: field 0 is the group code,
                    // and fields 2 and 3 are the two percentages. At least four fields are
                    // therefore needed.
                    if (arr.Length > 3)
                    {
                        sheet.Cells[(int)iRow - 1, colU - 1].Text = arr[0];
                        // iRow + 1 - 1 is the zero-based index of the next sheet row. With iRow 18
                        // the three writes land in U18, U19 and U20.
                        sheet.Cells[(int)iRow + 1 - 1, colU - 1].Text = arr[2];
                        sheet.Cells[(int)iRow + 2 - 1, colU - 1].Text = arr[3];

                        HTKKCMCTableInfo t2 = ToKhaiInfo.SheetInfos[1].Tables[0];
                        // Every row of the first detail table is recalculated from its own K
                        // value, starting at the table's 1-based DataLocationTemplateRowStart. The
                        // rows change even when the edited G18 text selects the group already in
                        // place.
                        for (int i = 0; i < t2.RowsValues.Count; i++)
                        {
                            double val = ConvertHelpers.ConvertToDouble(sheet.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                            // The rates are percentages. For example K = 50,000,000 with arr[2] =
                            // "1" gives N = 500,000. O is rounded to whole units and N is not.
                            sheet.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = ConvertHelpers.ConvertToDouble(arr[2]) / 100 * val;
                            sheet.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = Math.Round(ConvertHelpers.ConvertToDouble(arr[3]) / 100 * val, 0);
                        }
                        
                    }
                }
                string nam = PeriodInfo.Nam;
                string thang = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string kieuky = PeriodInfo.KieuKy;
                // The H rule runs only for annual forms; for other period kinds an H edit changes
                // nothing here. GetValueCustom takes the 1-based row and column, so iRow and col2
                // are passed as they are.
                if (PeriodInfo.KieuKy == "Y" && iCol == col2)
                {
                    string val = GeneralFunctions.GetValueCustom(sheet, (int)iRow, col2, "NumberCellType");
                    string maKieuKy = "";
                    // The number of months is counted inclusively across years. For example
                    // 07/2023 to 06/2024 gives (2024-2023)*12 + 6 - 7 + 1 = 12.
                    double thangKK = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12 + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                    // Revenue H times the months below 100,000,000 means no tax is due for the
                    // row: K, M, N and O are zeroed and locked.
                    if (ConvertHelpers.ConvertToDouble(val) * thangKK < 100000000)
                    {
                        sheet.Cells[(int)iRow - 1, col3 - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, col3 - 1].Locked = true;
                        sheet.Cells[(int)iRow - 1, col4 - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, col4 - 1].Locked = true;
                        sheet.Cells[(int)iRow - 1, colNT - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, colNT - 1].Locked = true;
                        sheet.Cells[(int)iRow - 1, colOT - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, colOT - 1].Locked = true;
                    }
                    else
                    {
                        // K, N and O are unlocked but not refilled. Values zeroed by an earlier
                        // low-revenue edit stay 0 until the user enters them again.
                        sheet.Cells[(int)iRow - 1, col3 - 1].Locked = false;
                        sheet.Cells[(int)iRow - 1, colNT - 1].Locked = false;
                        sheet.Cells[(int)iRow - 1, colOT - 1].Locked = false;
                        // The period rule repeats AutoBindData_0. From annual 2019, Q4 2018 or
                        // August 2018 onward, M stays 0 and locked.
                        if (kieuky.Equals("Y"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                            {
                                sheet.Cells[(int)iRow - 1, col4 - 1].Value = "0";
                                sheet.Cells[(int)iRow - 1, col4 - 1].Locked = true;
                            }
                            else sheet.Cells[(int)iRow - 1, col4 - 1].Locked = false;
                        }
                        else if (kieuky.Equals("Q"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                            {
                                sheet.Cells[(int)iRow - 1, col4 - 1].Value = "0";
                                sheet.Cells[(int)iRow - 1, col4 - 1].Locked = true;
                            }
                            else sheet.Cells[(int)iRow - 1, col4 - 1].Locked = false;
                        }
                        else if (kieuky.Equals("M") || kieuky.Equals("D"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                            {
                                sheet.Cells[(int)iRow - 1, col4 - 1].Value = "0";
                                sheet.Cells[(int)iRow - 1, col4 - 1].Locked = true;
                            }
                            else sheet.Cells[(int)iRow - 1, col4 - 1].Locked = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs after a detail-sheet change. A K edit, or a change of the group in G18, copies the
        /// detail total into one pair of main-sheet revenue cells chosen by the group code in U18.
        /// It also puts the SUM formulas back on the two ct34 cells and, for rows below 20,
        /// recalculates N and O of the edited row. An M edit copies the detail deduction total to
        /// main-sheet ct35.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                int col1 = HTKKFile.ColumnLettersToIndex("F");
                int col2 = HTKKFile.ColumnLettersToIndex("E");
                int col3 = HTKKFile.ColumnLettersToIndex("C");
                int col4 = HTKKFile.ColumnLettersToIndex("G");
                int col5 = HTKKFile.ColumnLettersToIndex("AC");
                int col6 = HTKKFile.ColumnLettersToIndex("AB");
                int col7 = HTKKFile.ColumnLettersToIndex("K");
                int col8 = HTKKFile.ColumnLettersToIndex("M");
                int colR = HTKKFile.ColumnLettersToIndex("U");
                int col9 = HTKKFile.ColumnLettersToIndex("H");
                int col10 = HTKKFile.ColumnLettersToIndex("J");
                int col11 = HTKKFile.ColumnLettersToIndex("N");
                int col12 = HTKKFile.ColumnLettersToIndex("O");

                #region
                // A revenue edit (K) or a change of industry group (G18) recomputes the main-sheet
                // totals.
                if (iCol == col7 || (iCol == col4 && iRow == 18))
                {
                    HTKKCMCSheetInfo s0 = ToKhaiInfo.SheetInfos[1];
                    string pathTong11 = "PLuc_01_1_BK_CNKD/ct19";
                    string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                    string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                    string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                    string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                    string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                    string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                    string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                    string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
                    string path34b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                    string path34d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueTNCNPhatSinh/ct34";

                    // c1 comes from the detail sheet's static cells, and c2 to c11 come from the
                    // main sheet's. Find returns the first cell with that exact path, or null when
                    // the layout has none. The first use of a null one throws and ends the handler
                    // through the catch.
                    HTKKCMCCellInfo c1 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTong11); });
                    HTKKCMCCellInfo c2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path30a); });
                    HTKKCMCCellInfo c3 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path30c); });
                    HTKKCMCCellInfo c4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path31a); });
                    HTKKCMCCellInfo c5 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path31c); });
                    HTKKCMCCellInfo c6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path32a); });
                    HTKKCMCCellInfo c7 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path32c); });
                    HTKKCMCCellInfo c8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path33a); });
                    HTKKCMCCellInfo c9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path33c); });
                    HTKKCMCCellInfo c10 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path34b); });
                    HTKKCMCCellInfo c11 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path34d); });

                    // These totals are reinstated as formulas on every recompute. ClearData_1
                    // blanks them.
                    winFpSpread.Sheets[0].Cells[c10.CellTemplate.RowIndex - 1, c10.CellTemplate.ColIndex - 1].Formula = "SUM(P92:P99)";
                    winFpSpread.Sheets[0].Cells[c11.CellTemplate.RowIndex - 1, c11.CellTemplate.ColIndex - 1].Formula = "SUM(X92:X99)";


                    // Cell template RowIndex and ColIndex are used minus one on every Cells
                    // access, as 1-based positions.
                    double quy1 = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[1].Cells[c1.CellTemplate.RowIndex - 1, c1.CellTemplate.ColIndex - 1].Value);
                    // The group code in U18 decides which revenue pair on the main sheet receives
                    // the detail total. Any other code leaves all eight cells untouched.
                    string value_ti_le = winFpSpread.Sheets[1].Cells[17, colR - 1].Text;

                    switch (value_ti_le)
                    {
                        // Case "01" fills the ct30 pair, "02" the ct31 pair, "03" the ct32 pair
                        // and "04" the ct33 pair. Each case zeroes the other three pairs, so after
                        // any recognised code only one pair carries the detail total. For example,
                        // a total of 800,000,000 with code "02" puts 800,000,000 in both ct31
                        // cells and 0 in the six others.
                        case "01":
                            winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Value = 0;
                            break;
                        case "02":
                            winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Value = 0;
                            break;
                        case "03":
                            winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Value = 0;
                            break;
                        case "04":
                            winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Value = quy1;
                            winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Value = quy1;
                            break;
                    }
                    // Only data rows below row 20 get per-row tax. Group-row edits recompute the
                    // totals only.
                    if (iRow > 20)
                    {
                        int[] temp = GeneralFunctions.ArrayCellId("U_19");
                        int[] temp1 = GeneralFunctions.ArrayCellId("U_20");
                        // ArrayCellId returns [column, row] already zero-based, so the indexes are
                        // used without subtracting 1.
                        double ti_le = ConvertHelpers.ConvertToDouble(sheet.Cells[temp[1], temp[0]].Value);
                        double ph_ti_le = ConvertHelpers.ConvertToDouble(sheet.Cells[temp1[1], temp1[0]].Value);
                        // N is round(K × U19 / 100) and O is round(K × U20 / 100). For example, K
                        // 200,000,000 with U19 "1.5" and U20 "0.5" gives N 3,000,000 and O
                        // 1,000,000. Both are rounded here, while the group-change loop in
                        // CellEditchange_1 leaves N unrounded.
                        double val = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, (int)iRow, col7, "NumberCellType"));
                        sheet.Cells[(int)iRow - 1, col11 - 1].Value = Math.Round(val * (ti_le / 100), 0);
                        sheet.Cells[(int)iRow - 1, col12 - 1].Value = Math.Round(val * (ph_ti_le / 100), 0);
                    }
                }

                // An M edit copies the detail cell at PLuc_01_1_BK_CNKD/ct20 into main-sheet ct35
                // without rounding. As above, a path missing from the layout ends the handler
                // through the catch.
                if (iCol == col8)
                {
                    string pathTong12 = "PLuc_01_1_BK_CNKD/ct20";
                    string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";

                    HTKKCMCCellInfo c1 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTong12); });
                    HTKKCMCCellInfo c2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTK35); });

                    double row40 = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[1].Cells[c1.CellTemplate.RowIndex - 1, c1.CellTemplate.ColIndex - 1].Value);
                    winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = row40;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Clicking M on the main sheet locks it while C of the same row is empty and unlocks it
        /// otherwise. Unlike the same rule in CellEditchange_0, this applies to any row, with no
        /// table-range test.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                int col1 = HTKKFile.ColumnLettersToIndex("C");
                int col3 = HTKKFile.ColumnLettersToIndex("F");
                int col4 = HTKKFile.ColumnLettersToIndex("G");
                int col5 = HTKKFile.ColumnLettersToIndex("P");
                int col6 = HTKKFile.ColumnLettersToIndex("M");
                if (iCol == col6)
                {
                    if (HTKKFormater.isNullString(sheet.Cells[(int)iRow - 1, col1 - 1].Text))
                    {
                        sheet.Cells[(int)iRow - 1, (int)iCol - 1].Locked = true;
                    }
                    else sheet.Cells[(int)iRow - 1, (int)iCol - 1].Locked = false;

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region Validate Data
        /// <summary>
        /// Rejects periods in the future and quarters before the earliest allowed one, showing a
        /// message dialog before returning false. Once the year parses, period kinds other than M
        /// and Q pass without further checks.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Periods are numbered as (year - 1) * 12 + month. A monthly period after the
                // current month is rejected.
                int currentPeriod = ((DateTime.Now.Year - 1) * 12) + DateTime.Now.Month;
                // Integer division makes January to March quarter 1 and December quarter 4.
                int currentPeriodQuy = ((DateTime.Now.Year - 1) * 4) + ((DateTime.Now.Month + 2) / 3);
                // int.Parse throws on an empty or non-numeric year, and likewise on the month or
                // quarter below. The catch logs it and returns false without showing any message.
                int cur_Year = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    int periodM = ((cur_Year - 1) * 12) + int.Parse(PeriodInfo.Thang);
                    // A month or year of 0 or less gives a non-positive period, which is rejected
                    // without a message.
                    if (periodM > 0)
                    {
                        // Equality passes, so the current month itself is accepted.
                        if (periodM > currentPeriod)
                        {
                            // ShowDialog blocks until the message form closes, and only then is
                            // false returned.
                            frmMessage frmMes = new frmMessage("0062", "3", "", "Thông báo");
                            frmMes.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int periodQ = ((cur_Year - 1) * 4) + int.Parse(PeriodInfo.Quy);
                    // The current quarter passes. A quarter number outside 1 to 4 is not rejected
                    // by itself; it only shifts the period index. Year Y with quarter 5 therefore
                    // counts as quarter 1 of year Y + 1.
                    if (periodQ > currentPeriodQuy)
                    {
                        frmMessage frmMes = new frmMessage("0045", "3", "", "Thông báo");
                        frmMes.ShowDialog();
                        return false;
                    }
                    // 8059 is (2015 - 1) * 4 + 3. Quarters before Q3 2015 are rejected.
                    int min = 8059;
                    if (periodQ < min)
                    {
                        frmMessage frmMes = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frmMes.ShowDialog();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Always returns true. Validation results show only as cell and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Validate_0 colours the first tab and Validate_1 colours the second. Each reads its
            // own starting level from levelWarning and neither writes to it, so the dictionary is
            // unchanged afterwards.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// Checks the main sheet. A pass over its static cells collects the totals, their AB
        /// comparison values and the cells to mark. The totals are then checked against each other,
        /// against the period cutoff and against AB. Each row of table 2 then gets a rate check on
        /// C and a minimum-price check on Q before the first tab is coloured.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int temp;
            // The starting level comes from levelWarning[0] (0 if absent). Any failed rule raises
            // it to 2, and the result colours the first tab.
            levelWarning.TryGetValue(0, out temp);
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                FarPoint.Win.Spread.SheetView shChiTiet = winFpSpread.Sheets[1];
                double tongThue = 0;
                double tongThueCT = 0;
                double tongKhauTru = 0;
                double tongKhauTruCT = 0;
                double ct35 = 0;
                double ct36 = 0;
                double ct37 = 0;
                double ct38 = 0;
                // Messages are read from fixed rows of column E on the last sheet. The row numbers
                // must stay in step with that sheet's layout.
                string msg_ct23 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg_ct19 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg_ct26 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg_ct33_err6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg_ct21 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg_ct22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                Cell cellct19 = null;
                Cell cellTDct34 = null;
                Cell cellct26 = null;
                Cell cellct38 = null;
                List<HTKKCMCCellInfo> lstCells = ToKhaiInfo.SheetInfos[0].StaticCells;
                // Paths are matched exactly, one cell at a time in list order. A path that is
                // absent leaves its variables at 0 or null.
                for (int i = 0; i < lstCells.Count; i++)
                {
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/kyDieuChinh")
                    {
                        string kyDieuChinh = sheet.Cells[lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1].Text;
                        if (!String.IsNullOrEmpty(kyDieuChinh))
                        {
                            DateTime inputTime = DateTime.MinValue;
                            // The adjustment period is entered as MM/yyyy. It must fall between
                            // TuThang and DenThang and must not be in the future.
                            if (DateTime.TryParseExact("01/" + kyDieuChinh, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out inputTime))
                            {
                                // A text that does not parse as MM/yyyy is neither marked nor
                                // cleared, so any earlier mark on the cell stays.
                                if (inputTime > DateTime.MinValue)
                                {
                                    // ParseExact with "MM/yyyy" yields the first day of that
                                    // month, so the comparison is between first days. The DenThang
                                    // month itself passes, and so does the current month, whose
                                    // first day is not after DateTime.Now. If TuThang or DenThang
                                    // is not in MM/yyyy form, ParseExact throws and the catch ends
                                    // the whole validation before the tab is coloured.
                                    if (inputTime < DateTime.ParseExact(PeriodInfo.TuThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) || inputTime > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) || inputTime > DateTime.Now)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1, msg_ct23, 0);
                                        temp = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1);
                                    }
                                }
                            }
                        }
                    }
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct34")
                    {
                        // ct35 here holds the DoanhThuThueTNCN/ct34 value. It is the upper bound
                        // that the tongThue check below compares against.
                        ct35 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, lstCells[i].CellTemplate.ColIndex, "NumberCellType"));
                    }
                    // The same path is matched again below. That later match overwrites tongThue
                    // and cellct19, and ct35 then replaces them again, so the final values come
                    // from whichever cell is listed last.
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34")
                    {
                        // ct36 holds the GTGT ct34 amount, and tongThueCT holds the AB cell of the
                        // same row, read with the 1-based column index. The pair is compared after
                        // the scan.
                        ct36 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, lstCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        tongThueCT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        cellTDct34 = sheet.Cells[lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34")
                    {
                        tongThue = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, lstCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        cellct19 = sheet.Cells[lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidate(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35")
                    {
                        tongThue = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, lstCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        cellct19 = sheet.Cells[lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidate(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct36")
                    {
                        // The same pattern applies to XDinhNVuThue/ct36: the cell's own value, its
                        // AB value for comparison, and the cell to mark.
                        tongKhauTru = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, lstCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        tongKhauTruCT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        cellct26 = sheet.Cells[lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (lstCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct37")
                    {
                        // ct37 and ct38 receive the XDinhNVuThue/ct37 value and its AB value,
                        // which are compared exactly after the scan.
                        ct37 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, lstCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        ct38 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, lstCells[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        cellct38 = sheet.Cells[lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(sheet, lstCells[i].CellTemplate.RowIndex - 1, lstCells[i].CellTemplate.ColIndex - 1);
                    }
                }
                // cellct19 is dereferenced without a null check. If none of its paths exists in
                // the layout, the NullReferenceException is caught and the tab colour is not
                // updated.
                if (tongThue > ct35)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellct19.Row.Index, cellct19.Column.Index, msg_ct26, 0);
                    temp = 2;
                }
                else
                {
                    string nam = PeriodInfo.Nam;
                    string thang = PeriodInfo.Thang;
                    string quy = PeriodInfo.Quy;
                    string kieuky = PeriodInfo.KieuKy;
                    // A tax amount above 0 is flagged from annual 2019, Q4 2018 or August 2018
                    // onward.
                    if (tongThue > 0)
                    {
                        // The cutoff is the one used by AutoBindData_0. A period kind other than
                        // Y, Q, M or D matches no branch, and the cell stays unmarked because the
                        // scan already cleared it with RemoveValidate.
                        if (kieuky.Equals("Y"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cellct19.Row.Index, cellct19.Column.Index, msg_ct33_err6, 0);
                                temp = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, cellct19.Row.Index, cellct19.Column.Index);
                        }
                        else if (kieuky.Equals("Q"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cellct19.Row.Index, cellct19.Column.Index, msg_ct33_err6, 0);
                                temp = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, cellct19.Row.Index, cellct19.Column.Index);
                        }
                        else if (kieuky.Equals("M") || kieuky.Equals("D"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cellct19.Row.Index, cellct19.Column.Index, msg_ct33_err6, 0);
                                temp = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, cellct19.Row.Index, cellct19.Column.Index);
                        }
                    }
                    else HTKKFile.RemoveValidate(sheet, cellct19.Row.Index, cellct19.Column.Index);
                }
                // The main-sheet totals are compared with the detail values in column AB only
                // while the detail sheet is visible. ct36 is compared with the rounded value.
                if (ct36 != Math.Round(tongThueCT, 0) && shChiTiet.Visible == true)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellTDct34.Row.Index, cellTDct34.Column.Index, msg_ct19, 0);
                    temp = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheet, cellTDct34.Row.Index, cellTDct34.Column.Index);
                }
                // tongKhauTru is compared with its AB value exactly, with no rounding, unlike the
                // ct36 test above.
                if (tongKhauTru != tongKhauTruCT && shChiTiet.Visible == true)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellct26.Row.Index, cellct26.Column.Index, msg_ct21, 0);
                    temp = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheet, cellct26.Row.Index, cellct26.Column.Index);
                }
                if (ct37 != ct38 && shChiTiet.Visible == true)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellct38.Row.Index, cellct38.Column.Index, msg_ct22, 0);
                    temp = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheet, cellct38.Row.Index, cellct38.Column.Index);
                }

                // rowBD is the 1-based first data row of main-sheet table 2. Each row is addressed
                // as rowBD + i for GetValueCustom and rowBD + i - 1 for the zero-based calls.
                int rowBD = ConvertHelpers.ConvertToInt(ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart,0);
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].Tables[2].RowsValues.Count; i++)
                {
                    // The row's hidden AB holds the composite key. Contains allows a partial
                    // match, and the first match in _dmKSData wins.
                    string valColMa = GeneralFunctions.GetValueCustom(sheet, rowBD + i, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType") ;
                    string valCol = GeneralFunctions.GetValueCustom(sheet, rowBD + i, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    // The C mark is removed on every row first, so a row whose item now has a rate
                    // loses its old mark.
                    HTKKFile.RemoveValidate(sheet, rowBD + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1);
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count >0)
                    {
                        var item = _dmKSData.Find(x => x.id.Contains(valColMa));
                        // An item whose thuesuat is empty or reads as 0 marks C with E_36. This is
                        // the same test CellEditchange_0 applies when the item is chosen.
                        if (item != null && ( HTKKFormater.isNullString(item.thuesuat) || ConvertHelpers.ConvertToInt(item.thuesuat,0) == 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBD + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")), 0);
                            temp = 2;
                        }
                    }
                    HTKKFile.RemoveValidate(sheet, rowBD + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1);
                    // The price check needs a key in AB, a loaded _dmKSData and a Q that ToNumber
                    // does not read as 0. For example, cqtgia 200 with Q 150 marks Q with E_35,
                    // while cqtgia 0, giatoithieu 100 and Q 80 marks it with E_34.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && (ConvertHelpers.ToNumber(valCol, ".") != 0))
                    {
                        bool checkCheck = true;
                        var item = _dmKSData.Find(x => x.id.Contains(valColMa));
                        if (item != null)
                        {
                            // An item with a province price is checked against that price.
                            // Otherwise its minimum price applies. A price of 0 is never checked.
                            if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                            {
                                checkCheck = false;
                                if (ConvertHelpers.ToNumber(valCol, ".") < ConvertHelpers.ToNumber(item.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowBD + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_35")), 0);
                                    temp = 2;
                                }
                            }
                            if (checkCheck)
                            {
                                if (ConvertHelpers.ToNumber(valCol, ".") < ConvertHelpers.ToNumber(item.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowBD + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_34")), 0);
                                    temp = 2;
                                }
                            }
                        }
                    }
                }
                // Level 1 can come only from levelWarning[0], because the checks in this method
                // set only level 2.
                if (temp == 2) sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (temp == 1) sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sheet.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks each row of every detail table that HaveToValidateRow requires. D must be filled,
        /// and F must pass CheckMaSoThue and be unique within its table. K must not exceed H times
        /// the months on annual forms, M must not exceed K and must be 0 from the cutoff period,
        /// and N and O must match U and V within 1. Each check adds 0 or 1 to arrVal, and any 1
        /// turns the second tab pink.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,Dictionary<int,int> levelWarning)
        {
            // levelWarning[1] is the starting level for the detail sheet.
            int temp;
            levelWarning.TryGetValue(1, out temp);
            // These message reads and the month count run before the try. An exception here, such
            // as from a PeriodInfo.DenThang shorter than seven characters, reaches the caller
            // instead of being logged.
            string msgColC287 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgColD287 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgColC288 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgColD288 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgColC290 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgChungthem = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgChutri = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgNguoi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;


            int soThang = 0;
            // Annual forms count months from the MM/yyyy strings, taking the year at offset 3 and
            // the month at offset 0. TuThang month 01 and DenThang month 12 of the same year give
            // 0 × 12 + 11 + 1 = 12. Other kinds leave soThang at 0, and the annual-only K check
            // never uses it.
            if (PeriodInfo.KieuKy.Equals("Y"))
            {
                soThang = (ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Substring(3, 4), 0) - ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Substring(3, 4), 0)) * 12 + (ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Substring(0, 2), 0) - ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Substring(0, 2), 0)) + 1;

            }
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // A null detail-sheet info returns before any marking, and the second tab keeps
                // its colour.
                if (sInfo == null) return;
                List<int> arrVal = new List<int>();
                int col1 = HTKKFile.ColumnLettersToIndex("D");
                int col2 = HTKKFile.ColumnLettersToIndex("F");
                int col3 = HTKKFile.ColumnLettersToIndex("G");
                int col4 = HTKKFile.ColumnLettersToIndex("H");
                int col5 = HTKKFile.ColumnLettersToIndex("K");
                int col6 = HTKKFile.ColumnLettersToIndex("M");
                int col7 = HTKKFile.ColumnLettersToIndex("N");
                int col8 = HTKKFile.ColumnLettersToIndex("O");
                int col9 = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                // Each table starts at its own 1-based DataLocationTemplateRowStart. Rows are read
                // as rBD + i - 1 for zero-based Cells and rBD + i for GetValueCustom.
                for (int k = 0; k < sInfo.Tables.Count; k++)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[k];
                    HTKKCMCDataLocation tblLocation = tInfo.Location;
                    int rBD = tblLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsVal = tInfo.RowsValues;
                    // Tax codes must be unique within each table. The set is reset for every
                    // table.
                    Dictionary<string, string> dicMSTandNTKD = new Dictionary<string, string>();
                    for (int i = 0; i < RowsVal.Count; i++)
                    {
                        string valCol1 = sheet.Cells[rBD + i - 1, col1 - 1].Text;
                        string valCol2 = sheet.Cells[rBD + i - 1, col2 - 1].Text;
                        string valCol3 = sheet.Cells[rBD + i - 1, col3 - 1].Text;
                        string valCol4 = sheet.Cells[rBD + i - 1, col4 - 1].Text;
                        string valColK = GeneralFunctions.GetValueCustom(sheet, rBD + i, col5, "NumberCellType");
                        string valColM = GeneralFunctions.GetValueCustom(sheet, rBD + i, col6, "NumberCellType");
                        string valColN = GeneralFunctions.GetValueCustom(sheet, rBD + i, col7, "NumberCellType");
                        string valColO = GeneralFunctions.GetValueCustom(sheet, rBD + i, col8, "NumberCellType");
                        string valColQ = sheet.Cells[rBD + i - 1, col9 - 1].Text;
                        string valColR = sheet.Cells[rBD + i - 1, colR - 1].Text;
                        string valColT = sheet.Cells[rBD + i - 1, colT - 1].Text;
                        object valColU = sheet.Cells[rBD + i - 1, colU - 1].Value;
                        object valColV = sheet.Cells[rBD + i - 1, colV - 1].Value;
                        // A row the template does not require to be filled only has its old marks
                        // cleared and is not checked.
                        bool isLegalRow = GeneralFunctions.HaveToValidateRow(tInfo.RowsInfo, RowsVal[i].RowValue.ToArray());
                        string strColQ = "";
                        if (isLegalRow == false)
                        {
                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col1 - 1);
                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col2 - 1);
                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col6 - 1);
                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col7 - 1);
                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col8 - 1);
                        }
                        else
                        {


                            // An empty D gets msgColC288, and F below uses the same message when
                            // it is empty.
                            if (HTKKFormater.isNullString(valCol1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col1 - 1, msgColC288, 0);
                                arrVal.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, rBD + i - 1, col1 - 1);
                                arrVal.Add(0);
                            }

                            // F is checked in order: empty, then CheckMaSoThue, then uniqueness. A
                            // malformed code is therefore never added to the set, and a repeat of
                            // it is reported as malformed rather than as a duplicate.
                            if (HTKKFormater.isNullString(valCol2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col2 - 1, msgColC288, 0);
                                arrVal.Add(1);
                            }
                            else if (!ValidateBase.CheckMaSoThue(valCol2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col2 - 1, msgColC287, 0);
                                arrVal.Add(1);

                            }
                            else
                            {

                                // Both branches accept and record the first occurrence of a code,
                                // and a later row in the same table with that code gets
                                // msgColD287. For example, codes A, B, A in rows 1 to 3 mark only
                                // row 3.
                                if (dicMSTandNTKD.Count > 0)
                                {
                                    if (dicMSTandNTKD.ContainsKey(valCol2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col2 - 1, msgColD287, 0);
                                        arrVal.Add(1);
                                    }
                                    else
                                    {
                                        dicMSTandNTKD.Add(valCol2, "0");
                                        HTKKFile.RemoveValidate(sheet, rBD + i - 1, col2 - 1);
                                        arrVal.Add(0);
                                    }
                                }
                                else
                                {
                                    dicMSTandNTKD.Add(valCol2, "0");
                                    HTKKFile.RemoveValidate(sheet, rBD + i - 1, col2 - 1);
                                    arrVal.Add(0);
                                }

                            }
                            // On annual forms, revenue K must not exceed the monthly amount in H
                            // times the number of months.
                            if (ConvertHelpers.ConvertToDouble(valColK) > ConvertHelpers.ConvertToDouble1(valCol4) * soThang && PeriodInfo.KieuKy.Equals("Y"))
                            {

                                // For example, H 10,000,000 with soThang 12 allows K up to
                                // 120,000,000, so K 130,000,000 is marked with msgColD288. On
                                // other period kinds the test is false and the mark is removed.
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col5 - 1, msgColD288, 0);
                                arrVal.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, rBD + i - 1, col5 - 1);
                                arrVal.Add(0);
                            }
                            // An M above K gets msgChungthem and skips the cutoff test. Only an M
                            // within K is then checked against the period cutoff.
                            if (ConvertHelpers.ConvertToDouble(valColM) > ConvertHelpers.ConvertToDouble(valColK))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col6 - 1, msgChungthem, 0);
                                arrVal.Add(1);
                            }
                            else
                            {
                                string nam = PeriodInfo.Nam;
                                string thang = PeriodInfo.Thang;
                                string quy = PeriodInfo.Quy;
                                string kieuky = PeriodInfo.KieuKy;
                                // With M above 0 and a period kind other than Y, Q, M or D, no
                                // branch runs. The M mark is neither set nor cleared, and arrVal
                                // gets no entry for it.
                                if (ConvertHelpers.ConvertToDouble(valColM) > 0)
                                {
                                    if (kieuky.Equals("Y"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col6 - 1, msgColC290, 0);
                                            arrVal.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col6 - 1);
                                            arrVal.Add(0);
                                        }

                                    }
                                    else if (kieuky.Equals("Q"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col6 - 1, msgColC290, 0);
                                            arrVal.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col6 - 1);
                                            arrVal.Add(0);
                                        }
                                    }
                                    else if (kieuky.Equals("M") || kieuky.Equals("D"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col6 - 1, msgColC290, 0);
                                            arrVal.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet, rBD + i - 1, col6 - 1);
                                            arrVal.Add(0);
                                        }
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, rBD + i - 1, col6 - 1);
                                    arrVal.Add(0);
                                }
                            }
                            // Computed N and O may differ from the expected U and V by less than
                            // 1, to allow for rounding. A 0 on either side skips the check.
                            if (Math.Abs(ConvertHelpers.ConvertToDouble(valColN) - ConvertHelpers.ConvertToDouble(valColU)) < 1 || ConvertHelpers.ConvertToDouble(valColN) == 0 || ConvertHelpers.ConvertToDouble(valColU) == 0)
                            {
                                HTKKFile.RemoveValidate(sheet, rBD + i - 1, col7 - 1);
                                arrVal.Add(0);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col7 - 1, msgChutri, 0);
                                arrVal.Add(1);
                            }
                            // O is read with ConvertToDouble1 and V with ConvertToDouble. For
                            // example, O 450,000.4 against V 450,000 differs by 0.4 and passes,
                            // while O 450,002 is marked with msgNguoi.
                            if (Math.Abs(ConvertHelpers.ConvertToDouble(valColO) - ConvertHelpers.ConvertToDouble(valColV)) < 1 || ConvertHelpers.ConvertToDouble1(valColO) == 0 || ConvertHelpers.ConvertToDouble(valColV) == 0)
                            {
                                HTKKFile.RemoveValidate(sheet, rBD + i - 1, col8 - 1);
                                arrVal.Add(0);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rBD + i - 1, col8 - 1, msgNguoi, 0);
                                arrVal.Add(1);
                            }
                        }
                    }

                }
                // arrVal records 0 or 1 for each check. Any 1 makes the second tab pink.
                for (int i = 0; i < arrVal.Count; i++)
                    if (arrVal[i] == 1)
                    {
                        temp = 2;
                        break;
                    }
                if (temp == 2) sheet.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (temp == 1) sheet.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sheet.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region Load Data DM
        /// <summary>
        /// Legacy resource catalogue loader. It returns a map from code to name and also fills a
        /// map from name to the full field array. A repeated code or name throws, and the catch
        /// then returns null with the caches left unchanged.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // If any resource loader has already filled the shared cache, that result is
                // returned instead of reading pathFile.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                // Load throws when the file is missing or is not XML. A Cell without a Value
                // attribute, or with fewer than three ### fields, throws as well. Each case ends
                // in the null return with the caches untouched.
                xm.Load(pathFile);
                XmlNodeList items = xm.GetElementsByTagName("Cell");
                foreach (XmlNode item in items)
                {
                    string val = item.Attributes["Value"].Value;
                    // Splitting on "###" turns "A###B###C" into A, B and C, which gives code B and
                    // name C; the whole row is stored under the name.
                    string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                    string ma = str[1];
                    string ten = str[2];
                    lstKS.Add(ma, ten);
                    dmKS.Add(ten, str);
                }
                // The caches are replaced only after every row has parsed.
                dicDMKhoangSan = dmKS;
                dicDMKhoangSanTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the resource catalogue from a mix of JSON catalogues (dmNew) and legacy XML
        /// files, then expands and rekeys the items. It fills dicDMKhoangSan (display name to field
        /// array), dicDMKhoangSanTmp (key to display name) and _dmKSData (items used for price
        /// checks and code conversion). If the name map is already filled, it is returned
        /// unchanged, so the period passed on a later call has no effect.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            String filtersTN = "###0103###020101###020302###020303###0301###0302###0303###0304###0401###0402###0403###0404###0405###0702###07030101###07030102###07030201###07030202###090201###090202###090204###090205###";
            try
            {
                // The flag is set before the cache check, so the import and export code conversion
                // stays active even when the cached map is returned.
                _isDmMoi = true;
                // The cache is shared with GetDMKhoangSan and GetDMKSBVMT. Whichever of the three
                // loaders runs first decides the contents.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                // _dmKSData is replaced here, before the path checks. Every null return further
                // down therefore leaves it empty while the two maps keep their earlier contents.
                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                List<HTKKDanhmuc.CatalogItem> _lstitem = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                // A null or empty path list returns null.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                // Entries are processed in list order and their items are appended in that order.
                // That order later decides which item comes first among equal names or codes.
                foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    else if (pathDm.dmNew)
                    {
                        // Province unit-price paths are collected from every new-style entry into
                        // the instance list, with duplicates skipped. The list keeps growing
                        // across calls and is read later by getDmTaiNguyenForTinh.
                        if(pathDm.pathDonGiaTinh != null &&  pathDm.pathDonGiaTinh.Count > 0)
                        {
                            foreach(string pathItem in pathDm.pathDonGiaTinh)
                            {
                                string p = pathDonGiaTinh.Find(delegate (String o) { return o.Equals(pathItem); });
                                if (HTKKFormater.isNullString(p)) pathDonGiaTinh.Add(pathItem);
                            }
                        }
                        // An entry that lacks either the data file or the fallback config file is
                        // skipped entirely. This happens after its price paths have already been
                        // collected.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string str_jsonFileDMConfig = pathDm.pathSaveDataFile;
                        // The saved config file is preferred. The one shipped at install time
                        // (pathSaveInt) is read only when the saved file does not exist.
                        if (!File.Exists(str_jsonFileDMConfig)) str_jsonFileDMConfig = pathDm.pathSaveInt;
                        // ReadAllText throws when neither the saved nor the install config exists,
                        // or when pathDataDm is missing. The catch then returns null for the whole
                        // catalogue.
                        string _dmConfigJs = File.ReadAllText(str_jsonFileDMConfig);
                        HTKKDanhmuc.dmconfig _dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(_dmConfigJs);

                        string _dmJs = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc _dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(_dmJs);
                        // A catalogue with no items, or a config with no entries, is skipped
                        // without ending the method.
                        if (_dmData != null && _dmData.items.Count > 0 && _dmconfig != null && _dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lstiItems = _dmData.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            // The first config entry whose type equals the catalogue's type is
                            // used.
                            foreach (HTKKDanhmuc.CatalogConfigEntry c in _dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(c.type) && c.type.Equals(_dmData.type))
                                {
                                    dmcf = c;
                                    break;
                                }
                            }
                            // If no config entry matches the catalogue type, or the match has no
                            // cells, the whole method returns null. Items gathered from earlier
                            // entries are dropped and the caches are left unchanged.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0) return null;
                            for (int c = 0; c < lstiItems.Count; c++)
                            {
                                HTKKDanhmuc.CatalogItem iT = lstiItems[c];
                                HTKKDanhmuc.CatalogItem item = iT;
                                // With an empty active list every item is taken. GetDMKSBVMTNew,
                                // by contrast, then takes only items whose check is true.
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    _lstitem.Add(iT);
                                }else
                                {
                                    // A non-empty active list holds ids wrapped in tildes, for
                                    // example "~12~15~". Wrapping the id the same way keeps "1"
                                    // from matching inside "12".
                                    if (dmcf.active.IndexOf("~" + iT.id + "~") > -1)
                                    {
                                        _lstitem.Add(iT);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string path = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(path)) path = pathDm.pathSaveIntOld;
                        XmlDocument xm = new XmlDocument();
                        // The saved legacy file is preferred, and the install copy is read when it
                        // is missing. Load throws if neither exists.
                        xm.Load(path);
                        XmlNodeList items = xm.GetElementsByTagName("Cell");
                        foreach (XmlNode item in items)
                        {
                            string val = item.Attributes["Value"].Value;
                            // A row whose last field is "1" but which has fewer than five fields
                            // throws at str[4], and the whole load ends with null.
                            string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                            // Legacy rows have the form
                            // id###ma###ten###dvt###thuesuat###...###flag. Only rows whose last
                            // field is "1" are taken.
                            if (str[str.Length - 1] == "1")
                            {
                                HTKKDanhmuc.CatalogItem iT = new HTKKDanhmuc.CatalogItem();
                                iT.id = str[0];
                                iT.ma = str[1];
                                iT.ten = str[2];
                                iT.dvt = str[3];
                                iT.thuesuat = str[4];
                                // For a 2019 annual declaration, every legacy XML item is skipped.
                                // In that case only the JSON catalogues contribute.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                _lstitem.Add(iT);
                            }
                        }


                    }
                }
                if (_lstitem != null && _lstitem.Count > 0)
                {
                    // Each item that has province prices is replaced by one copy per province
                    // price. Each copy carries its own cqtgia and isCqt set, and the copies are
                    // inserted where the original stood.
                    List<HTKKDanhmuc.CatalogItem> lstItemTN_Q = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    List<HTKKDanhmuc.CatalogItem> _lstitem_new = HTKKSerializer.Serializer.DeepCopy(_lstitem);
                    foreach (HTKKDanhmuc.CatalogItem iT in _lstitem)
                    {
                        // Province items are matched on ma. An item with no province price stays
                        // as it is and gets no cqtgia from this step.
                        List<HTKKDanhmuc.CatalogItem> tem_lst = lstItemTN_Q.FindAll(obj => obj.ma.Equals(iT.ma));
                        if (tem_lst != null && tem_lst.Count > 0)
                        {
                            HTKKDanhmuc.CatalogItem iCacah = _lstitem_new.Find(obj => obj.id == iT.id);
                            // The index is taken from the list being edited. Earlier expansions
                            // may already have shifted it.
                            int iStart = _lstitem_new.FindIndex(obj => obj.id == iT.id);
                            if (iCacah != null)
                            {
                                // For monthly periods the original is removed before the copies
                                // are inserted. The later Remove at the end of the loop body then
                                // finds nothing for the same reference.
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    _lstitem_new.Remove(iCacah);
                                }

                            }
                            bool checkCqt = false;
                            // For example, an item at index 4 with two province prices gets its
                            // copies at indexes 4 and 5, which pushes the original to 6.
                            for (int m = 0; m < tem_lst.Count; m++)
                            {
                                HTKKDanhmuc.CatalogItem temIT = HTKKSerializer.Serializer.DeepCopy(iT);
                                temIT.cqtgia = tem_lst[m].cqtgia;
                                temIT.isCqt = true;
                                _lstitem_new.Insert(iStart + m, temIT);
                            }
                            // For other period types the original is removed only after the
                            // inserts. Because the copies go in at iStart, the original has moved
                            // to after them, and the copies keep its position.
                            _lstitem_new.Remove(iCacah);
                        }
                    }
                    // The list is deep-copied so that the de-duplication pass below works on
                    // objects that are not shared with _lstitem_new.
                    _lstitem = HTKKSerializer.Serializer.DeepCopy(_lstitem_new);
                    _lstitem_new = new List<HTKKDanhmuc.CatalogItem>();
                    // Each member of a shared-name group runs the selection again, so the group
                    // can contribute one entry per member. Entries that end up with the same key
                    // are dropped in the next pass.
                    foreach (HTKKDanhmuc.CatalogItem iT in _lstitem)
                    {
                        string ten = iT.ten;
                        // Items that share a display name are passed to getTaiNguyenForCombobox to
                        // choose one entry. When that returns null, only the first item of the
                        // group is kept, so the group is still shown once.
                        List<HTKKDanhmuc.CatalogItem> lstFind = _lstitem.FindAll(obj => obj.ten.Equals(ten));
                        HTKKDanhmuc.CatalogItem iFind = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(iT);
                        if (lstFind != null && lstFind.Count > 1)
                        {
                            iFind = GeneralFunctions.getTaiNguyenForCombobox(iFind, lstFind);
                            if (iFind == null && iT.id == lstFind[0].id)
                            {
                                _lstitem_new.Add(HTKKSerializer.Serializer.DeepCopy(iT));
                            }
                        }
                        // iFind is a deep copy of the item itself unless a shared-name group
                        // replaced it with the selection result.
                        if (iFind != null)
                        {
                            // A numeric level adds leading spaces to the name, which indents child
                            // items in the combo list.
                            if (!HTKKFormater.isNullString(iFind.level) && HTKKFormater.IsNumber(iFind.level))
                            {
                                iFind.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(iFind.level, 0)) + iFind.ten;
                            }
                            _lstitem_new.Add(iFind);
                        }
                    }

                    for (int j = 0; j < _lstitem_new.Count; j++)
                    {
                        // The copy keeps the id rewrite below from changing the objects in
                        // _lstitem_new.
                        HTKKDanhmuc.CatalogItem iT = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(_lstitem_new[j]);
                        // The item key is id_ma_thuesuat_giatoithieu_cqtgia. For example id "5",
                        // ma "0301", rate "10", min "", price "200" gives "5_0301_10__200".
                        // Province copies therefore get distinct keys because their cqtgia
                        // differs.
                        string[] arrVal = { iT.id, "_", iT.ma, "_", iT.thuesuat, "_", iT.giatoithieu, "_", iT.cqtgia };
                        string strKey = arrVal[0] + arrVal[1] + arrVal[2] + arrVal[3] + arrVal[4] + arrVal[5] + arrVal[6] + arrVal[7] + arrVal[8];
                        // The field array keeps the layout used by the cell-change handler: [key,
                        // ma, ten, dvt, thuesuat, "0", "1"]. Index 4 is read as the rate and index
                        // 1 as the code.
                        arrVal = new string[] { strKey, iT.ma, iT.ten, iT.dvt, iT.thuesuat, "0", "1" };
                        // The item's id is overwritten with the composite key. getDonGia,
                        // Validate_0 and convertId2Ma all look items up by this key, not by the
                        // catalogue id.
                        iT.id = strKey;
                        // A key repeated with identical fields is added only once, so both maps
                        // stay free of duplicate keys.
                        if (dmKS.ContainsKey(strKey))
                        {
                            continue;
                        }
                        string strTen = arrVal[2];
                        lstKS.Add(strKey, strTen);
                        // This map is keyed by the key, not by the display name. The "tain1"
                        // handler therefore finds rows by scanning for the name at index 2 rather
                        // than by lookup.
                        dmKS.Add(strKey, arrVal);
                        // The stored item carries the composite key as its id. getDonGia,
                        // Validate_0 and validateTaiNguyen match against this id with Contains.
                        _dmKSData.Add(iT);
                    }
                }
                // When nothing was gathered, both maps are empty, so the cache check lets the next
                // call build them again.
                dicDMKhoangSan = dmKS;
                dicDMKhoangSanTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the list object itself, so a caller that changes it changes the items that
        /// getDonGia and the validators see. A later GetDMKhoangSanNew run puts a new list in the
        /// field and leaves the caller holding the old one.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Returns true only when the declaration period lies fully inside the province price's
        /// validity dates (both inclusive). A missing start or end date gives false, and a date
        /// that fails to parse is logged and gives false.
        /// </summary>
        private bool kyKeKhaiTrongHL(HTKKDanhmuc.CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool ok = false;
            try
            {
                DateTime _temp;
                DateTime[] kKhai = new DateTime[2];
                DateTime[] kHieuLuc = new DateTime[2];
                // Validity dates are read as dd/MM/yyyy. A date in another form throws, and the
                // catch returns false.
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    kHieuLuc[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    kHieuLuc[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                var nam = PeriodInfo.Nam;

                // The period start falls back in order: exact day, then the first day of TuThang,
                // then 1 January of the year.
                var val = PeriodInfo.TuNgay;
                // TuNgay takes precedence over TuThang, which takes precedence over the year.
                // Without TuNgay, a TuThang with month 03 gives day 1 of that month.
                if (!HTKKFormater.isNullString(val))
                {
                    _temp = DateTime.ParseExact(val, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    val = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(val))
                    {
                        _temp = DateTime.ParseExact("01/" + val, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        // An empty Nam makes this ParseExact throw, and the catch returns false.
                        _temp = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
                kKhai[0] = _temp;

                // The period end falls back in order: exact day, then the last day of DenThang,
                // then 31 December. For example DenThang "02/2024" gives 29/02/2024, because the
                // first of the next month is taken minus one day.
                val = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(val))
                {
                    _temp = DateTime.ParseExact(val, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    val = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(val))
                    {
                        _temp = DateTime.ParseExact("01/" + val, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime temp = new DateTime(_temp.Year, _temp.Month, 1);
                        temp = temp.AddMonths(1);
                        _temp = temp.AddDays(-1);
                    }
                    else
                    {
                        _temp = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime temp = new DateTime(_temp.Year, _temp.Month, 1);
                        temp = temp.AddMonths(1);
                        _temp = temp.AddDays(-1);
                    }
                }
                kKhai[1] = _temp;
                // Both ends must lie inside the validity range. A price valid from the middle of
                // the period fails even if it covers the rest, while boundary days that are equal
                // pass.
                if (kKhai[0] >= kHieuLuc[0] && kKhai[1] <= kHieuLuc[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return ok;
        }
        /// <summary>
        /// Same legacy XML parse as GetDMKhoangSan. It fills the same resource caches, not the
        /// dicDMKSBVMT maps.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                // Returns the resource name map when it already has entries, without reading
                // pathFile.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                // A repeated code or name throws on Add and ends in the null return, with the
                // caches unchanged.
                xm.Load(pathFile);
                XmlNodeList items = xm.GetElementsByTagName("Cell");
                foreach (XmlNode item in items)
                {
                    string val = item.Attributes["Value"].Value;
                    string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                    string ma = str[1];
                    string ten = str[2];
                    lstKS.Add(ma, ten);
                    dmKS.Add(ten, str);
                }
                dicDMKhoangSan = dmKS;
                dicDMKhoangSanTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Builds the combined resource/environment catalogue into dicDMKSBVMT, dicDMKSBVMTTmp and
        /// _dmBVMTData. It has its own cache, separate from the resource loaders.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // As in GetDMKhoangSanNew, the flag is set before the cache check.
                _isDmMoi = true;
                if (dicDMKSBVMTTmp.Count > 0) return dicDMKSBVMTTmp;
                // _dmBVMTData is emptied before the path checks, so a null return below leaves it
                // empty while the two maps keep their old contents.
                _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
                List<HTKKDanhmuc.CatalogItem> _lstitem = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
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
                    else if (pathDm.dmNew)
                    {
                        // Unlike GetDMKhoangSanNew, this method collects no province price paths
                        // and makes no province copies.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string str_jsonFileDMConfig = pathDm.pathSaveDataFile;
                        if (!File.Exists(str_jsonFileDMConfig)) str_jsonFileDMConfig = pathDm.pathSaveInt;
                        string _dmConfigJs = File.ReadAllText(str_jsonFileDMConfig);
                        HTKKDanhmuc.dmconfig _dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(_dmConfigJs);

                        string _dmJs = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc _dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(_dmJs);
                        if (_dmData != null && _dmData.items.Count > 0 && _dmconfig != null && _dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lstiItems = _dmData.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry c in _dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(c.type) && c.type.Equals(_dmData.type))
                                {
                                    dmcf = c;
                                    break;
                                }
                            }
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0) return null;
                            for (int c = 0; c < lstiItems.Count; c++)
                            {
                                HTKKDanhmuc.CatalogItem iT = lstiItems[c];
                                HTKKDanhmuc.CatalogItem item = iT;
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    // With no active list, only items whose check field parses as
                                    // true are taken. Convert.ToBoolean throws on text other than
                                    // true or false, and the catch then returns null.
                                    if (!HTKKFormater.isNullString(iT.check) && Convert.ToBoolean(iT.check))
                                    {
                                        _lstitem.Add(iT);
                                    }
                                }else
                                {
                                    if (dmcf.active.IndexOf("~" + iT.id + "~") > -1)
                                    {
                                        _lstitem.Add(iT);
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        string path = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(path)) path = pathDm.pathSaveIntOld;
                        XmlDocument xm = new XmlDocument();
                        xm.Load(path);
                        XmlNodeList items = xm.GetElementsByTagName("Cell");
                        foreach (XmlNode item in items)
                        {
                            string val = item.Attributes["Value"].Value;
                            string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                            if (str[str.Length - 1] == "1")
                            {
                                HTKKDanhmuc.CatalogItem iT = new HTKKDanhmuc.CatalogItem();
                                iT.id = str[0];
                                iT.ma = str[1];
                                iT.ten = str[2];
                                iT.dvt = str[3];
                                iT.thuesuat = str[4];
                                // The annual 2019 skip based on the fields set by PreBindData
                                // applies here too.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                _lstitem.Add(iT);
                            }
                        }


                    }
                }
                if (_lstitem != null && _lstitem.Count > 0)
                {
                    // Items are used as they are, with no province expansion, no shared-name
                    // selection and no level indenting. Each item's id is rewritten to the
                    // composite key in place.
                    foreach (HTKKDanhmuc.CatalogItem item in _lstitem)
                    {
                        HTKKDanhmuc.CatalogItem iT = item;
                        string ten_old = iT.ten;
                        // When two items share a name, the code is appended in brackets so that
                        // each combo entry is unique, for example "Sand( 0301 )". An item whose
                        // name occurs once keeps its plain name.
                        List<HTKKDanhmuc.CatalogItem> lstFind = _lstitem.FindAll(obj => obj.ten.Equals(ten_old));
                        if(lstFind != null &&  lstFind.Count > 1)
                        {
                            ten_old = ten_old + "( " + iT.ma + " )";
                        }
                        string[] arrVal = { iT.id, "_", iT.ma, "_", iT.thuesuat, "_", iT.giatoithieu, "_", iT.cqtgia };
                        String strKey = arrVal[0] + arrVal[1] + arrVal[2] + arrVal[3] + arrVal[4] + arrVal[5] + arrVal[6] + arrVal[7] + arrVal[8];
                        arrVal = new string[] { strKey, iT.ma, ten_old, iT.dvt, iT.thuesuat, "0", "1" };
                        iT.id = strKey;
                        // The duplicate test is on the key map, so a repeated key is skipped
                        // before either map or _dmBVMTData changes.
                        if (lstKS.ContainsKey(strKey))
                        {
                            continue;
                        }
                        string strTen = arrVal[2];
                        lstKS.Add(strKey, strTen);
                        // The name map keeps the first array for a repeated name. The key map
                        // still gets every distinct key.
                        if (!dmKS.ContainsKey(strTen))
                        {
                            dmKS.Add(strTen, arrVal);
                        }
                        _dmBVMTData.Add(iT);
                    }
                }
                dicDMKSBVMT = dmKS;
                dicDMKSBVMTTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the list object itself, as GetItemDm_GetDMKhoangSan does.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }
        /// <summary>
        /// Loads the unit list once per instance. Any failure returns null without caching, so the
        /// next call reads the file again.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // The unit catalogue is keyed by position, counting from 1 in document order ("1",
                // "2", ...), not by any code in the file.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                xm.Load(pathFile);
                // Only Item elements count, and the attribute read is the lowercase "value". XML
                // attribute names are case-sensitive, so an Item carrying only "Value" throws and
                // the method returns null.
                XmlNodeList items = xm.GetElementsByTagName("Item");
                int iCount = 0;
                foreach (XmlNode item in items)
                {
                    string val = item.Attributes["value"].Value;
                    iCount++;
                    lstKS.Add(iCount.ToString(), val);
                }
                dicDMDonVi = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Removes rows and shifts the table starts and static cells after them up by the same
        /// count. Tables at or above the first removed row (1-based) do not move. A count of 0
        /// leaves everything unchanged.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            if (rowCount == 0)
                return;

            // frRow is the zero-based first row to remove, while DataLocationTemplateRowStart is
            // 1-based, which is why 1 is added below. For example, frRow 9 removes from sheet row
            // 10: a table starting at row 12 moves up by rowCount, and one starting at row 10
            // stays where it is.
            sView.Rows.Remove(frRow, rowCount);

            foreach (HTKKCMCTableInfo tblInfo in sInfo.Tables)
            {
                if (tblInfo.Location.DataLocationTemplateRowStart > frRow + 1)
                {
                    // Increment receives the negative count, so the table's stored positions move
                    // up by the number of rows removed.
                    tblInfo.Increment((rowCount * -1));
                }

            }

            // Static cells are shifted by the same negative count from frRow, so the paths that
            // other handlers look up keep pointing at the moved cells.
            sInfo.IncrementStaticCell(frRow, (rowCount * -1));
        }
        /// <summary>
        /// Renumbers the order column. With a parent order cell the numbers read "parent.n", for
        /// example "2.1", "2.2". Otherwise they read 1, 2, ...
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                // Each data row i, counted from the table's 1-based start row, has its number
                // written as text into column iColumnSTT.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (tableInfo.CellTableSTT != null)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1);
                    }
                    else sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Picks the environmental-tax catalogue file whose month-year suffix (MMyyyy) is the
        /// latest one not after the end of the period. It then loads that file's items into a map
        /// from code to name.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // This list of catalogue dates is not used in the selection below. Only the files
                // actually present on disk are considered.
                var dmMoi = new
                {
                    Text = "112020 #  092020 #  012020 # 012019 #  012018 #  052017 #  052015 #  092014 #  092013 #  022013 #  011900"
                };
                var strDanhMucMoi = dmMoi.Text;
                string str = ""; 
                List<string> arrDM = new List<string>();
                // Suffixes are gathered from HTKKConfig.INTERFACE_INI, but the chosen name is then
                // looked for under pathFile. A suffix found only in the scanned folder gives a
                // path that does not exist, and the result is null.
                string dir = HTKKConfig.INTERFACE_INI;
                var directory = new DirectoryInfo(dir);
                // A missing folder leaves arrDM empty, so no suffix is chosen.
                if (directory.Exists)
                {
                    var myFile = directory.GetFiles();
                    if (myFile.Length > 0)
                    {
                        foreach (FileInfo fi in myFile)
                        {
                            // For a file name such as Catalogue_DM_thue_BVMT_012019.xml, the
                            // suffix "012019" is kept.
                            if(fi.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // Any file whose name contains the prefix counts, and only ".xml"
                                // is stripped. The suffix must therefore be exactly six digits for
                                // the date conversion below.
                                arrDM.Add(fi.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml",""));
                            }
                        }
                    }
                }
                DateTime baseTime;
                // currTime starts at the 1900 date built here. Because the test is not-less-than,
                // a file with an equal date replaces the current choice, so among equal suffixes
                // the last in directory order wins.
                DateTime currTime = new DateTime(1900, 1, 1);
                int _year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                // A month that does not parse becomes 0. The DateTime constructor below then
                // throws for monthly and daily periods, and the method returns null.
                int _month = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The cache check comes after the directory scan, so the folder is read on every
                // call even when the cached map is returned.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;
                string pathFileDM = "";
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // Monthly and daily periods compare against the last day of the month. For
                    // example month 3 of 2019 gives 31/03/2019, so a file dated 012019 qualifies.
                    baseTime = new DateTime(_year, _month, 1);
                    baseTime = baseTime.AddMonths(1);
                    baseTime = baseTime.AddDays(-1);
                    for (var k = 0; k < arrDM.Count; k++)
                    {
                        // Substring(2) is the year and Substring(0,2) the month. A suffix that is
                        // not six digits converts to 0 and makes the DateTime constructor throw,
                        // which the catch turns into a null result.
                        DateTime tg = new DateTime(ConvertHelpers.ConvertToInt(arrDM[k].Substring(2), 0), ConvertHelpers.ConvertToInt(arrDM[k].Substring(0, 2), 0), 1);
                        // A file qualifies when its date is not after baseTime, and the latest
                        // qualifying date wins. For example, a monthly period in year 2016 with
                        // files 092014 and 052017 present picks 092014.
                        if (!(DateTime.Compare(baseTime, tg) < 0))
                        {
                            if (!(DateTime.Compare(tg, currTime) < 0))
                            {
                                currTime = tg;
                                str = arrDM[k];
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // Annual periods compare against the last day of December of the declaration
                    // year.
                    baseTime = new DateTime(_year, 12, 1);
                    baseTime = baseTime.AddMonths(1);
                    baseTime = baseTime.AddDays(-1);
                    // Annual 2020 is pinned to the 012020 catalogue, even if files with later 2020
                    // dates such as 092020 are present.
                    if (PeriodInfo.Nam == "2020")
                    {
                        str = "012020";
                    }
                    else
                    {
                        for (var k = 0; k < arrDM.Count; k++)
                        {
                            DateTime tg = new DateTime(ConvertHelpers.ConvertToInt(arrDM[k].Substring(2), 0), ConvertHelpers.ConvertToInt(arrDM[k].Substring(0, 2), 0), 1);
                            if (!(DateTime.Compare(baseTime, tg) < 0))
                            {
                                if (!(DateTime.Compare(tg, currTime) < 0))
                                {
                                    currTime = tg;
                                    str = arrDM[k];
                                }
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int _quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);

                    // A quarter is compared against the end of the quarter.
                    baseTime = GeneralFunctions.GetNgayDauQuy(_quy, _year, 1, 1);
                    baseTime = baseTime.AddMonths(3);
                    baseTime = baseTime.AddDays(-1);
                    for (var k = 0; k < arrDM.Count; k++)
                    {
                        DateTime tg = new DateTime(ConvertHelpers.ConvertToInt(arrDM[k].Substring(2), 0), ConvertHelpers.ConvertToInt(arrDM[k].Substring(0, 2), 0), 1);
                        if (!(DateTime.Compare(baseTime, tg) < 0))
                        {
                            if (!(DateTime.Compare(tg, currTime) < 0))
                            {
                                currTime = tg;
                                str = arrDM[k];
                            }
                        }
                    }
                }
                // If no file matched, str is empty and the path has no date suffix. The
                // File.Exists check then normally returns null.
                pathFileDM = pathFile + "\\Catalogue_DM_thue_BVMT_" + str + ".xml";
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                // A missing file returns null before anything is cached, so a later call scans
                // again.
                if (!File.Exists(pathFileDM)) return null;
                xm.Load(pathFileDM);
                XmlNodeList items = xm.GetElementsByTagName("Item");
                foreach (XmlNode item in items)
                {
                    // Fields are split on "###": field 0 is the code and field 1 is the name. A
                    // repeated code or name throws on Add, and the method returns null.
                    string val = item.Attributes["Value"].Value;
                    string[] str_ = System.Text.RegularExpressions.Regex.Split(val, "###");
                    string ma = str_[0];
                    string ten = str_[1];
                    lstKS.Add(ma, ten);
                    // Items are keyed by name at index 1. The cell-change handler looks the
                    // selected text up with this name.
                    dmKS.Add(str_[1], str_);
                }
                dicDMThueBVMT = dmKS;
                dicDMThueBVMTTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads the industry catalogue from a Cell-based XML file, once per instance. It builds a
        /// code-to-name map for the combo list and a name-to-row map for the column F handler.
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                // pathFile is the full file path here, whereas GetDMNhomNganhNgheKD appends its
                // file name to a folder.
                string pathFileDM = pathFile;
                if (dicDMNganhNgheKDTmp.Count > 0) return dicDMNganhNgheKDTmp;
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                // A missing file returns null without caching, so the next call tries again.
                if (!File.Exists(pathFileDM)) return null;
                xm.Load(pathFileDM);
                XmlNodeList items = xm.GetElementsByTagName("Cell");
                foreach (XmlNode item in items)
                {
                    string val = item.Attributes["Value"].Value;
                    string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                    // Only active rows (third field "1") are loaded. A repeated code or name
                    // throws and yields null.
                    if (str.Length > 2 && str[2] == "1")
                    {
                        string ma = str[0];
                        string ten = str[1];
                        lstKS.Add(ma, ten);
                        dmKS.Add(str[1], str);
                    }
                }
                dicDMNganhNgheKD = dmKS;
                dicDMNganhNgheKDTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads the group catalogue from the Item elements of DM_NHOMNGANHNGHE.xml into a
        /// code-to-name map and a name-to-row map, once per instance.
        /// </summary>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                // The file name is appended to pathFile, which must therefore be a folder.
                string pathFileDM = pathFile + "\\DM_NHOMNGANHNGHE.xml";
                if (dicDMNhomNganhNgheKDTmp.Count > 0) return dicDMNhomNganhNgheKDTmp;
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                if (!File.Exists(pathFileDM)) return null;
                xm.Load(pathFileDM);
                XmlNodeList items = xm.GetElementsByTagName("Item");
                foreach (XmlNode item in items)
                {
                    string val = item.Attributes["Value"].Value;
                    string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                    // Rows with at least two fields are kept whole, but CellEditchange_1 and
                    // FinishImportXML need four fields to fill U18:U20. A repeated code or name
                    // throws, and the method returns null.
                    if (str.Length > 1)
                    {
                        string ma = str[0];
                        string ten = str[1];
                        lstKS.Add(ma, ten);
                        dmKS.Add(str[1], str);
                    }
                }
                dicDMNhomNganhNgheKD = dmKS;
                dicDMNhomNganhNgheKDTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads the excise catalogue from a Cell-based XML file. Each display name is built from
        /// the name and the rate, so two rows with the same name and different rates get different
        /// keys.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {

            try
            {
                string pathFileDM = pathFile;
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
                XmlDocument xm = new XmlDocument();
                // A missing file returns null and leaves the cache empty.
                if (!File.Exists(pathFileDM)) return null;
                xm.Load(pathFileDM);
                XmlNodeList items = xm.GetElementsByTagName("Cell");
                foreach (XmlNode item in items)
                {
                    string val = item.Attributes["Value"].Value;
                    string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                    // Rows need at least five fields, because the display name uses field 4.
                    if (str.Length > 4)
                    {
                        string ma = str[1];
                        // The displayed name carries the rate, for example "Beer (65%)". The combo
                        // text must match this exact form to be found in dicDMThueDB.
                        string ten = str[2].Trim() + " (" + str[4].Trim() + "%)";
                        // A repeated code or name keeps its first occurrence instead of throwing.
                        if (!lstKS.ContainsKey(ma)) lstKS.Add(ma, ten);
                        if (!dmKS.ContainsKey(ten)) dmKS.Add(ten, str);
                    }
                }
                dicDMThueDB = dmKS;
                dicDMThueDBTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads only the excise items whose code starts with "1", from JSON or legacy XML. It uses
        /// the same cache as GetDMThueTieuThuDB.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // Shares dicDMThueDBTmp with GetDMThueTieuThuDB, so whichever excise loader runs
                // first fills the map that both return.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                HTKKDanhmuc.CatalogItem _item;
                Dictionary<string, string[]> dmKS = new Dictionary<string, string[]>();
                Dictionary<string, string> lstKS = new Dictionary<string, string>();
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
                    else if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string str_jsonFileDMConfig = pathDm.pathSaveDataFile;
                        if (!File.Exists(str_jsonFileDMConfig)) str_jsonFileDMConfig = pathDm.pathSaveInt;
                        string _dmConfigJs = File.ReadAllText(str_jsonFileDMConfig);
                        HTKKDanhmuc.dmconfig _dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(_dmConfigJs);

                        string _dmJs = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc _dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(_dmJs);
                        if (_dmData != null && _dmData.items.Count > 0 && _dmconfig != null && _dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lstiItems = _dmData.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry c in _dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(c.type) && c.type.Equals(_dmData.type))
                                {
                                    dmcf = c;
                                    break;
                                }
                            }
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0) return null;
                            for (int c = 0; c < lstiItems.Count; c++)
                            {
                                HTKKDanhmuc.CatalogItem iT = lstiItems[c];
                                _item = iT;
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(iT.check) && Convert.ToBoolean(iT.check))
                                    {
                                        if (iT.ma.StartsWith("1"))
                                        {
                                            // The array puts the code at index 1 and the rate at
                                            // index 4, the positions the ttdb branch reads; index
                                            // 3 holds dvt. Items from the JSON and legacy sources
                                            // are therefore read the same way.
                                            string[] str = { iT.id, iT.ma, iT.ten, iT.dvt, iT.thuesuat, "0", "1" };
                                            string ma = str[1];
                                            string ten = str[2];
                                            if (!string.IsNullOrEmpty(iT.thuesuat))
                                            {
                                                // The display form is "name (rate %)", with a space
                                                // before %, unlike GetDMThueTieuThuDB's "name
                                                // (rate%)". For example, name X with thuesuat "65"
                                                // becomes "X (65 %)". Without a rate, the plain name
                                                // is used.
                                                ten = ten + " (" + iT.thuesuat + " %)";
                                            }
                                            // The first item with a given code or display name is
                                            // kept, and later ones are dropped without error.
                                            if (!lstKS.ContainsKey(ma)) lstKS.Add(ma, ten);
                                            if (!dmKS.ContainsKey(ten)) dmKS.Add(ten, str);
                                        }
                                    }
                                }else
                                {
                                    if (dmcf.active.IndexOf("~" + iT.id + "~") > -1)
                                    {
                                        // When an active list is present, check must be exactly
                                        // "true" (case-sensitive). Without an active list it is
                                        // parsed with Convert.ToBoolean.
                                        if (iT.ma.StartsWith("1") && "true".Equals(iT.check))
                                        {
                                            string[] str = { iT.id, iT.ma, iT.ten, iT.dvt, iT.thuesuat, "0", "1" };
                                            string ma = str[1];
                                            string ten = str[2];
                                            if (!string.IsNullOrEmpty(iT.thuesuat))
                                            {
                                                ten = ten + " (" + iT.thuesuat + " %)";
                                            }
                                            if (!lstKS.ContainsKey(ma)) lstKS.Add(ma, ten);
                                            if (!dmKS.ContainsKey(ten)) dmKS.Add(ten, str);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        string path = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(path)) path = pathDm.pathSaveIntOld;
                        XmlDocument xm = new XmlDocument();
                        xm.Load(path);
                        XmlNodeList items = xm.GetElementsByTagName("Cell");
                        foreach (XmlNode item in items)
                        {
                            string val = item.Attributes["Value"].Value;
                            string[] str = System.Text.RegularExpressions.Regex.Split(val, "###");
                            // Legacy rows keep all their split fields rather than the seven-field
                            // form, and the ttdb branch reads the same positions from them.
                            if (str.Length > 2)
                            {
                                // Legacy rows need a code starting with "1" and a last field of
                                // "1". str[4] is read after only a length check greater than 2, so
                                // a short row throws and the catch returns null for the whole
                                // catalogue.
                                if (str[1].StartsWith("1") && str[str.Length - 1] == "1")
                                {

                                    string ma = str[1];
                                    string ten = str[2].Trim();
                                    string thueSuat = str[4].Trim();
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        ten = ten + " (" + thueSuat + " %)";
                                    }
                                    if (!lstKS.ContainsKey(ma)) lstKS.Add(ma, ten);
                                    if (!dmKS.ContainsKey(ten)) dmKS.Add(ten, str);
                                }
                            }
                        }
                    }
                }
                // As in the other loaders, the maps are replaced only on success, and an empty
                // result leaves the cache open for another try.
                dicDMThueDB = dmKS;
                dicDMThueDBTmp = lstKS;
                return lstKS;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Sets up the detail sheet's first table. On annual forms, each row whose H times the
        /// number of months is below 100,000,000 gets K, M, N and O set to 0 and locked, and other
        /// rows have them unlocked. Then, from the cutoff period onward, every row gets M set to
        /// "0" and locked, and P set to "0".
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int col1 = HTKKFile.ColumnLettersToIndex("G");
                int col2 = HTKKFile.ColumnLettersToIndex("U");
                int col3 = HTKKFile.ColumnLettersToIndex("N");
                int col4 = HTKKFile.ColumnLettersToIndex("O");
                int col5 = HTKKFile.ColumnLettersToIndex("H");
                int col7 = HTKKFile.ColumnLettersToIndex("K");
                int col8 = HTKKFile.ColumnLettersToIndex("M");
                int col9 = HTKKFile.ColumnLettersToIndex("N");
                int col10 = HTKKFile.ColumnLettersToIndex("O");
                int col11 = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                // For annual forms, each detail row's K, M, N and O are locked at 0 when revenue H
                // times the months is below 100,000,000. They are unlocked otherwise.
                if (PeriodInfo.KieuKy == "Y")
                {
                    // The month count is the same inclusive one as in CellEditchange_1, taken from
                    // the TTinChung month strings.
                    double thangKA = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12 + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                    HTKKCMCTableInfo t2 = ToKhaiInfo.SheetInfos[1].Tables[0];
                    for (int i = 0; i < t2.RowsValues.Count; i++)
                    {
                        // H is read per row with 1-based indexes. For example, H 8,000,000 over 12
                        // months is 96,000,000, which is below the threshold, so the row is locked
                        // at 0.
                        string val = GeneralFunctions.GetValueCustom(sView, t2.Location.DataLocationTemplateRowStart + i, col5, "NumberCellType");
                        if (ConvertHelpers.ConvertToDouble(val) * thangKA < 100000000)
                        {
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col7 - 1].Value = 0;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col7 - 1].Locked = true;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col8 - 1].Value = 0;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col8 - 1].Locked = true;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col9 - 1].Value = 0;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col9 - 1].Locked = true;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col10 - 1].Value = 0;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col10 - 1].Locked = true;
                        }
                        else
                        {
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col7 - 1].Locked = false;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col8 - 1].Locked = false;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col9 - 1].Locked = false;
                            sView.Cells[t2.Location.DataLocationTemplateRowStart + i - 1, col10 - 1].Locked = false;
                        }
                    }
                }
                string nam = PeriodInfo.Nam;
                string thang = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string kieuky = PeriodInfo.KieuKy;
                // This pass runs after the annual one. From the cutoff period, M therefore stays
                // locked at "0" even on rows that the annual pass unlocked.
                int totalrow2 = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count;
                for (int i = 0; i < totalrow2; i++)
                {
                    int rindex = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart + i - 1;
                    if (kieuky.Equals("Y"))
                    {
                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                        {
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            // P is set to "0", but its lock state is left as it was.
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
                        }
                    }
                    else if (kieuky.Equals("Q"))
                    {
                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                        {
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
                        }
                    }
                    else if (kieuky.Equals("M") || kieuky.Equals("D"))
                    {
                        if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                        {
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[rindex, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                // actionType 2 blanks the formulas and zeroes the main-sheet revenue cells fed by
                // the detail sheet. The other action types do nothing.
                if (actionType == 2)
                {
                    string pathTong11 = "PLuc_01_1_BK_CNKD/ct19";
                    string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                    string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                    string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                    string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                    string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                    string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                    string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                    string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
                    string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";
                    // A path missing from the main sheet's static cells gives null, and its first
                    // use throws. Cells handled before that point keep their new state.
                    HTKKCMCCellInfo c1 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTong11); });
                    HTKKCMCCellInfo c2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path30a); });
                    HTKKCMCCellInfo c3 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path30c); });
                    HTKKCMCCellInfo c4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path31a); });
                    HTKKCMCCellInfo c5 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path31c); });
                    HTKKCMCCellInfo c6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path32a); });
                    HTKKCMCCellInfo c7 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path32c); });
                    HTKKCMCCellInfo c8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path33a); });
                    HTKKCMCCellInfo c9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path33c); });
                    HTKKCMCCellInfo c11 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTK35); });
                    // Unlike ClearData_1, this method does not touch the two ct34 cells, so their
                    // SUM formulas stay in place.
                    winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Formula = "";

                    winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c11.CellTemplate.RowIndex - 1, c11.CellTemplate.ColIndex - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[c11.CellTemplate.RowIndex - 1, c11.CellTemplate.ColIndex - 1].Value = 0;
                }
                else if (actionType == 1) { }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears the formulas before zeroing. If a formula were left in place, it would recompute
        /// and overwrite the 0.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                string pathTong11 = "PLuc_01_1_BK_CNKD/ct19";
                string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
                string path34b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                string path34d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueTNCNPhatSinh/ct34";
                string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";

                // c1 is found among the detail sheet's static cells and every other cell among the
                // main sheet's. A missing main-sheet path makes its first use throw, and the cells
                // handled before it stay cleared.
                HTKKCMCCellInfo c1 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTong11); });
                HTKKCMCCellInfo c2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path30a); });
                HTKKCMCCellInfo c3 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path30c); });
                HTKKCMCCellInfo c4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path31a); });
                HTKKCMCCellInfo c5 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path31c); });
                HTKKCMCCellInfo c6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path32a); });
                HTKKCMCCellInfo c7 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path32c); });
                HTKKCMCCellInfo c8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path33a); });
                HTKKCMCCellInfo c9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path33c); });
                HTKKCMCCellInfo c10 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path34b); });
                HTKKCMCCellInfo c11 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(path34d); });
                HTKKCMCCellInfo c12 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTK35); });
                winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Formula = "";

                winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c10.CellTemplate.RowIndex - 1, c10.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c11.CellTemplate.RowIndex - 1, c11.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[c12.CellTemplate.RowIndex - 1, c12.CellTemplate.ColIndex - 1].Formula = "";

                // Values are written only after every formula has been blanked. The ct34 pair and
                // ct35 are zeroed along with the four revenue pairs.
                winFpSpread.Sheets[0].Cells[c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c6.CellTemplate.RowIndex - 1, c6.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c7.CellTemplate.RowIndex - 1, c7.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c8.CellTemplate.RowIndex - 1, c8.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c9.CellTemplate.RowIndex - 1, c9.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c12.CellTemplate.RowIndex - 1, c12.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c10.CellTemplate.RowIndex - 1, c10.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[c11.CellTemplate.RowIndex - 1, c11.CellTemplate.ColIndex - 1].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }




        /// <summary>
        /// Runs after an XML import. It refills U18:U20 from the group named in G18 and writes the
        /// place names for the three ct10 code cells on the main sheet. Unlike a G18 edit, it does
        /// not recalculate the detail rows' N and O.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                int col1 = HTKKFile.ColumnLettersToIndex("G");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int col2 = HTKKFile.ColumnLettersToIndex("H");
                int col3 = HTKKFile.ColumnLettersToIndex("K");
                int col4 = HTKKFile.ColumnLettersToIndex("M");
                int colNT = HTKKFile.ColumnLettersToIndex("N");
                int colOT = HTKKFile.ColumnLettersToIndex("O");
                int colPT = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU1 = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");

                // The group code in G18 must be in the map. Otherwise the lookup throws, is logged
                // and rethrown, and the import fails.
                string[] arr = dicDMNhomNganhNgheKD[sheet.Cells[17, col1 - 1].Text.Trim()];
                if (arr.Length > 3)
                {
                    sheet.Cells[17, colU - 1].Text = arr[0];
                    sheet.Cells[18, colU - 1].Text = arr[2];
                    sheet.Cells[19, colU - 1].Text = arr[3];
                }

                // n1.Value is read from the static cell info rather than from the sheet cell. Only
                // the matching name cell is written on the sheet.
                HTKKCMCCellInfo n1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.1_ma"));
                HTKKCMCCellInfo n2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.1_ten"));
                string diaPhuong;
                if (n1 != null && n2 != null && !HTKKFormater.isNullString(n1.Value))
                {
                    diaPhuong = "";
                    // TryGetValue sets diaPhuong to null when the code is unknown, so the name
                    // cell is emptied rather than left as it was. The three code cells use
                    // dicTinhTP, dicQuanHuyen and dicPhuongXa in turn, each looked up by key.
                    HTKKWinDictionaryDiaDanh.dicTinhTP.TryGetValue(n1.Value, out diaPhuong);
                    winFpSpread.Sheets[0].Cells[n2.CellTemplate.RowIndex - 1, n2.CellTemplate.ColIndex - 1].Value = diaPhuong;
                }
                n1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.2_ma"));
                n2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.2_ten"));
                if (n1 != null && n2 != null && !HTKKFormater.isNullString(n1.Value))
                {
                    diaPhuong = "";
                    HTKKWinDictionaryDiaDanh.dicQuanHuyen.TryGetValue(n1.Value, out diaPhuong);
                    winFpSpread.Sheets[0].Cells[n2.CellTemplate.RowIndex - 1, n2.CellTemplate.ColIndex - 1].Value = diaPhuong;
                }
                n1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.3_ma"));
                n2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.3_ten"));
                if (n1 != null && n2 != null && !HTKKFormater.isNullString(n1.Value))
                {
                    diaPhuong = "";
                    HTKKWinDictionaryDiaDanh.dicPhuongXa.TryGetValue(n1.Value, out diaPhuong);
                    winFpSpread.Sheets[0].Cells[n2.CellTemplate.RowIndex - 1, n2.CellTemplate.ColIndex - 1].Value = diaPhuong;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and passed on, so a failed step reaches the caller,
                // unlike the edit handlers, which only log.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the province unit price of the first item whose key contains the code, or 0 when
        /// none is found or the price is not positive.
        /// </summary>
        public double getDonGia(String ma)
        {
            double retVal = 0;
            try
            {
                // An empty code or an empty _dmKSData gives 0 at once.
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // Contains matches any key that has ma as a substring, and the first such item
                    // in list order is used. CellEditchange_0 passes a full composite key here.
                    var item = _dmKSData.Find(x => x.id.Contains(ma));
                    if (item != null)
                    {
                        if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                        {
                            // For example, cqtgia 200 gives 200, and a cqtgia of 0 leaves the
                            // result at 0.
                            retVal = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(item.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return retVal;
        }
        /// <summary>
        /// On export, composite keys in the nodes at path are replaced with catalogue codes. type 1
        /// uses the resource list and other values use the combined list. Keys with no match are
        /// left as they are.
        /// </summary>
        public void convertId2Ma(System.Xml.XmlNode xmlNode, string path, int type)
        {
            try
            {
                // Nothing is converted until GetDMKhoangSanNew or GetDMKSBVMTNew has run.
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                System.Xml.XmlNodeList lstNode = null;
                lstNode = xmlNode.SelectNodes(path);
                // _dmKSData must hold items even for type 2, which then searches _dmBVMTData.
                if (lstNode != null && lstNode.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    foreach (System.Xml.XmlNode node in lstNode)
                    {
                        var idTN = node.InnerText;
                        if (!HTKKFormater.isNullString(idTN))
                        {
                            var item = _dmKSData.Find(obj => obj.id.Equals(idTN));
                            if (type == 1)
                            {
                                item = _dmKSData.Find(obj => obj.id.Equals(idTN));
                            }
                            else
                            {
                                item = _dmBVMTData.Find(obj => obj.id.Equals(idTN));
                            }
                            // Matching uses Equals on the whole key, unlike the Contains lookups
                            // used for prices.
                            if (item != null) node.InnerText = item.ma;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// On import, catalogue codes are replaced with the key of the first item having that code.
        /// A code with no match, or an empty node, is left as it was.
        /// </summary>
        public void convertMa2Id(System.Xml.XmlNode xmlNode, string path, HTKKPeriodInfo PeriodInfo, int type)
        {
            try
            {
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                System.Xml.XmlNodeList lstNode = null;
                // path is an XPath expression evaluated relative to xmlNode.
                lstNode = xmlNode.SelectNodes(path);
                // Nothing is converted until the resource catalogue has loaded, even for type 2.
                if (lstNode != null && lstNode.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    foreach (System.Xml.XmlNode node in lstNode)
                    {
                        var maTN = node.InnerText;
                        string[] retId = new string[2];
                        List<HTKKDanhmuc.CatalogItem> lstItem;
                        if (!HTKKFormater.isNullString(maTN))
                        {
                            if (type == 1)
                            {
                                // When province copies share a code, several items match, and the
                                // key of the first one in list order is used.
                                lstItem = _dmKSData.FindAll(obj => obj.ma.Equals(maTN));
                            }
                            else
                            {
                                lstItem = _dmBVMTData.FindAll(obj => obj.ma.Equals(maTN));
                            }

                            if (lstItem != null && lstItem.Count > 0)
                            {
                                if (!HTKKFormater.isNullString(lstItem[0].id)) retId[0] = lstItem[0].id;
                            }
                        }
                        if (!HTKKFormater.isNullString(retId[1])) node.InnerText = retId[1];
                        else if (!HTKKFormater.isNullString(retId[0])) node.InnerText = retId[0];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Before an XML import, replaces the catalogue codes in the ThueTaiNguyen detail nodes
        /// with keys from _dmKSData, and those under PhiBVMT with keys from _dmBVMTData.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                // Conversion happens only when the IS_DM_MOI variable is present, whatever its
                // value, and only after a new-style loader has set _isDmMoi.
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/CTietThueTaiNguyen/ct2_ma", PeriodInfo, 1);
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/PhiBVMT/CTietPhiBVMT/ct2_ma", PeriodInfo, 2);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Before export, turns keys back into catalogue codes under the same two paths and behind
        /// the same IS_DM_MOI test as StartImportXML_0.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/CTietThueTaiNguyen/ct2_ma", 1);
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/PhiBVMT/CTietPhiBVMT/ct2_ma", 2);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Re-runs Validate_0's price check for one edited Q cell. It colours the cell only and
        /// does not change the tab colour.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                // Only an edit in Q triggers the check. AB of the row supplies the key, read with
                // 1-based indexes, and Q's old mark is cleared first so that a valid price ends
                // unmarked.
                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    var valColQ = GeneralFunctions.GetValueCustom(sheet, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    string valCol = GeneralFunctions.GetValueCustom(sheet, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    HTKKFile.RemoveValidate(sheet, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1);
                    if (!HTKKFormater.isNullString(valColQ) && _dmKSData != null && _dmKSData.Count > 0 && (ConvertHelpers.ToNumber(valCol, ".") != 0))
                    {
                        bool checkCheck = true;
                        // The item is found with Contains on the key, as in Validate_0. When the
                        // province price is above 0, it takes the place of the minimum price.
                        var item = _dmKSData.Find(x => x.id.Contains(valColQ));
                        if (item != null)
                        {
                            if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                            {
                                checkCheck = false;
                                if (ConvertHelpers.ToNumber(valCol, ".") < ConvertHelpers.ToNumber(item.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_35")), 0);
                                }
                            }
                            if (checkCheck)
                            {
                                if (ConvertHelpers.ToNumber(valCol, ".") < ConvertHelpers.ToNumber(item.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_34")), 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
