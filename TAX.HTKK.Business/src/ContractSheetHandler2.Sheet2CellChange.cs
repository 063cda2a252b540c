/*
 * Handles cell edits and clicks on a FarPoint spreadsheet for a tax declaration. CellChange_2
 * reacts to edits on sheet index 2, a table where each contract owns a group of rows sharing the
 * STT prefix before '.'. It fills lookup columns, re-splits payment periods, recalculates sums for
 * the contract and for other contracts with the same MST, writes totals onto sheet 0, and then
 * locks or unlocks cells. CellClick_2 must run before an edit of column J: it stores the old MST
 * in _valueMstOld, and CellChange_2 compares against that value. ValidatePeriod_ALL rejects a
 * monthly or quarterly period later than the current one, and CellChange_3 and CellChange_4
 * recompute two sheet 0 totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        #region Sheet03: Danh sách các hợp đồng của cá nhân
        /// <summary>
        /// Runs the whole recalculation chain for one edited cell, where iRow and iCol are
        /// one-based. Most steps run only for certain columns, and several checks end the method
        /// early, which skips every later step, including the final row-height reset. Any exception
        /// is logged and swallowed, so a failure partway leaves the steps already done in place.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Sheet index 2 and SheetInfos[2] describe the same sheet; without sheet metadata
                // nothing can be located, so the method does nothing.
                SheetView oSheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo oSheetInfo = ToKhaiInfo.SheetInfos[2];
                if (oSheetInfo == null) return;

                // These indices are one-based, because every Cells access subtracts 1. The
                // declaration order does not follow letter order (U before T, Y before X). The
                // later range tests such as iCol >= colKyThanhToan && iCol < colSoTienTuNgay
                // therefore depend on the letters (AA up to AM), not on the order written here.
                int colStt = HTKKFile.ColumnLettersToIndex("B");
                int colSoHopDong = HTKKFile.ColumnLettersToIndex("D");
                int colMaHD = HTKKFile.ColumnLettersToIndex("E");
                int colTenHD = HTKKFile.ColumnLettersToIndex("F");
                int colTH = HTKKFile.ColumnLettersToIndex("G");
                int colMstBen = HTKKFile.ColumnLettersToIndex("J");
                int colTenBen = HTKKFile.ColumnLettersToIndex("L");
                int colTinhThueTruoc = HTKKFile.ColumnLettersToIndex("O");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("P");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("Q");
                int colDaNopSo = HTKKFile.ColumnLettersToIndex("R");
                int colDaNopNgay = HTKKFile.ColumnLettersToIndex("S");
                int colThuNhapBinhQuan = HTKKFile.ColumnLettersToIndex("U");
                int colGiaTriHopDong = HTKKFile.ColumnLettersToIndex("T");
                int colTongThuNhap = HTKKFile.ColumnLettersToIndex("V");
                int colDQDinhKyHD = HTKKFile.ColumnLettersToIndex("W");
                int colTuNgayTT = HTKKFile.ColumnLettersToIndex("Y");
                int colThoiDiemKT = HTKKFile.ColumnLettersToIndex("X");
                int colGiaTriTinhThueTT = HTKKFile.ColumnLettersToIndex("Z");
                int colKyThanhToan = HTKKFile.ColumnLettersToIndex("AA");
                int colTuNgayTH = HTKKFile.ColumnLettersToIndex("AB");
                int colDenNgayTH = HTKKFile.ColumnLettersToIndex("AC");
                int colKyThueVat = HTKKFile.ColumnLettersToIndex("AD");
                int colKyThue = HTKKFile.ColumnLettersToIndex("AE");
                int colMaLoaiThue = HTKKFile.ColumnLettersToIndex("AL");
                int colSoTienTuNgay = HTKKFile.ColumnLettersToIndex("AM");
                int colSoTienDenNgay = HTKKFile.ColumnLettersToIndex("AN");
                int colSoNgayCTruThue = HTKKFile.ColumnLettersToIndex("AO");
                int colConPhaiNop = HTKKFile.ColumnLettersToIndex("AP");
                int colVAT = HTKKFile.ColumnLettersToIndex("AQ");
                int colBinhQTDuyen = HTKKFile.ColumnLettersToIndex("AU");
                int colDQGiamTru = HTKKFile.ColumnLettersToIndex("AT");
                int colMaLoaiThuePhat = HTKKFile.ColumnLettersToIndex("AV");
                int colKhoa = HTKKFile.ColumnLettersToIndex("AI");
                int colSoTienPhat = HTKKFile.ColumnLettersToIndex("AK");
                int colTTPhat = HTKKFile.ColumnLettersToIndex("AJ");

                // These strings are matched against HTKKCMCCellInfo.Path on sheet 0's static cells
                // to find the target cells for the contract code and the two totals.
                string pathMaHDToKhai = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                // Text read from fixed rows of column E on the last sheet. It is passed unchanged
                // to the validation helpers below, which use it when they flag a cell.
                string ndCot01 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCot02 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCot03 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCot04 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCot05 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCot06 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                /*Các cột tính lại kỳ thanh toán*/
                List<int> colsReCal = new List<int>();
                // Columns passed to the period-splitting routines and to
                // LockUnLockDongHopDongHoacKy. colMaLoaiThue is also listed in colsLockInDK.
                colsReCal.Add(colTH);
                colsReCal.Add(colMstBen);
                colsReCal.Add(colTenBen);
                colsReCal.Add(colTinhThueTruoc);
                colsReCal.Add(colTuNgay);
                colsReCal.Add(colDenNgay);
                colsReCal.Add(colDaNopSo);
                colsReCal.Add(colDaNopNgay);
                colsReCal.Add(colThuNhapBinhQuan);
                colsReCal.Add(colTongThuNhap);
                colsReCal.Add(colDQDinhKyHD);
                colsReCal.Add(colTuNgayTT);
                colsReCal.Add(colMaLoaiThue);

                List<int> colsReCal_HD = new List<int>();
                colsReCal_HD.Add(colGiaTriTinhThueTT);
                colsReCal_HD.Add(colBinhQTDuyen);
                colsReCal_HD.Add(colMaLoaiThuePhat);

                // The lists from here down are only consumed by LockUnLockDongHopDongHoacKy.
                // colSoTienTuNgay appears in both colsLock and colsLockInVAT.
                List<int> colsLock = new List<int>();
                colsLock.Add(colSoTienTuNgay);

                List<int> colsLockInDK = new List<int>();
                colsLockInDK.Add(colMaLoaiThue);
                colsLockInDK.Add(colConPhaiNop);
                colsLockInDK.Add(colVAT);

                List<int> colsLockReCal = new List<int>();
                colsLockReCal.Add(colKyThueVat);

                List<int> colsLockReCalInDK = new List<int>();
                colsLockReCalInDK.Add(colTuNgayTH);
                colsLockReCalInDK.Add(colDenNgayTH);
                colsLockReCalInDK.Add(colKyThue);

                List<int> colsLockVAT = new List<int>();
                colsLockVAT.Add(colTenHD);

                List<int> colsLockTSN = new List<int>();
                colsLockTSN.Add(colKyThanhToan);

                List<int> colsLockInVAT = new List<int>();
                colsLockInVAT.Add(colSoTienTuNgay);

                // ct24 and ct23 are looked up once here and used only by the two sheet 0 total
                // writers near the end.
                HTKKCMCCellInfo ct24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c24)
                {
                    return c24.Path == pathCt24ToKhai;
                });

                HTKKCMCCellInfo ct23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c23)
                {
                    return c23.Path == pathCt23ToKhai;
                });

                // Starts empty and is replaced below by the groups of contracts that share the
                // edited contract's MST.
                Dictionary<string, List<int>> cacHopDong = new Dictionary<string, List<int>>();

                HTKKCMCTableInfo table = oSheetInfo.Tables[0];

                // Column U holds a selected text. Its entry in dicDMMucDich is a two-element array
                // whose first item goes to column T and whose second replaces U's display text.
                // Any other length leaves both cells untouched.
                if (iCol == colThuNhapBinhQuan)
                {
                    string[] dm = dicDMMucDich[oSheet.Cells[(int)iRow - 1, colThuNhapBinhQuan - 1].Text.Trim()];
                    if (dm.Length == 2)
                    {
                        oSheet.Cells[(int)iRow - 1, colGiaTriHopDong - 1].Text = dm[0];
                        oSheet.Cells[(int)iRow - 1, colThuNhapBinhQuan - 1].Text = dm[1];
                    }
                }
                // An empty AU is ignored. An unknown AU value clears AT but keeps the typed AU
                // text. A known one fills AT with item 0 and rewrites AU with item 1.
                if (iCol == colBinhQTDuyen)
                {
                    string value = oSheet.Cells[(int)iRow - 1, colBinhQTDuyen - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        string[] dm;
                        if (!dicDMTTHopDong.TryGetValue(value, out dm))
                            oSheet.Cells[(int)iRow - 1, colDQGiamTru - 1].Text = "";
                        else if (dm.Length == 2)
                        {
                            oSheet.Cells[(int)iRow - 1, colDQGiamTru - 1].Text = dm[0];
                            oSheet.Cells[(int)iRow - 1, colBinhQTDuyen - 1].Text = dm[1];
                        }
                    }
                }
                // Column Y is matched by display value, and its key is written to column X.
                if (iCol == colTuNgayTT)
                {
                    string tenDonVi = oSheet.Cells[(int)iRow - 1, colTuNgayTT - 1].Text.Trim();

                    // If no entry's value equals the text, FirstOrDefault yields a default pair
                    // whose Key and Value are null, and those nulls are written into X and Y.
                    var valueCodeAndName = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(s => s.Value == tenDonVi);
                    oSheet.Cells[(int)iRow - 1, colThoiDiemKT - 1].Text = valueCodeAndName.Key;
                    oSheet.Cells[(int)iRow - 1, colTuNgayTT - 1].Text = valueCodeAndName.Value;
                }
                string maHD = "";
                // Choosing a contract name in F resolves its code from dicDMHopDongTmp by value.
                // The code is written to E before the checks run, because they read the code from
                // the sheet. TinhLaiSTT renumbers rows before the two duplicate and first-contract
                // checks, which work on STT.
                if (iCol == colTenHD)
                {
                    string valueTenHD = oSheet.Cells[(int)iRow - 1, colTenHD - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        var valueCodeAndName1 = dicDMHopDongTmp.FirstOrDefault(s => s.Value == valueTenHD);
                        maHD = valueCodeAndName1.Key;
                        if (!string.IsNullOrEmpty(maHD))
                        {
                            oSheet.Cells[(int)iRow - 1, colMaHD - 1].Text = maHD;
                            // These four calls run only when the name resolved to a non-empty
                            // code; an unmatched name leaves E as it was.
                            CheckNeuTichChonHDKyThanhToan1Lan(oSheet, oSheetInfo, PeriodInfo, maHD, (int)iRow, colTuNgayTH, colDenNgayTH, colKyThueVat, colKhoa);
                            TinhLaiSTT(oSheet, oSheetInfo, colStt, colMaHD);
                            CheckChonHopDongTrungKy(oSheet, oSheetInfo, colStt, colMaHD, colTenHD, ndCot02, true);
                            CheckChonHopDongDauTien(oSheet, oSheetInfo, colStt, colMaHD, colTenHD, ndCot03, true);
                        }
                    }
                }
                // For edits to other columns, or an unmatched name, the contract code already in
                // column E is used.
                if (string.IsNullOrEmpty(maHD))
                    maHD = oSheet.Cells[(int)iRow - 1, colMaHD - 1].Text.Trim();
                string sttText = oSheet.Cells[(int)iRow - 1, colStt - 1].Text.Trim();
                // The group key is the STT text before the first '.'. For example, "3.2" gives
                // "3", and text with no '.' is used whole.
                string[] arr = sttText.Split('.');
                string stt = arr[0];
                Dictionary<string, List<int>> tatCaHopDong = LayCacHangCungHopDong(oSheet, oSheetInfo, colStt);
                // A row whose STT key is not a known group, such as a blank STT, has nothing to
                // recalculate, so the method stops here.
                if (!tatCaHopDong.ContainsKey(stt)) return;
                int firtsRow = tatCaHopDong[stt][0];
                // The first listed row of the group is treated as the contract's first row. Every
                // later group-level read and write goes through firtsRow.
                cacHopDong = TimHopDongCungMSTCungNam(oSheet, table, firtsRow, colStt, colMstBen, tatCaHopDong);
                //kiểm tra mst thay đổi
                if (iCol == colMstBen && _valueMstOld != oSheet.Cells[(int)iRow - 1, colMstBen - 1].Text.Trim())
                {
                    // When the MST in J really changed, contracts still carrying the old MST are
                    // also affected. Their groups are merged in without overwriting groups already
                    // found for the new MST. If _valueMstOld is empty, the helper returns every
                    // group, so all of them are merged.
                    Dictionary<string, List<int>> cacHopDongMSTCu = CheckCacHopDongAnhHuongSauKhiDieuChinhMST(oSheet, table, firtsRow, colStt, colMstBen, _valueMstOld, tatCaHopDong);
                    if (cacHopDongMSTCu.Count > 0)
                    {
                        //add cac dong mst cu vao cac dong mst moi
                        foreach (var item in cacHopDongMSTCu)
                        {
                            if (!cacHopDong.ContainsKey(item.Key))
                                cacHopDong.Add(item.Key, item.Value);
                        }
                    }
                    // Updating the stored MST makes a second edit in the same cell compare against
                    // the latest value, not the one captured at click time.
                    _valueMstOld = oSheet.Cells[(int)iRow - 1, colMstBen - 1].Text.Trim();
                }
                // If the date check on AB/AC fails, every later step is skipped, so no sums are
                // recomputed from an inconsistent date range.
                if(iCol==colTuNgayTH || iCol==colDenNgayTH)
                    if(!CheckDenNgayNhoHonTuNgay(oSheet, firtsRow, (int)iRow, colTuNgayTH, colDenNgayTH, ndCot04, ndCot05, ndCot06, true, colKhoa))
                        return;
                // Two different overloads of CheckDongConCaNhanPhaiNopThue run here. The first
                // runs only for date edits on contracts whose code differs from MA_HOP_DONG. The
                // second also runs for F, AM and AO edits and receives the AP column.
                if (maHD != MA_HOP_DONG && (iCol == colTuNgayTH || iCol == colDenNgayTH))
                    CheckDongConCaNhanPhaiNopThue(oSheet, colStt, (int)iRow, colKhoa, colTuNgayTH, colDenNgayTH, oSheetInfo);
                if (iCol == colTenHD || iCol == colTuNgayTH || iCol == colDenNgayTH || iCol == colSoTienTuNgay || iCol == colSoNgayCTruThue)
                    CheckDongConCaNhanPhaiNopThue(oSheet, colStt, (int)iRow, colConPhaiNop, colKhoa, colTuNgayTH, colDenNgayTH, colSoNgayCTruThue);
                // With period type "D_D", more than one contract group is not allowed. The first
                // row's F cell is marked pink with the ndCot01 text and all further processing
                // stops. Otherwise any earlier mark on that cell is removed.
                if (iCol == colTenHD)
                {
                    //TH ký khai theo hóa don, chứng từ
                    if (PeriodInfo.KieuKy == "D_D" && tatCaHopDong.Count > 1)
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(oSheet, firtsRow - 1, colTenHD - 1, ndCot01, 0);
                        return;
                    }
                    else
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(oSheet, firtsRow - 1, colTenHD - 1, false);
                    }
                }
                // The contract code is recomputed only when the edit is on the contract's first
                // row, since that row carries the group-level values.
                if (firtsRow == (int)iRow && (iCol == colBinhQTDuyen || iCol == colTenHD || iCol == colTuNgayTH))
                {
                    TinhMaHopDong(oSheet, TTinChung, colTuNgayTH, colMaHD, colStt, colDQGiamTru, colMaLoaiThuePhat, (int)iRow, ToKhaiInfo.SheetInfos[2].Tables[0]);
                }
                // For "D_D" periods, a non-empty AV value on the first row is copied into sheet 0
                // at the cell whose path is pathMaHDToKhai. The cell template's row and column are
                // one-based, hence the subtraction.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == colTenHD || iCol == colBinhQTDuyen || iCol == colMaLoaiThuePhat))
                {
                    string number = oSheet.Cells[firtsRow - 1, colMaLoaiThuePhat - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(number))
                    {
                        HTKKCMCCellInfo cMaHD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cHD)
                        {
                            return cHD.Path == pathMaHDToKhai;
                        });
                        winFpSpread.Sheets[0].Cells[cMaHD.CellTemplate.RowIndex - 1, cMaHD.CellTemplate.ColIndex - 1].Text = number;
                    }
                }
                // Tìm kỳ thanh toán ổn định nếu có thanh đổi loại tiền phát sinh kỳ
                int countNewPeriod = 0;
                // After a change to the contract or period columns, TinhKyThanhToanOnDinh is tried
                // first. TuDongTachNeuVatNam runs only if it reported zero new periods. A positive
                // count means rows were inserted, so STT numbering and both group maps are
                // rebuilt, because the stored row numbers no longer match the sheet.
                if (iCol == colTenHD || iCol == colKyThanhToan
                    || iCol == colTuNgayTH || iCol == colDenNgayTH
                    || iCol == colKyThueVat || iCol == colKyThue)
                {
                    countNewPeriod = TinhKyThanhToanOnDinh(oSheet, oSheetInfo, PeriodInfo, colKyThanhToan, (int)iRow, colMaHD, colTenHD, colTuNgayTH, colDenNgayTH, colKyThueVat, colKyThue, colStt, colKhoa, colsReCal, colsReCal_HD, colSoHopDong, firtsRow);
                    //Tự động tách kỳ nếu tùy chọn thêm kỳ
                    if (countNewPeriod == 0)
                    {
                        countNewPeriod = TuDongTachNeuVatNam(oSheet, oSheetInfo, (int)iRow, colMaHD, colTenHD, colTuNgayTH, colDenNgayTH, colKyThue, colStt, colKhoa, colsReCal, colsReCal_HD, colSoHopDong, colKyThanhToan, firtsRow);
                    }
                    if (countNewPeriod > 0)
                    {
                        TinhLaiSTT(oSheet, oSheetInfo, colStt, colMaHD);
                        tatCaHopDong = LayCacHangCungHopDong(oSheet, oSheetInfo, colStt);
                        cacHopDong = TimHopDongCungMSTCungNam(oSheet, table, firtsRow, colStt, colMstBen, tatCaHopDong);
                    }
                }
                // Gắn giá trị kế thừa hợp đồng cha
                if (tatCaHopDong.Count > 0 && (iCol == colTenHD || (iCol >= colKyThanhToan
                    && iCol < colSoTienTuNgay)))
                {
                    // firtsRow is read again because the groups may have just been rebuilt after
                    // rows were inserted.
                    firtsRow = tatCaHopDong[stt][0];
                    // On the first row, AL is zeroed only for contract or period column edits,
                    // while AM is zeroed for every edit in this range. The loop below then
                    // rebuilds the values from the period rows.
                    if (iCol == colTenHD || iCol == colKyThanhToan
                        || iCol == colTuNgayTH || iCol == colDenNgayTH
                        || iCol == colKyThueVat || iCol == colKyThue)
                        oSheet.Cells[firtsRow - 1, colMaLoaiThue - 1].Value = 0;
                    oSheet.Cells[firtsRow - 1, colSoTienTuNgay - 1].Value = 0;
                    // Index 0 is the contract's own row, where only AK is cleared. Each later row
                    // is a period row that gets its year shown and its values recomputed against
                    // firtsRow. The last argument tells TinhTongGiaTriHD whether a contract or
                    // period column was the one edited.
                    for (int i = 0; i < tatCaHopDong[stt].Count; i++)
                    {
                        int row = tatCaHopDong[stt][i];
                        if (i == 0)
                            oSheet.Cells[row - 1, colSoTienPhat - 1].Value = 0;
                        else
                        {
                            AutoShowYear(oSheet, row, colMaHD, colTuNgayTH, colDenNgayTH, colKyThueVat);
                            TinhTongGiaTriHD(oSheet, firtsRow, row, colMaHD, colTuNgayTH, colDenNgayTH, colKyThue, colKhoa, colSoTienTuNgay, colSoTienPhat, colTTPhat, colMaLoaiThue, (iCol == colTenHD || iCol == colKyThanhToan
                        || iCol == colTuNgayTH || iCol == colDenNgayTH
                        || iCol == colKyThueVat || iCol == colKyThue));
                        }
                    }
                }
                //Reset hợp đồng cha nếu thay đổi kỳ TT trong đơn giá thuê
                if (maHD != MA_HOP_DONG && iCol == colSoTienTuNgay)
                {
                    // Editing a period amount in AM on a contract other than MA_HOP_DONG re-sums
                    // the whole group into its first row.
                    SumTinhTongGiaTriHD(oSheet, tatCaHopDong[stt], colSoTienTuNgay, colTuNgayTH, colDenNgayTH, colKhoa);
                }
                // The edited column range here ends before AN, while the later ranges extend to AQ
                // or include AM. Each aggregate therefore runs only for edits to columns it reads.
                if (tatCaHopDong.Count > 0 && (iCol == colTenHD ||
                    (iCol >= colKyThanhToan && iCol < colSoTienDenNgay)))
                    DoanhThuBinhQuanThangCuaHD(oSheet, colSoTienTuNgay, colSoTienDenNgay, colMaHD, colMaLoaiThue, tatCaHopDong[stt]);
                /* Tinh theo lan
                 */
                if (iCol == colTenHD || iCol == colMstBen || iCol == colSoTienTuNgay || iCol == colKyThanhToan
                        || iCol == colTuNgayTH || iCol == colDenNgayTH
                        || iCol == colKyThue || iCol == colMaLoaiThue)
                    TongDoanhThuPhatSinhTrongNam(oSheet, cacHopDong, colKyThueVat, colSoTienTuNgay, colSoNgayCTruThue, colStt, colMstBen);

                // Runs over every group with the same MST, not just the edited contract, because
                // the result depends on all of them. AO is included in this column list but not in
                // the preceding TongDoanhThuPhatSinhTrongNam list.
                if (iCol == colTenHD || iCol == colMstBen || iCol == colSoTienTuNgay || iCol == colKyThanhToan
                        || iCol == colTuNgayTH || iCol == colDenNgayTH
                        || iCol == colKyThue || iCol == colMaLoaiThue || iCol==colSoNgayCTruThue)
                {
                    /*Xứ lý tình toán số ngày chịu thuế GridView7_CellChange_L79_M79_N79_Q79_CaNhanPhaiNopThue*/
                    CaNhanPhaiNopThue(oSheet, cacHopDong, PeriodInfo, colMaHD, colSoTienDenNgay, colSoNgayCTruThue, colStt, colConPhaiNop, colTuNgayTH, colDenNgayTH, colKhoa);
                }

                /*Tính theo thu nhập tính thuế phát sinh 7&8
                 */
                if (cacHopDong.Count > 0 && (iCol == colTenHD || iCol == colMstBen ||
                    (iCol >= colKyThanhToan && iCol < colVAT)))
                    DoanhThuTinhTheTrongKy(oSheet, cacHopDong, colMaHD, colStt, colConPhaiNop, colVAT,
                        colSoTienTuNgay, colTuNgayTH, colDenNgayTH);
                // Mirrors the AM case for column AQ: the group's AQ values are summed into its
                // first row.
                if (maHD != MA_HOP_DONG && iCol == colVAT)
                    SumDoanhThuTinhTheTrongKy(oSheet, tatCaHopDong[stt], colVAT, colTuNgayTH, colDenNgayTH);
                /*Ket thuc gắn giá trị kế thừa hợp đồng cha
                 */

                /*Gan cac gia tri cho to khai goc theo ke hoach
                 */
                if (tatCaHopDong.Count > 0 && (iCol == colTenHD || iCol == colMstBen ||
                    (iCol >= colKyThanhToan && iCol <= colSoTienTuNgay)))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], oSheet, PeriodInfo, ct23, tatCaHopDong, colKhoa, colSoTienTuNgay, colTuNgayTH, colDenNgayTH, colMaHD);
                // Both totals are written onto sheet 0 at the cells found earlier by path (ct23
                // for AM-based amounts, ct24 for AQ-based ones), using all contract groups in the
                // sheet.
                if (tatCaHopDong.Count > 0 && (iCol == colTenHD || iCol == colMstBen ||
                    (iCol >= colKyThanhToan && iCol <= colVAT)))
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], oSheet, PeriodInfo, ct24, tatCaHopDong, colKhoa, colVAT, colTuNgayTH, colDenNgayTH, colMaHD);
                /*KTHDCKeyDown*/
                if (iCol == colTenHD)
                {
                    // Text for this check comes from row 51, column E, of the last sheet, in the
                    // same way as the ndCot values.
                    string STTD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(oSheet, oSheetInfo, colStt, colMaHD, colTenHD, STTD, true);
                }
                /*End KTHDCKeyDown*/
                /*So sanh su thay doi tren cac hop dong cung ky thanh toan*/
                if (iCol == colTenHD || iCol == colMstBen || iCol == colKyThanhToan
                    || iCol == colTuNgayTH || iCol == colDenNgayTH || iCol == colKyThue
                    || iCol == colMaLoaiThue || iCol == colSoTienTuNgay || iCol == colSoNgayCTruThue)
                    LockUnLockDongHopDongHoacKy(oSheet, oSheetInfo, colStt, colMaHD, colSoHopDong, colKhoa, colsReCal, colsReCal_HD, colsLockTSN, colsLockReCalInDK, colsLock, colsLockVAT, colsLockInDK, colTuNgayTH, colDenNgayTH, colsLockInVAT, colSoNgayCTruThue, colConPhaiNop, colsLockReCal, cacHopDong);

                // If CheckChonLoaiNopThue fails after a contract choice, the propagation of
                // first-row values and the AP checks below are skipped.
                if (iCol == colTenHD)
                    if(!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                        return;
                /*Set 1 dòng đầu cho các dòng của kỳ*/
                if (iCol == colTenHD || iCol == colKyThanhToan
                    || iCol == colTuNgayTH || iCol == colDenNgayTH || iCol == colKyThue
                    || iCol == colBinhQTDuyen || iCol == colMaLoaiThuePhat)
                {
                    // The values in AT, AU and AV on each group's first row are copied to all rows
                    // of that group, keyed by the edited row's STT prefix.
                    string sttCha = oSheet.Cells[(int)iRow - 1, colStt - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(sttCha))
                    {
                        foreach (KeyValuePair<string, List<int>> iObject in cacHopDong)
                        {
                            // Each group's first listed row is the source of the values copied to
                            // that group's rows.
                            int rowKy = iObject.Value[0];
                            string giamTruK = oSheet.Cells[rowKy - 1, colDQGiamTru - 1].Text.Trim();
                            string binhQTDuyenK = oSheet.Cells[rowKy - 1, colBinhQTDuyen - 1].Text.Trim();
                            string maLoaiThuePhatK = oSheet.Cells[rowKy - 1, colMaLoaiThuePhat - 1].Text.Trim();
                            // The truncation keeps only the prefix before '.'. Once applied, later
                            // iterations leave sttCha unchanged.
                            if (sttCha.IndexOf(".") >= 0)
                                sttCha = sttCha.Substring(0, sttCha.IndexOf("."));
                            Set1RowHDToAllRowKy(oSheet, iObject.Value, colStt, colDQGiamTru, giamTruK, sttCha);
                            Set1RowHDToAllRowKy(oSheet, iObject.Value, colStt, colBinhQTDuyen, binhQTDuyenK, sttCha);
                            Set1RowHDToAllRowKy(oSheet, iObject.Value, colStt, colMaLoaiThuePhat, maLoaiThuePhatK, sttCha);
                        }
                    }
                }
                if (iCol == colTenHD || iCol == colMstBen || iCol == colKyThanhToan
                    || iCol == colTuNgayTH || iCol == colDenNgayTH || iCol == colKyThue
                    || iCol == colMaLoaiThue || iCol == colSoTienTuNgay || iCol == colSoNgayCTruThue)
                {
                    // Re-checks column AP for each same-MST group after edits that can change its
                    // value.
                    foreach (KeyValuePair<string, List<int>> iObject in cacHopDong)
                    {
                        CheckChiTieu23BoTichDongHD(oSheet, iObject.Value, colConPhaiNop);
                    }
                }
                // Reached only when no earlier check returned, so rows whose processing stopped
                // early keep their previous height.
                GeneralFunctions.SetRowHeight(oSheet, (int)iRow);
            }
            catch (Exception ex)
            {
                // All failures end here and are logged under this method's name; the caller never
                // sees an exception.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tìm các dòng hợp đồng theo mst trong file to khai nay
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="table"></param>
        /// <param name="iRow">Dòng đầu hợp đồng</param>
        /// <param name="colStt"></param>
        /// <param name="colMst"></param>
        /// <param name="cacHopDong">Đỗ dữ hơp đồng đã tìm thấy</param>
        /// <returns></returns>
        public Dictionary<string, List<int>> TimHopDongCungMSTCungNam(SheetView sView, HTKKCMCTableInfo table, int iRow, int colStt, int colMst, Dictionary<string, List<int>> cacHopDong)
        {
            // Returns the groups of contracts that share the MST of row iRow. If that MST is
            // empty, the search is by STT instead. If nothing matches, or an exception occurs, the
            // full cacHopDong map passed in is returned, so callers always get a usable map.
            Dictionary<string, List<int>> ret = new Dictionary<string, List<int>>();
            try
            {
                string mst = sView.Cells[iRow - 1, colMst - 1].Text.Trim();
                string stt = sView.Cells[iRow - 1, colStt - 1].Text.Trim();
                /*Mảng cột*/
                List<int> cols = new List<int>();
                /*Mảng giá trị*/
                List<string> compares = new List<string>();
                // An empty MST cannot identify related contracts, so the row's own STT is matched
                // instead, which normally selects only that row's contract.
                if (!string.IsNullOrEmpty(mst))
                {
                    cols.Add(colMst);
                    compares.Add(mst);
                }
                else
                {
                    cols.Add(colStt);
                    compares.Add(stt);
                }
                /*Truyền mảng dòng phù hợp tìm tiếp mảng hợp đồng theo dòng*/
                List<int> rows = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, cols, compares);
                // Matching rows are one-based. Each row is reduced to its STT prefix, so several
                // rows of one contract add its group only once. The group's row list is shared
                // with cacHopDong, not rebuilt.
                foreach (int item in rows)
                {
                    string sttRow = sView.Cells[item - 1, colStt - 1].Text.Trim();
                    string[] sttArr = sttRow.Split('.');//Lay dich sau .
                    if (!ret.ContainsKey(sttArr[0]))
                    {
                        ret.Add(sttArr[0], cacHopDong[sttArr[0]]);
                    }
                }
                // An empty result would leave callers with nothing to sum, so the complete input
                // map is returned instead.
                if (ret.Count > 0)
                    return ret;
                return cacHopDong;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return cacHopDong;
            }
        }

        /// <summary>
        /// Tìm cac hợp đồng
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="table"></param>
        /// <param name="iRow"></param>
        /// <param name="colStt"></param>
        /// <param name="colMst"></param>
        /// <param name="valueColMstOld"></param>
        /// <param name="cacHopDong"></param>
        /// <returns></returns>
        public Dictionary<string, List<int>> CheckCacHopDongAnhHuongSauKhiDieuChinhMST(SheetView sView, HTKKCMCTableInfo table, int iRow, int colStt, int colMst, string valueColMstOld, Dictionary<string, List<int>> cacHopDong)
        {
            // Finds contract groups whose rows still carry valueColMstOld, so they can be
            // recalculated after an MST edit. An empty old value returns the whole input map. No
            // match, or an exception, returns a new empty map. The stt read at the top is not used
            // afterwards.
            Dictionary<string, List<int>> ret = new Dictionary<string, List<int>>();
            try
            {
                string stt = sView.Cells[iRow - 1, colStt - 1].Text.Trim();
                // No old MST was recorded, such as when CellClick_2 did not fire on column J, so
                // every group is treated as affected.
                if (string.IsNullOrEmpty(valueColMstOld))
                    return cacHopDong;
                /*Mảng cột*/
                List<int> cols = new List<int>();
                /*Mảng giá trị*/
                List<string> compares = new List<string>();
                cols.Add(colMst);
                compares.Add(valueColMstOld);

                List<int> rows = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, cols, compares);
                foreach (int item in rows)
                {
                    string sttRow = sView.Cells[item - 1, colStt - 1].Text.Trim();
                    string[] sttArr = sttRow.Split('.');//Lay dich sau .
                    if (!ret.ContainsKey(sttArr[0]))
                    {
                        ret.Add(sttArr[0], cacHopDong[sttArr[0]]);
                    }
                }
                // Unlike TimHopDongCungMSTCungNam, no match gives an empty map, so CellChange_2
                // merges nothing.
                if (ret.Count > 0)
                    return ret;
                return new Dictionary<string, List<int>>();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return new Dictionary<string, List<int>>();
            }
        }

        /// <summary>
        /// Click handler for sheet 0; it currently does nothing.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Records the clicked row in _iRowClick for use elsewhere in the class.
        /// </summary>
        public void CellClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                _iRowClick = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Besides the clicked row, this stores the current MST text when column J is clicked. That
        /// is the old value CellChange_2 compares against once the cell is edited.
        /// </summary>
        public void CellClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                _iRowClick = iRow;
                int colMstBen = HTKKFile.ColumnLettersToIndex("J");
                if (iCol == colMstBen)
                {
                    _valueMstOld = winFpSpread.Sheets[2].Cells[(int) iRow - 1, colMstBen - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        /// <summary>
        /// Returns false, after showing a modal message, when the chosen month or quarter lies
        /// after the current one. A quarter below a fixed index is also rejected, and a
        /// non-positive month index is rejected silently. Period types other than "M" and "Q" pass.
        /// An unparsable year, month or quarter is caught, logged, and returns false.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Months and quarters become single running indices so that year and period
                // compare in one test. The month index is (year−1)×12+month. The quarter is
                // (month+2)/3 with integer division, so month 5 gives 7/3 = 2.
                int MonthCur = (System.DateTime.Now.Year - 1) * 12 + System.DateTime.Now.Month;
                int QuyCur = (System.DateTime.Now.Year - 1) * 4 + (System.DateTime.Now.Month + 2) / 3;
                int iYearSelectedValid = int.Parse(PeriodInfo.Nam);

                if (PeriodInfo.KieuKy == "M")
                {
                    int MonthSelected = (iYearSelectedValid - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    // A zero or negative month index, which comes from a year of 0 or a
                    // non-positive month, fails without a message.
                    if (MonthSelected > 0)
                    {
                        if (MonthSelected > MonthCur)
                        {
                            TAX.HTKK.Utilities.Control.frmMessage iMsgShow = new TAX.HTKK.Utilities.Control.frmMessage("0062", "3", "", "Thông báo");
                            iMsgShow.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int QuySelected = (iYearSelectedValid - 1) * 4 + int.Parse(PeriodInfo.Quy);
                    if (QuySelected > QuyCur)
                    {
                        TAX.HTKK.Utilities.Control.frmMessage iMsgShow = new TAX.HTKK.Utilities.Control.frmMessage("0045", "3", "", "Thông báo");
                        iMsgShow.ShowDialog();
                        return false;
                    }

                    // A quarter index below this fixed value is rejected with its own message
                    // code.
                    int QuyStart = 8059;
                    if (QuySelected < QuyStart)
                    {
                        TAX.HTKK.Utilities.Control.frmMessage iMsgShow = new TAX.HTKK.Utilities.Control.frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        iMsgShow.ShowDialog();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// An edit to column D on sheet index 3 recomputes TinhChiTieu25_TK and then
        /// TinhChiTieu26_TK, in that order. It passes the handler's _ToKhaiInfo field rather than
        /// the ToKhaiInfo argument.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Chieu sheet03
                int colSoTienPhat = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colSoTienPhat)
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same handling as CellChange_3, for sheet index 4: a column D edit recomputes the two
        /// totals in the same order, passing _ToKhaiInfo.
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Chieu sheet03
                int colSoTienPhat = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colSoTienPhat)
                {
                    /*Chiều tính sheet03*/
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
