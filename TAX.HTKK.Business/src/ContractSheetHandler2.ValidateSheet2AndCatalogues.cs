/*
 * Checks the contract rows on the third sheet of the spread and marks every failing cell pink,
 * passing a message text that is read from column E of the last sheet. The validator clears
 * earlier markings, groups rows with LayCacHangCungHopDong, runs per-row field checks and the
 * shared Check* helpers, and then colours the third tab by the worst warning level. GetDMMucDich,
 * GetDMTrangThai and GetDMHopDong1 load XML catalogues into code-to-name maps and cache them in
 * fields of the partial class. GetPhuongXaTheoCQT filters a shared place dictionary by the
 * period's tax office code. ButtonClick_0 keeps two checkboxes on the first sheet mutually
 * exclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Text.RegularExpressions;
using System.Data;
using TAX.HTKK.Utilities;
using System.IO;
using System.Reflection;
using FarPoint.Win;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// Validates the third sheet and reports the result only through cell colours and the third
        /// tab's colour. levelWarning is only read, never written back. Warning level 2 means pink,
        /// 1 means yellow, and anything else means white.
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread
            , TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo
            , TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung
            , TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int numberWarning = 0;
            // The starting level is the value stored under key 0, or 0 when that key is absent.
            // Every failed check below raises it to 2, so it never goes back down during one run.
            levelWarning.TryGetValue(0, out numberWarning);

            // The sheet and its layout info are both taken at index 2. The method returns before
            // touching any colour when the layout entry is null.
            SheetView wsBC36 = winFpSpread.Sheets[2];
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
            if (sheetInfo == null) return;
            // The column letters are converted with ColumnLettersToIndex, and every Cells access
            // below subtracts 1, so the code treats the helper's result as one-based. For example,
            // column F is passed as dataColumn_Ten_Nha_Thau - 1.
            int dataFirstColumn = HTKKFile.ColumnLettersToIndex("D");
            int dataColumn = HTKKFile.ColumnLettersToIndex("B");
            int dataColumn_MA_Hop_Dong = HTKKFile.ColumnLettersToIndex("E");
            int dataColumn_Ten_Nha_Thau = HTKKFile.ColumnLettersToIndex("F");
            int dataColumn_Ma_So_Thue = HTKKFile.ColumnLettersToIndex("G");
            int dataColumn_TinhTrangHoaDon = HTKKFile.ColumnLettersToIndex("J");
            int dataColumn_SoHopDong = HTKKFile.ColumnLettersToIndex("L");
            int dataColumn_SoHopDongKhongXacDinh = HTKKFile.ColumnLettersToIndex("O");

            int dataColumn_HD_Ha_Tang = HTKKFile.ColumnLettersToIndex("P");
            int dataColumn_HD_Ha_Tang_TGBH = HTKKFile.ColumnLettersToIndex("Q");
            int dataColumn_HD_Ha_Tang_Cung_Cap = HTKKFile.ColumnLettersToIndex("R");
            int dataColumn_HD_Ha_Tang_Lap_May = HTKKFile.ColumnLettersToIndex("S");
            int dataColumn_Chi_Tiet = HTKKFile.ColumnLettersToIndex("U");
            int dataColumn_MucDich_SD = HTKKFile.ColumnLettersToIndex("T");
            int dataColumn_So_HD_QuaHan = HTKKFile.ColumnLettersToIndex("V");
            int dataColumn_SaiLeTruongDoiHD = HTKKFile.ColumnLettersToIndex("W");
            int dataColumn_QuyetDinhDauTuSo = HTKKFile.ColumnLettersToIndex("Y");
            int dataColumn_CT_Von_Dau_Tu = HTKKFile.ColumnLettersToIndex("X");
            int dataColumn_HD_Gia_Tri_Hop_Dong = HTKKFile.ColumnLettersToIndex("Z");
            int dataColumn_Tu_Ngay = HTKKFile.ColumnLettersToIndex("AA");
            int dataColumn_Den_Ngay = HTKKFile.ColumnLettersToIndex("AB");
            int dataColumn_TTD_Cung_Ky = HTKKFile.ColumnLettersToIndex("AC");
            int dataColumn_TTD_Cung_Ky_So_Dot = HTKKFile.ColumnLettersToIndex("AD");
            int dataColumn_Thue_Suat = HTKKFile.ColumnLettersToIndex("AE");
            int dataColumn_Dien_Giai = HTKKFile.ColumnLettersToIndex("AL");
            int dataColumn_Loai_Bien = HTKKFile.ColumnLettersToIndex("AM");
            int dataColumn_Tinh_Chinh_Ky_Nay = HTKKFile.ColumnLettersToIndex("AN");
            int dataColumn_Tinh_Chinh_Ky_Truoc = HTKKFile.ColumnLettersToIndex("AO");
            int dataColumn_Loai_HD = HTKKFile.ColumnLettersToIndex("AP");
            int dataColumn_Kieu_Chon_Hop_Dong = HTKKFile.ColumnLettersToIndex("AQ");
            int dataColumn_HD_Cua_Dien = HTKKFile.ColumnLettersToIndex("AR");
            int dataColumn_Ma_He_Thong_HD_Cua_Dien = HTKKFile.ColumnLettersToIndex("AS");
            int dataColumn_Ma_Hop_Dong = HTKKFile.ColumnLettersToIndex("AU");
            int dataColumn_He_Thong = HTKKFile.ColumnLettersToIndex("AT");
            int dataColumn_Su_Dung = HTKKFile.ColumnLettersToIndex("AV");
            int dataColumn_SoDong = HTKKFile.ColumnLettersToIndex("AI");
            int dataColumn_SoDongGoc = HTKKFile.ColumnLettersToIndex("AK");
            int dataColumn_LoaiDong = HTKKFile.ColumnLettersToIndex("AJ");

            string path = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
            try
            {

                // Message texts are read from column E of the last sheet at fixed zero-based rows.
                // Each SetNodeBackGroundPink call below passes one of them, so moving those rows
                // on the last sheet changes which text each check shows.
                string MA_HD_NCC_CU_TRU = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_QC_NOI_DUNG = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_MUA_BAN_HDON = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_THANH_TOAN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_GIAY_PHEP = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_MA_SO_THUE = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_SO_HD_QH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_SAI_LE_HD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_SAI_QUYET_DINH_DT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_SAI_TG_BH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_NGAY_HD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_KY_TT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_LAP = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_THUE_SUAP = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_LAP_CHINH_KY_NAY = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_NUOC_CHU_NHA = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_DUOC_THUE = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_KY_TRUOC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_CUA_DIEN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string MA_HD_MA_SO_HC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Only the first table of the sheet is validated. rowStart is the template's first
                // data row and is used one-based, hence the rowStart - 1 when indexing.
                HTKKCMCTableInfo vatTable = sheetInfo.Tables[0];
                int rowStart = vatTable.Location.DataLocationTemplateRowStart;
                // The result maps a key to a list of row numbers. The loops below use those
                // numbers one-based (index - 1) and treat the first row of each list as the
                // group's lead row.
                Dictionary<string, List<int>> dicCacHopDongDP = LayCacHangCungHopDong(wsBC36, sheetInfo, dataColumn);

                // Earlier markings are cleared across all table rows before any new check runs.
                // Without this step, a pink cell from a previous run would stay pink after the
                // user fixed it.
                for (int i = 0; i < vatTable.RowsValues.Count; i++)
                {
                    foreach (var cell in vatTable.RowsInfo.Cells)
                    {
                        // Locked cells only get their background reset, while editable cells go
                        // through RemoveValidate.
                        if (wsBC36.Cells[rowStart + i - 1, cell.CellTemplate.ColIndex - 1].Locked) HTKKFile.RemoveValidateBackGround(wsBC36, rowStart + i - 1, cell.CellTemplate.ColIndex - 1);
                        else HTKKFile.RemoveValidate(wsBC36, rowStart + i - 1, cell.CellTemplate.ColIndex - 1);
                    }
                }

                foreach (var item in dicCacHopDongDP)
                {

                    var tmp1 = item;
                    int indexChungHopDong = tmp1.Value[0];
                    // In a D_D period with more than one group, the lead row of every group gets
                    // column F marked. For example, with two groups both lead rows are flagged,
                    // and with a single group nothing is flagged here.
                    if (PeriodInfo.KieuKy == "D_D" && dicCacHopDongDP.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(wsBC36, indexChungHopDong - 1, dataColumn_Ten_Nha_Thau - 1, MA_HD_DUOC_THUE);
                        numberWarning = 2;
                    }
                }
                // The first data row must always have column F filled, whatever its group or row
                // type.
                string maNCC = wsBC36.Cells[rowStart - 1, dataColumn_Ten_Nha_Thau - 1].Text.Trim();
                if (string.IsNullOrEmpty(maNCC))
                {
                    HTKKFile.SetNodeBackGroundPink(wsBC36, rowStart - 1, dataColumn_Ten_Nha_Thau - 1, MA_HD_NCC_CU_TRU);
                    numberWarning = 2;
                }

                foreach (var item in dicCacHopDongDP)
                {
                    var tmp1 = item;
                    int indexChungHopDong = tmp1.Value[0];
                    // Every row in the group is checked. Most checks apply only when column E
                    // equals MA_HOP_DONG, while a few apply to every row.
                    foreach (int index in tmp1.Value)
                    {
                        string soDong = wsBC36.Cells[index - 1, dataColumn_SoDong - 1].Text.Trim();
                        string maHD = wsBC36.Cells[index - 1, dataColumn_MA_Hop_Dong - 1].Text.Trim();
                        string nhaThau = wsBC36.Cells[index - 1, dataColumn_Ten_Nha_Thau - 1].Text.Trim();
                        // Rows whose column AI text is exactly "1" are exempt from the column F
                        // check. Any other text, including empty, requires a value.
                        if (soDong != "1" && string.IsNullOrEmpty(nhaThau))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Ten_Nha_Thau - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;
                        }

                        string maSoThue = wsBC36.Cells[index - 1, dataColumn_Ma_So_Thue - 1].Text.Trim();
                        // This check and the following MA_HOP_DONG-gated checks all run on one
                        // row, so one row can collect several pink cells with different messages.
                        if (maHD == MA_HOP_DONG && string.IsNullOrEmpty(maSoThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Ma_So_Thue - 1, MA_HD_SAI_QUYET_DINH_DT);
                            numberWarning = 2;
                        }

                        string tinhTrangHoaDon = wsBC36.Cells[index - 1, dataColumn_TinhTrangHoaDon - 1].Text.Trim();
                        // An empty column J gets one message. A non-empty column J that fails
                        // ValidateBase.CheckMaSoThue gets MA_HD_MA_SO_THUE instead, so a cell
                        // never receives both messages.
                        if (maHD == MA_HOP_DONG && HTKKFormater.isNullString(tinhTrangHoaDon))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_TinhTrangHoaDon - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;
                        }
                        else if (maHD == MA_HOP_DONG && !string.IsNullOrEmpty(tinhTrangHoaDon) && !ValidateBase.CheckMaSoThue(tinhTrangHoaDon))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_TinhTrangHoaDon - 1, MA_HD_MA_SO_THUE);
                            numberWarning = 2;
                        }

                        string soHopDong = wsBC36.Cells[index - 1, dataColumn_SoHopDong - 1].Text.Trim();
                        if (maHD == MA_HOP_DONG && string.IsNullOrEmpty(soHopDong))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_SoHopDong - 1, MA_HD_SAI_QUYET_DINH_DT);
                            numberWarning = 2;
                        }

                        string soHopDongKhongXacDinh = wsBC36.Cells[index - 1, dataColumn_SoHopDongKhongXacDinh - 1].Text.Trim();
                        // Column O is optional, but when it has text it must pass the same
                        // CheckMaSoThue test as column J.
                        if (maHD == MA_HOP_DONG && !string.IsNullOrEmpty(soHopDongKhongXacDinh) && !ValidateBase.CheckMaSoThue(soHopDongKhongXacDinh))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_SoHopDongKhongXacDinh - 1, MA_HD_MA_SO_THUE);
                            numberWarning = 2;
                        }

                        // Checkbox values go through Convert.ToBoolean, which turns a null cell
                        // value into false, so an untouched box counts as unchecked.
                        bool hdHangHoa_HangHoaYN = Convert.ToBoolean(wsBC36.Cells[index - 1, dataColumn_HD_Ha_Tang - 1].Value);
                        bool hdHangHoa_TGBHYN = Convert.ToBoolean(wsBC36.Cells[index - 1, dataColumn_HD_Ha_Tang_TGBH - 1].Value);
                        // For MA_HOP_DONG rows, exactly one of columns P and Q must be checked.
                        // With neither checked, both cells get MA_HD_SAI_TG_BH. With both checked,
                        // both get MA_HD_LAP. With exactly one checked, neither message appears.
                        if (maHD == MA_HOP_DONG && !hdHangHoa_HangHoaYN && !hdHangHoa_TGBHYN)
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Ha_Tang - 1, MA_HD_SAI_TG_BH);
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Ha_Tang_TGBH - 1, MA_HD_SAI_TG_BH);
                            numberWarning = 2;
                        }

                        else if (maHD == MA_HOP_DONG && hdHangHoa_HangHoaYN != false && hdHangHoa_TGBHYN)
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Ha_Tang - 1, MA_HD_LAP);
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Ha_Tang_TGBH - 1, MA_HD_LAP);
                            numberWarning = 2;
                        }

                        // Columns R and S are required on every MA_HOP_DONG row, each with its own
                        // message.
                        string cungCap = wsBC36.Cells[index - 1, dataColumn_HD_Ha_Tang_Cung_Cap - 1].Text.Trim();
                        if (maHD == MA_HOP_DONG && string.IsNullOrEmpty(cungCap))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Ha_Tang_Cung_Cap - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;
                        }

                        string lapMay = wsBC36.Cells[index - 1, dataColumn_HD_Ha_Tang_Lap_May - 1].Text.Trim();
                        if (maHD == MA_HOP_DONG && string.IsNullOrEmpty(lapMay))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Ha_Tang_Lap_May - 1, MA_HD_SAI_QUYET_DINH_DT);
                            numberWarning = 2;
                        }

                        string chiTiet = wsBC36.Cells[index - 1, dataColumn_Chi_Tiet - 1].Text.Trim();
                        // Column U is required only when column P is checked on a MA_HOP_DONG row.
                        if (maHD == MA_HOP_DONG && hdHangHoa_HangHoaYN != false && string.IsNullOrEmpty(chiTiet))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Chi_Tiet - 1, MA_HD_SAI_LE_HD);
                            numberWarning = 2;
                        }

                        string saiLeTruongDoiHD = wsBC36.Cells[index - 1, dataColumn_SaiLeTruongDoiHD - 1].Text.Trim();
                        // Unlike most checks, columns W and Y are required on any row with column
                        // P checked, whatever column E holds.
                        if (hdHangHoa_HangHoaYN != false && string.IsNullOrEmpty(saiLeTruongDoiHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_SaiLeTruongDoiHD - 1, MA_HD_SO_HD_QH);
                            numberWarning = 2;
                        }

                        string quyetDinhDauTuSo = wsBC36.Cells[index - 1, dataColumn_QuyetDinhDauTuSo - 1].Text.Trim();
                        if (hdHangHoa_HangHoaYN != false && string.IsNullOrEmpty(quyetDinhDauTuSo))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_QuyetDinhDauTuSo - 1, MA_HD_SO_HD_QH);
                            numberWarning = 2;
                        }

                        double giaTriHD = Convert.ToDouble(wsBC36.Cells[index - 1, dataColumn_HD_Gia_Tri_Hop_Dong - 1].Value);
                        if (maHD == MA_HOP_DONG && hdHangHoa_HangHoaYN != false && giaTriHD == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_HD_Gia_Tri_Hop_Dong - 1, MA_HD_SAI_LE_HD);
                            numberWarning = 2;
                        }

                        // Column AA is read as an integer and used only in the tax-rate check
                        // below. An empty cell gives 0.
                        int tuNgay = Convert.ToInt32(wsBC36.Cells[index - 1, dataColumn_Tu_Ngay - 1].Value);

                        string denNgay = wsBC36.Cells[index - 1, dataColumn_Den_Ngay - 1].Text.Trim();
                        // Columns AB and AC are required on every row, not only on MA_HOP_DONG
                        // rows.
                        if (string.IsNullOrEmpty(denNgay))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Den_Ngay - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;
                        }
                        string ttdCungKy = wsBC36.Cells[index - 1, dataColumn_TTD_Cung_Ky - 1].Text.Trim();
                        if (string.IsNullOrEmpty(ttdCungKy))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_TTD_Cung_Ky - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;
                        }
                        // The helper gets both the group's lead row and the current row. A false
                        // result only raises the level here, since any cell marking is left to the
                        // helper.
                        if (!CheckDenNgayNhoHonTuNgay(wsBC36, indexChungHopDong, index, dataColumn_Den_Ngay, dataColumn_TTD_Cung_Ky, MA_HD_KY_TRUOC, MA_HD_CUA_DIEN, MA_HD_MA_SO_HC, false, dataColumn_SoDong)) numberWarning = 2;
                        // The result is kept in a local and then turned into the warning level.
                        // The helper receives the sheet layout plus the group key, date and period
                        // columns of the current row.
                        bool check_loi_response = CheckCungHDCacKyPhaiLienTiep(wsBC36, sheetInfo, index, dataColumn_MA_Hop_Dong, dataColumn, dataColumn_Den_Ngay, dataColumn_TTD_Cung_Ky, dataColumn_SoDong, dataColumn_TTD_Cung_Ky_So_Dot, MA_HD_KY_TT, MA_HD_NGAY_HD);
                        if (!check_loi_response) numberWarning = 2;

                        // Column AE is converted like column Z, so empty means 0. A MA_HOP_DONG
                        // row is flagged only when AA is above 0 and AE is 0. For example, AA = 3
                        // and AE empty is flagged, while AA empty and AE empty is not. Every other
                        // row with AE equal to 0 gets MA_HD_THUE_SUAP.
                        double thueSuat = Convert.ToDouble(wsBC36.Cells[index - 1, dataColumn_Thue_Suat - 1].Value);
                        if (maHD == MA_HOP_DONG && tuNgay > 0 && thueSuat == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Thue_Suat - 1, MA_HD_LAP_CHINH_KY_NAY);
                            numberWarning = 2;
                        }
                        else if (maHD != MA_HOP_DONG && thueSuat == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Thue_Suat - 1, MA_HD_THUE_SUAP);
                            numberWarning = 2;
                        }

                        // Columns AU and AV are required on MA_HOP_DONG rows and share the
                        // MA_HD_NCC_CU_TRU message.
                        string maHopDong = wsBC36.Cells[index - 1, dataColumn_Ma_Hop_Dong - 1].Text.Trim();
                        if (maHD == MA_HOP_DONG && string.IsNullOrEmpty(maHopDong))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Ma_Hop_Dong - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;
                        }

                        string suDung = wsBC36.Cells[index - 1, dataColumn_Su_Dung - 1].Text.Trim();
                        if (maHD == MA_HOP_DONG && string.IsNullOrEmpty(suDung))
                        {
                            HTKKFile.SetNodeBackGroundPink(wsBC36, index - 1, dataColumn_Su_Dung - 1, MA_HD_NCC_CU_TRU);
                            numberWarning = 2;

                        }
                        // CheckSaiCauTrungMaHD runs only when AV has text, so an empty AV gets
                        // just the message from the previous check.
                        if (maHD == MA_HOP_DONG && !string.IsNullOrEmpty(suDung))
                        {
                            if (!CheckSaiCauTrungMaHD(wsBC36, TTinChung, dataColumn_Su_Dung, index)) numberWarning = 2;
                        }



                    }
                    // After the row loop, the lead-row rule from the first group loop is applied
                    // again with the same condition and message.
                    if (PeriodInfo.KieuKy == "D_D" && dicCacHopDongDP.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(wsBC36, indexChungHopDong - 1, dataColumn_Ten_Nha_Thau - 1, MA_HD_DUOC_THUE);
                        numberWarning = 2;
                    }
                }

                // The sheet-wide checks run once, after all groups. Each helper receives the group
                // key column, column E and column F, plus the message for its own rule.
                if (!CheckChonHopDongTrungKy(wsBC36, sheetInfo, dataColumn, dataColumn_MA_Hop_Dong, dataColumn_Ten_Nha_Thau, MA_HD_THANH_TOAN, false))
                {
                    numberWarning = 2;
                }

                if (!CheckChonHopDongDauTien(wsBC36, sheetInfo, dataColumn, dataColumn_MA_Hop_Dong, dataColumn_Ten_Nha_Thau, MA_HD_GIAY_PHEP, false))
                {
                    numberWarning = 2;
                }
                // This message is read at zero-based row 51 of the last sheet, later than the
                // other texts, and is used only by Check2HopDongKhongDuocLienTiep.
                string MA_HD_NCC_CU_TRU_2353 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                if (!Check2HopDongKhongDuocLienTiep(wsBC36, sheetInfo, dataColumn, dataColumn_MA_Hop_Dong, dataColumn_Ten_Nha_Thau, MA_HD_NCC_CU_TRU_2353, false)) numberWarning = 2;
                // The tab colour is set only when every step above finished without an exception.
                if (numberWarning == 2) wsBC36.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (numberWarning == 1) wsBC36.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                {
                    wsBC36.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as a non-numeric cell in a converted column, is logged and
                // ends the run. Pink cells set before the failure remain, and the tab keeps its
                // previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Returns the cached code-to-name map when it already has entries. Otherwise it builds the
        /// map from the catalogue XML in pathFile and also stores a name-to-parts map in
        /// dicDMMucDich.
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {

                // The cache counts only when it is non-empty. An empty catalogue is therefore
                // reloaded on every call.
                if (dicDMMucDichTmp.Count > 0) return dicDMMucDichTmp;

                string path = pathFile + "\\Catalogue_DM_Muc_dich_SD.xml";
                Dictionary<string, string[]> dicXD = new Dictionary<string, string[]>();
                Dictionary<string, string> dicXDTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                // A missing file returns null without touching the caches, so a later call tries
                // again.
                if (!File.Exists(path)) return null;
                doc.Load(path);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                string value;
                string[] vl;
                string key, ten;
                foreach (XmlNode nodeParent in nodeList)
                {
                    value = nodeParent.Attributes["Value"].Value;
                    // Each Item's Value attribute is split on "###". Part 0 is the code and part 1
                    // is the name, so "01###A" gives key "01" and name "A". A value without "###"
                    // has no part 1, and the resulting exception makes the method log and return
                    // null.
                    vl = Regex.Split(value, "###");
                    key = vl[0];
                    ten = vl[1];
                    // Dictionary.Add throws on a repeated code or a repeated name, so a catalogue
                    // with duplicates makes the method return null.
                    dicXDTmp.Add(key, ten);
                    dicXD.Add(vl[1], vl);
                }
                // Both fields are assigned only after the whole file was read, so a failure
                // partway through leaves the caches as they were.
                dicDMMucDich = dicXD;
                dicDMMucDichTmp = dicXDTmp;
                return dicXDTmp;

            }
            catch (Exception ex)
            {
                // Callers receive null both for a load failure and for a missing file.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Works like GetDMMucDich on the contract status catalogue, and fills dicDMTTHopDong and
        /// dicDMTTHopDongTmp.
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                string path = pathFile + "\\Catalogue_DM_trang_thai_HD.xml";
                if (dicDMTTHopDongTmp.Count > 0) return dicDMTTHopDongTmp;
                Dictionary<string, string[]> dicXD = new Dictionary<string, string[]>();
                Dictionary<string, string> dicXDTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                if (!File.Exists(path)) return null;
                doc.Load(path);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                string value;
                string[] vl;
                string key, ten;
                foreach (XmlNode nodeParent in nodeList)
                {
                    value = nodeParent.Attributes["Value"].Value;
                    vl = Regex.Split(value, "###");
                    // Items whose value has no "###" part are skipped here instead of causing a
                    // failure. Repeated codes or names still throw and lead to null.
                    if(vl.Length > 1)
                    {
                        key = vl[0];
                        ten = vl[1];
                        dicXDTmp.Add(key, ten);
                        dicXD.Add(vl[1], vl);
                    }
                }
                dicDMTTHopDong = dicXD;
                dicDMTTHopDongTmp = dicXDTmp;
                return dicXDTmp;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same loader pattern for the contract-and-period catalogue. Items without "###" are
        /// skipped, and the results are cached in dicDMHopDong and dicDMHopDongTmp.
        /// </summary>
        public Dictionary<string, string> GetDMHopDong1(string pathFile)
        {
            try
            {
                string path = pathFile + "\\Catalogue_HopDongVaKy.xml";
                // The cached map is returned when it is non-empty, before the file is even
                // checked.
                if (dicDMHopDongTmp.Count > 0) return dicDMHopDongTmp;
                Dictionary<string, string[]> dicXD = new Dictionary<string, string[]>();
                Dictionary<string, string> dicXDTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                if (!File.Exists(path)) return null;
                doc.Load(path);
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                string value;
                string[] vl;
                string key, ten;
                foreach (XmlNode nodeParent in nodeList)
                {
                    value = nodeParent.Attributes["Value"].Value;
                    vl = Regex.Split(value, "###");
                    if (vl.Length > 1)
                    {
                        key = vl[0];
                        ten = vl[1];
                        dicXDTmp.Add(key, ten);
                        dicXD.Add(vl[1], vl);
                    }
                }
                dicDMHopDong = dicXD;
                dicDMHopDongTmp = dicXDTmp;
                return dicXDTmp;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Builds the subset of HTKKWinDictionaryDiaDanh.dicPhuongXa that belongs to the period's
        /// managing tax office. Unlike the catalogue loaders, it recomputes the result on every
        /// call.
        /// </summary>
        public Dictionary<string, string> GetPhuongXaTheoCQT(string pathFile)
        {
            try
            {
                var allPhuongXa = HTKKWinDictionaryDiaDanh.dicPhuongXa;
                // A key matches when its first five characters equal _PeriodInfo.maCQTQuanLy. For
                // example, with office code "10101", a key "10101001" is kept and "10102005" is
                // dropped. A key shorter than five characters makes Substring throw, and the
                // method then returns null.
                dicDMPhuongXaTheoCQTTmp = allPhuongXa.Where(x => x.Key.Substring(0, 5) == _PeriodInfo.maCQTQuanLy).ToDictionary(p => p.Key, p => p.Value);

                Dictionary<string, string[]> dicXD = new Dictionary<string, string[]>();
                foreach (var phuongXaCQT in dicDMPhuongXaTheoCQTTmp)
                {
                    string[] dr = new string[2];
                    dr[0] = phuongXaCQT.Key;
                    dr[1] = phuongXaCQT.Value;
                    dicXD[phuongXaCQT.Value] = dr;
                }
                // The filtered map is also kept in dicDMPhuongXaTheoCQTTmp. Calling the method
                // again replaces it.
                return dicDMPhuongXaTheoCQTTmp;
            }
            catch (Exception ex)
            {
                // On failure the field may still hold the previous filter result, while the caller
                // gets null.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Handles a click on the first sheet and reacts only to the rows of the two checkboxes.
        /// Each position array stores the column at [0] and the row at [1].
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long idxRow
            , long idxCol)
        {
            try
            {
                int[] yellowArea = GeneralFunctions.ArrayCellId("U_211");
                // A click on any other row leaves the sheet untouched. The column is not compared,
                // so any click on either checkbox's row gets through.
                if (!(idxRow == khaiTheoPLuatDanSu[1] || idxRow == khaiTheoPLuatDanThue[1])) return;
                SheetView wsBC03a = winFpSpread.Sheets[0];
                // Both checkbox states are read from the first sheet after the click has changed
                // the clicked one. Null values count as false.
                bool khaiTheo_PLuatDanSu = Convert.ToBoolean(wsBC03a.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheo_PLuatDanThue = Convert.ToBoolean(wsBC03a.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // Checking one box clears the other, both in the cell and in the local copy.
                // Unchecking a box leaves the other as it is, so both can end up unchecked but
                // never both checked.
                if (idxRow == khaiTheoPLuatDanSu[1] && khaiTheo_PLuatDanSu)
                {
                    wsBC03a.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = false;
                    khaiTheo_PLuatDanThue = false;
                }
                if (idxRow == khaiTheoPLuatDanThue[1] && khaiTheo_PLuatDanThue)
                {
                    wsBC03a.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    khaiTheo_PLuatDanSu = false;
                }
                // Locking and unlocking follow once the two boxes are consistent, and
                // CheckChonLoaiNopThue runs last on the whole spread.
                if (khaiTheo_PLuatDanSu) LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
                else LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
                // The return value ends the method either way, so the check matters only for its
                // effect on the spread.
                if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo)) return;
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
