/*
 * Reacts to edits on a multi-sheet spread tax form by rewriting sheet 0 formulas, locking or
 * unlocking input cells, and resetting or hiding rows. The private helpers scan from row 51 plus
 * the length of table 1 for rows marked "x" in column AR or AS. Those rows are shown, or hidden
 * and emptied, depending on a checkbox, and column N of several sections is then zeroed and locked
 * or unlocked. Each CellChange handler builds the active cell's address and restores fixed
 * formulas on sheet 0 when that address is in its list. The handlers log exceptions and do not
 * rethrow them.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        // chuyển đổi giữa 'Trường hợp áp dụng chuyển lỗ theo quyết định số 166/2013/QĐ-TTg' và 'Trường hợp không áp dụng'
        private static void ToggleSectionIIIIVRows(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            // The scan start moves down with table 1. With rowCountTable1 = 3 the scan begins at
            // row 54, and every later non-empty row is checked.
            int idxRowT = 51 + rowCountTable1;
            // A checked box hides the marked rows and empties them. Unchecking only shows them
            // again and leaves their cells as they were, so data cleared earlier does not come
            // back.
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
            {
                // NonEmptyRowCount is read on every pass. The loop stops at the last row holding
                // data, so marked rows below that row are never touched.
                for (; idxRowT < sView.NonEmptyRowCount; idxRowT++)
                {
                    // The -1 turns the 1-based column number into the sheet's 0-based column
                    // index, matching how the handlers below add 1 before converting back to
                    // letters. Only a cell whose text is exactly "x" marks a row, so "X" or " x"
                    // does not match.
                    if (sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        // reset value
                        for (int idxColT = 0; idxColT < sView.NonEmptyColumnCount; idxColT++)
                        {
                            // Locked cells keep their content and so do cells with no cell type.
                            // Only editable, typed cells are reset to a blank of their kind.
                            Cell cellT = sView.Cells[idxRowT, idxColT]; if (cellT.Locked) continue; if (cellT.CellType == null) continue;

                            // The kind is chosen by comparing the cell type's ToString() text.
                            // Number cells get 0, checkbox cells get false, and any other type,
                            // such as text, gets an empty string.
                            if (cellT.CellType.ToString() == "NumberCellType")
                            {
                                cellT.Value = 0;
                            }
                            else if (cellT.CellType.ToString() == "CheckBoxCellType")
                            {
                                cellT.Value = false;
                            }
                            else
                            {
                                cellT.Value = "";
                            }
                        }

                        // The row is hidden after its cells are reset, so a hidden marked row
                        // never keeps user input.
                        sView.Rows[idxRowT].Visible = false;
                    }
                }
            }
            else
            {
                // This is the reverse path. It shows every marked row from the same start row and
                // does not touch cell values or locks.
                for (; idxRowT < sView.NonEmptyRowCount; idxRowT++)
                {
                    if (sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        sView.Rows[idxRowT].Visible = true;
                    }
                }
            }
        }
        // chuyển đổi giữa 'Trường hợp áp dụng ưu đãi thuế ... được chuyển lỗ' và 'Trường hợp doanh nghiệp được quyết định thành xã/phường/'
        private static void ToggleSectionIIIIVRowsAltColumn(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            // Same logic as ToggleSectionIIIIVRows, but rows are selected by an "x" in column AS
            // instead of AR. That lets two checkboxes control separate sets of rows in the same
            // range.
            int idxRowT = 51 + rowCountTable1;
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
            {
                for (; idxRowT < sView.NonEmptyRowCount; idxRowT++)
                {
                    // A row marked in both AR and AS is reached by both toggles, so whichever
                    // toggle ran last decides whether that row is visible.
                    if (sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        // reset value
                        for (int idxColT = 0; idxColT < sView.NonEmptyColumnCount; idxColT++)
                        {
                            Cell cellT = sView.Cells[idxRowT, idxColT]; if (cellT.Locked) continue; if (cellT.CellType == null) continue;

                            if (cellT.CellType.ToString() == "NumberCellType")
                            {
                                cellT.Value = 0;
                            }
                            else if (cellT.CellType.ToString() == "CheckBoxCellType")
                            {
                                cellT.Value = false;
                            }
                            else
                            {
                                cellT.Value = "";
                            }
                        }

                        sView.Rows[idxRowT].Visible = false;
                    }
                }
            }
            else
            {
                // Only rows marked in column AS are shown again. Rows marked only in AR stay in
                // whatever state the AR toggle left them.
                for (; idxRowT < sView.NonEmptyRowCount; idxRowT++)
                {
                    if (sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        sView.Rows[idxRowT].Visible = true;
                    }
                }
            }
        }
        // Xóa dữ liệu khi bỏ dấu x tại mục III. IV
        private static void ClearSectionIIIIVData(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The method clears the AR-marked rows without hiding them, then sets the lock state
            // of column N in sections 5, 6 and 8 from their checkboxes.
            int idxRowT = 51 + rowCountTable1;
            for (; idxRowT < sView.NonEmptyRowCount; idxRowT++)
            {
                // Rows are chosen by the AR marker, the same way ToggleSectionIIIIVRows chooses
                // them.
                if (sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                {
                    for (int idxColT = 0; idxColT < sView.NonEmptyColumnCount; idxColT++)
                    {
                        Cell cellT = sView.Cells[idxRowT, idxColT];
                        // Validation marks are removed before the locked check, so locked cells
                        // with a Note still lose their validation background even though their
                        // values are kept. Unlocked cells with a Note go through RemoveValidate
                        // with false.
                        if (cellT.Locked && !ConvertHelpers.IsNulOrEmpty(cellT.Note))
                            HTKKFile.RemoveValidateBackGround(sView, idxRowT, idxColT);
                        else if (!cellT.Locked && !ConvertHelpers.IsNulOrEmpty(cellT.Note))
                            HTKKFile.RemoveValidate(sView, idxRowT, idxColT, false);
                        
                        // Locked cells are skipped only after their validation marks are removed.
                        // Moving this check above the removal would leave stale marks on locked
                        // cells.
                        if (cellT.Locked)
                            continue;

                        if (cellT.CellType == null)
                            continue;

                        if (cellT.CellType.ToString() == "NumberCellType")
                        {
                            cellT.Value = 0;
                        }
                        else if (cellT.CellType.ToString() == "CheckBoxCellType")
                        {
                            cellT.Value = false;
                        }
                        else
                        {
                            cellT.Value = "";
                        }
                    }
                }
            }
            // Mục 5
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
            // Each table end is the previous end plus that table's row count minus 1, starting
            // from rowCountTable1. With rowCountTable1 = 2 and one row in each of Tables[1] to
            // Tables[8], every end up to idxRowTab8End stays 2. Each extra row in a table pushes
            // all later sections down by one.
            int idxRowTab1End = rowCountTable1 + sheetInfo.Tables[1].RowsValues.Count - 1;
            int idxRowTab2End = idxRowTab1End + sheetInfo.Tables[2].RowsValues.Count - 1;
            int idxRowTab3End = idxRowTab2End + sheetInfo.Tables[3].RowsValues.Count - 1;
            int idxRowTab4End = idxRowTab3End + sheetInfo.Tables[4].RowsValues.Count - 1;
            int idxRowTab5End = idxRowTab4End + sheetInfo.Tables[5].RowsValues.Count - 1;
            int idxRowTab6End = idxRowTab5End + sheetInfo.Tables[6].RowsValues.Count - 1;
            int idxRowTab7End = idxRowTab6End + sheetInfo.Tables[7].RowsValues.Count - 1;
            int idxRowTab8End = idxRowTab7End + sheetInfo.Tables[8].RowsValues.Count - 1;
            int idxRowTab9End = idxRowTab8End + sheetInfo.Tables[9].RowsValues.Count - 1;
            int idxRowTab10End = idxRowTab9End + sheetInfo.Tables[10].RowsValues.Count - 1;

            // ArrayCellId returns the column at [0] and the row at [1]. Here the column comes from
            // the id, but the row is recomputed from the table ends. With idxRowTab8End = 2 the
            // checkbox is read at row 113 + 2 - 13 = 102.
            if (ConvertHelpers.ConvertToBool(sView.Cells[113 + idxRowTab8End - 13, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
            {
                // Checking X_102 forces U_102 to false, so the two boxes are never both checked
                // after this step runs.
                sView.Cells[113 + idxRowTab8End - 13, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                
                // This covers rows 119 to 126 shifted by idxRowTab8End - 13, except the 122 and
                // 124 offsets. With idxRowTab8End = 2 it covers rows 108, 109, 110, 112, 114 and
                // 115. Their N cells are zeroed and locked.
                for (idxRowT = 119 + idxRowTab8End - 13; idxRowT < 127 + idxRowTab8End - 13; idxRowT++)
                {
                    if (idxRowT == 122 + idxRowTab8End - 13 || idxRowT == 124 + idxRowTab8End - 13)
                        continue;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }

                // DataLocationTemplateRowStart is treated as 1-based, so -1 gives the first sheet
                // row of table 9. The loop then runs over as many rows as the table currently
                // holds.
                for (idxRowT = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; idxRowT++)
                {
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                // If either N_42 or N_44 is checked, the fixed section 5 rows are left exactly as
                // they are. They are unlocked only when both boxes are clear.
                if (ConvertHelpers.ConvertToBool(sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                                ConvertHelpers.ConvertToBool(sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                {
                }
                else
                {
                    // Unlocking also clears any formula, so the N cells become plain inputs. Their
                    // current values are kept, not zeroed.
                    for (idxRowT = 119 + idxRowTab8End - 13; idxRowT < 127 + idxRowTab8End - 13; idxRowT++)
                    {
                        if (idxRowT == 122 + idxRowTab8End - 13 || idxRowT == 124 + idxRowTab8End - 13)
                            continue;
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }

                // Table 9's N cells depend only on N_44. A checked box opens them for input, and a
                // clear box zeroes and locks them.
                if (ConvertHelpers.ConvertToBool(sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                {
                    for (idxRowT = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; idxRowT++)
                    {
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                else
                {
                    for (idxRowT = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; idxRowT++)
                    {
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
            }

            // Mục 6
            if (ConvertHelpers.ConvertToBool(sView.Cells[130 + idxRowTab9End, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
            {
                // Section 6 is positioned from idxRowTab9End. The loop covers rows 136 to 150 past
                // that end, skipping the 138, 141 and 147 offsets, which gives 12 cells in column
                // N.
                for (idxRowT = 136 + idxRowTab9End; idxRowT < 151 + idxRowTab9End; idxRowT++)
                {
                    // The skipped offsets are left with whatever value, formula and lock they
                    // already had, in both branches.
                    if (idxRowT == 138 + idxRowTab9End || idxRowT == 141 + idxRowTab9End || idxRowT == 147 + idxRowTab9End)
                        continue;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }

                // Table 10's rows follow the same checkbox as the fixed rows above, with no second
                // condition.
                for (idxRowT = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; idxRowT++)
                {
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                // When X_132 is clear, the section 6 N cells lose their formulas and become
                // editable, and values already in them are kept.
                for (idxRowT = 136 + idxRowTab9End; idxRowT < 151 + idxRowTab9End; idxRowT++)
                {
                    if (idxRowT == 138 + idxRowTab9End || idxRowT == 141 + idxRowTab9End || idxRowT == 147 + idxRowTab9End)
                        continue;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                }

                for (idxRowT = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; idxRowT++)
                {
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                }
            }

            // Mục 8
            if (ConvertHelpers.ConvertToBool(sView.Cells[160 + idxRowTab10End, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
            {
                // Section 8 is positioned from idxRowTab10End. The loop covers rows 167 to 193
                // past that end minus seven skipped offsets, which gives 20 cells in column N.
                for (idxRowT = 167 + idxRowTab10End; idxRowT < 194 + idxRowTab10End; idxRowT++)
                {
                    // The seven skipped offsets are left untouched in every branch of section 8.
                    if (idxRowT == 176 + idxRowTab10End || idxRowT == 179 + idxRowTab10End || idxRowT == 182 + idxRowTab10End || 
                                idxRowT == 186 + idxRowTab10End || idxRowT == 187 + idxRowTab10End || idxRowT == 188 + idxRowTab10End || idxRowT == 191 + idxRowTab10End)
                        continue;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }

                // Table 11 follows section 8's checkbox, just as tables 9 and 10 follow theirs.
                for (idxRowT = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; idxRowT++)
                {
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                // A checked N_42 zeroes and locks section 8 even when X_162 is clear, so section 8
                // opens only when both boxes are clear.
                if (ConvertHelpers.ConvertToBool(sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    for (idxRowT = 167 + idxRowTab10End; idxRowT < 194 + idxRowTab10End; idxRowT++)
                    {
                        if (idxRowT == 176 + idxRowTab10End || idxRowT == 179 + idxRowTab10End || idxRowT == 182 + idxRowTab10End ||
                                    idxRowT == 186 + idxRowTab10End || idxRowT == 187 + idxRowTab10End || idxRowT == 188 + idxRowTab10End || idxRowT == 191 + idxRowTab10End)
                            continue;
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (idxRowT = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; idxRowT++)
                    {
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // This is the only path that unlocks section 8 and its table 11 rows, clearing
                    // their formulas so the user can type values.
                    for (idxRowT = 167 + idxRowTab10End; idxRowT < 194 + idxRowTab10End; idxRowT++)
                    {
                        if (idxRowT == 176 + idxRowTab10End || idxRowT == 179 + idxRowTab10End ||
                                    idxRowT == 182 + idxRowTab10End || idxRowT == 186 + idxRowTab10End || idxRowT == 187 + idxRowTab10End ||
                                    idxRowT == 188 + idxRowTab10End || idxRowT == 191 + idxRowTab10End)
                            continue;
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }

                    for (idxRowT = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; idxRowT < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; idxRowT++)
                    {
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
            }
        }
        // Xóa dữ liệu khi bỏ dấu x tại mục III. IV
        private static void ClearSectionIIIIVDataAltColumn(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The AS-column counterpart of ClearSectionIIIIVData. It clears and removes validation
            // marks only for rows marked in AS, and leaves the column N locks of sections 5, 6 and
            // 8 unchanged.
            int idxRowT = 51 + rowCountTable1;
            for (; idxRowT < sView.NonEmptyRowCount; idxRowT++)
            {
                // Rows marked only in AR are not cleared here.
                if (sView.Cells[idxRowT, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                {
                    for (int idxColT = 0; idxColT < sView.NonEmptyColumnCount; idxColT++)
                    {
                        Cell cellT = sView.Cells[idxRowT, idxColT];
                        // As in the AR version, validation marks are removed from locked cells
                        // too, before the lock check skips them.
                        if (cellT.Locked && !ConvertHelpers.IsNulOrEmpty(cellT.Note))
                            HTKKFile.RemoveValidateBackGround(sView, idxRowT, idxColT);
                        else if (!cellT.Locked && !ConvertHelpers.IsNulOrEmpty(cellT.Note))
                            HTKKFile.RemoveValidate(sView, idxRowT, idxColT, false);

                        if (cellT.Locked)
                            continue;

                        if (cellT.CellType == null)
                            continue;

                        if (cellT.CellType.ToString() == "NumberCellType")
                        {
                            cellT.Value = 0;
                        }
                        else if (cellT.CellType.ToString() == "CheckBoxCellType")
                        {
                            cellT.Value = false;
                        }
                        else
                        {
                            cellT.Value = "";
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Opens a workbook template for the user to edit. The template is copied into the temp
        /// folder first, so the file under INTERFACE_TEMPLATES stays unchanged.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath() ends with a directory separator, so plain concatenation gives
                // a valid file path.
                string path = Path.GetTempPath() + sFileName;
                // Passing true overwrites an earlier temp copy. If that copy is still open and
                // locked by another program, File.Copy throws and the catch below shows the
                // message instead.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, path, true);
                // Process.Start on a file path opens it with the program the operating system
                // associates with its extension.
                Process.Start(path);
            }
            catch (Exception exT)
            {
                // Any failure in the copy or the launch is logged and then reported through
                // message code "0433". Nothing is rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exT);

                frmMessage frmM = new frmMessage("0433", "3", "", "Thông báo");
                frmM.ShowDialog();
            }
        }


        /// <summary>
        /// Handles edits on sheet 0. It restores a few formulas depending on which cell was edited,
        /// recomputes the day count in E95 on every call, and locks or unlocks O54, O56 and O57
        /// from the sign of O53.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region CODE TỰ GIẢI THÍCH

                string[] arr;
                // The address is built from the active sheet's active cell. Both indices are
                // 0-based, so each gets +1. A cell at column index 14, row index 94 becomes "O95",
                // which matches the literal addresses below.
                string scol = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();



                // When any of these cells changes, the formula of E97 (row index 96) is rewritten.
                // For O80 = 1000000 and E95 = 365 it gives ROUND(1000000*365*0.03/100, 0) =
                // 109500, and any O80 of 0 or less gives 0.
                arr = new string[] { "N95", "J95", "O56", "O57", "O58", "O59", "O61", "O62", "O65", "O69", "O70", "O72", "O73", "O74" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        // Assigning Formula replaces whatever value or formula the user typed into
                        // E97.
                        winFpSpread.Sheets[0].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "IF(O80>0,ROUND(O80*E95*0.03/100,0),0)";
                        break;
                    }
                }




                //- Số ngày của kỳ tính thuế (ô E95) = ô N95 trừ đi ô J95 cộng 1.
                int[] ArrayCellId = GeneralFunctions.ArrayCellId("E_95");
                // Both dates must be non-empty before the day count is computed. If either is
                // blank, E95 keeps its previous value.
                string fromDate = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "J_95");
                string toDate = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "N_95");
                if (!string.IsNullOrEmpty(fromDate) && !string.IsNullOrEmpty(toDate))
                {
                    // Slashes are stripped and the text must then match ddMMyyyy exactly. Any
                    // other format throws FormatException, which jumps to the catch, so the O45,
                    // I91 and O53 steps below are skipped for that edit.
                    TimeSpan dRptPeriod = DateTime.ParseExact(toDate.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture) - DateTime.ParseExact(fromDate.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture);
                    // One day is added so both end dates count. A period whose end is 30 days
                    // after its start gives 31, and equal dates give 1. An end before the start
                    // gives zero or a negative count.
                    winFpSpread.Sheets[0].Cells[ArrayCellId[1], ArrayCellId[0]].Value = dRptPeriod.TotalDays + 1;
                }

                // O45 (row index 44) is reset to O44-O46 whenever O46 changes. The list below
                // restores the same formula for other source cells.
                if (scol == "O46")
                {
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }

                // Editing any of these O cells also puts back the O45 formula, which an entry in
                // O45 may have replaced.
                arr = new string[] { "O31", "O34", "O35", "O36", "O37", "O38", "O39", "O41", "O42", "O43" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }

                // I91 (row index 90) is recalculated as O67 minus I89 when either operand changes.
                // ResetFormula runs first so the old formula is cleared before the new one is
                // assigned.
                if (scol.Equals("O67") || scol.Equals("I89"))
                {
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].Formula = "O67-I89";
                }

                // O53 is read on every call, whichever cell changed. A missing or blank value goes
                // through ConvertToDouble and decides the lock state below.
                double valT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_53"));
                if (valT < 0)
                {
                    // For a negative O53, the three dependent inputs are forced to 0 and locked so
                    // they cannot be filled in.
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = true;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = true;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = true;
                }
                else
                {
                    // For zero or positive O53, the cells are only unlocked. Zeros written on an
                    // earlier negative pass stay until the user changes them.
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = false;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = false;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = false;
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For edits in the listed E cells, puts back two formulas on sheet 0: O31 (row index 30)
        /// as a cross-sheet total, and O45.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string[] arr;
                // The address comes from the active sheet, so the list is matched against
                // whichever sheet is active when this handler runs.
                string scol = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();

                arr = new string[] { "E38", "E39", "E35", "E30", "E32", "E33", "E34", "E23", "E26", "E27", "E28", "E29" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        // O31 adds E41 of sheet 1, E38 of sheet 2 and E50 of sheet 3. Each sheet
                        // name is wrapped in single quotes so names with spaces or punctuation
                        // still parse. The names are read when the formula is built, so renaming a
                        // sheet later does not update this text.
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same two formula rewrites as CellChange_1, triggered by a different list of E cells.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string[] arr;
                string scol = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();

                arr = new string[] { "E35", "E36", "E37", "E29", "E30", "E31", "E32", "E33", "E26", "E27", "E23", "E24" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same two formula rewrites as CellChange_1 and CellChange_2, triggered by a longer list
        /// of E cells.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string[] arr;
                string scol = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();

                arr = new string[] { "E47", "E48", "E34", "E35", "E36", "E37", "E38", "E39", "E40", "E41", "E42", "E43", "E44", "E45", "E24", "E25", "E26", "E27", "E28", "E29", "E30", "E31", "E32" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When one of M26 to M30 changes, O1 of sheet 0 is set to reference M32 of sheet 4.
        /// </summary>
        public static void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string[] arr;
                string scol = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                arr = new string[] { "M30", "M29", "M28", "M27", "M26" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        // Row index 0 is the first row, so the formula lands in O1. The quoted
                        // sheet name follows the same rule as in CellChange_1.
                        winFpSpread.Sheets[0].Cells[0, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// A change to E23 makes sheet 0's O64 (row index 63) point to E28 of sheet 24.
        /// </summary>
        public static void CellChange_24(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string[] arr;
                string scol = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                arr = new string[] { "E23" }; // cac cell 
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    if (scol == arr[idx])
                    {
                        // Sheets[24] must exist when the handler runs. A smaller sheet collection
                        // throws, and the catch only logs the error, leaving O64 unchanged.
                        winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[24].SheetName + "'!E28";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
