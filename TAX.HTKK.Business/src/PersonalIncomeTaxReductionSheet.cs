/*
 * Runs the logic behind a three-sheet spreadsheet declaration. Sheet 0 is the declaration, sheet 1
 * is an appendix of person rows spread over several tables, and sheet 2 is a reduction appendix.
 * Each sheet has a spread view and a model (ToKhaiInfo.SheetInfos), and the two must be kept in
 * step, so handlers write an edited row into the model before copying between sheets. Sheet 1
 * edits flow through daySangPLGiamThue into sheet 2. Sheet 2 edits flow through
 * dayTuPLGiamThueSangTk into totals by code in column AE of sheet 0. The W cells of sheet 0 mirror
 * column AC through formulas and are locked whenever sheet 1 exists. A period threshold (monthly
 * from March 2026, quarterly from the second quarter of 2026, or any later year) changes both the
 * automatic fill and the validation rules.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{

    /// <summary>
    /// Handlers are named by sheet index (AutoBindData_n, CellChange_n, Validate_n, Refresh_n). The
    /// instance fields are fixed column numbers and cell ids that no method here reassigns.
    /// </summary>
    public class PersonalIncomeTaxReductionSheet
    {
        #region dịnh nghĩa tên Function

        private string fomulaColW = @"R###+AD###";

        /// <summary>
        /// HTML color codes, converted with ColorTranslator.FromHtml. The first shades cells the
        /// user may not edit, and the second restores white on editable cells.
        /// </summary>
        private string MA_COLOR_LOCKED = "#e8f5ff";
        private string MA_COLOR_UNLOCK = "#FFFFFF";

        Dictionary<string, string> dicFomula = new Dictionary<string, string>();

        /// <summary>
        /// Ids of the declaration's W cells on sheet 0, in the letter_row form that ArrayCellId
        /// parses. W_55, W_60 and W_64 are not among them, and W_63 and W_65 are written inline in
        /// CellId_ct18 and CellId_ct19.
        /// </summary>
        private static string cellId_ct08 = "W_51";
        private static string cellId_ct09 = "W_52";
        private static string cellId_ct10 = "W_53";
        private static string cellId_ct11 = "W_54";
        private static string cellId_ct12 = "W_56";
        private static string cellId_ct13 = "W_57";
        private static string cellId_ct14 = "W_58";
        private static string cellId_ct15 = "W_59";
        private static string cellId_ct16 = "W_61";
        private static string cellId_ct17 = "W_62";
        private static string cellId_ct20 = "W_66";
        private static string cellId_ct21 = "W_67";
        private static string cellId_ct22 = "W_68";


        //công thức sang TK
        private int[] cellSumXoSoGiamThue_Tk = GeneralFunctions.ArrayCellId("AE_53");
        private int[] cellSumBaoHiemGiamThue_Tk = GeneralFunctions.ArrayCellId("AE_58");
        private int[] cellSumDaCap_Tk = GeneralFunctions.ArrayCellId("AE_67");


        //công thức phụ lục
        private static string fmlCt08 = "AC51";
        private static string fmlCt09 = "AC52";
        private static string fmlCt10 = "AC53";
        private static string fmlCt11 = "AC54";
        private static string fmlCt12 = "AC56";
        private static string fmlCt13 = "AC57";
        private static string fmlCt14 = "AC58";
        private static string fmlCt15 = "AC59";
        private static string fmlCt16 = "AC61";
        private static string fmlCt17 = "AC62";
        private static string fmlCt18 = "AC63";
        private static string fmlCt19 = "AC65";
        private static string fmlCt20 = "AC66";
        private static string fmlCt21 = "AC67";
        private static string fmlCt22 = "AC68";


        #region phu luc
        #region phu luc 01_1_XSBHDC
        /// <summary>
        /// One-based column numbers on sheet 1; the code subtracts 1 before indexing spread cells.
        /// D, E, Q, R and P are copied to sheet 2, H decides whether the K checkbox may be ticked,
        /// and K is that checkbox.
        /// </summary>
        private int ct07_PL01_1 = HTKKFile.ColumnLettersToIndex("D");
        private int ct08_PL01_1 = HTKKFile.ColumnLettersToIndex("E");
        private int ct11_PL01_1 = HTKKFile.ColumnLettersToIndex("H");
        private int ct11_CongThuc_PL01_1 = HTKKFile.ColumnLettersToIndex("P");
        private int tenDanhMuc_PL01_1 = HTKKFile.ColumnLettersToIndex("Q");
        private int maDanhMuc_PL01_1 = HTKKFile.ColumnLettersToIndex("R");
        private int colGiamThue_PL01_1 = HTKKFile.ColumnLettersToIndex("K");
        /// <summary>
        /// Path keys that GetIndexColFromPath_Dinamic resolves, table by table, to positions inside
        /// each row's RowValue. The 10 billion check in Validate_1 uses them, so it keeps working
        /// even if columns move in a table.
        /// </summary>
        private string pathCt8_PL01_1 = "ct08";
        private string pathCt9_PL01_1 = "ct09";
        private string pathCt12_PL01_1 = "ct12";
        #endregion

        #region phu luc 01_2_XSBHDC
        /// <summary>
        /// Destination columns on sheet 2 for the copy in daySangPLGiamThue. D and E keep their
        /// letters, while Q lands in F, R in U and P in I.
        /// </summary>
        private int ct07_PL01_2 = HTKKFile.ColumnLettersToIndex("D");
        private int ct08_PL01_2 = HTKKFile.ColumnLettersToIndex("E");
        private int ct10_PL01_2 = HTKKFile.ColumnLettersToIndex("I");
        private int tenDanhMuc_PL01_2 = HTKKFile.ColumnLettersToIndex("F");
        private int maDanhMuc_PL01_2 = HTKKFile.ColumnLettersToIndex("U");
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Handles button clicks on sheet 1. idxRow and idxCol are zero-based, which is why 1 is
        /// added before comparing them with one-based column numbers and table rows.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The cell at zero-based row 11, column 1 opens the Excel template. The rest of
                // the method still runs after it, but that cell is not in column K, so nothing
                // more happens.
                if (idxRow == 11 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_XSBHDC_HKD.xls");

                }

                // Sheet 1 must exist in both the spread and the model. Without it the lookup
                // throws, and the catch logs the error and rethrows it.
                SheetView sViewPL01_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL01_1 = ToKhaiInfo.SheetInfos[1];

                // A click in column K (the reduction checkbox) is first written back to the model
                // row, because daySangPLGiamThue is given the model tables of sheet 1.
                if (idxCol + 1 == colGiamThue_PL01_1)
                {
                    int idxTable = GeneralFunctions.DetectIndexOfTable(sInfoPL01_1, idxRow + 1); //idRow + 1 => vi idRow tinh tu 0, row trong HTKK tu 1
                    // A negative table index means the clicked row lies outside every table. In
                    // that case nothing is stored and sheet 2 is not rebuilt.
                    if (idxTable >= 0)
                    {
                        GeneralFunctions.UpdateFromSViewToSInfo(sViewPL01_1, idxRow + 1, -1, sInfoPL01_1.Tables[idxTable].RowsInfo, sInfoPL01_1.Tables[idxTable]);

                        // Sheet 2 is rebuilt from the updated model, so it reflects the new K
                        // value straight away.
                        daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Copies a bundled Excel file from the templates folder into the user's temp folder and
        /// opens the copy with the program the shell associates with it. The template itself is
        /// never opened, so it stays unchanged.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string strGuideFileName = Path.GetTempPath() + sFileName;
                // Passing true to File.Copy overwrites an earlier copy, so repeated clicks reuse
                // the same temp path instead of failing on an existing file.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, strGuideFileName, true);
                Process.Start(strGuideFileName);

            }
            catch (Exception ex)
            {
                // A missing template or a failed launch is logged and reported with message dialog
                // 0433 instead of being rethrown to the button handler.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// nạp bảng tab phụ lục
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <param name="listCheckBox"></param>
        /// <param name="listMaskedTextBox"></param>
        /// <param name="listCombobox"></param>
        /// <param name="listRadioButton"></param>
        /// <returns></returns>
        public static bool LoadPhuLucSpread(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool result = false;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// check TH quyết khai tháng 12 và quý 4 => tick all ở bảng tab phụ lục 
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <param name="listCheckBox"></param>
        /// <param name="listMaskedTextBox"></param>
        /// <param name="listCombobox"></param>
        /// <param name="listRadioButton"></param>
        /// <returns></returns>
        public static bool CheckThang12Quy4(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool result = false;
            try
            {
                // The five controls are found by name in the passed lists. If any of them is
                // missing, the call does nothing and no exception is raised for it.
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");
                if (chkChonPhuLucKeKhaiAll != null
                    && mskMonth != null
                    && chkTkhaiThang != null
                    && chkTKQuy != null
                    && cbbQuy != null
                    )
                {
                    CheckThang12Quy4(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, mskMonth
                       , chkTkhaiThang, chkTKQuy, cbbQuy);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// check TH quyết khai tháng 12 và quý 4 => tick all ở bảng tab phụ lục
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <param name="chkChonPhuLucKeKhaiAll"></param>
        /// <param name="mskMonth"></param>
        /// <param name="chkTkhaiThang"></param>
        /// <param name="chkTKQuy"></param>
        /// <param name="cbbQuy"></param>
        public static void CheckThang12Quy4(FpSpread axfpsPhuLuc,
            CheckBox chkChonPhuLucKeKhaiAll, MaskedTextBox mskMonth
           , CheckBox chkTkhaiThang, CheckBox chkTKQuy, ComboBox cbbQuy)
        {
            try
            {
                // A monthly declaration for month 12, or a quarterly one for quarter 4, ticks
                // every appendix and disables the "all" checkbox so it can't be cleared. Month
                // text is trimmed, so " 12" matches but "012" does not. Other periods leave both
                // untouched, and no branch here re-enables the checkbox.
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    //phụ lục 01
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }
                else if (chkTKQuy.Checked && cbbQuy.SelectedItem != null && cbbQuy.SelectedItem.ToString() == "4")
                {
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    //phụ lục 01
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Begin of to khai Specific region

        /// <summary>
        /// Each property parses its cell id again on every read. The result holds the column at [0]
        /// and the row at [1], and both are used directly as spread indexes without the -1 applied
        /// to column letters, as every Cells[row, col] access here shows.
        /// </summary>
        private static int[] CellId_ct08 { get { return GeneralFunctions.ArrayCellId(cellId_ct08); } }
        private static int[] CellId_ct09 { get { return GeneralFunctions.ArrayCellId(cellId_ct09); } }
        private static int[] CellId_ct10 { get { return GeneralFunctions.ArrayCellId(cellId_ct10); } }
        private static int[] CellId_ct11 { get { return GeneralFunctions.ArrayCellId(cellId_ct11); } }
        private static int[] CellId_ct12 { get { return GeneralFunctions.ArrayCellId(cellId_ct12); } }
        private static int[] CellId_ct13 { get { return GeneralFunctions.ArrayCellId(cellId_ct13); } }
        private static int[] CellId_ct14 { get { return GeneralFunctions.ArrayCellId(cellId_ct14); } }
        private static int[] CellId_ct15 { get { return GeneralFunctions.ArrayCellId(cellId_ct15); } }
        private static int[] CellId_ct16 { get { return GeneralFunctions.ArrayCellId(cellId_ct16); } }
        private static int[] CellId_ct17 { get { return GeneralFunctions.ArrayCellId(cellId_ct17); } }
        private static int[] CellId_ct18 { get { return GeneralFunctions.ArrayCellId("W_63"); } }
        private static int[] CellId_ct19 { get { return GeneralFunctions.ArrayCellId("W_65"); } }
        private static int[] CellId_ct20 { get { return GeneralFunctions.ArrayCellId(cellId_ct20); } }
        private static int[] CellId_ct21 { get { return GeneralFunctions.ArrayCellId(cellId_ct21); } }
        private static int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }

        /// <summary>
        /// tự động điền dữ liệu khi tải tờ khai
        /// AutoBindData_0: TO 01/KHKN-TNCN
        /// AutoBindData_1: PHU LUC 01_1_XSBHDC
        /// AutoBindData_2: PHU LUC GIAM TRU TNCN
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// 
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region code cho từng tờ khai
                // With no sheet 1, LockChiTieuToKhai takes its unlock branch, so the fifteen W
                // cells become editable white cells.
                if (ToKhaiInfo.SheetInfos[1] == null) LockChiTieuToKhai(sView, ToKhaiInfo);
                int[] cellR52 = GeneralFunctions.ArrayCellId("R_52");
                int[] cellR57 = GeneralFunctions.ArrayCellId("R_57");
                int[] cellR66 = GeneralFunctions.ArrayCellId("R_66");


                // The same period threshold appears here twice and again in CellChange_1 and
                // Validate_1: monthly periods from month 3 of 2026, quarterly periods from quarter
                // 2 of 2026, or any period of a later year. For example, monthly 2026 month 2
                // gives 2 < 3 and 2026 is not above 2026, so the R cells keep their template
                // state. Monthly 2027 month 1 passes through the year test alone.
                if (PeriodInfo.KieuKy == "M")
                {
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang) >= 3)|| ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2026)
                    {
                        //AT[52] công thức: = R51
                        sView.Cells[cellR52[1], cellR52[0]].Formula = "R51";
                        // Once R52 holds the formula R51 it mirrors that cell and is locked and
                        // shaded; R57 and R66 get the same treatment below from R56 and R65.
                        sView.Cells[cellR52[1], cellR52[0]].Locked = true;
                        sView.Cells[cellR52[1], cellR52[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        //AT[57]
                        sView.Cells[cellR57[1], cellR57[0]].Formula = "R56";
                        sView.Cells[cellR57[1], cellR57[0]].Locked = true;
                        sView.Cells[cellR57[1], cellR57[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        //AT[66]
                        sView.Cells[cellR66[1], cellR66[0]].Formula = "R65";
                        sView.Cells[cellR66[1], cellR66[0]].Locked = true;
                        sView.Cells[cellR66[1], cellR66[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarterly periods pass from quarter 2 of 2026; quarter 1 of 2026 does not,
                    // while any quarter of 2027 does.
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Quy) >= 2) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2026)
                    {
                        //AT[52] công thức: = R51
                        sView.Cells[cellR52[1], cellR52[0]].Formula = "R51";
                        sView.Cells[cellR52[1], cellR52[0]].Locked = true;
                        sView.Cells[cellR52[1], cellR52[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        //AT[57]
                        sView.Cells[cellR57[1], cellR57[0]].Formula = "R56";
                        sView.Cells[cellR57[1], cellR57[0]].Locked = true;
                        sView.Cells[cellR57[1], cellR57[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        //AT[66]
                        sView.Cells[cellR66[1], cellR66[0]].Formula = "R65";
                        sView.Cells[cellR66[1], cellR66[0]].Locked = true;
                        sView.Cells[cellR66[1], cellR66[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);

                    }

                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// AutoBindData_0: TO 01/KHKN-TNCN
        /// AutoBindData_1: PHU LUC 01_1_XSBHDC
        /// AutoBindData_2: PHU LUC GIAM TRU TNCN
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// 
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Runs a full pass (row -1) over sheet 1 at load, setting the lock state of the K
            // checkbox of every row from column H.
            anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 1, 2, -1, this.ct11_PL01_1, this.colGiamThue_PL01_1);
        }

        /// <summary>
        /// AutoBindData_0: TO 01/KHKN-TNCN
        /// AutoBindData_1: PHU LUC 01_1_XSBHDC
        /// AutoBindData_2: PHU LUC GIAM TRU TNCN
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// 
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Only when the declaration has sheet 2 but no sheet 1 is the reduction table opened
            // for direct entry. When sheet 1 is present, sheet 2's rows come from
            // daySangPLGiamThue.
            if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] != null)
            {
                HTKKCMCTableInfo tblInfo = ToKhaiInfo.SheetInfos[2].Tables[0];
                List<int> allColums = GeneralFunctions.getAllColumnsInTable(tblInfo);

                // The two RemoveAt calls drop the last two entries of the column list, so those
                // two columns keep their lock state. The table must have at least two columns, or
                // RemoveAt throws.
                allColums.RemoveAt(allColums.Count - 1);
                allColums.RemoveAt(allColums.Count - 1);

                GeneralFunctions.LockUnLockColsInTable(sView, tblInfo, allColums, false, false, false);

                // Totals are recomputed at load so that AE53, AE58 and AE67 match the rows already
                // present on sheet 2.
                dayTuPLGiamThueSangTk(sView.FpSpread, ToKhaiInfo);

            }
        }


        /// <summary>
        /// Puts the fifteen W formulas onto sheet 0. It is reapplied after every sheet 1 edit and
        /// in UpdateFormula_1, so a value typed into one of those cells is replaced by its formula
        /// at the next call.
        /// </summary>
        private void SetFormula(SheetView sView)
        {
            try
            {
                sView.Cells[CellId_ct08[1], CellId_ct08[0]].Formula = fmlCt08;
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].Formula = fmlCt09;
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].Formula = fmlCt10;
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Formula = fmlCt11;
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].Formula = fmlCt12;
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].Formula = fmlCt13;
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].Formula = fmlCt14;
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].Formula = fmlCt15;
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].Formula = fmlCt16;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Formula = fmlCt17;
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].Formula = fmlCt18;
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].Formula = fmlCt19;
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Formula = fmlCt20;
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].Formula = fmlCt21;
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].Formula = fmlCt22;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        private void SetFormulaPL(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void ResetFormula(SheetView sViewTK)
        {
            try
            {
                sViewTK.Cells[CellId_ct08[1], CellId_ct08[0]].ResetFormula();
                sViewTK.Cells[CellId_ct09[1], CellId_ct09[0]].ResetFormula();
                sViewTK.Cells[CellId_ct10[1], CellId_ct10[0]].ResetFormula();
                sViewTK.Cells[CellId_ct11[1], CellId_ct11[0]].ResetFormula();
                sViewTK.Cells[CellId_ct12[1], CellId_ct12[0]].ResetFormula();
                sViewTK.Cells[CellId_ct13[1], CellId_ct13[0]].ResetFormula();
                sViewTK.Cells[CellId_ct14[1], CellId_ct14[0]].ResetFormula();
                sViewTK.Cells[CellId_ct15[1], CellId_ct15[0]].ResetFormula();
                sViewTK.Cells[CellId_ct16[1], CellId_ct16[0]].ResetFormula();
                sViewTK.Cells[CellId_ct17[1], CellId_ct17[0]].ResetFormula();
                sViewTK.Cells[CellId_ct18[1], CellId_ct18[0]].ResetFormula();
                sViewTK.Cells[CellId_ct19[1], CellId_ct19[0]].ResetFormula();
                sViewTK.Cells[CellId_ct20[1], CellId_ct20[0]].ResetFormula();
                sViewTK.Cells[CellId_ct21[1], CellId_ct21[0]].ResetFormula();
                sViewTK.Cells[CellId_ct22[1], CellId_ct22[0]].ResetFormula();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// 
        /// CellChange_0: TO 01/KHKN-TNCN
        /// CellChange_1: PHU LUC 01_1_XSBHDC
        /// CellChange_2: PHU LUC GIAM TRU TNCN
        /// </summary>
        /// <param name="WinFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Only reasserts the lock state of the W cells. Edits on sheet 0 trigger no formula,
            // copy or total here.
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// 
        /// CellChange_0: TO 01/KHKN-TNCN
        /// CellChange_1: PHU LUC 01_1_XSBHDC
        /// CellChange_2: PHU LUC GIAM TRU TNCN
        /// </summary>
        /// <param name="WinFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region code cho từng tờ khai
                // iRow is one-based like table rows, since cells are read at iRow - 1. iCol is
                // compared directly with one-based column numbers.
                int sheetPLChinh = 1;
                SheetView sViewPLChinh = winFpSpread.Sheets[sheetPLChinh];
                HTKKCMCSheetInfo sInfoPLChinh = ToKhaiInfo.SheetInfos[sheetPLChinh];


                int indxColF = HTKKFile.ColumnLettersToIndex("F");
                int indxColG = HTKKFile.ColumnLettersToIndex("G");


                // When column F changes and holds less than 500,000,000, G takes F's value. For
                // example, F = 300,000,000 sets G = 300,000,000, while F = 600,000,000 leaves G
                // unchanged at this step.
                if (iCol == indxColF && ConvertHelpers.ConvertToDouble(sViewPLChinh.Cells[(int)iRow - 1, indxColF - 1].Value) < 5 * 100000000)
                {
                    sViewPLChinh.Cells[(int)iRow - 1, indxColG - 1].Value = sViewPLChinh.Cells[(int)iRow - 1, indxColF - 1].Value;
                }
                // From the period threshold on, the copy from F to G happens at any amount. So F =
                // 600,000,000 in a monthly March 2026 period also sets G.
                if (PeriodInfo.KieuKy == "M")
                {
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang) >= 3) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2026)
                    {
                        if (iCol == indxColF)
                        {
                            sViewPLChinh.Cells[(int)iRow - 1, indxColG - 1].Value = sViewPLChinh.Cells[(int)iRow - 1, indxColF - 1].Value;
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Quy) >= 2) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2026)
                    {
                        if (iCol == indxColF)
                        {
                            sViewPLChinh.Cells[(int)iRow - 1, indxColG - 1].Value = sViewPLChinh.Cells[(int)iRow - 1, indxColF - 1].Value;
                        }
                    }
                }



                // The steps run in order: formulas and locks on sheet 0 first, then the K lock for
                // this row, then the model update, and finally the copy to sheet 2, which reads
                // the updated model rows.
                SetFormula(winFpSpread.Sheets[0]);

                LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
                // Recomputes only this row's K lock, so a change in column H immediately locks or
                // unlocks that row's checkbox.
                anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 2, (int)iRow, ct11_PL01_1, colGiamThue_PL01_1);

                //update vao sInfo
                int idxTable = GeneralFunctions.DetectIndexOfTable(sInfoPLChinh, (int)iRow);
                // Only edits left of column H are written to the model and copied on. Clicks in K
                // reach the model through ButtonClick_1 instead.
                if (idxTable >= 0 && iCol < ct11_PL01_1) GeneralFunctions.UpdateFromSViewToSInfo(sViewPLChinh, (int)iRow, -1, sInfoPLChinh.Tables[idxTable].RowsInfo, sInfoPLChinh.Tables[idxTable]);

                if (iCol < ct11_PL01_1)
                {
                    daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// 
        /// CellChange_0: TO 01/KHKN-TNCN
        /// CellChange_1: PHU LUC 01_1_XSBHDC
        /// CellChange_2: PHU LUC GIAM TRU TNCN
        /// </summary>
        /// <param name="WinFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region code cho từng tờ khai
                // Sheet 2's data sits in its first table only, so every row change is synced
                // against Tables[0].
                int sheetPLGiamThue = 2;
                SheetView sViewPLGiamThue = winFpSpread.Sheets[sheetPLGiamThue];
                HTKKCMCSheetInfo sInfoPLGiamThue = ToKhaiInfo.SheetInfos[sheetPLGiamThue];

                // The edited row is written to the model first, because dayTuPLGiamThueSangTk sums
                // the model rows and not the spread cells.
                GeneralFunctions.UpdateFromSViewToSInfo(sViewPLGiamThue, (int)iRow, -1, sInfoPLGiamThue.Tables[0].RowsInfo, sInfoPLGiamThue.Tables[0]);

                dayTuPLGiamThueSangTk(winFpSpread, ToKhaiInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// 
        /// isValidDuLieuTK: TO 01/KHKN-TNCN
        /// </summary>
        /// <param name="WinFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Clears the earlier big-data error log before the checks run again.
                HTKKFile.deleteLogErrorBigData();
                bool isValid = true;
                // Only Validate_1 runs here. Its findings reach the user as pink cells, tab colors
                // and HTKKFile.ErrorMessage.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage))
                {

                    // When an error message is present and any of the first three tables on sheet
                    // 1 has more than 500 rows, layout is resumed and each running process named
                    // ProgressIndicatorTest is killed. Sheet 1 must then exist and hold at least
                    // three tables, or the indexing throws.
                    if (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500
                        || ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500)
                    {
                        winFpSpread.ResumeLayout();
                        Process[] progressIndicator = Process.GetProcessesByName("ProgressIndicatorTest");
                        for (int i = 0; i < progressIndicator.Length; i++)
                        {
                            Process p = progressIndicator[i];
                            p.Kill();
                        }
                    }

                }
                return isValid;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Validate_0: TO 01/KHKN-TNCN
        /// Validate_1: PHU LUC 01_1_XSBHDC
        /// </summary>
        /// <param name="WinFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue leaves level at 0 when key 0 is absent, so the tab turns white.
                // Level 2 gives pink and level 1 gives yellow.
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                #region code cho từng tờ khai
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate_0: TO 01/KHKN-TNCN
        /// Validate_1: PHU LUC 01_1_XSBHDC
        /// </summary>
        /// <param name="WinFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // When the declaration has no sheet 1, nothing is checked or recolored, so tab 1
                // keeps its previous color.
                SheetView sViewPL = winFpSpread.Sheets[1];
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // The level starts from the caller's warning for sheet 1 and can only be
                    // raised to 2 below. A 2 passed in keeps the tab pink even when every row
                    // passes.
                    int level = 0;
                    levelWarning.TryGetValue(1, out level);



                    #region col in spread
                    // Zero-based spread columns D to I, used by the row checks below.
                    int colS01 = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colS02 = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colS03 = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colS04 = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int colS05 = HTKKFile.ColumnLettersToIndex("H") - 1;
                    int colS06 = HTKKFile.ColumnLettersToIndex("I") - 1;
                    #endregion
                    #region spead
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> tables = sInfo.Tables;
                    // Message texts are read once from the sheet's message cells, before any row
                    // is visited.
                    string checkHanhChinh = HTKKFile.GetMessage("0047");

                    string strMsgCt21 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_21"));
                    string strMsgCt22 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_22"));
                    string strMsgCt24 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_24"));
                    string strMsgCt26 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_26"));
                    string strMsgCt27 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_27"));

                    string ch = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_50"));
                    string strMsgCt51 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_51"));
                    string strMsgCt52 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_52"));
                    string strMsgCt53 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_53"));
                    string strMsgCt54 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_54"));
                    string strMsgCt55 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_55"));
                    string strMsgCt56 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_56"));

                    string strMsgCt57 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_79"));
                    string msgK = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_80"));
                    string msgK2026 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_81"));

                    #endregion
                    //xoa tat ca thong bao loi truoc khi check loi moi
                    for (int a = 0; a < tables.Count; a++)
                    {
                        // Earlier marks in columns D to H are cleared on every data row first, so
                        // errors the user has fixed don't stay pink. startRow is one-based here,
                        // hence the -1.
                        int startRow = tables[a].Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < tables[a].RowsValues.Count; i++)
                        {
                            HTKKFile.RemoveValidate(sViewPL, startRow + i - 1, colS02, false);
                            HTKKFile.RemoveValidate(sViewPL, startRow + i - 1, colS01, false);
                            HTKKFile.RemoveValidate(sViewPL, startRow + i - 1, colS03, false);
                            HTKKFile.RemoveValidate(sViewPL, startRow + i - 1, colS04, false);
                            HTKKFile.RemoveValidate(sViewPL, startRow + i - 1, colS05, false);
                        }
                    }
                    // Holds the index of the first table containing a row whose column N text is
                    // "1", or -1 when no row in any table has it.
                    int viTriC25Tren = -1;


                    // Only the column of N_4 is used. Each data row is read at its own row index,
                    // not at row 4.
                    int[] cell_N4 = GeneralFunctions.ArrayCellId("N_4");


                    // The search stops at the first match, both within a table and across tables;
                    // it only needs to know whether any marked row exists.
                    for (int a = 0; a < tables.Count; a++)
                    {
                        int startRow = tables[a].Location.DataLocationTemplateRowStart - 1;
                        for (int i = 0; i < tables[a].RowsValues.Count; i++)
                        {
                            string ct25 = sViewPL.Cells[startRow + i, cell_N4[0]].Text.Trim();
                            if (ct25 == "1")
                            {
                                viTriC25Tren = a;
                                break;

                            }
                        }
                        if (viTriC25Tren >= 0)
                        {
                            break;
                        }
                    }


                    // With no row marked "1" anywhere, every data row of every table gets the E_50
                    // message in column D, and the level becomes 2.
                    if (viTriC25Tren == -1)
                    {
                        for (int a = 0; a < tables.Count; a++)
                        {

                            int startRow = tables[a].Location.DataLocationTemplateRowStart - 1;
                            for (int i = 0; i < tables[a].RowsValues.Count; i++)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS01, ch, i + 1);
                                level = 2;

                            }
                        }

                    }
                    else
                    {
                        StringBuilder msg = new StringBuilder();
                        for (int a = 0; a < tables.Count; a++)
                        {
                            int startRow = tables[a].Location.DataLocationTemplateRowStart - 1;
                            //lay du lieu tong
                            var rowsValue = tables[a].RowsValues;

                            // Built at the first well-formed identifier of the table and reused
                            // for the rest of it. It reads the loop variable i when Count calls
                            // it, so it always compares against the current row.
                            Func<HTKKCMCRowValue, bool> v = null;
                            for (int i = 0; i < rowsValue.Count; i++)
                            {
                                string ct25 = sViewPL.Cells[startRow + i, cell_N4[0]].Text.Trim();


                                string strMST = sViewPL.Cells[startRow + i, colS02].Text.Trim();




                                double ct27 = Convert.ToDouble(sViewPL.Cells[startRow + i, colS03].Value);


                                // The detailed checks below apply only to rows whose column N
                                // reads "1". Other rows get only the 10 billion check at the end
                                // of the loop.
                                if (ct25 == "1")
                                {
                                    string ct26 = sViewPL.Cells[startRow + i, colS01].Text;

                                    double ct28 = Convert.ToDouble(sViewPL.Cells[startRow + i, colS04].Value);
                                    double ct29 = Convert.ToDouble(sViewPL.Cells[startRow + i, colS05].Value);


                                    // The name in column D and the identifier in column E are both
                                    // required, and both use the E_25 message.
                                    if (string.IsNullOrEmpty(ct26))
                                    {
                                        msg.Append("Lỗi Họ tên tại dòng số " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS01, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_25")), (i + 1));
                                        level = 2;

                                    }
                                    if (string.IsNullOrEmpty(strMST))
                                    {
                                        msg.Append("Lỗi thiếu MST và CMT tại dòng số " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS02, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_25")), (i + 1));
                                        level = 2;
                                    }
                                    if (!string.IsNullOrEmpty(strMST))
                                    {
                                        // A malformed identifier is marked with message 0047 and
                                        // row argument 0. Only a well-formed one goes on to the
                                        // duplicate test.
                                        if (!ValidateBase.CheckMaSoThueCCCD(strMST))
                                        {
                                            msg.Append("Lỗi sai cấu trúc tại dòng số " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                            HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS02, checkHanhChinh, 0);
                                            level = 2;
                                        }
                                        else
                                        {
                                            List<HTKKCMCRowValue> hztv = tables[a].RowsValues;
                                            // Duplicates are counted on the third value of the
                                            // model rows of the same table, not on the spread
                                            // text. A count above 1 marks each such row that
                                            // reaches this test, so two rows with one identifier
                                            // are both marked.
                                            if (v == null)
                                                v = (HTKKCMCRowValue p) => p.RowValue[2].Equals(rowsValue[i].RowValue[2]);
                                            int soLanTrungMST = hztv.Count(v);
                                            if (soLanTrungMST > 1)
                                            {
                                                msg.Append("Lỗi MST trùng nhau tại dòng số " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS02, strMsgCt54, (i + 1));
                                                level = 2;


                                            }

                                        }
                                    }

                                    // The third table always uses the 500,000,000 rule. The other
                                    // tables use it only before the period threshold, and from the
                                    // threshold on they only flag G greater than F.
                                    if (a == 2)
                                    {
                                        // For example, F = 700,000,000 with G = 600,000,000 fails
                                        // the first test. F = 400,000,000 passes with G = 0 or G =
                                        // 400,000,000, but fails the second test with G =
                                        // 300,000,000.
                                        if (ct27 > 5 * 100000000 && ct27 != ct28)
                                        {

                                            HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, strMsgCt57, (i + 1));
                                            level = 2;
                                        }
                                        if (ct27 <= 5 * 100000000 && ct28 != 0 && ct28 != ct27)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, msgK, (i + 1));
                                            level = 2;
                                        }
                                    }
                                    else
                                    {
                                        if (PeriodInfo.KieuKy == "M")
                                        {
                                            if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang) >= 3) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2026)
                                            {
                                                // From the threshold on, G may be any amount up to
                                                // F. F = 700,000,000 with G = 600,000,000 passes,
                                                // while G = 800,000,000 is marked with the E_81
                                                // message.
                                                if (ct27 < ct28)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, msgK2026, (i + 1));
                                                    level = 2;
                                                }
                                            }
                                            else
                                            {
                                                if (ct27 > 5 * 100000000 && ct27 != ct28)
                                                {

                                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, strMsgCt57, (i + 1));
                                                    level = 2;
                                                }
                                                if (ct27 <= 5 * 100000000 && ct28 != 0 && ct28 != ct27)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, msgK, (i + 1));
                                                    level = 2;
                                                }
                                            }

                                        }
                                        else if (PeriodInfo.KieuKy == "Q")
                                        {
                                            if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Quy) >= 2) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam) > 2026)
                                            {
                                                if (ct27 < ct28)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, msgK2026, (i + 1));
                                                    level = 2;
                                                }
                                            }
                                            else
                                            {
                                                if (ct27 > 5 * 100000000 && ct27 != ct28)
                                                {

                                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, strMsgCt57, (i + 1));
                                                    level = 2;
                                                }
                                                if (ct27 <= 5 * 100000000 && ct28 != 0 && ct28 != ct27)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS04, msgK, (i + 1));
                                                    level = 2;
                                                }
                                            }
                                        }
                                    }

                                    // A zero in column F is marked on every row flagged "1",
                                    // whatever the table or period.
                                    if (ct27 == 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS03, strMsgCt51, (i + 1));
                                        level = 2;
                                    }
                                }

                                // Runs for every row, flagged or not. It adds column ct09 of all
                                // rows, in tables other than 01_1_XSBHDC_3, whose ct08 equals this
                                // row's identifier and whose ct12 is ticked.
                                string thongBao = "Tổng chỉ tiêu [09] tại mục I và mục II và mục IV của cùng 1 mã số thuế " + strMST + " >10 tỷ không được giảm thuế";
                                double soATongCt09 = 0;
                                //duyet cac bang 01_1_XSBHDC_1, 01_1_XSBHDC_2 tinh tong cot 09

                                foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                                {
                                    if (tableInfo.TableName != "01_1_XSBHDC_3")
                                    {
                                        int ct8Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo, pathCt8_PL01_1);
                                        int ct9Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo, pathCt9_PL01_1);
                                        int ct12Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo, pathCt12_PL01_1);

                                        // The trimmed spread text is compared exactly with the
                                        // model value, so differing spaces or letter case don't
                                        // match. An empty identifier matches model rows whose ct08
                                        // is also an empty string.
                                        List<HTKKCMCRowValue> lstMST = tableInfo.RowsValues.FindAll(x => (x.RowValue[ct8Index] == strMST));

                                        foreach (HTKKCMCRowValue x in lstMST)
                                        {
                                            // Convert.ToBoolean reads "True"/"False" text in any
                                            // case and treats null as unticked; any other text
                                            // throws.
                                            bool chkcot12 = Convert.ToBoolean(x.RowValue[ct12Index]);
                                            if (chkcot12)
                                            {
                                                soATongCt09 += Convert.ToDouble(x.RowValue[ct9Index]);

                                            }
                                        }
                                    }
                                 
                                }
                                bool chkGiamThue = Convert.ToBoolean(sViewPL.Cells[startRow + i, colGiamThue_PL01_1 - 1].Value);
                                // For example, two ticked rows with the same identifier holding
                                // 6,000,000,000 and 5,000,000,000 sum to 11,000,000,000, which is
                                // above 10,000,000,000. Each row with that identifier whose own K
                                // box is ticked is then marked in column F.
                                if (soATongCt09 > 10 * 1000000000d && chkGiamThue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, startRow + i, colS03, thongBao, i + 1);
                                    level = 2;
                                }

                            }

                        }
                    }
                    // Tab 1 takes its color from the final level: pink for 2, yellow for 1, white
                    // otherwise.
                    if (level == 2)
                        winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[1].BackColor = Color.White;
                }

                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// hàm tạo dictionary lấy ra từ file tờ khai kỳ trước
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="toKhaiInfo"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            try
            {
                Dictionary<string, string> preperiod = new Dictionary<string, string>();
                List<string> preperiodType = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);

                //đường dẫn tới thư mục của mã số thuế trong datafiles 
                string folderPath = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(folderPath);


                //thu muc ton tai && to khai chinh thuc && co ten file ky truoc
                if (di.Exists && periodInfo.LoaiToKhai == "C" && preperiodType.Count > 0)
                {
                    FileInfo[] lstFileInfo = di.GetFiles();
                    if (lstFileInfo.Length > 0)
                    {
                        bool found = false;
                        foreach (var item in preperiodType)
                        {
                            foreach (var fileInfo in lstFileInfo)
                            {
                                if (fileInfo.Name.Contains(item))
                                {
                                    preperiod = GeneralFunctions.GetValueInXml(folderPath + @"\" + fileInfo.Name, lstCellId);
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }
                return preperiod;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// lock cac chi tieu chi duoc hien thi gia tri, user ko duoc sua
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="toKhaiInfo"></param>
        /// 
        public void LockChiTieuToKhai(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo)
        {
            // With sheet 1 present, the fifteen W cells are locked and shaded, and SetFormula
            // fills them from column AC. Without sheet 1 they are unlocked and painted white for
            // manual entry.
            if (toKhaiInfo.SheetInfos[1] != null)
            {
                sView.Cells[CellId_ct08[1], CellId_ct08[0]].Locked = true;
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].Locked = true;
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Locked = true;
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].Locked = true;
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].Locked = true;
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].Locked = true;
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].Locked = true;
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].Locked = true;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Locked = true;
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].Locked = true;
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].Locked = true;
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Locked = true;
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].Locked = true;
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].Locked = true;


                sView.Cells[CellId_ct08[1], CellId_ct08[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);

            }
            else
            {
                sView.Cells[CellId_ct08[1], CellId_ct08[0]].Locked = false;
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].Locked = false;
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Locked = false;
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].Locked = false;
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].Locked = false;
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].Locked = false;
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].Locked = false;
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].Locked = false;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Locked = false;
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].Locked = false;
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].Locked = false;
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Locked = false;
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].Locked = false;
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].Locked = false;

                sView.Cells[CellId_ct08[1], CellId_ct08[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);

            }

        }


        /// <summary>
        /// Reapplies the W formulas and then the lock state, in the same order as CellChange_1, and
        /// returns true without any further check.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            SetFormula(winFpSpread.Sheets[0]);
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            return true;
        }


        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Runs after an Excel import to rebuild sheet 2 from sheet 1. Errors are logged
                // and not rethrown.
                daySangPLGiamThue(winFpSpread, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);

            }
        }

        #region công thức tham chiếu giữa 3 bảng
        /// <summary>
        /// Copies the rows of every sheet 1 table into sheet 2's table through a column map.
        /// Callers write their edits into the model before calling it.
        /// </summary>
        public void daySangPLGiamThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView1 = winFpSpread.Sheets[1];
                SheetView sViewSangPLGiamThue = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sInfoSangPLGiamThue = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableSang = sInfoSangPLGiamThue.Tables[0];

                // Keys are sheet 1 columns and values are sheet 2 columns. Dictionary.Add throws
                // on a duplicate key, so the five source columns must stay distinct, or the copy
                // is skipped and the error only logged.
                Dictionary<int, int> ColMap_Sheet = new Dictionary<int, int>();
                ColMap_Sheet.Add(ct07_PL01_1, ct07_PL01_2);
                ColMap_Sheet.Add(ct08_PL01_1, ct08_PL01_2);
                ColMap_Sheet.Add(tenDanhMuc_PL01_1, tenDanhMuc_PL01_2);
                ColMap_Sheet.Add(maDanhMuc_PL01_1, maDanhMuc_PL01_2);
                ColMap_Sheet.Add(ct11_CongThuc_PL01_1, ct10_PL01_2);


                Dictionary<string, int> ColumnAT23LinkTable = new Dictionary<string, int>();
                // Passes column K and the text "true", along with the map, the sheet 1 model
                // tables and target table index 0.
                GeneralFunctions.CopyTableToTable5(sView1, sViewSangPLGiamThue, sInfoSangPLGiamThue, sInfo.Tables.ToList(), 0, ColMap_Sheet, true, ref ColumnAT23LinkTable, false, colGiamThue_PL01_1, "true");

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the handlers that call this keep running.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Totals the reduction amounts on sheet 2 by reduction code and writes them to column AE
        /// of the declaration: code "08" to row 53, "09" to row 58, and to row
        /// 67 the total of code "10". Rows whose code matches none of these are ignored. Errors are logged and swallowed.
        /// </summary>
        public void dayTuPLGiamThueSangTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sViewSangTk = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoSangTk = ToKhaiInfo.SheetInfos[0];
                SheetView sViewSangPLGiamThue = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfoSangPLGiamThue = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableSang = sInfoSangPLGiamThue.Tables[0];

                // Columns are found by path in the model table, so the sums follow ct09_ma and
                // ct11 wherever those columns sit. Codes must match exactly, so "8" is not counted
                // as "08".
                int indexMa_GiamThue = GeneralFunctions.GetIndexColFromPath_Dinamic(tableSang, "ct09_ma");
                int indexct11 = GeneralFunctions.GetIndexColFromPath_Dinamic(tableSang, "ct11");
                double tongGiamThueCT10 = 0;
                List<HTKKCMCRowValue> rowsCTT = tableSang.RowsValues.FindAll(x => (x.RowValue[indexMa_GiamThue] == "08"));
                foreach (HTKKCMCRowValue x in rowsCTT)
                {
                    HTKKCMCRowValue rowCTT = x;
                    tongGiamThueCT10 += Convert.ToDouble(rowCTT.RowValue[indexct11]);
                }

                sViewSangTk.Cells[cellSumXoSoGiamThue_Tk[1], cellSumXoSoGiamThue_Tk[0]].Value = tongGiamThueCT10;

                // The accumulator is reset before each of the "09" and "10" groups, so AE58 and
                // AE67 each receive only the total of their own code.
                tongGiamThueCT10 = 0;
                List<HTKKCMCRowValue> rowsCTTBH = tableSang.RowsValues.FindAll(x => (x.RowValue[indexMa_GiamThue] == "09"));
                foreach (HTKKCMCRowValue y in rowsCTTBH)
                {
                    HTKKCMCRowValue rowCTT = y;
                    tongGiamThueCT10 += Convert.ToDouble(rowCTT.RowValue[indexct11]);
                }

                sViewSangTk.Cells[cellSumBaoHiemGiamThue_Tk[1], cellSumBaoHiemGiamThue_Tk[0]].Value = tongGiamThueCT10;

                tongGiamThueCT10 = 0;
                List<HTKKCMCRowValue> rowsCDH = tableSang.RowsValues.FindAll(x => (x.RowValue[indexMa_GiamThue] == "10"));
                foreach (HTKKCMCRowValue z in rowsCDH)
                {
                    HTKKCMCRowValue rowCTT = z;
                    tongGiamThueCT10 += Convert.ToDouble(rowCTT.RowValue[indexct11]);
                }

                sViewSangTk.Cells[cellSumDaCap_Tk[1], cellSumDaCap_Tk[0]].Value = tongGiamThueCT10;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }


        /// <summary>
        /// Decides whether the K checkbox on sheet 1 may be ticked. A row is locked when its value
        /// in column colColSoThueDaKhauTru is zero or negative, and unlocked otherwise. iRow is
        /// one-based, or negative for a pass over every row, and tables named 01_1_XSBHDC_3 are
        /// never touched.
        /// </summary>
        public void anHienNutTichGiamThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetPLChinh, int sheetPLGiamThue, int iRow, int colColSoThueDaKhauTru, int colGiamThue)
        {
            try
            {

                SheetView sView = winFpSpread.Sheets[sheetPLChinh];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetPLChinh];

                SheetView sViewTKGiamThue = winFpSpread.Sheets[sheetPLGiamThue];
                HTKKCMCSheetInfo sInfoTKGiamThue = ToKhaiInfo.SheetInfos[sheetPLGiamThue];
                // With no sheet 2 model, a full pass locks K on every row of the other tables, and
                // a single-row call changes nothing.
                if (sInfoTKGiamThue == null)
                {
                    if (iRow < 0)
                    {
                        foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                        {
                            if (tableInfo.TableName != "01_1_XSBHDC_3")
                            {
                                int startRow = tableInfo.Location.DataLocationTemplateRowStart;

                                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                                {
                                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colGiamThue, true, true);
                                }

                            }
                        }
                    }


                    return;
                }

                if (iRow >= 0)
                {
                    // iRow must lie inside a table. Otherwise the negative index makes the list
                    // lookup throw, and the error is only logged.
                    int idxTable = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);

                    HTKKCMCTableInfo tableInfo = sInfo.Tables[idxTable];
                    if (tableInfo.TableName != "01_1_XSBHDC_3")
                    {
                        // Cells are read at iRow - 1 (zero-based), while LockUnLockCol takes the
                        // one-based row. For example, H = 0 locks K and H = 1,200,000 unlocks it.
                        double ct8 = Convert.ToDouble(sView.Cells[iRow - 1, colColSoThueDaKhauTru - 1].Value);
                        GeneralFunctions.LockUnLockCol(sView, iRow, colGiamThue, ct8 <= 0 ? true : false, ct8 <= 0 ? true : false);

                    }

                }
                else
                {
                    foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                    {
                        if (tableInfo.TableName != "01_1_XSBHDC_3")
                        {
                            // DataLocationTemplateRowStart is one-based, so the cell read below
                            // subtracts 1 and the lock call does not.
                            int startRow = tableInfo.Location.DataLocationTemplateRowStart;

                            for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                            {
                                double ct8 = Convert.ToDouble(sView.Cells[startRow + i - 1, colColSoThueDaKhauTru - 1].Value);
                                GeneralFunctions.LockUnLockCol(sView, startRow + i, colGiamThue, ct8 <= 0 ? true : false, ct8 <= 0 ? true : false);
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region phần Refresh

        /// <summary>
        /// Sets how editable sheet 2's table is: every column except the last two is unlocked when
        /// there is no sheet 1, and locked when sheet 1 supplies the rows. Nothing happens without
        /// sheet 2, and the table must have at least two columns.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            if (ToKhaiInfo.SheetInfos[2] != null)
            {
                HTKKCMCTableInfo tblInfo = ToKhaiInfo.SheetInfos[2].Tables[0];
                List<int> allColums = GeneralFunctions.getAllColumnsInTable(tblInfo);

                allColums.RemoveAt(allColums.Count - 1);
                allColums.RemoveAt(allColums.Count - 1);
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    GeneralFunctions.LockUnLockColsInTable(winFpSpread.Sheets[2], tblInfo, allColums, false, false, false);
                }
                else
                {
                    GeneralFunctions.LockUnLockColsInTable(winFpSpread.Sheets[2], tblInfo, allColums, true, true, false);
                }


            }
        }

        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Full pass over sheet 1 that recomputes the K lock of every row, as AutoBindData_1
            // does at load.
            anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 2, -1, ct11_PL01_1, colGiamThue_PL01_1);
        }

        #endregion

        #endregion
    }
}
