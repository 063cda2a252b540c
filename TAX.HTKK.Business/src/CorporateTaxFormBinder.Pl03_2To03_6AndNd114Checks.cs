/*
 * Validates several appendix sheets of a corporate income tax declaration held in a FarPoint
 * spread, marking cells that break cross-field rules and coloring each sheet's tab by severity.
 * Each check starts from the warning level stored for its sheet in levelWarning (0 when the key is
 * absent) and returns early if the sheet is hidden. It then reads cells by address, paints a
 * failing cell pink with a message and raises the level to 2, or paints it yellow and raises it to
 * 1, and clears the mark on a passing cell. Several checks also read totals from sheet 0 or sheet
 * 5. The level is used only to color the tab and is never written back to levelWarning, and any
 * exception is logged rather than rethrown.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Checks the loss-carryforward table on sheet 4: loss years against the settlement year,
        /// the loss arising against the loss already used or disallowed, and the carried loss
        /// against the figures on the main sheet.
        /// </summary>
        private void checkPL3_2A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                // If key 4 is missing, TryGetValue leaves warningLevel at 0, so the tab starts out
                // clean.
                levelWarning.TryGetValue(4, out warningLevel);

                SheetView sheet = winFpSpread.Sheets[4];
                // When the sheet is hidden, its marks and tab color stay as they are.
                if (sheet.Visible == true)
                {
                    //Validate Thời gian phát sinh lỗ
                    int namPL = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_26"), 0);
                    int nam1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_27"), 0);
                    int nam2 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_28"), 0);
                    int nam3 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_29"), 0);
                    int nam4 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_30"), 0);
                    // The declared period year is the upper bound for every loss year read above.
                    int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    // These five cells cover spreadsheet rows 26 to 30, in order, so index i maps
                    // back to row 26 + i.
                    int[] arr_nam = { namPL, nam1, nam2, nam3, nam4 };
                    for (int i = 0; i < arr_nam.Length; i++)
                    {
                        // A year equal to the period year passes. Only a strictly later year is
                        // flagged, and any year not greater than the period year, including 0, has
                        // its mark removed.
                        if (arr_nam[i] > nam)
                        {
                            // The row is zero-based and column 2 is C, so 24 + 1 + i addresses
                            // C_26 when i is 0 and C_30 when i is 4.
                            HTKKFile.SetNodeBackGroundPink(sheet, 24 + 1 + i, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            // A pink mark always sets the level to 2, whatever the earlier loops
                            // found.
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 24 + 1 + i, 2);
                        }
                    }
                    //Validate số lỗ phát sinh
                    double soLoPS_1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_26"));
                    double soLoPS_2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_27"));
                    double soLoPS_3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_28"));
                    double soLoPS_4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_29"));
                    double soLoPS_5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_30"));
                    double[] arr_soLoPS = { soLoPS_1, soLoPS_2, soLoPS_3, soLoPS_4, soLoPS_5 };

                    //Validate Số lỗ đã sử dụng của các năm trước
                    double slDsungTN_1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_26"));
                    double slDsungTN_2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_27"));
                    double slDsungTN_3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_28"));
                    double slDsungTN_4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_29"));
                    double slDsungTN_5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_30"));
                    double[] arr_slDsungTN = { slDsungTN_1, slDsungTN_2, slDsungTN_3, slDsungTN_4, slDsungTN_5 };

                    //Validate Số lỗ xuất toán, hủy bỏ
                    double soLoXuatToan_1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_26"));
                    double soLoXuatToan_2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_27"));
                    double soLoXuatToan_3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_28"));
                    double soLoXuatToan_4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_29"));
                    double soLoXuatToan_5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_30"));
                    double[] arr_soLoXuatToan = { soLoXuatToan_1, soLoXuatToan_2, soLoXuatToan_3, soLoXuatToan_4, soLoXuatToan_5 };

                    // The three arrays line up by index, so each comparison stays within one
                    // spreadsheet row.
                    for (int i = 0; i < arr_soLoPS.Length; i++)
                    {
                        // The loss arising in column D must cover the loss used in earlier years
                        // (column H) plus the loss disallowed (column M). For example, D = 100, H
                        // = 60 and M = 50 gives 110 > 100, so D is marked yellow.
                        if (arr_soLoPS[i] < (arr_slDsungTN[i] + arr_soLoXuatToan[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, 24 + 1 + i, 3, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_14")));
                            // A yellow mark raises the level only from 0 to 1 and never lowers a 2
                            // that is already set.
                            if (warningLevel == 0)
                                warningLevel = 1;
                        }
                        else
                        {
                            // Column 3 is D, the cell the yellow mark above is placed on.
                            HTKKFile.RemoveValidate(sheet, 24 + 1 + i, 3);
                        }
                    }
                    //validate Số đã dùng trong kỳ với Tổng thu nhập chịu thuế 
                    double no = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_32"));
                    double co = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "R_32"));
                    // O_48, O_49 and O_50 come from sheet 0, so this rule links the appendix to
                    // the main declaration.
                    double slDaDung = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double tongThuNhapCT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double slConDuocChuyen = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));

                    // Both parts must hold: the carried totals exceed O_48 − O_49, and O_50 is
                    // below that same difference. For example, O_48 = 500 and O_49 = 300 give 200;
                    // then M_32 + R_32 = 250 with O_50 = 150 is flagged, while O_50 = 250 is not.
                    if ((no + co) > (slDaDung - tongThuNhapCT) && slConDuocChuyen < slDaDung - tongThuNhapCT)
                    {
                        // Row 31, column 17 is R_32 in zero-based terms, so the mark sits on the
                        // carried-total cell read above.
                        HTKKFile.SetNodeBackGroundPink(sheet, 31, 17, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheet, 31, 17);
                    }

                    // The tab color reflects the highest level reached across all rules on this
                    // sheet, plus any level passed in through levelWarning.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[4].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[4].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[4].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                // On an exception, the rules not yet run keep their previous marks and the tab
                // color is left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Runs the same three loss rules as checkPL3_2A, this time against sheet 5, the tab at
        /// index 5, and warning key 5.
        /// </summary>
        private void checkPL3_2B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(5, out warningLevel);

                SheetView sheet = winFpSpread.Sheets[5];
                if (sheet.Visible == true)
                {
                    //Validate Thời gian phát sinh lỗ
                    int namPL = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_26").ToString(), 0);
                    int nam1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_27").ToString(), 0);
                    int nam2 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_28").ToString(), 0);
                    int nam3 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_29").ToString(), 0);
                    int nam4 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_30").ToString(), 0);
                    int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] arr_nam = { namPL, nam1, nam2, nam3, nam4 };
                    for (int i = 0; i < arr_nam.Length; i++)
                    {
                        // Same rule as on sheet 4: a loss year later than the period year is
                        // marked pink in column C.
                        if (arr_nam[i] > nam)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, 24 + 1 + i, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 24 + 1 + i, 2);
                        }
                    }
                    //Validate số lỗ phát sinh
                    double soLoPS_1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_26"));
                    double soLoPS_2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_27"));
                    double soLoPS_3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_28"));
                    double soLoPS_4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_29"));
                    double soLoPS_5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_30"));
                    double[] arr_soLoPS = { soLoPS_1, soLoPS_2, soLoPS_3, soLoPS_4, soLoPS_5 };

                    //Validate Số lỗ đã sử dụng của các năm trước
                    double slDsungTN_1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_26"));
                    double slDsungTN_2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_27"));
                    double slDsungTN_3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_28"));
                    double slDsungTN_4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_29"));
                    double slDsungTN_5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_30"));
                    double[] arr_slDsungTN = { slDsungTN_1, slDsungTN_2, slDsungTN_3, slDsungTN_4, slDsungTN_5 };

                    //Validate Số lỗ xuất toán, hủy bỏ
                    double soLoXuatToan_1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_26"));
                    double soLoXuatToan_2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_27"));
                    double soLoXuatToan_3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_28"));
                    double soLoXuatToan_4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_29"));
                    double soLoXuatToan_5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_30"));
                    double[] arr_soLoXuatToan = { soLoXuatToan_1, soLoXuatToan_2, soLoXuatToan_3, soLoXuatToan_4, soLoXuatToan_5 };

                    for (int i = 0; i < arr_soLoPS.Length; i++)
                    {
                        // Column D must be at least column H plus column M in the same row,
                        // otherwise column D is marked yellow.
                        if (arr_soLoPS[i] < (arr_slDsungTN[i] + arr_soLoXuatToan[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, 24 + 1 + i, 3, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_14")));
                            if (warningLevel == 0)
                                warningLevel = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 24 + 1 + i, 3);
                        }
                    }
                    //validate Số đã dùng trong kỳ với Tổng thu nhập chịu thuế 
                    double no = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_32"));
                    double co = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "R_32"));
                    double slDaDung = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double tongThuNhapCT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double slConDuocChuyen = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));

                    // Like checkPL3_2A, this compares M_32 + R_32 from this sheet with O_48, O_49
                    // and O_50 from sheet 0.
                    if ((no + co) > (slDaDung - tongThuNhapCT) && slConDuocChuyen < slDaDung - tongThuNhapCT)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 31, 17, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheet, 31, 17);
                    }
                    // The tab at index 5 is colored from the final level of this sheet.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[5].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[5].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[5].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        private void checkPL3_3A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

        }

        private void checkPL3_3B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

        }

        /// <summary>
        /// For every table defined on sheet 8, checks that the total in column X of one header row
        /// does not exceed the column X total of another header row.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(8, out warningLevel);

                SheetView sheet = winFpSpread.Sheets[8];

                if (sheet.Visible == true)
                {
                    // The number of tables comes from the declaration metadata rather than the
                    // spread, so the metadata and the sheet layout must agree.
                    for (int t = 0; t < ToKhaiInfo.SheetInfos[8].Tables.Count; t++)
                    {
                        HTKKCMCTableInfo TableInfo = ToKhaiInfo.SheetInfos[8].Tables[t];
                        // RowIndex is used as a one-based row in the "X_" address, which is why
                        // the same value minus 1 is used below for the zero-based cell.
                        double tongSoCk = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + TableInfo.Header.StaticCells[13].CellTemplate.RowIndex));
                        double tongSoChiuThue = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + TableInfo.Header.StaticCells[12].CellTemplate.RowIndex));

                        // Static cell 13's row holds the total being limited and static cell 12's
                        // row holds the ceiling, so equal values pass.
                        if (tongSoCk > tongSoChiuThue)
                        {
                            // ColumnLettersToIndex gives a one-based column, so the −1 makes it
                            // zero-based for the spread. Each table flags its own row
                            // independently.
                            HTKKFile.SetNodeBackGroundPink(sheet, TableInfo.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_26")));
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, TableInfo.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1);
                        }
                    }

                    // The tab turns pink if any table on the sheet failed.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[8].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[8].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[8].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Checks each data row of the first table on sheet 9: the value in column AR must not
        /// exceed the value in column AN or the value in column Z.
        /// </summary>
        private void checkPL3_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(9, out warningLevel);
                SheetView sheet = winFpSpread.Sheets[9];

                if (sheet.Visible == true)
                {
                    // The template start row is stored one-based, so subtracting 1 gives the
                    // zero-based row of the first data line.
                    int DataLocationTemplateRowStart = ToKhaiInfo.SheetInfos[9].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    // The row count comes from the stored row values, so sheet row
                    // DataLocationTemplateRowStart + i pairs with the i-th stored row.
                    int iRowCount = ToKhaiInfo.SheetInfos[9].Tables[0].RowsValues.Count;
                    for (int i = 0; i < iRowCount; i++)
                    {
                        // These cells are read directly by index, not through an address string
                        // like the other checks.
                        double soLanNghi = ConvertHelpers.ConvertToDouble(sheet.Cells[i + DataLocationTemplateRowStart, HTKKFile.ColumnLettersToIndex("AR") - 1].Value);
                        double tongSLNghi = ConvertHelpers.ConvertToDouble(sheet.Cells[i + DataLocationTemplateRowStart, HTKKFile.ColumnLettersToIndex("AN") - 1].Value);
                        double giaTriCotZ = ConvertHelpers.ConvertToDouble(sheet.Cells[i + DataLocationTemplateRowStart, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);

                        // Exceeding either limit is enough to fail. For example, AR = 5, AN = 8
                        // and Z = 4 fails on Z.
                        if (soLanNghi > tongSLNghi || soLanNghi > giaTriCotZ)
                        {
                            // Only column AR is marked, whichever of the two limits was exceeded.
                            HTKKFile.SetNodeBackGroundPink(sheet, i + DataLocationTemplateRowStart, HTKKFile.ColumnLettersToIndex("AR") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_25")));
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, i + DataLocationTemplateRowStart, HTKKFile.ColumnLettersToIndex("AR") - 1);
                        }
                    }

                    if (warningLevel == 2)
                        winFpSpread.TabStrip[9].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[9].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[9].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates sheet 10, comparing E_30 with M_32 on sheet 5 and limiting E_33 to 10% of
        /// E_31.
        /// </summary>
        private void checkPL3_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(10, out warningLevel);
                SheetView sheet = winFpSpread.Sheets[10];

                if (sheet.Visible == true)
                {

                    double E_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_29"));
                    double E_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_30"));
                    // M_32 is read from sheet 5, the sheet checked by checkPL3_2B.
                    double M_32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[5], "M_32"));

                    // The E_30 rule applies only when E_29 is positive. When E_29 is exactly 0,
                    // E_30 is left untouched and any earlier mark on it remains.
                    if (E_29 > 0)
                    {
                        // The comparison counts only when sheet 5 is visible. With sheet 5 hidden,
                        // E_30 always passes and its mark is removed.
                        if (E_30 > M_32 && (winFpSpread.Sheets[5].Visible == true))
                        {
                            // Row 29, column 4 is E_30 in zero-based terms, the cell compared
                            // above.
                            HTKKFile.SetNodeBackGroundPink(sheet, 29, 4, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_93")));
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 29, 4);
                        }
                    }
                    else
                    {
                        // A negative E_29 leads to E_30 being overwritten with 0 instead of being
                        // flagged, and no mark is added or removed here.
                        if (E_29 < 0)
                        {
                            // This write changes the sheet itself, so the new value is what later
                            // reads and saves will see.
                            sheet.Cells[29, 4].Value = 0;
                        }
                    }
                    double E_31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_31"));
                    double E_33 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_33"));
                    // When E_31 is negative, the 10% rule is skipped and any existing mark on E_33
                    // is kept.
                    if (E_31 >= 0)
                    {

                        // For example, E_31 = 1,000,000 allows E_33 up to 100,000, so E_33 =
                        // 150,000 is marked pink.
                        if (E_33 > E_31 * 0.1)
                        {
                            // Row 32, column 4 is E_33 in zero-based terms.
                            HTKKFile.SetNodeBackGroundPink(sheet, 32, 4, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_94")));
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 32, 4);
                        }
                    }
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[10].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[10].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[10].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates sheet 24: it compares revenue E_28 with O_64 on the main sheet, and checks the
        /// amount in F_26 against a 200,000,000,000 ceiling, scaled to twelve months when the tax
        /// period is longer than a year.
        /// </summary>
        private void checkPLND114(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(25, out warningLevel);
                SheetView sheet = winFpSpread.Sheets[24];

                if (sheet.Visible == true)
                {
                    double soDuocKhauTru = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_26"));
                    double soDoanhThuCT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_28"));
                    double tongDT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_64"));

                    // The values are compared as doubles with exact inequality, so any difference
                    // at all raises the warning.
                    if (soDoanhThuCT != tongDT)
                    {
                        // The yellow mark goes on O_64 of sheet 0 (row 63 zero-based), not on this
                        // sheet, though the message text comes from this sheet's E_123 entry.
                        HTKKFile.SetNodeBackGroundYellow(winFpSpread.Sheets[0], 63, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_123")));
                        warningLevel = 1;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(winFpSpread.Sheets[0], 63, HTKKFile.ColumnLettersToIndex("O") - 1);
                    }

                    string TuNgay = PeriodInfo.TuNgay;
                    string denNgay = PeriodInfo.DenNgay;
                    // Both period dates are parsed in day/month/year form.
                    DateTime tuNgay = ConvertHelpers.ConvertToDateTime(TuNgay, "dd/MM/yyyy");
                    DateTime DenNgay = ConvertHelpers.ConvertToDateTime(denNgay, "dd/MM/yyyy");
                    int thangSoSanh = 0;
                    // The count of months includes both ends. For 01/01 to 31/12 of one year it is
                    // 12 − 1 + 1 = 12, and for 01/07 of one year to 31/12 of the next it is 12 − 7
                    // + 12 + 1 = 18.
                    if (DenNgay.Year == tuNgay.Year)
                        thangSoSanh = DenNgay.Month - tuNgay.Month + 1;
                    else
                        thangSoSanh = 12 - tuNgay.Month + DenNgay.Month + 1;

                    double soTiboiThuong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "F_26"));

                    // Periods longer than twelve months are scaled to an annual figure before the
                    // comparison; shorter or equal periods use F_26 as is.
                    if (thangSoSanh > 12)
                    {
                        // For example, with 18 months and F_26 = 270,000,000,000, the annual
                        // figure is 180,000,000,000, which does not exceed the ceiling, so the
                        // mark is cleared.
                        if ((soTiboiThuong / thangSoSanh) * 12 > 200000000000)
                        {
                            // The mark is placed on row 25, column E (E_26), while the amount
                            // tested is read from F_26.
                            HTKKFile.SetNodeBackGroundYellow(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_124")));
                            warningLevel = 1;
                            // A modal message box opens each time this branch runs and blocks the
                            // validation pass until the user closes it.
                            frmMessage TTin = new frmMessage("0510", "3", "", "Thông báo");
                            TTin.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1);
                        }
                    }
                    else
                    {
                        // For a period of twelve months or less, F_26 is compared directly with
                        // the ceiling.
                        if (soTiboiThuong > 200000000000)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_124")));
                            warningLevel = 1;
                            // This branch shows the same modal message as the longer-period
                            // branch.
                            frmMessage TTin = new frmMessage("0510", "3", "", "Thông báo");
                            TTin.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1);
                        }
                    }

                    // The tab at index 24 is colored from the level, which is set to 1 by either
                    // yellow rule.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[24].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[24].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[24].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

        }

        /// <summary>
        /// Walks the rows of the first table on sheet 15 and removes the column T mark from every
        /// row that does not need validation.
        /// </summary>
        private void checkPL3_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(15, out warningLevel);

                bool check = false;
                SheetView sheet = winFpSpread.Sheets[15];

                if (sheet.Visible == true)
                {
                    // This value is computed from the stored row values before the loop runs.
                    int maxRowDefine = ToKhaiInfo.SheetInfos[15].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo pl32Sheet = ToKhaiInfo.SheetInfos[15];
                    HTKKCMCTableInfo TableInfo = pl32Sheet.Tables[0];
                    int DataLocationTemplateRowStart = TableInfo.Location.DataLocationTemplateRowStart - 1;
                    // The row format is used together with each row's values to decide whether
                    // that row has to be validated.
                    HTKKCMCRowInfo Rowformat = TableInfo.RowsInfo;
                    for (int j = 0; j < TableInfo.RowsValues.Count; j++)
                    {
                        // Each stored row's values are copied into an array for HaveToValidateRow.
                        string[] aRowData = TableInfo.RowsValues[j].RowValue.ToArray();
                        bool isCheck = GeneralFunctions.HaveToValidateRow(Rowformat, aRowData);
                        // Rows that need validation keep whatever mark they already have, since
                        // only the other rows are cleared.
                        if (!isCheck)
                        {
                            // DataLocationTemplateRowStart is zero-based here, so row j of the
                            // table maps to sheet row DataLocationTemplateRowStart + j in column
                            // T.
                            HTKKFile.RemoveValidate(sheet, DataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("T") - 1);
                        }
                        else
                            check = true;
                    }
                    // Nothing in this method raises the level, so the tab color depends only on
                    // the value stored for key 15.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[15].BackColor = Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[15].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[15].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                // On an exception, the rows not yet cleared keep their marks and the tab color is
                // left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
