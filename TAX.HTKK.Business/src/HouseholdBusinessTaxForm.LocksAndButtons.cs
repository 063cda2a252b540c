/*
 * Handles part of the household-business tax declaration form on FarPoint Spread sheets: it marks
 * the payment-method choice cells with a pink warning, locks, unlocks and clears rows of the main
 * sheet's tables, copies computed values into the b and d columns of rows 28 to 31, and opens
 * Excel templates from buttons. Cell positions come from two-element fields of the partial class,
 * read as [column, row], with row first in sView.Cells. The code subtracts one from column-letter
 * conversions and from template row starts, because Cells indexes from zero. FinishImportExcel
 * runs the recalculation steps in a fixed order after an Excel import.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.ComponentModel;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        /// <summary>
        /// Hộp thông báo sheet 3 "Hộ kinh doanh nộp thuế theo tỷ lệ"
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, string message, bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow, bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow, bool all)
        {
            // Kiem tra da chon hinh thuc nop B1 B2 B3 B4 B5 B6
            bool NopThue = false;
            // The six choice cells are read as booleans, so a null cell value counts as unchecked.
            // NopThue is true as soon as any one of them is ticked. That single result decides
            // which rule is used for every region below.
            if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value)
                || Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value)
                || Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value)
                || Convert.ToBoolean(sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value)
                || Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value)
                || Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
                NopThue = true;
            // When a choice exists, a region turns pink only if its own Show flag is set, or if
            // "all" is set and that region's cell is the ticked one. For example, with all = true,
            // every Show flag false and only region 2 ticked, only the CNKDNopPs cell is marked.
            // When nothing is ticked, "all" instead marks every choice cell that is not locked.
            if (NopThue)
            {
                // vung 1
                if (HKD_CNKDNopThueKhoanShow || (all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message);
                // vung 2
                if (CNKDNopPsShow || (all && Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message);
                // vung 3
                if (TCCNKhaiNopThayShow || (all && Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message);
                // vung 4
                if (HKD_CNKDNopKeKhaiShow || (all && Convert.ToBoolean(sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, declaredPaymentCell[1], declaredPaymentCell[0], message);
                // vung 5
                if (HKD_CNKD_NNXDDoanhThuShow || (all && Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0], message);
                // vung 6
                if (HKDChuyenDoiPpTinhThueShow || (all && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message);
            }
            else
            {
                // vung 1
                if (HKD_CNKDNopThueKhoanShow || (all && !sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message);
                // vung 2
                if (CNKDNopPsShow || (all && !sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message);
                // vung 3
                if (TCCNKhaiNopThayShow || (all && !sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message);
                // vung 4
                if (HKD_CNKDNopKeKhaiShow || (all && !sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, declaredPaymentCell[1], declaredPaymentCell[0], message);
                // vung 5
                if (HKD_CNKD_NNXDDoanhThuShow || (all && !sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0], message);
                // vung 6
                if (HKDChuyenDoiPpTinhThueShow || (all && !sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message);
            }
        }
        /// <summary>
        /// Uses the first table of the first sheet and works only on its running-number column,
        /// plus colAC when deleting. isDelete runs before the lock step, so the lock loop then
        /// walks table.RowsValues.Count rows from the first data row. isLock chooses whether that
        /// column is locked or unlocked on those rows.
        /// </summary>
        public void LockAndDeleteNN(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            // Converts the letter to a column number. Each use subtracts one to get the zero-based
            // Cells column.
            int colStt = HTKKFile.ColumnLettersToIndex("F"); // cột stt chạy liên tục
            // Only Tables[0] of SheetInfos[0] is handled here. SheetInfos and Tables must each
            // hold at least one entry.
            HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
            // DataLocationTemplateRowStart is treated as one-based, so dataRowStart - 1 is the
            // first data row on the sheet.
            int dataRowStart = table.Location.DataLocationTemplateRowStart;
            // 20/11/2012 - Trường hợp cần xóa dòng dữ liệu sẽ xóa sạch dữ liệu, chỉ giữ lại dòng đầu tiên
            if (isDelete)
            {
                // xóa hết dữ liệu ở table này nhưng vẫn phải giữ dòng dữ liệu đầu tiên trên sheet
                if (table.RowsValues.Count > 1)
                {
                    // Removes every data row after the first: RowsValues.Count - 1 rows, counted
                    // from the first data row. With three rows, two are removed and one template
                    // row stays. With one row or none, nothing is removed.
                    GeneralFunctions.RemoveDataRows(sView, 0, (dataRowStart - 1), (table.RowsValues.Count - 1), ToKhaiInfo.SheetInfos[0]);
                }

                // The kept first row has its running number and colAC value cleared to empty
                // strings. The running-number cell is then locked, even when isLock is false. The
                // unlock loop below can unlock it again.
                sView.Cells[dataRowStart - 1, colStt - 1].Value = "";
                sView.Cells[dataRowStart - 1, colAC - 1].Value = "";
                sView.Cells[dataRowStart - 1, colStt - 1].Locked = true;
            }

            // 11/12/2012 - Lock hoặc Unlock các cột
            if (isLock)
            {
                // Lock cột stt
                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    // The row is dataRowStart + iRow - 1. For example, with dataRowStart 10, iRow
                    // 0 locks sheet row 9.
                    sView.Cells[dataRowStart + iRow - 1, colStt - 1].Locked = true;
                }
            }
            else
            {
                // Nới lỏng cột stt
                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    // This is the mirror of the lock loop. It uses the same row range, based on
                    // the current RowsValues.Count.
                    sView.Cells[dataRowStart + iRow - 1, colStt - 1].Locked = false;
                }
            }
        }
        /// <summary>
        /// Works on the last row of table 0 and on every later table of the first sheet. It sets
        /// the lock on the a and c cells of rows 28 to 31 and zeroes them when they are locked or
        /// when deleting. For tables after the first, it trims each one to one row, restores
        /// default values, and locks cells or unlocks four fixed text columns.
        /// </summary>
        public void LockAndDeleteABC(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            // cột text chạy liên tục
            int colHoVaTen, colMaSoThue, colDiaChi, colQuanHuyen;
            // These four column numbers are used only in the unlock branch. There, the name, tax
            // code, address and district columns stay editable, whatever the table's own cell list
            // says.
            colHoVaTen = HTKKFile.ColumnLettersToIndex("C");
            colMaSoThue = HTKKFile.ColumnLettersToIndex("M");
            colDiaChi = HTKKFile.ColumnLettersToIndex("P");
            colQuanHuyen = HTKKFile.ColumnLettersToIndex("Q");

            // iRow is the index of the last row of table 0. Each Cell28A..Cell31C position is
            // moved down by that many rows. With three rows, iRow is 2, so each cell is two rows
            // below its template position.
            int iRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            // All eight a and c cells receive the same lock state, taken straight from isLock.
            sView.Cells[Cell28A[1] + iRow, Cell28A[0]].Locked = isLock;
            sView.Cells[Cell29A[1] + iRow, Cell29A[0]].Locked = isLock;
            sView.Cells[Cell30A[1] + iRow, Cell30A[0]].Locked = isLock;
            sView.Cells[Cell31A[1] + iRow, Cell31A[0]].Locked = isLock;
            sView.Cells[Cell28C[1] + iRow, Cell28C[0]].Locked = isLock;
            sView.Cells[Cell29C[1] + iRow, Cell29C[0]].Locked = isLock;
            sView.Cells[Cell30C[1] + iRow, Cell30C[0]].Locked = isLock;
            sView.Cells[Cell31C[1] + iRow, Cell31C[0]].Locked = isLock;

            // Each cell's Locked flag is read back right after it is set, so any cell just locked
            // is forced to 0. Unlocked cells keep their value unless isDelete also applies below.
            if (sView.Cells[Cell28A[1] + iRow, Cell28A[0]].Locked) sView.Cells[Cell28A[1] + iRow, Cell28A[0]].Value = 0;
            if (sView.Cells[Cell29A[1] + iRow, Cell29A[0]].Locked) sView.Cells[Cell29A[1] + iRow, Cell29A[0]].Value = 0;
            if (sView.Cells[Cell30A[1] + iRow, Cell30A[0]].Locked) sView.Cells[Cell30A[1] + iRow, Cell30A[0]].Value = 0;
            if (sView.Cells[Cell31A[1] + iRow, Cell31A[0]].Locked) sView.Cells[Cell31A[1] + iRow, Cell31A[0]].Value = 0;
            if (sView.Cells[Cell28C[1] + iRow, Cell28C[0]].Locked) sView.Cells[Cell28C[1] + iRow, Cell28C[0]].Value = 0;
            if (sView.Cells[Cell29C[1] + iRow, Cell29C[0]].Locked) sView.Cells[Cell29C[1] + iRow, Cell29C[0]].Value = 0;
            if (sView.Cells[Cell30C[1] + iRow, Cell30C[0]].Locked) sView.Cells[Cell30C[1] + iRow, Cell30C[0]].Value = 0;
            if (sView.Cells[Cell31C[1] + iRow, Cell31C[0]].Locked) sView.Cells[Cell31C[1] + iRow, Cell31C[0]].Value = 0;

            // Deleting zeroes the same eight cells regardless of the lock state. This is the only
            // path that clears them when isLock is false.
            if (isDelete)
            {
                sView.Cells[Cell28A[1] + iRow, Cell28A[0]].Value = 0;
                sView.Cells[Cell29A[1] + iRow, Cell29A[0]].Value = 0;
                sView.Cells[Cell30A[1] + iRow, Cell30A[0]].Value = 0;
                sView.Cells[Cell31A[1] + iRow, Cell31A[0]].Value = 0;
                sView.Cells[Cell28C[1] + iRow, Cell28C[0]].Value = 0;
                sView.Cells[Cell29C[1] + iRow, Cell29C[0]].Value = 0;
                sView.Cells[Cell30C[1] + iRow, Cell30C[0]].Value = 0;
                sView.Cells[Cell31C[1] + iRow, Cell31C[0]].Value = 0;
            }

            // Tất cả các table, mỗi table chỉ có một dòng, => xóa dữ liệu cũ của mỗi table đó
            for (int iTable = 1; iTable < ToKhaiInfo.SheetInfos[0].Tables.Count; iTable++)
            {
                // The loop starts at index 1, so table 0 is never trimmed here. Its cells are
                // handled only by the fixed positions above.
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[iTable];
                int dataRowStart = table.Location.DataLocationTemplateRowStart;

                // 20/11/2012 - Trường hợp cần xóa dòng dữ liệu sẽ xóa sạch dữ liệu, chỉ giữ lại dòng đầu tiên
                if (isDelete)
                {
                    // xóa hết dữ liệu ở table này nhưng vẫn phải giữ dòng dữ liệu đầu tiên trên sheet
                    if (table.RowsValues.Count > 1)
                    {
                        // Same trimming rule as in LockAndDeleteNN: RowsValues.Count - 1 rows go,
                        // counted from this table's first data row. The first row always stays on
                        // the sheet.
                        GeneralFunctions.RemoveDataRows(sView, 0, (dataRowStart - 1), (table.RowsValues.Count - 1), ToKhaiInfo.SheetInfos[0]);
                    }

                    foreach (var cell in table.RowsInfo.Cells)
                    {
                        // Each column described in the table's RowsInfo gets its DefaultValue on
                        // the kept first row. ColIndex is one-based, as the subtraction shows.
                        sView.Cells[dataRowStart - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }

            // Tất cả các table, mỗi table chỉ có một dòng
            for (int iTable = 1; iTable < ToKhaiInfo.SheetInfos[0].Tables.Count; iTable++)
            {
                // A second pass over the same tables. It runs after any trimming above, so it
                // walks RowsValues.Count rows for each table.
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[iTable];
                int dataRowStart = table.Location.DataLocationTemplateRowStart;
                // table này lặp vô hạn, mỗi table đang có một dòng
                for (int idxRow = 0; idxRow < table.RowsValues.Count; idxRow++)
                {
                    // 11/12/2012 - Lock hoặc Unlock các cột
                    foreach (var cell in table.RowsInfo.Cells)
                    {
                        // When locking, every column listed in RowsInfo is locked on every row.
                        // When unlocking, only the four fixed columns are unlocked, and this is
                        // repeated once per listed cell with the same result. Any other listed
                        // column keeps whatever lock it had.
                        if (isLock)
                            sView.Cells[dataRowStart + idxRow - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                        else
                        {
                            sView.Cells[dataRowStart + idxRow - 1, colHoVaTen - 1].Locked = false;
                            sView.Cells[dataRowStart + idxRow - 1, colMaSoThue - 1].Locked = false;
                            sView.Cells[dataRowStart + idxRow - 1, colDiaChi - 1].Locked = false;
                            sView.Cells[dataRowStart + idxRow - 1, colQuanHuyen - 1].Locked = false;
                        }

                        // 20/11/2012 - Trường hợp cần xóa dòng dữ liệu sẽ xóa sạch dữ liệu & add lại dòng
                        if (isDelete)
                        {
                            // The default value is written again here, on every row the loop
                            // visits, not only the first one as in the earlier loop.
                            sView.Cells[dataRowStart + idxRow - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The flag reflects only whether the second sheet's info object exists, not any data
        /// inside it. It is written as text on sheet 0.
        /// </summary>
        public void CheckPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            //1 = Có kèm theo phụ lục; 0 = Không kèm theo phụ lục
            winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Text = ToKhaiInfo.SheetInfos[1] == null ? "0" : "1";
        }

        /// <summary>
        /// The position is read from the active cell of the active sheet, not passed in. Only
        /// zero-based row 7, column 1 opens the template. Any other click does nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            // Exceptions are logged under this method's name and then thrown again to the caller.
            // Failures inside ShowBangKe are handled there and do not arrive here.
            try
            {
                // ActiveColumnIndex and ActiveRowIndex are zero-based FarPoint indexes.
                int currCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int currRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                // The check requires an exact match on both coordinates, so a click on any other
                // cell of the same row is ignored.
                if (currRow == 7 && currCol == 1)
                {
                    this.ShowBangKe("BangKe_01_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern as ButtonClick_1, but it reacts to the active cell at row 1, column 2 and
        /// opens a different template.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            // Logging then rethrowing keeps the error visible to the caller, as in the other
            // button handlers.
            try
            {
                // This reads the active cell of whichever sheet is active, so the coordinates are
                // not limited to the first sheet.
                int currCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int currRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                // The template opens only when both coordinates match exactly.
                if (currRow == 1 && currCol == 2)
                {
                    this.ShowBangKe("BangKe_01_2_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Unlike the first two handlers, the row and column are passed in by the caller. The
        /// spread's active cell is not read.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Errors are logged and rethrown, as in the other button handlers.
            try
            {
                // Only the passed position row 0, column 2 opens this template.
                if (idxRow == 0 && idxCol == 2)
                {
                    this.ShowBangKe("Bang_Ke_01_ND15_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern as ButtonClick_3, using the passed coordinates.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Errors are logged and rethrown to the caller.
            try
            {
                // This handler reacts to row 0, column 3, one column to the right of
                // ButtonClick_3's button.
                if (idxRow == 0 && idxCol == 3)
                {
                    this.ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Show bảng kê theo tên file
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(string sFileName)
        {
            // Any failure here, such as a missing template or a file that cannot be copied or
            // opened, is logged and shown in a message dialog. It is not passed on to the button
            // handlers.
            try
            {
                // Path.GetTempPath returns a path ending in a directory separator, so appending
                // the file name gives a complete path.
                string sFilePath = Path.GetTempPath() + sFileName;
                // The overwrite flag replaces a copy left from an earlier click. The user always
                // gets a fresh copy of the template, and edits made to the previous temporary copy
                // are lost.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sFilePath, true);
                // Process.Start on a file path opens it with the application the system associates
                // with the file type.
                Process.Start(sFilePath);
            }
            catch (Exception ex)
            {
                // The failure is logged before the dialog blocks, so the log entry exists even if
                // the user leaves the dialog open.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The dialog takes a message code and other arguments whose meaning is defined by
                // frmMessage. The return ends the method without rethrowing.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
                return;
            }
        }

        /// <summary>
        /// Copies values from helper formula columns into the b and d cells of rows 28 to 31. These
        /// cells sit on the main sheet at the last row of table 0. Which source column feeds b
        /// depends on which appendix sheet infos exist.
        /// </summary>
        public void TinhBenToKhaiCot28Den31_b_d(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Any exception is only logged. A failed copy leaves the cells as they were, and the
            // caller does not find out.
            try
            {
                // Only the first sheet is read and written. The appendix sheets are checked only
                // through ToKhaiInfo.
                SheetView mainView = winFpSpread.Sheets[0];

                // rowCuoi is the last row index of table 0, the same offset LockAndDeleteABC uses.
                // With one row it is 0.
                int rowCuoi = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                // When SheetInfos[3] exists, b is taken from colCongThucCot28_31_b on the same
                // row.
                if (ToKhaiInfo.SheetInfos[3] != null)
                {
                    mainView.Cells[Cell28B[1] + rowCuoi, Cell28B[0]].Value = mainView.Cells[Cell28B[1] + rowCuoi, colCongThucCot28_31_b - 1].Value;
                    mainView.Cells[Cell29B[1] + rowCuoi, Cell29B[0]].Value = mainView.Cells[Cell29B[1] + rowCuoi, colCongThucCot28_31_b - 1].Value;
                    mainView.Cells[Cell30B[1] + rowCuoi, Cell30B[0]].Value = mainView.Cells[Cell30B[1] + rowCuoi, colCongThucCot28_31_b - 1].Value;
                    mainView.Cells[Cell31B[1] + rowCuoi, Cell31B[0]].Value = mainView.Cells[Cell31B[1] + rowCuoi, colCongThucCot28_31_b - 1].Value;
                }
                // This block runs after the one above. When SheetInfos[3] and SheetInfos[4] both
                // exist, the PL01_4 column's values overwrite the ones just copied.
                if (ToKhaiInfo.SheetInfos[4] != null)
                {
                    mainView.Cells[Cell28B[1] + rowCuoi, Cell28B[0]].Value = mainView.Cells[Cell28B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    mainView.Cells[Cell29B[1] + rowCuoi, Cell29B[0]].Value = mainView.Cells[Cell29B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    mainView.Cells[Cell30B[1] + rowCuoi, Cell30B[0]].Value = mainView.Cells[Cell30B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    mainView.Cells[Cell31B[1] + rowCuoi, Cell31B[0]].Value = mainView.Cells[Cell31B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                }
                // When neither sheet info exists, b is also taken from the PL01_4 column. So the
                // plain b column is used only when SheetInfos[3] exists and SheetInfos[4] does
                // not.
                if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] == null)
                {
                    mainView.Cells[Cell28B[1] + rowCuoi, Cell28B[0]].Value = mainView.Cells[Cell28B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    mainView.Cells[Cell29B[1] + rowCuoi, Cell29B[0]].Value = mainView.Cells[Cell29B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    mainView.Cells[Cell30B[1] + rowCuoi, Cell30B[0]].Value = mainView.Cells[Cell30B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    mainView.Cells[Cell31B[1] + rowCuoi, Cell31B[0]].Value = mainView.Cells[Cell31B[1] + rowCuoi, colCongThucCot28_31_b_PL01_4 - 1].Value;
                }
                // The source row for d is the row of the matching C cell, not the D cell. The
                // column is colCongThucCot28_31_d.
                mainView.Cells[Cell28D[1] + rowCuoi, Cell28D[0]].Value = mainView.Cells[Cell28C[1] + rowCuoi, colCongThucCot28_31_d - 1].Value;
                mainView.Cells[Cell29D[1] + rowCuoi, Cell29D[0]].Value = mainView.Cells[Cell29C[1] + rowCuoi, colCongThucCot28_31_d - 1].Value;
                mainView.Cells[Cell30D[1] + rowCuoi, Cell30D[0]].Value = mainView.Cells[Cell30C[1] + rowCuoi, colCongThucCot28_31_d - 1].Value;
                mainView.Cells[Cell31D[1] + rowCuoi, Cell31D[0]].Value = mainView.Cells[Cell31C[1] + rowCuoi, colCongThucCot28_31_d - 1].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs after an Excel import. The steps are in order: PL01_4 tax rates are filled in
        /// first, then columns a and c of rows 28 to 31, then b and d, which read values written by
        /// the earlier steps.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Errors from any step are logged and stop the remaining steps. They are not passed on
            // to the caller.
            try
            {
                // Passes spread sheet index 4 directly. TinhLaiThueSuatPL01_4 returns early when
                // SheetInfos[4] is null.
                this.TinhLaiThueSuatPL01_4(winFpSpread.Sheets[4], ToKhaiInfo);
                this.ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                this.TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

                // When SheetInfos[3] exists, b and d are copied a second time, using the same
                // inputs as the call just above.
                HTKKCMCSheetInfo PL0104sInfo = ToKhaiInfo.SheetInfos[3];
                if (PL0104sInfo != null)
                {
                    this.TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Fills empty tax-rate cells on the PL01_4 sheet from the running-number column. It only
        /// changes rows whose rate is blank or "0".
        /// </summary>
        public void TinhLaiThueSuatPL01_4(SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Exceptions are logged and swallowed, so rows processed before a failure keep their
            // changes.
            try
            {
                HTKKCMCSheetInfo sheetPL0104 = ToKhaiInfo.SheetInfos[4];
                // Without the sheet info there is nothing to update, and sViewPL is not touched.
                if (sheetPL0104 == null) return;

                // The same column letter as the running-number column on the main sheet, converted
                // the same way.
                int colStt = HTKKFile.ColumnLettersToIndex("F"); // cột stt chạy liên tục
                int colThueSuatNew = HTKKFile.ColumnLettersToIndex("J");

                HTKKCMCTableInfo table = sheetPL0104.Tables[0];
                int dataRowStart = table.Location.DataLocationTemplateRowStart;

                // RowsValues.Count sets how many rows are checked, starting from the table's first
                // data row.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // Trimmed text is compared, so a cell holding only spaces counts as empty. A
                    // value like "0.0" does not equal "0" and is left as it is.
                    string ThueSuatthueNew = sViewPL.Cells[dataRowStart + i - 1, colThueSuatNew - 1].Text.Trim();
                    // For example, if column J is blank and column F holds "5", J becomes "5". If
                    // F is also blank, J is left unchanged.
                    if (string.IsNullOrEmpty(ThueSuatthueNew) || ThueSuatthueNew == "0")
                    {
                        string stt = sViewPL.Cells[dataRowStart + i - 1, colStt - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(stt))
                        {
                            sViewPL.Cells[dataRowStart + i - 1, colThueSuatNew - 1].Text = stt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging is the only reaction here. FinishImportExcel goes on with its next steps
                // after this method returns.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
