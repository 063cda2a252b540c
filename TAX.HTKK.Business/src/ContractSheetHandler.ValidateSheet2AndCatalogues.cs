/*
 * Checks the detail sheet (sheet index 2) of a contract declaration workbook. It clears earlier
 * highlights, then walks the rows grouped by contract and marks each failing cell pink with a
 * message read from column E of the last sheet, and finally colours the sheet's tab by the worst
 * error level found. Three catalogue loaders read "code###text" items from XML files into paired
 * dictionaries held on the instance (code to text, and text to the split parts), and reuse the
 * code-to-text dictionary while it is non-empty. Two more members filter wards by the managing tax
 * office and keep a pair of first-sheet checkboxes mutually exclusive. Exceptions in every member
 * are logged with the method name and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Windows.Forms.VisualStyles;
using FarPoint.Win.Spread;


namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        // Kiểm tra lỗi tab chi tiết
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // The level starts from the entry for key 0 in levelWarning, or 0 when that key is
            // absent. Any failed check below raises it to 2, and the tab colour at the end maps 2
            // to pink, 1 to yellow and anything else to white.
            int error = 0;
            levelWarning.TryGetValue(0, out error);
            // Tab chi tiết
            SheetView winSheetView = winFpSpread.Sheets[2];
            // Sheet
            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];

            // winFpSpread.Sheets[2] has already been read at this point; a null sheet description
            // returns before any highlight is cleared or the tab is coloured.
            if (SheetInfo == null)
                return;

            #region Các biến dùng thường xuyên
            // Every cell access below subtracts 1 from these column indices and from row numbers.
            // So they are used as one-based positions against the spreadsheet's zero-based Cells
            // indexer; for example, column "D" is read as Cells[row - 1, STT - 1].
            int STT = HTKKFile.ColumnLettersToIndex("D");
            int MA_BO = HTKKFile.ColumnLettersToIndex("B");
            int MA_LOAI_HD = HTKKFile.ColumnLettersToIndex("E");
            int MA_HD = HTKKFile.ColumnLettersToIndex("F");
            int LOAIHD_NUOC_NGOAI = HTKKFile.ColumnLettersToIndex("G");
            int MA_CQT = HTKKFile.ColumnLettersToIndex("J");
            int PHUONG_XA = HTKKFile.ColumnLettersToIndex("L");
            int MA_SO_THUE_TC_DUOC_CHON = HTKKFile.ColumnLettersToIndex("O");
            int CHON_NOP_THEO_TUNG_NLP = HTKKFile.ColumnLettersToIndex("P");
            int CHON_NOP_MOT_LAN_TAT_CA = HTKKFile.ColumnLettersToIndex("Q");
            int TRICH_TU_TIEN_LUONG = HTKKFile.ColumnLettersToIndex("R");
            int TRICH_TU_TIEN_LUONG_MA_SO_THUE = HTKKFile.ColumnLettersToIndex("S");
            int THU_NHAP_MIEN_THUE_CHI_TRA_THEO_NLP = HTKKFile.ColumnLettersToIndex("U");
            int THU_NHAP_MIEN_THUE_NOP_HO = HTKKFile.ColumnLettersToIndex("T");
            int THU_NHAP_MIEN_THUE_18_NAM = HTKKFile.ColumnLettersToIndex("V");
            int THU_NHAP_MIEN_THUE_18_NAM_SO_KY = HTKKFile.ColumnLettersToIndex("W");
            int THUE_SUAT_PHAI_NOP_THEO_NLP = HTKKFile.ColumnLettersToIndex("Y");
            int THUE_SUAT_CHO_NGUOI_KHONG_CO_MST = HTKKFile.ColumnLettersToIndex("X");
            int THUE_SUAT_CHI_TRA_THEO_NLP = HTKKFile.ColumnLettersToIndex("Z");
            int CQ_CAP_CHUNG_TU = HTKKFile.ColumnLettersToIndex("AA");
            int TU_NGAY = HTKKFile.ColumnLettersToIndex("AB");
            int DEN_NGAY = HTKKFile.ColumnLettersToIndex("AC");
            int BO_SUNG_THU_SUAT = HTKKFile.ColumnLettersToIndex("AD");
            int SO_TIEN_CHI_TRA_THUE = HTKKFile.ColumnLettersToIndex("AE");
            int NGAY_KY_HD_NUOC_NGOAI = HTKKFile.ColumnLettersToIndex("AL");
            int NGAY_CO_HIEU_LUC_NUOC_NGOAI = HTKKFile.ColumnLettersToIndex("AM");
            int NGAY_HET_HIEU_LUC_NUOC_NGOAI = HTKKFile.ColumnLettersToIndex("AN");
            int TONG_THU_NHAP_CHU_THE_THE_HIEN_CHO_HD_NUOC_NGOAI = HTKKFile.ColumnLettersToIndex("AO");
            int NOI_DUNG = HTKKFile.ColumnLettersToIndex("AP");
            int THOI_DIA_DIEM_KY = HTKKFile.ColumnLettersToIndex("AQ");
            int NGUOI_DAI_DIEN_PHAP_LUAT = HTKKFile.ColumnLettersToIndex("AR");
            int HOC_VI = HTKKFile.ColumnLettersToIndex("AS");
            int SO_CMT_HO_CHIEU = HTKKFile.ColumnLettersToIndex("AU");
            int CHUC_VU = HTKKFile.ColumnLettersToIndex("AT");
            int NGAY_CAP = HTKKFile.ColumnLettersToIndex("AV");
            int URL_HD_NUOC_NGOAI = HTKKFile.ColumnLettersToIndex("AI");
            int VAT_URL = HTKKFile.ColumnLettersToIndex("AK");
            int VAT_NO_URL = HTKKFile.ColumnLettersToIndex("AJ");
            string node32Name = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
            #endregion

            try
            {
                // Every message comes from column E of the last sheet at a fixed zero-based row.
                // The numeric suffix of each variable is not that row: txt_34 reads row 41 and
                // txt_21_22 reads row 17. An empty cell yields an empty message, not an exception.
                string txt_33 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_37 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_38 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_21_22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_34 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_35 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_36 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_37_38 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_22_1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_24_1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_28 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_39_40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_41 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_21 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_35_36_37 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_39_40_41 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_45_46 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string txt_47_48 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                #region Lỗi Dữ liệu
                // Only the first table of the sheet is checked. beginRow is its template's first
                // data row, kept one-based and reduced by 1 at each access.
                HTKKCMCTableInfo table_Stt2Col = SheetInfo.Tables[0];
                int beginRow = table_Stt2Col.Location.DataLocationTemplateRowStart;
                // Every value list is treated as the rows of one group. Its first entry (ketHop)
                // is the row that gets group-level marks, and all entries are one-based rows.
                Dictionary<string, List<int>> dicHopDongTmp = LayCacHangCungHopDong(winSheetView, SheetInfo, MA_BO);

                #region Xóa màu nền
                // Earlier marks are cleared over every data row and every template column before
                // any check runs, so a cell fixed since the last pass loses its highlight. Locked
                // cells only lose their background, while unlocked cells go through RemoveValidate
                // with false.
                for (int ii = 0; ii < table_Stt2Col.RowsValues.Count; ii++)
                {
                    foreach (HTKKCMCTableCellInfo cl in table_Stt2Col.RowsInfo.Cells)
                    {
                        if (winSheetView.Cells[beginRow + ii - 1, cl.CellTemplate.ColIndex - 1].Locked)
                            HTKKFile.RemoveValidateBackGround(winSheetView, beginRow + ii - 1, cl.CellTemplate.ColIndex - 1);
                        else
                            HTKKFile.RemoveValidate(winSheetView, beginRow + ii - 1, cl.CellTemplate.ColIndex - 1, false);
                    }
                }
                #endregion

                #region Chọn loại kỳ kê khai
                // With period type "D_D", more than one group is an error. The contract code cell
                // on each group's first row is marked with txt_35_36_37.
                foreach (KeyValuePair<string, List<int>> dic in dicHopDongTmp)
                {
                    int ketHop = dic.Value[0];
                    if (PeriodInfo.KieuKy == "D_D" && dicHopDongTmp.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(winSheetView, ketHop - 1, MA_HD - 1, txt_35_36_37, 0);
                        error = 2;
                    }
                }
                #endregion

                // The first data row must carry a contract code in column F whatever its grouping
                // or exemption; this check runs outside the per-row loop.
                string maHDDongDau = winSheetView.Cells[beginRow - 1, MA_HD - 1].Text.Trim();
                if (String.IsNullOrEmpty(maHDDongDau))
                {
                    HTKKFile.SetNodeBackGroundPink(winSheetView, beginRow - 1, MA_HD - 1, txt_33, 0);
                    error = 2;
                }
                foreach (KeyValuePair<string, List<int>> dic in dicHopDongTmp)
                {
                    List<int> listRow = dic.Value;
                    int ketHop = listRow[0];
                    #region tab Chi tiết
                    foreach (int r in listRow)
                    {
                        // A value of exactly "1" in column AI exempts the row from the contract
                        // code requirement below. Any other text, including "1.0" or "true", does
                        // not.
                        string STT_207 = winSheetView.Cells[r - 1, URL_HD_NUOC_NGOAI - 1].Text.Trim();
                        // Column E is compared with the member MA_HOP_DONG. Most checks in this
                        // loop only apply when they are equal; the date checks, columns W and Y,
                        // and the group-level checks do not depend on it.
                        string P1_MA_BO = winSheetView.Cells[r - 1, MA_LOAI_HD - 1].Text.Trim();

                        #region Mã hợp đồng
                        string maHopDong = winSheetView.Cells[r - 1, MA_HD - 1].Text.Trim();
                        if (STT_207 != "1" && String.IsNullOrEmpty(maHopDong))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, MA_HD - 1, txt_33, 0);
                            error = 2;
                        }
                        #endregion

                        string txt20 = winSheetView.Cells[r - 1, LOAIHD_NUOC_NGOAI - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && String.IsNullOrEmpty(txt20))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, LOAIHD_NUOC_NGOAI - 1, txt_36, 0);
                            error = 2;
                        }

                        // Column J is checked in two steps. A value HTKKFormater.isNullString
                        // treats as null gets txt_33; otherwise it must pass
                        // ValidateBase.CheckMaSoThue or gets txt_21_22. The variable names here do
                        // not match the columns read, so go by the index constants.
                        string MST_TC_DUOC_CHON = winSheetView.Cells[r - 1, MA_CQT - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && HTKKFormater.isNullString(MST_TC_DUOC_CHON))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, MA_CQT - 1, txt_33, 0);
                            error = 2;
                        }
                        else if (P1_MA_BO == MA_HOP_DONG && !String.IsNullOrEmpty(MST_TC_DUOC_CHON) && !ValidateBase.CheckMaSoThue(MST_TC_DUOC_CHON))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, MA_CQT - 1, txt_21_22, 0);
                            error = 2;
                        }

                        string phuongXa = winSheetView.Cells[r - 1, PHUONG_XA - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && String.IsNullOrEmpty(phuongXa))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, PHUONG_XA - 1, txt_36, 0);
                            error = 2;
                        }

                        // Column O is optional; only a non-empty value is format-checked, with the
                        // same tax code check and message as column J.
                        string MST_NLP = winSheetView.Cells[r - 1, MA_SO_THUE_TC_DUOC_CHON - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && !String.IsNullOrEmpty(MST_NLP) && !ValidateBase.CheckMaSoThue(MST_NLP))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, MA_SO_THUE_TC_DUOC_CHON - 1, txt_21_22, 0);
                            error = 2;
                        }

                        // Convert.ToBoolean turns an empty (null) checkbox value into false and
                        // parses "True"/"False" text. Any other text throws, which ends this
                        // method in the catch without colouring the tab.
                        bool nopTheoTungNgLDonnn = Convert.ToBoolean(winSheetView.Cells[r - 1, CHON_NOP_THEO_TUNG_NLP - 1].Value);
                        bool ChonNopLanChoTatCa = Convert.ToBoolean(winSheetView.Cells[r - 1, CHON_NOP_MOT_LAN_TAT_CA - 1].Value);
                        // Exactly one of columns P and Q must be ticked. With neither ticked, both
                        // cells get txt_37_38; with both ticked, both cells get txt_28.
                        if (P1_MA_BO == MA_HOP_DONG && nopTheoTungNgLDonnn == false && ChonNopLanChoTatCa == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, CHON_NOP_THEO_TUNG_NLP - 1, txt_37_38, 0);
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, CHON_NOP_MOT_LAN_TAT_CA - 1, txt_37_38, 0);
                            error = 2;
                        }
                        else if (P1_MA_BO == MA_HOP_DONG && nopTheoTungNgLDonnn != false && ChonNopLanChoTatCa == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, CHON_NOP_THEO_TUNG_NLP - 1, txt_28, 0);
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, CHON_NOP_MOT_LAN_TAT_CA - 1, txt_28, 0);
                            error = 2;
                        }

                        string trichTuTienLuong = winSheetView.Cells[r - 1, TRICH_TU_TIEN_LUONG - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && String.IsNullOrEmpty(trichTuTienLuong))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, TRICH_TU_TIEN_LUONG - 1, txt_33, 0);
                            error = 2;
                        }

                        string trichMst = winSheetView.Cells[r - 1, TRICH_TU_TIEN_LUONG_MA_SO_THUE - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && String.IsNullOrEmpty(trichMst))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, TRICH_TU_TIEN_LUONG_MA_SO_THUE - 1, txt_36, 0);
                            error = 2;
                        }

                        // Column U is required only when column P (per-payee payment) is ticked on
                        // a row whose column E equals MA_HOP_DONG.
                        string beforeFifteenYear = winSheetView.Cells[r - 1, THU_NHAP_MIEN_THUE_CHI_TRA_THEO_NLP - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && nopTheoTungNgLDonnn != false && String.IsNullOrEmpty(beforeFifteenYear))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, THU_NHAP_MIEN_THUE_CHI_TRA_THEO_NLP - 1, txt_35, 0);
                            error = 2;
                        }

                        string soKyThue = winSheetView.Cells[r - 1, THU_NHAP_MIEN_THUE_18_NAM_SO_KY - 1].Text.Trim();
                        // Columns W and Y are required whenever column P is ticked, without the
                        // column E condition the neighbouring checks use.
                        if (nopTheoTungNgLDonnn && String.IsNullOrEmpty(soKyThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, THU_NHAP_MIEN_THUE_18_NAM_SO_KY - 1, txt_34, 0);
                            error = 2;
                        }

                        string thueSuatPhaiNop = winSheetView.Cells[r - 1, THUE_SUAT_PHAI_NOP_THEO_NLP - 1].Text.Trim();
                        if (nopTheoTungNgLDonnn && String.IsNullOrEmpty(thueSuatPhaiNop))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, THUE_SUAT_PHAI_NOP_THEO_NLP - 1, txt_34, 0);
                            error = 2;
                        }

                        double thueSuatChiTra = Convert.ToDouble(winSheetView.Cells[r - 1, THUE_SUAT_CHI_TRA_THEO_NLP - 1].Value);
                        if (P1_MA_BO == MA_HOP_DONG && nopTheoTungNgLDonnn != false && thueSuatChiTra == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, THUE_SUAT_CHI_TRA_THEO_NLP - 1, txt_35, 0);
                            error = 2;
                        }

                        #region Từ ngày - đến ngày
                        // Column AA is read as an integer and used only by the amount check
                        // further down. Convert.ToInt32 rounds a fractional value to the nearest
                        // even integer, so 0.5 becomes 0.
                        int thuNgan = Convert.ToInt32(winSheetView.Cells[r - 1, CQ_CAP_CHUNG_TU - 1].Value);
                        string fromDate = winSheetView.Cells[r - 1, TU_NGAY - 1].Text.Trim();
                        // Both dates in columns AB and AC are required on every row, whatever its
                        // column E value or exemption.
                        if (String.IsNullOrEmpty(fromDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, TU_NGAY - 1, txt_33, 0);
                            error = 2;
                        }
                        string toDate = winSheetView.Cells[r - 1, DEN_NGAY - 1].Text.Trim();
                        if (String.IsNullOrEmpty(toDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, DEN_NGAY - 1, txt_33, 0);
                            error = 2;
                        }

                        // The ordering check gets the group's first row and the current row, the
                        // exemption column AI, and three messages. Only its false result is acted
                        // on here, by raising the level to 2.
                        if (!CheckDenNgayNhoHonTuNgay(winSheetView, ketHop, r, TU_NGAY, DEN_NGAY, txt_39_40_41, txt_45_46, txt_47_48, false, URL_HD_NUOC_NGOAI))
                            error = 2;
                        #endregion

                        #region Cùng HĐ các kỳ phải liền nhau
                        // Continuity of periods for the same contract is judged by this helper
                        // over the whole table description. Here only a false result matters.
                        bool tut = CheckCungHDCacKyPhaiLienTiep(winSheetView, SheetInfo, r, MA_LOAI_HD, MA_BO, TU_NGAY, DEN_NGAY, URL_HD_NUOC_NGOAI, BO_SUNG_THU_SUAT, txt_24_1, txt_22_1);
                        if (!tut)
                            error = 2;
                        #endregion

                        // Column AE is checked by row type. For a MA_HOP_DONG row, zero is flagged
                        // with txt_41 only when column AA is above 0. For example, AA = 0 with AE
                        // empty passes, while AA = 3 with AE empty is flagged. For any other row,
                        // zero is always flagged with txt_39_40.
                        double thueTCC = Convert.ToDouble(winSheetView.Cells[r - 1, SO_TIEN_CHI_TRA_THUE - 1].Value);
                        if (P1_MA_BO == MA_HOP_DONG && thuNgan > 0 && thueTCC == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, SO_TIEN_CHI_TRA_THUE - 1, txt_41, 0);
                            error = 2;
                        }
                        else if (P1_MA_BO != MA_HOP_DONG && thueTCC == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, SO_TIEN_CHI_TRA_THUE - 1, txt_39_40, 0);
                            error = 2;
                        }

                        string cmtNd = winSheetView.Cells[r - 1, SO_CMT_HO_CHIEU - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && String.IsNullOrEmpty(cmtNd))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, SO_CMT_HO_CHIEU - 1, txt_33, 0);
                            error = 2;
                        }

                        string chucvu = winSheetView.Cells[r - 1, CHUC_VU - 1].Text.Trim();

                        // Column AV is required for MA_HOP_DONG rows. A present value is passed to
                        // CheckSaiCauTrungMaHD together with the general info, and only its false
                        // result raises the level.
                        string ngayCap = winSheetView.Cells[r - 1, NGAY_CAP - 1].Text.Trim();
                        if (P1_MA_BO == MA_HOP_DONG && String.IsNullOrEmpty(ngayCap))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheetView, r - 1, NGAY_CAP - 1, txt_33, 0);
                            error = 2;
                        }
                        if (P1_MA_BO == MA_HOP_DONG && !String.IsNullOrEmpty(ngayCap))
                        {
                            if (!CheckSaiCauTrungMaHD(winSheetView, TTinChung, NGAY_CAP, r))
                                error = 2;
                        }
                    }
                    #endregion
                    if (PeriodInfo.KieuKy == "D_D" && dicHopDongTmp.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(winSheetView, ketHop - 1, MA_HD - 1, txt_35_36_37, 0);
                        error = 2;
                    }
                }

                // Kiểm tra chọn Hợp đồng trùng lặp kỳ tính thuế
                if (!CheckChonHopDongTrungKy(winSheetView, SheetInfo, MA_BO, MA_LOAI_HD, MA_HD, txt_39, false))
                {
                    // Three whole-sheet checks run once after all groups: duplicate periods, first
                    // contract choice, and consecutive contracts. Each gets false as its last
                    // argument and its own message, and any failure sets the level to 2.
                    error = 2;
                }

                // Kiểm tra chọn hợp đồng ban đầu
                if (!CheckChonHopDongDauTien(winSheetView, SheetInfo, MA_BO, MA_LOAI_HD, MA_HD, txt_40, false))
                {
                    error = 2;
                }

                // The message for the consecutive-contract check is read from row 51 of the last
                // sheet. It is fetched separately from the messages at the start of the try block.
                string txt_45_46_Tab2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                if (!Check2HopDongKhongDuocLienTiep(winSheetView, SheetInfo, MA_BO, MA_LOAI_HD, MA_HD, txt_45_46_Tab2, false))
                    error = 2;
                #endregion
                #region Set lỗi ra tab

                #region Tab chi tiết
                // The tab colour reflects the whole pass, including any level carried in through
                // levelWarning key 0.
                if (error == 2)
                    winSheetView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (error == 1)
                    winSheetView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                {
                    winSheetView.FpSpread.TabStrip[2].BackColor = Color.White;
                }
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // On an exception the tab colour is left as it was, and any pink marks already set
                // in this pass stay on the sheet.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Loads the purpose catalogue from Catalogue_DM_Muc_dich_SD.xml under pathFile, joined
        /// with a backslash. Each Item's Value attribute is split on the literal "###": part 0
        /// becomes the code and part 1 the text. For example, "01###Abc" adds "01" -&gt; "Abc" and
        /// "Abc" -&gt; ["01","Abc"]. A missing file returns null and leaves the caches as they
        /// were.
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                // The cache is reused only while non-empty, so a catalogue that parsed to no items
                // is read again on every call.
                if (dicDMMucDichTmp.Count > 0) return dicDMMucDichTmp;
                string path = pathFile + "\\Catalogue_DM_Muc_dich_SD.xml";
                Dictionary<string, string[]> dicTmp1 = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                //Load the file into the XmlDocument object.
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);

                XmlNodeList myNode = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode xmlNodeChild in myNode)
                {
                    // An Item without a Value attribute, or a value lacking "###", throws here.
                    // The catch then returns null and neither cache is replaced.
                    string content = xmlNodeChild.Attributes["Value"].Value;
                    string[] getTextCatalogue = Regex.Split(content, "###");
                    string code_Catalogue = getTextCatalogue[0];
                    string getText_Catalogue = getTextCatalogue[1];
                    // Add throws on a repeated code or a repeated text, so duplicates on either
                    // side make the whole load return null.
                    dicTmp.Add(code_Catalogue, getText_Catalogue);
                    dicTmp1.Add(getTextCatalogue[1], getTextCatalogue);
                }
                // Both caches are assigned only after every item has parsed, so a failing file
                // never leaves them half filled.
                this.dicDMMucDich = dicTmp1;
                this.dicDMMucDichTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the contract status catalogue from Catalogue_DM_trang_thai_HD.xml with the same
        /// split-on-"###" format and paired caches as the purpose catalogue.
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                string path = pathFile + "\\Catalogue_DM_trang_thai_HD.xml";
                // The path is built before the cache test, but nothing is read from disk when the
                // cached code-to-text dictionary is non-empty.
                if (dicDMTTHopDongTmp.Count > 0) return dicDMTTHopDongTmp;
                Dictionary<string, string[]> dicTmp1 = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                //Load the file into the XmlDocument object.
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList myNode = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode xmlNodeChild in myNode)
                {
                    string content = xmlNodeChild.Attributes["Value"].Value;
                    string[] getTextCatalogue = Regex.Split(content, "###");
                    // An item whose value has no "###" splits into a single part and is skipped
                    // rather than failing the load. A repeated code or text still throws in Add
                    // and makes the method return null.
                    if (getTextCatalogue.Length > 1)
                    {
                        string code_Catalogue = getTextCatalogue[0];
                        string getText_Catalogue = getTextCatalogue[1];
                        dicTmp.Add(code_Catalogue, getText_Catalogue);
                        dicTmp1.Add(getTextCatalogue[1], getTextCatalogue);
                    }
                }
                this.dicDMTTHopDong = dicTmp1;
                this.dicDMTTHopDongTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the contract-and-period catalogue from Catalogue_HopDongVaKy.xml. It follows the
        /// same rules as the status catalogue: items without "###" are skipped, duplicates fail the
        /// load, and the non-empty code-to-text cache is returned without reading the file.
        /// </summary>
        public Dictionary<string, string> GetDMHopDong1(string pathFile)
        {
            try
            {
                string path = pathFile + "\\Catalogue_HopDongVaKy.xml";
                if (dicDMHopDongTmp.Count > 0) return dicDMHopDongTmp;
                Dictionary<string, string[]> dicTmp1 = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                //Load the file into the XmlDocument object.
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList myNode = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode xmlNodeChild in myNode)
                {
                    string content = xmlNodeChild.Attributes["Value"].Value;
                    string[] getTextCatalogue = Regex.Split(content, "###");
                    if (getTextCatalogue.Length > 1)
                    {
                        string code_Catalogue = getTextCatalogue[0];
                        string getText_Catalogue = getTextCatalogue[1];
                        dicTmp.Add(code_Catalogue, getText_Catalogue);
                        dicTmp1.Add(getTextCatalogue[1], getTextCatalogue);
                    }
                }
                this.dicDMHopDong = dicTmp1;
                this.dicDMHopDongTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the wards whose key begins with the managing tax office code in
        /// _PeriodInfo.maCQTQuanLy, taken from the shared HTKKWinDictionaryDiaDanh.dicPhuongXa. The
        /// filter is recomputed on every call and replaces the dicDMPhuongXaTheoCQTTmp field each
        /// time.
        /// </summary>
        public Dictionary<string, string> GetPhuongXaTheoCQT(string pathFile)
        {
            try
            {
                // Từ điển chứa toàn bộ các Phường xã
                Dictionary<string, string> dicPhuongXaTmp = HTKKWinDictionaryDiaDanh.dicPhuongXa;

                // Lọc ra những phường xã theo CQT đang quản lý
                dicDMPhuongXaTheoCQTTmp = dicPhuongXaTmp.Where(x => x.Key.Substring(0, 5) == _PeriodInfo.maCQTQuanLy)
                    .ToDictionary(p => p.Key, p => p.Value);

                Dictionary<string, string[]> dicTmp1 = new Dictionary<string, string[]>();
                foreach (KeyValuePair<string, string> dic in dicDMPhuongXaTheoCQTTmp)
                {
                    string[] arr = new string[2];
                    arr[0] = dic.Key;
                    arr[1] = dic.Value;
                    // Keyed by ward name; a repeated name keeps the last ward.
                    dicTmp1[dic.Value] = arr;
                }

                return dicDMPhuongXaTheoCQTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Handles a click on the first sheet and keeps the two checkboxes at khaiTheoPLuatDanSu
        /// and khaiTheoPLuatDanThue from both being ticked. Only the clicked row is compared, not
        /// idxCol, so a click anywhere on either row takes this path.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int[] arrCellId = GeneralFunctions.ArrayCellId("U_211");

                // Each position array is used as [column, row]: element 1 is the row compared with
                // idxRow and element 0 is the column.
                if (idxRow != khaiTheoPLuatDanSu[1] && idxRow != khaiTheoPLuatDanThue[1]) return;
                SheetView sheet = winFpSpread.Sheets[0];

                bool valueKhaiTheoPLDS = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool valueKhaiTheoPLDT = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // Ticking one box clears the other in both the sheet and the local copy. For
                // example, a click on the first row that leaves it true sets the second cell to
                // false before the lock refresh. Unticking a box changes nothing else.
                if (idxRow == khaiTheoPLuatDanSu[1] && valueKhaiTheoPLDS)
                {
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = false;
                    valueKhaiTheoPLDT = false;
                }
                if (idxRow == khaiTheoPLuatDanThue[1] && valueKhaiTheoPLDT)
                {
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    valueKhaiTheoPLDS = false;
                }

                if (valueKhaiTheoPLDS)
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
                else
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);

                if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                    return;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
