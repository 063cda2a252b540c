/*
 * Keeps a FarPoint spreadsheet tax form consistent after user actions: sheet 0 holds the main
 * declaration, and sheets 1 and 2 hold appendix rows that LayCacHangCungHopDong groups by a key
 * column. The ClearData methods recompute two revenue totals on sheet 0 from one appendix,
 * UpdateFormula_2 re-runs CellChange_2 on matching groups of appendix 2, and AutoShowYear derives
 * a row's tax year from its dates. LockUnlockTheoLoaiNopThue and CheckChonLoaiNopThue read the two
 * filing-type checkboxes on sheet 0 to fill, lock and validate cells, and
 * Check2HopDongKhongDuocLienTiep flags a repeated code in adjacent rows. State is shared through
 * class fields such as _iRowClick, _PeriodInfo, _HeaderInfo and _xmlMessage, and every method
 * catches exceptions and logs them with HTKKFile.Log instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        /// <summary>
        /// Recalculates rows of appendix sheet 2 after an edit near the clicked row. It first
        /// renumbers rows via TinhLaiSTT, then groups rows by column B. For each group whose first
        /// row's code shares its first character with the code in the row just above _iRowClick, it
        /// runs CellChange_2 on that first row with column F. Returns true when this finishes, and
        /// false when any step throws, after logging.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                // Column indices from ColumnLettersToIndex are treated as 1-based: every cell
                // access below subtracts 1 to reach FarPoint's 0-based row and column indices, as
                // in colb - 1.
                int colb = HTKKFile.ColumnLettersToIndex("B");
                int colTNCtB0Lap1 = HTKKFile.ColumnLettersToIndex("D");
                int colTNCtB0Lap2 = HTKKFile.ColumnLettersToIndex("E");
                int colTNCtB0Lap3 = HTKKFile.ColumnLettersToIndex("F");
                int colTNCtB0Lap4 = HTKKFile.ColumnLettersToIndex("G");
                int colTNCtB1Lap1 = HTKKFile.ColumnLettersToIndex("J");
                int colTNCtB1Lap2 = HTKKFile.ColumnLettersToIndex("L");
                int colTNCtB1Lap3 = HTKKFile.ColumnLettersToIndex("O");
                int colTNCtB1Lap4 = HTKKFile.ColumnLettersToIndex("P");
                int colTNCtC0 = HTKKFile.ColumnLettersToIndex("Q");
                int colTNCtC1 = HTKKFile.ColumnLettersToIndex("R");
                int colTNCtD0 = HTKKFile.ColumnLettersToIndex("S");
                int colTNCtD1 = HTKKFile.ColumnLettersToIndex("U");
                int colTNCt70 = HTKKFile.ColumnLettersToIndex("T");
                int colTNCt71 = HTKKFile.ColumnLettersToIndex("V");
                int colTNCt72 = HTKKFile.ColumnLettersToIndex("W");
                int colTNCt73 = HTKKFile.ColumnLettersToIndex("Y");
                int colTNCt74 = HTKKFile.ColumnLettersToIndex("X");
                int colTNCt6 = HTKKFile.ColumnLettersToIndex("Z");
                int colCTCt7 = HTKKFile.ColumnLettersToIndex("AA");
                int colCTCt8 = HTKKFile.ColumnLettersToIndex("AB");
                int colTNCt8a1 = HTKKFile.ColumnLettersToIndex("AC");
                int colTNCt8a2 = HTKKFile.ColumnLettersToIndex("AD");
                int colTNCt8a3 = HTKKFile.ColumnLettersToIndex("AE");
                int colTNCt91 = HTKKFile.ColumnLettersToIndex("AL");
                int colTNCt92 = HTKKFile.ColumnLettersToIndex("AM");
                int colTNCt93 = HTKKFile.ColumnLettersToIndex("AN");
                int colTNCt94 = HTKKFile.ColumnLettersToIndex("AO");
                int colTNCt95 = HTKKFile.ColumnLettersToIndex("AP");
                int colTNCt96 = HTKKFile.ColumnLettersToIndex("AQ");
                int colTNCt97 = HTKKFile.ColumnLettersToIndex("AR");
                int colTNCt98 = HTKKFile.ColumnLettersToIndex("AS");
                int colTNCt99 = HTKKFile.ColumnLettersToIndex("AU");
                int colTNCt9a1 = HTKKFile.ColumnLettersToIndex("AT");
                int colTNCt9a2 = HTKKFile.ColumnLettersToIndex("AV");
                int colTNCt21 = HTKKFile.ColumnLettersToIndex("AI");
                int colCt23 = HTKKFile.ColumnLettersToIndex("AK");
                int colCt24 = HTKKFile.ColumnLettersToIndex("AJ");
                List<int> listTNCt7 = new List<int>();
                listTNCt7.Add(colTNCtB0Lap4);
                listTNCt7.Add(colTNCtB1Lap1);
                listTNCt7.Add(colTNCtB1Lap2);
                listTNCt7.Add(colTNCtB1Lap3);
                listTNCt7.Add(colTNCtB1Lap4);
                listTNCt7.Add(colTNCtC0);
                listTNCt7.Add(colTNCtC1);
                listTNCt7.Add(colTNCtD0);
                listTNCt7.Add(colTNCtD1);
                listTNCt7.Add(colTNCt71);
                listTNCt7.Add(colTNCt72);
                listTNCt7.Add(colTNCt73);
                listTNCt7.Add(colTNCt91);
                List<int> listCTCt8 = new List<int>();
                listCTCt8.Add(colTNCt71);
                listCTCt8.Add(colTNCt99);
                listCTCt8.Add(colTNCt9a2);
                List<int> listTNCt7aTNCt8 = new List<int>();
                listTNCt7aTNCt8.Add(colTNCt92);
                List<int> listTNCt9 = new List<int>();
                listTNCt9.Add(colTNCtB0Lap3);
                listTNCt9.Add(colCTCt7);
                listTNCt9.Add(colTNCt92);
                string ma = sView.Cells[(int)_iRowClick - 1, colb - 1].Text.Trim();

                // 1. update stt neu chua co
                TinhLaiSTT(sView, sInfo, colb, colTNCtB0Lap2);

                // Each entry maps a key read via column B to a list of 1-based row numbers, since
                // each is used with -1 as a cell index; only the first row of each list is used
                // below.
                Dictionary<string, List<int>> dicHopDongCopy = LayCacHangCungHopDong(sView, sInfo, colb);
                // An empty grouping skips the loop and the method still returns true.
                if (dicHopDongCopy.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> pair in dicHopDongCopy)
                    {
                        int rowCopy = pair.Value[0];
                        string maRowCopy = sView.Cells[rowCopy - 1, colb - 1].Text.Trim();
                        // _iRowClick - 2 is the 0-based index of the row above the clicked one,
                        // because _iRowClick - 1 addresses the clicked row itself, as in the read
                        // of ma above.
                        string maRowTTHT = sView.Cells[(int)_iRowClick - 2, colb - 1].Text.Trim();
                        // Both Length checks guard Substring(0, 1), which would throw on an empty
                        // string. Example: codes "A12" and "A03" share "A", so that group's first
                        // row is recalculated; "B01" against "A03" is skipped, and so is any group
                        // when either cell is blank.
                        if (maRowCopy.Length > 0 && maRowTTHT.Length > 0 && maRowCopy.Substring(0, 1) == maRowTTHT.Substring(0, 1))
                            CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, rowCopy, colTNCtB0Lap3);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The log entry names this method through reflection. The caller sees only false,
                // and any CellChange_2 calls that ran before the exception stay applied.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Fills the tax-year cell of one row from its from and to dates. When the third part that
        /// splitDay produces is the same for both dates, that part is written to the year column;
        /// otherwise the year cell is cleared. Row and column arguments are 1-based.
        /// </summary>
        public void AutoShowYear(SheetView sView, int row, int colMaHD, int colTuNgay, int colDenNgay, int colNamTinhThue)
        {
            try
            {
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // A row with either date blank keeps its current year value, so a half-entered
                // period does not wipe the year.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)) return;

                string maHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                // An exception from splitDay or from indexing its result is caught below and only
                // logged. Because the write comes after this comparison, the year cell then stays
                // unchanged.
                if (splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                {
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = splitDay(tuNgay)[2];
                }
                else sView.Cells[row - 1, colNamTinhThue - 1].Text = "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the two revenue totals on the main sheet from appendix sheet 1. It finds the
        /// target static cells on sheet 0 by template row (6 and 9), clears the cell found at
        /// template row 33, groups appendix rows by column B, and passes the groups and column
        /// indices to the two total routines. Any exception is logged and stops the remaining
        /// steps, including one raised when a Find matches no cell and yields null.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colHd = HTKKFile.ColumnLettersToIndex("B");
                int colMaHD = HTKKFile.ColumnLettersToIndex("D");
                int colTu = HTKKFile.ColumnLettersToIndex("E");
                int colDen = HTKKFile.ColumnLettersToIndex("F");
                int colNam = HTKKFile.ColumnLettersToIndex("G");
                int colTHDP = HTKKFile.ColumnLettersToIndex("J");
                int colTenDV = HTKKFile.ColumnLettersToIndex("K");
                int colMSTDV = HTKKFile.ColumnLettersToIndex("L");
                int colTenNuocDV = HTKKFile.ColumnLettersToIndex("M");
                int colMaNuocDV = HTKKFile.ColumnLettersToIndex("N");
                int colMNDV = HTKKFile.ColumnLettersToIndex("O");
                int colTenNxDV = HTKKFile.ColumnLettersToIndex("P");
                int colDaTT = HTKKFile.ColumnLettersToIndex("S");
                int colTGBN = HTKKFile.ColumnLettersToIndex("T");
                int colTN = HTKKFile.ColumnLettersToIndex("U");
                int colHSan = HTKKFile.ColumnLettersToIndex("V");
                int colVND = HTKKFile.ColumnLettersToIndex("W");
                int colTuCK = HTKKFile.ColumnLettersToIndex("AA");
                int colDenCK = HTKKFile.ColumnLettersToIndex("AB");
                int colKhuCK = HTKKFile.ColumnLettersToIndex("AC");
                int colNuocHCK = HTKKFile.ColumnLettersToIndex("AD");
                int colMaNuocCK = HTKKFile.ColumnLettersToIndex("AE");
                int colTGTTCua1DV = HTKKFile.ColumnLettersToIndex("AI");
                int colMST = HTKKFile.ColumnLettersToIndex("AJ");
                int colKiemTraToanVen = HTKKFile.ColumnLettersToIndex("AK");
                int colTenDT = HTKKFile.ColumnLettersToIndex("AL");
                int colHinhThucQL = HTKKFile.ColumnLettersToIndex("AM");
                int colMS = HTKKFile.ColumnLettersToIndex("AQ");
                int colMSLhDV = HTKKFile.ColumnLettersToIndex("AR");
                int colMSDV = HTKKFile.ColumnLettersToIndex("AS");
                int colKhongThu = HTKKFile.ColumnLettersToIndex("AU");
                int colThu = HTKKFile.ColumnLettersToIndex("AT");
                int colLoaiBaoCao = HTKKFile.ColumnLettersToIndex("AV");
                int colDoanhThuCungCap = HTKKFile.ColumnLettersToIndex("AF");
                int colKTNopHeYN = HTKKFile.ColumnLettersToIndex("AH");
                int colDoanhThuNoiBo = HTKKFile.ColumnLettersToIndex("AG");
                int colMaDT = HTKKFile.ColumnLettersToIndex("BB");
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                // Each Find returns the first static cell at the given template row that meets
                // three conditions: its ColumnName splits into exactly two parts, the first part
                // is at column 7 or later (column 2 or later for row 33), and its template has
                // more than one split.
                HTKKCMCCellInfo ctCt23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.CellTemplate.RowIndex == 6 && HTKKFile.ColumnLettersToIndex(HTKKFile.FormatSplit(p.CellTemplate.ColumnName)[0]) >= 7 && HTKKFile.FormatSplit(p.CellTemplate.ColumnName).Count == 2 && p.CellTemplate.Splits > 1);
                HTKKCMCCellInfo ctCt24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.CellTemplate.RowIndex == 9 && HTKKFile.ColumnLettersToIndex(HTKKFile.FormatSplit(p.CellTemplate.ColumnName)[0]) >= 7 && HTKKFile.FormatSplit(p.CellTemplate.ColumnName).Count == 2 && p.CellTemplate.Splits > 1);
                HTKKCMCCellInfo ctMSoHD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.CellTemplate.RowIndex == 33 && HTKKFile.ColumnLettersToIndex(HTKKFile.FormatSplit(p.CellTemplate.ColumnName)[0]) >= 2 && HTKKFile.FormatSplit(p.CellTemplate.ColumnName).Count == 2 && p.CellTemplate.Splits > 1);
                SheetView sView2 = winFpSpread.Sheets[1];
                // Without appendix sheet 1 there is nothing to total, so the method returns before
                // touching sheet 0.
                if (sView2 == null) return;
                HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[1];
                Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(sView2, sInfo2, colHd);
                // Template RowIndex and ColIndex are 1-based, hence the -1. The clear runs before
                // the totals, so if ctMSoHD is null this line throws and neither total is
                // recalculated.
                winFpSpread.Sheets[0].Cells[ctMSoHD.CellTemplate.RowIndex - 1, ctMSoHD.CellTemplate.ColIndex - 1].Text = "";
                // Both calls take the same grouping and the columns AF, AB, AC and E in the same
                // positions. They differ in the target cell (the row-9 cell here, the row-6 cell
                // next) and in one column: AJ here, AQ in the next call.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView2, _PeriodInfo, ctCt24, dicHopDong, colDoanhThuCungCap, colMST, colDenCK, colKhuCK, colTu);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView2, _PeriodInfo, ctCt23, dicHopDong, colDoanhThuCungCap, colMS, colDenCK, colKhuCK, colTu);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as ClearData_1 but for appendix sheet 2 (Sheets[2]). Here the targets
        /// are at template rows 6, 12 and 15, and the row-15 cell is cleared.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Appendix sheet 2 uses a wider column layout than sheet 1. Only column B, used
                // for grouping, and columns E, AB, AC, AI, AM and AQ feed the calls below.
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                // Unlike ClearData_1, the guard here is on the sheet info rather than the
                // SheetView, so a missing appendix-2 definition ends the method with sheet 0
                // unchanged.
                if (sInfo == null) return;
                int colHd = HTKKFile.ColumnLettersToIndex("B");
                int colTNCtB0Lap1 = HTKKFile.ColumnLettersToIndex("D");
                int colTNCtB0Lap2 = HTKKFile.ColumnLettersToIndex("E");
                int colTNCtB0Lap3 = HTKKFile.ColumnLettersToIndex("F");
                int colTNCtB0Lap4 = HTKKFile.ColumnLettersToIndex("G");
                int colTNCtB1Lap1 = HTKKFile.ColumnLettersToIndex("J");
                int colTNCtB1Lap2 = HTKKFile.ColumnLettersToIndex("L");
                int colTNCtB1Lap3 = HTKKFile.ColumnLettersToIndex("O");
                int colTNCtB1Lap4 = HTKKFile.ColumnLettersToIndex("P");
                int colTNCtC0 = HTKKFile.ColumnLettersToIndex("Q");
                int colTNCtC1 = HTKKFile.ColumnLettersToIndex("R");
                int colTNCtD0 = HTKKFile.ColumnLettersToIndex("S");
                int colTNCtD1 = HTKKFile.ColumnLettersToIndex("U");
                int colTNCt70 = HTKKFile.ColumnLettersToIndex("T");
                int colTNCt71 = HTKKFile.ColumnLettersToIndex("V");
                int colTNCt72 = HTKKFile.ColumnLettersToIndex("W");
                int colTNCt73 = HTKKFile.ColumnLettersToIndex("Y");
                int colTNCt74 = HTKKFile.ColumnLettersToIndex("X");
                int colTNCt6 = HTKKFile.ColumnLettersToIndex("Z");
                int colCTCt7 = HTKKFile.ColumnLettersToIndex("AA");
                int colCTCt8 = HTKKFile.ColumnLettersToIndex("AB");
                int colTNCt8a1 = HTKKFile.ColumnLettersToIndex("AC");
                int colTNCt8a2 = HTKKFile.ColumnLettersToIndex("AD");
                int colTNCt8a3 = HTKKFile.ColumnLettersToIndex("AE");
                int colTNCt91 = HTKKFile.ColumnLettersToIndex("AL");
                int colTNCt92 = HTKKFile.ColumnLettersToIndex("AM");
                int colTNCt93 = HTKKFile.ColumnLettersToIndex("AN");
                int colTNCt94 = HTKKFile.ColumnLettersToIndex("AO");
                int colTNCt95 = HTKKFile.ColumnLettersToIndex("AP");
                int colTNCt96 = HTKKFile.ColumnLettersToIndex("AQ");
                int colTNCt97 = HTKKFile.ColumnLettersToIndex("AR");
                int colTNCt98 = HTKKFile.ColumnLettersToIndex("AS");
                int colTNCt99 = HTKKFile.ColumnLettersToIndex("AU");
                int colTNCt9a1 = HTKKFile.ColumnLettersToIndex("AT");
                int colTNCt9a2 = HTKKFile.ColumnLettersToIndex("AV");
                int colTNCt21 = HTKKFile.ColumnLettersToIndex("AI");
                int colCt23 = HTKKFile.ColumnLettersToIndex("AK");
                int colCt24 = HTKKFile.ColumnLettersToIndex("AJ");
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                HTKKCMCCellInfo ctCt23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.CellTemplate.RowIndex == 6 && HTKKFile.ColumnLettersToIndex(HTKKFile.FormatSplit(p.CellTemplate.ColumnName)[0]) >= 7 && HTKKFile.FormatSplit(p.CellTemplate.ColumnName).Count == 2 && p.CellTemplate.Splits > 1);
                HTKKCMCCellInfo ctCt24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.CellTemplate.RowIndex == 12 && HTKKFile.ColumnLettersToIndex(HTKKFile.FormatSplit(p.CellTemplate.ColumnName)[0]) >= 7 && HTKKFile.FormatSplit(p.CellTemplate.ColumnName).Count == 2 && p.CellTemplate.Splits > 1);
                HTKKCMCCellInfo ctCt25 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.CellTemplate.RowIndex == 15 && HTKKFile.ColumnLettersToIndex(HTKKFile.FormatSplit(p.CellTemplate.ColumnName)[0]) >= 7 && HTKKFile.FormatSplit(p.CellTemplate.ColumnName).Count == 2 && p.CellTemplate.Splits > 1);
                Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(sView, sInfo, colHd);
                // As in ClearData_1, a null ctCt25 makes this line throw; the exception is logged
                // and both totals are skipped.
                winFpSpread.Sheets[0].Cells[ctCt25.CellTemplate.RowIndex - 1, ctCt25.CellTemplate.ColIndex - 1].Text = "";
                // Compared with the sheet-1 version, the first column passed is AI instead of AF,
                // and the varying column is AM here and AQ in the next call. AB, AC and E keep the
                // same positions.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, ctCt24, dicHopDong, colTNCt21, colTNCt92, colCTCt8, colTNCt8a1, colTNCtB0Lap2);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, ctCt23, dicHopDong, colTNCt21, colTNCt96, colCTCt8, colTNCt8a1, colTNCtB0Lap2);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Switches the main sheet between two ways of filling taxpayer details, chosen by the
        /// khaiTheoPLuatDanSu checkbox. When the box is ticked, the second block of cells is
        /// unlocked and the first block is filled from _HeaderInfo. Otherwise the first block is
        /// emptied and the second block is locked. With isDefault the second block is also reset:
        /// blanked in the ticked case, filled from _HeaderInfo in the unticked case.
        /// </summary>
        public void LockUnlockTheoLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int colTKhaiThang = HTKKFile.ColumnLettersToIndex("L");
                int colTKBSungLan = HTKKFile.ColumnLettersToIndex("AA");
                int colLChinh = HTKKFile.ColumnLettersToIndex("AM");
                int colNLLuat = HTKKFile.ColumnLettersToIndex("AC");
                int colNLThue = HTKKFile.ColumnLettersToIndex("AD");
                // Each ArrayCellId result is read as [0] column and [1] row and passed straight to
                // Cells without subtracting 1, unlike the column-letter indices elsewhere. The
                // first eight arrays form the block filled from _HeaderInfo. tenDai through email2
                // form the block that is locked and unlocked. The last two are only ever blanked.
                int[] tenNNT = GeneralFunctions.ArrayCellId("F_42");
                int[] mSoThue = GeneralFunctions.ArrayCellId("F_44");
                int[] dChi = GeneralFunctions.ArrayCellId("H_54");
                int[] quanHuyen = GeneralFunctions.ArrayCellId("H_50");
                int[] tinh = GeneralFunctions.ArrayCellId("H_48");
                int[] dThoai = GeneralFunctions.ArrayCellId("E_64");
                int[] fax = GeneralFunctions.ArrayCellId("J_64");
                int[] email = GeneralFunctions.ArrayCellId("Q_64");
                int[] tenDai = GeneralFunctions.ArrayCellId("M_66");
                int[] mSoThue2 = GeneralFunctions.ArrayCellId("M_68");
                int[] dChi2 = GeneralFunctions.ArrayCellId("I_186");
                int[] dThoai2 = GeneralFunctions.ArrayCellId("E_188");
                int[] tenToChucKhaiThue = GeneralFunctions.ArrayCellId("E_190");
                int[] diaChiToChuc = GeneralFunctions.ArrayCellId("E_192");
                int[] logo = GeneralFunctions.ArrayCellId("J_192");
                int[] email2 = GeneralFunctions.ArrayCellId("Q_192");
                int[] tenNguoiNopThue = GeneralFunctions.ArrayCellId("H_194");
                int[] chucVuNguoiNopThue = GeneralFunctions.ArrayCellId("S_194");
                // Convert.ToBoolean turns a null cell Value into false, so an untouched checkbox
                // counts as not ticked. A value it cannot convert throws; the exception is logged
                // and the sheet is left unchanged. Only isYesLaw decides the branch below.
                bool isYesLaw = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool isYesTax = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                if (isYesLaw)
                {
                    sView.Cells[tenDai[1], tenDai[0]].Locked = false;
                    sView.Cells[mSoThue2[1], mSoThue2[0]].Locked = false;
                    sView.Cells[dChi2[1], dChi2[0]].Locked = false;
                    sView.Cells[dThoai2[1], dThoai2[0]].Locked = false;
                    sView.Cells[tenToChucKhaiThue[1], tenToChucKhaiThue[0]].Locked = false;
                    sView.Cells[diaChiToChuc[1], diaChiToChuc[0]].Locked = false;
                    sView.Cells[logo[1], logo[0]].Locked = false;
                    sView.Cells[email2[1], email2[0]].Locked = false;

                    sView.Cells[tenNNT[1], tenNNT[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[mSoThue[1], mSoThue[0]].Value = _HeaderInfo.mst;
                    sView.Cells[dChi[1], dChi[0]].Value = _HeaderInfo.dchiNNT;
                    sView.Cells[quanHuyen[1], quanHuyen[0]].Value = _HeaderInfo.tenHuyenNNT;
                    sView.Cells[tinh[1], tinh[0]].Value = _HeaderInfo.tenTinhNNT;
                    sView.Cells[dThoai[1], dThoai[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[fax[1], fax[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[email[1], email[0]].Value = _HeaderInfo.emailNNT;
                    // With isDefault, the second block's text cells and the last two cells are
                    // blanked, while tenDai and mSoThue2 keep their values. Without isDefault,
                    // whatever the user typed in that block stays.
                    if (isDefault)
                    {
                        sView.Cells[dChi2[1], dChi2[0]].Value = "";
                        sView.Cells[dThoai2[1], dThoai2[0]].Value = "";
                        sView.Cells[tenToChucKhaiThue[1], tenToChucKhaiThue[0]].Value = "";
                        sView.Cells[diaChiToChuc[1], diaChiToChuc[0]].Value = "";
                        sView.Cells[logo[1], logo[0]].Value = "";
                        sView.Cells[email2[1], email2[0]].Value = "";
                        sView.Cells[tenNguoiNopThue[1], tenNguoiNopThue[0]].Value = "";
                        sView.Cells[chucVuNguoiNopThue[1], chucVuNguoiNopThue[0]].Value = "";
                    }
                }
                else
                {
                    // Here the first block is emptied and the second block locked. When isDefault
                    // is false, the locked cells keep their previous contents.
                    sView.Cells[dChi[1], dChi[0]].Value = "";
                    sView.Cells[quanHuyen[1], quanHuyen[0]].Value = "";
                    sView.Cells[tinh[1], tinh[0]].Value = "";
                    sView.Cells[tenDai[1], tenDai[0]].Locked = true;
                    sView.Cells[mSoThue2[1], mSoThue2[0]].Locked = true;
                    sView.Cells[dChi2[1], dChi2[0]].Locked = true;
                    sView.Cells[dThoai2[1], dThoai2[0]].Locked = true;
                    sView.Cells[tenToChucKhaiThue[1], tenToChucKhaiThue[0]].Locked = true;
                    sView.Cells[diaChiToChuc[1], diaChiToChuc[0]].Locked = true;
                    sView.Cells[logo[1], logo[0]].Locked = true;
                    sView.Cells[email2[1], email2[0]].Locked = true;

                    sView.Cells[tenNNT[1], tenNNT[0]].Value = "";
                    sView.Cells[mSoThue[1], mSoThue[0]].Value = "";
                    sView.Cells[dChi[1], dChi[0]].Value = "";
                    sView.Cells[quanHuyen[1], quanHuyen[0]].Value = "";
                    sView.Cells[tinh[1], tinh[0]].Value = "";
                    sView.Cells[dThoai[1], dThoai[0]].Value = "";
                    sView.Cells[fax[1], fax[0]].Value = "";
                    sView.Cells[email[1], email[0]].Value = "";

                    if (isDefault)
                    {
                        sView.Cells[tenDai[1], tenDai[0]].Value = "";
                        sView.Cells[mSoThue2[1], mSoThue2[0]].Value = "";
                        sView.Cells[dChi2[1], dChi2[0]].Value = _HeaderInfo.tenNNT;
                        sView.Cells[dThoai2[1], dThoai2[0]].Value = _HeaderInfo.mst;
                        // The three address parts are joined with " - ": parts "X", "Y" and "Z"
                        // give "X - Y - Z". A null part concatenates as an empty string, giving
                        // for example "X -  - Z".
                        sView.Cells[tenToChucKhaiThue[1], tenToChucKhaiThue[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                        sView.Cells[diaChiToChuc[1], diaChiToChuc[0]].Value = _HeaderInfo.dthoaiNNT;
                        sView.Cells[logo[1], logo[0]].Value = _HeaderInfo.faxNNT;
                        sView.Cells[email2[1], email2[0]].Value = _HeaderInfo.emailNNT;
                        sView.Cells[tenNguoiNopThue[1], tenNguoiNopThue[0]].Value = "";
                        sView.Cells[chucVuNguoiNopThue[1], chucVuNguoiNopThue[0]].Value = "";
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates the filing-type checkboxes against the period type and the appendix sheets
        /// present. On the first failing rule it shows that rule's message via
        /// ThongBaoVeChonHinhThuc and returns false; true means every rule passed. Exceptions also
        /// yield false.
        /// </summary>
        public bool CheckChonLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                bool isYesLaw = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool isYesTax = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // Earlier validation marks on both checkboxes are removed first, so a choice that
                // now passes leaves no stale message behind.
                HTKKFile.RemoveValidate(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], false);
                HTKKFile.RemoveValidate(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], false);
                string alert;
                // The rules are tested in order and only the first match is reported. Example:
                // KieuKy "Q" with the khaiTheoPLuatDanSu box ticked fails here even when appendix
                // sheet 1 exists. With only the khaiTheoPLuatDanThue box ticked and only appendix
                // sheet 2 present, no rule matches and the method returns true.
                if ((PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M") && isYesLaw)
                {
                    alert = _xmlMessage.GetMessage("0566");
                    ThongBaoVeChonHinhThuc(sView, alert, false, false, true);
                    return false;
                }
                else if (!isYesTax && !isYesLaw)
                {
                    alert = _xmlMessage.GetMessage("0535");
                    ThongBaoVeChonHinhThuc(sView, alert, false, false, true);
                    return false;
                }
                else if ((ToKhaiInfo.SheetInfos[1] != null) && (ToKhaiInfo.SheetInfos[2] != null))
                {
                    alert = _xmlMessage.GetMessage("0532");
                    ThongBaoVeChonHinhThuc(sView, alert, true, true, false);
                    return false;
                }
                else if (isYesLaw && ToKhaiInfo.SheetInfos[1] == null)
                {
                    alert = _xmlMessage.GetMessage("0558");
                    ThongBaoVeChonHinhThuc(sView, alert, true, false, false);
                    return false;
                }
                else if (isYesTax && ToKhaiInfo.SheetInfos[2] == null)
                {
                    alert = _xmlMessage.GetMessage("0559");
                    ThongBaoVeChonHinhThuc(sView, alert, false, true, false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Looks for a group whose first row carries the code MA_HOP_DONG in column colCt06aMa
        /// while the row directly above carries the same code. It marks the name cell of that row
        /// pink with the given message. Rows are grouped by colCt06, and only each group's first
        /// row is examined. The return value reports only whether an exception occurred: a found
        /// pair still returns true.
        /// </summary>
        public bool Check2HopDongKhongDuocLienTiep(SheetView sView, HTKKCMCSheetInfo sInfo, int colCt06,
            int colCt06aMa, int colCt06aTen, string duoiHopDongLaKyTinhThue, bool tuDongXoaThongBao)
        {
            try
            {
                Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(sView, sInfo, colCt06);
                foreach (KeyValuePair<string, List<int>> pair in dicHopDong)
                {
                    int rowHopDong = pair.Value[0];
                    // With tuDongXoaThongBao, the old mark on each examined row is cleared before
                    // its check, so a row that no longer matches loses its highlight.
                    if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, rowHopDong - 1, colCt06aTen - 1, false);
                    string ma = sView.Cells[rowHopDong - 1, colCt06aMa - 1].Text.Trim();
                    if (ma == MA_HOP_DONG)
                    {
                        // rowHopDong - 2 is the 0-based index of the row above, since rowHopDong -
                        // 1 addresses the group's first row.
                        string pMa = sView.Cells[rowHopDong - 2, colCt06aMa - 1].Text.Trim();
                        if (pMa == ma)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHopDong - 1, colCt06aTen - 1, duoiHopDongLaKyTinhThue, 0);
                            // The loop stops at the first pair found. Later groups are neither
                            // checked nor, when tuDongXoaThongBao is set, cleared of earlier
                            // marks.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }
    }
}
