/*
 * Fills and checks cells of a FarPoint spreadsheet that holds a declaration on sheet 0 and its
 * appendix sheets. SetAllPhuLuc writes 0/1 presence flags into row 16 of sheet 0, one flag per
 * appendix slot in _ToKhaiInfo.SheetInfos. SetTieuMucChoBang copies a name, looked up from a code
 * and the period start date, into one column of a table. The four Tinh methods compute a payable
 * cell per table from an incentive code and two total cells, and CheckE2_TK checks O_91 against
 * O_88 less those 3a results and an ND92 value. Each method catches its own exceptions and logs
 * them with the method name instead of throwing.
 */
using FarPoint.Win.Spread;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using System.Runtime.CompilerServices;
using System.Reflection;
using TAX.HTKK.Business;
namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// The flag for each appendix depends only on whether its slot in SheetInfos is null, not
        /// on what the sheet contains.
        /// </summary>
        public void SetAllPhuLuc(FpSpread winFpSpread)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                // Each id names a cell in row 16. The returned array is read with element 1 as the
                // row and element 0 as the column, matching the Cells[row, column] indexer used
                // below.
                int[] arr_R_16 = GeneralFunctions.ArrayCellId("R_16");
                int[] arr_S_16 = GeneralFunctions.ArrayCellId("S_16");
                int[] arr_T_16 = GeneralFunctions.ArrayCellId("T_16");
                int[] arr_U_16 = GeneralFunctions.ArrayCellId("U_16");
                int[] arr_V_16 = GeneralFunctions.ArrayCellId("V_16");
                int[] arr_W_16 = GeneralFunctions.ArrayCellId("W_16");
                int[] arr_X_16 = GeneralFunctions.ArrayCellId("X_16");
                int[] arr_Y_16 = GeneralFunctions.ArrayCellId("Y_16");
                int[] arr_Z_16 = GeneralFunctions.ArrayCellId("Z_16");
                int[] arr_AA_16 = GeneralFunctions.ArrayCellId("AA_16");
                int[] arr_AB_16 = GeneralFunctions.ArrayCellId("AB_16");
                int[] arr_AC_16 = GeneralFunctions.ArrayCellId("AC_16");
                int[] arr_AD_16 = GeneralFunctions.ArrayCellId("AD_16");
                int[] arr_AE_16 = GeneralFunctions.ArrayCellId("AE_16");
                int[] arr_AF_16 = GeneralFunctions.ArrayCellId("AF_16");
                int[] arr_AG_16 = GeneralFunctions.ArrayCellId("AG_16");
                int[] arr_AH_16 = GeneralFunctions.ArrayCellId("AH_16");

                // Example: if the 1a slot holds a sheet info, R16 becomes 1, otherwise 0. The
                // column-to-index pairing is fixed here: AD is idxPL03_9, then AE, AF, AG and AH
                // are 8a, 8, 8b and 8c in that order.
                sheetView.Cells[arr_R_16[1], arr_R_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_1a] == null ? 0 : 1;
                sheetView.Cells[arr_S_16[1], arr_S_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_1b] == null ? 0 : 1;
                sheetView.Cells[arr_T_16[1], arr_T_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_1c] == null ? 0 : 1;
                sheetView.Cells[arr_U_16[1], arr_U_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_2] == null ? 0 : 1;
                sheetView.Cells[arr_V_16[1], arr_V_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3a] == null ? 0 : 1;
                sheetView.Cells[arr_W_16[1], arr_W_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3b] == null ? 0 : 1;
                sheetView.Cells[arr_X_16[1], arr_X_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3c] == null ? 0 : 1;
                sheetView.Cells[arr_Y_16[1], arr_Y_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3d] == null ? 0 : 1;
                sheetView.Cells[arr_Z_16[1], arr_Z_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_4] == null ? 0 : 1;
                sheetView.Cells[arr_AA_16[1], arr_AA_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_5] == null ? 0 : 1;
                sheetView.Cells[arr_AB_16[1], arr_AB_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_6] == null ? 0 : 1;
                sheetView.Cells[arr_AC_16[1], arr_AC_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_ND92] == null ? 0 : 1;
                sheetView.Cells[arr_AD_16[1], arr_AD_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_9] == null ? 0 : 1;
                sheetView.Cells[arr_AE_16[1], arr_AE_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8a] == null ? 0 : 1;
                sheetView.Cells[arr_AF_16[1], arr_AF_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8] == null ? 0 : 1;
                sheetView.Cells[arr_AG_16[1], arr_AG_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8b] == null ? 0 : 1;
                sheetView.Cells[arr_AH_16[1], arr_AH_16[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8c] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining writes but leaves the flags already set. An
                // example is an index past the end of SheetInfos.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// row and colMaTieuMuc are 1-based and are shifted down by one before reading.
        /// colTenTieuMuc is passed through unchanged to SetAllRowSame.
        /// </summary>
        public void SetTieuMucChoBang(SheetView sView, int row, int colMaTieuMuc, HTKKCMCTableInfo table, int colTenTieuMuc)
        {
            try
            {
                // Lấy mã tiểu mục
                string strMaTieuMuc = sView.Cells[row - 1, colMaTieuMuc - 1].Text.Trim();

                // Lấy tên tiểu mục
                DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(_TTinChung, _PeriodInfo);
                // The lookup takes the period start date as well as the code, so the same code can
                // give a different name in a different period.
                string strTenTieuMuc = GeneralFunctions.GetTenTmByMaTm(strMaTieuMuc, ngayDauKyKeKhai);
                // Set tên tiểu mục cho tất cả các dòng cùng cột
                GeneralFunctions.SetAllRowSame(sView, table, colTenTieuMuc, strTenTieuMuc);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Per table, ct16 in the footer is 0 when the header incentive code is "01". Otherwise it
        /// is tong11 minus tong15, floored at 0. Example: tong11 = 500 and tong15 = 200 give 300,
        /// while tong11 = 100 and tong15 = 250 give 0.
        /// </summary>
        public void TinhCt16PL03_3a(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                List<HTKKCMCTableInfo> tables = sInfo.Tables;

                foreach (HTKKCMCTableInfo table in tables)
                {
                    // FirstOrDefault yields null when a path is absent. The later dereference then
                    // throws, and the catch logs it. Tables after that one are skipped, but
                    // earlier ones keep their results.
                    HTKKCMCCellInfo cell_maUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");

                    HTKKCMCCellInfo ttnDn2BPhaiNopCt16 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                    HTKKCMCCellInfo ttnDn2BUuDaiTong11 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong11");
                    HTKKCMCCellInfo ttnDn2BUuDaiTong15 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong15");

                    // The code match is an exact string compare after trimming, so a cell showing
                    // "1" does not count as "01".
                    string strMa = sView.Cells[cell_maUuDai.CellTemplate.RowIndex - 1, cell_maUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double D15 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiTong11.CellTemplate.RowIndex - 1, ttnDn2BUuDaiTong11.CellTemplate.ColIndex - 1].Value);
                    double D16 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiTong15.CellTemplate.RowIndex - 1, ttnDn2BUuDaiTong15.CellTemplate.ColIndex - 1].Value);

                    if (strMa == "01")
                    {
                        sView.Cells[ttnDn2BPhaiNopCt16.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt16.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        // Đối với các trường hợp còn lại, nếu D15-D16 < 0 thì bằng 0 còn lại bằng D15-D16
                        if (D15 - D16 < 0)
                            sView.Cells[ttnDn2BPhaiNopCt16.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt16.CellTemplate.ColIndex - 1].Value = 0;
                        else
                            sView.Cells[ttnDn2BPhaiNopCt16.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt16.CellTemplate.ColIndex - 1].Value = D15 - D16;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies the same rule and the same header and footer paths as TinhCt16PL03_3a to
        /// whichever sheet info the caller passes.
        /// </summary>
        public void TinhCt16PL03_3b(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                List<HTKKCMCTableInfo> tables = sInfo.Tables;

                foreach (HTKKCMCTableInfo table in tables)
                {
                    HTKKCMCCellInfo cell_maUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");

                    HTKKCMCCellInfo ttnDn2BPhaiNopCt16 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                    HTKKCMCCellInfo ttnDn2BUuDaiTong11 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong11");
                    HTKKCMCCellInfo ttnDn2BUuDaiTong15 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong15");

                    string strMa = sView.Cells[cell_maUuDai.CellTemplate.RowIndex - 1, cell_maUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double D15 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiTong11.CellTemplate.RowIndex - 1, ttnDn2BUuDaiTong11.CellTemplate.ColIndex - 1].Value);
                    double D16 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiTong15.CellTemplate.RowIndex - 1, ttnDn2BUuDaiTong15.CellTemplate.ColIndex - 1].Value);

                    if (strMa == "01")
                    {
                        sView.Cells[ttnDn2BPhaiNopCt16.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt16.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        // Đối với các trường hợp còn lại, nếu D15-D16 < 0 thì bằng 0 còn lại bằng D15-D16
                        if (D15 - D16 < 0)
                            sView.Cells[ttnDn2BPhaiNopCt16.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt16.CellTemplate.ColIndex - 1].Value = 0;
                        else
                            sView.Cells[ttnDn2BPhaiNopCt16.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt16.CellTemplate.ColIndex - 1].Value = D15 - D16;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlike the 3a and 3b versions, all four cells are looked up among the header's static
        /// cells, not the footer's. ct21 becomes 0 for code "01", otherwise ct15 minus ct16 floored
        /// at 0. Example: ct15 = 80 and ct16 = 30 give 50.
        /// </summary>
        public void TinhCt21PL03_3c(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                List<HTKKCMCTableInfo> tables = sInfo.Tables;

                foreach (HTKKCMCTableInfo table in tables)
                {
                    HTKKCMCCellInfo cell_maUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");

                    // If any of these paths is only defined in the footer, the lookup returns null
                    // and the table's update ends in the catch.
                    HTKKCMCCellInfo ttnDn2BPhaiNopCt21 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");
                    HTKKCMCCellInfo ttnDn2BUuDaiCt46 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct15");
                    HTKKCMCCellInfo ttnDn2BUuDaiCt48 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct16");

                    string strMa = sView.Cells[cell_maUuDai.CellTemplate.RowIndex - 1, cell_maUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double D38 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiCt46.CellTemplate.RowIndex - 1, ttnDn2BUuDaiCt46.CellTemplate.ColIndex - 1].Value);
                    double D39 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiCt48.CellTemplate.RowIndex - 1, ttnDn2BUuDaiCt48.CellTemplate.ColIndex - 1].Value);

                    if (strMa == "01")
                    {
                        sView.Cells[ttnDn2BPhaiNopCt21.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt21.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        // Đối với các trường hợp còn lại, nếu D38-D39 < 0 thì bằng 0 còn lại bằng D38-D39
                        if (D38 - D39 < 0)
                            sView.Cells[ttnDn2BPhaiNopCt21.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt21.CellTemplate.ColIndex - 1].Value = 0;
                        else
                            sView.Cells[ttnDn2BPhaiNopCt21.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt21.CellTemplate.ColIndex - 1].Value = D38 - D39;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ct23 is 0 for code "01". Otherwise it is tong19 minus tong22 with no floor, so it can be
        /// negative. Example: tong19 = 100 and tong22 = 250 give -150.
        /// </summary>
        public void TinhCt16PL03_3d(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                List<HTKKCMCTableInfo> tables = sInfo.Tables;

                foreach (HTKKCMCTableInfo table in tables)
                {
                    HTKKCMCCellInfo cell_maUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");

                    // The footer paths used here are tong19 and tong22, not the tong11/tong15 pair
                    // of the 3a and 3b methods. The local names D15 and D16 just hold those two
                    // totals.
                    HTKKCMCCellInfo ttnDn2BPhaiNopCt23 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                    HTKKCMCCellInfo ttnDn2BUuDaiCt45 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong19");
                    HTKKCMCCellInfo ttnDn2BUuDaiCt49 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong22");

                    string strMa = sView.Cells[cell_maUuDai.CellTemplate.RowIndex - 1, cell_maUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double D15 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiCt45.CellTemplate.RowIndex - 1, ttnDn2BUuDaiCt45.CellTemplate.ColIndex - 1].Value);
                    double D16 = Convert.ToDouble(sView.Cells[ttnDn2BUuDaiCt49.CellTemplate.RowIndex - 1, ttnDn2BUuDaiCt49.CellTemplate.ColIndex - 1].Value);

                    if (strMa == "01")
                    {
                        sView.Cells[ttnDn2BPhaiNopCt23.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt23.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        // Đối với các trường hợp còn lại, D15-D16
                        sView.Cells[ttnDn2BPhaiNopCt23.CellTemplate.RowIndex - 1, ttnDn2BPhaiNopCt23.CellTemplate.ColIndex - 1].Value = D15 - D16;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true only when O_91 equals O_88 minus e1 minus the sum of ct16 over 3a tables
        /// whose duAn header cell is ticked. Example: O_88 = 1000, ticked tables with 300 and 200,
        /// and E_29 = 100 give 400, so O_91 must be exactly 400.
        /// </summary>
        public bool CheckE2_TK(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                double sum = 0;
                double e1 = 0;
                // The local names do not follow the cell ids: arr_E2 is O_88, arr_E3 is O_91, and
                // arr_E1 is E_29 on the ND92 sheet.
                int[] arr_E2 = GeneralFunctions.ArrayCellId("O_88");
                int[] arr_E3 = GeneralFunctions.ArrayCellId("O_91");
                int[] arr_E1 = GeneralFunctions.ArrayCellId("E_29");
                double E3 = Convert.ToDouble(sView.Cells[arr_E3[1], arr_E3[0]].Value);
                double E2 = Convert.ToDouble(sView.Cells[arr_E2[1], arr_E2[0]].Value);
                // This reads the spread sheet at idxPL03_ND92. That relies on the spread's sheet
                // order matching the SheetInfos indices. The read happens even when the ND92 slot
                // in SheetInfos is null, unlike the 3a read below.
                e1 = Convert.ToDouble(winFpSpread.Sheets[idxPL03_ND92].Cells[arr_E1[1], arr_E1[0]].Value);

                // Tính tổng thành tiền của phụ lục 03-3a
                if (_ToKhaiInfo.SheetInfos[idxPL03_3a] != null)
                {
                    // When the 3a slot is null, sum stays 0 and the check reduces to O_91 == O_88
                    // - e1.
                    foreach (HTKKCMCTableInfo table in _ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCCellInfo maDuAnCell = table.Header.StaticCells.FirstOrDefault(x => x.Path == "duAn");
                        HTKKCMCCellInfo thanhTienCell = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");

                        // Convert.ToBoolean gives false for a null value, so an untouched tick box
                        // leaves its amount out of the sum.
                        bool isChecked = Convert.ToBoolean(winFpSpread.Sheets[idxPL03_3a].Cells[maDuAnCell.CellTemplate.RowIndex - 1, maDuAnCell.CellTemplate.ColIndex - 1].Value);
                        // ct16 here is the value written by TinhCt16PL03_3a. Running that first
                        // makes the sum reflect the current 3a inputs.
                        double thanhTien = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3a].Cells[thanhTienCell.CellTemplate.RowIndex - 1, thanhTienCell.CellTemplate.ColIndex - 1].Value);

                        if (isChecked)
                            sum += thanhTien;
                    }
                }

                double checkE4_ND218 = E2 - sum - e1;
                // This is an exact double comparison. Any fractional difference between the stored
                // values makes the check fail.
                if (E3 == checkE4_ND218)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Returning false on an exception makes a failed read look the same to callers as
                // a real mismatch.
                return false;
            }
        }
    }
}
