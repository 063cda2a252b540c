/*
 * Handles a click on a cell of sheet 16 of a FarPoint spreadsheet form. It keeps groups of
 * checkboxes mutually exclusive and, depending on which option is ticked, rewrites cell formulas,
 * zeroes values and locks or unlocks input columns across the sheet's tables. Every row it touches
 * is a fixed template row shifted by running offsets built from how many rows the sheet's
 * repeating tables currently hold, so the same code works however many rows the user has added.
 * The checks run in sequence, and each later block reads the checkbox values that earlier blocks
 * have just written. All edits happen between SuspendLayout and ResumeLayout, and any exception is
 * logged and swallowed rather than passed to the caller.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using FarPoint.Win;

using TAX.HTKK.Business;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        #region Su kien phim chuc nang

        /// <summary>
        /// Called with the row and column of the clicked cell, in the same zero-based coordinates
        /// as the sheet's Cells indexer. ToKhaiInfo is expected to hold sheet 16 with at least
        /// twelve tables, because table 11 is read unconditionally below. Nothing is returned: the
        /// effect is the new state of grid sheet 16.
        /// </summary>
        public void ButtonClick_16(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // The try/finally pairs the SuspendLayout below with ResumeLayout, so layout resumes
            // even when a lookup or cell write throws part-way through. Changes written before
            // such a failure stay on the sheet.
            try
            {
                winFpSpread.SuspendLayout();
                // os16 is the visible grid and sheet16 the form model for the same sheet. Cell
                // values, formulas and locks are read and written through os16. sheet16 supplies
                // table sizes, table start positions and static cell paths.
                SheetView os16 = winFpSpread.Sheets[16];
                HTKKCMCSheetInfo sheet16 = ToKhaiInfo.SheetInfos[16];
                // t1 is the full row count of table 0 and shifts the section III template rows. A
                // row written as 38 + t1 lands at index 39 when table 0 holds one row, and at
                // index 41 when it holds three.
                int t1 = sheet16.Tables[0].RowsValues.Count;
                // Each further offset adds the next table's row count minus one. A table holding
                // only its single template row therefore adds nothing, and every extra row pushes
                // everything below it down by one. Example: t1 = 1 and table 1 with 3 rows gives
                // t2 = 1 + 3 - 1 = 3. The blocks below shift rows by t1, t9, t10 or t11, and t2 to
                // t8 only feed the running sum that reaches t9.
                int t2 = t1 + sheet16.Tables[1].RowsValues.Count - 1;
                int t3 = t2 + sheet16.Tables[2].RowsValues.Count - 1;
                int t4 = t3 + sheet16.Tables[3].RowsValues.Count - 1;
                int t5 = t4 + sheet16.Tables[4].RowsValues.Count - 1;
                int t6 = t5 + sheet16.Tables[5].RowsValues.Count - 1;
                int t7 = t6 + sheet16.Tables[6].RowsValues.Count - 1;
                int t8 = t7 + sheet16.Tables[7].RowsValues.Count - 1;
                int t9 = t8 + sheet16.Tables[8].RowsValues.Count - 1;
                int t10 = t9 + sheet16.Tables[9].RowsValues.Count - 1;
                int t11 = t10 + sheet16.Tables[10].RowsValues.Count - 1;
                int t12 = t11 + sheet16.Tables[11].RowsValues.Count - 1;

                #region Mục III
                // A click on the N_40 checkbox row first runs ToggleSectionIIIIVColumnAR, passing
                // t1 so it can find the shifted rows. This happens whether the box became ticked
                // or unticked, and before the exclusivity step below reads the box.
                if (idxRow == 38 + t1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    ToggleSectionIIIIVColumnAR(38 + t1, GeneralFunctions.ArrayCellId("N_40")[0], os16, t1);
                }


                // Rows 38, 40, 41, 42 and 43 to 45, each plus t1, hold one group; row 39 + t1 is
                // not part of it. Ticking N_40 clears the five other boxes. Unticking it changes
                // nothing else here, so the group can end up with no box ticked.
                if (idxRow == 38 + t1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0]) //Mục III dòng I.1
                {
                    if (ConvertHelpers.ConvertToBool(os16.Cells[38 + t1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        os16.Cells[41 + t1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        os16.Cells[43 + t1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        os16.Cells[44 + t1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        os16.Cells[45 + t1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // Ticking N_42 clears every other box of the group. It then calls the AR toggle
                // with the N_40 row and column, the same arguments used for a direct N_40 click.
                if (idxRow == 40 + t1 && idxCol == GeneralFunctions.ArrayCellId("N_42")[0]) //Mục III dòng I.2
                {
                    if (ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        os16.Cells[38 + t1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        os16.Cells[41 + t1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        os16.Cells[43 + t1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        os16.Cells[44 + t1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        os16.Cells[45 + t1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleSectionIIIIVColumnAR(38 + t1, GeneralFunctions.ArrayCellId("N_40")[0], os16, t1);

                    }
                }
                // Ticking N_43 behaves like N_42: all other boxes are cleared and the AR toggle
                // runs with the N_40 arguments.
                if (idxRow == 41 + t1 && idxCol == GeneralFunctions.ArrayCellId("N_43")[0]) //Mục III dòng I.3
                {
                    if (ConvertHelpers.ConvertToBool(os16.Cells[41 + t1, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        os16.Cells[38 + t1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        os16.Cells[43 + t1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        os16.Cells[44 + t1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        os16.Cells[45 + t1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleSectionIIIIVColumnAR(38 + t1, GeneralFunctions.ArrayCellId("N_40")[0], os16, t1);
                    }

                }
                // N_44 heads the three sub-options on rows 43 to 45 plus t1. Ticking it clears
                // only its siblings N_40, N_42 and N_43 and keeps any ticked sub-option. Unticking
                // it clears all three sub-options, so no sub-option stays ticked under an unticked
                // parent.
                if (idxRow == 42 + t1 && idxCol == GeneralFunctions.ArrayCellId("N_44")[0]) //Mục III dòng I.4
                {
                    if (ConvertHelpers.ConvertToBool(os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        os16.Cells[41 + t1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        os16.Cells[38 + t1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ToggleSectionIIIIVColumnAR(38 + t1, GeneralFunctions.ArrayCellId("N_40")[0], os16, t1);
                    }
                    else
                    {
                        os16.Cells[43 + t1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        os16.Cells[44 + t1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        os16.Cells[45 + t1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // A click on a sub-option row is matched against the column index of N_44, not of
                // N_45 to N_47. If any sub-option is now ticked, the parent N_44 is forced on and
                // its siblings are cleared. Example: ticking N_46 on row 44 + t1 sets N_44 true
                // and clears N_40, N_42 and N_43.
                if ((idxRow == 43 + t1 || idxRow == 44 + t1 || idxRow == 45 + t1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0]) // Mục III dòng I.5
                {
                    if (ConvertHelpers.ConvertToBool(os16.Cells[43 + t1, GeneralFunctions.ArrayCellId("N_45")[0]].Value) || ConvertHelpers.ConvertToBool(os16.Cells[44 + t1, GeneralFunctions.ArrayCellId("N_46")[0]].Value) || ConvertHelpers.ConvertToBool(os16.Cells[45 + t1, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        os16.Cells[41 + t1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        os16.Cells[38 + t1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Writing N_44 here does not re-enter the N_44 branch above, which handles
                        // only clicks on row 42 + t1. The ticked sub-option therefore survives.
                        os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        ToggleSectionIIIIVColumnAR(38 + t1, GeneralFunctions.ArrayCellId("N_40")[0], os16, t1);
                    }
                }
                // Any click in rows 38 to 45 plus t1 of this column reconfigures the dependent
                // tables, after the checkbox writes above have settled. The layout chosen depends
                // on whether N_42 on row 40 + t1 is ticked, or the box on row 42 + t1 read through
                // the N_42 column index.
                if ((idxRow >= 38 + t1 && idxRow <= 45 + t1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // This call runs on every such click, before any lock or formula change, so
                    // both layouts below start from what this helper leaves in place. Its
                    // arguments point it at the N_40 row and column and the t1 shift.
                    ClearSectionIIIIVDataColumnAR(38 + t1, GeneralFunctions.ArrayCellId("N_40")[0], os16, t1, ToKhaiInfo);
                    // The true branch is the reduced layout: most difference formulas are removed
                    // and many columns are locked or zeroed. The else branch restores the full
                    // layout, with computed columns and open inputs.
                    if (ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        //III-a
                        HTKKCMCCellInfo III_a_1 = sheet16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));

                        // Both paths must exist in StaticCells. If Find returns null, reading
                        // CellTemplate below throws, and the handler stops in the catch with the
                        // sheet only partly updated.
                        HTKKCMCCellInfo III_a_2 = sheet16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));

                        // Row 60 + t1 gets, in each of columns AF to AI, the sum of that column in
                        // the two static rows found above. Example: if they report RowIndex 71 and
                        // 72, the AF cell becomes AF71+AF72. The else branch writes identical
                        // formulas, so this total holds in both layouts.
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = String.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = String.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = String.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = String.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        // Tables 1 to 8 are walked row by row. In the reduced layout only H, R and
                        // AF to AI stay editable. J, N, V, AB and AJ are locked, and the M, Y and
                        // AE formulas are removed. Each column letter is turned into a Cells index
                        // by ColumnLettersToIndex minus one, as everywhere in this handler.
                        for (int i = 1; i < 9; i++)
                        {
                            // j starts at the table's DataLocationTemplateRowStart minus one and
                            // visits as many rows as the table has values. With a start of 50 and
                            // 3 rows, it visits indexes 49, 50 and 51.
                            for (int j = sheet16.Tables[i].Location.DataLocationTemplateRowStart - 1; j < sheet16.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[i].RowsValues.Count; j++)
                            {
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                            }
                        }

                        bool checkIII_b_1 = ConvertHelpers.ConvertToBool(os16.Cells[100 + t9, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                        // This applies only when N_42 is ticked and the click was on the N_42 row
                        // itself. Clicking another row of the group while N_42 stays ticked does
                        // not rerun it.
                        if (ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + t1)
                        {
                            //autosum phần nguồn

                            for (int i = 106 + t9; i < 123 + t9; i++)
                            {
                                // Rows 106 to 122 plus t9, seventeen in all, form the first source
                                // block. In this layout M, N and R lose their formulas and are
                                // locked, and column V alone carries the arithmetic. Each row gets
                                // either a fixed V formula or a blank, editable V.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // autosum phần ko được trừ
                                if (i == 109 + t9)
                                {
                                    // A1 references are one-based while i is zero-based, so the
                                    // number i itself points to the row just above. Example with
                                    // t9 = 0: the cell at index 109 gets V107-V109, the value
                                    // three rows up minus the value one row up.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                    // Formula cells are locked so that typing cannot replace the
                                    // computed value.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 111 + t9)
                                {
                                    // Example with t9 = 0: index 111 gets V110-V111, which is the
                                    // result of the row-109 formula minus the row directly above.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= 114 + t10 & i < 119 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 119 + t9)
                                {
                                    // With t9 = 0 this yields V112-V113-V114+V115-V117, combining
                                    // five rows above by fixed distances. Inserting or removing a
                                    // row inside this block means shifting all of these distances.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 120 + t9)
                                {
                                    // With t9 = 0 the cell at index 120 gets V112-V113-V114, the
                                    // same leading terms as row 119 without the last two.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 121 + t9)
                                {
                                    // Row 121 + t9 totals the three rows above it. With t9 = 0 it
                                    // reads V120+V119+V118, which are indexes 119, 118 and 117.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 122 + t9)
                                {
                                    // Row 122 + t9 is a percentage. With t9 = 0 it is
                                    // IF(V122<>0,ROUND(V118/V122*100,3),0), where V122 is the
                                    // row-121 total. The IF returns 0 instead of dividing by zero,
                                    // and ROUND keeps three decimals, so 50 over 200 gives 25.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // Every other source row keeps V blank and editable.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // autosum phần Scot 10
                            for (int i = sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[9].RowsValues.Count; i++)
                            {
                                // Table 9 takes no input in this layout: D is emptied, and M, N, R
                                // and V are set to 0, all locked.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // This runs whenever the row-42 box is ticked, whichever row was clicked,
                        // and after the N_42 block. If both boxes were ticked, its settings are
                        // the ones left. The source block is set as in the N_42 case, and the rows
                        // outside the formula rows relock M, N and R once more.
                        if (ConvertHelpers.ConvertToBool(os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            //autosum phần nguồn

                            for (int i = 106 + t9; i < 123 + t9; i++)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // autosum phần ko được trừ
                                if (i == 109 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 111 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= 114 + t9 & i < 119 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 119 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 120 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 121 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 122 + t9)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // autosum phần Scot 10
                            for (int i = sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[9].RowsValues.Count; i++)
                            {
                                // Table 9 keeps D and V editable with their current values, while
                                // M, N and R are zeroed and locked.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                        }
                        // For the N_42 case the second block, rows 166 to 199 plus t11, is closed
                        // too: unskipped rows get M, N and R zeroed and locked, and V made a blank
                        // input.
                        if (ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + t1)
                        {
                            for (int i = 166 + t11; i < 200 + t11; i++)
                            {
                                // The empty statement after this condition skips ten rows: 166,
                                // 176, 186, 191 and 194 to 199, each plus t11. Those rows keep
                                // whatever they hold, and only the else branch acts.
                                if (i == 166 + t11 || i == 176 + t11 || i == 186 + t11 || i == 191 + t11 || i == 194 + t11 || i == 195 + t11 || i == 196 + t11 || i == 197 + t11 || i == 198 + t11 || i == 199 + t11) ;
                                else
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }
                            // autosum phần Scot 12
                            for (int i = sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[11].RowsValues.Count; i++)
                            {
                                // Table 11 is closed for input in this layout: D is emptied, and
                                // M, N and R are set to 0, all locked.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        // When N_42 is not ticked, which inside this branch means the row-42 box
                        // is, the second block opens up. The same ten rows are skipped.
                        if (!ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 166 + t11; i < 200 + t11; i++)
                            {
                                if (i == 166 + t11 || i == 176 + t11 || i == 186 + t11 || i == 191 + t11 || i == 194 + t11 || i == 195 + t11 || i == 196 + t11 || i == 197 + t11 || i == 198 + t11 || i == 199 + t11) ;
                                else if (i == 179 + t11 || i == 182 + t11 || i == 187 + t11 || i == 188 + t11)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula =""; 
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;                           
                                }
                                else
                                {
                                    // Every other unskipped row takes input in M, N and R, each
                                    // reset to 0, and V is fixed to their sum.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                    // Example: for index 167 the formula is M168+N168+R168, the
                                    // same grid row written in one-based references.
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (i + 1) + "+" + "N" + (i + 1) + "+" + "R" + (i + 1);
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            // autosum phần Scot 12
                            for (int i = sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[11].RowsValues.Count; i++)
                            {
                                // Table 11 reopens D, M and N for input, keeping their values,
                                // while R is zeroed and locked.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // Neither N_42 nor the row-42 box is ticked, so the full layout is
                        // restored, starting with H and R on row 60 + t1 made editable. The index
                        // 59 + t1 is that sheet row in one-based terms.
                        os16.Cells[59 + t1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        os16.Cells[59 + t1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        //III-a
                        HTKKCMCCellInfo III_a_1 = sheet16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));

                        // The same two static rows feed the AF to AI totals on row 60 + t1 as in
                        // the reduced layout, so a null result from Find fails here the same way.
                        HTKKCMCCellInfo III_a_2 = sheet16.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));

                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = String.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = String.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = String.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        os16.Cells[60 + t1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = String.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(III_a_1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(III_a_2.CellTemplate.RowIndex, ""));
                        // Tables 1 to 8 regain their computed columns: M becomes J minus H, Y
                        // becomes V minus R, and AE becomes the sum of their absolute values. The
                        // input columns are unlocked. Example: for index 99 the formulas are
                        // J100-H100, V100-R100 and ABS(M100)+ABS(Y100).
                        for (int i = 1; i < 9; i++)
                        {
                            for (int j = sheet16.Tables[i].Location.DataLocationTemplateRowStart - 1; j < sheet16.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[i].RowsValues.Count; j++)
                            {
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = String.Format("J{0}-H{0}", (j + 1).ToString());
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = String.Format("V{0}-R{0}", (j + 1).ToString());
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = String.Format("ABS(M{0})+ABS(Y{0})", (j + 1).ToString());
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                os16.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            }
                        }

                        //autosum phần nguồn
                        for (int i = 106 + t9; i < 123 + t9; i++)
                        {
                            // autosum phần ko được trừ
                            if (i == 109 + t9)
                            {
                                // In the full layout, rows 109 and 111 plus t9 carry the
                                // difference formula in all four columns M, N, R and V, not in V
                                // alone. The row distances are the same as in the reduced layout,
                                // e.g. M107-M109 for index 109 with t9 = 0.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula =  "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + t9)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i >= 114 + t9 & i < 119 + t9)
                            {
                                // Rows 114 to 118 plus t9 have only V cleared and unlocked. Their
                                // M, N and R cells stay as they were.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (i == 119 + t9)
                            {
                                // Row 119 + t9 sets only V, so its M, N and R cells are not
                                // touched in this branch.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + t9)
                            {
                                // Row 120 + t9 subtracts the same three rows in each of M, N, R
                                // and V, e.g. M112-M113-M114 with t9 = 0.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + t9)
                            {
                                // Rows 121 and 122 plus t9 get the same total and percentage V
                                // formulas as in the reduced layout.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + t9)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // autosum phần ko được trừ
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                // All remaining rows become input rows: M, N and R are editable
                                // and V is their locked sum, e.g. M107+N107+R107 for index 106
                                // with t9 = 0.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (i + 1) + "+" + "N" + (i + 1) + "+" + "R" + (i + 1);
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // autosum phần Scot 10
                        for (int i = sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[9].RowsValues.Count; i++)
                        {
                            // Table 9 reopens D, M and N for input and pins R and V to a locked 0.
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                            // The second block is set exactly as in the reduced layout's case
                            // where N_42 is unticked. The same ten rows are skipped, rows 179,
                            // 182, 187 and 188 are closed, and the rest sum M, N and R into V.
                            for (int i = 166 + t11; i < 200 + t11; i++)
                            {
                                if (i == 166 + t11 || i == 176 + t11 || i == 186 + t11 || i == 191 + t11 || i == 194 + t11 || i == 195 + t11 || i == 196 + t11 || i == 197 + t11 || i == 198 + t11 || i == 199 + t11) ;
                                else if (i == 179 + t11 || i == 182 + t11 || i == 187 + t11 || i == 188 + t11)
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (i + 1) + "+" + "N" + (i + 1) + "+" + "R" + (i + 1);
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            // autosum phần Scot 12
                            for (int i = sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[11].RowsValues.Count; i++)
                            {
                                // Unlike that case, table 11 also has D emptied and M and N reset
                                // to 0 before they are unlocked. R is zeroed and locked as before.
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }

                    }
                }
                #endregion
                #region Muc IV 38-39
                // Section IV has three pairs of X and U boxes, on rows 100 + t9, 130 + t10 and 160
                // + t11. Ticking either box of a pair clears its partner, while unticking leaves
                // the partner alone, so a pair can be empty but never doubly ticked.
                if (idxRow == 100 + t9 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;

                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;

                    }

                }

                // Same exclusivity rule for the X_132 and U_132 pair on row 130 + t10.
                if (idxRow == 130 + t10 && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("X_132")[0]].Value, false))
                            os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;

                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("U_132")[0]].Value, false))
                            os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;

                    }

                }

                // Same exclusivity rule for the X_162 and U_162 pair on row 160 + t11.
                if (idxRow == 160 + t11 && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("X_162")[0]].Value, false))
                            os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;

                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("U_162")[0]].Value, false))
                            os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;

                    }

                }


                // The X_102 pair is resolved again here, so its state is settled before column N
                // of the first source block is set from it.
                if (idxRow == 100 + t9 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;

                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;

                    }

                    // A ticked X_102 zeroes and locks column N in the eight rows 106 to 113 plus
                    // t9 and in all of table 9. Rows 109 and 111 are skipped, so their N cell
                    // keeps what the section III step gave it.
                    if (ConvertHelpers.ConvertToBool(os16.Cells[100 + t9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int i = 106 + t9; i < 106 + t9 + 8; i++)
                        {
                            if (i == 109 + t9 || i == 111 + t9) ;
                            else
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[9].RowsValues.Count; i++)
                        {
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Without X_102, N stays zeroed and locked if section III chose N_42 or
                        // the row-42 box, so unticking X_102 cannot reopen a column that layout
                        // closed.
                        if (ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(os16.Cells[42 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + t9; i < 106 + t9 + 8; i++)
                            {
                                if (i == 109 + t9 || i == 111 + t9) ;
                                else
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }
                            for (int i = sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[9].RowsValues.Count; i++)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Otherwise N is unlocked in the same rows and in table 9. Its values
                            // are kept, not reset.
                            for (int i = 106 + t9; i < 106 + t9 + 8; i++)
                            {
                                if (i == 109 + t9 || i == 111 + t9) ;
                                else
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int i = sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[9].RowsValues.Count; i++)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }

                // The X_132 pair controls column N of rows 136 to 150 plus t10 and of table 10.
                // Rows 138, 141 and 147 plus t10 are skipped.
                if (idxRow == 130 + t10 && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("X_132")[0]].Value, false))
                            os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;

                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("U_132")[0]].Value, false))
                            os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;

                    }

                    // Ticked: N is zeroed and locked. Unticked: N is unlocked with its values
                    // kept, and there is no section III check for this pair.
                    if (ConvertHelpers.ConvertToBool(os16.Cells[130 + t10, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                    {
                        for (int i = 136 + t10; i < 151 + t10; i++)
                        {
                            if (i == 138 + t10 || i == 141 + t10 || i == 147 + t10) ;
                            else
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = sheet16.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[10].RowsValues.Count; i++)
                        {
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {

                        for (int i = 136 + t10; i < 151 + t10; i++)
                        {
                            if (i == 138 + t10 || i == 141 + t10 || i == 147 + t10) ;
                            else
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = sheet16.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[10].RowsValues.Count; i++)
                        {
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }


                    }
                }

                // The X_162 pair controls column N of rows 167 to 193 plus t11 and of table 11.
                // Seven rows are skipped: 176, 179, 182, 186, 187, 188 and 191, each plus t11.
                if (idxRow == 160 + t11 && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("X_162")[0]].Value, false))
                            os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;

                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("U_162")[0]].Value, false))
                            os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;

                    }

                    // Ticked: N is zeroed and locked in those rows and in table 11.
                    if (ConvertHelpers.ConvertToBool(os16.Cells[160 + t11, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                    {
                        for (int i = 167 + t11; i < 194 + t11; i++)
                        {
                            if (i == 176 + t11 || i == 179 + t11 || i == 182 + t11 || i == 186 + t11 || i == 187 + t11 || i == 188 + t11 || i == 191 + t11) ;
                            else
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[11].RowsValues.Count; i++)
                        {
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Unticked with N_42 ticked: N is locked but keeps its values. Only N_42
                        // is consulted here, not the row-42 box.
                        if (ConvertHelpers.ConvertToBool(os16.Cells[40 + t1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 167 + t11; i < 194 + t11; i++)
                            {
                                if (i == 176 + t11 || i == 179 + t11 || i == 182 + t11 || i == 186 + t11 || i == 187 + t11 || i == 188 + t11 || i == 191 + t11) ;
                                else
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int i = sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[11].RowsValues.Count; i++)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Unticked without N_42: N is reset to 0 and unlocked, both in the
                            // block and in table 11.
                            for (int i = 167 + t11; i < 194 + t11; i++)
                            {
                                if (i == 176 + t11 || i == 179 + t11 || i == 182 + t11 || i == 186 + t11 || i == 187 + t11 || i == 188 + t11 || i == 191 + t11) ;
                                else
                                {
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                }
                            }

                            for (int i = sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16.Tables[11].RowsValues.Count; i++)
                            {
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                os16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }


                #endregion

            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and not rethrown, so the caller
                // sees a normal return even when only part of the sheet was updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs on every path, matching the SuspendLayout at the start of the try.
                winFpSpread.ResumeLayout();
            }
        }

        #endregion
    }

}
