/*
 * Runs the personal income tax finalization workbook: the main sheet (0) and appendices 05-1, 05-2
 * and 05-3 (sheets 1 to 3). It reacts to bind, cell-change, click and import events and validates
 * rows before the declaration is accepted. Dependant rows in 05-3 are keyed by MST: an edit of the
 * MST or change-month columns there recomputes that row's month count and flags, sums the months
 * into the 05-1 rows with the same MST, copies computed columns into editable ones, re-locks cells
 * and pushes the 05-1 total to the main sheet. Rows passed between methods are 1-based sheet rows,
 * while cell access is 0-based, so most accesses subtract 1. The stored period and declaration
 * come from AutoBindData_0, and the previous 05-3 MST comes from CellClick_3; both are shared
 * state for later handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance serves one open declaration. It keeps the period and declaration handed to
    /// AutoBindData_0, the previous 05-3 MST, and column numbers resolved once when the instance is
    /// created. Most public methods carry a number suffix that matches the Sheets index they work
    /// on, for example 1 for appendix 05-1 and 3 for appendix 05-3. Each public method catches and
    /// logs its own exceptions, so a failure part way through leaves the sheet partly updated
    /// instead of reaching the caller.
    /// </summary>
    public class PersonalIncomeTaxSheetBinder2
    {

        #region Fields
        /// <summary>
        /// Validate_1 compares this with the type text in column G of 05-1, matching exactly.
        /// batBuocNhapHoChieuCccd compares it ignoring case, as one of the two types accepted when
        /// the resident-abroad flag is clear.
        /// </summary>
        private const string CMND = "CMND";
        /// <summary>
        /// This is the code form of the same type. From 2024 on, Validate_2 compares it with the
        /// ct09a_ma cell of appendix 05-2.
        /// </summary>
        private const string MA_CMND = "01";

        /// <summary>
        /// Stays empty until CellClick_3 records the MST shown in column E of a clicked 05-3 row.
        /// CellChange_3 reads it for its second refresh pass, then overwrites it with a newly typed
        /// MST. A single value is shared by all rows, so it reflects the most recent click or MST
        /// edit, on whichever row that was.
        /// </summary>
        private string _valueMstOld_PL01_3 = "";
        /// <summary>
        /// ArrayCellId returns [column, row], so cells are addressed as Cells[id[1], id[0]].
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_5");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("AG_5");

        /// <summary>
        /// SetValueCt17_TK overwrites this main-sheet cell, so anything typed there is replaced the
        /// next time the 05-1 total is refreshed.
        /// </summary>
        private int[] cellCt17_TK = GeneralFunctions.ArrayCellId("U_49");
        private int[] cellCt17Formualar_TK = GeneralFunctions.ArrayCellId("AV_3");

        /// <summary>
        /// ColumnLettersToIndex is 1-based. Each use subtracts 1 before indexing Cells.
        /// </summary>
        int colCt07_PL_05_1 = HTKKFile.ColumnLettersToIndex("D");
        /// <summary>
        /// Column E of 05-1 holds the MST that links a person to dependant rows in 05-3.
        /// CellChange_1, UpdateToKhaiVaPL05_1 and the 05-3 refresh all find 05-1 rows by this
        /// column's text.
        /// </summary>
        int colCt08_PL_05_1 = HTKKFile.ColumnLettersToIndex("E");
        int colCt09a_PL_05_1 = HTKKFile.ColumnLettersToIndex("G");
        int colCt09aMa_PL_05_1 = HTKKFile.ColumnLettersToIndex("BE");
        int colCt09_PL_05_1 = HTKKFile.ColumnLettersToIndex("H");
        int colCt10_PL_05_1 = HTKKFile.ColumnLettersToIndex("I");
        int colCt11_PL_05_1 = HTKKFile.ColumnLettersToIndex("K");
        int colCt12_PL_05_1 = HTKKFile.ColumnLettersToIndex("M");
        int colCt13_PL_05_1 = HTKKFile.ColumnLettersToIndex("O");
        int colCt14_PL_05_1 = HTKKFile.ColumnLettersToIndex("Q");
        int colCt15_PL_05_1 = HTKKFile.ColumnLettersToIndex("S");
        int colCt16_PL_05_1 = HTKKFile.ColumnLettersToIndex("U");
        /// <summary>
        /// W is the editable column 17 and BI is its computed counterpart. SetValueCt17_PL_05_1
        /// copies BI into W, and Validate_1 rejects a W greater than BI.
        /// </summary>
        int colCt17_PL_05_1 = HTKKFile.ColumnLettersToIndex("W");
        int colCt17Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BI");
        int colCt20_PL_05_1 = HTKKFile.ColumnLettersToIndex("AC");
        int colCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");
        int colCt23_PL_05_1 = HTKKFile.ColumnLettersToIndex("AI");
        /// <summary>
        /// Each editable column here (AK for 24, AM for 25) has a computed partner on the right of
        /// the sheet (BJ, BK). Recalculation copies the partner's Value into the editable cell, so
        /// a hand-typed value survives only until one of the trigger columns changes again.
        /// </summary>
        int colCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
        int colCt24Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BJ");
        int colCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AM");
        int colCt25Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BK");
        /// <summary>
        /// BF receives the dependant total from Cot16VaTongSoTienNPT_PL_05_1. The dependant count
        /// goes to column U, next to it in meaning.
        /// </summary>
        int colTongGiaTriNPT_PL_05_1 = HTKKFile.ColumnLettersToIndex("BF");
        int colBieuThucLuyTien_PL_05_1 = HTKKFile.ColumnLettersToIndex("BH");

        /// <summary>
        /// Columns of appendix 05-2. Validate_2 clears and marks these cells, but reads the values
        /// it checks through the row's Path names, not through these numbers.
        /// </summary>
        int colCt07_PL_05_2 = HTKKFile.ColumnLettersToIndex("D");
        int colCt08_PL_05_2 = HTKKFile.ColumnLettersToIndex("E");
        int colCt09a_PL_05_2 = HTKKFile.ColumnLettersToIndex("G");
        int colCt09_PL_05_2 = HTKKFile.ColumnLettersToIndex("H");
        int colCt12_PL_05_2 = HTKKFile.ColumnLettersToIndex("M");
        int colCt13_PL_05_2 = HTKKFile.ColumnLettersToIndex("P");
        int colCt14_PL_05_2 = HTKKFile.ColumnLettersToIndex("R");
        int colCt15_PL_05_2 = HTKKFile.ColumnLettersToIndex("T");
        int colCt16_PL_05_2 = HTKKFile.ColumnLettersToIndex("V");

        /// <summary>
        /// Columns of appendix 05-3. E holds the MST, S and U hold the two change months as
        /// MM/yyyy, and K holds a second identifier that is checked like an MST.
        /// </summary>
        int colCt7_PL_05_3 = HTKKFile.ColumnLettersToIndex("C");
        int colCt08_PL_05_3 = HTKKFile.ColumnLettersToIndex("E");
        int colCt9_PL_05_3 = HTKKFile.ColumnLettersToIndex("G");
        int colCt10_PL_05_3 = HTKKFile.ColumnLettersToIndex("I");
        int colCt11_PL_05_3 = HTKKFile.ColumnLettersToIndex("K");
        int colCt12_PL_05_3 = HTKKFile.ColumnLettersToIndex("M");
        int colCt12Ma_PL_05_3 = HTKKFile.ColumnLettersToIndex("AJ");
        int colCt13_PL_05_3 = HTKKFile.ColumnLettersToIndex("O");
        int colCt14_PL_05_3 = HTKKFile.ColumnLettersToIndex("Q");
        int colCt14Ma_PL_05_3 = HTKKFile.ColumnLettersToIndex("AI");
        int colCt15_PL_05_3 = HTKKFile.ColumnLettersToIndex("S");
        int colCt16_PL_05_3 = HTKKFile.ColumnLettersToIndex("U");
        /// <summary>
        /// AG and AH receive the out-of-period flags written by
        /// TinhCot15VaCot16VaSoTienNPTTuPL_05_3. Validate_3 finds the flags' positions in the row
        /// values through these column numbers.
        /// </summary>
        int colCt15ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AG");
        int colCt16ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AH");
        private string mst_PL05_3 = "";

        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion

        #region Phụ lục 05-1/TNCN-QTT
        /// <summary>
        /// Takes the main sheet as sView. Besides storing the period and declaration for later
        /// handlers, it fills the H_5 and AG_5 cells. Any exception, for example from a null
        /// PeriodInfo, is logged and not rethrown.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // These fields are used later by handlers and refresh methods that take no period
                // argument. They stay null until this method runs.
                _PeriodInfo = PeriodInfo;
                _ToKhaiInfo = ToKhaiInfo;
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // The name and code are written only when a finalization code exists.
                    // Otherwise the cells keep what they had.
                    sView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Binds appendix 05-1. It writes the period's month count to AX_5, then walks the table
        /// rows in order. For each row it applies the radio-driven lock on O and AI and the
        /// tick-driven lock on AK and AM, then recomputes AO together with the AQ lock. Each row is
        /// passed as the 1-based sheet row rowStart + i.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheets[1] is appendix 05-1. Both AX_5 and the data rows live on it.
                SheetView sView = winFpSpread.Sheets[1];
                int[] cellAX_5 = GeneralFunctions.ArrayCellId("AX_5");
                // Cell AX_5 receives the inclusive month count of the period. For example, 01/2024
                // to 12/2024 gives 12.
                int tongSoThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                sView.Cells[cellAX_5[1], cellAX_5[0]].Value = tongSoThang;
                // Table 0 of sheet info 1 is the repeating data block.
                // DataLocationTemplateRowStart is used throughout as the 1-based sheet row of its
                // first data row, which is why cell access subtracts 1.
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // Every data row is re-locked and recalculated on bind, so that saved data
                    // shows the correct editable state.
                    LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                    LockUnlockCol24Col25_PL05_1(sView, rowStart + i);
                    TinhChiTieu26_27_PL05_1(sView, rowStart + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Appendix 05-2 has nothing to bind. The try block is empty, so calling this has no
        /// effect.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
        /// Runs when appendix 05-3 is bound, but it only touches 05-1. Every 05-1 row gets the
        /// radio lock and the AK/AM tick lock; AO is not recomputed in this call.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView_PL_05_3 = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_PL05_3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // The locks depend only on the Y_7 radio on the main sheet and the I/K ticks
                    // of each 05-1 row. Nothing in 05-3 is read here.
                    LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on the main sheet, and ignores every cell except the Y_7 radio row. When
        /// that row changes, each 05-1 row gets the new lock on O and AI and its AO is recomputed.
        /// The AK/AM lock is left as it was.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] celluseNPT = GeneralFunctions.ArrayCellId("Y_7");
                // The row from ArrayCellId is 0-based, while iRow is 1-based, hence the +1. Only a
                // change on the radio's row triggers the re-lock.
                if (iRow == celluseNPT[1] + 1)
                {
                    // The stored _ToKhaiInfo is used here, so AutoBindData_0 must have run
                    // first.
                    HTKKCMCTableInfo table = _ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                        TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on appendix 05-1. The edited row is pushed to the table first. What
        /// happens next depends on the 1-based column iCol. Editing the name column refreshes the
        /// main total. Editing the MST column recounts dependants and column 17. Editing any of a
        /// set of input columns copies the computed BJ and BK values into AK and AM, then re-locks
        /// the row and recomputes AO.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = SheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                GeneralFunctions.UpdateFromSViewToSInfo(sView, Convert.ToInt32(iRow), -1, table.RowsInfo, table);
                // These locals are not the fields with similar names. Here colCt20 is W, colCt22
                // is AA, colCt23 is AC and colCt26 is AG, so the trigger lists below are built
                // from these letters, not from the _PL_05_1 fields.
                int colCt8 = HTKKFile.ColumnLettersToIndex("I");
                int colCt9 = HTKKFile.ColumnLettersToIndex("K");
                int colCt12 = HTKKFile.ColumnLettersToIndex("M");
                int colCt15 = HTKKFile.ColumnLettersToIndex("Q");
                int colCt16 = HTKKFile.ColumnLettersToIndex("S");
                int colCt20 = HTKKFile.ColumnLettersToIndex("W");
                int colCt22 = HTKKFile.ColumnLettersToIndex("AA");
                int colCt23 = HTKKFile.ColumnLettersToIndex("AC");
                int colCt24 = HTKKFile.ColumnLettersToIndex("AK");
                int colCt24Formula = HTKKFile.ColumnLettersToIndex("BJ");
                int colCt26 = HTKKFile.ColumnLettersToIndex("AG");
                // iRow is 1-based, while Cells is 0-based, which is why 1 is subtracted
                // throughout.
                string periodValue_PhuLuc05_1 = sView.Cells[Convert.ToInt32(iRow) - 1, colCt08_PL_05_1 - 1].Text.Trim();
                int tableRowIndex = GetTableRowIndex(rowStart, Convert.ToInt32(iRow));
                // iCol is compared directly with the 1-based column numbers, whereas cell access
                // subtracts 1.
                if (iCol == colCt07_PL_05_1)
                {
                    // A name edit refreshes only the main-sheet copy of the total. The row's own
                    // computed columns are not recomputed.
                    SetValueCt17_TK(winFpSpread);
                }
                if (iCol == colCt08_PL_05_1)
                {
                    // Filled through the ref argument with the number of 05-3 rows whose MST
                    // matches exactly.
                    int soNguoiPhuThuoc = 0;
                    // The row's MST, read from column E, is summed against appendix 05-3. When it
                    // is blank, both derived cells are forced to 0.
                    double ct16 = Cot16VaTongSoTienNPT_PL_05_1(periodValue_PhuLuc05_1, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);
                    sView.Cells[Convert.ToInt32(iRow) - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(periodValue_PhuLuc05_1) ? 0 : soNguoiPhuThuoc;
                    sView.Cells[Convert.ToInt32(iRow) - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(periodValue_PhuLuc05_1) ? 0 : ct16;
                }
                // Column 17 must be refreshed after column 16 and the dependant total change, and
                // before columns 24 and 25 are copied.
                if (iCol == colCt08_PL_05_1) SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, Convert.ToInt32(iRow));
                // Editing any of these inputs makes the computed BJ value the new column 24 value.
                if (iCol == colCt08_PL_05_1 || iCol == colCt8 || iCol == colCt9 || iCol == colCt12 || iCol == colCt15 || iCol == colCt16 || iCol == colCt20 || iCol == colCt22 || iCol == colCt23)
                {
                    // Example: when BJ holds 5000000, AK becomes 5000000 even if the user had
                    // typed another value into AK.
                    sView.Cells[Convert.ToInt32(iRow) - 1, colCt24 - 1].Value = sView.Cells[Convert.ToInt32(iRow) - 1, colCt24Formula - 1].Value;
                }
                // This list also includes AG and AK, because column 25 depends on them as well.
                if (iCol == colCt08_PL_05_1 || iCol == colCt8 || iCol == colCt9 || iCol == colCt12 || iCol == colCt15 || iCol == colCt16 || iCol == colCt20 || iCol == colCt22 || iCol == colCt23 || iCol == colCt26 || iCol == colCt24)
                {
                    // An edit of AK itself (colCt24) reaches only this second block. The
                    // hand-typed column 24 is kept, while column 25 is still refreshed from BK and
                    // the row is re-locked.
                    sView.Cells[Convert.ToInt32(iRow) - 1, colCt25_PL_05_1 - 1].Value = sView.Cells[Convert.ToInt32(iRow) - 1, colCt25Formualar_PL_05_1 - 1].Value;
                    // The lock state and AO are recalculated after column 25 has been copied,
                    // because they read the new values.
                    LockUnLockCt13_23_05_1(winFpSpread, table, Convert.ToInt32(iRow));
                    LockUnlockCol24Col25_PL05_1(sView, Convert.ToInt32(iRow));
                    TinhChiTieu26_27_PL05_1(sView, Convert.ToInt32(iRow));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int curCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int curRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int curSheet = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = SheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                int tableRowIndex = GetTableRowIndex(rowStart, curRow + 1);

                // Runs on every click, including a click on the list-opening cell, before any
                // column test.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, curRow + 1, -1, table.RowsInfo, table);
                // Row 2, column 3 of the active sheet is the cell that opens the Excel list.
                if (curRow == 2 && curCol == 3)
                {
                    // The list workbook is copied from the templates folder and opened. A failure
                    // shows a message instead of throwing.
                    ShowBangKe("Bang_Ke_05_1_QTT_TT80.xlsx");
                }

                int colCt8 = HTKKFile.ColumnLettersToIndex("I");
                int colCt9 = HTKKFile.ColumnLettersToIndex("K");
                int colCt12 = HTKKFile.ColumnLettersToIndex("M");
                int colCt15 = HTKKFile.ColumnLettersToIndex("Q");
                int colCt16 = HTKKFile.ColumnLettersToIndex("S");
                int colCt20 = HTKKFile.ColumnLettersToIndex("W");
                int colCt22 = HTKKFile.ColumnLettersToIndex("AA");
                int colCt24 = HTKKFile.ColumnLettersToIndex("AK");
                int colCt24Formula = HTKKFile.ColumnLettersToIndex("BJ");
                int colCt26 = HTKKFile.ColumnLettersToIndex("AG");
                // The sheet's column indices are 0-based, hence −1 against the 1-based letter
                // indices.
                if (curCol == colCt8 - 1 || curCol == colCt9 - 1)
                {
                    // curRow is already 0-based, so it indexes Cells without subtracting 1.
                    sView.Cells[curRow, colCt24 - 1].Value = sView.Cells[curRow, colCt24Formula - 1].Value;
                    sView.Cells[curRow, colCt25_PL_05_1 - 1].Value = sView.Cells[curRow, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnLockCt13_23_05_1(winFpSpread, table, curRow + 1);
                    LockUnlockCol24Col25_PL05_1(sView, curRow + 1);
                    TinhChiTieu26_27_PL05_1(sView, curRow + 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phụ lục 05-2/TNCN-QTT
        /// <summary>
        /// Handles an edit on appendix 05-2 (sheet 2). The row is pushed to the table, and only an
        /// edit in column M has any further effect.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread,
HTKKCMCToKhaiInfo ToKhaiInfo,
HTKKCMCTTinChungInfo TTinChung,
HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // These local names do not follow the 05-2 fields: colCt9 is M, colCt14 is V and
                // colCt16 is AR.
                int colCt9 = HTKKFile.ColumnLettersToIndex("M");
                int colCt14 = HTKKFile.ColumnLettersToIndex("V");
                int colCt16 = HTKKFile.ColumnLettersToIndex("AR");
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[2].Tables[0];
                GeneralFunctions.UpdateFromSViewToSInfo(sView, Convert.ToInt32(iRow), -1, table.RowsInfo, table);
                if (iCol == colCt9)
                {
                    // Editing column M copies the AR value into column V of the same row.
                    winFpSpread.Sheets[2].Cells[Convert.ToInt32(iRow) - 1, colCt14 - 1].Value = winFpSpread.Sheets[2].Cells[Convert.ToInt32(iRow) - 1, colCt16 - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phụ lục 05-3/TNCN-QTT
        /// <summary>
        /// Opens the 05-3 list when the active cell is row 2, column 2 (both 0-based), and ignores
        /// every other click. This list cell is one column to the left of the 05-1 and 05-2 list
        /// cells, which sit in column 3.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int curCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int curRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int curSheet = winFpSpread.ActiveSheetIndex;
                if (curRow == 2 && curCol == 2)
                {
                    ShowBangKe("Bang_Ke_05_3_QTT_TT80.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on appendix 05-3. A change month typed in S or U re-derives that row's
        /// month count and out-of-period flags. An edit of the MST column or of either month then
        /// refreshes every 05-1 row tied to the new MST and to the previously stored MST, followed
        /// by the main total. Last, the stored MST is updated.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread,
    HTKKCMCToKhaiInfo ToKhaiInfo,
    HTKKCMCTTinChungInfo TTinChung,
    HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // col8 and col9 both resolve to column E. In this method, col12 and col13 refer to
                // columns S and U.
                int col8 = HTKKFile.ColumnLettersToIndex("E");
                int col9 = HTKKFile.ColumnLettersToIndex("E");
                int col12 = HTKKFile.ColumnLettersToIndex("S");
                int col13 = HTKKFile.ColumnLettersToIndex("U");
                int col20 = HTKKFile.ColumnLettersToIndex("BF");
                SheetView sView_PL_05_3 = winFpSpread.Sheets[3];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_PL05_3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                // The text is read before UpdateFromSViewToSInfo so that the edited cell's current
                // text is captured for the lookups.
                string mstOriginal = sView_PL_05_3.Cells[Convert.ToInt32(iRow) - 1, col8 - 1].Text.Trim();
                int soThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                GeneralFunctions.UpdateFromSViewToSInfo(sView_PL_05_3, Convert.ToInt32(iRow), -1, table_PL05_3.RowsInfo, table_PL05_3);
                // Editing either change month re-derives that row's month count and flags before
                // appendix 05-1 is refreshed.
                if (iCol == col12 || iCol == col13)
                {
                    // The flags are computed against the stored _PeriodInfo, not the PeriodInfo
                    // argument. If AutoBindData_0 has not run, the call throws inside that method
                    // and is only logged there, and the 05-1 refresh below still runs.
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, Convert.ToInt32(iRow));

                }
                // colCt08_PL_05_3 is column E, the same column as col8, so this test covers MST
                // edits as well as both month columns.
                if (iCol == colCt08_PL_05_3 || iCol == col12 || iCol == col13)
                {
                    // Nothing is refreshed when both the current and the stored MST are blank.
                    // This happens, for example, when a month is typed into a row that has no MST
                    // and no MST cell was clicked before.
                    if (!string.IsNullOrEmpty(mstOriginal) || !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                    {
                        int rowStart_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                        // Two passes. Pass 0 refreshes the 05-1 rows that match the MST now in the
                        // edited 05-3 row. Pass 1 refreshes the rows that matched the previously
                        // stored MST, so rows that lost dependants are recalculated too.
                        for (int j = 0; j < 2; j++)
                        {
                            // The lookup compares column E of sheet 1 (col9 here is "E") against
                            // the MST text.
                            List<int> lstRowIndex_PL_05_1 = GeneralFunctions.GetRowIndexInSViewByCompare(
                                winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], col9, mstOriginal);
                            // The old MST comes from _valueMstOld_PL01_3, which is set on cell
                            // click and after each MST edit. When it is empty, pass 1 does
                            // nothing.
                            if (j == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                            {
                                mstOriginal = _valueMstOld_PL01_3;
                                lstRowIndex_PL_05_1 = GeneralFunctions.GetRowIndexInSViewByCompare(
                                winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], col9, mstOriginal);
                            }
                            // Worked case: the user clicks an MST cell showing A and types B. Pass
                            // 0 refreshes the 05-1 rows whose E is B. Pass 1 switches mstOriginal
                            // to A and refreshes the rows whose E is A, so their dependant count
                            // drops. When the MST is unchanged, both passes refresh the same rows.
                            // When the stored value is empty, pass 1 repeats the lookup but skips
                            // the loop.
                            if ((j == 0 && !string.IsNullOrEmpty(mstOriginal)) || (j == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3)))
                            {
                                foreach (int row_PL_05_1 in lstRowIndex_PL_05_1)
                                {
                                    int tableRowIndex_PL05_1 = GetTableRowIndex(rowStart_PL05_1, row_PL_05_1);
                                    int soNguoiPhuThuoc = 0;

                                    // The zero test below uses the total, not the count. If every
                                    // matching 05-3 row has an empty or zero path_16, both U and
                                    // BF receive 0 even though rows matched. For example, one
                                    // matching dependant with no month count gives U = 0, not 1.
                                    double tongSoTienGiamTru = Cot16VaTongSoTienNPT_PL_05_1(mstOriginal, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);
                                    sView_PL_05_1.Cells[row_PL_05_1 - 1, colCt16_PL_05_1 - 1].Value
                                        = tongSoTienGiamTru == 0 ? 0 : soNguoiPhuThuoc;
                                    sView_PL_05_1.Cells[row_PL_05_1 - 1, colTongGiaTriNPT_PL_05_1 - 1].Value
                                        = tongSoTienGiamTru == 0 ? 0 : tongSoTienGiamTru;

                                    // Column 17 is copied from its formula before 24 and 25 are,
                                    // because the later formulas can depend on it.
                                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, row_PL_05_1);
                                    double bieuThucLuyTien = Convert.ToDouble(sView_PL_05_1.Cells[row_PL_05_1 - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);
                                    sView_PL_05_1.Cells[row_PL_05_1 - 1, colCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[row_PL_05_1 - 1, colCt24Formualar_PL_05_1 - 1].Value;
                                    sView_PL_05_1.Cells[row_PL_05_1 - 1, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[row_PL_05_1 - 1, colCt25Formualar_PL_05_1 - 1].Value;
                                    // The table passed is the 05-1 table, and row_PL_05_1 is used
                                    // as a 1-based sheet row, as every cell access here subtracts
                                    // 1 from it.
                                    LockUnLockCt13_23_05_1(winFpSpread, ToKhaiInfo.SheetInfos[1].Tables[0], row_PL_05_1);
                                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], row_PL_05_1);
                                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], row_PL_05_1);
                                }
                            }
                        }
                        // The main sheet total is refreshed once, after both passes.
                        SetValueCt17_TK(winFpSpread);
                    }
                }

                // The newly typed MST is stored as the "old" value after the recomputation has
                // used the previous one. Doing this earlier would make pass 1 repeat pass 0.
                if (iCol == colCt08_PL_05_3 && (_valueMstOld_PL01_3) != sView_PL_05_3.Cells[Convert.ToInt32(iRow) - 1, colCt08_PL_05_3 - 1].Text.Trim())
                {
                    _valueMstOld_PL01_3 = sView_PL_05_3.Cells[Convert.ToInt32(iRow) - 1, colCt08_PL_05_3 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles a click on appendix 05-3. Only a click in column E has any effect.
        /// </summary>
        public void CellClick_3(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            //phụ lục 05-3 cột 08 lưu giữ mst cũ
            try
            {
                int col8 = HTKKFile.ColumnLettersToIndex("E");
                if (iCol == col8)
                {
                    // Clicking the MST cell of appendix 05-3 records its value before editing, so
                    // that CellChange_3 can also refresh the rows that matched it.
                    _valueMstOld_PL01_3 = winFpSpread.Sheets[3].Cells[Convert.ToInt32(iRow) - 1, col8 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region Validate_1
        /// <summary>
        /// Runs the three appendix validators in order, applies the caller's levelWarning entries
        /// to the tab colours, and reports whether the main tab is pink. The pink test runs before
        /// the entries are applied, so an entry of 2 for key 0 colours the main tab but does not
        /// change this call's result. Any exception returns false.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread,
    HTKKCMCToKhaiInfo ToKhaiInfo,
    HTKKCMCTTinChungInfo TTinChung,
    HTKKPeriodInfo PeriodInfo,
    HTKKHeaderInfo HeaderInfo,
    Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                bool isValidTK = true;

                // Each validator reads its starting level from levelWarning under its own sheet
                // number (1, 2, 3). It ends by setting that tab's colour outright, so a tab that
                // turned pink in an earlier run becomes white again once its rows pass, unless
                // levelWarning holds a higher level for it.
                Validate_1(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo,levelWarning);
                Validate_2(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo,levelWarning);
                Validate_3(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo,levelWarning);
                // Only the main sheet's tab decides the result. The appendix tabs are coloured but
                // do not make the declaration invalid here.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    isValidTK = false;
                // Entries of 2 force a tab to pink. Entries of 1 turn it yellow only when it is
                // still white, so pink set by validation is never downgraded.
                foreach (var item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }


                return isValidTK;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks every row of appendix 05-1. For each row it clears earlier marks on the checked
        /// cells and skips an empty first row. It then applies the identity, MST, name, type/number
        /// and amount rules, marking each offending cell pink with a message and the 1-based table
        /// row. The worst level found sets the colour of tab 1.
        /// </summary>
        public void Validate_1(
FarPoint.Win.Spread.FpSpread winFpSpread,
HTKKCMCToKhaiInfo ToKhaiInfo,
HTKKCMCTTinChungInfo TTinChung,
HTKKPeriodInfo PeriodInfo,
Dictionary<int, int> levelWarning)
        {
            //0 -> color white
            //1 -> color yellow
            //2 -> color pink
            try
            {
                int warningColor = 0;
                // The starting level comes from levelWarning, so an earlier error on this sheet
                // keeps the tab pink even if no row fails now.
                levelWarning.TryGetValue(1, out warningColor);
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                if (SheetInfo == null)
                    return;
                StringBuilder sSheetName = new StringBuilder();
                HTKKCMCTableInfo SheetTable = SheetInfo.Tables[0];
                // The message texts are fetched once per call through GetMessage, using E_ cell
                // ids on this sheet, and then reused for every row.
                string btBnCt20Ct09a = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string bbKhac = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string bbThemDongQDK = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string bbCotSoNgayNPTKhongHopLe = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                string bbCotSoNgayNPTKhongHopLeCot_Ct12_MST = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string bbCotSoNgayNPTKhongHopLeCot_Ct12_SoGT = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));
                string bbCotSoNgayNPTKhongHopLeCot_Ct15 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                string bbCotSoTNcuaNPTKhongHopLeCot_Ct13 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));
                string bbCotSoNPTKhongHopLeCot_Ct12 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42"));
                string bbSoTNVuotQuyDinh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52"));
                string bbThuNhapVuotQuyDinh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59"));
                int bodyRowTy = SheetTable.Location.DataLocationTemplateRowStart;
                // FindIndex turns a sheet column number into the position of that cell in each
                // row's RowValue list. A column with no matching template gives -1. The first
                // RowValue[-1] access then throws, which ends validation of this sheet without
                // setting its tab colour.
                int colCt07 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt07_PL_05_1);
                int colCt08 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_1);
                int colCt09a = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09a_PL_05_1);
                int colCt09aMa = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09a_PL_05_1);
                int colCt09 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09_PL_05_1);
                int colCt10 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_1);
                int colCt11 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_1);
                int colCt12 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_1);
                int colCt13 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_1);
                int colCt14 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_1);
                int colCt15 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_1);
                int colCt17 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt17_PL_05_1);
                int colCt20 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt20_PL_05_1);
                int colCt22 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt22_PL_05_1);
                int colCt23 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt23_PL_05_1);
                int tableRowActiveIndex = 0;
                double valueCot20 = 0;
                double valueCt022 = 0;
                double valueCt023 = 0;

                int indexSoNguoiVNSongTaiVN = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                // tableRowActiveIndex counts every row, including a skipped first row. This keeps
                // bodyRowTy + tableRowActiveIndex - 1 equal to the 0-based sheet row of ItemRow.
                foreach (HTKKCMCRowValue ItemRow in SheetTable.RowsValues)
                {
                    // Earlier marks on these columns are removed before the row is checked again,
                    // so a corrected cell loses its colour and message.
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt07_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt09a_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt09_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt10_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt11_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt12_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt13_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt14_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt15_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt17_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt20_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt23_PL_05_1 - 1);
                    string value_Ct07 = ItemRow.RowValue[colCt07];
                    string value_Ct08 = ItemRow.RowValue[colCt08];
                    // ToBoolOrDefault gives false for empty or unreadable values. A missing flag
                    // therefore counts as not set, and after 2024 the 12-character MST length
                    // applies.
                    bool value_NguoiVNSongNN = ConvertHelpers.ToBoolOrDefault(ItemRow.RowValue[indexSoNguoiVNSongTaiVN], false);
                    // A first row with neither name nor MST is treated as the empty template row
                    // and not checked. Later empty rows are checked.
                    if (tableRowActiveIndex == 0 && string.IsNullOrEmpty(value_Ct07) && string.IsNullOrEmpty(value_Ct08))
                    {

                    }
                    else
                    {
                        // Column H is passed as the number column and 1 as the sheet index, which
                        // selects the sheet-1 behaviour inside batBuocNhapHoChieuCccd.
                        // warningColor can only rise there.
                        batBuocNhapHoChieuCccd(SheetTable, sView, bodyRowTy, tableRowActiveIndex, colCt09_PL_05_1, 1, ref warningColor);
                        string value_Ct09a = ItemRow.RowValue[colCt09a];
                        string value_Ct09 = ItemRow.RowValue[colCt09];
                        // Only the exact texts "1" and "True" count as ticked. Lower-case "true",
                        // or "0", leaves the flag false.
                        bool value_Ct10 = ItemRow.RowValue[colCt10] == "1" || ItemRow.RowValue[colCt10] == "True" ? true : false;
                        bool value_Ct11 = ItemRow.RowValue[colCt11] == "1" || ItemRow.RowValue[colCt11] == "True" ? true : false;
                        // For years up to 2024, an MST only needs 10 or 12 characters. Later years
                        // add duplicate detection, the MST/ID check, and a length tied to the
                        // resident-abroad flag: 10 when the flag is set, 12 when it is not.
                        if (Convert.ToInt32(PeriodInfo.Nam) <= 2024)
                        {
                            if (string.IsNullOrEmpty(value_Ct08) && (value_Ct10 || value_Ct11))
                            {
                                //hay nhập cột (8)
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_1 - 1, bbKhac, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                            if (!string.IsNullOrEmpty(value_Ct08))
                            {
                                // Example: a 9-character MST is marked with the E_59 text. Values
                                // of 10 or 12 characters pass, with no further check of their
                                // content in this branch.
                                if (value_Ct08.Length == 10 || value_Ct08.Length == 12)
                                {
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_1 - 1, bbThuNhapVuotQuyDinh, tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(value_Ct08) && (value_Ct10 || value_Ct11))
                            {
                                //hay nhập cột (8)
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_1 - 1, bbKhac, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                            if (!string.IsNullOrEmpty(value_Ct08))
                            {
                                List<HTKKCMCRowValue> rowEntity = GeneralFunctions.GetRowIndexInTableByCompare(SheetTable, colCt08, value_Ct08);
                                // The match includes the row itself, so more than one match means
                                // a duplicate. Every duplicated row is marked.
                                if (rowEntity.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(
                                        sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_1 - 1, bbThemDongQDK, tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                            // Example: with the flag clear, a 10-character MST is marked even when
                            // CheckMaSoThueCCCD accepts it. With the flag set, a 12-character MST
                            // is marked the same way.
                            if (!string.IsNullOrEmpty(value_Ct08)
                                && ((!ValidateBase.CheckMaSoThueCCCD(value_Ct08)) ||
                                ((value_NguoiVNSongNN == true && value_Ct08.Length != 10) ||
                                (value_NguoiVNSongNN == false && value_Ct08.Length != 12))))
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_1 - 1, btBnCt20Ct09a, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }

                        }


                        // The name is required on every checked row, whatever else is filled.
                        if (string.IsNullOrEmpty(value_Ct07))
                        {
                            //hay nhập cột (7)
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt07_PL_05_1 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        // Type and number are required together, and both are needed when the MST
                        // is empty.
                        if ((string.IsNullOrEmpty(value_Ct08) && string.IsNullOrEmpty(value_Ct09a)) ||
                            (!string.IsNullOrEmpty(value_Ct09) && string.IsNullOrEmpty(value_Ct09a)))
                        {
                            //hay nhập cột (9a)
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt09a_PL_05_1 - 1, bbCotSoNgayNPTKhongHopLe, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        else
                        {
                            // From 2024 on, the old ID card type is rejected. The year 2024 falls
                            // both here and in the ≤2024 branch above.
                            if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2024)
                            {
                                // CMND is compared with Equals, so this match is exact and
                                // case-sensitive. batBuocNhapHoChieuCccd compares the same text
                                // ignoring case.
                                if (value_Ct09a.Equals(CMND))
                                {
                                    HTKKFile.SetNodeBackGroundPink(
                                        sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt09a_PL_05_1 - 1, TAX.HTKK.Utilities.Core.HTKKFile.GetMessage("0662"), tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                        }

                        // This mirrors the type rule: the number in H is required when the MST is
                        // empty, or when a type has been chosen.
                        if ((string.IsNullOrEmpty(value_Ct08) && string.IsNullOrEmpty(value_Ct09)) ||
                            (!string.IsNullOrEmpty(value_Ct09a) && string.IsNullOrEmpty(value_Ct09)))
                        {
                            //hay nhập cột (9)
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt09_PL_05_1 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        double valueCot12Pl01 = string.IsNullOrEmpty(ItemRow.RowValue[colCt12]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt12]);
                        double valueCot13 = string.IsNullOrEmpty(ItemRow.RowValue[colCt13]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt13]);
                        // Columns 13, 14 and 15 may not exceed column 12 of the same row. Empty
                        // cells count as 0.
                        if (valueCot13 > valueCot12Pl01)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt13_PL_05_1 - 1, bbCotSoNgayNPTKhongHopLeCot_Ct12_MST, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        double value_Ct14 = string.IsNullOrEmpty(ItemRow.RowValue[colCt14]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt14]);
                        if (value_Ct14 > valueCot12Pl01)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt14_PL_05_1 - 1, bbCotSoNgayNPTKhongHopLeCot_Ct12_SoGT, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        double value_Ct15 = string.IsNullOrEmpty(ItemRow.RowValue[colCt15]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt15]);
                        if (value_Ct15 > valueCot12Pl01)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt15_PL_05_1 - 1, bbCotSoNgayNPTKhongHopLeCot_Ct15, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }


                        // This is column AC (colCt20_PL_05_1). Example: 12000000 passes, while
                        // 12000001 is marked.
                        valueCot20 = string.IsNullOrEmpty(ItemRow.RowValue[colCt20]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt20]);
                        // Values above 12000000 are rejected.
                        if (valueCot20 > 12000000)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt20_PL_05_1 - 1, bbCotSoTNcuaNPTKhongHopLeCot_Ct13, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        valueCt022 = string.IsNullOrEmpty(ItemRow.RowValue[colCt22]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt22]);
                        valueCt023 = string.IsNullOrEmpty(ItemRow.RowValue[colCt23]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt23]);
                        // Column AI may not exceed AG on the same row. Both empty count as 0 and
                        // pass.
                        if (valueCt023 > valueCt022)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt23_PL_05_1 - 1, bbCotSoNPTKhongHopLeCot_Ct12, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        double valueCt017 = string.IsNullOrEmpty(ItemRow.RowValue[colCt17]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt17]);
                        // The entered column 17 may not exceed the value computed in column BI.
                        double value_colCt17Formualar_PL_05_1 = Convert.ToDouble(sView.Cells[bodyRowTy + tableRowActiveIndex - 1, colCt17Formualar_PL_05_1 - 1].Value);
                        if (valueCt017 > value_colCt17Formualar_PL_05_1)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt17_PL_05_1 - 1, bbSoTNVuotQuyDinh, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                    }

                    tableRowActiveIndex++;
                }

                // The tab colour reflects the worst level reached on this sheet: 2 pink, 1 yellow,
                // otherwise white.
                if (warningColor == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (warningColor == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region Validate_2
        /// <summary>
        /// Checks every row of appendix 05-2 with the same pattern as Validate_1. It finds values
        /// by Path names and has its own required-field rules: the name, type and number are
        /// required only when some identifying data is present on the row. The worst level sets the
        /// colour of tab 2.
        /// </summary>
        public void Validate_2(
FarPoint.Win.Spread.FpSpread winFpSpread,
HTKKCMCToKhaiInfo ToKhaiInfo,
HTKKCMCTTinChungInfo TTinChung,
HTKKPeriodInfo PeriodInfo,
Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningColor = 0;
                levelWarning.TryGetValue(2, out warningColor);
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                if (SheetInfo == null)
                    return;
                HTKKCMCTableInfo SheetTable = SheetInfo.Tables[0];
                string btBnCt20Ct09a = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string bbKhac = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string bbThemDongQDK = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string bbCotSoNgayPhatSinh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string bbCotSoNgayBoHoWtSinhCanhNT = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48"));
                string bbCotSoNgayNPTSongCungNTChet = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string bbCotSoNgayNPTBiChet = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string bbCotSoNgayNPTKhongCungNopTK = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                string bbSoTNVuotQuyDinh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59"));
                int bodyRowTy = SheetTable.Location.DataLocationTemplateRowStart;
                // A missing Path gives -1, and the first RowValue access then throws, leaving the
                // colour of tab 2 unchanged.
                int colCt07 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct07");
                int colCt08 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int colCt09 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct09");
                int colCt09aTen = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ten");
                int colCt09aMa = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ma");
                int colCt11 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct11");
                int colCt12 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct12");
                int colCt13 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct13");
                int colCt14 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct14");
                int colCt15 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct15");
                int colCt16 = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                int colNguoiVNSongNN = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                int tableRowActiveIndex = 0;

                foreach (HTKKCMCRowValue ItemRow in SheetTable.RowsValues)
                {
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt07_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt09_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt09a_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt12_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt13_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt14_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt15_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt16_PL_05_2 - 1);

                    string value_Ct07 = ItemRow.RowValue[colCt07];
                    string value_Ct08 = ItemRow.RowValue[colCt08];
                    string value_Ct09 = ItemRow.RowValue[colCt09];
                    string value_Ct09aTen = ItemRow.RowValue[colCt09aTen];
                    string value_Ct09aMa = ItemRow.RowValue[colCt09aMa];
                    bool value_NguoiVNSongNN = ConvertHelpers.ToBoolOrDefault(ItemRow.RowValue[colNguoiVNSongNN], false);
                    // The amounts are converted before the empty-row test, so even a skipped first
                    // row must hold numbers or empty cells. Otherwise the conversion throws and
                    // this sheet is left unvalidated.
                    double valueCt11 = string.IsNullOrEmpty(ItemRow.RowValue[colCt11]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt11]);
                    double valueCt12 = string.IsNullOrEmpty(ItemRow.RowValue[colCt12]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt12]);
                    double valueCt13 = string.IsNullOrEmpty(ItemRow.RowValue[colCt13]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt13]);
                    double valueCt14 = string.IsNullOrEmpty(ItemRow.RowValue[colCt14]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt14]);
                    double valueCt15 = string.IsNullOrEmpty(ItemRow.RowValue[colCt15]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt15]);
                    double valueCt16 = string.IsNullOrEmpty(ItemRow.RowValue[colCt16]) ? 0 : Convert.ToDouble(ItemRow.RowValue[colCt16]);
                    if (tableRowActiveIndex == 0 && string.IsNullOrEmpty(value_Ct07) && string.IsNullOrEmpty(value_Ct08))
                    {
                    }
                    else
                    {
                        // Column H is the number column the helper checks for this sheet, and 2 is
                        // the sheet index passed.
                        batBuocNhapHoChieuCccd(SheetTable, sView, bodyRowTy, tableRowActiveIndex, colCt09_PL_05_2, 2, ref warningColor);
                        // The name is required only when MST, number or type is filled.
                        if (string.IsNullOrEmpty(value_Ct07) && (!string.IsNullOrEmpty(value_Ct08) || !string.IsNullOrEmpty(value_Ct09) || !string.IsNullOrEmpty(value_Ct09aTen)))
                        {
                            //hay nhập cột (7)
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt07_PL_05_2 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        // Up to 2024, only the MST length is checked here, with the E_59 message.
                        // There is no duplicate test and no CheckMaSoThueCCCD test.
                        if (Convert.ToInt32(PeriodInfo.Nam) <= 2024)
                        {
                            if (!string.IsNullOrEmpty(value_Ct08))
                            {
                                if (value_Ct08.Length == 10 || value_Ct08.Length == 12)
                                {
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_2 - 1, bbSoTNVuotQuyDinh, tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(value_Ct08))
                            {
                                // Duplicate MSTs within 05-2 are marked on every row that shares
                                // them, the same way as in Validate_1.
                                List<HTKKCMCRowValue> rowEntity = GeneralFunctions.GetRowIndexInTableByCompare(SheetTable, colCt08, value_Ct08);
                                if (rowEntity.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(
                                        sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_2 - 1, bbThemDongQDK, tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                            if (!string.IsNullOrEmpty(value_Ct08)
                                && ((!ValidateBase.CheckMaSoThueCCCD(value_Ct08)) ||
                                ((value_NguoiVNSongNN == true && value_Ct08.Length != 10) ||
                                (value_NguoiVNSongNN == false && value_Ct08.Length != 12))))
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_2 - 1, btBnCt20Ct09a, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }

                        }
                        // The type code is required when the name is filled and either the MST is
                        // empty or a number is given.
                        if ((!string.IsNullOrEmpty(value_Ct07) && string.IsNullOrEmpty(value_Ct08) && string.IsNullOrEmpty(value_Ct09aMa)) ||
                           (!string.IsNullOrEmpty(value_Ct07) && !string.IsNullOrEmpty(value_Ct09) && string.IsNullOrEmpty(value_Ct09aMa)))
                        {
                            //hay nhập cột (9a)
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt09a_PL_05_2 - 1, bbCotSoNgayPhatSinh, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        else
                        {
                            // From 2024 on, the type code "01" is rejected whenever a code is
                            // present. A missing code has already been marked in the branch above.
                            if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2024)
                            {
                                // Here the code "01", not the text, identifies the old ID card
                                // type.
                                if (value_Ct09aMa.Equals(MA_CMND))
                                {
                                    HTKKFile.SetNodeBackGroundPink(
                                        sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt09a_PL_05_2 - 1, TAX.HTKK.Utilities.Core.HTKKFile.GetMessage("0662"), tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(value_Ct07) && string.IsNullOrEmpty(value_Ct08) && string.IsNullOrEmpty(value_Ct09)) //hay nhập cột (9)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt09_PL_05_2 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        // Columns 12 to 14 may not exceed column 11, and column 16 may not exceed
                        // column 15.
                        if (valueCt12 > valueCt11)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt12_PL_05_2 - 1, bbCotSoNgayBoHoWtSinhCanhNT, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        if (valueCt13 > valueCt11)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt13_PL_05_2 - 1, bbCotSoNgayNPTSongCungNTChet, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        if (valueCt14 > valueCt11)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt14_PL_05_2 - 1, bbCotSoNgayNPTBiChet, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        // Example: column 15 = 5 and column 16 = 6 marks column V. Equal values
                        // pass.
                        if (valueCt16 > valueCt15)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                 sView,
                                 bodyRowTy + tableRowActiveIndex - 1, colCt16_PL_05_2 - 1, bbCotSoNgayNPTKhongCungNopTK, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                    }

                    tableRowActiveIndex++;

                }

                if (warningColor == 2)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (warningColor == 1)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Validate_3
        public void Validate_3(
FarPoint.Win.Spread.FpSpread winFpSpread,
HTKKCMCToKhaiInfo ToKhaiInfo,
HTKKCMCTTinChungInfo TTinChung,
HTKKPeriodInfo PeriodInfo,
Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningColor = 0;
                levelWarning.TryGetValue(3, out warningColor);

                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[3];
                if (SheetInfo == null)
                    return;
                HTKKCMCTableInfo SheetTable = SheetInfo.Tables[0];
                string btBnCt20Ct09a = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string bbKhac = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string bbThemDongQDK = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string bbChuaChonNoiDKTruocMST = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string bbNgayChungTuKhongHopLe = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string bbNgayChungTuHopLeNhapSoTKCu = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string bbNgayThayDoiKhongHopLe = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55"));
                string bbNgayThayDoiQuaNgay = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_60"));

                int bodyRowTy = SheetTable.Location.DataLocationTemplateRowStart;
                // Positions are found by sheet column, so each field needs a template cell at that
                // column. A missing one gives -1, and the first row access throws.
                int colCt7 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt7_PL_05_3);
                int colCt08 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_3);
                int colCt9 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt9_PL_05_3);
                int colCt10 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_3);
                int colCt11 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_3);
                int colCt12 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_3);
                int colCt12Ma = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12Ma_PL_05_3);
                int colCt13 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_3);
                int colCt14 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_3);
                int colCt14Ma = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14Ma_PL_05_3);
                int colCt15 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_3);
                int colCt15ThoaMan = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15ThoaMan_PL_05_3);
                int colCt16 = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16_PL_05_3);
                int colCt16ThoaMan = SheetTable.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16ThoaMan_PL_05_3);

                int colHoTen = SheetTable.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");


                #region Khởi tạo giá trị

                int tableRowActiveIndex = 0;
                #endregion

                foreach (HTKKCMCRowValue ItemRow in SheetTable.RowsValues)
                {
                    string[] tempItemRowValue = ItemRow.RowValue.ToArray();
                    tempItemRowValue[0] = "";
                    // value_Ct8 holds column C and value_Ct9 holds column E (the MST). They are
                    // used for the template-row skip and the checks below.
                    string value_Ct8 = ItemRow.RowValue[colCt7];
                    string value_Ct9 = ItemRow.RowValue[colCt08];
                    // This flag decides the 10-or-12 length rule for column K after 2024, in the
                    // same way as the MST rule of 05-1.
                    bool value_Ct10 = ConvertHelpers.ToBoolOrDefault(ItemRow.RowValue[colHoTen], false);

                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt7_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt9_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt10_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt11_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt12_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt13_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt14_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt15_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, bodyRowTy + tableRowActiveIndex - 1, colCt16_PL_05_3 - 1);
                    if (tableRowActiveIndex == 0 && string.IsNullOrEmpty(value_Ct8) && string.IsNullOrEmpty(value_Ct9))
                    {
                    }
                    else
                    {
                        // Column O is the number column for the helper. Sheet index 3 turns on
                        // yellow marking for rows whose type and number are both empty.
                        batBuocNhapHoChieuCccd(SheetTable, sView, bodyRowTy, tableRowActiveIndex, colCt13_PL_05_3, 3, ref warningColor);
                        // The MST in column E is required on every checked row of this appendix.
                        // Dependant totals for 05-1 are matched through this value.
                        if (string.IsNullOrEmpty(value_Ct9))  //hay nhập cột (8)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        // The MST here only has to pass CheckMaSoThueCCCD. No length rule is
                        // applied to it in any year.
                        if (!string.IsNullOrEmpty(value_Ct9)
                             && ((!ValidateBase.CheckMaSoThueCCCD(value_Ct9))))
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt08_PL_05_3 - 1, btBnCt20Ct09a, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        string value_Ct013 = ItemRow.RowValue[colCt11];
                        // Column K (value_Ct013) follows the same year split as the MST of 05-1: a
                        // plain 10-or-12 length check up to 2024, and the full check after that.
                        if (Convert.ToInt32(PeriodInfo.Nam) <= 2024)
                        {
                            if (!string.IsNullOrEmpty(value_Ct013))
                            {
                                if (value_Ct013.Length == 10 || value_Ct013.Length == 12)
                                {
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView,
                                        bodyRowTy + tableRowActiveIndex - 1, colCt11_PL_05_3 - 1, bbNgayThayDoiQuaNgay, tableRowActiveIndex + 1);
                                    warningColor = 2;
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(value_Ct013)
                                && ((!ValidateBase.CheckMaSoThueCCCD(value_Ct013)) ||
                                ((value_Ct10 == true && value_Ct013.Length != 10) ||
                                (value_Ct10 == false && value_Ct013.Length != 12))))
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt11_PL_05_3 - 1, btBnCt20Ct09a, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                        }
                        string value_Ct015 = ItemRow.RowValue[colCt15];
                        // A flag above 0 means the month lies outside the period, as set by
                        // TinhCot15VaCot16VaSoTienNPTTuPL_05_3.
                        int value_Ct015ThoaMan = string.IsNullOrEmpty(ItemRow.RowValue[colCt15ThoaMan]) ? 0 : Convert.ToInt32(ItemRow.RowValue[colCt15ThoaMan]);

                        if (string.IsNullOrEmpty(value_Ct015)) //hay nhập cột (15)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt15_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        else
                        {
                            // Example: with a period of 01/2024 to 12/2024, a month of 11/2023 in
                            // S gives a flag of 1, so S is marked. A month of 03/2024 gives 0 and
                            // passes.
                            if (value_Ct015ThoaMan > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt15_PL_05_3 - 1, bbChuaChonNoiDKTruocMST, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                        }
                        string value_Ct016 = ItemRow.RowValue[colCt16];
                        int value_Ct016ThoaMan = string.IsNullOrEmpty(ItemRow.RowValue[colCt16ThoaMan]) ? 0 : Convert.ToInt32(ItemRow.RowValue[colCt16ThoaMan]);

                        if (string.IsNullOrEmpty(value_Ct016))  //hay nhập cột (16)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt16_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                        else
                        {
                            if (value_Ct016ThoaMan > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt16_PL_05_3 - 1, bbChuaChonNoiDKTruocMST, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                        }

                        // Example: S = 05/2024 and U = 03/2024 marks U. Equal months pass.
                        if (!string.IsNullOrEmpty(value_Ct015) && !string.IsNullOrEmpty(value_Ct016))
                        {
                            DateTime ngayThayDoiThongTinDangKy
                                = ConvertHelpers.ConvertToDateTime2(value_Ct015, "MM/yyyy");
                            DateTime ChungTuNgay = ConvertHelpers.ConvertToDateTime2(value_Ct016, "MM/yyyy");
                            // The first change month must not be later than the second. Both are
                            // compared as MM/yyyy.
                            if (DateTime.Compare(ngayThayDoiThongTinDangKy, ChungTuNgay) > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt16_PL_05_3 - 1, bbNgayChungTuKhongHopLe, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                        }

                        if (string.IsNullOrEmpty(value_Ct8))  //hay nhập cột (7)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt7_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        string value_Ct9C = ItemRow.RowValue[colCt9];
                        if (string.IsNullOrEmpty(value_Ct9C))  //hay nhập cột (9)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt9_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        string value_Ct10C = ItemRow.RowValue[colCt10];
                        if (string.IsNullOrEmpty(value_Ct10C))  //hay nhập cột (10)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt10_PL_05_3 - 1, bbNgayChungTuHopLeNhapSoTKCu);
                            // A missing date only raises the level to yellow and never lowers
                            // pink.
                            if (warningColor != 2) warningColor = 1;

                        }
                        else
                        {
                            DateTime ngayCt10;
                            // The date is checked as dd/MM/yyyy after FormartDateStr has
                            // normalised it.
                            if (!HTKKFormater.IsDateTime(GeneralFunctions.FormartDateStr(value_Ct10C), "dd/MM/yyyy", out ngayCt10))
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    bodyRowTy + tableRowActiveIndex - 1, colCt10_PL_05_3 - 1, bbNgayThayDoiKhongHopLe, tableRowActiveIndex + 1);
                                warningColor = 2;
                            }
                        }

                        // The type code in AI is required on every checked row. The mark goes on
                        // the visible Q cell, not on AI.
                        string value_Ct14Ma = ItemRow.RowValue[colCt14Ma];
                        if (string.IsNullOrEmpty(value_Ct14Ma)) //hay nhập cột (14)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt14_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        string value_Ct13C = ItemRow.RowValue[colCt13];
                        string value_Ct12MA = ItemRow.RowValue[colCt12Ma];
                        // Column 12 is required when both it and the identifier in column K are
                        // empty, or when a number is given without a type.
                        if ((string.IsNullOrEmpty(value_Ct12MA) && string.IsNullOrEmpty(value_Ct013)) || (!string.IsNullOrEmpty(value_Ct13C) && string.IsNullOrEmpty(value_Ct12MA)))  //hay nhập cột (12)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt12_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }

                        if (string.IsNullOrEmpty(value_Ct013) && string.IsNullOrEmpty(value_Ct13C)) //hay nhập cột (13)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                bodyRowTy + tableRowActiveIndex - 1, colCt13_PL_05_3 - 1, bbKhac, tableRowActiveIndex + 1);
                            warningColor = 2;
                        }
                    }

                    tableRowActiveIndex++;

                }

                if (warningColor == 2)
                    sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                else if (warningColor == 1)
                    sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region method - function
        /// <summary>
        /// Copies a named workbook from the templates' excel folder into the user's temp folder and
        /// starts it with Process.Start. GetTempPath returns a path that ends in a separator, so
        /// plain concatenation gives a file inside that folder.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string tmpPath = System.IO.Path.GetTempPath() + sFileName;

                // The template is copied to the temp folder, overwriting any earlier copy, and
                // opened from there so the shipped file stays unchanged. Any failure shows message
                // 0433.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tmpPath, true);
                Process.Start(tmpPath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmShowWarning = new frmMessage("0433", "3", "", "Thông báo");
                frmShowWarning.ShowDialog();
            }
	    }
	    /// <summary>
	    /// Marks the identity type and number cells of one row according to the resident-abroad
	    /// flag. iwarningColor is raised to 1 or 2 and never lowered.
	    /// </summary>
	    private void batBuocNhapHoChieuCccd(HTKKCMCTableInfo table, SheetView sView, int rowStart, int row, int colSoGiayTo, int sheetIndex, ref int iwarningColor)
        {
            // Type texts are compared ignoring case, so a stored selection must match these words
            // except for letter case.
            string maLoaiGiayTo_HoChieu = "Hộ chiếu";
            string maLoaiGiayTo_the_CCCD = "Thẻ CCCD/Số định danh cá nhân";
            string maLoaiGiayTo_Giay_Khai_Sinh = "Giấy khai sinh";
            string maLoaiGiayTo_Khac = "Khác";

            // When the flag is set and the type is not allowed, E_56 goes on the first type
            // control and E_58 on the second. E_57 is used on both controls when the flag is
            // clear. E_23 is used when an allowed type has no number.
            string bbTickLoaiGiayTo_CM_CC_CCCD_CN = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(
                sView, GeneralFunctions.ArrayCellId("E_56"));
            string bbTickLoaiGiayTo_Khac_Ho_Chieu = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(
                sView, GeneralFunctions.ArrayCellId("E_57"));
            string bbCotSoXuatCanhNhapCanh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(
                 sView, GeneralFunctions.ArrayCellId("E_23"));
            string bbNhapLoaiGiayToThuocKhacHC_CCCD_GKS
                 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(
                 sView, GeneralFunctions.ArrayCellId("E_58"));

            // Column E is read only for the early exit below.
            int colLoaiGiayTo = HTKKFile.ColumnLettersToIndex("E");
            HTKKCMCTableCellInfo nptNguoiVNsongNN = table.RowsInfo.Cells.Find(x => x.Path == "nguoiVNSongNN_NguoiNN");
            // The type controls are located by Controltype. Either one may be missing, so each
            // marking step checks it for null separately.
            HTKKCMCTableCellInfo colLoaiGiayTo_cb = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_128");
            HTKKCMCTableCellInfo colLoaiGiayTo_cb2 = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_129");

            // Tables without the resident-abroad column are not checked.
            if (nptNguoiVNsongNN == null) return;
            // rowStart plus the 0-based table offset gives the 1-based sheet row.
            int dataRow = rowStart + row;
            // Marks on the flag, both type cells and the number cell are cleared before the row is
            // re-evaluated, so a row that now passes shows no mark.
            HTKKFile.RemoveValidate(sView, dataRow - 1, nptNguoiVNsongNN.CellTemplate.ColIndex - 1);
            if (colLoaiGiayTo_cb != null)
                HTKKFile.RemoveValidate(sView, dataRow - 1, colLoaiGiayTo_cb.CellTemplate.ColIndex - 1);
            if (colLoaiGiayTo_cb2 != null)
                HTKKFile.RemoveValidate(sView, dataRow - 1, colLoaiGiayTo_cb2.CellTemplate.ColIndex - 1);
            HTKKFile.RemoveValidate(sView, dataRow - 1, colSoGiayTo - 1);
            object tickVal = null;
            // Convert.ToBoolean treats a null value as false. A text value other than "True" or
            // "False" throws, and the calling validator's catch ends validation of that sheet.
            object objNgSongNN = sView.Cells[dataRow - 1, nptNguoiVNsongNN.CellTemplate.ColIndex - 1].Value;
            // When both type columns exist, the DC_129 value replaces the DC_128 value.
            if (colLoaiGiayTo_cb != null)
                tickVal = sView.Cells[dataRow - 1, colLoaiGiayTo_cb.CellTemplate.ColIndex - 1].Value;
            if (colLoaiGiayTo_cb2 != null)
                tickVal = sView.Cells[dataRow - 1, colLoaiGiayTo_cb2.CellTemplate.ColIndex - 1].Value;
            object objSoGiayTo = sView.Cells[dataRow - 1, colSoGiayTo - 1].Value;
            object objLoaiGiayTo = sView.Cells[dataRow - 1, colLoaiGiayTo - 1].Value;

            // Type and number both empty, while column E has content. On sheet 3 this marks
            // yellow; on sheets 1 and 2 it returns without marking.
            bool thieuLoaiVaSoGiayTo = (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                && (tickVal == null || tickVal.ToString().Trim() == "")
                && (objSoGiayTo == null || objSoGiayTo.ToString().Trim() == "");
            // Every row that takes this early exit skips the type rules below, so its
            // resident-abroad flag is never examined, on any sheet.
            if (thieuLoaiVaSoGiayTo && objLoaiGiayTo != null && objLoaiGiayTo.ToString() != "")
            {
                if (sheetIndex == 3)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView,
                        dataRow - 1, colSoGiayTo - 1, "Nhập số giấy tờ");
                    if (colLoaiGiayTo_cb != null) HTKKFile.SetNodeBackGroundYellow(sView,
                        dataRow - 1, colLoaiGiayTo_cb.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                    if (colLoaiGiayTo_cb2 != null) HTKKFile.SetNodeBackGroundYellow(sView,
                        dataRow - 1, colLoaiGiayTo_cb2.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                    if (iwarningColor != 2) iwarningColor = 1;
                }

                return;
            }


            // When the resident-abroad flag is set, the allowed types are passport, birth
            // certificate and other. Otherwise only the citizen ID card and CMND are allowed. An
            // allowed type still needs a number.
            if (Convert.ToBoolean(objNgSongNN))
            {
                // Example: with the flag set and the type "Thẻ CCCD/Số định danh cá nhân", the
                // type cells are marked. With the flag set, the type "Hộ chiếu" and an empty
                // number, the number cell is marked instead.
                if (tickVal == null || (tickVal.ToString().Trim().ToLower() != maLoaiGiayTo_HoChieu.ToLower() &&
                        tickVal.ToString().Trim().ToLower() != maLoaiGiayTo_Giay_Khai_Sinh.ToLower() &&
                        tickVal.ToString().Trim().ToLower() != maLoaiGiayTo_Khac.ToLower()))
                {
                    if (colLoaiGiayTo_cb != null) HTKKFile.SetNodeBackGroundPink(sView,
                        dataRow - 1, colLoaiGiayTo_cb.CellTemplate.ColIndex - 1, bbTickLoaiGiayTo_CM_CC_CCCD_CN, row + 1);
                    if (colLoaiGiayTo_cb2 != null) HTKKFile.SetNodeBackGroundPink(sView,
                        dataRow - 1, colLoaiGiayTo_cb2.CellTemplate.ColIndex - 1, bbNhapLoaiGiayToThuocKhacHC_CCCD_GKS, row + 1);
                    iwarningColor = 2;
                }
                if (tickVal != null && (tickVal.ToString().Trim().ToLower() == maLoaiGiayTo_HoChieu.ToLower() ||
                        tickVal.ToString().Trim().ToLower() == maLoaiGiayTo_Giay_Khai_Sinh.ToLower() ||
                        tickVal.ToString().Trim().ToLower() == maLoaiGiayTo_Khac.ToLower())
                    && (objSoGiayTo == null || string.IsNullOrEmpty(objSoGiayTo.ToString())))
                {
                    HTKKFile.SetNodeBackGroundPink(sView,
                       dataRow - 1, colSoGiayTo - 1, bbCotSoXuatCanhNhapCanh, row + 1);
                    iwarningColor = 2;
                }
            }
            else
            {
                // Example: with the flag clear, the type "Khác" marks both type controls with the
                // E_57 text. "CMND" in any letter case is accepted, and then a number is required.
                if (tickVal == null || (tickVal.ToString().ToLower() != maLoaiGiayTo_the_CCCD.ToLower() &&
                        tickVal.ToString().ToLower() != CMND.ToLower()))
                {
                    if (colLoaiGiayTo_cb != null) HTKKFile.SetNodeBackGroundPink(sView,
                        dataRow - 1, colLoaiGiayTo_cb.CellTemplate.ColIndex - 1, bbTickLoaiGiayTo_Khac_Ho_Chieu, row + 1);
                    if (colLoaiGiayTo_cb2 != null) HTKKFile.SetNodeBackGroundPink(sView,
                        dataRow - 1, colLoaiGiayTo_cb2.CellTemplate.ColIndex - 1, bbTickLoaiGiayTo_Khac_Ho_Chieu, row + 1);
                    iwarningColor = 2;
                }
                if (tickVal != null && (tickVal.ToString().Trim().ToLower() == maLoaiGiayTo_the_CCCD.ToLower()
                    || tickVal.ToString().Trim().ToLower() == CMND.ToLower())
                    && (objSoGiayTo == null || string.IsNullOrEmpty(objSoGiayTo.ToString())))
                {
                    HTKKFile.SetNodeBackGroundPink(sView,
                       dataRow - 1, colSoGiayTo - 1, bbCotSoXuatCanhNhapCanh, row + 1);
                    iwarningColor = 2;
                }

            }
        }
        /// <summary>
        /// Opens the 05-2 list when the active cell is row 2, column 3 (both 0-based).
        /// </summary>
        public void ButtonClick_2(
    FpSpread winFpSpread,
    HTKKCMCToKhaiInfo ToKhaiInfo,
    HTKKCMCTTinChungInfo TTinChung,
    HTKKPeriodInfo PeriodInfo,
    Dictionary<string, int> DicSheet)
        {
            try
            {
                int curCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int curRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int curSheet = winFpSpread.ActiveSheetIndex;

                if (curRow == 2 && curCol == 3)
                {
                    ShowBangKe("Bang_Ke_05_2_QTT_TT80.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Finishes an Excel import into the active sheet. For 05-1 or 05-3 with dependant rows,
        /// every 05-3 row is recomputed and the 05-1 counts and totals are rebuilt from the table
        /// values. For 05-1, each row then gets AK from BJ, a column 25 worked out in code, its
        /// locks and its AO. The main total is refreshed in every case.
        /// </summary>
        public void FinishImportExcel(
      FpSpread winFpSpread,
      HTKKCMCToKhaiInfo ToKhaiInfo,
      HTKKCMCTTinChungInfo TTinChung,
      HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recalculation is switched off while many cells are written. This avoids
                // re-evaluating the sheet after every assignment, and it is switched back on at
                // the end.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int ActiveSheetIndex = winFpSpread.ActiveSheetIndex;
                // SheetInfos is indexed by the active sheet number, so the active sheet needs a
                // sheet info that has at least one table.
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[ActiveSheetIndex];
                HTKKCMCTableInfo SheetTable = SheetInfo.Tables[0];
                int bodyRowStart = SheetTable.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.ActiveSheet;
                // Appendix 05-3 is recomputed only when its table holds at least one row.
                if ((ActiveSheetIndex == 1 || ActiveSheetIndex == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                    int rowStart = table_PL05_3.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                    {
                        // This uses the PeriodInfo argument, not _PeriodInfo.
                        TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart + i);
                    }
                }

                // This runs after the per-row 05-3 recomputation above, because it reads the
                // path_16 month counts that the recomputation writes.
                if ((ActiveSheetIndex == 1 || ActiveSheetIndex == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1],
                        ToKhaiInfo.SheetInfos[1].Tables[0],
                        ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }
                // Only a 05-1 import rewrites the per-row columns. A 05-3 import stops after the
                // count rebuild and the main total.
                if (ActiveSheetIndex == 1)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                    int bodyTableRow = 0;
                    foreach (HTKKCMCRowValue itemRow in table.RowsValues)
                    {
                        // Each row has its own try block, so one bad row is logged with its
                        // position and formula while the remaining rows are still processed.
                        try
                        {
                            bool naptrongTinh = Convert.ToBoolean(sView.Cells[bodyRowStart + bodyTableRow - 1, colCt10_PL_05_1 - 1].Value);
                            bool naptruocTinh = Convert.ToBoolean(sView.Cells[bodyRowStart + bodyTableRow - 1, colCt11_PL_05_1 - 1].Value);
                            double calculatedValueCt22 = Convert.ToDouble(sView.Cells[bodyRowStart + bodyTableRow - 1, colCt22_PL_05_1 - 1].Value);
                            double calculatedValueCt24 = Convert.ToDouble(sView.Cells[bodyRowStart + bodyTableRow - 1, colCt24Formualar_PL_05_1 - 1].Value);
                            double FormularValueCt25 = 0;
                            if (
                                 naptrongTinh || naptruocTinh
                               )
                            {
                                if (calculatedValueCt24 - calculatedValueCt22 < 0)
                                    FormularValueCt25 = Math.Round((calculatedValueCt24 - calculatedValueCt22) * -1, 0);
                            }

                            // The computed BJ value is written into the editable AK cell. Then
                            // column 25 is filled before the lock and AO recalculation, because
                            // TinhChiTieu26_27_PL05_1 reads AK.
                            sView.Cells[bodyRowStart + bodyTableRow - 1, colCt24_PL_05_1 - 1].Value = calculatedValueCt24;
                            sView.Cells[bodyRowStart + bodyTableRow - 1, colCt25_PL_05_1 - 1].Value = FormularValueCt25;
                            LockUnLockCt13_23_05_1(winFpSpread, table, bodyRowStart + bodyTableRow);
                            LockUnlockCol24Col25_PL05_1(sView, bodyRowStart + bodyTableRow);
                            TinhChiTieu26_27_PL05_1(sView, bodyRowStart + bodyTableRow);
                        }
                        catch (Exception ex0)
                        {
                            // The log text records the data start row, the column of the column 25
                            // formula, the table offset and the formula text, to locate the
                            // failing cell.
                            string logmsg = "rowStart" + bodyRowStart +
                                "colCt25Formualar_PL_05_1" + colCt25Formualar_PL_05_1 +
                                "_r_" + bodyTableRow +
                                "Formula" + sView.Cells[bodyRowStart + bodyTableRow - 1, colCt25Formualar_PL_05_1 - 1].Formula;
                            HTKKFile.Log(logmsg, ex0);
                            HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex0);
                        }
                        bodyTableRow++;

                    }

                }
                // The main sheet total is refreshed after every appendix row has been updated.
                SetValueCt17_TK(winFpSpread);
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the Value of AV_3 on sheet 1 into U_49 on sheet 0; the source's displayed text is
        /// not used. Callers run it after their row updates are done.
        /// </summary>
        public void SetValueCt17_TK(FpSpread winFpSpread)
        {
            try
            {
                // The main sheet cell U_49 takes the value computed in AV_3 of appendix 05-1.
                winFpSpread.Sheets[0].Cells[cellCt17_TK[1], cellCt17_TK[0]].Value
                    = winFpSpread.Sheets[1].Cells[cellCt17Formualar_TK[1], cellCt17Formualar_TK[0]].Value;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Pl 05_1
        /// </summary>
        /// <param name="row"></param>
        public void SetValueCt17_PL_05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int row)
        {
            // Copies BI into W for one 1-based sheet row, or for every 05-1 row when row is 0 or
            // less. It then re-locks AQ from AO for each row it touched. Example: row 12 copies
            // Cells[11, 60] into Cells[11, 22].
            try
            {
                // A row of 0 or less means every data row of appendix 05-1. Otherwise only that
                // 1-based sheet row is handled.
                if (row <= 0)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        winFpSpread.Sheets[1].Cells[rowStart + i - 1, colCt17_PL_05_1 - 1].Value
                        = winFpSpread.Sheets[1].Cells[rowStart + i - 1, colCt17Formualar_PL_05_1 - 1].Value;
                        // The AQ lock reads AO, which this method does not recompute, so it uses
                        // whatever AO holds at that moment.
                        LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                    }
                }
                else
                {
                    winFpSpread.Sheets[1].Cells[row - 1, colCt17_PL_05_1 - 1].Value
                        = winFpSpread.Sheets[1].Cells[row - 1, colCt17Formualar_PL_05_1 - 1].Value;
                    LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], row);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// </summary>
        /// <param name="sView_PL_05_1"></param>
        /// <param name="table_PL05_1"></param>
        /// <param name="table_PL05_3"></param>
        public void TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(
            SheetView sView_PL_05_1,
            HTKKCMCTableInfo table_PL05_1,
            HTKKCMCTableInfo table_PL05_3, bool isShowOnSview)
        {
            // Rebuilds each 05-1 row's dependant count and total from the 05-3 table. It matches
            // on the ct08 value stored in the 05-1 row values, not on the sheet text. For each row
            // with an MST, the results go into the row values (ct16, path_26) and, when
            // isShowOnSview is true, into columns U and BF of the sheet.
            try
            {
                HTKKCMCRowInfo TableRowInfo_PL_05_1 = table_PL05_1.RowsInfo;
                HTKKCMCRowInfo TableRowInfo_PL_05_3 = table_PL05_3.RowsInfo;
                // A missing Path gives -1, and the first row access throws. That stops the whole
                // rebuild, and the rows already processed keep their new values.
                int indexCt08_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int indexCt16_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                int indexCt26_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "path_26");
                int rowStart_PL05_1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                int colFormularCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("BF");
                int bodyTableRow_PL05_1 = 0;

                foreach (HTKKCMCRowValue row_PL05_1 in table_PL05_1.RowsValues)
                {
                    string mst_PL05_1 = row_PL05_1.RowValue[indexCt08_PL05_1];
                    int rowShow_PL_05_1 = rowStart_PL05_1 + bodyTableRow_PL05_1;
                    // Rows without an MST keep their previous ct16 and path_26 values.
                    if ((!string.IsNullOrEmpty(mst_PL05_1)))
                    {
                        int soNguoiPhuThuoc = 0;
                        double tongSoTienDuocGiamTru = Cot16VaTongSoTienNPT_PL_05_1(mst_PL05_1, table_PL05_3, ref soNguoiPhuThuoc);
                        // The counts are written back to the row values as strings, so that saving
                        // reflects them even when isShowOnSview is false.
                        row_PL05_1.RowValue[indexCt16_PL05_1] = soNguoiPhuThuoc.ToString();
                        row_PL05_1.RowValue[indexCt26_PL05_1] = tongSoTienDuocGiamTru.ToString();
                        if (isShowOnSview)
                        {
                            sView_PL_05_1.Cells[rowShow_PL_05_1 - 1, colCt16_PL_05_1 - 1].Value = soNguoiPhuThuoc;
                            // The total goes to BF, the same cell other methods fill with the
                            // dependant total.
                            sView_PL_05_1.Cells[rowShow_PL_05_1 - 1, colFormularCt24_PL_05_1 - 1].Value = tongSoTienDuocGiamTru;
                        }

                    }
                    bodyTableRow_PL05_1++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// gets the TableRowIndex of the targetted row.
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="iRow"></param>
        /// <returns></returns>
        public int GetTableRowIndex(int startRow, int iRow)
        {
            // Returns -1 when iRow lies above the table's first data row. Callers index RowsValues
            // with this result, so a -1 throws, and their catch block only logs it.
            return iRow - startRow >= 0 ? (iRow - startRow) : -1;
        }

        /// <summary>
        /// Sums the path_16 month counts of the 05-3 rows whose ct08 equals mst_PL05_1 and returns
        /// that sum times 4400000. The number of matching rows goes out through soNguoiPhuThuoc. On
        /// an exception the method logs, returns 0 and leaves soNguoiPhuThuoc as the caller passed
        /// it, which is 0 at every call in this class.
        /// </summary>
        public double Cot16VaTongSoTienNPT_PL_05_1(string mst_PL05_1, HTKKCMCTableInfo table_PL05_3, ref int soNguoiPhuThuoc)
        {
            try
            {
                // A missing ct08 or path_16 column gives -1. The RowValue access inside the query
                // then throws when the rows are enumerated, and the catch returns 0.
                int indexCt08_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int indexColThoaMan16Ma = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                // The match is an exact string comparison, so a value with extra spaces or a
                // different length finds no rows. The result is then count 0 and total 0.
                IEnumerable<HTKKCMCRowValue> Rows = table_PL05_3.RowsValues.Where(x => x.RowValue[indexCt08_PL05_3] == mst_PL05_1);
                double tongSoTienGiamTru = 0;

                foreach (HTKKCMCRowValue rowEntity in Rows)
                {
                    // Convert.ToInt32 rejects non-integer text such as "2.5". That also ends in
                    // the catch and a result of 0.
                    int thoaMan16Ma = !string.IsNullOrEmpty(rowEntity.RowValue[indexColThoaMan16Ma])
                        ? Convert.ToInt32(rowEntity.RowValue[indexColThoaMan16Ma])
                        : 0;
                    // Each matching row of appendix 05-3 adds its path_16 value times 4400000. For
                    // example, rows holding 3 and 2 give (3 + 2) × 4400000 = 22000000. An empty
                    // path_16 counts as 0.
                    tongSoTienGiamTru += (thoaMan16Ma) * (4400000);
                }
                // The dependant count is every row whose ct08 equals the given MST, even rows that
                // added nothing to the total. The query is run again here, so it sees the table as
                // it is now.
                soNguoiPhuThuoc = Rows.Count();
                return tongSoTienGiamTru;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="tuThang"></param>
        /// <param name="denThang"></param>
        /// <returns></returns>
        public int TinhSoThang(string tuThang, string denThang)
        {
            // Example: 11/2023 to 02/2024 gives (2024 − 2023) × 12 + 2 − 11 + 1 = 4. An end month
            // before the start gives 0 or a negative count, which is returned unchanged. For
            // example, 05/2024 to 03/2024 gives −1.
            try
            {
                // A missing start or end month yields 0, not an exception.
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang))
                    return 0;
                else
                    return ((ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy").Year
                        - ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy").Year) * 12)
                        + ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy").Month
                        - ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy").Month + 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any exception during the conversion also yields 0, so callers cannot tell a bad
                // period from an empty one.
                return 0;

            }
        }


        /// <summary>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        public void TinhCot15VaCot16VaSoTienNPTTuPL_05_3(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKPeriodInfo PeriodInfo,
            int row)
        {
            // Works on one 1-based 05-3 sheet row. It reads the two change months from S and U.
            // When both are present, it writes the inclusive month count to AK, that count times
            // 4400000 to AL, and an out-of-period flag for each month to AG and AH. It then stores
            // the flags and the count in the row values under path_14, path_15 and path_16. A row
            // above the table start makes the RowsValues access throw, which is logged with
            // nothing written.
            try
            {
                SheetView sView_PL_05_3 = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_PL05_3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                int tableRowIndex = GetTableRowIndex(rowStart_PL05_3, row);
                // RowsValues is indexed with the row's offset from the table start, so row must be
                // a sheet row at or below DataLocationTemplateRowStart.
                HTKKCMCRowValue Row_PL05_3_tmp = table_PL05_3.RowsValues[tableRowIndex];

                int colThoaMan15Ma_PL_05_3 = HTKKFile.ColumnLettersToIndex("AG");
                int colThoaMan16Ma_PL_05_3 = HTKKFile.ColumnLettersToIndex("AH");
                int colBieuThucLuyTien_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int colFormularCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AL");
                // The "01/" prefix turns the MM/yyyy period into a dd/MM/yyyy date on the first of
                // the month, so whole months compare correctly.
                DateTime tuThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                DateTime denThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");
                // Text is read, not Value, so each month is parsed from what the cell displays.
                string ngayThayDoiCuTru_PL_05_3 = sView_PL_05_3.Cells[row - 1, colCt15_PL_05_3 - 1].Text.Trim();
                string ngayThayDoiNPT_PL_05_3 = sView_PL_05_3.Cells[row - 1, colCt16_PL_05_3 - 1].Text.Trim();
                // The change months in columns S and U are parsed the same way. The result is used
                // only after the check below confirms both texts are non-empty.
                DateTime tuNgayThayDoiThongTinDangKy_PL_05_3 = ConvertHelpers.ConvertToDateTime2("01/" + ngayThayDoiCuTru_PL_05_3, "dd/MM/yyyy");
                DateTime denNgayThayDoiThongTinDangKy_PL_05_3 = ConvertHelpers.ConvertToDateTime2("01/" + ngayThayDoiNPT_PL_05_3, "dd/MM/yyyy");
                // If either month is blank, neither the sheet nor the row values are touched, and
                // earlier results stay in place.
                if (!string.IsNullOrEmpty(ngayThayDoiCuTru_PL_05_3) && !string.IsNullOrEmpty(ngayThayDoiNPT_PL_05_3))
                {
                    // The months between the two change dates, counted inclusively. For example,
                    // 02/2024 to 06/2024 gives 5.
                    int soThang
                           = TinhSoThang(ngayThayDoiCuTru_PL_05_3, ngayThayDoiNPT_PL_05_3);
                    // These AK/AL cells are on sheet 3 (appendix 05-3), even though the local
                    // names carry the 05_1 suffix.
                    sView_PL_05_3.Cells[row - 1, colBieuThucLuyTien_PL_05_1 - 1].Value = soThang;
                    // The monthly amount times the month count. For example, 5 months × 4400000 =
                    // 22000000.
                    sView_PL_05_3.Cells[row - 1, colFormularCt24_PL_05_1 - 1].Value = soThang * 4400000;

                    // The flag is 1 when the first change month falls before the period start or
                    // after the period end, and 0 when it lies inside the period.
                    int thangThoaManCt15Ma = (DateTime.Compare(tuNgayThayDoiThongTinDangKy_PL_05_3, tuThang) < 0
                        || DateTime.Compare(denThang, tuNgayThayDoiThongTinDangKy_PL_05_3) < 0) ? 1 : 0;
                    // Example: for a period of 01/2024 to 12/2024, S = 12/2023 gives a flag of 1.
                    // S = 12/2024 gives 0, because the end bound is inclusive.
                    sView_PL_05_3.Cells[row - 1, colThoaMan15Ma_PL_05_3 - 1].Value = thangThoaManCt15Ma;

                    // The same range test, applied to the second change month.
                    int thangThoaManCt16Ma = (DateTime.Compare(denNgayThayDoiThongTinDangKy_PL_05_3, tuThang) < 0
                        || DateTime.Compare(denThang, denNgayThayDoiThongTinDangKy_PL_05_3) < 0) ? 1 : 0;
                    sView_PL_05_3.Cells[row - 1, colThoaMan16Ma_PL_05_3 - 1].Value = thangThoaManCt16Ma;

                    // Row-value positions are looked up by Path on each call. A missing path gives
                    // -1, and the writes below then throw after the sheet cells have already been
                    // set.
                    int indexPL05_3Ct15Ma
                        = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_14");
                    int indexPL05_3Ct16Ma
                        = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_15");
                    int indexPL05_3Ct16
                        = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                    // The table row values are updated alongside the sheet so that
                    // Cot16VaTongSoTienNPT_PL_05_1 reads the new path_16 month count.
                    Row_PL05_3_tmp.RowValue[indexPL05_3Ct16Ma] = thangThoaManCt15Ma.ToString();
                    Row_PL05_3_tmp.RowValue[indexPL05_3Ct15Ma] = thangThoaManCt16Ma.ToString();
                    Row_PL05_3_tmp.RowValue[indexPL05_3Ct16] = soThang.ToString();

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks or unlocks the AQ tick of a 1-based 05-1 row from the AO value already on the
        /// sheet. Example: AO = 30000 selects the unlocking call, while AO = 0, 50000 or 60000
        /// selects the locking call. Both branches pass false as the last argument.
        /// TinhChiTieu26_27_PL05_1 instead passes the current tick when AO stays in range.
        /// </summary>
        public void LockUnLockCot27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int colBieuThucLuyTien_PL_05_1 = HTKKFile.ColumnLettersToIndex("AO");
                int colThoaMan16_PL_05_1 = HTKKFile.ColumnLettersToIndex("AQ");
                // An empty AO converts to 0, so the column is locked.
                double calBieuThucLuyTien = Convert.ToDouble(sView.Cells[row - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);
                // The same (0, 50000) window, read from AO, decides whether AQ is unlocked. Here
                // the upper bound is exclusive, so exactly 50000 locks the column.
                if (calBieuThucLuyTien < 50000 && calBieuThucLuyTien > 0)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colThoaMan16_PL_05_1, false, false, false);
                }
                else
                    GeneralFunctions.LockUnLockCol2(sView, row, colThoaMan16_PL_05_1, true, true, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void LockUnlockCol24Col25_PL05_1(SheetView sView, int row)
        {

            try
            {
                int colThoaMan12_PL_05_1 = HTKKFile.ColumnLettersToIndex("I");
                int colThoaMan13_PL_05_1 = HTKKFile.ColumnLettersToIndex("K");
                int colChiTieu24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int colChiTieu25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AM");
                // Null cells convert to false, so an empty row falls into the no-tick case.
                bool naptrongTinh = Convert.ToBoolean(sView.Cells[row - 1, colThoaMan12_PL_05_1 - 1].Value);
                bool naptruocTinh = Convert.ToBoolean(sView.Cells[row - 1, colThoaMan13_PL_05_1 - 1].Value);
                if ((naptrongTinh && !naptruocTinh))
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu24_PL_05_1, true, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu25_PL_05_1, true, false, 0);
                }
                else if (naptruocTinh)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu24_PL_05_1, false, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu25_PL_05_1, false, false, 0);
                }
                else if (!naptrongTinh && !naptruocTinh)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu24_PL_05_1, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu25_PL_05_1, true, true, 0);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu24_PL_05_1, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colChiTieu25_PL_05_1, true, true, 0);

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region clear, refresh, update formmula

        /// <summary>
        /// UpdateToKhaiVaPL05_1 reads the stored _PeriodInfo, so AutoBindData_0 must have run
        /// before a clear.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Clearing recomputes appendix 05-3 and appendix 05-1 from whatever data remains.
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Rebuilds the 05-1 counts from the table values and shows them, then runs the full
        /// recomputation, which overwrites U and BF again from the MST text on the sheet. It always
        /// returns true; failures inside are only logged.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread,
    HTKKCMCToKhaiInfo ToKhaiInfo,
    HTKKCMCTTinChungInfo TTinChung,
    HTKKPeriodInfo PeriodInfo)
        {
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(
            winFpSpread.Sheets[1],
            ToKhaiInfo.SheetInfos[1].Tables[0],
            ToKhaiInfo.SheetInfos[3].Tables[0], true);
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
            return true;
        }
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            // This uses the stored _ToKhaiInfo, so it depends on AutoBindData_0 having
            // run.
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }

        #endregion

        #region Phụ lục 05-2/TNCN-QTT
        /// <summary>
        /// Clearing appendix 05-2 triggers no recomputation.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
        }
        /// <summary>
        /// Always returns true, with no recalculation for appendix 05-2.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            return true;
        }
        /// <summary>
        /// A refresh of appendix 05-2 does nothing.
        /// </summary>
        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
        }
        #endregion

        #region Phụ lục 05-3/TNCN-QTT
        /// <summary>
        /// 05-1 rows count their dependants from 05-3, so clearing 05-3 runs the same recomputation
        /// as a 05-1 clear.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Runs the same sequence as UpdateFormula_1, then a pass that applies every lock and
        /// recomputes AO for each 05-1 row. It always returns true.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {

            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(
                winFpSpread.Sheets[1],
                ToKhaiInfo.SheetInfos[1].Tables[0],
                ToKhaiInfo.SheetInfos[3].Tables[0],
                true);
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
            // After the recomputation, every appendix 05-1 row is re-locked and AO is
            // recalculated.
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                LockUnlockCol24Col25_PL05_1(sView, rowStart + i);
                TinhChiTieu26_27_PL05_1(sView, rowStart + i);
            }

            return true;
        }
        /// <summary>
        /// Like Refresh_1, this passes the stored _ToKhaiInfo.
        /// </summary>
        public void Refresh_3(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }
        /// <summary>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void UpdateToKhaiVaPL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Recomputes every 05-3 row first. Then, for each 05-1 row, it rebuilds the dependant
            // count and total from the MST text on the sheet, copies columns 17, 24 and 25 from
            // their computed columns, applies the AK/AM lock and recomputes AO. Last, it refreshes
            // the main total. The O/AI radio lock is not applied in this pass. Both the 05-3 step
            // and the month count use _PeriodInfo.
            try
            {
                // 05-3 is recomputed first, because the 05-1 totals below read its month counts.
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_PL05_3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_3.RowsValues.Count; i++)
                {
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, rowStart_PL05_3 + i);
                }
                HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                int soThang = TinhSoThang(_PeriodInfo.TuThang, _PeriodInfo.DenThang);
                int rowStart_PL05_1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                int bodyTableRow_PL05_1 = 0;
                foreach (HTKKCMCRowValue row_PL05_1 in table_PL05_1.RowsValues)
                {
                    int dataRow_PL05_1 = rowStart_PL05_1 + bodyTableRow_PL05_1;
                    int soNguoiPhuThuoc = 0;
                    // The MST is read from the sheet text, not the table values, so unsaved edits
                    // are included.
                    string mst_PL05_1 = sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colCt08_PL_05_1 - 1].Text.Trim();
                    // A blank MST matches only the 05-3 rows whose ct08 is blank. For such rows
                    // the result is replaced by 0 just below.
                    double tongSoTienDuocGiamTru = Cot16VaTongSoTienNPT_PL_05_1(mst_PL05_1, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);
                    sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colCt16_PL_05_1 - 1].Value
                        = string.IsNullOrEmpty(mst_PL05_1) ? 0 : soNguoiPhuThuoc;
                    sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colTongGiaTriNPT_PL_05_1 - 1].Value
                        = string.IsNullOrEmpty(mst_PL05_1) ? 0 : tongSoTienDuocGiamTru;
                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, dataRow_PL05_1);
                    double thangThoaManCt17Ma
                      = Convert.ToDouble(sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);
                    sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colCt24_PL_05_1 - 1].Value
                        = sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colCt24Formualar_PL_05_1 - 1].Value;
                    sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colCt25_PL_05_1 - 1].Value
                        = sView_PL_05_1.Cells[dataRow_PL05_1 - 1, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], dataRow_PL05_1);
                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], dataRow_PL05_1);
                    bodyTableRow_PL05_1++;
                }
                // The main sheet total is updated last, after all rows are done.
                SetValueCt17_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion
        /// <summary>
        /// Sets the lock on columns O and AI of appendix 05-1 from the Y_7 radio on the main sheet.
        /// It handles one 1-based row, or every data row when row is negative. The same isUnlock
        /// value is passed for both LockUnLockCol2 flags.
        /// </summary>
        public void LockUnLockCt13_23_05_1(FpSpread winFpSpread, HTKKCMCTableInfo table, int row)
        {
            try
            {
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                SheetView sView = winFpSpread.Sheets[0];
                int[] cellRadio = GeneralFunctions.ArrayCellId("Y_7");
                int colCt13_PL_05_1 = HTKKFile.ColumnLettersToIndex("O");
                int colCt23_PL_05_1 = HTKKFile.ColumnLettersToIndex("AI");
                int colThoaMan16_PL_05_1 = HTKKFile.ColumnLettersToIndex("AO");
                int colThoaMan16TtMa_PL_05_1 = HTKKFile.ColumnLettersToIndex("AQ");
                int colPL05_1ct16Ma = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct26");
                // The Y_7 radio on the main sheet decides the lock state. When it is false or
                // empty, columns O and AI on appendix 05-1 are unlocked, and when it is true they
                // are locked.
                int is1 = !Convert.ToBoolean(sView.Cells[cellRadio[1], cellRadio[0]].Value) ? 1 : 0;
                bool isUnlock = is1 == 1 ? true : false;
                int rowStart = table.Location.DataLocationTemplateRowStart;
                // A negative row means every data row of the table. Otherwise only the given sheet
                // row is handled.
                if (row < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        GeneralFunctions.LockUnLockCol2(sView_PL_05_1, rowStart + i, colCt13_PL_05_1, isUnlock, isUnlock, 0);
                        GeneralFunctions.LockUnLockCol2(sView_PL_05_1, rowStart + i, colCt23_PL_05_1, isUnlock, isUnlock, 0);
                    }
                }
                else
                {
                    int tableRowIndex = GetTableRowIndex(rowStart, row);
                    // Indexing RowsValues here throws for a row above the table start, which skips
                    // the locking for that call.
                    HTKKCMCRowValue Row_PL05_1_tmp = table.RowsValues[tableRowIndex];

                    GeneralFunctions.LockUnLockCol2(sView_PL_05_1, row, colCt13_PL_05_1, isUnlock, isUnlock, 0);
                    GeneralFunctions.LockUnLockCol2(sView_PL_05_1, row, colCt23_PL_05_1, isUnlock, isUnlock, 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Nạp tờ khai XML
        /// <summary>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportXML(
      FpSpread winFpSpread,
      HTKKCMCToKhaiInfo ToKhaiInfo,
      HTKKCMCTTinChungInfo TTinChung,
      HTKKPeriodInfo PeriodInfo)
        {
            // After an XML import, recomputes every 05-3 row with the PeriodInfo argument. It
            // rebuilds the 05-1 counts and totals when 05-3 holds more than one row, then
            // reindexes the sheet templates. Unlike FinishImportExcel, it does not recompute 05-1
            // columns 17, 24 and 25 or the locks, and it does not refresh the main total.
            try
            {
                // AutoCalculation is switched on the sheet that is active on entry, which may not
                // be sheet 1, the sheet worked on below. The same sheet is switched back at the
                // end.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                // After an XML import, the work always targets appendix 05-1 (sheet 1), whatever
                // sheet is active.
                int ActiveSheetIndex = 1;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[ActiveSheetIndex];
                HTKKCMCTableInfo SheetTable = SheetInfo.Tables[0];
                int bodyRowStart = SheetTable.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.Sheets[ActiveSheetIndex];
                int rowStart = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                {
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart + i);
                }

                // The sheet 3 null check comes after the loop above has already used
                // SheetInfos[3].
                if (ActiveSheetIndex == 1 && ToKhaiInfo.SheetInfos[3] != null && (ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count) > 1)
                {
                    // With exactly one 05-3 row the count test fails, so the 05-1 counts and
                    // totals stay as imported.
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1],
                        ToKhaiInfo.SheetInfos[1].Tables[0],
                        ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }

                // Every sheet except the last one in SheetInfos is reindexed.
                for (int i = 0; i < ToKhaiInfo.SheetInfos.Count - 1; i++)
                {
                    // Example: with four sheet infos, sheets 0, 1 and 2 are passed.
                    GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[i], ToKhaiInfo.SheetInfos[i]);
                }
                winFpSpread.ActiveSheet.AutoCalculation = true;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes AO for a 1-based 05-1 row as the positive part of AK − AG, as a whole number,
        /// then locks or unlocks the AQ tick from that value. Convert.ToInt64 rounds a fractional
        /// difference to the nearest whole number, with halves going to the even neighbour. Empty
        /// AK or AG cells convert to 0.
        /// </summary>
        public void TinhChiTieu26_27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int colCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");
                int colCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int colCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AO");
                int colCt25Tt_PL_05_1 = HTKKFile.ColumnLettersToIndex("AQ");
                double caculateCt23_PL_05_1 = Convert.ToDouble(sView.Cells[row - 1, colCt22_PL_05_1 - 1].Value);
                double caculateCot24_PL_05_1 = Convert.ToDouble(sView.Cells[row - 1, colCt24_PL_05_1 - 1].Value);

                long formularCt25_PL_05_1 = 0;
                if (caculateCot24_PL_05_1 - caculateCt23_PL_05_1 > 0)
                {
                    // Column AO receives the positive part of AK − AG. For example, 30000000 −
                    // 29960000 = 40000. When AG is greater than or equal to AK, the value is 0.
                    formularCt25_PL_05_1 = Convert.ToInt64((caculateCot24_PL_05_1 - caculateCt23_PL_05_1));
                }
                sView.Cells[row - 1, colCt25_PL_05_1 - 1].Value = formularCt25_PL_05_1;

                //chi tiêu Ct25 nằm trong ngưỡng sẽ unlock chi tiêu 27
                //ngược lại sẽ lock
                bool is1 = (formularCt25_PL_05_1 > 0L && formularCt25_PL_05_1 <= 50000L) ? false : true;
                // The tick in AQ is kept only when the range still holds. For example, 40000 keeps
                // it and 60000 clears it.
                bool valAssigned = (formularCt25_PL_05_1 > 0L && formularCt25_PL_05_1 <= 50000L)
                     && Convert.ToBoolean(sView.Cells[row - 1, colCt25Tt_PL_05_1 - 1].Value);

                GeneralFunctions.LockUnLockCol2(sView, row, colCt25Tt_PL_05_1, is1, is1, valAssigned);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
