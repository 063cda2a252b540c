/*
 * Drives the worksheet behaviour of a multi-sheet tax declaration built on FarPoint Spread: it
 * clears and shows or hides annex rows flagged in column AR, locks or unlocks column N ranges
 * depending on checkbox cells, and re-applies sheet-0 formulas after edits. ClearAnnexData reads
 * the row counts of the dynamic tables in ToKhaiInfo.SheetInfos[0x10] and sums them into offsets,
 * so fixed row numbers still line up after tables grow. Each CellChange_N method rebuilds the
 * active cell's A1 address (letters plus one-based row) and acts only when it is in a hard-coded
 * list. Errors in the CellChange methods and ShowBangKe are logged and not rethrown.
 */
namespace TAX.HTKK.Business {
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class CorporateIncomeTax03Form {
        /// <summary>
        /// Shows or hides every row from index 51 + rowCountTable1 onward whose AR cell text is
        /// exactly "x", driven by the checkbox at (idxRow, idxCol); for example, rowCountTable1 = 3
        /// starts the scan at index 54, which is row 55 in A1 terms.
        /// </summary>
        private static void ToggleAnnexRowVisibility(int idxRow, int idxCol, FarPoint.Win.Spread.SheetView sView, int rowCountTable1) {
            int i;
            // A true checkbox clears and hides the flagged rows and returns early; any other value
            // falls through to the loop below, which only makes them visible again.
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value)) {
                // NonEmptyRowCount bounds the scan, so flagged rows past the last non-empty row
                // are never reached.
                for (i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++) {
                    // ColumnLettersToIndex is reduced by 1 here, matching the CellChange methods
                    // that pass Index + 1 to ColumnIndexToLetters, so the helpers treat columns as
                    // one-based while Cells is zero-based.
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x") {
                        for (int j = 0; j < sView.NonEmptyColumnCount; j++) {
                            FarPoint.Win.Spread.Cell cell = sView.Cells[i, j];
                            // Locked cells and cells without a cell type keep their contents; only
                            // editable typed cells are reset before the row is hidden.
                            if ((!cell.Locked && (cell.CellType != null))) {
                                // The cell type is matched by its ToString() text: number cells
                                // become 0, checkboxes false, and every other type an empty
                                // string.
                                if (cell.CellType.ToString() == "NumberCellType") {
                                    cell.Value = 0;
                                }
                                else if (cell.CellType.ToString() == "CheckBoxCellType") {
                                    cell.Value = false;
                                }
                                else {
                                    cell.Value = "";
                                }
                            }
                        }
                        // Hiding comes after the reset, so a hidden row never keeps user-entered
                        // values.
                        sView.Rows[i].Visible = false;
                    }
                }
                return;
            }
            // Showing restores visibility only; the values cleared earlier are not brought back.
            for (i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++) {
                if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x") {
                    sView.Rows[i].Visible = true;
                }
            }
        }

        /// <summary>
        /// Resets every AR-flagged annex row, then decides for each of three sections whether its
        /// column N cells are zeroed and locked or unlocked for entry, based on section checkboxes
        /// and the N_42 and N_44 cells.
        /// </summary>
        private static void ClearAnnexData(int idxRow, int idxCol, FarPoint.Win.Spread.SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo) {
            for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++) {
                if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x") {
                    for (int j = 0; j < sView.NonEmptyColumnCount; j++) {
                        FarPoint.Win.Spread.Cell cell = sView.Cells[i, j];
                        // Validation marks are removed only from cells carrying a Note: locked
                        // cells lose the background marker, unlocked ones go through
                        // RemoveValidate with false.
                        if ((cell.Locked && !ConvertHelpers.IsNulOrEmpty(cell.Note))) {
                            HTKKFile.RemoveValidateBackGround(sView, i, j);
                        }
                        else if ((!cell.Locked && !ConvertHelpers.IsNulOrEmpty(cell.Note))) {
                            HTKKFile.RemoveValidate(sView, i, j, false);
                        }
                        // Same reset as ToggleAnnexRowVisibility, which leaves locked and untyped
                        // cells unchanged.
                        if ((!cell.Locked && (cell.CellType != null))) {
                            if (cell.CellType.ToString() == "NumberCellType") {
                                cell.Value = 0;
                            }
                            else if (cell.CellType.ToString() == "CheckBoxCellType") {
                                cell.Value = false;
                            }
                            else {
                                cell.Value = "";
                            }
                        }
                    }
                }
            }
            // Sheet 0x10 supplies the row counts of the dynamic tables; offsets are cumulative, so
            // a change in an earlier table shifts all later fixed rows.
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0x10];
            // Each table adds its row count minus one, so a one-row table shifts nothing; with
            // rowCountTable1 = 1 and tables 1 to 8 each holding one row, offset8 = 1, and X_102 is
            // read at index 101.
            int offset1 = (rowCountTable1 + sheetInfo.Tables[1].RowsValues.Count) - 1;
            int offset2 = (offset1 + sheetInfo.Tables[2].RowsValues.Count) - 1;
            int offset3 = (offset2 + sheetInfo.Tables[3].RowsValues.Count) - 1;
            int offset4 = (offset3 + sheetInfo.Tables[4].RowsValues.Count) - 1;
            int offset5 = (offset4 + sheetInfo.Tables[5].RowsValues.Count) - 1;
            int offset6 = (offset5 + sheetInfo.Tables[6].RowsValues.Count) - 1;
            int offset7 = (offset6 + sheetInfo.Tables[7].RowsValues.Count) - 1;
            int offset8 = (offset7 + sheetInfo.Tables[8].RowsValues.Count) - 1;
            int offset9 = (offset8 + sheetInfo.Tables[9].RowsValues.Count) - 1;
            int offset10 = (offset9 + sheetInfo.Tables[10].RowsValues.Count) - 1;
            int offset11 = (offset10 + sheetInfo.Tables[11].RowsValues.Count) - 1;
            // When the X_102 checkbox is ticked, U_102 is set to false and the section's inputs
            // plus all table 9 rows get 0 and are locked.
            if (ConvertHelpers.ConvertToBool(sView.Cells[100 + offset8, GeneralFunctions.ArrayCellId("X_102")[0]].Value)) {
                sView.Cells[100 + offset8, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                // The loop covers indices 106 to 113 plus offset8 and skips 109 and 111, leaving
                // those two cells untouched.
                for (int i = 106 + offset8; i < (114 + offset8); i++) {
                    if ((i != (109 + offset8)) && (i != (111 + offset8))) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                // Table 9 rows are walked from DataLocationTemplateRowStart - 1, the zero-based
                // form of its start row, across RowsValues.Count rows.
                for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count); i++) {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else {
                // Only when N_42 and N_44 are both false are the section cells unlocked with their
                // formulas cleared; otherwise their lock state and values stay as they were.
                if (!ConvertHelpers.ConvertToBool(sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && !ConvertHelpers.ConvertToBool(sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value)) {
                    for (int i = 106 + offset8; i < (114 + offset8); i++) {
                        if ((i != (109 + offset8)) && (i != (111 + offset8))) {
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                // Table 9 follows N_44 alone: true unlocks it for entry, false zeroes and locks
                // it, whatever N_42 holds.
                if (ConvertHelpers.ConvertToBool(sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value)) {
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count); i++) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                else {
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count); i++) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
            }
            // Same pattern for X_132 with table 10: indices 136 to 150 plus offset9, skipping 138,
            // 141 and 147; unlike the other sections, the unticked case depends on no other cell
            // and always unlocks both ranges.
            if (ConvertHelpers.ConvertToBool(sView.Cells[130 + offset9, GeneralFunctions.ArrayCellId("X_132")[0]].Value)) {
                for (int i = 136 + offset9; i < (151 + offset9); i++) {
                    if (((i != (138 + offset9)) && (i != (141 + offset9))) && (i != (147 + offset9))) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[10].RowsValues.Count); i++) {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else {
                for (int i = 136 + offset9; i < (151 + offset9); i++) {
                    if (((i != (138 + offset9)) && (i != (141 + offset9))) && (i != (147 + offset9))) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[10].RowsValues.Count); i++) {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                }
            }
            // X_162 drives indices 167 to 193 plus offset10, skipping 176, 179, 182, 186, 187, 188
            // and 191, together with table 11.
            if (ConvertHelpers.ConvertToBool(sView.Cells[160 + offset10, GeneralFunctions.ArrayCellId("X_162")[0]].Value)) {
                for (int i = 167 + offset10; i < (194 + offset10); i++) {
                    if ((((((i != (176 + offset10)) && (i != (179 + offset10))) && ((i != (182 + offset10)) && (i != (186 + offset10)))) && (i != (187 + offset10))) && (i != (188 + offset10))) && (i != (191 + offset10))) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count); i++) {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else {
                // When X_162 is unticked, N_42 decides: false unlocks both ranges and clears their
                // formulas, true zeroes and locks them.
                if (!ConvertHelpers.ConvertToBool(sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) {
                    for (int i = 167 + offset10; i < (194 + offset10); i++) {
                        if ((((((i != (176 + offset10)) && (i != (179 + offset10))) && ((i != (182 + offset10)) && (i != (186 + offset10)))) && (i != (187 + offset10))) && (i != (188 + offset10))) && (i != (191 + offset10))) {
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count); i++) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                else {
                    for (int i = 167 + offset10; i < (194 + offset10); i++) {
                        if ((((((i != (176 + offset10)) && (i != (179 + offset10))) && ((i != (182 + offset10)) && (i != (186 + offset10)))) && (i != (187 + offset10))) && (i != (188 + offset10))) && (i != (191 + offset10))) {
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count); i++) {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a copy of an Excel template from INTERFACE_TEMPLATES\excel in the temp folder with
        /// the program associated with its file type.
        /// </summary>
        private void ShowBangKe(string sFileName) {
            try {
                string destFileName = (Path.GetTempPath() + sFileName);
                // Overwrite is true, so each call replaces an earlier copy with the same name
                // instead of failing on it.
                File.Copy((((HTKKConfig.INTERFACE_TEMPLATES + @"\excel\") + sFileName)), destFileName, true);
                // Process.Start with a file path uses the shell association, so it fails when no
                // program handles the file type, which lands in the catch below.
                Process.Start(destFileName);
            }
            catch (Exception exception) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                frmMessage message = new frmMessage("0433", "3", "", "Thông báo");
                message.ShowDialog();
            }
        }

        /// <summary>
        /// Recalculation hook for sheet 0: sets formulas and the inclusive day count depending on
        /// the active cell, and locks O54, O56 and O57 while O53 is negative.
        /// </summary>
        public static void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) {
            try {
                string[] cellNames = new string[] { "N95", "J95", "O56", "O57", "O58", "O59", "O61", "O62", "O65", "O69", "O70", "O72", "O73", "O74" };
                // Builds an A1-style address from the zero-based active cell, for example column
                // index 14, row index 94 gives "O95".
                string activeCell = $"{HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)}{(winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1)}";
                for (int i = 0; i < cellNames.Length; i++) {
                    if (activeCell == cellNames[i]) {
                        // Row index 96 in column E is cell E97; with O80 = 1,000,000 and E95 = 10
                        // the formula yields ROUND(1,000,000 × 10 × 0.03 / 100) = 3000, and 0 when
                        // O80 is not positive.
                        winFpSpread.Sheets[0].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "IF(O80>0,ROUND(O80*E95*0.03/100,0),0)";
                        break;
                    }
                }
                int[] daysCell = GeneralFunctions.ArrayCellId("E_95");
                string fromDate = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "J_95");
                string toDate = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "N_95");
                // The day count is written only when both J_95 and N_95 hold text; otherwise E_95
                // keeps its previous value.
                if (!(string.IsNullOrEmpty(fromDate) || string.IsNullOrEmpty(toDate))) {
                    // Slashes are removed before parsing as ddMMyyyy, so inputs must be
                    // day/month/year; a bad format throws, is caught below, and skips every later
                    // step of this method.
                    TimeSpan period = DateTime.ParseExact(toDate.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture) - DateTime.ParseExact(fromDate.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture);
                    // One day is added so both end dates count: a span whose difference is 30 days
                    // stores 31, and the same date in both cells stores 1.
                    winFpSpread.Sheets[0].Cells[daysCell[1], daysCell[0]].Value = period.TotalDays + 1.0;
                }
                if (activeCell == "O46") {
                    // Row index 0x2c is cell O45, which is reset to O44 - O46 whenever O46 or one
                    // of the listed cells is edited.
                    winFpSpread.Sheets[0].Cells[0x2c, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }
                cellNames = new string[] { "O31", "O34", "O35", "O36", "O37", "O38", "O39", "O41", "O42", "O43" };
                for (int i = 0; i < cellNames.Length; i++) {
                    if (activeCell == cellNames[i]) {
                        winFpSpread.Sheets[0].Cells[0x2c, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
                // Cell I91 is recomputed as O67 - I89; ResetFormula runs first so the new formula
                // replaces any existing one.
                if (activeCell.Equals("O67") || activeCell.Equals("I89")) {
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].Formula = "O67-I89";
                }
                // O53 is read on every call, not only when it is the active cell, so the lock
                // state of O54, O56 and O57 always follows its current value.
                double row53Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_53"));
                // A negative O53 forces O54, O56 and O57 to 0 and locks them; zero or positive
                // only unlocks them, keeping their values.
                if (row53Value < 0.0) {
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = true;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = true;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = true;
                }
                else {
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = false;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = false;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = false;
                }
            }
            catch (Exception exception) {
                // Exceptions, including date parse failures, are logged under the method name and
                // not shown to the user.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// When one of the listed E cells is edited, O31 on sheet 0 becomes the sum of E41 on sheet
        /// 1, E38 on sheet 2 and E50 on sheet 3, and O45 is reset to O44 - O46.
        /// </summary>
        public static void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                string[] cellNames = new string[] { "E38", "E39", "E35", "E30", "E32", "E33", "E34", "E23", "E26", "E27", "E28", "E29" };
                string activeCell = $"{HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)}{(winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1)}";
                for (int i = 0; i < cellNames.Length; i++) {
                    if (activeCell == cellNames[i]) {
                        // Sheet names are wrapped in single quotes so names containing spaces
                        // still form valid cross-sheet references; the loop stops at the first
                        // match since every match sets the same formulas.
                        winFpSpread.Sheets[0].Cells[0x1e, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = (("'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName) + "'!E38+'" + winFpSpread.Sheets[3].SheetName) + "'!E50";
                        winFpSpread.Sheets[0].Cells[0x2c, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception exception) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Same cross-sheet totals as CellChange_1, triggered by this annex's own list of input
        /// cells.
        /// </summary>
        public static void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                string[] cellNames = new string[] { "E35", "E36", "E37", "E29", "E30", "E31", "E32", "E33", "E26", "E27", "E23", "E24" };
                string activeCell = $"{HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)}{(winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1)}";
                for (int i = 0; i < cellNames.Length; i++) {
                    if (activeCell == cellNames[i]) {
                        winFpSpread.Sheets[0].Cells[0x1e, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = (("'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName) + "'!E38+'" + winFpSpread.Sheets[3].SheetName) + "'!E50";
                        winFpSpread.Sheets[0].Cells[0x2c, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception exception) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Same cross-sheet totals as CellChange_1, triggered by a longer list of input cells
        /// covering E24 to E32 and E34 to E48.
        /// </summary>
        public static void CellChange_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                string[] cellNames = new string[] { "E47", "E48", "E34", "E35", "E36", "E37", "E38", "E39", "E40", "E41", "E42", "E43", "E44", "E45", "E24", "E25", "E26", "E27", "E28", "E29", "E30", "E31", "E32" };
                string activeCell = $"{HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)}{(winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1)}";
                for (int i = 0; i < cellNames.Length; i++) {
                    if (activeCell == cellNames[i]) {
                        winFpSpread.Sheets[0].Cells[0x1e, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = (("'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName) + "'!E38+'" + winFpSpread.Sheets[3].SheetName) + "'!E50";
                        winFpSpread.Sheets[0].Cells[0x2c, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception exception) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Edits to M26 through M30 make cell O1 on sheet 0 (row index 0) refer to M32 on sheet 4.
        /// </summary>
        public static void CellChange_4(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                string[] cellNames = new string[] { "M30", "M29", "M28", "M27", "M26" };
                string activeCell = $"{HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1)}{(winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1)}";
                for (int i = 0; i < cellNames.Length; i++) {
                    if (activeCell == cellNames[i]) {
                        // Sheet 4 is taken by index, so at least five sheets must exist; otherwise
                        // the exception is logged and the formula is left unchanged.
                        winFpSpread.Sheets[0].Cells[0, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                        break;
                    }
                }
            }
            catch (Exception exception) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
