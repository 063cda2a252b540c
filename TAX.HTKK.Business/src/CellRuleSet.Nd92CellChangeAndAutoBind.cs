/*
 * Applies per-sheet rules to a tax declaration held in FarPoint Spread sheets: it recomputes
 * totals when a watched row changes, fills default cells, and locks, unlocks or clears cells when
 * each appendix sheet is bound. AutoBindData_0 also stores the declaration, shared info and period
 * in instance fields, and CellChange_21 reads _ToKhaiInfo from those fields rather than from its
 * own parameter. Several binders share one pattern: SetLaiGiaTriCombobox returns a dictionary, and
 * rows whose decision-number cell holds a value that is not a key in it have that cell and the
 * combobox cell blanked. Every method catches its own exceptions and logs them under the method's
 * name, so a failure stops only the remaining steps of that method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Reflection;

using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;


namespace TAX.HTKK.Business {
    public partial class CellRuleSet {

        /// <summary>
        /// Reacts to a change on the appendix sheet at idxPL03_ND92 by recomputing totals on sheet
        /// 0, but only for one row. That sheet is read through the _ToKhaiInfo field, so
        /// AutoBindData_0 must have stored it first.
        /// </summary>
        public void CellChange_21(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_ND92];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_ND92];
                int[] arrCell_E_23 = GeneralFunctions.ArrayCellId("E_23");
                // Index 1 of the array is used as a row elsewhere in this file, and iRow must
                // equal it plus one; for example, if index 1 holds 22, only a change at row 23
                // triggers the recomputation.
                if (iRow == arrCell_E_23[1] + 1)
                    TongHopCtC15_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Adds the same header cell across every table of the sheet. A cell that is empty or
        /// fails to parse adds nothing.
        /// </summary>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            // If reading a table throws part way, the catch below logs it and the method returns
            // the partial total of the tables already added.
            double total = 0;
            try
            {
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    double cellVal;
                    // cellIndex must be a valid index into each table's header static cells; an
                    // out-of-range index throws on that table and ends the loop.
                    if (double.TryParse(
                                    GeneralFunctions.GetValue(sView,
                                        sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.RowIndex,
                                        sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.ColIndex),
                                    out cellVal))
                        total += cellVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return total;
        }
        public void HandleButtonClick(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Binds sheet 0 of the declaration: it stores the shared state, fills the settlement and
        /// fiscal-year cells, sets locks, then clears rows whose decision number has no matching
        /// combobox entry.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];

                // These fields keep the latest declaration for other members, such as
                // CellChange_21, which read the fields instead of taking parameters.
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                _PeriodInfo = PeriodInfo;

                int[] arrCellTen = GeneralFunctions.ArrayCellId("F_29");
                int[] arrCellMa = GeneralFunctions.ArrayCellId("E_29");

                int[] arrCellNgayBatDau = GeneralFunctions.ArrayCellId("C_29");
                int[] arrCellNgayKetThuc = GeneralFunctions.ArrayCellId("D_29");

                SetAllPhuLuc(winFpSpread);
                // When MaQuyetToan is null or empty, both settlement cells keep whatever text they
                // already hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[arrCellTen[1], arrCellTen[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[arrCellMa[1], arrCellMa[0]].Text = PeriodInfo.MaQuyetToan;
                }
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    sView.Cells[arrCellNgayBatDau[1], arrCellNgayBatDau[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    // The end date is not taken from HeaderInfo; GetNgayTaiChinhDen derives it
                    // from the start date, so the two cells stay consistent.
                    sView.Cells[arrCellNgayKetThuc[1], arrCellNgayKetThuc[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }

                LockUnLockC3bTK(sView, ToKhaiInfo.SheetInfos[0]);
                // The returned dictionary's keys are the values that column P may keep; the loop
                // below uses it to find stale entries.
                Dictionary<string, string> dicMaThueSuat
                    = SetLaiGiaTriCombobox(sView, PeriodInfo, tInfo, HTKKFile.ColumnLettersToIndex("C"), 20);

                #region Ngay 11/05/2021 Ko Cho Chinh Sua Cot TV12-18
                string pathCtC7_tenThueSuat = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7_tenThueSuat";
                // Find returns null when no static cell has this path; the dereference below then
                // throws, and the catch skips the row clean-up that follows.
                HTKKCMCCellInfo CTC7_buSuaTenTHueSuat = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo s) { return s.Path == pathCtC7_tenThueSuat; });
                // Nam is converted to an integer; for years before 2025 the column is locked, and
                // from 2025 onward this step leaves it unchanged.
                if(Convert.ToInt32(PeriodInfo.Nam) < 2025)
                {
                    GeneralFunctions.LockUnLockCol(sView, CTC7_buSuaTenTHueSuat.CellTemplate.RowIndex, CTC7_buSuaTenTHueSuat.CellTemplate.ColIndex, true, false);
                }
                #endregion

                #region Cho phép xoá, bỏ chọn dòng 12-18
                int firstRowIndex = tInfo.Location.DataLocationTemplateRowStart;
                // Walks each data row of the first table. The row index and the
                // ColumnLettersToIndex result are both reduced by one to form the sheet's
                // zero-based position; for example, a start of 20 makes iRow 0 address sheet row
                // 19.
                for (int iRow = 0; iRow < tInfo.RowsValues.Count; iRow++)
                {
                    string soQuyetDinh = sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text;

                    // An empty column P is left alone; only a filled value missing from the
                    // dictionary causes both the C and P cells to be blanked.
                    if (!string.IsNullOrEmpty(soQuyetDinh) && !dicMaThueSuat.ContainsKey(soQuyetDinh))
                    {
                        sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Value = "";
                        sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "";
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills year labels only when the sheet was not loaded from a data file, so values that
        /// were read in are not overwritten.
        /// </summary>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[idxPL03_2].IsReadDataFile)
                {
                    //Khởi tạo 5 năm gần nhất
                    SheetView sView = winFpSpread.Sheets[idxPL03_2];
                    // int.Parse throws on a non-numeric year; the catch then logs it and no cells
                    // are filled.
                    int iThue = int.Parse(PeriodInfo.Nam);
                    // The five years run from Nam minus 5 to Nam minus 1; for example, Nam 2024
                    // fills 2019 through 2023.
                    int iYear = iThue - 5;
                    for (int iNam = 0; iNam < 5; iNam++)
                    {
                        // The same years go into column 2 of two blocks of rows, 26 to 30 and 34
                        // to 38.
                        sView.Cells[26 + iNam, 2].Value = iYear + iNam;
                        FarPoint.Win.Spread.CellType.NumberCellType NumCellBT2 = new FarPoint.Win.Spread.CellType.NumberCellType();
                        NumCellBT2.Separator = ".";
                        NumCellBT2.DecimalSeparator = ",";
                        NumCellBT2.DecimalPlaces = 0;
                        // With no thousands separator and no decimals, a year displays as 2019
                        // rather than 2.019.
                        NumCellBT2.ShowSeparator = false;
                        sView.Cells[26 + iNam, 2].CellType = NumCellBT2;

                        sView.Cells[34 + iNam, 2].Value = iYear + iNam;
                        // Each cell is given its own NumberCellType instance with identical
                        // settings.
                        NumCellBT2 = new FarPoint.Win.Spread.CellType.NumberCellType();
                        NumCellBT2.Separator = ".";
                        NumCellBT2.DecimalSeparator = ",";
                        NumCellBT2.DecimalPlaces = 0;
                        NumCellBT2.ShowSeparator = false;
                        sView.Cells[34 + iNam, 2].CellType = NumCellBT2;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Binds appendix 3a with the same stale-row clearing as sheet 0, but the combobox is in
        /// column L and the decision number in column AZ.
        /// </summary>
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3a];
                HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[idxPL03_3a].Tables[0];

                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3a(sView, ToKhaiInfo.SheetInfos[idxPL03_3a]);

                Dictionary<string, string> dicMaThueSuat
        = SetLaiGiaTriCombobox(sView, PeriodInfo, tInfo, HTKKFile.ColumnLettersToIndex("L"), 208);

                #region Cho phép xoá, bỏ chọn dòng 
                int firstRowIndex = tInfo.Location.DataLocationTemplateRowStart;
                for (int iRow = 0; iRow < tInfo.RowsValues.Count; iRow++)
                {
                    // Column AZ holds the value checked against the dictionary keys; rows where it
                    // is empty are skipped.
                    string soQuyetDinh = sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("AZ") - 1].Text;

                    if (!string.IsNullOrEmpty(soQuyetDinh) && !dicMaThueSuat.ContainsKey(soQuyetDinh))
                    {
                        sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = "";
                        sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("AZ") - 1].Value = "";
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Matches AutoBindData_5 for appendix 3b, except that the decision number is read from
        /// column BA.
        /// </summary>
        public void AutoBindData_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3b];
                HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[idxPL03_3b].Tables[0];

                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(sView, ToKhaiInfo.SheetInfos[idxPL03_3b]);

                Dictionary<string, string> dicMaThueSuat
        = SetLaiGiaTriCombobox(sView, PeriodInfo, tInfo, HTKKFile.ColumnLettersToIndex("L"), 208);

                #region Cho phép xoá, bỏ chọn dòng 
                int firstRowIndex = tInfo.Location.DataLocationTemplateRowStart;
                for (int iRow = 0; iRow < tInfo.RowsValues.Count; iRow++)
                {
                    string soQuyetDinh = sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("BA") - 1].Text;

                    if (!string.IsNullOrEmpty(soQuyetDinh) && !dicMaThueSuat.ContainsKey(soQuyetDinh))
                    {
                        sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Value = "";
                        sView.Cells[firstRowIndex + iRow - 1, HTKKFile.ColumnLettersToIndex("BA") - 1].Value = "";
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Binds appendix 3c: SetPhuLucND92 runs first, then two locking routines apply to this
        /// sheet.
        /// </summary>
        public void AutoBindData_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                SheetView sView = winFpSpread.Sheets[idxPL03_3c];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3c];
                LockCt17Ct19PL03_3c(sView, sInfo);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(sView, ToKhaiInfo.SheetInfos[idxPL03_3c]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Binds appendix 3d: SetPhuLucND92 runs, then the locking rule for this sheet.
        /// </summary>
        public void AutoBindData_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                SheetView sView = winFpSpread.Sheets[idxPL03_3d];
                LockUnlockMucBUuDaiCungTinh_PL03_3d(sView, ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void BindPeriodSheet(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void PreBindData(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Unlike the earlier binders, this one receives a single SheetView rather than the whole
        /// spread; it passes both tax-office codes from the shared info to the 8B locking routine
        /// for the sheet at idxPL03_8.
        /// </summary>
        public void AutoBindData_12(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The same 8B routine is also called by AutoBindData_14, with the sheet info at
                // idxPL03_8b instead.
                SetLockUnlockBang_P_03_8B(sView, ToKhaiInfo.SheetInfos[idxPL03_8], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies the 8A locking routine to the sheet at idxPL03_8a, using the same pair of
        /// tax-office codes.
        /// </summary>
        public void AutoBindData_13(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8A(sView, ToKhaiInfo.SheetInfos[idxPL03_8a], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the 8B locking routine, but with the sheet info at idxPL03_8b.
        /// </summary>
        public void AutoBindData_14(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8B(sView, ToKhaiInfo.SheetInfos[idxPL03_8b], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For appendix 8C, the locking routine runs first and the total update for older data runs
        /// second; if the first throws, the update is skipped.
        /// </summary>
        public void AutoBindData_15(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8C(sView, ToKhaiInfo.SheetInfos[idxPL03_8c], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(sView, ToKhaiInfo.SheetInfos[idxPL03_8c]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


    }

}
