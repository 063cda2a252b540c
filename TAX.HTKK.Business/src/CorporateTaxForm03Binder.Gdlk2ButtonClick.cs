/*
 * Responds to a click at (idxRow, idxCol) on sheet 20 of the spreadsheet by keeping groups of
 * check-box cells consistent and then locking, unlocking, zeroing or rewriting formulas on the
 * rows those boxes govern. Every fixed row number is shifted by running offsets built from the row
 * counts of the sheet's tables in ToKhaiInfo, so rows after a table that has grown move down with
 * it. The blocks run one after another for the same click, and several can match it. Later blocks
 * read cell values that earlier blocks have just written. Layout is suspended for the whole pass,
 * and exceptions are logged instead of reaching the caller.
 */
using FarPoint.Win.Spread;
using System;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// The caller passes the clicked row and column as zero-based sheet indexes. Every block
        /// below tests them against fixed template rows plus an offset. TTinChung and PeriodInfo
        /// are accepted but not read in this method.
        /// </summary>
        public void ButtonClick_20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // The try spans the whole handler, so a fault in any block, such as a table index
            // missing from SheetInfo.Tables, stops the remaining blocks. The catch below then logs
            // it.
            try
            {
                // The same index selects the grid sheet and its metadata in ToKhaiInfo.SheetInfos,
                // so the two lists must stay aligned at this position.
                int indexSheet = 20;
                // Suspending layout batches the many cell writes below into one repaint. The
                // finally block resumes it even when an exception is caught.
                winFpSpread.SuspendLayout();
                SheetView Sheet = winFpSpread.Sheets[indexSheet];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[indexSheet];

                // The HangMax_* values are running row offsets. The first is the full row count of
                // table 0, and each later one adds that table's row count minus one, so a table
                // holding one row leaves the offsets after it unchanged. For example, tables 0 to
                // 2 with 1, 3 and 2 rows give HangMax_IIA = 1, HangMax_IIIA = 1 + 3 - 1 = 3 and
                // HangMax_3 = 3 + 2 - 1 = 4.
                int HangMax_IIA = SheetInfo.Tables[0].RowsValues.Count;
                int HangMax_IIIA = HangMax_IIA + SheetInfo.Tables[1].RowsValues.Count - 1;

                int HangMax_3 = HangMax_IIIA + SheetInfo.Tables[2].RowsValues.Count - 1;
                int HangMax_4 = HangMax_3 + SheetInfo.Tables[3].RowsValues.Count - 1;
                int HangMax_5 = HangMax_4 + SheetInfo.Tables[4].RowsValues.Count - 1;
                int HangMax_6 = HangMax_5 + SheetInfo.Tables[5].RowsValues.Count - 1;
                int HangMax_7 = HangMax_6 + SheetInfo.Tables[6].RowsValues.Count - 1;
                int HangMax_8 = HangMax_7 + SheetInfo.Tables[7].RowsValues.Count - 1;
                // HangMax_9, HangMax_10 and HangMax_11 position the rows that follow tables 8, 9
                // and 10. They are the offsets used by the 100+, 139+ and 169+ rows and the blocks
                // below them.
                int HangMax_9 = HangMax_8 + SheetInfo.Tables[8].RowsValues.Count - 1;
                int HangMax_10 = HangMax_9 + SheetInfo.Tables[9].RowsValues.Count - 1;
                int HangMax_11 = HangMax_10 + SheetInfo.Tables[10].RowsValues.Count - 1;
                int HangMax_12 = HangMax_11 + SheetInfo.Tables[11].RowsValues.Count - 1;

                bool check;
                #region Muc IIA
                // GeneralFunctions.ArrayCellId is called with a cell id, and element [0] of its
                // result is used throughout as the column index, both when comparing with idxCol
                // and when indexing Sheet.Cells. When the click lands on row 38 + HangMax_IIA in
                // that column, the box just above mirrors its new value.
                if (idxRow == 38 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // check is assigned only here. It carries the clicked box's value to the row
                    // above.
                    check = ConvertHelpers.ConvertToBool(Sheet.Cells[38 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value); //Ti_XNT
                    Sheet.Cells[37 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value = check;
                }
                #endregion End Muc IIA

                #region Muc III_IV
                // A click on any of rows 40 to 45 (plus HangMax_IIA) in the N_44 column recomputes
                // the summary box on row 39. That box is ticked when at least one of the six boxes
                // below it is ticked, and cleared when none are.
                if ((idxRow == 42 + HangMax_IIA || idxRow == 41 + HangMax_IIA || idxRow == 40 + HangMax_IIA || idxRow == 43 + HangMax_IIA || idxRow == 44 + HangMax_IIA
                  || idxRow == 45 + HangMax_IIA) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    bool val_no_Nam =
                        ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[41 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_43")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[43 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_45")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[44 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_46")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value);
                    // For example, if only the row 43 box is ticked, val_no_Nam is true and row 39
                    // becomes true. If rows 40 to 45 are all unticked, row 39 becomes false.
                    Sheet.Cells[39 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_41")[0])].Value = val_no_Nam || ConvertHelpers.ConvertToBool(Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value);
                }

                //Check Mục III,IV
                if (idxRow == 38 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // The helper receives the row 38 box position, the sheet and HangMax_IIA. It
                    // runs on every click of that box, whether the box was just ticked or
                    // unticked, and before the exclusivity block that follows.
                    ToggleSectionIIIIVRowsAltColumn(38 + HangMax_IIA, GeneralFunctions.ArrayCellId("N_40")[0], Sheet, HangMax_IIA);                    
                }

                //Check click IIA
                if (idxRow == 38 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // Ticking the row 38 box clears every box on rows 39 to 45, each in its own
                    // column. Unticking it changes none of them.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[38 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value))
                    {
                        Sheet.Cells[39 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_41")[0])].Value = false;
                        Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value = false;
                        Sheet.Cells[41 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_43")[0])].Value = false;
                        Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value = false;
                        Sheet.Cells[43 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_45")[0])].Value = false;
                        Sheet.Cells[44 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_46")[0])].Value = false;
                        Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value = false;
                    }
                }

                //Check click N năm trước
                if (idxRow == 40 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    // Ticking the row 40 box (N_42 column) clears the boxes on rows 37, 38 and 41
                    // to 45, which leaves row 40 as the only choice. The helper is then rerun
                    // against the now unticked row 38 box.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value))
                    {
                        Sheet.Cells[37 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_39")[0])].Value = false;
                        Sheet.Cells[38 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value = false;
                        Sheet.Cells[41 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_43")[0])].Value = false;
                        Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value = false;
                        Sheet.Cells[43 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_45")[0])].Value = false;
                        Sheet.Cells[44 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_46")[0])].Value = false;
                        Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value = false;
                        ToggleSectionIIIIVRowsAltColumn(38 + HangMax_IIA, GeneralFunctions.ArrayCellId("N_40")[0], Sheet, HangMax_IIA);
                    }
                }

                //Check click N_43
                if (idxRow == 41 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    // Ticking the row 41 box clears rows 37, 38, 40 and 42 to 45, so it excludes
                    // the other options in the same way that row 40 does.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[41 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_43")[0])].Value))
                    {
                        Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value = false;
                        Sheet.Cells[37 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_39")[0])].Value = false;
                        Sheet.Cells[38 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value = false;
                        Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value = false;
                        Sheet.Cells[43 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_45")[0])].Value = false;
                        Sheet.Cells[44 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_46")[0])].Value = false;
                        Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value = false;
                        ToggleSectionIIIIVRowsAltColumn(38 + HangMax_IIA, GeneralFunctions.ArrayCellId("N_40")[0], Sheet, HangMax_IIA);
                    }
                }

                //Check click N_44
                if (idxRow == 42 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // Ticking row 42 clears rows 37, 38, 40 and 41 but keeps the sub-options on
                    // rows 43 to 45. Unticking row 42 clears those three sub-options instead, so
                    // none of them can stay ticked without row 42.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value))
                    {
                        Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value = false;
                        Sheet.Cells[41 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_43")[0])].Value = false;
                        Sheet.Cells[37 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_39")[0])].Value = false;
                        Sheet.Cells[38 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value = false;                        
                        ToggleSectionIIIIVRowsAltColumn(38 + HangMax_IIA, GeneralFunctions.ArrayCellId("N_40")[0], Sheet, HangMax_IIA);
                    }
                    else
                    {
                        // Example: with rows 42 and 44 ticked, unticking 42 sets rows 43, 44 and
                        // 45 to false, and row 44 goes back to false.
                        Sheet.Cells[43 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_45")[0])].Value = false;
                        Sheet.Cells[44 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_46")[0])].Value = false;
                        Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value = false;
                    }
                }

                //Check từng option mục III, IV
                if ((idxRow == 43 + HangMax_IIA || idxRow == 44 + HangMax_IIA || idxRow == 45 + HangMax_IIA)
                    && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // Ticking any sub-option on rows 43 to 45 forces its parent row 42 on and
                    // clears rows 37, 38, 40 and 41. With all three sub-options unticked, nothing
                    // here changes.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[43 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_45")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[44 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_46")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[45 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_47")[0])].Value))
                    {
                        Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value = false;
                        Sheet.Cells[41 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_43")[0])].Value = false;
                        Sheet.Cells[37 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_39")[0])].Value = false;
                        Sheet.Cells[38 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_40")[0])].Value = false;
                        Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value = true;
                        ToggleSectionIIIIVRowsAltColumn(38 + HangMax_IIA, GeneralFunctions.ArrayCellId("N_40")[0], Sheet, HangMax_IIA);
                    }
                }
                #endregion Muc III_IV


                //Xoa du lieu Muc III_IV ND132
                if (idxRow >= 38 + HangMax_IIA && idxRow <= 45 + HangMax_IIA && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // The data-clearing helper runs first for any click on rows 38 to 45 in the
                    // N_44 column. The lock and formula settings below are then applied on top of
                    // whatever it leaves.
                    ClearSectionIIIIVDataAltColumn(38 + HangMax_IIA, GeneralFunctions.ArrayCellId("N_40")[0], Sheet, HangMax_IIA, ToKhaiInfo);

                    #region Muc III-Ch12

                    //Check click N_42 or N_44 of Mục III, IV
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value)
                        || ConvertHelpers.ConvertToBool(Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value))
                    {
                        // Both rows are looked up by their Path in the sheet's StaticCells. Their
                        // CellTemplate.RowIndex values go straight into the A1-style formulas
                        // below as row numbers.
                        HTKKCMCCellInfo st12a1_III = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo st12a2_III = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                        // Row 60 + HangMax_IIA receives per-column sums of the two looked-up rows
                        // for AG to AJ. For example, RowIndex values 58 and 59 give the AG formula
                        // "AG58+AG59". Both branches write the same four formulas.
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));

                        #region Mục III
                        // Tables 1 to 8 are walked through their data rows. The first row is
                        // DataLocationTemplateRowStart - 1, so a start of 50 with 3 rows covers
                        // zero-based rows 49, 50 and 51. In this reduced layout J, N, V and AB are
                        // locked, and the M, Y and AF formulas are emptied.
                        for (int i = 1; i < 9; i++)
                        {
                            for (int j = ToKhaiInfo.SheetInfos[indexSheet].Tables[i].Location.DataLocationTemplateRowStart - 1; j < ToKhaiInfo.SheetInfos[indexSheet].Tables[i].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[i].RowsValues.Count; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        //Xu ly Muc 3
                        if (ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value) && idxRow == 40 + HangMax_IIA)
                        {
                            // Rows 106 to 122 (plus HangMax_9) lose their M, N and R formulas and
                            // become read-only. Rows 109 and 111 are skipped, so their cells keep
                            // their current state.
                            for (int j = 106 + HangMax_9; j < 123 + HangMax_9; j++)
                            {
                                if (j == 109 + HangMax_9 || j == 111 + HangMax_9) continue;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            // The V column on rows 106 to 131 is unlocked with its formula
                            // emptied, so the value can be typed directly instead of being
                            // computed.
                            for (int j = 106 + HangMax_9; j < 132 + HangMax_9; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Table 9's data rows are blanked. D becomes an empty string and M, N,
                            // R and V become 0, all locked, so this layout leaves no detail input
                            // there.
                            for (int j = ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1; j < ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[9].RowsValues.Count; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }


                        // This is the row 42 path, taken when that box is ticked and the click was
                        // on row 42 or on one of its sub-options, rows 43 to 45. Unlike the row 40
                        // path, this first loop includes rows 109 and 111.
                        if (ConvertHelpers.ConvertToBool(Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_44")[0])].Value) && (idxRow == 42 + HangMax_IIA || idxRow == 43 + HangMax_IIA || idxRow == 44 + HangMax_IIA || idxRow == 45 + HangMax_IIA))
                        {

                            for (int j = 106 + HangMax_9; j < 123 + HangMax_9; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            for (int j = 106 + HangMax_9; j < 132 + HangMax_9; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // In table 9, D stays editable and keeps its text, M, N and R are
                            // zeroed and locked, and V is unlocked with its value left in place.
                            for (int j = ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1; j < ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[9].RowsValues.Count; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                        }

                        //Xu ly Muc 5
                        if (ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value) && idxRow == 40 + HangMax_IIA)
                        {
                            for (int j = 220 + HangMax_11; j < 234 + HangMax_11; j++)
                            {
                                if (j == 224 + HangMax_11 || j == 225 + HangMax_11 || j == 226 + HangMax_11 || j == (233 + HangMax_11)) continue;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int j = 175 + HangMax_11; j < 234 + HangMax_11; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Table 11's data rows are emptied and locked: D becomes "", and M, N
                            // and R become 0.
                            for (int j = ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1; j < ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[11].RowsValues.Count; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        if (!ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value))
                        {
                            for (int j = 220 + HangMax_11; j < 234 + HangMax_11; j++)
                            {
                                if (j == 224 + HangMax_11 || j == 225 + HangMax_11 || j == 226 + HangMax_11 || j == (233 + HangMax_11)) continue;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                            for (int j = 175 + HangMax_11; j < 234 + HangMax_11; j++)
                            {
                                // The listed rows get V = AN of the same row, locked. The formula
                                // uses j + 1 because A1 references count rows from 1 and
                                // Sheet.Cells counts from 0. For example, with HangMax_11 = 2, j =
                                // 177 gives "AN178". Other rows in the range keep their V as it
                                // is.
                                if (j == 175 + HangMax_11 || j == 176 + HangMax_11 || j == 190 + HangMax_11 || j == 191 + HangMax_11 || j == 206 + HangMax_11 || j == 211 + HangMax_11 || j == 219 + HangMax_11 || j == 225 + HangMax_11 || j == 226 + HangMax_11 || j == (233 + HangMax_11) || j == 227 + HangMax_11)
                                {
                                    Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("AN" + (j + 1).ToString());
                                    Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }

                            // Table 11 keeps D, M and N editable with their values, while R is
                            // forced to 0 and locked.
                            for (int j = ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1; j < ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[11].RowsValues.Count; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // In the full layout, the H and R cells on row 59 + HangMax_IIA are made
                        // editable again.
                        Sheet.Cells[59 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        Sheet.Cells[59 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                        HTKKCMCCellInfo st12a1_III = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo st12a2_III = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        Sheet.Cells[60 + HangMax_IIA, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(st12a1_III.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(st12a2_III.CellTemplate.RowIndex, ""));
                        #region Muc IIIA
                        // This is the full layout for tables 1 to 8. Every input column is
                        // unlocked, and the difference formulas are restored. For zero-based row j
                        // = 49, M becomes "J50-H50", Y becomes "V50-R50" and AF becomes
                        // "ABS(M50)+ABS(Y50)".
                        for (int i = 1; i < 9; i++) 
                        {
                            for (int j = ToKhaiInfo.SheetInfos[indexSheet].Tables[i].Location.DataLocationTemplateRowStart - 1; j < ToKhaiInfo.SheetInfos[indexSheet].Tables[i].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[i].RowsValues.Count; j++)
                            {
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = ($"J{j + 1}-H{j + 1}");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = ($"V{j + 1}-R{j + 1}");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = ($"ABS(M{j + 1})+ABS(Y{j + 1})");
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                Sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        //Unlock IIIA
                        for (int f = 106 + HangMax_9; f < 114 + HangMax_9; f++)
                        {
                            if (f == 109 + HangMax_9 || f == 111 + HangMax_9) continue;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        //Edit Mục IIIA
                        for (int f = 106 + HangMax_9; f < 114 + HangMax_9; f++)
                        {
                            if (f == 109 + HangMax_9)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + (f - 2).ToString() + "-" + "V" + f.ToString();
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                continue;
                            }
                            if (f == 111 + HangMax_9)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + (f - 1).ToString() + "-" + "V" + f.ToString();
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                continue;
                            }
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (f + 1).ToString() + "+" + "N" + (f + 1).ToString() + "+" + "R" + (f + 1).ToString();
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true; // Ti_GTGT_NDG_HH
                        }
                        // Within rows 121 to 132, only rows 121 to 125 and 131 are changed, each
                        // to a locked V = AN of the same row. Rows 126 to 130 and 132 are left as
                        // they are.
                        for (int f = 121 + HangMax_9; f < 133 + HangMax_9; f++)
                        {
                            if (f == 121 + HangMax_9 || f == 122 + HangMax_9 || f == 123 + HangMax_9 || f == 124 + HangMax_9 || f == 125 + HangMax_9 || f == 131 + HangMax_9)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("AN" + (f + 1).ToString());
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true; // Ti_GTGT_NTT_HH 
                                continue;
                            }
                        }

                        // In the full layout, table 9 lets D, M and N be edited, while R and V are
                        // zeroed and locked.
                        for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1; f < ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[9].RowsValues.Count; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        #endregion Mục IIIA

                        #region Mục IIID
                        #region Mục IIID_VAT

                        // Rows 220 to 223 and 227 to 232 (plus HangMax_11) are zeroed in M, N and
                        // R and made editable. The same rows appear in the section 5 loops above.
                        for (int f = 220 + HangMax_11; f < 234 + HangMax_11; f++)
                        {
                            if (f == 224 + HangMax_11 || f == 225 + HangMax_11 || f == 226 + HangMax_11 || f == 233 + HangMax_11) continue;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        for (int f = 175 + HangMax_11; f < 234 + HangMax_11; f++)
                        {
                            if (f == 175 + HangMax_11 || f == 176 + HangMax_11 || f == 190 + HangMax_11 || f == 191 + HangMax_11 || f == 206 + HangMax_11
                                    || f == 211 + HangMax_11 || f == 219 + HangMax_11 || f == 225 + HangMax_11 || f == 226 + HangMax_11
                                    || f == 227 + HangMax_11 || f == 233 + HangMax_11)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("AN" + (f + 1).ToString());
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 11 is reset. D is emptied, M and N are zeroed, and all three stay
                        // editable, while R is fixed at 0 and locked.
                        for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1; f < ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[11].RowsValues.Count; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;


                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                        #endregion Mục IIID_VAT
                        #endregion
                    }
                }
                #endregion
                #region Muc IIIB_IIIC
                // Three pairs of boxes, X_102/U_102 on row 100 + HangMax_9, X_141/U_141 on row 139
                // + HangMax_10 and X_171/U_171 on row 169 + HangMax_11, act as either-or choices.
                // Ticking one clears its partner, and unticking one leaves the partner unchanged.
                // ToBoolOrDefault is given false as its default.
                if (idxRow == 100 + HangMax_9 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("X_102")[0])].Value, false)) //Ti_XNT
                            Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("U_102")[0])].Value = false; //Ti_CNK
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("U_102")[0])].Value, false)) //Ti_XNT
                            Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("X_102")[0])].Value = false; //Ti_CNK
                    }
                }

                // This is the same either-or rule for the X_141/U_141 pair. Its row uses
                // HangMax_10, so the pair moves with the rows added to table 9.
                if (idxRow == 139 + HangMax_10 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[139 + HangMax_10, (GeneralFunctions.ArrayCellId("X_141")[0])].Value, false)) //Ti_XNT_IIIB
                            Sheet.Cells[139 + HangMax_10, (GeneralFunctions.ArrayCellId("U_141")[0])].Value = false; //Ti_CNK_IIIB
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[139 + HangMax_10, (GeneralFunctions.ArrayCellId("U_141")[0])].Value, false)) //Ti_XNT_IIIB
                            Sheet.Cells[139 + HangMax_10, (GeneralFunctions.ArrayCellId("X_141")[0])].Value = false; //Ti_CNK_IIIB
                    }
                }

                // This is the either-or rule for X_171/U_171. Its row is offset by HangMax_11,
                // which also positions the section 5 and IIID rows handled above.
                if (idxRow == 169 + HangMax_11 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[169 + HangMax_11, (GeneralFunctions.ArrayCellId("X_171")[0])].Value, false)) //Ti_XNT_IIIC
                            Sheet.Cells[169 + HangMax_11, (GeneralFunctions.ArrayCellId("U_171")[0])].Value = false; //Ti_CNK_IIIC
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[169 + HangMax_11, (GeneralFunctions.ArrayCellId("U_171")[0])].Value, false)) //Ti_XNT_IIIC
                            Sheet.Cells[169 + HangMax_11, (GeneralFunctions.ArrayCellId("X_171")[0])].Value = false; //Ti_CNK_IIIC
                    }
                }
                #endregion Muc IIIB_IIIC

                #region Muc IIIB
                // For the X_102/U_102 pair, the either-or rule is applied again here, just before
                // the N column settings that depend on X_102.
                if (idxRow == 100 + HangMax_9 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("X_102")[0])].Value, false)) //Ti_XNT
                            Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("U_102")[0])].Value = false; //Ti_CNK
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("U_102")[0])].Value, false)) //Ti_XNT
                            Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("X_102")[0])].Value = false; //Ti_CNK
                    }
                    #region MucIII_1Dong_VAT

                    // With X_102 ticked, N is forced to 0 and locked on rows 106 to 113 (except
                    // 109 and 111), on rows 126 to 131 and on table 9's data rows.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[100 + HangMax_9, (GeneralFunctions.ArrayCellId("X_102")[0])].Value))
                    {
                        for (int f = 106 + HangMax_9; f < 114 + HangMax_9; f++) 
                        {
                            if (f == 109 + HangMax_9 || f == 111 + HangMax_9) continue;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int f = 126 + HangMax_9; f < 132 + HangMax_9; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int g = ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1; g < ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[9].RowsValues.Count; g++)
                        {
                            Sheet.Cells[g, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[g, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value) || ConvertHelpers.ConvertToBool(Sheet.Cells[42 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value))
                        {
                            for (int f = 106 + HangMax_9; f < 114 + HangMax_9; f++) 
                            {
                                if (f == 109 + HangMax_9 || f == 111 + HangMax_9) continue;

                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int g = ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1; g < ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[9].RowsValues.Count; g++)
                            {
                                Sheet.Cells[g, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[g, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With neither flag set, N is unlocked on the same rows, and whatever
                            // values they hold are kept.
                            for (int f = 106 + HangMax_9; f < 114 + HangMax_9; f++)
                            {
                                if (f == 109 + HangMax_9 || f == 111 + HangMax_9) continue;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int f = 126 + HangMax_9; f < 132 + HangMax_9; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int g = ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1; g < ToKhaiInfo.SheetInfos[indexSheet].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[9].RowsValues.Count; g++)
                            {
                                Sheet.Cells[g, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                    #endregion
                }
                #endregion

                #region Muc IIIC
                // X_141 governs N on rows 145 to 159 (plus HangMax_10), except 147, 150 and 156,
                // and on table 10's data rows. Ticked zeroes and locks them, and unticked unlocks
                // them without changing their values.
                if (idxRow == 139 + HangMax_10 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[139 + HangMax_10, (GeneralFunctions.ArrayCellId("X_141")[0])].Value)) //Ti_XNT_IIIB
                    {
                        for (int f = 145 + HangMax_10; f < 160 + HangMax_10; f++)
                        {
                            if (f == 147 + HangMax_10 || f == 150 + HangMax_10 || f == 156 + HangMax_10) continue;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[10].Location.DataLocationTemplateRowStart - 1; f < ToKhaiInfo.SheetInfos[indexSheet].Tables[10].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[10].RowsValues.Count; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        for (int f = 145 + HangMax_10; f < 160 + HangMax_10; f++)
                        {
                            if (f == 147 + HangMax_10 || f == 150 + HangMax_10 || f == 156 + HangMax_10) continue;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[10].Location.DataLocationTemplateRowStart - 1; f < ToKhaiInfo.SheetInfos[indexSheet].Tables[10].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[10].RowsValues.Count; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                // X_171 controls N in the IIID rows 220 to 223 and 228 to 232, and in table 11
                // detail rows. Rows 224 to 227 are not touched.
                if (idxRow == 169 + HangMax_11 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    // This is the X_171 ticked case, where N is zeroed and locked on all the
                    // governed rows.
                    if (ConvertHelpers.ConvertToBool(Sheet.Cells[169 + HangMax_11, (GeneralFunctions.ArrayCellId("X_171")[0])].Value)) //Ti_XNT_IIIC
                    {
                        for (int f = 220 + HangMax_11; f < 224 + HangMax_11; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int f = 228 + HangMax_11; f < 233 + HangMax_11; f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1; f < (ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[11].RowsValues.Count); f++)
                        {
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When X_171 is unticked, a ticked row 40 box still keeps N zeroed and
                        // locked on the fixed rows. Table 11's N is only locked, so it keeps its
                        // current values.
                        if (ConvertHelpers.ConvertToBool(Sheet.Cells[40 + HangMax_IIA, (GeneralFunctions.ArrayCellId("N_42")[0])].Value))
                        {
                            for (int f = 220 + HangMax_11; f < 224 + HangMax_11; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int f = 228 + HangMax_11; f < 233 + HangMax_11; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1; f < ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[11].RowsValues.Count; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // When neither flag is set, N on the fixed rows and in table 11 is
                            // reset to 0 and made editable.
                            for (int f = 220 + HangMax_11; f < 224 + HangMax_11; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int f = 228 + HangMax_11; f < 233 + HangMax_11; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int f = ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1; f < ToKhaiInfo.SheetInfos[indexSheet].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[indexSheet].Tables[11].RowsValues.Count; f++)
                            {
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                Sheet.Cells[f, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                #endregion Muc IIIc
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name, found by reflection, and is
                // not rethrown. Any writes made before the fault stay on the sheet.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // The layout resumes on every path, including after a logged exception, so the
                // grid is never left suspended by this handler.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
