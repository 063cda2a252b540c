/*
 * Handles the spreadsheet events of a declaration made of a main sheet 0 and detail sheets 1 to 3,
 * whose data rows and header and footer cells are located through the table metadata in
 * ToKhaiInfo. Load handlers write the period name and code onto sheet 0 and place a button on each
 * detail sheet, and the button handlers open a sheet-specific Excel file when the click comes from
 * that button's cell. Edit, import and formula handlers all finish with the shared helpers tinhSum
 * and setStt on the active sheet. The edit handlers first call setKey, which joins four header
 * values with "___" into column AD above the first data row, and FinishImportExcel splits that
 * string back into the header cells. isValidDuLieuTK runs the checks for sheets 1 to 3, which mark
 * empty or invalid cells and colour each tab pink, yellow or white from a warning level.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only state is two cell positions resolved when an instance is created; every handler
    /// gets the spread, the declaration metadata and the period data as arguments. Each Validate
    /// method reads the sheet whose index matches its suffix, while the CellChange,
    /// FinishImportExcel and UpdateFormula handlers act on whichever sheet is active.
    /// </summary>
    public class VtnnTaxReportSheets
    {
        #region Biến toàn cục
        /// <summary>
        /// Position of H_5 as returned by ArrayCellId; callers use element 1 as the row and element
        /// 0 as the column when indexing Cells.
        /// </summary>
        int[] cellTenQuyetToan = GeneralFunctions.ArrayCellId("H_5");
        /// <summary>
        /// Same layout for AK_5, the cell that receives the period code.
        /// </summary>
        int[] cellMaQuyetToan = GeneralFunctions.ArrayCellId("AK_5");
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion
        #region Biến toàn cục
        #region Các sự kiện khi load tờ khai
        /// <summary>
        /// Tờ chính - 01/TNCN - Không tính thuế TNCN - Trong kỳ chuyển quyết toán
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception from reading the period data or writing the cells is caught below and
            // logged, so a failure here does not stop the sheet from loading.
            try
            {
                // The name and code are written together only when MaQuyetToan has text; an empty
                // or null code skips both writes, even if TenQuyetToan has a value, and the cells
                // keep what the template or earlier data put there.
                if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // Cells takes the row first, so element 1 of the position array comes before
                    // element 0.
                    sView.Cells[cellTenQuyetToan[1], cellTenQuyetToan[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaQuyetToan[1], cellMaQuyetToan[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Tờ 01-1
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Places a button labelled "Tải bảng kê" through setButton with the arguments 5 and 2;
            // ButtonClick_1 acts when the active cell is at 0-based row 4, column 1.
            GeneralFunctions.setButton(sView, 5, 2, "Tải bảng kê");
        }
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same button for sheet 2; ButtonClick_2 handles its click.
            GeneralFunctions.setButton(sView, 5, 2, "Tải bảng kê");
        }
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same button for sheet 3; ButtonClick_3 handles its click.
            GeneralFunctions.setButton(sView, 5, 2, "Tải bảng kê");
        }

        #endregion
        #region Các sự kiện khi thay đổi dữ liệu trên form
        /// <summary>
        /// Tính toán trên tờ chính
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// iRow and iCol are not used, so every edit rebuilds the key, the footer totals and the
        /// row numbers for the whole active sheet, not only for the row that changed.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The header key in column AD is refreshed first, so the string that
                // FinishImportExcel later splits matches the header cells as they are after this
                // edit.
                setKey(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                // Totals and numbering both cover table.RowsValues.Count rows, so rows added or
                // removed since the last edit are included as long as that count is current.
                tinhSum(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                setStt(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
            }
            catch (Exception ex)
            {
                // setKey, tinhSum and setStt swallow their own exceptions, so what reaches this
                // log mostly comes from getting the active sheet itself.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same sequence as CellChange_1, also driven by the active sheet rather than by a fixed
        /// sheet index.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                setKey(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                tinhSum(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                setStt(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same sequence as CellChange_1 for the active sheet.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                setKey(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                tinhSum(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                setStt(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Các sự kiện nút bấm
        /// <summary>
        /// Tờ 01-1
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The active cell decides whether anything happens, not idxRow and idxCol: only
                // 0-based row 4, column 1 opens the file, and a click anywhere else on this sheet
                // does nothing.
                int iCell = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRw = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRw == 4 && iCell == 1)
                {
                    // Opens the file for this sheet by name through ShowBangKe; an exception it
                    // raises is logged below and not passed on.
                    GeneralFunctions.ShowBangKe("Bangke_01_1_VTNN.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same active-cell test as ButtonClick_1, opening the file for the second detail sheet.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int iCell = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRw = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRw == 4 && iCell == 1)
                {
                    GeneralFunctions.ShowBangKe("Bangke_01_2_VTNN.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same active-cell test as ButtonClick_1, opening the file for the third detail sheet.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int iCell = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRw = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRw == 4 && iCell == 1)
                {
                    GeneralFunctions.ShowBangKe("Bangke_01_3_VTNN.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Các sự kiện kiểm tra dữ liệu
        /// <summary>
        /// Runs the checks for sheets 1, 2 and 3 in that order, and each one marks its own cells
        /// and tab. Results show up as cell and tab colours, not in the return value: every
        /// Validate method catches its own exceptions, so this method reaches return true whenever
        /// they return. levelWarning is only read, seeding each sheet's starting level without
        /// collecting results.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // Kiểm tra dữ liệu tờ 01-1/VTNN-TNCN
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // Kiểm tra dữ liệu tờ 01-2/VTNN-TNCN
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // Kiểm tra dữ liệu tờ 01-3/VTNN-TNCN
                return true;
            }
            catch (Exception ex)
            {
                // Anything that does get here is logged under this method's name and then thrown
                // on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Colours the tab of sheet 0 from levelWarning[0] alone: 2 gives pink, 1 gives yellow, and
        /// any other value, or a missing key, gives white, because TryGetValue leaves level at 0
        /// when the key is absent.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                SheetView ssView = winFpSpread.Sheets[0];
                //Khởi tạo thông tin tờ khai mẫu             
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart - 1;              
                int[] rowTo = GeneralFunctions.ArrayCellId("E_22");
                string msgQuyetToan = HTKKFile.GetMessage(ssView, rowTo);
                string msgNgayChungTu = HTKKFile.GetMessage(ssView, GeneralFunctions.ArrayCellId("E_24"));

                // level is never raised in this method, so the colour simply mirrors the incoming
                // warning value.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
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
        /// Checks the header cells and every data row of sheet 1 for required values, then colours
        /// the tab. level starts from levelWarning[1] and can only be raised to 2, so one failing
        /// cell anywhere turns the tab pink, and yellow appears only when the incoming level was 1
        /// and nothing failed. Example: with {1: 1} and all cells filled the tab is yellow; one
        /// empty cell in column D makes it pink.
        /// </summary>
        private void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIdx = 1;
                int level = 0;
                // With key 1 absent, level stays 0 and the tab ends white unless some cell fails.
                levelWarning.TryGetValue(1, out level);
                //Khởi tạo thông tin tờ khai mẫu             
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                // SheetInfos is indexed directly, so this guard covers a null entry; the method
                // then returns without changing the tab colour.
                if (sheetInfo == null) return; //Không có sheet thì bỏ qua
                // The grid sheet and the metadata sheet share the same index, so Sheets and
                // SheetInfos have to be in the same order.
                SheetView ssView = winFpSpread.Sheets[sheetIdx];
                // Both message texts are read from column E of the last sheet in the spread, at
                // 0-based rows 16 and 12; msgSoCon goes on empty or zero cells and Canhbao on a
                // value that fails CheckMaSoThue.
                string msgSoCon = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string Canhbao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Column letters are converted once per call, and each use subtracts 1 to get the
                // 0-based index the grid expects, the same way template row and column indexes are
                // handled.
                int c1 = HTKKFile.ColumnLettersToIndex("C");
                int c2 = HTKKFile.ColumnLettersToIndex("D");
                int c3 = HTKKFile.ColumnLettersToIndex("F");
                int c4 = HTKKFile.ColumnLettersToIndex("I");
                int c5 = HTKKFile.ColumnLettersToIndex("K");
                int c6 = HTKKFile.ColumnLettersToIndex("M");
                int c7 = HTKKFile.ColumnLettersToIndex("P");
                int c8 = HTKKFile.ColumnLettersToIndex("S");
                int c9 = HTKKFile.ColumnLettersToIndex("V");
                if (sheetInfo != null)
                { //Bảng kê chi tiết
                    // Every table on the sheet is checked the same way. ct04 and ct06 are looked
                    // up in each table's header, and if a table lacks either one the null lookup
                    // throws: the catch below logs it, skips the remaining tables and leaves the
                    // tab colour unchanged.
                    for (int t = 0; t < sheetInfo.Tables.Count; t++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[t];
                        // Template rows are 1-based, so subtracting 1 gives the 0-based first data
                        // row, and data row i sits at rowStart + i. Example:
                        // DataLocationTemplateRowStart 12 puts the first row at index 11 and the
                        // third at index 13.
                        int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                        string[] tableArgs = new string[table.RowsInfo.Cells.Count];
                        //Khởi tạo thông tin tờ khai mẫu
                        HTKKCMCCellInfo cellCT04 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct04"));
                        HTKKCMCCellInfo cellCT06 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct06"));
                        // Each header cell goes through RemoveValidate before it is tested, so
                        // marks left by an earlier run are reset before new ones are painted.
                        HTKKFile.RemoveValidate(ssView, cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(ssView, cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1, false);
                        string ct04 = ssView.Cells[cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1].Text;
                        string ct06 = ssView.Cells[cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1].Text;
                        // Empty text in either header cell is marked with msgSoCon and raises
                        // level to 2.
                        if (String.IsNullOrEmpty(ct04))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1, msgSoCon, 0);
                            level = 2;
                        }
                        if (String.IsNullOrEmpty(ct06))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1, msgSoCon, 0);
                            level = 2;
                        }
                        //Kiểm tra tất cả vòng lặp số dòng
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            // The row loop covers table.RowsValues.Count rows from rowStart. All
                            // nine checked cells of a row are reset before any of them is tested,
                            // so only the cells that still fail end up marked after this run.
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c1 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c2 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c3 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c4 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c5 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c6 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c7 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c8 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c9 - 1, false);
                            #region Đúng dòng mẫu
                            // Text columns are read as displayed Text, and the two amount columns
                            // S and V are read as raw Value through ConvertToDouble.
                            string Ngay = ssView.Cells[rowStart + i, c1 - 1].Text;
                            string ho = ssView.Cells[rowStart + i, c2 - 1].Text;
                            string ten = ssView.Cells[rowStart + i, c3 - 1].Text;
                            string bien = ssView.Cells[rowStart + i, c4 - 1].Text;
                            string loaihdlx = ssView.Cells[rowStart + i, c5 - 1].Text;
                            string soHQ = ssView.Cells[rowStart + i, c6 - 1].Text;
                            string masothue = ssView.Cells[rowStart + i, c7 - 1].Text;
                            double GiaTinhLePhi = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c8 - 1].Value);
                            double LePhi = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c9 - 1].Value);

                            // Each required text column is tested on its own, so a row with three
                            // blanks ends up with three marked cells, not just the first one.
                            if (String.IsNullOrEmpty(Ngay))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c1 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(ho))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c2 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(ten))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c3 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(bien))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c4 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(loaihdlx))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c5 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(soHQ))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c6 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            // The column P value must be present and must then pass CheckMaSoThue.
                            // An empty value gets msgSoCon and a non-empty value that fails gets
                            // Canhbao, so one cell never receives both marks.
                            if (String.IsNullOrEmpty(masothue))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c7 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(masothue))
                                {
                                    HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c7 - 1, Canhbao, 0);
                                    level = 2;
                                }
                            }
                            // A converted value of exactly 0 counts as missing, so a zero that was
                            // actually typed in is marked the same as a blank; both amount columns
                            // must be non-zero.
                            if (GiaTinhLePhi == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c8 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (LePhi == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c9 - 1, msgSoCon, 0);
                                level = 2;
                            }                            
                            #endregion
                        }
                    }

                }
                // The tab colour follows the final level: 2 gives pink, 1 gives yellow, anything
                // else gives white.
                if (level == 2)
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same procedure as Validate_1, applied to sheet 2 with eleven row columns: seven text
        /// columns from C to P, where P also goes through CheckMaSoThue, and four numeric columns
        /// S, V, X and Z that must not convert to 0.
        /// </summary>
        private void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIdx = 2;
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                //Khởi tạo thông tin tờ khai mẫu             
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                if (sheetInfo == null) return; //Không có sheet thì bỏ qua
                SheetView ssView = winFpSpread.Sheets[sheetIdx];
                // Message texts come from the same cells of the last sheet as in Validate_1.
                string msgSoCon = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string Canhbao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                int c1 = HTKKFile.ColumnLettersToIndex("C");
                int c2 = HTKKFile.ColumnLettersToIndex("D");
                int c3 = HTKKFile.ColumnLettersToIndex("F");
                int c4 = HTKKFile.ColumnLettersToIndex("I");
                int c5 = HTKKFile.ColumnLettersToIndex("K");
                int c6 = HTKKFile.ColumnLettersToIndex("M");
                int c7 = HTKKFile.ColumnLettersToIndex("P");
                int c8 = HTKKFile.ColumnLettersToIndex("S");
                int c9 = HTKKFile.ColumnLettersToIndex("V");
                int c10 = HTKKFile.ColumnLettersToIndex("X");
                int c11 = HTKKFile.ColumnLettersToIndex("Z");
                if (sheetInfo != null)
                { //Bảng kê chi tiết
                    // As in Validate_1, a table whose header lacks ct04 or ct06 ends the check
                    // through the catch, and this tab keeps its earlier colour.
                    for (int t = 0; t < sheetInfo.Tables.Count; t++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[t];
                        // 0-based first data row, computed the same way as in Validate_1.
                        int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                        string[] tableArgs = new string[table.RowsInfo.Cells.Count];
                        //Khởi tạo thông tin tờ khai mẫu
                        HTKKCMCCellInfo cellCT04 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct04"));
                        HTKKCMCCellInfo cellCT06 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct06"));
                        HTKKFile.RemoveValidate(ssView, cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(ssView, cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1, false);
                        string ct04 = ssView.Cells[cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1].Text;
                        string ct06 = ssView.Cells[cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1].Text;
                        if (String.IsNullOrEmpty(ct04))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1, msgSoCon, 0);
                            level = 2;
                        }
                        if (String.IsNullOrEmpty(ct06))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1, msgSoCon, 0);
                            level = 2;
                        }
                        //Kiểm tra tất cả vòng lặp số dòng
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            // All eleven cells of the row are reset before any of them is tested.
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c1 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c2 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c3 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c4 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c5 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c6 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c7 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c8 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c9 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c10 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c11 - 1, false);
                            #region Đúng dòng mẫu
                            string tenLoHang = ssView.Cells[rowStart + i, c1 - 1].Text;
                            string ngayBan = ssView.Cells[rowStart + i, c2 - 1].Text;
                            string tenKnh = ssView.Cells[rowStart + i, c3 - 1].Text;
                            string diaChi = ssView.Cells[rowStart + i, c4 - 1].Text;
                            string loaiDVT = ssView.Cells[rowStart + i, c5 - 1].Text;
                            string maDVT = ssView.Cells[rowStart + i, c6 - 1].Text;
                            string masothue = ssView.Cells[rowStart + i, c7 - 1].Text;
                            double SoLuong = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c8 - 1].Value);
                            double donGia = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i,c9 - 1].Value);
                            double giaTri = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c10 - 1].Value);
                            double thue = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c11 - 1].Value);

                            if (String.IsNullOrEmpty(tenLoHang))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c1 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(ngayBan))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c2 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(tenKnh))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c3 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(diaChi))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c4 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(loaiDVT))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c5 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(maDVT))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c6 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            // An empty value gets msgSoCon; otherwise a value that fails
                            // CheckMaSoThue gets Canhbao.
                            if (String.IsNullOrEmpty(masothue))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c7 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(masothue))
                                {
                                    HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c7 - 1, Canhbao, 0);
                                    level = 2;
                                }
                            }
                            // Each of the four numeric columns is marked when it converts to 0,
                            // including when a zero was typed in.
                            if (SoLuong == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c8 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (donGia == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c9 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (giaTri == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c10 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (thue == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c11 - 1, msgSoCon, 0);
                                level = 2;
                            }                            
                            #endregion
                        }
                    }
                }
                // Tab colour from the final level, as on sheet 1.
                if (level == 2)
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 3 version with eight row columns C, D, F, I, K, N, Q and T. Column N holds the
        /// value checked with CheckMaSoThue, and columns Q and T must not convert to 0.
        /// </summary>
        private void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIdx = 3;
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                //Khởi tạo thông tin tờ khai mẫu             
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                if (sheetInfo == null) return; //Không có sheet thì bỏ qua
                SheetView ssView = winFpSpread.Sheets[sheetIdx];
                string msgSoCon = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string Canhbao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                int c1 = HTKKFile.ColumnLettersToIndex("C");
                int c2 = HTKKFile.ColumnLettersToIndex("D");
                int c3 = HTKKFile.ColumnLettersToIndex("F");
                int c4 = HTKKFile.ColumnLettersToIndex("I");
                int c5 = HTKKFile.ColumnLettersToIndex("K");
                // From this column on, the layout differs from sheets 1 and 2, which use M, P and
                // S in these positions.
                int c6 = HTKKFile.ColumnLettersToIndex("N");
                int c7 = HTKKFile.ColumnLettersToIndex("Q");
                int c8 = HTKKFile.ColumnLettersToIndex("T");
                if (sheetInfo != null)
                { //Bảng kê chi tiết
                    for (int t = 0; t < sheetInfo.Tables.Count; t++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[t];
                        // 0-based first data row, as on the other detail sheets.
                        int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                        string[] tableArgs = new string[table.RowsInfo.Cells.Count];
                        //Khởi tạo thông tin tờ khai mẫu
                        HTKKCMCCellInfo cellCT04 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct04"));
                        HTKKCMCCellInfo cellCT06 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct06"));
                        HTKKFile.RemoveValidate(ssView, cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(ssView, cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1, false);
                        string ct04 = ssView.Cells[cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1].Text;
                        string ct06 = ssView.Cells[cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1].Text;
                        if (String.IsNullOrEmpty(ct04))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1, msgSoCon, 0);
                            level = 2;
                        }
                        if (String.IsNullOrEmpty(ct06))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1, msgSoCon, 0);
                            level = 2;
                        }
                        //Kiểm tra tất cả vòng lặp số dòng
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            // All eight cells of the row are reset before any of them is tested.
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c1 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c2 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c3 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c4 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c5 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c6 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c7 - 1, false);
                            HTKKFile.RemoveValidate(ssView, rowStart + i, c8 - 1, false);
                            #region Đúng dòng mẫu
                            string soHopDong = ssView.Cells[rowStart + i, c1 - 1].Text;
                            string ngayPhatSinh = ssView.Cells[rowStart + i, c2 - 1].Text;
                            string tenKnh = ssView.Cells[rowStart + i, c3 - 1].Text;
                            string diaChi = ssView.Cells[rowStart + i, c4 - 1].Text;
                            string loaiHD = ssView.Cells[rowStart + i, c5 - 1].Text;
                            string maHD = ssView.Cells[rowStart + i, c6 - 1].Text;
                            double masothueLuong = 0;
                            // masothue is just the column N text under another name, so both its
                            // empty test and its CheckMaSoThue test mark column N (c6).
                            string masothue = maHD;
                            double LuongKhoan = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c7 - 1].Value);
                            double ThueKhoan = ConvertHelpers.ConvertToDouble(ssView.Cells[rowStart + i, c8 - 1].Value);
                            if (String.IsNullOrEmpty(soHopDong))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c1 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(ngayPhatSinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c2 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(tenKnh))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c3 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(diaChi))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c4 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(loaiHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c5 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            // An empty column N gets msgSoCon; a non-empty value that fails
                            // CheckMaSoThue gets Canhbao.
                            if (String.IsNullOrEmpty(masothue))
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c6 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(masothue))
                                {
                                    HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c6 - 1, Canhbao, 0);
                                    level = 2;
                                }
                            }
                            // Both numeric columns must convert to a non-zero value.
                            if (LuongKhoan == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c7 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            if (ThueKhoan == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ssView, rowStart + i, c8 - 1, msgSoCon, 0);
                                level = 2;
                            }
                            #endregion
                        }
                    }
                }
                // Tab colour from the final level, as on sheets 1 and 2.
                if (level == 2)
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Tải dữ liệu sau khi soát lỗi file excel
        /// <summary>
        /// Tải dữ liệu sau khi soát lỗi file excel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Works only on the active sheet, and any exception ends the method with nothing
            // logged and no totals or numbering recomputed.
            try
            {
                // The active index is read once and used for both the grid sheet and its metadata.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // Column AD is where setKey stores the joined header string, in the row just above
                // each table's first data row.
                int B = HTKKFile.ColumnLettersToIndex("AD");
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[t];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    // rowStart is already 0-based, so rowStart - 1 is the row just above the data;
                    // with DataLocationTemplateRowStart 12 this reads 0-based row 10. A null value
                    // means that table has no stored key, and it is skipped.
                    object Value = sView.Cells[rowStart - 1, B - 1].Value;
                    if (Value == null) continue;
                    HTKKCMCCellInfo cellCT04 = table.Header.StaticCells.Find(x => x.Path == "ct04");
                    HTKKCMCCellInfo cellCT05_Ten = table.Header.StaticCells.Find(x => x.Path == "ct05_ten");
                    HTKKCMCCellInfo cellCT06 = table.Header.StaticCells.Find(x => x.Path == "ct06");
                    HTKKCMCCellInfo cellCT05_Ma = table.Header.StaticCells.Find(x => x.Path == "ct05_ma");
                    // Splitting on "___" undoes setKey's join, and the parts are used in the same
                    // order setKey wrote them: ct04, ct05_ten, ct05_ma, ct06.
                    string[] SPLIT_1 = Value.ToString().Split(new[] { "___" }, StringSplitOptions.None);
                    // Fewer than four parts leaves the header cells as they are, and parts after
                    // the fourth are ignored. Example: "01___A___B___C" writes 01, A, B and C into
                    // ct04, ct05_ten, ct05_ma and ct06.
                    if (SPLIT_1.Length > 3)
                    {
                        sView.Cells[cellCT04.CellTemplate.RowIndex - 1, cellCT04.CellTemplate.ColIndex - 1].Value = SPLIT_1[0];
                        sView.Cells[cellCT05_Ten.CellTemplate.RowIndex - 1, cellCT05_Ten.CellTemplate.ColIndex - 1].Value = SPLIT_1[1];
                        sView.Cells[cellCT05_Ma.CellTemplate.RowIndex - 1, cellCT05_Ma.CellTemplate.ColIndex - 1].Value = SPLIT_1[2];
                        sView.Cells[cellCT06.CellTemplate.RowIndex - 1, cellCT06.CellTemplate.ColIndex - 1].Value = SPLIT_1[3];
                    }
                }
           //TinhSum
                tinhSum(ToKhaiInfo, sView, sheetIndex);
                // After the headers are restored, the footer totals (tinhSum, just above) and the
                // row numbers are rebuilt for the imported rows; setKey is not called here.
                setStt(ToKhaiInfo, sView, sheetIndex);
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region Tính sum cột
        /// <summary>
        /// For every table on the sheet, sums each footer column whose path is tongCot7 to
        /// tongCot12 over the data rows and writes the total into that footer cell. Each footer
        /// cell is optional, and one that is absent is neither summed nor written. The values
        /// summed come from the footer cell's own column, so each total sits in the same column as
        /// the values it adds up.
        /// </summary>
        public void tinhSum(HTKKCMCToKhaiInfo ToKhaiInfo, SheetView sView, int sheetIndex)
        {
            try
            {
                // Metadata and grid sheet are paired by the index the caller passes, which every
                // caller here takes from ActiveSheetIndex.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[t];
                    // Unlike setKey, this keeps the 1-based start and subtracts 1 inside the loop;
                    // rowStart + i - 1 is the same 0-based row either way.
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    HTKKCMCCellInfo cellCot7 = table.Footer.StaticCells.Find(x => x.Path == "tongCot7");
                    HTKKCMCCellInfo cellCot8 = table.Footer.StaticCells.Find(x => x.Path == "tongCot8");
                    HTKKCMCCellInfo cellCot9 = table.Footer.StaticCells.Find(x => x.Path == "tongCot9");
                    HTKKCMCCellInfo cellCot10 = table.Footer.StaticCells.Find(x => x.Path == "tongCot10");
                    HTKKCMCCellInfo cellCot11 = table.Footer.StaticCells.Find(x => x.Path == "tongCot11");
                    HTKKCMCCellInfo cellCot12 = table.Footer.StaticCells.Find(x => x.Path == "tongCot12");

                    double sumCot7 = 0;
                    double sumCot8 = 0;
                    double sumCot9 = 0;
                    double sumCot10 = 0;
                    double sumCot11 = 0;
                    double sumCot12 = 0;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        if (cellCot7 != null)
                            sumCot7 += Convert.ToDouble(sView.Cells[rowStart + i - 1, cellCot7.CellTemplate.ColIndex - 1].Value);
                        if (cellCot8 != null)
                            sumCot8 += Convert.ToDouble(sView.Cells[rowStart + i - 1, cellCot8.CellTemplate.ColIndex - 1].Value);
                        if (cellCot9 != null)
                            sumCot9 += Convert.ToDouble(sView.Cells[rowStart + i - 1, cellCot9.CellTemplate.ColIndex - 1].Value);
                        if (cellCot10 != null)
                            sumCot10 += Convert.ToDouble(sView.Cells[rowStart + i - 1, cellCot10.CellTemplate.ColIndex - 1].Value);
                        if (cellCot11 != null)
                            sumCot11 += Convert.ToDouble(sView.Cells[rowStart + i - 1, cellCot11.CellTemplate.ColIndex - 1].Value);
                        if (cellCot12 != null)
                            sumCot12 += Convert.ToDouble(sView.Cells[rowStart + i - 1, cellCot12.CellTemplate.ColIndex - 1].Value);
                    }
                    // Totals are written only after all rows have been summed, so a table with no
                    // rows gets 0 in every footer cell it has.
                    if (cellCot7 != null)
                        sView.Cells[cellCot7.CellTemplate.RowIndex - 1, cellCot7.CellTemplate.ColIndex - 1].Value = sumCot7;
                    if (cellCot8 != null)
                        sView.Cells[cellCot8.CellTemplate.RowIndex - 1, cellCot8.CellTemplate.ColIndex - 1].Value = sumCot8;
                    if (cellCot9 != null)
                        sView.Cells[cellCot9.CellTemplate.RowIndex - 1, cellCot9.CellTemplate.ColIndex - 1].Value = sumCot9;
                    if (cellCot10 != null)
                        sView.Cells[cellCot10.CellTemplate.RowIndex - 1, cellCot10.CellTemplate.ColIndex - 1].Value = sumCot10;
                    if (cellCot11 != null)
                        sView.Cells[cellCot11.CellTemplate.RowIndex - 1, cellCot11.CellTemplate.ColIndex - 1].Value = sumCot11;
                    if (cellCot12 != null)
                        sView.Cells[cellCot12.CellTemplate.RowIndex - 1, cellCot12.CellTemplate.ColIndex - 1].Value = sumCot12;
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion
        #region Tạo Key
        /// <summary>
        /// For every table, builds one string from the header cells ct04, ct05_ten, ct05_ma and
        /// ct06 and stores it in column AD in the row above the first data row, where
        /// FinishImportExcel reads it back. All four header cells must exist: if any Find returns
        /// null, the exception is swallowed and no key is written for that table or any table after
        /// it.
        /// </summary>
        public void setKey(HTKKCMCToKhaiInfo ToKhaiInfo, SheetView sView, int sheetIndex)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int C = HTKKFile.ColumnLettersToIndex("AD");
                // One key per table, so with several tables each writes its own AD cell above its
                // own data rows.
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[t];
                    // 0-based first data row; the key goes into the row one above it.
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCCellInfo cellCot04 = table.Header.StaticCells.Find(x => x.Path == "ct04");
                    HTKKCMCCellInfo cellCot05Ten = table.Header.StaticCells.Find(x => x.Path == "ct05_ten");
                    HTKKCMCCellInfo cellCot06 = table.Header.StaticCells.Find(x => x.Path == "ct06");
                    HTKKCMCCellInfo cellCot05Ma = table.Header.StaticCells.Find(x => x.Path == "ct05_ma");
                    string val_str = "";
                    // The key joins the raw values of ct04, ct05_ten, ct05_ma and ct06 with "___"
                    // between them, and null values add nothing but the separator. For example,
                    // "01", "Hà Nội", "HN" and "2016" give "01___Hà Nội___HN___2016".
                    val_str += sView.Cells[cellCot04.CellTemplate.RowIndex - 1, cellCot04.CellTemplate.ColIndex - 1].Value + "___";
                    val_str += sView.Cells[cellCot05Ten.CellTemplate.RowIndex - 1, cellCot05Ten.CellTemplate.ColIndex - 1].Value + "___";
                    val_str += sView.Cells[cellCot05Ma.CellTemplate.RowIndex - 1, cellCot05Ma.CellTemplate.ColIndex - 1].Value + "___";
                    val_str += sView.Cells[cellCot06.CellTemplate.RowIndex - 1, cellCot06.CellTemplate.ColIndex - 1].Value;
                    // Overwrites the earlier key on every call, so the stored string always
                    // matches the header cells as of the last edit.
                    sView.Cells[rowStart - 1, C - 1].Value = val_str;
                    
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion
        #region set Stt
        /// <summary>
        /// Writes 1, 2, 3 and so on into column B for each table's data rows, as many as
        /// table.RowsValues.Count. Example: start row 12 and three rows put 1, 2 and 3 into 0-based
        /// rows 11, 12 and 13. Numbering restarts at 1 for each table, and rows past the count keep
        /// whatever number they had before.
        /// </summary>
        public void setStt(HTKKCMCToKhaiInfo ToKhaiInfo, SheetView sView, int sheetIndex)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int cellSTT = HTKKFile.ColumnLettersToIndex("B");
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[t];
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {

                        // i indexes rows from the first data row, and i + 1 makes the visible
                        // numbering start at 1.
                        sView.Cells[rowStart + i - 1, cellSTT - 1].Value = i+1;
                    }
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion
        #endregion
        #region Update Formula
        /// <summary>
        /// Recomputes footer totals and row numbers on the active sheet without touching the AD
        /// key. The suffix does not pick a sheet, so the sheet being updated has to be the active
        /// one.
        /// </summary>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                tinhSum(ToKhaiInfo, sView, sheetIndex);
                setStt(ToKhaiInfo, sView, sheetIndex);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same as UpdateFormula_1, applied to the active sheet.
        /// </summary>
        public void UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                tinhSum(ToKhaiInfo, sView, sheetIndex);
                setStt(ToKhaiInfo, sView, sheetIndex);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same as UpdateFormula_1, applied to the active sheet.
        /// </summary>
        public void UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                tinhSum(ToKhaiInfo, sView, sheetIndex);
                setStt(ToKhaiInfo, sView, sheetIndex);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
