/*
 * Validates a tax declaration shown in a FarPoint spreadsheet and hides or clears a block of
 * flagged rows. isValidDuLieuTK runs the summary-sheet check, the detail-sheet check and a
 * third-sheet check, each only when its sheet info exists. The two validators here first remove
 * old marks from the cells they check. They then paint failing cells pink with a message read from
 * the sheet and set their tab colour from the worst error found. Whether tab 0 or tab 1 is pink
 * decides the overall result, and levelWarning adjusts tab colours only when neither is. The row
 * helpers work on rows marked "x" in column AS, from row 51 + rowCountTable1 to the last non-empty
 * row, and tinhCt5 copies formulas between two detail-sheet columns.
 */
namespace TAX.HTKK.Business
{
    using System;
    using System.Collections.Generic;
    using FarPoint.Win.Spread;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using System.Reflection;
    using System.Drawing;

    public partial class CellChangeFormulaUpdater
    {
        #region Ẩn DL Mục III, IV TT15
        /// <summary>
        /// Reads the cell at idxRow/idxCol as a bool. When it is true, each flagged row has its
        /// unlocked cells reset and is then hidden. When it is false, the same rows are only made
        /// visible again and keep whatever values they hold. Exceptions are logged and swallowed,
        /// so a failure part-way leaves earlier rows already processed.
        /// </summary>
        private static void ToggleSectionIIIIVRows(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            try
            {
                if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
                {
                    for (int r = (51 + rowCountTable1); r < sView.NonEmptyRowCount; r++)
                    {
                        // ColumnLettersToIndex minus one gives the zero-based column for the Cells
                        // indexer; a row counts as flagged only if that cell's text is exactly
                        // "x".
                        if (sView.Cells[r, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            for (int c = 0; c < sView.NonEmptyColumnCount; c++)
                            {
                                var cell = sView.Cells[r, c];
                                // Locked cells keep their values, and so do unlocked cells with no
                                // CellType, because the reset value is chosen by type.
                                if (!cell.Locked)
                                {
                                    if (cell.CellType != null)
                                    {
                                        // The type is matched by its ToString name: NumberCellType
                                        // gets 0, CheckBoxCellType gets false, and any other type
                                        // gets an empty string.
                                        if (cell.CellType.ToString() == "NumberCellType")
                                        {
                                            cell.Value = 0;
                                        }
                                        else if (cell.CellType.ToString() == "CheckBoxCellType")
                                        {
                                            cell.Value = false;
                                        }
                                        else
                                        {
                                            cell.Value = "";
                                        }
                                    }
                                }
                            }
                            // The row is hidden only after its cells are cleared, so a hidden
                            // flagged row does not keep entered values.
                            sView.Rows[r].Visible = false;
                        }
                    }
                }
                else
                {
                    // Showing rows restores no data; they come back with the reset values left by
                    // the hiding branch or by ClearSectionIIIIVData.
                    for (int r = (51 + rowCountTable1); r < sView.NonEmptyRowCount; r++)
                    {
                        if (sView.Cells[r, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sView.Rows[r].Visible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets the same "x"-flagged rows as ToggleSectionIIIIVRows but leaves their visibility
        /// alone. It also removes validation marks before clearing, so cleared rows do not stay
        /// pink. Exceptions are logged and swallowed.
        /// </summary>
        private static void ClearSectionIIIIVData(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                for (int r = (51 + rowCountTable1); r < sView.NonEmptyRowCount; r++)
                {
                    if (sView.Cells[r, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        for (int c = 0; c < sView.NonEmptyColumnCount; c++)
                        {
                            var cell = sView.Cells[r, c];
                            // Marks are removed only from cells with a non-empty Note: locked
                            // cells through RemoveValidateBackGround, unlocked cells through
                            // RemoveValidate.
                            if (cell.Locked && !ConvertHelpers.IsNulOrEmpty(cell.Note))
                            {
                                HTKKFile.RemoveValidateBackGround(sView, r, c);
                            }
                            else if (!cell.Locked && !ConvertHelpers.IsNulOrEmpty(cell.Note))
                            {
                                HTKKFile.RemoveValidate(sView, r, c);
                            }
                            // After any mark removal, unlocked cells get the same per-type reset
                            // values as in ToggleSectionIIIIVRows.
                            if (!cell.Locked)
                            {
                                if (cell.CellType != null)
                                {
                                    if (cell.CellType.ToString() == "NumberCellType")
                                    {
                                        cell.Value = 0;
                                    }
                                    else if (cell.CellType.ToString() == "CheckBoxCellType")
                                    {
                                        cell.Value = false;
                                    }
                                    else
                                    {
                                        cell.Value = "";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// For each data row of table 0 on sheet 1, copies the formula text of column idxPL1_ColAV
        /// into column idxPL1_ColAB. The first row is DataLocationTemplateRowStart minus one, the
        /// same offset ValidateDetailSheet uses to reach these rows. Nothing is copied when sheet
        /// info 1 is null.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetViewPhuLuc1_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_phu_luc1_1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo_phu_luc1_1 != null)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo_phu_luc1_1.Tables[0];
                    int rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        sheetViewPhuLuc1_1.Cells[rowIndex + i, this.idxPL1_ColAB].Formula = sheetViewPhuLuc1_1.Cells[rowIndex + i, this.idxPL1_ColAV].Formula;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Unlike the row helpers, this method logs the error and then rethrows it to the
                // caller.
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra lỗi dữ liệu tờ khai
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The validators colour tabs as a side effect, and those colours are read back below.
            // A null sheet info skips that sheet's check and leaves its tab colour as it was.
            try
            {
                if (ToKhaiInfo.SheetInfos[0] != null)
                    ValidateSummarySheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    ValidateDetailSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Only tabs 0 and 1 are tested here. A pink third-sheet tab, or a tab turned pink
                // by levelWarning below, does not make the result false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                {
                    return false;
                }
                else
                {
                    // From levelWarning, 2 forces pink and 1 turns a white tab yellow. A tab
                    // already coloured keeps its colour for values 1 and 2; any other value
                    // resets the tab to white.
                    foreach (var item in levelWarning)
                    {
                        // Each key is used directly as a TabStrip index. Example: {2:2, 3:1} with
                        // tab 3 white makes tab 2 pink and tab 3 yellow, and the method still
                        // returns true.
                        int key = item.Key;
                        int value = item.Value;
                        if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                            winFpSpread.TabStrip[key].BackColor = Color.Pink;
                        else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                            winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                        else if (value != 1 && value != 2) winFpSpread.TabStrip[key].BackColor = Color.White;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 0 and then colours tab 0. It checks the agent/unit checkbox pair and
        /// seven AV-against-BG tolerance comparisons. lockBackGround records the worst level found;
        /// this method only ever raises it to 2 (pink), so the tab ends up either pink or white.
        /// </summary>
        public void ValidateSummarySheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo_1 = ToKhaiInfo.SheetInfos[0];
                int lockBackGround = 0;
                // The four messages are read from the sheet by cell id once, before any check
                // runs.
                string msgDValidate = HTKKFile.GetMessage(sheetView1, CellId_E19);
                string msgDValidate1 = HTKKFile.GetMessage(sheetView1, CellId_E25);
                string msgDValidate2 = HTKKFile.GetMessage(sheetView1, CellId_E31);
                string msgDValidate3 = HTKKFile.GetMessage(sheetView1, CellId_E32);

                bool isCheckDonVi = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isCheckDL = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                // Both checkbox marks are removed before the recheck, so a corrected choice loses
                // its pink state.
                HTKKFile.RemoveValidate(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                HTKKFile.RemoveValidate(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                // Check MST Dai ly thue
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if ((isCheckDonVi && isCheckDL))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], msgDValidate1, lockBackGround);
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msgDValidate1, lockBackGround);
                        lockBackGround = 2;
                    }
                    else if (!isCheckDonVi && !isCheckDL)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], msgDValidate, lockBackGround);
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msgDValidate, lockBackGround);
                        lockBackGround = 2;
                    }
                }
                string maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Each number n gives the cell ids AV_n and BG_n through ArrayCellId. As elsewhere
                // in this class, element [1] of the result is the row and element [0] the column.
                int[] arrCellCheck = new int[] { 76, 80, 81, 83, 89, 91, 93 };
                for (int i = 0; i < arrCellCheck.Length; i++)
                {
                    var cellIdx = GeneralFunctions.ArrayCellId("AV_" + arrCellCheck[i]);
                    var cellIdx1 = GeneralFunctions.ArrayCellId("BG_" + arrCellCheck[i]);

                    double val1 = ConvertHelpers.ConvertToDouble(sheetView1.Cells[cellIdx1[1], cellIdx1[0]].Value);
                    double val2 = ConvertHelpers.ConvertToDouble(sheetView1.Cells[cellIdx[1], cellIdx[0]].Value);
                    double sChenhLech = 0;

                    // Only the AV cell is unmarked and, if it fails, painted; the BG value serves
                    // as the reference.
                    HTKKFile.RemoveValidateBackGround(sheetView1, cellIdx[1], cellIdx[0]);
                    if (maLoaiTien != "VND")
                    {
                        // The allowed gap is 0.1% of |BG|, capped at 5 for non-VND currency or
                        // 100000 for VND. Example: for VND, BG of 50,000,000 gives 50,000, so AV
                        // from 49,950,000 to 50,050,000 passes. BG of 500,000,000 gives 500,000,
                        // which is capped to 100,000.
                        sChenhLech = Math.Abs(val1) * 0.001 < 5 ? Math.Abs(val1) * 0.001 : 5;
                    }
                    else
                    {
                        sChenhLech = Math.Abs(val1) * 0.001 < 100000 ? Math.Abs(val1) * 0.001 : 100000;
                    }
                    // Absolute values are compared, so equal magnitudes of opposite sign pass. The
                    // comparisons are strict, so a value exactly at the edge of the range also
                    // passes.
                    if (Math.Abs(val2) > Math.Abs(val1) + sChenhLech || Math.Abs(val2) < Math.Abs(val1) - sChenhLech)
                    {
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, cellIdx[1], cellIdx[0], msgDValidate2, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, cellIdx[1], cellIdx[0], msgDValidate3, 0);
                        }
                        lockBackGround = 2;
                    }
                }
                // Cap nhat mau tab theo muc loi
                if (lockBackGround == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (lockBackGround == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate for all rules related to sheet 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ValidateDetailSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Checks each data row of table 0 on sheet 1: the tax code, the name, and the amounts
            // in columns U and AB. It then checks the section B cell, and any failure turns tab 1
            // pink, otherwise white.
            try
            {
                SheetView sheetViewPhuLuc1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo_phu_luc1_1 = ToKhaiInfo.SheetInfos[1];
                int lockBackGround = 0;
                string msgDValidate = HTKKFile.GetMessage(sheetViewPhuLuc1, CellId_E19);
                string msgDValidate1 = HTKKFile.GetMessage(sheetViewPhuLuc1, CellId_E13);
                HTKKCMCTableInfo tableInfo = sheetInfo_phu_luc1_1.Tables[0];
                int rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // The array is reused across rows, and only slots 0 to 4 are refilled each time;
                // any later slots stay null.
                string[] TKData = new string[tableInfo.RowsInfo.Cells.Count];
                bool isHaveNonLockedCell = false;
                // Both static cells are found by Path. If either is missing, Find returns null and
                // the CellTemplate access after the loop throws, which is logged and rethrown.
                var mucBChiTiet = sheetInfo_phu_luc1_1.StaticCells.Find(cell => cell.Path == "pathU29");
                var tongMucB = sheetInfo_phu_luc1_1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                var valTongTTin = GeneralFunctions.ArrayCellId("K_19");
                // The K_19 total is read once and decides, for every row, whether AB must be
                // non-zero.
                double ttinTong = ConvertHelpers.ConvertToDouble(sheetViewPhuLuc1.Cells[valTongTTin[1], valTongTTin[0]].Value);
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    TKData[0] = sheetViewPhuLuc1.Cells[rowIndex + i, idxPL1_ColD].Text;
                    TKData[1] = sheetViewPhuLuc1.Cells[rowIndex + i, idxPL1_ColL].Text;
                    TKData[2] = ConvertHelpers.ConvertToString(sheetViewPhuLuc1.Cells[rowIndex + i, idxPL1_ColU].Value);
                    TKData[3] = ConvertHelpers.ConvertToString(sheetViewPhuLuc1.Cells[rowIndex + i, idxPL1_ColAB].Value);
                    TKData[4] = sheetViewPhuLuc1.Cells[rowIndex + i, idxPL1_ColAL].Text;
                    // The result only sets isHaveNonLockedCell. The checks below run on every row
                    // whatever it returns.
                    var haveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, TKData);
                    if (haveToValidateRow)
                        isHaveNonLockedCell = true;

                    // Old marks are removed before rechecking: RemoveValidate for D, L and U, and
                    // RemoveValidateBackGround for AB.
                    HTKKFile.RemoveValidate(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColD);
                    HTKKFile.RemoveValidate(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColL);
                    HTKKFile.RemoveValidate(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColU);
                    HTKKFile.RemoveValidateBackGround(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColAB);

                    // Check ma so thue
                    if (string.IsNullOrEmpty(TKData[0]))
                    { }
                    else if (!ValidateBase.CheckMaSoThue(TKData[0]))
                    {
                        // An empty tax code passes; only a non-empty code that fails CheckMaSoThue
                        // is marked.
                        HTKKFile.SetNodeBackGroundPink(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColD, msgDValidate1, 0);
                        lockBackGround = 2;
                    }

                    // Check ten nguoi nop thue
                    if (string.IsNullOrEmpty(TKData[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColL, msgDValidate, 0);
                        lockBackGround = 2;
                    }

                    // Tong gia tri HHDV mua vao chua thue tren HDon, CTu
                    if (ConvertHelpers.ConvertToDouble(TKData[2]) == 0)
                    {
                        // Column U must be non-zero in every row. A value that ConvertToDouble
                        // turns into 0 fails.
                        HTKKFile.SetNodeBackGroundPink(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColU, msgDValidate, 0);
                        lockBackGround = 2;
                    }
                    // AB is required only while the K_19 total is non-zero; with a zero total, an
                    // AB of 0 passes.
                    if (ConvertHelpers.ConvertToDouble(TKData[3]) == 0 && ttinTong != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetViewPhuLuc1, rowIndex + i, idxPL1_ColAB, msgDValidate, 0);
                        lockBackGround = 2;
                    }
                }
                double mB100 = Convert.ToDouble(sheetViewPhuLuc1.Cells[mucBChiTiet.CellTemplate.RowIndex - 1, mucBChiTiet.CellTemplate.ColIndex - 1].Value);
                double tTinTong = Convert.ToDouble(sheetViewPhuLuc1.Cells[tongMucB.CellTemplate.RowIndex - 1, tongMucB.CellTemplate.ColIndex - 1].Value);
                double tongSHD = Convert.ToDouble(sheetViewPhuLuc1.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value);
                // Khong ke khai muc B
                if (mB100 != 100 && isHaveNonLockedCell)
                {
                    // The section B cell must be exactly 100 whenever at least one row passed
                    // HaveToValidateRow. If it is 100, or no such row exists, its background mark
                    // is removed instead.
                    HTKKFile.SetNodeBackGroundPink(sheetViewPhuLuc1, mucBChiTiet.CellTemplate.RowIndex - 1, mucBChiTiet.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetViewPhuLuc1, CellId_E28), 0);
                    lockBackGround = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetViewPhuLuc1, mucBChiTiet.CellTemplate.RowIndex - 1, mucBChiTiet.CellTemplate.ColIndex - 1);
                }

                // Cap nhat mau tab theo muc loi
                if (lockBackGround == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (lockBackGround == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
