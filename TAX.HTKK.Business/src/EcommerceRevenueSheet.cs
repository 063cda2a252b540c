/*
 * Handles the grid events of a one-sheet declaration form. It fills header cells from period data,
 * reacts to cell edits, checks table rows, opens a linked list from one button cell, and writes
 * fixed codes into column O after an Excel import. Each handler works on sheet 0 of the FpSpread
 * control and on the first HTKKCMCSheetInfo of ToKhaiInfo. CellChange_0 keeps the two in step by
 * copying edited table cells into that model, and Validate_0 reads row values from the model
 * rather than from the grid. Every handler catches its own exceptions and logs them under the
 * method name instead of passing them on.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class EcommerceRevenueSheet
    {
        /// <summary>
        /// Codes that FinishImportExcel writes into column O, one per table in table order; a fifth
        /// or later table gets an empty string instead.
        /// </summary>
        string tieuMuc1 = "1749";
        string tieuMuc2 = "1099";
        string tieuMuc3 = "1701";
        string tieuMuc4 = "1003";

        /// <summary>
        /// Values that the text of cell O_66 (cellCt05) is compared against in CellChange_0; each
        /// one selects which dependent cells are passed to LockUnLockCol with the flags (false,
        /// true).
        /// </summary>
        private const string So_TK = "1";
        private const string So_QD = "2";
        private const string So_TB = "3";


        /// <summary>
        /// Cell coordinates resolved once when the object is built. Index 1 serves as the
        /// zero-based row and index 0 as the zero-based column of sView.Cells. Adding 1 to either
        /// gives the one-based form that CellChange_0 receives in iRow and iCol and that
        /// LockUnLockCol is given.
        /// </summary>
        int[] cellLoaiKyTen         = GeneralFunctions.ArrayCellId("D_75");
        int[] cellLoaiKyMa          = GeneralFunctions.ArrayCellId("O_75");
        int[] cellCt05              = GeneralFunctions.ArrayCellId("O_66");
        int[] cellkyThue            = GeneralFunctions.ArrayCellId("F_75");
        int[] cellNgayQD            = GeneralFunctions.ArrayCellId("D_77");
        int[] cellNgayTB            = GeneralFunctions.ArrayCellId("D_79");
        #region Tự động bind dữ liệu
        /// <summary>
        /// Writes PeriodInfo.LanXuatBan into O_50 and PeriodInfo.MaHSDuAnDT into E_38. Only the
        /// grid is written here; the sheet model is not updated.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try {
                int[] cellOffset = GeneralFunctions.ArrayCellId("O_50");
                sView.Cells[cellOffset[1], cellOffset[0]].Text = PeriodInfo.LanXuatBan;
                int[] cellOffset2 = GeneralFunctions.ArrayCellId("E_38");
                sView.Cells[cellOffset2[1], cellOffset2[0]].Text = PeriodInfo.MaHSDuAnDT;//mã dự án đầu tư                
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Tính toán giá trị thay đổi ô
        /// <summary>
        /// Runs after a cell edit with the one-based iRow and iCol. It first applies the O_66 and
        /// D_75 rules to dependent cells, then copies the edited cell into the table model when it
        /// lies inside a table.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // Only the row is tested here, so an edit to any column on the O_66 row re-runs
                // this block, not just the O_66 cell itself.
                if (iRow == cellCt05[1] + 1) {
                    string ct05 = sView.Cells[cellCt05[1], cellCt05[0]].Text;
                    // Choice "1" forces the type code to M with the label Tháng and gives the
                    // period cell a fresh 00/0000 mask, whatever type was chosen before.
                    if (ct05 == So_TK) {
                        sView.Cells[cellLoaiKyMa[1], cellLoaiKyMa[0]].Text = "M";
                        sView.Cells[cellLoaiKyTen[1], cellLoaiKyTen[0]].Text = "Tháng";
                        GeneralFunctions.LockUnLockCol(sView, cellLoaiKyTen[1] + 1, cellLoaiKyTen[0] + 1, true, false);
                        GeneralFunctions.LockUnLockCol(sView, cellkyThue[1] + 1, cellkyThue[0] + 1, false, true);
                        MaskCellType maskType = new MaskCellType();
                        maskType.MaskChar = '.';
                        maskType.Mask = "00/0000";
                        // The old text is cleared and the cell type reset before the new mask is
                        // set. This way a value entered under the previous format does not stay in
                        // a cell whose mask no longer fits it.
                        sView.Cells[cellkyThue[1], cellkyThue[0]].Text = "";
                        sView.Cells[cellkyThue[1], cellkyThue[0]].ResetCellType();
                        sView.Cells[cellkyThue[1], cellkyThue[0]].CellType = maskType;
                    }
                    else {
                        // Any other choice clears the type code but leaves the D_75 label as it
                        // was. It passes both the type cell and the period cell with (true, true).
                        sView.Cells[cellLoaiKyMa[1], cellLoaiKyMa[0]].Text = "";
                        GeneralFunctions.LockUnLockCol(sView, cellLoaiKyTen[1] + 1, cellLoaiKyTen[0] + 1, true, true);
                        GeneralFunctions.LockUnLockCol(sView, cellkyThue[1] + 1, cellkyThue[0] + 1, true, true);
                    }

                    // The two date cells are handled independently, and each gets (false, true)
                    // only when O_66 holds its own code. For example, a value of "3" gives D_79
                    // (false, true) and D_77 (true, true).
                    if (ct05 == So_QD) {
                        GeneralFunctions.LockUnLockCol(sView, cellNgayQD[1] + 1, cellNgayQD[0] + 1, false, true);
                    }
                    else {
                        GeneralFunctions.LockUnLockCol(sView, cellNgayQD[1] + 1, cellNgayQD[0] + 1, true, true);
                    }

                    if (ct05 == So_TB) {
                        GeneralFunctions.LockUnLockCol(sView, cellNgayTB[1] + 1, cellNgayTB[0] + 1, false, true);
                    }
                    else {
                        GeneralFunctions.LockUnLockCol(sView, cellNgayTB[1] + 1, cellNgayTB[0] + 1, true, true);
                    }
                }
                // Thay đổi loại kỳ
                if (iRow == cellLoaiKyTen[1] + 1 && iCol == cellLoaiKyTen[0] + 1) {
                    // The mask follows the code in O_75, not the label that was edited: Y gives
                    // 0000, Q 0/0000, M 00/0000 and D 00/00/0000. Any other code, including an
                    // empty one, leaves Mask unset on the new MaskCellType, which is still
                    // applied.
                    string strKyMa = sView.Cells[cellLoaiKyMa[1], cellLoaiKyMa[0]].Text;

                    MaskCellType maskType = new MaskCellType();
                    maskType.MaskChar = '.';
                    switch (strKyMa) {
                        case "Y":
                            maskType.Mask = "0000";
                            break;
                        case "Q":
                            maskType.Mask = "0/0000";
                            break;
                        case "M":
                            maskType.Mask = "00/0000";
                            break;
                        case "D":
                            maskType.Mask = "00/00/0000";
                            break;
                    }
                    sView.Cells[cellkyThue[1], cellkyThue[0]].Text = "";
                    sView.Cells[cellkyThue[1], cellkyThue[0]].ResetCellType();
                    sView.Cells[cellkyThue[1], cellkyThue[0]].CellType = maskType;
                }

                // An edit that falls inside a table region (index 0 or more) is copied from the
                // grid into sInfo, which is what Validate_0 later reads. Edits outside every table
                // stop here.
                int index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                if (index >= 0) {
                    GeneralFunctions.UpdateFromSViewToSInfoStaticLarge(sView, (int)iRow, (int)iCol, sInfo);
                }
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Ham Validate
        /// <summary>
        /// Re-checks every row of every table in sheet 0's model. It clears old highlights, marks
        /// failing cells pink, and colors the first tab from the resulting level.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try {
                int levelError, colCt2, colCt3, colCt4, colCt5, j;
                levelError = 0;
                // Starts from the level already stored for sheet 0; if the key is missing,
                // TryGetValue leaves 0. The checks below can only set it to 2, so the final value
                // is 2 if any row fails and otherwise the stored level.
                levelWarning.TryGetValue(0, out levelError);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Both message texts come from the last sheet of the control, from column E on its
                // 12th and 13th grid rows. They are passed to SetNodeBackGroundPink along with the
                // one-based row number j+1.
                string tenNguoiNopThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[11,
                    HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string tieuDeLoi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12,
                    HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Column numbers are used here as one-based values: they are compared directly
                // with CellTemplate.ColIndex and reduced by 1 only when indexing sView.Cells.
                int colStt = HTKKFile.ColumnLettersToIndex("B");
                colCt2 = HTKKFile.ColumnLettersToIndex("D");
                colCt3 = HTKKFile.ColumnLettersToIndex("E");
                colCt4 = HTKKFile.ColumnLettersToIndex("F");
                colCt5 = HTKKFile.ColumnLettersToIndex("G");

                foreach (HTKKCMCTableInfo table in sInfo.Tables) {
                    // Positions of columns D to G within each row's value list. They are looked up
                    // once per table because every row of a table shares RowsInfo.
                    int cellCt2 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt2);
                    int cellCt3 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt3);
                    int cellCt4 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt4);
                    int cellCt5 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt5);
                    for (j = 0; j < table.RowsValues.Count; j++) {
                        // startRow is the table's one-based first data row, so row j of the table
                        // is grid row startRow + j - 1.
                        int startRow = table.Location.DataLocationTemplateRowStart;
                        // Reset all highlights for this row before re-validating
                        foreach (HTKKCMCTableCellInfo c in table.RowsInfo.Cells) {
                            // Only columns after B up to G are cleared, which covers every column
                            // the checks below can mark.
                            if (c.CellTemplate.ColIndex <= colStt || c.CellTemplate.ColIndex > colCt5) continue;
                            HTKKFile.RemoveValidate(sView, startRow + j - 1, c.CellTemplate.ColIndex - 1, false);
                        }
                        // Lấy cột Optional
                        bool havaToValidate = false;
                        havaToValidate = GeneralFunctions.HaveToValidateRow(
                            table.RowsInfo,
                            table.RowsValues[j].RowValue.ToArray()
                            );
                        // Rows that HaveToValidateRow rejects keep their cleared state and add
                        // nothing to levelError.
                        if (!havaToValidate) continue;

                        #region VALIDATE FORMAT 
                        string maSoThue = table.RowsValues[j].RowValue[cellCt2];
                        string maChungKhoan = table.RowsValues[j].RowValue[cellCt3];
                        string ngayMua = table.RowsValues[j].RowValue[cellCt4];
                        string giaMua = table.RowsValues[j].RowValue[cellCt5];

                        // The empty and "0" checks apply only to tables named table_1 and table_2;
                        // other tables get only the column D check. A giaMua value of "0" is
                        // flagged, while an empty one is not.
                        if ((table.TableName == "table_1" || table.TableName == "table_2") && string.IsNullOrEmpty(maChungKhoan)) {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + j - 1, colCt3 - 1, tenNguoiNopThue, j+1);
                            levelError = 2;
                        }
                        if ((table.TableName == "table_1" || table.TableName == "table_2") && string.IsNullOrEmpty(ngayMua)) {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + j - 1, colCt4 - 1, tenNguoiNopThue, j+1);
                            levelError = 2;
                        }
                        if ((table.TableName == "table_1" || table.TableName == "table_2") && giaMua == "0") {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + j - 1, colCt5 - 1, tenNguoiNopThue, j+1);
                            levelError = 2;
                        }
                        // The column D value is checked only when present, so an empty one passes.
                        // This error shows the second message text rather than the first.
                        if (!String.IsNullOrEmpty(maSoThue) && !ValidateBase.CheckMaSoThueCCCD(maSoThue)) {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + j - 1, colCt2 - 1, tieuDeLoi, j+1);
                            levelError = 2;
                        }
                        #endregion
                    }
                }
                // Only the first tab is colored here; levels for other sheets are applied by
                // isValidDuLieuTK.
                if (levelError == 2) winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelError == 1) winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Xác nhận tờ khai
        /// <summary>
        /// Clears the big-data error log, runs Validate_0, and then recolors each tab listed in
        /// levelWarning.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try {
                HTKKFile.deleteLogErrorBigData();
                bool ktLoi = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                foreach (var item in levelWarning) {
                    int sheetIndex = item.Key;
                    int levelValidate = item.Value;
                    if (levelValidate == 2) {
                        // Level 2 always makes the tab pink. Level 1 turns a tab yellow only while
                        // it is still white, so a tab that Validate_0 has just made pink stays
                        // pink.
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                    } else if (levelValidate == 1) {
                        if(winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                    }
                }
                // ktLoi is never changed, so the result is true whenever no exception is thrown,
                // whatever errors were highlighted; only the catch path returns false.
                return ktLoi;
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion
        #region Sự kiện Click chuột
        /// <summary>
        /// Opens the named list workbook when the active cell is zero-based row 30, column 2 (grid
        /// row 31, column C); clicks anywhere else do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<string, int> DicSheet)
        {
            try {
                int columnActive = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowActive = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (rowActive == 30 && columnActive == 2)  {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_BKNT_TMDT.xls");
                }

            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Sự kiện tờ khai kết thúc quá trình Import từ XML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try {

            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Sự kiện tờ khai kết thúc quá trình Import từ Excel
        /// <summary>
        /// Writes a fixed code into column O of every data row after an Excel import, choosing the
        /// code by the table's position in sInfo.Tables.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try {
                SheetView sView = winFpSpread.Sheets[0];
                HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Column O is written at zero-based index colCt6 - 1, one grid row per entry in
                // RowsValues, starting at the table's first data row.
                int colCt6 = HTKKFile.ColumnLettersToIndex("O");
                int i = 0;
                foreach (HTKKCMCTableInfo table in sInfo.Tables) {
                    int startRowDetail = table.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < table.RowsValues.Count; j++) {
                        Cell cell = sView.Cells[startRowDetail + j - 1, colCt6 - 1];
                        // i counts tables, not rows, so all rows of one table receive the same
                        // code. For example, every row of the third table gets "1701", and the
                        // rows of a fifth table are blanked.
                        switch (i) {
                            case 0:
                                cell.Text = tieuMuc1;
                                break;
                            case 1:
                                cell.Text = tieuMuc2;
                                break;
                            case 2:
                                cell.Text = tieuMuc3;
                                break;
                            case 3:
                                cell.Text = tieuMuc4;
                                break;
                            default:
                                cell.Text = "";
                                break;
                        }
                    }
                    i++;
                }
            } catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
