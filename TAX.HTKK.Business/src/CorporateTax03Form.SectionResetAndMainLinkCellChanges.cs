/*
 * Resets, hides and re-shows marked rows of a FarPoint Spread tax form, and re-applies formulas
 * after particular input cells are edited. The hide and clear helpers scan rows from 51 +
 * rowCountTable1 for an "x" in a marker column and blank their editable cells.
 * ClearDataSectionIIIIV then zeroes and locks, or unlocks, column N blocks of one annex sheet,
 * depending on checkbox cells. The CellChange handlers turn the active cell into an A1-style
 * address such as "O56" and, on a match, rewrite formulas on the first sheet. ShowBangKe copies a
 * template file to the temp folder and opens it.
 */
#region

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Clipboard = System.Windows.Forms.Clipboard;

#endregion

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// When the flag cell at (idxRow, idxCol) reads true, every marked row is cleared and
        /// hidden; otherwise marked rows are only made visible again. The values cleared earlier
        /// are not restored.
        /// </summary>
        private static void HideSectionIIIIV(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            // The flag is read through ConvertToBool, so a checkbox cell in this position drives
            // both branches.
            if (sView.Cells[idxRow, idxCol].Value.ConvertToBool())
            {
                // rowCountTable1 moves the start row down by the extra rows of the first table.
                // The bound is NonEmptyRowCount, so rows past the last non-empty row are never
                // scanned.
                for (var i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    // ColumnLettersToIndex is 1-based, as the "+ 1" on ColumnIndexToLetters
                    // elsewhere shows, so "- 1" gives the zero-based column index the grid needs.
                    if (sView.Cells[i, (HTKKFile.ColumnLettersToIndex("AR") - 1)].Text == "x")
                    {
                        for (var j = 0; j < sView.NonEmptyColumnCount; j++)
                        {
                            var cell = sView.Cells[i, j];
                            // Locked cells and cells without a cell type keep their contents, so
                            // labels and computed cells survive the reset.
                            if (!cell.Locked && cell.CellType != null)
                            {
                                // The reset value is picked from the cell type's string form: 0
                                // for number cells, false for checkboxes, and an empty string for
                                // anything else.
                                if (cell.CellType.ToString() == "NumberCellType")
                                {
                                    cell.Value = 0;
                                }
                                else if (cell.CellType.ToString() == "CheckBoxCellType")
                                {
                                    cell.Value = false;
                                }
                                else
                                {
                                    cell.Value = "";
                                }
                            }
                        }
                        // The row is hidden only after its cells are reset, so hidden rows hold
                        // defaults rather than stale input.
                        sView.Rows[i].Visible = false;
                    }
                }
            }
            else
            {
                // Showing the rows again does not touch their values. They stay at the defaults
                // written when they were hidden.
                for (var i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        sView.Rows[i].Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same logic as HideSectionIIIIV, but the rows are picked by the "x" marker in column AS
        /// instead of AR. Rows marked only in AR are untouched.
        /// </summary>
        private static void HideSectionIIIIVDecree132(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            if (sView.Cells[idxRow, idxCol].Value.ConvertToBool())
            {
                for (var i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, (HTKKFile.ColumnLettersToIndex("AS") - 1)].Text == "x")
                    {
                        for (var j = 0; j < sView.NonEmptyColumnCount; j++)
                        {
                            var cell = sView.Cells[i, j];
                            if (!cell.Locked && cell.CellType != null)
                            {
                                if (cell.CellType.ToString() == "NumberCellType")
                                {
                                    cell.Value = 0;
                                }
                                else if (cell.CellType.ToString() == "CheckBoxCellType")
                                {
                                    cell.Value = false;
                                }
                                else
                                {
                                    cell.Value = "";
                                }
                            }
                        }
                        sView.Rows[i].Visible = false;
                    }
                }
            }
            else
            {
                for (var i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        sView.Rows[i].Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the AR-marked rows without reading the flag cell or changing visibility. It then
        /// sets the column N blocks of SheetInfos[16] to fixed-and-locked or editable, depending on
        /// several checkbox cells.
        /// </summary>
        private static void ClearDataSectionIIIIV(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            for (var i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
            {
                if (sView.Cells[i, (HTKKFile.ColumnLettersToIndex("AR") - 1)].Text == "x")
                {
                    for (var j = 0; j < sView.NonEmptyColumnCount; j++)
                    {
                        Cell cell = sView.Cells[i, j];
                        // Validation marks are removed only from cells that carry a note. Locked
                        // cells lose just the validation background; unlocked ones go through
                        // RemoveValidate with false.
                        if (cell.Locked && !(cell.Note).IsNulOrEmpty())
                        {
                            HTKKFile.RemoveValidateBackGround(sView, i, j);
                        }
                        else if (!cell.Locked && !(cell.Note).IsNulOrEmpty())
                        {
                            HTKKFile.RemoveValidate(sView, i, j, false);
                        }
                        // Same type-based reset as in HideSectionIIIIV, run after the validation
                        // cleanup for the same cell.
                        if (!cell.Locked && cell.CellType != null)
                        {
                            if (cell.CellType.ToString() == "NumberCellType")
                            {
                                cell.Value = 0;
                            }
                            else if (cell.CellType.ToString() == "CheckBoxCellType")
                            {
                                cell.Value = false;
                            }
                            else
                            {
                                cell.Value = "";
                            }
                        }
                    }
                }
            }
            #region Xoa dữ liệu Phụ lục 03-8
            // Tables 1 to 11 of this sheet info set the row shifts below, so all of them must
            // exist.
            var csInfo = ToKhaiInfo.SheetInfos[16];
            // Each table adds its row count minus one, so the totals build up the shift from rows
            // added beyond one per table. Example: rowCountTable1 = 2 and tables 1 to 8 each
            // holding 3 rows gives totalRowJ8 = 2 + 8 × 2 = 18.
            var totalRowJ1 = rowCountTable1 + csInfo.Tables[1].RowsValues.Count - 1;
            var totalRowJ2 = totalRowJ1 + csInfo.Tables[2].RowsValues.Count - 1;
            var totalRowJ3 = totalRowJ2 + csInfo.Tables[3].RowsValues.Count - 1;
            var totalRowJ4 = totalRowJ3 + csInfo.Tables[4].RowsValues.Count - 1;
            var totalRowJ5 = totalRowJ4 + csInfo.Tables[5].RowsValues.Count - 1;
            var totalRowJ6 = totalRowJ5 + csInfo.Tables[6].RowsValues.Count - 1;
            var totalRowJ7 = totalRowJ6 + csInfo.Tables[7].RowsValues.Count - 1;
            var totalRowJ8 = totalRowJ7 + csInfo.Tables[8].RowsValues.Count - 1;
            var totalRowJ9 = totalRowJ8 + csInfo.Tables[9].RowsValues.Count - 1;
            var totalRowJ10 = totalRowJ9 + csInfo.Tables[10].RowsValues.Count - 1;
            var totalRowJ11 = totalRowJ10 + csInfo.Tables[11].RowsValues.Count - 1;
            // The row comes from a fixed offset plus the running shift; only the column is taken
            // from the "X_102" id. ArrayCellId returns the column at [0] and the row at [1].
            if (sView.Cells[(100 + totalRowJ8), GeneralFunctions.ArrayCellId("X_102")[0]].Value.ConvertToBool())
            {
                // Ticking X_102 forces the U_102 checkbox off on the same shifted row.
                sView.Cells[(100 + totalRowJ8), GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                // Covers eight rows, skipping two. Example: with totalRowJ8 = 2 it visits rows 108
                // to 115, skips 111 and 113, and zeroes and locks column N on the other six.
                for (var rowIdxPL038 = 106 + totalRowJ8; rowIdxPL038 < 114 + totalRowJ8; rowIdxPL038++)
                {
                    if (rowIdxPL038 == 109 + totalRowJ8 || rowIdxPL038 == 111 + totalRowJ8)
                    {
                        continue;
                    }
                    sView.Cells[rowIdxPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                    sView.Cells[rowIdxPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                }
                // DataLocationTemplateRowStart is 1-based, hence the "- 1". The loop covers as
                // many rows as table 9 holds in RowsValues.
                for (var rowIdxAsiPL038 = (csInfo.Tables[9].Location.DataLocationTemplateRowStart - 1); rowIdxAsiPL038 < (csInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[9].RowsValues.Count; rowIdxAsiPL038++)
                {
                    sView.Cells[rowIdxAsiPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                    sView.Cells[rowIdxAsiPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                }
            }
            else
            {
                // When N_42 or N_44 is ticked, the fixed rows are left exactly as they are. They
                // are neither zeroed nor unlocked here.
                if (sView.Cells[(40 + rowCountTable1), GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool() || sView.Cells[(42 + rowCountTable1), GeneralFunctions.ArrayCellId("N_44")[0]].Value.ConvertToBool())
                {
                }
                else
                {
                    // With neither box ticked, the fixed rows lose their formulas and become
                    // editable. Their current values are not reset.
                    for (var rowIdxPL038 = 106 + totalRowJ8; rowIdxPL038 < 114 + totalRowJ8; rowIdxPL038++)
                    {
                        if (rowIdxPL038 == 109 + totalRowJ8 || rowIdxPL038 == 111 + totalRowJ8)
                        {
                            continue;
                        }
                        sView.Cells[rowIdxPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Formula = "";
                        sView.Cells[rowIdxPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = false;
                    }
                }

                // The table 9 rows depend only on N_44: ticked makes them editable without
                // formulas, unticked zeroes and locks them.
                if (sView.Cells[(42 + rowCountTable1), GeneralFunctions.ArrayCellId("N_44")[0]].Value.ConvertToBool())
                {
                    for (var rowIdxAsiPL038 = (csInfo.Tables[9].Location.DataLocationTemplateRowStart - 1); rowIdxAsiPL038 < (csInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[9].RowsValues.Count; rowIdxAsiPL038++)
                    {
                        sView.Cells[rowIdxAsiPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Formula = "";
                        sView.Cells[rowIdxAsiPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = false;
                    }
                }
                else
                {
                    for (var rowIdxAsiPL038 = (csInfo.Tables[9].Location.DataLocationTemplateRowStart - 1); rowIdxAsiPL038 < (csInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[9].RowsValues.Count; rowIdxAsiPL038++)
                    {
                        sView.Cells[rowIdxAsiPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                        sView.Cells[rowIdxAsiPL038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                    }
                }
            }
            // Same pattern for the next block, shifted by totalRowJ9. X_132 alone decides between
            // zero-and-lock and unlock.
            if (sView.Cells[(130 + totalRowJ9), GeneralFunctions.ArrayCellId("X_132")[0]].Value.ConvertToBool())
            {
                // Fifteen rows with three skipped. Example: with totalRowJ9 = 0, rows 136 to 150
                // are handled except 138, 141 and 147.
                for (var rowIdx342030c = (136 + totalRowJ9); rowIdx342030c < (151 + totalRowJ9); rowIdx342030c++)
                {
                    if (rowIdx342030c == (138 + totalRowJ9) || rowIdx342030c == (141 + totalRowJ9) || rowIdx342030c == (147 + totalRowJ9))
                    {
                        continue;
                    }
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                }
                for (var rowIdx342030c = (csInfo.Tables[10].Location.DataLocationTemplateRowStart - 1); rowIdx342030c < (csInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[10].RowsValues.Count; rowIdx342030c++)
                {
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                }
            }
            else
            {
                // Unticked X_132 removes formulas and unlocks both the fixed rows and every row of
                // table 10.
                for (var rowIdx342030c = (136 + totalRowJ9); rowIdx342030c < (151 + totalRowJ9); rowIdx342030c++)
                {
                    if (rowIdx342030c == (138 + totalRowJ9) || rowIdx342030c == (141 + totalRowJ9) || rowIdx342030c == (147 + totalRowJ9))
                    {
                        continue;
                    }
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Formula = "";
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = false;
                }
                for (var rowIdx342030c = (csInfo.Tables[10].Location.DataLocationTemplateRowStart - 1); rowIdx342030c < (csInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[10].RowsValues.Count; rowIdx342030c++)
                {
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Formula = "";
                    sView.Cells[rowIdx342030c, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = false;
                }
            }
            // Third block, shifted by totalRowJ10. Rows 167 to 193 are handled, except seven
            // listed offsets.
            if (sView.Cells[160 + totalRowJ10, GeneralFunctions.ArrayCellId("X_162")[0]].Value.ConvertToBool())
            {
                for (var rowIdx04038 = (167 + totalRowJ10); rowIdx04038 < (194 + totalRowJ10); rowIdx04038++)
                {
                    if (rowIdx04038 == (176 + totalRowJ10) || rowIdx04038 == (179 + totalRowJ10) || rowIdx04038 == (182 + totalRowJ10) || rowIdx04038 == (186 + totalRowJ10) || rowIdx04038 == (187 + totalRowJ10) || rowIdx04038 == (188 + totalRowJ10) || rowIdx04038 == (191 + totalRowJ10))
                    {
                        continue;
                    }
                    sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                    sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                }
                for (var rowIdx04038 = (csInfo.Tables[11].Location.DataLocationTemplateRowStart - 1); rowIdx04038 < (csInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[11].RowsValues.Count; rowIdx04038++)
                {
                    sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                    sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                }
            }
            else
            {
                // Even with X_162 unticked, a ticked N_42 still zeroes and locks the fixed rows
                // and table 11, matching the X_162 branch.
                if (sView.Cells[(40 + rowCountTable1), GeneralFunctions.ArrayCellId("N_42")[0]].Value.ConvertToBool())
                {
                    for (var rowIdx04038 = (167 + totalRowJ10); rowIdx04038 < (194 + totalRowJ10); rowIdx04038++)
                    {
                        if (rowIdx04038 == (176 + totalRowJ10) || rowIdx04038 == (179 + totalRowJ10) || rowIdx04038 == (182 + totalRowJ10) || rowIdx04038 == (186 + totalRowJ10) || rowIdx04038 == (187 + totalRowJ10) || rowIdx04038 == (188 + totalRowJ10) || rowIdx04038 == (191 + totalRowJ10))
                        {
                            continue;
                        }
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                    }
                    for (var rowIdx04038 = (csInfo.Tables[11].Location.DataLocationTemplateRowStart - 1); rowIdx04038 < (csInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[11].RowsValues.Count; rowIdx04038++)
                    {
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Value = 0;
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = true;
                    }
                }
                else
                {
                    // Only when both X_162 and N_42 are unticked do these rows become editable
                    // with their formulas removed.
                    for (var rowIdx04038 = (167 + totalRowJ10); rowIdx04038 < (194 + totalRowJ10); rowIdx04038++)
                    {
                        if (rowIdx04038 == (176 + totalRowJ10) || rowIdx04038 == (179 + totalRowJ10) || rowIdx04038 == (182 + totalRowJ10) || rowIdx04038 == (186 + totalRowJ10) || rowIdx04038 == (187 + totalRowJ10) || rowIdx04038 == (188 + totalRowJ10) || rowIdx04038 == (191 + totalRowJ10))
                        {
                            continue;
                        }
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Formula = "";
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = false;
                    }
                    for (var rowIdx04038 = (csInfo.Tables[11].Location.DataLocationTemplateRowStart - 1); rowIdx04038 < (csInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + csInfo.Tables[11].RowsValues.Count; rowIdx04038++)
                    {
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Formula = "";
                        sView.Cells[rowIdx04038, (HTKKFile.ColumnLettersToIndex("N") - 1)].Locked = false;
                    }
                }
            }

            #endregion Xóa dữ liệu PL03-8
        }

        /// <summary>
        /// Performs only the row-clearing part of ClearDataSectionIIIIV, for rows marked in column
        /// AS. It does no annex block processing, and idxRow, idxCol and ToKhaiInfo do not affect
        /// the result.
        /// </summary>
        private static void ClearDataSectionIIIIVDecree132(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The same note-based validation cleanup and type-based reset run for each cell of a
            // marked row, up to NonEmptyColumnCount.
            for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
            {
                if (sView.Cells[i, (HTKKFile.ColumnLettersToIndex("AS") - 1)].Text == "x")
                {
                    for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                    {
                        Cell cell = sView.Cells[i, j];
                        if (cell.Locked && !(cell.Note).IsNulOrEmpty())
                        {
                            HTKKFile.RemoveValidateBackGround(sView, i, j);
                        }
                        else if (!cell.Locked && !(cell.Note).IsNulOrEmpty())
                        {
                            HTKKFile.RemoveValidate(sView, i, j, false);
                        }
                        if (!cell.Locked && cell.CellType != null)
                        {
                            if (cell.CellType.ToString() == "NumberCellType")
                            {
                                cell.Value = 0;
                            }
                            else if (cell.CellType.ToString() == "CheckBoxCellType")
                            {
                                cell.Value = false;
                            }
                            else
                            {
                                cell.Value = "";
                            }
                        }
                    }
                }
            }    
        }

        #region In

        /// <summary>
        /// Opens a copy of a template file so the original under HTKKConfig.INTERFACE_TEMPLATES is
        /// never opened directly.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // valid file path.
                var tmpName = Path.GetTempPath() + sFileName;
                // The overwrite flag replaces a copy left by an earlier call. If that copy cannot
                // be overwritten, the exception goes to the catch below.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tmpName, true);
                // Process.Start on a file path opens it with the application the shell associates
                // with the file's extension.
                Process.Start(tmpName);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing template, is logged under this method's name, and
                // message "0433" is shown instead of rethrowing.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                var dialogMessage = new frmMessage("0433", "3", "", "Thông báo");
                dialogMessage.ShowDialog();
            }
        }

        #endregion
        #region PL 03-8

        /// <summary>
        /// Handles edits on the first sheet by rewriting formulas for a few trigger cells. It also
        /// recomputes a day count in E95 and locks or unlocks three cells based on O_53. iCol does
        /// not affect the result.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Editing any of these addresses restores the formula in E97. That cell is
                // zero-based row 96 of column E.
                var arrCellChange = new[] { "N95", "J95", "O56", "O57", "O58", "O59", "O61", "O62", "O65", "O69" ,"O70","O72","O73","O74"};
                // Builds the address from zero-based indices plus one. Example: column index 14
                // and row index 55 give "O" + "56" = "O56".
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        // Example: O80 = 1,000,000 and E95 = 10 give ROUND(1,000,000 × 10 × 0.03 /
                        // 100, 0) = 3,000. A non-positive O80 gives 0.
                        winFpSpread.Sheets[0].Cells[96, (HTKKFile.ColumnLettersToIndex("E") - 1)].Formula = "IF(O80>0,ROUND(O80*E95*0.03/100,0),0)";
                        break;
                    }
                }

                var arrE = GeneralFunctions.ArrayCellId("E_95");
                // Both values are read on every call, not only when the date cells themselves
                // change, so E95 is refreshed after any edit.
                var dNgayTraNo = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "J_95");
                var dNgayDuyetCapBL = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "N_95");
                if (!string.IsNullOrEmpty(dNgayTraNo) && !string.IsNullOrEmpty(dNgayDuyetCapBL))
                {
                    // Slashes are removed so the text matches the "ddMMyyyy" pattern. A value
                    // without two-digit day and month parts then fails to parse.
                    var dt1 = dNgayDuyetCapBL.Replace("/", "");
                    var dt2 = dNgayTraNo.Replace("/", "");
                    // A parse failure throws into the catch at the end. That skips every later
                    // step, including the lock handling and TinhLaiCt16PL_03_8.
                    var dtTotal = (DateTime.ParseExact(dt1, "ddMMyyyy", CultureInfo.CurrentCulture)) - (DateTime.ParseExact(dt2, "ddMMyyyy", CultureInfo.CurrentCulture));
                    // The "+ 1" counts both end days. Two values 14 days apart give 15, and an
                    // N_95 earlier than J_95 gives zero or a negative number.
                    winFpSpread.Sheets[0].Cells[arrE[1], arrE[0]].Value = dtTotal.TotalDays + 1;
                }
                if (cell == "O46")
                {
                    // Zero-based row 44 is O45 in the address scheme above, so editing O46
                    // restores O45 as O44 minus O46.
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";   
                }
                // A second trigger list restores the same O45 formula for edits in the upper O
                // rows.
                arrCellChange = new[] { "O31", "O34", "O35", "O36", "O37", "O38", "O39", "O41", "O42", "O43" };
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
                // Editing O67 or I89 rebuilds I91, which is zero-based row 90.
                if (cell.Equals("O67") || cell.Equals("I89"))
                {
                    // The old formula is reset before the new one is assigned, so the cell is
                    // recalculated from a clean state.
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].Formula = "O67-I89";
                }
                #region PL03-8 ND132

                // A negative O_53 zeroes and locks O_54, O_56 and O_57. Otherwise the three cells
                // are unlocked and keep their current values.
                var valueSoTien = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_53"));
                if (valueSoTien < 0)
                {
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = true;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = true;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = true;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = false;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = false;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = false;
                }
                // Runs after the lock changes, on every edit that gets this far, with the row
                // index narrowed to int.
                TinhLaiCt16PL_03_8(winFpSpread, ToKhaiInfo, (int)iRow);
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are only logged. The user sees no message, and the steps after the
                // failing one do not run.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds two first-sheet formulas when one of the listed cells on the active sheet is
        /// edited. O31 becomes a sum of cells on sheets 1, 2 and 3, and O45 becomes O44 minus O46.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var arrCellChange = new[] { "E38", "E39", "E35", "E30", "E32", "E33", "E34", "E23" ,"E26","E27","E28","E29"};
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        // Sheet names are wrapped in single quotes, so names with spaces still
                        // form a valid cross-sheet reference. The names are read at run time, so
                        // renamed sheets stay linked.
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        // O45 is restored after O31 because it reads O44, which can depend on the
                        // new O31 value.
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as CellChange_1, triggered by a different set of active input
        /// cells.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The matched address only picks whether to act; the formulas written are
                // identical to CellChange_1's.
                var arrCellChange = new[] { "E35", "E36", "E37", "E29", "E30", "E31", "E32", "E33" ,"E26","E27","E23","E24"};
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as CellChange_1 for a longer list of trigger cells.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Twenty-three trigger cells lead to the same two first-sheet formulas as
                // CellChange_1. The first match ends the loop.
                var arrCellChange = new[] { "E47", "E48", "E34", "E35", "E36", "E37", "E38", "E39", "E40", "E41", "E42", "E43", "E44", "E45", "E24","E25", "E26", "E27", "E28", "E29", "E30", "E31" ,"E32"};
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// On edits to M26 through M30, rewrites zero-based row 0 of column O on the first sheet to
        /// point at M32 of sheet 4.
        /// </summary>
        public static void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var arrCellChange = new[] { "M30", "M29", "M28", "M27", "M26" };
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        // The reference uses sheet 4's current name in single quotes, like the
                        // handlers above.
                        winFpSpread.Sheets[0].Cells[0, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
       
        /// <summary>
        /// Only an edit of E23 triggers the update, which links O64 (zero-based row 63) on the
        /// first sheet to E28 of sheet 24.
        /// </summary>
        public static void CellChange_24(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var arrCellChange = new[] { "E23" };
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (var iC = 0; iC < arrCellChange.Length; iC++)
                {
                    if (cell == arrCellChange[iC])
                    {
                        // Sheets[24] must exist, or the lookup throws and the error is only logged
                        // by the catch below.
                        winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[24].SheetName + "'!E28";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
