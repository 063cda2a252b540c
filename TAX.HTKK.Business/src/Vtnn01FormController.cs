/*
 * Runs a spreadsheet tax declaration form: it writes a settlement name and code, adds a button to
 * the statement sheets, and keeps each statement table's key cell, column totals and row numbers
 * current after edits, imports and formula updates. The shared helpers setKey, tinhSum and setStt
 * take one sheet index and use it both for the SheetView the caller passes and for
 * ToKhaiInfo.SheetInfos, so the spread's sheet order has to match the declaration's sheet order.
 * setKey and FinishImportExcel share one cell per table in column AD: setKey packs four header
 * values into it, and FinishImportExcel splits them back into the header after an Excel import.
 * isValidDuLieuTK runs three validators that clear and repaint data cells, using colours read from
 * the last sheet, and then colour each tab by the level reached. Many handlers catch their own
 * exceptions, so a failure usually leaves a sheet partly updated rather than stopping the caller.
 */
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using System.Drawing;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from the two cell positions below, every method gets the spread and the declaration
    /// objects as parameters. The same instance can therefore serve repeated events, as long as
    /// both objects describe the same form.
    /// </summary>
    public class Vtnn01FormController
    {
        #region Variable
        /// <summary>
        /// Both positions are worked out once, when the controller is created, and are only read
        /// afterwards. AutoBindData_0 fills the name cell and the code cell together, so moving one
        /// address usually means checking the other as well.
        /// </summary>
        private int[] cellTenQuyetToan = GeneralFunctions.ArrayCellId("H_5");
        private int[] cellMaQuyetToan = GeneralFunctions.ArrayCellId("AK_5");
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion
        #region Binding Info
        /// <summary>
        /// The settlement name and code are written only when a settlement code is present. In that
        /// case the name is written even if it is empty.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The name is written before the code. If the first write succeeds and the second
            // throws, only the name is set. A null PeriodInfo or a position outside the sheet ends
            // up in the catch and is only logged.
            try
            {
                // IsNullOrEmpty treats null and "" alike. In both cases nothing is written, and
                // the two cells keep whatever value they already had, because nothing here clears
                // them.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // ArrayCellId results are indexed as [column, row], so element 1 is the row
                    // and element 0 is the column.
                    sView.Cells[cellTenQuyetToan[1], cellTenQuyetToan[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaQuyetToan[1], cellMaQuyetToan[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                // GetCurrentMethod supplies this method's name as the log tag. The exception is
                // not rethrown, so the caller sees a normal return.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Adds a button with this caption, using the arguments 5 and 2, to whichever sheet is
        /// passed in. There is no try block, so an exception from setButton reaches the caller.
        /// ButtonClick_1 tests a fixed active cell, so moving the button here also means checking
        /// that test.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            GeneralFunctions.setButton(sView, 5, 2, "Tải bảng kê");
        }
        /// <summary>
        /// Same body as AutoBindData_1. The caller's choice of sView is the only thing that
        /// separates them.
        /// </summary>
        public void AutoBindData_2(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            GeneralFunctions.setButton(sView, 5, 2, "Tải bảng kê");
        }
        /// <summary>
        /// Same body as AutoBindData_1 and AutoBindData_2, with the same caption and the same
        /// arguments.
        /// </summary>
        public void AutoBindData_3(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            GeneralFunctions.setButton(sView, 5, 2, "Tải bảng kê");
        }
        #endregion
        #region CellChange
        /// <summary>
        /// Unlike CellChange_1 to CellChange_3, this handler rebuilds no key, totals or row
        /// numbers. Edits routed here change only the edited cell.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Each edit rebuilds the header key, the column totals and the row numbers. All three act
        /// on the active sheet, not on a fixed sheet index.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Each of the three helpers catches and discards its own exceptions. A failure
                // inside setKey therefore still lets tinhSum and setStt run. The catch below only
                // sees errors raised while the arguments are evaluated, such as an active index
                // that the Sheets indexer rejects.
                setKey(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                // The active index is passed as a separate argument and selects the SheetInfos
                // entry inside the helper. If the spread's sheets and the declaration's sheet list
                // are ordered differently, the wrong template positions are applied to this sheet.
                tinhSum(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
                setStt(ToKhaiInfo, winFpSpread.Sheets[winFpSpread.ActiveSheetIndex], winFpSpread.ActiveSheetIndex);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same three steps, in the same order, as CellChange_1. Only the handler name in a log
        /// entry differs.
        /// </summary>
        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Same three steps as CellChange_1 and CellChange_2. Each call reads ActiveSheetIndex
        /// again, so all three act on the sheet that is active at the time of each call.
        /// </summary>
        public void CellChange_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        #region ButtonClick
        /// <summary>
        /// The choice is made from the sheet's active cell, zero-based row 4 and column 1, rather
        /// than from idxRow and idxCol. A click anywhere else does nothing.
        /// </summary>
        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The spread's ActiveSheet is read, not a sheet chosen by index, so the test
                // applies to whichever sheet has focus when the click arrives.
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;

                // Both indices are zero-based, so this is the fifth row in column B. Any other
                // active cell falls through, and nothing is opened or logged.
                if (row == 4 && col == 1)
                {
                    // Only a file name is passed; ShowBangKe decides where it is found and how it
                    // is shown. The file is tied to the handler, not to the active sheet, so
                    // ButtonClick_1 always opens this one.
                    GeneralFunctions.ShowBangKe("Bangke_01_1_VTNN.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same active-cell test as ButtonClick_1, but with its own file name.
        /// </summary>
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (row == 4 && col == 1)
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
        /// Same active-cell test as ButtonClick_1, but with the third file name.
        /// </summary>
        public void ButtonClick_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (row == 4 && col == 1)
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
        #region Update Data

        /// <summary>
        /// Runs the checks for the three statement sheets in order. It returns true whenever no
        /// exception escapes, so the outcome is shown only through cell and tab colours. Any
        /// exception is logged and then thrown again to the caller.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 is not in this chain, so the first tab's colour changes only when
                // Validate_0 is called separately. Each validator catches its own exceptions. A
                // failure in one stops the checks for that sheet and leaves its tab colour
                // unchanged, while the next validator still runs. levelWarning is only read by the
                // validators and never written, so the levels they reach are not passed back
                // through it.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }

        }
        /// <summary>
        /// Sets the first tab's colour only from the level already stored in levelWarning under key
        /// 0. No cells are checked here.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetValidate = 0;

                // When key 0 is absent, TryGetValue sets sheetValidate to 0, so a missing entry
                // gives a white tab.
                levelWarning.TryGetValue(0, out sheetValidate);
            
                SheetView sView_ = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int startRow = table.Location.DataLocationTemplateRowStart - 1;


                int[] arrayCur = GeneralFunctions.ArrayCellId("E_22");
                string message_10 = HTKKFile.GetMessage(sView_, arrayCur);
                string message_20 = HTKKFile.GetMessage(sView_, GeneralFunctions.ArrayCellId("E_24"));
                // Only exactly 2 and exactly 1 get a colour. Any other stored level, including
                // negative or larger values, falls through to white.
                if (sheetValidate == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (sheetValidate == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // If any of the lookups above throws, for example on a sheet with no tables, the
                // exception is logged here and the first tab keeps its previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks the first statement sheet: the two header fields ct04 and ct06, then every data
        /// row. A missing value is painted with okColor and an invalid tax code with warningColor.
        /// Any failure raises the sheet level to 2, and at the end that level sets the tab colour.
        /// </summary>
        private void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Index 1 is used for ToKhaiInfo.SheetInfos, winFpSpread.Sheets and TabStrip
                // alike, so all three collections must list the sheets in the same order.
                int indexTabInfo = 1;

                int sheetValidate = 0;
                // The starting level comes from levelWarning, so a level already recorded
                // elsewhere is kept. This method can only raise it to 2, never lower it.
                levelWarning.TryGetValue(1, out sheetValidate);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[indexTabInfo];
                // A statement sheet that is absent from the declaration is skipped, and its tab
                // colour is left as it is.
                if (sheetInfo == null)
                    return;
                SheetView sView = winFpSpread.Sheets[indexTabInfo];

                // Both highlight colours are read as text from column E of the last sheet, row 16
                // for okColor and row 12 for warningColor. Changing those cells changes the
                // highlighting on all three statement sheets.
                string okColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // ColumnLettersToIndex is treated as one-based, so each use below subtracts 1 to
                // get the spread column.
                int col_C = HTKKFile.ColumnLettersToIndex("C");
                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_F = HTKKFile.ColumnLettersToIndex("F");
                int col_I = HTKKFile.ColumnLettersToIndex("I");
                int col_K = HTKKFile.ColumnLettersToIndex("K");
                int col_M = HTKKFile.ColumnLettersToIndex("M");
                int col_P = HTKKFile.ColumnLettersToIndex("P");
                int col_S = HTKKFile.ColumnLettersToIndex("S");
                int col_V = HTKKFile.ColumnLettersToIndex("V");

                if (sheetInfo != null)
                {
                    // Each table is checked against its own data start row and header cells.
                    // sheetValidate keeps its value across tables, so one failing table colours
                    // the whole tab.
                    for (int ij = 0; ij < sheetInfo.Tables.Count; ij++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[ij];
                        // The template row is one-based and the spread is zero-based. For a
                        // template start of 10, startRow is 9, and row x = 0 is read from spread
                        // row 9 with no further offset.
                        int startRow = table.Location.DataLocationTemplateRowStart - 1;
                        string[] arrString = new string[table.RowsInfo.Cells.Count];

                        // Find returns null if the template has no header cell with this path. The
                        // dereference two lines down then throws, the catch logs it, and this
                        // sheet's tab colour is not updated.
                        HTKKCMCCellInfo cell04 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct04"));
                        HTKKCMCCellInfo cell06 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct06"));
                        // The old highlight is cleared before the check, so a field that has since
                        // been corrected loses its colour. The same clearing is done for every
                        // checked cell in each row.
                        HTKKFile.RemoveValidate(sView, cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sView, cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1, false);

                        // Text is the displayed string, so a cell holding only spaces passes the
                        // emptiness test, while a cell with no value fails it.
                        string ct04 = sView.Cells[cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1].Text;
                        string ct06 = sView.Cells[cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1].Text;

                        if (string.IsNullOrEmpty(ct04))
                        {
                            // The colour argument here is okColor, the one used for every missing
                            // value. warningColor is passed only for the mstKH format check
                            // further down.
                            HTKKFile.SetNodeBackGroundPink(sView, cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1, okColor);
                            // The level is set to 2 rather than increased, so several failures
                            // give the same level as one.
                            sheetValidate = 2;
                        }
                        if (string.IsNullOrEmpty(ct06))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1, okColor);
                            sheetValidate = 2;
                        }


                        // Only the rows counted in RowsValues are checked, starting at the
                        // template's first data row.
                        for (int x = 0; x < table.RowsValues.Count; x++)
                        {
                            HTKKFile.RemoveValidate(sView, startRow + x, col_C - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_D - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_F - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_I - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_K - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_M - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_P - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_S - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_V - 1, false);

                            // The text columns are tested for emptiness. The two amount columns
                            // are read through Value and ConvertToDouble instead, so that they can
                            // be compared with zero.
                            string stt = sView.Cells[startRow + x, col_C - 1].Text;
                            string ngayBan = sView.Cells[startRow + x, col_D - 1].Text;
                            string Ten = sView.Cells[startRow + x, col_F - 1].Text;
                            string kiHieuHD = sView.Cells[startRow + x, col_I - 1].Text;
                            string soHD = sView.Cells[startRow + x, col_K - 1].Text;
                            string mathang = sView.Cells[startRow + x, col_M - 1].Text;
                            string mstKH = sView.Cells[startRow + x, col_P - 1].Text;
                            // Whatever ConvertToDouble returns for an empty or non-numeric cell
                            // decides whether that cell counts as missing under the zero test
                            // below.
                            double giatrihh = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_S - 1].Value);
                            double thue = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_V - 1].Value);

                            if (string.IsNullOrEmpty(stt))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_C - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(ngayBan))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_D - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(Ten))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_F - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(kiHieuHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_I - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(soHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_K - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(mathang))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_M - 1, okColor);
                                sheetValidate = 2;
                            }
                            // An empty tax code is flagged as missing. A filled one that fails
                            // CheckMaSoThue gets the other colour, and both cases count as errors.
                            if (string.IsNullOrEmpty(mstKH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_P - 1, okColor);
                                sheetValidate = 2;
                            }
                            else
                            {
                                // CheckMaSoThue runs only on non-empty text, so it never sees an
                                // empty string from this loop.
                                if (!ValidateBase.CheckMaSoThue(mstKH))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_P - 1, warningColor);
                                    sheetValidate = 2;
                                }
                            }
                            // A zero amount is treated the same as an empty one. Both the goods
                            // value and the tax must be non-zero.
                            if (giatrihh == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_S - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (thue == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_V - 1, okColor);
                                sheetValidate = 2;
                            }

                        }
                    }
                }

                // Level 2 gives a pink tab and level 1 a yellow tab. Anything else clears the tab
                // to white.
                if (sheetValidate == 2)
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.Pink;
                else if (sheetValidate == 1)
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // An exception ends the check for this sheet part way. Cells already painted stay
                // painted, and the tab keeps the colour it had before this run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Same checks as Validate_1 for the second statement sheet, plus the two unit price
        /// columns X and Z, which must also be non-zero.
        /// </summary>
        private void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Index 2 selects the third entry in SheetInfos, Sheets and TabStrip alike.
                int indexTabInfo = 2;

                int sheetValidate = 0;
                levelWarning.TryGetValue(1, out sheetValidate);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[indexTabInfo];
                // Returning here happens before any cell is cleared, so highlights left on this
                // sheet by an earlier run stay as they were.
                if (sheetInfo == null)
                    return;
                SheetView sView = winFpSpread.Sheets[indexTabInfo];


                // These are the same two colour cells on the last sheet that Validate_1 reads, so
                // all statement sheets share one pair of colours.
                string okColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                int col_C = HTKKFile.ColumnLettersToIndex("C");
                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_F = HTKKFile.ColumnLettersToIndex("F");
                int col_I = HTKKFile.ColumnLettersToIndex("I");
                int col_K = HTKKFile.ColumnLettersToIndex("K");
                int col_M = HTKKFile.ColumnLettersToIndex("M");
                int col_P = HTKKFile.ColumnLettersToIndex("P");
                int col_S = HTKKFile.ColumnLettersToIndex("S");
                int col_V = HTKKFile.ColumnLettersToIndex("V");
                // X and Z are the extra columns this sheet adds to the Validate_1 set. They are
                // cleared and checked in the same pass as the rest, so each row clears eleven
                // cells here instead of nine.
                int col_X = HTKKFile.ColumnLettersToIndex("X");
                int col_Z = HTKKFile.ColumnLettersToIndex("Z");


                if (sheetInfo != null)
                {
                    // The three validators repeat this code instead of sharing it, so a rule
                    // changed in one of them is not changed in the others.
                    for (int ij = 0; ij < sheetInfo.Tables.Count; ij++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[ij];
                        int startRow = table.Location.DataLocationTemplateRowStart - 1;
                        string[] arrString = new string[table.RowsInfo.Cells.Count];

                        // As in Validate_1, a missing ct04 or ct06 header cell makes the next line
                        // throw, which skips the tab colouring.
                        HTKKCMCCellInfo cell04 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct04"));
                        HTKKCMCCellInfo cell06 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct06"));
                        HTKKFile.RemoveValidate(sView, cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sView, cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1, false);

                        string ct04 = sView.Cells[cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1].Text;
                        string ct06 = sView.Cells[cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1].Text;

                        if (string.IsNullOrEmpty(ct04))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1, okColor);
                            sheetValidate = 2;
                        }
                        if (string.IsNullOrEmpty(ct06))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1, okColor);
                            sheetValidate = 2;
                        }


                        // Rows run from startRow to startRow + RowsValues.Count - 1. For three
                        // rows and a template start of 10, that is spread rows 9, 10 and 11.
                        for (int x = 0; x < table.RowsValues.Count; x++)
                        {
                            HTKKFile.RemoveValidate(sView, startRow + x, col_C - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_D - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_F - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_I - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_K - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_M - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_P - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_S - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_V - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_X - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_Z - 1, false);

                            string stt = sView.Cells[startRow + x, col_C - 1].Text;
                            string ngayBan = sView.Cells[startRow + x, col_D - 1].Text;
                            string Ten = sView.Cells[startRow + x, col_F - 1].Text;
                            string kiHieuHD = sView.Cells[startRow + x, col_I - 1].Text;
                            string soHD = sView.Cells[startRow + x, col_K - 1].Text;
                            string mathang = sView.Cells[startRow + x, col_M - 1].Text;
                            string mstKH = sView.Cells[startRow + x, col_P - 1].Text;
                            double giatrihh = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_S - 1].Value);
                            double thue = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_V - 1].Value);
                            // The unit columns go through the same ConvertToDouble as the amounts,
                            // so an empty cell and a zero are treated alike here too.
                            double dongiatrihh = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_X - 1].Value);
                            double dongiathue = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_Z - 1].Value);
                            if (string.IsNullOrEmpty(stt))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_C - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(ngayBan))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_D - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(Ten))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_F - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(kiHieuHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_I - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(soHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_K - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(mathang))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_M - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(mstKH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_P - 1, okColor);
                                sheetValidate = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(mstKH))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_P - 1, warningColor);
                                    sheetValidate = 2;
                                }
                            }
                            if (giatrihh == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_S - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (thue == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_V - 1, okColor);
                                sheetValidate = 2;
                            }
                            // The unit value and unit tax follow the rule for the amounts: zero
                            // counts as missing.
                            if (dongiatrihh == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_X - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (dongiathue == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_Z - 1, okColor);
                                sheetValidate = 2;
                            }

                        }
                    }
                }

                // Same three-way tab colouring as in Validate_1, applied to the third tab.
                if (sheetValidate == 2)
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.Pink;
                else if (sheetValidate == 1)
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // As in the other validators, an exception is logged, and the painting done so far
                // stays on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Same checks as Validate_1 for the third statement sheet. This sheet has no goods column,
        /// and its tax code and amounts sit in columns N, Q and T.
        /// </summary>
        private void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Index 3 selects the fourth entry in SheetInfos, Sheets and TabStrip. This is the
                // last tab coloured by the isValidDuLieuTK chain.
                int indexTabInfo = 3;

                int sheetValidate = 0;
                levelWarning.TryGetValue(1, out sheetValidate);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[indexTabInfo];
                // A null entry returns before any clearing, so old highlights on this sheet are
                // kept.
                if (sheetInfo == null)
                    return;
                SheetView sView = winFpSpread.Sheets[indexTabInfo];


                string okColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                int col_C = HTKKFile.ColumnLettersToIndex("C");
                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_F = HTKKFile.ColumnLettersToIndex("F");
                int col_I = HTKKFile.ColumnLettersToIndex("I");
                int col_K = HTKKFile.ColumnLettersToIndex("K");
                // N, Q and T replace the M, P, S and V of the other two sheets. With no goods
                // column, eight cells per row are cleared and checked here instead of nine.
                int col_N = HTKKFile.ColumnLettersToIndex("N");
                int col_Q = HTKKFile.ColumnLettersToIndex("Q");
                int col_T = HTKKFile.ColumnLettersToIndex("T");



                if (sheetInfo != null)
                {
                    for (int ij = 0; ij < sheetInfo.Tables.Count; ij++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[ij];
                        int startRow = table.Location.DataLocationTemplateRowStart - 1;
                        string[] arrString = new string[table.RowsInfo.Cells.Count];

                        HTKKCMCCellInfo cell04 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct04"));
                        HTKKCMCCellInfo cell06 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct06"));
                        HTKKFile.RemoveValidate(sView, cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sView, cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1, false);

                        string ct04 = sView.Cells[cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1].Text;
                        string ct06 = sView.Cells[cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1].Text;

                        if (string.IsNullOrEmpty(ct04))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell04.CellTemplate.RowIndex - 1, cell04.CellTemplate.ColIndex - 1, okColor);
                            sheetValidate = 2;
                        }
                        if (string.IsNullOrEmpty(ct06))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell06.CellTemplate.RowIndex - 1, cell06.CellTemplate.ColIndex - 1, okColor);
                            sheetValidate = 2;
                        }


                        // The row range is the same as in Validate_1, from startRow through
                        // RowsValues.Count rows; only the set of columns differs.
                        for (int x = 0; x < table.RowsValues.Count; x++)
                        {
                            HTKKFile.RemoveValidate(sView, startRow + x, col_C - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_D - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_F - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_I - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_K - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_N - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_Q - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow + x, col_T - 1, false);

                            string stt = sView.Cells[startRow + x, col_C - 1].Text;
                            string ngayBan = sView.Cells[startRow + x, col_D - 1].Text;
                            string Ten = sView.Cells[startRow + x, col_F - 1].Text;
                            string kiHieuHD = sView.Cells[startRow + x, col_I - 1].Text;
                            string soHD = sView.Cells[startRow + x, col_K - 1].Text;
                            string mstKH = sView.Cells[startRow + x, col_N - 1].Text;
                            double giatrihh = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_Q - 1].Value);
                            double thue = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + x, col_T - 1].Value);

                            if (string.IsNullOrEmpty(stt))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_C - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(ngayBan))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_D - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(Ten))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_F - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(kiHieuHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_I - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (string.IsNullOrEmpty(soHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_K - 1, okColor);
                                sheetValidate = 2;
                            }
                            // On this sheet the tax code is in column N, so both the missing-value
                            // and invalid-code colours go there.
                            if (string.IsNullOrEmpty(mstKH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_N - 1, okColor);
                                sheetValidate = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(mstKH))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_N - 1, warningColor);
                                    sheetValidate = 2;
                                }
                            }
                            // The amount in column Q and the tax in column T follow the rule that
                            // zero counts as missing.
                            if (giatrihh == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_Q - 1, okColor);
                                sheetValidate = 2;
                            }
                            if (thue == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + x, col_T - 1, okColor);
                                sheetValidate = 2;
                            }


                        }
                    }
                }

                // Same tab colouring rule, applied to the fourth tab.
                if (sheetValidate == 2)
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.Pink;
                else if (sheetValidate == 1)
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[indexTabInfo].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region FinishImportExcel

        /// <summary>
        /// Restores the four header fields of each table after an Excel import, using the text
        /// stored in column AD one row above the table's data. It then recomputes the totals and
        /// row numbers for the active sheet.
        /// </summary>
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the active sheet is restored, which is the sheet that received the import.
                // The same index selects the SheetInfos entry whose table positions are used.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[sheetIndex];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // AD is the key column that setKey also uses, so the two must name the same column
                // for a key to be read back.
                int colImport = HTKKFile.ColumnLettersToIndex("AD");


                // Each table is handled on its own. A table with no stored key is skipped, and the
                // rest are still restored.
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[i];
                    int startRow = table.Location.DataLocationTemplateRowStart - 1;
                    // startRow is already zero-based here, so startRow - 1 is the row just above
                    // the first data row. This is the same cell setKey writes to.
                    object valueImport = sView.Cells[startRow - 1, colImport - 1].Value;
                    // Tables with nothing in the key cell keep their header as it is.
                    if (valueImport == null)
                        continue;

                    // Find returns null for a header path that is missing from the template. A
                    // write below would then throw, the empty catch would end the method, and
                    // tinhSum and setStt would not run.
                    HTKKCMCCellInfo ct04 = table.Header.StaticCells.Find(x => x.Path == "ct04");
                    HTKKCMCCellInfo ct05_ten = table.Header.StaticCells.Find(x => x.Path == "ct05_ten");
                    HTKKCMCCellInfo ct06 = table.Header.StaticCells.Find(x => x.Path == "ct06");
                    HTKKCMCCellInfo ct05_ma = table.Header.StaticCells.Find(x => x.Path == "ct05_ma");

                    // The stored text must hold at least four parts separated by "___", in the
                    // order ct04, ct05_ten, ct05_ma, ct06. For example, "A___B___C___D" gives four
                    // fields. With three parts or fewer nothing is restored, and any parts after
                    // the fourth are ignored.
                    var arrString = valueImport.ToString().Split(new string[] { "___" }, StringSplitOptions.None);
                    if (arrString.Length > 3)
                    {
                        // Each piece is written back as a string. setKey turned every Value into
                        // text when it joined them, so a field that held a number before comes
                        // back as text.
                        sView.Cells[ct04.CellTemplate.RowIndex - 1, ct04.CellTemplate.ColIndex - 1].Value = arrString[0];
                        sView.Cells[ct05_ten.CellTemplate.RowIndex - 1, ct05_ten.CellTemplate.ColIndex - 1].Value = arrString[1];
                        sView.Cells[ct05_ma.CellTemplate.RowIndex - 1, ct05_ma.CellTemplate.ColIndex - 1].Value = arrString[2];
                        sView.Cells[ct06.CellTemplate.RowIndex - 1, ct06.CellTemplate.ColIndex - 1].Value = arrString[3];
                    }                    
                }
                // Totals and numbering are recomputed after the headers are restored, because an
                // import can change the number of rows.
                tinhSum(ToKhaiInfo, sView, sheetIndex);
                setStt(ToKhaiInfo, sView, sheetIndex);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #region UpdateFormula

        /// <summary>
        /// Recomputes the totals and row numbers for whichever sheet is active when this runs.
        /// </summary>
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Unlike the CellChange handlers, this does not rebuild the header key, so the AD
                // cell keeps whatever setKey last wrote.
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
        /// Same body as UpdateFormula_1, acting on whichever sheet is active.
        /// </summary>
        public void UpdateFormula_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
        /// Same body as UpdateFormula_1 and UpdateFormula_2.
        /// </summary>
        public void UpdateFormula_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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

        /// <summary>
        /// tinh tong cac cot
        /// </summary>
        public void tinhSum(HTKKCMCToKhaiInfo ToKhaiInfo, SheetView sView, int sheetIndex)
        {
            try
            {
                // Spread cells are zero-based while template positions are one-based, which is why
                // every index below subtracts 1. Here startRow keeps the template value and each
                // row read uses startRow + x - 1. For example, a template start of 10 reads spread
                // rows 9, 10 and so on, the same rows the validators reach through their own
                // startRow - 1.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // The six running sums are declared inside this loop, so they start at 0 for each
                // table and totals from different tables never mix.
                for (int ij = 0; ij < sheetInfo.Tables.Count; ij++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[ij];
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    // Footer cells are looked up by path. If a table's footer lacks one of these
                    // paths, that column gets no total and its rows are not read for it.
                    HTKKCMCCellInfo sumCol7 = table.Footer.StaticCells.Find(x => x.Path == "tongCot7");
                    HTKKCMCCellInfo sumCol8 = table.Footer.StaticCells.Find(x => x.Path == "tongCot8");
                    HTKKCMCCellInfo sumCol9 = table.Footer.StaticCells.Find(x => x.Path == "tongCot9");
                    HTKKCMCCellInfo sumCol10 = table.Footer.StaticCells.Find(x => x.Path == "tongCot10");
                    HTKKCMCCellInfo sumCol11 = table.Footer.StaticCells.Find(x => x.Path == "tongCot11");
                    HTKKCMCCellInfo sumCol12 = table.Footer.StaticCells.Find(x => x.Path == "tongCot12");
                    // c13 to c18 hold the sums for the footer cells tongCot7 to tongCot12, in that
                    // order.
                    double c13 = 0;
                    double c14 = 0;
                    double c15 = 0;
                    double c16 = 0;
                    double c17 = 0;
                    double c18 = 0;
                    // Only the column comes from the footer cell. The row comes from the data
                    // start, so each total adds its footer cell's own column over all data rows.
                    for (int x = 0; x < table.RowsValues.Count; x++)
                    {
                        if (sumCol7 != null)
                            c13 += Convert.ToDouble(sView.Cells[startRow + x - 1, sumCol7.CellTemplate.ColIndex - 1].Value);
                        if (sumCol8 != null)
                            c14 += Convert.ToDouble(sView.Cells[startRow + x - 1, sumCol8.CellTemplate.ColIndex - 1].Value);
                        if (sumCol9 != null)
                            c15 += Convert.ToDouble(sView.Cells[startRow + x - 1, sumCol9.CellTemplate.ColIndex - 1].Value);
                        if (sumCol10 != null)
                            c16 += Convert.ToDouble(sView.Cells[startRow + x - 1, sumCol10.CellTemplate.ColIndex - 1].Value);
                        if (sumCol11 != null)
                            c17 += Convert.ToDouble(sView.Cells[startRow + x - 1, sumCol11.CellTemplate.ColIndex - 1].Value);
                        if (sumCol12 != null)
                            c18 += Convert.ToDouble(sView.Cells[startRow + x - 1, sumCol12.CellTemplate.ColIndex - 1].Value);
                    }
                    // Totals are written only after every row is read. A footer cell never
                    // receives a partial sum, and a table with no rows gets 0 in each of its total
                    // cells.
                    if (sumCol7 != null)
                        sView.Cells[sumCol7.CellTemplate.RowIndex - 1, sumCol7.CellTemplate.ColIndex - 1].Value = c13;
                    if (sumCol8 != null)
                        sView.Cells[sumCol8.CellTemplate.RowIndex - 1, sumCol8.CellTemplate.ColIndex - 1].Value = c14;
                    if (sumCol9 != null)
                        sView.Cells[sumCol9.CellTemplate.RowIndex - 1, sumCol9.CellTemplate.ColIndex - 1].Value = c15;
                    if (sumCol10 != null)
                        sView.Cells[sumCol10.CellTemplate.RowIndex - 1, sumCol10.CellTemplate.ColIndex - 1].Value = c16;
                    if (sumCol11 != null)
                        sView.Cells[sumCol11.CellTemplate.RowIndex - 1, sumCol11.CellTemplate.ColIndex - 1].Value = c17;
                    if (sumCol12 != null)
                        sView.Cells[sumCol12.CellTemplate.RowIndex - 1, sumCol12.CellTemplate.ColIndex - 1].Value = c18;
                }

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds one key per table from the four header fields, in the order ct04, ct05_ten,
        /// ct05_ma, ct06. It is stored in column AD one row above the first data row, which is the
        /// same cell FinishImportExcel reads back.
        /// </summary>
        public void setKey(HTKKCMCToKhaiInfo ToKhaiInfo, SheetView sView, int sheetIndex)
        {
            try
            {
                // sheetIndex selects the declaration sheet, while sView is the spread sheet that
                // is written. The callers shown pass the active sheet for both.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int colKey = HTKKFile.ColumnLettersToIndex("AD");
                // Tables are keyed one at a time, so keys already written for earlier tables stay
                // in place if a later table throws.
                for (int ij = 0; ij < sheetInfo.Tables.Count; ij++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[ij];
                    int startRow = table.Location.DataLocationTemplateRowStart - 1;
                    // Find returns null when a header path is missing from the template. The next
                    // dereference then throws, and the catch below ends keying for the remaining
                    // tables as well.
                    HTKKCMCCellInfo ct04 = table.Header.StaticCells.Find(x => x.Path == "ct04");
                    HTKKCMCCellInfo ct05_ten = table.Header.StaticCells.Find(x => x.Path == "ct05_ten");
                    HTKKCMCCellInfo ct06 = table.Header.StaticCells.Find(x => x.Path == "ct06");
                    HTKKCMCCellInfo ct05_ma = table.Header.StaticCells.Find(x => x.Path == "ct05_ma");
                    // Starting from an empty string keeps the result a string even when every
                    // header cell is null. In that case the key is just the three separators, nine
                    // underscores in all.
                    string key = "";
                    // The values are joined with "___" between them. A null header value adds an
                    // empty piece, so the other fields keep their positions. For
                    // example, "X", null, "Y", "Z" gives "X______Y___Z".
                    key += sView.Cells[ct04.CellTemplate.RowIndex - 1, ct04.CellTemplate.ColIndex - 1].Value + "___";
                    key += sView.Cells[ct05_ten.CellTemplate.RowIndex - 1, ct05_ten.CellTemplate.ColIndex - 1].Value + "___";
                    key += sView.Cells[ct05_ma.CellTemplate.RowIndex - 1, ct05_ma.CellTemplate.ColIndex - 1].Value + "___";
                    key += sView.Cells[ct06.CellTemplate.RowIndex - 1, ct06.CellTemplate.ColIndex - 1].Value;
                    // startRow is already zero-based, so startRow - 1 is the row above the data.
                    // For a template start of 10, startRow is 9 and the key goes to spread row 8.
                    sView.Cells[startRow - 1, colKey - 1].Value = key;
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Numbers the data rows 1, 2, 3 and so on in column B, restarting at 1 in each table. For
        /// example, a table with three rows gets 1, 2 and 3.
        /// </summary>
        public void setStt(HTKKCMCToKhaiInfo ToKhaiInfo, SheetView sView, int sheetIndex)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // The numbers go into column B, through the same one-based-to-zero-based step used
                // for every column in this class.
                int col_B = HTKKFile.ColumnLettersToIndex("B");
                for (int ij = 0; ij < sheetInfo.Tables.Count; ij++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[ij];
                    // The template value is kept one-based here, as in tinhSum, so row x is
                    // written at startRow + x - 1.
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    // Only the rows counted in RowsValues are numbered. Rows below that count keep
                    // whatever number they already had.
                    for (int x = 0; x < table.RowsValues.Count; x++)
                    {
                        // x + 1 is stored as an int Value, and x starts again at 0 in each table.
                        // Numbering is therefore 1, 2, 3 within each table, however many rows
                        // earlier tables hold.
                        sView.Cells[startRow + x - 1, col_B - 1].Value = x + 1;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
