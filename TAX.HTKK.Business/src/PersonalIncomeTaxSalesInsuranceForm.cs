/*
 * Keeps three sheets of one FpSpread tax form in step with each other and with the
 * HTKKCMCToKhaiInfo model: sheet 0 holds the W-column totals, sheet 1 holds several data tables,
 * and sheet 2 holds one table. Edits on sheet 1 reapply the sheet 0 formulas and lock state,
 * refresh the tick column P, and copy rows into sheet 2 through daySangPLGiamThue. Edits on sheet
 * 2 are written into the model first, then dayTuPLGiamThueSangTk sums them by code into four AE
 * cells on sheet 0. Whether ToKhaiInfo.SheetInfos[1] is null decides the sheet 0 mode: either
 * locked totals that show AC cells, or editable totals with six locked percentage formulas.
 * Validate_1 marks bad sheet 1 rows pink and colours the tab, and isValidDuLieuTK wraps it. The
 * instance fields are fixed addresses and formula text, so state is shared only through the spread
 * and the model passed to each call.
 */
using System;
using System.Collections.Generic;

using FarPoint.Win.Spread;


using System.IO;

using System.Text;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The fields hold fixed column indexes, cell addresses and formula text. The rows and values
    /// being edited live in the FpSpread and HTKKCMCToKhaiInfo passed to each method.
    /// </summary>
    public class PersonalIncomeTaxSalesInsuranceForm
    {
        #region khai bao
        /// <summary>
        /// Sheet 1 column indexes. Other code subtracts one from ColumnLettersToIndex results to
        /// index sheet cells (for example colGiamThue_PL01_1 - 1), so these values are one-based: D
        /// gives 4, which is sheet column 3.
        /// </summary>
        int ct07_PL01_1 = HTKKFile.ColumnLettersToIndex("D");
        int ct08_PL01_1 = HTKKFile.ColumnLettersToIndex("E");
        int ct11_PL01_1 = HTKKFile.ColumnLettersToIndex("H");
        /// <summary>
        /// Column T on sheet 1 is the source that daySangPLGiamThue maps onto column I
        /// (ct10_PL01_2) of sheet 2.
        /// </summary>
        int ct11_CongThuc_PL01_1 = HTKKFile.ColumnLettersToIndex("T");
        int tenDanhMuc_PL01_1 = HTKKFile.ColumnLettersToIndex("U");
        int maDanhMuc_PL01_1 = HTKKFile.ColumnLettersToIndex("V");
        /// <summary>
        /// Column P is the tick column. ButtonClick_1 compares clicks against it,
        /// anHienNutTichGiamThue toggles it per row, Validate_1 reads its value, and
        /// CopyTableToTable5 receives it as an argument.
        /// </summary>
        int colGiamThue_PL01_1 = HTKKFile.ColumnLettersToIndex("P");
        /// <summary>
        /// Path names, not column letters. GetIndexColFromPath_Dinamic turns each into a model
        /// column index per table, and Validate_1 uses them: ct08 is matched against the row's tax
        /// code, ct09 is summed, and ct14 is read as the tick.
        /// </summary>
        string pathCt8_PL01_1 = "ct08";
        string pathCt9_PL01_1 = "ct09";
        string pathCt14_PL01_1 = "ct14";

        /// <summary>
        /// Sheet 2 target columns, paired with the sheet 1 columns above in the mapping built by
        /// daySangPLGiamThue.
        /// </summary>
        int ct07_PL01_2 = HTKKFile.ColumnLettersToIndex("D");
        int ct08_PL01_2 = HTKKFile.ColumnLettersToIndex("E");
        int ct10_PL01_2 = HTKKFile.ColumnLettersToIndex("I");
        int tenDanhMuc_PL01_2 = HTKKFile.ColumnLettersToIndex("F");
        int maDanhMuc_PL01_2 = HTKKFile.ColumnLettersToIndex("U");


        /// <summary>
        /// Sheet 0 addresses written as column letters, an underscore and a row number. ArrayCellId
        /// turns each into an array, and every use reads index 1 as the row and index 0 as the
        /// column. R_69 and R_70 lie in the same rows as W_69 and W_70, one column set apart.
        /// </summary>
        static string cellId_ct09 = "W_51";
        /// <summary>
        /// AutoBindData_0 locks this cell and hides its row and the row below, then reopens them
        /// only for the period it tests.
        /// </summary>
        static string cellId_ctDaKKTT18 = "C_17";
        static string cellId_ct10 = "W_52";
        static string cellId_ct11 = "W_53";
        static string cellId_ct12 = "W_54";
        static string cellId_ct13 = "W_55";
        static string cellId_ct14 = "W_57";
        static string cellId_ct15 = "W_58";
        static string cellId_ct16 = "W_59";
        static string cellId_ct17 = "W_60";
        static string cellId_ct18 = "W_61";
        static string cellId_ct21 = "W_66";
        static string cellId_ct22 = "W_67";
        static string cellId_ct23 = "W_68";
        static string cellId_ct24 = "W_69";
        static string cellId_ct24_ps = "R_69";
        static string cellId_ct25 = "W_70";
        static string cellId_ct25_ps = "R_70";
        static string cellId_ct26 = "W_72";
        static string cellId_ct27 = "W_73";
        static string cellId_ct28 = "W_74";
        static string cellId_ct29 = "W_75";
        static string cellId_ct30 = "W_76";
        /// <summary>
        /// Each property calls ArrayCellId on every read, so each read returns a fresh array.
        /// CellId_ct19 and CellId_ct20 pass their addresses inline instead of through a field.
        /// </summary>
        static int[] CellId_ct09 { get { return GeneralFunctions.ArrayCellId(cellId_ct09); } }
        static int[] CellId_ctDaKKTT18 { get { return GeneralFunctions.ArrayCellId(cellId_ctDaKKTT18); } }
        static int[] CellId_ct10 { get { return GeneralFunctions.ArrayCellId(cellId_ct10); } }
        static int[] CellId_ct11 { get { return GeneralFunctions.ArrayCellId(cellId_ct11); } }
        static int[] CellId_ct12 { get { return GeneralFunctions.ArrayCellId(cellId_ct12); } }
        static int[] CellId_ct13 { get { return GeneralFunctions.ArrayCellId(cellId_ct13); } }
        static int[] CellId_ct14 { get { return GeneralFunctions.ArrayCellId(cellId_ct14); } }
        static int[] CellId_ct15 { get { return GeneralFunctions.ArrayCellId(cellId_ct15); } }
        static int[] CellId_ct16 { get { return GeneralFunctions.ArrayCellId(cellId_ct16); } }
        static int[] CellId_ct17 { get { return GeneralFunctions.ArrayCellId(cellId_ct17); } }
        static int[] CellId_ct18 { get { return GeneralFunctions.ArrayCellId(cellId_ct18); } }
        static int[] CellId_ct19 { get { return GeneralFunctions.ArrayCellId("W_63"); } }
        static int[] CellId_ct20 { get { return GeneralFunctions.ArrayCellId("W_64"); } }
        static int[] CellId_ct21 { get { return GeneralFunctions.ArrayCellId(cellId_ct21); } }
        static int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }
        static int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId(cellId_ct23); } }
        static int[] CellId_ct24 { get { return GeneralFunctions.ArrayCellId(cellId_ct24); } }
        static int[] CellId_ct24_ps { get { return GeneralFunctions.ArrayCellId(cellId_ct24_ps); } }
        static int[] CellId_ct25 { get { return GeneralFunctions.ArrayCellId(cellId_ct25); } }
        static int[] CellId_ct25_ps { get { return GeneralFunctions.ArrayCellId(cellId_ct25_ps); } }
        static int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        static int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId(cellId_ct27); } }
        static int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId(cellId_ct28); } }
        static int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }
        static int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        /// <summary>
        /// Formula text for the W totals when sheet 1 has data. Each formula is a bare reference to
        /// the AC cell in the same row, so W51 shows whatever AC51 holds.
        /// </summary>
        string fmlCt09 = "AC51";
        string fmlCt10 = "AC52";
        string fmlCt11 = "AC53";
        string fmlCt12 = "AC54";
        string fmlCt13 = "AC55";
        string fmlCt14 = "AC57";
        string fmlCt15 = "AC58";
        string fmlCt16 = "AC59";
        string fmlCt17 = "AC60";
        string fmlCt18 = "AC61";
        string fmlCt19 = "AC63";
        string fmlCt20 = "AC64";
        string fmlCt21 = "AC66";
        string fmlCt22 = "AC67";
        string fmlCt23 = "AC68";
        string fmlCt24 = "AC69";
        string fmlCt25 = "AC70";
        string fmlCt26 = "AC72";
        string fmlCt27 = "AC73";
        string fmlCt28 = "AC74";
        string fmlCt29 = "AC75";
        string fmlCt30 = "AC76";
        private string fomulaColW = @"R###+AD###";
        /// <summary>
        /// Percentage formulas that SetFormulaCotLuyKe uses when sheet 1 has no info. Each rounds a
        /// share of another W total to a whole number. Example for ct11: if W52 is 1,234,567, then
        /// 1,234,567*5/100 is 61,728.35, which rounds to 61,728.
        /// </summary>
        private string fomulaCt11_lk = @"ROUND(W52*5/100,0)";
        private string fomulaCt17_lk = @"ROUND(W58*5/100,0)";
        private string fomulaCt20_lk = @"ROUND(W63*10/100,0)";
        private string fomulaCt23_lk = @"ROUND(W67*5/100,0)";
        /// <summary>
        /// Column R counterpart of fomulaCt25_lk. CellChange_0 writes it into R_70 after R_69 is
        /// edited.
        /// </summary>
        private static string fomulaCt25 = @"ROUND(R69*1/100,0)";
        private string fomulaCt25_lk = @"ROUND(W69*1/100,0)";
        private string fomulaCt28_lk = @"ROUND(W73*2/100,0)";
        private string fomulaCt30_lk = @"ROUND(W75*5/100,0)";
        /// <summary>
        /// HTML colour strings parsed by ColorTranslator.FromHtml. They shade the locked and the
        /// editable total cells.
        /// </summary>
        private string MA_COLOR_LOCKED = "#e8f5ff";
        private string MA_COLOR_UNLOCK = "#FFFFFF";
        Dictionary<string, string> dicFomula = new Dictionary<string, string>();

        /// <summary>
        /// Sheet 0 targets of dayTuPLGiamThueSangTk. Rows with code 08 are summed into AE_53, 09
        /// into AE_60, 10 into AE_68 and 11 into AE_74.
        /// </summary>
        int[] cellSumXoSoGiamThue_Tk = GeneralFunctions.ArrayCellId("AE_53");
        int[] cellSumBaoHiemGiamThue_Tk = GeneralFunctions.ArrayCellId("AE_60");
        int[] cellSumDaCap_Tk = GeneralFunctions.ArrayCellId("AE_68");
        int[] cellSumMoiGioi_Tk = GeneralFunctions.ArrayCellId("AE_74");

        #endregion
        /// <summary>
        /// Click handler for sheet 1. idxRow and idxCol are zero-based, which is why the tick test
        /// adds one to idxCol before comparing it with the one-based column P. A click on P inside
        /// a table copies the rows to sheet 2 again, so sheet 2 follows the new tick state.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Runs on every click before the tick test and does not depend on it. A click at
                // zero-based row 11, column 1 opens the workbook template.
                if (idxRow == 11 && idxCol == 1)
                {
                    //Hien bang ke chung tu khau tru
                    ShowBangKe("Bang_Ke_01_BK_XSBHDCMG_CNKD.xls");
                }
                // Indexes sheets and sheet infos 1 and 2 directly, so both entries must exist even
                // when the click is not on column P.
                SheetView sViewPL01_1 = winFpSpread.Sheets[1];
                SheetView sViewPL01_2 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfoPL01_1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sInfoPL01_2 = ToKhaiInfo.SheetInfos[2];
                if (idxCol + 1 == colGiamThue_PL01_1)
                {
                    bool giamThue = Convert.ToBoolean(sViewPL01_1.Cells[idxRow, colGiamThue_PL01_1 - 1].Value);
                    double soThueDaKhauTru = Convert.ToDouble(sViewPL01_1.Cells[idxRow, ct11_PL01_1 - 1].Value);
                    // DetectIndexOfTable expects a one-based row, hence idxRow + 1. A negative
                    // result means the click is outside every table, and then nothing is copied.
                    int tbIndex = GeneralFunctions.DetectIndexOfTable(sInfoPL01_1, idxRow + 1);
                    if (tbIndex >= 0)
                    {
                        daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error and rethrows it so the caller sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Copies the named template from the excel templates folder into the temp folder,
        /// overwriting any earlier copy, then opens the copy with Process.Start. The installed
        /// template is never opened directly. Any failure, such as a missing file or no program to
        /// open it, is logged and shown through message 0433 instead of being thrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                //lay file instart
                string sPathInstall = HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName;
                String tempPath = System.IO.Path.GetTempPath();
                String sPathName = tempPath + sFileName;
                System.IO.File.Copy(sPathInstall, sPathName, true);
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p = System.Diagnostics.Process.Start(sPathName);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        #region "Import/Export"

        public static Boolean LoadPhuLucSpread(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool status = false;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                status = false;
            }
            return status;
        }
        /// <summary>
        /// Looks up the five controls by name. The overload below runs only when all five are
        /// found, and any exception is logged but not rethrown.
        /// </summary>
        public static Boolean CheckThang12Quy4(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool status = false;
            try
            {
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");
                // 1.1 + 1.2
                if (chkChonPhuLucKeKhaiAll != null
                    && mskMonth != null
                    && chkTkhaiThang != null
                    && chkTKQuy != null
                    && cbbQuy != null)
                {
                    CheckThang12Quy4(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, mskMonth, chkTkhaiThang, chkTKQuy, cbbQuy);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                status = false;
            }
            return status;
        }
        /// <summary>
        /// A monthly declaration whose trimmed month text is "12", or a quarterly one whose
        /// selected quarter text is "4", gets every appendix selected through
        /// axfpsPhuLucSetAllValues. The select-all box is then disabled so it cannot be cleared.
        /// The monthly test runs first, and other periods leave both states as they are.
        /// </summary>
        public static void CheckThang12Quy4(FpSpread axfpsPhuLuc, CheckBox chkChonPhuLucKeKhaiAll, MaskedTextBox mskMonth, CheckBox chkTkhaiThang, CheckBox chkTKQuy, ComboBox cbbQuy)
        {
            try
            {
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }
                else if (chkTKQuy.Checked && cbbQuy.SelectedItem != null && cbbQuy.SelectedItem.ToString() == "4")
                {
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Binds sheet 0. It first applies the lock state of the totals, then locks cell C_17 and
        /// hides its row and the next row as the default. Only a monthly period whose year string
        /// equals the one tested and whose month is 7 or 8 unlocks the cell and shows both rows
        /// again.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                LockChiTieuToKhai(sView, ToKhaiInfo);
                sView.Cells[CellId_ctDaKKTT18[1], CellId_ctDaKKTT18[0]].Locked = true;
                sView.Rows[CellId_ctDaKKTT18[1]].Visible = false;
                sView.Rows[CellId_ctDaKKTT18[1] + 1].Visible = false;
                if (PeriodInfo.KieuKy == "M")
                {
                    // ConvertToInt falls back to 0, so a month that cannot be read keeps the rows
                    // hidden. The year is compared as an exact string.
                    if (PeriodInfo.Nam.Equals("2026")
                        && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 7
                        || ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 8))
                    {
                        sView.Cells[CellId_ctDaKKTT18[1], CellId_ctDaKKTT18[0]].Locked = false;
                        sView.Rows[CellId_ctDaKKTT18[1]].Visible = true;
                        sView.Rows[CellId_ctDaKKTT18[1] + 1].Visible = true;
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }
        /// <summary>
        /// Passing -1 as the row asks anHienNutTichGiamThue to refresh the tick column on every
        /// data row of sheet 1.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 1, 2, -1, this.ct11_PL01_1, this.colGiamThue_PL01_1);
        }
        /// <summary>
        /// Runs only when sheet 1 has no info and sheet 2 does, which means sheet 2 is filled in by
        /// hand. Its columns, except the last two, are passed with all three flags false, and the
        /// sheet 0 sums are then recomputed from the rows already there. When sheet 1 exists,
        /// nothing happens here.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] != null)
            {
                HTKKCMCTableInfo tableInfoPL01_2 = ToKhaiInfo.SheetInfos[2].Tables[0];

                List<int> cols = GeneralFunctions.getAllColumnsInTable(tableInfoPL01_2);
                // Drops the last two entries of the list that getAllColumnsInTable returns. The
                // table must therefore have at least two columns, or RemoveAt throws
                // ArgumentOutOfRangeException.
                cols.RemoveAt(cols.Count - 1);
                cols.RemoveAt(cols.Count - 1);

                GeneralFunctions.LockUnLockColsInTable(sView, tableInfoPL01_2, cols, false, false, false);
                // Pushes the sums at once so the AE cells on sheet 0 match the rows already loaded
                // on sheet 2.
                dayTuPLGiamThueSangTk(sView.FpSpread, ToKhaiInfo);
            }
        }
        #endregion

        #region Formula

        /// <summary>
        /// Points all 22 totals, ct09 through ct30, at their same-row AC cells. CellChange_1 and
        /// UpdateFormula_1 call it before LockChiTieuToKhai. When sheet 1 has no info, that later
        /// call replaces six of these formulas through SetFormulaCotLuyKe.
        /// </summary>
        private void SetFormula(SheetView sView)
        {
            try
            {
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
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Formula = fmlCt23;
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].Formula = fmlCt24;
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].Formula = fmlCt25;
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].Formula = fmlCt26;
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = fmlCt27;
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = fmlCt28;
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = fmlCt29;
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = fmlCt30;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Gives six totals (ct11, ct17, ct20, ct23, ct28 and ct30) percentage formulas, the locked
        /// colour and a lock. It is called only from the branch of LockChiTieuToKhai that unlocks
        /// all totals, so these six stay computed and read-only while the others become editable.
        /// Example for ct20: if W63 is 3,000,000, then 3,000,000*10/100 gives 300,000.
        /// </summary>
        private void SetFormulaCotLuyKe(SheetView sView)
        {
            try
            {
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Formula = fomulaCt11_lk;
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Locked = true;

                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Formula = fomulaCt17_lk;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Locked = true;

                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Formula = fomulaCt20_lk;
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Locked = true;

                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Formula = fomulaCt23_lk;
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Locked = true;

                sView.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = fomulaCt28_lk;
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked = true;

                sView.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = fomulaCt30_lk;
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void SetFormulaPL(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Removes the formula from each of the 22 total cells that SetFormula fills, leaving their
        /// values in place for manual entry.
        /// </summary>
        private void ResetFormula(SheetView sViewTK)
        {
            try
            {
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
                sViewTK.Cells[CellId_ct23[1], CellId_ct23[0]].ResetFormula();
                sViewTK.Cells[CellId_ct24[1], CellId_ct24[0]].ResetFormula();
                sViewTK.Cells[CellId_ct25[1], CellId_ct25[0]].ResetFormula();
                sViewTK.Cells[CellId_ct26[1], CellId_ct26[0]].ResetFormula();
                sViewTK.Cells[CellId_ct27[1], CellId_ct27[0]].ResetFormula();
                sViewTK.Cells[CellId_ct28[1], CellId_ct28[0]].ResetFormula();
                sViewTK.Cells[CellId_ct29[1], CellId_ct29[0]].ResetFormula();
                sViewTK.Cells[CellId_ct30[1], CellId_ct30[0]].ResetFormula();
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }


        #endregion Formula

        #region Logic

        /// <summary>
        /// Sheet 0 edit handler. iRow and iCol are one-based, hence the minus one before comparing
        /// with the ArrayCellId results. The lock state is reapplied first. An edit to R_69
        /// rewrites R_70 as 1% of R69, and an edit to W_69 rewrites W_70 as 1% of W69. This also
        /// replaces any value typed into the row 70 cell. Example: if R69 is 2,345,678, then R70
        /// becomes 23,456.78, which rounds to 23,457.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            if (iCol - 1 == CellId_ct24_ps[0] && iRow - 1 == CellId_ct24_ps[1])
            {
                winFpSpread.Sheets[0].Cells[CellId_ct25_ps[1], CellId_ct25_ps[0]].Formula = fomulaCt25;
            }
            if (iCol - 1 == CellId_ct24[0] && iRow - 1 == CellId_ct24[1])
            {
                winFpSpread.Sheets[0].Cells[CellId_ct25[1], CellId_ct25[0]].Formula = fomulaCt25_lk;
            }
        }
        /// <summary>
        /// Sheet 1 edit handler. The order matters: SetFormula runs before the lock step so that,
        /// without sheet 1 info, the six percentage formulas win. The tick column is then refreshed
        /// for the edited row only. Rows are recopied to sheet 2 only when the edited column is G
        /// (index 7) or to its left, in the same one-based convention as CellChange_0. A change in
        /// column P is handled by ButtonClick_1 instead.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //lock, unlock cells
                int sheetPLChinh = 1;
                SheetView sViewPL01_1 = winFpSpread.Sheets[sheetPLChinh];
                HTKKCMCSheetInfo sInfoPLChinh = ToKhaiInfo.SheetInfos[sheetPLChinh];
                int ma_ColIndex = HTKKFile.ColumnLettersToIndex("F");
                int ct11_ColIndex = HTKKFile.ColumnLettersToIndex("G");

                SetFormula(winFpSpread.Sheets[0]);

                LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
                //auto update giam thue
                anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 2, (int)iRow, this.ct11_PL01_1, colGiamThue_PL01_1);
                if (iCol <= ct11_ColIndex)
                {
                    daySangPLGiamThue(winFpSpread, ToKhaiInfo);
                }

            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }
        /// <summary>
        /// Sheet 2 edit handler. The edited row is copied from the view into the model first,
        /// because dayTuPLGiamThueSangTk reads RowsValues and not the sheet. In the reverse order
        /// the AE sums would be built from the previous values.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetPLGiamThue = 2;
                SheetView sViewPL01_2 = winFpSpread.Sheets[sheetPLGiamThue];
                HTKKCMCSheetInfo sInfoPLGiamThue = ToKhaiInfo.SheetInfos[sheetPLGiamThue];

                GeneralFunctions.UpdateFromSViewToSInfo(sViewPL01_2, (int)iRow, -1, sInfoPLGiamThue.Tables[0].RowsInfo, sInfoPLGiamThue.Tables[0]);

                dayTuPLGiamThueSangTk(winFpSpread, ToKhaiInfo);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }
        #endregion
        #region Validate

        /// <summary>
        /// Clears the big-data error log, then runs only Validate_1. Validate_0 is not called here.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                // The result is always true. Problems are reported through HTKKFile.ErrorMessage
                // and the pink cells and tabs set by Validate_1.
                bool b = true;

                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage))
                {
                    // Reads Tables[0] to Tables[2] of sheet 1, so this branch expects that sheet
                    // and three tables whenever an error message is set. Example: tables of 300,
                    // 600 and 10 rows trigger it because 600 is over 500, while 500 rows alone do
                    // not.
                    if (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500 ||
                        ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500 ||
                        ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500)
                    {
                        winFpSpread.ResumeLayout();
                        //log error - neu dung form wait nhu cu thi ko dong form wait dc, phai kill process
                        Process pe;
                        // Kills every running process named "ProgressIndicatorTest". The existing
                        // note explains why.
                        foreach (var process in Process.GetProcessesByName("ProgressIndicatorTest"))
                        {
                            pe = process;
                            pe.Kill();
                        }
                    }
                }
                return b;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Sets only the sheet 0 tab colour from levelWarning[0]. TryGetValue leaves 0 when the key
        /// is missing, which gives white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // warning level
                int warningLevel = 0;
                levelWarning.TryGetValue(0, out warningLevel);
                SheetView sView = winFpSpread.Sheets[0];
                if (warningLevel == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Validates sheet 1. It first clears the old marks on every data row. It then looks for
        /// any row whose column N reads "1". If none is found, every row's name cell is marked.
        /// Otherwise the marked rows are checked field by field, and every row gets the
        /// over-threshold tick check. Each problem calls SetNodeBackGroundPink and raises the level
        /// to 2, and the tab colour is set at the end. Errors are logged and rethrown.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView_PL01_1 = winFpSpread.Sheets[1];
                // When sheet 1 has no info, nothing is checked and the tab colour is left
                // unchanged.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // warning level
                    int warningLevel = 0;
                    // Starts from the caller's level for key 1. The code below only ever raises it
                    // to 2, so yellow appears only when the caller passes 1.
                    levelWarning.TryGetValue(1, out warningLevel);
                    // Subtracting one turns the one-based letters into zero-based sheet columns
                    // for the cell reads below.
                    int colMST = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colHoTen = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colQDTD = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colQDTN = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int colGD = HTKKFile.ColumnLettersToIndex("H") - 1;
                    int colCu = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int colApDung = HTKKFile.ColumnLettersToIndex("J") - 1;
                    HTKKCMCSheetInfo PL01_1_sInfo = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> tables_PL01_1 = PL01_1_sInfo.Tables;

                    // All message texts are fetched once, before the loops, then reused for every
                    // row.
                    String ketQua = HTKKFile.GetMessage("0047");
                    String dmtNull = HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_50"));
                    String cqtNull = HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_51"));
                    String mstExisted = HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_54"));
                    String xoSoWarning = HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_81"));
                    String xoSoError = HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_82"));

                    #region Xóa validate
                    for (int tbIndex_PL01_1 = 0; tbIndex_PL01_1 < tables_PL01_1.Count; tbIndex_PL01_1++)
                    {
                        int startRowIndex_PL01_1 = tables_PL01_1[tbIndex_PL01_1].Location.DataLocationTemplateRowStart;
                        for (int rowIndex_PL01_1 = 0; rowIndex_PL01_1 < tables_PL01_1[tbIndex_PL01_1].RowsValues.Count; rowIndex_PL01_1++)
                        {
                            HTKKFile.RemoveValidate(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colMST, false);
                            HTKKFile.RemoveValidate(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colHoTen, false);
                            HTKKFile.RemoveValidate(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colQDTD, false);
                            HTKKFile.RemoveValidate(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colQDTN, false);
                            //ly do khong cham soat Xo so the tich cu]
                            if (tbIndex_PL01_1 == 2)
                            {
                                HTKKFile.RemoveValidateBackGround(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colCu);
                                HTKKFile.RemoveValidateBackGround(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colApDung);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colCu, false);
                                HTKKFile.RemoveValidate(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1 - 1, colApDung, false);
                            }

                        }
                    }

                    #endregion
                    #region validation chi tiết
                    //tim table duoc chon
                    Int32 tableIndex_Selected = -1;
                    // Only the column of N_4 is used, as the per-row marker column. The search
                    // stops at the first table holding a row marked "1". That index serves only as
                    // a flag, because the detailed pass below scans every table again.
                    int[] cellId_dongChon = GeneralFunctions.ArrayCellId("N_4");
                    String values_DongChon = sView_PL01_1.Cells[cellId_dongChon[1], cellId_dongChon[0]].Text.Trim();
                    for (int tbIndex_PL01_1 = 0; tbIndex_PL01_1 < tables_PL01_1.Count; tbIndex_PL01_1++)
                    {
                        HTKKCMCRowInfo rowsInfo_PL01_1 = tables_PL01_1[tbIndex_PL01_1].RowsInfo;
                        int startRowIndex_PL01_1 = tables_PL01_1[tbIndex_PL01_1].Location.DataLocationTemplateRowStart - 1;
                        for (int rowIndex_PL01_1 = 0; rowIndex_PL01_1 < tables_PL01_1[tbIndex_PL01_1].RowsValues.Count; rowIndex_PL01_1++)
                        {
                            List<String> rowValue = tables_PL01_1[tbIndex_PL01_1].RowsValues[rowIndex_PL01_1].RowValue;
                            String _dongChon = sView_PL01_1.Cells[startRowIndex_PL01_1 + rowIndex_PL01_1, cellId_dongChon[0]].Text.Trim();
                            //tbIndex_PL01_1 : thu tu table
                            //rowIndex_PL01_1 dong trong table
                            if (_dongChon == "1")
                            {
                                tableIndex_Selected = tbIndex_PL01_1;
                                break;
                            }
                        }
                        if (tableIndex_Selected >= 0) break;
                    }
                    // No row marked anywhere: every data row of every table gets its name cell
                    // marked with dmtNull. Example: tables holding 3 and 0 rows give 3 marks.
                    if (tableIndex_Selected == -1)
                    {

                        for (int tbIndex_PL01_1 = 0; tbIndex_PL01_1 < tables_PL01_1.Count; tbIndex_PL01_1++)
                        {
                            int startRowIndex_PL01_1 = tables_PL01_1[tbIndex_PL01_1].Location.DataLocationTemplateRowStart - 1;

                            for (int rowIndex_PL01_1 = 0; rowIndex_PL01_1 < tables_PL01_1[tbIndex_PL01_1].RowsValues.Count; rowIndex_PL01_1++)
                            {

                                HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_1 + rowIndex_PL01_1, colHoTen, dmtNull, rowIndex_PL01_1 + 1);

                                warningLevel = 2;
                            }
                        }
                    }
                    else
                    {
                        // Detailed pass over every table. startRowIndex_PL01_2 is the zero-based
                        // sheet row of each table's first data row.
                        Int32 startRowIndex_PL01_2 = 0;
                        System.Text.StringBuilder error_List = new System.Text.StringBuilder();
                        for (int tbIndex_PL01_1 = 0; tbIndex_PL01_1 < tables_PL01_1.Count; tbIndex_PL01_1++)
                        {
                            startRowIndex_PL01_2 = tables_PL01_1[tbIndex_PL01_1].Location.DataLocationTemplateRowStart - 1;

                            HTKKCMCRowInfo rowsInfo_PL01_1 = tables_PL01_1[tbIndex_PL01_1].RowsInfo;

                            List<HTKKCMCRowValue> rowsValue = tables_PL01_1[tbIndex_PL01_1].RowsValues;
                            List<string> sheet1_MST = new List<string>();
                            List<string> sheet2_MST = new List<string>();
                            for (int rowIndex_PL01_1 = 0; rowIndex_PL01_1 < rowsValue.Count; rowIndex_PL01_1++)
                            {
                                List<String> rowValue = tables_PL01_1[tbIndex_PL01_1].RowsValues[rowIndex_PL01_1].RowValue;
                                String _dongChon = sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, cellId_dongChon[0]].Text.Trim();
                                String mst = sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colMST].Text.Trim();
                                double dau = Convert.ToDouble(sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colQDTD].Value);
                                // The field checks apply only to rows marked "1". The threshold
                                // check after this block runs for every row.
                                if (_dongChon == "1")
                                {
                                    string ho_ten = sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colHoTen].Text;
                                    #region < 500 chỉ tiêu
                                    Double camSat = Convert.ToDouble(sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colQDTN].Value);
                                    Double guiTu = Convert.ToDouble(sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colGD].Value);
                                    Double soSo = Convert.ToDouble(sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colCu].Value);
                                    Double daDung = Convert.ToDouble(sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colApDung].Value);
                                    if (string.IsNullOrEmpty(ho_ten))
                                    {
                                        error_List.Append("Lỗi Họ tên tại dòng số " + (rowIndex_PL01_1 + 1) + "\n" + Environment.NewLine); HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colHoTen, HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_25")), rowIndex_PL01_1 + 1);
                                        warningLevel = 2;
                                    }
                                    if (string.IsNullOrEmpty(mst))
                                    {
                                        error_List.Append("Lỗi thiếu Mã số thuế/Số định danh cá nhân tại dòng số " + (rowIndex_PL01_1 + 1) + "\n" + Environment.NewLine); HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colMST, HTKKFile.GetMessage(sView_PL01_1, GeneralFunctions.ArrayCellId("E_25")), rowIndex_PL01_1 + 1);
                                        warningLevel = 2;
                                    }
                                    // The structure check comes first, so the duplicate test runs
                                    // only for codes that pass ValidateBase.CheckMaSoThueCCCD.
                                    if (!string.IsNullOrEmpty(mst))
                                    {
                                        if (!ValidateBase.CheckMaSoThueCCCD(mst))
                                        {
                                            error_List.Append("Lỗi sai cấu trúc tại dòng số " + (rowIndex_PL01_1 + 1) + "\n" + Environment.NewLine);
                                            HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colMST, ketQua, 0);
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            List<HTKKCMCRowValue> rowsValue_PL01_1 = tables_PL01_1[tbIndex_PL01_1].RowsValues;
                                            // Counts rows in the same table whose model value at
                                            // index 2 equals this row's value. The comparison uses
                                            // model values, not the trimmed sheet text held in
                                            // mst. With a count above one, each duplicate row gets
                                            // its own mark as the loop reaches it. Equal codes in
                                            // different tables are not counted here.
                                            int dongTrung = rowsValue_PL01_1.Count(p => p.RowValue[2].Equals(rowsValue_PL01_1[rowIndex_PL01_1].RowValue[2]));
                                            if (dongTrung > 1)
                                            {
                                                error_List.Append("Lỗi MST trùng nhau tại dòng số " + (rowIndex_PL01_1 + 1) + "\n" + Environment.NewLine); HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colMST, mstExisted, rowIndex_PL01_1 + 1);
                                                warningLevel = 2;
                                            }
                                        }
                                    }
                                    // Compares column F (dau) with column G (camSat). F below G
                                    // gives a warning on G, and a gap of at least 1,000,000,000
                                    // gives an error on G. The two cannot both fire, since F < G
                                    // makes the gap negative. Example: F = 1,500,000,000 and G =
                                    // 400,000,000 gives a gap of 1,100,000,000, so the error is
                                    // set.
                                    if (dau < camSat)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colQDTN, xoSoWarning, rowIndex_PL01_1 + 1);
                                        warningLevel = 2;
                                    }
                                    if (dau - camSat >= 1000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colQDTN, xoSoError, rowIndex_PL01_1 + 1);
                                        warningLevel = 2;
                                    }
                                    if (dau == 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colQDTD, cqtNull, rowIndex_PL01_1 + 1);
                                        warningLevel = 2;
                                    }
                                    #endregion
                                }
                                // For every row, marked or not, this sums the ct09 values of
                                // ticked rows (ct14 true) whose ct08 equals this row's code,
                                // across all sheet 1 tables except "01_1_XSBHDC_3". An empty code
                                // matches every row whose ct08 is also empty.
                                string msg = @"Tổng chỉ tiêu [09] tại mục I và mục II và mục IV và mục V của cùng 1 mã số thuế " + mst + " >10 tỷ không được giảm thuế";
                                double xoso_10tyOver = 0;
                                foreach (var tb in PL01_1_sInfo.Tables)
                                {
                                    if (tb.TableName == "01_1_XSBHDC_3")
                                        continue;//khong tinh mục III nữa vì 3 mục đó đã đc tính ở mục 1
                                    int ct8Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tb, pathCt8_PL01_1);
                                    int ct9Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tb, pathCt9_PL01_1);
                                    int ct14Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tb, pathCt14_PL01_1);
                                    List<HTKKCMCRowValue> foundRows = tb.RowsValues.FindAll(p => p.RowValue[ct8Index] == mst);
                                    foreach (HTKKCMCRowValue item in foundRows)
                                    {
                                        // Convert.ToBoolean on a string returns false for null and
                                        // throws for text other than true or false. Such an
                                        // exception reaches the catch below and is rethrown.
                                        bool giamthue = Convert.ToBoolean(item.RowValue[ct14Index]);
                                        if (giamthue) xoso_10tyOver += Convert.ToDouble(item.RowValue[ct9Index]);
                                    }
                                }
                                // The row's own tick in column P must also be set. The test is
                                // strictly greater than 1e10. Example: two ticked rows of
                                // 6,000,000,000 with the same code total 12,000,000,000, so each
                                // ticked row gets column F marked.
                                bool isGiamthue = Convert.ToBoolean(sView_PL01_1.Cells[startRowIndex_PL01_2 + rowIndex_PL01_1, colGiamThue_PL01_1 - 1].Value);
                                if (xoso_10tyOver > 1e10 && isGiamthue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView_PL01_1, startRowIndex_PL01_2 + rowIndex_PL01_1, colQDTD, msg, rowIndex_PL01_1 + 1);
                                    warningLevel = 2;
                                }
                            }
                        }
                    }
                    #endregion
                    // Tab colour convention: 2 is pink (error), 1 is yellow (warning), and
                    // anything else is white. Validate_0 uses the same mapping for sheet
                    // 0.
                    if (warningLevel == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (warningLevel == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[1].BackColor = Color.White;
                }
            }
            catch (Exception e)
            {
                // Logs the error and rethrows it to the validation caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        #endregion

        #region "Cac ham xu ly cho tung to khai cu the"

        /// <summary>
        /// Looks in the data folder named after the header's tax code for a file from an earlier
        /// period and reads the requested cell ids from it as XML. It returns an empty dictionary
        /// unless the folder exists, LoaiToKhai is "C" and the list of candidate names is not
        /// empty.
        /// </summary>
        private Dictionary<String, String> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<String> lstCellId)
        {
            try
            {
                Dictionary<String, String> dicValue = new Dictionary<string, string>();
                List<String> LstTKName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                String path = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                if (directoryInfo.Exists && periodInfo.LoaiToKhai == "C" && LstTKName.Count > 0)
                {
                    FileInfo[] files = directoryInfo.GetFiles();
                    if (files.Length > 0)
                    {
                        Boolean isData = false;
                        // The outer loop gives priority to the order of the names. For each name,
                        // the first file whose name contains it wins. GetFiles does not guarantee
                        // an order, so two matching files for one name may be picked in either
                        // order.
                        foreach (String tongHop in LstTKName)
                        {
                            foreach (FileInfo file in files)
                            {
                                if (file.Name.Contains(tongHop))
                                {
                                    dicValue = GeneralFunctions.GetValueInXml(path + @"\" + file.Name, lstCellId);
                                    isData = true;
                                    break;
                                }
                            }
                            if (isData) break;
                        }
                    }
                }
                // Still empty when no file matched, so callers must expect missing keys.
                return dicValue;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Sets the edit state of all 22 sheet 0 totals from whether sheet 1 has info. With sheet
        /// 1, all totals are locked and shaded because they show AC formulas. Without it, all are
        /// unlocked and white, and SetFormulaCotLuyKe then locks six. Each call sets every cell, so
        /// repeated calls from the handlers give the same result.
        /// </summary>
        public void LockChiTieuToKhai(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo)
        {
            if (toKhaiInfo.SheetInfos[1] != null)
            {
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
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Locked = true;
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].Locked = true;
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].Locked = true;
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].Locked = true;
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].Locked = true;
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked = true;
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].Locked = true;
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked = true;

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
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
            }
            else//neu ko co phu luc chinh thi unlock tt chung
            {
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
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Locked = false;
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].Locked = false;
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].Locked = false;
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].Locked = false;
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].Locked = false;
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked = false;
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].Locked = false;
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked = false;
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
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                // Must come after the unlocking above. Otherwise the unlock and white colour would
                // override the lock on the six computed totals.
                SetFormulaCotLuyKe(sView);
            }
        }

        /// <summary>
        /// Applies formulas first and locks second, the same order as CellChange_1, so the
        /// percentage formulas can replace six AC references when sheet 1 has no info. It always
        /// returns true.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            SetFormula(winFpSpread.Sheets[0]);
            //lock, unlock cells
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            return true;
        }
        /// <summary>
        /// After an Excel import, copies the imported sheet 1 rows into sheet 2. Errors are only
        /// logged, so the import still finishes.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                daySangPLGiamThue(winFpSpread, ToKhaiInfo);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Copies the rows of every sheet 1 table into table 0 of sheet 2 through
        /// CopyTableToTable5, using the column mapping built below. The tick column P and the
        /// string "true" are passed as the last two arguments. If sheet 2 has no info, the access
        /// to its tables throws, the catch logs it, and nothing is copied.
        /// </summary>
        public void daySangPLGiamThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView_PL01_1 = winFpSpread.Sheets[1];
                SheetView sView_PL01_2 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo_PL01_1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sInfo_PL01_2 = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableInfoPL01_2 = sInfo_PL01_2.Tables[0];
                // Maps sheet 1 columns to sheet 2 columns: D to D, E to E, U to F, V to U and T to
                // I. Dictionary.Add throws on a repeated key, and these five keys are distinct.
                Dictionary<int, int> cols_PL01_1_PL01_2 = new Dictionary<int, int>();
                cols_PL01_1_PL01_2.Add(ct07_PL01_1, ct07_PL01_2);
                cols_PL01_1_PL01_2.Add(ct08_PL01_1, ct08_PL01_2);
                cols_PL01_1_PL01_2.Add(tenDanhMuc_PL01_1, tenDanhMuc_PL01_2);
                cols_PL01_1_PL01_2.Add(maDanhMuc_PL01_1, maDanhMuc_PL01_2);
                cols_PL01_1_PL01_2.Add(ct11_CongThuc_PL01_1, ct10_PL01_2);

                Dictionary<String, Int32> arCreColAtr = new Dictionary<string, int>();
                // Called with sheet 1 as the source view, sheet 2 as the target view and sheet
                // info, all sheet 1 tables as the source, and target table 0. The true argument is
                // documented by the call site as moving column data.
                GeneralFunctions.CopyTableToTable5(
                                sView_PL01_1, //sheet data
                                sView_PL01_2, //sheet target
                                sInfo_PL01_2, // sheetinfo target
                                sInfo_PL01_1.Tables.ToList(), // table data
                                0, // table tager index = 0 
                                cols_PL01_1_PL01_2,//cac col dac biet
                                true, //move col data
                                ref arCreColAtr,
                                false,
                                colGiamThue_PL01_1,
                                @"true");
            }
            catch (Exception e)
            {
                // Logs only. Callers such as ButtonClick_1 and FinishImportExcel continue after a
                // failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Sets the state of the tick column on the main sheet. iRow below zero means all rows, and
        /// a positive iRow means one one-based row. Table "01_1_XSBHDC_3" is always skipped. Errors
        /// are only logged.
        /// </summary>
        public void anHienNutTichGiamThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetPLChinh, int sheetPLGiamThue, int iRow, int colColSoThueDaKhauTru, int colGiamThue)
        {
            try
            {
                SheetView sView_PLChinh = winFpSpread.Sheets[sheetPLChinh];
                HTKKCMCSheetInfo sInfo_PLChinh = ToKhaiInfo.SheetInfos[sheetPLChinh];
                HTKKCMCSheetInfo sInfo_PLGiamThue = ToKhaiInfo.SheetInfos[sheetPLGiamThue];

                HTKKCMCTableInfo table_PLChinh;
                #region khong co phu luc giam thue
                // Without the reduction sheet, a full refresh passes true, true for the tick
                // column on every row, and a single-row call does nothing.
                if (sInfo_PLGiamThue == null)
                {
                    if (iRow < 0)
                    {
                        foreach (var item in sInfo_PLChinh.Tables)
                        {
                            table_PLChinh = item;
                            //lay tu file UngDungHTKK-HTKKCSC5_HD_DC_12010.xml tuong ung
                            if (table_PLChinh.TableName == "01_1_XSBHDC_3")//khong tick
                                continue;
                            // startRow is one-based and is passed to LockUnLockCol as it is, while
                            // cell reads elsewhere use startRow + i - 1.
                            int startRow = table_PLChinh.Location.DataLocationTemplateRowStart;
                            for (int i = 0; i < table_PLChinh.RowsValues.Count; i++)
                            {
                                GeneralFunctions.LockUnLockCol(sView_PLChinh, startRow + i, colGiamThue, true, true);
                            }
                        }
                    }
                    return;
                }
                #endregion
                // With the reduction sheet present, the two flags follow the value in
                // colColSoThueDaKhauTru (column H for sheet 1).
                int tableIndex = -1;
                //__Xử lí thay đổi 1 cột
                if (iRow >= 0)
                {
                    // iRow is one-based here, and DetectIndexOfTable is given it unchanged.
                    // ButtonClick_1 passes idxRow + 1 for the same purpose.
                    tableIndex = GeneralFunctions.DetectIndexOfTable(sInfo_PLChinh, iRow);
                    if (sInfo_PLChinh.Tables[tableIndex].TableName == "01_1_XSBHDC_3")
                        return;
                    // Reads the zero-based cell (iRow - 1, column - 1), and an empty cell reads as
                    // 0. Example: 0 passes (false, true), and 150,000 passes (true, false).
                    double soThueDaKhauTru = Convert.ToDouble(sView_PLChinh.Cells[iRow - 1, colColSoThueDaKhauTru - 1].Value);
                    GeneralFunctions.LockUnLockCol(sView_PLChinh, iRow, colGiamThue, soThueDaKhauTru <= 0 ? false : true, soThueDaKhauTru <= 0 ? true : false);
                }
                else
                {
                    // Full refresh: the same rule as the single-row case, applied to every data
                    // row of every table except "01_1_XSBHDC_3".
                    foreach (var item in sInfo_PLChinh.Tables)
                    {
                        table_PLChinh = item;
                        //lay tu file UngDungHTKK-HTKKCSC5_HD_DC_12010.xml tuong ung
                        if (table_PLChinh.TableName == "01_1_XSBHDC_3")//khong tick
                            continue;
                        int startRow = table_PLChinh.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table_PLChinh.RowsValues.Count; i++)
                        {
                            double soThueDaKhauTru = Convert.ToDouble(sView_PLChinh.Cells[startRow + i - 1, colColSoThueDaKhauTru - 1].Value);
                            GeneralFunctions.LockUnLockCol(sView_PLChinh, startRow + i, colGiamThue, soThueDaKhauTru <= 0 ? false : true, soThueDaKhauTru <= 0 ? true : false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Refreshes the tick column on every sheet 1 row, the same call that AutoBindData_1 makes.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 2, -1, ct11_PL01_1, colGiamThue_PL01_1);
        }
        /// <summary>
        /// Sets the state of sheet 2's columns, except the last two, from whether sheet 1 has info:
        /// false, false, false without it, and true, true, false with it. Nothing happens when
        /// sheet 2 has no info. The column list needs at least two entries.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            if (ToKhaiInfo.SheetInfos[2] != null)
            {
                HTKKCMCTableInfo tableInfoPL01_2 = ToKhaiInfo.SheetInfos[2].Tables[0];
                List<int> cols = GeneralFunctions.getAllColumnsInTable(tableInfoPL01_2);
                cols.RemoveAt(cols.Count - 1);
                cols.RemoveAt(cols.Count - 1);
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    GeneralFunctions.LockUnLockColsInTable(winFpSpread.Sheets[2], tableInfoPL01_2, cols, false, false, false);
                }
                else
                {
                    GeneralFunctions.LockUnLockColsInTable(winFpSpread.Sheets[2], tableInfoPL01_2, cols, true, true, false);
                }
            }
        }
        /// <summary>
        /// đẩy sum(ct11 - chỗ [chọn]) 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void dayTuPLGiamThueSangTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sums column ct11 of sheet 2's table 0 by the code in column ct09_ma, reading the
                // model and not the sheet. Each sum is reset before the next code. Rows with other
                // codes are ignored, and a code must match the two-character text exactly, so "8"
                // does not count as "08".
                SheetView sView_TK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo_TK = ToKhaiInfo.SheetInfos[0];
                SheetView sView_PL02 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo_PL02 = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableInfo_PL02 = sInfo_PL02.Tables[0];

                // Column positions are looked up by path for each call, so they follow the table's
                // own layout.
                int ma_GiamThueIndex = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo_PL02, "ct09_ma");
                int ct11Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo_PL02, "ct11");
                double sum = 0;
                //08: Giảm thuế GTGT phát sinh
                List<HTKKCMCRowValue> foundRows_08 = tableInfo_PL02.RowsValues.FindAll(p => p.RowValue[ma_GiamThueIndex] == "08");
                foreach (HTKKCMCRowValue item in foundRows_08)
                {
                    // A null value adds 0, but empty or non-numeric text throws FormatException.
                    // The catch then only logs it, and the AE cells not yet written keep their old
                    // values.
                    sum += Convert.ToDouble(item.RowValue[ct11Index]);
                }
                // Example: code 08 rows holding 120,000 and 30,000 put 150,000 into AE_53. With no
                // code 08 rows, the cell is set to 0.
                sView_TK.Cells[cellSumXoSoGiamThue_Tk[1], cellSumXoSoGiamThue_Tk[0]].Value = sum;
                sum = 0;
                //09: Giảm thuê bảo hiểm phát sinh
                List<HTKKCMCRowValue> foundRows_09 = tableInfo_PL02.RowsValues.FindAll(p => p.RowValue[ma_GiamThueIndex] == "09");
                foreach (HTKKCMCRowValue item in foundRows_09)
                {
                    sum += Convert.ToDouble(item.RowValue[ct11Index]);
                }
                // Written even when no row has code 09, so a stale sum is replaced by 0.
                sView_TK.Cells[cellSumBaoHiemGiamThue_Tk[1], cellSumBaoHiemGiamThue_Tk[0]].Value = sum;
                sum = 0;
                //10: Giảm thuê đã cấp		IV.9.d
                List<HTKKCMCRowValue> foundRows_10 = tableInfo_PL02.RowsValues.FindAll(p => p.RowValue[ma_GiamThueIndex] == "10");
                foreach (HTKKCMCRowValue item in foundRows_10)
                {
                    sum += Convert.ToDouble(item.RowValue[ct11Index]);
                }
                // Same pattern for code 10, written into AE_68.
                sView_TK.Cells[cellSumDaCap_Tk[1], cellSumDaCap_Tk[0]].Value = sum;
                sum = 0;
                //11: Giảm thuê cho môi giới	 IV.9.e
                List<HTKKCMCRowValue> foundRows_11 = tableInfo_PL02.RowsValues.FindAll(p => p.RowValue[ma_GiamThueIndex] == "11");
                foreach (HTKKCMCRowValue item in foundRows_11)
                {
                    sum += Convert.ToDouble(item.RowValue[ct11Index]);
                }
                // Last of the four sums, for code 11, written into AE_74.
                sView_TK.Cells[cellSumMoiGioi_Tk[1], cellSumMoiGioi_Tk[0]].Value = sum;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion "Cac ham xu ly cho tung to khai cu the"

    }
}
