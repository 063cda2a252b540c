/*
 * Runs validation checks on spreadsheet sheets 4, 5, 8, 9, 10 and 24. Each method reads cells from
 * its own sheet, and some also read from sheet 0 or sheet 5. A failing cell is marked pink as an
 * error or yellow as a warning, and the mark is removed once the value passes. Each method starts
 * from the level already stored for its sheet index in levelWarning, raises it as checks fail,
 * then colours that sheet's tab: pink for 2, yellow for 1, white otherwise. A hidden sheet is
 * skipped, and any exception is logged under the method's name.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using FarPoint.Win.Spread;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Checks sheet 4 in three groups: the year of each loss row, the loss amounts in each of
        /// the five rows, and the carried-forward total against figures on sheet 0.
        /// </summary>
        private void checkPL3_2A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue leaves level at 0 when key 4 is missing, so the checks then start
                // from "no problem". The level computed here only drives the tab colour; it is not
                // written back into levelWarning.
                levelWarning.TryGetValue(4, out level);
                SheetView SheetPl3_2A = winFpSpread.Sheets[4];
                // A hidden sheet keeps its old cell marks and tab colour untouched.
                if (SheetPl3_2A.Visible)
                {
                    #region Validate năm phát sinh lỗ
                    // The five year cells C_26..C_30 convert to 0 when they are empty or not
                    // numeric, so blank rows always pass the year test.
                    int N01 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2A, "C_26"), 0);
                    int N02 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2A, "C_27"), 0);
                    int N03 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2A, "C_28"), 0);
                    int N04 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2A, "C_29"), 0);
                    int N05 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2A, "C_30"), 0);
                    int Nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] ListValue = { N01, N02, N03, N04, N05 };
                    for (int i = 0; i < ListValue.Length; i++)
                    {
                        // Only a year strictly after the period year is flagged, so a year equal
                        // to PeriodInfo.Nam passes. Example: with Nam 2023, a row holding 2024 is
                        // marked and 2023 is not.
                        if (ListValue[i] > Nam)
                        {
                            // Mark positions are zero-based while cell ids are 1-based: i = 0
                            // targets row 25, column 2, which is the cell read as C_26.
                            HTKKFile.SetNodeBackGroundPink(SheetPl3_2A, i + 25, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            // An error is always level 2, whatever level was stored before.
                            level = 2;
                        }
                        else
                        {
                            // Clearing on pass is needed because a mark from an earlier run would
                            // otherwise stay after the user corrects the year.
                            HTKKFile.RemoveValidate(SheetPl3_2A, i + 25, 2);
                        }
                    }
                    #endregion

                    #region Kiểm tra số lỗ PL3-2
                    double E_D01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "D_26"));
                    double E_D02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "D_27"));
                    double E_D03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "D_28"));
                    double E_D04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "D_29"));
                    double E_D05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "D_30"));
                    double[] ListValueD = { E_D01, E_D02, E_D03, E_D04, E_D05 };
                    double E_H01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "H_26"));
                    double E_H02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "H_27"));
                    double E_H03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "H_28"));
                    double E_H04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "H_29"));
                    double E_H05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "H_30"));
                    double[] ListValueH = { E_H01, E_H02, E_H03, E_H04, E_H05 };
                    double E_M01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "M_26"));
                    double E_M02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "M_27"));
                    double E_M03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "M_28"));
                    double E_M04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "M_29"));
                    double E_M05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "M_30"));
                    double[] ListValueM = { E_M01, E_M02, E_M03, E_M04, E_M05 };
                    for (int i = 0; i < ListValueD.Length; i++)
                    {
                        // A row fails when D is smaller than H plus M. Example: D = 100, H = 60, M
                        // = 50 gives 100 < 110, so column D (index 3) of that row turns yellow.
                        // Equal values pass.
                        if (ListValueD[i] < ListValueH[i] + ListValueM[i])
                        {
                            HTKKFile.SetNodeBackGroundYellow(SheetPl3_2A, i + 25, 3, HTKKFile.GetMessage(SheetPl3_2A,GeneralFunctions.ArrayCellId("E_14")));
                            // A warning only lifts level from 0 to 1, so an error found earlier in
                            // this method or stored in levelWarning is never lowered.
                            if (level == 0)
                                level = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_2A, i + 25, 3);
                        }
                    }
                    #endregion

                    #region Kiểm tra lỗ phần bổ sung và chốt
                    double m32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "M_32"));
                    double r32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2A, "R_32"));
                    // These three values come from sheet 0, not from this sheet, so this check
                    // depends on the main sheet being filled in first.
                    double o48 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double o49 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double o50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));
                    // Both conditions must hold: M_32 + R_32 exceeds O_48 − O_49, and O_50 is
                    // below that same difference. Example: O_48 = 500 and O_49 = 100 give 400;
                    // with M_32 + R_32 = 450 and O_50 = 300, R_32 (row 31, column 17) is marked
                    // pink. If O_50 were 400 or more, nothing would be marked.
                    if (((m32 + r32) > (o48 - o49)) && o50 < (o48 - o49))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetPl3_2A, 31, 17, HTKKFile.GetMessage(SheetPl3_2A, GeneralFunctions.ArrayCellId("E_19")));
                        level = 2;
                    }
                    else
                    {
                        // This uses RemoveValidateBackGround rather than RemoveValidate, unlike
                        // the other passes in this method.
                        HTKKFile.RemoveValidateBackGround(SheetPl3_2A, 31, 17);
                    }
                    #endregion

                    // The tab colour summarises the highest level reached across the stored value
                    // and every check above.
                    if (level == 2)
                        winFpSpread.TabStrip[4].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[4].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[4].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed. Marks already set stay, while the tab colour for
                // this sheet is not updated on this run.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the same three groups of checks as checkPL3_2A, but on sheet 5 with levelWarning
        /// key 5 and tab 5. It also compares against the same sheet 0 cells O_48, O_49 and O_50.
        /// </summary>
        private void checkPL3_2B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(5, out level);
                SheetView SheetPl3_2B = winFpSpread.Sheets[5];
                if (SheetPl3_2B.Visible)
                {
                    #region Validate năm phát sinh lỗ
                    // Unlike checkPL3_2A, each year value is turned into a string with ToString
                    // before conversion, so the returned object must not be null at this point.
                    int N01 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2B, "C_26").ToString(), 0);
                    int N02 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2B, "C_27").ToString(), 0);
                    int N03 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2B, "C_28").ToString(), 0);
                    int N04 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2B, "C_29").ToString(), 0);
                    int N05 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(SheetPl3_2B, "C_30").ToString(), 0);
                    int Nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] ListValue = { N01, N02, N03, N04, N05 };
                    for (int i = 0; i < ListValue.Length; i++)
                    {
                        if (ListValue[i] > Nam)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetPl3_2B, i + 25, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_2B, i + 25, 2);
                        }
                    }
                    #endregion

                    #region Kiểm tra số lỗ PL3-2
                    double E_D01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "D_26"));
                    double E_D02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "D_27"));
                    double E_D03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "D_28"));
                    double E_D04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "D_29"));
                    double E_D05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "D_30"));
                    double[] ListValueD = { E_D01, E_D02, E_D03, E_D04, E_D05 };
                    double E_H01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "H_26"));
                    double E_H02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "H_27"));
                    double E_H03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "H_28"));
                    double E_H04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "H_29"));
                    double E_H05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "H_30"));
                    double[] ListValueH = { E_H01, E_H02, E_H03, E_H04, E_H05 };
                    double E_M01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "M_26"));
                    double E_M02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "M_27"));
                    double E_M03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "M_28"));
                    double E_M04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "M_29"));
                    double E_M05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "M_30"));
                    double[] ListValueM = { E_M01, E_M02, E_M03, E_M04, E_M05 };
                    for (int i = 0; i < ListValueD.Length; i++)
                    {
                        // Same rule as on sheet 4: D below H + M gives a yellow warning on column
                        // D of that row.
                        if (ListValueD[i] < ListValueH[i] + ListValueM[i])
                        {
                            HTKKFile.SetNodeBackGroundYellow(SheetPl3_2B, i + 25, 3, HTKKFile.GetMessage(SheetPl3_2B,GeneralFunctions.ArrayCellId("E_14")));
                            if (level == 0)
                                level = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_2B, i + 25, 3);
                        }
                    }
                    #endregion

                    #region Kiểm tra lỗ phần bổ sung và chốt
                    double m32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "M_32"));
                    double r32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_2B, "R_32"));
                    double o48 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double o49 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double o50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));
                    // Same test as on sheet 4, but using this sheet's M_32 and R_32. Example: O_48
                    // − O_49 = 400, M_32 + R_32 = 401 and O_50 = 0 give a pink mark on R_32.
                    if (((m32 + r32) > (o48 - o49)) && o50 < (o48 - o49))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetPl3_2B, 31, 17, HTKKFile.GetMessage(SheetPl3_2B, GeneralFunctions.ArrayCellId("E_19")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(SheetPl3_2B, 31, 17);
                    }
                    #endregion

                    if (level == 2)
                        winFpSpread.TabStrip[5].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[5].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[5].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_3A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
        }

        private void checkPL3_3B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

        }

        /// <summary>
        /// Checks, for each table listed for sheet 8, that column X on one header row does not
        /// exceed column X on another header row.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(8, out level);
                SheetView SheetPl3_3C = winFpSpread.Sheets[8];
                if (SheetPl3_3C.Visible)
                {
                    #region Kiểm tra cột X
                    // One comparison is made per table, so the number of checks follows
                    // ToKhaiInfo.SheetInfos[8].Tables rather than a fixed row range.
                    for (int j = 0; j < ToKhaiInfo.SheetInfos[8].Tables.Count; j++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[8].Tables[j];
                        double x;
                        double xa;
                        // Header static cells 13 and 12 supply the rows. RowIndex is used as a
                        // 1-based cell id here and reduced by 1 when marking; for example,
                        // RowIndex 20 reads "X_20" and marks zero-based row 19. A header with
                        // fewer than 14 static cells throws, which skips the remaining tables and
                        // the tab colouring.
                        x = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + (table.Header.StaticCells[13].CellTemplate.RowIndex)));
                        xa = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + (table.Header.StaticCells[12].CellTemplate.RowIndex)));
                        // The value on cell 13's row must not be greater than the value on cell
                        // 12's row; equal values pass.
                        if (x > xa)
                        {
                            // The mark goes on the row of static cell 13, in column X converted to
                            // a zero-based index.
                            HTKKFile.SetNodeBackGroundPink(SheetPl3_3C, table.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(SheetPl3_3C,GeneralFunctions.ArrayCellId("E_26")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_3C, table.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1);
                        }
                    }
                    #endregion

                    if (level == 2)
                        winFpSpread.TabStrip[8].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[8].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[8].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks every data row of the first table on sheet 9, requiring column AR not to exceed
        /// either column AN or column Z.
        /// </summary>
        private void checkPL3_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(9, out level);
                SheetView SheetPl3_4 = winFpSpread.Sheets[9];
                if (SheetPl3_4.Visible)
                {
                    #region Kiểm tra cột AR
                    // Start is the zero-based first data row. Count follows the number of stored
                    // row values, so rows shown on the sheet beyond that count are not checked.
                    int Start = ToKhaiInfo.SheetInfos[9].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int Count = ToKhaiInfo.SheetInfos[9].Tables[0].RowsValues.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        double AR;
                        double AN;
                        double Z;
                        // Cells are read directly by zero-based row and column here, not through a
                        // cell-id string as in the other methods.
                        AR = ConvertHelpers.ConvertToDouble(SheetPl3_4.Cells[i + Start,HTKKFile.ColumnLettersToIndex("AR")-1].Value);
                        AN = ConvertHelpers.ConvertToDouble(SheetPl3_4.Cells[i + Start, HTKKFile.ColumnLettersToIndex("AN")-1].Value);
                        Z = ConvertHelpers.ConvertToDouble(SheetPl3_4.Cells[i + Start, HTKKFile.ColumnLettersToIndex("Z")-1].Value);
                        // Failing either limit flags the row. Example: AR = 50, AN = 40, Z = 60 is
                        // marked pink because 50 > 40, even though 50 ≤ 60.
                        if (AR > AN || AR > Z)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetPl3_4, i + Start, HTKKFile.ColumnLettersToIndex("AR") - 1, HTKKFile.GetMessage(SheetPl3_4,GeneralFunctions.ArrayCellId("E_25")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_4, i + Start, HTKKFile.ColumnLettersToIndex("AR") - 1);
                        }
                    }
                    #endregion

                    if (level == 2)
                        winFpSpread.TabStrip[9].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[9].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[9].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs two checks on sheet 10. E_30 is limited by M_32 on sheet 5 when E_29 is positive,
        /// and E_33 is limited to a tenth of E_31.
        /// </summary>
        private void checkPL3_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(10, out level);
                SheetView SheetPl3_5 = winFpSpread.Sheets[10];
                if (SheetPl3_5.Visible)
                {
                    #region E_29
                    double E29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_5, "E_29"));
                    double E30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_5, "E_30"));
                    // M_32 is read from sheet 5, so this check shares data with checkPL3_2B's
                    // sheet.
                    double M32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[5], "M_32"));
                    if (E29 > 0)
                    {
                        // The limit applies only while sheet 5 is visible. When sheet 5 is hidden,
                        // E_30 always passes and its mark is removed.
                        if (E30 > M32 && winFpSpread.Sheets[5].Visible)
                        {
                            // Row 29, column 4 is the cell read as E_30, so the mark lands on E_30
                            // while the condition is driven by E_29.
                            HTKKFile.SetNodeBackGroundPink(SheetPl3_5, 29, 4, HTKKFile.GetMessage(SheetPl3_5,GeneralFunctions.ArrayCellId("E_93")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_5, 29, 4);
                        }
                    }
                    else
                    {
                        // When E_29 is exactly 0, neither branch runs, and any earlier mark on
                        // E_30 stays as it was.
                        if (E29 < 0)
                        {
                            // A negative E_29 writes 0 into row 29, column 4, which is E_30, not
                            // E_29.
                            SheetPl3_5.Cells[29, 4].Value = 0;
                        }
                    }
                    #endregion

                    #region E_33
                    double E31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_5, "E_31"));
                    double E33 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPl3_5, "E_33"));
                    // A negative E_31 skips the test entirely, so an earlier mark on E_33 is not
                    // removed.
                    if (E31 >= 0)
                    {
                        // The limit is 10% of E_31. Example: E_31 = 1,000,000 gives a limit of
                        // 100,000, so E_33 = 150,000 is marked pink and 100,000 passes.
                        if (E33 > E31 * 0.1)
                        {
                            // Row 32, column 4 is the cell read as E_33.
                            HTKKFile.SetNodeBackGroundPink(SheetPl3_5, 32, 4, HTKKFile.GetMessage(SheetPl3_5,GeneralFunctions.ArrayCellId("E_94")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetPl3_5, 32, 4);
                        }
                    }
                    #endregion

                    if (level == 2)
                        winFpSpread.TabStrip[10].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[10].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[10].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 24 in two steps: E_28 is compared with O_64 on sheet 0, then F_26 is tested
        /// against a revenue threshold scaled to the length of the tax period. A breach of the
        /// threshold also opens a modal notice.
        /// </summary>
        private void checkPLND114(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(24, out level);
                SheetView SheetPlnd114 = winFpSpread.Sheets[24];
                if (SheetPlnd114.Visible)
                {
                    #region E_28
                    double E26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPlnd114, "E_26"));
                    double E28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPlnd114, "E_28"));
                    double O64 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_64"));
                    // The comparison uses exact double inequality, so any difference at all raises
                    // the warning.
                    if (E28 != O64)
                    {
                        // The warning is placed on sheet 0 at zero-based row 63, column O, which
                        // is O_64, while the level it sets colours tab 24.
                        HTKKFile.SetNodeBackGroundYellow(winFpSpread.Sheets[0], 63, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(SheetPlnd114,GeneralFunctions.ArrayCellId("E_123")));
                        // Level is assigned 1 outright rather than raised, so a level of 2 loaded
                        // from levelWarning drops to 1 here.
                        level = 1;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(winFpSpread.Sheets[0], 63, HTKKFile.ColumnLettersToIndex("O") - 1);
                    }
                    #endregion

                    #region Tháng hoạt động lỗi
                    string TuThang = PeriodInfo.TuNgay;
                    string DenThang = PeriodInfo.DenNgay;
                    // Both period bounds are parsed with the fixed pattern dd/MM/yyyy.
                    DateTime dtpTuThang = ConvertHelpers.ConvertToDateTime(TuThang, "dd/MM/yyyy");
                    DateTime dtpDenThang = ConvertHelpers.ConvertToDateTime(DenThang, "dd/MM/yyyy");
                    int TotalMonth = 0;
                    // Months are counted inclusively. Example: 01/07/2022 to 30/06/2023 gives 12 −
                    // 7 + 6 + 1 = 12, and 01/01/2022 to 31/03/2023 gives 15. The year difference
                    // is not used, so any cross-year span is counted as if the years were
                    // consecutive.
                    if (dtpDenThang.Year == dtpTuThang.Year)
                        TotalMonth = dtpDenThang.Month - dtpTuThang.Month + 1;
                    else
                        TotalMonth = 12 - dtpTuThang.Month + dtpDenThang.Month + 1;
                    // Despite its name, this variable holds the value of F_26.
                    double F18 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(SheetPlnd114, "F_26"));

                    // Periods of 12 months or less are compared without scaling, so a short period
                    // is held to the full-year threshold.
                    if (TotalMonth <= 12)
                    {
                        // The threshold is 200,000,000,000. On a breach, the yellow mark goes on
                        // zero-based row 25, column E, which is E_26 and not the F_26 that was
                        // tested.
                        if (F18 > 200000000000)
                        {
                            HTKKFile.SetNodeBackGroundYellow(SheetPlnd114, 25, HTKKFile.ColumnLettersToIndex("E") - 1, HTKKFile.GetMessage(SheetPlnd114,GeneralFunctions.ArrayCellId("E_124")));
                            level = 1;

                            var id = "0510";
                            var type = "3";
                            var content = "";
                            var title = "Thông báo";
                            // The dialog is modal, so validation pauses until the user closes it.
                            // It reappears on every run while the value stays over the threshold.
                            var frmMessage = new frmMessage(id, type, content, title);
                            frmMessage.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(SheetPlnd114, 25, HTKKFile.ColumnLettersToIndex("E") - 1);
                        }
                    }
                    else
                    {
                        // Longer periods are scaled to twelve months first. Example: F_26 =
                        // 240,000,000,000 over 15 months gives 240e9 / 15 × 12 = 192,000,000,000,
                        // which passes.
                        if (F18 / TotalMonth * 12 > 200000000000)
                        {
                            HTKKFile.SetNodeBackGroundYellow(SheetPlnd114, 25, HTKKFile.ColumnLettersToIndex("E") - 1, HTKKFile.GetMessage(SheetPlnd114,GeneralFunctions.ArrayCellId("E_124")));
                            level = 1;

                            var id = "0510";
                            var type = "3";
                            var content = "";
                            var title = "Thông báo";
                            var frmMessage = new frmMessage(id, type, content, title);
                            frmMessage.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(SheetPlnd114, 25, HTKKFile.ColumnLettersToIndex("E") - 1);
                        }
                    }
                    #endregion
                    // Because the first step can only assign 1 and the threshold check also
                    // assigns 1, this tab turns yellow or white, or pink only when the stored
                    // level was 2 and neither check failed.
                    if (level == 2)
                        winFpSpread.TabStrip[24].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[24].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[24].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
