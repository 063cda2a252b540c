/*
 * Validates the main sheet and the first three annex sheets of a spreadsheet-based tax form.
 * Failing cells are marked pink (error) or yellow (warning) with a message, and each sheet's tab
 * is coloured by the worst level found. Each check method reads a starting level for its sheet
 * index from levelWarning, raises it as rules fail, and uses it only to pick the tab colour; the
 * dictionary is never written back. Cells that pass have their mark removed, so rerunning a check
 * clears stale marks. The ClearData methods rebuild the main-sheet O_31 formula that sums totals
 * from sheets 1 to 3, which checkPL3_1C later compares with that annex's E_50.
 */
namespace TAX.HTKK.Business
{
    using System;
    using System.Collections.Generic;
    using FarPoint.Win.Spread;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using System.Drawing;
    using System.Reflection;

    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Runs the main-sheet rules in a fixed sequence, each one either marking a cell or
        /// removing its mark, then colours tab 0 from the resulting level: 0 is white, 1 is yellow
        /// and 2 is pink. Some failures also open a modal message box, so the sequence pauses until
        /// the user closes it.
        /// </summary>
        private void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            // Any exception, such as a cast of a null or non-boolean cell value to bool, jumps to
            // the catch. The remaining checks and the tab colouring are then skipped for this run.
            try
            {
                // Level starts from the value stored for sheet index 0. TryGetValue leaves it at 0
                // when the key is missing.
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                SheetView sheet = winFpSpread.Sheets[0];
                // The annex-presence rules for the two check boxes and for O_31 apply only when
                // the declaration type is "C". The numeric and date rules after this block run for
                // every type.
                if (PeriodInfo.LoaiToKhai == "C")
                {
                    // Row 9, column 3 holds a check box; when ticked, the annex kept at
                    // SheetInfos[13] must exist.
                    if ((bool)sheet.Cells[9, 3].Value)
                    {
                        if (ToKhaiInfo.SheetInfos[13] == null)
                        {
                            // The pink mark is set before ShowDialog, so the cell is already
                            // highlighted while the modal message is open.
                            var frmMessage = new frmMessage("0337", "3", string.Empty);
                            HTKKFile.SetNodeBackGroundPink(sheet, 9, 3, HTKKFile.GetMessage("0337"));
                            level = 2;
                            frmMessage.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 9, 3);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 9, 3);
                    }

                    // Which annex the row 11 check box requires depends on the period year. Nam is
                    // parsed with default 0, so an unparseable year takes the before-2017 branch.
                    if ((bool)sheet.Cells[11, 3].Value)
                    {
                        // Before 2017 the required annex is SheetInfos[12]; for example, Nam
                        // "2016" lands here.
                        if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                        {
                            if (ToKhaiInfo.SheetInfos[12] == null)
                            {
                                var frmMessage = new frmMessage("0338", "3", string.Empty);
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0338"));
                                level = 2;
                                frmMessage.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3);
                            }
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2019 && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2017)
                        {
                            if (ToKhaiInfo.SheetInfos[16] == null)
                            {
                                var frmMessage = new frmMessage("0508", "3", string.Empty);
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0508"));
                                level = 2;
                                frmMessage.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3);
                            }
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2019)
                        {
                            if (ToKhaiInfo.SheetInfos[20] == null)
                            {
                                var frmMessage = new frmMessage("0509", "3", string.Empty);
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0509"));
                                level = 2;
                                frmMessage.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3);
                            }
                        }

                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2019)
                        {
                            if (ToKhaiInfo.SheetInfos[20] == null && ToKhaiInfo.SheetInfos[16] == null)
                            {
                                var frmMessage = new frmMessage("0526", "3", string.Empty);
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0526"));
                                level = 2;
                                frmMessage.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 11, 3);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 11, 3);
                    }

                    // O_31 is read by position. The cell name's row 31 becomes zero-based row 30,
                    // and column O is 15th, so subtracting 1 gives 14, the same column used
                    // literally for O_51 and O_52 below.
                    double O_31 = ConvertHelpers.ConvertToDouble(sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Value);
                    // A nonzero O_31 needs supporting annexes, so the old mark is removed first
                    // and re-applied only if a rule below fails.
                    if (O_31 != 0 )
                    {
                        HTKKFile.RemoveValidate(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1);
                        // None of the three annexes at SheetInfos[1], [2] and [3] is present,
                        // which is an error.
                        if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] == null && ToKhaiInfo.SheetInfos[3] == null)
                        {
                            var frmMessage = new frmMessage("0347", "3", string.Empty);

                            HTKKFile.SetNodeBackGroundPink(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0347"));
                            level = 2;
                            frmMessage.ShowDialog();
                        }
                        else
                        {
                            // Counts how many of the three annexes are present. For example,
                            // annexes 1 and 3 present gives countPL 2, which triggers the yellow
                            // warning.
                            int countPL = 0;
                            if (ToKhaiInfo.SheetInfos[1] != null)
                                countPL += 1;
                            if (ToKhaiInfo.SheetInfos[2] != null)
                                countPL += 1;
                            if (ToKhaiInfo.SheetInfos[3] != null)
                                countPL += 1;
                            if (countPL > 1)
                            {
                                var frmMessage = new frmMessage("0511", "3", string.Empty);
                                HTKKFile.SetNodeBackGroundYellow(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0511"));
                                // A warning raises the level to 1 only when it is still 0, so it
                                // never downgrades an error already recorded.
                                if (level == 0)
                                    level = 1;
                                frmMessage.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1);
                    }
                }

                double O_50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_50"));
                double O_51 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_51"));
                double O_52 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_52"));
                double O_48 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_48"));
                double O_49 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_49"));
                // The O_51 and O_52 rules apply only when O_48 minus O_49 is zero or negative and
                // O_50 exceeds it. For example, O_48 100 and O_49 120 give -20; O_50 0 is greater
                // than -20, so any positive O_51 or O_52 is an error.
                if (O_50 > O_48 - O_49 && O_48 - O_49 <= 0)
                {
                    if (O_51 > 0)
                    {
                        // Row 50 and column 14 are the zero-based position of O_51. The message
                        // text is looked up through the position of the E_120 cell.
                        HTKKFile.SetNodeBackGroundPink(sheet, 50, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_120")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 50, 14);
                    }

                    if (O_52 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 51, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_121")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 51, 14);
                    }
                }
                else
                {
                    // Outside that condition both cells have their marks cleared, whatever their
                    // values.
                    HTKKFile.RemoveValidate(sheet, 50, 14);
                    HTKKFile.RemoveValidate(sheet, 51, 14);
                }

                double O_53 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_53"));
                // A zero or negative O_53 skips the ratio rule and clears the mark on O_54's row.
                if (O_53 > 0)
                {
                    double O_54 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_54"));
                    // Flags O_54 when it exceeds 10 percent of O_53, compared as whole percentages
                    // to avoid division. For example, O_53 1000 and O_54 150 give 15000 against
                    // 10000, which is flagged; O_54 100 gives 10000, which is not greater and
                    // passes.
                    if (100 * O_54 > O_53 * 10)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 53, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")));
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, 53, 14);
                }
                else
                    HTKKFile.RemoveValidate(sheet, 53, 14);


                double O_59 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_59"));
                // ArrayCellId returns a position whose index 1 is passed as the row and index 0 as
                // the column. The same pattern is used for every located cell below.
                int[] Location_O_59 = GeneralFunctions.ArrayCellId("O_59");
                // O_59 must lie in 0 to 100 inclusive; for example, 100 passes and 100.5 is
                // marked.
                if (O_59 < 0 || O_59 > 100)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, Location_O_59[1], Location_O_59[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_49")));
                    level = 2;
                }
                else
                    HTKKFile.RemoveValidate(sheet, Location_O_59[1], Location_O_59[0]);

                double O_60 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_60"));
                double O_61 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_61"));
                double O_62 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_62"));
                double O_65 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_65"));
                double O_66 = O_60 - O_61 - O_62 - O_65;

                double O_63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_63"));
                double O_64 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_64"));
                // O_62 must be at least O_63 plus O_64; for example, 50 against 30 plus 25 is
                // marked. Row 61 is O_62's zero-based row.
                if (O_62 < O_63 + O_64)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 61, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_51")));
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, 61, 14);
                }

                // Row 82, column F holds the check box that switches on the supplementary-income
                // rows.
                int hasThuNhapBoSung = 82;
                int indexF = HTKKFile.ColumnLettersToIndex("F") - 1;
                int indexI = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool hasKhoanThuNhapBoSung = false;
                if (sheet.Cells[hasThuNhapBoSung, indexF] != null)
                {
                    hasKhoanThuNhapBoSung = (bool)sheet.Cells[hasThuNhapBoSung, indexF].Value;
                }
            
                int[] rowToValid = new int[] { 84, 86, 88, 90 };
                for (int i = 0; i < rowToValid.Length ; i++ )
                {
                    sheet.Cells[rowToValid[i], indexI].Locked = !hasKhoanThuNhapBoSung;
                    // Row 90 is only locked or unlocked; the required-value rule below skips it.
                    if (rowToValid[i] != 90)
                    {
                        // A row counts as unfilled when its value is empty text, or when it is a
                        // number cell holding 0. It is marked only while the check box is ticked,
                        // and is cleared otherwise.
                        if ((string.IsNullOrEmpty(ConvertHelpers.ConvertToString(sheet.Cells[rowToValid[i], indexI].Value)) ||
                                (sheet.Cells[rowToValid[i], indexI].CellType.ToString() == "NumberCellType" && ConvertHelpers.ConvertToDouble(sheet.Cells[rowToValid[i], indexI].Value) == 0))
                                && hasKhoanThuNhapBoSung)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowToValid[i], indexI, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, rowToValid[i], indexI);
                        }
                    }
            
                }
                int[] Location_I_87 = GeneralFunctions.ArrayCellId("I_87");
                // The date is read from the formatted Text rather than Value, and is then parsed
                // with HTKKFormater. An empty cell skips the date rule and leaves its mark
                // unchanged.
                string strI_87 = sheet.Cells[Location_I_87[1], Location_I_87[0]].Text;
                bool isCorrect_Cot = false;
                bool isDate_Cot = false;
                DateTime dateI_87;
                DateTime denNgayThanhLap;
                if (!string.IsNullOrEmpty(strI_87))
                {
                    dateI_87 = HTKKFormater.ConvertToDateTime(strI_87, out isDate_Cot);
                    denNgayThanhLap = GeneralFunctions.GetHanNopToKhai(PeriodInfo,null);
                     

                    // A parsed I_87 that falls on or before the date from GetHanNopToKhai gets a
                    // yellow warning; a later date clears the mark.
                    if (isDate_Cot)
                        if (DateTime.Compare(dateI_87, denNgayThanhLap) <= 0)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, Location_I_87[1], Location_I_87[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_52")));
                            if (level == 0)
                                level = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, Location_I_87[1], Location_I_87[0]);
                        }
                    else if (!isDate_Cot)
                    {
                        // Text that does not parse as a date is marked with message "0403".
                        HTKKFile.SetNodeBackGroundYellow(sheet, Location_I_87[1], Location_I_87[0], HTKKFile.GetMessage("0403"));
                        level = 2;
                    }
                }

                int[] Location_N_95 = GeneralFunctions.ArrayCellId("N_95");
                string ngayChuyen = sheet.Cells[Location_N_95[1], Location_N_95[0]].Text;
                // The N_95 and J_95 rule needs both texts to parse. If either is empty or invalid,
                // the N_95 mark is neither set nor removed.
                DateTime chuyenDate = DateTime.MinValue;
                bool isCorrect_ChuyenNgay = false;
                bool isCorrect_ThongBaoNgay = false;
                if (!string.IsNullOrEmpty(ngayChuyen))
                {
                    chuyenDate = HTKKFormater.ConvertToDateTime(ngayChuyen, out isCorrect_ChuyenNgay);
                }

                int[] Location_J_95 = GeneralFunctions.ArrayCellId("J_95");
                string ngayThongBao = sheet.Cells[Location_J_95[1], Location_J_95[0]].Text;
                DateTime thongbaoDate = new DateTime(1900, 1, 1);
                if (!string.IsNullOrEmpty(ngayThongBao))
                {
                    thongbaoDate = HTKKFormater.ConvertToDateTime(ngayThongBao, out isCorrect_ThongBaoNgay);
                }
                if (isCorrect_ThongBaoNgay && isCorrect_ChuyenNgay)
                {
                    // J_95 later than N_95 is an error; for example, J_95 10/03 and N_95 05/03
                    // mark N_95 pink.
                    if (DateTime.Compare(thongbaoDate, chuyenDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, Location_N_95[1], Location_N_95[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_92")));
                        level = 2;
                    }
                    else
                    {
                        // Otherwise N_95 is compared with a date that getDenNgayNC builds from the
                        // header's NgayBatDauNamTaiChinh value and the period year. If that date
                        // does not parse, the mark stays as it is.
                        string day = getDenNgayNC(HeaderInfo.NgayBatDauNamTaiChinh, ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0));
                        bool isCorrect_DenNgay = false;
                        DateTime denNgayDate = HTKKFormater.ConvertToDateTime(day, out isCorrect_DenNgay);

                        if (isCorrect_DenNgay)
                        {
                            // N_95 later than that date gets a yellow warning and raises the level
                            // to 1 only if it is still 0.
                            if (DateTime.Compare(denNgayDate, chuyenDate) < 0)
                            {
                                HTKKFile.SetNodeBackGroundYellow(sheet, Location_N_95[1], Location_N_95[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_91")));
                                if (level == 0) level = 1;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, Location_N_95[1], Location_N_95[0]);
                            }
                        }

                    }

                      
                }

                // The final level picks tab 0's colour. An incoming level of 2 from levelWarning
                // keeps the tab pink even when every rule here passes.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets the main sheet's O_31 cell to a formula that adds E41 of sheet 1, E38 of sheet 2
        /// and E50 of sheet 3, so O_31 follows the annex totals.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sheet names are wrapped in single quotes so names containing spaces still form a
                // valid reference. For example, names "A", "B" and "C" give
                // 'A'!E41+'B'!E38+'C'!E50.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" + "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This writes the same formula as ClearData_1.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Rebuilds the O_31 sum formula from the current names of sheets 1 to 3; a failure
                // such as a missing sheet is only logged.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" + "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This writes the same formula as ClearData_1.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Rebuilds the O_31 sum formula from the current names of sheets 1 to 3; a failure
                // such as a missing sheet is only logged.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" + "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region PL31A

        /// <summary>
        /// Checks sheet 1, starting from the level stored for index 1, and colours tab 1 from the
        /// final level.
        /// </summary>
        private void checkPL3_1A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                SheetView sheet = winFpSpread.Sheets[1];
                double E_24 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_24"));
                double E_23 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_23"));
                int[] Location_E_24 = GeneralFunctions.ArrayCellId("E_24");
                // E_24 above E_23 is an error on E_24; the message text comes from the E_12 cell's
                // position.
                if (E_24 > E_23)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, Location_E_24[1], Location_E_24[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_12")));
                    if (level == 0) level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, Location_E_24[1], Location_E_24[0]);
                }
                double E_36 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_36"));
                double E_35 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_35"));
                // E_36 above E_35 gives a yellow warning on row 35, column 4, which is E_36's
                // zero-based position.
                if (E_36 > E_35)
                {
                    HTKKFile.SetNodeBackGroundYellow(sheet, 35, 4, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_13")));
                    if (level == 0) level = 1;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, 35, 4);
                }
                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion PL31A

        #region PL31B

        /// <summary>
        /// For sheet 2 only the tab colour is set, taken straight from the level stored for index
        /// 2, and only while the sheet is visible.
        /// </summary>
        private void checkPL3_1B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(2, out level);
                SheetView sheet = winFpSpread.Sheets[2];
                if (sheet.Visible)
                {
                    if (level == 2)
                        winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion PL31B

        #region PL31C

        /// <summary>
        /// For sheet 3, work happens only while the sheet is visible. It compares that sheet's E_50
        /// with the main sheet's O_31, whose formula from ClearData_1 includes this same E50.
        /// </summary>
        private void checkPL3_1C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(3, out level);
                SheetView sheet = winFpSpread.Sheets[3];
                if (sheet.Visible)
                {
                    double E_50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_50"));
                    double O_31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_31"));
                    int[] Location_E_50 = GeneralFunctions.ArrayCellId("E_50");
                    // When E_50 equals O_31 the mark on E_50 is removed; otherwise the mark is
                    // left unchanged.
                    if (E_50 == O_31)
                    {
                        HTKKFile.RemoveValidate(sheet, Location_E_50[1], Location_E_50[0]);
                    }
                    // The tab colour comes from the level stored for index 3, because this method
                    // does not change that level.
                    if (level == 2)
                        winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[3].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[3].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion PL31C
    }
}
