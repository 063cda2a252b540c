/*
 * Keeps a corporate tax declaration workbook consistent as cells change. The section reset helpers
 * scan rows flagged with "x" in column AR or AS, starting 51 rows down plus the growth of the
 * first table. They clear unlocked inputs, and some also hide those rows or strip validation
 * marks. The clearing helper for AR then locks or unlocks column N of sub-sections 7.3, 7.4 and
 * 10.4, choosing by checkbox values. It locates those sub-sections by adding up how much each
 * dynamic table of sheet 16 has grown. The CellChange handlers compare the active cell's address
 * with fixed lists and rewrite formulas on the first sheet, so its totals keep pointing at the
 * detail sheets.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml.XPath;
using FarPoint.Win.Spread;
using System.Diagnostics;
using System.Reflection;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    #region hàm tính toán
    public partial class CorporateTaxFormBinder
    {

        #region function AnMucIII_IV
        /// <summary>
        /// Hàm Xóa dữ liệu phần III và Phần IV, ẩn dòng tương ứng khi Nếu ngày hoạt động SX-KD trong kỳ tính thuế xác định không đủ 12 tháng.
        /// Xóa dữ liệu phần III, ẩn dòng (có kèm theo ghi chú x tại cột [AR]) khi Nếu ngày hoạt động SX-KD trong kỳ tính thuế xác định không đủ 12 tháng.
        /// Ngược lại, bỏ ẩn (có kèm theo ghi chú x tại cột [AR]).
        /// </summary>
        /// <param name="idxRow">Dòng chứa Điều kiện</param>
        /// <param name="idxCol">Cột Chứa Điều kiện</param>
        /// <param name="sView">Tên SheetView hiện tại</param>
        /// <param name="rowCountTable1">số dòng tăng thêm do thêm bảng (dùng xử lý cho SYNEVEL)</param>
        private static void ToggleSectionIIIIVColumnAR(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            // The condition cell is read through ConvertHelpers.ConvertToBool, so any value it
            // treats as true takes the hide-and-clear path. Anything else takes the show-only
            // path. Rows are picked only by an "x" marker, so the template's flag column decides
            // which rows this affects.
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
            {
                // The scan starts at row index 51 plus rowCountTable1, the number of rows the
                // first dynamic table added, so flagged rows above the sections are never touched.
                // It stops at NonEmptyRowCount, so flagged rows past the last used row are
                // skipped.
                for (int idxRowSView = 51 + rowCountTable1; idxRowSView < sView.NonEmptyRowCount; idxRowSView++)
                {
                    // ColumnLettersToIndex is used as a 1-based column number, so subtracting 1
                    // gives the zero-based index the Cells indexer needs. The marker must be
                    // exactly the text "x"; "X" or " x" does not match.
                    if (sView.Cells[idxRowSView, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        for (int idxColSView = 0; idxColSView < sView.NonEmptyColumnCount; idxColSView++)
                        {
                            var ci = sView.Cells[idxRowSView, idxColSView];
                            // Locked cells hold labels or formulas and are left alone, and cells
                            // without a CellType are skipped so the type check below cannot be
                            // made on null.
                            if (!ci.Locked && ci.CellType != null)
                            {
                                // The cell type is matched by its ToString() name. Numeric inputs
                                // are reset to 0 and checkboxes to false, and any other typed
                                // cell, such as text or date, is set to an empty string.
                                if (ci.CellType.ToString() == "NumberCellType")
                                    ci.Value = 0;
                                else if (ci.CellType.ToString() == "CheckBoxCellType")
                                    ci.Value = false;
                                else
                                    ci.Value = "";
                            }
                        }
                        // The row is hidden only after its cells are cleared, so a hidden row
                        // carries no stale value into totals that still read it.
                        sView.Rows[idxRowSView].Visible = false;
                    }
                }
            }
            else
            {
                // When the condition is false, flagged rows are only made visible again. The
                // values cleared earlier are not restored, so the user must re-enter them.
                for (int idxRowSView = 51 + rowCountTable1; idxRowSView < sView.NonEmptyRowCount; idxRowSView++)
                {
                    if (sView.Cells[idxRowSView, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                    {
                        sView.Rows[idxRowSView].Visible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Hàm Xóa dữ liệu phần III và Phần IV, ẩn dòng tương ứng khi Nếu ngày hoạt động SX-KD trong kỳ tính thuế xác định không đủ 12 tháng.
        /// Xóa dữ liệu phần III, ẩn dòng (có kèm theo ghi chú x tại cột [AR]) khi Nếu ngày hoạt động SX-KD trong kỳ tính thuế xác định không đủ 12 tháng. 
        /// Ngược lại, bỏ ẩn (có kèm theo ghi chú x tại cột [AR]).
        /// </summary>
        /// <param name="idxRow">Dòng chứa Điều kiện</param>
        /// <param name="idxCol">Cột Chứa Điều kiện</param>
        /// <param name="sView">Tên SheetView hiện tại</param>
        /// <param name="rowCountTable1">số dòng tăng thêm do thêm bảng (dùng xử lý cho SYNEVEL)</param>
        private static void ToggleSectionIIIIVColumnAS(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            // Behaves the same as ToggleSectionIIIIVColumnAR, but picks rows by an "x" in column
            // AS instead of AR. A template can therefore flag a different set of rows for this
            // condition.
            if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
            {
                for (int idxRowSView = 51 + rowCountTable1; idxRowSView < sView.NonEmptyRowCount; idxRowSView++)
                {
                    if (sView.Cells[idxRowSView, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        for (int idxColSView = 0; idxColSView < sView.NonEmptyColumnCount; idxColSView++)
                        {
                            var ci = sView.Cells[idxRowSView, idxColSView];
                            if (!ci.Locked && ci.CellType != null)
                            {
                                if (ci.CellType.ToString() == "NumberCellType")
                                    ci.Value = 0;
                                else if (ci.CellType.ToString() == "CheckBoxCellType")
                                    ci.Value = false;
                                else
                                    ci.Value = "";
                            }
                        }
                        sView.Rows[idxRowSView].Visible = false;
                    }
                }
            }
            else
            {
                for (int idxRowSView = 51 + rowCountTable1; idxRowSView < sView.NonEmptyRowCount; idxRowSView++)
                {
                    if (sView.Cells[idxRowSView, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        sView.Rows[idxRowSView].Visible = true;
                    }
                }
            }
        }
        #endregion function AnMucIII_IV

        #region function XoaDLIII_IV
        /// <summary>
        /// Ham Xoa Du Lieu III_IV
        /// </summary>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="sView"></param>
        private static void ClearSectionIIIIVDataColumnAR(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Unlike the toggle helpers, this never hides rows. It strips validation marks and
            // resets the unlocked inputs of every row flagged "x" in column AR, and then sets the
            // lock state of column N in sub-sections 7.3, 7.4 and 10.4. Those sub-sections are
            // located from the sizes of the dynamic tables on sheet 16 of ToKhaiInfo.
            for (int idxRowSView = 51 + rowCountTable1; idxRowSView < sView.NonEmptyRowCount; idxRowSView++)
            {
                if (sView.Cells[idxRowSView, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                {
                    for (int idxColSView = 0; idxColSView < sView.NonEmptyColumnCount; idxColSView++)
                    {
                        var ci = sView.Cells[idxRowSView, idxColSView];
                        // Cells with a note carry a validation mark. Locked ones get only their
                        // background cleared through RemoveValidateBackGround, and editable ones
                        // go through RemoveValidate with false. A flagged row can therefore
                        // contain both kinds of cell.
                        if (ci.Locked && !ConvertHelpers.IsNulOrEmpty(ci.Note))
                        {
                            HTKKFile.RemoveValidateBackGround(sView, idxRowSView, idxColSView);
                        }
                        else if (!ci.Locked && !ConvertHelpers.IsNulOrEmpty(ci.Note))
                        {
                            HTKKFile.RemoveValidate(sView, idxRowSView, idxColSView, false);
                        }

                        // The value reset runs after the validation step, for the same locked and
                        // null-type rules the toggle helpers use.
                        if (!ci.Locked && ci.CellType != null)
                        {
                            if (ci.CellType.ToString() == "NumberCellType")
                                ci.Value = 0;
                            else if (ci.CellType.ToString() == "CheckBoxCellType")
                                ci.Value = false;
                            else
                                ci.Value = "";
                        }
                    }

                }
            }

            // Sheet 16's table metadata gives the current row count of each dynamic table. The
            // offsets below depend on it, so it must match the sheet being edited.
            HTKKCMCSheetInfo objPl3 = ToKhaiInfo.SheetInfos[16];

            // Each offset adds the rows a table has beyond its single template row, running one
            // table after another. For example, with rowCountTable1 = 2, Tables[1] at 3 rows gives
            // 4. If Tables[2] then has 1 row, rowiii6_4_KHNC stays 4.
            int rowiii6_1_SXKD = rowCountTable1 + objPl3.Tables[1].RowsValues.Count -1;
            int rowiii6_4_KHNC = rowiii6_1_SXKD + objPl3.Tables[2].RowsValues.Count - 1;
            int rowiii6_5_N1 = rowiii6_4_KHNC + objPl3.Tables[3].RowsValues.Count - 1;
            int rowiii6_5_N2 = rowiii6_5_N1 + objPl3.Tables[4].RowsValues.Count - 1;
            int rowiii6_5_N3 = rowiii6_5_N2 + objPl3.Tables[5].RowsValues.Count - 1;
            int rowiii7_1_LV = rowiii6_5_N3 + objPl3.Tables[6].RowsValues.Count - 1;
            int rowiii7_2_LN = rowiii7_1_LV + objPl3.Tables[7].RowsValues.Count - 1;
            int rowiii7_2_LSX = rowiii7_2_LN + objPl3.Tables[8].RowsValues.Count - 1;
            int rowiii7_3_TTB = rowiii7_2_LSX + objPl3.Tables[9].RowsValues.Count - 1;
            int rowiii7_4_CPK = rowiii7_3_TTB + objPl3.Tables[10].RowsValues.Count - 1;
            int rowiii10_4 = rowiii7_4_CPK + objPl3.Tables[11].RowsValues.Count - 1;

            #region Mục 7.3

            // Sub-section 7.3 is controlled by the X_102 checkbox. Its row is 100 plus all growth
            // up to Tables[8], and ArrayCellId supplies only the column.
            if (ConvertHelpers.ConvertToBool(sView.Cells[100 + rowiii7_2_LSX, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
            {
                // Checking X_102 clears U_102 on the same row, so the two boxes are not both
                // ticked after this runs.
                sView.Cells[100 + rowiii7_2_LSX, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;



                // Covers row offsets 106 to 113, skipping 109 and 111, which leaves six rows.
                // Their N cells are set to 0 and locked so the user cannot type into them.
                for (int i = 106 + rowiii7_2_LSX; i < 114 + rowiii7_2_LSX; i++)
                {
                    if (i == 109 + rowiii7_2_LSX || i == 111 + rowiii7_2_LSX)
                    {
                        continue;
                    }
                    else
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                }
                // DataLocationTemplateRowStart is 1-based, hence the minus 1. The loop zeroes and
                // locks column N for every current row of Tables[9], so rows the user has added to
                // that table are covered too.
                for (int i = objPl3.Tables[9].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[9].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[9].RowsValues.Count; i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                //bỏ xóa công thức
                if (ConvertHelpers.ConvertToBool(sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
                    || ConvertHelpers.ConvertToBool(sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                {

                }
                else
                {
                    // This loop runs only when neither N_42 nor N_44 is true; if either is ticked,
                    // the six fixed rows are left exactly as they are. Clearing Formula and
                    // unlocking makes the N cells plain editable inputs.
                    for (int i = 106 + rowiii7_2_LSX; i < 114 + rowiii7_2_LSX; i++)
                    {
                        if (i == 109 + rowiii7_2_LSX || i == 111 + rowiii7_2_LSX)
                        {
                            continue;
                        }
                        else
                        {
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                //bỏ xóa công thức
                if (ConvertHelpers.ConvertToBool(sView.Cells[42 + rowCountTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                {
                    // Tables[9]'s column N depends only on N_44. It becomes editable when N_44 is
                    // true and is zeroed and locked otherwise. N_42 plays no part here.
                    for (int i = objPl3.Tables[9].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[9].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[9].RowsValues.Count; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                else
                {
                    // With N_44 false, the table rows are forced to 0 and locked even though the
                    // fixed rows above may just have been unlocked.
                    for (int i = objPl3.Tables[9].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[9].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[9].RowsValues.Count; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }

            }
            #endregion Mục 7.3

            #region Mục 7.4
            // Sub-section 7.4 is controlled by X_132, placed 130 rows below the growth up to
            // Tables[9].
            if (ConvertHelpers.ConvertToBool(sView.Cells[130 + rowiii7_3_TTB, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
            {
                // Row offsets 136 to 150, skipping 138, 141 and 147, give twelve N cells, which
                // are zeroed and locked.
                for (int i = 136 + rowiii7_3_TTB; i < 151 + rowiii7_3_TTB; i++)
                {
                    if (i == 138 + rowiii7_3_TTB || i == 141 + rowiii7_3_TTB || i == 147 + rowiii7_3_TTB)
                    {
                        continue;
                    }
                    else
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                }
                // Same pattern for every current row of Tables[10], converting its 1-based start
                // row to zero-based.
                for (int i = objPl3.Tables[10].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[10].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[10].RowsValues.Count; i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                // When X_132 is unticked, 7.4 has no further condition. Formulas are removed and
                // both the fixed rows and the Tables[10] rows are unlocked.
                for (int i = 136 + rowiii7_3_TTB; i < 151 + rowiii7_3_TTB; i++)
                {
                    if (i == 138 + rowiii7_3_TTB || i == 141 + rowiii7_3_TTB || i == 147 + rowiii7_3_TTB)
                    {
                        continue;
                    }
                    else
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }


                }
                for (int i = objPl3.Tables[10].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[10].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[10].RowsValues.Count; i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                }

            }

            #endregion Mục 7.4

            #region Mục 10.4
            // This block is controlled by X_162, positioned 160 rows below the growth up to
            // Tables[10].
            if (ConvertHelpers.ConvertToBool(sView.Cells[160 + rowiii7_4_CPK, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
            {
                // Row offsets 167 to 193, skipping seven (176, 179, 182, 186, 187, 188 and 191),
                // leave twenty N cells that are zeroed and locked.
                for (int i = 167 + rowiii7_4_CPK; i < 194 + rowiii7_4_CPK; i++)
                {
                    if (i == 176 + rowiii7_4_CPK || i == 179 + rowiii7_4_CPK || i == 182 + rowiii7_4_CPK || i == 186 + rowiii7_4_CPK
                        || i == 187 + rowiii7_4_CPK || i == 188 + rowiii7_4_CPK || i == 191 + rowiii7_4_CPK)
                    {
                        continue;
                    }
                    else
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                // Tables[11]'s current rows get the same zero-and-lock treatment.
                for (int i = objPl3.Tables[11].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[11].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[11].RowsValues.Count; i++)
                {
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                    sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
            }
            else
            {
                // When X_162 is unticked, a true N_42 still forces both the fixed rows and the
                // Tables[11] rows to 0 and locked. The result matches the X_162 branch.
                if (ConvertHelpers.ConvertToBool(sView.Cells[40 + rowCountTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    for (int i = 167 + rowiii7_4_CPK; i < 194 + rowiii7_4_CPK; i++)
                    {
                        if (i == 176 + rowiii7_4_CPK || i == 179 + rowiii7_4_CPK || i == 182 + rowiii7_4_CPK || i == 186 + rowiii7_4_CPK
                            || i == 187 + rowiii7_4_CPK || i == 188 + rowiii7_4_CPK || i == 191 + rowiii7_4_CPK)
                        {
                            continue;
                        }
                        else
                        {
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }

                    for (int i = objPl3.Tables[11].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[11].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[11].RowsValues.Count; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                }
                else
                {

                    // Only when both X_162 and N_42 are false are the formulas removed and the N
                    // cells unlocked for input.
                    for (int i = 167 + rowiii7_4_CPK; i < 194 + rowiii7_4_CPK; i++)
                    {
                        if (i == 176 + rowiii7_4_CPK || i == 179 + rowiii7_4_CPK || i == 182 + rowiii7_4_CPK || i == 186 + rowiii7_4_CPK
                            || i == 187 + rowiii7_4_CPK || i == 188 + rowiii7_4_CPK || i == 191 + rowiii7_4_CPK)
                        {
                            continue;
                        }
                        else
                        {
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    for (int i = objPl3.Tables[11].Location.DataLocationTemplateRowStart - 1; i < objPl3.Tables[11].Location.DataLocationTemplateRowStart - 1 + objPl3.Tables[11].RowsValues.Count; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
            }
            #endregion Mục 10.4
        }
        #endregion

        #region function XoaDLIII_IV_ND132
        /// <summary>
        /// Hàm Xóa dữ liệu Phần III và Phần IV ẩn dòng tương ứng khi Nếu ngày hoạt động SX-KD trong kỳ tính thuế xác định không đủ 12 tháng.
        /// </summary>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="sView"></param>
        /// <param name="rowCountTable1"></param>
        private static void ClearSectionIIIIVDataColumnAS(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Does the same row-flag pass as ClearSectionIIIIVDataColumnAR, using column AS, with
            // validation marks stripped and unlocked inputs reset. Rows are not hidden, and no
            // column N lock handling follows.
            for (int idxRowSView = 51 + rowCountTable1; idxRowSView < sView.NonEmptyRowCount; idxRowSView++)
            {
                if (sView.Cells[idxRowSView, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                {
                    for (int idxColSView = 0; idxColSView < sView.NonEmptyColumnCount; idxColSView++)
                    {
                        var ci = sView.Cells[idxRowSView, idxColSView];
                        if (ci.Locked && !ConvertHelpers.IsNulOrEmpty(ci.Note))
                        {
                            HTKKFile.RemoveValidateBackGround(sView, idxRowSView, idxColSView);
                        }
                        else if (!ci.Locked && !ConvertHelpers.IsNulOrEmpty(ci.Note))
                        {
                            HTKKFile.RemoveValidate(sView, idxRowSView, idxColSView, false);
                        }

                        if (!ci.Locked && ci.CellType != null)
                        {
                            if (ci.CellType.ToString() == "NumberCellType")
                                ci.Value = 0;
                            else if (ci.CellType.ToString() == "CheckBoxCellType")
                                ci.Value = false;
                            else
                                ci.Value = "";
                        }
                    }

                }
            }
        }
        #endregion

        #region function ShowBangKe
        /// <summary>
        /// Hàm Hiển thị Bảng kê Template Excel
        /// </summary>
        /// <param name="sFileName">Tên file Excel</param>
        private void ShowBangKe(String sFileName)
        {
            // Any failure while copying or opening is caught, logged under this method's name and
            // reported to the user through a message dialog, so the form keeps running.
            try
            {
                //Hiển thị Bảng kê Excel
                string sPathDestfileName4 = Path.GetTempPath() + sFileName;
                // The template is copied into the user's temp folder, overwriting any earlier copy
                // of the same name, so edits made in the opened file never reach the template
                // itself. Path.GetTempPath ends with a separator, so plain concatenation forms a
                // valid path.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sPathDestfileName4, true);
                // Process.Start on a file path opens it with whatever application the system
                // associates with that file type. If none is registered, the catch below runs.
                Process.Start(sPathDestfileName4);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Message code "0433" is looked up by frmMessage; the remaining arguments are
                // passed as given.
                frmMessage obj = new frmMessage("0433", "3", "", "Thông báo");
                obj.ShowDialog();
            }
        }
        #endregion
        #region Sự kiện celChangeTKK
        /// <summary>
        /// Ham Sự kiện cell Thay đổi khi Nhập Tờ khai_Đăng kí
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs on every cell change of the main declaration sheet. In order, it restores
            // formulas tied to the edited address, recomputes the day count into E95 from J95 and
            // N95, and locks or unlocks O54, O56 and O57 from the sign of O53. Any exception is
            // logged, and the remaining steps are skipped for that change.
            try
            {
                //19B[E97] Tính tiền phạt
                string[] CellAddB1_3 = new string[]{ "N95"     //Nhập ngày ra KQKD
                                                ,"J95"     //Nhập ngày ra KQKD
                                                ,"O56","O57","O58","O59","O61", "O62","O65", "O69","O70","O72","O73","O74"
                                            };

                // Column and row indexes are zero-based, so 1 is added to each to build an
                // A1-style address. For example, column index 14 and row index 55 give "O56". This
                // address is compared with each list below.
                string cellAddres = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0; i < CellAddB1_3.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAddB1_3[i])
                    {
                        // Row index 96 is sheet row 97, matching E97. For example, O80 = 1,000,000
                        // and E95 = 10 give ROUND(1,000,000*10*0.03/100, 0) = 3,000. If O80 is not
                        // positive, the result is 0.
                        winFpSpread.Sheets[0].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "IF(O80>0,ROUND(O80*E95*0.03/100,0),0)";
                        // One match is enough, since every entry writes the same formula.
                        break;
                    }
                }

                //thêm ngày phải nộp tờ khai quyết toán
                int[] indexNgayNopToKhai95 = GeneralFunctions.ArrayCellId("E_95");
                // GetValue returns the cell contents as strings in a day/month/year form with
                // slashes. These are the start and end dates used for the day count.
                String ngayBatDauTinhThuNhapChiuThue95 = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "J_95");
                String ngayKetThucNamTaiChinh95 = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "N_95");

                // The day count is written only when both dates are present. If either is empty,
                // E95 keeps its previous value.
                if (!string.IsNullOrEmpty(ngayBatDauTinhThuNhapChiuThue95) && !string.IsNullOrEmpty(ngayKetThucNamTaiChinh95))
                {

                    // Removing the slashes turns the text into ddMMyyyy for ParseExact. A
                    // malformed date throws, and the outer catch then skips every later step of
                    // this handler.
                    TimeSpan span = DateTime.ParseExact(ngayKetThucNamTaiChinh95.Replace("/", ""), "ddMMyyyy", System.Globalization.CultureInfo.CurrentCulture) - DateTime.ParseExact(ngayBatDauTinhThuNhapChiuThue95.Replace("/", ""), "ddMMyyyy", System.Globalization.CultureInfo.CurrentCulture);
                    // Adding 1 counts both end days. A start and end on the same day give 0 days
                    // of span and store 1, and an end 364 days after the start stores 365.
                    winFpSpread.Sheets[0].Cells[indexNgayNopToKhai95[1], indexNgayNopToKhai95[0]].Value = span.TotalDays +1;
                }


                //sự kiện trên cell c45
                if (cellAddres == "O46")
                {
                    // Editing O46 re-sets row index 44 (sheet row O45) to O44 minus O46. For
                    // example, O44 = 500 and O46 = 200 give 300.
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }

                // An edit to any of these inputs re-sets the same O45 formula, so O45 tracks O44 -
                // O46 again after one of them changes.
                string[] CellAdd1_3 = new string[]{ "O31","O34","O35","O36","O37","O38", "O39","O41", "O42","O43"
                                            };


                for (int i = 0; i < CellAdd1_3.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAdd1_3[i])
                    {
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }

                // ResetFormula clears the I91 cell's existing formula state before the O67 - I89
                // formula is assigned.
                if (cellAddres.Equals("O67") || cellAddres.Equals("I89"))
                {
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[90, HTKKFile.ColumnLettersToIndex("I") - 1].Formula = "O67-I89";
                }
                //sự kiện trên cell O53
                double valueO53  = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_53"));
                // This check runs on every change, not just edits to O53. A negative O53 forces
                // O54, O56 and O57 to 0 and locks them.
                if (valueO53 < 0)
                {
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = true;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = true;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = true;
                }
                else
                {
                    // With O53 zero or positive, the three cells become editable again but keep
                    // whatever value they hold, including a 0 set earlier.
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_54")[1], GeneralFunctions.ArrayCellId("O_54")[0]].Locked = false;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_56")[1], GeneralFunctions.ArrayCellId("O_56")[0]].Locked = false;
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("O_57")[1], GeneralFunctions.ArrayCellId("O_57")[0]].Locked = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Ham Sự kiện cell Thay đổi khi Nhập Chỉ tiêu hoạt động SX KD (PL 03/NCKT(TT139))
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Handles changes on the PL 03 sheet. When the active cell is one of the listed
            // inputs, it rewrites O31 on the main sheet and re-sets O45. Errors are logged and not
            // shown.
            try
            {
                string[] CellAddPL1 = new string[]{ //Chi tiết doanh thu SXKD, thu khác
                                                "E38", 
                                                "E39",
                                                "E35" ,
                                                    //Thuế  GTGT được KT theo PP trực tiếp SXKD
                                                "E30" ,
                                                "E32" ,
                                                "E33" ,
                                                "E34" ,
                                                    //Thuế GTGT  của HHDV dùng chung
                                                "E23",
                                                "E26",
                                                "E27",
                                                "E28",
                                                "E29",
                                            };

                string cellAddres = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0; i < CellAddPL1.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAddPL1[i])
                    {
                        // O31 (row index 30) becomes the sum of E41 on Sheets[1], E38 on Sheets[2]
                        // and E50 on Sheets[3]. Each name is quoted, so a name with spaces such as
                        // "PL A" yields 'PL A'!E41. The current sheet names are read, so renamed
                        // sheets still resolve.
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        // O45 is re-set as well because it depends on O44 and O46, which sit in
                        // the same totals block as O31.
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Ham Sự kiện cell Thay đổi khi Nhập Chi tiết doanh thu, chi phí, thu nhập khác, thu nhập miễn thuế, lỗ từ HĐ SXKD (PL 03-3/NCKT (TT133) 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same cross-sheet rewrite as CellChange_1, triggered by a different list of input
            // addresses for the PL 03-3 sheet.
            try
            {

                string[] CellAddPL1 = new string[]{ "E35",
                                                "E36",
                                                "E37",
                                                "E29",
                                                "E30",
                                                "E31",
                                                "E32",
                                                "E33",
                                                "E26",
                                                "E27",
                                                "E23",
                                                "E24",
                                            };

                string cellAddres = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0; i < CellAddPL1.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAddPL1[i])
                    {
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Ham Sự kiện cell Thay đổi khi Nhập Chi tiết doanh thu, chi phí, thu nhập khác, thu nhập miễn thuế, lỗ từ HĐ SXKD (PL 03-3A/NCKT (TT133)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same O31 and O45 rewrite again, with its own trigger list of E-column inputs for the
            // PL 03-3A sheet.
            try
            {
                string[] CellAddPL1 = new string[]{ "E47",
                                                "E48",
                                                "E34",
                                                "E35",
                                                "E36",
                                                "E37",
                                                "E38",
                                                "E39",
                                                "E40",
                                                "E41",
                                                "E42",
                                                "E43",
                                                "E44",
                                                "E45",
                                                "E24",
                                                "E25",
                                                "E26",
                                                "E27",
                                                "E28",
                                                "E29",
                                                "E30",
                                                "E31",
                                                "E32",
                                            };

                string cellAddres = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);

                for (int i = 0; i < CellAddPL1.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAddPL1[i])
                    {
                        winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm Sự kiện cell Thay đổi khi Nhập Chỉ tiêu trên BCTC năm (Áp dụng đối với Mẫu biểu theo TT 133). PL 03-1B/NCKT
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public static void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Handles changes on the PL 03-1B sheet. An edit to M26 through M30 rewrites one
            // formula on the main sheet.
            try
            {
                string[] CellAddPL1 = new string[]{ "M30",
                                                "M29",
                                                "M28",
                                                "M27",
                                                "M26"
                                            };

                string cellAddres = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0; i < CellAddPL1.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAddPL1[i])
                    {
                        // Row index 0 of the main sheet's column O is linked to M32 on Sheets[4],
                        // again quoting the sheet name read at run time.
                        winFpSpread.Sheets[0].Cells[0, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm Sự kiện cell Thay đổi khi Nhập Chi tiết chuyển lè, chia lỗ chưa chuyển lỗ (Phần IX/NCKT)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public static void CellChange_24(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Handles changes on the loss-carryforward sheet. Only an edit to E23 triggers the
            // rewrite.
            try
            {
                string[] CellAddPL1 = new string[]{  "E23"
                                            };

                string cellAddres = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0; i < CellAddPL1.Length; i++)
                {
                    //nếu cell đang thay đổi trùng với danh sách cell kiểm tra
                    if (cellAddres == CellAddPL1[i])
                    {
                        // Row index 63 (sheet row O64) of the main sheet is linked to E28 on
                        // Sheets[24], so the workbook must have at least 25 sheets. Otherwise the
                        // indexer throws and the catch logs it.
                        winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[24].SheetName + "'!E28";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Sự kiện celChangeTKK
    }
    #endregion
}
