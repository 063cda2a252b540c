/*
 * Drives two sheets of an FpSpread form through event methods for binding defaults, button clicks,
 * cell edits, Excel import, XML export and validation; the number in most method names is the
 * sheet index. On sheet 0, three mutually exclusive checkboxes (D_19, D_21, D_30) and three
 * sub-options (F_24, F_26, F_28) decide which table columns are locked, whether columns N and X
 * become combos, and which CQT values fill each row. On sheet 1, a period-type code and a period
 * text in each row become start and end dates. The ToKhaiInfo stored by AutoBindData_0 is shared
 * state that the Modul helpers read, so that call must come first. Most public handlers catch
 * every exception and only log it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Globalization;
using DataTable = System.Data.DataTable;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
namespace TAX.HTKK.Business
{
    public class RefundRequestSheetHandler
    {
        #region Const
        /// <summary>
        /// The code treats ColumnLettersToIndex values as 1-based column numbers, since it
        /// subtracts 1 before indexing Cells. It reads each ArrayCellId pair as {column, row} and
        /// indexes Cells with it directly, so 1-based event coordinates are compared against pair
        /// values plus 1. colD is only used as a copy target in CellChange_0.
        /// </summary>
        private int colD = HTKKFile.ColumnLettersToIndex("D");
        /// <summary>
        /// Flag cell on sheet 0: set to 0 when SheetInfos[1] is null and to 1 otherwise.
        /// AutoBindData_0, ClearData_1 and Refresh_1 each write it.
        /// </summary>
        int[] cellPhuLuc = GeneralFunctions.ArrayCellId("BJ_15");
        /// <summary>
        /// D_19, D_21 and D_30 are checkboxes that ButtonClick_0 keeps mutually exclusive. D_19 is
        /// also the cell that the ThayDoiTheoBuTruHoan methods read under another name, so ticking
        /// it switches columns N and X to combos.
        /// </summary>
        int[] cellHoanThue = GeneralFunctions.ArrayCellId("D_19");
        int[] cellNopThua = GeneralFunctions.ArrayCellId("D_21");
        int[] cellTraTienNopThua = GeneralFunctions.ArrayCellId("D_30");

        /// <summary>
        /// Sub-options of D_21. DefaultLockUnLockNopThua_2_1 opens them only while D_21 is ticked,
        /// and LockUnLockHoanNopThua keeps one ticked at a time.
        /// </summary>
        int[] cellNopThua2_1 = GeneralFunctions.ArrayCellId("F_24");
        int[] cellNopThua2_2 = GeneralFunctions.ArrayCellId("F_26");
        int[] cellNopThua2_3 = GeneralFunctions.ArrayCellId("F_28");

        //cellOther
        int[] cellKGTenXa = GeneralFunctions.ArrayCellId("M_10");
        /// <summary>
        /// Pairs of cells filled from PeriodInfo on bind: M with BE for the Xa values, and L with
        /// BJ on rows 8 and 9 for the two CQT levels.
        /// </summary>
        int[] cellKGMaXa = GeneralFunctions.ArrayCellId("BE_10");
        int[] cellCQTCuc = GeneralFunctions.ArrayCellId("L_8");
        int[] cellMaCQTCuc = GeneralFunctions.ArrayCellId("BJ_8");
        int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("L_9");
        int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("BJ_9");

        //SheetViewII

        int colCt05_Tb1_TK = HTKKFile.ColumnLettersToIndex("S");
        /// <summary>
        /// Table 0 columns on sheet 0. S is set together with BJ. Y with BK and AB with BM are the
        /// two CQT column pairs that LockUnLockCQT_II_TK fills. The Tb2 and TbIII groups reuse some
        /// letters, which works because each group addresses a different table's rows.
        /// </summary>
        int colCt05Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BJ");
        int colCt06_1_Tb1_TK = HTKKFile.ColumnLettersToIndex("Y");
        int colCt06_1_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BK");
        int colCt06_2_Tb1_TK = HTKKFile.ColumnLettersToIndex("AB");
        int colCt06_2_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BM");

        /// <summary>
        /// Validate_0 requires the AN value not to fall below AI. CellChange_0 copies AI, AN and AS
        /// unchanged into the following table.
        /// </summary>
        int colCt08_Tb1_TK = HTKKFile.ColumnLettersToIndex("AI");
        int colCt09_Tb1_TK = HTKKFile.ColumnLettersToIndex("AN");
        int colCt10_Tb1_TK = HTKKFile.ColumnLettersToIndex("AS");

        /// <summary>
        /// Table 2 columns. AB is copied to D together with BJ; AY, AZ and BA keep their columns in
        /// the copy. Validate_0 flags a row whose AZ value exceeds AY.
        /// </summary>
        int colCt07_Tb2_TK = HTKKFile.ColumnLettersToIndex("AB");
        int colCt07Ma_Tb2_TK = HTKKFile.ColumnLettersToIndex("BJ");
        int colCt12_Tb2_TK = HTKKFile.ColumnLettersToIndex("AY");
        int colCt13_Tb2_TK = HTKKFile.ColumnLettersToIndex("AZ");
        int colCt14_Tb2_TK = HTKKFile.ColumnLettersToIndex("BA");

        /// <summary>
        /// Locates table III by TablePath rather than by position. If no table in sheet 0 matches,
        /// FindIndex returns -1 and the list indexer throws in each method that uses it.
        /// </summary>
        private string pathNopThuaBangIII = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinNNT/CTietTTinNNT";
        /// <summary>
        /// Table III columns: AF and AM, with their partners BK and BL, are filled from the header
        /// info; AQ/BM and AV/BN are derived from the BK and BL codes.
        /// </summary>
        int colCt07_TbIII_TK = HTKKFile.ColumnLettersToIndex("AB");
        int colCt08_1_TbIII_TK = HTKKFile.ColumnLettersToIndex("AF");
        int colCt08_1_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BK");
        int colCt08_2_TbIII_TK = HTKKFile.ColumnLettersToIndex("AM");
        int colCt08_2_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BL");
        int colCt09_1_TbIII_TK = HTKKFile.ColumnLettersToIndex("AQ");
        int colCt09_1_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BM");
        int colCt09_2_TbIII_TK = HTKKFile.ColumnLettersToIndex("AV");
        int colCt09_2_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BN");

        int[] cellTuKy = GeneralFunctions.ArrayCellId("G_4");
        int[] cellTuKyIsNumber = GeneralFunctions.ArrayCellId("N_4");
        int[] cellDenKy = GeneralFunctions.ArrayCellId("I_4");
        int[] cellDenKyIsNumber = GeneralFunctions.ArrayCellId("O_4");
        int colKieuKy = HTKKFile.ColumnLettersToIndex("I");
        int colKyKK = HTKKFile.ColumnLettersToIndex("J");
        int colKyKKTemp = HTKKFile.ColumnLettersToIndex("T");
        int colMaKieuKy = HTKKFile.ColumnLettersToIndex("O");


        /// <summary>
        /// Default combo cell types. initComboboxQuy and initComboboxThang replace these instances
        /// with four quarter items or twelve month items.
        /// </summary>
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        /// <summary>
        /// Set only by AutoBindData_0. Members that read it before that call throw, and those
        /// with a handler only log.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion
        #region Load_Default
        /// <summary>
        /// Binds sheet 0 defaults in a fixed order. The D_21 sub-options are opened or closed
        /// before LockUnLockCQT_II_TK reads them, so its lock flag follows the checkbox state
        /// already on the sheet. Every helper call here passes false, so text already in the rows
        /// is kept.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Must be set before ThayDoiTheoBuTruHoan_BangII_TK and _BangIII_TK below, which
                // read the table layout from this field rather than from a parameter.
                _ToKhaiInfo = ToKhaiInfo;
                SheetView sViewPhuLuc = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                //1. Thong tin phu luc
                sViewPhuLuc.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ((ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1);
                DefaultLockUnLockNopThua_2_1(sViewPhuLuc);
                //2. ThayDoi theo thong tin chung
                HTKKCMCTTinChungInfo HeaderMyTinh = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The CQT cells are overwritten only when both PeriodInfo codes are present.
                // Otherwise the values already on the sheet stay.
                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                {
                    sViewPhuLuc.Cells[cellCQTCuc[1], cellCQTCuc[0]].Value = PeriodInfo.tenCQTCapCuc;
                    sViewPhuLuc.Cells[cellMaCQTCuc[1], cellMaCQTCuc[0]].Value = PeriodInfo.maCQTCapCuc;
                    sViewPhuLuc.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Value = PeriodInfo.tenCQTQuanLy;
                    sViewPhuLuc.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Value = PeriodInfo.maCQTQuanLy;
                }
                // A missing Xa value is written as an empty string, so the cell is cleared instead
                // of keeping earlier text.
                sViewPhuLuc.Cells[cellKGTenXa[1], cellKGTenXa[0]].Value = !string.IsNullOrEmpty(PeriodInfo.TenXa) ? PeriodInfo.TenXa : "";
                sViewPhuLuc.Cells[cellKGMaXa[1], cellKGMaXa[0]].Value = !string.IsNullOrEmpty(PeriodInfo.MaXa) ? PeriodInfo.MaXa : "";

                //Thay doi theo buTruHoan 
                ThayDoiTheoBuTruHoan_BangII_TK(sViewPhuLuc, false);
                //Thay doi theo tinh/CQT
                bool isVangLai = (PeriodInfo.maCQTQuanLy != HeaderMyTinh.maCQTQuanLy);
                // Stores isVangLai as 1 or 0 in BL_9. isVangLai is true when PeriodInfo's
                // maCQTQuanLy differs from the one GetHeaderInfo returns for the mst. String !=
                // compares values, so a null on one side and text on the other also counts as
                // different.
                int[] cellTinhDangBang = GeneralFunctions.ArrayCellId("BL_9"); //hardcode
                sViewPhuLuc.Cells[cellTinhDangBang[1], cellTinhDangBang[0]].Value = isVangLai ? 1 : 0;
                // With isSet false, only rows whose column Y is empty get CQT values, so values
                // loaded from a saved declaration survive binding.
                LockUnLockCQT_II_TK(sViewPhuLuc, sInfo, PeriodInfo, isVangLai, TTinChung.mst, false);
                // Runs after the CQT step, and table III's column X follows the same D_19 state
                // used for column N above.
                ThayDoiTheoBuTruHoan_BangIII_TK(sViewPhuLuc, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Binds sheet 1. It recomputes the N_4 and O_4 numeric flags from G_4 and I_4, then resets
        /// the cell type of column J in every table row to match that row's code in column O.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sViewIV = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                string txt1 = sViewIV.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                sViewIV.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(txt1) ? 1 : 0;
                string txt2 = sViewIV.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                sViewIV.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(txt2) ? 1 : 0;
                // DataLocationTemplateRowStart is used as a 1-based row: cells are read at
                // rowCT2014 + i - 1, while SetCellTypeTheoKieuKy receives rowCT2014 + i.
                int rowCT2014 = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                //Dropdown
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    // The J text is saved before the cell type is replaced and written back
                    // afterwards, so the period value already in the row stays in the cell.
                    string kyKkTxt = sViewIV.Cells[rowCT2014 + i - 1, colKyKK - 1].Text.Trim();
                    string maKieuKyTxt = sViewIV.Cells[rowCT2014 + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewIV, maKieuKyTxt, rowCT2014 + i, colKyKK);
                    sViewIV.Cells[rowCT2014 + i - 1, colKyKK - 1].Text = kyKkTxt;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region Event_Default

        /// <summary>
        /// Handles a click on sheet 0. The idxRow and idxCol arguments are overwritten from the
        /// active cell and made 1-based, then compared with each cell's row plus 1. For example, a
        /// click on the D_21 box gives ActiveRowIndex equal to cellNopThua[1], so idxRow is
        /// cellNopThua[1] + 1 and the second exclusivity branch runs.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                idxRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                SheetView sViewPL = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int[] cellThangTinhDynamic = GeneralFunctions.ArrayCellId("D_19"); //hardcode

                // Convert.ToBoolean maps a null cell value to false, so a box that was never
                // touched reads as unticked.
                bool chckHoanThue = Convert.ToBoolean(sViewPL.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool chckNopthua = Convert.ToBoolean(sViewPL.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool chckTraTien = Convert.ToBoolean(sViewPL.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                // A box clears the other two only when it sits on the clicked row and is now
                // ticked. Unticking a box changes nothing else. For example, ticking D_30 sets
                // D_19 and D_21 to false.
                if (idxRow == cellHoanThue[1] + 1 && chckHoanThue)
                {
                    sViewPL.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                    sViewPL.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }
                if (idxRow == cellNopThua[1] + 1 && chckNopthua)
                {
                    sViewPL.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sViewPL.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }
                if (idxRow == cellTraTienNopThua[1] + 1 && chckTraTien)
                {
                    sViewPL.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sViewPL.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                }
                // Runs after the exclusivity step, so the lock state of F_24 to F_28 follows the
                // final D_21 value.
                DefaultLockUnLockNopThua_2_1(sViewPL);
                // The 1-based range runs from the D_21 row to the F_28 row, so it covers clicks on
                // D_21 and on each sub-option.
                if (idxRow >= cellNopThua[1] + 1 && idxRow <= cellNopThua2_3[1] + 1)
                {
                    LockUnLockHoanNopThua(sViewPL, idxRow);
                }
                // A click anywhere from the D_19 row to the D_30 row recomputes the CQT columns
                // with isSet true, which rewrites every row, not only the empty ones.
                if (idxRow >= cellHoanThue[1] + 1 && idxRow <= cellTraTienNopThua[1] + 1)
                {
                    HTKKCMCTTinChungInfo HeaderMyTinh = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                    bool isVangLai = (PeriodInfo.maCQTQuanLy != HeaderMyTinh.maCQTQuanLy);
                    LockUnLockCQT_II_TK(sViewPL, sInfo, PeriodInfo, isVangLai, TTinChung.mst, true);
                }
                int indxTable = GeneralFunctions.DetectIndexOfTable(sInfo, idxRow);

                // Passes deleteText true. When D_19 is unticked, the N and X text is emptied as
                // those cells return to plain text; when it is ticked, the flag goes on to
                // InsertCombobox.
                if (idxRow >= cellHoanThue[1] + 1 && idxRow <= cellTraTienNopThua[1] + 1)
                {
                    ThayDoiTheoBuTruHoan_BangII_TK(sViewPL, true);
                    ThayDoiTheoBuTruHoan_BangIII_TK(sViewPL, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 0 with 1-based iRow and iCol. An edit in certain columns of table
        /// 0 or table 2 copies that table into another through CopyTableToTable2. The chuyenKhoan
        /// and tienMat cells, found by XML path, are kept mutually exclusive.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                int indxTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);

                //Neu co lon hon 2 bang phu luc thi chinh lai cot BangII.colThirdId
                if (indxTable == 0 && (iCol == colCt05_Tb1_TK || iCol == colCt08_Tb1_TK || iCol == colCt09_Tb1_TK))
                {
                    // Maps each source column to its destination column: S goes to D, while BJ,
                    // AI, AN and AS keep their columns. The keys must stay distinct, because
                    // Dictionary.Add throws on a duplicate and the handler would then only log.
                    // This call passes 1, one past the source table index.
                    Dictionary<int, int> dicCaptureCell = new Dictionary<int, int>();
                    dicCaptureCell.Add(colCt05_Tb1_TK, colD);
                    dicCaptureCell.Add(colCt05Ma_Tb1_TK, colCt05Ma_Tb1_TK);
                    dicCaptureCell.Add(colCt08_Tb1_TK, colCt08_Tb1_TK);
                    dicCaptureCell.Add(colCt09_Tb1_TK, colCt09_Tb1_TK);
                    dicCaptureCell.Add(colCt10_Tb1_TK, colCt10_Tb1_TK);
                    Dictionary<string, int> dicPeriodRows = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sViewPL, sInfo, sInfo.Tables[0], 1, dicCaptureCell, true, ref dicPeriodRows, true);
                }
                // The same copy for table 2, triggered by AB, AY or AZ. AB goes to D, and BJ, AY,
                // AZ and BA keep their columns. It passes 3 where the table 0 call passes 1.
                if (indxTable == 2 && (iCol == colCt07_Tb2_TK || iCol == colCt12_Tb2_TK || iCol == colCt13_Tb2_TK))
                {
                    Dictionary<int, int> dicCaptureCell = new Dictionary<int, int>();
                    dicCaptureCell.Add(colCt07_Tb2_TK, colD);
                    dicCaptureCell.Add(colCt07Ma_Tb2_TK, colCt07Ma_Tb2_TK);
                    dicCaptureCell.Add(colCt12_Tb2_TK, colCt12_Tb2_TK);
                    dicCaptureCell.Add(colCt13_Tb2_TK, colCt13_Tb2_TK);
                    dicCaptureCell.Add(colCt14_Tb2_TK, colCt14_Tb2_TK);
                    Dictionary<string, int> dicPeriodRows = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sViewPL, sInfo, sInfo.Tables[2], 3, dicCaptureCell, true, ref dicPeriodRows, true);
                }

                // Both cells are looked up by exact XML path. If either is missing, FirstOrDefault
                // gives null and the lines below throw. That is logged after any table copy above
                // has already run.
                HTKKCMCCellInfo CellTKChuyenKhoan = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/chuyenKhoan");
                HTKKCMCCellInfo CellTKTienMat = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/tienMat");
                // CellTemplate indices are 1-based, hence the -1 when reading cells and the direct
                // comparison with iRow and iCol.
                bool chuyenKhoan = Convert.ToBoolean(sViewPL.Cells[CellTKChuyenKhoan.CellTemplate.RowIndex - 1, CellTKChuyenKhoan.CellTemplate.ColIndex - 1].Value);
                bool tienMat = Convert.ToBoolean(sViewPL.Cells[CellTKTienMat.CellTemplate.RowIndex - 1, CellTKTienMat.CellTemplate.ColIndex - 1].Value);
                // The other box is cleared only when the edited box is now ticked.
                if (iRow == CellTKChuyenKhoan.CellTemplate.RowIndex && iCol == CellTKChuyenKhoan.CellTemplate.ColIndex && chuyenKhoan)
                {
                    sViewPL.Cells[CellTKTienMat.CellTemplate.RowIndex - 1, CellTKTienMat.CellTemplate.ColIndex - 1].Value = false;
                }
                if (iRow == CellTKTienMat.CellTemplate.RowIndex && iCol == CellTKTienMat.CellTemplate.ColIndex && tienMat)
                {
                    sViewPL.Cells[CellTKChuyenKhoan.CellTemplate.RowIndex - 1, CellTKChuyenKhoan.CellTemplate.ColIndex - 1].Value = false;
                }
                // A change to either cell triggers a lock pass over the whole declaration, with -1
                // passed for both row and column.
                if ((iRow == CellTKChuyenKhoan.CellTemplate.RowIndex && iCol == CellTKChuyenKhoan.CellTemplate.ColIndex) || (iRow == CellTKTienMat.CellTemplate.RowIndex && iCol == CellTKTienMat.CellTemplate.ColIndex))
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];
                if (iCol == cellTuKy[0] + 1 && iRow == cellTuKy[1] + 1)
                {
                    string txt1 = sViewPL.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                    sViewPL.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(txt1) ? 1 : 0;
                }
                if (iCol == cellDenKy[0] + 1 && iRow == cellDenKy[1] + 1)
                {
                    string txt2 = sViewPL.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                    sViewPL.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(txt2) ? 1 : 0;
                }
                //Ky
                if (iCol == colKieuKy)
                {
                    sViewPL.Cells[(int)iRow - 1, colKyKK - 1].Text = "";
                    string maKieuKyTxt = sViewPL.Cells[(int)iRow - 1, colMaKieuKy - 1].Text;
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKyTxt, (int)iRow, colKyKK);
                }
                if (iCol == colKieuKy || iCol == colKyKK)
                {
                    TaoKyThueNgayThang(sViewPL, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds a combo of Q1 to Q4, with the item data equal to the display text.
        /// </summary>
        void initComboboxQuy()
        {
            comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            string[] listChuongQuyData = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                listChuongQuyData[i - 1] = "Q" + i.ToString();
            }
            comboQuy.ItemData = listChuongQuyData;
            comboQuy.Items = listChuongQuyData;
        }
        /// <summary>
        /// Builds a combo of month numbers 1 to 12 as unpadded strings ("1", not "01"), with the
        /// item data equal to the text.
        /// </summary>
        void initComboboxThang()
        {
            comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            string[] listChuongThangData = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                listChuongThangData[i - 1] = i.ToString();
            }
            comboThang.ItemData = listChuongThangData;
            comboThang.Items = listChuongThangData;
        }
        #endregion
        #region Export_Default
        /// <summary>
        /// Writes PeriodInfo's TenXa and MaXa into the tenXa and maXa header nodes of the exported
        /// XML. A node that does not exist is skipped, not created.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                XmlNode xmlTinhXa = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/tenXa");
                XmlNode xmlMaXa = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maXa");
                if (xmlTinhXa != null)
                    xmlTinhXa.InnerText = PeriodInfo.TenXa;
                if (xmlMaXa != null)
                    xmlMaXa.InnerText = PeriodInfo.MaXa;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Import_Default
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }

        /// <summary>
        /// Works on whichever sheet is active after an Excel import, using table 0 of that sheet's
        /// info. First, each row's period text moves from staging column T into J once J's cell
        /// type matches the O code. Then P to S are derived for every row.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int indSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[indSheet];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int rowCT2014 = tInfo.Location.DataLocationTemplateRowStart;
                SheetView sViewIV = winFpSpread.ActiveSheet;
                //Dropdown
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    string kyKkTxt = sViewIV.Cells[rowCT2014 + i - 1, colKyKKTemp - 1].Text.Trim();
                    string maKieuKyTxt = sViewIV.Cells[rowCT2014 + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewIV, maKieuKyTxt, rowCT2014 + i, colKyKK);
                    sViewIV.Cells[rowCT2014 + i - 1, colKyKK - 1].Text = kyKkTxt;
                }

                //Tao Tu ngay - den ngay  theo KK
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    // A separate second loop, so every J value is in place before any dates are
                    // built. If one row throws, for example a Q value without a slash, the
                    // remaining rows are skipped and the error is only logged.
                    TaoKyThueNgayThang(sViewIV, rowCT2014 + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills P (start date), Q (end date), R and S for the 1-based row iRow from the period
        /// text in J, read according to the type code in O. An empty J, a text that does not form a
        /// valid date for its type, or an unknown code leaves all four cells untouched. There is no
        /// handler here, so exceptions reach the caller.
        /// </summary>
        public void TaoKyThueNgayThang(SheetView sViewPL, int iRow)
        {
            int tuNgay = HTKKFile.ColumnLettersToIndex("P");
            int denNgay = HTKKFile.ColumnLettersToIndex("Q");
            int kyThue = HTKKFile.ColumnLettersToIndex("R");
            int kyKeKhai = HTKKFile.ColumnLettersToIndex("S");

            string maKieuky = sViewPL.Cells[iRow - 1, colMaKieuKy - 1].Text.Trim();
            string kyKhaiThue = sViewPL.Cells[iRow - 1, colKyKK - 1].Text.Trim();
            if (string.IsNullOrEmpty(kyKhaiThue))
                return;

            //format dateTime
            switch (maKieuky)
            {
                // M expects MM/yyyy text. It is prefixed with 01/ to form a full date, and a
                // DateTime.MinValue result from ConvertToDateTime is treated as invalid input.
                case "M":
                    // validate mm/yyyy
                    if (ConvertHelpers.ConvertToDateTime("01/" + kyKhaiThue, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    else
                    {
                        // The end date is the first of the month plus one month minus one day, so
                        // month 02 of a leap year ends on day 29 and month 04 on day 30. R and S
                        // keep the original MM/yyyy text.
                        sViewPL.Cells[iRow - 1, tuNgay - 1].Text = DateTime.ParseExact("01/" + kyKhaiThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, denNgay - 1].Text = DateTime.ParseExact("01/" + kyKhaiThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, kyThue - 1].Text = kyKhaiThue;
                        sViewPL.Cells[iRow - 1, kyKeKhai - 1].Text = kyKhaiThue;
                        break;
                    }
                // D expects dd/MM/yyyy text. Start and end are the same day, and R and S get that
                // day's MM/yyyy.
                case "D":
                    // validate dd/mm/yyyy
                    if (ConvertHelpers.ConvertToDateTime(kyKhaiThue, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    else
                    {
                        sViewPL.Cells[iRow - 1, tuNgay - 1].Text = kyKhaiThue;
                        sViewPL.Cells[iRow - 1, denNgay - 1].Text = kyKhaiThue;
                        sViewPL.Cells[iRow - 1, kyThue - 1].Text = ConvertHelpers.ConvertToDateTime(kyKhaiThue, "dd/MM/yyyy").ToString("MM/yyyy");
                        sViewPL.Cells[iRow - 1, kyKeKhai - 1].Text = ConvertHelpers.ConvertToDateTime(kyKhaiThue, "dd/MM/yyyy").ToString("MM/yyyy");
                        break;
                    }
                // Y expects yyyy text. The start is 01/01 of that year, and the end is 01/12 plus
                // one month minus one day, i.e. day 31 of month 12. R becomes 01/ and S becomes
                // 12/, each followed by the year.
                case "Y":
                    // validate yyyy
                    if (ConvertHelpers.ConvertToDateTime("01/01/" + kyKhaiThue, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    else
                    {
                        sViewPL.Cells[iRow - 1, tuNgay - 1].Text = DateTime.ParseExact("01/01/" + kyKhaiThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, denNgay - 1].Text = DateTime.ParseExact("01/12/" + kyKhaiThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, kyThue - 1].Text = "01/" + kyKhaiThue;
                        sViewPL.Cells[iRow - 1, kyKeKhai - 1].Text = "12/" + kyKhaiThue;
                        break;
                    }
                // Q expects QN/yyyy text. The quarter's first month is N*3-2, left-padded to two
                // digits: Q3 gives 3*3-2 = 7, so "07". That month only checks that the text forms
                // a real date. The written start comes from GetNgayDauQuy, and the end is that
                // date plus three months minus one day. Text without a slash makes Split('/')[1]
                // throw.
                case "Q":
                    //validate QQQ/yyyy
                    string thangDauQuy = (ConvertHelpers.ConvertToInt(kyKhaiThue.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0');
                    if (ConvertHelpers.ConvertToDateTime("01/" + thangDauQuy + "/" + kyKhaiThue.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        return;
                    }
                    else
                    {
                        sViewPL.Cells[iRow - 1, tuNgay - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(kyKhaiThue.Split('/')[0].Replace("Q", "")), int.Parse(kyKhaiThue.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, denNgay - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(kyKhaiThue.Split('/')[0].Replace("Q", "")), int.Parse(kyKhaiThue.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, kyThue - 1].Text = kyKhaiThue;
                        sViewPL.Cells[iRow - 1, kyKeKhai - 1].Text = kyKhaiThue;
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        #region Validate_Default
        /// <summary>
        /// Reports the data as valid for every input.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Validates sheet 0 and colours its tab. The tab turns pink if any check fails; otherwise
        /// the level stored in levelWarning under key 0 decides between yellow (1) and white. The
        /// messages come from column E of the last sheet, zero-based rows 17 to 20.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sViewMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                int colMessage = HTKKFile.ColumnLettersToIndex("E") - 1;
                string msgSoTien09 = sViewMessage.Cells[17, colMessage].Text;
                string msgMaSoThue = sViewMessage.Cells[18, colMessage].Text;
                string msgSoTien13 = sViewMessage.Cells[19, colMessage].Text;
                string msgNgay = sViewMessage.Cells[20, colMessage].Text;
                int colCt08 = HTKKFile.ColumnLettersToIndex("AI");
                int colCt09 = HTKKFile.ColumnLettersToIndex("AN");
                int colMst = HTKKFile.ColumnLettersToIndex("D");
                int colCt12 = HTKKFile.ColumnLettersToIndex("AY");
                int colCt13 = HTKKFile.ColumnLettersToIndex("AZ");
                int colNgay = HTKKFile.ColumnLettersToIndex("AW");
                int level = 0;
                // TryGetValue leaves level at 0 when the key is missing. The local is not written
                // back to levelWarning.
                levelWarning.TryGetValue(0, out level);

                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    double soTien08 = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowStart + i, colCt08 - 1].Value);
                    double soTien09 = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowStart + i, colCt09 - 1].Value);
                    // Each cell's previous mark is removed before it is checked again, so a
                    // corrected value loses its highlight on the next run.
                    HTKKFile.RemoveValidate(sViewPL, rowStart + i, colCt09 - 1, false);
                    // Table 0 rule: the AN value must not be less than the AI value. Both are
                    // converted with ConvertToDouble.
                    if (soTien09 < soTien08)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL, rowStart + i, colCt09 - 1, msgSoTien09, 0);
                        level = 2;
                    }
                }

                tInfo = sInfo.Tables[2];
                rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    string mst = sViewPL.Cells[rowStart + i, colMst - 1].Text;
                    double soTien12 = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowStart + i, colCt12 - 1].Value);
                    double soTien13 = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowStart + i, colCt13 - 1].Value);
                    string ngay = sViewPL.Cells[rowStart + i, colNgay - 1].Text;
                    // Table 2 rules: a non-empty mst in D must pass CheckMaSoThue after trimming;
                    // the AZ value must not exceed the AY value; and a non-empty date in AW must
                    // parse as dd/MM/yyyy and not fall before the bound parsed below.
                    HTKKFile.RemoveValidate(sViewPL, rowStart + i, colMst - 1, false);
                    HTKKFile.RemoveValidate(sViewPL, rowStart + i, colCt13 - 1, false);
                    HTKKFile.RemoveValidate(sViewPL, rowStart + i, colNgay - 1, false);
                    if (!string.IsNullOrEmpty(mst) && !ValidateBase.CheckMaSoThue(mst.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL, rowStart + i, colMst - 1, msgMaSoThue, 0);
                        level = 2;
                    }
                    if (soTien13 > soTien12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL, rowStart + i, colMst - 1, msgSoTien13, 0);
                        level = 2;
                    }
                    if (!string.IsNullOrEmpty(ngay))
                    {
                        DateTime ngayValue;
                        bool ngayHopLe = HTKKFormater.IsDateTime(ngay, "dd/MM/yyyy", out ngayValue)
                            && ngayValue >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture);
                        if (!ngayHopLe)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPL, rowStart + i, colNgay - 1, msgNgay, 0);
                            level = 2;
                        }
                    }
                }

                // Tab 0 colour: level 2 gives pink, level 1 gives yellow, and any other value
                // gives white.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet 1. Each non-empty text in column D of table 0 must parse as dd/MM/yyyy,
        /// and a failing cell is flagged with message 0071. If sheet info 1 or its first table is
        /// null, no cell is checked and the tab colour comes from the stored level alone.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewIV = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                int colNgay = HTKKFile.ColumnLettersToIndex("D") - 1;
                string msgNgay = HTKKFile.GetMessage("0071");
                if (sInfo != null)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    if (tInfo != null)
                    {
                        int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                        for (int i = 0; i < tInfo.RowsValues.Count; i++)
                        {
                            string ngay = sViewIV.Cells[rowStart + i, colNgay].Text;
                            HTKKFile.RemoveValidate(sViewIV, rowStart + i, colNgay, false);
                            if (!string.IsNullOrEmpty(ngay))
                            {
                                DateTime ngayValue;
                                if (!HTKKFormater.IsDateTime(ngay, "dd/MM/yyyy", out ngayValue))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewIV, rowStart + i, colNgay, msgNgay, 0);
                                    level = 2;
                                }
                            }
                        }
                    }
                }

                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets the BJ_15 flag from the ToKhaiInfo passed in, using the same rule as
        /// AutoBindData_0.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ((ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same flag, but from the info stored at bind time. Before AutoBindData_0 it throws and
        /// only logs.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ((_ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Custome_Default
        /// <summary>
        /// If the first data row of table 0 has S locked, columns S and BJ go to
        /// SetAllValueInRowSame_Table. Columns Y, BK, AB and BM go to it in the same way when the
        /// first row's Y is locked. ThayDoiTheoBuTruHoan_BangII_TK and LockUnLockCQT_II_TK set
        /// those locks. Returns false only when an exception was logged.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[0];

                #region set Master Combobox
                //col05: Tinh/06_1: CQT
                List<int> lstTinhCQTTb1 = new List<int>();
                lstTinhCQTTb1.Add(colCt05_Tb1_TK); //05
                lstTinhCQTTb1.Add(colCt05Ma_Tb1_TK); //05Ma
                HTKKCMCTableInfo tabTb1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowCT2014 = tabTb1.Location.DataLocationTemplateRowStart;
                // Only the first data row's lock state is checked and taken for the whole column,
                // because the lock methods above give each row the same setting.
                bool lockedFirstCellTinhCat5 = sViewPL.Cells[rowCT2014 - 1, colCt05_Tb1_TK - 1].Locked;
                if (lockedFirstCellTinhCat5)
                    GeneralFunctions.SetAllValueInRowSame_Table(sViewPL, tabTb1, lstTinhCQTTb1, lockedFirstCellTinhCat5, false);
                //col06_1
                List<int> lstCQTTb1 = new List<int>();
                lstCQTTb1.Add(colCt06_1_Tb1_TK); //06_1
                lstCQTTb1.Add(colCt06_1_Ma_Tb1_TK); //06_1Ma
                lstCQTTb1.Add(colCt06_2_Tb1_TK); //06_2
                lstCQTTb1.Add(colCt06_2_Ma_Tb1_TK); //06_2Ma
                bool lockedFirstCellCQTCat7 = sViewPL.Cells[rowCT2014 - 1, colCt06_1_Tb1_TK - 1].Locked;
                if (lockedFirstCellCQTCat7)
                    GeneralFunctions.SetAllValueInRowSame_Table(sViewPL, tabTb1, lstCQTTb1, lockedFirstCellCQTCat7, false);
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// D_21 unticked: calls LockUnLockCol on F_24, F_26 and F_28 with both boolean arguments
        /// true. D_21 ticked: calls it with both false, which opens the sub-options.
        /// </summary>
        public void DefaultLockUnLockNopThua_2_1(SheetView sView)
        {
            try
            {
                bool chckNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                if (chckNopThua)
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
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Keeps one sub-option ticked. Ticking D_21 ticks F_24 and clears F_26 and F_28, and
        /// ticking any sub-option clears the other two. iRow is 1-based, and since each box sits on
        /// its own row, only the clicked box's branch can run, and only when that box is now
        /// ticked.
        /// </summary>
        public void LockUnLockHoanNopThua(SheetView sView, int iRow)
        {
            try
            {
                bool cellNopThuaChk = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool cellNopThua2_1Chk = Convert.ToBoolean(sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value);
                bool cellNopThua2_2Chk = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                bool cellNopThua2_3Chk = Convert.ToBoolean(sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value);
                if (iRow == cellNopThua[1] + 1 && cellNopThuaChk)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = true;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }
                if (iRow == cellNopThua2_1[1] + 1 && cellNopThua2_1Chk)
                {
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }
                if (iRow == cellNopThua2_2[1] + 1 && cellNopThua2_2Chk)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }
                if (iRow == cellNopThua2_3[1] + 1 && cellNopThua2_3Chk)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Fills and locks the CQT columns Y, BK, AB and BM in every row of table 0. When isVangLai
        /// is true, the values come from PeriodInfo, with tenCQTCapCuc looked up from maCQTCapCuc;
        /// otherwise they come from GetHeaderInfo for the mst. isSet true rewrites every row, and
        /// false fills only rows whose Y is empty.
        /// </summary>
        public void LockUnLockCQT_II_TK(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, bool isVangLai, string mst, bool isSet)
        {
            try
            {
                HTKKCMCTTinChungInfo HeaderMyTinh = GeneralFunctions.GetHeaderInfo(mst, true);
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int rowCT2014 = sInfo.Tables[0].Location.DataLocationTemplateRowStart;

                //Flag
                bool cellHoanThueChk = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool cellNopThuaChk = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool cellTraTienNopThuaChk = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                bool cellNopThua2_1Chk = Convert.ToBoolean(sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value);
                bool cellNopThua2_2Chk = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                bool cellNopThua2_3Chk = Convert.ToBoolean(sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value);

                if (isVangLai)
                {
                    // When isVangLai is true, the lock flag is false only while F_26 is ticked, so
                    // that sub-option alone opens Y and AB.
                    bool chckDb1_2014 = !cellNopThua2_2Chk;
                    string tenCQTCapCuc = "";
                    // An empty maCQTCapCuc leaves the name empty instead of looking it up.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                        tenCQTCapCuc = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(PeriodInfo.maCQTCapCuc, false);
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string txtMaCQT_2014_Table2 = sView.Cells[rowCT2014 + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        if (isSet || (!isSet && string.IsNullOrEmpty(txtMaCQT_2014_Table2)))
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, tenCQTCapCuc, PeriodInfo.maCQTCapCuc, PeriodInfo.tenCQTQuanLy, PeriodInfo.maCQTQuanLy, rowCT2014 + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);
                        GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt06_1_Tb1_TK, chckDb1_2014, false);
                        GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt06_2_Tb1_TK, chckDb1_2014, false);
                    }
                }
                else
                {
                    // Otherwise Y and AB open when D_19, D_30 or F_26 is ticked. They stay locked
                    // in every other state, including F_24 or F_28 ticked alone.
                    bool chckDb1_2014 = !(cellHoanThueChk || cellTraTienNopThuaChk || cellNopThua2_2Chk);
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string txtMaCQT_2014_Table2 = sView.Cells[rowCT2014 + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        if (isSet || (!isSet && string.IsNullOrEmpty(txtMaCQT_2014_Table2)))
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, HeaderMyTinh.tenCQTCapCuc, HeaderMyTinh.maCQTCapCuc, HeaderMyTinh.tenCQTQuanLy, HeaderMyTinh.maCQTQuanLy, rowCT2014 + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);
                        GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt06_1_Tb1_TK, chckDb1_2014, false);
                        GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt06_2_Tb1_TK, chckDb1_2014, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void kyThueUpsert00(HTKKCMCSheetInfo sInfo)
        {
        }
        #endregion
        #region Modul 
        /// <summary>
        /// Switches table 0 on sheet 0 according to the D_19 tick. Ticked: N becomes a combo of 557
        /// and 757, S receives the value stored under key 1001 in the dictionary GetDMFromCombobox
        /// reads from the first row's S cell (empty if absent), BJ gets 1001, and S is locked.
        /// Unticked: N becomes plain text, emptied when deleteText is true, and S is opened.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangII_TK(SheetView sView, bool deleteText)
        {
            FarPoint.Win.Spread.CellType.TextCellType txtCellType = new TextCellType();
            int[] cellTinhDynamic = GeneralFunctions.ArrayCellId("D_19"); //hardcode
            int colTinhCat5 = HTKKFile.ColumnLettersToIndex("N");
            bool chckBTru = Convert.ToBoolean(sView.Cells[cellTinhDynamic[1], cellTinhDynamic[0]].Value);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowCT2014 = tInfo.Location.DataLocationTemplateRowStart;
            if (chckBTru)
            {
                Dictionary<string, string> dicCellTypeChuong = DicCellTypeChuong();
                string KeyFind = "1001";
                // The text is read once from the first data row's combo and written to every row,
                // so all rows get the same 1001 entry.
                Dictionary<string, string> dicDMHC = GeneralFunctions.GetDMFromCombobox(sView, rowCT2014, colCt05_Tb1_TK);
                string CBTextdefault = dicDMHC.ContainsKey(KeyFind) ? dicDMHC[KeyFind] : "";
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, rowCT2014 + i, colTinhCat5, dicCellTypeChuong, deleteText);
                    sView.Cells[rowCT2014 + i - 1, colCt05_Tb1_TK - 1].Text = CBTextdefault;
                    sView.Cells[rowCT2014 + i - 1, colCt05Ma_Tb1_TK - 1].Text = KeyFind;
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt05_Tb1_TK, true, false);
                }
            }
            else
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    sView.Cells[rowCT2014 + i - 1, colTinhCat5 - 1].CellType = txtCellType;
                    if (deleteText)
                        sView.Cells[rowCT2014 + i - 1, colTinhCat5 - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt05_Tb1_TK, false, false);
                }
            }
        }
        /// <summary>
        /// Builds a new two-entry map on each call, with each code as both key and value.
        /// </summary>
        public Dictionary<string, string> DicCellTypeChuong()
        {
            return new Dictionary<string, string>() { 
                {"557", "557"},
                {"757", "757"},
            };
        }

        /// <summary>
        /// Applies the same D_19 switch to column X of table III, which is found by TablePath.
        /// Ticked: X becomes the 557/757 combo in every row. Unticked: X becomes plain text and is
        /// emptied when deleteText is true.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangIII_TK(SheetView sView, bool deleteText)
        {
            FarPoint.Win.Spread.CellType.TextCellType txtCellType = new TextCellType();
            int[] cellTinhDynamic = GeneralFunctions.ArrayCellId("D_19"); //hardcode
            int colTinhCat57 = HTKKFile.ColumnLettersToIndex("X");
            bool chckBTru = Convert.ToBoolean(sView.Cells[cellTinhDynamic[1], cellTinhDynamic[0]].Value);
            int indTbNopThua = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[indTbNopThua];
            int rowCT2014 = tInfo.Location.DataLocationTemplateRowStart;
            if (chckBTru)
            {
                Dictionary<string, string> dicCellTypeChuong = DicCellTypeChuong();
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, rowCT2014 + i, colTinhCat57, dicCellTypeChuong, deleteText);
                }
            }
            else
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    sView.Cells[rowCT2014 + i - 1, colTinhCat57 - 1].CellType = txtCellType;
                    if (deleteText)
                        sView.Cells[rowCT2014 + i - 1, colTinhCat57 - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt05_Tb1_TK, false, false);
                }
            }
        }
        /// <summary>
        /// Fills table III columns AF, BK, AM and BL from GetHeaderInfo for the mst, and opens AF
        /// and AM. A negative iRow covers every row of the table; otherwise only that 1-based row
        /// changes.
        /// </summary>
        public void ThayDoiCQTTheoTTinChung_BangIII_TK(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int iRow)
        {
            int indTbNopThua = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[indTbNopThua];
            int rowCT2014 = tInfo.Location.DataLocationTemplateRowStart;

            HTKKCMCTTinChungInfo HeaderMyTinh = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            if (iRow < 0)
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, HeaderMyTinh.tenCQTCapCuc, HeaderMyTinh.maCQTCapCuc, HeaderMyTinh.tenCQTQuanLy, HeaderMyTinh.maCQTQuanLy, rowCT2014 + i, colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK, colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt08_1_TbIII_TK, false, false);
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt08_2_TbIII_TK, false, false);
                }
            }
            else
            {
                GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, HeaderMyTinh.tenCQTCapCuc, HeaderMyTinh.maCQTCapCuc, HeaderMyTinh.tenCQTQuanLy, HeaderMyTinh.maCQTQuanLy, iRow, colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK, colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_1_TbIII_TK, false, false);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_2_TbIII_TK, false, false);
            }
        }
        /// <summary>
        /// Reads each row's BK and BL codes and passes them to ThayDoiTinhTheoCQTDangBang2 with AQ,
        /// BM, AV and BN as the target columns, then opens AQ and AV. A negative iRow covers all
        /// table III rows; otherwise only that 1-based row changes. awaySet is passed through
        /// unchanged.
        /// </summary>
        public void ThayDoiTinhTheoCQT_BangIII_TK(SheetView sView, bool awaySet, int iRow)
        {
            HTKKCMCSheetInfo sInfo = _ToKhaiInfo.SheetInfos[0];

            int indTbNopThua = sInfo.Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tInfo = _ToKhaiInfo.SheetInfos[0].Tables[indTbNopThua];
            int rowCT2014 = tInfo.Location.DataLocationTemplateRowStart;
            string maCQTatIV08_1, maCQTatIV08_2;
            if (iRow < 0)
            {
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    maCQTatIV08_1 = sView.Cells[rowCT2014 + i - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                    maCQTatIV08_2 = sView.Cells[rowCT2014 + i - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();

                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maCQTatIV08_1, maCQTatIV08_2, sView, colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, rowCT2014 + i, awaySet);
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt09_1_TbIII_TK, false, false);
                    GeneralFunctions.LockUnLockCol(sView, rowCT2014 + i, colCt09_2_TbIII_TK, false, false);
                }
            }
            else
            {
                maCQTatIV08_1 = sView.Cells[iRow - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                maCQTatIV08_2 = sView.Cells[iRow - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();

                GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maCQTatIV08_1, maCQTatIV08_2, sView, colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, iRow, awaySet);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_1_TbIII_TK, false, false);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_2_TbIII_TK, false, false);
            }
        }
        #endregion
        #region Buttin Click
        /// <summary>
        /// Uses the active cell, not the arguments. ActiveRowIndex is zero-based, so 4 is the fifth
        /// row, and a click there passes the named .xls file to ShowBangKe.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int ctSel = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rwSel = winFpSpread.ActiveSheet.ActiveRowIndex;
                int shSel = winFpSpread.ActiveSheetIndex;
                if (rwSel == 4) //Button 'Chi tiet'
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_DNXLNT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
