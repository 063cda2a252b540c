/*
 * Reconfigures sheet 16 of the form after its data has been bound. It reads several cells as
 * booleans and, depending on them, hides or shows marked rows, locks or unlocks input cells,
 * writes or clears cell formulas and forces some column N values to zero. Every position is a
 * fixed template row shifted by offsets built from the row counts of the sheet's repeating tables,
 * so the layout holds however many detail rows each table has. The passes run in a fixed order,
 * and later passes over column N override lock states set by earlier ones. An exception stops the
 * remaining passes and is only logged.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        #region Chuc nang tu dong bind giu lieu trong form
        /// <summary>
        /// ham bind du lieu tu file mdt HTKK enity vao model du lieu subform
        /// sheet [16]
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        public void AutoBindData_16(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Every step below runs inside this block, so a bad index or failed conversion stops
            // all later passes. Changes already applied to the sheet stay in place, and the
            // failure is handled by the logging catch at the end.
            try
            {
                // The spread sheet and the entity sheet info are both taken by position 16, so the
                // two collections must list sheets in the same order. If either index is out of
                // range, the exception goes to the catch below.
                SheetView sheetView = winFpSpread.Sheets[16];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
                // This base offset is the full row count of Tables[0], with no minus one. It is
                // added directly to the fixed rows 38, 40, 42 and 51 used by the first two
                // sections.
                int numRowKetquakinhdoanhOutput = sheetInfo.Tables[0].RowsValues.Count;
                // Each later offset adds the next table's row count minus one, so a table with
                // only its single template row does not shift anything below it. For example, if
                // Tables[0] has 3 rows and Tables[1] has 2, this gives 3 + 2 - 1 = 4. A table with
                // zero rows would pull every later position up by one.
                int numRowPhantichtinhhinhsanxuatkinhdoanhInput = (numRowKetquakinhdoanhOutput) + (sheetInfo.Tables[1].RowsValues.Count) - 1;
                int numRowBangcandoiketoanOutput = (numRowPhantichtinhhinhsanxuatkinhdoanhInput) + (sheetInfo.Tables[2].RowsValues.Count) - 1;
                int numRowBangcandoiketoanInput = (numRowBangcandoiketoanOutput) + (sheetInfo.Tables[3].RowsValues.Count) - 1;
                int numRowThuettindupnamtruocchuyentoi = (numRowBangcandoiketoanInput) + (sheetInfo.Tables[4].RowsValues.Count) - 1;
                // The chain continues table by table. Only three links are used later for
                // positioning, and the ones in between only carry the running total forward.
                int numgiamthuettndnduocgiamtrong = (numRowThuettindupnamtruocchuyentoi) + (sheetInfo.Tables[5].RowsValues.Count) - 1; 
                // This offset covers Tables[0] through Tables[6]. It shifts the block around fixed
                // rows 100 to 122, which includes the X_102 flag and the 106 to 122 rows
                // configured below.
                int numdieuchinhgiamthuettndnduocgiamtrong = (numgiamthuettndnduocgiamtrong) + (sheetInfo.Tables[6].RowsValues.Count) - 1;
                int numgiamthuettndncuadoanhnghieptrongthoigian = (numdieuchinhgiamthuettndnduocgiamtrong) + (sheetInfo.Tables[7].RowsValues.Count) - 1;
                int numdieuchinhgiamthuettndndtrongthoigian = (numgiamthuettndncuadoanhnghieptrongthoigian) + (sheetInfo.Tables[8].RowsValues.Count) - 1;
                // This offset covers Tables[0] through Tables[9]. It shifts the X_132 flag at row
                // 130 and the rows 136 to 150 it controls.
                int numhongkhoananhhuongdntrongkhungbientodich = (numdieuchinhgiamthuettndndtrongthoigian) + (sheetInfo.Tables[9].RowsValues.Count) - 1;
                // This offset covers Tables[0] through Tables[10]. It shifts the X_162 flag at row
                // 160 and the rows 166 to 199 used in the balance sheet and last sections.
                int numhongkhoanapdtrongthoigiananhhuongthientai = (numhongkhoananhhuongdntrongkhungbientodich) + (sheetInfo.Tables[10].RowsValues.Count) - 1;
                
                #region phân tích tình hình sản xuất kinh doanh
                // The flag cell sits at row 38 plus the base offset, in the column given by the
                // first element of the N_40 cell id array. Every flag read in this method uses the
                // same pattern: a row taken from the layout and a column taken from a cell id.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[38 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    // Starting at row 51 plus the base offset and stopping at NonEmptyRowCount,
                    // only rows carrying the text "x" in column AR are hidden. Rows without that
                    // marker, and rows past the last non-empty row, keep their current visibility.
                    for (int m = 51 + numRowKetquakinhdoanhOutput; m < sheetView.NonEmptyRowCount; m++)
                    {
                        if (sheetView.Cells[m, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                            sheetView.Rows[m].Visible = false;
                    }
                }
                else
                {
                    // This loop scans the same range and shows the same marked rows again, so
                    // clearing the flag undoes the hiding done by the branch above.
                    for (int m = 51 + numRowKetquakinhdoanhOutput; m < sheetView.NonEmptyRowCount; m++)
                    {
                        if (sheetView.Cells[m, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                            sheetView.Rows[m].Visible = true;
                    }
                }
                #endregion

                #region Bảng cân đối kế toán
                // The adjustment branch is taken when either the row 40 or the row 42 cell reads
                // as true. Both cells are read from the column of the N_42 cell id. Only when both
                // read as false does the default branch at the end of this region run.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
                    ||  ConvertHelpers.ConvertToBool(sheetView.Cells[42+ numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    // This loop covers Tables[1] through Tables[8]; Tables[0] and Tables[9] onward
                    // are handled separately. Each table's rows run from its
                    // DataLocationTemplateRowStart minus one, for as many rows as its RowsValues
                    // holds.
                    for (int m = 1; m < 9; m++)
                    {
                        for (int n = sheetInfo.Tables[m].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[m].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[m].RowsValues.Count; n++)
                        {
                            // In adjustment mode, H, R and AF to AI stay editable, while J, N, V,
                            // AB and AJ are locked. The M, Y and AE formulas are cleared, so those
                            // cells stop computing. The default branch restores all of these.
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                        }
                    }

                    #region chi tiêu phụ thuộc cột điều chỉnh tăng
                    // This pass runs when the row 40 cell is true. It lays out the 17 fixed rows
                    // 106 to 122 plus the offset. Depending on the row, each cell becomes a locked
                    // formula, a locked plain cell, or an editable V input.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int j = 106 + numdieuchinhgiamthuettndndtrongthoigian; j < 123 + numdieuchinhgiamthuettndndtrongthoigian; j++)
                        {
                            // As the default-mode formulas show, where row index n is written as n
                            // + 1, the row numbers in these strings are one higher than the Cells
                            // index. With an offset of 0, j is 109 and each column gets, for
                            // example, M107-M109, a difference of the rows at indexes 106 and 108.
                            if (j == 109 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (j == 111 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                                // Here the first operand is only one row back. With an offset of
                                // 0, j is 111 and the formula is M110-M111, referring to the two
                                // rows directly above index 111.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (j >= 114 + numdieuchinhgiamthuettndndtrongthoigian && j < 119 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                                // Rows 114 to 118 plus the offset (five rows) accept input only in
                                // V. M, N and R are locked, and any V formula is removed so the
                                // typed value is kept.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if ((j == 119 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With an offset of 0, j is 119 and the text becomes
                                // V112-V113-V114+V115-V117. It combines earlier rows of this
                                // block, and the row at j - 3 is left out of the expression.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (j - 7).ToString()).Replace("[2]", (j - 6).ToString()).Replace("[3]", (j - 5).ToString()).Replace("[4]", (j - 4).ToString()).Replace("[5]", (j - 2).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((j == 120 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                // With an offset of 0, j is 120 and each of M, N, R and V gets the
                                // pattern M112-M113-M114, subtracting two later rows from the
                                // first.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((j == 121 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With an offset of 0, j is 121 and the formula is V120+V119+V118,
                                // summing the three rows directly above this one.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (j - 1).ToString()).Replace("[2]", (j - 2).ToString()).Replace("[3]", (j - 3).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((j == 122 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With an offset of 0, j is 122 and the formula is
                                // IF(V122<>0,ROUND(V118/V122*100,3),0). This is the V118 value as
                                // a percentage of V122, rounded to three decimals. The IF returns
                                // 0 instead of dividing when V122 is zero; for example, V118 = 25
                                // and V122 = 200 give 12.5.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", j.ToString()).Replace("[2]", (j - 4).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // This covers the remaining rows 106, 107, 108, 110, 112 and 113
                                // plus the offset. They accept input only in V, which loses any
                                // formula it had.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // In the row 40 mode, every Tables[9] detail row is fully locked in D, M,
                        // N, R and V.
                        for (int n = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    #endregion

                    #region chi tiêu phụ thuộc cột điều chỉnh tăng
                    // This pass runs when the row 42 cell is true. It writes exactly the same
                    // layout for rows 106 to 122, so when both flags are set the block is simply
                    // written twice with the same result.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int j = 106 + numdieuchinhgiamthuettndndtrongthoigian; j < 123 + numdieuchinhgiamthuettndndtrongthoigian; j++)
                        {
                            if (j == 109 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (j == 111 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (j >= 114 + numdieuchinhgiamthuettndndtrongthoigian && j < 119 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if ((j == 119 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (j - 7).ToString()).Replace("[2]", (j - 6).ToString()).Replace("[3]", (j - 5).ToString()).Replace("[4]", (j - 4).ToString()).Replace("[5]", (j - 2).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((j == 120 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((j == 121 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (j - 1).ToString()).Replace("[2]", (j - 2).ToString()).Replace("[3]", (j - 3).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((j == 122 + numdieuchinhgiamthuettndndtrongthoigian))
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", j.ToString()).Replace("[2]", (j - 4).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // Unlike the row 40 pass, this one leaves D alone and unlocks V in the
                        // Tables[9] rows. Because it runs second, V ends up editable when both
                        // flags are set.
                        for (int n = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }
                    #endregion

                    #region chi tiêu phụ thuộc cột điều chỉnh giảm phát sinh do DN
                    // When the row 40 cell is true, rows 166 to 199 plus the last offset are
                    // locked down. Column V is the only input left on the rows that are not
                    // skipped.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) //Điều chỉnh giảm phát sinh do DN
                    {                        
                          for (int j = 166 + numhongkhoanapdtrongthoigiananhhuongthientai; j < 200 + numhongkhoanapdtrongthoigiananhhuongthientai; j++)
                            {
                                // Rows 166, 176, 186, 191 and 194 to 199 (relative to the offset)
                                // are left exactly as they are. The empty block does nothing for
                                // them.
                                if (j == 166 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 176 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 186 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 191 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 194 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 195 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 196 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 197 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 198 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 199 + numhongkhoanapdtrongthoigiananhhuongthientai)
                                    { }
                                else
                                {
                                    // All other rows in the range have M, N and R locked. V loses
                                    // any formula and becomes editable.
                                    sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // The Tables[11] detail rows get D, M, N and R locked. Their V lock
                            // state is not changed here.
                            for (int n = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; n++)
                            {
                                sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                    }
                    #endregion

                    #region chi tiêu phụ thuộc cột điều chỉnh giảm
                    // This block sits inside the adjustment branch, so it runs only when the row
                    // 42 cell is true and the row 40 cell is false.
                    if(!ConvertHelpers.ConvertToBool(sheetView.Cells[40 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int j = 166 + numhongkhoanapdtrongthoigiananhhuongthientai; j < 200 + numhongkhoanapdtrongthoigiananhhuongthientai; j++)
                        {
                            if (j == 166 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 176 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 186 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 191 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 194 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 195 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 196 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 197 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 198 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                    j == 199 + numhongkhoanapdtrongthoigiananhhuongthientai)
                                    { }
                            else if(j == 179+ numhongkhoanapdtrongthoigiananhhuongthientai || j == 182 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 187 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 188 + numhongkhoanapdtrongthoigiananhhuongthientai)
                            {
                                // Rows 179, 182, 187 and 188 (relative to the offset) behave like
                                // the row 40 mode: only V is editable.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;                                
                            }
                            else
                            {
                                // The remaining rows make M, N and R editable inputs, and V
                                // becomes their sum on the same row. For example, index 170 gets
                                // M171+N171+R171.
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (j + 1).ToString());
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // The Tables[11] detail rows become editable in D, M and N, while R stays
                        // locked.
                        for (int n = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                    #endregion


                }
                else
                {
                    // The default mode runs when neither the row 40 nor the row 42 cell is true.
                    // It restores editability and formulas for every area the adjustment branch
                    // changes.
                    for (int m = 1; m < 9; m++)
                    {
                        // This loop starts at DataLocationTemplateRowStart - 1, the same rows
                        // covered by the adjustment branch.
                        for (int n = sheetInfo.Tables[m].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[m].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[m].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            // Each detail row recomputes M as J minus H on its own row. For
                            // example, row index 20 gets J21-H21, and Y likewise becomes V21-R21.
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (n + 1).ToString());
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (n + 1).ToString());
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            // AE adds the absolute values of M and Y, so differences in opposite
                            // directions do not cancel. For example, M = -5 and Y = 3 give 8.
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (n + 1).ToString());
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                        }
                    }     
                    // The formula rows 109, 111 and 119 to 122 get the same formulas as in the
                    // adjustment passes. Only the remaining rows differ, as set in the last branch
                    // below.
                    for (int j = 106 + numdieuchinhgiamthuettndndtrongthoigian; j < 123 + numdieuchinhgiamthuettndndtrongthoigian; j++)
                    {
                        if (j == 109 + numdieuchinhgiamthuettndndtrongthoigian)
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (j == 111 + numdieuchinhgiamthuettndndtrongthoigian)
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (j >= 114 + numdieuchinhgiamthuettndndtrongthoigian && j < 119 + numdieuchinhgiamthuettndndtrongthoigian)
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else if ((j == 119 + numdieuchinhgiamthuettndndtrongthoigian))
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (j - 7).ToString()).Replace("[2]", (j - 6).ToString()).Replace("[3]", (j - 5).ToString()).Replace("[4]", (j - 4).ToString()).Replace("[5]", (j - 2).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if ((j == 120 + numdieuchinhgiamthuettndndtrongthoigian))
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (j - 8).ToString()).Replace("[2]", (j - 7).ToString()).Replace("[3]", (j - 6).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if ((j == 121 + numdieuchinhgiamthuettndndtrongthoigian))
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (j - 1).ToString()).Replace("[2]", (j - 2).ToString()).Replace("[3]", (j - 3).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if ((j == 122 + numdieuchinhgiamthuettndndtrongthoigian))
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", j.ToString()).Replace("[2]", (j - 4).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // In default mode these rows take input in M, N and R, and V sums them
                            // on the same row instead of being typed in.
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (j + 1).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // The Tables[9] detail rows become editable in D, M and N, with R and V
                    // locked.
                    for (int n = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; n++)
                    {
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }
                    // Rows 166 to 199 get the same treatment as in the row 42 only pass above. The
                    // skip list, the four V-only rows and the M+N+R sum rows are all identical.
                    for (int j = 166 + numhongkhoanapdtrongthoigiananhhuongthientai; j < 200 + numhongkhoanapdtrongthoigiananhhuongthientai; j++)
                    {
                        if (j == 166 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 176 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 186 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 191 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 194 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 195 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 196 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 197 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 198 + numhongkhoanapdtrongthoigiananhhuongthientai ||
                                j == 199 + numhongkhoanapdtrongthoigiananhhuongthientai)
                        { }
                        else if (j == 179 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 182 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 187 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 188 + numhongkhoanapdtrongthoigiananhhuongthientai)
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (j + 1).ToString());
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // The Tables[11] detail rows get D, M and N unlocked. R and V keep whatever
                    // lock state they already had.
                    for (int n = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; n++)
                    {
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }

                #endregion

                #region kiểm tra, áp dụng ưu đãi thuế TNDN
                // The X_102 cell sits at row 100 plus the offset for Tables[0] to Tables[6]. When
                // it reads as true, column N of rows 106 to 113 is forced to zero and locked.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[(100 + numdieuchinhgiamthuettndndtrongthoigian), GeneralFunctions.ArrayCellId("X_102")[0]].Value))//có áp dụng ưu đãi thuế
                {
                    // Rows 109 and 111 are skipped because their N cells hold the difference
                    // formulas set above. Every other row has its N value and lock overridden,
                    // regardless of what the earlier section left.
                    for (int j = 106 + numdieuchinhgiamthuettndndtrongthoigian; j < 114 + numdieuchinhgiamthuettndndtrongthoigian; j++)
                    {
                        if (j == 109 + numdieuchinhgiamthuettndndtrongthoigian || j == 111 + numdieuchinhgiamthuettndndtrongthoigian)
                        {
                        }
                        else
                        {
                            // N is set to a value of 0 and then locked, so the user cannot enter
                            // an amount there while this flag is on.
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // The Tables[9] detail rows get the same zeroed and locked N column.
                    for (int n = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; n++)
                    {
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else//không áp dụng ưu đãi thuế
                {
                    // The first cell is the same row 40 flag used above. The second reads row 42
                    // in the column of the N_44 cell id, not N_42. Either one being true zeroes
                    // and locks N, just as the X_102 flag does.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value) //Điều chỉnh giảm phát sinh do doanh nghiệp
                        ||ConvertHelpers.ConvertToBool(sheetView.Cells[42 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_44")[0]].Value))//điều chỉnh giảm do cơ quan có thẩm quyền
                    {
                        for (int j = 106 + numdieuchinhgiamthuettndndtrongthoigian; j < 114 + numdieuchinhgiamthuettndndtrongthoigian; j++)
                        {
                            if (j == 109 + numdieuchinhgiamthuettndndtrongthoigian || j == 111 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                            }
                            else
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int n = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With no flag set, N in rows 106 to 113 (except 109 and 111) loses any
                        // formula and becomes editable again.
                        for (int j = 106 + numdieuchinhgiamthuettndndtrongthoigian; j < 114 + numdieuchinhgiamthuettndndtrongthoigian; j++)
                        {
                            if (j == 109 + numdieuchinhgiamthuettndndtrongthoigian || j == 111 + numdieuchinhgiamthuettndndtrongthoigian)
                            {
                            }
                            else
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        for (int n = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; n++)
                        {
                            // In the Tables[9] rows, N is only unlocked. Unlike the fixed rows
                            // above, its formula is not cleared, so whatever value or formula it
                            // already holds is kept.
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                #endregion

                #region chỉ tiêu giảm thuế TNDN đối với tổ chứ hoạt động trong thời gian giãn cách
                // The X_132 cell sits at row 130 plus the offset for Tables[0] to Tables[9]. It
                // controls N in rows 136 to 150 and in the Tables[10] detail rows.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[(130 + numhongkhoananhhuongdntrongkhungbientodich), GeneralFunctions.ArrayCellId("X_132")[0]].Value))//chọn chỉ tiêu 135
                {
                    // Rows 138, 141 and 147 (relative to the offset) are left untouched. Every
                    // other row in 136 to 150 gets N set to 0 and locked.
                    for (int j = 136 + numhongkhoananhhuongdntrongkhungbientodich; j < 151 + numhongkhoananhhuongdntrongkhungbientodich; j++)
                    {
                        if (j == 138 + numhongkhoananhhuongdntrongkhungbientodich || j == 141 + numhongkhoananhhuongdntrongkhungbientodich || j == 147 + numhongkhoananhhuongdntrongkhungbientodich)
                        {
                        }
                        else
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // The Tables[10] detail rows have N zeroed and locked in the same way.
                    for (int n = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; n++)
                    {
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else//không chọn chỉ tiêu
                {
                    // With the flag off, the same rows have any N formula removed and N made
                    // editable.
                    for (int j = 136 + numhongkhoananhhuongdntrongkhungbientodich; j < 151 + numhongkhoananhhuongdntrongkhungbientodich; j++)
                    {
                        if (j == 138 + numhongkhoananhhuongdntrongkhungbientodich || j == 141 + numhongkhoananhhuongdntrongkhungbientodich || j == 147 + numhongkhoananhhuongdntrongkhungbientodich)
                        {
                        }
                        else
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    // Here, unlike the Tables[9] handling above, the detail rows also have their N
                    // formula cleared before being unlocked.
                    for (int n = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; n++)
                    {
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                #endregion

                #region chi tiêu hỏng, khoản ảnh hưởng đến DN trong thời gian diễn ra dịch bệnh

                // The X_162 cell sits at row 160 plus the offset for Tables[0] to Tables[10]. When
                // true, N in rows 167 to 193 is zeroed and locked, except on the seven skipped
                // rows.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[(160 + numhongkhoanapdtrongthoigiananhhuongthientai), GeneralFunctions.ArrayCellId("X_162")[0]].Value))//có chọn hổng chỉ tiêu 164
                {
                    // Rows 176, 179, 182, 186, 187, 188 and 191 (relative to the offset) keep
                    // their N cell as the earlier sections left it.
                    for (int j = 167 + numhongkhoanapdtrongthoigiananhhuongthientai; j < 194 + numhongkhoanapdtrongthoigiananhhuongthientai; j++)
                    {
                        if (j == 176 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 179 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 182 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 186 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 187 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 188 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 191 + numhongkhoanapdtrongthoigiananhhuongthientai)
                        {
                        }
                        else
                        {
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // The Tables[11] detail rows have N zeroed and locked in the same way.
                    for (int n = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; n++)
                    {
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else//không chọn chỉ tiêu
                {
                    // When X_162 is false, the row 40 flag read earlier still forces N to zero and
                    // lock on the same rows and on the Tables[11] detail rows.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + numRowKetquakinhdoanhOutput, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) //DC giam phat sinh do DN
                    {
                        for (int j = 167 + numhongkhoanapdtrongthoigiananhhuongthientai; j < 194 + numhongkhoanapdtrongthoigiananhhuongthientai; j++)
                        {
                            if (j == 176 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 179 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 182 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 186 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 187 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 188 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 191 + numhongkhoanapdtrongthoigiananhhuongthientai)
                            {
                            }
                            else
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int n = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With neither flag set, N on these rows loses any formula and becomes
                        // editable.
                        for (int j = 167 + numhongkhoanapdtrongthoigiananhhuongthientai; j < 194 + numhongkhoanapdtrongthoigiananhhuongthientai; j++)
                        {
                            if (j == 176 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 179 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 182 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 186 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 187 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 188 + numhongkhoanapdtrongthoigiananhhuongthientai || j == 191 + numhongkhoanapdtrongthoigiananhhuongthientai)
                            {
                            }
                            else
                            {
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        // The Tables[11] detail rows have their N formula cleared and N unlocked
                        // too.
                        for (int n = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; n < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; n++)
                        {
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[n, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and is not rethrown. The caller
                // sees a normal return even if only part of the sheet was reconfigured.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
