/*
 * Drives a two-sheet FarPoint Spread tax form. Sheet 0 is the declaration and sheet 1 the
 * appendix, and ToKhaiInfo.SheetInfos holds their layout at the same indexes. AutoBindData_0 and
 * AutoBindData_1 fill and format the sheets on load. CellChange_0, CellChange_1 and ButtonClick_0
 * react to edits and checkbox clicks, while isValidDuLieuTK and Validate_0 mark errors and colour
 * the tabs. Most steps read the currency code in cell BG_65 of sheet 0: "USD" gives two decimal
 * places and picks formula column BI, any other text gives zero decimals and column BJ. Since
 * sheet 1 formatting reads that code from sheet 0, sheet 0 must have it written first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Fields hold cell coordinates resolved when the instance is built, except the ct20, E29 and
    /// E30 properties, which re-parse their id strings on every read.
    /// </summary>
    public class DeclarationSheetController
    {
        /// <summary>
        /// Ids from ArrayCellId are indexed as Cells[id[1], id[0]] throughout: element 0 is the
        /// column and element 1 the row, both zero-based.
        /// </summary>
        private int[] cellTenLoaiTien = GeneralFunctions.ArrayCellId("P_65");
        /// <summary>
        /// Holds the currency code; every decimal-place and formula-column choice compares this
        /// cell's text with USD.
        /// </summary>
        private int[] cellMaLoaiTien = GeneralFunctions.ArrayCellId("BG_65");

        /// <summary>
        /// ColumnLettersToIndex results are treated as one-based, so every use subtracts 1 before
        /// indexing Cells.
        /// </summary>
        private int colGiaTri = HTKKFile.ColumnLettersToIndex("AV");
        /// <summary>
        /// Formula column copied into AV when the currency is USD; BJ below is copied for every
        /// other code.
        /// </summary>
        private int colCongThucUsd = HTKKFile.ColumnLettersToIndex("BI");
        private int colCongThucVnd = HTKKFile.ColumnLettersToIndex("BJ");

        /// <summary>
        /// Three checkboxes set from PeriodInfo.TieuMucHachToanVal in AutoBindData_0.
        /// </summary>
        private int[] ct01 = GeneralFunctions.ArrayCellId("BQ_14");
        private int[] ct02 = GeneralFunctions.ArrayCellId("BR_14");
        private int[] ct03 = GeneralFunctions.ArrayCellId("BS_14");
        /// <summary>
        /// Receives PeriodInfo.LanXuatBan when sheet 0 is bound.
        /// </summary>
        private int[] ct05 = GeneralFunctions.ArrayCellId("AF_33");
        /// <summary>
        /// Checkbox at one-based row 67; ticking it unlocks AV_85 and AV_95.
        /// </summary>
        private int[] cellMisaren = GeneralFunctions.ArrayCellId("Q_67");
        /// <summary>
        /// Checkbox at one-based row 69; ticking it unlocks its AV cells, enables the first three
        /// formula copies in CellChange_0 and makes Validate_0 require the appendix.
        /// </summary>
        private int[] cellPsc = GeneralFunctions.ArrayCellId("Q_69");
        private int[] cell33 = GeneralFunctions.ArrayCellId("AN_87");
        /// <summary>
        /// Used by ButtonClick_0 as a one-row range for resetOtherCheckboxStatic.
        /// </summary>
        private int[] ct08 = GeneralFunctions.ArrayCellId("AF_38");
        /// <summary>
        /// ct20_donvi and ct20_daily are the two signer checkboxes that ButtonClick_0 keeps from
        /// both being ticked.
        /// </summary>
        private int[] CellId_ct20_donvi {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }
        private int[] CellId_ct20_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }
        private string cellId_ct20_donvi = "Q_59";
        private string cellId_ct20_daily = "Y_59";
        /// <summary>
        /// Cells whose text Validate_0 uses as the messages for the signer checks.
        /// </summary>
        private int[] CellId_E30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E30); }
        }
        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E29); }
        }
        private string cellId_E30 = "E_30";
        private string cellId_E29 = "E_29";
        private string USD = "USD";
        private string VND = "VND";

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception is logged and swallowed, so the steps after the failing one are left
            // undone.
            try
            {
                //tab 01
                if (PeriodInfo.LanXuatBan.IndexOf("---") >= 0) PeriodInfo.LanXuatBan = PeriodInfo.LanXuatBan.Replace("---", "/");
                // Together with the line above, turns each "---" into "/" and each "###" into "\"
                // in PeriodInfo itself, so the caller's object keeps the change.
                if (PeriodInfo.LanXuatBan.IndexOf("###") >= 0) PeriodInfo.LanXuatBan = PeriodInfo.LanXuatBan.Replace("###", "\\");

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // The code must be in the cell before ThayDoiDonViTien_Tk runs, because that
                // method reads the cell, not PeriodInfo.
                sView.Cells[cellMaLoaiTien[1], cellMaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sView.Cells[cellTenLoaiTien[1], cellTenLoaiTien[0]].Text = PeriodInfo.DonViTinhTen;

                sView.Cells[ct05[1], ct05[0]].Value = PeriodInfo.LanXuatBan;

                ThayDoiDonViTien_Tk(sView, sInfo);

                //tab02
                sView.Cells[ct01[1], ct01[0]].Value = PeriodInfo.TieuMucHachToanVal == "1";
                // With the line above, "1" ticks BQ_14, "3" ticks BR_14 and "2" ticks BS_14; at
                // most one can be true, and any other value leaves all three cleared.
                sView.Cells[ct02[1], ct02[0]].Value = PeriodInfo.TieuMucHachToanVal == "3";
                sView.Cells[ct03[1], ct03[0]].Value = PeriodInfo.TieuMucHachToanVal == "2";

                // Type "B" locks both checkboxes so the user cannot change them; the lock pass
                // below still acts on their current values.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[cellMisaren[1], cellMisaren[0]].Locked = true;
                    sView.Cells[cellPsc[1], cellPsc[0]].Locked = true;
                }

                // Applies the unlock rules from the current checkbox values, so data loaded with
                // PSC ticked opens with its cells editable.
                LockUnLockTheoMisarenPsc(sView);

                // When the agent's tax code is missing, both signer checkboxes are
                // cleared. Otherwise the agent box is ticked only for a new form, so a form loaded
                // from a data file keeps its saved choice.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    if (!sInfo.IsReadDataFile) sView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only formats sheet 1 for the currency; ThayDoiDonViTien_Pl returns at once when
        /// SheetInfos[1] is null.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //tab PL 01-1 / TK-DK
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                ThayDoiDonViTien_Pl(winFpSpread, sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0 at one-based column iCol; iRow is compared with fixed row
        /// numbers to choose which AV rows to refresh and whether to refresh the appendix columns.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Turns on automatic recalculation for the sheet before the formula columns are
                // read and copied.
                sView.AutoCalculation = true;

                // Read once and reused by every formula block below.
                string maLoaiTien = sView.Cells[cellMaLoaiTien[1], cellMaLoaiTien[0]].Text;

                // An edit in column P, where the currency name cell P_65 sits, reformats the
                // decimal places of both sheets.
                if (iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    ThayDoiDonViTien_Tk(sView, sInfo);
                    ThayDoiDonViTien_Pl(winFpSpread, ToKhaiInfo.SheetInfos[1]);
                }


                // The first three blocks below run only while this checkbox is ticked; the blocks
                // for rows 86 to 88 do not depend on it.
                bool psc = Convert.ToBoolean(sView.Cells[cellPsc[1], cellPsc[0]].Value);
                //cong thuc 62 va check psc
                if ((iRow >= 92 && iRow <= 93) && psc)
                {
                    // Each block copies one row's USD or VND formula result into AV of the same
                    // row. For example, with code "USD" and PSC ticked, an edit at iRow 92 copies
                    // BI into AV for zero-based rows 93, 101 and 106, then refreshes both appendix
                    // columns below.
                    if (maLoaiTien == USD) sView.Cells[93, colGiaTri - 1].Value = sView.Cells[93, colCongThucUsd - 1].Value;
                    else sView.Cells[93, colGiaTri - 1].Value = sView.Cells[93, colCongThucVnd - 1].Value;
                }

                //cong thuc 67; khi sua dong 63 tinh theo 67 va check psc
                if ((psc) && ((iRow == 92) || (iRow >= 96 && iRow <= 101)))
                {
                    if (maLoaiTien == USD) sView.Cells[101, colGiaTri - 1].Value = sView.Cells[101, colCongThucUsd - 1].Value;
                    else sView.Cells[101, colGiaTri - 1].Value = sView.Cells[101, colCongThucVnd - 1].Value;
                }

                //cong thuc 72; khi sua dong 63 tinh theo 72; dong 74 = dong 63 va check psc
                if ((psc) && ((iRow == 92) || (iRow >= 96 && iRow <= 106)))
                {
                    if (maLoaiTien == USD) sView.Cells[106, colGiaTri - 1].Value = sView.Cells[106, colCongThucUsd - 1].Value;
                    else sView.Cells[106, colGiaTri - 1].Value = sView.Cells[106, colCongThucVnd - 1].Value;
                }

                //cong thuc 77
                if ((iRow >= 86 && iRow <= 88))
                {
                    // Edits at rows 86 to 88 refresh rows 111, 113 and 114, then 112 and 107,
                    // whatever PSC holds.
                    if (maLoaiTien == USD) sView.Cells[111, colGiaTri - 1].Value = sView.Cells[111, colCongThucUsd - 1].Value;
                    else sView.Cells[111, colGiaTri - 1].Value = sView.Cells[111, colCongThucVnd - 1].Value;
                }

                //cong thuc 79
                if ((iRow == 86 || iRow == 88))
                {
                    if (maLoaiTien == USD) sView.Cells[113, colGiaTri - 1].Value = sView.Cells[113, colCongThucUsd - 1].Value;
                    else sView.Cells[113, colGiaTri - 1].Value = sView.Cells[113, colCongThucVnd - 1].Value;
                }

                //cong thuc 80
                if ((iRow >= 86 && iRow <= 88))
                {
                    if (maLoaiTien == USD) sView.Cells[114, colGiaTri - 1].Value = sView.Cells[114, colCongThucUsd - 1].Value;
                    else sView.Cells[114, colGiaTri - 1].Value = sView.Cells[114, colCongThucVnd - 1].Value;
                }

                //cong thuc 82
                if ((iRow >= 86 && iRow <= 88) || (iRow >= 114 && iRow <= 115))
                {
                    // Comes after the row 114 copy and before the row 107 copy, so rows 111, 113
                    // and 114 are written before 112, and 112 before 107, following the trigger
                    // ranges that list those rows.
                    if (maLoaiTien == USD) sView.Cells[112, colGiaTri - 1].Value = sView.Cells[112, colCongThucUsd - 1].Value;
                    else sView.Cells[112, colGiaTri - 1].Value = sView.Cells[112, colCongThucVnd - 1].Value;
                }

                //cong thuc 75, 76
                if ((iRow >= 86 && iRow <= 88) || (iRow >= 112 && iRow <= 115))
                {
                    if (maLoaiTien == USD) sView.Cells[107, colGiaTri - 1].Value = sView.Cells[107, colCongThucUsd - 1].Value;
                    else sView.Cells[107, colGiaTri - 1].Value = sView.Cells[107, colCongThucVnd - 1].Value;
                }


                if (iRow >= 92 && iRow <= 94)
                {
                    // The -1 makes suaCongThucCt5Pl copy BQ into Y for every appendix table row,
                    // not one row.
                    suaCongThucCt5Pl(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], -1);
                }

                if ((iRow >= 96 && iRow <= 107) || iRow == 92)
                {
                    // Likewise copies BR into AQ for every appendix table row.
                    suaCongThucCt7Pl(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], -1);
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 1: an edit in column U refreshes Y of that row, and an edit in
        /// AK refreshes AQ.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTk = winFpSpread.Sheets[0];
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int iColU = HTKKFile.ColumnLettersToIndex("U");
                int iColY = HTKKFile.ColumnLettersToIndex("Y");
                int iColAk = HTKKFile.ColumnLettersToIndex("AK");
                int iColAq = HTKKFile.ColumnLettersToIndex("AQ");
                int iColBq = HTKKFile.ColumnLettersToIndex("BQ");
                int iColBr = HTKKFile.ColumnLettersToIndex("BR");

                // iRow is passed as one-based, since the copy methods subtract 1 before indexing.
                if (iCol == iColU) suaCongThucCt5Pl(sView, sInfo, (int)iRow);
                if (iCol == iColAk) suaCongThucCt7Pl(sView, sInfo, (int)iRow);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies column BQ into Y on the appendix sheet, either for one one-based row or, when
        /// iRowPl is negative, for every row of the first table; does nothing when the appendix
        /// info is null.
        /// </summary>
        public void suaCongThucCt5Pl(SheetView sViewPl, HTKKCMCSheetInfo sInfoPl, int iRowPl)
        {
            if (sInfoPl == null) return;

            int colY = HTKKFile.ColumnLettersToIndex("Y");
            int colCongYId = HTKKFile.ColumnLettersToIndex("BQ");

            if (iRowPl < 0)
            {
                HTKKCMCTableInfo table = sInfoPl.Tables[0];
                // DataLocationTemplateRowStart is treated as one-based; for example, a start of 20
                // with 3 rows writes zero-based rows 19, 20 and 21.
                int firstRow = table.Location.DataLocationTemplateRowStart;

                for (int rowIdx = 0; rowIdx < table.RowsValues.Count; rowIdx++)
                {
                    sViewPl.Cells[(firstRow + rowIdx) - 1, colY - 1].Value = sViewPl.Cells[(firstRow + rowIdx) - 1, colCongYId - 1].Value;
                }
            }
            else sViewPl.Cells[iRowPl - 1, colY - 1].Value = sViewPl.Cells[iRowPl - 1, colCongYId - 1].Value;
        }
        /// <summary>
        /// Works like suaCongThucCt5Pl but copies column BR into AQ.
        /// </summary>
        public void suaCongThucCt7Pl(SheetView sViewPl, HTKKCMCSheetInfo sInfoPl, int iRowPl)
        {
            if (sInfoPl == null) return;

            int colY = HTKKFile.ColumnLettersToIndex("AQ");
            int colCongYId = HTKKFile.ColumnLettersToIndex("BR");
            

            if (iRowPl < 0)
            {
                HTKKCMCTableInfo table = sInfoPl.Tables[0];
                int firstRow = table.Location.DataLocationTemplateRowStart;

                for (int rowIdx = 0; rowIdx < table.RowsValues.Count; rowIdx++)
                {
                    sViewPl.Cells[(firstRow + rowIdx) - 1, colY - 1].Value = sViewPl.Cells[(firstRow + rowIdx) - 1, colCongYId - 1].Value;
                }

            }
            else sViewPl.Cells[iRowPl - 1, colY - 1].Value = sViewPl.Cells[iRowPl - 1, colCongYId - 1].Value;
        }

        /// <summary>
        /// Acts only while sheet 0 is active; the idxRow and idxCol passed in are compared with the
        /// zero-based ids directly.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    SheetView sView = winFpSpread.Sheets[0];

                    // Converted to one-based so they match the row arguments of
                    // resetOtherCheckboxStatic and the 67 to 69 range below.
                    int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                    int iRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;

                    // The first call passes the one-based rows of MISAREN and PSC as the range;
                    // the second passes ct08's row as both ends.
                    GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cellMisaren[1] + 1, cellPsc[1] + 1, iRow, iCol);
                    GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, ct08[1] + 1, ct08[1] + 1, iRow, iCol);

                    // Only a tick clears the other box; unticking changes nothing, so both boxes
                    // can end up empty, which Validate_0 flags when an agent tax code exists.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        bool check = Convert.ToBoolean(sView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (check) sView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool check = Convert.ToBoolean(sView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (check) sView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                    }
                    else if (iRow >= 67 && iRow <= 69) LockUnLockTheoMisarenPsc(sView);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the main-sheet check first, then returns false if the declaration or appendix tab
        /// is pink. Otherwise it recolours tabs from levelWarning, where 2 means pink and 1 means
        /// yellow only if the tab was white; any other level resets the tab to white. An exception
        /// is logged and counts as invalid.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 recolours only tab 0; tab 1's colour is read as it already stands.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    return false;
                if (winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                int key, val;
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    key = item.Key;
                    val = item.Value;
                    if (val == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (val == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (val != 1 && val != 2) winFpSpread.TabStrip[key].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Marks error cells pink on sheet 0 and sets tab 0's colour from the worst level found;
        /// exceptions are logged and leave the tab colour unchanged.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                int warningLevel = 0;

                // E_30 supplies the message used when neither signer box is ticked, and E_29 the
                // one used when both are.
                string tbao = HTKKFile.GetMessage(sView, CellId_E30);
                string tbao1 = HTKKFile.GetMessage(sView, CellId_E29);

                bool donVi = Convert.ToBoolean(sView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool daiLy = Convert.ToBoolean(sView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                // The signer rule applies only when an agent tax code exists; otherwise earlier
                // marks are removed whatever the boxes hold.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (donVi && daiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct20_daily[1], CellId_ct20_daily[0], tbao1, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], tbao1, 0);
                        warningLevel = 2;
                    }
                    else if (!donVi && !daiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct20_daily[1], CellId_ct20_daily[0], tbao, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], tbao, 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                }

                bool psc = Convert.ToBoolean(sView.Cells[cellPsc[1], cellPsc[0]].Value);
                if (psc)
                {
                    // With PSC ticked, a null appendix info marks the PSC cell pink with a fixed
                    // message and raises the level to 2.
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        string tbaoPlPc = "Bắt buộc kê khai tờ PL 01-1/TK-DK";
                        HTKKFile.SetNodeBackGroundPink(sView, cellPsc[1], cellPsc[0], tbaoPlPc, 0);
                        warningLevel = 2;
                    }
                }

                // isValidDuLieuTK reads a pink tab 0 as failure.
                if (warningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the decimal places of twelve AV cells on sheet 0: 2 for USD and 0 for any other
        /// code, including an empty cell.
        /// </summary>
        public void ThayDoiDonViTien_Tk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            string maLoaiTien = sView.Cells[cellMaLoaiTien[1], cellMaLoaiTien[0]].Text;

            List<string> cells = new List<string>();
            cells.Add("AV_92"); cells.Add("AV_94"); cells.Add("AV_95"); //dong 62, 64, 65
            cells.Add("AV_100"); cells.Add("AV_102"); cells.Add("AV_106");//dong 67, 69, 73
            cells.Add("AV_107"); cells.Add("AV_108"); //dong 76, 77
            cells.Add("AV_112"); cells.Add("AV_113"); cells.Add("AV_114"); cells.Add("AV_115"); //dong 82, 83, 84, 85
            int[] cellIdx;
            NumberCellType numberCellType;

            foreach (string cellXml in cells)
            {
                cellIdx = GeneralFunctions.ArrayCellId(cellXml);
                // The cast assumes a number cell; any other type throws, and the calling method's
                // catch logs it. The type is assigned back so the cell takes the new setting.
                numberCellType = (NumberCellType)sView.Cells[cellIdx[1], cellIdx[0]].CellType;
                numberCellType.DecimalPlaces = maLoaiTien == USD ? 2 : 0;
                sView.Cells[cellIdx[1], cellIdx[0]].CellType = numberCellType;
            }
        }
        public void ThayDoiDonViTien_Pl(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo)
        {
            if (sInfo == null) return;
            SheetView sView = winFpSpread.Sheets[0];
            SheetView sViewPl = winFpSpread.Sheets[1];

            // The currency is read from sheet 0, although the cells changed are on sheet 1.
            string maLoaiTien = sView.Cells[cellMaLoaiTien[1], cellMaLoaiTien[0]].Text;

            List<string> cells = new List<string>();
            cells.Add("T_69"); cells.Add("W_71"); //dong 66
            int[] cellIdx;
            NumberCellType numberCellType;

            foreach (string cellXml in cells)
            {
                cellIdx = GeneralFunctions.ArrayCellId(cellXml);
                numberCellType = (NumberCellType)sViewPl.Cells[cellIdx[1], cellIdx[0]].CellType;
                numberCellType.DecimalPlaces = maLoaiTien == USD ? 2 : 0;
                sViewPl.Cells[cellIdx[1], cellIdx[0]].CellType = numberCellType;
            }

            // Total cells are found by XML path; if either is missing, Find returns null and the
            // next access throws, so the table rows below are not reformatted.
            HTKKCMCCellInfo cellInfo = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo x) { return x.Path == "PLuc_01_DK/tongCongct5"; });
            HTKKCMCCellInfo cellInfo1 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo x) { return x.Path == "PLuc_01_DK/tongCongct7"; });

            numberCellType = (NumberCellType)sViewPl.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].CellType;
            numberCellType.DecimalPlaces = maLoaiTien == USD ? 2 : 0;
            sViewPl.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].CellType = numberCellType;
            numberCellType = (NumberCellType)sViewPl.Cells[cellInfo1.CellTemplate.RowIndex - 1, cellInfo1.CellTemplate.ColIndex - 1].CellType;
            numberCellType.DecimalPlaces = maLoaiTien == USD ? 2 : 0;
            sViewPl.Cells[cellInfo1.CellTemplate.RowIndex - 1, cellInfo1.CellTemplate.ColIndex - 1].CellType = numberCellType;

            HTKKCMCTableInfo table = sInfo.Tables[0];
            int colY = HTKKFile.ColumnLettersToIndex("Y");
            int colAq = HTKKFile.ColumnLettersToIndex("AQ");

            int firstRow = table.Location.DataLocationTemplateRowStart;

            // Formats Y and AQ for every table row, the same columns that suaCongThucCt5Pl and
            // suaCongThucCt7Pl fill.
            for (int rowIdx = 0; rowIdx < table.RowsValues.Count; rowIdx++)
            {
                numberCellType = (NumberCellType)sViewPl.Cells[firstRow + rowIdx - 1, colY - 1].CellType;
                numberCellType.DecimalPlaces = maLoaiTien == USD ? 2 : 0;
                sViewPl.Cells[firstRow + rowIdx - 1, colY - 1].CellType = numberCellType;

                numberCellType = (NumberCellType)sViewPl.Cells[firstRow + rowIdx - 1, colAq - 1].CellType;
                numberCellType.DecimalPlaces = maLoaiTien == USD ? 2 : 0;
                sViewPl.Cells[firstRow + rowIdx - 1, colAq - 1].CellType = numberCellType;
            }
        }

        /// <summary>
        /// Unlocks the listed cells while their checkbox is ticked and locks them when it is not.
        /// Cells AV_85 and AV_95 follow MISAREN, and AV_93, AV_96, AV_100, AV_101 and AV_106 follow
        /// PSC. The "+ 1" converts the zero-based ids to the one-based row and column that
        /// LockUnLockCol takes.
        /// </summary>
        public void LockUnLockTheoMisarenPsc(SheetView sView)
        {
            bool misaren = Convert.ToBoolean(sView.Cells[cellMisaren[1], cellMisaren[0]].Value);
            bool psc = Convert.ToBoolean(sView.Cells[cellPsc[1], cellPsc[0]].Value);

            List<int[]> cellVsps = new List<int[]>(); cellVsps.Add(GeneralFunctions.ArrayCellId("AV_85")); cellVsps.Add(GeneralFunctions.ArrayCellId("AV_95"));
            List<int[]> cellPscs = new List<int[]>();
            cellPscs.Add(GeneralFunctions.ArrayCellId("AV_93")); cellPscs.Add(GeneralFunctions.ArrayCellId("AV_96")); cellPscs.Add(GeneralFunctions.ArrayCellId("AV_100")); cellPscs.Add(GeneralFunctions.ArrayCellId("AV_101")); cellPscs.Add(GeneralFunctions.ArrayCellId("AV_106"));

            int[] cellId;
            if (misaren)
            {
                foreach (int[] item in cellVsps)
                {
                    cellId = item;
                    GeneralFunctions.LockUnLockCol(sView, cellId[1] + 1, cellId[0] + 1, false, false);
                }
            }
            else
            {
                foreach (int[] item in cellVsps)
                {
                    cellId = item;
                    GeneralFunctions.LockUnLockCol(sView, cellId[1] + 1, cellId[0] + 1, true, true);
                }
            }

            // PSC is handled apart from MISAREN, so the two cell groups can be locked and unlocked
            // independently.
            if (psc)
            {
                foreach (int[] item in cellPscs)
                {
                    cellId = item;
                    GeneralFunctions.LockUnLockCol(sView, cellId[1] + 1, cellId[0] + 1, false, false);
                }
            }
            else
            {
                foreach (int[] item in cellPscs)
                {
                    cellId = item;
                    GeneralFunctions.LockUnLockCol(sView, cellId[1] + 1, cellId[0] + 1, true, true);
                }
            }


        }
    }
}
