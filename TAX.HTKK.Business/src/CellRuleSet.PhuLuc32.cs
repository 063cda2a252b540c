/*
 * Handles cell edits on four appendix sheets (PL03_8A, PL03_8B, PL03_8C and PL03_9). Each handler
 * gets the spread control, the form data, the header data and the row and column of the edited
 * cell, then looks up its own sheet and layout through a sheet index field. It reacts only to
 * edits in certain columns: it copies values, locks or unlocks cells, recomputes table totals, or
 * calls recalculation routines for sheet 0. iRow, iCol and the numbers returned by
 * ColumnLettersToIndex share one numbering that is one higher than the Cells indexes, which is why
 * every cell access subtracts one. Each handler catches and logs any exception under its method
 * name, so a failure skips the remaining steps but keeps the changes already made.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region [PL03_8A]
        /// <summary>
        /// Edit handler for PL03_8A. The type code in column AU of the edited row decides how
        /// columns P, R, T and AA are locked after the tax code in column E changes. Edits in AN
        /// and AM recompute sheet-0 indicators.
        /// </summary>
        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo,
                                    Int64 iRow, Int64 iCol)
        {
            try
            {
                SheetView winSheetPL03_8a = winFpSpread.Sheets[idxPL03_8a];
                HTKKCMCSheetInfo sheetInfo_8a = ToKhaiInfo.SheetInfos[idxPL03_8a];

                int iColTenNguoiGiaoDichLkKhauTru = HTKKFile.ColumnLettersToIndex("F");
                int iColMSTNguoiGiaoDichLkKhauTru = HTKKFile.ColumnLettersToIndex("P");
                int iColTenNguoiGiaoDich = HTKKFile.ColumnLettersToIndex("T");
                int iColChiPhiQuanLyPhanBo = HTKKFile.ColumnLettersToIndex("R");
                int iColChiPhiLai = HTKKFile.ColumnLettersToIndex("V");
                int iColCuocCungCapHangHoaDIchVu = HTKKFile.ColumnLettersToIndex("AA");
                int iColNuocCondiaKhongHopTacThue = HTKKFile.ColumnLettersToIndex("BB");
                int iColTyLeVon = HTKKFile.ColumnLettersToIndex("AV");
                int iColChenhLechChiPhiPhatSinh = HTKKFile.ColumnLettersToIndex("AX");
                int iColTenTinhThanhNuoc = HTKKFile.ColumnLettersToIndex("AY");
                int iColMaSoThueNguoiGiaoDich = HTKKFile.ColumnLettersToIndex("E");
                int iColSheetInx = HTKKFile.ColumnLettersToIndex("AU");
                int iColLoaiHinhGiaoDich = HTKKFile.ColumnLettersToIndex("AM");
                int iColTroGiaGiaoDich = HTKKFile.ColumnLettersToIndex("AN");

                // Read once, before any branch runs, so every branch below sees the type code as
                // it was when the edit arrived.
                string sLoai = winSheetPL03_8a.Cells[(int)iRow - 1, iColSheetInx - 1].Text.Trim();
                // For type 01 rows, an edit to column E fills column P with the header's tax code
                // and locks P. It then reapplies the province and lock rules using the header's
                // tax office codes.
                if (sLoai == "01" && iCol == iColMaSoThueNguoiGiaoDich)
                {
                    winSheetPL03_8a.Cells[(int)iRow - 1, iColMSTNguoiGiaoDichLkKhauTru - 1].Value = TTinChung.mst;
                    GeneralFunctions.LockUnLockCol(winSheetPL03_8a, (int)iRow, iColMSTNguoiGiaoDichLkKhauTru, true, false);
                    // Gets the two tax office codes, the column numbers of R, AV, T and BB, and
                    // the edited row number.
                    ThayDoiTinhTheoCQTDangBang(TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy,
                                                winSheetPL03_8a, sheetInfo_8a, iColChiPhiQuanLyPhanBo, iColTyLeVon,
                                                iColTenNguoiGiaoDich, iColNuocCondiaKhongHopTacThue, (int)iRow, false);
                    SetLockUnlockBang_P_03_8A(winSheetPL03_8a, sheetInfo_8a, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                }
                // Rows of any other type, including empty, get P, R, T and AA passed with false
                // and true after a column E edit.
                if (sLoai != "01")
                {
                    if (iCol == iColMaSoThueNguoiGiaoDich)
                    {
                        GeneralFunctions.LockUnLockCol(winSheetPL03_8a, (int)iRow, iColMSTNguoiGiaoDichLkKhauTru, false, true);
                        GeneralFunctions.LockUnLockCol(winSheetPL03_8a, (int)iRow, iColChiPhiQuanLyPhanBo, false, true);
                        GeneralFunctions.LockUnLockCol(winSheetPL03_8a, (int)iRow, iColTenNguoiGiaoDich, false, true);
                        GeneralFunctions.LockUnLockCol(winSheetPL03_8a, (int)iRow, iColCuocCungCapHangHoaDIchVu, false, true);
                    }
                }
                if (iCol == iColChiPhiQuanLyPhanBo)
                {
                    HTKKCMCTTinChungInfo tThongTinCty = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                }
                // Both recalculations read sheet info 0 from the _ToKhaiInfo field, not from the
                // ToKhaiInfo argument.
                if (iCol == iColTroGiaGiaoDich)
                {
                    TinhCtG4_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }
                if (iCol == iColLoaiHinhGiaoDich)
                {
                    TinhCtG3_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }
                // Type 04 rows first pass through the non-01 block, which calls P with false and
                // true. This later call with true and true is the one that takes effect last for
                // P.
                if (sLoai == "04")
                {
                    if (iCol == iColMaSoThueNguoiGiaoDich)
                    {
                        GeneralFunctions.LockUnLockCol(winSheetPL03_8a, (int)iRow, iColMSTNguoiGiaoDichLkKhauTru, true, true);
                    }
                }
                // Runs for every column E edit, whatever the type code. For type 01 rows it is
                // therefore the second call to the table-wide lock routine.
                if (iCol == iColMaSoThueNguoiGiaoDich)
                    SetLockUnlockBang_P_03_8A(winSheetPL03_8a, sheetInfo_8a, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

            }
            catch (Exception ex)
            {
                // Logs the exception and returns without rethrowing, so the caller sees no error.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region [PL03_8B]
        /// <summary>
        /// Edit handler for PL03_8B. It resets dependent child rows for three source columns, keeps
        /// per-table totals of column AI, flags duplicate type-01 rows and reindexes the table
        /// after a tax code edit.
        /// </summary>
        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo,
                                    Int64 iRow, Int64 iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo_8b = ToKhaiInfo.SheetInfos[idxPL03_8b];
                SheetView winSheetPL03_8b = winFpSpread.Sheets[idxPL03_8b];

                int iColMST = HTKKFile.ColumnLettersToIndex("E");
                int iColTyLeVon = HTKKFile.ColumnLettersToIndex("F");
                int iColThuNhapTuDauTuVonVaoBDS = HTKKFile.ColumnLettersToIndex("P");
                int iColMaSo = HTKKFile.ColumnLettersToIndex("S");
                int iColTenTinhThanhNuoc = HTKKFile.ColumnLettersToIndex("AW");
                int iColNhomLoaiThuNhap = HTKKFile.ColumnLettersToIndex("R");
                int iColLoaiHinhGiaoDich = HTKKFile.ColumnLettersToIndex("AV");
                int iColDongTien = HTKKFile.ColumnLettersToIndex("V");
                int iColThuNhapThuDuoc = HTKKFile.ColumnLettersToIndex("AX");
                int iColSoLuongChuyenNhuongChuanChi = HTKKFile.ColumnLettersToIndex("AA");
                int iColThuNhapTheoDieuUo = HTKKFile.ColumnLettersToIndex("AY");
                int iColGiaTriChuyenNhuong = HTKKFile.ColumnLettersToIndex("AF");
                int iColMienGiam = HTKKFile.ColumnLettersToIndex("AI");
                int iColThuNhapNhanDuocUoNuocKhac = HTKKFile.ColumnLettersToIndex("AM");
                int iColThueTNNPhatSinhUoNuocNgoai = HTKKFile.ColumnLettersToIndex("BI");
                int iColMienGiamTheoThueNuocNgoai = HTKKFile.ColumnLettersToIndex("AP");
                int iColThuNhapChiuThueTrongKyTinh =  HTKKFile.ColumnLettersToIndex("BJ");
                int iColSheetInx = HTKKFile.ColumnLettersToIndex("AU");
                int iColCtBOSungTNChuyenNhuong = HTKKFile.ColumnLettersToIndex("BB");
                int iColCtBoSungMienGiam = HTKKFile.ColumnLettersToIndex("BC");
                int iColCtBoSungThueTNNPNUNK = HTKKFile.ColumnLettersToIndex("BD");
                int iColThueTNNDuocKhauTru = HTKKFile.ColumnLettersToIndex("BE");
                int iColThueTNNKhongduocKT = HTKKFile.ColumnLettersToIndex("BF");
                int iColThuNhapDuocMienThue = HTKKFile.ColumnLettersToIndex("BG");
                int iColThueTNPhaiNopVoiVonGopVaoCo = HTKKFile.ColumnLettersToIndex("AZ");
                int iColThueTNPhaiNopCacUoNuocKhac = HTKKFile.ColumnLettersToIndex("BA");

                int[] index_26_7 = GeneralFunctions.ArrayCellId("AU_7");
                int[] index_26_8 = GeneralFunctions.ArrayCellId("AU_8");

                // Fixed position: Cells row 72, column E of the last sheet in the workbook. The
                // trimmed text is only passed on to the pink highlighting call below.
                string ngaydauky = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[72, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // These three SetLaiDongCon calls pair a source column with a supplement column:
                // AF with BB, P with BC and F with BD. An edit in column E triggers all three.
                if (iCol == iColMST || iCol == iColGiaTriChuyenNhuong)
                {
                    GeneralFunctions.SetLaiDongCon(winSheetPL03_8b, sheetInfo_8b, -1, -1, iColGiaTriChuyenNhuong, iColCtBOSungTNChuyenNhuong, 0);
                }
                if (iCol == iColMST || iCol == iColThuNhapTuDauTuVonVaoBDS)
                {
                    GeneralFunctions.SetLaiDongCon(winSheetPL03_8b, sheetInfo_8b, -1, -1, iColThuNhapTuDauTuVonVaoBDS, iColCtBoSungMienGiam, 0);
                }
                if (iCol == iColMST || iCol == iColTyLeVon)
                {
                    GeneralFunctions.SetLaiDongCon(winSheetPL03_8b, sheetInfo_8b, -1, -1, iColTyLeVon, iColCtBoSungThueTNNPNUNK, 0);
                }
                if (iCol == iColGiaTriChuyenNhuong || iCol == iColMienGiam)
                {
                    // Each table in the sheet gets its column AI total recomputed, not just the
                    // table that holds the edited row.
                    foreach (HTKKCMCTableInfo tableInfo in sheetInfo_8b.Tables)
                    {
                        int iRows_Min = tableInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                        int intCellStart = tableInfo.Location.DataLocationTemplateRowStart;
                        double dThanhTien = GeneralFunctions.CalculateColSumTable(winSheetPL03_8b, tableInfo, iColMienGiam);
                        // DataLocationTemplateRowStart uses the one-higher numbering, so minus two
                        // is the row just above the first data row. Example: data starting at 20
                        // puts the total in Cells row 18, which is row 19 in that numbering.
                        winSheetPL03_8b.Cells[intCellStart - 2, iColMienGiam - 1].Value = dThanhTien;
                    }
                }

                // Runs on every edit, before any column check. The table found here is the one
                // that the duplicate check and the reindexing work on.
                int iIndexTableHere = GeneralFunctions.DetectIndexOfTable(sheetInfo_8b, (int)iRow);
                List<int> lstRowChoose = GeneralFunctions.GetRowIndexInSViewByCompare(winSheetPL03_8b, sheetInfo_8b.Tables[iIndexTableHere], iColSheetInx, "01");
                if (iCol == iColMST)
                {
                    // More than one row in the table matching "01" in column AU marks the edited
                    // tax code cell pink. A single match leaves it unchanged.
                    if (lstRowChoose.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(winSheetPL03_8b, (int)iRow - 1, iColMST - 1, ngaydauky, 0);
                    }
                }

                if (iCol == iColMST)
                    SetLockUnlockBang_P_03_8B(winSheetPL03_8b, sheetInfo_8b, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

                // Reindexing comes after the lock rules, and both happen only for column E edits.
                if (iCol == iColMST)
                    GeneralFunctions.fpSpReindexingTableTemplate(winSheetPL03_8b, sheetInfo_8b.Tables[iIndexTableHere]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region [PL03_8C]
        /// <summary>
        /// Edit handler for PL03_8C. It copies initial cost from AR into V, recomputes sheet-0
        /// indicators for edits in Z and AA, sets the lock on column J by type code and recomputes
        /// per-province totals.
        /// </summary>
        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo,
                                    Int64 iRow, Int64 iCol)
        {


            try
            {
                HTKKCMCSheetInfo sheetInfo_8c = ToKhaiInfo.SheetInfos[idxPL03_8c];
                SheetView winSheetPL03_8c = winFpSpread.Sheets[idxPL03_8c];

                int iColTenToChuc = HTKKFile.ColumnLettersToIndex("C");
                int[] index16 = GeneralFunctions.ArrayCellId("J_16");
                int[] index40 = GeneralFunctions.ArrayCellId("J_40");
                int iColSheetInx = HTKKFile.ColumnLettersToIndex("AP");
                int colkhongdkh = HTKKFile.ColumnLettersToIndex("J");
                int iColChiPhi = HTKKFile.ColumnLettersToIndex("M");
                int iColTylephanbo = HTKKFile.ColumnLettersToIndex("AI");
                int iColTrichKH = HTKKFile.ColumnLettersToIndex("R");
                int iColDoanhThu = HTKKFile.ColumnLettersToIndex("AK");
                int iColInterName = HTKKFile.ColumnLettersToIndex("T");
                int iColCodeInterName = HTKKFile.ColumnLettersToIndex("AL");
                // Column C, the same column as iColTenToChuc.
                int iColMST = HTKKFile.ColumnLettersToIndex("C");
                int iColLoaiGiaoDich = HTKKFile.ColumnLettersToIndex("AL");
                int iColCp = HTKKFile.ColumnLettersToIndex("U");
                int iColChenhLecgi = HTKKFile.ColumnLettersToIndex("V");
                int iColCpBanDau = HTKKFile.ColumnLettersToIndex("AR");
                int iColQg = HTKKFile.ColumnLettersToIndex("Y");
                int iColTreGiaGi = HTKKFile.ColumnLettersToIndex("Z");
                int colan = HTKKFile.ColumnLettersToIndex("AA");
                int iColChiPhiNgoaiBang = HTKKFile.ColumnLettersToIndex("AB");
                int ChenhLecho = HTKKFile.ColumnLettersToIndex("AC");
                

                // Editing column U copies the value of column AR in the same row into column V.
                if (iCol == iColCp) winSheetPL03_8c.Cells[(int)iRow - 1, iColChenhLecgi - 1].Value = winSheetPL03_8c.Cells[(int)iRow - 1, iColCpBanDau - 1].Value;

                // ArrayCellId gives the cell's row in Cells numbering at index 1, so adding one
                // matches iRow. When the J_40 cell changes, every row of the first table gets V
                // refreshed from AR.
                if (iRow == index40[1] + 1)
                {
                    var tablep3in16 = sheetInfo_8c.Tables[0];
                    int rowFirst = tablep3in16.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tablep3in16.RowsValues.Count; i++)
                    {
                        // RowsValues.Count sets how many rows are copied. An empty table copies
                        // none.
                        winSheetPL03_8c.Cells[rowFirst + i - 1, iColChenhLecgi - 1].Value = winSheetPL03_8c.Cells[rowFirst + i - 1, iColCpBanDau - 1].Value;
                    }
                }
                if (iCol == iColTreGiaGi) TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                if (iCol == colan) TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                #region[locking]
                
                
                // Type code from column AP of the edited row. It is read after the value copies
                // above, but those copies never write to AP.
                string sSheet3 = winSheetPL03_8c.Cells[(int)iRow - 1, iColSheetInx - 1].Text.Trim();
                if (iCol == iColMST)
                {
                    // Type 03 rows lock column J with true and true. Every other code, including
                    // empty, passes false and false.
                    if (sSheet3 == "03") GeneralFunctions.LockUnLockCol(winSheetPL03_8c, (int)iRow, colkhongdkh, true, true);
                    else GeneralFunctions.LockUnLockCol(winSheetPL03_8c, (int)iRow, colkhongdkh, false, false);
                }
                #endregion

                // An edit to the J_16 or J_40 cell passes -1 instead of the column number. Any
                // other edit passes the edited column.
                if (iRow == index16[1] + 1 || iRow == index40[1] + 1) TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
                else TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, (int)iCol);

                #region [khóa mở]
               
                // The table-wide lock rules run last, and only after a tax code edit in column C.
                if(iCol == iColMST)
                    SetLockUnlockBang_P_03_8C(winSheetPL03_8c, sheetInfo_8c, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region [PL03_9]
        /// <summary>
        /// Edit handler for PL03_9. Only edits in columns AF, AI and AM do anything: they rebuild
        /// indicator G5 on sheet 0.
        /// </summary>
        public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo,
                                    Int64 iRow, Int64 iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo_1_5 = ToKhaiInfo.SheetInfos[idxPL03_9];
                SheetView winSheetPL03_9 = winFpSpread.Sheets[idxPL03_9];

                int iColTenDonVi = HTKKFile.ColumnLettersToIndex("R");
                int iColDiaChi = HTKKFile.ColumnLettersToIndex("V");
                int iColMaNuoc = HTKKFile.ColumnLettersToIndex("AA");
                int iColMaSoThue = HTKKFile.ColumnLettersToIndex("AV");
                int iColCPNgoaiBang = HTKKFile.ColumnLettersToIndex("AX");
                int iColChenhLech = HTKKFile.ColumnLettersToIndex("AY");
                int iColTyLePhanBo = HTKKFile.ColumnLettersToIndex("AF");
                int iColChiPhi = HTKKFile.ColumnLettersToIndex("AI");
                int iColTrichKhauHao = HTKKFile.ColumnLettersToIndex("AM");
               

                // Indicator G5 is rebuilt from sheet 0 and sheet info 0 of the _ToKhaiInfo field,
                // not from the ToKhaiInfo argument.
                if (iCol == iColTyLePhanBo || iCol == iColChiPhi || iCol == iColTrichKhauHao)
                {
                    TongHopCtG5_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
