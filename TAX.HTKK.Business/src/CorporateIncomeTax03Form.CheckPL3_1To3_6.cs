/*
 * Validates appendix sheets of a tax return that is shown in a FarPoint spread. The checks read
 * cell values from their own sheet, and sometimes from the main sheet 0. They mark failing cells
 * pink for errors or yellow for warnings, clear the marks on cells that pass, and then recolour
 * that sheet's tab. Each check starts from the level stored in levelWarning under its sheet index:
 * 0 means none, 1 yellow and 2 pink. In most checks an error sets the level to 2 and a warning
 * lifts it only from 0, so the tab shows the worst result; the dictionary is only read, never
 * written back. Any exception is logged with the method name and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        #region Validate

        /// <summary>
        /// Compares two pairs of amounts on sheet 1: E_24 above E_23 is an error (pink), and E_36
        /// above E_35 is a warning (yellow). Unlike the other checks it has no visibility test, so
        /// it always runs and always recolours tab 1.
        /// </summary>
        private void checkPL3_1A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                // TryGetValue leaves temp at 0 when key 1 is absent, so a sheet with no earlier
                // findings starts with no severity.
                levelWarning.TryGetValue(1, out temp);
                SheetView sheetView = winFpSpread.Sheets[1];
                double ALaiPhanBo = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_24"));
                double tmpALaiPhanBo = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_23"));
                // Element 1 of the ArrayCellId result goes in the row slot and element 0 in the
                // column slot; the literal 35, 4 used for E_36 below follows the same zero-based
                // row-then-column order.
                int[] indexCell = GeneralFunctions.ArrayCellId("E_24");
                // Only a strictly greater amount fails. Example: E_23 = 100 and E_24 = 120 marks
                // E_24 pink, while E_24 = 100 passes and clears the mark.
                if (ALaiPhanBo > tmpALaiPhanBo)
                {
                    // The message comes from HTKKFile.GetMessage using the position of id E_12,
                    // not from a literal; later checks use E_13, E_14, E_19, E_25, E_26, E_93 and
                    // E_94 the same way.
                    HTKKFile.SetNodeBackGroundPink(sheetView, indexCell[1], indexCell[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_12")));
                    // Here the error raises the level only while it is still 0, so an incoming
                    // level of 1 stays 1 and the tab ends yellow, not pink.
                    if (temp == 0) temp = 2;
                }
                else { HTKKFile.RemoveValidate(sheetView, indexCell[1], indexCell[0]); }


                // The second rule is only a warning, and it addresses E_36 directly by the
                // zero-based position row 35, column 4.
                double AChiMoRong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_36"));
                double tmpAChiMoRong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_35"));
                if (AChiMoRong > tmpAChiMoRong)
                {
                    HTKKFile.SetNodeBackGroundYellow(sheetView, 35, 4, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_13")));
                    // A warning never lowers an error: if E_24 already set temp to 2, the level
                    // stays 2.
                    if (temp == 0) temp = 1;
                }
                else { HTKKFile.RemoveValidate(sheetView, 35, 4); }

                // The tab index equals the sheet index, so this colour summarises sheet 1: 2 gives
                // pink, 1 gives yellow and anything else gives white.
                if (temp == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (temp == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (System.Exception ex)
            {
                // Swallowing the exception lets the caller go on to other sheets, but the tab
                // keeps its old colour if the failure came before the colouring step.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 2 has no cell rules here. The method only turns the incoming level under key 2
        /// into a tab colour, and only while the sheet is visible, so a hidden sheet's tab keeps
        /// its previous colour.
        /// </summary>
        private void checkPL3_1B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(2, out temp);
                SheetView sheetView = winFpSpread.Sheets[2];
                if (sheetView.Visible)
                {
                    if (temp == 2) winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        private void checkPL3_1C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(3, out temp);
                SheetView sheetView = winFpSpread.Sheets[3];
                if (sheetView.Visible)
                {
                    // E_50 of sheet 3 is compared with O_31 of the main sheet 0.
                    double ThueNS = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_50"));
                    double TNDNPB = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_31"));
                    int[] indexCell = GeneralFunctions.ArrayCellId("E_50");
                    // This method only clears the mark on E_50, and only when the two values are
                    // exactly equal as doubles; it never sets one. An existing mark therefore
                    // stays on any mismatch. Example: 500 and 500 clear it, while 500 and 500.5
                    // leave it.
                    if (ThueNS == TNDNPB) { HTKKFile.RemoveValidate(sheetView, indexCell[1], indexCell[0]); }
                    if (temp == 2) winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.White;

                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Validates five data rows (26 to 30) and one total row on sheet 4, then colours tab 4.
        /// checkPL3_2B applies the same three rules to sheet 5.
        /// </summary>
        private void checkPL3_2A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(4, out temp);
                SheetView sheetView = winFpSpread.Sheets[4];
                if (sheetView.Visible)
                {
                    // Cell ids are 1-based: C_26 to C_30 are zero-based rows 25 to 29, which the
                    // loop below reaches as i + 25 in column 2 (C).
                    int yearLo1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_26"), 0);
                    int yearLo2 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_27"), 0);
                    int yearLo3 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_28"), 0);
                    int yearLo4 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_29"), 0);
                    int yearLo5 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_30"), 0);
                    int yearKKVN = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] yearLoLst = { yearLo1, yearLo2, yearLo3, yearLo4, yearLo5 };

                    for (int i = 0; i < yearLoLst.Length; i++)
                    {
                        // Only a strictly later year fails. Example: with Nam = 2024, a row year
                        // of 2025 is marked pink at row i + 25, column 2, while 2024 passes and
                        // clears the mark.
                        if (yearLoLst[i] > yearKKVN)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, i + 25, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            // An error sets the level to 2 outright, whatever the incoming level
                            // was.
                            temp = 2;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, i + 25, 2); }
                    }

                    // Columns D, H and M of the same five rows feed the second rule. The arrays
                    // keep them aligned, so index i always means sheet row 26 + i.
                    double value01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_26"));
                    double value02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_27"));
                    double value03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_28"));
                    double value04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_29"));
                    double value05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_30"));

                    double calc01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_26"));
                    double calc02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_27"));
                    double calc03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_28"));
                    double calc04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_29"));
                    double calc05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_30"));

                    double actual01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_26"));
                    double actual02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_27"));
                    double actual03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_28"));
                    double actual04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_29"));
                    double actual05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_30"));

                    double[] arrData = { value01, value02, value03, value04, value05 };
                    double[] arrCalc = { calc01, calc02, calc03, calc04, calc05 };
                    double[] arrActual = { actual01, actual02, actual03, actual04, actual05 };

                    for (int i = 0; i < arrData.Length; i++)
                    {
                        // Column D must cover the sum of H and M, or D is flagged yellow. Example:
                        // D = 100, H = 60 and M = 50 gives 100 < 110, so a warning is placed at
                        // row i + 25, column 3.
                        if (arrData[i] < (arrCalc[i] + arrActual[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetView, i + 25, 3, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_14")));
                            // A warning lifts only a level of 0, so a year error found in the
                            // first loop keeps the tab pink.
                            if (temp == 0) temp = 1;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, i + 25, 3); }
                    }

                    // The totals M_32 and R_32 of this sheet are checked against O_48, O_49 and
                    // O_50 of sheet 0.
                    double IA = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_32"));
                    double IB = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "R_32"));
                    double IC = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double SoTienDuocMienGiam = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double LNCTX = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));
                    // Both parts must hold for an error. Example: M_32 = 30, R_32 = 20, O_48 = 100
                    // and O_49 = 60 gives 50 > 40, and with O_50 = 35 < 40 the R_32 cell (row 31,
                    // column 17) turns pink. With O_50 = 40 the second part fails and the
                    // background is cleared.
                    if ((IA + IB) > (IC - SoTienDuocMienGiam) && LNCTX < (IC - SoTienDuocMienGiam))
                    {
                        // When this rule passes, the code calls RemoveValidateBackGround rather
                        // than the RemoveValidate used for the other cells.
                        HTKKFile.SetNodeBackGroundPink(sheetView, 31, 17, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_19")));
                        temp = 2;
                    }
                    else { HTKKFile.RemoveValidateBackGround(sheetView, 31, 17); }


                    // Tab 4 shows the worst of the incoming level and the three rules.
                    if (temp == 2) winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same three rules as checkPL3_2A, applied to sheet 5 with key 5 and tab 5. It differs
        /// only in calling ToString on the year cells before conversion. The M_32 total of this
        /// sheet is also read by checkPL3_5.
        /// </summary>
        private void checkPL3_2B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(5, out temp);
                SheetView sheetView = winFpSpread.Sheets[5];
                if (sheetView.Visible)
                {
                    int yearLo1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_26").ToString(), 0);
                    int yearLo2 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_27").ToString(), 0);
                    int yearLo3 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_28").ToString(), 0);
                    int yearLo4 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_29").ToString(), 0);
                    int yearLo5 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView, "C_30").ToString(), 0);
                    int yearKKVN = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int[] yearLoLst = { yearLo1, yearLo2, yearLo3, yearLo4, yearLo5 };
                    for (int i = 0; i < yearLoLst.Length; i++)
                    {
                        if (yearLoLst[i] > yearKKVN)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, i + 25, 2, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            temp = 2;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, i + 25, 2); }
                    }

                    double value01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_26"));
                    double value02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_27"));
                    double value03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_28"));
                    double value04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_29"));
                    double value05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "D_30"));

                    double calc01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_26"));
                    double calc02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_27"));
                    double calc03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_28"));
                    double calc04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_29"));
                    double calc05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "H_30"));

                    double actual01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_26"));
                    double actual02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_27"));
                    double actual03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_28"));
                    double actual04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_29"));
                    double actual05 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_30"));

                    double[] arrData = { value01, value02, value03, value04, value05 };
                    double[] arrCalc = { calc01, calc02, calc03, calc04, calc05 };
                    double[] arrActual = { actual01, actual02, actual03, actual04, actual05 };

                    for (int i = 0; i < arrData.Length; i++)
                    {
                        if (arrData[i] < (arrCalc[i] + arrActual[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetView, i + 25, 3, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_14")));
                            if (temp == 0) temp = 1;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, i + 25, 3); }
                    }

                    double IA = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "M_32"));
                    double IB = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "R_32"));
                    double IC = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double SoTienDuocMienGiam = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double LNCTX = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));
                    // This reads the same sheet 0 cells O_48 to O_50 as checkPL3_2A, so the same
                    // totals on sheet 0 drive this rule on both sheets.
                    if ((IA + IB) > (IC - SoTienDuocMienGiam) && LNCTX < (IC - SoTienDuocMienGiam))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 31, 17, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_19")));
                        temp = 2;
                    }
                    else { HTKKFile.RemoveValidateBackGround(sheetView, 31, 17); }

                    if (temp == 2) winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        private void checkPL3_3A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {


        }

        private void checkPL3_3B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

        }

        /// <summary>
        /// For each table listed for sheet 8, compares two column X cells whose rows come from the
        /// table header. The row of static cell 13 must not exceed the row of static cell 12, or
        /// the former is marked pink.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(8, out temp);
                SheetView sheetView = winFpSpread.Sheets[8];
                if (sheetView.Visible)
                {
                    // Row positions come from each table's header rather than from fixed ids, so
                    // the check follows wherever each table sits on the sheet.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[8].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[8].Tables[i];
                        // CellTemplate.RowIndex serves as the 1-based row in the cell id ("X_" +
                        // RowIndex) and is reduced by one for the zero-based mark position.
                        // ColumnLettersToIndex("X") is reduced by one in the same way.
                        double TienCLTT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + table.Header.StaticCells[13].CellTemplate.RowIndex));
                        double ToCLTT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + table.Header.StaticCells[12].CellTemplate.RowIndex));
                        // Example: a value of 80 at the static-cell-13 row and 75 at the
                        // static-cell-12 row gives an error on the former; equal values pass.
                        if (TienCLTT > ToCLTT)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, table.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")));
                            temp = 2;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, table.Header.StaticCells[13].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("X") - 1); }
                    }


                    if (temp == 2) winFpSpread.TabStrip[8].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[8].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[8].BackColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks each data row of the first table on sheet 9: column AR must not exceed column AN
        /// or column Z.
        /// </summary>
        private void checkPL3_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(9, out temp);
                SheetView sheetView = winFpSpread.Sheets[9];
                if (sheetView.Visible)
                {
                    // DataLocationTemplateRowStart is taken as 1-based, so subtracting one gives
                    // the zero-based first data row. RowsValues.Count gives how many consecutive
                    // rows follow; with zero rows the loop is skipped and only the tab is
                    // coloured.
                    int indexRow = ToKhaiInfo.SheetInfos[9].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    var RowMax = ToKhaiInfo.SheetInfos[9].Tables[0].RowsValues.Count;
                    for (int i = 0; i < RowMax; i++)
                    {
                        // Cells are read straight from the grid by zero-based index rather than by
                        // cell id, with the column letters converted and reduced by one.
                        double CotAR = ConvertHelpers.ConvertToDouble(sheetView.Cells[i + indexRow, HTKKFile.ColumnLettersToIndex("AR") - 1].Value);
                        double CotAN = ConvertHelpers.ConvertToDouble(sheetView.Cells[i + indexRow, HTKKFile.ColumnLettersToIndex("AN") - 1].Value);
                        double CotZ = ConvertHelpers.ConvertToDouble(sheetView.Cells[i + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                        // Breaking either bound is enough to fail. Example: AR = 50, AN = 60 and Z
                        // = 40 fails because 50 > 40, and the pink mark goes on the AR cell of
                        // that row.
                        if (CotAR > CotAN || CotAR > CotZ)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, i + indexRow, HTKKFile.ColumnLettersToIndex("AR") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_25")));
                            temp = 2;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, i + indexRow, HTKKFile.ColumnLettersToIndex("AR") - 1); }
                    }


                    if (temp == 2) winFpSpread.TabStrip[9].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[9].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[9].BackColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Applies two rules on sheet 10: E_30 against the M_32 total of sheet 5, gated by E_29,
        /// and E_33 against one tenth of E_31.
        /// </summary>
        private void checkPL3_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var temp = 0;
                levelWarning.TryGetValue(10, out temp);
                SheetView sheetView = winFpSpread.Sheets[10];
                if (sheetView.Visible)
                {
                    double PLOAS01 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_29"));
                    double PLOAS02 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_30"));
                    // M_32 of sheet 5 is read even when sheet 5 is hidden, but it is only compared
                    // while sheet 5 is visible.
                    double PLKTT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[5], "M_32"));

                    // When E_29 is positive, E_30 (zero-based row 29, column 4) must not exceed
                    // M_32 of sheet 5. Example: E_29 = 10, E_30 = 70 and M_32 = 50 marks E_30 pink
                    // if sheet 5 is visible; with sheet 5 hidden, the mark is cleared.
                    if (PLOAS01 > 0)
                    {
                        if (PLOAS02 > PLKTT && winFpSpread.Sheets[5].Visible)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, 29, 4, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_93")));
                            temp = 2;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, 29, 4); }
                    }
                    else
                    {
                        // A negative E_29 resets E_30 to 0 instead of checking it. When E_29 is
                        // exactly 0, neither branch runs, so any existing mark on E_30 stays.
                        if (PLOAS01 < 0)
                        {
                            sheetView.Cells[29, 4].Value = 0;
                        }
                    }

                    // Second rule: E_33 may be at most one tenth of E_31.
                    double ThuTuNam = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_31"));
                    double PLOAS03 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "E_33"));

                    // The rule applies only when E_31 is zero or more; for a negative E_31,
                    // nothing is set or cleared on E_33. Example: E_31 = 1000 allows E_33 up to
                    // 100, so 150 is marked pink at row 32, column 4 (E_33). With E_31 = 0, any
                    // positive E_33 fails.
                    if (ThuTuNam >= 0)
                    {
                        if (PLOAS03 > ThuTuNam * 0.1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, 32, 4, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_94")));
                            temp = 2;
                        }
                        else { HTKKFile.RemoveValidate(sheetView, 32, 4); }
                    }


                    // Tab 10 shows the worst of the incoming level and both rules.
                    if (temp == 2) winFpSpread.TabStrip[10].BackColor = System.Drawing.Color.Pink;
                    else if (temp == 1) winFpSpread.TabStrip[10].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[10].BackColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
        }
        #endregion
    }
}
