/*
 * Drives a four-sheet tax workbook in a FarPoint spread: sheet 0 is the main declaration (TK), and
 * sheets 1 to 3 are the PL05-1, PL05-2 and PL05-3 appendices, each with bind, cell-change, refresh
 * and validation handlers. PL05-3 lists dependants by taxpayer code in column E, and each row gets
 * a month count and an allowance. These figures flow into the matching PL05-1 rows, then into
 * PL05-1 derived columns and lock states, and finally into indicator 17 on TK. Many results are
 * copied from hidden formula columns into visible cells. Sheet rows passed between methods are
 * one-based, so every cell access subtracts one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using System.Threading;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance keeps the last recorded PL05-3 code and the stored period and declaration
    /// between calls, so the handlers for all four sheets are expected to run on the same instance.
    /// </summary>
    public class Pl05SheetBinder
    {
        /// <summary>
        /// Document type text. batBuocNhapHoChieuCccd compares it case-insensitively, while
        /// Validate_1 compares it exactly and, from 2024 on, marks a PL05-1 row with this type pink
        /// using message 0662.
        /// </summary>
        const string CMND = "CMND";
        /// <summary>
        /// Document type code used by Validate_2 in place of the type text; from 2024 on, a PL05-2
        /// row whose ct09a_ma equals it is marked pink with message 0662.
        /// </summary>
        const string MA_CMND = "01";

        /// <summary>
        /// Tax code last seen in PL05-3 column E. It is set by CellClick_3 and at the end of
        /// CellChange_3. It lets a code change also recount the PL05-1 row of the code being
        /// replaced.
        /// </summary>
        string _valueMstOld_PL01_3 = "";

        #region Khai báo cell mapping toàn cục TK
        /// <summary>
        /// TK cells for the settlement name and code, filled by AutoBindData_0. ArrayCellId yields
        /// the column first and the row second, and both are used as zero-based Cells indexes
        /// without adjustment.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_5");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("AG_5");

        //Cell mapping đến PL05-1
        int[] cellCt17_TK = GeneralFunctions.ArrayCellId("U_49");
        //Cell mapping đến PL05-1_IDTQT
        int[] cellCt17Formualar_TK = GeneralFunctions.ArrayCellId("AV_3");
        #endregion
        #region Khai báo cell mapping toàn cục PL05-1

        /// <summary>
        /// Column numbers from ColumnLettersToIndex are one-based, as the -1 at every Cells and
        /// Columns access shows; for example D maps to 4 and is read as Cells[row - 1, 3].
        /// </summary>
        int colCt07_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("D");
        int colCt08_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("E");
        int colCt09a_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("G");
        int colCt09aMa_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("BE");
        int colCt09_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("H");
        int colCt10_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("I");
        int colCt11_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("K");
        int colCt12_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("M");
        int colCt13_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("O");
        int colCt14_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("Q");
        int colCt15_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("S");
        int colCt16_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("U");
        int colCt17_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("W");
        /// <summary>
        /// SetValueCt17_PL_05_1 copies the value of this column into W, and Validate_1 uses it as
        /// the upper limit for W.
        /// </summary>
        int colCt17Formualar_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("BI"); // Cột ẩn dùng để tính toán trước khi gán giá trị vào cột Ct17.
        int colCt20_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("AC");
        int colCt22_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("AG");
        int colCt23_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("AI");
        int colCt24_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("AK");
        /// <summary>
        /// Hidden value copied into AK by CellChange_1, UpdateToKhaiVaPL05_1, CellChange_3 and
        /// ButtonClick_1; FinishImportExcel also writes it into AK and uses it to derive AM.
        /// </summary>
        int colCt24Formualar_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("BJ");
        int colCt25_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("AM");
        /// <summary>
        /// Hidden value copied into AM by the same handlers, except FinishImportExcel, which
        /// computes AM itself from AG and BJ.
        /// </summary>
        int colCt25Formualar_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("BK");
        /// <summary>
        /// Total dependant allowance of the row, written together with the count in U.
        /// TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3 writes the same column through its own
        /// BF lookup.
        /// </summary>
        int colTongGiaTriNPT_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("BF");
        int colBieuThucLuyTien_PL_05_1 = GeneralFunctions.ColumnLettersToIndex("BH");

        #endregion

        #region Khai báo cell mapping toàn cục PL05-2
        /// <summary>
        /// PL05-2 columns whose validation marks Validate_2 clears and sets; the values themselves
        /// are read there from the model by path.
        /// </summary>
        int colCt07_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("D");
        int colCt08_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("E");
        int colCt09a_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("G");
        int colCt09_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("H");
        int colCt12_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("M");
        int colCt13_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("P");
        int colCt14_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("R");
        int colCt15_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("T");
        int colCt16_PL_05_2 = GeneralFunctions.ColumnLettersToIndex("V");

        #endregion

        #region Khai báo cell mapping toàn cục PL05-3
        /// <summary>
        /// PL05-3 columns. Validate_3 finds each value's model index by matching these numbers
        /// against CellTemplate.ColIndex, so a template that moves a column must move the number
        /// here too.
        /// </summary>
        int colCt7_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("C");
        int colCt08_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("E");
        int colCt9_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("G");
        int colCt10_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("I");
        int colCt11_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("K");
        int colCt12_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("M");
        /// <summary>
        /// Code columns behind the visible PL05-3 columns M and Q: Validate_3 tests whether these
        /// codes are empty but puts its marks on M and Q.
        /// </summary>
        int colCt12Ma_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("AJ");
        int colCt13_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("O");
        int colCt14_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("Q");
        int colCt14Ma_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("AI");
        int colCt15_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("S");
        int colCt16_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("U");
        /// <summary>
        /// AG holds 1 when the dependant's start month lies outside the declaration period, and AH
        /// holds 1 when the end month does; both are 0 otherwise.
        /// </summary>
        int colCt15ThoaMan_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("AG");
        int colCt16ThoaMan_PL_05_3 = GeneralFunctions.ColumnLettersToIndex("AH");

        private string mst_PL05_3 = "";
        #endregion

        /// <summary>
        /// These are set by AutoBindData_0 and read later by Cot16VaTongSoTienNPT_PL_05_1,
        /// UpdateToKhaiVaPL05_1 and the Refresh methods. If those run before binding, the null
        /// access is caught and logged and the totals come out as 0.
        /// </summary>
        HTKKPeriodInfo _PeriodInfo = null;
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        #region "TK (0)"
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _PeriodInfo = PeriodInfo;
                _ToKhaiInfo = ToKhaiInfo;
                // The period and declaration are stored first, so later handlers have them even
                // when writing the cells fails. The name and code are written only when a
                // settlement code exists; otherwise the cells keep their current values.
                if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Khi thay đổi ô Y_7 trên TK thì khoá/mở khoá lại các cột 13, 23 và tính lại chỉ tiêu 26, 27 trên PL05-1
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Y_7 comes back zero-based while iRow is one-based, hence the +1. Only the row is
                // compared, so a change in any column of that TK row reapplies the PL05-1 locks
                // and recomputes AO and the AQ state for every PL05-1 row.
                int[] Y_7 = GeneralFunctions.ArrayCellId("Y_7");
                if (iRow == Y_7[1] + 1)
                {
                    // Uses the declaration stored by AutoBindData_0 rather than the ToKhaiInfo
                    // argument.
                    HTKKCMCTableInfo table = _ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // LockUnLockCt13_23_05_1 reads Y_7 itself, so every row gets the same O/AI
                        // state; the per-row calls only apply it.
                        LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                        TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region "PL05-1 (1)"

        //Phương thức trả về chỉ số dòng trong bảng tương ứng với dòng bên SVIEW
        public int GetTableRowIndex(int startRow, int iRow)
        {
            // Turns a one-based sheet row into a zero-based table index. For example, with data
            // starting at row 10, sheet row 12 gives 2 and row 9 gives -1. Callers here use the
            // result directly as a RowsValues index.
            return (iRow - startRow) >= 0 ? (iRow - startRow) : -1;
        }

        /// <summary>
        /// Prepares PL05-1 after loading. It writes the period length in months to AX_5, reapplies
        /// the row locks and the AO/AQ computation for every existing row, and then shows or hides
        /// column T according to the tax year.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                int[] cellSoThang = GeneralFunctions.ArrayCellId("AX_5");
                // For example, a period of 01/2025 to 12/2025 gives 12, and a missing start or end
                // month gives 0.
                int soThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                sView.Cells[cellSoThang[1], cellSoThang[0]].Value = soThang;

                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                    LockUnlockCol24Col25_PL05_1(sView, rowStart + i);
                    TinhChiTieu26_27_PL05_1(sView, rowStart + i);
                }

                List<int> colHideNam = new List<int>();
                colHideNam.Add(GeneralFunctions.ColumnLettersToIndex("T"));
                // For years before 2025, column T is locked in every table row and collapsed to
                // width 0; later years unlock it and give it width 120. Nam must parse as an
                // integer; otherwise the bind stops here, and only the earlier steps take effect.
                if (Convert.ToInt32(PeriodInfo.Nam) < 2025) GeneralFunctions.LockUnLockColsInTable(sView, table, colHideNam, true, true, false);
                else GeneralFunctions.LockUnLockColsInTable(sView, table, colHideNam, false, false, false);
                int colHide = GeneralFunctions.ColumnLettersToIndex("T");

                if (Convert.ToInt32(PeriodInfo.Nam) < 2025)
                {
                    // Columns is zero-based, hence colHide - 1.
                    sView.Columns[colHide - 1].Width = 0;
                }
                else
                {
                    sView.Columns[colHide - 1].Width = 120;
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles one edited PL05-1 cell. It first copies the sheet row into the model and
                // then recomputes only what depends on the edited column, copying the finished
                // values out of hidden formula columns.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                int row = (int)iRow;
                GeneralFunctions.UpdateFromSViewToSInfo(sView, row, -1, table.RowsInfo, table);

                int colCt19 = GeneralFunctions.ColumnLettersToIndex("AA");
                // Tax code of the edited row, read from the text in column E even when another
                // column was edited.
                string mst = sView.Cells[row - 1, colCt08_PL_05_1 - 1].Text.Trim();

                // Editing the name column D refreshes TK indicator 17 from the AV_3 total.
                if (iCol == colCt07_PL_05_1)
                {
                    SetValueCt17_TK(winFpSpread);
                }

                // A new or changed code recounts the row's dependants from PL05-3 and refreshes W
                // from BI, which also re-decides whether AQ is editable.
                if (iCol == colCt08_PL_05_1)
                {
                    int soNguoiPhuThuoc = 0;
                    double soTienNPT = Cot16VaTongSoTienNPT_PL_05_1(mst, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);
                    // Whatever the lookup returns for an empty code is discarded, and the row gets
                    // 0 for both values, so clearing a code also clears its dependant count and
                    // total.
                    sView.Cells[row - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : soNguoiPhuThuoc;
                    sView.Cells[row - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : soTienNPT;
                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, row);
                }

                // Columns whose edit changes AK: E, I, K, M, Q, S, W, AA and AC. The AK copy runs
                // before the AM copy, so a single edit refreshes both.
                bool isCt24Input = iCol == colCt08_PL_05_1 || iCol == colCt10_PL_05_1 || iCol == colCt11_PL_05_1
                    || iCol == colCt12_PL_05_1 || iCol == colCt14_PL_05_1 || iCol == colCt15_PL_05_1
                    || iCol == colCt17_PL_05_1 || iCol == colCt19 || iCol == colCt20_PL_05_1;

                if (isCt24Input)
                {
                    sView.Cells[row - 1, colCt24_PL_05_1 - 1].Value = sView.Cells[row - 1, colCt24Formualar_PL_05_1 - 1].Value;
                }

                // Edits to AG or to AK itself refresh only AM and the row state. AK is not
                // overwritten when it is the edited cell, so a typed AK value stays until one of
                // the inputs above changes.
                if (isCt24Input || iCol == colCt22_PL_05_1 || iCol == colCt24_PL_05_1)
                {
                    sView.Cells[row - 1, colCt25_PL_05_1 - 1].Value = sView.Cells[row - 1, colCt25Formualar_PL_05_1 - 1].Value;
                    // Relocking follows the copies because LockUnlockCol24Col25_PL05_1 and
                    // TinhChiTieu26_27_PL05_1 read the row's current cell values.
                    LockUnLockCt13_23_05_1(winFpSpread, table, row);
                    LockUnlockCol24Col25_PL05_1(sView, row);
                    TinhChiTieu26_27_PL05_1(sView, row);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lock, Unlock cột thông tin 13, cột Thông tin 23
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="table"></param>
        /// <param name="row"></param>
        public void LockUnLockCt13_23_05_1(FpSpread winFpSpread, HTKKCMCTableInfo table, int row)
        {
            try
            {
                SheetView sViewPl05 = winFpSpread.Sheets[1];
                SheetView sView = winFpSpread.Sheets[0];

                //C2.5: TK >> 2025
                int[] Y_7 = GeneralFunctions.ArrayCellId("Y_7");

                int colCt13_PL05_1 = GeneralFunctions.ColumnLettersToIndex("O");
                int colCt23_PL05_1 = GeneralFunctions.ColumnLettersToIndex("AI");

                int colCt26_PL05_1 = GeneralFunctions.ColumnLettersToIndex("AO");
                int colCt27_PL05_1 = GeneralFunctions.ColumnLettersToIndex("AQ");

                int colCt26Vo_PL05_1 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct26");

                // Y_7 on TK acts as a switch: checked unlocks O and AI on PL05-1, and unchecked
                // locks them. A null Y_7 converts to false and so locks them.
                bool isLock = true;
                if (Convert.ToBoolean(sView.Cells[Y_7[1], Y_7[0]].Value)) isLock = false;
                else isLock = true;

                int rowStart = table.Location.DataLocationTemplateRowStart;

                // A negative row applies the state to every data row; a row at or after the data
                // start applies it to that row only. A row between 0 and the data start gives
                // table index -1, the RowsValues lookup throws, and nothing is locked.
                if (row < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        GeneralFunctions.LockUnLockCol2(sViewPl05, rowStart + i, colCt13_PL05_1, isLock, isLock, 0);
                        GeneralFunctions.LockUnLockCol2(sViewPl05, rowStart + i, colCt23_PL05_1, isLock, isLock, 0);
                    }
                }
                else     //trường hợp row >= 0
                {
                    int trow = GetTableRowIndex(rowStart, row);

                    HTKKCMCRowValue rowValue = table.RowsValues[trow];

                    GeneralFunctions.LockUnLockCol2(sViewPl05, row, colCt13_PL05_1, isLock, isLock, 0);
                    GeneralFunctions.LockUnLockCol2(sViewPl05, row, colCt23_PL05_1, isLock, isLock, 0);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recomputes derived values after an Excel import into whichever sheet is active.
                // Automatic calculation on the active sheet is switched off for the batch and
                // switched back on at the end of the try block.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int iSheetIndex_Old = winFpSpread.ActiveSheetIndex;

                // The active sheet index selects both the sheet info and the table whose rows are
                // walked later. Only indexes 1 and 3 lead to recalculation, besides the final TK
                // update.
                HTKKCMCSheetInfo sheetInfo_Old = ToKhaiInfo.SheetInfos[iSheetIndex_Old];
                HTKKCMCTableInfo table_Old = sheetInfo_Old.Tables[0];
                int rowStart_Old = table_Old.Location.DataLocationTemplateRowStart;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.ActiveSheet;
                // The PL05-3 month counts and period flags are recomputed only when the import
                // landed on PL05-1 or PL05-3 and PL05-3 has at least one row. With no rows,
                // nothing is recomputed.
                if ((iSheetIndex_Old == 1 || iSheetIndex_Old == 3)
                    && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    // Each PL05-3 row gets its month count, allowance and out-of-period flags
                    // before PL05-1 is recounted, because the recount reads the month counts from
                    // the PL05-3 model.
                    int pl03_rowStart = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                        TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, pl03_rowStart + i);
                }

                if ((iSheetIndex_Old == 1 || iSheetIndex_Old == 3) && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    // Passing true writes the counts and totals into PL05-1 columns U and BF as
                    // well as into the model.
                    TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1],
                        ToKhaiInfo.SheetInfos[1].Tables[0],
                        ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }

                #region PL05-1
                if (iSheetIndex_Old == 1)
                {
                    HTKKCMCRowInfo rows = table_Old.RowsInfo;

                    int i = 0;
                    foreach (HTKKCMCRowValue rowValue in table_Old.RowsValues)
                    {
                        try
                        {
                            // Reads from the active sheet, which in this branch is PL05-1.
                            // rowStart_Old + i is a one-based row, so the - 1 gives the Cells
                            // index.
                            bool ct10 = Convert.ToBoolean(sView.Cells[rowStart_Old + i - 1, colCt10_PL_05_1 - 1].Value);
                            bool ct11 = Convert.ToBoolean(sView.Cells[rowStart_Old + i - 1, colCt11_PL_05_1 - 1].Value);
                            double ct22 = Convert.ToDouble(sView.Cells[rowStart_Old + i - 1, colCt22_PL_05_1 - 1].Value);
                            double ct24 = Convert.ToDouble(sView.Cells[rowStart_Old + i - 1, colCt24Formualar_PL_05_1 - 1].Value);
                            double ct25 = 0;
                            if (ct10 || ct11)
                            {
                                if (ct24 - ct22 < 0)
                                    ct25 = Math.Round((ct24 - ct22) * (-1), 0);
                            }
                            // BJ is written into AK unchanged.
                            sView.Cells[rowStart_Old + i - 1, colCt24_PL_05_1 - 1].Value = ct24;
                            sView.Cells[rowStart_Old + i - 1, colCt25_PL_05_1 - 1].Value = ct25;

                            LockUnLockCt13_23_05_1(winFpSpread, table_Old, rowStart_Old + i);
                            LockUnlockCol24Col25_PL05_1(sView, rowStart_Old + i);

                            TinhChiTieu26_27_PL05_1(sView, rowStart_Old + i);
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged with its BK formula text, and the loop moves
                            // on to the next row.
                            string logData = "rowStart" + rowStart_Old +
                                "colCt25Formualar_PL_05_1" + colCt25Formualar_PL_05_1 + "_r_" + i + "Formula" +
                                sView.Cells[rowStart_Old + i - 1, colCt25Formualar_PL_05_1 - 1].Formula;
                            GeneralFunctions.Log(logData, ex);
                            GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
                        }
                        // i advances outside the inner try, so the sheet row stays aligned with
                        // the model row even after a failure.
                        i++;
                    }
                }
                #endregion

                SetValueCt17_TK(winFpSpread); //tính lại giá trị chỉ tiêu 17 trên TK từ pl05-1
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thiết lập giá trị tổng số tiền NPT cho chỉ tiêu 17 trên TK 05-QTT
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void SetValueCt17_TK(FpSpread winFpSpread)
        {
            try
            {
                // AV_3 on PL05-1 holds the computed total; TK U_49 is only as current as the last
                // call to this method.
                winFpSpread.Sheets[0].Cells[cellCt17_TK[1], cellCt17_TK[0]].Value =
                    winFpSpread.Sheets[1].Cells[cellCt17Formualar_TK[1], cellCt17Formualar_TK[0]].Value;   //lấy giá trị tại ô công thức
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thiết lập giá trị tổng số tiền NPT cho chỉ tiêu 17 trên PL 05-1
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void SetValueCt17_PL_05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int row)
        {
            try
            {
                // Zero or a negative row refreshes every data row. Any positive row is treated as
                // a one-based sheet row, even one before the data start.
                if (row <= 0)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];

                    int rowStart = table.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // W takes the hidden BI value, and after each copy the row's AQ lock is
                        // re-decided from AO.
                        winFpSpread.Sheets[1].Cells[rowStart + i - 1, colCt17_PL_05_1 - 1].Value =
                            winFpSpread.Sheets[1].Cells[rowStart + i - 1, colCt17Formualar_PL_05_1 - 1].Value;

                        LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                    }
                }
                else
                {
                    winFpSpread.Sheets[1].Cells[row - 1, colCt17_PL_05_1 - 1].Value =
                        winFpSpread.Sheets[1].Cells[row - 1, colCt17Formualar_PL_05_1 - 1].Value;

                    LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], row);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recounts dependants for every PL05-1 row from PL05-3 and writes the count and total into
        /// the model. When isShowOnSview is true it also writes them onto the sheet in U and BF.
        /// Rows with an empty tax code are skipped and keep their previous values, unlike
        /// CellChange_1, which zeroes them.
        /// </summary>
        public void TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(SheetView sView_PL_05_1, HTKKCMCTableInfo table_PL05_1,
            HTKKCMCTableInfo table_PL05_3, bool isShowOnSview)
        {
            try
            {
                HTKKCMCRowInfo rows = table_PL05_1.RowsInfo;

                HTKKCMCRowInfo rows_pl05_3 = table_PL05_3.RowsInfo;
                // Indexes are looked up by path in the PL05-1 row layout: ct08 holds the tax code,
                // ct16 receives the count and path_26 receives the total, both stored as strings.
                int col_ct08_PL05_3 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int col_ct16_PL05_3 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                int col_ct26_PL05_3 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "path_26");
                int rowStart_Internal = table_PL05_1.Location.DataLocationTemplateRowStart;

                // BF is addressed here by its letter; it is the same column as
                // colTongGiaTriNPT_PL_05_1.
                int colunmSviewCt16 = GeneralFunctions.ColumnLettersToIndex("BF");

                // row counts model rows, so row_pl05_1 tracks the matching one-based sheet row.
                int row = 0;
                foreach (HTKKCMCRowValue rowValue in table_PL05_1.RowsValues)
                {
                    string mst_PL05_1 = rowValue.RowValue[col_ct08_PL05_3];
                    int row_pl05_1 = rowStart_Internal + row;
                    if (!string.IsNullOrEmpty(mst_PL05_1))
                    {
                        int soNguoiPhuThuoc = 0;
                        double soTienNPT = Cot16VaTongSoTienNPT_PL_05_1(mst_PL05_1, table_PL05_3, ref soNguoiPhuThuoc);
                        rowValue.RowValue[col_ct16_PL05_3] = soNguoiPhuThuoc.ToString();
                        rowValue.RowValue[col_ct26_PL05_3] = soTienNPT.ToString();
                        if (isShowOnSview)
                        {
                            sView_PL_05_1.Cells[row_pl05_1 - 1, colCt16_PL_05_1 - 1].Value = soNguoiPhuThuoc;
                            sView_PL_05_1.Cells[row_pl05_1 - 1, colunmSviewCt16 - 1].Value = soTienNPT;
                        }
                    }
                    row++;
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tính tổng số tiền NPT với đơn vị đồng trên PL05-1
        /// </summary>
        /// <param name="mst_PL05_1">Mã số thuế PL 05-1</param>
        /// <param name="table_PL05_3"></param>
        /// <param name="soNguoiPhuThuoc">Số lượng người phụ thuộc</param>
        /// <returns></returns>
        public double Cot16VaTongSoTienNPT_PL_05_1(string mst_PL05_1, HTKKCMCTableInfo table_PL05_3, ref int soNguoiPhuThuoc)
        {
            try
            {
                // PL05-3 model columns are looked up by path: ct08 is the code that links a
                // dependant to a taxpayer, and path_16 is the month count written by
                // TinhCot15VaCot16VaSoTienNPTTuPL_05_3.
                int col_ct08_PL05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int col_soThangPhuThuoc = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");

                double soTienNPT = 0;

                // Codes are matched as exact strings, without trimming or case folding, against
                // the model rather than the sheet.
                var Qry = from t in table_PL05_3.RowsValues
                          where t.RowValue[col_ct08_PL05_3] == mst_PL05_1
                          select t;

                foreach (var QryItem in Qry)
                {
                    // An empty month count adds nothing. A non-numeric one throws, and the method
                    // returns 0.
                    int soThangPhuThuoc = (!string.IsNullOrEmpty(QryItem.RowValue[col_soThangPhuThuoc])
                        ? Convert.ToInt32(QryItem.RowValue[col_soThangPhuThuoc])
                        : 0);

                    // The monthly rate is 4,400,000 for years before 2026 and 6,200,000 from 2026
                    // on. For example, two matching rows with 12 and 6 months in 2025 give 18 ×
                    // 4,400,000 = 79,200,000 and a count of 2.
                    soTienNPT += soThangPhuThuoc * (Convert.ToInt32(_PeriodInfo.Nam) < 2026 ? 4400000 : 6200000);
                }

                // The count includes every matching row, even rows with 0 months, and is set only
                // on success; after an exception, soNguoiPhuThuoc keeps the caller's value. The
                // query is enumerated a second time here.
                soNguoiPhuThuoc = Qry.Count();
                return soTienNPT;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                // Counts months inclusively from MM/yyyy strings as (end year - start year) × 12 +
                // end month - start month + 1. For example, 11/2024 to 02/2025 gives 12 + 2 - 11 +
                // 1 = 4, and a start after the end gives 0 or less, such as -2 for 06/2025 to
                // 03/2025.
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang)) return 0;
                return (((ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy")).Year - (ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy")).Year) * 12)
                             + (ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy")).Month
                             - (ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy")).Month
                             + 1;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        public void TinhCot15VaCot16VaSoTienNPTTuPL_05_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int row)
        {
            try
            {
                // Recomputes one PL05-3 row, given as a one-based sheet row. It works out the
                // months between the row's from and to months, the allowance for those months, and
                // a flag for each end showing whether it lies inside the declaration period. The
                // results go both to the sheet and to the row's model values.
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                var rowStart = table.Location.DataLocationTemplateRowStart;

                int iRow = GetTableRowIndex(rowStart, row);
                HTKKCMCRowValue rowValue = table.RowsValues[iRow];

                int col_ct7 = GeneralFunctions.ColumnLettersToIndex("B");
                int col_TuThang = GeneralFunctions.ColumnLettersToIndex("S");
                int col_DenThang = GeneralFunctions.ColumnLettersToIndex("U");
                int col_soThang = GeneralFunctions.ColumnLettersToIndex("AK");
                int col_ct15 = GeneralFunctions.ColumnLettersToIndex("AG");
                int col_ct16 = GeneralFunctions.ColumnLettersToIndex("AH");
                int col_soTien = GeneralFunctions.ColumnLettersToIndex("AL");

                // Month strings become the first day of their month, so the comparisons below work
                // at month granularity.
                DateTime tuThang_TK = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                DateTime denThang_TK = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");

                // The from and to months are read from the sheet text of S and U, not from the
                // model.
                string tuThang = sView.Cells[row - 1, col_TuThang - 1].Text.Trim();
                string denThang = sView.Cells[row - 1, col_DenThang - 1].Text.Trim();

                DateTime tuThang_ = ConvertHelpers.ConvertToDateTime2("01/" + tuThang, "dd/MM/yyyy");
                DateTime denThang_ = ConvertHelpers.ConvertToDateTime2("01/" + denThang, "dd/MM/yyyy");

                // If either month is empty, nothing is written, and the row keeps its previous
                // count, allowance and flags.
                if (!string.IsNullOrEmpty(tuThang) && !string.IsNullOrEmpty(denThang))
                {
                    int soThang = TinhSoThang(tuThang, denThang);
                    sView.Cells[row - 1, col_soThang - 1].Value = soThang;
                    // For example, with a period of 01/2025 to 12/2025 and a dependant from
                    // 03/2025 to 06/2025, the row gets 4 months, 17,600,000, and 0 for both flags.
                    // Validate_3 flags the month cells when these flags are greater than
                    // 0.
                    sView.Cells[row - 1, col_soTien - 1].Value = soThang * (Convert.ToInt32(PeriodInfo.Nam) < 2026 ? 4400000 : 6200000);

                    // The start flag is 0 when the from-month falls between the period's first and
                    // last months, bounds included, and 1 otherwise; for example, a period of
                    // 01/2025 to 12/2025 with a from-month of 12/2024 gives 1.
                    int iCol15 = (DateTime.Compare(tuThang_, tuThang_TK) >= 0 &&
                                DateTime.Compare(denThang_TK, tuThang_) >= 0) ? 0 : 1;

                    sView.Cells[row - 1, col_ct15 - 1].Value = iCol15;

                    // The end flag applies the same test to the to-month; for example, a to-month
                    // of 01/2026 in that period gives 1.
                    int iCol16 = (DateTime.Compare(denThang_, tuThang_TK) >= 0 &&
                               DateTime.Compare(denThang_TK, denThang_) >= 0) ? 0 : 1;

                    sView.Cells[row - 1, col_ct16 - 1].Value = iCol16;

                    // In the model, path_15 takes the start flag, path_14 the end flag and path_16
                    // the month count. Cot16VaTongSoTienNPT_PL_05_1 later multiplies that count by
                    // the monthly rate.
                    int col_ItemCt15 = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_15");
                    int col_ItemCt16 = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_14");
                    int col_ItemSoTien = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");

                    rowValue.RowValue[col_ItemCt15] = iCol15.ToString();
                    rowValue.RowValue[col_ItemCt16] = iCol16.ToString();
                    rowValue.RowValue[col_ItemSoTien] = soThang.ToString();
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thiết lập khoá hoặc mở khoá chỉ tiêu cột 27
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        public void LockUnLockCot27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int col26 = GeneralFunctions.ColumnLettersToIndex("AO");
                int col27 = GeneralFunctions.ColumnLettersToIndex("AQ");

                // AQ is editable only when AO is strictly between 0 and 50,000; a value of 0, a
                // negative value or 50,000 and above locks it. A null AO converts to 0, which
                // locks it.
                double chictieu26 = Convert.ToDouble(sView.Cells[row - 1, col26 - 1].Value);
                if (chictieu26 < 50000 && chictieu26 > 0)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, col27, false, false, false);
                }
                else GeneralFunctions.LockUnLockCol2(sView, row, col27, true, true, false);
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thiết lập khoá hoặc mở khoá chỉ tiêu cột 24, cột 25
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        public void LockUnlockCol24Col25_PL05_1(SheetView sView, int row)
        {
            try
            {
                int col13 = GeneralFunctions.ColumnLettersToIndex("I");
                int col23 = GeneralFunctions.ColumnLettersToIndex("K");
                int col24 = GeneralFunctions.ColumnLettersToIndex("AK");
                int col25 = GeneralFunctions.ColumnLettersToIndex("AM");

                bool ct13 = Convert.ToBoolean(sView.Cells[row - 1, col13 - 1].Value);
                bool ct23 = Convert.ToBoolean(sView.Cells[row - 1, col23 - 1].Value);

                if (ct13 && !ct23)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, col24, true, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, col25, true, false, 0);
                }
                else if (!ct13 && ct23 || ct13 && ct23)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, col24, false, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, col25, false, false, 0);
                }
                else if (!ct13 && !ct23)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, col24, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, col25, true, true, 0);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, col24, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, col25, true, true, 0);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tính lại PL05-3, số người phụ thuộc, tổng tiền NPT, chỉ tiêu 24, 25 trên PL05-1 và chỉ tiêu 17 trên TK
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void UpdateToKhaiVaPL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Every PL05-3 row is recomputed first against the stored period, so the month
                // counts read by the PL05-1 lookup are current.
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_3.RowsValues.Count; i++)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, rowStart_3 + i);

                HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                int soThang = TinhSoThang(_PeriodInfo.TuThang, _PeriodInfo.DenThang);
                int rowStart_1 = table_PL05_1.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                {
                    int row = rowStart_1 + i;
                    int soNguoiPhuThuoc = 0;
                    // The code is read from sheet column E rather than the model, so it reflects
                    // what is on screen.
                    string mst = sView_PL_05_1.Cells[row - 1, colCt08_PL_05_1 - 1].Text.Trim();
                    double soTienNPT = Cot16VaTongSoTienNPT_PL_05_1(mst, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoiPhuThuoc);

                    // Empty tax codes write 0 here, for the same reason as in CellChange_1.
                    sView_PL_05_1.Cells[row - 1, colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : soNguoiPhuThuoc;
                    sView_PL_05_1.Cells[row - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(mst) ? 0 : soTienNPT;
                    // For each row the order is: counts, then W with its AQ lock, then AK and AM
                    // from BJ and BK, then the AK/AM locks and AO/AQ.
                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, row);

                    sView_PL_05_1.Cells[row - 1, colCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[row - 1, colCt24Formualar_PL_05_1 - 1].Value;
                    sView_PL_05_1.Cells[row - 1, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[row - 1, colCt25Formualar_PL_05_1 - 1].Value;

                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], row);
                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], row);
                }
                // TK indicator 17 is refreshed once, after all rows.
                SetValueCt17_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Clearing PL05-1 triggers the same full recalculation as Refresh_1.
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }

        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // First writes the counts and totals into the PL05-1 model and sheet, then runs the
            // full sheet recalculation. It returns true whatever happens, because both callees log
            // their own errors.
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1],
              ToKhaiInfo.SheetInfos[1].Tables[0],
              ToKhaiInfo.SheetInfos[3].Tables[0], true);

            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
            return true;
        }

        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            // actionType is not used; every refresh recalculates PL05-1 completely.
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }

        #endregion

        #region "PL05-2 (2)"
        public void AutoBindData_2(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Shows column S of PL05-2 from 2025 on, and hides and locks it for earlier years,
                // as AutoBindData_1 does for column T of PL05-1. This call to
                // LockUnLockColsInTable passes two flags instead of three.
                List<int> colHideNam = new List<int>();
                colHideNam.Add(GeneralFunctions.ColumnLettersToIndex("S"));

                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[2].Tables[0];
                if (Convert.ToInt32(PeriodInfo.Nam) < 2025) GeneralFunctions.LockUnLockColsInTable(sView, table, colHideNam, true, true);
                else GeneralFunctions.LockUnLockColsInTable(sView, table, colHideNam, false, false);
                int colHide = GeneralFunctions.ColumnLettersToIndex("S");

                if (Convert.ToInt32(PeriodInfo.Nam) < 2025)
                {
                    sView.Columns[colHide - 1].Width = 0;
                }
                else
                {
                    sView.Columns[colHide - 1].Width = 120;
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int col_ct15_PL05_2 = GeneralFunctions.ColumnLettersToIndex("M");
                int col_ct16_PL05_2 = GeneralFunctions.ColumnLettersToIndex("V");
                int col_ct26_PL05_2 = GeneralFunctions.ColumnLettersToIndex("AR");
                SheetView sView = winFpSpread.Sheets[2];

                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[2].Tables[0];
                // The edited PL05-2 row is synced into the model before anything else.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, System.Convert.ToInt32(iRow), -1, table.RowsInfo, table);

                // Only an edit of column M copies AR into V; V keeps its value when other columns
                // change.
                if (iCol == col_ct15_PL05_2)
                {
                    winFpSpread.Sheets[2].Cells[(int)iRow - 1, col_ct16_PL05_2 - 1].Value = winFpSpread.Sheets[2].Cells[(int)iRow - 1, col_ct26_PL05_2 - 1].Value;
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// No other sheet's values are derived from PL05-2 here, so clearing it needs no follow-up
        /// work.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {

        }

        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            return true;
        }

        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {

        }
        #endregion

        #region "PL05-3 (3)"
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_3 = table.Location.DataLocationTemplateRowStart;

                HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart_1 = table1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table1.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, table1, rowStart_1 + i);
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStart_1 + i);
                }

            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles an edited PL05-3 cell. After the row is synced into the model, a month
                // edit recomputes that row's months and flags. A code or month edit then recounts
                // the PL05-1 rows of the current code and of the recorded old code, and TK
                // indicator 17 is refreshed. Finally, the recorded code is updated when column E
                // was edited.
                int col_8 = GeneralFunctions.ColumnLettersToIndex("E");
                int col_TuThang = GeneralFunctions.ColumnLettersToIndex("S");
                int col_DenThang = GeneralFunctions.ColumnLettersToIndex("U");

                SheetView sView = winFpSpread.Sheets[3];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_3 = table.Location.DataLocationTemplateRowStart;

                // The code is read before any recomputation, and in the second pass below it is
                // reassigned to the old code.
                string mst_3 = sView.Cells[(int)iRow - 1, col_8 - 1].Text.Trim();

                #region Tinh lại số thang và kiểm tra giãn cách thời gian không vi phạm
                int soThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                // The model must be synced first, because the PL05-1 recount below reads the
                // PL05-3 model and so must see this edit.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, System.Convert.ToInt32(iRow), -1, table.RowsInfo, table);

                // A month edit recomputes this row against the stored period, not the PeriodInfo
                // argument.
                if (iCol == col_TuThang || iCol == col_DenThang)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, _PeriodInfo, System.Convert.ToInt32(iRow));
                #endregion
                 
                if (iCol == colCt08_PL_05_3
                    || iCol == col_TuThang || iCol == col_DenThang)
                {
                    // Nothing is recounted when both the new code and the recorded old code are
                    // empty.
                    if (!string.IsNullOrEmpty(mst_3) || !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                    {
                        HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                        int rowStart = table1.Location.DataLocationTemplateRowStart;

                        // Pass 0 recounts the PL05-1 rows that carry the new code, and pass 1
                        // those that carry the recorded old code, so moving a dependant from one
                        // taxpayer to another updates both. When the two codes are equal, the same
                        // rows are recounted twice.
                        for (int index = 0; index < 2; index++)
                        {
                            // The rows returned here are used below as one-based PL05-1 sheet
                            // rows.
                            List<int> data = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], colCt08_PL_05_1, mst_3);

                            // In pass 1 the lookup is repeated with the old code. If the old code
                            // is empty, the list for the new code remains, but the condition below
                            // skips it.
                            if (index == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                            {
                                mst_3 = _valueMstOld_PL01_3;
                                data = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], colCt08_PL_05_1, mst_3);
                            }
                            // Pass 0 needs a non-empty new code, and pass 1 a non-empty old code.
                            if ((index == 0 && !string.IsNullOrEmpty(mst_3)) || index == 1 && !string.IsNullOrEmpty(_valueMstOld_PL01_3))
                            {
                                foreach (int data_r in data)
                                {
                                    int iRow05_1 = GetTableRowIndex(rowStart, data_r);
                                    int sNguoiNPT = 0;
                                    // For a month edit, the recorded old code is whatever
                                    // CellClick_3 or the last code edit stored, which may come
                                    // from a different PL05-3 row.
                                    double iSoTienNPT = Cot16VaTongSoTienNPT_PL_05_1(mst_3, ToKhaiInfo.SheetInfos[3].Tables[0], ref sNguoiNPT);


                                    // Unlike the other recount paths, a zero total also writes 0
                                    // for the count, so a taxpayer whose dependants all have 0
                                    // months shows no dependants; for example, one matching row
                                    // with empty months gives total 0 and count 0, not 1.
                                    sView_PL_05_1.Cells[data_r - 1, colCt16_PL_05_1 - 1].Value = (iSoTienNPT == 0 ? 0 : sNguoiNPT);
                                    sView_PL_05_1.Cells[data_r - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = (iSoTienNPT == 0 ? 0 : iSoTienNPT);
                                    // W, AK and AM are then refreshed, and all the PL05-1 locks
                                    // and AO/AQ are recomputed for the row, in the same order as
                                    // in UpdateToKhaiVaPL05_1.
                                    SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, data_r);

                                    double bieuThucLuyTien = Convert.ToDouble(sView_PL_05_1.Cells[data_r - 1, colBieuThucLuyTien_PL_05_1 - 1].Value);
                                    sView_PL_05_1.Cells[data_r - 1, colCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[data_r - 1, colCt24Formualar_PL_05_1 - 1].Value;
                                    sView_PL_05_1.Cells[data_r - 1, colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[data_r - 1, colCt25Formualar_PL_05_1 - 1].Value;

                                    LockUnLockCt13_23_05_1(winFpSpread, ToKhaiInfo.SheetInfos[1].Tables[0], data_r);
                                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], data_r);

                                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], data_r);
                                }
                            }
                        }
                        // Indicator 17 on TK is refreshed once, after both passes.
                        SetValueCt17_TK(winFpSpread);
                    }
                }

                // The current code then becomes the recorded one, so the next edit of this cell
                // recounts the taxpayer being left.
                if (iCol == colCt08_PL_05_3 && _valueMstOld_PL01_3 != sView.Cells[(int)iRow - 1, colCt08_PL_05_3 - 1].Text.Trim())
                {

                    _valueMstOld_PL01_3 = sView.Cells[(int)iRow - 1, colCt08_PL_05_3 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colMst3 = GeneralFunctions.ColumnLettersToIndex("E");
                // iRow is one-based. Clicks in other columns leave the recorded code unchanged.
                if (iCol == colMst3)
                {
                    _valueMstOld_PL01_3 = winFpSpread.Sheets[3].Cells[(int)iRow - 1, colMst3 - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Clearing PL05-3 recalculates PL05-1 and TK from the remaining dependant rows.
            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }

        /// <summary>
        /// Besides the full recalculation, this reapplies the PL05-1 locks of columns 13 and 23, which
        /// UpdateToKhaiVaPL05_1 does not do.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0],
                ToKhaiInfo.SheetInfos[3].Tables[0], true);

            UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);

            FarPoint.Win.Spread.SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
            HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
            int rowStart = table.Location.DataLocationTemplateRowStart;
            // This per-row pass runs after the full update, so the O/AI, AK/AM and AQ states match
            // the recounted values.
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                LockUnlockCol24Col25_PL05_1(sView_PL_05_1, rowStart + i);
                TinhChiTieu26_27_PL05_1(sView_PL_05_1, rowStart + i);
            }
            return true;
        }

        public void Refresh_3(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            // actionType is not used; every refresh recalculates PL05-1 from PL05-3.
            UpdateToKhaiVaPL05_1(winFpSpread, _ToKhaiInfo);
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Works from the active cell, not from idxRow and idxCol. ActiveRowIndex and
                // ActiveColumnIndex are zero-based, so + 1 turns the row into the one-based form
                // the helpers expect.
                int iCurrentCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iCurrentRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int iSheetIndex_Old = winFpSpread.ActiveSheetIndex;

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                int tbRow = this.GetTableRowIndex(rowStart, iCurrentRow + 1);

                // The active row is copied into the model first, so the model matches the sheet
                // before the row is refreshed.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, iCurrentRow + 1, -1, table.RowsInfo, table);

                // Zero-based row 2, column 3 (sheet row 3, column D) opens the PL05-1 listing
                // template with the program associated with its file type.
                if (iCurrentRow == 2
                    && (iCurrentCol == 3))
                {
                    ShowBangKe("Bang_Ke_05_1_QTT_TT80.xlsx");
                }

                if (iCurrentCol == colCt10_PL_05_1 - 1 || iCurrentCol == colCt11_PL_05_1 - 1)
                {
                    sView.Cells[iCurrentRow, colCt24_PL_05_1 - 1].Value = sView.Cells[iCurrentRow, colCt24Formualar_PL_05_1 - 1].Value;
                    sView.Cells[iCurrentRow, colCt25_PL_05_1 - 1].Value = sView.Cells[iCurrentRow, colCt25Formualar_PL_05_1 - 1].Value;
                    LockUnLockCt13_23_05_1(winFpSpread, table, iCurrentRow + 1);
                    LockUnlockCol24Col25_PL05_1(sView, iCurrentRow + 1);
                    TinhChiTieu26_27_PL05_1(sView, iCurrentRow + 1);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCurrentCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iCurrentRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int iSheetIndex_Old = winFpSpread.ActiveSheetIndex;

                // Zero-based row 2, column 3 on the active sheet opens the PL05-2 listing; the
                // active sheet index is not checked.
                if (iCurrentRow == 2
                    && (iCurrentCol == 3))
                {
                    ShowBangKe("Bang_Ke_05_2_QTT_TT80.xlsx");
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int iCurrentCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iCurrentRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int iSheetIndex_Old = winFpSpread.ActiveSheetIndex;

                // On PL05-3 the button is at zero-based column 2, one column left of where it is
                // on the other sheets.
                if (iCurrentRow == 2
                    && (iCurrentCol == 2))
                {
                    ShowBangKe("Bang_Ke_05_3_QTT_TT80.xlsx");
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm hiển thị bảng kê
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder, overwriting any earlier copy, and
                // the copy is opened, so edits never touch the template itself. GetTempPath ends
                // with a separator, so the name is appended directly.
                string tempPath = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tempPath, true);
                System.Diagnostics.Process.Start(tempPath);
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, such as a missing template or no program for the file type, is
                // logged and shows message 0433.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        #endregion

        #region Kiểm tra dữ liệu
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Runs the three appendix validators, each of which colours its own tab, and then
                // applies levelWarning on top. The result is false only when the TK tab at index 0
                // is pink at the moment it is checked; the appendix results affect tab colours but
                // not the return value.
                HTKKFile.deleteLogErrorBigData();
                bool isValid = true;

                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // This check comes before the levelWarning loop, so a level 2 entry for sheet 0
                // colours the TK tab pink without changing this call's result.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) isValid = false;

                // Level 2 forces pink, while level 1 turns a white tab yellow and leaves a pink or
                // yellow tab as it is. The validators only read levelWarning, so these entries are
                // the ones passed in by the caller.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int level = item.Value;
                    if (level == 2) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }
                return isValid;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                // The caller's level for sheet 1 is the starting point, and within this method the
                // level is only ever raised from it.
                levelWarning.TryGetValue(1, out warningLevel);
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A missing sheet info leaves the tab colour unchanged.
                if (sheetInfo == null) return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                // Message texts are read from column E cells of the sheet itself, so the template
                // must carry them at these rows.
                string msgMstKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgMstTrung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string msgLoaiGiayTo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                string msgCt13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string msgCt14 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));
                string msgCt15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                string msgCt20 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));
                string msgCt23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42"));
                string msgCt17 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52"));
                string msgDoDaiMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59"));

                int rowStart = table.Location.DataLocationTemplateRowStart;
                List<HTKKCMCTableCellInfo> cells = table.RowsInfo.Cells;
                // Model indexes are found by matching each column number against the cell
                // template's ColIndex.
                int idxCt07 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt07_PL_05_1);
                int idxCt08 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_1);
                int idxCt09a = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09a_PL_05_1);
                int idxCt09 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09_PL_05_1);
                int idxCt10 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_1);
                int idxCt11 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_1);
                int idxCt12 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_1);
                int idxCt13 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_1);
                int idxCt14 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_1);
                int idxCt15 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_1);
                int idxCt17 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt17_PL_05_1);
                int idxCt20 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt20_PL_05_1);
                int idxCt22 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt22_PL_05_1);
                int idxCt23 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt23_PL_05_1);
                int idxNguoiNN = cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    int sRow = rowStart + i - 1;
                    // Marks from the previous run are cleared on every row, including rows that
                    // are then skipped.
                    HTKKFile.RemoveValidate(sView, sRow, colCt07_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt08_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt09a_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt09_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt10_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt11_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt12_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt13_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt14_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt15_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt17_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt20_PL_05_1 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt23_PL_05_1 - 1, false);

                    HTKKCMCRowValue rowValue = table.RowsValues[i];
                    string ct07 = rowValue.RowValue[idxCt07];
                    string ct08 = rowValue.RowValue[idxCt08];
                    bool nguoiNN = ConvertHelpers.ToBoolOrDefault(rowValue.RowValue[idxNguoiNN], false);

                    // Only the first row is skipped when both name and code are empty; any later
                    // row with both empty is still checked and marked.
                    if (i == 0 && string.IsNullOrEmpty(ct07) && string.IsNullOrEmpty(ct08)) continue;

                    // The document type and number rules run before the code checks; the number
                    // column here is H.
                    batBuocNhapHoChieuCccd(table, sView, rowStart, i, colCt09_PL_05_1, 1, ref warningLevel);

                    string ct09a = rowValue.RowValue[idxCt09a];
                    string ct09 = rowValue.RowValue[idxCt09];
                    // The check columns hold "1" or "True" in the model when checked; any other
                    // value counts as unchecked.
                    bool ct10 = rowValue.RowValue[idxCt10] == "1" || rowValue.RowValue[idxCt10] == "True";
                    bool ct11 = rowValue.RowValue[idxCt11] == "1" || rowValue.RowValue[idxCt11] == "True";

                    if (Convert.ToInt32(PeriodInfo.Nam) <= 2025)
                    {
                        if (string.IsNullOrEmpty(ct08) && (ct10 || ct11))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_1 - 1, msgBatBuocNhap, i + 1);
                            warningLevel = 2;
                        }
                        if (!string.IsNullOrEmpty(ct08))
                        {
                            if (ct08.Length == 10 || ct08.Length == 12)
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(ct08))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_1 - 1, msgMstKhongHopLe, i + 1);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_1 - 1, msgDoDaiMst, i + 1);
                                warningLevel = 2;
                            }
                        }
                    }
                    else
                    {
                        // From 2026, besides the required rule, a code used on more than one row
                        // is marked as a duplicate. The length must be 10 for a row with the
                        // nguoiVNSongNN_NguoiNN flag set and 12 otherwise, so a 12-character code
                        // on a flagged row is invalid even if it passes CheckMaSoThueCCCD.
                        if (string.IsNullOrEmpty(ct08) && (ct10 || ct11))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_1 - 1, msgBatBuocNhap, i + 1);
                            warningLevel = 2;
                        }
                        if (!string.IsNullOrEmpty(ct08))
                        {
                            List<HTKKCMCRowValue> rowsTrung = GeneralFunctions.GetRowIndexInTableByCompare(table, idxCt08, ct08);
                            if (rowsTrung.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_1 - 1, msgMstTrung, i + 1);
                                warningLevel = 2;
                            }
                        }
                        if (!string.IsNullOrEmpty(ct08) && (!ValidateBase.CheckMaSoThueCCCD(ct08) || (nguoiNN && ct08.Length != 10 || !nguoiNN && ct08.Length != 12)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_1 - 1, msgMstKhongHopLe, i + 1);
                            warningLevel = 2;
                        }
                    }

                    if (string.IsNullOrEmpty(ct07))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt07_PL_05_1 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    // Document type G is needed when there is neither a code nor a type, or when a
                    // number in H is given without a type. Otherwise, from 2024 on, a type exactly
                    // equal to CMND is rejected with message 0662.
                    if (string.IsNullOrEmpty(ct08) && string.IsNullOrEmpty(ct09a) || !string.IsNullOrEmpty(ct09) && string.IsNullOrEmpty(ct09a))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt09a_PL_05_1 - 1, msgLoaiGiayTo, i + 1);
                        warningLevel = 2;
                    }
                    else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2024 && ct09a.Equals(CMND))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt09a_PL_05_1 - 1, HTKKFile.GetMessage("0662"), i + 1);
                        warningLevel = 2;
                    }

                    // Matching rule for number H: it is needed when there is neither a code nor a
                    // number, or when a type is given without a number.
                    if (string.IsNullOrEmpty(ct08) && string.IsNullOrEmpty(ct09) || !string.IsNullOrEmpty(ct09a) && string.IsNullOrEmpty(ct09))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt09_PL_05_1 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    // Empty amounts count as 0. A non-numeric amount throws and ends the
                    // validation of this sheet, and the tab keeps its colour from the previous
                    // run.
                    double ct12 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt12]) ? Convert.ToDouble(rowValue.RowValue[idxCt12]) : 0;
                    double ct13 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt13]) ? Convert.ToDouble(rowValue.RowValue[idxCt13]) : 0;
                    // O, Q and S must each be no more than M; for example, M at 100,000,000 with O
                    // at 120,000,000 marks O.
                    if (ct13 > ct12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt13_PL_05_1 - 1, msgCt13, i + 1);
                        warningLevel = 2;
                    }

                    double ct14 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt14]) ? Convert.ToDouble(rowValue.RowValue[idxCt14]) : 0;
                    if (ct14 > ct12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt14_PL_05_1 - 1, msgCt14, i + 1);
                        warningLevel = 2;
                    }

                    double ct15 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt15]) ? Convert.ToDouble(rowValue.RowValue[idxCt15]) : 0;
                    if (ct15 > ct12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt15_PL_05_1 - 1, msgCt15, i + 1);
                        warningLevel = 2;
                    }

                    double ct20 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt20]) ? Convert.ToDouble(rowValue.RowValue[idxCt20]) : 0;
                    // AC is capped at 12,000,000.
                    if (ct20 > 12000000)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt20_PL_05_1 - 1, msgCt20, i + 1);
                        warningLevel = 2;
                    }

                    double ct22 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt22]) ? Convert.ToDouble(rowValue.RowValue[idxCt22]) : 0;
                    double ct23 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt23]) ? Convert.ToDouble(rowValue.RowValue[idxCt23]) : 0;
                    // AI must not exceed AG.
                    if (ct23 > ct22)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt23_PL_05_1 - 1, msgCt23, i + 1);
                        warningLevel = 2;
                    }

                    double ct17 = !string.IsNullOrEmpty(rowValue.RowValue[idxCt17]) ? Convert.ToDouble(rowValue.RowValue[idxCt17]) : 0;
                    // W is checked against the hidden BI value on the sheet, not against a model
                    // value. A null BI converts to 0, so any positive W is then marked.
                    double ct17ToiDa = Convert.ToDouble(sView.Cells[sRow, colCt17Formualar_PL_05_1 - 1].Value);
                    if (ct17 > ct17ToiDa)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt17_PL_05_1 - 1, msgCt17, i + 1);
                        warningLevel = 2;
                    }
                }

                // The tab is recoloured from the final level, so a run without findings turns it
                // white.
                if (warningLevel == 2) sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (warningLevel == 1) sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                // As in Validate_1, the caller's level for sheet 2 is the starting point.
                levelWarning.TryGetValue(2, out warningLevel);
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                string msgMstKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgMstTrung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                string msgLoaiGiayTo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string msgCt12 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48"));
                string msgCt13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string msgCt14 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string msgCt16 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                string msgDoDaiMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59"));

                int rowStart = table.Location.DataLocationTemplateRowStart;
                List<HTKKCMCTableCellInfo> cells = table.RowsInfo.Cells;
                // Model indexes here are found by path names rather than by column numbers.
                int idxCt07 = cells.FindIndex(x => x.Path == "ct07");
                int idxCt08 = cells.FindIndex(x => x.Path == "ct08");
                int idxCt09 = cells.FindIndex(x => x.Path == "ct09");
                int idxCt09aTen = cells.FindIndex(x => x.Path == "ct09a_ten");
                int idxCt09aMa = cells.FindIndex(x => x.Path == "ct09a_ma");
                int idxCt11 = cells.FindIndex(x => x.Path == "ct11");
                int idxCt12 = cells.FindIndex(x => x.Path == "ct12");
                int idxCt13 = cells.FindIndex(x => x.Path == "ct13");
                int idxCt14 = cells.FindIndex(x => x.Path == "ct14");
                int idxCt15 = cells.FindIndex(x => x.Path == "ct15");
                int idxCt16 = cells.FindIndex(x => x.Path == "ct16");
                int idxNguoiNN = cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    int sRow = rowStart + i - 1;
                    HTKKFile.RemoveValidate(sView, sRow, colCt07_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt08_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt09_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt09a_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt12_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt13_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt14_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt15_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt16_PL_05_2 - 1, false);

                    HTKKCMCRowValue rowValue = table.RowsValues[i];
                    string ct07 = rowValue.RowValue[idxCt07];
                    string ct08 = rowValue.RowValue[idxCt08];
                    string ct09 = rowValue.RowValue[idxCt09];
                    string ct09aTen = rowValue.RowValue[idxCt09aTen];
                    string ct09aMa = rowValue.RowValue[idxCt09aMa];
                    bool nguoiNN = ConvertHelpers.ToBoolOrDefault(rowValue.RowValue[idxNguoiNN], false);
                    // Amounts are parsed before the first-row skip, so a non-numeric amount on an
                    // otherwise empty first row still ends the validation.
                    double ct11 = string.IsNullOrEmpty(rowValue.RowValue[idxCt11]) ? 0 : Convert.ToDouble(rowValue.RowValue[idxCt11]);
                    double ct12 = string.IsNullOrEmpty(rowValue.RowValue[idxCt12]) ? 0 : Convert.ToDouble(rowValue.RowValue[idxCt12]);
                    double ct13 = string.IsNullOrEmpty(rowValue.RowValue[idxCt13]) ? 0 : Convert.ToDouble(rowValue.RowValue[idxCt13]);
                    double ct14 = string.IsNullOrEmpty(rowValue.RowValue[idxCt14]) ? 0 : Convert.ToDouble(rowValue.RowValue[idxCt14]);
                    double ct15 = string.IsNullOrEmpty(rowValue.RowValue[idxCt15]) ? 0 : Convert.ToDouble(rowValue.RowValue[idxCt15]);
                    double ct16 = string.IsNullOrEmpty(rowValue.RowValue[idxCt16]) ? 0 : Convert.ToDouble(rowValue.RowValue[idxCt16]);

                    if (i == 0 && string.IsNullOrEmpty(ct07) && string.IsNullOrEmpty(ct08)) continue;

                    batBuocNhapHoChieuCccd(table, sView, rowStart, i, colCt09_PL_05_2, 2, ref warningLevel);

                    // Name D is required only when a code, document number or document type name
                    // is present, so fully empty rows pass.
                    if (string.IsNullOrEmpty(ct07) && (!string.IsNullOrEmpty(ct08) || !string.IsNullOrEmpty(ct09) || !string.IsNullOrEmpty(ct09aTen)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt07_PL_05_2 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    // The code rules by year match those of Validate_1, except that a code is
                    // never required on this sheet.
                    if (Convert.ToInt32(PeriodInfo.Nam) <= 2025)
                    {
                        if (!string.IsNullOrEmpty(ct08))
                        {
                            if (ct08.Length == 10 || ct08.Length == 12)
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(ct08))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_2 - 1, msgMstKhongHopLe, i + 1);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_2 - 1, msgDoDaiMst, i + 1);
                                warningLevel = 2;
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ct08))
                        {
                            List<HTKKCMCRowValue> rowsTrung = GeneralFunctions.GetRowIndexInTableByCompare(table, idxCt08, ct08);
                            if (rowsTrung.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_2 - 1, msgMstTrung, i + 1);
                                warningLevel = 2;
                            }
                        }
                        if (!string.IsNullOrEmpty(ct08) && (!ValidateBase.CheckMaSoThueCCCD(ct08) || (nguoiNN && ct08.Length != 10 || !nguoiNN && ct08.Length != 12)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_2 - 1, msgMstKhongHopLe, i + 1);
                            warningLevel = 2;
                        }
                    }

                    // Type code ct09a_ma is required for a named row that has no code or has a
                    // document number. Otherwise, from 2024 on, the code 01 is rejected with
                    // message 0662.
                    if (!string.IsNullOrEmpty(ct07) && string.IsNullOrEmpty(ct08) && string.IsNullOrEmpty(ct09aMa)
                        || !string.IsNullOrEmpty(ct07) && !string.IsNullOrEmpty(ct09) && string.IsNullOrEmpty(ct09aMa))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt09a_PL_05_2 - 1, msgLoaiGiayTo, i + 1);
                        warningLevel = 2;
                    }
                    else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2024 && ct09aMa.Equals(MA_CMND))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt09a_PL_05_2 - 1, HTKKFile.GetMessage("0662"), i + 1);
                        warningLevel = 2;
                    }

                    // A named row needs either a code or a document number.
                    if (!string.IsNullOrEmpty(ct07) && string.IsNullOrEmpty(ct08) && string.IsNullOrEmpty(ct09))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt09_PL_05_2 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    // The values at paths ct12, ct13 and ct14 must not exceed ct11, and ct16 must
                    // not exceed ct15; the marks go on columns M, P, R and V.
                    if (ct12 > ct11)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt12_PL_05_2 - 1, msgCt12, i + 1);
                        warningLevel = 2;
                    }
                    if (ct13 > ct11)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt13_PL_05_2 - 1, msgCt13, i + 1);
                        warningLevel = 2;
                    }
                    if (ct14 > ct11)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt14_PL_05_2 - 1, msgCt14, i + 1);
                        warningLevel = 2;
                    }
                    if (ct16 > ct15)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt16_PL_05_2 - 1, msgCt16, i + 1);
                        warningLevel = 2;
                    }
                }

                if (warningLevel == 2) sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (warningLevel == 1) sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(3, out warningLevel);
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                if (sheetInfo == null) return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                string msgMstKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgNgoaiKy = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string msgTuThangDenThang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msgNgaySinhTrong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string msgNgaySinhKhongHopLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55"));
                string msgDoDaiMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_60"));

                int rowStart = table.Location.DataLocationTemplateRowStart;
                List<HTKKCMCTableCellInfo> cells = table.RowsInfo.Cells;
                int idxCt7 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt7_PL_05_3);
                int idxCt08 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_3);
                int idxCt9 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt9_PL_05_3);
                int idxCt10 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_3);
                int idxCt11 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_3);
                int idxCt12Ma = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12Ma_PL_05_3);
                int idxCt13 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_3);
                int idxCt14Ma = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14Ma_PL_05_3);
                int idxCt15 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_3);
                int idxCt15ThoaMan = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15ThoaMan_PL_05_3);
                int idxCt16 = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16_PL_05_3);
                int idxCt16ThoaMan = cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16ThoaMan_PL_05_3);
                int idxNguoiNN = cells.FindIndex(x => x.Path == "nguoiVNSongNN_NguoiNN");

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    int sRow = rowStart + i - 1;
                    HTKKCMCRowValue rowValue = table.RowsValues[i];
                    string ct7 = rowValue.RowValue[idxCt7];
                    string ct08 = rowValue.RowValue[idxCt08];
                    bool nguoiNN = ConvertHelpers.ToBoolOrDefault(rowValue.RowValue[idxNguoiNN], false);

                    HTKKFile.RemoveValidate(sView, sRow, colCt7_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt08_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt9_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt10_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt11_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt12_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt13_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt14_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt15_PL_05_3 - 1, false);
                    HTKKFile.RemoveValidate(sView, sRow, colCt16_PL_05_3 - 1, false);

                    // As on the other sheets, only the first row may be skipped, here when name C
                    // and code E are both empty.
                    if (i == 0 && string.IsNullOrEmpty(ct7) && string.IsNullOrEmpty(ct08)) continue;

                    // Document rules use O as the number column. On this sheet, a missing document
                    // with a code present gives yellow warnings rather than pink ones.
                    batBuocNhapHoChieuCccd(table, sView, rowStart, i, colCt13_PL_05_3, 3, ref warningLevel);

                    // Column E, the code that links the dependant to a PL05-1 taxpayer, is always
                    // required and must pass CheckMaSoThueCCCD, with no length rule.
                    if (string.IsNullOrEmpty(ct08))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }
                    if (!string.IsNullOrEmpty(ct08) && !ValidateBase.CheckMaSoThueCCCD(ct08))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt08_PL_05_3 - 1, msgMstKhongHopLe, i + 1);
                        warningLevel = 2;
                    }

                    string ct11 = rowValue.RowValue[idxCt11];
                    // Column K holds a second, optional code, checked by the same year rules as
                    // PL05-1 column E.
                    if (Convert.ToInt32(PeriodInfo.Nam) <= 2025)
                    {
                        if (!string.IsNullOrEmpty(ct11))
                        {
                            if (ct11.Length == 10 || ct11.Length == 12)
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(ct11))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt11_PL_05_3 - 1, msgMstKhongHopLe, i + 1);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt11_PL_05_3 - 1, msgDoDaiMst, i + 1);
                                warningLevel = 2;
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ct11) && (!ValidateBase.CheckMaSoThueCCCD(ct11) || (nguoiNN && ct11.Length != 10 || !nguoiNN && ct11.Length != 12)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt11_PL_05_3 - 1, msgMstKhongHopLe, i + 1);
                            warningLevel = 2;
                        }
                    }

                    string ct15 = rowValue.RowValue[idxCt15];
                    // The out-of-period flags are read from the model cells for AG and AH; an
                    // empty flag counts as 0.
                    int ct15ThoaMan = string.IsNullOrEmpty(rowValue.RowValue[idxCt15ThoaMan]) ? 0 : Convert.ToInt32(rowValue.RowValue[idxCt15ThoaMan]);
                    // An empty from-month is marked as required. Otherwise, a start outside the
                    // period gets message E_20, and the to-month is treated the same way below.
                    if (string.IsNullOrEmpty(ct15))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt15_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }
                    else if (ct15ThoaMan > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt15_PL_05_3 - 1, msgNgoaiKy, i + 1);
                        warningLevel = 2;
                    }

                    string ct16 = rowValue.RowValue[idxCt16];
                    int ct16ThoaMan = string.IsNullOrEmpty(rowValue.RowValue[idxCt16ThoaMan]) ? 0 : Convert.ToInt32(rowValue.RowValue[idxCt16ThoaMan]);
                    if (string.IsNullOrEmpty(ct16))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt16_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }
                    else if (ct16ThoaMan > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt16_PL_05_3 - 1, msgNgoaiKy, i + 1);
                        warningLevel = 2;
                    }

                    // The order of the months is checked only when both are present. A from-month
                    // after the to-month, such as 09/2025 to 03/2025, marks U with E_22.
                    if (!string.IsNullOrEmpty(ct15) && !string.IsNullOrEmpty(ct16))
                    {
                        DateTime tuThang = ConvertHelpers.ConvertToDateTime2(ct15, "MM/yyyy");
                        DateTime denThang = ConvertHelpers.ConvertToDateTime2(ct16, "MM/yyyy");
                        if (DateTime.Compare(tuThang, denThang) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt16_PL_05_3 - 1, msgTuThangDenThang, i + 1);
                            warningLevel = 2;
                        }
                    }

                    if (string.IsNullOrEmpty(ct7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt7_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    string ct9 = rowValue.RowValue[idxCt9];
                    if (string.IsNullOrEmpty(ct9))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt9_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    string ct10 = rowValue.RowValue[idxCt10];
                    // A missing birth date is only a yellow warning and raises the level to 1
                    // unless it is already 2. A birth date that is present must parse as
                    // dd/MM/yyyy after FormartDateStr.
                    if (string.IsNullOrEmpty(ct10))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, sRow, colCt10_PL_05_3 - 1, msgNgaySinhTrong);
                        if (warningLevel != 2) warningLevel = 1;
                    }
                    else
                    {
                        DateTime ngaySinh;
                        if (!HTKKFormater.IsDateTime(GeneralFunctions.FormartDateStr(ct10), "dd/MM/yyyy", out ngaySinh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt10_PL_05_3 - 1, msgNgaySinhKhongHopLe, i + 1);
                            warningLevel = 2;
                        }
                    }

                    string ct14Ma = rowValue.RowValue[idxCt14Ma];
                    // The code behind column Q (AI) must be present; the mark goes on Q.
                    if (string.IsNullOrEmpty(ct14Ma))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt14_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    string ct13 = rowValue.RowValue[idxCt13];
                    string ct12Ma = rowValue.RowValue[idxCt12Ma];
                    // The document type code AJ is needed when there is no second code in K, or
                    // when a document number in O is given; the mark goes on M.
                    if (string.IsNullOrEmpty(ct12Ma) && string.IsNullOrEmpty(ct11) || !string.IsNullOrEmpty(ct13) && string.IsNullOrEmpty(ct12Ma))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt12_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }

                    // Without a second code in K, the document number in O is required.
                    if (string.IsNullOrEmpty(ct11) && string.IsNullOrEmpty(ct13))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, sRow, colCt13_PL_05_3 - 1, msgBatBuocNhap, i + 1);
                        warningLevel = 2;
                    }
                }

                if (warningLevel == 2) sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (warningLevel == 1) sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiểm tra bắt buộc nhập loại giấy tờ và số giấy tờ theo người nước ngoài / người Việt Nam
        /// </summary>
        private void batBuocNhapHoChieuCccd(HTKKCMCTableInfo table, SheetView sView, int rowStart, int row, int colSoGiayTo, int sheetIndex, ref int iwarningColor)
        {
            // The foreign document names and the CCCD name are compared case-insensitively with
            // the cell's text.
            string hoChieu = "Hộ chiếu";
            string cccd = "Thẻ CCCD/Số định danh cá nhân";
            string giayKhaiSinh = "Giấy khai sinh";
            string khac = "Khác";
            string msgLoaiGiayToNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56"));
            string msgLoaiGiayToVN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57"));
            string msgBatBuocNhap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
            string msgLoaiGiayToNN129 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_58"));
            int colMst = GeneralFunctions.ColumnLettersToIndex("E");

            // Cells are found by path and by control type, not by column, and the DC_129 type cell
            // wins when a row layout has both DC_128 and DC_129. Without the nguoiVNSongNN_NguoiNN
            // cell, no document rule applies.
            HTKKCMCTableCellInfo cellNguoiNN = table.RowsInfo.Cells.Find(x => x.Path == "nguoiVNSongNN_NguoiNN");
            HTKKCMCTableCellInfo cellLoaiGiayTo128 = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_128");
            HTKKCMCTableCellInfo cellLoaiGiayTo129 = table.RowsInfo.Cells.Find(x => x.Controltype == "DC_129");
            if (cellNguoiNN == null) return;

            int sRow = rowStart + row - 1;
            // The marks on the flag, type and number cells are cleared first, so each run starts
            // without old marks.
            HTKKFile.RemoveValidate(sView, sRow, cellNguoiNN.CellTemplate.ColIndex - 1, false);
            if (cellLoaiGiayTo128 != null) HTKKFile.RemoveValidate(sView, sRow, cellLoaiGiayTo128.CellTemplate.ColIndex - 1, false);
            if (cellLoaiGiayTo129 != null) HTKKFile.RemoveValidate(sView, sRow, cellLoaiGiayTo129.CellTemplate.ColIndex - 1, false);
            HTKKFile.RemoveValidate(sView, sRow, colSoGiayTo - 1, false);

            object loaiGiayTo = null;
            object nguoiNN = sView.Cells[sRow, cellNguoiNN.CellTemplate.ColIndex - 1].Value;
            if (cellLoaiGiayTo128 != null) loaiGiayTo = sView.Cells[sRow, cellLoaiGiayTo128.CellTemplate.ColIndex - 1].Value;
            if (cellLoaiGiayTo129 != null) loaiGiayTo = sView.Cells[sRow, cellLoaiGiayTo129.CellTemplate.ColIndex - 1].Value;
            object soGiayTo = sView.Cells[sRow, colSoGiayTo - 1].Value;
            object mst = sView.Cells[sRow, colMst - 1].Value;

            // A document counts as given when a type is chosen, or, with no type, when a number is
            // entered. All callers pass sheet index 1, 2 or 3, so this test always runs.
            bool coGiayTo = true;
            if ((sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                && (loaiGiayTo == null || loaiGiayTo.ToString().Trim() == ""))
            {
                coGiayTo = soGiayTo != null && soGiayTo.ToString().Trim() != "";
            }

            // With no document but a tax code in E, the row is accepted on PL05-1 and PL05-2,
            // while on PL05-3 the number and type cells turn yellow and the level becomes at least
            // 1. In either case no further rule runs.
            if (!coGiayTo && mst != null && mst.ToString() != "")
            {
                if (sheetIndex == 3)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView, sRow, colSoGiayTo - 1, "Nhập số giấy tờ");
                    if (cellLoaiGiayTo128 != null) HTKKFile.SetNodeBackGroundYellow(sView, sRow, cellLoaiGiayTo128.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                    if (cellLoaiGiayTo129 != null) HTKKFile.SetNodeBackGroundYellow(sView, sRow, cellLoaiGiayTo129.CellTemplate.ColIndex - 1, "Nhập Loại giấy tờ");
                    if (iwarningColor != 2) iwarningColor = 1;
                }
                return;
            }

            // A null flag converts to false, so rows without the flag follow the Vietnamese rules.
            if (Convert.ToBoolean(nguoiNN))
            {
                // Foreigners must choose passport, birth certificate or other. Any other choice,
                // or none, marks the type cell with E_56 for DC_128 or E_58 for DC_129.
                bool laGiayToNN = loaiGiayTo != null
                    && (loaiGiayTo.ToString().Trim().ToLower() == hoChieu.ToLower()
                        || loaiGiayTo.ToString().Trim().ToLower() == giayKhaiSinh.ToLower()
                        || loaiGiayTo.ToString().Trim().ToLower() == khac.ToLower());

                if (!laGiayToNN)
                {
                    if (cellLoaiGiayTo128 != null) HTKKFile.SetNodeBackGroundPink(sView, sRow, cellLoaiGiayTo128.CellTemplate.ColIndex - 1, msgLoaiGiayToNN, row + 1);
                    if (cellLoaiGiayTo129 != null) HTKKFile.SetNodeBackGroundPink(sView, sRow, cellLoaiGiayTo129.CellTemplate.ColIndex - 1, msgLoaiGiayToNN129, row + 1);
                    iwarningColor = 2;
                }

                // A number is demanded only once a valid foreign type is chosen, so an invalid
                // type yields a single mark, on the type cell.
                bool coSoGiayTo = true;
                if (laGiayToNN)
                    coSoGiayTo = soGiayTo != null && !string.IsNullOrEmpty(soGiayTo.ToString());

                if (!coSoGiayTo)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, sRow, colSoGiayTo - 1, msgBatBuocNhap, row + 1);
                    iwarningColor = 2;
                }
            }
            else
            {
                // Vietnamese rows must choose the CCCD type or CMND. This comparison does not trim
                // while the one below does, so a value with surrounding spaces is marked here but
                // still has its number checked.
                if (loaiGiayTo == null
                    || loaiGiayTo.ToString().ToLower() != cccd.ToLower() && loaiGiayTo.ToString().ToLower() != CMND.ToLower())
                {
                    if (cellLoaiGiayTo128 != null) HTKKFile.SetNodeBackGroundPink(sView, sRow, cellLoaiGiayTo128.CellTemplate.ColIndex - 1, msgLoaiGiayToVN, row + 1);
                    if (cellLoaiGiayTo129 != null) HTKKFile.SetNodeBackGroundPink(sView, sRow, cellLoaiGiayTo129.CellTemplate.ColIndex - 1, msgLoaiGiayToVN, row + 1);
                    iwarningColor = 2;
                }

                bool coSoGiayTo = true;
                if (loaiGiayTo != null
                    && (loaiGiayTo.ToString().Trim().ToLower() == cccd.ToLower() || loaiGiayTo.ToString().Trim().ToLower() == CMND.ToLower()))
                    coSoGiayTo = soGiayTo != null && !string.IsNullOrEmpty(soGiayTo.ToString());

                if (!coSoGiayTo)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, sRow, colSoGiayTo - 1, msgBatBuocNhap, row + 1);
                    iwarningColor = 2;
                }
            }
        }
        #endregion

        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Passes the XML node to FillDataMstCu. Unlike the other handlers, this one
                // rethrows after logging, so a failure reaches the caller.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recalculates after an XML import: every PL05-3 row first, then the PL05-1
                // counts, then the reindexing of sheet templates. Sheet 1 is the target whatever
                // sheet is active, so the block below always runs.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int iSheetIndex_Old = 1;
                HTKKCMCSheetInfo sheetInfo_Old = ToKhaiInfo.SheetInfos[iSheetIndex_Old];
                HTKKCMCTableInfo table_Old = sheetInfo_Old.Tables[0];
                int rowStart_Old = table_Old.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.Sheets[iSheetIndex_Old];

                HTKKCMCTableInfo pl03 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int pl03_rowStart = pl03.Location.DataLocationTemplateRowStart;
                // PL05-3 rows are recomputed here against the PeriodInfo argument, whereas
                // UpdateToKhaiVaPL05_1 uses the stored period.
                for (int i = 0; i < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; i++)
                    TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, pl03_rowStart + i);

                #region Update giá trị lên SVIEW
                if (iSheetIndex_Old == 1)
                {
                    // PL05-1 is recounted from PL05-3 only when PL05-3
                    // has more than one row.
                    if (ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 1)
                    {
                        TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0],
                            ToKhaiInfo.SheetInfos[3].Tables[0], true);
                    }
                 }
                #endregion

                #region Update Index
                // Reindexes every sheet except the last one in SheetInfos; with four sheet infos,
                // that is sheets 0 to 2.
                for (int i = 0; i < ToKhaiInfo.SheetInfos.Count - 1; i++)
                {
                    GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[i], ToKhaiInfo.SheetInfos[i]);
                }
                #endregion


                // Automatic calculation is switched back on for whichever sheet is active, as at
                // the start.
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (Exception ex)
            {
               
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region "PL05-1_IDTQT thuộc PL05-1 (4)"
        /// <summary>
        /// Hàm thiết lập giá trị cột 27 trên PL05-1_IDTQT.
        /// Giá trị cột 27 = cột 26 - cột 16, nếu cột 26 - cột 16 > 0; ngược lại thì giá trị cột 27 = 0
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        public void TinhChiTieu26_27_PL05_1(SheetView sView, int row)
        {
            try
            {
                // Works on fixed letters: AO gets AK minus AG when that is positive and 0
                // otherwise, and AQ is editable only when AO is above 0 and at most 50,000.
                int col16 = GeneralFunctions.ColumnLettersToIndex("AG");
                int col26 = GeneralFunctions.ColumnLettersToIndex("AK");
                int col27 = GeneralFunctions.ColumnLettersToIndex("AO");
                int col28 = GeneralFunctions.ColumnLettersToIndex("AQ");

                double chitieu16 = Convert.ToDouble(sView.Cells[row - 1, col16 - 1].Value);
                double chitieu26 = Convert.ToDouble(sView.Cells[row - 1, col26 - 1].Value);
                long check = 0;
                if ((chitieu26 - chitieu16) > 0)
                {
                    // Convert.ToInt64 rounds to the nearest whole number. For example, AK
                    // 1,030,000 and AG 1,000,000 give 30,000, which unlocks AQ, while AK 900,000
                    // gives 0, which locks it.
                    check = Convert.ToInt64(chitieu26 - chitieu16);
                }
                sView.Cells[row - 1, col27 - 1].Value = check;

                bool isLock;
                // Here a value of exactly 50,000 still unlocks AQ, whereas LockUnLockCot27_PL05_1
                // locks it at 50,000.
                if (check > 0 && check <= 50000) isLock = false;
                else isLock = true;

                // The last argument is true only when AQ is being unlocked and is already checked;
                // in every other case false is passed.
                bool isUncheck = (check > 0 && check <= 50000 && Convert.ToBoolean(sView.Cells[row - 1, col28 - 1].Value));
                GeneralFunctions.LockUnLockCol2(sView, row, col28, isLock, isLock, isUncheck);
            }
            catch (Exception ex)
            {
                GeneralFunctions.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

    }

}
