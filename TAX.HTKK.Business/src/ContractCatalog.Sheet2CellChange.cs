/*
 * Reacts to edits and clicks on a FarPoint spread, checks the chosen declaration period against
 * today, and runs the sheet validators. CellChange_2 handles edits on the sheet at index 2. It
 * turns column letters into one-based indices and rewrites lookup text typed into some columns as
 * code and text pairs. It then groups rows by the part of column B before the first dot and,
 * depending on which column changed, calls the class's helper methods to rebuild row numbers,
 * group values, sheet-0 totals and row locks. Later steps use the row groups rebuilt after any
 * automatic split. CellClick_1 and CellClick_2 store the clicked row in the shared _iRowClick
 * field, ValidatePeriod_ALL compares the period with the current month or quarter, and
 * isValidDuLieuTK calls the three sheet validators in order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Linq;

namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        /// <summary>
        /// Runs after a cell on sheet 2 changes; iRow and iCol are one-based, which is why every
        /// cell access below subtracts 1 from them.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The spread sheet and its metadata are both taken at index 2, so the control's
                // sheets and ToKhaiInfo.SheetInfos must stay in the same order.
                SheetView MyWorksheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];

                // Without metadata for this sheet, nothing is recomputed and the row height is
                // left as it is.
                if (SheetInfo == null)
                    return;


                // Each index is one-based, matching the "- 1" applied at every cell access. The
                // later range tests (for example iCol >= TenVung && iCol < MaHuyen) compare these
                // indices, so they cover columns AA up to but not including AM only while the
                // letters keep their order.
                int MAC1 = HTKKFile.ColumnLettersToIndex("B"),
                    HDC = HTKKFile.ColumnLettersToIndex("D"),
                    TenHD = HTKKFile.ColumnLettersToIndex("E"),
                    MauHopDong = HTKKFile.ColumnLettersToIndex("F"),
                    TenHD1 = HTKKFile.ColumnLettersToIndex("G"),
                    MHD = HTKKFile.ColumnLettersToIndex("J"),
                    Nuochnn = HTKKFile.ColumnLettersToIndex("L"),
                    NdungCV = HTKKFile.ColumnLettersToIndex("O"),
                    NgayHDong = HTKKFile.ColumnLettersToIndex("P"),
                    GTriHDong = HTKKFile.ColumnLettersToIndex("Q"),
                    TTuNgay = HTKKFile.ColumnLettersToIndex("R"),
                    DenNgay = HTKKFile.ColumnLettersToIndex("S"),
                    MDich = HTKKFile.ColumnLettersToIndex("U"),
                    MDich2 = HTKKFile.ColumnLettersToIndex("T"),
                    TTinhThue = HTKKFile.ColumnLettersToIndex("V"),
                    DDInh = HTKKFile.ColumnLettersToIndex("W"),
                    NuochCT = HTKKFile.ColumnLettersToIndex("Y"),
                    NuochCT2 = HTKKFile.ColumnLettersToIndex("X"),
                    MaVung = HTKKFile.ColumnLettersToIndex("Z"),
                    TenVung = HTKKFile.ColumnLettersToIndex("AA"),
                    MaXa = HTKKFile.ColumnLettersToIndex("AB"),
                    TenXa = HTKKFile.ColumnLettersToIndex("AC"),
                    NgayCapGP = HTKKFile.ColumnLettersToIndex("AD"),
                    DDuongXK = HTKKFile.ColumnLettersToIndex("AE"),
                    NgayXKhau = HTKKFile.ColumnLettersToIndex("AL"),
                    MaHuyen = HTKKFile.ColumnLettersToIndex("AM"),
                    TenHuyen = HTKKFile.ColumnLettersToIndex("AN"),
                    MaTinh = HTKKFile.ColumnLettersToIndex("AO"),
                    TenTinh = HTKKFile.ColumnLettersToIndex("AP"),
                    DoanhThuTheoT = HTKKFile.ColumnLettersToIndex("AQ"),
                    SoThueGTGT = HTKKFile.ColumnLettersToIndex("AR"),
                    ThueSuatGTGT = HTKKFile.ColumnLettersToIndex("AS"),
                    ThueSuat = HTKKFile.ColumnLettersToIndex("AU"),
                    SoThueTNCN = HTKKFile.ColumnLettersToIndex("AT"),
                    MHD2 = HTKKFile.ColumnLettersToIndex("AV"),
                    KyHDong = HTKKFile.ColumnLettersToIndex("AI"),
                    MaSoThue_NN = HTKKFile.ColumnLettersToIndex("AK"),
                    MaSoThue_CN = HTKKFile.ColumnLettersToIndex("AJ");



                // These slash-separated paths are matched against the Path of sheet-0 static cells
                // to find where totals and the contract code are written on sheet 0.
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong",
                       pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23",
                       pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                // These values come from column E of the last sheet in the spread (row indices 47,
                // 39, 40, 49, 52 and 53, zero-based) and are only passed on as arguments to the
                // check helpers below.
                string ngayDangKy_Nam = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ngayPhatSinhDuLieu_Ngay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ngayPhatSinhDuLieu_Thang = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ngayHopDongDoanhThu_Ngay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ngayHopDongDoanhThu_Thang = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ngayHopDongDoanhThu_Nam = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // These index lists group columns for the split and lock helpers. lstNgay and
                // lstNgayKH go to TinhKyThanhToanOnDinh, TuDongTachNeuVatNam and
                // LockUnLockDongHopDongHoacKy; the other lists go only to
                // LockUnLockDongHopDongHoacKy.
                List<int> lstNgay = new List<int>();
                lstNgay.Add(TenHD1);
                lstNgay.Add(MHD);
                lstNgay.Add(Nuochnn);
                lstNgay.Add(NdungCV);
                lstNgay.Add(NgayHDong);
                lstNgay.Add(GTriHDong);
                lstNgay.Add(TTuNgay);
                lstNgay.Add(DenNgay);
                lstNgay.Add(MDich);
                lstNgay.Add(TTinhThue);
                lstNgay.Add(DDInh);
                lstNgay.Add(NuochCT);
                lstNgay.Add(NgayXKhau);
                List<int> lstNgayKH = new List<int>();
                lstNgayKH.Add(MaVung);
                lstNgayKH.Add(ThueSuat);
                lstNgayKH.Add(MHD2);
                List<int> lstNgayKH1 = new List<int>();
                lstNgayKH1.Add(MauHopDong);
                List<int> lstNgayKH2 = new List<int>();
                lstNgayKH2.Add(NgayXKhau);
                lstNgayKH2.Add(TenTinh);
                lstNgayKH2.Add(DoanhThuTheoT);

                List<int> lstMa = new List<int>();
                lstMa.Add(MaHuyen);

                List<int> lstDoiTuong = new List<int>();
                lstDoiTuong.Add(MaXa);
                lstDoiTuong.Add(TenXa);
                lstDoiTuong.Add(DDuongXK);
                List<int> lstChiCaNhan = new List<int>();
                lstChiCaNhan.Add(TenVung);
                List<int> lstMa2 = new List<int>();
                lstMa2.Add(MaHuyen);

                // List.Find yields null when no static cell has the path; these two cells are
                // handed to the sheet-0 total helpers further down.
                HTKKCMCCellInfo tmpCell21 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo t)
                { return t.Path.Trim() == pathCt24ToKhai; });
                HTKKCMCCellInfo tmpCell22 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo t)
                { return t.Path.Trim() == pathCt23ToKhai; });

                // The purpose column takes display text: a two-element entry puts its first part
                // in column T and its second part back into column U.
                if (iCol == MDich)
                {
                    // The dictionary indexer is used here, so text that is not a key raises an
                    // exception, which the outer catch logs; none of the later steps then run for
                    // this edit.
                    string[] value = dicDMMucDich[MyWorksheet.Cells[(int)iRow - 1, MDich - 1].Text.Trim()];
                    if (value.Length == 2)
                    {
                        MyWorksheet.Cells[(int)iRow - 1, MDich2 - 1].Text = value[0];
                        MyWorksheet.Cells[(int)iRow - 1, MDich - 1].Text = value[1];
                    }
                }

                if (iCol == ThueSuat)
                {
                    // The first part goes to SoThueTNCN and the second part replaces the cell
                    // text. An unknown text clears SoThueTNCN.
                    string[] value;
                    // The text is trimmed before the lookup. Entries whose array is not exactly
                    // two elements long leave both cells unchanged.
                    if (!dicDMTTHopDong.TryGetValue(MyWorksheet.Cells[(int)iRow - 1, ThueSuat - 1].Text.Trim(), out value))
                        MyWorksheet.Cells[(int)iRow - 1, SoThueTNCN - 1].Text = "";
                    else if (value.Length == 2)
                    {
                        MyWorksheet.Cells[(int)iRow - 1, SoThueTNCN - 1].Text = value[0];
                        MyWorksheet.Cells[(int)iRow - 1, ThueSuat - 1].Text = value[1];
                    }
                }

                if (iCol == NuochCT)
                {
                    // The lookup runs in reverse: the typed text is compared with the dictionary
                    // values, and the matching key goes into column X.
                    string value = MyWorksheet.Cells[(int)iRow - 1, NuochCT - 1].Text.Trim();
                    // When no value matches, FirstOrDefault returns a pair whose key and value are
                    // both null, and those nulls are written to the two cells.
                    KeyValuePair<string, string> MyValue = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(t => t.Value == value);
                    MyWorksheet.Cells[(int)iRow - 1, NuochCT2 - 1].Text = MyValue.Key;
                    MyWorksheet.Cells[(int)iRow - 1, NuochCT - 1].Text = MyValue.Value;
                }

                // MA_HD holds the contract code for this row and is later compared with
                // MA_HOP_DONG to decide which group checks run.
                string MA_HD = "";
                if (iCol == MauHopDong)
                {
                    string valueTenHD = MyWorksheet.Cells[(int)iRow - 1, MauHopDong - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        // This is a reverse lookup by display text. The key becomes the contract
                        // code in column E, and the follow-up checks run only when a key was
                        // found.
                        KeyValuePair<string, string> MyValue = dicDMHopDongTmp.FirstOrDefault(t => t.Value == valueTenHD);
                        MA_HD = MyValue.Key;
                        if (!string.IsNullOrEmpty(MyValue.Key))
                        {
                            MyWorksheet.Cells[(int)iRow - 1, TenHD - 1].Text = MyValue.Key;

                            //Kiem tra tick/ xoa chon tick ky thanh toan mot lan
                            CheckNeuTichChonHDKyThanhToan1Lan(MyWorksheet, SheetInfo, PeriodInfo, MyValue.Key, (int)iRow, MaXa, TenXa, NgayCapGP, KyHDong);
                            // Row numbers are rebuilt before the duplicate-period and
                            // first-contract checks, so those checks see the current numbering.
                            TinhLaiSTT(MyWorksheet, SheetInfo, MAC1, TenHD);
                            CheckChonHopDongTrungKy(MyWorksheet, SheetInfo, MAC1, TenHD, MauHopDong, ngayPhatSinhDuLieu_Ngay, true);
                            CheckChonHopDongDauTien(MyWorksheet, SheetInfo, MAC1, TenHD, MauHopDong, ngayPhatSinhDuLieu_Thang, true);
                        }
                    }
                }

                // If the template column was not edited, or its text had no match, the code
                // already stored in column E is used.
                if (string.IsNullOrEmpty(MA_HD))
                    MA_HD = MyWorksheet.Cells[(int)iRow - 1, TenHD - 1].Text.Trim();

                string MAC = MyWorksheet.Cells[(int)iRow - 1, MAC1 - 1].Text.Trim();
                // For a column-B value such as "3.2", the group key is "3". If that key is not
                // among the groups built from the sheet, the handler stops here.
                string MAC_lv1 = MAC.Split('.')[0];
                Dictionary<string, List<int>> lstHD = LayCacHangCungHopDong(MyWorksheet, SheetInfo, MAC1);
                if (!lstHD.ContainsKey(MAC_lv1))
                    return;

                // The first row number in a group is treated as the contract's own row; entries
                // from index 1 on are the group's remaining rows.
                int lastRowOfHD = lstHD[MAC_lv1][0];

                // A false result from the date check stops the handler, so no totals are
                // recomputed for an edit that fails it.
                if (iCol == MaXa || iCol == TenXa)
                    if (!CheckDenNgayNhoHonTuNgay(MyWorksheet, lastRowOfHD, (int)iRow, MaXa, TenXa, ngayHopDongDoanhThu_Ngay, ngayHopDongDoanhThu_Thang, ngayHopDongDoanhThu_Nam, true, KyHDong))
                        return;

                // Groups whose code equals MA_HOP_DONG skip this check, and also skip the sums for
                // MaHuyen and DoanhThuTheoT further down.
                if (MA_HD != MA_HOP_DONG && (iCol == MaXa || iCol == TenXa))
                    CheckDongConCaNhanPhaiNopThue(MyWorksheet, MAC1, (int)iRow, KyHDong, MaXa, TenXa, SheetInfo);

                // Runs only when the edited row is the contract's own row and the changed column
                // is TenTinh.
                if (lastRowOfHD == (int)iRow && iCol == TenTinh)
                    CaNhanPhaiNopThueNeuTichHD(MyWorksheet, lstHD[MAC_lv1], TenHD, MAC1, TenTinh, MaTinh, KyHDong, MaXa, TenXa);

                if (iCol == MauHopDong || iCol == TenTinh || iCol == MaXa || iCol == TenXa || iCol == MaHuyen || iCol == MaTinh)
                    CheckDongConCaNhanPhaiNopThue(MyWorksheet, MAC1, (int)iRow, TenTinh, KyHDong, MaXa, TenXa, MaTinh);

                if (iCol == MauHopDong)
                {
                    // For period kind "D_D", choosing a template while more than one group exists
                    // marks the contract row's template cell and stops the handler; otherwise any
                    // earlier mark is removed.
                    if (PeriodInfo.KieuKy == "D_D" && lstHD.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(MyWorksheet, lastRowOfHD - 1, MauHopDong - 1, ngayDangKy_Nam, 0);
                        return;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(MyWorksheet, lastRowOfHD - 1, MauHopDong - 1, false);
                    }
                }

                // The contract code is recalculated only from the contract's own row.
                if (lastRowOfHD == (int)iRow && (iCol == ThueSuat || iCol == MauHopDong || iCol == MaXa))
                {
                    TinhMaHopDong(MyWorksheet, TTinChung, MaXa, TenHD, MAC1, SoThueTNCN, MHD2, (int)iRow, ToKhaiInfo.SheetInfos[2].Tables[0]);
                }

                // For "D_D" periods, a non-empty MHD2 value on the contract row is copied to the
                // sheet-0 cell found through pathMaHDToKhai. The template's row and column indices
                // are one-based, like the sheet's.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == MauHopDong || iCol == ThueSuat || iCol == MHD2))
                {
                    string tmpValue = MyWorksheet.Cells[lastRowOfHD - 1, MHD2 - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(tmpValue))
                    {
                        HTKKCMCCellInfo tmpCell2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo t) { return t.Path.Trim() == pathMaHDToKhai; });
                        winFpSpread.Sheets[0].Cells[tmpCell2.CellTemplate.RowIndex - 1, tmpCell2.CellTemplate.ColIndex - 1].Text = tmpValue;
                    }
                }

                // The second split helper is tried only when the first returns 0. A positive
                // result means rows were added or moved, so the numbering and the row groups are
                // rebuilt before any later step reads them.
                int checkTuDongTach = 0;
                if (iCol == MauHopDong || iCol == TenVung || iCol == MaXa || iCol == TenXa || iCol == NgayCapGP || iCol == DDuongXK)
                {
                    checkTuDongTach = TinhKyThanhToanOnDinh(MyWorksheet, SheetInfo, PeriodInfo, TenVung, (int)iRow, TenHD, MauHopDong,
                        MaXa, TenXa, NgayCapGP, DDuongXK, MAC1, KyHDong,
                        lstNgay, lstNgayKH, HDC);

                    if (0 == checkTuDongTach)
                    {
                        checkTuDongTach = TuDongTachNeuVatNam(MyWorksheet, SheetInfo, (int)iRow, TenHD,
                            MauHopDong, MaXa, TenXa, DDuongXK, MAC1, KyHDong, lstNgay, lstNgayKH,
                            HDC, TenVung, lastRowOfHD);
                    }
                    if (checkTuDongTach > 0)
                    {
                        TinhLaiSTT(MyWorksheet, SheetInfo, MAC1, TenHD);
                        lstHD = LayCacHangCungHopDong(MyWorksheet, SheetInfo, MAC1);
                    }
                }

                if (lstHD.Count > 0 && (iCol == MauHopDong || (iCol >= TenVung && iCol < MaHuyen)))
                {
                    // The contract row is read again because a split may have shifted the group's
                    // rows.
                    lastRowOfHD = lstHD[MAC_lv1][0];
                    if (iCol == MauHopDong || iCol == TenVung || iCol == MaXa || iCol == TenXa || iCol == NgayCapGP || iCol == DDuongXK)
                        MyWorksheet.Cells[lastRowOfHD - 1, NgayXKhau - 1].Value = 0;

                    MyWorksheet.Cells[lastRowOfHD - 1, MaHuyen - 1].Value = 0;

                    for (int j = 1; j < lstHD[MAC_lv1].Count; j++)
                    {
                        int lastRowOfHDTmp = lstHD[MAC_lv1][j];
                        // The loop starts at index 1, so the contract row itself is never passed
                        // as a remaining row.
                        AutoShowYear(MyWorksheet, lastRowOfHDTmp, TenHD, MaXa, TenXa, NgayCapGP);

                        // CheckChiTieu is true only for the same six columns that can trigger a
                        // split above.
                        bool CheckChiTieu = (iCol == MauHopDong || iCol == TenVung || iCol == MaXa || iCol == TenXa || iCol == NgayCapGP || iCol == DDuongXK) ? true : false;
                        TinhTongGiaTriHD(MyWorksheet, lastRowOfHD, lastRowOfHDTmp,
                            TenHD, MaXa, TenXa, DDuongXK, KyHDong,
                            MaHuyen, MaSoThue_NN, MaSoThue_CN, NgayXKhau, CheckChiTieu);
                    }
                }

                if (MA_HD != MA_HOP_DONG && iCol == MaHuyen)
                    SumTinhTongGiaTriHD(MyWorksheet, lstHD[MAC_lv1], MaHuyen, MaXa, TenXa);


                // This range ends before TenHuyen, so it covers columns AA through AM and includes
                // MaHuyen.
                if (lstHD.Count > 0 && (iCol == MauHopDong || (iCol >= TenVung && iCol < TenHuyen)))
                {
                    DoanhThuBinhQuanThangCuaHD(MyWorksheet, MaHuyen, TenHuyen, TenHD, NgayXKhau, lstHD[MAC_lv1]);
                }

                if ((iCol == MauHopDong || iCol == MaHuyen || iCol == TenVung ||
                   iCol == MaXa || iCol == TenXa || iCol == DDuongXK ||
                   iCol == NgayXKhau))
                    TongDoanhThuPhatSinhTrongNam(MyWorksheet, lstHD, NgayCapGP, MaHuyen, MaTinh, MAC1, MHD);

                if (iCol == MauHopDong || iCol == MaHuyen || iCol == TenVung ||
                   iCol == MaXa || iCol == TenXa || iCol == DDuongXK ||
                   iCol == NgayXKhau || iCol == MaTinh)
                    CaNhanPhaiNopThue(MyWorksheet, lstHD, PeriodInfo, TenHD, TenHuyen, MaTinh, MAC1, TenTinh, MaXa, TenXa, KyHDong);

                // This range stops before DoanhThuTheoT, so AA through AP trigger the per-period
                // revenue step.
                if (lstHD.Count > 0 && (iCol == MauHopDong || (iCol >= TenVung && iCol < DoanhThuTheoT)))
                {
                    DoanhThuTinhTheTrongKy(MyWorksheet, lstHD, TenHD, MAC1, TenTinh, DoanhThuTheoT, MaHuyen, MaXa, TenXa);
                }

                // The range runs from column W through AS inclusive. Both tax helpers are called
                // on every row of the edited group.
                if (lstHD.Count > 0 && (iCol == MauHopDong || (iCol >= DDInh && iCol <= ThueSuatGTGT)))
                {
                    foreach (KeyValuePair<string, List<int>> n in lstHD)
                    {
                        foreach (int checkI in lstHD[MAC_lv1])
                        {
                            lastRowOfHD = checkI;
                            SoThueGTGTPhaiNop(MyWorksheet, lastRowOfHD, DoanhThuTheoT, SoThueGTGT, MAC1);
                            SoThueTNCNPhaiNop(MyWorksheet, lastRowOfHD, DoanhThuTheoT, ThueSuatGTGT, MAC1);
                        }
                    }

                }

                if (MA_HD != MA_HOP_DONG && iCol == DoanhThuTheoT)
                    SumDoanhThuTinhTheTrongKy(MyWorksheet, lstHD[MAC_lv1], DoanhThuTheoT, MaXa, TenXa);

                // The range includes MaHuyen (AA through AM). tmpCell22 locates the sheet-0 cell
                // used for this total.
                if (lstHD.Count > 0 && (iCol == MauHopDong || (iCol >= TenVung && iCol <= MaHuyen)))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], MyWorksheet, PeriodInfo, tmpCell22, lstHD, KyHDong, MaHuyen, MaXa, TenXa, TenHD);

                // This range includes DoanhThuTheoT (AA through AQ) and uses tmpCell21 on sheet 0.
                if (lstHD.Count > 0 && (iCol == MauHopDong || (iCol >= TenVung && iCol <= DoanhThuTheoT)))
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], MyWorksheet, PeriodInfo, tmpCell21, lstHD, KyHDong, DoanhThuTheoT, MaXa, TenXa, TenHD);

                if (iCol == MauHopDong)
                {
                    // The cutoff text comes from row index 51, column E, of the last sheet.
                    string MauHopDong_NgayBanHanhQDinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(MyWorksheet, SheetInfo, MAC1, TenHD, MauHopDong, MauHopDong_NgayBanHanhQDinh, true);
                }

                if (iCol == MauHopDong)
                {
                    // A false result stops the handler before the lock step, the copy step and the
                    // row-height update.
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                        return;
                }

                if (iCol == MauHopDong || iCol == TenVung || iCol == MaXa || iCol == TenXa || iCol == DDuongXK || iCol == NgayXKhau || iCol == MaHuyen || iCol == MaTinh)
                    LockUnLockDongHopDongHoacKy(MyWorksheet, SheetInfo, MAC1, TenHD, HDC, KyHDong, lstNgay, lstNgayKH, lstChiCaNhan, lstDoiTuong, lstMa, lstNgayKH1,
                        lstNgayKH2, MaXa, TenXa, lstMa2, MaTinh, TenTinh);

                if (iCol == MauHopDong || iCol == TenVung || iCol == MaXa || iCol == TenXa || iCol == DDuongXK || iCol == ThueSuat || iCol == MHD2)
                {
                    // Each group's contract-row values in SoThueTNCN, ThueSuat and MHD2 are copied
                    // to all of that group's rows. The first character of the edited row's
                    // column-B text is passed along, so a blank B cell skips the copy.
                    string tmpMHD = MyWorksheet.Cells[(int)iRow - 1, MAC1 - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(tmpMHD))
                        foreach (KeyValuePair<string, List<int>> n in lstHD)
                        {
                            string maHD = MyWorksheet.Cells[n.Value[0] - 1, SoThueTNCN - 1].Text.Trim();
                            string tenHD = MyWorksheet.Cells[n.Value[0] - 1, ThueSuat - 1].Text.Trim();
                            string tmpMHDXuatPhat = MyWorksheet.Cells[n.Value[0] - 1, MHD2 - 1].Text.Trim();

                            Set1RowHDToAllRowKy(MyWorksheet, n, MAC1, SoThueTNCN, maHD, tmpMHD.Substring(0, 1));
                            Set1RowHDToAllRowKy(MyWorksheet, n, MAC1, ThueSuat, tenHD, tmpMHD.Substring(0, 1));
                            Set1RowHDToAllRowKy(MyWorksheet, n, MAC1, MHD2, tmpMHDXuatPhat, tmpMHD.Substring(0, 1));
                        }
                }

                // This runs after any split, or when TenTinh changed, using the group rows as
                // rebuilt.
                if (checkTuDongTach > 0 || iCol == TenTinh)
                    CheckChiTieu23BoTichDongHD(MyWorksheet, lstHD[MAC_lv1], TenTinh);

                // The row height is set only when no earlier return was taken.
                GeneralFunctions.SetRowHeight(MyWorksheet, (int)iRow);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so changes already written to cells
                // before the failure stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clicks on sheet 0 do nothing here, unlike sheets 1 and 2, which record the clicked row.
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
                // The one-based clicked row is kept in the shared _iRowClick field for other
                // members of the class.
                _iRowClick = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        #region Validate

        /// <summary>
        /// Returns false, mostly after showing a message, for periods later than the current month
        /// or quarter. A quarterly period below a fixed lower bound is also rejected. Parse errors
        /// fall to the catch and also give false.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Months are counted as (year - 1) * 12 + month, so any two months compare as
                // plain integers; month 5 of a year is 7 higher than month 10 of the year before.
                int tmpThangCongThang = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // Integer division maps months 1-3 to 1, 4-6 to 2, 7-9 to 3 and 10-12 to 4, so
                // this count lines up with (year - 1) * 4 + quarter.
                int tmpThangCongQuy = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month - 1) / 3 + 1;
                // The year is parsed before the kind is checked, so a year that is not a number
                // fails every period kind. Kinds other than "M" and "Q", such as "D_D", pass once
                // the year parses.
                int nam = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    // The monthly period gets the same count as the current month, so a later
                    // period gives a larger number and is rejected with a message.
                    int tmpThangCong = (nam - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    if (tmpThangCong > 0)
                    {
                        if (tmpThangCong > tmpThangCongThang)
                        {
                            frmMessage formMsg = new frmMessage("0062", "3", "", "Thông báo");
                            formMsg.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        // A count of zero or less is rejected without any message.
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // For example, quarter 2 of year N counts as (N - 1) * 4 + 2, which is the
                    // number the formula above gives for any of months 4 to 6 of that year.
                    int tmpThangCong = (nam - 1) * 4 + int.Parse(PeriodInfo.Quy);
                    if (tmpThangCong > tmpThangCongQuy)
                    {
                        frmMessage formMsg = new frmMessage("0045", "3", "", "Thông báo");
                        formMsg.ShowDialog();
                        return false;
                    }
                    // Quarter counts below this fixed bound are rejected with their own message.
                    int mocThangSo = 8059;
                    if (tmpThangCong < mocThangSo)
                    {
                        frmMessage formMsg = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        formMsg.ShowDialog();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the validators for sheets 0, 1 and 2 in order, passing each the same levelWarning
        /// dictionary. The method returns true whatever the validators do.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                       HTKKCMCTTinChungInfo TTinChung,
                                       HTKKPeriodInfo PeriodInfo,
                                       HTKKHeaderInfo HeaderInfo,
                                       Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;


        }
        #endregion
    }
}
