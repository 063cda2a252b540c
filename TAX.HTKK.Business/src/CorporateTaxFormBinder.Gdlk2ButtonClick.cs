/*
 * Responds to a click on one cell of the spread's sheet at index 20 by turning checkbox choices
 * into updates of other checkboxes and into lock, value and formula changes on dependent cells.
 * ButtonClick_20 first works out row offsets from the row counts of the sheet info's tables,
 * because every fixed row number used afterwards moves down by the rows those tables take up. It
 * then runs a series of independent if-blocks keyed on the clicked row and column. Several blocks
 * can fire on one click, in the order written, so later blocks see the cells that earlier blocks
 * changed. Section III choices call ToggleSectionIIIIVColumnAS and ClearSectionIIIIVDataColumnAS.
 * Layout is suspended for the whole pass and resumed in finally, and any exception is logged
 * rather than rethrown.
 */
namespace TAX.HTKK.Business
{
    /// <summary>
    ///       TNDN03 : SYNEVEL_NCKT_239
    /// </summary>

    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;
    using System;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    /// <summary>
    ///       Tờ khai thuế thu nhập doanh nghiệp
    /// </summary>
    public partial class CorporateTaxFormBinder
    {



        #region "Click event"

        #region Bang 20

        /// <summary>
        /// idxRow and idxCol are the row and column of the clicked cell, compared with fixed rows
        /// shifted by the table offsets. Each block reads the clicked checkbox's value back from
        /// the sheet, so the outcome follows whatever value that cell holds when the method runs.
        /// </summary>
        public void ButtonClick_20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Used as an index, not as a row count: it picks both the spread sheet and the
            // SheetInfos entry, so these two must stay aligned at position 20.
            int maxRows = 20;
            try
            {
                // Layout is suspended before any cell is touched and resumed in finally, so all
                // the cell edits below are laid out together, also when an exception cuts the pass
                // short.
                winFpSpread.SuspendLayout();
                // Sheets[20] is the grid being edited and SheetInfos[20] holds its table and
                // static-cell layout; the code assumes they describe the same sheet.
                SheetView activeSheet = winFpSpread.Sheets[maxRows];
                HTKKCMCSheetInfo sheet_20 = ToKhaiInfo.SheetInfos[maxRows];

                int tableLength_0 = sheet_20.Tables[0].RowsValues.Count;
                // Each later offset adds its table's row count minus one, so a one-row table adds
                // nothing and each extra row shifts everything after it. Example: tables 0, 1 and
                // 2 with 3, 4 and 1 rows give tableLength_0 = 3, tableLength_1 = 6 and
                // tableLength_2 = 6. A table with no rows lowers the offset by one. Tables must
                // have entries 0 to 11.
                int tableLength_1 = tableLength_0 + sheet_20.Tables[1].RowsValues.Count - 1;
                int tableLength_2 = tableLength_1 + sheet_20.Tables[2].RowsValues.Count - 1;
                int tableLength_3 = tableLength_2 + sheet_20.Tables[3].RowsValues.Count - 1;
                int tableLength_4 = tableLength_3 + sheet_20.Tables[4].RowsValues.Count - 1;
                int tableLength_5 = tableLength_4 + sheet_20.Tables[5].RowsValues.Count - 1;
                int tableLength_6 = tableLength_5 + sheet_20.Tables[6].RowsValues.Count - 1;
                int tableLength_7 = tableLength_6 + sheet_20.Tables[7].RowsValues.Count - 1;
                // Rows 100 and 106 to 132 are shifted by tableLength_8, rows 139 to 159 by
                // tableLength_9, and rows 169 to 233 by tableLength_10.
                int tableLength_8 = tableLength_7 + sheet_20.Tables[8].RowsValues.Count - 1;
                int tableLength_9 = tableLength_8 + sheet_20.Tables[9].RowsValues.Count - 1;
                int tableLength_10 = tableLength_9 + sheet_20.Tables[10].RowsValues.Count - 1;
                int tableLength_11 = tableLength_10 + sheet_20.Tables[11].RowsValues.Count - 1;

                #region Muc I
                // Clicking the N_40 box on row 38 + tableLength_0 copies its value into row 37 of
                // the same column, so both rows match after this click. Example: with
                // tableLength_0 = 3, a click on row 41 copies that cell to row 40.
                if (idxRow == (38 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    bool check = ConvertHelpers.ConvertToBool(activeSheet.Cells[38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    activeSheet.Cells[37 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = check;
                }

                // A click on any of rows 40 to 45 (plus tableLength_0) in the N_44 column
                // recomputes the summary box on row 39 as the OR of the six boxes below it. The
                // ternary gives the same result as OR-ing all six: true if any of the first five
                // is set, otherwise the sixth's value. This runs before the Section III blocks
                // below change those boxes, so it uses their values as they stand at this point.
                if ((
                    idxRow == (42 + tableLength_0) ||
                    idxRow == (41 + tableLength_0) ||
                    idxRow == (40 + tableLength_0) ||
                    idxRow == (43 + tableLength_0) ||
                    idxRow == (44 + tableLength_0) ||
                    idxRow == (45 + tableLength_0)
                    ) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // Each box is read from its own row and its own column id, N_42 to N_47, and
                    // converted to bool for the OR.
                    bool check300 = ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    bool check400 = ConvertHelpers.ConvertToBool(activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    bool check500 = ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    bool check600 = ConvertHelpers.ConvertToBool(activeSheet.Cells[43 + tableLength_0, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    bool check610 = ConvertHelpers.ConvertToBool(activeSheet.Cells[44 + tableLength_0, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    bool check640 = ConvertHelpers.ConvertToBool(activeSheet.Cells[45 + tableLength_0, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    activeSheet.Cells[39 + tableLength_0, GeneralFunctions.ArrayCellId("N_41")[0]].Value = check300 || check400 || check500 || check600 || check610 ? true : check640;
                }
                #endregion Muc I

                #region Muc III
                // Section III: a click on the row 38 box passes the layout change to
                // ToggleSectionIIIIVColumnAS, with the row 38 position, the N_40 column and
                // tableLength_0. The same helper is called again whenever a choice below clears
                // row 38, so the layout tied to row 38 follows its final state.
                if (idxRow == (38 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    ToggleSectionIIIIVColumnAS((38 + tableLength_0), (GeneralFunctions.ArrayCellId("N_40")[0]), activeSheet, tableLength_0);
                }

                // Rows 38 to 45 behave as mutually exclusive choices, with rows 43 to 45 as
                // sub-choices of row 42. Ticking row 38 clears the summary on row 39 and every box
                // from 40 to 45. Unticking row 38 changes no other box in this block.
                if (idxRow == (38 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        // Uncheck chi tieu duoi
                        activeSheet.Cells[39 + tableLength_0, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                        activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        activeSheet.Cells[43 + tableLength_0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + tableLength_0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + tableLength_0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // Ticking row 40 clears rows 37, 38 and 41 to 45, which leaves row 40 as the only
                // choice, then refreshes the row 38 layout because row 38 has just been cleared.
                if (idxRow == (40 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        activeSheet.Cells[37 + tableLength_0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        activeSheet.Cells[43 + tableLength_0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + tableLength_0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + tableLength_0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;

                        ToggleSectionIIIIVColumnAS((38 + tableLength_0), (GeneralFunctions.ArrayCellId("N_40")[0]), activeSheet, tableLength_0);
                    }
                }

                // Ticking row 41 works the same way: rows 37, 38, 40 and 42 to 45 are cleared and
                // the row 38 layout is refreshed. Unticking row 40 or row 41 makes no change in
                // these blocks.
                if (idxRow == (41 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[37 + tableLength_0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        activeSheet.Cells[43 + tableLength_0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + tableLength_0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + tableLength_0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;

                        ToggleSectionIIIIVColumnAS((38 + tableLength_0), (GeneralFunctions.ArrayCellId("N_40")[0]), activeSheet, tableLength_0);
                    }
                }

                // Ticking row 42 clears the competing choices 37, 38, 40 and 41 but keeps its
                // sub-choices 43 to 45. Unticking it also clears those sub-choices and sets row 39
                // to row 40 OR row 41.
                if (idxRow == (42 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[37 + tableLength_0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ToggleSectionIIIIVColumnAS((38 + tableLength_0), (GeneralFunctions.ArrayCellId("N_40")[0]), activeSheet, tableLength_0);
                    }
                    else
                    {
                        //uncheck cac chi tieu duoi
                        activeSheet.Cells[43 + tableLength_0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        activeSheet.Cells[44 + tableLength_0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        activeSheet.Cells[45 + tableLength_0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        // Example: row 40 false and row 41 true gives row 39 true; both false
                        // gives false.
                        activeSheet.Cells[39 + tableLength_0, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }

                // A click on rows 43 to 45 in the N_44 column: if any sub-choice is now ticked,
                // the parent row 42 is forced on and rows 37, 38, 40 and 41 are cleared, so a
                // sub-choice never stands without row 42. If all three are clear, nothing changes
                // here and row 42 keeps its value.
                if ((idxRow == (43 + tableLength_0) || idxRow == (44 + tableLength_0) || idxRow == (45 + tableLength_0)) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    bool check600 = ConvertHelpers.ConvertToBool(activeSheet.Cells[43 + tableLength_0, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    bool check610 = ConvertHelpers.ConvertToBool(activeSheet.Cells[44 + tableLength_0, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    bool check640 = ConvertHelpers.ConvertToBool(activeSheet.Cells[45 + tableLength_0, GeneralFunctions.ArrayCellId("N_47")[0]].Value);

                    if (check600 || check610 || check640)
                    {
                        activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        activeSheet.Cells[41 + tableLength_0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        activeSheet.Cells[37 + tableLength_0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        activeSheet.Cells[38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        ToggleSectionIIIIVColumnAS((38 + tableLength_0), (GeneralFunctions.ArrayCellId("N_40")[0]), activeSheet, tableLength_0);
                    }
                }

                // Any click on rows 38 to 45 in the N_44 column then rebuilds locks and formulas
                // in the dependent data areas from the final state of the boxes.
                // ClearSectionIIIIVDataColumnAS runs first, with the row 38 position and
                // ToKhaiInfo, before the branches below lock, unlock or refill cells.
                if (idxRow >= (38 + tableLength_0) && idxRow <= (45 + tableLength_0) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    ClearSectionIIIIVDataColumnAS(38 + tableLength_0, GeneralFunctions.ArrayCellId("N_40")[0], activeSheet, tableLength_0, ToKhaiInfo);
                    // The first branch applies when row 40 or row 42 is ticked. Rows 38, 41 or no
                    // tick at all lead to the else branch.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                     ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Both static cells are looked up by path in the sheet info. If no static
                        // cell has that path, Find gives null, and reading CellTemplate then
                        // throws into the catch below; cells edited up to that point keep their
                        // changes.
                        var cellTemp = sheet_20.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var cellTemp_tks = sheet_20.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                        // Row 60 + tableLength_0 in columns AG to AJ becomes the sum of the same
                        // column on the two static cells' rows. Example: RowIndex values 12 and 13
                        // give the AG formula AG12+AG13. The RowIndex values are placed into the
                        // A1-style formula unchanged.
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));

                        // Tables 1 to 8 hold the detail rows. With row 40 or 42 ticked, each
                        // detail row loses its difference formulas in M, Y and AF and gets J, N, V
                        // and AB locked, while H, R and AG to AK stay open for input. The else
                        // branch restores these formulas and unlocks the same columns.
                        for (int j = 1; j < 9; j++)
                        {
                            // The loop covers RowsValues.Count rows starting at
                            // DataLocationTemplateRowStart - 1. Subtracting one from
                            // ColumnLettersToIndex gives the column index passed to Cells.
                            for (int i = sheet_20.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[j].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        bool CommonInforChange = ConvertHelpers.ConvertToBool(activeSheet.Cells[100 + tableLength_8, HTKKFile.ColumnLettersToIndex("U") - 1].Value);

                        // This block and the two after it also test the clicked row, so with the
                        // same ticks a click on another row leaves these areas alone. With row 40
                        // ticked and clicked, rows 106 to 122 (plus tableLength_8), except 109 and
                        // 111, lose their M, N and R formulas and are locked.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + tableLength_0))
                        {
                            for (int i = 106 + tableLength_8; i < 123 + tableLength_8; i++)
                            {
                                // Rows 109 and 111 (plus tableLength_8) are skipped. In the else
                                // branch these two rows hold the V difference formulas.
                                if (i == 109 + tableLength_8 || i == 111 + tableLength_8)
                                {
                                    continue;
                                }
                                else
                                {
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                }

                            }
                            // V on rows 106 to 131 (plus tableLength_8) loses its formula and
                            // opens for input. This also replaces the AN links that the else
                            // branch puts on rows 121 to 125 and 131.
                            for (int i = 106 + tableLength_8; i < 132 + tableLength_8; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // In table 9's data rows, D is blanked and locked and M, N, R and V
                            // are zeroed and locked, so no table 9 entry remains while row 40 is
                            // ticked.
                            for (int i = sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[9].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // With row 42 ticked and the click on row 42 or one of its sub-choices 43
                        // to 45, rows 106 to 122 lose and lock M, N and R, this time with no rows
                        // skipped. V on rows 106 to 131 is opened, and table 9 keeps D and V open
                        // while its M, N and R are zeroed and locked.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_44")[0]].Value) && (idxRow == (42 + tableLength_0) || idxRow == (43 + tableLength_0) || idxRow == (44 + tableLength_0) || idxRow == (45 + tableLength_0)))
                        {
                            for (int i = 106 + tableLength_8; i < 123 + tableLength_8; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            }
                            for (int i = 106 + tableLength_8; i < 132 + tableLength_8; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Unlike the row 40 case, table 9's D keeps its text and V keeps its
                            // value.
                            for (int i = sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[9].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // Row 40 case again, now for the area shifted by tableLength_10: rows 220
                        // to 233, except 224, 225, 226 and 233, get M, R and N zeroed and locked.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + tableLength_0))
                        {
                            for (int i = 220 + tableLength_10; i < (234 + tableLength_10); i++)
                            {
                                if (i == 224 + tableLength_10 || i == 225 + tableLength_10 || i == 226 + tableLength_10 || i == 233 + tableLength_10)
                                {
                                    continue;
                                }
                                else
                                {
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }

                            // 176 + 58 makes the bound 234, so V on rows 175 to 233 (plus
                            // tableLength_10) loses its formula and opens, including the rows
                            // where the other paths set AN links.
                            for (int i = 175 + tableLength_10; i < 176 + 58 + tableLength_10; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // Table 11's data rows are emptied the way table 9's were: D blanked
                            // and locked, M, N and R zeroed and locked.
                            for (int i = sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[11].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }

                        // This block does not test the clicked row. Inside this branch it runs
                        // whenever row 42 is ticked and row 40 is not. It zeroes and reopens M, N
                        // and R on rows 220 to 233 with the same skipped rows, and relinks V to
                        // column AN on the listed rows.
                        if (!ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 220 + tableLength_10; i < (234 + tableLength_10); i++)
                            {
                                if (i == 224 + tableLength_10 || i == 225 + tableLength_10 || i == 226 + tableLength_10 || i == 233 + tableLength_10)
                                {
                                    continue;
                                }
                                else
                                {
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                }

                            }

                            // Only the eleven listed rows between 175 and 233 (plus
                            // tableLength_10) get an AN link; the rest of that range keeps its V
                            // unchanged.
                            for (int i = 175 + tableLength_10; i < 234 + tableLength_10; i++)
                            {
                                if (i == 175 + tableLength_10 ||
                                    i == 176 + tableLength_10 ||
                                    i == 190 + tableLength_10 ||
                                    i == 191 + tableLength_10 ||
                                    i == 206 + tableLength_10 ||
                                    i == 211 + tableLength_10 ||
                                    i == 219 + tableLength_10 ||
                                    i == 225 + tableLength_10 ||
                                    i == 226 + tableLength_10 ||
                                    i == 227 + tableLength_10 ||
                                    i == 233 + tableLength_10
                                    )
                                {
                                    // Each listed row's V refers to AN on the same row. i + 1 is
                                    // used because A1 references count from one while Cells
                                    // indices count from zero. Example: tableLength_10 = 2 and i =
                                    // 177 give the formula AN178.
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("AN" + (i + 1)).ToString();
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            // Table 11 gets D, M and N unlocked with their values left as they
                            // are, while R is zeroed and stays locked.
                            for (int i = sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[11].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // Else branch, where neither row 40 nor row 42 is ticked. Row 59 +
                        // tableLength_0 gets H and R unlocked, then the row 60 sum formulas are
                        // rebuilt exactly as in the first branch, using the same path lookups.
                        activeSheet.Cells[59 + tableLength_0, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        activeSheet.Cells[59 + tableLength_0, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                        var cellTemp = sheet_20.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var cellTemp_tks = sheet_20.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));
                        activeSheet.Cells[60 + tableLength_0, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(cellTemp.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellTemp_tks.CellTemplate.RowIndex, ""));

                        // Tables 1 to 8 get their computed columns back. Example for i = 49: M
                        // becomes J50-H50, Y becomes V50-R50 and AF becomes ABS(M50)+ABS(Y50), so
                        // AF adds the absolute J-H and V-R differences. J, N, V and AB are
                        // unlocked along with H, R and AG to AK.
                        for (int j = 1; j < 9; j++)
                        {
                            for (int i = sheet_20.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[j].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (i + 1).ToString());
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (i + 1).ToString());
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (i + 1).ToString());
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        // Rows 106 to 113 (plus tableLength_8), except 109 and 111, get M, N and R
                        // unlocked; their values are not changed.
                        for (int i = 106 + tableLength_8; i < 114 + tableLength_8; i++)
                        {
                            if (i == 109 + tableLength_8 || i == 111 + tableLength_8)
                            {
                                continue;
                            }
                            else
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }

                        }
                        // V on rows 106 to 113 is recomputed and locked. Rows 109 and 111 take
                        // differences of V cells above them; every other row adds M, N and R of
                        // its own row.
                        for (int i = 106 + tableLength_8; i < 114 + tableLength_8; i++)
                        {
                            if (i == 109 + tableLength_8)
                            {
                                // Example with tableLength_8 = 0: i = 109 gives V107-V109, which
                                // are rows 106 and 108 in Cells indexing.
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + (i - 2).ToString() + "-V" + (i).ToString();
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + tableLength_8)
                            {
                                // Example with tableLength_8 = 0: i = 111 gives V110-V111, which
                                // are rows 109 and 110 in Cells indexing.
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + (i - 1).ToString() + "-V" + (i).ToString();
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Example with tableLength_8 = 0: i = 106 gives M107+N107+R107,
                                // its own row written from one.
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (i + 1).ToString() + "+N" + (i + 1).ToString() + "+R" + (i + 1).ToString();
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // 121 + 12 makes the bound 133. Of rows 121 to 132 (plus tableLength_8),
                        // only 121 to 125 and 131 are linked to AN on their own row and locked;
                        // the others keep whatever V they had.
                        for (int i = 121 + tableLength_8; i < (121 + 12 + tableLength_8); i++)
                        {
                            if (i == 121 + tableLength_8 || i == 122 + tableLength_8 || i == 123 + tableLength_8 || i == 124 + tableLength_8 || i == 125 + tableLength_8 || i == 131 + tableLength_8)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("AN" + (i + 1));
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 9 gets D, M and N opened without clearing them, while R and V are
                        // zeroed and locked.
                        for (int i = sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[9].RowsValues.Count; i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                        // The tableLength_10 area is reset as in the first branch when row 40 is
                        // unticked: M, N and R are zeroed and opened on rows 220 to 233 minus the
                        // four skipped rows, then V is linked to AN on the listed rows.
                        for (int i = 220 + tableLength_10; i < (234 + tableLength_10); i++)
                        {
                            if (i == 224 + tableLength_10 || i == 225 + tableLength_10 || i == 226 + tableLength_10 || i == 233 + tableLength_10)
                            {
                                continue;
                            }
                            else
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }

                        }

                        for (int i = 175 + tableLength_10; i < 234 + tableLength_10; i++)
                        {
                            if (i == 175 + tableLength_10 ||
                                i == 176 + tableLength_10 ||
                                i == 190 + tableLength_10 ||
                                i == 191 + tableLength_10 ||
                                i == 206 + tableLength_10 ||
                                i == 211 + tableLength_10 ||
                                i == 219 + tableLength_10 ||
                                i == 225 + tableLength_10 ||
                                i == 226 + tableLength_10 ||
                                i == 227 + tableLength_10 ||
                                i == 233 + tableLength_10
                                )
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("AN" + (i + 1)).ToString();
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Unlike the first branch, table 11 here also has D blanked and M and N
                        // zeroed as well as opened; R is zeroed and locked.
                        for (int i = sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[11].RowsValues.Count; i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                        }
                    }
                }
                #endregion Muc III

                #region đưa du doan chi tieu CK c16 chi tieu 32, 34 mục IX
                // Section IX: the X_102 and U_102 boxes on row 100 + tableLength_8 exclude each
                // other. Ticking one clears the other; unticking one leaves the other as it is.
                if (idxRow == (100 + tableLength_8) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }
                #endregion

                #region đưa du doan chi tieu CK c16 chi tieu 32, 34 mục V
                // Same exclusion for the X_141 and U_141 boxes on row 139 + tableLength_9.
                if (idxRow == (139 + tableLength_9) && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[139 + tableLength_9, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false))
                            activeSheet.Cells[139 + tableLength_9, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[139 + tableLength_9, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false))
                            activeSheet.Cells[139 + tableLength_9, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                    }
                }
                #endregion

                #region đưa du doan chi tieu CK c16 chi tieu 32, 34 mục XI
                // Same exclusion for the X_171 and U_171 boxes on row 169 + tableLength_10.
                if (idxRow == (169 + tableLength_10) && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[169 + tableLength_10, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false))
                            activeSheet.Cells[169 + tableLength_10, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[169 + tableLength_10, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false))
                            activeSheet.Cells[169 + tableLength_10, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                    }
                }
                #endregion
                #region khiên chi tieu
                // On the same row 100 click the exclusion is applied again. Column N of the
                // related rows is then locked or opened according to the X_102 box and the Section
                // III choices.
                if (idxRow == (100 + tableLength_8) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                    // With X_102 ticked, N is zeroed and locked on rows 106 to 113 except 109 and
                    // 111, on rows 126 to 131, and on every table 9 data row.
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[100 + tableLength_8, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int i = 106 + tableLength_8; i < (114 + tableLength_8); i++)
                        {
                            if (i == 109 + tableLength_8 || i == 111 + tableLength_8)
                            {
                                continue;
                            }
                            else
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            }

                        }
                        for (int i = 126 + tableLength_8; i < (132 + tableLength_8); i++)
                        {

                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }
                        for (int i = sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[9].RowsValues.Count; i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }
                    }
                    else
                    {
                        // With X_102 clear, a ticked row 40 or 42 still keeps N zeroed and locked
                        // on rows 106 to 113 and in table 9, matching the Section III locks. Rows
                        // 126 to 131 are not touched on this path.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(activeSheet.Cells[42 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + tableLength_8; i < (114 + tableLength_8); i++)
                            {
                                if (i == 109 + tableLength_8 || i == 111 + tableLength_8)
                                {
                                    continue;
                                }
                                else
                                {
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }

                            for (int i = sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[9].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            }
                        }
                        else
                        {
                            // N is reopened on these rows and on 126 to 131 only when X_102 is
                            // clear and neither choice is ticked; values are kept, not zeroed.
                            for (int i = 106 + tableLength_8; i < (114 + tableLength_8); i++)
                            {
                                if (i == 109 + tableLength_8 || i == 111 + tableLength_8)
                                {
                                    continue;
                                }
                                else
                                    activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int i = 126 + tableLength_8; i < (132 + tableLength_8); i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int i = sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[9].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                        }

                    }
                }
                #endregion

                #region khiên chi tieu mục V
                // Section V: the X_141 box on row 139 + tableLength_9 controls N on rows 145 to
                // 159 (plus tableLength_9) and in table 10. No Section III condition applies here,
                // so unticking X_141 always reopens those cells.
                if (idxRow == (139 + tableLength_9) && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[139 + tableLength_9, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        for (int i = (145 + tableLength_9); i < (145 + 15 + tableLength_9); i++)
                        {
                            // 145 + 2 is row 147. Rows 147, 150 and 156 are skipped in both
                            // branches, so their N cell keeps its value and lock state.
                            if (i == 145 + 2 + tableLength_9 || i == 150 + tableLength_9 || i == 156 + tableLength_9)
                            {
                                continue;
                            }
                            else
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                        }
                        for (int i = sheet_20.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[10].RowsValues.Count; i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }
                    }
                    else
                    {
                        // Reopening keeps the existing values; only the ticked path zeroes them.
                        for (int i = (145 + tableLength_9); i < (145 + 15 + tableLength_9); i++)
                        {
                            if (i == 145 + 2 + tableLength_9 || i == 150 + tableLength_9 || i == 156 + tableLength_9)
                            {
                                continue;
                            }
                            else
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }
                        for (int i = sheet_20.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[10].RowsValues.Count; i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                #endregion

                #region khoa chi tieu
                // Section XI: the X_171 box on row 169 + tableLength_10 controls N on rows 220 to
                // 223, rows 228 to 232 and the table 11 data rows.
                if (idxRow == (169 + tableLength_10) && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (ConvertHelpers.ConvertToBool(activeSheet.Cells[169 + tableLength_10, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        // With X ticked, N is zeroed and locked on rows 220 to 223 and 228 to 232
                        // (plus tableLength_10), and across table 11.
                        for (int i = (220 + tableLength_10); i < (220 + 4 + tableLength_10); i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = (228 + tableLength_10); i < (228 + 5 + tableLength_10); i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[11].RowsValues.Count; i++)
                        {
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_171 clear but row 40 ticked, the same rows stay zeroed and
                        // locked, except that table 11's N is only locked and keeps its value.
                        // Unlike the Section IX block, row 42 has no effect here.
                        if (ConvertHelpers.ConvertToBool(activeSheet.Cells[40 + tableLength_0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = (220 + tableLength_10); i < (220 + 4 + tableLength_10); i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int i = (228 + tableLength_10); i < (228 + 5 + tableLength_10); i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int i = sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[11].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With neither X_171 nor row 40 ticked, N on all three ranges is
                            // zeroed and reopened, so any value held there is cleared.
                            for (int i = (220 + tableLength_10); i < (220 + 4 + tableLength_10); i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int i = (228 + tableLength_10); i < (228 + 5 + tableLength_10); i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int i = sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet_20.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet_20.Tables[11].RowsValues.Count; i++)
                            {
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                activeSheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure is logged under this method's name and not rethrown. The caller gets
                // no signal, and cells changed before the failure keep their new values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs whether or not an exception occurred, matching the SuspendLayout call at
                // the start of the try block.
                winFpSpread.ResumeLayout();
            }
        }

        #endregion
        #endregion
    }
}
