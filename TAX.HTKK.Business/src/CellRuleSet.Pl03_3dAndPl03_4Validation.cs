/*
 * Validates two appendix sheets of a tax declaration shown in a FarPoint Spread workbook: for each
 * problem cell it marks the cell pink with a message text and raises the sheet's error level, then
 * colours that sheet's tab by the final level. checkPL3_3D walks every table of the PL03_3d sheet:
 * first it checks the header cells of each table, then each data row. checkPL3_4 checks that three
 * columns of every data row on the PL03_4 sheet are filled. Both methods start from the level
 * already stored in levelWarning for their sheet but do not write the new level back. Any
 * exception is logged and ends that method's checks.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region Kiểm tra chi tiết
        /// <summary>
        /// Marks every rule this sheet breaks and does not stop at the first one, so one run can
        /// flag many cells. Template coordinates and ColumnLettersToIndex results are one-based
        /// here, which is why almost every cell access subtracts 1.
        /// </summary>
        private void checkPL3_3D(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Levels used below: 2 turns the tab pink, 1 yellow, and anything else white. This
                // code only ever sets 2, so level 1 can come only from the value already stored in
                // levelWarning.
                int levelSheet = 0;
                // If the sheet has no entry, TryGetValue leaves levelSheet at 0. The sheet then
                // stays white unless a check below fails.
                levelWarning.TryGetValue(idxPL03_3d, out levelSheet);
                var sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3d];
                // Returning here also skips the tab colouring, so the tab keeps whatever colour it
                // had before.
                if (sheetInfo == null) return;
                SheetView sheetTienPhat = winFpSpread.Sheets[idxPL03_3d];
                // The message texts come from fixed rows of column E on the last sheet of the
                // workbook, not from the sheet being checked. Moving those rows changes which text
                // appears on a marked cell.
                var cell_ma_uu_dai_ndn = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var cell_ma_co_quan_thue_so = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // These texts are looked up through the cell ids passed to GetMessage on the sheet
                // being checked. Some are shown for checks that their variable names do not
                // suggest; for example, the E_214 text is used for the duplicate check.
                var sMaSoThue = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_205"));
                var sKyTinhThuNhapMienThue = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var sKyTinhGiamThue = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[173, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var sErrKyKhauTruGiamThue = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[176, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var sErrKyKhauTruGiamThueSo = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[177, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var sThangMienThue = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[178, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var sMaUuDai = sheetTienPhat.FpSpread.Sheets[sheetTienPhat.FpSpread.Sheets.Count - 1].Cells[152, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var sErrUuDaiKhacTinh = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_30"));
                var sErrUuDaiMaSai1 = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_65"));
                var sErrUuDaiMaSai2 = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_66"));
                var sErrUuDaiMaSai3 = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_74"));
                var sErrBatNhapLieu = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_215"));
                var sErrUuDaiBatNhap = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_75"));
                var sErrUuDaiBatNhapData10A = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_76"));
                var sErrUuDaiKhongDuocLonHonNamHienTai = HTKKFile.GetMessage(sheetTienPhat, GeneralFunctions.ArrayCellId("E_214"));

                // These are one-based column numbers for the per-row checks. Each use subtracts 1,
                // except the column passed to CheckKhongDuocLonHonNamHienTai.
                var col_row_Floor = HTKKFile.ColumnLettersToIndex("D");
                var col_row_mst = HTKKFile.ColumnLettersToIndex("F");
                var col_row_end = HTKKFile.ColumnLettersToIndex("I");
                var col_row_quyetdinh = HTKKFile.ColumnLettersToIndex("K");
                var col_row_namhientai = HTKKFile.ColumnLettersToIndex("AG");
                var col_row_nammiengiam = HTKKFile.ColumnLettersToIndex("AQ");
                var col_row_nam3d = HTKKFile.ColumnLettersToIndex("O");
                var col_row_namuudai = HTKKFile.ColumnLettersToIndex("BA");
                if (sheetInfo != null)
                {

                    // Declared once for the whole sheet, so it holds the joined keys of every
                    // table visited so far.
                    List<string> lstError10A = new List<string>();
                    for (var b = 0; b < sheetInfo.Tables.Count; b++)
                    {
                        var tBien = sheetInfo.Tables[b];                        
                        // This is the zero-based row of the first data row; data row n of this
                        // table is FirstRow + n.
                        var FirstRow = tBien.Location.DataLocationTemplateRowStart - 1;
                        string[] vR = new string[tBien.RowsInfo.Cells.Count];
                        // List.Find returns null when no header cell has the path. The first
                        // dereference of a missing cell then throws, and the catch at the end
                        // stops all remaining checks for the sheet.
                        var ct10a_quyet_dinh = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("uuDai_ten"));
                        var ct10a_quyet_dinh_ma = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("uuDai_ma"));
                        var ma_co_quan_thue_dai_dien = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("pathCucThue23"));
                        var ma_co_quan_thue_dai_dien_ma = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("pathMaCucThue23"));
                        var tchu_quan_nn = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct10a_ten"));
                        var tchu_quan_nn_ma = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct10a_ma"));
                        var btu_mst = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct09c_ten"));
                        var btu_nam = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct09c_ma"));
                        var btu_ngd = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct09b_ten"));
                        var btu_ngd_nam = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct09b_ma"));
                        var btu_ndn = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct09a_ten"));
                        var btu_ndn_nam = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct09a_ma"));
                        var ndung_ct10 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct10"));
                        var ndung_ct11 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct11"));
                        var ndung_ct12 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct12"));
                        var ndung_ct14 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct14"));
                        var ndung_ct15 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct15"));
                        var ndung_ct17 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct17"));
                        var ndung_ct18 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("ct18"));
                        var ndung_ct19_tab1 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("dn_chuyenGiao"));
                        var ndung_ct19_tab2 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("dn_khoaHocCN"));
                        var ndung_ct19_tab12 = tBien.Header.StaticCells.Find((cell) => cell.Path.Equals("noiCap"));


                        // Runs before any cell in the range between the dn_chuyenGiao and ct18
                        // rows is marked by the checks below.
                        Reset1KhoangLienTiep(sheetTienPhat, tBien, ndung_ct19_tab1.CellTemplate.RowIndex, ndung_ct18.CellTemplate.RowIndex);
                        // Each header cell that a check below can mark is passed to RemoveValidate
                        // first, before any new marking.
                        HTKKFile.RemoveValidate(sheetTienPhat, ma_co_quan_thue_dai_dien.CellTemplate.RowIndex - 1, ma_co_quan_thue_dai_dien.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, tchu_quan_nn.CellTemplate.RowIndex - 1, tchu_quan_nn.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, ndung_ct17.CellTemplate.RowIndex - 1, ndung_ct17.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, ndung_ct18.CellTemplate.RowIndex - 1, ndung_ct18.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, ct10a_quyet_dinh.CellTemplate.RowIndex - 1, ct10a_quyet_dinh.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, btu_mst.CellTemplate.RowIndex - 1, btu_mst.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, btu_ngd.CellTemplate.RowIndex - 1, btu_ngd.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetTienPhat, btu_ndn.CellTemplate.RowIndex - 1, btu_ndn.CellTemplate.ColIndex - 1, false);

                        //KIEM TRA XEM DONG BB 10A XEM CO TRUNG KHÔNG
                        var val1 = sheetTienPhat.Cells[ma_co_quan_thue_dai_dien_ma.CellTemplate.RowIndex - 1, ma_co_quan_thue_dai_dien_ma.CellTemplate.ColIndex - 1].Text;
                        // The key joins the two code cells with no separator; for example, "01"
                        // and "7" give "017".
                        var val2 = sheetTienPhat.Cells[tchu_quan_nn_ma.CellTemplate.RowIndex - 1, tchu_quan_nn_ma.CellTemplate.ColIndex - 1].Text;
                        var rval = val1 + val2;
                        // The list is created outside the table loop, so a duplicate is detected
                        // across every table on the sheet. The first occurrence is never marked,
                        // only the later ones. An empty key is not compared.
                        if (!string.IsNullOrEmpty(rval) && lstError10A.Contains(rval))
                        {
                            // Only the two name cells are marked, not the code cells that make up
                            // the key.
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ma_co_quan_thue_dai_dien.CellTemplate.RowIndex - 1, ma_co_quan_thue_dai_dien.CellTemplate.ColIndex - 1, sErrUuDaiKhongDuocLonHonNamHienTai, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, tchu_quan_nn.CellTemplate.RowIndex - 1, tchu_quan_nn.CellTemplate.ColIndex - 1, sErrUuDaiKhongDuocLonHonNamHienTai, 0);
                            levelSheet = 2;
                        }
                        else
                        {
                            // Empty keys are added too, but the IsNullOrEmpty test above means
                            // they are never matched.
                            lstError10A.Add(rval);
                        }

                        //KIEM TRA XEM THU NHAP CHUYEN GIAO VA THU NHAP DOANH NGHIEP KHOA HOC CONG NGHE
                        var val_ketQua_chuyenGiao = Convert.ToBoolean(sheetTienPhat.Cells[ndung_ct19_tab1.CellTemplate.RowIndex - 1, ndung_ct19_tab1.CellTemplate.ColIndex - 1].Value);
                        // Convert.ToBoolean turns an empty (null) value into false. A text other
                        // than a boolean form would throw and end the check through the catch.
                        var val_doanhNghiep_khoaHoc = Convert.ToBoolean(sheetTienPhat.Cells[ndung_ct19_tab2.CellTemplate.RowIndex - 1, ndung_ct19_tab2.CellTemplate.ColIndex - 1].Value);
                        // At least one of the two boxes must be ticked. If neither is, both boxes
                        // are marked with the same text.
                        if (!val_ketQua_chuyenGiao && !val_doanhNghiep_khoaHoc)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ndung_ct19_tab1.CellTemplate.RowIndex - 1, ndung_ct19_tab1.CellTemplate.ColIndex - 1, sThangMienThue, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ndung_ct19_tab2.CellTemplate.RowIndex - 1, ndung_ct19_tab2.CellTemplate.ColIndex - 1, sThangMienThue, 0);
                            levelSheet = 2;
                        }

                        // The rows between the ct12 and ct14 cells are checked only when the
                        // transfer box is ticked.
                        if (val_ketQua_chuyenGiao)
                        {
                            // A return value greater than 0 is treated as a failure; how that
                            // helper marks cells is up to it.
                            var retVal = CheckTrong1KhoangGiaTriBatNhap(sheetTienPhat, tBien, ndung_ct12.CellTemplate.RowIndex, ndung_ct14.CellTemplate.RowIndex);
                            if (retVal > 0)
                            {
                                levelSheet = 2;
                            }
                        }

                        if (val_doanhNghiep_khoaHoc)
                        {
                            // Both row bounds are shifted by one, so this range starts below the
                            // dn_khoaHocCN row.
                            var retVal = CheckTrong1KhoangGiaTriBatNhap(sheetTienPhat, tBien, ndung_ct19_tab2.CellTemplate.RowIndex + 1, ndung_ct19_tab12.CellTemplate.RowIndex + 1);
                            if (retVal > 0)
                            {
                                levelSheet = 2;
                            }
                            // The science-enterprise case also checks the range from the ct15 row
                            // to the ct18 row.
                            retVal = CheckTrong1KhoangGiaTriBatNhap(sheetTienPhat, tBien, ndung_ct15.CellTemplate.RowIndex, ndung_ct18.CellTemplate.RowIndex);
                            if (retVal > 0)
                            {
                                levelSheet = 2;
                            }
                        }





                        //KIEM TRA THU NHAP TRUOC MIEN THUE >= THU NHAP SAU MIEN THUE
                        var val_ct14 = Convert.ToDouble(sheetTienPhat.Cells[ndung_ct12.CellTemplate.RowIndex - 1, ndung_ct12.CellTemplate.ColIndex - 1].Value);
                        // The first value is read from the ct12 cell and the second from the ct14
                        // cell, despite the variable names. An empty value converts to 0.
                        var val_ct15 = Convert.ToDouble(sheetTienPhat.Cells[ndung_ct14.CellTemplate.RowIndex - 1, ndung_ct14.CellTemplate.ColIndex - 1].Value);
                        // The check is skipped when either value is 0. For example, 500 and 500 is
                        // flagged because the second value is not lower, while 500 and 0 passes.
                        if (val_ct14 != 0 && val_ct15 != 0 && val_ct15 >= val_ct14)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ndung_ct14.CellTemplate.RowIndex - 1, ndung_ct14.CellTemplate.ColIndex - 1, sErrKyKhauTruGiamThue, 0);
                            levelSheet = 2;
                        }

                        //KIEM TRA TY LE CHUYEN GIAO CONG NGHE
                        var val_t16 = Convert.ToDouble(sheetTienPhat.Cells[ndung_ct17.CellTemplate.RowIndex - 1, ndung_ct17.CellTemplate.ColIndex - 1].Value);
                        // Only the upper bound is checked: 100 passes and 100.5 fails, and a
                        // negative value is not flagged.
                        if (val_t16 > 100)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ndung_ct17.CellTemplate.RowIndex - 1, ndung_ct17.CellTemplate.ColIndex - 1, sErrKyKhauTruGiamThueSo, 0);
                            levelSheet = 2;
                        }

                        //KIEM TRA TY LE KE TU KHI DAU TU NAM DAU TIEN DEN CUOI THUC HIEN DAU TU
                        var val_t17 = sheetTienPhat.Cells[ndung_ct18.CellTemplate.RowIndex - 1, ndung_ct18.CellTemplate.ColIndex - 1].Text.Trim();
                        // An empty cell is allowed; only non-empty text that IsNumeric rejects is
                        // marked.
                        if (!string.IsNullOrEmpty(val_t17) && !GeneralFunctions.IsNumeric(val_t17))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ndung_ct18.CellTemplate.RowIndex - 1, ndung_ct18.CellTemplate.ColIndex - 1, sMaUuDai, 0);
                            levelSheet = 2;
                        }


                        //KIEM TRA MA BB 10A MA QUYET DINH VA MA UU DAI
                        var val_c10a_quyet_dinh = sheetTienPhat.Cells[ct10a_quyet_dinh_ma.CellTemplate.RowIndex - 1, ct10a_quyet_dinh_ma.CellTemplate.ColIndex - 1].Text;
                        // The code cell (uuDai_ma) feeds val_c10a_quyet_dinh and the name cell
                        // (uuDai_ten) feeds val_c10a_uu_dai. Both are needed, but only the name
                        // cell is marked when either is missing.
                        var val_c10a_uu_dai = sheetTienPhat.Cells[ct10a_quyet_dinh.CellTemplate.RowIndex - 1, ct10a_quyet_dinh.CellTemplate.ColIndex - 1].Text;

                        if (string.IsNullOrEmpty(val_c10a_quyet_dinh) || string.IsNullOrEmpty(val_c10a_uu_dai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, ct10a_quyet_dinh.CellTemplate.RowIndex - 1, ct10a_quyet_dinh.CellTemplate.ColIndex - 1, cell_ma_uu_dai_ndn, 0);
                            levelSheet = 2;
                        }

                        //Neu la uu dai khac tinh
                        if (val_c10a_quyet_dinh == UU_DAI_KHAC_TINH)
                        {
                            // Each helper returns true when it finds a problem, and that raises
                            // the level. The two helper checks below run independently of each
                            // other.
                            if (CheckBatNhapCQT(sheetTienPhat, ma_co_quan_thue_dai_dien, ma_co_quan_thue_dai_dien_ma, tchu_quan_nn, tchu_quan_nn_ma))
                            {
                                levelSheet = 2;
                            }

                            // Compares the representative tax office cells against the office code
                            // held in TTinChung.maCQTCapCuc.
                            if (CheckCQTKhac_TSC(sheetTienPhat, TTinChung.maCQTCapCuc, ma_co_quan_thue_dai_dien, ma_co_quan_thue_dai_dien_ma))
                            {
                                levelSheet = 2;
                            }
                        }


                        //Neu co chon uu dai khac tinh
                        if (val_c10a_quyet_dinh == UU_DAI_KHAC_TINH)
                        {
                            // Runs under the same condition as the block above. The three ten/ma
                            // cell pairs are handed over as a group.
                            if (CheckBatNhapTinh(sheetTienPhat, btu_mst, btu_nam, btu_ngd, btu_ngd_nam, btu_ndn, btu_ndn_nam))
                            {
                                levelSheet = 2;
                            }
                        }

                        // Iterates over the stored data rows of this table. The row checks use the
                        // header values read above, so every row in a table is judged against the
                        // same two ticked boxes and the same code.
                        for (var row = 0; row < tBien.RowsValues.Count; row++)
                        {
                            // Every row cell that can be marked below is passed to RemoveValidate
                            // first; the D, F, K, O, AG and AQ columns are handled this way.
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_Floor - 1, false);
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_mst - 1, false);
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_end - 1, false);
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_quyetdinh - 1, false);
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_nam3d - 1, false);
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_namhientai - 1, false);
                            HTKKFile.RemoveValidate(sheetTienPhat, FirstRow + row, col_row_nammiengiam - 1, false);

                            // Text values are trimmed, so a cell holding only spaces counts as
                            // empty.
                            var val_col_nam3d = sheetTienPhat.Cells[FirstRow + row, col_row_nam3d - 1].Text.Trim();
                            var val_col_floor = sheetTienPhat.Cells[FirstRow + row, col_row_Floor - 1].Text.Trim();
                            var val_col_mst = sheetTienPhat.Cells[FirstRow + row, col_row_mst - 1].Text.Trim();
                            var val_col_end = sheetTienPhat.Cells[FirstRow + row, col_row_end - 1].Text.Trim();
                            var val_col_quyetdinh = sheetTienPhat.Cells[FirstRow + row, col_row_quyetdinh - 1].Text.Trim();

                            // An empty value converts to 0, while text that is not an integer
                            // throws and ends the check through the catch. With AG at 2023 and AQ
                            // at 2024 the AQ cell is marked; with AQ empty (0) it is not.
                            var col_row_namhientai_333 = Convert.ToInt32(sheetTienPhat.Cells[FirstRow + row, col_row_namhientai - 1].Value);
                            var col_row_nammiengiam_333 = Convert.ToInt32(sheetTienPhat.Cells[FirstRow + row, col_row_nammiengiam - 1].Value);

                            // Only a non-empty O cell is checked, and only for science
                            // enterprises.
                            if (val_doanhNghiep_khoaHoc && !string.IsNullOrEmpty(val_col_nam3d))
                            {
                                // This helper is given a one-based row and column, unlike the
                                // zero-based SetNodeBackGroundPink calls around it.
                                if (CheckKhongDuocLonHonNamHienTai(sheetTienPhat, FirstRow + row + 1, col_row_nam3d))
                                {
                                    levelSheet = 2;
                                }
                            }

                            //Validate check năm giảm thuế không được lớn hơn năm hiện tại
                            if (col_row_namhientai_333 < col_row_nammiengiam_333)
                            {
                                // Only the AQ cell is marked, with the text read from row 173 of
                                // column E on the last sheet.
                                HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_nammiengiam - 1, sKyTinhGiamThue, 0);
                                levelSheet = 2;
                            }

                            // For science enterprises, column D must be filled on every data row.
                            if (val_doanhNghiep_khoaHoc && string.IsNullOrEmpty(val_col_floor))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_Floor - 1, cell_ma_uu_dai_ndn, 0);
                                levelSheet = 2;
                            }

                            // An empty tax code column is not checked at all.
                            if (!string.IsNullOrEmpty(val_col_mst))
                            {
                                // When the code is not UU_DAI_KHAC_TINH, the value only has to
                                // pass CheckMaSoThue. Otherwise its length decides which rule
                                // applies.
                                if (!string.IsNullOrEmpty(val_col_mst) && val_c10a_quyet_dinh != UU_DAI_KHAC_TINH)
                                {
                                    //Kiem tra cac ma cac truong hop thue khac nhau
                                    if (!ValidateBase.CheckMaSoThue(val_col_mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_mst - 1, sMaSoThue, 0);
                                        levelSheet = 2;
                                    }
                                }
                                else
                                {

                                    // In the UU_DAI_KHAC_TINH case, a value of length 5 must pass
                                    // CheckMaSoThue5So.
                                    if (val_col_mst.Length == 5) //Neu ma la 5 chu so
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(val_col_mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_mst - 1, sErrUuDaiMaSai2, 0);
                                            levelSheet = 2;
                                        }
                                    }
                                    else if (val_col_mst.Length == 13 || val_col_mst.Length == 14) //Neu ma có 13 hoặc 14 chữ số
                                    {
                                        // A value of length 13 or 14 must pass CheckMaSoThue, and
                                        // its first 10 characters must equal the first 10 of
                                        // TTinChung.mst. If TTinChung.mst is shorter than 10
                                        // characters, Substring throws and the catch ends the
                                        // check.
                                        if (!ValidateBase.CheckMaSoThue(val_col_mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_mst - 1, sErrUuDaiKhacTinh, 0);
                                            levelSheet = 2;
                                        }
                                        else if (val_col_mst.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_mst - 1, sErrUuDaiMaSai3, 0);
                                            levelSheet = 2;
                                        }
                                    }
                                    else
                                    {
                                        // Any other length is marked; for example, a 10-character
                                        // value in the UU_DAI_KHAC_TINH case gets the E_65 text.
                                        HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_mst - 1, sErrUuDaiMaSai1, 0);
                                        levelSheet = 2;
                                    }
                                }
                            }

                            //Kiem tra đầu ngày BB quyet dinh
                            if (val_doanhNghiep_khoaHoc && string.IsNullOrEmpty(val_col_quyetdinh))
                            {
                                // For science enterprises, column K must be filled on every data
                                // row.
                                HTKKFile.SetNodeBackGroundPink(sheetTienPhat, FirstRow + row, col_row_quyetdinh - 1, cell_ma_uu_dai_ndn, 0);
                                levelSheet = 2;
                            }
                        }
                    }
                }
                // The tab colour reflects the level reached after all tables and rows have been
                // checked.
                if (levelSheet == 2)
                    winFpSpread.TabStrip[idxPL03_3d].BackColor = Color.Pink;
                else if (levelSheet == 1)
                    winFpSpread.TabStrip[idxPL03_3d].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3d].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logging replaces any error report. Cells marked before the exception stay
                // marked, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Requires three columns of each data row in the first table of PL03_4 to be filled, and
        /// marks each empty one pink with the same message.
        /// </summary>
        private void checkPL3_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelSheet = 0;
                // Starts from the level already stored for this sheet, so a level from an earlier
                // pass can keep the tab yellow or pink.
                levelWarning.TryGetValue(idxPL03_4, out levelSheet);
                SheetView sheetKQ = winFpSpread.Sheets[idxPL03_4];
                // A hidden sheet is skipped entirely, including its tab colouring.
                if (sheetKQ.Visible)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_4];
                    // Only the first table of the sheet is checked.
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int iFirstRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    String cellacol_row_hsh = "", cellacol_row_bcq = "", cellacol_row_ttu = "";
                    // The first element returned by ArrayCellId is used directly as the zero-based
                    // column index, without the -1 used in checkPL3_3D.
                    int colAcol_row_HSH = GeneralFunctions.ArrayCellId("E_27")[0];
                    int colAcol_row_BCQ = GeneralFunctions.ArrayCellId("O_27")[0];
                    int colAcol_row_TTU = GeneralFunctions.ArrayCellId("Q_27")[0];
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // The text is not trimmed here, so a cell holding only a space counts as
                        // filled.
                        cellacol_row_hsh = sheetKQ.Cells[iFirstRow + i, colAcol_row_HSH].Text;
                        cellacol_row_bcq = sheetKQ.Cells[iFirstRow + i, colAcol_row_BCQ].Text;
                        cellacol_row_ttu = sheetKQ.Cells[iFirstRow + i, colAcol_row_TTU].Text;

                        // All three cells of the row are passed to RemoveValidate before any of
                        // them can be marked.
                        HTKKFile.RemoveValidate(sheetKQ, iFirstRow + i, colAcol_row_HSH, false);
                        HTKKFile.RemoveValidate(sheetKQ, iFirstRow + i, colAcol_row_BCQ, false);
                        HTKKFile.RemoveValidate(sheetKQ, iFirstRow + i, colAcol_row_TTU, false);

                        // Each of the three columns is tested on its own, so one row can have up
                        // to three marked cells.
                        if (String.IsNullOrEmpty(cellacol_row_hsh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetKQ,
                                iFirstRow + i, colAcol_row_HSH,
                                HTKKFile.GetMessage(sheetKQ, GeneralFunctions.ArrayCellId("E_26")), 0);
                            levelSheet = 2;
                        }

                        if (String.IsNullOrEmpty(cellacol_row_bcq))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetKQ,
                                iFirstRow + i, colAcol_row_BCQ,
                                HTKKFile.GetMessage(sheetKQ, GeneralFunctions.ArrayCellId("E_26")), 0);
                            levelSheet = 2;
                        }

                        if (String.IsNullOrEmpty(cellacol_row_ttu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetKQ,
                                iFirstRow + i, colAcol_row_TTU,
                                HTKKFile.GetMessage(sheetKQ, GeneralFunctions.ArrayCellId("E_26")), 0);
                            levelSheet = 2;
                        }
                    }
                    // The tab colour is set only inside the visible-sheet branch, after all rows
                    // have been checked.
                    if (levelSheet == 2)
                        winFpSpread.TabStrip[idxPL03_4].BackColor = Color.Pink;
                    else if (levelSheet == 1)
                        winFpSpread.TabStrip[idxPL03_4].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_4].BackColor = Color.White;
                }

            }
            catch (Exception ex)
            {
                // An exception is logged here; rows already marked keep their marks and the tab
                // colour is left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
