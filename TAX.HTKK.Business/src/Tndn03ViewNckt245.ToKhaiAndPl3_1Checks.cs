/*
 * Validates a tax declaration workbook held in a FarPoint spread control. Sheet 0 is the main form
 * and sheets 1 to 3 are appendices. Each check method starts from its sheet's entry in the
 * levelWarning dictionary, where 0 means clean, 1 means warning and 2 means error. It then marks
 * cells pink for errors or yellow for warnings through HTKKFile, or clears their marks with
 * RemoveValidate. Finally it colours the matching tab pink, yellow or white from the resulting
 * level. The dictionary is only read; the computed level only reaches the tab colour. The
 * UpdateFormula methods write the main-form formula that sums appendix totals into row 30, column
 * O, which checkTKChinh later tests.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

using FarPoint.Win.Spread;
using FarPoint.Win;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        #region form Tndn03

        /// <summary>
        /// Runs the cross-checks for the main form on sheet 0. Some checks need period type "C";
        /// the rest run for every period. Each failing rule paints its cell, may show a modal
        /// message and raises levelPL0. A yellow result only lifts the level from 0 to 1, so a
        /// warning never lowers an earlier error. The tab colour is set once, after all rules have
        /// run.
        /// </summary>
        private void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception is logged and swallowed. When that happens, the tab colour step at the
            // end is skipped and the tab keeps its previous colour.
            try
            {
                #region validate 0
                int levelPL0 = 0;
                // Key 0 is sheet 0. If the key is missing, TryGetValue leaves the level at 0, so
                // checking starts from clean.
                levelWarning.TryGetValue(0, out levelPL0);
                SheetView sv = winFpSpread.Sheets[0];

                if (PeriodInfo.LoaiToKhai == "C")
                {
                    // Row 9, column 3 holds a checkbox value. A null Value makes this cast throw,
                    // which jumps to the catch and stops the remaining checks.
                    if ((bool)sv.Cells[9, 3].Value)
                    {
                        // When the box is ticked, the appendix at SheetInfos index 13 must exist.
                        // Otherwise the cell is marked as an error and message 0337 is shown.
                        if (ToKhaiInfo.SheetInfos[13] == null)
                        {
                            frmMessage msg = new frmMessage("0337", "3", "");

                            HTKKFile.SetNodeBackGroundPink(sv, 9, 3, HTKKFile.GetMessage("0337"));

                            levelPL0 = 2;
                            msg.ShowDialog();
                        }
                        else HTKKFile.RemoveValidate(sv, 9, 3);
                    }
                    else HTKKFile.RemoveValidate(sv, 9, 3);

                    // The appendix required by the row 11 checkbox depends on the period year.
                    // Before 2017 it is index 12, from 2017 to 2018 it is index 16, and after 2019
                    // it is index 20. For 2019 exactly, either 16 or 20 is accepted, so 2019 with
                    // only index 16 present passes.
                    if ((bool)sv.Cells[11, 3].Value)
                    {
                        if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) < 2017)
                        {
                            if (ToKhaiInfo.SheetInfos[12] == null)
                            {
                                frmMessage msg = new frmMessage("0338", "3", "");

                                HTKKFile.SetNodeBackGroundPink(sv, 11, 3, HTKKFile.GetMessage("0338"));

                                levelPL0 = 2;
                                msg.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sv, 11, 3);
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) < 2019 && ConvertHelpers.ConvertToInt(PeriodInfo.Nam) >= 2017) 
                        {
                            if (ToKhaiInfo.SheetInfos[16] == null)
                            {
                                frmMessage msg = new frmMessage("0508", "3", "");

                                HTKKFile.SetNodeBackGroundPink(sv, 11, 3, HTKKFile.GetMessage("0508"));

                                levelPL0 = 2;
                                msg.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sv, 11, 3);
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2019)
                        {
                            if (ToKhaiInfo.SheetInfos[20] == null)
                            {
                                frmMessage msg = new frmMessage("0509", "3", "");

                                HTKKFile.SetNodeBackGroundPink(sv, 11, 3, HTKKFile.GetMessage("0509"));

                                levelPL0 = 2;
                                msg.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sv, 11, 3);
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) == 2019)
                        {
                            if (ToKhaiInfo.SheetInfos[20] == null && ToKhaiInfo.SheetInfos[16] == null)
                            {
                                frmMessage msg = new frmMessage("0526", "3", "");

                                HTKKFile.SetNodeBackGroundPink(sv, 11, 3, HTKKFile.GetMessage("0526"));

                                levelPL0 = 2;
                                msg.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sv, 11, 3);
                        }
                        else HTKKFile.RemoveValidate(sv, 11, 3);
                    }
                    else HTKKFile.RemoveValidate(sv, 11, 3);

                    // The helper result minus one is used as the sheet column. The same column
                    // appears as the literal 14 in the checks below.
                    double d0 = ConvertHelpers.ConvertToDouble(sv.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Value);
                    // A nonzero total in row 30, column O means appendix data is expected. A zero
                    // total clears any mark on the cell.
                    if (d0 != 0)
                    {
                        HTKKFile.RemoveValidate(sv, 30, HTKKFile.ColumnLettersToIndex("O") - 1);
                        
                        // None of appendices 1 to 3 present is an error (0347). More than one
                        // present is only a warning (0511). For example, with appendices 1 and 3
                        // present, count is 2 and the cell turns yellow.
                        if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] == null && ToKhaiInfo.SheetInfos[3] == null)
                        {
                            frmMessage msg = new frmMessage("0347", "3", "");

                            HTKKFile.SetNodeBackGroundPink(sv, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0347"));

                            levelPL0 = 2;
                            msg.ShowDialog();
                        }
                        else
                        {
                            int count = 0;

                            if (ToKhaiInfo.SheetInfos[1] != null) count++;
                            if (ToKhaiInfo.SheetInfos[2] != null) count++;
                            if (ToKhaiInfo.SheetInfos[3] != null) count++;

                            if (count > 1) {
                                frmMessage msg = new frmMessage("0511", "3", "");

                                HTKKFile.SetNodeBackGroundYellow(sv, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0511"));

                                if (levelPL0 == 0) levelPL0 = 1;
                                msg.ShowDialog();
                            }
                        }
                    }
                    else HTKKFile.RemoveValidate(sv, 30, HTKKFile.ColumnLettersToIndex("O") - 1);
                }

                // 3.1 giam lo, chuyen lo
                double or_50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_50"));//tỷ lệ  TNDN DN giảm
                // Each value is read from the sheet by cell id through GetObjectValue and
                // converted to double.
                double or_51 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_51"));//điều chỉnh giảm tăng lỗ [41]
                double or_52 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_52"));//Tăng lỗ do điều chỉnh giảm Phụ lục 03
                double or_48 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_48"));//Thu nhập tính thuế [40]
                double or_49 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_49"));//TN tính thuế áp dụng giảm

                // Applies only when taxable income minus reduced income is zero or negative and
                // O_50 exceeds it. For example, O_48 = 100, O_49 = 100 and O_50 = 5 give a
                // difference of 0 < 5, so positive O_51 or O_52 values are flagged in rows 50 and
                // 51.
                if (or_50 > (or_48 - or_49) && (or_48 - or_49) <= 0)
                {
                    if (or_51 > 0)
                    {
                        // The message text is looked up through a cell id such as "E_120" on the
                        // same sheet, not through a numeric code.
                        HTKKFile.SetNodeBackGroundPink(sv, 50, 14, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_120")));
                        levelPL0 = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sv, 50, 14);
                    }
                    if (or_52 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sv, 51, 14, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_121")));
                        levelPL0 = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sv, 51, 14);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sv, 50, 14);
                    HTKKFile.RemoveValidate(sv, 51, 14);
                }

                // Flags an exempted amount above 10% of the total provisional tax. For example,
                // O_53 = 1,000,000 and O_54 = 150,000 give 15,000,000 > 10,000,000, which is an
                // error. When O_53 is zero or negative, the mark is cleared.
                double o_53 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_53"));//Tổng số thuế TNDN đã tạm nộp
                if (o_53 > 0)
                {
                    double o_54 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_54"));//Số TNDN tạm nộp trong năm được miễn, giảm
                    if (100 * o_54 > o_53 * 10)
                    {
                        HTKKFile.SetNodeBackGroundPink(sv, 53, 14, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_37")));
                        levelPL0 = 2;
                    }
                    else HTKKFile.RemoveValidate(sv, 53, 14);
                }
                else HTKKFile.RemoveValidate(sv, 53, 14);
                //validate [46] phai nam trong khoang tu 0? 100
                double o_59 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_59"));//tỷ lệ phân bổ
                // ArrayCellId returns the column at index 0 and the row at index 1, which is why
                // the calls below pass [1] first.
                int[] o59 = GeneralFunctions.ArrayCellId("O_59");
                // The allocation ratio must lie in the range 0 to 100 inclusive.
                if (o_59 < 0 || o_59 > 100)
                {
                    HTKKFile.SetNodeBackGroundPink(sv, o59[1], o59[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_49")));
                    levelPL0 = 2;
                }
                else HTKKFile.RemoveValidate(sv, o59[1], o59[0]);
                double o_60 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_60"));//Số TNDN đã tạm nộp trong năm (O53 - O54)
                double o_61 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_61"));//Số thuế TNDN tính theo phương pháp phân bổ
                double o_62 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_62"));//Số thuế TNDN theo phương pháp trực tiếp (33)
                double o_65 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_65"));//số TNDN phải nôp khi quyết toán(61+62-60)
                double ta79 = o_60 - o_61 - o_62 - o_65;
                double o_63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_63"));//Số thuế TNDN chênh lệch phải nộp thêm (43) 
                double o63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv, "O_64"));//Số thuế TNDN chênh lệch phải nộp lại - Không thuộc đối tượng áp dụng TNDN (44) [+44]
                // The direct-method tax O_62 must cover O_63 plus O_64. For example, 100 < 60 +
                // 50, so row 61, column 14 becomes an error.
                if (o_62 < o_63 + o63)
                {
                    HTKKFile.SetNodeBackGroundPink(sv, 61, 14, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_51")));
                    levelPL0 = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sv, 61, 14);
                }

                // I.5 chi phí không được trừ
                int R82 = 82;
                // The checkbox is in column F and the detail values are in column I, both
                // converted with the same minus-one offset.
                int C82 = HTKKFile.ColumnLettersToIndex("F") - 1;
                int C82_1 = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool? c82v = null;
                // c82v stays null only when the cell object itself is null. A null value in an
                // existing cell still reaches the bool cast.
                if (sv.Cells[R82, C82] != null)
                {
                    c82v = (bool)sv.Cells[R82, C82].Value;
                }
                int[] cells84 = { 84, 86, 88, 90 };
                for (int i = 0; i < cells84.Length; i++)
                {
                    sv.Cells[cells84[i], C82_1].Locked = (c82v == null) || (!(bool)c82v);
                    // Row 90 is only locked or unlocked. Only rows 84, 86 and 88 must be filled
                    // in.
                    if (cells84[i] != 90)
                    {
                        // The parentheses group the two emptiness tests. A cell counts as missing
                        // when its text is empty, or when it is a number cell holding 0. It is
                        // flagged only while the box is ticked.
                        if ((string.IsNullOrEmpty(ConvertHelpers.ConvertToString(sv.Cells[cells84[i], C82_1].Value)) ||
                            sv.Cells[cells84[i], C82_1].CellType.ToString() == "NumberCellType" && ConvertHelpers.ConvertToDouble(sv.Cells[cells84[i], C82_1].Value) == 0)
                            && c82v != null && (bool)c82v)
                        {
                            HTKKFile.SetNodeBackGroundPink(sv, cells84[i], C82_1, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_29")));
                            levelPL0 = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sv, cells84[i], C82_1);
                        }
                    }
                }

                //I.6 ngày nộp
                int[] cell87 = GeneralFunctions.ArrayCellId("I_87");
                // The date is taken from the cell's display Text, not its Value. An empty cell
                // skips the whole block, leaving any earlier mark as it is.
                string a87 = sv.Cells[cell87[1], cell87[0]].Text;
                DateTime n87 ;
                bool b87 = false;
                bool f87 = false;
                if (!string.IsNullOrEmpty(a87))
                {
                    n87 = HTKKFormater.ConvertToDateTime(a87, out f87);
               
                    // The filing deadline is derived from PeriodInfo by GetHanNopToKhai.
                    DateTime ngaynopmax = GeneralFunctions.GetHanNopToKhai(PeriodInfo);

                    if (f87)
                    {
                        // A parsed date on or before the deadline gets the E_52 warning. A later
                        // date clears the mark. An unparsable text gets message 0403 and level 2.
                        if (DateTime.Compare(n87, ngaynopmax) <= 0)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sv, cell87[1], cell87[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_52")));
                            if (levelPL0 == 0) levelPL0 = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sv, cell87[1], cell87[0]);
                        }
                    }
                    else if (!f87)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sv, cell87[1], cell87[0], HTKKFile.GetMessage("0403"));
                        levelPL0 = 2;
                    }
                }

                //I.7  ngày nộp đã ghi nộp
                int[] cell95 = GeneralFunctions.ArrayCellId("N_95");
                // The N_95 date is compared with the J_95 date. Both are parsed only when their
                // text is non-empty, and the flags stay false otherwise.
                string a95 = sv.Cells[cell95[1], cell95[0]].Text;
                DateTime n95 = DateTime.MinValue;
                bool f95 = false;


                if (!string.IsNullOrEmpty(a95))
                { 
                    n95 = HTKKFormater.ConvertToDateTime(a95, out f95);
                }

                int[] cell96 = GeneralFunctions.ArrayCellId("J_95");
                string a96 = sv.Cells[cell96[1], cell96[0]].Text;
                DateTime n96 = new DateTime(1900, 1, 1) ;
                bool f96 = false;


                if (!string.IsNullOrEmpty(a96))
                {
                    n96 = HTKKFormater.ConvertToDateTime(a96, out f96);
                }

                // Both dates must parse; otherwise neither cell mark is touched. The 1900-01-01
                // default of n96 is therefore never compared.
                if (f96 && f95)
                {
                    // A J_95 date later than the N_95 date is an error.
                    if (DateTime.Compare(n96, n95) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sv, cell95[1], cell95[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_92")));
                        levelPL0 = 2;
                    }
                    else
                    {
                        //_01/01/ nam hoac bat dau nam tai chinh
                        string ndl = getDenNgayNC(HeaderInfo.NgayBatDauNamTaiChinh, ConvertHelpers.ConvertToInt( PeriodInfo.Nam));
                        bool n1 = false;
                        DateTime denngay =  HTKKFormater.ConvertToDateTime(ndl, out  n1);

                        if (n1)
                        {
                            if (DateTime.Compare(denngay, n95) < 0)
                            {
                                HTKKFile.SetNodeBackGroundYellow(sv, cell95[1], cell95[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_91")));
                                if (levelPL0 == 0) levelPL0 = 1;
                            }
                            else HTKKFile.RemoveValidate(sv, cell95[1], cell95[0]);
                        }

                    }
                }

                #endregion

                // TabStrip index 0 matches sheet 0. Level 2 gives pink, 1 gives yellow, and
                // anything else gives white.
                if (levelPL0 == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelPL0 == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
       
        //cac bien trong TKC1
        //vào các sheet 246,27,245 tính sao lại ở dòng 30 của sheet 246
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Builds a formula such as 'A'!E41+'B'!E38+'C'!E50 from the current names of
                // sheets 1 to 3. Quoting the names keeps names with spaces valid.
                string or1 = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" + "+" + "'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+" + "'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                // This is the same row 30, column O cell that checkTKChinh reads to decide whether
                // appendix data is expected.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = or1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the same formula as UpdateFormula_1.
        /// </summary>
        public void UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                string or1 = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" + "+" + "'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+" + "'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = or1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Builds the same formula as UpdateFormula_1.
        /// </summary>
        public void UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                string or1 = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" + "+" + "'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+" + "'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = or1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region PL 3-13-1A : Kê khai miễn, giảm thu nhập doanh nghiệp từ hoạt động nghiên cứu và phát triển
        /// <summary>
        /// Checks appendix sheet 1 with the same level and tab-colour scheme as the main form,
        /// using key 1 of levelWarning.
        /// </summary>
        private void checkPL3_1A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region validate 1A
                int levelPL1A = 0;
                levelWarning.TryGetValue(1, out levelPL1A);
                SheetView sv1A = winFpSpread.Sheets[1];
                //[24] <= [23]
                double se24 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv1A, "E_24"));
                double se23 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv1A, "E_23"));
                int[] cell24 = GeneralFunctions.ArrayCellId("E_24");
                // E_24 greater than E_23 is an error marked on E_24 itself. Equal values pass.
                if (se24 > se23)
                {
                    HTKKFile.SetNodeBackGroundPink(sv1A, cell24[1], cell24[0], HTKKFile.GetMessage(sv1A, GeneralFunctions.ArrayCellId("E_12")));
                    levelPL1A = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sv1A, cell24[1], cell24[0]);
                }
                //[36] <= [35]
                double se35 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv1A, "E_35"));
                double se36 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv1A, "E_36"));
                // E_36 greater than E_35 is only a warning. The mark goes to row 35, column 4, and
                // the level rises only from 0 to 1.
                if (se36 > se35)
                {
                    HTKKFile.SetNodeBackGroundYellow(sv1A, 35, 4, HTKKFile.GetMessage(sv1A, GeneralFunctions.ArrayCellId("E_13")));
                    if (levelPL1A == 0) levelPL1A = 1;
                }
                else
                {
                    HTKKFile.RemoveValidate(sv1A, 35, 4);
                }

                #endregion

                // TabStrip index 1 matches sheet 1.
                if (levelPL1A == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelPL1A == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region PL 3-13-1B : Kê khai miễn, giảm thu nhập doanh nghiệp từ hình thức đầu tư mới; đầu tư cơ sở hạ tầng  tại địa bàn có điều kiện kinh tế xã hội khó khăn
        /// <summary>
        /// Runs no cell rule of its own. The tab colour comes only from the stored level under key
        /// 2.
        /// </summary>
        private void checkPL3_1B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region validate 1B
                int levelPL1B = 0;
                levelWarning.TryGetValue(2, out levelPL1B);
                SheetView sv1B = winFpSpread.Sheets[2];

                #endregion
                // A hidden sheet 2 keeps its current tab colour.
                if (sv1B.Visible )
                {
                    if (levelPL1B == 2) winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    else if (levelPL1B == 1) winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region PL03-1C : Chuyển lỗ, thiên tai
        /// <summary>
        /// Checks sheet 3 only while it is visible, using the stored level under key 3.
        /// </summary>
        private void checkPL3_1C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,Dictionary<int, int> levelWarning)
        {
            try
            {
                
                #region validate 1C
                int levelPL1C = 0;
                levelWarning.TryGetValue(3, out levelPL1C);
                SheetView sv1C = winFpSpread.Sheets[3];
                if (sv1C.Visible)
                {
                    double se50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sv1C, "E_50"));
                    double o31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_31"));
                    int[] cell50 = GeneralFunctions.ArrayCellId("E_50");
                    // When E_50 on this sheet equals O_31 on the main form, the mark on E_50 is
                    // cleared. A mismatch leaves the cell as it was, and the level is unchanged
                    // either way.
                    if (se50 == o31)
                    {
                        HTKKFile.RemoveValidate(sv1C, cell50[1], cell50[0]);
                    }

                    // TabStrip index 3 matches sheet 3.
                    if (levelPL1C == 2) winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    else if (levelPL1C == 1) winFpSpread.TabStrip[3].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[3].BackColor = Color.White;
                }
               
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
