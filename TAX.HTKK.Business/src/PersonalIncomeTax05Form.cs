/*
 * Drives a spreadsheet form of sheet 0 and table sheets 1 to 3, each grid sheet n mirrored by
 * model ToKhaiInfo.SheetInfos[n].Tables[0]. Sheet 3 rows derive a month count, an amount of months
 * times 4400000 and in-period flags from columns S and U. Sheet 1 rows whose column E matches
 * sheet 3 identifiers get the match count and summed amount, then copy helper columns and re-lock
 * cells. Grid edits reach the model before it is read, and sheet 3 is recomputed before sheet 1 is
 * recounted from it. AutoBindData_0 stores state later handlers need. Validation marks cells pink
 * or yellow and colours tabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance serves one open form. Several handlers read what AutoBindData_0 stored and what
    /// CellClick_3 captured, so the same instance must receive the bind, click and change calls in
    /// the order the user produces them.
    /// </summary>
    public class PersonalIncomeTax05Form
    {
        #region Phu luc 05-1
        /// <summary>
        /// ArrayCellId yields a pair that is used as [1] = row and [0] = column, both passed
        /// straight to Cells, so they act as zero-based indexes. H_5 and AG_5 on sheet 0 receive
        /// PeriodInfo.TenQuyetToan and MaQuyetToan in AutoBindData_0.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_5");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("AG_5");
        /// <summary>
        /// U_49 on sheet 0 is the target and AV_3 on sheet 1 the source of the single copy done by
        /// SetValueCt17_TK.
        /// </summary>
        private int[] cellCt17_TK = GeneralFunctions.ArrayCellId("U_49");
        private int[] cellCt17Formualar_TK = GeneralFunctions.ArrayCellId("AV_3");
        /// <summary>
        /// Column numbers built from letters are treated as 1-based. Handlers compare them
        /// unchanged with the 1-based iCol of a change event and subtract 1 when indexing Cells.
        /// Column E on sheet 1 is the key matched against column E values of sheet 3 rows.
        /// </summary>
        private int colCt07_PL_05_1 = HTKKFile.ColumnLettersToIndex("D");
        private int colCt08_PL_05_1 = HTKKFile.ColumnLettersToIndex("E");
        private int colCt09a_PL_05_1 = HTKKFile.ColumnLettersToIndex("G");
        private int colCt09aMa_PL_05_1 = HTKKFile.ColumnLettersToIndex("BE");
        private int colCt09_PL_05_1 = HTKKFile.ColumnLettersToIndex("H");
        private int colCt10_PL_05_1 = HTKKFile.ColumnLettersToIndex("I");
        private int colCt11_PL_05_1 = HTKKFile.ColumnLettersToIndex("K");
        private int colCt12_PL_05_1 = HTKKFile.ColumnLettersToIndex("M");
        private int colCt13_PL_05_1 = HTKKFile.ColumnLettersToIndex("O");
        private int colCt14_PL_05_1 = HTKKFile.ColumnLettersToIndex("Q");
        private int colCt15_PL_05_1 = HTKKFile.ColumnLettersToIndex("S");
        private int colCt16_PL_05_1 = HTKKFile.ColumnLettersToIndex("U");
        private int colCt17_PL_05_1 = HTKKFile.ColumnLettersToIndex("W");
        /// <summary>
        /// Visible columns and their helper partners pair up as W from BI, AK from BJ and AM from
        /// BK. The handlers copy the helper cell's current value into the visible cell rather than
        /// computing it in code, except FinishImportExcel, which computes AM itself.
        /// </summary>
        private int colCt17Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BI");
        private int colCt20_PL_05_1 = HTKKFile.ColumnLettersToIndex("AC");
        private int colCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");
        private int colCt23_PL_05_1 = HTKKFile.ColumnLettersToIndex("AI");
        private int colCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
        private int colCt24Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BJ");
        private int colCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AM");
        private int colCt25Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BK");
        /// <summary>
        /// BF receives the summed amount taken from sheet 3, written next to the match count in
        /// column U.
        /// </summary>
        private int colTongGiaTriNPT_PL_05_1 = HTKKFile.ColumnLettersToIndex("BF");
        private int colBieuThucLuyTien_PL_05_1 = HTKKFile.ColumnLettersToIndex("BH");
        #endregion

        /// <summary>
        /// Sheet 2 column numbers, used by Validate_2 only to clear and place cell marks. Sheet 2
        /// values themselves are looked up in the model by Path name.
        /// </summary>
        private int colCt07_PL_05_2 = HTKKFile.ColumnLettersToIndex("D");
        private int colCt08_PL_05_2 = HTKKFile.ColumnLettersToIndex("E");
        private int colCt09a_PL_05_2 = HTKKFile.ColumnLettersToIndex("G");
        private int colCt09_PL_05_2 = HTKKFile.ColumnLettersToIndex("H");
        private int colCt12_PL_05_2 = HTKKFile.ColumnLettersToIndex("M");
        private int colCt13_PL_05_2 = HTKKFile.ColumnLettersToIndex("P");
        private int colCt14_PL_05_2 = HTKKFile.ColumnLettersToIndex("R");
        private int colCt15_PL_05_2 = HTKKFile.ColumnLettersToIndex("T");
        private int colCt16_PL_05_2 = HTKKFile.ColumnLettersToIndex("V");
        #region Phu Luc 05-3
        /// <summary>
        /// Sheet 3 column numbers. Validate_3 maps each one to its model cell by matching
        /// CellTemplate.ColIndex, so a template whose columns differ from these letters yields
        /// index -1. The first row access then throws, which ends validation of that sheet.
        /// </summary>
        private int colCt7_PL_05_3 = HTKKFile.ColumnLettersToIndex("C");
        private int colCt08_PL_05_3 = HTKKFile.ColumnLettersToIndex("E");
        private int colCt9_PL_05_3 = HTKKFile.ColumnLettersToIndex("G");
        private int colCt10_PL_05_3 = HTKKFile.ColumnLettersToIndex("I");
        private int colCt11_PL_05_3 = HTKKFile.ColumnLettersToIndex("K");
        private int colCt12_PL_05_3 = HTKKFile.ColumnLettersToIndex("M");
        private int colCt12Ma_PL_05_3 = HTKKFile.ColumnLettersToIndex("AJ");
        private int colCt13_PL_05_3 = HTKKFile.ColumnLettersToIndex("O");
        private int colCt14_PL_05_3 = HTKKFile.ColumnLettersToIndex("Q");
        private int colCt14Ma_PL_05_3 = HTKKFile.ColumnLettersToIndex("AI");
        private int colCt15_PL_05_3 = HTKKFile.ColumnLettersToIndex("S");
        private int colCt16_PL_05_3 = HTKKFile.ColumnLettersToIndex("U");
        /// <summary>
        /// AG and AH hold 0/1 flags that TinhCot15VaCot16VaSoTienNPTTuPL_05_3 writes on the grid.
        /// The value is 1 when the month in S, or in U, falls outside the period.
        /// </summary>
        private int colCt15ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AG");
        private int colCt16ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AH");
        private string mst_PL05_3 = "";
        #endregion


        /// <summary>
        /// Holds the sheet 3 column E text seen before the latest edit. CellClick_3 sets it when an
        /// E cell is clicked, and CellChange_3 overwrites it after an E edit. This lets
        /// CellChange_3 recount sheet 1 rows for both the new and the previous identifier. The
        /// value is shared across all rows, not kept per row.
        /// </summary>
        private string _valueMstOld_PL01_3 = "";
        /// <summary>
        /// Both fields are assigned only in AutoBindData_0. CellChange_0, CellChange_3, Refresh_1,
        /// Refresh_3 and UpdateToKhaiVaPL05_1 (and so the ClearData and UpdateFormula hooks that
        /// call it) read them. Called before binding, they hit a null reference and end in their
        /// logged catch.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        #region Tờ Khai 05/QTT-TNCN - Ban hành kèm theo Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Stores the period and declaration for the later handlers that take them from fields. It
        /// then fills the name and code cells only when MaQuyetToan is non-empty; with an empty
        /// code, H_5 and AG_5 keep whatever the sheet already held.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _PeriodInfo = PeriodInfo;
                _ToKhaiInfo = ToKhaiInfo;
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method's own name and not rethrown. A failure midway
                // therefore leaves the sheet partly updated, with no signal to the caller.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phu luc 05-1 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Prepares sheet 1 after binding. It writes the period's month count, then applies the
        /// three per-row refreshes to each model row. Model row i sits on 1-based sheet row
        /// rowStart + i, which is the row form these helpers expect.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                int[] cellAX_5 = GeneralFunctions.ArrayCellId("AX_5");
                // AX_5 gets the inclusive month count from TinhSoThang. An empty TuThang or
                // DenThang writes 0.
                int soTu = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                sView.Cells[cellAX_5[1], cellAX_5[0]].Value = soTu;
                // The loop is bounded by the model's row count, not by the grid's rows. The
                // refresh covers only rows that exist in SheetInfos[1].Tables[0].
                HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart = table_PL05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, table_PL05_1, rowStart + i);
                    LockUnlockCol24Col25_PL05_1(sView, rowStart + i);
                    TinhChiTieu26_27_PL05_1(sView, rowStart + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phu luc 05-2 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Nothing is bound for sheet 2.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phu luc 05-3 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Although bound for sheet 3, it only reapplies the two sheet 1 lock rules to every sheet
        /// 1 row. No sheet 3 cell is written, and column AO on sheet 1 is not recomputed here.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart3 = table_PL05_3.Location.DataLocationTemplateRowStart;

                HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, table_PL05_1, rowStart1 + i);
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStart1 + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phu luc 05-1 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Handles an edit on sheet 0. An edit in the row holding Y_7 re-evaluates, for every sheet
        /// 1 row, the O/AI lock from Y_7 and recomputes AO with the AQ lock. The column is not
        /// checked, so any cell of that row triggers it. It uses _ToKhaiInfo rather than the
        /// ToKhaiInfo argument.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellY_7 = GeneralFunctions.ArrayCellId("Y_7");
                // ArrayCellId gives a zero-based row while iRow is 1-based, hence the + 1.
                if (iRow == cellY_7[1] + 1)
                {

                    HTKKCMCTableInfo table_PL05_1 = _ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStart = table_PL05_1.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                    {
                        LockUnLockCt13_23_05_1(winFpSpread, table_PL05_1, rowStart + i);
                        TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phu luc 05-1 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Handles an edit on sheet 1. Depending on the edited column it refreshes the sheet 0
        /// total, recounts the row from sheet 3, copies helper columns into W, AK and AM, and
        /// reapplies the lock rules and AO for the edited row only.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_PL_05_1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo checkTableInRow_PL_05_1 = sheetInfo_PL_05_1.Tables[0];
                int rowStart1 = checkTableInRow_PL_05_1.Location.DataLocationTemplateRowStart;
                // Copies the edited grid row into the table model so the model follows what was
                // typed. The steps below read and write grid cells.
                GeneralFunctions.UpdateFromSViewToSInfo(sView_PL_05_1, (int)iRow, -1, checkTableInRow_PL_05_1.RowsInfo, checkTableInRow_PL_05_1);

                int sheetTablecolCt10_PL_05_1 = HTKKFile.ColumnLettersToIndex("I");
                int sheetTablecolCt11_PL_05_1 = HTKKFile.ColumnLettersToIndex("K");
                int sheetTablecolCt12_PL_05_1 = HTKKFile.ColumnLettersToIndex("M");
                int sheetTablecolCt14_PL_05_1 = HTKKFile.ColumnLettersToIndex("Q");
                int sheetTablecolCt15_PL_05_1 = HTKKFile.ColumnLettersToIndex("S");
                int sheetTablecolCt17_PL_05_1 = HTKKFile.ColumnLettersToIndex("W");
                int sheetTablecolCt19_PL_05_1 = HTKKFile.ColumnLettersToIndex("AA");
                int sheetTablecolCt20_PL_05_1 = HTKKFile.ColumnLettersToIndex("AC");
                int sheetTablecolCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int sheetTablecolCt24Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BJ");
                int sheetTablecolCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");


                // The identifier comes from the grid (column E, trimmed), so surrounding spaces
                // typed by the user do not affect the match with sheet 3.
                string mst = sView_PL_05_1.Cells[(int)iRow - 1, colCt08_PL_05_1 - 1].Text.Trim();

                int irowTable = GetTableRowIndex(rowStart1, (int)iRow);

                // An edit in column D only refreshes the sheet 0 copy of AV_3.
                if (iCol == colCt07_PL_05_1)
                {
                    SetValueCt17_TK(winFpSpread);
                }

                // When E changes, the count and amount come from sheet 3 model rows whose E value
                // equals the new identifier exactly. An empty identifier writes 0 to both, because
                // Cot16VaTongSoTienNPT_PL_05_1 would otherwise match sheet 3 rows whose identifier
                // is also empty.
                if (iCol == colCt08_PL_05_1)
                {
                    //Cập nhật lại số người phụ thuộc Ct16(011) và tổng số tiền Ct17(012)
                    int givenNumberOfDependents = 0;
                    double totalPhuThuoc = Cot16VaTongSoTienNPT_PL_05_1(mst, ToKhaiInfo.SheetInfos[3].Tables[0], ref givenNumberOfDependents);
                    sView_PL_05_1.Cells[(int)iRow - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : givenNumberOfDependents;
                    sView_PL_05_1.Cells[(int)iRow - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : totalPhuThuoc;
                }

                // This runs after U and BF are written, so the BI value copied into W is read
                // after those cells change. It also re-evaluates the AQ lock from AO for this row.
                if (iCol == colCt08_PL_05_1)
                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, (int)iRow);

                // Edits in E, I, K, M, Q, S, W, AA or AC copy BJ into AK.
                if (iCol == colCt08_PL_05_1 || iCol == sheetTablecolCt10_PL_05_1 || iCol == sheetTablecolCt11_PL_05_1 || iCol == sheetTablecolCt12_PL_05_1 || iCol == sheetTablecolCt14_PL_05_1 || iCol == sheetTablecolCt15_PL_05_1 || iCol == sheetTablecolCt17_PL_05_1 || iCol == sheetTablecolCt19_PL_05_1 || iCol == sheetTablecolCt20_PL_05_1)
                {
                    sView_PL_05_1.Cells[(int)iRow - 1, sheetTablecolCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[(int)iRow - 1, sheetTablecolCt24Formualar_PL_05_1 - 1].Value;
                }

                if (iCol == colCt08_PL_05_1 || iCol == sheetTablecolCt10_PL_05_1 || iCol == sheetTablecolCt11_PL_05_1 || iCol == sheetTablecolCt12_PL_05_1 || iCol == sheetTablecolCt14_PL_05_1 || iCol == sheetTablecolCt15_PL_05_1 || iCol == sheetTablecolCt17_PL_05_1 || iCol == sheetTablecolCt19_PL_05_1 || iCol == sheetTablecolCt20_PL_05_1 || iCol == sheetTablecolCt22_PL_05_1 || iCol == sheetTablecolCt24_PL_05_1)
                {
                    sView_PL_05_1.Cells[(int)iRow - 1, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[(int)iRow - 1, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnLockCt13_23_05_1(winFpSpread, checkTableInRow_PL_05_1, (int)iRow);
                    LockUnlockCol24Col25_PL05_1(sView_PL_05_1, (int)iRow);
                    TinhChiTieu26_27_PL05_1(sView_PL_05_1, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works from the active cell rather than idxRow and idxCol. ActiveRowIndex and
        /// ActiveColumnIndex are zero-based, so the row is passed on as ActiveRowIndex + 1 and
        /// columns are compared with letter numbers minus 1. The active row is synced to the model
        /// first.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int ActiveColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int ActiveSheetIndex = winFpSpread.ActiveSheetIndex;

                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_PL_05_1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table_PL_05_1 = sheetInfo_PL_05_1.Tables[0];
                int rowStart1 = table_PL_05_1.Location.DataLocationTemplateRowStart;
                int rowIndex1 = GetTableRowIndex(rowStart1, ActiveRowIndex + 1);
                GeneralFunctions.UpdateFromSViewToSInfo(sView_PL_05_1, ActiveRowIndex + 1, -1, table_PL_05_1.RowsInfo, table_PL_05_1);
                // Zero-based row 2, column 3 (sheet row 3, column D) opens the sheet 1 template
                // workbook through ShowBangKe.
                if (ActiveRowIndex == 2 && ActiveColumnIndex == 3)
                {
                    ShowBangKe("Bang_Ke_05_1_QTT_TT80.xls");
                }

                int sheetTablecolCt10_PL_05_1 = HTKKFile.ColumnLettersToIndex("I");
                int sheetTablecolCt11_PL_05_1 = HTKKFile.ColumnLettersToIndex("K");
                int sheetTablecolCt12_PL_05_1 = HTKKFile.ColumnLettersToIndex("M");
                int sheetTablecolCt14_PL_05_1 = HTKKFile.ColumnLettersToIndex("Q");
                int sheetTablecolCt15_PL_05_1 = HTKKFile.ColumnLettersToIndex("S");
                int sheetTablecolCt17_PL_05_1 = HTKKFile.ColumnLettersToIndex("W");
                int sheetTablecolCt19_PL_05_1 = HTKKFile.ColumnLettersToIndex("AA");
                int sheetTablecolCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int sheetTablecolCt24Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BJ");
                int sheetTablecolCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");
                if (ActiveColumnIndex == sheetTablecolCt10_PL_05_1 - 1 || ActiveColumnIndex == sheetTablecolCt11_PL_05_1 - 1)
                {
                    sView_PL_05_1.Cells[ActiveRowIndex, sheetTablecolCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[ActiveRowIndex, sheetTablecolCt24Formualar_PL_05_1 - 1].Value;
                    sView_PL_05_1.Cells[ActiveRowIndex, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[ActiveRowIndex, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnLockCt13_23_05_1(winFpSpread, table_PL_05_1, ActiveRowIndex + 1);
                    LockUnlockCol24Col25_PL05_1(sView_PL_05_1, ActiveRowIndex + 1);
                    TinhChiTieu26_27_PL05_1(sView_PL_05_1, ActiveRowIndex + 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies one value across sheets, AV_3 on sheet 1 into U_49 on sheet 0. It uses the
        /// zero-based pairs from ArrayCellId directly. Callers run it after changing sheet 1 rows
        /// so that sheet 0 shows AV_3's current value.
        /// </summary>
        public void SetValueCt17_TK(FpSpread winFpSpread)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCt17_TK[1], cellCt17_TK[0]].Value = winFpSpread.Sheets[1].Cells[cellCt17Formualar_TK[1], cellCt17Formualar_TK[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies BI into W and re-evaluates the AQ lock from AO. It does this for one 1-based row,
        /// or for every sheet 1 model row when row is 0 or negative. Example: row 0 with rowStart
        /// 10 and three model rows touches sheet rows 10 to 12, which are zero-based grid rows 9 to
        /// 11.
        /// </summary>
        public void SetValueCt17_PL_05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int row)
        {
            try
            {
                if (row <= 0)
                {
                    HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStart1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                    {
                        // rowStart1 + i is 1-based, hence the - 1 for Cells.
                        // LockUnLockCot27_PL05_1 takes the 1-based row and subtracts 1 itself.
                        winFpSpread.Sheets[1].Cells[rowStart1 + i - 1, colCt17_PL_05_1 - 1].Value = winFpSpread.Sheets[1].Cells[rowStart1 + i - 1, colCt17Formualar_PL_05_1 - 1].Value;
                        LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], rowStart1 + i);
                    }
                }
                else
                {
                    winFpSpread.Sheets[1].Cells[row - 1, colCt17_PL_05_1 - 1].Value = winFpSpread.Sheets[1].Cells[row - 1, colCt17Formualar_PL_05_1 - 1].Value;
                    LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], row);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the count and amount of every sheet 1 model row from sheet 3, keyed by the
        /// model's ct08 value. Results go into the model cells at paths ct16 and path_26 and, when
        /// isShowOnSview is true, into grid columns U and BF. Rows with an empty identifier are
        /// skipped, so both model and grid keep their earlier values.
        /// </summary>
        public void TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(SheetView sView_PL_05_1, HTKKCMCTableInfo table_PL05_1, HTKKCMCTableInfo table_PL05_3, bool isShowOnSview)
        {
            try
            {
                int rowStart1 = table_PL05_1.Location.DataLocationTemplateRowStart;

                int sheetTablecol_SLNPT = HTKKFile.ColumnLettersToIndex("BF");

                // FindIndex returns -1 for a path that is not in the row layout. Indexing RowValue
                // with -1 then throws, and the whole recount is logged and abandoned.
                int indexCt08_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int indexCt16_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                int indexCt17_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "path_26");
                int index = 0;
                foreach (var rowData in table_PL05_1.RowsValues)
                {
                    string mst_PL05_1 = rowData.RowValue[indexCt08_PL05_1];
                    // rowIndex is the 1-based sheet row of this model row, so grid writes use
                    // rowIndex - 1.
                    int rowIndex = rowStart1 + index;
                    if (!string.IsNullOrEmpty(mst_PL05_1))
                    {
                        int nguoiPhuThuoc = 0;
                        double totalPhuThuoc = Cot16VaTongSoTienNPT_PL_05_1(mst_PL05_1, table_PL05_3, ref nguoiPhuThuoc);
                        // The model stores both results as strings, while the grid receives them
                        // as numbers.
                        rowData.RowValue[indexCt16_PL05_1] = nguoiPhuThuoc.ToString();
                        rowData.RowValue[indexCt17_PL05_1] = totalPhuThuoc.ToString();

                        if (isShowOnSview)
                        {
                            sView_PL_05_1.Cells[rowIndex - 1, colCt16_PL_05_1 - 1].Value = nguoiPhuThuoc;
                            sView_PL_05_1.Cells[rowIndex - 1, sheetTablecol_SLNPT - 1].Value = totalPhuThuoc;
                        }
                    }
                    index++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Counts sheet 3 model rows whose ct08 value equals mst_PL05_1 exactly (untrimmed,
        /// case-sensitive) and sums each row's path_16 month count times 4400000. Example: two
        /// matches with 12 and 3 months give a count of 2 and an amount of 15 * 4400000 = 66000000.
        /// A match with an empty path_16 adds to the count but not to the amount. On failure it
        /// logs, returns 0 and leaves soNguoiPhuThuoc as passed in.
        /// </summary>
        public double Cot16VaTongSoTienNPT_PL_05_1(string mst_PL05_1, HTKKCMCTableInfo table_PL05_3, ref int soNguoiPhuThuoc)
        {
            try
            {
                int indexCt08_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int indexCt16_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");

                // The query is lazy and is enumerated twice, once by the loop and once by Count().
                IEnumerable<HTKKCMCRowValue> phuThuocMSTsPhuLuc05_3 = table_PL05_3.RowsValues.Where(x => x.RowValue[indexCt08_PL05_3] == mst_PL05_1);
                double tongTienPhuThuoc = 0;
                foreach (var item in phuThuocMSTsPhuLuc05_3)
                {
                    // Convert.ToInt32 throws on a month count that is not a whole number, which
                    // sends the method to its catch.
                    int thangPhuThuoc = !string.IsNullOrEmpty(item.RowValue[indexCt16_PL05_3]) ? Convert.ToInt32(item.RowValue[indexCt16_PL05_3]) : 0;
                    tongTienPhuThuoc += thangPhuThuoc * 4400000;
                }
                soNguoiPhuThuoc = phuThuocMSTsPhuLuc05_3.Count();
                return tongTienPhuThuoc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the inclusive count of months between two strings parsed with format MM/yyyy,
        /// computed as year difference * 12 + month difference + 1. From month 3 to month 11 of one
        /// year it gives 0 + 8 + 1 = 9. From month 11 to month 2 of the next year it gives 12 - 9 +
        /// 1 = 4. Equal months give 1, and an end before the start gives 0 or less. An empty input,
        /// or a parse that throws, gives 0.
        /// </summary>
        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang))
                    return 0;
                return ((ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy").Year) * 12) + ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy").Month + 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        /// <summary>
        /// Works on one 1-based sheet 3 row and acts only when both month texts in S and U are
        /// non-empty. AK receives the inclusive month count, and AL receives that count times
        /// 4400000. AG receives a 0/1 flag for S and AH one for U, where 0 means inside the period.
        /// The flags and the count are also stored in the row's model cells, where
        /// Cot16VaTongSoTienNPT_PL_05_1 reads the count. With either month empty nothing is
        /// written, so earlier results remain.
        /// </summary>
        public void TinhCot15VaCot16VaSoTienNPTTuPL_05_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int row)
        {
            try
            {
                SheetView sView_PL05_3 = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                int irow_PL05_3 = GetTableRowIndex(rowStart3, row);
                HTKKCMCRowValue rowValue_PL05_3 = table_PL05_3.RowsValues[irow_PL05_3];

                int sheetTablecol_Cot08_PL_05_3 = HTKKFile.ColumnLettersToIndex("B");
                int sheetTablecol_Cot14_PL_05_3 = HTKKFile.ColumnLettersToIndex("S");
                int sheetTablecol_Cot16_PL_05_3 = HTKKFile.ColumnLettersToIndex("U");
                int sheetTablecol_Cot17_PL_05_3 = HTKKFile.ColumnLettersToIndex("AK");
                int sheetTablecol_Cot15ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AG");
                int sheetTablecol_Cot16ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AH");
                int sheetTablecol_Cot21_PL_05_3 = HTKKFile.ColumnLettersToIndex("AL");

                // Each month text is given day 01 so whole months compare as dates. A month equal
                // to the period's first or last month therefore counts as inside.
                DateTime tuThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                DateTime denThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");
                // str15 holds column S and str16 column U.
                string str15 = sView_PL05_3.Cells[row - 1, sheetTablecol_Cot14_PL_05_3 - 1].Text.Trim();
                string str16 = sView_PL05_3.Cells[row - 1, sheetTablecol_Cot16_PL_05_3 - 1].Text.Trim();
                DateTime dt15 = ConvertHelpers.ConvertToDateTime2("01/" + str15, "dd/MM/yyyy");
                DateTime dt16 = ConvertHelpers.ConvertToDateTime2("01/" + str16, "dd/MM/yyyy");

                if (!string.IsNullOrEmpty(str15) && !string.IsNullOrEmpty(str16))
                {
                    int soThangPhuThuoc = TinhSoThang(str15, str16);
                    sView_PL05_3.Cells[row - 1, sheetTablecol_Cot17_PL_05_3 - 1].Value = soThangPhuThuoc;
                    sView_PL05_3.Cells[row - 1, sheetTablecol_Cot21_PL_05_3 - 1].Value = soThangPhuThuoc * 4400000;

                    int valueCot15ThoaMan;
                    // Example: period month 1 to month 12 of a year, S at month 3 of that year, U
                    // at month 2 of the next year. This gives AK = 12 + (2 - 3) + 1 = 12 and AL =
                    // 52800000, with AG 0 and AH 1.
                    if (DateTime.Compare(dt15, tuThang) >= 0 && DateTime.Compare(denThang, dt15) >= 0)
                        valueCot15ThoaMan = 0;
                    else
                        valueCot15ThoaMan = 1;
                    sView_PL05_3.Cells[row - 1, sheetTablecol_Cot15ThoaMan_PL_05_3 - 1].Value = valueCot15ThoaMan;

                    int valueCot16ThoaMan;
                    if (DateTime.Compare(dt16, tuThang) >= 0 && DateTime.Compare(denThang, dt16) >= 0)
                        valueCot16ThoaMan = 0;
                    else
                        valueCot16ThoaMan = 1;
                    sView_PL05_3.Cells[row - 1, sheetTablecol_Cot16ThoaMan_PL_05_3 - 1].Value = valueCot16ThoaMan;

                    // The model cell at path_15 receives the S flag, path_14 the U flag and
                    // path_16 the month count.
                    int indexCt16ThoaMan_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_14");
                    int indexCt15ThoaMan_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_15");
                    int indexCt17_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                    rowValue_PL05_3.RowValue[indexCt15ThoaMan_PL05_3] = valueCot15ThoaMan.ToString();
                    rowValue_PL05_3.RowValue[indexCt16ThoaMan_PL05_3] = valueCot16ThoaMan.ToString();
                    rowValue_PL05_3.RowValue[indexCt17_PL05_3] = soThangPhuThuoc.ToString();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Decides AQ's flags from AO alone. Values strictly between 0 and 50000 pass false for all
        /// three arguments, and everything else passes true, true, false. An empty AO reads as 0
        /// and takes the second branch.
        /// </summary>
        public void LockUnLockCot27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int sheetTablecolCt25_PL_05_1_1 = HTKKFile.ColumnLettersToIndex("AO");
                int sheetTablecolCot27_PL_05_1 = HTKKFile.ColumnLettersToIndex("AQ");
                double value_Ct25 = Convert.ToDouble(sView.Cells[row - 1, sheetTablecolCt25_PL_05_1_1 - 1].Value);
                if (value_Ct25 < 50000 && value_Ct25 > 0)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCot27_PL_05_1, false, false, false);
                }
                else
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCot27_PL_05_1, true, true, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void LockUnlockCol24Col25_PL05_1(SheetView sView, int row)
        {
            try
            {
                int sheetTablecolCt09_PL_05_1 = HTKKFile.ColumnLettersToIndex("I");
                int sheetTablecolCt11_PL_05_1 = HTKKFile.ColumnLettersToIndex("K");
                int sheetTablecolCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int sheetTablecolCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AM");
                // Convert.ToBoolean turns an empty cell into false, and a text value must read
                // True or False or it throws into the catch.
                bool valueCt09 = Convert.ToBoolean(sView.Cells[row - 1, sheetTablecolCt09_PL_05_1 - 1].Value);
                bool valueCt11 = Convert.ToBoolean(sView.Cells[row - 1, sheetTablecolCt11_PL_05_1 - 1].Value);

                if (valueCt09 == true && valueCt11 == false)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt24_PL_05_1, true, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt25_PL_05_1, true, false, 0);
                }
                else if ((valueCt09 == false && valueCt11 == true) || (valueCt09 == true && valueCt11 == true))
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt24_PL_05_1, false, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt25_PL_05_1, false, false, 0);
                }
                else if (valueCt09 == false && valueCt11 == false)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt24_PL_05_1, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt25_PL_05_1, true, true, 0);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt24_PL_05_1, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCt25_PL_05_1, true, true, 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Reruns the full recount from sheet 3 and refreshes every sheet 1 row through
        /// UpdateToKhaiVaPL05_1.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }

        /// <summary>
        /// First pushes counts from sheet 3 into the sheet 1 model and grid for rows that have an
        /// identifier. It then runs the full grid refresh, which also zeroes rows whose grid
        /// identifier is empty. It always returns true; failures inside are logged by the called
        /// methods.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);

            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);

            return true;
        }

        /// <summary>
        /// Uses the stored _ToKhaiInfo, so it depends on AutoBindData_0 having run.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }
        #endregion

        #region Phu luc 05-2 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Syncs the edited sheet 2 row into its model. When column M changes, the value of helper
        /// column AR is copied into V.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetTablecolCt12_PL_05_2 = HTKKFile.ColumnLettersToIndex("M");
                int sheetTablecolCt16_PL_05_2 = HTKKFile.ColumnLettersToIndex("V");
                int ColCt16aHeader_PL_05_2 = HTKKFile.ColumnLettersToIndex("AR");

                SheetView sView_PL_05_2 = winFpSpread.Sheets[2];
                HTKKCMCTableInfo checkTableInRow_PL_05_2 = ToKhaiInfo.SheetInfos[2].Tables[0];
                GeneralFunctions.UpdateFromSViewToSInfo(sView_PL_05_2, (int)iRow, -1, checkTableInRow_PL_05_2.RowsInfo, checkTableInRow_PL_05_2);

                if (iCol == sheetTablecolCt12_PL_05_2)
                {
                    winFpSpread.Sheets[2].Cells[(int)iRow - 1, sheetTablecolCt16_PL_05_2 - 1].Value = winFpSpread.Sheets[2].Cells[(int)iRow - 1, ColCt16aHeader_PL_05_2 - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
        }

        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            return true;
        }

        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
        }
        #endregion

        #region Phu luc 05-3 - Thông Tư 80/2021/TT-BTC
        /// <summary>
        /// Keeps sheet 1 in step with sheet 3 edits. After the row sync, an edit in S or U
        /// recomputes that row's month count, amount and flags. An edit in E, S or U then recounts
        /// each sheet 1 row keyed by the current or the previous identifier and refreshes the sheet
        /// 0 total. Finally the stored previous identifier is moved to the current text. Period
        /// data comes from _PeriodInfo, not from the PeriodInfo argument.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetTablecol_Cot08_PL_05_3 = HTKKFile.ColumnLettersToIndex("E");
                int sheetTablecol_Cot08_PL_05_1 = HTKKFile.ColumnLettersToIndex("E");
                int sheetTablecol_Cot14_PL_05_3 = HTKKFile.ColumnLettersToIndex("S");
                int sheetTablecol_Cot16_PL_05_3 = HTKKFile.ColumnLettersToIndex("U");
                int sheetTablecol_BK_PL_05_3 = HTKKFile.ColumnLettersToIndex("BF");
                SheetView sView_PL_05_3 = winFpSpread.Sheets[3];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo checkTableInRow_PL_05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart3 = checkTableInRow_PL_05_3.Location.DataLocationTemplateRowStart;
                // mst is the trimmed grid text of column E on sheet 3. colCt08_PL_05_3 is also E,
                // so the same cell drives the column test and the stored previous value.
                string mst = sView_PL_05_3.Cells[(int)iRow - 1, sheetTablecol_Cot08_PL_05_3 - 1].Text.Trim();
                //Cập nhật số người phụ thuộc Ct15(022) và tổng số tiền NPT Ct16(023) trên PL 05-3 nếu có thay đổi
                int soThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                // The sync must come before the recounts below, because
                // Cot16VaTongSoTienNPT_PL_05_1 matches identifiers and sums month counts from the
                // sheet 3 model, not from the grid.
                GeneralFunctions.UpdateFromSViewToSInfo(sView_PL_05_3, (int)iRow, -1, checkTableInRow_PL_05_3.RowsInfo, checkTableInRow_PL_05_3);

                if (iCol == sheetTablecol_Cot14_PL_05_3 || iCol == sheetTablecol_Cot16_PL_05_3)
                {
                    #region Update PL_05_1
                    // Runs before the recount so the model's month count for this row is current
                    // when the sheet 1 amounts are summed.
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, (int)iRow);
                    #endregion
                }

                #region Chuyển từ trên sang sheet index 1 - BK
                // Skipped when both the identifier and the previous one are empty; clearing the
                // identifier still updates the 05-1 rows of the previous one.
                if ((iCol == colCt08_PL_05_3 || iCol == sheetTablecol_Cot14_PL_05_3 || iCol == sheetTablecol_Cot16_PL_05_3) && (!string.IsNullOrEmpty(mst) || !string.IsNullOrEmpty(_valueMstOld_PL01_3)))
                {
                    //Kiểm tra dữ liệu trên PL_05_1 nếu tồn tại index 1 - Ct15(01) trùng => Cập nhật lại giá trị cho index 2 - Ct15(022) và index 1 - Ct16(011:ToColumn Q+) và index 3 - Ct16(023: tên cột U)
                    int rStart1 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                    // Pass 0 recounts sheet 1 rows keyed by the current identifier, and pass 1
                    // those keyed by _valueMstOld_PL01_3. When a row's E changes from A to B, rows
                    // keyed B gain the match and rows keyed A lose it. If both values are equal,
                    // the same rows are simply recounted twice.
                    for (int i = 0; i < 2; i++)
                    {
                        List<int> row1s = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], sheetTablecol_Cot08_PL_05_1, mst);
                        // Pass 1 switches mst to the stored previous identifier only when one
                        // exists. Without one, the condition below skips the pass.
                        if (i == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                        {
                            mst = _valueMstOld_PL01_3;
                            row1s = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], sheetTablecol_Cot08_PL_05_1, mst);
                        }
                        if ((i == 0 && !string.IsNullOrEmpty(mst)) || (i == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3)))
                        {
                            foreach (var r in row1s)
                            {
                                int irow1 = GetTableRowIndex(rStart1, r);
                                int nguoiPhuThuoc = 0;
                                double totalPhuThuoc = Cot16VaTongSoTienNPT_PL_05_1(mst, ToKhaiInfo.SheetInfos[3].Tables[0], ref nguoiPhuThuoc);
                                // A zero amount writes 0 to U as well as BF, even when matches
                                // exist. For example, one match whose month count is empty gives
                                // count 1 but amount 0, so U shows 0.
                                sView_PL_05_1.Cells[r - 1, colCt16_PL_05_1 - 1].Value = totalPhuThuoc == 0 ? 0 : nguoiPhuThuoc;
                                sView_PL_05_1.Cells[r - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = totalPhuThuoc == 0 ? 0 : totalPhuThuoc;

                                // For each matched row the order is: W from BI with the AQ lock,
                                // AK from BJ, AM from BK, the O/AI lock, the AK/AM lock, then AO
                                // with its AQ lock.
                                SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, r);

                                double ct17 = Convert.ToDouble(sView_PL_05_1.Cells[r - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);

                                sView_PL_05_1.Cells[r - 1, colCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[r - 1, colCt24Formualar_PL_05_1 - 1].Value;
                                sView_PL_05_1.Cells[r - 1, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[r - 1, colCt25Formualar_PL_05_1 - 1].Value;
                                LockUnLockCt13_23_05_1(winFpSpread, ToKhaiInfo.SheetInfos[1].Tables[0], r);
                                LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], r);
                                TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], r);
                            }
                        }
                    }
                    // Sheet 0's copy of AV_3 is refreshed once, after both passes.
                    SetValueCt17_TK(winFpSpread);
                }
                #endregion

                #region Cập nhật lại biến giá trị MST cho trường hợp nhập lại vào giá trị cũ của trường cột 08
                // Storing the new text after the recount lets the next edit treat it as the
                // previous identifier. Because the value is shared across rows, an S or U edit
                // after clicking another row's E also recounts that other identifier in pass 1,
                // which only repeats a full recount of those rows.
                if (iCol == colCt08_PL_05_3 && _valueMstOld_PL01_3 != sView_PL_05_3.Cells[(int)iRow - 1, colCt08_PL_05_3 - 1].Text.Trim())
                {
                    _valueMstOld_PL01_3 = sView_PL_05_3.Cells[(int)iRow - 1, colCt08_PL_05_3 - 1].Text.Trim();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Captures column E's text when that cell is clicked, before any edit. CellChange_3 can
        /// then still reach the old identifier after the user replaces or clears it.
        /// </summary>
        public void CellClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetTablecol_Cot08_PL_05_3 = HTKKFile.ColumnLettersToIndex("E");
                //Cập nhật lại biến giá trị MST cho trường hợp nhập lại vào giá trị cũ của trường cột 08
                if (iCol == sheetTablecol_Cot08_PL_05_3)
                {
                    _valueMstOld_PL01_3 = winFpSpread.Sheets[3].Cells[(int)iRow - 1, sheetTablecol_Cot08_PL_05_3 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the same full refresh as ClearData_1.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }

        /// <summary>
        /// Does what UpdateFormula_1 does, then also reapplies the O/AI lock from Y_7 to every
        /// sheet 1 row, which UpdateToKhaiVaPL05_1 does not. It reruns the AK/AM lock and AO for
        /// each row as well. It always returns true.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);

            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);

            SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
            HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
            int rowStart1 = table_PL05_1.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
            {
                LockUnLockCt13_23_05_1(winFpSpread, table_PL05_1, rowStart1 + i);
                LockUnlockCol24Col25_PL05_1(sView_PL_05_1, rowStart1 + i);
                TinhChiTieu26_27_PL05_1(sView_PL_05_1, rowStart1 + i);
            }
            return true;
        }

        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }

        /// <summary>
        /// Performs the full recount. Every sheet 3 row's month values and flags are recomputed
        /// first, so the model's month counts are current. Only then is each sheet 1 row recounted
        /// by its grid identifier in column E; an empty identifier gets 0 in U and BF. Each row
        /// then copies BI into W, BJ into AK and BK into AM, and reapplies the AQ and AK/AM locks
        /// and AO. The sheet 0 total is refreshed last. It reads _PeriodInfo.
        /// </summary>
        public void UpdateToKhaiVaPL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                // Model row i of sheet 3 maps to 1-based sheet row rowStart3 + i.
                for (int i = 0; i < table_PL05_3.RowsValues.Count; i++)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, rowStart3 + i);

                HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                int soThang = TinhSoThang(_PeriodInfo.TuThang, _PeriodInfo.DenThang);
                int rowStart1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                {
                    int nguoiPhuThuoc = 0;
                    string mst = sView_PL_05_1.Cells[rowStart1 + i - 1, colCt08_PL_05_1 - 1].Text.Trim();
                    double totalPhuThuoc = Cot16VaTongSoTienNPT_PL_05_1(mst, ToKhaiInfo.SheetInfos[3].Tables[0], ref nguoiPhuThuoc);
                    sView_PL_05_1.Cells[rowStart1 + i - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : nguoiPhuThuoc;
                    sView_PL_05_1.Cells[rowStart1 + i - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : totalPhuThuoc;

                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, rowStart1 + i);

                    double ct17 = Convert.ToDouble(sView_PL_05_1.Cells[rowStart1 + i - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);

                    sView_PL_05_1.Cells[rowStart1 + i - 1, colCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[rowStart1 + i - 1, colCt24Formualar_PL_05_1 - 1].Value;
                    sView_PL_05_1.Cells[rowStart1 + i - 1, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[rowStart1 + i - 1, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStart1 + i);
                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStart1 + i);
                }
                SetValueCt17_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears the big-data error log and runs the three table-sheet validators, each of which
        /// colours its own tab 1 to 3. It returns false only when tab 0 is already pink at that
        /// point, since none of these validators colours tab 0. Findings on sheets 1 to 3 therefore
        /// show in their tab colours and cell marks rather than in the returned value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                bool isvalidSuccess = true;
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    isvalidSuccess = false;

                // Applied after the result is fixed. A level of 2 turns the tab pink, and a level
                // of 1 turns only a white tab yellow, so a pink or yellow tab is never lowered
                // here.
                foreach (KeyValuePair<int, int> keyPair in levelWarning)
                {
                    int sheetIndex = keyPair.Key;
                    int warningIndex = keyPair.Value;
                    //2: là lỗi
                    if (warningIndex == 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (warningIndex == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }

                return isvalidSuccess;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion
        #region Phu luc 05-1
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Tab warning 
                // 1: Yellow Warning
                // 2: Pink Critcal
                int iWarningColor = 0;
                levelWarning.TryGetValue(1, out iWarningColor);
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A null SheetInfos[1] returns before any mark is cleared or the tab colour is
                // set.
                if (sheetInfo == null)
                    return;
                StringBuilder sMessages = new StringBuilder();
                HTKKCMCTableInfo table_1 = sheetInfo.Tables[0];
                // Message texts are read from sheet cells at run time through HTKKFile.GetMessage,
                // so the wording shown comes from the sheet, not from code.
                string mgsBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgSaiDinhDang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string msgThuLaoLonHonMoi = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                string msgThuLaoKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string msgThueThuNhapKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));
                string msgkoquavvndongGop = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                string msgcontkttNoplonhon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));
                string msgcontkttKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42"));
                string msggttcntlvolon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52"));

                int rowStart = table_1.Location.DataLocationTemplateRowStart;
                // Model column indexes are found by matching each cell template's ColIndex with
                // the field's column number. An absent column gives -1, and the first row access
                // then throws.
                var colCt07 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt07_PL_05_1);
                var colCt08 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_1);
                var colCt09a = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09a_PL_05_1);
                var colCt09 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09_PL_05_1);
                var colCt10 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_1);
                var colCt11 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_1);
                var colCt12 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_1);
                var colCt13 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_1);
                var colCt14 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_1);
                var colCt15 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_1);
                var colCt17 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt17_PL_05_1);
                var colCt20 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt20_PL_05_1);
                var colCt22 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt22_PL_05_1);
                var colCt23 = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt23_PL_05_1);
                // colCheck is the model cell at path nguoiVNSongNN_NguoiNN. Read as a boolean, it
                // switches the required identifier length between 10 and 12.
                var colCheck = table_1.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");


                for (int i = 0; i < table_1.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt07_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09a_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt10_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt11_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt17_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt20_PL_05_1 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt23_PL_05_1 - 1);

                    string val07 = table_1.RowsValues[i].RowValue[colCt07];
                    string val08 = table_1.RowsValues[i].RowValue[colCt08];
                    bool valCheck = ConvertHelpers.ToBoolOrDefault(table_1.RowsValues[i].RowValue[colCheck], false);

                    // Only the first model row is skipped when D and E are both empty. Later rows
                    // are checked even if blank, so an empty second row collects required-field
                    // marks.
                    if (i == 0 && string.IsNullOrEmpty(val07) && string.IsNullOrEmpty(val08))
                        continue;

                    // The document checks read this row's grid values, with column H as the
                    // document number column.
                    batBuocNhapHoChieuCccd(table_1, sView, rowStart, i, colCt09_PL_05_1, 1, ref iWarningColor);


                    string val09a = table_1.RowsValues[i].RowValue[colCt09a];
                    string val09 = table_1.RowsValues[i].RowValue[colCt09];
                    bool val10 = (table_1.RowsValues[i].RowValue[colCt10] == "1" || table_1.RowsValues[i].RowValue[colCt10] == "True") ? true : false;
                    bool val11 = (table_1.RowsValues[i].RowValue[colCt11] == "1" || table_1.RowsValues[i].RowValue[colCt11] == "True") ? true : false;

                    //Lỗi bắt buộc nhập khi kiểm tra theo cột (pink)
                    if (string.IsNullOrEmpty(val08) && (val10 || val11))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }

                    // GetRowIndexInTableByCompare returns every row with this identifier, the
                    // current row included, so a count above 1 means a repeat. Each row that
                    // shares the value is marked, not just the later ones.
                    if (!string.IsNullOrEmpty(val08))
                    {
                        List<HTKKCMCRowValue> checkDuplicated = GeneralFunctions.GetRowIndexInTableByCompare(table_1, colCt08, val08);
                        if (checkDuplicated.Count() > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, msgKhongHopLe, i + 1);
                            iWarningColor = 2;
                        }
                    }

                    // Besides ValidateBase.CheckMaSoThueCCCD, the length depends on colCheck: 10
                    // characters when it is set, 12 when it is not. Example: a 10-character value
                    // on a row with colCheck unset is marked.
                    if (!string.IsNullOrEmpty(val08) && (!ValidateBase.CheckMaSoThueCCCD(val08) || (valCheck && val08.Length != 10) || (!valCheck && val08.Length != 12)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, mgsBatBuocNhap, i + 1);
                        iWarningColor = 2;
                    }

                    if (string.IsNullOrEmpty(val07))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt07_PL_05_1 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    // G is required when E is empty or H has text, and H is required when E is
                    // empty or G has text. So G and H must be filled together, and both are needed
                    // when E is empty.
                    if ((string.IsNullOrEmpty(val08) && string.IsNullOrEmpty(val09a)) || (!string.IsNullOrEmpty(val09) && string.IsNullOrEmpty(val09a)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09a_PL_05_1 - 1, msgThuLaoLonHonMoi, i + 1);
                        iWarningColor = 2;
                    }
                    if ((string.IsNullOrEmpty(val08) && string.IsNullOrEmpty(val09)) || (!string.IsNullOrEmpty(val09a) && string.IsNullOrEmpty(val09)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09_PL_05_1 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }


                    // Empty amounts count as 0. O, Q and S may not exceed M, AC may not exceed
                    // 12000000, AI may not exceed AG, and W may not exceed BI. Example: M 10000000
                    // with O 12000000 marks O.
                    double val12 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt12]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt12]) : 0;
                    double val13 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt13]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt13]) : 0;

                    if (val13 > val12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt13_PL_05_1 - 1, msgThuLaoKhongHopLe, i + 1);
                        iWarningColor = 2;
                    }

                    double val14 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt14]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt14]) : 0;
                    if (val14 > val12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt14_PL_05_1 - 1, msgThueThuNhapKhongHopLe, i + 1);
                        iWarningColor = 2;
                    }

                    double val15 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt15]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt15]) : 0;
                    if (val15 > val12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt15_PL_05_1 - 1, msgkoquavvndongGop, i + 1);
                        iWarningColor = 2;
                    }

                    double val20 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt20]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt20]) : 0;
                    if (val20 > 12000000)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt20_PL_05_1 - 1, msgcontkttNoplonhon, i + 1);
                        iWarningColor = 2;
                    }

                    double val22 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt22]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt22]) : 0;
                    double val23 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt23]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt23]) : 0;
                    if (val23 > val22)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt23_PL_05_1 - 1, msgcontkttKhongHopLe, i + 1);
                        iWarningColor = 2;
                    }

                    double val17 = !string.IsNullOrEmpty(table_1.RowsValues[i].RowValue[colCt17]) ? Convert.ToDouble(table_1.RowsValues[i].RowValue[colCt17]) : 0;
                    // BI is read from the grid at validation time, while W comes from the model,
                    // so the comparison uses whatever BI currently shows.
                    double val17Formaular = Convert.ToDouble(sView.Cells[rowStart + i - 1, colCt17Formualar_PL_05_1 - 1].Value);
                    if (val17 > val17Formaular)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt17_PL_05_1 - 1, msggttcntlvolon, i + 1);
                        iWarningColor = 2;
                    }
                }
                if (iWarningColor == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (iWarningColor == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Phu luc 05-2
        /// <summary>
        /// Has the same structure as Validate_1 for sheet 2, starting from levelWarning[2] and
        /// colouring tab 2. Model indexes are looked up by Path names, while marks are placed on
        /// the sheet 2 column fields.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Tab warning 
                // 1: Yellow Warning
                // 2: Pink Critcal
                int iWarningColor = 0;
                levelWarning.TryGetValue(2, out iWarningColor);
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null)
                    return;
                HTKKCMCTableInfo table_2 = sheetInfo.Tables[0];
                string mgsBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgSaiDinhDang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string msgTgkdlonhonphattrien = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string msgsotiennptketoi = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48"));
                string msgslnptsongketoi = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string msgtggthkdlonhonthinkd = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string msgtgktmlonhontgknp = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                int rowStart = table_2.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_2.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt07_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09a_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_2 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt16_PL_05_2 - 1);

                    // An absent Path gives -1, and the row access below then throws, ending the
                    // run through the catch.
                    int indexCt07 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct07");
                    int indexCt08 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                    int indexCt09 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct09");
                    int indexCt09a_ten = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ten");
                    int indexCt09a_ma = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ma");
                    int indexCt11 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct11");
                    int indexCt12 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct12");
                    int indexCt13 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct13");
                    int indexCt14 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct14");
                    int indexCt15 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct15");
                    int indexCt16 = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                    int indexCheck = table_2.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");


                    string val07 = table_2.RowsValues[i].RowValue[indexCt07];
                    string val08 = table_2.RowsValues[i].RowValue[indexCt08];
                    string val09 = table_2.RowsValues[i].RowValue[indexCt09];
                    string val09a_ten = table_2.RowsValues[i].RowValue[indexCt09a_ten];
                    string val09a_ma = table_2.RowsValues[i].RowValue[indexCt09a_ma];
                    bool valCheck = ConvertHelpers.ToBoolOrDefault(table_2.RowsValues[i].RowValue[indexCheck], false);
                    double val11 = string.IsNullOrEmpty(table_2.RowsValues[i].RowValue[indexCt11]) ? 0 : Convert.ToDouble(table_2.RowsValues[i].RowValue[indexCt11]);
                    double val12 = string.IsNullOrEmpty(table_2.RowsValues[i].RowValue[indexCt12]) ? 0 : Convert.ToDouble(table_2.RowsValues[i].RowValue[indexCt12]);
                    double val13 = string.IsNullOrEmpty(table_2.RowsValues[i].RowValue[indexCt13]) ? 0 : Convert.ToDouble(table_2.RowsValues[i].RowValue[indexCt13]);
                    double val14 = string.IsNullOrEmpty(table_2.RowsValues[i].RowValue[indexCt14]) ? 0 : Convert.ToDouble(table_2.RowsValues[i].RowValue[indexCt14]);
                    double val15 = string.IsNullOrEmpty(table_2.RowsValues[i].RowValue[indexCt15]) ? 0 : Convert.ToDouble(table_2.RowsValues[i].RowValue[indexCt15]);
                    double val16 = string.IsNullOrEmpty(table_2.RowsValues[i].RowValue[indexCt16]) ? 0 : Convert.ToDouble(table_2.RowsValues[i].RowValue[indexCt16]);

                    // The skip test comes after the numeric parsing above, so even a skipped first
                    // row throws on a non-numeric amount.
                    if (i == 0 && string.IsNullOrEmpty(val07) && string.IsNullOrEmpty(val08))
                        continue;
                    // Column H is the document number column on this sheet.
                    batBuocNhapHoChieuCccd(table_2, sView, rowStart, i, colCt09_PL_05_2, 2, ref iWarningColor);


                    //Lỗi bắt buộc nhập khi kiểm tra theo cột
                    if (string.IsNullOrEmpty(val07) && (!string.IsNullOrEmpty(val08) || !string.IsNullOrEmpty(val09) || !string.IsNullOrEmpty(val09a_ten)))
                    {
                        // D is required once E, ct09 or ct09a_ten has text.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt07_PL_05_2 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    if (!string.IsNullOrEmpty(val08))
                    {
                        List<HTKKCMCRowValue> checkDuplicated = GeneralFunctions.GetRowIndexInTableByCompare(table_2, indexCt08, val08);
                        if (checkDuplicated.Count() > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, msgKhongHopLe, i + 1);
                            iWarningColor = 2;
                        }
                    }
                    if (!string.IsNullOrEmpty(val08) && (!ValidateBase.CheckMaSoThueCCCD(val08) || (valCheck && val08.Length != 10) || (!valCheck && val08.Length != 12)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, mgsBatBuocNhap, i + 1);
                        iWarningColor = 2;
                    }
                    // With D filled, the code in ct09a_ma, marked at G, is required when E is
                    // empty or ct09 has text. The next check requires ct09, marked at H, when E is
                    // empty.
                    if ((!string.IsNullOrEmpty(val07) && string.IsNullOrEmpty(val08) && string.IsNullOrEmpty(val09a_ma)) || (!string.IsNullOrEmpty(val07) && !string.IsNullOrEmpty(val09) && string.IsNullOrEmpty(val09a_ma)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09a_PL_05_2 - 1, msgTgkdlonhonphattrien, i + 1);
                        iWarningColor = 2;
                    }
                    if (!string.IsNullOrEmpty(val07) && string.IsNullOrEmpty(val08) && string.IsNullOrEmpty(val09))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09_PL_05_2 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    // Amounts ct12, ct13 and ct14 may not exceed ct11 (marks on M, P and R), and
                    // ct16 may not exceed ct15 (mark on V). Empty values count as 0. Example:
                    // empty ct11 with ct12 500 marks M.
                    if (val12 > val11)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt12_PL_05_2 - 1, msgsotiennptketoi, i + 1);
                        iWarningColor = 2;
                    }
                    if (val13 > val11)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt13_PL_05_2 - 1, msgslnptsongketoi, i + 1);
                        iWarningColor = 2;
                    }
                    if (val14 > val11)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt14_PL_05_2 - 1, msgtggthkdlonhonthinkd, i + 1);
                        iWarningColor = 2;
                    }
                    if (val16 > val15)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_2 - 1, msgtgktmlonhontgknp, i + 1);
                        iWarningColor = 2;
                    }
                }
                if (iWarningColor == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (iWarningColor == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Phu luc 05-3
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iWarningColor = 0;
                levelWarning.TryGetValue(3, out iWarningColor);
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                if (sheetInfo == null)
                    return;

                HTKKCMCTableInfo table_3 = sheetInfo.Tables[0];
                string mgsBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgSaiDinhDang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string msgSoLan = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string msgThangNayKhongHieuLuc = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msgThang15KhongHieuLuc = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string msgNgayCapMF = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55"));
                int rowStart = table_3.Location.DataLocationTemplateRowStart;
                var colCt07 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt7_PL_05_3);
                var colCt08 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_3);
                var colCt9 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt9_PL_05_3);
                var colCt10 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_3);
                var colCt11 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_3);
                var colCt12 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_3);
                var colCt12Ma = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12Ma_PL_05_3);
                var colCt13 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_3);
                var colCt14 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_3);
                var colCt14Ma = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14Ma_PL_05_3);
                var colCt15 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_3);
                var colCt15ThoaMan = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15ThoaMan_PL_05_3);
                var colCt16 = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16_PL_05_3);
                var colCt16ThoaMan = table_3.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16ThoaMan_PL_05_3);

                var colCheck = table_3.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                for (int i = 0; i < table_3.RowsValues.Count; i++)
                {
                    #region CheckAll original
                    string[] rw = table_3.RowsValues[i].RowValue.ToArray();
                    rw[0] = "";
                    string val07 = table_3.RowsValues[i].RowValue[colCt07];
                    string val08 = table_3.RowsValues[i].RowValue[colCt08];
                    bool valCheck = ConvertHelpers.ToBoolOrDefault(table_3.RowsValues[i].RowValue[colCheck], false);

                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt7_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt9_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt10_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt11_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_3 - 1);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt16_PL_05_3 - 1);

                    // Only the first row is skipped when C and E are both empty.
                    if (i == 0 && string.IsNullOrEmpty(val07) && string.IsNullOrEmpty(val08))
                        continue;

                    // Column O is the document number column here. A row with a value in E but no
                    // document gets yellow marks instead of pink.
                    batBuocNhapHoChieuCccd(table_3, sView, rowStart, i, colCt13_PL_05_3, 3, ref iWarningColor);

                    //Lỗi bắt buộc nhập khi kiểm tra theo cột
                    if (string.IsNullOrEmpty(val08))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    //Check lỗi MST người phụ thuộc tại cột 08 DD = " ~!@#$%^&*()_+{}|:"<>?;'[]\-=,./"
                    if (!string.IsNullOrEmpty(val08) && !ValidateBase.CheckMaSoThueCCCD(val08))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_3 - 1, mgsBatBuocNhap, i + 1);
                        iWarningColor = 2;
                    }

                    // Column E only needs to pass ValidateBase.CheckMaSoThueCCCD, while column K
                    // also carries the 10/12 length rule driven by colCheck.
                    string val11 = table_3.RowsValues[i].RowValue[colCt11];
                    if (!string.IsNullOrEmpty(val11) && (!ValidateBase.CheckMaSoThueCCCD(val11) || (valCheck && val11.Length != 10) || (!valCheck && val11.Length != 12)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt11_PL_05_3 - 1, mgsBatBuocNhap, i + 1);
                        iWarningColor = 2;
                    }

                    string val15 = table_3.RowsValues[i].RowValue[colCt15];
                    // An empty S is marked as required. Only a filled S is tested against its
                    // flag, so one cell never gets both marks. The flag is 1 when the month lies
                    // outside the period. U follows the same pattern with AH.
                    int val15ThoaMan = string.IsNullOrEmpty(table_3.RowsValues[i].RowValue[colCt15ThoaMan]) ? 0 : Convert.ToInt32(table_3.RowsValues[i].RowValue[colCt15ThoaMan]);
                    if (string.IsNullOrEmpty(val15))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt15_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    else
                    {
                        if (val15ThoaMan > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt15_PL_05_3 - 1, msgSoLan, i + 1);
                            iWarningColor = 2;
                        }
                    }


                    string val16 = table_3.RowsValues[i].RowValue[colCt16];
                    int val16ThoaMan = string.IsNullOrEmpty(table_3.RowsValues[i].RowValue[colCt16ThoaMan]) ? 0 : Convert.ToInt32(table_3.RowsValues[i].RowValue[colCt16ThoaMan]);
                    if (string.IsNullOrEmpty(val16))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    else
                    {
                        if (val16ThoaMan > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, msgSoLan, i + 1);
                            iWarningColor = 2;
                        }
                    }

                    // S may not come after U. Both parse as MM/yyyy, so an equal month passes, and
                    // the mark goes on U.
                    if (!string.IsNullOrEmpty(val15) && !string.IsNullOrEmpty(val16))
                    {
                        DateTime date_colCt15 = ConvertHelpers.ConvertToDateTime2(val15, "MM/yyyy");
                        DateTime date_colCt16 = ConvertHelpers.ConvertToDateTime2(val16, "MM/yyyy");
                        if (DateTime.Compare(date_colCt15, date_colCt16) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, msgThangNayKhongHieuLuc, i + 1);
                            iWarningColor = 2;
                        }
                    }

                    if (string.IsNullOrEmpty(val07))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt7_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }

                    string val9 = table_3.RowsValues[i].RowValue[colCt9];
                    if (string.IsNullOrEmpty(val9))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt9_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }

                    string val10 = table_3.RowsValues[i].RowValue[colCt10];
                    if (string.IsNullOrEmpty(val10))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, rowStart + i - 1, colCt10_PL_05_3 - 1, msgThang15KhongHieuLuc);
                        if (iWarningColor != 2)
                            iWarningColor = 1;
                    }
                    else
                    {
                        DateTime d;
                        if (!HTKKFormater.IsDateTime(GeneralFunctions.FormartDateStr(val10), "dd/MM/yyyy", out d))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt10_PL_05_3 - 1, msgNgayCapMF, i + 1);
                            iWarningColor = 2;
                        }
                    }

                    // The code in AI is required, but the mark is placed on Q.
                    string val14Ma = table_3.RowsValues[i].RowValue[colCt14Ma];
                    if (string.IsNullOrEmpty(val14Ma))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt14_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }

                    string val13 = table_3.RowsValues[i].RowValue[colCt13];
                    string val12Ma = table_3.RowsValues[i].RowValue[colCt12Ma];
                    // The code behind M (AJ) is required when K is empty or O has text, and O is
                    // required when K is empty. A row therefore needs K, or O together with AJ.
                    if ((string.IsNullOrEmpty(val12Ma) && string.IsNullOrEmpty(val11)) || (!string.IsNullOrEmpty(val13) && string.IsNullOrEmpty(val12Ma)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt12_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                    if (string.IsNullOrEmpty(val11) && string.IsNullOrEmpty(val13))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt13_PL_05_3 - 1, msgSaiDinhDang, i + 1);
                        iWarningColor = 2;
                    }
                }
                if (iWarningColor == 2)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (iWarningColor == 1)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[3].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the document fields of one row against the colCheck box. row is the zero-based
        /// model index, iRow = rowStart + row is the 1-based grid row, and row + 1 is the number
        /// shown in messages. Values are read from the grid. The type cell is the one with
        /// Controltype DC_128 or DC_129; if both exist, DC_129's value is the one checked. Without
        /// a colCheck cell it returns before clearing anything.
        /// </summary>
        private void batBuocNhapHoChieuCccd(HTKKCMCTableInfo table, SheetView sView, int rowStart, int row, int colSoGiayTo, int sheetIndex, ref int iwarningColor)
        {
            //KHÔNG ĐƯỢC thay đổi value của combobox "Loại giấy tờ" và "SoGiayTo" theo index
            string mgsBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56"));
            string msgKhongTuongThich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57"));
            string msgKhongDungDinhDang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
            string msgKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_58"));
            // The type is recognised by its text, compared case-insensitively, so these strings
            // must match the texts the type cell can hold.
            string LoaiGiayTo_HoChieu = "Hộ chiếu";
            string LoaiGiayTo_CCCD = "Thẻ CCCD/Số định danh cá nhân";
            string LoaiGiayTo_KhaiSinh = "Giấy khai sinh";
            string LoaiGiayTo_Khac = "Khác";

            int colCt08 = HTKKFile.ColumnLettersToIndex("E");
            var colCheck = table.RowsInfo.Cells.Find(x => x.Path == "nguoiVNSongNN_NguoiNN");
            var colLoaiGiayTo = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_128");
            var colLoaiGiayTo_PL05_3 = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_129");
            if (colCheck == null)
                return;


            int iRow = rowStart + row;
            HTKKFile.RemoveValidate(sView, iRow - 1, colCheck.CellTemplate.ColIndex - 1);
            if (colLoaiGiayTo != null) HTKKFile.RemoveValidate(sView, iRow - 1, colLoaiGiayTo.CellTemplate.ColIndex - 1);
            if (colLoaiGiayTo_PL05_3 != null) HTKKFile.RemoveValidate(sView, iRow - 1, colLoaiGiayTo_PL05_3.CellTemplate.ColIndex - 1);
            HTKKFile.RemoveValidate(sView, iRow - 1, colSoGiayTo - 1);
            object loaiGiayTo = null;
            object Check = sView.Cells[iRow - 1, colCheck.CellTemplate.ColIndex - 1].Value;
            if (colLoaiGiayTo != null) loaiGiayTo = sView.Cells[iRow - 1, colLoaiGiayTo.CellTemplate.ColIndex - 1].Value;
            if (colLoaiGiayTo_PL05_3 != null) loaiGiayTo = sView.Cells[iRow - 1, colLoaiGiayTo_PL05_3.CellTemplate.ColIndex - 1].Value;
            object soGiayTo = sView.Cells[iRow - 1, colSoGiayTo - 1].Value;
            object col08 = sView.Cells[iRow - 1, colCt08 - 1].Value;

            //Check null value contine
            bool isEmptyGiayTo = (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                && (loaiGiayTo == null || loaiGiayTo.ToString().Trim() == "")
                && (soGiayTo == null || soGiayTo.ToString().Trim() == "");

            // All shown callers pass 1, 2 or 3, so the sheet test always holds. A row counts as
            // having no document when both type and number are blank.
            if (isEmptyGiayTo)
            {
                // A row with a value in column E and no document returns here. Sheet 3 gets yellow
                // marks and level 1 unless it is already 2, while sheets 1 and 2 get no mark. A
                // row with E also empty falls through to the checks below.
                if (col08 != null && col08.ToString() != "")
                {
                    if (sheetIndex == 3)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, iRow - 1, colSoGiayTo - 1, "Nhập số giấy tờ");
                        if (colLoaiGiayTo != null) HTKKFile.SetNodeBackGroundYellow(sView, iRow - 1, colLoaiGiayTo.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                        if (colLoaiGiayTo_PL05_3 != null) HTKKFile.SetNodeBackGroundYellow(sView, iRow - 1, colLoaiGiayTo_PL05_3.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                        if (iwarningColor != 2) iwarningColor = 1;
                    }
                    return;
                }
            }


            // With colCheck set, the trimmed type must be HoChieu, KhaiSinh or Khac, and the
            // number is then required. Example: type Khac with an empty number marks the number
            // cell pink. An unrecognised type marks DC_128 with E_56's text or DC_129 with E_58's
            // text.
            if (Convert.ToBoolean(Check)) //checked
            {
                if ((loaiGiayTo == null || (
                  loaiGiayTo.ToString().Trim().ToLower() != LoaiGiayTo_HoChieu.ToLower() &&
                  loaiGiayTo.ToString().Trim().ToLower() != LoaiGiayTo_KhaiSinh.ToLower() &&
                  loaiGiayTo.ToString().Trim().ToLower() != LoaiGiayTo_Khac.ToLower())))
                {
                    if (colLoaiGiayTo != null) HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colLoaiGiayTo.CellTemplate.ColIndex - 1, mgsBatBuocNhap, row + 1);
                    if (colLoaiGiayTo_PL05_3 != null) HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colLoaiGiayTo_PL05_3.CellTemplate.ColIndex - 1, msgKhongHopLe, row + 1);
                    iwarningColor = 2;
                }
                if (loaiGiayTo != null && (
                    loaiGiayTo.ToString().Trim().ToLower() == LoaiGiayTo_HoChieu.ToLower() ||
                    loaiGiayTo.ToString().Trim().ToLower() == LoaiGiayTo_KhaiSinh.ToLower() ||
                    loaiGiayTo.ToString().Trim().ToLower() == LoaiGiayTo_Khac.ToLower()) &&
                    (soGiayTo == null || string.IsNullOrEmpty(soGiayTo.ToString())))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colSoGiayTo - 1, msgKhongDungDinhDang, row + 1);
                    iwarningColor = 2;
                }
            }
            else
            {

                // With colCheck unset or empty, the type must be the CCCD text, compared here
                // without trimming, and with that type the number is required.
                if (!(loaiGiayTo != null && loaiGiayTo.ToString().ToLower() == LoaiGiayTo_CCCD.ToLower()))
                {
                    if (colLoaiGiayTo != null) HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colLoaiGiayTo.CellTemplate.ColIndex - 1, msgKhongTuongThich, row + 1);
                    if (colLoaiGiayTo_PL05_3 != null) HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colLoaiGiayTo_PL05_3.CellTemplate.ColIndex - 1, msgKhongTuongThich, row + 1);
                    iwarningColor = 2;
                }

                if ((loaiGiayTo != null && loaiGiayTo.ToString().Trim().ToLower() == LoaiGiayTo_CCCD.ToLower() &&
                    (soGiayTo == null || string.IsNullOrEmpty(soGiayTo.ToString()))))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colSoGiayTo - 1, msgKhongDungDinhDang, row + 1);
                    iwarningColor = 2;
                }
            }
        }
        #endregion

        #region Nut Bang Ke
        /// <summary>
        /// Opens the sheet 2 template only when the active cell is zero-based row 2, column 3.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int ActiveColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int ActiveSheetIndex = winFpSpread.ActiveSheetIndex;
                if (ActiveRowIndex == 2 && ActiveColumnIndex == 3)
                {
                    ShowBangKe("Bang_Ke_05_2_QTT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Opens the sheet 3 template only when the active cell is zero-based row 2, column 2.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int ActiveColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int ActiveSheetIndex = winFpSpread.ActiveSheetIndex;
                if (ActiveRowIndex == 2 && ActiveColumnIndex == 2)
                {
                    ShowBangKe("Bang_Ke_05_3_QTT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the named workbook from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the temp folder, overwriting any earlier copy. It then hands the copy to
        /// Process.Start, so the installed template itself is never opened. A failed copy or launch
        /// is logged and reported with a message form.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string fileTempName = Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, fileTempName, true);
                System.Diagnostics.Process.Start(fileTempName);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage baoloi = new frmMessage("0433", "3", "", "Thông báo");
                baoloi.ShowDialog();
            }
        }
        #endregion
        #region FinishImportExcel
        /// <summary>
        /// After an import, recomputes derived values with AutoCalculation off on the active sheet
        /// and turns it back on at the end. Sheet 3 values and sheet 1 counts are recomputed only
        /// when the active sheet is 1 or 3 and sheet 3 has rows. Only an active sheet 1 gets the
        /// per-row AK/AM refresh. The sheet 0 total is refreshed for any active sheet.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                // The active sheet's index also picks its model, so grid sheets and SheetInfos
                // must share indexes.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[activeSheetIndex];
                HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                int rowStart = table1.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.ActiveSheet;

                // Skipped when 05-3 has no rows.
                if ((activeSheetIndex == 1 || activeSheetIndex == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    // Sheet 3 rows are recomputed first so the model month counts are current for
                    // the sheet 1 recount that follows.
                    int rowStart3 = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                        TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart3 + i);
                }

                if ((activeSheetIndex == 1 || activeSheetIndex == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }


                if (activeSheetIndex == 1)
                {
                    var table = sheetInfo.Tables[0];
                    HTKKCMCRowInfo rowInfo1 = table.RowsInfo;
                    int index = 0;
                    foreach (var rowValue in table.RowsValues)
                    {
                        // Each row has its own try, so a failing row is logged with its start row,
                        // index and BK formula, and the loop moves on.
                        try
                        {
                            bool ct10Value = Convert.ToBoolean(sView.Cells[rowStart + index - 1, colCt10_PL_05_1 - 1].Value);
                            bool ct11Value = Convert.ToBoolean(sView.Cells[rowStart + index - 1, colCt11_PL_05_1 - 1].Value);
                            double ct22 = Convert.ToDouble(sView.Cells[rowStart + index - 1, colCt22_PL_05_1 - 1].Value);
                            double formualaCt24 = Convert.ToDouble(sView.Cells[rowStart + index - 1, colCt24Formualar_PL_05_1 - 1].Value);
                            double result = 0;


                            if (ct10Value || ct11Value)
                            {
                                if ((formualaCt24 - ct22) < 0)
                                    result = Math.Round((formualaCt24 - ct22) * (-1), 0);
                            }

                            sView.Cells[rowStart + index - 1, colCt24_PL_05_1 - 1].Value = formualaCt24;
                            sView.Cells[rowStart + index - 1, colCt25_PL_05_1 - 1].Value = result;

                            LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + index);
                            LockUnlockCol24Col25_PL05_1(sView, rowStart + index);
                            TinhChiTieu26_27_PL05_1(sView, rowStart + index);

                        }
                        catch (Exception ex)
                        {
                            string str1 = "rowStart" + rowStart + "colCt25Formualar_PL_05_1" + colCt25Formualar_PL_05_1 + "_r_" + index +
                                          "Formula" + sView.Cells[rowStart + index - 1, colCt25Formualar_PL_05_1 - 1].Formula;
                            HTKKFile.Log(str1, ex);
                            HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                        }
                        index++;
                    }
                }

                //Cập nhật lại ct17 Tổng số người phụ thuộc: Công thức: Ct17(017I) = SUM(Ct17(02)) 
                SetValueCt17_TK(winFpSpread);
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Lock/UnlockCol
        /// <summary>
        /// Turns a 1-based sheet row into a zero-based model index by subtracting the table's first
        /// sheet row. Example: start 10 and row 12 give 2, while row 9 gives -1. Callers pass that
        /// -1 straight to RowsValues, which throws.
        /// </summary>
        public int GetTableRowIndex(int startRow, int iRow)
        {
            return iRow - startRow >= 0 ? iRow - startRow : -1;
        }
        /// <summary>
        /// Applies one lock value to columns O and AI of sheet 1, passing isLock for both flags;
        /// isLock is true unless Y_7 on sheet 0 reads true. A negative row applies it to every
        /// model row. Otherwise only the given 1-based row is set, and it must lie inside the table
        /// because it is first looked up in RowsValues.
        /// </summary>
        public void LockUnLockCt13_23_05_1(FpSpread winFpSpread, HTKKCMCTableInfo table, int row)
        {
            try
            {
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                SheetView sView_TK_05 = winFpSpread.Sheets[0];
                int[] cellY_7_TK = GeneralFunctions.ArrayCellId("Y_7");

                int sheetTablecolCt13_PL_05_1 = HTKKFile.ColumnLettersToIndex("O");
                int sheetTablecolCt23_PL_05_1 = HTKKFile.ColumnLettersToIndex("AI");
                int sheetTablecolCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AO");
                int sheetTablecolCt27_PL_05_1 = HTKKFile.ColumnLettersToIndex("AQ");

                int path_ct26_PL05_1 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct26");

                int valueLock = 1;
                // Convert.ToBoolean on an empty Y_7 gives false, so an empty cell leaves isLock
                // true.
                if (Convert.ToBoolean(sView_TK_05.Cells[cellY_7_TK[1], cellY_7_TK[0]].Value))
                    valueLock = 0;
                bool isLock = valueLock != 0;
                int rowStartPL051 = table.Location.DataLocationTemplateRowStart;
                if (row < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        GeneralFunctions.LockUnLockCol2(sView_PL_05_1, rowStartPL051 + i, sheetTablecolCt13_PL_05_1, isLock, isLock, 0);
                        GeneralFunctions.LockUnLockCol2(sView_PL_05_1, rowStartPL051 + i, sheetTablecolCt23_PL_05_1, isLock, isLock, 0);
                    }
                }
                else
                {
                    int irow_PL051 = GetTableRowIndex(rowStartPL051, row);
                    HTKKCMCRowValue rowValue_PL051 = table.RowsValues[irow_PL051];

                    GeneralFunctions.LockUnLockCol2(sView_PL_05_1, row, sheetTablecolCt13_PL_05_1, isLock, isLock, 0);
                    GeneralFunctions.LockUnLockCol2(sView_PL_05_1, row, sheetTablecolCt23_PL_05_1, isLock, isLock, 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Always recomputes sheet 1 and sheet 3, whatever sheet is active, while AutoCalculation
        /// is toggled on the active sheet. Every sheet 3 row is recomputed. Sheet 1 is then
        /// recounted from sheet 3 only when sheet 3 has more than one row. Finally, sheet templates
        /// are reindexed.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int activeSheetIndex = 1;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[activeSheetIndex];
                HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                int rowStart = table1.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.Sheets[activeSheetIndex];

                int rowStart3 = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart3 + i);


                if (activeSheetIndex == 1 && ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 1)
                {
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }

                // The loop stops one short of SheetInfos.Count, so the last entry is not
                // reindexed.
                for (int sIndex = 0; sIndex < ToKhaiInfo.SheetInfos.Count - 1; sIndex++)
                {
                    GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[sIndex], ToKhaiInfo.SheetInfos[sIndex]);
                }
                
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets AO to AK minus AG when that is positive and to 0 otherwise, using Convert.ToInt64,
        /// which rounds to the nearest whole number with halves to even. Example: AK 130000 and AG
        /// 100000 give AO 30000, while AK 90000 gives 0.
        /// </summary>
        public void TinhChiTieu26_27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int sheetTablecolCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");
                int sheetTablecolCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
                int sheetTablecolCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AO");
                int sheetTablecolCot27_PL_05_1 = HTKKFile.ColumnLettersToIndex("AQ");
                double value_Ct22 = Convert.ToDouble(sView.Cells[row - 1, sheetTablecolCt22_PL_05_1 - 1].Value);
                double value_Ct24 = Convert.ToDouble(sView.Cells[row - 1, sheetTablecolCt24_PL_05_1 - 1].Value);
                long ct25 = 0;
                if (value_Ct24 - value_Ct22 > 0)
                {
                    ct25 = Convert.ToInt64(value_Ct24 - value_Ct22);

                }
                sView.Cells[row - 1, sheetTablecolCt25_PL_05_1 - 1].Value = ct25;

                // For AO in (0, 50000], AQ gets false flags and its own current boolean as the
                // last argument. For any other value, including 0, it gets true flags and false.
                bool boolValue = !(ct25 > 0 && ct25 <= 50000) ? true : false;
                bool boolValue2 = ct25 > 0 && ct25 <= 50000 && Convert.ToBoolean(sView.Cells[row - 1, sheetTablecolCot27_PL_05_1 - 1].Value);
                GeneralFunctions.LockUnLockCol2(sView, row, sheetTablecolCot27_PL_05_1, boolValue, boolValue, boolValue2);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
