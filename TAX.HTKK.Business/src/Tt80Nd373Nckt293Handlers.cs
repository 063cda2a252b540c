/*
 * Handles spreadsheet events for a two-sheet declaration whose second sheet holds repeating tables
 * with a summed column AV. On sheet 1, a change in column D calls GeneralFunctions.SetLaiDongCon
 * for the table that owns the row, and a change in column AV recomputes the total; the same total
 * is recomputed after an Excel import, while an XML import copies one cell on sheet 0. Validate_1
 * marks empty header and table cells pink and colours tab 1, after which isValidDuLieuTK applies
 * the caller's warning map and fails when tab 0 or tab 1 is pink. State is held only in the spread
 * cells and tab colours.
 */
using System;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Collections.Generic;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public class Tt80Nd373Nckt293Handlers
    {
        #region TH01/BH-TT80-ND73-NCKT293
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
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

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // Columns D through BL bound the column range passed to SetLaiDongCon when the
                // table owning the changed row is processed.
                int iStart = HTKKFile.ColumnLettersToIndex("D");
                int iEnd = HTKKFile.ColumnLettersToIndex("BL");
                if (iCol == iStart)
                {
                    // DetectIndexOfTable maps the changed row to the table containing it. A
                    // negative result means the row lies outside every table, and nothing is done.
                    int idxTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (idxTable >= 0)
                    {
                        GeneralFunctions.SetLaiDongCon(sView, sInfo, idxTable, -1, iStart, iEnd,1);
                    }
                }
                // The total is recomputed from scratch rather than adjusted, so both edits and
                // cleared cells are reflected.
                if (iCol == HTKKFile.ColumnLettersToIndex("AV"))
                    tinhTongCt11_pl(sView, sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the button at row 12, column 2 opens the listing workbook; clicks anywhere
                // else have no effect.
                if (idxRow == 12 && idxCol == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_TBH_ND373.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 1 first, then applies the colours in levelWarning. A levelWarning entry for
        /// tab 1 therefore overrides the colour Validate_1 just set.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    int key = entry.Key;
                    int value = entry.Value;
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    else if (value == 1)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                }

                // Tab 0 is never validated inside this method, so its colour comes from the map or
                // from whatever an earlier Validate_0 call left.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a map key past the tab count, is logged and the
                // declaration is reported invalid.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // level stays 0, so tab 0 is painted white on each call that reaches this branch.
                int level = 0;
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

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int level = 0;

                // Without sheet info the method returns before the colour step, leaving tab 1 with
                // its previous colour.
                if (sInfo == null)
                    return;

                // The message attached to pink cells is read from the last sheet, at zero-based
                // row 14 in column E.
                string mes = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                foreach (HTKKCMCTableInfo tb in sInfo.Tables)
                {
                    var table = tb;
                    foreach (HTKKCMCCellInfo staticLocation in table.Header.StaticCells)
                    {
                        // The earlier mark on the header's column D cell is cleared first, so a
                        // value filled in since the last check loses its pink state. A cell that
                        // is still empty is marked again and raises the level to 2.
                        HTKKFile.RemoveValidate(sView, staticLocation.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        string value = sView.Cells[staticLocation.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text;
                        if (string.IsNullOrEmpty(value))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, staticLocation.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1, mes, 0);
                            level = 2;
                        }
                    }
                }

                foreach (HTKKCMCTableInfo tb in sInfo.Tables)
                {
                    var table = tb;
                    // Positions found in RowsInfo.Cells are used directly as positions in columns,
                    // so the code relies on the two lists lining up.
                    List<int> columns = GeneralFunctions.getAllColumnsInTable(table);
                    //remove STT and key_KHBS
                    int stt = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct1"); //stt
                    int key_khbs = table.RowsInfo.Cells.FindIndex(x => x.Path == "ct10");//key_khbs
                    int path_header_ct2 = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_header_ct2");
                    int path_key_khbs = table.RowsInfo.Cells.FindIndex(x => x.Path == "path_key_khbs");
                    // header_info passes the four excluded columns to checkValidateTableEmpty,
                    // separately from the remaining columns.
                    List<int> header_info = new List<int>();
                    header_info.Add(columns[stt]);
                    header_info.Add(columns[key_khbs]);
                    header_info.Add(columns[path_header_ct2]);
                    header_info.Add(columns[path_key_khbs]);
                    // Removal runs from the highest expected position down, because RemoveAt
                    // shifts later items left. With positions 0, 9, 10 and 11, removing 11, 10, 9
                    // and then 0 drops exactly those four. A missing path gives -1, indexing
                    // throws, the exception is logged, and tab 1 keeps its previous colour.
                    columns.RemoveAt(path_key_khbs);
                    columns.RemoveAt(path_header_ct2);
                    columns.RemoveAt(key_khbs);
                    columns.RemoveAt(stt);
                    int _level = GeneralFunctions.checkValidateTableEmpty(sView, table, columns, mes, header_info);
                    // Only raises the level. A later table cannot clear or lower a level set by
                    // an earlier table or by the header check.
                    if (_level > level)
                        level = _level;
                }
                // Any header or table at level 2 makes the tab pink. For example, a table
                // returning 1 plus one empty header cell yields 2, so the tab is pink rather than
                // yellow.
                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Copies the value at cell id AJ_60 into S_60 on sheet 0; ArrayCellId's result is
            // indexed with the column at [0] and the row at [1]. There is no catch here, so a
            // failure reaches the caller.
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
            int[] isrc = GeneralFunctions.ArrayCellId("S_60");
            int[] idest = GeneralFunctions.ArrayCellId("AJ_60");
            sView.Cells[isrc[1], isrc[0]].Value = sView.Cells[idest[1], idest[0]].Value;
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Automatic calculation on the active sheet and the control's layout are paused
                // while the total is written, then restored below.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                winFpSpread.SuspendLayout();
                // The total is computed on the UI thread, marshalled there when this runs off it.
                if (winFpSpread.InvokeRequired)
                {
                    // Invoke blocks until the delegate finishes on the UI thread, so the flags
                    // below are reset only after the total has been written.
                    winFpSpread.Invoke(new Action(() =>
                    {
                        HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                        FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                        this.tinhTongCt11_pl(sView, sInfo);

                    }));
                }
                else
                {
                    this.tinhTongCt11_pl(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
                }
                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void tinhTongCt11_pl(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            double tongCong = 0;
            foreach (HTKKCMCTableInfo tb in sInfo.Tables)
            {
                // Template row numbers and ColumnLettersToIndex results are shifted by -1 to
                // address the sheet's zero-based cells, the same way as in the other handlers.
                int firstRow = tb.Location.DataLocationTemplateRowStart;
                int col = HTKKFile.ColumnLettersToIndex("AV");

                // RowsValues.Count sets how many rows are read, starting at the table's first data
                // row.
                for (int irow = 0; irow < tb.RowsValues.Count; irow++)
                {
                    object value = sView.Cells[firstRow + irow - 1, col - 1].Value;
                    if (value != null)
                    {
                        tongCong += Convert.ToDouble(value);
                    }
                }
            }
            // If no static cell has this path, Find returns null and the write below throws.
            HTKKCMCCellInfo tongCong_cell = sInfo.StaticCells.Find(x => x.Path == "PL_01-1_TBH_TB/tongCong");
            sView.Cells[tongCong_cell.CellTemplate.RowIndex - 1, tongCong_cell.CellTemplate.ColIndex - 1].Value = tongCong;

        }

        #endregion
    }
}
