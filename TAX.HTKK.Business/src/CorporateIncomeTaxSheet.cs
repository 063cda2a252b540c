/*
 * Runs the per-sheet logic of a three-sheet FarPoint Spread form. It keeps a block of amount cells
 * on sheet 0 consistent with two checkboxes and with the value of ct26, and it validates all three
 * sheets. AutoBindData_0 sets up formulas, cell types and locks after data is loaded. CellChange_0
 * and ButtonClick_0 then route edits and checkbox clicks into the private XuLy methods, and
 * KeyPress filters typing in ct32a. Validate_0, Validate_1 and Validate_2 mark cells pink or
 * yellow with a message and colour tab 0, 1 or 2 to match, and isValidDuLieuTK reads those tab
 * colours back as its result.
 */
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Between calls, an instance keeps only loadedValueUuDai and the numberCellType_ct32 object.
    /// Every other value is read from the grid or from ToKhaiInfo at the moment a handler runs, so
    /// results follow the current cell contents.
    /// </summary>
    public class CorporateIncomeTaxSheet
    {
        #region Properties

        #region Cell ID
        /// <summary>
        /// Accepts either a lone "0" or one or more numbers from 1 to 99 joined by ";" with no
        /// spaces, e.g. "10;15;20". Leading zeros, "100", empty text and a trailing ";" do not
        /// match. Validate_0 applies it only while the preferential-rate checkbox is ticked.
        /// </summary>
        Regex regexCt32a_mulVal = new Regex(@"^0$|^([1-9][0-9]?)(;[1-9][0-9]?)*$");
        #region CT26
        /// <summary>
        /// Used only during binding: XuLyChung_ToKhaiChinh looks up the static cell with this path
        /// in ToKhaiInfo.SheetInfos[0] instead of reading ct26 from the grid.
        /// </summary>
        string path_ct26 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct26";
        /// <summary>
        /// Each cellId string is handed to GeneralFunctions.ArrayCellId whenever its property is
        /// read. Callers index the result with [1] for the row and [0] for the column, as in
        /// sView.Cells[CellId_ct26[1], CellId_ct26[0]].
        /// </summary>
        string cellId_ct26 = "K_27";
        /// <summary>
        /// Recomputed from the string on every read, with no caching; the same pattern repeats for
        /// each cell ID property below.
        /// </summary>
        private int[] CellId_ct26
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct26);
            }
        }
        #endregion

        #region CT27
        string cellId_ct27 = "K_28";
        private int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct27);
            }
        }

        #endregion
        #region CT28
        string cellId_ct28 = "K_29";
        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct28);
            }
        }
        #endregion
        #region CT29
        string cellId_ct29 = "K_30";
        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct29);
            }
        }
        /// <summary>
        /// The references K27, K28 and K29 carry the same letter and number as cellId_ct26,
        /// cellId_ct27 and cellId_ct28. The result never drops below 0: with 500, 200 and 400 the
        /// difference is -100, so the IF gives 0; with 500, 200 and 100 it gives 200.
        /// XuLyCheckBox_ThueSuatUuDai and XuLyChung_ToKhaiChinh install it only while the UuDai box
        /// is clear.
        /// </summary>
        string formulaCt29 = "IF(K27-K28-K29>=0,K27-K28-K29,0)";
        /// <summary>
        /// Path used to find the ct29 static cell in ToKhaiInfo.SheetInfos[0] by exact string
        /// match.
        /// </summary>
        string pathCt29 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct29";
        #endregion
        #region CT30
        string cellId_ct30 = "K_31";
        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct30);
            }
        }
        #endregion
        #region CT31
        string cellId_ct31 = "K_32";
        private int[] CellId_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct31);
            }
        }
        #endregion
        #region CT32
        string cellId_ct32 = "K_33";
        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct32);
            }
        }
        #endregion
        #region CT33
        /// <summary>
        /// cellId_ct32a holds K_34, so ct32, ct32a and ct33 sit on the labels K_33, K_34 and K_35
        /// in that order; formulaCt34 refers to all three.
        /// </summary>
        string cellId_ct33 = "K_35";
        private int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct33);
            }
        }
        #endregion
        #region CT33A
        string cellId_ct33a = "K_36";
        private int[] CellId_ct33a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct33a);
            }
        }
        #endregion
        #region Ưu đãi
        /// <summary>
        /// Checkbox cell read with Convert.ToBoolean in several handlers. When it is true, ct29 and
        /// ct34 lose their formulas and ct32a switches from a number cell to a text cell for
        /// ;-separated values.
        /// </summary>
        string cellId_uuDai = "F_34";
        private int[] CellId_UuDai
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_uuDai);
            }
        }
        #endregion
        #region CT32a
        string path_ct32a = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct32a";
        /// <summary>
        /// In formulaCt34, K34 multiplies K33 and is divided by 100. While the UuDai box is clear,
        /// this cell therefore acts as a percentage between 0 and 100 for ct32. While the box is
        /// ticked it holds text such as "10;15;20", and ct34 carries no formula from this class.
        /// </summary>
        string cellId_ct32a = "K_34";
        private int[] CellId_ct32a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct32a);
            }
        }

        #region MultiValue

        /// <summary>
        /// One instance serves every switch of ct32a back to a number cell; the NumberCellType_ct32
        /// getter re-applies its settings on each read before returning this same object.
        /// </summary>
        private NumberCellType numberCellType_ct32 = new NumberCellType();

        private NumberCellType NumberCellType_ct32
        {
            get
            {
                // Three decimals with a comma separator allow entries such as 12,5 or 12,345.
                // MinimumValue and MaximumValue bound the cell to 0–100, matching its use as a
                // /100 factor in formulaCt34.
                this.numberCellType_ct32.DecimalPlaces = 3;
                this.numberCellType_ct32.DecimalSeparator = ",";
                this.numberCellType_ct32.MinimumValue = 0;
                this.numberCellType_ct32.MaximumValue = 100;
                return this.numberCellType_ct32;
            }
        }

        private TextCellType TextCellType_ct32a
        {
            get
            {
                // A fresh TextCellType is built on each read. MaxLength 14 fits a list of five
                // two-digit values: "10;15;20;25;30" is exactly 14 characters. regexCt32a_mulVal
                // checks the content only in Validate_0.
                TextCellType textCellType = new TextCellType();
                textCellType.WordWrap = true;
                textCellType.MaxLength = 14;
                return textCellType;
            }
        }
        #endregion
        #endregion
        #region CT34
        string cellId_ct34 = "K_37";
        private int[] CellId_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct34);
            }
        }
        string pathCt34 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct34";
        /// <summary>
        /// K31 to K36 carry the labels of ct30, ct31, ct32, ct32a, ct33 and ct33a. Each part is
        /// rounded to a whole number before the sum. With K31 = 1000, K32 = 500, K33 = 200, K34 =
        /// 10 and K35 = 0, the parts are 200, 110, 20 and 0, giving 330. K34 and K36 act as
        /// percentages for K33 and K35.
        /// </summary>
        string formulaCt34 = "ROUND(K31*20/100,0)+ROUND(K32*22/100,0)+ROUND(K33*K34/100,0)+ROUND(K35*K36/100,0)";
        #endregion
        #region CT35
        string cellId_ct35 = "K_38";
        private int[] CellId_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct35);
            }
        }

        #endregion
        #region CT35A
        string cellId_ct35a = "K_39";
        private int[] CellId_ct35a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct35a);
            }
        }
        #endregion
        #region CT35B
        string cellId_ct35b = "K_40";
        private int[] CellId_ct35b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct35b);
            }
        }
        #endregion
        #region CT37

        /// <summary>
        /// Checkbox cell that gates ct37a to ct37d. XuLyCheckBox_Ct37 unlocks those cells, or
        /// clears and locks them, and Validate_0 checks them only while this box is ticked.
        /// </summary>
        string cellId_ct37 = "F_43";
        private int[] CellId_ct37
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct37);
            }
        }

        #endregion
        #region CT37a
        string cellId_ct37a = "H_45";
        private int[] CellId_ct37a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct37a);
            }
        }

        /// <summary>
        /// Value cell that goes with ct37a: Validate_0 reads the value from here but puts the pink
        /// mark on cellId_ct37a, and XuLyCheckBox_Ct37 resets both cells when the box is cleared.
        /// </summary>
        string cellIdValue_ct37a = "P_45";

        private int[] CellIdValue_ct37a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellIdValue_ct37a);
            }
        }
        #endregion
        #region CT37b
        string cellId_ct37b = "H_47";
        private int[] CellId_ct37b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct37b);
            }
        }
        #endregion
        #region CT37c
        string cellId_ct37c = "H_49";
        private int[] CellId_ct37c
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct37c);
            }
        }
        #endregion
        #region CT37d
        string cellId_ct37d = "H_51";
        private int[] CellId_ct37d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct37d);
            }
        }
        #endregion
        #region Ngay ky
        string cellId_ngayKy = "J_56";
        private int[] CellId_ngayKy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ngayKy);
            }
        }
        #endregion

        #region Cell Id của thông báo

        /// <summary>
        /// Message source cells: E_22, E_33, E_34 and E_44 are passed as row and column to
        /// HTKKFile.GetMessage to fetch the text shown with a validation mark.
        /// </summary>
        private int[] CellId_E22
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_22");
            }
        }

        private int[] CellId_E33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_33");
            }
        }
        private int[] CellId_E34
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_34");
            }
        }

        private int[] CellId_E40
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_40");
            }
        }

        private int[] CellId_E41
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_41");
            }
        }

        private int[] CellId_E43
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_43");
            }
        }

        private int[] CellId_E44
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_44");
            }
        }

        #endregion

        #endregion
        #endregion

        #region Methods Handle
        /// <summary>
        /// Checkbox state captured by AutoBindData_0 when data is bound. ButtonClick_0 passes it on
        /// to XuLyCheckBox_ThueSuatUuDai on later clicks, and nothing in this class changes it
        /// after binding.
        /// </summary>
        private bool loadedValueUuDai = false;

        /// <summary>
        /// Called after data is loaded into sheet 0. It applies the UuDai checkbox state first, so
        /// ct29, ct32a and ct34 get the formulas and cell type that match it. It then applies the
        /// ct37 locks, and finally runs the general pass with isBindData true, which reads ct26
        /// from ToKhaiInfo rather than from the grid.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                loadedValueUuDai = Convert.ToBoolean(sView.Cells[CellId_UuDai[1], CellId_UuDai[0]].Value);
                // This runs before XuLyChung_ToKhaiChinh because the general pass only fills a
                // formula into ct29 or ct34 where none is present and the box is clear. It
                // therefore relies on the formulas and cell types set here.
                XuLyCheckBox_ThueSuatUuDai(sView, ToKhaiInfo, true, loadedValueUuDai);
                XuLyCheckBox_Ct37(sView);
                XuLyChung_ToKhaiChinh(sView, ToKhaiInfo, true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure in one step skips the steps
                // after it and the caller sees no error.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Key filter for the grid. It handles only sheet 0 and only the ct32a cell, and only while
        /// the UuDai box is ticked, which is when ct32a is a text cell. Under the number cell type,
        /// keys pass through untouched. Unlike the other handlers, it rethrows after logging.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                    if (idxRow == CellId_ct32a[1] && idxCol == CellId_ct32a[0])
                    {
                        bool checkUuDai = Convert.ToBoolean(sView.Cells[CellId_UuDai[1], CellId_UuDai[0]].Value);
                        if (checkUuDai)
                        {
                            // KeyPressEventArgs is a reference object, so
                            // GeneralFunctions.CompareKeycode can set e.Handled on it to stop the
                            // key reaching the cell.
                            GeneralFunctions.CompareKeycode(e, 2);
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
        /// Runs after any cell change while sheet 0 is active. Whichever cell changed, the whole
        /// pass over ct28 to ct35b is repeated.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex != 0) return;

                // isBindData false makes ct26 come from the grid cell, which holds the latest
                // edit.
                XuLyChung_ToKhaiChinh(winFpSpread.Sheets[0], ToKhaiInfo, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Dispatches a checkbox click by the active cell's position, comparing the column with
        /// element [0] and the row with element [1]. The active sheet is passed on to the XuLy
        /// methods.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (iCol == CellId_UuDai[0] && iRow == CellId_UuDai[1])
                {
                    XuLyCheckBox_ThueSuatUuDai(winFpSpread.ActiveSheet, ToKhaiInfo, false, loadedValueUuDai);
                }
                if (iCol == CellId_ct37[0] && iRow == CellId_ct37[1])
                {
                    XuLyCheckBox_Ct37(winFpSpread.ActiveSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the three sheet validators and judges by the colours they leave on tabs 0, 1 and 2.
        /// Any tab that is not White fails the check, so a Yellow warning tab returns false just as
        /// a Pink error tab does. A validator that throws is caught inside itself and leaves its
        /// tab at whatever colour it had before.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if (winFpSpread.TabStrip[0].BackColor != Color.White
                || winFpSpread.TabStrip[1].BackColor != Color.White
                || winFpSpread.TabStrip[2].BackColor != Color.White)
                return false;
            return true;
        }

        /// <summary>
        /// Xử lý cho Sheet 0
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Checks sheet 0: the ct32a text when UuDai is ticked, the ct35 total against ct35a
            // plus ct35b, and the ct37a to ct37d group when the ct37 box is ticked. Each check
            // either marks its cell or calls RemoveValidate on it, so marks left by an earlier run
            // are cleared once the value becomes acceptable.
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                int iMaxErrLevel = 0;
                // Message fetched from the E_36 cell of sheet 0; it is shown both for a ct32a text
                // that fails the regex and for the ct35 check below.
                string msgCheckReg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                // Text rather than Value is read, so the regex sees the characters displayed in
                // the cell, such as "10;15".
                string inputValue = sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].Text;
                bool checkUuDai = Convert.ToBoolean(sView.Cells[CellId_UuDai[1], CellId_UuDai[0]].Value);
                if (checkUuDai)
                {
                    // A failing regex marks the [32a] cell pink and sets the level.
                    if (!regexCt32a_mulVal.IsMatch(inputValue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct32a[1], CellId_ct32a[0], msgCheckReg);
                        iMaxErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct32a[1], CellId_ct32a[0]);
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_ct32a[1], CellId_ct32a[0]);


                // Example: ct35 = 100, ct35a = 60 and ct35b = 50 gives 100 < 110, so ct35 is
                // marked. ct35 = 110 with the same parts passes, since equality is allowed.
                double ct35 = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                double ct35a = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_ct35a[1], CellId_ct35a[0]].Value);
                double ct35b = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_ct35b[1], CellId_ct35b[0]].Value);
                if (ct35 < ct35a + ct35b)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct35[1], CellId_ct35[0], msgCheckReg);
                    iMaxErrLevel = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_ct35[1], CellId_ct35[0]);

                bool cbCt37 = Convert.ToBoolean(sView.Cells[CellId_ct37[1], CellId_ct37[0]].Value);
                if (cbCt37)
                {
                    string ct37aValue = Convert.ToString(sView.Cells[CellIdValue_ct37a[1], CellIdValue_ct37a[0]].Value);
                    // An empty value cell, or a value that parses to 0, counts as missing.
                    // int.Parse needs whole-number text here, and any other text throws into the
                    // catch below.
                    if (string.IsNullOrEmpty(ct37aValue) || int.Parse(ct37aValue) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView,
                            CellId_ct37a[1],
                            CellId_ct37a[0],
                            HTKKFile.GetMessage(winFpSpread, CellId_E33[1], CellId_E33[0]));
                        iMaxErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct37a[1], CellId_ct37a[0]);

                    // The date is read as displayed text and must match dd/MM/yyyy exactly under
                    // the invariant culture. An empty cell, a wrong format and an early date each
                    // get a different mark.
                    string strCt37BValue = sView.Cells[CellId_ct37b[1], CellId_ct37b[0]].Text;
                    DateTime ct37bValue;
                    if (string.IsNullOrEmpty(strCt37BValue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView,
                            CellId_ct37b[1],
                            CellId_ct37b[0],
                            HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]));
                        iMaxErrLevel = 2;
                    }
                    else if (!DateTime.TryParseExact(strCt37BValue, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out ct37bValue))
                    {
                        // A wrong format gets a fixed literal message instead of one read from a
                        // message cell.
                        HTKKFile.SetNodeBackGroundPink(sView,
                            CellId_ct37b[1],
                            CellId_ct37b[0],
                            "Ngày không hợp lệ");
                        iMaxErrLevel = 2;
                    }
                    else if (ct37bValue <= GeneralFunctions.GetHanNopToKhai(PeriodInfo))
                    {
                        // A date on or before the deadline from GetHanNopToKhai(PeriodInfo) is
                        // only a warning: it gets a yellow mark and level 1, not an error.
                        HTKKFile.SetNodeBackGroundYellow(sView,
                            CellId_ct37b[1],
                            CellId_ct37b[0],
                            HTKKFile.GetMessage(winFpSpread, CellId_E44[1], CellId_E44[0]));
                        iMaxErrLevel = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct37b[1], CellId_ct37b[0]);


                    // ct37c and ct37d follow the same rule: a null Value, or a value that converts
                    // to 0, is marked pink with the E_22 message.
                    object ct37cValue = sView.Cells[CellId_ct37c[1], CellId_ct37c[0]].Value;
                    if (ct37cValue == null || Convert.ToDouble(ct37cValue) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView,
                            CellId_ct37c[1],
                            CellId_ct37c[0],
                            HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]));
                        iMaxErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct37c[1], CellId_ct37c[0]);

                    object ct37DValue = sView.Cells[CellId_ct37d[1], CellId_ct37d[0]].Value;
                    if (ct37DValue == null || Convert.ToDouble(ct37DValue) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView,
                            CellId_ct37d[1],
                            CellId_ct37d[0],
                            HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]));
                        iMaxErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct37d[1], CellId_ct37d[0]);

                }
                else
                {
                    // With the ct37 box clear the group is not checked, and any marks from a run
                    // made while it was ticked are removed.
                    HTKKFile.RemoveValidate(sView, CellId_ct37a[1], CellId_ct37a[0]);
                    HTKKFile.RemoveValidate(sView, CellId_ct37b[1], CellId_ct37b[0]);
                    HTKKFile.RemoveValidate(sView, CellId_ct37c[1], CellId_ct37c[0]);
                    HTKKFile.RemoveValidate(sView, CellId_ct37d[1], CellId_ct37d[0]);
                }

                // isValidDuLieuTK inspects the tab colour set here and accepts only White.
                if (iMaxErrLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iMaxErrLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // Errors are logged without rethrow. Tab 0 keeps its earlier colour because the
                // colour is set only at the end of the try.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xử lý cho Sheet 1
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Checks sheet 1: the column-1 value of each row in its first table, and the equality
            // of the table total cell with the ct6 cell. Only level 2 is ever set here, so any
            // failed check turns tab 1 Pink.
            try
            {
                int iMaxErrLevel = 0;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];

                // Message looked up by the key "0047" and shown when ValidateBase.CheckMaSoThue
                // rejects a value.
                string msgCheckReg = HTKKFile.GetMessage("0047");
                #region BangThueTNDNTamTinh

                HTKKCMCTableInfo tableBCgLDong = sheetInfo.Tables[0];
                // Template row and column indices are reduced by 1 before use as grid indices,
                // since SheetView cells are addressed from 0. Row i of RowsValues sits at grid row
                // tableRow + i.
                int tableRow = tableBCgLDong.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowBCgLDong = tableBCgLDong.RowsInfo;
                int iColMSTLDongPhatSinh = rowBCgLDong.Cells[0].CellTemplate.ColIndex - 1;
                int iColMaSoThueBienThu = rowBCgLDong.Cells[1].CellTemplate.ColIndex - 1;
                int iColSoTienThuNhap = rowBCgLDong.Cells[2].CellTemplate.ColIndex - 1;
                int iColSoTienThue = rowBCgLDong.Cells[3].CellTemplate.ColIndex - 1;
                int iColSoTienThueBienThu = rowBCgLDong.Cells[4].CellTemplate.ColIndex - 1;
                int iColSoTienDaNop = rowBCgLDong.Cells[5].CellTemplate.ColIndex - 1;
                string[] rowValuesBCgLDong = new string[8];
                // RowsValues.Count sets how many grid rows are scanned, starting at tableRow; all
                // six used slots of the array are overwritten on each pass.
                for (int i = 0; i < tableBCgLDong.RowsValues.Count; i++)
                {
                    rowValuesBCgLDong[0] = sView.Cells[tableRow + i, iColMSTLDongPhatSinh].Text;
                    rowValuesBCgLDong[1] = sView.Cells[tableRow + i, iColMaSoThueBienThu].Text;
                    rowValuesBCgLDong[2] = sView.Cells[tableRow + i, iColSoTienThuNhap].Text;
                    rowValuesBCgLDong[3] = sView.Cells[tableRow + i, iColSoTienThue].Text;
                    rowValuesBCgLDong[4] = sView.Cells[tableRow + i, iColSoTienThueBienThu].Text;
                    rowValuesBCgLDong[5] = sView.Cells[tableRow + i, iColSoTienDaNop].Text;
                    // HaveToValidateRow returns whether this row is checked at all. A row it skips
                    // has its marks removed from columns 1 to 5, so emptying a row also clears its
                    // old marks.
                    bool checkToRow = GeneralFunctions.HaveToValidateRow(rowBCgLDong, rowValuesBCgLDong);
                    if (!checkToRow)
                    {
                        HTKKFile.RemoveValidate(sView, tableRow + i, iColMaSoThueBienThu);
                        HTKKFile.RemoveValidate(sView, tableRow + i, iColSoTienThuNhap);
                        HTKKFile.RemoveValidate(sView, tableRow + i, iColSoTienThue);
                        HTKKFile.RemoveValidate(sView, tableRow + i, iColSoTienThueBienThu);
                        HTKKFile.RemoveValidate(sView, tableRow + i, iColSoTienDaNop);
                        continue;
                    }

                    // An empty column-1 value is accepted; only a non-empty value that
                    // CheckMaSoThue rejects is marked.
                    if (!string.IsNullOrEmpty(rowValuesBCgLDong[1]) && !ValidateBase.CheckMaSoThue(rowValuesBCgLDong[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView,
                            tableRow + i,
                            iColMaSoThueBienThu,
                            msgCheckReg);
                        iMaxErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, tableRow + i, iColMaSoThueBienThu);
                }
                #endregion BangThueTNDNTamTinh

                #region Gross amount
                // Both static cells are found by exact path in sheetInfo.StaticCells; their
                // template positions, less 1, give the grid cells compared below.
                HTKKCMCCellInfo cellCt5 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL01_1_TNDN/BangThueTNDNTamTinh/tongCot12");
                HTKKCMCCellInfo cellCt6 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL01_1_TNDN/ct6");
                int iColCt6 = cellCt6.CellTemplate.ColIndex - 1;
                int iRowCt6 = cellCt6.CellTemplate.RowIndex - 1;
                int iColCt5 = cellCt5.CellTemplate.ColIndex - 1;
                int iRowCt5 = cellCt5.CellTemplate.RowIndex - 1;

                double giaTriLatCt6 = Convert.ToDouble(sView.Cells[iRowCt6, iColCt6].Value);
                double giaTriLayTuBang = Convert.ToDouble(sView.Cells[iRowCt5, iColCt5].Value);
                // The two values must be exactly equal as doubles. 1000 against 1000 clears the
                // mark; 1000 against 999 marks the total cell, not the ct6 cell, with the E_34
                // message fetched through sView.FpSpread.
                if (giaTriLayTuBang != giaTriLatCt6)
                {
                    HTKKFile.SetNodeBackGroundPink(sView,
                            iRowCt5,
                            iColCt5,
                            HTKKFile.GetMessage(sView.FpSpread, CellId_E34[1], CellId_E34[0]));
                    iMaxErrLevel = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, iRowCt5, iColCt5);
                #endregion Gross amount
                if (iMaxErrLevel == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (iMaxErrLevel == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xử lý cho Sheet 2
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Checks sheet 2 table by table. Each table has a header block of static cells, where
            // positions 1, 2 and 5 are checked, and data rows, where columns 1, 2 and 5 are
            // checked. The header is checked when HaveToValidateHeaderRow asks for it or when at
            // least one visible data row was checked.
            try
            {
                int iMaxErrLevel = 0;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];

                // msgEmpty comes from the E_22 cell of sheet 2 and is used for header cells; data
                // rows use messages looked up by key instead.
                string msgEmpty = HTKKFile.GetMessage(sView, CellId_E22);
                string msgCheckReg = HTKKFile.GetMessage("0047");
                #region Phan III
                List<HTKKCMCTableInfo> tableInfos = sheetInfo.Tables;
                HTKKCMCStaticOfTable staticOfBCgNha = tableInfos[0].Header;
                string[] staticValueBCgNha = new string[7];
                string[] rowValuesBCgNha = new string[7];
                // staticValueBCgNha and rowValuesBCgNha are allocated once and refilled for each
                // table and row, so only the slots assigned inside the loop carry current values.
                for (int table = 0; table < tableInfos.Count; table++)
                {
                    HTKKCMCStaticOfTable staticOfBCg = tableInfos[table].Header;
                    HTKKCMCRowInfo rowBCg = tableInfos[table].RowsInfo;
                    int tableRow = tableInfos[table].Location.DataLocationTemplateRowStart - 1;
                    staticValueBCgNha[1] = sView.Cells[
                        staticOfBCg.StaticCells[1].CellTemplate.RowIndex - 1,
                        staticOfBCg.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                    staticValueBCgNha[2] = sView.Cells[
                         staticOfBCg.StaticCells[2].CellTemplate.RowIndex - 1,
                        staticOfBCg.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                    // Reads the value through Convert.ToString, so an empty cell (null Value)
                    // gives an empty string. The same applies to columns 4 and 5 in the row loop.
                    staticValueBCgNha[4] = Convert.ToString(sView.Cells[
                        staticOfBCg.StaticCells[4].CellTemplate.RowIndex - 1,
                        staticOfBCg.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                    staticValueBCgNha[5] = Convert.ToString(sView.Cells[
                        staticOfBCg.StaticCells[5].CellTemplate.RowIndex - 1,
                        staticOfBCg.StaticCells[5].CellTemplate.ColIndex - 1].Value);
                    bool checkHeader = GeneralFunctions.HaveToValidateHeaderRow(sView, staticOfBCgNha, tableInfos[table].iColumnSTT, staticValueBCgNha);

                    // Set to true once any row of this table passes both the visibility test and
                    // the HaveToValidateRow test; it then forces the header check after the loop.
                    bool checkBefore = false;
                    for (int i = 0; i < tableInfos[table].RowsValues.Count; i++)
                    {
                        rowValuesBCgNha[1] = sView.Cells[tableRow + i, rowBCg.Cells[1].CellTemplate.ColIndex - 1].Text;
                        rowValuesBCgNha[2] = sView.Cells[tableRow + i, rowBCg.Cells[2].CellTemplate.ColIndex - 1].Text;
                        rowValuesBCgNha[3] = sView.Cells[tableRow + i, rowBCg.Cells[3].CellTemplate.ColIndex - 1].Text;
                        rowValuesBCgNha[4] = Convert.ToString(sView.Cells[tableRow + i, rowBCg.Cells[4].CellTemplate.ColIndex - 1].Value);
                        rowValuesBCgNha[5] = Convert.ToString(sView.Cells[tableRow + i, rowBCg.Cells[5].CellTemplate.ColIndex - 1].Value);
                        rowValuesBCgNha[6] = sView.Cells[tableRow + i, rowBCg.Cells[6].CellTemplate.ColIndex - 1].Text;
                        // Visibility is taken from the row of the column-1 cell; hidden rows are
                        // treated like rows that need no check and have their marks removed.
                        bool flagCheckVisible = sView.Cells[tableRow + i, rowBCg.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                        bool checkToRow = GeneralFunctions.HaveToValidateRow(rowBCg, rowValuesBCgNha);
                        if (!checkToRow || !flagCheckVisible)
                        {
                            HTKKFile.RemoveValidate(sView, tableRow + i, rowBCg.Cells[1].CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidate(sView, tableRow + i, rowBCg.Cells[2].CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidate(sView, tableRow + i, rowBCg.Cells[5].CellTemplate.ColIndex - 1);
                        }
                        else
                        {
                            checkBefore = true;
                            if (string.IsNullOrEmpty(rowValuesBCgNha[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView,
                                    tableRow + i,
                                    rowBCg.Cells[1].CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage("0017"));
                                iMaxErrLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableRow + i, rowBCg.Cells[1].CellTemplate.ColIndex - 1);

                            if (!string.IsNullOrEmpty(rowValuesBCgNha[2]) && !ValidateBase.CheckMaSoThue(rowValuesBCgNha[2]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView,
                                    tableRow + i,
                                    rowBCg.Cells[2].CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage("0047"));
                                iMaxErrLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableRow + i, rowBCg.Cells[2].CellTemplate.ColIndex - 1);

                            // Column 5 must hold a non-zero amount: both an empty string and a
                            // value that converts to 0 are marked with message "0017".
                            if (string.IsNullOrEmpty(rowValuesBCgNha[5]) || Convert.ToDouble(rowValuesBCgNha[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView,
                                    tableRow + i,
                                    rowBCg.Cells[5].CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage("0017"));
                                iMaxErrLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableRow + i, rowBCg.Cells[5].CellTemplate.ColIndex - 1);

                        }
                    }
                    // Header cells are cleared only when no row was checked and
                    // HaveToValidateHeaderRow returned false. Otherwise header slot 1 must be
                    // non-empty, slot 2 must pass CheckMaSoThue when present, and slot 5 must be
                    // non-empty and non-zero. For example, one visible row that needs a check is
                    // enough to make an empty header slot 1 pink.
                    if (!checkBefore && !checkHeader)
                    {
                        HTKKFile.RemoveValidate(sView,
                                staticOfBCg.StaticCells[1].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[1].CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sView,
                                staticOfBCg.StaticCells[2].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[2].CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sView,
                                staticOfBCg.StaticCells[5].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[5].CellTemplate.ColIndex - 1);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(staticValueBCgNha[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView,
                                staticOfBCg.StaticCells[1].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[1].CellTemplate.ColIndex - 1,
                                msgEmpty, 0);
                            iMaxErrLevel = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView,
                                staticOfBCg.StaticCells[1].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[1].CellTemplate.ColIndex - 1);
                        if (!string.IsNullOrEmpty(staticValueBCgNha[2]) && !ValidateBase.CheckMaSoThue(staticValueBCgNha[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView,
                                staticOfBCg.StaticCells[2].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[2].CellTemplate.ColIndex - 1,
                                msgCheckReg, 0);
                            iMaxErrLevel = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView,
                                staticOfBCg.StaticCells[2].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[2].CellTemplate.ColIndex - 1);
                        if (string.IsNullOrEmpty(staticValueBCgNha[5]) || Convert.ToDouble(staticValueBCgNha[5]) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView,
                                staticOfBCg.StaticCells[5].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[5].CellTemplate.ColIndex - 1,
                                msgEmpty, 0);
                            iMaxErrLevel = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView,
                                staticOfBCg.StaticCells[5].CellTemplate.RowIndex - 1,
                                staticOfBCg.StaticCells[5].CellTemplate.ColIndex - 1);
                    }
                }
                #endregion Phan III

                if (iMaxErrLevel == 2)
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (iMaxErrLevel == 1)
                    winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Thu Tuc Lien Quan


        #region Xử lý sự kiện trên bảng kê
        /// <summary>
        /// checkbox "Thuế TNDN theo thuế suất ưu đãi"
        /// </summary>
        private void XuLyCheckBox_ThueSuatUuDai(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isBindData, bool cbxLoadedUuDai)
        {
            // Applies the UuDai checkbox to ct29, ct32a and ct34. When binding, it only sets those
            // cells to match the loaded state. On a click, a newly ticked box asks for
            // confirmation before clearing values, and a cleared box restores the formulas and the
            // number cell type.
            try
            {
                //Lấy giá trị
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCCellInfo ct29Value = sheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCt29));
                double giaTriSauLatLo = ConvertHelpers.ConvertToDouble(ct29Value.Value);
                HTKKCMCCellInfo ct34Value = sheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCt34));
                double tongThuePhaiNop = ConvertHelpers.ConvertToDouble(ct34Value.Value);
                bool checkUuDai = Convert.ToBoolean(sView.Cells[CellId_UuDai[1], CellId_UuDai[0]].Value);
                if (isBindData == true)
                {
                    if (checkUuDai == true)
                    {
                        // Loaded ticked: ct29 and ct34 are unlocked and ResetFormula is called on
                        // them. ct32a becomes a text cell so that a ;-separated list can be held.
                        sView.Cells[CellId_ct29[1], CellId_ct29[0]].Locked = false;
                        sView.Cells[CellId_ct29[1], CellId_ct29[0]].ResetFormula();
                        sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].CellType = TextCellType_ct32a;
                        sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                        sView.Cells[CellId_ct34[1], CellId_ct34[0]].ResetFormula();
                    }
                    else
                    {
                        // Loaded clear: ct29 and ct34 get their formulas through ChangeValueCell,
                        // and ct32a takes the shared number cell type limited to 0–100.
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], true, formulaCt29, 0);

                        sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].CellType = NumberCellType_ct32;
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct34[1], CellId_ct34[0], true, formulaCt34, 0);
                    }
                }
                else
                {
                    if (checkUuDai == true)
                    {
                        // The prompt is shown as written; Yes goes on with clearing, and any other
                        // answer unticks the box.
                        DialogResult result = MessageBox.Show(
                            "Các chỉ tiêu liên quan đến mức thuế suất ưu đãi [32a], [34] sẽ bị xóa bằng 0. Bạn có đồng ý không?",
                            "Thông báo", MessageBoxButtons.YesNo);

                        if (result == DialogResult.Yes)
                        {
                            // Yes: ct29 and ct34 go through ChangeValueCell with an empty formula
                            // and 0, and ct32a becomes a text cell with an empty value.
                            GeneralFunctions.ChangeValueCell(sView,
                                CellId_ct29[1], CellId_ct29[0],
                                false, "", 0);

                            // The cell type is switched before ChangeValueCell writes "", so the
                            // empty string lands in a text cell rather than in the 0–100 number
                            // type.
                            sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].CellType = TextCellType_ct32a;
                            GeneralFunctions.ChangeValueCell(sView,
                                CellId_ct32a[1], CellId_ct32a[0],
                                false, "", "");

                            GeneralFunctions.ChangeValueCell(sView,
                                CellId_ct34[1], CellId_ct34[0],
                                false, "", 0);
                        }
                        else
                        {
                            // No: the box is set back to false, and only that happens in this
                            // call. The unticked branch does not run now, so ct29, ct32a and ct34
                            // keep their current formulas, types and values.
                            sView.Cells[CellId_UuDai[1], CellId_UuDai[0]].Value = false;
                        }
                    }
                    else
                    {
                        // Cleared by a click: the formulas return, and ct32a is set to the number
                        // type and then to 0. A text list such as "10;15" is replaced, and the
                        // ct32 part of formulaCt34 becomes ROUND(K33*0/100,0) = 0.
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], true, formulaCt29, 0);

                        sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].CellType = NumberCellType_ct32;
                        sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].Value = 0;

                        GeneralFunctions.ChangeValueCell(sView, CellId_ct34[1], CellId_ct34[0], true, formulaCt34, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// checkbox "Xác nhận" 
        /// </summary>
        private void XuLyCheckBox_Ct37(FarPoint.Win.Spread.SheetView sView)
        {
            // Applies the ct37 checkbox to cells ct37a to ct37d. Ticking unlocks the four cells
            // without touching their values. Clearing empties them first (ct37a together with its
            // value cell, with ct37c and ct37d set to 0) and then locks them, so a later tick
            // starts from empty cells.
            try
            {
                bool checkCt37 = Convert.ToBoolean(sView.Cells[CellId_ct37[1], CellId_ct37[0]].Value);
                if (checkCt37 == true)
                {
                    sView.Cells[CellId_ct37a[1], CellId_ct37a[0]].Locked = false;
                    sView.Cells[CellId_ct37b[1], CellId_ct37b[0]].Locked = false;
                    sView.Cells[CellId_ct37c[1], CellId_ct37c[0]].Locked = false;
                    sView.Cells[CellId_ct37d[1], CellId_ct37d[0]].Locked = false;
                }
                else
                {
                    sView.Cells[CellId_ct37a[1], CellId_ct37a[0]].ResetValue();
                    sView.Cells[CellIdValue_ct37a[1], CellIdValue_ct37a[0]].ResetValue();
                    sView.Cells[CellId_ct37b[1], CellId_ct37b[0]].ResetValue();
                    sView.Cells[CellId_ct37c[1], CellId_ct37c[0]].Value = 0;
                    sView.Cells[CellId_ct37d[1], CellId_ct37d[0]].Value = 0;

                    sView.Cells[CellId_ct37a[1], CellId_ct37a[0]].Locked = true;
                    sView.Cells[CellId_ct37b[1], CellId_ct37b[0]].Locked = true;
                    sView.Cells[CellId_ct37c[1], CellId_ct37c[0]].Locked = true;
                    sView.Cells[CellId_ct37d[1], CellId_ct37d[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Keeps the cells after ct26 in step with ct26, ct27 and ct29. It locks ct28 when ct26 is
        /// below ct27, and passes every cell from ct28 to ct35b to ChangeValueCell with an empty
        /// formula and 0 when ct26 is negative. It does the same for ct30, ct31, ct32, ct34 and
        /// ct35 to ct35b when ct29 is negative and ct26 is positive. Otherwise it unlocks those
        /// cells and puts back the ct29 and ct34 formulas when they are missing and the UuDai box
        /// is clear.
        /// </summary>
        private void XuLyChung_ToKhaiChinh(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isBindData)
        {
            try
            {
                double ct26 = 0;
                if (isBindData)
                {
                    HTKKCMCCellInfo ct26Value = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path == path_ct26);
                    ct26 = Convert.ToDouble(ct26Value.Value);
                }
                else
                    ct26 = Convert.ToDouble(sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value);

                double ct27 = Convert.ToDouble(sView.Cells[CellId_ct27[1], CellId_ct27[0]].Value);
                // ct29 is read once here, before the ct26 < 0 block below changes it, so the [29]
                // test further down uses the value from before this call.
                double ct29 = Convert.ToDouble(sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value);
                bool checkUuDai = Convert.ToBoolean(sView.Cells[CellId_UuDai[1], CellId_UuDai[0]].Value);

                //[28]
                if (ct26 - ct27 < 0)
                {
                    // Example: ct26 = 100 and ct27 = 150 gives -50, so ct28 is set to 0 and
                    // locked; ct26 = 150 and ct27 = 100 unlocks it instead.
                    sView.Cells[CellId_ct28[1], CellId_ct28[0]].Value = 0;
                    sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked = true;
                }
                else
                {
                    sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked = false;
                }

                // A negative ct26 sends every cell from ct28 through ct35b, including ct32a and
                // ct33a, to ChangeValueCell with an empty formula and 0.
                if (ct26 < 0)
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct28[1], CellId_ct28[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct30[1], CellId_ct30[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct31[1], CellId_ct31[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct32[1], CellId_ct32[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct32a[1], CellId_ct32a[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct33[1], CellId_ct33[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct33a[1], CellId_ct33a[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct34[1], CellId_ct34[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct35[1], CellId_ct35[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct35a[1], CellId_ct35a[0], true, "", 0);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct35b[1], CellId_ct35b[0], true, "", 0);
                }
                else
                {
                    if (sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked == true && ct26 - ct27 > 0)
                        sView.Cells[CellId_ct28[1], CellId_ct28[0]].Locked = false;

                    // Formulas are restored only when the cell has none and the UuDai box is
                    // clear. A ticked box therefore keeps ct29 and ct34 free for typed values, and
                    // an existing formula is never rewritten.
                    if (string.IsNullOrEmpty(sView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula) && !checkUuDai)
                        sView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formulaCt29;
                    // The remaining cells are only unlocked here; their values are left as they
                    // are.
                    if (sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked)
                        sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked = false;
                    if (sView.Cells[CellId_ct31[1], CellId_ct31[0]].Locked)
                        sView.Cells[CellId_ct31[1], CellId_ct31[0]].Locked = false;
                    if (sView.Cells[CellId_ct32[1], CellId_ct32[0]].Locked)
                        sView.Cells[CellId_ct32[1], CellId_ct32[0]].Locked = false;
                    if (sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].Locked)
                        sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].Locked = false;
                    if (sView.Cells[CellId_ct33[1], CellId_ct33[0]].Locked)
                        sView.Cells[CellId_ct33[1], CellId_ct33[0]].Locked = false;
                    if (sView.Cells[CellId_ct33a[1], CellId_ct33a[0]].Locked)
                        sView.Cells[CellId_ct33a[1], CellId_ct33a[0]].Locked = false;
                    if (string.IsNullOrEmpty(sView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula) && !checkUuDai)
                        sView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = formulaCt34;

                    if (sView.Cells[CellId_ct35[1], CellId_ct35[0]].Locked)
                        sView.Cells[CellId_ct35[1], CellId_ct35[0]].Locked = false;
                    if (sView.Cells[CellId_ct35a[1], CellId_ct35a[0]].Locked)
                        sView.Cells[CellId_ct35a[1], CellId_ct35a[0]].Locked = false;

                    if (sView.Cells[CellId_ct35b[1], CellId_ct35b[0]].Locked)
                        sView.Cells[CellId_ct35b[1], CellId_ct35b[0]].Locked = false;
                }

                //[29]
                if (ct29 < 0)
                {
                    // While formulaCt29 computes ct29, its result is at least 0. When ct29 is
                    // negative and ct26 is positive, ct30 to ct32, ct34 and ct35 to ct35b go
                    // through ChangeValueCell with an empty formula and 0; ct32a, ct33 and ct33a
                    // are not included.
                    if (ct26 > 0)
                    {
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct30[1], CellId_ct30[0], true, "", 0);
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct31[1], CellId_ct31[0], true, "", 0);
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct32[1], CellId_ct32[0], true, "", 0);
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct34[1], CellId_ct34[0], true, "", 0);
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct35[1], CellId_ct35[0], true, "", 0);
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct35a[1], CellId_ct35a[0], true, "", 0);
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct35b[1], CellId_ct35b[0], true, "", 0);
                    }

                }
                else
                {
                    // When ct29 is at or above 0 and ct26 is positive, this unlocks the same cells
                    // and restores the ct34 formula under the same condition as above. When ct26
                    // is 0, neither inner branch changes anything.
                    if (ct26 > 0)
                    {
                        if (sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked)
                            sView.Cells[CellId_ct30[1], CellId_ct30[0]].Locked = false;

                        if (sView.Cells[CellId_ct31[1], CellId_ct31[0]].Locked)
                            sView.Cells[CellId_ct31[1], CellId_ct31[0]].Locked = false;
                        if (sView.Cells[CellId_ct32[1], CellId_ct32[0]].Locked)
                            sView.Cells[CellId_ct32[1], CellId_ct32[0]].Locked = false;
                        if (string.IsNullOrEmpty(sView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula) && !checkUuDai)
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = formulaCt34;

                        if (sView.Cells[CellId_ct35[1], CellId_ct35[0]].Locked)
                            sView.Cells[CellId_ct35[1], CellId_ct35[0]].Locked = false;
                        if (sView.Cells[CellId_ct35a[1], CellId_ct35a[0]].Locked)
                            sView.Cells[CellId_ct35a[1], CellId_ct35a[0]].Locked = false;

                        if (sView.Cells[CellId_ct35b[1], CellId_ct35b[0]].Locked)
                            sView.Cells[CellId_ct35b[1], CellId_ct35b[0]].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; cells changed before the failure keep their new state.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion

    }
}
