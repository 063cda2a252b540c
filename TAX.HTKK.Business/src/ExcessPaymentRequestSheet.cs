/*
 * Drives both sheets of a FarPoint spreadsheet. Sheet 0 holds top-level checkboxes, the
 * sub-options under D_21, a tax office block and several row tables; sheet 1 holds a list of
 * periods. AutoBindData_0 stores the declaration info in _ToKhaiInfo, then sets flags, office
 * cells, cell types and locks from the checkbox states. ButtonClick_0 and CellChange_0 rerun those
 * same helpers when a checkbox or table cell changes, while CellChange_1 and FinishImportExcel
 * rebuild the period cell type and derive date columns on sheet 1. Validate_0 and Validate_1 mark
 * bad cells pink and colour the sheet tabs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using System.Data.SqlClient;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from _ToKhaiInfo and the position fields, the class keeps no data: each handler reads
    /// checkbox and code values straight from the cells, so the sheets carry the state between
    /// calls. GeneralFunctions.ArrayCellId gives [column, row] as zero-based indexes, since every
    /// access is Cells[id[1], id[0]] and row checks compare with id[1] + 1.
    /// HTKKFile.ColumnLettersToIndex gives one-based columns, so each Cells access subtracts 1,
    /// while the GeneralFunctions lock and fill helpers take one-based rows and columns unchanged.
    /// </summary>
    public class ExcessPaymentRequestSheet
    {
        #region KhaiChung
        // khung master
        private int colD = HTKKFile.ColumnLettersToIndex("D");

        #region BM_HSK_1 BM_01
        // PHỤ LỤC
        private int[] cellPhuLuc = GeneralFunctions.ArrayCellId("BJ_15");
        #region BangI
        // BANG I
        private int[] cellHoanThue = GeneralFunctions.ArrayCellId("D_19");
        /// <summary>
        /// The three main refund options (D_19, D_21, D_30) are checkboxes that
        /// ButtonClick_0 keeps mutually exclusive.
        /// </summary>
        private int[] cellNopThua = GeneralFunctions.ArrayCellId("D_21");
        /// <summary>
        /// The one-based row of D_30 is the upper end of the row range in ButtonClick_0 that
        /// reapplies the Bang II office columns and the Bang II and Bang III cell types.
        /// </summary>
        private int[] cellTraTienNopThua = GeneralFunctions.ArrayCellId("D_30");

        // hoan nop thua
        private int[] cellNopThua2_1 = GeneralFunctions.ArrayCellId("F_24");
        /// <summary>
        /// F_24, F_26 and F_28 sit under the D_21 checkbox: DefaultLockUnLockNopThua_2_1 makes them
        /// editable only while D_21 is checked, and LockUnLockHoanNopThua unchecks the other two
        /// when one is ticked. A checked F_26 also unlocks the Bang II office columns in both
        /// branches of LockUnLockCQT_II_TK.
        /// </summary>
        private int[] cellNopThua2_2 = GeneralFunctions.ArrayCellId("F_26");
        /// <summary>
        /// The one-based row of F_28 closes the range in ButtonClick_0 that sends clicks to
        /// LockUnLockHoanNopThua.
        /// </summary>
        private int[] cellNopThua2_3 = GeneralFunctions.ArrayCellId("F_28");
        #endregion
        #region TT
        // TTin
        private int[] cellCQTCuc = GeneralFunctions.ArrayCellId("L_8");
        /// <summary>
        /// AutoBindData_0 writes names into L_8 and L_9 and codes into BJ_8 and BJ_9 from
        /// PeriodInfo, but only when both codes are non-empty; otherwise these cells keep what they
        /// hold.
        /// </summary>
        private int[] cellMaCQTCuc = GeneralFunctions.ArrayCellId("BJ_8");
        private int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("L_9");
        private int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("BJ_9");
        #endregion
        #endregion

        #region BangII
        // BANG II
        private int colCt05_Tb1_TK = HTKKFile.ColumnLettersToIndex("S");
        /// <summary>
        /// These are table 0 columns on sheet 0. S/BJ, Y/BK and AB/BM are name and code pairs: the
        /// helpers write a name into the first column and the matching code into the second, as
        /// ThayDoiTheoBuTruHoan_BangII_TK does with S and BJ.
        /// </summary>
        private int colCt05Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BJ");
        /// <summary>
        /// Y/BK and AB/BM form the office pair that LockUnLockCQT_II_TK fills. When Y is locked,
        /// UpdateFormula_0 copies the first row of these four columns to all rows.
        /// </summary>
        private int colCt06_1_Tb1_TK = HTKKFile.ColumnLettersToIndex("Y");
        private int colCt06_1_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BK");
        private int colCt06_2_Tb1_TK = HTKKFile.ColumnLettersToIndex("AB");
        private int colCt06_2_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BM");
        /// <summary>
        /// Validate_0 flags a table 0 row when AN is less than AI. An edit in S, AI or AN starts
        /// the copy into table 1 in CellChange_0.
        /// </summary>
        private int colCt08_Tb1_TK = HTKKFile.ColumnLettersToIndex("AI");
        private int colCt09_Tb1_TK = HTKKFile.ColumnLettersToIndex("AN");
        private int colCt10_Tb1_TK = HTKKFile.ColumnLettersToIndex("AS");


        /// <summary>
        /// These are table 2 columns on sheet 0. They share letters with table 0 columns (AB with
        /// colCt06_2_Tb1_TK, BJ with colCt05Ma_Tb1_TK), so a test on iCol alone also matches edits
        /// in the other table; CellChange_0 adds a table index or name test to tell them apart.
        /// </summary>
        private int colCt07_Tb2_TK = HTKKFile.ColumnLettersToIndex("AB");
        private int colCt07Ma_Tb2_TK = HTKKFile.ColumnLettersToIndex("BJ");
        /// <summary>
        /// Validate_0 reads AY and AZ again under its own local names and flags a row when AZ is
        /// larger than AY.
        /// </summary>
        private int colCt12_Tb2_TK = HTKKFile.ColumnLettersToIndex("AY");
        private int colCt13_Tb2_TK = HTKKFile.ColumnLettersToIndex("AZ");
        private int colCt14_Tb2_TK = HTKKFile.ColumnLettersToIndex("BA");
        #endregion

        #region BangIII
        // BANG III
        private string pathNopThuaBangIII = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinNNT/CTietTTinNNT";
        /// <summary>
        /// These columns belong to the Bang III table found by pathNopThuaBangIII. AF/BK and AM/BL
        /// are filled from the header info looked up by mst, and AQ/BM and AV/BN are then derived
        /// from the codes in BK and BL.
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
        #endregion
        #endregion

        #region BM_HSK_2 BM_01/BK
        // Khai thêm
        #region Tab 2 
        private int[] cellTuKy = GeneralFunctions.ArrayCellId("G_4");
        /// <summary>
        /// N_4 holds 1 when the trimmed G_4 text is numeric and 0 otherwise; AutoBindData_1 and
        /// CellChange_1 keep it current.
        /// </summary>
        private int[] cellTuKyIsNumber = GeneralFunctions.ArrayCellId("N_4");

        /// <summary>
        /// I_4 and O_4 follow the same rule as G_4 and N_4.
        /// </summary>
        private int[] cellDenKy = GeneralFunctions.ArrayCellId("I_4");
        private int[] cellDenKyIsNumber = GeneralFunctions.ArrayCellId("O_4");
        private int colKieuKy = HTKKFile.ColumnLettersToIndex("H");
        private int colKyKK = HTKKFile.ColumnLettersToIndex("I");
        /// <summary>
        /// FinishImportExcel takes the period text from column T and writes it into I.
        /// </summary>
        private int colKyKKTemp = HTKKFile.ColumnLettersToIndex("T");
        /// <summary>
        /// Column O holds the period type code; TaoKyThueNgayThang handles M, D, Y and Q.
        /// </summary>
        private int colMaKieuKy = HTKKFile.ColumnLettersToIndex("O");
        /// <summary>
        /// These combobox cell types are replaced by fresh instances in initComboboxQuy and
        /// initComboboxThang.
        /// </summary>
        private FarPoint.Win.Spread.CellType.ComboBoxCellType comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        private FarPoint.Win.Spread.CellType.ComboBoxCellType comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        #endregion
        #endregion

        /// <summary>
        /// This is set by AutoBindData_0. The Bang II and Bang III helpers and
        /// Refresh_1 read it, so AutoBindData_0 must run before any of them.
        /// </summary>
        private TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Sets up sheet 0 when it is bound. It stores ToKhaiInfo, then applies the same helpers as
        /// ButtonClick_0, but with isSet and deleteText false so values already in the cells stay.
        /// All steps run inside one try, so an exception in any helper is logged and skips every
        /// later step.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // This is assigned first because ThayDoiTheoBuTruHoan_BangII_TK and
                // ThayDoiTheoBuTruHoan_BangIII_TK, called further down in this method, read
                // _ToKhaiInfo.
                _ToKhaiInfo = ToKhaiInfo;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // sInfo is used only to hand table 0 to LockUnLockCQT_II_TK.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // BM_HSK_1 BM_01
                sView.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

                // Bang I
                DefaultLockUnLockNopThua_2_1(sView);

                // set ma CQT cap cuc, chi cuc quan ly
                HTKKCMCTTinChungInfo currentHeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // Both codes must be present; if either is empty, the four office cells are left
                // untouched.
                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                {
                    sView.Cells[cellCQTCuc[1], cellCQTCuc[0]].Value = PeriodInfo.tenCQTCapCuc;
                    sView.Cells[cellMaCQTCuc[1], cellMaCQTCuc[0]].Value = PeriodInfo.maCQTCapCuc;
                    sView.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Value = PeriodInfo.tenCQTQuanLy;
                    sView.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Value = PeriodInfo.maCQTQuanLy;
                }

                // With deleteText false, the N cells get their new type while keeping their text,
                // following the D_19 value as loaded.
                ThayDoiTheoBuTruHoan_BangII_TK(sView, false);

                // isVangLai is true when the managing office code from the header lookup differs
                // from PeriodInfo.maCQTQuanLy. Differing codes write 1 into BL_9 and equal codes
                // write 0.
                bool isVangLai = currentHeaderInfo.maCQTQuanLy != PeriodInfo.maCQTQuanLy ? true : false;
                int[] cellVangLaiMiCucBK = GeneralFunctions.ArrayCellId("BL_9");
                // The LockUnLockCQT_II_TK call that follows passes isSet false, so only rows whose
                // Y cell is still empty get office names and codes; lock state is applied to all
                // rows.
                sView.Cells[cellVangLaiMiCucBK[1], cellVangLaiMiCucBK[0]].Value = isVangLai ? 1 : 0;

                // Bang II
                LockUnLockCQT_II_TK(sView, sInfo, PeriodInfo, isVangLai, TTinChung.mst, false);

                // Bang III
                ThayDoiTheoBuTruHoan_BangIII_TK(sView, false);
            }
            catch (Exception ex)
            {
                // Each handler in the class logs its exception under the method name and returns
                // normally, so the caller is not told that a step failed.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // Tu ky
                string tuky = sView.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                sView.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(tuky) ? 1 : 0;
                //Den ky
                string denky = sView.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                sView.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(denky) ? 1 : 0;
                // DataLocationTemplateRowStart is one-based: rows are read at StartRow + i - 1 and
                // passed to the helper as StartRow + i.
                int StartRow = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    // The text is saved before the cell type is set and written back afterwards,
                    // so the period the row already held survives the type change.
                    string oldValue = sView.Cells[StartRow + i - 1, colKyKK - 1].Text.Trim();
                    string maKieuKy = sView.Cells[StartRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    // SetCellTypeTheoKieuKy takes the one-based row and the column colKyKK, while
                    // the Cells reads around it subtract 1 from both.
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, StartRow + i, colKyKK);
                    sView.Cells[StartRow + i - 1, colKyKK - 1].Text = oldValue;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The idxRow argument is replaced by the one-based active row, so the checks below
                // follow the cell the user is on, whatever value the caller passed.
                idxRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // The three values are read after the click, so the box just clicked already shows
                // its new state.
                bool enableHoanThue = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool enableNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool enableTraTienNopThua = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                // Example: clicking D_19 so that it ends checked clears D_21 and D_30. Clicking it
                // so that it ends unchecked changes nothing else.
                if (idxRow == cellHoanThue[1] + 1 && enableHoanThue == true)
                {
                    sView.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                    sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }

                if (idxRow == cellNopThua[1] + 1 && enableNopThua == true)
                {
                    sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }

                if (idxRow == cellTraTienNopThua[1] + 1 && enableTraTienNopThua)
                {
                    sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sView.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                }

                // This runs on every click and before the sub-option handling, so F_24, F_26 and
                // F_28 become locked again as soon as D_21 is no longer checked.
                DefaultLockUnLockNopThua_2_1(sView);
                // For clicks from the D_21 row down to the F_28 row, the sub-option checkboxes are
                // set; the other checks inside LockUnLockHoanNopThua decide which ones.
                if (idxRow >= cellNopThua[1] + 1 && idxRow <= cellNopThua2_3[1] + 1)
                {
                    LockUnLockHoanNopThua(sView, idxRow);
                }
                // For clicks between the D_19 and D_30 rows, isVangLai is worked out again and the
                // Bang II office columns are rewritten with isSet true, so every row is
                // overwritten, not only empty ones.
                if (idxRow >= cellHoanThue[1] + 1 && idxRow <= cellTraTienNopThua[1] + 1)
                {
                    HTKKCMCTTinChungInfo currentHeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                    bool isVangLai = currentHeaderInfo.maCQTQuanLy != PeriodInfo.maCQTQuanLy ? true : false;
                    LockUnLockCQT_II_TK(sView, sInfo, PeriodInfo, isVangLai, TTinChung.mst, true);
                }

                // This is the same row range as above; here deleteText true goes to both table
                // helpers, so cells whose type is switched also have their text handled by that
                // flag.
                if (idxRow >= cellHoanThue[1] + 1 && idxRow <= cellTraTienNopThua[1] + 1)
                {
                    ThayDoiTheoBuTruHoan_BangII_TK(sView, true);
                    ThayDoiTheoBuTruHoan_BangIII_TK(sView, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reacts to an edit at the one-based (iRow, iCol) on sheet 0. It refreshes Bang III office
        /// and derived cells for the edited row, copies table 0 and table 2 columns into the table
        /// after each, and stops the chuyenKhoan and tienMat checkboxes from both being checked.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Finds the table of sheet 0 that holds iRow; the tests below use it to tell apart
                // columns that share letters.
                int indexTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                // This is read from column BJ of the edited row on every edit, whatever table the
                // row belongs to.
                string ngoaiTeMaCell = sView.Cells[(int)iRow - 1, colCt07Ma_Tb2_TK - 1].Text.Trim();

                // Both this test and the next one match column AB, because colCt07_Tb2_TK and
                // colCt07_TbIII_TK are the same letter. Here the table is chosen by name and the
                // BJ code must be present.
                if (!string.IsNullOrEmpty(ngoaiTeMaCell) && iCol == colCt07_Tb2_TK && sInfo.Tables[indexTable].TableName == "01_DNXLNT_3")
                {
                    // The office name and code pairs AF/BK and AM/BL of the edited row are
                    // refilled from the header info.
                    ThayDoiCQTTheoTTinChung_BangIII_TK(sView, TTinChung, (int)iRow);
                }

                // An edit in AB, AF or AM of table index 2 rederives AQ/BM and AV/BN for that row
                // only, from the codes now in BK and BL. When both blocks match an AB edit, the
                // office cells are refilled first, so the derivation sees the new codes.
                if ((iCol == colCt07_TbIII_TK || iCol == colCt08_1_TbIII_TK || iCol == colCt08_2_TbIII_TK) && indexTable == 2)
                {
                    ThayDoiTinhTheoCQT_BangIII_TK(sView, true, (int)iRow);
                }

                // Copy value
                if (indexTable == 0 && (iCol == colCt05_Tb1_TK || iCol == colCt08_Tb1_TK || iCol == colCt09_Tb1_TK))
                {
                    // The map pairs S with D and each other column with itself. It goes to
                    // CopyTableToTable2 together with table 0 and target index 1.
                    Dictionary<int, int> desAndSrcMapping = new Dictionary<int, int>();
                    desAndSrcMapping.Add(colCt05_Tb1_TK, colD);
                    desAndSrcMapping.Add(colCt05Ma_Tb1_TK, colCt05Ma_Tb1_TK);
                    desAndSrcMapping.Add(colCt08_Tb1_TK, colCt08_Tb1_TK);
                    desAndSrcMapping.Add(colCt09_Tb1_TK, colCt09_Tb1_TK);
                    desAndSrcMapping.Add(colCt10_Tb1_TK, colCt10_Tb1_TK);
                    Dictionary<string, int> mergeCellBack = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, desAndSrcMapping, true, ref mergeCellBack, true);
                }

                // This is the same copy from table index 2 into index 3, started by an edit in AB,
                // AY or AZ. AB is paired with D, and BJ, AY, AZ and BA are each paired with
                // themselves.
                if (indexTable == 2 && (iCol == colCt07_Tb2_TK || iCol == colCt12_Tb2_TK || iCol == colCt13_Tb2_TK))
                {
                    Dictionary<int, int> desAndSrcMapping = new Dictionary<int, int>();
                    desAndSrcMapping.Add(colCt07_Tb2_TK, colD);
                    desAndSrcMapping.Add(colCt07Ma_Tb2_TK, colCt07Ma_Tb2_TK);
                    desAndSrcMapping.Add(colCt12_Tb2_TK, colCt12_Tb2_TK);
                    desAndSrcMapping.Add(colCt13_Tb2_TK, colCt13_Tb2_TK);
                    desAndSrcMapping.Add(colCt14_Tb2_TK, colCt14_Tb2_TK);
                    Dictionary<string, int> mergeCellBack = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[2], 3, desAndSrcMapping, true, ref mergeCellBack, true);
                }
                // Xử lý ko cho ghi TM và CK cùng lúc
                HTKKCMCCellInfo chonHinhThucHoanTraCK = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/chuyenKhoan");
                // Both checkboxes are found by their XML path among the sheet's static cells. If
                // either path is absent, FirstOrDefault returns null, the dereference below throws
                // and the catch logs it.
                HTKKCMCCellInfo chonHinhThucHoanTraTM = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/tienMat");
                // CellTemplate rows and columns are one-based: they are reduced by 1 for Cells and
                // compared directly with iRow and iCol.
                bool CKIsEnable = Convert.ToBoolean(sView.Cells[chonHinhThucHoanTraCK.CellTemplate.RowIndex - 1, chonHinhThucHoanTraCK.CellTemplate.ColIndex - 1].Value);
                bool TMIsEnable = Convert.ToBoolean(sView.Cells[chonHinhThucHoanTraTM.CellTemplate.RowIndex - 1, chonHinhThucHoanTraTM.CellTemplate.ColIndex - 1].Value);
                // Example: checking chuyenKhoan clears tienMat, while unchecking chuyenKhoan
                // leaves tienMat as it is.
                if (iRow == chonHinhThucHoanTraCK.CellTemplate.RowIndex && iCol == chonHinhThucHoanTraCK.CellTemplate.ColIndex && CKIsEnable == true)
                    sView.Cells[chonHinhThucHoanTraTM.CellTemplate.RowIndex - 1, chonHinhThucHoanTraTM.CellTemplate.ColIndex - 1].Value = false;
                if (iRow == chonHinhThucHoanTraTM.CellTemplate.RowIndex && iCol == chonHinhThucHoanTraTM.CellTemplate.ColIndex && TMIsEnable == true)
                    sView.Cells[chonHinhThucHoanTraCK.CellTemplate.RowIndex - 1, chonHinhThucHoanTraCK.CellTemplate.ColIndex - 1].Value = false;
                // Because && binds tighter than ||, this runs when either checkbox cell was
                // edited, whether it ended checked or not, and reapplies the sheet-wide locks with
                // -1, -1.
                if (iRow == chonHinhThucHoanTraCK.CellTemplate.RowIndex && iCol == chonHinhThucHoanTraCK.CellTemplate.ColIndex || iRow == chonHinhThucHoanTraTM.CellTemplate.RowIndex && iCol == chonHinhThucHoanTraTM.CellTemplate.ColIndex) GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reacts to an edit at the one-based (iRow, iCol) on sheet 1: it updates the G_4 and I_4
        /// numeric flags, and for a row's type or period cell it rebuilds the period cell and its
        /// derived dates.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                // Tu ky
                if (iCol == cellTuKy[0] + 1 && iRow == cellTuKy[1] + 1)
                {
                    string tuky = sView.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                    sView.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(tuky) ? 1 : 0;
                }
                //Den ky
                if (iCol == cellDenKy[0] + 1 && iRow == cellDenKy[1] + 1)
                {
                    string denky = sView.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                    sView.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(denky) ? 1 : 0;
                }

                // The old period text is cleared so it does not remain in a cell of the new type.
                // The type code is then read from column O of the same row, not from the H cell
                // just edited.
                if (iCol == colKieuKy)
                {
                    sView.Cells[(int)iRow - 1, colKyKK - 1].Text = "";
                    string cellChange = sView.Cells[(int)iRow - 1, colMaKieuKy - 1].Text;
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, cellChange, (int)iRow, colKyKK);
                }
                if (iCol == colKieuKy || iCol == colKyKK)
                {

                    TaoKyThueNgayThang(sView, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Replaces comboQuy with a new cell type whose shown items and stored data are both "Q1"
        /// to "Q4".
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            string[] cboQuy = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                cboQuy[i - 1] = "Q" + i;
            }
            comboQuy.ItemData = cboQuy;
            comboQuy.Items = cboQuy;
        }

        /// <summary>
        /// The shown items and stored data are "1" to "12", without zero padding.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            string[] comboBoxThangItemData = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                comboBoxThangItemData[i - 1] = i.ToString();
            }
            comboThang.ItemData = comboBoxThangItemData;
            comboThang.Items = comboBoxThangItemData;
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }

        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks table 0 and table index 2 of sheet 0, marks failing cells pink with a message,
        /// and colours sheet 0's tab by the highest level reached.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Clear
                string mesgVal = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The four messages are read from column E, zero-based rows 17 to 20, of the last
                // sheet; that row order decides which message each check shows.
                string mesgValMaSoThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mesgValTS = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mesgValDate = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Chung
                int colSoTien = HTKKFile.ColumnLettersToIndex("AI");
                // AI and AN are the same columns as colCt08_Tb1_TK and colCt09_Tb1_TK. AY and AZ
                // below are the same as colCt12_Tb2_TK and colCt13_Tb2_TK.
                int colTienChoPhepHoan = HTKKFile.ColumnLettersToIndex("AN");

                int colMaSoThue = HTKKFile.ColumnLettersToIndex("D");

                int colPhaiChuyenNoNamTruoc = HTKKFile.ColumnLettersToIndex("AY");
                int colDaHoanNamTruoc = HTKKFile.ColumnLettersToIndex("AZ");

                int colNgayCapNhatGiayPhep = HTKKFile.ColumnLettersToIndex("AW");

                int currSheetIndex = 0;

                int countWantToCheckLength = 0;

                // The level starts from the value the caller stored for sheet 0, or 0 when the key
                // is missing, since TryGetValue then writes the default. Any failed check in this
                // method raises it to 2.
                levelWarning.TryGetValue(0, out countWantToCheckLength);
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int startRow = tInfo.Location.DataLocationTemplateRowStart - 1;
                double tienChoPhepHoan;
                double soTien;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    soTien = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + i, colSoTien - 1].Value);
                    tienChoPhepHoan = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + i, colTienChoPhepHoan - 1].Value);
                    // The old mark is removed before the test, so a row corrected since the last
                    // run shows as normal again.
                    HTKKFile.RemoveValidate(sView, startRow + i, colTienChoPhepHoan - 1, false);
                    // Example: AI 1,000 with AN 800 marks AN pink, while equal values pass.
                    if (tienChoPhepHoan < soTien)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colTienChoPhepHoan - 1, mesgVal);
                        countWantToCheckLength = 2;
                    }
                }

                // Check length of maSoThue
                HTKKCMCTableInfo tInfo1 = sInfo.Tables[2];
                // Table index 2 is checked row by row for the code in D, the AY/AZ pair and the
                // date in AW.
                int startRow1 = tInfo1.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tInfo1.RowsValues.Count; i++)
                {
                    string maSoThue = sView.Cells[startRow1 + i, colMaSoThue - 1].Text;
                    double phaiChuyenNoNamTruoc = ConvertHelpers.ConvertToDouble(sView.Cells[startRow1 + i, colPhaiChuyenNoNamTruoc - 1].Value);
                    double daHoanNamTruoc = ConvertHelpers.ConvertToDouble(sView.Cells[startRow1 + i, colDaHoanNamTruoc - 1].Value);
                    string ngayCapNhatGiayPhep = sView.Cells[startRow1 + i, colNgayCapNhatGiayPhep - 1].Text;
                    // Marks on D, AZ and AW are removed first, so each run shows only the current
                    // failures.
                    HTKKFile.RemoveValidate(sView, startRow1 + i, colMaSoThue - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow1 + i, colDaHoanNamTruoc - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow1 + i, colNgayCapNhatGiayPhep - 1, false);
                    // An empty D cell is not checked for format.
                    if (!string.IsNullOrEmpty(maSoThue))
                    {
                        if (!ValidateBase.CheckMaSoThue(maSoThue.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow1 + i, colMaSoThue - 1, mesgValMaSoThue);
                            countWantToCheckLength = 2;
                        }
                    }
                    // Example: AY 500 with AZ 600 flags the row; the pink mark and mesgValTS go on
                    // the row's D cell.
                    if (daHoanNamTruoc > phaiChuyenNoNamTruoc)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow1 + i, colMaSoThue - 1, mesgValTS);
                        countWantToCheckLength = 2;
                    }
                    if (!string.IsNullOrEmpty(ngayCapNhatGiayPhep))
                    {
                        // The date must parse as dd/MM/yyyy and must not fall before 01/01/1900,
                        // so for example 31/12/1899 is marked.
                        if (HTKKFormater.IsDateTime(ngayCapNhatGiayPhep, "dd/MM/yyyy", out DateTime x) && x >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture)) { }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow1 + i, colNgayCapNhatGiayPhep - 1, mesgValDate);
                            countWantToCheckLength = 2;
                        }
                    }
                }

                // Level 2 gives a pink tab, 1 gives yellow and any other value gives white. Level
                // 1 can only come from the caller's stored value, since this method sets only 2.
                if (countWantToCheckLength == 2) winFpSpread.TabStrip[currSheetIndex].BackColor = Color.Pink;
                else if (countWantToCheckLength == 1)
                {
                    winFpSpread.TabStrip[currSheetIndex].BackColor = Color.Yellow;
                }
                else winFpSpread.TabStrip[currSheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the dates in column D of sheet 1's table 0 and colours tab 1 the same way
        /// Validate_0 colours tab 0.
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int countWantToCheckLength = 0;
                // As in Validate_0, a missing key leaves the starting level at 0.
                levelWarning.TryGetValue(1, out countWantToCheckLength);

                // chung
                int colNgayBoNhiem = HTKKFile.ColumnLettersToIndex("D") - 1;
                string mesgVal = HTKKFile.GetMessage(("0071"));

                // When sInfo or its table is null, no cell is checked and the tab colour comes
                // only from the caller's level.
                if (sInfo != null)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    if (tInfo != null)
                    {
                        int startRow = tInfo.Location.DataLocationTemplateRowStart - 1;
                        for (int i = 0; i < tInfo.RowsValues.Count; i++)
                        {
                            string ngayKy = sView.Cells[startRow + i, colNgayBoNhiem].Text;
                            HTKKFile.RemoveValidate(sView, startRow + i, colNgayBoNhiem, false);
                            if (!string.IsNullOrEmpty(ngayKy))
                            {
                                // Any non-empty text that does not parse as dd/MM/yyyy is marked;
                                // unlike Validate_0, there is no lower date limit.
                                if (HTKKFormater.IsDateTime(ngayKy, "dd/MM/yyyy", out DateTime x) == false)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colNgayBoNhiem, mesgVal);
                                    countWantToCheckLength = 2;
                                }
                            }
                        }
                    }
                }
                if (countWantToCheckLength == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (countWantToCheckLength == 1)
                {
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                }
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        // Xóa dữ liệu
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Only the BJ_15 flag is reset: it becomes 1 when ToKhaiInfo declares a second
                // sheet and 0 when SheetInfos[1] is null.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // BM_HSK_1 BM_01
                sView.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as ClearData_1, but it relies on the info saved by AutoBindData_0.
        /// actionType is not used.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // If _ToKhaiInfo has not been set yet, the dereference throws inside the try; the
                // catch logs it and the flag keeps its value.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // BM_HSK_1 BM_01
                sView.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Switches table 0 between two layouts by the D_19 checkbox. When it is checked, column N
        /// becomes a combobox from DicCellTypeChuong, S and BJ get the default entry, and S is
        /// locked; when it is unchecked, N becomes a text cell and S is unlocked. This method has
        /// no try/catch, so its exceptions reach the caller's handler.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangII_TK(FarPoint.Win.Spread.SheetView sView, bool deleteText)
        {
            TextCellType textType = new TextCellType();
            // D_19 is the same cell as cellHoanThue, under a different local name.
            int[] cellTimIsNopThua = GeneralFunctions.ArrayCellId("D_19");
            // This local colD is column N and hides the class field colD (column D) inside this
            // method.
            int colD = HTKKFile.ColumnLettersToIndex("N");
            bool isNopThua = Convert.ToBoolean(sView.Cells[cellTimIsNopThua[1], cellTimIsNopThua[0]].Value);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[0];
            int startRow = tInfo.Location.DataLocationTemplateRowStart;
            if (isNopThua)
            {
                Dictionary<string, string> dicCTChuong = DicCellTypeChuong();
                string chuongMacDinh = "1001";
                // The name for the default code is looked up in the combobox already on the first
                // row's S cell. If the code is not among its entries, S gets empty text while BJ
                // still gets the code.
                Dictionary<string, string> dicChuong = GeneralFunctions.GetDMFromCombobox(sView, startRow, colCt05_Tb1_TK);
                string chuongText = dicChuong.ContainsKey(chuongMacDinh) ? dicChuong[chuongMacDinh] : "";
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    // deleteText is passed to InsertCombobox unchanged, together with the
                    // one-based row and column N.
                    GeneralFunctions.InsertCombobox(sView, startRow + i, colD, dicCTChuong, deleteText);
                    sView.Cells[startRow + i - 1, colCt05_Tb1_TK - 1].Text = chuongText;
                    sView.Cells[startRow + i - 1, colCt05Ma_Tb1_TK - 1].Text = chuongMacDinh;
                    // Locking S on every row is what UpdateFormula_0 later tests on the first row
                    // before copying S and BJ down the table.
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt05_Tb1_TK, true, false); // Khoa lai
                }
            }
            else
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    // The cell goes back to a text cell type; with deleteText false, as during
                    // binding, the text stays.
                    sView.Cells[startRow + i - 1, colD - 1].CellType = textType;
                    if (deleteText) sView.Cells[startRow + i - 1, colD - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt05_Tb1_TK, false, false); // Mo khoa
                }
            }
        }

        /// <summary>
        /// Builds a new two-entry map on each call, with keys equal to their values; both the Bang
        /// II N column and the Bang III X column take their entries from it.
        /// </summary>
        public Dictionary<string, string> DicCellTypeChuong()
        {
            return new Dictionary<string, string>()
                {
                    { "557" , "557" },
                    { "757" , "757" },
                };
        }

        /// <summary>
        /// Applies the same D_19 switch to the Bang III table found by TablePath: when checked,
        /// column X becomes the DicCellTypeChuong combobox, and when unchecked, X becomes a text
        /// cell. If no table has pathNopThuaBangIII, FindIndex returns -1 and indexing the list
        /// throws to the caller.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangIII_TK(FarPoint.Win.Spread.SheetView sView, bool deleteText)
        {
            TextCellType textType = new TextCellType();
            int[] cellTimIsNopThua = GeneralFunctions.ArrayCellId("D_19");
            // This local colD is column X inside this method.
            int colD = HTKKFile.ColumnLettersToIndex("X");
            bool isNopThua = Convert.ToBoolean(sView.Cells[cellTimIsNopThua[1], cellTimIsNopThua[0]].Value);

            int indexTableNopThuaBangIII = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[indexTableNopThuaBangIII];
            int startRow = tInfo.Location.DataLocationTemplateRowStart;

            if (isNopThua)
            {
                Dictionary<string, string> dicCTChuong = DicCellTypeChuong();
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    // Unlike Bang II, no default code is written and nothing is locked when D_19
                    // is checked.
                    GeneralFunctions.InsertCombobox(sView, startRow + i, colD, dicCTChuong, deleteText);
                }
            }
            else
            { 
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    sView.Cells[startRow + i - 1, colD - 1].CellType = textType;
                    if (deleteText) sView.Cells[startRow + i - 1, colD - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt05_Tb1_TK, false, false); // Mo khoa
                }
            }
        }

        /// <summary>
        /// Fills the AF/BK and AM/BL pairs of Bang III from the header info looked up by mst and
        /// leaves AF and AM unlocked. A negative iRow covers every row of the table; any other
        /// value is taken as a one-based row, and only that row is touched.
        /// </summary>
        public void ThayDoiCQTTheoTTinChung_BangIII_TK(FarPoint.Win.Spread.SheetView sView, HTKKCMCTTinChungInfo TTinChung, int iRow)
        {
            int indexTableBangIII = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[indexTableBangIII];
            int startRow = tInfo.Location.DataLocationTemplateRowStart;

            HTKKCMCTTinChungInfo currentHeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst,true);
            // CellChange_0 always passes the edited row here; a negative value is the only way to
            // cover all rows.
            if (iRow < 0)
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, currentHeaderInfo.tenCQTCapCuc, currentHeaderInfo.maCQTCapCuc, currentHeaderInfo.tenCQTQuanLy, currentHeaderInfo.maCQTQuanLy, startRow + i, colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK, colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt08_1_TbIII_TK, false, false);
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt08_2_TbIII_TK, false, false);
                }
            }
            else
            {
                GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, currentHeaderInfo.tenCQTCapCuc, currentHeaderInfo.maCQTCapCuc, currentHeaderInfo.tenCQTQuanLy, currentHeaderInfo.maCQTQuanLy, iRow, colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK, colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_1_TbIII_TK, false, false);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_2_TbIII_TK, false, false);
            }
        }

        /// <summary>
        /// Derives AQ/BM and AV/BN of Bang III from the codes in BK and BL, then unlocks AQ and AV.
        /// iRow follows the same rule as in ThayDoiCQTTheoTTinChung_BangIII_TK, and awaySet is
        /// passed to ThayDoiTinhTheoCQTDangBang2 unchanged.
        /// </summary>
        public void ThayDoiTinhTheoCQT_BangIII_TK(FarPoint.Win.Spread.SheetView sView, bool awaySet, int iRow)
        {
            HTKKCMCSheetInfo currentPLTK = _ToKhaiInfo.SheetInfos[0];

            int indexTableBangIII = currentPLTK.Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[indexTableBangIII];
            int startRow = tInfo.Location.DataLocationTemplateRowStart;
            if (iRow < 0)
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    // The inputs are the code columns BK and BL, not the name columns AF and AM.
                    string maTinh = sView.Cells[startRow + i - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                    string maHuyen = sView.Cells[startRow + i - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maTinh, maHuyen, sView,
                    colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, startRow + i, awaySet);
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt09_1_TbIII_TK, false, false);
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt09_2_TbIII_TK, false, false);
                }
            }
            else
            {
                string maTinh = sView.Cells[iRow - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                string maHuyen = sView.Cells[iRow - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();
                GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maTinh, maHuyen, sView,
                colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, iRow, awaySet);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_1_TbIII_TK, false, false);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_2_TbIII_TK, false, false);
            }
        }

        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The active row index is zero-based, so the list form opens only when the user
                // clicks the fifth row of the active sheet. idxRow and idxCol are not used.
                int currentRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (currentRow == 4)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_DNXLNT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works on the active sheet rather than a fixed one. For each row it rebuilds the period
        /// cell type, moves the text from column T into I, and then fills P to S.
        /// </summary>
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int currentSheetIndex = winFpSpread.ActiveSheetIndex;
                // SheetInfos is indexed with the active sheet index and its table 0 is used, so
                // the active sheet must be one laid out with the period columns.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[currentSheetIndex];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int startRow = tInfo.Location.DataLocationTemplateRowStart;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.ActiveSheet;
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    string oldValue = sView.Cells[startRow + i - 1, colKyKKTemp - 1].Text.Trim();
                    string maKieuKy = sView.Cells[startRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, startRow + i, colKyKK);
                    sView.Cells[startRow + i - 1, colKyKK - 1].Text = oldValue;
                }

                // auto fill in Từ tháng/Ngày ... Đến tháng/Ngày ...
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    // This second pass runs only after every row has its new cell type and text.
                    TaoKyThueNgayThang(sView, startRow + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Derives one row's date range on sheet 1 from the type code in O and the period text in
        /// I. P gets the first day, Q the last day, and R and S the period as month/year or quarter
        /// text. A first switch checks that the text converts for its code, and a second one writes
        /// the cells; codes other than M, D, Y and Q leave the row unchanged.
        /// </summary>
        public void TaoKyThueNgayThang(FarPoint.Win.Spread.SheetView sViewPL, int iRow)
        {
            // Tạo ky thue, ngay bat dau, ngay ket thuc
            string kieuKy = sViewPL.Cells[iRow - 1, colMaKieuKy - 1].Text.Trim();
            string oldValue = sViewPL.Cells[iRow - 1, colKyKK - 1].Text.Trim();
            // Empty period text leaves P to S as they were.
            if (string.IsNullOrEmpty(oldValue)) return;
            switch (kieuKy)
            {
                case "M":
                    // Month text is MM/yyyy: "03/2024" becomes "01/03/2024" and converts. A value
                    // the helper cannot convert gives DateTime.MinValue, and the method returns
                    // without writing.
                    if (ConvertHelpers.ConvertToDateTime("01/" + oldValue, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    break;
                case "D":
                    // Day text must convert as a full dd/MM/yyyy date.
                    if (ConvertHelpers.ConvertToDateTime(oldValue, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    break;
                case "Y":
                    // Year text is yyyy: "2024" is tested as "01/01/2024".
                    if (ConvertHelpers.ConvertToDateTime("01/01/" + oldValue, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    break;
                case "Q":
                    // Quarter text is Qn/yyyy: "Q2/2024" gives n = 2, first month 2*3-2 = 4,
                    // tested as "01/04/2024". "QX/2024" gives 0, so the month is -2, and
                    // "01/-2/2024" fails. Text without '/' throws on Split('/')[1] before any cell
                    // is written, and there is no catch in this method.
                    if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(oldValue.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + oldValue.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    break;
            }

            // This switch runs only when the check above passed.
            switch (kieuKy)
            {
                case "M":
                    #region Month
                    // Example "03/2024": P is "01/03/2024", Q is one month later less a day,
                    // "31/03/2024", and R and S are "03/2024".
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = (DateTime.ParseExact("01/" + oldValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = (DateTime.ParseExact("01/" + oldValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = (oldValue);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = (oldValue);
                    #endregion
                    break;
                case "D":
                    #region Day                    
                    // Example "15/03/2024": P and Q are the date itself, and R and S are
                    // "03/2024".
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = (oldValue);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = (oldValue);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = (ConvertHelpers.ConvertToDateTime(oldValue, "dd/MM/yyyy").ToString("MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = (ConvertHelpers.ConvertToDateTime(oldValue, "dd/MM/yyyy").ToString("MM/yyyy"));
                    #endregion
                    break;
                case "Y":
                    #region Year
                    // Example "2024": P is "01/01/2024", Q is 01/12/2024 plus a month less a day,
                    // "31/12/2024", R is "01/2024" and S is "12/2024".
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = (DateTime.ParseExact("01/01/" + oldValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = (DateTime.ParseExact("01/12/" + oldValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = ("01/" + oldValue);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = ("12/" + oldValue);
                    #endregion
                    break;
                case "Q":
                    #region Quarter
                    // The quarter's first day comes from GetNgayDauQuy with the quarter number and
                    // the year, and Q is three months later less one day. R and S keep the
                    // original "Qn/yyyy" text.
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = (GeneralFunctions.GetNgayDauQuy(int.Parse(oldValue.Split('/')[0].Replace("Q", "")), int.Parse(oldValue.Split('/')[1]), 01, 1).ToString("dd/MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = (GeneralFunctions.GetNgayDauQuy(int.Parse(oldValue.Split('/')[0].Replace("Q", "")), int.Parse(oldValue.Split('/')[1]), 01, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy"));
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = (oldValue);
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = (oldValue);
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// When the first row's S cell is locked, as ThayDoiTheoBuTruHoan_BangII_TK leaves it while
        /// D_19 is checked, this copies the first row's S and BJ to all rows. It does the same for
        /// Y, BK, AB and BM when the first Y cell is locked. It returns true unless an exception is
        /// logged.
        /// </summary>
        public bool UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                List<int> export1 = new List<int>();
                export1.Add(colCt05_Tb1_TK);
                export1.Add(colCt05Ma_Tb1_TK);

                HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startRow = tInfo.Location.DataLocationTemplateRowStart;
                // The first row's lock state is enough, since both lock helpers apply the same
                // lock to every row of table 0.
                bool needCheckIsOxford = sView.Cells[startRow - 1, colCt05_Tb1_TK - 1].Locked;
                if (needCheckIsOxford) GeneralFunctions.SetAllValueInRowSame_Table(sView, tInfo, export1, needCheckIsOxford, false); // thay đổi gia trị hàng đầu tiên sẽ đổi giá trị các dòng còn lại

                List<int> export2 = new List<int>();
                export2.Add(colCt06_1_Tb1_TK);
                export2.Add(colCt06_1_Ma_Tb1_TK);
                export2.Add(colCt06_2_Tb1_TK);
                export2.Add(colCt06_2_Ma_Tb1_TK);

                // LockUnLockCQT_II_TK locks Y when none of D_19, D_30 and F_26 is checked, or,
                // when isVangLai is true, whenever F_26 is unchecked.
                bool needCheckIsOxford1 = sView.Cells[startRow - 1, colCt06_1_Tb1_TK - 1].Locked;
                if (needCheckIsOxford1) GeneralFunctions.SetAllValueInRowSame_Table(sView, tInfo, export2, needCheckIsOxford1, false);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Locks or unlocks the three sub-option cells from the D_21 value alone. ArrayCellId
        /// positions get +1 because LockUnLockCol takes a one-based row and column; unlocking
        /// passes false for the last flag and locking passes true.
        /// </summary>
        public void DefaultLockUnLockNopThua_2_1(FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                bool enableNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                if (enableNopThua)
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the sub-options after a click on the one-based row iRow: checking D_21 selects
        /// F_24, and checking any one sub-option clears the other two. A click that leaves a box
        /// unchecked changes nothing.
        /// </summary>
        public void LockUnLockHoanNopThua(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            try
            {
                bool enableNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool enableNopThua2_1 = Convert.ToBoolean(sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value);
                bool enableNopThua2_2 = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                bool enableNopThua2_3 = Convert.ToBoolean(sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value);

                // Example: ticking D_21 sets F_24 to true and F_26 and F_28 to false, whatever
                // they held before.
                if (iRow == cellNopThua[1] + 1 && enableNopThua == true)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = true;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }

                // iRow matches at most one of these rows, so only one block runs per click.
                if (iRow == cellNopThua2_1[1] + 1 && enableNopThua2_1 == true)
                {
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }

                if (iRow == cellNopThua2_2[1] + 1 && enableNopThua2_2)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }
                if (iRow == cellNopThua2_3[1] + 1 && enableNopThua2_3)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills and locks the Y/BK and AB/BM office columns of table 0. When isVangLai is true,
        /// the values come from PeriodInfo, with the upper-level name looked up from its code, and
        /// the columns are editable only while F_26 is checked. Otherwise the values come from the
        /// header info looked up by mst, and the columns are editable when D_19, D_30 or F_26 is
        /// checked.
        /// </summary>
        public void LockUnLockCQT_II_TK(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, bool isVangLai, string mst, bool isSet)
        {
            try
            {
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(mst, true);
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int startRow = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                bool enableHoanThue = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool enableTraTienNopThua = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);
                bool enableNopThua2_2 = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                if (isVangLai)
                {
                    // Example: with isVangLai true and F_26 unchecked, isLock is true; the D_19
                    // and D_30 values play no part in this branch.
                    bool isLock = enableNopThua2_2 ? false : true;
                    string soTaiKhoanTenTinhThucHien = "";
                    // When PeriodInfo.maCQTCapCuc is empty, the name passed on is empty text.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc)) soTaiKhoanTenTinhThucHien = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(PeriodInfo.maCQTCapCuc, false);
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string maMiCucThue1 = sView.Cells[startRow + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        // This reduces to isSet or an empty Y cell. With isSet false, as during
                        // binding, only rows with no office name yet are filled; with isSet true,
                        // as from ButtonClick_0, every row is overwritten. The lock state is
                        // applied to every row either way.
                        if (isSet || (!isSet && string.IsNullOrEmpty(maMiCucThue1))) GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, soTaiKhoanTenTinhThucHien, PeriodInfo.maCQTCapCuc, PeriodInfo.tenCQTQuanLy, PeriodInfo.maCQTQuanLy, startRow + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt06_1_Tb1_TK, isLock, false);
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt06_2_Tb1_TK, isLock, false);
                    }
                }
                else
                {
                    // Example: with D_30 checked and D_19 and F_26 not checked, isLock is false
                    // and the columns stay editable.
                    bool isLock = (enableHoanThue || enableTraTienNopThua || enableNopThua2_2) ? false : true;
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string maMiCucThue1 = sView.Cells[startRow + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        if (isSet || (!isSet && string.IsNullOrEmpty(maMiCucThue1))) GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, headerInfo.tenCQTCapCuc, headerInfo.maCQTCapCuc, headerInfo.tenCQTQuanLy, headerInfo.maCQTQuanLy, startRow + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt06_1_Tb1_TK, isLock, false);
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt06_2_Tb1_TK, isLock, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
