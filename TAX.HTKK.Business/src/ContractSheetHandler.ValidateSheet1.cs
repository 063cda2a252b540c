/*
 * Validates the data rows on sheet index 1 of the spread against the layout in the sheet info at
 * index 1. It marks failing cells pink and colors that sheet's tab by the final warning level.
 * Message texts are read first from fixed rows in column E of the last sheet. Old highlights on
 * every template cell are then cleared, and the rows are walked group by group as returned by
 * LayCacHangCungHopDong, keyed on column B. Most per-row checks apply only when column E equals
 * MA_HOP_DONG, and three sheet-wide helper checks run once after every group is done.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        /// <summary>
        /// The starting level comes from key 0 of levelWarning. Every failed check in this method
        /// sets the level to 2, and the final level is shown only through the tab color of sheet
        /// index 1.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int nLevelWarning = 0;
            // If key 0 is absent, TryGetValue leaves nLevelWarning at 0. So a level of 1 (yellow
            // tab) can only come from the value passed in, because the checks below only ever
            // assign 2.
            levelWarning.TryGetValue(0, out nLevelWarning);
            SheetView sheet1 = winFpSpread.Sheets[1];
            // A null sheet info returns before any highlight is cleared or the tab color is set,
            // so earlier marks stay visible.
            HTKKCMCSheetInfo csheet1 = ToKhaiInfo.SheetInfos[1];
            if (csheet1 == null)
                return;
            // Every cell access below subtracts 1 from these indices, so ColumnLettersToIndex is
            // treated as 1-based here: if "B" gives 2, the zero-based column is 1.
            int colIndex_B = HTKKFile.ColumnLettersToIndex("B");
            int colIndex_E = HTKKFile.ColumnLettersToIndex("E"); // So cot Ket qua trung thau
            int colIndex_F = HTKKFile.ColumnLettersToIndex("F"); // So cot Ten hop dong
            int colIndex_G = HTKKFile.ColumnLettersToIndex("G"); // So cot Ngay hop dong
            int colIndex_J = HTKKFile.ColumnLettersToIndex("J"); // So cot Ma so thue dai dien ben mua hang hoa, dich vu
            int colIndex_K = HTKKFile.ColumnLettersToIndex("K"); // So cot Hop dong ban buon
            int colIndex_L = HTKKFile.ColumnLettersToIndex("L"); // So cot Hop dong ban le
            int colIndex_M = HTKKFile.ColumnLettersToIndex("M"); // Cot Ky tinh theo tung thang va tung lan phat sinh su kien
            int colIndex_N = HTKKFile.ColumnLettersToIndex("N"); // Cot Ngay dat hang, chuyen hang, nhan thanh toan
            int colIndex_O = HTKKFile.ColumnLettersToIndex("O"); // Cot Nhom hang HH
            int colIndex_T = HTKKFile.ColumnLettersToIndex("T");
            int colIndex_V = HTKKFile.ColumnLettersToIndex("V");
            int colIndex_W = HTKKFile.ColumnLettersToIndex("W");
            int colIndex_AA = HTKKFile.ColumnLettersToIndex("AA"); // Cot So hoa don
            int colIndex_AB = HTKKFile.ColumnLettersToIndex("AB"); // Cot Ngay bat dau
            int colIndex_AC = HTKKFile.ColumnLettersToIndex("AC"); // Cot Ngay ket thuc
            int colIndex_AD = HTKKFile.ColumnLettersToIndex("AD"); // Cot So ky
            int colIndex_AE = HTKKFile.ColumnLettersToIndex("AE");
            int colIndex_AU = HTKKFile.ColumnLettersToIndex("AU");
            int colIndex_AV = HTKKFile.ColumnLettersToIndex("AV");
            int colIndex_AF = HTKKFile.ColumnLettersToIndex("AF");
            // These hold message texts passed to SetNodeBackGroundPink. They start empty so the
            // names are assigned before the try block and stay usable if reading them fails.
            string ndl = "";
            string ndo = "";
            string ndp = "";
            string ndq = "";
            string ndr = "";
            string nds = "";
            string ndt = "";
            string ndu = "";
            string ndv = "";
            string ndw = "";
            string ndx = "";
            string ndy = "";
            string ndz = "";
            string neb = "";
            string nec = "";
            string ned = "";
            string nee = "";
            try
            {
                // Row numbers here are zero-based rows in column E of the last sheet, not of
                // sheet1. An out-of-range row or sheet would throw into the catch below, which
                // skips every check.
                ndl = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndp = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndq = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndr = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                nds = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndt = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndv = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndw = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndx = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ndz = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                neb = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                nec = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                ned = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                nee = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Only the first table of the sheet info is validated.
                // DataLocationTemplateRowStart is used as a 1-based row, so rowIndex - 1 is the
                // first data row.
                HTKKCMCTableInfo csheetTable1 = csheet1.Tables[0];
                int rowIndex = csheetTable1.Location.DataLocationTemplateRowStart;
                // Lay cac nhom data theo hop dong trung nhau
                Dictionary<string, List<int>> giaTriCacHangCungHDong = LayCacHangCungHopDong(sheet1, csheet1, colIndex_B);

                // Xoa thong bao to mau
                for (int ibuh = 0; ibuh < csheetTable1.RowsValues.Count; ibuh++)
                {
                    foreach (HTKKCMCTableCellInfo item in csheetTable1.RowsInfo.Cells)
                    {
                        // Locked cells only lose their background mark. Unlocked cells go through
                        // RemoveValidate with false.
                        if (sheet1.Cells[rowIndex + ibuh - 1, item.CellTemplate.ColIndex - 1].Locked) HTKKFile.RemoveValidateBackGround(sheet1, rowIndex + ibuh - 1, item.CellTemplate.ColIndex - 1);
                        else HTKKFile.RemoveValidate(sheet1, rowIndex + ibuh - 1, item.CellTemplate.ColIndex - 1, false);
                    }
                }

                // This reads column F of the first data row only. An empty value there is flagged
                // with the ndl text regardless of column E or AF.
                string noiDungKyTinhThue = sheet1.Cells[rowIndex - 1, colIndex_F - 1].Text.Trim();
                if (string.IsNullOrEmpty(noiDungKyTinhThue))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet1, rowIndex - 1, colIndex_F - 1, ndl, 0);
                    nLevelWarning = 2;
                }

                // Each value is a list of 1-based row numbers, which is why every access uses
                // irows - 1.
                foreach (KeyValuePair<string, List<int>> item in giaTriCacHangCungHDong)
                {
                    // Item.Value[0] needs a non-empty list. This first row is passed to the
                    // date-order check for every row of the group and is the cell marked by the
                    // D_D check after the loop.
                    int iFirstRow = item.Value[0];

                    foreach (int irows in item.Value)
                    {
                        // Column AF equal to "1" exempts the row from the column F name check. The
                        // other checks still apply.
                        string lhoadonv = sheet1.Cells[irows - 1, colIndex_AF - 1].Text.Trim();
                        string ketquatrungthau = sheet1.Cells[irows - 1, colIndex_E - 1].Text.Trim();
                        string tenhopdong = sheet1.Cells[irows - 1, colIndex_F - 1].Text.Trim();
                        if (lhoadonv != "1" && string.IsNullOrEmpty(tenhopdong))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_F - 1, ndl, 0);
                            nLevelWarning = 2;
                        }

                        string ngaykyhopdong = sheet1.Cells[irows - 1, colIndex_G - 1].Text.Trim();
                        // Comparing against MA_HOP_DONG is exact, so trimmed text with different
                        // casing or extra characters counts as not matching and skips these
                        // checks.
                        if (ketquatrungthau == MA_HOP_DONG && string.IsNullOrEmpty(ngaykyhopdong))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_G - 1, ndt, 0);
                            nLevelWarning = 2;
                        }

                        string maSoThueDaiDienBenMuaHangHoaDichVu = sheet1.Cells[irows - 1, colIndex_J - 1].Text.Trim();
 
                        // An empty tax code in J passes; only a non-empty code that CheckMaSoThue
                        // rejects is flagged.
                        if (ketquatrungthau == MA_HOP_DONG && !string.IsNullOrEmpty(maSoThueDaiDienBenMuaHangHoaDichVu) 
                            && !ValidateBase.CheckMaSoThue(maSoThueDaiDienBenMuaHangHoaDichVu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_J - 1, ndq, 0);
                            nLevelWarning = 2;
                        }

                        // Convert.ToBoolean returns false for a null cell value, so an empty
                        // checkbox counts as unchecked. Text that cannot convert throws, and the
                        // catch then ends all validation for the sheet.
                        bool hopDongBanBuon = Convert.ToBoolean(sheet1.Cells[irows - 1, colIndex_K - 1].Value);
                        bool hopDongBanLe = Convert.ToBoolean(sheet1.Cells[irows - 1, colIndex_L - 1].Value);
                        // Exactly one of K and L must be set for MA_HOP_DONG rows. Neither set
                        // marks both cells with ndu, and both set marks both with ndx.
                        if (ketquatrungthau == MA_HOP_DONG && !hopDongBanBuon && !hopDongBanLe)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_K - 1, ndu, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_L - 1, ndu, 0);
                            nLevelWarning = 2;
                        }
                        else if(ketquatrungthau == MA_HOP_DONG && hopDongBanBuon != false && hopDongBanLe != false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_K - 1, ndx, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_L - 1, ndx, 0);
                            nLevelWarning = 2;
                        }
                        

                        string kytinhtheo = sheet1.Cells[irows - 1, colIndex_M - 1].Text.Trim();
                        if (ketquatrungthau == MA_HOP_DONG && string.IsNullOrEmpty(kytinhtheo))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_M - 1, ndl, 0);
                            nLevelWarning = 2;
                        }

                        string ngaydathang = sheet1.Cells[irows - 1, colIndex_N - 1].Text.Trim();
                        if (ketquatrungthau == MA_HOP_DONG && string.IsNullOrEmpty(ngaydathang))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_N - 1, ndt, 0);
                            nLevelWarning = 2;
                        }

                        string nhomHangHH = sheet1.Cells[irows - 1, colIndex_O - 1].Text.Trim();
                        // Columns O, T, V and W are required only when K is checked. A row with
                        // only L checked skips all four checks.
                        if (ketquatrungthau == MA_HOP_DONG && hopDongBanBuon != false && string.IsNullOrEmpty(nhomHangHH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_O - 1, nds, 0);
                            nLevelWarning = 2;
                        }

                        string tongSoLuongHHDenNgayBaoCao = sheet1.Cells[irows - 1, colIndex_T - 1].Text.Trim();
                        if (ketquatrungthau == MA_HOP_DONG && hopDongBanBuon != false && string.IsNullOrEmpty(tongSoLuongHHDenNgayBaoCao))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_T - 1, ndr, 0);
                            nLevelWarning = 2;
                        }

                        string loaiDoanhThu = sheet1.Cells[irows - 1, colIndex_V - 1].Text.Trim();
                        if (ketquatrungthau == MA_HOP_DONG && hopDongBanBuon != false && string.IsNullOrEmpty(loaiDoanhThu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_V - 1, ndr, 0);
                            nLevelWarning = 2;
                        }

                        double doanhThuTrenHoaDon = Convert.ToDouble(sheet1.Cells[irows - 1, colIndex_W - 1].Value);
                        if (ketquatrungthau == MA_HOP_DONG && hopDongBanBuon != false && doanhThuTrenHoaDon == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_W - 1, nds, 0);
                            nLevelWarning = 2;
                        }

                        // The invoice count in AA is read as integer text. Empty or non-numeric
                        // text counts as 0, so the remaining checks and rows still run.
                        int soHoaDon;
                        int.TryParse(sheet1.Cells[irows - 1, colIndex_AA - 1].Text.Trim(), out soHoaDon);
                        string ngayBatDau = sheet1.Cells[irows - 1, colIndex_AB - 1].Text.Trim();
                        // Start and end dates in AB and AC are required on every row, whatever
                        // column E holds.
                        if (string.IsNullOrEmpty(ngayBatDau))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_AB - 1, ndl, 0);
                            nLevelWarning = 2;
                        }
                        string ngayKetThuc = sheet1.Cells[irows - 1, colIndex_AC - 1].Text.Trim();
                        if (string.IsNullOrEmpty(ngayKetThuc))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_AC - 1, ndl, 0);
                            nLevelWarning = 2;
                        }
                        // The check gets both the group's first row and the current row, with the
                        // three messages nec, ned and nee. Any false result raises the level
                        // whether or not it marked a cell.
                        if (!CheckDenNgayNhoHonTuNgay(sheet1, iFirstRow, irows, colIndex_AB, colIndex_AC, nec, ned, nee, false, colIndex_AF))
                            nLevelWarning = 2;

                        // Runs once per row, not once per group, and gets ndw and ndv as its
                        // message texts.
                        bool isHopDongLienTiep = CheckCungHDCacKyPhaiLienTiep(sheet1, csheet1, irows, colIndex_E, colIndex_B, colIndex_AB, colIndex_AC, colIndex_AF, colIndex_AD, ndw, ndv);
                        if (!isHopDongLienTiep)
                            nLevelWarning = 2;

                        double thueGTGTCuaDoanhThu = Convert.ToDouble(sheet1.Cells[irows - 1, colIndex_AE - 1].Value);
                        // For example, with E equal to MA_HOP_DONG and AA empty, soHoaDon is 0, so
                        // AE = 0 is accepted. With AA = "3" and AE = 0, the cell is marked with
                        // ndz. When E is anything else, AE = 0 is always marked, with ndy.
                        if (ketquatrungthau == MA_HOP_DONG && soHoaDon > 0 && thueGTGTCuaDoanhThu == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_AE - 1, ndz, 0);
                            nLevelWarning = 2;
                        }
                        else if (ketquatrungthau != MA_HOP_DONG && thueGTGTCuaDoanhThu == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_AE - 1, ndy, 0);
                            nLevelWarning = 2;
                        }

                        string hoVaTen = sheet1.Cells[irows - 1, colIndex_AU - 1].Text.Trim();
                        if (ketquatrungthau == MA_HOP_DONG && string.IsNullOrEmpty(hoVaTen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_AU - 1, ndl, 0);
                            nLevelWarning = 2;
                        }
                        string soCCHN = sheet1.Cells[irows - 1, colIndex_AV - 1].Text.Trim();
                        if (ketquatrungthau == MA_HOP_DONG && string.IsNullOrEmpty(soCCHN))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet1, irows - 1, colIndex_AV - 1, ndl, 0);
                            nLevelWarning = 2;
                        }
                        // The CheckSaiCauTrungMaHD check runs only once AV is known to be
                        // non-empty, since an empty AV was already flagged above.
                        if (ketquatrungthau == MA_HOP_DONG && !string.IsNullOrEmpty(soCCHN))
                        {
                            if (!CheckSaiCauTrungMaHD(sheet1, TTinChung, colIndex_AV, irows))
                                nLevelWarning = 2;
                        }
                    }
                    // This sits inside the group loop, so in a D_D period with, say, three groups,
                    // the F cell of each group's first row is marked with neb. With a single group
                    // nothing is marked.
                    if (PeriodInfo.KieuKy == "D_D" && giaTriCacHangCungHDong.Count > 1 )
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet1, iFirstRow-1, colIndex_F-1, neb, 0);
                        nLevelWarning = 2;
                    }
                }
                // These three sheet-wide checks run once after all groups. Their message texts
                // come from ndo, ndp and the text read just below from row 51.
                if (!CheckChonHopDongTrungKy(sheet1, csheet1, colIndex_B, colIndex_E, colIndex_F, ndo, false))
                {
                    nLevelWarning = 2;
                }
                if (!CheckChonHopDongDauTien(sheet1, csheet1, colIndex_B, colIndex_E, colIndex_F, ndp, false))
                {
                    nLevelWarning = 2;
                }

                // This message is read from the last sheet here, not with the others at the start.
                string noiDung = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                if (!Check2HopDongKhongDuocLienTiep(sheet1, csheet1, colIndex_B, colIndex_E, colIndex_F, noiDung, false))
                    nLevelWarning = 2;

                // The tab color reflects only the final level. Any single failure gives pink even
                // if later checks pass.
                if (nLevelWarning == 2)
                    sheet1.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if(nLevelWarning == 1)
                    sheet1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sheet1.FpSpread.TabStrip[1].BackColor = Color.White;
   
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining checks and skips the tab coloring. Only the
                // method name and the exception are logged, so highlights set before the failure
                // stay on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
