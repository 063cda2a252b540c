/*
 * Keeps the PL03-3a, 3b, 3c, 3d and PL03-8B appendix sheets in step after edits and sets which of
 * their cells can be edited. The UpdateFormula_N methods are entry points. Most first copy values
 * down the rows for a fixed set of logic columns, then recompute a sheet total, then rerun the
 * declaration-level TinhCt*_TK calculations. The lock/unlock methods read a header code cell and
 * either lock or open footer cells and header ranges, depending on whether that code equals
 * UU_DAI_KHAC_TINH. Sheets are chosen through the idxPL03_* indexes of the partial class. Every
 * public method catches any exception and logs it under its own name, so a failure ends that
 * method's remaining steps without reaching the caller.
 */
using FarPoint.Win.Spread;
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        #region PL03-3a, 3b, 3c, 3d
        /// <summary>
        /// Works only on the first table of the sheet; an empty Tables list throws, and the
        /// exception is logged. For each data row it opens column R in that row, choosing a branch
        /// from the two tax-office codes.
        /// </summary>
        public void SetLockUnlockBang_P_03_8B(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            try
            {
                // ColumnLettersToIndex results are used minus 1 when indexing sView.Cells
                // directly, so these column numbers are one-based.
                int ColINM = HTKKFile.ColumnLettersToIndex("AU"); //col ngành nghề kinh doanh chính đã có
                int ColS = HTKKFile.ColumnLettersToIndex("S");
                int ColR = HTKKFile.ColumnLettersToIndex("R");
                int ColAA = HTKKFile.ColumnLettersToIndex("AA"); // cột C09a Mã
                HTKKCMCTableInfo tb = sInfo.Tables[0];
                // The template start row is also one-based: table row i is read at zero-based
                // sheet row startRow + i - 1, while LockUnLockCol is given startRow + i unchanged.
                int startRow = tb.Location.DataLocationTemplateRowStart;
                // One pass per entry in RowsValues; a table with no rows leaves every cell
                // untouched.
                for (int i = 0; i < tb.RowsValues.Count; i++)
                {
                    string strC09a = sView.Cells[startRow + i - 1, ColINM - 1].Text.Trim();
                    // The literal "82500" is tested first. The second branch also needs a
                    // non-empty maCQTCapCuc equal to maCQTChiCuc. Each branch, including the
                    // fallback, passes false, false for column R, the combination this file marks
                    // as open (Mở).
                    if (maCQTCapCuc == "82500")
                    {
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, ColR, false, false); // Mở
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc)
                    {
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, ColR, false, false); // Mở
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, startRow + i, ColR, false, false); // Mở
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates after a PL03-3a edit. It propagates rows, totals the sheet, then reruns
        /// declaration targets C11, C12, C13, D7 and E1, calling Refresh on the control between
        /// steps.
        /// </summary>
        public void UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // PL 03-3a: Bảng 03-3a 
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3a];
                SheetView sView = winFpSpread.Sheets[idxPL03_3a];

                // Runs before TinhCt16PL03_3a, so the total is taken over the rows as they stand
                // after values are copied down.
                UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(winFpSpread, ToKhaiInfo);

                // Takes the sheet info from the _ToKhaiInfo field rather than from the ToKhaiInfo
                // argument used on the line above.
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                winFpSpread.Refresh();

                // The declaration-level steps run in a fixed order. An exception in any one of
                // them is logged by the catch below, and the steps after it are skipped.
                TinhCtC11_TK(winFpSpread);
                winFpSpread.Refresh();
                TinhCtC12_TK(winFpSpread);
                winFpSpread.Refresh();
                TinhCtC13_TK(winFpSpread);
                winFpSpread.Refresh();
                TinhCtD7_TK(winFpSpread);
                winFpSpread.Refresh();
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the PL03-3a logic-column list and hands it, with false, to
        /// GeneralFunctions.UpdateCacHangSauGiongHangTruocDo once per table of the sheet.
        /// </summary>
        public void UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3a];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3a];
                int COL_MA_SO = HTKKFile.ColumnLettersToIndex("I");
                int COL_MA_SO_CATNV = HTKKFile.ColumnLettersToIndex("AX");
                int COL_CODE = HTKKFile.ColumnLettersToIndex("K");
                int COL_CodeRef = HTKKFile.ColumnLettersToIndex("AY");
                List<int> lstLOGIC = new List<int>()
                {
                    COL_MA_SO, COL_MA_SO_CATNV, COL_CODE, COL_CodeRef
                };
                foreach (var tb in sInfo.Tables)
                {
                    GeneralFunctions.UpdateCacHangSauGiongHangTruocDo(sView, tb, lstLOGIC, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same shape as UpdateFormula_5 but for PL03-3b. It totals with TinhCt16PL03_3b, skips D7,
        /// and makes no Refresh calls between the declaration steps.
        /// </summary>
        public void UpdateFormula_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(winFpSpread, ToKhaiInfo);
                //1. PL 03-3b: Bảng 03-3b 

                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);

                // C11 runs before C12 and C13, as in UpdateFormula_5; E1 is again the last step.
                TinhCtC11_TK(winFpSpread);
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// PL03-3c has no row-propagation step. It computes TinhCt21PL03_3c and then reruns only
        /// C12, C13 and E1, not C11.
        /// </summary>
        public void UpdateFormula_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //1. PL 03-3c: Bảng 03-3c 

                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);

                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// PL03-3b counterpart of the 3a propagation: the same four-column pattern, with the two
        /// shifted columns at AY and AZ.
        /// </summary>
        public void UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3b];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3b];
                int COL_MA_SO = HTKKFile.ColumnLettersToIndex("I");
                int COL_MA_SO_CATNV = HTKKFile.ColumnLettersToIndex("AY");
                int COL_CODE = HTKKFile.ColumnLettersToIndex("K");
                int COL_CodeRef = HTKKFile.ColumnLettersToIndex("AZ");
                List<int> lstLOGIC = new List<int>()
                {
                    COL_MA_SO, COL_MA_SO_CATNV, COL_CODE, COL_CodeRef
                };
                foreach (var tb in sInfo.Tables)
                {
                    GeneralFunctions.UpdateCacHangSauGiongHangTruocDo(sView, tb, lstLOGIC, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// PL03-3d recalculation: propagate rows, total with TinhCt16PL03_3d, then rerun C12, C13
        /// and E1.
        /// </summary>
        public void UpdateFormula_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(winFpSpread, ToKhaiInfo);
                //1. PL 03-3d: Bảng 03-3d 

                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);

                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// PL03-3d counterpart of the row propagation, with the shifted columns at AW and AX.
        /// </summary>
        public void UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3d];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3d];
                int COL_MA_SO = HTKKFile.ColumnLettersToIndex("I");
                int COL_MA_SO_CATNV = HTKKFile.ColumnLettersToIndex("AW");
                int COL_CODE = HTKKFile.ColumnLettersToIndex("K");
                int COL_CodeRef = HTKKFile.ColumnLettersToIndex("AX");
                List<int> lstLOGIC = new List<int>()
                {
                    COL_MA_SO, COL_MA_SO_CATNV, COL_CODE, COL_CodeRef
                };
                foreach (var tb in sInfo.Tables)
                {
                    GeneralFunctions.UpdateCacHangSauGiongHangTruocDo(sView, tb, lstLOGIC, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region PL 03-8B
        /// <summary>
        /// For PL03-8B, only reindexes the sheet template against its sheet info; no totals or
        /// declaration steps follow.
        /// </summary>
        public void UpdateFormula_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Delegates to TinhTongTheoTinh_Pl03_8C, passing the fixed argument -1.
        /// </summary>
        public void UpdateFormula_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

                TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region UuDai cho APLMT228

        /// <summary>
        /// For every table of PL03-3a, reads the code in the uuDai_ma header cell. If the code
        /// differs from UU_DAI_KHAC_TINH, it locks footer cells ct16–ct18 and two header ranges
        /// with true, true. If it matches, it opens them. The only exception is ct16, which opens
        /// only when the AW_3 cell holds 1. A null sInfo returns with nothing changed.
        /// </summary>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3a(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;
                // Element 1 of this array is used as the row and element 0 as the column, passed
                // to sView.Cells without the -1 adjustment applied to template positions.
                int[] cellLoaiUuId = GeneralFunctions.ArrayCellId("AW_3");
                for (int j = 0; j < sInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo tb = sInfo.Tables[j];
                    int startRow = tb.Location.DataLocationTemplateRowStart - 1;

                    // Row 7 - mục B
                    HTKKCMCCellInfo ct7Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo ct7Ma = tb.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo ct7A = tb.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    // Row 16
                    HTKKCMCCellInfo ct16Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                    // Row 19, 20, 21 - Dự án, HTCN, Doanh nghiệp MDNV
                    HTKKCMCCellInfo ct19Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                    HTKKCMCCellInfo ct20Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    HTKKCMCCellInfo ct21Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct21ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct21Ma = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                    // Các chỉ tiêu Phần E (Cục Thuế);
                    HTKKCMCCellInfo ct24 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
                    HTKKCMCCellInfo ct25 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct17"));
                    HTKKCMCCellInfo ct26 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct18"));
                    HTKKCMCCellInfo ct27 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct19"));
                    HTKKCMCCellInfo ct28 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct20"));

                    // Template positions are one-based, so 1 is subtracted from both for direct
                    // cell access. The trimmed text is compared as-is with UU_DAI_KHAC_TINH. In
                    // the matching branch, the AW_3 value goes through Convert.ToInt32: an empty
                    // cell (null) gives 0 and leaves ct16 with true, false, while non-numeric text
                    // throws and is logged.
                    string strC07B = sView.Cells[ct7Ma.CellTemplate.RowIndex - 1, ct7Ma.CellTemplate.ColIndex - 1].Text.Trim();
                    //#UuDai cho APLMT228
                    if (strC07B != UU_DAI_KHAC_TINH)
                    {
                        //Lock CỤC THUẾ
                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, true, true);
                        // Same row/column positions from CellTemplate are passed unchanged to
                        // LockUnLockCol, as in the first footer call.
                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct26.CellTemplate.RowIndex, ct26.CellTemplate.ColIndex, true, true);
                        // Two header ranges are locked: from pathCucThue23 to ct10_ten with no
                        // third cell, and from ct09c_ten to ct09a_ten with ct09b_ten as the third
                        // argument.
                        LockUnlockTrong1Khoang(sView, tb, ct7A, ct16Ten, null, true, true);
                        LockUnlockTrong1Khoang(sView, tb, ct20Ten, ct21ten, ct21Ten, true, true);
                    }
                    else
                    {
                        //Cho nhập C07A và và đánh dấu X3 và đánh dấu X3 trong bảng Tổng hợp từ bảng Đặc Điểm
                        if (Convert.ToInt32(sView.Cells[cellLoaiUuId[1], cellLoaiUuId[0]].Value) == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, false, false);
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, true, false);
                        // Open other cells
                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, false, false);
                        // ct17 and ct18 are opened with false, false whatever the AW_3 value is;
                        // only ct16 depends on it.
                        GeneralFunctions.LockUnLockCol(sView, ct26.CellTemplate.RowIndex, ct26.CellTemplate.ColIndex, false, false);
                        // The same two ranges as the locking branch, now with false, false, so
                        // switching the code back and forth restores the earlier state.
                        LockUnlockTrong1Khoang(sView, tb, ct7A, ct16Ten, null, false, false);
                        LockUnlockTrong1Khoang(sView, tb, ct20Ten, ct21ten, ct21Ten, false, false);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }

        }

        /// <summary>
        /// PL03-3b variant of the same rule. Footer cells ct16–ct18 follow the same lock, open or
        /// conditional logic, but only one header range is handled: pathCucThue23 to ct09a_ten,
        /// with ct09b_ten as the third argument.
        /// </summary>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3b(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                // The same AW_3 position is read here as for PL03-3a, so both sheets decide ct16
                // from that one cell of the sheet passed in.
                int[] cellLoaiUuId = GeneralFunctions.ArrayCellId("AW_3");
                for (int j = 0; j < sInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo tb = sInfo.Tables[j];
                    int startRow = tb.Location.DataLocationTemplateRowStart - 1;

                    // Row 7 - mục B
                    HTKKCMCCellInfo ct7Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo ct7Ma = tb.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo ct7A = tb.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    // Row 19, 20, 21 - Dự án, HTCN, Doanh nghiệp MDNV
                    HTKKCMCCellInfo ct19Ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct21ten = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct21Ma = tb.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                    // The ct23 to ct27 names here hold footer paths ct16 to ct20; ct23 is the one
                    // tied to the AW_3 value.
                    HTKKCMCCellInfo ct23 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
                    HTKKCMCCellInfo ct24 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct17"));
                    HTKKCMCCellInfo ct25 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct18"));
                    HTKKCMCCellInfo ct26 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct19"));
                    HTKKCMCCellInfo ct27 = tb.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct20"));

                    // The code is read one-based minus 1, as in the 3a method. A missing uuDai_ma
                    // cell throws here and is logged.
                    string strC07B = sView.Cells[ct7Ma.CellTemplate.RowIndex - 1, ct7Ma.CellTemplate.ColIndex - 1].Text.Trim();
                    // Inside the else branch, Convert.ToInt32 treats an empty AW_3 cell as 0, so
                    // ct16 gets true, false unless the cell holds 1.
                    if (strC07B != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, true, true);
                        // The single range call is the only header locking on this sheet; it takes
                        // true, true like the footer calls above it.
                        LockUnlockTrong1Khoang(sView, tb, ct7A, ct21ten, ct19Ten, true, true);
                    }
                    else
                    {
                        //Cho nhập C07A và và đánh dấu X3 và đánh dấu X3 trong bảng Tổng hợp từ bảng Đặc Điểm
                        if (Convert.ToInt32(sView.Cells[cellLoaiUuId[1], cellLoaiUuId[0]].Value) == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, false, false);
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, false);
                        // Open other cells
                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, false, false);
                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, false, false);
                        // Opens the same range with false, false. The footer cells ct17 and ct18
                        // were opened just before, independent of the AW_3 value.
                        LockUnlockTrong1Khoang(sView, tb, ct7A, ct21ten, ct19Ten, false, false);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }

        }
        #endregion
    }
}
