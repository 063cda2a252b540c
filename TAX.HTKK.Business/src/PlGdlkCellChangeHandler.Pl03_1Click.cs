/*
 * Handles a click on a checkbox cell of one appendix sheet in a FarPoint Spread grid. It enforces
 * which option checkboxes may be ticked together, then reshapes the dependent tables by locking or
 * unlocking cells, zeroing values and setting or clearing formulas. ButtonClick_2 turns the
 * template's fixed row numbers into live ones by adding running offsets built from the row counts
 * of the sheet's dynamic tables. It then runs a fixed sequence of if-blocks, each keyed on the
 * clicked row and column. Later blocks read cells that earlier blocks may have just written, so
 * their order matters. It calls ToggleAppendixRows and ClearAppendixData of the same class, and
 * the grid's layout stays suspended until a finally block resumes it.
 */
using System;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        #region Cac su kien xu ly tren tung form/cell
        /// <summary>
        /// Entry point for a click on the sheet chosen by idxPL03_01GDLK_ND132. idxRow and idxCol
        /// are the zero-based sheet coordinates of the clicked cell, the same zero-based indices
        /// the Cells indexer takes; formulas written below add one to reach A1 row numbers.
        /// Wherever a column comes from GeneralFunctions.ArrayCellId, the first element of its
        /// result is used as the column index. Each block compares the click against a fixed
        /// template row plus the offset of the tables above it, so one click can trigger several
        /// blocks in turn.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The same index selects both the Spread sheet and its metadata in
                // ToKhaiInfo.SheetInfos, so the two collections must list sheets in the same
                // order.
                int sVTTPL03_01GDLK_ND132 = idxPL03_01GDLK_ND132;
                // Suspending layout lets the many cell writes below run without a relayout per
                // write; the finally block pairs it with ResumeLayout even when an exception is
                // thrown.
                winFpSpread.SuspendLayout();

                // activeSheet holds the live cell values and lock states, while activeSheetInfo
                // holds the table layout and static-cell metadata used to find rows and formula
                // references.
                SheetView activeSheet = winFpSpread.Sheets[sVTTPL03_01GDLK_ND132];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[sVTTPL03_01GDLK_ND132];

                 // Running row offsets: a template row that sits below table k appears at its
                 // fixed number plus the offset that includes table k. Table 0 contributes its
                 // full row count, and every later table contributes count minus one, i.e. only
                 // the rows added beyond its single template row. Example: table 0 has 1 row,
                 // table 1 has 3 and table 2 has 1, giving blX_31 = 1, blX_32 = 1 + 3 - 1 = 3 and
                 // blX_33 = 3 + 1 - 1 = 3. Tables[0] through Tables[11] are read, so the sheet
                 // info must hold at least twelve tables.
                 int blX_31 = activeSheetInfo.Tables[0].RowsValues.Count;
                // A table with zero rows contributes -1, which moves every later fixed row one
                // place up.
                int blX_32 = blX_31 + activeSheetInfo.Tables[1].RowsValues.Count - 1;
                int blX_33 = blX_32 + activeSheetInfo.Tables[2].RowsValues.Count - 1;
                int blX_34 = blX_33 + activeSheetInfo.Tables[3].RowsValues.Count - 1;
                int blX_35 = blX_34 + activeSheetInfo.Tables[4].RowsValues.Count - 1;
                int blX_36 = blX_35 + activeSheetInfo.Tables[5].RowsValues.Count - 1;
                int blX_37 = blX_36 + activeSheetInfo.Tables[6].RowsValues.Count - 1;
                int blX_38 = blX_37 + activeSheetInfo.Tables[7].RowsValues.Count - 1;
                int blX_39 = blX_38 + activeSheetInfo.Tables[8].RowsValues.Count - 1;
                int blX_310 = blX_39 + activeSheetInfo.Tables[9].RowsValues.Count - 1;
                int blX_311 = blX_310 + activeSheetInfo.Tables[10].RowsValues.Count - 1;
                int blX_312 = blX_311 + activeSheetInfo.Tables[11].RowsValues.Count - 1;

                bool tick;
                // Clicking the row 38 checkbox in column N_40 copies its new state into row 37 of
                // the same column, so the two cells mirror each other.
                if (idxRow == 38 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    tick = ConvertHelpers.ConvertToBool(activeSheet.Cells[38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    activeSheet.Cells[37 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value = tick;
                }
                // A click on any of rows 40 to 45 in column N_44 recomputes the summary checkbox
                // on row 39 as the OR of the six option rows. Example: only row 43 ticked gives
                // true. This runs before the exclusion blocks below, so it sees the states as the
                // click left them, before any of those blocks clear rows; the untick path of row
                // 42 recomputes it afterwards.
                if ((idxRow == 42 + blX_31 || idxRow == 41 + blX_31 || idxRow == 40 + blX_31 || idxRow == 43 + blX_31 || idxRow == 44 + blX_31 || idxRow == 45 + blX_31) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    bool DTCoSoDuocHuong = ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    bool DTKhacChuaViec = ConvertHelpers.ConvertToBool(activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    bool DTcoLaoDongNuGM = ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    bool DTcoLaoDongKhuuTatGM = ConvertHelpers.ConvertToBool(activeSheet.Cells[43 + blX_31, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    bool DTcoLaoDonghandicapGM = ConvertHelpers.ConvertToBool(activeSheet.Cells[44 + blX_31, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    bool DTcoLaoDongTNXHGM = ConvertHelpers.ConvertToBool(activeSheet.Cells[45 + blX_31, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    activeSheet.Cells[39 + blX_31, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ((DTCoSoDuocHuong || DTKhacChuaViec || DTcoLaoDongNuGM || DTcoLaoDongKhuuTatGM || DTcoLaoDonghandicapGM) || DTcoLaoDongTNXHGM);
                }

                // Shows or hides the appendix rows tied to the row 38 checkbox on every click of
                // that cell, whether it was ticked or unticked, and before the exclusion block
                // below clears other rows.
                if (idxRow == 38 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    ToggleAppendixRows(38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, blX_31);
                }
                // Rang buoc
                if (idxRow == 38 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // Ticking row 38 makes it exclusive by clearing the row 39 summary and all six
                    // options on rows 40 to 45. Unticking it leaves the other rows as they are.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        activeSheet.Cells[39 + blX_31, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                        activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        activeSheet.Cells[43 + blX_31, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + blX_31, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + blX_31, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // Ticking row 40 clears rows 37 and 38 and every other option from 41 to 45.
                // ToggleAppendixRows is called again with the row 38 position because that
                // checkbox has just been set to false, and the appendix rows it governs must
                // follow.
                if (idxRow == 40 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        activeSheet.Cells[37 + blX_31, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        activeSheet.Cells[43 + blX_31, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + blX_31, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + blX_31, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;

                        ToggleAppendixRows(38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, blX_31);
                    }
                }
                // Row 41 follows the same pattern as row 40: it clears rows 37, 38, 40 and 42 to
                // 45, then re-syncs the appendix rows because row 38 changed.
                if (idxRow == 41 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[37 + blX_31, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        activeSheet.Cells[43 + blX_31, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + blX_31, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + blX_31, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleAppendixRows(38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, blX_31);
                    }
                }

                // Row 42 is a parent of rows 43 to 45. Ticking it clears the competing rows 37,
                // 38, 40 and 41 but keeps its sub-options.
                if (idxRow == 42 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[37 + blX_31, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ToggleAppendixRows(38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, blX_31);
                    }
                    else
                    {
                        // Unticking the parent row 42 also clears its sub-options 43 to 45 and
                        // recomputes the row 39 summary from rows 40 and 41 alone. Example: row 41
                        // ticked and row 40 not gives true.
                        activeSheet.Cells[43 + blX_31, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + blX_31, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + blX_31, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        activeSheet.Cells[39 + blX_31, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }
                // Ticking any sub-option on rows 43 to 45 forces the parent row 42 to true and
                // clears rows 37, 38, 40 and 41. When all three sub-options are off, nothing
                // changes and row 42 keeps its current state.
                if ((idxRow == 43 + blX_31 || idxRow == 44 + blX_31 || idxRow == 45 + blX_31) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[43 + blX_31, GeneralFunctions.ArrayCellId("N_45")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(activeSheet.Cells[44 + blX_31, GeneralFunctions.ArrayCellId("N_46")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(activeSheet.Cells[45 + blX_31, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[41 + blX_31, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[37 + blX_31, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        ToggleAppendixRows(38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, blX_31);
                    }
                }

                // Xoa het du lieu khi thay doi ket qua
                if (idxRow >= 38 + blX_31 && idxRow <= 45 + blX_31 && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // Any click in rows 38 to 45 on column N_44 first wipes the appendix data,
                    // then rebuilds the lock and formula layout of the dependent tables for the
                    // resulting checkbox states.
                    ClearAppendixData(38 + blX_31, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, blX_31, ToKhaiInfo);
                    int add;
                    // Picks one of two layouts. If row 40, or row 42 read through the N_42 column,
                    // is ticked, most computed cells are locked and their formulas stripped.
                    // Otherwise the else branch restores editable inputs and the difference
                    // formulas. The variable add is shared as the row cursor of both branches.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // tinh a28 a29 a30
                        var a28 = activeSheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        // Two static cells are looked up by their template path, and their
                        // CellTemplate.RowIndex values are used directly as A1 row numbers.
                        // Example: row indexes 25 and 26 give the AG cell of row 60 + blX_31 the
                        // formula AG25+AG26. The else branch writes the same four formulas, so
                        // these totals are present in either layout.
                        var a29 = activeSheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));


                        // write tu 33-54 , 22-31
                        for (int Ti = 1; Ti < 9; Ti++)
                        {
                            // Visits every data row of tables 1 to 8; tables 0, 9, 10 and 11 are
                            // handled elsewhere. DataLocationTemplateRowStart is one-based, so
                            // subtracting one gives the zero-based start. Example: start 22 with 3
                            // rows visits indices 21, 22 and 23. In this layout H, R and AG to AK
                            // stay editable, J, N, V and AB are locked, and the M, Y and AF
                            // formulas are removed.
                            for (add = activeSheetInfo.Tables[Ti].Location.DataLocationTemplateRowStart - 1; add < activeSheetInfo.Tables[Ti].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[Ti].RowsValues.Count; add++)
                            {
                                //Unlock H
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;

                                //Lock J
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;

                                //Lock M
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                //Unlock R
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                                //Lock V
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                                //Lock Y
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;

                                //Lock AF
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";

                                //Unclock AG,AH,AI,AJ,AK
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;

                            }
                        }

                        // write tu 85 - 93
                        bool ti89 = ConvertHelpers.ConvertToBool(activeSheet.Cells[100 + blX_310, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                        // This section is only rebuilt when the click was on row 40 itself and row
                        // 40 is ticked. Clicks on rows 38, 39 or 41 to 45 skip it and leave these
                        // rows as they were.
                        if (
                        ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + blX_31)
                        {
                            // Rows 106 to 122 below table 9, except 109 and 111, lose their M, N
                            // and R formulas and become read-only.
                            for (int Ti = 106 + blX_310; Ti < 123 + blX_310; Ti++)
                            {
                                if (Ti == 109 + blX_310 || Ti == 111 + blX_310) continue;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            // In the wider range of rows 106 to 131, column V loses its formula
                            // and becomes a free input.
                            for (int Ti = 106 + blX_310; Ti < 132 + blX_310; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // Every data row of table 9 gets a blank D, zeros in M, N, R and V,
                            // and all five cells locked.
                            for (int Ti = activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[9].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // The row 42 variant runs when row 42 is ticked and the click was on row
                        // 42 or one of its sub-options. It differs from the row 40 variant in
                        // three ways: no rows are skipped in the 106 to 122 range, D in table 9 is
                        // unlocked without being blanked, and V in table 9 stays editable with its
                        // value kept.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_44")[0]].Value) && (idxRow == 42 + blX_31 || idxRow == 43 + blX_31 || idxRow == 44 + blX_31 || idxRow == 45 + blX_31))
                        {
                            for (int Ti = 106 + blX_310; Ti < 123 + blX_310; Ti++)
                            {

                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            for (int Ti = 106 + blX_310; Ti < 132 + blX_310; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            for (int Ti = activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[9].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }


                        // write tu 97 - 107
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + blX_31)
                        {
                            // Row 40 layout for the section below table 11. Rows 220 to 233,
                            // except 224, 225, 226 and 233, get zeros in M, R and N, and those
                            // cells are locked.
                            for (int Ti = 220 + blX_312; Ti < 234 + blX_312; Ti++)
                            {
                                if (Ti == 224 + blX_312 || Ti == 225 + blX_312 || Ti == 226 + blX_312 || Ti == 233 + blX_312) continue;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            // Column V of rows 175 to 233 loses its formulas and becomes editable,
                            // including the rows whose V the restore path below binds to column
                            // AN.
                            for (int Ti = 175 + blX_312; Ti < 234 + blX_312; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // Every data row of table 11 gets a blank D, zeros in M, N and R, and
                            // all four cells locked.
                            for (int Ti = activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[11].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }

                        // Runs whenever row 40 is not ticked, regardless of which row was clicked,
                        // so in the row 42 case it restores the section below table 11 to its
                        // editable form.
                        if (!ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int Ti = 220 + blX_312; Ti < 234 + blX_312; Ti++)
                            {
                                if (Ti == 224 + blX_312 || Ti == 225 + blX_312 || Ti == 226 + blX_312 || Ti == 233 + blX_312) continue;
                                // Resets M, N and R to zero but leaves them editable, the reverse
                                // of the row 40 layout above.
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                            for (int Ti = 175 + blX_312; Ti < 234 + blX_312; Ti++)
                            {
                                if (
                                    Ti == 175 + blX_312 || Ti == 176 + blX_312 || Ti == 190 + blX_312 || Ti == 191 + blX_312
                                    || Ti == 206 + blX_312 || Ti == 211 + blX_312 || Ti == 219 + blX_312
                                    || Ti == 225 + blX_312 || Ti == 226 + blX_312 || Ti == 227 + blX_312 || Ti == 233 + blX_312)
                                {
                                    // Binds V to column AN of the same row. Ti is zero-based, so
                                    // the A1 row is Ti + 1. Example: with blX_312 = 0 and Ti =
                                    // 175, cell V176 gets the formula AN176 and is locked.
                                    activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (Ti + 1);
                                    activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            for (int Ti = activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[11].RowsValues.Count; Ti++)
                            {
                                // D, M and N of table 11 are unlocked and keep their current
                                // values, and only R is forced to zero and locked. The else branch
                                // below also resets D, M and N.
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }

                    }
                    else
                    {
                        // Mocj A.1: unlock H, R
                        activeSheet.Cells[59 + blX_31, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        // With neither row 40 nor row 42 ticked, the H and R inputs on row 59 +
                        // blX_31 are reopened.
                        activeSheet.Cells[59 + blX_31, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        //tinh a28 a29 a30
                        var a28 = activeSheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        // Same lookup and the same four sum formulas as in the locked-down branch.
                        var a29 = activeSheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + blX_31, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(a28.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(a29.CellTemplate.RowIndex, ""));

                        // write tu 33-54 , 22-31
                        for (int Ti = 1; Ti < 9; Ti++)
                        {
                            // Editable layout for every data row of tables 1 to 8. H, J, R, V and
                            // the AG to AK inputs are unlocked, and M, Y and AF become computed.
                            // Example: add = 30 names A1 row 31, so M31 = J31-H31, Y31 = V31-R31
                            // and AF31 = ABS(M31)+ABS(Y31). N and AB are unlocked here, so this
                            // branch reverses the locks set by the first branch.
                            for (add = activeSheetInfo.Tables[Ti].Location.DataLocationTemplateRowStart - 1; add < activeSheetInfo.Tables[Ti].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[Ti].RowsValues.Count; add++)
                            {
                                //Unlock H
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;

                                //Unlock J
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;

                                //Lock M
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (add + 1).ToString());
                                // The formula for this row is written just above; N is reopened
                                // because the locked-down branch closes it.
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                                //Unlock R
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                                //Unlock V
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;

                                //Lock Y
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (add + 1).ToString());
                                // AB is reopened for the same reason as N.
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;

                                //Lock AF
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (add + 1).ToString());

                                //Unlock AG,AH,AI,AJ,AK
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                activeSheet.Cells[add, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;

                            }
                        }

                        // write tu 85 - 93
                        for (int Ti = 106 + blX_310; Ti < 114 + blX_310; Ti++)
                        {
                            // Rows 106 to 113 below table 9, except the two computed rows 109 and
                            // 111, get editable M, N and R inputs.
                            if (Ti == 109 + blX_310 || Ti == 111 + blX_310) continue;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                        // Every V cell in rows 106 to 113 becomes a locked formula. The formulas
                        // mix zero-based Ti with one-based A1 rows, so V{Ti} names the row just
                        // above the cell.
                        for (int Ti = 106 + blX_310; Ti < 114 + blX_310; Ti++)
                        {
                            // file ban dau la 109
                            if (Ti == 109 + blX_310)
                            {
                                // Example with blX_310 = 0: Ti = 109 is A1 row 110, and its V
                                // becomes V107-V109, the V three rows above minus the V one row
                                // above.
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (Ti - 2).ToString()).Replace("@@@", (Ti) + "");
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (Ti == 111 + blX_310)
                            {
                                // Example with blX_310 = 0: Ti = 111 is A1 row 112, and its V
                                // becomes V110-V111, the V two rows above minus the V one row
                                // above.
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (Ti - 1).ToString()).Replace("@@@", (Ti) + "");
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Ordinary rows sum their own inputs. Example: Ti = 106 gives V107
                                // the formula M107+N107+R107.
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (Ti + 1).ToString());
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Rows 121 to 125 and 131 take V from column AN of the same row and are
                        // locked; the other rows in the range keep their V as it is.
                        for (int Ti = 121 + blX_310; Ti < 133 + blX_310; Ti++)
                        {
                            if (Ti == 121 + blX_310 || Ti == 122 + blX_310 || Ti == 123 + blX_310 || Ti == 124 + blX_310 || Ti == 125 + blX_310 || Ti == 131 + blX_310)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (Ti + 1);
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 9 rows get editable D, M and N, while R and V are zeroed and
                        // locked.
                        for (int Ti = activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[9].RowsValues.Count; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        // write tu 97 - 107
                        for (int Ti = 220 + blX_312; Ti < 234 + blX_312; Ti++)
                        {
                            // Same as the restore path above: M, N and R of the section below
                            // table 11 are zeroed and left editable, and the skipped rows keep
                            // their state.
                            if (Ti == 224 + blX_312 || Ti == 225 + blX_312 || Ti == 226 + blX_312 || Ti == 233 + blX_312) continue;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                        // Same AN bindings as the restore path: the listed rows take V from column
                        // AN of their own row.
                        for (int Ti = 175 + blX_312; Ti < 234 + blX_312; Ti++)
                        {
                            if (
                                Ti == 175 + blX_312 || Ti == 176 + blX_312 || Ti == 190 + blX_312 || Ti == 191 + blX_312
                                || Ti == 206 + blX_312 || Ti == 211 + blX_312 || Ti == 219 + blX_312
                                || Ti == 225 + blX_312 || Ti == 226 + blX_312 || Ti == 227 + blX_312 || Ti == 233 + blX_312)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (Ti + 1);
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Unlike the restore path, which only unlocks, this resets table 11: D is
                        // blanked, M and N are zeroed, and all three are unlocked, while R is
                        // zeroed and locked.
                        for (int Ti = activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[11].RowsValues.Count; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }

                // The X_102 and U_102 checkboxes on row 100 + blX_310 exclude each other. Ticking
                // either one unticks the other, while unticking changes nothing, so both may be
                // off. A missing or unreadable value counts as false.
                if (idxRow == 100 + blX_310 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false)) activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false)) activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }

                // Same mutual exclusion for X_141 and U_141 on row 139 + blX_311. Because it runs
                // before the lock block for that row below, a tick on U_141 has already cleared
                // X_141 by the time that block reads it.
                if (idxRow == 139 + blX_311 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[139 + blX_311, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false)) activeSheet.Cells[139 + blX_311, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[139 + blX_311, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false)) activeSheet.Cells[139 + blX_311, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                    }
                }

                // Same mutual exclusion for X_171 and U_171 on row 169 + blX_312. As with row 139,
                // it runs ahead of the lock block for the same row.
                if (idxRow == 169 + blX_312 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[169 + blX_312, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false)) activeSheet.Cells[169 + blX_312, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[169 + blX_312, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false)) activeSheet.Cells[169 + blX_312, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                    }
                }

                // Performs the X_102/U_102 exclusion again and then sets column N of the section
                // below table 9 from the resulting states.
                if (idxRow == 100 + blX_310 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false)) activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false)) activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                    // When X_102 is ticked, N is zeroed and locked in rows 106 to 113 (except 109
                    // and 111), in rows 126 to 131 and in every table 9 row.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[100 + blX_310, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int Ti = 106 + blX_310; Ti < 114 + blX_310; Ti++)
                        {
                            if (Ti == 109 + blX_310 || Ti == 111 + blX_310) continue;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int Ti = 126 + blX_310; Ti < 132 + blX_310; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int Ti = activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[9].RowsValues.Count; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When X_102 is off but row 40, or row 42 read through the N_42 column, is
                        // ticked, N is zeroed and locked in rows 106 to 113 and in table 9. Rows
                        // 126 to 131 are not touched in this case.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
                            || ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int Ti = 106 + blX_310; Ti < 114 + blX_310; Ti++)
                            {
                                if (Ti == 109 + blX_310 || Ti == 111 + blX_310) continue;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int Ti = activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[9].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With none of those boxes ticked, the same N cells are unlocked and
                            // keep their values; nothing is reset to zero.
                            for (int Ti = 106 + blX_310; Ti < 114 + blX_310; Ti++)
                            {
                                if (Ti == 109 + blX_310 || Ti == 111 + blX_310) continue;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int Ti = 126 + blX_310; Ti < 132 + blX_310; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int Ti = activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[9].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                if (idxRow == 139 + blX_311 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    // After the exclusion above, a tick on U_141 leaves X_141 false, so clicking
                    // U_141 reopens these cells. A ticked X_141 zeroes and locks N in rows 145 to
                    // 159, except 147, 150 and 156, and in every table 10 row.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[139 + blX_311, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        for (int Ti = 145 + blX_311; Ti < 160 + blX_311; Ti++)
                        {
                            if (Ti == 147 + blX_311 || Ti == 150 + blX_311 || Ti == 156 + blX_311) continue;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int Ti = activeSheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[10].RowsValues.Count; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Unticked X_141 only unlocks the same N cells and keeps their values.
                        for (int Ti = 145 + blX_311; Ti < 160 + blX_311; Ti++)
                        {
                            if (Ti == 147 + blX_311 || Ti == 150 + blX_311 || Ti == 156 + blX_311) continue;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int Ti = activeSheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[10].RowsValues.Count; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                if (idxRow == 169 + blX_312 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    // Ticked X_171 zeroes and locks N in rows 220 to 224 and 228 to 232 and in
                    // every table 11 row.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[169 + blX_312, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        for (int Ti = 220 + blX_312; Ti < 225 + blX_312; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int Ti = 228 + blX_312; Ti < 233 + blX_312; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int Ti = activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[11].RowsValues.Count; Ti++)
                        {
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_171 off and row 40 ticked, N is zeroed and locked in rows 220 to
                        // 223 (224 is not included here) and 228 to 232. Table 11's N cells are
                        // only locked and keep their values.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + blX_31, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int Ti = 220 + blX_312; Ti < 224 + blX_312; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int Ti = 228 + blX_312; Ti < 233 + blX_312; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int Ti = activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[11].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With neither box ticked, the same N cells and those of table 11 are
                            // zeroed and made editable.
                            for (int Ti = 220 + blX_312; Ti < 224 + blX_312; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int Ti = 228 + blX_312; Ti < 233 + blX_312; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int Ti = activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; Ti < activeSheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + activeSheetInfo.Tables[11].RowsValues.Count; Ti++)
                            {
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[Ti, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception under this method's name, obtained by reflection, and does
                // not rethrow. Cell writes made before the failure stay in the sheet.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs after both normal completion and a caught exception, so the layout
                // suspended at the start is resumed.
                winFpSpread.ResumeLayout();
            }
        }
        #endregion
    }
}
