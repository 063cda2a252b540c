/*
 * Adjusts one sheet of a FarPoint spread after its data is bound. It reads a handful of flag cells
 * on that sheet and then hides or shows marked rows, locks or unlocks input cells, and installs or
 * clears formulas to match. Fixed template row numbers are shifted by offsets built from the row
 * counts of the sheet's dynamic tables, so the same rows are found however many rows each table
 * holds. The flag checks run in a fixed order, and later blocks rewrite the column N lock state
 * that earlier blocks set, so a cell ends in whatever state the last block touching it gave it.
 * Any exception is logged and ends the pass, and cells already changed keep their new state.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        ///  PL03-01/TNDN
        /// </summary>
        public void AutoBindData_17(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // One index selects both the spread sheet and its matching HTKKCMCSheetInfo, so
                // both lists must hold this sheet at the same position.
                int sheetidx = this.idxPL03_01GDLK_ND132;
                SheetView shVal = winFpSpread.Sheets[sheetidx];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[sheetidx];
                // Row offsets for the fixed blocks. The first is the full row count of table 0,
                // and each later offset adds the next table's row count minus one. For example,
                // with 3 rows in table 0 and 4 in table 1, start_Dau_ky_a is 3 and
                // start_Bien_dong_tang_b is 3 + 4 - 1 = 6. A later table with a single row adds
                // nothing.
                int start_Dau_ky_a = shInfo.Tables[0].RowsValues.Count;
                int start_Bien_dong_tang_b = start_Dau_ky_a + shInfo.Tables[1].RowsValues.Count - 1;
                int start_Giam_xuatvon_chuyendoi_c = start_Bien_dong_tang_b + shInfo.Tables[2].RowsValues.Count - 1;
                int start_Giam_khac_d = start_Giam_xuatvon_chuyendoi_c + shInfo.Tables[3].RowsValues.Count - 1;
                int start_Cuoi_ky_IV1 = start_Giam_khac_d + shInfo.Tables[4].RowsValues.Count - 1;
                int start_Von_gopthem_tu_cuoi_ky_t_n_IV2 = start_Cuoi_ky_IV1 + shInfo.Tables[5].RowsValues.Count - 1;
                int start_Mien_giam_thue_khong_trong_hachtoan_kth_dau_ky = start_Von_gopthem_tu_cuoi_ky_t_n_IV2 + shInfo.Tables[6].RowsValues.Count - 1;
                int start_Nang_von_NDT_V2 = start_Mien_giam_thue_khong_trong_hachtoan_kth_dau_ky + shInfo.Tables[7].RowsValues.Count - 1;
                int start_Von_uudai_chuyen_sang_khong_uu_dai_VI = start_Nang_von_NDT_V2 + shInfo.Tables[8].RowsValues.Count - 1;
                int start_Thue_chi_tra_thay_cho_NN_VII = start_Von_uudai_chuyen_sang_khong_uu_dai_VI + shInfo.Tables[9].RowsValues.Count - 1;
                // start_GDM chains through tables 0 to 10 and offsets the last group of fixed rows
                // used below, so Tables must hold at least twelve entries.
                int start_GDM = start_Thue_chi_tra_thay_cho_NN_VII + shInfo.Tables[10].RowsValues.Count - 1;
                int start_NSNY = start_GDM + shInfo.Tables[11].RowsValues.Count - 1;
                // The first flag is read at zero-based row 38 plus start_Dau_ky_a, in the column
                // the helper returns for "N_40". When it is true, every row from 51 +
                // start_Dau_ky_a up to the last non-empty row that has an "x" in column AS is
                // hidden. When it is false, the same rows are shown, so clearing the flag and
                // binding again undoes the hiding. Rows without the marker are not touched.
                if (ConvertHelpers.ConvertToBool((shVal.Cells[38 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_40")[0]].Value)))
                {
                     for (int rowidx = 51 + start_Dau_ky_a; rowidx < shVal.NonEmptyRowCount; rowidx++)
                     {
                         // The column helper's result minus one is used as the zero-based column
                         // index that Cells expects, and every column letter below follows the
                         // same pattern.
                         if (shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                             shVal.Rows[rowidx].Visible = false;
                     }
                }
                else
                {
                    for (int rowidx = 51 + start_Dau_ky_a; rowidx < shVal.NonEmptyRowCount; rowidx++)
                    {
                        if (shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                            shVal.Rows[rowidx].Visible = true;
                    }
                }

    
                // The two mode flags are at rows 40 and 42 plus start_Dau_ky_a, both read through
                // the "N_42" column. If either is set, this branch strips the difference formulas
                // from tables 1 to 8 and adjusts the fixed blocks. Otherwise the else branch puts
                // the formulas back.
                if (ConvertHelpers.ConvertToBool((shVal.Cells[40 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    ||
                ConvertHelpers.ConvertToBool((shVal.Cells[42 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                {
                    HTKKCMCCellInfo cellCt12Dong1_3_4 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    HTKKCMCCellInfo cellct12Dong2 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                    // Tables 1 to 8 in turn. DataLocationTemplateRowStart minus one gives the
                    // zero-based first data row, and the loop covers RowsValues.Count rows. M, Y
                    // and AF lose their formulas, J, N, V and AB are locked, and H, R and AG to AK
                    // are unlocked.
                    for (int i = 1; i < 9; i++)
                    {
                        for (int j = shInfo.Tables[i].Location.DataLocationTemplateRowStart - 1; j < shInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[i].RowsValues.Count; j++)
                        {
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }

                    }

                    // With the row-40 flag set, rows 106 to 122 after the VI offset are locked in
                    // M, N and R. Rows 106 to 131 have their V formula removed and V unlocked.
                    // Every row of table 9 is locked in D, M, N, R and V.
                    if (ConvertHelpers.ConvertToBool((shVal.Cells[40 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 123 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 132 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int rowidx = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[9].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // This flag is read at row 42 through the "N_44" column. The block repeats the
                    // fixed-row changes above but leaves D and V of table 9 unlocked. Both flags
                    // can be true at once, and because this block runs second, table 9's D and V
                    // then end up unlocked.
                    if (ConvertHelpers.ConvertToBool((shVal.Cells[42 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_44")[0]].Value)))
                    {
                        for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 123 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                        for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 132 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int rowidx = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[9].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }

                    // With the row-40 flag set, rows 220 to 233 after start_GDM are locked in M, N
                    // and R, except rows 224, 225, 226 and 233. V loses its formula and is
                    // unlocked on every row from 175 to 233. Table 11 rows are locked in D, M, N
                    // and R.
                    if (ConvertHelpers.ConvertToBool((shVal.Cells[40 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        for (int rowidx = 220 + start_GDM; rowidx < 234 + start_GDM; rowidx++)
                        {
                            // The empty branch skips the listed rows, leaving their lock state as
                            // it was.
                            if (rowidx==224+start_GDM||rowidx==225+start_GDM || rowidx==226+start_GDM || rowidx==233+start_GDM)
                            {
                            }
                            else
                            {
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int rowidx = 175 + start_GDM; rowidx < 234 + start_GDM; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int rowidx = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[11].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                    }
                    // Inside the outer branch this runs only when the row-42 flag is the one that
                    // is set. The same rows are unlocked instead, chosen V cells are tied to
                    // column AN, and table 11 rows open in D, M and N while R stays locked.
                    if (!ConvertHelpers.ConvertToBool((shVal.Cells[40 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        for (int rowidx = 220 + start_GDM; rowidx < 234 + start_GDM; rowidx++)
                        {
                            if (rowidx==224+start_GDM||rowidx==225+start_GDM||rowidx==226+start_GDM||rowidx==233+start_GDM)
                            {
                            }
                            else
                            {
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }

                        // Only the rows in the list below are changed. The other V cells between
                        // rows 175 and 233 keep their current formula and lock state.
                        for (int rowidx = 175 + start_GDM; rowidx < 234 + start_GDM; rowidx++)
                        {
                            if (rowidx==175 + start_GDM || rowidx==176 + start_GDM || rowidx==190 + start_GDM || rowidx==191 + start_GDM || rowidx==206 + start_GDM || rowidx==211 + start_GDM || rowidx==219 + start_GDM || rowidx==225 + start_GDM || rowidx==226 + start_GDM || rowidx==227 + start_GDM || rowidx==233 + start_GDM)
                            {
                                // V takes its value from column AN on the same row. Formula text
                                // uses one-based rows, so rowidx + 1 is written; with start_GDM =
                                // 0, zero-based row 175 gets "AN176".
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (rowidx + 1).ToString();
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        for (int rowidx = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[11].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                        }
                    }
                }
                else
                {
                    // Neither mode flag is set. The anonymous object only carries the path of the
                    // ct06 static cell, which is looked up further down.
                    var so = new
                    {
                        pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06"
                    };
                    // Row 59 after start_Dau_ky_a is opened in H and R in this branch only.
                    shVal.Cells[59 + start_Dau_ky_a, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                    shVal.Cells[59 + start_Dau_ky_a, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                    HTKKCMCCellInfo cellCt12Dong1_3_4 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    HTKKCMCCellInfo cellct12Dong2 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                    // Tables 1 to 8 again, now with every input column unlocked and the row
                    // formulas put back.
                    for (int i = 1; i < 9; i++)
                    {
                        for (int j = shInfo.Tables[i].Location.DataLocationTemplateRowStart - 1; j < shInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[i].RowsValues.Count; j++)
                        {
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            // Formula references are one-based, so row j is written as j + 1. For
                            // j = 9 the row gets M = "J10-H10", Y = "V10-R10" and AF =
                            // "ABS(M10)+ABS(Y10)". AF therefore holds the sum of the two absolute
                            // differences.
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (j + 1).ToString());
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (j + 1).ToString());
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (j + 1).ToString());
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            shVal.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }

                    }

                    // Rows 106 to 113 after the VI offset are opened for M, N and R, except rows
                    // 109 and 111, which get subtraction formulas in V below.
                    for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 114 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                    {
                        if (rowidx == 109 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 111 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI)
                        {
                        }
                        else
                        {

                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                    }

                    // The ct06 path must exist in StaticCells. If FirstOrDefault finds nothing,
                    // ct6 is null, reading ct6.CellTemplate below throws, and the catch ends the
                    // pass.
                    HTKKCMCCellInfo ct6 = shInfo.StaticCells.FirstOrDefault(delegate (HTKKCMCCellInfo info)
                    {
                        return info.Path.Equals(so.pathCt6);
                    });

                    // Sets V formulas for rows 106 to 113 after the VI offset. Each V cell is
                    // locked except the one on ct06's template row, found by comparing
                    // CellTemplate.RowIndex minus one with the zero-based rowidx.
                    for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 114 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                    {
                        if (rowidx == 109 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI)
                        {
                            // With an offset of 0, zero-based row 109 is sheet row 110 and gets
                            // "V107-V109", which is sheet row 107 minus sheet row 109.
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = string.Format("V{0}-V{1}", (rowidx - 2).ToString(), rowidx.ToString());
                            if (rowidx != ct6.CellTemplate.RowIndex - 1) shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (rowidx == 111 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI)
                        {
                            // With an offset of 0, zero-based row 111 is sheet row 112 and gets
                            // "V110-V111", the two sheet rows directly above it.
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = string.Format("V{0}-V{1}", (rowidx - 1).ToString(), rowidx.ToString());
                            if (rowidx != ct6.CellTemplate.RowIndex - 1) shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                        }
                        else
                        {
                            // Every other row sums its own M, N and R; for example, zero-based row
                            // 106 gets "M107+N107+R107".
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = string.Format("M{0}+N{0}+R{0}", (rowidx + 1).ToString());
                            if (rowidx != ct6.CellTemplate.RowIndex - 1) shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                        }
                    }
                    // Of rows 121 to 132 after the VI offset, only rows 121 to 125 and row 131
                    // change: their V mirrors column AN and is locked.
                    for (int rowidx = 121 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 133 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                    {
                        if (rowidx == 121 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 122 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 123 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 124 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 125 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 131 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (rowidx + 1).ToString();
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Table 9 rows are opened in D, M and N, with R and V locked.
                    for (int rowidx = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[9].RowsValues.Count; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                    }
                    // The GDM block gets the same layout as in the row-42 case. M, N and R open
                    // outside the skipped rows, the listed V cells are tied to AN, and table 11
                    // opens in D, M and N.
                    for (int rowidx = 220 + start_GDM; rowidx < 234 + start_GDM; rowidx++)
                    {
                        if (rowidx == 224 + start_GDM || rowidx == 225 + start_GDM || rowidx == 226 + start_GDM || rowidx == 233 + start_GDM)
                        {
                        }
                        else
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                    }
                    for (int rowidx = 175 + start_GDM; rowidx < 234 + start_GDM; rowidx++)
                    {
                        if (rowidx == 175 + start_GDM || rowidx == 176 + start_GDM || rowidx == 190 + start_GDM || rowidx == 191 + start_GDM || rowidx == 206 + start_GDM || rowidx == 211 + start_GDM || rowidx == 219 + start_GDM || rowidx == 225 + start_GDM || rowidx == 226 + start_GDM || rowidx == 227 + start_GDM || rowidx == 233 + start_GDM)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (rowidx + 1).ToString();
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    for (int rowidx = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[11].RowsValues.Count; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                    }
                }
                // The remaining blocks run after the mode branches and set only column N, so they
                // override the N lock state set above. The X_102 flag at row 100 after the VI
                // offset locks N on rows 106 to 113 (except 109 and 111), on rows 126 to 131, and
                // on all of table 9.
                if (ConvertHelpers.ConvertToBool((shVal.Cells[100 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI, GeneralFunctions.ArrayCellId("X_102")[0]].Value)))
                {
                    for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 114 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                    {
                        if (rowidx == 109 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 111 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI) { }
                        else
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int rowidx = 126 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 132 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                    {

                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (int rowidx = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[9].RowsValues.Count; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }
                }
                else
                {
                    // When X_102 is clear but a mode flag is set, N stays locked on rows 106 to
                    // 113 and on table 9. Rows 126 to 131 keep whatever state the mode branches
                    // gave them.
                    if (ConvertHelpers.ConvertToBool((shVal.Cells[40 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        ||
                    ConvertHelpers.ConvertToBool((shVal.Cells[42 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 114 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {
                            if (rowidx == 109 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 111 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI) { }
                            else
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int rowidx = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[9].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }

                    }
                    else
                    {
                        // When no flag at all is set, N is unlocked on all three ranges.
                        for (int rowidx = 106 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 114 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {
                            if (rowidx == 109 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI || rowidx == 111 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI) { }
                            else
                                shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int rowidx = 126 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx < 132 + start_Von_uudai_chuyen_sang_khong_uu_dai_VI; rowidx++)
                        {

                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int rowidx = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[9].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }
                    }
                }
                // The X_141 flag at row 139 after the VII offset locks N on rows 145 to 159,
                // except rows 147, 150 and 156, and on every row of table 10. When the flag is
                // clear, the same cells are unlocked.
                if (ConvertHelpers.ConvertToBool((shVal.Cells[139 + start_Thue_chi_tra_thay_cho_NN_VII, GeneralFunctions.ArrayCellId("X_141")[0]].Value)))
                {
                    for (int rowidx = 145 + start_Thue_chi_tra_thay_cho_NN_VII; rowidx < 160 + start_Thue_chi_tra_thay_cho_NN_VII; rowidx++)
                    {
                        if (rowidx == 147 + start_Thue_chi_tra_thay_cho_NN_VII || rowidx == 150 + start_Thue_chi_tra_thay_cho_NN_VII || rowidx == 156 + start_Thue_chi_tra_thay_cho_NN_VII) { }
                        else
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (int rowidx = shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[10].RowsValues.Count; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }
                }
                else
                {
                    for (int rowidx = 145 + start_Thue_chi_tra_thay_cho_NN_VII; rowidx < 160 + start_Thue_chi_tra_thay_cho_NN_VII; rowidx++)
                    {
                        if (rowidx == 147 + start_Thue_chi_tra_thay_cho_NN_VII || rowidx == 150 + start_Thue_chi_tra_thay_cho_NN_VII || rowidx == 156 + start_Thue_chi_tra_thay_cho_NN_VII) { }
                        else
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }

                    for (int rowidx = shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[10].RowsValues.Count; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                    }
                }
                // The X_171 flag at row 169 after start_GDM controls N on rows 220 to 223, rows
                // 228 to 232 and table 11. When it is clear, N stays locked if the row-40 mode
                // flag is set and is unlocked otherwise. Either way this overrides the N state the
                // GDM loops in the branches above set on those rows.
                if (ConvertHelpers.ConvertToBool((shVal.Cells[169 + start_GDM, GeneralFunctions.ArrayCellId("X_171")[0]].Value)))
                {
                    for (int rowidx = 220 + start_GDM; rowidx < 224 + start_GDM; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int rowidx = 228 + start_GDM; rowidx < 233 + start_GDM; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (int rowidx = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[11].RowsValues.Count; rowidx++)
                    {
                        shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }
                }
                else
                {
                    if (ConvertHelpers.ConvertToBool((shVal.Cells[40 + start_Dau_ky_a, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        for (int rowidx = 220 + start_GDM; rowidx < 224 + start_GDM; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int rowidx = 228 + start_GDM; rowidx < 233 + start_GDM; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int rowidx = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[11].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }
                    }
                    else
                    {
                        for (int rowidx = 220 + start_GDM; rowidx < 224 + start_GDM; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int rowidx = 228 + start_GDM; rowidx < 233 + start_GDM; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int rowidx = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowidx < shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + shInfo.Tables[11].RowsValues.Count; rowidx++)
                        {
                            shVal.Cells[rowidx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name and not rethrown; this includes
                // a table or row index out of range or a missing ct06 cell. Cells changed before
                // the failure keep their new state.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
