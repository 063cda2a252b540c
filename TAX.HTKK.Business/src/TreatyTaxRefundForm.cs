/*
 * Runs a two-sheet treaty tax refund declaration in FarPoint Spread, with a main sheet at index 0
 * and an annex at index 1, and reacts to the host's bind, cell-change, button-click, Excel-import,
 * validation and refresh calls. Cell addresses are built once as [column, row] arrays with
 * zero-based parts, while column letters become one-based numbers, so most cell accesses add or
 * subtract one. Checkbox states on the main sheet decide which address blocks are filled from
 * TTinChung and which ranges are locked; load4_1TheoUyQuyen, load_II_TheoToChucCaNhan and
 * resetOtherCheckboxTK are shared by binding and click handling. Period rows are typed by their
 * period code and expanded into from/to dates and months. The only state kept between calls is
 * _ToKhaiInfo.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using FarPoint.Excel;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from _ToKhaiInfo, the fields only hold cell and column positions computed at
    /// construction, so each handler works on the spreadsheet and declaration objects its caller
    /// passes in.
    /// </summary>
    public class TreatyTaxRefundForm
    {
        /// <summary>
        /// Index 0 is the column and index 1 the row, both zero-based, which is why comparisons
        /// with the one-based iRow and iCol add one. ClearData_1 and Refresh_1 write 1 here when an
        /// annex sheet info exists and 0 when it is null.
        /// </summary>
        private int[] cellPhuLuc = GeneralFunctions.ArrayCellId("BJ_15");

        //tên và mã của trường hợp hoàn thuế----------------------------------------------------
        private int[] cellTenTruongHopHoanThue = GeneralFunctions.ArrayCellId("H_15");
        /// <summary>
        /// AutoBindData_0 writes the fixed case name into the H cell and the code "01" into this BC
        /// cell on every bind.
        /// </summary>
        private int[] cellMaTruongHopHoanThue = GeneralFunctions.ArrayCellId("BC_15");
        //---------------------------------------------------------------
        private int[] cellLoaiKy = GeneralFunctions.ArrayCellId("BB_19");
        /// <summary>
        /// For period type Y these get the from and to months. For D_D they get the from and to
        /// dates. Any other type leaves them untouched.
        /// </summary>
        private int[] cellTuKy_tk = GeneralFunctions.ArrayCellId("BC_19");
        private int[] cellDenKy_tk = GeneralFunctions.ArrayCellId("BD_19");

        /// <summary>
        /// Editable for period type Y; for D_D both are emptied and locked. Other period types
        /// leave the lock state as it was.
        /// </summary>
        private int[] cellNgayPSNV = GeneralFunctions.ArrayCellId("H_21");
        private int[] cellNgayKTNV = GeneralFunctions.ArrayCellId("S_21");

        /// <summary>
        /// ButtonClick_0 empties this code when cellQuocTichKhac is not ticked or when the
        /// organisation box is ticked.
        /// </summary>
        private int[] cellMaNuocKhac = GeneralFunctions.ArrayCellId("BC_197");
        private int[] cellQuocTichKhac = GeneralFunctions.ArrayCellId("S_197");

        /// <summary>
        /// A single-row checkbox group. A change on its row triggers the lock refresh in
        /// CellChange_0 and ButtonClick_0.
        /// </summary>
        private int[] cellVietNam = GeneralFunctions.ArrayCellId("L_27");

        /// <summary>
        /// Central switch of the form. When unticked, section I.4.1 is filled from TTinChung and
        /// the section II range is locked. When ticked, the section II range is unlocked and
        /// filled, and the II.4.1 lock pattern depends on the organisation box.
        /// </summary>
        private int[] cellUyQuyen = GeneralFunctions.ArrayCellId("H_11");
        /// <summary>
        /// cellToChuc and cellCaNhan lie on the same row and act as a pair. Ticking one in
        /// ButtonClick_0 clears the other, and AutoBindData_0 sets the tax-agent box only when
        /// neither is ticked.
        /// </summary>
        private int[] cellToChuc = GeneralFunctions.ArrayCellId("J_135");
        private int[] cellCaNhan = GeneralFunctions.ArrayCellId("Y_135");

        /// <summary>
        /// Row 144 holds the I.1 identity checkboxes. ButtonClick_0 ticks the DangKyKinhDoanh box
        /// for the organisation case and the CCCD box for the other case.
        /// </summary>
        private int[] cell_I_1_DangKyKinhDoanh = GeneralFunctions.ArrayCellId("N_144");
        private int[] cell_I_1_CCCD = GeneralFunctions.ArrayCellId("Z_144");
        /// <summary>
        /// Checked by GeneralFunctions.checkCCCD_CMND only while cell_I_1_CCCD is ticked and the
        /// number is not empty.
        /// </summary>
        private int[] cell_I_1_So = GeneralFunctions.ArrayCellId("F_147");

        /// <summary>
        /// Rows 160 to 164 form one checkbox group. A change anywhere in this row range triggers
        /// the lock refresh.
        /// </summary>
        private int[] cell_I_3_start_cb = GeneralFunctions.ArrayCellId("M_160");
        private int[] cell_I_3_end_cb = GeneralFunctions.ArrayCellId("M_164");

        /// <summary>
        /// Has the same address as cell_I_4_1_TruSoChinh. That row is therefore both a checkbox
        /// group in resetOtherCheckboxTK and a lock-refresh trigger.
        /// </summary>
        private int[] cell_I_4_cb = GeneralFunctions.ArrayCellId("H_181");

        private int[] cell_I_5_cb = GeneralFunctions.ArrayCellId("H_197");

        /// <summary>
        /// Rows 229 to 231 form one checkbox group, passed to resetOtherCheckboxTK as a range.
        /// </summary>
        private int[] cell_I_7_start_cb = GeneralFunctions.ArrayCellId("H_229");
        private int[] cell_I_7_end_cb = GeneralFunctions.ArrayCellId("L_231");

        /// <summary>
        /// Has the same address as cell_II_DangKyKD. Its group is passed to resetOtherCheckboxTK
        /// only while cellUyQuyen is ticked.
        /// </summary>
        private int[] cell_II_1_cb = GeneralFunctions.ArrayCellId("N_266");
        /// <summary>
        /// With cellUyQuyen ticked, the organisation case unlocks the two M-column boxes and locks
        /// ca_nhan_phu_thuoc, and the other case does the reverse. resetOtherCheckboxTK gets the
        /// rows from phap_nhan through khac as one range.
        /// </summary>
        private int[] cell_II_4_1_phap_nhan = GeneralFunctions.ArrayCellId("M_294");
        private int[] cell_II_4_1_phong_phap_nhan = GeneralFunctions.ArrayCellId("M_296");
        private int[] cell_II_4_1_ca_nhan_phu_thuoc = GeneralFunctions.ArrayCellId("Y_294");
        private int[] cell_II_4_1_khac = GeneralFunctions.ArrayCellId("Y_296");
        /// <summary>
        /// Only AutoBindData_0 writes it. When neither identity box is ticked, it becomes true if
        /// TTinChung.mstDLyThue is not empty and false otherwise.
        /// </summary>
        private int[] cell_II_4_1_dai_ly_thue = GeneralFunctions.ArrayCellId("M_298");

        /// <summary>
        /// Flagged pink by checkTKChinh when the 10-character dd/MM/yyyy date is later than the
        /// current time.
        /// </summary>
        private int[] cell_I_NgayCap = GeneralFunctions.ArrayCellId("S_147");
        /// <summary>
        /// The I.4.1 address block, from province to email. load4_1TheoUyQuyen copies it from
        /// TTinChung only while cellUyQuyen is unticked.
        /// </summary>
        private int[] cell_I_4_1_TenTinh = GeneralFunctions.ArrayCellId("H_171");
        private int[] cell_I_4_1_MaTinh = GeneralFunctions.ArrayCellId("BC_171");
        private int[] cell_I_4_1_TenXa = GeneralFunctions.ArrayCellId("H_173");
        private int[] cell_I_4_1_MaXa = GeneralFunctions.ArrayCellId("BC_173");
        private int[] cell_I_4_1_SoNha = GeneralFunctions.ArrayCellId("K_175");
        private int[] cell_I_4_1_SoDT = GeneralFunctions.ArrayCellId("H_177");
        private int[] cell_I_4_1_Fax = GeneralFunctions.ArrayCellId("O_177");
        private int[] cell_I_4_1_Email = GeneralFunctions.ArrayCellId("U_177");
        /// <summary>
        /// ButtonClick_0 ticks TruSoChinh when the organisation box is ticked and NhaOThuongTru
        /// when the individual box is ticked, each after a click on the cellToChuc row.
        /// </summary>
        private int[] cell_I_4_1_TruSoChinh = GeneralFunctions.ArrayCellId("H_181");
        private int[] cell_I_4_1_NhaOThuongTru = GeneralFunctions.ArrayCellId("O_181");
        private int[] cell_I_4_1_Khac = GeneralFunctions.ArrayCellId("R_181");

        /// <summary>
        /// Gets TTinChung.mst on every ButtonClick_0 while cellUyQuyen is unticked. It is emptied
        /// when the cellUyQuyen row is clicked with the box ticked.
        /// </summary>
        private int[] cell_I_6_Khac = GeneralFunctions.ArrayCellId("K_210");

        /// <summary>
        /// Both must be exactly 10 characters before they are parsed. A from date later than the to
        /// date turns both cells pink.
        /// </summary>
        private int[] cell_I_9_TuNgay = GeneralFunctions.ArrayCellId("G_244");
        private int[] cell_I_9_DenNgay = GeneralFunctions.ArrayCellId("L_244");




        /// <summary>
        /// Rows O_261 to O_298 are locked or unlocked as one block by load_II_TheoToChucCaNhan. The
        /// start cell itself is set true when cellUyQuyen is ticked.
        /// </summary>
        private int[] cell_II_Start = GeneralFunctions.ArrayCellId("O_261");
        private int[] cell_II_End = GeneralFunctions.ArrayCellId("O_298");
        /// <summary>
        /// Identity checkboxes of section II. The organisation case forces DangKyKD. The individual
        /// case forces CCCD only when neither HoChieu nor CCCD is already ticked.
        /// </summary>
        private int[] cell_II_DangKyKD = GeneralFunctions.ArrayCellId("N_266");
        private int[] cell_II_HoChieu = GeneralFunctions.ArrayCellId("S_266");
        private int[] cell_II_CCCD = GeneralFunctions.ArrayCellId("Z_266");

        /// <summary>
        /// Checked with checkCCCD_CMND only while cell_II_CCCD is ticked.
        /// </summary>
        private int[] cell_II_1_So = GeneralFunctions.ArrayCellId("F_268");

        private int[] cell_II_NgayCap = GeneralFunctions.ArrayCellId("S_268");
        /// <summary>
        /// The section II address block, the tax code included. It is filled from TTinChung only
        /// while cellUyQuyen is ticked.
        /// </summary>
        private int[] cell_II_TenTinh = GeneralFunctions.ArrayCellId("H_275");
        private int[] cell_II_MaTinh = GeneralFunctions.ArrayCellId("BC_275");
        private int[] cell_II_TenXa = GeneralFunctions.ArrayCellId("H_277");
        private int[] cell_II_MaXa = GeneralFunctions.ArrayCellId("BC_277");
        private int[] cell_II_SoNha = GeneralFunctions.ArrayCellId("K_279");
        private int[] cell_II_SoDT = GeneralFunctions.ArrayCellId("H_281");
        private int[] cell_II_Fax = GeneralFunctions.ArrayCellId("O_281");
        private int[] cell_II_Email = GeneralFunctions.ArrayCellId("U_281");
        private int[] cell_II_Mst = GeneralFunctions.ArrayCellId("H_284");
        /// <summary>
        /// Year range of section III.1. It is compared with itself and with the declaration period
        /// years in checkTKChinh.
        /// </summary>
        private int[] cell_III_1_TuNam = GeneralFunctions.ArrayCellId("Q_316");
        private int[] cell_III_1_DenNam = GeneralFunctions.ArrayCellId("X_316");



        /// <summary>
        /// One-based columns of Tables[1] on the main sheet. Each access subtracts one to get the
        /// zero-based index FarPoint expects.
        /// </summary>
        private int columnMaKieuKy_III_3_1 = HTKKFile.ColumnLettersToIndex("BI");
        private int columnTenKieuKy_III_3_1 = HTKKFile.ColumnLettersToIndex("AS");
        private int columnKyThue_III_3_1 = HTKKFile.ColumnLettersToIndex("AT");
        /// <summary>
        /// When column D of a row has text, the row must fill exactly one of the 4a code, 4b code
        /// or 4c other columns.
        /// </summary>
        private int column2_III_3_1 = HTKKFile.ColumnLettersToIndex("D");
        private int columnMa4a_III_3_1 = HTKKFile.ColumnLettersToIndex("BD");
        private int columnMa4b_III_3_1 = HTKKFile.ColumnLettersToIndex("BE");
        private int columnKhac4c_III_3_1 = HTKKFile.ColumnLettersToIndex("AC");
        /// <summary>
        /// The 4a and 4b name columns receive the pink marks, while the checks read the BD and BE
        /// code columns.
        /// </summary>
        private int columnTen4a_III_3_1 = HTKKFile.ColumnLettersToIndex("Q");

        private int columnTen4b_III_3_1 = HTKKFile.ColumnLettersToIndex("W");

        /// <summary>
        /// Targets for the from/to dates and from/to months that CellChange_0 derives from the
        /// period text of a main-sheet row.
        /// </summary>
        private int colCt7_kyKKhaiTuNgay = HTKKFile.ColumnLettersToIndex("BL");
        private int colCt7_kyKKhaiDenNgay = HTKKFile.ColumnLettersToIndex("BM");
        private int colCt7_kyKKhaiTuThang = HTKKFile.ColumnLettersToIndex("BN");
        private int colCt7_kyKKhaiDenThang = HTKKFile.ColumnLettersToIndex("BO");

        #region PL_285
        /// <summary>
        /// Fills sheet one from period and taxpayer data. It also stores ToKhaiInfo for
        /// Refresh_1, so this must run before that method. Any exception is logged and
        /// the rest of the binding is skipped.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                HTKKCMCSheetInfo sheet_1 = ToKhaiInfo.SheetInfos[0];
                SheetView sViewTKC = winFpSpread.Sheets[0];
                // Any period type other than "Y", D_D included, is stored as "D".
                sViewTKC.Cells[cellLoaiKy[1], cellLoaiKy[0]].Value = (PeriodInfo.KieuKy == "Y") ? "Y" : "D";
                sViewTKC.Cells[cellTenTruongHopHoanThue[1], cellTenTruongHopHoanThue[0]].Value = "Hoàn thuế theo Hiệp định tránh đánh thuế hai lần";
                sViewTKC.Cells[cellMaTruongHopHoanThue[1], cellMaTruongHopHoanThue[0]].Value = "01";
                // Only "Y" and "D_D" are handled. Other period types leave the period cells and
                // both date fields as they were.
                if (PeriodInfo.KieuKy == "Y")
                {
                    sViewTKC.Cells[cellTuKy_tk[1], cellTuKy_tk[0]].Value = PeriodInfo.TuThang;
                    sViewTKC.Cells[cellDenKy_tk[1], cellDenKy_tk[0]].Value = PeriodInfo.DenThang;

                    sViewTKC.Cells[cellNgayPSNV[1], cellNgayPSNV[0]].Locked = false;
                    sViewTKC.Cells[cellNgayKTNV[1], cellNgayKTNV[0]].Locked = false;

                }
                if (PeriodInfo.KieuKy == "D_D")
                {
                    sViewTKC.Cells[cellTuKy_tk[1], cellTuKy_tk[0]].Value = PeriodInfo.TuNgay;
                    sViewTKC.Cells[cellDenKy_tk[1], cellDenKy_tk[0]].Value = PeriodInfo.DenNgay;
                    sViewTKC.Cells[cellNgayPSNV[1], cellNgayPSNV[0]].Value = "";
                    sViewTKC.Cells[cellNgayPSNV[1], cellNgayPSNV[0]].Locked = true;
                    sViewTKC.Cells[cellNgayKTNV[1], cellNgayKTNV[0]].Value = "";
                    sViewTKC.Cells[cellNgayKTNV[1], cellNgayKTNV[0]].Locked = true;
                }

                // The address block is filled before section II, so load_II_TheoToChucCaNhan later
                // sees the final checkbox values.
                load4_1TheoUyQuyen(sViewTKC, TTinChung, sheet_1);

                // DataLocationTemplateRowStart is one-based, so data row i sits at zero-based row
                // start + i - 1. SetCellTypeTheoKieuKy receives the one-based row and column
                // instead.
                int locationRow_3_1 = sheet_1.Tables[1].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < sheet_1.Tables[1].RowsValues.Count; i++)
                {
                    // Each stored row gets the cell type that matches its period code, so loaded
                    // period texts appear in the right editor format.
                    var ten4_3_1= sViewTKC.Cells[locationRow_3_1 + i - 1, columnKyThue_III_3_1 - 1].Text.Trim();

                    var maKieuKy4_3_1 = sViewTKC.Cells[locationRow_3_1 + i -1, columnMaKieuKy_III_3_1 - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewTKC, maKieuKy4_3_1,  locationRow_3_1 + i, columnKyThue_III_3_1);
                }

                // The tax-agent box is derived only when neither identity box is ticked. A
                // non-empty agent tax code, for example, ticks it.
                bool bDangKyKD = Convert.ToBoolean(sViewTKC.Cells[cellToChuc[1], cellToChuc[0]].Value);
                bool bCCCD = Convert.ToBoolean(sViewTKC.Cells[cellCaNhan[1], cellCaNhan[0]].Value);

                if (!(bDangKyKD || bCCCD))
                {
                    sViewTKC.Cells[cell_II_4_1_dai_ly_thue[1], cell_II_4_1_dai_ly_thue[0]].Value = string.IsNullOrEmpty(TTinChung.mstDLyThue) ? false : true;
                }

                // Runs after the tax-agent box is set and before the lock refresh, so the lock
                // pass sees the section II values.
                load_II_TheoToChucCaNhan(sViewTKC, sheet_1, TTinChung);

                // Passing -1 and -1 appears to cover the whole form rather than one cell. It runs
                // last so it reads all checkbox values written above.
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1); //Khóa/ mở các cell theo TH

            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works on the annex sheet. The numeric flags and the period cell types are recomputed on
        /// each bind, and values already in the cells are kept.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet_PL = ToKhaiInfo.SheetInfos[1];
                //khi vào mỗi phụ lục thì kiểm tra dữ liệu kiểu number
                var tuky = sViewPL.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                sViewPL.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(tuky) ? 1 : 0;

                var denKy = sViewPL.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                sViewPL.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(denKy) ? 1 : 0;


                int locationRowPL = sheet_PL.Tables[0].Location.DataLocationTemplateRowStart;
                // The period text is read before SetCellTypeTheoKieuKy and written back after it,
                // so the row keeps its text across the cell type change.
                for (int i = 0; i < sheet_PL.Tables[0].RowsValues.Count; i++)
                {
                    var kyKK = sViewPL.Cells[locationRowPL + i - 1, colKyKK - 1].Text.Trim();

                    var maKieuKy = sViewPL.Cells[locationRowPL + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKy, locationRowPL + i, colKyKK);
                    sViewPL.Cells[locationRowPL + i - 1, colKyKK - 1].Text = kyKK;
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
        /// iRow and iCol are one-based, as the comparisons with field index + 1 show. All work is
        /// on sheet 0, whatever the local names say.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                HTKKCMCSheetInfo sheet_1 = ToKhaiInfo.SheetInfos[0];
                SheetView sViewPL = winFpSpread.Sheets[0];
                // A change of the period type name re-types the period cell of that row, so the
                // editor matches the new code.
                if (iCol == columnTenKieuKy_III_3_1)
                {
                    var kyKK = sViewPL.Cells[(int)iRow - 1, columnKyThue_III_3_1 - 1].Text.Trim();

                    var maKieuKy = sViewPL.Cells[(int)iRow - 1, columnMaKieuKy_III_3_1 - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKy, (int)iRow, columnKyThue_III_3_1);
                }

                // For a change of the period type or the period text, the row's from/to dates and
                // months are derived from the period code in BI.
                if (iCol == columnTenKieuKy_III_3_1 || iCol == columnKyThue_III_3_1)
                {
                    var kieuKy = sViewPL.Cells[(int)iRow - 1, columnMaKieuKy_III_3_1 - 1].Text;
                    var kyKhai = sViewPL.Cells[(int)iRow - 1, columnKyThue_III_3_1 - 1].Text;
                    // Created for every change in these two columns, but shown only when the
                    // period code is none of M, D, Y or Q.
                    frmMessage frmMessage = new frmMessage("0456", "3",
                        "", "Thông báo");

                    // An empty period returns at once and leaves any earlier derived dates in
                    // place.
                    if (string.IsNullOrEmpty(kyKhai))
                        return;

                    switch (kieuKy)
                    {
                        // Monthly text is MM/yyyy. For example "02/2024" gives 01/02/2024 to
                        // 29/02/2024, found by adding a month and subtracting a day, and 02/2024
                        // as both months.
                        case "M":
                            // ConvertHelpers.ConvertToDateTime returning DateTime.MinValue is
                            // treated as a parse failure, and the row is then left unchanged.
                            if (ConvertHelpers.ConvertToDateTime("01/" + kyKhai, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            else
                            {
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuNgay - 1].Text = DateTime.ParseExact("01/" + kyKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture).ToString("dd/MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenNgay - 1].Text = DateTime.ParseExact("01/" + kyKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuThang - 1].Text = kyKhai;
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenThang - 1].Text = kyKhai;
                            }
                            break;
                        // Daily text is dd/MM/yyyy. It serves as both dates, and its month forms
                        // both months, so "15/06/2024" gives 06/2024 twice.
                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(kyKhai, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;

                            }
                            else
                            {
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuNgay - 1].Text = kyKhai;
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenNgay - 1].Text = kyKhai;
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuThang - 1].Text = ConvertHelpers.ConvertToDateTime(kyKhai, "dd/MM/yyyy").ToString("MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenThang - 1].Text = ConvertHelpers.ConvertToDateTime(kyKhai, "dd/MM/yyyy").ToString("MM/yyyy");
                            }
                            break;
                        // A four-digit year such as 2023 gives 01/01/2023 to 31/12/2023, and
                        // 01/2023 and 12/2023 as the months.
                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + kyKhai, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            else
                            {
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuNgay - 1].Text = DateTime.ParseExact("01/01/" + kyKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture).ToString("dd/MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenNgay - 1].Text = DateTime.ParseExact("01/12/" + kyKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuThang - 1].Text = "01/" + kyKhai;
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenThang - 1].Text = "12/" + kyKhai;
                            }
                            break;
                        case "Q":

                            // The check turns "Qn/yyyy" into the first day of month n*3-2. For
                            // example, Q4/2023 becomes 01/10/2023. Text without a "/" throws at
                            // the split index, which the catch below logs.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(kyKhai.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + kyKhai.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;

                            }
                            else
                            {
                                int quy = int.Parse(kyKhai.Split('/')[0].Replace("Q", ""));
                                // The end date is the quarter start from GetNgayDauQuy plus three
                                // months minus one day. Both month cells keep the quarter text as
                                // written.
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuNgay - 1].Text = GeneralFunctions.GetNgayDauQuy(quy, int.Parse(kyKhai.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenNgay - 1].Text = GeneralFunctions.GetNgayDauQuy(quy, int.Parse(kyKhai.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiTuThang - 1].Text = kyKhai;
                                sViewPL.Cells[(int)iRow - 1, colCt7_kyKKhaiDenThang - 1].Text = kyKhai;
                            }
                            break;
                        // An unknown or empty period code empties the period text before the
                        // message is shown, so no stale period stays in the row.
                        default:
                            sViewPL.Cells[(int)iRow - 1, columnKyThue_III_3_1 - 1].Text = "";
                            frmMessage.ShowDialog();
                            break;

                    }
                }


                // Only the row is compared, so a change in any column of these checkbox rows makes
                // checkLockUnLockCells recompute the locks.
                if (cellUyQuyen[1] + 1 == iRow || cellVietNam[1] + 1 == iRow || cellToChuc[1] + 1 == iRow || (cell_I_3_start_cb[1] + 1 <= iRow && iRow <= cell_I_3_end_cb[1] + 1) || cell_I_5_cb[1] + 1 == iRow || iRow == cell_I_4_cb[1] + 1)//"H_11", "J_135","L_27",,"M_164","M_160","H_197","H_181"
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works on the annex sheet (index 1) for edits, and on the main sheet for the copy below.
        /// sheet_PL is SheetInfos[0] and sheet_PL_285 is SheetInfos[1].
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet_PL = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sheet_PL_285 = ToKhaiInfo.SheetInfos[1];
                //khi vào mỗi phụ lục thì kiểm tra dữ liệu kiểu number
                if (iCol == cellTuKy[0] + 1 && iRow == cellTuKy[1] + 1)
                {
                    var tuky = sViewPL.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                    sViewPL.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(tuky) ? 1 : 0;
                }
                if (iCol == cellDenKy[0] + 1 && iRow == cellDenKy[1] + 1)
                {
                    var denKy = sViewPL.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                    sViewPL.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = GeneralFunctions.IsNumeric(denKy) ? 1 : 0;
                }
                // A new period type clears the period text first, so a value in the old format
                // cannot stay under the new cell type.
                if (iCol == colKieuKy)
                {
                    sViewPL.Cells[(int)iRow - 1, colKyKK - 1].Text = "";
                    var maKieuKy = sViewPL.Cells[(int)iRow - 1, colMaKieuKy - 1].Text;
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKy, (int)iRow, colKyKK);
                }
                // Re-derives columns P to S of the changed row, using the same rules as in
                // CellChange_0.
                if (iCol == colKieuKy || iCol == colKyKK)
                {
                    TaoKyThueNgayThang(sViewPL, (int)iRow);
                }

                // Keys and values are one-based column numbers: H maps to D, N to BC and L to O.
                // The three letters differ, so Dictionary.Add cannot meet a duplicate key.
                int kLKhoan249 = HTKKFile.ColumnLettersToIndex("O");
                int tuNgay = HTKKFile.ColumnLettersToIndex("L");
                int denNgay = HTKKFile.ColumnLettersToIndex("N");
                int ngayPhieuXuatNhapKhau = HTKKFile.ColumnLettersToIndex("H");
                int ngayTaoPhieuXuatNhapKhau = HTKKFile.ColumnLettersToIndex("D");
                int tinhTrangBQ = HTKKFile.ColumnLettersToIndex("BC");
                Dictionary<int, int> dicConnect = new Dictionary<int, int>();
                dicConnect.Add(ngayPhieuXuatNhapKhau, ngayTaoPhieuXuatNhapKhau);
                dicConnect.Add(denNgay, tinhTrangBQ);
                dicConnect.Add(tuNgay, kLKhoan249);
                // Starts empty on every call and is passed by reference to CopyTableToTable4.
                Dictionary<string, int> CheckExistTableInden = new Dictionary<string, int>();

                // The copy between the annex table and main-sheet Tables[0] runs only after an
                // edit in column L or H of the annex.
                if (iCol == tuNgay || iCol == ngayPhieuXuatNhapKhau)
                    GeneralFunctions.CopyTableToTable4(sViewPL, sView, sheet_PL, sheet_PL_285.Tables[0], 0, dicConnect, true, ref CheckExistTableInden, false);


            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validity is read from the colour that checkTKChinh gives tab 0. Only pink, meaning at
        /// least one level-2 finding, returns false; a yellow tab still passes.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {

            SheetView sView = winFpSpread.Sheets[0];
            // If checkTKChinh fails before its last step, the tab keeps its previous colour, and
            // that colour then decides the result.
            checkTKChinh(sView, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every failed check marks its cell pink with a message read from column E of the sheet
        /// and raises the level to 2. Level 1 comes only from the value passed in levelWarning.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var maxLevelForTable = 0;
                // TryGetValue leaves 0 when key 0 is missing, so the tab then starts from white.
                levelWarning.TryGetValue(0, out maxLevelForTable);

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                var textNgayKy = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                var textNgayKhaiThayThe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56"));
                var textNgayCapCMND = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_58"));
                var textNuocNgoai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_61"));
                var textQuocTich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_67"));
                var textDinhDangCCCD = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                var textDinhDang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55"));
                var textXuatNhapKhau= HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82"));
                var textXuatNhapKhau2= HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_84"));
                var textXuatNhapKhau3= HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_85"));
                // This is local now, compared with dates parsed without a time. A date equal to
                // today's date is therefore not flagged, and only later dates are.
                var cDate = DateTime.Now;
                var NgayCap = sView.Cells[cell_I_NgayCap[1], cell_I_NgayCap[0]].Text;
                DateTime date;
                // Only 10-character text is parsed. ParseExact throws on a wrong pattern, and the
                // catch then logs it and skips the rest of the checks and the tab colouring.
                if (!string.IsNullOrEmpty(NgayCap) && NgayCap.Length == 10)
                {
                    date = DateTime.ParseExact(NgayCap, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    if (DateTime.Compare(date, cDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell_I_NgayCap[1], cell_I_NgayCap[0], textNgayKy, 0);
                        maxLevelForTable = 2;
                    }
                }
                var TuNgay = sView.Cells[cell_I_9_TuNgay[1], cell_I_9_TuNgay[0]].Text;
                var DenNgay = sView.Cells[cell_I_9_DenNgay[1], cell_I_9_DenNgay[0]].Text;
                if (!string.IsNullOrEmpty(TuNgay) && TuNgay.Length == 10 && !string.IsNullOrEmpty(DenNgay) && DenNgay.Length == 10)
                {
                    DateTime TuNgayTemp = DateTime.ParseExact(TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime DenNgayTemp = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    if (DateTime.Compare(TuNgayTemp, DenNgayTemp) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell_I_9_TuNgay[1], cell_I_9_TuNgay[0], textQuocTich, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, cell_I_9_DenNgay[1], cell_I_9_DenNgay[0], textQuocTich, 0);
                        maxLevelForTable = 2;
                    }
                }
                // The CCCD format check runs only while the CCCD box is ticked and a number is
                // present. An empty number is never flagged here.
                var So1 = sView.Cells[cell_I_1_So[1], cell_I_1_So[0]].Text;
                bool CCCD1 = Convert.ToBoolean(sView.Cells[cell_I_1_CCCD[1], cell_I_1_CCCD[0]].Value);
                if (CCCD1 && !string.IsNullOrEmpty(So1) && !GeneralFunctions.checkCCCD_CMND(So1))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_I_1_So[1], cell_I_1_So[0], textDinhDangCCCD, 0);
                    maxLevelForTable = 2;
                }
                var NgayCap1 = sView.Cells[cell_II_NgayCap[1], cell_II_NgayCap[0]].Text;
                if (!string.IsNullOrEmpty(NgayCap1) && NgayCap1.Length == 10)
                {
                    date = DateTime.ParseExact(NgayCap1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    if (DateTime.Compare(date, cDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell_II_NgayCap[1], cell_II_NgayCap[0], textNgayKy, 0);
                        maxLevelForTable = 2;
                    }
                }
                var So2 = sView.Cells[cell_II_1_So[1], cell_II_1_So[0]].Text;
                bool CCCD2 = Convert.ToBoolean(sView.Cells[cell_II_CCCD[1], cell_II_CCCD[0]].Value);
                if (CCCD2 && !string.IsNullOrEmpty(So2) && !GeneralFunctions.checkCCCD_CMND(So2))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_II_1_So[1], cell_II_1_So[0], textDinhDangCCCD, 0);
                    maxLevelForTable = 2;
                }

                // For period type Y, the declaration's from and to months are used as they are.
                // For other types, the last four characters of the dd/MM/yyyy dates, the year, are
                // used.
                string kyKKhaiTuThang = PeriodInfo.KieuKy == "Y" ? PeriodInfo.TuThang : PeriodInfo.TuNgay.Substring(PeriodInfo.TuNgay.Length - 4, 4);
                string kyKKhaiDenThang = PeriodInfo.KieuKy == "Y" ? PeriodInfo.DenThang : PeriodInfo.DenNgay.Substring(PeriodInfo.DenNgay.Length - 4, 4);

                var TuNam = sView.Cells[cell_III_1_TuNam[1], cell_III_1_TuNam[0]].Text;
                var DenNam = sView.Cells[cell_III_1_DenNam[1], cell_III_1_DenNam[0]].Text;
                if (!string.IsNullOrEmpty(TuNam) && !string.IsNullOrEmpty(DenNam))
                {
                    // The year comparison runs only when the declaration from value and both years
                    // have four characters.
                    if (kyKKhaiTuThang.Length == 4 && TuNam.Length == 4 && DenNam.Length == 4)
                    {
                        // For example, TuNam 2024 with DenNam 2023 marks both year cells with the
                        // E_55 message. With a valid order, a period of 2023 and TuNam 2024
                        // trigger the E_56 message instead.
                        if (Convert.ToInt32(TuNam) > Convert.ToInt32(DenNam))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell_III_1_TuNam[1], cell_III_1_TuNam[0], textDinhDang, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, cell_III_1_DenNam[1], cell_III_1_DenNam[0], textDinhDang, 0);
                            //Đến năm không được bé hơn từ năm
                            maxLevelForTable = 2;
                        }
                        else if (Convert.ToInt32(TuNam) > Convert.ToInt32(kyKKhaiTuThang) || Convert.ToInt32(kyKKhaiDenThang) > Convert.ToInt32(DenNam))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell_III_1_TuNam[1], cell_III_1_TuNam[0], textNgayKhaiThayThe, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, cell_III_1_DenNam[1], cell_III_1_DenNam[0], textNgayKhaiThayThe, 0);
                            //Từ năm không được lớn hơn kỳ tính thuế
                            //Đến năm không được bé hơn kỳ tính thuế
                            maxLevelForTable = 2;
                        }
                    }
                }

                HTKKCMCTableInfo table4_3_1 = sInfo.Tables[1];
                var startDataRow4_3_1 = table4_3_1.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table4_3_1.RowsValues.Count; i++)
                {
                    var maKieuKy = sView.Cells[startDataRow4_3_1 + i - 1, columnMaKieuKy_III_3_1 - 1].Text;
                    var kyKhai = sView.Cells[startDataRow4_3_1 + i - 1, columnKyThue_III_3_1 - 1].Text;
                    // A row with an empty or malformed period is not flagged here. Only period
                    // types D, M and Q are compared with today's date. A quarter is compared by
                    // its first day.
                    if (maKieuKy== "D")
                    {
                        var date1 = ConvertHelpers.ConvertToDateTime(kyKhai, "dd/MM/yyyy");
                        if (DateTime.Compare(date1, cDate) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_3_1 + i - 1, columnKyThue_III_3_1 - 1, textNgayKy, 0);
                            maxLevelForTable = 2;
                        }
                    }
                    if (maKieuKy == "M")
                    {
                        var date1 = ConvertHelpers.ConvertToDateTime("01/" + kyKhai, "dd/MM/yyyy");
                        if (DateTime.Compare(date1, cDate) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_3_1 + i - 1, columnKyThue_III_3_1 - 1, textNgayKy, 0);
                            maxLevelForTable = 2;
                        }
                    }
                    if (maKieuKy == "Q" && kyKhai.Contains("/"))
                    {
                        var date1 = ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(kyKhai.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + kyKhai.Split('/')[1], "dd/MM/yyyy");
                        if (DateTime.Compare(date1, cDate) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_3_1 + i - 1, columnKyThue_III_3_1 - 1, textNgayKy, 0);
                            maxLevelForTable = 2;
                        }
                    }

                }
                // Passing rows have earlier marks removed, so a row that is corrected loses its
                // pink on the next run.
                for (int i = 0; i < table4_3_1.RowsValues.Count; i++)
                {
                    var t2 = sView.Cells[startDataRow4_3_1 + i - 1, column2_III_3_1 - 1].Text;
                    var m4a = sView.Cells[startDataRow4_3_1 + i - 1, columnMa4a_III_3_1 - 1].Text;
                    var m4b = sView.Cells[startDataRow4_3_1 + i - 1, columnMa4b_III_3_1 - 1].Text;
                    var k4c = sView.Cells[startDataRow4_3_1 + i - 1, columnKhac4c_III_3_1 - 1].Text;
                    // - - - - - Nếu tờ khai 2 không để trống dòng nào thì bắt buộc nhập đúng một trong các giá trị 4a,4b,4c.
                    // - - - - - Nếu tờ khai 2 để trống thì bỏ qua không check.
                    bool checkdinh = string.IsNullOrEmpty(t2)
                    || (!string.IsNullOrEmpty(m4a) && string.IsNullOrEmpty(m4b) && string.IsNullOrEmpty(k4c))
                    || (string.IsNullOrEmpty(m4a) && !string.IsNullOrEmpty(m4b) && string.IsNullOrEmpty(k4c))
                    || (string.IsNullOrEmpty(m4a) && string.IsNullOrEmpty(m4b) && !string.IsNullOrEmpty(k4c));

                    if (!checkdinh)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_3_1 + i - 1, columnTen4a_III_3_1 - 1, textNuocNgoai, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_3_1 + i - 1, columnTen4b_III_3_1 - 1, textNuocNgoai, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_3_1 + i - 1, columnKhac4c_III_3_1 - 1, textNuocNgoai, 0);

                        maxLevelForTable = 2;
                    } else
                    {
                        HTKKFile.RemoveValidate(sView, startDataRow4_3_1 + i - 1, columnTen4a_III_3_1 - 1);
                        HTKKFile.RemoveValidate(sView, startDataRow4_3_1 + i - 1, columnTen4b_III_3_1 - 1);
                        HTKKFile.RemoveValidate(sView, startDataRow4_3_1 + i - 1, columnKhac4c_III_3_1 - 1);
                    }
                }


                // Tables[0] holds amounts. Each row's marks are removed before the new checks, so
                // only current findings remain.
                HTKKCMCTableInfo table4_1_1 = sInfo.Tables[0];
                var startDataRow4_1_1 = table4_1_1.Location.DataLocationTemplateRowStart;
                var hienThi = HTKKFile.ColumnLettersToIndex("O");
                var soTien1 = HTKKFile.ColumnLettersToIndex("U");
                var soTien2 = HTKKFile.ColumnLettersToIndex("AB");
                for (int i = 0; i < table4_1_1.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, startDataRow4_1_1 + i - 1, hienThi - 1);
                    HTKKFile.RemoveValidate(sView, startDataRow4_1_1 + i - 1, soTien1 - 1);
                    HTKKFile.RemoveValidate(sView, startDataRow4_1_1 + i - 1, soTien2 - 1);
                    var tongTienXuatNhapKhau = Convert.ToDouble(sView.Cells[startDataRow4_1_1 + i - 1, hienThi - 1].Value);
                    var soTienNhap = Convert.ToDouble(sView.Cells[startDataRow4_1_1 + i - 1, soTien1 - 1].Value);
                    var soTienTra = Convert.ToDouble(sView.Cells[startDataRow4_1_1 + i - 1, soTien2 - 1].Value);
                    if (soTienNhap <= 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_1_1 + i - 1, soTien1 - 1, textXuatNhapKhau, 0);
                        maxLevelForTable = 2;
                    }
                    if (soTienTra <= 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_1_1 + i - 1, soTien2 - 1, textXuatNhapKhau, 0);
                        maxLevelForTable = 2;
                    }
                    // For example, O = 100, U = 120 and AB = 50 flag U with the E_84 message,
                    // because 120 > 100. AB passes, because 50 is not above 120.
                    if (soTienNhap > tongTienXuatNhapKhau)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_1_1 + i - 1, soTien1 - 1, textXuatNhapKhau2, 0);
                        maxLevelForTable = 2;
                    }
                    if (soTienTra > soTienNhap)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startDataRow4_1_1 + i - 1, soTien2 - 1, textXuatNhapKhau3, 0);
                        maxLevelForTable = 2;
                    }
                }


                // A level of 2 colours the tab pink, 1 colours it yellow, and any other value, 0
                // included, colours it white.
                if (maxLevelForTable == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (maxLevelForTable == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the active sheet, whatever its index. It copies each imported period from column T
        /// into column J after re-typing J, then derives columns P to S.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int iSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[iSheet]; // Sheet tờ khai đang xem
                HTKKCMCTableInfo tbInfo = sInfo.Tables[0];
                int locationRow = tbInfo.Location.DataLocationTemplateRowStart;
                var sView = winFpSpread.ActiveSheet;

                #region Xử lý set kiểu dữ liệu và hiển thị đến ngày đến tháng nếu có dữ liệu kỳ trên FpSpread

                // Re-typing comes before the copy, so the text from column T lands in a cell whose
                // type already matches the period code.
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    var kyKKTamThoi = sView.Cells[locationRow + i - 1, colKyKKTemp - 1].Text.Trim();

                    var maKieuKy = sView.Cells[locationRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, locationRow + i, colKyKK);
                    sView.Cells[locationRow + i - 1, colKyKK - 1].Text = kyKKTamThoi;
                }

                // Runs after every row has its period text, since TaoKyThueNgayThang reads columns
                // O and J of the row.
                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    TaoKyThueNgayThang(sView, locationRow + i);
                }

                #endregion
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reacts to a click on the main sheet. The active cell is turned into one-based row and
        /// column so it can be compared with field index + 1.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<string, int> DicSheet)
        {
            try
            {
                HTKKCMCSheetInfo sheet_1 = ToKhaiInfo.SheetInfos[0];
                SheetView sViewTKC = winFpSpread.Sheets[0];
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                // Read before anything else is written, so later steps use the cellUyQuyen value
                // as it was at the click.
                bool bUyQuyen = Convert.ToBoolean(sViewTKC.Cells[cellUyQuyen[1], cellUyQuyen[0]].Value);

                // The I.4.1 block is reloaded only on a click of the cellUyQuyen cell itself, not
                // of other cells on its row.
                if (cellUyQuyen[1] + 1 == iRow && cellUyQuyen[0] + 1 == iCol)
                    load4_1TheoUyQuyen(sViewTKC, TTinChung, sheet_1);

                bool bDangKyKD = Convert.ToBoolean(sViewTKC.Cells[cellToChuc[1], cellToChuc[0]].Value);
                bool bCCCD = Convert.ToBoolean(sViewTKC.Cells[cellCaNhan[1], cellCaNhan[0]].Value);

                // Keeps the two identity boxes mutually exclusive. The box in the clicked column
                // wins, and the local flags are updated to match.
                if (bDangKyKD && iCol == cellToChuc[0] + 1)
                {
                    sViewTKC.Cells[cellCaNhan[1], cellCaNhan[0]].Value = false;
                    bCCCD = false;
                }
                if (bCCCD && iCol == cellCaNhan[0] + 1)
                {
                    sViewTKC.Cells[cellToChuc[1], cellToChuc[0]].Value = false;
                    bDangKyKD = false;
                }
                // A click on the identity row ticks the matching I.4.1 box and passes its position
                // to resetOtherCheckboxTK. Unticking the organisation box clears TruSoChinh.
                if (iRow == cellToChuc[1] + 1)
                {

                    if (bDangKyKD)
                    {
                        sViewTKC.Cells[cell_I_4_1_TruSoChinh[1], cell_I_4_1_TruSoChinh[0]].Value = true;
                        resetOtherCheckboxTK(sViewTKC, sheet_1, cell_I_4_1_TruSoChinh[1] + 1, cell_I_4_1_TruSoChinh[0] + 1);
                    }
                    else sViewTKC.Cells[cell_I_4_1_TruSoChinh[1], cell_I_4_1_TruSoChinh[0]].Value = false;
                    if (bCCCD)
                    {
                        sViewTKC.Cells[cell_I_4_1_NhaOThuongTru[1], cell_I_4_1_NhaOThuongTru[0]].Value = true;
                        resetOtherCheckboxTK(sViewTKC, sheet_1, cell_I_4_1_NhaOThuongTru[1] + 1, cell_I_4_1_NhaOThuongTru[0] + 1);
                    }
                }
                if (bDangKyKD && iCol == cellToChuc[0] + 1)
                {
                    sViewTKC.Cells[cell_I_1_DangKyKinhDoanh[1], cell_I_1_DangKyKinhDoanh[0]].Value = true;
                    resetOtherCheckboxTK(sViewTKC, sheet_1, cell_I_1_DangKyKinhDoanh[1] + 1, cell_I_1_DangKyKinhDoanh[0] + 1);
                }
                // Only the column is checked here, so a click in the cellCaNhan column while the
                // organisation box is unticked ticks the I.1 CCCD box.
                if (!bDangKyKD && iCol == cellCaNhan[0] + 1)
                {
                    sViewTKC.Cells[cell_I_1_CCCD[1], cell_I_1_CCCD[0]].Value = true;
                    resetOtherCheckboxTK(sViewTKC, sheet_1, cell_I_1_CCCD[1] + 1, cell_I_1_CCCD[0] + 1);
                }
                // Runs on every click while cellUyQuyen is unticked, so the taxpayer's tax code is
                // written back even if it was edited.
                if (!bUyQuyen)
                {
                    sViewTKC.Cells[cell_I_6_Khac[1], cell_I_6_Khac[0]].Value = TTinChung.mst;
                }

                if (bUyQuyen && iRow == cellUyQuyen[1] + 1) //Xóa mã số thuế, khi tick ủy quyền
                {
                    sViewTKC.Cells[cell_I_6_Khac[1], cell_I_6_Khac[0]].Value = "";
                }
                // Section II is refreshed on every click, so its lock state and TTinChung data
                // follow the checkbox values set above.
                load_II_TheoToChucCaNhan(sViewTKC, sheet_1, TTinChung);

                // With cellUyQuyen unticked, the three II.4.1 boxes keep their lock state, because
                // the whole section II range is already locked by load_II_TheoToChucCaNhan.
                if (bUyQuyen)
                {
                    if (bDangKyKD)
                    {
                        GeneralFunctions.LockUnLockCol(sViewTKC, (cell_II_4_1_phap_nhan[1] + 1), (cell_II_4_1_phap_nhan[0] + 1), false, false);
                        GeneralFunctions.LockUnLockCol(sViewTKC, (cell_II_4_1_phong_phap_nhan[1] + 1), (cell_II_4_1_phong_phap_nhan[0] + 1), false, false);
                        GeneralFunctions.LockUnLockCol(sViewTKC, (cell_II_4_1_ca_nhan_phu_thuoc[1] + 1), (cell_II_4_1_ca_nhan_phu_thuoc[0] + 1), true, true);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sViewTKC, (cell_II_4_1_phap_nhan[1] + 1), (cell_II_4_1_phap_nhan[0] + 1), true, true);
                        GeneralFunctions.LockUnLockCol(sViewTKC, (cell_II_4_1_phong_phap_nhan[1] + 1), (cell_II_4_1_phong_phap_nhan[0] + 1), true, true);
                        GeneralFunctions.LockUnLockCol(sViewTKC, (cell_II_4_1_ca_nhan_phu_thuoc[1] + 1), (cell_II_4_1_ca_nhan_phu_thuoc[0] + 1), false, false);
                    }
                }

                // The clicked cell's group is passed last, after the groups set by the code above.
                resetOtherCheckboxTK(sViewTKC, sheet_1, iRow, iCol);

                if (cellUyQuyen[1] + 1 == iRow || cellVietNam[1] + 1 == iRow || cellToChuc[1] + 1 == iRow || (cell_I_3_start_cb[1] + 1 <= iRow && iRow <= cell_I_3_end_cb[1] + 1) || cell_I_5_cb[1] + 1 == iRow || iRow == cell_I_4_cb[1] + 1)//"H_11", "J_135","L_27",,"M_164","M_160","H_197","H_181"
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);

                    // The other country code is emptied when its box is unticked or when the
                    // organisation box is ticked.
                    if (!Convert.ToBoolean(sViewTKC.Cells[cellQuocTichKhac[1], cellQuocTichKhac[0]].Value) || bDangKyKD)
                        sViewTKC.Cells[cellMaNuocKhac[1], cellMaNuocKhac[0]].Value = "";
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Repeats the import-time period re-typing and date derivation on the active sheet, then
        /// may open a list file.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int iSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[iSheet]; // Sheet tờ khai đang xem
                HTKKCMCTableInfo tbInfo = sInfo.Tables[0];
                int locationRow = tbInfo.Location.DataLocationTemplateRowStart;
                var sView = winFpSpread.ActiveSheet;

                #region Xử lý set kiểu dữ liệu và hiển thị đến ngày đến tháng nếu có dữ liệu kỳ trên FpSpread

                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    var kyKKTamThoi = sView.Cells[locationRow + i - 1, colKyKKTemp - 1].Text.Trim();

                    var maKieuKy = sView.Cells[locationRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKy, locationRow + i, colKyKK);
                    sView.Cells[locationRow + i - 1, colKyKK - 1].Text = kyKKTamThoi;
                }

                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    TaoKyThueNgayThang(sView, locationRow + i);
                }

                #endregion

                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;

                // ActiveRowIndex is zero-based, so this is a click on the fifth row of the active
                // sheet, in any column.
                if (row == 4)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_02_1_HT_TT80.xls");
                }


            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Sets the annex marker on the main sheet from the ToKhaiInfo passed in, instead of the
        /// stored copy that Refresh_1 uses.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This uses the ToKhaiInfo stored by AutoBindData_0. Before that call the field is null,
        /// and the exception is only logged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = (_ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Acts only while cellUyQuyen is unticked. When it is ticked, the I.4.1 cells keep
        /// whatever they already hold. The sInfo parameter is not read.
        /// </summary>
        public void load4_1TheoUyQuyen(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCSheetInfo sInfo)
        {
            bool bUyQuyen = Convert.ToBoolean(sView.Cells[cellUyQuyen[1], cellUyQuyen[0]].Value);
            if (!bUyQuyen)
            {
                //Load thông tin đại lý thuế = Load thông tin công ty
                sView.Cells[cell_I_4_1_TenTinh[1], cell_I_4_1_TenTinh[0]].Value = TTinChung.tenTinhNNT;
                sView.Cells[cell_I_4_1_MaTinh[1], cell_I_4_1_MaTinh[0]].Value = TTinChung.maTinhNNT;
                sView.Cells[cell_I_4_1_TenXa[1], cell_I_4_1_TenXa[0]].Value = TTinChung.tenXaPhuongNNT;
                sView.Cells[cell_I_4_1_MaXa[1], cell_I_4_1_MaXa[0]].Value = TTinChung.maXaPhuongNNT;
                sView.Cells[cell_I_4_1_SoNha[1], cell_I_4_1_SoNha[0]].Value = TTinChung.dchiNNT;
                sView.Cells[cell_I_4_1_SoDT[1], cell_I_4_1_SoDT[0]].Value = TTinChung.dthoaiNNT;
                sView.Cells[cell_I_4_1_Fax[1], cell_I_4_1_Fax[0]].Value = TTinChung.faxNNT;
                sView.Cells[cell_I_4_1_Email[1], cell_I_4_1_Email[0]].Value = TTinChung.emailNNT;
            }
        }

        /// <summary>
        /// Unticked cellUyQuyen locks the whole section II row range. Ticked, it unlocks the range,
        /// sets the identity checkbox for the case and copies the TTinChung data.
        /// </summary>
        public void load_II_TheoToChucCaNhan(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            bool bUyQuyen = Convert.ToBoolean(sView.Cells[cellUyQuyen[1], cellUyQuyen[0]].Value);
            if (!bUyQuyen)
            {
                // The two trues here and the two falses below select locking and unlocking in
                // lockUnlockMultiCellsStatic, over one-based rows cell_II_Start to cell_II_End.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_II_Start[1] + 1, cell_II_End[1] + 1, true, true);
            }
            else
            {
                sView.Cells[cell_II_Start[1], cell_II_Start[0]].Value = true;
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_II_Start[1] + 1, cell_II_End[1] + 1, false, false);
                bool bDangKyKD = Convert.ToBoolean(sView.Cells[cellToChuc[1], cellToChuc[0]].Value);
                bool bCCCD = Convert.ToBoolean(sView.Cells[cellCaNhan[1], cellCaNhan[0]].Value);
                bool bHoChieu = Convert.ToBoolean(sView.Cells[cell_II_HoChieu[1], cell_II_HoChieu[0]].Value);
                bool bCCCD1 = Convert.ToBoolean(sView.Cells[cell_II_CCCD[1], cell_II_CCCD[0]].Value);
                if (bDangKyKD)
                {
                    sView.Cells[cell_II_DangKyKD[1], cell_II_DangKyKD[0]].Value = true;
                    sView.Cells[cell_II_HoChieu[1], cell_II_HoChieu[0]].Value = false;
                    sView.Cells[cell_II_CCCD[1], cell_II_CCCD[0]].Value = false;
                }
                // An individual whose passport or CCCD box is already ticked keeps that choice,
                // and only when neither is ticked is CCCD forced.
                if (bCCCD && !bHoChieu && !bCCCD1)
                {
                    sView.Cells[cell_II_DangKyKD[1], cell_II_DangKyKD[0]].Value = false;
                    sView.Cells[cell_II_HoChieu[1], cell_II_HoChieu[0]].Value = false;
                    sView.Cells[cell_II_CCCD[1], cell_II_CCCD[0]].Value = true;
                }
                sView.Cells[cell_II_TenTinh[1], cell_II_TenTinh[0]].Value = TTinChung.tenTinhNNT;
                sView.Cells[cell_II_MaTinh[1], cell_II_MaTinh[0]].Value = TTinChung.maTinhNNT;
                sView.Cells[cell_II_TenXa[1], cell_II_TenXa[0]].Value = TTinChung.tenXaPhuongNNT;
                sView.Cells[cell_II_MaXa[1], cell_II_MaXa[0]].Value = TTinChung.maXaPhuongNNT;
                sView.Cells[cell_II_SoNha[1], cell_II_SoNha[0]].Value = TTinChung.dchiNNT;
                sView.Cells[cell_II_SoDT[1], cell_II_SoDT[0]].Value = TTinChung.dthoaiNNT;
                sView.Cells[cell_II_Fax[1], cell_II_Fax[0]].Value = TTinChung.faxNNT;
                sView.Cells[cell_II_Email[1], cell_II_Email[0]].Value = TTinChung.emailNNT;

                sView.Cells[cell_II_Mst[1], cell_II_Mst[0]].Value = TTinChung.mst;
            }
        }

        /// <summary>
        /// Derives the from/to dates (columns P, Q) and the from/to months (R, S) for one annex
        /// row. iRow is one-based. An empty or unparseable period, or an unknown type, leaves the
        /// row unchanged. The rules match CellChange_0; for example, Q3/2024 gives
        /// 01/07/2024 to 30/09/2024.
        /// </summary>
        public void TaoKyThueNgayThang(SheetView sViewPL, int iRow)
        {
            // The period code comes from column O and the period text from column J, both
            // one-based and reduced by one for FarPoint.
            var maKieuKy = sViewPL.Cells[iRow - 1, colMaKieuKy - 1].Text.Trim();
            var kyKK = sViewPL.Cells[iRow - 1, colKyKK - 1].Text.Trim();

            if (string.IsNullOrEmpty(kyKK))
                return;


            switch (maKieuKy)
            {
                case "M":
                    // An empty branch means a text that does not parse leaves columns P to S as
                    // they were.
                    if (ConvertHelpers.ConvertToDateTime("01/" + kyKK, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                       
                    }
                    else
                    {
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = DateTime.ParseExact("01/" + kyKK, "dd/MM/yyyy", CultureInfo.CurrentCulture).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DateTime.ParseExact("01/" + kyKK, "dd/MM/yyyy", CultureInfo.CurrentCulture).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = kyKK;
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = kyKK;
                    }
                    break;
                case "D":
                    if (ConvertHelpers.ConvertToDateTime(kyKK, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        

                    }
                    else
                    {
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = kyKK;
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = kyKK;
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = ConvertHelpers.ConvertToDateTime(kyKK, "dd/MM/yyyy").ToString("MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = ConvertHelpers.ConvertToDateTime(kyKK, "dd/MM/yyyy").ToString("MM/yyyy");
                    }
                    break;
                case "Y":
                    if (ConvertHelpers.ConvertToDateTime("01/01/" + kyKK, "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        

                    }
                    else
                    {
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = DateTime.ParseExact("01/01/" + kyKK, "dd/MM/yyyy", CultureInfo.CurrentCulture).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DateTime.ParseExact("01/12/" + kyKK, "dd/MM/yyyy", CultureInfo.CurrentCulture).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "01/" + kyKK;
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = "12/" + kyKK;
                    }
                    break;
                case "Q":

                    // A text without "/" throws at the split index. No catch exists here, so the
                    // exception reaches the caller, whose own try logs it.
                    if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(kyKK.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + kyKK.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                    {
                        

                    }
                    else
                    {
                        int quy = int.Parse(kyKK.Split('/')[0].Replace("Q", ""));
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = GeneralFunctions.GetNgayDauQuy(quy, int.Parse(kyKK.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = GeneralFunctions.GetNgayDauQuy(quy, int.Parse(kyKK.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = kyKK;
                        sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = kyKK;
                    }
                    break;


            }
        }

        /// <summary>
        /// iRowClick and iColClick are one-based. Each call hands
        /// GeneralFunctions.resetOtherCheckboxStatic one group's first and last one-based rows
        /// together with the clicked cell.
        /// </summary>
        public void resetOtherCheckboxTK(SheetView sView, HTKKCMCSheetInfo sInfo, int iRowClick, int iColClick)
        {

            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cellVietNam[1] + 1, cellVietNam[1] + 1, iRowClick, iColClick);
            // cellToChuc and cellCaNhan share a row, so this range is a single row holding both
            // identity boxes.
            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, (cellToChuc[1] + 1), (cellCaNhan[1] + 1), iRowClick, iColClick);
            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_I_1_DangKyKinhDoanh[1] + 1, (cell_I_1_DangKyKinhDoanh[1] + 1), iRowClick, iColClick);
            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_I_3_start_cb[1] + 1, (cell_I_3_end_cb[1] + 1), iRowClick, iColClick);
            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_I_4_cb[1] + 1, (cell_I_4_cb[1] + 1), iRowClick, iColClick);
            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_I_5_cb[1] + 1, (cell_I_5_cb[1] + 1), iRowClick, iColClick);
            GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_I_7_start_cb[1] + 1, cell_I_7_end_cb[1] + 1, iRowClick, iColClick);

            // The value is read after any change made by the caller, so the section II groups join
            // only when cellUyQuyen is ticked at this point.
            bool bUyQuyen = Convert.ToBoolean(sView.Cells[cellUyQuyen[1], cellUyQuyen[0]].Value);
            if (bUyQuyen)
            {
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, (cell_II_1_cb[1] + 1), (cell_II_1_cb[1] + 1), iRowClick, iColClick);
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, (cell_II_4_1_phap_nhan[1] + 1), (cell_II_4_1_khac[1] + 1), iRowClick, iColClick);
            }
        }
        #endregion

        #region Biến toàn cục

        /// <summary>
        /// Set only by AutoBindData_0. Refresh_1 reads SheetInfos[1] from it to update the annex
        /// marker.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;


        /// <summary>
        /// Annex sheet cells on one-based row 4. The from and to period texts sit in G and I, and
        /// their numeric flags in N and O.
        /// </summary>
        private int[] cellTuKy = GeneralFunctions.ArrayCellId("G_4");
        private int[] cellTuKyIsNumber = GeneralFunctions.ArrayCellId("N_4");
        private int[] cellDenKy = GeneralFunctions.ArrayCellId("I_4");
        private int[] cellDenKyIsNumber = GeneralFunctions.ArrayCellId("O_4");

        private int colKieuKy = HTKKFile.ColumnLettersToIndex("I");
        private int colKyKK = HTKKFile.ColumnLettersToIndex("J");
        private int colKyKKTemp = HTKKFile.ColumnLettersToIndex("T");
        private int colMaKieuKy = HTKKFile.ColumnLettersToIndex("O");
        #endregion
    }
}
