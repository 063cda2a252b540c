/*
 * Sets the lock state of cells on several appendix sheets of the declaration grid, and runs
 * recalculation steps after edits on those sheets. The SetLockUnlockBang methods walk the data
 * rows of a sheet's first table and call GeneralFunctions.LockUnLockCol for chosen columns. Which
 * flags they pass depends on the two tax-office codes given and, for some sheets, on a code read
 * from each row. The UpdateFormula methods run steps in a fixed order: a row-copy helper, then a
 * sheet-level indicator, then indicators on sheet 0, so each later step reads values an earlier
 * one wrote. The LockUnlockMucB methods set the lock state of footer cells and header ranges of
 * every table on a sheet, based on a code cell and a flag cell.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// [BANG_P_03_8A]
        /// Khóa/Mở khóa cac cell trong mục A
        /// </summary>
        public void SetLockUnlockBang_P_03_8A(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Any exception is logged by the catch below under this method's name instead of
            // propagating, for example an empty Tables list or a row outside the sheet. Locks
            // already applied to earlier rows stay in place.
            try
            {
                // Lấy vị trí cell chứa giá trị loại ưu đãi
                int idxLoaiUuDai = HTKKFile.ColumnLettersToIndex("AU");
                // Vị trí cột hủy
                int idxHuy = HTKKFile.ColumnLettersToIndex("S");
                // Vị trí cột hủy (ẩn)
                int idxHuy2 = HTKKFile.ColumnLettersToIndex("R");
                // Column positions come from letters. The Cells lookup below subtracts one from
                // both the column and the row, but LockUnLockCol receives them unchanged, so these
                // values are handled as 1-based positions.
                int idxNgayBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("V");
                int idxCoQuanBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("AA");
                // Only the first table of the sheet is processed; rows of any other table keep
                // whatever lock state they already had.
                HTKKCMCTableInfo table = sInfo.Tables[0];
                // i is the grid row and n counts rows handled. With a template start row of 10 and
                // three entries in RowsValues, rows 10, 11 and 12 are touched, and the code cell
                // is read from 0-based rows 9 to 11.
                for (int i = table.Location.DataLocationTemplateRowStart, n = 0; n < table.RowsValues.Count; i++, n++)
                {
                    // A null or empty maCQTCapCuc fails this comparison and the next test, so it
                    // falls through to the last branch, where the result depends on the row's
                    // code.
                    if (maCQTCapCuc == "82500") // Cục thuế
                    {
                        // The first two branches make the same call: the hidden cancel column gets
                        // both flags false. The authority column AA is left as it was in these
                        // branches.
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc) // Chi cục thuế tuyến trên trực tiếp
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                    else // Chi cục thuế
                    {
                        // The text is trimmed, so a code with surrounding spaces still matches
                        // "01".
                        string loaiUuDai = sView.Cells[(i - 1), (idxLoaiUuDai - 1)].Text.Trim();
                        // Code "01" calls LockUnLockCol with the first flag true for both the
                        // hidden cancel column and the authority column.
                        if (loaiUuDai == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), true, false);

                            GeneralFunctions.LockUnLockCol(sView, (i), (idxCoQuanBanHanhXuLyCuoiCung), true, false);
                        }
                        else
                        {
                            // Any other text, including an empty cell, calls it with both flags
                            // false for the same two columns. The state therefore follows the
                            // row's code each time this method runs.
                            GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);

                            GeneralFunctions.LockUnLockCol(sView, (i), (idxCoQuanBanHanhXuLyCuoiCung), false, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// [BANG_P_03_8]
        /// Khóa/Mở khóa cac cell trong mục A
        /// </summary>
        public void SetLockUnlockBang_P_03_8(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Errors are logged rather than rethrown, so rows handled before a failure keep their
            // new state.
            try
            {
                // Lấy vị trí cell chứa giá trị loại ưu đãi
                int idxLoaiUuDai = HTKKFile.ColumnLettersToIndex("AR");
                // Vị trí cột hủy
                int idxHuy = HTKKFile.ColumnLettersToIndex("S");
                // Vị trí cột hủy (ẩn)
                int idxHuy2 = HTKKFile.ColumnLettersToIndex("R");
                int idxNgayBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("V");
                int idxCoQuanBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("AA");
                HTKKCMCTableInfo table = sInfo.Tables[0];
                for (int i = table.Location.DataLocationTemplateRowStart, n = 0; n < table.RowsValues.Count; i++, n++)
                {
                    // Unlike the 8A variant, the code comes from column AR and is read for every
                    // row before branching, although only the last branch uses it.
                    string loaiUuDai = sView.Cells[(i - 1), (idxLoaiUuDai - 1)].Text.Trim();
                    if (maCQTCapCuc == "82500") // Cục thuế
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc) // Chi cục thuế tuyến trên trực tiếp
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                    else // Chi cục thuế
                    {
                        // As in 8A, code "01" calls the hidden cancel column R and the authority
                        // column AA with the first flag true. Any other value, empty included,
                        // calls them with false.
                        if (loaiUuDai == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), true, false);

                            GeneralFunctions.LockUnLockCol(sView, (i), (idxCoQuanBanHanhXuLyCuoiCung), true, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);

                            GeneralFunctions.LockUnLockCol(sView, (i), (idxCoQuanBanHanhXuLyCuoiCung), false, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// [BANG_P_03_8C]
        /// Khóa/Mở khóa cac cell trong mục A
        /// </summary>
        public void SetLockUnlockBang_P_03_8C(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Column letters here differ from the other sheets: the date column is M and the
            // authority column is AI.
            try
            {
                // Lấy vị trí cell chứa giá trị loại ưu đãi
                int idxLoaiUuDai = HTKKFile.ColumnLettersToIndex("AP");
                // Vị trí cột hủy
                int idxHuy = HTKKFile.ColumnLettersToIndex("P");
                // Vị trí cột hủy (ẩn)
                int idxHuy2 = HTKKFile.ColumnLettersToIndex("AJ");
                int idxNgayBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("M");
                int idxCoQuanBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("AI");
                // Vị trí cột ngày cuối cùng
                int idxNgayBanHanhXuLyCuoiCungHide = HTKKFile.ColumnLettersToIndex("R");
                // Vị trí cột cq cuối cùng
                int idxCoQuanBanHanhXuLyCuoiCungHide = HTKKFile.ColumnLettersToIndex("AK");
                int idxNgayBanHanhXuLyCuoiCung2 = HTKKFile.ColumnLettersToIndex("T");
                int idxCoQuanBanHanhXuLyCuoiCung2 = HTKKFile.ColumnLettersToIndex("AL");

                // Only the first table is walked, using the same row arithmetic as the other
                // SetLockUnlockBang methods.
                HTKKCMCTableInfo table = sInfo.Tables[0];
                for (int i = table.Location.DataLocationTemplateRowStart, n = 0; n < table.RowsValues.Count; i++, n++)
                {
                    string loaiUuDai = sView.Cells[(i - 1), (idxLoaiUuDai - 1)].Text.Trim();
                    // Every branch below makes the same call. Each row of the first table
                    // therefore gets column M called with both flags false, whatever office codes
                    // are passed.
                    if (maCQTCapCuc == "82500") // Cục thuế
                    {
                        // Only the date column is touched; none of the other positions computed
                        // above is passed to LockUnLockCol.
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxNgayBanHanhXuLyCuoiCung), false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc) // Chi cục thuế tuyến trên trực tiếp
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxNgayBanHanhXuLyCuoiCung), false, false);
                    }
                    else // Chi cục thuế
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxNgayBanHanhXuLyCuoiCung), false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// [BANG_P_03_8B]
        /// Khóa/Mở khóa cac cell trong mục A
        /// </summary>
        public void SetLockUnlockBang_P_03_8B(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Exceptions, including an empty Tables list, are logged and the method returns.
            try
            {
                // Lấy vị trí cell chứa giá trị loại ưu đãi
                int idxLoaiUuDai = HTKKFile.ColumnLettersToIndex("AU");
                // Vị trí cột hủy
                int idxHuy = HTKKFile.ColumnLettersToIndex("S");
                // Vị trí cột hủy (ẩn)
                int idxHuy2 = HTKKFile.ColumnLettersToIndex("R");
                int idxCoQuanBanHanhXuLyCuoiCung = HTKKFile.ColumnLettersToIndex("AA");

                HTKKCMCTableInfo table = sInfo.Tables[0];
                for (int i = table.Location.DataLocationTemplateRowStart, n = 0; n < table.RowsValues.Count; i++, n++)
                {
                    string loaiUuDai = sView.Cells[(i - 1), (idxLoaiUuDai - 1)].Text.Trim();
                    // All three branches call the hidden cancel column R with both flags false.
                    // The result is the same for every row and every pair of office codes, and the
                    // code read from AU does not change it.
                    if (maCQTCapCuc == "82500") // Cục thuế
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc) // Chi cục thuế tuyến trên trực tiếp
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                    else // Chi cục thuế
                    {
                        GeneralFunctions.LockUnLockCol(sView, (i), (idxHuy2), false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculation chain for sheet PL03_3a. It copies the listed columns down the rows,
        /// recomputes indicator 16 of that sheet, then recomputes C11, C12, C13, D7 and E1 on sheet
        /// 0 in that order. The copy step uses the ToKhaiInfo parameter, but the recalculations
        /// read the _ToKhaiInfo field, so the two agree only when the caller passes the object held
        /// in that field.
        /// </summary>
        public void UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo pl03_3a = ToKhaiInfo.SheetInfos[idxPL03_3a];
                SheetView sheetViewPL032a = winFpSpread.Sheets[idxPL03_3a];
                // The row copy runs first so that indicator 16 is computed from the filled-in
                // codes and cancel marks.
                UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(winFpSpread, ToKhaiInfo);
                // Tính lại chỉ tiêu 16 (thành tiền) tại Bảng ưu đãi mức B
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                // The spread is refreshed after each step here. UpdateFormula_6, 7 and 8 run their
                // chains without these refreshes.
                winFpSpread.Refresh();
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                winFpSpread.Refresh();
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                winFpSpread.Refresh();
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                winFpSpread.Refresh();
                TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                winFpSpread.Refresh();
                // E1 comes last; it is computed after C11 to C13 and D7 in this chain.
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The sheet view and the sheet info are both looked up by idxPL03_3a, so the grid
                // and its layout description refer to the same sheet.
                SheetView sView = winFpSpread.Sheets[idxPL03_3a];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3a];

                // Mã loại ưu đãi
                int idxColLoaiUDId = HTKKFile.ColumnLettersToIndex("I");
                int idxColLoaiUDOut = HTKKFile.ColumnLettersToIndex("AX");
                // Huỷ
                int idxColHuy = HTKKFile.ColumnLettersToIndex("K");
                int idxColHuyOut = HTKKFile.ColumnLettersToIndex("AY");
                // Danh sách sẽ cập nhật khi nhập mới
                List<int> listIdxCol = new List<int>();
                listIdxCol.Add(idxColLoaiUDId);
                listIdxCol.Add(idxColLoaiUDOut);
                listIdxCol.Add(idxColHuy);
                listIdxCol.Add(idxColHuyOut);
                // Unlike the lock methods above, this loops over all tables of the sheet, not only
                // the first.
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    GeneralFunctions.UpdateCacHangSauGiongHangTruocDo(sView, table, listIdxCol, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same chain as UpdateFormula_5, applied to sheet PL03_3b: row copy, indicator 16, then
        /// C11, C12, C13 and E1 on sheet 0. D7 is left out, and the spread is not refreshed between
        /// steps.
        /// </summary>
        public void UpdateFormula_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(winFpSpread, ToKhaiInfo);
                // Tính lại chỉ tiêu thành tiền tại Bảng ưu đãi mức B
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// For PL03_3c there is no row-copy step. Indicator 21 of that sheet is recomputed, then
        /// C12, C13 and E1 on sheet 0; C11 is not recomputed here.
        /// </summary>
        public void UpdateFormula_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Tính lại chỉ tiêu 21 (thành tiền) tại Bảng ưu đãi mức B
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3b];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3b];

                // Mã loại ưu đãi
                int idxColLoaiUDId = HTKKFile.ColumnLettersToIndex("I");
                int idxColLoaiUDOut = HTKKFile.ColumnLettersToIndex("AY");
                // Huỷ
                int idxColHuy = HTKKFile.ColumnLettersToIndex("K");
                int idxColHuyOut = HTKKFile.ColumnLettersToIndex("AZ");
                // Danh sách sẽ cập nhật khi nhập mới
                List<int> listIdxCol = new List<int>();
                listIdxCol.Add(idxColLoaiUDId);
                listIdxCol.Add(idxColLoaiUDOut);
                listIdxCol.Add(idxColHuy);
                listIdxCol.Add(idxColHuyOut);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    // Every table of PL03_3b gets the same four columns and the same false
                    // argument.
                    GeneralFunctions.UpdateCacHangSauGiongHangTruocDo(sView, table, listIdxCol, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Chain for PL03_3d: row copy, indicator 16 of that sheet, then C12, C13 and E1 on sheet
        /// 0, without C11 or D7.
        /// </summary>
        public void UpdateFormula_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(winFpSpread, ToKhaiInfo);
                // Tính lại chỉ tiêu 16 (thành tiền) tại Bảng ưu đãi mức B
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// PL03_3d variant of the row copy, using columns I, AW, K and AX.
        /// </summary>
        public void UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[idxPL03_3d];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_3d];

                // Mã loại ưu đãi
                int idxColLoaiUDId = HTKKFile.ColumnLettersToIndex("I");
                int idxColLoaiUDOut = HTKKFile.ColumnLettersToIndex("AW");
                // Huỷ
                int idxColHuy = HTKKFile.ColumnLettersToIndex("K");
                int idxColHuyOut = HTKKFile.ColumnLettersToIndex("AX");
                // Danh sách sẽ cập nhật khi nhập mới
                List<int> listIdxCol = new List<int>();
                listIdxCol.Add(idxColLoaiUDId);
                listIdxCol.Add(idxColLoaiUDOut);
                listIdxCol.Add(idxColHuy);
                listIdxCol.Add(idxColHuyOut);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    // The helper is called once per table, so sheets with several tables are each
                    // handled with the same column list.
                    GeneralFunctions.UpdateCacHangSauGiongHangTruocDo(sView, table, listIdxCol, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Renumbers the order column of PL03_8b from its template after rows change. A failure is
        /// only logged.
        /// </summary>
        public void UpdateFormula_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sắp xếp ST tại PL03_8b
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the per-province totals on PL03_8c, passing -1 as the last argument. A
        /// failure is logged and the caller continues.
        /// </summary>
        public void UpdateFormula_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Tự động tính lại cột tổng cơ sở PL03_8c
                TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lock/Unlock ưu đãi cùng tỉnh PL03_3a
        /// </summary>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3a(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Any failure in this method is caught and logged, including a null result from a path
            // lookup. Tables after the failing one are not processed.
            try
            {
                // A null sheet info returns at once, leaving the grid unchanged.
                if (sInfo == null) return;
                // Lấy giá trị cờ kiểm tra có ưu đãi cùng tỉnh
                int[] idUuDaiCungTinh = GeneralFunctions.ArrayCellId("AW_3");

                #region Disable col C-I-J bảng ưu đãi mức B
                // Each table on the sheet is handled independently, using its own header and
                // footer cells. The AW_3 flag position is indexed as [1] for the row and [0] for
                // the column with no subtraction, unlike the template positions below, which are
                // reduced by one before reading Cells.
                for (int j = 0; j < sInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[j];

                    int indexBeginData = table.Location.DataLocationTemplateRowStart - 1;
                    // Chỉ tiêu 3: khai tên ưu đãi
                    HTKKCMCCellInfo ct3_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    // Chỉ tiêu 2: loại ưu đãi
                    HTKKCMCCellInfo ct2_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    // Hiển thị tiêu đề Cục thuế/Chi cục thuế phân cấp
                    HTKKCMCCellInfo hideCucThue = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    // Ưu đãi từ dự án đầu tư mới: 7.1 Tên dự án
                    HTKKCMCCellInfo ct71_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                    // Ưu đãi từ dự án đầu tư mới: Chỉ tiêu 7
                    HTKKCMCCellInfo ct7 = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                    // Ưu đãi từ việc sử dụng nhiều lao động và thu hút nhiều lao động: 6.3 quận/huyện/thành phố trực thuộc tỉnh
                    HTKKCMCCellInfo ct63_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    // Ưu đãi từ việc sử dụng nhiều lao động và thu hút nhiều lao động: 6.2 tỷ lệ lao động (%) hoặc số lao động bình quân trong năm
                    HTKKCMCCellInfo ct62_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    // Ưu đãi từ việc sử dụng nhiều lao động và thu hút nhiều lao động: 6.1 doanh nghiệp có sử dụng
                    HTKKCMCCellInfo ct61_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct61_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                    // Find returns null when no static cell has the given path. The CellTemplate
                    // access that follows would then throw, and the catch logs it.
                    HTKKCMCCellInfo ct23_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
                    HTKKCMCCellInfo ct24_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct17"));
                    HTKKCMCCellInfo ct25_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct18"));
                    HTKKCMCCellInfo ct26_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct19"));
                    HTKKCMCCellInfo ct27_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct20"));

                    // Ưu đãi cùng tỉnh thì cho chỉnh sửa
                    string uuDai_CungTinhSXMoi = sView.Cells[ct2_ma.CellTemplate.RowIndex - 1, ct2_ma.CellTemplate.ColIndex - 1].Text.Trim();
                    // The code of indicator 2 is compared with UU_DAI_KHAC_TINH. Any other value,
                    // including an empty cell, takes this branch: footer cells ct16, ct17 and ct18
                    // get both flags true, and so do the two header ranges.
                    if (uuDai_CungTinhSXMoi != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, ct23_Footer.CellTemplate.RowIndex, ct23_Footer.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct24_Footer.CellTemplate.RowIndex, ct24_Footer.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct25_Footer.CellTemplate.RowIndex, ct25_Footer.CellTemplate.ColIndex, true, true);
                        // LockUnlockTrong1Khoang receives two header cells as the ends of each
                        // range and null as its third cell argument: first from the Cục thuế
                        // heading to 7.1, then from 6.3 to 6.1.
                        LockUnlockTrong1Khoang(sView, table, hideCucThue, ct71_ten, null, true, true);
                        LockUnlockTrong1Khoang(sView, table, ct63_ten, ct61_ten, null, true, true);
                    }
                    else
                    {
                        // This branch runs only when the code equals UU_DAI_KHAC_TINH. Footer ct16
                        // gets both flags false if the AW_3 flag cell converts to 1, otherwise it
                        // gets the first flag true. Convert.ToInt32 turns a null value into 0, so
                        // an unset flag takes the else path; text that is not a number throws and
                        // is logged.
                        if (Convert.ToInt32(sView.Cells[idUuDaiCungTinh[1], idUuDaiCungTinh[0]].Value) == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct23_Footer.CellTemplate.RowIndex, ct23_Footer.CellTemplate.ColIndex, false, false);
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct23_Footer.CellTemplate.RowIndex, ct23_Footer.CellTemplate.ColIndex, true, false);
                        // In this branch ct17, ct18 and both header ranges get both flags false,
                        // the opposite of the first branch.
                        GeneralFunctions.LockUnLockCol(sView, ct24_Footer.CellTemplate.RowIndex, ct24_Footer.CellTemplate.ColIndex, false, false);
                        GeneralFunctions.LockUnLockCol(sView, ct25_Footer.CellTemplate.RowIndex, ct25_Footer.CellTemplate.ColIndex, false, false);
                        LockUnlockTrong1Khoang(sView, table, hideCucThue, ct71_ten, null, false, false);
                        LockUnlockTrong1Khoang(sView, table, ct63_ten, ct61_ten, null, false, false);
                    }
                    // The 6.2 header cell gets both flags true on every table, whichever branch
                    // ran.
                    GeneralFunctions.LockUnLockCol(sView, ct62_ten.CellTemplate.RowIndex, ct62_ten.CellTemplate.ColIndex, true, true);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same logic as the PL03_3a method, applied to PL03_3b. Only one header range is switched,
        /// from the Cục thuế heading to 6.1, and the 7.x and 6.3 header cells are not looked up.
        /// </summary>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3b(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A null sheet info returns without changing any cell.
                if (sInfo == null) return;
                // Lấy giá trị cờ kiểm tra có ưu đãi cùng tỉnh
                int[] idUuDaiCungTinh = GeneralFunctions.ArrayCellId("AW_3");

                for (int j = 0; j < sInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[j];

                    int indexBeginData = table.Location.DataLocationTemplateRowStart - 1;
                    // Chỉ tiêu 3: khai tên ưu đãi
                    HTKKCMCCellInfo ct3_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    // Chỉ tiêu 2: loại ưu đãi
                    HTKKCMCCellInfo ct2_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    // Hiển thị tiêu đề Cục thuế/Chi cục thuế phân cấp
                    HTKKCMCCellInfo hideCucThue = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    // Ưu đãi từ việc sử dụng nhiều lao động và thu hút nhiều lao động: 6.2 tỷ lệ lao động (%) hoặc số lao động bình quân trong năm
                    HTKKCMCCellInfo ct62_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    // Ưu đãi từ việc sử dụng nhiều lao động và thu hút nhiều lao động: 6.1 doanh nghiệp có sử dụng
                    HTKKCMCCellInfo ct61_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct61_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                    HTKKCMCCellInfo ct11_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
                    HTKKCMCCellInfo ct12_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct17"));
                    HTKKCMCCellInfo ct13_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct18"));
                    HTKKCMCCellInfo ct14_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct19"));
                    HTKKCMCCellInfo ct15_Footer = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct20"));

                    // The code cell position comes from the 1-based template and is reduced by
                    // one. A missing uuDai_ma cell makes this line throw, which is then logged.
                    string uuDai_CungTinh = sView.Cells[ct2_ma.CellTemplate.RowIndex - 1, ct2_ma.CellTemplate.ColIndex - 1].Text.Trim();
                    if (uuDai_CungTinh != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, ct11_Footer.CellTemplate.RowIndex, ct11_Footer.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct12_Footer.CellTemplate.RowIndex, ct12_Footer.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct13_Footer.CellTemplate.RowIndex, ct13_Footer.CellTemplate.ColIndex, true, true);
                        // When the code is not UU_DAI_KHAC_TINH, one range from the Cục thuế
                        // heading to 6.1 gets both flags true, along with footers ct16 to ct18.
                        LockUnlockTrong1Khoang(sView, table, hideCucThue, ct61_ten, null, true, true);
                    }
                    else
                    {
                        // Footer ct16 is called with both flags false only when the AW_3 flag
                        // converts to 1; an empty flag converts to 0 and gets the first flag true.
                        if (Convert.ToInt32(sView.Cells[idUuDaiCungTinh[1], idUuDaiCungTinh[0]].Value) == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct11_Footer.CellTemplate.RowIndex, ct11_Footer.CellTemplate.ColIndex, false, false);
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct11_Footer.CellTemplate.RowIndex, ct11_Footer.CellTemplate.ColIndex, true, false);
                        GeneralFunctions.LockUnLockCol(sView, ct12_Footer.CellTemplate.RowIndex, ct12_Footer.CellTemplate.ColIndex, false, false);
                        GeneralFunctions.LockUnLockCol(sView, ct13_Footer.CellTemplate.RowIndex, ct13_Footer.CellTemplate.ColIndex, false, false);
                        LockUnlockTrong1Khoang(sView, table, hideCucThue, ct61_ten, null, false, false);
                    }
                    // The 6.2 header cell gets both flags true after either branch, for every
                    // table of the sheet.
                    GeneralFunctions.LockUnLockCol(sView, ct62_ten.CellTemplate.RowIndex, ct62_ten.CellTemplate.ColIndex, true, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
