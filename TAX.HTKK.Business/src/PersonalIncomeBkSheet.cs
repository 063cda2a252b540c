/*
 * Drives a two-sheet FarPoint declaration grid. Sheet 0 holds twenty-two summary cells in column W
 * plus one optional row, and sheet 1 holds detail tables whose ticked rows are checked. Cell
 * positions come from "letter_number" id strings that GeneralFunctions.ArrayCellId turns into
 * [column, row] arrays. SetFormula, SetFormulaCotLuyKe and LockChiTieuToKhai all write to the same
 * W cells, so the order in which they are called decides which formula and lock state each cell
 * ends with. Validation clears old highlights, paints faulty detail cells pink and colours each
 * sheet tab from the highest warning level reached. Static helpers let a month-12 or quarter-4
 * period force every appendix selection on.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using Utilities.Control;

    /// <summary>
    /// Every instance addresses the same cells, because all cell ids and formula strings are
    /// static. The only instance state is the pair of colour strings, so any instance can be handed
    /// any spread and declaration objects.
    /// </summary>
    public class PersonalIncomeBkSheet
    {
        /// <summary>
        /// Only the button at row 11, column 1 does anything. Clicks on any other cell fall through
        /// silently. The indexes are compared exactly as the caller passes them.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 11 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_BK_XSBHDCMG_CNKD.xls");
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and then rethrown, so the caller
                // still sees it. Most catch blocks in this class follow the same pattern.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path that ends in a separator, so appending the bare
                // file name gives a full file path in the user's temp folder.
                string tmpPath = Path.GetTempPath() + sFileName;
                // The user opens a copy while the template stays untouched. Because overwrite is
                // true, a later click replaces the earlier copy. If that copy is still open in
                // another program, the copy throws and the catch below handles it.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tmpPath, true);
                // Starting a document path rather than an executable relies on shell execution to
                // open the file in the program registered for its extension.
                System.Diagnostics.Process.Start(tmpPath);
            }
            catch (Exception ex)
            {

                // Unlike the other handlers, this one does not rethrow. A missing template or a
                // failed launch ends in the message-0433 dialog, so ButtonClick_1's catch never
                // sees these errors.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                (new frmMessage("0433", "3", "", "Thông báo")).ShowDialog();
            }
        }

        public static bool LoadPhuLucSpread(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox,
             List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool bReturn = false;

            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                bReturn = false;
            }

            return bReturn;
        }


        /// <summary>
        /// Looks up five controls by name in the lists the caller supplies. The typed overload runs
        /// only when all five are found, so a form that lacks any of them skips the check without
        /// error.
        /// </summary>
        public static bool CheckThang12Quy4(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox,
             List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool bReturn = false;

            try
            {
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");
                // If any single lookup returns null, nothing is changed on the grid or on the
                // checkbox.
                if (chkChonPhuLucKeKhaiAll != null && mskMonth != null && chkTkhaiThang != null && chkTKQuy != null && cbbQuy != null)
                {
                    CheckThang12Quy4(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, mskMonth, chkTkhaiThang, chkTKQuy, cbbQuy);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Forces every appendix selection on for a twelfth month or a fourth quarter. In every
        /// other case it leaves the grid and the select-all checkbox exactly as they were.
        /// </summary>
        public static void CheckThang12Quy4(FpSpread axfpsPhuLuc, CheckBox chkChonPhuLucKeKhaiAll, MaskedTextBox mskMonth, CheckBox chkTkhaiThang,
            CheckBox chkTKQuy,
            ComboBox cbbQuy)
        {
            try
            {
                // The monthly test comes first, so when both period boxes are ticked, a month of
                // 12 decides and the quarter is never read. The month text is trimmed before
                // comparing, so " 12" matches but "012" does not.
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    // The shared helper sets every appendix value on, and then the select-all box
                    // is disabled so the user cannot clear it. This method only ever disables the
                    // box and never re-enables it.
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false;
                }
                else if (chkTKQuy.Checked && cbbQuy.SelectedItem != null && cbbQuy.SelectedItem.ToString() == "4")
                {
                    // The quarter branch is reached only when the month branch did not match. It
                    // requires a selected item whose text is exactly "4"; an empty selection skips
                    // it.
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

        // Cell Id

        private static int[] CellId_ct09
        {
            // Each CellId_ property parses its id string again on every read. Element [1] is used
            // as the row and element [0] as the column, matching SheetView.Cells[row, column].
            get { return GeneralFunctions.ArrayCellId(cellId_ct09); }
        }

        private static int[] CellId_ctDaKKTT18
        {
            // This is the only sheet-0 id outside column W. Only AutoBindData_0 touches it; the
            // lock and formula helpers leave it alone.
            get { return GeneralFunctions.ArrayCellId(cellId_ctDaKKTT18); }
        }

        private static int[] CellId_ct10
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct10); }
        }
        private static int[] CellId_ct11
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct11); }
        }
        private static int[] CellId_ct12
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct12); }
        }
        private static int[] CellId_ct13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct13); }
        }
        private static int[] CellId_ct14
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct14); }
        }
        private static int[] CellId_ct15
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct15); }
        }
        private static int[] CellId_ct16
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16); }
        }
        private static int[] CellId_ct17
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct17); }
        }
        private static int[] CellId_ct18
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct18); }
        }
        private static int[] CellId_ct19
        {
            // The ct19 and ct20 ids are written here as literals instead of fields. They still
            // name column W, at numbers 63 and 64, next to the other summary cells.
            get { return GeneralFunctions.ArrayCellId("W_63"); }
        }
        private static int[] CellId_ct20
        {
            get { return GeneralFunctions.ArrayCellId("W_64"); }
        }
        private static int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }
        private static int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }
        private static int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }
        private static int[] CellId_ct24
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24); }
        }
        private static int[] CellId_ct24_ps
        {
            // The two _ps ids sit in column R beside W_69 and W_70. Only CellChange_0 reads them.
            get { return GeneralFunctions.ArrayCellId(cellId_ct24_ps); }
        }
        private static int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25); }
        }
        private static int[] CellId_ct25_ps
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25_ps); }
        }
        private static int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26); }
        }
        private static int[] CellId_ct27
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct27); }
        }
        private static int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }
        private static int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }
        private static int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }


        /// <summary>
        /// The summary cells are locked first, and then the extra row is hidden. That row becomes
        /// editable and visible only when both period checks below pass, so in every other period
        /// it stays locked and hidden.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Lock chỉ tiêu của tờ khai
                LockChiTieuToKhai(sView, ToKhaiInfo);

                // The cell is locked, and both its row and the row beneath it are hidden. The two
                // rows are always shown or hidden together.
                sView.Cells[CellId_ctDaKKTT18[1], CellId_ctDaKKTT18[0]].Locked = true;
                sView.Rows[CellId_ctDaKKTT18[1]].Visible = false;
                sView.Rows[CellId_ctDaKKTT18[1] + 1].Visible = false;
                // Hien thi chi tieu khi la ky thang 07-08/2026
                if (PeriodInfo.KieuKy == "M")
                {
                    // The year is compared as exact text. The month goes through integer
                    // conversion before it is compared, and only two month values unhide the row.
                    if (PeriodInfo.Nam.Equals("2026") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 7 || ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 8))
                    {
                        // This reverses the three settings made just above, in the same cell and
                        // rows.
                        sView.Cells[CellId_ctDaKKTT18[1], CellId_ctDaKKTT18[0]].Locked = false;
                        sView.Rows[CellId_ctDaKKTT18[1]].Visible = true;
                        sView.Rows[CellId_ctDaKKTT18[1] + 1].Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        /// <summary>
        /// Points each of the twenty-two W cells at column AC on the row number in its id; for
        /// example, id W_51 gets formula AC51. CellChange_1 and UpdateFormula_1 call this before
        /// LockChiTieuToKhai. When that lock call takes its unlock branch, six of these formulas
        /// are overwritten again.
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
                // The ct19 and ct20 cells follow the same pattern as the rest, reading AC63 and
                // AC64.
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
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gives six W cells a rounded percentage of a neighbouring W cell, then locks and shades
        /// them. For example, with W52 = 2,000,000, ct11 becomes ROUND(2,000,000*5/100,0) =
        /// 100,000. LockChiTieuToKhai calls this last in its unlock branch, so these formulas
        /// replace the AC links that SetFormula wrote.
        /// </summary>
        private void SetFormulaCotLuyKe(SheetView sView)
        {
            try
            {
                // The formula reads W52, the same letters and number as the ct10 id, so ct11
                // follows whatever is entered in ct10.
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Formula = fomulaCt11_lk;
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].Locked = true;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Formula = fomulaCt17_lk;
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].Locked = true;
                // Here the rate is 10 percent. For example, W63 = 3,456,789 gives 345,678.9, which
                // rounds to 345,679.
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Formula = fomulaCt20_lk;
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].Locked = true;
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Formula = fomulaCt23_lk;
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Locked = true;
                // This one uses 2 percent of W73. The ct30 formula below uses 5 percent of W75.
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
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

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
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Re-applies the lock state on every edit of sheet 0, then adds a 1-percent formula beside
        /// either ct24 cell when that cell is the one edited.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Running this first also resets the six percentage formulas whenever sheet info 1 is
            // absent.
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            // The incoming indexes are shifted down by one before they are compared with the
            // zero-based ids. So an edit reported at (row id + 1, column id + 1) is the one that
            // matches.
            if (iCol - 1 == CellId_ct24_ps[0] && iRow - 1 == CellId_ct24_ps[1])
            {
                // R_70 receives its formula only after R_69 has been edited at least once. For
                // example, R69 = 1,234,567 gives 12,345.67, which rounds to 12,346.
                winFpSpread.Sheets[0].Cells[CellId_ct25_ps[1], CellId_ct25_ps[0]].Formula = fomulaCt25;
            }
            if (iCol - 1 == CellId_ct24[0] && iRow - 1 == CellId_ct24[1])
            {
                // ct25 is not among the six cells in SetFormulaCotLuyKe, so it gets its percentage
                // formula only through this edit. A later SetFormula call points it back at AC70.
                winFpSpread.Sheets[0].Cells[CellId_ct25[1], CellId_ct25[0]].Formula = fomulaCt25_lk;
            }
        }

        /// <summary>
        /// Any edit on the detail sheet recomputes sheet 0. The formulas are written first and the
        /// lock state second, so in the unlock branch the percentage formulas win.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int indexSheet = 1;
                SheetView sView = winFpSpread.Sheets[indexSheet];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[indexSheet];

                int idxColF = HTKKFile.ColumnLettersToIndex("F");
                int idxColG = HTKKFile.ColumnLettersToIndex("G");
                // This call must stay ahead of LockChiTieuToKhai; otherwise the AC links would
                // overwrite the six percentage formulas.
                SetFormula(winFpSpread.Sheets[0]);
                LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only the detail sheet is validated here; Validate_0 is not called.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The clear runs before Validate_1, so the log it deletes cannot hold entries
                // written during this pass.
                HTKKFile.deleteLogErrorBigData();
                bool isOkDuLieu = true;


                // Validate_1 marks cells and the tab colour in place. Any message it leaves behind
                // is read through HTKKFile.ErrorMessage below.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Because of short-circuiting, the row counts are read only when an error message
                // exists. The three tables are indexed directly, so a sheet with fewer than three
                // tables throws here and reaches the catch. For example, 501 rows in any one
                // table, together with a message, takes this branch.
                if (!String.IsNullOrEmpty(HTKKFile.ErrorMessage) &&
                     (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500 ||
                      ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500 ||
                      ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500))
                {
                    // The spread's layout is resumed, and every running process with that exact
                    // name is ended.
                    winFpSpread.ResumeLayout();
                    //clear ct progress
                    foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName("ProgressIndicatorTest"))
                    {
                        process.Kill();
                    }
                }
                return isOkDuLieu;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Colours only the first tab, from warning-level key 0.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelSheetTK = 0;
                // If key 0 is missing, TryGetValue leaves the level at 0, so the tab turns white.
                levelWarning.TryGetValue(0, out levelSheetTK);

                SheetView sView = winFpSpread.Sheets[0];
                // Level 2 gives pink and level 1 gives yellow. Any other value, including 3 or a
                // negative number, falls through to white.
                if (levelSheetTK == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelSheetTK == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// First removes earlier highlights from every stored detail row. It then checks only the
        /// ticked rows, or marks every row when nothing is ticked. Finally it colours the second
        /// tab from the resulting level.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                // With no sheet info at index 1 the whole body is skipped, and the tab colour
                // stays as it was.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    int levelSheet = 0;
                    // The starting level comes from the caller's dictionary. This method only ever
                    // raises it to 2, and the final value is not written back into the dictionary.
                    levelWarning.TryGetValue(1, out levelSheet);
                    // The letter-to-index result is reduced by one to get the zero-based column
                    // that Cells expects.
                    int idxColD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int idxColE = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int idxColF = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int idxColG = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int idxColH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    int idxColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int idxColJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> Tables = sheetInfo.Tables; // 3 ngành
                    string mst12Message = HTKKFile.GetMessage("0047");
                    // These messages are read once from fixed sheet cells, before any loop, and
                    // reused for every row.
                    string mstMessage = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                    string hoTenMessage = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                    string maTenMessage = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54"));
                    string wMessage_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81"));
                    string wMessage_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82"));
                    //Remove Pink trên cột yêu cầu validate
                    for (int i = 0; i < Tables.Count; i++)
                    {
                        int locationRowStartt = Tables[i].Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < Tables[i].RowsValues.Count; j++)
                        {
                            HTKKFile.RemoveValidate(sView, locationRowStartt + j - 1, idxColE, false);
                            HTKKFile.RemoveValidate(sView, locationRowStartt + j - 1, idxColD, false);
                            HTKKFile.RemoveValidate(sView, locationRowStartt + j - 1, idxColF, false);
                            HTKKFile.RemoveValidate(sView, locationRowStartt + j - 1, idxColG, false);

                            //Màu vàng cột J
                            if (i == 2)
                            {
                                HTKKFile.RemoveValidateBackGround(sView, locationRowStartt + j - 1, idxColI);
                                HTKKFile.RemoveValidateBackGround(sView, locationRowStartt + j - 1, idxColJ);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, locationRowStartt + j - 1, idxColI, false);
                                HTKKFile.RemoveValidate(sView, locationRowStartt + j - 1, idxColJ, false);
                            }
                        }
                    }

                    //lấy index bảng có dòng được đánh tích
                    int idxTable = -1;
                    // Only the column of this id is used: it is the tick column, read on each data
                    // row.
                    int[] wCellIdTable = GeneralFunctions.ArrayCellId("N_4");
                    string checkBox1_TableExist = sView.Cells[wCellIdTable[1], wCellIdTable[0]].Text.Trim();
                    for (int i = 0; i < Tables.Count; i++)
                    {
                        HTKKCMCRowInfo RowsInfo = Tables[i].RowsInfo;
                        int rowStart = Tables[i].Location.DataLocationTemplateRowStart - 1;
                        for (int j = 0; j < Tables[i].RowsValues.Count; j++)
                        {
                            List<string> rowsValue_1 = Tables[i].RowsValues[j].RowValue;
                            // A row counts as ticked only when its text trims to exactly "1".
                            string checkBox1 = sView.Cells[rowStart + j, wCellIdTable[0]].Text.Trim();
                            if (checkBox1 == "1")
                            {
                                idxTable = i;
                                // The break leaves the row loop. The check after this loop then
                                // leaves the table loop, so the search stops at the first ticked
                                // row in table order.
                                break;

                            }
                        }
                        // idxTable only tells "none ticked" apart from "some ticked". The branch
                        // below still scans every table.
                        if (idxTable >= 0) break;
                    }

                    //TH không có table tích
                    if (idxTable == -1)
                    {
                        // With nothing ticked, every stored row of every table gets column D
                        // painted pink and the level set to 2. For example, tables holding 2, 0
                        // and 3 rows mark five cells. If all the tables are empty, nothing is
                        // marked and the level is unchanged.
                        for (int i = 0; i < Tables.Count; i++)
                        {
                            int rowStart = Tables[i].Location.DataLocationTemplateRowStart - 1;
                            for (int j = 0; j < Tables[i].RowsValues.Count; j++)
                            {
                                // The last argument is j + 1, the row's one-based position within
                                // its own table, not its row on the sheet.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColD, mstMessage, j + 1);
                                levelSheet = 2;
                            }
                        }
                    }
                    else
                    {
                        // Only ticked rows are checked here; unticked rows keep the cleared state
                        // they got above.
                        int rowStart = 0;
                        StringBuilder sr = new StringBuilder();
                        for (int i = 0; i < Tables.Count; i++)
                        {
                            rowStart = Tables[i].Location.DataLocationTemplateRowStart - 1;
                            HTKKCMCRowInfo RowsInfo = Tables[i].RowsInfo;
                            List<HTKKCMCRowValue> rowsValue = Tables[i].RowsValues;
                            List<string> rowsValue_1 = new List<string>();
                            List<string> rowsValue_2 = new List<string>();

                            for (int j = 0; j < rowsValue.Count; j++)
                            {
                                List<string> rowsValue_3 = Tables[i].RowsValues[j].RowValue;
                                string checkBox1 = sView.Cells[rowStart + j, wCellIdTable[0]].Text.Trim();
                                if (checkBox1 == "1")
                                {
                                    // Column D is read untrimmed while E is trimmed, so a D cell
                                    // holding only spaces passes the emptiness test below.
                                    string col_D = sView.Cells[rowStart + j, idxColD].Text;
                                    string col_E = sView.Cells[rowStart + j, idxColE].Text.Trim();
                                    double col_F = Convert.ToDouble(sView.Cells[rowStart + j, idxColF].Value);
                                    double col_G = Convert.ToDouble(sView.Cells[rowStart + j, idxColG].Value);
                                    double col_H = Convert.ToDouble(sView.Cells[rowStart + j, idxColH].Value);
                                    double col_I = Convert.ToDouble(sView.Cells[rowStart + j, idxColI].Value);
                                    double col_J = Convert.ToDouble(sView.Cells[rowStart + j, idxColJ].Value);

                                    // A missing name and a missing id are each marked on their own
                                    // column, both using the message read from cell E_25.
                                    if (String.IsNullOrEmpty(col_D))
                                    {
                                        sr.Append("Lỗi Họ tên tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), j + 1);
                                        levelSheet = 2;
                                    }
                                    if (String.IsNullOrEmpty(col_E))
                                    {
                                        sr.Append("Lỗi thiếu Mã số thuế/Số định danh cá nhân tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColE, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), j + 1);
                                        levelSheet = 2;
                                    }

                                    if (!String.IsNullOrEmpty(col_E))
                                    {
                                        // An id is checked for structure first. Only an id that
                                        // passes moves on to the duplicate check, so a badly
                                        // formed id is never counted as a duplicate.
                                        if (!ValidateBase.CheckMaSoThueCCCD(col_E))
                                        {
                                            sr.Append("Lỗi sai cấu trúc tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                            // This mark uses message 0047 and passes 0 where the
                                            // other marks pass the row number.
                                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColE, mst12Message, 0);
                                            levelSheet = 2;
                                        }
                                        else
                                        {
                                            List<HTKKCMCRowValue> items = Tables[i].RowsValues;
                                            // Compares the third stored value of every row in the
                                            // same table, ticked or not, by exact string equality,
                                            // and the count includes the row itself. For example,
                                            // stored values A, B, A give counts 2, 1, 2, so rows 1
                                            // and 3 are flagged if ticked. The same id in two
                                            // different tables is not caught.
                                            int checkMST = items.Count(p => p.RowValue[2].Equals(rowsValue[j].RowValue[2]));
                                            if (checkMST > 1)
                                            {
                                                sr.Append("Lỗi MST trùng nhau tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColE, maTenMessage, j + 1);
                                                levelSheet = 2;
                                            }
                                        }

                                    }

                                    // G larger than F is marked on the G cell; for example, F =
                                    // 500 and G = 600.
                                    if (col_F < col_G)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColG, wMessage_2, j + 1);
                                        levelSheet = 2;
                                    }
                                    // A difference of 1,000,000,000 or more is also marked on G.
                                    // For example, F = 1,500,000,000 and G = 400,000,000 gives
                                    // 1,100,000,000. This check and the one above never both fire,
                                    // because F < G makes the difference negative.
                                    if (col_F - col_G >= 1000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColG, wMessage_3, j + 1);
                                        levelSheet = 2;
                                    }

                                    // The test is an exact comparison with zero, so an empty F
                                    // cell, which converts to 0, is marked too.
                                    if (col_F == 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxColF, hoTenMessage, j + 1);
                                        levelSheet = 2;
                                    }

                                }


                            }

                        }
                    }
                    // Same colour mapping as Validate_0, applied to the second tab from the level
                    // reached in this method.
                    if (levelSheet == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (levelSheet == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[1].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            try
            {
                Dictionary<string, string> preValue = new Dictionary<string, string>();
                List<string> ListFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string path = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo outputdirectory = new DirectoryInfo(path);
                if (outputdirectory.Exists && periodInfo.LoaiToKhai == "C" && ListFileName.Count > 0)
                {
                    FileInfo[] files = outputdirectory.GetFiles();
                    if (files.Length > 0)
                    {
                        bool flagCheck = false;
                        foreach (string filename in ListFileName)
                        {
                            foreach (FileInfo Info in files)
                            {
                                if (Info.Name.Contains(filename))
                                {
                                    preValue = GeneralFunctions.GetValueInXml(path + "\\" + Info.Name, lstCellId);
                                    flagCheck = true;
                                    break;
                                }
                            }
                            if (flagCheck)
                            {
                                break;
                            }
                        }

                    }
                }
                return preValue;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// When sheet info 1 exists, all twenty-two W cells are locked and shaded. Otherwise they
        /// are unlocked and whitened, and SetFormulaCotLuyKe then locks six of them again with
        /// percentage formulas.
        /// </summary>
        public void LockChiTieuToKhai(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo)
        {
            if (toKhaiInfo.SheetInfos[1] != null)
            {
                // None of these ids covers W_56, W_62, W_65 or W_71, so those cells are never
                // locked, shaded or given formulas by this class.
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

                //Tô màu lock
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_LOCKED);

            }
            else
            {
                // The unlocked state paired with white shading is what marks a cell as editable in
                // this branch.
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

                //Tô màu unlock        
                sView.Cells[CellId_ct09[1], CellId_ct09[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct10[1], CellId_ct10[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct11[1], CellId_ct11[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct12[1], CellId_ct12[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct13[1], CellId_ct13[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct14[1], CellId_ct14[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct15[1], CellId_ct15[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct16[1], CellId_ct16[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct17[1], CellId_ct17[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct18[1], CellId_ct18[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct19[1], CellId_ct19[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct20[1], CellId_ct20[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct21[1], CellId_ct21[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct22[1], CellId_ct22[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct23[1], CellId_ct23[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct24[1], CellId_ct24[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct25[1], CellId_ct25[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct27[1], CellId_ct27[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct28[1], CellId_ct28[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct29[1], CellId_ct29[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                sView.Cells[CellId_ct30[1], CellId_ct30[0]].BackColor = ColorTranslator.FromHtml(this.MA_COLOR_UNLOCK);
                // This must stay after the unlock loops; moving it earlier would let them unlock
                // and whiten the six percentage cells again.
                SetFormulaCotLuyKe(sView);
            }
        }

        #region Update Công thức cho từng tờ khai
        /// <summary>
        /// Runs the same formula-then-lock pair as CellChange_1 and always reports true.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            SetFormula(winFpSpread.Sheets[0]);
            LockChiTieuToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            return true;
        }

        #endregion

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Attribute

        /// <summary>
        /// Each id is a "letter_number" string that ArrayCellId turns into a [column, row] pair.
        /// </summary>
        private static string cellId_ct09 = "W_51";
        private static string cellId_ctDaKKTT18 = "C_17";
        private static string cellId_ct10 = "W_52";
        private static string cellId_ct11 = "W_53";
        private static string cellId_ct12 = "W_54";
        private static string cellId_ct13 = "W_55";
        /// <summary>
        /// The W numbers skip 56 here, and later 62, 65 and 71.
        /// </summary>
        private static string cellId_ct14 = "W_57";
        private static string cellId_ct15 = "W_58";
        private static string cellId_ct16 = "W_59";
        private static string cellId_ct17 = "W_60";
        private static string cellId_ct18 = "W_61";
        private static string cellId_ct21 = "W_66";
        private static string cellId_ct22 = "W_67";
        private static string cellId_ct23 = "W_68";
        private static string cellId_ct24 = "W_69";
        private static string cellId_ct24_ps = "R_69";
        private static string cellId_ct25 = "W_70";
        private static string cellId_ct25_ps = "R_70";
        private static string cellId_ct26 = "W_72";
        private static string cellId_ct27 = "W_73";
        private static string cellId_ct28 = "W_74";
        private static string cellId_ct29 = "W_75";
        private static string cellId_ct30 = "W_76";

        //attribute
        private string fomulaColW = "R###+AD###";

        /// <summary>
        /// Each formula is a bare reference to column AC at the same number as its W id, so
        /// SetFormula makes each W cell mirror the AC cell in its row.
        /// </summary>
        private static string fmlCt09 = "AC51";
        private static string fmlCt10 = "AC52";
        private static string fmlCt11 = "AC53";
        private static string fmlCt12 = "AC54";
        private static string fmlCt13 = "AC55";
        private static string fmlCt14 = "AC57";
        private static string fmlCt15 = "AC58";
        private static string fmlCt16 = "AC59";
        private static string fmlCt17 = "AC60";
        private static string fmlCt18 = "AC61";
        private static string fmlCt19 = "AC63";
        private static string fmlCt20 = "AC64";
        private static string fmlCt21 = "AC66";
        private static string fmlCt22 = "AC67";
        private static string fmlCt23 = "AC68";
        private static string fmlCt24 = "AC69";
        private static string fmlCt25 = "AC70";
        private static string fmlCt26 = "AC72";
        private static string fmlCt27 = "AC73";
        private static string fmlCt28 = "AC74";
        private static string fmlCt29 = "AC75";
        private static string fmlCt30 = "AC76";

        /// <summary>
        /// ROUND(..., 0) rounds to a whole number. The _lk formulas read W cells, while fomulaCt25
        /// reads the R69 cell next to them.
        /// </summary>
        private static string fomulaCt25 = "ROUND(R69*1/100,0)";
        private static string fomulaCt11_lk = "ROUND(W52*5/100,0)";
        private static string fomulaCt17_lk = "ROUND(W58*5/100,0)";
        private static string fomulaCt20_lk = "ROUND(W63*10/100,0)";
        private static string fomulaCt23_lk = "ROUND(W67*5/100,0)";
        private static string fomulaCt25_lk = "ROUND(W69*1/100,0)";
        private static string fomulaCt28_lk = "ROUND(W73*2/100,0)";
        private static string fomulaCt30_lk = "ROUND(W75*5/100,0)";
        /// <summary>
        /// HTML hex colour strings, parsed by ColorTranslator.FromHtml each time a cell is shaded.
        /// Unlike the ids and formulas, these are instance fields.
        /// </summary>
        private string MA_COLOR_LOCKED = "#e8f5ff";
        private string MA_COLOR_UNLOCK = "#FFFFFF";
        private Dictionary<string, string> dicFomula = new Dictionary<string, string>();
        #endregion
    }
}
