/*
 * Fills, recalculates and checks the sheets of a FarPoint Spread declaration grid. Binding sets
 * the header check boxes, the section A locking and a title. Cell edits on sheet 0 fill a row from
 * a cached catalogue, recompute column Q against sheet 3, refresh the totals and rebuild the last
 * table. Validation colours cells and tabs. The catalogue loaders read XML or serialized catalogue
 * files into paired dictionary fields, which CellChange_0 later reads. PreBindData should run
 * first, because the period year and kind it stores decide which old-format rows the loaders skip,
 * and its header feeds the summary deadline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using HTKKSerializer;
using HTKKDanhmuc;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps state for one open declaration. Loaded catalogues and period values persist across
    /// calls on the same instance. A loader therefore returns its first result from cache on later
    /// calls, even when those calls pass other arguments.
    /// </summary>
    public class HouseholdBusinessTaxForm2
    {
        #region Properties
        //Mẫu 01/CNKD - HKD
        private int[] cellHeader_Check_1 = GeneralFunctions.ArrayCellId("B_26"); //Check Tăng số thuế GTGT còn được khấu trừ theo NQ 204/2025
        private int[] cellHeader_Check_2 = GeneralFunctions.ArrayCellId("B_28"); //Check Giảm số thuế GTGT còn được khấu trừ theo NQ 174/2024
        private int[] cellHeader_Check_3 = GeneralFunctions.ArrayCellId("B_30"); //Check Bổ sung giảm còn 8% theo NQ204/2025
        private int[] cellHeader_Check_4 = GeneralFunctions.ArrayCellId("B_33"); //Check Giảm 20% thuế TNCN NQ198/2025
        private int[] cellHeader_Check_5 = GeneralFunctions.ArrayCellId("B_35"); //Check Kê khai đồng thời với tờ khai kê khai thuế BVMT
        /// <summary>
        /// AutoBindData_0 writes the period kind code into this cell.
        /// </summary>
        private int[] cellKieuKy = GeneralFunctions.ArrayCellId("BM_58");

        /// <summary>
        /// These are treated as column numbers counted from 1. Every grid access in the class
        /// subtracts 1, and iRow from the change events is counted the same way.
        /// </summary>
        private int colC = HTKKFile.ColumnLettersToIndex("C");
        private int colBM = HTKKFile.ColumnLettersToIndex("BM");
        private int colBN = HTKKFile.ColumnLettersToIndex("BN");
        private int colBX = HTKKFile.ColumnLettersToIndex("BX");
 

        /// <summary>
        /// Each catalogue has a pair of dictionaries. The plain one maps a lookup key to the full
        /// array of parts for an item, and the Tmp one maps an item code or composed id to its
        /// display text. The plain key is usually the display text, but GetDMKhoangSanNew keys it
        /// by composed id, which is why the table_5 handler scans it. A non-empty Tmp dictionary
        /// marks the catalogue as loaded, and the loaders then return it at once.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps "1", "2", ... to unit values in file order. GetDMDonVi and GetDMTTDBDonVi both fill
        /// it, and whichever runs first decides the content.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Hold the items behind the mineral and environmental drop-downs, with each id replaced by
        /// the composed key. getDonGia searches _dmKSData by that key. The GetItemDm_ getters hand
        /// both lists out as they are.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();

        private bool _isDmMoi = false;

        /// <summary>
        /// Gathers price file paths from the new-format entries seen by GetDMKhoangSanNew, without
        /// repeats. It is not cleared in this class, so it grows across calls.
        /// </summary>
        private List<string> pathDonGiaTinh = new List<string>();

        /// <summary>
        /// PreBindData copies these from the period. The old-format mineral loaders skip every row
        /// when they are "2019" and "Y", so PreBindData must run before those loaders for that rule
        /// to apply.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        /// <summary>
        /// Also set by PreBindData. TongHopBangD passes it to GetHanNopToKhai when filling the
        /// deadline column.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;

        /// <summary>
        /// ThayDoiTieuMucA writes these two codes, and the names looked up for them, into the ct12
        /// and ct15 columns of the section A tables.
        /// </summary>
        private string maTieuMucGTGT = "1701";
        private string maTieuMucTNCN = "1003";
        /// <summary>
        /// Holds one summed amount per summary key. TongHopBangD clears it and createKeysTableD
        /// adds to it, so its content is only meaningful right after a TongHopBangD run.
        /// </summary>
        private Dictionary<string, double> dicKeysTableD = new Dictionary<string, double>();
        #endregion

        #region Methods

        //-------------------START REGION PRE-BIND--------------------------
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Only stores values; the grid and ToKhaiInfo arguments are not used here. A failure
            // is logged and not thrown.
            try
            {
                //Lấy kỳ kê khai
                this.namKK = PeriodInfo.Nam;
                this.kieuKyKK = PeriodInfo.KieuKy;
                _HeaderInfo = HeaderInfo;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //-------------------END REGION PRE-BIND----------------------------

        //-------------------START REGION BIND------------------------------
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                sView.Cells[cellKieuKy[1], cellKieuKy[0]].Value = PeriodInfo.KieuKy;

                lockUnLockHeaderCheck(sView, sInfo, PeriodInfo);

                // For declaration type "B", this second call gives the (true, false) flags to
                // every row from the first header check to the fifth. That overrides what
                // lockUnLockHeaderCheck just set for the period kind, so the two calls must stay
                // in this order.
                if (PeriodInfo.LoaiToKhai == "B")
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_5[1] + 1, true, false);

                // These two steps decide how table_1, table_2 and table_3 are treated and fill
                // their sub-item code columns. Both depend on whether the period kind is "D".
                lockUnLockA_TK(sView, sInfo, PeriodInfo);
                ThayDoiTieuMucA(sView, sInfo, TTinChung, PeriodInfo);
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_3(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Fills the title cell B_2 with a heading chosen by year and, for 2025, by month
                // or quarter. In each 2025 test && binds tighter than ||, so the test reads as
                // (month present and month ≤ 6) or (quarter present and quarter ≤ 2). The
                // IsNullOrEmpty checks stop an empty field, which ConvertToInt turns into 0, from
                // passing the ≤ test.
                int[] cellId = GeneralFunctions.ArrayCellId("B_2");
                string currValue = "";

                if (PeriodInfo.Nam.Equals("2024"))
                {
                    currValue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025")
                        && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6
                            && !string.IsNullOrEmpty(PeriodInfo.Thang)
                            || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) <= 2
                            && !string.IsNullOrEmpty(PeriodInfo.Quy)))
                {
                    // Example: Nam "2025" with Thang "4" passes 4 ≤ 6 and picks this heading. Nam
                    // "2025" with Quy "3" fails here and matches the next branch, because 3 > 2.
                    currValue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025")
                        && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6
                            && !string.IsNullOrEmpty(PeriodInfo.Thang)
                            || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) > 2
                            && !string.IsNullOrEmpty(PeriodInfo.Quy))
                        || PeriodInfo.Nam.Equals("2026"))
                {
                    // Any other year, or 2025 with neither month nor quarter filled, leaves
                    // currValue empty, so the title cell is cleared.
                    currValue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                }

                sView.Cells[cellId[1], cellId[0]].Text = currValue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //-------------------END REGION BIND--------------------------------

        //-------------------START REGION CHANGE----------------------------
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Called after an edit on sheet 0, with iRow and iCol counted from 1. Each column
                // C handler acts only when the edited row lies in its table. The recalculations
                // after the handlers run for every edit, in an order where each step feeds the
                // next.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                // An edit in column L is mirrored into column U of the same row, before the totals
                // below read U.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                    sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value;

                // The totals are recomputed here and again further down, after the catalogue
                // handlers and tinhCt12_tk have written columns L and Q.
                if (iCol >= HTKKFile.ColumnLettersToIndex("L"))
                    tinhSumCt16_17_18_tk(sView, sInfo);

                int index;

                #region Xử lý cột C bảng 3

                // Each of the four handlers detects the table again and compares its name. Since
                // the table names differ, at most one handler changes anything for a given edit.
                if (iCol == this.colC)
                {
                    index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_4")
                    {
                        #region Xử lý sự kiện thay đổi cột C Bảng 3
                        // The table_4 handler looks up the cell text in dicDMThueDB, whose keys
                        // are display texts such as "Name (30%)". An unknown text gives an empty
                        // array, so nothing below is written and the row keeps its earlier values.
                        string[] currMucSanXuat;
                        if (!dicDMThueDB.TryGetValue(sView.Cells[(Int32)iRow - 1, (Int32)iCol-1].Text.Trim(), out currMucSanXuat))
                            currMucSanXuat = new string[0];
                        if (currMucSanXuat.Length > 3)
                        {
                            sView.Cells[(Int32)iRow - 1, this.colBM - 1].Value = currMucSanXuat[1];

                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = currMucSanXuat[3];

                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = ConvertHelpers.ConvertToDouble(currMucSanXuat[4]);

                            var ma = GeneralFunctions.GetMaTieuMucByMaHH(currMucSanXuat[1], "TTDB");

                            sView.Cells[(Int32)iRow - 1, this.colBN - 1].Value = ma;

                            var ten = GeneralFunctions.GetTenTieuMucTuMa(ma, TTinChung, PeriodInfo);
                            sView.Cells[(Int32)iRow - 1, this.colBX - 1].Value = ten;

                            TinhCotSttTTDB(sView, sInfo.Tables[index], (Int32)iRow);
                        }
                        #endregion
                    }
                }

                #endregion

                #region Xử lý cột C bảng 4
                if (iCol == this.colC)
                {
                    index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_5")
                    {
                        #region Xử lý sự kiện thay đổi cột C Bảng 4

                        // The table_5 handler scans dicDMKhoangSan instead of indexing it, because
                        // GetDMKhoangSanNew keys it by composed id. An item matches when its
                        // element 2, trimmed, equals the untrimmed cell text. Every match writes
                        // the row in turn, so when names repeat the last match wins.
                        string currMHH = sView.Cells[(Int32)iRow - 1, this.colC - 1].Text;
                        foreach (var item in dicDMKhoangSan)
                        {
                            string[] itemvalues = item.Value;

                            if (itemvalues[2].Trim().Equals(currMHH))
                            {
                                if (itemvalues.Length > 3)
                                {
                                    if (itemvalues.Length > 2)
                                    {
                                        // A rate in element 4 of 0, or one that does not parse,
                                        // marks column C pink with message E_15 and turns the
                                        // first tab pink. Any other rate removes the mark. The row
                                        // is filled in both cases.
                                        if (ConvertHelpers.ConvertToInt(itemvalues[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, this.colC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                        }
                                        else
                                            HTKKFile.RemoveValidate(sView, (int)iRow - 1, colC - 1);

                                        // The code in element 1 fills AL and BM, element 3 fills
                                        // AN, and the rate fills AX.
                                        sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = itemvalues[1];

                                        sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = itemvalues[3];

                                        sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value = ConvertHelpers.ConvertToDouble(itemvalues[4]);

                                        sView.Cells[(Int32)iRow - 1, this.colBM - 1].Value = itemvalues[1];

                                        // Element 7 exists in the arrays built by
                                        // GetDMKhoangSanNew. For shorter arrays BP is set empty,
                                        // and the BX name is looked up for that empty code.
                                        var ma = itemvalues.Length >= 8 ? itemvalues[7] : "";
                                        sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = ma;

                                        // item.Key is the composed id that GetDMKhoangSanNew also
                                        // wrote into the _dmKSData ids, so getDonGia can find the
                                        // tax-office price for AT. When no cached item has that
                                        // id, 0 is written.
                                        var dongia = getDonGia(item.Key);
                                        sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Value = dongia;

                                        var ten2 = GeneralFunctions.GetTenTieuMucTuMa(ma, TTinChung, PeriodInfo);
                                        sView.Cells[(Int32)iRow - 1, this.colBX - 1].Value = ten2;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion

                #region Xử lý cột C bảng 2
                if (iCol == this.colC)
                {
                    index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_6")
                    {
                        #region Xử lý sự kiện thay đổi cột C Bảng 2

                        // The table_6 handler uses dicDMThueBVMT, which is keyed by element 1 of
                        // each catalogue item, so the cell text finds it directly. Element 0 fills
                        // AL and BM and selects the BVMT sub-item code for BP. Element 2 fills AN,
                        // and element 3 is written as text to AT.
                        string[] currMucSanXuat;
                        if (dicDMThueBVMT.TryGetValue(sView.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Text.Trim(), out currMucSanXuat) && currMucSanXuat.Length > 1)
                        {
                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = currMucSanXuat[0];

                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = currMucSanXuat[2];

                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Text = currMucSanXuat[3];

                            sView.Cells[(Int32)iRow - 1, this.colBM - 1].Value = currMucSanXuat[0];

                            var ma = GeneralFunctions.GetMaTieuMucByMaHH(currMucSanXuat[0], "BVMT");
                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = ma;

                            var ten = GeneralFunctions.GetTenTieuMucTuMa(ma, TTinChung, PeriodInfo);
                            sView.Cells[(Int32)iRow - 1, this.colBX - 1].Value = ten;
                        }
                        #endregion
                    }
                }
                #endregion

                #region Xử lý cột C bảng 5
                if (iCol == this.colC)
                {
                    index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (index >= 0 && sInfo.Tables[index].TableName == "table_7")
                    {
                        #region Xử lý sự kiện thay đổi cột C Bảng 5
                        //Luôn lấy danh mục mới theo tra cứu khoáng sản
                        bool isDmMoi = false;
                        // The table_7 handler chooses its catalogue on each call from the period's
                        // IS_DM_MOI variable, not from the _isDmMoi field. The value "1" uses
                        // dicDMKSBVMT, keyed by the names GetDMKSBVMTNew makes distinct. Anything
                        // else, including a missing variable, uses dicDMKhoangSan.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            var val = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (val == "1") isDmMoi = true;
                        }
                        string[] currMucSanXuat;
                        if (isDmMoi)
                        {
                            dicDMKSBVMT.TryGetValue(sView.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Text.Trim(), out currMucSanXuat);
                        }
                        else
                        {
                            //Nếu load tờ khai cũ thì lấy cũ ko tìm kiếm thông tin KS bằng khoáng sản
                            dicDMKhoangSan.TryGetValue(sView.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Text.Trim(), out currMucSanXuat);
                        }
                        // A failed lookup leaves currMucSanXuat null, which this test catches. On
                        // success the row gets element 1 in AL and BM, element 3 in AN, and the
                        // PBVMT sub-item code and its name in BP and BX.
                        if (currMucSanXuat != null && currMucSanXuat.Length > 2)
                        {
                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = currMucSanXuat[1];

                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = currMucSanXuat[3];

                            sView.Cells[(Int32)iRow - 1, this.colBM - 1].Value = currMucSanXuat[1];

                            var ma = GeneralFunctions.GetMaTieuMucByMaHH(currMucSanXuat[1], "PBVMT");
                            sView.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = ma;

                            var ten = GeneralFunctions.GetTenTieuMucTuMa(ma, TTinChung, PeriodInfo);
                            sView.Cells[(Int32)iRow - 1, this.colBX - 1].Value = ten;
                        }
                        #endregion
                    }
                }
                #endregion

                // The table is detected again because the handlers above set index only for column
                // C edits, while the steps below run for any column.
                index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                // Rows outside every table skip SetCacDongCon here, even though that method has a
                // branch for the static location rows.
                if (index >= 0)
                    SetCacDongCon(sView, sInfo, (Int32)iRow, (Int32)iCol, index);

                // tinhCt12_tk rewrites column Q from BZ and sheet 3. It runs before the second
                // totals call so that tongCT12 and the GTGT amount use the new Q.
                tinhCt12_tk(winFpSpread, ToKhaiInfo);
                if (iCol >= HTKKFile.ColumnLettersToIndex("L"))
                    tinhSumCt16_17_18_tk(sView, sInfo);

                if (index >= 0)
                    GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, sInfo.Tables[index].RowsInfo, sInfo.Tables[index]);

                // An edit in column G, or anywhere inside a table, refreshes the TNCN amounts and
                // then the summary table. TinhTongSoThuePhaiNopTNCN_MucA_I_II must run first,
                // because it writes column BT, which TongHopBangD sums for keys in column BW. The
                // last table is then handed to fpSpReindexingTableTemplate after its rows were
                // rebuilt.
                if (iCol == HTKKFile.ColumnLettersToIndex("G") || index >= 0)
                {
                    TinhTongSoThuePhaiNopTNCN_MucA_I_II(sView, sInfo);

                    TongHopBangD(sView, sInfo, TTinChung, PeriodInfo);

                    GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // An edit here changes the sheet 3 amounts that tinhCt12_tk subtracts, so column Q
                // of sheet 0 is recomputed. The sheet 0 totals are not refreshed by this handler.
                tinhCt12_tk(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //-------------------END REGION CHANGE------------------------------

        //-------------------START REGION BUTTON----------------------------

        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only a click at idxRow 11, idxCol 1 opens the list workbook named here; a click
                // anywhere else does nothing.
                if (idxRow == 11 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_HKD.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Same position test as ButtonClick_1, but it opens a different list workbook.
                if (idxRow == 11 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_2_CNKD_HTK.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // This button sits at idxRow 0, idxCol 3.
                if (idxRow == 0 && idxCol == 3)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_NQ142_CNKD_HKD_TT18.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //-------------------END REGION BUTTON------------------------------

        //-------------------START REGION VALIDATE--------------------------
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Runs the three sheet checks in order. Each one colours cells and its own tab,
                // and catches and logs its own errors. The returned value does not reflect
                // warnings found; it is false only if an exception reaches the handler here.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Entry 0 of levelWarning gives the starting level, and the level stays 0 when
                // that entry is absent. The final value picks the tab colour: 2 gives pink, 1
                // gives yellow and anything else gives white.
                int currWarningColor = 0;
                levelWarning.TryGetValue(0, out currWarningColor);

                string colCErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                string colLessUErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string colMaDiaDiemErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // Kind "D" checks table_3 only, and every other kind checks table_1 and
                    // table_2. lockUnLockA_TK splits the tables by the same test.
                    if(PeriodInfo.KieuKy == "D" && sInfo.Tables[i].TableName == "table_3")
                        validateTableMucA(sView, sInfo.Tables[i], ref currWarningColor);

                    if (PeriodInfo.KieuKy != "D" && (sInfo.Tables[i].TableName == "table_1" || sInfo.Tables[i].TableName == "table_2"))
                        validateTableMucA(sView, sInfo.Tables[i], ref currWarningColor);
                }

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    if(sInfo.Tables[i].TableName == "table_4")
                    {
                        var iColC = HTKKFile.ColumnLettersToIndex("C");
                        int colL = HTKKFile.ColumnLettersToIndex("L");
                        int colU = HTKKFile.ColumnLettersToIndex("U");

                        // When the B_35 header check is ticked, every table_4 row that has an
                        // empty BM code is marked in column C.
                        var isKeKhaiDongThoi = System.Convert.ToBoolean(sView.Cells[this.cellHeader_Check_5[1], this.cellHeader_Check_5[0]].Value);

                        // Column C marks are cleared on every table_4 row before the checks run,
                        // so a row that was corrected loses its old mark. The E_14 mark and the
                        // duplicate marks are then added fresh.
                        var iRowStart = sInfo.Tables[i].Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < sInfo.Tables[i].RowsValues.Count; j++)
                        {
                            #region Xóa cảnh báo bảng 3
                            HTKKFile.RemoveValidate(sView, iRowStart + j - 1, iColC - 1);

                            #region Xóa yêu cầu nhập cột BM bảng 3
                            var maHH = sView.Cells[iRowStart + j - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Text;
                            if (isKeKhaiDongThoi && string.IsNullOrEmpty(maHH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRowStart + j - 1, iColC - 1, colMaDiaDiemErrorMsg, 0);
                                currWarningColor = 2;
                            }
                            #endregion

                            #endregion
                        }

                        // Column C of table_4 is checked with the E_12 message; a result above 0
                        // raises the level to 2.
                        var listIndex = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, sInfo.Tables[i], iColC, colCErrorMsg, false);

                        if(listIndex > 0)
                        {
                            currWarningColor = 2;
                        }

                    }
                }

                // CheckMaDiaDiemKd receives the level by reference and may change it before the
                // tab colour is chosen.
                GeneralFunctions.CheckMaDiaDiemKd(sView, sInfo, "ma_diadiemkd", ref currWarningColor);

                if (currWarningColor == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (currWarningColor == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void validateTableMucA(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, ref int iwarningColor)
        {
            // Only column U marks are cleared in the loop below; column C is handled through
            // checkTrungGiaTri1CotTrongBang, and any positive result raises the level to 2.
            string colCErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
            string colLessUErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
            string colMaDiaDiemErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

            var icolC = HTKKFile.ColumnLettersToIndex("C");
            int colL = HTKKFile.ColumnLettersToIndex("L");
            int colU = HTKKFile.ColumnLettersToIndex("U");

            var iRowStart = table.Location.DataLocationTemplateRowStart;

            var listIndex = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table, icolC, colCErrorMsg, false);

            if (listIndex > 0) // Có kê khai doanh thu trùng mã địa điểm KD ==> Mục nào phát sinh doanh thu giảm thuế phải ghi rõ mã số thuế
            {
                iwarningColor = 2;
            }

            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                #region Xóa cảnh báo cột C và cột U

                HTKKFile.RemoveValidate(sView, iRowStart + i - 1, HTKKFile.ColumnLettersToIndex("U") - 1);

                #endregion

                var valCol_L = Convert.ToDouble(sView.Cells[iRowStart + i - 1, colL - 1].Value);
                var valCol_U = Convert.ToDouble(sView.Cells[iRowStart + i - 1, colU - 1].Value);

                if (valCol_U < valCol_L)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, colU - 1, colLessUErrorMsg, 0);
                    iwarningColor = 2;
                }
            }
        }

        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Works on sheet 1 and its tab, using the first table only. The level is read
                // before the null test, but when the sheet was not declared the method returns
                // without touching the tab colour.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int currWarningColor = 0;
                levelWarning.TryGetValue(0, out currWarningColor);
                //Nếu không kê khai sheet này -> Return luôn
                if (sInfo == null)
                    return;

                string colYErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string cellNBErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));

                int iColY = HTKKFile.ColumnLettersToIndex("Y");
                int iColNB = HTKKFile.ColumnLettersToIndex("BB");

                var table = sInfo.Tables[0];
                var iRowStart = table.Location.DataLocationTemplateRowStart;

                #region Kiểm tra có ít nhất 1 dòng trong table ghi mã diện TNDN <> 00 hay không
                List<string> listMaDienTN = new List<string>();

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // The text of column BB is collected for every data row, empty ones included.
                    var colMaDienTN = sView.Cells[iRowStart + i - 1, iColNB - 1].Text;

                    listMaDienTN.Add(colMaDienTN);
                }

                if (listMaDienTN.Count == 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, iColY - 1, colYErrorMsg, 0);
                        currWarningColor = 2;
                    }
                }


                // When no collected text is exactly "00", the Y cell of every row is marked with
                // E_23 and the level goes to 2. Example: rows holding "01" and "" both get marked,
                // while rows holding "01" and "00" get none.
                int index = listMaDienTN.FindIndex(x => x == "00");
                if (index < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, iColY - 1, cellNBErrorMsg, 0);
                        currWarningColor = 2;
                    }
                }
                #endregion


                if (currWarningColor == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (currWarningColor == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // On sheet 2, column C marks are first cleared in every table, so a resolved case
                // shows no leftover marks. The method then counts the tables whose first row
                // HaveToValidateRow reports false.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];

                int currWarningColor = 0;
                levelWarning.TryGetValue(0, out currWarningColor);

                //Nếu không kê khai sheet này -> Return luôn
                if (sInfo == null)
                    return;

                string cellErrorMsg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));

                int iCol = HTKKFile.ColumnLettersToIndex("C");

                //Bỏ tất cả cảnh báo trước
                foreach (var table in sInfo.Tables)
                {
                    var iRowStart = table.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        HTKKFile.RemoveValidate(sView, iRowStart + i - 1, iCol - 1);
                    }
                }

                int countHaveToValidateTable = 0;
                foreach (var table in sInfo.Tables)
                {
                    // Only row 0 of each table is tested, so each table needs at least one row
                    // value. Example: with three tables of which two report false, every row of
                    // all three tables is marked with E_24; with only one such table, no row is
                    // marked.
                    bool isValidateTable = GeneralFunctions.HaveToValidateRow(table.RowsInfo, table.RowsValues[0].RowValue.ToArray());

                    if (!isValidateTable)
                    {
                        countHaveToValidateTable++;
                    }
                }
                if (countHaveToValidateTable >= 2)
                {
                    foreach (var table in sInfo.Tables)
                    {
                        var iRowStart = table.Location.DataLocationTemplateRowStart;

                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, iCol - 1, cellErrorMsg, 0);
                            currWarningColor = 2;
                        }
                    }
                }


                if (currWarningColor == 2)
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (currWarningColor == 1)
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //-------------------END REGION VALIDATE----------------------------

        //-------------------START REGION DOI TEMPLATE----------------------
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Acts only on sheet 0 and does not look at the key pressed. Tables[0] and the
                // table_4 whose TableID is "1" are each passed as the table whose same-named
                // copies get their truSoChinh cell changed. Any exception is swallowed without
                // logging.
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];



                    #region Xóa bỏ giá trị tru so chinh tu bang phu sau 
                    removeTruSoChinhTuBangSau(sView, 0, sInfo, "truSoChinh");

                    var tableIndex = sInfo.Tables.FindIndex(x => x.TableName == "table_4" && x.TableID == "1");
                    if (tableIndex >= 0)
                    {
                        removeTruSoChinhTuBangSau(sView, tableIndex, sInfo, "truSoChinh");
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
            }

        }
        public void lockUnLockHeaderCheck(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Kind "M" gives (false, false) to the rows from check 2 to check 4 and (true, true)
            // to checks 1 and 5. Kind "D" gives (true, true) to checks 1 to 4 and (false, false)
            // to check 5. Kind "Q" gives (false, false) to checks 1 to 4 and (true, true) to check
            // 5. Any other kind, such as "Y", leaves these rows as they are.
            if (PeriodInfo.KieuKy == "M")
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_2[1] + 1, cellHeader_Check_4[1] + 1, false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_1[1] + 1, true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, false, false);
            }

            if (PeriodInfo.KieuKy == "Q")
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_5[1] + 1, cellHeader_Check_5[1] + 1, true, true);
            }
        }

        public void lockUnLockA_TK(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Both static cells must exist; their template rows bound the address range that is
            // switched along with the tables. Kind "D" passes (true, true, true) to the
            // getColsLockMucA columns of table_1 and table_2, (false, false) to the address range
            // and (false, false, true) to table_3. Every other kind makes the same calls with the
            // first two flags reversed.
            HTKKCMCCellInfo currCellInfo = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            HTKKCMCCellInfo currCellInfo1 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/diaChi");

            if (PeriodInfo.KieuKy == "D")
            {
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    var cols = getColsLockMucA(table);
                    if (table.TableName == "table_1" || table.TableName == "table_2")
                        GeneralFunctions.LockUnLockColsInTable(sView, table, cols, true, true, true);
                }

                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, currCellInfo.CellTemplate.RowIndex, currCellInfo1.CellTemplate.RowIndex, false, false);

                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    var cols = getColsLockMucA(table);
                    if (table.TableName == "table_3")
                        GeneralFunctions.LockUnLockColsInTable(sView, table, cols, false, false, true);
                }
            }
            else
            {
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    var cols = getColsLockMucA(table);
                    if (table.TableName == "table_1" || table.TableName == "table_2")
                        GeneralFunctions.LockUnLockColsInTable(sView, table, cols, false, false, true);
                }

                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, currCellInfo.CellTemplate.RowIndex, currCellInfo1.CellTemplate.RowIndex, true, true);

                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    var cols = getColsLockMucA(table);

                    if (table.TableName == "table_3")
                        GeneralFunctions.LockUnLockColsInTable(sView, table, cols, true, true, true);
                }
            }
        }

        public List<int> getColsLockMucA(HTKKCMCTableInfo table)
        {
            // Returns columns C, L and U for every table, plus Z for table_1 only; for example,
            // table_2 gets three columns and table_1 four.
            List<int> vs = new List<int>();
            vs.Add(HTKKFile.ColumnLettersToIndex("C"));

            vs.Add(HTKKFile.ColumnLettersToIndex("L"));
            vs.Add(HTKKFile.ColumnLettersToIndex("U"));

            if (table.TableName == "table_1")
                vs.Add(HTKKFile.ColumnLettersToIndex("Z"));

            return vs;

        }

        public void removeTruSoChinhTuBangSau(FarPoint.Win.Spread.SheetView sView, int tableIndex, HTKKCMCSheetInfo sInfo, string pathTruSoChinh)
        {
            //Kiểm tra lại đó là lưới nào?
            var tableName = sInfo.Tables[tableIndex].TableName;

            // Every table other than the one at tableIndex that has the same name gets
            // LockUnLockCol(true, true) on its header cell whose path equals pathTruSoChinh. The
            // table at tableIndex itself is skipped, and a copy without that header cell is left
            // alone.
            for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
            {
                if (iTable != tableIndex && tableName == sInfo.Tables[iTable].TableName)
                {
                    var cell = sInfo.Tables[iTable].Header.StaticCells.Find(x => x.Path == pathTruSoChinh);
                    if (cell != null)
                    {
                        GeneralFunctions.LockUnLockCol(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, true, true);
                    }
                }
            }
        }

        public void tinhSumCt16_17_18_tk(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // The H, V and AA sums read columns L, U and Z; Q and AE read the columns they are
            // named after.
            double valCol_H_sum = 0;
            double valCol_Q_sum = 0;
            double valCol_V_sum = 0;
            double valCol_AA_sum = 0;
            double valCol_AE_sum = 0;


            // All data rows of table_1, table_2 and table_3 are added whatever the period kind.
            // Example: L values of 100 and 250 in two of these tables give tongCT11 = 350.
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                if (sInfo.Tables[i].TableName == "table_1" || sInfo.Tables[i].TableName == "table_2" || sInfo.Tables[i].TableName == "table_3")
                {
                    int colC = HTKKFile.ColumnLettersToIndex("C");
                    int colL = HTKKFile.ColumnLettersToIndex("L");
                    int colQ = HTKKFile.ColumnLettersToIndex("Q");
                    int colU = HTKKFile.ColumnLettersToIndex("U");
                    int colZ = HTKKFile.ColumnLettersToIndex("Z");
                    int colAE = HTKKFile.ColumnLettersToIndex("AE");

                    var iRowStart = sInfo.Tables[i].Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < sInfo.Tables[i].RowsValues.Count; j++)
                    {
                        HTKKFile.RemoveValidate(sView, iRowStart + j - 1, HTKKFile.ColumnLettersToIndex("U"));

                        var valCol_H = Convert.ToDouble(sView.Cells[iRowStart + j - 1, colL - 1].Value);
                        var valCol_Q = Convert.ToDouble(sView.Cells[iRowStart + j - 1, colQ - 1].Value);
                        var valCol_V = Convert.ToDouble(sView.Cells[iRowStart + j - 1, colU - 1].Value);
                        var valCol_AA = Convert.ToDouble(sView.Cells[iRowStart + j - 1, colZ - 1].Value);
                        var valCol_AE = Convert.ToDouble(sView.Cells[iRowStart + j - 1, colAE - 1].Value);

                        valCol_H_sum += valCol_H;
                        valCol_Q_sum += valCol_Q;
                        valCol_V_sum += valCol_V;
                        valCol_AA_sum += valCol_AA;
                        valCol_AE_sum += valCol_AE;
                    }
                }
            }
            // Each of the seven static cells must be present. A missing one throws when its total
            // is written, and the totals after it are left unwritten. The Q total also goes to
            // soThueGTGT_ct12, and the AE total also goes to soThueTNCN_ct15.
            var currCellTongCT11 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT11");
            var currCellTongCT12 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT12");
            var currCellTongCT13 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT13");
            var currCellTongCT14 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT14");
            var currCellTongCT15 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT16/tongCT15");

            var currCellTongCT18GTGT = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT18/soThueGTGT_ct12");
            var currCellTongCT18TNCN = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT18/soThueTNCN_ct15");

            sView.Cells[currCellTongCT11.CellTemplate.RowIndex - 1, currCellTongCT11.CellTemplate.ColIndex - 1].Value = valCol_H_sum;
            sView.Cells[currCellTongCT12.CellTemplate.RowIndex - 1, currCellTongCT12.CellTemplate.ColIndex - 1].Value = valCol_Q_sum;
            sView.Cells[currCellTongCT13.CellTemplate.RowIndex - 1, currCellTongCT13.CellTemplate.ColIndex - 1].Value = valCol_V_sum;
            sView.Cells[currCellTongCT14.CellTemplate.RowIndex - 1, currCellTongCT14.CellTemplate.ColIndex - 1].Value = valCol_AA_sum;
            sView.Cells[currCellTongCT15.CellTemplate.RowIndex - 1, currCellTongCT15.CellTemplate.ColIndex - 1].Value = valCol_AE_sum;

            sView.Cells[currCellTongCT18GTGT.CellTemplate.RowIndex - 1, currCellTongCT18GTGT.CellTemplate.ColIndex - 1].Value = valCol_Q_sum;
            sView.Cells[currCellTongCT18TNCN.CellTemplate.RowIndex - 1, currCellTongCT18TNCN.CellTemplate.ColIndex - 1].Value = valCol_AE_sum;
        }

        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                // Reads the TTDB catalogue from Cell elements whose Value attribute is split on
                // "###". Returns null when the file is absent or on any error, leaving the earlier
                // caches as they were. Only lines with at least five parts are used, and the first
                // line for a code and the first for a display text win.
                string filePath = pathFile;
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                if (!File.Exists(filePath))
                    return null;
                doc.Load(filePath);

                XmlNodeList xTags = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xTag in xTags)
                {
                    var value = xTag.Attributes["Value"].Value;
                    var spCell = Regex.Split(value, "###");
                    if (spCell.Length > 4)
                    {
                        var key = spCell[1];
                        // Example: the Value "7###B01###Name###unit###30" gives dicTmp["B01"] =
                        // "Name (30%)" and dic["Name (30%)"] = the five parts. CellChange_0 reads
                        // the parts back when the cell shows that text.
                        var dicValue = spCell[2].Trim() + " (" + spCell[4].Trim() + "%)";

                        if (!dicTmp.ContainsKey(key))
                            dicTmp.Add(key, dicValue);

                        if (!dic.ContainsKey(dicValue))
                            dic.Add(dicValue, spCell);
                    }
                }
                dicDMThueDB = dic;
                dicDMThueDBTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            
        }

        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            CatalogItem currentItem1;
            // Shares its cache with GetDMThueTieuThuDB, so whichever of the two fills
            // dicDMThueDBTmp first answers later calls of both.
            try
            {
                //check xem để lấy đc thuế gtgt có thì check trạng thái check.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                // Entries are merged into one pair of dictionaries in list order. A new-format
                // entry reads its config from pathSaveDataFile, or from pathSaveInt when that file
                // does not exist, and reads its items from pathDataDm. An old-format entry reads
                // the XML at pathSaveDataFileOld, or at pathSaveIntOld.
                foreach (HTKKDanhmuc.PathDm item in pathDms)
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
                        String path = item.pathSaveDataFile;
                        if (!File.Exists(path))
                            path = item.pathSaveInt;
                        var filedata = File.ReadAllText(path);
                        var dmc = serializer.Deserialize<HTKKDanhmuc.dmconfig>(filedata);
                        filedata = File.ReadAllText(item.pathDataDm);
                        var dmdata = serializer.Deserialize<HTKKDanhmuc.danhmuc>(filedata);
                        if (dmdata != null && dmdata.items.Count > 0 && dmc != null && dmc.dmcfs.Count > 0)
                        {
                            var itemsdm = dmdata.items;
                            HTKKDanhmuc.CatalogConfigEntry currentdmc = null;
                            // The config entry used is the first whose type equals the data's
                            // type. If none matches, or it has no cells, the whole method returns
                            // null at once, dropping entries already merged and leaving the caches
                            // unchanged.
                            foreach (HTKKDanhmuc.CatalogConfigEntry item1 in dmc.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item1.type) && item1.type.Equals(dmdata.type))
                                {
                                    currentdmc = item1;
                                    break;
                                }
                            }
                            if (currentdmc == null || currentdmc.cells == null || currentdmc.cells.Count == 0)
                                return null;
                            for (int i = 0; i < itemsdm.Count; i++)
                            {
                                currentItem1 = itemsdm[i];
                                // With no active list, an item is taken when its check text parses
                                // as true. With an active list, its id must appear wrapped in
                                // tildes and its check must be exactly "true". Example: the active
                                // list "~3~7~" takes id 7 but not id 37, since "~37~" does not
                                // occur in it.
                                if (HTKKFormater.isNullString(currentdmc.active))
                                {
                                    if (!HTKKFormater.isNullString(currentItem1.check) && Convert.ToBoolean(currentItem1.check))
                                    {
                                        // The array puts id at element 0, ma at 1, ten at 2, dvt
                                        // at 3 and thuesuat at 4, the positions CellChange_0
                                        // reads. The display text takes the form "ten (thuesuat
                                        // %)", with a space before %, unlike the "(30%)" form of
                                        // the old loader.
                                        string[] obj = new string[] { currentItem1.id, currentItem1.ma, currentItem1.ten, currentItem1.dvt, currentItem1.thuesuat, "0", "1" };
                                        var key = obj[1];
                                        var dicValue = obj[2];
                                        if (!string.IsNullOrEmpty(currentItem1.thuesuat))
                                        {
                                            dicValue = dicValue + " (" + currentItem1.thuesuat + " %)";
                                        }
                                        // GetParentDanhMuc gets both dictionaries by reference and
                                        // the item's macha before the item itself is added, so any
                                        // entries it adds come ahead of the item.
                                        GeneralFunctions.GetParentDanhMuc(ref dicTmp, ref dic, currentItem1.macha, dmdata.items);

                                        if (!dicTmp.ContainsKey(key))
                                            dicTmp.Add(key, dicValue);

                                        if (!dic.ContainsKey(dicValue))
                                            dic.Add(dicValue, obj);
                                    }
                                }
                                else
                                {
                                    if (currentdmc.active.IndexOf("~" + currentItem1.id + "~") > -1)
                                    {
                                        if ("true".Equals(currentItem1.check))
                                        {
                                            string[] obj = new string[] { currentItem1.id, currentItem1.ma, currentItem1.ten, currentItem1.dvt, currentItem1.thuesuat, "0", "1" };
                                            var key = obj[1];
                                            var dicValue = obj[2];
                                            if (!string.IsNullOrEmpty(currentItem1.thuesuat))
                                            {
                                                dicValue = dicValue + " (" + currentItem1.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicTmp, ref dic, currentItem1.macha, dmdata.items);

                                            if (!dicTmp.ContainsKey(key))
                                                dicTmp.Add(key, dicValue);

                                            if (!dic.ContainsKey(dicValue))
                                                dic.Add(dicValue, obj);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        String path = item.pathSaveDataFileOld;
                        if (!File.Exists(path))
                            path = item.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path);
                        XmlNodeList xTags = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xTag in xTags)
                        {
                            var value = xTag.Attributes["Value"].Value;
                            var spCell = Regex.Split(value, "###");
                            if (spCell.Length > 2)
                            {
                                // An old-format line is taken only when its last part is "1". The
                                // " (x %)" suffix is added only when element 4 is non-empty.
                                if (spCell[spCell.Length - 1] == "1")
                                {
                                    var key = spCell[1];
                                    var dicValue = spCell[2].Trim();
                                    var ma = spCell[4].Trim();
                                    if (!string.IsNullOrEmpty(ma))
                                    {
                                        dicValue = dicValue + " (" + ma + " %)";
                                    }
                                    if (!dicTmp.ContainsKey(key))
                                        dicTmp.Add(key, dicValue);

                                    if (!dic.ContainsKey(dicValue))
                                        dic.Add(dicValue, spCell);
                                }
                            }
                        }
                    }
                }
                dicDMThueDB = dic;
                dicDMThueDBTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // Numbers the value attribute of every Item element from "1" in document order,
                // and returns null on failure. Because of the cache test, a second call returns
                // the first result even for another file.
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList xTags = doc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode xTag in xTags)
                {
                    var value = xTag.Attributes["value"].Value;
                    i++;
                    dicTmp.Add(i.ToString(), value);
                }
                dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Same steps as GetDMDonVi and the same dicDMDonVi cache, so after either has run, the
        /// other returns those units without reading its file.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList xTags = doc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode xTag in xTags)
                {
                    var value = xTag.Attributes["value"].Value;
                    i++;
                    dicTmp.Add(i.ToString(), value);
                }
                dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Each Cell Value is split on "###". Element 1 maps to element 2 in dicTmp, and
                // element 2 maps to all parts in dic. Dictionary.Add throws on a repeated code or
                // name, and a line with fewer than three parts also throws; either way the method
                // logs and returns null without replacing the caches.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList xTags = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xTag in xTags)
                {
                    var value = xTag.Attributes["Value"].Value;
                    var spCell = Regex.Split(value, "###");
                    var key = spCell[1];
                    var dicValue = spCell[2];

                    dicTmp.Add(key, dicValue);
                    dic.Add(dicValue, spCell);
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms,HTKKPeriodInfo PeriodInfo)
        {
            CatalogItem currentItem1;
            try
            {
                // _isDmMoi is set before the cache test, so even a call answered from cache sets
                // it. The dicDMKhoangSanTmp cache is shared with GetDMKhoangSan and GetDMKSBVMT,
                // and whichever fills it first answers later calls of all three.
                _isDmMoi = true;
                //check xem để lấy đc thuế gtgt có thì check trạng thái check.
                if (this.dicDMKhoangSanTmp.Count > 0)
                    return this.dicDMKhoangSanTmp;
                // The item list is reset before the argument check, so a call that reaches this
                // point with no paths empties _dmKSData and returns null.
                this._dmKSData = new List<CatalogItem>();
                List<CatalogItem> m_dataTmp = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm item in pathDms)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    if (item.dmNew)
                    {
                        // Price file paths are gathered from every new-format entry, even one
                        // skipped below for missing data paths. Repeats are dropped by comparing
                        // the strings.
                        if (item.pathDonGiaTinh != null && item.pathDonGiaTinh.Count > 0)
                        {
                            foreach (var item2 in item.pathDonGiaTinh)
                            {
                                var p = item2;

                                //check đã có danh sách thì không add nữa
                                var isvalid = this.pathDonGiaTinh.Find(o => o.Equals(p));
                                if (HTKKFormater.isNullString(isvalid))
                                    this.pathDonGiaTinh.Add(p);
                            }
                        }
                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }
                        String path = item.pathSaveDataFile;
                        if (!File.Exists(path))
                            path = item.pathSaveInt;
                        var filedata = File.ReadAllText(path);
                        var dmc = serializer.Deserialize<HTKKDanhmuc.dmconfig>(filedata);
                        filedata = File.ReadAllText(item.pathDataDm);
                        var dmdata = serializer.Deserialize<HTKKDanhmuc.danhmuc>(filedata);
                        if (dmdata != null && dmdata.items.Count > 0 && dmc != null && dmc.dmcfs.Count > 0)
                        {
                            var itemsdm = dmdata.items;
                            HTKKDanhmuc.CatalogConfigEntry currentdmc = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry item1 in dmc.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item1.type) && item1.type.Equals(dmdata.type))
                                {
                                    currentdmc = item1;
                                    break;
                                }
                            }
                            if (currentdmc == null || currentdmc.cells == null || currentdmc.cells.Count == 0)
                                return null;
                            // Unlike the TTDB and BVMT loaders, new-format items here are not
                            // filtered on check. Without an active list every item is taken; with
                            // one, every item whose id appears as "~id~".
                            for (int i = 0; i < itemsdm.Count; i++)
                            {
                                currentItem1 = itemsdm[i];
                                if (HTKKFormater.isNullString(currentdmc.active))
                                {
                                    m_dataTmp.Add(currentItem1);
                                }
                                else
                                {
                                    if (currentdmc.active.IndexOf("~" + currentItem1.id + "~") > -1)
                                    {
                                        m_dataTmp.Add(currentItem1);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        String path = item.pathSaveDataFileOld;
                        if (!File.Exists(path))
                            path = item.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path);
                        XmlNodeList xTags = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xTag in xTags)
                        {
                            var value = xTag.Attributes["Value"].Value;
                            var spCell = Regex.Split(value, "###");
                            if (spCell[spCell.Length - 1] == "1")
                            {
                                CatalogItem tmpC = new CatalogItem();
                                tmpC.id = spCell[0];
                                tmpC.ma = spCell[1];
                                tmpC.ten = spCell[2];
                                tmpC.dvt = spCell[3];
                                tmpC.thuesuat = spCell[4];
                                // For year "2019" with kind "Y", every old-format line is skipped
                                // after its item is built, so old-format entries add nothing.
                                if (this.namKK.Equals("2019") && this.kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                m_dataTmp.Add(tmpC);
                            }
                        }
                    }
                }
                if (m_dataTmp != null && m_dataTmp.Count > 0)
                {
                    // For each item, the entries from getDmTaiNguyenForTinh with the same ma each
                    // give a deep copy of the item. The copy carries that entry's cqtgia and has
                    // isCqt set, and it is inserted at the item's position.
                    List<CatalogItem> tmptaingguyen = GeneralFunctions.getDmTaiNguyenForTinh(this.pathDonGiaTinh, PeriodInfo);
                    List<CatalogItem> all = HTKKSerializer.Serializer.DeepCopy<List<CatalogItem>>(m_dataTmp);
                    foreach (CatalogItem iT in m_dataTmp)
                    {
                        var currDsTaiNguyenOfMa = tmptaingguyen.FindAll(obj => obj.ma.Equals(iT.ma));
                        if (currDsTaiNguyenOfMa != null && currDsTaiNguyenOfMa.Count > 0)
                        {
                            var currRootItem = all.Find(obj => obj.id == iT.id);
                            var indexRootItem = all.FindIndex(obj => obj.id == iT.id);
                            //Nếu có root và là MIỄN THUẾ thì không add lại root (VÌ 1 CQT CỤ THỂ thì mã tài nguyên không thể vừa k chịu thuế và có thuế đc dc)
                            if (currRootItem != null)
                            {
                                // For kind "M" the original item is removed, so only its priced
                                // copies remain; otherwise it stays after them. Example: [A, B,
                                // C], where B has two price entries, becomes [A, B1, B2, C] for
                                // "M" and [A, B1, B2, B, C] otherwise.
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    all.Remove(currRootItem);
                                }
                            }
                            for (int i = 0; i < currDsTaiNguyenOfMa.Count; i++)
                            {
                                CatalogItem Item = HTKKSerializer.Serializer.DeepCopy(iT);
                                Item.cqtgia = currDsTaiNguyenOfMa[i].cqtgia;
                                Item.isCqt = true;

                                all.Insert(indexRootItem + i, Item);
                            }
                            if (PeriodInfo.KieuKy == "M")
                                all.Remove(currRootItem);
                        }
                    }
                    m_dataTmp = HTKKSerializer.Serializer.DeepCopy<List<HTKKDanhmuc.CatalogItem>>(all);
                    all = new List<HTKKDanhmuc.CatalogItem>();
                    // Items that share a ten with others are passed, with their whole group, to
                    // getTaiNguyenForCombobox. When it returns null, only the first item of the
                    // group is kept, as an unchanged copy. The items it returns, and items with a
                    // unique ten, get an addSpace prefix when their level is numeric.
                    foreach (var oCheck in m_dataTmp)
                    {
                        var oToCheck = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(oCheck);
                        var ten = oToCheck.ten;
                        var check2 = m_dataTmp.FindAll(obj => obj.ten.Equals(ten));
                        if (check2 != null && check2.Count > 1)
                        {
                            oToCheck = GeneralFunctions.getTaiNguyenForCombobox(oToCheck, check2);
                            if (oToCheck == null && oCheck.id == check2[0].id)
                            {
                                all.Add(HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(oCheck));
                            }
                        }
                        if (oToCheck != null)
                        {
                            if (!HTKKFormater.isNullString(oToCheck.level) && HTKKFormater.IsNumber(oToCheck.level))
                            {
                                oToCheck.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(oToCheck.level, 0)) + oToCheck.ten;
                            }
                            all.Add(oToCheck);
                        }
                    }
                    for (int i = 0; i < all.Count; i++)
                    {
                        var m_dmRow = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(all[i]);
                        // The key joins id, code, rate, minimum price and office price with "_".
                        // Two items that differ only in office price therefore get separate keys,
                        // and an exact repeat is skipped. Element 7 of the stored array is the
                        // sub-item code, which CellChange_0 copies into column BP.
                        string[] obj = new string[] { m_dmRow.id, "_", m_dmRow.ma, "_", m_dmRow.thuesuat, "_", m_dmRow.giatoithieu, "_", m_dmRow.cqtgia };
                        var Idbar = string.Concat(obj);
                        obj = new string[] { Idbar, m_dmRow.ma, m_dmRow.ten, m_dmRow.dvt, m_dmRow.thuesuat, "0", "1", m_dmRow.matieumuc, m_dmRow.giatoithieu, m_dmRow.giatoida };
                        m_dmRow.id = Idbar;
                        // A composed key already present is skipped, so dic, dicTmp and _dmKSData
                        // receive the same items in the same order, and the first of two identical
                        // items wins.
                        if (dic.ContainsKey(Idbar))
                        {
                            continue;
                        }
                        String key = obj[2];
                        dicTmp.Add(Idbar, key);
                        dic.Add(Idbar, obj);

                        //luu model
                        _dmKSData.Add(m_dmRow);
                    }
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            // Returns the live list, so changes the caller makes are seen by getDonGia.
            return _dmKSData;
        }

        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                // Reads the same Cell format as GetDMKhoangSan, but checks and fills the
                // dicDMKhoangSan pair, not dicDMKSBVMT, so it shares that cache with the mineral
                // loaders.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList xTags = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xTag in xTags)
                {
                    var value = xTag.Attributes["Value"].Value;
                    var spCell = Regex.Split(value, "###");
                    var key = spCell[1];
                    var dicValue = spCell[2];

                    dicTmp.Add(key, dicValue);
                    dic.Add(dicValue, spCell);
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }



        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // Sets _isDmMoi before the cache test, as GetDMKhoangSanNew does, but caches in
                // the dicDMKSBVMT pair. New-format items are filtered as in the TTDB loader:
                // without an active list, check must parse as true; with one, the id must appear
                // as "~id~".
                _isDmMoi = true;
                //check xem để lấy đc thuế gtgt có thì check trạng thái check.
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;
                this._dmBVMTData = new List<CatalogItem>();
                CatalogItem currentItem1;
                List<CatalogItem> m_dataTmp = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm item in pathDms)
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
                        String path = item.pathSaveDataFile;
                        if (!File.Exists(path))
                            path = item.pathSaveInt;
                        var filedata = File.ReadAllText(path);
                        var dmc = serializer.Deserialize<HTKKDanhmuc.dmconfig>(filedata);
                        filedata = File.ReadAllText(item.pathDataDm);
                        var dmdata = serializer.Deserialize<HTKKDanhmuc.danhmuc>(filedata);
                        if (dmdata != null && dmdata.items.Count > 0 && dmc != null && dmc.dmcfs.Count > 0)
                        {
                            var itemsdm = dmdata.items;
                            HTKKDanhmuc.CatalogConfigEntry currentdmc = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry item1 in dmc.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item1.type) && item1.type.Equals(dmdata.type))
                                {
                                    currentdmc = item1;
                                    break;
                                }
                            }
                            if (currentdmc == null || currentdmc.cells == null || currentdmc.cells.Count == 0)
                                return null;
                            for (int i = 0; i < itemsdm.Count; i++)
                            {
                                currentItem1 = itemsdm[i];
                                if (HTKKFormater.isNullString(currentdmc.active))
                                {
                                    if (!HTKKFormater.isNullString(currentItem1.check) && Convert.ToBoolean(currentItem1.check))
                                    {
                                        m_dataTmp.Add(currentItem1);
                                    }
                                }
                                else
                                {
                                    if (currentdmc.active.IndexOf("~" + currentItem1.id + "~") > -1)
                                    {
                                        m_dataTmp.Add(currentItem1);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        String path = item.pathSaveDataFileOld;
                        if (!File.Exists(path))
                            path = item.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path);
                        XmlNodeList xTags = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xTag in xTags)
                        {
                            var value = xTag.Attributes["Value"].Value;
                            var spCell = Regex.Split(value, "###");
                            if (spCell[spCell.Length - 1] == "1")
                            {
                                CatalogItem tmpC = new CatalogItem();
                                tmpC.id = spCell[0];
                                tmpC.ma = spCell[1];
                                tmpC.ten = spCell[2];
                                tmpC.dvt = spCell[3];
                                tmpC.thuesuat = spCell[4];
                                if (this.namKK.Equals("2019") && this.kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                m_dataTmp.Add(tmpC);
                            }
                        }
                    }
                }
                if (m_dataTmp != null && m_dataTmp.Count > 0)
                {
                    foreach (CatalogItem iT in m_dataTmp)
                    {
                        currentItem1 = iT;

                        var ten = currentItem1.ten;
                        // When other items share this ten, the ma is appended to the display text.
                        // Example: two items "Sand" with ma "01" and "02" become "Sand( 01 )" and
                        // "Sand( 02 )", so the table_7 lookup in CellChange_0 can tell them apart.
                        var tenduplicate = m_dataTmp.FindAll(x => x.ten.Equals(ten));
                        if (tenduplicate != null && tenduplicate.Count > 1)
                        {
                            ten = ten + "( " + currentItem1.ma + " )";
                        }

                        // m_dmRow is the list item itself, not a copy, so assigning the composed
                        // key to id changes that item. The duplicate-name search above compares
                        // ten only, so it is not affected.
                        var m_dmRow = currentItem1;
                        string[] obj = new string[] { m_dmRow.id, "_", m_dmRow.ma, "_", m_dmRow.thuesuat, "_", m_dmRow.giatoithieu, "_", m_dmRow.cqtgia };
                        var Idbar = string.Concat(obj);
                        obj = new string[] { Idbar, m_dmRow.ma, ten, m_dmRow.dvt, m_dmRow.thuesuat, "0", "1", m_dmRow.matieumuc, m_dmRow.giatoithieu, m_dmRow.giatoida };
                        m_dmRow.id = Idbar;
                        // An item whose composed key was already seen is skipped entirely, so
                        // _dmBVMTData gets one entry per key.
                        if (dicTmp.ContainsKey(Idbar))
                        {
                            continue;
                        }
                        String key = obj[2];
                        dicTmp.Add(Idbar, key);
                        // Rows are stored under their display name, because CellChange_0
                        // looks up table_7 by the cell text. When two names are the same, only the
                        // first row is stored.
                        if (!dic.ContainsKey(key))
                        {
                            dic.Add(key, obj);
                        }

                        //luu model
                        _dmBVMTData.Add(m_dmRow);
                    }
                }
                dicDMKSBVMT = dic;
                dicDMKSBVMTTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Chooses the environmental-protection tax catalogue file named
        /// Catalogue_DM_thue_BVMT_MMYYYY.xml. It picks the latest month that falls on or before the
        /// last day of the period's reference month. For monthly and daily periods that is the
        /// period month, for annual periods it is December, and for quarterly periods it is the
        /// last month of the quarter. For example, a period ending in March picks a file dated 03
        /// over one dated 06. The year this code names always uses the fixed catalogue "012020".
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string maDanhMuc = "";

                List<string> lstDanhMuc = new List<string>();
                // The candidate names come from the HTKKConfig.INTERFACE_INI directory, but the
                // chosen file is loaded from pathFile. Each name is read as MMYYYY after the
                // prefix and ".xml" are removed.
                string sFile = HTKKConfig.INTERFACE_INI;
                //---
                DirectoryInfo directoryInfo = new DirectoryInfo(sFile);
                if (directoryInfo.Exists)
                {
                    var sfileinfo = directoryInfo.GetFiles();
                    if (sfileinfo.Length > 0)
                    {
                        foreach (var item in sfileinfo)
                        {
                            if (item.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                lstDanhMuc.Add(item.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }
                //---
                DateTime currDanhMuc, minDanhMuc;
                minDanhMuc = new DateTime(1900, 1, 1);
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                // The directory scan above runs on every call; only the file load is skipped once
                // the cache is filled.
                if (dicDMThueBVMTTmp.Count > 0)
                    return dicDMThueBVMTTmp;
                var pathTmp = "";
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // The bound is the last day of the period month: Thang "3" of 2025 gives 31
                    // March 2025. Candidates dated on or before the bound are kept and the latest
                    // wins, with the later-listed file winning a tie. Example: files 012020,
                    // 032025 and 062025 give 032025.
                    var ngay = new DateTime(nam, thang, 1);
                    ngay = ngay.AddMonths(1);
                    ngay = ngay.AddDays(-1);


                    for (int i = 0; i < lstDanhMuc.Count; i++)
                    {
                        // A name whose parts do not parse becomes 0 through ConvertToInt. DateTime
                        // then throws for year 0 or month 0, and the method logs and returns null.
                        currDanhMuc = new DateTime(ConvertHelpers.ConvertToInt(lstDanhMuc[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lstDanhMuc[i].Substring(0, 2), 0), 1);

                        if (!DateTime.Compare(ngay, currDanhMuc).Equals(-1))
                        {
                            if (!DateTime.Compare(currDanhMuc, minDanhMuc).Equals(-1))
                            {
                                minDanhMuc = currDanhMuc;
                                maDanhMuc = lstDanhMuc[i];
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    var ngay = new DateTime(nam, 12, 1);
                    ngay = ngay.AddMonths(1);
                    ngay = ngay.AddDays(-1);

                    if (PeriodInfo.Nam == "2020")
                    {
                        maDanhMuc = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < lstDanhMuc.Count; i++)
                        {
                            currDanhMuc = new DateTime(ConvertHelpers.ConvertToInt(lstDanhMuc[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lstDanhMuc[i].Substring(0, 2), 0), 1);

                            if (!DateTime.Compare(ngay, currDanhMuc).Equals(-1))
                            {
                                if (!DateTime.Compare(currDanhMuc, minDanhMuc).Equals(-1))
                                {
                                    minDanhMuc = currDanhMuc;
                                    maDanhMuc = lstDanhMuc[i];
                                }
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // The bound is three months after the date GetNgayDauQuy returns, less one
                    // day.
                    var ngay = GeneralFunctions.GetNgayDauQuy(quy, nam, 1, 1);
                    ngay = ngay.AddMonths(3);
                    ngay = ngay.AddDays(-1);

                    for (int i = 0; i < lstDanhMuc.Count; i++)
                    {
                        currDanhMuc = new DateTime(ConvertHelpers.ConvertToInt(lstDanhMuc[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lstDanhMuc[i].Substring(0, 2), 0), 1);

                        if (!DateTime.Compare(ngay, currDanhMuc).Equals(-1))
                        {
                            if (!DateTime.Compare(currDanhMuc, minDanhMuc).Equals(-1))
                            {
                                minDanhMuc = currDanhMuc;
                                maDanhMuc = lstDanhMuc[i];
                            }
                        }
                    }
                }
                pathTmp = pathFile + @"\Catalogue_DM_thue_BVMT_" + maDanhMuc + ".xml";

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // An absent file returns null without filling the cache, so the next call scans
                // and tries again.
                if (!File.Exists(pathTmp))
                    return null;
                doc.Load(pathTmp);
                XmlNodeList xTags = doc.GetElementsByTagName("Item");
                foreach (XmlNode xTag in xTags)
                {
                    // These items are keyed by element 0, while the rows are keyed by element 1,
                    // the display text that CellChange_0 looks up for table_6.
                    var value = xTag.Attributes["Value"].Value;
                    var spCell = Regex.Split(value, "###");
                    var key = spCell[0];
                    var dicValue = spCell[1];

                    dicTmp.Add(key, dicValue);
                    // A repeated element 0 or element 1 makes Add throw; the method then returns
                    // null with the caches unchanged.
                    dic.Add(spCell[1], spCell);
                }
                dicDMThueBVMT = dic;
                dicDMThueBVMTTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }
        /// <summary>
        /// Returns the tax-office price of the first cached mineral item whose composed id equals
        /// ma. It returns 0 when ma is empty, when no item matches, or when the price is not
        /// positive.
        /// </summary>
        public double getDonGia(string ma)
        {
            double tmpResult = 0;
            try
            {
                // A price counts only when ToNumber with "." gives a value above 0. Errors are
                // logged and rethrown, and CellChange_0 catches them in its own handler.
                if (!HTKKFormater.isNullString(ma))
                {
                    if (this._dmKSData != null && this._dmKSData.Count > 0)
                    {
                        CatalogItem check = this._dmKSData.Find(x => x.id == ma);

                        if (check != null)
                        {
                            if (ConvertHelpers.ToNumber(check.cqtgia, ".") > 0)
                                tmpResult = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(check.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return tmpResult;
        }

        #endregion

        #region Update Formula
        public bool UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // ActiveCell indexes count from 0, so 1 is added to match the numbering of the change
            // handlers. tableIndex may be -1 for a row outside every table; SetCacDongCon still
            // checks its static location rows in that case.
            int iRow = winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1;
            int iCol = winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1;

            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

            var tableIndex = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);

            SetCacDongCon(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], iRow, iCol, tableIndex);

            return true;
        }

        public bool UpdateFormula_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Refills column J of sheet 3 and reports success whatever the outcome.
            TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);

            return true;
        }

        public void TinhLaiThueSuatPL01_3(FarPoint.Win.Spread.SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Only the first table of sheet 3 is touched, and a missing sheet info returns at
                // once. A J cell whose trimmed text is empty or exactly "0" takes F's text; "0.0"
                // or any other value is kept. Example: J "0" with F "5" becomes "5", while an
                // empty F leaves J unchanged.
                HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[3];
                if (plInfo == null) return;

                int icolF = HTKKFile.ColumnLettersToIndex("F");
                int icolJ = HTKKFile.ColumnLettersToIndex("J");

                var table = plInfo.Tables[0];
                var iRowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    //Nếu thuế suất hiện tại trống hoặc bằng 0 => Tính lại thuế suất hiện tại
                    var currThueSuat = sViewPL.Cells[iRowStart + i - 1, icolJ - 1].Text.Trim();
                    if (String.IsNullOrEmpty(currThueSuat) || currThueSuat == "0")
                    {
                        var thueSuatBanDau = sViewPL.Cells[iRowStart + i - 1, icolF - 1].Text.Trim();
                        if (!String.IsNullOrEmpty(thueSuatBanDau))
                        {
                            sViewPL.Cells[iRowStart + i - 1, icolJ - 1].Text = thueSuatBanDau;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Applies the same J refill to imported rows.
                TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Export XML

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // FillDataMstCu runs on every export. For year "2026" only, ReplaceMaHH is also
                // called for the ct2_ma nodes at this path.
                GeneralFunctions.FillDataMstCu(xmlNode);
                if (PeriodInfo.Nam == "2026")
                {
                    var path = "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTaiNguyen/ThueBVMT/CTietThueBVMT/ct2_ma";
                    GeneralFunctions.ReplaceMaHH(xmlNode, path);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region FILL BẢNG F5
        /// <summary>
        /// Copies values entered once per section into hidden columns of every row of that section
        /// through SetLaiDongConBangF5, so each row carries its own copy. The header and static
        /// cells it looks up must exist, or the method throws to its caller.
        /// </summary>
        public void SetCacDongCon(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, int tableIndex)
        {
            //Mục A: Chọn bất kì dòng nào trong table_1 và table_2 cũng set lại cho hết những cột bị khóa toàn dòng
            HTKKCMCCellInfo cellTruSoChinh = null;
            HTKKCMCCellInfo cell_maDiaDiem = null;
            HTKKCMCCellInfo cell_Xa = null;
            HTKKCMCCellInfo cell_Ma_Xa = null;

            if (tableIndex >= 0 && (sInfo.Tables[tableIndex].TableName == "table_1" || sInfo.Tables[tableIndex].TableName == "table_2"))
            {
                // For table_1 and table_2, truSoChinh goes to BS, ma_diaDiemKD to BN, ten_xaPhuong
                // to BO and ma_xaPhuong to BP.
                var currTable = sInfo.Tables[tableIndex];
                cellTruSoChinh = currTable.Header.StaticCells.Find(x => x.Path == "truSoChinh");
                cell_maDiaDiem = currTable.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                cell_Xa = currTable.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                cell_Ma_Xa = currTable.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");

                object m_tru = sView.Cells[cellTruSoChinh.CellTemplate.RowIndex - 1, cellTruSoChinh.CellTemplate.ColIndex - 1].Value;
                object m_maDiaDiem = sView.Cells[cell_maDiaDiem.CellTemplate.RowIndex - 1, cell_maDiaDiem.CellTemplate.ColIndex - 1].Value;
                object m_Xa = sView.Cells[cell_Xa.CellTemplate.RowIndex - 1, cell_Xa.CellTemplate.ColIndex - 1].Value;
                object m_Ma_Xa = sView.Cells[cell_Ma_Xa.CellTemplate.RowIndex - 1, cell_Ma_Xa.CellTemplate.ColIndex - 1].Value;

                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_tru, HTKKFile.ColumnLettersToIndex("BS"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_maDiaDiem, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_Xa, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_Ma_Xa, HTKKFile.ColumnLettersToIndex("BP"));
            }


            //Mục B:Chọn bất kì dòng nào trong table_3 cũng set lại cho hết những cột bị khóa toàn dòng
            cell_maDiaDiem = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ma_diaDiemKD");
            cell_Xa = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ten_xaPhuong");
            cell_Ma_Xa = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ma_xaPhuong");

            // && binds tighter than ||, so table_3 is refreshed when the row is in table_3, or
            // when the edited row is the static business location row or ward row outside the
            // tables. The values come from the sheet's static cells and go to BN, BO and BP.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_3" || (iRow == cell_maDiaDiem.CellTemplate.RowIndex || iRow == cell_Xa.CellTemplate.RowIndex))
            {
                var currTable = sInfo.Tables.Find(x => x.TableName == "table_3");

                object m_maDiaDiem = sView.Cells[cell_maDiaDiem.CellTemplate.RowIndex - 1, cell_maDiaDiem.CellTemplate.ColIndex - 1].Value;
                object m_Xa = sView.Cells[cell_Xa.CellTemplate.RowIndex - 1, cell_Xa.CellTemplate.ColIndex - 1].Value;
                object m_Ma_Xa = sView.Cells[cell_Ma_Xa.CellTemplate.RowIndex - 1, cell_Ma_Xa.CellTemplate.ColIndex - 1].Value;

                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_maDiaDiem, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_Xa, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_Ma_Xa, HTKKFile.ColumnLettersToIndex("BP"));
            }

            //Mục C:Chọn bất kì dòng nào trong table_4 cũng set lại cho hết những cột bị khóa toàn dòng
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_4")
            {
                // table_4 uses its own header cells and writes one column further right than the
                // other sections: BO, BP and BQ.
                var currTable = sInfo.Tables[tableIndex];
                cell_maDiaDiem = currTable.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                cell_Xa = currTable.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                cell_Ma_Xa = currTable.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");

                object m_maDiaDiem = sView.Cells[cell_maDiaDiem.CellTemplate.RowIndex - 1, cell_maDiaDiem.CellTemplate.ColIndex - 1].Value;
                object m_Xa = sView.Cells[cell_Xa.CellTemplate.RowIndex - 1, cell_Xa.CellTemplate.ColIndex - 1].Value;
                object m_Ma_Xa = sView.Cells[cell_Ma_Xa.CellTemplate.RowIndex - 1, cell_Ma_Xa.CellTemplate.ColIndex - 1].Value;

                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_maDiaDiem, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_Xa, HTKKFile.ColumnLettersToIndex("BP"));
                GeneralFunctions.SetLaiDongConBangF5(sView, currTable, m_Ma_Xa, HTKKFile.ColumnLettersToIndex("BQ"));
            }
        }
        #endregion

        #region Table D
        public List<string> GetAllKeyForTableD(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Both loops stop before the last table, which is the summary table itself. The first
            // pass collects column BV of every other table except table_8, and the second collects
            // column BW of table_1, table_2 and table_3. A key is kept once, and only when
            // SplitString2 on "###" yields exactly four non-empty parts, so "A###B###C" is
            // rejected.
            List<string> result = new List<string>();

            for (int iTable = 0; iTable < sInfo.Tables.Count - 1; iTable++) // Lặp qua tất cả bảng
            {
                var currTable = sInfo.Tables[iTable];
                if (currTable.TableName != "table_8")
                {
                    var iRowStart = currTable.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < currTable.RowsValues.Count; i++)
                    {
                        var key = sView.Cells[iRowStart + i - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Text;
                        if (!string.IsNullOrEmpty(key) && !result.Contains(key))
                        {
                            var listKey = GeneralFunctions.SplitString2(key, "###");
                            if (listKey.Count == 4
                                && !string.IsNullOrEmpty(listKey[0])
                                && !string.IsNullOrEmpty(listKey[1])
                                && !string.IsNullOrEmpty(listKey[2])
                                && !string.IsNullOrEmpty(listKey[3])
                                )
                                result.Add(key);
                        }
                    }
                }
            }

            for (int iTable = 0; iTable < sInfo.Tables.Count - 1; iTable++) // Lặp qua tất cả bảng
            {
                var currTable = sInfo.Tables[iTable];
                if (currTable.TableName == "table_1" || currTable.TableName == "table_2" || currTable.TableName == "table_3")
                {
                    var iRowStart = currTable.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < currTable.RowsValues.Count; i++)
                    {
                        var key = sView.Cells[iRowStart + i - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Text;
                        if (!string.IsNullOrEmpty(key) && !result.Contains(key))
                        {
                            var listKey = GeneralFunctions.SplitString2(key, "###");

                            if (listKey.Count == 4
                            && !string.IsNullOrEmpty(listKey[0])
                            && !string.IsNullOrEmpty(listKey[1])
                            && !string.IsNullOrEmpty(listKey[2])
                            && !string.IsNullOrEmpty(listKey[3])
                            )
                                result.Add(key);
                        }
                    }
                }
            }

            return result;
        }

        public void createKeysTableD(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, string keyCompare, int colKey, int colSum)
        {
            // Adds the colSum value of every row whose colKey text equals keyCompare, with an
            // empty sum cell counting as 0. Example: two rows with key k and values 100 and 50 add
            // 150 to dicKeysTableD[k].
            var iRowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                var key = sView.Cells[iRowStart + i - 1, colKey - 1].Text;
                if (keyCompare.Equals(key))
                {
                    var val = Convert.ToDouble(sView.Cells[iRowStart + i - 1, colSum - 1].Value);
                    if (!dicKeysTableD.ContainsKey(key))
                        dicKeysTableD.Add(keyCompare, val);
                    else
                        dicKeysTableD[keyCompare] = dicKeysTableD[keyCompare] + val;
                }
            }
        }

        /// <summary>
        /// Rebuilds the summary table, which is always the last table on the sheet. It has one row
        /// per key held in column BV of the other tables, or in column BW of table_1, table_2 and
        /// table_3, along with the summed amount for that key. The dictionary is cleared first so
        /// that repeated edits never add to the totals of an earlier run. When there are no keys,
        /// the summary table is reduced to its first row, reset to its defaults.
        /// </summary>
        public void TongHopBangD(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            dicKeysTableD.Clear();
            var listKeys = GetAllKeyForTableD(sView, sInfo);

            // First pass, for keys in column BV: the amount is Q in table_1, table_2 and table_3,
            // AD in table_4, and BB in the remaining tables other than table_8.
            for (int iTable = 0; iTable < sInfo.Tables.Count - 1; iTable++) // Lặp qua tất cả bảng
            {
                var currTable = sInfo.Tables[iTable];

                if (currTable.TableName != "table_8")
                {
                    int colKey = -1;
                    int colSum = -1;
                    if (currTable.TableName == "table_1" || currTable.TableName == "table_2" || currTable.TableName == "table_3")
                    {
                        colKey = HTKKFile.ColumnLettersToIndex("BV");
                        colSum = HTKKFile.ColumnLettersToIndex("Q");
                    }
                    else if (currTable.TableName == "table_4")
                    {
                        colKey = HTKKFile.ColumnLettersToIndex("BV");
                        colSum = HTKKFile.ColumnLettersToIndex("AD");
                    }
                    else // tab 5
                    {
                        colKey = HTKKFile.ColumnLettersToIndex("BV");
                        colSum = HTKKFile.ColumnLettersToIndex("BB");
                    }

                    foreach (var key in listKeys)
                    {
                        createKeysTableD(sView, currTable, key, colKey, colSum);
                    }
                }
            }

            // table 1,2,3
            for (int iTable = 0; iTable < sInfo.Tables.Count - 1; iTable++) // Lặp qua tất cả bảng
            {
                var currTable = sInfo.Tables[iTable];
                int colKey = -1;
                int colSum = -1;
                if (currTable.TableName == "table_1" || currTable.TableName == "table_2" || currTable.TableName == "table_3")
                {
                    colKey = HTKKFile.ColumnLettersToIndex("BW");
                    colSum = HTKKFile.ColumnLettersToIndex("BT");

                    // Second pass: adds column BT for rows whose BW holds the key. listKeys mixes
                    // BV and BW keys and each pass matches only its own column, so a key text
                    // found in both columns gets both amounts. Example: a table_1 row with BV "k"
                    // and Q 100 plus a row with BW "k" and BT 20 give 120 for "k".
                    foreach (var key in listKeys)
                    {
                        createKeysTableD(sView, currTable, key, colKey, colSum);
                    }
                }
            }


            HTKKCMCTableInfo currTableD = sInfo.Tables[sInfo.Tables.Count - 1];
            int iRowStartD = currTableD.Location.DataLocationTemplateRowStart;

            //TH1: Bảng lưới chữ D đang có từ 2 dòng trở lên -> luôn xóa các dòng trở đi đến hết. Sau khi xóa mới tính gia trị lũy kế. Giữ lại dòng đầu tiên
            if (currTableD.RowsValues.Count > 1)
                GeneralFunctions.RemoveDataRows(sView, sInfo.Tables.Count - 1, iRowStartD, currTableD.RowsValues.Count - 1, sInfo); // Xóa dòng 2 trở đi

            //TH2: Bảng lưới chữ D đang có 1 dòng
            GeneralFunctions.setDefaultAllTable(sView, currTableD);
            // One row remains after the reset, so a row is inserted at iRowStartD + indexInt - 1
            // for each key after the first; three keys insert two rows.
            var indexInt = 0;
            foreach (KeyValuePair<string, double> item in dicKeysTableD)
            {
                if (indexInt > 0)
                    GeneralFunctions.InsertTableRow(sView, iRowStartD + indexInt - 1, -1, iRowStartD + indexInt - 1, -1, -1, sInfo, sInfo.Tables.Count - 1);
                indexInt++;
            }

            var dateCheck = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
            var indexCotC = 0;
            foreach (KeyValuePair<string, double> item1 in dicKeysTableD)
            {
                // Key parts 0, 2 and 3 fill the row, and part 1 only has to be non-empty for the
                // key to be accepted. Part 2 is the value looked up in the catalogue files, and
                // part 3 is passed to GetTenTmByMaTm with dateCheck.
                var splitKeys = GeneralFunctions.SplitString2(item1.Key, "###");
                var colC = splitKeys[0];
                var colDo = splitKeys[2];
                var colDp = splitKeys[3];
                var value = item1.Value;

                var tentm = GeneralFunctions.GetTenTmByMaTm(colDp, dateCheck);
                // The CQT catalogue is searched for part 2 followed by "###". When the result
                // splits into exactly three parts, parts 1 and 2 fill AH as "code - name" and part
                // 1 alone goes to BN; otherwise both stay empty and AH shows " - ".
                var getDP_BACHAI_CQTHU = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQT_Dia_Ban.xml", "Value", colDo + "###", "Value");
                string malinhVuc_phingach = "";
                string tenLinhVuc_phinngach = "";
                if (!string.IsNullOrEmpty(getDP_BACHAI_CQTHU))
                {
                    var listdptmp = GeneralFunctions.SplitString2(getDP_BACHAI_CQTHU, "###");
                    if (listdptmp.Count == 3)
                    {
                        malinhVuc_phingach = listdptmp[1];
                        tenLinhVuc_phinngach = listdptmp[2];
                    }
                }
                var mathu = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQThu_Dia_Ban.xml", "MaXa", colDo, "MaCQThu");
                var tencqthu = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQThu_Dia_Ban.xml", "MaXa", colDo, "TenCQThu");
                // The deadline depends only on the period and header but is computed for each key;
                // AP receives it as dd/MM/yyyy.
                var hannop = GeneralFunctions.GetHanNopToKhai(PeriodInfo, this._HeaderInfo);
                var madvhc = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_DBHC_Dia_Ban.xml", "MaXa", colDo, "MaDBHC");

                // Rows are written in the dictionary's enumeration order, the same order the
                // insert loop counted, so row n gets the n-th key.
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Value = colC;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Value = tentm;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("I") - 1].Value = value;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = colDp;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Value = colDo;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Value = item1.Key;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = malinhVuc_phingach + " - " + tenLinhVuc_phinngach;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("BN") - 1].Value = malinhVuc_phingach;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = mathu + " - " + tencqthu;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Value = mathu;
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = hannop.ToString("dd/MM/yyyy");
                sView.Cells[iRowStartD + indexCotC - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = madvhc;
                indexCotC++;
            }
        }
        #endregion

        public void TinhCotSttTTDB(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, int iRow)
        {
            // The label goes to column I. When the BL text holds exactly one dot, the number after
            // it picks a letter through GetSttVietnameseLetter. Example: BL "19.3" writes "[19",
            // then the letter for 3, then "]". Text after the dot that is not an integer throws to
            // the caller.
            var colBL = HTKKFile.ColumnLettersToIndex("BL");
            var colBM = HTKKFile.ColumnLettersToIndex("I");

            var colBLVal = sView.Cells[iRow - 1, colBL - 1].Text;
            var splitStrings = colBLVal.Split('.');
            if (splitStrings.Length == 2)
            {
                sView.Cells[iRow - 1, colBM - 1].Value = "[19" + GeneralFunctions.GetSttVietnameseLetter(Convert.ToInt32(splitStrings[1])) + "]";
            }
        }

        public void TinhTongSoThuePhaiNopTNCN_MucA_I_II(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            int[] cellIdChanges = GeneralFunctions.ArrayCellId("B_28");
            // Header check B_28 decides whether the amounts are moved onto the first rows; the
            // per-row copies below happen either way.
            bool isChange = Convert.ToBoolean(sView.Cells[cellIdChanges[1], cellIdChanges[0]].Value);

            double sumIFilIINotLock = 0;
            double sumIFilIILock = 0;

            // The flag is read from column BS, which SetCacDongCon fills from the table's
            // truSoChinh header cell.
            int colL = HTKKFile.ColumnLettersToIndex("BS");
            int colAE = HTKKFile.ColumnLettersToIndex("AE");
            int colBT = HTKKFile.ColumnLettersToIndex("BT");
            int colBL = HTKKFile.ColumnLettersToIndex("BL");
            int colB = HTKKFile.ColumnLettersToIndex("B");

            foreach (var table in sInfo.Tables)
            {
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    var iRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // In every row of table_1 and table_2, AE is copied to BT and BL to B.
                        // Rows whose BS flag is false add their BT to their own table's sum.
                        bool valColB = Convert.ToBoolean(sView.Cells[iRowStart + i - 1, colL - 1].Value);
                        sView.Cells[iRowStart + i - 1, colBT - 1].Value = sView.Cells[iRowStart + i - 1, colAE - 1].Value;
                        sView.Cells[iRowStart + i - 1, colB - 1].Value = sView.Cells[iRowStart + i - 1, colBL - 1].Value;

                        if (!valColB)
                        {
                            var val = Convert.ToDouble(sView.Cells[iRowStart + i - 1, colBT - 1].Value);
                            if (table.TableName == "table_1")
                                sumIFilIINotLock += val;
                            else
                                sumIFilIILock += val;
                        }
                    }
                }
            }

            // When B_28 is not ticked the method stops here, so BT keeps the plain AE values.
            // Because BT is copied from AE on every call, repeated calls never stack the added
            // sums.
            if (!isChange)
                return;

            foreach (var table in sInfo.Tables)
            {
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    var iRowStart = table.Location.DataLocationTemplateRowStart;
                    // Only the first row of each table is adjusted, and only when its own BS flag
                    // is true. Example: in table_1, a first row with BS true and AE 100, plus rows
                    // with BS false and AE 30 and 20, give the first row BT = 150.
                    bool valColB = Convert.ToBoolean(sView.Cells[iRowStart - 1, colL - 1].Value);
                    if (valColB)
                    {
                        if (table.TableName == "table_1")
                            sView.Cells[iRowStart - 1, colBT - 1].Value = Convert.ToDouble(sView.Cells[iRowStart - 1, colBT - 1].Value) + sumIFilIINotLock;
                        else
                            sView.Cells[iRowStart - 1, colBT - 1].Value = Convert.ToDouble(sView.Cells[iRowStart - 1, colBT - 1].Value) + sumIFilIILock;
                    }
                }
            }
        }

        public void ThayDoiTieuMucA(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The ct12 and ct15 code and name cells must exist in the row layout of table_1,
            // table_2 and table_3. For kind "D", table_3 gets the two codes and their names while
            // table_1 and table_2 are cleared; for any other kind it is the reverse.
            foreach (var table in sInfo.Tables)
            {
                //Giá trị mã và tên tiểu mục đổi cho bảng 1 và bảng 2
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    var cellMaTieuMuc = table.RowsInfo.Cells.Find(x => x.Path == "ct12_maTieuMuc");
                    var cellTenTieuMuc = table.RowsInfo.Cells.Find(x => x.Path == "ct12_tenTieuMuc");

                    var cellMaTieuMuc1 = table.RowsInfo.Cells.Find(x => x.Path == "ct15_maTieuMuc");
                    var cellTenTieuMuc1 = table.RowsInfo.Cells.Find(x => x.Path == "ct15_tenTieuMuc");

                    var iRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[iRowStart + i - 1, cellMaTieuMuc.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : this.maTieuMucGTGT;

                        sView.Cells[iRowStart + i - 1, cellTenTieuMuc.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(this.maTieuMucGTGT, TTinChung, PeriodInfo);

                        sView.Cells[iRowStart + i - 1, cellMaTieuMuc1.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : this.maTieuMucTNCN;

                        sView.Cells[iRowStart + i - 1, cellTenTieuMuc1.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(this.maTieuMucTNCN, TTinChung, PeriodInfo);
                    }
                }

                if (table.TableName == "table_3")
                {
                    var cellMaTieuMuc = table.RowsInfo.Cells.Find(x => x.Path == "ct12_maTieuMuc");
                    var cellTenTieuMuc = table.RowsInfo.Cells.Find(x => x.Path == "ct12_tenTieuMuc");

                    var cellMaTieuMuc1 = table.RowsInfo.Cells.Find(x => x.Path == "ct15_maTieuMuc");
                    var cellTenTieuMuc1 = table.RowsInfo.Cells.Find(x => x.Path == "ct15_tenTieuMuc");

                    var iRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[iRowStart + i - 1, cellMaTieuMuc.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : this.maTieuMucGTGT;

                        sView.Cells[iRowStart + i - 1, cellTenTieuMuc.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(this.maTieuMucGTGT, TTinChung, PeriodInfo);

                        sView.Cells[iRowStart + i - 1, cellMaTieuMuc1.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : this.maTieuMucTNCN;

                        sView.Cells[iRowStart + i - 1, cellTenTieuMuc1.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(this.maTieuMucTNCN, TTinChung, PeriodInfo);
                    }
                }
            }
        }
        #region

        public double TimGiamThue_Pl_01_3(FarPoint.Win.Spread.SheetView sView_01_3, HTKKCMCSheetInfo sInfo_01_3, string maMuc_TK, string maNhomNganhNghe_TK)
        {

            if (sInfo_01_3 == null)
                return 0;
            var table = sInfo_01_3.Tables[1];
            int colAA = HTKKFile.ColumnLettersToIndex("AA");
            int colAC = HTKKFile.ColumnLettersToIndex("AC");
            int colH = HTKKFile.ColumnLettersToIndex("H");

            double spreadValue_H_unLock = 0;

            int iRowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                var spreadCellValue_C = sView_01_3.Cells[iRowStart + i - 1, colAC - 1].Text;
                if (spreadCellValue_C != maMuc_TK)
                    continue;

                var spreadAAValue = sView_01_3.Cells[iRowStart + i - 1, colAA - 1].Text;
                if (spreadAAValue != maNhomNganhNghe_TK)
                    continue;

                var spreadValue_H_lock = Convert.ToDouble(sView_01_3.Cells[iRowStart + i - 1, colH - 1].Value);
                spreadValue_H_unLock += spreadValue_H_lock;
            }
            return spreadValue_H_unLock;

        }

        public void tinhCt12_tk(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
            // Column Q of each row becomes BZ minus the matching sheet 3 amount, where the row's
            // BM text is the code used for the match.
            int colL = HTKKFile.ColumnLettersToIndex("Q");
            int colBZ = HTKKFile.ColumnLettersToIndex("BZ");
            int colBM = HTKKFile.ColumnLettersToIndex("BM");

            HTKKCMCSheetInfo sInfo_01_3 = ToKhaiInfo.SheetInfos[3];
            FarPoint.Win.Spread.SheetView sView_01_3 = winFpSpread.Sheets[3];

            foreach (var table in sInfo.Tables)
            {
                var tableName = table.TableName;
                // The method returns at the first table with any other name, so only the table_1,
                // table_2 and table_3 entries before it in the list are recomputed.
                if (tableName != "table_1" && tableName != "table_2" && tableName != "table_3")
                    return;

                // table_1 maps to section "I", table_2 to "II" and table_3 to "III", the values
                // TimGiamThue_Pl_01_3 compares with column AC.
                var pathCheck = tableName == "table_1" ? "I" : tableName == "table_2" ? "II" : tableName == "table_3" ? "III" : String.Empty;

                if (string.IsNullOrEmpty(pathCheck))
                    continue;

                if (table.TableName != tableName)
                    continue;

                //Luôn tính lại cho sheet 01/CNKD-HKD
                var iRowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string maMuc = sView.Cells[iRowStart + i - 1, colBM - 1].Text;
                    double valColF_inTable1_unLock = Convert.ToDouble(sView.Cells[iRowStart + i - 1, colBZ - 1].Value);

                    //Tìm số Doanh thu miễn thuế - gỉam thuế của form 01 salf tính tương ứng 
                    double giamThue = TimGiamThue_Pl_01_3(sView_01_3, sInfo_01_3, pathCheck, maMuc);

                    // Example: BZ 1,000,000 with matching sheet 3 amounts of 200,000 and 50,000
                    // gives Q = 750,000. With no sheet 3 or no match, Q equals BZ. Q is
                    // overwritten on every run, so an earlier entry in it does not survive.
                    sView.Cells[iRowStart + i - 1, colL - 1].Value = valColF_inTable1_unLock - giamThue;
                }
            }
        }

        #endregion
    }
}
