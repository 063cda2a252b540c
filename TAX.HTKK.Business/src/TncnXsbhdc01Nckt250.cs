/*
 * Drives a FarPoint spreadsheet form that has a main sheet and an appendix sheet. It carries
 * values over from an earlier filing, keeps the column W totals in step with edits, validates both
 * sheets and colours their tabs. AutoBindData_0 has to run first: it caches the declaration model,
 * builds dicFomula from the column W static cells, and may replace W formulas with constants read
 * from an earlier file. CellChange_0 later puts those W formulas back when column R is edited.
 * isValidDuLieuTK runs Validate_0 and then Validate_1, which mark cells yellow or pink and choose
 * the tab colours. Cell ids such as "W_40" are turned into zero-based [column, row] pairs by
 * GeneralFunctions.ArrayCellId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.IO;
using System.Diagnostics;



namespace TAX.HTKK.Business
{
    /// <summary>
    /// Per-instance state is _ToKhaiInfo and dicFomula, both filled by AutoBindData_0. The static
    /// cell-id strings and formula strings are not assigned anywhere after their initializers.
    /// </summary>
    public class TncnXsbhdc01Nckt250
    {

        #region "Khai báo biến tại Sheet 1 - Tờ khai chính"
        /// <summary>
        /// Zero-based [column, row] of AE36 on the main sheet. AutoBindData_0, ClearData_2 and
        /// Refresh_2 write 1 here when SheetInfos[2] exists and 0 when it is null.
        /// </summary>
        private int[] cellDinhKemPl01_2 = GeneralFunctions.ArrayCellId("AE_36");
        #endregion "Khai báo biến tại Sheet 1 - Tờ khai chính"

        #region "Khai báo điều kiện check Phụ lục"
        // Hàng Chỉ tiêu [19] ==> [27]
        private static int[] CellId_ct19
        {
            get
            {
                // Calls ArrayCellId on every read rather than caching the result. Element [0] is
                // the zero-based column and [1] the zero-based row, so "W_40" gives row 39.
                // Validate_0 compares this cell with AC40, and SetFormula gives it R40+AD40.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct19);
            }
        }
        // 2021-11-10 Them hien thi tren phu luc
        private int[] CellId_ppCt19
        {
            get
            {
                // AD40 is the cell AutoBindData_0 fills with the carried-over value for W_40.
                // Unlike the static W and R getters, this one is an instance property.
                return GeneralFunctions.ArrayCellId(cellId_ppCt19);
            }
        }
        private static int[] CellId_ct20
        {
            get
            {
                // W41, which Validate_0 compares with AC41, reporting with the text held in E32.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct20);
            }
        }
        private int[] CellId_ppCt20
        {
            get
            {
                // AD41, the second operand of fmlCt20.
                return GeneralFunctions.ArrayCellId(cellId_ppCt20);
            }
        }
        private static int[] CellId_ct21
        {
            get
            {
                // W42 adds R42, and CellChange_0 overwrites R42 from AE42 whenever R41 is edited,
                // so this total follows that copy.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct21);
            }
        }
        private int[] CellId_ppCt21
        {
            get
            {
                // AD42, the second operand of fmlCt21.
                return GeneralFunctions.ArrayCellId(cellId_ppCt21);
            }
        }
        private static int[] CellId_ct22
        {
            get
            {
                // W43. A mismatch with AC43 is flagged yellow using E34's text, except when
                // LoaiToKhai is "B".
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct22);
            }
        }
        private int[] CellId_ppCt22
        {
            get
            {
                // AD43, the second operand of fmlCt22, resolved afresh on each read.
                return GeneralFunctions.ArrayCellId(cellId_ppCt22);
            }
        }
        private static int[] CellId_ct23
        {
            get
            {
                // W44 is the last row of the 39–44 band that CellChange_0 treats as one group when
                // it restores formulas.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct23);
            }
        }
        private int[] CellId_ppCt23
        {
            get
            {
                // AD44. These ids go from row 44 straight to row 46.
                return GeneralFunctions.ArrayCellId(cellId_ppCt23);
            }
        }
        private static int[] CellId_ct24
        {
            get
            {
                // W46 opens the 45–50 band in CellChange_0, and Validate_0 compares it with AC46.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct24);
            }
        }
        private int[] CellId_ppCt24
        {
            get
            {
                // AD46, the second operand of fmlCt24.
                return GeneralFunctions.ArrayCellId(cellId_ppCt24);
            }
        }
        private static int[] CellId_ct25
        {
            get
            {
                // W47 totals the row whose R cell (R47) triggers the AE48-to-R48 copy in
                // CellChange_0.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct25);
            }
        }
        private int[] CellId_ppCt25
        {
            get
            {
                // AD47, the second operand of fmlCt25.
                return GeneralFunctions.ArrayCellId(cellId_ppCt25);
            }
        }
        private static int[] CellId_ct26
        {
            get
            {
                // W48. Its R input, R48, is overwritten from AE48 whenever R47 is edited.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct26);
            }
        }
        private int[] CellId_ppCt26
        {
            get
            {
                // AD48, the second operand of fmlCt26.
                return GeneralFunctions.ArrayCellId(cellId_ppCt26);
            }
        }
        private static int[] CellId_ct27
        {
            get
            {
                // W49. Validate_0 converts its Value to a double and compares it with AC49.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct27);
            }
        }
        private int[] CellId_ppCt27
        {
            get
            {
                // AD49. AutoBindData_0 writes it only when the earlier file supplies a value for
                // W_49.
                return GeneralFunctions.ArrayCellId(cellId_ppCt27);
            }
        }
        private static int[] CellId_ct28
        {
            get
            {
                // W50 ends the 45–50 band. When this row's entry passes its test, CellChange_0
                // drops the formula text it has collected.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct28);
            }
        }
        private int[] CellId_ppCt28
        {
            get
            {
                // AD50, the second operand of fmlCt28.
                return GeneralFunctions.ArrayCellId(cellId_ppCt28);
            }
        }
        private static int[] CellId_ct29
        {
            get
            {
                // W52. Validate_0 has no comparison for this row, but SetFormula and ResetFormula
                // include it.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct29);
            }
        }
        private int[] CellId_ppCt29
        {
            get
            {
                // AD52, beside W52 in the 51–55 band.
                return GeneralFunctions.ArrayCellId(cellId_ppCt29);
            }
        }
        private static int[] CellId_ct30
        {
            get
            {
                // Uses the literal "W_53" with no backing string. Row 53 does not appear in
                // lstCellIdPL, SetFormula or ResetFormula, so carrying values over and formula
                // setting pass this row by.
                return GeneralFunctions.ArrayCellId("W_53");
            }
        }
        private static int[] CellId_ct31
        {
            get
            {
                // W54. Like W52, it takes part in formula setting but not in Validate_0's AC
                // comparison.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct31);
            }
        }
        private int[] CellId_ppCt31
        {
            get
            {
                // AD54, the second operand of fmlCt31.
                return GeneralFunctions.ArrayCellId(cellId_ppCt31);
            }
        }
        private static int[] CellId_ct33
        {
            get
            {
                // W57 starts the 56–62 band. Validate_0 compares it with AC57 using E41's text.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct33);
            }
        }
        private int[] CellId_ppCt33
        {
            get
            {
                // AD57, the second operand of fmlCt33.
                return GeneralFunctions.ArrayCellId(cellId_ppCt33);
            }
        }
        private static int[] CellId_ct34
        {
            get
            {
                // W58 totals the row whose R cell (R58) drives the AE59-to-R59 copy.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct34);
            }
        }
        private int[] CellId_ppCt34
        {
            get
            {
                // AD58, the second operand of fmlCt34.
                return GeneralFunctions.ArrayCellId(cellId_ppCt34);
            }
        }
        private static int[] CellId_ct35
        {
            get
            {
                // W59 adds R59, which CellChange_0 overwrites from AE59 after R58 changes.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct35);
            }
        }
        private int[] CellId_ppCt35
        {
            get
            {
                // AD59, the second operand of fmlCt35.
                return GeneralFunctions.ArrayCellId(cellId_ppCt35);
            }
        }
        private static int[] CellId_ct36
        {
            get
            {
                // W60. A difference from AC60 raises the main sheet level to at least 1.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct36);
            }
        }
        private int[] CellId_ppCt36
        {
            get
            {
                // AD60, the second operand of fmlCt36.
                return GeneralFunctions.ArrayCellId(cellId_ppCt36);
            }
        }
        private static int[] CellId_ct37
        {
            get
            {
                // W61 is the last W cell Validate_0 compares, checked against AC61 with E45's
                // text.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct37);
            }
        }
        private int[] CellId_ppCt37
        {
            get
            {
                // AD61, the second operand of fmlCt37.
                return GeneralFunctions.ArrayCellId(cellId_ppCt37);
            }
        }

        // Hàng Chỉ tiêu [19] ==> [27]
        private static int[] CellId_ct19ps
        {
            get
            {
                // R40, the first operand of fmlCt19 and a cell in the column whose edits
                // CellChange_0 reacts to.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct19ps);
            }
        }
        private static int[] CellId_ct20ps
        {
            get
            {
                // R41. Editing it makes CellChange_0 copy AE42 into R42.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct20ps);
            }
        }
        private static int[] CellId_ct21ps
        {
            get
            {
                // R42, overwritten from AE42 after an edit to R41.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct21ps);
            }
        }
        private static int[] CellId_ct22ps
        {
            get
            {
                // R43, the first operand of fmlCt22.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct22ps);
            }
        }
        private static int[] CellId_ct23ps
        {
            get
            {
                // R44, the last R cell of the 39–44 band.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct23ps);
            }
        }
        private static int[] CellId_ct24ps
        {
            get
            {
                // R46, the first operand of fmlCt24.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct24ps);
            }
        }
        private static int[] CellId_ct25ps
        {
            get
            {
                // R47. Editing it copies AE48 into R48.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct25ps);
            }
        }
        private static int[] CellId_ct26ps
        {
            get
            {
                // R48, the receiver of the AE48 copy.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct26ps);
            }
        }
        private static int[] CellId_ct27ps
        {
            get
            {
                // R49, the first operand of fmlCt27.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct27ps);
            }
        }
        private static int[] CellId_ct28ps
        {
            get
            {
                // R50, the last R cell of the 45–50 band.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct28ps);
            }
        }
        private static int[] CellId_ct29ps
        {
            get
            {
                // R52. Editing it copies AE53 into R53.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct29ps);
            }
        }
        private static int[] CellId_ct30ps
        {
            get
            {
                // R53, given as a literal. CellChange_0 overwrites it from AE53 after R52 is
                // edited.
                return GeneralFunctions.ArrayCellId("R_53");
            }
        }
        private static int[] CellId_ct31ps
        {
            get
            {
                // R54, the first operand of fmlCt31.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct31ps);
            }
        }
        private static int[] CellId_ct33ps
        {
            get
            {
                // R57, the first R cell of the 56–62 band in this list.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct33ps);
            }
        }
        private static int[] CellId_ct34ps
        {
            get
            {
                // R58. Editing it copies AE59 into R59.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct34ps);
            }
        }
        private static int[] CellId_ct35ps
        {
            get
            {
                // R59, the receiver of the AE59 copy.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct35ps);
            }
        }
        private static int[] CellId_ct36ps
        {
            get
            {
                // R60, the first operand of fmlCt36.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct36ps);
            }
        }

        private static int[] CellId_ct37ps
        {
            get
            {
                // R61, the first operand of fmlCt37.
                return GeneralFunctions.ArrayCellId(TncnXsbhdc01Nckt250.cellId_ct37ps);
            }
        }

        #endregion "Khai báo điều kiện check Phụ lục"

        #region "Khai báo điều kiện check chi tiết 3.1 BKê XSBHĐC"
        /// <summary>
        /// Zero-based ids for CellChange_0. An edit to R41, R47, R52 or R58 copies the AE value of
        /// the next row into the R cell of that next row.
        /// </summary>
        private int[] cellCt20 = GeneralFunctions.ArrayCellId("R_41");
        private int[] cellCt25 = GeneralFunctions.ArrayCellId("R_47");
        private int[] cellCt29 = GeneralFunctions.ArrayCellId("R_52");
        private int[] cellCt34 = GeneralFunctions.ArrayCellId("R_58");
        /// <summary>
        /// Copy targets R42, R48, R53 and R59. Each receives the source's current Value at the
        /// moment of the triggering edit.
        /// </summary>
        private int[] cellCt21 = GeneralFunctions.ArrayCellId("R_42");
        private int[] cellCt26 = GeneralFunctions.ArrayCellId("R_48");
        private int[] cellCt30 = GeneralFunctions.ArrayCellId("R_53");
        private int[] cellCt35 = GeneralFunctions.ArrayCellId("R_59");
        /// <summary>
        /// Copy sources in column AE, each on the same row as its target.
        /// </summary>
        private int[] cellCt21Formula = GeneralFunctions.ArrayCellId("AE_42");
        private int[] cellCt26Formula = GeneralFunctions.ArrayCellId("AE_48");
        private int[] cellCt30Formula = GeneralFunctions.ArrayCellId("AE_53");
        private int[] cellCt35Formula = GeneralFunctions.ArrayCellId("AE_59");
        #endregion "Khai báo điều kiện check chi tiết 3.1 BKê XSBHĐC"

        #region "Khai báo điều kiện tại Sheet 2 - Phụ lục 01-2/BK-XSBHĐC - Bảng kê hoa hồng từ đại lý XSĐT"
        /// <summary>
        /// Set by AutoBindData_0 and read by Refresh_2. Until AutoBindData_0 has run it is null,
        /// and the exception Refresh_2 then hits is only logged by its catch.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion "Khai báo điều kiện tại Sheet 2 - Phụ lục 01-2/BK-XSBHĐC - Bảng kê hoa hồng từ đại lý XSĐT"

        #region "Khai báo cell id và công thức"
        /// <summary>
        /// Template for the dicFomula values. "###" is replaced by the row number, so row 47 gives
        /// "R47+AD47", the same shape as the fmlCt strings.
        /// </summary>
        private string fomulaColW = "R###+AD###";
        /// <summary>
        /// Maps "W_&lt;row&gt;" to that row's W formula. AutoBindData_0 fills it only while it is
        /// empty, and CellChange_0 skips formula restoring while it has no entries.
        /// </summary>
        private Dictionary<string, string> dicFomula = new Dictionary<string, string>();

        /// <summary>
        /// AD cells of rows 40–61, where the carried-over value is shown beside each W total.
        /// </summary>
        private string cellId_ppCt19 = "AD_40";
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

        /// <summary>
        /// W total cells. The same ids are the keys GetPreperiodValue reads from the earlier
        /// filing.
        /// </summary>
        private static string cellId_ct19 = "W_40";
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

        /// <summary>
        /// R cells, the first operand of each W formula.
        /// </summary>
        private static string cellId_ct19ps = "R_40";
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

        /// <summary>
        /// W = R + AD for each row. These use A1 references such as R40, while the ids above use
        /// the "R_40" form.
        /// </summary>
        private static string fmlCt19 = "R40+AD40";
        private static string fmlCt20 = "R41+AD41";
        private static string fmlCt21 = "R42+AD42";
        private static string fmlCt22 = "R43+AD43";
        private static string fmlCt23 = "R44+AD44";
        private static string fmlCt24 = "R46+AD46";
        private static string fmlCt25 = "R47+AD47";
        private static string fmlCt26 = "R48+AD48";
        private static string fmlCt27 = "R49+AD49";
        private static string fmlCt28 = "R50+AD50";
        private static string fmlCt29 = "R52+AD52";
        private static string fmlCt31 = "R54+AD54";
        private static string fmlCt33 = "R57+AD57";
        private static string fmlCt34 = "R58+AD58";
        private static string fmlCt35 = "R59+AD59";
        private static string fmlCt36 = "R60+AD60";
        private static string fmlCt37 = "R61+AD61";
        #endregion "Khai báo cell id và công thức"

        #region " ButtonClick_1 "
        /// <summary>
        /// Handles a click on a button cell. Only row 3, column 1 in the caller's numbering opens
        /// the Bang_Ke_01_1_XSBHDC.xls template; any other position does nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 3 && idxCol == 1)
                {
                    ShowBangKe(@"Bang_Ke_01_1_XSBHDC.xls");
                }

            }
            catch (Exception ex)
            {
                // Logs and then rethrows, so the caller still sees the failure.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion " ButtonClick_1 "

       
        /// <summary>
        /// Mở bảng kê
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(String sFileName)
        {
            try
            {
                // Copies the template into the temp folder, overwriting an earlier copy of the
                // same name, and opens that copy with its associated program. The user therefore
                // works on the copy, and the file under INTERFACE_TEMPLATES is left unchanged.
                String sPath = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sPath, true);
                Process.Start(sPath);
            }
            catch (Exception ex)
            {
                // Failures such as a missing template, a locked temp file or no program for .xls
                // are logged and shown as message 0433, not rethrown.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frmMsg = new frmMessage("0433", "3", "", "Thông báo");
                frmMsg.ShowDialog();
            }
        }


        #region " Các hàm check tạm ngưng khi tick vào tờ khai chính"
        /// <summary>
        /// Check phụ lục hoặc self control phụ lục
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <returns></returns>
        public static bool LoadPhuLucSpread(FarPoint.Win.Spread.FpSpread axfpsPhuLuc,
                                            List<CheckBox> listCheckBox,
                                            List<MaskedTextBox> listMaskedTextBox,
                                            List<ComboBox> listCombobox,
                                            List<RadioButton> listRadioButton
                                            )
        {
            // isOK is never set to true, so this returns false after success and after a logged
            // failure alike. The useful effect is what CheckThang12Quy4 does to the spread and the
            // checkbox.
            bool isOK = false;
            try
            {
                #region " Check phụ lục theo tháng quý"
                CheckThang12Quy4(axfpsPhuLuc, listCheckBox, listMaskedTextBox, listCombobox, listRadioButton);
                #endregion " Check phụ lục theo tháng quý"
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                isOK = false;
            }
            return isOK;
        }

        /// <summary>
        /// Check phụ lục theo tháng quý
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <param name="listCheckBox"></param>
        /// <param name="listMaskedTextBox"></param>
        /// <param name="listCombobox"></param>
        /// <param name="listRadioButton"></param>
        /// <returns></returns>
        public static bool CheckThang12Quy4(FarPoint.Win.Spread.FpSpread axfpsPhuLuc,
                                            List<CheckBox> listCheckBox,
                                            List<MaskedTextBox> listMaskedTextBox,
                                            List<ComboBox> listCombobox,
                                            List<RadioButton> listRadioButton
                                            )
        {
            // Looks up the five controls by name. If any one is missing, the check is skipped
            // silently, and the returned flag is false on every path.
            bool isOK = false;
            try
            {
                CheckBox chkChonPhuLucKeKhaiAll = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkChonPhuLucKeKhaiAll");
                MaskedTextBox mskMonth = GeneralFunctions.getMaskedTextBoxByName(listMaskedTextBox, "mskMonth");
                CheckBox chkTkhaiThang = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTkhaiThang");
                CheckBox chkTKQuy = GeneralFunctions.getCheckBoxByName(listCheckBox, "chkTKQuy");
                ComboBox cbbQuy = GeneralFunctions.getComboBoxByName(listCombobox, "cbbQuy");
                if (chkChonPhuLucKeKhaiAll != null &&
                    mskMonth != null && chkTkhaiThang != null &&
                    chkTKQuy != null && cbbQuy != null)
                {
                    // All five controls are known to be non-null here, so the control overload can
                    // use them without further checks.
                    CheckThang12Quy4(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, mskMonth, chkTkhaiThang, chkTKQuy, cbbQuy);
                }
            }
            catch (Exception ex)
            {
                // Errors, including any rethrown by the control overload, are logged here and not
                // passed on.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                isOK = false;
            }
            return isOK;
        }

        /// <summary>
        /// Check phụ lục theo tháng quý
        /// </summary>
        /// <param name="axfpsPhuLuc"></param>
        /// <param name="chkChonPhuLucKeKhaiAll"></param>
        /// <param name="mskMonth"></param>
        /// <param name="chkTkhaiThang"></param>
        /// <param name="chkTKQuy"></param>
        /// <param name="cbbQuy"></param>
        public static void CheckThang12Quy4(FarPoint.Win.Spread.FpSpread axfpsPhuLuc,
                                            CheckBox chkChonPhuLucKeKhaiAll,
                                            MaskedTextBox mskMonth,
                                            CheckBox chkTkhaiThang,
                                            CheckBox chkTKQuy,
                                            ComboBox cbbQuy
                                            )
        {
            try
            {
                // The monthly case is tested first. Only a trimmed month text of exactly "12"
                // matches, so "12" passes and "012" does not. If month 12 matches, the quarter
                // branch is not evaluated.
                if (chkTkhaiThang.Checked && !HTKKFormater.isNullString(mskMonth.Text) && mskMonth.Text.Trim() == "12")
                {
                    // Selects every appendix and disables the select-all box, so the user cannot
                    // deselect appendices for this period. Nothing in this method enables the box
                    // again for other periods.
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false; // Tam khoa select PLuc
                }
                else if (chkTKQuy.Checked && cbbQuy.SelectedItem != null && cbbQuy.SelectedItem.ToString() == "4")
                {
                    // Quarter 4 gets the same treatment. The quarter is compared through
                    // SelectedItem.ToString(), so it matches only an item whose text is exactly
                    // "4".
                    GeneralFunctions.axfpsPhuLucSetAllValues(axfpsPhuLuc, chkChonPhuLucKeKhaiAll, true);
                    chkChonPhuLucKeKhaiAll.Enabled = false; // Tam khoa select PLuc
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the list overload's catch receives it.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion " Các hàm check tạm ngưng khi tick vào tờ khai chính"

        /// <summary>
        /// Binding dữ liệu lấy từ file dữ liệu TH theo Kỳ lên các sheet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The ToKhaiInfo is kept so Refresh_2 can use it later without it
                // being passed in again.
                _ToKhaiInfo = ToKhaiInfo;
                // W cell ids requested from the earlier filing. W53 is not among them, so that row
                // never gets a carried-over value.
                List<string> lstCellIdPL = new List<string> {
                    cellId_ct19, cellId_ct20, cellId_ct21, cellId_ct22, cellId_ct23, cellId_ct24, cellId_ct25, cellId_ct26, cellId_ct27,
                    cellId_ct28, cellId_ct29, cellId_ct31, cellId_ct33, cellId_ct34, cellId_ct35, cellId_ct36, cellId_ct37
                };

                // Sử dụng 1 lần cho cả 2 Phụ lục
                if (dicFomula.Count == 0)
                {
                    // Built from the first sheet's static cells whose one-based template column is
                    // W. A W cell at row 40 gives key "W_40" with value "R40+AD40".
                    HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                    List<HTKKCMCCellInfo> staticCell = sheet.StaticCells;
                    for (int i = 0; i < staticCell.Count; i++)
                    {
                        if (!dicFomula.ContainsKey(staticCell[i].CellTemplate.RowIndex.ToString()) && (staticCell[i].CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex("W")))
                            dicFomula.Add("W_" + staticCell[i].CellTemplate.RowIndex.ToString(), fomulaColW.Replace("###", staticCell[i].CellTemplate.RowIndex.ToString()));
                    }
                }

                // Empty unless this is a supplementary declaration (LoaiToKhai "C") with a
                // matching earlier file on disk. Keys are cell ids such as "W_40".
                Dictionary<string, string> dicValue = GetPreperiodValue(PeriodInfo, ToKhaiInfo, HeaderInfo, lstCellIdPL);
                if (dicValue.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in dicValue)
                    {
                        // Splits "W_40" into "W" and "40". A key without exactly one underscore is
                        // ignored.
                        string[] cellRef = item.Key.ToString().Split(new char[] { '_' });
                        if (cellRef.Length == 2)
                        {
                            // rowIdx and colIdx are one-based, which is why each Cells access
                            // below subtracts 1.
                            int rowIdx = ConvertHelpers.ConvertToInt(cellRef[1], 0);
                            int colIdx = HTKKFile.ColumnLettersToIndex(cellRef[0]);
                            int colAdd = HTKKFile.ColumnLettersToIndex("AD");
                            // Only a W cell whose text reads as zero is replaced: its formula is
                            // cleared and the prior value is stored as a constant. For example,
                            // W40 showing 0 with a prior value of 1500 becomes the constant 1500,
                            // while a W cell already showing an amount keeps it. CellChange_0 can
                            // later restore the formula.
                            if (ConvertHelpers.ConvertToDouble1(sView.Cells[rowIdx - 1, colIdx - 1].Text) == 0)
                            {
                                sView.Cells[rowIdx - 1, colIdx - 1].Formula = "";
                                sView.Cells[rowIdx - 1, colIdx - 1].Value = item.Value;
                            }
                            // 2021-11-10 Them hien thi ket qua tai KT phu luc
                            sView.Cells[rowIdx - 1, colAdd - 1].Value = item.Value;
                        }
                    }
                }

                // 1 when the third sheet model exists, otherwise 0. ClearData_2 and Refresh_2
                // write the same flag again.
                sView.Cells[cellDinhKemPl01_2[1], cellDinhKemPl01_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a binding failure reaches the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Bind Fomula
        /// </summary>
        /// <param name="sView"></param>
        private void SetFormula(FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                // Writes the W = R + AD formulas for the rows listed in the fml strings; row 53 is
                // not written. Each CellId_ property is evaluated twice per line, once for the row
                // and once for the column.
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reset lại fomula đã bind
        /// </summary>
        /// <param name="sViewTK"></param>
        private void ResetFormula(FarPoint.Win.Spread.SheetView sViewTK)
        {
            try
            {
                // Resets formulas on exactly the W cells SetFormula writes, in the same order, so
                // the two methods cover an identical set of cells.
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles edits on the main sheet only.
                SheetView sViewTK = winFpSpread.Sheets[0];
                int colW = HTKKFile.ColumnLettersToIndex("W");

                // W formulas are restored only when the edited cell is in column R. iRow and iCol
                // are one-based, in the same scale as ColumnLettersToIndex.
                if (HTKKFile.ColumnLettersToIndex("R") == (int)iCol)
                {
                    // s_CT collects the R formulas met so far while walking dicFomula, each
                    // prefixed with ";". It is used to find rows whose R formula mentions the
                    // edited row.
                    String s_CT = "";
                    if (dicFomula.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in dicFomula)
                        {
                            string[] cellRef = item.Key.Split(new char[] { '_' });
                            string val = item.Value;
                            int rowIdx = ConvertHelpers.ConvertToInt(cellRef[1], 0);
                            int colIdx = HTKKFile.ColumnLettersToIndex(cellRef[0]);
                            // Formula text of R on this entry's row; it is empty when R holds no
                            // formula.
                            string s_CT_R = sViewTK.Cells[rowIdx - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula;

                            if (!HTKKFormater.isNullString(s_CT_R))
                                s_CT = s_CT + ";" + s_CT_R;
                            // An entry qualifies in two cases: R has no formula and this is the
                            // edited row itself, or R has a formula and the collected text
                            // contains the edited row number. Editing R41 restores W41 = R41+AD41.
                            // Because s_CT keeps earlier formulas, a later formula row also passes
                            // once a matching formula has been collected, until the text is
                            // cleared.
                            if (!HTKKFormater.isNullString(val) && (!HTKKFormater.isNullString(s_CT_R) || rowIdx == iRow) && (HTKKFormater.isNullString(s_CT_R) || s_CT.IndexOf(iRow.ToString()) != -1))
                            {
                                // Four row bands: 39–44, 45–50, 51–55 and 56–62. A W formula is
                                // restored only when the edited row and the entry row lie in the
                                // same band.
                                if (iRow >= 39 && iRow <= 44)
                                {
                                    if (rowIdx >= 39 && rowIdx <= 44)
                                    {
                                        // Locked W cells keep whatever they hold, including a
                                        // constant written by AutoBindData_0.
                                        if (!sViewTK.Cells[rowIdx - 1, colIdx - 1].Locked)
                                            sViewTK.Cells[rowIdx - 1, colIdx - 1].Formula = val;
                                    }
                                }
                                if (iRow >= 45 && iRow <= 50)
                                {
                                    if (rowIdx >= 45 && rowIdx <= 50)
                                    {
                                        if (!sViewTK.Cells[rowIdx - 1, colIdx - 1].Locked)
                                            sViewTK.Cells[rowIdx - 1, colIdx - 1].Formula = val;
                                    }
                                }
                                if (iRow >= 51 && iRow <= 55)
                                {
                                    if (rowIdx >= 51 && rowIdx <= 55)
                                    {
                                        if (!sViewTK.Cells[rowIdx - 1, colIdx - 1].Locked)
                                            sViewTK.Cells[rowIdx - 1, colIdx - 1].Formula = val;
                                    }
                                }
                                if (iRow >= 56 && iRow <= 62)
                                {
                                    if (rowIdx >= 56 && rowIdx <= 62)
                                    {
                                        if (!sViewTK.Cells[rowIdx - 1, colIdx - 1].Locked)
                                            sViewTK.Cells[rowIdx - 1, colIdx - 1].Formula = val;
                                    }
                                }
                                // Rows 44 and 50 close their bands, so the collected formula text
                                // is dropped before the next band's rows are scanned.
                                if (rowIdx == 44 || rowIdx == 50)
                                    s_CT = "";
                            }
                        }
                    }
                }

                // These four copies are checked on every edit, whatever the column. The +1 is
                // needed because the ids are zero-based while iRow and iCol are one-based; for
                // example, R41 has ids [17, 40], so the edit must arrive as row 41, column 18.
                if (iRow == cellCt20[1] + 1 && iCol == cellCt20[0] + 1)
                    sViewTK.Cells[cellCt21[1], cellCt21[0]].Value = sViewTK.Cells[cellCt21Formula[1], cellCt21Formula[0]].Value;
                if (iRow == cellCt25[1] + 1 && iCol == cellCt25[0] + 1)
                    sViewTK.Cells[cellCt26[1], cellCt26[0]].Value = sViewTK.Cells[cellCt26Formula[1], cellCt26Formula[0]].Value;
                if (iRow == cellCt29[1] + 1 && iCol == cellCt29[0] + 1)
                    sViewTK.Cells[cellCt30[1], cellCt30[0]].Value = sViewTK.Cells[cellCt30Formula[1], cellCt30Formula[0]].Value;
                if (iRow == cellCt34[1] + 1 && iCol == cellCt34[0] + 1)
                    sViewTK.Cells[cellCt35[1], cellCt35[0]].Value = sViewTK.Cells[cellCt35Formula[1], cellCt35Formula[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // On the appendix sheet, every edit re-points one total cell to column M of that
                // total's own row. Which total is chosen depends on where the edit happened.
                SheetView sView = winFpSpread.Sheets[1];
                int colH = HTKKFile.ColumnLettersToIndex("H");

                // Tables[2]'s start row is tested before Tables[1]'s, so a column H row past both
                // starts goes to the BanHangDC ct27 total.
                if (colH == iCol && iRow >= ToKhaiInfo.SheetInfos[1].Tables[2].Location.DataLocationTemplateRowStart)
                {
                    HTKKCMCCellInfo st_CT = ToKhaiInfo.SheetInfos[1].StaticCells.Find(
                                                                                    delegate (HTKKCMCCellInfo cell)
                                                                                    {
                                                                                        return cell.Path.Equals("PLuc_01_1_BK_XSBHDC/BanHangDC/ct27");
                                                                                    }
                                                                                );

                    // Sets the formula to "M" plus the static cell's one-based row, so a total at
                    // row 30 gets "M30". If no static cell has this path, Find returns null, this
                    // line throws, and the catch logs and rethrows.
                    sView.Cells[st_CT.CellTemplate.RowIndex - 1, st_CT.CellTemplate.ColIndex - 1].Formula = "M" + st_CT.CellTemplate.RowIndex;
                }
                else if (colH == iCol && iRow >= ToKhaiInfo.SheetInfos[1].Tables[1].Location.DataLocationTemplateRowStart)
                {
                    HTKKCMCCellInfo st_CT = ToKhaiInfo.SheetInfos[1].StaticCells.Find(
                                                                                    delegate (HTKKCMCCellInfo cell)
                                                                                    {
                                                                                        return cell.Path.Equals("PLuc_01_1_BK_XSBHDC/BaoHiem/ct22");
                                                                                    }
                                                                                );

                    // The same update for the BaoHiem ct22 total when column H is edited in
                    // Tables[1]'s rows.
                    sView.Cells[st_CT.CellTemplate.RowIndex - 1, st_CT.CellTemplate.ColIndex - 1].Formula = "M" + st_CT.CellTemplate.RowIndex;
                }
                else
                {
                    // Every other edit lands here: any column other than H, and column H rows
                    // above Tables[1]'s start. It re-points the XoSo ct17 total.
                    HTKKCMCCellInfo st_CT = ToKhaiInfo.SheetInfos[1].StaticCells.Find(
                                                                                    delegate (HTKKCMCCellInfo cell)
                                                                                    {
                                                                                        return cell.Path.Equals("PLuc_01_1_BK_XSBHDC/XoSo/ct17");
                                                                                    }
                                                                                );

                    sView.Cells[st_CT.CellTemplate.RowIndex - 1, st_CT.CellTemplate.ColIndex - 1].Formula = "M" + st_CT.CellTemplate.RowIndex;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region " Khai báo biến "
                // Runs deleteLogErrorBigData before either validation starts.
                HTKKFile.deleteLogErrorBigData();
                // isValid is never changed, so the method returns true whenever it returns.
                // Problems are reported through cell marks and tab colours instead.
                bool isValid = true;
                #endregion " Khai báo biến "

                // Validates the main sheet first, then the appendix. Each reads its starting level
                // from levelWarning (keys 0 and 1) and sets its own tab colour.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                #region " validate phụ lục "
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                #endregion " validate phụ lục "

                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage))
                {
                    // Applies only when more than 500 rows are in one of the three appendix
                    // tables; 501 rows triggers it and 500 does not. It then resumes layout and
                    // kills every process named ProgressIndicatorTest.
                    if (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500
                        || ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500
                        || ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500)
                    {
                        winFpSpread.ResumeLayout();
                        Process[] ps = Process.GetProcessesByName("ProgressIndicatorTest");
                        for (int i = 0; i < ps.Length; i++)
                        {
                            Process p = ps[i];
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
        /// Validate TK CHinh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // level starts at levelWarning[0], or 0 when that key is absent. The dictionary is
                // only read here, so the result shows only in the tab colour.
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                // Without an appendix model, all comparisons are skipped, but the tab colour is
                // still set from the starting level.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Each row compares the W total with column AC of the same row as doubles,
                    // using exact equality. W40 = 1000 and AC40 = 1000.5 differ, so W40 turns
                    // yellow. For declaration type "B", any old mark is removed instead.
                    double ct19 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct19[1], CellId_ct19[0]].Value);
                    int[] chkct19 = GeneralFunctions.ArrayCellId("AC_40");
                    double ppct19 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct19[1], chkct19[0]].Value);
                    if (ct19 != ppct19 && PeriodInfo.LoaiToKhai != "B")
                    {
                        // The warning text comes from a column E cell of the main sheet: E31 for
                        // this row, moving down one cell per row checked, up to E45.
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct19[1],
                                                        CellId_ct19[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_31")));

                        // A mismatch is only a warning: level rises to 1 but an existing 2 is
                        // never lowered.
                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct19[1], CellId_ct19[0], false);

                    double ct20 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct20[1], CellId_ct20[0]].Value);
                    int[] chkct20 = GeneralFunctions.ArrayCellId("AC_41");
                    double ppct20 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct20[1], chkct20[0]].Value);
                    if (ct20 != ppct20 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct20[1],
                                                        CellId_ct20[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_32")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct20[1], CellId_ct20[0], false);

                    double ct21 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                    int[] chkct21 = GeneralFunctions.ArrayCellId("AC_42");
                    double ppct21 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct21[1], chkct21[0]].Value);
                    if (ct21 != ppct21 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct21[1],
                                                        CellId_ct21[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_33")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct21[1], CellId_ct21[0], false);

                    double ct22 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct22[1], CellId_ct22[0]].Value);
                    int[] chkct22 = GeneralFunctions.ArrayCellId("AC_43");
                    double ppct22 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct22[1], chkct22[0]].Value);
                    if (ct22 != ppct22 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct22[1],
                                                        CellId_ct22[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_34")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct22[1], CellId_ct22[0], false);

                    double ct23 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct23[1], CellId_ct23[0]].Value);
                    int[] chkct23 = GeneralFunctions.ArrayCellId("AC_44");
                    double ppct23 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct23[1], chkct23[0]].Value);
                    if (ct23 != ppct23 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct23[1],
                                                        CellId_ct23[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_35")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct23[1], CellId_ct23[0], false);

                    double ct24 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct24[1], CellId_ct24[0]].Value);
                    int[] chkct24 = GeneralFunctions.ArrayCellId("AC_46");
                    double ppct24 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct24[1], chkct24[0]].Value);
                    if (ct24 != ppct24 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct24[1],
                                                        CellId_ct24[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_36")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct24[1], CellId_ct24[0], false);

                    double ct25 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct25[1], CellId_ct25[0]].Value);
                    int[] chkct25 = GeneralFunctions.ArrayCellId("AC_47");
                    double ppct25 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct25[1], chkct25[0]].Value);
                    if (ct25 != ppct25 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct25[1],
                                                        CellId_ct25[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_37")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct25[1], CellId_ct25[0], false);

                    double ct26 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct26[1], CellId_ct26[0]].Value);
                    int[] chkct26 = GeneralFunctions.ArrayCellId("AC_48");
                    double ppct26 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct26[1], chkct26[0]].Value);
                    if (ct26 != ppct26 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct26[1],
                                                        CellId_ct26[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_38")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct26[1], CellId_ct26[0], false);

                    double ct27 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct27[1], CellId_ct27[0]].Value);
                    int[] chkct27 = GeneralFunctions.ArrayCellId("AC_49");
                    double ppct27 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct27[1], chkct27[0]].Value);
                    if (ct27 != ppct27 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct27[1],
                                                        CellId_ct27[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_39")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct27[1], CellId_ct27[0], false);

                    // Row 50 is the last row of the 45–50 band checked here.
                    double ct28 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct28[1], CellId_ct28[0]].Value);
                    int[] chkct28 = GeneralFunctions.ArrayCellId("AC_50");
                    double ppct28 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct28[1], chkct28[0]].Value);
                    if (ct28 != ppct28 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct28[1],
                                                        CellId_ct28[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_40")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct28[1], CellId_ct28[0], false);

                    // Rows 52 and 54 have no comparison; checking resumes at row 57 against AC57.
                    double ct33 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                    int[] chkct33 = GeneralFunctions.ArrayCellId("AC_57");
                    double ppct33 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct33[1], chkct33[0]].Value);
                    if (ct33 != ppct33 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct33[1],
                                                        CellId_ct33[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_41")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct33[1], CellId_ct33[0], false);

                    double ct34 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct34[1], CellId_ct34[0]].Value);
                    int[] chkct34 = GeneralFunctions.ArrayCellId("AC_58");
                    double ppct34 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct34[1], chkct34[0]].Value);
                    if (ct34 != ppct34 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct34[1],
                                                        CellId_ct34[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_42")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct34[1], CellId_ct34[0], false);

                    double ct35 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                    int[] chkct35 = GeneralFunctions.ArrayCellId("AC_59");
                    double ppct35 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct35[1], chkct35[0]].Value);
                    if (ct35 != ppct35 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct35[1],
                                                        CellId_ct35[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct35[1], CellId_ct35[0], false);

                    double ct36 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct36[1], CellId_ct36[0]].Value);
                    int[] chkct36 = GeneralFunctions.ArrayCellId("AC_60");
                    double ppct36 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct36[1], chkct36[0]].Value);
                    if (ct36 != ppct36 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct36[1],
                                                        CellId_ct36[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_44")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct36[1], CellId_ct36[0], false);

                    double ct37 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[CellId_ct37[1], CellId_ct37[0]].Value);
                    int[] chkct37 = GeneralFunctions.ArrayCellId("AC_61");
                    double ppct37 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[chkct37[1], chkct37[0]].Value);
                    if (ct37 != ppct37 && PeriodInfo.LoaiToKhai != "B")
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK,
                                                        CellId_ct37[1],
                                                        CellId_ct37[0],
                                                        HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_45")));

                        if (level == 0) level = 1;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, CellId_ct37[1], CellId_ct37[0], false);
                }
                #region " TAB[0]/[1] "
                //1.TAB[0]
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion " TAB[0]/[1] "
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so isValidDuLieuTK stops before Validate_1.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate PLuc 01_1_BK_XSBHĐC
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Works on the second sheet. Validation runs only when its model, SheetInfos[1],
                // exists; otherwise the tab colour is left as it was.
                FarPoint.Win.Spread.SheetView Sheet04_2 = winFpSpread.Sheets[1];
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    #region " khai báo biến "
                    int level = 0;
                    // Starts from levelWarning[1]. Pink errors set it to 2, and yellow warnings
                    // set it to 1 unless it is already 2.
                    levelWarning.TryGetValue(1, out level);
                    // Zero-based column indices, matching the zero-based rows built from beginRow
                    // + j.
                    int colD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colE = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colF = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colG = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int colH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    int colI = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int colJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                    int colK = HTKKFile.ColumnLettersToIndex("K") - 1;

                    HTKKCMCSheetInfo Sheet_X2 = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> listTables = Sheet_X2.Tables;

                    // 0047 is a message code used for a malformed tax code. The E entries are
                    // texts held in column E cells of the appendix sheet.
                    String mess_0047 = HTKKFile.GetMessage("0047");
                    String mess_E21 = HTKKFile.GetMessage(Sheet04_2, GeneralFunctions.ArrayCellId("E_21"));
                    String mess_E22 = HTKKFile.GetMessage(Sheet04_2, GeneralFunctions.ArrayCellId("E_22"));
                    String mess_E24 = HTKKFile.GetMessage(Sheet04_2, GeneralFunctions.ArrayCellId("E_24"));
                    String mess_E26 = HTKKFile.GetMessage(Sheet04_2, GeneralFunctions.ArrayCellId("E_26"));
                    String mess_E27 = HTKKFile.GetMessage(Sheet04_2, GeneralFunctions.ArrayCellId("E_27"));
                    #endregion " khai báo biến "

                    #region " Đoạn Code Validate PLuc X2.xml "
                    // beginRow is the zero-based first data row of the current table, and stored
                    // row j is drawn at beginRow + j.
                    int beginRow = 0;

                    // Collects one line per failure, with the one-based row number within its
                    // table.
                    StringBuilder strError = new StringBuilder();

                    // Tables are checked one after another, each from its own start row. j
                    // restarts at 0 for each table, so reported row numbers are relative to the
                    // table.
                    for (int i = 0; i < listTables.Count; i++)
                    {
                        beginRow = listTables[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo listRowsInfo = listTables[i].RowsInfo;
                        List<HTKKCMCRowValue> rowsValue = listTables[i].RowsValues;

                        List<string> lstItem;
                        bool haveToValidate;

                        for (int j = 0; j < rowsValue.Count; j++)
                        {
                            lstItem = listTables[i].RowsValues[j].RowValue;
                            // HaveToValidateRow decides from the row info and the stored values
                            // whether the row is checked. Rows that are skipped still have their
                            // old marks cleared just below.
                            haveToValidate = GeneralFunctions.HaveToValidateRow(listRowsInfo, lstItem.ToArray());

                            HTKKFile.RemoveValidate(Sheet04_2, beginRow + j, colD, false);
                            HTKKFile.RemoveValidate(Sheet04_2, beginRow + j, colE, false);
                            HTKKFile.RemoveValidate(Sheet04_2, beginRow + j, colF, false);
                            HTKKFile.RemoveValidate(Sheet04_2, beginRow + j, colH, false);
                            HTKKFile.RemoveValidate(Sheet04_2, beginRow + j, colJ, false);

                            if (haveToValidate)
                            {
                                var value_D = Sheet04_2.Cells[(beginRow + j), colD].Text;
                                // D must not be empty. It is read from the cell text, not from the
                                // stored row values.
                                if (string.IsNullOrEmpty(value_D))
                                {
                                    strError.Append("Lỗi Họ tên tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colD,
                                                                   HTKKFile.GetMessage(Sheet04_2,
                                                                                       GeneralFunctions.ArrayCellId("E_25")),
                                                                   j + 1);
                                    level = 2;
                                }
                               
                                
                                // value_G holds the trimmed text of column F, the ID number cell.
                                var value_E = Sheet04_2.Cells[(beginRow + j), colE].Text.Trim();
                                var value_G = Sheet04_2.Cells[(beginRow + j), colF].Text.Trim();
                                // Each row needs a tax code in E or an ID number in F; either one
                                // is enough. When both are blank, both cells are marked pink.
                                if (string.IsNullOrEmpty(value_E) && string.IsNullOrEmpty(value_G))
                                {
                                    strError.Append("Lỗi thiếu MST và CMT tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colE,
                                                                   HTKKFile.GetMessage(Sheet04_2,
                                                                                       GeneralFunctions.ArrayCellId("E_25")),
                                                                   j + 1);
                                    HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colF,
                                                                   HTKKFile.GetMessage(Sheet04_2,
                                                                                       GeneralFunctions.ArrayCellId("E_25")),
                                                                   0);
                                    level = 2;
                                }
                                else 
                                {
                                    //Check MST
                                    if (!string.IsNullOrEmpty(value_E))
                                    {
                                        // A non-empty E must pass CheckMaSoThueCCCD. Only a
                                        // well-formed value goes on to the duplicate check.
                                        if (!ValidateBase.CheckMaSoThueCCCD(value_E))
                                        {
                                            strError.Append("Lỗi sai cấu trúc tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                            HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colE, mess_0047, 0);
                                            level = 2;
                                        }
                                        else
                                        {
                                            // Counts rows in all three tables whose stored value
                                            // at index 1 equals this row's. The row itself is
                                            // counted, so 1 means unique; rows sharing a code in
                                            // Tables[0] and Tables[2] each count 2 and both are
                                            // marked. The count uses stored values, not the cell
                                            // text, and needs at least three tables.
                                            int countMst = 0;
                                            //Check duplicate MST
                                            
                                            countMst += listTables[0].RowsValues.Count(p => p.RowValue[1].Equals(rowsValue[j].RowValue[1]));
                                            countMst += listTables[1].RowsValues.Count(p => p.RowValue[1].Equals(rowsValue[j].RowValue[1]));
                                            countMst += listTables[2].RowsValues.Count(p => p.RowValue[1].Equals(rowsValue[j].RowValue[1]));

                                            // A duplicate tax code is an error: pink, level 2.
                                            if (countMst > 1)
                                            {
                                                strError.Append("Lỗi MST trùng nhau tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colE,
                                                                               HTKKFile.GetMessage(Sheet04_2,
                                                                                                   GeneralFunctions.ArrayCellId("E_21")),
                                                                                j + 1);
                                                level = 2;
                                            }
                                        }
                                    }

                                    //Check CMT
                                    if (!string.IsNullOrEmpty(value_G))
                                    {
                                        // Any space inside F is an error. Leading and trailing
                                        // spaces were already removed by Trim, so only inner
                                        // spaces fail.
                                        if (value_G.IndexOf(" ") > -1)
                                        {
                                            strError.Append("Lỗi CMT có dấu cách tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                            HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colF,
                                                                            HTKKFile.GetMessage(Sheet04_2,
                                                                                                GeneralFunctions.ArrayCellId("E_27")), j + 1);
                                            level = 2;
                                        }
                                        else 
                                        {
                                            // The same three-table count on stored index 2. A
                                            // repeated ID number is only a warning, so it is
                                            // marked yellow and does not lower level 2.
                                            int countCmt = 0;
                                            //Check duplicate CMT

                                            countCmt += listTables[0].RowsValues.Count(p => p.RowValue[2].Equals(rowsValue[j].RowValue[2]));
                                            countCmt += listTables[1].RowsValues.Count(p => p.RowValue[2].Equals(rowsValue[j].RowValue[2]));
                                            countCmt += listTables[2].RowsValues.Count(p => p.RowValue[2].Equals(rowsValue[j].RowValue[2]));

                                            if (countCmt > 1)
                                            {
                                                strError.Append("Lỗi CMT trùng nhau tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                                HTKKFile.SetNodeBackGroundYellow(Sheet04_2, (beginRow + j), colF,
                                                                               HTKKFile.GetMessage(Sheet04_2,
                                                                                                   GeneralFunctions.ArrayCellId("E_22")));
                                                if (level != 2) level = 1;
                                            }
                                        }
                                        
                                    }
                                }
                                
                                //Chỉ tiêu [11] phải <= [10]
                                double dblG = ConvertHelpers.ConvertToDouble(Sheet04_2.Cells[(beginRow + j), colG].Value);
                                // Values are read from Value as numbers. H greater than G is an
                                // error and equality passes, so G = 100 with H = 100 passes and H
                                // = 101 fails.
                                double dblH = ConvertHelpers.ConvertToDouble(Sheet04_2.Cells[(beginRow + j), colH].Value);

                                if (dblH > dblG)
                                {
                                    strError.Append("Lỗi Chỉ tiêu [11] phải <= [10] tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colH,
                                                                                HTKKFile.GetMessage(Sheet04_2,
                                                                                                    GeneralFunctions.ArrayCellId("E_23")), j + 1);
                                    level = 2;
                                }


                                //Chỉ tiêu [13] phải <= [12] * 50%
                                double dblI = ConvertHelpers.ConvertToDouble(Sheet04_2.Cells[(beginRow + j), colI].Value);
                                // J may not exceed half of I, rounded to whole units by
                                // Math.Round's default banker's rounding. I = 7 gives 3.5, rounded
                                // to 4, so J = 4 passes; I = 5 gives 2.5, rounded to 2, so J = 3
                                // fails.
                                double dblJ = ConvertHelpers.ConvertToDouble(Sheet04_2.Cells[(beginRow + j), colJ].Value);

                                if (dblJ > Math.Round(dblI * 0.5,0))
                                {
                                    strError.Append("Lỗi Chỉ tiêu [13] phải <= [12] * 50% tại dòng số " + (j + 1) + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(Sheet04_2, (beginRow + j), colJ,
                                                                                mess_E24,
                                                                                    j + 1);

                                    level = 2;
                                }
                            }
                        }
                    }

                    #endregion

                    #region " level CheckError="

                    // Tab 1 colour follows the worst level found: pink for 2, yellow for 1, white
                    // otherwise. The final level is not written back to levelWarning.
                    if (level == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (level == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[1].BackColor = Color.White;

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown to isValidDuLieuTK's caller through its own catch.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

       
        #region " GetPreperiodValue "
        /// <summary>
        /// Xét tờ khai bổ sung
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="headerInfo"></param>
        /// <param name="lstCellId"></param>
        /// <returns></returns>
        Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            try
            {
                // Starts empty, and this empty dictionary is returned whenever no earlier file is
                // used.
                Dictionary<string, string> dicPreValue = new Dictionary<string, string>();

                // Candidate name fragments for earlier periods, in the order
                // GetPreperiodFileName_ThangQuy returns them. The first candidate with a matching
                // file wins.
                List<string> lstPrePeriod = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);

                // Earlier filings are looked up in a folder named by the header's mst under
                // DATAFILES.
                string strFilePath = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;

                DirectoryInfo di = new DirectoryInfo(strFilePath);

                // Only supplementary declarations (LoaiToKhai "C") look back, and only when the
                // folder exists and there is at least one candidate.
                if (di.Exists && periodInfo.LoaiToKhai == "C" && lstPrePeriod.Count > 0)
                {
                    FileInfo[] Files = di.GetFiles();
                    if (Files.Length > 0)
                    {
                        bool flag = false;
                        foreach (string slPrePeriod in lstPrePeriod)
                        {
                            foreach (FileInfo f in Files)
                            {
                                // A file matches when its name contains the candidate. Within one
                                // candidate, the first match in GetFiles order is taken, and
                                // GetFiles does not guarantee any order.
                                if (f.Name.Contains(slPrePeriod))
                                {
                                    // Reads only the requested cell ids from that XML file,
                                    // replacing the empty dictionary.
                                    dicPreValue = GeneralFunctions.GetValueInXml(strFilePath + @"\" + f.Name, lstCellId);
                                    flag = true;
                                    break;
                                }
                            }
                            // flag ends the outer loop as soon as one file has been read.
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }

                return dicPreValue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion " GetPreperiodValue "


        #region " [13] "

        /// <summary>
        /// Set rỗng Check phụ lục
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Uses the model passed in, whereas Refresh_2 uses the one cached by AutoBindData_0.
            try
            {
                // Check phụ lục
                winFpSpread.Sheets[0].Cells[cellDinhKemPl01_2[1], cellDinhKemPl01_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                // Recomputes locked and unlocked cells across the form, passing -1 for both row
                // and column.
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                // Failures are logged only and not rethrown, so the caller carries on.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same work as ClearData_2 but reads _ToKhaiInfo, so it depends on AutoBindData_0
        /// having run first.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Check phụ lục
                winFpSpread.Sheets[0].Cells[cellDinhKemPl01_2[1], cellDinhKemPl01_2[0]].Value = _ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                // The same lock and unlock pass as ClearData_2, driven by the cached model.
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                // Logged only; a null _ToKhaiInfo ends up here without reaching the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
