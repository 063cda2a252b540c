/*
 * Holds cell-matching predicates and two routines for a multi-sheet tax form spreadsheet. Each
 * initialised predicate tests a HTKKCMCCellInfo by comparing its Location string with one fixed
 * cell address in columns E through Q of rows 37, 38, 40, 41 or 50; the remaining predicates are
 * declared without a value. ValidatePeriod_axfpsPhuLuc reads a flag cell on the first sheet and,
 * if it is set, asks the user to confirm through a message dialog chosen by the period year.
 * Refresh_1 rewrites formulas so that E41 of the second sheet and O31 of the first sheet sum cells
 * in those same rows.
 */
using System;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        #region ChungJS
        /// <summary>
        /// Matches by exact, case-sensitive string equality on Location, so "E37" matches but "e37"
        /// or "$E$37" do not. A null Location simply fails the match, while a null cell argument
        /// throws. This group first covers columns E to Q of row 37, one of the two rows that
        /// Refresh_1 adds into E41 when it is not loading validation XML.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleEus = (c) => c.Location == "E37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEut = (c) => c.Location == "F37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEuu = (c) => c.Location == "G37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEuv = (c) => c.Location == "H37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEuw = (c) => c.Location == "I37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEux = (c) => c.Location == "J37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEuy = (c) => c.Location == "K37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEuz = (c) => c.Location == "L37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEva = (c) => c.Location == "M37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvb = (c) => c.Location == "N37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvc = (c) => c.Location == "O37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvd = (c) => c.Location == "P37";
        private static Predicate<HTKKCMCCellInfo> CellRuleEve = (c) => c.Location == "Q37";
        /// <summary>
        /// The group continues with row 40, the other addend of that E41 formula.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleEvf = (c) => c.Location == "E40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvg = (c) => c.Location == "F40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvh = (c) => c.Location == "G40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvi = (c) => c.Location == "H40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvj = (c) => c.Location == "I40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvk = (c) => c.Location == "J40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvl = (c) => c.Location == "K40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvm = (c) => c.Location == "L40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvn = (c) => c.Location == "M40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvo = (c) => c.Location == "N40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvp = (c) => c.Location == "O40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvq = (c) => c.Location == "P40";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvr = (c) => c.Location == "Q40";
        #endregion
        #region TaiSp
        /// <summary>
        /// Row 41 holds the cell that Refresh_1 rewrites on the second sheet. It is also the term
        /// that sheet contributes to the first sheet's O31 formula.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleEvs = (c) => c.Location == "E41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvt = (c) => c.Location == "F41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvu = (c) => c.Location == "G41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvv = (c) => c.Location == "H41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvw = (c) => c.Location == "I41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvx = (c) => c.Location == "J41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvy = (c) => c.Location == "K41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEvz = (c) => c.Location == "L41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwa = (c) => c.Location == "M41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwb = (c) => c.Location == "N41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwc = (c) => c.Location == "O41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwd = (c) => c.Location == "P41";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwe = (c) => c.Location == "Q41";
        /// <summary>
        /// From here the group targets row 38, the same thirteen addresses as the HangKhongVanTai
        /// group below. The predicates compare only Location, so nothing in them tells sheets
        /// apart.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleEwf = (c) => c.Location == "E38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwg = (c) => c.Location == "F38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwh = (c) => c.Location == "G38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwi = (c) => c.Location == "H38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwj = (c) => c.Location == "I38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwk = (c) => c.Location == "J38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwl = (c) => c.Location == "K38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwm = (c) => c.Location == "L38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwn = (c) => c.Location == "M38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwo = (c) => c.Location == "N38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwp = (c) => c.Location == "O38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwq = (c) => c.Location == "P38";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwr = (c) => c.Location == "Q38";
        #endregion
        #region NangLuong
        /// <summary>
        /// Covers E50 through Q50. E50 is the cell Refresh_1 reads from the fourth sheet (index 3)
        /// for the O31 sum.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleEws = (c) => c.Location == "E50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwt = (c) => c.Location == "F50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwu = (c) => c.Location == "G50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwv = (c) => c.Location == "H50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEww = (c) => c.Location == "I50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwx = (c) => c.Location == "J50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwy = (c) => c.Location == "K50";
        private static Predicate<HTKKCMCCellInfo> CellRuleEwz = (c) => c.Location == "L50";
        private static Predicate<HTKKCMCCellInfo> CellRuleExa = (c) => c.Location == "M50";
        private static Predicate<HTKKCMCCellInfo> CellRuleExb = (c) => c.Location == "N50";
        private static Predicate<HTKKCMCCellInfo> CellRuleExc = (c) => c.Location == "O50";
        private static Predicate<HTKKCMCCellInfo> CellRuleExd = (c) => c.Location == "P50";
        private static Predicate<HTKKCMCCellInfo> CellRuleExe = (c) => c.Location == "Q50";
        #endregion
        #region HangKhongVanTai toàn phần
        /// <summary>
        /// Row 38 again. Its column E cell is read from the third sheet (index 2) in the O31
        /// formula.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleExf = (c) => c.Location == "E38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExg = (c) => c.Location == "F38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExh = (c) => c.Location == "G38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExi = (c) => c.Location == "H38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExj = (c) => c.Location == "I38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExk = (c) => c.Location == "J38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExl = (c) => c.Location == "K38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExm = (c) => c.Location == "L38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExn = (c) => c.Location == "M38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExo = (c) => c.Location == "N38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExp = (c) => c.Location == "O38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExq = (c) => c.Location == "P38";
        private static Predicate<HTKKCMCCellInfo> CellRuleExr = (c) => c.Location == "Q38";
        #endregion
        /// <summary>
        /// These fields have no initializer, so each holds null until some code assigns it.
        /// Invoking one while it is null throws NullReferenceException, so any use must assign it
        /// first or check for null.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellRuleExs;
        private static Predicate<HTKKCMCCellInfo> CellRuleExt;
        private static Predicate<HTKKCMCCellInfo> CellRuleExu;
        private static Predicate<HTKKCMCCellInfo> CellRuleExv;
        private static Predicate<HTKKCMCCellInfo> CellRuleExw;
        private static Predicate<HTKKCMCCellInfo> CellRuleExx;
        private static Predicate<HTKKCMCCellInfo> CellRuleExy;
        private static Predicate<HTKKCMCCellInfo> CellRuleExz;
        private static Predicate<HTKKCMCCellInfo> CellRuleEya;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyb;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyc;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyd;
        private static Predicate<HTKKCMCCellInfo> CellRuleEye;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyf;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyg;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyh;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyi;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyj;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyk;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyl;
        private static Predicate<HTKKCMCCellInfo> CellRuleEym;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyn;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyo;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyp;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyq;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyr;
        private static Predicate<HTKKCMCCellInfo> CellRuleEys;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyt;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyu;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyv;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyw;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyx;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyy;
        private static Predicate<HTKKCMCCellInfo> CellRuleEyz;
        private static Predicate<HTKKCMCCellInfo> CellRuleEza;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzb;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzc;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzd;
        private static Predicate<HTKKCMCCellInfo> CellRuleEze;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzf;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzg;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzh;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzi;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzj;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzk;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzl;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzm;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzn;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzo;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzp;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzq;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzr;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzs;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzt;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzu;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzv;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzw;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzx;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzy;
        private static Predicate<HTKKCMCCellInfo> CellRuleEzz;
        private static Predicate<HTKKCMCCellInfo> CellRuleFaa;
        private static Predicate<HTKKCMCCellInfo> CellRuleFab;
        private static Predicate<HTKKCMCCellInfo> CellRuleFac;
        private static Predicate<HTKKCMCCellInfo> CellRuleFad;
        private static Predicate<HTKKCMCCellInfo> CellRuleFae;
        private static Predicate<HTKKCMCCellInfo> CellRuleFaf;
        private static Predicate<HTKKCMCCellInfo> CellRuleFag;
        private static Predicate<HTKKCMCCellInfo> CellRuleFah;
        private static Predicate<HTKKCMCCellInfo> CellRuleFai;
        private static Predicate<HTKKCMCCellInfo> CellRuleFaj;
        private static Predicate<HTKKCMCCellInfo> CellRuleFak;
        private static Predicate<HTKKCMCCellInfo> CellRuleFal;
        private static Predicate<HTKKCMCCellInfo> CellRuleFam;
        private static Predicate<HTKKCMCCellInfo> CellRuleFan;
        private static Predicate<HTKKCMCCellInfo> CellRuleFao;
        private static Predicate<HTKKCMCCellInfo> CellRuleFap;
        private static Predicate<HTKKCMCCellInfo> CellRuleFaq;
        private static Predicate<HTKKCMCCellInfo> CellRuleFar;
        private static Predicate<HTKKCMCCellInfo> CellRuleFas;
        private static Predicate<HTKKCMCCellInfo> CellRuleFat;
        private static Predicate<HTKKCMCCellInfo> CellRuleFau;
        private static Predicate<HTKKCMCCellInfo> CellRuleFav;
        private static Predicate<HTKKCMCCellInfo> CellRuleFaw;
        private static Predicate<HTKKCMCCellInfo> CellRuleFax;
        private static Predicate<HTKKCMCCellInfo> CellRuleFay;
        private static Predicate<HTKKCMCCellInfo> CellRuleFaz;
        private static Predicate<HTKKCMCCellInfo> CellRuleFba;
        private static Predicate<HTKKCMCCellInfo> CellRuleFbb;

        /// <summary>
        /// Returns true when the flag cell is not set. Otherwise it returns the Yes answer from a
        /// modal confirmation dialog, and it returns false if anything throws.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            // Stays true unless the catch runs; both dialog paths return directly and bypass it.
            bool blsAccept = true;
            try
            {
                // ConvertToInt is given a default of 0, so a blank or non-numeric year counts as
                // below 2017 and takes this branch. For example, Nam "2016" or "" selects message
                // 0482, while "2017" or later selects 0483.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                {
                    // Sheet 0, row index 2, column 0 is unboxed straight to Boolean. An empty cell
                    // (null) or a non-bool value throws here, and the catch turns that into a
                    // false result. A false flag skips the dialog, so the method returns true.
                    if ((Boolean)winFpSpread.Sheets[0].Cells[2, 0].Value == true)
                    {
                        // The two branches differ only in the message code passed to frmMessage.
                        // ShowDialog blocks until the dialog closes, so Yes is read only after the
                        // user has answered.
                        frmMessage frm = new frmMessage("0482", "2", "", "Thông báo");
                        frm.ShowDialog();
                        return frm.Yes;
                    }
                }
                else
                {
                    if ((Boolean)winFpSpread.Sheets[0].Cells[2, 0].Value == true)
                    {
                        frmMessage frm = new frmMessage("0483", "2", "", "Thông báo");
                        frm.ShowDialog();
                        return frm.Yes;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under the method's own name, obtained through reflection, then reports
                // rejection through the false result.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                blsAccept = false;
            }
            return blsAccept;
        }

        /// <summary>
        /// Static, so it works only through the passed spreadsheet and needs at least four sheets.
        /// With fewer, the Sheets indexer throws and the catch only logs, leaving any change
        /// already made in place.
        /// </summary>
        public static void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // actionType is compared with the enum member cast to int. Any other value,
                // including other members of the same enum, takes the else branch.
                if (actionType == (int)HTKKConstant.enumPartialLoadXML.valdationXML)
                {
                    // Row index 40 is spreadsheet row 41, and subtracting one from the helper's
                    // result gives the zero-based column, so this addresses E41 on the second
                    // sheet. The formula is removed before 0 is written, so the cell afterwards
                    // holds a literal 0 rather than a computed sum.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // Outside validation loading, E41 on the second sheet becomes the sum of
                    // column E in rows 37 and 40. These are the first cells matched by the ChungJS
                    // predicates.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E37+E40";
                }
                // Sheet names are wrapped in single quotes so that names containing spaces still
                // parse as cross-sheet references. For example, with the second to fourth sheets
                // named A, B and C, the result is 'A'!E41+'B'!E38+'C'!E50. The string is built
                // before sheet 0 is touched, so a missing third or fourth sheet throws here after
                // E41 has already been changed.
                string formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+" + "'" + winFpSpread.Sheets[2].SheetName + "'!E38+" + "'" + winFpSpread.Sheets[3].SheetName + "'!E50";

                FarPoint.Win.Spread.SheetView view = winFpSpread.Sheets[0];
                // Row index 30 with column O is O31 of the first sheet. Its old formula is cleared
                // before the cross-sheet sum is assigned, so each call replaces the previous
                // content instead of building on it.
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = formula;
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller gets no signal, and the sheets may be left
                // partly updated.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
