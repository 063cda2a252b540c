/*
 * Runs validation passes over appendix sheets of a FarPoint spreadsheet form, one method per
 * sheet, all with the same flow. Each method starts from the warning level stored for its sheet
 * index in the levelWarning dictionary, or 0 when there is none, and does nothing unless that
 * sheet is visible. It then reads cells by name, marks failing cells pink (level 2) or yellow
 * (level 1) with a message, and clears the mark on passing cells. Finally it colours the sheet's
 * tab Pink, Yellow or White from the resulting level. Several checks read cells on the first sheet
 * or on another appendix sheet, so those values must be current before the check runs. Exceptions
 * are logged and swallowed, so marks set before a failure stay in place and the tab colour is not
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;

using FarPoint.Win;
using FarPoint.Win.Spread;


using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Validates the loss-carryforward sheet at index PL3_2A over five data rows (sheet rows 26
        /// to 30) plus a total row, and combines the result with the first sheet's O_48 to O_50
        /// totals.
        /// </summary>
        private void checkPL3_2A(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // Any exception here, such as a sheet index that is out of range, is logged in the
            // catch below, and the checks after the failing line are skipped.
            try
            {

                int level;
                // When the dictionary has no entry for this sheet, TryGetValue leaves level at 0,
                // so the tab ends White unless a check below fails. The updated level is used only
                // for the tab colour and is never written back to the dictionary.
                levelWarning.TryGetValue((int)TNDN03FormType.FormType.PL3_2A, out level);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_2A];

                // A hidden sheet is skipped entirely, so its earlier marks and tab colour are left
                // as they were.
                if (sheet.Visible)
                {
                    #region Validate
                    // Each year cell converts to 0 when it is empty or not a number, and 0 never
                    // exceeds the filing year, so blank rows pass the year check.
                    int yes = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_26"), 0);
                    int yes1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_27"), 0);
                    int yes2 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_28"), 0);
                    int yes3 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_29"), 0);
                    int yes4 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_30"), 0);
                    // The filing year comes from the period info, not from the sheet. If it does
                    // not convert, it becomes 0, and then every non-zero year in C_26..C_30 is
                    // flagged.
                    int Nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] Nams = new int[] { yes, yes1, yes2, yes3, yes4 };
                    for (int i = 0; i < Nams.Length; i++)
                    {
                        // Only a year greater than the filing year fails, so a loss year equal to
                        // the filing year passes. Example: filing year 2022 with C_27 = 2023 fails
                        // at i = 1.
                        if (Nams[i] > Nam)
                        {
                            // Zero-based row i + 25 and column 2 are the cell C_(26 + i), so i = 0
                            // marks C_26. The same offset is used for columns D and M below.
                            HTKKFile.SetNodeBackGroundPink(sheet, i + 25, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            level = 2;
                        }
                        else
                        {
                            // The mark is cleared on every passing row, so fixing a year removes
                            // the pink mark on the next run.
                            HTKKFile.RemoveValidate(sheet, i + 25, 2);
                        }
                    }

                    // Kiểm tra số lỗ kết chuyển thực tế
                    double L1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_26"));
                    // The D, H and M arrays are indexed together, so element i of each one comes
                    // from the same sheet row 26 + i.
                    double L2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_27"));
                    double L3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_28"));
                    double L4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_29"));
                    double L5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_30"));
                    double[] L = { L1, L2, L3, L4, L5 };

                    // Thu nhập ghi nhận trong năm
                    double H1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_26"));
                    double H2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_27"));
                    double H3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_28"));
                    double H4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_29"));
                    double H5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_30"));
                    double[] H = { H1, H2, H3, H4, H5 };

                    // Lỗ đã được chuyển
                    double M1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_26"));
                    double M2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_27"));
                    double M3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_28"));
                    double M4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_29"));
                    double M5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_30"));
                    double[] M = { M1, M2, M3, M4, M5 };
                    // The yellow message is read once from the sheet's message table under E_14
                    // and reused for every failing row.
                    string messageL = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_14"));
                    for (int i = 0; i < L.Length; i++)
                    {
                        // The check warns when the D value is less than H plus M. Example: D =
                        // 100, H = 60 and M = 50 gives 100 < 110, so column D of that row turns
                        // yellow. D = 110 would pass.
                        if (L[i] < (H[i] + M[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, i + 25, 3, messageL);
                            // A yellow finding raises the level only from 0 to 1, so it never
                            // hides an earlier pink level of 2.
                            if (level == 0)
                                level = 1;
                        }
                        else
                            HTKKFile.RemoveValidate(sheet, i + 25, 3);
                    }

                    // Tổng lỗ đã chuyển
                    double M31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_32"));
                    // lỗ chuyển còn kết chuyển
                    double R31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "R_32"));
                    // These three totals come from the first sheet (index 0), not from this
                    // appendix, so they must be filled in before this check means anything.
                    double total1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double total2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double total3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));
                    string messageTotal = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19"));
                    // Both conditions must hold. Example: O_48 = 100 and O_49 = 30 give 70. With
                    // M_32 + R_32 = 80 and O_50 = 50, the row is flagged. With O_50 = 70, the
                    // second condition fails and the mark is cleared.
                    if ((M31 + R31) > (total1 - total2) && total3 < (total1 - total2))
                    {
                        // Row 31 and column 17 are zero-based, which is cell R_32.
                        HTKKFile.SetNodeBackGroundPink(sheet, 31, 17, messageTotal);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidateBackGround(sheet, 31, 17);
                    #endregion
                    // Validate màu tab sheet
                    if (level == 2)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_2A].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_2A].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_2A].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Only the method name and the exception are logged. The user gets no dialog, and
                // the tab keeps its previous colour.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validate các sheet số lỗ chuyển theo NĐ123
        /// </summary>
        private void checkPL3_2B(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // Runs the same year, carryforward and total checks as checkPL3_2A, against the sheet
            // at index PL3_2B and the same first-sheet totals.
            try
            {
                int level;
                // As in checkPL3_2A, a missing dictionary entry starts the level at 0.
                levelWarning.TryGetValue((int)TNDN03FormType.FormType.PL3_2B, out level);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_2B];

                if (sheet.Visible)
                {
                    #region Validate
                    // Here each cell value has ToString() called on it before conversion. A null
                    // cell value therefore throws, the catch below logs it, and the remaining
                    // checks and the tab colour are skipped.
                    int yes = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_26").ToString(), 0);
                    int yes1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_27").ToString(), 0);
                    int yes2 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_28").ToString(), 0);
                    int yes3 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_29").ToString(), 0);
                    int yes4 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheet, "C_30").ToString(), 0);
                    // The year comparison is the same as in checkPL3_2A: only years greater than
                    // PeriodInfo.Nam are flagged, and unconvertible years count as 0.
                    int Nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] Nams = new int[] { yes, yes1, yes2, yes3, yes4 };
                    for (int i = 0; i < Nams.Length; i++)
                    {
                        if (Nams[i] > Nam)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, i + 25, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, i + 25, 2);
                        }
                    }

                    // Kiểm tra số lỗ kết chuyển thực tế
                    double L1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_26"));
                    double L2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_27"));
                    double L3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_28"));
                    double L4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_29"));
                    double L5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "D_30"));
                    double[] L = { L1, L2, L3, L4, L5 };

                    // Thu nhập ghi nhận trong năm
                    double H1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_26"));
                    double H2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_27"));
                    double H3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_28"));
                    double H4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_29"));
                    double H5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "H_30"));
                    double[] H = { H1, H2, H3, H4, H5 };

                    // Lỗ đã được chuyển
                    double M1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_26"));
                    double M2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_27"));
                    double M3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_28"));
                    double M4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_29"));
                    double M5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_30"));
                    double[] M = { M1, M2, M3, M4, M5};
                    string messageL = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_14"));
                    for (int i = 0; i < L.Length; i++)
                    {
                        // The row warns when the D value is less than H plus M. For example, D =
                        // 40, H = 25 and M = 20 gives 40 < 45, so column D of that row turns
                        // yellow.
                        if (L[i] < (H[i] + M[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, i + 25, 3, messageL);
                            if (level == 0)
                                level = 1;
                        }
                        else
                            HTKKFile.RemoveValidate(sheet, i + 25, 3);
                    }

                    // Tổng lỗ đã chuyển
                    double M31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "M_32"));
                    // lỗ chuyển còn kết chuyển
                    double R31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "R_32"));
                    // These totals are read from the first sheet, so this sheet's result depends
                    // on the first sheet's O_48 to O_50.
                    double total1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double total2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double total3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));
                    string messageTotal = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19"));
                    // M_32 + R_32 is flagged only when it exceeds O_48 − O_49 and O_50 is also
                    // below that difference.
                    if ((M31 + R31) > (total1 - total2) && total3 < (total1 - total2))
                    {
                        // R_32 is zero-based row 31, column 17.
                        HTKKFile.SetNodeBackGroundPink(sheet, 31, 17, messageTotal);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidateBackGround(sheet, 31, 17);
                    #endregion

                    // Validate màu tab sheet
                    if (level == 2)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_2B].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_2B].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_2B].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_3A(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // do not check anything on this sheet
        }

        private void checkPL3_3B(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
        }


        /// <summary>
        /// Validate sheet "Ưu đãi thuế TNDN đối với doanh nghiệp Hi-tech"
        /// </summary>
        private void checkPL3_3C(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // Validates one pair of values for each table described in the sheet metadata at index
            // PL3_3C, all in column X.
            try
            {
                int level;
                // The level starts at the stored value for this sheet, or 0 when there is none.
                levelWarning.TryGetValue((int)TNDN03FormType.FormType.PL3_3C, out level);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_3C];
                if (sheet.Visible)
                {
                    #region Validate
                    // The table count comes from ToKhaiInfo's sheet metadata, not from the
                    // spreadsheet. Each table is checked on its own, and a sheet with no tables
                    // skips the loop and only gets its tab coloured.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[(int)TNDN03FormType.FormType.PL3_3C].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[(int)TNDN03FormType.FormType.PL3_3C].Tables[i];
                        // The row numbers come from the table header's static cells at positions
                        // 13 and 12 and are used as 1-based numbers in the cell name. Example: a
                        // RowIndex of 40 reads cell X_40.
                        double value13 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_3C], "X_" + table.Header.StaticCells[13].CellTemplate.RowIndex));
                        double value8 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_3C], "X_" + table.Header.StaticCells[12].CellTemplate.RowIndex));
                        // The check fails when the value on the row of static cell 13 exceeds the
                        // value on the row of static cell 12. Equal values pass.
                        if (value13 > value8)
                        {
                            // Marking needs zero-based indexes, so one is subtracted from both the
                            // row number and the column index returned by
                            // ColumnLettersToIndex("X").
                            HTKKFile.SetNodeBackGroundPink(sheet, table.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_26")));
                            level = 2;
                        }
                        else
                        {
                            // Clearing uses the same zero-based cell as the pink mark, so a
                            // corrected value removes its own mark.
                            HTKKFile.RemoveValidate(sheet, table.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1);
                        }
                    }
                    
                    #endregion

                    // Validate màu tab sheet
                    if (level == 2)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_3C].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_3C].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_3C].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validate sheet "Giảm thuế TNDN đối với doanh nghiệp nhỏ và vừa"
        /// </summary>
        private void checkPL3_4(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // Checks each data row of the first table at index PL3_4, comparing column AR against
            // columns AN and Z on the same row.
            try
            {
                int level;
                levelWarning.TryGetValue((int)TNDN03FormType.FormType.PL3_4, out level);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_4];
                if (sheet.Visible)
                {
                    #region Validate
                    // DataLocationTemplateRowStart is used as a 1-based row number, and
                    // subtracting one gives the zero-based sheet row of the first data row.
                    int start = ToKhaiInfo.SheetInfos[(int)TNDN03FormType.FormType.PL3_4].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    // This is a row count, not an end row. The loop runs over RowsValues.Count
                    // rows starting at start, so an empty table checks nothing.
                    int end = ToKhaiInfo.SheetInfos[(int)TNDN03FormType.FormType.PL3_4].Tables[0].RowsValues.Count;
                    for (int i = 0; i < end; i++)
                    {
                        // Cells are read directly by zero-based row and column, so
                        // ColumnLettersToIndex must be reduced by one here, as for the marks.
                        double AR = ConvertHelpers.ConvertToDouble(sheet.Cells[i + start, HTKKFile.ColumnLettersToIndex("AR") - 1].Value);
                        double AN = ConvertHelpers.ConvertToDouble(sheet.Cells[i + start, HTKKFile.ColumnLettersToIndex("AN") - 1].Value);
                        double Z = ConvertHelpers.ConvertToDouble(sheet.Cells[i + start, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);

                        // AR fails when it exceeds either AN or Z. Example: AR = 50, AN = 60 and Z
                        // = 40 fails because 50 > 40, and the AR cell of that row turns pink.
                        if (AR > AN || AR > Z)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, i + start, HTKKFile.ColumnLettersToIndex("AR") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_25")));
                            level = 2;
                        }
                        else
                        {
                            // The mark is cleared per row, so each row's colour depends only on
                            // its own values.
                            HTKKFile.RemoveValidate(sheet, i + start, HTKKFile.ColumnLettersToIndex("AR") - 1);
                        }
                    }
                    #endregion

                    // Validate màu tab sheet
                    if (level == 2)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_4].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_4].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_4].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validate sheet "Giảm thuế TNDN trong trường hợp đặc biệt theo Quyết định 08/2021/QĐ-TTg"
        /// </summary>
        private void checkPL3_5(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // Checks two limits on the sheet at index PL3_5. One of them compares against a cell
            // on the sheet at index 5, which is the PL3_2B index in the enum below.
            try
            {
                int level;
                // The level starts at the stored value for this sheet, or 0 when there is none.
                levelWarning.TryGetValue((int)TNDN03FormType.FormType.PL3_5, out level);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TNDN03FormType.FormType.PL3_5];
                if (sheet.Visible)
                {
                    #region Validate
                    double value1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_29"));
                    double value2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_30"));
                    // M_32 is read from sheet 5 even when that sheet is hidden. The visibility
                    // test below keeps a hidden sheet's value from causing a mark.
                    double value3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[5], "M_32"));
                    // The E_30 limit is checked only when E_29 is positive. When E_29 is zero, no
                    // mark is set or cleared on this branch.
                    if (value1 > 0)
                    {
                        // E_30 fails when it exceeds sheet 5's M_32 and sheet 5 is visible.
                        // Example: E_30 = 120 and M_32 = 100 fails. If sheet 5 is hidden, the else
                        // branch clears the mark instead.
                        if (value2 > value3 && winFpSpread.Sheets[5].Visible)
                        {
                            // Row 29 and column 4 are zero-based, which is cell E_30.
                            HTKKFile.SetNodeBackGroundPink(sheet, 29, 4, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_93")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 29, 4);
                        }
                    }
                    else
                    {
                        if (value1 < 0)
                        {
                            // A negative E_29 writes 0 into the cell at row 29, column 4, which is
                            // the same cell the E_30 check marks. This changes the sheet's data,
                            // not only its colour.
                            sheet.Cells[29, 4].Value = 0;
                        }
                    }

                    double value3a = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_31"));
                    double value4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_33"));
                    // The 10% limit is checked only when E_31 is zero or more. When E_31 is
                    // negative, no mark is set or cleared.
                    if(value3a >=0)
                    {
                        // E_33 may be at most one tenth of E_31. Example: E_31 = 1000 gives a
                        // limit of 100, so E_33 = 150 fails and E_33 = 100 passes.
                        if(value4 > value3a*0.1)
                        {
                            // Row 32 and column 4 are zero-based, which is cell E_33.
                            HTKKFile.SetNodeBackGroundPink(sheet, 32, 4, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_94")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 32, 4);
                        }
                    }
                    #endregion  

                    // Validate màu tab sheet
                    if (level == 2)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_5].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_5].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PL3_5].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Validate sheet "Phụ lục 01-1/NĐ-CP"
        /// </summary>
        private void checkPLND114(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // Compares this appendix (index PLND114) with the first sheet, then tests F_26 against
            // a yearly threshold that is scaled for periods longer than twelve months.
            try
            {
                int level;
                // The level starts at the stored value for this sheet, or 0 when there is none.
                // The checks below assign 1 directly instead of only raising it from 0.
                levelWarning.TryGetValue((int)TNDN03FormType.FormType.PLND114, out level);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TNDN03FormType.FormType.PLND114];
                if (sheet.Visible)
                {
                    #region Validate
                    // E_26 is read here but is not used by any check that follows.
                    double E_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_26"));
                    double E_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_28"));
                    double O_64 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_64"));
                    // This check marks the first sheet, not this appendix. Cell O_64 (zero-based
                    // row 63, column O) turns yellow whenever E_28 differs from it, yet the level
                    // that is set only affects this appendix's tab.
                    if (E_28 != O_64)
                    {
                        HTKKFile.SetNodeBackGroundYellow(winFpSpread.Sheets[0], 63, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_123")));
                        level = 1;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(winFpSpread.Sheets[0], 63, HTKKFile.ColumnLettersToIndex("O") - 1);
                    }
                    string tuNgay = PeriodInfo.TuNgay;
                    string denNgay = PeriodInfo.DenNgay;
                    // Both period bounds are parsed as day/month/year strings. Only their year and
                    // month are used.
                    DateTime t = ConvertHelpers.ConvertToDateTime(tuNgay, "dd/MM/yyyy");
                    DateTime d = ConvertHelpers.ConvertToDateTime(denNgay, "dd/MM/yyyy");
                    int months = 0;
                    // The month count includes both ends. In the same year, start month 3 and end
                    // month 8 gives 8 − 3 + 1 = 6. In different years, start month 4 and end month
                    // 3 gives (12 − 4) + 3 + 1 = 12, and start month 1 and end month 6 gives 18.
                    if (d.Year == t.Year)
                        months = d.Month - t.Month + 1;
                    else
                        months = (12 - t.Month) + d.Month + 1;
                    // F_26 is the value tested against the threshold, but the yellow mark goes on
                    // column E of the same row, zero-based row 25.
                    double F_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "F_26"));
                    // For a period of twelve months or fewer, F_26 is compared as it is. Longer
                    // periods are scaled to twelve months first.
                    if (months <= 12)
                    {
                        if (F_26 > 200000000000)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_124")));
                            level = 1;
                            // Besides marking the cell, this opens a modal notice by message code.
                            // It blocks until the user closes it and appears again on every run in
                            // which the limit is exceeded.
                            frmMessage fMessage = new frmMessage("0510", "3", "", "Thông báo");
                            fMessage.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1);
                        }
                    }
                    else
                    {
                        // The scaling turns the value into a twelve-month amount. Example: for an
                        // 18-month period, F_26 = 270 × 10^9 becomes 270 / 18 × 12 = 180 × 10^9,
                        // which is not above the threshold, so the mark is cleared.
                        if ((F_26 / months) * 12 > 200000000000)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_124")));
                            level = 1;
                            frmMessage fMessage = new frmMessage("0510", "3", "", "Thông báo");
                            fMessage.ShowDialog();
                        }
                        else
                        {
                            // This clears the background mark set on column E above, by the same
                            // call used in the twelve-month branch.
                            HTKKFile.RemoveValidateBackGround(sheet, 25, HTKKFile.ColumnLettersToIndex("E") - 1);
                        }
                    }

                    #endregion
                    // Validate màu tab sheet
                    if (level == 2)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PLND114].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PLND114].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[(int)TNDN03FormType.FormType.PLND114].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // On any failure, including an unparsable period date, the error is logged and the
                // tab colour stays as it was.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet indexes of the appendices that the checks above address by name (the same
        /// indexes the Refresh_/CellChange_ handlers of this class use).
        /// </summary>
        private sealed class TNDN03FormType
        {
            public enum FormType
            {
                PL3_2A = 4,
                PL3_2B = 5,
                PL3_3C = 8,
                PL3_4 = 9,
                PL3_5 = 10,
                PLND114 = 24
            }
        }
    }
}
