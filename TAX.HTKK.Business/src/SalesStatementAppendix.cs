/*
 * Drives two sheets of a spreadsheet form. On sheet 0, each column W cell adds the column R amount
 * of its row to the column AD amount. Sheet 1 holds three tables of detail rows. AutoBindData_0
 * has to run first: it fills the per-instance dicFomula map of W formulas and loads stored values,
 * found by GetPreperiodValue in a saved XML file, into column AD, and into W wherever W shows
 * zero. CellChange_0 later uses dicFomula to restore W formulas after column R edits, and
 * CellChange_1 re-points one total cell of sheet 1. isValidDuLieuTK runs Validate_0 and
 * Validate_1, which mark cells yellow or pink and color each sheet's tab, while the static
 * CheckThang12Quy4 overloads tick and lock the appendix selection for month 12 or quarter 4.
 */
using System;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Mixes static and instance state: the W and R cell ids, their properties and the
    /// CheckThang12Quy4 overloads are static and shared, while dicFomula and the AD ids belong to
    /// one instance. CellChange_0 therefore only sees formulas that AutoBindData_0 stored on the
    /// same instance.
    /// </summary>
    public class SalesStatementAppendix
    {
        /// <summary>
        /// Template for the column W formula of one sheet 0 row; AutoBindData_0 replaces every ###
        /// with the row number, so row 40 gives R40+AD40, the same text as fmlCt19.
        /// </summary>
        private string fomulaColW = "R###+AD###";

        /// <summary>
        /// Maps a W cell id such as W_40 to its formula R40+AD40. It is filled only while empty,
        /// inside AutoBindData_0, and read by CellChange_0; before AutoBindData_0 runs,
        /// CellChange_0 finds it empty and changes nothing.
        /// </summary>
        private Dictionary<string, string> dicFomula = new Dictionary<string, string>();

        #region Spread ở sheet 0

        // Ô mã chỉ tiêu kèm theo ở sheet ở sheet 0 và sheet 1
        // Thay thế xóa dòng
        private static string cellId_ct19 = "W_40";
        /// <summary>
        /// Like cellId_ct19 above, each id is column letters, an underscore and a one-based row
        /// number; AutoBindData_0 splits such ids at the underscore and subtracts 1 from row and
        /// column before indexing Cells. Rows 45, 51, 53, 55 and 56 are not in this set of 17, and
        /// the names skip ct30 and ct32.
        /// </summary>
        private static string cellId_ct20 = "W_41";
        private static string cellId_ct21 = "W_42";
        private static string cellId_ct22 = "W_43";
        private static string cellId_ct23 = "W_44";
        private static string cellId_ct24 = "W_46";
        private static string cellId_ct25 = "W_47";
        private static string cellId_ct26 = "W_48";
        private static string cellId_ct27 = "W_49";
        private static string cellId_ct28 = "W_50";
        private static string cellId_ct29 = "W_52";
        private static string cellId_ct31 = "W_54";
        private static string cellId_ct33 = "W_57";
        private static string cellId_ct34 = "W_58";
        private static string cellId_ct35 = "W_59";
        private static string cellId_ct36 = "W_60";
        private static string cellId_ct37 = "W_61";

        // Vị trí nhập dữ liệu ở sheet 0
        // Lũy kế trước (*)
        private string cellId_ppCt19 = "AD_40";
        /// <summary>
        /// AD ids for the same 17 rows as the W ids; AutoBindData_0 finds column AD by its own
        /// ColumnLettersToIndex("AD") lookup rather than through these fields.
        /// </summary>
        private string cellId_ppCt20 = "AD_41";
        private string cellId_ppCt21 = "AD_42";
        private string cellId_ppCt22 = "AD_43";
        private string cellId_ppCt23 = "AD_44";
        private string cellId_ppCt24 = "AD_46";
        private string cellId_ppCt25 = "AD_47";
        private string cellId_ppCt26 = "AD_48";
        private string cellId_ppCt27 = "AD_49";
        private string cellId_ppCt28 = "AD_50";
        private string cellId_ppCt29 = "AD_52";
        private string cellId_ppCt31 = "AD_54";
        private string cellId_ppCt33 = "AD_57";
        private string cellId_ppCt34 = "AD_58";
        private string cellId_ppCt35 = "AD_59";
        private string cellId_ppCt36 = "AD_60";
        private string cellId_ppCt37 = "AD_61";

        // Cột tiền ở sheet 0
        // Lũy kế tiến ở trước
        private static string cellId_ct19ps = "R_40";
        /// <summary>
        /// R ids for the same 17 rows; column R is the left operand of every W formula, and
        /// CellChange_0 reacts only to edits in this column.
        /// </summary>
        private static string cellId_ct20ps = "R_41";
        private static string cellId_ct21ps = "R_42";
        private static string cellId_ct22ps = "R_43";
        private static string cellId_ct23ps = "R_44";
        private static string cellId_ct24ps = "R_46";
        private static string cellId_ct25ps = "R_47";
        private static string cellId_ct26ps = "R_48";
        private static string cellId_ct27ps = "R_49";
        private static string cellId_ct28ps = "R_50";
        private static string cellId_ct29ps = "R_52";
        private static string cellId_ct31ps = "R_54";
        private static string cellId_ct33ps = "R_57";
        private static string cellId_ct34ps = "R_58";
        private static string cellId_ct35ps = "R_59";
        private static string cellId_ct36ps = "R_60";
        private static string cellId_ct37ps = "R_61";

        // Cộng tất cả tại cột tiền ở sheet 0
        // 15 Tải chi tiết ở mục 2.3 lũy kế trước + mục 2.3
        private static string fmlCt19 = "R40+AD40";

        // 15.1 Trong đó Lũy kế trước + mục 2.4
        private static string fmlCt20 = "R41+AD41";

        // 16 Lũy kế trước + mục 3.5
        private static string fmlCt21 = "R42+AD42";

        // 16.1 Trong đó Lũy kế trước + mục 3.6
        private static string fmlCt22 = "R43+AD43";

        // 17 Lũy kế trước + mục 4.6
        private static string fmlCt23 = "R44+AD44";

        // 19 Lũy kế trước + mục 2.8
        private static string fmlCt24 = "R46+AD46";

        // 19.1 Trong đó Lũy kế trước + mục 2.9
        private static string fmlCt25 = "R47+AD47";

        // 20 Lũy kế trước + mục 3.10
        private static string fmlCt26 = "R48+AD48";

        // 20.1 Trong đó Lũy kế trước + mục 3.11
        private static string fmlCt27 = "R49+AD49";

        // 21 Lũy kế trước + mục 4.11
        private static string fmlCt28 = "R50+AD50";

        // 23 TNTT được miễn thuế Lũy kế trước + mục 23
        private static string fmlCt29 = "R52+AD52";

        //Số thuế nộp bổ sung về thu nhập từ kinh doanh của các năm trước Lũy kế trước + mục 25
        private static string fmlCt31 = "R54+AD54";

        // 25 Lũy kế trước + mục 5.9
        private static string fmlCt33 = "R57+AD57";

        // 25.1 Trong đó Lũy kế trước + mục 5.10
        private static string fmlCt34 = "R58+AD58";

        // 26 Lũy kế trước + mục 6.10
        private static string fmlCt35 = "R59+AD59";

        // 26.1 Trong đó Lũy kế trước + mục 6.11
        private static string fmlCt36 = "R60+AD60";

        // 27 Lũy kế trước + mục 7.15
        private static string fmlCt37 = "R61+AD61";

        // Mã chỉ tiêu cho cột thành tiền mặc định
        private static int[] CellId_ct19
        {
            // Each getter parses its id string again on every read through
            // GeneralFunctions.ArrayCellId; callers use element 1 as the row and element 0 as the
            // column when indexing Cells, with no further offset.
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct19);
            }
        }

        /// <summary>
        /// Instance property, unlike the static W ones, because its backing AD string is an
        /// instance field.
        /// </summary>
        private int[] CellId_ppCt19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt19);
            }
        }

        private static int[] CellId_ct20
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20);
            }
        }

        private int[] CellId_ppCt20
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt20);
            }
        }

        private static int[] CellId_ct21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21);
            }
        }

        private int[] CellId_ppCt21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt21);
            }
        }

        private static int[] CellId_ct22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22);
            }
        }

        private int[] CellId_ppCt22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt22);
            }
        }

        private static int[] CellId_ct23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23);
            }
        }

        private int[] CellId_ppCt23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt23);
            }
        }

        private static int[] CellId_ct24
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24);
            }
        }

        private int[] CellId_ppCt24
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt24);
            }
        }

        private static int[] CellId_ct25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25);
            }
        }

        private int[] CellId_ppCt25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt25);
            }
        }

        private static int[] CellId_ct26
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct26);
            }
        }

        private int[] CellId_ppCt26
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt26);
            }
        }

        private static int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct27);
            }
        }

        private int[] CellId_ppCt27
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt27);
            }
        }

        private static int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct28);
            }
        }

        private int[] CellId_ppCt28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt28);
            }
        }

        private static int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct29);
            }
        }

        private int[] CellId_ppCt29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt29);
            }
        }

        /// <summary>
        /// Row 53 comes from a literal here rather than a field, so it is not in the list
        /// AutoBindData_0 loads, not among the cells SetFormula and ResetFormula touch, and not
        /// compared by Validate_0.
        /// </summary>
        private static int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("W_53");
            }
        }

        private static int[] CellId_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct31);
            }
        }

        private int[] CellId_ppCt31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt31);
            }
        }

        private static int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct33);
            }
        }

        private int[] CellId_ppCt33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt33);
            }
        }

        private static int[] CellId_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct34);
            }
        }

        private int[] CellId_ppCt34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt34);
            }
        }

        private static int[] CellId_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct35);
            }
        }

        private int[] CellId_ppCt35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt35);
            }
        }

        private static int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct36);
            }
        }

        private int[] CellId_ppCt36
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt36);
            }
        }

        private static int[] CellId_ct37
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct37);
            }
        }

        private int[] CellId_ppCt37
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ppCt37);
            }
        }

        // Mã chỉ tiêu cho cột thành tiền ở phụ lục
        private static int[] CellId_ct19ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct19ps);
            }
        }

        private static int[] CellId_ct20ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20ps);
            }
        }

        private static int[] CellId_ct21ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21ps);
            }
        }

        private static int[] CellId_ct22ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22ps);
            }
        }

        private static int[] CellId_ct23ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23ps);
            }
        }

        private static int[] CellId_ct24ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24ps);
            }
        }

        private static int[] CellId_ct25ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25ps);
            }
        }

        private static int[] CellId_ct26ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct26ps);
            }
        }

        private static int[] CellId_ct27ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct27ps);
            }
        }

        private static int[] CellId_ct28ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct28ps);
            }
        }

        private static int[] CellId_ct29ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct29ps);
            }
        }

        /// <summary>
        /// Column R counterpart of CellId_ct30, also built from a literal, so row 53 stays outside
        /// the field-based sets.
        /// </summary>
        private static int[] CellId_ct30ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId("R_53");
            }
        }

        private static int[] CellId_ct31ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct31ps);
            }
        }

        private static int[] CellId_ct33ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct33ps);
            }
        }

        private static int[] CellId_ct34ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct34ps);
            }
        }

        private static int[] CellId_ct35ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct35ps);
            }
        }

        private static int[] CellId_ct36ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct36ps);
            }
        }

        private static int[] CellId_ct37ps
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct37ps);
            }
        }

        #endregion

        #region HTKKForm

        /// <summary>
        /// Opens the bundled Excel list only for a click at row 3, column 1; any other position
        /// does nothing, and the spread and info parameters are not read. ShowBangKe catches its
        /// own errors, so a failed copy or launch never reaches this catch.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 3 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_XSBHDC.xls");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and then passed on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Copies the named workbook from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the user's temp folder and opens the copy with Process.Start, which hands it to the
        /// program the system associates with the file type. The template itself is never opened,
        /// so whatever the user changes stays in the temp copy.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath returns a path that already ends with a directory separator, so
                // plain concatenation gives a full file path.
                string toPath = Path.GetTempPath() + sFileName;
                // The final true lets the copy replace a file of the same name left by an earlier
                // click; without it a second click would make File.Copy throw and show the error
                // dialog instead.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES
                  + "\\" + "excel" + "\\" + sFileName, toPath, true);
                Process.Start(toPath);
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in a modal message box, not rethrown, so a missing
                // template or a failed launch does not propagate to ButtonClick_1.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage msg = new frmMessage("0433", "3", "", "Thông báo");
                msg.ShowDialog();
            }
        }
        #endregion

        /// <summary>
        /// Entry point for loading the appendix selection; it only delegates to CheckThang12Quy4.
        /// result starts false and is only ever set false again, so the return value is false on
        /// every path and carries no success signal; exceptions are logged and swallowed here.
        /// </summary>
        public static bool LoadPhuLucSpread(FarPoint.Win.Spread.FpSpread axfpsPhuLuc
                    , List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox
                    , List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool result = false;
            try
            {
                CheckThang12Quy4(axfpsPhuLuc, listCheckBox, listMaskedTextBox, listCombobox, listRadioButton);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Looks up five controls by name in the given lists and hands them to the other overload;
        /// the radio button list is not searched. Like LoadPhuLucSpread it returns false in every
        /// case.
        /// </summary>
        public static bool CheckThang12Quy4(FarPoint.Win.Spread.FpSpread axfpsPhuLuc
                        , List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox
                        , List<ComboBox> listCombobox, List<RadioButton> listRadioButton)
        {
            bool result = false;
            try
            {
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");

                // All five controls are required because the overload below dereferences each of
                // them without a null test; if any name is missing the check is skipped silently.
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
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Selects every appendix row and disables the select-all box when the monthly box is
        /// checked with month text 12, or otherwise when the quarterly box is checked with quarter
        /// item 4. For any other period it changes nothing, and it never re-enables the box, so a
        /// box disabled by an earlier call stays disabled here.
        /// </summary>
        public static void CheckThang12Quy4(FarPoint.Win.Spread.FpSpread axfpsPhuLuc
                        , CheckBox chkChonPhuLucKeKhaiAll, MaskedTextBox mskMonth
                        , CheckBox chkTkhaiThang, CheckBox chkTKQuy, ComboBox cbbQuy)
        {
            try
            {
                //kiểm tra nếu kỳ tính thuế hiện tại là tháng 12 hoặc quý 4,
                //thì tích chọn tất cả các phụ lục bắt buộc kê khai (có containt KNKT thì kê khai)
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    // Passing true to axfpsPhuLucSetAllValues selects all rows; the select-all box
                    // is then disabled so the user cannot clear the selection for this period.
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false;

                }
                else if (chkTKQuy.Checked && cbbQuy.SelectedItem != null && cbbQuy.SelectedItem.ToString() == "4")
                {
                    // Reached only when the month test fails; the quarter test compares the
                    // selected item's ToString with 4 exactly, without trimming, unlike the month
                    // text above.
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

        #region HTKKForm

        /// <summary>
        /// Prepares sheet 0 when the form is bound: it fills dicFomula once, then asks
        /// GetPreperiodValue for the 17 listed W values stored in a saved file and copies each one
        /// into column AD of its row, and into W where W currently shows zero. HeaderInfo supplies
        /// the MST folder, and PeriodInfo.LoaiToKhai must be C for anything to load; TTinChung is
        /// not read.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Lấy dữ liệu lũy kế của kỳ trước
                List<string> lstCellId = new List<string>()
                {
                cellId_ct19
                ,cellId_ct20
                ,cellId_ct21
                ,cellId_ct22
                ,cellId_ct23
                ,cellId_ct24
                ,cellId_ct25
                ,cellId_ct26
                ,cellId_ct27
                ,cellId_ct28
                ,cellId_ct29
                ,cellId_ct31
                ,cellId_ct33
                ,cellId_ct34
                ,cellId_ct35
                ,cellId_ct36
                ,cellId_ct37
                };
                // dicFomula is filled only on the first call per instance; later calls skip this
                // loop, so static cells changed after that are not picked up.
                if (dicFomula.Count == 0)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    List<HTKKCMCCellInfo> staticCells = sheetInfo.StaticCells;
                    // Each static cell of sheet 0 in column W adds an entry keyed W_<row> whose
                    // formula is fomulaColW with ### replaced by the row, so a W cell on row 46
                    // gives W_46 mapped to R46+AD46. RowIndex and ColIndex are one-based, matching
                    // ColumnLettersToIndex and ids such as cellId_ct19; cells in other columns are
                    // ignored.
                    for (int i = 0; i < staticCells.Count; i++)
                    {
                        if (!this.dicFomula.ContainsKey(staticCells[i].CellTemplate.RowIndex.ToString())
                            && staticCells[i].CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex("W"))
                            this.dicFomula.Add("W_" + staticCells[i].CellTemplate.RowIndex.ToString(), fomulaColW.Replace("###", staticCells[i].CellTemplate.RowIndex.ToString()));
                    }
                }

                // Returns an empty dictionary unless LoaiToKhai is C and a matching saved file
                // exists; in that case the loop below does nothing and the sheet keeps its
                // template values.
                Dictionary<string, string> dicPrePeriodValue = this.GetPreperiodValue(PeriodInfo, ToKhaiInfo, HeaderInfo, lstCellId);

                if (dicPrePeriodValue.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in dicPrePeriodValue)
                    {
                        // Keys are expected as letters_row, for example W_44; a key that does not
                        // split into exactly two parts is skipped.
                        string[] info = item.Key.ToString().Split('_');
                        if (info.Length == 2)
                        {
                            int idxRow = ConvertHelpers.ConvertToInt(info[1], 0);
                            int idxCol = HTKKFile.ColumnLettersToIndex(info[0]);
                            int idxColCurr = HTKKFile.ColumnLettersToIndex("AD");
                            // Worked example: for W_44 with stored value 2500, idxRow is 44 and
                            // idxCol is column W. If W44 shows 0, its formula is cleared and 2500
                            // is written into W44; AD44 receives 2500 in every case. A W cell
                            // already showing a nonzero amount keeps its formula, which then adds
                            // AD44 to R44.
                            if (ConvertHelpers.ConvertToDouble1(sView.Cells[idxRow - 1, idxCol - 1].Text) == 0)
                            {
                                // Clearing the formula first makes the written value stand on its
                                // own instead of the R+AD sum; CellChange_0 puts the formula back
                                // when a column R cell in the same row group is edited.
                                sView.Cells[idxRow - 1, idxCol - 1].Formula = "";
                                sView.Cells[idxRow - 1, idxCol - 1].Value = item.Value;
                            }
                            // Column AD is written for every loaded key, whether or not W kept its
                            // formula.
                            sView.Cells[idxRow - 1, idxColCurr - 1].Value = item.Value;
                        }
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
        /// Writes the fixed sum formulas fmlCt19 to fmlCt37 into the 17 W cells of sheet 0, each
        /// adding that row's R and AD cells; index 1 of each id array is the row and index 0 the
        /// column. Rows 45, 51, 53, 55 and 56 are left alone.
        /// </summary>
        private void SetFormula(FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                //Ô tính tổng  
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
                sView.Cells[CellId_ct31[1], CellId_ct31[0]].Formula = fmlCt31;
                sView.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = fmlCt33;
                sView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = fmlCt34;
                sView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = fmlCt35;
                sView.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = fmlCt36;
                sView.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = fmlCt37;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Calls ResetFormula on exactly the 17 W cells that SetFormula fills; both lists must be
        /// kept in step when a row is added or moved.
        /// </summary>
        private void ResetFormula(FarPoint.Win.Spread.SheetView sViewTK)
        {
            try
            {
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
                sViewTK.Cells[CellId_ct31[1], CellId_ct31[0]].ResetFormula();
                sViewTK.Cells[CellId_ct33[1], CellId_ct33[0]].ResetFormula();
                sViewTK.Cells[CellId_ct34[1], CellId_ct34[0]].ResetFormula();
                sViewTK.Cells[CellId_ct35[1], CellId_ct35[0]].ResetFormula();
                sViewTK.Cells[CellId_ct36[1], CellId_ct36[0]].ResetFormula();
                sViewTK.Cells[CellId_ct37[1], CellId_ct37[0]].ResetFormula();

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0 and acts only when the edited column is R. It walks dicFomula
        /// and writes the R+AD formula back into W cells that AutoBindData_0 may have turned into
        /// plain values, but only for rows in the same group as the edited row (39-44, 45-50, 51-55
        /// or 56-62) and only when the W cell is unlocked. If dicFomula is still empty, because
        /// AutoBindData_0 has not run on this instance, nothing happens.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[0];
                int idxCol = HTKKFile.ColumnLettersToIndex("W");

                // iCol is compared with ColumnLettersToIndex("R") without the -1 used for Cells
                // indexes, so the caller passes one-based column numbers; iRow is compared with
                // one-based dicFomula rows below in the same way.
                if (HTKKFile.ColumnLettersToIndex("R") == iCol)
                {
                    // Accumulates the R-column formulas of the entries visited so far, each
                    // prefixed with a semicolon, so the test below can ask whether any of them
                    // mentions the edited row.
                    string fomula = "";
                    if (dicFomula.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in dicFomula)
                        {
                            string[] cell = item.Key.Split('_');
                            string sfomula = item.Value;
                            int row = ConvertHelpers.ConvertToInt(cell[1], 0);
                            int col = HTKKFile.ColumnLettersToIndex(cell[0]);
                            // Reads the R cell of the entry's own row; a non-empty formula there
                            // means that R amount is computed from other cells.
                            string sformulaStaticSheet0 = sheetView1.Cells[row - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula;

                            if (!HTKKFormater.isNullString(sformulaStaticSheet0))
                                fomula = fomula + ";" + sformulaStaticSheet0;
                            // An entry qualifies when its W formula is known and either its R cell
                            // has no formula and it is the edited row itself, or its R cell has a
                            // formula and the accumulated text, including this row's own R
                            // formula, contains the edited row number. Example: editing R41
                            // qualifies W_41 by the first rule; a later row whose R formula were
                            // R40+R41 would qualify by the second because the text contains 41.
                            // The match is a plain substring search.
                            if (!HTKKFormater.isNullString(sfomula) && (!HTKKFormater.isNullString(sformulaStaticSheet0) || row == iRow) && (HTKKFormater.isNullString(sformulaStaticSheet0) || fomula.IndexOf(iRow.ToString()) != -1) )
                            {

                                // Each band requires the edited row and the entry's row to fall in
                                // the same range, so an edit in one group never rewrites W cells
                                // of another; with iRow 47, entry row 49 can be restored but entry
                                // row 44 cannot.
                                if (iRow >= 39 && iRow <= 44)//Day 1
                                {
                                    if (row >= 39 && row <= 44)
                                    {
                                        // Only unlocked W cells get the formula; locked ones keep
                                        // whatever they hold.
                                        if (!sheetView1.Cells[row - 1, col - 1].Locked)
                                            sheetView1.Cells[row - 1, col - 1].Formula = sfomula;
                                    }
                                }

                                if (iRow >= 45 && iRow <= 50)//Day 2
                                {
                                    if (row >= 45 && row <= 50)
                                    {
                                        if (!sheetView1.Cells[row - 1, col - 1].Locked)
                                            sheetView1.Cells[row - 1, col - 1].Formula = sfomula;
                                    }
                                }

                                if (iRow >= 51 && iRow <= 55)//Day 3
                                {
                                    if (row >= 51 && row <= 55)
                                    {
                                        if (!sheetView1.Cells[row - 1, col - 1].Locked)
                                            sheetView1.Cells[row - 1, col - 1].Formula = sfomula;
                                    }
                                }

                                if (iRow >= 56 && iRow <= 62)//Day 4
                                {
                                    if (row >= 56 && row <= 62)
                                    {
                                        if (!sheetView1.Cells[row - 1, col - 1].Locked)
                                            sheetView1.Cells[row - 1, col - 1].Formula = sfomula;
                                    }
                                }
                                // This reset runs only when row 44 or 50 itself qualified above;
                                // it keeps R formulas of an earlier group from making rows of a
                                // later group match. No reset happens after row 55, so rows 51 to
                                // 62 share one accumulation.
                                if (row == 44 || row == 50)
                                    fomula = "";
                            }
                        }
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
        /// Handles an edit on sheet 1 by giving one static total cell the formula M&lt;its own
        /// row&gt;. That cell is ct27 of BanHangDC when column H is edited at or below table 2's
        /// first data row, otherwise ct22 of BaoHiem when column H is edited at or below table 1's
        /// first data row, and ct17 of XoSo for every other edit, in any column.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[1];
                int H = HTKKFile.ColumnLettersToIndex("H");
                // Table 2 is tested first, so a row past both starts goes to ct27; the branches
                // assume table 2 begins below table 1, and the start rows are one-based like iRow.
                if (H == (int)iCol && iRow >= ToKhaiInfo.SheetInfos[1].Tables[2].Location.DataLocationTemplateRowStart)
                {
                    // List.Find returns null when no static cell has this path, and the next line
                    // then throws; the exception is logged and rethrown.
                    HTKKCMCCellInfo cellInfo = ToKhaiInfo.SheetInfos[1].StaticCells.Find(cell => cell.Path.Equals("PLuc_01_1_BK_XSBHDC/BanHangDC/ct27"));
                    // RowIndex and ColIndex are one-based, hence the -1 for Cells, while the
                    // formula text reuses the one-based row: a ct27 cell on row 35 gets M35.
                    sheetView1.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Formula = "M" + cellInfo.CellTemplate.RowIndex;
                }
                else if (H == (int)iCol && iRow >= ToKhaiInfo.SheetInfos[1].Tables[1].Location.DataLocationTemplateRowStart)
                {
                    HTKKCMCCellInfo cellInfo = ToKhaiInfo.SheetInfos[1].StaticCells.Find(cell => cell.Path.Equals("PLuc_01_1_BK_XSBHDC/BaoHiem/ct22"));
                    sheetView1.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Formula = "M" + cellInfo.CellTemplate.RowIndex;
                }
                else
                {
                    HTKKCMCCellInfo cellInfo = ToKhaiInfo.SheetInfos[1].StaticCells.Find(cell => cell.Path.Equals("PLuc_01_1_BK_XSBHDC/XoSo/ct17"));
                    sheetView1.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Formula = "M" + cellInfo.CellTemplate.RowIndex;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs both sheet validations and returns true whenever nothing throws; problems are
        /// reported through cell marks, tab colors and HTKKFile, not through the return value. The
        /// validators only read levelWarning and never write to it, so the caller's dictionary
        /// keeps its incoming levels.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                                                Dictionary<int, int> levelWarning)
        {
            try
            {
                // Runs before the validators so that log starts empty for this pass.
                HTKKFile.deleteLogErrorBigData();
                bool valid = true;
                // Sheet 0 is validated before sheet 1, and each validator colors only its own tab.
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // When HTKKFile.ErrorMessage is non-empty and any of the three sheet 1 tables has
                // more than 500 rows, the spread's layout is resumed and every process named
                // ProgressIndicatorTest is ended; otherwise nothing extra happens.
                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage))
                {
                    // Example: tables of 300, 501 and 10 rows enter this branch; 500, 500 and 500
                    // do not, because each test is strictly greater than 500.
                    if (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500)
                    {
                        winFpSpread.ResumeLayout();
                        Process[] procList;
                        // GetProcessesByName matches the process name without its extension and
                        // returns an empty array when none is running, so the loop then does
                        // nothing.
                        procList = Process.GetProcessesByName("ProgressIndicatorTest");
                        for (int i = 0; i < procList.Length; i++)
                        {
                            Process p;
                            p = procList[i];
                            p.Kill();
                        }
                    }
                }
                return valid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Compares the W amount with the AC cell of the same row for 15 of the 17 listed sheet 0
        /// rows. A mismatch marks the W cell yellow with a message fetched through
        /// HTKKFile.GetMessage from an E cell, E31 for row 40 up to E45 for row 61, and lifts the
        /// level from 0 to 1. A match, or any mismatch when LoaiToKhai is B, removes the mark.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue leaves 0 when the caller has no entry for sheet 0; this method never
                // sets 2 itself, so the tab turns pink only when the caller passed 2.
                int levelErrorSheet0 = 0;
                levelWarning.TryGetValue(0, out levelErrorSheet0);
                SheetView sViewTK = winFpSpread.Sheets[0];

                // Every comparison depends on the info for sheet 1 being present; when it is null
                // no cell is checked and the tab is colored from the incoming level alone.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Worked example: W40 = 1,000,000 and AC40 = 950,000 with LoaiToKhai C differ,
                    // so W40 turns yellow and a level of 0 becomes 1; with LoaiToKhai B the same
                    // pair only clears the mark.
                    double value2_ct19 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct19[1], CellId_ct19[0]].Value);
                    int[] cellId_ct19ps = GeneralFunctions.ArrayCellId("AC_40");
                    double value1_ct19 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct19ps[1], cellId_ct19ps[0]].Value);
                    // The double comparison is exact, so the amounts must match to the unit; the B
                    // test suppresses every warning of this method, not only this row's.
                    if (value2_ct19 != value1_ct19 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct19[1], CellId_ct19[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_31"))
                        );
                        // Only lifts 0 to 1; a 2 passed in by the caller stays 2.
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct19[1], CellId_ct19[0]);

                    double value2_ct20 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct20[1], CellId_ct20[0]].Value);
                    int[] cellId_ct20ps = GeneralFunctions.ArrayCellId("AC_41");
                    double value1_ct20 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct20ps[1], cellId_ct20ps[0]].Value);
                    if (value2_ct20 != value1_ct20 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct20[1], CellId_ct20[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_32"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20[1], CellId_ct20[0]);

                    double value2_ct21 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                    int[] cellId_ct21ps = GeneralFunctions.ArrayCellId("AC_42");
                    double value1_ct21 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct21ps[1], cellId_ct21ps[0]].Value);
                    if (value2_ct21 != value1_ct21 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct21[1], CellId_ct21[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_33"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct21[1], CellId_ct21[0]);

                    double value2_ct22 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct22[1], CellId_ct22[0]].Value);
                    int[] cellId_ct22ps = GeneralFunctions.ArrayCellId("AC_43");
                    double value1_ct22 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct22ps[1], cellId_ct22ps[0]].Value);
                    if (value2_ct22 != value1_ct22 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct22[1], CellId_ct22[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_34"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct22[1], CellId_ct22[0]);

                    double value2_ct23 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct23[1], CellId_ct23[0]].Value);
                    int[] cellId_ct23ps = GeneralFunctions.ArrayCellId("AC_44");
                    double value1_ct23 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct23ps[1], cellId_ct23ps[0]].Value);
                    if (value2_ct23 != value1_ct23 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct23[1], CellId_ct23[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_35"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct23[1], CellId_ct23[0]);

                    double value2_ct24 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct24[1], CellId_ct24[0]].Value);
                    int[] cellId_ct24ps = GeneralFunctions.ArrayCellId("AC_46");
                    double value1_ct24 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct24ps[1], cellId_ct24ps[0]].Value);
                    if (value2_ct24 != value1_ct24 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct24[1], CellId_ct24[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_36"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct24[1], CellId_ct24[0]);

                    double value2_ct25 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct25[1], CellId_ct25[0]].Value);
                    int[] cellId_ct25ps = GeneralFunctions.ArrayCellId("AC_47");
                    double value1_ct25 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct25ps[1], cellId_ct25ps[0]].Value);
                    if (value2_ct25 != value1_ct25 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct25[1], CellId_ct25[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_37"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct25[1], CellId_ct25[0]);

                    double value2_ct26 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct26[1], CellId_ct26[0]].Value);
                    int[] cellId_ct26ps = GeneralFunctions.ArrayCellId("AC_48");
                    double value1_ct26 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct26ps[1], cellId_ct26ps[0]].Value);
                    if (value2_ct26 != value1_ct26 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct26[1], CellId_ct26[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_38"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct26[1], CellId_ct26[0]);

                    double value2_ct27 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct27[1], CellId_ct27[0]].Value);
                    int[] cellId_ct27ps = GeneralFunctions.ArrayCellId("AC_49");
                    double value1_ct27 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct27ps[1], cellId_ct27ps[0]].Value);
                    if (value2_ct27 != value1_ct27 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct27[1], CellId_ct27[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_39"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct27[1], CellId_ct27[0]);

                    double value2_ct28 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct28[1], CellId_ct28[0]].Value);
                    int[] cellId_ct28ps = GeneralFunctions.ArrayCellId("AC_50");
                    double value1_ct28 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct28ps[1], cellId_ct28ps[0]].Value);
                    if (value2_ct28 != value1_ct28 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct28[1], CellId_ct28[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_40"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct28[1], CellId_ct28[0]);

                    // Rows 52 and 54 (ct29, ct31) are not compared; the checks resume at row 57
                    // with message cell E41.
                    double value2_ct33 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                    int[] cellId_ct33ps = GeneralFunctions.ArrayCellId("AC_57");
                    double value1_ct33 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct33ps[1], cellId_ct33ps[0]].Value);
                    if (value2_ct33 != value1_ct33 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct33[1], CellId_ct33[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_41"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct33[1], CellId_ct33[0]);

                    double value2_ct34 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct34[1], CellId_ct34[0]].Value);
                    int[] cellId_ct34ps = GeneralFunctions.ArrayCellId("AC_58");
                    double value1_ct34 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct34ps[1], cellId_ct34ps[0]].Value);
                    if (value2_ct34 != value1_ct34 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct34[1], CellId_ct34[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_42"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct34[1], CellId_ct34[0]);

                    double value2_ct35 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                    int[] cellId_ct35ps = GeneralFunctions.ArrayCellId("AC_59");
                    double value1_ct35 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct35ps[1], cellId_ct35ps[0]].Value);
                    if (value2_ct35 != value1_ct35 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct35[1], CellId_ct35[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct35[1], CellId_ct35[0]);

                    double value2_ct36 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct36[1], CellId_ct36[0]].Value);
                    int[] cellId_ct36ps = GeneralFunctions.ArrayCellId("AC_60");
                    double value1_ct36 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct36ps[1], cellId_ct36ps[0]].Value);
                    if (value2_ct36 != value1_ct36 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct36[1], CellId_ct36[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_44"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct36[1], CellId_ct36[0]);

                    double value2_ct37 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct37[1], CellId_ct37[0]].Value);
                    int[] cellId_ct37ps = GeneralFunctions.ArrayCellId("AC_61");
                    double value1_ct37 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_ct37ps[1], cellId_ct37ps[0]].Value);
                    if (value2_ct37 != value1_ct37 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct37[1], CellId_ct37[0],
                            HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_45"))
                        );
                        if (levelErrorSheet0 == 0)
                            levelErrorSheet0 = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct37[1], CellId_ct37[0]);
                }
                // The tab color follows the final level: 2 gives pink, 1 yellow and anything else
                // white, so a clean pass repaints a previously colored tab white.
                if (levelErrorSheet0 == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelErrorSheet0 == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];


                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    #region Sheet 1
                    // Starts from the caller's level for sheet 1, or 0; failures can only raise
                    // it, to 1 for a repeated CMT and to 2 for everything else.
                    int levelErrorSheet1 = 0;
                    levelWarning.TryGetValue(1, out levelErrorSheet1);
                    // Xóa phần validate cũ đi
                    int idxColD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    // Zero-based column indexes for Cells, taken from the one-based
                    // ColumnLettersToIndex.
                    int idxColE = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int idxColF = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int idxColG = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int idxColH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    int idxColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int idxColJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                    int idxColK = HTKKFile.ColumnLettersToIndex("K") - 1;

                    //check trùng MST
                    HTKKCMCSheetInfo TheSheetInfo = ToKhaiInfo.SheetInfos[1];

                    List<HTKKCMCTableInfo> TheTableInfo = TheSheetInfo.Tables;

                    // strPattern11 and strPattern06 are the texts passed to the pink marks for a
                    // failed CheckMaSoThue and for the [13] limit; the other messages are fetched
                    // inline where they are used.
                    string strPattern11 = HTKKFile.GetMessage("0047");
                    string strPattern12 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_21"));
                    string strPattern14 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_22"));
                    string strPattern06 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_24"));
                    string strPattern07 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_26"));
                    string strPattern08 = HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_27"));

                    int rowIdx = 0;
                    // Collects one text line per failure, numbered by position in the table (r +
                    // 1), not by sheet row.
                    StringBuilder sbErr0 = new StringBuilder();

                    // Tables are processed in list order, but the duplicate counts below always
                    // index tables 0, 1 and 2 directly, so at least three tables are needed.
                    for (int TableIdx = 0; TableIdx < TheTableInfo.Count; TableIdx++)
                    {
                        // DataLocationTemplateRowStart is one-based, so rowIdx is the zero-based
                        // sheet row of the table's first data row and rowIdx + r addresses the
                        // r-th stored row; stored rows and sheet rows are expected in the same
                        // order.
                        rowIdx = TheTableInfo[TableIdx].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo TheRowInfo = TheTableInfo[TableIdx].RowsInfo;
                        List<HTKKCMCRowValue> rowsValue = TheTableInfo[TableIdx].RowsValues;
                        // check trùng
                        List<string> lstMST = new List<string>();
                        List<string> lstCMT = new List<string>();
                        // Every stored row loses its old marks, but only rows that
                        // HaveToValidateRow accepts are checked again, so a rejected row ends up
                        // unmarked.
                        for (int r = 0; r < rowsValue.Count; r++)
                        {
                            
                            List<string> tmpRowValue = TheTableInfo[TableIdx].RowsValues[r].RowValue;

                            //Validate từng dòng
                            bool validDoing = GeneralFunctions.HaveToValidateRow(TheRowInfo, tmpRowValue.ToArray());

                            #region Remove background
                            // Xóa phần highlight ở màn hình
                            HTKKFile.RemoveValidate(sViewPL, rowIdx + r, idxColD);
                            HTKKFile.RemoveValidate(sViewPL, rowIdx + r, idxColE);
                            HTKKFile.RemoveValidate(sViewPL, rowIdx + r, idxColF);
                            HTKKFile.RemoveValidate(sViewPL, rowIdx + r, idxColH);
                            HTKKFile.RemoveValidate(sViewPL, rowIdx + r, idxColJ);
                            #endregion Remove background

                            if (validDoing)
                            {
                                #region Validate Họ Tên

                                // The displayed text is not trimmed, so only a completely empty
                                // name fails; a name made of spaces passes.
                                string strHoTen = sViewPL.Cells[rowIdx + r, idxColD].Text;
                                if (string.IsNullOrEmpty(strHoTen))
                                {
                                    sbErr0.Append(string.Format("Lỗi Họ tên tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColD, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_25")), r + 1);
                                    levelErrorSheet1 = 2;
                                }
                                #endregion Validate Họ Tên

                                #region Validate MST + CMT
                                // MST and CMT are trimmed, so a cell holding only spaces counts as
                                // empty.
                                string mst = sViewPL.Cells[rowIdx + r, idxColE].Text.Trim();
                                string cmt = sViewPL.Cells[rowIdx + r, idxColF].Text.Trim();

                                // Check null
                                if (string.IsNullOrEmpty(mst) && string.IsNullOrEmpty(cmt))
                                {
                                    // When both are empty, both cells are marked and none of the
                                    // format or duplicate checks run for this row.
                                    sbErr0.Append(string.Format("Lỗi thiếu MST và CMT tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColE, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_25")), r + 1);
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColF, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_25")));

                                    levelErrorSheet1 = 2;
                                }

                                else
                                {
                                    // Check đúng ký tự cách xoay vòng
                                    if (!string.IsNullOrEmpty(mst))
                                    {if (!ValidateBase.CheckMaSoThue(mst))
                                        {
                                            // A malformed MST is marked with the 0047 message text
                                            // and skips the duplicate count.
                                            sbErr0.Append(string.Format("Lỗi sai cấu trúc tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                            HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColE, strPattern11);
                                            levelErrorSheet1 = 2;
                                        } else
                                        {
                                            // Counts every row of tables 0, 1 and 2 whose stored
                                            // element 1 equals this row's element 1, this row
                                            // included, so a total above 1 means the value appears
                                            // at least twice on the sheet. Example: the same MST
                                            // in row 2 of table 0 and row 5 of table 2 gives 1 + 0
                                            // + 1 = 2, and each of the two rows is marked when it
                                            // is visited. The count uses stored values, not the
                                            // trimmed cell text.
                                            int valSheets0MST = TheTableInfo[0].RowsValues.Where(p => p.RowValue[1].Equals(TheTableInfo[TableIdx].RowsValues[r].RowValue[1])).Count();
                                            int valSheets1MST = TheTableInfo[1].RowsValues.Where(p => p.RowValue[1].Equals(TheTableInfo[TableIdx].RowsValues[r].RowValue[1])).Count();
                                            int valSheets2MST = TheTableInfo[2].RowsValues.Where(p => p.RowValue[1].Equals(TheTableInfo[TableIdx].RowsValues[r].RowValue[1])).Count();
                                            if ((valSheets0MST + valSheets1MST + valSheets2MST) > 1)
                                            {
                                                sbErr0.Append(string.Format("Lỗi MST trùng nhau tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                                HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColE, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_21")), r + 1);
                                                levelErrorSheet1 = 2;
                                            }

                                        }
                                    }

                                    // Check dấu cách và trùng CMT
                                    if (!string.IsNullOrEmpty(cmt))
                                    {
                                        // Only inner spaces can trigger this because cmt was
                                        // trimmed: ' 123 ' passes, while '12 3' is marked pink.
                                        if (cmt.IndexOf(" ") > -1)
                                        {
                                            sbErr0.Append(string.Format("Lỗi CMT có dấu cách tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                            HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColF, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_27")), r + 1);
                                            levelErrorSheet1 = 2;
                                        }
                                        else
                                        {
                                            // Same cross-table count as for MST, on stored element
                                            // 2; a repeat is only a warning, shown yellow, and a
                                            // level already at 2 is kept.
                                            int valSheets0CMT = TheTableInfo[0].RowsValues.Where(p => p.RowValue[2].Equals(TheTableInfo[TableIdx].RowsValues[r].RowValue[2])).Count();
                                            int valSheets1CMT = TheTableInfo[1].RowsValues.Where(p => p.RowValue[2].Equals(TheTableInfo[TableIdx].RowsValues[r].RowValue[2])).Count();
                                            int valSheets2CMT = TheTableInfo[2].RowsValues.Where(p => p.RowValue[2].Equals(TheTableInfo[TableIdx].RowsValues[r].RowValue[2])).Count();
                                            if ((valSheets0CMT + valSheets1CMT + valSheets2CMT) > 1)
                                            {
                                                sbErr0.Append(string.Format("Lỗi CMT trùng nhau tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                                HTKKFile.SetNodeBackGroundYellow(sViewPL, rowIdx + r, idxColF, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_22")));
                                                if (levelErrorSheet1 != 2)
                                                    levelErrorSheet1 = 1;
                                            }
                                        }
                                    }
                                }
                                #endregion

                                // G and H are compared as doubles; H greater than G marks H pink,
                                // while equal values pass.
                                double ct10Val = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowIdx + r, idxColG].Value);
                                double ct11Val = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowIdx + r, idxColH].Value);
                                if (ct11Val > ct10Val)
                                {
                                    sbErr0.Append(string.Format("Lỗi Chỉ tiêu [11] phải <= [10] tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColH, HTKKFile.GetMessage(sViewPL, GeneralFunctions.ArrayCellId("E_23")), r + 1);
                                    levelErrorSheet1 = 2;
                                }

                                double ct12Val = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowIdx + r, idxColI].Value);
                                double ct13Val = ConvertHelpers.ConvertToDouble(sViewPL.Cells[rowIdx + r, idxColJ].Value);
                                if (ct13Val > Math.Round(ct12Val * 0.5, 0))
                                {
                                    sbErr0.Append(string.Format("Lỗi Chỉ tiêu [13] phải <= [12] * 50% tại dòng số " + (r + 1) + "\n" + Environment.NewLine));
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, rowIdx + r, idxColJ, strPattern06, r + 1);
                                    levelErrorSheet1 = 2;
                                }

                            }
                        }
                    }
                    // The sheet 1 tab is colored only inside the null guard; when the sheet 1 info
                    // is missing, the tab keeps its previous color.
                    if (levelErrorSheet1 == 2)
                        winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (levelErrorSheet1 == 1)
                        winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[1].BackColor = Color.White;
                    #endregion
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Looks for a saved file under HTKKConfig.DATAFILES\&lt;MST from headerInfo&gt; and reads
        /// the given cell ids from it with GeneralFunctions.GetValueInXml. Candidate names are
        /// tried in list order: the first candidate contained in any file name wins, and for that
        /// candidate the first matching file in GetFiles order is read. The result is an empty
        /// dictionary when the folder is missing, LoaiToKhai is not C, there are no candidates or
        /// no file matches.
        /// </summary>
        private Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            try
            {
                Dictionary<string, string> result = new Dictionary<string, string>();

                // Candidate names depend on the period and the form through
                // GetPreperiodFileName_ThangQuy; an empty list means no file is searched.
                List<string> preperiodFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // The folder is named by the MST from the header, so each MST has its own folder
                // of saved files.
                string path = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    // Only LoaiToKhai C reads a saved file; for any other value AutoBindData_0
                    // gets nothing to load.
                    if (periodInfo.LoaiToKhai == "C" && preperiodFileName.Count > 0)
                    {
                        System.IO.FileInfo[] fileList = dirInfo.GetFiles();
                        if (fileList.Length > 0)
                        {
                            bool flag = false;
                            foreach (string item in preperiodFileName)
                            {
                                foreach (System.IO.FileInfo f in fileList)
                                {
                                    // Contains is a case-sensitive substring test on the whole
                                    // file name, extension included, so a candidate matches any
                                    // file name that embeds it.
                                    if (f.Name.Contains(item))
                                    {
                                        result = GeneralFunctions.GetValueInXml(path + "\\" + f.Name, lstCellId);
                                        // flag carries the match out of the inner loop so the
                                        // outer loop stops too; without it a later candidate could
                                        // replace the result.
                                        flag = true;
                                        break;
                                    }
                                }
                                if (flag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Failures such as an unreadable folder or file are logged here and rethrown to
                // AutoBindData_0, which logs and rethrows them again.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }

}
