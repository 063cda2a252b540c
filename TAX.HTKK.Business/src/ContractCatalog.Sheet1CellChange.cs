/*
 * Recalculates a contract-detail spreadsheet sheet after the user edits one cell, using the edited
 * row and column to pick which dependent steps to run. It resolves catalog text in the edited cell
 * to codes, groups the sheet's rows by the prefix of their contract number, and treats the first
 * row of each group as the group's header row. The steps then recompute totals, revenue and tax
 * into that header row and its group, and write the aggregates back to the declaration on sheet 0.
 * Values are also read from fixed cells of the last sheet. The steps run in a fixed order because
 * later sums read cells written by earlier ones, and any failing check returns early.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        /// <summary>
        /// Handles a change to cell (iRow, iCol) on sheet 1. iRow and iCol are compared directly
        /// with the column numbers below, and every cell access subtracts 1 from both, so all row
        /// and column values here share the same one-based scale. Any exception is logged and
        /// swallowed, so cells written before a failure keep their new values.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Result is the detail sheet being edited, and SYNEVELSheet is its metadata entry.
                // Without that entry none of the grouping or recalculation can run, so the handler
                // exits.
                SheetView Result = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SYNEVELSheet = ToKhaiInfo.SheetInfos[1];
                if (SYNEVELSheet == null)
                    return;
                // Each spreadsheet column letter is turned into a number once. The code always
                // subtracts 1 from these numbers before indexing Cells, and compares them
                // unchanged with iCol.
                int noHDong = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("B");
                int tenHDong = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("D");
                int maHDong = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E");
                int tenHDong1 = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("F");
                int ngHDong = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("G");
                int sgd = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("J");
                int phu01 = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K");
                int phu02 = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("L");
                int phu03 = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M");
                int phu04 = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N");
                int logacr = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O");
                int NgChiThue = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("P");
                int tuNgay = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("S");
                int denNgay = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("T");
                int sotien = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("U");
                int maSoThueCQTDPh = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("V");
                int tencocqt = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("W");
                int chvi = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AA");
                int tudong = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AB");
                int cocot = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AC");
                int cotdan = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD");
                int cotbo = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AE");
                int stthopd = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AI");
                int gttong = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ");
                int sune = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AK");
                int sotiengt = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AL");
                int thuesuatgt = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AM");
                int ptinhthue = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AQ");
                int thsuatts = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AR");
                int stients = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AS");
                int mshopd = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AU");         
                int stienctdau = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AT");                                        
                int kctttsobenoi = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AV");                                        
                int lhdmb = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AF");
                int mshdmb = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AH");
                int tlbhng = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AG");
                int maNH = HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("BB");
                // These paths select static cells on sheet 0: ct23 and ct24 receive the taxable
                // and arising revenue totals, and maHDong receives the contract code.
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                
                // Header values come from fixed rows in column E of the last sheet. They are the
                // tax code, the declaration year, the declaration date, the payment-period start
                // and the revenue start and end dates, and they are passed to the checks below.
                string MST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string NamLapTK = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string NgayLapTK = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string TuNgayKyTT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string TuNgayPhSinhDT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                string DenNgayPhSinhDT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                // Nhóm Cột để check các hàng hợp đồng cùng kỳ
                List<int> lstNhDongCungHd = new List<int>() {
                    ngHDong,
                    sgd,
                    phu01,
                    phu02,
                    phu03,
                    phu04,
                    logacr,
                    tuNgay,
                    denNgay,
                    maSoThueCQTDPh,
                    stthopd
                };
                // These column groupings are not used inside this method. They are only passed to
                // TinhKyThanhToanOnDinh, TuDongTachNeuVatNam and LockUnLockDongHopDongHoacKy. Some
                // columns, such as AI and AJ, appear in more than one group.
                List<int> lstColTheoSo = new List<int>()
                {
                   tencocqt,
                   mshopd,
                   kctttsobenoi
                };
                List<int> lstColusotien = new List<int>()
                {
                    gttong
                };
                List<int> lstColu = new List<int>()
                {
                    stthopd,
                    thuesuatgt,
                    ptinhthue
                };
                List<int> lstColmwne = new List<int>()
                {
                    chvi
                };
                List<int> lstColZero = new List<int>()
                {
                    tudong,
                    cocot,
                    cotbo
                };
                List<int> lstColMuchDich = new List<int>()
                {
                    tenHDong1
                };
                List<int> lstColLK = new List<int>()
                {
                    gttong
                };
                // This is the same FpSpread object under a second name, so writes through it reach
                // the same sheets.
                FpSpread winFpSpreadTemp = winFpSpread;
                //Get Input Data
                HTKKCMCCellInfo ChiTieu23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(m => m.Path == pathCt23ToKhai);
                // Find yields null when no static cell has the path. The results are handed as
                // they are to the totals for indicators 23 and 24.
                HTKKCMCCellInfo ChiTieu24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(m => m.Path == pathCt24ToKhai);

                #region "Change dong Muc dich"
                if (iCol == logacr)
                {
                    string[] arrMaHD = Result.Cells[(int)iRow - 1, noHDong - 1].Text.Trim().Split('.');
                    // The purpose cell's text is the catalog key. A catalog value with exactly two
                    // parts is split across cells: part 0 goes to column P and part 1 replaces the
                    // text in column O. A value of any other length leaves both cells as they are.
                    string[] arrGiaTriMD = dicDMMucDich[Result.Cells[(int)iRow - 1, logacr - 1].Text.Trim()];
                    if (arrGiaTriMD.Length == 2)
                    {
                        Result.Cells[(int)iRow - 1, NgChiThue - 1].Text = arrGiaTriMD[0];
                        Result.Cells[(int)iRow - 1, logacr - 1].Text = arrGiaTriMD[1];
                    }
                }
                #endregion

                #region "Change dong TDTHD"
                if (iCol == mshopd)
                {
                    // Same two-part catalog split as the purpose column. Element 0 goes into
                    // column AT and element 1 becomes the visible text of AU. A missing key
                    // clears AT.
                    string[] arrGiaTriMD;
                    if (!dicDMTTHopDong.TryGetValue(Result.Cells[(int)iRow - 1, mshopd - 1].Text.Trim(), out arrGiaTriMD))
                        Result.Cells[(int)iRow - 1, stienctdau - 1].Text = "";
                    else if (arrGiaTriMD.Length == 2)
                    {
                        Result.Cells[(int)iRow - 1, stienctdau - 1].Text = arrGiaTriMD[0];
                        Result.Cells[(int)iRow - 1, mshopd - 1].Text = arrGiaTriMD[1];
                    }
                }
                #endregion

                #region "Change dong CQT"
                if (iCol == maSoThueCQTDPh)
                {
                    var tenDonVi = Result.Cells[(int)iRow - 1, maSoThueCQTDPh - 1].Text.Trim();
                    // This is a reverse lookup by displayed name, and the first matching pair
                    // wins. With no match, FirstOrDefault gives a default pair, so column U and
                    // column V both receive its empty key and value.
                    var kvp = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(m => m.Value == tenDonVi);
                    Result.Cells[(int)iRow - 1, sotien - 1].Text = kvp.Key;
                    Result.Cells[(int)iRow - 1, maSoThueCQTDPh - 1].Text = kvp.Value;
                }

                #endregion

                #region "Change dong Ten hop dong"
                string mahdong = "";
                if (iCol == tenHDong1)
                {
                    KeyValuePair<string, string> kvp;
                    // The do/while(false) block acts as a breakable block. An empty name or an
                    // unknown name breaks out before anything is written, and the returns inside
                    // stop the whole handler.
                    do
                    {
                        var hopDongTen = Result.Cells[(int)iRow - 1, tenHDong1 - 1].Text.Trim();
                        if (string.IsNullOrEmpty(hopDongTen))
                            break;
                        // The name is looked up by value in the contract catalog, and the first
                        // entry with that name supplies the code.
                        kvp = dicDMHopDongTmp.FirstOrDefault(m => m.Value == hopDongTen);
                        mahdong = kvp.Key;
                        if (string.IsNullOrEmpty(mahdong))
                            break;
                        Result.Cells[(int)iRow - 1, maHDong - 1].Text = mahdong;
                        // The order matters. The single-payment check runs first, then the rows
                        // are renumbered, then the same-period check against the declaration year
                        // and the first-contract check against the declaration date run on the
                        // renumbered rows. A failed check returns before any totals are touched.
                        CheckNeuTichChonHDKyThanhToan1Lan(Result, SYNEVELSheet, PeriodInfo, mahdong, (int)iRow, tudong, cocot, cotdan, lhdmb);
                        TinhLaiSTT(Result, SYNEVELSheet, noHDong, maHDong);
                        if (!CheckChonHopDongTrungKy(Result, SYNEVELSheet, noHDong, maHDong, tenHDong1, NamLapTK, true))
                            return;
                        if (!CheckChonHopDongDauTien(Result, SYNEVELSheet, noHDong, maHDong, tenHDong1, NgayLapTK, true))
                            return;
                    } while (false);
                }
                if (string.IsNullOrEmpty(mahdong))
                    mahdong = Result.Cells[(int)iRow - 1, maHDong - 1].Text.Trim();
                #endregion

                #region Check so HD va Xoa Back Ground
                // Only the part of the column B number before the first '.' identifies the
                // contract group. For example, a row numbered "3.2" belongs to group "3".
                string noHDong1 = Result.Cells[(int)iRow - 1, (noHDong - 1)].Text.Trim();
                string[] noHDongArr = noHDong1.Split('.');
                string noHDong2 = noHDongArr[0];
                // The grouping maps each number prefix to its list of row numbers. A row whose
                // prefix is missing from the map ends the handler here without any recalculation.
                Dictionary<string, List<int>> lstHDCungSoHD = LayCacHangCungHopDong(Result, SYNEVELSheet, noHDong);
                if (!lstHDCungSoHD.ContainsKey(noHDong2))
                    return;
                // The first row of the group is the header row. The later steps write the group's
                // totals and shared values into it.
                int HngDongTrenSktra = lstHDCungSoHD[noHDong2][0];
                string tlbhhthno = Result.Cells[(int)iRow - 1, lhdmb - 1].Text.Trim();
                if (iCol == tenHDong1)
                {
                    // For period type "D_D", having more than one contract group marks the header
                    // row's contract-name cell pink and stops. Otherwise any earlier mark on that
                    // cell is removed.
                    if (PeriodInfo.KieuKy == "D_D" && lstHDCungSoHD.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(Result, HngDongTrenSktra - 1, tenHDong1 - 1, MST, 0);
                        return;
                    }
                    HTKKFile.RemoveValidate(Result, HngDongTrenSktra - 1, tenHDong1 - 1, false);
                }
                // A date edit in AB or AC is checked against the payment-period and revenue dates
                // from the last sheet. A failed check stops the handler so that no totals are
                // built on invalid dates.
                if (iCol == tudong || iCol == cocot)
                    if (!CheckDenNgayNhoHonTuNgay(Result, HngDongTrenSktra, (int)iRow, tudong, cocot, TuNgayKyTT, TuNgayPhSinhDT, DenNgayPhSinhDT, true, lhdmb))
                        return;
                // Rows whose contract code equals MA_HOP_DONG skip the per-row check that follows
                // a date edit.
                if (mahdong != MA_HOP_DONG)
                {
                    if (iCol == tudong || iCol == cocot)
                        CheckDongConCaNhanPhaiNopThue(Result, noHDong, (int)iRow, lhdmb, tudong, cocot, SYNEVELSheet);
                }
                // This step runs only when the edited row is the group's header row and the edited
                // column is AM. It then spreads the header's choice over every row of the group.
                if (HngDongTrenSktra == iRow && iCol == thuesuatgt)
                    CaNhanPhaiNopThueNeuTichHD(Result, lstHDCungSoHD[noHDong2], maHDong, noHDong, thuesuatgt, sotiengt, lhdmb, tudong, cocot);
                if (iCol == tenHDong1 || iCol == thuesuatgt || iCol == tudong || iCol == cocot || iCol == gttong || iCol == sotiengt)
                    CheckDongConCaNhanPhaiNopThue(Result, noHDong, (int)iRow, thuesuatgt, lhdmb, tudong, cocot, sotiengt);
                #endregion
                #region "Change ma Hop dong va ma so DKien nop thue "
                if (HngDongTrenSktra == iRow && (iCol == mshopd || iCol == tenHDong1 || iCol == tudong || iCol == cocot))
                {
                    TinhMaHopDong(Result, TTinChung, tudong, maHDong, noHDong, stienctdau, kctttsobenoi, (int)iRow, ToKhaiInfo.SheetInfos[1].Tables[0]);
                }
                // For "D_D" periods, a non-empty AV value on the header row is copied into the
                // declaration cell found by the maHDong path. The template's row and column are
                // one-based, hence the -1. If the path is not found, the resulting exception is
                // caught and logged below.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == tenHDong1 || iCol == mshopd || iCol == kctttsobenoi))
                {
                    string MaHDongFirst = Result.Cells[HngDongTrenSktra - 1, kctttsobenoi - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(MaHDongFirst))
                    {
                        HTKKCMCCellInfo ChiTieu24CopyCell = ToKhaiInfo.SheetInfos[0].StaticCells.Find(m => m.Path == pathMaHDToKhai);
                        //Gan ma hop dong vao totKhai
                        winFpSpread.Sheets[0].Cells[ChiTieu24CopyCell.CellTemplate.RowIndex - 1, ChiTieu24CopyCell.CellTemplate.ColIndex - 1].Text = MaHDongFirst;
                    }
                }
                #endregion
                #region Kỳ thanh toán cua hop dong
                // The stable-period pass runs first, and the automatic split is tried only when it
                // returns 0. A positive result is treated as a change to the rows, so numbering
                // and grouping are rebuilt; otherwise the row lists used below would point at the
                // wrong rows.
                int hangKyThanhToanTrenSKTra = 0;
                if (iCol == tenHDong1 || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotdan || iCol == cotbo)                  
                {
                    hangKyThanhToanTrenSKTra = TinhKyThanhToanOnDinh(Result, SYNEVELSheet, PeriodInfo, chvi, (int)iRow, maHDong, tenHDong1, tudong, cocot, cotdan, cotbo, noHDong, lhdmb, lstNhDongCungHd, lstColTheoSo, tenHDong);
                    if (hangKyThanhToanTrenSKTra == 0)
                    {
                        hangKyThanhToanTrenSKTra = TuDongTachNeuVatNam(Result, SYNEVELSheet, (int)iRow, maHDong, tenHDong1, tudong, cocot, cotbo, noHDong, lhdmb, lstNhDongCungHd, lstColTheoSo, tenHDong, chvi, HngDongTrenSktra);
                    }
                    if (hangKyThanhToanTrenSKTra > 0)
                    {
                        TinhLaiSTT(Result, SYNEVELSheet, noHDong, maHDong);
                        lstHDCungSoHD = LayCacHangCungHopDong(Result, SYNEVELSheet, noHDong);
                    }
                }
                // Column ranges here rely on column order: AA up to but not including AJ. The
                // header row's AJ is reset to 0, and so is AI for name or date edits, before the
                // loop adds into them.
                if (lstHDCungSoHD.Count > 0 && (iCol == tenHDong1 || (iCol >= chvi && iCol < gttong)))
                {
                    HngDongTrenSktra = lstHDCungSoHD[noHDong2][0];
                    if (iCol == tenHDong1 || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotdan || iCol == cotbo)
                        Result.Cells[HngDongTrenSktra - 1, stthopd - 1].Value = 0;
                    Result.Cells[HngDongTrenSktra - 1, gttong - 1].Value = 0;
                    // The loop starts at index 1 because index 0 is the header row that receives
                    // the totals. Each detail row has its year display refreshed and then adds its
                    // value to the header.
                    for (int i = 1; i < lstHDCungSoHD[noHDong2].Count; i++)
                    {
                        int rowTemp = lstHDCungSoHD[noHDong2][i];
                        string DonVi = Result.Cells[rowTemp - 1, tenHDong - 1].Text.Trim();
                        AutoShowYear(Result, rowTemp, maHDong, tudong, cocot, cotdan);
                        // Date checks run during the total only when the edit was to the name,
                        // unit or date columns, which are the same columns that reset AI above.
                        bool checkNgay = (iCol == tenHDong1 || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotdan || iCol == cotbo) ? true : false;
                        TinhTongGiaTriHD(Result, HngDongTrenSktra, rowTemp, maHDong, tudong, cocot, cotbo, lhdmb, gttong, mshdmb, tlbhng, stthopd, checkNgay);
                    }

                }
                // A direct edit of AJ is summed over the group's rows in column AJ, using AB and
                // AC, except for MA_HOP_DONG rows.
                if (mahdong != MA_HOP_DONG && iCol == gttong)
                    SumTinhTongGiaTriHD(Result, lstHDCungSoHD[noHDong2], gttong, tudong, cocot);
                #region DOANH THU BINH QUAN 1 THANG CUA HOP DONG                                
                if (lstHDCungSoHD.Count > 0 && (iCol == tenHDong1 || iCol >= chvi && iCol <= gttong))
                    DoanhThuBinhQuanThangCuaHD(Result, gttong, sune, maHDong, stthopd, lstHDCungSoHD[noHDong2]);
                #endregion
                #region Check cac item
                // The yearly revenue totals run before CaNhanPhaiNopThue, which is called next on
                // the same grouping.
                if (iCol == tenHDong1 || iCol == gttong || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotbo || iCol == stthopd)
                    TongDoanhThuPhatSinhTrongNam(Result, lstHDCungSoHD, cotdan, gttong, sotiengt, noHDong, -1);
                if (iCol == tenHDong1 || iCol == gttong || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotbo || iCol == stthopd || iCol == sotiengt)
                    CaNhanPhaiNopThue(Result, lstHDCungSoHD, PeriodInfo, maHDong, sune, sotiengt, noHDong, thuesuatgt, tudong, cocot, lhdmb);
                #region "Tinh TO doanh thu trong ky cua tung hang"
                if (lstHDCungSoHD.Count > 0 && (iCol == tenHDong1 || iCol >= chvi && iCol < ptinhthue))
                    DoanhThuTinhTheTrongKy(Result, lstHDCungSoHD, maHDong, noHDong, thuesuatgt, ptinhthue, gttong, tudong, cocot);

                // Every row of every group, not only the edited group, gets its two tax amounts
                // recomputed from AQ: one into AR and one into AS.
                if (lstHDCungSoHD.Count > 0 && (iCol == tenHDong1 || iCol >= chvi && iCol <= stients))
                {
                    int hngtb = 0;
                    foreach (var item in lstHDCungSoHD)
                    {
                        foreach (var item2 in item.Value)
                        {
                            hngtb = item2;
                            SoThueGTGTPhaiNop(Result, hngtb, ptinhthue, thsuatts, noHDong);
                            SoThueTNCNPhaiNop(Result, hngtb, ptinhthue, stients, noHDong);
                        }
                    }
                }
                // An edit made directly to AQ is summed over the group in place of being
                // recomputed, except for MA_HOP_DONG rows.
                if (mahdong != MA_HOP_DONG)
                    if (iCol == ptinhthue)
                        SumDoanhThuTinhTheTrongKy(Result, lstHDCungSoHD[noHDong2], ptinhthue, tudong, cocot);
                #endregion

                #region "Check chi tieu [23] [24]"
                // Indicators 24 and 23 on sheet 0 are rebuilt from all groups. They run after the
                // row totals because they read AJ and AQ as the steps above left them.
                if (lstHDCungSoHD.Count > 0 && (iCol == tenHDong1 || iCol >= chvi && iCol <= gttong))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpreadTemp.Sheets[0], Result, PeriodInfo, ChiTieu24, lstHDCungSoHD, lhdmb, gttong, tudong, cocot, maHDong);
                if (lstHDCungSoHD.Count > 0 && (iCol == tenHDong1 || iCol >= chvi && iCol <= ptinhthue))
                    TongDoanhThuTinhThueCuaToKhai(winFpSpreadTemp.Sheets[0], Result, PeriodInfo, ChiTieu23, lstHDCungSoHD, lhdmb, ptinhthue, tudong, cocot, maHDong);
                #endregion
                #endregion
                #endregion
                #region Chon hop dong trung ki
                if (iCol == tenHDong1)
                {
                    // The period year is read from a further fixed row of column E on the last
                    // sheet, and used to check that two contracts are not chosen in consecutive
                    // periods.
                    string namKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, (HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1)].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(Result, SYNEVELSheet, noHDong, maHDong, tenHDong1, namKy, true);
                }
                #endregion
                #region Check chon chi tiet nop Thue
                // If the tax-payment type check fails, the handler stops before the locking,
                // copying, indicator 23 and row-height steps.
                if (iCol == tenHDong1)
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                        return;
                #endregion
                // Cells of contract and period rows are locked or unlocked by the column groups
                // built above once the values they depend on have settled.
                if (iCol == tenHDong1 || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotbo || iCol == stthopd || iCol == gttong || iCol == sotiengt)
                    LockUnLockDongHopDongHoacKy(Result, SYNEVELSheet, noHDong, maHDong, tenHDong, lhdmb, lstNhDongCungHd, lstColTheoSo,
                                              lstColmwne, lstColZero, lstColusotien, lstColMuchDich, lstColu, tudong, cocot, lstColLK, sotiengt, thuesuatgt);
                #region Tu dong Sao chep ma hop dong cho cac hang cung hop dong
                // The AT, AU and AV values of each group's header row are copied to every row of
                // that group. The first character of the edited row's column B text is passed
                // along; the empty check above makes Substring(0, 1) valid.
                if (iCol == tenHDong1 || iCol == chvi || iCol == tudong || iCol == cocot || iCol == cotbo || iCol == mshopd || iCol == kctttsobenoi)
                {
                    string ngTen = Result.Cells[(int)iRow - 1, noHDong - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(ngTen))
                    {
                        foreach (var item in lstHDCungSoHD)
                        {
                            var firstNodTmp = item.Value[0];
                            string maHD = Result.Cells[firstNodTmp - 1, stienctdau - 1].Text.Trim();
                            string ngay1 = Result.Cells[firstNodTmp - 1, mshopd - 1].Text.Trim();
                            string ngay2 = Result.Cells[firstNodTmp - 1, kctttsobenoi - 1].Text.Trim();
                            Set1RowHDToAllRowKy(Result, item, noHDong, stienctdau, maHD, ngTen.Substring(0, 1));
                            Set1RowHDToAllRowKy(Result, item, noHDong, mshopd, ngay1, ngTen.Substring(0, 1));
                            Set1RowHDToAllRowKy(Result, item, noHDong, kctttsobenoi, ngay2, ngTen.Substring(0, 1));
                        }
                    }
                }
                #endregion
                #region Set lai cac cot cho chi tieu 23
                // When rows were split or AM was edited, the indicator 23 columns are reset over
                // the edited group.
                if (hangKyThanhToanTrenSKTra > 0 || iCol == thuesuatgt)
                    CheckChiTieu23BoTichDongHD(Result, lstHDCungSoHD[noHDong2], thuesuatgt);
                #endregion
                // The row height is adjusted last, after all text in the edited row has been
                // written.
                GeneralFunctions.SetRowHeight(Result, (int)iRow);
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and not rethrown, so the grid
                // stays usable.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
