/*
 * Drives a FarPoint spreadsheet declaration whose sheets 0 to 3 are handled by public methods
 * suffixed with the sheet index: they bind data on load, react to cell edits and button clicks,
 * validate sheets and recompute totals, while loader methods read catalogue files into dictionary
 * caches. UpdateComboboxesForRow turns the text picked in column G of sheet 0 into codes, units
 * and percentages by looking it up in those caches, so a loader must have filled them before any
 * edit or import reaches it. Validation state is carried by tab colours: each Validate_n marks
 * cells pink or yellow and paints its tab, and isValidDuLieuTK reads those colours together with
 * the caller's level map. AutoBindData_0 stores the declaration model in _ToKhaiInfo, which
 * ClearData_1 and Refresh_1 later rely on. Coordinates mix one-based column and row numbers,
 * reduced by one at each Cells access, with zero-based arrays from GeneralFunctions.ArrayCellId.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Linq;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using System.Diagnostics;

namespace TAX.HTKK.Business
{
    public class SpecialConsumptionTaxForm
    {
        /// <summary>
        /// Full goods records keyed by display text (the name, plus " (x %)" when field 4 is not
        /// blank) rather than by code, because UpdateComboboxesForRow looks up the text shown in
        /// column G. Filled only by GetDMThueTieuThuDB or GetDMThueTieuThuDBNew; while it is empty
        /// every goods lookup misses and the edited cell is cleared.
        /// </summary>
        Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to display-text map returned by the goods loaders. A non-empty map doubles as the
        /// cache flag, so both loaders return it untouched on later calls and ignore the path
        /// arguments they are given.
        /// </summary>
        Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Full service records keyed by display text; unlike goods, a service's display text is
        /// its bare name with no percentage suffix. Read by UpdateComboboxesForRow for rows of
        /// 01_TTDB_II when TieuMucHachToanVal is not "03".
        /// </summary>
        Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Service code to name map, and the cache flag for the two service loaders, in the same
        /// way as dicDMThueDBTmp.
        /// </summary>
        Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Records from Catalogue_DM_XoSoDienToan.xml keyed by their first field.
        /// UpdateComboboxesForRow searches it by the second field (Value[1]) rather than by key, so
        /// each lookup is a linear scan.
        /// </summary>
        Dictionary<string, string[]> dicDanhMucSoXoDienToan = new Dictionary<string, string[]>();
        /// <summary>
        /// First field to trimmed second field; supplies the combobox items NeuChonXoSoDienToan
        /// installs and acts as GetDMSoXoDienToan's cache flag.
        /// </summary>
        Dictionary<string, string> dicDanhMucSoXoDienToanTmp = new Dictionary<string, string>();

        /// <summary>
        /// Unit list keyed by position, "1", "2" and so on in document order; cached once filled.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Relative folder used by GetDMSoXoDienToan; XmlDocument.Load resolves a relative path
        /// against the process's current directory, not the folder of the executable.
        /// </summary>
        string FOLDER_DM = @"..\InterfaceIni";

        /// <summary>
        /// Table names matched exactly against the TableName of sheet 0's table models with
        /// List.Find.
        /// </summary>
        private string nameTable_01_TTDB_I_1 = "01_TTDB_I_1";
        private string nameTable_01_TTDB_I_2 = "01_TTDB_I_2";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";
        private string nameTable_02_TTDB_I_1 = "02_TTDB_I_1";

        /// <summary>
        /// Parsed again from the string field on every read; the array holds the column at [0] and
        /// the row at [1].
        /// </summary>
        int[] CellId_TieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_TieuMuc); } }
        int[] CellId_N47 { get { return GeneralFunctions.ArrayCellId(cellId_N47); } }
        /// <summary>
        /// Cell positions from GeneralFunctions.ArrayCellId: element [0] is used as the column and
        /// [1] as the row, both passed straight to Cells[row, col], so they are zero-based. Adding
        /// 1 gives the one-based row expected by calls such as ThayDoiTinhTheoCQT2Cap and
        /// GetValueCustom.
        /// </summary>
        int[] cellNopTruSoChinh = GeneralFunctions.ArrayCellId("BG_13");
        int[] cellPhuLuc1 = GeneralFunctions.ArrayCellId("BG_15");
        int[] cellPhuLuc2 = GeneralFunctions.ArrayCellId("BG_16");
        int[] cellCt11c = GeneralFunctions.ArrayCellId("M_34");
        int[] cellCt11cMa = GeneralFunctions.ArrayCellId("BH_34");
        int[] cellCt11b = GeneralFunctions.ArrayCellId("M_35");
        int[] cellCt11bMa = GeneralFunctions.ArrayCellId("AT_35");
        int[] cellCt11a = GeneralFunctions.ArrayCellId("M_38");
        int[] cellCt11aMa = GeneralFunctions.ArrayCellId("BH_38");
        int[] cellCt09 = GeneralFunctions.ArrayCellId("AC_28");
        int[] cellCt10 = GeneralFunctions.ArrayCellId("S_30");
        int[] cellTenDonViTien = GeneralFunctions.ArrayCellId("O_27");
        int[] cellMaDonViTien = GeneralFunctions.ArrayCellId("R_27");
        /// <summary>
        /// Zero-based column indexes. ColumnLettersToIndex yields one-based numbers, so these
        /// subtract 1 once and are used in Cells without further adjustment, unlike the local
        /// column variables in the methods below, which subtract 1 at each use.
        /// </summary>
        int idxCol_F { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        int idxCol_N { get { return HTKKFile.ColumnLettersToIndex("N") - 1; } }
        int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        int idxCol_AA { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        int idxCol_AD { get { return HTKKFile.ColumnLettersToIndex("AD") - 1; } }
        int idxCol_AG { get { return HTKKFile.ColumnLettersToIndex("AG") - 1; } }
        int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }

        /// <summary>
        /// The same zero-based letters as above, kept under the _PL1 names.
        /// </summary>
        int idxCol_C_PL1 { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        int idxCol_D_PL1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        int idxCol_E_PL1 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        int idxCol_F_PL1 { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        int idxCol_G_PL1 { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        int idxCol_H_PL1 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }

        /// <summary>
        /// One-based column L of sheet 3's first table; ThayDoiCellType_PL01_4 subtracts 1 for
        /// Cells and passes it unchanged to InsertNumberCell together with a one-based row.
        /// </summary>
        int colL_PL01_4 = HTKKFile.ColumnLettersToIndex("L");
        /// <summary>
        /// Format argument given to InsertNumberCell when the currency code in R_27 is neither
        /// empty nor maDonViTienVND; otherwise "0" is passed.
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        /// <summary>
        /// Compared with the trimmed text of R_27 on sheet 3; a match also makes
        /// ThayDoiCellType_PL01_4 convert the reformatted amounts to whole numbers.
        /// </summary>
        string maDonViTienVND = "VND";
        /// <summary>
        /// Service code that Validate_3 looks for in column AT of sheet 0's third table; the
        /// revenue on the first row carrying it is compared with the total on sheet 3.
        /// </summary>
        string maCaSiNo = "20200";

        /// <summary>
        /// One-based column G, the combobox column of 02_TTDB_I_1 used by UpdateDanhMucXang,
        /// GetDanhMucXang and the lower branch of CellChange_0.
        /// </summary>
        int col2 = HTKKFile.ColumnLettersToIndex("G");


        string cellId_TieuMuc = "L_14";
        string cellId_N47 = "N_47";

        /// <summary>
        /// Replaced on each AutoBindData_0 call; ClearData_1 and Refresh_1 read sheet presence from
        /// this stored model even when they are handed a different one.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #region: AutoBindData

        /// <summary>
        /// Prepares sheet 0 after loading, and the order matters. M_42 and N_42 are written first
        /// because the lock decision reads M_42 back from the sheet; the combobox and locks from
        /// NeuChonXoSoDienToan come next; UpdateDanhMucXang runs last because it gathers the
        /// combobox items already present in column G of 02_TTDB_I_1. Any exception is logged and
        /// rethrown to the caller.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Kept so that ClearData_1 and Refresh_1 can run without a
                // declaration argument; they throw if this has not been called first.
                _ToKhaiInfo = ToKhaiInfo;

                var sView = winFpSpread.Sheets[0];

                // Zero-based positions of the two header cells filled from PeriodInfo; only M_42
                // is read back later in this method.
                int[] c_HachToanKeToan = GeneralFunctions.ArrayCellId("M_42");
                int[] c_NganhKinhDoanh = GeneralFunctions.ArrayCellId("N_42");

                // Values of M_42 that make every column of 02_TTDB_I_1 go through
                // LockUnLockColsInTable; any other value, empty included, leaves that table's
                // locks as they are.
                string NganhHangTieuDungSX = "03";
                string NganhHangDichVu = "02";
                string NganhHangKhac = "04";

                //tieu muc
                sView.Cells[c_HachToanKeToan[1], c_HachToanKeToan[0]].Text = PeriodInfo.TieuMucHachToanVal;
                sView.Cells[c_NganhKinhDoanh[1], c_NganhKinhDoanh[0]].Text = PeriodInfo.NganhNgheKinhDoanh;

                // 1 when the model has a sheet at that index, 0 when the slot is null; ClearData_1
                // and Refresh_1 recompute the same two flags.
                sView.Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                sView.Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                var headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The ct09 and ct11a positions are passed as one-based row numbers (+1), while the
                // ct11b cell and its code cell are passed as raw zero-based arrays.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(headerInfo, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellCt09[1] + 1, cellCt11a[1] + 1, cellCt11b, cellCt11bMa);

                // Does nothing unless TieuMucHachToanVal is "03".
                NeuChonXoSoDienToan(sView, ToKhaiInfo, PeriodInfo);

                // Read back from the cell and trimmed, so a padded value such as " 03" still
                // matches.
                var maNganh = sView.Cells[c_HachToanKeToan[1], c_HachToanKeToan[0]].Text.Trim();
                if (maNganh == NganhHangTieuDungSX || maNganh == NganhHangDichVu || maNganh == NganhHangKhac)
                {
                    var table = ToKhaiInfo.SheetInfos[0].Tables.Find(x => x.TableName == nameTable_02_TTDB_I_1);
                    // Every column of the table is passed, with the flags true, true, false.
                    GeneralFunctions.LockUnLockColsInTable(sView, table, GeneralFunctions.getAllColumnsInTable(table), true, true, false);
                }

                //Load dm
                UpdateDanhMucXang(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 3 setup: number formats are rebuilt from the currency code first, then
        /// SaveAllCellTypeOfSheet records the resulting cell types, so the saved types already
        /// include the new formats. Exceptions are logged but, unlike AutoBindData_0, not passed
        /// on.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region: ButtonCLick
        /// <summary>
        /// Opens an Excel template through ShowBangKe when the active cell is at zero-based row 2,
        /// column 1. The position is read from whichever sheet is active, so that cell on any sheet
        /// triggers it. Exceptions raised here are logged and rethrown; ShowBangKe handles its own.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                var cIdx = winFpSpread.ActiveSheet.ActiveColumnIndex;
                var rIdx = winFpSpread.ActiveSheet.ActiveRowIndex;
                var sIdx = winFpSpread.ActiveSheetIndex;

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (rIdx == 2 && cIdx == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Works like ButtonClick_1 but reacts to zero-based row 5, column 1 and opens a different
        /// template.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                var cIdx = winFpSpread.ActiveSheet.ActiveColumnIndex;
                var rIdx = winFpSpread.ActiveSheet.ActiveRowIndex;
                var sIdx = winFpSpread.ActiveSheetIndex;

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (rIdx == 5 && cIdx == 1)
                {
                    ShowBangKe("BangKe_THDT_TTDB.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region: CellEdit Change
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        /// <summary>
        /// Reacts to an edit on sheet 0, with one-based iRow and iCol. UpdateComboboxesForRow runs
        /// first so values derived from column G are current before the copies and totals below.
        /// The row is then classed by the start of 02_TTDB_I_1: rows above it get a helper-column
        /// copy, TinhTongTheoTungTinh on sheet 2 and a dash check on G; rows at or below get a copy
        /// of BK into AR and the same dash check. There is no try block, so exceptions reach the
        /// caller.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            UpdateComboboxesForRow(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);

            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
            var sheetDktCt10 = ToKhaiInfo.SheetInfos[0];
            var tableDktCt10_01 = sheetDktCt10.Tables.Find(table => table.TableName == nameTable_02_TTDB_I_1);
            // Worked case: if 02_TTDB_I_1 starts at row 60, an edit at row 45 takes the first
            // branch and an edit at row 60 the second.
            if (iRow < tableDktCt10_01.Location.DataLocationTemplateRowStart)
            {
                #region ByCode
                // Column numbers in this method are one-based and reduced by 1 at each Cells
                // access.
                var col11a = HTKKFile.ColumnLettersToIndex("G");
                var col11b1 = HTKKFile.ColumnLettersToIndex("P");
                var col11b3 = HTKKFile.ColumnLettersToIndex("S");
                var col11b7 = HTKKFile.ColumnLettersToIndex("V");

                var col11a1 = HTKKFile.ColumnLettersToIndex("AA");

                var cellTenXangDau = HTKKFile.ColumnLettersToIndex("BJ");

                var table11b = sheetDktCt10.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);

                var dataRows11b = table11b.Location.DataLocationTemplateRowStart;
                var toRow11b = dataRows11b + table11b.RowsValues.Count - 1;


                // Only an upper bound is tested, so any row from the top of the sheet to the last
                // row of 01_TTDB_II qualifies. An edit in G, P, S or V copies the value currently
                // in BJ into AA on the same row.
                if (iRow <= toRow11b && (iCol == col11a || iCol == col11b1 || iCol == col11b3 || iCol == col11b7))
                    winFpSpread.Sheets[0].Cells[(int)iRow - 1, col11a1 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, cellTenXangDau - 1].Value;
                #endregion

                // Runs on every edit above 02_TTDB_I_1 whatever the column, and returns at once
                // when the model has no sheet 2.
                TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);

                #region: Validate
                // The tab colour here is decided from this one cell alone: clearing a dashed entry
                // turns tab 0 white even if Validate_0 had marked other cells. Any text that
                // starts with three dashes, which covers five, is marked pink with the E_122
                // message.
                var level = 0;
                if (iCol == col11a)
                {
                    var messCauHinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_122"));
                    var cellValue = sView.Cells[(int)iRow - 1, col11a - 1].Text.Trim();
                    if (cellValue.StartsWith("-----") || cellValue.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col11a - 1, messCauHinh);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col11a - 1);

                    if (level == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }
                #endregion
            }
            else
            {
                #region ByCode
                var col02_1_CotA = HTKKFile.ColumnLettersToIndex("G");
                var col02_1_CotI = HTKKFile.ColumnLettersToIndex("AG");
                var col02_1_CotJ = HTKKFile.ColumnLettersToIndex("AO");
                var col02_1_CotN = HTKKFile.ColumnLettersToIndex("AQ");
                var col02_1_CotN1 = HTKKFile.ColumnLettersToIndex("AS");
                var col02_1_CotN2 = HTKKFile.ColumnLettersToIndex("AT");
                var col02_1_CotN3 = HTKKFile.ColumnLettersToIndex("AU");
                var col02_1_CotP = HTKKFile.ColumnLettersToIndex("AP");
                var col02_1_ColK = HTKKFile.ColumnLettersToIndex("BK");
                var col02_1_ColL = HTKKFile.ColumnLettersToIndex("BL");
                var col02_1_ColM = HTKKFile.ColumnLettersToIndex("BM");
                var col02_1_ColS = HTKKFile.ColumnLettersToIndex("AR");

                // An edit of AQ or G copies the value of BK into AR on the same row.
                if (iCol == col02_1_CotN || iCol == col02_1_CotA)
                {
                    winFpSpread.Sheets[0].Cells[(int)iRow - 1, col02_1_ColS - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, col02_1_ColK - 1].Value;
                }
                #endregion

                #region: Validate
                var level = 0;
                // col2 is also column G, so this is the same dash check as above, applied to rows
                // from 02_TTDB_I_1 down.
                if (iCol == col2)
                {
                    var messCauHinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_122"));
                    var cellValue = sView.Cells[(int)iRow - 1, col2 - 1].Text.Trim();
                    if (cellValue.StartsWith("-----") || cellValue.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col2 - 1, messCauHinh);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col2 - 1);

                    if (level == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }
                #endregion
            }
        }
        /// <summary>
        /// Copies values between helper columns of sheet 1 after an edit. Rows above Tables[1]'s
        /// first data row are handled by column position; then DetectIndexOfTable returns table 0
        /// or 1 for the row and each table has its own copy rules. col_23_N and col_23_L1 hold
        /// column Q and col_Q holds column N, so the rules below are stated by letter. Exceptions
        /// are logged and rethrown.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region ByCode

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                var col_21_H = HTKKFile.ColumnLettersToIndex("H");
                var col_21_I = HTKKFile.ColumnLettersToIndex("I");

                var col_22_J = HTKKFile.ColumnLettersToIndex("J");
                var col_22_K = HTKKFile.ColumnLettersToIndex("K");

                var col_23_N = HTKKFile.ColumnLettersToIndex("Q");
                var col_23_L = HTKKFile.ColumnLettersToIndex("L");
                var col_23_L1 = HTKKFile.ColumnLettersToIndex("Q");

                var col_Q = HTKKFile.ColumnLettersToIndex("N");
                var col_R = HTKKFile.ColumnLettersToIndex("R");

                var col_O = HTKKFile.ColumnLettersToIndex("O");
                var col_S = HTKKFile.ColumnLettersToIndex("S");

                var col_Name = HTKKFile.ColumnLettersToIndex("M");
                var col_23_R = HTKKFile.ColumnLettersToIndex("R");
                var col_N = HTKKFile.ColumnLettersToIndex("N");
                var col_23_S = HTKKFile.ColumnLettersToIndex("S");

                var tbl22 = ToKhaiInfo.SheetInfos[1].Tables[1];

                var dataRows22 = tbl22.Location.DataLocationTemplateRowStart;

                var detectTable = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);
                if (iRow < dataRows22 && (iCol == col_21_I || iCol == col_21_H))
                {
                    sView.Cells[(int)iRow - 1, col_23_L - 1].Value = sView.Cells[(int)iRow - 1, col_23_L1 - 1].Value;
                    sView.Cells[(int)iRow - 1, col_Q - 1].Value = sView.Cells[(int)iRow - 1, col_R - 1].Value;
                }
                // Table 0 rows: an edit in J, K or L copies R into N, and an edit anywhere in H
                // through N copies S into O. The N copy runs first, so O is refreshed after N
                // already holds its new value.
                if (detectTable == 0 && (iCol == col_22_J || iCol == col_22_K || iCol == col_23_L))
                {
                    sView.Cells[(int)iRow - 1, col_Q - 1].Value = sView.Cells[(int)iRow - 1, col_R - 1].Value;
                }
                if (detectTable == 0 && (iCol == col_21_H || iCol == col_21_I || iCol == col_22_J || iCol == col_22_K || iCol == col_23_L || iCol == col_Name || iCol == col_Q))
                {
                    sView.Cells[(int)iRow - 1, col_O - 1].Value = sView.Cells[(int)iRow - 1, col_S - 1].Value;
                }
                if (detectTable == 1 && (iCol == col_21_I || iCol == col_21_H))
                {
                    sView.Cells[(int)iRow - 1, col_22_K - 1].Value = sView.Cells[(int)iRow - 1, col_23_N - 1].Value;
                }
                if (detectTable == 1 && (iCol == col_21_H || iCol == col_21_I || iCol == col_22_J || iCol == col_22_K))
                {
                    sView.Cells[(int)iRow - 1, col_Name - 1].Value = sView.Cells[(int)iRow - 1, col_23_R - 1].Value;
                }
                if (detectTable == 1 && (iCol == col_21_H || iCol == col_21_I || iCol == col_22_J || iCol == col_22_K))
                {
                    sView.Cells[(int)iRow - 1, col_Name - 1].Value = sView.Cells[(int)iRow - 1, col_23_R - 1].Value;
                }
                if (detectTable == 1 && (iCol == col_21_H || iCol == col_21_I || iCol == col_22_J || iCol == col_22_K || iCol == col_23_L || iCol == col_Name))
                {
                    sView.Cells[(int)iRow - 1, col_N - 1].Value = sView.Cells[(int)iRow - 1, col_23_S - 1].Value;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Sheet 2 edits: a change in F re-evaluates locks for the whole declaration, with -1, -1
        /// passed as row and column; a change in K or P, or any edit on one-based row 21,
        /// recomputes totals; Tables[1] is reindexed after every edit. Exceptions are logged and
        /// rethrown.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region ByCode
                var col_23_F = HTKKFile.ColumnLettersToIndex("F");
                var col_23_G = HTKKFile.ColumnLettersToIndex("G");

                var col_23_J = HTKKFile.ColumnLettersToIndex("J");
                var col_23_K = HTKKFile.ColumnLettersToIndex("K");

                var col_23_T = HTKKFile.ColumnLettersToIndex("T");

                var col_23_N = HTKKFile.ColumnLettersToIndex("N");
                var col_23_V = HTKKFile.ColumnLettersToIndex("V");

                var col_23_O = HTKKFile.ColumnLettersToIndex("O");
                var col_23_W = HTKKFile.ColumnLettersToIndex("W");

                var col_23_R = HTKKFile.ColumnLettersToIndex("R");
                var col_23_P = HTKKFile.ColumnLettersToIndex("P");
                var col_23_M = HTKKFile.ColumnLettersToIndex("G");

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

                if (iCol == col_23_F)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);

                if (col_23_K == iCol || iCol == col_23_P || iRow == 21)
                {
                    TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
                }

                GeneralFunctions.fpSpReindexingTableTemplate(sView, sheetInfo.Tables[1]);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reformats sheet 3's amounts only for edits at or below the one-based row of O_27 (its
        /// zero-based row plus 1), then saves cell types after every edit. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region ByCode
                if (iRow >= cellTenDonViTien[1] + 1) ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// Runs Validate_0 to Validate_3 in order and combines the tab colours they leave with the
        /// caller's levelWarning map into one result. Validate_0, Validate_1 and Validate_3
        /// rethrow, so an exception there skips the later validators and is logged again and
        /// rethrown here; Validate_2 swallows its own. Tabs 2 and 3 affect the result only through
        /// levelWarning entries, since the colour test below looks at tabs 0 and 1 alone.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool valid = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // A pink tab 0 or tab 1 makes the result invalid. The levelWarning loop below can
                // also make it invalid.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    valid = false;
                // The levels come from the dictionary the caller passed in; the Validate* methods
                // read their own entry from it but never write back. A level of 2 turns the tab
                // pink and sets valid to false. A level of 1 turns it yellow and sets valid to
                // false only if the tab is currently white; otherwise the tab keeps its colour.
                // Every other level, including 0, resets the tab to white.
                foreach (var item in levelWarning)
                {
                    var idxSheet = item.Key;
                    var level = item.Value;
                    if (level == 2)
                    {
                        valid = false;
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                    }
                    else if (level == 1 && winFpSpread.TabStrip[idxSheet].BackColor == Color.White)
                    {
                        valid = false;
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                    }
                    else
                    {
                        if (level != 1) winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
                    }
                }
                return valid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Checks sheet 0 and paints tab 0. level starts from the caller's entry for sheet 0 and is
        /// only ever raised to 2 here, so a caller value of 1 with no errors still ends in a yellow
        /// tab. Failures mark the cell pink through SetNodeBackGroundPink; marks are removed only
        /// on the ct10 static cell and on column G of 02_TTDB_I_1 rows. Exceptions are logged and
        /// rethrown.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            #region: Var

            int level = 0;
            // TryGetValue leaves level at 0 when there is no entry for sheet 0.
            levelWarning.TryGetValue(0, out level);


            int idxCol = HTKKFile.ColumnLettersToIndex("G");


            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sheetInfo01 = ToKhaiInfo.SheetInfos[0];

            SheetView svew02_1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sheetInfo02_1 = ToKhaiInfo.SheetInfos[1];



            #endregion

            try
            {
                var isError = false;
                // Every message text is fetched from sheet 0 by cell id before any check runs.
                var messPathCt10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                var messCt14b = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_123"));
                var messCt14c = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_123"));
                var messRequired = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                var messBlank = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                var messCauHinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                var messDuplicate = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                var nonDigital = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                var negative = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                var messwarningD = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                var messRequired122 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_122"));

                // neu CQT2 thi bat buoc nhap ct10
                var headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result sets level 2 without marking a particular cell here; the ct09 and
                // ct11a positions go in as one-based rows.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(headerInfo, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellCt09[1] + 1, cellCt11a[1] + 1))
                    level = 2;

                //ma kho bac CT10
                var ma = sView.Cells[cellCt10[1], cellCt10[0]].Text;
                // ct10 is checked only when it has text and the taxpayer's province from the
                // header differs from the period's. A 13- or 14-character value must pass
                // CheckMaSoThue, a 5-character value must be a number per HTKKFormater.IsNumber,
                // and any other length is an error, so a 4-character entry is always marked pink.
                if (!string.IsNullOrEmpty(ma) && headerInfo.maTinhNNT != PeriodInfo.MaTinh)
                {
                    if (ma.Length == 13 || ma.Length == 14)
                    {
                        if (!ValidateBase.CheckMaSoThue(ma))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], messPathCt10);
                            level = 2;
                        }
                    }
                    else if (ma.Length == 5)
                    {
                        if (!HTKKFormater.IsNumber(ma))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], messCt14b);
                            level = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], messCt14c);
                        level = 2;
                    }
                }
                #region Bang 01TTDB

                // Per-row checks for every table of sheet 0 except 02_TTDB_I_1, which is checked
                // only when TieuMucHachToanVal is "01" further down. Rows with an empty column G
                // are skipped; others are marked when the same text occurs on more than one row of
                // the table or when it starts with dashes.
                foreach (var table in sheetInfo01.Tables)
                {
                    int dataRow = table.Location.DataLocationTemplateRowStart;

                    if (table.TableName == nameTable_02_TTDB_I_1)
                    {
                        #region: Bang ke 02_TTDB_I_1
                        //Bỏ qua 
                        continue;
                        #endregion
                    }
                    else
                    {
                        #region: Bang ke 02_TTDB_I_2
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            // DataLocationTemplateRowStart is one-based, so dataRow + i - 1 is the
                            // zero-based row of the i-th data row; idxCol is column G, one-based.
                            string _cellvalue = sView.Cells[dataRow + i - 1, idxCol - 1].Text.Trim();
                            if (string.IsNullOrEmpty(_cellvalue))
                                continue;
                            //check trung ten
                            List<int> dupType = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, idxCol, _cellvalue);
                            // A count above 1 is treated as a duplicate, so the checked row is
                            // expected among the matches; each row of a duplicated pair is marked
                            // when the loop reaches it.
                            if (dupType.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idxCol - 1, messwarningD);
                                level = 2;
                            }

                            string value = sView.Cells[dataRow + i - 1, idxCol - 1].Text.Trim();
                            if (value.StartsWith("-----") || value.StartsWith("---"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idxCol - 1, messRequired122);
                                level = 2;
                            }
                        }
                        #endregion
                    }
                }

                // Extra checks run only when TieuMucHachToanVal is exactly "01": the ct10 static
                // cell located by its XML path, and the rows of 02_TTDB_I_1.
                if (PeriodInfo.TieuMucHachToanVal == "01")
                {
                    string pathCt10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10";

                    #region: Sheet 01
                    SheetView _sView01 = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo _sSheetInfo01 = ToKhaiInfo.SheetInfos[0];

                    var _messBlank = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                    var _messFormatError = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_123"));
                    var _messInvalid = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_124"));
                    var _messCantFind = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_125"));
                    var _messWarningD = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_127"));
                    var _messRequired = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));

                    var stcCellPathCt10 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10));

                    //ma kho bac CT10
                    string cellValue = _sView01.Cells[stcCellPathCt10.CellTemplate.RowIndex - 1, stcCellPathCt10.CellTemplate.ColIndex - 1].Text.Trim();
                    // Three outcomes for the ct10 cell: a non-empty value whose length is not 5
                    // must pass CheckMaSoThue, a 5-character value must pass CheckMaSoThue5So, and
                    // anything else, an empty cell included, has its mark removed. Unlike the
                    // earlier ct10 check, this one does not depend on the province.
                    if (!string.IsNullOrEmpty(cellValue) && cellValue.Length != 5 && !ValidateBase.CheckMaSoThue(cellValue))
                    {
                        //sai ma so thue =~> focus cell
                        HTKKFile.SetNodeBackGroundPink(_sView01, stcCellPathCt10.CellTemplate.RowIndex - 1, stcCellPathCt10.CellTemplate.ColIndex - 1, _messBlank);
                        level = 2;
                    }
                    else if (!string.IsNullOrEmpty(cellValue) && cellValue.Length == 5 && !ValidateBase.CheckMaSoThue5So(cellValue))
                    {
                        HTKKFile.SetNodeBackGroundPink(_sView01, stcCellPathCt10.CellTemplate.RowIndex - 1, stcCellPathCt10.CellTemplate.ColIndex - 1, _messBlank);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(_sView01, stcCellPathCt10.CellTemplate.RowIndex - 1, stcCellPathCt10.CellTemplate.ColIndex - 1);
                    }

                    var table11b = _sSheetInfo01.Tables.Find(table => table.TableName == nameTable_02_TTDB_I_1);

                    // Converted to zero-based here, so the accesses below add i without
                    // subtracting 1 and use the zero-based idxCol_* properties.
                    var dataRows11b = table11b.Location.DataLocationTemplateRowStart - 1;

                    string[] r = new string[table11b.RowsInfo.Cells.Count];
                    for (int i = 0; i < table11b.RowsValues.Count; i++)
                    {
                        // ToArray copies the row values, so blanking field 0 changes only what
                        // HaveToValidateRow sees, not the model; the row is skipped when that
                        // helper returns false.
                        r = table11b.RowsValues[i].RowValue.ToArray();
                        r[0] = "";

                        Double colS = Convert.ToDouble(_sView01.Cells[dataRows11b + i, idxCol_S].Value);

                        // Removed before the skip test, so a row that no longer needs checking
                        // also loses its earlier mark.
                        HTKKFile.RemoveValidate(_sView01, dataRows11b + i, idxCol_G);

                        bool validData = GeneralFunctions.HaveToValidateRow(table11b.RowsInfo, r);
                        if (!validData)
                            continue;

                        // Field 1 of the row values is required; an empty one marks column G with
                        // the E_28 text.
                        if (String.IsNullOrEmpty(r[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(_sView01, dataRows11b + i, idxCol_G, _messRequired);
                            level = 2;
                        }

                        // The dash rule used for the other tables, with the E_122 message fetched
                        // again on each row.
                        var messCauHinh122 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_122"));
                        var cellValue122 = _sView01.Cells[dataRows11b + i, idxCol_G].Text.Trim();

                        if (cellValue122.StartsWith("-----") || cellValue122.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(_sView01, dataRows11b + i, idxCol_G, messCauHinh122);
                            level = 2;
                        }
                    }
                    #endregion
                }
                #endregion

                #region fix tab
                // Tab 0 takes the final level: 2 pink, 1 yellow, anything else white.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Paints tab 1 from the caller's level for sheet 1 alone. When the model has no sheet 1
        /// the method returns early and the tab keeps its colour; exceptions are logged and
        /// rethrown.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region: Var
                int level = 0;
                levelWarning.TryGetValue(1, out level);

                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                if (sheetInfo == null) return;

                var messDate = HTKKFile.GetMessage("0071");
                var messDateCompare = HTKKFile.GetMessage("0112");
                var blank = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                var messNonDigital = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                var messNonDigitalDLTT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                var messCantFind = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                #endregion

                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks Tables[0] of sheet 2 row by row: the tax code in J against the row type in X, the
        /// province code in T against the period, and repeats of J and T within the table. Marks go
        /// on J or K, and level follows the same rules as Validate_0. Exceptions are logged and
        /// swallowed, so a failure midway leaves tab 2 with its previous colour and isValidDuLieuTK
        /// carries on.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(2, out level);

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                var sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;


                int index = HTKKFile.ColumnLettersToIndex("X");

                int idx_F_PL02 = HTKKFile.ColumnLettersToIndex("G");
                int idx_J_PL02 = HTKKFile.ColumnLettersToIndex("J");
                int idx_K_PL02 = HTKKFile.ColumnLettersToIndex("K");
                int idx_T_PL02 = HTKKFile.ColumnLettersToIndex("T");
                int idx_N_PL02 = HTKKFile.ColumnLettersToIndex("N");
                int idx_V_PL02 = HTKKFile.ColumnLettersToIndex("V");
                int idx_O_PL02 = HTKKFile.ColumnLettersToIndex("O");
                int idx_W_PL02 = HTKKFile.ColumnLettersToIndex("W");


                #region: Var
                string moreData = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_84"));
                string diffCQT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string mustInput = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                string mustInputMaTinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_76"));
                string mustInputDup = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_79"));
                string mismatchData = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82"));
                #endregion

                // The one-based start of Tables[0]; each Cells access below subtracts 1.
                int dataRow = sheetInfo.Tables[0].Location.DataLocationTemplateRowStart;

                TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                for (int i = 0; i < sheetInfo.Tables[0].RowsValues.Count; i++)
                {
                    var idxMoTaKyHieuAP = sView.Cells[dataRow + i - 1, index - 1].Text.Trim();

                    var maSoThue = sView.Cells[dataRow + i - 1, idx_J_PL02 - 1].Text.Trim();
                    // Column X selects the rule for J: "1" requires a valid full tax code and no
                    // repeat of J in the table, "2" requires CheckMaSoThue5So, and any other
                    // value, empty included, skips the J checks. An empty J passes the format
                    // checks under both types.
                    if (idxMoTaKyHieuAP == "1")
                    {
                        if (!string.IsNullOrEmpty(maSoThue) && !ValidateBase.CheckMaSoThue(maSoThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idx_J_PL02 - 1, mustInputMaTinh);
                            level = 2;
                        }
                        //Check dup
                        List<int> dupMST = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sheetInfo.Tables[0], idx_J_PL02, maSoThue);
                        if (dupMST.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idx_J_PL02 - 1, mustInputDup);
                            level = 2;
                        }
                    }
                    if (idxMoTaKyHieuAP == "2")
                    {
                        if (!string.IsNullOrEmpty(maSoThue) && !ValidateBase.CheckMaSoThue5So(maSoThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idx_J_PL02 - 1, mismatchData);
                            level = 2;
                        }
                    }
                    var maCucThue = sView.Cells[dataRow + i - 1, idx_T_PL02 - 1].Text.Trim();

                    // Province code padded with "00" for comparison with maCQTCapCuc, so "12"
                    // becomes "1200".
                    var maCucThueFull = maCucThue + "00";

                    // When the period has a province code, a row whose T equals it is an error;
                    // otherwise, when maCQTQuanLy is set, a row whose padded T equals maCQTCapCuc
                    // is an error. Both mark column K rather than T. With neither set only the
                    // repeat check below applies.
                    if (!string.IsNullOrEmpty(PeriodInfo.MaTinh))
                    {
                        if (maCucThue == PeriodInfo.MaTinh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idx_K_PL02 - 1, moreData);
                            level = 2;
                        }
                    }
                    else if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                    {
                        if (maCucThueFull == PeriodInfo.maCQTCapCuc)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idx_K_PL02 - 1, diffCQT);
                            level = 2;
                        }
                    }

                    //check trung tinh
                    var dupMaTinh = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sheetInfo.Tables[0], idx_T_PL02, maCucThue);
                    if (dupMaTinh.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataRow + i - 1, idx_K_PL02 - 1, mustInput);
                        level = 2;
                    }
                }

                #region fix pink
                if (level == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 3: the date in J_21 must be present and not later than now, and the
        /// tongCong total divided by 1.1 must equal, after rounding to whole units, the revenue on
        /// the maCaSiNo row of sheet 0's third table. Date problems give level 2; a revenue
        /// mismatch gives level 1 unless level is already 2. Exceptions are logged and rethrown.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(3, out level);
                SheetView _sView = winFpSpread.Sheets[3];

                var maSoCot = HTKKFile.ColumnLettersToIndex("B");
                var tenCot = HTKKFile.ColumnLettersToIndex("F");
                var mucThueCot = HTKKFile.ColumnLettersToIndex("L");
                var soLuongHuyCot = HTKKFile.ColumnLettersToIndex("O");

                var sheetPhuLuc1_4 = ToKhaiInfo.SheetInfos[3];
                if (sheetPhuLuc1_4 == null) return;

                // Texts at fixed zero-based rows 47, 48 and 120 of column E on the last sheet; the
                // third becomes the message of the yellow revenue mark.
                var rowIdxHtmlColTSKhauTru = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var rowIdxHtmlColTSTruKhauTru = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var rowIdxHtmlColTSDuocMien = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[120, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                var _ToKhaiInfo = ToKhaiInfo.SheetInfos[3];

                // J_21's zero-based position is turned into a one-based row and column for
                // GetValueCustom.
                var cellValue12 = GeneralFunctions.GetValueCustom(_sView, GeneralFunctions.ArrayCellId("J_21")[1] + 1, GeneralFunctions.ArrayCellId("J_21")[0] + 1, "14");

                if (string.IsNullOrEmpty(cellValue12))
                {
                    HTKKFile.SetNodeBackGroundPink(_sView, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("j_21")[0], HTKKFile.GetMessage(_sView, GeneralFunctions.ArrayCellId("E_47")));
                    level = 2;
                }
                else
                {
                    DateTime dt;
                    HTKKFormater.IsDateTime(cellValue12, "dd/MM/yyyy", out dt);

                    //Ko cho ngay tuong lai
                    HTKKFormater.IsDateTime(cellValue12, "dd/MM/yyyy", out dt);
                    // The parsed date is compared with DateTime.Now, time of day included.
                    if (DateTime.Compare(dt, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(_sView, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("J_21")[0], HTKKFile.GetMessage(_sView, GeneralFunctions.ArrayCellId("E_48")));
                        level = 2;
                    }
                }


                var pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
                var stcCellTongCong = _ToKhaiInfo.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
                // The background is cleared first so the yellow mark reflects only this run's
                // comparison.
                HTKKFile.RemoveValidateBackGround(_sView, stcCellTongCong.CellTemplate.RowIndex - 1, stcCellTongCong.CellTemplate.ColIndex - 1);
                Double cellTongCong = Convert.ToDouble(_sView.Cells[stcCellTongCong.CellTemplate.RowIndex - 1, stcCellTongCong.CellTemplate.ColIndex - 1].Value);

                var sheetDktCt11b = ToKhaiInfo.SheetInfos[0].Tables[2];

                var dataRows = sheetDktCt11b.Location.DataLocationTemplateRowStart;

                var colDoanhThu = HTKKFile.ColumnLettersToIndex("V");
                var colMaDichVu = HTKKFile.ColumnLettersToIndex("AT");

                Double cachieu = 0;
                for (int i = 0; i < sheetDktCt11b.RowsValues.Count; i++)
                {
                    string maDichVu = winFpSpread.Sheets[0].Cells[dataRows + i - 1, colMaDichVu - 1].Text;
                    Double doanhThu = Convert.ToDouble(winFpSpread.Sheets[0].Cells[dataRows + i - 1, colDoanhThu - 1].Value);
                    if (maDichVu == maCaSiNo)
                    {
                        cachieu = doanhThu;
                        break;
                    }
                }

                // Both sides are rounded to whole units, which also absorbs floating-point error:
                // a total of 1,100 gives 1100 / 1.1 = 1,000 and matches revenue 1,000, while a
                // total of 1,000 gives 909 and is marked yellow. Math.Round rounds halves to even,
                // so 2.5 becomes 2.
                if (Math.Round(cachieu, 0) != Math.Round(cellTongCong / 1.1, 0))
                {
                    HTKKFile.SetNodeBackGroundYellow(_sView, stcCellTongCong.CellTemplate.RowIndex - 1, stcCellTongCong.CellTemplate.ColIndex - 1, rowIdxHtmlColTSDuocMien);
                    if (level != 2) level = 1;
                }

                //Fix pink
                if (level == 2)
                    _sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (level == 1)
                    _sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    _sView.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion
        /// <summary>
        /// Loads the goods catalogue from an XML file into dicDMThueDB and dicDMThueDBTmp and
        /// returns the code-to-display map. Each element named Cell contributes its Value attribute
        /// split on "###"; a record is kept when field 1 starts with "1" and the last field is "1".
        /// A non-blank field 4 is appended, so fields "…###101###Name###u###10###…###1" give key
        /// "101" and display text "Name (10 %)". First occurrence wins. Returns null when the path
        /// does not exist or on any error.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string pathDM = pathFile;
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp1 = new Dictionary<string, string>();

                XmlDocument x = new XmlDocument();
                if (!File.Exists(pathDM)) return null;
                x.Load(pathDM);

                var nodes = x.GetElementsByTagName("Cell");

                foreach (XmlNode item in nodes)
                {
                    string val = item.Attributes["Value"].Value;
                    String[] substrings = Regex.Split(val, "###");
                    if (substrings.Length > 2)
                    {
                        if (substrings[1].StartsWith("1") && substrings[substrings.Length - 1] == "1")
                        {
                            string key = substrings[1];
                            string val1 = substrings[2].Trim();
                            var vat = substrings[4].Trim();
                            if (!string.IsNullOrEmpty(vat))
                            {
                                val1 = val1 + " (" + vat + " %)";
                            }

                            if (!dicTmp1.ContainsKey(key)) dicTmp1.Add(key, val1);
                            if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);

                        }
                    }
                }
                // Both fields are replaced only after the whole file has been read, so a failure
                // partway leaves the earlier caches as they were. A file with no matching record
                // leaves the cache empty, and it is read again on the next call.
                this.dicDMThueDB = dicTmp;
                this.dicDMThueDBTmp = dicTmp1;
                return dicTmp1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Goods catalogue from a list of sources, sharing the caches of GetDMThueTieuThuDB, so
        /// whichever loader fills them first serves later calls of both. Sources with dmNew set are
        /// read through HTKKSerializer as a config file plus a data file; others are read as the
        /// Cell-based XML. Entries from all sources accumulate, earlier ones winning on repeated
        /// keys. Returns null for a null or empty list, on any error, or when a dmNew source has no
        /// config entry matching its data type, which discards earlier sources' entries.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp1 = new Dictionary<string, string>();

                HTKKSerializer.Serializer se = new HTKKSerializer.Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm pdm in pathDms)
                {
                    if (pdm == null) continue;
                    if (pdm.dmNew)
                    {
                        // A dmNew source is skipped when its data path or pathSaveInt is empty;
                        // the config is then read from pathSaveDataFile when that file exists,
                        // else from pathSaveInt.
                        if (HTKKFormater.isNullString(pdm.pathDataDm) || HTKKFormater.isNullString(pdm.pathSaveInt))
                        {
                            continue;
                        }


                        string pathSaveInt = pdm.pathSaveDataFile;
                        if (!File.Exists(pathSaveInt))
                            pathSaveInt = pdm.pathSaveInt;
                        string strCellStyles = File.ReadAllText(pathSaveInt);
                        HTKKDanhmuc.dmconfig dmconfig = se.Deserialize<HTKKDanhmuc.dmconfig>(strCellStyles);
                        strCellStyles = File.ReadAllText(pdm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmtree = se.Deserialize<HTKKDanhmuc.danhmuc>(strCellStyles);


                        if (dmtree != null && dmtree.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = dmtree.items;
                            HTKKDanhmuc.CatalogConfigEntry config = null;
                            // The first config entry whose type equals the data's type is used.
                            foreach (HTKKDanhmuc.CatalogConfigEntry cf in dmconfig.dmcfs)
                            {

                                if (!HTKKFormater.isNullString(cf.type) && cf.type.Equals(dmtree.type))
                                {
                                    config = cf;
                                    break;
                                }
                            }
                            if (config == null || config.cells == null || config.cells.Count == 0) return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem itm = items[i];

                                String[] substrings;

                                // With no active list, an item is kept when its check text
                                // converts to true and its code starts with "1". Convert.ToBoolean
                                // accepts "true" or "false" in any letter case and throws on other
                                // text, which lands in the catch and yields null for the whole
                                // call.
                                if (HTKKFormater.isNullString(config.active))
                                {
                                    if (!HTKKFormater.isNullString(itm.check) && Convert.ToBoolean(itm.check))
                                    {
                                        if (itm.ma.StartsWith("1"))
                                        {
                                            // Built in the field layout of the XML records, id,
                                            // code, name, dvt, thuesuat, then fixed "0" and "1",
                                            // so UpdateComboboxesForRow reads fields 1, 3 and 4
                                            // the same way whatever the source.
                                            substrings = new String[7];
                                            substrings[0] = itm.id;
                                            substrings[1] = itm.ma;
                                            substrings[2] = itm.ten;
                                            substrings[3] = itm.dvt;
                                            substrings[4] = itm.thuesuat;
                                            substrings[5] = "0";
                                            substrings[6] = "1";

                                            string key1 = substrings[1];
                                            string val1 = substrings[2];
                                            var vat = substrings[4];
                                            if (!string.IsNullOrEmpty(vat))
                                            {
                                                val1 = val1 + " (" + vat + " %)";
                                            }

                                            // GetParentDanhMuc receives both maps by ref with the
                                            // item's macha and the full item list before the item
                                            // itself is added; because the adds below are guarded,
                                            // anything it puts in takes precedence over a later
                                            // item with the same key.
                                            GeneralFunctions.GetParentDanhMuc(ref dicTmp1, ref dicTmp, itm.macha, dmtree.items);

                                            if (!dicTmp1.ContainsKey(key1)) dicTmp1.Add(key1, val1);
                                            if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);


                                        }
                                    }
                                }
                                else
                                {
                                    // With an active list, only items whose id appears wrapped in
                                    // tildes are considered: for active "~3~7~", id "7" matches
                                    // while "77" does not. Here check must equal "true" exactly,
                                    // in lowercase.
                                    if (config.active.IndexOf("~" + itm.id + "~") != -1)
                                    {
                                        if (itm.ma.StartsWith("1") && "true".Equals(itm.check))
                                        {
                                            substrings = new String[7];
                                            substrings[0] = itm.id;
                                            substrings[1] = itm.ma;
                                            substrings[2] = itm.ten;
                                            substrings[3] = itm.dvt;
                                            substrings[4] = itm.thuesuat;
                                            substrings[5] = "0";
                                            substrings[6] = "1";

                                            string key1 = substrings[1];
                                            string val1 = substrings[2];
                                            var vat = substrings[4];
                                            if (!string.IsNullOrEmpty(vat))
                                            {
                                                val1 = val1 + " (" + vat + " %)";
                                            }

                                            GeneralFunctions.GetParentDanhMuc(ref dicTmp1, ref dicTmp, itm.macha, dmtree.items);

                                            if (!dicTmp1.ContainsKey(key1)) dicTmp1.Add(key1, val1);
                                            if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);
                                        }
                                    }
                                }


                            }

                        }





                    }
                    else
                    {
                        // Source without dmNew: the same record filter and percentage suffix as
                        // GetDMThueTieuThuDB, reading pathSaveDataFileOld when that file exists,
                        // else pathSaveIntOld. XmlDocument.Load throws on a path that does not
                        // exist, and the whole call then returns null.
                        string pathSaveInt = pdm.pathSaveDataFileOld;
                        if (!File.Exists(pathSaveInt))
                            pathSaveInt = pdm.pathSaveIntOld;
                        XmlDocument x = new XmlDocument();

                        x.Load(pathSaveInt);
                        var nodes = x.GetElementsByTagName("Cell");

                        foreach (XmlNode item in nodes)
                        {
                            string val = item.Attributes["Value"].Value;
                            String[] substrings = Regex.Split(val, "###");
                            if (substrings.Length > 2)
                            {
                                if (substrings[1].StartsWith("1") && substrings[substrings.Length - 1] == "1")
                                {
                                    string key = substrings[1];
                                    string val1 = substrings[2].Trim();
                                    var vat = substrings[4].Trim();
                                    if (!string.IsNullOrEmpty(vat))
                                    {
                                        val1 = val1 + " (" + vat + " %)";
                                    }
                                    if (!dicTmp1.ContainsKey(key)) dicTmp1.Add(key, val1);
                                    if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);

                                }
                            }
                        }
                    }




                }
                this.dicDMThueDB = dicTmp;
                this.dicDMThueDBTmp = dicTmp1;
                return dicTmp1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Service counterpart of GetDMThueTieuThuDB: records whose field 1 starts with "2" and
        /// whose last field is "1". The display text is the trimmed name alone, so two services
        /// with the same name share one entry in dicDichVuThueDB and the first is kept. Cached in
        /// the same way; null is returned when the path does not exist or on error.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string pathDM = pathFile;
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp1 = new Dictionary<string, string>();

                XmlDocument x = new XmlDocument();
                if (!File.Exists(pathDM)) return null;
                x.Load(pathDM);

                var nodes = x.GetElementsByTagName("Cell");

                foreach (XmlNode item in nodes)
                {
                    string val = item.Attributes["Value"].Value;
                    String[] substrings = Regex.Split(val, "###");
                    if (substrings.Length > 2)
                    {
                        if (substrings[1].StartsWith("2") && substrings[substrings.Length - 1] == "1")
                        {
                            string key = substrings[1];
                            string val1 = substrings[2].Trim();
                            if (!dicTmp1.ContainsKey(key)) dicTmp1.Add(key, val1);
                            if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);
                        }
                    }
                }
                this.dicDichVuThueDB = dicTmp;
                this.dicDichVuThueDBTmp = dicTmp1;
                return dicTmp1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Service counterpart of GetDMThueTieuThuDBNew, with the same source handling, config
        /// selection and null returns, keeping codes that start with "2" and using the bare name as
        /// display text. The 7-field arrays still carry thuesuat in field 4, which
        /// UpdateComboboxesForRow converts into column AD.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp1 = new Dictionary<string, string>();
                HTKKSerializer.Serializer se = new HTKKSerializer.Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm pdm in pathDms)
                {
                    if (pdm == null) continue;
                    if (pdm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pdm.pathDataDm) || HTKKFormater.isNullString(pdm.pathSaveInt))
                        {
                            continue;
                        }


                        string pathSaveInt = pdm.pathSaveDataFile;
                        if (!File.Exists(pathSaveInt))
                            pathSaveInt = pdm.pathSaveInt;
                        string strCellStyles = File.ReadAllText(pathSaveInt);
                        HTKKDanhmuc.dmconfig dmconfig = se.Deserialize<HTKKDanhmuc.dmconfig>(strCellStyles);
                        strCellStyles = File.ReadAllText(pdm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmtree = se.Deserialize<HTKKDanhmuc.danhmuc>(strCellStyles);


                        if (dmtree != null && dmtree.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = dmtree.items;
                            HTKKDanhmuc.CatalogConfigEntry config = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry cf in dmconfig.dmcfs)
                            {

                                if (!HTKKFormater.isNullString(cf.type) && cf.type.Equals(dmtree.type))
                                {
                                    config = cf;
                                    break;
                                }
                            }
                            if (config == null || config.cells == null || config.cells.Count == 0) return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                HTKKDanhmuc.CatalogItem itm = items[i];
                                String[] substrings;

                                if (HTKKFormater.isNullString(config.active))
                                {
                                    if (!HTKKFormater.isNullString(itm.check) && Convert.ToBoolean(itm.check))
                                    {
                                        if (itm.ma.StartsWith("2"))
                                        {
                                            substrings = new String[7];
                                            substrings[0] = itm.id;
                                            substrings[1] = itm.ma;
                                            substrings[2] = itm.ten;
                                            substrings[3] = itm.dvt;
                                            substrings[4] = itm.thuesuat;
                                            substrings[5] = "0";
                                            substrings[6] = "1";

                                            string key1 = substrings[1];
                                            string val1 = substrings[2];

                                            GeneralFunctions.GetParentDanhMuc(ref dicTmp1, ref dicTmp, itm.macha, dmtree.items);

                                            if (!dicTmp1.ContainsKey(key1)) dicTmp1.Add(key1, val1);
                                            if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);
                                        }
                                    }
                                }
                                else
                                {
                                    // Same tilde matching and exact lowercase "true" test as the
                                    // goods loader.
                                    if (config.active.IndexOf("~" + itm.id + "~") != -1)
                                    {
                                        if (itm.ma.StartsWith("2") && "true".Equals(itm.check))
                                        {
                                            substrings = new String[7];
                                            substrings[0] = itm.id;
                                            substrings[1] = itm.ma;
                                            substrings[2] = itm.ten;
                                            substrings[3] = itm.dvt;
                                            substrings[4] = itm.thuesuat;
                                            substrings[5] = "0";
                                            substrings[6] = "1";

                                            string key1 = substrings[1];
                                            string val1 = substrings[2];

                                            GeneralFunctions.GetParentDanhMuc(ref dicTmp1, ref dicTmp, itm.macha, dmtree.items);

                                            if (!dicTmp1.ContainsKey(key1)) dicTmp1.Add(key1, val1);
                                            if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);
                                        }
                                    }
                                }

                            }

                        }





                    }
                    else
                    {
                        string pathSaveInt = pdm.pathSaveDataFileOld;
                        if (!File.Exists(pathSaveInt))
                            pathSaveInt = pdm.pathSaveIntOld;
                        XmlDocument x = new XmlDocument();

                        x.Load(pathSaveInt);
                        var nodes = x.GetElementsByTagName("Cell");

                        foreach (XmlNode item in nodes)
                        {
                            string val = item.Attributes["Value"].Value;
                            String[] substrings = Regex.Split(val, "###");
                            if (substrings.Length > 2)
                            {
                                if (substrings[1].StartsWith("2") && substrings[substrings.Length - 1] == "1")
                                {
                                    string key = substrings[1];
                                    string val1 = substrings[2].Trim();

                                    if (!dicTmp1.ContainsKey(key)) dicTmp1.Add(key, val1);
                                    if (!dicTmp.ContainsKey(val1)) dicTmp.Add(val1, substrings);
                                }
                            }
                        }
                    }




                }
                this.dicDichVuThueDB = dicTmp;
                this.dicDichVuThueDBTmp = dicTmp1;
                return dicTmp1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lay danh muc don vi
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            // Reads every element named Item, taking its lowercase value attribute (XML attribute
            // names are case-sensitive, and the other loaders read Value), and numbers the entries
            // from "1" in document order. No existence check is made: a path that does not exist
            // makes XmlDocument.Load throw, which is logged and returns null. Cached after the
            // first non-empty load.
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument x = new XmlDocument();

                x.Load(pathFile);

                var nodes = x.GetElementsByTagName("Item");

                int i = 0;
                foreach (XmlNode item in nodes)
                {
                    string val = item.Attributes["value"].Value;

                    i++;
                    dicTmp.Add(i.ToString(), val);


                }
                this.dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc xo so dien toan
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDMSoXoDienToan()
        {
            // Loads Catalogue_DM_XoSoDienToan.xml from FOLDER_DM. Each element named Item with at
            // least three "###" fields is stored twice: a copy of the whole array under field 0 in
            // dicDanhMucSoXoDienToan, and trimmed field 1 under field 0 in the returned map.
            // Unlike the other loaders it writes straight into the fields, and Dictionary.Add
            // throws on a repeated field 0, so such a file ends in the catch with null returned
            // and the entries read so far kept.
            try
            {
                if (dicDanhMucSoXoDienToanTmp.Count > 0)
                    return dicDanhMucSoXoDienToanTmp;

                var path = FOLDER_DM + @"\" + "Catalogue_DM_XoSoDienToan.xml";
                XmlDocument x = new XmlDocument();
                x.Load(path);

                var nodes = x.GetElementsByTagName("Item");

                foreach (XmlNode item in nodes)
                {
                    string val = item.Attributes["Value"].Value;
                    String[] substrings = Regex.Split(val, "###");
                    if (substrings.Length > 2)
                    {
                        var key = substrings[0];
                        var val1 = substrings[1].Trim();
                        var substringsNew = new List<string>();

                        for (int i = 0; i < substrings.Count(); i++)
                        {
                            substringsNew.Add(substrings[i]);
                        }
                        dicDanhMucSoXoDienToan.Add(key, substringsNew.ToArray());

                        if (!dicDanhMucSoXoDienToanTmp.ContainsKey(key)) dicDanhMucSoXoDienToanTmp.Add(key, val1);
                    }
                }

                return dicDanhMucSoXoDienToanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Re-derives sheet values after an XML import, in two independent try blocks so a failure
        /// in the first still lets the second run. First, UpdateComboboxesForRow is called on every
        /// data row of every sheet-0 table as if column G had been edited, refilling codes, units
        /// and percentages from the catalogue caches, and sheet 3's number formats are rebuilt and
        /// saved. Second, on sheet 2 the stored X value of each row of Tables[0] is mapped back to
        /// display text in column F.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var _ctl = HTKKFile.ColumnLettersToIndex("G");
                var _nkdIdx = HTKKFile.ColumnLettersToIndex("AY");

                HTKKCMCSheetInfo _sSheetInfo_01 = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView _sView = winFpSpread.Sheets[0];

                for (int t = 0; t < _sSheetInfo_01.Tables.Count; t++)
                {
                    var tbl = _sSheetInfo_01.Tables[t];
                    var tblDataRow = tbl.Location.DataLocationTemplateRowStart;

                    string[] r = new string[tbl.RowsInfo.Cells.Count];

                    for (int j = 0; j < tbl.RowsValues.Count; j++)
                    {
                        // Rows are one-based as UpdateComboboxesForRow expects; rows outside the
                        // table ranges it knows are ignored there.
                        UpdateComboboxesForRow(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tblDataRow + j, HTKKFile.ColumnLettersToIndex("G"));
                    }
                }

                #region: Pl01_4
                ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
                #endregion
            }
            catch (Exception ex)
            {
                #region Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                #endregion
            }

            #region:Pl01_2
            try
            {
                int mjX = HTKKFile.ColumnLettersToIndex("F");
                int oldX = HTKKFile.ColumnLettersToIndex("X");

                HTKKCMCSheetInfo hSheetInfo_02_1 = ToKhaiInfo.SheetInfos[2];
                if (hSheetInfo_02_1 != null)
                {
                    var c = winFpSpread.Sheets[2];
                    var t = hSheetInfo_02_1.Tables[0];
                    var r = t.Location.DataLocationTemplateRowStart;
                    // The mapping comes from the combobox in F of the first data row only, so
                    // every row is resolved against that one list; an X value with no entry blanks
                    // F.
                    var typeDics = GeneralFunctions.GetDMFromCombobox(c, r, mjX);

                    for (int i = 0; i < t.RowsValues.Count; i++)
                    {
                        string oldVl = c.Cells[r + i - 1, oldX - 1].Text.Trim();
                        if (typeDics.ContainsKey(oldVl))
                        {
                            c.Cells[r + i - 1, mjX - 1].Text = typeDics[oldVl];
                        }
                        else
                            c.Cells[r + i - 1, mjX - 1].Text = "";
                    }
                }

            }
            catch (Exception ex)
            {
                #region Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                #endregion
            }
            #endregion
        }
        #region:ClearData
        /// <summary>
        /// Recomputes the sheet-presence flags and the cell locks after data is cleared, using the
        /// model stored by AutoBindData_0 rather than the ToKhaiInfo argument; -1, -1 is passed to
        /// checkLockUnLockCells as row and column. Exceptions are logged and not rethrown.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                winFpSpread.Sheets[0].Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                #region Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                #endregion
            }
        }
        #endregion
        #region:RefreshSheet
        /// <summary>
        /// Performs the same steps as ClearData_1, whatever actionType is.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                winFpSpread.Sheets[0].Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                #region Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                #endregion
            }

        }
        #endregion
        #region BackEndCalculator
        /// <summary>
        /// Recomputes sheet 2 through TinhTongTheoTungTinh and always reports success.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);

            return true;
        }
        #endregion
        #region:BackEndCalculator
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Applies only when TieuMucHachToanVal is "03": the rows of 01_TTDB_II get a combobox in
        /// column G built from the GetDMSoXoDienToan catalogue, and LockUnLockCol with both flags
        /// true is applied to every template column of every row of the other sheet-0 tables. For
        /// any other value nothing changes.
        /// </summary>
        public void NeuChonXoSoDienToan(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            int idxCol = HTKKFile.ColumnLettersToIndex("G");

            var sheetInfo = ToKhaiInfo.SheetInfos[0];
            var tables = sheetInfo.Tables;

            string maTM = PeriodInfo.TieuMucHachToanVal;

            if (maTM == "03")
            {
                // Called so that dicDanhMucSoXoDienToanTmp is filled; the combobox below is built
                // from that field, not from this local.
                var dicDanhMucSoXoDienToan = GetDMSoXoDienToan();

                #region: Combobox bang ke 01_TTDB_II
                var table02_1 = tables.FirstOrDefault(x => x.TableName == "01_TTDB_II");
                var dataRow02_1 = table02_1.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table02_1.RowsValues.Count; i++)
                {
                    // Row and column are one-based, the column being G.
                    GeneralFunctions.InsertCombobox(sView, dataRow02_1 + i, idxCol, dicDanhMucSoXoDienToanTmp, false);
                }
                #endregion

                #region: Unlock other
                foreach (var itable in tables)
                {
                    if (itable.TableName == "01_TTDB_II")
                        continue;

                    var dataRows = itable.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < itable.RowsValues.Count; i++)
                    {
                        foreach (var col in itable.RowsInfo.Cells)
                        {
                            GeneralFunctions.LockUnLockCol(sView, dataRows + i, col.CellTemplate.ColIndex, true, true);
                        }

                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Recomputes sheet 2 through GeneralFunctions.TongCongTheoTungTinh, passing Tables[0] with
        /// columns T and K as the source and Tables[1] with columns T and G as the target on the
        /// same sheet, plus a column map that pairs R with itself. Every table is then reindexed.
        /// Returns at once when the model has no sheet 2, so callers need not check.
        /// </summary>
        public void TinhTongTheoTungTinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var sheetInfo = ToKhaiInfo.SheetInfos[2];
            if (sheetInfo == null)
                return;
            SheetView sView = winFpSpread.Sheets[2];
            var colSoLuong = HTKKFile.ColumnLettersToIndex("K");
            var colMaSanPham = HTKKFile.ColumnLettersToIndex("T");
            var colThueTTDB = HTKKFile.ColumnLettersToIndex("R");
            var colHeSo = HTKKFile.ColumnLettersToIndex("P");
            var colMaHang = HTKKFile.ColumnLettersToIndex("G");

            Dictionary<int, int> dicColSumToColCheck = new Dictionary<int, int>();
            dicColSumToColCheck.Add(colThueTTDB, colThueTTDB);


            GeneralFunctions.TongCongTheoTungTinh(sheetInfo, sView, sheetInfo.Tables[0], colMaSanPham, colSoLuong, sView, sheetInfo.Tables[1], 1, colMaSanPham, colMaHang, dicColSumToColCheck);


            foreach (HTKKCMCTableInfo tbl in sheetInfo.Tables)
                GeneralFunctions.fpSpReindexingTableTemplate(sView, tbl);
        }


        #region: Bang ke
        /// <summary>
        /// Copies the named template from the excel subfolder of HTKKConfig.INTERFACE_TEMPLATES
        /// into the user's temp folder, overwriting any earlier copy, and opens the copy with
        /// Process.Start, which hands a file path to the program associated with its extension. The
        /// template itself is never opened. Any failure, such as a template that cannot be found or
        /// an earlier copy still open and locked, is logged and message 0433 is shown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string temp = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\" + @"excel\" + sFileName, temp, true);
                System.Diagnostics.Process.Start(temp);
            }
            catch (Exception ex)
            {
                #region Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                #endregion
                frmMessage frmMess = new frmMessage("0433", frmMessageButton.OK, "", "Thông báo");
                frmMess.ShowDialog();
            }
        }

        #endregion

        #region: Chage cell type
        /// <summary>
        /// Fills the columns derived from column G for one one-based sheet-0 row; edits in other
        /// columns do nothing. I_1 to I_2 and III_A to III_C rows use the goods catalogue,
        /// 01_TTDB_II rows the service catalogue or, when TieuMucHachToanVal is "03", the
        /// GetDMSoXoDienToan records, and 02_TTDB_I_1 rows the goods catalogue with their own
        /// columns. The caches must already be loaded: an empty goods or service cache makes every
        /// lookup miss and clears G. Exceptions are logged and swallowed.
        /// </summary>
        public void UpdateComboboxesForRow(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];

                var table01_TTDB_I_1 = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I_1);
                var table01_TTDB_I_2 = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I_2);
                var table01_TTDB_II = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
                var table01_TTDB_III_A = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_A);
                var table01_TTDB_III_B = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_B);
                var table01_TTDB_III_C = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_C);
                var table02_TTDB = sheetInfo.Tables.Find(table => table.TableName == nameTable_02_TTDB_I_1);

                // Each table spans one-based rows from its start to start + RowsValues.Count - 1,
                // so a start of 20 with 3 rows covers 20 to 22.
                var dataRows2111 = table01_TTDB_I_1.Location.DataLocationTemplateRowStart;
                var toRow2111 = dataRows2111 + table01_TTDB_I_1.RowsValues.Count - 1;

                var dataRows2112 = table01_TTDB_I_2.Location.DataLocationTemplateRowStart;
                var toRow2112 = dataRows2112 + table01_TTDB_I_2.RowsValues.Count - 1;

                var dataRows211 = table01_TTDB_II.Location.DataLocationTemplateRowStart;
                var toRow211 = dataRows211 + table01_TTDB_II.RowsValues.Count - 1;

                var date06 = table01_TTDB_III_A.Location.DataLocationTemplateRowStart;
                var toRow06 = date06 + table01_TTDB_III_A.RowsValues.Count - 1;

                var date07 = table01_TTDB_III_B.Location.DataLocationTemplateRowStart;
                var toRow07 = date07 + table01_TTDB_III_B.RowsValues.Count - 1;

                var date013 = table01_TTDB_III_C.Location.DataLocationTemplateRowStart;
                var toRow013 = date013 + table01_TTDB_III_C.RowsValues.Count - 1;

                var dataRows02 = table02_TTDB.Location.DataLocationTemplateRowStart;
                var toRow02 = dataRows02 + table02_TTDB.RowsValues.Count - 1;

                #region Bang ke 3.4
                // The outer test spans from the start of 01_TTDB_I_1 to the end of 01_TTDB_III_C;
                // inside it the sub-ranges are tried in order, and a row in none of them changes
                // nothing. A row outside it goes on to the 02_TTDB_I_1 range below.
                if (iRow >= dataRows2111 && iRow <= toRow013)
                {
                    var colHH = HTKKFile.ColumnLettersToIndex("G");

                    if (iCol != colHH)
                        return;

                    var colMaHangHoa = HTKKFile.ColumnLettersToIndex("BG");
                    var colTenLanThuHaiX = HTKKFile.ColumnLettersToIndex("P");
                    var colDonVi = HTKKFile.ColumnLettersToIndex("AD");
                    var colTenThueTTDB = HTKKFile.ColumnLettersToIndex("BL");


                    if (iRow >= dataRows2111 && iRow <= toRow2112)
                    {
                        var value01 = sView.Cells[(int)iRow - 1, colHH - 1].Text.Trim();
                        // BG is blanked before the lookup, so a failed lookup leaves no earlier
                        // code behind.
                        sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Text = "";

                        if (HTKKFormater.isNullString(value01))
                        {
                            sView.Cells[(int)iRow - 1, colMaHangHoa - 1].ResetValue();
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].ResetValue();
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Locked = true;
                            sView.Cells[(int)iRow - 1, colDonVi - 1].Value = 0;
                        }
                        else
                        {
                            // The lookup key is the display text, so the trimmed entry in G must
                            // match a name with its " (x %)" suffix exactly. On a miss G, P and BL
                            // are cleared and AD is set to 0.
                            if (!dicDMThueDB.ContainsKey(value01))
                            {
                                sView.Cells[(int)iRow - 1, colHH - 1].Text = ""; //Reset value
                                sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Text = ""; //Reset value
                                sView.Cells[(int)iRow - 1, colDonVi - 1].Value = 0; //Reset value
                                sView.Cells[(int)iRow - 1, colTenThueTTDB - 1].Value = ""; //Reset value
                                return;
                            }

                            // Record fields: 1 is the code, written to BG; 3 the dvt, written to
                            // P, which is unlocked; 4 the percentage, written to AD as a number.
                            // BL receives GetMaTieuMucByMaHH's result for the code with "TTDB".
                            var cellDMValue = dicDMThueDB[value01];

                            sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Text = cellDMValue[1];

                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Locked = false;
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Value = cellDMValue[3];
                            sView.Cells[(int)iRow - 1, colDonVi - 1].Value = ConvertHelpers.ConvertToDouble(cellDMValue[4]);

                            var maHangHoa = GeneralFunctions.GetMaTieuMucByMaHH(cellDMValue[1], "TTDB");

                            sView.Cells[(int)iRow - 1, colTenThueTTDB - 1].Value = maHangHoa;
                        }
                    }
                    else if (iRow >= dataRows211 && iRow <= toRow211)
                    {
                        var tenDichVu = sView.Cells[(int)iRow - 1, colHH - 1].Text;
                        sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Value = "";

                        if (HTKKFormater.isNullString(tenDichVu))
                        {
                            sView.Cells[(int)iRow - 1, colMaHangHoa - 1].ResetValue();
                            sView.Cells[(int)iRow - 1, colDonVi - 1].Value = 0;

                        }
                        else
                        {
                            // Services are looked up by bare name in dicDichVuThueDB; a miss
                            // clears G and BL and sets AD to 0. A hit writes the code to BG and
                            // field 4 to AD, leaving P untouched.
                            if (PeriodInfo.TieuMucHachToanVal != "03")
                            {
                                if (!dicDichVuThueDB.ContainsKey(tenDichVu))
                                {
                                    sView.Cells[(int)iRow - 1, colHH - 1].Text = ""; //Reset value
                                    sView.Cells[(int)iRow - 1, colDonVi - 1].Value = 0;
                                    sView.Cells[(int)iRow - 1, colTenThueTTDB - 1].Value = ""; //Reset value

                                    return;
                                }
                                var cellDMValue = dicDichVuThueDB[tenDichVu];

                                sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Value = cellDMValue[1];
                                sView.Cells[(int)iRow - 1, colDonVi - 1].Value = ConvertHelpers.ConvertToDouble(cellDMValue[4]);

                                var maHangHoa = GeneralFunctions.GetMaTieuMucByMaHH(cellDMValue[1], "TTDB");

                                sView.Cells[(int)iRow - 1, colTenThueTTDB - 1].Value = maHangHoa;
                            }
                            else
                            {
                                // The GetDMSoXoDienToan records are searched by field 1 against
                                // the untrimmed text in G. When nothing matches, FirstOrDefault
                                // returns a default pair whose Value is null and the short-circuit
                                // stops before Count(). Fields 0, 3 and 2 feed BG, P and AD; a
                                // miss keeps the text in G.
                                var dic = dicDanhMucSoXoDienToan.FirstOrDefault(x => x.Value[1] == tenDichVu);
                                if (dic.Value == null || dic.Value.Count() == 0)
                                {
                                    sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Value = "";
                                    sView.Cells[(int)iRow - 1, colDonVi - 1].Value = 0;
                                    sView.Cells[(int)iRow - 1, colTenThueTTDB - 1].Value = "";

                                    return;
                                }

                                var cellDMValue = dic.Value;
                                sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Value = cellDMValue[0];
                                sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Value = cellDMValue[3];
                                sView.Cells[(int)iRow - 1, colDonVi - 1].Value = ConvertHelpers.ConvertToDouble(cellDMValue[2]);

                                var maHangHoa = GeneralFunctions.GetMaTieuMucByMaHH(cellDMValue[0], "TTDB");

                                sView.Cells[(int)iRow - 1, colTenThueTTDB - 1].Value = maHangHoa;
                            }
                        }
                    }

                    else if (iRow >= date06 && iRow <= toRow013)
                    {
                        // III_A to III_C rows take only the code for BG and field 3 for P from the
                        // goods catalogue; a miss clears G and P.
                        var value01 = sView.Cells[(int)iRow - 1, colHH - 1].Text.Trim();

                        sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Text = "";

                        if (HTKKFormater.isNullString(value01))
                        {
                            sView.Cells[(int)iRow - 1, colMaHangHoa - 1].ResetValue();
                        }
                        else
                        {
                            if (!dicDMThueDB.ContainsKey(value01))
                            {
                                sView.Cells[(int)iRow - 1, colHH - 1].Text = ""; //Reset value
                                sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Value = ""; //Reset value
                                return;
                            }
                            var cellDMValue = dicDMThueDB[value01];

                            sView.Cells[(int)iRow - 1, colMaHangHoa - 1].Text = cellDMValue[1];
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX - 1].Value = cellDMValue[3];
                        }
                    }
                }
                #endregion


                #region: Bang ke 3.8
                else if (iRow >= dataRows02 && iRow <= toRow02)
                {
                    var colHH = HTKKFile.ColumnLettersToIndex("G");
                    if (iCol != colHH)
                        return;
                    var colMaHangHoa01 = HTKKFile.ColumnLettersToIndex("AZ");
                    var colTenLanThuHaiX01 = HTKKFile.ColumnLettersToIndex("P");
                    var colCT06 = HTKKFile.ColumnLettersToIndex("AS");

                    var colTenSanPham = HTKKFile.ColumnLettersToIndex("BJ");

                    var row = table02_TTDB.Location.DataLocationTemplateRowStart;

                    if (iRow >= row)
                    {
                        var value01 = sView.Cells[(int)iRow - 1, colHH - 1].Text.Trim();

                        // An empty G resets AZ and P, locks P again and zeroes AS, so a cleared
                        // choice does not leave an editable dvt behind.
                        if (HTKKFormater.isNullString(value01))
                        {
                            sView.Cells[(int)iRow - 1, colMaHangHoa01 - 1].ResetValue();
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX01 - 1].ResetValue();
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX01 - 1].Locked = true;
                            sView.Cells[(int)iRow - 1, colCT06 - 1].Value = 0;
                        }
                        else
                        {
                            if (!dicDMThueDB.ContainsKey(value01))
                            {
                                sView.Cells[(int)iRow - 1, colHH - 1].Text = ""; //Reset value
                                sView.Cells[(int)iRow - 1, colMaHangHoa01 - 1].Text = ""; //Reset value
                                sView.Cells[(int)iRow - 1, colTenLanThuHaiX01 - 1].Value = ""; //Reset value
                                sView.Cells[(int)iRow - 1, colCT06 - 1].Value = 0; //Reset value
                                sView.Cells[(int)iRow - 1, colTenSanPham - 1].Value = ""; //Reset value
                                return;
                            }
                            var cellDMValue = dicDMThueDB[value01];

                            sView.Cells[(int)iRow - 1, colMaHangHoa01 - 1].Text = cellDMValue[1];
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX01 - 1].Locked = false;
                            sView.Cells[(int)iRow - 1, colTenLanThuHaiX01 - 1].Value = cellDMValue[3];
                            sView.Cells[(int)iRow - 1, colCT06 - 1].Value = ConvertHelpers.ConvertToDouble(cellDMValue[4]);

                            var maHangHoa = GeneralFunctions.GetMaTieuMucByMaHH(cellDMValue[1], "TTDB");

                            sView.Cells[(int)iRow - 1, colTenSanPham - 1].Value = maHangHoa;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Thay doi kieu cell so theo loai tien
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ThayDoiCellType_PL01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var sheetInfo = ToKhaiInfo.SheetInfos[3];
            var sView = winFpSpread.Sheets[3];
            var table = sheetInfo.Tables[0];
            var dataRows = table.Location.DataLocationTemplateRowStart;

            var value = sView.Cells[cellMaDonViTien[1], cellMaDonViTien[0]].Text.Trim();

            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                var amount = Convert.ToDouble(sView.Cells[dataRows + i - 1, colL_PL01_4 - 1].Value);
                // The validation rule comes from the third cell definition of the row template
                // (index 2).
                var colTfn = sheetInfo.Tables[0].RowsInfo.Cells[2].Validate;
                // amount + "" formats the double with the current culture before it is handed to
                // InsertNumberCell.
                GeneralFunctions.InsertNumberCell(sView, dataRows + i, colL_PL01_4, amount + "", colTfn, value == "" || value == maDonViTienVND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                if (value == maDonViTienVND)
                {
                    sView.Cells[dataRows + i - 1, colL_PL01_4 - 1].Value = Convert.ToInt32(sView.Cells[dataRows + i - 1, colL_PL01_4 - 1].Value);
                }
            }

            var pathTong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
            var arrCellTong_3A = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == pathTong);
            var cellTong_3A = Convert.ToDouble(sView.Cells[arrCellTong_3A.CellTemplate.RowIndex - 1, arrCellTong_3A.CellTemplate.ColIndex - 1].Value);
            var colTfnCell_3A = arrCellTong_3A.Validate;
            GeneralFunctions.InsertNumberCell(sView, arrCellTong_3A.CellTemplate.RowIndex, arrCellTong_3A.CellTemplate.ColIndex, cellTong_3A + "", colTfnCell_3A, value == "" || value == maDonViTienVND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

            if (value == maDonViTienVND)
            {
                sView.Cells[arrCellTong_3A.CellTemplate.RowIndex - 1, arrCellTong_3A.CellTemplate.ColIndex - 1].Value = Convert.ToInt32(sView.Cells[arrCellTong_3A.CellTemplate.RowIndex - 1, arrCellTong_3A.CellTemplate.ColIndex - 1].Value);
            }

            var pathChenhLenh = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/doiChieuChenhLech";
            var arrCellChenh_3A = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == pathChenhLenh);
            var cellChenh_3A = Convert.ToDouble(sView.Cells[arrCellChenh_3A.CellTemplate.RowIndex - 1, arrCellChenh_3A.CellTemplate.ColIndex - 1].Value);
            var colTfnCell01_4 = arrCellChenh_3A.Validate;
            GeneralFunctions.InsertNumberCell(sView, arrCellChenh_3A.CellTemplate.RowIndex, arrCellChenh_3A.CellTemplate.ColIndex, cellChenh_3A + "", colTfnCell01_4, value == "" || value == maDonViTienVND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

            if (value == maDonViTienVND)
            {
                sView.Cells[arrCellChenh_3A.CellTemplate.RowIndex - 1, arrCellChenh_3A.CellTemplate.ColIndex - 1].Value = Convert.ToInt32(sView.Cells[arrCellChenh_3A.CellTemplate.RowIndex - 1, arrCellChenh_3A.CellTemplate.ColIndex - 1].Value);
            }
        }

        /// <summary>
        /// Gathers the allowed items from column G of 02_TTDB_I_1 and installs that filtered set as
        /// the combobox of every row of the table; when nothing qualifies the rows keep their
        /// current lists.
        /// </summary>
        public void UpdateDanhMucXang(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var table01 = ToKhaiInfo.SheetInfos[0].Tables.Find(x => x.TableName == nameTable_02_TTDB_I_1);
            var dicCombos = GetDanhMucXang(sView, ToKhaiInfo);
            if (dicCombos.Count > 0)
            {
                int dataRow = table01.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table01.RowsValues.Count; i++)
                {
                    if (dicCombos.Count > 0)
                        GeneralFunctions.InsertCombobox(sView, dataRow + i, col2, dicCombos, false);
                }
            }
        }

        /// <summary>
        /// Merges the combobox items of column G across every row of 02_TTDB_I_1, keeping only the
        /// twelve keys listed below; a key seen on several rows keeps the text from the first row.
        /// Returns an empty map, not null, when no row offers a listed key.
        /// </summary>
        public Dictionary<string, string> GetDanhMucXang(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var table01 = ToKhaiInfo.SheetInfos[0].Tables.Find(x => x.TableName == nameTable_02_TTDB_I_1);
            var dicCombos = new Dictionary<string, string>();
            int dataRow = table01.Location.DataLocationTemplateRowStart;

            for (int i = 0; i < table01.RowsValues.Count; i++)
            {
                var dic1 = GeneralFunctions.GetDMFromCombobox(sView, dataRow + i, col2);
                if (dic1.Count > 0)
                {
                    foreach (var item in dic1)
                    {
                        if (item.Key == "10501" || item.Key == "10502" || item.Key == "10503" || item.Key == "10504" || item.Key == "10505" || item.Key == "10506" ||
                             item.Key == "1050101" || item.Key == "1050201" || item.Key == "1050301" || item.Key == "1050401" || item.Key == "1050501" || item.Key == "1050601")
                        {
                            if (!dicCombos.ContainsKey(item.Key))
                            {
                                dicCombos.Add(item.Key, item.Value);
                            }
                        }
                    }
                }
            }
            return dicCombos;
        }
        #endregion
    }
}
