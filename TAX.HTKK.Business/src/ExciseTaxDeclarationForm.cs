/*
 * Drives a FarPoint spreadsheet form whose sheets 0 to 3 are described by an HTKKCMCToKhaiInfo,
 * with a host calling its AutoBindData_*, CellChange_*, ButtonClick_*, Validate_*,
 * FinishImportXML, ClearData_1 and Refresh_1 methods. Catalog loaders read XML or serialized
 * catalog files into instance dictionaries. ChangeCombobox_0 then uses those dictionaries to turn
 * the label chosen in column G of sheet 0 into a code, a field-3 value, a rate and an AY value in
 * the same row. Edit handlers copy values between columns, recompute sheet 2 totals and rebuild
 * sheet 3 number cells for the currency code entered there. Validators paint bad cells pink or
 * yellow with messages read from the sheets and colour each tab by the worst level found.
 * AutoBindData_0 must run before ClearData_1 or Refresh_1, because only it stores the declaration
 * info they read.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using HTKKDanhmuc;
using HTKKSerializer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds per-instance caches of catalog dictionaries and the last bound declaration info. A
    /// catalog loaded by one call, or the info stored by AutoBindData_0, is seen only by later
    /// calls on the same instance. A new instance starts with empty caches and a null _ToKhaiInfo.
    /// </summary>
    public class ExciseTaxDeclarationForm
    {
        /// <summary>
        /// Maps a display label to the full field array of its catalog row; the label is the
        /// catalog name, with the rate appended in parentheses when one exists. ChangeCombobox_0
        /// looks up the column G text here. The map stays empty, and every lookup misses, until
        /// GetDMThueTieuThuDB or GetDMThueTieuThuDBNew has run.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Companion of dicDMThueDB keyed the other way, from catalog code to display label. Both
        /// loaders return it and treat a non-empty map as a cache hit. Once filled, it is returned
        /// unchanged whatever path is passed later.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Same label-to-fields layout as dicDMThueDB, but for codes starting with "2" and without
        /// a rate in the label. ChangeCombobox_0 reads it for rows of 01_TTDB_II when
        /// TieuMucHachToanVal is not "03".
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code-to-label companion of dicDichVuThueDB and the load-once flag of both
        /// GetDichVuThueTieuThuDB loaders.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by field 0 of each Catalogue_DM_XoSoDienToan.xml item and holding all of its
        /// fields. ChangeCombobox_0 searches it by field 1, the label, rather than by key. It takes
        /// field 0 into AT, field 3 into Q and field 2 into AD.
        /// </summary>
        private Dictionary<string, string[]> dicDanhMucSoXoDienToan = new Dictionary<string, string[]>();
        /// <summary>
        /// Key-to-label view of the same items. It is the list installed in the column G comboboxes
        /// of 01_TTDB_II, and it also serves as the load-once flag of GetDMSoXoDienToan.
        /// </summary>
        private Dictionary<string, string> dicDanhMucSoXoDienToanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Filled by GetDMTTDBDonVi with running numbers "1", "2" and so on as keys, in document
        /// order; a non-empty map counts as already loaded.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();

        /// <summary>
        /// Relative folder, so the catalog path built from it resolves against the process's
        /// current working directory.
        /// </summary>
        private string FOLDER_DM = "..\\InterfaceIni";

        /// <summary>
        /// Matched against TableName of the sheet 0 tables with Find. A table that is not found
        /// yields null, and the row arithmetic that follows then throws.
        /// </summary>
        private string nameTable_01_TTDB_I_1 = "01_TTDB_I_1";
        private string nameTable_01_TTDB_I_2 = "01_TTDB_I_2";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";

        /// <summary>
        /// Parsed once at construction. Throughout this class, index 1 of the returned array is
        /// used as the zero-based row of SheetView.Cells and index 0 as the zero-based column.
        /// Adding one to the row gives the one-based row some helpers take.
        /// </summary>
        private int[] cellNopTruSoChinh = GeneralFunctions.ArrayCellId("AT_13");
        private int[] cellPhuLuc1 = GeneralFunctions.ArrayCellId("AT_15");
        private int[] cellPhuLuc2 = GeneralFunctions.ArrayCellId("AT_16");
        private int[] cellCt11c = GeneralFunctions.ArrayCellId("M_33");
        private int[] cellCt11cMa = GeneralFunctions.ArrayCellId("AT_33");
        private int[] cellCt11b = GeneralFunctions.ArrayCellId("M_35");
        private int[] cellCt11bMa = GeneralFunctions.ArrayCellId("AT_35");
        private int[] cellCt11a = GeneralFunctions.ArrayCellId("M_37");
        private int[] cellCt11aMa = GeneralFunctions.ArrayCellId("AT_37");

        /// <summary>
        /// cellCt09 and cellCt11a rows, each plus one, bound the area passed to the
        /// ThayDoiTinhTheoCQT2Cap and CheckTinhTheoCQTDbhc helpers. cellCt10 holds the text that
        /// Validate_0 checks as a tax code.
        /// </summary>
        private int[] cellCt09 = GeneralFunctions.ArrayCellId("AC_27");
        private int[] cellCt10 = GeneralFunctions.ArrayCellId("S_29");
        /// <summary>
        /// Both refer to sheet 3. The row of cellTenDonViTien is the threshold CellChange_3 uses,
        /// and cellMaDonViTien holds the currency code that ThayDoiCellType_PL01_4 reads to choose
        /// the number format.
        /// </summary>
        private int[] cellTenDonViTien = GeneralFunctions.ArrayCellId("O_27");
        private int[] cellMaDonViTien = GeneralFunctions.ArrayCellId("R_27");

        /// <summary>
        /// Parses cellId_TieuMuc again on each read instead of caching, so changing that string
        /// changes the next result.
        /// </summary>
        private int[] CellId_TieuMuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_TieuMuc);
            }
        }

        private int[] CellId_N47
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_N47);
            }
        }

        /// <summary>
        /// One-based column number of L on sheet 3. Each use subtracts one before indexing Cells,
        /// but passes it unchanged to InsertNumberCell, which receives one-based positions.
        /// </summary>
        private int colL_PL01_4 = HTKKFile.ColumnLettersToIndex("L");

        /// <summary>
        /// The idxCol_* properties return zero-based indexes for SheetView.Cells, computed as the
        /// one-based ColumnLettersToIndex result minus one. They are recomputed on each read, and
        /// the _PL1 variants give the same numbers as the plain letters.
        /// </summary>
        private int idxCol_F
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }

        private int idxCol_G
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        private int idxCol_P
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }
        private int idxCol_S
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }
        private int idxCol_V
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("V") - 1;
            }
        }
        private int idxCol_AA
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AA") - 1;
            }
        }
        private int idxCol_AD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AD") - 1;
            }
        }
        private int idxCol_AG
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AG") - 1;
            }
        }
        private int idxCol_AN
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AN") - 1;
            }
        }
        private int idxCol_C_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        private int idxCol_D_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        private int idxCol_E_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("E") - 1;
            }
        }
        private int idxCol_F_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }
        private int idxCol_G_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        private int idxCol_H_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("H") - 1;
            }
        }

        /// <summary>
        /// Format argument given to InsertNumberCell when the sheet 3 currency code is neither
        /// empty nor VND; "0" is passed in those two cases.
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        private string maDonViTienVND = "VND";
        /// <summary>
        /// Compared with the column AT text of sheet 0 table index 2 in Validate_3, to pick the row
        /// whose column V value is checked against the sheet 3 total.
        /// </summary>
        private string maCaSiNo = "20200";


        private string cellId_TieuMuc = "L_14";
        private string cellId_N47 = "N_47";

        /// <summary>
        /// Set only by AutoBindData_0. ClearData_1 and Refresh_1 read it instead of taking a
        /// parameter, so calling them before any binding raises a NullReferenceException, which
        /// their catch blocks log.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        #region Phần tự động ghi lại data khi mở form
        #region PL 01-1/TTDB

        /// <summary>
        /// Auto bind data PL 01-1/TTDB
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Stored for ClearData_1 and Refresh_1, which receive no declaration info of their
                // own.
                _ToKhaiInfo = ToKhaiInfo;
                SheetView sView = winFpSpread.Sheets[0];

                int[] arrayPeriodMucHachToan = GeneralFunctions.ArrayCellId("M_41");
                int[] arrayPeriodNganhNghe = GeneralFunctions.ArrayCellId("N_41");

                // M_41 and N_41 are filled from the period only while M_41 is blank, so values
                // already loaded from a saved file survive reopening. N_41 follows the same test
                // and is never checked on its own.
                if (string.IsNullOrEmpty(sView.Cells[arrayPeriodMucHachToan[1], arrayPeriodMucHachToan[0]].Text.Trim()))
                {
                    sView.Cells[arrayPeriodMucHachToan[1], arrayPeriodMucHachToan[0]].Text = PeriodInfo.TieuMucHachToanVal;
                    sView.Cells[arrayPeriodNganhNghe[1], arrayPeriodNganhNghe[0]].Text = PeriodInfo.NganhNgheKinhDoanh;
                }

                // Writes 1 when the declaration has sheet info at index 1 (or 2) and 0 when that
                // slot is null. ClearData_1 and Refresh_1 repeat the same two writes.
                sView.Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                sView.Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                //------------------
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The two row arguments are one-based (zero-based row plus one), while cellCt11b
                // and cellCt11bMa are passed as raw id arrays. The header is fetched by tax code
                // for this call.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(headerInfo, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellCt09[1] + 1, cellCt11a[1] + 1, cellCt11b, cellCt11bMa);

                // Runs after the header step and only acts when the period's TieuMucHachToanVal is
                // "03".
                NeuChonXoSoDienToan(sView, ToKhaiInfo, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and then rethrown to the host, unlike AutoBindData_3,
                // which only logs.
                throw ex;
            }
        }

        #endregion

        #region PL 01-3/TTDB
        /// <summary>
        /// Auto bind data PL 01-3/TTDB
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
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

        #endregion

        #region PL 01-4/TTDB
        /// <summary>
        /// Auto bind data PL 01-4/TTDB
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Rebuilds the sheet 3 number cells for the current currency code, then records
                // that sheet's cell types into SheetInfos[3]. Failures are logged but not
                // rethrown, so opening continues.
                ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion

        #region Button Click

        /// <summary>
        /// Sự kiện click vào các button trong grid
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="DicSheet"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // ActiveRowIndex and ActiveColumnIndex are zero-based, unlike the one-based iRow
                // and iCol that the CellChange handlers receive.
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                // Các giá trị chung
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Only a click at zero-based row 2, column 1 opens a workbook; clicks elsewhere do
                // nothing.
                if (iRow == 2 && iCol == 1)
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

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                // Các giá trị chung
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Same pattern as ButtonClick_1, but for zero-based row 5, column 1, and with a
                // different template file.
                if (iRow == 5 && iCol == 1)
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

        #region CELLEDITCHANGE
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

        }
        #endregion

        #region CELL CHANGE
        // PL 01-1/TTDB
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs first, so a changed column G label has already refreshed the row's AT, Q, AD
            // and AY cells before anything below reads them. ChangeCombobox_0 returns at once for
            // other columns.
            ChangeCombobox_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);

            Int32 colG_PL1 = HTKKFile.ColumnLettersToIndex("G");
            Int32 colP_PL1 = HTKKFile.ColumnLettersToIndex("P");
            Int32 colS_PL1 = HTKKFile.ColumnLettersToIndex("S");
            Int32 colV_PL1 = HTKKFile.ColumnLettersToIndex("V");
            Int32 colAA_PL1 = HTKKFile.ColumnLettersToIndex("AA");
            Int32 colLastHide_PL1 = HTKKFile.ColumnLettersToIndex("AW");

            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            SheetView sView = winFpSpread.Sheets[0];

            // Only the last row of 01_TTDB_II bounds the test below, with no lower bound. An edit
            // in G, P, S or V on any row up to that one copies AW into AA, including rows of
            // earlier tables. For example, with the table starting at row 60 with 3 rows, the end
            // is 62, and a P edit at row 40 also copies.
            HTKKCMCTableInfo table_01_TTDB_II = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
            int dataTemplateRowStart_bang1 = table_01_TTDB_II.Location.DataLocationTemplateRowStart;
            int dataTemplateRowEnd_bang1 = dataTemplateRowStart_bang1 + table_01_TTDB_II.RowsValues.Count - 1;
            if (iRow <= dataTemplateRowEnd_bang1 && (iCol == colG_PL1 || iCol == colP_PL1 || iCol == colS_PL1 || iCol == colV_PL1))
                winFpSpread.Sheets[0].Cells[(int)iRow - 1, colAA_PL1 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, colLastHide_PL1 - 1].Value;

            //==============
            TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);

            // Sheet 2 totals have just been recomputed for every sheet 0 change. The column G
            // check below looks only at the edited row.
            int isWarining = 0;
            if (iCol == colG_PL1)
            {
                string message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_122"));

                string value = sView.Cells[(int)iRow - 1, idxCol_G].Text.Trim();
                // Any text beginning with three dashes is treated as invalid and marked with the
                // message read from E_122 of sheet 0; other text has its mark removed.
                if (value.StartsWith("-----") || value.StartsWith("---"))
                {
                    // invalid
                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, idxCol_G, message);
                    isWarining = 2;
                }
                else
                {
                    // valid
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, idxCol_G, false);
                }

                // The tab colour follows this single cell. A valid G entry turns tab 0 white even
                // when Validate_0 had marked other cells pink earlier.
                if (isWarining == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
        }

        // PL 01-2/TTDB
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on sheet 1. iRow and iCol are one-based, hence the minus one on each Cells
                // access.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                int colH_PL2 = HTKKFile.ColumnLettersToIndex("H");
                int colI_PL2 = HTKKFile.ColumnLettersToIndex("I");
                int colJ_PL2 = HTKKFile.ColumnLettersToIndex("J");
                int colK_PL2 = HTKKFile.ColumnLettersToIndex("K");
                int colQ_PL2 = HTKKFile.ColumnLettersToIndex("Q");
                int colL_PL2 = HTKKFile.ColumnLettersToIndex("L");
                int colLastHide_PL2 = HTKKFile.ColumnLettersToIndex("Q");
                // --------------
                int colN_PL2 = HTKKFile.ColumnLettersToIndex("N");
                int colR_PL2 = HTKKFile.ColumnLettersToIndex("R");
                int colO_PL2 = HTKKFile.ColumnLettersToIndex("O");
                int colS_PL2 = HTKKFile.ColumnLettersToIndex("S");
                //--------------------
                int colM_PL2 = HTKKFile.ColumnLettersToIndex("M");
                int colLastHide1_PL2 = HTKKFile.ColumnLettersToIndex("R");
                int colN1_PL2 = HTKKFile.ColumnLettersToIndex("N");
                int colLastHide1_PL2_0 = HTKKFile.ColumnLettersToIndex("S");


                // Start row of the second table of sheet 1; rows above it belong to the first
                // table or to the area before it.
                HTKKCMCTableInfo table_PL2 = ToKhaiInfo.SheetInfos[1].Tables[1];
                int idxRowStart_PL2 = table_PL2.Location.DataLocationTemplateRowStart;

                // DetectIndexOfTable maps the edited row to a table index of sheet 1. The branches
                // below handle index 0 and index 1; other rows are affected only by the first
                // test.
                int index = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);

                if (iRow < idxRowStart_PL2 && (iCol == colI_PL2 || iCol == colH_PL2))
                {
                    sView.Cells[(int)iRow - 1, colL_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colLastHide_PL2 - 1].Value;
                }

                // In table 0, edits in J, K or L copy R into N. The next test, whose column list
                // includes these three, then copies S into O in the same call.
                if ((index == 0)
                    && (iCol == colJ_PL2 || iCol == colK_PL2 || iCol == colL_PL2))
                {
                    sView.Cells[(int)iRow - 1, colN_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colR_PL2 - 1].Value;
                }
                if ((index == 0)
                    && (iCol == colH_PL2 || iCol == colI_PL2 || iCol == colJ_PL2 || iCol == colK_PL2 || iCol == colL_PL2 || iCol == colM_PL2 || iCol == colN_PL2))
                {
                    sView.Cells[(int)iRow - 1, colO_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colS_PL2 - 1].Value;
                }
                if (index == 1
                    && (iCol == colI_PL2 || iCol == colH_PL2))
                {
                    sView.Cells[(int)iRow - 1, colK_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colQ_PL2 - 1].Value;
                }
                if (index == 1
                    && (iCol == colH_PL2 || iCol == colI_PL2 || iCol == colJ_PL2 || iCol == colK_PL2))
                {
                    sView.Cells[(int)iRow - 1, colM_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colR_PL2 - 1].Value;
                }

                if (index == 1
                    && (iCol == colH_PL2 || iCol == colI_PL2 || iCol == colJ_PL2 || iCol == colK_PL2))
                {
                    sView.Cells[(int)iRow - 1, colM_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colR_PL2 - 1].Value;
                }
                if ((index == 1)
                    && (iCol == colH_PL2 || iCol == colI_PL2 || iCol == colJ_PL2 || iCol == colK_PL2 || iCol == colL_PL2 || iCol == colM_PL2))
                {
                    sView.Cells[(int)iRow - 1, colN_PL2 - 1].Value = sView.Cells[(int)iRow - 1, colS_PL2 - 1].Value;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        // PL 01-3/TTDB
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colF_PL3 = HTKKFile.ColumnLettersToIndex("F");
                int colG_PL3 = HTKKFile.ColumnLettersToIndex("G");
                int colJ_PL3 = HTKKFile.ColumnLettersToIndex("J");
                int colK_PL3 = HTKKFile.ColumnLettersToIndex("K");
                int colT_PL3 = HTKKFile.ColumnLettersToIndex("T");

                int colN_PL3 = HTKKFile.ColumnLettersToIndex("N");
                int colV_PL3 = HTKKFile.ColumnLettersToIndex("V");
                int colO_PL3 = HTKKFile.ColumnLettersToIndex("O");
                int colW_PL3 = HTKKFile.ColumnLettersToIndex("W");
                //---------------------
                int colR_PL3 = HTKKFile.ColumnLettersToIndex("R");
                int colP_PL3 = HTKKFile.ColumnLettersToIndex("P");

                int colGgg = HTKKFile.ColumnLettersToIndex("G");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sView = winFpSpread.Sheets[2];

                // A change in column F re-runs the form-wide lock check, with -1 passed as both
                // row and column.
                if (iCol == colF_PL3)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);

                // Totals are recomputed for edits in K or P, and for any edit on one-based row 21
                // whatever its column.
                if ((colK_PL3 == iCol)
                    || (iCol == colP_PL3)
                    || (iRow == 21))
                {
                    TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
                }
                // The second table of sheet 2 is reindexed on every change, even when no totals
                // were recomputed.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sheetInfo.Tables[1]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        // PL 01-4/TTDB
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // cellTenDonViTien[1] is a zero-based row, so adding one makes it comparable with
                // the one-based iRow. Edits at or below that row rebuild the number cells; edits
                // above it only save cell types.
                if (iRow >= cellTenDonViTien[1] + 1)
                    ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);

                // Saved on every change, so SheetInfos[3] holds the cell types just applied.
                // Errors are logged and not rethrown.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Kiem tra du lieu trên tờ khai sử dụng cho function CheckDuLieu khi ghi file
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // result is never changed, so the method returns true whenever it completes;
                // problems appear only as coloured cells and tabs. Exceptions from Validate_0,
                // Validate_1 and Validate_3 reach the caller after logging, while Validate_2 logs
                // and swallows its own.
                bool result = true;
                
                // Each validator reads its starting level from levelWarning by sheet index, 0 to
                // 3, and never writes a level back.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // One-based column G, passed as the comparison column to
                // GetRowIndexInSViewByCompare for the duplicate check.
                int colE_PL1 = HTKKFile.ColumnLettersToIndex("G");

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                SheetView sView_PL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_PL1 = ToKhaiInfo.SheetInfos[1];

                int warningLevel = 0;
                // Starts from the caller's level for sheet 0, or 0 when the key is absent. Later
                // checks can only raise it to 2.
                levelWarning.TryGetValue(0, out warningLevel);

                bool hasCatSai = false;

                string msgMaSoDinhDanh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgMaSoDinhDanh1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_123"));
                string msgMaSoDinhDanh2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_123"));

                string msgCopiedPlusFinds = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string msgUpPercentValue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string msgDownPercentValue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string msgWrongTieuMuc = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string msgWrongCheckMaSoThue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string msgWrongCheckMaSoThue5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                string msgWrongDuplicates = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msgMaPhuong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_122"));
                //=== Kiểm tra CQT
                HTKKCMCTTinChungInfo header = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result from CheckTinhTheoCQTDbhc raises the level to 2; this method marks
                // no cell for it itself.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(header, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellCt09[1] + 1, cellCt11a[1] + 1))
                    warningLevel = 2;

                //=== Kiểm tra mã số thuế đại lý thuế
                string ht_dlt_mst = sView.Cells[cellCt10[1], cellCt10[0]].Text;
                // The tax code in cellCt10 is checked only when filled, and only when the header's
                // province differs from the period's MaTinh.
                if (!string.IsNullOrEmpty(ht_dlt_mst))
                {
                    if (header.maTinhNNT != PeriodInfo.MaTinh)
                    {
                        // Length picks the rule. 13 or 14 characters go to CheckMaSoThue, 5
                        // characters must pass HTKKFormater.IsNumber, and any other length is
                        // rejected outright; each failure paints the cell pink at level 2. For
                        // example, "12345" passes, "1234A" fails the numeric test, and a
                        // 10-character value fails by length.
                        if (ht_dlt_mst.Length == 13 || ht_dlt_mst.Length == 14)
                        {
                            if (!ValidateBase.CheckMaSoThue(ht_dlt_mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], msgMaSoDinhDanh);
                                warningLevel = 2;
                            }
                        }
                        else if (ht_dlt_mst.Length == 5)
                        {
                            if (!HTKKFormater.IsNumber(ht_dlt_mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], msgMaSoDinhDanh1);
                                warningLevel = 2;
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], msgMaSoDinhDanh2);
                            warningLevel = 2;
                        }
                    }
                }

                //=== Kiểm tra việc nhập Mã xã/phường
                foreach (HTKKCMCTableInfo table in sheetInfo.Tables)
                {
                    // DataLocationTemplateRowStart is one-based, so table row i sits at Cells row
                    // start + i - 1. The loop covers every table of sheet 0.
                    int dataTemplateRowStart = table.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // Blank G cells are skipped, so empty rows never count as duplicates or
                        // invalid entries.
                        string value = sView.Cells[dataTemplateRowStart + i - 1, idxCol_G].Text.Trim();
                        if (string.IsNullOrEmpty(value))
                            continue;

                        // More than one matching row means the label repeats in this table. Each
                        // row holding it is painted, not only the later ones.
                        List<int> listDuplicate = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colE_PL1, value);
                        if (listDuplicate.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataTemplateRowStart + i - 1, idxCol_G, msgWrongDuplicates);
                            warningLevel = 2;
                        }

                        string value1 = sView.Cells[dataTemplateRowStart + i - 1, idxCol_G].Text.Trim();
                        // Text starting with dashes is rejected with the E_122 message, the same
                        // rule CellChange_0 applies on edit.
                        if (value1.StartsWith("-----") || value1.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataTemplateRowStart + i - 1, idxCol_G, msgMaPhuong);
                            warningLevel = 2;
                        }
                    }
                }

                // Pink takes precedence over yellow. This method itself only sets 2, so yellow
                // appears only when the caller passed 1 for sheet 0.
                if (warningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                // Sheet 1 is optional: a null SheetInfos[1] returns before any message lookup or
                // tab colouring.
                levelWarning.TryGetValue(1, out warningLevel);

                SheetView sView_PL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_PL1 = ToKhaiInfo.SheetInfos[1];

                if (sheetInfo_PL1 == null)
                    return;

                string msgSaiNgayMotty = HTKKFile.GetMessage("0071");
                string msgMotTyMuon = HTKKFile.GetMessage("0112");
                string msgNgayMotty = HTKKFile.GetMessage(sView_PL1, GeneralFunctions.ArrayCellId("E_21"));
                string msgSaiMaSoThue = HTKKFile.GetMessage(sView_PL1, GeneralFunctions.ArrayCellId("E_24"));
                string msgSaiMaMuon = HTKKFile.GetMessage(sView_PL1, GeneralFunctions.ArrayCellId("E_25"));
                string msgSaiMaSaiDinhDanh = HTKKFile.GetMessage(sView_PL1, GeneralFunctions.ArrayCellId("E_26"));

                HTKKCMCTableInfo table_TL = null;
                foreach (HTKKCMCTableInfo table in sheetInfo_PL1.Tables)
                {
                    if (table != null)
                    {
                        //=== Kiểm tra Ngày một tỷ
                        int dataTemplateRowStart_PL1 = table.Location.DataLocationTemplateRowStart - 1;
                        // Only index 3 of rowValues is filled, with the column E text.
                        // HaveToValidateRow decides from it and the row template whether the row
                        // needs checking, and a row it skips has any earlier mark removed.
                        string[] rowValues = new string[table.RowsInfo.Cells.Count];
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            rowValues[3] = sView_PL1.Cells[dataTemplateRowStart_PL1 + i, idxCol_E_PL1].Text;
                            bool isValidate = GeneralFunctions.HaveToValidateRow(table.RowsInfo, rowValues);
                            if (!isValidate)
                            {
                                HTKKFile.RemoveValidate(sView_PL1, dataTemplateRowStart_PL1 + i, idxCol_E_PL1, false);
                                continue;
                            }

                            if (!string.IsNullOrEmpty(rowValues[3]))
                            {
                                DateTime d;
                                // Dates must match dd/MM/yyyy exactly under the invariant culture,
                                // so a one-digit day or month without its leading zero fails the
                                // parse and is flagged.
                                bool isCorrect = DateTime.TryParseExact(rowValues[3], "dd/MM/yyyy",
                                                                        System.Globalization.CultureInfo.InvariantCulture,
                                                                        System.Globalization.DateTimeStyles.None, out d);
                                if (!isCorrect)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView_PL1, dataTemplateRowStart_PL1 + i, idxCol_E_PL1, msgSaiNgayMotty);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    // Year and month are folded into one month count so dates
                                    // compare across years. With period month 3 of year Y, a date
                                    // in month 4 of year Y gives 12Y+4 > 12Y+3 and is flagged,
                                    // while any day of month 3 passes. A Nam or Thang that cannot
                                    // be converted becomes 0.
                                    int valueChon = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                                    int valueLon = (12 * d.Year + d.Month);
                                    if (valueLon > valueChon)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView_PL1, dataTemplateRowStart_PL1 + i, idxCol_E_PL1, msgMotTyMuon);
                                        warningLevel = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sView_PL1, dataTemplateRowStart_PL1 + i, idxCol_E_PL1, false);
                                }
                            }
                            else
                            {
                                // A blank date is allowed on the first row of each table and
                                // flagged on every later row.
                                if (i > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView_PL1, dataTemplateRowStart_PL1 + i, idxCol_E_PL1, msgNgayMotty);
                                    warningLevel = 2;
                                }
                            }
                        }
                    }
                }

                // The tab is reached through the sheet's own FpSpread and coloured at index 1.
                if (warningLevel == 2)
                    sView_PL1.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (warningLevel == 1)
                    sView_PL1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView_PL1.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                // The level starts from levelWarning entry 2, sheet 2's index.
                levelWarning.TryGetValue(2, out warningLevel);

                SheetView sView_PL3 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo_PL3 = ToKhaiInfo.SheetInfos[2];

                if (sheetInfo_PL3 == null)
                    return;

                // Despite its name, colH_PL3 is column X; its text selects which code rule applies
                // to column J.
                int colH_PL3 = HTKKFile.ColumnLettersToIndex("X");
                int colG_PL3 = HTKKFile.ColumnLettersToIndex("G");
                int colJ_PL3 = HTKKFile.ColumnLettersToIndex("J");
                int colK_PL3 = HTKKFile.ColumnLettersToIndex("K");
                int colT_PL3 = HTKKFile.ColumnLettersToIndex("T");
                //------------
                int colN_PL3 = HTKKFile.ColumnLettersToIndex("N");
                int colV_PL3 = HTKKFile.ColumnLettersToIndex("V");
                int colO_PL3 = HTKKFile.ColumnLettersToIndex("O");
                int colW_PL3 = HTKKFile.ColumnLettersToIndex("W");

                string msgPhanBoTuTinhThanh = HTKKFile.GetMessage(sView_PL3, GeneralFunctions.ArrayCellId("E_84"));
                string msgPhanBoChoCucThue = HTKKFile.GetMessage(sView_PL3, GeneralFunctions.ArrayCellId("E_38"));
                string msgPhanBoTrungNhau = HTKKFile.GetMessage(sView_PL3, GeneralFunctions.ArrayCellId("E_78"));
                string msgPhanBoSaiMa = HTKKFile.GetMessage(sView_PL3, GeneralFunctions.ArrayCellId("E_76"));
                string msgPhanBoNpsSaiMa = HTKKFile.GetMessage(sView_PL3, GeneralFunctions.ArrayCellId("E_79"));
                string msgPhanBoNpsSaiMaRieng = HTKKFile.GetMessage(sView_PL3, GeneralFunctions.ArrayCellId("E_82"));

                // Only Tables[0] of sheet 2 is checked, row by row from its one-based start row.
                int dataRowStart = sheetInfo_PL3.Tables[0].Location.DataLocationTemplateRowStart;
                int valueFilled = 0;
                for (int i = 0; i < sheetInfo_PL3.Tables[0].RowsValues.Count; i++)
                {
                    valueFilled++;
                }

                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                for (int i = 0; i < sheetInfo_PL3.Tables[0].RowsValues.Count; i++)
                {
                    //=== Check valid
                    string valueLoai = sView_PL3.Cells[dataRowStart + i - 1, colH_PL3 - 1].Text.Trim();
                    string valuebMaPhuongXa = sView_PL3.Cells[dataRowStart + i - 1, colJ_PL3 - 1].Text.Trim();

                    // For type "1", a non-empty J must pass CheckMaSoThue, and J must not repeat
                    // within Tables[0]. The repeat test runs even when J is empty.
                    if (valueLoai == "1")
                    {
                        if (!string.IsNullOrEmpty(valuebMaPhuongXa))
                            if (!ValidateBase.CheckMaSoThue(valuebMaPhuongXa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView_PL3, dataRowStart + i - 1, colJ_PL3 - 1, msgPhanBoSaiMa);
                                warningLevel = 2;
                            }

                        // Mã bị trùng lặp
                        List<int> listDuplicate1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView_PL3,
                            sheetInfo_PL3.Tables[0], colJ_PL3, valuebMaPhuongXa);
                        if (listDuplicate1.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView_PL3, dataRowStart + i - 1, colJ_PL3 - 1, msgPhanBoNpsSaiMa);
                            warningLevel = 2;
                        }
                    }

                    // For type "2", a non-empty J must pass CheckMaSoThue5So, with no repeat test.
                    // Other type values skip the J checks entirely.
                    if (valueLoai == "2")
                    {
                        if (!string.IsNullOrEmpty(valuebMaPhuongXa))
                            if (!ValidateBase.CheckMaSoThue5So(valuebMaPhuongXa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView_PL3, dataRowStart + i - 1, colJ_PL3 - 1, msgPhanBoNpsSaiMaRieng);
                                warningLevel = 2;
                            }
                    }

                    // Column T is the value compared, but all marks for it go on column K of the
                    // same row.
                    string value = sView_PL3.Cells[dataRowStart + i - 1, colT_PL3 - 1].Text.Trim();
                    string vluSoSanh = value + "00";
                    // When the period has a MaTinh, a row whose T equals it is flagged. Only when
                    // MaTinh is empty and maCQTQuanLy is set is T plus "00" compared with
                    // maCQTCapCuc, so a T of "ab" is compared as "ab00".
                    if (!string.IsNullOrEmpty(PeriodInfo.MaTinh))
                    {
                        if (value == PeriodInfo.MaTinh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView_PL3, dataRowStart + i - 1, colK_PL3 - 1, msgPhanBoTuTinhThanh);
                            warningLevel = 2;
                        }
                    }
                    else if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                    {
                        if (vluSoSanh == PeriodInfo.maCQTCapCuc)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView_PL3, dataRowStart + i - 1, colK_PL3 - 1, msgPhanBoChoCucThue);
                            warningLevel = 2;
                        }
                    }

                    // A T value found on more than one row of Tables[0] flags each such row in K.
                    List<int> listDuplicate = GeneralFunctions.GetRowIndexInSViewByCompare(sView_PL3,
                        sheetInfo_PL3.Tables[0], colT_PL3, value);
                    if (listDuplicate.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView_PL3, dataRowStart + i - 1, colK_PL3 - 1, msgPhanBoTrungNhau);
                        warningLevel = 2;
                    }
                }
                if (warningLevel == 2)
                    sView_PL3.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (warningLevel == 1)
                    sView_PL3.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView_PL3.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, so isValidDuLieuTK goes on to Validate_3
                // even when this check fails.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                // The level starts from levelWarning entry 3.
                levelWarning.TryGetValue(3, out warningLevel);

                SheetView sView_PL4 = winFpSpread.Sheets[3];

                int colB_PL4 = HTKKFile.ColumnLettersToIndex("B");
                int colF_PL4 = HTKKFile.ColumnLettersToIndex("F");
                int colL_PL4 = HTKKFile.ColumnLettersToIndex("L");
                int colO_PL4 = HTKKFile.ColumnLettersToIndex("O");

                HTKKCMCSheetInfo sheetInfo_PL4 = ToKhaiInfo.SheetInfos[3];
                if (sheetInfo_PL4 == null)
                    return;


                #region Check thoi diem tham gia gd
                // Reads from the last sheet of the control, whatever its index, at zero-based rows
                // 47, 48 and 120 of column E. Row 120 supplies the message used for the total
                // mismatch below.
                string valueThoiDiemThamGia = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string valueThoiDiemXacNhIvoice = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string msgSmallerThanDirect = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[120, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                #endregion End thời điểm tham gia gd

                //==============================================================
                HTKKCMCSheetInfo sheetInfo_00 = ToKhaiInfo.SheetInfos[3];

                // GetValueCustom receives the one-based row and column of J_21. An empty result is
                // flagged with the E_47 message.
                string ngayInvoice = GeneralFunctions.GetValueCustom(sView_PL4, GeneralFunctions.ArrayCellId("J_21")[1] + 1, GeneralFunctions.ArrayCellId("J_21")[0] + 1, "14");

                if (string.IsNullOrEmpty(ngayInvoice))
                {
                    HTKKFile.SetNodeBackGroundPink(sView_PL4, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("j_21")[0], HTKKFile.GetMessage(sView_PL4, GeneralFunctions.ArrayCellId("E_47")));
                    warningLevel = 2;
                }
                else
                {
                    DateTime vDate;
                    HTKKFormater.IsDateTime(ngayInvoice, "dd/MM/yyyy", out vDate);
                    HTKKFormater.IsDateTime(ngayInvoice, "dd/MM/yyyy", out vDate);
                    // DateTime.Now includes the time of day, so a date of today parsed at midnight
                    // is not later and passes; only a date after the current moment gets the E_48
                    // message.
                    if (DateTime.Compare(vDate, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView_PL4, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("J_21")[0], HTKKFile.GetMessage(sView_PL4, GeneralFunctions.ArrayCellId("E_48")));
                        warningLevel = 2;
                    }
                }
                #region Đối chiếu tổng cộng

                // The static cell is located by its XML path. If none matches, FirstOrDefault
                // returns null and the next line throws, which is logged and rethrown.
                string pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";

                var dataGridTongCong = sheetInfo_PL4.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
                // Earlier colouring is cleared first, so a mismatch fixed since the last run no
                // longer shows.
                HTKKFile.RemoveValidateBackGround(sView_PL4, dataGridTongCong.CellTemplate.RowIndex - 1, dataGridTongCong.CellTemplate.ColIndex - 1);
                double tongCong = Convert.ToDouble(sView_PL4.Cells[dataGridTongCong.CellTemplate.RowIndex - 1, dataGridTongCong.CellTemplate.ColIndex - 1].Value);


                var sheetInfoPL01_1 = ToKhaiInfo.SheetInfos[0];

                // Table index 2 of sheet 0 is scanned for the first row whose AT text equals
                // maCaSiNo. That row's column V value is used, or 0 when no row matches.
                HTKKCMCTableInfo table_01_TTDB_IV = sheetInfoPL01_1.Tables[2];
                int dataTemplateRowStart_bangI = table_01_TTDB_IV.Location.DataLocationTemplateRowStart;
                int colDataEnd_bang1 = HTKKFile.ColumnLettersToIndex("V");
                int colMa_bang1 = HTKKFile.ColumnLettersToIndex("AT");
                double valueCaSiNoBang30 = 0f;

                for (int i = 0; i < table_01_TTDB_IV.RowsValues.Count; i++)
                {
                    string value_ma = winFpSpread.Sheets[0].Cells[dataTemplateRowStart_bangI + i - 1, colMa_bang1 - 1].Text;
                    double doanhThu = Convert.ToDouble(winFpSpread.Sheets[0].Cells[dataTemplateRowStart_bangI + i - 1, colDataEnd_bang1 - 1].Value);
                    if (value_ma == maCaSiNo)
                    {
                        valueCaSiNoBang30 = doanhThu;
                        break;
                    }
                }

                // Both sides are rounded to whole numbers by Math.Round, which rounds halves to
                // even, before comparing. A total of 1,100,000 gives 1,000,000 after dividing by
                // 1.1 and matches a column V value of 1,000,000, while 999,000 gets the yellow
                // mark.
                if (Math.Round(valueCaSiNoBang30, 0) != Math.Round(tongCong / 1.1, 0))
                {
                    HTKKFile.SetNodeBackGroundYellow(sView_PL4, dataGridTongCong.CellTemplate.RowIndex - 1, dataGridTongCong.CellTemplate.ColIndex - 1, msgSmallerThanDirect);
                    // A mismatch only warns: it raises the level to 1 and never lowers an existing
                    // 2.
                    if (warningLevel != 2)
                        warningLevel = 1;
                }

                #endregion


                if (warningLevel == 2)
                    sView_PL4.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (warningLevel == 1)
                    sView_PL4.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sView_PL4.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Update Formula
        /// <summary>
        /// Returns the cached code-to-label map when one was built before, ignoring pathFile.
        /// Otherwise a missing file or any error returns null and leaves both caches as they were.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string pathDmTTDB = pathFile;

                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicDMThueDB_tmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueDB_Lbl = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                if (!File.Exists(pathDmTTDB))
                    return null;

                xmlDoc.Load(pathDmTTDB);

                // Each Cell element must carry a Value attribute. One without it throws, and the
                // whole load returns null.
                XmlNodeList xmlItems = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode itemNode in xmlItems)
                {
                    string value = itemNode.Attributes["Value"].Value;
                    // Fields are separated by "###". For example, "a###15###Name###x###10###1"
                    // gives key 15, label "Name (10 %)" and an array of six fields.
                    string[] someString = System.Text.RegularExpressions.Regex.Split(value, "###");

                    if (someString.Length > 2)
                    {
                        // Kept only when field 1 starts with "1" and the last field is exactly
                        // "1". Entries with two fields or fewer are ignored.
                        if (someString[1].StartsWith("1") && someString[someString.Length - 1] == "1")
                        {
                            string key = someString[1];

                            string valueLbl = someString[2].Trim();
                            // Field 4, when present and non-blank, is appended as " (x %)", so the
                            // label differs from the plain name whenever a rate exists.
                            string thueSuat = someString.Length > 4 ? someString[4].Trim() : "";
                            if (!string.IsNullOrEmpty(thueSuat))
                            {
                                valueLbl = valueLbl + " (" + thueSuat + " %)";
                            }

                            // The first entry wins for both a repeated code and a repeated label.
                            // A later entry with the same label but a new code still gets its
                            // code-to-label entry, which resolves to the first entry's fields.
                            if (!dicDMThueDB_Lbl.ContainsKey(key))
                                dicDMThueDB_Lbl.Add(key, valueLbl);

                            if (!dicDMThueDB_tmp.ContainsKey(valueLbl))
                                dicDMThueDB_tmp.Add(valueLbl, someString);
                        }
                    }
                }

                // Both caches are replaced only after the whole file is read, so a failure midway
                // leaves the earlier maps in place.
                dicDMThueDB = dicDMThueDB_tmp;
                dicDMThueDBTmp = dicDMThueDB_Lbl;
                return dicDMThueDB_Lbl;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Load mã ngành nghề bên danh mục mới
        /// </summary>
        /// <param name="pathDms"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {


                // Shares the dicDMThueDBTmp cache with GetDMThueTieuThuDB, so whichever loader
                // fills it first decides what both return later.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                CatalogItem dmitem;
                Dictionary<string, string[]> dicDMThueDB_tmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueDB_Lbl = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                // A null or empty list returns null without touching the caches.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm pd in pathDms)
                {
                    if (pd == null) continue;
                    // Each PathDm entry is read either as a new-format catalog (a serialized
                    // config plus a data file) or as an old XML catalog. Results from all entries
                    // are merged into the same two maps.
                    if (pd.dmNew)
                    {
                        #region Danh muc moi
                        // New-format entries need both pathDataDm and pathSaveInt. The config is
                        // read from pathSaveDataFile when that file exists, else from pathSaveInt.
                        if (HTKKFormater.isNullString(pd.pathDataDm) || HTKKFormater.isNullString(pd.pathSaveInt)) continue;
                        string filePath = pd.pathSaveDataFile;
                        if (!File.Exists(filePath)) filePath = pd.pathSaveInt;
                        string str = File.ReadAllText(filePath);
                        HTKKDanhmuc.dmconfig dmcf = serializer.Deserialize<HTKKDanhmuc.dmconfig>(str);
                        str = File.ReadAllText(pd.pathDataDm);
                        HTKKDanhmuc.danhmuc dm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(str);
                        // Entries with empty items or configs are skipped. If a config exists but
                        // has no entry whose type equals the catalog's, or that entry has no
                        // cells, the method returns null at once, and what earlier entries
                        // gathered never reaches the caches.
                        if (dm != null && dm.items.Count > 0 && dmcf != null && dmcf.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lsItems = dm.items;
                            HTKKDanhmuc.CatalogConfigEntry foundDmcf = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry cf in dmcf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(cf.type) && cf.type.Equals(dm.type))
                                {
                                    foundDmcf = cf;
                                    break;
                                }
                            }
                            if (foundDmcf == null || foundDmcf.cells == null || foundDmcf.cells.Count == 0) return null;
                            for (int index = 0; index < lsItems.Count; index++)
                            {
                                HTKKDanhmuc.CatalogItem item = lsItems[index];
                                dmitem = item;
                                // With no active list on the matched config, an item is taken when
                                // check converts to true and its code starts with "1".
                                // Convert.ToBoolean throws for a string such as "1", which ends
                                // the load with null. With an active list, the id must appear in
                                // it and check must be exactly "true".
                                if (HTKKFormater.isNullString(foundDmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        if (item.ma.StartsWith("1"))
                                        {
                                            // Builds an array in the old XML field order, so
                                            // ChangeCombobox_0 reads the code at 1, Q's value at 3
                                            // and the rate at 4 from either source.
                                            string[] value = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = value[1];
                                            var valueLbl = value[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                valueLbl = valueLbl + " (" + item.thuesuat + " %)";
                                            }
                                            // GetParentDanhMuc is given the parent code, the full
                                            // item list and both maps by ref before the item
                                            // itself is added. Any entries it adds come first and
                                            // win a later key clash.
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMThueDB_Lbl, ref dicDMThueDB_tmp, item.macha, dm.items);
                                            if (!dicDMThueDB_Lbl.ContainsKey(key))
                                                dicDMThueDB_Lbl.Add(key, valueLbl);

                                            if (!dicDMThueDB_tmp.ContainsKey(valueLbl))
                                                dicDMThueDB_tmp.Add(valueLbl, value);
                                        }
                                    }
                                }
                                else
                                {
                                    // The ~ delimiters make the id match exact. With active
                                    // "~12~34~", id 3 is not found as "~3~", while id 34 is.
                                    if (foundDmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        if (item.ma.StartsWith("1") && "true".Equals(item.check))
                                        {
                                            string[] value = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = value[1];
                                            var valueLbl = value[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                valueLbl = valueLbl + " (" + item.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMThueDB_Lbl, ref dicDMThueDB_tmp, item.macha, dm.items);
                                            if (!dicDMThueDB_Lbl.ContainsKey(key))
                                                dicDMThueDB_Lbl.Add(key, valueLbl);

                                            if (!dicDMThueDB_tmp.ContainsKey(valueLbl))
                                                dicDMThueDB_tmp.Add(valueLbl, value);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Danh muc cu
                        // Old-format entries read pathSaveDataFileOld, falling back to
                        // pathSaveIntOld when that file is missing. An unreadable file throws, and
                        // the whole method returns null.
                        string pathDmTTDB = pd.pathSaveDataFileOld;
                        if (!File.Exists(pathDmTTDB)) pathDmTTDB = pd.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(pathDmTTDB);

                        XmlNodeList xmlItems = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode itemNode in xmlItems)
                        {
                            string value = itemNode.Attributes["Value"].Value;
                            string[] someString = System.Text.RegularExpressions.Regex.Split(value, "###");

                            if (someString.Length > 2)
                            {
                                if (someString[1].StartsWith("1") && someString[someString.Length - 1] == "1")
                                {
                                    string key = someString[1];

                                    string valueLbl = someString[2].Trim();
                                    string thueSuat = someString.Length > 4 ? someString[4].Trim() : "";
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        valueLbl = valueLbl + " (" + thueSuat + " %)";
                                    }

                                    if (!dicDMThueDB_Lbl.ContainsKey(key))
                                        dicDMThueDB_Lbl.Add(key, valueLbl);

                                    if (!dicDMThueDB_tmp.ContainsKey(valueLbl))
                                        dicDMThueDB_tmp.Add(valueLbl, someString);
                                }
                            }
                        }
                        #endregion
                    }
                }

                // Caches are set only after every entry has been processed.
                dicDMThueDB = dicDMThueDB_tmp;
                dicDMThueDBTmp = dicDMThueDB_Lbl;
                return dicDMThueDB_Lbl;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string pathDmTTDB = pathFile;

                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;

                Dictionary<string, string[]> dicDichVuThueDB_tmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDichVuThueDB_Lbl = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                if (!File.Exists(pathDmTTDB))
                    return null;

                xmlDoc.Load(pathDmTTDB);

                XmlNodeList xmlItems = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode itemNode in xmlItems)
                {
                    string value = itemNode.Attributes["Value"].Value;
                    string[] someString = System.Text.RegularExpressions.Regex.Split(value, "###");

                    if (someString.Length > 2)
                    {
                        // Same parsing as GetDMThueTieuThuDB but for codes starting with "2", and
                        // the label is the trimmed name with no rate appended.
                        if (someString[1].StartsWith("2") && someString[someString.Length - 1] == "1")
                        {
                            string key = someString[1];

                            string valueLbl = someString[2].Trim();

                            if (!dicDichVuThueDB_Lbl.ContainsKey(key))
                                dicDichVuThueDB_Lbl.Add(key, valueLbl);

                            if (!dicDichVuThueDB_tmp.ContainsKey(valueLbl))
                                dicDichVuThueDB_tmp.Add(valueLbl, someString);
                        }
                    }
                }

                dicDichVuThueDB = dicDichVuThueDB_tmp;
                dicDichVuThueDBTmp = dicDichVuThueDB_Lbl;
                return dicDichVuThueDB_Lbl;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                // Mirrors GetDMThueTieuThuDBNew for codes starting with "2", with the same file
                // choice, filters and early returns. The label is the plain name with no rate
                // suffix, and it fills the dicDichVuThueDB pair.
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;
                CatalogItem dmitem;
                Dictionary<string, string[]> dicDichVuThueDB_tmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDichVuThueDB_Lbl = new Dictionary<string, string>();
                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm pd in pathDms)
                {
                    if (pd == null) continue;
                    if (pd.dmNew)
                    {
                        #region Danh muc moi
                        if (HTKKFormater.isNullString(pd.pathDataDm) || HTKKFormater.isNullString(pd.pathSaveInt)) continue;
                        string filePath = pd.pathSaveDataFile;
                        if (!File.Exists(filePath)) filePath = pd.pathSaveInt;
                        string str = File.ReadAllText(filePath);
                        HTKKDanhmuc.dmconfig dmcf = serializer.Deserialize<HTKKDanhmuc.dmconfig>(str);
                        str = File.ReadAllText(pd.pathDataDm);
                        HTKKDanhmuc.danhmuc dm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(str);
                        if (dm != null && dm.items.Count > 0 && dmcf != null && dmcf.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> lsItems = dm.items;
                            HTKKDanhmuc.CatalogConfigEntry foundDmcf = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry cf in dmcf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(cf.type) && cf.type.Equals(dm.type))
                                {
                                    foundDmcf = cf;
                                    break;
                                }
                            }
                            if (foundDmcf == null || foundDmcf.cells == null || foundDmcf.cells.Count == 0) return null;
                            for (int index = 0; index < lsItems.Count; index++)
                            {
                                HTKKDanhmuc.CatalogItem item = lsItems[index];
                                dmitem = item;
                                if (HTKKFormater.isNullString(foundDmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        if (item.ma.StartsWith("2"))
                                        {
                                            string[] value = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = value[1];

                                            var valueLbl = value[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicDichVuThueDB_Lbl, ref dicDichVuThueDB_tmp, item.macha, dm.items);
                                            if (!dicDichVuThueDB_Lbl.ContainsKey(key))
                                                dicDichVuThueDB_Lbl.Add(key, valueLbl);

                                            if (!dicDichVuThueDB_tmp.ContainsKey(valueLbl))
                                                dicDichVuThueDB_tmp.Add(valueLbl, value);
                                        }
                                    }
                                }
                                else
                                {
                                    if (foundDmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        if (item.ma.StartsWith("2") && "true".Equals(item.check))
                                        {
                                            string[] value = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = value[1];

                                            var valueLbl = value[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicDichVuThueDB_Lbl, ref dicDichVuThueDB_tmp, item.macha, dm.items);
                                            if (!dicDichVuThueDB_Lbl.ContainsKey(key))
                                                dicDichVuThueDB_Lbl.Add(key, valueLbl);

                                            if (!dicDichVuThueDB_tmp.ContainsKey(valueLbl))
                                                dicDichVuThueDB_tmp.Add(valueLbl, value);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Danh muc cu
                        string pathDmTTDB = pd.pathSaveDataFileOld;
                        if (!File.Exists(pathDmTTDB)) pathDmTTDB = pd.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(pathDmTTDB);

                        XmlNodeList xmlItems = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode itemNode in xmlItems)
                        {
                            string value = itemNode.Attributes["Value"].Value;
                            string[] someString = System.Text.RegularExpressions.Regex.Split(value, "###");

                            if (someString.Length > 2)
                            {
                                if (someString[1].StartsWith("2") && someString[someString.Length - 1] == "1")
                                {
                                    string key = someString[1];

                                    string valueLbl = someString[2].Trim();

                                    if (!dicDichVuThueDB_Lbl.ContainsKey(key))
                                        dicDichVuThueDB_Lbl.Add(key, valueLbl);

                                    if (!dicDichVuThueDB_tmp.ContainsKey(valueLbl))
                                        dicDichVuThueDB_tmp.Add(valueLbl, someString);
                                }
                            }
                        }
                        #endregion
                    }

                }

                dicDichVuThueDB = dicDichVuThueDB_tmp;
                dicDichVuThueDBTmp = dicDichVuThueDB_Lbl;
                return dicDichVuThueDB_Lbl;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // Returns the cached map once loaded. There is no File.Exists test, so a missing
                // file throws inside Load and the method returns null.
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);

                // Item elements are read through a lowercase value attribute, unlike the Value
                // attribute the other loaders use.
                XmlNodeList xmlItems = xmlDoc.GetElementsByTagName("Item");
                int count = 0;

                foreach (XmlNode itemNode in xmlItems)
                {
                    string value = itemNode.Attributes["value"].Value;
                    count++;
                    // Keys are running counters, so duplicate values are kept under distinct keys.
                    // An Item without the attribute throws, and dicDMDonVi is left unchanged.
                    dicTmp.Add(count.ToString(), value);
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

        public Dictionary<string, string> GetDMSoXoDienToan()
        {
            try
            {
                // Loads the catalog once, with the label map doubling as the cache flag.
                if (dicDanhMucSoXoDienToanTmp.Count > 0)
                    return dicDanhMucSoXoDienToanTmp;

                string pathDmMsNgheNghiep = FOLDER_DM + "\\Catalogue_DM_XoSoDienToan.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathDmMsNgheNghiep);

                XmlNodeList xmlItems = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode itemNode in xmlItems)
                {
                    string value = itemNode.Attributes["Value"].Value;
                    string[] someString = System.Text.RegularExpressions.Regex.Split(value, "###");

                    if (someString.Length > 2)
                    {
                        // Needs at least three ###-separated fields: the key is field 0, the label
                        // is field 1, and the full array keeps every field.
                        string key = someString[0];

                        string valueLbl = someString[1].Trim();

                        List<string> strTmp = new List<string>();
                        for (int i = 0; i < someString.Count(); i++)
                        {
                            strTmp.Add(someString[i]);
                        }
                        // Items go into the full map one at a time with Add, so a repeated key
                        // throws. The catch returns null, but entries already added stay in both
                        // maps, and the next call returns that partial label map from cache.
                        dicDanhMucSoXoDienToan.Add(key, strTmp.ToArray());
                        if (!dicDanhMucSoXoDienToanTmp.ContainsKey(key))
                            dicDanhMucSoXoDienToanTmp.Add(key, valueLbl);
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

        #region Sau khi import file XML
        /// <summary>
        /// Sau khi import file XML
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                Int32 colG = HTKKFile.ColumnLettersToIndex("G");
                Int32 colLastHidden = HTKKFile.ColumnLettersToIndex("AY");
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // Re-runs ChangeCombobox_0 on column G of every data row in every sheet 0 table,
                // so imported labels refresh AT, Q, AD and AY as if typed. Rows are passed
                // one-based, as the handler expects.
                for (int i_table = 0; i_table < sheetInfo.Tables.Count; i_table++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[i_table];
                    //===
                    int dataRowStart = table.Location.DataLocationTemplateRowStart;
                    string[] rowValues = new string[table.RowsInfo.Cells.Count];
                    for (int rowInd = 0; rowInd < table.RowsValues.Count; rowInd++)
                    {
                        ChangeCombobox_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dataRowStart + rowInd, HTKKFile.ColumnLettersToIndex("G"));
                    }
                }

                // Then rebuilds the sheet 3 number cells and saves cell types. A failure anywhere
                // in this block is logged, and the sheet 2 step below still runs.
                ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            try
            {
                int colF_PL3 = HTKKFile.ColumnLettersToIndex("F");
                int colH_PL3 = HTKKFile.ColumnLettersToIndex("X");
                HTKKCMCSheetInfo sheetInfo_PL3 = ToKhaiInfo.SheetInfos[2];
                // Sheet 2 is optional and skipped when its info is null.
                if (sheetInfo_PL3 != null)
                {
                    SheetView sView_PL3 = winFpSpread.Sheets[2];

                    HTKKCMCTableInfo table_PL3 = sheetInfo_PL3.Tables[0];
                    int dataStartRow_PL3 = table_PL3.Location.DataLocationTemplateRowStart;
                    // GetDMFromCombobox reads the combobox list of column F at the table's first
                    // row. The resulting map turns each row's column X key back into the text
                    // shown in F.
                    Dictionary<string, string> dictKeys = GeneralFunctions.GetDMFromCombobox(sView_PL3, dataStartRow_PL3, colF_PL3);
                    for (int i = 0; i < table_PL3.RowsValues.Count; i++)
                    {
                        string keyi_PL3 = sView_PL3.Cells[dataStartRow_PL3 + i - 1, colH_PL3 - 1].Text.Trim();
                        // A key missing from the map blanks column F, so an imported row with an
                        // unknown key shows no selection.
                        if (dictKeys.ContainsKey(keyi_PL3))
                        {
                            sView_PL3.Cells[dataStartRow_PL3 + i - 1, colF_PL3 - 1].Text = dictKeys[keyi_PL3];
                        }
                        else
                            sView_PL3.Cells[dataStartRow_PL3 + i - 1, colF_PL3 - 1].Text = "";
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        #endregion
        #endregion // End Update Formula

        #region CLEAR DATA
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetMain = winFpSpread.Sheets[0];
                // Re-syncs the two flags and the lock states after clearing, using the declaration
                // stored by AutoBindData_0.
                sheetMain.Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                sheetMain.Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        // Hàm này dùng để gọi lại hàm refresh từ winform
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Same steps as ClearData_1; actionType is not read.
                SheetView sheetMain = winFpSpread.Sheets[0];
                sheetMain.Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                sheetMain.Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region TINH TONG BANG KHI NHAP DU LIEU
        // Các bảng tách rời một sheet
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Recomputes sheet 2 totals and returns true whether or not sheet 2 exists.
            TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
            return true;
        }


        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                    HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {

            // Nothing is recomputed for sheet 3 here, and true is returned unconditionally.
            return true;
        }
        // Kiểm tra xem sheet số 0 có chọn "Xổ số điện toán" ở tiêu mục hạch toán, nếu có thì xép lại cột.

        public void NeuChonXoSoDienToan(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            // One-based column G; InsertCombobox below receives one-based rows and this column.
            Int32 colG_bang_TTDB_II = HTKKFile.ColumnLettersToIndex("G");
            List<HTKKCMCTableInfo> tbls = ToKhaiInfo.SheetInfos[0].Tables;
            string TieuMucHachToan = PeriodInfo.TieuMucHachToanVal;

            // Acts only when TieuMucHachToanVal is "03"; otherwise column G keeps whatever
            // combobox it had.
            if (TieuMucHachToan == "03")
            {
                // Loads the catalog into dicDanhMucSoXoDienToanTmp before it is used as the
                // combobox list. A failed load returns null but leaves the field as it was, which
                // may be an empty or partial list.
                GetDMSoXoDienToan();
                // If sheet 0 has no table named 01_TTDB_II, table is null and the next line
                // throws. Nothing here catches it, so it reaches the caller's handler.
                HTKKCMCTableInfo table = tbls.FirstOrDefault(x => x.TableName == "01_TTDB_II");
                int dataTemplateRowStart = table.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, dataTemplateRowStart + i, colG_bang_TTDB_II, dicDanhMucSoXoDienToanTmp, false);
                }

                // Every other table of sheet 0 gets LockUnLockCol with both flags true, for each
                // template cell column of each of its data rows.
                foreach (HTKKCMCTableInfo table01 in tbls)
                {
                    if (table01.TableName == "01_TTDB_II")
                        continue;

                    int dataTemplateRowStarts_ = table01.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table01.RowsValues.Count; i++)
                    {
                        foreach (HTKKCMCTableCellInfo cell in table01.RowsInfo.Cells)
                        {
                            GeneralFunctions.LockUnLockCol(sView, dataTemplateRowStarts_ + i, cell.CellTemplate.ColIndex, true, true);
                        }
                    }
                }
            }
        }
        #endregion

        #region Tính tổng theo các bảng trên từng tính
        public void TinhTongTheoTungTinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Totals are computed only when sheet 2 exists.
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
            if (sheetInfo == null)
                return;

            SheetView sView_bang01 = winFpSpread.Sheets[2];
            Int32 colK_PL3 = HTKKFile.ColumnLettersToIndex("K");
            Int32 colT_PL3 = HTKKFile.ColumnLettersToIndex("T");
            Int32 colR_PL3 = HTKKFile.ColumnLettersToIndex("R");
            Int32 colP_PL3 = HTKKFile.ColumnLettersToIndex("P");
            Int32 colG_PL3 = HTKKFile.ColumnLettersToIndex("G");

            // A single-entry map from column R to itself, passed to the helper as its column map.
            Dictionary<int, int> dictColCurr = new Dictionary<int, int>();
            dictColCurr.Add(colR_PL3, colR_PL3);

            // TongCongTheoTungTinh receives Tables[0] with columns T and K, and Tables[1] of the
            // same sheet with 1, T and G, plus the column map. Afterwards every table of sheet 2
            // is reindexed.
            GeneralFunctions.TongCongTheoTungTinh(
                sheetInfo, sView_bang01, sheetInfo.Tables[0], colT_PL3, colK_PL3,
                sView_bang01, sheetInfo.Tables[1], 1, colT_PL3, colG_PL3, dictColCurr);

            //Bổ sung reindexing sau khi tính tổng
            foreach (HTKKCMCTableInfo table in sheetInfo.Tables)
                GeneralFunctions.fpSpReindexingTableTemplate(sView_bang01, table);
        }
        #endregion

        #region Show bảng kê
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder, overwriting any earlier copy, so
                // the file opened is the copy and not the template itself.
                string NEW_FILE_PATH = Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES
                    + "\\excel\\" + sFileName, NEW_FILE_PATH, true);
                // Process.Start with a file path opens it in the application associated with its
                // extension.
                System.Diagnostics.Process.Start(NEW_FILE_PATH);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, such as a missing template or no associated application, is logged
                // and reported with message 0433.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        #endregion

        #region Change combobox
        // Các combobox trong PL 1
        public void ChangeCombobox_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                    HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                int colG_PL1 = HTKKFile.ColumnLettersToIndex("G");
                // Only column G edits matter; every other column returns at once.
                if (iCol != colG_PL1) return;

                int colAT_PL1 = HTKKFile.ColumnLettersToIndex("AT");
                int colQ_PL1 = HTKKFile.ColumnLettersToIndex("Q");
                int colAD_PL1 = HTKKFile.ColumnLettersToIndex("AD");
                int colAY_PL1 = HTKKFile.ColumnLettersToIndex("AY");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // All six tables are looked up by name. A missing one throws on the row arithmetic
                // below, and the catch only logs it.
                HTKKCMCTableInfo bang1_TTDB01_111 = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I_1);
                HTKKCMCTableInfo bang2_TTDB01_112 = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I_2);
                HTKKCMCTableInfo bang3_TTDB01_113 = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);

                HTKKCMCTableInfo bangIII_A = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo bangIII_B = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo bangIII_C = sheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_C);

                int dataStartRow_bang1 = bang1_TTDB01_111.Location.DataLocationTemplateRowStart;
                // End row = start + row count - 1, all one-based; a table starting at row 20 with
                // 4 rows ends at 23.
                int dataEndRow_bang1 = dataStartRow_bang1 + bang1_TTDB01_111.RowsValues.Count - 1;

                int dataStartRow_bang2 = bang2_TTDB01_112.Location.DataLocationTemplateRowStart;
                int dataEndRow_bang2 = dataStartRow_bang2 + bang2_TTDB01_112.RowsValues.Count - 1;

                int dataStartRow_bang3 = bang3_TTDB01_113.Location.DataLocationTemplateRowStart;
                int dataEndRow_bang3 = dataStartRow_bang3 + bang3_TTDB01_113.RowsValues.Count - 1;

                int dataStartRow_bangIIIA = bangIII_A.Location.DataLocationTemplateRowStart;
                int dataEndRow_bangIIIA = dataStartRow_bangIIIA + bangIII_A.RowsValues.Count - 1;

                int dataStartRow_bangIIIB = bangIII_B.Location.DataLocationTemplateRowStart;
                int dataEndRow_bangIIIB = dataStartRow_bangIIIB + bangIII_B.RowsValues.Count - 1;

                int dataStartRow_bangIIIC = bangIII_C.Location.DataLocationTemplateRowStart;
                int dataEndRow_bangIIIC = dataStartRow_bangIIIC + bangIII_C.RowsValues.Count - 1;

                // The first range runs from the start of 01_TTDB_I_1 to the end of 01_TTDB_I_2,
                // covering both tables and any rows between them. The first matching range wins.
                if (iRow >= dataStartRow_bang1 && iRow <= dataEndRow_bang2)
                {
                    string valueMa = sView.Cells[(int)iRow - 1, colG_PL1 - 1].Text.Trim();
                    // AT is cleared before the lookup, so a row whose label no longer matches does
                    // not keep its old code.
                    sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Text = "";
                    if (HTKKFormater.isNullString(valueMa))
                    {
                        // With a blank label, AT and Q are reset, Q is locked and AD becomes 0.
                        sView.Cells[(int)iRow - 1, colAT_PL1 - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, colQ_PL1 - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = 0;
                    }
                    else
                    {
                        // The G text is looked up as a label in dicDMThueDB. An unknown label
                        // blanks G, Q and AY and sets AD to 0, leaving Q's lock state as it was.
                        if (!dicDMThueDB.ContainsKey(valueMa))
                        {
                            sView.Cells[(int)iRow - 1, colG_PL1 - 1].Text = "";
                            sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Text = "";
                            sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = 0;
                            sView.Cells[(int)iRow - 1, colAY_PL1 - 1].Value = "";
                            return;

                        }

                        // A known label fills AT with the code (field 1), unlocks Q and gives it
                        // field 3, and sets AD to field 4 as a number. For a label "Name (10 %)"
                        // built from field 4 "10", AD becomes 10.
                        string[] value = dicDMThueDB[valueMa];
                        sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Text = value[1];
                        sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Locked = false;
                        sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Value = value[3];
                        sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = ConvertHelpers.ConvertToDouble(value[4]);

                        // AY receives what GetMaTieuMucByMaHH returns for the code together with
                        // "TTDB".
                        string MaTieuMucByMaHH = GeneralFunctions.GetMaTieuMucByMaHH(value[1], "TTDB");
                        sView.Cells[(int)iRow - 1, colAY_PL1 - 1].Value = MaTieuMucByMaHH;
                    }
                }
                // Bảng II
                else if (iRow >= dataStartRow_bang3 && iRow <= dataEndRow_bang3)
                {
                    string tenDV = sView.Cells[(int)iRow - 1, colG_PL1 - 1].Text;

                    sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Value = "";
                    if (HTKKFormater.isNullString(tenDV))
                    {
                        sView.Cells[(int)iRow - 1, colAT_PL1 - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = 0;
                    }
                    else
                    {
                        // In 01_TTDB_II the catalog depends on the period. Any TieuMucHachToanVal
                        // other than "03" uses dicDichVuThueDB; "03" searches
                        // dicDanhMucSoXoDienToan by label, the same labels NeuChonXoSoDienToan
                        // installs in the combobox.
                        var tieuMuc = PeriodInfo.TieuMucHachToanVal;
                        if (tieuMuc != "03")
                        {
                            #region Thong thuong
                            // An unknown label blanks G and AY and zeros AD; Q is not touched in
                            // this branch.
                            if (!dicDichVuThueDB.ContainsKey(tenDV))
                            {
                                sView.Cells[(int)iRow - 1, colG_PL1 - 1].Text = "";
                                sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = 0;
                                sView.Cells[(int)iRow - 1, colAY_PL1 - 1].Value = "";
                                return;

                            }
                            string[] value = dicDichVuThueDB[tenDV];
                            sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Value = value[1];
                            sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = ConvertHelpers.ConvertToDouble(value[4]);

                            string MaTieuMucByMaHH = GeneralFunctions.GetMaTieuMucByMaHH(value[1], "TTDB");
                            sView.Cells[(int)iRow - 1, colAY_PL1 - 1].Value = MaTieuMucByMaHH;
                            #endregion
                        }
                        else
                        {
                            #region Xxds
                            // Searches the values for one whose field 1 equals the G text. On no
                            // match, FirstOrDefault on a dictionary yields a default pair with a
                            // null Value, which the first test catches. A miss blanks Q and AY and
                            // zeros AD, but leaves G as typed.
                            if (dicDanhMucSoXoDienToan.FirstOrDefault(x => x.Value[1] == tenDV).Value == null
                                || dicDanhMucSoXoDienToan.FirstOrDefault(x => x.Value[1] == tenDV).Value.Count() == 0)
                            {
                                sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Value = "";
                                sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = 0;
                                sView.Cells[(int)iRow - 1, colAY_PL1 - 1].Value = "";
                                return;
                            }


                            // The match supplies field 0 into AT, field 3 into Q and field 2,
                            // converted to a number, into AD.
                            string[] value = dicDanhMucSoXoDienToan.FirstOrDefault(x => x.Value[1] == tenDV).Value;
                            sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Value = value[0];
                            sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Value = value[3];
                            sView.Cells[(int)iRow - 1, colAD_PL1 - 1].Value = ConvertHelpers.ConvertToDouble(value[2]);

                            string MaTieuMucByMaHH = GeneralFunctions.GetMaTieuMucByMaHH(value[0], "TTDB");
                            sView.Cells[(int)iRow - 1, colAY_PL1 - 1].Value = MaTieuMucByMaHH;
                            #endregion
                        }
                    }
                }
                else if (iRow >= dataStartRow_bangIIIA && iRow <= dataEndRow_bangIIIC)
                {
                    // Tables III_A to III_C use dicDMThueDB but fill only AT and Q; AD and AY are
                    // left unchanged here.
                    string valueMa = sView.Cells[(int)iRow - 1, colG_PL1 - 1].Text.Trim();
                    sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Text = "";
                    if (HTKKFormater.isNullString(valueMa))
                    {
                        sView.Cells[(int)iRow - 1, colAT_PL1 - 1].ResetValue();
                    }
                    else
                    {
                        // An unknown label blanks G and Q.
                        if (!dicDMThueDB.ContainsKey(valueMa))
                        {
                            sView.Cells[(int)iRow - 1, colG_PL1 - 1].Text = "";
                            sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Value = "";
                            return;

                        }
                        string[] value = dicDMThueDB[valueMa];
                        sView.Cells[(int)iRow - 1, colAT_PL1 - 1].Text = value[1];
                        sView.Cells[(int)iRow - 1, colQ_PL1 - 1].Value = value[3];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region Tạm quyết toán DND
        /// <summary>
        /// Rebuilds the column L number cells of sheet 3's first table, plus two static cells, in
        /// the decimal format chosen by the currency code in cellMaDonViTien. There is no try/catch
        /// here, so errors go to the caller's handler.
        /// </summary>
        public void ThayDoiCellType_PL01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            //=== thay doi dinh dang cell
            HTKKCMCSheetInfo sheetInfo_PL4 = ToKhaiInfo.SheetInfos[3];
            SheetView sView_PL4 = winFpSpread.Sheets[3];

            //=== Thay dinh dang csht
            HTKKCMCTableInfo table_PL1 = sheetInfo_PL4.Tables[0];
            int dataTemplateRowStart = table_PL1.Location.DataLocationTemplateRowStart;
            // An empty code or VND selects format "0"; any other code selects
            // DEFAULT_LOAI_TIEN_KHAC.
            string value = sView_PL4.Cells[cellMaDonViTien[1], cellMaDonViTien[0]].Text.Trim();

            for (int i = 0; i < table_PL1.RowsValues.Count; i++)
            {
                double doanhThu = Convert.ToDouble(sView_PL4.Cells[dataTemplateRowStart + i - 1, colL_PL01_4 - 1].Value);
                // The validation of the third template cell is reused for every row.
                HTKKCMCValidate validateHH = sheetInfo_PL4.Tables[0].RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(sView_PL4, dataTemplateRowStart + i, colL_PL01_4, doanhThu.ToString(),
                                    validateHH, (value == "" || value == maDonViTienVND) ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                // For VND the value is then converted with Convert.ToInt32, which rounds to the
                // nearest whole number with halves to even: 1234.5 becomes 1234, 1235.5 becomes
                // 1236, and 99.7 becomes 100.
                if (value == maDonViTienVND)
                {
                    sView_PL4.Cells[dataTemplateRowStart + i - 1, colL_PL01_4 - 1].Value = Convert.ToInt32(sView_PL4.Cells[dataTemplateRowStart + i - 1, colL_PL01_4 - 1].Value);
                }
            }

            string pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";

            // The total cell is found by XML path. A missing one makes FirstOrDefault return null,
            // and the method throws.
            var dataGridTongCong = sheetInfo_PL4.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
            double tongCong = Convert.ToDouble(sView_PL4.Cells[dataGridTongCong.CellTemplate.RowIndex - 1, dataGridTongCong.CellTemplate.ColIndex - 1].Value);
            var tongCq2CapValidate = dataGridTongCong.Validate;
            GeneralFunctions.InsertNumberCell(sView_PL4, dataGridTongCong.CellTemplate.RowIndex, dataGridTongCong.CellTemplate.ColIndex, tongCong.ToString(),
                    tongCq2CapValidate, (value == "" || value == maDonViTienVND) ? "0" : DEFAULT_LOAI_TIEN_KHAC);

            if (value == maDonViTienVND)
            {
                sView_PL4.Cells[dataGridTongCong.CellTemplate.RowIndex - 1, dataGridTongCong.CellTemplate.ColIndex - 1].Value = Convert.ToInt32(sView_PL4.Cells[dataGridTongCong.CellTemplate.RowIndex - 1, dataGridTongCong.CellTemplate.ColIndex - 1].Value);
            }

            // The difference cell gets the same lookup, rebuild and VND rounding as the total
            // cell.
            string pathChenhLenh = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/doiChieuChenhLech";
            var dataGridChenhLenh = sheetInfo_PL4.StaticCells.FirstOrDefault(x => x.Path == pathChenhLenh);
            double chenhLenh = Convert.ToDouble(sView_PL4.Cells[dataGridChenhLenh.CellTemplate.RowIndex - 1, dataGridChenhLenh.CellTemplate.ColIndex - 1].Value);
            var validateChenhLenh = dataGridChenhLenh.Validate;
            GeneralFunctions.InsertNumberCell(sView_PL4, dataGridChenhLenh.CellTemplate.RowIndex, dataGridChenhLenh.CellTemplate.ColIndex, chenhLenh.ToString(),
                    validateChenhLenh, (value == "" || value == maDonViTienVND) ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            if (value == maDonViTienVND)
            {
                sView_PL4.Cells[dataGridChenhLenh.CellTemplate.RowIndex - 1, dataGridChenhLenh.CellTemplate.ColIndex - 1].Value = Convert.ToInt32(sView_PL4.Cells[dataGridChenhLenh.CellTemplate.RowIndex - 1, dataGridChenhLenh.CellTemplate.ColIndex - 1].Value);
            }
        }
        #endregion
    }
}
