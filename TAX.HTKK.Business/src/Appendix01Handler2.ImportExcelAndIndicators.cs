/*
 * Finishes an Excel import into the contract detail sheet (sheet index 2), handles button clicks
 * on that sheet, and copies indicators 25 and 26 on the first sheet. After an import, rows are
 * renumbered and grouped by the contract key in column B. Each row's edits are replayed through
 * CellChange_2 so derived cells recompute, then each group is normalised and the period totals are
 * written to the ct23 and ct24 cells of sheet 0. Column indexes from ColumnLettersToIndex and row
 * numbers in group lists are one-based, while SheetView cells are zero-based, hence the recurring
 * "- 1". Errors are logged, and some methods rethrow them.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        #region import_tax_code_excel

        /// <summary>
        /// Post-import pass: it renumbers, replays edits so formulas recompute, fills blanks and
        /// restores ticks per contract group, then totals revenue. It only does work when the
        /// active sheet is 2, 3, 4 or 5.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    // The flag is set here and is not reset anywhere in this method.
                    _nhapTuExcel = true;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                    SheetView sheetView = winFpSpread.Sheets[2];
                    HTKKCMCTableInfo tableSheet1_1 = sheetInfo.Tables[0];
                    // startingRow is one-based, because reads below subtract 1. Example: with
                    // startingRow 10 and fromRow 3, the loop reads zero-based rows 11, 10 and 9,
                    // which are sheet rows 12 down to 10.
                    int startingRow = tableSheet1_1.Location.DataLocationTemplateRowStart;
                    int fromRow = tableSheet1_1.RowsValues.Count;

                    // Each letter maps to a one-based column index, so every cell access uses idx
                    // - 1.
                    int idxHD = HTKKFile.ColumnLettersToIndex("B");
                    int idxBDHD = HTKKFile.ColumnLettersToIndex("F");
                    int idxLHHD = HTKKFile.ColumnLettersToIndex("E");
                    int idxtinhthue = HTKKFile.ColumnLettersToIndex("D");

                    int idxCQT = HTKKFile.ColumnLettersToIndex("AU");
                    int idxdtgtTungLan = HTKKFile.ColumnLettersToIndex("AI");
                    int idxdtttDoanhChuyen = HTKKFile.ColumnLettersToIndex("AJ");
                    int idxdtttKyThanhToan = HTKKFile.ColumnLettersToIndex("AK");
                    int idxSTT = HTKKFile.ColumnLettersToIndex("AE");
                    int idxCN_KCH = HTKKFile.ColumnLettersToIndex("AL");
                    int idxCNPNT = HTKKFile.ColumnLettersToIndex("AP");
                    int idxDTCTTinhThue = HTKKFile.ColumnLettersToIndex("AB");
                    int idxDTCTT = HTKKFile.ColumnLettersToIndex("AC");
                    int idxDTGT = HTKKFile.ColumnLettersToIndex("AM");
                    int idxDTTT = HTKKFile.ColumnLettersToIndex("AQ");

                    string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                    string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                    // Find yields null when no static cell has that path, and that value is passed
                    // on to the totals methods as is.
                    var cellCt24ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt24ToKhai));
                    var cellCt23ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt23ToKhai));

                    // Renumbering runs first, so the grouping below sees the updated column B
                    // values.
                    TinhLaiSTT(sheetView, sheetInfo, idxHD, idxLHHD);


                    Dictionary<string, List<int>> dicRowsCungHD = LayCacHangCungHopDong(sheetView, sheetInfo, idxHD);
                    Dictionary<string, bool> dicCheckTick = new Dictionary<string, bool>();
                    // Iterating backwards means the first tick recorded for a key comes from the
                    // bottom-most row with that key; later duplicates are ignored by the
                    // ContainsKey check.
                    for (int row = fromRow - 1; row >= 0; row--)
                    {
                        string vHD1 = sheetView.Cells[startingRow + row - 1, idxHD - 1].Text.Trim();
                        // Text with a dot, such as "3.1", is a sub-row of contract "3"
                        // (ButtonClick_2 splits on the dot the same way); only rows without a dot
                        // have their AP tick remembered.
                        if (vHD1.IndexOf(".") < 0)
                        {
                            if (!dicCheckTick.ContainsKey(vHD1))
                                dicCheckTick.Add(vHD1, Convert.ToBoolean(sheetView.Cells[startingRow + row - 1, idxCNPNT - 1].Value));
                        }
                        // CellChange_2 is given the one-based row startingRow + row, not
                        // the zero-based index used for the cell read above. Columns F and then AU
                        // are replayed as if the user had edited them, so the dependent cells
                        // recompute after import.
                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, startingRow + row, idxBDHD);
                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, startingRow + row, idxCQT);

                    }
                    // Grouping is rebuilt because the replayed edits can change column B and the
                    // rows themselves.
                    dicRowsCungHD = LayCacHangCungHopDong(sheetView, sheetInfo, idxHD);

                    if (dicRowsCungHD.Count > 0)
                    {
                        foreach (var dic in dicRowsCungHD)
                        {
                            if (dicRowsCungHD.ContainsKey(dic.Key))
                            {
                                // The first row in each group's list is taken as the group's lead
                                // row; it is a one-based row number.
                                int idxRow = dicRowsCungHD[dic.Key][0];
                                string valueCNThuocDSKCHD = sheetView.Cells[idxRow - 1, idxCN_KCH - 1].Text.Trim();
                                // Only when column AL reads exactly "0" are the blank cells in AI,
                                // AJ and AK of every row in the group set to 0, with the AE change
                                // replayed for each row.
                                if (valueCNThuocDSKCHD == "0")
                                {
                                    foreach (int r in dicRowsCungHD[dic.Key])
                                    {
                                        if (sheetView.Cells[r - 1, idxdtgtTungLan - 1].Text.Trim() == "")
                                            sheetView.Cells[r - 1, idxdtgtTungLan - 1].Value = 0;
                                        if (sheetView.Cells[r - 1, idxdtttDoanhChuyen - 1].Text.Trim() == "")
                                            sheetView.Cells[r - 1, idxdtttDoanhChuyen - 1].Value = 0;
                                        if (sheetView.Cells[r - 1, idxdtttKyThanhToan - 1].Text.Trim() == "")
                                            sheetView.Cells[r - 1, idxdtttKyThanhToan - 1].Value = 0;
                                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, r, idxSTT);
                                    }
                                }


                                string vHD = sheetView.Cells[idxRow - 1, idxHD - 1].Text.Trim();
                                if (vHD.IndexOf(".") < 0)
                                {
                                    // A tick is only ever restored, never cleared: it is written
                                    // back when the key was recorded and the cell now reads false.
                                    // Convert.ToBoolean on a null value gives false, so an empty
                                    // cell counts as unticked.
                                    if (dicCheckTick.ContainsKey(vHD) && !Convert.ToBoolean(sheetView.Cells[idxRow - 1, idxCNPNT - 1].Value))
                                    {
                                        sheetView.Cells[idxRow - 1, idxCNPNT - 1].Value = dicCheckTick[vHD];
                                    }

                                }



                                // The AP change is replayed for every group's lead row, whether or
                                // not its tick was restored.
                                CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, idxRow, idxCNPNT);
                            }
                        }
                    }



                    // Totals run last so they see the zero-filled cells and restored ticks; ct23
                    // and ct24 are filled from the same groups with different revenue columns.
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheetView, PeriodInfo, cellCt23ToKhai, dicRowsCungHD, idxdtgtTungLan, idxDTGT, idxDTCTTinhThue, idxDTCTT, idxLHHD);
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheetView, PeriodInfo, cellCt24ToKhai, dicRowsCungHD, idxdtgtTungLan, idxDTTT, idxDTCTTinhThue, idxDTCTT, idxLHHD);
                }

                // Indicators 25 and 26 read from the instance field _ToKhaiInfo, not the
                // ToKhaiInfo argument.
                if (winFpSpread.ActiveSheetIndex == 3 || winFpSpread.ActiveSheetIndex == 4 || winFpSpread.ActiveSheetIndex == 5)
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so any cells already changed stay
                // changed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        /// <summary>
        /// idxRow and idxCol arrive zero-based, so comparisons with one-based column indexes add 1.
        /// Example: if AP maps to 42, a click at zero-based column 41 matches.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol, Dictionary<string, int> DicSheet)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                // The zero-based cell at row 7, column 1 opens the listing file whatever the
                // active sheet; processing then continues on sheet 2.
                if (idxRow == 7 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("BangKe_01_2_TTS_TT40.xls");
                }
                // The work below always targets sheet 2, independent of activeSheetIndex.
                SheetView sheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

                int idxAI = HTKKFile.ColumnLettersToIndex("AI");
                int idxLHHD = HTKKFile.ColumnLettersToIndex("E");
                int idxHD = HTKKFile.ColumnLettersToIndex("B");
                int idxDHNoiDung = HTKKFile.ColumnLettersToIndex("J");

                int idxAB = HTKKFile.ColumnLettersToIndex("AB");
                int idxAC = HTKKFile.ColumnLettersToIndex("AC");
                int idxAM = HTKKFile.ColumnLettersToIndex("AM");
                int idxAO = HTKKFile.ColumnLettersToIndex("AO");
                int idxAP = HTKKFile.ColumnLettersToIndex("AP");
                int idxAQ = HTKKFile.ColumnLettersToIndex("AQ");

                string vLoaiHD = "";
                if (string.IsNullOrEmpty(vLoaiHD)) vLoaiHD = sheetView.Cells[(int)idxRow, idxLHHD - 1].Text.Trim();

                string valHD = sheetView.Cells[(int)idxRow, idxHD - 1].Text.Trim();
                // The key is the text before the first dot, so "3.2" gives "3" and "3" gives "3".
                string[] dataSplit = valHD.Split('.');
                string keyHD = dataSplit[0];

                Dictionary<string, List<int>> dicRowsCungHD = LayCacHangCungHopDong(sheetView, sheetInfo, idxHD);


                // Clicks on rows whose key is absent from the grouping end here, without the row
                // height update at the end.
                if (!dicRowsCungHD.ContainsKey(keyHD)) return;
                int idxRowParent = dicRowsCungHD[keyHD][0];

                // The whole group is processed only when the clicked zero-based row plus 1 equals
                // the group's one-based lead row and the column is AP.
                if (idxRowParent == (int)idxRow + 1 && idxCol + 1 == idxAP)
                {
                    CaNhanPhaiNopThueNeuTichHD(sheetView, dicRowsCungHD[keyHD], idxLHHD, idxHD, idxAP, idxAO, idxAI, idxAB, idxAC);
                }

                if (idxCol + 1 == idxAP)
                {
                    // For an AP click, this runs on the clicked row whether or not it is the lead
                    // row.
                    CheckDongConCaNhanPhaiNopThue(sheetView, idxHD, (int)idxRow + 1, idxAP, idxAI, idxAB, idxAC, idxAO);
                }

                Dictionary<string, List<int>> dicDoanhThuTinhTheTrongKy = new Dictionary<string, List<int>>();
                HTKKCMCTableInfo tableSheet1_1 = sheetInfo.Tables[0];
                // Contracts matching on the J column content are looked up only for AP clicks;
                // otherwise the dictionary stays empty and the revenue step is skipped.
                if (idxCol + 1 == idxAP)
                    dicDoanhThuTinhTheTrongKy = TimHopDongCungMSTCungNam(sheetView, tableSheet1_1, (int)idxRow + 1, idxHD, idxDHNoiDung, dicRowsCungHD);

                if (dicDoanhThuTinhTheTrongKy.Count > 0 && idxCol + 1 == idxAP)
                {
                    DoanhThuTinhTheTrongKy(sheetView, dicDoanhThuTinhTheTrongKy, idxLHHD, idxHD, idxAP, idxAQ, idxAM, idxAB, idxAC);
                }

                if (idxCol + 1 == idxAP)
                {
                    CheckChiTieu23BoTichDongHD(sheetView, dicRowsCungHD[keyHD], idxAP);
                }

                // SetRowHeight receives the one-based row number.
                GeneralFunctions.SetRowHeight(sheetView, (int)idxRow + 1);
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, unlike FinishImportExcel.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region filling_data_to_desTable(dictionaries)

        /// <summary>
        /// Each dictionary starts empty for every handler instance; entries are added elsewhere in
        /// this class.
        /// </summary>
        private Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();
        private Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();
        private Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
        private Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();
        private Dictionary<string, string> dicHDXoa = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMPhuongXaTheoCQT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMPhuongXaTheoCQTTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMQuocTich = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicQuocTichTmp = new Dictionary<string, string>();

        #endregion
        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        private HTKKCMCTTinChungInfo _TTinChung = null;
        /// <summary>
        /// -1 lies outside any valid row index.
        /// </summary>
        private long _iRowClick = -1;

        /// <summary>
        /// MA_HOP_DONG and MA_HOP_DONG_KHAI_LAN_DAU share the code "01", so a cell holding "01"
        /// matches either.
        /// </summary>
        private string MA_HOP_DONG = "01";
        private string MA_KY_THANH_TOAN = "02";
        private string MA_KY_THANH_TOAN_CUOI_CUNG = "03";
        private string MA_TRA_TIEN_CHO_CA_HD = "04";
        private string MA_HOP_DONG_KHAI_LAN_DAU = "01";
        private bool _nhapTuExcel = false;

        /// <summary>
        /// ArrayCellId results are indexed as [column, row], as the cell writes in TinhChiTieu25_TK
        /// show.
        /// </summary>
        private int[] khaiTheoPLuatDanSu = GeneralFunctions.ArrayCellId("Q_10");
        private int[] khaiTheoPLuatDanThue = GeneralFunctions.ArrayCellId("Q_12");
        private int[] cellCoPhuLuc_01_3 = GeneralFunctions.ArrayCellId("AG_42");
        private int[] cellCoPhuLuc_01_4 = GeneralFunctions.ArrayCellId("AH_42");
        private int[] cellCoPhuLuc_01_5 = GeneralFunctions.ArrayCellId("AI_42");

        #region tính_chỉ_tiêu_26

        private string _valueMstOld = "";
        /// <summary>
        /// The message file is loaded through a relative path when the handler is constructed.
        /// </summary>
        private XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");

        /// <summary>
        /// The three arguments are ignored, and the _ToKhaiInfo field must already be set. The
        /// method always returns true, because both indicator methods log their own exceptions.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
            TinhChiTieu26_TK(winFpSpread);
            return true;
        }
        /// <summary>
        /// Tính chỉ tiêu 25
        /// </summary>
        public void TinhChiTieu25_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // All five cells lie on row 212 of sheet 0; the value of one source cell is copied
                // into U_212.
                int[] ctieu25 = (GeneralFunctions.ArrayCellId("U_212"));
                int[] cl26 = (GeneralFunctions.ArrayCellId("AG_212"));
                int[] oto = (GeneralFunctions.ArrayCellId("AH_212"));
                int[] xmttt = (GeneralFunctions.ArrayCellId("AJ_212"));
                int[] nlxdt = (GeneralFunctions.ArrayCellId("AI_212"));

                var sheetInfo = winFpSpread.Sheets[0];
                // The source depends on which of SheetInfos 3, 4 and 5 are non-null. If only 3 is
                // present, AG is used; if only 4, AH; if only 5, AJ. Any other mix, such as 3 and
                // 4 both present or none present, falls to AI. If fewer than six sheet infos
                // exist, the index throws and the error is logged.
                if (ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[4] == null && ToKhaiInfo.SheetInfos[5] == null)
                {
                    sheetInfo.Cells[ctieu25[1], ctieu25[0]].Value = sheetInfo.Cells[cl26[1], cl26[0]].Value;
                }
                else if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] != null && ToKhaiInfo.SheetInfos[5] == null)
                {
                    sheetInfo.Cells[ctieu25[1], ctieu25[0]].Value = sheetInfo.Cells[oto[1], oto[0]].Value;

                }
                else if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] == null && ToKhaiInfo.SheetInfos[5] != null)
                {
                    sheetInfo.Cells[ctieu25[1], ctieu25[0]].Value = sheetInfo.Cells[xmttt[1], xmttt[0]].Value;

                }
                else
                {
                    sheetInfo.Cells[ctieu25[1], ctieu25[0]].Value = sheetInfo.Cells[nlxdt[1], nlxdt[0]].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Tính chỉ tiêu 26
        /// </summary>
        public void TinhChiTieu26_TK(FpSpread winFpSpread)
        {
            try
            {
                // Despite its name, ctieu25 here is indicator 26's target cell U_213, which
                // receives the value of AG_213.
                int[] ctieu25 = (GeneralFunctions.ArrayCellId("U_213"));
                int[] gtgttt = (GeneralFunctions.ArrayCellId("AG_213"));

                var sheetInfo = winFpSpread.Sheets[0];
                sheetInfo.Cells[ctieu25[1], ctieu25[0]].Value = sheetInfo.Cells[gtgttt[1], gtgttt[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        /// <summary>
        /// PeriodInfo is unused. FillDataMstCu does the work on the node passed in, and failures
        /// are logged and rethrown.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
