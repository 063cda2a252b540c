/*
 * Manages a two-sheet FarPoint Spread form. Sheet 0 holds a fixed set of cells in column W (rows
 * 40 to 61), and sheet 1 holds appendix tables whose rows get formulas and row-by-row checks.
 * AutoBindData_0 fills W and AD from a matching earlier-period data file, then locks the W cells.
 * CellChange_1, UpdateFormula_1 and FinishImportExcel rewrite the W formulas so each points at
 * column AC of the same row, then relock them. Validate_1, reached through isValidDuLieuTK, marks
 * faulty appendix cells pink and colours sheet 1's tab. Cell ids are strings such as "W_40",
 * turned into indices by GeneralFunctions.ArrayCellId on every property read.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instance state is limited to the dicFomula cache, the colour strings and the AD-column ids.
    /// Everything else is static, so one handler can serve any spread that has this layout.
    /// </summary>
    public class PersonalIncomeTaxSheetHandler2
    {
        /// <summary>
        /// Template for a column-W formula in which every "###" is replaced by a row number. For
        /// row 40 it gives "R40+AD40", the sum of columns R and AD on that row.
        /// </summary>
        private string fomulaColW = "R###+AD###";
        #region Template info

        #region Sheet1
        #endregion Sheet1

        #region Sheet2

        #endregion Sheet2

        #endregion Template info

        /// <summary>
        /// HTML colour strings that ColorTranslator.FromHtml parses when LockChiTieuToKhai
        /// recolours the W cells: the first is for locked cells, the second (white) for unlocked
        /// ones.
        /// </summary>
        string MA_COLOR_LOCKED = "#e8f5ff";
        string MA_COLOR_UNLOCK = "#FFFFFF";
        /// <summary>
        /// Maps "W_&lt;row&gt;" to a formula built from fomulaColW. AutoBindData_0 fills it once,
        /// on its first call with an empty cache, and the entries then last for the life of this
        /// instance.
        /// </summary>
        Dictionary<string, string> dicFomula = new Dictionary<string, string>();
        /// <summary>
        /// Column AD ids on the same rows as the W ids. AutoBindData_0 writes the earlier-period
        /// value into column AD of each row it binds.
        /// </summary>
        private string cellId_ppCt13 = "AD_40";
        private string cellId_ppCt14 = "AD_41";
        private string cellId_ppCt15 = "AD_42";
        private string cellId_ppCt16 = "AD_44";
        private string cellId_ppCt17 = "AD_46";
        private string cellId_ppCt18 = "AD_47";
        private string cellId_ppCt19 = "AD_48";
        private string cellId_ppCt20 = "AD_50";
        private string cellId_ppCt21 = "AD_52";
        private string cellId_ppCt24 = "AD_57";
        private string cellId_ppCt25 = "AD_58";
        private string cellId_ppCt26 = "AD_59";
        private string cellId_ppCt27 = "AD_61";
        /// <summary>
        /// Each read parses the id again. Callers pass element 1 of the array as the row and
        /// element 0 as the column, as in sView.Cells[CellId_ct13[1], CellId_ct13[0]].
        /// </summary>
        private static int[] CellId_ct13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct13); }
        }

        /// <summary>
        /// Same parsing as the W properties, applied to the AD id on the same row.
        /// </summary>
        private int[] CellId_ppCt13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt13); }
        }
        private static int[] CellId_ct14
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct14); }
        }

        private int[] CellId_ppCt14
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt14); }
        }
        private static int[] CellId_ct15
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct15); }
        }

        private int[] CellId_ppCt15
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt15); }
        }
        private static int[] CellId_ct16
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16); }
        }

        private int[] CellId_ppCt16
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt16); }
        }
        private static int[] CellId_ct17
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct17); }
        }

        private int[] CellId_ppCt17
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt17); }
        }
        private static int[] CellId_ct18
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct18); }
        }

        private int[] CellId_ppCt18
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt18); }
        }
        private static int[] CellId_ct19
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct19); }
        }

        private int[] CellId_ppCt19
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt19); }
        }
        private static int[] CellId_ct20
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20); }
        }

        private int[] CellId_ppCt20
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt20); }
        }
        private static int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }

        private int[] CellId_ppCt21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt21); }
        }
        /// <summary>
        /// Row 53 has no string field. Its id is written in place, so a layout change must be
        /// edited here as well as in the field blocks below.
        /// </summary>
        private static int[] CellId_ct22
        {
            get
            {
                return GeneralFunctions.ArrayCellId("W_53");
            }

        }
        /// <summary>
        /// Row 55 is also written in place. It is used by SetFormula and LockChiTieuToKhai but not
        /// by ResetFormula.
        /// </summary>
        private static int[] CellId_ct23
        {
            get
            {
                return GeneralFunctions.ArrayCellId("W_55");
            }
        }

        private static int[] CellId_ct24
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24); }
        }

        private int[] CellId_ppCt24
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt24); }
        }
        private static int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25); }
        }

        private int[] CellId_ppCt25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt25); }
        }
        private static int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26); }
        }

        private int[] CellId_ppCt26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt26); }
        }
        /// <summary>
        /// Row 60 is reset by ResetFormula and read from the earlier-period file. SetFormula and
        /// LockChiTieuToKhai leave it alone, so its lock state and formula are not managed here.
        /// </summary>
        private static int[] CellId_ct36
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct36); }
        }
        private static int[] CellId_ct27
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct27); }
        }

        private int[] CellId_ppCt27
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ppCt27); }
        }

        /// <summary>
        /// Column W ids on sheet 0. Rows 43, 45, 49, 51, 54 and 56 are skipped. Rows 53 and 55 come
        /// from the in-place properties above.
        /// </summary>
        private static string cellId_ct13 = "W_40";
        private static string cellId_ct14 = "W_41";
        private static string cellId_ct15 = "W_42";
        private static string cellId_ct16 = "W_44";
        private static string cellId_ct17 = "W_46";
        private static string cellId_ct18 = "W_47";
        private static string cellId_ct19 = "W_48";
        private static string cellId_ct20 = "W_50";
        private static string cellId_ct21 = "W_52";
        private static string cellId_ct24 = "W_57";
        private static string cellId_ct25 = "W_58";
        private static string cellId_ct26 = "W_59";
        private static string cellId_ct36 = "W_60";
        private static string cellId_ct27 = "W_61";
        /// <summary>
        /// Column R ids on the same rows as the W ids. They match the first operand of the
        /// fomulaColW template.
        /// </summary>
        private static string cellId_ct13ps = "R_40";
        private static string cellId_ct14ps = "R_41";
        private static string cellId_ct15ps = "R_42";
        private static string cellId_ct16ps = "R_44";
        private static string cellId_ct17ps = "R_46";
        private static string cellId_ct18ps = "R_47";
        private static string cellId_ct19ps = "R_48";
        private static string cellId_ct20ps = "R_50";
        private static string cellId_ct21ps = "R_52";
        private static string cellId_ct24ps = "R_57";
        private static string cellId_ct25ps = "R_58";
        private static string cellId_ct26ps = "R_59";
        private static string cellId_ct27ps = "R_61";
        /// <summary>
        /// A1-style formula text for the W cells. Each refers to column AC on the same row, so
        /// SetFormula makes W40 show the value of AC40.
        /// </summary>
        private static string fmlCt13 = "AC40";
        private static string fmlCt14 = "AC41";
        private static string fmlCt15 = "AC42";
        private static string fmlCt16 = "AC44";
        private static string fmlCt17 = "AC46";
        private static string fmlCt18 = "AC47";
        private static string fmlCt19 = "AC48";
        private static string fmlCt20 = "AC50";
        private static string fmlCt21 = "AC52";
        private static string fmlCt22 = "AC53";
        private static string fmlCt23 = "AC55";
        private static string fmlCt24 = "AC57";
        private static string fmlCt25 = "AC58";
        private static string fmlCt26 = "AC59";
        private static string fmlCt27 = "AC61";
        /// <summary>
        /// Parsed column R positions, indexed as element 1 for the row and element 0 for the
        /// column, like the W properties.
        /// </summary>
        private static int[] CellId_ct13ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct13ps); }
        }
        private static int[] CellId_ct14ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct14ps); }
        }
        private static int[] CellId_ct15ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct15ps); }
        }
        private static int[] CellId_ct16ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16ps); }
        }
        private static int[] CellId_ct17ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct17ps); }
        }
        private static int[] CellId_ct18ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct18ps); }
        }
        private static int[] CellId_ct19ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct19ps); }
        }
        private static int[] CellId_ct20ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20ps); }
        }
        private static int[] CellId_ct21ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21ps); }
        }
        /// <summary>
        /// Column R on row 53 is written in place, like its W counterpart.
        /// </summary>
        private static int[] CellId_ct22ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId("R_53");
            }

        }
        private static int[] CellId_ct24ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24ps); }
        }
        private static int[] CellId_ct25ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25ps); }
        }
        private static int[] CellId_ct26ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26ps); }
        }
        private static int[] CellId_ct27ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct27ps); }
        }

        #region Autobind/Validate/Statistic



        /// <summary>
        /// Autobind data
        /// </summary>
        /// <param name="sView">current sheet</param>
        /// <param name="ToKhaiInfo">tokhaiInfo</param>
        /// <param name="TTinChung">ttinchung</param>
        /// <param name="PeriodInfo">maudpeiodInfo</param>
        /// <param name="HeaderInfo">HeaderInfo : ngay thang năm tên minh ten cong ty</param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Reads earlier-period values into sheet 0 without overwriting non-zero entries, then
            // locks the W cells.
            try
            {
                #region Autobind du lieu ky truoc
                // These W ids are the names looked up in the earlier-period file, so only these
                // cells can be carried forward.
                var lstHiddenCellId = new List<string>() { cellId_ct13, cellId_ct14, cellId_ct15, cellId_ct16,
                    cellId_ct17 ,cellId_ct18 ,cellId_ct19 ,cellId_ct27,
                    cellId_ct20,cellId_ct21,cellId_ct24,cellId_ct25,cellId_ct26,cellId_ct36,cellId_ct27};
                // The cache is built only while it is empty. Later calls reuse the entries built
                // from the first ToKhaiInfo passed in.
                if (dicFomula.Count == 0)
                {
                    // Only the first sheet's static cells are scanned, and only those whose
                    // template column equals the index of "W" get an entry.
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    List<HTKKCMCCellInfo> lstCells = sheetInfo.StaticCells;
                    for (int i = 0; i < lstCells.Count; i++)
                    {
                        if (!dicFomula.ContainsKey(lstCells[i].CellTemplate.RowIndex.ToString()))
                            if (lstCells[i].CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex("W"))
                                dicFomula.Add("W_" + lstCells[i].CellTemplate.RowIndex.ToString(), fomulaColW.Replace("###", lstCells[i].CellTemplate.RowIndex.ToString()));
                    }
                }
                // Returns an empty dictionary when no earlier file applies, and the loop below is
                // then skipped.
                Dictionary<string, string> dicValues = GetPreperiodValue(PeriodInfo, ToKhaiInfo, HeaderInfo, lstHiddenCellId);
                if (dicValues.Count > 0)
                {
                    foreach (KeyValuePair<string, string> kvr in dicValues)
                    {
                        // A key such as "W_40" splits into "W" and "40". Keys without exactly one
                        // underscore are ignored.
                        var arrStr = kvr.Key.ToString().Split('_');
                        if (arrStr.Length == 2)
                        {
                            // If the row text is not numeric, ConvertToInt is given 0 as its
                            // fallback. That would lead to a row index of -1 below.
                            int rowIndex = ConvertHelpers.ConvertToInt(arrStr[1], 0);
                            // The helper's result is treated as 1-based, so both indices are
                            // reduced by 1 for the zero-based Cells. If it returns 23 for "W", key
                            // "W_40" addresses Cells[39, 22].
                            int colIndex = HTKKFile.ColumnLettersToIndex(arrStr[0]);
                            int colIndexAD = HTKKFile.ColumnLettersToIndex("AD");
                            if (Convert.ToDouble(sView.Cells[rowIndex - 1, colIndex - 1].Value) == 0)
                            {
                                // The formula is cleared first so that the assigned value is not
                                // replaced by a recalculated one.
                                sView.Cells[rowIndex - 1, colIndex - 1].Formula = "";
                                sView.Cells[rowIndex - 1, colIndex - 1].Value = kvr.Value;
                            }
                            // Column AD of the same row gets the earlier value in every case, even
                            // when the W cell kept its own non-zero value.
                            sView.Cells[rowIndex - 1, colIndexAD - 1].Value = kvr.Value;
                        }

                    }
                }
                #endregion
                // Locking runs after binding, so the values above are written while the cells may
                // still be unlocked.
                LockChiTieuToKhai(sView, ToKhaiInfo);
            }
            #region catch

            catch (Exception ex)
            {
                // The exception is logged under this method's name and then passed on to the
                // caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

            #endregion
        }

        /// <summary>
        /// Sheet 1 gets no automatic binding. The handler still exposes this per-sheet entry point
        /// with the same signature as AutoBindData_0.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {

        }

        #endregion Autobind/Validate/Statistic   

        #region Event Button, CellChange Sheet


        /// <summary>
        /// Reacts to a single button cell on sheet 1. Any other row and column pair does nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // idxRow 3 with idxCol 1 is the only pair that opens the list template.
                if (idxRow == 3 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_XSBHDC_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens a copy of an Excel template instead of the template itself. Errors are shown to
        /// the user and not rethrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {

                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // valid path in the temp folder.
                string tmpFile = Path.GetTempPath() + sFileName;
                // Overwrite is true, so a copy left from an earlier click is replaced. The copy
                // fails if that earlier copy is still held open by another program.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tmpFile, true);

                // The copied workbook is handed to Process.Start and opens outside the form. The
                // template folder is never opened directly.
                Process.Start(tmpFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // A missing template, a copy error or a start error all end in the same message
                // dialog, code "0433", instead of an exception.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }


        /// <summary>
        /// Hamf load check du lieu Phu luc.
        /// </summary>
        public static Boolean LoadPhuLucSpread(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            // Result is never set to true, so the method returns false whether or not the update
            // ran or threw.
            Boolean Result = false;
            try
            {
                // Exceptions from the update are logged here and swallowed, so callers cannot tell
                // success from failure.
                CheckThang12Quy4(axfpsPhuLuc, listCheckBox, listMaskedTextBox, listCombobox, listRadioButton);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Hamf update cho cac dong phu luc.
        /// </summary>
        public static Boolean CheckThang12Quy4(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            // Finds the five controls by name and applies the month-12 or quarter-4 rule. Like the
            // caller above, it always returns false.
            Boolean Result = false;
            try
            {
                // Each lookup goes through GeneralFunctions by control name. A control missing
                // from its list is expected to come back as null.
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");

                // If any of the five controls is missing, nothing happens and no error is raised.
                if (chkChonPhuLucKeKhaiAll != null
                    && mskMonth != null
                    && chkTkhaiThang != null
                    && chkTKQuy != null && cbbQuy != null)
                {
                    CheckThang12Quy4(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, mskMonth, chkTkhaiThang, chkTKQuy, cbbQuy);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Selects every appendix and disables the "select all" box for a December monthly return
        /// or a fourth-quarter quarterly one. In every other case the controls are left as they
        /// were.
        /// </summary>
        public static void CheckThang12Quy4(FpSpread axfpsPhuLuc, CheckBox chkChonPhuLucKeKhaiAll, MaskedTextBox mskMonth, CheckBox chkTkhaiThang, CheckBox chkTKQuy, ComboBox cbbQuy)
        {
            try
            {
                // The monthly test comes first, so a December month wins even if the quarterly box
                // is also checked. The month text is trimmed, so " 12" matches.
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    // Disabling the box stops the user from clearing the forced selection for
                    // these closing periods.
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
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Ham tinh lai so lieu tren form so khi bo sung
        /// </summary>
        private void SetFormula(SheetView sView)
        {
            // Rewrites the formula of every managed W cell on sheet 0 except row 60, pointing each
            // at column AC of its own row.
            try
            {
                // Each assignment replaces any value or formula the cell held, including values
                // carried forward by AutoBindData_0.
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].Formula = fmlCt13;
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].Formula = fmlCt14;
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].Formula = fmlCt15;
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].Formula = fmlCt16;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Formula = fmlCt17;
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].Formula = fmlCt18;
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].Formula = fmlCt19;
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = fmlCt27;
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Formula = fmlCt20;
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].Formula = fmlCt21;
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].Formula = fmlCt22;
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Formula = fmlCt23;
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].Formula = fmlCt24;
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].Formula = fmlCt25;
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].Formula = fmlCt26;
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = fmlCt27;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// SetFormulaPL
        /// </summary>
        private void SetFormulaPL(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Gives every data row of every appendix table a column H formula that copies column G
            // only when G exceeds 100,000,000.
            try
            {
                // colF holds the index of column H, which is the column written below.
                var colF = HTKKFile.ColumnLettersToIndex("H");
                // The tables come from the second sheet's info, and their positions must match the
                // rows of the sheet passed in.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCTableInfo> lstTables = sheetInfo.Tables;

                for (int t = 0; t < lstTables.Count; t++)
                {
                    #region Table t
                    // Example: a start row of 10 and r = 0 give rowIndex 10, which is used as the
                    // 1-based row in the formula text and as Cells row 9.
                    int dataStartIndex = lstTables[t].Location.DataLocationTemplateRowStart - 1;
                    for (int r = 0; r < lstTables[t].RowsValues.Count; r++)
                    {
                        var rowIndex = dataStartIndex + r + 1;
                        // The test is strict. G equal to 100,000,000 gives 0, while 150,000,000 is
                        // copied through. Validate_1 checks column H against the same threshold.
                        string fomular = "IF(G" + rowIndex + ">100000000,G" + rowIndex + ",0)";
                        sView.Cells[rowIndex- 1, colF - 1].Formula = fomular;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Ham RESETFORMULA
        /// </summary>
        private void ResetFormula(SheetView sViewTK)
        {
            // Calls FarPoint's ResetFormula on the W cells of sheet 0, returning each cell's
            // Formula to its default. It covers row 60 but not row 55.
            try
            {
                #region 
                sViewTK.Cells[CellId_ct13[1], CellId_ct13[0]].ResetFormula();
                sViewTK.Cells[CellId_ct14[1], CellId_ct14[0]].ResetFormula();
                sViewTK.Cells[CellId_ct15[1], CellId_ct15[0]].ResetFormula();
                sViewTK.Cells[CellId_ct22[1], CellId_ct22[0]].ResetFormula();
                sViewTK.Cells[CellId_ct16[1], CellId_ct16[0]].ResetFormula();
                sViewTK.Cells[CellId_ct17[1], CellId_ct17[0]].ResetFormula();
                sViewTK.Cells[CellId_ct18[1], CellId_ct18[0]].ResetFormula();
                sViewTK.Cells[CellId_ct19[1], CellId_ct19[0]].ResetFormula();
                sViewTK.Cells[CellId_ct27[1], CellId_ct27[0]].ResetFormula();
                sViewTK.Cells[CellId_ct20[1], CellId_ct20[0]].ResetFormula();
                sViewTK.Cells[CellId_ct21[1], CellId_ct21[0]].ResetFormula();

                sViewTK.Cells[CellId_ct24[1], CellId_ct24[0]].ResetFormula();
                sViewTK.Cells[CellId_ct25[1], CellId_ct25[0]].ResetFormula();
                sViewTK.Cells[CellId_ct26[1], CellId_ct26[0]].ResetFormula();
                sViewTK.Cells[CellId_ct36[1], CellId_ct36[0]].ResetFormula();
                sViewTK.Cells[CellId_ct27[1], CellId_ct27[0]].ResetFormula();
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Sheet 0 edits only re-apply the lock state. Formulas are not rewritten here.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            //To_khai
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// Handles edits on sheet 1. iRow and iCol are treated as 1-based, so the row is reduced by
        /// 1 before indexing.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView tView = winFpSpread.Sheets[1];
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                // iCol is compared with the 1-based index of G. Only an edit in column G triggers
                // the copy below.
                if (iCol == colG)
                {
                    // Column H on the edited row receives column N's current value, which
                    // overwrites whatever H held.
                    tView.Cells[(int)iRow - 1, colH - 1].Value = tView.Cells[(int)iRow - 1, colN - 1].Value;
                }
                // Sheet 0's formulas are rewritten after every appendix edit, which discards
                // manual values in those W cells.
                SetFormula(winFpSpread.Sheets[0]);
                #region
                LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion Event Button, CellChange Sheet


        /// <summary>
        /// xac nhan Validate truoc khi chuyen trang thai.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs both sheet validators in order, then handles large appendices. The outcome is
            // shown through cell and tab colours, not the return value.
            try
            {
                // Clears the log for large data sets before validation starts, so it holds only
                // this run's entries.
                TAX.HTKK.Utilities.Core.HTKKFile.deleteLogErrorBigData();
                bool Result = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Short-circuit evaluation means the three table counts are read only when
                // HTKKFile.ErrorMessage is non-empty. In that case SheetInfos[1] must have at
                // least three tables or an index exception follows.
                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage) && (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500
                    || ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500
                    || ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500))
                {
                    winFpSpread.ResumeLayout();
                    // Every running process with that name is killed, not only one started by this
                    // form. Layout is resumed first, so the spread redraws once the indicator is
                    // gone.
                    Process[] closeProgress = Process.GetProcessesByName("ProgressIndicatorTest");
                    for (int i = 0; i < closeProgress.Length; i++)
                    {
                        Process item = closeProgress[i];
                        item.Kill();
                    }
                }
                // Result never changes from true, so callers receive true whenever no exception
                // escapes.
                return Result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <param name="levelWarning">Hàm được dùng khi bắn Cảnh báo hoặc Lỗi 
        /// KEY: levelWarning = 1: Cảnh bảo
        /// KEY: levelWarning = 2: Lỗi
        /// hiển thị màu sắc vùng lỗi cho chỉ tiêu trên form số
        /// KEY: levelWarning = 1: MA_COLOR_WARN
        /// KEY: levelWarning = 2: Lỗi MA_COLOR_ERROR
        /// </param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // The empty body means sheet 0 has no validation rules, so only sheet 1 can raise
            // warnings.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Clears old marks in columns D to H of every appendix row, then checks each row and tints
        /// sheet 1's tab pink, yellow or white from the highest level reached.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView tView = winFpSpread.Sheets[1];
                // The tab level starts from the entry for key 1 in levelWarning, or 0 if there is
                // none, and is raised to 2 by any error below. The dictionary itself is only read.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    //set default
                    int sheeviewIndex = 0;
                    //Kiem tra muc do canh bao
                    levelWarning.TryGetValue(1, out sheeviewIndex);
                    // These are zero-based indices of columns D to H, in order: cotA is D, colB is
                    // E, colC is F, colD is G and colE is H.
                    var cotA = HTKKFile.ColumnLettersToIndex("D") - 1;
                    var colB = HTKKFile.ColumnLettersToIndex("E") - 1;
                    var colC = HTKKFile.ColumnLettersToIndex("F") - 1;
                    var colD = HTKKFile.ColumnLettersToIndex("G") - 1;
                    var colE = HTKKFile.ColumnLettersToIndex("H") - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> lstTables = sheetInfo.Tables;
                    #region
                    // Messages come from code "0047" and from text in column E of sheet 1, so
                    // changing the template's message rows changes what users see.
                    string erTK = HTKKFile.GetMessage("0047");
                    string erCmt = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_21"));//CccdMsg
                    string erMst = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_22"));//MstMsg
                    string erHT = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_24"));//HT
                    string erMstCp = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_26"));//MstCPMsg
                    string erCmtCp = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_27"));//CmtCPMsg
                    string erM20 = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_50"));//M20Msg
                    string erGt150 = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_51"));//Gt150Msg
                    string erSuMstTrung = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_52"));//SuMstTrung
                    string erThieuSo1 = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_53"));//ThieuSoGiam
                    string erSoLonHon1 = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_54"));//sumstrung
                    string erGtNguoiLonHon1 = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_55"));//SoLonHon1TuThuNhapCtkhac10T
                    string erEqualSo1 = HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_56"));//EqualSo1TuThuNhapCtkhac10T
                    #endregion
                    //Set default
                    for (int t = 0; t < lstTables.Count; t++)
                    {
                        // Each data row's marks in D to H are removed before any check, so a
                        // corrected cell loses its pink colour on the next run.
                        int dataStartIndex = lstTables[t].Location.DataLocationTemplateRowStart;
                        for (int r = 0; r < lstTables[t].RowsValues.Count; r++)
                        {
                            //Set default to A B C D E
                            HTKKFile.RemoveValidate(tView, dataStartIndex - 1 + r, colB, false);
                            HTKKFile.RemoveValidate(tView, dataStartIndex - 1 + r, cotA, false);
                            HTKKFile.RemoveValidate(tView, dataStartIndex - 1 + r, colC, false);
                            HTKKFile.RemoveValidate(tView, dataStartIndex - 1 + r, colD, false);
                            HTKKFile.RemoveValidate(tView, dataStartIndex - 1 + r, colE, false);
                        }
                    }
                    // Cell O4 is a switch. Its column, O, is also read on each data row below to
                    // decide which rows are checked.
                    int[] array = GeneralFunctions.ArrayCellId("O_4");
                    var checkChiTiet20 = tView.Cells[array[1], array[0]].Text.Trim();
                    // When O4 reads "0", every row of every table is marked pink in column D
                    // without looking at its contents. Tables with no rows add nothing.
                    if (checkChiTiet20 == "0")
                    {
                        for (int t = 0; t < lstTables.Count; t++)
                        {
                            int cot = lstTables[t].Location.DataLocationTemplateRowStart - 1;
                            for (int r = 0; r < lstTables[t].RowsValues.Count; r++)
                            {
                                HTKKFile.SetNodeBackGroundPink(tView, cot + r, cotA, erM20, r + 1);
                                sheeviewIndex = 2;//Muc pink: bao loi shell
                            }
                        }
                    }
                    else
                    {
                        StringBuilder stringbuilderThongBao = new StringBuilder();
                        for (int t = 0; t < lstTables.Count; t++)
                        {
                            int dataStartIndex = lstTables[t].Location.DataLocationTemplateRowStart - 1;

                            var rowsValue = lstTables[t].RowsValues;
                            #region
                            // The predicate is reset at the start of each table, so duplicates are
                            // counted only inside one table. Rows in different tables may share a
                            // value.
                            Func<HTKKCMCRowValue, bool> predicate = null;
                            for (int r = 0; r < rowsValue.Count; r++)
                            {
                                // Only rows whose column O text is exactly "1" are checked. Any
                                // other value skips the row.
                                string checkChiTieu20 = tView.Cells[dataStartIndex + r, array[0]].Text.Trim();
                                if (checkChiTieu20 == "1")
                                {
                                    string valA = tView.Cells[dataStartIndex + r, cotA].Text;
                                    string valMstCmt = tView.Cells[dataStartIndex + r, colB].Text.Trim();
                                    string valNamMstCmt = tView.Cells[dataStartIndex + r, colC].Text.Trim();
                                    // A null G or H value converts to 0, which triggers the
                                    // G-is-zero error. Non-numeric text throws and ends the whole
                                    // validation.
                                    double valD = Convert.ToDouble(tView.Cells[dataStartIndex + r, colD].Value);
                                    double valE = Convert.ToDouble(tView.Cells[dataStartIndex + r, colE].Value);

                                    // An empty name in column D is an error. The row number in the
                                    // message is the position within the table, starting at 1, not
                                    // the sheet row.
                                    if (string.IsNullOrEmpty(valA))
                                    {
                                        stringbuilderThongBao.Append("Lỗi Họ tên tại dòng số " + (r + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, cotA, HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_25")), r + 1);
                                        sheeviewIndex = 2;//Muc pink: bao loi shell
                                    }
                                    // A row needs at least one of columns E and F. When both are
                                    // empty, both cells are marked and the format checks below are
                                    // skipped.
                                    if (string.IsNullOrEmpty(valMstCmt) && string.IsNullOrEmpty(valNamMstCmt))
                                    {
                                        stringbuilderThongBao.Append("Lỗi thiếu MST và CMT tại dòng số " + (r + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colB, HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_25")), r + 1);
                                        HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colC, HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                        sheeviewIndex = 2;//Muc pink: bao loi shell
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(valMstCmt))
                                        {
                                            // The format check runs only on a non-empty column E.
                                            // A duplicate is looked for only once the format
                                            // passes.
                                            if (!ValidateBase.CheckMaSoThueCCCD(valMstCmt))
                                            {
                                                stringbuilderThongBao.Append("Lỗi sai cấu trúc tại dòng số " + (r + 1).ToString() + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colB, erTK, 0);
                                                sheeviewIndex = 2;//Muc pink: bao loi shell
                                            }
                                            else
                                            {
                                                #region
                                                List<HTKKCMCRowValue> listCbt = lstTables[t].RowsValues;
                                                if (predicate == null)
                                                {
                                                    // The lambda captures the shared loop variable r, so
                                                    // the one cached predicate always compares against
                                                    // the current row. Example: three rows with the same
                                                    // RowValue[2] give a count of 3, and each is marked.
                                                    predicate = p => p.RowValue[2].Equals(rowsValue[r].RowValue[2]);
                                                }
                                                var check = listCbt.Count(predicate);
                                                if (check > 1)
                                                {
                                                    stringbuilderThongBao.Append("Lỗi MST trùng nhau tại dòng số " + (r + 1).ToString() + "\n" + Environment.NewLine);
                                                    HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colB, erSoLonHon1, r + 1);
                                                    sheeviewIndex = 2;//Muc pink: bao loi shell
                                                }
                                                #endregion
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(valNamMstCmt))
                                        {
                                            // Any space inside column F is an error. Leading and
                                            // trailing spaces are trimmed away earlier, so only
                                            // inner spaces count.
                                            if (valNamMstCmt.IndexOf(' ') > -1)
                                            {
                                                stringbuilderThongBao.Append("Lỗi CMT có dấu cách tại dòng số " + (r + 1).ToString() + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colC, HTKKFile.GetMessage(tView, GeneralFunctions.ArrayCellId("E_27")), r + 1);
                                                sheeviewIndex = 2;//Muc pink: bao loi shell
                                            }
                                        }
                                    }
                                    // A zero in column G is an error for every checked row,
                                    // whatever table it is in.
                                    if (valD == 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colD, erGt150, r + 1);
                                        sheeviewIndex = 2;//Muc pink: bao loi shell
                                    }
                                    // The third table (t == 2) demands that H equal G exactly,
                                    // with no threshold.
                                    if (t == 2)
                                    {
                                        if (valE != valD)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colE, erEqualSo1, r + 1);
                                            sheeviewIndex = 2;//Muc pink: bao loi shell
                                        }
                                    }
                                    else
                                    {
                                        // In the other tables, G = 150,000,000 with H = 0 fails
                                        // the first test. G = 80,000,000 with H = 50,000,000 fails
                                        // the second. G = 80,000,000 with H = 0 passes, as the
                                        // formula from SetFormulaPL would produce.
                                        if (valD > 100000000 && valE != valD)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colE, erGtNguoiLonHon1, r + 1);
                                            sheeviewIndex = 2;//Muc pink: bao loi shell
                                        }
                                        else if (valE != 0 && valE != valD)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(tView, dataStartIndex + r, colE, erSuMstTrung, r + 1);
                                            sheeviewIndex = 2;//Muc pink: bao loi shell
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    // Level 2 turns the tab pink and level 1 turns it yellow. Level 1 can only
                    // come from the value passed in levelWarning, since no check here sets it.
                    if (sheeviewIndex == 2)
                        winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (sheeviewIndex == 1)
                        winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[1].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



        /// <summary>
        /// Lấy giá trị kỳ trước để đưa vào kỳ này
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="toKhaiInfo">ToKhaiInfo</param>
        /// <param name="headerInfo">HeaderInfo</param>
        /// <param name="lstCellId">lstCellId cần lấy</param>
        /// <returns>Dictionary<string, string> - key: tên cell, value: giá trị đã get được</returns>
        #region
        private Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            // Returns the requested cell values from the first earlier-period file found, or an
            // empty dictionary when nothing applies.
            try
            {
                var dic = new Dictionary<string, string>();
                // The order of the candidate names sets the priority. The first name that matches
                // any file wins.
                List<string> lstPreperiodFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // Data files are looked up in a subfolder of the data directory named after
                // headerInfo.mst.
                string directoryInfoPath = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo dirInfo = new DirectoryInfo(directoryInfoPath);
                // Values are carried forward only for LoaiToKhai "C", only when the folder exists
                // and only when there is at least one candidate name. Otherwise the result is
                // empty.
                if (dirInfo.Exists && periodInfo.LoaiToKhai == "C" && lstPreperiodFileName.Count > 0)
                {
                    FileInfo[] fileInfos = dirInfo.GetFiles();
                    if (fileInfos.Length > 0)
                    {
                        bool isFoundFile = false;
                        foreach (string pFile in lstPreperiodFileName)
                        {
                            foreach (FileInfo item in fileInfos)
                            {
                                // Matching is by substring, so any file whose name contains the
                                // candidate matches. Among several such files, the first returned
                                // by GetFiles is used, and that order is not guaranteed.
                                if (item.Name.Contains(pFile))
                                {
                                    // GetValueInXml reads the listed cell ids from that file. Its
                                    // keys are what AutoBindData_0 splits on the underscore.
                                    dic = GeneralFunctions.GetValueInXml(directoryInfoPath + @"\" + item.Name, lstCellId);
                                    isFoundFile = true;
                                    // Both loops stop at the first hit, so later candidates and
                                    // files are never read.
                                    break;
                                }
                            }
                            if (isFoundFile)
                                break;
                        }
                    }
                }
                return dic;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion



        #region Xử lý sự kiện khác

        /// <summary>
        /// Hàm khóa chỉ tiêu trên tờ khai
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        public void LockChiTieuToKhai(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo)
        {
            // The lock state follows whether sheet 1's info exists: present means locked with the
            // pale colour, absent means unlocked and white. Row 60 is never touched here.
            if (toKhaiInfo.SheetInfos[1] != null)
            {
                // Row 40 acts as the marker for the whole group. If it is already locked, nothing
                // is changed, even for another W cell unlocked on its own.
                if (sView.Cells[CellId_ct13[1], CellId_ct13[0]].Locked == true)
                    return;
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

                // The colour is set only when the lock state actually changes, because of the
                // early return above.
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
            }
            else
            {
                // The same marker logic applies when unlocking: an unlocked row 40 means the group
                // is left as it is.
                if (sView.Cells[CellId_ct13[1], CellId_ct13[0]].Locked == false)
                    return;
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
            }
        }
        #endregion

        /// <summary>
        /// Hàm được gọi khi bấm  //Tính lại số liệu
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Rebuilds the sheet 0 formulas, then the appendix H formulas, then the lock state. No
            // exception is caught here, so errors logged by the helpers still reach the caller.
            SetFormula(winFpSpread.Sheets[0]);
            SetFormulaPL(winFpSpread.Sheets[1],ToKhaiInfo);
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Hàm OPEN được gọi sau khi đọc file từ excel
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Runs after an Excel import: rewrites the W formulas over the imported values, then
            // applies the lock state.
            try
            {
                SetFormula(winFpSpread.Sheets[0]);
                LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the import finishes even if the formulas or
                // locks could not be applied.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
