/*
 * Drives the first sheet of a FarPoint Spread tax form. PreBindData and AutoBindData_0 fill
 * defaults for a return not loaded from a data file: a deduction in R46 from the number of months,
 * a rate of 20 in R58, and R53 and R54 zeroed and locked for later periods. CellChange_0 rewrites
 * the R59 and R52 formulas when their source rows in column R change. isValidDuLieuTK runs
 * Validate_0 and colours the sheet tabs, and Validate_0 leaves its dialog outcome in iflag. Month
 * bounds come from the text before the first '/' of the period fields, and the rules switch on
 * year and quarter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxResidentForm
    {
        //Extra Data
        private bool iflag;
        /// <summary>
        /// Returns the flag Validate_0 sets: true when its last run showed the notice dialog, false
        /// otherwise, and false before Validate_0 has run at all.
        /// </summary>
        public bool IFlag()
        {
            return this.iflag;
        }
        private string pathCt30 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanCuTru/ct30";
        private string pathCt31 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanCuTru/ct31";

        /// <summary>
        /// Formula that CellChange_0 puts back on R59: R57 times the rate in R58 as a percent,
        /// rounded to whole units, so R57 = 10,000,000 and R58 = 20 give 2,000,000.
        /// </summary>
        private string formulaCt37 = "ROUND(R57*R58/100,0)";
        /// <summary>
        /// Path of the stored ct37 value that AutoBindData_0 looks up in the first sheet's
        /// StaticCells and writes into R59.
        /// </summary>
        private string pathCt37 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKhongCuTru/ct37";

        #region id cell

        /// <summary>
        /// Each id is column letters, an underscore and a row number. The getters below use [1] of
        /// the parsed array as the row and [0] as the column, and they re-parse the string on every
        /// access.
        /// </summary>
        private static string cellId_ct21 = "V_41";
        private static int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }

        private static string cellId_ct22 = "R_43";
        private static int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }

        private static string cellId_ct23 = "R_44";
        private static int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }

        private static string cellId_ct25 = "R_46";
        private static int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25); }
        }

        private static string cellId_ct26 = "R_47";
        private static int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26); }
        }

        private static string cellId_ct27 = "R_48";
        private static int[] CellId_ct27
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct27); }
        }

        private static string cellId_ct28 = "R_49";
        private static int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }

        private static string cellId_ct29 = "R_50";
        private static int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }

        private static string cellId_ct30 = "R_51";
        private static int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }

        private static string cellId_ct31 = "R_52";
        private static int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct31); }
        }
        /// <summary>
        /// Rows whose edit in column R makes CellChange_0 recalculate and rebuild the R52 formula:
        /// R43, R44 and R46 through R50, with R45 left out. A new list is built on each access.
        /// </summary>
        private List<int> lstIdxRowsRelate_Ct31
        {
            get
            {
                return new List<int>() { CellId_ct22[1], CellId_ct23[1], CellId_ct25[1], CellId_ct26[1], CellId_ct27[1], CellId_ct28[1], CellId_ct29[1] };
            }
        }

        private static string cellId_ct32 = "R_53";
        private static int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32); }
        }

        private static string cellId_ct35 = "R_57";
        private static int[] CellId_ct35
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct35); }
        }

        private static string cellId_ct36 = "R_58";
        private static int[] CellId_ct36
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct36); }
        }

        private static string cellId_ct37 = "R_59";
        private static int[] CellId_ct37
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct37); }
        }
        /// <summary>
        /// Rows R57 and R58, the two inputs of formulaCt37; an edit in column R on either one
        /// restores that formula on R59.
        /// </summary>
        private List<int> lstIdxRowsRelate_Ct37
        {
            get
            {
                return new List<int>() { CellId_ct35[1], CellId_ct36[1] };
            }
        }
        #endregion

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet is touched. With no spread or no sheets the defaults are
                // skipped, but ToKhaiInfo.SheetInfos[0] is still read, and any exception is
                // logged.
                SheetView svBangKe = (null != winFpSpread && winFpSpread.Sheets.Count > 0) ? winFpSpread.Sheets[0] : null;
                var nodeInfo = ToKhaiInfo.SheetInfos[0];

                int? tuthang = GetFirstNumber(PeriodInfo.TuThang) == null ? null : GetFirstNumber(PeriodInfo.TuThang);
                int? denthang = GetFirstNumber(PeriodInfo.DenThang) == null ? null : GetFirstNumber(PeriodInfo.DenThang);

                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    if (null != svBangKe)
                    {
                        // A new return, one not read from a data file, starts with a zero
                        // deduction in R46 and a 20% rate in R58. AutoBindData_0 then replaces
                        // the zero with the monthly default.
                        svBangKe.Cells[CellId_ct25[1], CellId_ct25[0]].Value = 0;
                        svBangKe.Cells[CellId_ct36[1], CellId_ct36[0]].Value = 20;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var nodeInfo = ToKhaiInfo.SheetInfos[0];

                int? tuthang = GetFirstNumber(PeriodInfo.TuThang) == null ? null : GetFirstNumber(PeriodInfo.TuThang);
                int? denthang = GetFirstNumber(PeriodInfo.DenThang) == null ? null : GetFirstNumber(PeriodInfo.DenThang);
                string qui = PeriodInfo.Quy;
                string nam = PeriodInfo.Nam;
                // Defaults apply only to a return not read from a data file, so loaded values are
                // kept.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // && binds tighter than ||, so this covers Q3 or Q4 of 2020 and any later
                    // year. A non-numeric quarter or year converts to 0 and falls to the older
                    // rule.
                    if (nam.Equals("2020") && ConvertHelpers.ConvertToInt(qui, 0) >= 3 || ConvertHelpers.ConvertToInt(nam, 0) > 2020)
                    {
                        var ct26 = sView.Cells[CellId_ct25[1], CellId_ct25[0]].Text;
                        // R46 is filled only when both months parsed and its text is blank or
                        // exactly "0", so a typed value survives. Months 7 to 9 give 3 ×
                        // 11,000,000 = 33,000,000, the cap Validate_0 accepts.
                        if (tuthang != null && denthang != null && (String.IsNullOrEmpty(ct26) || ct26.Equals("0")))
                        {
                            sView.Cells[CellId_ct25[1], CellId_ct25[0]].Value = (((denthang - tuthang) + 1) * 11000000);
                        }
                    }
                    else
                    {
                        var ct26 = sView.Cells[CellId_ct25[1], CellId_ct25[0]].Text;
                        if (tuthang != null && denthang != null && (String.IsNullOrEmpty(ct26) || ct26.Equals("0")))
                        {
                            // Older periods use 9,000,000 a month: months 1 to 3 give 27,000,000,
                            // again the highest value Validate_0 accepts.
                            sView.Cells[CellId_ct25[1], CellId_ct25[0]].Value = (((denthang - tuthang) + 1) * 9000000);
                        }
                    }
                    // R58 is set to 20 on every bind of a new return, overwriting any rate already
                    // there.
                    sView.Cells[CellId_ct36[1], CellId_ct36[0]].Value = 20;
                }

                // Runs for loaded and new returns alike: when StaticCells holds the ct37 path, its
                // value goes into R59 as a plain value until CellChange_0 restores the formula.
                var ls = nodeInfo.StaticCells;
                var ct37 = ls.Find(cell => cell.Path == pathCt37);
                if (null != ct37)
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct37[1], CellId_ct37[0], false, "", Convert.ToDouble(ct37.Value));//ct37
                }
                string yearInput = PeriodInfo.Nam;
                string quyInput = PeriodInfo.Quy;

                // R53 is the same cell as cellId_ct32, which Validate_0 checks under the same
                // period rule.
                int[] IdCT53R = GeneralFunctions.ArrayCellId("R_53");
                int xColCT53R = IdCT53R[0]; //cột
                int yRowCT53R = IdCT53R[1]; //dòng
                int[] IdCT54R = GeneralFunctions.ArrayCellId("R_54");
                int xColCT54R = IdCT54R[0]; //cột
                int yRowCT54R = IdCT54R[1]; //dòng

                /*Bo sung TT282*/
                if ((ConvertHelpers.ConvertToInt(yearInput, 0) > 2018)
                || (ConvertHelpers.ConvertToInt(yearInput, 0) == 2018 && ConvertHelpers.ConvertToInt(quyInput, 0) == 4))
                {
                    // From Q4 2018 on, R53 and R54 are forced to "0" and locked against editing;
                    // earlier periods leave both as they are.
                    sView.Cells[yRowCT53R, xColCT53R].Value = "0";
                    sView.Cells[yRowCT53R, xColCT53R].Locked = true;
                    sView.Cells[yRowCT54R, xColCT54R].Value = "0";
                    sView.Cells[yRowCT54R, xColCT54R].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only edits on the first sheet matter.
                if (winFpSpread.ActiveSheetIndex != 0)
                    return;

                // iCol is compared unchanged with the index of R, while iRow is reduced by one
                // before it is matched against the row indices of the ids.
                int colR = HTKKFile.ColumnLettersToIndex("R");

                // kiem tra xem dóng hiện tại có thuộc danh sách dòng cần tính lại ct37 hay ko
                if (colR == iCol && lstIdxRowsRelate_Ct37.Contains(Convert.ToInt32(iRow) - 1))
                {
                    // Restores the formula even when R59 held a plain value written by
                    // AutoBindData_0.
                    winFpSpread.Sheets[0].Cells[CellId_ct37[1], CellId_ct37[0]].Formula = formulaCt37;
                }
                if (colR == iCol && lstIdxRowsRelate_Ct31.Contains(Convert.ToInt32(iRow) - 1))
                {
                    // Recalculation runs first so that R51 shows the effect of the edit before its
                    // text is read below.
                    winFpSpread.Sheets[0].RecalculateAll();
                    int? tuthang = GetFirstNumber(PeriodInfo.TuThang) == null ? null : GetFirstNumber(PeriodInfo.TuThang);
                    int? denthang = GetFirstNumber(PeriodInfo.DenThang) == null ? null : GetFirstNumber(PeriodInfo.DenThang);
                    // Null when either month failed to parse. GetFormula31 then throws on
                    // sothang.Value, and the catch below logs the exception.
                    int? sothang = (denthang - tuthang) + 1;
                    string CT30 = winFpSpread.Sheets[0].Cells[CellId_ct30[1], CellId_ct30[0]].Text;
                    // Dots are stripped as thousand separators before parsing, so "1.234.567"
                    // becomes 1234567. Empty or unparsable text throws, and the catch logs it.
                    double valueCT30 = Convert.ToDouble(CT30.Replace(".", ""));
                    winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Formula = GetFormula31(valueCT30, sothang); //r52 = r51   
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            var valid = true;
            // Validate_0 colours tab 0 itself, and the result is false only when that run leaves
            // tab 0 pink.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) valid = false;
            //change color tab
            foreach (var pair in levelWarning)
            {
                // valid is already fixed, so recolouring tab 0 in this loop does not change the
                // return value. Each key indexes TabStrip directly and must be an existing tab.
                var sheetIdx = pair.Key;
                var warningLv = pair.Value;
                // A level 2 warning always ends pink. Level 1 gives yellow only when the tab is
                // currently white; a tab already pink or yellow keeps its colour. Any other level
                // resets the tab to white.
                if (warningLv == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                else if (warningLv == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                else if (warningLv != 1 && warningLv != 2)
                    winFpSpread.TabStrip[sheetIdx].BackColor = Color.White;
            }
            return valid;
        }

        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            /*
             * 0: Normal
             * 1: Vàng
             * 2: Hồng
             */
            try
            {
                // warning holds the tab level: 1 after the notice dialog and 2 once any cell is
                // marked. Later checks only set 2, so the level never drops back.
                var svBangKe = winFpSpread.Sheets[0];
                var warning = 0;

                // The texts for the pink marks are read from column E cells of the same sheet.
                var msg_11tr_n2020 = HTKKFile.GetMessage(svBangKe, GeneralFunctions.ArrayCellId("E_24"));
                var msg_9tr = HTKKFile.GetMessage(svBangKe, GeneralFunctions.ArrayCellId("E_16"));
                var msg_3_3tr_tbm_3_3tr = HTKKFile.GetMessage(svBangKe, GeneralFunctions.ArrayCellId("E_19"));
                var msg_2_7tr_tbm_2_7tr = HTKKFile.GetMessage(svBangKe, GeneralFunctions.ArrayCellId("E_17"));
                var msg_4_4tr_tbm_3_6tr = HTKKFile.GetMessage(svBangKe, GeneralFunctions.ArrayCellId("E_20"));

                // The locals follow the form's item numbers, not the id names: ct30 reads R43,
                // ct31 R44, ct33 R46, ct34 R47, ct35 to ct37 R48 to R50, ct39 R53 and ct43 R57. An
                // empty cell's null Value converts to 0.
                double ct30 = Convert.ToDouble(svBangKe.Cells[CellId_ct22[1], CellId_ct22[0]].Value);
                double ct31 = Convert.ToDouble(svBangKe.Cells[CellId_ct23[1], CellId_ct23[0]].Value);
                double ct33 = Convert.ToDouble(svBangKe.Cells[CellId_ct25[1], CellId_ct25[0]].Value);
                double ct34 = Convert.ToDouble(svBangKe.Cells[CellId_ct26[1], CellId_ct26[0]].Value);
                double ct35 = Convert.ToDouble(svBangKe.Cells[CellId_ct27[1], CellId_ct27[0]].Value);
                double ct36 = Convert.ToDouble(svBangKe.Cells[CellId_ct28[1], CellId_ct28[0]].Value);
                double ct37 = Convert.ToDouble(svBangKe.Cells[CellId_ct29[1], CellId_ct29[0]].Value);
                double ct39 = Convert.ToDouble(svBangKe.Cells[CellId_ct32[1], CellId_ct32[0]].Value);
                double ct43 = Convert.ToDouble(svBangKe.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                /*check start: 282*/
                string yearInput = PeriodInfo.Nam;
                string quyInput = PeriodInfo.Quy;
                // Fires when R57 and at least one of R43, R44, R47–R50 or R53 are nonzero and R43
                // is at least R44; R46 plays no part. Setting AccessibleDefaultActionDescription
                // to "NotCheck" suppresses the dialog and leaves iflag false.
                if ((ct30 != 0 || ct31 != 0 || ct34 != 0 || ct35 != 0 || ct36 != 0 || ct37 != 0 || ct39 != 0)
                    && ct43 != 0 && ct30 >= ct31
                    && winFpSpread.AccessibleDefaultActionDescription != "NotCheck")
                {
                    winFpSpread.ResumeLayout();
                    this.iflag = true;
                    // The modal notice blocks until it is closed, and its outcome is only the
                    // yellow level.
                    var frm = new frmMessage("0225", "3", "1", "Thông báo");
                    frm.ShowDialog();
                    // == Hỏi === 
                    warning = 1;
                }
                else
                {
                    this.iflag = false;
                }
                // Same period rule as AutoBindData_0: from Q3 2020 the monthly unit is 11,000,000,
                // before that 9,000,000.
                if (yearInput.Equals("2020") && ConvertHelpers.ConvertToInt(quyInput, 0) >= 3 || ConvertHelpers.ConvertToInt(yearInput, 0) > 2020)
                {
                    // R46 must be a multiple of 11,000,000 no larger than 33,000,000. 22,000,000
                    // passes, while 12,000,000 leaves 1,000,000 and is marked. The fixed row 45
                    // and the column index of R minus one place the mark.
                    if ((ct33 > 33000000) || (ct33 % 11000000) > 0)
                    {
                        //Kiểm tra cột R
                        HTKKFile.SetNodeBackGroundPink(svBangKe, 45, HTKKFile.ColumnLettersToIndex("R") - 1, msg_3_3tr_tbm_3_3tr, 0);
                        warning = 2;
                    }
                    else
                    {
                        //Xóa KS
                        HTKKFile.RemoveValidate(svBangKe, 45, HTKKFile.ColumnLettersToIndex("R") - 1, false);
                    }
                    // R47 must be a multiple of 4,400,000 with no upper limit: 8,800,000 passes
                    // and 5,000,000 is marked at row 46.
                    if ((ct34 % 4400000) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(svBangKe, 46, HTKKFile.ColumnLettersToIndex("R") - 1, msg_4_4tr_tbm_3_6tr, 0);
                        warning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(svBangKe, 46, HTKKFile.ColumnLettersToIndex("R") - 1, false);
                    }
                }
                else
                {
                    // Older periods cap R46 at 27,000,000 in steps of 9,000,000, and R47 must be a
                    // multiple of 3,600,000.
                    if ((ct33 > 27000000) || (ct33 % 9000000) > 0)
                    {
                        //Kiểm tra cột R
                        HTKKFile.SetNodeBackGroundPink(svBangKe, 45, HTKKFile.ColumnLettersToIndex("R") - 1, msg_9tr, 0);
                        warning = 2;
                    }
                    else
                    {
                        //Xóa KS
                        HTKKFile.RemoveValidate(svBangKe, 45, HTKKFile.ColumnLettersToIndex("R") - 1, false);
                    }
                    if ((ct34 % 3600000) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(svBangKe, 46, HTKKFile.ColumnLettersToIndex("R") - 1, msg_2_7tr_tbm_2_7tr, 0);
                        warning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(svBangKe, 46, HTKKFile.ColumnLettersToIndex("R") - 1, false);
                    }

                }
                if (ConvertHelpers.ConvertToInt(yearInput, 0) > 2018
                    || (ConvertHelpers.ConvertToInt(yearInput, 0) == 2018 && ConvertHelpers.ConvertToInt(quyInput, 0) == 4))
                {
                    // From Q4 2018 on, any positive R53 is marked at row 52; AutoBindData_0 locks
                    // that same cell at 0 for these periods.
                    if (ct39 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(svBangKe, 52, HTKKFile.ColumnLettersToIndex("R") - 1, HTKKFile.GetMessage(svBangKe, GeneralFunctions.ArrayCellId("E_26")), 0);
                        warning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(svBangKe, 52, HTKKFile.ColumnLettersToIndex("R") - 1, false);
                    }
                }
                /*check end: 282*/
                if (warning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any exception leaves tab 0 pink, so isValidDuLieuTK then returns false.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        /// <summary>
        /// Returns the integer before the first '/', so "07/2020" gives 7. No '/' makes Substring
        /// throw, and null or non-numeric text throws as well; each case is logged and yields null.
        /// </summary>
        private int? GetFirstNumber(string strInput)
        {
            try
            {
                var ketqua = strInput.Substring(0, strInput.IndexOf('/'));
                return int.Parse(ketqua);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the R52 formula from the R51 total. It averages the total over sothang months,
        /// picks the progressive bracket for that monthly figure, and multiplies the monthly tax by
        /// the month count. For 30,000,000 over 3 months, 10,000,000 a month falls in the 10% band:
        /// ROUND((5000000*5% + (10000000-5000000)*10%)*3,0) = 2,250,000.
        /// </summary>
        private string GetFormula31(double valueCT30, int? sothang)
        {
            string formula31 = "0";
            double unitPrice = 1000000;
            // sothang must hold a value; a null throws InvalidOperationException.
            double value1thang = valueCT30 / sothang.Value;

            // Bands include their upper bound, so exactly 5,000,000 a month stays at 5%. Each
            // later band adds the full tax of the lower bands as fixed terms before applying its
            // marginal rate.
            if (value1thang <= (5 * unitPrice))
            {
                formula31 = "R51*5%";
            }
            else if (value1thang > (5 * unitPrice) && value1thang <= (10 * unitPrice))
            {
                formula31 = "5000000*5% + (R51-5000000)*10%";
            }
            else if (value1thang > (10 * unitPrice) && value1thang <= (18 * unitPrice))
            {
                formula31 = "5000000*5% + 5000000*10% + (R51-10000000)*15%";
            }
            else if (value1thang > (18 * unitPrice) && value1thang <= (32 * unitPrice))
            {
                formula31 = "5000000*5% + 5000000*10% + 8000000*15% + (R51-18000000)*20%";
            }
            else if (value1thang > (32 * unitPrice) && value1thang <= (52 * unitPrice))
            {
                formula31 = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + (R51-32000000)*25%";
            }
            else if (value1thang > (52 * unitPrice) && value1thang <= (80 * unitPrice))
            {
                formula31 = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + 20000000*25% + (R51-52000000)*30%";
            }
            else
            {
                // Above 80,000,000 a month, the 35% rate applies with no further limit.
                formula31 = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + 20000000*25% + 28000000*30% + (R51-80000000)*35%";
            }

            // The monthly figure replaces every R51 in the text and is formatted with the
            // invariant culture, so a fraction such as 10,000,000 / 3 keeps a dot as its decimal
            // point. Rounding to 0 digits happens after multiplying by the months.
            return "ROUND((" + formula31.Replace("R51", value1thang.ToString(CultureInfo.InvariantCulture)) + ")*" + sothang.ToString() + ",0)";
        }
    }
}
