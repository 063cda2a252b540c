/*
 * Handles cell-change events for two appendix sheets, idxPL03_3b and idxPL03_3c, in a partial
 * binder class. Given the 1-based row and column of the edited cell, it copies values between
 * cells, locks or unlocks related inputs, and reruns calculation helpers. For each table in the
 * sheet's info, it looks up header cells by their Path strings and reads the
 * preferential-treatment code and tax-authority cells. When one of those rows was edited, it
 * reapplies the lock and province rules. Checks on the column or row then decide which totals
 * rerun: ct16, ct21, ct14, ct15, or the spread-wide helpers whose names end in _TK. Any exception
 * is logged and swallowed, so a failure partway through leaves earlier writes in place.
 */
using FarPoint.Win.Spread;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        #region idxPL03_3b

        /// <summary>
        /// Reacts to an edit at (iRow, iCol) on sheet idxPL03_3b. Both are compared directly with
        /// CellTemplate indices and cast to int before indexing, so they are 1-based. TTinChung and
        /// PeriodInfo are used only by TinhLaiCQTTheoUuDai_PL03_3B.
        /// </summary>
        public void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The spread sheet and the sheet info are both taken at idxPL03_3b, so the code
                // relies on winFpSpread.Sheets and ToKhaiInfo.SheetInfos having the same order.
                SheetView sv = winFpSpread.Sheets[idxPL03_3b];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3b];
                #region ColIndex

                // Each letter index has 1 subtracted before it goes into sv.Cells, so
                // ColumnLettersToIndex is treated as returning a 1-based index, the same base as
                // iCol.
                int C6_ColIndex = HTKKFile.ColumnLettersToIndex("Y");
                int C7_ColIndex = HTKKFile.ColumnLettersToIndex("Z");
                int C8_ColIndex = HTKKFile.ColumnLettersToIndex("AA");
                int C9_ColIndex = HTKKFile.ColumnLettersToIndex("AB");
                int C10_ColIndex = HTKKFile.ColumnLettersToIndex("AF");
                int C10_2_ColIndex = HTKKFile.ColumnLettersToIndex("BE");

                int C11_ColIndex = HTKKFile.ColumnLettersToIndex("AG");
                int C12_ColIndex = HTKKFile.ColumnLettersToIndex("AL");

                int C11_C12_MaSoThue_ColIndex = HTKKFile.ColumnLettersToIndex("I");
                int C11_C12_LoaiTien_ColIndex = HTKKFile.ColumnLettersToIndex("AY");
                // C11_C12_Add_ColIndex and C16_C21_Add_ColIndex both resolve to column "K", so an
                // edit in K passes the check before TinhCt16PL03_3b and the check before
                // TinhCtE1_TK.
                int C11_C12_Add_ColIndex = HTKKFile.ColumnLettersToIndex("K");
                int C12_C17_TuiNgay_ColIndex = HTKKFile.ColumnLettersToIndex("AZ");
                int C12_C17_DenNgay_ColIndex = HTKKFile.ColumnLettersToIndex("AH");
                int C12_C17_ThueSuat_ColIndex = HTKKFile.ColumnLettersToIndex("AO");
                int C16_C21_Add_ColIndex = HTKKFile.ColumnLettersToIndex("K");
                int C16_C21_NamPhatSinh_ColIndex = HTKKFile.ColumnLettersToIndex("AW");
                #endregion
                #region Change


                // An edit in column Y, Z, AA or AB copies the value in column BE of the same row
                // into column AF. This runs before the table loop and the total recalculations
                // below.
                if (iCol == C6_ColIndex ||
                    iCol == C7_ColIndex ||
                    iCol == C8_ColIndex ||
                    iCol == C9_ColIndex)
                {
                    sv.Cells[(int)iRow - 1, C10_ColIndex - 1].Value = sv.Cells[(int)iRow - 1, C10_2_ColIndex - 1].Value;
                }
                // Each table is processed on its own. The cells found by path are dereferenced
                // below without null checks, so every table on this sheet needs all of these
                // header paths.
                for (int k = 0; k < SheetInfo.Tables.Count; k++)
                {
                    HTKKCMCTableInfo Table = SheetInfo.Tables[k];      //get bảng
                    int DataRowStart = Table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCCellInfo C11_C12_UuDai_CT09a_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten")); //   get cell tên ưu đãi
                    HTKKCMCCellInfo C11_C12_UuDai_CT09a_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma")); //   get cell  mã ưu đãi
                    HTKKCMCCellInfo C11_C12_TinhCQT = Table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"
                    ));// get cell tỉnh, CQT
                    HTKKCMCCellInfo C11_C12_MaCQT = Table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));// get cell mã CQT
                    HTKKCMCCellInfo C16_C21_Ct10_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));//   get cell tên ưu đãi, ct10
                    HTKKCMCCellInfo C16_C21_Ct10_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));//   get cell  mã ưu đãi, ct10
                    HTKKCMCCellInfo C16_C21_Ct09c_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));//   get cell tên ưu đãi ,ct09c
                    HTKKCMCCellInfo C16_C21_Ct09c_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));//   get cell  mã ưu đãi, ct09c
                    HTKKCMCCellInfo C16_C21_Ct09b_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));//   get cell tên ưu đãi , ct09b
                    HTKKCMCCellInfo C16_C21_Ct09b_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));//   get cell  mã ưu đãi, ct09b
                    HTKKCMCCellInfo C16_C21_Ct09a_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));//   get cell tên ưu đãi , ct09a
                    HTKKCMCCellInfo C16_C21_Ct09a_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));//   get cell  mã ưu đãi, ct09a



                    HTKKCMCCellInfo Footer_Ct16 = Table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));//   get cell ct16

                    // Reads the text of the uuDai_ma cell without Trim, unlike the other reads.
                    // Surrounding spaces would therefore make the comparison with UU_DAI_KHAC_TINH
                    // on the next call false.
                    string C11_C12_UuDai_Ten = sv.Cells[C11_C12_UuDai_CT09a_Ma.CellTemplate.RowIndex - 1, C11_C12_UuDai_CT09a_Ma.CellTemplate.ColIndex - 1].Text; // lấy giá trị mã ưu đãi
                    string C11_C12_TinhCQT_Val = sv.Cells[C11_C12_TinhCQT.CellTemplate.RowIndex - 1, C11_C12_TinhCQT.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị tỉnh, CQT
                    string C11_C12_MaCQT_Val = sv.Cells[C11_C12_MaCQT.CellTemplate.RowIndex - 1, C11_C12_MaCQT.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị Mã CQT
                    string C16_C21_Ct10_Ten_Val = sv.Cells[C16_C21_Ct10_Ten.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ten.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị tên ct10
                    string C16_C21_Ct10_Ma_Val = sv.Cells[C16_C21_Ct10_Ma.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ma.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị mã ct10

                    // Only the row is checked, so an edit in any column of the uuDai_ten row or
                    // the pathCucThue23 row triggers LockTinhCQT. Its first argument is true only
                    // when the code text equals UU_DAI_KHAC_TINH.
                    // LockUnlockMucBUuDaiCungTinh_PL03_3b then reapplies the sheet-level locking.
                    if (iRow == C11_C12_UuDai_CT09a_Ten.CellTemplate.RowIndex || iRow == C11_C12_TinhCQT.CellTemplate.RowIndex)
                    {
                        LockTinhCQT(C11_C12_UuDai_Ten == UU_DAI_KHAC_TINH, sv, C16_C21_Ct09c_Ten, C16_C21_Ct09c_Ma, C16_C21_Ct09b_Ten, C16_C21_Ct09b_Ma,
                           C16_C21_Ct09a_Ten, C16_C21_Ct09a_Ma, null, C11_C12_TinhCQT, C16_C21_Ct10_Ten);
                        LockUnlockMucBUuDaiCungTinh_PL03_3b(sv, SheetInfo);
                    }
                    // Edits on the tax-authority row rerun the province rules. If the edit is in
                    // the tax-authority column itself, the dependent ct10 choice is first reset.
                    if (iRow == C11_C12_TinhCQT.CellTemplate.RowIndex)
                    {
                        if (iCol == C11_C12_TinhCQT.CellTemplate.ColIndex)
                        {
                            // The ct10 name cell goes through LockUnLockCol with (false, true),
                            // and its code cell is cleared.
                            GeneralFunctions.LockUnLockCol(sv, C16_C21_Ct10_Ten.CellTemplate.RowIndex, C16_C21_Ct10_Ten.CellTemplate.ColIndex, false, true);
                            sv.Cells[C16_C21_Ct10_Ma.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ma.CellTemplate.ColIndex - 1].Text = "";
                            // The code is read again after clearing it, so ThayDoiTinhTheoCQT gets
                            // an empty ct10 code instead of the value read before the clear.
                            C16_C21_Ct10_Ma_Val = sv.Cells[C16_C21_Ct10_Ma.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ma.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị mã ct10

                        }

                        ThayDoiTinhTheoCQT(C11_C12_MaCQT_Val, C16_C21_Ct10_Ma_Val, sv, C16_C21_Ct09c_Ten, C16_C21_Ct09c_Ma, C16_C21_Ct09b_Ten, C16_C21_Ct09b_Ma,
                          C16_C21_Ct09a_Ten, C16_C21_Ct09a_Ma, null);

                        // For the tax-authority row, UpdateCacHangSauLuonGiongHangTruoc_PL03_3b
                        // runs here and again after TinhLaiCQTTheoUuDai_PL03_3B, because that row
                        // also meets the condition below. It therefore runs twice per table, once
                        // before and once after the recalculation.
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(winFpSpread, ToKhaiInfo);

                    }
                    // Runs for every table on every edit, whatever the row or column.
                    TinhLaiCQTTheoUuDai_PL03_3B(sv, TTinChung, PeriodInfo, Table);
                    // The uuDai_ten row reaches this update only here; the tax-authority row
                    // reaches it a second time.
                    if (iRow == C11_C12_UuDai_CT09a_Ten.CellTemplate.RowIndex || iRow == C11_C12_TinhCQT.CellTemplate.RowIndex)
                    {
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(winFpSpread, ToKhaiInfo);
                    }
                }

                // After all tables are processed, ct16 is recomputed once when the edited column
                // is K, Y to AB, AG or AL.
                if (iCol == C11_C12_Add_ColIndex ||
                    iCol == C6_ColIndex ||
                    iCol == C7_ColIndex ||
                    iCol == C8_ColIndex ||
                    iCol == C9_ColIndex ||
                    iCol == C11_ColIndex ||
                    iCol == C12_ColIndex)
                {
                    TinhCt16PL03_3b(sv, SheetInfo);
                }


                #region Tinh C11
                #region Tinh C11
                // C11 reruns for columns Y to AB and AG. C12 and C13 below also rerun for AL.
                if (iCol == C6_ColIndex ||
                    iCol == C7_ColIndex ||
                    iCol == C8_ColIndex ||
                    iCol == C9_ColIndex ||
                    iCol == C11_ColIndex)
                    TinhCtC11_TK(winFpSpread);
                #endregion
                #endregion
                #region Tinh C12
                if (iCol == C6_ColIndex ||
                    iCol == C7_ColIndex ||
                    iCol == C8_ColIndex ||
                    iCol == C9_ColIndex ||
                    iCol == C11_ColIndex ||
                    iCol == C12_ColIndex)
                    TinhCtC12_TK(winFpSpread);
                #endregion
                #region TinhC13
                if (iCol == C6_ColIndex ||
                    iCol == C7_ColIndex ||
                    iCol == C8_ColIndex ||
                    iCol == C9_ColIndex ||
                    iCol == C11_ColIndex ||
                    iCol == C12_ColIndex)
                    TinhCtC13_TK(winFpSpread);
                #endregion
                #region Tinh C18
                // && binds tighter than ||, so this is true for column K or for any column from
                // the Y index to the AO index inclusive. Columns AF, AG and AL all fall in that
                // range.
                if (iCol == C16_C21_Add_ColIndex || iCol >= C6_ColIndex && iCol <= C12_C17_ThueSuat_ColIndex)
                {
                    TinhCtE1_TK(winFpSpread);
                }
                #endregion
                #endregion
                // Returning here only skips the catch block; there is no code after the try.
                return;

            }
            catch (Exception ex)
            {
                // The exception is logged with the method name and not rethrown, so cells already
                // written or locked in this call stay as they are.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion
        #region idxPL03_3c

        /// <summary>
        /// Reacts to an edit at 1-based (iRow, iCol) on sheet idxPL03_3c. It follows the same
        /// per-table pattern as CellChange_6, adds the checkbox-driven locks, and copies into the
        /// ct21, ct15 and ct14 cells.
        /// </summary>
        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sv = winFpSpread.Sheets[idxPL03_3c];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3c];
                #region ColIndex
                // Column K triggers the ct21 copy. Column T is the source for ct21 and ct14, and
                // column U is the source for ct15.
                int C6_ColIndex = HTKKFile.ColumnLettersToIndex("K");
                int C19_ColIndex = HTKKFile.ColumnLettersToIndex("T");
                int C21_ColIndex = HTKKFile.ColumnLettersToIndex("U");
                #endregion
                for (int k = 0; k < SheetInfo.Tables.Count; k++)
                {
                    HTKKCMCTableInfo Table = SheetInfo.Tables[k];      //get bảng
                    #region Var
                    HTKKCMCCellInfo UuDai_CT09a_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten")); //   get cell tên ưu đãi
                    HTKKCMCCellInfo UuDai_CT09a_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma")); //   get cell mã ưu đãi
                    HTKKCMCCellInfo TinhCQT = Table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));// get cell tỉnh, CQT
                    HTKKCMCCellInfo MaCQT = Table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));// get cell mã CQT


                    HTKKCMCCellInfo C16_C21_Ct10_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));//   get cell tên ưu đãi, ct10
                    HTKKCMCCellInfo C16_C21_Ct10_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));//   get cell  mã ưu đãi, ct10
                    HTKKCMCCellInfo C16_C21_Ct09c_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));//   get cell tên ưu đãi ,ct09c
                    HTKKCMCCellInfo C16_C21_Ct09c_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));//   get cell  mã ưu đãi, ct09c
                    HTKKCMCCellInfo C16_C21_Ct09b_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));//   get cell tên ưu đãi , ct09b
                    HTKKCMCCellInfo C16_C21_Ct09b_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));//   get cell  mã ưu đãi, ct09b
                    HTKKCMCCellInfo C16_C21_Ct09a_Ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));//   get cell tên ưu đãi , ct09a
                    HTKKCMCCellInfo C16_C21_Ct09a_Ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));//   get cell  mã ưu đãi, ct09a


                    HTKKCMCCellInfo DN_SD_LD_Nu = Table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_nu")); // Tích cột Nữ
                    HTKKCMCCellInfo Sold_Nu = Table.Header.StaticCells.Find(cell => cell.Path.Equals("sold_nu")); // Số lao động nữ đăng kí
                    HTKKCMCCellInfo So_XN_SD_LD_N = Table.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_nu")); // Số xác nhận ưu đãi nữ 
                    HTKKCMCCellInfo NgayBDXN_XN_SD_LD_N = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_nu")); // Ngày bắt đầu xác nhận
                    HTKKCMCCellInfo DN_SD_LD_DToc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_dtoc")); // Tích cột DToc
                    HTKKCMCCellInfo Sold_DToc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("sold_dtoc")); // Số lao động DToc đăng kí
                    HTKKCMCCellInfo So_XN_SD_LD_DToc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_dtoc")); // Số xác nhận ưu đãi DToc
                    HTKKCMCCellInfo NgayBDXN_XN_SD_LD_DToc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_dtoc")); // Ngày bắt đầu xác nhận
                    HTKKCMCCellInfo Giam_TNDN_ldNu = Table.Header.StaticCells.Find(cell => cell.Path.Equals("giam_TNDN_ldNu")); // Giảm thuế TNDN Nữ
                    HTKKCMCCellInfo Giam_TNDN_ldDToc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("giam_TNDN_ldDToc")); // Giảm thuế TNDN dToc  
                    HTKKCMCCellInfo Ct14_ThueTNDN_UuDai = Table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct14")); // Cell kết quả
                    HTKKCMCCellInfo Ct17_ThueTNDN_UuDai = Table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct17")); //ct17
                    HTKKCMCCellInfo Ct19_ThueTNDN_UuDai = Table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct19")); //ct19


                    // These lookups use FirstOrDefault, but the results are dereferenced below
                    // without checks, like the Find results.
                    HTKKCMCCellInfo Ct10_ThueTNDN_UuDai = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct10"); //ct10
                    HTKKCMCCellInfo Ct15_ThueTNDN_UuDai = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct15"); //ct15
                    HTKKCMCCellInfo Ct18_ThueTNDN_UuDai = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct18"); //ct18
                    HTKKCMCCellInfo Ct20_ThueTNDN_UuDai = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct20"); //ct20
                    HTKKCMCCellInfo Ct21_ThueTNDN_PhaiNop = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21"); //ct21
                    HTKKCMCCellInfo Ct22_ThueTNDN_PhaiNop = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct22"); //ct22
                    HTKKCMCCellInfo Ct23_ThueTNDN_PhaiNop = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23"); //ct23
                    HTKKCMCCellInfo Ct24_ThueTNDN_PhaiNop = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct24"); //ct24
                    HTKKCMCCellInfo Ct25_ThueTNDN_PhaiNop = Table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct25"); //ct25
                    #endregion
                    #region Cell Value 
                    // An edit anywhere in column K, or in any column of the ct15, ct18 or ct20
                    // row, copies the column T value of ct21's row into the ct21 cell.
                    if (iCol == C6_ColIndex
                            || iRow == Ct15_ThueTNDN_UuDai.CellTemplate.RowIndex
                            || iRow == Ct18_ThueTNDN_UuDai.CellTemplate.RowIndex
                            || iRow == Ct20_ThueTNDN_UuDai.CellTemplate.RowIndex)
                        sv.Cells[Ct21_ThueTNDN_PhaiNop.CellTemplate.RowIndex - 1, Ct21_ThueTNDN_PhaiNop.CellTemplate.ColIndex - 1].Value = sv.Cells[Ct21_ThueTNDN_PhaiNop.CellTemplate.RowIndex - 1, C19_ColIndex - 1].Value;

                    // Edits on the ct18 or ct20 row rerun the spread-wide C13 calculation for each
                    // table.
                    if (iRow == Ct18_ThueTNDN_UuDai.CellTemplate.RowIndex
                        || iRow == Ct20_ThueTNDN_UuDai.CellTemplate.RowIndex)
                        TinhCtC13_TK(winFpSpread);
                    // Rows from ct10 up to, but not including, ct15 copy column U of the ct15 row
                    // into the ct15 cell. For example, if ct10 sat on row 20 and ct15 on row 25,
                    // edits in rows 20 to 24 would trigger the copy.
                    if (iRow >= Ct10_ThueTNDN_UuDai.CellTemplate.RowIndex && iRow < Ct15_ThueTNDN_UuDai.CellTemplate.RowIndex)
                    {
                        sv.Cells[Ct15_ThueTNDN_UuDai.CellTemplate.RowIndex - 1, Ct15_ThueTNDN_UuDai.CellTemplate.ColIndex - 1].Value = sv.Cells[Ct15_ThueTNDN_UuDai.CellTemplate.RowIndex - 1, C21_ColIndex - 1].Value;
                    }
                    #endregion
                    #region Ưu đãi tính theo CQT
                    // Untrimmed, as on sheet 3b, so it must match UU_DAI_KHAC_TINH exactly.
                    string UuDai_Ten = sv.Cells[UuDai_CT09a_Ma.CellTemplate.RowIndex - 1, UuDai_CT09a_Ma.CellTemplate.ColIndex - 1].Text;
                    string C16_C21_Ct10_Ten_Val = sv.Cells[C16_C21_Ct10_Ten.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ten.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị tên ct10
                    string C16_C21_Ct10_Ma_Val = sv.Cells[C16_C21_Ct10_Ma.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ma.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị mã ct10
                    string TinhCQT_Val = sv.Cells[TinhCQT.CellTemplate.RowIndex - 1, TinhCQT.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị tỉnh, CQT
                    string MaCQT_Val = sv.Cells[MaCQT.CellTemplate.RowIndex - 1, MaCQT.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị Mã CQT
                    // Unlike sheet 3b, only the uuDai_ten row triggers LockTinhCQT here. The
                    // same-province locking runs unconditionally further down.
                    if (iRow == UuDai_CT09a_Ten.CellTemplate.RowIndex)
                        LockTinhCQT(UuDai_Ten == UU_DAI_KHAC_TINH, sv, C16_C21_Ct09c_Ten, C16_C21_Ct09c_Ma, C16_C21_Ct09b_Ten, C16_C21_Ct09b_Ma,
                           C16_C21_Ct09a_Ten, C16_C21_Ct09a_Ma, null, TinhCQT, C16_C21_Ct10_Ten);
                    // Same reset as on sheet 3b: an edit in the tax-authority column clears the
                    // ct10 code before ThayDoiTinhTheoCQT runs. This sheet has no follow-up row
                    // update.
                    if (iRow == TinhCQT.CellTemplate.RowIndex)
                    {
                        if (iCol == TinhCQT.CellTemplate.ColIndex)
                        {
                            GeneralFunctions.LockUnLockCol(sv, C16_C21_Ct10_Ten.CellTemplate.RowIndex, C16_C21_Ct10_Ten.CellTemplate.ColIndex, false, true);
                            sv.Cells[C16_C21_Ct10_Ma.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ma.CellTemplate.ColIndex - 1].Text = "";
                            // Re-read so the cleared code, not the earlier value, reaches
                            // ThayDoiTinhTheoCQT.
                            C16_C21_Ct10_Ma_Val = sv.Cells[C16_C21_Ct10_Ma.CellTemplate.RowIndex - 1, C16_C21_Ct10_Ma.CellTemplate.ColIndex - 1].Text.Trim(); // lấy giá trị mã ct10

                        }

                        ThayDoiTinhTheoCQT(MaCQT_Val, C16_C21_Ct10_Ma_Val, sv, C16_C21_Ct09c_Ten, C16_C21_Ct09c_Ma, C16_C21_Ct09b_Ten, C16_C21_Ct09b_Ma,
                          C16_C21_Ct09a_Ten, C16_C21_Ct09a_Ma, null);

                    }
                    #endregion
                    #region Lock
                    // Both checkbox values are read on every edit. Convert.ToBoolean gives false
                    // for a null Value and throws for text it cannot parse, which lands in the
                    // catch.
                    var DN_SD_LD_Nu_Val = Convert.ToBoolean(sv.Cells[DN_SD_LD_Nu.CellTemplate.RowIndex - 1, DN_SD_LD_Nu.CellTemplate.ColIndex - 1].Value);
                    var DN_SD_LD_DToc_Val = Convert.ToBoolean(sv.Cells[DN_SD_LD_DToc.CellTemplate.RowIndex - 1, DN_SD_LD_DToc.CellTemplate.ColIndex - 1].Value);
                    if (iRow == DN_SD_LD_Nu.CellTemplate.RowIndex)
                    {
                        // The checkbox state is mirrored into the matching tax-reduction cell
                        // before the detail cells are locked or unlocked.
                        sv.Cells[Giam_TNDN_ldNu.CellTemplate.RowIndex - 1, Giam_TNDN_ldNu.CellTemplate.ColIndex - 1].Value = DN_SD_LD_Nu_Val;
                        // When ticked, the three detail cells for this checkbox get
                        // LockUnLockCol(false, false); when cleared, they get (true, true).
                        if (DN_SD_LD_Nu_Val)
                        {
                            GeneralFunctions.LockUnLockCol(sv, Sold_Nu.CellTemplate.RowIndex, Sold_Nu.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sv, So_XN_SD_LD_N.CellTemplate.RowIndex, So_XN_SD_LD_N.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sv, NgayBDXN_XN_SD_LD_N.CellTemplate.RowIndex, NgayBDXN_XN_SD_LD_N.CellTemplate.ColIndex, false, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sv, Sold_Nu.CellTemplate.RowIndex, Sold_Nu.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sv, So_XN_SD_LD_N.CellTemplate.RowIndex, So_XN_SD_LD_N.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sv, NgayBDXN_XN_SD_LD_N.CellTemplate.RowIndex, NgayBDXN_XN_SD_LD_N.CellTemplate.ColIndex, true, true);
                        }
                    }
                    if (iRow == DN_SD_LD_DToc.CellTemplate.RowIndex)
                    {
                        sv.Cells[Giam_TNDN_ldDToc.CellTemplate.RowIndex - 1, Giam_TNDN_ldDToc.CellTemplate.ColIndex - 1].Value = DN_SD_LD_DToc_Val;
                        // Same handling as the checkbox above, applied to the three detail cells
                        // of the second checkbox.
                        if (DN_SD_LD_DToc_Val)
                        {
                            GeneralFunctions.LockUnLockCol(sv, Sold_DToc.CellTemplate.RowIndex, Sold_DToc.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sv, So_XN_SD_LD_DToc.CellTemplate.RowIndex, So_XN_SD_LD_DToc.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sv, NgayBDXN_XN_SD_LD_DToc.CellTemplate.RowIndex, NgayBDXN_XN_SD_LD_DToc.CellTemplate.ColIndex, false, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sv, Sold_DToc.CellTemplate.RowIndex, Sold_DToc.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sv, So_XN_SD_LD_DToc.CellTemplate.RowIndex, So_XN_SD_LD_DToc.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sv, NgayBDXN_XN_SD_LD_DToc.CellTemplate.RowIndex, NgayBDXN_XN_SD_LD_DToc.CellTemplate.ColIndex, true, true);
                        }
                    }

                    // ct17 and ct19 locking is recomputed only when one of the two checkbox rows
                    // changed, after both mirror cells are updated.
                    if (iRow == DN_SD_LD_Nu.CellTemplate.RowIndex || iRow == DN_SD_LD_DToc.CellTemplate.RowIndex)
                    {
                        LockCt17Ct19Section3c(sv, ToKhaiInfo.SheetInfos[idxPL03_3c]);
                    }
                    // Runs for every table on every edit, so the same-province locking is
                    // reapplied even when no related cell changed.
                    LockUnlockMucBUuDaiCungTinh_PL03_3c(sv, ToKhaiInfo.SheetInfos[idxPL03_3c]);
                    #endregion
                    // Rows from ct10 up to, but not including, ct14 also copy column T of the ct14
                    // row into the ct14 cell. Rows from ct14 up to ct15 hit only the ct15 copy
                    // above.
                    if (iRow >= Ct10_ThueTNDN_UuDai.CellTemplate.RowIndex && iRow < Ct14_ThueTNDN_UuDai.CellTemplate.RowIndex)
                    {
                        sv.Cells[Ct14_ThueTNDN_UuDai.CellTemplate.RowIndex - 1, Ct14_ThueTNDN_UuDai.CellTemplate.ColIndex - 1].Value = sv.Cells[Ct14_ThueTNDN_UuDai.CellTemplate.RowIndex - 1, C19_ColIndex - 1].Value;
                    }
                    // For the ct15, ct18, ct20 and uuDai_ten rows, ct21 is recomputed first and
                    // TinhCtE1_TK runs after it.
                    if (iRow == Ct15_ThueTNDN_UuDai.CellTemplate.RowIndex ||
                        iRow == Ct18_ThueTNDN_UuDai.CellTemplate.RowIndex ||
                        iRow == Ct20_ThueTNDN_UuDai.CellTemplate.RowIndex ||
                        iRow == UuDai_CT09a_Ten.CellTemplate.RowIndex)
                    {
                        TinhCt21PL03_3c(sv, SheetInfo);
                        TinhCtE1_TK(winFpSpread);
                    }
                }
            }

            catch (Exception ex)
            {
                // Logged and swallowed, as in CellChange_6, so writes already made to the sheet in
                // this call remain.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }


        #endregion
    }


}
