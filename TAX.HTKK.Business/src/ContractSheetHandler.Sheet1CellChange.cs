/*
 * Reacts to an edit of one cell on sheet 1 of a contract spreadsheet. It first applies dictionary
 * lookups for a few code columns. It then groups rows by the part of their STT before the dot into
 * a contract row followed by its period rows, recalculates that contract's values, and writes
 * totals into static cells of sheet 0. Every step is gated by the edited column iCol, and several
 * checks return early, so later steps run only when earlier ones pass. Header values come from the
 * last sheet, and any exception is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;


namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        #region CellChange_1
        /// <summary>
        /// Runs after the cell at 1-based (iRow, iCol) on sheet 1 changes; iCol is compared with
        /// the column indexes built below to choose the work, and iRow is cast to int and reduced
        /// by 1 wherever it indexes Cells.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Sheet 1 of the control and SheetInfos[1] describe the same contract sheet; with
                // no sheet info the handler leaves before touching any cell.
                SheetView sheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null) return;
                // Column letters become indexes that the code treats as 1-based, subtracting 1 at
                // every Cells access; go by where each index is used, e.g. colNgayKiHopDong is
                // written with the key found by the colCQTQuanLy lookup.
                int colSTT = HTKKFile.ColumnLettersToIndex("B");
                int colDonVi = HTKKFile.ColumnLettersToIndex("D");
                int colTenHD = HTKKFile.ColumnLettersToIndex("E");
                int colMaHD = HTKKFile.ColumnLettersToIndex("F");
                int colGiaTri1Lan = HTKKFile.ColumnLettersToIndex("G");
                int colNgayBD = HTKKFile.ColumnLettersToIndex("J");
                int colNgayKT = HTKKFile.ColumnLettersToIndex("K");
                int colSoNgayThucHien = HTKKFile.ColumnLettersToIndex("L");
                int colDenNam = HTKKFile.ColumnLettersToIndex("M");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("N");
                int colMucDich = HTKKFile.ColumnLettersToIndex("O");
                int colMaCoQuanThu = HTKKFile.ColumnLettersToIndex("P");
                int colMaPX = HTKKFile.ColumnLettersToIndex("S");
                int colLoaiThanhToan = HTKKFile.ColumnLettersToIndex("T");
                int colNgayKiHopDong = HTKKFile.ColumnLettersToIndex("U");
                int colCQTQuanLy = HTKKFile.ColumnLettersToIndex("V");
                int colNgayGioKi = HTKKFile.ColumnLettersToIndex("W");
                int colSoPhuLucHD = HTKKFile.ColumnLettersToIndex("AA");
                int colNgayPLHD = HTKKFile.ColumnLettersToIndex("AB");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("AC");
                int colDenNgayPL1 = HTKKFile.ColumnLettersToIndex("AD");
                int colDenNgayPL = HTKKFile.ColumnLettersToIndex("AE");
                int colLoaiNopThue = HTKKFile.ColumnLettersToIndex("AI");
                int colGiaTriTngKoThue = HTKKFile.ColumnLettersToIndex("AJ");
                int colGiaTriTngCoThue = HTKKFile.ColumnLettersToIndex("AK");
                int colGiaTriHH = HTKKFile.ColumnLettersToIndex("AL");
                int colGiaTriGtgt = HTKKFile.ColumnLettersToIndex("AM");
                int colThueGtgt = HTKKFile.ColumnLettersToIndex("AQ");
                int colTMDN = HTKKFile.ColumnLettersToIndex("AU");
                int colTNDN = HTKKFile.ColumnLettersToIndex("AT");
                int colCheckboxTick = HTKKFile.ColumnLettersToIndex("AV");
                int colDoanhThuTT1Kho = HTKKFile.ColumnLettersToIndex("AF");
                int colTuLuythamieu = HTKKFile.ColumnLettersToIndex("AH");
                int colDoanhThuTT2Kho = HTKKFile.ColumnLettersToIndex("AG");

                // Slash-separated paths select static cells of SheetInfos[0]: ct23 and ct24
                // receive totals near the end, and maHDong receives the checkbox-column text in
                // the D_D branch.
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // Header values are read from column E of the last sheet at fixed 0-based rows 47,
                // 39, 40, 49, 52 and 53 on every call, whichever column changed; they feed only
                // the checks below.
                string sMST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sValueKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sValueNgayTNLK = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sValueDenNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sValueNamQT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sValueNgayQuyetToan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Column groups handed to the period helpers and the lock helper, rebuilt on each
                // call; colLoaiNopThue is in both lstColLoaiBoTick and lstColLock, and
                // colGiaTriTngKoThue in both lstColUnlockColMaPX and lstColClear, so dropping it
                // from one list leaves it in the other.
                List<int> lstColLoaiBoTick = new List<int>();
                lstColLoaiBoTick.Add(colGiaTri1Lan);
                lstColLoaiBoTick.Add(colNgayBD);
                lstColLoaiBoTick.Add(colNgayKT);
                lstColLoaiBoTick.Add(colSoNgayThucHien);
                lstColLoaiBoTick.Add(colDenNam);
                lstColLoaiBoTick.Add(colDenNgay);
                lstColLoaiBoTick.Add(colMucDich);
                lstColLoaiBoTick.Add(colMaPX);
                lstColLoaiBoTick.Add(colLoaiThanhToan);
                lstColLoaiBoTick.Add(colCQTQuanLy);
                lstColLoaiBoTick.Add(colLoaiNopThue);

                List<int> lstDenNgay = new List<int>();
                lstDenNgay.Add(colNgayGioKi);
                lstDenNgay.Add(colTMDN);
                lstDenNgay.Add(colCheckboxTick);

                List<int> lstColUnlockColMaPX = new List<int>();
                lstColUnlockColMaPX.Add(colGiaTriTngKoThue);

                List<int> lstColLock = new List<int>();
                lstColLock.Add(colLoaiNopThue);
                lstColLock.Add(colGiaTriGtgt);
                lstColLock.Add(colThueGtgt);

                List<int> lstSetBlank = new List<int>();
                lstSetBlank.Add(colDenNgayPL1);

                List<int> lstColLock1 = new List<int>();
                lstColLock1.Add(colSoPhuLucHD);

                List<int> lstColLock2 = new List<int>();
                lstColLock2.Add(colNgayPLHD);
                lstColLock2.Add(colTuNgay);
                lstColLock2.Add(colDenNgayPL);

                List<int> lstColLockTuNgay = new List<int>();
                lstColLockTuNgay.Add(colMaHD);

                List<int> lstColClear = new List<int>();
                lstColClear.Add(colGiaTriTngKoThue);

                // List.Find yields null when no static cell has the path; both results are passed
                // on unchecked to the sheet-0 total writers.
                HTKKCMCCellInfo cellCt24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(q => q.Path == pathCt24ToKhai);
                HTKKCMCCellInfo cellCt23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(q => q.Path == pathCt23ToKhai);

                if (iCol == colMucDich)
                {
                    // The cell text must be a key of dicDMMucDich because the indexer is used
                    // rather than TryGetValue; otherwise the exception reaches the outer catch, is
                    // logged, and the rest of the handler is skipped.
                    string[] arrCQQL = dicDMMucDich[sheetView.Cells[(int)iRow - 1, colMucDich - 1].Text.Trim()];
                    // Only a two-part entry is applied: part 0 goes to colMaCoQuanThu and part 1
                    // replaces the typed text in colMucDich.
                    if (arrCQQL.Length == 2)
                    {
                        sheetView.Cells[(int)iRow - 1, colMaCoQuanThu - 1].Text = arrCQQL[0];
                        sheetView.Cells[(int)iRow - 1, colMucDich - 1].Text = arrCQQL[1];
                    }
                }
                if (iCol == colTMDN)
                {
                    string[] arrTTHD;
                    // Unlike the colMucDich lookup, an unknown text is tolerated: colTNDN is
                    // cleared and colTMDN keeps what was typed; a two-part match sets colTNDN to
                    // part 0 and colTMDN to part 1.
                    if (!dicDMTTHopDong.TryGetValue(sheetView.Cells[(int)iRow - 1, colTMDN - 1].Text.Trim(), out arrTTHD))
                        sheetView.Cells[(int)iRow - 1, colTNDN - 1].Text = "";
                    else if (arrTTHD.Length == 2)
                    {
                        sheetView.Cells[(int)iRow - 1, colTNDN - 1].Text = arrTTHD[0];
                        sheetView.Cells[(int)iRow - 1, colTMDN - 1].Text = arrTTHD[1];
                    }
                }
                if (iCol == colCQTQuanLy)
                {
                    string tenDonVi = sheetView.Cells[(int)iRow - 1, colCQTQuanLy - 1].Text.Trim();
                    // Takes the first entry with a non-empty key whose value contains the typed
                    // text, ignoring case; e.g. "abc" matches a value "XYZ ABC". Blank input
                    // matches the first such entry since every string contains "", and no match
                    // gives the default pair, whose null key and value are written to both cells.
                    KeyValuePair<string, string> kvDonVi = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(delegate (KeyValuePair<string, string> kv)
                    {
                        return string.IsNullOrEmpty(kv.Key) ? false : (kv.Value.ToUpper().Contains(tenDonVi.ToUpper()));
                    });
                    sheetView.Cells[(int)iRow - 1, colNgayKiHopDong - 1].Text = kvDonVi.Key;
                    sheetView.Cells[(int)iRow - 1, colCQTQuanLy - 1].Text = kvDonVi.Value;
                }
                string sMaHD = "";
                if (iCol == colMaHD)
                {
                    string valueTenHD = sheetView.Cells[(int)iRow - 1, colMaHD - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        // Here the match is exact after trimming and upper-casing, not a
                        // substring; an unmatched name leaves sMaHD null, so none of the follow-up
                        // calls run.
                        KeyValuePair<string, string> kvMaHD = dicDMHopDongTmp.FirstOrDefault(delegate (KeyValuePair<string, string> kv)
                        {
                            return string.IsNullOrEmpty(kv.Value) ? false : (kv.Value.ToUpper().Trim() == valueTenHD.ToUpper().Trim());
                        });
                        sMaHD = kvMaHD.Key;
                        if (!string.IsNullOrEmpty(sMaHD))
                        {
                            sheetView.Cells[(int)iRow - 1, colTenHD - 1].Text = sMaHD;
                            // After the code lands in colTenHD, the one-time payment check runs,
                            // STT numbers are recomputed, then two contract checks run; a false
                            // from either ends the handler before grouping or totals.
                            CheckNeuTichChonHDKyThanhToan1Lan(sheetView, sheetInfo, PeriodInfo, sMaHD, (int)iRow, colNgayPLHD, colTuNgay, colDenNgayPL1, colDoanhThuTT1Kho);
                            TinhLaiSTT(sheetView, sheetInfo, colSTT, colTenHD);
                            if (!CheckChonHopDongTrungKy(sheetView, sheetInfo, colSTT, colTenHD, colMaHD, sValueKy, true)) return;
                            if (!CheckChonHopDongDauTien(sheetView, sheetInfo, colSTT, colTenHD, colMaHD, sValueNgayTNLK, true)) return;
                        }
                    }
                }
                // When colMaHD was not edited or did not resolve, the code already in colTenHD of
                // the edited row is used for the MA_HOP_DONG comparisons below.
                if (string.IsNullOrEmpty(sMaHD)) sMaHD = sheetView.Cells[(int)iRow - 1, colTenHD - 1].Text.Trim();

                // An STT such as "3.2" gives parent "3"; Split always returns at least one
                // element, so an empty STT yields "" rather than an exception.
                string sStt = sheetView.Cells[(int)iRow - 1, colSTT - 1].Text.Trim();
                string[] arrSttTotal = sStt.Split('.');
                string sSttParent = arrSttTotal[0];
                // Each list holds 1-based row numbers of one group; its first entry is used as the
                // contract row, the rest as period rows. A row whose parent is not a key stops the
                // handler.
                Dictionary<string, List<int>> dicCacHangCungHopDong = LayCacHangCungHopDong(sheetView, sheetInfo, colSTT);
                if (!dicCacHangCungHopDong.ContainsKey(sSttParent)) return;
                int curRowParent = dicCacHangCungHopDong[sSttParent][0];  //Thông tin hợp đồng

                if (iCol == colMaHD)
                {
                    // In a D_D period only one contract group is accepted: with more, the contract
                    // row's colMaHD cell is marked pink and nothing is recalculated; otherwise any
                    // earlier mark on that cell is removed.
                    if (PeriodInfo.KieuKy == "D_D" && dicCacHangCungHopDong.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, curRowParent - 1, colMaHD - 1, sMST, 0);
                        return;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, curRowParent - 1, colMaHD - 1, false);
                    }
                }
                if (iCol == colNgayPLHD || iCol == colTuNgay)
                {
                    // Compares the edited row's dates with the contract row and header dates;
                    // false aborts before any totals change.
                    if (!CheckDenNgayNhoHonTuNgay(sheetView, curRowParent, (int)iRow, colNgayPLHD, colTuNgay, sValueDenNgay, sValueNamQT, sValueNgayQuyetToan, true, colDoanhThuTT1Kho)) return;
                }

                // Rows whose colTenHD equals MA_HOP_DONG skip this check, as they skip the direct
                // sums for colGiaTriTngKoThue and colThueGtgt below.
                if (sMaHD != MA_HOP_DONG && (iCol == colNgayPLHD || iCol == colTuNgay))
                    CheckDongConCaNhanPhaiNopThue(sheetView, colSTT, (int)iRow, colDoanhThuTT1Kho, colNgayPLHD, colTuNgay, sheetInfo);

                // TinhMaHopDong runs only when the contract row itself was edited, not one of its
                // period rows, using table 0 of sheet info 1.
                if (curRowParent == (int)iRow && (iCol == colTMDN || iCol == colMaHD || iCol == colNgayPLHD || iCol == colTuNgay))
                {
                    TinhMaHopDong(sheetView, TTinChung,
                                 colNgayPLHD, colTenHD,
                                 colSTT, colTNDN,
                                 colCheckboxTick, (int)iRow,
                                 ToKhaiInfo.SheetInfos[1].Tables[0]);
                }

                // In a D_D period a non-empty colCheckboxTick on the contract row is copied into
                // the maHDong cell of sheet 0, whose template row and column are also 1-based; an
                // empty value leaves that cell as it was.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == colMaHD || iCol == colTMDN || iCol == colCheckboxTick))
                {
                    string checkDacDiem = sheetView.Cells[curRowParent - 1, colCheckboxTick - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(checkDacDiem))
                    {
                        HTKKCMCCellInfo cellMaHD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(q => q.Path == pathMaHDToKhai);
                        winFpSpread.Sheets[0].Cells[cellMaHD.CellTemplate.RowIndex - 1, cellMaHD.CellTemplate.ColIndex - 1].Text = checkDacDiem;
                    }
                }

                // Holds the row number a period helper reports, or 0 when none is reported; a
                // positive value later triggers CheckChiTieu23BoTichDongHD.
                int curRowChildTickKyOnDinh = 0;
                if (iCol == colMaHD || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay || iCol == colDenNgayPL1 || iCol == colDenNgayPL)
                {
                    curRowChildTickKyOnDinh = TinhKyThanhToanOnDinh(sheetView, sheetInfo, PeriodInfo,
                                          colSoPhuLucHD, (int)iRow,
                                          colTenHD, colMaHD,
                                          colNgayPLHD, colTuNgay,
                                          colDenNgayPL1, colDenNgayPL,
                                          colSTT, colDoanhThuTT1Kho,
                                          lstColLoaiBoTick, lstDenNgay,
                                          colDonVi, curRowParent);
                    // The second helper is called only when TinhKyThanhToanOnDinh returned 0.
                    if (curRowChildTickKyOnDinh == 0)
                    {
                        curRowChildTickKyOnDinh = TuDongTachNeuVatNam(sheetView, sheetInfo, (int)iRow, colTenHD,
                                             colMaHD, colNgayPLHD,
                                             colTuNgay, colDenNgayPL,
                                             colSTT, colDoanhThuTT1Kho,
                                             lstColLoaiBoTick, lstDenNgay,
                                             colDonVi, colSoPhuLucHD, curRowParent);
                    }
                    // Because STT is recomputed here, the grouping is rebuilt too, so the row
                    // lists used below match the renumbered rows.
                    if (curRowChildTickKyOnDinh > 0)
                    {
                        TinhLaiSTT(sheetView, sheetInfo, colSTT, colTenHD);
                        dicCacHangCungHopDong = LayCacHangCungHopDong(sheetView, sheetInfo, colSTT);
                    }
                }

                // Enters for colMaHD and columns from colSoPhuLucHD up to but not including
                // colGiaTriTngKoThue, so an edit in colTuNgay or colLoaiNopThue enters but one in
                // colGiaTriTngKoThue does not.
                if (dicCacHangCungHopDong.Count > 0 && (iCol == colMaHD || (iCol >= colSoPhuLucHD && iCol < colGiaTriTngKoThue)))
                {
                    // Read again because the grouping may have been rebuilt above.
                    curRowParent = dicCacHangCungHopDong[sSttParent][0];
                    if (iCol == colMaHD || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay || iCol == colDenNgayPL1 || iCol == colDenNgayPL)
                        sheetView.Cells[curRowParent - 1, colLoaiNopThue - 1].Value = 0;
                    sheetView.Cells[curRowParent - 1, colGiaTriTngKoThue - 1].Value = 0;
                    // Index 0 is the contract row, which only has colTuLuythamieu zeroed; each
                    // later row gets AutoShowYear and TinhTongGiaTriHD, whose last argument is
                    // true only for the six structural columns, so an edit in colLoaiNopThue
                    // passes false.
                    for (int iCurRow = 0; iCurRow < dicCacHangCungHopDong[sSttParent].Count; iCurRow++)
                    {
                        int curRow = dicCacHangCungHopDong[sSttParent][iCurRow];
                        if (iCurRow == 0)
                            sheetView.Cells[curRow - 1, colTuLuythamieu - 1].Value = 0;
                        else
                        {
                            AutoShowYear(sheetView, curRow, colTenHD, colNgayPLHD, colTuNgay, colDenNgayPL1);
                            TinhTongGiaTriHD(sheetView, curRowParent, curRow, colTenHD, colNgayPLHD, colTuNgay, colDenNgayPL, colDoanhThuTT1Kho, colGiaTriTngKoThue, colTuLuythamieu, colDoanhThuTT2Kho, colLoaiNopThue, (iCol == colMaHD || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay || iCol == colDenNgayPL1 || iCol == colDenNgayPL) ? true : false);
                        }
                    }
                }

                // A direct edit of colGiaTriTngKoThue is summed over the group here, since the
                // loop above excludes that column.
                if (sMaHD != MA_HOP_DONG && iCol == colGiaTriTngKoThue) SumTinhTongGiaTriHD(sheetView, dicCacHangCungHopDong[sSttParent], colGiaTriTngKoThue, colNgayPLHD, colTuNgay, colDoanhThuTT1Kho);

                // Each following call has its own column range: this one and the ct23 writer
                // include colGiaTriTngKoThue, DoanhThuTinhTheTrongKy stops before colThueGtgt, and
                // the ct24 writer includes it.
                if (dicCacHangCungHopDong.Count > 0 && (iCol == colMaHD || (iCol >= colSoPhuLucHD && iCol <= colGiaTriTngKoThue)))
                    DoanhThuBinhQuanThangCuaHD(sheetView, colGiaTriTngKoThue, colGiaTriTngCoThue, colTenHD, colLoaiNopThue, dicCacHangCungHopDong[sSttParent]);

                // This and the next call list their columns explicitly and receive the whole
                // grouping; CaNhanPhaiNopThue also runs for colGiaTriHH.
                if (iCol == colMaHD || iCol == colGiaTriTngKoThue || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay || iCol == colDenNgayPL || iCol == colLoaiNopThue)
                    TongDoanhThuPhatSinhTrongNam(sheetView, dicCacHangCungHopDong, colDenNgayPL1, colGiaTriTngKoThue, colGiaTriHH, colSTT, -1);

                if (iCol == colMaHD || iCol == colGiaTriTngKoThue || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay || iCol == colDenNgayPL || iCol == colLoaiNopThue || iCol == colGiaTriHH)
                    CaNhanPhaiNopThue(sheetView, dicCacHangCungHopDong, PeriodInfo, colTenHD, colGiaTriTngCoThue, colGiaTriHH, colSTT, colGiaTriGtgt, colNgayPLHD, colTuNgay, colDoanhThuTT1Kho);

                if (dicCacHangCungHopDong.Count > 0 && (iCol == colMaHD || (iCol >= colSoPhuLucHD && iCol < colThueGtgt)))
                    DoanhThuTinhTheTrongKy(sheetView, dicCacHangCungHopDong, colTenHD, colSTT, colGiaTriGtgt, colThueGtgt, colGiaTriTngKoThue, colNgayPLHD, colTuNgay);

                if (sMaHD != MA_HOP_DONG && iCol == colThueGtgt)
                    SumDoanhThuTinhTheTrongKy(sheetView, dicCacHangCungHopDong[sSttParent], colThueGtgt, colNgayPLHD, colTuNgay);

                // Sheet 0, the ct23 cell found above and every group, not just the edited one, are
                // passed along.
                if (dicCacHangCungHopDong.Count > 0 && (iCol == colMaHD || (iCol >= colSoPhuLucHD && iCol <= colGiaTriTngKoThue)))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheetView, PeriodInfo, cellCt23,
                                                           dicCacHangCungHopDong, colDoanhThuTT1Kho, colGiaTriTngKoThue, colNgayPLHD, colTuNgay, colTenHD);

                // Same pattern for ct24, reaching through colThueGtgt so a direct edit there is
                // included.
                if (dicCacHangCungHopDong.Count > 0 && (iCol == colMaHD || (iCol >= colSoPhuLucHD && iCol <= colThueGtgt)))
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheetView, PeriodInfo, cellCt24,
                                                           dicCacHangCungHopDong, colDoanhThuTT1Kho, colThueGtgt, colNgayPLHD, colTuNgay, colTenHD);
                if (iCol == colMaHD)
                {
                    // Read only for a colMaHD edit, from 0-based row 51 of column E on the last
                    // sheet; unlike the checks above, this call's result does not stop the
                    // handler.
                    string sValueNgayNopToKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(sheetView, sheetInfo, colSTT, colTenHD, colMaHD, sValueNgayNopToKhai, true);
                }
                // Locking takes all column lists built at the top and runs after the totals, for
                // the structural columns plus colLoaiNopThue, colGiaTriTngKoThue and colGiaTriHH.
                if (iCol == colMaHD || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay ||
                    iCol == colDenNgayPL || iCol == colLoaiNopThue || iCol == colGiaTriTngKoThue
                    || iCol == colGiaTriHH)
                    LockUnLockDongHopDongHoacKy(sheetView, sheetInfo, colSTT, colTenHD,
                                                   colDonVi, colDoanhThuTT1Kho, lstColLoaiBoTick, lstDenNgay,
                                                   lstColLock1, lstColLock2, lstColUnlockColMaPX, lstColLockTuNgay,
                                                   lstColLock, colNgayPLHD, colTuNgay, lstColClear,
                                                   colGiaTriHH, colGiaTriGtgt, lstSetBlank, dicCacHangCungHopDong);

                // A false result ends the handler here, skipping the propagation below and the
                // row-height update.
                if (iCol == colMaHD)
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo)) return;

                if (iCol == colMaHD || iCol == colSoPhuLucHD || iCol == colNgayPLHD || iCol == colTuNgay ||
                    iCol == colDenNgayPL || iCol == colTMDN || iCol == colCheckboxTick)
                {
                    // The edited row's STT, cut to its parent number, is passed to every
                    // Set1RowHDToAllRowKy call in the loop.
                    string TEN_HOP_DONG = sheetView.Cells[(int)iRow - 1, colSTT - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(TEN_HOP_DONG))
                    {
                        foreach (KeyValuePair<string, List<int>> item in dicCacHangCungHopDong)
                        {
                            // For each group, the contract row's colTNDN, colTMDN and
                            // colCheckboxTick values are copied to that group's rows.
                            string valueNgayHDTu = sheetView.Cells[item.Value[0] - 1, colTNDN - 1].Text.Trim();
                            string valueNgayHDDen = sheetView.Cells[item.Value[0] - 1, colTMDN - 1].Text.Trim();
                            string valueKyHDAuto = sheetView.Cells[item.Value[0] - 1, colCheckboxTick - 1].Text.Trim();
                            // "3.2" becomes "3"; the cut happens once, since later iterations find
                            // no dot.
                            if (TEN_HOP_DONG.IndexOf(".") >= 0) TEN_HOP_DONG = TEN_HOP_DONG.Substring(0, TEN_HOP_DONG.IndexOf("."));
                            Set1RowHDToAllRowKy(sheetView, item.Value, colSTT, colTNDN, valueNgayHDTu, TEN_HOP_DONG);
                            Set1RowHDToAllRowKy(sheetView, item.Value, colSTT, colTMDN, valueNgayHDDen, TEN_HOP_DONG);
                            Set1RowHDToAllRowKy(sheetView, item.Value, colSTT, colCheckboxTick, valueKyHDAuto, TEN_HOP_DONG);
                        }
                    }
                }
                // Runs on the edited group only when a period helper reported a row.
                if (curRowChildTickKyOnDinh > 0)
                    CheckChiTieu23BoTichDongHD(sheetView, dicCacHangCungHopDong[sSttParent], colGiaTriGtgt);

                // Adjusts only the edited row, and only when no earlier check returned.
                GeneralFunctions.SetRowHeight(sheetView, (int)iRow);

            }
            catch (Exception ex)
            {
                // Exceptions are logged with this method's name and not rethrown; cell changes
                // made before the failure remain in the sheet.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
