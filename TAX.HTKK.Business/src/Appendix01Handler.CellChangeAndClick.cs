/*
 * Reacts to cell edits and clicks on the declaration's spreadsheet. CellChange_2 handles an edit
 * on sheet 2. It fills codes from lookup dictionaries and groups rows by the part of column B
 * before the first dot. It then recomputes per-group values, copies results to sheet 0 and relocks
 * rows. CellChange_3 to CellChange_5 call TinhChiTieu25_TK and TinhChiTieu26_TK when column D
 * changes. CellClick_2 keeps column J's text in _valueMstOld before an edit, so CellChange_2 can
 * also refresh groups that matched the old value. Each handler logs an exception and does not
 * rethrow it, so edits made before the failure stay in the sheet.
 */
using System;
using System.Windows.Forms;
using System.Xml.Linq;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Linq;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        /// <summary>
        /// Handles one edit on sheet 2, where iRow and iCol are 1-based, and dispatches on iCol. It
        /// may return early when sheet 2's info is null, when the edited row belongs to no group,
        /// when a value check fails, when a period check marks column F, or when
        /// CheckChonLoaiNopThue fails. An early return skips every later step, including the final
        /// row-height update. A later step may use the rows and groups a previous step changed, so
        /// the order of the blocks matters.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";


                // Both the spread sheet and the declaration's SheetInfos are taken at index 2, so
                // sheet info and spread sheet are assumed to line up.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;

                // Every cell access below subtracts 1 from these indexes, and iCol is compared
                // with them directly, so they act as 1-based positions; for example "B" is used as
                // column index 1 in Cells. Several later tests compare ranges of these indexes,
                // such as AA up to AM, so they rely on letter order.
                int colMst = HTKKFile.ColumnLettersToIndex("B");
                int colStt = HTKKFile.ColumnLettersToIndex("D");
                int colSoHopDong = HTKKFile.ColumnLettersToIndex("E");
                int colTenHopDong = HTKKFile.ColumnLettersToIndex("F");
                int colMaThanhToan = HTKKFile.ColumnLettersToIndex("G");
                int colDayTuNgay = HTKKFile.ColumnLettersToIndex("J");
                int colDayDenNgay = HTKKFile.ColumnLettersToIndex("L");
                int colCachTinhThue = HTKKFile.ColumnLettersToIndex("O");
                int colTiLe = HTKKFile.ColumnLettersToIndex("P");
                int colSoThue = HTKKFile.ColumnLettersToIndex("Q");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("R");
                int colSoThueTinhTrongKy = HTKKFile.ColumnLettersToIndex("S");
                int colMucDich = HTKKFile.ColumnLettersToIndex("U");
                int colMaPPTinhThue = HTKKFile.ColumnLettersToIndex("T");
                int colGiaTriThuNhap = HTKKFile.ColumnLettersToIndex("V");
                int colThueNhaThauNopThay = HTKKFile.ColumnLettersToIndex("W");
                int colNoiYKienCuaPhuongXa = HTKKFile.ColumnLettersToIndex("Y");
                int colMaPhuongXa = HTKKFile.ColumnLettersToIndex("X");
                int colHoTenTienDienBaoHo = HTKKFile.ColumnLettersToIndex("Z");
                int colTilePhanBoKhac = HTKKFile.ColumnLettersToIndex("AA");
                int colTilePhanBo = HTKKFile.ColumnLettersToIndex("AB");
                int colSoThuePhanBo = HTKKFile.ColumnLettersToIndex("AC");
                int colNgayPhanBo = HTKKFile.ColumnLettersToIndex("AD");
                int colKyThanhToan = HTKKFile.ColumnLettersToIndex("AE");
                int colTongDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AL");
                int colLuyKeDtTinhTheo = HTKKFile.ColumnLettersToIndex("AM");
                int colGtgtPhaiNop = HTKKFile.ColumnLettersToIndex("AN");
                int colTncnPhaiNop = HTKKFile.ColumnLettersToIndex("AO");
                int colMonTheoTungHopDong = HTKKFile.ColumnLettersToIndex("AP");
                int colMonTheoTungHDTinhExcel = HTKKFile.ColumnLettersToIndex("AQ");
                int colTenTienDienBaoHo = HTKKFile.ColumnLettersToIndex("AU");
                int colMaTienDienBaoHo = HTKKFile.ColumnLettersToIndex("AT");
                int colMaHopDong = HTKKFile.ColumnLettersToIndex("AV");
                int colLoaiThanhToan = HTKKFile.ColumnLettersToIndex("AI");
                int colThueGtgtKhauTru = HTKKFile.ColumnLettersToIndex("AK");
                int colMstCtu = HTKKFile.ColumnLettersToIndex("AJ");

                // These values come from fixed zero-based rows 47, 39, 40, 49, 52 and 53 of column
                // E on the last sheet. They are read once per edit and passed to the check methods
                // below.
                string maDonViChoNopThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string valueMaCCCDToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string valueMaPPToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string valueMaDiaChiToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string valueMaTinhToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string valueMaHuyenToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();


                // These column lists are handed to TinhKyThanhToanOnDinh, TuDongTachNeuVatNam and
                // LockUnLockDongHopDongHoacKy. The lists after the first two go only to
                // LockUnLockDongHopDongHoacKy.
                List<int> colsGuiHuyPn = new List<int>() { colMaThanhToan, colDayTuNgay, colDayDenNgay, colCachTinhThue, colTiLe, colSoThue, colDoanhThuTinhThue,
                colSoThueTinhTrongKy, colMucDich, colGiaTriThuNhap, colThueNhaThauNopThay, colNoiYKienCuaPhuongXa, colTongDoanhThuTinhThue };
                List<int> colsGuiHuyPn1 = new List<int>() { colHoTenTienDienBaoHo, colTenTienDienBaoHo, colMaHopDong };
                List<int> colDaus = new List<int>() { colLuyKeDtTinhTheo, };
                List<int> colFromDates = new List<int>() { colTongDoanhThuTinhThue, colMonTheoTungHopDong, colMonTheoTungHDTinhExcel };
                List<int> colMaThaiToKhais = new List<int>() { colTilePhanBoKhac, };
                List<int> colTyleThueGtgts = new List<int>() { colTilePhanBo, colSoThuePhanBo, colKyThanhToan };
                List<int> colSoHds = new List<int>() { colTenHopDong };
                List<int> colDenNgays = new List<int>() { colNgayPhanBo, };
                List<int> colThuNhapChiuThueTncn = new List<int>() { colLuyKeDtTinhTheo, };

                // List.Find returns null when no static cell on sheet 0 has the path. The result
                // is passed on unchanged to the sheet 0 total methods below.
                HTKKCMCCellInfo ToKhai_CT23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt23ToKhai);
                HTKKCMCCellInfo ToKhai_CT24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt24ToKhai);

                // This starting dictionary is replaced at the group lookup further down, before
                // anything reads it.
                Dictionary<string, List<int>> cacHopDong = new Dictionary<string, List<int>>();
                HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                if (iCol == colMucDich)
                {
                    // The dictionary indexer throws for text that is not a key. The catch at the
                    // end then logs the error, and nothing after this point runs for the edit.
                    string[] values = dicDMMucDich[sView.Cells[(int)iRow - 1, colMucDich - 1].Text.Trim()];
                    if (values.Length == 2)
                    {
                        // With a two-element entry, element 0 goes to column T and element 1
                        // replaces the typed text in column U. An entry of any other length leaves
                        // both cells as they are.
                        sView.Cells[(int)iRow - 1, colMaPPTinhThue - 1].Text = values[0];
                        sView.Cells[(int)iRow - 1, colMucDich - 1].Text = values[1];
                    }
                }

                if (iCol == colTenTienDienBaoHo)
                {
                    string key = sView.Cells[(int)iRow - 1, colTenTienDienBaoHo - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Only a non-empty name is looked up. An unknown name clears the code.
                        string[] value1;
                        if (!dicDMTTHopDong.TryGetValue(key, out value1))
                            sView.Cells[(int)iRow - 1, colMaTienDienBaoHo - 1].Text = "";
                        else if (value1.Length == 2)
                        {
                            // An entry found with two elements writes the code to column AT and
                            // the stored name back into column AU. An entry of another length
                            // changes nothing.
                            sView.Cells[(int)iRow - 1, colMaTienDienBaoHo - 1].Text = value1[0];
                            sView.Cells[(int)iRow - 1, colTenTienDienBaoHo - 1].Text = value1[1];
                        }
                    }
                }

                if (iCol == colNoiYKienCuaPhuongXa)
                {
                    var tenDonVi = sView.Cells[(int)iRow - 1, colNoiYKienCuaPhuongXa - 1].Text.Trim();
                    // The match ignores letter case, because both sides are lowered. The matched
                    // entry's key goes to column X, and its stored spelling replaces the text
                    // typed in column Y.
                    var value1 = dicDMPhuongXaTheoCQTTmp
                                .FirstOrDefault(x => tenDonVi.ToLower() == x.Value.ToLower());
                    sView.Cells[(int)iRow - 1, colMaPhuongXa - 1].Text = value1.Key;
                    sView.Cells[(int)iRow - 1, colNoiYKienCuaPhuongXa - 1].Text = value1.Value;
                }


                // key1 holds the contract code for the row. It is set from a column F lookup when
                // F was edited, and otherwise read from column E below. The later steps gated on
                // MA_HOP_DONG compare against it.
                string key1 = "";
                if (iCol == colTenHopDong)
                {
                    string valueTenHD = sView.Cells[(int)iRow - 1, colTenHopDong - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        // The lookup on column F also ignores letter case. Only a match with a
                        // non-empty key writes column E and runs the four checks below.
                        var value1 = dicDMHopDongTmp
                                .FirstOrDefault(x => valueTenHD.ToLower() == x.Value.ToLower());
                        key1 = value1.Key;
                        if (!string.IsNullOrEmpty(key1))
                        {
                            sView.Cells[(int)iRow - 1, colSoHopDong - 1].Text = key1;

                            //Cập nhật lại tên và ô chọn khi được sửa Hợp đồng
                            CheckNeuTichChonHDKyThanhToan1Lan(sView, sheetInfo, PeriodInfo, key1, (int)iRow, colTilePhanBo, colSoThuePhanBo, colNgayPhanBo, colLoaiThanhToan);
                            // Renumbering runs before the two checks that take column B, so those
                            // checks see the renumbered values.
                            TinhLaiSTT(sView, sheetInfo, colMst, colSoHopDong);
                            CheckChonHopDongTrungKy(sView, sheetInfo, colMst, colSoHopDong, colTenHopDong, valueMaCCCDToKhai, true);
                            CheckChonHopDongDauTien(sView, sheetInfo, colMst, colSoHopDong, colTenHopDong, valueMaPPToKhai, true);
                        }
                    }
                }

                // When column F was not edited, or its lookup found nothing, the contract code is
                // taken from the code already in column E.
                if (string.IsNullOrEmpty(key1)) key1 = sView.Cells[(int)iRow - 1, colSoHopDong - 1].Text.Trim();

                string valueColMst = sView.Cells[(int)iRow - 1, colMst - 1].Text.Trim();
                // Only the part before the first dot of column B names the group. For example,
                // "3.2" and "3" both fall in group "3", and text without a dot is used whole.
                string[] value12 = valueColMst.Split('.');
                string mstHoKinhDoanh = value12[0];

                // The result maps each group name to its rows. It is rebuilt further down after
                // rows are added, because added rows shift the row indexes.
                Dictionary<string, List<int>> cacHangCungHopDong = LayCacHangCungHopDong(sView, sheetInfo, colMst);

                // An edited row whose group is not in the map ends the handler here.
                if (!cacHangCungHopDong.ContainsKey(mstHoKinhDoanh)) return;
                // The first row recorded for the group is its head row. Group-wide values are
                // written there, and the later copy step reads columns AT, AU and AV from the
                // first row of each group.
                int iRowFirst = cacHangCungHopDong[mstHoKinhDoanh][0];

                #region Dictionary giữ lại giá trị tìm được đồng nhất
                // The call passes column B as the method's colStt and column J as its colMst. Its
                // result is the set of groups that share the head row's column J value, or every
                // group when none match.
                cacHopDong =
                   TimHopDongCungMSTCungNam(sView, table1, iRowFirst, colMst, colDayTuNgay, cacHangCungHopDong);
                //Tìm MST cũ xem mã nào có => gán vào cacHopDong
                if (iCol == colDayTuNgay && _valueMstOld != sView.Cells[(int)iRow - 1, colDayTuNgay - 1].Text.Trim())
                {
                    Dictionary<string, List<int>> cacHopDongApDungMST_cu =
                           CheckCacHopDongAnhHuongSauKhiDieuChinhMST(sView, table1, iRowFirst, colMst, colDayTuNgay, _valueMstOld, cacHangCungHopDong);

                    if (cacHopDongApDungMST_cu.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<int>> itemMST in cacHopDongApDungMST_cu)
                        {
                            // A group already present keeps its row list, so merging never adds a
                            // group twice.
                            if (!cacHopDong.ContainsKey(itemMST.Key))
                                cacHopDong.Add(itemMST.Key, itemMST.Value);
                        }
                    }
                    // Saving the new value means a second change event without a click compares
                    // against the latest text, not the text from before the first edit.
                    _valueMstOld = sView.Cells[(int)iRow - 1, colDayTuNgay - 1].Text.Trim();
                }
                #endregion
                // A failed check on an edit of column AB or AC stops the handler before any totals
                // are recomputed.
                if ((iCol == colTilePhanBo || iCol == colSoThuePhanBo))
                    if (!CheckDenNgayNhoHonTuNgay(sView, iRowFirst, (int)iRow, colTilePhanBo, colSoThuePhanBo, valueMaDiaChiToKhai, valueMaTinhToKhai, valueMaHuyenToKhai, true, colLoaiThanhToan))
                        return;
                // This overload, which also takes sheetInfo, runs only for rows whose contract
                // code differs from MA_HOP_DONG. The call below takes other column arguments and
                // runs for every code.
                if (key1 != MA_HOP_DONG && (iCol == colTilePhanBo || iCol == colSoThuePhanBo))
                    CheckDongConCaNhanPhaiNopThue(sView, colMst, (int)iRow, colLoaiThanhToan, colTilePhanBo, colSoThuePhanBo, sheetInfo);

                if (iCol == colTenHopDong || iCol == colTilePhanBo || iCol == colSoThuePhanBo || iCol == colLuyKeDtTinhTheo || iCol == colTncnPhaiNop)
                    CheckDongConCaNhanPhaiNopThue(sView, colMst, (int)iRow, colMonTheoTungHopDong, colLoaiThanhToan, colTilePhanBo, colSoThuePhanBo, colTncnPhaiNop);


                if (iCol == colTenHopDong)
                {
                    // When the period type is "D_D" and the sheet holds more than one group,
                    // column F of the head row is marked pink and the handler stops. Otherwise any
                    // earlier mark on that cell is removed.
                    if ((PeriodInfo.KieuKy == "D_D") && cacHangCungHopDong.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowFirst - 1, colTenHopDong - 1, maDonViChoNopThue, 0);
                        return;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, iRowFirst - 1, colTenHopDong - 1, false);
                }


                #region TỰ SINH MÃ
                // A code is generated only when the edited row is the head row of its group. Edits
                // on other rows of the group leave the generated code alone.
                if (iRowFirst == (int)iRow && (iCol == colTenTienDienBaoHo || iCol == colTenHopDong || iCol == colTilePhanBo))
                {
                    TinhMaHopDong(sView, TTinChung, colTilePhanBo, colSoHopDong, colMst, colMaTienDienBaoHo, colMaHopDong, (int)iRow, ToKhaiInfo.SheetInfos[2].Tables[0]);

                }
                #endregion

                #region TỰ ĐỘNG ĐẨY MÃ HỢP ĐỒNG SANG TỜ KHAI
                // The head row's column AV text is copied to the sheet 0 cell found by the static
                // cell path. The template's RowIndex and ColIndex are treated as 1-based. If Find
                // returns null, the property access throws and the catch logs it.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == colTenHopDong || iCol == colTenTienDienBaoHo || iCol == colMaHopDong))
                {
                    var ToKhai_CT24_1 = sView.Cells[iRowFirst - 1, colMaHopDong - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(ToKhai_CT24_1))
                    {
                        HTKKCMCCellInfo @new = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathMaHDToKhai);
                        winFpSpread.Sheets[0].Cells[@new.CellTemplate.RowIndex - 1, @new.CellTemplate.ColIndex - 1].Text = ToKhai_CT24_1;
                    }
                }
                #endregion

                // A positive result means rows were inserted. The second method is tried only when
                // the first one inserted nothing.
                int rowAddMoreDetail = 0;

                if (iCol == colTenHopDong || iCol == colTilePhanBoKhac || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                        || iCol == colNgayPhanBo || iCol == colKyThanhToan)
                {
                    rowAddMoreDetail = TinhKyThanhToanOnDinh(sView, sheetInfo, PeriodInfo, colTilePhanBoKhac, (int)iRow, colSoHopDong, colTenHopDong, colTilePhanBo, colSoThuePhanBo, colNgayPhanBo, colKyThanhToan,
                                 colMst, colLoaiThanhToan, colsGuiHuyPn, colsGuiHuyPn1, colStt, iRowFirst);

                    if (rowAddMoreDetail == 0)
                    {
                        rowAddMoreDetail = TuDongTachNeuVatNam(sView, sheetInfo, (int)iRow, colSoHopDong, colTenHopDong, colTilePhanBo, colSoThuePhanBo, colKyThanhToan,
                        colMst, colLoaiThanhToan, colsGuiHuyPn, colsGuiHuyPn1, colStt, colTilePhanBoKhac, iRowFirst);
                    }

                    if (rowAddMoreDetail > 0)
                    {
                        // Inserted rows shift positions, so the numbering is redone. Both group
                        // maps are then rebuilt before any totals use the row indexes.
                        TinhLaiSTT(sView, sheetInfo, colMst, colSoHopDong);
                        cacHangCungHopDong = LayCacHangCungHopDong(sView, sheetInfo, colMst);
                        cacHopDong = TimHopDongCungMSTCungNam(sView, table1, iRowFirst, colMst, colDayTuNgay, cacHangCungHopDong);
                    }
                }

                // This range test covers columns AA through AL, since AM is excluded. Edits to
                // column F are included as well.
                if (cacHangCungHopDong.Count > 0 && (iCol == colTenHopDong || (iCol >= colTilePhanBoKhac && iCol < colLuyKeDtTinhTheo)))
                {
                    // The head row is read again, because inserts above may have moved it.
                    iRowFirst = cacHangCungHopDong[mstHoKinhDoanh][0];

                    // Column AL of the head row is reset only for edits to F, AA, AB, AC, AD or
                    // AE. Column AM is always reset, so the totals below are summed from zero
                    // instead of added to old values.
                    if (iCol == colTenHopDong || iCol == colTilePhanBoKhac || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                        || iCol == colNgayPhanBo || iCol == colKyThanhToan)
                        sView.Cells[iRowFirst - 1, colTongDoanhThuTinhThue - 1].Value = 0;

                    sView.Cells[iRowFirst - 1, colLuyKeDtTinhTheo - 1].Value = 0;
                    #region thêm
                    for (int j = 0; j < cacHangCungHopDong[mstHoKinhDoanh].Count; j++)
                    {
                        int iRow4 = cacHangCungHopDong[mstHoKinhDoanh][j];
                        // The head row only has its column AK set to 0. Each other row of the
                        // group shows its year through AutoShowYear and then adds into the head
                        // row's totals through TinhTongGiaTriHD.
                        if (j == 0) sView.Cells[iRow4 - 1, colThueGtgtKhauTru - 1].Value = 0;
                        else
                        {
                            AutoShowYear(sView, iRow4, colSoHopDong, colTilePhanBo, colSoThuePhanBo, colNgayPhanBo);

                            // The last argument is true only for edits to F, AA, AB, AC, AD or AE.
                            // These are the same columns for which column AL was reset above.
                            TinhTongGiaTriHD(sView, iRowFirst, iRow4, colSoHopDong, colTilePhanBo,
                                colSoThuePhanBo, colKyThanhToan, colLoaiThanhToan,
                                colLuyKeDtTinhTheo,
                                colThueGtgtKhauTru,
                                colMstCtu,
                                colTongDoanhThuTinhThue,
                                (iCol == colTenHopDong || iCol == colTilePhanBoKhac || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                                || iCol == colNgayPhanBo || iCol == colKyThanhToan) ? true : false);
                        }
                    }
                    #endregion
                }


                // A direct edit of column AM sums that column over the edited row's group, except
                // for rows whose code is MA_HOP_DONG.
                if (key1 != MA_HOP_DONG && iCol == colLuyKeDtTinhTheo)
                    SumTinhTongGiaTriHD(sView, cacHangCungHopDong[mstHoKinhDoanh], colLuyKeDtTinhTheo, colTilePhanBo, colSoThuePhanBo, colLoaiThanhToan);




                // This range covers columns AA through AM, since AN is excluded, plus edits to
                // column F.
                if (cacHangCungHopDong.Count > 0 && (iCol == colTenHopDong || (iCol >= colTilePhanBoKhac && iCol < colGtgtPhaiNop)))
                {
                    DoanhThuBinhQuanThangCuaHD(sView, colLuyKeDtTinhTheo, colGtgtPhaiNop
                        , colSoHopDong, colTongDoanhThuTinhThue, cacHangCungHopDong[mstHoKinhDoanh]);
                }


                // These steps work on cacHopDong, the groups that share a column J value, rather
                // than only the edited row's group. One edit in column J can therefore update
                // several groups.
                if (iCol == colTenHopDong || iCol == colDayTuNgay || iCol == colLuyKeDtTinhTheo || iCol == colTilePhanBoKhac
                    || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                        || iCol == colKyThanhToan || iCol == colTongDoanhThuTinhThue)
                    TongDoanhThuPhatSinhTrongNam(sView, cacHopDong, colNgayPhanBo, colLuyKeDtTinhTheo, colTncnPhaiNop, colMst, colDayTuNgay);

                if (iCol == colTenHopDong || iCol == colDayTuNgay || iCol == colLuyKeDtTinhTheo || iCol == colTilePhanBoKhac
                    || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                        || iCol == colKyThanhToan || iCol == colTongDoanhThuTinhThue || iCol == colTncnPhaiNop)
                {
                    CaNhanPhaiNopThue(sView, cacHopDong, PeriodInfo, colSoHopDong, colGtgtPhaiNop, colTncnPhaiNop, colMst,
                        colMonTheoTungHopDong, colTilePhanBo, colSoThuePhanBo, colLoaiThanhToan);
                }


                // This covers columns AA through AP, since AQ is excluded, plus F and J. It also
                // needs at least one group sharing the column J value.
                if (cacHopDong.Count > 0 && (iCol == colTenHopDong || iCol == colDayTuNgay || (iCol >= colTilePhanBoKhac && iCol < colMonTheoTungHDTinhExcel)))
                    DoanhThuTinhTheTrongKy(sView, cacHopDong, colSoHopDong, colMst, colMonTheoTungHopDong, colMonTheoTungHDTinhExcel,
                        colLuyKeDtTinhTheo, colTilePhanBo, colSoThuePhanBo);

                // A direct edit of column AQ sums that column over the edited row's group, except
                // for rows whose code is MA_HOP_DONG.
                if (key1 != MA_HOP_DONG && iCol == colMonTheoTungHDTinhExcel)
                    SumDoanhThuTinhTheTrongKy(sView, cacHangCungHopDong[mstHoKinhDoanh], colMonTheoTungHDTinhExcel, colTilePhanBo, colSoThuePhanBo);

                // The sheet 0 cell for the ct24 path is rewritten from all groups for edits to F,
                // J and columns AA through AM. The next block does the same for the ct23 path,
                // with AQ as its upper limit.
                if (cacHangCungHopDong.Count > 0 && (iCol == colTenHopDong || iCol == colDayTuNgay
                          || (iCol >= colTilePhanBoKhac && iCol <= colLuyKeDtTinhTheo)))
                {
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView, PeriodInfo
                              , ToKhai_CT24, cacHangCungHopDong, colLoaiThanhToan, colLuyKeDtTinhTheo, colTilePhanBo, colSoThuePhanBo, colSoHopDong);
                }

                if (cacHangCungHopDong.Count > 0 && (iCol == colTenHopDong || iCol == colDayTuNgay || (iCol >= colTilePhanBoKhac && iCol <= colMonTheoTungHDTinhExcel)))
                {
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, PeriodInfo
                           , ToKhai_CT23, cacHangCungHopDong, colLoaiThanhToan, colMonTheoTungHDTinhExcel, colTilePhanBo, colSoThuePhanBo, colSoHopDong);
                }


                if (iCol == colTenHopDong)
                {
                    // The value at zero-based row 51 of column E on the last sheet is read only
                    // here, when column F was edited.
                    var valueMaHdToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(sView, sheetInfo, colMst, colSoHopDong, colTenHopDong, valueMaHdToKhai, true);
                }

                if (iCol == colTenHopDong || iCol == colDayTuNgay || iCol == colTilePhanBoKhac || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                    || iCol == colKyThanhToan || iCol == colTongDoanhThuTinhThue
                        || iCol == colLuyKeDtTinhTheo || iCol == colTncnPhaiNop)
                    LockUnLockDongHopDongHoacKy(sView, sheetInfo, colMst, colSoHopDong, colStt, colLoaiThanhToan, colsGuiHuyPn, colsGuiHuyPn1,
                                   colMaThaiToKhais, colTyleThueGtgts, colDaus, colSoHds, colFromDates, colTilePhanBo, colSoThuePhanBo,
                                   colThuNhapChiuThueTncn, colTncnPhaiNop, colMonTheoTungHopDong, colDenNgays, cacHopDong);






                // When this check fails after a column F edit, the copy of columns AT, AU and AV
                // and the check on column AP are skipped. The row height is also left as it is.
                if (iCol == colTenHopDong && !CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo)) return;



                if (iCol == colTenHopDong || iCol == colTilePhanBoKhac || iCol == colTilePhanBo || iCol == colSoThuePhanBo || iCol == colKyThanhToan
                    || iCol == colTenTienDienBaoHo || iCol == colMaHopDong)
                {
                    valueColMst = sView.Cells[(int)iRow - 1, colMst - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueColMst))
                    {
                        // For each group sharing the column J value, columns AT, AU and AV of the
                        // group's first row are copied to every row of that group.
                        foreach (var hd in cacHopDong)
                        {
                            var value = sView.Cells[hd.Value[0] - 1, colMaTienDienBaoHo - 1].Text.Trim();
                            var value11 = sView.Cells[hd.Value[0] - 1, colTenTienDienBaoHo - 1].Text.Trim();
                            var value2 = sView.Cells[hd.Value[0] - 1, colMaHopDong - 1].Text.Trim();

                            // Only the part of column B before the first dot is passed on. For
                            // example, "5.1" becomes "5", which is the same group name used when
                            // building the dictionary.
                            if (valueColMst.IndexOf(".") >= 0)
                                valueColMst = valueColMst.Substring(0, valueColMst.IndexOf("."));
                            Set1RowHDToAllRowKy(sView, hd.Value, colMst, colMaTienDienBaoHo, value, valueColMst);
                            Set1RowHDToAllRowKy(sView, hd.Value, colMst, colTenTienDienBaoHo, value11, valueColMst);
                            Set1RowHDToAllRowKy(sView, hd.Value, colMst, colMaHopDong, value2, valueColMst);
                        }
                    }
                }


                if (iCol == colTenHopDong || iCol == colDayTuNgay || iCol == colTilePhanBoKhac || iCol == colTilePhanBo || iCol == colSoThuePhanBo
                    || iCol == colKyThanhToan || iCol == colTongDoanhThuTinhThue
                        || iCol == colLuyKeDtTinhTheo || iCol == colTncnPhaiNop)
                {
                    
                    // The check on column AP runs once per group. It is given all the rows of that
                    // group.
                    foreach (var hd in cacHopDong)
                    {
                        CheckChiTieu23BoTichDongHD(sView, hd.Value, colMonTheoTungHopDong);
                    }
                }

                // Reached only when no early return fired, so row heights are adjusted after all
                // values for the edit are written.
                GeneralFunctions.SetRowHeight(sView, (int)iRow);

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Cells written before the failure keep their
                // new values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// An edit of column D on this sheet calls TinhChiTieu25_TK with the _ToKhaiInfo field, not
        /// the ToKhaiInfo parameter, and then calls TinhChiTieu26_TK. CellChange_4 and CellChange_5
        /// have the same body.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colMST)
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

        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colMST)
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

        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colMST)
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
        /// Despite the parameter names, CellChange_2 passes column B as colStt and column J as
        /// colMst. Rows are filtered by the head row's colMst value, or by its colStt value when
        /// colMst is empty. Each matching row's colStt text, cut at the first dot, selects a group
        /// from cacHopDong. When no row matches, the whole input dictionary comes back unchanged.
        /// </summary>
        public Dictionary<string, List<int>> TimHopDongCungMSTCungNam(SheetView sView, HTKKCMCTableInfo table, int iRow, int colStt, int colMst, Dictionary<string, List<int>> cacHopDong)
        {
            var vRes = new Dictionary<string, List<int>>();
            try
            {
                string valueColMst = sView.Cells[iRow - 1, colMst - 1].Text.Trim();
                string valueColStt = sView.Cells[iRow - 1, colStt - 1].Text.Trim();
                List<int> colIndexs = new List<int>();
                List<string> valueColIndexs = new List<string>();
                if (!string.IsNullOrEmpty(valueColMst))
                {
                    colIndexs.Add(colMst);
                    valueColIndexs.Add(valueColMst);
                }
                else
                {
                    colIndexs.Add(colStt);
                    valueColIndexs.Add(valueColStt);
                }

                // Each returned index is treated as a 1-based row, so 1 is subtracted before a
                // cell is read.
                List<int> indexsContent = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, colIndexs, valueColIndexs);
                foreach (int indexContent in indexsContent)
                {
                    string colSttCompareString = sView.Cells[indexContent - 1, colStt - 1].Text.Trim();

                    string[] colSttCompare = colSttCompareString.Split('.');
                    if (!vRes.ContainsKey(colSttCompare[0]))
                    {
                        // The indexer throws when a row's group name is missing from cacHopDong.
                        // The catch then logs the error and returns the full input dictionary.
                        vRes.Add(colSttCompare[0], cacHopDong[colSttCompare[0]]);
                    }
                }
                if (vRes.Count > 0) return vRes;
                return cacHopDong;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return cacHopDong;
            }
        }

        /// <summary>
        /// Collects the groups whose rows still hold the old colMst value, so they can be merged
        /// into CellChange_2's working set. An empty old value returns the whole input dictionary.
        /// No matching row, or an exception, returns an empty dictionary, which adds nothing when
        /// merged.
        /// </summary>
        public Dictionary<string, List<int>> CheckCacHopDongAnhHuongSauKhiDieuChinhMST(
            SheetView sView, HTKKCMCTableInfo table, int iRow, int colStt, int colMst, string valueColMstOld
            , Dictionary<string, List<int>> cacHopDong)
        {
            var vRes = new Dictionary<string, List<int>>();
            try
            {
                if (string.IsNullOrEmpty(valueColMstOld)) return cacHopDong;
                List<int> colIndexs = new List<int>();
                List<string> valueColIndexs = new List<string>();
                colIndexs.Add(colMst);
                valueColIndexs.Add(valueColMstOld);

                // Only the single column colMst is compared. Unlike the method above, there is no
                // fallback to colStt.
                List<int> indexsContent = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, colIndexs, valueColIndexs);
                foreach (int indexContent in indexsContent)
                {
                    string colSttCompareString = sView.Cells[indexContent - 1, colStt - 1].Text.Trim();

                    string[] colSttCompare = colSttCompareString.Split('.');
                    if (!vRes.ContainsKey(colSttCompare[0]))
                    {
                        // Each group is added once, even when several of its rows match the old
                        // value.
                        vRes.Add(colSttCompare[0], cacHopDong[colSttCompare[0]]);
                    }
                }
                if (vRes.Count > 0) return vRes;

                return new Dictionary<string, List<int>>();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return new Dictionary<string, List<int>>();
            }
        }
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

        /// <summary>
        /// Keeps the clicked 1-based row in the shared field _iRowClick.
        /// </summary>
        public void CellClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                _iRowClick = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This records the clicked row. On a click in column J, it also saves that cell's value
        /// from sheet 2 before the edit. CellChange_2 uses the saved value to detect
        /// that the value changed.
        /// </summary>
        public void CellClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                _iRowClick = iRow;
                int colMst = HTKKFile.ColumnLettersToIndex("J");
                if (iCol == colMst)
                {
                    // The stored text is trimmed, and CellChange_2 trims the cell the same way
                    // before comparing. Leading or trailing spaces therefore do not count as a
                    // change.
                    _valueMstOld = winFpSpread.Sheets[2].Cells[(int)iRow - 1, colMst - 1].Text.Trim();

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
