/*
 * Validates the data rows of the spreadsheet's third sheet (index 2), marks failing cells pink
 * with notes read from column E of the last sheet, and colours that sheet's tab by the outcome. It
 * also loads three XML catalogues into paired caches held in class fields, filters the ward
 * dictionary to the managing tax office held in _PeriodInfo, and handles clicks on two checkboxes
 * on the first sheet. Validate_2 carries one status value through every check and sets the tab
 * colour only at the end. Each catalogue loader returns its cached map when that map is non-empty
 * and otherwise parses its file. The click handler keeps the two checkboxes from both being
 * ticked, then re-runs locking and a selection check.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Data;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        #region Validate file

        /// <summary>
        /// Reports no result to the caller; its effects are the cell marks and the tab colour. The
        /// status starts at levelWarning[0] and every failing check raises it to 2; levelWarning
        /// itself is never written back.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<Int32, Int32> levelWarning)
        {
            int intTrangThai = 0;
            // TryGetValue leaves the status at 0 when key 0 is absent, so only a caller-supplied 1
            // can ever produce the yellow tab.
            levelWarning.TryGetValue(0, out intTrangThai);
            SheetView sheetView = winFpSpread.Sheets[2];
            // A null sheet description returns before the try block, so no marks are cleared and
            // the tab colour is left as it was.
            HTKKCMCSheetInfo SheetToKhaiInfo = ToKhaiInfo.SheetInfos[2];

            if (SheetToKhaiInfo == null)
                return;

            #region Col Config

            // Every use below subtracts 1 before indexing Cells, so these values are treated as
            // one-based column numbers. Column B keys the contract groups, and column E is the
            // value compared with MA_HOP_DONG.
            int cDP = HTKKFile.ColumnLettersToIndex("D");
            int cMa_HD = HTKKFile.ColumnLettersToIndex("B");
            int cLD = HTKKFile.ColumnLettersToIndex("E");
            int cMD = HTKKFile.ColumnLettersToIndex("F");
            int cMa_MD = HTKKFile.ColumnLettersToIndex("G");
            int cMSTCTY = HTKKFile.ColumnLettersToIndex("J");
            int cTenCTy = HTKKFile.ColumnLettersToIndex("L");
            int cMSTNuocNhan = HTKKFile.ColumnLettersToIndex("O");
            int cHD_moi = HTKKFile.ColumnLettersToIndex("P");
            int cHDBosung = HTKKFile.ColumnLettersToIndex("Q");
            int cMaPhuBan = HTKKFile.ColumnLettersToIndex("R");
            int cSect = HTKKFile.ColumnLettersToIndex("S");
            int cMa_Huyen = HTKKFile.ColumnLettersToIndex("U");
            int cMa_Tinh = HTKKFile.ColumnLettersToIndex("T");
            int cNgay = HTKKFile.ColumnLettersToIndex("V");
            int cThang = HTKKFile.ColumnLettersToIndex("W");
            int cDenNgay = HTKKFile.ColumnLettersToIndex("Y");
            int cTuNgay = HTKKFile.ColumnLettersToIndex("X");
            int cMa_TT = HTKKFile.ColumnLettersToIndex("Z");
            int cTinh = HTKKFile.ColumnLettersToIndex("AA");
            int cPhuong = HTKKFile.ColumnLettersToIndex("AB");
            int cChuyenTuHinh = HTKKFile.ColumnLettersToIndex("AC");
            int cHeThongTiepNhan = HTKKFile.ColumnLettersToIndex("AD");
            int cSoTenCongVan = HTKKFile.ColumnLettersToIndex("AE");
            int cHangMucXK = HTKKFile.ColumnLettersToIndex("AL");
            int cSo = HTKKFile.ColumnLettersToIndex("AM");
            int cNgayHD = HTKKFile.ColumnLettersToIndex("AN");
            int cMaLC = HTKKFile.ColumnLettersToIndex("AO");
            int cChiNhanh = HTKKFile.ColumnLettersToIndex("AP");
            int cTenLC = HTKKFile.ColumnLettersToIndex("AQ");
            int cNgayDem = HTKKFile.ColumnLettersToIndex("AR");
            int cSoKienHang = HTKKFile.ColumnLettersToIndex("AS");
            int cMaCang = HTKKFile.ColumnLettersToIndex("AU");
            int cSHChungTu = HTKKFile.ColumnLettersToIndex("AT");
            int cGiaTriDangKyMienThue = HTKKFile.ColumnLettersToIndex("AV");
            int cIdRow = HTKKFile.ColumnLettersToIndex("AI");
            int cMSTNhan = HTKKFile.ColumnLettersToIndex("AK");
            int cTenCongVan = HTKKFile.ColumnLettersToIndex("AJ");
            string strIdToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

            #endregion

            try
            {
                // Every note comes from column E of the last sheet at a fixed zero-based row.
                // Moving or inserting rows on that sheet changes which text is attached to each
                // mark.
                string strMaMucDich = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strThongBao7Ngay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strThongBao20Ngay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strThongBaoXoa = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strTTHopDongTamThoiDinhChi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strKhongHD_NgayHangVe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strLoi_TTin_NguoiLienHe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strNgayThongBao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strMinhBachNgayBoSung = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strMa160 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strMa270 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strMaDVTXuatNhapKhau = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strKhacBiet_NguoiLienHe_GiamGia_TenMatHang = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strGiaTriDangKyMienThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strSo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strTungNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strDenNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string str31Digit = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strDenNgayNhoHonTuNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string strCungHDCacKyMaHDKhacNhau = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                HTKKCMCTableInfo tableToKhai = SheetToKhaiInfo.Tables[0];
                // The template start row is one-based: data row i sits at Cells row intRowStart +
                // i - 1. For example, a start of 10 with 3 rows uses indexes 9, 10 and 11.
                int intRowStart = tableToKhai.Location.DataLocationTemplateRowStart;

                // The code treats each list as one-based row numbers and uses its first entry as
                // the group's lead row, where group-wide marks are placed.
                Dictionary<string, List<int>> dicHDCungHDang = LayCacHangCungHopDong(sheetView, SheetToKhaiInfo, cMa_HD);


                // Xoa cac backcolor va dieu kien validate truoc khi Validate
                for (int i = 0; i < tableToKhai.RowsValues.Count; i++)
                {
                    foreach (HTKKCMCTableCellInfo cell in tableToKhai.RowsInfo.Cells)
                    {
                        if (sheetView.Cells[intRowStart + i - 1, cell.CellTemplate.ColIndex - 1].Locked)
                            HTKKFile.RemoveValidateBackGround(sheetView, intRowStart + i - 1, cell.CellTemplate.ColIndex - 1);
                        else
                            HTKKFile.RemoveValidate(sheetView, intRowStart + i - 1, cell.CellTemplate.ColIndex - 1, false);
                    }
                }

                #region Check cac column missing theo 2 ke

                foreach (KeyValuePair<string, List<int>> kvp in dicHDCungHDang)
                {
                    int intRowHopDong = kvp.Value[0];

                    // The test counts groups, not rows. In a "D_D" period with two groups, the
                    // lead row of each group gets a column F mark. The same test is applied again
                    // after each group's row checks below.
                    if (PeriodInfo.KieuKy == "D_D" && dicHDCungHDang.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, intRowHopDong - 1, cMD - 1, strDenNgay, 0);
                        intTrangThai = 2;
                    }
                }

                // The first data row must have column F filled whatever its id. Later rows are
                // excused only when their column AI reads "1".
                string strMDDauTien = sheetView.Cells[intRowStart - 1, cMD - 1].Text.Trim();
                if (string.IsNullOrEmpty(strMDDauTien))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, intRowStart - 1, cMD - 1, strMaMucDich, 0);
                    intTrangThai = 2;
                }

                foreach (KeyValuePair<string, List<int>> kvp in dicHDCungHDang)
                {
                    int intRowHopDong = kvp.Value[0];

                    foreach (int intRow in kvp.Value)
                    {
                        string intIdRow = sheetView.Cells[intRow - 1, cIdRow - 1].Text.Trim();
                        string strMa_HD = sheetView.Cells[intRow - 1, cLD - 1].Text.Trim();
                        string strMD = sheetView.Cells[intRow - 1, cMD - 1].Text.Trim();

                        // Column F is required on every row except those whose column AI text is
                        // exactly "1".
                        if (intIdRow != "1" && string.IsNullOrEmpty(strMD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMD - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }

                        string txtMa_MD = sheetView.Cells[intRow - 1, cMa_MD - 1].Text.Trim();
                        // From here on, most checks fire only when column E equals MA_HOP_DONG;
                        // rows with any other value skip them.
                        if (strMa_HD == MA_HOP_DONG && string.IsNullOrEmpty(txtMa_MD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMa_MD - 1, strMinhBachNgayBoSung, 0);
                            intTrangThai = 2;
                        }

                        string strMSTCTY = sheetView.Cells[intRow - 1, cMSTCTY - 1].Text.Trim();
                        // The format check runs only when the tax code is present, so an empty
                        // field receives the missing-value note and never the format note.
                        if (strMa_HD == MA_HOP_DONG && TAX.HTKK.Utilities.Core.HTKKFormater.isNullString(strMSTCTY))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMSTCTY - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }
                        else if (strMa_HD == MA_HOP_DONG && !string.IsNullOrEmpty(strMSTCTY) && !ValidateBase.CheckMaSoThue(strMSTCTY))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMSTCTY - 1, strKhongHD_NgayHangVe, 0);
                            intTrangThai = 2;
                        }

                        string strTenCongTy = sheetView.Cells[intRow - 1, cTenCTy - 1].Text.Trim();
                        if (strMa_HD == MA_HOP_DONG && string.IsNullOrEmpty(strTenCongTy))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cTenCTy - 1, strMinhBachNgayBoSung, 0);
                            intTrangThai = 2;
                        }

                        // This tax code is optional: it is checked only when filled, and an empty
                        // cell is never marked.
                        string strMSTNuocNhan1 = sheetView.Cells[intRow - 1, cMSTNuocNhan - 1].Text.Trim();
                        if (strMa_HD == MA_HOP_DONG && !string.IsNullOrEmpty(strMSTNuocNhan1) && !ValidateBase.CheckMaSoThue(strMSTNuocNhan1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMSTNuocNhan - 1, strKhongHD_NgayHangVe, 0);
                            intTrangThai = 2;
                        }

                        // Convert.ToBoolean turns a null cell into false. A string other than
                        // "True" or "False" throws FormatException, which the outer catch logs;
                        // that skips the remaining checks and leaves the tab colour unchanged.
                        bool bHD_MoiTick = System.Convert.ToBoolean(sheetView.Cells[intRow - 1, cHD_moi - 1].Value);
                        bool bHD_BoSungTick = System.Convert.ToBoolean(sheetView.Cells[intRow - 1, cHDBosung - 1].Value);

                        // Under MA_HOP_DONG exactly one of P and Q must be ticked. Neither ticked
                        // marks both cells with one note, and both ticked marks both with a
                        // different note.
                        if (strMa_HD == MA_HOP_DONG && !bHD_MoiTick && !bHD_BoSungTick)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cHD_moi - 1, strMa160, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cHDBosung - 1, strMa160, 0);
                            intTrangThai = 2;
                        }
                        else if (strMa_HD == MA_HOP_DONG && bHD_MoiTick && bHD_BoSungTick)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cHD_moi - 1, strKhacBiet_NguoiLienHe_GiamGia_TenMatHang, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cHDBosung - 1, strKhacBiet_NguoiLienHe_GiamGia_TenMatHang, 0);
                            intTrangThai = 2;
                        }

                        string strMaPhuBan = sheetView.Cells[intRow - 1, cMaPhuBan - 1].Text.Trim();
                        if (strMa_HD == MA_HOP_DONG && string.IsNullOrEmpty(strMaPhuBan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMaPhuBan - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }

                        string strSect = sheetView.Cells[intRow - 1, cSect - 1].Text.Trim();
                        if (strMa_HD == MA_HOP_DONG && string.IsNullOrEmpty(strSect))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cSect - 1, strMinhBachNgayBoSung, 0);
                            intTrangThai = 2;
                        }

                        string iMa_Huyen = sheetView.Cells[intRow - 1, cMa_Huyen - 1].Text.Trim();
                        // Column U is required only for MA_HOP_DONG rows with P ticked.
                        if (strMa_HD == MA_HOP_DONG && bHD_MoiTick && string.IsNullOrEmpty(iMa_Huyen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMa_Huyen - 1, strNgayThongBao, 0);
                            intTrangThai = 2;
                        }

                        string strThang = sheetView.Cells[intRow - 1, cThang - 1].Text.Trim();
                        // Columns W and Y are required whenever P is ticked, whatever column E
                        // holds.
                        if (bHD_MoiTick && string.IsNullOrEmpty(strThang))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cThang - 1, strLoi_TTin_NguoiLienHe, 0);
                            intTrangThai = 2;
                        }

                        string strDenNgayHD = sheetView.Cells[intRow - 1, cDenNgay - 1].Text.Trim();
                        if (bHD_MoiTick && string.IsNullOrEmpty(strDenNgayHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cDenNgay - 1, strLoi_TTin_NguoiLienHe, 0);
                            intTrangThai = 2;
                        }

                        double dbMaTT = System.Convert.ToDouble(sheetView.Cells[intRow - 1, cMa_TT - 1].Value);
                        if (strMa_HD == MA_HOP_DONG && bHD_MoiTick && dbMaTT == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMa_TT - 1, strNgayThongBao, 0);
                            intTrangThai = 2;
                        }

                        // Read here but used only by the column AE check further down; a null cell
                        // gives 0.
                        int iTinh = System.Convert.ToInt32(sheetView.Cells[intRow - 1, cTinh - 1].Value);

                        string strPhuong = sheetView.Cells[intRow - 1, cPhuong - 1].Text.Trim();
                        // Columns AB and AC are required on every row, with no dependence on
                        // column E or the checkboxes.
                        if (string.IsNullOrEmpty(strPhuong))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cPhuong - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }

                        string strChuyenTuHinh = sheetView.Cells[intRow - 1, cChuyenTuHinh - 1].Text.Trim();
                        if (string.IsNullOrEmpty(strChuyenTuHinh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cChuyenTuHinh - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }

                        // Receives the group's lead row together with the current row, columns AB
                        // and AC, and three notes. Any marking is done inside the call, and a
                        // false return only raises the status.
                        if (!CheckDenNgayNhoHonTuNgay(sheetView, intRowHopDong, intRow, cPhuong, cChuyenTuHinh, str31Digit, strDenNgayNhoHonTuNgay, strCungHDCacKyMaHDKhacNhau, false, cIdRow))
                            intTrangThai = 2;

                        // Runs once for every row with the row's columns and the ids in AI and AD.
                        // A false return raises the status in the same way.
                        bool bolCheckDHKC = CheckCungHDCacKyPhaiLienTiep(sheetView, SheetToKhaiInfo, intRow, cLD, cMa_HD, cPhuong, cChuyenTuHinh, cIdRow, cHeThongTiepNhan, strMaDVTXuatNhapKhau, strMa270);

                        if (!bolCheckDHKC)
                            intTrangThai = 2;

                        // Column AE is read as a number: null gives 0. Under MA_HOP_DONG a zero is
                        // an error only when AA is above 0; for any other column E value a zero is
                        // always an error. For example, E = MA_HOP_DONG with AA = 0 and AE = 0
                        // leaves the cell unmarked, while E set to anything else with AE = 0 marks
                        // it.
                        double dbGiaTriDangKyMienThue = System.Convert.ToDouble(sheetView.Cells[intRow - 1, cSoTenCongVan - 1].Value);
                        if (strMa_HD == MA_HOP_DONG && iTinh > 0 && dbGiaTriDangKyMienThue == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cSoTenCongVan - 1, strSo, 0);
                            intTrangThai = 2;
                        }
                        else if (strMa_HD != MA_HOP_DONG && dbGiaTriDangKyMienThue == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cSoTenCongVan - 1, strGiaTriDangKyMienThue, 0);
                            intTrangThai = 2;
                        }

                        string strMaCang = sheetView.Cells[intRow - 1, cMaCang - 1].Text.Trim();
                        if (strMa_HD == MA_HOP_DONG && string.IsNullOrEmpty(strMaCang))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cMaCang - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }

                        string strSoHD2 = sheetView.Cells[intRow - 1, cSHChungTu - 1].Text.Trim();
                        string strGiaTriDKMT = sheetView.Cells[intRow - 1, cGiaTriDangKyMienThue - 1].Text.Trim();
                        // The two tests on AV are complementary: under MA_HOP_DONG an empty AV is
                        // marked, and a filled one goes on to CheckSaiCauTrungMaHD with the shared
                        // TTinChung data.
                        if (strMa_HD == MA_HOP_DONG && string.IsNullOrEmpty(strGiaTriDKMT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, intRow - 1, cGiaTriDangKyMienThue - 1, strMaMucDich, 0);
                            intTrangThai = 2;
                        }

                        if (strMa_HD == MA_HOP_DONG && !string.IsNullOrEmpty(strGiaTriDKMT))
                        {
                            if (!CheckSaiCauTrungMaHD(sheetView, TTinChung, cGiaTriDangKyMienThue, intRow)) intTrangThai = 2;
                        }
                    }

                    // Runs after all of a group's rows, so the lead row's column F gets this mark
                    // last, after any per-row mark on the same cell.
                    if (PeriodInfo.KieuKy == "D_D" && dicHDCungHDang.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, intRowHopDong - 1, cMD - 1, strDenNgay, 0);
                        intTrangThai = 2;
                    }
                }
                #endregion

                #region Check hop dong trung thong tin

                // Runs after the per-row loops. Each of the three sheet-wide checks gets its own
                // note and false, and any false return sets the status to 2.
                if (!CheckChonHopDongTrungKy(sheetView, SheetToKhaiInfo, cMa_HD, cLD, cMD, strThongBaoXoa, false))
                {
                    intTrangThai = 2;
                }

                #endregion

                #region Check hop dong dau tien

                if (!CheckChonHopDongDauTien(sheetView, SheetToKhaiInfo, cMa_HD, cLD, cMD, strTTHopDongTamThoiDinhChi, false))
                    intTrangThai = 2;

                #endregion

                #region Check hop dong lien tiep

                // This note comes from a different row of column E than strMa160 does.
                string strCheckMa160 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                if (!Check2HopDongKhongDuocLienTiep(sheetView, SheetToKhaiInfo, cMa_HD, cLD, cMD, strCheckMa160, false))
                    intTrangThai = 2;

                #endregion

                // The checks above only ever set 2, so yellow appears only when levelWarning
                // supplied 1 and no check failed; otherwise the tab is white.
                if (intTrangThai == 2)
                    sheetView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (intTrangThai == 1)
                    sheetView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                {
                    sheetView.FpSpread.TabStrip[2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Marks already placed stay, and the tab
                // keeps its previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Lay danh sach tu dien muc dich
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                // A non-empty cache short-circuits the call. A catalogue that parsed to zero items
                // leaves the cache empty, so the file is read again on the next call.
                if (dicDMMucDichTmp.Count > 0)
                    return dicDMMucDichTmp;
                string location = pathFile + @"\Catalogue_DM_Muc_dich_SD.xml";

                // Tu dien chua doc ra duoc
                Dictionary<string, string[]> tempDicDMMucDich = new Dictionary<string, string[]>();
                Dictionary<string, string> tempDicDMMucDichTmp = new Dictionary<string, string>();
                XmlDocument docIndex = new XmlDocument();

                // A missing file returns null rather than an empty map, so callers must handle
                // null.
                if (!File.Exists(location))
                    return null;
                docIndex.Load(location);

                XmlNodeList ltsNodeItem = docIndex.GetElementsByTagName("Item");
                foreach (XmlNode nodeItem in ltsNodeItem)
                {
                    string strValue = nodeItem.Attributes["Value"].Value;
                    // Each Value splits on "###": part 0 is the key and part 1 the name. For
                    // example, "A###B" gives A→B, and the second map holds B→["A","B"]. Unlike the
                    // other two loaders, there is no length check here, so a value without "###"
                    // throws and the method returns null.
                    string[] ltsValue = Regex.Split(strValue, "###");
                    string strKey = ltsValue[0];
                    string strTenLanguageVi = ltsValue[1];
                    // Dictionary.Add throws on a repeated key or name. The catch then returns
                    // null, and the caches are not replaced.
                    tempDicDMMucDichTmp.Add(strKey, strTenLanguageVi);
                    tempDicDMMucDich.Add(ltsValue[1], ltsValue);
                }
                // Both fields are assigned only after the whole file has parsed, so a failure part
                // way through leaves the earlier cache contents in place.
                dicDMMucDich = tempDicDMMucDich;
                dicDMMucDichTmp = tempDicDMMucDichTmp;
                return tempDicDMMucDichTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach tu dien trang thai
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                // Same pattern as GetDMMucDich, with its own file and fields. The path is built
                // before the cache test, but the cache is still returned first when filled.
                string location = pathFile + @"\Catalogue_DM_trang_thai_HD.xml";
                if (dicDMTTHopDongTmp.Count > 0)
                    return dicDMTTHopDongTmp;
                // Tu dien chua doc ra duoc
                Dictionary<string, string[]> tempDicDMMucDich = new Dictionary<string, string[]>();
                Dictionary<string, string> tempDicDMMucDichTmp = new Dictionary<string, string>();
                XmlDocument docIndex = new XmlDocument();

                if (!File.Exists(location))
                    return null;
                docIndex.Load(location);

                XmlNodeList ltsNodeItem = docIndex.GetElementsByTagName("Item");
                foreach (XmlNode nodeItem in ltsNodeItem)
                {
                    string strValue = nodeItem.Attributes["Value"].Value;
                    string[] ltsValue = Regex.Split(strValue, "###");
                    // Items that split into fewer than two parts are skipped rather than throwing.
                    // For example, "A###B###C" stores A→B and B→["A","B","C"].
                    if (ltsValue.Length > 1)
                    {
                        string strKey = ltsValue[0];
                        string strTenLanguageVi = ltsValue[1];
                        tempDicDMMucDichTmp.Add(strKey, strTenLanguageVi);
                        tempDicDMMucDich.Add(ltsValue[1], ltsValue);
                    }
                }
                // Both caches are replaced together after a full parse; a repeated key thrown from
                // Add leaves them unchanged and returns null.
                dicDMTTHopDong = tempDicDMMucDich;
                dicDMTTHopDongTmp = tempDicDMMucDichTmp;
                return tempDicDMMucDichTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach tu dien trang hop dong_ ky hieu
        /// </summary>
        public Dictionary<string, string> GetDMHopDong1(string pathFile)
        {
            try
            {
                // The same loader pattern again, reading the contract-and-period catalogue into
                // the dicDMHopDong pair.
                string location = pathFile + @"\Catalogue_HopDongVaKy.xml";
                if (dicDMHopDongTmp.Count > 0)
                    return dicDMHopDongTmp;
                // Tu dien chua doc ra duoc
                Dictionary<string, string[]> tempDicDMMucDich = new Dictionary<string, string[]>();
                Dictionary<string, string> tempDicDMMucDichTmp = new Dictionary<string, string>();
                XmlDocument docIndex = new XmlDocument();

                if (!File.Exists(location))
                    return null;
                docIndex.Load(location);

                XmlNodeList ltsNodeItem = docIndex.GetElementsByTagName("Item");
                foreach (XmlNode nodeItem in ltsNodeItem)
                {
                    string strValue = nodeItem.Attributes["Value"].Value;
                    string[] ltsValue = Regex.Split(strValue, "###");
                    // As in GetDMTrangThai, values with only one part are ignored.
                    if (ltsValue.Length > 1)
                    {
                        string strKey = ltsValue[0];
                        string strTenLanguageVi = ltsValue[1];
                        tempDicDMMucDichTmp.Add(strKey, strTenLanguageVi);
                        tempDicDMMucDich.Add(ltsValue[1], ltsValue);
                    }
                }
                dicDMHopDong = tempDicDMMucDich;
                dicDMHopDongTmp = tempDicDMMucDichTmp;
                return tempDicDMMucDichTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach phuong xa theo co quan thue quan ly
        /// </summary>
        public Dictionary<string, string> GetPhuongXaTheoCQT(string pathFile)
        {
            try
            {
                // Rebuilt on every call with no cache test. A ward is kept when the first five
                // characters of its key equal _PeriodInfo.maCQTQuanLy; for example, key "1010100"
                // keeps prefix "10101". A key shorter than five characters, or a null _PeriodInfo,
                // throws before the field is assigned, and the method returns null.
                dicDMPhuongXaTheoCQTTmp = HTKKWinDictionaryDiaDanh.dicPhuongXa.Where(x => x.Key.Substring(0, 5) == (_PeriodInfo.maCQTQuanLy)).ToDictionary(p => p.Key, p => p.Value);

                // The reverse map built here is never returned or stored. A repeated ward name
                // keeps the last ward.
                Dictionary<string, string[]> tempDicDMMucDich = new Dictionary<string, string[]>();
                foreach (KeyValuePair<string, string> strKey1 in dicDMPhuongXaTheoCQTTmp)
                {
                    string[] strKey = new string[2];
                    strKey[0] = strKey1.Key;
                    strKey[1] = strKey1.Value;
                    tempDicDMMucDich[strKey1.Value] = strKey;
                }
                return dicDMPhuongXaTheoCQTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region ButtonClick
        /// <summary>
        /// Handles a click on the first sheet. khaiTheoPLuatDanSu and khaiTheoPLuatDanThue are used
        /// as {column, row} pairs, and only the clicked row is compared, not idxCol.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int[] A_s = GeneralFunctions.ArrayCellId("U_211");

                // Any row other than the two checkbox rows is ignored, so no locking or checking
                // runs for it.
                if (idxRow != khaiTheoPLuatDanSu[1] && idxRow != khaiTheoPLuatDanThue[1])
                    return;

                SheetView sheetView = winFpSpread.Sheets[0];
                // Both values are read after the click has been applied, so they reflect the new
                // tick state.
                bool khaiTheoPluatDanSu = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPluatDanThue = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // Keeps the two boxes mutually exclusive: ticking one clears the other, both in
                // the cell and in the local flag. Unticking one leaves the other as it was.
                if (idxRow == khaiTheoPLuatDanSu[1] && khaiTheoPluatDanSu)
                {
                    sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = false;
                    khaiTheoPluatDanThue = false;
                }
                if (idxRow == khaiTheoPLuatDanThue[1] && khaiTheoPluatDanThue)
                {
                    sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    khaiTheoPluatDanSu = false;
                }


                // Locking is re-applied after the exclusive clearing, so it sees the cells already
                // updated.
                if (khaiTheoPluatDanSu)
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
                else
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);


                // The last step. A false result returns early, which ends the handler just as
                // finishing normally would.
                if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                    return;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a half-applied click can leave one box
                // already cleared.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
