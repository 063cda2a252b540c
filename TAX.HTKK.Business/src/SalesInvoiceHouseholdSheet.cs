/*
 * Runs a two-sheet spreadsheet declaration. Sheet 0 has fifteen summary cells that take formulas
 * from fixed cells, and sheet 1 is an appendix made of row tables that the user fills in. Edits on
 * sheet 1 go through CellChange_1, which may copy one column's value into the next, then calls
 * SetFormula and LockChiTieuToKhai on sheet 0; CellChange_0, AutoBindData_0 and UpdateFormula_0
 * call the same lock step. Validation starts at isValidDuLieuTK, which calls Validate_1 to clear
 * old marks, mark bad rows pink and recolor the sheet 1 tab. AutoBindData_0, CellChange_1 and
 * Validate_1 each repeat the same period test on the kind "M" or "Q" and a year threshold, so a
 * change to that test must be made in all three. Every cell position comes from
 * GeneralFunctions.ArrayCellId, and its result is read with [1] as the row and [0] as the column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no per-instance data besides the two color strings and two fields further down. The
    /// cell ids and formula texts are static, so every instance works on the same fifteen sheet 0
    /// targets.
    /// </summary>
    public class SalesInvoiceHouseholdSheet
    {
        /// <summary>
        /// Ids of the sheet 0 target cells. Each one pairs with the fml field that has the same
        /// suffix, and each is parsed again by its CellId_ property every time it is read.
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

        /// <summary>
        /// Formula text that SetFormula writes into the matching target cell. Each is a bare cell
        /// reference, so the target cell shows whatever that referenced cell holds.
        /// </summary>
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

        /// <summary>
        /// Targets 18 and 19 have formula fields but no cellId_ field. Their ids are written as
        /// literals inside CellId_ct18 and CellId_ct19, so moving either cell means editing the
        /// property itself.
        /// </summary>
        private static string fmlCt18 = "AC63";
        private static string fmlCt19 = "AC65";

        private static string fmlCt20 = "AC66";
        private static string fmlCt21 = "AC67";
        private static string fmlCt22 = "AC68";

        /// <summary>
        /// Calls ArrayCellId on every read and builds a new array each time. Callers index the
        /// result [1] for row and [0] for column, and the same order holds for all fifteen
        /// properties.
        /// </summary>
        private static int[] CellId_ct08
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct08);
            }
        }
        private static int[] CellId_ct09
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct09);
            }
        }
        private static int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct10);
            }
        }
        private static int[] CellId_ct11
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct11);
            }
        }
        private static int[] CellId_ct12
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct12);
            }
        }
        private static int[] CellId_ct13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct13);
            }
        }
        private static int[] CellId_ct14
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct14);
            }
        }
        private static int[] CellId_ct15
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct15);
            }
        }
        private static int[] CellId_ct16
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16);
            }
        }
        private static int[] CellId_ct17
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct17);
            }
        }
        /// <summary>
        /// The id is an inline literal here, not a static field as most of the other targets use.
        /// SetFormula, ResetFormula and LockChiTieuToKhai all reach this cell only through this
        /// property.
        /// </summary>
        private static int[] CellId_ct18
        {
            get
            {
                return GeneralFunctions.ArrayCellId("W_63");
            }
        }
        /// <summary>
        /// Also uses an inline literal id. Its paired formula field is fmlCt19, which SetFormula
        /// writes into this cell.
        /// </summary>
        private static int[] CellId_ct19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("W_65");
            }
        }
        private static int[] CellId_ct20
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20);
            }
        }
        private static int[] CellId_ct21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21);
            }
        }
        private static int[] CellId_ct22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22);
            }
        }

        #region button click

        /// <summary>
        /// Handles a button click on the grid. Only one position is recognised; the spread,
        /// declaration, shared-info and period arguments are accepted but not read.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the cell at row 11, column 1 opens the template. A click at any other
                // position falls through and does nothing.
                if (idxRow == 11 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_XSBHDC_HKD.xls");
                }

            }
            catch (Exception ex)
            {
                // Logs the method name with the exception, then rethrows. ShowBangKe catches its
                // own errors, so this handler only sees failures raised outside that call.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies a named workbook template into the temp folder and asks the system to open the
        /// copy. Errors never escape; they are logged and the user sees a message box instead.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a folder path that ends with a separator, so plain
                // concatenation yields a file directly inside the temp folder.
                string sPathFileSerial = Path.GetTempPath() + sFileName;
                // The source is the excel subfolder under HTKKConfig.INTERFACE_TEMPLATES. The
                // overwrite flag replaces a copy left by an earlier click; if the old copy is
                // still held open by another program, File.Copy throws and control goes to the
                // catch block.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sPathFileSerial, true);
                // Hands the copied file to Process.Start so the system opens it with the program
                // registered for its type. The method does not wait for that program.
                System.Diagnostics.Process.Start(sPathFileSerial);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Shows message code "0433" modally and swallows the exception, so the click
                // handler above carries on as if the call had worked.
                frmMessage frmMessage;
                frmMessage = new frmMessage("0433", "3", "", "Thông báo");
                frmMessage.ShowDialog();
            }
        }
        #endregion


        #region Phu luc
        /// <summary>
        /// The try block is empty, so this method returns false on every call and changes nothing
        /// in the spread or the controls.
        /// </summary>
        public static bool LoadPhuLucSpread(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool result = false;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// kiem tra Tkhai thang 12
        /// kiem tra Tkhai quy 4
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <param name="listCheckBox"></param>
        /// <param name="listMaskedTextBox"></param>
        /// <param name="listCombobox"></param>
        /// <param name="listRadioButton"></param>
        /// <returns></returns>
        public static bool CheckThang12Quy4(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            // Looks up the five controls by name and hands them to the typed overload. The result
            // is set to false at the start and never set to true, so callers get false whether or
            // not anything changed.
            bool result = false;
            try
            {
                // Each lookup can yield null when no control in the list has that name. The null
                // check below then skips all of the work without any message.
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");
                // All five controls must be present. If any one is missing, the appendix selection
                // is left exactly as it was.
                if (chkChonPhuLucKeKhaiAll != null && mskMonth != null && chkTkhaiThang != null && chkTKQuy != null && cbbQuy != null)
                {
                    CheckThang12Quy4(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, mskMonth, chkTkhaiThang, chkTKQuy, cbbQuy);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Forces every appendix row to be selected for a monthly declaration of month "12" or a
        /// quarterly one of quarter "4", then disables the select-all checkbox. Any other period
        /// returns without touching either control, so a checkbox disabled earlier stays disabled.
        /// </summary>
        public static void CheckThang12Quy4(FpSpread axfpsPhuLuc, CheckBox chkChonPhuLucKeKhaiAll, MaskedTextBox mskMonth, CheckBox chkTkhaiThang, CheckBox chkTKQuy, ComboBox cbbQuy)
        {
            try
            {
                // The month text is trimmed before comparison, so " 12" matches but "012" does
                // not. An empty or null text is rejected first by HTKKFormater.isNullString.
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    // Sets every appendix value through axfpsPhuLucSetAllValues with true before
                    // disabling the checkbox. With the checkbox disabled, the user cannot clear
                    // the selection from the form.
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }
                else if (chkTKQuy.Checked && cbbQuy.SelectedItem != null && cbbQuy.SelectedItem.ToString() == "4")
                {
                    // The quarter comes from SelectedItem.ToString(), so the selected item must
                    // render exactly as "4". With no selected item, the null check stops the
                    // branch before ToString is called.
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }

            }
            catch (Exception ex)
            {
                // Unlike the list overload, which swallows errors, this overload logs and rethrows
                // them.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region AutoBindData


        /// <summary>
        /// Called when the declaration is loaded. It first applies the general lock state to sheet
        /// 0, then, for periods that pass the threshold test, overrides three more cells.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Runs before the overrides so that their formulas, locks and colors are applied
                // last. If the order were reversed, these three cells would still end up with the
                // override settings, because LockChiTieuToKhai never touches them.
                LockChiTieuToKhai(sView, ToKhaiInfo);

                /*
                  ** Bổ sung cho mẫu 285/QĐ áp dụng từ 1/3/2026 trở đi
                */
                int[] cellIdChiTieu17 = GeneralFunctions.ArrayCellId("R_52");
                // Three extra cells get a formula, a lock and the locked color for later periods.
                // Earlier periods leave these three cells exactly as the template defined them,
                // because this method never unlocks them.
                int[] cellIdChiTieu22 = GeneralFunctions.ArrayCellId("R_57");
                int[] cellIdChiTieu29 = GeneralFunctions.ArrayCellId("R_66");
                // Period kinds other than "M" and "Q" skip both branches, so only the lock step
                // above takes effect.
                if (PeriodInfo.KieuKy == "M")
                {
                    // The year is compared as a string for the equal case and parsed for the
                    // greater case. For example, year "2026" with month "2" fails, month "3"
                    // passes, and year "2027" passes with any month. A month text that does not
                    // parse is read as the default 0 and fails.
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 3) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2026)
                    {
                        // Points this cell at R51 and locks it, so its value follows that cell and
                        // the user cannot type over it. The other two cells below follow the same
                        // pattern with R56 and R65.
                        sView.Cells[cellIdChiTieu17[1], cellIdChiTieu17[0]].Formula = "R51";
                        sView.Cells[cellIdChiTieu17[1], cellIdChiTieu17[0]].Locked = true;
                        sView.Cells[cellIdChiTieu17[1], cellIdChiTieu17[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        sView.Cells[cellIdChiTieu22[1], cellIdChiTieu22[0]].Formula = "R56";
                        sView.Cells[cellIdChiTieu22[1], cellIdChiTieu22[0]].Locked = true;
                        sView.Cells[cellIdChiTieu22[1], cellIdChiTieu22[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        sView.Cells[cellIdChiTieu29[1], cellIdChiTieu29[0]].Formula = "R65";
                        sView.Cells[cellIdChiTieu29[1], cellIdChiTieu29[0]].Locked = true;
                        sView.Cells[cellIdChiTieu29[1], cellIdChiTieu29[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);

                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // The quarterly form of the test needs quarter 2 or later in the threshold
                    // year, or any later year. For example, year "2026" with quarter "1" fails and
                    // quarter "2" passes.
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) >= 2) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2026)
                    {
                        sView.Cells[cellIdChiTieu17[1], cellIdChiTieu17[0]].Formula = "R51";
                        sView.Cells[cellIdChiTieu17[1], cellIdChiTieu17[0]].Locked = true;
                        sView.Cells[cellIdChiTieu17[1], cellIdChiTieu17[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        sView.Cells[cellIdChiTieu22[1], cellIdChiTieu22[0]].Formula = "R56";
                        sView.Cells[cellIdChiTieu22[1], cellIdChiTieu22[0]].Locked = true;
                        sView.Cells[cellIdChiTieu22[1], cellIdChiTieu22[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        sView.Cells[cellIdChiTieu29[1], cellIdChiTieu29[0]].Formula = "R65";
                        sView.Cells[cellIdChiTieu29[1], cellIdChiTieu29[0]].Locked = true;
                        sView.Cells[cellIdChiTieu29[1], cellIdChiTieu29[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Empty. Loading sheet 1 needs no extra binding here.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        /// <summary>
        /// Add công thức cho tờ khai
        /// </summary>
        /// <param name="sView"></param>
        private void SetFormula(SheetView sView)
        {
            // Writes the fifteen formulas in fixed pairs, each target cell with its own fml field.
            // CellChange_1 and UpdateFormula_0 call this before LockChiTieuToKhai, so the formulas
            // are in place before the cells are locked.
            try
            {
                // The row comes from index [1] and the column from index [0]. Swapping them would
                // write the formula into the wrong cell without any error.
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
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Empty try block. Calling this method changes nothing in the sheet.
        /// </summary>
        private void SetFormulaPL(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// reset lại công thức cho tờ khai
        /// </summary>
        /// <param name="sViewTK"></param>
        private void ResetFormula(SheetView sViewTK)
        {
            // Clears the formulas on the same fifteen cells that SetFormula writes. Both lists
            // must name the same cells, or a reset will leave some formulas behind.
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
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region s

        /// <summary>
        /// Khóa chỉ tiêu sheet tờ khai khi thay đổi ô
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            #region Handle sehet 0 - tờ khai
            // Any edit on sheet 0 only reapplies the lock state. The row and column of the edit
            // are ignored, and the cell values are not touched.
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            #endregion
        }

        /// <summary>
        /// Xử lý khi thay đổi ô trên sheet phụ lục
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs after an edit on sheet 1. Depending on the column edited and the period, it may
            // copy the edited value into the next column, then it refreshes the sheet 0 formulas
            // and locks.
            try
            {
                #region Sheet 1 - cot co thue 10% doanh thu colD


                // Always works on sheet 1 and its sheet info, whatever cell raised the event.
                int iSheetIndex = 1;
                FarPoint.Win.Spread.SheetView sViewPL = winFpSpread.Sheets[iSheetIndex];
                HTKKCMCSheetInfo sheetInfo_PL = ToKhaiInfo.SheetInfos[iSheetIndex];
                // These are 1-based column numbers, and 1 is subtracted where cells are indexed.
                // So iCol is compared as a 1-based number, and iRow is made 0-based by subtracting
                // 1. The F column is the one named colIdColE here.
                int colIdColE = HTKKFile.ColumnLettersToIndex("F");
                int colIdColF = HTKKFile.ColumnLettersToIndex("G");

                // Giải pháp tạm thời: Trường hợp giá trị trước điều chỉnh chưa vượt 500 triệu
                // Tự động gán giá trị trước điều chỉnh là sau điều chỉnh
                if (iCol == colIdColE && ConvertHelpers.ConvertToDouble(sViewPL.Cells[(int)iRow - 1, colIdColE - 1].Value) < 500000000)
                {
                    // Runs for any period, before the period test. When column F is edited and its
                    // value is below 500000000, that value is copied into column G. For example,
                    // entering 400000000 sets G to 400000000, while entering 700000000 leaves G as
                    // it was.
                    sViewPL.Cells[(int)iRow - 1, colIdColF - 1].Value = sViewPL.Cells[(int)iRow - 1, colIdColE - 1].Value;
                }

                /*
		        ** Bổ sung cho mẫu 285/QĐ áp dụng từ 1/3/2026 trở đi
		        */
                if (PeriodInfo.KieuKy == "M")
                {
                    // For periods that pass the threshold test, the copy from F to G happens
                    // whatever the value. So 700000000 is copied too, and G always follows F after
                    // an edit of F.
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 3) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2026)
                    {
                        // Tự động gán giá trị trước điều chỉnh là sau điều chỉnh
                        if (iCol == colIdColE)
                        {
                            // May repeat the copy made above, which is harmless because it writes
                            // the same value again.
                            sViewPL.Cells[(int)iRow - 1, colIdColF - 1].Value = sViewPL.Cells[(int)iRow - 1, colIdColE - 1].Value;
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // The quarterly form of the same threshold test; a quarterly period that
                    // passes gets the same unconditional F to G copy.
                    if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) >= 2) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2026)
                    {
                        // Tự động gán giá trị trước điều chỉnh là sau điều chỉnh
                        if (iCol == colIdColE)
                        {
                            // The same F to G copy as in the monthly branch, made for quarterly
                            // periods that pass the test.
                            sViewPL.Cells[(int)iRow - 1, colIdColF - 1].Value = sViewPL.Cells[(int)iRow - 1, colIdColE - 1].Value;
                        }
                    }
                }
                /*
		        ** Hết Bổ sung cho mẫu 285/QĐ áp dụng từ 1/3/2026 trở đi
		        */
                #endregion

                SetFormula(winFpSpread.Sheets[0]);
                // Reapplies the lock state after the formulas are written, using whether sheet
                // info 1 exists.
                LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any error, including a failed cell read, is logged and then rethrown to the
                // caller.
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            // Entry point for checking the declaration. Only sheet 1 is validated here; problems
            // show up as pink cells and a tab color, not in the return value.
            try
            {
                // Xóa log loi
                HTKKFile.deleteLogErrorBigData();
                // This flag is never changed afterwards, so the method returns true whenever it
                // returns normally.
                bool isValid = true;
                // Validate_1 writes into levelWarning only through its own local variable. The
                // dictionary passed in is read but not updated.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Nếu File import quá lớn khi kiểm tra nếu có lỗi via crash, thòi phải kill ProgressIndicatorTest
                //Chỉ xử lý tấm tấm nếu có lỗi ở file, file đúng thì không xử lý gì cả
                if (!String.IsNullOrEmpty(HTKKFile.ErrorMessage) && (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500))
                {
                    // This clean-up runs only when HTKKFile.ErrorMessage is non-empty and at least
                    // one of the first three sheet 1 tables has more than 500 rows. Reading
                    // Tables[2] needs the sheet to have at least three tables. The call resumes
                    // the spread's layout, then ends every running process named
                    // ProgressIndicatorTest.
                    winFpSpread.ResumeLayout();
                    // Lỗi làm ProgressIndicatorTest chạy ngầm khi tờ khai lớn
                    Process[] process = Process.GetProcessesByName("ProgressIndicatorTest");
                    foreach (Process proc in process)
                    {
                        proc.Kill();
                    }
                }

                // Reached whether or not the clean-up ran, always with true.
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate cho tờ khai sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Only recolors the sheet 0 tab from the warning level; it checks no cells.
            try
            {
                int levelSheet0 = 0;
                // TryGetValue leaves 0 in the out variable when key 0 is missing, which gives the
                // white tab.
                levelWarning.TryGetValue(0, out levelSheet0);
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                // Level 2 maps to pink, level 1 to yellow, and any other value, 0 included, to
                // white.
                if (levelSheet0 == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelSheet0 == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate cho phụ lục
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validates sheet 1 in three steps. It clears old marks on every table row, finds
            // whether any row is chosen, then either marks every row for having no choice or
            // checks each chosen row, recoloring the tab at the end.
            try
            {
                FarPoint.Win.Spread.SheetView sViewPhuLuc = winFpSpread.Sheets[1];

                // When sheet info 1 is null, nothing is cleared or checked and the sheet 1 tab
                // keeps its current color.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    int levelSheet1 = 0;
                    // Starts from the level passed in for sheet 1, or 0 if none was passed. The
                    // checks below can only raise it to 2.
                    levelWarning.TryGetValue(1, out levelSheet1);

                    // These indices are 0-based because 1 is subtracted here, unlike in
                    // CellChange_1. So colIdColD here is column F, the same column CellChange_1
                    // calls colIdColE.
                    int colIdHoTen = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colIdMST = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colIdColD = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colIdColE = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int colIdColF = HTKKFile.ColumnLettersToIndex("H") - 1;
                    int colIdColG = HTKKFile.ColumnLettersToIndex("I") - 1;
                    HTKKCMCSheetInfo sheetInfo_PL = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> lstTable = sheetInfo_PL.Tables;

                    // Messages come from code "0047" and from text held in fixed sheet 1 cells, so
                    // editing those cells changes the messages shown.
                    string msgCheckMST = HTKKFile.GetMessage("0047");
                    string msgCheckPhuLuc1Cot3 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_21"));
                    string msgCheckPhuLuc1Cot4 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_22"));
                    string msgCheckPhuLuc1Cot6 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_24"));
                    string msgCheckPhuLuc1Cot8 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_26"));
                    string msgCheckPhuLuc1Cot9 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_27"));
                    string msgCheckChon1 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_50"));
                    string msgCheckColE = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_51"));
                    string msgCheckColF = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_52"));
                    string msgCheckColG = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_53"));
                    string msgCheckColH = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_54"));
                    string msgCheckColI = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_55"));
                    string msgCheckColM = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_56"));
                    string msgCheckColOr = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_79"));
                    string msgKhaiBungCotM = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_80"));
                    string msgKhaiBungCotM2026 = HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_81"));

                    /*
                    * Xóa hết validate ( chi tiêu 10 )
                    */
                    for (int i = 0; i < lstTable.Count; i++)
                    {
                        // DataLocationTemplateRowStart is 1-based; adding the row offset a and
                        // subtracting 1 gives the 0-based sheet row.
                        int rowStart_PL = lstTable[i].Location.DataLocationTemplateRowStart;
                        //Xóa hết validate
                        for (int a = 0; a < lstTable[i].RowsValues.Count; a++)
                        {
                            // Clears marks on the MST, name, F, G and H columns only. Column I,
                            // held in colIdColG, is not cleared here.
                            HTKKFile.RemoveValidate(sViewPhuLuc, rowStart_PL + a - 1, colIdMST, false);//mst
                            HTKKFile.RemoveValidate(sViewPhuLuc, rowStart_PL + a - 1, colIdHoTen, false);//ho ten
                            HTKKFile.RemoveValidate(sViewPhuLuc, rowStart_PL + a - 1, colIdColD, false);
                            HTKKFile.RemoveValidate(sViewPhuLuc, rowStart_PL + a - 1, colIdColE, false);
                            HTKKFile.RemoveValidate(sViewPhuLuc, rowStart_PL + a - 1, colIdColF, false);
                        }
                    }

                    /*
                    * Set Validate( chi tieu 10 )
                    */
                    //Validate khi check vao o and vi tri
                    int tableIndex = -1;
                    // Only the column of this id is used. The row is replaced by each table row in
                    // the loop below, so the first read serves only as an initial value.
                    int[] cellIdChon = GeneralFunctions.ArrayCellId("N_4");
                    string cellIdChonValue = sViewPhuLuc.Cells[cellIdChon[1], cellIdChon[0]].Text.Trim();
                    for (int i = 0; i < lstTable.Count; i++)
                    {
                        HTKKCMCRowInfo rowInfo = lstTable[i].RowsInfo;
                        int rowStart_PL = lstTable[i].Location.DataLocationTemplateRowStart - 1;
                        for (int j = 0; j < lstTable[i].RowsValues.Count; j++)
                        {
                            List<string> lstRowValue = lstTable[i].RowsValues[j].RowValue;
                            // A row counts as chosen when its trimmed text in that column is "1".
                            // Text such as "x" or "true" does not count.
                            cellIdChonValue = sViewPhuLuc.Cells[rowStart_PL + j, cellIdChon[0]].Text.Trim();
                            if (cellIdChonValue == "1")
                            {
                                // Stops at the first chosen row found. tableIndex is only tested
                                // against -1 below, so which table was found does not matter.
                                tableIndex = i;
                                break;
                            }
                        }

                        // Leaves the outer loop as soon as any table has a chosen row, so later
                        // tables are not scanned.
                        if (tableIndex >= 0)
                        {
                            break;
                        }
                    }


                    // Check loi o
                    if (tableIndex == -1)
                    {

                        // With no chosen row anywhere, every row of every table gets the no-choice
                        // message on its name cell and the level becomes 2. If every table has
                        // zero rows, nothing is marked and the level stays as passed in.
                        for (int i = 0; i < lstTable.Count; i++)
                        {

                            int rowStart_PL = lstTable[i].Location.DataLocationTemplateRowStart - 1;
                            for (int j = 0; j < lstTable[i].RowsValues.Count; j++)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdHoTen, msgCheckChon1, j + 1);
                                levelSheet1 = 2;
                            }

                        }
                    }
                    else
                    {

                        // At least one row is chosen, so each chosen row in every table is
                        // checked. Rows that are not chosen get no marks at all.
                        StringBuilder msg = new StringBuilder();
                        for (int i = 0; i < lstTable.Count; i++)
                        {
                            int rowStart_PL = lstTable[i].Location.DataLocationTemplateRowStart - 1;
                            HTKKCMCRowInfo rowInfo = lstTable[i].RowsInfo;
                            List<HTKKCMCRowValue> rowsValue = lstTable[i].RowsValues;

                            List<string> lstMst = new List<string>();
                            List<string> lstNam = new List<string>();
                            for (int j = 0; j < rowsValue.Count; j++)
                            {

                                List<string> lstRowValue = lstTable[i].RowsValues[j].RowValue;
                                cellIdChonValue = sViewPhuLuc.Cells[rowStart_PL + j, cellIdChon[0]].Text.Trim();
                                // Non-chosen rows are skipped here, but they still count in the
                                // duplicate MST check below.
                                if (cellIdChonValue == "1")
                                {

                                    // The name is not trimmed, so a name made only of spaces
                                    // passes the empty check. The MST is trimmed before it is
                                    // checked.
                                    string hoTen = sViewPhuLuc.Cells[rowStart_PL + j, colIdHoTen].Text;
                                    string mst = sViewPhuLuc.Cells[rowStart_PL + j, colIdMST].Text.Trim();
                                    double colD = System.Convert.ToDouble(sViewPhuLuc.Cells[rowStart_PL + j, colIdColD].Value);
                                    double colE = System.Convert.ToDouble(sViewPhuLuc.Cells[rowStart_PL + j, colIdColE].Value);
                                    double colF = System.Convert.ToDouble(sViewPhuLuc.Cells[rowStart_PL + j, colIdColF].Value);

                                    // A missing name marks the name cell with the E_25 message and
                                    // raises the level to 2.
                                    if (String.IsNullOrEmpty(hoTen))
                                    {
                                        msg.Append("Lỗi Họ tên tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdHoTen, HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_25")), j + 1);
                                        levelSheet1 = 2;
                                    }
                                    // An empty MST is marked with the E_25 message. The structure
                                    // and duplicate checks run only when an MST is present.
                                    if (String.IsNullOrEmpty(mst))
                                    {
                                        msg.Append("Lỗi thiếu MST và CMT tại dòng số " + ((j + 1).ToString() + "\n" + Environment.NewLine));
                                        HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdMST, HTKKFile.GetMessage(sViewPhuLuc, GeneralFunctions.ArrayCellId("E_25")), j + 1);
                                        levelSheet1 = 2;
                                    }
                                    else
                                    {
                                        // ValidateBase.CheckMaSoThueCCCD decides whether the
                                        // structure is valid. A failure is marked with message
                                        // "0047" and passes 0 instead of the row number to
                                        // SetNodeBackGroundPink.
                                        if (!ValidateBase.CheckMaSoThueCCCD(mst))
                                        {
                                            msg.Append("Lỗi sai cấu trúc tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                            HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdMST, msgCheckMST, 0);
                                            levelSheet1 = 2;
                                        }
                                        else
                                        {
                                            // Counts equal values at index 2 of the stored row
                                            // values, not the sheet text, within the same table
                                            // only. The row counts itself, so a count above 1
                                            // means a repeat. For example, stored values A, B, A
                                            // give a count of 2 for rows 1 and 3, and both are
                                            // marked.
                                            int countMST = rowsValue.Count(p => p.RowValue[2].Equals(rowsValue[j].RowValue[2]));
                                            if (countMST > 1)
                                            {
                                                msg.Append("Lỗi MST trùng nhau tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdMST, msgCheckColH, j + 1);
                                                levelSheet1 = 2;
                                            }
                                        }
                                    }
                                    // The third table always uses the older F/G rule, whatever the
                                    // period.
                                    if (i == 2)
                                    {
                                        // The older rule for F above 500000000: G must equal F.
                                        // For example, F 600000000 with G 600000000 passes, and G
                                        // 550000000 is marked with the E_79 message.
                                        if (colD > 500000000 && colD != colE) // || colD == colE do hop le khi khong co truong hop dieu chinh
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgCheckColOr, j + 1);
                                            levelSheet1 = 2;
                                        }
                                        else if (colD <= 500000000 && (colE != 0 && colE != colD)) // (colE > 0 || colE != colD) do hop le khi khong co truong hop dieu chinh
                                        {
                                            // For F at or below 500000000, G may be 0 or equal to
                                            // F. For example, F 300000000 passes with G 0 or G
                                            // 300000000, but G 200000000 is marked with the E_80
                                            // message.
                                            HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgKhaiBungCotM, j + 1);
                                            levelSheet1 = 2;
                                        }
                                    }
                                    else
                                    {
                                        //DOI CONDITION TU 1/3/2026  -- ban thao theo dung 285
                                        if (PeriodInfo.KieuKy == "M")
                                        {
                                            // For a monthly period that passes the threshold test,
                                            // the only F/G rule is that G must not exceed F. For
                                            // example, F 100 with G 150 is marked with the E_81
                                            // message, while G 100 or G 0 passes.
                                            if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 3) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2026)
                                            {
                                                if (colD < colE)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgKhaiBungCotM2026, j + 1);
                                                    levelSheet1 = 2;
                                                }
                                            }
                                            else
                                            {
                                                // A monthly period before the threshold gets the
                                                // same older rule as the third table.
                                                if (colD > 500000000 && colD != colE) // || colD == colE do hop le khi khong co truong hop dieu chinh
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgCheckColOr, j + 1);
                                                    levelSheet1 = 2;
                                                }
                                                else if (colD <= 500000000 && (colE != 0 && colE != colD)) // (colE > 0 || colE != colD) do hop le khi khong co truong hop dieu chinh
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgKhaiBungCotM, j + 1);
                                                    levelSheet1 = 2;
                                                }
                                            }
                                        }
                                        else if (PeriodInfo.KieuKy == "Q")
                                        {
                                            // The quarterly form of the threshold test picks
                                            // between the same two rules. A period kind other than
                                            // "M" or "Q" skips both branches, so F/G is not
                                            // checked in the first two tables.
                                            if ((PeriodInfo.Nam.Equals("2026") && ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) >= 2) || ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2026)
                                            {
                                                if (colD < colE)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgKhaiBungCotM2026, j + 1);
                                                    levelSheet1 = 2;
                                                }
                                            }
                                            else
                                            {
                                                if (colD > 500000000 && colD != colE) // || colD == colE do hop le khi khong co truong hop dieu chinh
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgCheckColOr, j + 1);
                                                    levelSheet1 = 2;
                                                }
                                                else if (colD <= 500000000 && (colE != 0 && colE != colD)) // (colE > 0 || colE != colD) do hop le khi khong co truong hop dieu chinh
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColE, msgKhaiBungCotM, j + 1);
                                                    levelSheet1 = 2;
                                                }
                                            }
                                        }
                                    }

                                    // A value of 0 in column F is marked with the E_51 message
                                    // after the F/G rule, in every table and every period. A null
                                    // cell counts as 0 here.
                                    if (colD == 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewPhuLuc, rowStart_PL + j, colIdColD, msgCheckColE, j + 1);
                                        levelSheet1 = 2;
                                    }
                                }
                            }
                        }
                    }
                    // Level 1 produces yellow only when it is passed in, because the checks above
                    // only set the level to 2.
                    if (levelSheet1 == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (levelSheet1 == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[1].BackColor = Color.White;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, such as a cell value that is not a number, is logged and then
                // rethrown.
                throw ex;
            }
        }

        /// <summary>
        /// Laays cac value cuar ky truowcs
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="dTKhai2"></param>
        /// <param name="headerInfo"></param>
        /// <param name="lstCellId"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            // Returns values for lstCellId read from an earlier period's saved file. The result is
            // an empty dictionary when no file applies.
            try
            {
                Dictionary<string, string> dicTrKyTruoc_Value = new Dictionary<string, string>();

                // Candidate file names come from GeneralFunctions, in the order that decides which
                // one wins when several match.
                List<string> lstPreperiodFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // The saved folder is a subfolder of HTKKConfig.DATAFILES named after the header's
                // mst.
                string subFolderMst = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;// cho phép người dùng đặt BAKTT Excel tại thư mục subfolder bên trong foder saved
                // Creating the DirectoryInfo does not need the folder to exist; Exists is checked
                // next. Values are read only when the folder exists, LoaiToKhai is "C" and at
                // least one candidate name was returned.
                DirectoryInfo hdir = new DirectoryInfo(subFolderMst);

                //MAP ChiTieu so voi KyTruoc: TO KHAI lOCAL sheet 0
                //MAP ChiTieu so voi KyTruoc: PHUC LUC 02 BANG (0,12)
                if (hdir.Exists && periodInfo.LoaiToKhai == "C" && lstPreperiodFileName.Count > 0)
                {

                    // GetFiles lists only the folder's top level, so files in deeper subfolders
                    // are never matched.
                    var fileInMyDirectory = hdir.GetFiles();//cho gọn code
                    if (fileInMyDirectory.Length > 0)
                    {
                        bool flag = false;
                        // kỳ trước tồn tại thì lấy dữ liệu kỳ trước
                        foreach (string fileName in lstPreperiodFileName)
                        {
                            foreach (FileInfo file in fileInMyDirectory)
                            {
                                // Matching is by substring. Any file whose name contains the
                                // candidate is taken, even one with extra text around it.
                                if (file.Name.Contains(fileName))
                                {
                                    // Replaces the result with the values GetValueInXml reads for
                                    // the requested ids from that file.
                                    dicTrKyTruoc_Value = GeneralFunctions.GetValueInXml(subFolderMst + "\\" + file.Name, lstCellId);
                                    flag = true;
                                    break;
                                }
                            }
                            // Leaves the outer loop after the first match, so a candidate earlier
                            // in the list wins over later ones, whatever order the files are
                            // listed in.
                            if (flag)
                            {
                                break;
                            }

                        }
                    }
                }
                // Still empty when no condition held or no file name matched.
                return dicTrKyTruoc_Value;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //Khóa chỉ tiêu : sheet0: local toKhai
        public void LockChiTieuToKhai(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo)
        {

            // 0: Tờ khai; 1: Phụ lục; 2:Phụ lục phần 2
            if (toKhaiInfo.SheetInfos[1] != null)
            {
                // When sheet info 1 exists, all fifteen target cells are locked and drawn in the
                // locked color, so their values come only from the formulas.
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

                // The color string is parsed again for each cell; the fifteen cells are the same
                // ones SetFormula writes.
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
                // With no sheet info 1, the same cells are unlocked and drawn in the unlock color
                // so the user can type into them. Their formulas are not removed here.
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

        private string fomulaColW = "R###+AD###";
        /// <summary>
        /// HTML color strings turned into colors by ColorTranslator.FromHtml wherever cells are
        /// locked or unlocked.
        /// </summary>
        private string MA_COLOR_LOCKED = "#e8f5ff";
        private string MA_COLOR_UNLOCK = "#FFFFFF";
        Dictionary<string, string> dicFomula = new Dictionary<string, string>();
        /// <summary>
        /// Tính lại công thức khi: Click button "Tính lại công thức"
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            #region sheet 0 - tờ khai
            // update Formula ở tờ lưu dưới local bản cập nhật mới nhất
            SetFormula(winFpSpread.Sheets[0]);
            // Locks or unlocks after writing the formulas, using whether sheet info 1 exists. The
            // method then returns true in every case.
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            #endregion
            return true;
        }

        /// <summary>
        /// Hàm xử lý sau khi import excel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Empty try block. After an Excel import, nothing further is done to the sheets.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

    }
}
