/*
 * Drives a three-sheet FarPoint spreadsheet form: it fills default values and number formats when
 * the form is bound, rewrites dependent cell formulas when the user edits cells, keeps two
 * checkboxes mutually exclusive, and colours the sheet tabs by validation result. Sheet 0 holds
 * the main declaration, and sheets 1 and 2 hold tables whose data rows begin at a row taken from
 * table metadata. Cell positions come from "Column_Row" strings that GeneralFunctions.ArrayCellId
 * turns into int pairs, with element 1 used as the row and element 0 as the column of
 * SheetView.Cells. The code in cell BG_58 on sheet 0 is compared with "VND" during binding,
 * editing and validation, and it picks between BG and BH formulas, the number format and the
 * tolerance for totals. isValidDuLieuTK runs Validate_0 and then Validate_2, and then merges a
 * caller-supplied warning level per tab into the tab colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType; // for Using number celltype, and check
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from cell-id strings, the class holds no state. Every method gets the spread and the
    /// declaration objects as arguments. The only field any method writes is cellFormat, which
    /// CellChange_0 overwrites while it formats sheets 1 and 2 and then restores.
    /// </summary>
    public class Form02DeclarationHandler
    {
        // Sheet QTT
        int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        /// <summary>
        /// Each property calls ArrayCellId again on every read. The returned pair is indexed [1]
        /// for the row and [0] for the column wherever it reaches SheetView.Cells.
        /// </summary>
        int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }
        int[] CellId_W31 { get { return GeneralFunctions.ArrayCellId(cellId_W31); } }
        int[] CellId_O31 { get { return GeneralFunctions.ArrayCellId(cellId_O31); } }
        /// <summary>
        /// This id is built from a literal, not from a field. X_31 receives the fixed text that
        /// AutoBindData_0 writes for each accepted selector value.
        /// </summary>
        int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        int[] CellId_R30 { get { return GeneralFunctions.ArrayCellId(cellId_R30); } }
        int[] CellId_W30 { get { return GeneralFunctions.ArrayCellId(cellId_W30); } }
        int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId(cellId_ct28); } }
        int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }
        int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }
        int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId(cellId_ct35); } }
        int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId(cellId_ct36); } }
        int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId(cellId_ct37); } }
        int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId(cellId_ct38); } }
        int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId(cellId_ct39); } }
        int[] CellId_ct40 { get { return GeneralFunctions.ArrayCellId(cellId_ct40); } }
        int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId(cellId_ct42); } }
        /// <summary>
        /// P_58 shows the name from PeriodInfo and BG_58 the code. Every later branch on "VND"
        /// reads the code cell, not PeriodInfo.
        /// </summary>
        int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_58"); } }
        int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_58"); } }

        // Sheet PL1
        int[] CellId_PL1_ct9 { get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); } }
        /// <summary>
        /// ColumnLettersToIndex minus one gives the column index that SheetView.Cells takes. The
        /// CellChange handlers add the one back before they compare it with their one-based iCol.
        /// </summary>
        int idxPL1_ColD { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        int idxPL1_ColL { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        int idxPL1_ColU { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        int idxPL1_ColAB { get { return HTKKFile.ColumnLettersToIndex("AB") - 1; } }
        /// <summary>
        /// Column AV holds the source formulas that CellChange_1, CellChange_2 and tinhCt5 copy
        /// into column AJ or AB of the same row.
        /// </summary>
        int idxPL1_ColAV { get { return HTKKFile.ColumnLettersToIndex("AV") - 1; } }
        int idxPL1_ColY { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }
        int idxPL1_ColAD { get { return HTKKFile.ColumnLettersToIndex("AD") - 1; } }
        int idxPL1_ColAJ { get { return HTKKFile.ColumnLettersToIndex("AJ") - 1; } }
        int idxPL1_ColAL { get { return HTKKFile.ColumnLettersToIndex("AL") - 1; } }

        // Sheet TB
        int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        /// <summary>
        /// These column-E cells hold message texts for validation. Validate_0 reads them from sheet
        /// 0. Validate_2 reads E13, E19, E30 and E36 from sheet 2, and E31 and E32 from sheet 0.
        /// </summary>
        int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        int[] CellId_E22 { get { return GeneralFunctions.ArrayCellId("E_22"); } }
        int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        int[] CellId_E29 { get { return GeneralFunctions.ArrayCellId("E_29"); } }
        int[] CellId_E30 { get { return GeneralFunctions.ArrayCellId("E_30"); } }
        int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId("E_31"); } }
        int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }

        #region Hàm tự động binding dữ liệu
        /// <summary>
        /// Sets the defaults of sheet 0 when the form is bound. It ticks one of three checkboxes
        /// from PeriodInfo, sets the default for the two ct16 checkboxes, and writes the code and
        /// name into BG_58 and P_58. It then reformats the cells listed in the cellFormat field
        /// according to that code, and finally saves the cell types of sheet 0.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView View = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                #region Tự động tick vào cơ quan thu nhập nào
                // A null value or any value other than "1", "2" or "3" leaves the three checkboxes
                // and X_31 as they were. This keeps whatever the sheet already held.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        // Each case ticks exactly one of O_30, P_30 and Q_30 and clears the other
                        // two. Value "2" ticks Q_30 and value "3" ticks P_30, so the mapping does
                        // not follow column order.
                        case "1":
                            View.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            View.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            View.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;
                            View.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            break;
                        case "2":
                            View.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            View.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            View.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            View.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            break;
                        case "3":
                            View.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            View.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            View.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;
                            View.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            break;
                    }
                }
                #endregion

                #region Tick vào check box chi cục, đội thuế
                // If the agent's tax code is missing, both checkboxes go through
                // ChangeValueCell with the same arguments. When agent data exists, the agent box
                // is ticked by default, but only for a new declaration. A declaration read from a
                // data file keeps the user's saved choice.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(View, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(View, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    if (!SheetInfo.IsReadDataFile)
                    {
                        View.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                        View.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                }
                #endregion

                #region Loại tiền
                // The name and the code go to U_30 and T_30 only when a code exists. With no code,
                // those cells keep their earlier contents.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    View.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    View.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                // The code is written before the name is locked and before the code is read back.
                // The format step below therefore sees exactly the text the cell holds.
                View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                View.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                View.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                // The code is read back from the cell rather than from PeriodInfo, so the format
                // matches what the sheet displays.
                string maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // format lại định dạng giá trị cho từng loại tiền
                GeneralFunctions.changFormatCell(View, cellFormat, maLoaiTien);

                // Set Value for PeriodInfo đối với từng loại tờ khai tương ứng
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    View.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                #endregion

                // The save runs after every cell change above, so the stored cell types include
                // the locks and formats just applied.
                GeneralFunctions.SaveAllCellTypeOfSheet(View, SheetInfo, 0);
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and rethrown, so the caller still
                // sees the failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Applies the number format that matches the code to the AB column of every data row on
        /// sheet 2, to the AB cell of the total row, and to K_19. It then saves the cell types of
        /// sheet 2. CellChange_0 repeats the same formatting when the code cell is edited.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView viewQTT = winFpSpread.Sheets[0];
                SheetView viewPL1 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];

                #region Format cell Tổng cộng
                // With no metadata for sheet 2, nothing is formatted and nothing is saved.
                if (SheetInfo != null)
                {
                    HTKKCMCTableInfo tbInfo = SheetInfo.Tables[0];
                    int rowStartData = tbInfo.Location.DataLocationTemplateRowStart;
                    string cellFormat = "";
                    // The loop joins one-based row ids with "###". With a start row of 20 and two
                    // data rows, the string is "AB_20###AB_21###" before the trim and
                    // "AB_20###AB_21" after it.
                    for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                    {
                        cellFormat += "AB_" + (rowStartData + i) + "###";
                    }
                    // Removes the final "###". With zero data rows the string is empty, and no
                    // format is applied.
                    if (cellFormat.Length >= 3)
                        cellFormat = cellFormat.Substring(0, cellFormat.Length - 3);
                    // The code here comes straight from PeriodInfo, not from cell BG_58. The two
                    // agree once AutoBindData_0 has run.
                    string maLoaiTien = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                    cellFormat = "";
                    // The template must contain a static cell with this path. Otherwise Find
                    // returns null, the next line throws, and the catch logs and rethrows.
                    HTKKCMCCellInfo cellInfo = SheetInfo.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                    // The template's RowIndex goes into the id string unchanged. Validate_2
                    // subtracts one before it indexes Cells, so template indices match the
                    // one-based numbers used in id strings.
                    cellFormat = "AB_" + cellInfo.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                    // K_19 is also the cell that cellId_PL1_ct9 names. Validate_2 reads it as
                    // ct18.
                    cellFormat = "K_19";
                    GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                    GeneralFunctions.SaveAllCellTypeOfSheet(viewPL1, SheetInfo, 1);
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Bắt sự kiện CellChange
        /// <summary>
        /// Handles an edit on sheet 0. When the code cell P_58 changes, it reformats sheets 0, 1
        /// and 2 and repoints four total formulas. When certain rows of column AV change, it
        /// rewrites the formulas that depend on them. These formulas read column BG, or column BH
        /// when the code is "VND". The cell types of sheet 0 are saved in every case.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The body acts only when sheet 0 is active. The save at the end still runs
                // whichever sheet is active.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 0)
                {
                    SheetView View = winFpSpread.Sheets[0];
                    // Each default formula is a bare reference into column BG. The VND branches
                    // switch it to column BH, so "BG75" becomes "BH75", and the target cell then
                    // shows that cell's value.
                    string cellFormatTinhCt5_18 = "BG75";
                    string cellFormatTinhCt6_19 = "BG78";
                    string cellFormatTinhCt7 = "BG79";
                    string cellFormatTinhCt10_23 = "BG84";
                    string cellFormatTinhCt11 = "BG85";
                    string cellFormatTinhCt11_19 = "BG86";
                    string cellFormatTinhCt12 = "BG87";
                    string cellFormatTinhCt13_20 = "BG88";
                    string cellFormatTinhCt14 = "BG89";
                    string cellFormatTinhCt15 = "BG90";
                    string cellFormatTinhCt17_21 = "BG92";
                    string maLoaiTien;
                    // iRow and iCol are compared with the zero-based ids plus one, so they are
                    // one-based here. The test fires only when P_58, the displayed name cell, is
                    // the edited cell.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        // This applies the code to the sheet-0 cell list held in the cellFormat
                        // field, before that field is reused for sheets 1 and 2 below.
                        GeneralFunctions.changFormatCell(View, cellFormat, maLoaiTien);
                        // Only ct38, ct39, ct40 and ct42 are repointed on a code change. Their
                        // formulas are rewritten even when the code is not "VND", which sets them
                        // back to column BG.
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt13_20 = "BH88";
                            cellFormatTinhCt14 = "BH89";
                            cellFormatTinhCt15 = "BH90";
                            cellFormatTinhCt17_21 = "BH92";
                        }
                        View.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = cellFormatTinhCt13_20;
                        View.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = cellFormatTinhCt14;
                        View.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = cellFormatTinhCt15;
                        View.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = cellFormatTinhCt17_21;
                        // The field's sheet-0 list is kept here, because the code below builds the
                        // sheet-1 and sheet-2 lists in the same field.
                        string cellFormatQTT = cellFormat;

                        #region Sự kiện cell change cho sheet PL1
                        // Despite the variable name, this is sheet 2. The block mirrors
                        // AutoBindData_2 and then recopies the AV formulas of every data row into
                        // AB.
                        SheetView viewPL1 = winFpSpread.Sheets[2];
                        HTKKCMCSheetInfo SheetInfoPL1 = ToKhaiInfo.SheetInfos[2];
                        if (SheetInfoPL1 != null)
                        {
                            HTKKCMCTableInfo tbInfo = SheetInfoPL1.Tables[0];
                            int rowStartData = tbInfo.Location.DataLocationTemplateRowStart;
                            cellFormat = "";
                            for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                            {
                                cellFormat += "AB_" + (rowStartData + i) + "###";
                            }
                            if (cellFormat.Length >= 3)
                                cellFormat = cellFormat.Substring(0, cellFormat.Length - 3);
                            GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                            cellFormat = "";
                            HTKKCMCCellInfo cellInfo = SheetInfoPL1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                            cellFormat = "AB_" + cellInfo.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                            cellFormat = "K_19";
                            GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }
                        #endregion

                        #region Sự kiện cell change cho sheet PL2_1
                        // The variable is reused for sheet 1, whose formatted column is AJ. Its
                        // total cell is found by the tongCot8 path, not by the tongCong path used
                        // on sheet 2.
                        viewPL1 = winFpSpread.Sheets[1];
                        SheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                        if (SheetInfoPL1 != null)
                        {
                            HTKKCMCTableInfo tbInfo = SheetInfoPL1.Tables[0];
                            int rowStartData = tbInfo.Location.DataLocationTemplateRowStart;
                            cellFormat = "";
                            for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                            {
                                cellFormat += "AJ_" + (rowStartData + i) + "###";
                            }
                            if (cellFormat.Length >= 3)
                                cellFormat = cellFormat.Substring(0, cellFormat.Length - 3);
                            GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                            cellFormat = "";
                            // The sheet-1 template must contain this static cell, or the
                            // dereference below throws.
                            HTKKCMCCellInfo cellInfo = SheetInfoPL1.StaticCells.Find(cell => cell.Path == "PL02_1_PL_DK/BangSLuongVaDThu/tongCot8");
                            cellFormat = "AJ_" + cellInfo.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(viewPL1, cellFormat, maLoaiTien);
                        }
                        #endregion
                        // The field is restored, so later formatting on sheet 0 again uses the
                        // sheet-0 list.
                        cellFormat = cellFormatQTT;
                    }

                    // The rows are one-based sheet rows. Every ct id lies in column AV, so each
                    // column test in these blocks checks for an edit in column AV.
                    if (iRow >= 76 && iRow <= 77 && CellId_ct28[0] + 1 == iCol)
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            // Each block builds a new string from its own local default. A "BG"
                            // value left over from an earlier block therefore never leaks into
                            // another formula.
                            cellFormatTinhCt5_18 = cellFormatTinhCt5_18.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = cellFormatTinhCt5_18;
                    }
                    // Rows 76 and 77 match both this block and the previous one, so an edit there
                    // rewrites ct28 and ct29 in order.
                    if (((iRow >= 73 && iRow <= 77) && CellId_ct28[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt6_19 = cellFormatTinhCt6_19.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = cellFormatTinhCt6_19;
                    }
                    if (((iRow == 71 || iRow == 74) && CellId_ct30[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt7 = cellFormatTinhCt7.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = cellFormatTinhCt7;
                    }
                    // A change in row 74 rewrites both ct30 and ct34. A change in row 81 rewrites
                    // ct34 here and several later totals below.
                    if (((iRow == 74 || iRow == 81) && CellId_ct34[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt10_23 = cellFormatTinhCt10_23.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cellFormatTinhCt10_23;
                    }
                    if (((iRow == 73 || iRow == 81 || iRow == 83 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt11 = cellFormatTinhCt11.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = cellFormatTinhCt11;
                    }
                    // The row set is the previous block's set plus rows 84 and 85, and this block
                    // writes the ct36 cell, AV_86.
                    if (((iRow == 73 || iRow == 81 || iRow == 83 || iRow == 84 || iRow == 85 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt11_19 = cellFormatTinhCt11_19.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cellFormatTinhCt11_19;
                    }
                    if (((iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt12 = cellFormatTinhCt12.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = cellFormatTinhCt12;
                    }
                    if (((iRow == 83 || iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt14 = cellFormatTinhCt14.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = cellFormatTinhCt14;
                    }
                    // This block has the widest row set of those writing a single total. An edit
                    // in any listed row repoints ct40 at BG90, or BH90 for "VND".
                    if (((iRow == 83 || iRow == 80 || iRow == 75 || iRow == 73 || iRow == 81 || iRow == 85 || iRow == 87 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt15 = cellFormatTinhCt15.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = cellFormatTinhCt15;
                    }
                    if (((iRow == 89 || iRow == 90 || iRow == 83 || iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt13_20 = cellFormatTinhCt13_20.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = cellFormatTinhCt13_20;
                    }
                    // Rows 88 to 91 include cells that earlier blocks themselves fill with
                    // formulas. An edit there reaches ct42 only through this explicit list.
                    if (((iRow == 88 || iRow == 91 || iRow == 89 || iRow == 90 || iRow == 83 || iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[0] + 1 == iCol))
                    {
                        maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cellFormatTinhCt17_21 = cellFormatTinhCt17_21.Replace("BG", "BH");
                        }
                        View.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = cellFormatTinhCt17_21;
                    }

                    // Tinh Col5
                    if (((iRow == 89 || iRow == 90 || iRow == 83 || iRow == 80 || iRow == 75 || iRow == 88 || (iRow >= 76 && iRow <= 77)) && CellId_ct34[0] + 1 == iCol))
                    {
                        // An edit in these rows of column AV recopies the AV formula of every data
                        // row on sheet 2 into column AB.
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                }
                // The sheet-0 cell types are saved even when the active sheet was not 0 and
                // nothing above ran.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], SheetInfo, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles an edit on sheet 1. A change in column Y or AD copies the AV formula of the
        /// edited row into AJ of the same row. The cell types of sheet 1 are then saved.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 1)
                {
                    SheetView viewPL1 = winFpSpread.Sheets[1];

                    // Col1 = Col25
                    if (idxPL1_ColY + 1 == iCol || idxPL1_ColAD + 1 == iCol)
                    {
                        // iRow is one-based, so subtracting one gives the row index for Cells.
                        // With an edit in row 25, row index 24 gets its AJ formula from AV.
                        viewPL1.Cells[(int)iRow - 1, idxPL1_ColAJ].Formula = viewPL1.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }
                }
                // The save targets sheet 1 and its own metadata whichever sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles an edit on sheet 2. A change in column U copies the AV formula of the edited row
        /// into AB, which is the per-row version of what tinhCt5 does for every data row.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 2)
                {
                    SheetView viewPL1 = winFpSpread.Sheets[2];

                    //Col5  = Col23
                    if (idxPL1_ColU + 1 == iCol)
                    {
                        viewPL1.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = viewPL1.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Bắt sự kiện ButtonClick
        /// <summary>
        /// Keeps the two ct16 checkboxes on sheet 0 from both being ticked by a click. Here idxRow
        /// and idxCol are compared with the ids directly, without the plus one used by the
        /// CellChange handlers, so they arrive zero-based.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView View = winFpSpread.Sheets[0];
                    #region CheckBox chi cục, đội thuế
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // The cell already holds the value after the click. Convert.ToBoolean
                        // turns a null value into false.
                        bool valueCellCurent = Convert.ToBoolean(View.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        // Only a tick clears the other box. Unticking leaves the other box
                        // unchanged, so both boxes can end up empty, and Validate_0 flags that
                        // when agent data exists.
                        if (valueCellCurent) View.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool valueCellCurent = Convert.ToBoolean(View.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (valueCellCurent) View.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                        return;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Hàm tính các trường trên PL1
        /// <summary>
        /// Copies the AV formula into column AB for every data row of sheet 2's first table. It
        /// does nothing when sheet 2 has no metadata.
        /// </summary>
        void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView viewPL1 = winFpSpread.Sheets[2];

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                if (SheetInfo != null)
                {
                    HTKKCMCTableInfo tbInfo = SheetInfo.Tables[0];
                    // The metadata start row is one-based, so subtracting one gives the Cells
                    // index of the first data row.
                    int rowStartData = tbInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                    {
                        // The formula is copied as written. Whatever relative references it holds
                        // are left for the spreadsheet to resolve in its new column.
                        viewPL1.Cells[rowStartData + i, idxPL1_ColAB].Formula = viewPL1.Cells[rowStartData + i, idxPL1_ColAV].Formula;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Hàm validate
        /// <summary>
        /// Runs both validators and then applies the caller's levels. In levelWarning, key is a tab
        /// index and value is a level: 2 forces pink, 1 turns a white tab yellow, and any other
        /// value turns the tab white. It returns false when tab 0 or tab 2 ends pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // When sheet 0 passed, the caller's level for tab 0 is reset to 0. A stale level
                // then cannot turn a clean sheet 0 pink again in the loop below.
                if (winFpSpread.TabStrip[0].BackColor == Color.White)
                {
                    if (levelWarning.ContainsKey(0)) levelWarning[0] = 0;
                }
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // A level other than 1 or 2 turns the tab white even if a validator just made it
                // pink. A level of 1 leaves a pink tab pink, because it only acts on a white tab.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (value != 1 && value != 2) winFpSpread.TabStrip[key].BackColor = Color.White;
                }
                // Only tabs 0 and 2 decide the result. A pink tab 1 set through levelWarning is
                // shown but does not make the data invalid.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                    || winFpSpread.TabStrip[2].BackColor == Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validates sheet 0 and colours tab 0. It checks the ct16 checkbox pair against whether an
        /// agent tax code exists, compares five AV totals with their BG or BH counterparts within a
        /// tolerance, and requires a value in column AN on listed rows. Each check first clears its
        /// old mark, so a fixed cell loses its pink.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView View = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                int countWarning = 0;
                string message_E19 = HTKKFile.GetMessage(View, CellId_E19);
                string message_E25 = HTKKFile.GetMessage(View, CellId_E25);
                string message_E29 = HTKKFile.GetMessage(View, CellId_E29);
                string message_E31 = HTKKFile.GetMessage(View, CellId_E31);
                string message_E32 = HTKKFile.GetMessage(View, CellId_E32);

                // Convert.ToBoolean returns false for a null cell value, so an untouched checkbox
                // counts as unticked.
                bool CheckboxDonVi = Convert.ToBoolean(View.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool CheckboxDaily = Convert.ToBoolean(View.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                #region Validate CT16
                // The old marks are cleared before the new checks, so a pair fixed since the last
                // run ends up unmarked.
                HTKKFile.RemoveValidate(View, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                HTKKFile.RemoveValidate(View, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);

                // With an agent tax code, exactly one box must be ticked, and both-ticked and
                // none-ticked get different messages. Without one, only both-ticked is flagged.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (CheckboxDonVi && CheckboxDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(View, CellId_ct16_daily[1], CellId_ct16_daily[0], message_E25);
                        HTKKFile.SetNodeBackGroundPink(View, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message_E25);
                        countWarning = 2;
                    }
                    else if (!CheckboxDonVi && !CheckboxDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(View, CellId_ct16_daily[1], CellId_ct16_daily[0], message_E19);
                        HTKKFile.SetNodeBackGroundPink(View, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message_E19);
                        countWarning = 2;
                    }
                }
                else
                {
                    if (CheckboxDonVi && CheckboxDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(View, CellId_ct16_daily[1], CellId_ct16_daily[0], message_E29);
                        HTKKFile.SetNodeBackGroundPink(View, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message_E29);
                        countWarning = 2;
                    }
                }
                #endregion

                #region Validate Cột 5
                string maLoaiTien = View.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Despite the name, these are one-based row numbers: the total rows that have an
                // AV value and a BG reference value (BH for VND).
                int[] colIdxCheck = new int[] { 87, 88, 89, 90, 92 };
                for (int i = 0; i < colIdxCheck.Length; i++)
                {
                    int[] idxCt4 = GeneralFunctions.ArrayCellId("AV_" + colIdxCheck[i]);
                    // The comparison column follows the code: AV_87 is checked against BH_87 when
                    // the code is "VND" and against BG_87 otherwise.
                    int[] idxCt5 = GeneralFunctions.ArrayCellId((maLoaiTien == "VND" ? "BH_" : "BG_") + colIdxCheck[i]);
                    double ct5 = ConvertHelpers.ConvertToDouble(View.Cells[idxCt5[1], idxCt5[0]].Value);
                    double ct4 = ConvertHelpers.ConvertToDouble(View.Cells[idxCt4[1], idxCt4[0]].Value);
                    double MinCan = 0;
                    HTKKFile.RemoveValidateBackGround(View, idxCt4[1], idxCt4[0]);
                    if (maLoaiTien != "VND") {
                        // The tolerance is 0.1% of the reference, capped at 5, or at 100000 for
                        // VND. A reference of 2000 gives 2, so an AV value between 1998 and 2002
                        // passes. A reference of 10000 gives 10, which is capped to 5.
                        MinCan = Math.Abs(ct5) * 0.001 < 5 ? Math.Abs(ct5) * 0.001 : 5;
                    } else {
                        MinCan = Math.Abs(ct5) * 0.001 < 100000 ? Math.Abs(ct5) * 0.001 : 100000;
                    }
                    // The test compares absolute values, so an AV value of -2000 passes against a
                    // reference of 2000.
                    if (Math.Abs(ct4) > Math.Abs(ct5) + MinCan || Math.Abs(ct4) < Math.Abs(ct5) - MinCan)
                    {
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(View, idxCt4[1], idxCt4[0], message_E31);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(View, idxCt4[1], idxCt4[0], message_E32);
                        }
                        countWarning = 2;
                    }
                }
                #endregion

                #region Validate Cac cell bieu thue
                // Rows 80 to 82 are not in this list, so an empty AN cell there is never flagged.
                int[] idxCheckBieuThue = new int[] { 73, 74, 75, 76, 77, 78, 79, 83, 84, 85, 86, 87 };
                for (int i = 0; i < idxCheckBieuThue.Length; i++)
                {
                    int[] cellIdAT = GeneralFunctions.ArrayCellId("AN_" + idxCheckBieuThue[i]);
                    // The mark is cleared first, so a cell filled since the last run becomes
                    // unmarked.
                    HTKKFile.RemoveValidate(View, cellIdAT[1], cellIdAT[0], false);
                    string ct5BieuThue = View.Cells[cellIdAT[1], cellIdAT[0]].Text;
                    if (string.IsNullOrEmpty(ct5BieuThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(View, cellIdAT[1], cellIdAT[0], message_E19);
                        countWarning = 2;
                    }
                }
                #endregion

                // Every failed check above sets countWarning to 2, so any failure turns tab 0
                // pink. With no failure, tab 0 turns white.
                if (countWarning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (countWarning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the data rows and the total of sheet 2 (PL1), and colours tab 2. Messages for the
        /// column 5 gap are read from sheet 0, because that is where those texts are.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView viewQTT = winFpSpread.Sheets[0];
                SheetView View = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                // Without metadata for sheet 2, the method returns before it colours the tab, so
                // tab 2 keeps its earlier colour.
                if (SheetInfo == null) return;
                int countWarning = 0;
                string message_E19 = HTKKFile.GetMessage(View, CellId_E19);
                string message_E13 = HTKKFile.GetMessage(View, CellId_E13);
                string message_E36 = HTKKFile.GetMessage(View, GeneralFunctions.ArrayCellId("E_36"));
                string message_E30 = HTKKFile.GetMessage(View, CellId_E30);
                string message_E31 = HTKKFile.GetMessage(viewQTT, CellId_E31);
                string message_E32 = HTKKFile.GetMessage(viewQTT, CellId_E32);

                // A sheet with no table skips the row and total checks entirely, and its tab turns
                // white.
                HTKKCMCTableInfo tbInfo = SheetInfo != null && SheetInfo.Tables != null && SheetInfo.Tables.Count > 0 ? SheetInfo.Tables[0] : null;
                // The total checks and the empty-row path dereference this cell without a null
                // test. Whenever a table exists, the template must therefore hold the pathU29
                // static cell.
                HTKKCMCCellInfo cellInfoU29 = SheetInfo.StaticCells.Find(cell => cell.Path == "pathU29");
                HTKKCMCCellInfo cellInfoTongCong = SheetInfo.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                // This becomes true once any row needs validating, and stays true. The total cell
                // must then read 100.
                bool haveTinhThueGTGT = false;

                if (tbInfo != null)
                {
                    int rowStartData = tbInfo.Location.DataLocationTemplateRowStart - 1;
                    // The array takes its length from the row template and must have at least five
                    // slots. Slot 3 is never written here, so HaveToValidateRow receives null in
                    // that position.
                    string[] cellValue = new string[tbInfo.RowsInfo.Cells.Count];

                    for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                    {
                        cellValue[0] = View.Cells[rowStartData + i, idxPL1_ColD].Text;
                        cellValue[1] = View.Cells[rowStartData + i, idxPL1_ColL].Text;
                        cellValue[2] = View.Cells[rowStartData + i, idxPL1_ColU].Text;
                        cellValue[4] = View.Cells[rowStartData + i, idxPL1_ColAL].Text;

                        // The row counts as empty when columns D, L, U and AL all show nothing, or
                        // show only the "0,0000" zero text.
                        string dataRow = cellValue[0] + cellValue[1] + cellValue[2] + cellValue[4];
                        // "0,0000" is what an empty row shows with a comma decimal format. The
                        // first empty row ends the row loop: later rows are skipped, but the total
                        // check and the tab colour still run.
                        if (string.IsNullOrEmpty(dataRow) || dataRow.Equals("0,0000"))
                        {
                            // Xoa icon, nen mau cua hang khong nhap gia tri
                            HTKKFile.RemoveValidate(View, rowStartData + i, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(View, rowStartData + i, idxPL1_ColL, false);

                            // The total cell's mark is cleared whenever the loop meets an empty
                            // row. The total check below then sets it again if needed.
                            HTKKFile.RemoveValidateBackGround(View, cellInfoU29.CellTemplate.RowIndex - 1, cellInfoU29.CellTemplate.ColIndex - 1);
                            break; // Vi gia tri khong nhap, thi cac vong lap phia duoi cung khong thuc thi
                        }

                        // kiểm tra xem có phải validate thuế GTGT không
                        bool isCheck = GeneralFunctions.HaveToValidateRow(tbInfo.RowsInfo, cellValue);
                        // The flag only moves from false to true. A later row that needs no check
                        // cannot clear it.
                        if (isCheck) haveTinhThueGTGT = isCheck;

                        if (!isCheck)
                        {
                            // Xoa icon, nen mau cua hang
                            HTKKFile.RemoveValidate(View, rowStartData + i, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(View, rowStartData + i, idxPL1_ColL, false);

                            HTKKFile.RemoveValidateBackGround(View, cellInfoU29.CellTemplate.RowIndex - 1, cellInfoU29.CellTemplate.ColIndex - 1);
                            continue;
                        }
                        else
                        {
                            // Xoa icon, nen mau cua hang
                            HTKKFile.RemoveValidate(View, rowStartData + i, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(View, rowStartData + i, idxPL1_ColL, false);

                            #region Validate Cột 1
                            // Column D must pass ValidateBase.CheckMaSoThue. A failure marks that
                            // cell and makes tab 2 pink.
                            if (!ValidateBase.CheckMaSoThue(cellValue[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(View, rowStartData + i, idxPL1_ColD, message_E13);
                                countWarning = 2;
                            }
                            #endregion

                            #region Validate Cột 2
                            if (string.IsNullOrEmpty(cellValue[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(View, rowStartData + i, idxPL1_ColL, message_E19);
                                countWarning = 2;
                            }
                            #endregion

                            #region Validate Cột 5
                            // The code is read from sheet 0 on each row, because the sheet-2 rows
                            // follow the sheet-0 code.
                            string maLoaiTien = viewQTT.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                            // The id strings need one-based row numbers, hence the plus one. With
                            // a metadata start row of 20, rowStartData is 19 and row 0 builds
                            // "AB_20" and "AV_20".
                            int[] idxCt4 = GeneralFunctions.ArrayCellId("AB_" + (rowStartData + i + 1));
                            int[] idxCt5 = GeneralFunctions.ArrayCellId("AV_" + (rowStartData + i + 1));
                            // In this block, ct5 is the AV value and ct4 the AB value. The AB cell
                            // is marked when it falls outside the AV value plus or minus the
                            // tolerance, which follows the same rule as Validate_0.
                            double ct5 = ConvertHelpers.ConvertToDouble(View.Cells[idxCt5[1], idxCt5[0]].Value);
                            double ct4 = ConvertHelpers.ConvertToDouble(View.Cells[idxCt4[1], idxCt4[0]].Value);
                            double MinCan = 0;
                            HTKKFile.RemoveValidateBackGround(View, idxCt4[1], idxCt4[0]);
                            if (maLoaiTien != "VND") {
                                MinCan = Math.Abs(ct5) * 0.001 < 5 ? Math.Abs(ct5) * 0.001 : 5;
                            } else {
                                MinCan = Math.Abs(ct5) * 0.001 < 100000 ? Math.Abs(ct5) * 0.001 : 100000;
                            }
                            if (Math.Abs(ct4) > Math.Abs(ct5) + MinCan || Math.Abs(ct4) < Math.Abs(ct5) - MinCan)
                            {
                                if (maLoaiTien != "VND")
                                {
                                    HTKKFile.SetNodeBackGroundPink(View, idxCt4[1], idxCt4[0], message_E31);
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(View, idxCt4[1], idxCt4[0], message_E32);
                                }
                                countWarning = 2;
                            }
                            #endregion
                        }
                    }

                    #region Validate Tổng cộng
                    double ct9 = Convert.ToDouble(View.Cells[cellInfoU29.CellTemplate.RowIndex - 1, cellInfoU29.CellTemplate.ColIndex - 1].Value);
                    double ct18 = Convert.ToDouble(View.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value);
                    // The total must equal exactly 100, but only when some row needed validating.
                    // With no such row, any value is accepted and the mark is cleared.
                    if (ct9 != 100 && haveTinhThueGTGT)
                    {
                        HTKKFile.SetNodeBackGroundPink(View, cellInfoU29.CellTemplate.RowIndex - 1, cellInfoU29.CellTemplate.ColIndex - 1, message_E36);
                        countWarning = 2;
                    }
                    else
                    {
                        // Xoa icon, nen mau cho tong cot
                        HTKKFile.RemoveValidateBackGround(View, cellInfoU29.CellTemplate.RowIndex - 1, cellInfoU29.CellTemplate.ColIndex - 1);
                    }
                    #endregion
                }

                // The result colours tab 2, the tab of the sheet checked.
                if (countWarning == 2) winFpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (countWarning == 1) winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        public static void UpdateFormula_1(FpSpread winFpSpread)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static void Refresh_1(FpSpread winFpSpread)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Each id string has the form "Column_Row" with a one-based row, as ArrayCellId takes it.
        /// </summary>
        string cellId_O30 = "O_30";
        string cellId_P30 = "P_30";
        string cellId_Q30 = "Q_30";
        string cellId_W31 = "W_31";
        string cellId_O31 = "O_31";
        string cellId_R30 = "R_30";
        string cellId_W30 = "W_30";
        /// <summary>
        /// These are the two ct16 checkboxes. ButtonClick_0 keeps them from both being ticked by a
        /// click, and Validate_0 checks them against the agent tax code.
        /// </summary>
        string cellId_ct16_donvi = "Q_54";
        string cellId_ct16_daily = "Y_54";
        /// <summary>
        /// The ct ids all lie in column AV. CellChange_0 rewrites their formulas as BG or BH
        /// references.
        /// </summary>
        string cellId_ct28 = "AV_75";
        string cellId_ct29 = "AV_78";
        string cellId_ct30 = "AV_79";
        string cellId_ct34 = "AV_84";
        string cellId_ct35 = "AV_85";
        string cellId_ct36 = "AV_86";
        string cellId_ct37 = "AV_87";
        string cellId_ct38 = "AV_88";
        string cellId_ct39 = "AV_89";
        string cellId_ct40 = "AV_90";
        string cellId_ct42 = "AV_92";
        /// <summary>
        /// These two ids are computed once when the object is built, while the properties above
        /// recompute on every read.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("U_30");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("T_30");
        string cellId_PL1_ct9 = "K_19";
        /// <summary>
        /// Holds the sheet-0 cells, joined by "###", that take the code-dependent number format.
        /// AutoBindData_0 and CellChange_0 pass it to changFormatCell, and CellChange_0 overwrites
        /// it and restores it within a single call.
        /// </summary>
        string cellFormat = "AV_80###AV_88###AV_89###AV_90###AV_91###AV_92";
    }
}
