/*
 * Validates the data rows of several tax appendix sheets in a FarPoint spreadsheet. For each row
 * it clears earlier marks on the cells it checks, re-tests their values, and marks failing cells
 * pink with a message text read from the sheet itself. checkPL3_6, checkPL3_8 and checkPL3_8a each
 * start from the level stored for their sheet index in levelWarning and set it to 2 on any
 * failure. At the end they color that sheet's tab pink for 2, yellow for 1 and white otherwise.
 * Row positions come from the table layout in ToKhaiInfo, and columns come from cell ids through
 * GeneralFunctions.ArrayCellId or from column letters through HTKKFile.ColumnLettersToIndex.
 * Hidden sheets are skipped, and an exception is logged under the method's name, which leaves the
 * tab color as it was.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// kiểm tra các chỉ tiêu của tờ khai, phụ lục, tiết Phụ lục
    /// </summary>
    public partial class PL03SheetValidator
    {
        /// <summary>
        /// check tờ khai 03-6/TNDN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validates both tables of the 03-6 sheet. Table 0 checks a start-year column and an
            // amount column. Table 1 checks a start-year column and flags seven columns together
            // when a code column holds "0".
            try
            {
                // Warning level for this sheet: 0 none, 1 yellow, 2 pink. It is only ever raised
                // to 2 here, so a 1 can only come from the value already stored in levelWarning.
                int mangWarning = 0;
                // TryGetValue leaves the level at 0 when levelWarning has no entry for this sheet
                // index.
                levelWarning.TryGetValue(idxPL03_6, out mangWarning);
                SheetView winFpSheetView = winFpSpread.Sheets[idxPL03_6];
                // An invisible sheet is not validated and its tab color is not touched.
                if (winFpSheetView.Visible)
                {
                    // Reference year for the range check on table 0 and the upper-bound check on
                    // table 1.
                    double nam = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_6];
                    int rowBanDauTemplate = 0;
                    // The layout's template start row is turned into a Cells row index by
                    // subtracting one. With a start of 12, data row i is read from sheet row 11 +
                    // i.
                    rowBanDauTemplate = sheetInfo.Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int rowCount = 0;
                    string thoiGianBatDauLo_PL03_6 = "";
                    double soTienLoCanXoa = 0;

                    // One pass per data row recorded in the table's RowsValues, so rows on the
                    // sheet beyond that count are not checked.
                    rowCount = sheetInfo.Tables[0].RowsValues.Count;
                    for (int i = 0; i < rowCount; i++)
                    {
                        // ArrayCellId returns an int array whose element 0 is used as the column
                        // index; the row part of the id is not used because rows come from the
                        // loop.
                        int colD_26 = GeneralFunctions.ArrayCellId("D_26")[0];
                        thoiGianBatDauLo_PL03_6 = winFpSheetView.Cells[rowBanDauTemplate + i, colD_26].Text;
                        int colX_26 = GeneralFunctions.ArrayCellId("X_26")[0];
                        // The amount is read from the cell's Value rather than its Text and
                        // converted to a double for the sign test.
                        soTienLoCanXoa = ConvertHelpers.ConvertToDouble(winFpSheetView.Cells[rowBanDauTemplate + i, colX_26].Value);
                        //remove validate
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colD_26, false);
                        // Both cells are cleared before testing, so a value the user has corrected
                        // no longer stays marked. Each test below then marks again only what still
                        // fails.
                        HTKKFile.RemoveValidateBackGround(winFpSheetView, rowBanDauTemplate + i, colX_26);

                        //Check chỉ tiêu Thời gian bắt đầu lỗ(cột D)
                        if (!string.IsNullOrEmpty(thoiGianBatDauLo_PL03_6))
                        {
                            //Validate nhập chữ
                            if (!HTKKFormater.IsNumber(thoiGianBatDauLo_PL03_6))
                            {
                                // Non-numeric start-year text is reported with the message held at
                                // cell id "E_59". The range test is skipped for that row because
                                // it is in the else branch.
                                string message = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_59"));
                                HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colD_26, message);
                                mangWarning = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(thoiGianBatDauLo_PL03_6) > nam || ConvertHelpers.ConvertToDouble(thoiGianBatDauLo_PL03_6) < (nam - 5))
                            {
                                // A numeric year must lie from five years before the period year
                                // up to the period year, inclusive. With nam = 2023, years 2018 to
                                // 2023 pass, while 2017 or 2024 get the "E_58" message.
                                string message = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_58"));
                                HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colD_26, message);
                                mangWarning = 2;
                            }
                        }
                        //check Số tiền lỗ cần xóa không được âm
                        if (soTienLoCanXoa < 0)
                        {
                            // Only a strictly negative amount is flagged. Zero passes, and so does
                            // an empty cell, which the shown flow passes through ConvertToDouble
                            // before the sign test.
                            string message = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_57"));
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colX_26, message);
                            mangWarning = 2;
                        }

                    }

                    #region Bảng 3.2
                    sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_6];
                    rowBanDauTemplate = 0;
                    // Second table of the same sheet. Its data start row is taken from Tables[1],
                    // so rows are indexed independently of table 0.
                    rowBanDauTemplate = sheetInfo.Tables[1].Location.DataLocationTemplateRowStart - 1;

                    nam = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    string thoiGianBatDauLo = "";
                    int colD_39 = GeneralFunctions.ArrayCellId("D_39")[0];

                    int colAH_39 = GeneralFunctions.ArrayCellId("AH_39")[0];
                    int colO_39 = GeneralFunctions.ArrayCellId("O_39")[0];
                    int colQ_39 = GeneralFunctions.ArrayCellId("Q_39")[0];
                    int colR_39 = GeneralFunctions.ArrayCellId("R_39")[0];
                    int colU_39 = GeneralFunctions.ArrayCellId("U_39")[0];
                    int colV_39 = GeneralFunctions.ArrayCellId("V_39")[0];
                    int colX_39 = GeneralFunctions.ArrayCellId("X_39")[0];
                    int colZ_39 = GeneralFunctions.ArrayCellId("Z_39")[0];
                    // These seven columns are cleared together on every row and are marked
                    // together when the code column is "0".
                    int[] listRemove = { colO_39, colQ_39, colR_39, colU_39, colV_39, colX_39, colZ_39 };

                    // Row count comes from table 1's RowsValues, not from table 0's.
                    rowCount = sheetInfo.Tables[1].RowsValues.Count;
                    for (int i = 0; i < rowCount; i++)
                    {
                        thoiGianBatDauLo = winFpSheetView.Cells[rowBanDauTemplate + i, colD_39].Text;
                        // Text from column AH_39 decides whether the whole set of seven columns in
                        // listRemove is flagged.
                        string maHienVat = winFpSheetView.Cells[rowBanDauTemplate + i, colAH_39].Text;
                        //remove validate
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colD_39, false);
                        // The start-year cell and all seven listed cells are cleared first, so the
                        // checks below fully decide the row's marks.
                        for (int k = 0; k < listRemove.Length; k++)
                        {
                            HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, listRemove[k], false);
                        }

                        //Check chỉ tiêu Thời gian bắt đầu lỗ(cột D)
                        if (!string.IsNullOrEmpty(thoiGianBatDauLo))
                        {
                            //Validate nhập chữ
                            if (!HTKKFormater.IsNumber(thoiGianBatDauLo))
                            {
                                string message = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_59"));
                                HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colD_39, message);
                                mangWarning = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(thoiGianBatDauLo) > nam)
                            {
                                // Unlike table 0, this table only rejects years after the period
                                // year. There is no lower bound, so with nam = 2023 the value 1990
                                // passes and 2024 gets the "E_60" message.
                                string message = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_60"));
                                HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colD_39, message);
                                mangWarning = 2;
                            }
                        }

                        //Check điều kiện, đưa lỗi F# nếu có
                        if (maHienVat == "0")
                        {
                            // When the code is exactly "0", every listed column in the row gets
                            // the "E_61" message. The comparison is on the raw text, so " 0" or
                            // "00" does not match.
                            for (int k = 0; k < listRemove.Length; k++)
                            {
                                HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, listRemove[k], HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_61")));
                            }
                            mangWarning = 2;
                        }
                    }
                    #endregion
                    //-------------------------------------------tô màu sheet-------------------------------------------
                    if (mangWarning == 2)
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.Pink;
                    else if (mangWarning == 1)
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing sheet or table index, ends the check for this
                // sheet. It is logged under the method name before the tab color is set.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// check tờ khai 03-6B/TNDN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_6B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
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
        /// check tờ khai  '01/PLND-TNDN: Tờ khai quyết toán thuế thu nhập doanh nghiệp dành cho nhà thầu nước ngoài';
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="levelWarning"></param>
        private void checkPLND114(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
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
        /// check tờ khai 03-8/TNDN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validates table 0 of the 03-8 sheet. For each row it checks required columns, a rule
            // tied to the count at AR_21, a helper check keyed on the code in column AR, and the
            // format of the tax id in column P, which depends on that code.
            try
            {
                int mangWarning = 0;
                levelWarning.TryGetValue(idxPL03_8, out mangWarning);
                SheetView winFpSheetView = winFpSpread.Sheets[idxPL03_8];
                if (winFpSheetView.Visible)
                {
                    // All message texts are read once from fixed cells of this sheet before the
                    // loop and reused for every row.
                    string thongbaocot = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_26"));
                    string thongbaoMaSoThue = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_70"));
                    string thongbaoMaSoThue5so = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_65"));
                    string thongbaoMaPX = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_66"));
                    string thongbaoMaSoThue5so_Dung = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_80"));
                    string thongbaoMa02CoDiaChi = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_183"));

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int rowBanDauTemplate = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string maDonViPhuThuoc = "";
                    string maCoQuanThueQuanLy = "";
                    string maSoThueNoiPhatSinh = "";
                    string thoigianbatdaugiamtru = "";
                    string thoigianbatdauuu = "";
                    string chkPX = "";

                    // Element 1 of this cell id is used as the row and element 0 as the column
                    // when the count at AR_21 is read inside the loop.
                    int[] arrCheckPX = GeneralFunctions.ArrayCellId("AR_21");
                    // ColumnLettersToIndex results are used with a minus one when indexing Cells.
                    // The unadjusted values are passed to CheckTinhTheoCQTDangBangKhac_TSC,
                    // together with a row that is one higher.
                    int colE = HTKKFile.ColumnLettersToIndex("E");
                    int colAR = HTKKFile.ColumnLettersToIndex("AR");
                    int colP = HTKKFile.ColumnLettersToIndex("P");
                    int colS = HTKKFile.ColumnLettersToIndex("S");
                    int colAT = HTKKFile.ColumnLettersToIndex("AT");
                    int colR = HTKKFile.ColumnLettersToIndex("R");
                    int colAS = HTKKFile.ColumnLettersToIndex("AS");
                    int colV = HTKKFile.ColumnLettersToIndex("V");
                    int colAA = HTKKFile.ColumnLettersToIndex("AA");
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)// Kiểm tra các dòng, từ F6 về cuối
                    {
                        // The code in column AR drives the rest of the row's checks. Column E
                        // holds the value that must not be empty.
                        maCoQuanThueQuanLy = winFpSheetView.Cells[rowBanDauTemplate + i, colAR - 1].Text;
                        maDonViPhuThuoc = winFpSheetView.Cells[rowBanDauTemplate + i, colE - 1].Text;
                        maSoThueNoiPhatSinh = winFpSheetView.Cells[rowBanDauTemplate + i, colP - 1].Text;
                        thoigianbatdaugiamtru = winFpSheetView.Cells[rowBanDauTemplate + i, colS - 1].Text;
                        thoigianbatdauuu = winFpSheetView.Cells[rowBanDauTemplate + i, colR - 1].Text;
                        chkPX = winFpSheetView.Cells[rowBanDauTemplate + i, colAA - 1].Text;

                        //remove validate
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colE - 1, false);
                        // Column V is cleared along with the checked columns, so any mark left on
                        // it from an earlier run is removed on every pass.
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colP - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colS - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colR - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colV - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colAA - 1, false);

                        #region check bat buoc nhap
                        // If either E or AR is empty, the row gets the "E_26" message on column E,
                        // and the AR_21 rule below is skipped for that row.
                        if (string.IsNullOrEmpty(maDonViPhuThuoc) || string.IsNullOrEmpty(maCoQuanThueQuanLy))
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colE - 1, thongbaocot);
                            mangWarning = 2;
                        }
                        else
                        {
                            // The cell at AR_21 is read on every row. When its value exceeds 1,
                            // rows whose AR code is "01" after trimming are flagged on column E.
                            // Convert.ToInt32 throws on text that is not numeric, which ends the
                            // whole check through the catch block.
                            if (Convert.ToInt32(winFpSheetView.Cells[arrCheckPX[1], arrCheckPX[0]].Value) > 1)
                            {
                                if (winFpSheetView.Cells[rowBanDauTemplate + i, colAR - 1].Text.Trim() == "01")
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colE - 1, thongbaoMa02CoDiaChi);
                                    mangWarning = 2;
                                }
                            }
                        }
                        #endregion

                        // The helper is called only for code "02". It receives the R/AS and S/AT
                        // column pairs, the issuing authority codes from TTinChung, and the row
                        // plus one.
                        if (maCoQuanThueQuanLy == "02" || maCoQuanThueQuanLy == "03")
                        {
                            if (maCoQuanThueQuanLy != "03")
                            {
                                GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, winFpSheetView, colR, colAS, colS, colAT, -1, -1, -1, rowBanDauTemplate + i + 1);
                            }
                        }

                        // Columns R, S and AA are required only while their cells are unlocked. A
                        // locked empty cell is accepted.
                        if (string.IsNullOrEmpty(thoigianbatdauuu) && !winFpSheetView.Cells[rowBanDauTemplate + i, colR - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colR - 1, thongbaocot);
                            mangWarning = 2;
                        }

                        if (string.IsNullOrEmpty(thoigianbatdaugiamtru) && !winFpSheetView.Cells[rowBanDauTemplate + i, colS - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colS - 1, thongbaocot);
                            mangWarning = 2;
                        }

                        if (string.IsNullOrEmpty(chkPX) && !winFpSheetView.Cells[rowBanDauTemplate + i, colAA - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colAA - 1, thongbaocot);
                            mangWarning = 2;
                        }

                        #region Check ma so thue noi phat sinh
                        // An empty column P is not flagged here, and column P is checked only for
                        // codes "02" and "03"; rows with any other code skip this block.
                        if (!string.IsNullOrEmpty(maSoThueNoiPhatSinh))
                        {
                            if (maCoQuanThueQuanLy == "02")
                            {
                                // For code "02", 13 or 14 characters must pass CheckMaSoThue
                                // ("E_80" message) and 5 characters must pass CheckMaSoThue5So
                                // ("E_66"). Any other length, such as 10, gets the "E_65" message.
                                if (maSoThueNoiPhatSinh.Length == 13 || maSoThueNoiPhatSinh.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(maSoThueNoiPhatSinh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaSoThue5so_Dung);
                                        mangWarning = 2;
                                    }
                                }
                                else if (maSoThueNoiPhatSinh.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(maSoThueNoiPhatSinh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaPX);
                                        mangWarning = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaSoThue5so);
                                    mangWarning = 2;
                                }
                            }
                            else if (maCoQuanThueQuanLy == "03")
                            {
                                // For code "03", a 10-character value is checked with
                                // CheckMaSoThue and marked with E_70 on failure. The length tests
                                // that follow apply only to other lengths.
                                if (maSoThueNoiPhatSinh.Length == 10)
                                {
                                    // A 10-character value is allowed only under code "03". Under
                                    // "02" the same value falls to the length error above.
                                    if (!ValidateBase.CheckMaSoThue(maSoThueNoiPhatSinh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaSoThue);
                                        mangWarning = 2;
                                    }
                                }
                                else if (maSoThueNoiPhatSinh.Length == 13 || maSoThueNoiPhatSinh.Length == 14)
                                {
                                    // Same 13/14 and 5-character rules as code "02", with the same
                                    // messages.
                                    if (!ValidateBase.CheckMaSoThue(maSoThueNoiPhatSinh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaSoThue5so_Dung);
                                        mangWarning = 2;
                                    }
                                }
                                else if (maSoThueNoiPhatSinh.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(maSoThueNoiPhatSinh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaPX);
                                        mangWarning = 2;
                                    }
                                }
                                else
                                {
                                    // Under code "03", lengths other than 5, 10, 13 and 14 get the
                                    // "E_70" message. For example, a 12-character value lands
                                    // here.
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, thongbaoMaSoThue);
                                    mangWarning = 2;
                                }
                            }
                        }
                        #endregion
                    }
                    // tô mau sheet
                    if (mangWarning == 2)
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.Pink;
                    else if (mangWarning == 1)
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // An exception ends this sheet's check and is logged; its tab color is then not
                // updated by this call.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// check tờ khai 03-8(a)/TNDN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_8a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validates table 0 of the 03-8a sheet. Rows are checked for required columns, a rule
            // tied to the count at AU_2, codes in column AU that decide how column P is validated,
            // and duplicate values across rows.
            try
            {
                // Same 0/1/2 warning scale as the other methods; only 2 is set here.
                int warningLevel = 0;
                levelWarning.TryGetValue(idxPL03_8a, out warningLevel);
                SheetView winFpSheetView = winFpSpread.Sheets[idxPL03_8a];
                if (winFpSheetView.Visible)
                {
                    string thongbaocot = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_26"));
                    string thongBaoMaSoThue = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_184"));
                    string thongBaoNgayThangNam = HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_199"));

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8a];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int rowBanDauTemplate = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string ma = "";
                    string maCQT = "";
                    string maCoQuanThueQuanLy = "";
                    string thoigianbatdaugiamtru = "";
                    string thoigianbatdauuu = "";
                    string chkTT_UQ = "";

                    // Element 1 is the row and element 0 the column of the count cell read before
                    // the loop.
                    int[] arrCheckUQ = GeneralFunctions.ArrayCellId("AU_2");
                    int colE = HTKKFile.ColumnLettersToIndex("E");
                    int colAU = HTKKFile.ColumnLettersToIndex("AU");
                    int colF = HTKKFile.ColumnLettersToIndex("F");
                    int colP = HTKKFile.ColumnLettersToIndex("P");
                    int colS = HTKKFile.ColumnLettersToIndex("S");
                    int colR = HTKKFile.ColumnLettersToIndex("R");
                    int colV = HTKKFile.ColumnLettersToIndex("V");
                    int colAA = HTKKFile.ColumnLettersToIndex("AA");
                    int colAY = HTKKFile.ColumnLettersToIndex("AY");
                    int colAW = HTKKFile.ColumnLettersToIndex("AW");
                    int colAV = HTKKFile.ColumnLettersToIndex("AV");
                    // The count is read once, before the loop, so every row is tested against the
                    // same value. Non-numeric text here throws and ends the check.
                    int countRow_UQ = Convert.ToInt32(winFpSheetView.Cells[arrCheckUQ[1], arrCheckUQ[0]].Value);
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)// Kiểm tra các dòng, từ F6 về cuối
                    {
                        string maChiTieu = winFpSheetView.Cells[rowBanDauTemplate + i, colE - 1].Text;
                        // Column AU holds the code that selects the checks for the row, while
                        // column F is only checked for being empty.
                        maCQT = winFpSheetView.Cells[rowBanDauTemplate + i, colAU - 1].Text;
                        maCoQuanThueQuanLy = winFpSheetView.Cells[rowBanDauTemplate + i, colF - 1].Text;
                        ma = winFpSheetView.Cells[rowBanDauTemplate + i, colP - 1].Text;
                        thoigianbatdaugiamtru = winFpSheetView.Cells[rowBanDauTemplate + i, colS - 1].Text;
                        thoigianbatdauuu = winFpSheetView.Cells[rowBanDauTemplate + i, colR - 1].Text;
                        chkTT_UQ = winFpSheetView.Cells[rowBanDauTemplate + i, colAA - 1].Text;
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colE - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colF - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colP - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colS - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colR - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colV - 1, false);
                        HTKKFile.RemoveValidate(winFpSheetView, rowBanDauTemplate + i, colAA - 1, false);

                        // When the count at AU_2 is above 1, every row whose AU code is exactly
                        // "01" gets the "E_199" message on column E.
                        if (countRow_UQ > 1)
                        {
                            if (maCQT == "01")
                            {
                                HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colE - 1, thongBaoNgayThangNam);
                                warningLevel = 2;
                            }
                        }

                        // Columns E and F are always required, whether or not their cells are
                        // locked.
                        if (string.IsNullOrEmpty(maChiTieu))
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colE - 1, thongbaocot);
                            warningLevel = 2;
                        }
                        if (string.IsNullOrEmpty(maCoQuanThueQuanLy))
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colF - 1, thongbaocot);
                            warningLevel = 2;
                        }
                        // The helper runs for codes "02", "03" and "04". It is given the R/AV and
                        // S/AW column pairs and the row plus one.
                        if (maCQT == "02" || maCQT == "03" || maCQT == "04")
                        {
                            GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, winFpSheetView, colR, colAV, colS, colAW, -1, -1, -1, rowBanDauTemplate + i + 1);
                        }
                        // R, S and AA are required only while unlocked, as on the 03-8 sheet.
                        if (string.IsNullOrEmpty(thoigianbatdauuu) && !winFpSheetView.Cells[rowBanDauTemplate + i, colR - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colR - 1, thongbaocot);
                            warningLevel = 2;
                        }
                        if (string.IsNullOrEmpty(thoigianbatdaugiamtru) && !winFpSheetView.Cells[rowBanDauTemplate + i, colS - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colS - 1, thongbaocot);
                            warningLevel = 2;
                        }
                        if (string.IsNullOrEmpty(chkTT_UQ) && !winFpSheetView.Cells[rowBanDauTemplate + i, colAA - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colAA - 1, thongbaocot);
                            warningLevel = 2;
                        }

                        // check dieu kien
                        if (string.IsNullOrEmpty(ma) && (maCQT == "02" || maCQT == "03"))
                        {
                            // An empty column P is an error only for codes "02" and "03". For
                            // other codes an empty value goes to the else branch, where neither
                            // code branch matches.
                            HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_53")));
                            warningLevel = 2;
                        }
                        else
                        {
                            // Filled by the lookup of rows whose column P equals this row's value;
                            // used to detect duplicates.
                            List<int> rowIndexInSViewByCompare = new List<int>();
                            if (maCQT == "02")
                            {
                                // For code "02" only 13 or 14 characters are accepted. Those must
                                // pass CheckMaSoThue ("E_80"), and every other length gets "E_74".
                                if (ma.Length == 13 || ma.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(ma))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_80")));
                                        warningLevel = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_74")));
                                    warningLevel = 2;
                                }

                                // The column passed to the lookup is the unadjusted colP. If more
                                // than one matching row comes back, this row gets the "E_70"
                                // message. Both rows holding the same value are flagged when the
                                // loop reaches each of them.
                                rowIndexInSViewByCompare = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSheetView, sheetInfo.Tables[0], colP, ma);
                                if (rowIndexInSViewByCompare.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_70")));
                                    warningLevel = 2;
                                }
                            }
                            else if (maCQT == "03")
                            {
                                // For code "03" the value must have exactly 5 characters ("E_66"
                                // otherwise). A 5-character value must also pass CheckMaSoThue5So
                                // ("E_81").
                                if (ma.Length != 5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_66")));
                                    warningLevel = 2;
                                }

                                if (ma.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(ma))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_81")));
                                        warningLevel = 2;
                                    }
                                }
                                // The duplicate test runs even after a length error, so one cell
                                // can receive more than one message in a single pass.
                                rowIndexInSViewByCompare = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSheetView, sheetInfo.Tables[0], colP, ma);
                                if (rowIndexInSViewByCompare.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colP - 1, HTKKFile.GetMessage(winFpSheetView, GeneralFunctions.ArrayCellId("E_70")));
                                    warningLevel = 2;
                                }
                            }
                        }

                        // Code "04" rows are checked for duplicates on the pair of AU code and
                        // trimmed AY text. An empty AY value is not checked.
                        if (maCQT == "04")
                        {
                            var maMST = winFpSheetView.Cells[rowBanDauTemplate + i, colAY - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(maMST))
                            {
                                List<int> listColWhere = new List<int>();
                                listColWhere.Add(colAU);
                                listColWhere.Add(colAY);
                                List<string> listValues = new List<string>();
                                listValues.Add(maCQT);
                                listValues.Add(maMST);
                                // A row counts as matching only when both AU equals the code and
                                // AY equals maMST. Two rows with the same AY value but different
                                // codes do not count as duplicates.
                                List<int> rowIndexInSViewByCompares = GeneralFunctions.GetRowIndexInSViewByCompares(winFpSheetView, tableInfo, listColWhere, listValues);
                                if (rowIndexInSViewByCompares.Count > 1)
                                {
                                    // The duplicate is marked on column AA, not on AY, with the
                                    // "E_184" message.
                                    HTKKFile.SetNodeBackGroundPink(winFpSheetView, rowBanDauTemplate + i, colAA - 1, thongBaoMaSoThue);
                                    warningLevel = 2;
                                }
                            }
                        }
                    }

                    //Màu tab tờ khai
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // An exception ends this sheet's check and is logged by method name, leaving the
                // tab color unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
