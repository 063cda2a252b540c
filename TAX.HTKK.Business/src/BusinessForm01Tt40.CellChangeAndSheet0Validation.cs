/*
 * Handles cell edits and validation for a tax declaration workbook. The edit handlers recompute
 * derived amounts on the appendix sheets, then call shared recalculation methods that bring the
 * totals up to date. ValidatePeriod_ALL turns the chosen month or quarter into a running index and
 * compares it with the current clock. isValidDuLieuTK runs three sheet validators in turn.
 * Validate_0 first clears earlier pink marks on sheet 0, then re-checks required fields, paired
 * amounts, duplicates and catalog prices, marking each failing cell and colouring the first tab by
 * the highest level found. Cell positions such as taxpayerSectionStartCell, and the catalog list
 * _dmKSData, are fields kept elsewhere in the class.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        #region PL_01-3_TNCN-KK, PL_01-4_TNCN-KK, PL_01-5_TNCN-KK

        #region Kê khai thuế thu nhập cá nhân (TT92/2015/TT-BTC)--Kê khai thuế thu nhập cá nhân (TT40/2021/TT-BTC)
        /// <summary>
        /// Runs after an edit on sheet 1. When column K or N changes, it recomputes columns O and P
        /// of the same row from the N amount and the X and Y rates. It then runs the two
        /// recalculations for any edited column. Exceptions are logged and swallowed, so a failed
        /// edit leaves the earlier values in place.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only sheet index 1 is touched here, although the recalculations below receive
                // the whole spread.
                SheetView mySheet = winFpSpread.Sheets[1];
                int F_COL = HTKKFile.ColumnLettersToIndex("F");
                int E_COL = HTKKFile.ColumnLettersToIndex("E");
                int C_COL = HTKKFile.ColumnLettersToIndex("C");
                int G_COL = HTKKFile.ColumnLettersToIndex("G");
                int AC_COL = HTKKFile.ColumnLettersToIndex("AC");
                int AB_COL = HTKKFile.ColumnLettersToIndex("AB");
                int K_COL = HTKKFile.ColumnLettersToIndex("K");
                int M_COL = HTKKFile.ColumnLettersToIndex("M");
                int U_COL = HTKKFile.ColumnLettersToIndex("U");
                int H_COL = HTKKFile.ColumnLettersToIndex("H");
                int J_COL = HTKKFile.ColumnLettersToIndex("J");
                int N_COL = HTKKFile.ColumnLettersToIndex("N");
                int O_COL = HTKKFile.ColumnLettersToIndex("O");
                int P_COL = HTKKFile.ColumnLettersToIndex("P");
                int R_COL = HTKKFile.ColumnLettersToIndex("R");
                int W_COL = HTKKFile.ColumnLettersToIndex("W");

                // ArrayCellId returns a column/row pair; element 1 is used as the row and element
                // 0 as the column when the cells are read just below.
                int[] Cell_X = GeneralFunctions.ArrayCellId("X_" + iRow);
                int[] Cell_Y = GeneralFunctions.ArrayCellId("Y_" + iRow);
                // The X and Y cells on the edited row hold percentages, which are divided by 100
                // below; ConvertToDouble turns their stored values into numbers.
                double myColX = ConvertHelpers.ConvertToDouble(mySheet.Cells[Cell_X[1], Cell_X[0]].Value);
                double myColY = ConvertHelpers.ConvertToDouble(mySheet.Cells[Cell_Y[1], Cell_Y[0]].Value);
                // The base amount is read from column N of the edited row with the number cell
                // type, whatever column triggered the event.
                double myCol_M = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(mySheet, (int)(iRow), N_COL, "NumberCellType"));
                // Editing the rate or amount column is enough to refresh O; edits elsewhere leave
                // O and P as they are. Example: N = 1,000,000 and X = 10 give O = round(1,000,000
                // × 0.10) = 100,000.
                if (iCol == K_COL || iCol == N_COL)
                {
                    // Math.Round with zero digits rounds halves to even, so 12.5 becomes 12 and
                    // 13.5 becomes 14.
                    double myValue_O = Math.Round((myCol_M * (myColX / 100)), 0);
                    // Subtracting one converts the one-based row and column into the sheet's
                    // zero-based cell indexes.
                    mySheet.Cells[(int)(iRow) - 1, O_COL - 1].Value = myValue_O;
                }
                if (iCol == K_COL || iCol == N_COL)
                {
                    // Same calculation with the Y rate; for example N = 1,000,000 and Y = 0.5 give
                    // P = 5,000.
                    double myValue_Q = Math.Round((myCol_M * (myColY / 100)), 0);
                    mySheet.Cells[(int)(iRow) - 1, P_COL - 1].Value = myValue_Q;
                }

                // Tính số liệu cho những tờ to khai tổng hợp
                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                // Tính bên tờ khai
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // Logging by method name keeps the grid usable; the cell values written before the
                // failure stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

        }

        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Recalculates the main declaration only when the watched column of this appendix sheet
        /// changes, so edits to other columns cost nothing.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Tính bên tờ khai
            if (iCol == col3_PL01_3) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Two columns of this appendix feed the main declaration; an edit to either one triggers
        /// the recalculation.
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Tính bên tờ khai
            if (iCol == col3_PL01_4 || iCol == col4_PL01_4) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Same rule as the previous handler, keyed to this appendix's own pair of column fields.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Tính bên tờ khai
            if (iCol == col3_PL01_5 || iCol == col4_PL01_5) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        #endregion
        #region Validate
        /// <summary>
        /// Returns false and, in most cases, shows a notice when the chosen period lies in the
        /// future; quarterly periods before a fixed quarter are also rejected. Year and period
        /// strings are parsed with int.Parse, so non-numeric input throws, is logged, and gives
        /// false.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Encodes the current month as (year − 1) × 12 + month, so periods of different
                // years compare as plain integers. Example: year 2, month 5 gives 12 + 5 = 17.
                int iThangHienTai = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // Integer division, so the quarter is computed as (month - 1) divided by 3, plus 1.
                int iQuyHienTai = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month - 1) / 3 + 1;
                // Nam, Thang and Quy arrive as strings; parsing them here means an empty or
                // malformed value goes straight to the catch block.
                int iNam = int.Parse(PeriodInfo.Nam);
                // Only "M" and "Q" are checked; any other KieuKy value falls through to return
                // true.
                if (PeriodInfo.KieuKy == "M")
                {
                    int iThang = ((iNam - 1) * 12) + int.Parse(PeriodInfo.Thang);
                    // A month index of zero or below is rejected silently, with no dialog, unlike
                    // the future-month case.
                    if (iThang > 0)
                    {
                        if (iThang > iThangHienTai)
                        {
                            frmMessage frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Uses the same encoding as iQuyHienTai, (year − 1) × 4 + quarter, so it can
                    // be compared directly; the quarter branch has no lower-than-zero guard.
                    int iQuy = ((iNam - 1) * 4) + int.Parse(PeriodInfo.Quy);
                    if (iQuy > iQuyHienTai)
                    {
                        frmMessage frm = new frmMessage("0045", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }

                    // Evaluates to 8059, the third quarter of the year written in the expression
                    // under the same encoding; earlier quarters are refused with their own
                    // message.
                    int iQuyVatMoi = (2015 - 1) * 4 + 3;
                    if (iQuy < iQuyVatMoi)
                    {
                        frmMessage frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }
                }
                // Reached when the period passes every check, or when KieuKy is neither "M" nor
                // "Q".
                return true;
            }
            catch (Exception ex)
            {
                // Any parse or dialog failure counts as an invalid period.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the three per-sheet validators in order, each receiving the same levelWarning map.
        /// The result does not reflect their findings; problems are shown through cell marks and
        /// tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                                        HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Sheet 0 is validated first; the later validators run whatever it finds.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            // True is returned once all three calls have returned.
            return true;
        }

        /// <summary>
        /// Validates sheet 0. It clears earlier validation marks, re-runs each rule, marks every
        /// failing unlocked cell pink with a message, and finally colours the first tab pink,
        /// yellow or white. Rule order matters only in that every mark raises flag to 2, so a
        /// single failure anywhere makes the tab pink.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // TryGetValue leaves flag at 0 when key 0 is absent. A stored 1 survives to the end
            // and gives a yellow tab when no rule here raises flag to 2.
            int flag = 0;
            levelWarning.TryGetValue(0, out flag);

            // C holds the item code checked for duplicates and dashes, F is the table-0 column
            // that must not be empty, and Q holds the price compared in the duplicate and catalog
            // checks.
            int colTT2_E = HTKKFile.ColumnLettersToIndex("C");
            int col2 = HTKKFile.ColumnLettersToIndex("E");
            int col3 = HTKKFile.ColumnLettersToIndex("F");
            int colTTDB = HTKKFile.ColumnLettersToIndex("Q");

            string pathCt04 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenNNT";
            string pathCt05 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst";
            string pathCt19 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10";
            string ctPath17_tuGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuGio";
            string ctPath17_tuPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuPhut";
            string ctPath17_denGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denGio";
            string ctPath17_denPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denPhut";
            string ctCt18_soNha = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12b_soNha";
            string ctCt18_phuong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12c_tenPhuong";
            string ctCt18_huyen = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenQuan";
            string ctCt18_tinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenTinh";
            string ctCt18_tinh_ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maTinh";
            string ctCt18_quan_ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maQuan";

            // Template positions of four paired amounts: the L cells on rows 212 to 218 are
            // compared with the T cells on the same rows.
            int[] cellCt22a = GeneralFunctions.ArrayCellId("L_212");
            int[] cellCt23a = GeneralFunctions.ArrayCellId("L_214");
            int[] cellCt24a = GeneralFunctions.ArrayCellId("L_216");
            int[] cellCt25a = GeneralFunctions.ArrayCellId("L_218");
            int[] cellCt22c = GeneralFunctions.ArrayCellId("T_212");
            int[] cellCt23c = GeneralFunctions.ArrayCellId("T_214");
            int[] cellCt24c = GeneralFunctions.ArrayCellId("T_216");
            int[] cellCt25c = GeneralFunctions.ArrayCellId("T_218");

            // Number of extra rows in table 0 beyond the first. It is added to template row
            // positions, so with three rows every offset cell moves down by two. This line sits
            // outside the try, so a missing sheet or table throws to the caller.
            int tableRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            try
            {
                // All reads and marks below work on sheet 0.
                SheetView vi = winFpSpread.Sheets[0];
                #region Check MD
                // Message texts come from column E of the last sheet at fixed zero-based rows. The
                // same text is reused for every empty required field.
                string mescd77 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mescd80 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD21 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD76 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD78 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD80 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD81 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD82 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD83 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD83a = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[66, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD83b = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[67, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD94 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[75, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD94a = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // This note text comes from sheet 0 itself, at cell E78, and is used for item
                // codes that start with dashes.
                string msgCD78Note = HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_78"));

                // Static cells are found by their XML path. If a path is missing, Find returns
                // null and the next use of CellTemplate throws into the catch, which logs and
                // leaves the tab colour unchanged.
                HTKKCMCCellInfo ctSoNha = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_soNha));
                HTKKCMCCellInfo ctPhuong = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_phuong));
                HTKKCMCCellInfo ctHuyen = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_huyen));
                HTKKCMCCellInfo ctTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_tinh));
                HTKKCMCCellInfo ctTinhMa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_tinh_ma));
                HTKKCMCCellInfo ctQuanMa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_quan_ma));

                // Every cell that can be marked below is cleared first. Otherwise a mark from an
                // earlier run would stay after the user corrects the value. Header cells get the
                // tableRow offset, and the start cell does not.
                HTKKFile.RemoveValidate(vi, taxpayerSectionStartCell[HTKKConst.CONST_ROW_ID_TEMPLATE], taxpayerSectionStartCell[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, taxpayerSectionFlagCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, taxpayerSectionFlagCell[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, headerNameCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerNameCell[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, headerTaxCodeCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerTaxCodeCell[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, headerAddressCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerAddressCell[HTKKConst.CONST_COL_ID_TEMPLATE]);

                //Remove validate ttCTietHHDV
                HTKKFile.RemoveValidate(vi, cellCt22a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt23a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt24a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt25a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt22c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt23c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt24c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt25c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                #endregion
                // Check cd35
                Object cd35 = vi.Cells[taxpayerSectionStartCell[HTKKConst.CONST_ROW_ID_TEMPLATE], taxpayerSectionStartCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                // Required field: an empty, unlocked start cell is marked. Locked cells are
                // skipped here and in every later required-field check.
                if (string.IsNullOrEmpty(cd35.ToString()) && !vi.Cells[taxpayerSectionStartCell[HTKKConst.CONST_ROW_ID_TEMPLATE], taxpayerSectionStartCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, taxpayerSectionStartCell[HTKKConst.CONST_ROW_ID_TEMPLATE], taxpayerSectionStartCell[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                    flag = 2;
                }
                // Check 47
                int iTableRowStart_CT15 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                // Clears every row's F mark before the check loop, so a row that is now filled
                // loses its old mark.
                for (int iRow = 0; iRow < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; iRow++)
                {
                    HTKKFile.RemoveValidate(vi, iTableRowStart_CT15 + iRow - 1, col3 - 1);
                }
                // Each unlocked row of table 0 whose F text is blank is marked with the shared
                // required-field message.
                for (int iRow = 0; iRow < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; iRow++)
                {
                    if (!vi.Cells[iTableRowStart_CT15 + iRow - 1, col3 - 1].Locked && string.IsNullOrEmpty(vi.Cells[iTableRowStart_CT15 + iRow - 1, col3 - 1].Text.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart_CT15 + iRow - 1, col3 - 1, mescd77);
                        flag = 2;
                    }
                }
                // Check cd50
                double numberList = Convert.ToDouble(vi.Cells[taxpayerSectionFlagCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, taxpayerSectionFlagCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                // Zero in this unlocked cell is treated as not filled in.
                if (numberList == 0 && !vi.Cells[taxpayerSectionFlagCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, taxpayerSectionFlagCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, taxpayerSectionFlagCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, taxpayerSectionFlagCell[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                    flag = 2;
                }
                // Cot 51
                Double ct20a = Convert.ToDouble(vi.Cells[cellCt22a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct21a = Convert.ToDouble(vi.Cells[cellCt23a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct22a = Convert.ToDouble(vi.Cells[cellCt24a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct23a = Convert.ToDouble(vi.Cells[cellCt25a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);

                Double ct20c = Convert.ToDouble(vi.Cells[cellCt22c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct21c = Convert.ToDouble(vi.Cells[cellCt23c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct22c = Convert.ToDouble(vi.Cells[cellCt24c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct23c = Convert.ToDouble(vi.Cells[cellCt25c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                // Each T amount must be at least its paired L amount. Example: L = 500 and T = 300
                // mark both cells with that pair's message, while T = 500 passes.
                if (ct20c < ct20a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt22a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD80);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt22c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD80);
                    flag = 2;
                }
                if (ct21c < ct21a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt23a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD81);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt23c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD81);
                    flag = 2;
                }
                if (ct22c < ct22a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt24a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD82);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt24c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD82);
                    flag = 2;
                }
                if (ct23c < ct23a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt25a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD83);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt25c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD83);
                    flag = 2;
                }

                //--------------Check NNT
                if (Convert.ToBoolean(vi.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                    || Convert.ToBoolean(vi.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                        || Convert.ToBoolean(vi.Cells[householdFilingCell[HTKKConst.CONST_ROW_ID_TEMPLATE], householdFilingCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Value))
                {

                    //ctSoNha
                    string cellSoNha = vi.Cells[ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1].Text.Trim();
                    // Reached only when at least one of the three option cells is ticked;
                    // Convert.ToBoolean treats an empty cell as false. The four address parts are
                    // then required, each checked on its own.
                    if (HTKKFormater.isNullString(cellSoNha) && !vi.Cells[ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }
                    //ctPhuong
                    string cellPhuong = vi.Cells[ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(cellPhuong) && !vi.Cells[ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }
                    //ctHuyen
                    string cellHuyen = vi.Cells[ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(cellHuyen) && !vi.Cells[ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }
                    //ctTinh
                    string cellTinh = vi.Cells[ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(cellTinh) && !vi.Cells[ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }

                    // When the managing office differs from the department-level office, the
                    // district code must be a prefix of the managing office code. Example:
                    // district "101" passes for "10105" and fails for "10205". An empty district
                    // code skips the test.
                    if (!HTKKFormater.isNullString(cellHuyen) && !vi.Cells[ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy != TTinChung.maCQTCapCuc)
                    {
                        string cellQuanMa = vi.Cells[ctQuanMa.CellTemplate.RowIndex - 1, ctQuanMa.CellTemplate.ColIndex - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(cellQuanMa) && !TTinChung.maCQTQuanLy.StartsWith(cellQuanMa))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1, msgCD83b);
                            flag = 2;
                        }
                    }
                    else
                    {
                        // Otherwise the province check applies only when both office codes are
                        // equal. The province code must be a prefix of the department-level office
                        // code.
                        if (!HTKKFormater.isNullString(cellTinh) && !vi.Cells[ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy == TTinChung.maCQTCapCuc)
                        {
                            string cellTinhMa = vi.Cells[ctTinhMa.CellTemplate.RowIndex - 1, ctTinhMa.CellTemplate.ColIndex - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(cellTinhMa) && !TTinChung.maCQTCapCuc.StartsWith(cellTinhMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(vi, ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1, msgCD83a);
                                flag = 2;
                            }
                        }
                    }
                    //Check_Khai thay lan dau
                    var ctKhaiThay = vi.Cells[headerNameCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerNameCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    var ctLanThu = vi.Cells[headerTaxCodeCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerTaxCodeCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    var Ct4 = vi.Cells[headerAddressCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerAddressCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    // The three header cells are all-or-nothing: once any of them holds text, each
                    // empty one is marked.
                    if (!string.IsNullOrEmpty(ctKhaiThay) || !string.IsNullOrEmpty(ctLanThu) || !string.IsNullOrEmpty(Ct4))
                    {
                        if (string.IsNullOrEmpty(ctKhaiThay))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, headerNameCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerNameCell[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                            flag = 2;
                        }
                        if (string.IsNullOrEmpty(ctLanThu))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, headerTaxCodeCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerTaxCodeCell[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                            flag = 2;
                        }
                        if (string.IsNullOrEmpty(Ct4))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, headerAddressCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerAddressCell[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                            flag = 2;
                        }
                    }
                    //Check_ma so thue
                    string ctMST = vi.Cells[headerTaxCodeCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerTaxCodeCell[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    // A tax code is validated only when present; an empty cell is not an error at
                    // this step.
                    if (!string.IsNullOrEmpty(ctMST) && !ValidateBase.CheckMaSoThue(ctMST))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, headerTaxCodeCell[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, headerTaxCodeCell[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD21);
                        flag = 2;
                    }
                }

                //--------------Check NP
                var tableInfos = ToKhaiInfo.SheetInfos[0].Tables;
                // Indexing Tables[1] requires sheet 0 to have at least two tables, or this throws
                // into the catch.
                var tableNP = tableInfos[1];

                // Clears the C and Q marks for every table from index 1 onward before the
                // duplicate checks run.
                for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    int iTableRowStart = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
                    for (int iRow = 0; iRow < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count; iRow++)
                    {
                        HTKKFile.RemoveValidate(vi, iTableRowStart + iRow - 1, colTT2_E - 1);
                        HTKKFile.RemoveValidate(vi, iTableRowStart + iRow - 1, colTTDB - 1);

                    }
                }

                // firstRow is one-based, so each sheet row below is firstRow + iRow − 1.
                var firstRow = tableNP.Location.DataLocationTemplateRowStart;
                // The loop starts at 1, so the first data row of the table is not tested itself.
                for (int iRow = 1; iRow < tableNP.RowsValues.Count; iRow++)
                {
                    string valNN = vi.Cells[firstRow + iRow - 1, colTT2_E - 1].Text.Trim();
                    // Returns the rows in this table whose C text equals valNN. More than one
                    // means the code is repeated, and the current row is marked.
                    List<int> listRows = GeneralFunctions.GetRowIndexInSViewByCompare(vi, tableNP, colTT2_E, valNN);
                    if (listRows.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, firstRow + iRow - 1, colTT2_E - 1, msgCD78);
                        flag = 2;
                    }
                }

                // From table 2 onward, a duplicate means the same pair of C code and Q price, not
                // just the same code.
                for (int i = 2; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    int iTableRowStart = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
                    for (int iRow = 1; iRow < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count; iRow++)
                    {
                        string valNN = vi.Cells[iTableRowStart + iRow - 1, colTT2_E - 1].Text.Trim();
                        // An empty Q cell becomes 0; below, the value is compared through its
                        // double string form, for example 0 becomes "0".
                        double valTTDB = Convert.ToDouble(vi.Cells[iTableRowStart + iRow - 1, colTTDB - 1].Value);
                        List<int> listCols = new List<int>();
                        listCols.Add(colTT2_E);
                        listCols.Add(colTTDB);
                        List<string> listVals = new List<string>();
                        listVals.Add(valNN);
                        listVals.Add(valTTDB.ToString());
                        // Returns the rows matching both column values. Each row with a match
                        // elsewhere gets both of its cells marked.
                        List<int> listRows = GeneralFunctions.GetRowIndexInSViewByCompares(vi, ToKhaiInfo.SheetInfos[0].Tables[i], listCols, listVals);
                        if (listRows.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart + iRow - 1, colTT2_E - 1, msgCD94a);
                            HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart + iRow - 1, colTTDB - 1, msgCD94a);
                            flag = 2;
                        }
                    }
                }
                //Check
                if(!CheckChonPhuLucVaHinhThucKhongThoaMan(vi, PeriodInfo, ToKhaiInfo))
                {
                    // This check marks the tab itself rather than a cell, since the failure
                    // concerns the appendix and filing choices on the sheet as a whole.
                    vi.FpSpread.TabStrip[0].BackColor = Color.Pink;
                    flag = 2;
                }
                // Check muc thue
                var tableInfo2 = ToKhaiInfo.SheetInfos[0].Tables[2];
                // Table 2 is checked against the catalog. ConvertToInt falls back to 0 when the
                // start row cannot be read as an integer.
                var currentDataRow = ConvertHelpers.ConvertToInt(tableInfo2.Location.DataLocationTemplateRowStart, 0);
                for (int i = 0; i < tableInfo2.RowsValues.Count; i++)
                {
                    // GetValueCustom takes the one-based row directly, while the pink marks below
                    // subtract one for the zero-based sheet.
                    var valColMa = GeneralFunctions.GetValueCustom(vi, currentDataRow + i, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    var ctType = GeneralFunctions.GetValueCustom(vi, currentDataRow + i, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    // Catalog checks run only for rows with a code in AB and only when the catalog
                    // list is loaded and not empty.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
                    {
                        // Picks the first catalog item whose id contains the row's code as a
                        // substring; when none matches, itemKS is null and the row is skipped.
                        HTKKDanhmuc.CatalogItem itemKS = _dmKSData.Find(x => x.id.Contains(valColMa));
                        // A matching item with a missing or zero rate marks column C with the
                        // message read from cell E36.
                        if (itemKS != null && (HTKKFormater.isNullString(itemKS.thuesuat) || ConvertHelpers.ConvertToInt(itemKS.thuesuat, 0) == 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_36")));
                            flag = 2;
                        }
                    }
                    //kiem tra CQT
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 &&
                            ConvertHelpers.ToNumber(ctType, ".") != 0
                    )
                    {
                        bool passed = true;
                        HTKKDanhmuc.CatalogItem itemKS = _dmKSData.Find(x => x.id.Contains(valColMa));
                        if (itemKS != null)
                        {
                            // A positive cqtgia takes priority: the Q price is compared with it,
                            // and giatoithieu is not consulted. Example: cqtgia 50,000 and Q
                            // 40,000 mark Q with the E35 message.
                            if (ConvertHelpers.ToNumber(itemKS.cqtgia, ".") > 0)
                            {
                                passed = false;
                                if (ConvertHelpers.ToNumber(ctType, ".") < ConvertHelpers.ToNumber(itemKS.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_35")));
                                    flag = 2;
                                }
                            }
                            // When cqtgia is zero or missing, the minimum price applies instead.
                            // Example: giatoithieu 30,000 and Q 20,000 mark Q with the E34
                            // message.
                            if (passed)
                            {
                                if (ConvertHelpers.ToNumber(ctType, ".") < ConvertHelpers.ToNumber(itemKS.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_34")));
                                    flag = 2;
                                }
                            }
                        }

                    }
                }
                //Check ngành nghề
                foreach (var table in ToKhaiInfo.SheetInfos[0].Tables)
                {
                    // Scans every table on sheet 0, including table 0, for item codes in column C.
                    int iTableRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                    {
                        string _val = vi.Cells[iTableRowStart + iRow - 1, colTT2_E - 1].Text.Trim();
                        // Any code starting with three dashes is marked with the E78 note; the
                        // longer dash prefix is already covered by the three-dash test.
                        if (_val.StartsWith("-----") || _val.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart + iRow - 1, colTT2_E - 1, msgCD78Note);
                            flag = 2;
                        }
                    }
                }
                // Maps the final level to a tab colour: 2 gives pink, 1 yellow, and anything else
                // white. Because the tab is set on every successful run, a corrected sheet turns
                // white again.
                if (flag == 2)
                    vi.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (flag == 1)
                    vi.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    vi.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
