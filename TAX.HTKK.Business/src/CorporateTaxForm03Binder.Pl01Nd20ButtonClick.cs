/*
 * Responds to a click on sheet 16 of the spread control by keeping groups of tick-box cells
 * mutually exclusive, then relocking, zeroing and re-formulating the rows those boxes govern.
 * Fixed template row numbers are shifted by running offsets built from the row counts of the first
 * twelve tables in the declaration's sheet info, so the hard-coded rows follow the tables as they
 * grow. The clicked position decides which blocks run. Template rows 38–45 hold a choice that
 * switches tables 1–9 and 11, and the fixed blocks below them, between a reduced and a full
 * layout. Paired X/U boxes at template rows 100, 130 and 160 lock or open column N in the rows
 * they govern. Layout is suspended for the whole pass, any exception is logged, and layout is
 * resumed in every case.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Reflection.Emit;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Xml.Serialization;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Handles a click at zero-based row idxRow and column idxCol. Each block below compares
        /// the click with a fixed template row plus the offset of the tables above it, so a click
        /// outside all watched cells changes no cell. Several blocks can run for one click, and
        /// their order matters: the choice group at template rows 38–45 is settled first, and only
        /// after that does the layout block read it.
        /// </summary>
        public void ButtonClick_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Layout is held while the many cell writes below are made, and the finally block
                // resumes it even when a step throws.
                winFpSpread.SuspendLayout();
                // Sheet 16 of the control and SheetInfos[16] of the declaration must describe the
                // same page, because every row range below mixes sheet cells with that sheet
                // info's table positions and counts.
                SheetView sheet = winFpSpread.Sheets[16];
                HTKKCMCSheetInfo tbPhuLuc = ToKhaiInfo.SheetInfos[16];
                // The offsets turn fixed template rows into live rows. Tables[0] shifts everything
                // after it by its full row count. Each later table adds its count minus one, so a
                // table holding a single row adds nothing. Every offset is cumulative and includes
                // all tables before it.
                int _3_1_8_offset = tbPhuLuc.Tables[0].RowsValues.Count;
                // For example, with Tables[0] holding 2 rows, Tables[1] holding 3 and Tables[2]
                // holding 1, _3_1_8_offset is 2, _3_2_1_offset is 2 + 3 − 1 = 4, and _3_2_2_offset
                // stays 4.
                int _3_2_1_offset = _3_1_8_offset + tbPhuLuc.Tables[1].RowsValues.Count - 1;
                int _3_2_2_offset = _3_2_1_offset + tbPhuLuc.Tables[2].RowsValues.Count - 1;
                int _3_2_3_offset = _3_2_2_offset + tbPhuLuc.Tables[3].RowsValues.Count - 1;
                int _3_3_1_offset = _3_2_3_offset + tbPhuLuc.Tables[4].RowsValues.Count - 1;
                int _3_3_2_offset = _3_3_1_offset + tbPhuLuc.Tables[5].RowsValues.Count - 1;
                int _3_4_1_offset = _3_3_2_offset + tbPhuLuc.Tables[6].RowsValues.Count - 1;
                int _3_5_1_offset = _3_4_1_offset + tbPhuLuc.Tables[7].RowsValues.Count - 1;
                // _3_5_2_offset, which takes in Tables[8], positions the fixed block at template
                // rows 100–122. _3_6_1_offset adds Tables[9] and positions rows 130–150.
                // _3_6_2_offset adds Tables[10] and positions rows 160–199.
                int _3_5_2_offset = _3_5_1_offset + tbPhuLuc.Tables[8].RowsValues.Count - 1;
                int _3_6_1_offset = _3_5_2_offset + tbPhuLuc.Tables[9].RowsValues.Count - 1;
                int _3_6_2_offset = _3_6_1_offset + tbPhuLuc.Tables[10].RowsValues.Count - 1;
                int _3_6_3_offset = _3_6_2_offset + tbPhuLuc.Tables[11].RowsValues.Count - 1;
                // A click on the template-row-38 box runs ToggleSectionIIIIVRows first, with that
                // box's cell and the offset, whatever the box now holds. The other choices below
                // call the helper only when they read as ticked, and only after clearing their
                // rivals.
                if (idxRow == 38 + _3_1_8_offset && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    ToggleSectionIIIIVRows(38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0], sheet, _3_1_8_offset);
                }
                // Template rows 38, 40, 41 and 42 form one exclusive choice, and rows 43–45 are
                // sub-choices under row 42. When row 38 reads as ticked, rows 40 to 45 are all
                // unticked, sub-choices included. When it reads as unticked, nothing else changes.
                if (idxRow == 38 + _3_1_8_offset && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[41 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet.Cells[43 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // Ticking row 40 unticks rows 38, 41 and 42 and the three sub-choices. It then
                // refreshes through the helper, which is given the row-38 cell rather than its
                // own.
                if (idxRow == 40 + _3_1_8_offset && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        sheet.Cells[38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheet.Cells[41 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet.Cells[43 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleSectionIIIIVRows(38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0], sheet, _3_1_8_offset);
                    }
                }
                // Row 41 follows the same pattern as row 40: every other box from 38 to 45 is
                // cleared before the helper runs.
                if (idxRow == 41 + _3_1_8_offset && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[41 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet.Cells[43 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleSectionIIIIVRows(38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0], sheet, _3_1_8_offset);
                    }
                }
                // Ticking row 42 clears only its peers at rows 38, 40 and 41, so sub-choices at
                // rows 43–45 that were already ticked stay ticked. Unticking it takes the other
                // path and clears the sub-choices, so none stays ticked under an unticked parent.
                // The helper is not called on that path.
                if (idxRow == 42 + _3_1_8_offset && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[41 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ToggleSectionIIIIVRows(38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0], sheet, _3_1_8_offset);
                    }
                    else if (!ConvertHelpers.ConvertToBool(sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sheet.Cells[43 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // For rows 43–45 only the N_44 column id is tested. If any of the three
                // sub-choices reads as ticked, the parent at row 42 is forced on and its peers
                // off. Unticking one sub-choice while another stays ticked therefore still keeps
                // the parent set. When all three read as unticked, the parent is left as it was.
                if ((idxRow == 43 + _3_1_8_offset || idxRow == 44 + _3_1_8_offset || idxRow == 45 + _3_1_8_offset) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[43 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_45")[0]].Value)
                        || ConvertHelpers.ConvertToBool(sheet.Cells[44 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_46")[0]].Value)
                        || ConvertHelpers.ConvertToBool(sheet.Cells[45 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[41 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Row 42 is set directly here. The row-42 block above has already been
                        // passed for this click, so its own clearing logic does not run again.
                        sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        ToggleSectionIIIIVRows(38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0], sheet, _3_1_8_offset);
                    }
                }

                // Runs after the exclusion blocks so it reads the settled choice. A click on any
                // row from 38 to 45 in the tested column rebuilds tables 1–9 and 11 and the fixed
                // rows 59–60, 106–122 and 166–199. The reduced layout applies when the row-40 or
                // row-42 choice is ticked. The full layout applies otherwise, including when row
                // 38 or row 41 holds the choice or nothing is ticked.
                if (idxRow >= 38 + _3_1_8_offset && idxRow <= 45 + _3_1_8_offset && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // ClearSectionIIIIVData receives the row-38 cell, the sheet, the offset and
                    // the declaration before any lock or formula is rewritten. The rewrites below
                    // start from whatever state it leaves.
                    ClearSectionIIIIVData(38 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_40")[0], sheet, _3_1_8_offset, ToKhaiInfo);
                    // The row-42 choice is read here through the N_42 column id. The same pairing
                    // of row 40 and row 42 is repeated in the later checks of this method.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // The two static cells are found by their template path. Their template
                        // row numbers feed the totals on row 60, which both layouts rebuild in the
                        // same way.
                        HTKKCMCCellInfo ct12a_31_2_1 = tbPhuLuc.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo ct12a_31_2_2 = tbPhuLuc.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        // Each of columns AF to AI on row 60 becomes the sum of that column on the
                        // two found rows; with template rows 57 and 58, AF gets "AF57+AF58". The
                        // stored row numbers go into the text as they are, without the +1 added to
                        // zero-based indexes elsewhere in this method.
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = $"AF{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AF{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = $"AG{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AG{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = $"AH{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AH{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = $"AI{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AI{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        // In the reduced layout, each data row of tables 1 to 8 leaves H, R and
                        // AF–AI open for entry and locks J, N, V, AB and AJ. It also empties the
                        // formulas of M, Y and AE, so those cells stop deriving from other
                        // columns.
                        for (int i = 1; i < 9; i++)
                            for (int j = tbPhuLuc.Tables[i].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[i].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[i].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = $"";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = $"";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = $"";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                            }
                        bool outOfScope_formula_inverse = ConvertHelpers.ConvertToBool(sheet.Cells[100 + _3_5_2_offset, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                        // The block at template rows 106–122 and table 9 are rebuilt for the
                        // row-40 choice only when row 40 itself was the clicked box. A click
                        // elsewhere in rows 38–45 that leaves row 40 ticked skips this part.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + _3_1_8_offset)
                        {
                            // Seventeen rows from template row 106. M, N and R lose their formulas
                            // and are locked, so only column V carries figures, either typed in or
                            // derived by the formulas chosen case by case below.
                            for (int i = 106 + _3_5_2_offset; i < 123 + _3_5_2_offset; i++)
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // Taking _3_5_2_offset as 0, i is 109 and the text is "V107-V109".
                                // Formula rows count from one, so this is zero-based row 106 minus
                                // row 108: the first row of the block minus its third.
                                if (i == 106 + _3_5_2_offset + 3)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", $"{i - 2}").Replace("@@@", $"{i}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 5)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", $"{i - 1}").Replace("@@@", $"{i}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= 106 + _3_5_2_offset + 8 & i < 106 + _3_5_2_offset + 13)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 106 + _3_5_2_offset + 13)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", $"{i - 7}").Replace("[2]", $"{i - 6}").Replace("[3]", $"{i - 5}").Replace("[4]", $"{i - 4}").Replace("[5]", $"{i - 2}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 14)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", $"{i - 8}").Replace("[2]", $"{i - 7}").Replace("[3]", $"{i - 6}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 15)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", $"{i - 1}").Replace("[2]", $"{i - 2}").Replace("[3]", $"{i - 3}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 16)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", $"{i}").Replace("[2]", $"{i - 4}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }
                            // For the row-40 choice table 9 is emptied and closed. D is cleared,
                            // and M, N, R and V are zeroed and locked on every data row.
                            for (int j = tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[9].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // The row-42 choice gets the same seventeen-row setup for column V. It
                        // runs on any click in rows 38–45 while that box is ticked, not only on a
                        // click on row 42.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + _3_5_2_offset; i < 123 + _3_5_2_offset; i++)
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                if (i == 106 + _3_5_2_offset + 3)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", $"{i - 2}").Replace("@@@", $"{i}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 5)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", $"{i - 1}").Replace("@@@", $"{i}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= 106 + _3_5_2_offset + 8 & i < 106 + _3_5_2_offset + 13)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 106 + _3_5_2_offset + 13)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", $"{i - 7}").Replace("[2]", $"{i - 6}").Replace("[3]", $"{i - 5}").Replace("[4]", $"{i - 4}").Replace("[5]", $"{i - 2}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 14)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", $"{i - 8}").Replace("[2]", $"{i - 7}").Replace("[3]", $"{i - 6}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 15)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", $"{i - 1}").Replace("[2]", $"{i - 2}").Replace("[3]", $"{i - 3}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 106 + _3_5_2_offset + 16)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", $"{i}").Replace("[2]", $"{i - 4}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // Rows without a V formula also have M, N and R emptied and
                                    // locked again and V opened, which matches the row-40 path.
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }

                            }
                            // Unlike the row-40 path, table 9 keeps D and V open and keeps its
                            // existing text. M, N and R are zeroed and locked.
                            for (int j = tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[9].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // The block at template rows 166–199 and table 11 get the row-40 settings
                        // only when row 40 itself was clicked, in the same way as the block at
                        // rows 106–122.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + _3_1_8_offset)
                        {
                            // Thirty-four rows from template row 166. Offsets 0, 10, 20, 25 and
                            // 28–33 are passed over, so with offset 0, rows 166, 176, 186, 191 and
                            // 194–199 keep what they had.
                            for (int i = 166 + _3_6_2_offset; i < 200 + _3_6_2_offset; i++)
                            {
                                if (i == 166 + _3_6_2_offset || i == 166 + _3_6_2_offset + 10 || i == 166 + _3_6_2_offset + 20 || i == 166 + _3_6_2_offset + 25 || i == 166 + _3_6_2_offset + 28 || i == 166 + _3_6_2_offset + 29 || i == 166 + _3_6_2_offset + 30 || i == 166 + _3_6_2_offset + 31 || i == 166 + _3_6_2_offset + 32 || i == 166 + _3_6_2_offset + 33)
                                {
                                }
                                else
                                {
                                    // Every other row has M, R and N zeroed and locked, and V
                                    // freed from its formula for direct entry.
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // Table 11 is emptied and locked like table 9 on this path, except
                            // that its V column is not touched.
                            for (int j = tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[11].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        // Inside the reduced layout, an unticked row 40 means the row-42 choice
                        // holds, so this path gives the 166–199 block three-column entry with V as
                        // a sum.
                        if (!ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 166 + _3_6_2_offset; i < 200 + _3_6_2_offset; i++)
                            {
                                if (i == 166 + _3_6_2_offset || i == 166 + _3_6_2_offset + 10 || i == 166 + _3_6_2_offset + 20 || i == 166 + _3_6_2_offset + 25 || i == 166 + _3_6_2_offset + 28 || i == 166 + _3_6_2_offset + 29 || i == 166 + _3_6_2_offset + 30 || i == 166 + _3_6_2_offset + 31 || i == 166 + _3_6_2_offset + 32 || i == 166 + _3_6_2_offset + 33)
                                {
                                }
                                else if (i == 166 + _3_6_2_offset + 13 || i == 166 + _3_6_2_offset + 16 || i == 166 + _3_6_2_offset + 21 || i == 166 + _3_6_2_offset + 22)
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else
                                {
                                    // Every remaining row is zeroed and opened in M, N and R, and
                                    // V becomes their sum.
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                    // At i = 167 the text is "M168+N168+R168", the same row in
                                    // one-based terms, so values of 10, 20 and 5 give 35.
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", $"{i + 1}");
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }

                            // Table 11 keeps its D, M and N values and opens those columns. R is
                            // zeroed and locked.
                            for (int j = tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[11].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // The full layout first reopens H and R on template row 59, then rebuilds
                        // every formula that the reduced layout empties.
                        sheet.Cells[59 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sheet.Cells[59 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        // Same lookups and row-60 sums as in the reduced layout, so switching
                        // between the two layouts keeps the row-60 totals in place.
                        HTKKCMCCellInfo ct12a_31_2_1 = tbPhuLuc.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo ct12a_31_2_2 = tbPhuLuc.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = $"AF{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AF{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = $"AG{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AG{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = $"AH{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AH{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        sheet.Cells[60 + _3_1_8_offset, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = $"AI{ConvertHelpers.ToStringOrDefault(ct12a_31_2_1.CellTemplate.RowIndex)}+AI{ConvertHelpers.ToStringOrDefault(ct12a_31_2_2.CellTemplate.RowIndex)}";
                        // Each data row of tables 1 to 8 gets its derived columns back, and all
                        // other listed columns from H to AJ are unlocked.
                        for (int i = 1; i < 9; i++)
                            for (int j = tbPhuLuc.Tables[i].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[i].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[i].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                // M is the same-row difference J − H. For j = 49 the text is
                                // "J50-H50", because formula rows count from one.
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = $"J{(j + 1).ToString()}-H{(j + 1).ToString()}";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                // Y is V − R on the same row; with V = 120 and R = 200 it gives
                                // −80.
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = $"V{(j + 1).ToString()}-R{(j + 1).ToString()}";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                // AE adds the absolute values of both differences. With J = 500, H
                                // = 300 and Y = −80 it gives 200 + 80 = 280.
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = $"ABS(M{(j + 1).ToString()})+ABS(Y{(j + 1).ToString()})";
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            }
                        // In the full layout the block at rows 106–122 computes M, N and R as well
                        // as V on its difference rows. Its plain rows go back to typed M, N and R,
                        // with V as their sum.
                        for (int i = 106 + _3_5_2_offset; i < 123 + _3_5_2_offset; i++)
                        {
                            if (i == 106 + _3_5_2_offset + 3)
                            {
                                // All four columns use the offset-3 difference, first row of the
                                // block minus its third. With offset 0, M gets "M107-M109".
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", $"{i - 2}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", $"{i - 2}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", $"{i - 2}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", $"{i - 2}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 106 + _3_5_2_offset + 5)
                            {
                                // Offset 5 subtracts the row just above it from the offset-3
                                // result in each of the four columns, for example "N110-N111" at
                                // offset 0.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", $"{i - 1}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", $"{i - 1}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", $"{i - 1}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", $"{i - 1}").Replace("@@@", $"{i}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i >= 106 + _3_5_2_offset + 8 & i < 106 + _3_5_2_offset + 13)
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (i == 106 + _3_5_2_offset + 13)
                            {
                                // Only V gets the offset-13 formula here; M, N and R on this row
                                // are not touched by this layout.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", $"{i - 7}").Replace("[2]", $"{i - 6}").Replace("[3]", $"{i - 5}").Replace("[4]", $"{i - 4}").Replace("[5]", $"{i - 2}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 106 + _3_5_2_offset + 14)
                            {
                                // Offset 14 takes offset 5 minus offsets 6 and 7 in all four
                                // columns, for example "R112-R113-R114" at offset 0.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", $"{i - 8}").Replace("[2]", $"{i - 7}").Replace("[3]", $"{i - 6}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", $"{i - 8}").Replace("[2]", $"{i - 7}").Replace("[3]", $"{i - 6}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", $"{i - 8}").Replace("[2]", $"{i - 7}").Replace("[3]", $"{i - 6}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", $"{i - 8}").Replace("[2]", $"{i - 7}").Replace("[3]", $"{i - 6}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 106 + _3_5_2_offset + 15)
                            {
                                // Offsets 15 and 16 carry the same V total and percentage as in
                                // the reduced layout.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", $"{i - 1}").Replace("[2]", $"{i - 2}").Replace("[3]", $"{i - 3}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 106 + _3_5_2_offset + 16)
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", $"{i}").Replace("[2]", $"{i - 4}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Plain rows reopen M, N and R without resetting their values, and
                                // V becomes their sum.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", $"{i + 1}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 9 keeps D, M and N open for entry, while R and V are zeroed and
                        // locked.
                        for (int j = tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[9].RowsValues.Count; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        // The 166–199 block is rebuilt exactly as in the row-42 path above,
                        // including the reset of M, N and R to zero on every row it touches.
                        for (int i = 166 + _3_6_2_offset; i < 200 + _3_6_2_offset; i++)
                        {
                            if (i == 166 + _3_6_2_offset || i == 166 + _3_6_2_offset + 10 || i == 166 + _3_6_2_offset + 20 || i == 166 + _3_6_2_offset + 25 || i == 166 + _3_6_2_offset + 28 || i == 166 + _3_6_2_offset + 29 || i == 166 + _3_6_2_offset + 30 || i == 166 + _3_6_2_offset + 31 || i == 166 + _3_6_2_offset + 32 || i == 166 + _3_6_2_offset + 33)
                            {
                            }
                            else if (i == 166 + _3_6_2_offset + 13 || i == 166 + _3_6_2_offset + 16 || i == 166 + _3_6_2_offset + 21 || i == 166 + _3_6_2_offset + 22)
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", $"{i + 1}");
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 11 is reset: D is cleared, M and N are zeroed but left open, and R
                        // is zeroed and locked.
                        for (int j = tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[11].RowsValues.Count; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }
                // X_102 and U_102 on template row 100 exclude each other. Ticking the clicked box
                // unticks its partner; unticking it leaves the partner unchanged.
                if (idxRow == 100 + _3_5_2_offset && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false)) sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false)) sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }
                // The X_132/U_132 pair on template row 130 follows the same rule, positioned with
                // _3_6_1_offset.
                if (idxRow == 130 + _3_6_1_offset && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("X_132")[0]].Value, false)) sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("U_132")[0]].Value, false)) sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                }
                // The X_162/U_162 pair on template row 160 does the same, positioned with
                // _3_6_2_offset.
                if (idxRow == 160 + _3_6_2_offset && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("X_162")[0]].Value, false)) sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("U_162")[0]].Value, false)) sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }
                }
                // This pass over row 100 applies the exclusion again, so the partner is settled
                // before column N is locked or opened below.
                if (idxRow == 100 + _3_5_2_offset && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false)) sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false)) sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }

                    // A ticked X_102 zeroes and locks column N on the first eight rows of the 106
                    // block and on every data row of table 9. Offsets 3 and 5 are skipped because
                    // their N may hold difference formulas, so at offset 0 rows 109 and 111 are
                    // left alone.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[100 + _3_5_2_offset, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int i = 106 + _3_5_2_offset; i < 106 + _3_5_2_offset + 8; i++)
                        {
                            if (i == 106 + _3_5_2_offset + 3 || i == 106 + _3_5_2_offset + 5)
                            {
                            }
                            else
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int j = tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[9].RowsValues.Count; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_102 unticked, N stays zeroed and locked while the row-40 or
                        // row-42 choice is ticked, so this pair does not reopen cells that the
                        // reduced layout closed.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + _3_5_2_offset; i < 106 + _3_5_2_offset + 8; i++)
                            {
                                if (i == 106 + _3_5_2_offset + 3 || i == 106 + _3_5_2_offset + 5)
                                {
                                }
                                else
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }
                            for (int j = tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[9].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Otherwise N is unlocked on the same rows and in table 9, and the
                            // values they hold are kept.
                            for (int i = 106 + _3_5_2_offset; i < 106 + _3_5_2_offset + 8; i++)
                            {
                                if (i == 106 + _3_5_2_offset + 3 || i == 106 + _3_5_2_offset + 5)
                                {
                                }
                                else
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int j = tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[9].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[9].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                // The row-130 pair applies its exclusion, then drives column N of the block at
                // rows 136–150 and of table 10. Unlike row 100, it does not check the row-40 and
                // row-42 choices.
                if (idxRow == 130 + _3_6_1_offset && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("X_132")[0]].Value, false)) sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("U_132")[0]].Value, false)) sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[130 + _3_6_1_offset, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                    {
                        // Fifteen rows from template row 136, passing over offsets 2, 5 and 11
                        // (rows 138, 141 and 147 at offset 0). The rest, and every data row of
                        // table 10, get N zeroed and locked.
                        for (int i = 136 + _3_6_1_offset; i < 136 + _3_6_1_offset + 15; i++)
                        {
                            if (i == 136 + _3_6_1_offset + 2 || i == 136 + _3_6_1_offset + 5 || i == 136 + _3_6_1_offset + 11)
                            {
                            }
                            else
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int j = tbPhuLuc.Tables[10].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[10].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[10].RowsValues.Count; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // An unticked X_132 unlocks N on the same rows and in table 10 without
                        // changing their values.
                        for (int i = 136 + _3_6_1_offset; i < 136 + _3_6_1_offset + 15; i++)
                        {
                            if (i == 136 + _3_6_1_offset + 2 || i == 136 + _3_6_1_offset + 5 || i == 136 + _3_6_1_offset + 11)
                            {
                            }
                            else
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int j = tbPhuLuc.Tables[10].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[10].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[10].RowsValues.Count; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                // The row-160 pair governs column N of the 166 block and of table 11. When X_162
                // is unticked, it also checks the row-40 choice.
                if (idxRow == 160 + _3_6_2_offset && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("X_162")[0]].Value, false)) sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("U_162")[0]].Value, false)) sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[160 + _3_6_2_offset, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                    {
                        // Rows run from template row 167 to 193, but the skip list is counted from
                        // 166. With offset 0, rows 176, 179, 182, 186, 187, 188 and 191 are passed
                        // over.
                        for (int i = 167 + _3_6_2_offset; i < 167 + _3_6_2_offset + 27; i++)
                        {
                            if (i == 166 + _3_6_2_offset + 10 || i == 166 + _3_6_2_offset + 13 || i == 166 + _3_6_2_offset + 16 || i == 166 + _3_6_2_offset + 20 || i == 166 + _3_6_2_offset + 21 || i == 166 + _3_6_2_offset + 22 || i == 166 + _3_6_2_offset + 25)
                            {
                            }
                            else
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int j = tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[11].RowsValues.Count; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // If the row-40 choice is ticked, N is locked on those rows and in table
                        // 11, and their values are left as they are.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _3_1_8_offset, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 167 + _3_6_2_offset; i < 167 + _3_6_2_offset + 27; i++)
                            {
                                if (i == 166 + _3_6_2_offset + 10 || i == 166 + _3_6_2_offset + 13 || i == 166 + _3_6_2_offset + 16 || i == 166 + _3_6_2_offset + 20 || i == 166 + _3_6_2_offset + 21 || i == 166 + _3_6_2_offset + 22 || i == 166 + _3_6_2_offset + 25)
                                {
                                }
                                else
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (int j = tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[11].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Otherwise N is reset to zero and opened on those rows and in table
                            // 11.
                            for (int i = 167 + _3_6_2_offset; i < 167 + _3_6_2_offset + 27; i++)
                            {
                                if (i == 166 + _3_6_2_offset + 10 || i == 166 + _3_6_2_offset + 13 || i == 166 + _3_6_2_offset + 16 || i == 166 + _3_6_2_offset + 20 || i == 166 + _3_6_2_offset + 21 || i == 166 + _3_6_2_offset + 22 || i == 166 + _3_6_2_offset + 25)
                                {
                                }
                                else
                                {
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                }
                            }
                            for (int j = tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1; j < tbPhuLuc.Tables[11].Location.DataLocationTemplateRowStart - 1 + tbPhuLuc.Tables[11].RowsValues.Count; j++)
                            {
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the available sheets or tables, is logged
                // under this method's name and not rethrown. The method returns normally, and the
                // sheet may be left partly updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Resuming here pairs with the suspend at the top on every path, so the control's
                // layout is not left suspended after an error.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
