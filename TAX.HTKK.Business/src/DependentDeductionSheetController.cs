/*
 * Keeps a four-sheet FarPoint workbook consistent while the user edits it. Sheet 0 holds header
 * cells, and sheets 1, 2 and 3 (PL05-1, PL05-2 and PL05-3 in the method names) hold row tables
 * mirrored in an HTKKCMCToKhaiInfo model. Methods with a numeric suffix act on the sheet of that
 * index: AutoBindData_N on load, CellChange_N, CellClick_3 and ButtonClick_N on edits, and
 * Validate_N through isValidDuLieuTK; the ClearData, UpdateFormula and Refresh methods for sheets
 * 1 and 3 all route to UpdateToKhaiVaPL05_1. Data flows from sheet 3 to sheet 1: each sheet 3 row
 * gets a month count, and each sheet 1 row counts the sheet 3 rows that share its column E value
 * and sums 4,400,000 per month over them. That result feeds copied formula columns and the lock
 * state of AK, AM and AQ. AutoBindData_0 must run first because later handlers read the period and
 * model it stores, and nearly every method logs its exceptions through HTKKFile.Log instead of
 * throwing.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds state between event calls: the period, the model and the last column E value seen on
    /// sheet 3 live in fields. One instance must therefore serve a whole editing session.
    /// </summary>
    public class DependentDeductionSheetController
    {
        //Khai báo các biến sử dụng trong hồ sơ
        private string _valueMstOld_PL01_3 = "";
        /// <summary>
        /// Cell ids from GeneralFunctions.ArrayCellId are read as [column, row] and used unadjusted
        /// as zero-based Cells indexes, so each access is written Cells[id[1], id[0]].
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_5");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("AG_5");
        /// <summary>
        /// SetValueCt17_TK copies the value of the sheet 1 cell AV_3 (next field) into this sheet 0
        /// cell, U_49.
        /// </summary>
        private int[] cellCt17_TK = GeneralFunctions.ArrayCellId("U_49");
        private int[] cellCt17Formualar_TK = GeneralFunctions.ArrayCellId("AV_3");

        /// <summary>
        /// ColumnLettersToIndex gives one-based column numbers. Every Cells access subtracts one,
        /// and the CellChange handlers compare these numbers directly with their one-based iCol.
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
        /// Each Formualar column holds a value that the handlers copy into the matching input
        /// column of the same row: BI into W, BJ into AK and BK into AM.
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
        /// BF receives, per sheet 1 row, the amount summed by Cot16VaTongSoTienNPT_PL_05_1, and U
        /// (colCt16_PL_05_1) receives the matching sheet 3 row count.
        /// </summary>
        private int colTongGiaTriNPT_PL_05_1 = HTKKFile.ColumnLettersToIndex("BF");
        private int colBieuThucLuyTien_PL_05_1 = HTKKFile.ColumnLettersToIndex("BH");

        /// <summary>
        /// Sheet 2 column numbers, used only by Validate_2 to clear and set row markers.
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

        /// <summary>
        /// Sheet 3 column numbers. AG and AH are the columns where
        /// TinhCot15VaCot16VaSoTienNPTTuPL_05_3 writes 0/1 out-of-period flags for S and U, and
        /// Validate_3 reads them from the model by these positions.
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


        private string mst_PL05_3 = "";

        /// <summary>
        /// Set only by AutoBindData_0. CellChange_0, CellChange_3, Refresh_1, Refresh_3 and
        /// UpdateToKhaiVaPL05_1 read these fields, so before that bind they hit a null reference,
        /// which their catch blocks log.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        //Tự động hiển thị dữ liệu khi khởi tạo hồ sơ
        #region BindData


        /// <summary>
        /// TNCN_QT_05_TT80-NCKT-2015-1311
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Stores the period and model for the later event handlers first. It then shows the
            // period's name and code in cells H_5 and AG_5 of the given view. When MaQuyetToan is
            // empty, both cells keep what they held.
            try
            {
                //Lưu dữ liệu ra khai toàn cục để dùng cho PL05 -1 so sánh dữ liệu
                _PeriodInfo = PeriodInfo;
                _ToKhaiInfo = ToKhaiInfo;
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[this.cellTenTHQT_TK[1], this.cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[this.cellMaTHQT_TK[1], this.cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// TNCN_QT_05_TT80-NCKT-2015-1311-PL-01
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                int[] cellAX_5 = GeneralFunctions.ArrayCellId("AX_5");
                // TinhSoThang returns 0 when either bound is empty or cannot be parsed, so AX_5
                // then shows 0.
                int soThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);

                sView.Cells[cellAX_5[1], cellAX_5[0]].Value = soThang;

                //Làm mới 2 cột Chỉ tiêu 24 và Chỉ tiêu 25
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                // DataLocationTemplateRowStart is the one-based view row of the first data row.
                // The helpers take rowStart + i as a one-based row and address the cell as
                // rowStart + i − 1.
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + i);
                    LockUnlockCol24Col25_PL05_1(sView, rowStart + i);
                    TinhChiTieu26_27_PL05_1(sView, rowStart + i);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return;

        }
        /// <summary>
        /// TNCN_QT_05_TT80-NCKT-2015-1311-PL-02
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Binding leaves sheet 2 unchanged; the try block is empty.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Binding sheet 3 changes nothing on sheet 3 itself. It re-applies the sheet 1 lock
            // state for O, AI, AK and AM on every sheet 1 row, without recomputing AO or AQ.
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;

                HTKKCMCTableInfo table0 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int rowStart0 = table0.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table0.RowsValues.Count; i++)
                {
                    LockUnLockCt13_23_05_1(winFpSpread, table0, rowStart0 + i);
                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStart0 + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

            }
        }
        #endregion

        #region Sử dụng hàm SpreadEvents_ChangeEvent để bắt sự kiến khi thay đổi Cell

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Any edit on the sheet 0 row holding Y_7 triggers this pass; iRow is one-based and
            // the cell id zero-based, hence the + 1. The column is not checked, so every cell on
            // that row has the same effect. For each sheet 1 row, O and AI are re-locked from the
            // Y_7 tick and AO and AQ are recomputed. The table comes from the _ToKhaiInfo field,
            // not from the ToKhaiInfo parameter.
            try
            {
                //thay đổi từ tháng đến tháng thì phải bug lại ct26, ct27
                int[] cellY_7 = GeneralFunctions.ArrayCellId("Y_7");
                if (iRow == cellY_7[1] + 1)
                {
                    HTKKCMCTableInfo table = this._ToKhaiInfo.SheetInfos[1].Tables[0];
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

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles an edit on sheet 1; iRow and iCol are one-based. Depending on the edited
                // column, it refreshes the U/BF count, W, AK, AM and the lock state of that single
                // row.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                int rowStart = table.Location.DataLocationTemplateRowStart;

                // The edited view row is copied into the table model first, so that the later
                // model reads in this call see the new value.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, table.RowsInfo, table);


                int colIndexCt09a_I = HTKKFile.ColumnLettersToIndex("I");
                int colIndexCt09a_K = HTKKFile.ColumnLettersToIndex("K");
                int colIndexCt11_M = HTKKFile.ColumnLettersToIndex("M");
                int colIndexCt12_Q = HTKKFile.ColumnLettersToIndex("Q");
                int colIndexCt12_S = HTKKFile.ColumnLettersToIndex("S");
                int colIndexCt14_W = HTKKFile.ColumnLettersToIndex("W");
                int colIndexCt15_AA = HTKKFile.ColumnLettersToIndex("AA");
                int colIndexCt16_AC = HTKKFile.ColumnLettersToIndex("AC");
                int colIndexCt26_AK = HTKKFile.ColumnLettersToIndex("AK");
                int colOldCt26_BJ = HTKKFile.ColumnLettersToIndex("BJ");
                //Cập nhật lại số tháng của cột "15"
                int colCt15_AG = HTKKFile.ColumnLettersToIndex("AG");

                // The column E text of the edited row, trimmed. It is the key that links this row
                // to sheet 3 rows with the same column E text.
                string valueMST = sView.Cells[(int)iRow - 1, this.colCt08_PL_05_1 - 1].Text.Trim();
                int tableRowIndex = GetTableRowIndex(rowStart, (int)iRow);

                //Thực hiện tính toán
                if (iCol == colCt07_PL_05_1)
                {
                    //Cập nhật lại CT17 bên tờ khai
                    this.SetValueCt17_TK(winFpSpread);
                }
                // A change in column E recounts the sheet 3 rows carrying the same key. Unlike
                // CellChange_3, a nonzero count is kept even when the amount is 0: one matching
                // sheet 3 row with no months gives U = 1 and BF = 0. An empty key writes 0 to
                // both.
                if (iCol == this.colCt08_PL_05_1)
                {
                    int soNguoaiPhuThuoc = 0;
                    double total = this.Cot16VaTongSoTienNPT_PL_05_1(valueMST, ToKhaiInfo.SheetInfos[3].Tables[0], ref soNguoaiPhuThuoc);
                    sView.Cells[(int)iRow - 1, this.colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueMST) ? 0 : soNguoaiPhuThuoc;
                    sView.Cells[(int)iRow - 1, colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueMST) ? 0 : total;
                }

                //Tính lại CT17
                if (iCol == this.colCt08_PL_05_1)
                    this.SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, (int)iRow);

                // Edits to E, M, Q, S, W, AA or AC reset AK from the current BJ value.
                if (iCol == colCt08_PL_05_1
                 || iCol == colIndexCt11_M
                 || iCol == colIndexCt12_Q
                 || iCol == colIndexCt12_S
                 || iCol == colIndexCt14_W
                 || iCol == colIndexCt15_AA
                 || iCol == colIndexCt16_AC)
                {
                    sView.Cells[(int)iRow - 1, colIndexCt26_AK - 1].Value = sView.Cells[(int)iRow - 1, colOldCt26_BJ - 1].Value;
                }

                // The same columns plus AG and AK refresh AM from BK, then run the lock and
                // recompute helpers. Editing AK itself skips the reset above, so a value typed
                // into AK is kept while AM still follows BK. AK and AM are written before
                // TinhChiTieu26_27_PL05_1 reads AK to compute AO.
                if (iCol == colCt08_PL_05_1
                 || iCol == colIndexCt11_M
                 || iCol == colIndexCt12_Q
                 || iCol == colIndexCt12_S
                 || iCol == colIndexCt14_W
                 || iCol == colIndexCt15_AA
                 || iCol == colIndexCt16_AC
                 || iCol == colCt15_AG
                 || iCol == colIndexCt26_AK)
                {
                    sView.Cells[(int)iRow - 1, this.colCt25_PL_05_1 - 1].Value = sView.Cells[(int)iRow - 1, this.colCt25Formualar_PL_05_1 - 1].Value;

                    LockUnLockCt13_23_05_1(winFpSpread, table, (int)iRow);
                    LockUnlockCol24Col25_PL05_1(sView, (int)iRow);
                    TinhChiTieu26_27_PL05_1(sView, (int)iRow);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return;

        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Positions come from the active cell of the active sheet and are zero-based.
                // Adding 1 gives the one-based row that UpdateFromSViewToSInfo and the helpers
                // take.
                int activeCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iActiveRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int activeSheet = winFpSpread.ActiveSheetIndex;

                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                int tableRowIndex = GetTableRowIndex(rowStart, iActiveRow + 1);
                // The active row is synced into the sheet 1 model before any check, including for
                // the template cell below.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, iActiveRow + 1, -1, table.RowsInfo, table);

                //Kiểm tra có phải bấm vào cell có hình tam giác không
                if (iActiveRow == 2 && activeCol == 3)
                {
                    // Zero-based row 2, column 3 (cell D3) opens the sheet 1 template workbook.
                    // The checks that follow still run after it.
                    ShowBangKe("Bang_Ke_05_1_QTT_TT80.xls");
                }
                int colIndexCt09a_I = HTKKFile.ColumnLettersToIndex("I");
                int colIndexCt09a_K = HTKKFile.ColumnLettersToIndex("K");
                int colIndexCt11_M = HTKKFile.ColumnLettersToIndex("M");
                int colIndexCt12_Q = HTKKFile.ColumnLettersToIndex("Q");
                int colIndexCt12_S = HTKKFile.ColumnLettersToIndex("S");
                int colIndexCt14_W = HTKKFile.ColumnLettersToIndex("W");
                int colIndexCt15_AA = HTKKFile.ColumnLettersToIndex("AA");
                int colIndexCt26_AK = HTKKFile.ColumnLettersToIndex("AK");
                int colOldCt26_BJ = HTKKFile.ColumnLettersToIndex("BJ");
                int colCt15_AG = HTKKFile.ColumnLettersToIndex("AG");

                if (activeCol == colIndexCt09a_I - 1 || activeCol == colIndexCt09a_K - 1)
                {
                    sView.Cells[iActiveRow, colIndexCt26_AK - 1].Value = sView.Cells[iActiveRow, colOldCt26_BJ - 1].Value;
                    sView.Cells[iActiveRow, this.colCt25_PL_05_1 - 1].Value = sView.Cells[iActiveRow, this.colCt25Formualar_PL_05_1 - 1].Value;

                    LockUnLockCt13_23_05_1(winFpSpread, table, iActiveRow + 1);
                    LockUnlockCol24Col25_PL05_1(sView, iActiveRow + 1);
                    TinhChiTieu26_27_PL05_1(sView, iActiveRow + 1);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return;

        }
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colIndexCt20a_M = HTKKFile.ColumnLettersToIndex("M");
                int colIndexCt20a_V = HTKKFile.ColumnLettersToIndex("V");
                int colIndexCt20a_AR = HTKKFile.ColumnLettersToIndex("AR");

                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[2].Tables[0];
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, table.RowsInfo, table);
                // After the edited sheet 2 row is synced into the model, a change in column M
                // copies the AR value into V. Other columns only get the sync.
                if (iCol == colIndexCt20a_M)
                {
                    winFpSpread.Sheets[2].Cells[(int)iRow - 1, colIndexCt20a_V - 1].Value = winFpSpread.Sheets[2].Cells[(int)iRow - 1, colIndexCt20a_AR - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return;
        }


        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int activeCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iActiveRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int activeSheet = winFpSpread.ActiveSheetIndex;
                // Zero-based row 2, column 2 (cell C3) opens the sheet 3 template workbook; clicks
                // elsewhere do nothing.
                if (iActiveRow == 2 && activeCol == 2)
                {
                    ShowBangKe("Bang_Ke_05_3_QTT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return;
        }

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles an edit on sheet 3 with one-based iRow and iCol. Column E is the key on
                // both sheets, which is why two variables hold the same letter E.
                int colIndexCt08PL05_E = HTKKFile.ColumnLettersToIndex("E");
                int colIndexwsCt08PL05_3_E = HTKKFile.ColumnLettersToIndex("E");
                int colIndexwsCt11PL05_1_S = HTKKFile.ColumnLettersToIndex("S");
                int colIndexwsCt14PL05_1_U = HTKKFile.ColumnLettersToIndex("U");
                int colIndexBGct15ctls = HTKKFile.ColumnLettersToIndex("BF");

                SheetView sViewPL_05_3 = winFpSpread.Sheets[3];
                SheetView sViewPL_05_1 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;

                string valueMST = sViewPL_05_3.Cells[(int)iRow - 1, colIndexCt08PL05_E - 1].Text.Trim();
                int totalMonth = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);

                // The row is synced before any recount, because Cot16VaTongSoTienNPT_PL_05_1 reads
                // keys and month counts from the sheet 3 model, not from the view.
                GeneralFunctions.UpdateFromSViewToSInfo(sViewPL_05_3, (int)iRow, -1, table.RowsInfo, table);
                // A change to S or U recomputes this row's month count, AL amount and AG/AH flags.
                // It uses the stored _PeriodInfo, not the PeriodInfo parameter.
                if (iCol == colIndexwsCt14PL05_1_U || iCol == colIndexwsCt11PL05_1_S)
                    this.TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, this._PeriodInfo, (int)iRow);

                // Edits to E, S or U refresh the linked sheet 1 rows, provided the new key or the
                // remembered old key is non-empty.
                if (iCol == this.colCt08_PL_05_3 || iCol == colIndexwsCt11PL05_1_S || iCol == colIndexwsCt14PL05_1_U)
                {
                    if (!string.IsNullOrEmpty(valueMST) || !string.IsNullOrEmpty(this._valueMstOld_PL01_3))
                    {
                        int rowStartPL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                        // Two passes: pass 0 refreshes the sheet 1 rows matching the new key, and
                        // pass 1 those matching the old key. Example: a sheet 3 row moved from key
                        // A to key B raises B's count in pass 0 and lowers A's in pass 1, since
                        // the model row already carries B.
                        for (int z = 0; z < 2; z++)
                        {
                            //So sánh theo viewsheet của PL05-01 
                            List<int> rowIndexPL_05_1s = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], colIndexwsCt08PL05_3_E, valueMST);
                            //Hổ trợ tìm ngược MST SAU khi sửa đổi
                            if (z == 1 && !string.IsNullOrEmpty(this._valueMstOld_PL01_3))
                            {
                                valueMST = this._valueMstOld_PL01_3;
                                // From here on valueMST holds the old key, so the recount in this
                                // pass runs for it.
                                rowIndexPL_05_1s = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], colIndexwsCt08PL05_3_E, valueMST);
                            }
                            // Each pass works only when its own key is non-empty. An empty new key
                            // skips pass 0, and an empty remembered key skips pass 1.
                            if ((z == 0 && !string.IsNullOrEmpty(valueMST)) || (z == 1 && !string.IsNullOrEmpty(this._valueMstOld_PL01_3)))
                            {
                                foreach (int rowIndexPL_05_1 in rowIndexPL_05_1s)
                                {
                                    int tableRowIndexPL_05_1 = GetTableRowIndex(rowStartPL05_1, rowIndexPL_05_1);
                                    int nguoiphuthuoc = 0;
                                    // Each matching sheet 1 row gets the recount for this pass's
                                    // key, read from the sheet 3 model synced above.
                                    double total = this.Cot16VaTongSoTienNPT_PL_05_1(valueMST, ToKhaiInfo.SheetInfos[3].Tables[0], ref nguoiphuthuoc);
                                    // Here the count is forced to 0 whenever the total is 0, so
                                    // matching rows that have no months recorded show no
                                    // dependents. This differs from the empty-MST rule used in
                                    // CellChange_1.
                                    sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colCt16_PL_05_1 - 1].Value = total == 0 ? 0 : nguoiphuthuoc;
                                    sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colTongGiaTriNPT_PL_05_1 - 1].Value = total == 0 ? 0 : total;

                                    // W takes the BI value and AQ is re-evaluated from the current
                                    // AO. TinchChiTieu26_27_PL05_1 later in this iteration
                                    // recomputes AO and applies AQ again.
                                    this.SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, rowIndexPL_05_1);

                                    double ct16 = Convert.ToDouble(sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colBieuThucLuyTien_PL_05_1 - 1].Value);
                                    // As in CellChange_1, AK takes BJ and AM takes BK. Then the
                                    // three helpers update the O/AI locks, the AK/AM locks and
                                    // AO/AQ for that sheet 1 row.
                                    sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colCt24_PL_05_1 - 1].Value = sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colCt24Formualar_PL_05_1 - 1].Value;
                                    sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colCt25_PL_05_1 - 1].Value = sViewPL_05_1.Cells[rowIndexPL_05_1 - 1, this.colCt25Formualar_PL_05_1 - 1].Value;

                                    LockUnLockCt13_23_05_1(winFpSpread, ToKhaiInfo.SheetInfos[1].Tables[0], rowIndexPL_05_1);
                                    LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowIndexPL_05_1);
                                    TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowIndexPL_05_1);
                                }
                            }
                        }

                        //Tính lại CT17 tờ khai
                        this.SetValueCt17_TK(winFpSpread);
                    }

                }
                // The new column E text becomes the remembered key. A later edit of the same cell,
                // with no click in between, then still reaches the rows of the value it replaces.
                if (iCol == this.colCt08_PL_05_3)
                {
                    if (this._valueMstOld_PL01_3 != sViewPL_05_3.Cells[(int)iRow - 1, this.colCt08_PL_05_3 - 1].Text.Trim())
                    {
                        this._valueMstOld_PL01_3 = sViewPL_05_3.Cells[(int)iRow - 1, this.colCt08_PL_05_3 - 1].Text.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        public void CellClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colIndexCt08PL05_E = HTKKFile.ColumnLettersToIndex("E");

                // Only clicks in column E matter; other columns leave the remembered key
                // unchanged.
                if (iCol == colIndexCt08PL05_E)
                {
                    // Clicking an MST cell on PL05-3 captures its value before any edit, so
                    // CellChange_3 can still find the PL05-1 rows that referenced the
                    // previous MST.
                    this._valueMstOld_PL01_3 = winFpSpread.Sheets[3].Cells[(int)iRow - 1, colIndexCt08PL05_E - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region Sử dụng hàm isValidDuLieuTK để tiến hành kiểm tra dữ liệu hồ sơ
        /// <summary>
        /// Runs the three sheet checks, then colours the tab strip from levelWarning. The result is
        /// true unless tab 0 is pink right after the checks. The levelWarning loop runs afterwards,
        /// so a level of 2 for key 0 does not change the result. Any exception returns false.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Xóa file log để lưu lỗi mới
                HTKKFile.deleteLogErrorBigData();

                bool isBackGroundPink = true;

                // Each Validate_N starts from the level stored under its own sheet index in
                // levelWarning and sets its own tab colour. None of them writes a level back into
                // the dictionary.
                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                this.Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                this.Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    isBackGroundPink = false;

                //Đổi màu backgroud theo test
                foreach (KeyValuePair<int, int> sWarning in levelWarning)
                {
                    int key = sWarning.Key;
                    int value = sWarning.Value;

                    // Level 2 turns a tab pink unconditionally. Level 1 turns it yellow only while
                    // it is still white, so a pink tab stays pink. Keys are used directly as tab
                    // indexes.
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }
                return isBackGroundPink;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // backColol tracks the worst level found: 0 leaves the tab white, 1 makes it
                // yellow, 2 pink. It starts from levelWarning[1], or 0 when that key is absent,
                // and this method only ever raises it to 2.
                int backColol = 0;
                levelWarning.TryGetValue(1, out backColol);
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // Without sheet info the check ends at once and leaves the tab colour as it was.
                if (sheetInfo == null) return;
                StringBuilder builder = new StringBuilder();
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                // Message texts come from cells of the sheet through HTKKFile.GetMessage. Each
                // failed rule passes one of them, with the one-based table row number i + 1, to
                // SetNodeBackGroundPink.
                string valueCt7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));//Bổ sung mã lỗi học test
                string valueHoTen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));//Bổ sung mã lỗi học test
                string valueCt8_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));//Bổ sung mã lỗi học test
                string valueCt16Ma = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));

                string valueCt17MA1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string valueCt17MA2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));
                string valueCt17MA3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                string valueCt17MA4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));
                string valueCt17MA5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42"));

                string valueCt24 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52"));


                int rowStart = table.Location.DataLocationTemplateRowStart;

                // Positions inside each model row are found by template column number. FindIndex
                // returns -1 for a column absent from RowsInfo, and reading RowValue at -1 would
                // then throw.
                int ct07 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt07_PL_05_1);
                int ct08 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt08_PL_05_1);
                int ct09a_ten = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt09a_PL_05_1);
                int ct09a_ma = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt09a_PL_05_1);
                int ct09 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt09_PL_05_1);
                int ct10 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt10_PL_05_1);
                int ct11 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt11_PL_05_1);
                int ct12 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt12_PL_05_1);
                int ct13 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt13_PL_05_1);
                int ct14 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt14_PL_05_1);
                int ct15 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt15_PL_05_1);
                int ct17 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt17_PL_05_1);
                int ct20 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt20_PL_05_1);
                int ct22 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt22_PL_05_1);
                int ct23 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == this.colCt23_PL_05_1);


                // Markers on every checked column are cleared first, so a corrected cell loses its
                // mark on this pass. Values come from the model, so they reflect the last sync
                // from the view. Only the W limit in BI is read from the view.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    //Xóa chỉ màu của sheet OverAll trước khi hiển thị lại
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

                    string value07 = table.RowsValues[i].RowValue[ct07];
                    string value08 = table.RowsValues[i].RowValue[ct08];

                    //Bỏ qua dòng 1 bị trống
                    if (i == 0 && string.IsNullOrEmpty(value07) && string.IsNullOrEmpty(value08))
                    {
                        // Only table row 0 is skipped when both D and E are empty; a blank row
                        // further down is still checked and marked.
                        continue;
                    }

                    string value09a_ten = table.RowsValues[i].RowValue[ct09a_ten];
                    string value09 = table.RowsValues[i].RowValue[ct09];
                    bool value10 = table.RowsValues[i].RowValue[ct10] == "1" ? true : false;
                    bool value11 = table.RowsValues[i].RowValue[ct11] == "1" ? true : false;

                    if (string.IsNullOrEmpty(value08) && (value10 || value11))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_1 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    if (!string.IsNullOrEmpty(value08))
                    {
                        // E must be unique in the table. When more than one model row has the same
                        // text, each of those rows marks its own E cell with the E_54 message.
                        List<HTKKCMCRowValue> mstInTable = GeneralFunctions.GetRowIndexInTableByCompare(table, ct08, value08);
                        if (mstInTable.Count > 1)
                        {
                            sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_1 - 1, valueCt8_1, i + 1);
                            backColol = 2;
                        }
                    }
                    // A non-empty E must also pass ValidateBase.CheckMaSoThue.
                    if (!string.IsNullOrEmpty(value08) && !ValidateBase.CheckMaSoThue(value08))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_1 - 1, valueCt7, i + 1);
                        backColol = 2;
                    }

                    if (string.IsNullOrEmpty(value07))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt07_PL_05_1 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    // && binds tighter than ||, so G is required when E is empty or when H is
                    // filled. Example: E empty and G empty marks G, and E filled, H filled and G
                    // empty also marks G.
                    if (string.IsNullOrEmpty(value08) && string.IsNullOrEmpty(value09a_ten) || (!string.IsNullOrEmpty(value09) && string.IsNullOrEmpty(value09a_ten)))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt09a_PL_05_1 - 1, valueCt16Ma, i + 1);
                        backColol = 2;
                    }
                    // The mirror rule for H: required when E is empty, or when G is filled.
                    if (string.IsNullOrEmpty(value08) && string.IsNullOrEmpty(value09) || (!string.IsNullOrEmpty(value09a_ten) && string.IsNullOrEmpty(value09)))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt09_PL_05_1 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }

                    //Chỉ tiêu 13,14,15 <= 12
                    double value12 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct12]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct12]) : 0;
                    double value13 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct13]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct13]) : 0;
                    // O, Q and S may each be at most M. Example: M = 10,000,000 and O = 12,000,000
                    // marks O, while O = 10,000,000 passes.
                    if (value13 > value12)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt13_PL_05_1 - 1, valueCt17MA1, i + 1);
                        backColol = 2;
                    }
                    double value14 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct14]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct14]) : 0;
                    if (value14 > value12)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt14_PL_05_1 - 1, valueCt17MA2, i + 1);
                        backColol = 2;
                    }
                    double value15 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct15]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct15]) : 0;
                    if (value15 > value12)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt15_PL_05_1 - 1, valueCt17MA3, i + 1);
                        backColol = 2;
                    }
                    //Chỉ tiêu 20 <= 12.000.000
                    double value20 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct20]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct20]) : 0;
                    // AC may be at most 12,000,000; exactly 12,000,000 passes.
                    if (value20 > 12000000)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt20_PL_05_1 - 1, valueCt17MA4, i + 1);
                        backColol = 2;
                    }

                    //Chi tiêu 23 phải <= Chỉ tiêu 22
                    double value22 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct22]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct22]) : 0;
                    double value23 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct23]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct23]) : 0;
                    // AI may be at most AG.
                    if (value23 > value22)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt23_PL_05_1 - 1, valueCt17MA5, i + 1);
                        backColol = 2;
                    }

                    //Chỉ tiêu 17 <= Công thức theo Vb
                    double value17 = !string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct17]) ? Convert.ToDouble(table.RowsValues[i].RowValue[ct17]) : 0;
                    // The limit for W is the current view value of BI. An empty BI converts to 0,
                    // so any positive W is then marked.
                    double value17Formula = Convert.ToDouble(sView.Cells[rowStart + i - 1, colCt17Formualar_PL_05_1 - 1].Value);
                    if (value17 > value17Formula)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt17_PL_05_1 - 1, valueCt24, i + 1);
                        backColol = 2;
                    }
                }

                // The tab colour follows the final level: 2 pink, 1 yellow, otherwise white. A
                // level taken from levelWarning counts the same as one found here.
                if (backColol == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (backColol == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = Color.White;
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
                //Bổ sung code edit để qua bộ test
                int backColol = 0;
                // Sheet 2 uses the same level scheme, starting from levelWarning[2]; only level 2
                // is set here.
                levelWarning.TryGetValue(2, out backColol);
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                //Kiểm tra
                if (sheetInfo == null) return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                string valueCt7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));//Bổ sung mã lỗi học test
                string valueHoTen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));//Bổ sung mã lỗi học test
                string valueCt8_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));//Bổ sung mã lỗi học test

                string valueCt12_Ma = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));

                string valueCt13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48"));
                string valueCt14 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string valueCt15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string valueCt16 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));

                int rowStart = table.Location.DataLocationTemplateRowStart;


                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    //Xóa chỉ màu của sheet OverAll trước khi hiển thị lại
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt07_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt08_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt09a_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt12_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt13_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt14_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt15_PL_05_2 - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, colCt16_PL_05_2 - 1, false);

                    // Positions are looked up by Path, again on every row. The local names trail
                    // the paths by two: ct13 holds path ct11, ct14 path ct12, and so on up to ct18
                    // for path ct16.
                    int ct07 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct07");
                    int ct08 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                    int ct09 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct09");
                    int ct09a = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ten");
                    int ct12_Ma = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct09a_ma");
                    int ct13 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct11");
                    int ct14 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct12");
                    int ct15 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct13");
                    int ct16 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct14");
                    int ct17 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct15");
                    int ct18 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");

                    string value07 = table.RowsValues[i].RowValue[ct07];
                    string value08 = table.RowsValues[i].RowValue[ct08];
                    string value09 = table.RowsValues[i].RowValue[ct09];
                    string value09a = table.RowsValues[i].RowValue[ct09a];
                    string value12 = table.RowsValues[i].RowValue[ct12_Ma];
                    double value13 = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct13]) ? 0 : Convert.ToDouble(table.RowsValues[i].RowValue[ct13]);
                    double value14 = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct14]) ? 0 : Convert.ToDouble(table.RowsValues[i].RowValue[ct14]);
                    double value15 = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct15]) ? 0 : Convert.ToDouble(table.RowsValues[i].RowValue[ct15]);
                    double value16 = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct16]) ? 0 : Convert.ToDouble(table.RowsValues[i].RowValue[ct16]);
                    double value17 = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct17]) ? 0 : Convert.ToDouble(table.RowsValues[i].RowValue[ct17]);
                    double value18 = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct18]) ? 0 : Convert.ToDouble(table.RowsValues[i].RowValue[ct18]);

                    //Bỏ qua dòng 1 bị trống
                    if (i == 0 && string.IsNullOrEmpty(value07) && string.IsNullOrEmpty(value08))
                    {
                        // As in Validate_1, only a blank first row is skipped.
                        continue;
                    }
                    // D is required once any of E, H or G is filled. A row with all four empty
                    // passes this rule.
                    if (string.IsNullOrEmpty(value07) && (!string.IsNullOrEmpty(value08) || !string.IsNullOrEmpty(value09) || !string.IsNullOrEmpty(value09a)))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt07_PL_05_2 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    if (!string.IsNullOrEmpty(value08))
                    {
                        List<HTKKCMCRowValue> mstInTable = GeneralFunctions.GetRowIndexInTableByCompare(table, ct08, value08);
                        if (mstInTable.Count > 1)
                        {
                            sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_2 - 1, valueCt8_1, i + 1);
                            backColol = 2;
                        }
                    }
                    if (!string.IsNullOrEmpty(value08) && !ValidateBase.CheckMaSoThue(value08))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_2 - 1, valueCt7, i + 1);
                        backColol = 2;
                    }
                    // G is required when D is filled and either E is empty or H is filled.
                    if (!string.IsNullOrEmpty(value07) && string.IsNullOrEmpty(value08) && string.IsNullOrEmpty(value09a) || (!string.IsNullOrEmpty(value07) && !string.IsNullOrEmpty(value09) && string.IsNullOrEmpty(value09a)))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt09a_PL_05_2 - 1, valueCt12_Ma, i + 1);
                        backColol = 2;
                    }
                    // H is required when D is filled and E is empty.
                    if (!string.IsNullOrEmpty(value07) && string.IsNullOrEmpty(value08) && string.IsNullOrEmpty(value09))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt09_PL_05_2 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }

                    // Paths ct12, ct13 and ct14 may each be at most ct11, and ct16 at most ct15.
                    // Failures mark columns M, P, R and V in that order.
                    if (value14 > value13)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt12_PL_05_2 - 1, valueCt13, i + 1);
                        backColol = 2;
                    }
                    if (value15 > value13)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt13_PL_05_2 - 1, valueCt14, i + 1);
                        backColol = 2;
                    }
                    if (value16 > value13)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt14_PL_05_2 - 1, valueCt15, i + 1);
                        backColol = 2;
                    }
                    if (value18 > value17)
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt16_PL_05_2 - 1, valueCt16, i + 1);
                        backColol = 2;
                    }
                }

                // The same tab-colour rule, applied to tab 2.
                if (backColol == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (backColol == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[2].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Bổ sung code edit để qua bộ test
                int backColol = 0;
                // Sheet 3 uses the same level scheme, starting from levelWarning[3]. Unlike the
                // other checks, it can also raise the level to 1 for an empty column I.
                levelWarning.TryGetValue(3, out backColol);
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                if (sheetInfo == null) return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                string valueCt7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));//Bổ sung mã lỗi học test
                string valueHoTen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));//Bổ sung mã lỗi học test
                string valueCt8_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));//Bổ sung mã lỗi học test

                string valueCt9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string valueCt10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string valueCt13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string valueCt15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55"));



                int rowStart = table.Location.DataLocationTemplateRowStart;
                // Positions are found by template column, as in Validate_1.
                int ct7 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt7_PL_05_3);
                int ct08 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_PL_05_3);
                int ct9 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt9_PL_05_3);
                int ct10 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_PL_05_3);
                int ct11 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_PL_05_3);
                int ct12 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_PL_05_3);
                int ct12_ma = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12Ma_PL_05_3);
                int ct13 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_PL_05_3);
                int ct14 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_PL_05_3);
                int ct14_ma = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14Ma_PL_05_3);
                int ct15 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_PL_05_3);
                int ct16 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16_PL_05_3);
                int ct15_thoa_man = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15ThoaMan_PL_05_3);
                int ct16_thoa_man = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16ThoaMan_PL_05_3);


                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string[] list = table.RowsValues[i].RowValue.ToArray();
                    list[0] = "";
                    string value07 = table.RowsValues[i].RowValue[ct7];
                    string value08 = table.RowsValues[i].RowValue[ct08];
                    //Xóa chỉ màu của sheet OverAll trước khi hiển thị lại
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

                    //Bỏ qua dòng 1 bị trống
                    if (i == 0 && string.IsNullOrEmpty(value07) && string.IsNullOrEmpty(value08))
                    {
                        // The same first-row rule, keyed on columns C and E.
                        continue;
                    }
                    // E is required on sheet 3 and must pass CheckMaSoThue. No duplicate check
                    // runs here, because several rows sharing one E value is what the sheet 1
                    // count adds up.
                    if (string.IsNullOrEmpty(value08))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    if (!string.IsNullOrEmpty(value08) && !ValidateBase.CheckMaSoThue(value08))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt08_PL_05_3 - 1, valueCt7, i + 1);
                        backColol = 2;
                    }

                    // K is optional, but when filled it must pass the same CheckMaSoThue rule as
                    // E.
                    string value11 = table.RowsValues[i].RowValue[ct11];
                    //MST MỚi - BẢNG 3
                    if (!string.IsNullOrEmpty(value11) && !ValidateBase.CheckMaSoThue(value11))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt11_PL_05_3 - 1, valueCt7, i + 1);
                        backColol = 2;
                    }

                    string value15 = table.RowsValues[i].RowValue[ct15];
                    // S is required. When it is filled, the model value at column AG, where
                    // TinhCot15VaCot16VaSoTienNPTTuPL_05_3 writes the S out-of-period flag, must
                    // be 0. An empty flag counts as 0.
                    int value15_ma = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct15_thoa_man]) ? 0 : Convert.ToInt32(table.RowsValues[i].RowValue[ct15_thoa_man]);
                    if (string.IsNullOrEmpty(value15))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt15_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    else
                    {
                        if (value15_ma > 0)
                        {
                            sView.SetNodeBackGroundPink(rowStart + i - 1, colCt15_PL_05_3 - 1, valueCt9, i + 1);
                            backColol = 2;
                        }
                    }

                    string value16 = table.RowsValues[i].RowValue[ct16];
                    // The same pair of rules applies to U, with the flag at column AH.
                    int value16_ma = string.IsNullOrEmpty(table.RowsValues[i].RowValue[ct16_thoa_man]) ? 0 : Convert.ToInt32(table.RowsValues[i].RowValue[ct16_thoa_man]);
                    if (string.IsNullOrEmpty(value16))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt16_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    else
                    {
                        if (value16_ma > 0)
                        {
                            sView.SetNodeBackGroundPink(rowStart + i - 1, colCt16_PL_05_3 - 1, valueCt9, i + 1);
                            backColol = 2;
                        }
                    }

                    // When both are filled, S may not be a later month than U, and a failure marks
                    // U. Example: S in month 11 and U in month 2 of the same year is marked.
                    if (!string.IsNullOrEmpty(value15) && !string.IsNullOrEmpty(value16))
                    {
                        DateTime value15_Time = ConvertHelpers.ConvertToDateTime2(value15, "MM/yyyy");
                        DateTime value16_Time = ConvertHelpers.ConvertToDateTime2(value16, "MM/yyyy");
                        if (DateTime.Compare(value15_Time, value16_Time) > 0)
                        {
                            sView.SetNodeBackGroundPink(rowStart + i - 1, colCt16_PL_05_3 - 1, valueCt10, i + 1);
                            backColol = 2;
                        }
                    }
                    string value07_Ct7 = table.RowsValues[i].RowValue[ct7];
                    // Column C is required, and so is G below.
                    if (string.IsNullOrEmpty(value07_Ct7))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt7_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    string value09 = table.RowsValues[i].RowValue[ct9];
                    if (string.IsNullOrEmpty(value09))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt9_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    string value10 = table.RowsValues[i].RowValue[ct10];
                    if (string.IsNullOrEmpty(value10))
                    {
                        sView.SetNodeBackGroundYellow(rowStart + i - 1, colCt10_PL_05_3 - 1, valueCt13);
                        if (backColol != 2) backColol = 1;
                    }
                    else
                    {
                        DateTime dt;
                        if (!HTKKFormater.IsDateTime(GeneralFunctions.FormartDateStr(value10), "dd/MM/yyyy", out dt))
                        {

                            sView.SetNodeBackGroundPink(rowStart + i - 1, colCt10_PL_05_3 - 1, valueCt15, i + 1);
                            backColol = 2;
                        }
                    }
                    string value14_ma = table.RowsValues[i].RowValue[ct14_ma];
                    // The model value at column AI is required; its mark is shown on column Q.
                    if (string.IsNullOrEmpty(value14_ma))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt14_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    string value13 = table.RowsValues[i].RowValue[ct13];
                    string value12_ma = table.RowsValues[i].RowValue[ct12_ma];
                    // M is marked when AJ is empty and either K is empty or O is filled.
                    if (string.IsNullOrEmpty(value12_ma) && string.IsNullOrEmpty(value11) || (!string.IsNullOrEmpty(value13) && string.IsNullOrEmpty(value12_ma)))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt12_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                    // At least one of K and O must be filled; when both are empty, O is marked.
                    if (string.IsNullOrEmpty(value11) && string.IsNullOrEmpty(value13))
                    {
                        sView.SetNodeBackGroundPink(rowStart + i - 1, colCt13_PL_05_3 - 1, valueHoTen, i + 1);
                        backColol = 2;
                    }
                }

                // The same tab-colour rule, applied to tab 3.
                if (backColol == 2)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (backColol == 1)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Xử lý nút bấm trên phụ lục 05-2
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int activeCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iActiveRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int activeSheet = winFpSpread.ActiveSheetIndex;
                // Zero-based row 2, column 3 (cell D3) opens the sheet 2 template workbook.
                if (iActiveRow == 2 && activeCol == 3)
                {
                    ShowBangKe("Bang_Ke_05_2_QTT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

            }
            return;
        }

        #endregion

        #region Hiển thị popup cho ô có hình tam giác
        /// <summary>
        /// Hiển thị form bảng kê hoặc hỏi đáp
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Copies the named workbook from the excel folder under
                // HTKKConfig.INTERFACE_TEMPLATES into the temp folder, overwriting any earlier
                // copy of that name. It then opens the copy with Process.Start, so the copy is
                // what gets opened, not the template.
                string strCurrentDirectory = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, strCurrentDirectory, true);
                System.Diagnostics.Process.Start(strCurrentDirectory);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

                // Any failure, in the copy or in starting the viewer, is logged and shown through
                // frmMessage with code "0433".
                frmMessage frm001 = new frmMessage("0433", "3", "", "Thông báo");
                frm001.ShowDialog();
            }
        }
        #endregion

        #region Xử lý sau khi nhập dữ liệu
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Automatic calculation on the active sheet is off during the batch and is
                // switched back on at the end, so the many cell writes are not each followed by a
                // recalculation.
                winFpSpread.ActiveSheet.AutoCalculation = false;

                int activeSheet = winFpSpread.ActiveSheetIndex;
                // The table is that of the active sheet; the per-row loop further down runs only
                // when that sheet is 1.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[activeSheet];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.ActiveSheet;
                //Tính lại sô tháng PL05_3 trước -> Tính cột 15 trong phụ lúc 05-3

                if ((activeSheet == 1 || activeSheet == 3)
                    && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    // Order matters: sheet 3 month counts are recomputed first, because the sheet
                    // 1 totals below sum those counts (path_16) from the sheet 3 model.
                    int rowStartPL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart;
                    for (int n = 0; n < ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count; n++)
                        this.TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStartPL05_3 + n);
                }

                //Tính lại Cot16 và Tổng số tiền NPT trong phụ lục 05

                if ((activeSheet == 1 || activeSheet == 3)
                && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 0)
                {
                    // Recounts every sheet 1 row with a non-empty E from sheet 3, and writes both
                    // the model and the view because isShowOnSview is true.
                    this.TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }


                if (activeSheet == 1)
                {
                    HTKKCMCRowInfo rowInfo = table.RowsInfo;
                    int row = 0;
                    foreach (HTKKCMCRowValue dongGiaTri in table.RowsValues)
                    {
                        try
                        {
                            bool ct10 = Convert.ToBoolean(sView.Cells[rowStart + row - 1, colCt10_PL_05_1 - 1].Value);
                            bool ct11 = Convert.ToBoolean(sView.Cells[rowStart + row - 1, colCt11_PL_05_1 - 1].Value);
                            double ct23 = Convert.ToDouble(sView.Cells[rowStart + row - 1, colCt22_PL_05_1 - 1].Value);
                            double ct24F = Convert.ToDouble(sView.Cells[rowStart + row - 1, this.colCt24Formualar_PL_05_1 - 1].Value);
                            double ct25F = 0;

                            if (ct10 || ct11)
                            {
                                // Math.Round with zero digits rounds an exact half to the even
                                // neighbour.
                                if (ct24F - ct23 < 0)
                                    ct25F = Math.Round((ct24F - ct23) * (-1), 0);

                            }

                            // AK and AM are written before the lock helpers run, because
                            // TinhChiTieu26_27_PL05_1 reads AK to compute AO.
                            sView.Cells[rowStart + row - 1, this.colCt24_PL_05_1 - 1].Value = ct24F;
                            sView.Cells[rowStart + row - 1, this.colCt25_PL_05_1 - 1].Value = ct25F;

                            LockUnLockCt13_23_05_1(winFpSpread, table, rowStart + row);
                            this.LockUnlockCol24Col25_PL05_1(sView, rowStart + row);
                            this.TinhChiTieu26_27_PL05_1(sView, rowStart + row);
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged with its start row, the BK column, the row
                            // offset and the BK formula, and the loop moves on. The remaining rows
                            // are still processed.
                            string value = "rowStart" + rowStart + "colCt25Formualar_PL_05_1" + colCt25Formualar_PL_05_1 + "_r_" + row + "Formula" + sView.Cells[rowStart + row - 1, this.colCt25Formualar_PL_05_1 - 1].Formula;
                            HTKKFile.Log(value, ex);
                            HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

                        }

                        row++;
                    }
                }
                //Tính lại chỉ tiêu 17 trên tờ khai
                this.SetValueCt17_TK(winFpSpread);
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Gán giá trị cho ô ct17 trên tờ khai bằng giá trị công thức tính toán trên 05-1
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void SetValueCt17_TK(FpSpread winFpSpread)
        {
            try
            {
                // Copies the current value, not the formula, of sheet 1 cell AV_3 into sheet 0
                // cell U_49.
                winFpSpread.Sheets[0].Cells[this.cellCt17_TK[1], cellCt17_TK[0]].Value = winFpSpread.Sheets[1].Cells[this.cellCt17Formualar_TK[1], cellCt17Formualar_TK[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Gán giá trị cho ô ct17  bằng giá trị công thức tính toán trên 05-1
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void SetValueCt17_PL_05_1(FpSpread winFpSpread
                                        , HTKKCMCToKhaiInfo ToKhaiInfo
                                        , int row)
        {
            try
            {
                // A row of 0 or less means every table row; otherwise row is one-based. In both
                // cases W takes the BI value and LockUnLockCot27_PL05_1 re-evaluates AQ from AO.
                if (row <= 0)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        winFpSpread.Sheets[1].Cells[rowStart + i - 1, this.colCt17_PL_05_1 - 1].Value = winFpSpread.Sheets[1].Cells[rowStart + i - 1, this.colCt17Formualar_PL_05_1 - 1].Value;
                        //Làm mới lại điều kiện
                        LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], rowStart + i);
                    }
                }
                else
                {
                    winFpSpread.Sheets[1].Cells[row - 1, this.colCt17_PL_05_1 - 1].Value = winFpSpread.Sheets[1].Cells[row - 1, this.colCt17Formualar_PL_05_1 - 1].Value;
                    //Làm mới lại điều kiện
                    LockUnLockCot27_PL05_1(winFpSpread.Sheets[1], row);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm hỗ trợ tính toán, insert data trên phụ lục 05-1
        /// </summary>
        /// <param name="sView_PL_05_1"></param>
        /// <param name="table_PL05_1"></param>
        /// <param name="table_PL05_3"></param>
        /// <param name="isShowOnSview"></param>
        public void TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(SheetView sView_PL_05_1
                                                                    , HTKKCMCTableInfo table_PL05_1
                                                                    , HTKKCMCTableInfo table_PL05_3
                                                                    , bool isShowOnSview)
        {
            try
            {
                HTKKCMCRowInfo rowInfoPL_05_1 = table_PL05_1.RowsInfo;
                HTKKCMCRowInfo rowInfoPL_05_3 = table_PL05_3.RowsInfo;
                // Positions of ct08, ct16 and path_26 in the sheet 1 model are found by Path. The
                // count is stored into ct16 and the amount into path_26, both as strings.
                int colIndex_ct08_PL_05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int colIndex_ct16_PL_05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "ct16");
                int colIndex_path_26_PL_05_1 = table_PL05_1.RowsInfo.Cells.FindIndex(x => x.Path == "path_26");
                int rowStart_PL_05_1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                int colBG_PL_05_1 = HTKKFile.ColumnLettersToIndex("BF");


                int row = 0;
                // Walks the model rows in order; row counts positions, so the view row is rowStart
                // + row.
                foreach (HTKKCMCRowValue row_PL_05_1 in table_PL05_1.RowsValues)
                {
                    string mst_PL05_1 = row_PL_05_1.RowValue[colIndex_ct08_PL_05_1];
                    // Rows with an empty E are skipped and keep their earlier ct16, path_26, U and
                    // BF values, whereas UpdateToKhaiVaPL05_1 writes 0 for such rows.
                    int rowIndex_PL_05_1 = rowStart_PL_05_1 + row;
                    //Set dòng đầu tiên ban đầu trống 
                    if (!string.IsNullOrEmpty(mst_PL05_1))
                    {
                        //Tính toán
                        int soNguoiPhuThuoc = 0;
                        double tongNPT = this.Cot16VaTongSoTienNPT_PL_05_1(mst_PL05_1, table_PL05_3, ref soNguoiPhuThuoc);
                        //Gán xuống bảng chi tiết
                        row_PL_05_1.RowValue[colIndex_ct16_PL_05_1] = soNguoiPhuThuoc.ToString();
                        row_PL_05_1.RowValue[colIndex_path_26_PL_05_1] = tongNPT.ToString();

                        // When isShowOnSview is false, only the model is updated.
                        if (isShowOnSview)
                        {
                            //Hiển thị lên giao diện
                            sView_PL_05_1.Cells[rowIndex_PL_05_1 - 1, this.colCt16_PL_05_1 - 1].Value = soNguoiPhuThuoc;
                            sView_PL_05_1.Cells[rowIndex_PL_05_1 - 1, colBG_PL_05_1 - 1].Value = tongNPT;
                        }
                    }
                    row++;
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm tính toán giá trị cho cột Tổng số tiền NPT & cột Số người phụ thuộc phụ lục 05-1
        /// </summary>
        /// <param name="mst_PL05_1"></param>
        /// <param name="table_PL05_3"></param>
        /// <param name="soNguoiPhuThuoc"></param>
        public double Cot16VaTongSoTienNPT_PL_05_1(string mst_PL05_1
                                                            , HTKKCMCTableInfo table_PL05_3
                                                            , ref int soNguoiPhuThuoc)
        {
            // Matches sheet 3 model rows by exact, case-sensitive equality of ct08 with the given
            // text, so added spaces or a different case give no match. An empty text would match
            // sheet 3 rows with an empty ct08; every caller here skips that case or writes 0
            // instead.
            try
            {
                //Lấy index ct08 bảng PL05-3
                int colIndex_ct08_PL_05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "ct08");
                int colIndex_path_16_PL_05_3 = table_PL05_3.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                //Lấy các dòng tương đối trong bảng PL05-3
                IEnumerable<HTKKCMCRowValue> rows_PL_05_3 = table_PL05_3.RowsValues.Where(x => x.RowValue[colIndex_ct08_PL_05_3] == mst_PL05_1);

                double ct18 = 0;
                //Tính toán
                foreach (HTKKCMCRowValue row_PL_05_3 in rows_PL_05_3)
                {
                    // path_16 holds the month count written by
                    // TinhCot15VaCot16VaSoTienNPTTuPL_05_3, an empty value counts as 0 months, and
                    // each month adds 4,400,000. Example: matching rows with 12 and 5 months give
                    // 17 × 4,400,000 = 74,800,000.
                    int path_16 = !string.IsNullOrEmpty(row_PL_05_3.RowValue[colIndex_path_16_PL_05_3]) ? Convert.ToInt32(row_PL_05_3.RowValue[colIndex_path_16_PL_05_3]) : 0;
                    ct18 = ct18 + (path_16 * 4400000);
                }

                // The count is the number of matching rows, whatever their months. It is assigned
                // only after the loop, so on an exception the caller's variable keeps its prior
                // value and 0 is returned.
                soNguoiPhuThuoc = rows_PL_05_3.Count();

                return ct18;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }
        /// <summary>
        /// ham tính tháng bắt đầu kết thúc 
        /// </summary>
        /// <param name="tuThang"></param>
        /// <param name="denThang"></param>
        /// <returns></returns>
        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                // Both texts are MM/yyyy, and the result is inclusive. Months 3 to 11 of one year
                // give 11 − 3 + 1 = 9, month 11 to month 2 of the next year gives 12 + 2 − 11 + 1
                // = 4, and equal months give 1. An end before the start gives 0 or less, and
                // either text being empty gives 0.
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang)) return 0;
                // dateTu is parsed from denThang and dateDen from tuThang, so the formula below
                // subtracts the start month from the end month.
                DateTime dateTu = ConvertHelpers.ConvertToDateTime2(denThang, pattern: "MM/yyyy");
                DateTime dateDen = ConvertHelpers.ConvertToDateTime2(tuThang, pattern: "MM/yyyy");
                return ((dateTu.Year - dateDen.Year) * 12 + dateTu.Month) - dateDen.Month + 1;
            }

            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }
        /// <summary>
        /// Hàm tính giá trị cho cột 15 và cột 16 trên phụ lục 05-3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="row"></param>
        public void TinhCot15VaCot16VaSoTienNPTTuPL_05_3(FpSpread winFpSpread
                                                , HTKKCMCToKhaiInfo ToKhaiInfo
                                                , HTKKPeriodInfo PeriodInfo
                                                , int row)
        {
            try
            {
                // Works on one sheet 3 row, given one-based. The row is mapped to a model index
                // first. A row above the table start yields -1, the model lookup then throws, and
                // nothing is written.
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                int rowIndex = GetTableRowIndex(rowStart, row);
                HTKKCMCRowValue rowData = table.RowsValues[rowIndex];

                int colIndexB_Ct07Ma_PL05_3 = HTKKFile.ColumnLettersToIndex("B");
                int colIndexCt11_S_PL_05_3 = HTKKFile.ColumnLettersToIndex("S");
                int colIndexCt14_U_PL_05_3 = HTKKFile.ColumnLettersToIndex("U");
                int colIndexCt26_AK_PL_05_3 = HTKKFile.ColumnLettersToIndex("AK");
                int colIndexCt15_AG_PL_05_3 = HTKKFile.ColumnLettersToIndex("AG");
                int colIndexCt16_AH_PL_05_3 = HTKKFile.ColumnLettersToIndex("AH");
                int colIndexCt16s_AL_PL_05_3 = HTKKFile.ColumnLettersToIndex("AL");

                // The period bounds and the row's S and U months get an "01/" prefix, so every
                // comparison below is between first-of-month dates and works on whole months.
                DateTime dateTu = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, pattern: "dd/MM/yyyy");
                DateTime dateDen = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, pattern: "dd/MM/yyyy");

                // S and U are read from the view, so they reflect what is shown even where the
                // model has not been synced.
                string valueCt11_S = sView.Cells[row - 1, colIndexCt11_S_PL_05_3 - 1].Text.Trim();
                string valueCt14_U = sView.Cells[row - 1, colIndexCt14_U_PL_05_3 - 1].Text.Trim();

                DateTime dateCt11 = ConvertHelpers.ConvertToDateTime2("01/" + valueCt11_S, pattern: "dd/MM/yyyy");
                DateTime dateCt14 = ConvertHelpers.ConvertToDateTime2("01/" + valueCt14_U, pattern: "dd/MM/yyyy");

                // Nothing is written unless both S and U are filled. A row missing either one
                // keeps its earlier AK, AL, AG and AH values and model entries.
                if (!string.IsNullOrEmpty(valueCt11_S) && !string.IsNullOrEmpty(valueCt14_U))
                {
                    // AK gets the inclusive month count from S to U, and AL that count ×
                    // 4,400,000. Example: S in month 2 and U in month 7 of one year give 6 and
                    // 26,400,000.
                    int soThang = TinhSoThang(valueCt11_S, valueCt14_U);
                    sView.Cells[row - 1, colIndexCt26_AK_PL_05_3 - 1].Value = soThang;
                    sView.Cells[row - 1, colIndexCt16s_AL_PL_05_3 - 1].Value = soThang * 4400000;
                    // A flag is 1 when its month falls before the period start or after the period
                    // end. Example: for a period of months 1 to 12, S in month 3 gives AG = 0, and
                    // U in month 1 of the following year gives AH = 1.
                    int iValidateTungay = DateTime.Compare(dateCt11, dateTu) < 0 || DateTime.Compare(dateDen, dateCt11) < 0 ? 1 : 0;
                    sView.Cells[row - 1, colIndexCt15_AG_PL_05_3 - 1].Value = iValidateTungay;
                    int iValidateTungay2 = DateTime.Compare(dateCt14, dateTu) < 0 || DateTime.Compare(dateDen, dateCt14) < 0 ? 1 : 0;
                    sView.Cells[row - 1, colIndexCt16_AH_PL_05_3 - 1].Value = iValidateTungay2;

                    int indexHidden15 = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_14");
                    int indexHidden16 = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_15");
                    int indexHidden16s = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_16");
                    // In the model, path_15 receives the S flag (the AG value), path_14 the U flag
                    // (the AH value), and path_16 the month count that
                    // Cot16VaTongSoTienNPT_PL_05_1 sums.
                    rowData.RowValue[indexHidden16] = iValidateTungay.ToString();
                    rowData.RowValue[indexHidden15] = iValidateTungay2.ToString();
                    rowData.RowValue[indexHidden16s] = soThang.ToString();


                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Bug công thức chỉ tiêu 27 trên table phán lục 05-1
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        public void LockUnLockCot27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int colIndexCt26_Kiem_AO = HTKKFile.ColumnLettersToIndex("AO");
                int colIndexCt26_Ct27_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                // Reads AO. A value strictly between 0 and 50,000 calls LockUnLockCol2 on AQ with
                // false, false, and anything else with true, true; the value passed is always
                // false. The upper bound here is exclusive, so AO = 50,000 takes the second
                // branch, while TinhChiTieu26_27_PL05_1 counts 50,000 as inside its range.
                double ct26Kiem = Convert.ToDouble(sView.Cells[row - 1, colIndexCt26_Kiem_AO - 1].Value);
                if (ct26Kiem < 50000 && ct26Kiem > 0)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_Ct27_AQ, false, false, false);
                }
                else
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_Ct27_AQ, true, true, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm Check Bug cột 24 và cột 25 trên bảng PL 05_1
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        public void LockUnlockCol24Col25_PL05_1(SheetView sView, int row)
        {
            try
            {
                int colIndexCt13_I = HTKKFile.ColumnLettersToIndex("I");
                int colIndexCt15_K = HTKKFile.ColumnLettersToIndex("K");
                int colIndexCt26_AK = HTKKFile.ColumnLettersToIndex("AK");
                int colIndexCt27_AM = HTKKFile.ColumnLettersToIndex("AM");

                bool valueU10 = Convert.ToBoolean(sView.Cells[row - 1, colIndexCt13_I - 1].Value);
                bool valueU11 = Convert.ToBoolean(sView.Cells[row - 1, colIndexCt15_K - 1].Value);

                if (valueU10 && !valueU11)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_AK, true, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt27_AM, true, false, 0);
                }
                else if ((!valueU10 && valueU11) || (valueU10 && valueU11))
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_AK, false, false, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt27_AM, false, false, 0);
                }
                else if (!valueU10 && !valueU11)
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_AK, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt27_AM, true, true, 0);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_AK, true, true, 0);
                    GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt27_AM, true, true, 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Clear data
        /// <summary>
        /// ClearData_1, UpdateFormula_1, Refresh_1 and their sheet 3 counterparts all rerun
        /// UpdateToKhaiVaPL05_1, which recomputes sheet 3 and then sheet 1.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            this.UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Always returns true; failures inside UpdateToKhaiVaPL05_1 are logged there and never
        /// reach the result.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            this.UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);

            return true;
        }
        /// <summary>
        /// Takes the model from the _ToKhaiInfo field, so it depends on AutoBindData_0 having run.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            this.UpdateToKhaiVaPL05_1(winFpSpread, this._ToKhaiInfo);
        }
        /// <summary>
        /// Sheet 2 has no derived values here: ClearData_2 and Refresh_2 do nothing, and
        /// UpdateFormula_2 only returns true.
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
        /// Khi nhấn vào PL05-1 thì tính toán lại
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            this.UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Same as UpdateFormula_1: recomputes sheets 3 and 1 and returns true.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            //Update toan bo chi tieu toan bo file

            this.UpdateToKhaiVaPL05_1(winFpSpread, ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Same as Refresh_1, using the stored model.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            this.UpdateToKhaiVaPL05_1(winFpSpread, this._ToKhaiInfo);
        }

        /// <summary>
        /// Update giá trị trên sheet PL05-01, chỉ tiêu 17, tk 17
        /// Update giá trị trên sheet PL05-3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void UpdateToKhaiVaPL05_1(FpSpread winFpSpread
                                        , HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //Update giá trị trên sheet PL05-3
                HTKKCMCTableInfo table_PL05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                // Sheet 3 rows are recomputed first, using the stored _PeriodInfo, so the sheet 1
                // totals below sum fresh month counts.
                int rowStart_PL05_3 = table_PL05_3.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_3.RowsValues.Count; i++)
                    this.TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, this._PeriodInfo, rowStart_PL05_3 + i);

                // Update giá trị trên sheet PL05-01
                HTKKCMCTableInfo table_PL05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                int soThang = TinhSoThang(this._PeriodInfo.TuThang, this._PeriodInfo.DenThang);

                int rowStart_PL05_1 = table_PL05_1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_PL05_1.RowsValues.Count; i++)
                {
                    //Tính giá trị cột 16 và Tổng số tiền NPT trên Phụ lục 05-01
                    int nguoiphuthuoc = 0;
                    // Unlike TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3, this reads the key
                    // from the view and writes only to the view. An empty key writes 0 to U and
                    // BF.
                    string valueMST = sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colCt08_PL_05_1 - 1].Text.Trim();
                    double total = this.Cot16VaTongSoTienNPT_PL_05_1(valueMST, ToKhaiInfo.SheetInfos[3].Tables[0], ref nguoiphuthuoc);
                    sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colCt16_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueMST) ? 0 : nguoiphuthuoc;
                    sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colTongGiaTriNPT_PL_05_1 - 1].Value = string.IsNullOrEmpty(valueMST) ? 0 : total;
                    //Tinh chi tieu 17 tren PL05-1
                    this.SetValueCt17_PL_05_1(winFpSpread, ToKhaiInfo, rowStart_PL05_1 + i);
                    //Tính chỉ tiêu 24, chỉ tiêu 25, bug locked chỉ tiêu 26 & chỉ tiêu 27
                    double ct16 = Convert.ToDouble(sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colBieuThucLuyTien_PL_05_1 - 1].Value);
                    sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colCt24_PL_05_1 - 1].Value = sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colCt24Formualar_PL_05_1 - 1].Value;
                    sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colCt25_PL_05_1 - 1].Value = sView_PL_05_1.Cells[rowStart_PL05_1 + i - 1, this.colCt25Formualar_PL_05_1 - 1].Value;

                    // LockUnLockCt13_23_05_1 is not part of this pass, so O and AI keep their lock
                    // state. TinhChiTieu26_27_PL05_1 runs after SetValueCt17_PL_05_1 and sets AQ
                    // from a freshly computed AO, so it is the last call applied to AQ.
                    this.LockUnlockCol24Col25_PL05_1(winFpSpread.Sheets[1], rowStart_PL05_1 + i);
                    this.TinhChiTieu26_27_PL05_1(winFpSpread.Sheets[1], rowStart_PL05_1 + i);
                }

                this.SetValueCt17_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Các hàm bổ trợ/xử lý công thức sự kiện
        /// <summary>
        /// Hàm xử lý lấy index thực tế trong table
        /// </summary>
        /// <param name="startRow"></param>
        /// <param name="iRow"></param>
        /// <returns></returns>
        public int GetTableRowIndex(int startRow, int iRow)
        {
            // Turns a one-based view row into a zero-based model index by subtracting the table's
            // start row. Example: start 10 and row 12 give 2. Any row above the start gives -1.
            return ((iRow - startRow) >= 0) ? (iRow - startRow) : -1;
        }
        /// <summary>
        /// Xử lý lock/unlock ct13, ct23 của phụ lục 05-1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="table"></param>
        /// <param name="row"></param>
        public void LockUnLockCt13_23_05_1(FpSpread winFpSpread
                                            , HTKKCMCTableInfo table
                                            , int row)
        {
            try
            {
                SheetView sView_PL_05_1 = winFpSpread.Sheets[1];
                SheetView sView0 = winFpSpread.Sheets[0];
                int[] cellY_7 = GeneralFunctions.ArrayCellId("Y_7");

                int colIndexCt13_O = HTKKFile.ColumnLettersToIndex("O");
                int colIndexCt15_AI = HTKKFile.ColumnLettersToIndex("AI");
                int colIndexCt26_AO = HTKKFile.ColumnLettersToIndex("AO");
                int colIndexCt27_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int ct26 = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct26");

                bool locked;
                // The sheet 0 tick at Y_7 decides the state. Ticked passes false, false for O and
                // AI, and unticked passes true, true; an empty cell counts as unticked.
                if (Convert.ToBoolean(sView0.Cells[cellY_7[1], cellY_7[0]].Value))
                    locked = false;
                else locked = true;
                int rowStart = table.Location.DataLocationTemplateRowStart;
                // A negative row applies this to every table row; otherwise it applies only to the
                // given one-based row. That row must map to an existing model row, because the
                // lookup below throws for an index outside RowsValues and the catch then skips
                // both calls.
                if (row < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        GeneralFunctions.LockUnLockCol2(sView_PL_05_1, rowStart + i, colIndexCt13_O
                                                    , locked
                                                    , locked
                                                    , 0);

                        GeneralFunctions.LockUnLockCol2(sView_PL_05_1, rowStart + i, colIndexCt15_AI
                                                    , locked
                                                    , locked
                                                    , 0);
                    }
                }
                else
                {
                    int tableRowIndex = GetTableRowIndex(rowStart, row);
                    HTKKCMCRowValue rowData = table.RowsValues[tableRowIndex];

                    GeneralFunctions.LockUnLockCol2(sView_PL_05_1, row, colIndexCt13_O
                                                    , locked
                                                    , locked
                                                    , 0);

                    GeneralFunctions.LockUnLockCol2(sView_PL_05_1, row, colIndexCt15_AI
                                                    , locked
                                                    , locked
                                                    , 0);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Xử lý sau khi nhập XML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Always works on sheets 1 and 3 whichever sheet is active, but switches
                // AutoCalculation off and on for the active sheet only.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int activeSheet = 1;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[activeSheet];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.Sheets[activeSheet];

                //Tính các cột 16
                HTKKCMCTableInfo table0 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart0 = table0.Location.DataLocationTemplateRowStart;
                // Month counts for all sheet 3 rows come first, using the PeriodInfo parameter,
                // because the totals below sum them.
                for (int i = 0; i < table0.RowsValues.Count; i++)
                    this.TinhCot15VaCot16VaSoTienNPTTuPL_05_3(winFpSpread, ToKhaiInfo, PeriodInfo, rowStart0 + i);

                //Tính lại Cot16 và Tổng số tiền NPT trong phụ lục 05

                if (activeSheet == 1 && ToKhaiInfo.SheetInfos[3] != null
                && ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 1)
                {
                    // Runs when sheet 3 holds at least two model rows, whereas FinishImportExcel
                    // needs only one.
                    this.TinhLaiCot16VaTongSoTienNPTPhuLuc05_1TuPhuLuc05_3(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[0], ToKhaiInfo.SheetInfos[3].Tables[0], true);
                }
                for (int s = 0; s < ToKhaiInfo.SheetInfos.Count - 1; s++)
                {
                    // Re-indexes each sheet from 0 up to, but not including, the last entry of
                    // SheetInfos. With four entries, that means sheets 0 to 2.
                    GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[s], ToKhaiInfo.SheetInfos[s]);
                }
                winFpSpread.ActiveSheet.AutoCalculation = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void TinhChiTieu26_27_PL05_1(SheetView sView, int row)
        {
            try
            {
                int colIndexCt22_AG = HTKKFile.ColumnLettersToIndex("AG");
                int colIndexCt26_AK = HTKKFile.ColumnLettersToIndex("AK");
                int colIndexCt26_kiem_AO = HTKKFile.ColumnLettersToIndex("AO");
                int colIndexCt26_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                // AO = AK − AG when positive, otherwise 0, rounded by Convert.ToInt64, which sends
                // an exact half to the even neighbour. When 0 < AO ≤ 50,000, AQ gets lockCt27 =
                // false and keeps its current tick as the value; otherwise it gets true, true and
                // the value false. Example: AK 1,030,000 and AG 1,000,000 give AO 30,000 and keep
                // the tick, while AK 1,100,000 gives AO 100,000 and passes false.
                double value22 = Convert.ToDouble(sView.Cells[row - 1, colIndexCt22_AG - 1].Value);
                double value26 = Convert.ToDouble(sView.Cells[row - 1, colIndexCt26_AK - 1].Value);
                long ct26_kiem = 0;
                if ((value26 - value22) > 0)
                {
                    ct26_kiem = Convert.ToInt64(value26 - value22);
                }
                sView.Cells[row - 1, colIndexCt26_kiem_AO - 1].Value = ct26_kiem;
                bool lockCt27 = !(ct26_kiem > 0 && ct26_kiem <= 50000);
                bool value27 = (ct26_kiem > 0 && ct26_kiem <= 50000) && Convert.ToBoolean(sView.Cells[row - 1, colIndexCt26_AQ - 1].Value);
                GeneralFunctions.LockUnLockCol2(sView, row, colIndexCt26_AQ, lockCt27, lockCt27, value27);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }

}
