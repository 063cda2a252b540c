/*
 * Runs cross-field validation rules on several sheets of a FarPoint Spread tax form and shows the
 * result by colouring cells and sheet tabs. Each non-empty check first reads a starting severity
 * for its sheet from levelWarning, keyed by sheet index, and runs its rules only while that sheet
 * is visible. A failing cell is painted pink, which is fatal, or yellow, which is a warning, and
 * gets a message. A passing cell has its earlier mark removed. The sheet's tab is then coloured by
 * the highest severity reached. Some rules read values across sheets: PL3_2A and PL3_2B compare
 * against sheet 0, PL3_5 reads sheet 5, and ND114 marks a cell on sheet 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

using Newtonsoft.Json;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Severity scale for a sheet's tab. The value 0, which is not a member, means no problem;
        /// WARNING turns the tab yellow and FATAL turns it pink. Every check here lets FATAL
        /// overwrite any level, while the PL3_2 checks take WARNING only when no level is recorded
        /// yet.
        /// </summary>
        private enum EnumLevelErrorDefine
        {
            WARNING = 1,
            FATAL = 2
        }

        /// <summary>
        /// Applies three rules to sheet 4: loss years in C26 to C30 must not be after the period
        /// year, column D must cover H plus M on rows 26 to 30, and M_32 plus R_32 is limited by
        /// values on the main sheet 0.
        /// </summary>
        private void checkPL3_2A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalLevelWarning = 0;
                // When key 4 is absent, TryGetValue leaves 0, meaning no prior problem. The
                // dictionary is only read here, so the outcome shows only through the cell marks
                // and the tab colour.
                levelWarning.TryGetValue(4, out totalLevelWarning);

                //Mô tả tại hành vi kiểm số liệu thành công
                SheetView sheetView0 = winFpSpread.Sheets[4];
                // On a hidden sheet nothing is checked, no earlier mark is cleared and the tab
                // colour stays as it was.
                if (sheetView0.Visible)
                {
                    // Số hiện hành
                    int c_26 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_26"), 0);
                    int c_27 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_27"), 0);
                    int c_28 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_28"), 0);
                    int c_29 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_29"), 0);
                    int c_30 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_30"), 0);
                    // Unparseable year cells and an unparseable period year both fall back to 0
                    // through the default argument, so an empty year cell never fails the rule
                    // below.
                    int n = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                    int[] c_array = new int[] { c_26, c_27, c_28, c_29, c_30};

                    for (int i = 0; i < c_array.Length; i++)
                    {
                        // Zero-based row 25 + i is the row named C_(26 + i), and subtracting one
                        // from the column index follows the same shift. Example: with period year
                        // 2023 and C_27 = 2024, the check fails at i = 1 and zero-based row 26
                        // turns pink.
                        if (c_array[i] > n)
                        {   
                            HTKKFile.SetNodeBackGroundPink(sheetView0, 25 + i, "C".ColumnLettersToIndex() - 1, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            // FATAL is set without checking the current level, so one failing row
                            // keeps the tab pink even when later rows pass.
                            totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                        }
                        else
                        {
                            // Clearing passing rows removes a stale pink mark once the user
                            // corrects a year and the check runs again.
                            HTKKFile.RemoveValidate(sheetView0, 25 + i, "C".ColumnLettersToIndex() - 1);
                        }
                    }



                    #region Kiem tra cot D > cot H + cot M
                    double d_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_26"));
                    double d_27 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_27"));
                    double d_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_28"));
                    double d_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_29"));
                    double d_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_30"));

                    double[] d_array = new double[] { d_26, d_27, d_28, d_29, d_30 };


                    double h_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_26"));
                    double h_27 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_27"));
                    double h_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_28"));
                    double h_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_29"));
                    double h_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_30"));


                    double[] h_array = new double[] { h_26, h_27, h_28, h_29, h_30 };
                    
                    double m_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_26"));
                    double m_27 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_27"));
                    double m_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_28"));
                    double m_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_29"));
                    double m_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_30"));

                    double[] m_array = new double[] { m_26, m_27, m_28, m_29, m_30 };

                    for (int i = 0; i < d_array.Length; i++)
                    {
                        // A shortfall here is only a warning. Example: D_28 = 100, H_28 = 60 and
                        // M_28 = 50 give 100 < 110, so zero-based row 27 in column D turns yellow
                        // with the message held for E_14.
                        if (d_array[i] < (h_array[i] + m_array[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetView0, 25 + i, "D".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_14")));
                            // The level is raised only from 0, so an earlier FATAL from the year
                            // rule or from the seed is not lowered to a warning.
                            if (totalLevelWarning == 0)
                                totalLevelWarning = (int)EnumLevelErrorDefine.WARNING;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView0, 25 + i, "D".ColumnLettersToIndex() - 1);
                        }
                    }
                    #endregion



                    #region [Kiem tra so phai nop > so chi duoc khau tru]

                    double m_32 =ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_32"));
                    double r_32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "R_32"));

                    // The limit is built from the main sheet 0: the difference O_48 minus O_49 is
                    // used in both halves of the condition below.
                    double SO63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double SO64_ = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double SO64 =  ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));

                    // Both halves must hold for the rule to fail. Example: O_48 = 500 and O_49 =
                    // 100 give 400. M_32 + R_32 = 450 with O_50 = 300 fails; with O_50 = 400 it
                    // passes.
                    if ((m_32 + r_32) > (SO63 - SO64_) && SO64 < (SO63 - SO64_))
                    {
                        // 30 + 1 is zero-based row 31, the row named R_32, so the mark lands on
                        // the R_32 cell.
                        HTKKFile.SetNodeBackGroundPink(sheetView0, 30 + 1, "R".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_19")));
                        totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheetView0, 30+1, "R".ColumnLettersToIndex() - 1);
                    }

                    #endregion

                    // Writing white in the last branch also resets a tab coloured by an earlier
                    // run once all its problems are gone.
                    if (totalLevelWarning == (int)EnumLevelErrorDefine.FATAL)
                        winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.Pink;
                    else if (totalLevelWarning == (int)EnumLevelErrorDefine.WARNING)
                        winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // An exception ends all checks for this sheet. It is logged under the method name,
                // and the remaining rules and the tab colour update are skipped.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the same three rules as checkPL3_2A on sheet 5, seeds from key 5 and colours tab 5.
        /// </summary>
        private void checkPL3_2B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalLevelWarning = 0;
                levelWarning.TryGetValue(5, out totalLevelWarning);

                //Mô tả tại hành vi kiểm số liệu thành công
                SheetView sheetView0 = winFpSpread.Sheets[5];
                if (sheetView0.Visible)
                {
                    // Số hiện hành
                    int c_26 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_26").ToString(), 0);
                    int c_27 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_27").ToString(), 0);
                    int c_28 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_28").ToString(), 0);
                    int c_29 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_29").ToString(), 0);
                    int c_30 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetObjectValue(sheetView0, "C_30").ToString(), 0);
                    int n = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                    int[] c_array = new int[] { c_26, c_27, c_28, c_29, c_30 };

                    for (int i = 0; i < c_array.Length; i++)
                    {
                        if (c_array[i] > n)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView0, 25 + i, "C".ColumnLettersToIndex() - 1, "Năm phát sinh lỗ phải nhỏ hơn năm quyết toán thuế TNDN.");
                            totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView0, 25 + i, "C".ColumnLettersToIndex() - 1);
                        }
                    }

                    #region Kiem tra cot D > cot H + cot M
                    double d_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_26"));
                    double d_27 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_27"));
                    double d_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_28"));
                    double d_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_29"));
                    double d_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "D_30"));

                    double[] d_array = new double[] { d_26, d_27, d_28, d_29, d_30 };


                    double h_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_26"));
                    double h_27 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_27"));
                    double h_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_28"));
                    double h_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_29"));
                    double h_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "H_30"));


                    double[] h_array = new double[] { h_26, h_27, h_28, h_29, h_30 };

                    double m_26 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_26"));
                    double m_27 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_27"));
                    double m_28 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_28"));
                    double m_29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_29"));
                    double m_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_30"));

                    double[] m_array = new double[] { m_26, m_27, m_28, m_29, m_30 };

                    for (int i = 0; i < d_array.Length; i++)
                    {
                        if (d_array[i] < (h_array[i] + m_array[i]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetView0, 25 + i, "D".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_14")));
                            if (totalLevelWarning == 0)
                                totalLevelWarning = (int)EnumLevelErrorDefine.WARNING;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView0, 25 + i, "D".ColumnLettersToIndex() - 1);
                        }
                    }
                    #endregion



                    #region [Kiem tra so phai nop > so chi duoc khau tru]

                    double m_32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "M_32"));
                    double r_32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "R_32"));

                    // The sheet's M_32 read above is also read by checkPL3_5 as the limit for E_30
                    // on sheet 10.
                    double SO63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_48"));
                    double SO64_ = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_49"));
                    double SO64 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_50"));

                    if ((m_32 + r_32) > (SO63 - SO64_) && SO64 < (SO63 - SO64_))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView0, 30 + 1, "R".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_19")));
                        totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheetView0, 30 + 1, "R".ColumnLettersToIndex() - 1);
                    }

                    #endregion

                    if (totalLevelWarning == (int)EnumLevelErrorDefine.FATAL)
                        winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.Pink;
                    else if (totalLevelWarning == (int)EnumLevelErrorDefine.WARNING)
                        winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.White;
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
        /// Checks every table that the sheet model lists for sheet 8. In each table, the X value at
        /// the row of header static cell 13 must not exceed the X value at the row of static cell
        /// 12.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalLevelWarning = 0;
                levelWarning.TryGetValue(8, out totalLevelWarning);

                SheetView sheetView0 = winFpSpread.Sheets[8];
                if (sheetView0.Visible)
                {
                    // The loop count comes from ToKhaiInfo.SheetInfos[8], not from the grid, so
                    // the number of checked tables follows the form model.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[8].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[8].Tables[i];

                        // RowIndex is put straight into a cell name, so it is the name's row
                        // number; the marking below subtracts 1 to get the grid row. Example: a
                        // RowIndex of 40 reads X_40 and marks zero-based row 39.
                        double x1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + tableInfo.Header.StaticCells[13].CellTemplate.RowIndex));
                        double x2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[8], "X_" + tableInfo.Header.StaticCells[12].CellTemplate.RowIndex));

                        // An excess is fatal and uses the message held for E_26.
                        if(x1 > x2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView0, tableInfo.Header.StaticCells[13].CellTemplate.RowIndex - 1, "X".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_26")));
                            totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView0, tableInfo.Header.StaticCells[13].CellTemplate.RowIndex - 1, "X".ColumnLettersToIndex() - 1);
                        }
                    }

                    if (totalLevelWarning == (int)EnumLevelErrorDefine.FATAL)
                        winFpSpread.TabStrip[8].BackColor = System.Drawing.Color.Pink;
                    else if (totalLevelWarning == (int)EnumLevelErrorDefine.WARNING)
                        winFpSpread.TabStrip[8].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[8].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks each data row of the first table on sheet 9, where AR must not exceed AN or Z.
        /// </summary>
        private void checkPL3_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalLevelWarning = 0;
                levelWarning.TryGetValue(9, out totalLevelWarning);

                //Mô tả tại hành vi kiểm số liệu thành công
                SheetView sheetView0 = winFpSpread.Sheets[9];
                if (sheetView0.Visible)
                {

                    // DataLocationTemplateRowStart is treated as a name-style row and shifted to
                    // zero-based, and the row count comes from RowsValues. Example: a start of 20
                    // with 3 rows checks zero-based rows 19, 20 and 21.
                    int rowTableStart = ToKhaiInfo.SheetInfos[9].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int rowTableCount = ToKhaiInfo.SheetInfos[9].Tables[0].RowsValues.Count;

                    for (int i = 0; i < rowTableCount; i++)
                    {
                        // Cells are read by grid index instead of by name because the table's rows
                        // vary in number.
                        double arValue = ConvertHelpers.ConvertToDouble(sheetView0.Cells[i + rowTableStart, "AR".ColumnLettersToIndex() - 1].Value);
                        double anValue = ConvertHelpers.ConvertToDouble(sheetView0.Cells[i + rowTableStart, "AN".ColumnLettersToIndex() - 1].Value);
                        double zValue = ConvertHelpers.ConvertToDouble(sheetView0.Cells[i + rowTableStart, "Z".ColumnLettersToIndex() - 1].Value);
                        // Either excess fails the row. Example: AR = 50, AN = 80 and Z = 40 fail
                        // because AR exceeds Z, even though AN is larger.
                        if (arValue > anValue || arValue > zValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView0, i + rowTableStart, "AR".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_25")));
                            totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView0, i + rowTableStart, "AR".ColumnLettersToIndex() - 1);
                        }
                    }

                    if (totalLevelWarning == (int)EnumLevelErrorDefine.FATAL)
                        winFpSpread.TabStrip[9].BackColor = System.Drawing.Color.Pink;
                    else if (totalLevelWarning == (int)EnumLevelErrorDefine.WARNING)
                        winFpSpread.TabStrip[9].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[9].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies two rules to sheet 10: an E_30 limit taken from M_32 on sheet 5, and a cap on
        /// E_33 of one tenth of E_31.
        /// </summary>
        private void checkPL3_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalLevelWarning = 0;
                levelWarning.TryGetValue(10, out totalLevelWarning);
                //Mô tả tại hành vi kiểm số liệu thành công
                SheetView sheetView0 = winFpSpread.Sheets[10];
                if (sheetView0.Visible)
                {
                    double e29Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "E_29"));
                    double e30Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "E_30"));
                    double m32Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[5], "M_32"));
                    // The sign of E_29 chooses the branch. When it is positive, E_30 must not
                    // exceed M_32 of sheet 5. Example: E_29 = 10, E_30 = 120 and M_32 = 100 mark
                    // zero-based row 29, the cell named E_30.
                    if (e29Value > 0)
                    {
                        // The rule fails only while sheet 5 is visible; when sheet 5 is hidden, an
                        // existing mark on E_30 is removed.
                        if (e30Value > m32Value && winFpSpread.Sheets[5].Visible == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView0, 29, "E".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_93")));
                            totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetView0, 29, "E".ColumnLettersToIndex() - 1);
                    }
                    else
                    {
                        // A negative E_29 writes 0 into zero-based row 29 of column E, the cell
                        // named E_30, and changes no marks. When E_29 is exactly 0, neither branch
                        // acts, so a mark from an earlier run stays.
                        if (e29Value < 0)
                        {
                            sheetView0.Cells[29, "E".ColumnLettersToIndex() - 1].Value = 0;
                        }
                    }
                    double e31Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "E_31"));
                    double e33Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "E_33"));
                    // Example: E_31 = 1000 allows E_33 up to 100, so E_33 = 150 marks zero-based
                    // row 32, the cell named E_33. A negative E_31 skips the rule, including
                    // clearing.
                    if (e31Value >= 0)
                    {
                        if (e33Value > e31Value * 0.1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView0, 32, "E".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_94")));
                            totalLevelWarning = (int)EnumLevelErrorDefine.FATAL;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView0, 32, "E".ColumnLettersToIndex() - 1);
                        }
                    }

                    if (totalLevelWarning == (int)EnumLevelErrorDefine.FATAL)
                        winFpSpread.TabStrip[10].BackColor = System.Drawing.Color.Pink;
                    else if (totalLevelWarning == (int)EnumLevelErrorDefine.WARNING)
                        winFpSpread.TabStrip[10].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[10].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies two warning rules for sheet 24. E_28 must match O_64 of the main sheet 0, and
        /// F_26 is tested against a fixed threshold, scaled to twelve months when the period is
        /// longer.
        /// </summary>
        private void checkPLND114(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
         
            try
            {
                int totalLevelWarning = 0;
                levelWarning.TryGetValue(24, out totalLevelWarning);
                //Mô tả tại hành vi kiểm số liệu thành công
                SheetView sheetView0 = winFpSpread.Sheets[24];
                if (sheetView0.Visible)
                {

                    double e26Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "E_26"));
                    double e28Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "E_28"));
                    double o64Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_64"));

                    // The test is exact inequality on doubles, so any difference fails. The mark
                    // goes on sheet 0 at zero-based row 63, the cell named O_64, with a message
                    // taken from sheet 24's E_123 entry.
                    if (e28Value != o64Value)
                    {
                        HTKKFile.SetNodeBackGroundYellow(winFpSpread.Sheets[0], 63, "O".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_123")));
                        // WARNING is assigned directly here, not raised only from 0 as in the
                        // PL3_2 checks.
                        totalLevelWarning = (int)EnumLevelErrorDefine.WARNING;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(winFpSpread.Sheets[0], 63, "O".ColumnLettersToIndex() - 1);
                    }

                    string tuNgay = PeriodInfo.TuNgay;
                    string denNgay = PeriodInfo.DenNgay;

                    // Both period bounds are parsed as day/month/year text.
                    DateTime tungay = ConvertHelpers.ConvertToDateTime(tuNgay, "dd/MM/yyyy");
                    DateTime denngay = ConvertHelpers.ConvertToDateTime(denNgay, "dd/MM/yyyy");

                    // The month count is inclusive. Example: 01/01/2023 to 31/12/2023 gives 12 - 1
                    // + 1 = 12. For bounds in different years, 01/07/2022 to 31/12/2023 gives 12 -
                    // 7 + 12 + 1 = 18.
                    int tongthang = 0;
                    if (denngay.Year == tungay.Year)
                        tongthang = denngay.Month - tungay.Month + 1;
                    else
                        tongthang = 12 - tungay.Month + denngay.Month + 1;

                    double f26Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView0, "F_26"));

                    // Periods of up to twelve months compare F_26 as it stands; longer periods
                    // scale it to twelve months first. Example: 18 months with F_26 = 360000000000
                    // gives 240000000000, which warns, while 270000000000 gives 180000000000,
                    // which passes.
                    if (tongthang <= 12)
                    {
                        if (f26Value > 200000000000)
                        {
                            // The mark goes on column E at zero-based row 25, the cell named E_26,
                            // while the compared value comes from F_26.
                            HTKKFile.SetNodeBackGroundYellow(sheetView0, 25, "E".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_124")));
                            totalLevelWarning = (int)EnumLevelErrorDefine.WARNING;
                            // The modal message blocks until the user closes it, and it appears on
                            // every run in which this rule fails.
                            frmMessage returnForm0 = new frmMessage("0510", "3", "", "Thông báo");
                            returnForm0.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(sheetView0, 25, "E".ColumnLettersToIndex() - 1);
                        }
                    }
                    else
                    {
                        if (f26Value / tongthang * 12 > 200000000000)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetView0, 25, "E".ColumnLettersToIndex() - 1, HTKKFile.GetMessage(sheetView0, GeneralFunctions.ArrayCellId("E_124")));
                            totalLevelWarning = (int)EnumLevelErrorDefine.WARNING;
                            frmMessage returnForm0 = new frmMessage("0510", "3", "", "Thông báo");
                            returnForm0.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(sheetView0, 25, "E".ColumnLettersToIndex() - 1);
                        }
                    }

                    // Tab 24 shows the final level; this method itself sets only WARNING, so pink
                    // appears only when the seed for key 24 was already FATAL.
                    if (totalLevelWarning == (int)EnumLevelErrorDefine.FATAL)
                        winFpSpread.TabStrip[24].BackColor = System.Drawing.Color.Pink;
                    else if (totalLevelWarning == (int)EnumLevelErrorDefine.WARNING)
                        winFpSpread.TabStrip[24].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[24].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
