/*
 * Drives a four-sheet FarPoint spread form. AutoBindData_0 fills the period cells on sheet 0 and
 * shows one of two row blocks, depending on whether PeriodInfo.DoanhNghiepHoatDongLienTuc equals
 * "LT", and ExportXML_0 writes the matching pair of flags and the signing date into the export
 * XML. On each sheet, clicks on two fixed cells are handled: B_24 locks or unlocks column U
 * through lockUnlockCotThuyetMinh, and B_22 either zeroes column W or fills it from the prior
 * period's saved data file, through getSoKyTruoc and getPathDataFileOld. CellChange_0 keeps two
 * total rows on sheet 0 in step with their parts, and the Validate_n methods colour each sheet's
 * tab from a warning-level map. The instance fields hold the row ranges and column indices the
 * sheets share, and every method except lockUnlockCotThuyetMinh catches its exceptions and passes
 * them to HTKKFile.Log instead of throwing.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Shown code never writes the fields below after construction, and every method takes the
    /// spread and form data as arguments, so calls can come in any order on one instance.
    /// </summary>
    public class FinancialStatementSheet
    {
        #region variables
        /// <summary>
        /// Row bounds are 1-based template row numbers. They are compared inclusively with
        /// CellTemplate.RowIndex and reduced by one before they index SheetView rows.
        /// </summary>
        int rowStart_Tk = 50; // Sheet Bang can doi ke toan
        /// <summary>
        /// Rows 50 to 259 and 260 to 372 form two adjoining blocks with no overlap, and
        /// AutoBindData_0 shows exactly the block chosen by the "LT" flag for rows that carry
        /// static cells.
        /// </summary>
        int rowEnd_HDLL_Tk = 259; // Sheet Bang can doi ke toan
        int rowStart_HDKLL_Tk = 260; // Sheet Bang can doi ke toan
        /// <summary>
        /// rowStart_Tk to rowEnd_Tk spans both blocks, so ButtonClick_0 locks and copies across the
        /// whole range of sheet 0 whichever block is visible.
        /// </summary>
        int rowEnd_Tk = 372; // Sheet Bang can doi ke toan
        /// <summary>
        /// Each PL01 pair bounds the rows that ButtonClick_1, ButtonClick_2 and ButtonClick_3 pass
        /// to lockUnlockCotThuyetMinh and getSoKyTruoc for sheets 1, 2 and 3 respectively.
        /// </summary>
        int rowStart_PL01_1 = 52; // Sheet Phu luc Ket qua kinh doanh
        int rowEnd_PL01_1 = 84; // Sheet Phu luc Ket qua kinh doanh
        int rowStart_PL01_2 = 52; // Sheet Phu luc Luu chuyen tien te truc tiep
        int rowEnd_PL01_2 = 108; // Sheet Phu luc Luu chuyen tien te truc tiep
        int rowStart_PL01_3 = 53; // Sheet Phu luc Luu chuyen tien te gian tiep
        int rowEnd_PL01_3 = 128; // Sheet Phu luc Luu chuyen tien te gian tiep
        /// <summary>
        /// Column indices from ColumnLettersToIndex are compared directly with
        /// CellTemplate.ColIndex and with the change handler's iCol, then reduced by one to address
        /// the view, so they follow the same 1-based convention as the template.
        /// </summary>
        int colThuyetMinh = HTKKFile.ColumnLettersToIndex("U"); // column lock thuyet minh
        /// <summary>
        /// CellChange_0 recalculates its totals only when the edited column equals one of these two
        /// indices.
        /// </summary>
        int colCuoiNam_TK = HTKKFile.ColumnLettersToIndex("V"); // column cuoi nam Tk
        int colDauNam_TK = HTKKFile.ColumnLettersToIndex("W"); // column dao nam Tk
        int colNamNay_Pl = HTKKFile.ColumnLettersToIndex("V"); //column nam nay Pl
        int colNamTruoc_Pl = HTKKFile.ColumnLettersToIndex("W"); //column nam truoc Pl
        /// <summary>
        /// ArrayCellId results are read with [1] as the row and [0] as the column when indexing
        /// view cells. These three cells receive the start date, the end date and a 1/0 flag in
        /// AutoBindData_0.
        /// </summary>
        int[] cellTuNgay = GeneralFunctions.ArrayCellId("AB_9");
        int[] cellDenNgay = GeneralFunctions.ArrayCellId("AC_9");
        int[] cellLienTucKhongLienTuc = GeneralFunctions.ArrayCellId("AD_9");
        /// <summary>
        /// B_26 and B_28 always get opposite "true"/"false" strings, so after binding exactly one
        /// of them reads "true".
        /// </summary>
        int[] cellHDLienTuc = GeneralFunctions.ArrayCellId("B_26");
        int[] cellHDKhongLienTuc = GeneralFunctions.ArrayCellId("B_28");
        #endregion

        #region Export XML
        /// <summary>
        /// Export XML  at Sheet 00
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            // If an XPath here matches nothing, SelectSingleNode returns null and the assignment
            // throws. The catch logs it, and the assignments after the failing one are skipped.
            try
            {
                #region Luu vào tờ khai Show tại mục 5.2
                // Only the exact string "LT" takes this branch. Null, empty or any other code
                // falls to the else branch and is exported as not continuous.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    // Dành cho mẫu Giải trình
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/BCTHTC_HoatDongLienTuc/ngayLap").InnerText;
                    // The two flags are written as complementary lowercase strings, so the
                    // exported XML never has both set to "true".
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "true";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "false";
                }
                else
                {
                    // In both branches the signing date is copied from the same
                    // BCTHTC_HoatDongLienTuc/ngayLap node, so that node must be present even when
                    // the flag is not "LT".
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/BCTHTC_HoatDongLienTuc/ngayLap").InnerText;
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "false";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "true";
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Export XML  at Sheet 01
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Export XML  at Sheet 02
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Export XML  at Sheet 03
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion
        #region Import XML - excel
        #region set data XML
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        #endregion
        #region Auto bind data spread
        /// <summary>
        /// Bind data to spread at sheet 00
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Bind tat ca cac row tren spread sheet 0
                // Both the sheet info and the view are taken at index 0, so ToKhaiInfo.SheetInfos
                // must list sheets in the same order as winFpSpread.Sheets.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView view = winFpSpread.Sheets[0];
                // Mẫu thuyết minh số B03-DNN
                // Tie dữ liệu Từ ngày - Đến ngày
                view.Cells[cellTuNgay[1], cellTuNgay[0]].Text = PeriodInfo.TuNgay;
                view.Cells[cellDenNgay[1], cellDenNgay[0]].Text = PeriodInfo.DenNgay;
                // The period flag is written in three places: AD_9 gets "1" for "LT" and "0"
                // otherwise, and B_26/B_28 get opposite boolean strings from the same test.
                view.Cells[cellLienTucKhongLienTuc[1], cellLienTucKhongLienTuc[0]].Text = PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT" ? "1" : "0";
                view.Cells[cellHDLienTuc[1], cellHDLienTuc[0]].Text = PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT" ? "true" : "false";
                view.Cells[cellHDKhongLienTuc[1], cellHDKhongLienTuc[0]].Text = PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT" ? "false" : "true";
                // Visibility follows StaticCells rather than a loop over row numbers. A row in
                // either block is shown or hidden only if at least one static cell sits on it, and
                // rows without one keep whatever visibility they had.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    foreach (HTKKCMCCellInfo sCell in sheetInfo.StaticCells)
                    {
                        HTKKCMCCellInfo item = sCell;
                        // Trace: a static cell with RowIndex 120 lies in 50..259, so view row 119
                        // is shown. The header rows at view indexes 49 and 50 (template rows 50
                        // and 51) are set visible again for every matching cell, which is harmless
                        // but repeated.
                        if (item.CellTemplate.RowIndex >= rowStart_Tk && item.CellTemplate.RowIndex <= rowEnd_HDLL_Tk)
                        {
                            view.Rows[item.CellTemplate.RowIndex - 1].Visible = true;

                            // chi block row header khi row phu thuoc sheet1 hien /an
                            view.Rows[rowStart_Tk - 1].Visible = true;
                            view.Rows[rowStart_Tk].Visible = true;
                        }
                        // Because the two ranges adjoin without overlap, a cell passes at most one
                        // of these two tests.
                        if (item.CellTemplate.RowIndex >= rowStart_HDKLL_Tk && item.CellTemplate.RowIndex <= rowEnd_Tk)
                        {
                            // View indexes 259 and 260 are the first two template rows of the
                            // second block, hidden together with it just as the first block's
                            // header rows are shown with it.
                            view.Rows[item.CellTemplate.RowIndex - 1].Visible = false;
                            view.Rows[rowStart_HDKLL_Tk - 1].Visible = false;
                            view.Rows[rowStart_HDKLL_Tk].Visible = false;
                        }

                    }
                }
                else
                {
                    // Mirror of the branch above, taken for any value other than "LT": the first
                    // block and its header rows are hidden, and the second block and its header
                    // rows are shown.
                    foreach (HTKKCMCCellInfo sCell in sheetInfo.StaticCells)
                    {
                        HTKKCMCCellInfo item = sCell;
                        if (item.CellTemplate.RowIndex >= rowStart_Tk && item.CellTemplate.RowIndex <= rowEnd_HDLL_Tk)
                        {
                            view.Rows[item.CellTemplate.RowIndex - 1].Visible = false;
                            view.Rows[rowStart_Tk - 1].Visible = false;
                            view.Rows[rowStart_Tk].Visible = false;
                        }
                        if (item.CellTemplate.RowIndex >= rowStart_HDKLL_Tk && item.CellTemplate.RowIndex <= rowEnd_Tk)
                        {
                            view.Rows[item.CellTemplate.RowIndex - 1].Visible = true;
                            view.Rows[rowStart_HDKLL_Tk - 1].Visible = true;
                            view.Rows[rowStart_HDKLL_Tk].Visible = true;
                        }

                    }
                }

                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Bind data to spread at sheet 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }

        }

        /// <summary>
        /// Bind data to spread at sheet 02
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }

        }

        /// <summary>
        /// Bind data to spread at sheet 03
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }

        }
        #endregion

        #endregion

        #region Method excel spread
        /// <summary>
        /// Validate bắt lỗi tờ khai tổng hợp
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Runs the four per-sheet checks in sheet order with the same levelWarning map.
                // Each Validate_n catches and logs its own exceptions, so a failure on one sheet
                // does not stop the later sheets from being coloured.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // true is returned whenever control gets here. false comes only from an exception
                // caught by this method's own handler.
                return true;
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); return false; }
        }

        /// <summary>
        /// Validate file excel sheet 00
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIndex = 0;
                SheetView sView = winFpSpread.Sheets[sheetIndex];

                // Bắt lỗi màu cho TabStrip
                int leveltemp = 0;
                // levelWarning is keyed by sheet index. TryGetValue leaves leveltemp at 0 when the
                // key is missing, which lands in the white branch.
                levelWarning.TryGetValue(0, out leveltemp);
                // Example: a map holding {0: 2} turns tab 0 pink and {0: 1} turns it yellow, while
                // {0: 3} or no entry at all sets it back to white, so a cleared level also clears
                // an earlier colour.
                if (leveltemp == 2) // Error
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (leveltemp == 1) // warning
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else // reset lại màu khi leveltemp != warning hoặc error
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Validate file excel sheet 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region  Màu bắt lỗi TabStrip
                int sheetIndex = 1;

                // Bắt lỗi màu cho TabStrip
                int leveltemp = 0;
                // Same colour rule as Validate_0, but with sheetIndex 1 used for both the map
                // lookup and the TabStrip entry, so the key and the tab always match.
                levelWarning.TryGetValue(sheetIndex, out leveltemp);
                if (leveltemp == 2) // Error
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (leveltemp == 1) // warning
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else // reset lại màu khi leveltemp != warning hoặc error
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Validate file excel sheet 02
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region  Màu bắt lỗi TabStrip
                int sheetIndex = 2;

                // Bắt lỗi màu cho TabStrip
                int leveltemp = 0;
                // Same colour rule, keyed and applied at sheet index 2.
                levelWarning.TryGetValue(sheetIndex, out leveltemp);
                if (leveltemp == 2) // Error
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (leveltemp == 1) // warning
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else // reset lại màu khi leveltemp != warning hoặc error
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Validate file excel sheet 03
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region  Màu bắt lỗi TabStrip
                int sheetIndex = 3;

                // Bắt lỗi màu cho TabStrip
                int leveltemp = 0;
                // Same colour rule, keyed and applied at sheet index 3.
                levelWarning.TryGetValue(sheetIndex, out leveltemp);
                if (leveltemp == 2) // Error
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (leveltemp == 1) // warning
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else // reset lại màu khi leveltemp != warning hoặc error
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
                #endregion

            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Xử lý sự kiện khi click button ở sheet0
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int sheetIndex = 0;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfos = ToKhaiInfo.SheetInfos[sheetIndex];

                #region
                //checkbox thuyết minh
                int[] cellThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                // The handler receives every click on the sheet and acts only when idxRow and
                // idxCol equal the cell position exactly. The ArrayCellId entries are compared
                // without any offset.
                if (idxRow == cellThuyetMinh[1] && idxCol == cellThuyetMinh[0])
                {
                    // Convert.ToBoolean turns a null cell value into false, so an empty checkbox
                    // counts as unticked.
                    bool checkedTm = Convert.ToBoolean(sView.Cells[cellThuyetMinh[1], cellThuyetMinh[0]].Value);
                    // isLock and deleteData are both passed as true when the box is unticked and
                    // both as false when it is ticked, over rowStart_Tk..rowEnd_Tk in column U.
                    lockUnlockCotThuyetMinh(sView, sheetInfos, rowStart_Tk, rowEnd_Tk, colThuyetMinh, !checkedTm, !checkedTm);
                }

                // Lấy số liệu kì trước 
                int[] numberColYear = GeneralFunctions.ArrayCellId("B_22");
                // The flag is read on every click, even one outside B_22. GetValueCustom reads
                // B_22 shifted by one in each index, with "2" as the last argument, and the result
                // must parse as a boolean for Convert.ToBoolean.
                string indexCheckYearPosition = GeneralFunctions.GetValueCustom(sView, numberColYear[1] + 1, numberColYear[0] + 1, "2");

                // A true flag gives resetValue false, so the prior period's data file is copied
                // into column W. A false flag zeroes W over rowStart_Tk..rowEnd_Tk instead.
                if (idxCol == numberColYear[0] && idxRow == numberColYear[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, !Convert.ToBoolean(indexCheckYearPosition), rowStart_Tk, rowEnd_Tk);
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Xử lý sự kiện khi click button ở sheet1
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Same handling as ButtonClick_0, at the same B_24 and B_22 cell positions. It
                // acts on sheet 1 and its sheet info, with the PL01_1 row range for both locking
                // and copying.
                int sheetIndex = 1; ;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfos = ToKhaiInfo.SheetInfos[sheetIndex];

                #region
                //checkbox thuyết minh
                int[] cellThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == cellThuyetMinh[1] && idxCol == cellThuyetMinh[0])
                {
                    bool checkedTm = Convert.ToBoolean(sView.Cells[cellThuyetMinh[1], cellThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sheetInfos, rowStart_PL01_1, rowEnd_PL01_1, colThuyetMinh, !checkedTm, !checkedTm);
                }

                // Lấy số liệu kì trước 
                int[] numberCol01 = GeneralFunctions.ArrayCellId("B_22");
                string indexCheckYearPosition = GeneralFunctions.GetValueCustom(sView, numberCol01[1] + 1, numberCol01[0] + 1, "2");

                if (idxCol == numberCol01[0] && idxRow == numberCol01[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, !Convert.ToBoolean(indexCheckYearPosition), rowStart_PL01_1, rowEnd_PL01_1);
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Xử lý sự kiện khi click button ở sheet2
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Same handling as ButtonClick_0 at the same cell positions, applied to sheet 2
                // with the PL01_2 row range.
                int sheetIndex = 2;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfos = ToKhaiInfo.SheetInfos[sheetIndex];

                #region
                //checkbox thuyết minh
                int[] cellThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == cellThuyetMinh[1] && idxCol == cellThuyetMinh[0])
                {
                    bool checkedTm = Convert.ToBoolean(sView.Cells[cellThuyetMinh[1], cellThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sheetInfos, rowStart_PL01_2, rowEnd_PL01_2, colThuyetMinh, !checkedTm, !checkedTm);
                }

                // Lấy số liệu kì trước 
                int[] numberCol02 = GeneralFunctions.ArrayCellId("B_22");
                string indexCheckYearPosition = GeneralFunctions.GetValueCustom(sView, numberCol02[1] + 1, numberCol02[0] + 1, "2");

                if (idxCol == numberCol02[0] && idxRow == numberCol02[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, !Convert.ToBoolean(indexCheckYearPosition), rowStart_PL01_2, rowEnd_PL01_2);
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Xử lý sự kiện khi click button ở sheet3
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Same handling as ButtonClick_0 at the same cell positions, applied to sheet 3
                // with the PL01_3 row range.
                int sheetIndex = 3;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfos = ToKhaiInfo.SheetInfos[sheetIndex];

                #region
                //checkbox thuyết minh
                int[] cellThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == cellThuyetMinh[1] && idxCol == cellThuyetMinh[0])
                {
                    bool checkedTm = Convert.ToBoolean(sView.Cells[cellThuyetMinh[1], cellThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sheetInfos, rowStart_PL01_3, rowEnd_PL01_3, colThuyetMinh, !checkedTm, !checkedTm);
                }

                // Lấy số liệu kì trước 
                int[] numberCol03 = GeneralFunctions.ArrayCellId("B_22");
                string indexCheckYearPosition = GeneralFunctions.GetValueCustom(sView, numberCol03[1] + 1, numberCol03[0] + 1, "2");

                if (idxCol == numberCol03[0] && idxRow == numberCol03[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, !Convert.ToBoolean(indexCheckYearPosition), rowStart_PL01_3, rowEnd_PL01_3);
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// xử lý sự kiện khi cell thay đổi data ở sheet 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are treated as 1-based here: they are compared with template row
                // numbers and the V/W indices, then reduced by one to address the view.
                SheetView sView = winFpSpread.Sheets[0];
                #region B01-DNN cộng tự động
                // Row 229 is kept equal to row 230 plus row 234 in whichever of V or W was edited.
                // For example, 1,000 in row 230 and 250 in row 234 write 1,250 into row 229.
                int iRowSum1 = 229;
                int iRowSum2 = 230;
                int iRowSum3 = 234;
                // Editing the total row itself, or any other column, does not trigger a
                // recalculation.
                if ((iRow == iRowSum2 || iRow == iRowSum3) && (iCol == colCuoiNam_TK || iCol == colDauNam_TK))
                {
                    sView.Cells[iRowSum1 - 1, (int)iCol - 1].Value = Convert.ToDouble(sView.Cells[iRowSum2 - 1, (int)iCol - 1].Value) + Convert.ToDouble(sView.Cells[iRowSum3 - 1, (int)iCol - 1].Value);
                }

                // Same rule for the second total: row 354 becomes row 355 plus row 356. For
                // example, 300 in row 355 with row 356 empty gives 300.
                int iRowSum4 = 354;
                int iRowSum5 = 355;
                int iRowSum6 = 356;
                if ((iRow == iRowSum5 || iRow == iRowSum6) && (iCol == colCuoiNam_TK || iCol == colDauNam_TK))
                {
                    sView.Cells[iRowSum4 - 1, (int)iCol - 1].Value = Convert.ToDouble(sView.Cells[iRowSum5 - 1, (int)iCol - 1].Value) + Convert.ToDouble(sView.Cells[iRowSum6 - 1, (int)iCol - 1].Value);
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// xử lý sự kiện khi cell thay đổi data ở sheet 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// xử lý sự kiện khi cell thay đổi data ở sheet 03
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// xử lý sự kiện khi cell thay đổi data ở sheet 0
        /// khi edit từng phím
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }


        // lấy số liệu kì trước
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool resetValue, int rowStart, int rowEnd)
        {
            try
            {
                // V is the column matched on template cells and W the column written in the view,
                // so the prior period's V values become the comparison figures in W.
                int colKy0 = HTKKFile.ColumnLettersToIndex("V");
                int colKy1 = HTKKFile.ColumnLettersToIndex("W");
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // When resetValue is true, each static cell in the range whose template column is
                // V has the W cell on its row set to 0. Column V itself is not touched.
                if (resetValue)
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        HTKKCMCCellInfo item = sheetInfo.StaticCells[i];
                        if (item.CellTemplate.RowIndex >= rowStart && item.CellTemplate.RowIndex <= rowEnd)
                        {
                            if (item.CellTemplate.ColIndex == colKy0)
                                sView.Cells[item.CellTemplate.RowIndex - 1, colKy1 - 1].Value = 0;
                        }
                    }
                }
                else
                {
                    #region lấy dữ liệu năm trước
                    // lấy dữ liệu từ path file lưu trong DATAFILES
                    List<string> listPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                    // getPathDataFileOld returns one entry in each of its outcomes. An empty entry
                    // from its catch fails File.Exists, so nothing is copied.
                    string pathDataFileOld = listPath[0];

                    // A missing file leaves column W unchanged rather than clearing it.
                    if (System.IO.File.Exists(pathDataFileOld))
                    {
                        HTKKCMCSheetInfo sheetInfoOld = new HTKKCMCSheetInfo();
                        // The old sheet is rebuilt from the saved file, and only its StaticCells
                        // are used here.
                        sheetInfoOld.GetDetailSheetInfo(pathDataFileOld);

                        for (int i = 0; i < sheetInfoOld.StaticCells.Count; i++)
                        {
                            HTKKCMCCellInfo item = sheetInfoOld.StaticCells[i];
                            if (item.CellTemplate.RowIndex >= rowStart && item.CellTemplate.RowIndex <= rowEnd)
                            {
                                // Trace: an old cell at row 60, column V, holding "1500" writes
                                // 1500, converted by ConvertHelpers.ConvertToDouble, into view row
                                // 59 of column W on the current sheet.
                                if (item.CellTemplate.ColIndex == colKy0)
                                    sView.Cells[item.CellTemplate.RowIndex - 1, colKy1 - 1].Value = ConvertHelpers.ConvertToDouble(item.Value);
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// get path to old data file
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // The list is filled with exactly one path on every return.
            List<string> listPath = new List<string>();
            try
            {
                // The base path joins DATAFILES, the taxpayer's mst folder and the sheet's
                // DataFile name with backslashes.
                string pathDataFileOld = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string tuNgayKyTruoc = "";
                string denNgayKyTruoc = "";
                string unit_VND_To_USD = "";
                // Any DonViTinhMa other than "NT", including null, yields the "VND" tag in the
                // file name.
                if (PeriodInfo.DonViTinhMa == "NT") unit_VND_To_USD = "NT"; else unit_VND_To_USD = "VND";
                // If either date is missing, the base path is returned with no period suffix,
                // which File.Exists in the caller then checks as given.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    listPath.Add(pathDataFileOld);
                    return listPath;
                }

                // Each date is split on '/'. The first two parts are joined without separators,
                // and the third is parsed as an integer and reduced by one. For example, "a/b/10"
                // becomes "ab9". Fewer than three parts makes the indexing throw, which leads to
                // the catch.
                tuNgayKyTruoc = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                denNgayKyTruoc = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                // The full name is base + "_" + (Nam - 1) + "_" + start + "_" + end + "_" + unit
                // tag + "_" + VersionXML without '.' or '_', followed by ".xml". With Nam "10" and
                // VersionXML "a.b_c", this gives "_9_" after the base and "_abc.xml" at the end.
                pathDataFileOld = pathDataFileOld + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + tuNgayKyTruoc + "_" + denNgayKyTruoc + "_" + unit_VND_To_USD + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                listPath.Add(pathDataFileOld);
            }
            catch (Exception ex)
            {
                // On any failure the single entry is an empty string, so a caller reading
                // listPath[0] still gets an element.
                listPath.Add("");
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return listPath;
        }
        #endregion

        #region Method sau khi thực hiện import XML và Excel
        /// <summary>
        /// Hàm xử lý nghiệp vụ sau khi thực hiện import XML, định dạng lại SpreadSheet Excel
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Hàm xử lý nghiệp vụ sau khi thực hiện import Excel, định dạng lại SpreadSheet Excel 
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// lock or unlock cot thuyet minh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        /// <param name="colLock"></param>
        public static void lockUnlockCotThuyetMinh(SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow, int colLock, bool isLock, bool deleteData)
        {
            // Works per static cell, so a row holding several static cells in range is passed to
            // LockUnLockCol once for each of them.
            foreach (HTKKCMCCellInfo sCell in sInfo.StaticCells)
            {
                if (sCell.CellTemplate.RowIndex >= startRow && sCell.CellTemplate.RowIndex <= endRow)
                {
                    // The template row and column are reduced by one to reach the 0-based view
                    // position whose composite style is read.
                    FarPoint.Win.Spread.Model.ISheetStyleModel cStyle = sView.Models.Style;
                    FarPoint.Win.Spread.StyleInfo cellStyle = cStyle.GetCompositeInfo(sCell.CellTemplate.RowIndex - 1, sCell.CellTemplate.ColIndex - 1, -1, null);
                    // A bold font marks a title row, which is never locked, unlocked or cleared. A
                    // null font counts as not bold, so such rows are processed.
                    bool isRowTitle = cellStyle.Font != null && cellStyle.Font.Bold;
                    if (!isRowTitle)
                    {
                        // LockUnLockCol receives the 1-based template row and colLock unchanged,
                        // and isLock and deleteData are forwarded exactly as the caller gave them.
                        GeneralFunctions.LockUnLockCol(sView, sCell.CellTemplate.RowIndex, colLock, isLock, deleteData);
                    }
                }
            }
        }

        #endregion
    }
}
