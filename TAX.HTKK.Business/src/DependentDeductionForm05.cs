/*
 * Drives the calculation, cell locking and validation for a four-sheet FarPoint workbook. Sheet 0
 * is the declaration, and sheets 1 to 3 hold PL05-1, PL05-2 and PL05-3. Each PL05-3 row's month
 * span becomes a month count and an amount. Rows that share a tax code in column E are then summed
 * into the PL05-1 row with that code. PL05-1 copies values from its helper columns BI, BJ and BK
 * into W, AK and AM and sets locks, and one sheet 1 total is copied to the declaration. Both the
 * grid and the HTKKCMCTableInfo row values are written, and later steps read what earlier steps
 * wrote, so call order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Diagnostics;
using System.Xml;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using System.IO;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Most handlers whose names end in _1, _2 or _3 work on the sheet with that index. The private
    /// fields _PeriodInfo, _ToKhaiInfo and _valueMstOld_PL01_3 carry state from one handler call to
    /// the next. Column numbers from HTKKFile.ColumnLettersToIndex are treated as one-based
    /// throughout: every use subtracts 1 before indexing Cells and compares the raw number with
    /// one-based event columns. Event rows and DataLocationTemplateRowStart are one-based in the
    /// same way.
    /// </summary>
    public class DependentDeductionForm05
    {
        #region Phương thức tự tính của HTKK (HandbookSupportSet)
        /// <summary>
        /// Writes the period's name and code into the cells H_5 and AG_5 of the given sheet, but
        /// only when the code is non-empty; an empty code leaves whatever those cells already held.
        /// The two private fields are assigned before the period is read, so they are set even if
        /// the later writes fail.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The period and declaration are kept for handlers that do not receive them, such
                // as the refresh methods and CellChange_0.
                _PeriodInfo = PeriodInfo;
                _ToKhaiInfo = ToKhaiInfo;

                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // ArrayCellId results are used as [column, row] pairs: index 1 is passed as
                    // the Cells row and index 0 as the column, both unchanged.
                    sView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and not rethrown. Every catch block in
                // this class does the same, except the one in ExportXML_0.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                // This local AX_5 id hides the cellCt17_TK field (U_49, used on sheet 0 by
                // SetValueCt17_TK). Here the month count goes to sheet 1.
                int[] cellCt17_TK = GeneralFunctions.ArrayCellId("AX_5");
                // For a period from 01/2025 to 12/2025 this is 12. If either month string is
                // empty, it is 0.
                int row = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                sView.Cells[cellCt17_TK[1], cellCt17_TK[0]].Value = row;

                HTKKCMCTableInfo tableinfoPL_05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStartPL_05_1 = tableinfoPL_05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableinfoPL_05_1.RowsValues.Count; i++)
                {
                    // The order is needed: AO in TinhChiTieu26_27_PL05_1 is derived from AK and AG
                    // as they stand after the lock helpers have run, so the row's locks are
                    // settled before AQ is decided.
                    LockUnLockCt13_23_05_1(winFpSpread, tableinfoPL_05_1, rowStartPL_05_1 + i);
                    LockUnlockCol24Col25_PL05_1(sView, rowStartPL_05_1 + i);
                    TinhChiTieu26_27_PL05_1(sView, rowStartPL_05_1 + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 2 has no binding work. The try block is empty, so this method never changes the
        /// workbook.
        /// </summary>
        public void AutoBindData_2(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo tableinfo = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart = tableinfo.Location.DataLocationTemplateRowStart;

                HTKKCMCTableInfo tableinfoPL_05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStartPL_05_1 = tableinfoPL_05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableinfoPL_05_1.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, tableinfoPL_05_1, rowStartPL_05_1 + i);
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStartPL_05_1 + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phuong thuc tu cap nhat le
        /// <summary>
        /// Reacts to an edit on the Y_7 row of the declaration. The event row is compared with the
        /// zero-based ArrayCellId row plus 1, so any edited column on that row triggers the
        /// refresh. Every PL05-1 row then has its O/AI locks redone from the new Y_7 value, and AO
        /// and the AQ lock recomputed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellNam_TK = GeneralFunctions.ArrayCellId("Y_7");
                if (iRow == cellNam_TK[1] + 1)
                {
                    // The stored _ToKhaiInfo is read here rather than the argument. AutoBindData_0
                    // must have run first; otherwise the field is null, and the resulting
                    // exception is only logged.
                    HTKKCMCTableInfo tableinfoPL_05_1 = _ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStartPL_05_1 = tableinfoPL_05_1.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tableinfoPL_05_1.RowsValues.Count; i++)
                    {
                        LockUnLockCt13_23_05_1(winFpSpread, tableinfoPL_05_1, rowStartPL_05_1 + i);
                        TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStartPL_05_1 + i);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit on sheet 1 at one-based iRow and iCol. The row is first pushed into the
        /// table values. Then, by column: D refreshes the declaration total; E recounts matching
        /// PL05-3 rows and recopies BI into W; a set of input columns recopies BJ into AK; and a
        /// wider set also recopies BK into AM and redoes the locks and AO/AQ. The steps run in this
        /// order so that AK is already refreshed when TinhChiTieu26_27_PL05_1 reads it.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //PL05-1
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                // Copies the edited grid row into tableInfo.RowsValues, so code that reads table
                // values, such as Validate_1, sees the new entry.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, tableInfo.RowsInfo, tableInfo);

                // These one-based numbers are compared directly with iCol and reduced by 1 only
                // when a Cells index is built.
                int indexCt05 = HTKKFile.ColumnLettersToIndex("I");
                int indexCt06 = HTKKFile.ColumnLettersToIndex("K");
                int indexCt08 = HTKKFile.ColumnLettersToIndex("M");
                int indexCt09 = HTKKFile.ColumnLettersToIndex("Q");
                int indexCt10 = HTKKFile.ColumnLettersToIndex("S");
                int indexCt13 = HTKKFile.ColumnLettersToIndex("W");
                int indexCt15 = HTKKFile.ColumnLettersToIndex("AA");
                int indexCt16 = HTKKFile.ColumnLettersToIndex("AC");
                // In this method the local indexCt22 is column AK and indexCt21 is AG, while the
                // class field colCt22_PL_05_1 is AG. Match columns by their letters, not by the
                // ct-numbers in the names.
                int indexCt22 = HTKKFile.ColumnLettersToIndex("AK");
                int indexFormualarCt22 = HTKKFile.ColumnLettersToIndex("BJ");
                int indexCt21 = HTKKFile.ColumnLettersToIndex("AG");

                // The code is taken from the grid text, trimmed. The row index is iRow - 1 because
                // Cells is zero-based.
                string valueCt08_PL_05_1 = sView.Cells[(int)iRow - 1, colCt08_PL_05_1 - 1].Text.Trim();
                int rowIndexTable_PL01_1 = GetTableRowIndex(rowStart, (int)iRow);
                // An edit in column D only refreshes the declaration's U_49 from sheet 1's AV_3.
                if(iCol == colCt07_PL_05_1)
                {
                    SetValueCt17_TK(winFpSpread);
                }

                // For an edit in E, Cot16VaTongSoTienNPT_PL_05_1 counts the PL05-3 rows with
                // exactly this code and sums their month counts times 4400000. An empty code
                // writes 0 to both U and BF instead, so rows in PL05-3 with an empty code are
                // never credited. Example: two matching rows with 3 and 12 months give U = 2 and
                // BF = 15 × 4400000 = 66000000.
                if(iCol == colCt08_PL_05_1)
                {
                    int soNguoiPhuThuoc = 0;
                    double tongNPT = Cot16VaTongSoTienNPT_PL_05_1(valueCt08_PL_05_1, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);

                    //cot16
                    sView.Cells[(int)iRow - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueCt08_PL_05_1) ? 0: soNguoiPhuThuoc;
                    //Tong so tien NPT
                    sView.Cells[(int)iRow - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueCt08_PL_05_1) ? 0 : tongNPT;
                }

                // Copies BI into W for this row, then sets the AQ lock from the current AO through
                // LockUnLockCot27_PL05_1.
                if (iCol == colCt08_PL_05_1)
                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, (int)iRow);

                // An edit in E, I, K, M, Q, S, W, AA or AC copies the value BJ currently shows
                // into AK on the same row. This happens before the AM copy and before AO is
                // recomputed from AK.
                if (iCol == colCt08_PL_05_1 || iCol == indexCt05 || iCol == indexCt06 || iCol == indexCt08 || iCol == indexCt09 || iCol == indexCt10 || iCol == indexCt13 || iCol == indexCt15 || iCol == indexCt16)
                {
                    sView.Cells[(int)iRow - 1, indexCt22 - 1].Value = sView.Cells[(int)iRow - 1, indexFormualarCt22 - 1].Value;
                }

                //Lock,unlock các ô số điều chỉnh giảm và số bổ sung cho tháng sau
                if (iCol == colCt08_PL_05_1 || iCol == indexCt05 || iCol == indexCt06 || iCol == indexCt08 || iCol == indexCt09 || iCol == indexCt10 || iCol == indexCt13 || iCol == indexCt15 || iCol == indexCt16 || iCol == indexCt21 || iCol == indexCt22)
                {
                    // This list adds AG and AK, so a direct edit of AK still recopies BK into AM.
                    // AM is filled before LockUnlockCol24Col25_PL05_1 sets the AK/AM flags, and AO
                    // is computed last from AK and AG.
                    sView.Cells[(int)iRow - 1, colCt25_PL_05_1 - 1].Value = sView.Cells[(int)iRow - 1, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnLockCt13_23_05_1(winFpSpread, tableInfo, (int)iRow);
                    LockUnlockCol24Col25_PL05_1(sView, (int)iRow);
                    TinhChiTieu26_27_PL05_1(sView, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checkbox cells raise button clicks, not cell changes, so the I/K recompute from
        /// CellChange_1 is repeated here.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The row and column come from the active cell of the active sheet, zero-based;
                // iRowRes + 1 turns the row into the one-based grid row that the table helpers
                // expect.
                int iColRes = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRowRes = winFpSpread.ActiveSheet.ActiveRowIndex;
                int iSheetindex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                int rowIndexTable = GetTableRowIndex(rowStart, iRowRes + 1);
                GeneralFunctions.UpdateFromSViewToSInfo(sView, iRowRes + 1, -1, tableInfo.RowsInfo, tableInfo);
                // A click at zero-based row 2, column 3 opens the PL05-1 template workbook through
                // ShowBangKe. This is checked separately from the recompute below.
                if (iRowRes == 2 && iColRes == 3)
                {
                    ShowBangKe("Bang_Ke_05_1_QTT_TT80.xlsx");
                }

                int indexCt05 = HTKKFile.ColumnLettersToIndex("I");
                int indexCt06 = HTKKFile.ColumnLettersToIndex("K");
                int indexCt08 = HTKKFile.ColumnLettersToIndex("M");
                int indexCt09 = HTKKFile.ColumnLettersToIndex("Q");
                int indexCt10 = HTKKFile.ColumnLettersToIndex("S");
                int indexCt13 = HTKKFile.ColumnLettersToIndex("W");
                int indexCt15 = HTKKFile.ColumnLettersToIndex("AA");
                int indexCt22 = HTKKFile.ColumnLettersToIndex("AK");
                int indexFormualarCt22 = HTKKFile.ColumnLettersToIndex("BJ");
                int indexCt21 = HTKKFile.ColumnLettersToIndex("AG");

                if (iColRes == indexCt05 - 1 || iColRes == indexCt06 - 1)
                {
                    sView.Cells[iRowRes, indexCt22 - 1].Value = sView.Cells[iRowRes, indexFormualarCt22 - 1].Value;

                    sView.Cells[iRowRes, colCt25_PL_05_1 - 1].Value = sView.Cells[iRowRes, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnLockCt13_23_05_1(winFpSpread, tableInfo, iRowRes + 1);
                    LockUnlockCol24Col25_PL05_1(sView, iRowRes + 1);
                    TinhChiTieu26_27_PL05_1(sView, iRowRes + 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 2 has one derived cell. After the edited row is pushed into the table values, an
        /// edit in column M copies AR's current value into V on the same row; edits in other
        /// columns only update the table values.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //PL05-2
                int indexCt08 = HTKKFile.ColumnLettersToIndex("M");
                int indexCt18 = HTKKFile.ColumnLettersToIndex("V");
                int indexCt44 = HTKKFile.ColumnLettersToIndex("AR");

                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[2].Tables[0];
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, tableInfo.RowsInfo, tableInfo);
                if (iCol == indexCt08)
                {
                    // Both sides use iRow - 1, so AR is read from the row that was just edited,
                    // after the grid has taken the new value.
                    winFpSpread.Sheets[2].Cells[(int)iRow - 1, indexCt18 - 1].Value = winFpSpread.Sheets[2].Cells[(int)iRow - 1, indexCt44 - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Opens the PL05-3 template when the active cell is zero-based row 2, column 2 of the
        /// active sheet; any other click does nothing.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int iColRes = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRowRes = winFpSpread.ActiveSheet.ActiveRowIndex;
                int iSheetindex = winFpSpread.ActiveSheetIndex;

                if (iRowRes == 2 && iColRes == 2)
                {
                    ShowBangKe("Bang_Ke_05_3_QTT_TT80.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit on sheet 3. A change to S or U recomputes that row's month count, amount
        /// and out-of-period flags. A change to E, S or U then recounts every PL05-1 row whose code
        /// equals this row's code. In a second pass it recounts every PL05-1 row whose code equals
        /// _valueMstOld_PL01_3, the code recorded before the edit. Finally the declaration total is
        /// refreshed and, after an E edit, the new code becomes the remembered one.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //PL05-3
                int indexCt05 = HTKKFile.ColumnLettersToIndex("E");
                int indexCt08 = HTKKFile.ColumnLettersToIndex("E");
                int indexCt13 = HTKKFile.ColumnLettersToIndex("S");
                int indexCt14 = HTKKFile.ColumnLettersToIndex("U");
                int indexCt48 = HTKKFile.ColumnLettersToIndex("BF");

                SheetView sView = winFpSpread.Sheets[3];
                SheetView sViewPL051 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                // The code is read from the grid text before the row is pushed into the table, so
                // it is the value just entered.
                string valueCt05 = sView.Cells[(int)iRow - 1, indexCt05 - 1].Text.Trim();
                int indexSoThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, tableInfo.RowsInfo, tableInfo);
                // This uses the _PeriodInfo field rather than the PeriodInfo argument, so the
                // period bound by AutoBindData_0 decides the AG/AH flags. Those flags and the
                // month count are written into the table values before the recount reads them.
                if (iCol == indexCt13 || iCol == indexCt14)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo,(int)iRow);

                if (iCol == colCt08_PL_05_3 || iCol == indexCt13 || iCol == indexCt14)
                {
                    // If both the new code and the remembered code are empty, no PL05-1 row can
                    // match, so the recount and the declaration refresh are skipped.
                    if (!string.IsNullOrEmpty(valueCt05) || !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                    {
                        //Sửa MST ở PL05-3 thì cũng sửa ở PL05-1
                        int rowStartPL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                        // Pass 0 handles the current code and pass 1 the remembered old code.
                        // Example: a row changed from code A to code B first recounts the sheet 1
                        // rows with B, which now include this row, then the rows with A, which no
                        // longer do. Both passes read the table value pushed in just before.
                        for (int index = 0; index < 2; index++)
                        {
                            // Returns the sheet 1 rows whose column E equals the code. Each result
                            // is used below as a one-based grid row.
                            List<int> rowIndexPL_05_1 = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1],
                           ToKhaiInfo.SheetInfos[1].Tables[0], indexCt08, valueCt05);

                            // In pass 1, valueCt05 is replaced by the old code, so from this point
                            // on it no longer holds the new entry.
                            if (index == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                            {
                                valueCt05 = _valueMstOld_PL01_3;
                                rowIndexPL_05_1 = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1],
                                ToKhaiInfo.SheetInfos[1].Tables[0], indexCt08, valueCt05);
                            }

                            // A pass with an empty code writes nothing, so an empty remembered
                            // code skips pass 1 entirely.
                            if ((index == 0 && !string.IsNullOrEmpty(valueCt05)) || (index == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3)))
                            {
                                foreach (int iRowIndexPL_05_1 in rowIndexPL_05_1)
                                {
                                    int iRowTable_05_x = GetTableRowIndex(rowStartPL05_1, iRowIndexPL_05_1);
                                    int soNguoiPhuThuoc = 0;
                                    // Here U is zeroed when the summed amount is 0, for example
                                    // when the matching PL05-3 rows have no month count yet.
                                    // CellChange_1 zeroes it only when the code is empty.
                                    double tongNPT = Cot16VaTongSoTienNPT_PL_05_1(valueCt05, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);

                                    //cot16
                                    sViewPL051.Cells[iRowIndexPL_05_1 - 1, colCt16_PL_05_1 - 1].Value = tongNPT == 0 ? 0 : soNguoiPhuThuoc;
                                    //Tong so tien NPT
                                    sViewPL051.Cells[iRowIndexPL_05_1 - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = tongNPT == 0 ? 0 : tongNPT;

                                    //Set luy cot 22 PL05-1
                                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, iRowIndexPL_05_1);
                                     double luyTien = Convert.ToDouble(sViewPL051.Cells[iRowIndexPL_05_1 - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);

                                    //Set gia tri cot24, cot25 formula PL05-1
                                    sViewPL051.Cells[iRowIndexPL_05_1 - 1, colCt24_PL_05_1 - 1].Value = sViewPL051.Cells[iRowIndexPL_05_1 - 1, colCt24Formualar_PL_05_1 - 1].Value;
                                    // With AK already taken from BJ, AM takes BK. The locks and
                                    // AO/AQ are recomputed only after both copies, in the same
                                    // order as CellChange_1.
                                    sViewPL051.Cells[iRowIndexPL_05_1 - 1, colCt25_PL_05_1 - 1].Value = sViewPL051.Cells[iRowIndexPL_05_1 - 1, colCt25Formualar_PL_05_1 - 1].Value;
                                    LockUnLockCt13_23_05_1(winFpSpread, ToKhaiInfo.SheetInfos[1].Tables[0], iRowIndexPL_05_1);
                                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], iRowIndexPL_05_1);
                                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], iRowIndexPL_05_1);
                                }
                            }
                        }

                        // Refreshes U_49 on the declaration once, after both passes have updated
                        // sheet 1.
                        SetValueCt17_TK(winFpSpread);
                    }
                }

                // The remembered code is replaced only after the passes, so pass 1 still used the
                // value captured before the edit.
                if (iCol == colCt08_PL_05_3 && _valueMstOld_PL01_3 != sView.Cells[(int)iRow - 1, colCt08_PL_05_3 - 1].Text.Trim())
                {
                    _valueMstOld_PL01_3 = sView.Cells[(int)iRow - 1, colCt08_PL_05_3 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Only a click in column E of sheet 3 changes state. Clicks elsewhere leave
        /// _valueMstOld_PL01_3 as it was, so the next E edit is compared with the last E value
        /// clicked or edited on any row.
        /// </summary>
        public void CellClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int indexCt05 = HTKKFile.ColumnLettersToIndex("E");
                if (iCol == indexCt05)
                {
                    // Clicking the tax code cell records its value before editing.
                    // CellChange_3 uses it to recount the taxpayer the dependent is being
                    // moved away from.
                    _valueMstOld_PL01_3 = winFpSpread.Sheets[3].Cells[(int)iRow - 1, indexCt05 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Validate tuong quan
        /// <summary>
        /// Runs the three appendix validators. Each one clears and re-marks its sheet and colours
        /// its own tab. The return value is false only when tab 0 is already pink or an exception
        /// occurs, since Validate_1 to Validate_3 colour tabs 1 to 3. The final loop then recolours
        /// tabs from levelWarning: 2 turns a tab pink, and 1 turns a white tab yellow but leaves a
        /// pink one alone.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Xoa log
                HTKKFile.deleteLogErrorBigData();

                bool isValid = true;
                // Each validator only reads levelWarning to seed its level. The dictionary is not
                // changed by these calls, so the loop below sees the caller's values.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Validity is decided before the levelWarning loop, so colours applied by that
                // loop do not affect the result.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    isValid = false;

                foreach (var item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;

                    // Each key is a tab index. Values other than 1 and 2 leave the tab's colour as
                    // the validators set it.
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }

                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        
        /// <summary>
        /// Checks every PL05-1 row from the table values, not the grid, except W's limit, which
        /// reads BI from the grid. Old marks on the checked columns are cleared for all rows first.
        /// Each failing cell then gets a pink mark with its message and one-based table row number,
        /// and the level, seeded from levelWarning[1], becomes tab 1's colour. A null sheet info
        /// returns before anything is cleared or coloured.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning) // PL05_1
        {
            try
            {
                int iwarningColor = 0;
                // TryGetValue leaves 0 when key 1 is absent, so the tab starts from white unless
                // the caller passed a level.
                levelWarning.TryGetValue(1, out iwarningColor);

                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                if (shInfo == null)
                    return;

                StringBuilder sb = new StringBuilder();
                //Bang chi tiet du lieu
                HTKKCMCTableInfo table = shInfo.Tables[0];

                // Message texts are read from fixed cells of this sheet through
                // HTKKFile.GetMessage. The same text can serve several checks below, such as E_23
                // for every required-field mark.
                string warning_ct13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string warning_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string warning_ct55_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string warning_ct37_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                string warning_ct39_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string warning_ct40_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));
                string warning_ct41_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                string warning_ct42_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));
                string warning_ct43_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42"));
                string warning_ct55_PL052 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52"));
                string warning_ct54 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59"));

                int rowStart = table.Location.DataLocationTemplateRowStart;
                // Each index is the position, in a row's RowValue array, of the template cell at
                // that sheet column. FindIndex gives -1 if the template has no such column;
                // reading RowValue[-1] then throws into the catch, and no tab colour is set.
                int indexCt07 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt07_PL_05_1);
                int indexCt08 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_1);
                int indexCt09a = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09a_PL_05_1);
                int indexCt09aMa = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09a_PL_05_1);
                int indexCt09 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09_PL_05_1);
                int indexCt10 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_1);
                int indexCt11 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_1);
                int indexCt12 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_1);
                int indexCt13 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_1);
                int indexCt14 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_1);
                int indexCt15 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_1);
                int indexCt17 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt17_PL_05_1);
                int indexCt20 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt20_PL_05_1);
                int indexCt22 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt22_PL_05_1);
                int indexCt23 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt23_PL_05_1);
                int nguoiVNSongNN_Index = table.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                // Xóa cảnh báo cũ
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // rowStart + i - 1 is the zero-based grid row of table row i. Clearing every
                    // row before checking any removes marks from an earlier run on rows that are
                    // now valid.
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt07_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09a_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt10_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt11_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt17_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt20_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt23_PL_05_1 - 1, false);
                }

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    //C07
                    string valueCt07_PL_05_1 = table.RowsValues[i].RowValue[indexCt07];
                    //C08
                    string valueCt08_PL_05_1 = table.RowsValues[i].RowValue[indexCt08];
                    //NguoiVNSongNN_NguoiNN
                    bool ckhk = ConvertHelpers.ToBoolOrDefault(table.RowsValues[i].RowValue[nguoiVNSongNN_Index], false);

                    // Only the first row with both D and E empty is skipped. A later row with both
                    // empty is still checked and fails the D check below.
                    if (i == 0 && string.IsNullOrEmpty(valueCt07_PL_05_1) && string.IsNullOrEmpty(valueCt08_PL_05_1))
                    {

                    }
                    else
                    {
                        // Thêm check theo file excel mới  trường hợp bắt buộc nhập HC hoặc cccd
                        batBuocNhapHoChieuCccd(table, sView, rowStart, i, colCt09_PL_05_1, 1, ref iwarningColor);

                        //C09a
                        string strCt09a_PL_05_1 = table.RowsValues[i].RowValue[indexCt09a];

                        //C09
                        string strCt09_PL_05_1 = table.RowsValues[i].RowValue[indexCt09];

                        //Ct10
                        bool ct9CCCD_PL_05_1 = (table.RowsValues[i].RowValue[indexCt10] == "1" || table.RowsValues[i].RowValue[indexCt10] == "True");
                        //Ct11
                        bool ct9_PL_05_1 = (table.RowsValues[i].RowValue[indexCt11] == "1" || table.RowsValues[i].RowValue[indexCt11] == "True");

                        // C08
                        if (Convert.ToInt32(PeriodInfo.Nam) <= 2025)
                        {
                            // PL05-1 - Ct08: 
                            //Bắt buộc khi ct10 hoặc ct11 = checked
                            if (string.IsNullOrEmpty(valueCt08_PL_05_1) && (ct9CCCD_PL_05_1 || ct9_PL_05_1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, warning_23, i + 1);
                                iwarningColor = 2;
                            }


                            //Kiểm tra theo độ dài
                            if (!string.IsNullOrEmpty(valueCt08_PL_05_1))
                            {
                                // Any other length gets the E_59 message without the check
                                // running. Example: a 9-character code is flagged for its length
                                // alone.
                                if (valueCt08_PL_05_1.Length == 10 || valueCt08_PL_05_1.Length == 12)
                                {
                                    if (!ValidateBase.CheckMaSoThueCCCD(valueCt08_PL_05_1))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, warning_ct13, i + 1);
                                        iwarningColor = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, warning_ct54, i + 1);
                                    iwarningColor = 2;
                                }
                            }
                        }
                        else
                        {
                            // PL05-1 - Ct08: 
                            //Bắt buộc khi ct10 hoặc ct11 = checked
                            if (string.IsNullOrEmpty(valueCt08_PL_05_1) && (ct9CCCD_PL_05_1 || ct9_PL_05_1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, warning_23, i + 1);
                                iwarningColor = 2;
                            }

                            //Kiểm tra trùng
                            if (!string.IsNullOrEmpty(valueCt08_PL_05_1))
                            {
                                // A code that appears in more than one table row is marked on
                                // every such row, because each of them finds the others.
                                List<HTKKCMCRowValue> rowIndex = GeneralFunctions.GetRowIndexInTableByCompare(table, indexCt08, valueCt08_PL_05_1);
                                if (rowIndex.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, warning_ct55_PL053, i + 1);
                                    iwarningColor = 2;
                                }
                            }

                            //Kiểm tra theo độ dài
                            if (!string.IsNullOrEmpty(valueCt08_PL_05_1) && (!ValidateBase.CheckMaSoThueCCCD(valueCt08_PL_05_1) || (ckhk && valueCt08_PL_05_1.Length != 10) || (!ckhk && valueCt08_PL_05_1.Length != 12)))
                            {
                                // From 2026 the required length follows the nguoiVNSongNN_NguoiNN
                                // box: ticked requires exactly 10 characters, clear requires
                                // exactly 12, and CheckMaSoThueCCCD must pass either way. Example:
                                // a 12-character code with the box ticked is flagged even if the
                                // check passes.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_1 - 1, warning_ct13, i + 1);
                                iwarningColor = 2;
                            }
                        }

                        //C07
                        if (string.IsNullOrEmpty(valueCt07_PL_05_1))
                        {
                            // D is required on every row that was not skipped.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt07_PL_05_1 - 1, warning_23, i + 1);
                            iwarningColor = 2;
                        }

                        //C09a
                        if ((string.IsNullOrEmpty(valueCt08_PL_05_1) && string.IsNullOrEmpty(strCt09a_PL_05_1)) || (!string.IsNullOrEmpty(strCt09_PL_05_1) && string.IsNullOrEmpty(strCt09a_PL_05_1)))
                        {
                            // G is required when E is empty or when H holds a value. Otherwise,
                            // from 2024, a G value equal to the CMND constant is flagged with
                            // message 0662.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09a_PL_05_1 - 1, warning_ct37_PL053, i + 1);
                            iwarningColor = 2;
                        }
                        else if (Convert.ToInt32(PeriodInfo.Nam) >= 2024)
                        {
                                if (strCt09a_PL_05_1.Equals(CMND))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09a_PL_05_1 - 1, HTKKFile.GetMessage("0662") /*"Không nhập số thứ tự loại giấy tờ với Loại giấy tờ là CMND."*/, i + 1);
                                    iwarningColor = 2;
                                }
                        }

                        //C09
                        if ((string.IsNullOrEmpty(valueCt08_PL_05_1) && string.IsNullOrEmpty(strCt09_PL_05_1)) || (!string.IsNullOrEmpty(strCt09a_PL_05_1) && string.IsNullOrEmpty(strCt09_PL_05_1)))
                        {
                            // H is required when E is empty or when G holds a value, the reverse
                            // of the G rule above.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09_PL_05_1 - 1, warning_23, i + 1);
                            iwarningColor = 2;
                        }

                        //c12
                        double valueCt12_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt12]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt12]) : 0;

                        //c13
                        double valueCt13_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt13]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt13]) : 0;
                        // O, Q and S are each flagged when larger than M. Empty numeric cells
                        // count as 0, so an empty M flags any positive O, Q or S.
                        if (valueCt13_PL_05_1 > valueCt12_PL_05_1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt13_PL_05_1 - 1, warning_ct39_PL053, i + 1);
                            iwarningColor = 2;
                        }

                        //c14
                        double valueCt14_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt14]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt14]) : 0;
                        if (valueCt14_PL_05_1 > valueCt12_PL_05_1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt14_PL_05_1 - 1, warning_ct40_PL053, i + 1);
                            iwarningColor = 2;
                        }

                        //c15
                        double valueCt15_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt15]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt15]) : 0;
                        if (valueCt15_PL_05_1 > valueCt12_PL_05_1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt15_PL_05_1 - 1, warning_ct41_PL053, i + 1);
                            iwarningColor = 2;
                        }

                        //c20
                        double valueCt20_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt20]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt20]) : 0;
                        // AC is flagged only above 12000000; exactly 12000000 passes.
                        if (valueCt20_PL_05_1 > 12000000)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt20_PL_05_1 - 1, warning_ct42_PL053, i + 1);
                            iwarningColor = 2;
                        }

                        //c22
                        double valueCt22_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt22]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt22]) : 0;
                        //c23
                        double valueCt23_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt23]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt23]) : 0;
                        // AI is flagged when it exceeds AG. Both values come from the table
                        // values, with empty cells read as 0.
                        if (valueCt23_PL_05_1 > valueCt22_PL_05_1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt23_PL_05_1 - 1, warning_ct43_PL053, i + 1);
                            iwarningColor = 2;
                        }

                        //c17
                        double valueCt17_PL_05_1 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt17]) ? Convert.ToDouble(table.RowsValues[i].RowValue[indexCt17]) : 0;
                        // W is compared with the grid value in BI, the same value
                        // SetValueCt17_PL_05_1 copies into W. W may be lowered below BI but not
                        // raised above it.
                        double valueCt17Formualar_PL_05_1 = Convert.ToDouble(sView.Cells[rowStart + i - 1, colCt17Formualar_PL_05_1 - 1].Value);
                        if (valueCt17_PL_05_1 > valueCt17Formualar_PL_05_1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt17_PL_05_1 - 1, warning_ct55_PL052, i + 1);
                            iwarningColor = 2;
                        }
                    }
                }
                // The local level, not levelWarning, decides tab 1's colour: 2 pink, 1 yellow,
                // anything else white.
                if (iwarningColor == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (iwarningColor == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
            HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Follows the same pattern as Validate_1 for sheet 2, but finds columns by template Path
        /// names, looked up for each row. D is required only when E, H or the G name is filled, and
        /// E has no required rule. G is checked through the ct09a_ma code. ct12, ct13 and ct14 must
        /// not exceed ct11, and ct16 must not exceed ct15, with marks placed on M, P, R and V.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning) // PL05_2
        {
            try
                {
                int iwarningColor = 0;
                levelWarning.TryGetValue(2, out iwarningColor);

                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[2];
                if (shInfo == null)
                    return;


                //Bang chi tiet du lieu
                HTKKCMCTableInfo table = shInfo.Tables[0];

                string warning_Ct08 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string warning_Ct08_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string warning_Ct08_Trung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string warning_ct46_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string warning_ct48_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48"));
                string warning_ct49_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string warning_ct50_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string warning_ct51_PL053 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                string warning_ct54 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59"));

                int rowStart = table.Location.DataLocationTemplateRowStart;
                // Xóa cảnh báo cũ
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt07_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09a_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt16_PL_05_2 - 1, false);
                }

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // Positions come from the template's Path names. A name that is not found
                    // gives -1, and the RowValue read below then throws into the catch, so tab 2
                    // keeps its previous colour.
                    int indexCt07 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct07");
                    int indexCt08 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                    int indexCt09 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct09");
                    int indexCt09a = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ten");
                    int indexCt09aMa = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ma");
                    int indexCt11 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct11");
                    int indexCt12 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct12");
                    int indexCt13 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct13");
                    int indexCt14 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct14");
                    int indexCt15 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct15");
                    int indexCt16 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                    int nguoiVNSongNN_Index = table.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                    // cot 07
                    string valueCt07_PL_05_2 = table.RowsValues[i].RowValue[indexCt07];
                    //cot08_MST
                    string valueCt08_PL_05_2 = table.RowsValues[i].RowValue[indexCt08];
                    //cot09
                    string valueCt09_PL_05_2 = table.RowsValues[i].RowValue[indexCt09];
                    //cot09a
                    string valueCt09a_PL_05_2 = table.RowsValues[i].RowValue[indexCt09a];
                    //cot09a - Ma
                    string valueCt09aMa_PL_05_2 = table.RowsValues[i].RowValue[indexCt09aMa];
                    //cot11
                    string valueCt11_PL_05_2 = table.RowsValues[i].RowValue[indexCt11];
                    //cot12
                    string valueCt12_PL_05_2 = table.RowsValues[i].RowValue[indexCt12];
                    //cot13
                    string valueCt13_PL_05_2 = table.RowsValues[i].RowValue[indexCt13];
                    //cot14
                    string valueCt14_PL_05_2 = table.RowsValues[i].RowValue[indexCt14];
                    //cot15
                    string valueCt15_PL_05_2 = table.RowsValues[i].RowValue[indexCt15];
                    //cot16
                    string valueCt16_PL_05_2 = table.RowsValues[i].RowValue[indexCt16];
                    //nguoiVNSongNN_NguoiNN
                    bool ckhk = ConvertHelpers.ToBoolOrDefault(table.RowsValues[i].RowValue[nguoiVNSongNN_Index], false);
                    //true: check
                    //false: uncheck                   
                    //cot11
                    double valueCt11_PL_05_2_d = string.IsNullOrEmpty(valueCt11_PL_05_2) ? 0 : Convert.ToDouble(valueCt11_PL_05_2);
                    //cot12
                    double valueCt12_PL_05_2_d = string.IsNullOrEmpty(valueCt12_PL_05_2) ? 0 : Convert.ToDouble(valueCt12_PL_05_2);
                    //cot13
                    double valueCt13_PL_05_2_d = string.IsNullOrEmpty(valueCt13_PL_05_2) ? 0 : Convert.ToDouble(valueCt13_PL_05_2);
                    //cot14
                    double valueCt14_PL_05_2_d = string.IsNullOrEmpty(valueCt14_PL_05_2) ? 0 : Convert.ToDouble(valueCt14_PL_05_2);
                    //cot15
                    double valueCt15_PL_05_2_d = string.IsNullOrEmpty(valueCt15_PL_05_2) ? 0 : Convert.ToDouble(valueCt15_PL_05_2);
                    //cot16
                    double valueCt16_PL_05_2_d = string.IsNullOrEmpty(valueCt16_PL_05_2) ? 0 : Convert.ToDouble(valueCt16_PL_05_2);

                    // This is the same starter-row skip as in Validate_1, keyed on ct07 and ct08:
                    // only table row 0 with both empty is passed over.
                    if (i == 0 && string.IsNullOrEmpty(valueCt07_PL_05_2) && string.IsNullOrEmpty(valueCt08_PL_05_2))
                    {

                    }
                    else
                    {
                        // Thêm check theo file excel mới  trường hợp bắt buộc nhập HC hoặc cccd
                        batBuocNhapHoChieuCccd(table, sView, rowStart, i, colCt09_PL_05_2, 2, ref iwarningColor);

                        // D is required only when E, H or the G name has a value, so a wholly
                        // blank later row passes this check.
                        if (string.IsNullOrEmpty(valueCt07_PL_05_2) && (!string.IsNullOrEmpty(valueCt08_PL_05_2) || !string.IsNullOrEmpty(valueCt09_PL_05_2) || !string.IsNullOrEmpty(valueCt09a_PL_05_2)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt07_PL_05_2 - 1, warning_Ct08_1, i + 1);
                            iwarningColor = 2;
                        }

                        //cot08
                        if (Convert.ToInt32(PeriodInfo.Nam) <= 2025)
                        {
                            //Kiểm tra theo độ dài
                            if (!string.IsNullOrEmpty(valueCt08_PL_05_2))
                            {
                                // For years up to 2025, an E that is filled needs 10 or 12
                                // characters and must then pass CheckMaSoThueCCCD (E_13 message);
                                // any other length gets E_59. An empty E is allowed on this sheet.
                                if (valueCt08_PL_05_2.Length == 10 || valueCt08_PL_05_2.Length == 12)
                                {
                                    if (!ValidateBase.CheckMaSoThueCCCD(valueCt08_PL_05_2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, warning_Ct08, i + 1);
                                        iwarningColor = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, warning_ct54, i + 1);
                                    iwarningColor = 2;
                                }
                            }
                        }
                        else { 
                            //Kiểm tra trùng
                            if (!string.IsNullOrEmpty(valueCt08_PL_05_2))
                            {
                                // From 2026, duplicates within the table are marked on each copy,
                                // and the 10- or 12-character rule tied to the
                                // nguoiVNSongNN_NguoiNN box applies, as in Validate_1.
                                List<HTKKCMCRowValue> rowIndex = GeneralFunctions.GetRowIndexInTableByCompare(table, indexCt08, valueCt08_PL_05_2);
                                if (rowIndex.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, warning_Ct08_Trung, i + 1);
                                    iwarningColor = 2;
                                }
                            }

                            //Kiểm tra theo độ dài
                            if (!string.IsNullOrEmpty(valueCt08_PL_05_2) && (!ValidateBase.CheckMaSoThueCCCD(valueCt08_PL_05_2) || (ckhk && valueCt08_PL_05_2.Length != 10) || (!ckhk && valueCt08_PL_05_2.Length != 12)))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, warning_Ct08, i + 1);
                                iwarningColor = 2;
                            }
                        }

                        //cot09a
                        if ((!string.IsNullOrEmpty(valueCt07_PL_05_2) && string.IsNullOrEmpty(valueCt08_PL_05_2) && string.IsNullOrEmpty(valueCt09aMa_PL_05_2)) || (!string.IsNullOrEmpty(valueCt07_PL_05_2) && !string.IsNullOrEmpty(valueCt09_PL_05_2) && string.IsNullOrEmpty(valueCt09aMa_PL_05_2)))
                        {
                            // The ct09a code is required when D is filled and either E is empty or
                            // H is filled. Otherwise, from 2024, a code equal to MA_CMND is
                            // flagged with message 0662.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09a_PL_05_2 - 1, warning_ct46_PL053, i + 1);
                            iwarningColor = 2;
                        }
                        else
                        {
                            if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2024) { 
                                //Không cho nhập số giấy tờ - CMND
                                if (valueCt09aMa_PL_05_2.Equals(MA_CMND))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09a_PL_05_2 - 1, HTKKFile.GetMessage("0662") /*"Không nhập số thứ tự loại giấy tờ với Loại giấy tờ là CMND."*/, i + 1);
                                    iwarningColor = 2;
                                }
                            }
                        }

                        //cot09
                        if (!string.IsNullOrEmpty(valueCt07_PL_05_2) && string.IsNullOrEmpty(valueCt08_PL_05_2) && string.IsNullOrEmpty(valueCt09_PL_05_2))
                        {
                            // H is required when D is filled and E is empty.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt09_PL_05_2 - 1, warning_Ct08_1, i + 1);
                            iwarningColor = 2;
                        }

                        //cot12
                        if (valueCt12_PL_05_2_d > valueCt11_PL_05_2_d)
                        {
                            // Empty amounts count as 0, so an empty ct11 flags any positive ct12,
                            // ct13 or ct14.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt12_PL_05_2 - 1, warning_ct48_PL053, i + 1);
                            iwarningColor = 2;
                        }
                        //cot13
                        if (valueCt13_PL_05_2_d > valueCt11_PL_05_2_d)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt13_PL_05_2 - 1, warning_ct49_PL053, i + 1);
                            iwarningColor = 2;
                        }
                        //cot14
                        if (valueCt14_PL_05_2_d > valueCt11_PL_05_2_d)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt14_PL_05_2 - 1, warning_ct50_PL053, i + 1);
                            iwarningColor = 2;
                        }
                        //cot16
                        if (valueCt16_PL_05_2_d > valueCt15_PL_05_2_d)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_2 - 1, warning_ct51_PL053, i + 1);
                            iwarningColor = 2;
                        }
                    }
                }
                if (iwarningColor == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (iwarningColor == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;

            }
            catch (Exception ex)
            {
            HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks sheet 3 rows from the table values. Clearing and checking happen in the same
        /// loop, one row at a time. Besides required fields, it uses the AG/AH flags written by
        /// TinhCot15VaCot16VaSoTienNPTTuPL_05_3 to reject months outside the period. It also
        /// requires S to be no later than U, and gives only a yellow warning for an empty I.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning) // PL05_3
        {
            try
            {
                int iwarningColor = 0;
                levelWarning.TryGetValue(3, out iwarningColor);

                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[3];
                if (shInfo == null)
                    return;

                //Bang chi tiet du lieu
                HTKKCMCTableInfo table = shInfo.Tables[0];

                //Error
                string warning_Ct06_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string warning_Ct6_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string warning_ct54_Trung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string warning_ct54 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string warning_ct55 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55"));
                string warning_ct60 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_60"));

                string warning_ct20 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string warning_ct22 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));


                int rowStart = table.Location.DataLocationTemplateRowStart;
                // Positions are looked up by template column. The ThoaMan columns AG and AH hold
                // the 0 or 1 flags, and AI and AJ hold the codes that the Q and M checks read.
                int indexCt7 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt7_PL_05_3);
                int indexCt08 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_3);
                int indexCt9 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt9_PL_05_3);
                int indexCt10 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_3);
                int indexCt11 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_3);
                int indexCt12 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_3);
                int indexCt12Ma = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12Ma_PL_05_3);
                int indexCt13 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_3);
                int indexCt14 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_3);
                int indexCt14Ma = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14Ma_PL_05_3);
                int indexCt15 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_3);
                int indexCt16 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16_PL_05_3);
                int indexCt15ThoaMan = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15ThoaMan_PL_05_3);
                int indexCt16ThoaMan = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16ThoaMan_PL_05_3);
                int nguoiVNSongNN_Index = table.RowsInfo.Cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string[] rowValueCopy = table.RowsValues[i].RowValue.ToArray();
                    rowValueCopy[0] = "";

                    //Ct07
                    string valueSTT_PL_05_3 = table.RowsValues[i].RowValue[indexCt7];
                    //Ct08
                    string valueCt05_PL_05_3 = table.RowsValues[i].RowValue[indexCt08];
                    //Ct09
                    string valueCt08_PL_05_3 = table.RowsValues[i].RowValue[indexCt9];
                    //Ct10
                    string valueCt09_PL_05_3 = table.RowsValues[i].RowValue[indexCt10];
                    //Ct11
                    string valueCt09_PL_05_3_Ma = table.RowsValues[i].RowValue[indexCt11];
                    //Ct12
                    string valueCt12_PL_05_3 = table.RowsValues[i].RowValue[indexCt12];
                    //Ct12 - Ma
                    string valueCt12_PL_05_3_Ma = table.RowsValues[i].RowValue[indexCt12Ma];
                    //Ct13
                    string valueCt13_PL_05_3 = table.RowsValues[i].RowValue[indexCt13];
                    //Ct14
                    string valueCt14_PL_05_3 = table.RowsValues[i].RowValue[indexCt14];
                    //Ct14 - Ma
                    string valueCt14_PL_05_3_Ma = table.RowsValues[i].RowValue[indexCt14Ma];
                    //Ct15
                    string valueCt15_PL_05_3 = table.RowsValues[i].RowValue[indexCt15];
                    //Ma15
                    int valueCt15_PL_05_3_Ma = string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt15ThoaMan]) ? 0 : Convert.ToInt32(table.RowsValues[i].RowValue[indexCt15ThoaMan]);
                    //Ct16
                    string valueCt16_PL_05_3 = table.RowsValues[i].RowValue[indexCt16];
                    //Ma16
                    int valueCt16_PL_05_3_Ma = string.IsNullOrEmpty(table.RowsValues[i].RowValue[indexCt16ThoaMan]) ? 0 : Convert.ToInt32(table.RowsValues[i].RowValue[indexCt16ThoaMan]);

                    //nguoiVNSongNN_NguoiNN
                    bool ckhk = ConvertHelpers.ToBoolOrDefault(table.RowsValues[i].RowValue[nguoiVNSongNN_Index], false);

                    #region Xóa cảnh báo cho dòng trên
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt7_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt9_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt10_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt11_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, false);
                    #endregion

                    if (i == 0 && string.IsNullOrEmpty(valueSTT_PL_05_3) && string.IsNullOrEmpty(valueCt05_PL_05_3))
                    {

                    }
                    else
                    {
                        // The document-number column passed for this sheet is O. For this sheet
                        // the helper can also raise the level to 1 rather than 2.
                        batBuocNhapHoChieuCccd(table, sView, rowStart, i, colCt13_PL_05_3, 3, ref iwarningColor);


                        // E is required (E_23 message). When filled, it must pass
                        // CheckMaSoThueCCCD, with no length rule on this sheet (E_13 message).
                        if (string.IsNullOrEmpty(valueCt05_PL_05_3))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }


                        if(!string.IsNullOrEmpty(valueCt05_PL_05_3) && (!ValidateBase.CheckMaSoThueCCCD(valueCt05_PL_05_3)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt08_PL_05_3 - 1, warning_Ct06_1, i + 1);
                            iwarningColor = 2;
                        }

                        //CT11 PL05-3
                        if (Convert.ToInt32(PeriodInfo.Nam) <= 2025)
                        {
                            //Kiểm tra theo độ dài
                            if (!string.IsNullOrEmpty(valueCt09_PL_05_3_Ma))
                            {
                                // K is optional. For years up to 2025, a K that is filled needs 10
                                // or 12 characters (E_60 message otherwise) and must then pass
                                // CheckMaSoThueCCCD.
                                if (valueCt09_PL_05_3_Ma.Length == 10 || valueCt09_PL_05_3_Ma.Length == 12)
                                {
                                    if (!ValidateBase.CheckMaSoThueCCCD(valueCt09_PL_05_3_Ma))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt11_PL_05_3 - 1, warning_Ct06_1, i + 1);
                                        iwarningColor = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt11_PL_05_3 - 1, warning_ct60, i + 1);
                                    iwarningColor = 2;
                                }
                            }

                        }
                        else
                        {
                            //Kiểm tra theo độ dài
                            if (!string.IsNullOrEmpty(valueCt09_PL_05_3_Ma) && (!ValidateBase.CheckMaSoThueCCCD(valueCt09_PL_05_3_Ma) || (ckhk && valueCt09_PL_05_3_Ma.Length != 10) || (!ckhk && valueCt09_PL_05_3_Ma.Length != 12)))
                            {
                                // From 2026, K follows the same box-dependent rule as E on the
                                // other sheets: 10 characters when ticked, 12 when clear, and the
                                // check must pass.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt11_PL_05_3 - 1, warning_Ct06_1, i + 1);
                                iwarningColor = 2;
                            }
                        }
                        

                        //CT15 - PL05-3
                        if (string.IsNullOrEmpty(valueCt15_PL_05_3))
                        {
                            // S is required. Once filled, a nonzero AG flag means the start month
                            // lies outside the period. Example: for a period of 01/2025 to
                            // 12/2025, S = 11/2024 gives AG = 1, so S is marked with the E_20
                            // message.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt15_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }
                        else
                        {
                            if (valueCt15_PL_05_3_Ma > 0)
                            {
                                
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt15_PL_05_3 - 1, warning_ct20, i + 1);
                                iwarningColor = 2;
                            }
                        }

                        //CT16 - PL05-3
                        if (string.IsNullOrEmpty(valueCt16_PL_05_3))
                        {
                            // U follows the same rule, using AH and the same E_20 message.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }
                        else
                        {
                            if (valueCt16_PL_05_3_Ma > 0)
                            {
                                
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, warning_ct20, i + 1);
                                iwarningColor = 2;
                            }
                        }

                        //CT15_CT16 - PL05-3
                        if (!string.IsNullOrEmpty(valueCt15_PL_05_3) && !string.IsNullOrEmpty(valueCt16_PL_05_3))
                        {
                            // Both months are parsed as MM/yyyy, and a start later than the end
                            // marks U. Example: S 06/2025 with U 03/2025 is flagged, while equal
                            // months pass.
                            DateTime fromTime = ConvertHelpers.ConvertToDateTime2(valueCt15_PL_05_3, "MM/yyyy");
                            DateTime toTime = ConvertHelpers.ConvertToDateTime2(valueCt16_PL_05_3, "MM/yyyy");
                            if (DateTime.Compare(fromTime, toTime) > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt16_PL_05_3 - 1, warning_ct22, i + 1);
                                iwarningColor = 2;
                            }
                        }

                        //CT07 PL05-3
                        if (string.IsNullOrEmpty(valueSTT_PL_05_3))
                        {
                            // C and G are required, each marked with the E_23 message when empty.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt7_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }

                        //C09_PL05_3
                        if (string.IsNullOrEmpty(valueCt08_PL_05_3))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt9_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }

                        //C10_PL05_3
                        if (string.IsNullOrEmpty(valueCt09_PL_05_3))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, rowStart + i - 1, colCt10_PL_05_3 - 1, warning_ct54);
                            if(iwarningColor != 2 )
                                iwarningColor = 1;
                        }
                        else
                        {
                            DateTime fromDate;
                            if (!HTKKFormater.IsDateTime(GeneralFunctions.FormartDateStr(valueCt09_PL_05_3), "dd/MM/yyyy", out fromDate))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt10_PL_05_3 - 1, warning_ct55, i + 1);
                                iwarningColor = 2;
                            }
                        }

                        //C14_PL05_3 
                        if (string.IsNullOrEmpty(valueCt14_PL_05_3_Ma))
                        {
                            // Q is judged by its code column AI, not by Q's displayed text.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt14_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }

                        //C12_C13_PL053
                        if (string.IsNullOrEmpty(valueCt12_PL_05_3_Ma) && string.IsNullOrEmpty(valueCt09_PL_05_3_Ma) || !string.IsNullOrEmpty(valueCt13_PL_05_3) && string.IsNullOrEmpty(valueCt12_PL_05_3_Ma))
                        {
                            // && binds tighter than ||, so M is flagged when AJ and K are both
                            // empty, or when O is filled but AJ is empty.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt12_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }

                        // O is required when K is empty, so each row needs at least one of K or O.
                        if (string.IsNullOrEmpty(valueCt09_PL_05_3_Ma) && string.IsNullOrEmpty(valueCt13_PL_05_3))
                        {

                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, colCt13_PL_05_3 - 1, warning_Ct6_1, i + 1);
                            iwarningColor = 2;
                        }
                    }
                }


                if (iwarningColor == 2)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if(iwarningColor == 1)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
            HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the document type and number pair for one table row. It locates the
        /// nguoiVNSongNN_NguoiNN box and the type cell by Path and control type, so the same code
        /// serves all three sheets. row is the zero-based table row, and rowStart + row is the
        /// one-based grid row. Errors are marked pink and set the level to 2. The only yellow case
        /// is sheet 3 with type and number both blank but column E filled.
        /// </summary>
        void batBuocNhapHoChieuCccd(HTKKCMCTableInfo table, SheetView sView, int rowStart, int row, int colSoGiayTo, int sheetIndex, ref int iwarningColor )
        {
            // The type labels are compared with the cell's value, lower-cased and trimmed in most
            // comparisons.
            string hochieu = "Hộ chiếu";
            string cccd = "Thẻ CCCD/Số định danh cá nhân";
            string GiayKS = "Giấy khai sinh";
            string khac = "Khác";
            string warning_ChuaChonLoaiGiayTo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56"));
            string warning_ChuaChonLoaiGiayTo1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57"));
            string warning_errChuaNhapSoGiayTo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
            string warning_SoGiayToSai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_58"));

            // Column E is read as the row's code. It decides whether a row with no document data
            // is let through.
            int indexCt09_LoaiGiayTo_Value = HTKKFile.ColumnLettersToIndex("E");

            //Ct08
            HTKKCMCTableCellInfo colNguoiVNSongNN_NguoiNN = table.RowsInfo.Cells.Find(x => x.Path == "nguoiVNSongNN_NguoiNN");
            //Ct13 - Ma
            HTKKCMCTableCellInfo cell13_PL_05_1_ma = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_128");
            // Ct15 - Ma
            HTKKCMCTableCellInfo cell15_PL_05_1_ma = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_129");

            // Without the nguoiVNSongNN_NguoiNN column, nothing is cleared or checked and the
            // level is left unchanged.
            if (colNguoiVNSongNN_NguoiNN == null)
                return;

            int index = rowStart + row;

            // Xóa cảnh báo dòng trên
            HTKKFile.RemoveValidate(sView, index - 1, colNguoiVNSongNN_NguoiNN.CellTemplate.ColIndex - 1, false);
            if (cell13_PL_05_1_ma != null)
                HTKKFile.RemoveValidate(sView, index - 1, cell13_PL_05_1_ma.CellTemplate.ColIndex - 1, false);
            if (cell15_PL_05_1_ma != null)
                HTKKFile.RemoveValidate(sView, index - 1, cell15_PL_05_1_ma.CellTemplate.ColIndex - 1, false);
            HTKKFile.RemoveValidate(sView, index - 1, colSoGiayTo - 1, false);

            object value_LoaiGiayTo = null;
            // The values are read from the grid, not from the table values, so they reflect the
            // sheet as displayed.
            object value_ct8 = sView.Cells[index - 1, colNguoiVNSongNN_NguoiNN.CellTemplate.ColIndex - 1].Value;
            if (cell13_PL_05_1_ma != null)
                value_LoaiGiayTo = sView.Cells[index - 1, cell13_PL_05_1_ma.CellTemplate.ColIndex - 1].Value;
            if (cell15_PL_05_1_ma != null)
                value_LoaiGiayTo = sView.Cells[index - 1, cell15_PL_05_1_ma.CellTemplate.ColIndex - 1].Value;
            object value_soGT_13_Or_15 = sView.Cells[index - 1, colSoGiayTo - 1].Value;
            object value_Ma_06_08 = sView.Cells[index - 1, indexCt09_LoaiGiayTo_Value - 1].Value;

            switch (sheetIndex)
            {
                case 1: //PL05-1
                    break;
                case 2:
                    break;
                case 3://PL05-3
                    break;
            }

         
            // When type and number are both blank and E has a value, the method returns here, on
            // sheets 1 and 2 without any mark. When E is also blank it continues, and the checks
            // below flag the missing type.
            if ((value_LoaiGiayTo == null || value_LoaiGiayTo.ToString().Trim() == "") && (value_soGT_13_Or_15 == null || value_soGT_13_Or_15.ToString().Trim() == ""))
            {
                if (value_Ma_06_08 != null && value_Ma_06_08.ToString() != "")
                {
                    if (sheetIndex == 3)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, index - 1, colSoGiayTo - 1, "Nhập số giấy tờ");
                        if (cell13_PL_05_1_ma != null)
                            HTKKFile.SetNodeBackGroundYellow(sView, index - 1, cell13_PL_05_1_ma.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                        if (cell15_PL_05_1_ma != null)
                            HTKKFile.SetNodeBackGroundYellow(sView, index - 1, cell15_PL_05_1_ma.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                       if (iwarningColor != 2)
                            iwarningColor = 1;
                    }
                    return;
                }
            }
            //='NN' không nhập loại giấy tờ


            if (Convert.ToBoolean(value_ct8))
            {

                // With the box ticked (a null value reads as false), the type must equal hochieu,
                // GiayKS or khac. Otherwise the DC_128 cell gets the E_56 message or the DC_129
                // cell gets E_58. A null type also leads here.
                if (value_LoaiGiayTo == null || (value_LoaiGiayTo.ToString().Trim().ToLower() != hochieu.ToLower() && value_LoaiGiayTo.ToString().Trim().ToLower() != GiayKS.ToLower() && value_LoaiGiayTo.ToString().Trim().ToLower() != khac.ToLower()))
                {
                    if (cell13_PL_05_1_ma != null)
                        HTKKFile.SetNodeBackGroundPink(sView, index - 1, cell13_PL_05_1_ma.CellTemplate.ColIndex - 1, warning_ChuaChonLoaiGiayTo, row + 1);
                    if (cell15_PL_05_1_ma != null)
                        HTKKFile.SetNodeBackGroundPink(sView, index - 1, cell15_PL_05_1_ma.CellTemplate.ColIndex - 1, warning_SoGiayToSai, row + 1);
                    iwarningColor = 2;
                }


                // A type that passes still needs a number; an empty number marks the number column
                // with the E_23 message.
                if (value_LoaiGiayTo != null)
                    if (value_LoaiGiayTo.ToString().Trim().ToLower() == hochieu.ToLower() || value_LoaiGiayTo.ToString().Trim().ToLower() == GiayKS.ToLower() || value_LoaiGiayTo.ToString().Trim().ToLower() == khac.ToLower())
                    {
                        if (value_soGT_13_Or_15 == null || string.IsNullOrEmpty((value_soGT_13_Or_15.ToString())))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, index - 1, colSoGiayTo - 1, warning_errChuaNhapSoGiayTo, row + 1);
                            iwarningColor = 2;
                        }

                    }
            }
            //ct8 false
            else
            {
                // With the box clear, the accepted types are cccd and the CMND constant; any other
                // type, or none, puts the E_57 message on the type cell.
                if (value_LoaiGiayTo == null || (value_LoaiGiayTo.ToString().ToLower() != cccd.ToLower() && value_LoaiGiayTo.ToString().ToLower() != CMND.ToLower()))
                {
                    if (cell13_PL_05_1_ma != null)
                        HTKKFile.SetNodeBackGroundPink(sView, index - 1, cell13_PL_05_1_ma.CellTemplate.ColIndex - 1, warning_ChuaChonLoaiGiayTo1, row + 1);
                    if (cell15_PL_05_1_ma != null)
                        HTKKFile.SetNodeBackGroundPink(sView, index - 1, cell15_PL_05_1_ma.CellTemplate.ColIndex - 1, warning_ChuaChonLoaiGiayTo1, row + 1);
                    iwarningColor = 2;
                }

                if (value_LoaiGiayTo != null)
                    if (value_LoaiGiayTo.ToString().Trim().ToLower() == cccd.ToLower() || value_LoaiGiayTo.ToString().Trim().ToLower() == CMND.ToLower())
                    {
                        // As in the ticked branch, an accepted type with an empty number marks the
                        // number column.
                        if (value_soGT_13_Or_15 == null || string.IsNullOrEmpty((value_soGT_13_Or_15.ToString())))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, index - 1, colSoGiayTo - 1, warning_errChuaNhapSoGiayTo, row + 1);
                            iwarningColor = 2;
                        }

                    }
            }
        }

         #endregion

        #region Đã làm
        /// <summary>
        /// Opens the PL05-2 template for a click at zero-based row 2, column 3 of the active sheet;
        /// any other click does nothing.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iColRes = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRowRes = winFpSpread.ActiveSheet.ActiveRowIndex;
                int iSheetindex = winFpSpread.ActiveSheetIndex;

                if (iRowRes == 2 && iColRes == 3)
                {
                    ShowBangKe("Bang_Ke_05_2_QTT_TT80.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the temp folder and opens it with Process.Start, which uses the program associated
        /// with the file type.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string sFilePath = System.IO.Path.GetTempPath() + sFileName;
                // The true argument overwrites any earlier copy in the temp folder, so reopening a
                // template does not fail on an existing file.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sFilePath, true);
                Process.Start(sFilePath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                // Any failure, such as a template file that cannot be found, is logged and then
                // message 0433 is shown in a modal dialog.
                TAX.HTKK.Utilities.Control.frmMessage f = new TAX.HTKK.Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                f.ShowDialog();
            }
        }
        #endregion

        #region Copy PL Bang ke du lieu
        /// <summary>
        /// The last code seen in sheet 3 column E. CellClick_3 sets it before an edit and
        /// CellChange_3 after one, and CellChange_3 uses it for its second recount pass. It is
        /// shared by all rows, so it holds whichever E cell was clicked or edited last.
        /// </summary>
        private string _valueMstOld_PL01_3 = "";
        #endregion

        #region [=] ToKhai [=]
        /// <summary>
        /// H_5 and AG_5 are written by AutoBindData_0. U_49 on sheet 0 receives the value of AV_3
        /// on sheet 1 in SetValueCt17_TK.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_5");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("AG_5");
        private int[] cellCt17_TK = GeneralFunctions.ArrayCellId("U_49");
        private int[] cellCt17Formualar_TK = GeneralFunctions.ArrayCellId("AV_3");
        #endregion

        #region [=] PL05-1 [=]
        /// <summary>
        /// One-based column numbers on sheet 1. The Formualar columns BI, BJ and BK hold the values
        /// that are copied into W, AK and AM.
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
        private int colCt17Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BI");
        private int colCt20_PL_05_1 = HTKKFile.ColumnLettersToIndex("AC");
        private int colCt22_PL_05_1 = HTKKFile.ColumnLettersToIndex("AG");
        private int colCt23_PL_05_1 = HTKKFile.ColumnLettersToIndex("AI");
        private int colCt24_PL_05_1 = HTKKFile.ColumnLettersToIndex("AK");
        private int colCt24Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BJ");
        private int colCt25_PL_05_1 = HTKKFile.ColumnLettersToIndex("AM");
        private int colCt25Formualar_PL_05_1 = HTKKFile.ColumnLettersToIndex("BK");
        /// <summary>
        /// BF receives the summed amount from PL05-3, and U (colCt16_PL_05_1) receives the count of
        /// matching rows.
        /// </summary>
        private int colTongGiaTriNPT_PL_05_1 = HTKKFile.ColumnLettersToIndex("BF");
        private int colBieuThucLuyTien_PL_05_1 = HTKKFile.ColumnLettersToIndex("BH");
        #endregion

        #region [=] PL05-2 [=]
        /// <summary>
        /// Sheet 2 columns used by Validate_2 to clear and place marks. G holds the name of the
        /// ct09a type.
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
        #endregion

        #region [=] PL05-3 [=]
        /// <summary>
        /// Sheet 3 columns. AG and AH hold the out-of-period flags, and AI and AJ hold the codes
        /// that Validate_3 reads for Q and M.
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
        private int colCt15ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AG");
        private int colCt16ThoaMan_PL_05_3 = HTKKFile.ColumnLettersToIndex("AH");
        #endregion

        private string mst_PL05_3 = "";
        /// <summary>
        /// CMND is compared with type names in Validate_1 and batBuocNhapHoChieuCccd. MA_CMND is
        /// compared with the ct09a_ma code in Validate_2.
        /// </summary>
        private const string CMND = "CMND";
        private const string MA_CMND = "01";
        /// <summary>
        /// Both stay null until AutoBindData_0 runs. UpdateToKhaiVaPL05_1 reads _PeriodInfo on
        /// every call, so the clear, refresh and update paths depend on that binding having
        /// happened.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Clearing sheet 1 reruns the full recompute, so counts, totals, copies and locks match
        /// whatever data remains.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// First recounts every coded PL05-1 row from the PL05-3 table, writing into the table
        /// values (ct16, path_26) as well as the grid, then runs the full recompute, which writes
        /// only the grid. Always returns true.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            //Tinh Pl05-1 tu Pl05-3
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);

            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
            return true;
        }
        /// <summary>
        /// Uses the stored _ToKhaiInfo, so it relies on AutoBindData_0 having run.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }

       
        /// <summary>
        /// Sheet 2 has no derived values to clear, recompute or refresh. ClearData_2 and Refresh_2
        /// do nothing, and UpdateFormula_2 only returns true.
        /// </summary>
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
        /// <summary>
        /// Clearing sheet 3 reruns the full recompute, so PL05-1 counts drop rows that were removed
        /// from PL05-3.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Same as UpdateFormula_1, followed by a pass that re-applies the O/AI and AK/AM locks and
        /// recomputes AO/AQ for every PL05-1 row. Always returns true.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            //Tinh Pl05-1 tu Pl05-3
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);

            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);

            HTKKCMCTableInfo tableinfoPL_05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
            int rowStartPL_05_1 = tableinfoPL_05_1.Location.DataLocationTemplateRowStart;
            // UpdateToKhaiVaPL05_1 does not redo the O/AI locks, so this loop adds them after the
            // recompute.
            for (int i = 0; i < tableinfoPL_05_1.RowsValues.Count; i++)
            {
                LockUnLockCt13_23_05_1(winFpSpread, tableinfoPL_05_1, rowStartPL_05_1 + i);
                LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStartPL_05_1 + i);
                TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStartPL_05_1 + i);
            }

            return true;
        }
        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }

        /// <summary>
        /// Full recompute: every PL05-3 row first, then each PL05-1 row's count, total, ct17 and
        /// AK/AM, and last the declaration total. Each step reads the one before it. This relies on
        /// _PeriodInfo and _ToKhaiInfo set by AutoBindData_0.
        /// </summary>
        public void UpdateToKhaiVaPL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Tinh Cot15, Cot16, Tong so tien giam tru ben Pl05-3
                HTKKCMCTableInfo tableinfoPL_05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStartPL_05_3 = tableinfoPL_05_3.Location.DataLocationTemplateRowStart;
                // Every PL05-3 row is refreshed from its own S and U first, because the PL05-1
                // sums read the path_16 month counts that these calls write into the table values.
                for (int i = 0; i < tableinfoPL_05_3.RowsValues.Count; i++)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, rowStartPL_05_3 + i);

                HTKKCMCTableInfo tableinfoPL_05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView sView = winFpSpread.Sheets[1];
                int row = TinhSoThang(_PeriodInfo.TuThang, _PeriodInfo.DenThang);
                int rowStartPL_05_1 = tableinfoPL_05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableinfoPL_05_1.RowsValues.Count; i++)
                {
                    int iCt16 = 0;
                    // The code is taken from the grid text. An empty code zeroes U and BF rather
                    // than counting the PL05-3 rows whose code is also empty.
                    string valueCt08_PL_05_1 = sView.Cells[rowStartPL_05_1 + i - 1, colCt08_PL_05_1 - 1].Text.Trim();
                    double tongNPT = Cot16VaTongSoTienNPT_PL_05_1(valueCt08_PL_05_1, ToKhaiInfo.SheetInfos[3].Tables[0], ref iCt16);
                    //cot16
                    sView.Cells[rowStartPL_05_1 + i - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueCt08_PL_05_1) ? 0 : iCt16;
                    //Tong so tien NPT
                    sView.Cells[rowStartPL_05_1 + i - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueCt08_PL_05_1) ? 0 : tongNPT;
                      
                    // Set CT17
                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, rowStartPL_05_1 + i);

                    //Set gia tri cot24, cot25 formula PL05-1
                    double luyTien = Convert.ToDouble(sView.Cells[rowStartPL_05_1 + i - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);
                    // AK and AM take BJ and BK, then the AK/AM locks and AO/AQ follow. The O/AI
                    // locks are not redone here.
                    sView.Cells[rowStartPL_05_1 + i - 1, colCt24_PL_05_1 - 1].Value = sView.Cells[rowStartPL_05_1 + i - 1, colCt24Formualar_PL_05_1 - 1].Value;
                    sView.Cells[rowStartPL_05_1 + i - 1, colCt25_PL_05_1 - 1].Value = sView.Cells[rowStartPL_05_1 + i - 1, colCt25Formualar_PL_05_1 - 1].Value;
                     LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStartPL_05_1 + i);
                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStartPL_05_1 + i);
                }

                //Set CT17 Tong Hop
                SetValueCt17_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Turns a one-based grid row into a zero-based table row by subtracting the table's start
        /// row. Example: start 10 and row 12 give 2. A row before the start, such as 8, gives -1,
        /// and callers that index RowsValues with it throw.
        /// </summary>
        public int GetTableRowIndex(int startRow, int iRow)
        {
            return iRow - startRow >= 0 ? iRow - startRow : -1;
        }
        /// <summary>
        /// Sets the lock flags of O and AI on sheet 1 from the declaration's Y_7 box: ticked passes
        /// false for both flags, clear passes true. A negative row applies to every table row;
        /// otherwise row is a one-based grid row.
        /// </summary>
        public void LockUnLockCt13_23_05_1(FpSpread winFpSpread, HTKKCMCTableInfo table, int row)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                SheetView sView_TK = winFpSpread.Sheets[0];
                int[] cellNam_TK = GeneralFunctions.ArrayCellId("Y_7");
                int indexCt13 = HTKKFile.ColumnLettersToIndex("O");
                int indexCt23 = HTKKFile.ColumnLettersToIndex("AI");
                int indexCt25 = HTKKFile.ColumnLettersToIndex("AO");
                int indexCt26 = HTKKFile.ColumnLettersToIndex("AQ");
                int indexCt26_Table = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct26");
                int flagLockUnLock = 0;
                // Convert.ToBoolean reads a null cell as false, so an empty Y_7 is treated as
                // clear.
                if(Convert.ToBoolean(sView_TK.Cells[cellNam_TK[1], cellNam_TK[0]].Value))
                    flagLockUnLock = 0;
                else
                    flagLockUnLock = 1;

                bool flagLockUnLock_b = flagLockUnLock == 0 ? false : true;

                int rowStart = table.Location.DataLocationTemplateRowStart;
                // The loop passes rowStart + i, the one-based grid row of table row i, matching
                // the single-row branch.
                if (row < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // Ct13
                        GeneralFunctions.LockUnLockCol2(sView, rowStart + i, indexCt13, flagLockUnLock_b, flagLockUnLock_b, 0);

                        // Ct23
                        GeneralFunctions.LockUnLockCol2(sView, rowStart + i, indexCt23, flagLockUnLock_b, flagLockUnLock_b, 0);
                    }
                }
                else
                {
                    // For a row before the table start this gives -1, and the list read throws.
                    // The catch then logs the error and the flags are left unchanged.
                    int iRow = GetTableRowIndex(rowStart, row);
                    HTKKCMCRowValue rowValue = table.RowsValues[iRow];

                    // Ct13
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt13, flagLockUnLock_b, flagLockUnLock_b, 0);
                    // Ct23
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt23, flagLockUnLock_b, flagLockUnLock_b, 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// After an XML import, with automatic calculation off on the active sheet, recomputes
        /// every PL05-3 row using the passed period. It recounts PL05-1 from PL05-3 only when
        /// PL05-3 has at least two rows. It then calls fpSpReindexingSheetTemplate2 for each sheet
        /// except the last sheet info. iSheetindex is fixed at 1, so the recount condition always
        /// targets sheet 1.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Calculation is switched off only on the sheet that is active at this moment, and
                // switched back on at the end.
                winFpSpread.ActiveSheet.AutoCalculation = false; //Tắt CalculationAuto

                int iSheetindex = 1;
                //iSheetindex = 1: PL05-1
                //iSheetindex = 2: PL05-2
                //iSheetindex = 3: PL05-3
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[iSheetindex];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.Sheets[iSheetindex];

                int rowStart_pl03 = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart_pl03 + i);

                //Set gia tri cot16 va tong so tien npt PL05-1
                if (iSheetindex == 1 && ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 1)
                {
                    // The recount writes into both the table values and the grid of sheet 1.
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }

                //Danh lai so thu tu cac sheet
                for (int iSheet = 0; iSheet < ToKhaiInfo.SheetInfos.Count - 1; iSheet++)
                {
                    // The loop stops at Count - 1, so the last sheet info is not passed to
                    // fpSpReindexingSheetTemplate2.
                    GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[iSheet], ToKhaiInfo.SheetInfos[iSheet]);
                }

                winFpSpread.ActiveSheet.AutoCalculation = true; //Bat lai CalculationAuto
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Works from the sheet that is active after the import. When that is sheet 1 or 3 and
        /// PL05-3 has rows, PL05-3 is recomputed and then the PL05-1 counts. When it is sheet 1, AK
        /// and AM are rebuilt row by row. The declaration total is refreshed in every case.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.ActiveSheet.AutoCalculation = false; //Tắt CalculationAuto

                int iSheetindex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[iSheetindex];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.ActiveSheet;

                // PL05-3 is recomputed only when the import landed on PL05-1 or PL05-3 and PL05-3
                // has at least one row.
                bool coDuLieuPL05_3 = (iSheetindex == 1 || iSheetindex == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0;

                //Tinh cot15, cot16, so tien NPT PL05-3
                if (coDuLieuPL05_3)
                {
                    int rowStart_pl03 = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                        TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart_pl03 + i);
                }

                //Set gia tri cot16 va tong so tien npt PL05-1
                if ((iSheetindex == 1 || iSheetindex == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    // Uses the same condition as coDuLieuPL05_3, so counts are rebuilt from the
                    // PL05-3 values that were just refreshed.
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }

                //Set gia tri cot24, cot25
                if (iSheetindex == 1)
                {
                    HTKKCMCRowInfo ctRowInfo = tableInfo.RowsInfo;
                    int indexRow = 0;
                    foreach (HTKKCMCRowValue rValue in tableInfo.RowsValues)
                    {
                        try
                        {
                            int currentRow = rowStart + indexRow;
                            bool flagCheckCt14 = Convert.ToBoolean(sView.Cells[currentRow - 1, colCt10_PL_05_1 - 1].Value);
                            bool flagCheckCt15 = Convert.ToBoolean(sView.Cells[currentRow - 1, colCt11_PL_05_1 - 1].Value);
                            double ct22 = Convert.ToDouble(sView.Cells[currentRow - 1, colCt22_PL_05_1 - 1].Value);
                            double ct24_formual = Convert.ToDouble(sView.Cells[currentRow - 1, colCt24Formualar_PL_05_1 - 1].Value);
                            double ct25_formual = 0;
                            if ((flagCheckCt14 || flagCheckCt15) && (ct24_formual - ct22) < 0)
                                ct25_formual = Math.Round((ct22 - ct24_formual), 0);

                            sView.Cells[currentRow - 1, colCt24_PL_05_1 - 1].Value = ct24_formual;
                            sView.Cells[currentRow - 1, colCt25_PL_05_1 - 1].Value = ct25_formual;

                            LockUnLockCt13_23_05_1(winFpSpread, tableInfo, currentRow);
                            LockUnlockCol24Col25_PL05_1(sView, currentRow);
                            TinhChiTieu26_27_PL05_1(sView, currentRow);
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged together with its BK formula, and the loop
                            // moves on, so one bad row does not stop the rows after it.
                            string strValue = "rowStart" + rowStart + "colCt25Formualar_PL_05_1" + colCt25Formualar_PL_05_1 + "_r_" + indexRow + "Formula" + sView.Cells[rowStart + indexRow - 1, colCt25Formualar_PL_05_1 - 1].Formula;
                            HTKKFile.Log(strValue, ex);
                            HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                        }

                        indexRow++;
                    }
                }

                //Cap nhat Ct17
                SetValueCt17_TK(winFpSpread);

                winFpSpread.ActiveSheet.AutoCalculation = true; //Bat lai CalculationAuto
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Passes the export node to GeneralFunctions.FillDataMstCu. Unlike the other handlers, it
        /// rethrows after logging, so the caller sees the failure.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the current value of AV_3 on sheet 1 into U_49 on the declaration sheet. The copy
        /// carries whatever AV_3 shows at the moment of the call.
        /// </summary>
        public void SetValueCt17_TK(FpSpread winFpSpread)
        {
            try
            {
               //Set gia tri
               winFpSpread.Sheets[0].Cells[cellCt17_TK[1], cellCt17_TK[0]].Value
                = winFpSpread.Sheets[1].Cells[cellCt17Formualar_TK[1], cellCt17Formualar_TK[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// A row of 0 or less refreshes every PL05-1 row; otherwise only the given one-based grid
        /// row is refreshed. In both cases W takes BI's value, and then the AQ lock is set from the
        /// row's current AO.
        /// </summary>
        public void SetValueCt17_PL_05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int row)
        {
            try
            {
                //Set cot 17 
                if (row <= 0) //Tinh toan lai luy ke toan bo file
                {
                    HTKKCMCTableInfo tableInfoPL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStartPL05_1 = tableInfoPL05_1.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tableInfoPL05_1.RowsValues.Count; i++)
                    {
                        winFpSpread.Sheets[1].Cells[rowStartPL05_1 + i - 1, colCt17_PL_05_1 - 1].Value
                             = winFpSpread.Sheets[1].Cells[rowStartPL05_1 + i - 1, colCt17Formualar_PL_05_1 - 1].Value;

                        //Lock cot 27 va xoa gia tri
                        LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], rowStartPL05_1 + i);
                    }
                }
                else //Tinh toan lai luy ke tung dong cua file
                {
                    winFpSpread.Sheets[1].Cells[row - 1, colCt17_PL_05_1 - 1].Value
                          = winFpSpread.Sheets[1].Cells[row - 1, colCt17Formualar_PL_05_1 - 1].Value;

                    //Lock cot 27 va xoa gia tri
                    LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], row);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// For each PL05-1 table row with a non-empty ct08, stores the PL05-3 count in ct16 and the
        /// total in path_26 as strings. When isShowOnSview is true, it also writes them to U and
        /// BF. Rows with an empty code keep their previous values. The grid row is rowStart plus
        /// the row's position, so table rows and grid rows must stay aligned.
        /// </summary>
        public void TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(SheetView sView_PL_05_1, HTKKCMCTableInfo table_PL05_1, HTKKCMCTableInfo table_PL05_3, bool isShowOnSview)
        {
            try
            {
                HTKKCMCRowInfo ctRowInfo_PL_05_1 = table_PL05_1.RowsInfo;
                HTKKCMCRowInfo ctRowInfo_PL_05_3 = table_PL05_3.RowsInfo;
                int indexCt08_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int indexCt16_PL05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                int column26_TableIndex = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "path_26");
                int rowStart = table_PL05_1.Location.DataLocationTemplateRowStart;
                int column26_Index = HTKKFile.ColumnLettersToIndex("BF");
                int indexRow = 0;
                foreach (HTKKCMCRowValue rValue_PL_05_1 in table_PL05_1.RowsValues)
                {
                    string mst_PL05_1 = rValue_PL_05_1.RowValue[indexCt08_PL05_1];
                    int rowIndex = rowStart + indexRow;

                    // The code comes from the table values, not the grid, so it reflects the last
                    // push from the grid.
                    if (!string.IsNullOrEmpty(mst_PL05_1))
                    {
                        int soNguoiPhuThuoc = 0;
                        double tongNPT = Cot16VaTongSoTienNPT_PL_05_1(mst_PL05_1, table_PL05_3, ref soNguoiPhuThuoc);

                        // The count is also stored in the table values so that later table-based
                        // reads, such as exports or validation, see the same numbers as the grid.
                        rValue_PL_05_1.RowValue[indexCt16_PL05_1] = soNguoiPhuThuoc.ToString();
                        rValue_PL_05_1.RowValue[column26_TableIndex] = tongNPT.ToString();

                        //hien thi sum theo sv table
                        if (isShowOnSview)
                        {
                            //Cot16
                            sView_PL_05_1.Cells[rowIndex - 1, colCt16_PL_05_1 - 1].Value = soNguoiPhuThuoc;

                            //Cot26
                            sView_PL_05_1.Cells[rowIndex - 1, column26_Index - 1].Value = tongNPT;
                        }
                    }

                    indexRow++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Counts the PL05-3 table rows whose ct08 exactly equals the code, with no trimming or
        /// case folding, and sums their path_16 month counts times 4400000. Rows with an empty
        /// month count are counted but add 0. Example: three matching rows with 12, empty and 5
        /// give a count of 3 and 17 × 4400000 = 74800000.
        /// </summary>
        public double Cot16VaTongSoTienNPT_PL_05_1(string mst_PL05_1, HTKKCMCTableInfo table_PL05_3, ref int soNguoiPhuThuoc)
        {
            try
            {
                int indexCt08_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int indexPath_16TableIndex = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                // Where is lazy, so Count() below enumerates the table a second time.
                IEnumerable<HTKKCMCRowValue> rowFilter = table_PL05_3.RowsValues.Where(x => x.RowValue[indexCt08_PL05_3] == mst_PL05_1);
                double tongNPT_PL_05_1 = 0;
                foreach (HTKKCMCRowValue rValue in rowFilter)
                {
                    // A month count that is not numeric throws here. The method then returns 0,
                    // and the ref count keeps whatever the caller passed in.
                    int soThang = !string.IsNullOrEmpty(rValue.RowValue[indexPath_16TableIndex]) ? Convert.ToInt32(rValue.RowValue[indexPath_16TableIndex]) : 0;
                    tongNPT_PL_05_1 = tongNPT_PL_05_1 + soThang * 4400000;
                }

                soNguoiPhuThuoc = rowFilter.Count();

                return tongNPT_PL_05_1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

            return 0;
        }
        /// <summary>
        /// Returns the inclusive number of months from tuThang to denThang, both in MM/yyyy form.
        /// Example: 11/2024 to 02/2025 gives 12 + (2 - 11) + 1 = 4. An end before the start gives 0
        /// or less; for instance, 05/2025 to 03/2025 gives -1. An empty argument gives 0.
        /// </summary>
        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang))
                    return 0;

                // The local names are the other way round: tungay holds the end month and denngay
                // the start month.
                DateTime tungay = ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy");
                DateTime denngay = ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy");

                return (tungay.Year - denngay.Year) * 12 + (tungay.Month - denngay.Month) + 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

            return 0;
        }
        /// <summary>
        /// Refreshes one PL05-3 row, given as a one-based grid row on sheet 3, when both S and U
        /// are filled. AK gets the month count and AL the count times 4400000. AG gets 1 when S
        /// falls before the period's first month or after its last, and AH gets the same test for
        /// U. Example: for a period of 01/2025 to 12/2025, S 03/2024 and U 06/2025 give AK 16, AL
        /// 70400000, AG 1 and AH 0.
        /// </summary>
        public void TinhCot15VaCot16VaSoTienNPTTuPL_05_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int row)
        {
            try
            {

                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                int iRow = GetTableRowIndex(rowStart, row);
                // A row before the table start gives index -1 and throws. The catch logs this and
                // the row is left unchanged.
                HTKKCMCRowValue rValue = tableInfo.RowsValues[iRow];

                int indexCt03 = HTKKFile.ColumnLettersToIndex("B");
                int indexCt13 = HTKKFile.ColumnLettersToIndex("S");
                int indexCt14 = HTKKFile.ColumnLettersToIndex("U");
                int indexCt44 = HTKKFile.ColumnLettersToIndex("AK");
                int indexCt40 = HTKKFile.ColumnLettersToIndex("AG");
                int indexCt41 = HTKKFile.ColumnLettersToIndex("AH");
                int indexCt45 = HTKKFile.ColumnLettersToIndex("AL");

                // Months are compared as first-of-month dates built by prefixing 01/, so only the
                // month and year count.
                DateTime tuNgay = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                DateTime denNgay = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");

                string pl_03_value_ct13 = sView.Cells[row - 1, indexCt13 - 1].Text.Trim();
                string pl_03_value_ct14 = sView.Cells[row - 1, indexCt14 - 1].Text.Trim();

                DateTime pl_03_value_ct13_d = ConvertHelpers.ConvertToDateTime2("01/" + pl_03_value_ct13, "dd/MM/yyyy");
                DateTime pl_03_value_ct14_d = ConvertHelpers.ConvertToDateTime2("01/" + pl_03_value_ct14, "dd/MM/yyyy");

                // If S or U is empty nothing is written, so the earlier AK, AL, AG and AH values
                // and the table values stay as they were.
                if (!string.IsNullOrEmpty(pl_03_value_ct13) && !string.IsNullOrEmpty(pl_03_value_ct14))
                {
                    int soThang = TinhSoThang(pl_03_value_ct13, pl_03_value_ct14);
                    sView.Cells[row - 1, indexCt44 - 1].Value = soThang;
                    sView.Cells[row - 1, indexCt45 - 1].Value = soThang * 4400000;

                    // The comparisons are strict, so months equal to the period's first or last
                    // month count as inside and give 0.
                    int cot15 = ((DateTime.Compare(pl_03_value_ct13_d, tuNgay) < 0) || (DateTime.Compare(denNgay, pl_03_value_ct13_d) < 0)) ? 1 : 0;
                    sView.Cells[row - 1, indexCt40 - 1].Value = cot15;
                    int cot16 = ((DateTime.Compare(pl_03_value_ct14_d, tuNgay) < 0) || (DateTime.Compare(denNgay, pl_03_value_ct14_d) < 0)) ? 1 : 0;
                    sView.Cells[row - 1, indexCt41 - 1].Value = cot16;
                    int indexPath_14 = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == "path_14");
                    int indexPath_15 = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == "path_15");
                    int indexPath_16 = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                    // path_15 receives cot15 and path_14 receives cot16. Validate_3 reads
                    // the ThoaMan columns AG/AH from these table values, so the pairing must stay
                    // in step with the cells written just above.
                    rValue.RowValue[indexPath_15] = cot15.ToString();
                    rValue.RowValue[indexPath_14] = cot16.ToString();
                    rValue.RowValue[indexPath_16] = soThang.ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sets AQ's lock flags from AO: for 0 &lt; AO &lt; 50000 it passes false for both flags,
        /// otherwise true for both; the last argument is false in both calls. Its callers shown
        /// here run TinhChiTieu26_27_PL05_1 afterwards, which sets AQ again from a freshly computed
        /// AO.
        /// </summary>
        public void LockUnLockCot27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int indexCot26 = HTKKFile.ColumnLettersToIndex("AO");
                int indexCot28 = HTKKFile.ColumnLettersToIndex("AQ");
                double value_cot26 = Convert.ToDouble(sView.Cells[row - 1, indexCot26 - 1].Value);
                if (value_cot26 < 50000 && value_cot26 > 0)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCot28, false, false, false);
                }
                else
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCot28, true, true, false);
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
                int indexCt13 = HTKKFile.ColumnLettersToIndex("I");
                int indexCt14 = HTKKFile.ColumnLettersToIndex("K");
                int indexCt24 = HTKKFile.ColumnLettersToIndex("AK");
                int indexCt25 = HTKKFile.ColumnLettersToIndex("AM");
                bool value_cot13 = Convert.ToBoolean(sView.Cells[row - 1, indexCt13 - 1].Value);
                bool value_cot14 = Convert.ToBoolean(sView.Cells[row - 1, indexCt14 - 1].Value);
                // Once the first case is excluded, the negated condition that follows reduces to
                // "K is ticked".
                if(value_cot13 && !value_cot14)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt24, true, false,0);
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt25, true, false, 0);
                }
                else if(!((value_cot13 || !value_cot14) && (!value_cot13 || !value_cot14)))
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt24, false, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt25, false, false, 0);
                }
                else if (!value_cot13 && !value_cot14)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt24, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt25, true, true, 0);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt24, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, indexCt25, true, true, 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Writes AO = AK - AG when that is positive, and 0 otherwise. It then sets AQ's flags from
        /// AO. Example: AK 5030000 and AG 5000000 give AO 30000, so AQ gets false flags and keeps
        /// its value. AK 5100000 gives AO 100000, so AQ gets true flags and false.
        /// </summary>
        public void TinhChiTieu26_27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int indexCt22 = HTKKFile.ColumnLettersToIndex("AG");
                int indexCt24 = HTKKFile.ColumnLettersToIndex("AK");
                int indexCt26 = HTKKFile.ColumnLettersToIndex("AO");
                int indexCt27 = HTKKFile.ColumnLettersToIndex("AQ");
                double value_cot22 = Convert.ToDouble(sView.Cells[row - 1, indexCt22 - 1].Value);
                double value_cot24 = Convert.ToDouble(sView.Cells[row - 1, indexCt24 - 1].Value);

                //Cot26 = cot24 - cot22 neu duong
                long value_cot26 = 0;
                if (value_cot24 - value_cot22 > 0)
                {
                    // Convert.ToInt64 rounds to the nearest integer rather than truncating, so a
                    // fractional difference such as 0.6 gives 1.
                    value_cot26 = Convert.ToInt64(value_cot24 - value_cot22);
                }
                sView.Cells[row - 1, indexCt26 - 1].Value = value_cot26;

                //Cot27 chi mo khi cot26 trong khoang (0, 50000]
                bool isTrongKhoang = value_cot26 > 0 && value_cot26 <= 50000;
                // Inside the range, AQ's current boolean is passed back unchanged. Outside it,
                // false is passed, so leaving the range clears the box.
                bool flagLockUnLock = !isTrongKhoang;
                bool value_cot27 = isTrongKhoang && Convert.ToBoolean(sView.Cells[row - 1, indexCt27 - 1].Value);
                GeneralFunctions.LockUnLockCol2(sView, row, indexCt27, flagLockUnLock, flagLockUnLock, value_cot27);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
