/*
 * Runs the list sheet at index 1 and the summary sheet at index 0 of an e-commerce revenue
 * declaration in a FarPoint spread. When a row on sheet 1 is edited, two tax amounts and their sum
 * are worked out from the row's revenue and group code, the row is copied into the sheet model,
 * and the current page is redrawn. tinhTong_Pl01_1 rebuilds sixteen group totals in sheet 1's
 * static cells from every stored row. tinhTk copies those totals, plus four grand totals, into
 * sheet 0's model and cells. Validation, imports and paging all go through these same total and
 * page-display helpers, and the dataChange flag tells a switch to sheet 0 whether the summary must
 * be rebuilt.
 */
#region NAMESPACES
using System;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
#endregion

namespace TAX.HTKK.Business
{
    /// <summary>
    /// All fields are per instance. Paging state (_page, _pageSize, _totalPage, dataInfoOld) lives
    /// in GeneralFunctions and is shared with its display helpers, so every handler here reads and
    /// writes that shared state.
    /// </summary>
    public class EcommerceRevenueSheet2
    {
        #region Variables
        //Tk
        string tk_pathCt04_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct09";
        /// <summary>
        /// Summary-sheet paths come in blocks of five, starting with tk_pathCt04_1 just above. In
        /// tinhTk, each of the first four takes one group total from sheet 1, and the fifth, a
        /// TongCong path, takes the sum of those four.
        /// </summary>
        string tk_pathCt04_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct10";
        string tk_pathCt04_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct11";
        string tk_pathCt04_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct12";
        /// <summary>
        /// Fifth path of the first block: tinhTk writes ct04_1 + ct04_2 + ct04_3 + ct04_4 here
        /// instead of copying a group total.
        /// </summary>
        string tk_pathCt04_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_1";
        /// <summary>
        /// Block fed from sheet 1's ct14 group totals; its fifth member is ct13_2.
        /// </summary>
        string tk_pathCt05_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct09";
        string tk_pathCt05_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct10";
        string tk_pathCt05_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct11";
        string tk_pathCt05_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct12";
        string tk_pathCt05_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_2";
        /// <summary>
        /// Block fed from sheet 1's ct15 group totals; its fifth member is ct13_3.
        /// </summary>
        string tk_pathCt06_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct09";
        string tk_pathCt06_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct10";
        string tk_pathCt06_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct11";
        string tk_pathCt06_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct12";
        string tk_pathCt06_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_3";
        /// <summary>
        /// Block fed from sheet 1's ct16 group totals; its fifth member is ct13_4.
        /// </summary>
        string tk_pathCt07_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct09";
        string tk_pathCt07_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct10";
        string tk_pathCt07_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct11";
        string tk_pathCt07_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct12";
        string tk_pathCt07_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_4";

        string pathTable0 = "PLuc_01_1_BK_CNKD_TMDT/BKeCNKD-NguoiVN/CTietCNKD";
        /// <summary>
        /// Per-row cell paths, matched against tableInfo.RowsInfo.Cells[].Path to find column
        /// positions within each stored row. Separately from these, validation and import treat
        /// RowValue[0] as the row's sequence number.
        /// </summary>
        string pl01_1_pathCt01 = "path_stt";
        string pl01_1_pathCt02 = "ct02";

        string pl01_1_pathCt04 = "ct04";
        string pl01_1_pathCt05 = "ct05";
        string pl01_1_pathCt06 = "ct06";
        string pl01_1_pathCt07 = "ct07";
        /// <summary>
        /// ct08_ma holds the group code that tinhTong_Pl01_1 compares with the four MA_NHOM_NGANH
        /// codes. When it is missing, validation marks the error on the ct08_ten column.
        /// </summary>
        string pl01_1_pathCt08Ma = "ct08_ma";
        string pl01_1_pathCt08Ten = "ct08_ten";
        /// <summary>
        /// Document-type code; its value decides which ct06 format check runs in Validate_1.
        /// </summary>
        string pl01_1_pathMaGiayTo = "ma_giayto";
        string pl01_1_pathTenGiayTo = "ten_giayto";
        string pl01_1_pathCt09 = "ct09";

        /// <summary>
        /// Group-total static cells on sheet 1. Row column ct09 adds into ct13, ct10 into ct14,
        /// ct11 into ct15 and ct12 into ct16, each split into four cells by the row's group code.
        /// </summary>
        string pl01_1_pathTotal09_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct13";
        string pl01_1_pathTotal09_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct13";
        string pl01_1_pathTotal09_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct13";
        string pl01_1_pathTotal09_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct13";

        string pl01_1_pathCt10 = "ct10";
        string pl01_1_pathTotal10_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct14";
        string pl01_1_pathTotal10_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct14";
        string pl01_1_pathTotal10_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct14";
        string pl01_1_pathTotal10_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct14";

        string pl01_1_pathCt11 = "ct11";
        string pl01_1_pathTotal11_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct15";
        string pl01_1_pathTotal11_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct15";
        string pl01_1_pathTotal11_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct15";
        string pl01_1_pathTotal11_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct15";

        string pl01_1_pathCt12 = "ct12";
        string pl01_1_pathTotal12_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct16";
        string pl01_1_pathTotal12_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct16";
        string pl01_1_pathTotal12_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct16";
        string pl01_1_pathTotal12_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct16";

        /// <summary>
        /// Last column passed to every showPageLargeData1 call for this sheet.
        /// </summary>
        string pl01_1_nameColEnd = "AC";

        #endregion

        #region Declare
        /// <summary>
        /// Group codes are compared as exact strings, so "1" would not match "01". A value matching
        /// none of them leaves the two tax cells unchanged in CellChange_1 and adds to no total in
        /// tinhTong_Pl01_1.
        /// </summary>
        private string MA_NHOM_NGANH_MA_HANG_HOA = "01";
        private string MA_NHOM_NGANH_MA_DICH_VU = "02";
        private string MA_NHOM_NGANH_MA_VAN_TAI = "03";
        private string MA_NHOM_NGANH_MA_KHAC = "04";
        /// <summary>
        /// Document-type codes tested in Validate_1. Under MA_LOAI_GIAY_TO_MST, ct06 goes through
        /// ValidateBase.CheckMaSoThueCCCD; under MA_LOAI_GIAY_TO_CCCD, it must be exactly 12
        /// characters long.
        /// </summary>
        private string MA_LOAI_GIAY_TO_MST = "1000";
        private string TEN_LOAI_GIAY_TO_MST = "Mã sô thuế";
        private string MA_LOAI_GIAY_TO_CCCD = "2080";
        private string TEN_LOAI_GIAY_TO_CCCD = "CCCD";
        /// <summary>
        /// Set by any edit or import and cleared at the start of full validation.
        /// SheetTabChange_0 uses it to decide whether the summary must be rebuilt.
        /// </summary>
        bool dataChange = false;

        #endregion

        /// <summary>
        /// Sheet 0 gets no binding work here; its cells are written by tinhTk.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the method name and swallowed, so the caller sees no
                // failure; every handler in this class except tinhTk and UpdateFormula_1 follows
                // this pattern.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        //Pl01-1
        #region private data 
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 1 is hard-wired. Its data lives in ToKhaiInfo.SheetInfos[1] and is drawn
                // one page at a time from that model.
                SheetView sView = winFpSpread.Sheets[1];
                sView.OperationMode = OperationMode.Normal;

                // Button placed at row 3, column 2. ButtonClick_1 reacts to the active cell at
                // zero-based row 2, column 1.
                GeneralFunctions.setButton(sView, 3, 2, "Tải bảng kê");

                var sheetIndex = 1;
                var sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                var tableInfo = sheetInfo.Tables[0];
                // countData is passed as the sheet index to showPageLargeData1, so it must stay 1
                // while the list lives on sheet 1.
                var countData = 1;

                // Resets the shared page state so the sheet opens on page 0, not on whatever page
                // the shared state last held.
                GeneralFunctions._page = 0;
                GeneralFunctions.dataInfoOld = null;

                GeneralFunctions.showPageLargeData1(winFpSpread, countData, sheetInfo, GeneralFunctions._page, pl01_1_nameColEnd, "P2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Các sự kiện
        #region Sự kiện thay đổi ô

        /// <summary>
        /// Edits on sheet 0 trigger no recalculation; its values come only from tinhTk.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        #region Pl01-1
        /// <summary>
        /// Recomputes one edited row of sheet 1. iRow and iCol are one-based: every cell access
        /// subtracts 1, and iCol is compared directly with column numbers from
        /// ColumnLettersToIndex, which are also used with a -1.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Set before the F5/F6 early return, so even those key paths make the next switch
                // to sheet 0 rebuild the summary.
                dataChange = true;

                // With F5 or F6 as the last key, the row is neither recalculated nor copied to the
                // model here.
                if (GeneralFunctions.KEY_PRESS == Keys.F5 || GeneralFunctions.KEY_PRESS == Keys.F6)
                    return;



                var sheetIndex = 1;
                var sheetView = winFpSpread.Sheets[sheetIndex];
                var sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                HTKKCMCTableInfo tableInfo = null;

                // Page size is worked out once and cached in GeneralFunctions; zero means it has
                // not been computed yet. Validate_1 uses the same guard.
                if (GeneralFunctions._pageSize == 0)
                    GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sheetInfo, "P2");

                // Converts the on-screen row into a position within the whole data set. Example:
                // page 2, page size 50 and iRow 7 give 107, which timBangBatDauSView maps to a
                // table index.
                var iRowSheet = GeneralFunctions._page * GeneralFunctions._pageSize + (int)iRow;

                // A negative index means the position is in no table, and the edit is ignored.
                var tableIndex = GeneralFunctions.timBangBatDauSView(sheetInfo, iRowSheet);
                if (tableIndex >= 0)
                    tableInfo = sheetInfo.Tables[tableIndex];
                if (tableInfo == null)
                    return;


                // Fixed column letters for this layout; changing the sheet template means changing
                // them here. The group code is read from column Y (ct08_ten), while iCol is
                // checked against column M (ct08_ma).
                int ct08_ma = HTKKFile.ColumnLettersToIndex("M");
                int ct08_ten = HTKKFile.ColumnLettersToIndex("Y");
                int ct05 = HTKKFile.ColumnLettersToIndex("L");
                int ct09 = HTKKFile.ColumnLettersToIndex("P");
                int col10 = HTKKFile.ColumnLettersToIndex("Q");
                int col11 = HTKKFile.ColumnLettersToIndex("R");
                int col12 = HTKKFile.ColumnLettersToIndex("U");

                string nganh = "";

                // An empty group cell means no rate can apply, so the row is only copied to the
                // model; totals are not recomputed and the page is not redrawn.
                var nganhValue = sheetView.Cells[(int)iRow - 1, ct08_ten - 1].Value;
                if (nganhValue != null && !string.IsNullOrEmpty(nganhValue.ToString()))
                    nganh = nganhValue.ToString().Trim();
                else
                {
                    GeneralFunctions.UpdateFromSViewToSInfoLarge(sheetView, (int)iRow, -1, tableInfo.RowsInfo, sheetInfo, tableIndex);
                    return;
                }

                // Convert.ToBoolean on the raw cell value; an empty (null) cell gives false, so
                // the lower rate table below applies.
                var _ct05 = Convert.ToBoolean(sheetView.Cells[(int)iRow - 1, ct05 - 1].Value);
                var _ct09 = Convert.ToDouble(sheetView.Cells[(int)iRow - 1, ct09 - 1].Value);

                Cell curCell = null;
                curCell = sheetView.Cells[(int)iRow - 1, col10 - 1];
                // Column Q depends only on the group code and revenue, so it is redone only when M
                // or P changes. Example: revenue 1,000,000 gives 10,000 for code 01, 50,000 for 02
                // and 04, and 30,000 for 03; results are rounded to whole numbers.
                if (iCol == ct08_ma || iCol == ct09)
                {
                    if (nganh == MA_NHOM_NGANH_MA_HANG_HOA)
                        curCell.Value = Math.Round(_ct09 * 0.01, 0);
                    if (nganh == MA_NHOM_NGANH_MA_DICH_VU)
                        curCell.Value = Math.Round(_ct09 * 0.05, 0);
                    if (nganh == MA_NHOM_NGANH_MA_VAN_TAI)
                        curCell.Value = Math.Round(_ct09 * 0.03, 0);
                    if (nganh == MA_NHOM_NGANH_MA_KHAC)
                        curCell.Value = Math.Round(_ct09 * 0.05, 0);
                }

                // Column R also depends on the checkbox in column L, so a change there redoes it
                // too.
                curCell = sheetView.Cells[(int)iRow - 1, col11 - 1];
                if (iCol == ct08_ma || iCol == ct05 || iCol == ct09)
                {
                    // Unchecked L: revenue 1,000,000 gives 5,000 for code 01, 20,000 for 02 and
                    // 04, and 15,000 for 03.
                    if (_ct05 == false)
                    {
                        if (nganh == MA_NHOM_NGANH_MA_HANG_HOA)
                            curCell.Value = Math.Round(_ct09 * 0.005, 0);
                        if (nganh == MA_NHOM_NGANH_MA_DICH_VU)
                            curCell.Value = Math.Round(_ct09 * 0.02, 0);
                        if (nganh == MA_NHOM_NGANH_MA_VAN_TAI)
                            curCell.Value = Math.Round(_ct09 * 0.015, 0);
                        if (nganh == MA_NHOM_NGANH_MA_KHAC)
                            curCell.Value = Math.Round(_ct09 * 0.02, 0);
                    }
                    // Checked L: the same revenue gives 10,000 for code 01, 50,000 for 02 and 04,
                    // and 20,000 for 03.
                    if (_ct05 == true)
                    {
                        if (nganh == MA_NHOM_NGANH_MA_HANG_HOA)
                            curCell.Value = Math.Round(_ct09 * 0.01, 0);
                        if (nganh == MA_NHOM_NGANH_MA_DICH_VU)
                            curCell.Value = Math.Round(_ct09 * 0.05, 0);
                        if (nganh == MA_NHOM_NGANH_MA_VAN_TAI)
                            curCell.Value = Math.Round(_ct09 * 0.02, 0);
                        if (nganh == MA_NHOM_NGANH_MA_KHAC)
                            curCell.Value = Math.Round(_ct09 * 0.05, 0);
                    }
                }

                // Column U is Q + R, rounded. It is refreshed for any edit at or right of column
                // M, so it also follows a hand edit of Q or R. Example: 10,000 + 5,000 gives
                // 15,000.
                if (iCol >= ct08_ma)
                    sheetView.Cells[(int)iRow - 1, col12 - 1].Value = Math.Round(Convert.ToDouble(sheetView.Cells[(int)iRow - 1, col10 - 1].Value) + Convert.ToDouble(sheetView.Cells[(int)iRow - 1, col11 - 1].Value), 0);

                // Copies the whole visible row back into the sheet model before totals are summed,
                // because tinhTong_Pl01_1 reads only the model, never the spread cells.
                GeneralFunctions.UpdateFromSViewToSInfoLarge(sheetView, (int)iRow, -1, tableInfo.RowsInfo, sheetInfo, tableIndex);

                // Group totals are recomputed only when the current page shows the footer. On
                // other pages the footer is rebuilt later by UpadatePage_1 or UpdateFormula_1.
                if (GeneralFunctions.dataInfoOld.showFooter)
                    tinhTong_Pl01_1(ToKhaiInfo);

                // Redraws the current page from the model so the updated row and any footer totals
                // appear.
                GeneralFunctions.showPageLargeData1(winFpSpread, sheetIndex, sheetInfo, GeneralFunctions._page, pl01_1_nameColEnd, "P2");

                // Reapplies error highlighting, which the redraw would otherwise leave out for
                // this page.
                GeneralFunctions.showRowsErrorLarge(sheetView);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        #endregion


        #endregion

        #region Sự kiện bấm nút sang mẫu khác
        /// <summary>
        /// Sự kiện cho nút "Tải bảng kê"
        /// </summary>

        #region button

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The active cell, not idxRow or idxCol, decides which button was pressed.
                var ActiveColIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                var ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;

                // The template opens only when the active cell is the button placed by
                // AutoBindData_1; any other active cell makes the click do nothing.
                if (ActiveRowIndex == 2 && ActiveColIndex == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_TMDT.xlsx");
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        #endregion
        #endregion

        #region Thẩm định nội bộ

        #region validate toàn bộ tờ khai
        /// <summary>
        /// Full check of the declaration: rebuilds the summary, validates every row of sheet 1, and
        /// returns false when tab 0 or tab 1 is pink. levelWarning maps tab index to level (1
        /// yellow, 2 pink). It is applied to the tabs only after the result is fixed, so it changes
        /// colours but never the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Cleared first, so a validated declaration needs no summary rebuild on the next
                // tab switch until an edit or import sets the flag again.
                dataChange = false;
                // Empties the error log that Validate_1 fills through LogErrorBigData, so only
                // errors from this run are listed.
                HTKKFile.deleteLogErrorBigData();

                // Kết quả trả về chung cho các sheet
                bool result = true;

                // Tính toán lại dữ liệu chỉ tiêu tổng hợp 
                // Tính toán lại tờ tổng hợp
                tinhTk(winFpSpread, ToKhaiInfo);

                // Thẩm định toàn bộ 
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Tabs 0 and 1 decide the return value. The seller sheet's own colour is set inside
                // Validate_1.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    result = false;

                // Xét toàn bộ level warning xem có sheet nào bị lỗi để thông qua hàm tổng
                int key, value;
                foreach (KeyValuePair<int, int> keyValue in levelWarning)
                {
                    key = keyValue.Key;
                    value = keyValue.Value;
                    // Pink always overrides. Yellow replaces only white, so a tab that is already
                    // pink or yellow keeps its colour.
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else
                    if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Any exception counts as failed validation.
                return false;
            }
        }
        #endregion
        #region Pl01-1
        /// <summary>
        /// Validates every stored row of every sheet-1 table, not just the visible page. Each
        /// failure appends four strings after the row's data columns: "error", the column index
        /// from the cell template, the message, and the level ("2" for errors, "1" for the ct09
        /// warning). The sort below reads the first of these groups.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                // level warning: 1- Yellow, 2 - Red
                var level = 0;
                // Starts from any level the caller already recorded for tab 1, and later rows can
                // only raise it. The level is not reset between tables.
                levelWarning.TryGetValue(1, out level);

                var sheetIndex = 1;
                var sheetView = winFpSpread.Sheets[sheetIndex];
                var sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // A missing sheet model leaves the tab colour and the page untouched.
                if (sheetInfo == null) return;

                if (GeneralFunctions._pageSize == 0)
                    GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sheetInfo, "P2");

                // Holds the index of the first table that contains a level-2 error, or -1 if none;
                // it decides which page is shown afterwards.
                var iRowSheet = -1;

                // Duyệt các bảng
                var index = 0;
                foreach (var tableInfo in sheetInfo.Tables)
                {
                    Func<HTKKCMCRowValue, bool> predicate = null;
                    var cells = tableInfo.RowsInfo.Cells;

                    // Label for the error log: the first table is one part, and every later table
                    // is the other.
                    var partSheet = index == 0 ? "Mục I" : "Mục II";
                    // Column positions are looked up by path in each table's cell definitions. A
                    // missing path gives -1, and the row access below then throws, ending the
                    // whole validation in the catch.
                    var ct01 = cells.FindIndex(x => x.Path == pl01_1_pathCt01);
                    var ct02 = cells.FindIndex(x => x.Path == pl01_1_pathCt02);
                    var ct04 = cells.FindIndex(x => x.Path == pl01_1_pathCt04);
                    var ct05 = cells.FindIndex(x => x.Path == pl01_1_pathCt05);
                    var ct06 = cells.FindIndex(x => x.Path == pl01_1_pathCt06);
                    var ct07 = cells.FindIndex(x => x.Path == pl01_1_pathCt07);
                    var ct08_ma = cells.FindIndex(x => x.Path == pl01_1_pathCt08Ma);
                    var ct08_ten = cells.FindIndex(x => x.Path == pl01_1_pathCt08Ten);
                    var ct09 = cells.FindIndex(x => x.Path == pl01_1_pathCt09);
                    var ct10 = cells.FindIndex(x => x.Path == pl01_1_pathCt10);
                    var ct11 = cells.FindIndex(x => x.Path == pl01_1_pathCt11);
                    var ct_magiayto = cells.FindIndex(x => x.Path == pl01_1_pathMaGiayTo);
                    var ct_tengiayto = cells.FindIndex(x => x.Path == pl01_1_pathTenGiayTo);

                    var coutt_valid = new System.Text.StringBuilder();
                    // Message texts are read from the sheet by cell id. ctieu04 is appended to a
                    // column name for empty-field errors, and strCheck is appended for the ct09
                    // warning.
                    var ctieu04 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_12"));
                    var ctieu_MaSoThue = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_13"));
                    var ctieu_CCCD = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_14"));
                    var strCheck = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_15"));

                    var templateRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                    for (var i= 0; i < tableInfo.RowsValues.Count; i++) 
                    {
                        var rowData = tableInfo.RowsValues;
                        var row = rowData[i];
                        // Cuts the row back to its data columns, dropping markers appended by an
                        // earlier validation so they do not pile up on each run.
                        row.RowValue = row.RowValue.GetRange(0, cells.Count);
                        var rowValue = row.RowValue;
                        var items = rowValue.Take(tableInfo.RowsInfo.Cells.Count).ToList();

                        // Nếu là dòng đầu tiên và nguyên dòng dữ liệu không không có gì sẽ bỏ qua không validate
                        if (i == 0 && tableInfo.RowsValues.Count == 1)
                        {
                            // Only for a table holding a single row: the ct05 flag is normalised
                            // to "true" or "false", and if the row holds no data it is skipped, so
                            // an untouched empty table raises no errors.
                            rowValue[ct05] = rowValue[ct05] == "1" || rowValue[ct05] == "true" ? "true" : "false";
                            if (!GeneralFunctions.checkHaveNewDataOfTable(tableInfo.RowsInfo, rowValue))
                            {
                                // break là thoát khỏi vòng lặp nên cứ để continue
                                // Vì không sử dụng tableInfo.RowsValues.RemoveAt(i);  xóa dòng rồi chạy, nên phải dùng continue
                                continue;
                            }
                        }

                        var value_ct01 = rowData[i].RowValue[ct01];
                        var value_ct02 = rowData[i].RowValue[ct02];
                        var value_ct04 = rowData[i].RowValue[ct04];
                        var value_ct05 = rowData[i].RowValue[ct05];
                        var value_ct06 = rowData[i].RowValue[ct06];
                        var value_ct07 = rowData[i].RowValue[ct07];
                        var value_ct08_ma = rowData[i].RowValue[ct08_ma];
                        var value_ct08_ten = rowData[i].RowValue[ct08_ten];
                        var value_ct09 = rowData[i].RowValue[ct09];
                        var value_ct10 = rowData[i].RowValue[ct10];
                        var value_ct11 = rowData[i].RowValue[ct11];
                        var value_ct_magiayto = rowData[i].RowValue[ct_magiayto];
                        var value_ct_tengiayto = rowData[i].RowValue[ct_tengiayto];

                        // Required-field checks: each empty value appends a level-2 error and logs
                        // it with the row's sequence number from RowValue[0].
                        if (string.IsNullOrEmpty(value_ct01))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct01].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct01 " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        if (string.IsNullOrEmpty(value_ct02))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct02].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct02 " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        if (string.IsNullOrEmpty(value_ct04))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct04].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct04 " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        if (string.IsNullOrEmpty(value_ct05))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct05].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct05 " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        // A missing document type is marked on the document-name column, not the
                        // code column.
                        if (string.IsNullOrEmpty(value_ct_magiayto))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct_tengiayto].CellTemplate.ColIndex.ToString());
                            var errMsg = "Loại giấy tờ " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        if (string.IsNullOrEmpty(value_ct06))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct06].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct06 " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        // The ct06 format checks run only when ct06 is non-empty, so an empty ct06
                        // produces only the required-field error above.
                        if (value_ct_magiayto == MA_LOAI_GIAY_TO_MST && !ValidateBase.CheckMaSoThueCCCD(value_ct06) && !string.IsNullOrEmpty(value_ct06))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct06].CellTemplate.ColIndex.ToString());
                            var errMsg = ctieu_MaSoThue;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        // Only the length is checked. Example: an 11-character value under
                        // MA_LOAI_GIAY_TO_CCCD fails, and so does a 13-character one.
                        if (value_ct_magiayto == MA_LOAI_GIAY_TO_CCCD && value_ct06.Length != 12 && !string.IsNullOrEmpty(value_ct06))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct06].CellTemplate.ColIndex.ToString());
                            var errMsg = ctieu_CCCD;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }

                        // A missing group code is marked on the ct08_ten column.
                        if (string.IsNullOrEmpty(value_ct08_ma))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct08_ten].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct08 " + ctieu04;
                            rowValue.Add(errMsg);
                            level = 2;
                            rowValue.Add(level.ToString());

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }
                        // Warns when revenue is below either tax amount. Example: ct09 100 with
                        // ct10 150 is flagged. The overall level becomes 1 only if no error has
                        // been seen yet; the row's own marker is "1" either way.
                        if (ConvertHelpers.ConvertToDouble(value_ct09) < ConvertHelpers.ConvertToDouble(value_ct10) || ConvertHelpers.ConvertToDouble(value_ct09) < ConvertHelpers.ConvertToDouble(value_ct11))
                        {
                            rowValue.Add("error");
                            rowValue.Add(tableInfo.RowsInfo.Cells[ct09].CellTemplate.ColIndex.ToString());
                            var errMsg = "ct09 " + strCheck;
                            rowValue.Add(errMsg);
                            if (level != 2)
                                level = 1;
                            rowValue.Add("1");

                            GeneralFunctions.LogErrorBigData(sheetView.SheetName, partSheet, errMsg, rowValue[0]);
                        }

                    }

                    // Once any level-2 error has been seen, rows are reordered so error rows come
                    // first; otherwise they go back to sequence-number order.
                    if (level == 2)
                    {
                        // True only when the row's first appended marker is a level-2 error. A row
                        // whose first marker is the ct09 warning is not moved up, even if a later
                        // marker is an error. OrderByDescending puts true before false and keeps
                        // ties in their previous order.
                        predicate = x => x.RowValue.Count > cells.Count && x.RowValue[cells.Count] == "error" && x.RowValue[cells.Count + 3] == "2";

                        tableInfo.RowsValues = tableInfo.RowsValues.OrderByDescending(predicate).ToList();

                        // Nhảy active tới table có lỗi đầu tiên, tức là có red
                        if (iRowSheet < 0)
                        {
                            // Only the first table with an error is kept, so the page jumps to the
                            // earliest one.
                            iRowSheet = index;
                        }
                    }
                    else
                        tableInfo.RowsValues = tableInfo.RowsValues.OrderBy(x => int.Parse(x.RowValue[0])).ToList();         //Sắp xếp lại theo stt

                    index++;
                }

                if (iRowSheet >= 0)
                {
                    var indexStartTemplateRow = sheetInfo.Tables[iRowSheet].Location.DataLocationTemplateRowStart;
                    // Page of the first erroneous table. Example: template row 120 and page size
                    // 50 give Math.Ceiling(2.4) - 1 = page 2.
                    GeneralFunctions._page = (int)Math.Ceiling((decimal)indexStartTemplateRow / GeneralFunctions._pageSize) - 1;
                }

                GeneralFunctions.showPageLargeData1(winFpSpread, sheetIndex, sheetInfo, GeneralFunctions._page, pl01_1_nameColEnd, "P2");
                // Error highlighting is reapplied only when some table holds a level-2 error.
                if (iRowSheet >= 0)
                    GeneralFunctions.showRowsErrorLarge(sheetView);

                // The tab colour shows the worst level reached, including any level carried in
                // from levelWarning.
                if (level == 2)
                    sheetView.FpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1)
                    sheetView.FpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    sheetView.FpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #endregion

        #region Sử lý import excel

        /// <summary>
        /// Runs after rows are imported from Excel into the active sheet's model. Layout and
        /// automatic calculation are suspended while rows are numbered, totals and the summary are
        /// rebuilt, and page 0 is drawn.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                dataChange = true;
                winFpSpread.SuspendLayout();
                winFpSpread.ActiveSheet.AutoCalculation = false;
                // Uses the active sheet index; the other handlers fix the sheet at 1.
                var index = winFpSpread.ActiveSheetIndex;
                var sheetInfo = ToKhaiInfo.SheetInfos[index];
                //Đánh số thứ tự tăng dần cho các dòng chưa có số thứ tự
                foreach (var tableInfo in sheetInfo.Tables)
                {
                    // Rows without a sequence number get 1, 2, 3 and so on in stored order,
                    // starting again for each table. Rows that already have a number keep it and
                    // are not taken into account.
                    var filtered = tableInfo.RowsValues.Where(x => x.RowValue[0] == "");
                    var StartCount = 1;
                    foreach (var item in filtered)
                    {
                        item.RowValue[0] = StartCount.ToString();
                        StartCount += 1;
                    }
                }

                var activeSheet = winFpSpread.ActiveSheet;

                // Returns to page 0, since the imported data may have fewer pages than the one
                // shown before.
                GeneralFunctions._page = 0;
                // Summary and sheet totals are rebuilt from the imported model before page 0 is
                // drawn, so the footer and the summary match the new rows.
                tinhTk(winFpSpread, ToKhaiInfo);
                tinhTong_Pl01_1(ToKhaiInfo);
                GeneralFunctions.showPageLargeData1(winFpSpread, index, sheetInfo, GeneralFunctions._page, pl01_1_nameColEnd, "P2");

                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        //Dành cho import XML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same as the Excel path, but fixed to sheet 1 and without row renumbering.
            try
            {
                dataChange = true;
                winFpSpread.SuspendLayout();
                winFpSpread.ActiveSheet.AutoCalculation = false;
                var index = 1;
                var sheetInfo = ToKhaiInfo.SheetInfos[index];

                GeneralFunctions._page = 0;
                tinhTk(winFpSpread, ToKhaiInfo);
                tinhTong_Pl01_1(ToKhaiInfo);
                GeneralFunctions.showPageLargeData1(winFpSpread, index, sheetInfo, GeneralFunctions._page, pl01_1_nameColEnd, "P2");

                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }
        #endregion 

        #region Sự kiện sang trang
        #region Pl01-1
        /// <summary>
        /// page is zero-based and is the page about to be shown.
        /// </summary>
        public void UpadatePage_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int page)
        {
            try
            {
                var sheetIndex = 1;
                var sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                var tableInfo = sheetInfo.Tables[0];
                var countData = 1;

                // Totals are recomputed only when moving to the last page, where the footer
                // appears. Example: with _totalPage 3, that is page 2.
                if (page + 1 >= GeneralFunctions._totalPage)
                    tinhTong_Pl01_1(ToKhaiInfo);

                // countData is the sheet index (1), also used for the error highlighting below.
                GeneralFunctions.showPageLargeData1(winFpSpread, countData, sheetInfo, page, pl01_1_nameColEnd, "P2");
                GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[countData]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        #endregion
        #endregion

        /// <summary>
        /// Recomputes totals when the current page shows the footer, then redraws the current page;
        /// it always returns true. It has no try/catch, so a null dataInfoOld or a display failure
        /// throws to the caller.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            if (GeneralFunctions.dataInfoOld.showFooter)
                tinhTong_Pl01_1(ToKhaiInfo);

            GeneralFunctions.showPageLargeData1(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page, pl01_1_nameColEnd, "P2");

            return true;
        }
        #region Hiển thị dữ liệu
        /// <summary>
        /// Rebuilds the sixteen group totals on sheet 1 from every stored row of every table, so it
        /// does not depend on which page is visible. The totals are zeroed before summing, so
        /// repeated calls give the same result. Along the way, each row's ct12 is rewritten as
        /// round(ct10 + ct11).
        /// </summary>
        public void tinhTong_Pl01_1(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                var sheetIndex = 1;
                var sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // Find returns null when a path is missing from StaticCells. The assignment below
                // then throws, the method stops, and the error is logged, leaving the totals
                // partly updated.
                var ct13_hanghoa = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_HangHoa);
                var ct13_dichvu = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_DichVu);
                var ct13_vantai = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_VanTai);
                var ct13_khac = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_Khac);

                var ct14_hanghoa = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_HangHoa);
                var ct14_dichvu = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_DichVu);
                var ct14_vantai = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_VanTai);
                var ct14_khac = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_Khac);

                var ct15_hanghoa = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_HangHoa);
                var ct15_dichvu = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_DichVu);
                var ct15_vantai = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_VanTai);
                var ct15_khac = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_Khac);

                var ct16_hanghoa = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_HangHoa);
                var ct16_dichvu = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_DichVu);
                var ct16_vantai = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_VanTai);
                var ct16_khac = sheetInfo.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_Khac);

                ct13_hanghoa.Value = "0";
                ct13_dichvu.Value = "0";
                ct13_vantai.Value = "0";
                ct13_khac.Value = "0";

                ct14_hanghoa.Value = "0";
                ct14_dichvu.Value = "0";
                ct14_vantai.Value = "0";
                ct14_khac.Value = "0";

                ct15_hanghoa.Value = "0";
                ct15_dichvu.Value = "0";
                ct15_vantai.Value = "0";
                ct15_khac.Value = "0";

                ct16_hanghoa.Value = "0";
                ct16_dichvu.Value = "0";
                ct16_vantai.Value = "0";
                ct16_khac.Value = "0";

                foreach (var tableInfo in sheetInfo.Tables)
                {
                    for (var i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Column positions are looked up for every row; they are the same for all
                        // rows of a table.
                        var ct_ma = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt08Ma);
                        var ct10_ = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt10);
                        var ct11_ = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt11);
                        var ct12_ = tableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt12);

                        var ct_value = tableInfo.RowsValues[i].RowValue[ct_ma];
                        tableInfo.RowsValues[i].RowValue[ct12_] = Convert.ToString(Math.Round(Convert.ToDouble(tableInfo.RowsValues[i].RowValue[ct10_]) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[ct11_]), 0));

                        for (int j = 0; j < tableInfo.RowsInfo.Cells.Count; j++)
                        {
                            var cell = tableInfo.RowsInfo.Cells[j]; // các cột trong bảng
                            // Only the four amount columns feed totals. Each one is added to the
                            // total for the row's group code. Example: two rows with code 02 and
                            // ct09 of 300,000 and 200,000 give a ct13_dichvu of 500,000.
                            if (cell.Path != pl01_1_pathCt09 && cell.Path != pl01_1_pathCt10 && cell.Path != pl01_1_pathCt11 && cell.Path != pl01_1_pathCt12)
                                continue;

                            // Tổng cộng hàng hóa
                            if (cell.Path == pl01_1_pathCt09 && ct_value == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct13_hanghoa.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct13_hanghoa.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng dịch vụ
                            if (cell.Path == pl01_1_pathCt09 && ct_value == MA_NHOM_NGANH_MA_DICH_VU)
                                ct13_dichvu.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct13_dichvu.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng vận tải
                            if (cell.Path == pl01_1_pathCt09 && ct_value == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct13_vantai.Value = Convert.ToString(Convert.ToDouble(ct13_vantai.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]));
                            // Tổng cộng kinh doanh khác
                            if (cell.Path == pl01_1_pathCt09 && ct_value == MA_NHOM_NGANH_MA_KHAC)
                                ct13_khac.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct13_khac.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));

                            // Tổng cộng hàng hóa
                            if (cell.Path == pl01_1_pathCt10 && ct_value == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct14_hanghoa.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct14_hanghoa.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng dịch vụ
                            if (cell.Path == pl01_1_pathCt10 && ct_value == MA_NHOM_NGANH_MA_DICH_VU)
                                ct14_dichvu.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct14_dichvu.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng vận tải
                            if (cell.Path == pl01_1_pathCt10 && ct_value == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct14_vantai.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct14_vantai.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng kinh doanh khác
                            if (cell.Path == pl01_1_pathCt10 && ct_value == MA_NHOM_NGANH_MA_KHAC)
                                ct14_khac.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct14_khac.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));

                            // Tổng cộng hàng hóa
                            if (cell.Path == pl01_1_pathCt11 && ct_value == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct15_hanghoa.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct15_hanghoa.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng dịch vụ
                            if (cell.Path == pl01_1_pathCt11 && ct_value == MA_NHOM_NGANH_MA_DICH_VU)
                                ct15_dichvu.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct15_dichvu.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng vận tải
                            if (cell.Path == pl01_1_pathCt11 && ct_value == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct15_vantai.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct15_vantai.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            // Tổng cộng kinh doanh khác
                            if (cell.Path == pl01_1_pathCt11 && ct_value == MA_NHOM_NGANH_MA_KHAC)
                                ct15_khac.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct15_khac.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));

                            if (cell.Path == pl01_1_pathCt12 && ct_value == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct16_hanghoa.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct16_hanghoa.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            if (cell.Path == pl01_1_pathCt12 && ct_value == MA_NHOM_NGANH_MA_DICH_VU)
                                ct16_dichvu.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct16_dichvu.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            if (cell.Path == pl01_1_pathCt12 && ct_value == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct16_vantai.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct16_vantai.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                            if (cell.Path == pl01_1_pathCt12 && ct_value == MA_NHOM_NGANH_MA_KHAC)
                                ct16_khac.Value = Convert.ToString(Math.Round(Convert.ToDouble(ct16_khac.Value) + Convert.ToDouble(tableInfo.RowsValues[i].RowValue[j]), 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Nếu click vào tờ tóm tắt sẽ nhảy vào hàm tinhTk
        /// </summary>
        public void SheetTabChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {
            try
            {
                // The rebuild runs only when entering tab 0 with pending changes. dataChange stays
                // true afterwards, so each later visit to tab 0 rebuilds again until
                // isValidDuLieuTK clears the flag.
                if (sheetIndex == 0 && dataChange == true)
                {                    
                    tinhTk(winFpSpread, ToKhaiInfo);                   
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies sheet 1's group totals into the summary sheet's model and visible cells. It has
        /// no try/catch: a missing static cell or a non-numeric total throws to the caller, and
        /// every caller in this class wraps the call in its own try.
        /// </summary>
        public void tinhTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            //Pl01-1
            var Sheet01_1 = ToKhaiInfo.SheetInfos[1];
            
            //TK
            var CTieuTk = ToKhaiInfo.SheetInfos[0];           
            var sView_Tk= winFpSpread.Sheets[0];
            // Totals are refreshed first so the summary never reads stale values from sheet 1.
            tinhTong_Pl01_1(ToKhaiInfo);

            //TK_CT04
            #region TK_CT04 Tong doanh thu
            var Sheet01_1_ct13_hanghoa = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_HangHoa);
            var ct04_1 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt04_1);
            ct04_1.Value = Sheet01_1_ct13_hanghoa.Value;
            // Cell template rows and columns are one-based, hence the -1 when writing to the
            // spread; model and cell always receive the same value.
            sView_Tk.Cells[ct04_1.CellTemplate.RowIndex - 1, ct04_1.CellTemplate.ColIndex - 1].Value = ct04_1.Value;

            var Sheet01_1_ct13_dichvu = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_DichVu);
            var ct04_2 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt04_2);
            ct04_2.Value = Sheet01_1_ct13_dichvu.Value;
            sView_Tk.Cells[ct04_2.CellTemplate.RowIndex - 1, ct04_2.CellTemplate.ColIndex - 1].Value = ct04_2.Value;

            var Sheet01_1_ct13_vantai = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_VanTai);
            var ct04_3 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt04_3);
            ct04_3.Value = Sheet01_1_ct13_vantai.Value;
            sView_Tk.Cells[ct04_3.CellTemplate.RowIndex - 1, ct04_3.CellTemplate.ColIndex - 1].Value = ct04_3.Value;

            var Sheet01_1_ct13_khac = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_Khac);
            var ct04_4 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt04_4);
            ct04_4.Value = Sheet01_1_ct13_khac.Value;
            sView_Tk.Cells[ct04_4.CellTemplate.RowIndex - 1, ct04_4.CellTemplate.ColIndex - 1].Value = ct04_4.Value;

            var ct04_5 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt04_5);
            // Grand total of the four groups, not rounded. Example: 1,000,000 + 2,000,000 + 0 +
            // 500,000 gives 3,500,000.
            ct04_5.Value = Convert.ToString(Convert.ToDouble(ct04_1.Value) + Convert.ToDouble(ct04_2.Value) + Convert.ToDouble(ct04_3.Value) + Convert.ToDouble(ct04_4.Value));
            sView_Tk.Cells[ct04_5.CellTemplate.RowIndex - 1, ct04_5.CellTemplate.ColIndex - 1].Value = ct04_5.Value;
            #endregion 

            #region TK_CT05 Tong thu GTGT
            // Same copy pattern for the ct14 totals, followed by their grand total.
            var Sheet01_1_ct14_hanghoa = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_HangHoa);
            var ct05_1 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt05_1);
            ct05_1.Value = Sheet01_1_ct14_hanghoa.Value;
            sView_Tk.Cells[ct05_1.CellTemplate.RowIndex - 1, ct05_1.CellTemplate.ColIndex - 1].Value = ct05_1.Value;

            var Sheet01_1_ct14_dichvu = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_DichVu);
            var ct05_2 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt05_2);
            ct05_2.Value = Sheet01_1_ct14_dichvu.Value;
            sView_Tk.Cells[ct05_2.CellTemplate.RowIndex - 1, ct05_2.CellTemplate.ColIndex - 1].Value = ct05_2.Value;

            var Sheet01_1_ct14_vantai = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_VanTai);
            var ct05_3 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt05_3);
            ct05_3.Value = Sheet01_1_ct14_vantai.Value;
            sView_Tk.Cells[ct05_3.CellTemplate.RowIndex - 1, ct05_3.CellTemplate.ColIndex - 1].Value = ct05_3.Value;

            var Sheet01_1_ct14_khac = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_Khac);
            var ct05_4 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt05_4);
            ct05_4.Value = Sheet01_1_ct14_khac.Value;
            sView_Tk.Cells[ct05_4.CellTemplate.RowIndex - 1, ct05_4.CellTemplate.ColIndex - 1].Value = ct05_4.Value;


            var ct05_5 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt05_5);
            ct05_5.Value = Convert.ToString(Convert.ToDouble(ct05_1.Value) + Convert.ToDouble(ct05_2.Value) + Convert.ToDouble(ct05_3.Value) + Convert.ToDouble(ct05_4.Value));
            sView_Tk.Cells[ct05_5.CellTemplate.RowIndex - 1, ct05_5.CellTemplate.ColIndex - 1].Value = ct05_5.Value;
            #endregion 

            #region TK_CT06 Tong thue TNCN
            // Same copy pattern for the ct15 totals, followed by their grand total.
            var Sheet01_1_ct15_hanghoa = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_HangHoa);
            var ct06_1 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt06_1);
            ct06_1.Value = Sheet01_1_ct15_hanghoa.Value;
            sView_Tk.Cells[ct06_1.CellTemplate.RowIndex - 1, ct06_1.CellTemplate.ColIndex - 1].Value = ct06_1.Value;

            var Sheet01_1_ct15_dichvu = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_DichVu);
            var ct06_2 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt06_2);
            ct06_2.Value = Sheet01_1_ct15_dichvu.Value;
            sView_Tk.Cells[ct06_2.CellTemplate.RowIndex - 1, ct06_2.CellTemplate.ColIndex - 1].Value = ct06_2.Value;

            var Sheet01_1_ct15_vantai = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_VanTai);
            var ct06_3 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt06_3);
            ct06_3.Value = Sheet01_1_ct15_vantai.Value;
            sView_Tk.Cells[ct06_3.CellTemplate.RowIndex - 1, ct06_3.CellTemplate.ColIndex - 1].Value = ct06_3.Value;

            var Sheet01_1_ct15_khac = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_Khac);
            var ct06_4 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt06_4);
            ct06_4.Value = Sheet01_1_ct15_khac.Value;
            sView_Tk.Cells[ct06_4.CellTemplate.RowIndex - 1, ct06_4.CellTemplate.ColIndex - 1].Value = ct06_4.Value;

            var ct06_5 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt06_5);
            ct06_5.Value = Convert.ToString(Convert.ToDouble(ct06_1.Value) + Convert.ToDouble(ct06_2.Value) + Convert.ToDouble(ct06_3.Value) + Convert.ToDouble(ct06_4.Value));
            sView_Tk.Cells[ct06_5.CellTemplate.RowIndex - 1, ct06_5.CellTemplate.ColIndex - 1].Value = ct06_5.Value;
            #endregion 

            #region TK_CT07 Tong so thue da khau tru
            // Same copy pattern for the ct16 totals, followed by their grand total.
            var Sheet01_1_ct16_hanghoa = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_HangHoa);
            var ct07_1 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt07_1);
            ct07_1.Value = Sheet01_1_ct16_hanghoa.Value;
            sView_Tk.Cells[ct07_1.CellTemplate.RowIndex - 1, ct07_1.CellTemplate.ColIndex - 1].Value = ct07_1.Value;

            var Sheet01_1_ct16_dichvu = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_DichVu);
            var ct07_2 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt07_2);
            ct07_2.Value = Sheet01_1_ct16_dichvu.Value;
            sView_Tk.Cells[ct07_2.CellTemplate.RowIndex - 1, ct07_2.CellTemplate.ColIndex - 1].Value = ct07_2.Value;

            var Sheet01_1_ct16_vantai = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_VanTai);
            var ct07_3 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt07_3);
            ct07_3.Value = Sheet01_1_ct16_vantai.Value;
            sView_Tk.Cells[ct07_3.CellTemplate.RowIndex - 1, ct07_3.CellTemplate.ColIndex - 1].Value = ct07_3.Value;

            var Sheet01_1_ct16_khac = Sheet01_1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_Khac);
            var ct07_4 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt07_4);
            ct07_4.Value = Sheet01_1_ct16_khac.Value;
            sView_Tk.Cells[ct07_4.CellTemplate.RowIndex - 1, ct07_4.CellTemplate.ColIndex - 1].Value = ct07_4.Value;

            var ct07_5 = CTieuTk.StaticCells.Find(x => x.Path == tk_pathCt07_5);
            ct07_5.Value = Convert.ToString(Convert.ToDouble(ct07_1.Value) + Convert.ToDouble(ct07_2.Value) + Convert.ToDouble(ct07_3.Value) + Convert.ToDouble(ct07_4.Value));
            sView_Tk.Cells[ct07_5.CellTemplate.RowIndex - 1, ct07_5.CellTemplate.ColIndex - 1].Value = ct07_5.Value;
            #endregion           
        }

        /// <summary>
        /// Only redraws the current page of sheet 1 from the model and clears nothing itself. For
        /// the page to show empty, the clearing has to happen in the model before this call.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.SuspendLayout();
                GeneralFunctions.showPageLargeData1(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page, pl01_1_nameColEnd, "P2");
                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
