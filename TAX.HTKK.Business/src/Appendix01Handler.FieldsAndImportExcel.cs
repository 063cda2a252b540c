/*
 * Handles events for a tax declaration workbook held in a FarPoint Spread: finishing an Excel
 * import into the detail sheet (index 2), button clicks on that sheet, and recopying two summary
 * values on sheet 0. After an import, each detail row is run through CellChange_2 from the bottom
 * up. Rows are then grouped by LayCacHangCungHopDong into lists of one-based row numbers,
 * group-level AP checkboxes are restored, and totals are pushed to the main sheet. A click in
 * column AP runs the same grouping and passes the clicked group to helper routines. Exceptions are
 * logged, and only ButtonClick_2 rethrows them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread.Model;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// To khai 01/TTS NCKT 274
    /// </summary>
    public partial class Appendix01Handler
    {
        /// <summary>
        /// Does no work: all fields get their values from their initializers, and the four info
        /// fields below start as null.
        /// </summary>
        public Appendix01Handler() { }

        #region Define Variable

        Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();
        Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();
        Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();
        Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();
        Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
        Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();
        Dictionary<string, string> dicHDXoa = new Dictionary<string, string>();

        Dictionary<string, string[]> dicDMPhuongXaTheoCQT = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMPhuongXaTheoCQTTmp = new Dictionary<string, string>();
        Dictionary<string, string[]> dicDMQuocTich = new Dictionary<string, string[]>();
        Dictionary<string, string> dicQuocTichTmp = new Dictionary<string, string>();

        /// <summary>
        /// _ToKhaiInfo, not the ToKhaiInfo parameter, is what FinishImportExcel and UpdateFormula_0
        /// pass on for indicator 25. None of these four fields is assigned by the methods here.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        private HTKKCMCTTinChungInfo _TTinChung = null;
        long _iRowClick = -1;

        string MA_HOP_DONG = "01";
        string MA_KY_THANH_TOAN = "02";
        string MA_KY_THANH_TOAN_CUOI_CUNG = "03";
        string MA_TRA_TIEN_CHO_CA_HD = "04";

        string MA_HOP_DONG_KHAI_LAN_DAU = "01";

        /// <summary>
        /// Set to true by FinishImportExcel when an import lands on sheet index 2; nothing in these
        /// methods resets it.
        /// </summary>
        bool _nhapTuExcel = false;

        /// <summary>
        /// ArrayCellId results are read with [1] as the row and [0] as the column, and are passed
        /// to Cells without adjustment, so they are zero-based.
        /// </summary>
        int[] khaiTheoPLuatDanSu = GeneralFunctions.ArrayCellId("Q_10");
        int[] khaiTheoPLuatDanThue = GeneralFunctions.ArrayCellId("Q_12");
        int[] cellCoPhuLuc_01_3 = GeneralFunctions.ArrayCellId("AG_42");
        int[] cellCoPhuLuc_01_4 = GeneralFunctions.ArrayCellId("AH_42");
        int[] cellCoPhuLuc_01_5 = GeneralFunctions.ArrayCellId("AI_42");

        private string _valueMstOld = "";
        /// <summary>
        /// Built from a relative path each time a handler instance is created.
        /// </summary>
        private XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");

        #endregion

        #region FinishImportExcel

        /// <summary>
        /// Post-processes rows imported from Excel. The detail-sheet branch and the branch for
        /// sheets 3–5 each test ActiveSheetIndex, so a call from any other sheet does nothing.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {

            try
            {
                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    _nhapTuExcel = true;
                    //=========================
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                    SheetView Spread = winFpSpread.Sheets[2];
                    HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                    // dataRow is a one-based row number, so the first data row is read at Cells
                    // index dataRow - 1.
                    int dataRow = TableInfo.Location.DataLocationTemplateRowStart;
                    int rowCount = TableInfo.RowsValues.Count;

                    // ColumnLettersToIndex results are treated as one-based: every Cells access
                    // subtracts one, so column B is read at index cMST - 1.
                    int cMST = HTKKFile.ColumnLettersToIndex("B");
                    int cCTMuaHang = HTKKFile.ColumnLettersToIndex("F");
                    int cHopDong = HTKKFile.ColumnLettersToIndex("E");
                    int cDichVu = HTKKFile.ColumnLettersToIndex("D");

                    int cDoanhThu = HTKKFile.ColumnLettersToIndex("AI");
                    int cThueGTGT = HTKKFile.ColumnLettersToIndex("AJ");
                    int cThueTNDN = HTKKFile.ColumnLettersToIndex("AK");
                    int cDoanhThu23 = HTKKFile.ColumnLettersToIndex("AM"); //AM

                    int cTongThuNhap = HTKKFile.ColumnLettersToIndex("AQ");
                    int cChoPhepKhauTru = HTKKFile.ColumnLettersToIndex("AL");

                    int cLanThu = HTKKFile.ColumnLettersToIndex("AE");
                    int cLanThu2 = HTKKFile.ColumnLettersToIndex("AP");

                    int cMaHopDong = HTKKFile.ColumnLettersToIndex("AU");
                    int cDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AB");
                    int cThueTNCN = HTKKFile.ColumnLettersToIndex("AC");

                    // These XML paths locate the ct23 and ct24 static cells on sheet 0. Find
                    // yields null when no cell matches, and that null is passed on to the totals
                    // methods.
                    string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                    string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                    var cellDoanhThuNhapThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path.Equals(pathCt23ToKhai));
                    var cellThuNhapCT = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path.Equals(pathCt24ToKhai));

                    // Rows are renumbered before grouping. The grouping taken here is replaced
                    // after the loop below.
                    TinhLaiSTT(Spread, SheetInfo, cMST, cHopDong);
                    var dicCacHangCungHopDong = LayCacHangCungHopDong(Spread, SheetInfo, cMST);
                    Dictionary<string, bool> listKeyHDDaNhap = new Dictionary<string, bool>();

                    // Walks rows from last to first. CellChange_2 takes the one-based row, while
                    // Cells takes the zero-based one: with dataRow 10 and j 0, Cells reads row 9
                    // and CellChange_2 gets row 10.
                    for (int j = (rowCount - 1); j >= 0; j--)
                    {
                        string maHopDong = Spread.Cells[dataRow + j - 1, cMST - 1].Text.Trim();
                        // Only plain numbers count as keys here, such as "3" but not "3.1". The AP
                        // checkbox is captured before CellChange_2 runs on the row, so
                        // it can be restored later.
                        if(maHopDong.IndexOf(".") < 0 && listKeyHDDaNhap.ContainsKey(maHopDong) == false)
                        {
                            // A null cell value converts to false. If a plain key appears twice,
                            // the lowest row in the sheet is recorded, because it is visited
                            // first.
                            listKeyHDDaNhap.Add(maHopDong, Convert.ToBoolean(Spread.Cells[dataRow + j - 1, cLanThu2 - 1].Value));
                        }
                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dataRow + j, cCTMuaHang);
                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dataRow + j, cMaHopDong);
                    }
                    // Grouping is taken again after every row has gone through CellChange_2, so
                    // the groups below match the sheet as it now stands.
                    dicCacHangCungHopDong = LayCacHangCungHopDong(Spread, SheetInfo, cMST);
                    if (dicCacHangCungHopDong.Count > 0)
                    {
                        foreach (var item in dicCacHangCungHopDong)
                        {
                            if (dicCacHangCungHopDong.ContainsKey(item.Key))
                            {
                                // Each group's first row, one-based, carries the group-level
                                // values checked below.
                                int i = dicCacHangCungHopDong[item.Key][0];
                                var angLoaiHoaDon = Spread.Cells[i - 1, cChoPhepKhauTru - 1].Text.Trim();
                                // When AL of the first row reads "0", blank AI, AJ and AK cells in
                                // every row of the group become 0. Each row's AE is then re-run
                                // through CellChange_2.
                                if(angLoaiHoaDon == "0")
                                {
                                    foreach (var hang in dicCacHangCungHopDong[item.Key])
                                    {
                                        if (Spread.Cells[hang - 1, cDoanhThu - 1].Text.Trim() == "") Spread.Cells[hang - 1, cDoanhThu - 1].Value = 0;
                                        if (Spread.Cells[hang - 1, cThueGTGT - 1].Text.Trim() == "") Spread.Cells[hang - 1, cThueGTGT - 1].Value = 0;
                                        if (Spread.Cells[hang - 1, cThueTNDN - 1].Text.Trim() == "") Spread.Cells[hang - 1, cThueTNDN - 1].Value = 0;
                                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, hang, cLanThu);
                                    }
                                }
                                var mstTmp = Spread.Cells[i - 1, cMST - 1].Text.Trim();
                                var key = mstTmp.IndexOf(".") < 0;
                                // Re-applies the AP value captured before processing only if the
                                // key has no dot, was captured, and AP is now unticked. For
                                // example, a tick cleared during CellChange_2 is put back.
                                // CellChange_2 on AP then runs for every group's first row either
                                // way.
                                if (key && listKeyHDDaNhap.ContainsKey(mstTmp) && Convert.ToBoolean(Spread.Cells[i - 1, cLanThu2 - 1].Value) == false)
                                {
                                    Spread.Cells[i - 1, cLanThu2 - 1].Value = listKeyHDDaNhap[mstTmp];
                                }
                                CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, i, cLanThu2);
                            }
                        }
                    }

                    // Both totals read the final grouping and write to sheet 0 through the ct23
                    // and ct24 cells found above.
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], Spread, PeriodInfo, cellDoanhThuNhapThue, dicCacHangCungHopDong, cDoanhThu, cDoanhThu23, cDoanhThuTinhThue, cThueTNCN, cHopDong);
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], Spread, PeriodInfo, cellThuNhapCT, dicCacHangCungHopDong, cDoanhThu, cTongThuNhap, cDoanhThuTinhThue, cThueTNCN, cHopDong);
                }

                if (winFpSpread.ActiveSheetIndex == 3 || winFpSpread.ActiveSheetIndex == 4 || winFpSpread.ActiveSheetIndex == 5)
                {
                    // Passes the stored _ToKhaiInfo field, so indicator 25 depends on that field
                    // rather than on this method's ToKhaiInfo argument.
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so cells already changed before the failure
                // stay as they are.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        #endregion

        #region HTKKEvent

        /// <summary>
        /// Reacts to a button click at zero-based idxRow and idxCol, which are compared to
        /// one-based row and column numbers by adding one. It always works on sheet 2, whatever
        /// sheet is active.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol, Dictionary<string, int> DicSheet)
        {
            try
            {
                int MyActiveSheetIndex = winFpSpread.ActiveSheetIndex;
                // The click at zero-based row 7, column 1 opens the listing workbook. Processing
                // then continues as for any other click.
                if (idxRow == 7 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("BangKe_01_2_TTS_TT40.xls");
                }

                var Spread = winFpSpread.Sheets[2];
                var SheetInfo = ToKhaiInfo.SheetInfos[2];

                // Here cMST means column AI, while the row key is read from column B through
                // cMST2.
                int cMST = HTKKFile.ColumnLettersToIndex("AI");
                int cHopDong = HTKKFile.ColumnLettersToIndex("E");
                int cMST2 = HTKKFile.ColumnLettersToIndex("B");
                int cMaHangHoa = HTKKFile.ColumnLettersToIndex("J");

                int cDoanhThu23 = HTKKFile.ColumnLettersToIndex("AB");
                int cThueTNCN23 = HTKKFile.ColumnLettersToIndex("AC");

                int cDoanhThu24 = HTKKFile.ColumnLettersToIndex("AM");
                int cThueTNCN24 = HTKKFile.ColumnLettersToIndex("AO");

                int cColCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AP");
                int cColTTHD = HTKKFile.ColumnLettersToIndex("AQ");

                string maHopDong = "";
                if (string.IsNullOrEmpty(maHopDong)) maHopDong = Spread.Cells[(int)idxRow, cHopDong - 1].Text.Trim();
                string mST = Spread.Cells[(int)idxRow, cMST2 - 1].Text.Trim();
                // Only the part before the first dot is used as the group key: both "3.1" and "3"
                // give "3".
                var arrMST = mST.Split('.');
                var mSTValue = arrMST[0];
                var dicCacHangCungHopDong = LayCacHangCungHopDong(Spread, SheetInfo, cMST2);
                // If the key has no group, the method returns before the row height is adjusted.
                if (!dicCacHangCungHopDong.ContainsKey(mSTValue))
                {
                    return;
                }
                var firstIndex = dicCacHangCungHopDong[mSTValue][0];
                // Example: a group with rows [12, 13, 14] and a click at idxRow 11, idxCol 41
                // matches both its first row and column AP (42), so the whole group is handled.
                if (firstIndex == idxRow + 1 && idxCol + 1 == cColCaNhanPhaiNopThue)
                {
                    CaNhanPhaiNopThueNeuTichHD(Spread, dicCacHangCungHopDong[mSTValue],
                        cHopDong, cMST2, cColCaNhanPhaiNopThue, cThueTNCN24,
                        cMST, cDoanhThu23, cThueTNCN23
                        );
                }
                // Any row clicked in AP, first row or child row, is checked on its own as well.
                if (idxCol + 1 == cColCaNhanPhaiNopThue) CheckDongConCaNhanPhaiNopThue(Spread, cMST2, (int)idxRow + 1, cColCaNhanPhaiNopThue, cMST, cDoanhThu23, cThueTNCN23, cThueTNCN24);

                var dicTruTheoTHTinhThue = new Dictionary<string, List<int>>();

                // The lookup runs only for AP clicks. Otherwise the empty dictionary skips the
                // revenue step below.
                if (idxCol + 1 == cColCaNhanPhaiNopThue) dicTruTheoTHTinhThue = TimHopDongCungMSTCungNam(Spread, SheetInfo.Tables[0], (int)idxRow + 1, cMST2, cMaHangHoa, dicCacHangCungHopDong);
                if (dicTruTheoTHTinhThue.Count > 0 && idxCol + 1 == cColCaNhanPhaiNopThue)
                {
                    DoanhThuTinhTheTrongKy(Spread, dicTruTheoTHTinhThue,
                       cHopDong, cMST2, cColCaNhanPhaiNopThue, cColTTHD, cDoanhThu24,
                        cDoanhThu23, cThueTNCN23);
                }
                if (idxCol + 1 == cColCaNhanPhaiNopThue) CheckChiTieu23BoTichDongHD(Spread, dicCacHangCungHopDong[mSTValue], cColCaNhanPhaiNopThue);
                // Applied to the clicked row on every click that has a matching group.
                GeneralFunctions.SetRowHeight(Spread, (int)idxRow + 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other handlers here, the error is logged and then rethrown to the
                // caller.
                throw ex;
            }
        }

        /// <summary>
        /// Writes indicator 25 into U_212 on sheet 0 by copying the row-212 value that matches the
        /// appendix sheets present. A null ToKhaiInfo, or SheetInfos with fewer than six entries,
        /// throws; the error is only logged and U_212 stays unchanged.
        /// </summary>
        public void TinhChiTieu25_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int[] cellKhaiBoSungNghiaVuBoSung = GeneralFunctions.ArrayCellId("U_212");
                int[] cellPhanThue_01_3_U18 = GeneralFunctions.ArrayCellId("AG_212");
                int[] cellPhanThue_01_4_U18 = GeneralFunctions.ArrayCellId("AH_212");
                int[] cellPhanThue_01_5_U18 = GeneralFunctions.ArrayCellId("AJ_212");
                int[] cellPhanThue_01_3_4_5_U18 = GeneralFunctions.ArrayCellId("AI_212");
                SheetView spreadViewer = winFpSpread.Sheets[0];
                // Exactly one of sheets 3, 4, 5 present selects AG, AH or AJ respectively. None
                // present, or two or more, falls to the combined AI cell.
                if (ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[4] == null && ToKhaiInfo.SheetInfos[5] == null)
                {
                    spreadViewer.Cells[cellKhaiBoSungNghiaVuBoSung[1], cellKhaiBoSungNghiaVuBoSung[0]].Value =
                        spreadViewer.Cells[cellPhanThue_01_3_U18[1], cellPhanThue_01_3_U18[0]].Value;

                }
                else if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] != null && ToKhaiInfo.SheetInfos[5] == null)
                {
                    spreadViewer.Cells[cellKhaiBoSungNghiaVuBoSung[1], cellKhaiBoSungNghiaVuBoSung[0]].Value =
                        spreadViewer.Cells[cellPhanThue_01_4_U18[1], cellPhanThue_01_4_U18[0]].Value;
                }
                else if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] == null && ToKhaiInfo.SheetInfos[5] != null)
                {
                    spreadViewer.Cells[cellKhaiBoSungNghiaVuBoSung[1], cellKhaiBoSungNghiaVuBoSung[0]].Value =
                        spreadViewer.Cells[cellPhanThue_01_5_U18[1], cellPhanThue_01_5_U18[0]].Value;
                }
                else
                {
                    spreadViewer.Cells[cellKhaiBoSungNghiaVuBoSung[1], cellKhaiBoSungNghiaVuBoSung[0]].Value =
                        spreadViewer.Cells[cellPhanThue_01_3_4_5_U18[1], cellPhanThue_01_3_4_5_U18[0]].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Writes indicator 26 by copying AG_213 into U_213 on sheet 0, whichever appendix sheets
        /// are present.
        /// </summary>
        public void TinhChiTieu26_TK(FpSpread winFpSpread)
        {
            try
            {
                int[] cellKhaiBoSungNghiaVuBoSung = GeneralFunctions.ArrayCellId("U_213");
                int[] cellPhanThue_01_3_U18 = GeneralFunctions.ArrayCellId("AG_213");
                SheetView spreadViewer = winFpSpread.Sheets[0];
                spreadViewer.Cells[cellKhaiBoSungNghiaVuBoSung[1], cellKhaiBoSungNghiaVuBoSung[0]].Value =
                        spreadViewer.Cells[cellPhanThue_01_3_U18[1], cellPhanThue_01_3_U18[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Recomputes indicators 25 and 26 with the stored _ToKhaiInfo and ignores its own
        /// parameters. It returns true even when either step fails, because both steps log their
        /// errors internally.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);

            TinhChiTieu26_TK(winFpSpread);

            return true;
        }

        #endregion


    }
}
