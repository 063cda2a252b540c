/*
 * Handles a click on sheet 20 of the spread by keeping the Mục III and Mục IV tick boxes
 * consistent with each other, then locking, unlocking, zeroing and rebuilding formulas in the
 * tables and fixed rows that depend on them, and on the three Bảng E tick pairs. Positions are not
 * fixed: each is a template row plus dongns or plus a cumulative offset (row_76, row_82, row_90)
 * built from the row counts of the sheet's template tables, so rows held by tables above push
 * everything below down. Each top-level block compares idxRow and idxCol with its own trigger
 * cell, and every block that matches runs in source order, so later blocks see the values written
 * by earlier ones. Layout is suspended for the whole pass, and any exception is logged and
 * swallowed, so changes made before it stay in place.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        #region Sự kiện

        /// <summary>
        /// Xử lý khi thay đổi ô chọn trên sheet 20 (Mục III, IV và Bảng E)
        /// </summary>
        public void ButtonClick_20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // All the work sits in one try, so a failure anywhere, such as a template cell that is
            // not found, ends the pass at that point and hands control to the catch and finally at
            // the end of the method.
            try
            {
                // Layout logic is held off before the first cell write and resumed in the finally,
                // so the many writes below are not laid out one by one.
                winFpSpread.SuspendLayout();
                // Index 20 selects both the spread tab and the matching entry in
                // ToKhaiInfo.SheetInfos, and the two must line up because metadata from one
                // locates cells on the other.
                const int nToKhai = 20;
                SheetView sheetView = winFpSpread.Sheets[nToKhai];
                // This metadata supplies the table row counts and start rows from which every
                // position below is computed.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[nToKhai];
                #region Mục iii, iv
                // Every Mục III/IV position is a fixed template row plus dongns, the row count of
                // Tables[0]. With 3 rows in Tables[0], the trigger row 38+dongns is zero-based row
                // 41.
                int dongns = sheetInfo.Tables[0].RowsValues.Count;
                // Each offset adds one more table's row count minus one to the previous offset, so
                // a table with exactly one row adds nothing. Example: Tables[0] = 3 and Tables[1]
                // = 1 give row_42 = 3 + 1 - 1 = 3, and Tables[2] = 2 then gives row_44 = 3 + 2 - 1
                // = 4. If every table from Tables[1] onward has one row, all the offsets equal
                // dongns.
                int row_42 = sheetInfo.Tables[0].RowsValues.Count + sheetInfo.Tables[1].RowsValues.Count - 1;
                int row_44 = row_42 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int row_48 = row_44 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int row_50 = row_48 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int row_52 = row_50 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int row_54 = row_52 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int row_56 = row_54 + sheetInfo.Tables[7].RowsValues.Count - 1;
                // row_76 anchors rows 100 to 132 past it, row_82 anchors rows 139 to 159, and
                // row_90 anchors rows 169 to 233 in the handlers below.
                int row_76 = row_56 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int row_82 = row_76 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int row_90 = row_82 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int row_94 = row_90 + sheetInfo.Tables[11].RowsValues.Count - 1;

                // Ticking or unticking N_40 on row 38+dongns copies its value into the same column
                // one row up. With dongns = 3, the click is on zero-based row 41 and the copy
                // lands on row 40.
                if (idxRow == 38 + dongns && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    bool isAnMuc3 = ConvertHelpers.ConvertToBool(sheetView.Cells[38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    sheetView.Cells[37 + dongns, GeneralFunctions.ArrayCellId("N_40")[0]].Value = isAnMuc3;
                }

                // A click on any of rows 40 to 45 in the N_44 column recomputes the row-39 box
                // from the six Mục IV boxes. Each box is read from its own row and column, from
                // N_42 on row 40 up to N_47 on row 45.
                if ((idxRow == 42 + dongns || idxRow == 41 + dongns ||
                    idxRow == 40 + dongns || idxRow == 43 + dongns ||
                    idxRow == 44 + dongns || idxRow == 45 + dongns) &&
                    idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    var isCheckAnMucIV = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    var isCheckAnMucIV_1 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    var isCheckAnMucIV_2 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    var isCheckAnMucIV_3 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        43 + dongns, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    var isCheckAnMucIV_4 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        44 + dongns, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    var isCheckAnMucIV_5 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        45 + dongns, GeneralFunctions.ArrayCellId("N_47")[0]].Value);

                    // Row 39 becomes ticked when at least one of the six is ticked and cleared
                    // when none is. This block runs only for the N_44 column; the row-42 untick
                    // branch and the row-38 clearing block below also write row 39.
                    sheetView.Cells[39 + dongns, GeneralFunctions.ArrayCellId("N_41")[0]].Value =
                        isCheckAnMucIV || isCheckAnMucIV_1 || isCheckAnMucIV_2 || isCheckAnMucIV_3 || isCheckAnMucIV_4 || isCheckAnMucIV_5 ? true : false;
                }
                // This has the same trigger as the copy above. It runs after the copy, so the
                // routine sees row 37 already updated. It runs before the clearing block below, so
                // it still sees the Mục IV boxes as they were.
                if (idxRow == 38 + dongns && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    AnMucIII_IV_ND132(38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0], sheetView, dongns);
                }
                // Ticking row 38 clears every box from row 39 to row 45, so Mục III and Mục IV
                // cannot both be ticked from this side. Unticking row 38 leaves those boxes as
                // they are.
                if (idxRow == 38 + dongns && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    var isCheckAnMucIII_39 = ConvertHelpers.ConvertToBool(sheetView.Cells[38 + dongns,
                                     GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    if (isCheckAnMucIII_39)
                    {
                        sheetView.Cells[39 + dongns, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                        sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetView.Cells[41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetView.Cells[43 + dongns, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetView.Cells[44 + dongns, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetView.Cells[45 + dongns, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // Ticking row 40 (N_42) clears Mục III on rows 37 and 38 and every other Mục IV
                // box on rows 41 to 45. It then reruns AnMucIII_IV_ND132 with the row-38 anchor,
                // not with the clicked cell.
                if (idxRow == 40 + dongns && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    var isCheckAnMucIV = ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    if (isCheckAnMucIV)
                    {
                        sheetView.Cells[37 + dongns, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetView.Cells[38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetView.Cells[41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetView.Cells[43 + dongns, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetView.Cells[44 + dongns, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetView.Cells[45 + dongns, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;

                        AnMucIII_IV_ND132(38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0], sheetView, dongns);
                    }
                }
                // Row 41 (N_43) follows the same rule as row 40. Ticking it clears rows 37, 38, 40
                // and 42 to 45, then reruns AnMucIII_IV_ND132 with the row-38 anchor.
                if (idxRow == 41 + dongns && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    var isCheckAnMucIV_1 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    if (isCheckAnMucIV_1)
                    {
                        sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetView.Cells[37 + dongns, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetView.Cells[38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetView.Cells[43 + dongns, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetView.Cells[44 + dongns, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetView.Cells[45 + dongns, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;

                        AnMucIII_IV_ND132(38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0], sheetView, dongns);
                    }
                }
                // Ticking row 42 (N_44) clears rows 37, 38, 40 and 41 but leaves rows 43 to 45,
                // which act as its sub-options and are handled by the next block.
                if (idxRow == 42 + dongns && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    var isCheckAnMucIV_2 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    if (isCheckAnMucIV_2)
                    {
                        sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetView.Cells[41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetView.Cells[37 + dongns, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetView.Cells[38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;

                        AnMucIII_IV_ND132(38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0], sheetView, dongns);
                    }
                    else
                    {
                        // Unticking row 42 also clears its sub-options on rows 43 to 45. The
                        // row-39 aggregate is then recomputed from rows 40 and 41 only, since rows
                        // 42 to 45 are now all false.
                        sheetView.Cells[43 + dongns, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetView.Cells[44 + dongns, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetView.Cells[45 + dongns, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        sheetView.Cells[39 + dongns, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetView.Cells[41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }
                // A click on rows 43 to 45, compared against the N_44 column, that leaves any of
                // them ticked clears rows 37, 38, 40 and 41 and forces row 42 on, so a sub-option
                // never stands without its parent. When all three are unticked, nothing here
                // changes.
                if ((idxRow == 43 + dongns || idxRow == 44 + dongns ||
                    idxRow == 45 + dongns) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    var isCheckAnMucIV_3 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        43 + dongns, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    var isCheckAnMucIV_4 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        44 + dongns, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    var isCheckAnMucIV_5 = ConvertHelpers.ConvertToBool(sheetView.Cells[
                        45 + dongns, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    if (isCheckAnMucIV_3 || isCheckAnMucIV_4 || isCheckAnMucIV_5)
                    {
                        sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetView.Cells[41 + dongns, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetView.Cells[37 + dongns, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetView.Cells[38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;

                        AnMucIII_IV_ND132(38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0], sheetView, dongns);
                    }
                }
                // For any click on rows 38 to 45 in the N_44 column, XoaDLIII_IV_ND132 runs first
                // with the row-38 anchor and ToKhaiInfo. The dependent tables are then set up from
                // the final box states, after every exclusivity rule above has been applied.
                if (idxRow >= (38 + dongns) && idxRow <= (45 + dongns) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    XoaDLIII_IV_ND132(38 + dongns, GeneralFunctions.ArrayCellId("N_40")[0], sheetView, dongns, ToKhaiInfo);

                    // The layout depends on whether row 40 or row 42 reads as ticked in the N_42
                    // column. Either one selects this locking branch; if neither is ticked, the
                    // restoring branch at the else runs instead.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Lấy value từ cột AG, AH, AI, AJ đến dòng 60+dongns
                        var cell_2 = sheetInfo.StaticCells.Find(cell =>
                                        cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        // Both static cells are found by their template path. If either lookup
                        // yields null, the RowIndex access below throws, the catch logs it, and
                        // every step after this point is skipped.
                        var cell_3 = sheetInfo.StaticCells.Find(cell =>
                                        cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        // Row 60+dongns gets one summing formula for each of columns AG to AJ,
                        // built from the two template row indexes inserted as they are, with no +1
                        // added. If those indexes are 75 and 76, AG gets AG75+AG76.
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));

                        // Tables 1 to 8 (i runs from 1 while below 9) are switched to a reduced
                        // mode. H, R and AG to AK stay editable; J, N, V and AB are locked; and
                        // the formulas in M, Y and AF are removed. The else branch further down
                        // undoes each of these changes.
                        for (var i = 1; i < 9; i++)
                        {
                            // A table's data rows start at its template start row minus one and
                            // run for RowsValues.Count rows. A start of 50 with 3 rows visits
                            // zero-based rows 49, 50 and 51, and an empty table visits none.
                            for (var j = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        var checkBangE = ConvertHelpers.ConvertToBool(sheetView.Cells[100 + row_76, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                        // Check AnMucIV_1 là tích
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + dongns)
                        {
                            // This runs only when row 40 is ticked and the click was on row 40.
                            // Rows 106 to 122 past row_76 lose their M, N and R formulas and are
                            // locked, except rows 109 and 111, which are skipped. With row_76 = 4,
                            // that covers zero-based rows 110 to 126 minus 113 and 115.
                            for (var i1 = 106 + row_76; i1 < (123 + row_76); i1++)
                            {
                                if (i1 == 109 + row_76 || i1 == 111 + row_76)
                                    continue;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }

                            // Column V on rows 106 to 131 past row_76 becomes free input: its
                            // formula is dropped and the cell is unlocked. This range is wider
                            // than the M/N/R range above and includes rows 109 and 111.
                            for (var i1 = 106 + row_76; i1 < (132 + row_76); i1++)
                            {
                                // cột V bỏ ràng buộc Phải kê khai ở cột M và N nếu có nhập giá trị
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Every data row of Tables[9] is emptied and locked: column D is set
                            // to an empty string, and M, N, R and V are set to 0.
                            for (var i1 = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                            i1 < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i1++)
                            {
                                // cột D bỏ ràng buộc:Phải kê khai ở cột D nếu có nhập giá trị 
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                // Cột M, N, R khóa 
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Check AnMucIV_2 là tích
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_44")[0]].Value) && (idxRow == 42 + dongns || idxRow == 43 + dongns || idxRow == 44 + dongns || idxRow == 45 + dongns))
                        {
                            // This runs when row 42 is ticked and the click was on rows 42 to 45.
                            // The same rows 106 to 122 past row_76 have their formulas removed and
                            // are locked, but here rows 109 and 111 are not skipped, so they lose
                            // their M, N and R formulas too.
                            for (var i1 = 106 + row_76; i1 < (123 + row_76); i1++)
                            {
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }

                            // Column V on rows 106 to 131 past row_76 is opened for input in the
                            // same way as in the row-40 case.
                            for (var i1 = 106 + row_76; i1 < (132 + row_76); i1++)
                            {
                                // cột V bỏ ràng buộc Phải kê khai ở cột M và N nếu có nhập giá trị
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Unlike the row-40 case, Tables[9] keeps column D's content and
                            // leaves D editable, and V is unlocked without being reset. M, N and R
                            // are still zeroed and locked.
                            for (var i1 = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                            i1 < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i1++)
                            {
                                // cột D bỏ ràng buộc:Phải kê khai ở cột D nếu có nhập giá trị 
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                // Cột M, N, R khóa 
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // Check AnMucIV_1 là tích
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + dongns)
                        {
                            // When row 40 is ticked and the click was on row 40, rows 220 to 233
                            // past row_90 have M, R and N zeroed and locked, skipping 224, 225,
                            // 226 and 233. With row_90 = 10, these are zero-based rows 230 to 233
                            // and 237 to 242.
                            for (var i1 = 220 + row_90; i1 < (234 + row_90); i1++)
                            {
                                if (i1 == 224 + row_90 || i1 == 225 + row_90 || i1 == 226 + row_90 || i1 == 233 + row_90)
                                    continue;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            // Column V on rows 175 to 233 past row_90 loses its formula and is
                            // unlocked. This includes the eleven rows that the unticked case below
                            // binds to column AN.
                            for (var i1 = 175 + row_90; i1 < (234 + row_90); i1++)
                            {
                                // cột V bỏ ràng buộc Phải kê khai ở cột M và N nếu có nhập giá trị
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Every data row of Tables[11] is emptied and locked in columns D, M,
                            // N and R, in the same way as Tables[9] in the first block.
                            for (var i1 = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                            i1 < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i1++)
                            {
                                // cột D bỏ ràng buộc:Phải kê khai ở cột D nếu có nhập giá trị 
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                // Cột M, N, R khóa 
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }

                        // Check AnMucIV_1 là không tích
                        if (!ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            // This branch runs whenever row 40 reads unticked, whichever of rows
                            // 38 to 45 was clicked, so a click that entered through row 42 also
                            // reopens the row_90 ranges here. M, N and R are zeroed and unlocked
                            // on the same rows that the ticked case locks.
                            for (var i1 = 220 + row_90; i1 < (234 + row_90); i1++)
                            {
                                if (i1 == 224 + row_90 || i1 == 225 + row_90 || i1 == 226 + row_90 || i1 == 233 + row_90)
                                    continue;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }

                            for (var i1 = 175 + row_90; i1 < (234 + row_90); i1++)
                            {
                                // Eleven listed rows past row_90 have V bound to column AN of the
                                // same sheet row and locked; V on the other rows keeps whatever
                                // earlier steps left. The formula uses one-based A1 rows, so i1 +
                                // 1 is written: with row_90 = 10, zero-based row 185 gets AN186.
                                if (i1 == 175 + row_90 || i1 == 176 + row_90 || i1 == 190 + row_90 || i1 == 191 + row_90 || i1 == 206 + row_90 || i1 == 211 + row_90 || i1 == 219 + row_90 || i1 == 225 + row_90 || i1 == 226 + row_90 || i1 == 227 + row_90 || i1 == 233 + row_90)
                                {
                                    sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i1 + 1);
                                    sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }

                            // In the Tables[11] data rows, D, M and N are opened for input, while
                            // R is fixed at 0 and locked.
                            for (var i1 = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                             i1 < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i1++)
                            {
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;// Cột D mở khóa

                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // Neither row 40 nor row 42 is ticked. H and R on row 59+dongns are
                        // unlocked, and the rest of this branch puts back the formulas and locks
                        // that the ticked branch removed.
                        sheetView.Cells[59 + dongns, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sheetView.Cells[59 + dongns, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                        // Lấy value từ cột AG, AH, AI, AJ
                        var cell_2 = sheetInfo.StaticCells.Find(cell =>
                                        cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var cell_3 = sheetInfo.StaticCells.Find(cell =>
                                        cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        // These are the same AG to AJ totals as in the ticked branch, so row
                        // 60+dongns holds them in both branches.
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));
                        sheetView.Cells[60 + dongns, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}",
                            ConvertHelpers.ToStringOrDefault(cell_2.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cell_3.CellTemplate.RowIndex));

                        // Tables 1 to 8 are restored: every listed input column is unlocked and
                        // the three derived columns are rebuilt. Each formula points at the same
                        // sheet row, written as j + 1 to turn the zero-based index into an A1 row.
                        for (var i = 1; i < 9; i++)
                        {
                            for (var j = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                // For zero-based row j = 49, this writes J50-H50 into M. The next
                                // formulas give V50-R50 for Y and ABS(M50)+ABS(Y50) for AF, so AF
                                // adds up both absolute differences.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "J" + (j + 1) + "-" + "H" + (j + 1);
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "V" + (j + 1) + "-" + "R" + (j + 1);
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "ABS(M" + (j + 1) + ")+ABS(Y" + (j + 1) + ")";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        // Bỏ những dòng khóa lại
                        for (var i11 = 106 + row_76; i11 < (114 + row_76); i11++)
                        {
                            // On rows 106 to 113 past row_76, M, N and R are unlocked again,
                            // except on rows 109 and 111.
                            if (i11 == 109 + row_76 || i11 == 111 + row_76)
                                continue;
                            sheetView.Cells[i11, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i11, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[i11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        // V on rows 106 to 113 past row_76 becomes a computed, locked cell. Rows
                        // 109 and 111 hold differences of V cells above them, and every other row
                        // sums M, N and R on its own row.
                        for (var i1 = 106 + row_76; i1 < (114 + row_76); i1++)
                        {
                            if (i1 == 109 + row_76)
                            {
                                // The A1 row i1 - 2 is zero-based row i1 - 3. With row_76 = 0, row
                                // 109 gets V107-V109, which subtracts zero-based row 108 from
                                // zero-based row 106.
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula =
                                    "V" + (i1 - 2) + "-" + "V" + (i1);
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                continue;
                            }

                            if (i1 == 111 + row_76)
                            {
                                // With row_76 = 0, row 111 gets V110-V111, which subtracts
                                // zero-based row 110 from zero-based row 109.
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula =
                                    "V" + (i1 - 1) + "-" + "V" + (i1);
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                continue;
                            }

                            // For zero-based row 106 with row_76 = 0, this writes M107+N107+R107.
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula =
                                "M" + (i1 + 1) + "+" + "N" + (i1 + 1) + "+" + "R" + (i1 + 1);
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                        // Rows 121 to 125 and row 131 past row_76 take V from column AN on the
                        // same row and are locked. The other rows in the 121 to 132 range are not
                        // touched by this loop.
                        for (var i1 = 121 + row_76; i1 < (133 + row_76); i1++)
                        {
                            if (i1 == 121 + row_76 || i1 == 122 + row_76 || i1 == 123 + row_76 || i1 == 124 + row_76 || i1 == 125 + row_76 || i1 == 131 + row_76)
                            {
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i1 + 1);
                                sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // In the Tables[9] data rows, D, M and N are reopened, and R and V are
                        // reset to 0 and locked. D keeps its content here.
                        for (var i1 = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                    i1 < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i1++)
                        {
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                        // M, N and R are zeroed and unlocked on rows 220 to 233 past row_90,
                        // skipping 224, 225, 226 and 233, as in the unticked row-40 case above.
                        for (var i = 220 + row_90; i < 234 + row_90; i++)
                        {
                            if (i == 224 + row_90 || i == 225 + row_90 || i == 226 + row_90 || i == 233 + row_90)
                                continue;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        // The same eleven rows as in the unticked row-40 case have V bound to
                        // column AN and locked. No other row in the 175 to 233 range is changed by
                        // this loop.
                        for (var i = 175 + row_90; i < 234 + row_90; i++)
                        {
                            if (i == 175 + row_90 || i == 176 + row_90 || i == 190 + row_90 || i == 191 + row_90 || i == 206 + row_90 || i == 211 + row_90 || i == 219 + row_90 || i == 225 + row_90 || i == 226 + row_90 || i == 227 + row_90 || i == 233 + row_90)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                continue;
                            }
                        }

                        // The Tables[11] data rows are cleared: D is set blank and M and N are set
                        // to 0, all open for input, while R is set to 0 and locked.
                        for (var i1 = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                            i1 < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i1++)
                        {
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetView.Cells[i1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }

                #endregion

                #region Bảng E
                // Bảng E	
                if (idxRow == 100 + row_76 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    // Within the row 100+row_76 pair, ticking X_102 clears U_102 and ticking U_102
                    // clears X_102, so at most one of the two stays ticked. The clicked column
                    // decides which one wins, and unticking either box changes nothing.
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }
                // The same exclusivity applies to the X_141/U_141 pair on row 139+row_82.
                if (idxRow == 139 + row_82 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[139 + row_82, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false))
                            sheetView.Cells[139 + row_82, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[139 + row_82, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false))
                            sheetView.Cells[139 + row_82, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                    }
                }
                // The same exclusivity applies to the X_171/U_171 pair on row 169+row_90.
                if (idxRow == 169 + row_90 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[169 + row_90, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false))
                            sheetView.Cells[169 + row_90, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[169 + row_90, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false))
                            sheetView.Cells[169 + row_90, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                    }
                }
                // This block has the same trigger as the first Bảng E block. Its two exclusivity
                // steps repeat what that block already did and change nothing further; after them,
                // column N of the linked rows is set from the final X_102 state.
                if (idxRow == 100 + row_76 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                    // Nếu E.101.e tích vào thì lấy giá trị E.101.c có hiệu lực
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[100 + row_76, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        // When X_102 is ticked, N is zeroed and locked on rows 106 to 113 past
                        // row_76 (except 109 and 111), on rows 126 to 131, and on every Tables[9]
                        // data row.
                        for (var i = 106 + row_76; i < 114 + row_76; i++)
                        {
                            if (i == 109 + row_76 || i == 111 + row_76)
                                continue;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (var i = 126 + row_76; i < 132 + row_76; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (var i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                             i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else // Nếu E.101c không tích thì lấy giá trị E.101b
                    {
                        // When X_102 is not ticked but row 40 or row 42 of Mục IV reads as ticked
                        // in the N_42 column, N stays zeroed and locked on rows 106 to 113
                        // (skipping 109 and 111) and on Tables[9]. Rows 126 to 131 are left as
                        // they are in this case.
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                        ConvertHelpers.ConvertToBool(sheetView.Cells[42 + dongns, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var i = 106 + row_76; i < 114 + row_76; i++)
                            {
                                if (i == 109 + row_76 || i == 111 + row_76)
                                    continue;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            for (var i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                             i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Otherwise N is only unlocked on all three ranges. Its values are not
                            // reset, so any zeros written earlier stay until the user changes
                            // them.
                            for (var i = 106 + row_76; i < 114 + row_76; i++)
                            {
                                if (i == 109 + row_76 || i == 111 + row_76)
                                    continue;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (var i = 126 + row_76; i < 132 + row_76; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (var i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                 i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                // X_141 on row 139+row_82 governs column N on rows 145 to 159 past row_82 (except
                // 147, 150 and 156) and on Tables[10]. Ticked, it zeroes and locks them; unticked,
                // it only unlocks them. Mục IV is not consulted for this pair.
                if (idxRow == 139 + row_82 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[139 + row_82,
                    GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        // With row_82 = 2, zero-based rows 147 to 161 are visited, and rows 149,
                        // 152 and 158 are skipped.
                        for (var i = 145 + row_82; i < 160 + row_82; i++)
                        {
                            if (i == 147 + row_82 || i == 150 + row_82 || i == 156 + row_82)
                                continue;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (var i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                             i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // In the unticked case, N is unlocked on the same rows and keeps whatever
                        // values it holds.
                        for (var i = 145 + row_82; i < 160 + row_82; i++)
                        {
                            if (i == 147 + row_82 || i == 150 + row_82 || i == 156 + row_82)
                                continue;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (var i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                             i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                if (idxRow == 169 + row_90 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {

                    // For the row_90 section, X zeroes and locks N in rows 220..223 and 228..232 +
                    // row_90 and in the Tables[11] rows.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[169 + row_90,
                    GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        // With row_90 = 10, this loop covers zero-based rows 230 to 233, and the
                        // next loop covers rows 238 to 242.
                        for (var i = 220 + row_90; i < 224 + row_90; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (var i = 228 + row_90; i < 233 + row_90; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (var i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                             i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When X_171 is not ticked but row 40 of Mục IV is, the fixed rows are
                        // zeroed and locked as in the ticked case, while N on Tables[11] is only
                        // locked and keeps its values. Only row 40 is checked here; row 42 is not.
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dongns,
                    GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var i = 220 + row_90; i < 224 + row_90; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            for (var i = 228 + row_90; i < 233 + row_90; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            for (var i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                 i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // When neither X_171 nor row 40 is ticked, N is zeroed and unlocked on
                            // both fixed ranges and on Tables[11], so the user starts from 0.
                            for (var i = 220 + row_90; i < 224 + row_90; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (var i = 228 + row_90; i < 233 + row_90; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (var i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                 i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and is not rethrown. Cell edits
                // made before the failure stay on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // This runs on both the normal and the exception path, so the SuspendLayout at the
                // start is matched by a resume either way.
                winFpSpread.ResumeLayout();
            }
        }
        #endregion
    }
}
