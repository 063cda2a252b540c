/*
 * Drives the two sheets of a Spread-based tax form: sheet 0 holds the main declaration with
 * checkbox groups and several row tables, and sheet 1 holds an appendix of per-row periods. The
 * host calls AutoBindData_0 first, which stores the form info in _ToKhaiInfo; the table-toggling
 * helpers and Refresh_1 read that field later. The click and cell-change handlers keep checkbox
 * groups mutually exclusive, lock or unlock dependent columns, copy edited rows from one table
 * into the next, and derive the period start and end columns on the appendix. Validate_0 and
 * Validate_1 mark bad cells pink and colour the sheet tabs, and the bind, click, change, validate
 * and export handlers catch exceptions and log them instead of throwing.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using FarPoint.Win;
using System.Drawing;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no per-row state of its own. Beyond the cached _ToKhaiInfo and the two combo cell
    /// types, each handler reads the current checkbox and cell values straight from the SheetView,
    /// so results depend only on what is on screen when it runs.
    /// </summary>
    public class OverpaymentRefundSheet
    {
        #region Private
        /// <summary>
        /// Column indexes from ColumnLettersToIndex are used as 1-based throughout: the code
        /// subtracts 1 before indexing Cells, and passes them unchanged to GeneralFunctions helpers
        /// and into comparisons with event columns.
        /// </summary>
        private int colD = HTKKFile.ColumnLettersToIndex("D");

        //Phu luc
        private int[] cellPhuLuc = GeneralFunctions.ArrayCellId("BJ_15");
        /// <summary>
        /// ArrayCellId results are used as [column, row] and indexed straight into Cells[x[1],
        /// x[0]], so both parts are 0-based. Handler rows arrive 1-based, which is why comparisons
        /// against these cells add 1. D_19, D_21 and D_30 are the three checkboxes that
        /// ButtonClick_0 keeps mutually exclusive.
        /// </summary>
        private int[] cellHoanThue = GeneralFunctions.ArrayCellId("D_19");
        private int[] cellNopThua = GeneralFunctions.ArrayCellId("D_21");
        private int[] cellTraTienNopThua = GeneralFunctions.ArrayCellId("D_30");
        /// <summary>
        /// F_24, F_26 and F_28 are the sub-options under D_21. DefaultLockUnLockNopThua_2_1 locks
        /// them while D_21 is unticked, and LockUnLockHoanNopThua keeps at most one of them ticked
        /// when the user clicks one.
        /// </summary>
        private int[] cellNopThua2_1 = GeneralFunctions.ArrayCellId("F_24");
        private int[] cellNopThua2_2 = GeneralFunctions.ArrayCellId("F_26");
        private int[] cellNopThua2_3 = GeneralFunctions.ArrayCellId("F_28");

        // Phụ Lục Tờ Khai: Header(Xã phường)
        private int[] cellKGTenXa = GeneralFunctions.ArrayCellId("M_10");
        /// <summary>
        /// Filled from PeriodInfo.TenXa and MaXa in AutoBindData_0, with an empty string when a
        /// value is null or empty. ExportXML_0 writes the same two PeriodInfo values into the
        /// header nodes.
        /// </summary>
        private int[] cellKGMaXa = GeneralFunctions.ArrayCellId("BE_10");

        // Phụ Lục Tờ Khai: Header(CQT)
        private int[] cellCQTCuc = GeneralFunctions.ArrayCellId("L_8");
        /// <summary>
        /// The four header cells L_8, BJ_8, L_9 and BJ_9 are written only when both CQT codes in
        /// PeriodInfo are non-empty. Otherwise they keep whatever the sheet already holds.
        /// </summary>
        private int[] cellMaCQTCuc = GeneralFunctions.ArrayCellId("BJ_8");
        private int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("L_9");
        private int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("BJ_9");

        //II. Cơ quan thuế có thẩm quyền hoàn
        private int colCt05_Tb1_TK = HTKKFile.ColumnLettersToIndex("S");
        /// <summary>
        /// S shows a name and BJ holds the matching code. ThayDoiTheoBuTruHoan_BangII_TK writes key
        /// "1001" into BJ and its looked-up text into S for every row while D_19 is ticked.
        /// </summary>
        private int colCt05Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BJ");

        /// <summary>
        /// Y/BK and AB/BM are two name/code pairs that LockUnLockCQT_II_TK fills through
        /// ThayDoiCQTTheoTinhDynamic2. It locks or unlocks Y and AB as a pair.
        /// </summary>
        private int colCt06_1_Tb1_TK = HTKKFile.ColumnLettersToIndex("Y");
        private int colCt06_1_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BK");

        /// <summary>
        /// UpdateFormula_0 passes all four columns of these two pairs to SetAllValueInRowSame_Table
        /// when Y on the first data row is locked.
        /// </summary>
        private int colCt06_2_Tb1_TK = HTKKFile.ColumnLettersToIndex("AB");
        private int colCt06_2_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BM");

        /// <summary>
        /// Editing S, AI or AN in table index 0 triggers the copy into table index 1 in
        /// CellChange_0, where AS is carried along. Validate_0 flags a row whose AN value is below
        /// its AI value.
        /// </summary>
        private int colCt08_Tb1_TK = HTKKFile.ColumnLettersToIndex("AI");
        private int colCt09_Tb1_TK = HTKKFile.ColumnLettersToIndex("AN");
        private int colCt10_Tb1_TK = HTKKFile.ColumnLettersToIndex("AS");

        //III. Cơ quan thuế nhận tiền nộp thừa
        private int colCt07_Tb2_TK = HTKKFile.ColumnLettersToIndex("AB");
        /// <summary>
        /// AB with code column BJ, plus AY, AZ and BA, make up the source map for the copy from
        /// table index 2 into table index 3. Only an edit in AB, AY or AZ starts that copy.
        /// </summary>
        private int colCt07Ma_Tb2_TK = HTKKFile.ColumnLettersToIndex("BJ");

        /// <summary>
        /// Validate_0 reads AY and AZ of table index 2 under its own local names, and flags a row
        /// when AZ exceeds AY.
        /// </summary>
        private int colCt12_Tb2_TK = HTKKFile.ColumnLettersToIndex("AY");
        private int colCt13_Tb2_TK = HTKKFile.ColumnLettersToIndex("AZ");
        private int colCt14_Tb2_TK = HTKKFile.ColumnLettersToIndex("BA");

        //IV. Thông tin chi tiết về người nộp thuế (Nộp thừa)
        private string pathNopThuaBangIII = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinNNT/CTietTTinNNT";

        /// <summary>
        /// These columns belong to the table found by pathNopThuaBangIII. AF/BK and AM/BL are
        /// name/code pairs filled from the header info. AQ/BM and AV/BN are filled from the codes
        /// that sit in BK and BL.
        /// </summary>
        private int colCt07_TbIII_TK = HTKKFile.ColumnLettersToIndex("AB");
        private int colCt08_1_TbIII_TK = HTKKFile.ColumnLettersToIndex("AF");
        private int colCt08_1_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BK");

        private int colCt08_2_TbIII_TK = HTKKFile.ColumnLettersToIndex("AM");
        private int colCt08_2_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BL");

        private int colCt09_1_TbIII_TK = HTKKFile.ColumnLettersToIndex("AQ");
        private int colCt09_1_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BM");

        private int colCt09_2_TbIII_TK = HTKKFile.ColumnLettersToIndex("AV");
        private int colCt09_2_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BN");

        // Tờ khai
        private int[] cellTuKy = GeneralFunctions.ArrayCellId("G_4");
        /// <summary>
        /// N_4 and O_4 hold 1 or 0 depending on whether the trimmed text in G_4 and I_4 passes
        /// GeneralFunctions.IsNumeric. AutoBindData_1 refreshes them, and so does CellChange_1 when
        /// either source cell changes.
        /// </summary>
        private int[] cellTuKyIsNumber = GeneralFunctions.ArrayCellId("N_4");
        private int[] cellDenKy = GeneralFunctions.ArrayCellId("I_4");
        private int[] cellDenKyIsNumber = GeneralFunctions.ArrayCellId("O_4");

        private int colKieuKy = HTKKFile.ColumnLettersToIndex("I");
        private int colKyKK = HTKKFile.ColumnLettersToIndex("J");
        private int colKyKKTemp = HTKKFile.ColumnLettersToIndex("T");
        private int colMaKieuKy = HTKKFile.ColumnLettersToIndex("O");

        /// <summary>
        /// Built here with no items. The init methods below replace each instance with a new one
        /// carrying its item list.
        /// </summary>
        private FarPoint.Win.Spread.CellType.ComboBoxCellType comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        private FarPoint.Win.Spread.CellType.ComboBoxCellType comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();

        /// <summary>
        /// Set only in AutoBindData_0. The table helpers and Refresh_1 dereference it, so they need
        /// AutoBindData_0 to have run first on this instance.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Builds a new combo cell type whose Items and ItemData are the same four strings "Q1" to
        /// "Q4", so the stored value equals the shown text. For example, i = 3 fills quy[2] with
        /// "Q3".
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();

            string[] quy = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                quy[i - 1] = "Q" + i;
            }
            comboQuy.ItemData = quy;
            comboQuy.Items = quy;

        }

        /// <summary>
        /// Builds a new combo cell type listing "1" to "12" without leading zeros, with Items and
        /// ItemData set to the same array.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();

            string[] thang = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                thang[i - 1] = i.ToString();
            }
            comboThang.ItemData = thang;
            comboThang.Items = thang;
        }

        #endregion

        #region Convert neu co import hoac chuyen sang
        /// <summary>
        /// Prepares sheet 0 after a load, import or carry-over. It caches ToKhaiInfo for the later
        /// helpers and sets the appendix flag. It then matches F_24–F_28 locks to D_21, fills the
        /// CQT and ward headers from PeriodInfo, reshapes tables II and III to the D_19 state
        /// without clearing text, and decides whether the managing CQT differs from the one in the
        /// header looked up by MST.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
           HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Must come before the ThayDoiTheoBuTruHoan calls below, because they read
                // _ToKhaiInfo rather than the ToKhaiInfo parameter.
                _ToKhaiInfo = ToKhaiInfo;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // BJ_15 holds 1 when the second sheet (the appendix) exists and 0 when it doesn't.
                // The same rule is reapplied in ClearData_1 and Refresh_1.
                sView.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // Runs before any CQT logic so the F_24–F_28 lock state already reflects the
                // current D_21 value.
                DefaultLockUnLockNopThua_2_1(sView);

                HTKKCMCTTinChungInfo header = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                { 
                    sView.Cells[cellCQTCuc[1], cellCQTCuc[0]].Value = PeriodInfo.tenCQTCapCuc;
                    sView.Cells[cellMaCQTCuc[1], cellMaCQTCuc[0]].Value = PeriodInfo.maCQTCapCuc;
                    sView.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Value = PeriodInfo.tenCQTQuanLy;
                    sView.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Value = PeriodInfo.maCQTQuanLy;
                }
                sView.Cells[cellKGTenXa[1], cellKGTenXa[0]].Value = !string.IsNullOrEmpty(PeriodInfo.TenXa) ? PeriodInfo.TenXa : "";
                sView.Cells[cellKGMaXa[1], cellKGMaXa[0]].Value = !string.IsNullOrEmpty(PeriodInfo.MaXa) ? PeriodInfo.MaXa : "";
                // Thay đổi theo check box hoán or nộp tiền thừa
                ThayDoiTheoBuTruHoan_BangII_TK(sView, false);

                // The CQT counts as changed when the period's managing code differs from the
                // header's, including when exactly one of them is null. BL_9 records the result as
                // 1 or 0.
                bool changeCQT = PeriodInfo.maCQTQuanLy != header.maCQTQuanLy;
                int[] cellBL9 = GeneralFunctions.ArrayCellId("BL_9");
                sView.Cells[cellBL9[1], cellBL9[0]].Value = changeCQT ? 1 : 0;
                // isSet is false here, so only rows whose Y column is empty get CQT values filled
                // in. Names already loaded from a file are kept, while the lock state is still
                // recomputed for every row.
                LockUnLockCQT_II_TK(sView, sInfo, PeriodInfo, changeCQT, TTinChung.mst, false);

                // Also uses deleteText false, so the stored X text of table III survives the
                // reshaping.
                ThayDoiTheoBuTruHoan_BangIII_TK(sView, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Restores appendix row state after loading. It recomputes the numeric flags for G_4 and
        /// I_4, then for each row of table 0 resets J's cell type from the O code while keeping J's
        /// text.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
           HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                string periodFrom = sView.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                sView.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(periodFrom) ? 1 : 0;

                string periodTo = sView.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                sView.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(periodTo) ? 1 : 0;

                int rowStart = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    // rowStart is 1-based, so cell access uses rowStart + i - 1, while
                    // SetCellTypeTheoKieuKy receives the 1-based rowStart + i.
                    string kyKK = sView.Cells[rowStart + i - 1, colKyKK - 1].Text.Trim();
                    string maKieuKy = sView.Cells[rowStart + i - 1, colMaKieuKy - 1].Text.Trim();

                    // J's text is captured before the type change and written back after it, so
                    // the loaded period text does not depend on what the new cell type does to
                    // existing content.
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, rowStart + i, colKyKK);
                    sView.Cells[rowStart + i - 1, colKyKK - 1].Text = kyKK;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region ButtonClick (xóa dòng, thêm dòng , cal phụ lục)

        /// <summary>
        /// Handles clicks on sheet 0. It keeps D_19, D_21 and D_30 exclusive, then recomputes the
        /// F_24–F_28 locks, the sub-option exclusivity, the CQT columns and the table II/III
        /// shapes. Each later step runs only when the clicked row falls in the band it cares about.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The idxRow and idxCol passed in are overwritten with the active cell, converted to
                // 1-based. Only the current selection decides what reacts.
                idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                idxRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // The local names do not match the cells: checkNopThua holds D_19 and
                // checkHoanThue holds D_21. The checks below pair each flag with the cell it was
                // read from.
                bool checkNopThua = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool checkHoanThue = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool checkTraNopThua = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                // D_19, D_21 and D_30 are mutually exclusive. Ticking one clears the other two.
                // Clearing a box leaves the others as they are. idxRow is 1-based, so it is compared
                // with the 0-based cell row + 1.
                if (idxRow == (cellHoanThue[1] + 1) && checkNopThua)
                {
                    sView.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                    sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }
                if (idxRow == (cellNopThua[1] + 1) && checkHoanThue)
                {
                    sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }
                if (idxRow == (cellTraTienNopThua[1] + 1) && checkTraNopThua)
                {
                    sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sView.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                }

                // Runs on every click, even outside the checkbox rows, so the F cells' lock state
                // always follows D_21 after any click.
                DefaultLockUnLockNopThua_2_1(sView);
                // The 1-based band from D_21's row to F_28's row covers D_21 and its three
                // sub-options, so LockUnLockHoanNopThua only runs for clicks on those cells.
                if (idxRow >= (cellNopThua[1] + 1) && idxRow <= (cellNopThua2_3[1] + 1))
                {
                    LockUnLockHoanNopThua(sView, idxRow);
                }

                // Kiểm tra thay đổi CQT quản lý
                if (idxRow >= (cellHoanThue[1] + 1) && idxRow <= (cellTraTienNopThua[1] + 1))
                {
                    // This must come after LockUnLockHoanNopThua, because LockUnLockCQT_II_TK
                    // reads F_26, which that call may just have changed. With isSet true, every
                    // row's CQT columns are overwritten, not only the empty ones.
                    HTKKCMCTTinChungInfo header = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                    bool changeCQT = PeriodInfo.maCQTQuanLy != header.maCQTQuanLy;
                    LockUnLockCQT_II_TK(sView, sInfo, PeriodInfo, changeCQT, TTinChung.mst, true);
                }

                if (idxRow >= (cellHoanThue[1] + 1) && idxRow <= (cellTraTienNopThua[1] + 1))
                {
                    // deleteText is true on a click, so unticking D_19 clears the N column of
                    // table II and the X column of table III along with removing their combo
                    // boxes.
                    ThayDoiTheoBuTruHoan_BangII_TK(sView, true);
                    ThayDoiTheoBuTruHoan_BangIII_TK(sView, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Cell change (phụ lục)

        /// <summary>
        /// Reacts to an edit on sheet 0, with iRow and iCol 1-based. Edits in key columns of table
        /// index 0 or 2 are copied into the next table. The two payment-method checkboxes are kept
        /// exclusive, and a change to either one triggers a sheet-wide lock recheck.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // DetectIndexOfTable maps the edited row to the index of the table containing it.
                // The two copy branches below test index 0 and index 2.
                int numIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);

                // Tự động copy data của bảng 1 qua bảng 2
                if (numIndex == 0 && (iCol == colCt05_Tb1_TK || iCol == colCt08_Tb1_TK || iCol == colCt09_Tb1_TK))
                {
                    // Keys are source columns and values are target columns. For example, S maps
                    // to D, so the name typed in S of table 0 lands in column D of table 1, while
                    // the other four columns keep the same letter.
                    Dictionary<int, int> cellSource = new Dictionary<int, int>();
                    cellSource.Add(colCt05_Tb1_TK, colD);
                    cellSource.Add(colCt05Ma_Tb1_TK, colCt05Ma_Tb1_TK);
                    cellSource.Add(colCt08_Tb1_TK, colCt08_Tb1_TK);
                    cellSource.Add(colCt09_Tb1_TK, colCt09_Tb1_TK);
                    cellSource.Add(colCt10_Tb1_TK, colCt10_Tb1_TK);

                    Dictionary<string, int> levelWarning = new Dictionary<string, int>();
                    // The target table is passed as 1 and the source is Tables[0]. levelWarning is
                    // a fresh dictionary, so any warnings the copy records are not used here.
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, cellSource, true, ref levelWarning, true);
                }

                // Tự động copy data của bảng 3 qua bảng 4
                if (numIndex == 2 && (iCol == colCt07_Tb2_TK || iCol == colCt12_Tb2_TK || iCol == colCt13_Tb2_TK))
                {
                    Dictionary<int, int> cellSource = new Dictionary<int, int>();
                    cellSource.Add(colCt07_Tb2_TK, colD);
                    cellSource.Add(colCt07Ma_Tb2_TK, colCt07Ma_Tb2_TK);
                    cellSource.Add(colCt12_Tb2_TK, colCt12_Tb2_TK);
                    cellSource.Add(colCt13_Tb2_TK, colCt13_Tb2_TK);
                    cellSource.Add(colCt14_Tb2_TK, colCt14_Tb2_TK);

                    Dictionary<string, int> levelWarning = new Dictionary<string, int>();
                    // Same pattern for the second pair: source Tables[2] copies into table 3, with
                    // AB mapping to D and the rest copied column-for-column.
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[2], 3, cellSource, true, ref levelWarning, true);
                }

                // Chỉ cho chọn một trong hai hình thức: chuyển khoản hoặc tiền mặt
                HTKKCMCCellInfo cellInfoChuyenKhoan = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/chuyenKhoan");
                HTKKCMCCellInfo cellInfoTienMat = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/tienMat");
                // CellTemplate row and column are 1-based, which is why 1 is subtracted here while
                // iRow and iCol are compared to them unchanged. If either path is not among
                // StaticCells, FirstOrDefault yields null and the dereference throws, which the
                // catch below logs.
                bool isChuyenKhoan = Convert.ToBoolean((sView.Cells[cellInfoChuyenKhoan.CellTemplate.RowIndex - 1, cellInfoChuyenKhoan.CellTemplate.ColIndex - 1].Value));
                bool isTienMat = Convert.ToBoolean((sView.Cells[cellInfoTienMat.CellTemplate.RowIndex - 1, cellInfoTienMat.CellTemplate.ColIndex - 1].Value));
                // Ticking one method clears the other. Unticking leaves both as they are, so both
                // can be unticked at once.
                if (iRow == cellInfoChuyenKhoan.CellTemplate.RowIndex && iCol == cellInfoChuyenKhoan.CellTemplate.ColIndex && isChuyenKhoan == true)
                    sView.Cells[cellInfoTienMat.CellTemplate.RowIndex - 1, cellInfoTienMat.CellTemplate.ColIndex - 1].Value = false;
                if (iRow == cellInfoTienMat.CellTemplate.RowIndex && iCol == cellInfoTienMat.CellTemplate.ColIndex && isTienMat == true)
                    sView.Cells[cellInfoChuyenKhoan.CellTemplate.RowIndex - 1, cellInfoChuyenKhoan.CellTemplate.ColIndex - 1].Value = false;
                // checkLockUnLockCells gets -1, -1 instead of a specific cell, and it runs
                // whenever either checkbox is edited, ticked or not.
                if (iRow == cellInfoChuyenKhoan.CellTemplate.RowIndex && iCol == cellInfoChuyenKhoan.CellTemplate.ColIndex || iRow == cellInfoTienMat.CellTemplate.RowIndex && iCol == cellInfoTienMat.CellTemplate.ColIndex)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];

                if (iCol == cellTuKy[0] + 1 && iRow == cellTuKy[1] + 1)
                {
                    string periodFrom = sView.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                    sView.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(periodFrom) ? 1 : 0;
                }

                if (iCol == cellDenKy[0] + 1 && iRow == cellDenKy[1] + 1)
                {
                    string periodTo = sView.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                    sView.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(periodTo) ? 1 : 0;
                }

                // The J text is cleared before retyping, so a period entered under the old kind
                // cannot stay behind in the new format.
                if (iCol == colKieuKy)
                {
                    sView.Cells[(int)iRow - 1, colKyKK - 1].Text = "";
                    string maKieuKy = sView.Cells[(int)iRow - 1, colMaKieuKy - 1].Text;
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, (int)iRow, colKyKK);
                }

                if (iCol == colKieuKy || iCol == colKyKK)
                {
                    TaoKyThueNgayThang(sView, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Export XML

        /// <summary>
        /// Writes the ward name and code from PeriodInfo into the header nodes of the export XML,
        /// skipping any node that is absent. It then passes the same node to FillDataMstCu.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                XmlNode tenXaNode = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/tenXa");
                XmlNode maXaNode = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maXa");
                if (tenXaNode != null)
                    tenXaNode.InnerText = PeriodInfo.TenXa;
                if (maXaNode != null)
                    maXaNode.InnerText = PeriodInfo.MaXa;
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }

        #endregion

        #region Check du lieu truoc khi gui

        /// <summary>
        /// The try body has no checks and returns true. The false branch can only come from an
        /// exception.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks tables index 0 and 2 of sheet 0. It clears each checked cell's old marker first,
        /// marks failures pink with a message taken from the last sheet, and finally colours tab 0
        /// by the highest level found.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // The four messages are the E column texts of 0-based rows 17 to 20 of the last
                // sheet. nodeb2 is used for the AI/AN check, nodeb3 for the MST format, nodeb4 for
                // the AY/AZ comparison and nodeb5 for the date.
                string nodeb2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string nodeb3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string nodeb4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string nodeb5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                int colCo = HTKKFile.ColumnLettersToIndex("AI");
                int colNo = HTKKFile.ColumnLettersToIndex("AN");
                // This local colD shadows the field of the same name. Both resolve column D.
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colMST = HTKKFile.ColumnLettersToIndex("AY");
                int colCoTax = HTKKFile.ColumnLettersToIndex("AZ");
                int colVaoNgay = HTKKFile.ColumnLettersToIndex("AW");

                int levelWarningH = 0;
                // Starts from the level already stored under key 0, or 0 if the key is absent.
                // Checks here only raise it to 2, so yellow is reached only through a level of 1
                // passed in by the caller.
                levelWarning.TryGetValue(0, out levelWarningH);

                // Tb 2
                HTKKCMCTableInfo table2 = sInfo.Tables[0];
                int rowStart = table2.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < table2.RowsValues.Count; i++)
                {
                    double colT08 = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + i, colCo - 1].Value);
                    double colT09 = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + i, colNo - 1].Value);

                    // RemoveValidate runs before the test, so a row fixed since the last run loses
                    // its pink marker, and only current failures stay marked.
                    HTKKFile.RemoveValidate(sView, rowStart + i, colNo - 1, false);
                    // Empty or non-numeric cells go through ConvertToDouble, and a row is flagged
                    // when AN is below AI. For example, AI = 500 and AN = 300 marks AN pink.
                    if (colT09 < colT08)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colNo - 1, nodeb2, 0);
                        levelWarningH = 2;
                    }
                }

                // Tb 3
                HTKKCMCTableInfo table3 = sInfo.Tables[2];
                rowStart = table3.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < table3.RowsValues.Count; i++)
                {
                    // Phần CQT thuế nhận tiền nộp thừa và hình thức
                    string colMST3 = sView.Cells[rowStart + i, colD - 1].Text;
                    double colCoTax3 = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + i, colCoTax - 1].Value);
                    double colDebitTax3 = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + i, colMST - 1].Value);
                    string colVaoNgay3 = sView.Cells[rowStart + i, colVaoNgay - 1].Text;

                    // Bỏ Invalid
                    HTKKFile.RemoveValidate(sView, rowStart + i, colD - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colCoTax - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colVaoNgay - 1, false);

                    // An empty D cell is skipped. Only non-empty text, trimmed, is checked with
                    // CheckMaSoThue.
                    if (!string.IsNullOrEmpty(colMST3))
                    {
                        if (!ValidateBase.CheckMaSoThue(colMST3.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colD - 1, nodeb3, 0);
                            levelWarningH = 2;
                        }
                    }

                    // When AZ is greater than AY the marker goes on column D, not on the two
                    // compared cells. For example, AY = 100 and AZ = 150 pinks D with nodeb4.
                    if (colCoTax3 > colDebitTax3)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colD - 1, nodeb4, 0);
                        levelWarningH = 2;
                    }
                    if (!string.IsNullOrEmpty(colVaoNgay3))
                    {
                        DateTime ngay;
                        // A non-empty AW text must parse as dd/MM/yyyy and must not be earlier
                        // than the floor date parsed inline. Text that fails either test gets the
                        // nodeb5 marker.
                        if (!(HTKKFormater.IsDateTime(colVaoNgay3, "dd/MM/yyyy", out ngay) && ngay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colVaoNgay - 1, nodeb5, 0);
                            levelWarningH = 2;
                        }
                    }
                }
                // Pink for level 2, yellow for 1, and white for any other value, including 0 and
                // values above 2 coming from the dictionary.
                if (levelWarningH == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if(levelWarningH==1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same scheme for the appendix: each non-empty column D cell in table 0 must parse as
        /// dd/MM/yyyy, failures get message "0071", and tab 1 is coloured by the resulting level.
        /// The table checks are skipped when the sheet info or its first table is null.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int levelWarningH1 = 0;
                levelWarning.TryGetValue(1, out levelWarningH1);
                int colDate = HTKKFile.ColumnLettersToIndex("D") - 1;
                string nodeb71 = HTKKFile.GetMessage("0071");
                
                if (sInfo != null)
                {
                    HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                    if (tableInfo != null)
                    {
                        int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            string value = sView.Cells[rowStart + i, colDate].Text;
                            HTKKFile.RemoveValidate(sView, rowStart + i, colDate, false);
                            if (!string.IsNullOrEmpty(value))
                            {
                                DateTime ngay;
                                if (!HTKKFormater.IsDateTime(value, "dd/MM/yyyy", out ngay))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colDate, nodeb71, 0);
                                    levelWarningH1 = 2;
                                }
                            }
                        }
                    }
                }
                if (levelWarningH1 == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningH1 == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets the appendix flag in BJ_15 from the ToKhaiInfo passed in, so it reads 0 once the
        /// second sheet info is null.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same update as ClearData_1 but reads the cached _ToKhaiInfo, so it reflects the
        /// form info stored by the last AutoBindData_0 call. actionType is not read.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Function

        // Thay đổi theo check b&#7883; hoãn or nộp ti&#7873;n thừa
        public void ThayDoiTheoBuTruHoan_BangII_TK(SheetView sView, bool deleteText)
        {
            // This text cell type replaces the combo box when D_19 is unticked, so the N cells
            // accept free text again.
            FarPoint.Win.Spread.CellType.TextCellType comboColumn = new FarPoint.Win.Spread.CellType.TextCellType();
            int[] cellD19 = GeneralFunctions.ArrayCellId("D_19");
            int colCt05 = HTKKFile.ColumnLettersToIndex("N");
            // Reshapes table II from D_19 alone. When ticked, N becomes a combo box, S and BJ get
            // the "1001" entry and S is locked. When unticked, N turns back to text, S is unlocked
            // and, if deleteText is set, N is cleared.
            bool checkHoanThue = Convert.ToBoolean(sView.Cells[cellD19[1], cellD19[0]].Value);

            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowStart = tableInfo.Location.DataLocationTemplateRowStart;

            // Insert
            if (checkHoanThue)
            {
                Dictionary<string, string> DicCellType = DicCellTypeChuong();
                string key = "1001";
                // The lookup comes from the combo box in the first data row's S cell. If "1001" is
                // not among its entries, every row's S gets an empty string while BJ still
                // receives "1001".
                Dictionary<string, string> DicCellValue = GeneralFunctions.GetDMFromCombobox(sView, rowStart, colCt05_Tb1_TK);
                string text = (DicCellValue.ContainsKey(key)) ? DicCellValue[key] : "";

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // InsertCombobox gets the two-entry dictionary from DicCellTypeChuong, with
                    // deleteText passed through. The row and column it gets are 1-based, matching
                    // the other GeneralFunctions calls.
                    GeneralFunctions.InsertCombobox(sView, rowStart + i, colCt05, DicCellType, deleteText);
                    sView.Cells[rowStart + i - 1, colCt05_Tb1_TK - 1].Text = text; 
                    sView.Cells[rowStart + i - 1, colCt05Ma_Tb1_TK - 1].Text = key;
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt05_Tb1_TK, true, false);
                }
            }
            else // Delete
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[rowStart + i - 1, colCt05 - 1].CellType = comboColumn;
                    if (deleteText)
                        sView.Cells[rowStart + i - 1, colCt05 - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt05_Tb1_TK, false, false);
                }
            }
        }

        /// <summary>
        /// Returns a new two-entry map each call, with key and value equal ("557" and "757"). Both
        /// table helpers pass it to InsertCombobox.
        /// </summary>
        public Dictionary<string, string> DicCellTypeChuong()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>{
              { "557", "557" }, { "757", "757" }
            };

            return dic;
        }

        /// <summary>
        /// Applies the same D_19 switch to column X of the table found by pathNopThuaBangIII.
        /// Ticking inserts the combo boxes without filling any other column. Unticking restores
        /// text cells, clears X when deleteText is set, and unlocks column S on those rows.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangIII_TK(SheetView sView, bool deleteText)
        {
            FarPoint.Win.Spread.CellType.TextCellType comboColumn = new FarPoint.Win.Spread.CellType.TextCellType();
            int[] cellD19 = GeneralFunctions.ArrayCellId("D_19");
            int colCt05 = HTKKFile.ColumnLettersToIndex("X");
            bool checkHoanThue = Convert.ToBoolean(sView.Cells[cellD19[1], cellD19[0]].Value);

            // If no table has this path, FindIndex returns -1 and the list indexer throws. This
            // method has no catch of its own, so the calling handler's catch logs it.
            int tableIndex = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[tableIndex];
            int rowStart = tableInfo.Location.DataLocationTemplateRowStart;

            // Insert
            if (checkHoanThue)
            {
                Dictionary<string, string> DicCellType = DicCellTypeChuong();

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, rowStart + i, colCt05, DicCellType, deleteText);
                }
            }
            else // Delete
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[rowStart + i - 1, colCt05 - 1].CellType = comboColumn;
                    if (deleteText)
                        sView.Cells[rowStart + i - 1, colCt05 - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt05_Tb1_TK, false, false);
                }
            }
        }

        /// <summary>
        /// Fills the AF/BK and AM/BL name/code pairs of table III from the header info looked up by
        /// MST, then unlocks AF and AM. A negative iRow applies this to every row of the table, and
        /// otherwise only to the given 1-based row.
        /// </summary>
        public void ThayDoiCQTTheoTTinChung_BangIII_TK(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int iRow)
        {
            int tableIndex = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[tableIndex];
            int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
            HTKKCMCTTinChungInfo header = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

            if (iRow < 0)
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, header.tenCQTCapCuc, header.maCQTCapCuc, header.tenCQTQuanLy, header.maCQTQuanLy, rowStart + i, colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK, colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt08_1_TbIII_TK, false, false);
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt08_2_TbIII_TK, false, false);
                }
            }
            else
            {
                GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, header.tenCQTCapCuc, header.maCQTCapCuc, header.tenCQTQuanLy, header.maCQTQuanLy, iRow, colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK, colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_1_TbIII_TK, false, false);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_2_TbIII_TK, false, false);
            }
        }

        /// <summary>
        /// For each target row it reads the trimmed codes from BK and BL and passes them, with
        /// awaySet, to ThayDoiTinhTheoCQTDangBang2 to fill the AQ/BM and AV/BN pairs, then unlocks
        /// AQ and AV. A negative iRow means all rows of the table found by pathNopThuaBangIII.
        /// </summary>
        public void ThayDoiTinhTheoCQT_BangIII_TK(SheetView sView, bool awaySet, int iRow)
        {
            HTKKCMCSheetInfo sInfo = _ToKhaiInfo.SheetInfos[0];
            int tableIndex = sInfo.Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[tableIndex];
            int rowStart = tableInfo.Location.DataLocationTemplateRowStart;

            if (iRow < 0)
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    string MaCQTCapCuc = sView.Cells[rowStart + i - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                    string MaCQTQuanLy = sView.Cells[rowStart + i - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(MaCQTCapCuc, MaCQTQuanLy, sView, colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, rowStart + i, awaySet);
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt09_1_TbIII_TK, false, false);
                    GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt09_2_TbIII_TK, false, false);
                }
            }
            else
            {
                // iRow here is 1-based, hence iRow - 1 when reading cells while the helper calls
                // get iRow itself.
                string MaCQTCapCuc = sView.Cells[iRow - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                string MaCQTQuanLy = sView.Cells[iRow - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();
                GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(MaCQTCapCuc, MaCQTQuanLy, sView, colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, iRow, awaySet);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_1_TbIII_TK, false, false);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_2_TbIII_TK, false, false);
            }
        }

        #endregion

        #region Thủ tục buttonClick - Sự kiện button click các nút lấy danh sách tệp xuất bảng kê

        /// <summary>
        /// Thủ tục buttonClick - Sự kiện button click các nút lấy danh sách tệp xuất bảng kê
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // ActiveRowIndex is 0-based, so the only reacting row is the fifth row of the
                // active sheet. There it passes the named workbook to ShowBangKe, and idxRow and
                // idxCol are ignored.
                int iRowM = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRowM == 4)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_DNXLNT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Validate here after import excel

        /// <summary>
        /// Runs on the active sheet after an Excel import. For each row of table 0 it retypes J
        /// from the O code and fills it with the imported text from T, then regenerates P to S for
        /// every row.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int sheetActiveIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetActiveIndex];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.ActiveSheet;
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    // The value comes from T, not from J itself, so whatever J held before the
                    // retype is replaced by the imported period.
                    string kyKK = sView.Cells[rowStart + i - 1, colKyKKTemp - 1].Text.Trim();
                    string maKieuKy = sView.Cells[rowStart + i - 1, colMaKieuKy - 1].Text.Trim();

                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, rowStart + i, colKyKK);

                    sView.Cells[rowStart + i - 1, colKyKK - 1].Text = kyKK;
                }

                // A separate pass, so every J cell is already retyped and filled before any date
                // columns are derived.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    TaoKyThueNgayThang(sView, rowStart + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Derives four columns from the period in J by its kind code in O: P is the start date and
        /// Q the end date as dd/MM/yyyy, while R and S are the from and to periods. An empty J, a
        /// period that fails the pre-parse check, or a code other than M, D, Y or Q returns without
        /// writing anything.
        /// </summary>
        public void TaoKyThueNgayThang(SheetView sViewPL, int iRow)
        {
            string maKieuKy = sViewPL.Cells[iRow - 1, colMaKieuKy - 1].Text.Trim();
            string kyKYThueXuatKhau = sViewPL.Cells[iRow - 1, colKyKK - 1].Text.Trim();

            DateTime DatetimeQuy;
            if (string.IsNullOrEmpty(kyKYThueXuatKhau))
                return;

            switch (maKieuKy)
            {
                case "M":
                    // Monthly periods are MM/yyyy text. For example, "02/yyyy" gives P =
                    // 01/02/yyyy, Q = the first of March minus one day (28 or 29 by year), and R =
                    // S = "02/yyyy".
                    if (ConvertHelpers.ConvertToDateTime("01/" + kyKYThueXuatKhau, "dd/MM/yyyy") == DateTime.MinValue)
                        return;

                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = DateTime.ParseExact("01/" + kyKYThueXuatKhau, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                    DatetimeQuy = DateTime.ParseExact("01/" + kyKYThueXuatKhau, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    DatetimeQuy = DatetimeQuy.AddMonths(1);
                    DatetimeQuy = DatetimeQuy.AddDays(-1);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DatetimeQuy.ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = kyKYThueXuatKhau;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = kyKYThueXuatKhau;
                    break;
                case "D":
                    // A daily period is a full dd/MM/yyyy date. P and Q both get it as typed, and
                    // R and S get its MM/yyyy form.
                    if (ConvertHelpers.ConvertToDateTime(kyKYThueXuatKhau, "dd/MM/yyyy") == DateTime.MinValue)
                        return;

                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = kyKYThueXuatKhau;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = kyKYThueXuatKhau;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = ConvertHelpers.ConvertToDateTime(kyKYThueXuatKhau, "dd/MM/yyyy").ToString("MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = ConvertHelpers.ConvertToDateTime(kyKYThueXuatKhau, "dd/MM/yyyy").ToString("MM/yyyy");
                    break;
                case "Y":
                    // A yearly period is just yyyy. P becomes 01/01/yyyy, Q is 01/12/yyyy plus one
                    // month minus one day, which is 31/12/yyyy, and R and S become "01/yyyy" and
                    // "12/yyyy".
                    if (ConvertHelpers.ConvertToDateTime("01/01/" + kyKYThueXuatKhau, "dd/MM/yyyy") == DateTime.MinValue)
                        return;

                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = DateTime.ParseExact("01/01/" + kyKYThueXuatKhau, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");

                    DatetimeQuy = DateTime.ParseExact("01/12/" + kyKYThueXuatKhau, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    DatetimeQuy = DatetimeQuy.AddMonths(1);
                    DatetimeQuy = DatetimeQuy.AddDays(-1);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DatetimeQuy.ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "01/" + kyKYThueXuatKhau;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = "12/" + kyKYThueXuatKhau;
                    break;
                case "Q":
                    // A quarterly period is Qn/yyyy. The check builds the quarter's first month as
                    // n * 3 - 2, so "Q2/yyyy" checks 01/04/yyyy. P comes from GetNgayDauQuy, Q is
                    // that date plus three months minus one day, and R = S = the text as entered.
                    if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(kyKYThueXuatKhau.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + kyKYThueXuatKhau.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                        return;

                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(kyKYThueXuatKhau.Split('/')[0].Replace("Q", "")), int.Parse(kyKYThueXuatKhau.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    DatetimeQuy = GeneralFunctions.GetNgayDauQuy(int.Parse(kyKYThueXuatKhau.Split('/')[0].Replace("Q", "")), int.Parse(kyKYThueXuatKhau.Split('/')[1]), 1, 1);
                    DatetimeQuy = DatetimeQuy.AddMonths(3);
                    DatetimeQuy = DatetimeQuy.AddDays(-1);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DatetimeQuy.ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = kyKYThueXuatKhau;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = kyKYThueXuatKhau;
                    break;
            }
        }

        #endregion

        #region CongThuc tinh toan

        /// <summary>
        /// Runs the row-fill helper over table 0 for each of two column groups, but only when that
        /// group's first-row cell is locked. S with BJ is keyed on S, and the Y/BK/AB/BM group is
        /// keyed on Y. It returns true unless an exception is logged.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                List<int> listColSet1 = new List<int>();
                listColSet1.Add(colCt05_Tb1_TK);
                listColSet1.Add(colCt05Ma_Tb1_TK);
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;

                // Set Area = hidden
                bool isHidden = sView.Cells[rowStart - 1, colCt05_Tb1_TK - 1].Locked;
                if (isHidden)
                    GeneralFunctions.SetAllValueInRowSame_Table(sView, tableInfo, listColSet1, isHidden, false);

                List<int> listColSet2 = new List<int>();
                listColSet2.Add(colCt06_1_Tb1_TK);
                listColSet2.Add(colCt06_1_Ma_Tb1_TK);
                listColSet2.Add(colCt06_2_Tb1_TK);
                listColSet2.Add(colCt06_2_Ma_Tb1_TK);
                bool isHidden2 = sView.Cells[rowStart - 1, colCt06_1_Tb1_TK - 1].Locked;
                if (isHidden2)
                    GeneralFunctions.SetAllValueInRowSame_Table(sView, tableInfo, listColSet2, isHidden2, false);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Ties the F_24, F_26 and F_28 locks to D_21. They are unlocked with flags false, false
        /// while D_21 is ticked, and locked with true, true otherwise. The +1 converts the 0-based
        /// cell ids to the 1-based indexes LockUnLockCol takes.
        /// </summary>
        public void DefaultLockUnLockNopThua_2_1(SheetView sView)
        {
            try
            {
                bool checkNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                if (checkNopThua)
                {
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_1[1] + 1, cellNopThua2_1[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_2[1] + 1, cellNopThua2_2[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_3[1] + 1, cellNopThua2_3[0] + 1, false, false);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_1[1] + 1, cellNopThua2_1[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_2[1] + 1, cellNopThua2_2[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_3[1] + 1, cellNopThua2_3[0] + 1, true, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Keeps the D_21 sub-options consistent for a click on row iRow, 1-based. Ticking D_21
        /// defaults to F_24 and clears the other two. Ticking any one F box clears the other two,
        /// while unticking changes nothing.
        /// </summary>
        public void LockUnLockHoanNopThua(SheetView sView, int iRow)
        {
            try
            {
                bool checkNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool checkNopThua_2_1 = Convert.ToBoolean(sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value);
                bool checkNopThua_2_2 = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                bool checkNopThua_2_3 = Convert.ToBoolean(sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value);

                if (iRow == (cellNopThua[1] + 1) && checkNopThua)
                {
                    // F_24 is set true regardless of its previous state, so each fresh tick of
                    // D_21 restarts on the first sub-option.
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = true;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }

                if (iRow == (cellNopThua2_1[1] + 1) && checkNopThua_2_1)
                {
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }

                if (iRow == (cellNopThua2_2[1] + 1) && checkNopThua_2_2)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }

                if (iRow == (cellNopThua2_3[1] + 1) && checkNopThua_2_3)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills and locks the Y/BK and AB/BM CQT columns of table 0. isVangLai picks the source:
        /// PeriodInfo when the managing CQT differs from the header's, and the MST header
        /// otherwise. isSet true overwrites every row, while false fills only rows whose Y text is
        /// empty.
        /// </summary>
        public void LockUnLockCQT_II_TK(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo,
            bool isVangLai, string mst, bool isSet)
        {
            try
            {
                HTKKCMCTTinChungInfo header = GeneralFunctions.GetHeaderInfo(mst, true);

                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = sInfo.Tables[0].Location.DataLocationTemplateRowStart;

                bool checkHoanThue = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool checkTraNopThua = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                bool checkNopThue_2_2 = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);

                // In this branch the columns stay editable only while F_26 is ticked. For example,
                // with F_26 unticked, isLock is true and both Y and AB are locked on every row.
                if (isVangLai)
                {
                    // Vãng lai thì unlock: hoan thue or nop thua Neu co xac dinh van thu no
                    bool isLock = !(checkNopThue_2_2) ? true : false;
                    string tcap = "";
                    // The cap-cuc name is looked up from PeriodInfo's code rather than taken from
                    // PeriodInfo. It stays an empty string when that code is null or empty.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                        tcap = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(PeriodInfo.maCQTCapCuc, false);

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string maTax = sView.Cells[rowStart + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        // The !isSet test repeats what the first operand already implies, so this
                        // reduces to isSet or an empty Y cell.
                        if (isSet || (!isSet && string.IsNullOrEmpty(maTax)))
                        {
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, tcap, PeriodInfo.maCQTCapCuc, PeriodInfo.tenCQTQuanLy, PeriodInfo.maCQTQuanLy, rowStart + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);
                        }
                        GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt06_1_Tb1_TK, isLock, false);
                        GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt06_2_Tb1_TK, isLock, false);
                    }
                }
                else
                {
                    // Tại cục thì unlock: hoan thue or nop thua or noptra
                    bool isLock = (!checkHoanThue && !checkTraNopThua && !checkNopThue_2_2) ? true : false;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string maTax = sView.Cells[rowStart + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        if (isSet || (!isSet && string.IsNullOrEmpty(maTax)))
                        {
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, header.tenCQTCapCuc, header.maCQTCapCuc, header.tenCQTQuanLy, header.maCQTQuanLy, rowStart + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);
                        }
                        GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt06_1_Tb1_TK, isLock, false);
                        GeneralFunctions.LockUnLockCol(sView, rowStart + i, colCt06_2_Tb1_TK, isLock, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only counts an index up to the row count of table 0 and changes no sheet or table state.
        /// </summary>
        public void kyThueUpsert00(HTKKCMCSheetInfo sInfo)
        {
            int i = 0;
            while (i < sInfo.Tables[0].RowsValues.Count)
            {
                i += 1;
            }
        }
        #endregion
    }
}
