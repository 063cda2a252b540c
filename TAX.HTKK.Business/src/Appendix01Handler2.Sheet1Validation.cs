/*
 * Checks the detail rows on the second sheet of the spreadsheet and marks each bad cell pink with
 * a message taken from column E of the last sheet. It then colours that sheet's tab according to
 * the worst result. First it clears the old marks from every table cell and requires a contract
 * number in the first data row. It then walks the row groups returned by LayCacHangCungHopDong and
 * applies per-row rules, most of which apply only when the row's E column equals MA_HOP_DONG.
 * Cross-row helpers run after that. One local warning level carries every outcome to the tab
 * colour at the end.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        /// <summary>
        /// The level in levelWarning is only read here and is never written back. The only visible
        /// result of this method is the cell highlighting and the tab colour of sheet index 1.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int intLevel = 0;
            // The starting level is the entry under key 0, or 0 when that key is absent. Every
            // failed rule later raises it to 2, and no step here lowers it.
            levelWarning.TryGetValue(0, out intLevel);
            SheetView sheet = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
            // With no sheet info there is nothing to check, so the method returns before touching
            // any cell or the tab colour.
            if (sheetInfo == null)
            {
                return;
            }
            //Kiểm tra dữ liệu
            int ColIndexChiTieu = HTKKFile.ColumnLettersToIndex("D");
            // Each index is used as "index - 1" when addressing spreadsheet cells, so these are
            // one-based column numbers that must be shifted to reach the zero-based Cells indexer.
            int ColIndexSTT = HTKKFile.ColumnLettersToIndex("B");
            int ColIndexMaHD = HTKKFile.ColumnLettersToIndex("E");
            int ColIndexSoHD = HTKKFile.ColumnLettersToIndex("F");
            int ColIndexNgayHD = HTKKFile.ColumnLettersToIndex("G");
            int ColIndexMST = HTKKFile.ColumnLettersToIndex("J");
            int CollIndexPhuongPhapTinh = HTKKFile.ColumnLettersToIndex("K");
            int CollIndexPhuongPhapToiThieu = HTKKFile.ColumnLettersToIndex("L");
            int ColIndexNgayBangKe = HTKKFile.ColumnLettersToIndex("M");
            int ColIndexTuNgayTH = HTKKFile.ColumnLettersToIndex("N");
            int ColIndexDenNgayTH = HTKKFile.ColumnLettersToIndex("O");
            int ColIndexTuNgayNopTKN = HTKKFile.ColumnLettersToIndex("P");
            int ColIndexDenNgayNopTKN = HTKKFile.ColumnLettersToIndex("S");
            int ColIndexTongSoNgayTH = HTKKFile.ColumnLettersToIndex("T");
            int ColIndexSoNgayKB = HTKKFile.ColumnLettersToIndex("U");
            int ColIndexSoNgayNop = HTKKFile.ColumnLettersToIndex("V");
            int ColIndexSoTienHD = HTKKFile.ColumnLettersToIndex("W");
            int ColIndexKieuKy = HTKKFile.ColumnLettersToIndex("AA");
            int ColIndexKy = HTKKFile.ColumnLettersToIndex("AB");
            int ColIndexNgayBatDauKeKhai = HTKKFile.ColumnLettersToIndex("AC");
            int ColIndexNgayKetThucKeKhai = HTKKFile.ColumnLettersToIndex("AD");
            int ColIndexHangTheoKy = HTKKFile.ColumnLettersToIndex("AE");
            int ColIndexConHanNopTKN = HTKKFile.ColumnLettersToIndex("AI");
            int ColIndexDoanhSo = HTKKFile.ColumnLettersToIndex("AJ");
            int ColIndexNoThanhToan = HTKKFile.ColumnLettersToIndex("AK");
            int ColIndexDoanhThu = HTKKFile.ColumnLettersToIndex("AL");
            int ColIndexTyLeTamTinh = HTKKFile.ColumnLettersToIndex("AM");
            int ColIndexSoThueTamTinh = HTKKFile.ColumnLettersToIndex("AQ");
            int ColIndexThuNhap = HTKKFile.ColumnLettersToIndex("AR");
            int ColIndexTyLeToiThieu = HTKKFile.ColumnLettersToIndex("AS");
            int ColIndexSoThueToiThieu = HTKKFile.ColumnLettersToIndex("AU");
            int ColIndexThueTNCN = HTKKFile.ColumnLettersToIndex("AT");
            int ColIndexThueSoSanh = HTKKFile.ColumnLettersToIndex("AV");
            int ColIndexSoCCCD = HTKKFile.ColumnLettersToIndex("AF");
            int ColIndexNoiPhatHanhCCCD = HTKKFile.ColumnLettersToIndex("AH");
            int ColIndexNgayPhatHanhCCCD = HTKKFile.ColumnLettersToIndex("AG");
            int ColIndexMaNuoc = HTKKFile.ColumnLettersToIndex("BB");
            string tempMaHDaTran = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

            try
            {
                // The messages come from fixed zero-based rows in column E of the last sheet. The
                // variable suffixes do not follow those row numbers: chiTieu_5 is row 32, while
                // chiTieu_31 is row 17. Moving a row on that sheet silently changes which text
                // each rule shows.
                string chiTieu_5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_11 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_31 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_36 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_43 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_44 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_45 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_33 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_34 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_42 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_47 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_48 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_35 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_49 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_51 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_54 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string chiTieu_55 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // DataLocationTemplateRowStart is one-based, so data row i lives at zero-based row
                // datalocationrowstart + i - 1. For example, with a start of 10, the third row (i
                // = 2) is Cells[11, ...].
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int datalocationrowstart = table.Location.DataLocationTemplateRowStart;
                // Row numbers in the returned lists are one-based, as shown by the "currentRow -
                // 1" used with every lookup below.
                Dictionary<string, List<int>> list_CacHangCungHopDong = LayCacHangCungHopDong(sheet, sheetInfo, ColIndexSTT);
                // Old marks are cleared first so that cells fixed since the last run lose their
                // pink. Every template column of every stored row is reset: locked cells only lose
                // their background, and unlocked cells go through RemoveValidate with false.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                    {
                        if (sheet.Cells[(datalocationrowstart + i) - 1, cell.CellTemplate.ColIndex - 1].Locked == true)
                            HTKKFile.RemoveValidateBackGround(sheet, (datalocationrowstart + i) - 1,
                                cell.CellTemplate.ColIndex - 1);
                        else
                            HTKKFile.RemoveValidate(sheet, (datalocationrowstart + i) - 1,
                                cell.CellTemplate.ColIndex - 1, false);
                    }
                }

                // This check sits outside the group loop, so the first data row's contract number
                // is required even when that row belongs to no group.
                string soHD_dauTien = sheet.Cells[datalocationrowstart - 1, ColIndexSoHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(soHD_dauTien))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, (datalocationrowstart - 1), (ColIndexSoHD - 1), chiTieu_5, 0);
                    intLevel = 2;
                }

                foreach (KeyValuePair<string, List<int>> keyValue in list_CacHangCungHopDong)
                {
                    // The group's first row is the reference for the date-range helper, and it is
                    // the cell that receives the D_D message after the inner loop.
                    int row_firstKey = keyValue.Value[0];
                    foreach (int currentRow in keyValue.Value)
                    {
                        string key_current = sheet.Cells[currentRow - 1, ColIndexSoCCCD - 1].Text.Trim();
                        string chonMaHD_current = sheet.Cells[currentRow - 1, ColIndexMaHD - 1].Text.Trim();
                        string soHD_current = sheet.Cells[currentRow - 1, ColIndexSoHD - 1].Text.Trim();
                        // Rows whose AF text is exactly "1" are exempt from the contract-number
                        // rule. Every other row, with or without the contract code, must have one.
                        if (key_current != "1" && string.IsNullOrEmpty(soHD_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexSoHD - 1, chiTieu_5, 0);
                            intLevel = 2;
                        }
                        string ngayHD_current = sheet.Cells[currentRow - 1, ColIndexNgayHD - 1].Text.Trim();
                        // Rows whose E column equals MA_HOP_DONG must have a G date. The same
                        // condition gates most of the rules that follow.
                        if (chonMaHD_current == MA_HOP_DONG && string.IsNullOrEmpty(ngayHD_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexNgayHD - 1, chiTieu_44, 0);
                            intLevel = 2;
                        }

                        // Check validate cho cột MST-CCCD khi chọn mã hợp đồng
                        string MaSo_CCCD = sheet.Cells[currentRow - 1, ColIndexMST - 1].Text.Trim();
                        // An empty J value is allowed. Only a non-empty value is passed to
                        // CheckMaSoThueCCCD.
                        if (chonMaHD_current == MA_HOP_DONG && !string.IsNullOrEmpty(MaSo_CCCD) && !ValidateBase.CheckMaSoThueCCCD(MaSo_CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexMST - 1, chiTieu_31, 0);
                            intLevel = 2;
                        }

                        // Convert.ToBoolean turns an unset cell Value (null) into false, so an
                        // untouched checkbox counts as unticked.
                        bool pptinhThu_current = Convert.ToBoolean(sheet.Cells[currentRow - 1, CollIndexPhuongPhapTinh - 1].Value);
                        bool pptTinhThuCN_current = Convert.ToBoolean(sheet.Cells[currentRow - 1, CollIndexPhuongPhapToiThieu - 1].Value);
                        // For contract rows, exactly one of the K and L checkboxes must be ticked.
                        // With neither ticked, both cells get chiTieu_45; with both ticked, both
                        // get chiTieu_42.
                        if (chonMaHD_current == MA_HOP_DONG && pptinhThu_current == false && pptTinhThuCN_current == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, CollIndexPhuongPhapTinh - 1, chiTieu_45, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, CollIndexPhuongPhapToiThieu - 1, chiTieu_45, 0);
                            intLevel = 2;
                        }
                        else if (chonMaHD_current == MA_HOP_DONG && pptinhThu_current == true && pptTinhThuCN_current == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, CollIndexPhuongPhapTinh - 1, chiTieu_42, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, CollIndexPhuongPhapToiThieu - 1, chiTieu_42, 0);
                            intLevel = 2;
                        }

                        string ngayBangKe_current = sheet.Cells[currentRow - 1, ColIndexNgayBangKe - 1].Text.Trim();
                        // Contract rows also need an M date and an N start date, whatever method
                        // box is ticked.
                        if (chonMaHD_current == MA_HOP_DONG && string.IsNullOrEmpty(ngayBangKe_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexNgayBangKe - 1, chiTieu_5, 0);
                            intLevel = 2;
                        }

                        string tuNgayTH_current = sheet.Cells[currentRow - 1, ColIndexTuNgayTH - 1].Text.Trim();
                        if (chonMaHD_current == MA_HOP_DONG && string.IsNullOrEmpty(tuNgayTH_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexTuNgayTH - 1, chiTieu_44, 0);
                            intLevel = 2;
                        }

                        string denNgayTH_current = sheet.Cells[currentRow - 1, ColIndexDenNgayTH - 1].Text.Trim();
                        // The O end date, T total days, V days and W amount are required only when
                        // the K method box is ticked. A contract row that uses L alone skips these
                        // four rules.
                        if (chonMaHD_current == MA_HOP_DONG && pptinhThu_current && string.IsNullOrEmpty(denNgayTH_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexDenNgayTH - 1, chiTieu_43, 0);
                            intLevel = 2;
                        }

                        string soNgayTH_current = sheet.Cells[currentRow - 1, ColIndexTongSoNgayTH - 1].Text.Trim();
                        if (chonMaHD_current == MA_HOP_DONG && pptinhThu_current && string.IsNullOrEmpty(soNgayTH_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexTongSoNgayTH - 1, chiTieu_36, 0);
                            intLevel = 2;
                        }

                        string soNgayNop_current = sheet.Cells[currentRow - 1, ColIndexSoNgayNop - 1].Text.Trim();
                        if (chonMaHD_current == MA_HOP_DONG && pptinhThu_current && string.IsNullOrEmpty(soNgayNop_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexSoNgayNop - 1, chiTieu_36, 0);
                            intLevel = 2;
                        }

                        double soTienHD_current = Convert.ToDouble(sheet.Cells[currentRow - 1, ColIndexSoTienHD - 1].Value);
                        if (chonMaHD_current == MA_HOP_DONG && pptinhThu_current && soTienHD_current == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexSoTienHD - 1, chiTieu_43, 0);
                            intLevel = 2;
                        }

                        // An empty or non-numeric period-type cell reads as 0.
                        int kieuKy_current; int.TryParse(sheet.Cells[currentRow - 1, ColIndexKieuKy - 1].Text.Trim(), out kieuKy_current);
                        string ky_current = sheet.Cells[currentRow - 1, ColIndexKy - 1].Text.Trim();
                        // The AB period and the AC start date are required on every grouped row,
                        // whether or not it carries the contract code.
                        if (string.IsNullOrEmpty(ky_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexKy - 1, chiTieu_5, 0);
                            intLevel = 2;
                        }

                        string ngayBatDauKeKhai_current = sheet.Cells[currentRow - 1, ColIndexNgayBatDauKeKhai - 1].Text.Trim();
                        if (string.IsNullOrEmpty(ngayBatDauKeKhai_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexNgayBatDauKeKhai - 1, chiTieu_5, 0);
                            intLevel = 2;
                        }

                        // The date-order helper gets the group's first row, the current row, the
                        // AB and AC columns, three messages and the AF column. A false result
                        // raises the level.
                        if (!CheckDenNgayNhoHonTuNgay(sheet, row_firstKey, currentRow, ColIndexKy, ColIndexNgayBatDauKeKhai, chiTieu_51, chiTieu_54, chiTieu_55, false, ColIndexSoCCCD)) intLevel = 2;

                        // kiểm tra tính chính xác của các kỳ kê khai
                        bool checkCacKyLienTiep = CheckCungHDCacKyPhaiLienTiep(
                            sheet,
                            sheetInfo,
                            currentRow,
                            ColIndexMaHD,
                            ColIndexSTT,
                            ColIndexKy,
                            ColIndexNgayBatDauKeKhai,
                            ColIndexSoCCCD,
                            ColIndexNgayKetThucKeKhai,
                            chiTieu_34,
                            chiTieu_33);
                        // Only the level is updated here. The call above receives the current row
                        // together with the E, B, AB, AC, AF and AD columns and messages 34 and
                        // 33.
                        if (!checkCacKyLienTiep) intLevel = 2;

                        double hangTheoKy_current = Convert.ToDouble(sheet.Cells[currentRow - 1, ColIndexHangTheoKy - 1].Value);
                        // AE equal to 0 is flagged in two ways. For contract rows it is flagged
                        // with chiTieu_48, but only when the AA period type is positive. For all
                        // other rows it is always flagged with chiTieu_47.
                        if (chonMaHD_current == MA_HOP_DONG &&
                            kieuKy_current > 0 &&
                            hangTheoKy_current == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexHangTheoKy - 1, chiTieu_48, 0);
                            intLevel = 2;
                        }
                        else if (chonMaHD_current != MA_HOP_DONG && hangTheoKy_current == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexHangTheoKy - 1, chiTieu_47, 0);
                            intLevel = 2;
                        }

                        string soThueToiThieu_current = sheet.Cells[currentRow - 1, ColIndexSoThueToiThieu - 1].Text.Trim();
                        // Contract rows must have AU filled. AU is checked only for presence, as
                        // text, and not for its numeric value.
                        if (chonMaHD_current == MA_HOP_DONG && string.IsNullOrEmpty(soThueToiThieu_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexSoThueToiThieu - 1, chiTieu_5, 0);
                            intLevel = 2;
                        }

                        string thueTNcaNhan_current = sheet.Cells[currentRow - 1, ColIndexThueTNCN - 1].Text.Trim();
                        string thueSoSanh_current = sheet.Cells[currentRow - 1, ColIndexThueSoSanh - 1].Text.Trim();
                        // Contract rows need an AV value. When AV is present, the row is passed to
                        // CheckSaiCauTrungMaHD along with the shared declaration info, so AV gets
                        // either the presence mark or the helper's check, never both.
                        if (chonMaHD_current == MA_HOP_DONG && string.IsNullOrEmpty(thueSoSanh_current))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, currentRow - 1, ColIndexThueSoSanh - 1, chiTieu_5, 0);
                            intLevel = 2;
                        }
                        if (chonMaHD_current == MA_HOP_DONG && !string.IsNullOrEmpty(thueSoSanh_current))
                        {
                            if (!CheckSaiCauTrungMaHD(sheet, TTinChung, ColIndexThueSoSanh, currentRow)) intLevel = 2;
                        }
                    }

                    // This runs once per group, after its rows. When the period kind is "D_D" and
                    // there are two or more groups, the first row of every group gets chiTieu_49
                    // on F. For example, three groups give three pink F cells.
                    if (PeriodInfo.KieuKy == "D_D" && list_CacHangCungHopDong.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, row_firstKey - 1, ColIndexSoHD - 1, chiTieu_49, 0);
                        intLevel = 2;
                    }
                }

                // These cross-row checks run once, after all groups, and each receives the B, E
                // and F columns. A false result from any of them raises the level.
                if (!CheckChonHopDongTrungKy(sheet, sheetInfo, ColIndexSTT, ColIndexMaHD, ColIndexSoHD, chiTieu_12, false)) { intLevel = 2; }
                if (!CheckChonHopDongDauTien(sheet, sheetInfo, ColIndexSTT, ColIndexMaHD, ColIndexSoHD, chiTieu_13, false)) { intLevel = 2; }

                // This message comes from zero-based row 51 of the last sheet, like the earlier
                // message texts, but it is read only here because only the next check uses it.
                string chiTieu_50 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                if (!Check2HopDongKhongDuocLienTiep(sheet, sheetInfo, ColIndexSTT, ColIndexMaHD, ColIndexSoHD, chiTieu_50, false)) intLevel = 2;

                // Pink means at least one rule failed. Yellow can only come from a starting level
                // of 1 in levelWarning, since no rule here sets 1. Any other level leaves the tab
                // white.
                if (intLevel == 2)
                    sheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (intLevel == 1)
                    sheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                {
                    sheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a cell value that Convert cannot turn into a boolean or
                // number, is logged under this method's name. The remaining rules are skipped, the
                // tab keeps its previous colour, and the marks already set stay on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
