/*
 * Checks and tidies a FarPoint Spread tax declaration form. It has three parts. Two static helpers
 * clear, hide or reveal the appendix rows marked "x" in column AS, or clear their warnings.
 * tinhCt5 copies formulas between two columns of the second sheet. isValidDuLieuTK runs the
 * validators for each sheet, which mark bad cells pink and set that sheet's tab colour, then
 * merges a tab-to-level map into the tab colours. Each validator pairs Sheets[n],
 * ToKhaiInfo.SheetInfos[n] and TabStrip[n] by the same index. The validators clear their earlier
 * marks before checking again, so repeated calls do not pile up stale marks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
   public partial class PlGdlkCellChangeHandler
    {
        #region Ẩn mục III và mục IV(tờ khai sửa đổi bổ sung theo ND 132)
        /// <summary>
        /// Uses the value of the trigger cell at idxRow/idxCol as a switch. When it is true, every
        /// marked row from row 51 + rowCountTable1 onward is emptied and hidden. When it is false,
        /// those rows are only shown again, and their contents stay as they are.
        /// </summary>
        private static void ToggleAppendixRows(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            try
            {
                // ConvertToBool is applied to the raw cell value, so a checkbox cell or a text
                // value that converts to true both count as on.
                if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
                {
                    // The scan starts at a fixed offset of 51 past the length of the first table,
                    // so the first table can grow without its rows being caught. For example, with
                    // rowCountTable1 = 3 the scan starts at row 54 and stops before
                    // NonEmptyRowCount.
                    for (int i = (51 + rowCountTable1); i < sView.NonEmptyRowCount; i++)
                    {
                        // ColumnLettersToIndex gives a value that is then reduced by one to reach
                        // the zero-based Spread column. A row belongs to the section only if that
                        // cell's displayed text is exactly "x".
                        if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {

                            for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                            {
                                Cell cell = sView.Cells[i, j];
                                // Locked cells and cells with no cell type keep their values, so
                                // labels and formulas in the hidden rows survive.
                                if (!cell.Locked && cell.CellType != null)
                                {
                                    // The kind of cell is chosen by comparing the type's
                                    // ToString() text. Numbers reset to 0, checkboxes to false,
                                    // and every other typed cell to an empty string.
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
                            // Values are reset before the row is hidden, so a hidden row never
                            // keeps data that would still be saved or checked.
                            sView.Rows[i].Visible = false;
                        }

                    }
                }
                else
                {
                    // Showing rows again only changes visibility. The cleared values stay cleared.
                    for (int i = (51 + rowCountTable1); i < sView.NonEmptyRowCount; i++)
                    {
                        if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sView.Rows[i].Visible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so the caller carries on with the sheet in
                // whatever state it reached.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Hàm xóa cảnh báo mẫu 277
        /// <summary>
        /// Works on the same "x"-marked rows as ToggleAppendixRows. It removes validation marks
        /// from them and resets their unlocked typed cells, but leaves visibility alone.
        /// </summary>
        private static void ClearAppendixData(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                for (int i = (51 + rowCountTable1); i < sView.NonEmptyRowCount; i++)
                {
                    if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {

                        for (int j = 0; j < sView.NonEmptyColumnCount; j++)
                        {
                            Cell cell = sView.Cells[i, j];
                            // A cell counts as carrying a warning only if its Note is not empty.
                            // Locked cells lose just the background, and unlocked cells go through
                            // RemoveValidate.
                            if (cell.Locked && !ConvertHelpers.IsNulOrEmpty(cell.Note))
                            {
                                HTKKFile.RemoveValidateBackGround(sView, i, j);
                            }
                            else if (!cell.Locked && !ConvertHelpers.IsNulOrEmpty(cell.Note))
                            {
                                HTKKFile.RemoveValidate(sView, i, j, false);
                            }
                            // The reset rules match ToggleAppendixRows: 0 for numbers, false for
                            // checkboxes, an empty string otherwise.
                            if (!cell.Locked && cell.CellType != null)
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
            catch (Exception ex)
            {
                // As in ToggleAppendixRows, any exception is logged and not rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Tính Ct5 cột AB phụ lục 1
        /// <summary>
        /// For every row counted in the first table of SheetInfos[1], copies the formula from
        /// column idxPL1_ColAV into column idxPL1_ColAB on Sheets[1], so AB recalculates from the
        /// same expression.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPhuLuc1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfoPhuLuc1 != null)
                {
                    HTKKCMCTableInfo table = sheetInfoPhuLuc1.Tables[0];
                    // DataLocationTemplateRowStart is one-based, so one is taken off to reach the
                    // Spread row index. With a start of 20, row i of the table is Spread row 19 +
                    // i.
                    int idxRowStart = table.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[idxRowStart + i, idxPL1_ColAB].Formula = sView.Cells[idxRowStart + i, idxPL1_ColAV].Formula;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the two static helpers, this method logs and then rethrows, so the caller
                // sees the failure.
                throw ex;
            }
        }
        #endregion
        #region isValidDuLieu
        /// <summary>
        /// Returns false if tab 0 or tab 1 is pink after the sheet validators run; the levelWarning
        /// map is applied only when neither is. The map is filled by checkPL3_1_ND132 and may carry
        /// levels for other tabs. Its pink settings are applied after the check, so they do not
        /// change the return value of this call.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region Phụ lục 01

                // Each validator runs only if its sheet info exists. A missing appendix leaves
                // that tab's colour as it was before the call.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    ValidateFirstSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                #endregion
                #region Phụ lục 02
                if (ToKhaiInfo.SheetInfos[1] != null)
                    ValidateSecondSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                #endregion
                #region Phu luc 03
                if (ToKhaiInfo.SheetInfos[2] != null)
                    checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                #endregion

                // Only the first two tabs are read here. Their colours are set directly by
                // ValidateFirstSheet and ValidateSecondSheet.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;
                else
                {
                    foreach (KeyValuePair<int, int> data in levelWarning)
                    {
                        int key = data.Key;
                        int value = data.Value;
                        // Level 2 forces pink. Level 1 turns a white tab yellow, and a tab already
                        // yellow or pink keeps its colour. Every other level resets to white.
                        if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                            winFpSpread.TabStrip[key].BackColor = Color.Pink;
                        else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                            winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                        else if (value != 1 && value != 2) winFpSpread.TabStrip[key].BackColor = Color.White;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Phụ lục 01
        /// <summary>
        /// Checks Sheets[0] and then sets TabStrip[0] to pink or white. It runs two checks: the
        /// paired checkboxes, and a list of fixed row pairs in columns AV and BG that must agree
        /// within a tolerance.
        /// </summary>
        public void ValidateFirstSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoPhuLuc1 = ToKhaiInfo.SheetInfos[0];
                int levelWarning = 0;

                string msg_19 = HTKKFile.GetMessage(sView, CellId_E19);
                string msg_25 = HTKKFile.GetMessage(sView, CellId_E25);
                string msg_31 = HTKKFile.GetMessage(sView, CellId_E31);
                string msg_32 = HTKKFile.GetMessage(sView, CellId_E32);
                // Convert.ToBoolean on the raw value throws if a cell holds text it cannot parse.
                // The error is logged and rethrown by the catch below.
                bool donvi = Convert.ToBoolean(sView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool daily = Convert.ToBoolean(sView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                #region Kiểm tra ds cơ sở cấp 2 vs 3
                // Marks on both checkboxes are cleared first, so a fixed combination no longer
                // shows the old warning.
                HTKKFile.RemoveValidate(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                // The checkbox rule applies only when TTinChung.mstDLyThue is set. Exactly one of
                // donvi/daily must be ticked: both ticked gives msg_25, neither gives msg_19, and
                // one ticked passes.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if ((donvi && daily))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], msg_25, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msg_25, 0);
                        levelWarning = 2;
                    }
                    if ((!donvi) && (!daily))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], msg_19, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msg_19, 0);
                        levelWarning = 2;
                    }

                }

                #endregion
                #region Phụ lục 01 DK
                string txt_ma_loai_tien = sView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These are sheet row numbers used to build ids such as "AV_76" and "BG_76".
                // ArrayCellId returns an array read as [1] = row and [0] = column.
                int[] idxInt = { 76, 80, 81, 83, 89, 91, 93 };

                for (int i = 0; i < idxInt.Length; i++)
                {
                    // The variable names are crossed: od_dNo_Dau_ky holds the AV cell, which is
                    // checked and marked, and idx_AV holds the BG cell, which is the reference
                    // value.
                    int[] od_dNo_Dau_ky = GeneralFunctions.ArrayCellId("AV_" + idxInt[i]);
                    int[] idx_AV = GeneralFunctions.ArrayCellId("BG_" + idxInt[i]);
                    double dNo_Dau_ky = ConvertHelpers.ConvertToDouble(sView.Cells[idx_AV[1], idx_AV[0]].Value);
                    double AV = ConvertHelpers.ConvertToDouble(sView.Cells[od_dNo_Dau_ky[1], od_dNo_Dau_ky[0]].Value);
                    double sai_so = 0;
                    // The AV cell's background is cleared before the comparison, so a value that
                    // now matches loses its old pink.
                    HTKKFile.RemoveValidateBackGround(sView, od_dNo_Dau_ky[1], od_dNo_Dau_ky[0]);

                    if (txt_ma_loai_tien != "VND")
                    {
                        // The tolerance is 0.1% of |BG|, capped at 5 for foreign currency and at
                        // 100000 for VND. For example, in VND with BG = 50,000,000 the tolerance
                        // is 50,000, and in USD with BG = 10,000 it is 0.1 but with BG = 20,000
                        // the cap of 5 applies.
                        sai_so = Math.Abs(dNo_Dau_ky) * 0.001 < 5 ? Math.Abs(dNo_Dau_ky) * 0.001 : 5;
                    }
                    else
                    {
                        sai_so = Math.Abs(dNo_Dau_ky) * 0.001 < 100000 ? Math.Abs(dNo_Dau_ky) * 0.001 : 100000;
                    }
                    // Signs are ignored. The AV value fails when |AV| lies outside [|BG| − tol,
                    // |BG| + tol]. With BG = 50,000,000 VND, an AV of 50,060,000 fails and an AV
                    // of 50,040,000 passes.
                    if ((Math.Abs(AV) > (Math.Abs(dNo_Dau_ky) + sai_so))
                        || (Math.Abs(AV) < (Math.Abs(dNo_Dau_ky) - sai_so)))
                    {
                        if (txt_ma_loai_tien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, od_dNo_Dau_ky[1], od_dNo_Dau_ky[0], msg_31, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, od_dNo_Dau_ky[1], od_dNo_Dau_ky[0], msg_32, 0);
                        }
                        levelWarning = 2;
                    }
                }

                #endregion
                // The tab colour follows the strongest level found across all checks. Because this
                // overwrites TabStrip[0], it must run before isValidDuLieuTK reads the tab.
                if (levelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Phụ lục 02
        /// <summary>
        /// Checks each detail row of the first table on Sheets[1], then checks the static cell
        /// whose Path is "pathU29". It marks bad cells pink and sets TabStrip[1] to match.
        /// </summary>
        public void ValidateSecondSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPhuLuc1 = ToKhaiInfo.SheetInfos[1];
                int levelWarning = 0;

                #region Msg
                string msg_19 = HTKKFile.GetMessage(sView, CellId_E19);
                string msg_13 = HTKKFile.GetMessage(sView, CellId_E13);
                #endregion
                #region Phu luc 02

                HTKKCMCTableInfo tableChiTiet = sheetInfoPhuLuc1.Tables[0];
                int idxRowStart = tableChiTiet.Location.DataLocationTemplateRowStart - 1;
                // The array is sized from the table's cell definitions but filled at indexes 0–4,
                // so the table must define at least five cells.
                string[] strRow = new string[tableChiTiet.RowsInfo.Cells.Count];
                bool haveToValidate = false;
                // Find returns null when no static cell has this Path. Using it further down then
                // throws, and the catch logs and rethrows.
                HTKKCMCCellInfo pathU29 = sheetInfoPhuLuc1.StaticCells.Find(cell => cell.Path == "pathU29");
                HTKKCMCCellInfo pathTongCong = sheetInfoPhuLuc1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");

                #region check Ct9 khi nhap chi tiet
                int[] od_k_19 = GeneralFunctions.ArrayCellId("K_19");
                // A non-zero K_19 turns on the requirement that column AB is filled in each detail
                // row.
                double txt_k_19 = ConvertHelpers.ConvertToDouble(sView.Cells[od_k_19[1], od_k_19[0]].Value);
                #endregion

                for (int row = 0; row < tableChiTiet.RowsValues.Count; row++)
                {
                    // create data for check
                    strRow[0] = sView.Cells[idxRowStart + row, idxPL1_ColD].Text;
                    strRow[1] = sView.Cells[idxRowStart + row, idxPL1_ColL].Text;
                    strRow[2] = ConvertHelpers.ConvertToString(sView.Cells[idxRowStart + row, idxPL1_ColU].Value);
                    strRow[3] = ConvertHelpers.ConvertToString(sView.Cells[idxRowStart + row, idxPL1_ColAB].Value);
                    strRow[4] = sView.Cells[idxRowStart + row, idxPL1_ColAL].Text;

                    // HaveToValidateRow only sets the sheet-wide haveToValidate flag that guards
                    // the pathU29 check. The per-row checks below run on every row either way.
                    bool rowHaveToValidate = GeneralFunctions.HaveToValidateRow(tableChiTiet.RowsInfo, strRow);
                    if (rowHaveToValidate) haveToValidate = true;
                    HTKKFile.RemoveValidate(sView, idxRowStart + row, idxPL1_ColD, false);
                    HTKKFile.RemoveValidate(sView, idxRowStart + row, idxPL1_ColL, false);
                    HTKKFile.RemoveValidate(sView, idxRowStart + row, idxPL1_ColU, false);
                    // AB is cleared by background only, while D, L and U go through
                    // RemoveValidate.
                    HTKKFile.RemoveValidateBackGround(sView, idxRowStart + row, idxPL1_ColAB);
                    // An empty tax code in column D is accepted. Only a non-empty one is passed to
                    // CheckMaSoThue and marked with msg_13 if it fails.
                    if (string.IsNullOrEmpty(strRow[0])) { }
                    else
                        if (!ValidateBase.CheckMaSoThue(strRow[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + row, idxPL1_ColD, msg_13, 0);
                            levelWarning = 2;
                        }
                    #region
                    if (string.IsNullOrEmpty(strRow[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + row, idxPL1_ColL, msg_19, 0);
                        levelWarning = 2;
                    }
                    // The U value goes through string conversion, so an empty cell converts to 0
                    // and is flagged as missing, the same as an explicit 0.
                    if (ConvertHelpers.ConvertToDouble(strRow[2]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + row, idxPL1_ColU, msg_19, 0);
                        levelWarning = 2;
                    }
                    if ((ConvertHelpers.ConvertToDouble(strRow[3]) == 0) && (txt_k_19 != 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + row, idxPL1_ColAB, msg_19, 0);
                        levelWarning = 2;
                    }
                    #endregion
                }
                double AZ_Value = Convert.ToDouble(sView.Cells[pathU29.CellTemplate.RowIndex - 1, pathU29.CellTemplate.ColIndex - 1].Value);
                double BA_Value = Convert.ToDouble(sView.Cells[pathTongCong.CellTemplate.RowIndex - 1, pathTongCong.CellTemplate.ColIndex - 1].Value);
                double ct9 = Convert.ToDouble(sView.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value);
                // The pathU29 cell must hold exactly 100, with no tolerance, once any detail row
                // needed validation. Otherwise its old mark is removed. For example, 99.5 with one
                // filled row fails, and any value passes when no row needed validation.
                if (AZ_Value != 100 && haveToValidate)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, pathU29.CellTemplate.RowIndex - 1, pathU29.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, CellId_E28), 0);
                    levelWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sView, pathU29.CellTemplate.RowIndex - 1,
                        pathU29.CellTemplate.ColIndex - 1);
                }
                #endregion
                // As on the first sheet, TabStrip[1] is overwritten with this call's result, and
                // isValidDuLieuTK reads it afterwards.
                if (levelWarning == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

    }
}
