using FarPoint.Win.Spread;
using HTKKDanhmuc;
using HTKKSerializer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instance fields carry the catalogue caches, the period values and the summary sums between
    /// calls, so PreBindData and the catalogue loaders must run on the same instance before the
    /// handlers that read those fields.
    /// </summary>
    public class HouseholdVatDeclaration01TT50
    {
        //Cac index yt mau
        private int[] cellHeader_Check_1 = GeneralFunctions.ArrayCellId("B_26");
        /// <summary>
        /// B_28 sits next to B_26 (cellHeader_Check_1) as the second header tick; capNhatToKhai,
        /// lockUnLockA_TK and validateTableMucA treat the two as alternative modes, and Validate_0
        /// marks both when neither or both are ticked.
        /// </summary>
        private int[] cellHeader_Check_2 = GeneralFunctions.ArrayCellId("B_28");
        /// <summary>
        /// B_30 splits the B_28 case: in lockUnLockA_TK it decides the flag pair of table_1, and in
        /// validateTableMucA it switches between the whole-declaration rule and the per-row rule on
        /// table_2.
        /// </summary>
        private int[] cellHeader_Check_3 = GeneralFunctions.ArrayCellId("B_30");
        /// <summary>
        /// B_33 decides in lockUnLockA_TK whether tables 4 to 7 get the (false, false) or (true,
        /// true) flag pair, and makes Validate_0 require a code in BM on every table_4 row.
        /// </summary>
        private int[] cellHeader_Check_4 = GeneralFunctions.ArrayCellId("B_33");
        /// <summary>
        /// B_35 has its own lock state per period kind in lockUnLockHeaderCheck; for daily and
        /// quarterly periods it gets the flag pair opposite to the B_26 to B_33 range.
        /// </summary>
        private int[] cellHeader_Check_5 = GeneralFunctions.ArrayCellId("B_35");
        /// <summary>
        /// Receives the period type in AutoBindData_0 so the sheet itself carries M, Q, D or Y.
        /// </summary>
        private int[] cellKieuKy = GeneralFunctions.ArrayCellId("BM_58");
        /// <summary>
        /// ColumnLettersToIndex gives a one-based index: comparisons with a handler's iCol use it
        /// as is, while every Cells access subtracts one.
        /// </summary>
        private int colC = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// BM and BN receive catalogue codes in CellChange_0; capNhatToKhai later reads BN as a
        /// row's place code and BM as its place text when matching against sheet 4.
        /// </summary>
        private int colBM = HTKKFile.ColumnLettersToIndex("BM");
        private int colBN = HTKKFile.ColumnLettersToIndex("BN");
        /// <summary>
        /// AJ is the per-row reduction tick of table_1 and table_2: wherever the CE rule runs, a CE
        /// value at or below zero forces it false and locks it, and daySangPLGiamThue links only
        /// ticked rows.
        /// </summary>
        private int colGiamThue_To_khai = HTKKFile.ColumnLettersToIndex("AJ");
        /// <summary>
        /// BX receives the sub-item name that GetTenTieuMucTuMa returns for the code written to BN
        /// or BP.
        /// </summary>
        private int colBX = HTKKFile.ColumnLettersToIndex("BX");

        /// <summary>
        /// Danh muc khoang san
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Position-keyed units ("1", "2", ... in document order), shared by GetDMDonVi and
        /// GetDMTTDBDonVi, so whichever loads first answers both.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Code-to-name result of the mineral loaders; a non-zero count is the cache flag that
        /// makes GetDMKhoangSan, GetDMKhoangSanNew and GetDMKSBVMT return it without reading any
        /// file.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Danh muc thue BVMT
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Result cache of GetDMThueBVMT, keyed by the first ### field of each Item; once filled,
        /// later calls return it whatever period is passed.
        /// </summary>
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Danh muc Nganh nghe kd
        /// </summary>
        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();
        /// <summary>
        /// Danh muc Nhom nganh nghe kd
        /// </summary>
        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();
        /// <summary>
        /// Danh muc thue TTDB
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code-to-display-text cache shared by GetDMThueTieuThuDB and GetDMThueTieuThuDBNew, so
        /// the first successful load answers both methods.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Mineral/environment catalogue from the new-format loader. CellChange_0 uses it
        /// for table_7 only when IS_DM_MOI is "1".
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Result of GetDMKSBVMTNew keyed by the composite id; dicDMKSBVMT holds the same arrays
        /// keyed by display text for lookups from cell text.
        /// </summary>
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Mineral items whose id has been replaced by the composite key; getDonGia searches this
        /// list and GetItemDm_GetDMKhoangSan returns it as is.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Environment-fee items collected by GetDMKSBVMTNew, with ids replaced by the composite
        /// key; returned by GetItemDm_GetDMKSBVMT.
        /// </summary>
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        private Boolean _isDmMoi = false;
        /// <summary>
        /// Distinct provincial price file paths from every new-format entry seen by
        /// GetDMKhoangSanNew; the list grows across calls and is never cleared, so later calls only
        /// add paths not yet present.
        /// </summary>
        private List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// namKK and kieuKyKK are copied by PreBindData; the old-format branches of the mineral
        /// loaders drop every entry for the one year and "Y" kind they test, so PreBindData must
        /// run before those loaders.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        /// <summary>
        /// Header info kept from PreBindData; TongHopBangD passes it to GetHanNopToKhai to compute
        /// the deadline written into the summary table.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        private FpSpread _winFpSpread = null;
        /// <summary>
        /// Fixed sub-item codes that ThayDoiTieuMucA writes into section A rows together with the
        /// names looked up for them; the next field holds the second code.
        /// </summary>
        private string maTieuMucGTGT = "1701";
        private string maTieuMucTNCN = "1003";

        /// <summary>
        /// Stores only the period values and header info that later methods read; the sheets are
        /// not touched here.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // A failure is logged and leaves whatever values the fields held before.
            try
            {
                namKK = PeriodInfo.Nam;
                kieuKyKK = PeriodInfo.KieuKy;
                _HeaderInfo = HeaderInfo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Load form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Steps below run in a fixed order: the period letter is stored first, header
                // ticks are locked per period kind, type "B" forms override that lock, then
                // section A columns are locked from the current tick values and sub-item codes are
                // written.
                _winFpSpread = winFpSpread; //Set this value 
                // SheetInfos[0] is the model of sheet 0; both refer to the main declaration.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                //Get sheetview            
                SheetView sView = winFpSpread.Sheets[0];

                // ArrayCellId returns [column, row], so the row index comes second in the pair and
                // first in Cells.
                sView.Cells[cellKieuKy[1], cellKieuKy[0]].Value = PeriodInfo.KieuKy;

                //Lock/unlock cac check box phan header
                lockUnLockHeaderCheck(sView, sInfo, PeriodInfo);
                // For LoaiToKhai "B" the rows from B_26 to B_33 get the (true, false) pair after
                // lockUnLockHeaderCheck, overriding what it set for the period kind; the +1 turns
                // the zero-based row into the one-based row the helper takes.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellHeader_Check_1[1] + 1, cellHeader_Check_4[1] + 1, true, false);
                }
                //Lock unlock muc A
                lockUnLockA_TK(sView, sInfo, PeriodInfo);

                // Writes sub-item codes and names into the rows of tables 1 to 3 according to the
                // period kind; see ThayDoiTieuMucA.
                ThayDoiTieuMucA(sView, sInfo, TTinChung, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Writes one of three fixed heading texts into cell B_2 of the given sheet, chosen from
        /// the year and, for the middle year, from the month or quarter. A year matching none of
        /// the three branches writes an empty string, clearing the cell.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int[] cellDinhDanhTable = GeneralFunctions.ArrayCellId("B_2");
                String value = "";
                // Years are compared as exact strings. In the middle year, Thang "1" to "6" or Quy
                // "1" or "2" choose the second text and later months or quarters the third; the
                // IsNullOrEmpty guards are needed because ConvertToInt turns an empty value into
                // 0, which would pass the "<= 6" test. Example: Thang "" and Quy "3" fail the
                // second branch and reach the third.
                if (PeriodInfo.Nam.Equals("2024"))
                {
                    value = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(PeriodInfo.Thang) || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(PeriodInfo.Quy)))
                {
                    value = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6 && !string.IsNullOrEmpty(PeriodInfo.Thang) || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) > 2 && !string.IsNullOrEmpty(PeriodInfo.Quy)) || PeriodInfo.Nam.Equals("2026"))
                {
                    value = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                }

                // Text is set rather than Value, so the heading is stored as plain text.
                sView.Cells[cellDinhDanhTable[1], cellDinhDanhTable[0]].Text = value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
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
        /// Rebuilds the table on sheet 4 from the saved declaration files of quarters "01" to "04"
        /// in the taxpayer's data folder for the same form version, then renumbers it. Each
        /// existing file contributes the RowData entries of its CTietGiamTNCN sections; a missing
        /// file is skipped.
        /// </summary>
        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[4];

                // Target columns for the fields of a saved row: field 0 goes to N, 1 to D, 2 to E,
                // 3 to I, 4 to C, 5 to K, 6 to F, 8 as a number to G, 9 to L and 10 to M; field 7
                // is not written.
                int iCot_SoTo = HTKKFile.ColumnLettersToIndex("N");
                int iCot_MauSo = HTKKFile.ColumnLettersToIndex("D");
                int iCot_KyHieu = HTKKFile.ColumnLettersToIndex("E");
                int iCot_HoaDon = HTKKFile.ColumnLettersToIndex("I");
                int iCot_MaSoThue = HTKKFile.ColumnLettersToIndex("C");
                int iCot_NgayHoaDon = HTKKFile.ColumnLettersToIndex("K");
                int iCot_MaTT = HTKKFile.ColumnLettersToIndex("F");
                int iCot_TienThueGiam = HTKKFile.ColumnLettersToIndex("G");
                int iCot_SoGiaTri = HTKKFile.ColumnLettersToIndex("H");
                int iCot_MaNgayThang = HTKKFile.ColumnLettersToIndex("L");
                int iCot_MaLoai = HTKKFile.ColumnLettersToIndex("M");

                String sKieuKy = "";

                // One-based row of the first data row (sheet index 21); it keeps advancing across
                // all four files, so rows from later quarters follow those of earlier ones.
                int iRow_Start = 22;
                for (int i = 1; i <= 4; i++)
                {
                    // GetFileNameBySheetNew builds a name only for quarterly periods; for other
                    // kinds it returns an empty string, File.Exists is false and nothing is
                    // loaded. The version loses its dots, e.g. "2.1" becomes "21".
                    sKieuKy = GetFileNameBySheetNew(PeriodInfo, "01_43_1_CNKD_HKD_TT50", HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst + "\\", ToKhaiInfo.VersionXML.Replace(".", ""), "0" + i, true);
                    if (File.Exists(sKieuKy))
                    {
                        XDocument xdoc = XDocument.Load(sKieuKy);
                        // Takes every Section element with TableName CTietGiamTNCN anywhere in the
                        // document and collects the text of its RowData children in document
                        // order.
                        List<String> lstRowData = xdoc.Descendants("Section")
                                   .Where(s => (String)s.Attribute("TableName") == "CTietGiamTNCN")
                            .Elements("RowData")
                            .Select(r => r.Value)
                            .ToList();
                        // iIndex restarts for each file, so the first row of each file is written
                        // into the current row without inserting one; every later row inserts a
                        // table row first.
                        int iIndex = 0;
                        String[] arrTemp;
                        foreach (String lstRow in lstRowData)
                        {
                            // Fields are separated by "###"; a row with fewer than eleven fields
                            // throws on indexing, which the outer catch logs, ending the rebuild
                            // before renumbering.
                            arrTemp = lstRow.Split(new String[] { "###" }, StringSplitOptions.None);
                            if (iIndex > 0)
                            {
                                // The inserted row takes the current position and its H cell gets
                                // a formula pointing at G of the same one-based row, e.g. "G23"
                                // when iRow_Start is 23.
                                GeneralFunctions.InsertTableRow(sView, iRow_Start - 1, -1, iRow_Start - 1, -1, -1, ToKhaiInfo.SheetInfos[4], 0);
                                sView.Cells[iRow_Start - 1, iCot_SoGiaTri - 1].Formula = "G" + iRow_Start;
                            }
                            sView.Cells[iRow_Start - 1, iCot_SoTo - 1].Value = arrTemp[0];
                            sView.Cells[iRow_Start - 1, iCot_MauSo - 1].Value = arrTemp[1];
                            sView.Cells[iRow_Start - 1, iCot_KyHieu - 1].Value = arrTemp[2];
                            sView.Cells[iRow_Start - 1, iCot_HoaDon - 1].Value = arrTemp[3];
                            sView.Cells[iRow_Start - 1, iCot_MaSoThue - 1].Value = arrTemp[4];
                            sView.Cells[iRow_Start - 1, iCot_NgayHoaDon - 1].Value = arrTemp[5];
                            sView.Cells[iRow_Start - 1, iCot_MaTT - 1].Value = arrTemp[6];
                            sView.Cells[iRow_Start - 1, iCot_TienThueGiam - 1].Value = Convert.ToDouble(arrTemp[8]);
                            sView.Cells[iRow_Start - 1, iCot_MaNgayThang - 1].Value = arrTemp[9];
                            sView.Cells[iRow_Start - 1, iCot_MaLoai - 1].Value = arrTemp[10];
                            iRow_Start++;
                            iIndex++;
                        }
                    }
                }

                // Renumbers the first table of sheet 4 once all files have been read.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the path of a saved quarterly declaration file; any other period kind gives an
        /// empty string. The name is folder + dataFile + "_CQTQL" + maCQTQuanLy + "_Q" + quarter
        /// and year left-padded with zeros to six characters, then TuThang and DenThang without
        /// slashes when both are set, and finally "_" + version + ".xml".
        /// </summary>
        public static String GetFileNameBySheetNew(HTKKPeriodInfo periodInfor, string dataFile, string sFolder, string versionXML, String quy, bool isLoadSavedFile = true)
        {
            try
            {
                String returnValue = "";

                // tempA1400 always starts with "CQTQL", so the IsNullOrEmpty tests below always
                // pass and the "_CQTQL..." part is always present.
                string tempA1400 = "CQTQL" + periodInfor.maCQTQuanLy;

                if (periodInfor.KieuKy == "Q")
                {
                    // With both TuThang and DenThang set, the quarter comes from periodInfor.Quy
                    // and the quy argument is ignored; otherwise the argument is used. Example:
                    // quy "01" plus a four-digit year already has six characters, while quy "3"
                    // plus a four-digit year gets one leading zero.
                    if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang))
                    {
                        returnValue = sFolder + dataFile
                        + (!string.IsNullOrEmpty(tempA1400) ? "_" + tempA1400 : "")
                        + "_Q" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                        + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "")
                        + "_" + versionXML + ".xml";
                    }
                    else
                    {
                        returnValue = sFolder + dataFile
                        + (!string.IsNullOrEmpty(tempA1400) ? "_" + tempA1400 : "")
                        + "_Q" + string.Format("{0}{1}", quy, periodInfor.Nam).PadLeft(6, '0')
                        + "_" + versionXML + ".xml";
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike most methods here, the error is logged and rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Khi cells change grid
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs after an edit at one-based iRow, iCol on sheet 0. A C edit first fills
            // catalogue data for the table the row belongs to; then, for a row inside any table,
            // header values are spread into its rows, reductions are matched, and totals and the
            // summary table are rebuilt. tinhCt14_tk runs on every call, even for edits outside
            // tables.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                //Get sheetview
                SheetView sView = winFpSpread.Sheets[0];

                // An edit in L is mirrored into U of the same row before any check or total below
                // reads U.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                    sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value;

                int indexRow = 0;
                if (iCol == colC)
                {
                    // DetectIndexOfTable maps the one-based row to an index in sInfo.Tables, or a
                    // negative value when the row lies outside every table; each of the four C
                    // blocks repeats this lookup.
                    indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (indexRow >= 0)
                    {
                        if (sInfo.Tables[indexRow].TableName == "table_4")
                        {
                            // dicDMThueDB is keyed by the display text "name (rate%)", so cell C
                            // must hold exactly that text. Any other text finds no entry.
                            String[] dmTTTuDB;
                            // Both excise loaders store arrays of at least five fields with the
                            // code at 1, the unit at 3 and the rate at 4; these go to BM, L and X,
                            // the sub-item code looked up from the code with group "TTDB" goes to
                            // BN and its name to BX.
                            if (this.dicDMThueDB.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dmTTTuDB) && dmTTTuDB.Length > 3)
                            {
                                sView.Cells[(int)iRow - 1, this.colBM - 1].Value = dmTTTuDB[1];
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = dmTTTuDB[3];
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = ConvertHelpers.ConvertToDouble(dmTTTuDB[4]);
                                String matieumuc = GeneralFunctions.GetMaTieuMucByMaHH(dmTTTuDB[1], "TTDB");
                                sView.Cells[(int)iRow - 1, this.colBN - 1].Value = matieumuc;
                                String tieuMuc = GeneralFunctions.GetTenTieuMucTuMa(matieumuc, TTinChung, PeriodInfo);
                                sView.Cells[(int)iRow - 1, this.colBX - 1].Value = tieuMuc;
                                TinhCotSttTTDB(sView, sInfo.Tables[indexRow], (int)iRow);
                            }
                        }
                    }
                }
                if (iCol == colC)
                {
                    indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (indexRow >= 0)
                    {
                        if (sInfo.Tables[indexRow].TableName == "table_5")
                        {
                            // table_5 compares the trimmed field 2 (name) of every dictionary
                            // entry with the cell text instead of looking up a key, and does not
                            // stop at the first hit, so when several entries share a name the last
                            // one visited decides what the row shows.
                            String maNhomMatHang = sView.Cells[(int)iRow - 1, this.colC - 1].Text;
                            foreach (KeyValuePair<string, string[]> k in this.dicDMKhoangSan)
                            {
                                String[] arrTemp = k.Value;
                                if (arrTemp[2].Trim().Equals(maNhomMatHang))
                                {
                                    if (arrTemp.Length > 3)
                                    {
                                        if (arrTemp.Length > 2)
                                        {
                                            // A rate in field 4 that converts to 0, including
                                            // non-numeric text, marks C pink with message E_15 and
                                            // turns tab 0 pink; any other rate clears the mark on
                                            // C.
                                            if (ConvertHelpers.ConvertToInt(arrTemp[4], 0) == 0)
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, this.colC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                                winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                            }
                                            else
                                                HTKKFile.RemoveValidate(sView, (int)iRow - 1, this.colC - 1, false);

                                            // Field 1 (code) goes to AL and BM, field 3 (unit) to
                                            // AN, field 4 as a number to AX, and field 7 when the
                                            // array has at least eight fields to BP, with its
                                            // sub-item name in BX.
                                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = arrTemp[1];
                                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = arrTemp[3];
                                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value = ConvertHelpers.ConvertToDouble(arrTemp[4]);
                                            sView.Cells[(int)iRow - 1, this.colBM - 1].Value = arrTemp[1];
                                            String matieumuc = arrTemp.Length >= 8 ? arrTemp[7] : "";
                                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = matieumuc;

                                            // k.Key is the dictionary key; with GetDMKhoangSanNew
                                            // that is the composite id that getDonGia looks up in
                                            // _dmKSData, so AT gets the provincial price, or 0
                                            // when the list is empty, nothing matches or the price
                                            // is not positive.
                                            double dDonGia = getDonGia(k.Key);
                                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Value = dDonGia;

                                            String tieuMuc = GeneralFunctions.GetTenTieuMucTuMa(matieumuc, TTinChung, PeriodInfo);
                                            sView.Cells[(int)iRow - 1, this.colBX - 1].Value = tieuMuc;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (iCol == colC)
                {
                    indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (indexRow >= 0)
                    {
                        if (sInfo.Tables[indexRow].TableName == "table_6")
                        {
                            String[] dmTTBaoVeMoiTruong;
                            // GetDMThueBVMT keys this dictionary by field 1 (display text), so C
                            // must hold that exact text; field 0 goes to AL and BM, field 2 to AN,
                            // and field 3 is written as text into AT.
                            if (this.dicDMThueBVMT.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dmTTBaoVeMoiTruong) && dmTTBaoVeMoiTruong.Length > 1)
                            {
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = dmTTBaoVeMoiTruong[0];
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = dmTTBaoVeMoiTruong[2];
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AT") - 1].Text = dmTTBaoVeMoiTruong[3];
                                sView.Cells[(int)iRow - 1, this.colBM - 1].Value = dmTTBaoVeMoiTruong[0];
                                // The sub-item code is looked up from the goods code with group
                                // "BVMT", whereas table_4 uses "TTDB" and table_7 "PBVMT".
                                String matieumuc = GeneralFunctions.GetMaTieuMucByMaHH(dmTTBaoVeMoiTruong[0], "BVMT");
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = matieumuc;

                                String tieuMuc = GeneralFunctions.GetTenTieuMucTuMa(matieumuc, TTinChung, PeriodInfo);
                                sView.Cells[(int)iRow - 1, this.colBX - 1].Value = tieuMuc;
                            }
                        }
                    }
                }
                if (iCol == colC)
                {
                    indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (indexRow >= 0)
                    {
                        if (sInfo.Tables[indexRow].TableName == "table_7")
                        {
                            String[] dmTTKhoangSan;
                            // The flag comes from PeriodInfo.dicVar, not from the _isDmMoi field;
                            // only the exact string "1" selects the new catalogue, and a missing
                            // key or any other value selects dicDMKhoangSan.
                            Boolean isDmMoi = false;

                            if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                            {
                                String val = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                                if (val == "1")
                                    isDmMoi = true;
                            }

                            // dicDMKSBVMT is keyed by display text, so the new path finds the text
                            // in C directly; dicDMKhoangSan is keyed by name only when
                            // GetDMKhoangSan or GetDMKSBVMT filled it, and by composite id when
                            // GetDMKhoangSanNew did.
                            if (isDmMoi)
                                this.dicDMKSBVMT.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dmTTKhoangSan);
                            else
                                this.dicDMKhoangSan.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dmTTKhoangSan);

                            // Field 1 goes to AL and BM, field 3 to AN; the sub-item code looked
                            // up from field 1 goes to BP and its name to BX.
                            if (dmTTKhoangSan != null && dmTTKhoangSan.Length > 2)
                            {
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = dmTTKhoangSan[1];
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = dmTTKhoangSan[3];
                                sView.Cells[(int)iRow - 1, this.colBM - 1].Value = dmTTKhoangSan[1];
                                String matieumuc = GeneralFunctions.GetMaTieuMucByMaHH(dmTTKhoangSan[1], "PBVMT");
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BP") - 1].Value = matieumuc;

                                String tieuMuc = GeneralFunctions.GetTenTieuMucTuMa(matieumuc, TTinChung, PeriodInfo);
                                sView.Cells[(int)iRow - 1, this.colBX - 1].Value = tieuMuc;
                            }
                        }
                    }
                }
                // From here the steps apply to any column; indexRow is recomputed because the
                // blocks above only set it for C edits.
                indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                if (indexRow >= 0)
                {
                    // Spreads the header cells of the edited row's table (place code, address
                    // parts, tax codes) into every row of that table; see SetCacDongCon.
                    SetCacDongCon(sView, sInfo, (int)iRow, (int)iCol, indexRow, TTinChung.mst);
                    if (indexRow >= 0 && (sInfo.Tables[indexRow].TableName == "table_1" || sInfo.Tables[indexRow].TableName == "table_2"))
                    {
                        // Edits to AJ itself are handled by ButtonClick_0. Skipping them
                        // here keeps the user's tick from being reset.
                        if (iCol != HTKKFile.ColumnLettersToIndex("AJ"))
                        {
                            // G edits skip the CE rule but still push reductions and update CF.
                            // Example: CE 0 sets AJ to false and locks it; CE 1500 keeps whatever
                            // AJ held and leaves it editable.
                            double so_tien = 0d;
                            if (iCol != HTKKFile.ColumnLettersToIndex("G"))
                            {
                                so_tien = Convert.ToDouble(sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("CE") - 1].Value);
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = so_tien <= 0d ? false : sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value;
                                sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = so_tien <= 0d;
                                // Without a reduction appendix (SheetInfos[3] is null) AJ is
                                // always cleared and locked, whatever CE holds.
                                if (ToKhaiInfo.SheetInfos[3] == null)
                                {
                                    sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = false;
                                    sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                                }
                            }
                            // Both calls rewrite derived columns of every table_1 and table_2 row,
                            // not only the edited one: CD from the appendix on sheet 3, CF from
                            // sheet 4.
                            daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                            capNhatToKhai(winFpSpread, ToKhaiInfo);
                        }
                    }
                }
                // S of every section A row is recomputed as BZ minus the matching reduction on
                // sheet 2.
                tinhCt14_tk(winFpSpread, ToKhaiInfo);

                // Section A totals read only columns from L onward, so edits in columns before L
                // skip them.
                if (iCol >= HTKKFile.ColumnLettersToIndex("L"))
                    tinhSumCt18_19_20_tk(sView, sInfo);

                // table_4 totals use Q and AD; they are recomputed only after C or Q edits inside
                // a table.
                if (indexRow >= 0 && (iCol == HTKKFile.ColumnLettersToIndex("C") || iCol == HTKKFile.ColumnLettersToIndex("Q")))
                    tinhSumMucB_Ct5_7_tk(sView, sInfo);

                // Synchronises the edited sheet row into the row model of its table before the
                // totals and summary below run.
                if (indexRow >= 0)
                    GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, sInfo.Tables[indexRow].RowsInfo, sInfo.Tables[indexRow]);

                // The order matters: TinhTongSoThuePhaiNopTNCN_MucA_I_II refreshes BT, which
                // TongHopBangD then sums under the BW keys; the summary table is the last table of
                // sheet 0 and is renumbered last.
                if (iCol == HTKKFile.ColumnLettersToIndex("G") || indexRow >= 0)
                {
                    //Tong hop lai B,C
                    TinhTongSoThuePhaiNopTNCN_MucA_I_II(sView, sInfo);
                    TongHopBangD(sView, sInfo, TTinChung, PeriodInfo);
                    //Reset stt bang
                    GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// day sang phu luc giam thue
        /// </summary>
        public void daySangPLGiamThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Copies reduction data from table_1 and table_2 of sheet 0 into the first table of
            // appendix sheet 3, then links each ticked row back to one appendix row through column
            // CD. Returns at once when the appendix has no model.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                SheetView sView_plGiamThue = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; // sheet thanh toan
                HTKKCMCSheetInfo sInfo_plGiamThue = ToKhaiInfo.SheetInfos[3];// Phu luc giam thue - 01_3
                if (sInfo_plGiamThue == null) return;

                int iFp_nhom_mat_hang = HTKKFile.ColumnLettersToIndex("BK");
                int iFp_nganh_nghe_kd = HTKKFile.ColumnLettersToIndex("BN");
                int iFp_khoan_giam = HTKKFile.ColumnLettersToIndex("CB");
                int iFp_noi_dung_giam = HTKKFile.ColumnLettersToIndex("CC");
                int iFp_nhom_mat_hang_2 = HTKKFile.ColumnLettersToIndex("C");
                int iFp_muc_trich_nop = HTKKFile.ColumnLettersToIndex("BM");
                int iFp_nam_tt = HTKKFile.ColumnLettersToIndex("AE");
                int iFp_muc_trich_nop_2 = HTKKFile.ColumnLettersToIndex("CA");
                int iFp_ma_tt = HTKKFile.ColumnLettersToIndex("BR");
                int iFp_tien_thue_giam = HTKKFile.ColumnLettersToIndex("BY");
                int iFp_tien_thue_giam_2 = HTKKFile.ColumnLettersToIndex("BW");
                int iFp_hd_kh_giam = HTKKFile.ColumnLettersToIndex("CE");

                int iCol_nhom_mat_hang = HTKKFile.ColumnLettersToIndex("D");
                int iCol_nganh_nghe_kd = HTKKFile.ColumnLettersToIndex("C");
                int iCol_khoan_giam = HTKKFile.ColumnLettersToIndex("E");
                int iCol_noi_dung_giam = HTKKFile.ColumnLettersToIndex("I");
                int iCol_nhom_mat_hang_2 = HTKKFile.ColumnLettersToIndex("F");
                int iCol_muc_trich_nop = HTKKFile.ColumnLettersToIndex("K"); //K
                int iCol_nam_tt = HTKKFile.ColumnLettersToIndex("G"); //G
                int iCol_muc_trich_nop_2 = HTKKFile.ColumnLettersToIndex("N");
                int iCol_ma_tt = HTKKFile.ColumnLettersToIndex("L");
                int iCol_tien_thue_giam = HTKKFile.ColumnLettersToIndex("M");
                int iCol_tien_thue_giam_2 = HTKKFile.ColumnLettersToIndex("O");

                // The appendix's first table is the only target; the same table is used again for
                // matching below.
                HTKKCMCTableInfo table_01_3 = sInfo_plGiamThue.Tables[0]; // pl_giam_thue_0103
                Dictionary<int, int> key_col = new Dictionary<int, int>();
                key_col.Add(iFp_nhom_mat_hang, iCol_nhom_mat_hang);
                key_col.Add(iFp_nganh_nghe_kd, iCol_nganh_nghe_kd);
                key_col.Add(iFp_khoan_giam, iCol_khoan_giam);
                key_col.Add(iFp_noi_dung_giam, iCol_noi_dung_giam);
                key_col.Add(iFp_nhom_mat_hang_2, iCol_nhom_mat_hang_2);
                key_col.Add(iFp_muc_trich_nop, iCol_muc_trich_nop);
                // CE of sheet 0 is paired with G of the appendix.
                key_col.Add(iFp_hd_kh_giam, iCol_nam_tt);
                key_col.Add(iFp_muc_trich_nop_2, iCol_muc_trich_nop_2);
                key_col.Add(iFp_ma_tt, iCol_ma_tt);
                key_col.Add(iFp_tien_thue_giam, iCol_tien_thue_giam);

                Dictionary<string, int> cotRemove = new Dictionary<string, int>();
                // CopyTableToTable5 receives every table of sheet 0, the column map, the AJ column
                // and the text "true"; cotRemove is passed by reference.
                GeneralFunctions.CopyTableToTable5(sView, sView_plGiamThue, sInfo_plGiamThue, sInfo.Tables.ToList(), 0, key_col, true, ref cotRemove, false, colGiamThue_To_khai, "true");

                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.TableName != "table_1" && table.TableName != "table_2") continue;
                    // row_01_01 walks the sheet rows of the table in step with its RowsValues,
                    // starting at the one-based first data row.
                    int row_01_01 = table.Location.DataLocationTemplateRowStart;
                    HTKKCMCTableInfo table_01_3_pl = sInfo_plGiamThue.Tables[0];
                    int row_01_03 = row_01_01;
                    int val_01_03_find = 0;
                    String loai_hd = table.TableName == "table_1" ? "01" : "02";
                    foreach (HTKKCMCRowValue row in table.RowsValues)
                    {
                        //Check co dung giam tru khong

                        if (!ConvertHelpers.ToBoolOrDefault(sView.Cells[row_01_01 - 1, colGiamThue_To_khai - 1].Value, false))
                        {
                            // Rows without the AJ tick get CD = 0 and take part in no match.
                            sView.Cells[row_01_01 - 1, HTKKFile.ColumnLettersToIndex("CD") - 1].Value = 0;
                            row_01_01++;
                            continue;
                        }

                        val_01_03_find = table_01_3_pl.Location.DataLocationTemplateRowStart;
                        foreach (HTKKCMCRowValue row_03 in table_01_3_pl.RowsValues)
                        {
                            if (ConvertHelpers.ToStringOrDefault(sView.Cells[row_01_01 - 1, iFp_nganh_nghe_kd - 1].Value, "") == ConvertHelpers.ToStringOrDefault(sView_plGiamThue.Cells[val_01_03_find - 1, iCol_nganh_nghe_kd - 1].Value, "") &&
                                 ConvertHelpers.ToStringOrDefault(sView.Cells[row_01_01 - 1, iFp_noi_dung_giam - 1].Value, "") == ConvertHelpers.ToStringOrDefault(sView_plGiamThue.Cells[val_01_03_find - 1, iCol_noi_dung_giam - 1].Value, "") &&
                                 ConvertHelpers.ToStringOrDefault(sView.Cells[row_01_01 - 1, iFp_muc_trich_nop - 1].Value, "") == ConvertHelpers.ToStringOrDefault(sView_plGiamThue.Cells[val_01_03_find - 1, iCol_muc_trich_nop - 1].Value, "") &&
                                 !ConvertHelpers.ToBoolOrDefault(sView_plGiamThue.Cells[val_01_03_find - 1, iCol_tien_thue_giam_2 - 1].Value, false))
                            {
                                sView.Cells[row_01_01 - 1, HTKKFile.ColumnLettersToIndex("CD") - 1].Value = sView_plGiamThue.Cells[val_01_03_find - 1, iCol_nam_tt].Value;
                                sView_plGiamThue.Cells[val_01_03_find - 1, iCol_tien_thue_giam_2 - 1].Value = true;
                                break;
                            }
                            val_01_03_find++;
                        }
                        row_01_01++;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Khi cells change p2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // On sheet 2 a change in Z sets the rate columns F and J of that row from the
                // group code in AA; every change then reruns tinhCt14_tk, because S on sheet 0
                // subtracts the reductions held on sheet 2.
                if(iCol == HTKKFile.ColumnLettersToIndex("Z"))
                chonTiLeTinhThueTheoNhomNganhNghe(winFpSpread.Sheets[2] , (int)iRow);
                tinhCt14_tk(winFpSpread, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Khi cells change 01_3 giam thue TNCN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only a non-empty K on sheet 4 triggers the CF rebuild on sheet 0; clearing K
                // leaves CF as it was until another trigger runs.
                SheetView sView = winFpSpread.Sheets[4];
                String value = ConvertHelpers.ToStringOrDefault(sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value, "");
                if (value != "") capNhatToKhai(winFpSpread, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rewrites CF for the rows of table_1 and table_2 on sheet 0 as the sum of H over matching
        /// rows of the tables on sheet 4. A row matches when D equals the row's place code BN and K
        /// equals its place text BM, with the exceptions below that match on K alone. There is no
        /// handler here; errors reach the caller's catch.
        /// </summary>
        private void capNhatToKhai(FpSpread winFpSpread, HTKKCMCToKhaiInfo toKhaiInfo)
        {
            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfo = toKhaiInfo.SheetInfos[0];

            SheetView sView_01_3 = winFpSpread.Sheets[4];
            HTKKCMCSheetInfo sInfo_01_3 = toKhaiInfo.SheetInfos[4];

            // B_26 and B_28 select the mode; with neither ticked every CF becomes 0.
            Boolean truSoChinh = ConvertHelpers.ToBoolOrDefault(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value, false);
            Boolean truSoKhongChinh = ConvertHelpers.ToBoolOrDefault(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value, false);

            foreach (HTKKCMCTableInfo tb in sInfo.Tables)
            {
                if (tb.TableName != "table_1" && tb.TableName != "table_2")
                {
                    continue;
                }
                // With B_28 ticked, table_2 blocks are skipped entirely and keep their CF values.
                if (truSoKhongChinh && tb.TableName == "table_2")
                {
                    continue;
                }

                int iRow_start_01 = tb.Location.DataLocationTemplateRowStart;
                String loaiHD = tb.TableName == "table_1" ? "01" : "02";

                // Each table block has its own truSoChinh tick in its header; a block without that
                // cell counts as unticked.
                HTKKCMCCellInfo staticCell_tsc = tb.Header.StaticCells.Find(x => x.Path == "truSoChinh");
                Boolean cbTruSoChinh = staticCell_tsc != null ? ConvertHelpers.ToBoolOrDefault(sView.Cells[staticCell_tsc.CellTemplate.RowIndex - 1, staticCell_tsc.CellTemplate.ColIndex - 1].Value, false) : false;
                String mst_dd = "";
                String dia_chi_dd = "";
                String ma_diadiemkd = "";
                String ten_diadiemkd = "";
                double sum_tien_delta = 0;

                foreach (HTKKCMCRowValue row in tb.RowsValues)
                {
                    sum_tien_delta = 0d;
                    // xoa cell hien tai
                    if (!truSoChinh && !truSoKhongChinh)
                    {
                        // No header mode ticked: CF is zeroed row by row.
                        sView.Cells[iRow_start_01 - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value = sum_tien_delta;
                        iRow_start_01++;
                        continue;
                    }
                    else if (truSoKhongChinh && !cbTruSoChinh)
                    {
                        // With B_28 ticked, a block whose own truSoChinh tick is off gets CF = 0
                        // on every row.
                        sView.Cells[iRow_start_01 - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value = sum_tien_delta;
                        iRow_start_01++;
                        continue;
                    }
                    ma_diadiemkd = ConvertHelpers.ToStringOrDefault(sView.Cells[iRow_start_01 - 1, HTKKFile.ColumnLettersToIndex("BN") - 1].Value, "");

                    ten_diadiemkd = ConvertHelpers.ToStringOrDefault(sView.Cells[iRow_start_01 - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Value, "");
                    // A row missing its place code or text is skipped without writing CF, so it
                    // keeps any earlier value.
                    if (ma_diadiemkd == "" || ten_diadiemkd == "")
                    {
                        iRow_start_01++;
                        continue;
                    }
                    // With no model for sheet 4 the inner loop does not run and CF is written as 0
                    // for every remaining row.
                    if (sInfo_01_3 != null)
                    foreach (HTKKCMCTableInfo tb_03 in sInfo_01_3.Tables)
                    {
                        int iRow_start_03 = tb_03.Location.DataLocationTemplateRowStart;
                        foreach (HTKKCMCRowValue row_03 in tb_03.RowsValues)
                        {
                            // CTiethoKD_keKhaiThay rows count only for blocks with their own
                            // truSoChinh tick; otherwise that table is left at its first row.
                            if (tb_03.TableName == "CTiethoKD_keKhaiThay" && !cbTruSoChinh) break;

                            mst_dd = ConvertHelpers.ToStringOrDefault(sView_01_3.Cells[iRow_start_03 - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Value, "");
                            dia_chi_dd = ConvertHelpers.ToStringOrDefault(sView_01_3.Cells[iRow_start_03 - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value, "");
                            // For CTiethoKD_keKhaiThay rows, and for every row when B_28 is
                            // ticked, D is replaced by the row's own BN, so only K has to equal
                            // BM. Example: BN "X", BM "Y", and a sheet 4 row with K "Y" and H 200
                            // adds 200 whatever its D holds.
                            if (tb_03.TableName == "CTiethoKD_keKhaiThay" && cbTruSoChinh) mst_dd = ma_diadiemkd;
                            if (truSoKhongChinh) mst_dd = ma_diadiemkd;
                            if (mst_dd == ma_diadiemkd && dia_chi_dd == ten_diadiemkd)
                            {
                                sum_tien_delta = sum_tien_delta + Convert.ToDouble(sView_01_3.Cells[iRow_start_03 - 1, HTKKFile.ColumnLettersToIndex("H") - 1].Value);
                                // With B_26 ticked, CTiethoKD_tuKeKhai contributes at most its
                                // first matching row; other tables keep summing every match.
                                if (truSoChinh && tb_03.TableName == "CTiethoKD_tuKeKhai")
                                {
                                    break;
                                }
                            }
                            iRow_start_03++;
                        }
                    }
                    // CF receives the sum, which stays 0 when nothing matched.
                    sView.Cells[iRow_start_01 - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value = sum_tien_delta;
                    iRow_start_01++;
                }
            }

        }

        /// <summary>
        /// Click cell link
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Runs after a cell button click at zero-based idxRow, idxCol on sheet 0. It
            // re-applies all section A locks from the current header ticks, applies the CE rule to
            // AJ when the click was on AJ, and always rebuilds CF.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                //Lock unlock muc A
                lockUnLockA_TK(sView, sInfo, PeriodInfo);
                //Giu nguyen Tien thue GTGT duoc giam
                if (idxCol + 1 == colGiamThue_To_khai)
                {
                    // idxCol is zero-based, hence the +1 when comparing with the one-based AJ
                    // index; AJ ticks are handled on this path, which CellChange_0 skips.
                    double so_tien = 0d;
                    if (idxCol != HTKKFile.ColumnLettersToIndex("G"))
                    {
                        so_tien = Convert.ToDouble(sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("CE") - 1].Value);
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = so_tien <= 0d ? false : sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value;
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = so_tien <= 0d;
                    }
                    // DetectIndexOfTable takes one-based rows, so idxRow + 1.
                    int indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, idxRow + 1);
                    if (indexRow >= 0 && (sInfo.Tables[indexRow].TableName == "table_1" || sInfo.Tables[indexRow].TableName == "table_2"))
                    {
                        daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                    }
                }
                // Runs for every click, so CF follows any tick change made by the click.
                capNhatToKhai(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Click cell button
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the click at zero-based row 11, column 1 opens the attached list workbook;
                // every other click does nothing.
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
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the click at zero-based row 0, column 3 opens the attached list workbook;
                // every other click does nothing.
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
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs the validators of sheets 0, 1 and 2 in that order. Each validator logs its own
            // exceptions, so the result is true unless an exception reaches this method; failures
            // show as pink cells and tab colours, not through the return value.
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Checks sheet 0: section A rows via validateTableMucA, table_4 codes, duplicate
                // codes in tables 4 to 7 and in table_1 headers, and the B_26/B_28 header rules,
                // then colours tab 0 from the highest level reached.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // The level starts from levelWarning entry 0 (0 when absent) and can only rise to
                // 2 here; 2 colours the tab pink, 1 yellow and 0 white.
                int iWarningColor = 0;
                levelWarning.TryGetValue(0, out iWarningColor);

                String message1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                String message2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                String message3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                String message4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                String message5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                String message6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                // Section A checks run first and raise the same level through the ref parameter.
                validateTableMucA(sView, sInfo, ref iWarningColor, PeriodInfo);

                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    if (sInfo.Tables[t].TableName == "table_4")
                    {
                        int IndexCol = HTKKFile.ColumnLettersToIndex("C");
                        int iFp_giaTriHangHoa = HTKKFile.ColumnLettersToIndex("L");
                        int iFp_thueGTGTDuocGiam = HTKKFile.ColumnLettersToIndex("U");

                        // With B_33 ticked every table_4 row needs a code in BM; a missing code
                        // marks C with message E_14.
                        Boolean isBtnCheckTuKhai = Convert.ToBoolean(sView.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);

                        int iStartRow = sInfo.Tables[t].Location.DataLocationTemplateRowStart;
                        for (int r = 0; r < sInfo.Tables[t].RowsValues.Count; r++) //z
                        {
                            // The mark on C is cleared before the row is checked again.
                            HTKKFile.RemoveValidate(sView, iStartRow + r - 1, IndexCol - 1, false);

                            String value31 = sView.Cells[iStartRow + r - 1, colBM - 1].Text;
                            if (isBtnCheckTuKhai && string.IsNullOrEmpty(value31))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, IndexCol - 1, message3, 0);
                                iWarningColor = 2;
                            }
                        }

                        // checkTrungGiaTri1CotTrongBang looks for repeated C values within this
                        // table using message E_12; a positive result raises the level to 2.
                        int row = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, sInfo.Tables[t], IndexCol, message1, false, -1);
                        if (row > 0)
                        {
                            iWarningColor = 2;
                        }
                    }
                }

                // CheckMaDiaDiemKd checks the cells with path ma_diadiemkd and may raise the level
                // through the ref parameter.
                GeneralFunctions.CheckMaDiaDiemKd(sView, sInfo, "ma_diadiemkd", ref iWarningColor);

                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    // The goods code in Q must not repeat within each of tables 5, 6 and 7
                    // (message E_27).
                    if (sInfo.Tables[t].TableName == "table_5" || sInfo.Tables[t].TableName == "table_6" || sInfo.Tables[t].TableName == "table_7")
                    {
                        int IndexCol = HTKKFile.ColumnLettersToIndex("Q");
                        int row = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, sInfo.Tables[t], IndexCol, message4, false, -1);
                        if (row > 0)
                        {
                            iWarningColor = 2;
                        }
                    }
                }

                //Check ma dia diem kinh doanh tabel 1 muc A
                List<String> lstKeyDD01 = new List<string>();
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    if (sInfo.Tables[t].TableName == "table_1")
                    {
                        // table_1 occurs once per place block; each block's header code
                        // ma_diaDiemKD must be unique across blocks. The first block with a code
                        // is cleared, later blocks with the same code are marked with E_27, and
                        // empty codes are ignored.
                        HTKKCMCCellInfo cell_ma_ddkd = sInfo.Tables[t].Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                        String key_ddkd_01 = sView.Cells[cell_ma_ddkd.CellTemplate.RowIndex - 1, cell_ma_ddkd.CellTemplate.ColIndex - 1].Text;
                        if (!String.IsNullOrEmpty(key_ddkd_01))
                        {
                            if (lstKeyDD01.Contains(key_ddkd_01))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, cell_ma_ddkd.CellTemplate.RowIndex - 1, cell_ma_ddkd.CellTemplate.ColIndex - 1, message4, 0);
                                iWarningColor = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, cell_ma_ddkd.CellTemplate.RowIndex - 1, cell_ma_ddkd.CellTemplate.ColIndex - 1, false);
                                lstKeyDD01.Add(key_ddkd_01);
                            }
                        }

                    }
                }


                HTKKFile.RemoveValidate(sView, cellHeader_Check_2[1], cellHeader_Check_2[0], false);
                // Monthly periods require the B_28 tick (message E_29).
                if (PeriodInfo.KieuKy == "M")
                {
                    if (!Convert.ToBoolean(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellHeader_Check_2[1], cellHeader_Check_2[0], message5, 0);
                        iWarningColor = 2;
                    }
                }
                HTKKFile.RemoveValidate(sView, cellHeader_Check_1[1], cellHeader_Check_1[0], false);
                // Exactly one of B_26 and B_28 must be ticked; both or neither mark both cells
                // with E_36. Example: a monthly form with only B_26 ticked fails the B_28 rule
                // above but passes this one.
                if ((!Convert.ToBoolean(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value) && !Convert.ToBoolean(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value)) ||
                    (ConvertHelpers.ToBoolOrDefault(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value, false) && ConvertHelpers.ToBoolOrDefault(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value, false)))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellHeader_Check_1[1], cellHeader_Check_1[0], message6, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellHeader_Check_2[1], cellHeader_Check_2[0], message6, 0);
                    iWarningColor = 2;
                }

                // The tab colour reflects the highest level reached, including any level passed in
                // through levelWarning.
                if (iWarningColor == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iWarningColor == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Can le hang do
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <param name="iwarningColor"></param>
        public void validateTableMucA(SheetView sView, HTKKCMCSheetInfo sInfo, ref int iwarningColor, HTKKPeriodInfo PeriodInfo)
        {
            // Checks every row of tables 1 to 3, then the header-dependent rules for monthly and
            // quarterly periods, raising iwarningColor to 2 on any failure.
            for (int t = 0; t < sInfo.Tables.Count; t++)
            {
                if (sInfo.Tables[t].TableName == "table_1" || sInfo.Tables[t].TableName == "table_2" || sInfo.Tables[t].TableName == "table_3")
                {
                    HTKKCMCTableInfo table = sInfo.Tables[t];
                    String message1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                    String message2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                    String message3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                    String message4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                    int IndexCol = HTKKFile.ColumnLettersToIndex("C"); //Cot add icon

                    int iFp_giaTriHangHoa = HTKKFile.ColumnLettersToIndex("L");
                    int iFpMucThuChi = HTKKFile.ColumnLettersToIndex("O");
                    int iFp_thueGTGTDuocGiam = HTKKFile.ColumnLettersToIndex("Q");
                    int iFp_thueGTGT = HTKKFile.ColumnLettersToIndex("U");

                    int iStartRow = table.Location.DataLocationTemplateRowStart;

                    // Repeated values in C within one table are marked with E_12.
                    int row = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table, IndexCol, message1, false, -1);
                    if (row > 0)
                    {
                        iwarningColor = 2;
                    }

                    for (int r = 0; r < table.RowsValues.Count; r++)
                    {
                        // Marks on O, Q and U are cleared before the two row rules.
                        HTKKFile.RemoveValidate(sView, iStartRow + r - 1, iFpMucThuChi - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + r - 1, iFp_thueGTGTDuocGiam - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + r - 1, iFp_thueGTGT - 1, false);
                        //validate A
                        double dVal_iFp_gtghh = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_giaTriHangHoa - 1].Value);
                        double dVal_iFpMucThuChi = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFpMucThuChi - 1].Value);
                        double dVal_iFp_thueGTGTDuocGiam = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGTDuocGiam - 1].Value);
                        double dVal_iFp_thueGTGT = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGT - 1].Value);
                        if (dVal_iFp_thueGTGT < dVal_iFp_gtghh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, iFp_thueGTGT - 1, message2, 0);
                            iwarningColor = 2;
                        }
                        if (dVal_iFpMucThuChi + dVal_iFp_thueGTGTDuocGiam > dVal_iFp_gtghh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, iFpMucThuChi - 1, message4, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, iFp_thueGTGTDuocGiam - 1, message4, 0);
                            iwarningColor = 2;
                        }
                    }
                }
            }
            // Header ticks are read with Convert.ToBoolean, so an empty cell reads as false.
            Boolean cbTruSoChinh = Convert.ToBoolean(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value);
            Boolean cbTruSoKhongChinh = Convert.ToBoolean(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value);
            Boolean kinhDoanhTmdt = Convert.ToBoolean(sView.Cells[cellHeader_Check_3[1], cellHeader_Check_3[0]].Value);
            Boolean chkbtKhaiThayThang = Convert.ToBoolean(sView.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);
            Boolean truC = Convert.ToBoolean(sView.Cells[cellHeader_Check_5[1], cellHeader_Check_5[0]].Value);

            String strValidate30 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
            String strValidate31 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
            int iColumnIndex30 = HTKKFile.ColumnLettersToIndex("C");
            int iFp_thueGTGTPhaiNop = HTKKFile.ColumnLettersToIndex("S");
            int iFp_ThueGTGTNopThemTaKhaiBoSung = HTKKFile.ColumnLettersToIndex("AE");
            int dem30 = 0;
            // Monthly and quarterly only: dem30 counts rows of tables 1 and 2 with a non-zero S or
            // AE, clearing the marks on C along the way.
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[t];
                    int iStartRow = table.Location.DataLocationTemplateRowStart;
                    if (sInfo.Tables[t].TableName == "table_1" || sInfo.Tables[t].TableName == "table_2")
                    {
                        for (int r = 0; r < table.RowsValues.Count; r++) //z
                        {
                            HTKKFile.RemoveValidate(sView, iStartRow + r - 1, iColumnIndex30 - 1, false);
                            Double value_th = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGTPhaiNop - 1].Value);
                            Double value_190 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_ThueGTGTNopThemTaKhaiBoSung - 1].Value);
                            if (value_th != 0 || value_190 != 0) dem30++;
                        }
                    }
                }
                // With B_28 ticked and B_30 not, a declaration where no row has S or AE marks C on
                // every row of table_1 and table_2 with E_31.
                if (cbTruSoKhongChinh && !kinhDoanhTmdt)
                {
                    if (dem30 == 0)
                    {
                        for (int t = 0; t < sInfo.Tables.Count; t++)
                        {
                            HTKKCMCTableInfo table = sInfo.Tables[t];
                            int iStartRow = table.Location.DataLocationTemplateRowStart;
                            if (sInfo.Tables[t].TableName == "table_1" || sInfo.Tables[t].TableName == "table_2")
                            {
                                for (int r = 0; r < table.RowsValues.Count; r++) //z
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, iColumnIndex30 - 1, strValidate31, 0);
                                    iwarningColor = 2;
                                }
                            }
                        }
                    }
                }
                // With both B_28 and B_30 ticked, every table_2 row whose S and AE are both zero
                // is marked with E_30.
                if (cbTruSoKhongChinh && kinhDoanhTmdt)
                {
                    for (int t = 0; t < sInfo.Tables.Count; t++)
                    {
                        HTKKCMCTableInfo table = sInfo.Tables[t];
                        int iStartRow = table.Location.DataLocationTemplateRowStart;
                        if (sInfo.Tables[t].TableName == "table_2")
                        {
                            for (int r = 0; r < table.RowsValues.Count; r++) //z
                            {
                                Double value_th = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGTPhaiNop - 1].Value);
                                Double value_190 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_ThueGTGTNopThemTaKhaiBoSung - 1].Value);
                                if (value_th == 0 && value_190 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, iColumnIndex30 - 1, strValidate30, 0);
                                    iwarningColor = 2;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 1 needs at least one row of its first table with the exact text "00" in
                // BB; otherwise Y is marked with E_23 on every row.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int iWarningColor = 0;
                // The level starts from levelWarning entry 0, the same entry the other validators
                // read.
                levelWarning.TryGetValue(0, out iWarningColor);

                // With no model for sheet 1 the method returns before the tab colour is set.
                if (sInfo == null) return;
                String message1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")); 
                String message2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")); 
                int IndexCol = HTKKFile.ColumnLettersToIndex("Y");
                int iFp_giaTriHangHoa = HTKKFile.ColumnLettersToIndex("BB");
                HTKKCMCTableInfo table = sInfo.Tables[0];

                int iStartRow = table.Location.DataLocationTemplateRowStart;
                List<String> lstVal = new List<string>();
                for (int r = 0; r < table.RowsValues.Count; r++) //z
                {
                    String val = sView.Cells[iStartRow + r - 1, iFp_giaTriHangHoa - 1].Text;
                    lstVal.Add(val);
                    
                }
                // lstVal gets one entry per row, so this branch runs only when the table has no
                // rows.
                if (lstVal.Count == 0)
                {
                    for (int r = 0; r < table.RowsValues.Count; r++) //z
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, IndexCol - 1, message1, 0);
                        iWarningColor = 2;
                    }
                }
                // The match is on the displayed text, so "0" or " 00" do not count.
                int dem0 = lstVal.FindIndex(x => x == "00");
                if (dem0 < 0)
                {
                    for (int r = 0; r < table.RowsValues.Count; r++) //z
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, IndexCol - 1, message2, 0);
                        iWarningColor = 2;
                    }
                }
                if (iWarningColor == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (iWarningColor == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 2: when two or more tables have a first row that HaveToValidateRow
                // rejects, C is marked with E_24 on every row of every table.
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];

                int iWarningColor = 0;
                levelWarning.TryGetValue(0, out iWarningColor);
                // With no model for sheet 2 the method returns before clearing any mark.
                if (sInfo == null) return;
                String strValidate = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                int IndexCol = HTKKFile.ColumnLettersToIndex("C");

                //Remove validate het
                foreach (HTKKCMCTableInfo item1 in sInfo.Tables)
                {
                    // All C marks are cleared first so the result reflects only the current data.
                    HTKKCMCTableInfo table = item1;
                    int iStartRow = table.Location.DataLocationTemplateRowStart;

                    for (int r = 0; r < table.RowsValues.Count; r++)
                    {
                        HTKKFile.RemoveValidate(sView, iStartRow + r - 1, IndexCol - 1, false);
                    }
                }
                //Kiem tra xem co 2 bang tro len de them positin
                int dem = 0;
                foreach (HTKKCMCTableInfo item1 in sInfo.Tables)
                {
                    HTKKCMCTableInfo table = item1;

                    // Only the first row of each table is tested; a table without rows makes
                    // RowsValues[0] throw, which is logged and leaves the tab colour unchanged.
                    bool check = GeneralFunctions.HaveToValidateRow(table.RowsInfo, table.RowsValues[0].RowValue.ToArray());
                    if (!check)
                    {
                        dem++;
                    }
                }
                // One rejected table is accepted; two or more mark everything.
                if (dem >= 2)
                {
                    foreach (HTKKCMCTableInfo item1 in sInfo.Tables)
                    {
                        HTKKCMCTableInfo table = item1;
                        int iStartRow = table.Location.DataLocationTemplateRowStart;
                        for (int r = 0; r < table.RowsValues.Count; r++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + r - 1, IndexCol - 1, strValidate, 0);
                            iWarningColor = 2;
                        }
                    }
                }
                if (iWarningColor == 2) winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (iWarningColor == 1) winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only key presses on sheet 0 act; exceptions are ignored.
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; // sheet thanh toan
                    // Every other table sharing the name of table 0 gets its truSoChinh header
                    // cell passed to LockUnLockCol with (true, true); see
                    // removeTruSoChinhTuBangSau.
                    removeTruSoChinhTuBangSau(sView, 0, sInfo, "truSoChinh");
                    // The same is done for table_4 copies, keeping the one with TableID "1" as the
                    // reference.
                    int tbIndex = sInfo.Tables.FindIndex(x => x.TableName == "table_4" && x.TableID == "1");
                    if (tbIndex >= 0)
                    {
                        removeTruSoChinhTuBangSau(sView, tbIndex, sInfo, "truSoChinh");
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Sets the flag pairs of the header ticks per period kind: monthly gives B_28 to B_33
        /// (false, false) and B_26 and B_35 (true, true); daily gives B_26 to B_33 (true, true) and
        /// B_35 (false, false); quarterly gives B_26 to B_33 (false, false) and B_35 (true, true).
        /// Yearly periods change nothing.
        /// </summary>
        public void lockUnLockHeaderCheck(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Rows from ArrayCellId are zero-based, so +1 gives the one-based rows the helper
            // takes; each range runs from the first row to the second inclusive.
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

        /// <summary>
        /// Lock unlokc muc A
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <param name="PeriodInfo"></param>
        public void lockUnLockA_TK(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Reads the header ticks with Convert.ToBoolean, so an empty cell counts as false; the
            // locks below follow the ticks as they stand at the moment of the call.
            Boolean cbTruSoChinh = Convert.ToBoolean(sView.Cells[cellHeader_Check_1[1], cellHeader_Check_1[0]].Value);
            Boolean cbTruSoKhongChinh = Convert.ToBoolean(sView.Cells[cellHeader_Check_2[1], cellHeader_Check_2[0]].Value);
            Boolean chkbtDdkdKinhDoanhTmdt = Convert.ToBoolean(sView.Cells[cellHeader_Check_3[1], cellHeader_Check_3[0]].Value);
            Boolean chkbtKhaiThayThang = Convert.ToBoolean(sView.Cells[cellHeader_Check_4[1], cellHeader_Check_4[0]].Value);
            Boolean truC = Convert.ToBoolean(sView.Cells[cellHeader_Check_5[1], cellHeader_Check_5[0]].Value);

            // Header cells of the KinhDoanhTMDT and KinhDoanhLPS blocks, found by XML path; their
            // RowIndex is already one-based and goes to lockUnlockMultiCellsStatic unchanged.
            HTKKCMCCellInfo cTruSoChinh_Ma = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            HTKKCMCCellInfo cTruSoChinh_Ten = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/diaChi");
            HTKKCMCCellInfo cTruSoKhac_Ma = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            HTKKCMCCellInfo cTruSoKhac_Ten = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/diaChi");

            // Column lists per table: table_4 uses C, L and Q; table_5 the nine columns in
            // lstColBig; table_6 the same nine; table_7 those nine plus AX.
            List<int> lstCol_head = new List<int>();
            lstCol_head.Add(HTKKFile.ColumnLettersToIndex("C"));
            lstCol_head.Add(HTKKFile.ColumnLettersToIndex("L"));
            lstCol_head.Add(HTKKFile.ColumnLettersToIndex("Q"));

            List<int> lstColBig = new List<int>();
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("C"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("I"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("L"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("Q"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("U"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("AD"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("AH"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("AP"));
            lstColBig.Add(HTKKFile.ColumnLettersToIndex("AT"));
            // Copies, so adding AX to listA_7 leaves lstColBig and listA_6 unchanged.
            List<int> listA_6 = new List<int>(lstColBig);
            List<int> listA_7 = new List<int>(lstColBig);
            listA_7.Add(HTKKFile.ColumnLettersToIndex("AX"));

            //Check khai bo sung thay the khac
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                // Monthly and quarterly with B_28 and B_30: table_1, the KinhDoanhLPS header rows
                // and table_3 get (true, true), table_2 gets (false, false).
                if (cbTruSoKhongChinh && chkbtDdkdKinhDoanhTmdt)
                {
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        List<int> listMucA = getColsLockMucA(table);
                        if (table.TableName == "table_1") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, true, true, true);
                    }
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        List<int> listMucA = getColsLockMucA(table);
                        if (table.TableName == "table_2") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, false, false, true);
                    }

                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cTruSoKhac_Ma.CellTemplate.RowIndex, cTruSoKhac_Ten.CellTemplate.RowIndex, true, true);

                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        List<int> listMucA = getColsLockMucA(table);
                        if (table.TableName == "table_3") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, true, true, true);
                    }
                }
                // B_28 without B_30: table_1 and table_2 get (false, false), the KinhDoanhLPS
                // header rows and table_3 (true, true). With B_28 off nothing here changes tables
                // 1 to 3.
                if (cbTruSoKhongChinh && !chkbtDdkdKinhDoanhTmdt)
                {
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        List<int> listMucA = getColsLockMucA(table);
                        if (table.TableName == "table_1") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, false, false, true);
                    }

                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        List<int> listMucA = getColsLockMucA(table);
                        if (table.TableName == "table_2") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, false, false, true);
                    }

                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cTruSoKhac_Ma.CellTemplate.RowIndex, cTruSoKhac_Ten.CellTemplate.RowIndex, true, true);
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        List<int> listMucA = getColsLockMucA(table);
                        if (table.TableName == "table_3") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, true, true, true);
                    }
                }
                // B_33 gives tables 4 to 7 the (false, false) pair on their column lists,
                // otherwise (true, true).
                if (chkbtKhaiThayThang)
                {
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        if (table.TableName == "table_4") GeneralFunctions.LockUnLockColsInTable(sView, table, lstCol_head, false, false, true);
                        if (table.TableName == "table_5") GeneralFunctions.LockUnLockColsInTable(sView, table, lstColBig, false, false, true);
                        if (table.TableName == "table_6") GeneralFunctions.LockUnLockColsInTable(sView, table, listA_6, false, false, true);
                        if (table.TableName == "table_7") GeneralFunctions.LockUnLockColsInTable(sView, table, listA_7, false, false, true);
                    }
                }
                else
                {
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        if (table.TableName == "table_4") GeneralFunctions.LockUnLockColsInTable(sView, table, lstCol_head, true, true, true);
                        if (table.TableName == "table_5") GeneralFunctions.LockUnLockColsInTable(sView, table, lstColBig, true, true, true);
                        if (table.TableName == "table_6") GeneralFunctions.LockUnLockColsInTable(sView, table, listA_6, true, true, true);
                        if (table.TableName == "table_7") GeneralFunctions.LockUnLockColsInTable(sView, table, listA_7, true, true, true);
                    }
                }

                // Re-applies the CE rule to AJ on every row of table_1 and table_2: CE at or below
                // zero forces AJ false and locks it, a positive CE keeps its value and leaves it
                // editable.
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.TableName == "table_1" || table.TableName == "table_2")
                    {
                        int iStartRow = table.Location.DataLocationTemplateRowStart;
                        double value;
                        foreach (HTKKCMCRowValue item1 in table.RowsValues)
                        {
                            value = Convert.ToDouble(sView.Cells[iStartRow - 1, HTKKFile.ColumnLettersToIndex("CE") - 1].Value);
                            sView.Cells[iStartRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = value <= 0d ? false : sView.Cells[iStartRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value;
                            sView.Cells[iStartRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = value <= 0d;
                            iStartRow++;
                        }
                    }
                }
            }
            // Daily periods: KinhDoanhTMDT header rows, tables 1 and 2 and tables 4 to 7 get
            // (true, true); KinhDoanhLPS header rows and table_3 get (false, false).
            if (PeriodInfo.KieuKy == "D")
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cTruSoChinh_Ma.CellTemplate.RowIndex, cTruSoChinh_Ten.CellTemplate.RowIndex, true, true);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    List<int> listMucA = getColsLockMucA(table);
                    if (table.TableName == "table_1" || table.TableName == "table_2") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, true, true, true);
                }

                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cTruSoKhac_Ma.CellTemplate.RowIndex, cTruSoKhac_Ten.CellTemplate.RowIndex, false, false);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    List<int> listMucA = getColsLockMucA(table);
                    if (table.TableName == "table_3") GeneralFunctions.LockUnLockColsInTable(sView, table, listMucA, false, false, true);
                }

                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.TableName == "table_4") GeneralFunctions.LockUnLockColsInTable(sView, table, lstCol_head, true, true, true);
                    if (table.TableName == "table_5") GeneralFunctions.LockUnLockColsInTable(sView, table, lstColBig, true, true, true);
                    if (table.TableName == "table_6") GeneralFunctions.LockUnLockColsInTable(sView, table, listA_6, true, true, true);
                    if (table.TableName == "table_7") GeneralFunctions.LockUnLockColsInTable(sView, table, listA_7, true, true, true);
                }
            }
        }

        /// <summary>
        /// Section A columns handled together by lockUnLockA_TK: C, L, O, Q and U for every table,
        /// plus Z for table_1 only.
        /// </summary>
        public List<int> getColsLockMucA(HTKKCMCTableInfo table)
        {
            List<int> list = new List<int>();
            list.Add(HTKKFile.ColumnLettersToIndex("C"));
            list.Add(HTKKFile.ColumnLettersToIndex("L"));
            list.Add(HTKKFile.ColumnLettersToIndex("O"));
            list.Add(HTKKFile.ColumnLettersToIndex("Q"));
            list.Add(HTKKFile.ColumnLettersToIndex("U"));
            if (table.TableName == "table_1")
                list.Add(HTKKFile.ColumnLettersToIndex("Z"));
            return list;
        }

        /// <summary>
        /// Passes the header cell at pathTruSoChinh of every table that shares the name of the
        /// table at tableIndex, except that table itself, to LockUnLockCol with (true, true);
        /// tables without that header cell are skipped.
        /// </summary>
        public void removeTruSoChinhTuBangSau(SheetView sView, int tableIndex, HTKKCMCSheetInfo sInfo, String pathTruSoChinh)
        {
            String tableName = sInfo.Tables[tableIndex].TableName;
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                if (tableIndex != i && tableName == sInfo.Tables[i].TableName)
                {
                    HTKKCMCCellInfo truSoChinh = sInfo.Tables[i].Header.StaticCells.Find(x => x.Path == pathTruSoChinh);
                    if (truSoChinh != null)
                    {
                        GeneralFunctions.LockUnLockCol(sView, truSoChinh.CellTemplate.RowIndex, truSoChinh.CellTemplate.ColIndex, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the section A totals: for every row of tables 1 to 3, L, O, Q, S, U, Z and AE are
        /// summed into tongCT11 to tongCT17 in that order, and the S and AE totals are repeated in
        /// the two CT20 cells.
        /// </summary>
        public void tinhSumCt18_19_20_tk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            double dTongCt11 = 0d;
            double dTongCt12 = 0d;
            double dTongCt13 = 0d;
            double dTongCt14 = 0d;
            double dTongCt15 = 0d;
            double dTongCt16 = 0d;
            double dTongCt17 = 0d;

            // Sums cover every block of tables 1 to 3, whatever header tick is set.
            for (int t = 0; t < sInfo.Tables.Count; t++)
            {
                if (sInfo.Tables[t].TableName == "table_1" || sInfo.Tables[t].TableName == "table_2" || sInfo.Tables[t].TableName == "table_3")
                {
                    int iFp_maDiaDiem = HTKKFile.ColumnLettersToIndex("C");
                    int iFp_giaTriHangHoa = HTKKFile.ColumnLettersToIndex("L");
                    int iFpMucThuChi = HTKKFile.ColumnLettersToIndex("O");
                    int IndexCol = HTKKFile.ColumnLettersToIndex("Q");
                    int iFp_thueGTGTDuocGiam = HTKKFile.ColumnLettersToIndex("S");
                    int iFp_thueGTGT = HTKKFile.ColumnLettersToIndex("U");
                    int iFp_thueGTGT_1 = HTKKFile.ColumnLettersToIndex("Z");
                    int iFp_tongCong = HTKKFile.ColumnLettersToIndex("AE");

                    int iStartRow = sInfo.Tables[t].Location.DataLocationTemplateRowStart;
                    for (int r = 0; r < sInfo.Tables[t].RowsValues.Count; r++)
                    {
                        HTKKFile.RemoveValidate(sView, iStartRow + r - 1, HTKKFile.ColumnLettersToIndex("U"), false);
                        double dCt11 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_giaTriHangHoa - 1].Value);
                        double dCt12 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFpMucThuChi - 1].Value);
                        double dCt13 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, IndexCol - 1].Value);
                        double dcT14 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGTDuocGiam - 1].Value);
                        double dcT15 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGT - 1].Value);
                        double dcT16 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGT_1 - 1].Value);
                        double dcT17 = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_tongCong - 1].Value);
                        dTongCt11 += dCt11;
                        dTongCt12 += dCt12;
                        dTongCt13 += dCt13;
                        dTongCt14 += dcT14;
                        dTongCt15 += dcT15;
                        dTongCt16 += dcT16;
                        dTongCt17 += dcT17;
                    }
                }
            }
            // Target cells are located by XML path; a path missing from the sheet model makes Find
            // return null and the write throw into the caller's handler.
            HTKKCMCCellInfo cCTiet_CT18_CT11 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT11");
            HTKKCMCCellInfo cCTiet_CT18_CT12 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT12");
            HTKKCMCCellInfo cCTiet_CT18_CT13 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT13");
            HTKKCMCCellInfo cCTiet_CT18_CT14 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT14");
            HTKKCMCCellInfo cCTiet_CT18_CT15 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT15");
            HTKKCMCCellInfo cCTiet_CT18_CT16 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT16");
            HTKKCMCCellInfo cCTiet_CT18_CT17 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/TongCongCT18/tongCT17");
            HTKKCMCCellInfo cSoThueConPhaiNopCT20_gtgt = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT20/soThueGTGT_ct14");
            HTKKCMCCellInfo cSoThueConPhaiNopCT20_tncn = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/SoThueConPhaiNopCT20/soThueTNCN_ct17");

            sView.Cells[cCTiet_CT18_CT11.CellTemplate.RowIndex - 1, cCTiet_CT18_CT11.CellTemplate.ColIndex - 1].Value = dTongCt11;
            sView.Cells[cCTiet_CT18_CT12.CellTemplate.RowIndex - 1, cCTiet_CT18_CT12.CellTemplate.ColIndex - 1].Value = dTongCt12;
            sView.Cells[cCTiet_CT18_CT13.CellTemplate.RowIndex - 1, cCTiet_CT18_CT13.CellTemplate.ColIndex - 1].Value = dTongCt13;
            sView.Cells[cCTiet_CT18_CT14.CellTemplate.RowIndex - 1, cCTiet_CT18_CT14.CellTemplate.ColIndex - 1].Value = dTongCt14;
            sView.Cells[cCTiet_CT18_CT15.CellTemplate.RowIndex - 1, cCTiet_CT18_CT15.CellTemplate.ColIndex - 1].Value = dTongCt15;
            sView.Cells[cCTiet_CT18_CT16.CellTemplate.RowIndex - 1, cCTiet_CT18_CT16.CellTemplate.ColIndex - 1].Value = dTongCt16;
            sView.Cells[cCTiet_CT18_CT17.CellTemplate.RowIndex - 1, cCTiet_CT18_CT17.CellTemplate.ColIndex - 1].Value = dTongCt17;
            // Example: two rows with S 100 and 250 give 350 in both tongCT14 and soThueGTGT_ct14.
            sView.Cells[cSoThueConPhaiNopCT20_gtgt.CellTemplate.RowIndex - 1, cSoThueConPhaiNopCT20_gtgt.CellTemplate.ColIndex - 1].Value = dTongCt14;
            sView.Cells[cSoThueConPhaiNopCT20_tncn.CellTemplate.RowIndex - 1, cSoThueConPhaiNopCT20_tncn.CellTemplate.ColIndex - 1].Value = dTongCt17;
        }

        /// <summary>
        /// Amount per composite key for the summary table; TongHopBangD clears it at its start and
        /// createKeysTableD adds to it.
        /// </summary>
        private Dictionary<string, double> dicKeysTableD = new Dictionary<string, double>();

        /// <summary>
        /// Loads the excise catalogue from one XML file of Cell elements whose Value attribute
        /// holds "###"-separated fields. Returns code to display text, and sets dicDMThueDB to
        /// display text to full array for the lookup in CellChange_0.
        /// </summary>
        public Dictionary<String, String> GetDMThueTieuThuDB(String pathFile)
        {
            try
            {
                String pathDMThueTieuThuDacBiet = pathFile;
                // Any earlier successful load by this method or GetDMThueTieuThuDBNew is returned
                // without reading pathFile.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // A missing file returns null and leaves both dictionaries unchanged.
                if (!File.Exists(pathDMThueTieuThuDacBiet)) return null;
                xmlDoc.Load(pathDMThueTieuThuDacBiet);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in xmlNodeList)
                {
                    String val = node.Attributes["Value"].Value;
                    String[] arrTemp = Regex.Split(val, "###");
                    // Entries need at least five fields. Example: "a###C1###Name###u###10" gives
                    // dicResult["C1"] = "Name (10%)" and dic["Name (10%)"] = all five fields; the
                    // first entry wins for a repeated code or text.
                    if (arrTemp.Length > 4)
                    {
                        String key = arrTemp[1];
                        String value = arrTemp[2].Trim() + " (" + arrTemp[4].Trim() + "%)";
                        if (!dicResult.ContainsKey(key)) dicResult.Add(key, value);
                        if (!dic.ContainsKey(value)) dic.Add(value, arrTemp);
                    }
                }
                // Both fields are replaced only after the whole file has been read.
                this.dicDMThueDB = dic;
                this.dicDMThueDBTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads the excise catalogue from a list of catalogue descriptors, each either a
        /// new-format pair of JSON files or an old-format XML file, into the same two dictionaries
        /// as GetDMThueTieuThuDB.
        /// </summary>
        public Dictionary<String, String> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                // Shares the cache of GetDMThueTieuThuDB, so whichever loader succeeds first
                // answers both.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                CatalogItem dmItem;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                String dataFile = "";

                // A null or empty descriptor list returns null and leaves the cache empty.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (PathDm hdfSysDanhmuc in pathDms)
                    {
                        if (hdfSysDanhmuc == null) continue;

                        // New format: one JSON file with the configuration, one with the items; a
                        // descriptor lacking either path is skipped.
                        if (hdfSysDanhmuc.dmNew)
                        {
                            if (HTKKFormater.isNullString(hdfSysDanhmuc.pathDataDm)
                            || HTKKFormater.isNullString(hdfSysDanhmuc.pathSaveInt))
                            {
                                continue;
                            }

                            // The saved configuration file is used when it exists, otherwise the
                            // interface copy.
                            dataFile = (File.Exists((hdfSysDanhmuc.pathSaveDataFile)) ? hdfSysDanhmuc.pathSaveDataFile : hdfSysDanhmuc.pathSaveInt);
                            string jsonCf = File.ReadAllText(dataFile);
                            dmconfig dm = serializer.Deserialize<dmconfig>(jsonCf);

                            jsonCf = File.ReadAllText(hdfSysDanhmuc.pathDataDm);
                            danhmuc itemDanhMucInterface = serializer.Deserialize<danhmuc>(jsonCf);

                            if (itemDanhMucInterface != null && itemDanhMucInterface.items.Count > 0)
                            {
                                if (dm == null || dm.dmcfs.Count == 0) continue;

                                List<CatalogItem> lstItem = itemDanhMucInterface.items;
                                CatalogConfigEntry dmCelltemplate = null;
                                // The first configuration entry whose type equals the item list's
                                // type supplies the rules for this descriptor.
                                foreach (CatalogConfigEntry item in dm.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(item.type) && item.type.Equals(itemDanhMucInterface.type))
                                    {
                                        dmCelltemplate = item;
                                        break;
                                    }
                                }

                                // No matching entry, or one without cells, ends the whole call
                                // with null, discarding entries gathered from earlier descriptors
                                // and leaving the cache empty.
                                if (dmCelltemplate == null || dmCelltemplate.cells == null || dmCelltemplate.cells.Count == 0) return null;

                                for (int j = 0; j < lstItem.Count; j++)
                                {
                                    CatalogItem itemDanhMuc = lstItem[j];
                                    dmItem = itemDanhMuc;
                                    // With no active list, an item counts when its check text
                                    // converts to true; Convert.ToBoolean throws on text other
                                    // than true or false, which ends the load with null.
                                    if (HTKKFormater.isNullString(dmCelltemplate.active))
                                    {
                                        if (!HTKKFormater.isNullString(itemDanhMuc.check) && Convert.ToBoolean(itemDanhMuc.check))
                                        {
                                            String[] arrTemp = new String[] { itemDanhMuc.id, itemDanhMuc.ma, itemDanhMuc.ten, itemDanhMuc.dvt, itemDanhMuc.thuesuat, "0", "1" };
                                            String key1 = arrTemp[1];
                                            String value1 = arrTemp[2];
                                            if (!string.IsNullOrEmpty(itemDanhMuc.thuesuat))
                                            {
                                                // New-format display text has a space before the
                                                // percent sign, e.g. "Name (10 %)", unlike "Name
                                                // (10%)" built by GetDMThueTieuThuDB.
                                                value1 = value1 + " (" + itemDanhMuc.thuesuat + " %)";
                                            }
                                            // GetParentDanhMuc receives both dictionaries by
                                            // reference and the parent code, before the item
                                            // itself is added; the first entry wins for a repeated
                                            // code or text.
                                            GeneralFunctions.GetParentDanhMuc(ref dicResult, ref dic, itemDanhMuc.macha, itemDanhMucInterface.items);
                                            //Gan Gia tri cho Dictionary
                                            if (!dicResult.ContainsKey(key1)) dicResult.Add(key1, value1);
                                            if (!dic.ContainsKey(value1)) dic.Add(value1, arrTemp);
                                        }
                                    }
                                    else
                                    {

                                        // With an active list, the item id must appear between
                                        // tildes: active "~3~7~" admits ids 3 and 7 but not 1,
                                        // since "~1~" is absent; check must then be exactly
                                        // "true".
                                        if (dmCelltemplate.active.IndexOf("~" + itemDanhMuc.id + "~") > -1)
                                        {
                                            if ("true".Equals(itemDanhMuc.check))
                                            {
                                                String[] arrTemp = new String[] { itemDanhMuc.id, itemDanhMuc.ma, itemDanhMuc.ten, itemDanhMuc.dvt, itemDanhMuc.thuesuat, "0", "1" };
                                                String key1 = arrTemp[1];
                                                String value1 = arrTemp[2];
                                                if (!string.IsNullOrEmpty(itemDanhMuc.thuesuat))
                                                {
                                                    value1 = value1 + " (" + itemDanhMuc.thuesuat + " %)";
                                                }
                                                GeneralFunctions.GetParentDanhMuc(ref dicResult, ref dic, itemDanhMuc.macha, itemDanhMucInterface.items);
                                                //Gan Gia tri cho Dictionary
                                                if (!dicResult.ContainsKey(key1)) dicResult.Add(key1, value1);
                                                if (!dic.ContainsKey(value1)) dic.Add(value1, arrTemp);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // Old format: the saved XML file when it exists, otherwise the
                            // interface copy.
                            dataFile = (File.Exists((hdfSysDanhmuc.pathSaveDataFileOld)) ? hdfSysDanhmuc.pathSaveDataFileOld : hdfSysDanhmuc.pathSaveIntOld);
                            XmlDocument xmlDoc = new System.Xml.XmlDocument();
                            xmlDoc.Load(dataFile);
                            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Cell");

                            foreach (XmlNode node in xmlNodeList)
                            {
                                String val = node.Attributes["Value"].Value;
                                String[] arrTemp = Regex.Split(val, "###");
                                if (arrTemp.Length > 2)
                                {
                                    // Only entries whose last "###" field is "1" are loaded; field
                                    // 4, when non-empty, is appended as the rate in parentheses.
                                    if (arrTemp[arrTemp.Length - 1] == "1")
                                    {
                                        String key1 = arrTemp[1];
                                        String value1 = arrTemp[2].Trim();
                                        String value2 = arrTemp[4].Trim();
                                        if (!string.IsNullOrEmpty(value2))
                                        {
                                            value1 = value1 + " (" + value2 + " %)";
                                        }
                                        if (!dicResult.ContainsKey(key1)) dicResult.Add(key1, value1);
                                        if (!dic.ContainsKey(value1)) dic.Add(value1, arrTemp);
                                    }
                                }
                            }
                        }
                    }
                }
                // The cache fields are replaced only when the whole list was read without error.
                this.dicDMThueDB = dic;
                this.dicDMThueDBTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lay danh muc don vi
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<String, String> GetDMDonVi(String pathFile)
        {
            // Reads Item elements of an XML file and numbers their value attributes "1", "2", ...
            // in document order.
            try
            {
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Item");
                int pos = 0;
                foreach (XmlNode node in xmlNodeList)
                {
                    String value = node.Attributes["value"].Value;
                    pos++;
                    // The counter gives unique keys, so duplicate values are kept under separate
                    // numbers.
                    dic.Add(pos.ToString(), value);
                }
                this.dicDMDonVi = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Same reading as GetDMDonVi and the same cache field, so the first of the two to load
        /// answers both.
        /// </summary>
        public Dictionary<String, String> GetDMTTDBDonVi(String pathFile)
        {
            try
            {
                // An earlier load by either method is returned without reading pathFile.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Item");
                int pos = 0;
                foreach (XmlNode node in xmlNodeList)
                {
                    String value = node.Attributes["value"].Value;
                    pos++;
                    dic.Add(pos.ToString(), value);
                }
                this.dicDMDonVi = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc khoang san.
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<String, String> GetDMKhoangSan(String pathFile)
        {
            // Loads the old-format mineral catalogue: code (field 1) to name (field 2) as the
            // result, and name to full array in dicDMKhoangSan.
            try
            {
                // Shares the cache with GetDMKhoangSanNew and GetDMKSBVMT; the first successful
                // loader answers all three.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in xmlNodeList)
                {
                    String val = node.Attributes["Value"].Value;
                    String[] arrTemp = Regex.Split(val, "###");
                    String key = arrTemp[1];
                    String value = arrTemp[2];
                    // Dictionary.Add throws on a repeated code or name, so such a file logs and
                    // returns null, leaving both fields unchanged; an entry with fewer than three
                    // fields throws the same way.
                    dicResult.Add(key, value);
                    dic.Add(value, arrTemp);
                }
                this.dicDMKhoangSan = dic;
                this.dicDMKhoangSanTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads the mineral catalogue from descriptors, expands items with provincial prices,
        /// resolves repeated names, and keys every item by a composite id. dicDMKhoangSan maps that
        /// id to a ten-field array and _dmKSData holds the items for getDonGia.
        /// </summary>
        public Dictionary<String, String> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            CatalogItem dmItem;
            String stringPhiCtnTaiNguyenDuocMienThue = "###0103###020101###020302###020303###0301###0302###0303###0304###0401###0402###0403###0404###0405###0702###07030101###07030102###07030201###07030202###090201###090202###090204###090205###";
            try
            {
                // _isDmMoi is set before the cache check, so it is set even when the cached result
                // is returned.
                _isDmMoi = true;
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                // _dmKSData is replaced only on a real load; a cached return keeps the previous
                // list.
                _dmKSData = new List<CatalogItem>();
                List<CatalogItem> lstItemTmp = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                String dataFile = "";

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (PathDm hdfSysDanhmuc in pathDms)
                    {
                        if (hdfSysDanhmuc == null) continue;

                        if (hdfSysDanhmuc.dmNew)
                        {
                            // Provincial price paths of every new-format descriptor are merged
                            // into the pathDonGiaTinh field without duplicates.
                            if (hdfSysDanhmuc.pathDonGiaTinh != null && hdfSysDanhmuc.pathDonGiaTinh.Count > 0)
                            {
                                foreach (var pathTinh in hdfSysDanhmuc.pathDonGiaTinh)
                                {
                                    String valueTinh = pathDonGiaTinh.Find(o => o.Equals(pathTinh));
                                    if (HTKKFormater.isNullString(valueTinh))
                                        pathDonGiaTinh.Add(pathTinh);
                                }
                            }

                            if (HTKKFormater.isNullString(hdfSysDanhmuc.pathDataDm)
                            || HTKKFormater.isNullString(hdfSysDanhmuc.pathSaveInt))
                            {
                                continue;
                            }

                            // The saved configuration file is used when it exists, otherwise the
                            // interface copy.
                            dataFile = (File.Exists((hdfSysDanhmuc.pathSaveDataFile)) ? hdfSysDanhmuc.pathSaveDataFile : hdfSysDanhmuc.pathSaveInt);
                            string jsonCf = File.ReadAllText(dataFile);
                            dmconfig dm = serializer.Deserialize<dmconfig>(jsonCf);

                            jsonCf = File.ReadAllText(hdfSysDanhmuc.pathDataDm);
                            danhmuc itemDanhMucInterface = serializer.Deserialize<danhmuc>(jsonCf);

                            if (itemDanhMucInterface != null && itemDanhMucInterface.items.Count > 0)
                            {
                                if (dm == null || dm.dmcfs.Count == 0) continue;

                                List<CatalogItem> lstItem = itemDanhMucInterface.items;
                                CatalogConfigEntry dmCelltemplate = null;
                                foreach (CatalogConfigEntry item in dm.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(item.type) && item.type.Equals(itemDanhMucInterface.type))
                                    {
                                        dmCelltemplate = item;
                                        break;
                                    }
                                }

                                // No matching configuration entry, or one without cells, ends the
                                // call with null and leaves the cache empty.
                                if (dmCelltemplate == null || dmCelltemplate.cells == null || dmCelltemplate.cells.Count == 0) return null;

                                for (int j = 0; j < lstItem.Count; j++)
                                {
                                    CatalogItem itemDanhMuc = lstItem[j];
                                    dmItem = itemDanhMuc;
                                    // Unlike the excise and environment loaders, items are not
                                    // filtered by check: with no active list every item is taken,
                                    // otherwise only those whose id appears between tildes.
                                    if (HTKKFormater.isNullString(dmCelltemplate.active))
                                    {
                                        lstItemTmp.Add(itemDanhMuc);
                                    }
                                    else
                                    {

                                        if (dmCelltemplate.active.IndexOf("~" + itemDanhMuc.id + "~") > -1)
                                        {
                                            lstItemTmp.Add(itemDanhMuc);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Old format: the saved XML file when it exists, otherwise the
                            // interface copy; only entries whose last "###" field is "1" are kept.
                            dataFile = (File.Exists((hdfSysDanhmuc.pathSaveDataFileOld)) ? hdfSysDanhmuc.pathSaveDataFileOld : hdfSysDanhmuc.pathSaveIntOld);
                            XmlDocument xmlDoc = new System.Xml.XmlDocument();
                            xmlDoc.Load(dataFile);
                            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Cell");

                            foreach (XmlNode node in xmlNodeList)
                            {
                                String val = node.Attributes["Value"].Value;
                                String[] arrTemp = Regex.Split(val, "###");

                                if (arrTemp[arrTemp.Length - 1] == "1")
                                {
                                    CatalogItem item = new CatalogItem();
                                    item.id = arrTemp[0];
                                    item.ma = arrTemp[1];
                                    item.ten = arrTemp[2];
                                    item.dvt = arrTemp[3];
                                    item.thuesuat = arrTemp[4];

                                    // For the one year and yearly period kind tested here, every
                                    // old-format entry is dropped after it is built.
                                    if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                    {
                                        continue;
                                    }

                                    lstItemTmp.Add(item);
                                }
                            }
                        }
                    }
                }

                if (lstItemTmp != null && lstItemTmp.Count > 0)
                {
                    // Each item whose code appears in the provincial price list gets one copy per
                    // provincial price before it, with cqtgia set and isCqt true; for monthly
                    // periods the item itself is dropped. Items without a provincial price pass
                    // through unchanged.
                    List<CatalogItem> lstTaiNguyen = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    List<CatalogItem> lstTmp = Serializer.DeepCopy<List<CatalogItem>>(lstItemTmp);
                    foreach (CatalogItem iT in lstItemTmp)
                    {
                        List<CatalogItem> valueTinh = lstTaiNguyen.FindAll(obj => obj.ma.Equals(iT.ma));
                        if (valueTinh != null && valueTinh.Count > 0)
                        {
                            CatalogItem itemFound = lstTmp.Find(obj => obj.id == iT.id);
                            // index is the item's position in lstTmp at the time of the lookup;
                            // copies are inserted from there on, so they take the item's place in
                            // the order.
                            int index = lstTmp.FindIndex(obj => obj.id == iT.id);
                            if (itemFound != null)
                            {
                                // Monthly periods keep only the provincial copies; other kinds
                                // keep the original item after its copies.
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    lstTmp.Remove(itemFound);
                                }
                            }
                            bool isAdd = false;
                            for (int i = 0; i < valueTinh.Count; i++)
                            {
                                CatalogItem itemTmpChange = Serializer.DeepCopy<CatalogItem>(iT);

                                itemTmpChange.cqtgia = valueTinh[i].cqtgia;
                                itemTmpChange.isCqt = true;
                                lstTmp.Insert(index + i, itemTmpChange);
                            }
                            if (PeriodInfo.KieuKy == "M")
                                lstTmp.Remove(itemFound);
                        }
                    }
                    // The expanded list becomes the input of the name pass; a deep copy keeps it
                    // apart from lstTmp, which is reused.
                    lstItemTmp = Serializer.DeepCopy<List<CatalogItem>>(lstTmp);
                    lstTmp = new List<CatalogItem>();

                    foreach (CatalogItem iT in lstItemTmp)
                    {
                        //Trim khong phan biet
                        var itemTen = Serializer.DeepCopy<CatalogItem>(iT);
                        var ten = itemTen.ten;
                     
                        // Items are grouped by exact name, so names differing only in spacing or
                        // case stay separate.
                        List<CatalogItem> valueTTen = lstItemTmp.FindAll(obj => obj.ten.Equals(ten));

                        if (valueTTen != null && valueTTen.Count > 1)
                        {
                            // getTaiNguyenForCombobox decides what to show for a group of
                            // same-named items; when it returns null, only the first item of the
                            // group by id is kept, as an unmodified copy.
                            itemTen = GeneralFunctions.getTaiNguyenForCombobox(itemTen, valueTTen);
                            if (itemTen == null && iT.id == valueTTen[0].id)
                            {
                                lstTmp.Add(Serializer.DeepCopy<CatalogItem>(iT));
                            }
                        }
                        if (itemTen != null)
                        {
                            // A numeric level indents the name by addSpace(level) before it is
                            // shown.
                            if (!HTKKFormater.isNullString(itemTen.level) && HTKKFormater.IsNumber(itemTen.level))
                            {
                                itemTen.ten = HTKKFile.addSpace((ConvertHelpers.ConvertToInt(itemTen.level, 0))) + itemTen.ten;
                            }
                            lstTmp.Add(itemTen);
                        }
                    }

                    lstItemTmp = lstTmp;
                    String[] arrTemp;
                    CatalogItem itemInput;
                    for (int it = 0; it < lstItemTmp.Count; it++)
                    {
                        itemInput = Serializer.DeepCopy<CatalogItem>(lstItemTmp[it]);
                        // Composite id id_ma_thuesuat_giatoithieu_cqtgia; e.g. id "12", ma "0101",
                        // rate "5", no minimum and price "30000" give "12_0101_5__30000", so
                        // provincial copies of one item get distinct keys.
                        string key = itemInput.id + "_" + itemInput.ma + "_" + itemInput.thuesuat + "_" + itemInput.giatoithieu + "_" + itemInput.cqtgia;
                        // Ten-field layout: field 7 is the sub-item code, fields 8 and 9 are the
                        // minimum and maximum price. CellChange_0 relies on these
                        // positions.
                        arrTemp = new String[] { key, itemInput.ma, itemInput.ten, itemInput.dvt, itemInput.thuesuat, "0", "1", itemInput.matieumuc ,itemInput.giatoithieu ,itemInput.giatoida};
                        // Replacing id with the key lets getDonGia find the item from the
                        // dictionary key that CellChange_0 passes.
                        itemInput.id = key;
                        // The first item with a given key wins; later ones are left out of all
                        // three collections.
                        if (dic.ContainsKey(key)) continue;
                        
                        var valueXay=arrTemp[2];
                      
                        dicResult.Add(key, valueXay);
                        dic.Add(key, arrTemp);
                        _dmKSData.Add(itemInput);
                    }
                }
                // Written even when no item was collected, in which case both fields become empty
                // and the next call loads again.
                this.dicDMKhoangSan = dic;
                this.dicDMKhoangSanTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the live list, replaced only by the next real load of GetDMKhoangSanNew.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Same parsing as GetDMKhoangSan and the same fields and cache: code to name as the
        /// result, name to full array in dicDMKhoangSan.
        /// </summary>
        public Dictionary<String, String> GetDMKSBVMT(String pathFile)
        {
            try
            {
                // An earlier load by any of the three mineral loaders is returned without reading
                // pathFile.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in xmlNodeList)
                {
                    String val = node.Attributes["Value"].Value;
                    String[] arrTemp = Regex.Split(val, "###");
                    String key = arrTemp[1];
                    String value = arrTemp[2];
                    dicResult.Add(key, value);
                    dic.Add(value, arrTemp);
                }
                this.dicDMKhoangSan = dic;
                this.dicDMKhoangSanTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads the environment-fee catalogue for table_7: the result maps composite id to display
        /// text, and dicDMKSBVMT maps display text to the ten-field array used by CellChange_0 when
        /// IS_DM_MOI is "1".
        /// </summary>
        public Dictionary<String, String> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                // _isDmMoi is set even when the cached result is returned.
                _isDmMoi = true;
                // Has its own cache, separate from the mineral loaders.
                if (dicDMKSBVMTTmp.Count > 0) return dicDMKSBVMTTmp;
                _dmBVMTData = new List<CatalogItem>();
                CatalogItem dmItem;

                List<CatalogItem> lstItemTmp = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                String dataFile = "";

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (PathDm hdfSysDanhmuc in pathDms)
                    {
                        if (hdfSysDanhmuc == null) continue;

                        if (hdfSysDanhmuc.dmNew)
                        {
                            if (HTKKFormater.isNullString(hdfSysDanhmuc.pathDataDm)
                            || HTKKFormater.isNullString(hdfSysDanhmuc.pathSaveInt))
                            {
                                continue;
                            }

                            dataFile = (File.Exists((hdfSysDanhmuc.pathSaveDataFile)) ? hdfSysDanhmuc.pathSaveDataFile : hdfSysDanhmuc.pathSaveInt);
                            string jsonCf = File.ReadAllText(dataFile);
                            dmconfig dm = serializer.Deserialize<dmconfig>(jsonCf);

                            jsonCf = File.ReadAllText(hdfSysDanhmuc.pathDataDm);
                            danhmuc itemDanhMucInterface = serializer.Deserialize<danhmuc>(jsonCf);

                            if (itemDanhMucInterface != null && itemDanhMucInterface.items.Count > 0)
                            {
                                if (dm == null || dm.dmcfs.Count == 0) continue;

                                List<CatalogItem> lstItem = itemDanhMucInterface.items;
                                CatalogConfigEntry dmCelltemplate = null;
                                foreach (CatalogConfigEntry item in dm.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(item.type) && item.type.Equals(itemDanhMucInterface.type))
                                    {
                                        dmCelltemplate = item;
                                        break;
                                    }
                                }

                                if (dmCelltemplate == null || dmCelltemplate.cells == null || dmCelltemplate.cells.Count == 0) return null;

                                for (int j = 0; j < lstItem.Count; j++)
                                {
                                    CatalogItem itemDanhMuc = lstItem[j];
                                    dmItem = itemDanhMuc;
                                    // With no active list, an item counts when its check converts
                                    // to true; Convert.ToBoolean throws on other text, ending the
                                    // load with null.
                                    if (HTKKFormater.isNullString(dmCelltemplate.active))
                                    {
                                        if (!HTKKFormater.isNullString(itemDanhMuc.check) && Convert.ToBoolean(itemDanhMuc.check))
                                        {
                                            lstItemTmp.Add(itemDanhMuc);
                                        }
                                    }
                                    else
                                    {

                                        // With an active list the id must appear between tildes;
                                        // check is not tested on this path.
                                        if (dmCelltemplate.active.IndexOf("~" + itemDanhMuc.id + "~") > -1)
                                        {
                                            lstItemTmp.Add(itemDanhMuc);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            dataFile = (File.Exists((hdfSysDanhmuc.pathSaveDataFileOld)) ? hdfSysDanhmuc.pathSaveDataFileOld : hdfSysDanhmuc.pathSaveIntOld);
                            XmlDocument xmlDoc = new System.Xml.XmlDocument();
                            xmlDoc.Load(dataFile);
                            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Cell");

                            foreach (XmlNode node in xmlNodeList)
                            {
                                String val = node.Attributes["Value"].Value;
                                String[] arrTemp = Regex.Split(val, "###");

                                // Old format: only entries whose last "###" field is "1" are kept,
                                // and none for the one year and yearly kind tested below.
                                if (arrTemp[arrTemp.Length - 1] == "1")
                                {
                                    CatalogItem item = new CatalogItem();
                                    item.id = arrTemp[0];
                                    item.ma = arrTemp[1];
                                    item.ten = arrTemp[2];
                                    item.dvt = arrTemp[3];
                                    item.thuesuat = arrTemp[4];

                                    if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                    {
                                        continue;
                                    }

                                    lstItemTmp.Add(item);
                                }
                            }
                        }

                    }
                }

                if (lstItemTmp != null && lstItemTmp.Count > 0)
                {
                    foreach (CatalogItem itemBVMT in lstItemTmp)
                    {
                        dmItem = itemBVMT;
                        String tenBVMT = dmItem.ten;
                  
                        // Same-named items get their code appended so that the display texts
                        // differ: two items "Name" with codes "01" and "02" show as "Name( 01 )"
                        // and "Name( 02 )".
                        List<CatalogItem> lsItem = lstItemTmp.FindAll(obj => obj.ten.Equals(tenBVMT));
                        if (lsItem != null && lsItem.Count > 1)
                        {
                            tenBVMT = tenBVMT + "( " + dmItem.ma + " )";
                        }

                        // Composite id built like the mineral key, so items differing only in
                        // price or rate get separate keys.
                        String key = dmItem.id + "_" + dmItem.ma + "_" + dmItem.thuesuat + "_" + dmItem.giatoithieu + "_" + dmItem.cqtgia;
                        String[] arrTemp = new String[] { key, dmItem.ma, tenBVMT, dmItem.dvt, dmItem.thuesuat, "0", "1", dmItem.matieumuc, dmItem.giatoithieu, dmItem.giatoida };
                        // The id is changed on the collected item itself, so _dmBVMTData holds
                        // items carrying the composite key.
                        dmItem.id = key;
                        // A repeated key is skipped before anything is added; a repeated display
                        // text keeps the first array in dic.
                        if (dicResult.ContainsKey(key)) continue;
                        
                        var valueXay=arrTemp[2];
                      
                        dicResult.Add(key, valueXay);
                        // dicResult is keyed by the composite key, while dic is keyed by display
                        // text. This matches the lookup by cell text in CellChange_0.
                        if (!dic.ContainsKey(arrTemp[2])) dic.Add(arrTemp[2], arrTemp);
                        _dmBVMTData.Add(dmItem);
                    }
                }
                // Written even when nothing was collected; empty results leave the cache empty and
                // the next call loads again.
                this.dicDMKSBVMT = dic;
                this.dicDMKSBVMTTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lay danh muc thue BVMT
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<String, String> GetDMThueBVMT(String pathFile, HTKKPeriodInfo PeriodInfo)
        {
            // Picks the environment tax catalogue file whose suffix is the latest one not after
            // the period's last day, then loads its Item entries into code-to-text and
            // text-to-array dictionaries.
            try
            {
                String pathDMThueBVMT = "";
                // Suffix used unchanged when no candidate qualifies; the file built from it must
                // then exist or the method returns null.
                String dateCuoiCung = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                List<String> lstDateExist = new List<string>();
                String pathINI = HTKKConfig.INTERFACE_INI;
                DirectoryInfo dir = new DirectoryInfo(pathINI);
                if (dir.Exists)
                {
                    FileInfo[] files = dir.GetFiles();
                    if (files.Length > 0)
                    {
                        foreach (FileInfo file in files)
                        {
                            // Candidate suffixes come from file names
                            // Catalogue_DM_thue_BVMT_<suffix>.xml in INTERFACE_INI; a suffix is
                            // read as two month digits followed by the year.
                            if (file.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                lstDateExist.Add(file.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }
                DateTime fromDate;
                DateTime toDate = new DateTime(1900, 1, 1);

                // ConvertToInt falls back to 0, and a month of 0 makes the DateTime constructor
                // throw for monthly and daily periods, which is logged and returns null.
                int iNam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int iThang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The cache check comes after the folder scan, so the folder is scanned on every
                // call.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;
                //Tim danh muc trong ngay ki nop gan nhat.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // The reference date is the last day of the period's month: the 1st of month
                    // 3, plus one month, minus one day, is the last day of month 3.
                    fromDate = new DateTime(iNam, iThang, 1);
                    fromDate = fromDate.AddMonths(1);
                    fromDate = fromDate.AddDays(-1);

                    for (int i = 0; i < lstDateExist.Count; i++)
                    {
                        // A candidate qualifies when its first-of-month date is on or before the
                        // reference date; the latest qualifying date wins.
                        DateTime dateExist = new DateTime(ConvertHelpers.ConvertToInt(lstDateExist[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lstDateExist[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(fromDate, dateExist) >= 0)
                        {
                            if (DateTime.Compare(dateExist, toDate) >= 0)
                            {
                                toDate = dateExist;
                                dateCuoiCung = lstDateExist[i];
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // Yearly periods use the last day of December as the reference date.
                    fromDate = new DateTime(iNam, 12, 1);
                    fromDate = fromDate.AddMonths(1);
                    fromDate = fromDate.AddDays(-1);
                    // One specific year uses a fixed suffix for yearly periods without looking at
                    // the folder.
                    if (PeriodInfo.Nam == "2020")
                    {
                        dateCuoiCung = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < lstDateExist.Count; i++)
                        {
                            DateTime dateExist = new DateTime(ConvertHelpers.ConvertToInt(lstDateExist[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lstDateExist[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(fromDate, dateExist) >= 0)
                            {
                                if (DateTime.Compare(dateExist, toDate) >= 0)
                                {
                                    toDate = dateExist;
                                    dateCuoiCung = lstDateExist[i];
                                }
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // The reference date is the date from GetNgayDauQuy plus three months minus
                    // one day.
                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // The reference date is the date from GetNgayDauQuy plus three months minus
                    // one day.
                    fromDate = GeneralFunctions.GetNgayDauQuy(quy, iNam, 1, 1);
                    fromDate = fromDate.AddMonths(3);
                    fromDate = fromDate.AddDays(-1);

                    for (int i = 0; i < lstDateExist.Count; i++)
                    {
                        DateTime dateExist = new DateTime(ConvertHelpers.ConvertToInt(lstDateExist[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lstDateExist[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(fromDate, dateExist) >= 0)
                        {
                            if (DateTime.Compare(dateExist, toDate) >= 0)
                            {
                                toDate = dateExist;
                                dateCuoiCung = lstDateExist[i];
                            }
                        }
                    }
                }
                // The file is loaded from pathFile, not from the INTERFACE_INI folder that was
                // scanned, so a suffix only found there still needs a matching file under
                // pathFile.
                pathDMThueBVMT = pathFile + "\\Catalogue_DM_thue_BVMT_" + dateCuoiCung + ".xml";
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // A missing file returns null and leaves both fields unchanged.
                if (!File.Exists(pathDMThueBVMT)) return null;
                xmlDoc.Load(pathDMThueBVMT);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in xmlNodeList)
                {
                    String val = node.Attributes["Value"].Value;
                    String[] arrTemp = Regex.Split(val, "###");
                    // Field 0 is the key of the result and field 1 the display text that keys dic;
                    // a repeated key or text makes Add throw, which logs and returns null.
                    String key = arrTemp[0];
                    String value = arrTemp[1];
                    dicResult.Add(key, value);
                    dic.Add(arrTemp[1], arrTemp);
                }
                this.dicDMThueBVMT = dic;
                this.dicDMThueBVMTTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the live list built by the last real load of GetDMKSBVMTNew.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }

        /// <summary>
        /// Provincial price for a mineral. It takes the first item whose composite id equals ma.
        /// It returns 0 when ma is empty, nothing matches, or the price is not positive.
        /// </summary>
        public double getDonGia(String ma)
        {
            // 0 is the result for an empty id, an empty _dmKSData, no matching item, or a price
            // that is not positive.
            double dDonGia = 0;
            try
            {
                
                if (!HTKKFormater.isNullString(ma)
                    && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // Matches the composite id that GetDMKhoangSanNew stores, not the plain
                    // catalogue code.
                    CatalogItem item = _dmKSData.Find(x => x.id == ma);
                    if (item != null)
                    {
                        // cqtgia is parsed through ToNumber with "." as the separator argument
                        // before the sign test.
                        if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                        {
                            dDonGia = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(item.cqtgia, "."));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and rethrown, reaching CellChange_0's handler.
                throw ex;
            }

            return dDonGia;
        }

        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // ActiveCell indexes are zero-based, so +1 gives the one-based row and column
            // SetCacDongCon expects.
            int iRow = winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1;
            int iCol = winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1;
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
            int indexRow = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);
            // Runs even when the active cell is outside every table (indexRow negative); then only
            // the header-row rule for table_3 in SetCacDongCon can apply.
            SetCacDongCon(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], iRow, iCol, indexRow, TTinChung.mst);
            return true;
        }

        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Fills empty rates on appendix sheet 3; see TinhLaiThueSuatPL01_3.
            TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            return true;
        }

        public void TinhLaiThueSuatPL01_3(SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // For each row of the appendix's first table, an empty or "0" J takes the text of
                // F; with no model for sheet 3 nothing happens.
                HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[3];
                if (sInfoPL == null) return;
                int ind_8 = HTKKFile.ColumnLettersToIndex("F");
                int ind_10 = HTKKFile.ColumnLettersToIndex("J");
                HTKKCMCTableInfo table = sInfoPL.Tables[0];
                int iStartRow = table.Location.DataLocationTemplateRowStart;
                for (int r = 0; r < table.RowsValues.Count; r++) //z
                {
                    // Example: F "5" and J "" give J "5"; J "3" is kept; J "0" with an empty F
                    // stays "0".
                    String val_10 = sViewPL.Cells[iStartRow + r - 1, ind_10 - 1].Text.Trim();
                    if (String.IsNullOrEmpty(val_10) || val_10 == "0")
                    {
                        String val_8 = sViewPL.Cells[iStartRow + r - 1, ind_8 - 1].Text.Trim();
                        if (!String.IsNullOrEmpty(val_8))
                        {
                            sViewPL.Cells[iStartRow + r - 1, ind_10 - 1].Text = val_8;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Applies the same F-to-J fill after an Excel import.
                TinhLaiThueSuatPL01_3(winFpSpread.Sheets[3], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // FillDataMstCu runs on the node for every export.
                GeneralFunctions.FillDataMstCu(xmlNode);
                // For the one year tested here, ReplaceMaHH also rewrites the ct2_ma values under
                // the environment tax detail path.
                if (PeriodInfo.Nam == "2026")
                {
                    String path = "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTaiNguyen/ThueBVMT/CTietThueBVMT/ct2_ma";
                    GeneralFunctions.ReplaceMaHH(xmlNode, path);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Copies header values into the row columns of the table that holds iRow, so each row
        /// carries its place code, address parts and tax code. Each branch reads the header cells
        /// of its table and passes each value with a target column to SetLaiDongConBangF5.
        /// </summary>
        public void SetCacDongCon(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, int tableIndex, String mst)
        {
            HTKKCMCCellInfo cTsc = null;
            HTKKCMCCellInfo cMaDdkd = null;
            HTKKCMCCellInfo cTenNn = null;
            HTKKCMCCellInfo cMaXa = null;
            HTKKCMCCellInfo cMst = null;
            // table_1 block: its own header cells with paths truSoChinh, ma_diaDiemKD,
            // diaChi_diaDiemKD/ten_xaPhuong and diaChi_diaDiemKD/ma_xaPhuong go to BS, BN, BO and
            // BP respectively.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_1")
            {
                HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
                cTsc = table.Header.StaticCells.Find(x => x.Path == "truSoChinh");
                cMaDdkd = table.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                cTenNn = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                cMaXa = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");
                cMst = table.Header.StaticCells.Find(x => x.Path == "mst_diaDiemKD");

                Object mst_dd = sView.Cells[cTsc.CellTemplate.RowIndex - 1, cTsc.CellTemplate.ColIndex - 1].Value;
                Object dia_chi_dd = sView.Cells[cMaDdkd.CellTemplate.RowIndex - 1, cMaDdkd.CellTemplate.ColIndex - 1].Value;
                Object ma_diadiemkd = sView.Cells[cTenNn.CellTemplate.RowIndex - 1, cTenNn.CellTemplate.ColIndex - 1].Value;
                Object ten_diadiemkd = sView.Cells[cMaXa.CellTemplate.RowIndex - 1, cMaXa.CellTemplate.ColIndex - 1].Value;

                // A header path missing from the block makes Find return null and the read throw
                // into the caller's handler.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, mst_dd, HTKKFile.ColumnLettersToIndex("BS"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, dia_chi_dd, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, ma_diadiemkd, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, ten_diadiemkd, HTKKFile.ColumnLettersToIndex("BP"));

                cTenNn = table.Header.StaticCells.Find(x => x.Path == "ten_diaDiemKD");
                Object ten_diaDiemKD = sView.Cells[cTenNn.CellTemplate.RowIndex - 1, cTenNn.CellTemplate.ColIndex - 1].Value;
                // ten_diaDiemKD of the block goes to BK.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, ten_diaDiemKD, HTKKFile.ColumnLettersToIndex("BK"));
                cMst = table.Header.StaticCells.Find(x => x.Path == "mst_diaDiemKD");
                Object mst_diaDiemKD = sView.Cells[cMst.CellTemplate.RowIndex - 1, cMst.CellTemplate.ColIndex - 1].Value;
                // CA receives the mst argument (the taxpayer's code from TTinChung), not the
                // block's mst_diaDiemKD cell.
                GeneralFunctions.SetLaiDongConBangF5(sView, table, mst, HTKKFile.ColumnLettersToIndex("CA"));

            }
            // table_2: sheet-level KinhDoanhTMDT cells ma_diaDiemKD, ten_xaPhuong and ma_xaPhuong
            // go to BN, BO and BP, ten_diaDiemKD to BK, and the mst argument to CA.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_2")
            {
                cMaDdkd = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/ma_diaDiemKD");
                cTenNn = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
                cTsc = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ten_xaPhuong");
                cMaXa = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ma_xaPhuong");
                cMst = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/mst_diaDiemKD");
                if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_2"
                    || iRow == cMaDdkd.CellTemplate.RowIndex || iRow == cTsc.CellTemplate.RowIndex ||
                    iRow == cTenNn.CellTemplate.RowIndex || iRow == cMst.CellTemplate.RowIndex)
                {
                    // The first table named table_2 is the one filled.
                    HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TableName == "table_2");

                    Object mst_dd = sView.Cells[cMaDdkd.CellTemplate.RowIndex - 1, cMaDdkd.CellTemplate.ColIndex - 1].Value;
                    Object dia_chi_dd = sView.Cells[cTsc.CellTemplate.RowIndex - 1, cTsc.CellTemplate.ColIndex - 1].Value;
                    Object ma_diadiemkd = sView.Cells[cMaXa.CellTemplate.RowIndex - 1, cMaXa.CellTemplate.ColIndex - 1].Value;

                    GeneralFunctions.SetLaiDongConBangF5(sView, table, mst_dd, HTKKFile.ColumnLettersToIndex("BN"));
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, dia_chi_dd, HTKKFile.ColumnLettersToIndex("BO"));
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, ma_diadiemkd, HTKKFile.ColumnLettersToIndex("BP"));

                    cTenNn = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
                    Object ten_diaDiemKD = sView.Cells[cTenNn.CellTemplate.RowIndex - 1, cTenNn.CellTemplate.ColIndex - 1].Value;
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, ten_diaDiemKD, HTKKFile.ColumnLettersToIndex("BK"));
                    cMst = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhTMDT/DoanhThuThueGTGTTNCN/mst_diaDiemKD");
                    Object mst_diaDiemKD = sView.Cells[cMst.CellTemplate.RowIndex - 1, cMst.CellTemplate.ColIndex - 1].Value;
                    GeneralFunctions.SetLaiDongConBangF5(sView, table, mst, HTKKFile.ColumnLettersToIndex("CA"));
                }
            }

            // table_3: sheet-level KinhDoanhLPS cells ma_diaDiemKD, ten_xaPhuong and ma_xaPhuong
            // go to BN, BO and BP, ten_diaDiemKD to BK, and the mst_diaDiemKD cell to CA.
            cMaDdkd = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ma_diaDiemKD");
            cTsc = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ten_xaPhuong");
            cMaXa = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/diaChi_diaDiemKD/ma_xaPhuong");
            cTenNn = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
            cMst = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/mst_diaDiemKD");
            // Also runs when iRow is one of the KinhDoanhLPS header rows, so editing those header
            // cells outside any table still refreshes table_3.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_3"
                || iRow == cMaDdkd.CellTemplate.RowIndex || iRow == cTsc.CellTemplate.RowIndex ||
                iRow == cTenNn.CellTemplate.RowIndex || iRow == cMst.CellTemplate.RowIndex)
            {
                // The first table named table_3 is the one filled.
                HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TableName == "table_3");

                Object mst_dd = sView.Cells[cMaDdkd.CellTemplate.RowIndex - 1, cMaDdkd.CellTemplate.ColIndex - 1].Value;
                Object dia_chi_dd = sView.Cells[cTsc.CellTemplate.RowIndex - 1, cTsc.CellTemplate.ColIndex - 1].Value;
                Object ma_diadiemkd = sView.Cells[cMaXa.CellTemplate.RowIndex - 1, cMaXa.CellTemplate.ColIndex - 1].Value;

                GeneralFunctions.SetLaiDongConBangF5(sView, table, mst_dd, HTKKFile.ColumnLettersToIndex("BN"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, dia_chi_dd, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, ma_diadiemkd, HTKKFile.ColumnLettersToIndex("BP"));

                cTenNn = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/ten_diaDiemKD");
                Object ten_diaDiemKD = sView.Cells[cTenNn.CellTemplate.RowIndex - 1, cTenNn.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, ten_diaDiemKD, HTKKFile.ColumnLettersToIndex("BK"));
                cMst = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueGTGTTNCN/KinhDoanhLPS/DoanhThuThueGTGTTNCN/mst_diaDiemKD");
                Object mst_diaDiemKD = sView.Cells[cMst.CellTemplate.RowIndex - 1, cMst.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, mst_diaDiemKD, HTKKFile.ColumnLettersToIndex("CA"));
            }
            // table_4 block: its own header cells ma_diaDiemKD, diaChi_diaDiemKD/ten_xaPhuong and
            // diaChi_diaDiemKD/ma_xaPhuong go to BO, BP and BQ.
            if (tableIndex >= 0 && sInfo.Tables[tableIndex].TableName == "table_4")
            {
                HTKKCMCTableInfo table = sInfo.Tables[tableIndex];

                cMaDdkd = table.Header.StaticCells.Find(x => x.Path == "ma_diaDiemKD");
                cTsc = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ten_xaPhuong");
                cMaXa = table.Header.StaticCells.Find(x => x.Path == "diaChi_diaDiemKD/ma_xaPhuong");

                Object mst_dd = sView.Cells[cMaDdkd.CellTemplate.RowIndex - 1, cMaDdkd.CellTemplate.ColIndex - 1].Value;
                Object dia_chi_dd = sView.Cells[cTsc.CellTemplate.RowIndex - 1, cTsc.CellTemplate.ColIndex - 1].Value;
                Object ma_diadiemkd = sView.Cells[cMaXa.CellTemplate.RowIndex - 1, cMaXa.CellTemplate.ColIndex - 1].Value;
                GeneralFunctions.SetLaiDongConBangF5(sView, table, mst_dd, HTKKFile.ColumnLettersToIndex("BO"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, dia_chi_dd, HTKKFile.ColumnLettersToIndex("BP"));
                GeneralFunctions.SetLaiDongConBangF5(sView, table, ma_diadiemkd, HTKKFile.ColumnLettersToIndex("BQ"));
            }
        }
        /// <summary>
        /// Collects the distinct summary keys: BV of every row in every table except table_8 and
        /// the last table, then BW of rows in tables 1 to 3. A key is taken only when SplitString2
        /// on "~~~" yields exactly four non-empty parts, read by TongHopBangD as tax code, place
        /// code, commune code and goods code.
        /// </summary>
        public List<String> GetAllKeyForTableD(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            List<string> lstKey = new List<string>();

            // Count - 1 excludes the last table, which is the summary table itself.
            for (int t = 0; t < sInfo.Tables.Count - 1; t++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[t];
                if (table.TableName == "table_8")
                {
                    continue;
                }
                int iStartRow = table.Location.DataLocationTemplateRowStart;
                for (int r = 0; r < table.RowsValues.Count; r++) //z
                {
                    String key = sView.Cells[iStartRow + r - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Text;
                    if (!string.IsNullOrEmpty(key) && !lstKey.Contains(key))
                    {
                        // Keys failing the four-part test are left out, so their rows add nothing
                        // to the summary.
                        List<string> lstTem = GeneralFunctions.SplitString2(key, "~~~");
                        if (lstTem.Count == 4 && !string.IsNullOrEmpty(lstTem[0])
                            && !string.IsNullOrEmpty(lstTem[1])
                            && !string.IsNullOrEmpty(lstTem[2])
                            && !string.IsNullOrEmpty(lstTem[3])) lstKey.Add(key);
                    }
                }
            }
            // BW keys come only from tables 1 to 3, after all BV keys, keeping first-seen order.
            for (int t = 0; t < sInfo.Tables.Count - 1; t++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[t];
                if (table.TableName == "table_1" || table.TableName == "table_2" || table.TableName == "table_3")
                {
                    int iStartRow = table.Location.DataLocationTemplateRowStart;
                    for (int r = 0; r < table.RowsValues.Count; r++) //z
                    {
                        String key = sView.Cells[iStartRow + r - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Text;
                        if (!string.IsNullOrEmpty(key) && !lstKey.Contains(key))
                        {
                            List<string> lstTem = GeneralFunctions.SplitString2(key, "~~~");
                            if (lstTem.Count == 4 && !string.IsNullOrEmpty(lstTem[0])
                            && !string.IsNullOrEmpty(lstTem[1])
                            && !string.IsNullOrEmpty(lstTem[2])
                            && !string.IsNullOrEmpty(lstTem[3])) lstKey.Add(key);
                        }
                    }
                }
            }

            return lstKey;
        }

        /// <summary>
        /// Adds colSum of every row whose colKey text equals keyCompare to dicKeysTableD under that
        /// key. Example: two rows with key K and values 100 and 40 add 140.
        /// </summary>
        public void createKeysTableD(SheetView sView, HTKKCMCTableInfo table, String keyCompare, int colKey, int colSum)
        {
            int iStartRow = table.Location.DataLocationTemplateRowStart;
            for (int r = 0; r < table.RowsValues.Count; r++) //z
            {
                string key = sView.Cells[iStartRow + r - 1, colKey - 1].Text;
                if (keyCompare.Equals(key))
                {
                    Double value = Convert.ToDouble(sView.Cells[iStartRow + r - 1, colSum - 1].Value);
                    if (!dicKeysTableD.ContainsKey(key)) dicKeysTableD.Add(keyCompare, value);
                    else dicKeysTableD[keyCompare] = dicKeysTableD[keyCompare] + value;
                }
            }
        }

        /// <summary>
        /// Tong Hop Bang D.
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void TongHopBangD(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Rebuilds the summary table (the last table of sheet 0) from the keys of
            // GetAllKeyForTableD: one row per key that matched at least one row, with the summed
            // amount and the authority, collecting office, deadline and administrative code looked
            // up for the key's commune.
            dicKeysTableD.Clear();
            List<String> lstKeys = GetAllKeyForTableD(sView, sInfo);
            // First pass, keyed by BV: tables 1 to 3 add S, table_4 adds AD and every other table
            // adds BB; table_8 and the summary table are skipped.
            for (int t = 0; t < sInfo.Tables.Count - 1; t++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[t];
                if (table.TableName == "table_8")
                {
                    continue;
                }
                int colKey = -1;
                int colSum = -1;
                // Example: a table_1 row with BV "K1" and S 100 plus a table_5 row with BV "K1"
                // and BB 40 give K1 = 140 before the second pass.
                if (table.TableName == "table_1" || table.TableName == "table_2" || table.TableName == "table_3")
                {
                    colKey = HTKKFile.ColumnLettersToIndex("BV");
                    colSum = HTKKFile.ColumnLettersToIndex("S");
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
                foreach (String item in lstKeys)
                {
                    String key = item;
                    createKeysTableD(sView, table, key, colKey, colSum);
                }
            }
            // Second pass, keyed by BW: tables 1 to 3 add BT to the same dictionary, so a row can
            // count once under its BV key and once under its BW key.
            for (int t = 0; t < sInfo.Tables.Count - 1; t++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[t];
                int colKey = -1;
                int colSum = -1;
                if (table.TableName == "table_1" || table.TableName == "table_2" || table.TableName == "table_3")
                {
                    colKey = HTKKFile.ColumnLettersToIndex("BW");
                    colSum = HTKKFile.ColumnLettersToIndex("BT");
                    foreach (String item in lstKeys)
                    {
                        String key = item;

                        createKeysTableD(sView, table, key, colKey, colSum);
                    }
                }
            }
            int indexOfTableD = sInfo.Tables.Count - 1;
            HTKKCMCTableInfo tableD = sInfo.Tables[indexOfTableD];
            int iStartRow = tableD.Location.DataLocationTemplateRowStart;
            // The table is cut back to its first row and reset to defaults, then one row is
            // inserted per key after the first; with no keys the single default row stays.
            if (tableD.RowsValues.Count > 1) GeneralFunctions.RemoveDataRows(sView, indexOfTableD, iStartRow, tableD.RowsValues.Count - 1, sInfo);
            GeneralFunctions.setDefaultAllTable(sView, tableD);
            int pos = 0;
            // Rows are inserted at one-based positions iStartRow + pos - 1, growing the table
            // downwards.
            foreach (KeyValuePair<string, double> item in dicKeysTableD)
            {
                if (pos > 0) GeneralFunctions.InsertTableRow(sView, iStartRow + pos - 1, -1, iStartRow + pos - 1, -1, -1, sInfo, indexOfTableD);
                pos++;
            }

            // The period start date selects the goods names valid for the period.
            DateTime dNgayDauKyPhaiNop = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);

            int row = 0;
            foreach (KeyValuePair<string, double> item in dicKeysTableD)
            {
                // The four key parts are used by position; GetAllKeyForTableD guarantees there are
                // exactly four.
                List<string> lstKey = GeneralFunctions.SplitString2(item.Key, "~~~");
                String mst_dd = lstKey[0];
                String ma_ddkd = lstKey[1];
                String ma_xa = lstKey[2];
                String ma_hh = lstKey[3];
                double no = item.Value;
                String ten_hh = GeneralFunctions.GetTenTmByMaTm(ma_hh, dNgayDauKyPhaiNop);
                // Relative paths resolve against the process's current directory; the commune code
                // followed by "###" selects the catalogue entry.
                String ma_Dbhq = GeneralFunctions.GetValueInDm("..\\" + "InterfaceIni" + "\\Catalogue_CQT_Dia_Ban.xml", "Value", ma_xa + "###", "Value");
                String ma_cq = "";
                String ten_cq = "";
                if (!string.IsNullOrEmpty(ma_Dbhq))
                {
                    // The entry must split into exactly three "###" parts, part 1 being the code
                    // and part 2 the name; otherwise both stay empty and AH shows " - ".
                    List<string> authorityParts = GeneralFunctions.SplitString2(ma_Dbhq, "###");
                    if (authorityParts.Count == 3)
                    {
                        ma_cq = authorityParts[1];
                        ten_cq = authorityParts[2];
                    }
                }
                // Collecting office code and name come from a separate catalogue keyed by commune
                // code.
                String ma_CQThu = GeneralFunctions.GetValueInDm("..\\" + "InterfaceIni" + "\\Catalogue_CQThu_Dia_Ban.xml", "MaXa", ma_xa, "MaCQThu");
                String ten_CQThu = GeneralFunctions.GetValueInDm("..\\" + "InterfaceIni" + "\\Catalogue_CQThu_Dia_Ban.xml", "MaXa", ma_xa, "TenCQThu");
                // The deadline uses the header info stored by PreBindData, so PreBindData must
                // have run first.
                DateTime hanNop = GeneralFunctions.GetHanNopToKhai(PeriodInfo, _HeaderInfo);

                String sMaDbhc = GeneralFunctions.GetValueInDm("..\\" + "InterfaceIni" + "\\Catalogue_DBHC_Dia_Ban.xml", "MaXa", ma_xa, "MaDBHC");

                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Value = mst_dd;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Value = ten_hh;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("I") - 1].Value = no;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = ma_hh;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("BW") - 1].Value = ma_xa;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("BV") - 1].Value = item.Key;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = ma_cq + " - " + ten_cq;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("BN") - 1].Value = ma_cq;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ma_CQThu + " - " + ten_CQThu;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("BM") - 1].Value = ma_CQThu;
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = hanNop.ToString("dd/MM/yyyy");
                sView.Cells[iStartRow + row - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sMaDbhc;

                row++;
            }
        }

        public void TinhCotSttTTDB(SheetView sView, HTKKCMCTableInfo table, int iRow)
        {
            int ind_7 = HTKKFile.ColumnLettersToIndex("BL");
            int ind_1 = HTKKFile.ColumnLettersToIndex("I");
            String val_7 = sView.Cells[iRow - 1, ind_7 - 1].Text;

            String[] arr = val_7.Split(new char[] { '.' });
            if (arr.Length == 2)
            {
                // Convert.ToInt32 throws on a non-numeric second part, which ends CellChange_0
                // through its handler.
                sView.Cells[iRow - 1, ind_1 - 1].Value = "[19" + GeneralFunctions.GetSttVietnameseLetter(Convert.ToInt32(arr[1])) + "]";
            }
        }

        /// <summary>
        /// Copies AE into BT for every row of table_1 and table_2, and BL into B for table_1 rows;
        /// then, with B_28 ticked, adds the BT of all rows whose BS is not ticked to the first row
        /// of each block whose BS is ticked, separately for table_1 and table_2.
        /// </summary>
        public void TinhTongSoThuePhaiNopTNCN_MucA_I_II(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // B_28 read again locally; same cell as cellHeader_Check_2.
            int[] cellHeader_Check_31 = GeneralFunctions.ArrayCellId("B_28");
            Boolean chkCT28 = Convert.ToBoolean(sView.Cells[cellHeader_Check_31[1], cellHeader_Check_31[0]].Value);
            double sum_tien_nop_I = 0;
            double sum_tien_nop_II = 0;
            int iCT1_tk = HTKKFile.ColumnLettersToIndex("BS");
            int iFp_thueGTGT = HTKKFile.ColumnLettersToIndex("AE");
            int iFp_thueGTGTTNCN = HTKKFile.ColumnLettersToIndex("BT");
            int iFp_thucNop = HTKKFile.ColumnLettersToIndex("BL");
            int iCol_stt= HTKKFile.ColumnLettersToIndex("B");
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    int iStartRow = table.Location.DataLocationTemplateRowStart;
                    for (int r = 0; r < table.RowsValues.Count; r++) //z
                    {
                        // Empty BS reads as false, so such rows count toward the sums.
                        Boolean b = Convert.ToBoolean(sView.Cells[iStartRow + r - 1, iCT1_tk - 1].Value);
                        sView.Cells[iStartRow + r - 1, iFp_thueGTGTTNCN - 1].Value = sView.Cells[iStartRow + r - 1, iFp_thueGTGT - 1].Value;
                        if(table.TableName=="table_1")        sView.Cells[iStartRow + r - 1, iCol_stt - 1].Value = sView.Cells[iStartRow + r - 1, iFp_thucNop - 1].Value;

                        // Sums use the freshly copied value, so repeated calls do not stack
                        // earlier additions.
                        if (!b)
                        {
                            double d = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_thueGTGTTNCN - 1].Value);
                            if (table.TableName == "table_1") sum_tien_nop_I += d;
                            else sum_tien_nop_II += d;
                        }
                    }
                }
            }

            // Without the B_28 tick each row keeps only its own copied value.
            if (!chkCT28) return;
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    int iStartRow = table.Location.DataLocationTemplateRowStart;
                    // Only the first row of a block is tested and receives the sum. Example: a
                    // table_1 block whose first row has BS ticked and AE 500, plus another table_1
                    // row with BS off and AE 200, ends with BT 700 on that first row.
                    Boolean b = Convert.ToBoolean(sView.Cells[iStartRow - 1, iCT1_tk - 1].Value);
                    if (b)
                    {
                        if (table.TableName == "table_1") sView.Cells[iStartRow - 1, iFp_thueGTGTTNCN - 1].Value = Convert.ToDouble(sView.Cells[iStartRow - 1, iFp_thueGTGTTNCN - 1].Value) + sum_tien_nop_I;
                        else sView.Cells[iStartRow - 1, iFp_thueGTGTTNCN - 1].Value = Convert.ToDouble(sView.Cells[iStartRow - 1, iFp_thueGTGTTNCN - 1].Value) + sum_tien_nop_II;
                    }
                }
            }
        }

        /// <summary>
        /// Thay doi tieu muc ma a
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ThayDoiTieuMucA(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Writes sub-item codes and names into the per-row columns found by path in each
            // section A table: for every kind but daily, tables 1 and 2 get the two fixed codes
            // and their names while table_3 is cleared; for daily periods the reverse.
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                if (table.TableName == "table_1" || table.TableName == "table_2")
                {
                    HTKKCMCTableCellInfo ct14_1ma = table.RowsInfo.Cells.Find(x => x.Path == "ct14_maTieuMuc");
                    HTKKCMCTableCellInfo ct14_2ma = table.RowsInfo.Cells.Find(x => x.Path == "ct14_tenTieuMuc");
                    HTKKCMCTableCellInfo ct17_1ma = table.RowsInfo.Cells.Find(x => x.Path == "ct17_maTieuMuc");
                    HTKKCMCTableCellInfo ct17_2ma = table.RowsInfo.Cells.Find(x => x.Path == "ct17_tenTieuMuc");
                    int iStartRow = table.Location.DataLocationTemplateRowStart;
                    for (int r = 0; r < table.RowsValues.Count; r++)
                    {
                        // Names come from GetTenTieuMucTuMa for the period; daily periods write
                        // empty strings in tables 1 and 2.
                        sView.Cells[iStartRow + r - 1, ct14_1ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : maTieuMucGTGT;
                        sView.Cells[iStartRow + r - 1, ct14_2ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucGTGT, TTinChung, PeriodInfo);
                        sView.Cells[iStartRow + r - 1, ct17_1ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : maTieuMucTNCN;
                        sView.Cells[iStartRow + r - 1, ct17_2ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy == "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucTNCN, TTinChung, PeriodInfo);
                    }
                }
                if (table.TableName == "table_3")
                {
                    HTKKCMCTableCellInfo ct14_1ma = table.RowsInfo.Cells.Find(x => x.Path == "ct14_maTieuMuc");
                    HTKKCMCTableCellInfo ct14_2ma = table.RowsInfo.Cells.Find(x => x.Path == "ct14_tenTieuMuc");
                    HTKKCMCTableCellInfo ct17_1ma = table.RowsInfo.Cells.Find(x => x.Path == "ct17_maTieuMuc");
                    HTKKCMCTableCellInfo ct17_2ma = table.RowsInfo.Cells.Find(x => x.Path == "ct17_tenTieuMuc");
                    int iStartRow = table.Location.DataLocationTemplateRowStart;
                    for (int r = 0; r < table.RowsValues.Count; r++)
                    {
                        // table_3 gets codes and names only for daily periods.
                        sView.Cells[iStartRow + r - 1, ct14_1ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : maTieuMucGTGT;
                        sView.Cells[iStartRow + r - 1, ct14_2ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucGTGT, TTinChung, PeriodInfo);
                        sView.Cells[iStartRow + r - 1, ct17_1ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : maTieuMucTNCN;
                        sView.Cells[iStartRow + r - 1, ct17_2ma.CellTemplate.ColIndex - 1].Value = PeriodInfo.KieuKy != "D" ? "" : GeneralFunctions.GetTenTieuMucTuMa(maTieuMucTNCN, TTinChung, PeriodInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Tim giam thue theo nganh nghe
        /// </summary>
        /// <param name="sView_01_2"></param>
        /// <param name="sInfo_01_2"></param>
        /// <param name="maMuc_TK"></param>
        /// <param name="maNhomNganhNghe_TK"></param>
        /// <returns></returns>
        public double TimGiamThue_Pl_01_2(SheetView sView_01_2, HTKKCMCSheetInfo sInfo_01_2, String maMuc_TK, String maNhomNganhNghe_TK)
        {
            // Sums H over rows of the second table of sheet 2 whose AC text equals maMuc_TK and AA
            // text equals maNhomNganhNghe_TK; returns 0 when sheet 2 has no model.
            if (sInfo_01_2 == null) return 0;
            // Only Tables[1] is searched; the first table of sheet 2 is not read.
            HTKKCMCTableInfo tb = sInfo_01_2.Tables[1];

            int ind_col1 = HTKKFile.ColumnLettersToIndex("AA");
            int ind_col2 = HTKKFile.ColumnLettersToIndex("AC");
            int ind_col3 = HTKKFile.ColumnLettersToIndex("H");

            double tienGiamThue = 0d;
            int iStartRow = tb.Location.DataLocationTemplateRowStart;
            // Example: target "I" and group "01" over rows (I, 01, 300), (I, 02, 50), (II, 01,
            // 70), (I, 01, 20) give 320.
            for (int r = 0; r < tb.RowsValues.Count; r++)
            {
                String maMucChinh = sView_01_2.Cells[iStartRow + r - 1, ind_col2 - 1].Text;
                if (maMucChinh != maMuc_TK) continue;
                String maNhomNganhNgheKD = sView_01_2.Cells[iStartRow + r - 1, ind_col1 - 1].Text;
                if (maNhomNganhNgheKD != maNhomNganhNghe_TK) continue;
                double valCol3 = Convert.ToDouble(sView_01_2.Cells[iStartRow + r - 1, ind_col3 - 1].Value);
                tienGiamThue += valCol3;
            }

            return tienGiamThue;
        }
        /// <summary>
        /// Sets S on every section A row to BZ minus the reduction found on sheet 2 for the row's
        /// section and its group code in BM.
        /// </summary>
        public void tinhCt14_tk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo_tk = ToKhaiInfo.SheetInfos[0]; // sheet thanh toan
            SheetView sView_tk = winFpSpread.Sheets[0];
            int ind_tk_ct14 = HTKKFile.ColumnLettersToIndex("S");
            int ind_tk_ct12 = HTKKFile.ColumnLettersToIndex("BZ");
            int ind_tk_mk_ngnghe = HTKKFile.ColumnLettersToIndex("BM");
            foreach (HTKKCMCTableInfo table in sInfo_tk.Tables)
            {
                String tableName = table.TableName;

                // Processing ends at the first table named other than table_1, table_2 or table_3,
                // so only the section A tables that precede any other table are updated.
                if (tableName != "table_1" && tableName != "table_2" &&  tableName != "table_3") return;

                // Section label matched against AC on sheet 2: table_1 is "I", table_2 "II",
                // table_3 "III".
                String muc = tableName == "table_1" ? "I" : tableName == "table_2" ? "II" : tableName == "table_3" ? "III" : "";
                if (String.IsNullOrEmpty(muc)) continue;

                if (table.TableName != tableName) continue;

                int iStartRow_tk = table.Location.DataLocationTemplateRowStart;
                for (int r = 0; r < table.RowsValues.Count; r++)
                {
                    // The group code is the displayed text of BM, compared exactly with AA on
                    // sheet 2.
                    String maNhomNganhNghe_TK = sView_tk.Cells[iStartRow_tk + r - 1, ind_tk_mk_ngnghe - 1].Text;
                    double ct_12 = Convert.ToDouble(sView_tk.Cells[iStartRow_tk + r - 1, ind_tk_ct12 - 1].Value);
                    double tien_giam_thue = TimGiamThue_Pl_01_2(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], muc, maNhomNganhNghe_TK);

                    // Example: BZ 1000 and a matching reduction of 320 give S 680; no matching
                    // rows leave S equal to BZ.
                    sView_tk.Cells[iStartRow_tk + r - 1, ind_tk_ct14 - 1].Value = ct_12 - tien_giam_thue;
                }
            }
        }

        /// <summary>
        /// Tinh lai tong tien bvmt, thue tntd, bvmt va tong
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void tinhSumMucB_Ct5_7_tk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Sums Q and AD over every row of every table_4 block into tongCT5 and tongCT7 of the
            // excise section; a path missing from the sheet model makes the write throw into the
            // caller's handler.
            double dTongCt5 = 0d;
            double dTongCt7 = 0d;
            for (int t = 0; t < sInfo.Tables.Count; t++)
            {
                if (sInfo.Tables[t].TableName == "table_4")
                {
                    int iFp_difDiem = HTKKFile.ColumnLettersToIndex("Q");
                    int IndexCol = HTKKFile.ColumnLettersToIndex("U");
                    int iFp_ty_le_phi = HTKKFile.ColumnLettersToIndex("AD");

                    int iStartRow = sInfo.Tables[t].Location.DataLocationTemplateRowStart;
                    for (int r = 0; r < sInfo.Tables[t].RowsValues.Count; r++)
                    {
                        HTKKFile.RemoveValidate(sView, iStartRow + r - 1, IndexCol, false);
                        double dVal_iFp_difDiem = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_difDiem - 1].Value);
                        double dVal_iFp_ty_le_phi = Convert.ToDouble(sView.Cells[iStartRow + r - 1, iFp_ty_le_phi - 1].Value);
                        dTongCt5 += dVal_iFp_difDiem;
                        dTongCt7 += dVal_iFp_ty_le_phi;
                    }
                }
            }
            // Target cells are located by their XML paths under the excise totals node.
            HTKKCMCCellInfo cCTiet_CT22_CT5 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiThueTTDB/TongCongCT22/tongCT5");
            HTKKCMCCellInfo cCTiet_CT22_CT7 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiThueTTDB/TongCongCT22/tongCT7");
            sView.Cells[cCTiet_CT22_CT5.CellTemplate.RowIndex - 1, cCTiet_CT22_CT5.CellTemplate.ColIndex - 1].Value = dTongCt5;
            sView.Cells[cCTiet_CT22_CT7.CellTemplate.RowIndex - 1, cCTiet_CT22_CT7.CellTemplate.ColIndex - 1].Value = dTongCt7;
        }
        /// <summary>
        /// Sets the rate text in F and J of one row of sheet 2 from the group code in AA of that
        /// row.
        /// </summary>
        public void chonTiLeTinhThueTheoNhomNganhNghe(SheetView sView, int iRow)
        {
            int ind_col1 = HTKKFile.ColumnLettersToIndex("AA");
            int ind_col2 = HTKKFile.ColumnLettersToIndex("F");
            int ind_col3 = HTKKFile.ColumnLettersToIndex("J");
            String tiLeGTGT = "";
            String maNhomNgheExcle = sView.Cells[iRow - 1, ind_col1 - 1].Text;
            // Codes "01" to "06" map to the rate strings "1", "5", "5", "3", "5" and "2"; any
            // other text, including an empty cell, writes an empty string to both columns.
            tiLeGTGT = maNhomNgheExcle == "01" ? "1" : maNhomNgheExcle == "02" ? "5" : maNhomNgheExcle == "03" ? "5" : maNhomNgheExcle == "04" ? "3" : maNhomNgheExcle == "05" ? "5" : maNhomNgheExcle == "06" ? "2" : "";
            sView.Cells[iRow - 1, ind_col2 - 1].Value = tiLeGTGT;
            sView.Cells[iRow - 1, ind_col3 - 1].Value = tiLeGTGT;
        }
    }
}
