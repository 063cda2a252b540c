/*
 * Runs a household-business tax return laid out on FarPoint Spread sheets. It responds to cell
 * edits, button clicks and key presses, recalculates per-row tax and section totals, validates the
 * sheets and colours their tabs, and loads catalogues that turn the text chosen in column C into
 * codes, rates and prices. Each catalogue loader fills a pair of dictionaries: one maps code or id
 * to display text and is returned, the other maps to the full field array and is kept in a field.
 * CellChange_0 reads the kept arrays, so a loader must run before the edits it serves. PreBindData
 * stores the period and header that the old-format loaders and the table D due date read later. An
 * edit on the first sheet runs, in order, child-row copying, per-row tax, totals, the
 * sheet-to-info sync, and then the rebuild of the last table (table D) from keyed sums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using HTKKSerializer;
using System.Resources;
using Newtonsoft.Json;
using HTKKDanhmuc;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance serves one open return. The catalogue dictionaries, their caches, the period
    /// values from PreBindData and the table D sums live in fields and persist between calls. The
    /// order in which the loaders, PreBindData and the event handlers run therefore changes what
    /// later calls see. Sheet cell ids from ArrayCellId store the column at [0] and the row at [1],
    /// and both index the sheet directly. Column numbers from ColumnLettersToIndex are one higher
    /// than the sheet index, which is why every sheet access subtracts 1.
    /// </summary>
    public class HouseholdBusinessReturnForm
    {
        #region init var
        /// <summary>
        /// These are the five header tick cells, B_26, B_28, B_30, B_33 and B_35. They are read as
        /// booleans with Convert.ToBoolean, so an empty cell counts as unticked. Helpers that take
        /// a row number receive [1] + 1, because they expect the one-based row.
        /// </summary>
        private int[] cellHeader_Check_1 = GeneralFunctions.ArrayCellId("B_26");
        private int[] cellHeader_Check_2 = GeneralFunctions.ArrayCellId("B_28");
        private int[] cellHeader_Check_3 = GeneralFunctions.ArrayCellId("B_30");
        private int[] cellHeader_Check_4 = GeneralFunctions.ArrayCellId("B_33");
        private int[] cellHeader_Check_5 = GeneralFunctions.ArrayCellId("B_35");

        /// <summary>
        /// AutoBindData_0 writes the period type into this cell on the first sheet.
        /// </summary>
        private int[] cellKieuKy = GeneralFunctions.ArrayCellId("BM_58");
        /// <summary>
        /// colC is compared with the edited column in CellChange_0. All four catalogue lookups
        /// there fire only for edits in column C.
        /// </summary>
        private int colC = HTKKFile.ColumnLettersToIndex("C");
        private int colBM = HTKKFile.ColumnLettersToIndex("BM"); //set cot an code thue suat trong bang B
        private int colBN = HTKKFile.ColumnLettersToIndex("BN"); //set cot an tieu muc thue trong bang D
        private int colBX = HTKKFile.ColumnLettersToIndex("BX"); //set cot an ten tieu muc thue trong bang D

        /// <summary>
        /// For the table_5 lookup this maps a key to the catalogue field array. GetDMKhoangSan and
        /// GetDMKSBVMT key it by name (field 2), and GetDMKhoangSanNew keys it by composite id.
        /// CellChange_0 matches table_5 on field 2 of each array, not on the key, so both key
        /// styles work there.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// GetDMDonVi and GetDMTTDBDonVi share this unit map from sequential number to unit text.
        /// It also serves as their cache: a non-empty map means a file has already been loaded.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Each *Tmp map holds code or id to display text. It is what the loaders return, and the
        /// loaders treat a non-empty one as "already loaded". Emptying it is the only way to make a
        /// loader read its files again.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// This maps BVMT display text (field 1 of an Item value) to the split field array. Table_6
        /// rows in CellChange_0 look up cell C here.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();
        /// <summary>
        /// This maps the special-consumption-tax display text, the name with its rate in
        /// parentheses, to the field array. Table_4 rows in CellChange_0 look up cell C here.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// This maps the display name of the new environment catalogue to a ten-field array.
        /// Table_7 looks up here instead of dicDMKhoangSan when the period variable IS_DM_MOI is
        /// "1".
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// These are the catalogue items whose id was replaced by the composite id. getDonGia
        /// searches this list for the unit price, and GetItemDm_GetDMKhoangSan hands it out.
        /// GetDMKhoangSanNew recreates it only on an uncached call.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        private bool _isDmMoi = false;
        /// <summary>
        /// This is the list of unit-price config paths gathered by GetDMKhoangSanNew. A path is
        /// added only when it is not already present, and the list is only ever added to. It is
        /// passed whole to getDmTaiNguyenForTinh.
        /// </summary>
        private List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// namKK and kieuKyKK stay empty until PreBindData runs. The old-format mineral loaders
        /// skip checked rows only when these equal "2019" and "Y", so a loader called before
        /// PreBindData never skips.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        /// <summary>
        /// TongHopBangD passes this header to GetHanNopToKhai to compute the due date. It stays
        /// null until PreBindData has run.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;

        // Tai PreBind
        private FarPoint.Win.Spread.FpSpread _winFpSpread = null;


        // Hang so
        private string maTieuMucGTGT = "1701";
        /// <summary>
        /// ThayDoiTieuMucA writes this code and maTieuMucGTGT into the ct14 and ct17 sub-item cells
        /// of tables 1–3, together with names looked up from each code.
        /// </summary>
        private string maTieuMucTNCN = "1003";

        /// <summary>
        /// This maps a table D key of four "###" parts to the summed amount. TongHopBangD clears
        /// it, createKeysTableD fills it, and table D gets one row per entry, written in the
        /// dictionary's enumeration order.
        /// </summary>
        private Dictionary<string, double> dicKeysTableD = new Dictionary<string, double>();
        #endregion init var

        #region Pre Bind
        /// <summary>
        /// This stores the period year, the period type and the header for later calls. The other
        /// three parameters are not read here.
        /// </summary>
        public void PreBindData(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            )
        {
            try
            {
                // If PeriodInfo is null, the exception is logged and the earlier values of the
                // three fields are kept.
                namKK = PeriodInfo.Nam;
                kieuKyKK = PeriodInfo.KieuKy;
                _HeaderInfo = HeaderInfo;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);            
            }

        }
        #endregion

        #region Binding Data Starts
        /// <summary>
        /// This prepares the first sheet when the return is bound. It records the spread, writes
        /// the period type, sets which header ticks are open, auto-ticks supplementary returns,
        /// locks tables 1–7 by the ticks, and fills the fixed sub-item codes of tables 1–3.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The spread reference kept here is the one set by the most recent bind.
                _winFpSpread = winFpSpread;

                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                // cellKieuKy[1] is the row and cellKieuKy[0] the column, as for every cell id
                // array.
                sheet.Cells[cellKieuKy[1], cellKieuKy[0]].Value = PeriodInfo.KieuKy;

                #region Header Check

                // This sets the open or closed state of the header ticks by period type first. The
                // supplementary auto-tick below then applies over that range.
                this.lockUnLockHeaderCheck(sheet, info, PeriodInfo);
                // A supplementary return ("B") has its header ticks set by this call from B_26 to
                // B_33.
                if (PeriodInfo.LoaiToKhai == "B")// Tờ khai bổ sung tự động tick vào
                {
                    GeneralFunctions.lockUnlockMultiCellsStatic(sheet, info, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, true, false);
                }
                // lockUnLockA_TK reads the tick cells, so it runs only after the ticks above have
                // their final values.
                this.lockUnLockA_TK(sheet, info, PeriodInfo);
                // This must run on bind as well as on edits, because table D and the validators
                // read the sub-item codes it writes.
                this.ThayDoiTieuMucA(sheet, info, TTinChung, PeriodInfo);
                #endregion Header Check
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// This writes the VAT-reduction heading into cell B_2 of the sheet view it is given, which
        /// may be any sheet.
        /// </summary>
        public void AutoBindData_3(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The B_2 id is resolved on each call. Its [1] and [0] entries give row and
                // column.
                int[] cellWarning = GeneralFunctions.ArrayCellId("B_2");
                string canCu = "";
                // The heading shows a VAT-reduction basis chosen by year, and by month or quarter
                // within 2025. Other years leave it empty.
                if (PeriodInfo.Nam.Equals("2024"))
                {
                    canCu = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && 
                    (((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(PeriodInfo.Thang))
                    || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(PeriodInfo.Quy)))))
                {
                    canCu = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") &&
                ((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6 && !string.IsNullOrEmpty(PeriodInfo.Thang))
                || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) > 2 && !string.IsNullOrEmpty(PeriodInfo.Quy))) || PeriodInfo.Nam.Equals("2026"))
                {
                    canCu = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                }
                //Bổ sung thêm 174 cho 6 tháng năm 2025
                sView.Cells[cellWarning[1], cellWarning[0]].Text = canCu;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Binding Data Ends

        #region Cell Change Starts
        /// <summary>
        /// This handles an edit on the first sheet at the one-based row iRow and column iCol. It
        /// first fills catalogue-derived columns when column C of tables 4–7 changes, then runs the
        /// recalculation chain described below.
        /// </summary>
        public void CellChange_0(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow
            , long iCol)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                // An edit in column L copies the new value into column U of the same row. iRow is
                // one-based, hence the − 1.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value;

                // index is recomputed in each column-C block below. Only the block whose table
                // name matches the row's table changes anything.
                int index = -1;
                string[] arr;
                string maHH, tenHH;
                if (iCol == colC)
                {
                    index = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                    if (index >= 0 && info.Tables[index].TableName == "table_4")
                    {
                        // An unknown or empty text finds no entry, so the row's codes are left
                        // as they are and the rest of the recalculation for this edit still runs.
                        // arr[4] is read below, so at least five fields are needed. Old-format
                        // rows have at least five, since that is checked when they are loaded.
                        if (this.dicDMThueDB.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr) && arr.Length > 3)
                        {
                            // The special-consumption-tax array puts the goods code into hidden
                            // column BM, field 3 into column L and the numeric rate into column X.
                            // The code in BM is later what Validate_0 requires to be non-empty
                            // when B_33 is ticked.
                            sheet.Cells[(int)iRow - 1, colBM - 1].Value = arr[1];
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = arr[3];
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = ConvertHelpers.ConvertToDouble(arr[4]);
                            // The sub-item code comes from the goods code via the "TTDB" category
                            // and goes to column BN. Its name, looked up for the period, goes to
                            // column BX.
                            maHH = GeneralFunctions.GetMaTieuMucByMaHH(arr[1], "TTDB");
                            sheet.Cells[(int)iRow - 1, colBN - 1].Value = maHH;
                            tenHH = GeneralFunctions.GetTenTieuMucTuMa(maHH, TTinChung, PeriodInfo);
                            sheet.Cells[(int)iRow - 1, colBX - 1].Value = tenHH;
                            this.TinhCotSttTTDB(sheet, info.Tables[index], (int)iRow);
                        }
                    }
                }

                if (iCol == colC)
                {
                    index = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                    if (index >= 0 && info.Tables[index].TableName == "table_5")
                    {
                        // Cell C is read without trimming, while the catalogue name is trimmed. A
                        // cell with surrounding spaces therefore matches no entry and the row is
                        // left unchanged.
                        string cotC = sheet.Cells[(int)iRow - 1, colC - 1].Text;
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            arr = item.Value;
                            // This is a linear search matching trimmed field 2 (the display name)
                            // against cell C. Every match overwrites the row, so the last matching
                            // entry wins.
                            if (arr[2].Trim().Equals(cotC))
                            {
                                if (arr.Length > 3)
                                {

                                    if (arr.Length > 2)
                                    {
                                        // A zero or unparsable rate in field 4 marks the cell pink
                                        // and turns the first tab pink.
                                        if (ConvertHelpers.ConvertToInt(arr[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, colC - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                        }
                                        else
                                            HTKKFile.RemoveValidate(sheet, (int)iRow - 1, colC - 1, false);
                                        // A match fills AL and BM with the code, AN with field 3
                                        // and AX with the numeric rate. The index-7 sub-item code
                                        // goes to BP and its name to BX.
                                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = arr[1];
                                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = arr[3];

                                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value = ConvertHelpers.ConvertToDouble(arr[4]);
                                        sheet.Cells[(int)iRow - 1, colBM - 1].Value = arr[1];
                                        // Composite entries carry matieumuc at index 7. Shorter
                                        // old-format arrays leave the code empty.
                                        maHH = arr.Length >= 8 ? arr[7] : "";
                                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = maHH;
                                        // The dictionary key is passed as the id. With the
                                        // composite keys built by GetDMKhoangSanNew it finds the
                                        // item in _dmKSData. When only GetDMKhoangSan has loaded
                                        // the catalogue, _dmKSData is empty and the price written
                                        // to AT is 0.
                                        double donGia = this.getDonGia(item.Key);
                                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Value = donGia;
                                        tenHH = GeneralFunctions.GetTenTieuMucTuMa(maHH, TTinChung, PeriodInfo);
                                        sheet.Cells[(int)iRow - 1, colBX - 1].Value = tenHH;
                                    }
                                }
                            }
                        }
                    }
                }
                if (iCol == colC) //Set dữ liệu cho bảng thuế bảo vệ môi trường
                {
                    index = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                    if (index >= 0 && info.Tables[index].TableName == "table_6")
                    {
                        if (this.dicDMThueBVMT.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr) && arr.Length > 1)
                        {
                            // The BVMT array holds the code at field 0, so AL and BM get field 0,
                            // AN gets field 2 and AT gets field 3 as text.
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = arr[0];
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = arr[2];
                            //doi người dùng thông tin hàng hóa.
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Text = arr[3];
                            sheet.Cells[(int)iRow - 1, colBM - 1].Value = arr[0];
                            // The sub-item code is derived under the "BVMT" category and goes to
                            // BP, not to BN as in table_4.
                            maHH = GeneralFunctions.GetMaTieuMucByMaHH(arr[0], "BVMT");                   
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = maHH;
                            tenHH = GeneralFunctions.GetTenTieuMucTuMa(maHH, TTinChung, PeriodInfo);
                            sheet.Cells[(int)iRow - 1, colBX - 1].Value = tenHH;
                        }
                    }
                }
                if (iCol == colC) //Set dữ liệu cho bảng Phí BVMT
                {
                    index = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                    if (index >= 0 && info.Tables[index].TableName == "table_7")
                    {
                        bool isDMMoi = false;
                        // IS_DM_MOI = "1" switches table_7 to the new environment catalogue. Any
                        // other value or a missing key uses the mineral catalogue.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string isMoi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (isMoi == "1")
                                isDMMoi = true;
                        }
                        if (isDMMoi)
                        {
                            // TryGetValue sets arr to null when nothing matches, and the null test
                            // below then leaves the row untouched.
                            this.dicDMKSBVMT.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr);
                        }
                        else
                        {
                            this.dicDMKhoangSan.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr);
                        }
                        if (arr != null && arr.Length > 2)
                        {
                            // Table_7 takes the code and field 3 like table_5, but writes no rate
                            // or unit price. Its sub-item code is derived from the goods code
                            // under the "PBVMT" category.
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = arr[1];
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = arr[3];
                            sheet.Cells[(int)iRow - 1, colBM - 1].Value = arr[1];
                            maHH = GeneralFunctions.GetMaTieuMucByMaHH(arr[1], "PBVMT");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = maHH;
                            tenHH = GeneralFunctions.GetTenTieuMucTuMa(maHH, TTinChung, PeriodInfo);
                            sheet.Cells[(int)iRow - 1, colBX - 1].Value = tenHH;
                        }
                    }
                }

                // Set lai cac dong con wa cac phep tinh KcT
                int tableIndex = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                // The steps below run in order: child rows first, then the per-row tax in column
                // S, then the section A and B totals, then copying the sheet back into info. Table
                // D and its reindexing come last, because they read the columns the earlier steps
                // fill.
                if (tableIndex >= 0)
                    this.SetCacDongCon(sheet, info, (int)iRow, (int)iCol, tableIndex);

                // Column S of tables 1–3 is recomputed on every edit in this sheet, whichever
                // table or column changed.
                this.tinhCt14_tk(winFpSpread, ToKhaiInfo);

                // Tinh dong tong Ct18, Ct19, Ct20
                if (iCol >= HTKKFile.ColumnLettersToIndex("L"))
                    this.tinhSumCt18_19_20_tk(sheet, info);

                //Tinh muc B
                if (tableIndex >= 0 && (iCol == HTKKFile.ColumnLettersToIndex("C") || iCol == HTKKFile.ColumnLettersToIndex("Q")))
                    this.tinhSumMucB_Ct5_7_tk(sheet, info);

                // The -1 is passed through to UpdateFromSViewToSInfo as is. This sync runs only
                // for rows that belong to a table.
                if (tableIndex >= 0)
                    GeneralFunctions.UpdateFromSViewToSInfo(sheet, (int)iRow, -1, info.Tables[tableIndex].RowsInfo, info.Tables[tableIndex]);

                // Table D is rebuilt when column G changes or any table row changes. The final
                // table in info.Tables is taken to be table D.
                if (iCol == HTKKFile.ColumnLettersToIndex("G") || tableIndex >= 0)
                {
                    // xu ly cot so thue phai nop o MucA
                    this.TinhTongSoThuePhaiNopTNCN_MucA_I_II(sheet, info);

                    //Goi tong hop bang D
                    this.TongHopBangD(sheet, info, TTinChung, PeriodInfo);
                    // The rebuilt table D is renumbered after TongHopBangD has removed and
                    // inserted its rows.
                    GeneralFunctions.fpSpReindexingTableTemplate(sheet, info.Tables[info.Tables.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This handles an edit on the third sheet. Column Z sets the rate in columns F and J of
        /// that row, and column S of the first sheet is then recomputed, because it subtracts
        /// reductions read from this sheet.
        /// </summary>
        public void CellChange_2(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow
            , long iCol)
        {
            try
            {

                if (iCol == HTKKFile.ColumnLettersToIndex("Z"))
                    this.chonTiLeTinhThueTheoNhomNganhNghe(winFpSpread.Sheets[2], (int)iRow);
                this.tinhCt14_tk(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Cell Change Ends

        #region Button Click Starts
        /// <summary>
        /// A click anywhere on the first sheet re-applies the table locking from the current header
        /// ticks. This keeps locked columns in step after a tick button changes.
        /// </summary>
        public void ButtonClick_0(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , int idxRow
            , int idxCol)
        {
            try
            {

                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                this.lockUnLockA_TK(sheet, info, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void ButtonClick_1(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , int idxRow
            , int idxCol)
        {
            try
            {
                // Only the button at row 11, column 1 of the second sheet opens its schedule
                // workbook. Any other click does nothing.
                if (idxRow == 11 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_HKD.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_3(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , int idxRow
            , int idxCol)
        {
            try
            {
                // Only the button at row 0, column 3 of the fourth sheet opens its schedule.
                if (idxRow == 0 && idxCol == 3)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_NQ142_CNKD_HKD_TT18.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Button Click Ends

        #region Validate
        /// <summary>
        /// This runs the validators for sheets 0, 1 and 2 in that order. Problems appear only as
        /// pink cells and tab colours. Each validator catches its own exceptions, so the false
        /// result is reached only if something escapes those calls.
        /// </summary>
        public bool isValidDuLieuTK
            (
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning
            )
        {
            try
            {
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                this.Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// This validates the first sheet, marking bad cells pink with messages read from the E_
        /// cells. It then sets the first tab to pink, yellow or white for warning levels 2, 1 and
        /// 0.
        /// </summary>
        public void Validate_0(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning
           )
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                int wColor = 0;
                // The warning level starts from entry 0 of levelWarning, which stays 0 if the key
                // is absent. Checks below can only raise it to 2.
                levelWarning.TryGetValue(0, out wColor);
                string mess_Exist = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_12"));
                string mess_Empty = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_13"));
                string mess_Tong = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_14"));
                string messErrorCheckMDDKD = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_27"));
                string mess_BoTick = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29"));
                #region Volidate Muc A

                // Section A checks run first and may already set the level to 2 through the ref
                // parameter.
                this.validateTableMucA(sheet, info, ref wColor, PeriodInfo);
                #endregion Volidate Muc A

                #region Validate Muc B (Kiểm tra ma_hangHoa trong bảng 3)
                int idx = 0;

                // Every table_4 copy in the sheet is checked, not just the first.
                for (; idx < info.Tables.Count; idx++)
                {
                    if (info.Tables[idx].TableName == "table_4")
                    {
                        int firstCol = HTKKFile.ColumnLettersToIndex("C");

                        int thuSauChinhCol = HTKKFile.ColumnLettersToIndex("L");
                        int thuTruocChinhCol = HTKKFile.ColumnLettersToIndex("U");
                        // isCheck5 holds the B_33 tick. When it is ticked, a row whose hidden
                        // column BM is empty is flagged on column C. This happens when cell C
                        // holds text that matched no catalogue entry.
                        bool isCheck5 = Convert.ToBoolean(sheet.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);

                        int iRow = info.Tables[idx].Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < info.Tables[idx].RowsValues.Count; i++)
                        {

                            // The mark on column C is removed before re-testing, so a row
                            // corrected since the last run turns clear.
                            HTKKFile.RemoveValidate(sheet, iRow + i - 1, firstCol - 1, false);
                            string maTieuMucThueTTDB = sheet.Cells[iRow + i - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Text;

                            if (isCheck5 && string.IsNullOrEmpty(maTieuMucThueTTDB))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, iRow + i - 1, firstCol - 1, mess_Tong, 0);
                                wColor = 2;
                            }
                        }

                        // Column C must not repeat within table_4.
                        int check = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sheet, info.Tables[idx], firstCol, mess_Exist, false);

                        if (check > 0)
                        {
                            wColor = 2;
                        }
                    }
                }

                // The helper checks the business-location codes at path "ma_diadiemkd" and may
                // raise the level through the ref argument.
                GeneralFunctions.CheckMaDiaDiemKd(sheet, info, "ma_diadiemkd", ref wColor);


                #endregion Validate Muc B

                #region Validate Ma dia diem kd bang 5,6,7 duplicate
                idx = 0;
                for (; idx < info.Tables.Count; idx++)
                {
                    if (info.Tables[idx].TableName == "table_5" || info.Tables[idx].TableName == "table_6" || info.Tables[idx].TableName == "table_7")
                    {
                        // Column Q is tested for repeats separately inside each table_5, table_6
                        // and table_7 copy. Repeats across different tables are not compared.
                        int firstCol = HTKKFile.ColumnLettersToIndex("Q");

                        int check = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sheet, info.Tables[idx], firstCol, messErrorCheckMDDKD, false);

                        if (check > 0)
                        {
                            wColor = 2;
                        }
                    }
                }
                #endregion Validate Ma dia diem kd bang 5,6,7 duplicate


                //Kiem tra ma_diaDiemkd trung voi mu`A
                List<string> tmpMDDKD = new List<string>();
                idx = 0;
                for (; idx < info.Tables.Count; idx++)
                {
                    if (info.Tables[idx].TableName == "table_1")
                    {

                        // Each table_1 block must have a distinct business-location code. A repeat
                        // is marked on the later block.
                        HTKKCMCCellInfo cellMaDDKD = info.Tables[idx].Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                        // The header cell's template gives one-based row and column indexes, hence
                        // the − 1 on each.
                        string maDiaDiemKinhDoanh = sheet.Cells[cellMaDDKD.CellTemplate.RowIndex - 1, cellMaDDKD.CellTemplate.ColIndex - 1].Text;
                        if (!string.IsNullOrEmpty(maDiaDiemKinhDoanh))
                        {
                            if (tmpMDDKD.Contains(maDiaDiemKinhDoanh))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cellMaDDKD.CellTemplate.RowIndex - 1, cellMaDDKD.CellTemplate.ColIndex - 1, messErrorCheckMDDKD, 0);
                                wColor = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, cellMaDDKD.CellTemplate.RowIndex - 1, cellMaDDKD.CellTemplate.ColIndex - 1, false);
                                tmpMDDKD.Add(maDiaDiemKinhDoanh);
                            }
                        }
                    }

                }

                #region Kiem tra bo tick chon

                // The B_28 mark is cleared first, so for quarterly and other returns it never
                // remains from an earlier monthly check.
                HTKKFile.RemoveValidate(sheet, cellHeader_Check_2[1], cellHeader_Check_2[0], false);

                // Monthly returns require the B_28 tick.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (!Convert.ToBoolean(sheet.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cellHeader_Check_2[1], cellHeader_Check_2[0], mess_BoTick, 0);
                        wColor = 2;
                    }
                }

                #endregion kiem tra bo tick chon

                // The tab colour reflects the final level. A level of 1 coming in from
                // levelWarning with no new error gives yellow.
                if (wColor == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (wColor == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This validates tables 1–3 of section A row by row, then applies the tick rules for
        /// monthly and quarterly returns. Any failure sets iwarningColor to 2. The caller passes
        /// the level by ref so that the later checks add to it.
        /// </summary>
        public void validateTableMucA(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, ref int iwarningColor, HTKKPeriodInfo PeriodInfo)
        {

            #region Kiem tra cot thu'phaiNop <= cot so ThuePhaiNop
            int idx = 0;
            for (; idx < sInfo.Tables.Count; idx++)
            {
                if (sInfo.Tables[idx].TableName == "table_1"
                    || sInfo.Tables[idx].TableName == "table_2"
                    || sInfo.Tables[idx].TableName == "table_3"
                    )
                {
                    HTKKCMCTableInfo mainTable = sInfo.Tables[idx];

                    // The message texts are read again for each matching table.
                    string mess_Exist = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                    string mess_Empty = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                    string mess_Tong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                    //Lỗi phải bằng không hoặc bằng số tổng DT&GTGT và TNCN
                    string mess_TPN_TPNP = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));

                    int firstCol = HTKKFile.ColumnLettersToIndex("C");
                    int tp_pn_col = HTKKFile.ColumnLettersToIndex("L");
                    int cot9 = HTKKFile.ColumnLettersToIndex("O");
                    int solanXtpnPhainopCol = HTKKFile.ColumnLettersToIndex("Q");
                    int tpnpCol = HTKKFile.ColumnLettersToIndex("U");
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    // Column C must not repeat within one table. Each table copy is checked on its
                    // own.
                    int check = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, mainTable, firstCol, mess_Exist, false);

                    if (check > 0)
                    {
                        iwarningColor = 2;
                    }
                    for (int j = 0; j < mainTable.RowsValues.Count; j++)
                    {
                        // The old marks on columns O, Q and U are removed before the row is
                        // re-tested.
                        HTKKFile.RemoveValidate(sView, iRow + j - 1, cot9 - 1, false);//xoa validate
                        HTKKFile.RemoveValidate(sView, iRow + j - 1, solanXtpnPhainopCol - 1, false);//xoa validate
                        HTKKFile.RemoveValidate(sView, iRow + j - 1, tpnpCol - 1, false);//xoa validate

                        double tp_pn = Convert.ToDouble(sView.Cells[iRow + j - 1, tp_pn_col - 1].Value);
                        double so9 = Convert.ToDouble(sView.Cells[iRow + j - 1, cot9 - 1].Value);
                        double so10 = Convert.ToDouble(sView.Cells[iRow + j - 1, solanXtpnPhainopCol - 1].Value);
                        double cot16 = Convert.ToDouble(sView.Cells[iRow + j - 1, tpnpCol - 1].Value);
                        // Column U must be at least column L.
                        if (cot16 < tp_pn)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + j - 1, tpnpCol - 1, mess_Empty, 0);
                            iwarningColor = 2;
                        }
                        // Column O plus column Q must not exceed column L. For example, L = 100
                        // and O + Q = 120 flags both cells.
                        if (so9 + so10 > tp_pn)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + j - 1, cot9 - 1, mess_TPN_TPNP, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + j - 1, solanXtpnPhainopCol - 1, mess_TPN_TPNP, 0);
                            iwarningColor = 2;
                        }
                    }
                }
            }

            bool isCheckMucA = Convert.ToBoolean(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value);
            bool isCheck2 = Convert.ToBoolean(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value);
            bool isCheck3 = Convert.ToBoolean(sView.Cells[cellHeader_Check_3[1], cellHeader_Check_3[0]].Value);
            bool isCheck4 = Convert.ToBoolean(sView.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);
            bool isCheck5 = Convert.ToBoolean(sView.Cells[cellHeader_Check_5[1], cellHeader_Check_5[0]].Value);
            string maBoTick1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
            string maBoTick2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
            int col1 = HTKKFile.ColumnLettersToIndex("C");
            int col2 = HTKKFile.ColumnLettersToIndex("S");
            int col3 = HTKKFile.ColumnLettersToIndex("AE");
            int count = 0;
            // The tick rules apply only to monthly and quarterly returns. For other period types
            // only the checks above run.
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                #region kiem tra tick chon

                idx = 0;
                for (; idx < sInfo.Tables.Count; idx++)
                {
                    HTKKCMCTableInfo mainTable = sInfo.Tables[idx];
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    // count adds one for each row of every table_1 and table_2 copy with a
                    // non-zero value in column S or column AE. For example, three rows where only
                    // one has S = 500 give count 1.
                    if (sInfo.Tables[idx].TableName == "table_1" || sInfo.Tables[idx].TableName == "table_2")//table_1 kh su dung NSD, table_2 kh su dung TSCD
                    {
                        for (int i = 0; i < mainTable.RowsValues.Count; i++)
                        {
                            HTKKFile.RemoveValidate(sView, iRow + i - 1, col1 - 1, false); //False laf khong xoa Background
                            double va1 = Convert.ToDouble(sView.Cells[iRow + i - 1, col2 - 1].Value);
                            double va2 = Convert.ToDouble(sView.Cells[iRow + i - 1, col3 - 1].Value);
                            if (va1 != 0 || va2 != 0)
                                count++;
                        }
                    }
                }
                // With B_28 ticked and B_30 unticked, at least one row in tables 1–2 must have a
                // non-zero value in column S or column AE.
                if (isCheck2 && !isCheck3)
                {

                    if (count == 0)//Khong co tich chon
                    {
                        idx = 0;
                        for (; idx < sInfo.Tables.Count; idx++)
                        {
                            HTKKCMCTableInfo mainTable = sInfo.Tables[idx];
                            if (mainTable.TableName == "table_1" || mainTable.TableName == "table_2")
                            {
                                int iRow = mainTable.Location.DataLocationTemplateRowStart;
                                for (int i = 0; i < mainTable.RowsValues.Count; i++)
                                {
                                    // Every row of every table_1 and table_2 copy is marked on
                                    // column C, since no single row can be blamed.
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, col1 - 1, maBoTick2, 0);
                                    iwarningColor = 2;
                                }
                            }
                        }
                    }
                }
                // With both B_28 and B_30 ticked, every table_2 row needs a non-zero value in
                // column S or column AE.
                if (isCheck2 && isCheck3)
                {
                    idx = 0;
                    for (; idx < sInfo.Tables.Count; idx++)
                    {
                        HTKKCMCTableInfo mainTable = sInfo.Tables[idx];
                        int iRow = mainTable.Location.DataLocationTemplateRowStart;
                        if (sInfo.Tables[idx].TableName == "table_2")//table_1 kh su dung NSD, table_2 kh su dung TSCD
                        {
                            for (int i = 0; i < mainTable.RowsValues.Count; i++)
                            {
                                double va1 = Convert.ToDouble(sView.Cells[iRow + i - 1, col2 - 1].Value);
                                double va2 = Convert.ToDouble(sView.Cells[iRow + i - 1, col3 - 1].Value);
                                if (va1 == 0 && va2 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, col1 - 1, maBoTick1, 0);
                                    iwarningColor = 2;
                                }
                            }
                        }
                    }
                }
                #endregion kiem tra tick chon
            }
            #endregion


        }
        /// <summary>
        /// This validates the table on the second sheet, marking column Y and colouring the second
        /// tab. If that sheet has no info, it returns before touching the tab.
        /// </summary>
        public void Validate_1(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning
            )
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[1];
                int wColor = 0;
                // Like the other validators, this one starts from entry 0 of levelWarning, not
                // from an entry for its own sheet.
                levelWarning.TryGetValue(0, out wColor);
                if (info == null)
                    return;
                string mess_Exist = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_22"));
                string mess_Empty = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23"));

                int check4Col = HTKKFile.ColumnLettersToIndex("Y");
                int maTieuMucThueTTDBCol = HTKKFile.ColumnLettersToIndex("BB");
                HTKKCMCTableInfo table = info.Tables[0];

                int iRow = table.Location.DataLocationTemplateRowStart;
                List<string> listMaThueTTDB = new List<string>();
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // Column BB is read as text for every row, so a row whose code is empty adds
                    // an empty string.
                    string maTieuMucThueTTDB = sheet.Cells[iRow + i - 1, maTieuMucThueTTDBCol - 1].Text;
                    listMaThueTTDB.Add(maTieuMucThueTTDB);
                }

                // This is empty only when the table has no rows, because one entry is added per
                // row.
                if (listMaThueTTDB.Count == 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, iRow + i - 1, check4Col - 1, mess_Exist, 0);
                        wColor = 2;
                    }
                }
                // At least one row must have code "00" in column BB, otherwise every row is
                // flagged.
                int idxVel = listMaThueTTDB.FindIndex(x => x == "00");
                if (idxVel < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, iRow + i - 1, check4Col - 1, mess_Empty, 0);
                        wColor = 2;
                    }
                }

                if (wColor == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (wColor == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This validates the third sheet. At most one of its tables may be filled in, and when two
        /// or more are, every row's column C is marked and the third tab turns pink.
        /// </summary>
        public void Validate_2(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning
            )
        {
            try
            {

                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[2];
                int wColor = 0;
                levelWarning.TryGetValue(0, out wColor);

                if (info == null)
                    return;
                string mess_Exist = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_24"));
                int firstCol = HTKKFile.ColumnLettersToIndex("C");

                // All column C marks are cleared first, so marks from an earlier run do not remain
                // once only one table is in use.
                foreach (HTKKCMCTableInfo mainTable in info.Tables)
                {
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < mainTable.RowsValues.Count; i++)
                    {

                        HTKKFile.RemoveValidate(sheet, iRow + i - 1, firstCol - 1, false);
                    }
                }
                int count = 0;
                foreach (HTKKCMCTableInfo mainTable in info.Tables)
                {
                    // Only the first row of each table is tested. Two or more tables needing
                    // validation mark every row in every table as an error.
                    bool coiNhu = GeneralFunctions.HaveToValidateRow(mainTable.RowsInfo, mainTable.RowsValues[0].RowValue.ToArray());
                    // HaveToValidateRow returning false counts the table as filled in. The rule is
                    // applied to that table's first row only.
                    if (!coiNhu)
                    {
                        count++;
                    }
                }
                if (count >= 2)
                {
                    foreach (HTKKCMCTableInfo mainTable in info.Tables)
                    {
                        int iRow = mainTable.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < mainTable.RowsValues.Count; i++)
                        {


                            HTKKFile.SetNodeBackGroundPink(sheet, iRow + i - 1, firstCol - 1, mess_Exist, 0);
                            wColor = 2;
                        }
                    }
                }

                if (wColor == 2)
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (wColor == 1)
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Validate

        #region KeyPress
        /// <summary>
        /// For key presses on the first sheet, this re-applies the lock on the head-office cell of
        /// the other table_1 blocks and of the other table_4 blocks. The row and column arguments
        /// are not used. Any exception is discarded without logging.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {

                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];

                    // Bang 1 
                    this.removeTruSoChinhTuBangSau(sheet, 0, info, "truSoChinh");
                    // Bang 4 
                    int index = info.Tables.FindIndex(x => x.TableName == "table_4" && x.TableID == "1");
                    if (index >= 0)
                    {
                        this.removeTruSoChinhTuBangSau(sheet, index, info, "truSoChinh");
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion KeyPress

        #region Others Function

        /// <summary>
        /// This opens or closes the header tick rows by period type, passing one-based rows to the
        /// helper. Monthly returns set B_28 to B_33 one way and B_26 and B_35 the other. "D" sets
        /// B_26 to B_33 one way and B_35 the other, and "Q" sets B_26 to B_33 one way and B_35 the
        /// other. Any other period type leaves the header unchanged.
        /// </summary>
        public void lockUnLockHeaderCheck(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Ẩn Header Check k phát sinh
            if (PeriodInfo.KieuKy == "M")
            {

                //ẩn hiện tại tờ khai tháng   2021
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_2[1] + 1, cellHeader_Check_4[1] + 1, false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_1[1] + 1, true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                //hiện tờ khai năm 2021
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, false, false);
            }
            if (PeriodInfo.KieuKy == "Q")
            {
                //ẩn hiện tại tờ khai tháng   2021
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, true, true);
            }
        }

        /// <summary>
        /// This sets the open or closed state of the columns in tables 1–7 from the header ticks
        /// and the period type. Table_4 uses three columns, table_5 and table_6 use nine, and
        /// table_7 uses those nine plus AX. Tables 1–3 use the list from getColsLockMucA. The three
        /// boolean flags are passed as given to the grid helpers.
        /// </summary>
        public void lockUnLockA_TK(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            bool isCheckMucA = Convert.ToBoolean(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value);
            bool isCheck2 = Convert.ToBoolean(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value);
            bool isCheck3 = Convert.ToBoolean(sView.Cells[cellHeader_Check_3[1], cellHeader_Check_3[0]].Value);
            bool isCheck4 = Convert.ToBoolean(sView.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);
            bool isCheck5 = Convert.ToBoolean(sView.Cells[cellHeader_Check_5[1], cellHeader_Check_5[0]].Value);

            // These are static cells for the location name and address of the two section A
            // blocks. Their template row indexes bound the ranges passed to
            // lockUnlockMultiCellsStatic.
            HTKKCMCCellInfo cellDDKD_TK = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            HTKKCMCCellInfo cellDiaChiDDKD_TK = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/diaChi");
            HTKKCMCCellInfo cellDDKD_TK2 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            HTKKCMCCellInfo cellDiaChiDDKD_TK2 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/diaChi");

            List<int> requiredLockCols1 = new List<int>();
            requiredLockCols1.Add(HTKKFile.ColumnLettersToIndex("C"));
            requiredLockCols1.Add(HTKKFile.ColumnLettersToIndex("L"));
            requiredLockCols1.Add(HTKKFile.ColumnLettersToIndex("Q"));

            List<int> requiredLockCols2 = new List<int>();
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("C"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("I"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("L"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("Q"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("U"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("AD"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("AH"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("AP"));
            requiredLockCols2.Add(HTKKFile.ColumnLettersToIndex("AT"));
            // tempList2 is a separate copy of the nine-column list and is used for table_6.
            // requiredLockCols3 is another copy with AX appended for table_7, so the list for
            // table_5 is not changed.
            List<int> tempList2 = new List<int>(requiredLockCols2);

            List<int> requiredLockCols3 = new List<int>(requiredLockCols2);
            requiredLockCols3.Add(HTKKFile.ColumnLettersToIndex("AX"));
            // Only "M", "Q" and "D" are handled. A "Y" or other period type changes no column
            // states here.
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                // Ticks B_28 and B_30 decide which of tables 1–3 are opened or closed. B_33
                // decides the same for tables 4–7.
                if (isCheck2 && isCheck3)
                {
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                        if (mainTable.TableName == "table_1")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, true, true, true);
                    }
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                        if (mainTable.TableName == "table_2")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, false, false, true);
                    }
                    // These are row indexes from the cell templates, which are one-based like the
                    // other rows passed to this helper.
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellDDKD_TK2.CellTemplate.RowIndex, cellDiaChiDDKD_TK2.CellTemplate.RowIndex, true, true);
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                        if (mainTable.TableName == "table_3")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, true, true, true);
                    }
                }
                if (isCheck2 && !isCheck3)
                {
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                        if (mainTable.TableName == "table_1")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, false, false, true);
                    }
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                        if (mainTable.TableName == "table_2")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, false, false, true);
                    }
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellDDKD_TK2.CellTemplate.RowIndex, cellDiaChiDDKD_TK2.CellTemplate.RowIndex, true, true);
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                        if (mainTable.TableName == "table_3")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, true, true, true);
                    }
                }

                // A ticked B_33 applies the false flags to tables 4–7, and an unticked one applies
                // the true flags. This does not depend on the section A ticks.
                if (isCheck4)
                {
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        if (mainTable.TableName == "table_4")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols1, false, false, true);

                        if (mainTable.TableName == "table_5")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols2, false, false, true);

                        if (mainTable.TableName == "table_6")
                        {
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, tempList2, false, false, true);
                            //doi thanh lock = enable = true; unlock = disable = false
                        }

                        if (mainTable.TableName == "table_7")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols3, false, false, true);
                    }

                }
                else
                {
                    foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                    {
                        if (mainTable.TableName == "table_4")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols1, true, true, true);

                        if (mainTable.TableName == "table_5")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols2, true, true, true);

                        if (mainTable.TableName == "table_6")
                        {
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, tempList2, true, true, true);
                            //doi thanh lock = disable = false; unlock = enable = true
                        }


                        if (mainTable.TableName == "table_7")
                            GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols3, true, true, true);
                    }
                }
            }
            // For "D", tables 1 and 2, their block header and tables 4–7 get the true flags. The
            // second block's header rows and table_3 get the false flags, mirroring
            // ThayDoiTieuMucA, which fills sub-item codes only in table_3 for "D".
            if (PeriodInfo.KieuKy == "D")
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellDDKD_TK.CellTemplate.RowIndex, cellDiaChiDDKD_TK.CellTemplate.RowIndex, true, true);
                foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                {
                    List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                    if (mainTable.TableName == "table_1" || mainTable.TableName == "table_2")
                        GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, true, true, true);
                }
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellDDKD_TK2.CellTemplate.RowIndex, cellDiaChiDDKD_TK2.CellTemplate.RowIndex, false, false);
                foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                {
                    List<int> requiredLockCols4 = this.getColsLockMucA(mainTable);
                    if (mainTable.TableName == "table_3")
                        GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols4, false, false, true);
                }
                foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
                {

                    if (mainTable.TableName == "table_4")
                        GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols1, true, true, true);

                    if (mainTable.TableName == "table_5")
                        GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols2, true, true, true);

                    if (mainTable.TableName == "table_6")
                    {
                        GeneralFunctions.LockUnLockColsInTable(sView, mainTable, tempList2, true, true, true);
                        //doi thanh lock = enable = true; unlock = disable = false
                    }

                    if (mainTable.TableName == "table_7")
                        GeneralFunctions.LockUnLockColsInTable(sView, mainTable, requiredLockCols3, true, true, true);
                }
            }
        }

        /// <summary>
        /// This returns a new list on each call, so callers may change it without affecting other
        /// tables.
        /// </summary>
        public List<int> getColsLockMucA(HTKKCMCTableInfo table)
        {
            List<int> requiredLockCols4 = new List<int>();
            requiredLockCols4.Add(HTKKFile.ColumnLettersToIndex("C"));
            requiredLockCols4.Add(HTKKFile.ColumnLettersToIndex("L"));
            requiredLockCols4.Add(HTKKFile.ColumnLettersToIndex("O"));
            requiredLockCols4.Add(HTKKFile.ColumnLettersToIndex("Q"));
            requiredLockCols4.Add(HTKKFile.ColumnLettersToIndex("U"));
            // Only table_1 also includes column Z in its list of columns.
            if (table.TableName == "table_1")
                requiredLockCols4.Add(HTKKFile.ColumnLettersToIndex("Z"));
            return requiredLockCols4;
        }

        /// <summary>
        /// This applies the lock to the header cell at pathTruSoChinh in every other table that
        /// shares the given table's name. The cell's template supplies one-based row and column
        /// indexes. Tables whose header lacks that path are skipped.
        /// </summary>
        public void removeTruSoChinhTuBangSau(FarPoint.Win.Spread.SheetView sView, int tableIndex, HTKKCMCSheetInfo sInfo, string pathTruSoChinh)
        {
            string tableName = sInfo.Tables[tableIndex].TableName;
            for (int idx = 0; idx < sInfo.Tables.Count; idx++)
            {
                // This acts on the other copies of the same table, meaning every table_1 block
                // except the one given.
                if (idx != tableIndex && tableName == sInfo.Tables[idx].TableName)
                {
                    HTKKCMCCellInfo cellinfoch = sInfo.Tables[idx].Header.StaticCells.Find(x => x.Path == pathTruSoChinh);
                    if (cellinfoch != null)
                    {
                        GeneralFunctions.LockUnLockCol(sView, cellinfoch.CellTemplate.RowIndex, cellinfoch.CellTemplate.ColIndex, true, true);
                    }
                }
            }

        }

        /// <summary>
        /// This sums columns L, O, Q, S, U, Z and AE over every row of every table_1 to table_3
        /// copy into the seven section A total cells. For example, rows with L = 100 and L = 250
        /// across two tables give tongCT11 = 350.
        /// </summary>
        public void tinhSumCt18_19_20_tk(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            double ghiChu11 = 0;
            double ghiChu12 = 0;
            double ghiChu13 = 0;
            double ghiChu14 = 0;
            double ghiChu15 = 0;
            double ghiChu16 = 0;
            double ghiChu17 = 0;
            int idx = 0;
            for (; idx < sInfo.Tables.Count; idx++)
            {
                if (sInfo.Tables[idx].TableName == "table_1"
                    || sInfo.Tables[idx].TableName == "table_2"
                    || sInfo.Tables[idx].TableName == "table_3"
                    )
                {
                    int cot11 = HTKKFile.ColumnLettersToIndex("C");
                    int cot12 = HTKKFile.ColumnLettersToIndex("L");
                    int cot13 = HTKKFile.ColumnLettersToIndex("O");
                    int cot14 = HTKKFile.ColumnLettersToIndex("Q");
                    int cot15 = HTKKFile.ColumnLettersToIndex("S");
                    int cot16 = HTKKFile.ColumnLettersToIndex("U");
                    int cot17 = HTKKFile.ColumnLettersToIndex("Z");
                    int cot18 = HTKKFile.ColumnLettersToIndex("AE");
                    int iRow = sInfo.Tables[idx].Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < sInfo.Tables[idx].RowsValues.Count; i++)
                    {
                        HTKKFile.RemoveValidate(sView, iRow + i - 1, HTKKFile.ColumnLettersToIndex("U"), false);
                        // Empty cells convert to 0, so blank rows add nothing to the totals.
                        double va1 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot12 - 1].Value);
                        double va2 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot13 - 1].Value);
                        double va3 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot14 - 1].Value);
                        double va4 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot15 - 1].Value);
                        double va5 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot16 - 1].Value);
                        double va6 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot17 - 1].Value);
                        double va7 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot18 - 1].Value);
                        ghiChu11 = ghiChu11 + va1;
                        ghiChu12 = ghiChu12 + va2;
                        ghiChu13 = ghiChu13 + va3;
                        ghiChu14 = ghiChu14 + va4;
                        ghiChu15 = ghiChu15 + va5;
                        ghiChu16 = ghiChu16 + va6;
                        ghiChu17 = ghiChu17 + va7;
                    }
                }
            }

            // The seven cells are located by full XML path in the sheet's static cells. tongCT11
            // gets the sum of column L, and so on in column order through tongCT17, which gets the
            // sum of column AE.
            HTKKCMCCellInfo cell11 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT11");
            HTKKCMCCellInfo cell12 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT12");
            HTKKCMCCellInfo cell13 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT13");
            HTKKCMCCellInfo cell14 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT14");
            HTKKCMCCellInfo cell15 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT15");
            HTKKCMCCellInfo cell16 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT16");
            HTKKCMCCellInfo cell17 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT17");
            HTKKCMCCellInfo cell18 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT20/soThueGTGT_ct14");
            HTKKCMCCellInfo cell19 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT20/soThueTNCN_ct17");

            // Tong dong muc A
            sView.Cells[cell11.CellTemplate.RowIndex - 1, cell11.CellTemplate.ColIndex - 1].Value = ghiChu11;
            sView.Cells[cell12.CellTemplate.RowIndex - 1, cell12.CellTemplate.ColIndex - 1].Value = ghiChu12;
            sView.Cells[cell13.CellTemplate.RowIndex - 1, cell13.CellTemplate.ColIndex - 1].Value = ghiChu13;
            sView.Cells[cell14.CellTemplate.RowIndex - 1, cell14.CellTemplate.ColIndex - 1].Value = ghiChu14;
            sView.Cells[cell15.CellTemplate.RowIndex - 1, cell15.CellTemplate.ColIndex - 1].Value = ghiChu15;
            sView.Cells[cell16.CellTemplate.RowIndex - 1, cell16.CellTemplate.ColIndex - 1].Value = ghiChu16;
            sView.Cells[cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1].Value = ghiChu17;

            // The totals of columns Q and Z are also written to the "tax still due" cells.
            sView.Cells[cell18.CellTemplate.RowIndex - 1, cell18.CellTemplate.ColIndex - 1].Value = ghiChu14;
            sView.Cells[cell19.CellTemplate.RowIndex - 1, cell19.CellTemplate.ColIndex - 1].Value = ghiChu17;
        }

        #region Cac ham lay va mapping danh muc
        /// <summary>
        /// This loads the special-consumption-tax catalogue from one XML file of Cell elements,
        /// whose Value attributes split on "###". It returns code to display text and keeps display
        /// text to fields in dicDMThueDB. A missing file returns null and leaves the cache empty.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string file = pathFile;
                // Once filled, the catalogue is cached for the object's lifetime, and the file is
                // not read again.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicDMDB = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMDBtmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                if (!File.Exists(file))
                    return null;
                doc.Load(file);
                // A row needs at least five fields. Field 1 is the code, field 2 the name and
                // field 4 the rate. For example, name "X" with rate "10" gives the text "X (10%)".
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arrText = Regex.Split(value, "###");
                    if (arrText.Length > 4)
                    {
                        string key = arrText[1];
                        // The display text is "name (rate%)", and it is the key of dicDMThueDB.
                        // Cell C in table_4 must hold exactly this text, trimmed, or the lookup in
                        // CellChange_0 finds no entry.
                        string tmp = arrText[2].Trim() + " (" + arrText[4].Trim() + "%)";//Tên  //thay doi hien thi tên (thue suat)
                        // The first row wins for a repeated code or display text. Later duplicates
                        // are dropped silently.
                        if (!dicDMDBtmp.ContainsKey(key))
                            dicDMDBtmp.Add(key, tmp);
                        if (!dicDMDB.ContainsKey(tmp))
                            dicDMDB.Add(tmp, arrText);
                    }
                }
                // Both maps are replaced together only after the whole file has been read. An
                // exception part way through leaves the previous maps in place.
                dicDMThueDB = dicDMDB;
                dicDMThueDBTmp = dicDMDBtmp;
                return dicDMDBtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //Cat thue tieu thu dac biet
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                #region Cat thue tieu thu dac biet
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                CatalogItem items;
                Dictionary<string, string[]> dicDMKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKstmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                // Null or empty input returns null without touching the cache.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew)//đã sửa: ktra cấu trúc mới
                    {
                        #region Cấu trúc mới JSON
                        //Kiem tra duong dan file ton tai
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        //Load du lieu file Danh muc
                        string data = string.Empty;
                        // The config is read from pathSaveDataFile when that file exists,
                        // otherwise from pathSaveInt. The item data always comes from pathDataDm.
                        string uri = pathDm.pathSaveDataFile;
                        if (!File.Exists(uri))
                            uri = pathDm.pathSaveInt;
                        data = File.ReadAllText(uri);
                        var dmOption = serializer.Deserialize<dmconfig>(data);
                        data = File.ReadAllText(pathDm.pathDataDm);
                        var dm = serializer.Deserialize<danhmuc>(data);
                        if (dm != null && dm.items.Count > 0 && dmOption != null && dmOption.dmcfs.Count > 0)
                        {
                            List<CatalogItem> list = dm.items;
                            CatalogConfigEntry dmCau = null;
                            // The first config entry whose type equals the catalogue's type is
                            // used.
                            foreach (CatalogConfigEntry item in dmOption.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dm.type))
                                {
                                    dmCau = item;
                                    break;
                                }
                            }
                            // Returning here abandons the sources not yet read and leaves both
                            // fields as they were.
                            if (dmCau == null || dmCau.cells == null || dmCau.cells.Count == 0)
                                return null;
                            for (int i = 0; i < list.Count; i++)
                            {
                                items = list[i];
                                string[] valueNews;
                                // With no active list, an item is taken when its check flag parses
                                // as true. Otherwise it must appear in the list as "~id~", tildes
                                // included.
                                if (HTKKFormater.isNullString(dmCau.active))
                                {
                                    if (!HTKKFormater.isNullString(items.check) && Convert.ToBoolean(items.check))
                                    {
                                        // The seven-field array keeps the code at 1, the name at
                                        // 2, the unit at 3 and the rate at 4. These are the same
                                        // positions CellChange_0 reads for table_4.
                                        valueNews = new string[]
                                        {
                                            items.id,
                                            items.ma,
                                            items.ten,
                                            items.dvt,
                                            items.thuesuat,
                                            "0",
                                            "1"
                                        };
                                        string key = valueNews[1];
                                        string value = valueNews[2];
                                        if (!string.IsNullOrEmpty(items.thuesuat))
                                        {
                                            value = value + " (" + items.thuesuat + " %)";
                                        }
                                        // Before the item itself is added, both maps and the
                                        // item's parent code are passed to GetParentDanhMuc along
                                        // with all the catalogue items.
                                        GeneralFunctions.GetParentDanhMuc(ref dicDMKstmp, ref dicDMKS, items.macha, dm.items);
                                        if (!dicDMKstmp.ContainsKey(key)) dicDMKstmp.Add(key, value);
                                        if (!dicDMKS.ContainsKey(value)) dicDMKS.Add(value, valueNews);
                                    }
                                }
                                else
                                {
                                    // Unlike the branch above, the check flag here must be exactly
                                    // the text "true". Other casings are rejected, where
                                    // Convert.ToBoolean would accept them.
                                    if (dmCau.active.IndexOf("~" + items.id + "~") > -1)
                                    {
                                        if ("true".Equals(items.check))
                                        {
                                            valueNews = new string[]
                                            {
                                                items.id,
                                                items.ma,
                                                items.ten,
                                                items.dvt,
                                                items.thuesuat,
                                                "0",
                                                "1"
                                            };
                                            string key = valueNews[1];
                                            string value = valueNews[2];
                                            if (!string.IsNullOrEmpty(items.thuesuat))
                                            {
                                                value = value + " (" + items.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMKstmp, ref dicDMKS, items.macha, dm.items);
                                            if (!dicDMKstmp.ContainsKey(key)) dicDMKstmp.Add(key, value);
                                            if (!dicDMKS.ContainsKey(value)) dicDMKS.Add(value, valueNews);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Cấu trúc cũ
                        //dmNew=false; dinh dang cu CSV
                        string fileName = pathDm.pathSaveDataFileOld;
                        // The old-format file falls back from pathSaveDataFileOld to
                        // pathSaveIntOld in the same way as the JSON config.
                        if (!File.Exists(fileName)) fileName = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fileName);
                        XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arrText = Regex.Split(value, "###");
                            if (arrText.Length > 2)
                            {
                                // Only rows whose last field is "1" are kept. A row without a
                                // fifth field gets a name with no rate suffix.
                                if (arrText[arrText.Length - 1] == "1")//chi lay nhung muc co check bang 1
                                {
                                    string key = arrText[1];
                                    string ten = arrText[2].Trim();
                                    string thueSuat = arrText.Length > 4 ? arrText[4].Trim() : "";
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        ten = ten + " (" + thueSuat + " %)";
                                    }
                                    if (!dicDMKstmp.ContainsKey(key)) dicDMKstmp.Add(key, ten);
                                    if (!dicDMKS.ContainsKey(ten)) dicDMKS.Add(ten, arrText);
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion 
                dicDMThueDB = dicDMKS;
                dicDMThueDBTmp = dicDMKstmp;
                return dicDMKstmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        
        /// <summary>
        /// This reads Item elements and their lowercase "value" attribute into a map with keys "1",
        /// "2" and so on. If loading fails, the cache stays empty, so the next call tries the file
        /// again.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicDMDV = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                // Units get sequential keys "1", "2", … in document order.
                int key = 0;
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["value"].Value;
                    key++;
                    dicDMDV.Add(key.ToString(), value);
                }
                dicDMDonVi = dicDMDV;
                return dicDMDV;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// This reads the same layout as GetDMDonVi into the same field, so the two are
        /// interchangeable once either has loaded.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // This shares dicDMDonVi with GetDMDonVi, so whichever loads first serves both.
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicDMDV = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                int key = 0;
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["value"].Value;
                    key++;
                    dicDMDV.Add(key.ToString(), value);
                }
                dicDMDonVi = dicDMDV;
                return dicDMDV;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //Khoang san 27/06/2014
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                // These locals shadow the fields, which is why the assignment below uses this. A
                // repeated key or name makes Add throw, and the method then returns null without
                // updating the cache.
                Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSantmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arrText = Regex.Split(value, "###");
                    // Fields are read without a length check. A value with fewer than three "###"
                    // fields raises an index error, which makes the method return null.
                    string key = arrText[1];
                    string tmp = arrText[2];
                    dicDMKhoangSantmp.Add(key, tmp);
                    dicDMKhoangSan.Add(tmp, arrText);
                }
                this.dicDMKhoangSan = dicDMKhoangSan;
                dicDMKhoangSanTmp = dicDMKhoangSantmp;
                return dicDMKhoangSantmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //Khoáng sản cũ 
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _isDmMoi = true;
                // The flag is set before the cache check, so it is true after any call, cached or
                // not.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                // _dmKSData is reset only when the cache is empty. A cached call leaves the
                // earlier list in place.
                _dmKSData = new List<CatalogItem>();
                List<CatalogItem> inputItems = new List<CatalogItem>();

                Dictionary<string, string[]> dicDMKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKstmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                CatalogItem items;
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
                        #region config Don gia tinh
                        // Each unit-price config path of the source is added to pathDonGiaTinh
                        // unless an equal path is already there.
                        if (pathDm.pathDonGiaTinh != null && pathDm.pathDonGiaTinh.Count > 0)//[CAU_HINH_DON_GIA_TINH]
                        {
                            foreach (string path2 in pathDm.pathDonGiaTinh)
                            {
                                Predicate<string> predicate = null;
                                string p = path2;
                                List<string> list = pathDonGiaTinh;
                                if (predicate == null)
                                    predicate = (string o) => o.Equals(p);
                                string path = list.Find(predicate);
                                if (HTKKFormater.isNullString(path))
                                    pathDonGiaTinh.Add(p);
                            }
                        }
                        #endregion
                        #region Cấu trúc mới JSON
                        //Kiem tra duong dan file ton tai
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        //Load du lieu file Danh muc
                        string data = string.Empty;
                        string uri = pathDm.pathSaveDataFile;
                        if (!File.Exists(uri))
                            uri = pathDm.pathSaveInt;
                        data = File.ReadAllText(uri);
                        var dmOption = serializer.Deserialize<dmconfig>(data);
                        data = File.ReadAllText(pathDm.pathDataDm);
                        var dm = serializer.Deserialize<danhmuc>(data);
                        if (dm != null && dm.items.Count > 0 && dmOption != null && dmOption.dmcfs.Count > 0)
                        {
                            List<CatalogItem> list = dm.items;
                            CatalogConfigEntry dmCau = null;
                            foreach (CatalogConfigEntry item in dmOption.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dm.type))
                                {
                                    dmCau = item;
                                    break;
                                }
                            }
                            // A catalogue type with no matching config, or a config with no cells,
                            // abandons the whole load and returns null, not just this path.
                            if (dmCau == null || dmCau.cells == null || dmCau.cells.Count == 0)
                                return null;
                            for (int i = 0; i < list.Count; i++)
                            {
                                items = list[i];
                                // Unlike the special-consumption-tax loader, the check flag is not
                                // consulted here. With no active list every item is taken, and
                                // otherwise only the listed ids are.
                                if (HTKKFormater.isNullString(dmCau.active))
                                {
                                    inputItems.Add(items);
                                }
                                else
                                {
                                    if (dmCau.active.IndexOf("~" + items.id + "~") > -1)
                                    {
                                        inputItems.Add(items);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Cấu trúc cũ
                        //dmNew=false; dinh dang cu CSV
                        string fileName = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(fileName)) fileName = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fileName);
                        XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arrText = Regex.Split(value, "###");
                            // In the old format the last "###" field is the check flag, and only
                            // rows equal to "1" are kept.
                            if (arrText[arrText.Length - 1] == "1")//chi lay nhung muc co check bang 1
                            {
                                items = new CatalogItem();
                                items.id = arrText[0];
                                items.ma = arrText[1];
                                items.ten = arrText[2];
                                items.dvt = arrText[3];
                                // A checked row with fewer than five fields raises an index error
                                // here, and the catch turns the whole load into a null result.
                                items.thuesuat = arrText[4];
                                //!-- BEGIN: Do 2019Q4, 2019Y, cac chi tieu tu [05] -> [09] khong ap dung ca nam --!
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    // For the 2019 year return ("Y"), every checked item from the
                                    // old-format catalogue is skipped.
                                    continue;
                                }
                                //!-- END: Do 2019Q4, 2019Y, cac chi tieu tu [05] -> [09] khong ap dung ca nam --!
                                inputItems.Add(items);
                            }
                        }
                        #endregion
                    }
                }

                // Xử lí tách các tiêu mục có giá khác nhau theo từng id
                if (inputItems != null && inputItems.Count > 0)
                {
                    // Lấy thông tin từ bộ danh mục đơn giá tính thuế
                    List<CatalogItem> dmDonGia = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);

                    // A deep copy is made so that removing and inserting in temps leaves
                    // inputItems intact while it is being enumerated.
                    List<CatalogItem> itemsCopy, temps = HTKKSerializer.Serializer.DeepCopy(inputItems);
                    // Tách bản ghi có chưa trong đơn giá tính theo giới từ bộ danh mục TNKS
                    foreach (CatalogItem iT in inputItems)
                    {
                        // A resource whose ma appears in the unit-price catalogue is split into
                        // one copy per price row. Each copy carries that row's cqtgia and is
                        // flagged isCqt.
                        List<CatalogItem> listItemDm = dmDonGia.FindAll(priceItem => priceItem.ma.Equals(iT.ma));
                        if (listItemDm != null && listItemDm.Count > 0)
                        {
                            CatalogItem temp = temps.Find(tempItem => tempItem.id == iT.id);
                            // The position is taken before any removal, so the copies are inserted
                            // where the original item stood.
                            int indx = temps.FindIndex(tempItem => tempItem.id == iT.id);
                            if(temp != null)
                            {
                                // For monthly returns the original is removed before the copies
                                // are inserted, so the copies take its place. Otherwise it stays
                                // after them.
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    temps.Remove(temp);
                                }
                            }

                            // For example, if the item stands at position 2 and has two price
                            // rows, a monthly return ends with copies at 2 and 3 and no original.
                            // Other period types have copies at 2 and 3 and the original moved to
                            // 4.
                            for (int i = 0; i < listItemDm.Count; i++)
                            {
                                CatalogItem tempCopy = HTKKSerializer.Serializer.DeepCopy(iT);
                                tempCopy.cqtgia = listItemDm[i].cqtgia;
                                tempCopy.isCqt = true;
                                temps.Insert(indx + i, tempCopy);
                            }
                            if (PeriodInfo.KieuKy == "M")
                                temps.Remove(temp);
                        }
                    }
                    // The split list becomes the input for the duplicate-name pass, as a fresh
                    // deep copy.
                    inputItems = HTKKSerializer.Serializer.DeepCopy(temps);

                    // Tách bản ghi có tên trùng nhau 
                    itemsCopy = new List<CatalogItem>();
                    foreach (CatalogItem let in inputItems)
                    {
                        CatalogItem itemResult = HTKKSerializer.Serializer.DeepCopy(let);
                        string itemName = itemResult.ten;
                        // Items sharing a display name go through getTaiNguyenForCombobox. When
                        // that returns null, only the first item of the group (by id) is kept, as
                        // a plain copy.
                        List<CatalogItem> listItemTrung = inputItems.FindAll(other => other.ten.Equals(itemName));
                        if (listItemTrung != null && listItemTrung.Count > 1)
                        {
                            itemResult = GeneralFunctions.getTaiNguyenForCombobox(itemResult, listItemTrung);

                            // When getTaiNguyenForCombobox gives a result, that result is used for
                            // each item in the group. When it gives null, only the group's first
                            // item is kept, so the others drop out.
                            if (itemResult == null && let.id == listItemTrung[0].id)
                            {
                                itemsCopy.Add(HTKKSerializer.Serializer.DeepCopy(let));
                            }

                        }
                        if (itemResult != null)
                        {
                            #region Gán tên tài nguyên có thêm khoảng cách 4 ký tự cho cấp 2
                            if (!HTKKFormater.isNullString(itemResult.level))
                            {
                                if (HTKKFormater.IsNumber(itemResult.level))
                                {
                                    // The display name is prefixed by a number of spaces taken
                                    // from the numeric level. For example, level 2 gives two
                                    // addSpace units before the name.
                                    itemResult.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(itemResult.level, 0)) + itemResult.ten;
                                }
                            }
                            #endregion
                            itemsCopy.Add(itemResult);
                        }
                    }
                    // Gan cho tai nguyen hien thi
                    for (int i = 0; i < itemsCopy.Count; i++)
                    {

                        CatalogItem lItem = HTKKSerializer.Serializer.DeepCopy(itemsCopy[i]);
                        List<string> valueItem = new List<string>();
                        string id;
                        string[] valueNews;
                        string key;
                        string value;
                        // Gan cac cac tieu chi
                        valueItem.Add(lItem.id + "_");
                        valueItem.Add(lItem.ma + "_");
                        valueItem.Add(lItem.thuesuat + "_");
                        valueItem.Add(lItem.giatoithieu + "_");
                        valueItem.Add(lItem.cqtgia);
                        // The catalogue id is a composite "id_ma_thuesuat_giatoithieu_cqtgia". For
                        // example, id 12, ma A1, rate 5, minimum 100 and price 2000 give
                        // "12_A1_5_100_2000". Items that differ only by price therefore get
                        // distinct keys.
                        id = string.Concat(valueItem);
                        valueItem = new List<string>();
                        // Gan tiêu chí hiển thị
                        valueItem.Add(id);
                        valueItem.Add(lItem.ma);
                        valueItem.Add(lItem.ten);
                        valueItem.Add(lItem.dvt);
                        valueItem.Add(lItem.thuesuat);
                        valueItem.Add("0");
                        valueItem.Add("1");
                        valueItem.Add(lItem.matieumuc);
                        valueItem.Add(lItem.giatoithieu);
                        valueItem.Add(lItem.giatoida);
                        valueNews = valueItem.ToArray();
                        // The stored item's id is replaced by the composite, so getDonGia can
                        // match it against the keys of dicDMKhoangSan.
                        lItem.id = id;
                        // A composite id already added is skipped, so a repeated item never makes
                        // Add throw.
                        if (dicDMKS.ContainsKey(id)) continue;
                        // The name now carries the level indent as leading spaces. CellChange_0
                        // trims field 2 before comparing it with cell C.
                        key = valueNews[2];
                        value = valueNews[2];
                        dicDMKstmp.Add(id, value);
                        dicDMKS.Add(id, valueNews);
                        _dmKSData.Add(lItem);
                    }
                }
                dicDMKhoangSan = dicDMKS;
                dicDMKhoangSanTmp = dicDMKstmp;
                
                return dicDMKstmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// This returns the list field itself, not a copy. It is empty until GetDMKhoangSanNew has
        /// run without hitting its cache.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }


        //Thue bao ve moi truong
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                // This shares the mineral cache with GetDMKhoangSan. Whichever runs first fills
                // dicDMKhoangSan, and the other then returns that cached result.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSantmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arrText = Regex.Split(value, "###");
                    string key = arrText[1];
                    string tmp = arrText[2];
                    dicDMKhoangSantmp.Add(key, tmp);
                    dicDMKhoangSan.Add(tmp, arrText);
                }
                this.dicDMKhoangSan = dicDMKhoangSan;
                dicDMKhoangSanTmp = dicDMKhoangSantmp;
                return dicDMKhoangSantmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //Khoáng sản cũ 
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                _isDmMoi = true;
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;
                _dmBVMTData = new List<CatalogItem>();
                CatalogItem items;
                List<CatalogItem> inputItems = new List<CatalogItem>();

                Dictionary<string, string[]> dicDMKS = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKstmp = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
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
                        #region Cấu trúc mới JSON
                        //Kiem tra duong dan file ton tai
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        //Load du lieu file Danh muc
                        string data = string.Empty;
                        string uri = pathDm.pathSaveDataFile;
                        if (!File.Exists(uri))
                            uri = pathDm.pathSaveInt;
                        data = File.ReadAllText(uri);
                        var dmOption = serializer.Deserialize<dmconfig>(data);
                        data = File.ReadAllText(pathDm.pathDataDm);
                        var dm = serializer.Deserialize<danhmuc>(data);
                        if (dm != null && dm.items.Count > 0 && dmOption != null && dmOption.dmcfs.Count > 0)
                        {
                            List<CatalogItem> list = dm.items;
                            CatalogConfigEntry dmCau = null;
                            foreach (CatalogConfigEntry item in dmOption.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dm.type))
                                {
                                    dmCau = item;
                                    break;
                                }
                            }
                            if (dmCau == null || dmCau.cells == null || dmCau.cells.Count == 0)
                                return null;
                            for (int i = 0; i < list.Count; i++)
                            {
                                items = list[i];
                                // With no active list, an item is taken only when its check flag
                                // parses as true. With an active list the flag is not consulted,
                                // which reverses the rule used by GetDMKhoangSanNew.
                                if (HTKKFormater.isNullString(dmCau.active))
                                {
                                    if (!HTKKFormater.isNullString(items.check) && Convert.ToBoolean(items.check))
                                    {
                                        inputItems.Add(items);
                                    }
                                }
                                else
                                {
                                    if (dmCau.active.IndexOf("~" + items.id + "~") > -1)
                                    {
                                        inputItems.Add(items);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Cấu trúc cũ
                        //dmNew=false; dinh dang cu CSV
                        string fileName = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(fileName)) fileName = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fileName);
                        XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arrText = Regex.Split(value, "###");
                            if (arrText[arrText.Length - 1] == "1")//chi lay nhung muc co check bang 1
                            {
                                items = new CatalogItem();
                                items.id = arrText[0];
                                items.ma = arrText[1];
                                items.ten = arrText[2];
                                items.dvt = arrText[3];
                                items.thuesuat = arrText[4];
                                //!-- BEGIN: Do 2019Q4, 2019Y, cac chi tieu tu [05] -> [09] khong ap dung ca nam --!
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                //!-- END: Do 2019Q4, 2019Y, cac chi tieu tu [05] -> [09] khong ap dung ca nam --!    
                                inputItems.Add(items);
                            }
                        }
                        #endregion
                    }
                }

                // Xử lí tách các tiêu mục có giá khác nhau theo từng id
                if (inputItems != null && inputItems.Count > 0)
                {
                    // Gan cho tai nguyen hien thi
                    foreach (CatalogItem let in inputItems)
                    {

                        // lItem is the input list's own item, not a copy, so setting its id below
                        // changes that item in place.
                        CatalogItem lItem = let;
                        List<string> valueItem = new List<string>();
                        string id;
                        string[] valueNews = new string[] { };
                        string key;
                        string value;
                        string comboName = lItem.ten;
                        // Names shared by several items get "( ma )" appended so that the combo
                        // texts stay distinct.
                        List<CatalogItem> listItemTrung = inputItems.FindAll(other => other.ten.Equals(comboName));
                        if (listItemTrung != null && listItemTrung.Count > 1)
                        {
                            // For example, two items named "X" with codes A1 and B2 show as "X( A1
                            // )" and "X( B2 )".
                            comboName = comboName + "( " + lItem.ma + " )";
                        }
                        // Gan cac cac tieu chi
                        valueItem.Add(lItem.id + "_");
                        valueItem.Add(lItem.ma + "_");
                        valueItem.Add(lItem.thuesuat + "_");
                        valueItem.Add(lItem.giatoithieu + "_");
                        valueItem.Add(lItem.cqtgia);
                        id = string.Concat(valueItem);
                        valueItem = new List<string>();
                        // Gan tiêu chí hiển thị
                        valueItem.Add(id);
                        valueItem.Add(lItem.ma);
                        valueItem.Add(comboName);
                        valueItem.Add(lItem.dvt);
                        valueItem.Add(lItem.thuesuat);
                        valueItem.Add("0");
                        valueItem.Add("1");
                        valueItem.Add(lItem.matieumuc);
                        valueItem.Add(lItem.giatoithieu);
                        valueItem.Add(lItem.giatoida);
                        valueNews = valueItem.ToArray();
                        lItem.id = id;
                        // The duplicate check is on the composite id. The display-keyed map keeps
                        // its first entry when two items end with the same text.
                        if (dicDMKstmp.ContainsKey(id))
                        {
                            continue;
                        }
                        key = valueNews[2];
                        value = valueNews[2];
                        if (!dicDMKS.ContainsKey(key))
                        {
                            // dicDMKSBVMT is keyed by the display name, which table_7 in
                            // CellChange_0 looks up by trimmed cell C.
                            dicDMKS.Add(key, valueNews);
                        }
                        dicDMKstmp.Add(id, value);
                        _dmBVMTData.Add(lItem);
                    }
                }
                dicDMKSBVMT = dicDMKS;
                dicDMKSBVMTTmp = dicDMKstmp;
                return dicDMKstmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// This returns the list field itself. It holds the items with composite ids from the last
        /// uncached GetDMKSBVMTNew call.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }

        //Thue BVMT
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string nameFile;
                string myFile = "";
                string date = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";//Gia tri date mac dinh cua bieu thue BVMT. 01/2026
                List<string> listKey = new List<string>();
                string pathDotDinhKy = HTKKConfig.INTERFACE_INI;
                DirectoryInfo dataDir = new DirectoryInfo(pathDotDinhKy);                
                if (dataDir.Exists)
                {
                    FileInfo[] directory = dataDir.GetFiles();
                    if (directory.Length > 0)
                    {
                        foreach (FileInfo dir in directory)
                        {
                            if (dir.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // The suffix is what remains of the file name once the fixed
                                // prefix and ".xml" are removed.
                                listKey.Add(dir.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }
                DateTime todate, tmpDate;
                DateTime lastDate = new DateTime(1900, 1, 1);
                int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                // A month that is empty or unparsable becomes 0. For "M" and "D" periods, building
                // the date then throws, and the catch returns null.
                int month = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The cache check comes after the directory scan, so the folder is read on every
                // call even when the cached catalogue is returned. Once it is filled, a later call
                // with a different period still gets the first period's catalogue.
                if (dicDMThueBVMTTmp.Count > 0)
                    return dicDMThueBVMTTmp;

                nameFile = "";
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    
                    // For "M" and "D" the period end is the last day of the month, so a catalogue
                    // dated the first of that month still applies. For 03/2025, 1 March + 1 month
                    // − 1 day = 31 March.
                    todate = new DateTime(year, month, 1);
                    todate = todate.AddMonths(1);
                    todate = todate.AddDays(-1);
                    // This picks the newest catalogue whose start date is on or before the end of
                    // the period. For March 2025, todate is 31/03/2025, so a file starting
                    // 01/04/2025 is skipped and the latest earlier one wins. If no file qualifies,
                    // nameFile stays empty.
                    for (int i = 0; i < listKey.Count; i++)
                    {
                        // Each key is the file-name suffix read as MMYYYY: the first two
                        // characters are the month and the rest is the year. For example, "072025"
                        // becomes 1 July 2025.
                        tmpDate = new DateTime(ConvertHelpers.ConvertToInt(listKey[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listKey[i].Substring(0, 2), 0), 1);
                        // A catalogue starting after the period end is skipped. A start date
                        // earlier than the best found so far is skipped too, so equal dates let
                        // the later file in the list win.
                        if (DateTime.Compare(todate, tmpDate) < 0)
                        {
                            continue;
                        }
                        if (DateTime.Compare(tmpDate, lastDate) < 0)
                        {
                            continue;
                        }
                        lastDate = tmpDate;
                        nameFile = listKey[i];
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // For "Y" the end is 31 December of the year, so any catalogue starting in
                    // that year qualifies.
                    todate = new DateTime(year, 12, 1);
                    todate = todate.AddMonths(1);
                    todate = todate.AddDays(-1);
                    // Year returns for 2020 are pinned to the "012020" catalogue whatever files
                    // exist.
                    if (PeriodInfo.Nam == "2020")
                    {
                        nameFile = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < listKey.Count; i++)
                        {
                            tmpDate = new DateTime(ConvertHelpers.ConvertToInt(listKey[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listKey[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(todate, tmpDate) < 0)
                            {
                                continue;
                            }
                            if (DateTime.Compare(tmpDate, lastDate) < 0)
                            {
                                continue;
                            }
                            lastDate = tmpDate;
                            nameFile = listKey[i];
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // todate is three months after the date GeneralFunctions.GetNgayDauQuy returns,
                    // minus one day. For a return value of 1 April 2025, that gives 30 June 2025.
                    todate = GeneralFunctions.GetNgayDauQuy(quy, year, 1, 1);
                    todate = todate.AddMonths(3);
                    todate = todate.AddDays(-1);
                    for (int i = 0; i < listKey.Count; i++)
                    {
                        tmpDate = new DateTime(ConvertHelpers.ConvertToInt(listKey[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listKey[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(todate, tmpDate) < 0)
                        {
                            continue;
                        }
                        if (DateTime.Compare(tmpDate, lastDate) < 0)
                        {
                            continue;
                        }
                        lastDate = tmpDate;
                        nameFile = listKey[i];
                    }
                }
                // The path is pathFile, a backslash, the fixed prefix, the chosen suffix and
                // ".xml".
                myFile = @pathFile + "\\Catalogue_DM_thue_BVMT_" + nameFile + ".xml";

                Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueBVMTtmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                if (!File.Exists(myFile))
                    return null;
                doc.Load(myFile);
                // Unlike the mineral files, this one is read from Item elements with a capitalised
                // "Value" attribute.
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodeList)
                {
                    // Item values split on "###". Field 0 is the code key for the returned map,
                    // and field 1 is the display text that cell C must hold, since
                    // CellChange_0 looks up dicDMThueBVMT by that text. A repeated code or
                    // text makes Add throw, and the catch then returns null.
                    string value = node.Attributes["Value"].Value;
                    string[] arrText = Regex.Split(value, "###");
                    string key = arrText[0];
                    string tmp = arrText[1];
                    dicDMThueBVMTtmp.Add(key, tmp);
                    dicDMThueBVMT.Add(arrText[1], arrText);
                }
                this.dicDMThueBVMT = dicDMThueBVMT;
                dicDMThueBVMTTmp = dicDMThueBVMTtmp;
                return dicDMThueBVMTtmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion 

        /// <summary>
        /// This returns the unit price of the _dmKSData item whose id equals ma. An empty ma, an
        /// empty list, no match or a price that is not positive all give 0. For example, a cqtgia
        /// of "2000" gives 2000.0.
        /// </summary>
        public double getDonGia(string ma)
        {
            double s = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // The first item whose composite id equals the key is used.
                    CatalogItem item = _dmKSData.Find(x => x.id == ma);
                    if (item != null)
                    {
                        // Only a positive cqtgia is taken as the unit price. A missing or zero
                        // price leaves 0.
                        if (ConvertHelpers.ToNumber(item.cqtgia, ".") > new decimal(0))
                        {
                            s = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(item.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // The error is logged and then rethrown, so the caller in CellChange_0 logs it
                // again.
                throw ex;
            }
            return s;

        }
        
        /// <summary>
        /// This recomputes the child-row copies for the active cell's table on the first sheet.
        /// When the row is in no table, tableIndex is -1, and SetCacDongCon then acts only when the
        /// row is one of the second block's header rows.
        /// </summary>
        public bool UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The active cell is 0-based, and it is converted to the 1-based row and column that
            // the helpers expect.
            int iRow = winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1;
            int iCol = winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1;
            HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];

            int tableIndex = GeneralFunctions.DetectIndexOfTable(info, iRow);
            this.SetCacDongCon(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], iRow, iCol, tableIndex);
            return true;
        }
        //Phu luc
        public bool UpdateFormula_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            //Update lai thue suat thue tien thuoc PL_01_3
            this.TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// This copies column F into column J on each row of the first table of the fourth sheet,
        /// where J is empty or "0". For example, F = "10" with J empty gives J = "10", while J =
        /// "8" is kept. It returns quietly if that sheet has no info.
        /// </summary>
        public void TinhLaiThueSuatPL01_3(FarPoint.Win.Spread.SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

                HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[3];
                if (sInfoPL == null)
                    return;
                int ThueSuatChungCol = HTKKFile.ColumnLettersToIndex("F");
                int ThueSuatThayDoiCol = HTKKFile.ColumnLettersToIndex("J");
                HTKKCMCTableInfo table = sInfoPL.Tables[0];

                int iRow = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string ThueSuatThayDoi = sViewPL.Cells[iRow + i - 1, ThueSuatThayDoiCol - 1].Text.Trim();
                    // Column J is filled from column F only when it is empty or "0", so a rate the
                    // user changed is kept.
                    if (string.IsNullOrEmpty(ThueSuatThayDoi) || ThueSuatThayDoi == "0")
                    {
                        string ThueSuatchung = sViewPL.Cells[iRow + i - 1, ThueSuatChungCol - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(ThueSuatchung))
                        {
                            sViewPL.Cells[iRow + i - 1, ThueSuatThayDoiCol - 1].Text = ThueSuatchung;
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
        /// After an Excel import this applies the same rate fill-in, so imported rows with a blank
        /// changed rate take the common one.
        /// </summary>
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                this.TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Export XML
        /// <summary>
        /// This adjusts the exported XML node. It fills the old-taxpayer-code data first, and only
        /// for 2026 returns replaces the goods codes found at the ct2_ma path.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                GeneralFunctions.FillDataMstCu(xmlNode);
                // For 2026 returns, the goods codes at this export path are replaced.
                if (PeriodInfo.Nam == "2026")
                {
                    string path = "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTaiNguyen/ThueBVMT/CTietThueBVMT/ct2_ma";
                    GeneralFunctions.ReplaceMaHH(xmlNode, path);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
       

        #endregion
        #region Dong Con Bang
        /// <summary>
        /// This copies header values of the edited block into hidden columns of every row of that
        /// block's table, so each row carries its own location data. table_1 and table_4 read from
        /// their own header cells. table_2 and table_3 read from sheet-level static cells and act
        /// on the first table with that name.
        /// </summary>
        public void SetCacDongCon(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, int tableIndex)
        {

            HTKKCMCCellInfo cellInfoChung2 = null, cellInfoChung3 = null, cellInfoChung4 = null, cellInfoChung5 = null;
            // Common header values of the block (head office, location code, ward name and code)
            // are copied to hidden columns BS, BN, BO and BP on every child row.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_1")
            {



                HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
                // Only table_1 has a head-office value. It goes to column BS, which
                // TinhTongSoThuePhaiNopTNCN_MucA_I_II then reads as each row's flag.
                cellInfoChung2 = table.Header.StaticCells.Find(x => x.Path == "truSoChinh");
                cellInfoChung3 = table.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                cellInfoChung4 = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                cellInfoChung5 = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");
                object truSoChinh = sView.Cells[cellInfoChung2.CellTemplate.RowIndex - 1, cellInfoChung2.CellTemplate.ColIndex - 1].Value;
                object maDiaDiemKD = sView.Cells[cellInfoChung3.CellTemplate.RowIndex - 1, cellInfoChung3.CellTemplate.ColIndex - 1].Value;
                object tenXaPhuong = sView.Cells[cellInfoChung4.CellTemplate.RowIndex - 1, cellInfoChung4.CellTemplate.ColIndex - 1].Value;
                object maXaPhuong = sView.Cells[cellInfoChung5.CellTemplate.RowIndex - 1, cellInfoChung5.CellTemplate.ColIndex - 1].Value;

                GeneralFunctions.SetLaiDongConBangF5(sView, table, truSoChinh, HTKKFile.ColumnLettersToIndex("BS"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiemKD, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXaPhuong, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maXaPhuong, HTKKFile.ColumnLettersToIndex("BP"));
            }
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_2")
            {
                cellInfoChung3 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/ma_diaDiemKD");
                cellInfoChung4 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ten_xaPhuong");
                cellInfoChung5 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ma_xaPhuong");

                // Inside this block the table name test is already true, so the row comparisons
                // add nothing here.
                if ((tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_2") || iRow == cellInfoChung3.CellTemplate.RowIndex || iRow == cellInfoChung4.CellTemplate.RowIndex)
                {
                    HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TableName == "table_2");

                    object maDiaDiemKD = sView.Cells[cellInfoChung3.CellTemplate.RowIndex - 1, cellInfoChung3.CellTemplate.ColIndex - 1].Value;
                    object tenXaPhuong = sView.Cells[cellInfoChung4.CellTemplate.RowIndex - 1, cellInfoChung4.CellTemplate.ColIndex - 1].Value;
                    object maXaPhuong = sView.Cells[cellInfoChung5.CellTemplate.RowIndex - 1, cellInfoChung5.CellTemplate.ColIndex - 1].Value;
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiemKD, HTKKFile.ColumnLettersToIndex("BN"));
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXaPhuong, HTKKFile.ColumnLettersToIndex("BO"));
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, maXaPhuong, HTKKFile.ColumnLettersToIndex("BP"));
                }
            }
            // This part runs whatever tableIndex is, including -1. Editing the location code row
            // or ward name row of the second block also refreshes table_3, even though those rows
            // belong to no table.
            cellInfoChung3 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ma_diaDiemKD");
            cellInfoChung4 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ten_xaPhuong");
            cellInfoChung5 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ma_xaPhuong");

            if ((tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_3") || iRow == cellInfoChung3.CellTemplate.RowIndex || iRow == cellInfoChung4.CellTemplate.RowIndex)
            {
                HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TableName == "table_3");

                object maDiaDiemKD = sView.Cells[cellInfoChung3.CellTemplate.RowIndex - 1, cellInfoChung3.CellTemplate.ColIndex - 1].Value;
                object tenXaPhuong = sView.Cells[cellInfoChung4.CellTemplate.RowIndex - 1, cellInfoChung4.CellTemplate.ColIndex - 1].Value;
                object maXaPhuong = sView.Cells[cellInfoChung5.CellTemplate.RowIndex - 1, cellInfoChung5.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiemKD, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXaPhuong, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maXaPhuong, HTKKFile.ColumnLettersToIndex("BP"));
            }
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_4")
            {
                HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
                cellInfoChung3 = table.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                cellInfoChung4 = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                cellInfoChung5 = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");
                object maDiaDiemKD = sView.Cells[cellInfoChung3.CellTemplate.RowIndex - 1, cellInfoChung3.CellTemplate.ColIndex - 1].Value;
                object tenXaPhuong = sView.Cells[cellInfoChung4.CellTemplate.RowIndex - 1, cellInfoChung4.CellTemplate.ColIndex - 1].Value;
                object maXaPhuong = sView.Cells[cellInfoChung5.CellTemplate.RowIndex - 1, cellInfoChung5.CellTemplate.ColIndex - 1].Value;
                // Table_4 uses columns BO, BP and BQ, shifted one to the right of tables 1–3.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maDiaDiemKD, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, tenXaPhuong, HTKKFile.ColumnLettersToIndex("BP"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, maXaPhuong, HTKKFile.ColumnLettersToIndex("BQ"));
            }
        }
        #endregion
        #region Bang D
        /// <summary>
        /// This collects the distinct table D keys in first-seen order. It reads column BV from
        /// every table except table_8 and the last one, then column BW from tables 1–3.
        /// </summary>
        public List<string> GetAllKeyForTableD(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            List<string> ret = new List<string>();
            int idx = 0;
            // The bound Count − 1 leaves out the last table, which is table D itself.
            for (; idx < sInfo.Tables.Count - 1; idx++)
            {
                HTKKCMCTableInfo cTable = sInfo.Tables[idx];
                // table_8 is excluded only from the column BV pass. It is not one of the tables
                // read in the column BW pass.
                if (cTable.TableName == "table_8")
                    continue;

                int iRow = cTable.Location.DataLocationTemplateRowStart;
                for (int jdx = 0; jdx < cTable.RowsValues.Count; jdx++)
                {
                    string key = sView.Cells[iRow + jdx - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Text;
                    // Each key appears once, in the order first seen. Column BV is read before
                    // column BW, and this order sets the row order in table D.
                    if (string.IsNullOrEmpty(key) || ret.Contains(key))
                        continue;
                    List<string> vectorkey = GeneralFunctions.SplitString2(key, "###");
                    // A key is used only when it has four non-empty "###" parts: tax office,
                    // revenue source, area code and sub-item code. For example, "A###B###C###D".
                    if (vectorkey.Count == 4 && !string.IsNullOrEmpty(vectorkey[0]) && !string.IsNullOrEmpty(vectorkey[1]) && !string.IsNullOrEmpty(vectorkey[2]) && !string.IsNullOrEmpty(vectorkey[3]))
                        ret.Add(key);
                }
            }
            idx = 0;
            for (; idx < sInfo.Tables.Count - 1; idx++)
            {
                HTKKCMCTableInfo cTable = sInfo.Tables[idx];
                if (cTable.TableName == "table_1" || cTable.TableName == "table_2" || cTable.TableName == "table_3")
                {
                    int iRow = cTable.Location.DataLocationTemplateRowStart;
                    for (int jdx = 0; jdx < cTable.RowsValues.Count; jdx++)
                    {
                        string key = sView.Cells[iRow + jdx - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Text;
                        if (string.IsNullOrEmpty(key) || ret.Contains(key))
                            continue;
                        List<string> vectorkey = GeneralFunctions.SplitString2(key, "###");
                        if (vectorkey.Count == 4 && !string.IsNullOrEmpty(vectorkey[0]) && !string.IsNullOrEmpty(vectorkey[1]) && !string.IsNullOrEmpty(vectorkey[2]) && !string.IsNullOrEmpty(vectorkey[3]))
                            ret.Add(key);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// This adds the colSum value of every row of table whose colKey text equals keyCompare
        /// into dicKeysTableD under that key. For example, two matching rows with 300 and 200 add
        /// 500.
        /// </summary>
        public void createKeysTableD(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, string keyCompare, int colKey, int colSum)
        {
            int iRow = table.Location.DataLocationTemplateRowStart;
            for (int jdx = 0; jdx < table.RowsValues.Count; jdx++)
            {
                string key = sView.Cells[iRow + jdx - 1, colKey - 1].Text;
                if (keyCompare.Equals(key))
                {
                    double sumvalue = Convert.ToDouble(sView.Cells[iRow + jdx - 1, colSum - 1].Value);
                    // ContainsKey uses key, which equals keyCompare here, so adding and
                    // accumulating target the same entry.
                    if (!dicKeysTableD.ContainsKey(key))
                        dicKeysTableD.Add(keyCompare, sumvalue);
                    else
                        dicKeysTableD[keyCompare] = dicKeysTableD[keyCompare] + sumvalue;
                }
            }
        }

        /// <summary>
        /// This rebuilds table D, the last table of the first sheet, from dicKeysTableD. It sums
        /// the amounts per key across all tables, resizes table D to one row per key, and fills
        /// each row with the key parts, the sub-item name, the area names, the collecting office
        /// and the due date. Only keys from GetAllKeyForTableD are summed, so a row whose key lacks
        /// four non-empty parts contributes nothing.
        /// </summary>
        public void TongHopBangD(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The map is cleared first because createKeysTableD accumulates into it. Without the
            // clear, every edit would add the totals again.
            dicKeysTableD.Clear();
            // Each listed key came from some row's BV or BW column, and the passes below read
            // those same columns. Every key therefore gets an entry, and a row in table D, even
            // when its sum is 0.
            List<string> listKeys = GetAllKeyForTableD(sView, sInfo);
            #region Tao ra bo table Key
            int idx = 0;
            for (; idx < sInfo.Tables.Count - 1; idx++)
            {
                HTKKCMCTableInfo cTable = sInfo.Tables[idx];
                if (cTable.TableName == "table_8")
                    continue;
                int columnKey = -1, columnSum = -1;
                // The summed column depends on the table: column S for tables 1–3, column AD for
                // table_4, and column BB for the rest. All of them are keyed by column BV.
                if (cTable.TableName == "table_1" || cTable.TableName == "table_2" || cTable.TableName == "table_3")
                {
                    columnKey = HTKKFile.ColumnLettersToIndex("BV");
                    columnSum = HTKKFile.ColumnLettersToIndex("S");
                }
                else if (cTable.TableName == "table_4")
                {
                    columnKey = HTKKFile.ColumnLettersToIndex("BV");
                    columnSum = HTKKFile.ColumnLettersToIndex("AD");
                }
                else
                {
                    columnKey = HTKKFile.ColumnLettersToIndex("BV");
                    columnSum = HTKKFile.ColumnLettersToIndex("BB");
                }
                foreach (string key in listKeys)
                {
                    createKeysTableD(sView, cTable, key, columnKey, columnSum);
                }
            }
            idx = 0;
            for (; idx < sInfo.Tables.Count - 1; idx++)
            {
                HTKKCMCTableInfo cTable = sInfo.Tables[idx];
                int columnKey = -1, columnSum = -1;
                // Tables 1–3 also contribute column BT under the key in their column BW, so one
                // key can gather amounts from both column pairs.
                if (cTable.TableName == "table_1" || cTable.TableName == "table_2" || cTable.TableName == "table_3")
                {
                    columnKey = HTKKFile.ColumnLettersToIndex("BW");
                    columnSum = HTKKFile.ColumnLettersToIndex("BT");
                    foreach (string key in listKeys)
                    {
                        createKeysTableD(sView, cTable, key, columnKey, columnSum);
                    }
                }
            }
            #endregion
            #region Do du lieu tu bo keyTable vao Table
            int indxPlace = sInfo.Tables.Count - 1;
            HTKKCMCTableInfo tableScale = sInfo.Tables[indxPlace];
            int iTemplateRow = tableScale.Location.DataLocationTemplateRowStart;
            // All rows but the template row are removed before table D is rebuilt. Rows are then
            // inserted so that the count equals the number of keys.
            if (tableScale.RowsValues.Count > 1)
                GeneralFunctions.RemoveDataRows(sView, indxPlace, iTemplateRow, tableScale.RowsValues.Count - 1, sInfo);
            // setDefaultAllTable is applied to table D after the extra rows are removed and before
            // new rows are inserted.
            GeneralFunctions.setDefaultAllTable(sView, tableScale);
            int k = 0;
            foreach (KeyValuePair<string, double> item in dicKeysTableD)
            {
                // The first key uses the template row, and each further key inserts one row after
                // the previous one. For example, three keys cause two inserts, giving the template
                // row and the two rows below it.
                if (k > 0)
                    GeneralFunctions.InsertTableRow(sView, iTemplateRow + k - 1, -1, iTemplateRow + k - 1, -1, -1, sInfo, indxPlace);
                k++;
            }
            // The first day of the period is used to look up the sub-item name, so the name
            // follows the catalogue in force for that period.
            DateTime dayFirst = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
            int jIdx = 0;
            foreach (KeyValuePair<string, double> item in dicKeysTableD)
            {
                // The key parts are, in order, the managing tax office, the revenue source, the
                // area code and the sub-item code.
                List<string> vectorkey = GeneralFunctions.SplitString2(item.Key, "###");
                string maCQTquanLy = vectorkey[0];
                string maNguonThu = vectorkey[1];
                string maDBHC = vectorkey[2];
                string maThueTieuMuc = vectorkey[3];
                double doubleSum = item.Value;

                string tenTieuMuc = GeneralFunctions.GetTenTmByMaTm(maThueTieuMuc, dayFirst);
                // The area catalogue value is split on "###", and only three-part values give
                // province and district. Otherwise both stay empty, and column AH shows " - ".
                string checkCQT = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQT_Dia_Ban.xml", "Value", maDBHC + "###", "Value");
                string tinhTP = "", quanHuyen = "";
                if (!string.IsNullOrEmpty(checkCQT))
                {
                    List<string> vector = GeneralFunctions.SplitString2(checkCQT, "###");
                    if (vector.Count == 3)
                    {
                        tinhTP = vector[1];
                        quanHuyen = vector[2];
                    }
                }
                // The collecting office code and name come from the area catalogue keyed by ward
                // code. Column Z joins them with " - " even when either is empty.
                string checkCQThu = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQThu_Dia_Ban.xml", "MaXa", maDBHC, "MaCQThu");
                string tenCQThu = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQThu_Dia_Ban.xml", "MaXa", maDBHC, "TenCQThu");
                // The due date depends on the period and the header stored by PreBindData, and
                // every row gets the same date.
                DateTime hanNop = GeneralFunctions.GetHanNopToKhai(PeriodInfo, _HeaderInfo);
                string checkDBHC = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_DBHC_Dia_Ban.xml", "MaXa", maDBHC, "MaDBHC");
                // The four key parts go to columns C, Q and BW, and the whole key goes to BV. This
                // lets the key columns of table D be read back in the same form.
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Value = maCQTquanLy;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Value = tenTieuMuc;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("I") - 1].Value = doubleSum;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = maThueTieuMuc;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Value = maDBHC;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Value = item.Key;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = tinhTP + " - " + quanHuyen;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("BN") - 1].Value = tinhTP;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = checkCQThu + " - " + tenCQThu;
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Value = checkCQThu;
                // The due date is written as dd/MM/yyyy text.
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = hanNop.ToString("dd/MM/yyyy");
                sView.Cells[iTemplateRow + jIdx - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = checkDBHC;
                jIdx++;
            }
            #endregion
        }
        #endregion Bang D
        #endregion Others Function
        #region Muc A
        public void TinhCotSttTTDB(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, int iRow)
        {
            int col = HTKKFile.ColumnLettersToIndex("BL");
            int col2 = HTKKFile.ColumnLettersToIndex("I");
            string value = sView.Cells[iRow - 1, col - 1].Text;
            string[] arr = value.Split('.');
            if (arr.Length == 2)
            {
                sView.Cells[iRow - 1, col2 - 1].Value = "[19" + GeneralFunctions.GetSttVietnameseLetter(Convert.ToInt32(arr[1])) + "]";
            }
        }

        // Tinh tong tong dong muc A
        public void TinhTongSoThuePhaiNopTNCN_MucA_I_II(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            int[] cellWarning = GeneralFunctions.ArrayCellId("B_28");
            // B_28 controls whether the total is folded in. Unticked, each row's column BT just
            // mirrors its column AE.
            bool isCheckMucA = Convert.ToBoolean(sView.Cells[cellWarning[1], cellWarning[0]].Value);
            double doanhThu = 0;
            double timKiemMiengAn = 0;
            int colStatic = HTKKFile.ColumnLettersToIndex("BS");
            int colDynamic = HTKKFile.ColumnLettersToIndex("AE");
            int cot20 = HTKKFile.ColumnLettersToIndex("BT");
            int colMaDDKD = HTKKFile.ColumnLettersToIndex("BL");
            int firstCol = HTKKFile.ColumnLettersToIndex("B");
            foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
            {
                if (mainTable.TableName == "table_1" || mainTable.TableName == "table_2")
                {
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < mainTable.RowsValues.Count; i++)
                    {
                        // For table_1, SetCacDongCon fills column BS from the block's head-office
                        // cell, so this flag is the head-office tick copied onto each row.
                        bool chon = Convert.ToBoolean(sView.Cells[iRow + i - 1, colStatic - 1].Value);
                        // Every row first copies column AE into column BT. For table_1, column BL
                        // is also copied into column B.
                        sView.Cells[iRow + i - 1, cot20 - 1].Value = sView.Cells[iRow + i - 1, colDynamic - 1].Value;
                        if (mainTable.TableName == "table_1")
                            sView.Cells[iRow + i - 1, firstCol - 1].Value = sView.Cells[iRow + i - 1, colMaDDKD - 1].Value;
                        // Rows whose column BS flag is off are summed per table, and the sum is
                        // added below to the flagged row. For example, unflagged rows of 100 and
                        // 50 add 150 to a flagged row of 200, giving 350.
                        if (!chon)
                        {
                            double x = Convert.ToDouble(sView.Cells[iRow + i - 1, cot20 - 1].Value);
                            if (mainTable.TableName == "table_1")
                                doanhThu += x;
                            else
                                timKiemMiengAn += x;
                        }
                    }
                }
            }

            // When B_28 is unticked, BT keeps the plain copy of AE on every row.
            if (!isCheckMucA)
                return;

            foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
            {
                if (mainTable.TableName == "table_1" || mainTable.TableName == "table_2")
                {
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    // Only the first row of each table is checked for the flag. A flag on a later
                    // row gets no fold-in.
                    bool chon = Convert.ToBoolean(sView.Cells[iRow - 1, colStatic - 1].Value);
                    if (chon)
                    {
                        if (mainTable.TableName == "table_1")
                            sView.Cells[iRow - 1, cot20 - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, cot20 - 1].Value) + doanhThu;
                        else
                            sView.Cells[iRow - 1, cot20 - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, cot20 - 1].Value) + timKiemMiengAn;
                    }
                }
            }

        }
        // Tai bang 1 doi ma dia diem kd --> ma tieu muc
        public void ThayDoiTieuMucA(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            foreach (HTKKCMCTableInfo mainTable in sInfo.Tables)
            {
                if (mainTable.TableName == "table_1" || mainTable.TableName == "table_2")
                {
                    HTKKCMCTableCellInfo cellInfo1 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct14_maTieuMuc");
                    HTKKCMCTableCellInfo cellInfo2 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct14_tenTieuMuc");
                    HTKKCMCTableCellInfo cellInfo3 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct17_maTieuMuc");
                    HTKKCMCTableCellInfo cellInfo4 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct17_tenTieuMuc");
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < mainTable.RowsValues.Count; i++)
                    {
                        // For "D" periods, tables 1 and 2 get empty sub-item codes and names.
                        // Table 3 below is the reverse and is filled only for "D".
                        sView.Cells[iRow + i - 1, cellInfo1.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : maTieuMucGTGT;
                        sView.Cells[iRow + i - 1, cellInfo2.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucGTGT, TTinChung, PeriodInfo);
                        sView.Cells[iRow + i - 1, cellInfo3.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : maTieuMucTNCN;
                        sView.Cells[iRow + i - 1, cellInfo4.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucTNCN, TTinChung, PeriodInfo);
                    }
                }
                if (mainTable.TableName == "table_3")
                {
                    HTKKCMCTableCellInfo cellInfo1 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct14_maTieuMuc");
                    HTKKCMCTableCellInfo cellInfo2 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct14_tenTieuMuc");
                    HTKKCMCTableCellInfo cellInfo3 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct17_maTieuMuc");
                    HTKKCMCTableCellInfo cellInfo4 = mainTable.RowsInfo.Cells.Find(x => x.Path == "ct17_tenTieuMuc");
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < mainTable.RowsValues.Count; i++)
                    {
                        sView.Cells[iRow + i - 1, cellInfo1.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : maTieuMucGTGT;
                        sView.Cells[iRow + i - 1, cellInfo2.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucGTGT, TTinChung, PeriodInfo);
                        sView.Cells[iRow + i - 1, cellInfo3.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : maTieuMucTNCN;
                        sView.Cells[iRow + i - 1, cellInfo4.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucTNCN, TTinChung, PeriodInfo);
                    }
                }
            }
        }
        #endregion Muc A

        #region He so Bang B,C
        /// <summary>
        /// This sums column H of the rows in the second table of the third sheet whose column AC
        /// equals maMuc_TK and column AA equals maNhomNganhNghe_TK. It returns 0 when that sheet
        /// has no info.
        /// </summary>
        public double TimGiamThue_Pl_01_2(
            FarPoint.Win.Spread.SheetView sView_01_2
            , HTKKCMCSheetInfo sInfo_01_2
            , string maMuc_TK
            , string maNhomNganhNghe_TK
            )
        {
            int cot12 = HTKKFile.ColumnLettersToIndex("AA");
            int cot13 = HTKKFile.ColumnLettersToIndex("AC");
            int cot14 = HTKKFile.ColumnLettersToIndex("H");

            if (sInfo_01_2 == null)
                return 0;
            // The reduction rows are read from the second table of that sheet.
            HTKKCMCTableInfo mainTable = sInfo_01_2.Tables[1];
            double retval = 0;
            int iRow = mainTable.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < mainTable.RowsValues.Count; i++)
            {
                string col13 = sView_01_2.Cells[iRow + i - 1, cot13 - 1].Text;
                // Rows count only when the section code in column AC and the code in column AA
                // both match. With no match the reduction is 0.
                if (col13 != maMuc_TK)
                {
                    continue;
                }
                string col12 = sView_01_2.Cells[iRow + i - 1, cot12 - 1].Text;
                if (col12 != maNhomNganhNghe_TK)
                {
                    continue;
                }
                double col14 = Convert.ToDouble(sView_01_2.Cells[iRow + i - 1, cot14 - 1].Value);
                retval += col14;
            }
            return retval;
        }

        // Tinh cot14
        public void tinhCt14_tk(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {

            HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
            FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
            int ct14Col = HTKKFile.ColumnLettersToIndex("S");
            int ct12Col = HTKKFile.ColumnLettersToIndex("BZ");
            int ct13Col = HTKKFile.ColumnLettersToIndex("BM");


            // them bien check de lock vung BCN
            HTKKCMCSheetInfo info_01_2 = ToKhaiInfo.SheetInfos[2];
            FarPoint.Win.Spread.SheetView sheet_01_2 = winFpSpread.Sheets[2];
            foreach (HTKKCMCTableInfo mainTable in info.Tables)
            {
                string tableName = mainTable.TableName;
                if (tableName != "table_1" && tableName != "table_2" && tableName != "table_3")//10/03/3014, Xu ly 3 table
                    return;
                string tableName_01_2 = tableName == "table_1" ? "I" : tableName == "table_2" ? "II" : tableName == "table_3" ? "III" : "";

                if (string.IsNullOrEmpty(tableName_01_2))
                {

                }
                else
                {
                    if (mainTable.TableName != tableName)
                    {
                        continue;
                    }
                    int iRow = mainTable.Location.DataLocationTemplateRowStart;
                    for (int jdx = 0; jdx < mainTable.RowsValues.Count; jdx++)
                    {
                        // The code in column BM is compared with column AA of the third sheet,
                        // which chonTiLeTinhThueTheoNhomNganhNghe also reads.
                        string maTieuMuc_TK = sheet.Cells[iRow + jdx - 1, ct13Col - 1].Text;

                        double col12So = Convert.ToDouble(sheet.Cells[iRow + jdx - 1, ct12Col - 1].Value);
                        double col13So = TimGiamThue_Pl_01_2(sheet_01_2, info_01_2, tableName_01_2, maTieuMuc_TK);
                        // Column S is column BZ less the matching reductions from the third sheet.
                        // For example, 10,000,000 − 2,000,000 = 8,000,000.
                        sheet.Cells[iRow + jdx - 1, ct14Col - 1].Value = col12So - col13So;

                    }
                }
            }
        }
        /// <summary>
        /// This sums columns Q and AD over every row of every table_4 copy into the section B
        /// totals tongCT5 and tongCT7. For example, rows with Q = 1,000 and Q = 500 give tongCT5 =
        /// 1,500.
        /// </summary>
        public void tinhSumMucB_Ct5_7_tk(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {

            double ghiChu1 = 0;
            double ghiChu2 = 0;
            int idx = 0;
            for (; idx < sInfo.Tables.Count; idx++)
            {
                if (sInfo.Tables[idx].TableName == "table_4")
                {
                    int cot1 = HTKKFile.ColumnLettersToIndex("Q");
                    int cot2 = HTKKFile.ColumnLettersToIndex("AD");
                    int iRow = sInfo.Tables[idx].Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < sInfo.Tables[idx].RowsValues.Count; i++)
                    {
                        HTKKFile.RemoveValidate(sView, iRow + i - 1, HTKKFile.ColumnLettersToIndex("U"), false);
                        double va1 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot1 - 1].Value);
                        double va2 = Convert.ToDouble(sView.Cells[iRow + i - 1, cot2 - 1].Value);
                        ghiChu1 = ghiChu1 + va1;
                        ghiChu2 = ghiChu2 + va2;
                    }

                }
            }

            HTKKCMCCellInfo cell1 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiThueTTDB/TongCongCT22/tongCT5");
            HTKKCMCCellInfo cell2 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiThueTTDB/TongCongCT22/tongCT7");

            // Tong dong muc B
            sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value = ghiChu1;
            sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Value = ghiChu2;
        }

        /// <summary>
        /// This sets the rate on one row of the third sheet from its group code. iRow is one-based,
        /// and both the common rate in F and the changed rate in J get the same value, so any
        /// earlier change to J is overwritten.
        /// </summary>
        public void chonTiLeTinhThueTheoNhomNganhNghe(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            int colA = HTKKFile.ColumnLettersToIndex("AA");
            int colF = HTKKFile.ColumnLettersToIndex("F");
            int colJ = HTKKFile.ColumnLettersToIndex("J");
            string value = "";
            string key = sView.Cells[iRow - 1, colA - 1].Text;
            // Group codes map to rates: 01→1, 02→5, 03→5, 04→3, 05→5, 06→2. Any other code clears
            // columns F and J.
            value = key == "01" ? "1" : key == "02" ? "5" : key == "03" ? "5" : key == "04" ? "3" : key == "05" ? "5" : key == "06" ? "2" : "";
            sView.Cells[iRow - 1, colF - 1].Value = value;
            sView.Cells[iRow - 1, colJ - 1].Value = value;
        }
        #endregion
    }
    
}
