/*
 * Keeps the money-formatted cells and the cross-sheet formulas of a declaration workbook in step
 * with the chosen currency. AutoBindData_5 formats the data rows of the sheet at
 * idxPL03_04GDLK_ND132 with the period's unit code. CellChange_0 and CellChange_1 react to edits
 * on the main sheet (index 0) and the first appendix sheet (index 1). Cell names reach
 * GeneralFunctions.changFormatCell as one string joined by "###", such as "AV_74###AV_75". The
 * CellChange methods store their sheet's cell types back into the matching HTKKCMCSheetInfo on
 * every call, AutoBindData_5 only when sheet info exists, and all three log and rethrow any
 * exception.
 */
using System;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using FarPoint.Win.Spread.Model;
using System.Xml.XPath;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        /// <summary>
        /// Formats every data row of the first table on that sheet with the period's currency unit,
        /// then saves the sheet's cell types. Nothing happens when the sheet info at that index is
        /// null.
        /// </summary>
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView currentSheet = winFpSpread.Sheets[idxPL03_04GDLK_ND132];

                //Lay thong tin sheet hien tai
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_04GDLK_ND132];

                if (sheetInfo != null)
                {
                    // Only the first table is handled; DataLocationTemplateRowStart is the sheet
                    // row number where its data rows begin, and RowsValues.Count gives how many
                    // rows follow.
                    HTKKCMCTableInfo ttNguoiNopThue = sheetInfo.Tables[0];
                    int currentRow = ttNguoiNopThue.Location.DataLocationTemplateRowStart;

                    string arrCellName = "";
                    // The nine column letters whose cells are reformatted in each data row.
                    string[] ColName = new string[] { "D_", "G_", "J_", "M_", "O_", "Q_", "S_","U_","Y_" };
                    for (int Row = 0; Row < ttNguoiNopThue.RowsValues.Count; Row++)
                    {
                        for (int Col = 0; Col < ColName.Length; Col++)
                        {
                            // With a start row of 20 and two rows, this builds
                            // "D_20###G_20###…###Y_20###D_21###…###Y_21###", column by column
                            // within each row.
                            arrCellName = arrCellName + ColName[Col] + (currentRow + Row) + "###";
                        }
                    }
                    // Drops the trailing "###" left by the last append, so the list ends on a cell
                    // name.
                    arrCellName = arrCellName.Substring(0, arrCellName.Length - 3);
                    // The unit code comes from the period settings, not from a cell on the sheet.
                    string DonViTienMa = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(currentSheet, arrCellName, DonViTienMa);

                    //luu lai cac du lieu
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[this.idxPL03_04GDLK_ND132], ToKhaiInfo.SheetInfos[this.idxPL03_04GDLK_ND132], 1);
                }
            }
            catch (Exception ex)
            {
                // Logs under the current method's name before passing the exception on to the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles an edit on the main sheet. A change to the currency-type cell reformats amounts
        /// on sheets 0 and 1 and rewrites seven indicator formulas. An edit in certain rows of the
        /// indicator column rewrites only the formulas that depend on those rows.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxCurrentSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // The work below runs only when sheet 0 is active, but the save after this block
                // runs on every call.
                if (idxCurrentSheet == 0)
                {
                    SheetView currentSheet = winFpSpread.Sheets[0];
                    // Default sources for the seven indicator formulas. They point at column BG
                    // and switch to the matching BH cell when the currency code is "VND".
                    string formulaVND_Ct27 = "BG76",
                           formulaVND_Ct29 = "BG80",
                           formulaVND_Ct30 = "BG81",
                           formulaVND_Ct32 = "BG83",
                           formulaVND_Ct36 = "BG89",
                           formulaVND_Ct38 = "BG91",
                           formulaVND_Ct40 = "BG93";
                    string arrCellName = "", strDonViTien;
                    // iRow and iCol are one greater than the zero-based indices used by Cells, and
                    // the CellId arrays hold column at [0] and row at [1]. That is why 1 is added
                    // before comparing.
                    if (CellId_LoaiTien[1] + 1 == iRow
                        && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        //Định dạng cho cac cell chua tinh duoc
                        arrCellName = "AV_74###AV_75###AV_76###AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_86###AV_89###AV_90###AV_91###AV_92###AV_93";
                        // The currency code is read as display text from a separate code cell, not
                        // from the cell that was edited.
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1],CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(currentSheet, arrCellName, strDonViTien);

                        // An exact, case-sensitive match on "VND" selects the BH sources; any
                        // other code keeps BG.
                        if(strDonViTien=="VND")
                        {
                            formulaVND_Ct27 = "BH76";
                            formulaVND_Ct29 = "BH80";
                            formulaVND_Ct30 = "BH81";
                            formulaVND_Ct32 = "BH83";
                            formulaVND_Ct36 = "BH89";
                            formulaVND_Ct38 = "BH91";
                            formulaVND_Ct40 = "BH93";
                        }
                        // All seven formulas are written in both cases, so changing away from
                        // "VND" puts the BG sources back.
                        currentSheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = formulaVND_Ct27;
                        currentSheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formulaVND_Ct29;
                        currentSheet.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = formulaVND_Ct30;
                        currentSheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = formulaVND_Ct32;
                        currentSheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = formulaVND_Ct36;
                        currentSheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = formulaVND_Ct38;
                        currentSheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = formulaVND_Ct40;

                        // The first appendix sheet also shows amounts in the chosen currency, so
                        // its cells get the same format.
                        SheetView pl1_Sheet = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo pl1_sheetInfo = ToKhaiInfo.SheetInfos[1];

                        if(pl1_sheetInfo != null)
                        {
                            HTKKCMCTableInfo details = pl1_sheetInfo.Tables[0];
                            int currentRow = details.Location.DataLocationTemplateRowStart;

                            arrCellName = "";
                            for (int Row = 0; Row < details.RowsValues.Count; Row++)
                            {
                                // One AB cell per data row of the appendix's first table, numbered
                                // from its template start row.
                                arrCellName = arrCellName + "AB_" + (currentRow + Row) + "###";
                            }
                            // Same trailing-separator trim as above; an appendix table with no
                            // rows leaves the list empty.
                            if (arrCellName.Length >= 3)
                                arrCellName = arrCellName.Substring(0, arrCellName.Length - 3);
                            GeneralFunctions.changFormatCell(pl1_Sheet, arrCellName, strDonViTien);

                            arrCellName = "";
                            // The total row is found by the static cell's Path, so its position
                            // follows the template rather than a fixed row number.
                            HTKKCMCCellInfo tongCongcelll = pl1_sheetInfo.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                            arrCellName ="AB_"+tongCongcelll.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(pl1_Sheet, arrCellName, strDonViTien);

                            // K_19 is one more fixed appendix cell reformatted with the same
                            // currency code.
                            arrCellName = "K_19";
                            GeneralFunctions.changFormatCell(pl1_Sheet, arrCellName, strDonViTien);

                            // Recomputes through tinhCt5 after the formats and formulas have
                            // changed.
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }
                    }

                    // Each block below resets one indicator formula when an edit falls in the rows
                    // that feed it, and the row sets widen from ct27 to ct40. For example, an edit
                    // at row 77 in that column matches the blocks for ct27, ct30, ct32, ct36, ct38
                    // and ct40, but not the ct29 block, which covers rows 75 and 79 only.
                    if ((iRow >= 77 && iRow <= 78) && CellId_ct27[0] + 1 == iCol)
                    {
                        // Each block rereads the currency code, so its BG or BH choice matches the
                        // current code cell.
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if(strDonViTien=="VND")
                        {
                            formulaVND_Ct27 = "BH76";
                        }
                        currentSheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = formulaVND_Ct27;
                    }
                    if ((iRow == 75 || iRow == 79) && CellId_ct27[0] + 1 == iCol)
                    {
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strDonViTien == "VND")
                        {
                            formulaVND_Ct29 = "BH80";
                        }
                            currentSheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formulaVND_Ct29;
                    }
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)) && CellId_ct27[0] + 1 == iCol)
                    {
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strDonViTien == "VND")
                        {
                            formulaVND_Ct30 = "BH81";
                        }
                            currentSheet.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = formulaVND_Ct30;
                    }
                        if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow == 81 || iRow == 82)) && CellId_ct27[0] + 1 == iCol)
                    {
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strDonViTien == "VND")
                        {
                            formulaVND_Ct32 = "BH83";
                        }
                            currentSheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = formulaVND_Ct32;
                    }
                        if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87)) && CellId_ct27[0] + 1 == iCol)
                    {
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strDonViTien == "VND")
                        {
                            formulaVND_Ct36 = "BH89";
                        }
                            currentSheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = formulaVND_Ct36;
                    }
                        if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87 || iRow == 89 || iRow == 90)) && CellId_ct27[0] + 1 == iCol)
                    {
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strDonViTien == "VND")
                        {
                            formulaVND_Ct38 = "BH91";
                        }
                            currentSheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = formulaVND_Ct38;
                    }
                        if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87 || iRow >= 89 && iRow <= 92)) && CellId_ct27[0] + 1 == iCol)
                    {
                        strDonViTien = currentSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strDonViTien == "VND")
                        {
                            formulaVND_Ct40 = "BH93";
                        }
                            currentSheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = formulaVND_Ct40;
                    }
                        // This test uses the ct29 column rather than the ct27 column. Edits in the
                        // listed rows of that column trigger tinhCt5 instead of a formula reset.
                        if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87 || iRow == 89 || iRow == 90 || iRow == 91)) && CellId_ct29[0] + 1 == iCol)
                    {
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                }
                //Lưu lại du lieu
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles an edit on the first appendix sheet and saves that sheet's cell types on every
        /// call. The save runs even when another sheet is active.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxCurrentSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (idxCurrentSheet == 1)
                {
                    SheetView currentSheet = winFpSpread.Sheets[1];
                    // iCol is one greater than the zero-based column index, so this matches edits
                    // in column idxPL1_ColU.
                    if (idxPL1_ColU + 1 == iCol)
                    {
                            // Copies the formula from the AV column to the AB column of the same
                            // row; iRow - 1 turns the edited row into a zero-based index.
                            currentSheet.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = currentSheet.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }
                }

                //Lưu lại du lieu
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                // Logs under the current method's name, then hands the exception back to the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
