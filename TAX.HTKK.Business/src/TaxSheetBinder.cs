/*
 * Binds, recalculates and validates a two-sheet FarPoint Spread form: sheet 0 holds detail tables
 * whose rows are matched against a catalogue, and sheet 1 holds tables with a header row and typed
 * child rows. GetDMKhoangSan or GetDMKhoangSanNew loads the catalogue from XML into
 * dicDMKhoangSanChiTiet and _dmKSData. AutoBindData_0, CellChange_0 and FinishImportXML read those
 * collections to fill dependent cells and to lock or unlock column AA, so if no loader has run
 * first, every lookup misses. The change handlers react to one edited cell and recompute the cells
 * that depend on it. The validators clear old marks, mark cells pink for errors or yellow for
 * warnings, and colour each sheet's tab by the worst level found; their message texts come from
 * fixed rows of column E on the last sheet.
 */
#region DECLARE NAMESPACE
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using HTKKSerializer;
using HTKKDanhmuc;

using System.Xml.Linq;
using System.Data;
using System.IO;

using FpDanhMuc = FarPoint.Win.Spread.SheetView;
#endregion

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Catalogue caches, click rows and the stored declaration are instance state shared by every
    /// handler, so the handlers of one form work off one instance; column and cell positions sit in
    /// fields near the end of the class.
    /// </summary>
    public class TaxSheetBinder
    {
        #region DECLARE VARIBLE
        //Luu dm chung
        private Dictionary<string, string> dicDMMo = new Dictionary<string, string>();
        //LUU DM CHUNG
        private Dictionary<string, string[]> dicDMKhoangSanChiTiet = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMDonVi; while it holds any entry, the file argument of later calls is
        /// ignored.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Key-to-name view of the same catalogue. Its Count doubles as the already-loaded test for
        /// both GetDMKhoangSan and GetDMKhoangSanNew, so whichever loads first fills it and later
        /// calls to either return it unchanged.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanChiTietTem = new Dictionary<string, string>();
        /// <summary>
        /// Catalogue items whose id has been replaced by the composite key; filled only by
        /// GetDMKhoangSanNew, handed out as the live list by GetItemDm_GetDMKhoangSan and searched
        /// by getDonGia and by the range check in ValidateSheet0.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();

        private Common common = new Common();
        /// <summary>
        /// Relative folder, so File.Exists resolves it against the process's current directory
        /// rather than the executable's folder.
        /// </summary>
        string FOLDER_DM = "..\\InterfaceIni";
        /// <summary>
        /// Last clicked 1-based row per sheet, written by CellClick_0 and CellClick_1.
        /// </summary>
        long rowLastClickSheet0 = 0, rowLastClickSheet1 = 0;
        /// <summary>
        /// Item nodes of DM_MO_KHOANG_SAN.xml, loaded on the first GetDMKhoangSanTuMaMo call and
        /// reused for the life of the instance, so edits to the file after that are not seen.
        /// </summary>
        private XmlNodeList nodeListDmMoKhoangSan = null;

        #endregion

        #region AUTO BIND DATA
        #region XU LY SHEET 0 THEO OBJECT
        /// <summary>
        /// Prepares sheet 0 after its data is placed: stores the declaration, runs
        /// ThayDoiTinhTheoCQT on the header cells, sets the AM_11 flag, fills the PeriodInfo code
        /// and name and the two date cells in row 36, then opens or locks column AA of every detail
        /// row according to the catalogue entry matched by the code in column E.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Kept so ClearData_1 and Refresh_1 can later read SheetInfos[1].
                // Those methods throw on a null reference, which they log, if they run before this
                // bind.
                _ToKhaiInfo = ToKhaiInfo;
                // Header info is fetched again by mst instead of being taken from TTinChung; its
                // two CQT codes drive ThayDoiTinhTheoCQT, which receives the three cell pairs at
                // rows 14, 16 and 18.
                HTKKCMCTTinChungInfo TTinChungLast = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                //Xu ly tinh theo CQT
                GeneralFunctions.ThayDoiTinhTheoCQT(TTinChungLast.maCQTCapCuc, TTinChungLast.maCQTNoiNop,
                                                    sView, PeriodInfo,
                                                    cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa,
                                                    null, null, null, true);
                //gop thong tin Co phu luc
                sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // Reindexes the sheet against the template of sheet 0; the row loop below reads
                // the tables' start rows and row counts afterwards.
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, ToKhaiInfo.SheetInfos[0]);

                // ArrayCellId results are used as [column, row] pairs that index Cells directly,
                // without the minus one applied to ColumnLettersToIndex values.
                int[] cellMa_1 = GeneralFunctions.ArrayCellId("H_36");
                int[] cellTen_1 = GeneralFunctions.ArrayCellId("G_36");

                int[] cellNgayBatDau_1 = GeneralFunctions.ArrayCellId("I_36");
                int[] cellNgayKetThuc_1 = GeneralFunctions.ArrayCellId("Q_36");

                {
                    // Column H receives TenQuyetToan and column G receives MaQuyetToan; both cells
                    // are written only when the code is present.
                    if (string.IsNullOrEmpty(PeriodInfo.MaQuyetToan) == false)
                    {
                        sView.Cells[cellMa_1[1], cellMa_1[0]].Text = PeriodInfo.TenQuyetToan;
                        sView.Cells[cellTen_1[1], cellTen_1[0]].Text = PeriodInfo.MaQuyetToan;
                    }
                    // An empty start date leaves both date cells as they are.
                    if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                    {
                        sView.Cells[cellNgayBatDau_1[1], cellNgayBatDau_1[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                        // The end date is derived from the start date by GetNgayTaiChinhDen, so
                        // the two cells are filled together.
                        sView.Cells[cellNgayKetThuc_1[1], cellNgayKetThuc_1[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                    }
                }
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                int col_2 = HTKKFile.ColumnLettersToIndex("E");
                int col9MaKhoangSan = HTKKFile.ColumnLettersToIndex("AA");
                KeyValuePair<string, string[]> item = new KeyValuePair<string, string[]>();
                for (int iT = 0; iT < tables.Count; iT++)
                {
                    // DataLocationTemplateRowStart is used as a 1-based row number: data row iR of
                    // the table sits at zero-based row iTable + iR - 1. The same arithmetic
                    // appears in every row loop of this class.
                    int iTable = tables[iT].Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = tables[iT].RowsValues;
                    //nếu có check khoáng sản thì mở ra nhập
                    for (int iR = 0; iR < rows.Count; iR++)
                    {
                        // Column E holds element 1 of the catalogue entry, written by CellChange_0
                        // and FinishImportXML, so this pass matches on that element rather than on
                        // the name in column G.
                        string valueCol2Ma = sView.Cells[iTable + iR - 1, col_2 - 1].Text.Trim();
                        // FirstOrDefault on a dictionary returns a default pair with a null Value
                        // when nothing matches, which the null check below catches; when several
                        // entries share element 1, the first in enumeration order is used.
                        item = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[1].ToString() == valueCol2Ma);
                        // Entries from GetDMKhoangSanNew carry the literal "0" in element 5, so
                        // for them only element 1 equal to "1101" opens the cell; entries from
                        // GetDMKhoangSan take element 5 from the file. An unmatched or empty code
                        // locks the cell.
                        if (item.Value != null && item.Value.Length > 5 && (item.Value[5] == "1" || item.Value[1] == "1101"))
                        {
                            // Opening the cell also clears any earlier validation mark on it.
                            sView.Cells[iTable + iR - 1, col9MaKhoangSan - 1].Locked = false;
                            HTKKFile.RemoveValidate(sView, iTable + iR - 1, col9MaKhoangSan - 1, false);
                        }
                        else
                        {
                            // Locking removes the cell's background instead, so a locked AA cell
                            // keeps no colour from earlier runs.
                            sView.Cells[iTable + iR - 1, col9MaKhoangSan - 1].Locked = true;
                            HTKKFile.RemoveValidateBackGround(sView, iTable + iR - 1, col9MaKhoangSan - 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and rethrown, so the caller sees the
                // failure; the other binding, change, validation and import handlers use the same
                // pattern.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region XU LY SHEET 1 THEO OBJECT
        public void AutoBindData_1(FpDanhMuc sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int colMaVanPhong = HTKKFile.ColumnLettersToIndex("C");
                int colTenCoSoDh = HTKKFile.ColumnLettersToIndex("J");
                int col7Cuc = HTKKFile.ColumnLettersToIndex("G");
                int col7MaCuc = HTKKFile.ColumnLettersToIndex("Q");
                int col8MaLinhVuc = HTKKFile.ColumnLettersToIndex("U");
                int col8LinhVuc = HTKKFile.ColumnLettersToIndex("W");
                int col6MaCQT = HTKKFile.ColumnLettersToIndex("S");
                int col6CQT = HTKKFile.ColumnLettersToIndex("X");
                int col10MaRung = HTKKFile.ColumnLettersToIndex("Z");
                int col10Rung = HTKKFile.ColumnLettersToIndex("AB");
                int col9MaHo = HTKKFile.ColumnLettersToIndex("AA");
                int col9Ho = HTKKFile.ColumnLettersToIndex("AC");
                int col11MaKhoangSan = HTKKFile.ColumnLettersToIndex("AE");
                int col11KhoangSan = HTKKFile.ColumnLettersToIndex("AF");
                int col11DVT = HTKKFile.ColumnLettersToIndex("AG");



            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }


        }
        #endregion
        #region XU LY SHEET 2, 3, 4 THEO OBJECT
        public void BindPlaceholderSheet(FpDanhMuc sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }


        }
        #endregion
        #endregion
        #region CELL CHANGE
        /// <summary>
        /// SHEET 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Handles one edit on sheet 0 at 1-based iRow and iCol. It fills columns E, AN, P, V,
            // AA, AO and AL from the catalogue entry named in column G. It keeps AD exclusive with
            // V and AA, and it ends by recomputing the sheet totals.
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int colMaMo = HTKKFile.ColumnLettersToIndex("C");
                // Column AM is the per-row flag compared with IS_MO below.
                int colLock = HTKKFile.ColumnLettersToIndex("AM");
                int col7MaKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col7ChildKS = HTKKFile.ColumnLettersToIndex("E");
                int col8DonVi = HTKKFile.ColumnLettersToIndex("P");
                int col5DonGia = HTKKFile.ColumnLettersToIndex("S");
                int col4SanLuong = HTKKFile.ColumnLettersToIndex("V");
                int col9 = HTKKFile.ColumnLettersToIndex("AA");
                int col10DsThueKhoan = HTKKFile.ColumnLettersToIndex("AD");
                int col9MaDonVi = HTKKFile.ColumnLettersToIndex("AN");
                int col9DonVi = HTKKFile.ColumnLettersToIndex("AO");
                int col6ThueBVMT = HTKKFile.ColumnLettersToIndex("AL");


                int col10ThuePhaiNop = HTKKFile.ColumnLettersToIndex("AR");
                int col10ThuePhaiNopLock = -1;
                // Message for an entry whose element 4 is zero, read from the cell named E_26
                // through GetMessage.
                string msg9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string valueLock = sView.Cells[(int)iRow - 1, colLock - 1].Text.Trim();

                // Rows flagged with IS_MO are left untouched: nothing below runs for them, not
                // even the totals.
                if (valueLock == IS_MO) return;
                if (valueLock == IS_MO) col10ThuePhaiNopLock = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow + 1);//Du lieu moi
                else col10ThuePhaiNopLock = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);// Du lieu cu

                // AD and V are read before anything is written, so the checks near the end test
                // what the user typed, not the values this method sets. A null cell counts as 0.
                object valueCol8 = sView.Cells[(int)iRow - 1, col10DsThueKhoan - 1].Value;
                double valueDubleCol8 = valueCol8 == null ? 0 : ConvertHelpers.ConvertToDouble(valueCol8);

                object valueCol6 = sView.Cells[(int)iRow - 1, col4SanLuong - 1].Value;
                double valueDubleCol6 = valueCol6 == null ? 0 : ConvertHelpers.ConvertToDouble(valueCol6);

                // Column G holds the entry's name; it is compared with element 2 of each catalogue
                // entry after trimming both.
                string valueCol2 = sView.Cells[(int)iRow - 1, col7MaKhoangSan - 1].Text.Trim();

                KeyValuePair<string, string[]> item = new KeyValuePair<string, string[]>();

                FarPoint.Win.Spread.CellType.ComboBoxCellType typeCombo = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                FarPoint.Win.Spread.CellType.ICellType cellType = sView.Cells[(int)iRow - 1, col7MaKhoangSan - 1].CellType;

                if (typeCombo.GetType() == cellType.GetType())
                {
                    string[] items = ((FarPoint.Win.Spread.CellType.ComboBoxCellType)cellType).Items;
                    string[] itemsD = ((FarPoint.Win.Spread.CellType.ComboBoxCellType)cellType).ItemData;
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    for (int da = 0; da < itemsD.Length; da++)
                    {
                        if (!dic.ContainsKey(itemsD[da]))
                            dic.Add(itemsD[da], items[da]);
                    }
                }
                // This lookup matches on element 2, the name, because column G holds the mineral
                // name. AutoBindData_0 and FinishImportXML use other elements or the same one in
                // their own lookups.
                item = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[2].ToString().Trim() == valueCol2);
                // Mở cho nhập 
                if (string.IsNullOrEmpty(item.Key) == false && item.Value.Length > 1)
                {
                    // Element 1 goes to column E, where AutoBindData_0 later looks it up. Element
                    // 7 goes to AN only when the array has more than seven elements, which holds
                    // for GetDMKhoangSanNew's eight-element arrays; otherwise AN is cleared. This
                    // runs for an edit to any column, not only G.
                    sView.Cells[(int)iRow - 1, col7ChildKS - 1].Text = item.Value[1];
                    sView.Cells[(int)iRow - 1, col9MaDonVi - 1].Text = item.Value.Length > 7 ? item.Value[7] : "";
                }
                // A change to column G first resets P, V, AA and AO. A name that is not in the
                // catalogue therefore leaves those cells cleared instead of keeping the old
                // entry's values.
                if (iCol == col7MaKhoangSan)
                {
                    sView.Cells[(int)iRow - 1, col8DonVi - 1].Text = "";
                    sView.Cells[(int)iRow - 1, col4SanLuong - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, col9 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, col9DonVi - 1].Value = 0;

                }
                // Catalogue values are applied only when column G was the edited column and a
                // matching entry exists.
                if (iCol == col7MaKhoangSan && item.Key != null && item.Value.Length > 3)
                {
                    // Element 4 is parsed as an integer with a fallback of 0. A zero marks G pink
                    // with msg9 and returns before SetLaiDongCon and the totals run, which leaves
                    // P, V, AA and AO at the values reset above.
                    if (ConvertHelpers.ConvertToInt(item.Value[4], 0) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col7MaKhoangSan - 1, msg9);
                        return;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col7MaKhoangSan - 1, false);
                    }
                    // Element 3 goes to column P.
                    sView.Cells[(int)iRow - 1, col8DonVi - 1].Text = item.Value[3].ToString();
                    // The price is looked up by the composite key, i.e.
                    // id_ma_thuesuat_giatoithieu_cqtgia, through getDonGia.
                    // The value goes into the output column V, not the price column S.
                    double donGia = getDonGia(item.Key);
                    // item.Key is the same composite string that GetDMKhoangSanNew stores as the
                    // id in _dmKSData, so the exact-match branch of getDonGia finds the entry; a
                    // missing entry or a non-positive price writes 0.
                    sView.Cells[(int)iRow - 1, col4SanLuong - 1].Value = donGia;

                    // Element 4 is written to AA and also to AO; AO keeps the copy that the end of
                    // this method puts back into AA when a value is typed into V.
                    sView.Cells[(int)iRow - 1, col9 - 1].Text = item.Value[4];
                    sView.Cells[(int)iRow - 1, col9DonVi - 1].Text = item.Value[4];

                    // Uses the same open-or-lock rule for column AA as AutoBindData_0 and
                    // FinishImportXML. A change here must be made in all three places.
                    if (item.Value[5] == "1" || item.Value[1] == "1101")
                        sView.Cells[(int)iRow - 1, col9 - 1].Locked = false;
                    else
                        sView.Cells[(int)iRow - 1, col9 - 1].Locked = true;

                    // Element 0, the composite key, goes to AL; ValidateSheet0 reads AL to find
                    // the entry for its range check.
                    sView.Cells[(int)iRow - 1, col6ThueBVMT - 1].Text = item.Value[0];
                }
                // Runs for every edit that reaches this point, passing column G as source and AR
                // as target for the edited row.
                GeneralFunctions.SetLaiDongCon(sView, ToKhaiInfo.SheetInfos[0], 0, (int)iRow, col7MaKhoangSan, col10ThuePhaiNop, 0);

                double valueCol4 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col10DsThueKhoan - 1].Value);
                double valueCol5 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col4SanLuong - 1].Value);
                // AD and V exclude each other: a positive AD typed by the user zeroes AA and V,
                // and a positive V zeroes AD. Zero or negative entries change nothing here.
                if (iCol == col10DsThueKhoan && valueDubleCol8 > 0)
                {
                    sView.Cells[(int)iRow - 1, col9 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, col4SanLuong - 1].Value = 0;
                }
                if (iCol == col4SanLuong && valueDubleCol6 > 0)
                {
                    sView.Cells[(int)iRow - 1, col10DsThueKhoan - 1].Value = 0;
                }

                // AA is restored from its copy in AO when a positive V is typed. Example: entry
                // element 4 is 10, so AA and AO get 10. Typing 500 into AD sets AA and V to 0.
                // Typing 3 into V then zeroes AD and puts 10 back into AA.
                object objCol9 = sView.Cells[(int)iRow - 1, col9DonVi - 1].Value;
                if (iCol == col4SanLuong && valueDubleCol6 > 0)
                {
                    sView.Cells[(int)iRow - 1, col9 - 1].Value = objCol9;
                }

                // Totals are recomputed from the sheet after all the cell writes above.
                TinhTongCot_4_8_9_10(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void SetTenMoDeTongHopKHBS(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table)
        {
            // Returns at once when the table header has no static cells; otherwise the header row
            // comes from the second static cell, and column G of that row supplies the name.
            if (table.Header.StaticCells.Count == 0) return;
            int colLoaiKhoangSan = HTKKFile.ColumnLettersToIndex("AR");
            int colTenMo = HTKKFile.ColumnLettersToIndex("G");

            int passItemInNVHeader = table.Header.StaticCells[1].CellTemplate.RowIndex;
            string tenMo = sView.Cells[passItemInNVHeader - 1, colTenMo - 1].Text.Trim();
            int tableIndex = table.Location.DataLocationTemplateRowStart;
            for (int idx = 0; idx < table.RowsValues.Count; idx++)
            {
                string value = sView.Cells[tableIndex + idx - 1, colLoaiKhoangSan - 1].Text.Trim();
                value = value.Contains(tenMo) ? value : GeneralFunctions.FormatKey2(value, tenMo, " - ");
            }

        }
        /// <summary>
        /// SHEET 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Handles one edit on sheet 1. It refreshes child-row columns through SetLaiDongCon
            // and keeps the table sums of AF and AG current. On a change to the type column F, it
            // also updates the row's lock state and the cells handled by the ThayDoi calls.
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                // Rule message from zero-based row 28, column E of the last sheet; the validators
                // read their messages from the same column at other rows.
                string valueRule = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Index of the table that contains the edited row, used by the sum update below.
                int indexOfTable = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);

                // Header/child column pairs G to AP, Q to AM and AE to AN are refreshed when their
                // header column or the type column F changes; an edit to AF also refreshes the AE
                // pair. Each call passes -1 in its two position arguments.
                if (iCol == colLoai_PL || iCol == col05Header_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sheetInfo, -1, -1, col05Header_PL, col05DongCon_PL, 0);
                }
                if (iCol == colLoai_PL || iCol == col06Header_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sheetInfo, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                }
                if (iCol == colLoai_PL || iCol == col10Header_PL || iCol == colCt11_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sheetInfo, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }

                // After an edit to AE or AF, the AF and AG totals of the edited table are written
                // to zero-based row tableIndex - 2, the row just above the first data row.
                // Example: data starting at 1-based row 50 puts the sums in zero-based row 48,
                // which is 1-based row 49.
                if (iCol == colCt10_PL || iCol == colCt11_PL)
                {
                    int cellCt10SumRow = sheetInfo.Tables[indexOfTable].Header.StaticCells[0].CellTemplate.RowIndex;

                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[indexOfTable];
                    int tableIndex = table.Location.DataLocationTemplateRowStart;

                    double valueCt11Sum = GeneralFunctions.CalculateColSumTable(sView, table, colCt11_PL);
                    sView.Cells[tableIndex - 2, colCt11_PL - 1].Value = valueCt11Sum;

                    double valueCt12Sum = GeneralFunctions.CalculateColSumTable(sView, table, colCt12_PL);
                    sView.Cells[tableIndex - 2, colCt12_PL - 1].Value = valueCt12Sum;
                }


                // AL holds the row's type code. The counters at AL_30 and AL_32 are template cells
                // read as integers, and Convert.ToInt32 turns a null cell into 0.
                object valueMaLoai = sView.Cells[(int)iRow - 1, colMaLoai_PL - 1].Value;
                int countRowHasValue01 = Convert.ToInt32(sView.Cells[cellCountNoiCoVanPhongDh_PL[1], cellCountNoiCoVanPhongDh_PL[0]].Value);
                int countRowHasValue02 = Convert.ToInt32(sView.Cells[cellCountNoiCoLongHoThuyDien_PL[1], cellCountNoiCoLongHoThuyDien_PL[0]].Value);

                if (iCol == colLoai_PL)
                {
                    // Type 01: a counter above 1 marks F pink with the rule message. The two
                    // ThayDoi calls still run for the row, and maCQTCapCuc 82500 also triggers
                    // LockUnLockCol on column S.
                    if (valueMaLoai != null && valueMaLoai.ToString().Trim() == "01")
                    {
                        if (countRowHasValue01 > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colLoai_PL - 1, valueRule);
                        }


                        GeneralFunctions.ThayDoiTinhTheoCQTDangBang(sView, sheetInfo, PeriodInfo,-1, col8_PL, col8Ma_PL, col7_PL, col7Ma_PL, -1, -1, (int)iRow, false);
                        GeneralFunctions.ThayDoiCQTTheoCQTOKyTinhThueDangBang(sView, sheetInfo, PeriodInfo,-1, col9Cuc_PL, col9MaCuc_PL, col9QuanLy_PL, col9MaQuanLy_PL, (int)iRow, false);
                        if (PeriodInfo.maCQTCapCuc == "82500")
                            GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);

                    }
                    // Type 02 calls LockUnLockCol with the same flags on all eight columns S, X,
                    // U, W, Z, AB, AA and AC; type 01 touches S only, and only for that one code.
                    if (valueMaLoai != null && valueMaLoai.ToString().Trim() == "02")
                    {
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8Ma_PL, false, true);

                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7Ma_PL, false, true);


                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9Cuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaCuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9QuanLy_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaQuanLy_PL, false, true);

                    }

                }

                // An edit to column S passes the code in X to ThayDoiCQTTheoTinhDynamic, together
                // with columns Z, AB, AA and AC of the row.
                if (iCol == col8_PL)
                {
                    string valueCot8Ma = sView.Cells[(int)iRow - 1, col8Ma_PL - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, valueCot8Ma, (int)iRow, col9Cuc_PL, col9MaCuc_PL, col9QuanLy_PL, col9MaQuanLy_PL, false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }


        }
        #endregion
        #region CELL CLICK
        /// <summary>
        /// Records the clicked row for sheet 0. Unlike the change handlers, errors here are only
        /// logged, not rethrown.
        /// </summary>
        public void CellClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                rowLastClickSheet0 = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Records the clicked row for sheet 1, with the same log-only error handling.
        /// </summary>
        public void CellClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                rowLastClickSheet1 = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region VALIDATE
        /// <summary>
        /// Runs the sheet 0 checks and then the sheet 1 checks. It returns true whenever it
        /// returns, so the outcome shows only in the marked cells and tab colours; an exception in
        /// either validator propagates to the caller.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            ValidateSheet0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            ValidateSheet1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        #region VALIDATE SHEET 0
        /// <summary>
        /// Re-checks every row of sheet 0's tables. Level 0 means no finding, 1 a warning shown in
        /// yellow and 2 an error shown in pink. Yellow paths keep an existing 2, and the final
        /// level picks the colour of the first tab.
        /// </summary>
        public void ValidateSheet0(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelWarningResult = 0;
            // The starting level is entry 0 of the dictionary, or 0 when that entry is absent; the
            // result is not written back to the dictionary.
            levelWarning.TryGetValue(0, out levelWarningResult);

            try
            {
                ///DECLARE VARIBLE
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                int colMaMo = HTKKFile.ColumnLettersToIndex("C");
                int colCot3GrMotaStandard = HTKKFile.ColumnLettersToIndex("F");
                int col7MaKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col7ChildKS = HTKKFile.ColumnLettersToIndex("E");
                // AL holds the composite key that CellChange_0 writes.
                int coLock = HTKKFile.ColumnLettersToIndex("AL");
                int col8DonVi = HTKKFile.ColumnLettersToIndex("P");
                int col5DonGia = HTKKFile.ColumnLettersToIndex("S");
                int col4SanLuong = HTKKFile.ColumnLettersToIndex("V");
                int col9 = HTKKFile.ColumnLettersToIndex("AA");
                int col10DsThueKhoan = HTKKFile.ColumnLettersToIndex("AD");
                // AO holds the copy of element 4 that CellChange_0 writes; a filled G with an
                // empty or zero AO is an error below.
                int col6ThueBVMT = HTKKFile.ColumnLettersToIndex("AO");
                // AP is the first of the three columns compared in the duplicate check.
                int col10ThuePhaiNopLock = HTKKFile.ColumnLettersToIndex("AP");

                // Messages come from zero-based rows 18, 32, 35 and 25 of column E on the last
                // sheet.
                string msg0 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg11 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                {
                    #region XU LY CHE DO KE KHAI TINH THUE
                    HTKKCMCTTinChungInfo TTinChungLast = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                    // A true result from CheckTinhTheoCQT on the header cells sets the level to 2
                    // before any row is examined.
                    if (GeneralFunctions.CheckTinhTheoCQT(TTinChungLast.maCQTCapCuc, TTinChungLast.maCQTNoiNop,
                                                    sView, PeriodInfo,
                                                    cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa,
                                                    null, null, null, true, false)) levelWarningResult = 2;
                    #endregion

                }
                ///DECLARE VARIBLE
                Dictionary<int, int> dicTables = new Dictionary<int, int>();

                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;

                for (int iT = 0; iT < tables.Count; iT++)
                {
                    int iTable = tables[iT].Location.DataLocationTemplateRowStart;

                    // Set once any row of table 01_TAIN_1 holds data; after that table's rows are
                    // checked, it decides whether the header cell in column G must be filled.
                    bool IsHas = false;
                    List<HTKKCMCRowValue> rows = tables[iT].RowsValues;
                    for (int iR = 0; iR < rows.Count; iR++)
                    {
                        //Remove du lieu 

                        HTKKFile.RemoveValidate(sView, iTable + iR - 1, col7MaKhoangSan - 1, false);
                        // Old marks on G, S and V of the row and on the header's G cell are
                        // removed before the checks, so each run shows only current findings for
                        // those cells.
                        HTKKFile.RemoveValidate(sView, iTable + iR - 1, col5DonGia - 1, false);
                        HTKKFile.RemoveValidate(sView, iTable + iR - 1, col4SanLuong - 1, false);
                        HTKKFile.RemoveValidate(sView, iTable - 2, col7MaKhoangSan - 1, false);

                        string valueCol7 = sView.Cells[iTable + iR - 1, col7MaKhoangSan - 1].Text.Trim();
                        string valueCol8DonVi = sView.Cells[iTable + iR - 1, col8DonVi - 1].Text.Trim();
                        double valueCol5DonGia = Convert.ToDouble(sView.Cells[iTable + iR - 1, col5DonGia - 1].Value);
                        double valueCol4SanLuong = Convert.ToDouble(sView.Cells[iTable + iR - 1, col4SanLuong - 1].Value);
                        double valueCol10DsThueKhoan = Convert.ToDouble(sView.Cells[iTable + iR - 1, col10DsThueKhoan - 1].Value);
                        double valueCol9 = Convert.ToDouble(sView.Cells[iTable + iR - 1, col9 - 1].Value);
                        object valueColCol9Ma = sView.Cells[iTable + iR - 1, col6ThueBVMT - 1].Value;
                        string valueColCol9MaLock = sView.Cells[iTable + iR - 1, col10ThuePhaiNopLock - 1].Text.Trim();


                        if (IsHas == false && tables[iT].TableName == "01_TAIN_1")
                        {
                            if (!string.IsNullOrEmpty(valueCol7) || string.IsNullOrEmpty(valueCol8DonVi) == false || valueCol5DonGia != 0 || valueCol4SanLuong != 0
                                || valueCol10DsThueKhoan != 0 || valueCol9 != 0)
                            {
                                IsHas = true;
                            }
                        }
                        // The AM_11 flag, written by AutoBindData_0, ClearData_1 and Refresh_1,
                        // and the value at AM_12 are read again for every row.
                        int coPhuLuc = Convert.ToInt32(sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value);

                        // check co phu luc va ma so bien van phòng đại diện
                        int coCode5Digit = Convert.ToInt32(sView.Cells[cellCoMaV5[1], cellCoMaV5[0]].Value);

                        // Positive values in S, V or AD without a name in G are an error.
                        if (string.IsNullOrEmpty(valueCol7) && (valueCol5DonGia > 0 || valueCol4SanLuong > 0 || valueCol10DsThueKhoan > 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iTable + iR - 1, col7MaKhoangSan - 1, msg0);
                            levelWarningResult = 2;
                        }
                        // With AM_11 at 1 and AM_12 at zero, column G of every row is marked,
                        // whether or not the row holds data.
                        if (coPhuLuc == 1 && coCode5Digit == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iTable + iR - 1, col7MaKhoangSan - 1, msg9);
                            levelWarningResult = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol7) == false && (valueColCol9Ma == null
                            || (valueColCol9Ma != null && Convert.ToDouble(valueColCol9Ma) == 0)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iTable + iR - 1, col7MaKhoangSan - 1, msg11);
                            levelWarningResult = 2;
                        }


                        //Validate khoang san
                        if (!string.IsNullOrEmpty(valueCol7))
                        {
                            List<int> indexsEqualLever_3 = new List<int>();
                            indexsEqualLever_3.Add(col10ThuePhaiNopLock);
                            indexsEqualLever_3.Add(col7MaKhoangSan);
                            indexsEqualLever_3.Add(col4SanLuong);
                            List<string> valueEqualLever_3 = new List<string>();
                            valueEqualLever_3.Add(valueColCol9MaLock);
                            valueEqualLever_3.Add(valueCol7);
                            valueEqualLever_3.Add(valueCol4SanLuong.ToString());
                            // Rows of the same table with equal AP, G and V count as duplicates,
                            // with V passed as the string form of its double. More than one match,
                            // the row itself included, marks both G and V.
                            List<int> dulieukhoangsantrua = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tables[iT], indexsEqualLever_3, valueEqualLever_3);

                            if (dulieukhoangsantrua.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iTable + iR - 1, col7MaKhoangSan - 1, msg10, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, iTable + iR - 1, col4SanLuong - 1, msg10, 0);
                                levelWarningResult = 2;
                            }
                        }




                        // A zero S with a filled G is only a warning.
                        if (valueCol5DonGia == 0 && !string.IsNullOrEmpty(valueCol7))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, iTable + iR - 1, col5DonGia - 1, msg0);
                            if (levelWarningResult != 2) levelWarningResult = 1;
                        }

                        //Kiem tra ngoai quy dinh
                        string valueCol2ID = sView.Cells[iTable + iR - 1, coLock - 1].Text.Trim();
                        if (!HTKKFormater.isNullString(valueCol2ID))
                        {
                            // The range check runs only when _dmKSData holds items, AD is zero and
                            // V is non-zero. The entry used is the first one whose id contains the
                            // AL text.
                            if (_dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valueCol10DsThueKhoan, ".") == 0 && ConvertHelpers.ToNumber(valueCol4SanLuong, ".") != 0)
                            {
                                bool isCheck = true;
                                CatalogItem matchItem = _dmKSData.Find(delegate(CatalogItem x)
                                {
                                    return x.id.Contains(valueCol2ID);
                                });
                                if (matchItem != null)
                                {
                                    if (isCheck == true && !string.IsNullOrEmpty(matchItem.giatoithieu) && !string.IsNullOrEmpty(matchItem.giatoida))
                                    {
                                        // The lower bound is giatoithieu minus 20 percent and
                                        // gives an error; the upper bound is giatoida and gives a
                                        // warning. Example: giatoithieu 1000 and giatoida 5000 put
                                        // the error threshold at 800, so V = 750 is pink and V =
                                        // 6000 is yellow. Both bounds must be non-empty for either
                                        // check to run.
                                        if (ConvertHelpers.ToNumber(valueCol4SanLuong, ".") < ConvertHelpers.ToNumber(matchItem.giatoithieu, ".") - ConvertHelpers.ToNumber(matchItem.giatoithieu, ".") * 20 / 100)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iTable + iR - 1, col4SanLuong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")));
                                            levelWarningResult = 2;
                                        }
                                        if (ConvertHelpers.ToNumber(valueCol4SanLuong, ".") > ConvertHelpers.ToNumber(matchItem.giatoida, "."))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, iTable + iR - 1, col4SanLuong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                                            if (levelWarningResult != 2) levelWarningResult = 1;
                                        }
                                    }
                                }
                            }
                        }


                    }

                    // After its rows, table 01_TAIN_1 requires its header cell, G at zero-based
                    // row iTable - 2, whenever any of its rows held data.
                    if (tables[iT].TableName == "01_TAIN_1")
                    {
                        string valueCol7 = sView.Cells[iTable - 2, col7MaKhoangSan - 1].Text.Trim();
                        if (string.IsNullOrEmpty(valueCol7) && IsHas == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iTable - 2, col7MaKhoangSan - 1, msg0);
                            levelWarningResult = 2;
                        }
                    }
                }
                ///SET MAU SHEET
                if (levelWarningResult == 2)
                {
                    // Tab colour reflects the final level: pink for 2, yellow for 1, white
                    // otherwise.
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                }
                else if (levelWarningResult == 1)
                {
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                }
                else
                {
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region VALIDATE SHEET 1
        /// <summary>
        /// Checks sheet 1's tables: each header's name, its code in Q and its value in AF, and each
        /// child row's required and duplicate values. It uses the same 0/1/2 levels and colours as
        /// ValidateSheet0, applied to the second tab.
        /// </summary>
        public void ValidateSheet1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelWarningResult = 0;
            // Starting level from dictionary entry 1, or 0 when absent.
            levelWarning.TryGetValue(1, out levelWarningResult);

            try
            {
                ///DECLARE VARIBLE
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                // Without sheet 1 data the method returns before clearing or colouring anything,
                // so tab 1 keeps its previous colour.
                if (ToKhaiInfo.SheetInfos[1] == null) return;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int colMaMoChung = HTKKFile.ColumnLettersToIndex("F");
                int coLock = HTKKFile.ColumnLettersToIndex("AL");

                int colMaNVHeader = HTKKFile.ColumnLettersToIndex("C");
                int colTenMO = HTKKFile.ColumnLettersToIndex("G");
                int col5MaLoai = HTKKFile.ColumnLettersToIndex("Q");
                int col5Loai = HTKKFile.ColumnLettersToIndex("U");
                int col7MaVanPhong = HTKKFile.ColumnLettersToIndex("W");
                int col7VanPhong = HTKKFile.ColumnLettersToIndex("S");
                int col5MST = HTKKFile.ColumnLettersToIndex("X");
                int col8MST = HTKKFile.ColumnLettersToIndex("Z");
                int col6MaMo = HTKKFile.ColumnLettersToIndex("AB");
                int col6Mo = HTKKFile.ColumnLettersToIndex("AA");
                int col10MaVanPhong = HTKKFile.ColumnLettersToIndex("AC");
                int col10VanPhong = HTKKFile.ColumnLettersToIndex("AE");
                int col9ThuePhaiNop = HTKKFile.ColumnLettersToIndex("AF");
                int col9ThuePhaiNopLock = HTKKFile.ColumnLettersToIndex("AG");
                int colTNTyLeDieuTiet = HTKKFile.ColumnLettersToIndex("AP");
                int coTNSanLuongTinhThue = HTKKFile.ColumnLettersToIndex("AO");

                // Messages from zero-based rows 18, 12, 27, 31, 30, 29, 33, 34 and 36 of column E
                // on the last sheet.
                string msg0 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg8 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg60 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[34, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msg150 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // A first pass clears marks on every data-row cell listed in RowsInfo and on every
                // header static cell of all tables before any table is checked. A mark set by a
                // later check is therefore not erased by another table's clearing.
                foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    // Xoa du lieu dong con
                    int tableIndex = table.Location.DataLocationTemplateRowStart;
                    for (int idx = 0; idx < table.RowsValues.Count; idx++)
                    {
                        foreach (HTKKCMCTableCellInfo cellInRow in table.RowsInfo.Cells)
                        {
                            HTKKFile.RemoveValidate(sView, tableIndex + idx - 1, cellInRow.CellTemplate.ColIndex - 1, true);
                        }
                    }
                    // xoa header
                    int passItemInNVHeader = table.Header.StaticCells[1].CellTemplate.RowIndex;
                    {
                        foreach (HTKKCMCCellInfo cellInHeader in table.Header.StaticCells)
                        {
                            // The clearing pass takes the header row from the second static cell,
                            // while the checks below use the first static cell's row.
                            HTKKFile.RemoveValidate(sView, passItemInNVHeader - 1, cellInHeader.CellTemplate.ColIndex - 1, true);
                        }
                    }
                }
                foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    int tableIndex = table.Location.DataLocationTemplateRowStart;
                    int passItemInNVHeader = table.Header.StaticCells[0].CellTemplate.RowIndex;
                    string valueColMaMo = sView.Cells[passItemInNVHeader - 1, colTenMO - 1].Text.Trim();
                    // Collects the rows across all tables of sheet 1 whose header G equals this
                    // one; more than one hit means the name is used by more than one table.
                    List<int> indexs = GeneralFunctions.GetRowIndexInSViewByCompareHeader(sView, ToKhaiInfo.SheetInfos[1].Tables, colTenMO, valueColMaMo);
                    // Only the first failing header condition is marked: empty name, name used by
                    // more than one table, fewer than two rows, or no row of type 01 or none of
                    // type 02. Example: a table with three rows, all of type 01, fails the last
                    // test and gets msg2.
                    if (string.IsNullOrEmpty(valueColMaMo.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, colTenMO - 1, msg0);
                        levelWarningResult = 2;
                    }
                    else if (indexs.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, colTenMO - 1, msg60);
                        levelWarningResult = 2;
                    }
                    else if (table.RowsValues.Count < 2)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, colTenMO - 1, msg2);
                        levelWarningResult = 2;
                    }
                    else if (table.RowsValues.Count >= 2)
                    {
                        List<int> indexs01 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colMaLoai_PL, "01");
                        List<int> indexs02 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colMaLoai_PL, "02");
                        if (indexs01.Count < 1 || indexs02.Count < 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, colTenMO - 1, msg2);
                            levelWarningResult = 2;
                        }
                    }



                    // Empty Q gives msg0. A non-empty value gets msg7 when it has 5 characters and
                    // fails CheckMaSoThue5So, when it has 10, 13 or 14 characters and fails
                    // CheckMaSoThue, or when it has any other length. Example: an 8-character
                    // value gets msg7 without either check running.
                    object valueCol4 = sView.Cells[passItemInNVHeader - 1, col5MaLoai - 1].Value;
                    if (valueCol4 == null || (string.IsNullOrEmpty(valueCol4.ToString().Trim())))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, col5MaLoai - 1, msg0);
                        levelWarningResult = 2;
                    }
                    else if (valueCol4 != null && string.IsNullOrEmpty(valueCol4.ToString().Trim()) == false && valueCol4.ToString().Trim().Length == 5 && ValidateBase.CheckMaSoThue5So(valueCol4.ToString().Trim()) == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, col5MaLoai - 1, msg7);
                        levelWarningResult = 2;

                    }
                    else if (valueCol4 != null && string.IsNullOrEmpty(valueCol4.ToString().Trim()) == false && (valueCol4.ToString().Trim().Length == 10 || valueCol4.ToString().Trim().Length == 13 || valueCol4.ToString().Trim().Length == 14) && ValidateBase.CheckMaSoThue(valueCol4.ToString().Trim()) == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, col5MaLoai - 1, msg7);
                        levelWarningResult = 2;
                    }
                    else if (valueCol4 != null && string.IsNullOrEmpty(valueCol4.ToString().Trim()) == false && valueCol4.ToString().Trim().Length != 5 && valueCol4.ToString().Trim().Length != 10 && valueCol4.ToString().Trim().Length != 13 && valueCol4.ToString().Trim().Length != 14)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, col5MaLoai - 1, msg7);
                        levelWarningResult = 2;
                    }

                    // The header's AF must equal exactly 100; an empty cell converts to 0 and is
                    // marked with msg6, as is 99.5.
                    double valueCol6 = Convert.ToDouble(sView.Cells[passItemInNVHeader - 1, col9ThuePhaiNop - 1].Value);
                    if (valueCol6 != 100)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, col9ThuePhaiNop - 1, msg6);
                        levelWarningResult = 2;
                    }

                    tableIndex = table.Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = table.RowsValues;
                    for (int iR = 0; iR < rows.Count; iR++)
                    {
                        string valueColMaLoai = sView.Cells[tableIndex + iR - 1, colMaLoai_PL - 1].Text.Trim();
                        string valueCol5Loai = sView.Cells[tableIndex + iR - 1, colLoai_PL - 1].Text.Trim();
                        string valueColMaNV = sView.Cells[tableIndex + iR - 1, colMaNVHeader - 1].Text.Trim();
                        string valueColTenMo = sView.Cells[tableIndex + iR - 1, colTenMO - 1].Text.Trim();
                        string valueColLoaiChiTiet = sView.Cells[tableIndex + iR - 1, col5Loai - 1].Text.Trim();
                        string valueCol7VanPhong = sView.Cells[tableIndex + iR - 1, col7VanPhong - 1].Text.Trim();
                        string valueCol5MST = sView.Cells[tableIndex + iR - 1, col5MST - 1].Text.Trim();
                        string valueCol8MST = sView.Cells[tableIndex + iR - 1, col8MST - 1].Text.Trim();
                        string valueCol6Mo = sView.Cells[tableIndex + iR - 1, col6Mo - 1].Text.Trim();
                        double valueCol10VanPhong = Convert.ToDouble(sView.Cells[tableIndex + iR - 1, col10VanPhong - 1].Value);
                        double valueCol9ThuePhaiNop = Convert.ToDouble(sView.Cells[tableIndex + iR - 1, col9ThuePhaiNop - 1].Value);
                        string valueColTyLeDieuTiet = sView.Cells[tableIndex + iR - 1, colTNTyLeDieuTiet - 1].Text.Trim();
                        string valueColSanLuongTinhThue = sView.Cells[tableIndex + iR - 1, coTNSanLuongTinhThue - 1].Text.Trim();


                        // F and AL must both be filled; the mark goes on F.
                        if (string.IsNullOrEmpty(valueCol5Loai) || string.IsNullOrEmpty(valueColMaLoai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, colLoai_PL - 1, msg0);
                            levelWarningResult = 2;
                        }
                        // U, S, Z and AA are required only while the cell is unlocked, so the lock
                        // state set by CellChange_1 and LockCell decides which of them apply to a
                        // row.
                        if (string.IsNullOrEmpty(valueColLoaiChiTiet) && sView.Cells[tableIndex + iR - 1, col5Loai - 1].Locked == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col5Loai - 1, msg0);
                            levelWarningResult = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol7VanPhong) && sView.Cells[tableIndex + iR - 1, col7VanPhong - 1].Locked == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col7VanPhong - 1, msg0);
                            levelWarningResult = 2;
                        }

                        // Check so lieu có trung dong VPDH va 2 dong Long Ho thuy dien
                        List<int> indexs01 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, coLock, "01");
                        if (indexs01.Count > 0)
                        {

                            string valueCol9_vpdh = sView.Cells[indexs01[0] - 1, col5MST - 1].Text.Trim();
                            if (string.IsNullOrEmpty(valueCol9_vpdh) == false)
                            {
                                List<int> dulieutrualonghothuydien = new List<int>();
                                dulieutrualonghothuydien.Add(coLock);
                                dulieutrualonghothuydien.Add(col5MST);

                                List<string> valuedulieutrualonghothuydien = new List<string>();
                                valuedulieutrualonghothuydien.Add("02");
                                valuedulieutrualonghothuydien.Add(valueCol9_vpdh);

                                List<int> indexs_long_hothuydien = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, dulieutrualonghothuydien, valuedulieutrualonghothuydien);

                                if (indexs_long_hothuydien.Count > 0)
                                {
                                    foreach (int r in indexs_long_hothuydien)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, r - 1, col7VanPhong - 1, msg5, 0);
                                        levelWarningResult = 2;
                                    }
                                }


                            }
                        }

                        if (string.IsNullOrEmpty(valueCol8MST) && sView.Cells[tableIndex + iR - 1, col8MST - 1].Locked == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col8MST - 1, msg0);
                            levelWarningResult = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol6Mo) && sView.Cells[tableIndex + iR - 1, col6Mo - 1].Locked == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col6Mo - 1, msg0);
                            levelWarningResult = 2;
                        }

                        // check so lieu trung trong bang
                        if (!string.IsNullOrEmpty(valueColTyLeDieuTiet))
                        {
                            List<int> dulieukhoangsantrua = new List<int>();
                            dulieukhoangsantrua.Add(colTNTyLeDieuTiet);
                            dulieukhoangsantrua.Add(coTNSanLuongTinhThue);
                            dulieukhoangsantrua.Add(col5Loai);
                            dulieukhoangsantrua.Add(col7VanPhong);
                            dulieukhoangsantrua.Add(col8MST);
                            dulieukhoangsantrua.Add(col6Mo);

                            List<string> valuedulieukhoangsantrua = new List<string>();
                            valuedulieukhoangsantrua.Add(valueColTyLeDieuTiet);
                            valuedulieukhoangsantrua.Add(valueColSanLuongTinhThue);
                            valuedulieukhoangsantrua.Add(valueColLoaiChiTiet);
                            valuedulieukhoangsantrua.Add(valueCol7VanPhong);
                            valuedulieukhoangsantrua.Add(valueCol8MST);
                            valuedulieukhoangsantrua.Add(valueCol6Mo);

                            List<int> indexsCheckTrung = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, dulieukhoangsantrua, valuedulieukhoangsantrua);

                            if (indexsCheckTrung.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, colTenMO - 1, msg150, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, passItemInNVHeader - 1, col5MaLoai - 1, msg150, 0);

                                HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col5Loai - 1, msg150, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col7VanPhong - 1, msg150, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col8MST - 1, msg150, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, tableIndex + iR - 1, col6Mo - 1, msg150, 0);
                                levelWarningResult = 2;
                            }
                        }
                    }
                }

                ///SET MAU SHEET
                if (levelWarningResult == 2)
                {
                    // Second tab coloured by the final level.
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                }
                else if (levelWarningResult == 1)
                {
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                }
                else
                {
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion

        #region SUPPORT FUNCTION
        /// <summary>
        /// Returns the child code/name pairs listed under the Item whose Value is maMo and tenMo
        /// joined by ###. A missing file on the first call returns null, and no matching Item
        /// returns an empty dictionary. An exception is logged, and the method then returns the
        /// pairs gathered so far.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanTuMaMo(string maMo, string tenMo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                string pathXml = FOLDER_DM + "\\DM_MO_KHOANG_SAN.xml";
                if (nodeListDmMoKhoangSan == null)
                {
                    XmlDocument doc = new XmlDocument();
                    // A null XmlResolver stops the document from fetching external resources such
                    // as a DTD; the other loaders below set it the same way.
                    doc.XmlResolver = null;
                    // The file check runs only while the cache is empty; once nodes are cached,
                    // later calls do not touch the file.
                    if (!System.IO.File.Exists(pathXml)) return null;
                    doc.Load(pathXml);
                    nodeListDmMoKhoangSan = doc.GetElementsByTagName("Item");
                }

                // Exact, case-sensitive match. Example: maMo M1 and tenMo Abc match an Item whose
                // Value is M1###Abc. An Item without a Value attribute makes the search throw and
                // ends in the catch.
                XmlNode nodeSearchByMa = Enumerable.Cast<XmlNode>(nodeListDmMoKhoangSan).FirstOrDefault(n => n.Attributes["Value"].InnerText == maMo + "###" + tenMo);
                if (nodeSearchByMa == null)
                    return dict;
                foreach (XmlNode nodeChild in nodeSearchByMa.ChildNodes)
                {
                    // Each child Value is trimmed and split on ###: part 0 is the key and part 1
                    // the name. Example: " K1###Name1 " gives key K1 and name Name1. A repeated
                    // key keeps its first name, and a value without ### throws, leaving the
                    // dictionary as filled so far.
                    string attr = nodeChild.Attributes["Value"].Value.Trim();
                    string[] valueArrs = Regex.Split(attr, "###");
                    string maKS = valueArrs[0];
                    string tenKS = valueArrs[1];
                    if (!dict.ContainsKey(maKS))
                    {
                        dict.Add(maKS, tenKS);
                    }
                }
                return dict;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return dict;
            }
        }
        /// <summary>
        /// Returns the ma attribute of the entry named tenKhoangSan under the entry whose ma is
        /// maMo. The file is read on every call. Only the first dm_mo_khoang_san element is
        /// searched, because each branch of the loop body returns. Null means a missing file or no
        /// match, and an empty string means no such element or an exception, so callers must treat
        /// both as not found.
        /// </summary>
        public string GetMaKhoangSan(string maMo, string tenKhoangSan)
        {
            try
            {
                string pathXml = FOLDER_DM + "\\DM_MO_KHOANG_SAN.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!System.IO.File.Exists(pathXml)) return null;
                doc.Load(pathXml);
                XmlNodeList listNodesTax = doc.GetElementsByTagName("dm_mo_khoang_san");
                foreach (XmlNode node in listNodesTax)
                {
                    // A child lacking a ma attribute makes the search throw, which ends in the
                    // catch with an empty string.
                    XmlNode nodeSearchByMa = Enumerable.Cast<XmlNode>(node.ChildNodes).FirstOrDefault(n => n.Attributes["ma"].InnerText == maMo);
                    if (nodeSearchByMa == null) return null;

                    XmlNode nodeSearchByTen = Enumerable.Cast<XmlNode>(nodeSearchByMa.ChildNodes).FirstOrDefault(n => n.Attributes["ten"].InnerText == tenKhoangSan);
                    if (nodeSearchByTen == null) return null;
                    return nodeSearchByTen.Attributes["ma"].Value.Trim();
                }
                return "";

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return "";
            }
        }
        //Tan nguyen moi
        private List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// Loads the catalogue from one file of Cell elements. Each Value is split on ###, and
        /// entries whose last part is "1" are kept, keyed by part 1 with part 2 as name. Example:
        /// X###K1###Name1###1 gives key K1. A duplicate part 1 or a Value with fewer than three
        /// parts throws, and the catch returns null with the fields unchanged, since they are
        /// assigned only after the whole file parses.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Returns the cached names, whichever loader filled them and whatever pathFile is
                // passed.
                if (dicDMKhoangSanChiTietTem.Count > 0)
                    return dicDMKhoangSanChiTietTem;
                //Lay du lieu khoang san
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                //Lay tu file Them moi tai nguyen
                Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] valueArrs = Regex.Split(value, "###");
                    string valueID = valueArrs[1];
                    string valueTen = valueArrs[2];
                    if (valueArrs[valueArrs.Length - 1] == "1")
                    {
                        dicTemp.Add(valueID, valueTen);
                        dic.Add(valueID, valueArrs);
                    }
                }
                dicDMKhoangSanChiTiet = dic;
                dicDMKhoangSanChiTietTem = dicTemp;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }


        }
        //Tan nguyen moi
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            // Builds the catalogue from several sources: new-format files give items through a
            // config entry, and old-format files give items from Cell values. Matching price
            // entries split items by cqtgia, and items that share a name are merged. Each
            // remaining item is stored under a composite key in dicDMKhoangSanChiTiet,
            // dicDMKhoangSanChiTietTem and _dmKSData.
            try
            {
                if (dicDMKhoangSanChiTietTem.Count > 0)
                    return dicDMKhoangSanChiTietTem;
                // _dmKSData is reset before the path check, so a call with no paths leaves it
                // empty.
                _dmKSData = new List<CatalogItem>();
                CatalogItem iT;
                List<CatalogItem> dos = new List<CatalogItem>();
                //Lay du lieu khoang san
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                //Lay tu file Them moi tai nguyen
                Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                Serializer se = new Serializer();

                if (pathDms == null || pathDms.Count == 0) return null;

                foreach (PathDm pathDm in pathDms)
                {
                    #region
                    if (pathDm == null)
                    {
                        continue;
                    }
                    // New-format entries: record their price files, then read the config and data
                    // files.
                    if (pathDm.dmNew)
                    {
                        // Lấy dữ liệu đơn giá tính
                        if (pathDm.pathDonGiaTinh != null && pathDm.pathDonGiaTinh.Count > 0)
                        {

                            foreach (string da in pathDm.pathDonGiaTinh)
                            {
                                string di = pathDonGiaTinh.Find(delegate(string o)
                                {
                                    return o.Equals(da);
                                });
                                if (HTKKFormater.isNullString(di))
                                    pathDonGiaTinh.Add(da);
                            }

                        }
                        // Entries without a data path or a config fallback path are skipped, after
                        // their price paths are recorded.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        // The config comes from pathSaveDataFile when that file exists, otherwise
                        // from pathSaveInt.
                        string file = pathDm.pathSaveDataFile;
                        if (!System.IO.File.Exists(file))
                            file = pathDm.pathSaveInt;
                        string xmlString = System.IO.File.ReadAllText(file);
                        dmconfig config = se.Deserialize<dmconfig>(xmlString);

                        xmlString = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm = se.Deserialize<danhmuc>(xmlString);
                        // Only a non-empty item list with a non-empty config is used; otherwise
                        // this entry adds nothing.
                        if (dm != null && dm.items.Count > 0 && config != null && config.dmcfs.Count > 0)
                        {
                            List<CatalogItem> items = dm.items;
                            CatalogConfigEntry cf = null;
                            // The first config entry whose type equals the list's type applies.
                            foreach (CatalogConfigEntry c in config.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(c.type) && c.type.Equals(dm.type))
                                {
                                    cf = c;
                                    break;
                                }
                            }
                            // A missing config entry, or one without cells, abandons the whole
                            // call with null even if other paths were already read; the
                            // dictionaries keep their earlier contents.
                            if (cf == null || cf.cells == null || cf.cells.Count == 0)
                                return null;
                            //Xu ly cf
                            for (int i = 0; i < items.Count; i++)
                            {

                                iT = items[i];

                                // An empty active string keeps every item; otherwise an item is
                                // kept only when ~id~ occurs in it. Example: active ~3~7~ keeps
                                // ids 3 and 7 but not 37, because ~37~ does not occur.
                                if (HTKKFormater.isNullString(cf.active))
                                {
                                    dos.Add(iT);
                                }
                                else
                                {
                                    if (cf.active.IndexOf("~" + iT.id + "~") > -1)
                                    {
                                        dos.Add(iT);
                                    }
                                }



                            }
                        }
                    }
                    else
                    {
                        // Old-format entries: when pathSaveDataFileOld does not exist,
                        // pathSaveIntOld is read instead, and Cell values whose last part is "1"
                        // become items.
                        string file = pathDm.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(file))
                            file = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(file);
                        XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] valueArrs = Regex.Split(value, "###");
                            //id, ma, ten ,dvt, %
                            if (valueArrs[valueArrs.Length - 1] == "1")
                            {
                                CatalogItem temp = new CatalogItem();
                                temp.id = valueArrs[0];
                                temp.ma = valueArrs[1];
                                temp.ten = valueArrs[2];
                                temp.dvt = valueArrs[3];
                                temp.thuesuat = valueArrs[4];
                                dos.Add(temp);
                            }
                        }
                    }
                    #endregion

                }
                int i_vt = 0;
                if (dos != null && dos.Count > 0)
                {
                    #region Check Tai nguyen dua tren don gia tinh

                    // Each item that appears in the list returned by getDmTaiNguyenForTinh is
                    // replaced by one copy per matching entry, each copy carrying that entry's
                    // cqtgia.
                    List<CatalogItem> timsReturnByDato = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);

                    // The expansion works on a deep copy, so the loop can read dos while dosTemp
                    // changes.
                    List<CatalogItem> dosTemp = Serializer.DeepCopy(dos);
                    if (timsReturnByDato != null && timsReturnByDato.Count > 0)
                    {
                        foreach (CatalogItem ivt in dos)
                        {
                            List<CatalogItem> timeX = timsReturnByDato.FindAll(delegate(CatalogItem item)
                            {
                                return item.id.Equals(ivt.id);
                            });
                            if (timeX != null && timeX.Count > 0)
                            {
                                CatalogItem da = dosTemp.Find(delegate(CatalogItem item)
                                {
                                    return item.id == ivt.id;
                                });
                                // The copies go in at the original item's position in dosTemp.
                                // Example: item id 5 at index 2 with two matching entries becomes
                                // two items at indices 2 and 3, and the items after it move down
                                // by one.
                                int inde = dosTemp.FindIndex(delegate(CatalogItem item)
                                {
                                    return item.id == ivt.id;
                                });
                                if (da != null)
                                {
                                    dosTemp.Remove(da);
                                }
                                for (i_vt = 0; i_vt < timeX.Count; i_vt++)
                                {
                                    CatalogItem newObj = Serializer.DeepCopy(ivt);
                                    newObj.cqtgia = timeX[i_vt].cqtgia;
                                    dosTemp.Insert(inde + i_vt, newObj);
                                }
                            }
                        }
                        dos = Serializer.DeepCopy(dosTemp);
                    }
                    #endregion
                    // Second pass over the expanded list: items that share a name are combined
                    // through getTaiNguyenForCombobox.
                    dosTemp = new List<CatalogItem>();

                    // them moi truong hop dữ liệu phụ lục trùng lắp
                    foreach (CatalogItem item in dos)
                    {
                        CatalogItem comboItem = Serializer.DeepCopy(item);
                        string itemTen = comboItem.ten;
                        List<CatalogItem> lstOb = dos.FindAll(delegate(CatalogItem other)
                        {
                            if (other.ten.Equals(itemTen))
                                return true;
                            else
                                return false;
                        });
                        // For a shared name, a null result keeps only the group's first item
                        // unchanged, and the other members add nothing; a non-null result is added
                        // for each member, and identical composite keys are dropped later.
                        if (lstOb != null && lstOb.Count > 1)
                        {
                            comboItem = GeneralFunctions.getTaiNguyenForCombobox(comboItem, lstOb);
                            if (comboItem == null && item.id == lstOb[0].id)
                            {
                                dosTemp.Add(Serializer.DeepCopy(item));
                            }
                        }
                        if (comboItem != null)
                        {
                            // A numeric level prefixes the name with spaces from addSpace, so
                            // element 2 may carry leading spaces; CellChange_0 and FinishImportXML
                            // trim it before comparing with G.
                            if (!HTKKFormater.isNullString(comboItem.level) && HTKKFormater.IsNumber(comboItem.level))
                            {
                                comboItem.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(comboItem.level, 0)) + comboItem.ten;
                            }
                            dosTemp.Add(comboItem);
                        }
                    }

                    for (i_vt = 0; i_vt < dosTemp.Count; i_vt++)
                    {
                        CatalogItem p = Serializer.DeepCopy(dosTemp[i_vt]);
                        // Composite key: id, ma, thuesuat, giatoithieu and cqtgia joined by
                        // underscores. Example: id 5, ma K1, thuesuat 10, an empty giatoithieu and
                        // cqtgia 2000 give 5_K1_10__2000.
                        string id = p.id + "_" + p.ma + "_" + p.thuesuat + "_" + p.giatoithieu + "_" + p.cqtgia;
                        // Element layout read elsewhere: 0 key, 1 ma, 2 name, 3 dvt, 4 thuesuat, 5
                        // the literal 0, 6 the literal 1, 7 matieumuc.
                        string[] arr = new string[]
                    {
                        id, 
                        p.ma,
                        p.ten,
                        p.dvt,
                        p.thuesuat,
                        "0",
                        "1",
                        p.matieumuc,

                    };
                        p.id = id;
                        // The first item with a given composite key is kept; later ones are
                        // skipped.
                        if (dic.ContainsKey(id))
                        {

                            continue;
                        }
                        else
                        {
                            string value = arr[2];
                            dicTemp.Add(id, value);
                            dic.Add(id, arr);
                            _dmKSData.Add(p);
                        }
                    }
                }
                // The dictionaries are replaced even when empty; an empty result leaves the cache
                // count at zero, so the next call loads again.
                dicDMKhoangSanChiTiet = dic;
                dicDMKhoangSanChiTietTem = dicTemp;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }


        }
        /// <summary>
        /// Returns the live list, not a copy; a reload assigns a new list to the field, so a
        /// reference taken earlier stays on the old data.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Loads Item elements from pathFile in document order under the keys "1", "2", "3" and so
        /// on, reading the lowercase value attribute. An Item without that attribute throws, and
        /// the method returns null. The result is cached after the first successful load.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                int i = 0;

                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["value"].Value;
                    i++;
                    dicTemp.Add(i.ToString(), value);

                }
                dicDMDonVi = dicTemp;

                return dicTemp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }


        }
        #endregion
        #region EXPORT XML
        public void ExportXML_0(TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Brings the sheets in line after an import: it recomputes child rows and refills
        /// catalogue-derived cells of sheet 0. It then copies AA into AO and refreshes sheet 1's
        /// child columns. Last, it copies every row shown on the sheets back into the table model,
        /// so the model holds the refilled values.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //DECLARE COLS
                int col8MaKhoangSan = HTKKFile.ColumnLettersToIndex("G");
                int col8KhoangSan = HTKKFile.ColumnLettersToIndex("E");
                // AN, AA and AO here all address cells of sheet 0.
                int col9MaKhoangSan_TN5 = HTKKFile.ColumnLettersToIndex("AN");
                int col9MaKhoangSan_PL = HTKKFile.ColumnLettersToIndex("AA");
                int col9MaKhoangSan_PL_Lock = HTKKFile.ColumnLettersToIndex("AO");
                int col10Ro_PL = HTKKFile.ColumnLettersToIndex("AR");

                FarPoint.Win.Spread.SheetView sView_TN5 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo_TN5 = ToKhaiInfo.SheetInfos[0];
                List<HTKKCMCTableInfo> rows_TN5_Tables = sheetInfo_TN5.Tables;

                FarPoint.Win.Spread.SheetView sView_PL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_PL = ToKhaiInfo.SheetInfos[1];

                // SetLaiDongCon runs only over the rows of the first table of sheet 0, with G as
                // source and AR as target, as in CellChange_0.
                int tableIndex = rows_TN5_Tables[0].Location.DataLocationTemplateRowStart;
                int idx = 0;
                for (; idx < rows_TN5_Tables[0].RowsValues.Count; idx++)
                {
                    GeneralFunctions.SetLaiDongCon(sView_TN5, ToKhaiInfo.SheetInfos[0], 0, tableIndex + idx, col8MaKhoangSan, col10Ro_PL, 0);

                }


                foreach (HTKKCMCTableInfo row in rows_TN5_Tables)
                {
                    tableIndex = row.Location.DataLocationTemplateRowStart;
                    idx = 0;
                    for (; idx < row.RowsValues.Count; idx++)
                    {
                        KeyValuePair<string, string[]> item = new KeyValuePair<string, string[]>();

                        object valueCol8 = sView_TN5.Cells[tableIndex + idx - 1, col8MaKhoangSan - 1].Value;
                        if (valueCol8 != null)
                        {
                            // Same name match as CellChange_0: trimmed G against trimmed element
                            // 2. A null G is skipped, and an unmatched name leaves the row's cells
                            // as they are.
                            item = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[2].ToString().Trim() == valueCol8.ToString().Trim());
                            // Mở cho nhập 
                            if (string.IsNullOrEmpty(item.Key) == false && item.Value.Length > 1)
                            {
                                sView_TN5.Cells[tableIndex + idx - 1, col8KhoangSan - 1].Text = item.Value[1];
                                sView_TN5.Cells[tableIndex + idx - 1, col9MaKhoangSan_TN5 - 1].Text = item.Value.Length > 7 ? item.Value[7] : "";

                                // Unlike AutoBindData_0, a row without a match keeps its current
                                // lock state on AA here.
                                if (item.Value[5] == "1" || item.Value[1] == "1101")
                                {
                                    sView_TN5.Cells[tableIndex + idx - 1, col9MaKhoangSan_PL - 1].Locked = false;
                                    HTKKFile.RemoveValidate(sView_TN5, tableIndex + idx - 1, col9MaKhoangSan_PL - 1, false);
                                }
                                else
                                {
                                    sView_TN5.Cells[tableIndex + idx - 1, col9MaKhoangSan_PL - 1].Locked = true;
                                    HTKKFile.RemoveValidateBackGround(sView_TN5, tableIndex + idx - 1, col9MaKhoangSan_PL - 1);
                                }
                            }
                        }

                    }
                }

                for (int i = 0; i < rows_TN5_Tables.Count; i++)
                {
                    tableIndex = rows_TN5_Tables[i].Location.DataLocationTemplateRowStart;
                    idx = 0;
                    for (; idx < rows_TN5_Tables[i].RowsValues.Count; idx++)
                    {
                        // AO receives a copy of AA for every row, so CellChange_0 can later
                        // restore the imported AA value when a value is typed into V.
                        sView_TN5.Cells[tableIndex + idx - 1, col9MaKhoangSan_PL_Lock - 1].Value = sView_TN5.Cells[tableIndex + idx - 1, col9MaKhoangSan_PL - 1].Value;
                    }
                }

                #region
                #region change mapk, maloai -> cot 4c, 4f
                if (sheetInfo_PL != null)
                {
                    // Same three header/child pairs that CellChange_1 refreshes; skipped when
                    // sheet 1 has no data.
                    GeneralFunctions.SetLaiDongCon(sView_PL, sheetInfo_PL, -1, -1, col05Header_PL, col05DongCon_PL, 0);
                    GeneralFunctions.SetLaiDongCon(sView_PL, sheetInfo_PL, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                    GeneralFunctions.SetLaiDongCon(sView_PL, sheetInfo_PL, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }

                #endregion


                #region renew data
                // Copies each row of every sheet 0 table back into its table model through
                // UpdateFromSViewToSInfo; sheet 1 follows when present.
                foreach (HTKKCMCTableInfo row in rows_TN5_Tables)
                {
                    tableIndex = row.Location.DataLocationTemplateRowStart;

                    #region
                    int idxhh = 0;
                    for (; idxhh < row.RowsValues.Count; idxhh++)
                        GeneralFunctions.UpdateFromSViewToSInfo(sView_TN5, tableIndex + idxhh, -1, row.RowsInfo, row);
                    #endregion
                }

                if (sheetInfo_PL != null)
                {
                    foreach (HTKKCMCTableInfo row in sheetInfo_PL.Tables)
                    {
                        tableIndex = row.Location.DataLocationTemplateRowStart;

                        #region
                        int idxh = 0;
                        for (; idxh < row.RowsValues.Count; idxh++)
                            GeneralFunctions.UpdateFromSViewToSInfo(sView_PL, tableIndex + idxh, -1, row.RowsInfo, row);
                        #endregion
                    }
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns 0 when there is no code, no catalogue, no match or a price of 0 or less. The
        /// match is the id that equals ma, else the first id that contains ma.
        /// </summary>
        public double getDonGia(string ma)
        {
            double reaturl = 0;

            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // Exact id first, then the first id containing ma. Example: ma 5_K1_10__2000
                    // finds that exact entry; ma K1 falls back to the first id whose text contains
                    // K1.
                    CatalogItem con = _dmKSData.Find(x => x.id == ma) ?? _dmKSData.Find(delegate(CatalogItem x)
                    {
                        return x.id.Contains(ma);
                    });
                    if (con != null)
                    {
                        // Only a positive cqtgia, parsed with a dot as decimal separator, replaces
                        // the 0 result.
                        if (ConvertHelpers.ToNumber(con.cqtgia, ".") > 0)
                        {
                            reaturl = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(con.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the loaders, a failure here is rethrown, so it surfaces in CellChange_0.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return reaturl;

        }

        #region SUPPORT
        /// <summary>
        /// AM_11 is set to 1 when sheet 1 data exists and to 0 otherwise by AutoBindData_0,
        /// ClearData_1 and Refresh_1, and ValidateSheet0 reads it. Like the other ArrayCellId
        /// fields, it is used as a zero-based [column, row] pair.
        /// </summary>
        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AM_11");
        /// <summary>
        /// Read by ValidateSheet0; zero here while AM_11 is 1 is an error on every row.
        /// </summary>
        int[] cellCoMaV5 = GeneralFunctions.ArrayCellId("AM_12");


        /// <summary>
        /// Three name/code cell pairs at rows 14, 16 and 18, passed in the same order to
        /// ThayDoiTinhTheoCQT and CheckTinhTheoCQT.
        /// </summary>
        int[] cell09c = GeneralFunctions.ArrayCellId("M_14");
        int[] cell09cMa = GeneralFunctions.ArrayCellId("AO_14");

        int[] cell09b = GeneralFunctions.ArrayCellId("M_16");
        int[] cell09bMa = GeneralFunctions.ArrayCellId("AO_16");

        int[] cell09a = GeneralFunctions.ArrayCellId("M_18");
        int[] cell09aMa = GeneralFunctions.ArrayCellId("AO_18");
        /// <summary>
        /// Sheet 1 type code column; the values 01 and 02 select the branches in CellChange_1,
        /// ValidateSheet1 and LockCell.
        /// </summary>
        int colMaLoai_PL = HTKKFile.ColumnLettersToIndex("AL");
        /// <summary>
        /// Sheet 1 type column F; an edit to it refreshes all three header/child pairs in
        /// CellChange_1.
        /// </summary>
        int colLoai_PL = HTKKFile.ColumnLettersToIndex("F");
        /// <summary>
        /// Counter cells read by CellChange_1 as integers; a value above 1 at AL_30 marks a type 01
        /// row.
        /// </summary>
        int[] cellCountNoiCoVanPhongDh_PL = GeneralFunctions.ArrayCellId("AL_30");
        int[] cellCountNoiCoLongHoThuyDien_PL = GeneralFunctions.ArrayCellId("AL_32");


        /// <summary>
        /// Sheet 1 row columns S, X, U, W, Z, AB, AA and AC, locked or unlocked together by the
        /// type 02 branch of CellChange_1.
        /// </summary>
        int col8_PL = HTKKFile.ColumnLettersToIndex("S");
        int col8Ma_PL = HTKKFile.ColumnLettersToIndex("X");

        int col7_PL = HTKKFile.ColumnLettersToIndex("U");
        int col7Ma_PL = HTKKFile.ColumnLettersToIndex("W");


        int col9Cuc_PL = HTKKFile.ColumnLettersToIndex("Z");
        int col9MaCuc_PL = HTKKFile.ColumnLettersToIndex("AB");
        int col9QuanLy_PL = HTKKFile.ColumnLettersToIndex("AA");
        int col9MaQuanLy_PL = HTKKFile.ColumnLettersToIndex("AC");


        /// <summary>
        /// Header/child column pairs handed to SetLaiDongCon: G with AP, Q with AM, AE with AN.
        /// </summary>
        int col05Header_PL = HTKKFile.ColumnLettersToIndex("G");
        int col05DongCon_PL = HTKKFile.ColumnLettersToIndex("AP");

        int col06Header_PL = HTKKFile.ColumnLettersToIndex("Q");
        int col10Header_PL = HTKKFile.ColumnLettersToIndex("AE");
        int col06DongCon_PL = HTKKFile.ColumnLettersToIndex("AM");
        int col10DongCon_PL = HTKKFile.ColumnLettersToIndex("AN");

        /// <summary>
        /// AE is also col10Header_PL, so an edit to it triggers both the pair refresh and the sum
        /// update in CellChange_1.
        /// </summary>
        int colCt10_PL = HTKKFile.ColumnLettersToIndex("AE");
        int colCt11_PL = HTKKFile.ColumnLettersToIndex("AF");
        int colCt12_PL = HTKKFile.ColumnLettersToIndex("AG");

        int[] cellCt10Sum = GeneralFunctions.ArrayCellId("AE_48");
        int[] cellCt12Sum = GeneralFunctions.ArrayCellId("AG_48");
        int[] cellCt13Sum = GeneralFunctions.ArrayCellId("AH_48");
        int[] cellCt14Sum = GeneralFunctions.ArrayCellId("AI_48");



        /// <summary>
        /// Set only by AutoBindData_0; ClearData_1 and Refresh_1 read it instead of their
        /// parameters.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// A row whose lock column holds this text is skipped by CellChange_0.
        /// </summary>
        private string IS_MO = "mo";



        /// <summary>
        /// Sums columns S, AG, AJ and AK over every data row of every sheet 0 table and writes the
        /// four totals to the static cells whose Path matches the four XML paths. Example: two rows
        /// with S of 100 and 250 put 350 in the tongSanLuong cell. A null cell counts as 0, and a
        /// non-numeric value throws.
        /// </summary>
        public void TinhTongCot_4_8_9_10(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int s_san_luong_tinh_thue = HTKKFile.ColumnLettersToIndex("S");
            int s_thue_bao_ve_moi_truong = HTKKFile.ColumnLettersToIndex("AG");
            int s_ds_thu_khoan = HTKKFile.ColumnLettersToIndex("AJ");
            int s_huu_nghi_64 = HTKKFile.ColumnLettersToIndex("AK");

            string path4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongSanLuong";
            string path8 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop";
            string path9 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop1";
            string path10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop2";
            // Target cells are found by their XML path, so the totals land on whatever cells the
            // template maps to those paths; a path missing from StaticCells leaves the lookup null
            // and the write below throws.
            HTKKCMCCellInfo cell4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path4));
            HTKKCMCCellInfo cell8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path8));
            HTKKCMCCellInfo cell9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path9));
            HTKKCMCCellInfo cell10 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path10));

            double tongSanLuongTinhThue = 0;
            double thueBaoVMT = 0;
            double huuNghiDS = 0;
            double huuNghiHV = 0;

            List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
            foreach (HTKKCMCTableInfo table in tables)
            {
                int tableIndex = table.Location.DataLocationTemplateRowStart;
                int idx = 0;
                for (; idx < table.RowsValues.Count; idx++)
                {
                    double col_1_10_val = Convert.ToDouble(sView.Cells[tableIndex + idx - 1, s_san_luong_tinh_thue - 1].Value);
                    tongSanLuongTinhThue += col_1_10_val;
                    double col_2_val = Convert.ToDouble(sView.Cells[tableIndex + idx - 1, s_thue_bao_ve_moi_truong - 1].Value);
                    thueBaoVMT += col_2_val;
                    double col1_3_val = Convert.ToDouble(sView.Cells[tableIndex + idx - 1, s_ds_thu_khoan - 1].Value);
                    huuNghiDS += col1_3_val;
                    double col2_3_val = Convert.ToDouble(sView.Cells[tableIndex + idx - 1, s_huu_nghi_64 - 1].Value);
                    huuNghiHV += col2_3_val;
                }
            }
            // All four writes happen after the loop, so a conversion failure in any row leaves
            // every total unchanged.
            sView.Cells[cell4.CellTemplate.RowIndex - 1, cell4.CellTemplate.ColIndex - 1].Value = tongSanLuongTinhThue;
            sView.Cells[cell8.CellTemplate.RowIndex - 1, cell8.CellTemplate.ColIndex - 1].Value = thueBaoVMT;
            sView.Cells[cell9.CellTemplate.RowIndex - 1, cell9.CellTemplate.ColIndex - 1].Value = huuNghiDS;
            sView.Cells[cell10.CellTemplate.RowIndex - 1, cell10.CellTemplate.ColIndex - 1].Value = huuNghiHV;
        }
        #endregion
        #region
        /// <summary>
        /// Recomputes the AM_11 flag from the declaration stored by AutoBindData_0, not from the
        /// ToKhaiInfo argument; a failure, such as a call before that bind, is only logged.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //gop thong tin Co phu luc
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);

            }

        }
        /// <summary>
        /// Same flag update as ClearData_1, with the same log-only error handling.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                //gop thong tin Co phu luc
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Sets column S of each row of table 01_1_TAIN_1 on sheet 1 through LockUnLockCol, passing
        /// true for rows of type 01 and false for all others. Other tables are not touched, and the
        /// method returns at once when sheet 1 has no data.
        /// </summary>
        public void LockCell(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];


            if (sheetInfo == null) return;
            foreach (HTKKCMCTableInfo tableInfo in sheetInfo.Tables)
            {
                #region      
                if (tableInfo.TableName == "01_1_TAIN_1")
                {
                    int tableIndex = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int idx = 0; idx < tableInfo.RowsValues.Count; idx++)
                    {
                        if (sView.Cells[tableIndex + idx - 1, colMaLoai_PL - 1].Text.Trim() == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, tableIndex + idx, col8_PL, true, false);
                        }
                        else
                            GeneralFunctions.LockUnLockCol(sView, tableIndex + idx, col8_PL, false, false);
                    }
                }
                #endregion
            }
        }


    }
}
