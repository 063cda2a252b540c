/*
 * Keeps a FarPoint Spread tax-return workbook consistent as the user edits it, and opens a copy of
 * an Excel template. The two row-toggle methods and the two clearing methods scan rows from index
 * 51 plus rowCountTable1 down to the last non-empty row. They act only on rows whose marker column
 * (AR or AS) reads "x", resetting unlocked cells by cell type. XoaDLIII_IV also derives row
 * offsets from the table row counts in sheet info 16, then zeroes and locks or unlocks column N in
 * three fixed blocks according to checkbox cells. Each public CellChange_n handler builds the A1
 * address of the active cell and, when it is in that handler's list, rewrites formulas on sheet 0
 * so totals point back to the detail sheets; failures are logged and swallowed.
 */
using System;
using System.Data;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// The bool read from (idxRow, idxCol) chooses the direction: true clears and hides every
        /// marked row, false only shows them again. Cleared values are not restored when a row is
        /// shown again. The marker test is an exact Text match on "x", so "X" or " x" is skipped.
        /// Scanning starts at zero-based row 51 shifted by rowCountTable1: with rowCountTable1 = 3
        /// the first row checked is index 54, and rows past NonEmptyRowCount are never visited.
        /// </summary>
        private static void AnMucIII_IV(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
            {
                //Rows from row 51, d column AR
                for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    // ColumnLettersToIndex is paired with -1 here, and the active-cell address
                    // later adds 1 before ColumnIndexToLetters, so the helper counts columns from
                    // one while Cells counts from zero.
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                        {
                            Cell c = sView.Cells[i, j];
                            // Only unlocked cells that have a cell type are reset, so locked cells
                            // keep whatever they show. The type is matched by its string form:
                            // numbers go to 0, checkboxes to false, and anything else to an empty
                            // string.
                            if (!c.Locked && c.CellType != null)
                            {
                                if (c.CellType.ToString() == "NumberCellType")
                                {
                                    c.Value = 0;
                                }
                                else if (c.CellType.ToString() == "CheckBoxCellType")
                                {
                                    c.Value = false;
                                }
                                else
                                {
                                    c.Value = "";
                                }

                            }
                        }
                        // The row is hidden only after its inputs are reset, so a hidden row
                        // carries no leftover entries into the form's totals.
                        sView.Rows[i].Visible = false;
                    }

                }
            }
            else
            {
                // This branch only changes visibility and leaves the cells as the clearing pass
                // set them.
                for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        sView.Rows[i].Visible = true;
                    }

                }
            }
        }

        /// <summary>
        /// Works like AnMucIII_IV, except that rows are chosen by an "x" in column AS instead of
        /// AR, so both can run on one sheet and affect different sets of rows.
        /// </summary>
        private static void AnMucIII_IV_ND132(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
            {
                //Rows from row 51, d column AS
                for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                        {
                            Cell c = sView.Cells[i, j];
                            if (!c.Locked && c.CellType != null)
                            {
                                if (c.CellType.ToString() == "NumberCellType")
                                {
                                    c.Value = 0;
                                }
                                else if (c.CellType.ToString() == "CheckBoxCellType")
                                {
                                    c.Value = false;
                                }
                                else
                                {
                                    c.Value = "";
                                }

                            }
                        }
                        sView.Rows[i].Visible = false;
                    }

                }
            }
            else
            {
                for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        sView.Rows[i].Visible = true;
                    }

                }
            }
        }

        /// <summary>
        /// For each row marked "x" in column AR, clears validation marks and resets unlocked inputs
        /// without hiding the row. It then sets the lock state of column N in three fixed blocks.
        /// The idxRow and idxCol parameters are not read.
        /// </summary>
        private static void XoaDLIII_IV(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
            {
                if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                {
                    for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                    {
                        Cell c = sView.Cells[i, j];
                        // A cell with a non-empty Note is treated as carrying a validation mark.
                        // Locked cells only lose the background, while unlocked cells go through
                        // RemoveValidate with false. This happens before the value reset, so even
                        // a locked cell whose value is kept loses its mark.
                        if (c.Locked && !ConvertHelpers.IsNulOrEmpty(c.Note))
                        {
                            HTKKFile.RemoveValidateBackGround(sView, i, j);
                        }
                        else if (!c.Locked && !ConvertHelpers.IsNulOrEmpty(c.Note))
                        {
                            HTKKFile.RemoveValidate(sView, i, j, false);
                        }
                        if (!c.Locked && c.CellType != null)
                        {
                            if (c.CellType.ToString() == "NumberCellType")
                            {
                                c.Value = 0;
                            }
                            else if (c.CellType.ToString() == "CheckBoxCellType")
                            {
                                c.Value = false;
                            }
                            else
                            {
                                c.Value = "";
                            }
                        }
                    }
                }
            }

            // All table sizes below come from the sheet info at index 16 of ToKhaiInfo, and its
            // Tables are read at indexes 1 to 11. A shorter list throws, and nothing here catches
            // it.
            HTKKCMCSheetInfo csi = ToKhaiInfo.SheetInfos[16];
            // Each k adds a table's RowsValues.Count minus one to the one before, so a table with
            // one row adds nothing. For example, rowCountTable1 = 2, table 1 with 3 rows, tables 2
            // to 7 with 1 row each and table 8 with 2 rows give k1 = 4, k2 to k7 = 4 and k8 = 5.
            // The fixed template rows in the blocks below are shifted by these sums.
            int k1 = rowCountTable1 + csi.Tables[1].RowsValues.Count - 1;
            int k2 = k1 + csi.Tables[2].RowsValues.Count - 1;
            int k3 = k2 + csi.Tables[3].RowsValues.Count - 1;
            int k4 = k3 + csi.Tables[4].RowsValues.Count - 1;
            int k5 = k4 + csi.Tables[5].RowsValues.Count - 1;
            int k6 = k5 + csi.Tables[6].RowsValues.Count - 1;
            int k7 = k6 + csi.Tables[7].RowsValues.Count - 1;
            int k8 = k7 + csi.Tables[8].RowsValues.Count - 1;
            int k9 = k8 + csi.Tables[9].RowsValues.Count - 1;
            int k10 = k9 + csi.Tables[10].RowsValues.Count - 1;
            int k11 = k10 + csi.Tables[11].RowsValues.Count - 1;
            //BANG PL 11
            if (
                ConvertHelpers.ConvertToBool(
                    sView.Cells[100 + k8,
                            GeneralFunctions.ArrayCellId("X_102")[0]].Value))
            {

                // When X_102 is checked, U_102 is forced to false, so this pass never leaves both
                // checked.
                sView.Cells[100 + k8, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                // Covers zero-based rows 106+k8 up to 113+k8 in column N, skipping 109+k8 and
                // 111+k8. With k8 = 5 that is rows 111 to 118 without 114 and 116, six cells in
                // all, each set to 0 and locked.
                for (int i = 106 + k8; i < 114 + k8; i++)
                {
                    if (i == 109 + k8 || i == 111 + k8)
                    {
                        continue;
                    }
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
                // Table 9's data rows start at DataLocationTemplateRowStart - 1, the same
                // minus-one shift used for Cells indexes, and the loop runs for RowsValues.Count
                // rows. Zero rows means no iterations.
                for (int i = csi.Tables[9].Location.DataLocationTemplateRowStart - 1;
                     i <
                     csi.Tables[9].Location.DataLocationTemplateRowStart - 1 + csi.Tables[9].RowsValues.Count;
                     i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                //Mo khoa tinh thue cho khai %
                if (!ConvertHelpers.ConvertToBool(
                    sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) &&
                    !ConvertHelpers.ConvertToBool(
                    sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                {
                    // The fixed rows are unlocked only when both N_42 and N_44 are false. Clearing
                    // Formula first turns each cell into a plain input. If either flag is true,
                    // these rows keep the lock state and values they already had.
                    for (int i = 106 + k8; i < 114 + k8; i++)
                    {
                        if (i == 109 + k8 || i == 111 + k8)
                        {
                            continue;
                        }

                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                // With X_102 unchecked, N_44 alone decides table 9's rows: true unlocks them and
                // removes their formulas, and false zeroes and locks them.
                if (ConvertHelpers.ConvertToBool(
                    sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                {
                    for (int i = csi.Tables[9].Location.DataLocationTemplateRowStart - 1;
                         i <
                         csi.Tables[9].Location.DataLocationTemplateRowStart - 1 +
                         csi.Tables[9].RowsValues.Count;
                         i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                else
                {
                    for (int i = csi.Tables[9].Location.DataLocationTemplateRowStart - 1;
                         i <
                         csi.Tables[9].Location.DataLocationTemplateRowStart - 1 +
                         csi.Tables[9].RowsValues.Count;
                         i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
            }
            //BANG PL 12
            if (
                ConvertHelpers.ConvertToBool(
                    sView.Cells[130 + k9,
                            GeneralFunctions.ArrayCellId("X_132")[0]].Value))
            {
                // Same scheme for the block tied to X_132, offset by k9: rows 136+k9 to 150+k9
                // except 138, 141 and 147 (+k9), plus table 10's data rows. Unlike the first
                // block, this one does not read N_42 or N_44.
                for (int i = 136 + k9; i < 151 + k9; i++)
                {
                    if (i == 138 + k9 || i == 141 + k9 || i == 147 + k9)
                    {
                        continue;
                    }

                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
                for (int i = csi.Tables[10].Location.DataLocationTemplateRowStart - 1;
                     i <
                     csi.Tables[10].Location.DataLocationTemplateRowStart - 1 +
                     csi.Tables[10].RowsValues.Count;
                     i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                //Mo khoa tinh thue cho khai %
                for (int i = 136 + k9; i < 151 + k9; i++)
                {
                    // Unchecking X_132 unlocks both the fixed rows and table 10's rows and clears
                    // their formulas, whatever the other flags hold.
                    if (i == 138 + k9 || i == 141 + k9 || i == 147 + k9)
                    {
                        continue;
                    }

                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                }
                for (int i = csi.Tables[10].Location.DataLocationTemplateRowStart - 1;
                     i <
                     csi.Tables[10].Location.DataLocationTemplateRowStart - 1 + csi.Tables[10].RowsValues.Count;
                     i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                }
            }


            //BANG PL 13
            if (
                ConvertHelpers.ConvertToBool(
                    sView.Cells[160 + k10,
                            GeneralFunctions.ArrayCellId("X_162")[0]].Value))
            {
                // Block tied to X_162, offset by k10: rows 167+k10 to 193+k10 in column N,
                // skipping seven listed rows, plus table 11's data rows.
                for (int i = 167 + k10; i < 194 + k10; i++)
                {
                    if (i == 176 + k10 || i == 179 + k10 || i == 182 + k10 || i == 186 + k10 || i == 187 + k10 ||
                        i == 188 + k10 ||
                        i == 191 + k10)
                    {
                        continue;
                    }

                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
                for (int i = csi.Tables[11].Location.DataLocationTemplateRowStart - 1;
                     i <
                     csi.Tables[11].Location.DataLocationTemplateRowStart - 1 + csi.Tables[11].RowsValues.Count;
                     i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                //Mo khoa tinh thue cho khai %
                if (ConvertHelpers.ConvertToBool(
                    sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
                    )
                {
                    // With X_162 unchecked, a true N_42 still zeroes and locks this block, so the
                    // outcome matches the checked case. Only when N_42 is false are the cells
                    // opened below.
                    for (int i = 167 + k10; i < 194 + k10; i++)
                    {
                        if (i == 176 + k10 || i == 179 + k10 || i == 182 + k10 || i == 186 + k10 || i == 187 + k10 ||
                            i == 188 + k10 ||
                            i == 191 + k10)
                        {
                            continue;
                        }

                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = csi.Tables[11].Location.DataLocationTemplateRowStart - 1;
                         i <
                         csi.Tables[11].Location.DataLocationTemplateRowStart - 1 +
                         csi.Tables[11].RowsValues.Count;
                         i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    for (int i = 167 + k10; i < 194 + k10; i++)
                    {
                        if (i == 176 + k10 || i == 179 + k10 || i == 182 + k10 || i == 186 + k10 || i == 187 + k10 ||
                            i == 188 + k10 ||
                            i == 191 + k10)
                        {
                            continue;
                        }

                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                    for (int i = csi.Tables[11].Location.DataLocationTemplateRowStart - 1;
                         i <
                         csi.Tables[11].Location.DataLocationTemplateRowStart - 1 +
                         csi.Tables[11].RowsValues.Count;
                         i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
            }
        }

        /// <summary>
        /// The same clearing pass as the start of XoaDLIII_IV, but keyed on an "x" in column AS.
        /// Only validation marks and unlocked values are reset; no offsets are computed and column
        /// N's locks are left untouched.
        /// </summary>
        private static void XoaDLIII_IV_ND132(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
            {
                if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                {
                    for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                    {
                        Cell c = sView.Cells[i, j];
                        if (c.Locked && !ConvertHelpers.IsNulOrEmpty(c.Note))
                        {
                            HTKKFile.RemoveValidateBackGround(sView, i, j);
                        }
                        else if (!c.Locked && !ConvertHelpers.IsNulOrEmpty(c.Note))
                        {
                            HTKKFile.RemoveValidate(sView, i, j, false);
                        }
                        if (!c.Locked && c.CellType != null)
                        {
                            if (c.CellType.ToString() == "NumberCellType")
                            {
                                c.Value = 0;
                            }
                            else if (c.CellType.ToString() == "CheckBoxCellType")
                            {
                                c.Value = false;
                            }
                            else
                            {
                                c.Value = "";
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ham XEM
        /// </summary>
        /// <param name="sFileName">TEN FILE</param>
        private void ShowBangKe(string sFileName)
        {
            // Copies the named template from the excel folder under INTERFACE_TEMPLATES into the
            // user's temp folder, overwriting any earlier copy, and opens that copy with the
            // file's associated program through Process.Start. Edits then land in the temp copy
            // rather than the template.
            try
            {
                string dirOutPut = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(
                    HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" +
                    sFileName, dirOutPut, true);
                System.Diagnostics.Process.Start(dirOutPut);
            }
            catch (Exception ex)
            {
                // A missing template, a locked temp file or a failed launch is logged under this
                // method's name and then reported with a message dialog, so the caller never sees
                // the exception.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                //2.13.7. Lỗi truy cập tệp bị cấm
                Utilities.Control.frmMessage frm = new Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// Runs on every edit handled for sheet 0. It reapplies formulas when the active cell is in
        /// one of its lists, refreshes the day count from the two dates and locks or unlocks three
        /// cells from the sign of O_53. The iRow and iCol parameters are not read.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Xu ly he so 
                string[] arrCellNDom40 = new[] { "N95", "J95", "O56", "O57", "O58", "O59", "O61", "O62", "O65", "O69", "O70", "O72", "O73", "O74" };
                // Builds the A1 address of the active cell from its zero-based indexes. Column
                // index 14 and row index 94 give ColumnIndexToLetters(15) + "95", which is "O95".
                string sActiveCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (int i = 0; i < arrCellNDom40.Length; i++)
                {
                    if (sActiveCell == arrCellNDom40[i])
                    {
                        // Sets E97, the cell at zero-based row 96, to a formula. For example, O80
                        // = 1,000,000 and E95 = 30 give ROUND(1,000,000*30*0.03/100,0) = 9,000,
                        // and any O80 of zero or less gives 0.
                        winFpSpread.Sheets[0].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "IF(O80>0,ROUND(O80*E95*0.03/100,0),0)";
                        break;
                    }
                }

                //Tự động phát sinh số ngày từ/đến
                #region xu ly phat sinh so ngay
                int[] iCellXuLySoNgay = GeneralFunctions.ArrayCellId("E_95");
                string sCellTuNgay = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "J_95");
                string sCellDenNgay = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "N_95");
                if (!string.IsNullOrEmpty(sCellTuNgay) && !string.IsNullOrEmpty(sCellDenNgay))
                {
                    // Both dates have their slashes removed and are parsed as ddMMyyyy. The +1
                    // counts both ends, so day 1 to day 31 of one month gives 30 + 1 = 31. A badly
                    // formed date makes ParseExact throw, which skips every later step of this
                    // handler.
                    TimeSpan tsSoNgay = DateTime.ParseExact(sCellDenNgay.Replace("/", ""), "ddMMyyyy", System.Globalization.CultureInfo.CurrentCulture) -
                    DateTime.ParseExact(sCellTuNgay.Replace("/", ""), "ddMMyyyy", System.Globalization.CultureInfo.CurrentCulture);
                    winFpSpread.Sheets[0].Cells[iCellXuLySoNgay[1], iCellXuLySoNgay[0]].Value = tsSoNgay.TotalDays + 1;
                }
                #endregion

                //Cell chi tiêu 46
                if (sActiveCell=="O46")
                {
                    // O45, the cell at zero-based row 44, gets its O44-O46 formula set again
                    // whenever O46 or any cell in the next list is edited.
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }

                // The array variable is reused for a second list of trigger cells. The first list
                // has already been checked.
                arrCellNDom40 = new[] { "O31", "O34", "O35", "O36", "O37", "O38", "O39", "O41", "O42", "O43" };

                for (int i = 0; i < arrCellNDom40.Length; i++)
                {
                    if (sActiveCell == arrCellNDom40[i])
                    {
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
                if (sActiveCell.Equals("O67") || sActiveCell.Equals("I89"))
                {
                    // The formula is reset before it is assigned again, so I91 holds O67-I89 after
                    // either of its inputs changes.
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].Formula = "O67-I89";
                }

                //Xu ly khoa/mo khoa khi chi tieu KQKD <0

                double sChiTieu53 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_53"));
                // This check runs on every call, not only when O53 is edited. A negative O_53
                // zeroes and locks O_54, O_56 and O_57. Otherwise they are unlocked but keep their
                // current values.
                if (sChiTieu53 < 0)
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
            }
            catch (Exception ex)
            {
                // Any exception is logged with the method name and not rethrown. Steps after the
                // failing line are skipped for this edit.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// When one of the listed cells on the active sheet is edited, sets O31 on sheet 0 to the
        /// sum of E41 on sheet 1, E38 on sheet 2 and E50 on sheet 3, and sets O45 back to O44-O46.
        /// Sheet names are wrapped in single quotes, so names with spaces still parse in the
        /// formula.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Sheet 1:DOANH THU
                string[] arrCellNDom142 = new[] { "E38", "E39", "E35", "E30", "E32", "E33", "E34", "E23", "E26", "E27", "E28", "E29" };

                string sActiveCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (int i = 0; i < arrCellNDom142.Length; i++)
                {
                    if (sActiveCell == arrCellNDom142[i])
                    {
                        // Sheets[1] to Sheets[3] must exist. With fewer sheets the indexer throws,
                        // and the catch below only logs it.
                        Cell cToCell25M = winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1];
                        cToCell25M.Formula =
                            "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName +
                            "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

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
        /// Same link as CellChange_1, set off by a different list of cells.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Sheet 1:DOANH THU 
                string[] arrCellNDom142 = new[] { "E35", "E36", "E37", "E29", "E30", "E31", "E32", "E33", "E26", "E27", "E23", "E24" };
                string sActiveCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (int i = 0; i < arrCellNDom142.Length; i++)
                {
                    // The break stops at the first match, since one match is enough to rebuild
                    // both formulas.
                    if (sActiveCell == arrCellNDom142[i])
                    {
                        Cell cToCell25M = winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1];
                        cToCell25M.Formula =
                            "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName +
                            "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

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
        /// Rebuilds the same O31 and O45 formulas as CellChange_1 and CellChange_2, triggered by a
        /// longer list of cells in column E.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Sheet 1:DOANH THU 
                string[] arrCellNDom142 = new[] { "E47", "E48", "E34", "E35", "E36", "E37", "E38", "E39", "E40", "E41", "E42", "E43", "E44", "E45", "E24", "E25", "E26", "E27", "E28", "E29", "E30", "E31", "E32" };
                string sActiveCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                for (int i = 0; i < arrCellNDom142.Length; i++)
                {
                    if (sActiveCell == arrCellNDom142[i])
                    {
                        Cell cToCell25M = winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1];
                        cToCell25M.Formula =
                            "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName +
                            "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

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
        /// Editing M26 to M30 on the active sheet links O1, at zero-based row 0 of sheet 0, to M32
        /// on sheet 4.
        /// </summary>
        public static void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Sheet 1:DOANH THU,35a
                string[] arrCellNDom142 = new[] { "M30", "M29", "M28", "M27", "M26" };
                string sActiveCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();

                for (int i = 0; i < arrCellNDom142.Length; i++)
                {
                    if (sActiveCell == arrCellNDom142[i])
                    {
                        winFpSpread.Sheets[0].Cells[0, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                            "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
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
        /// Editing E23 on the active sheet links O64, at zero-based row 63 of sheet 0, to E28 on
        /// sheet 24. This needs at least 25 sheets, or the indexer throws and the error is only
        /// logged.
        /// </summary>
        public static void CellChange_24(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Sheet 25: Thu nhap ngoai 
                string[] arrCellNDom142 = new[] { "E23" };
                string sActiveCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();

                for (int i = 0; i < arrCellNDom142.Length; i++)
                {
                    if (sActiveCell == arrCellNDom142[i])
                    {
                        winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                            "'" + winFpSpread.Sheets[24].SheetName + "'!E28";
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
