/*
 * Handles a click on sheet 16 of the spread: it keeps groups of tick boxes consistent and switches
 * the lock state, values and formulas of the rows that depend on them. Earlier tables can grow, so
 * every fixed row is addressed as a base number plus a running offset. The offsets are built from
 * the row counts in ToKhaiInfo.SheetInfos[16]. The clicked row and column are compared with these
 * shifted positions in a fixed series of blocks, and one click can trigger several blocks in
 * order, with each block reading the sheet as left by the earlier ones. The whole pass runs inside
 * SuspendLayout/ResumeLayout, and any exception is logged rather than thrown.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Reacts to one click at zero-based row idxRow and column idxCol of sheet 16. It calls the
        /// class's HideSectionIIIIV and ClearDataSectionIIIIV with a row anchor, a column and the
        /// offset c17_1. It also uses ToKhaiInfo to find table row ranges and two static template
        /// cells. The method returns nothing: all of its effects are writes to cell Value, Formula
        /// and Locked on the sheet.
        /// </summary>
        public void ButtonClick_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Any exception thrown below is caught and logged by the catch block. Cell writes
            // already made before the failure stay in place, so a failed click can leave one
            // section partly re-laid out.
            try
            {
                // Layout is suspended so that the hundreds of cell writes below do not each
                // repaint the control. The matching ResumeLayout sits in the finally block, so it
                // runs even when an exception ends the pass early.
                winFpSpread.SuspendLayout();
                // Sheet index 16 on the control and SheetInfos[16] in ToKhaiInfo must describe the
                // same sheet. Every row range and template lookup below relies on that pairing.
                SheetView ngaySheet = winFpSpread.Sheets[16];
                // c17_1 is the number of rows held by table 0, and it shifts every fixed row that
                // comes after that table. For example, if table 0 holds 3 rows, the option cell
                // tested at 38 + c17_1 sits at zero-based row 41.
                int c17_1 = ToKhaiInfo.SheetInfos[16].Tables[0].RowsValues.Count;
                // Each later offset adds the next table's row count minus one, so a table with a
                // single row leaves the offset unchanged. For example, with c17_1 = 3 and table 1
                // holding 4 rows, c18_1 = 3 + 4 - 1 = 6. A table with zero rows lowers the running
                // offset by one.
                int c18_1 = c17_1 + ToKhaiInfo.SheetInfos[16].Tables[1].RowsValues.Count - 1;
                int c18a_1 = c18_1 + ToKhaiInfo.SheetInfos[16].Tables[2].RowsValues.Count - 1;
                int c18b_1 = c18a_1 + ToKhaiInfo.SheetInfos[16].Tables[3].RowsValues.Count - 1;
                int c19_1 = c18b_1 + ToKhaiInfo.SheetInfos[16].Tables[4].RowsValues.Count - 1;
                int c20_1 = c19_1 + ToKhaiInfo.SheetInfos[16].Tables[5].RowsValues.Count - 1;
                int c21_1 = c20_1 + ToKhaiInfo.SheetInfos[16].Tables[6].RowsValues.Count - 1;
                int c21a_1 = c21_1 + ToKhaiInfo.SheetInfos[16].Tables[7].RowsValues.Count - 1;
                // c24_1 carries the growth of tables 0 to 8 and is the offset for the section III
                // rows used below (100, 106 to 122). c24a_1 adds table 9 and is used for the block
                // at rows 130 to 150.
                int c24_1 = c21a_1 + ToKhaiInfo.SheetInfos[16].Tables[8].RowsValues.Count - 1;
                int c24a_1 = c24_1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count - 1;
                // c26_1 adds table 10 and is the offset for the rows from 160 upward. The last
                // offset, c18a1_1, adds table 11 in the same way.
                int c26_1 = c24a_1 + ToKhaiInfo.SheetInfos[16].Tables[10].RowsValues.Count - 1;
                int c18a1_1 = c26_1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count - 1;

                // So26- IVA
                if (idxRow == 38 + c17_1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // A click on the N_40 cell of row 38 + c17_1 first asks HideSectionIIIIV to
                    // update the section for that row. This happens before the block below clears
                    // the sibling boxes, so at this point the other options still hold their old
                    // values.
                    HideSectionIIIIV(38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0], ngaySheet, c17_1);
                }

                // Rows 38 and 40 to 45 (plus c17_1) hold one option each in the N_40 to N_47
                // columns. When N_40 is the one just ticked, all six others are cleared, so only
                // one choice stays ticked.
                if (idxRow == 38 + c17_1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // The cell already holds its new value when this handler runs, so a true value
                    // here means the box was just ticked. Unticking it clears nothing.
                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        ngaySheet.Cells[41 + c17_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        ngaySheet.Cells[43 + c17_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        ngaySheet.Cells[44 + c17_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        ngaySheet.Cells[45 + c17_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // Ticking N_42 on row 40 + c17_1 clears N_40 and every other option.
                // HideSectionIIIIV is called after the clearing, so it sees only N_42 ticked.
                if (idxRow == 40 + c17_1 && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        ngaySheet.Cells[38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ngaySheet.Cells[41 + c17_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        ngaySheet.Cells[43 + c17_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        ngaySheet.Cells[44 + c17_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        ngaySheet.Cells[45 + c17_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        HideSectionIIIIV(38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0], ngaySheet, c17_1);

                    }
                }

                // Same pattern for N_43 on row 41 + c17_1: the other options are cleared first,
                // then HideSectionIIIIV is called with the row-38 anchor.
                if (idxRow == 41 + c17_1 && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[41 + c17_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        ngaySheet.Cells[38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        ngaySheet.Cells[43 + c17_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        ngaySheet.Cells[44 + c17_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        ngaySheet.Cells[45 + c17_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        HideSectionIIIIV(38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0], ngaySheet, c17_1);
                    }
                }

                // N_44 on row 42 + c17_1 has sub-options on rows 43 to 45. Ticking N_44 clears
                // only its peers N_40, N_42 and N_43, so sub-options that are already ticked
                // survive.
                if (idxRow == 42 + c17_1 && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        ngaySheet.Cells[41 + c17_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        ngaySheet.Cells[38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        HideSectionIIIIV(38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0], ngaySheet, c17_1);
                    }
                    else
                    {
                        // When N_44 is unticked, the sub-options N_45 to N_47 are cleared as well,
                        // so no sub-option remains ticked without its parent.
                        ngaySheet.Cells[43 + c17_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        ngaySheet.Cells[44 + c17_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        ngaySheet.Cells[45 + c17_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // This test fires for clicks on rows 43 to 45 only when the column equals N_44's
                // column index. If any of N_45, N_46 or N_47 is then ticked, the parent N_44 is
                // forced on and its peers are cleared. For example, ticking N_46 alone leaves N_44
                // and N_46 true and N_40, N_42 and N_43 false.
                if ((idxRow == 43 + c17_1 || idxRow == 44 + c17_1 || idxRow == 45 + c17_1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {

                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[43 + c17_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(ngaySheet.Cells[44 + c17_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(ngaySheet.Cells[45 + c17_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        ngaySheet.Cells[41 + c17_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        ngaySheet.Cells[38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Setting the parent to true here is what keeps a sub-option from standing
                        // ticked under an unticked N_44.
                        ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;

                        HideSectionIIIIV(38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0], ngaySheet, c17_1);
                    }
                }

                // This test fires for any click in rows 38 to 45 (plus c17_1) whose column equals
                // N_44's index. ClearDataSectionIIIIV runs first, and the section layout is then
                // rebuilt. The rebuild depends on which options are ticked after all the blocks
                // above have run.
                if ((idxRow >= 38 + c17_1 && idxRow <= 45 + c17_1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    ClearDataSectionIIIIV(38 + c17_1, GeneralFunctions.ArrayCellId("N_40")[0], ngaySheet, c17_1, ToKhaiInfo);

                    // The section is rebuilt in one of two modes. If the cell at row 40 or row 42
                    // in the N_42 column is true, the restricted layout below is applied.
                    // Otherwise the else branch restores every formula and unlocks the input
                    // columns.
                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // The two template cells are looked up by their Path in StaticCells.
                        // List.Find returns null when no cell matches, and the .CellTemplate
                        // access in the next lines would then throw. That exception ends up in the
                        // catch block below.
                        HTKKCMCCellInfo cell1 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo cell2 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        // Builds an A1-style formula for row 60 + c17_1 that adds the AF cells of
                        // the two template rows. Each template RowIndex is placed directly into
                        // the formula text. ColumnLettersToIndex is followed by minus one here and
                        // throughout, turning what it returns into the zero-based column index
                        // that Cells expects.
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        // Tables 1 to 8 (j stops before 9) are walked row by row. A table's first
                        // data row is DataLocationTemplateRowStart minus one, which converts the
                        // stored value to a zero-based row index, and the walk covers
                        // RowsValues.Count rows. In this mode H, R and AF to AI stay editable,
                        // while J, N, V, AB and AJ are locked.
                        for (int j = 1; j < 9; j++)
                        {
                            for (int k = ToKhaiInfo.SheetInfos[16].Tables[j].Location.DataLocationTemplateRowStart - 1; k < ToKhaiInfo.SheetInfos[16].Tables[j].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[j].RowsValues.Count; k++)
                            {
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                // The trailing comments on the three formula lines record what the
                                // else branch puts back into M, Y and AE.
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = ""; // J{0}-H{0}
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = ""; // V{0}-R{0}
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = ""; // ABS(M{0})+ABS(Y{0})
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                            }
                        }

                        // The row-40 option applies its clearing only when row 40 itself was the
                        // cell clicked. A click elsewhere in rows 38 to 45 that leaves row 40
                        // ticked does not run this block.
                        if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + c17_1)
                        {
                            //Xoa III
                            for (int i = 106 + c24_1; i < 123 + c24_1; i++)
                            {
                                // Rows 106 to 122 (plus c24_1), 17 rows, are walked here. In every
                                // one of them M, N and R lose their formulas and are locked, and
                                // only column V varies row by row.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;


                                // The placeholders take zero-based indexes, while A1 formula rows
                                // are one-based, so i itself names the row just above the current
                                // cell. With c24_1 = 0 and i = 109, the cell written is V110 and
                                // its formula is V107-V109.
                                if (i == 109 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@"
                                        .Replace("###", ((i - 2)).ToString()).Replace("@@@", (i).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 111 + c24_1)
                                {

                                    // With c24_1 = 0 and i = 111, the cell written is V112 and its
                                    // formula is V110-V111, the difference of the two rows
                                    // directly above.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@"
                                        .Replace("###", ((i - 1)).ToString()).Replace("@@@", (i).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if ((i >= 114 + c24a_1 && i < 119 + c24_1))
                                {
                                    // Rows from 114 + c24a_1 up to 118 + c24_1 become plain inputs
                                    // in V. The formula is removed and the cell is unlocked.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 119 + c24_1)
                                {
                                    // With c24_1 = 0 and i = 119, the cell written is V120 and its
                                    // formula is V112-V113-V114+V115-V117. Row 118 (one-based) is
                                    // skipped by the formula.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]"
                                        .Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 120 + c24_1)
                                {
                                    // With c24_1 = 0 and i = 120, the cell written is V121 and its
                                    // formula is V112-V113-V114.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]"
                                        .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 121 + c24_1)
                                {
                                    // With c24_1 = 0 and i = 121, the cell written is V122 and its
                                    // formula is V120+V119+V118, the sum of the three cells
                                    // directly above.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]"
                                        .Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 122 + c24_1)
                                {
                                    // With c24_1 = 0 and i = 122, the cell written is V123 and its
                                    // formula is IF(V122<>0,ROUND(V118/V122*100,3),0). This is a
                                    // percentage rounded to three decimals, and it returns 0
                                    // instead of dividing by zero.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)"
                                        .Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // Any other row in the range, such as 106 to 108, keeps V as
                                    // an unlocked input with no formula.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }
                            // In this mode every table 9 row is blanked: D is emptied, M, N, R and
                            // V are set to 0, and all five cells are locked.
                            for (int i = ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count; i++)
                            { // Xoa table 9
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Applies the same section III V-column layout when the row-42 cell in the
                        // N_42 column is true. Unlike the row-40 case, this block does not depend
                        // on which row was clicked, and it leaves table 9's descriptive column
                        // usable.
                        if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + c24_1; i < 123 + c24_1; i++)
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                if (i == 109 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@"
                                        .Replace("###", ((i - 2)).ToString()).Replace("@@@", (i).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 111 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@"
                                        .Replace("###", ((i - 1)).ToString()).Replace("@@@", (i).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= 114 + c24_1 && i < 119 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 119 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]"
                                        .Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 120 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]"
                                        .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 121 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]"
                                        .Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 122 + c24_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)"
                                        .Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // For the rows not listed above, M, N and R are cleared and
                                    // locked again, and V stays an unlocked input.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }
                            // In this mode table 9 keeps its D text and D stays editable. M, N and
                            // R are zeroed and locked, and V is unlocked for direct entry.
                            for (int i = ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count; i++)
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // When the row-40 option was just ticked on its own row, rows 166 to 199
                        // (plus c26_1) are reset. Ten listed rows are left untouched. In every
                        // other row M, N and R are zeroed and locked, and V becomes a formula-free
                        // input.
                        if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + c17_1)
                        {
                            for (int i = 166 + c26_1; i < 200 + c26_1; i++)
                            {
                                if (i == 166 + c26_1 || i == 176 + c26_1 || i == 186 + c26_1 || i == 191 + c26_1 || i == 194 + c26_1 || i == 195 + c26_1 || i == 196 + c26_1 || i == 197 + c26_1 || i == 198 + c26_1 || i == 199 + c26_1)
                                { }
                                else
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }
                            // Every table 11 row is blanked and locked in the D, M, N and R
                            // columns. V is not changed here.
                            for (int i = ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count; i++)
                            { // Xoa table 11
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }

                        // This block is reached in the restricted mode with the row-40 option
                        // unticked, so the row-42 cell was the one that was true. The same ten
                        // rows are skipped. Rows 179, 182, 187 and 188 take V as direct input, and
                        // the other rows get editable M, N and R with V as their sum.
                        if (!ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 166 + c26_1; i < 200 + c26_1; i++)
                            {
                                if (i == 166 + c26_1 || i == 176 + c26_1 || i == 186 + c26_1 || i == 191 + c26_1 || i == 194 + c26_1 || i == 195 + c26_1 || i == 196 + c26_1 || i == 197 + c26_1 || i == 198 + c26_1 || i == 199 + c26_1)
                                { }
                                else if (i == 179 + c26_1 || i == 182 + c26_1 || i == 187 + c26_1 || i == 188 + c26_1)
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                    // The (i + 1) turns the zero-based i into the row's own
                                    // one-based number. For example, with c26_1 = 0 and i = 170,
                                    // V171 becomes M171+N171+R171.
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            // Table 11 rows get editable D, M and N, while R is zeroed and locked.
                            // Existing D, M and N values are kept.
                            for (int i = ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count; i++) //unlock
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // When neither the row-40 nor the row-42 option is set, the full layout
                        // comes back. The H and R inputs on row 60 (one-based) plus c17_1 are
                        // unlocked, and the AF to AI totals are rebuilt from the same two template
                        // rows as above.
                        ngaySheet.Cells[59 + c17_1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        ngaySheet.Cells[59 + c17_1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        HTKKCMCCellInfo cell1 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo cell2 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        ngaySheet.Cells[60 + c17_1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cell1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cell2.CellTemplate.RowIndex, ""));
                        // The per-row formulas of tables 1 to 8 are restored, and their input
                        // columns are unlocked. For a row at zero-based k = 20, M21 becomes
                        // J21-H21, Y21 becomes V21-R21, and AE21 becomes ABS(M21)+ABS(Y21).
                        for (int j = 1; j < 9; j++)
                        {
                            for (int k = ToKhaiInfo.SheetInfos[16].Tables[j].Location.DataLocationTemplateRowStart - 1; k < ToKhaiInfo.SheetInfos[16].Tables[j].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[j].RowsValues.Count; k++)
                            { //unlock
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (k + 1).ToString());
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (k + 1).ToString());
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (k + 1).ToString());
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                ngaySheet.Cells[k, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false; 
                            }
                        }
                        // Section III rows 106 to 122 (plus c24_1) get back their computed cells.
                        // In this branch the row offsets follow the same pattern as the V formulas
                        // above, but they now apply to M, N and R as well.
                        for (int i = 106 + c24_1; i < 123 + c24_1; i++)
                        {
                            if (i == 109 + c24_1)
                            {
                                // With c24_1 = 0 and i = 109, the four cells of row 110 become
                                // M107-M109, N107-N109, R107-R109 and V107-V109, and all four are
                                // locked.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@"
                                    .Replace("###", ((i - 2)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@"
                                    .Replace("###", ((i - 2)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@"
                                    .Replace("###", ((i - 2)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@"
                                    .Replace("###", ((i - 2)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + c24_1)
                            {
                                // With c24_1 = 0 and i = 111, row 112 gets M110-M111 and the
                                // matching formulas in N, R and V.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@"
                                    .Replace("###", ((i - 1)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@"
                                    .Replace("###", ((i - 1)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@"
                                    .Replace("###", ((i - 1)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@"
                                    .Replace("###", ((i - 1)).ToString()).Replace("@@@", (i).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i >= 114 + c24_1 && i < 119 + c24_1)
                            {
                                // Rows 114 to 118 (plus c24_1) become free input in V here too.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (i == 119 + c24_1)
                            {
                                // Row 120 (one-based) gets a formula only in V, so its M, N and R
                                // are not touched in this branch.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]"
                                    .Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + c24_1)
                            {
                                // Row 121 (one-based) subtracts rows 113 and 114 from row 112 in
                                // each of M, N, R and V. For example, with c24_1 = 0 the M cell
                                // holds M112-M113-M114.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]"
                                    .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]"
                                    .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]"
                                    .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]"
                                     .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + c24_1)
                            {
                                // With c24_1 = 0, V122 becomes V120+V119+V118.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]"
                                        .Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + c24_1)
                            {
                                // With c24_1 = 0, V123 becomes the percentage
                                // IF(V122<>0,ROUND(V118/V122*100,3),0).
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)"
                                    .Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Every remaining row gets editable M, N and R, and V becomes the
                                // sum of those three cells in the same row, as the trailing
                                // example shows.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString()); // M106+N106+R106
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                            }
                        }
                        // Table 9 rows get editable D, M and N, while R and V are zeroed and
                        // locked.
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count; i++) //unlock
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        // The same ten rows in 166 to 199 (plus c26_1) are skipped through empty
                        // branches. Rows 179, 182, 187 and 188 take V as direct input, and every
                        // other row is zeroed and gets V = M + N + R for that row.
                        for (int i = 166 + c26_1; i < 200 + c26_1; i++)
                        {
                            if (i == 166 + c26_1)
                            {
                            }
                            else if (i == 176 + c26_1)
                            {
                            }
                            else if (i == 186 + c26_1)
                            {
                            }
                            else if (i == 191 + c26_1)
                            {
                            }
                            else if (i == 194 + c26_1)
                            {
                            }
                            else if (i == 195 + c26_1)
                            {
                            }
                            else if (i == 196 + c26_1)
                            {
                            }
                            else if (i == 197 + c26_1)
                            {
                            }
                            else if (i == 198 + c26_1)
                            {
                            }
                            else if (i == 199 + c26_1)
                            {
                            }
                            else if (i == 179 + c26_1 || i == 182 + c26_1 || i == 187 + c26_1 || i == 188 + c26_1)
                            {
                                // In these four rows M, N and R are zeroed and locked, and V holds
                                // no formula so it can be typed into.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else
                            {
                                // The remaining rows are zeroed and unlocked. V is then rebuilt as
                                // the sum of the same row, so it reads 0 until M, N or R is filled
                                // in.
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 11 rows are cleared: D is emptied and editable, M and N are zeroed
                        // and editable, and R is zeroed and locked.
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count; i++) //unlock
                        { // Xoa table 11
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }

                // C20A
                if (idxRow == 100 + c24_1 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    // X_102 and U_102 on row 100 + c24_1 form a pair. Ticking one clears the
                    // other, while unticking leaves the partner as it is. The same rule is applied
                    // below to the pairs on rows 130 + c24a_1 and 160 + c26_1.
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                            ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("U_102")[0]].Value))
                            ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }

                // Same pairing rule for X_132 and U_132 on row 130 + c24a_1.
                if (idxRow == 130 + c24a_1 && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                            ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("U_132")[0]].Value))
                            ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                }

                // Same pairing rule for X_162 and U_162 on row 160 + c26_1.
                if (idxRow == 160 + c26_1 && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                            ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("U_162")[0]].Value))
                            ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }
                }

                // This block repeats the row-100 pairing check, and then sets column N for section
                // III to match. On this second pass the partner box is already false if it needed
                // to be, so the repeat changes no values.
                if (idxRow == 100 + c24_1 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                            ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("U_102")[0]].Value))
                            ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }

                    // When X_102 is ticked, column N is zeroed and locked in rows 106 to 113 (plus
                    // c24_1) and in every table 9 row. Rows 109 and 111 (plus c24_1) are skipped
                    // because they hold difference formulas.
                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[100 + c24_1, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int i = 106 + c24_1; i < 114 + c24_1; i++)
                        {
                            if (i == 109 + c24_1 || i == 111 + c24_1)
                            { }
                            else
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count; i++)
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(ngaySheet.Cells[42 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // With X_102 unticked but the row-40 or row-42 option set, column N is
                        // locked in the same way. The section III restricted mode and this pair
                        // therefore agree on N.
                        for (int i = 106 + c24_1; i < 114 + c24_1; i++)
                        {
                            if (i == 109 + c24_1 || i == 111 + c24_1)
                            { }
                            else
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                        }
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count; i++)
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When neither condition holds, N is unlocked in the same rows without
                        // changing the numbers already there.
                        for (int i = 106 + c24_1; i < 114 + c24_1; i++)
                        {
                            if (i == 109 + c24_1 || i == 111 + c24_1)
                            { }
                            else
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[9].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[9].RowsValues.Count; i++) //unlock
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                // For the row 130 + c24a_1 pair, ticking X_132 zeroes and locks N in rows 136 to
                // 150 (plus c24a_1) and in every table 10 row. Rows 138, 141 and 147 (plus c24a_1)
                // are skipped.
                if (idxRow == 130 + c24a_1 && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                            ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("U_132")[0]].Value))
                            ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }

                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[130 + c24a_1, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                    {
                        for (int i = 136 + c24a_1; i < 151 + c24a_1; i++)
                        {
                            if (i == 138 + c24a_1 || i == 141 + c24a_1 || i == 147 + c24a_1)
                            { }
                            else
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[10].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[10].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[10].RowsValues.Count; i++)
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {

                        // Otherwise N is only unlocked in those rows and in table 10, so existing
                        // values stay as they are.
                        for (int i = 136 + c24a_1; i < 151 + c24a_1; i++)
                        {
                            if (i == 138 + c24a_1 || i == 141 + c24a_1 || i == 147 + c24a_1)
                            { }
                            else
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[10].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[10].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[10].RowsValues.Count; i++) //unlock
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                // For the row 160 + c26_1 pair, ticking X_162 zeroes and locks N in rows 167 to
                // 193 (plus c26_1) and in table 11. Seven listed rows are left alone.
                if (idxRow == 160 + c26_1 && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                            ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("U_162")[0]].Value))
                            ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }

                    if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[160 + c26_1, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                    {
                        // The seven skipped rows are the same ones that the section IV layout
                        // above leaves empty or treats as direct V input.
                        for (int i = 167 + c26_1; i < 194 + c26_1; i++)
                        {
                            if (i == 176 + c26_1 || i == 179 + c26_1 || i == 182 + c26_1 || i == 186 + c26_1 || i == 187 + c26_1 || i == 188 + c26_1 || i == 191 + c26_1)
                            { }
                            else
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count; i++)
                        {
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_162 unticked and the row-40 option set, N is locked but keeps its
                        // value, matching the restricted layout that already zeroed these cells.
                        if (ConvertHelpers.ConvertToBool(ngaySheet.Cells[40 + c17_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 167 + c26_1; i < 194 + c26_1; i++)
                            {
                                if (i == 176 + c26_1 || i == 179 + c26_1 || i == 182 + c26_1 || i == 186 + c26_1 || i == 187 + c26_1 || i == 188 + c26_1 || i == 191 + c26_1)
                                { }
                                else ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int i = ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count; i++)
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With neither option set, N is zeroed and unlocked in the listed rows
                            // and in table 11, ready for fresh entry.
                            for (int i = 167 + c26_1; i < 194 + c26_1; i++)
                            {
                                if (i == 176 + c26_1 || i == 179 + c26_1 || i == 182 + c26_1 || i == 186 + c26_1 || i == 187 + c26_1 || i == 188 + c26_1 || i == 191 + c26_1)
                                { }
                                else
                                {
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                }
                            }
                            for (int i = ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1; i < ToKhaiInfo.SheetInfos[16].Tables[11].Location.DataLocationTemplateRowStart - 1 + ToKhaiInfo.SheetInfos[16].Tables[11].RowsValues.Count; i++) //unlock
                            {
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                ngaySheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and is not rethrown, so the
                // click completes without an error reaching the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs on every exit, whether normal or after a caught exception, so the control's
                // layout is always resumed after the earlier suspend.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
