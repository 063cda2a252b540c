/*
 * Handles a click on a checkbox cell of sheet 20 of the spreadsheet. It keeps related checkboxes
 * mutually exclusive, then locks, unlocks, zeroes or rewrites formulas in the input cells that
 * depend on them. ButtonClick_20 first turns the row counts of the sheet's dynamic tables into row
 * offsets, because every fixed row it touches is a constant plus one of those offsets. It then
 * runs a fixed series of independent if-blocks, each keyed on the clicked row and column. They run
 * in order, so later blocks read cell values that earlier blocks may already have changed. Layout
 * is suspended for the whole pass and resumed in finally, and any exception is logged rather than
 * rethrown.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Reacts to one click at (idxRow, idxCol), which are compared against the same row and
        /// column indices that are passed to sheetToKhai.Cells. ToKhaiInfo supplies the sheet's
        /// table row counts, table locations and static cells. Several blocks may fire for one
        /// click. A block fires only when the clicked row equals its offset-adjusted row and the
        /// clicked column equals the column that element 0 of GeneralFunctions.ArrayCellId returns
        /// for the named cell.
        /// </summary>
        public void ButtonClick_20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The same index selects both the spread sheet and its HTKKCMCSheetInfo, so the
                // two collections must list this declaration sheet at the same position.
                int sheetIndex = 20;
                // SuspendLayout is called inside the try, so the finally block pairs it with
                // ResumeLayout even when a lookup or cell access below throws.
                winFpSpread.SuspendLayout();
                SheetView sheetToKhai = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // Table 0 contributes its full row count, unlike every later table, which
                // contributes its count minus one. For example, if table 0 holds 1 row, the fixed
                // rows written as 38 + rowShiftTable0 land on index 39.
                int rowShiftTable0 = sheetInfo.Tables[0].RowsValues.Count;
                // Each later offset chains from the previous one and adds the table's row count
                // minus one, so a table with a single row shifts nothing further. For example,
                // with rowShiftTable0 = 1 and table 1 holding 3 rows, this gives 1 + 3 - 1 = 3.
                int rowPPBHDoanhNghiepApDungXuatKhau = (rowShiftTable0 + sheetInfo.Tables[1].RowsValues.Count) - 1;
                int rowShiftTable2 = (rowPPBHDoanhNghiepApDungXuatKhau + sheetInfo.Tables[2].RowsValues.Count) - 1;
                // These offsets are built only by chaining, one per table from 3 to 8. Their only
                // role here is to carry the row growth of those tables into the three offsets that
                // are used directly further down.
                int rowNoChuyenTiep = (rowShiftTable2 + sheetInfo.Tables[3].RowsValues.Count) - 1;
                int rowBangDieuChinhChiTieuDuocGiamChoDoanhNghiepApDungXK = (rowNoChuyenTiep + sheetInfo.Tables[4].RowsValues.Count) - 1;
                int rowTNCTApdungThueSuatXKdoanhNghiepApDungXuatKhau = (rowBangDieuChinhChiTieuDuocGiamChoDoanhNghiepApDungXK + sheetInfo.Tables[5].RowsValues.Count) - 1;
                int rowBangPhanBoApdungThueSuatXKdoanhNghiepApDungXuatKhau = (rowTNCTApdungThueSuatXKdoanhNghiepApDungXuatKhau + sheetInfo.Tables[6].RowsValues.Count) - 1;
                int rowBangDieuChinhThueThuNhapDoanhNghiepDuocGiamKhoDoanhNghiepApDungXuatKhau = (rowBangPhanBoApdungThueSuatXKdoanhNghiepApDungXuatKhau + sheetInfo.Tables[7].RowsValues.Count) - 1;
                // Base for the rows at offsets 100 to 132 (the X_102/U_102 pair and the M, N, R
                // and V blocks that follow them). It absorbs the growth of tables 0 through 8.
                int rowHoanNhapDoanhNghiepApDungXuatKhau = (rowBangDieuChinhThueThuNhapDoanhNghiepDuocGiamKhoDoanhNghiepApDungXuatKhau + sheetInfo.Tables[8].RowsValues.Count) - 1;
                // Base for the X_141/U_141 pair at offset 139 and the N cells at offsets 145 to
                // 159. It additionally absorbs the growth of table 9.
                int rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau = (rowHoanNhapDoanhNghiepApDungXuatKhau + sheetInfo.Tables[9].RowsValues.Count) - 1;
                // Base for the X_171/U_171 pair at offset 169 and for the rows at offsets 175 to
                // 233. It additionally absorbs the growth of table 10.
                int rowNoChuyenDoanhNghiepApDungXuatKhau = (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + sheetInfo.Tables[10].RowsValues.Count) - 1;
                // A click on N_40 copies its new checked state into the cell one row above in the
                // same column. ConvertToBool reads whatever the checkbox cell holds, so the copied
                // value is always a plain bool.
                if (((idxRow == (38 + rowShiftTable0)) && (idxCol == GeneralFunctions.ArrayCellId("N_40")[0])) ? true : false)
                {
                    bool checkedN40 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    sheetToKhai.Cells[37 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = checkedN40;
                }
                // A click on any of rows 40 to 45 in the N_44 column recomputes N_41 (row 39) as a
                // summary of the six checkboxes N_42 to N_47. This block runs before the exclusion
                // blocks below, so it sees the states from just after the click and before they
                // clear anything.
                if ((((idxRow == (42 + rowShiftTable0)) || (idxRow == (41 + rowShiftTable0)) || ((idxRow == (40 + rowShiftTable0)) || (idxRow == (43 + rowShiftTable0)) || (idxRow == (44 + rowShiftTable0)) || (idxRow == (45 + rowShiftTable0)))) && (idxCol == GeneralFunctions.ArrayCellId("N_44")[0])))
                {
                    bool checkedN42 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    bool checkedN43 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    bool checkedN44 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    bool checkedN45 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[43 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    bool checkedN46 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[44 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    bool checkedN47 = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[45 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    // True when at least one of the six boxes is checked. For example, if only
                    // N_46 is ticked, N_41 becomes true; if the last ticked box is unticked, N_41
                    // drops back to false.
                    bool anyChecked = checkedN42 || (checkedN43 || checkedN44) || (checkedN45 || checkedN46 || checkedN47);
                    sheetToKhai.Cells[39 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_41")[0]].Value = anyChecked || checkedN47;
                }
                // Runs after the copy above, so the row-37 cell already mirrors N_40 when
                // HideSectionIIIIVDecree132 receives the N_40 position, the sheet and the shift.
                if (((idxRow == (38 + rowShiftTable0)) && (idxCol == GeneralFunctions.ArrayCellId("N_40")[0])) ? true : false)
                {
                    HideSectionIIIIVDecree132(38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0], sheetToKhai, rowShiftTable0);
                }
                // Checking N_40 excludes every other option. N_41 and N_42 to N_47 are all
                // cleared, which also undoes any N_41 summary set by the earlier block. Unchecking
                // N_40 leaves the others as they are.
                if ((((idxRow == (38 + rowShiftTable0)) && (idxCol == GeneralFunctions.ArrayCellId("N_40")[0])) ? true : false) && ConvertHelpers.ConvertToBool(sheetToKhai.Cells[38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    sheetToKhai.Cells[39 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                    sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                    sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                    sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                    sheetToKhai.Cells[43 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                    sheetToKhai.Cells[44 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                    sheetToKhai.Cells[45 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                }
                // Checking N_42 clears N_39, N_40 and N_43 to N_47, leaving N_42 as the only
                // selected option apart from the N_41 summary. Unchecking N_42 does nothing here.
                if (((idxRow == (40 + rowShiftTable0)) && (idxCol == GeneralFunctions.ArrayCellId("N_42")[0])) ? true : false)
                {
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        sheetToKhai.Cells[37 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetToKhai.Cells[38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetToKhai.Cells[43 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetToKhai.Cells[44 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetToKhai.Cells[45 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        // Called only after the unchecks, so the N_40 cell it is pointed at
                        // already reads false.
                        HideSectionIIIIVDecree132(38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0], sheetToKhai, rowShiftTable0);
                    }
                }
                // Checking N_43 clears N_42, N_39, N_40 and N_44 to N_47. It follows the same
                // pattern as N_42, so the two options never stay checked together after a click.
                if (((idxRow == (41 + rowShiftTable0)) && (idxCol == GeneralFunctions.ArrayCellId("N_43")[0])) ? true : false)
                {
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetToKhai.Cells[37 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetToKhai.Cells[38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetToKhai.Cells[43 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetToKhai.Cells[44 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetToKhai.Cells[45 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        HideSectionIIIIVDecree132(38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0], sheetToKhai, rowShiftTable0);
                    }
                }
                // N_44 acts as a parent for N_45 to N_47. Checking it clears the sibling options
                // N_42, N_43, N_39 and N_40 but keeps its sub-options. Unchecking it clears the
                // sub-options instead.
                if (((idxRow == (42 + rowShiftTable0)) && (idxCol == GeneralFunctions.ArrayCellId("N_44")[0])) ? true : false)
                {
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetToKhai.Cells[37 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetToKhai.Cells[38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        HideSectionIIIIVDecree132(38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0], sheetToKhai, rowShiftTable0);
                    }
                    else
                    {
                        // Uncheck path: the three sub-options go false. N_41 is then rebuilt from
                        // N_42 and N_43 alone, because N_44 and its sub-options are now all false.
                        // For example, if N_43 is still ticked, N_41 stays true.
                        sheetToKhai.Cells[43 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetToKhai.Cells[44 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetToKhai.Cells[45 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        sheetToKhai.Cells[39 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }
                // A click on rows 43 to 45 in the N_44 column concerns the sub-options. If any of
                // N_45, N_46 or N_47 is now checked, the parent N_44 is forced on and the
                // competing options are cleared. If all three are unchecked, nothing changes here.
                if ((((idxRow == (43 + rowShiftTable0)) || (idxRow == (44 + rowShiftTable0)) || (idxRow == (45 + rowShiftTable0))) && (idxCol == GeneralFunctions.ArrayCellId("N_44")[0])) ? true : false)
                {
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[43 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_45")[0]].Value) || (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[44 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_46")[0]].Value) || ConvertHelpers.ConvertToBool(sheetToKhai.Cells[45 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_47")[0]].Value)))
                    {
                        sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetToKhai.Cells[41 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetToKhai.Cells[37 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetToKhai.Cells[38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Setting N_44 to true here, before the next block, means the row-42 check
                        // in that block already sees the parent as selected.
                        sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        HideSectionIIIIVDecree132(38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0], sheetToKhai, rowShiftTable0);
                    }
                }
                // Any click on rows 38 to 45 in the N_44 column rebuilds the dependent sections.
                // ClearDataSectionIIIIVDecree132 runs first, and then one of two large branches
                // reconfigures the cells. The branch depends on whether N_42, or the row-42 cell
                // read through the N_42 column, is now checked.
                if ((((idxRow >= (38 + rowShiftTable0)) && (idxRow <= (45 + rowShiftTable0))) && (idxCol == GeneralFunctions.ArrayCellId("N_44")[0])) ? true : false)
                {
                    ClearDataSectionIIIIVDecree132(38 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_40")[0], sheetToKhai, rowShiftTable0, ToKhaiInfo);
                    // iRow is reused below, first as a table index from 1 to 8 and then as a sheet
                    // row index in each while loop. Every loop resets it before use.
                    int iRow = 0;
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // List.Find returns null when no static cell has this path. The
                        // CellTemplate access on the next lines would then throw, the catch below
                        // would log it, and the rest of this click would be skipped while layout
                        // is still resumed.
                        HTKKCMCCellInfo cellRow1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo cellRow2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        // Row 60 + shift in columns AG to AJ sums the same column of the two
                        // static rows. Their CellTemplate.RowIndex values are written straight
                        // into the formula text as row numbers.
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        // Tables 1 to 8 share one column layout, so each of their data rows is
                        // reconfigured in the same way. Table 0 and tables 9 onward are not
                        // touched by this loop.
                        for (iRow = 1; iRow < 9; iRow++)
                        {
                            // Data rows run from DataLocationTemplateRowStart - 1 for
                            // RowsValues.Count rows. For example, a start of 12 with 3 rows covers
                            // indices 11, 12 and 13. An empty table is skipped by the loop test.
                            for (int tableRow = sheetInfo.Tables[iRow].Location.DataLocationTemplateRowStart - 1; tableRow < ((sheetInfo.Tables[iRow].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[iRow].RowsValues.Count); tableRow++)
                            {
                                // In this mode H, R and AG to AK stay editable. J, N, V and AB are
                                // locked, and the difference formulas in M, Y and AF are removed.
                                // The else branch below reverses exactly these settings.
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        // This part applies only when the click itself was on N_42. A click
                        // elsewhere in rows 38 to 45 that leaves N_42 checked skips this part and
                        // the one at row 228.
                        if ((ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && (idxRow == (40 + rowShiftTable0))) ? true : false)
                        {
                            // Rows at offsets 106 to 122 from rowHoanNhapDoanhNghiepApDungXuatKhau
                            // lose their M, N and R formulas and are locked. Offsets 109 and 111
                            // are left alone, and the else branch gives those two rows
                            // V-difference formulas.
                            iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                            while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 123))
                            {
                                if ((iRow != (rowHoanNhapDoanhNghiepApDungXuatKhau + 109)) && (iRow != (rowHoanNhapDoanhNghiepApDungXuatKhau + 111)))
                                {
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                }
                                iRow++;
                            }
                            // The V column over offsets 106 to 131 becomes a plain editable input
                            // with no formula. This covers a longer range than the M, N and R loop
                            // above, which stops before 123.
                            iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                            while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 132))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                iRow++;
                            }
                            // Every table 9 data row has D cleared to an empty string and its M,
                            // N, R and V values set to 0. All five cells are locked, so the table
                            // cannot be filled in under N_42.
                            iRow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                            while (iRow < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                iRow++;
                            }
                        }
                        // The N_44 variant fires when N_44 is checked and the click was on row 42
                        // to 45, which includes clicks on the sub-options. It differs from the
                        // N_42 variant only in which rows and table 9 cells it treats.
                        if ((ConvertHelpers.ConvertToBool(sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_44")[0]].Value) && ((((idxRow == (42 + rowShiftTable0)) || (idxRow == (43 + rowShiftTable0))) || (idxRow == (44 + rowShiftTable0))) || (idxRow == (45 + rowShiftTable0)))) ? true : false)
                        {
                            // Unlike the N_42 variant, no offsets are skipped here, so rows 109
                            // and 111 are also stripped of their M, N and R formulas and locked.
                            iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                            while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 123))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                iRow++;
                            }
                            iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                            // Same V treatment as under N_42: offsets 106 to 131 become editable
                            // inputs without formulas.
                            while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 132))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                iRow++;
                            }
                            // Table 9 stays partly usable under N_44. D and V remain editable and
                            // keep their contents, while M, N and R are zeroed and locked.
                            iRow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                            while (iRow < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                iRow++;
                            }
                        }
                        // Same condition as the block at row 155, but this part acts on the rows
                        // based at rowNoChuyenDoanhNghiepApDungXuatKhau and on table 11.
                        if ((ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && (idxRow == (40 + rowShiftTable0))) ? true : false)
                        {
                            iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 220;
                            while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 234))
                            {
                                // Offsets 224, 225, 226 and 233 are excluded, so those rows keep
                                // their M, N and R state. The else branch gives V at 225, 226 and
                                // 233 an AN formula, which suggests the excluded rows are computed
                                // rows.
                                if ((((iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 224)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 225))) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 226)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 233))) ? false : true)
                                {
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                                iRow++;
                            }
                            // V over offsets 175 to 233 becomes editable with its formula removed.
                            // This covers rows that the else branch would otherwise link to column
                            // AN.
                            iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 175;
                            while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 234))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                iRow++;
                            }
                            // Table 11 is emptied and fully locked under N_42: D becomes an empty
                            // string, and M, N and R become 0.
                            iRow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                            while (iRow < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                iRow++;
                            }
                        }
                        // Runs whenever N_42 is unchecked inside this branch, which means the
                        // row-42 cell chose the branch. Unlike the two N_42 parts, it does not
                        // depend on which row was clicked.
                        if (!ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 220;
                            while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 234))
                            {
                                // Offsets 220 to 232, except 224 to 226, reopen M, N and R for
                                // entry. Each cell is reset to 0 first, so values typed under an
                                // earlier mode do not survive the switch.
                                if ((((iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 224)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 225))) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 226)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 233))) ? false : true)
                                {
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                }
                                iRow++;
                            }
                            iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 175;
                            while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 234))
                            {
                                // Only these eleven offsets get a V formula. Each one points at
                                // column AN of the same row, using the index plus one as in every
                                // formula here. For example, with
                                // rowNoChuyenDoanhNghiepApDungXuatKhau at 0, index 175 gets the
                                // formula AN176.
                                if ((iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 175)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 176)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 190)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 191)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 206)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 211)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 219)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 225)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 226)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 227)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 233)))
                                {
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (iRow + 1).ToString();
                                    sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                iRow++;
                            }
                            // Table 11 becomes editable in D, M and N. R is pinned to 0 and
                            // locked, and existing D, M and N values are kept rather than cleared.
                            iRow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                            while (iRow < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                iRow++;
                            }
                        }
                    }
                    else
                    {
                        // Neither option is checked, so the normal layout is restored. The H and R
                        // cells of row 59 + shift are unlocked, a step the checked branch does not
                        // take.
                        sheetToKhai.Cells[59 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sheetToKhai.Cells[59 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        HTKKCMCCellInfo cellRow1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        HTKKCMCCellInfo cellRow2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        sheetToKhai.Cells[60 + rowShiftTable0, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(cellRow1.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellRow2.CellTemplate.RowIndex, ""));
                        // This restores the tables 1 to 8 layout that the checked branch stripped.
                        // J, N, V and AB are unlocked, and the M, Y and AF formulas are rebuilt
                        // for each data row.
                        for (iRow = 1; iRow < 9; iRow++)
                        {
                            for (int tableRow = sheetInfo.Tables[iRow].Location.DataLocationTemplateRowStart - 1; tableRow < ((sheetInfo.Tables[iRow].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[iRow].RowsValues.Count); tableRow++)
                            {
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                // The formula row is the zero-based index plus one. For example,
                                // index 11 gets J12-H12, so M holds J minus H of its own row.
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (tableRow + 1).ToString());
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                // Y mirrors M for the second pair of columns, computing V minus R
                                // of the same row.
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (tableRow + 1).ToString());
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                // AF adds the absolute sizes of both differences, so a change of
                                // -5 in M and +3 in Y gives 8.
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (tableRow + 1).ToString());
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sheetToKhai.Cells[tableRow, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        // Offsets 106 to 113, except 109 and 111, reopen M, N and R. Only this
                        // shorter range is restored, while the checked modes lock up to offset
                        // 122.
                        iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 114))
                        {
                            if (((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 109)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 111))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                            iRow++;
                        }
                        // V over offsets 106 to 113 is locked and rebuilt as a formula. Rows 109
                        // and 111 get differences, and every other row gets the sum of its own M,
                        // N and R.
                        iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 114))
                        {
                            if ((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 109)) ? true : false)
                            {
                                // These references are not shifted by one. With
                                // rowHoanNhapDoanhNghiepApDungXuatKhau at 0, index 109 gets
                                // V107-V109, which by the plus-one convention used for M+N+R names
                                // the rows at indices 106 and 108.
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = string.Format("V{0}-V{1}", iRow - 2, iRow);
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 111)) ? true : false)
                            {
                                // With the same base of 0, index 111 gets V110-V111, which under
                                // the same convention names the rows at indices 109 and 110. Row
                                // 111 therefore subtracts row 110 from the row 109 result.
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = string.Format("V{0}-V{1}", iRow - 1, iRow);
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // For example, index 106 gets M107+N107+R107, the sum of its own
                                // three cells.
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = string.Format("M{0}+N{0}+R{0}", iRow + 1);
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            iRow++;
                        }
                        // Offsets 121 to 125 and 131 take V from column AN of the same row and are
                        // locked. Offsets 126 to 130 are not touched in this branch.
                        iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 121;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 133))
                        {
                            if ((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 121)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 122)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 123)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 124)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 125)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 131)))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (iRow + 1).ToString();
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            iRow++;
                        }
                        // Table 9 reopens D, M and N for entry and keeps their values. R and V are
                        // forced to 0 and locked.
                        iRow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            iRow++;
                        }
                        // These are the same offsets, 220 to 232 except 224 to 226, that the
                        // unchecked-N_42 part above reopens. Here they are likewise reset to 0 and
                        // made editable.
                        iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 220;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 234))
                        {
                            if ((((iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 224)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 225))) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 226)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 233))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                            iRow++;
                        }
                        // This restores the eleven AN-linked V formulas that the N_42 mode
                        // removed, at the same offsets as in the unchecked-N_42 part.
                        iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 175;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 234))
                        {
                            if ((iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 175)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 176)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 190)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 191)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 206)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 211)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 219)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 225)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 226)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 227)) || (iRow == (rowNoChuyenDoanhNghiepApDungXuatKhau + 233)))
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (iRow + 1).ToString();
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            iRow++;
                        }
                        // Unlike the unchecked-N_42 part, this also clears table 11's D, M and N
                        // values. The rows start empty and editable, while R stays 0 and locked.
                        iRow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            iRow++;
                        }
                    }
                }
                // X_102 and U_102 at offset 100 behave like a radio pair. Checking one unchecks
                // the other, while unchecking one leaves the other as it is. ToBoolOrDefault
                // treats an unreadable value as false, so an empty cell never clears its partner.
                if (((idxRow == (100 + rowHoanNhapDoanhNghiepApDungXuatKhau)) && ((idxCol == GeneralFunctions.ArrayCellId("X_102")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))) ? true : false)
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                        {
                            sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                        }
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                        {
                            sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                        }
                    }
                }
                // This is the same either-or rule for X_141 and U_141, on the row at offset 139
                // from rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau.
                if (((idxRow == (139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau)) && ((idxCol == GeneralFunctions.ArrayCellId("X_141")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))) ? true : false)
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false))
                        {
                            sheetToKhai.Cells[139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                        }
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false))
                        {
                            sheetToKhai.Cells[139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                        }
                    }
                }
                // This is the same either-or rule for X_171 and U_171, on the row at offset 169
                // from rowNoChuyenDoanhNghiepApDungXuatKhau.
                if (((idxRow == (169 + rowNoChuyenDoanhNghiepApDungXuatKhau)) && ((idxCol == GeneralFunctions.ArrayCellId("X_171")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))) ? true : false)
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[169 + rowNoChuyenDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false))
                        {
                            sheetToKhai.Cells[169 + rowNoChuyenDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                        }
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[169 + rowNoChuyenDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false))
                        {
                            sheetToKhai.Cells[169 + rowNoChuyenDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                        }
                    }
                }
                // The same X_102/U_102 click is handled again here. After the exclusion, the N
                // column of the related rows is locked or unlocked depending on X_102 and on the
                // N_42 options.
                if (((idxRow == (100 + rowHoanNhapDoanhNghiepApDungXuatKhau)) && ((idxCol == GeneralFunctions.ArrayCellId("X_102")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))) ? true : false)
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                        {
                            sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                        }
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                        {
                            sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                        }
                    }
                    // X_102 checked zeroes and locks N at offsets 106 to 113 except 109 and 111,
                    // at offsets 126 to 131, and in every table 9 row.
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[100 + rowHoanNhapDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        int iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 114))
                        {
                            if (((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 109)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 111))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            iRow++;
                        }
                        iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 126;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 132))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                    }
                    else if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetToKhai.Cells[42 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // With X_102 unchecked but N_42 or the row-42 cell checked, N is still
                        // zeroed and locked at offsets 106 to 113 and in table 9. Offsets 126 to
                        // 131 are left as they were.
                        int iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 114))
                        {
                            if (((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 109)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 111))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                    }
                    else
                    {
                        // With no reason left to freeze N, the same three ranges are unlocked.
                        // Their values are kept rather than reset, so a 0 written by an earlier
                        // lock stays until the user edits it.
                        int iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 106;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 114))
                        {
                            if (((iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 109)) || (iRow == (rowHoanNhapDoanhNghiepApDungXuatKhau + 111))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            iRow++;
                        }
                        iRow = rowHoanNhapDoanhNghiepApDungXuatKhau + 126;
                        while (iRow < (rowHoanNhapDoanhNghiepApDungXuatKhau + 132))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[9].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            iRow++;
                        }
                    }
                }
                // X_141 decides whether N is frozen in the section based at
                // rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau and in table 10. This runs after
                // the exclusion block above, so X_141 already reflects that rule.
                if (((idxRow == (139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau)) && ((idxCol == GeneralFunctions.ArrayCellId("X_141")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))) ? true : false)
                {
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[139 + rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        int iRow = rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 145;
                        while (iRow < (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 160))
                        {
                            // Offsets 147, 150 and 156 are excluded from the N changes in both
                            // branches. Every other row from 145 to 159 is zeroed and locked when
                            // X_141 is checked.
                            if ((((iRow == (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 147)) || (iRow == (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 150))) || (iRow == (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 156))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            iRow++;
                        }
                        // Table 10's data rows have N zeroed and locked as well. Like the earlier
                        // row loops, the range follows the table's current row count.
                        iRow = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[10].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                    }
                    else
                    {
                        // Unchecked X_141 unlocks the same N cells. Existing values are left as
                        // they are, so there is no reset to 0 here.
                        int iRow = rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 145;
                        while (iRow < (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 160))
                        {
                            if ((((iRow == (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 147)) || (iRow == (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 150))) || (iRow == (rowPhanBoThueTingXKdoanhNghiepApDungXuatKhau + 156))) ? false : true)
                            {
                                sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[10].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            iRow++;
                        }
                    }
                }
                // A click on X_171 or U_171 at offset 169 decides whether N is frozen at offsets
                // 220 to 223 and 228 to 232 and in table 11. Offsets 224 to 227 are never touched
                // by this block.
                if (((idxRow == (169 + rowNoChuyenDoanhNghiepApDungXuatKhau)) && ((idxCol == GeneralFunctions.ArrayCellId("X_171")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))) ? true : false)
                {
                    // When X_171 is checked, N is locked at 220 to 223 and 228 to 232 and in table
                    // 11. Under N_42 alone, table 11 N is locked without being zeroed.
                    if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[169 + rowNoChuyenDoanhNghiepApDungXuatKhau, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        int iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 220;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 224))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                        iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 228;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 233))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                    }
                    else if (ConvertHelpers.ConvertToBool(sheetToKhai.Cells[40 + rowShiftTable0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        int iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 220;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 224))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                        iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 228;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 233))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            iRow++;
                        }
                    }
                    else
                    {
                        // With neither X_171 nor N_42 checked, all three N ranges are reset to 0
                        // and unlocked. Any value entered while the section was frozen is
                        // therefore discarded when it reopens.
                        int iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 220;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 224))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            iRow++;
                        }
                        iRow = rowNoChuyenDoanhNghiepApDungXuatKhau + 228;
                        while (iRow < (rowNoChuyenDoanhNghiepApDungXuatKhau + 233))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            iRow++;
                        }
                        iRow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        while (iRow < ((sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + sheetInfo.Tables[11].RowsValues.Count))
                        {
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetToKhai.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            iRow++;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged under this method's name through reflection and then
                // swallowed, so a failing block stops the remaining blocks without the caller
                // seeing an error.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            finally
            {
                // Always runs, so the layout suspended at the start of the try is resumed on both
                // the normal and the failing path.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
