/*
 * Reacts to edits and clicks in the spreadsheet of a tax form. CellChange_2 handles sheet 2. It
 * resolves lookups for the edited cell and groups the table's rows by the STT text before the
 * first dot, taking each group's first row as its head. It then recalculates group totals, totals
 * across groups with the same MST and the summary cells on sheet 0, followed by checks, locking
 * and copying of shared values. CellClick_2 must run before an MST edit so that _valueMstOld holds
 * the pre-edit value, which CellChange_2 uses to find groups still on the old MST. CellChange_3 to
 * CellChange_5 only recompute two summary figures when column D changes, and the two helper
 * methods turn matching rows into subsets of the grouping.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        /// <summary>
        /// Handles an edit on sheet 2. iRow and iCol are one-based, which is why every Cells access
        /// subtracts 1. Each block below runs only when the edited column calls for it. Several
        /// steps return early, and an early return also skips the row-height update at the end.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                // Sheet 2 of the control is paired with SheetInfos[2]. A missing sheet description
                // ends the call before any column work.
                SheetView sView2 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo2 = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo2 == null) return;


                // Column letters become indices that the code treats as one-based. Later range
                // tests, such as "AA up to but not including AM", depend on these letters keeping
                // their order.
                int colSTT = HTKKFile.ColumnLettersToIndex("B");
                int colLoai = HTKKFile.ColumnLettersToIndex("D");
                int colKyHieuHD = HTKKFile.ColumnLettersToIndex("E");
                int colTenHD = HTKKFile.ColumnLettersToIndex("F"); //Tên hợp đồng
                int colNgayKy = HTKKFile.ColumnLettersToIndex("G");
                int colMST = HTKKFile.ColumnLettersToIndex("J");
                int colQuocTich = HTKKFile.ColumnLettersToIndex("L");
                int colMucDich = HTKKFile.ColumnLettersToIndex("O");
                int colQuyetToan = HTKKFile.ColumnLettersToIndex("P");
                int colBatDongSan = HTKKFile.ColumnLettersToIndex("Q");
                int colTenKhuVuc = HTKKFile.ColumnLettersToIndex("R");
                int colTinh = HTKKFile.ColumnLettersToIndex("S");
                int colDienTich = HTKKFile.ColumnLettersToIndex("U");
                int colDonViCQT = HTKKFile.ColumnLettersToIndex("T");
                int colMaPXA = HTKKFile.ColumnLettersToIndex("V");
                int colTenPXA = HTKKFile.ColumnLettersToIndex("W");
                int colPhuongThuc = HTKKFile.ColumnLettersToIndex("Y");

                int colDonViDoanhNghiep = HTKKFile.ColumnLettersToIndex("X");
                int colTinhDoanhNghiep = HTKKFile.ColumnLettersToIndex("Z");
                int colMaPXADoanhNghiep = HTKKFile.ColumnLettersToIndex("AA");
                int colTenPXADoanhNghiep = HTKKFile.ColumnLettersToIndex("AB");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("AC");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("AD");
                int colKyThanhToanOnDinh = HTKKFile.ColumnLettersToIndex("AE");
                int colGiaTriHD = HTKKFile.ColumnLettersToIndex("AL");
                int colDoanhThuBinhQuanThang = HTKKFile.ColumnLettersToIndex("AM");
                int colDoanhThuPhatSinhTrongNam = HTKKFile.ColumnLettersToIndex("AN");
                int colDoanhThuTinhThueTrongNam = HTKKFile.ColumnLettersToIndex("AO");
                int colCaNhanPTNTGiamTruTG = HTKKFile.ColumnLettersToIndex("AP");
                int colDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("AQ");
                int colMaHopDong = HTKKFile.ColumnLettersToIndex("AU");
                int colTenDonViNNUT = HTKKFile.ColumnLettersToIndex("AT");
                int colKyHieuHieuHDNNUT = HTKKFile.ColumnLettersToIndex("AV");
                int colLoaiNopThue = HTKKFile.ColumnLettersToIndex("AI");
                int colMSTCaNhan = HTKKFile.ColumnLettersToIndex("AK");
                int colMSTDoanhNghiep = HTKKFile.ColumnLettersToIndex("AJ");

                // Paths used to find static cells on sheet 0 by their Path. The ct23 and ct24
                // cells receive the form-wide totals, and the maHDong cell receives the head row's
                // symbol in D_D periods.
                string path_maHD = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string path_ct23 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string path_ct24 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                // Header values are read from fixed zero-based rows 47, 39, 40, 49, 52 and 53 in
                // column E of the last sheet. They are passed as arguments to the checks below.
                string denNgayThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string denKyThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string denNgayHienTai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string denNgayQuyetToan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string tuNgayQuyetToan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string denNgayQuyetToan2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // These column sets are handed to LockUnLockDongHopDongHoacKy near the end.
                // colMaHoaDH and colDoanhThuBinhQuan both hold only column AM.
                List<int> colCheckSua = new List<int>();
                colCheckSua.Add(colNgayKy);
                colCheckSua.Add(colMST);
                colCheckSua.Add(colQuocTich);
                colCheckSua.Add(colMucDich);
                colCheckSua.Add(colQuyetToan);
                colCheckSua.Add(colBatDongSan);
                colCheckSua.Add(colTenKhuVuc);
                colCheckSua.Add(colTinh);
                colCheckSua.Add(colDienTich);
                colCheckSua.Add(colMaPXA);
                colCheckSua.Add(colTenPXA);
                colCheckSua.Add(colPhuongThuc);
                colCheckSua.Add(colGiaTriHD);

                List<int> colCheckFont = new List<int>();
                colCheckFont.Add(colTinhDoanhNghiep);
                colCheckFont.Add(colMaHopDong);
                colCheckFont.Add(colKyHieuHieuHDNNUT);

                List<int> colMaHoaDH = new List<int>();
                colMaHoaDH.Add(colDoanhThuBinhQuanThang);

                List<int> colMaHopDong_1 = new List<int>();
                colMaHopDong_1.Add(colGiaTriHD);
                colMaHopDong_1.Add(colCaNhanPTNTGiamTruTG);
                colMaHopDong_1.Add(colDoanhThuTinhThueTrongKy);

                List<int> colDoanhThu = new List<int>();
                colDoanhThu.Add(colDenNgay);

                List<int> colQuocTichTenNN = new List<int>();
                colQuocTichTenNN.Add(colTenPXADoanhNghiep);
                colQuocTichTenNN.Add(colTuNgay);
                colQuocTichTenNN.Add(colKyThanhToanOnDinh);

                List<int> colGiaSONN = new List<int>();
                colGiaSONN.Add(colTenHD);

                List<int> colLoaiThuNhap = new List<int>();
                colLoaiThuNhap.Add(colMaPXADoanhNghiep);

                List<int> colDoanhThuBinhQuan = new List<int>();
                colDoanhThuBinhQuan.Add(colDoanhThuBinhQuanThang);

                // Find returns null when no static cell has the path, and that value is passed on
                // unchanged to the sheet 0 total functions.
                HTKKCMCCellInfo cDoanhThu = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path == path_ct23);
                HTKKCMCCellInfo cDoanhThuTinhThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path == path_ct24);

                // Holds the groups whose totals are recalculated together: the groups sharing the
                // head row's MST, widened after an MST edit by the groups still under the old MST.
                Dictionary<string, List<int>> cacHopDongCungMSTCungNam = new Dictionary<string, List<int>>();
                HTKKCMCTableInfo tableToKhai = sheetInfo2.Tables[0];

                try
                {
                    if (iCol == colDienTich)
                    {
                        // The typed text in U is looked up in dicDMMucDich. A two-element result
                        // writes its first element into T and replaces the typed text with the
                        // second, so the cell ends up holding the stored form.
                        string[] outputs = dicDMMucDich[sView2.Cells[(int)iRow - 1, colDienTich - 1].Text.Trim()];
                        if (outputs.Length == 2) //Tìm thấy
                        {
                            sView2.Cells[(int)iRow - 1, colDonViCQT - 1].Text = outputs[0];
                            sView2.Cells[(int)iRow - 1, colDienTich - 1].Text = outputs[1];
                        }
                    }
                    if (iCol == colMaHopDong)
                    {
                        string strtext = sView2.Cells[(int)iRow - 1, colMaHopDong - 1].Text.Trim();
                        // An empty code cell leaves everything as it is. An unknown code clears
                        // the name in AT, and a known two-element entry fills AT and rewrites the
                        // code with the stored spelling.
                        if (!string.IsNullOrEmpty(strtext))
                        {
                            string[] outputs;
                            if (!dicDMTTHopDong.TryGetValue(strtext, out outputs))
                                sView2.Cells[(int)iRow - 1, colTenDonViNNUT - 1].Text = "";
                            else if (outputs.Length == 2) //Tìm thấy
                            {
                                sView2.Cells[(int)iRow - 1, colTenDonViNNUT - 1].Text = outputs[0];
                                sView2.Cells[(int)iRow - 1, colMaHopDong - 1].Text = outputs[1];
                            }
                        }
                    }
                    if (iCol == colPhuongThuc)
                    {
                        string inputs = sView2.Cells[(int)iRow - 1, colPhuongThuc - 1].Text.Trim();
                        // The match on the value ignores case. Typing a name in any case fills X
                        // with the matching key and rewrites Y with the stored spelling.
                        var dsTK = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(x => x.Value.ToUpper() == inputs.ToUpper());
                        sView2.Cells[(int)iRow - 1, colDonViDoanhNghiep - 1].Text = dsTK.Key;
                        sView2.Cells[(int)iRow - 1, colPhuongThuc - 1].Text = dsTK.Value;
                        
                    }
                    // Filled either by the name lookup below or, for any other edit, from column E
                    // of the edited row.
                    string maHopDong = "";

                    if (iCol == colTenHD)
                    {
                        string valueTenHD = sView2.Cells[(int)iRow - 1, colTenHD - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(valueTenHD))
                        {
                            // Reverse lookup: the entry whose value equals the typed name,
                            // ignoring case, supplies its key as the code. With no match the
                            // default pair's key is null, so none of the follow-up steps run.
                            maHopDong = dicDMHopDongTmp.FirstOrDefault(x => x.Value.ToUpper() == valueTenHD.ToUpper()).Key;
                            if (!string.IsNullOrEmpty(maHopDong))
                            {
                                sView2.Cells[(int)iRow - 1, colKyHieuHD - 1].Text = maHopDong;
                                // After the code is written to E, the row's dates are checked for
                                // the one-off payment option. STT is renumbered before the
                                // duplicate and first-choice checks, which take the STT column as
                                // an argument.
                                CheckNeuTichChonHDKyThanhToan1Lan(sView2, sheetInfo2, PeriodInfo, maHopDong, (int)iRow, colTenPXADoanhNghiep, colTuNgay, colDenNgay, colLoaiNopThue);

                                TinhLaiSTT(sView2, sheetInfo2, colSTT, colKyHieuHD);

                                CheckChonHopDongTrungKy(sView2, sheetInfo2, colSTT, colKyHieuHD, colTenHD, denKyThue, true);
                                CheckChonHopDongDauTien(sView2, sheetInfo2, colSTT, colKyHieuHD, colTenHD, denNgayHienTai, true);

                            }
                        }

                    }
                    // Edits outside the name column use the code already stored in column E of the
                    // edited row.
                    if (string.IsNullOrEmpty(maHopDong)) maHopDong = sView2.Cells[(int)iRow - 1, colKyHieuHD - 1].Text.Trim();
                    string colSTTValue = sView2.Cells[(int)iRow - 1, colSTT - 1].Text.Trim();
                    // The group key is the STT text before the first dot. Rows numbered 3, 3.1 and
                    // 3.2 all give key 3.
                    string colSTTValue2 = colSTTValue.Split('.')[0];
                    Dictionary<string, List<int>> cacHopDong = LayCacHangCungHopDong(sView2, sheetInfo2, colSTT);
                    // Rows whose key is not a group, such as a row with an empty STT, end
                    // processing here.
                    if (!cacHopDong.ContainsKey(colSTTValue2)) return;

                    // The first row in the group's list is the head row. Later steps zero and
                    // refill totals in it and copy values from it.
                    int iRow_toKhai = cacHopDong[colSTTValue2][0];

                    // Groups whose rows share the head row's MST, or the whole grouping when none
                    // match.
                    cacHopDongCungMSTCungNam = TimHopDongCungMSTCungNam(sView2, tableToKhai, iRow_toKhai, colSTT, colMST, cacHopDong);
                    // _valueMstOld is captured on click by CellClick_2. A changed MST means
                    // contracts still under the old MST must also be recomputed, or their totals
                    // keep this contract's revenue.
                    if (iCol == colMST && _valueMstOld != sView2.Cells[(int)iRow - 1, colMST - 1].Text.Trim())
                    {
                        // Groups still carrying the old MST are merged into the recalculation set,
                        // and entries already there are not replaced.
                        Dictionary<string, List<int>> cacHopDongAnhHuong = CheckCacHopDongAnhHuongSauKhiDieuChinhMST(sView2, tableToKhai, iRow_toKhai, colSTT, colMST, _valueMstOld, cacHopDong);
                        if (cacHopDongAnhHuong.Count > 0)
                        {
                            foreach (KeyValuePair<string, List<int>> item in cacHopDongAnhHuong)
                                if (!cacHopDongCungMSTCungNam.ContainsKey(item.Key)) cacHopDongCungMSTCungNam.Add(item.Key, item.Value);
                        }
                        // Once _valueMstOld holds the new text, a repeated change event for the
                        // same edit sees no difference and skips this merge.
                        _valueMstOld = sView2.Cells[(int)iRow - 1, colMST - 1].Text.Trim(); //Gán sự kiện cũ đã thực hiện xong
                    }
                    // A date edit that fails the from/to check stops the handler before any totals
                    // are recomputed, so the previous figures stay in place.
                    if (iCol == colTenPXADoanhNghiep || iCol == colTuNgay)
                        if (!CheckDenNgayNhoHonTuNgay(sView2, iRow_toKhai, (int)iRow, colTenPXADoanhNghiep, colTuNgay, denNgayQuyetToan, tuNgayQuyetToan, denNgayQuyetToan2, true, colLoaiNopThue)) return;

                    // The overload that takes the sheet info runs only after a date edit on a code
                    // other than MA_HOP_DONG. The other overload runs for a wider set of columns
                    // whatever the code is.
                    if (maHopDong != MA_HOP_DONG && (iCol == colTenPXADoanhNghiep || iCol == colTuNgay)) CheckDongConCaNhanPhaiNopThue(sView2, colSTT, (int)iRow, colLoaiNopThue, colTenPXADoanhNghiep, colTuNgay, sheetInfo2);
                    if (iCol == colTenHD || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colDoanhThuBinhQuanThang || iCol == colDoanhThuTinhThueTrongNam)
                        CheckDongConCaNhanPhaiNopThue(sView2, colSTT, (int)iRow, colCaNhanPTNTGiamTruTG, colLoaiNopThue, colTenPXADoanhNghiep, colTuNgay, colDoanhThuTinhThueTrongNam);

                    if (iCol == colTenHD)
                    {
                        // In a D_D period, choosing a name while more than one group exists marks
                        // the head row's name cell pink and stops. Otherwise any earlier mark on
                        // that cell is removed.
                        if (PeriodInfo.KieuKy == "D_D" && cacHopDong.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView2, iRow_toKhai - 1, colTenHD - 1, denNgayThue, 0);
                            return;
                        }
                        else
                            HTKKFile.RemoveValidate(sView2, iRow_toKhai - 1, colTenHD - 1, false);
                    }
                    // The code is recomputed only when the edited row is itself the head row.
                    if (iRow_toKhai == iRow && (iCol == colMaHopDong || iCol == colTenHD || iCol == colTenPXADoanhNghiep))
                    {//Thực hiện set khi thay đổi giá trị
                        TinhMaHopDong(sView2, TTinChung, colTenPXADoanhNghiep, colKyHieuHD, colSTT, colTenDonViNNUT, colKyHieuHieuHDNNUT, (int)iRow, ToKhaiInfo.SheetInfos[2].Tables[0]);
                    }
                    if (PeriodInfo.KieuKy == "D_D" && (iCol == colTenHD || iCol == colMaHopDong || iCol == colKyHieuHieuHDNNUT))
                    {
                        // The symbol is read from the head row, so an edit on a child row still
                        // copies the head's value. The template's indices are converted to
                        // zero-based Cells indices for sheet 0.
                        string strKyHieuHoaDon = sView2.Cells[iRow_toKhai - 1, colKyHieuHieuHDNNUT - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(strKyHieuHoaDon))
                        {
                            HTKKCMCCellInfo cellTmp = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path == path_maHD);
                            winFpSpread.Sheets[0].Cells[cellTmp.CellTemplate.RowIndex - 1, cellTmp.CellTemplate.ColIndex - 1].Text = strKyHieuHoaDon;
                        }
                    }
                    // Zero means neither split routine acted. The vatNam split is tried only when
                    // the first routine returns zero.
                    int iCheckTuDongTachGiaTri = 0;
                    if (iCol == colTenHD || iCol == colMaPXADoanhNghiep ||
                        iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colDenNgay || iCol == colKyThanhToanOnDinh)
                    {
                        iCheckTuDongTachGiaTri = TinhKyThanhToanOnDinh(sView2, sheetInfo2, PeriodInfo, colMaPXADoanhNghiep, (int)iRow, colKyHieuHD, colTenHD,
                                                            colTenPXADoanhNghiep, colTuNgay, colDenNgay, colKyThanhToanOnDinh, colSTT, colLoaiNopThue, colCheckSua, colCheckFont, colLoai, iRow_toKhai);
                        //Tự động tách nếu vắt năm
                        if (iCheckTuDongTachGiaTri == 0)
                            iCheckTuDongTachGiaTri = TuDongTachNeuVatNam(sView2, sheetInfo2, (int)iRow, colKyHieuHD, colTenHD,
                                                                colTenPXADoanhNghiep, colTuNgay, colKyThanhToanOnDinh, colSTT, colLoaiNopThue, colCheckSua, colCheckFont, colLoai, colMaPXADoanhNghiep, iRow_toKhai);
                        // A positive result means rows may have moved. STT is renumbered and both
                        // groupings are rebuilt before any sums use row positions.
                        if (iCheckTuDongTachGiaTri > 0)
                        {
                            TinhLaiSTT(sView2, sheetInfo2, colSTT, colKyHieuHD);
                            cacHopDong = LayCacHangCungHopDong(sView2, sheetInfo2, colSTT);
                            cacHopDongCungMSTCungNam = TimHopDongCungMSTCungNam(sView2, tableToKhai, iRow_toKhai, colSTT, colMST, cacHopDong);
                        }
                    }
                    // Because && binds tighter than ||, this reads as "name column, or a column
                    // from AA up to but not including AM".
                    if (cacHopDong.Count > 0 && (iCol == colTenHD || iCol >= colMaPXADoanhNghiep && iCol < colDoanhThuBinhQuanThang))
                    {
                        // The head row is looked up again because a split above may have changed
                        // the group's row list.
                        iRow_toKhai = cacHopDong[colSTTValue2][0];
                        // The head row holds the group totals. AL (only after name, date or term
                        // edits) and AM are zeroed here, so the recomputation below starts from
                        // zero rather than from the old totals.
                        if (iCol == colTenHD || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colDenNgay || iCol == colKyThanhToanOnDinh)
                            sView2.Cells[iRow_toKhai - 1, colGiaTriHD - 1].Value = 0;
                        sView2.Cells[iRow_toKhai - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        for (int i = 0; i < cacHopDong[colSTTValue2].Count; i++)
                        {
                            int iRow_final = cacHopDong[colSTTValue2][i];
                            // The head row's AK cell is reset to zero. Every other row first has
                            // its year shown and is then passed to TinhTongGiaTriHD together with
                            // the head row.
                            if (i == 0) sView2.Cells[iRow_final - 1, colMSTCaNhan - 1].Value = 0;
                            else
                            {
                                AutoShowYear(sView2, iRow_final, colKyHieuHD, colTenPXADoanhNghiep, colTuNgay, colDenNgay);
                                // True for the same columns that zeroed AL above. It tells
                                // TinhTongGiaTriHD whether the value column is recomputed as well.
                                bool bTinhLaiGiaTriHD = iCol == colTenHD || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colDenNgay || iCol == colKyThanhToanOnDinh;
                                TinhTongGiaTriHD(sView2, iRow_toKhai, iRow_final, colKyHieuHD, colTenPXADoanhNghiep, colTuNgay, colKyThanhToanOnDinh, colLoaiNopThue, colDoanhThuBinhQuanThang,
                                                    colMSTCaNhan, colMSTDoanhNghiep, colGiaTriHD, bTinhLaiGiaTriHD);
                            }

                        }
                    }
                    // A monthly average typed directly into a group other than MA_HOP_DONG makes
                    // that group's rows be summed again.
                    if (maHopDong != MA_HOP_DONG && iCol == colDoanhThuBinhQuanThang)
                        SumTinhTongGiaTriHD(sView2, cacHopDong[colSTTValue2], colDoanhThuBinhQuanThang, colTenPXADoanhNghiep, colTuNgay, colLoaiNopThue);
                    // The range runs from AA up to but not including AN, so an edit of AM itself
                    // also triggers this step.
                    if (cacHopDong.Count > 0 && (iCol == colTenHD || iCol >= colMaPXADoanhNghiep && iCol < colDoanhThuPhatSinhTrongNam))
                        DoanhThuBinhQuanThangCuaHD(sView2, colDoanhThuBinhQuanThang, colDoanhThuPhatSinhTrongNam, colKyHieuHD, colGiaTriHD, cacHopDong[colSTTValue2]);

                    // The recalculations below run in this order: the yearly total across same-MST
                    // groups, then CaNhanPhaiNopThue, then the in-period taxable amount, then the
                    // sheet 0 totals.
                    if (iCol == colTenHD || iCol == colMST ||
                         iCol == colDoanhThuBinhQuanThang || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay ||
                        iCol == colKyThanhToanOnDinh || iCol == colGiaTriHD)
                        TongDoanhThuPhatSinhTrongNam(sView2, cacHopDongCungMSTCungNam, colDenNgay, colDoanhThuBinhQuanThang, colDoanhThuTinhThueTrongNam, colSTT, colMST);

                    if (iCol == colTenHD || iCol == colMST || iCol == colDoanhThuBinhQuanThang || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colKyThanhToanOnDinh || iCol == colGiaTriHD
                        || iCol == colDoanhThuTinhThueTrongNam)
                    {
                        CaNhanPhaiNopThue(sView2, cacHopDongCungMSTCungNam, PeriodInfo, colKyHieuHD, colDoanhThuPhatSinhTrongNam, colDoanhThuTinhThueTrongNam, colSTT,
                                            colCaNhanPTNTGiamTruTG, colTenPXADoanhNghiep, colTuNgay, colLoaiNopThue);
                    }
                    // Runs for the name and MST columns and for AA up to but not including AQ, and
                    // only when the recalculation set has groups.
                    if (cacHopDongCungMSTCungNam.Count > 0 && (iCol == colTenHD || iCol == colMST || iCol >= colMaPXADoanhNghiep && iCol < colDoanhThuTinhThueTrongKy))
                        DoanhThuTinhTheTrongKy(sView2, cacHopDongCungMSTCungNam, colKyHieuHD, colSTT, colCaNhanPTNTGiamTruTG, colDoanhThuTinhThueTrongKy, colDoanhThuBinhQuanThang, colTenPXADoanhNghiep, colTuNgay);
                    // A direct edit of AQ on a group other than MA_HOP_DONG re-sums that group's
                    // rows instead of deriving them.
                    if (maHopDong != MA_HOP_DONG && iCol == colDoanhThuTinhThueTrongKy) SumDoanhThuTinhTheTrongKy(sView2, cacHopDong[colSTTValue2], colDoanhThuTinhThueTrongKy, colTenPXADoanhNghiep, colTuNgay);
                    // The form totals go into the ct23 cell found earlier. The range includes AM,
                    // so a typed monthly average also reaches sheet 0.
                    if (cacHopDong.Count > 0 && (iCol == colTenHD || iCol == colMST || iCol >= colMaPXADoanhNghiep && iCol <= colDoanhThuBinhQuanThang))
                        TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView2, PeriodInfo, cDoanhThu, cacHopDong, colLoaiNopThue, colDoanhThuBinhQuanThang, colTenPXADoanhNghiep, colTuNgay, colKyHieuHD);
                    // The taxable total for ct24 is refreshed up to and including AQ, so a direct
                    // edit of the in-period amount also updates the form.
                    if (cacHopDong.Count > 0 && (iCol == colTenHD || iCol == colMST || iCol >= colMaPXADoanhNghiep && iCol <= colDoanhThuTinhThueTrongKy))
                    {
                        TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView2, PeriodInfo, cDoanhThuTinhThue, cacHopDong, colLoaiNopThue, colDoanhThuTinhThueTrongKy, colTenPXADoanhNghiep, colTuNgay, colKyHieuHD);
                    }

                    if (iCol == colTenHD)
                    {
                        // Zero-based row 51 of the last sheet supplies the value passed to the
                        // rule about consecutive choices.
                        string denNgaySua = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                        Check2HopDongKhongDuocLienTiep(sView2, sheetInfo2, colSTT, colKyHieuHD, colTenHD, denNgaySua, true);
                    }
                    
                    // Locking is applied after the totals so that it sees the recomputed values.
                    if (iCol == colTenHD || iCol == colMST || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colKyThanhToanOnDinh || iCol == colGiaTriHD || iCol == colDoanhThuBinhQuanThang || iCol == colDoanhThuTinhThueTrongNam)
                        LockUnLockDongHopDongHoacKy(sView2, sheetInfo2, colSTT, colKyHieuHD, colLoai, colLoaiNopThue, colCheckSua, colCheckFont, colLoaiThuNhap, colQuocTichTenNN,
                            colMaHoaDH, colGiaSONN, colMaHopDong_1, colTenPXADoanhNghiep, colTuNgay, colDoanhThuBinhQuan, colDoanhThuTinhThueTrongNam, colCaNhanPTNTGiamTruTG, colDoanhThu, cacHopDongCungMSTCungNam);

                    // A false result here stops the handler, so the copying of shared values and
                    // the AP marking below are skipped.
                    if (iCol == colTenHD)
                        if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo)) return;


                    //Copy thông tin cho các hợp đồng cùng STT
                    if (iCol == colTenHD || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colKyThanhToanOnDinh
                        || iCol == colMaHopDong || iCol == colKyHieuHieuHDNNUT)
                    {
                        // For each group in the recalculation set, the values in AT, AU and AV are
                        // taken from the group's head row and written to all of its rows.
                        string strTextSTTHD = sView2.Cells[(int)iRow - 1, colSTT - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(strTextSTTHD))
                        {
                            foreach (KeyValuePair<string, List<int>> item in cacHopDongCungMSTCungNam)
                            {
                                KeyValuePair<string, List<int>> item2 = item;
                                string strTenDonViNNUT = sView2.Cells[item2.Value[0] - 1, colTenDonViNNUT - 1].Text.Trim();
                                string strMaHopDong = sView2.Cells[item2.Value[0] - 1, colMaHopDong - 1].Text.Trim();
                                string strKyHieuHieuHDNNUT = sView2.Cells[item2.Value[0] - 1, colKyHieuHieuHDNNUT - 1].Text.Trim();
                                // Cutting at the dot inside the loop has no effect after the first
                                // pass, because text without a dot is left as it is.
                                if (strTextSTTHD.IndexOf(".") >= 0) strTextSTTHD = strTextSTTHD.Substring(0, strTextSTTHD.IndexOf("."));
                                Set1RowHDToAllRowKy(sView2, item2.Value, colSTT, colTenDonViNNUT, strTenDonViNNUT, strTextSTTHD); //Gán lại giá trị
                                Set1RowHDToAllRowKy(sView2, item2.Value, colSTT, colMaHopDong, strMaHopDong, strTextSTTHD); //Gán lại giá trị
                                Set1RowHDToAllRowKy(sView2, item2.Value, colSTT, colKyHieuHieuHDNNUT, strKyHieuHieuHDNNUT, strTextSTTHD); //Gán lại giá trị
                            }

                        }
                    }

                    //Đánh dấu đỏ đến chỉ tiêu 23 tránh làm mất dữ liệu
                    if (iCol == colTenHD || iCol == colMST || iCol == colMaPXADoanhNghiep || iCol == colTenPXADoanhNghiep || iCol == colTuNgay || iCol == colKyThanhToanOnDinh || iCol == colGiaTriHD || iCol == colDoanhThuBinhQuanThang || iCol == colDoanhThuTinhThueTrongNam)
                    {
                        // Every group in the recalculation set is checked against column AP, not
                        // only the edited row's group.
                        foreach (KeyValuePair<string, List<int>> item in cacHopDongCungMSTCungNam)
                        {
                            KeyValuePair<string, List<int>> item2 = item;
                            CheckChiTieu23BoTichDongHD(sView2, item2.Value, colCaNhanPTNTGiamTruTG);
                        }
                    }
                    // Reached only when no earlier step returned. Only the edited row's height is
                    // adjusted.
                    GeneralFunctions.SetRowHeight(sView2, (int)iRow);
                }
                catch (Exception ex)
                {
                    // The inner catch logs and swallows the exception, so a failure partway
                    // through leaves the steps already done applied.
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the setup before the inner try, such as sheet access and
                // the header reads.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// An edit in column D recomputes TinhChiTieu25_TK and then TinhChiTieu26_TK, passing the
        /// _ToKhaiInfo field. Edits in other columns do nothing.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colGiaTriTrenHD = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colGiaTriTrenHD)
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same behaviour as CellChange_3: only column D triggers the two recomputations.
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colGiaTriTrenHD = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colGiaTriTrenHD)
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same behaviour as CellChange_3: only column D triggers the two recomputations.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colGiaTriTrenHD = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colGiaTriTrenHD)
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Returns the part of cacHopDong whose rows share row iRow's MST, or, when that MST is
        /// empty, whose rows have the same STT text. Each matching row adds its prefix once, so
        /// same-MST rows 2, 2.1 and 5 give keys 2 and 5, each mapped to its list in cacHopDong.
        /// </summary>
        public Dictionary<string, List<int>> TimHopDongCungMSTCungNam(SheetView sView, HTKKCMCTableInfo table, int iRow, int colStt, int colMst, Dictionary<string, List<int>> cacHopDong)
        {
            Dictionary<string, List<int>> dicValue = new Dictionary<string, List<int>>();
            try
            {
                string valueMST = sView.Cells[iRow - 1, colMst - 1].Text.Trim();
                string valueSTT = sView.Cells[iRow - 1, colStt - 1].Text.Trim();
                List<int> cols = new List<int>();
                List<string> compares = new List<string>();

                // An empty MST cannot link groups, so matching falls back to rows with exactly the
                // same STT text.
                if (!string.IsNullOrEmpty(valueMST))
                {
                    cols.Add(colMst);
                    compares.Add(valueMST);
                }
                else
                {
                    cols.Add(colStt);
                    compares.Add(valueSTT);
                }

                List<int> rows = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, cols, compares);
                foreach (var row in rows)
                {
                    var colSTTValue = sView.Cells[row - 1, colStt - 1].Text.Trim();
                    var colSTTValue2 = colSTTValue.Split('.');
                    if (!dicValue.ContainsKey(colSTTValue2[0]))
                    {
                        dicValue.Add(colSTTValue2[0], cacHopDong[colSTTValue2[0]]);
                    }
                }
                // With no matching row the full grouping is returned, as it also is after a logged
                // exception.
                if (dicValue.Count > 0) return dicValue;
                return cacHopDong;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return cacHopDong;
            }
        }
        /// <summary>
        /// Finds the groups whose rows still hold valueColMstOld in the MST column, and maps each
        /// to its row list in cacHopDong.
        /// </summary>
        public Dictionary<string, List<int>> CheckCacHopDongAnhHuongSauKhiDieuChinhMST(SheetView sView, HTKKCMCTableInfo table, int iRow, int colStt, int colMst, string valueColMstOld, Dictionary<string, List<int>> cacHopDong)
        {
            Dictionary<string, List<int>> dicValue = new Dictionary<string, List<int>>();
            try
            {
                // An empty old value, as on a first entry, returns the full grouping so that every
                // group is recalculated.
                if (string.IsNullOrEmpty(valueColMstOld)) return cacHopDong; //Xác định trường hợp nhập lần đầu
                List<int> cols = new List<int>();
                List<string> compares = new List<string>();

                cols.Add(colMst);
                compares.Add(valueColMstOld);

                List<int> rows = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, cols, compares);
                foreach (var row in rows)
                {
                    var colSTTValue = sView.Cells[row - 1, colStt - 1].Text.Trim();
                    var colSTTValue2 = colSTTValue.Split('.');
                    if (!dicValue.ContainsKey(colSTTValue2[0]))
                    {
                        dicValue.Add(colSTTValue2[0], cacHopDong[colSTTValue2[0]]);
                    }
                }
                // No match, like a logged exception, gives an empty dictionary, so the caller
                // merges nothing.
                if (dicValue.Count > 0) return dicValue;
                return new Dictionary<string, List<int>>();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return new Dictionary<string, List<int>>();
            }
        }
        /// <summary>
        /// Click handler for sheet 0 with no action.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Records the clicked row in _iRowClick.
                _iRowClick = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The row and its MST are recorded on click, before any edit. CellChange_2 needs
        /// the value from before the change to find contracts affected by it.
        /// </summary>
        public void CellClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                _iRowClick = iRow;
                int colMST = HTKKFile.ColumnLettersToIndex("J");
                // Only a click in column J overwrites _valueMstOld. Clicks elsewhere keep the last
                // captured MST, which CellChange_2 then compares against.
                if (iCol == colMST)
                {
                    _valueMstOld = winFpSpread.Sheets[2].Cells[(int)iRow - 1, colMST - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
