/*
 * Handles the events of a declaration shown on two sheets of a FarPoint spreadsheet: binding, cell
 * changes, button clicks, tab colouring, clearing and refreshing. AutoBindData_0 has to run first,
 * because it caches the header and declaration info that ThayDoiHinhThucKhaiThay, Refresh_1 and
 * LockBangTKNeuCoPhuLuc read later. Several handlers write 1 or 0 into the cellTemPhuLuc cell,
 * depending on whether SheetInfos[1] exists. LockBangTKNeuCoPhuLuc then branches on the same test:
 * it either resets and locks the table rows of sheet 0 or unlocks them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class TncnDtv04Nckt251
    {
        /// <summary>
        /// Each cell array is used with element 1 as the zero-based row and element 0 as the column
        /// in sView.Cells[row, col]. CellChange_0 sets this box to false when cellToChucKhaiThay is
        /// true after a change on that box's row.
        /// </summary>
        int[] cellCaNhanDuocMienGiamThue = GeneralFunctions.ArrayCellId("C_22");
        /// <summary>
        /// When this cell is true, ThayDoiHinhThucKhaiThay copies header values into the contact
        /// cells; when it is false, they are blanked.
        /// </summary>
        int[] cellToChucKhaiThay = GeneralFunctions.ArrayCellId("C_24");

        /// <summary>
        /// cellCt12 to cellCt19 are the eight contact cells that ThayDoiHinhThucKhaiThay writes. In
        /// order they receive tenNNT, mst, dchiNNT, tenHuyenNNT, tenTinhNNT, dthoaiNNT, faxNNT and
        /// emailNNT.
        /// </summary>
        int[] cellCt12 = GeneralFunctions.ArrayCellId("L_46");
        int[] cellCt13 = GeneralFunctions.ArrayCellId("H_48");
        int[] cellCt14 = GeneralFunctions.ArrayCellId("H_50");
        int[] cellCt15 = GeneralFunctions.ArrayCellId("H_52");
        int[] cellCt16 = GeneralFunctions.ArrayCellId("H_54");
        int[] cellCt17 = GeneralFunctions.ArrayCellId("F_56");
        int[] cellCt18 = GeneralFunctions.ArrayCellId("L_56");
        int[] cellCt19 = GeneralFunctions.ArrayCellId("S_56");
        /// <summary>
        /// Receives 1 when ToKhaiInfo.SheetInfos[1] is non-null and 0 otherwise. AutoBindData_0,
        /// CellChange_0, isValidDuLieuTK, ClearData_1 and Refresh_1 all rewrite it.
        /// </summary>
        int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AI_24");
        /// <summary>
        /// Both fields are only set in AutoBindData_0; Refresh_1 and
        /// LockBangTKNeuCoPhuLuc read _ToKhaiInfo, so they need that call to have run first.
        /// </summary>
        HTKKHeaderInfo _HeaderInfo = null;
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Steps run in order: cache the info objects, choose isDefault, update the contact cells,
        /// write the flag cell, then lock or unlock the rows. An exception is logged and not
        /// rethrown, so any earlier steps stay applied.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // These are set before ThayDoiHinhThucKhaiThay runs, because it reads _HeaderInfo
                // and would throw on null when the checkbox is true.
                _HeaderInfo = HeaderInfo;
                _ToKhaiInfo = ToKhaiInfo;
                // isDefault is true only when KieuKy equals "D" and cellCt13 is blank after
                // trimming. For example, "D" with an empty cell gives true. Any other KieuKy, or
                // "D" with text in the cell, gives false and leaves the contact cells as they are.
                bool isDefault = PeriodInfo.KieuKy != "D" || !string.IsNullOrEmpty(sView.Cells[cellCt13[1], cellCt13[0]].Text.Trim()) ? false : true;
                this.ThayDoiHinhThucKhaiThay(sView, PeriodInfo, isDefault);
                sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;

                // Cap nhat ket qua thuc hien theo phu luc new - 0sheet
                LockBangTKNeuCoPhuLuc(sView);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Stops the two checkboxes from both being true, then refreshes the flag cell and the lock
        /// state. Errors are logged and swallowed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                bool caNhanDuocMienGiamThue = Convert.ToBoolean(sView.Cells[cellCaNhanDuocMienGiamThue[1], cellCaNhanDuocMienGiamThue[0]].Value);
                bool toChucKhaiThay = Convert.ToBoolean(sView.Cells[cellToChucKhaiThay[1], cellToChucKhaiThay[0]].Value);
                // iRow is compared with the stored row plus one. So for a stored zero-based row r,
                // only a change reported at iRow r + 1 clears the other box.
                if (iRow == cellCaNhanDuocMienGiamThue[1] + 1 && caNhanDuocMienGiamThue)
                {
                    sView.Cells[cellToChucKhaiThay[1], cellToChucKhaiThay[0]].Value = false;
                }
                // neu check vao to chuc khai thay se set check tick "ca nhan duoc mien thue = false"
                if (iRow == cellToChucKhaiThay[1] + 1 && toChucKhaiThay)
                {
                    sView.Cells[cellCaNhanDuocMienGiamThue[1], cellCaNhanDuocMienGiamThue[0]].Value = false;
                }

                // Set gia tri Phu luc
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Acts only while sheet 0 is active. idxRow and idxCol are not read, so every call made
        /// while that sheet is active reapplies the contact cells.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    // Passes isDefault true, so unlike AutoBindData_0 it overwrites the contact
                    // cells even when cellCt13 already holds text.
                    this.ThayDoiHinhThucKhaiThay(winFpSpread.Sheets[0], PeriodInfo, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns true whenever the flag write succeeds. No cell data is checked, and levelWarning
        /// and HeaderInfo are not read. A failure is logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Cap nhat ket qua thuc hien theo phu luc new
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Colours tab 0 from levelWarning key 0: 2 gives pink and 1 gives yellow. Any other value
        /// gives white, including a missing key, which TryGetValue leaves at 0. There is no try
        /// block, so an exception here reaches the caller.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
            int validateResult = 0;
            levelWarning.TryGetValue(0, out validateResult);
            if (validateResult == 2)
                sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
            else
                if (validateResult == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
        }

        /// <summary>
        /// Colours the appendix tab from the key 1 level, and leaves it untouched when no
        /// appendix sheet exists.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheets[1] is read before the null check, so the spread needs a second sheet even
                // when SheetInfos[1] is null.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int validateResult = 0;
                levelWarning.TryGetValue(1, out validateResult);
                if (sheetInfo == null)
                    return;
                if (validateResult == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else
                    if (validateResult == 1)
                        sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else
                        sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region[Ham khac]
        /// <summary>
        /// Reads the checkbox at cellToChucKhaiThay and acts only when isDefault is true. If the
        /// box is true, it copies eight header values into the contact cells; if false, it writes
        /// empty strings there. PeriodInfo is not read.
        /// </summary>
        public void ThayDoiHinhThucKhaiThay(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            bool toChucKhaiThay = Convert.ToBoolean(sView.Cells[cellToChucKhaiThay[1], cellToChucKhaiThay[0]].Value);
            if (toChucKhaiThay)
            {
                // With isDefault false, neither branch writes anything; this is how AutoBindData_0
                // keeps values already typed in.
                if (isDefault)
                {
                    // Needs _HeaderInfo from AutoBindData_0. Before that call this line throws,
                    // and ButtonClick_0 logs and rethrows the error.
                    sView.Cells[cellCt12[1], cellCt12[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[cellCt13[1], cellCt13[0]].Value = _HeaderInfo.mst;
                    sView.Cells[cellCt14[1], cellCt14[0]].Value = _HeaderInfo.dchiNNT;
                    sView.Cells[cellCt15[1], cellCt15[0]].Value = _HeaderInfo.tenHuyenNNT;
                    sView.Cells[cellCt16[1], cellCt16[0]].Value = _HeaderInfo.tenTinhNNT;
                    sView.Cells[cellCt17[1], cellCt17[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[cellCt18[1], cellCt18[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[cellCt19[1], cellCt19[0]].Value = _HeaderInfo.emailNNT;
                }
            }
            else
            {
                if (isDefault)
                {
                    sView.Cells[cellCt12[1], cellCt12[0]].Value = "";
                    sView.Cells[cellCt13[1], cellCt13[0]].Value = "";
                    sView.Cells[cellCt14[1], cellCt14[0]].Value = "";
                    sView.Cells[cellCt15[1], cellCt15[0]].Value = "";
                    sView.Cells[cellCt16[1], cellCt16[0]].Value = "";
                    sView.Cells[cellCt17[1], cellCt17[0]].Value = "";
                    sView.Cells[cellCt18[1], cellCt18[0]].Value = "";
                    sView.Cells[cellCt19[1], cellCt19[0]].Value = "";
                }
            }
        }
        /// <summary>
        /// The flag is computed from the ToKhaiInfo argument, but LockBangTKNeuCoPhuLuc reads the
        /// _ToKhaiInfo cached by AutoBindData_0. If that cache is null the call throws, and the
        /// error is only logged.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //Cap nhat ket qua thuc hien theo phu luc new
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;

                // Cap nhat ket qua thuc hien theo phu luc new - 0sheet
                LockBangTKNeuCoPhuLuc(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// actionType is not read. Whatever the action, this rewrites the flag and reruns the row
        /// locking, logging any error.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                //Cap nhat ket qua thuc hien theo phu luc new
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (_ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;

                // Cap nhat ket qua thuc hien theo phu luc new - 0sheet
                LockBangTKNeuCoPhuLuc(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region lock-khoa 4 so
        /// <summary>
        /// Works on every table of SheetInfos[0]. When SheetInfos[1] exists, it asks RemoveDataRows
        /// to drop extra rows, then writes template defaults into each row and locks it. Otherwise
        /// it only unlocks those rows and leaves their values.
        /// </summary>
        public void LockBangTKNeuCoPhuLuc(SheetView sView)
        {
            HTKKCMCTableInfo tableInfo;
            int startRow;

            if (_ToKhaiInfo.SheetInfos[1] != null)
            {
                // Lay ra sheet khai man hinh 3
                for (int i = 0; i < _ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[i];
                    // Only tables with more than one row are passed on, with RowsValues.Count - 1
                    // as the count and startRow - 1 as the start. For example, 4 rows give a count
                    // of 3; a table with 0 or 1 rows is skipped.
                    startRow = tableInfo.Location.DataLocationTemplateRowStart;
                    // Xoa tat ca data da nhap o man hinh 3
                    if (tableInfo.RowsValues.Count > 1)
                        GeneralFunctions.RemoveDataRows(sView, i, startRow - 1, tableInfo.RowsValues.Count - 1, _ToKhaiInfo.SheetInfos[0]);
                }

                // This pass reads RowsValues.Count again, after the removal step above.
                for (int i = 0; i < _ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[i];
                    startRow = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        foreach (HTKKCMCTableCellInfo cellTemplateInfo in tableInfo.RowsInfo.Cells)
                        {
                            // Clear all data trong row Data
                            HTKKCMCTableCellInfo cellInfo = cellTemplateInfo;
                            // Example: DataLocationTemplateRowStart 10, ColIndex 3 and j 0 write
                            // DefaultValue to Cells[9, 2]. LockUnLockCol then gets the pair 10, 3,
                            // which is one higher in each index.
                            sView.Cells[startRow + j - 1, cellInfo.CellTemplate.ColIndex - 1].Value = cellInfo.DefaultValue;
                            // Passes true, while the branch without SheetInfos[1] passes false for
                            // the same row and column.
                            GeneralFunctions.LockUnLockCol(sView, startRow + j, cellInfo.CellTemplate.ColIndex, true);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < _ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[i];
                    startRow = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        foreach (HTKKCMCTableCellInfo cellTemplateInfo in tableInfo.RowsInfo.Cells)
                        {
                            HTKKCMCTableCellInfo cellInfo = cellTemplateInfo;
                            // Un lock cell - not default val (editable = false, default value = null)
                            GeneralFunctions.LockUnLockCol(sView, startRow + j, cellInfo.CellTemplate.ColIndex, false);
                        }
                    }
                }
            }
        }
        #endregion
        #region[Bang ke]
        /// <summary>
        /// Reads the active cell of the active sheet. Only row 1, column 3 (zero-based) passes the
        /// fixed file name to GeneralFunctions.ShowBangKe; other positions do nothing. Errors are
        /// logged and swallowed.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int colIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];


                if (rowIndex == 1 && colIndex == 3)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_04_1_DTV_TNCN_TT80.xls");
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion
    }
}
